using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZensaLix {
    /// <summary>
    /// Header panel that paints a gradient background and draws its Tag text in bold on top.
    /// </summary>
    public class TopPanel : Panel {
        private readonly Color col1 = Color.FromArgb(196, 85, 40);
        private readonly Color col2 = Color.White;
        private readonly Color col3 = Color.White;

        public TopPanel() {
            // With no loaded colors the fields keep their initializer values; indexing the empty
            // list would throw.
            if (Options.Colors.Count <= 0) {
                return;
            }

            // Indexes 55 to 57 must exist and hold Color values, or the casts throw.
            col1 = (Color)Options.Colors[55];
            col2 = (Color)Options.Colors[56];
            col3 = (Color)Options.Colors[57];
        }

        protected override void OnPaint(PaintEventArgs e) {
            string text = Tag != null ? Tag.ToString() : string.Empty;
            base.OnPaint(e);
            var linearGradientBrush = new LinearGradientBrush(ClientRectangle, col1, col2, 10f, true);
            e.Graphics.FillRectangle(linearGradientBrush, ClientRectangle);
            // On Win32 the text is drawn through a graphics object made from the window handle
            // instead of the one passed in.
            var graphics = MainForm.IsWin32 ? Graphics.FromHwnd(Handle) : e.Graphics;
            graphics.DrawString(text, new Font("Verdana", 12f, FontStyle.Bold), new SolidBrush(col3), 3f, 5f);
        }
    }
}
