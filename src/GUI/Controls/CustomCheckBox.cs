/*
 * In dark mode the check box paints itself, drawing a rounded 12x12 border, a filled box when
 * checked or disabled, a two-line check mark, and the text from x = 16. Otherwise the standard
 * painting runs.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using ZensaLix.Options;

namespace ZensaLix.GUI.Controls {
    internal class CustomCheckBox : CheckBox {

        internal CustomCheckBox() {

        }

        protected override void OnPaint(PaintEventArgs e) {
            if (!ThemeColors.DarkModeEnabled) {
                base.OnPaint(e);
                return;
            }

            // The fill colour of a checked box in dark mode.
            Color color = Color.FromArgb(25, 110, 191);

            e.Graphics.Clear(BackColor);

            // draw bordered 12x12 square
            using (GraphicsPath path = RoundedRect(new Rectangle(0, 1, 12, 12), 2)) {
                using (var p = new Pen(ThemeColors.ControlDark, 1)) {
                    e.Graphics.DrawPath(p, path);
                }
            }

            if (!Enabled) {
                // draw grey box if disabled
                using (var p = new SolidBrush(ThemeColors.ControlDark)) {
                    e.Graphics.FillRectangle(p, 1, 2, 11, 11);
                }
                // A disabled box is always filled grey, and a check mark in the control text
                // colour shows whether it is checked.
                if (Checked) {
                    // draw check inside box if checked
                    e.Graphics.DrawLine(new Pen(ThemeColors.ControlText, 1), 3, 7, 5, 9);
                    e.Graphics.DrawLine(new Pen(ThemeColors.ControlText, 1), 5, 9, 9, 5);
                }
            } else {
                // draw blue box if checked
                if (Checked) {
                    using (var p = new SolidBrush(color)) {
                        e.Graphics.FillRectangle(p, 1, 2, 11, 11);
                    }
                    e.Graphics.DrawLine(new Pen(Color.White, 1), 3, 7, 5, 9);
                    e.Graphics.DrawLine(new Pen(Color.White, 1), 5, 9, 9, 5);
                }
            }

            // draw the text
            var rect = new Rectangle(16, 1, DisplayRectangle.Width, DisplayRectangle.Height);
            // Disabled text uses the theme's Highlight colour.
            TextRenderer.DrawText(e.Graphics, Text, Font, rect, Enabled ? ThemeColors.ControlText : ThemeColors.Highlight, BackColor, TextFormatFlags.EndEllipsis);
            // base.OnPaint is skipped in dark mode, so the Paint handlers attached to this control
            // are invoked here.
            RaisePaintEvent(this, e);
        }

        /// <summary>
        /// Builds a closed rectangle with four corner arcs of diameter 2 × radius. For (0,1,12,12)
        /// with radius 2, each arc lies in a 4x4 square in a corner. A radius of 0 gives a plain
        /// rectangle, and the caller disposes the path.
        /// </summary>
        private static GraphicsPath RoundedRect(Rectangle bounds, int radius) {
            int diameter = radius * 2;
            Size size = new Size(diameter, diameter);
            Rectangle arc = new Rectangle(bounds.Location, size);
            GraphicsPath path = new GraphicsPath();

            if (radius == 0) {
                path.AddRectangle(bounds);
                return path;
            }

            // top left arc  
            path.AddArc(arc, 180, 90);

            // top right arc  
            arc.X = bounds.Right - diameter;
            path.AddArc(arc, 270, 90);

            // bottom right arc  
            arc.Y = bounds.Bottom - diameter;
            path.AddArc(arc, 0, 90);

            // bottom left arc 
            arc.X = bounds.Left;
            path.AddArc(arc, 90, 90);

            path.CloseFigure();
            return path;
        }
    }
}
