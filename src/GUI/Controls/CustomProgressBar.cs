/*
 * A progress bar that can switch to drawing itself. With UserPaint on, it fills a flat bar in
 * ForeColor over BackColor in proportion to Value. It builds the frame in an off-screen bitmap and
 * copies it to the screen in one draw. With UserPaint off, native drawing resumes and both colors
 * return to their defaults.
 */
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.Options;

namespace ZensaLix.GUI.Controls {
    internal class CustomProgressBar : ProgressBar {

        internal CustomProgressBar() {
        }

        internal bool UserPaint {
            set {
                // With this style set, OnPaint below is called; when it is cleared, the native
                // control draws itself.
                SetStyle(ControlStyles.UserPaint, value);
                if (!value) {
                    ResetBackColor();
                    ResetForeColor();
                }
                else {
                    BackColor = ThemeColors.Window;
                    ForeColor = Color.FromArgb(218, 218, 218);
                }
            }
        }

        /// <summary>
        /// The background is not erased separately, because OnPaint copies a bitmap that covers
        /// every pixel.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent) {
        }

        protected override void OnPaint(PaintEventArgs e) {
            using (Bitmap offScreenBmp = new Bitmap(Width, Height)) {
                // Create graphics object to paint in this bitmap
                using (Graphics g = Graphics.FromImage(offScreenBmp)) {
                    //
                    // Clear the background
                    //
                    g.Clear(BackColor);

                    //
                    // Create a Rectangle
                    //
                    Rectangle bounds = new Rectangle(0, 0, Width, Height);

                    //
                    // Calculation of the current Value to Percentage Value
                    //
                    double scaleFactor = (double)(Value - Minimum) / (Maximum - Minimum);
                    // For Minimum 0, Maximum 100, Value 50 and Width 200, the scale is 0.5, so the
                    // fill is 200 × 0.5 − 4 = 96 pixels wide.
                    bounds.Width = (int)((bounds.Width * scaleFactor) - 4);

                    //
                    // Fill Rectangle with the fore color
                    //
                    using (Brush fillBrush = new SolidBrush(ForeColor)) {
                        g.FillRectangle(fillBrush, 0, 0, bounds.Width, bounds.Height);
                    }

                    // Only the finished bitmap reaches the screen, in a single draw call.
                    e.Graphics.DrawImage(offScreenBmp, 0, 0);
                }
            }
        }
    }
}
