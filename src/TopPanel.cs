/*
 * A panel that paints a horizontal gradient from col1 to col2 and draws its Tag text in col3, in
 * bold 12-point Verdana, near the top-left corner. Each paint first reloads the three colours from
 * ColorOptions entries 55 to 57, or keeps the built-in defaults while that list is empty. On Win32
 * the text goes through a Graphics created from the window handle, which is disposed afterwards.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ZensaLix.Options;

namespace ZensaLix.GUI.Controls {
    internal class TopPanel : Panel {
        private Color col1 = Color.FromArgb(196, 85, 40);
        private Color col2 = Color.White;
        private Color col3 = Color.White;

        public TopPanel() {
            SetColors();
        }

        /// <summary>
        /// Read again at each paint, so a Refresh after the colours change shows the new ones.
        /// </summary>
        private void SetColors() {
            // When no colour options are loaded, the field initializer values are kept.
            if (ColorOptions.Colors.Count <= 0) {
                return;
            }

            col1 = (Color)ColorOptions.Colors[55];
            col2 = (Color)ColorOptions.Colors[56];
            col3 = (Color)ColorOptions.Colors[57];
        }

        protected override void OnPaint(PaintEventArgs e) {
            SetColors();
            string text = Tag != null ? Tag.ToString() : string.Empty;
            base.OnPaint(e);
            // The 10-degree angle, with angle scaling on, tilts the gradient slightly from
            // horizontal and adjusts it to the rectangle's shape.
            e.Graphics.FillRectangle(new LinearGradientBrush(ClientRectangle, col1, col2, 10f, true), ClientRectangle);
            var graphics = MainForm.IsWin32 ? Graphics.FromHwnd(Handle) : e.Graphics;
            graphics.DrawString(text, new Font("Verdana", 12f, FontStyle.Bold), new SolidBrush(col3), 3f, 5f);
            // Only the Graphics created here is disposed. e.Graphics belongs to the paint event
            // and must stay open.
            if (graphics != e.Graphics) {
                graphics.Dispose();
            }
        }
    }
}
