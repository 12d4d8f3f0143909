/*
 * Owner-draws a combo box whose items are font names, so each entry is measured and painted in its
 * own font through GDI rather than GDI+. OnMeasureItem and OnDrawItem each build a temporary font
 * handle from the item's text and select it into the Graphics device context. After using it, they
 * restore the previous object, delete the handle and release the DC.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI.Controls {
    internal sealed class DropDownFonts : CustomComboBox {
        internal DropDownFonts() {
            IsCustomDrawn = true;
            // Variable mode makes Windows call OnMeasureItem for each item, so rows can differ in
            // height from font to font.
            DrawMode = DrawMode.OwnerDrawVariable;
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e) {
            var hdc = e.Graphics.GetHdc();
            IntPtr style = Fonts.CreateFontObject(Items[e.Index].ToString(), false, false, false, false, 0);
            var previous = NativeMethods.SelectObject(hdc, style);
            NativeMethods.GetTextMetrics(hdc, out var tm);
            // The row height is the font's tmHeight, so a tall font gets a taller row.
            e.ItemHeight = tm.tmHeight;
            // The old object is selected back before DeleteObject, so the font is not deleted
            // while it is still selected into the DC.
            NativeMethods.SelectObject(hdc, previous);
            NativeMethods.DeleteObject(style);
            e.Graphics.ReleaseHdc();
        }

        protected override void OnDrawItem(DrawItemEventArgs e) {
            e.DrawBackground();
            // A negative index has no item to draw, so only the background is painted.
            if (e.Index < 0) {
                return;
            }
            var hdc = e.Graphics.GetHdc(); 
            IntPtr style = Fonts.CreateFontObject(Items[e.Index].ToString(), false, false, false, false, 0);
            var previous = NativeMethods.SelectObject(hdc, style);
            if ((e.State & DrawItemState.Selected) != 0) {
                NativeMethods.SetBkColor(hdc, (uint)ColorTranslator.ToWin32(ThemeColors.Highlight));
                NativeMethods.SetTextColor(hdc, (uint)ColorTranslator.ToWin32(ThemeColors.HighlightText));
            }
            else {
                NativeMethods.SetBkColor(hdc, (uint)ColorTranslator.ToWin32(ThemeColors.Window));
                NativeMethods.SetTextColor(hdc, (uint)ColorTranslator.ToWin32(ThemeColors.WindowText));
            }

            NativeMethods.TextOut(hdc, e.Bounds.X, e.Bounds.Y, Items[e.Index].ToString(), Items[e.Index].ToString().Length);
            NativeMethods.SelectObject(hdc, previous);
            NativeMethods.DeleteObject(style);
            e.Graphics.ReleaseHdc();
        }
    }
}
