/*
 * A group box that, when dark mode is on, paints over the base rendering. It clears the control,
 * draws the caption at the left padding and draws a one-pixel frame in
 * ThemeColors.ControlLightLight that leaves a gap for the caption. With dark mode off, the base
 * painting stands unchanged.
 */
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.Options;

namespace ZensaLix.GUI.Controls {
    internal class CustomGroupBox : GroupBox {
        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            // Clear below wipes everything base.OnPaint drew, so in dark mode the output is only
            // what this block draws.
            if (ThemeColors.DarkModeEnabled) {
                using (Brush foreBrush = new SolidBrush(ForeColor)) {
                    using (Brush backBrush = new SolidBrush(ThemeColors.ControlLightLight)) {
                        // A pen built from a brush has the default width of one pixel.
                        using (Pen borderPen = new Pen(backBrush)) {
                            SizeF strSize = e.Graphics.MeasureString(Text, Font);
                            // The frame's top edge sits half the caption height down, so it runs
                            // through the middle of the text. For example, a height of 14 gives Y
                            // + 7 and a height of H - 8. Subtracting 1 keeps the right and bottom
                            // lines inside the client area.
                            Rectangle rect = new Rectangle(ClientRectangle.X, ClientRectangle.Y + (int)(strSize.Height / 2), ClientRectangle.Width - 1, ClientRectangle.Height - (int)(strSize.Height / 2) - 1);

                            //clear text and border
                            e.Graphics.Clear(BackColor);

                            //draw text
                            e.Graphics.DrawString(Text, Font, foreBrush, Padding.Left, 0);

                            //drawing border
                            //left
                            e.Graphics.DrawLine(borderPen, rect.Location, new Point(rect.X, rect.Y + rect.Height));
                            //right
                            e.Graphics.DrawLine(borderPen, new Point(rect.X + rect.Width, rect.Y), new Point(rect.X + rect.Width, rect.Y + rect.Height));
                            //bottom
                            e.Graphics.DrawLine(borderPen, new Point(rect.X, rect.Y + rect.Height), new Point(rect.X + rect.Width, rect.Y + rect.Height));
                            //top1
                            e.Graphics.DrawLine(borderPen, new Point(rect.X, rect.Y), new Point(rect.X + Padding.Left, rect.Y));
                            //top2
                            e.Graphics.DrawLine(borderPen, new Point(rect.X + Padding.Left + (int)strSize.Width, rect.Y), new Point(rect.X + rect.Width, rect.Y));
                        }
                    }
                }
            }
        }
    }
}
