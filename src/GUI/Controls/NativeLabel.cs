/*
 * Paints a fixed sample string centred in a group-box-derived control using a native GDI font
 * handle that the control owns, deleting the held handle when a new one is set or the control is
 * disposed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.GUI.Controls
{
    internal class NativeLabel : CustomGroupBox
    {
        private IntPtr font;
        /// <summary>
        /// Setting deletes the previous handle before storing the new one, so each handle passed in
        /// becomes the control's to free; Invalidate then repaints the sample.
        /// </summary>
        internal IntPtr NativeFont { set { NativeMethods.DeleteObject(font); font = value; Invalidate(); } }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            IntPtr hdc = e.Graphics.GetHdc();
            NativeMethods.SelectObject(hdc, font);
            Size extend;
            int length;
            // Measures the sample so TextOut can centre it: a 100-pixel-wide control and
            // 40-pixel-wide text give x = 50 - 20 = 30.
            NativeMethods.GetTextExtentExPointW(hdc, "AaBbYyZz", 8, 0, out length, null, out extend);
            NativeMethods.SetBkColor(hdc, (uint) ColorTranslator.ToWin32(BackColor));
            NativeMethods.SetTextColor(hdc, (uint) ColorTranslator.ToWin32(ForeColor));
            NativeMethods.TextOut(hdc, (Width / 2) - (extend.Width / 2), (Height / 2) - (extend.Height / 2), "AaBbYyZz", 8);
            e.Graphics.ReleaseHdc();
        }

        protected override void Dispose(bool disposing)
        {
            NativeMethods.DeleteObject(font);
            base.Dispose(disposing);
        }
    }
}
