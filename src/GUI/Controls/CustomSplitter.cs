/*
 * A SplitContainer that draws a vertical line at x = Panel1.Width, the edge of the splitter bar;
 * ResizeRedraw repaints the whole control on resize, so the line follows its new position.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.GUI.Controls
{
    internal sealed class CustomSplitter : SplitContainer
    {
        internal CustomSplitter()
        {
            ResizeRedraw = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var brush = new SolidBrush(Color.FromArgb(223, 223, 223)))
            using (var pen = new Pen(brush))
            {
                e.Graphics.DrawLine(pen, Panel1.Width, 0, Panel1.Width, Height);
            }
        }
    }
}
