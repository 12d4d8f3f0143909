/*
 * Tab control that, in fixed owner-draw mode, paints its background and every tab header in theme
 * colors. After each paint message it also draws a one-pixel alert-colored frame around each tab
 * whose index is in HighligthTabs. Callers add or remove indexes in that list, and the frames
 * change on the next repaint.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ZensaLix.Options;

namespace ZensaLix.GUI.Controls
{
    // a class that intercepts the WM_PAINT message, and draws a colored border around the tabs we specify. 
    internal class OptionsTabControl : TabControl
    {
        private const int WM_PAINT = 0xF;
        /// <summary>
        /// Exposed as a mutable list and read on every WM_PAINT; each index is passed to
        /// GetTabRect, so it must name an existing tab.
        /// </summary>
        private readonly List<int> highligthTabs = new List<int>();
        internal List<int> HighligthTabs { get { return highligthTabs;}}

        internal OptionsTabControl()
        {
        }
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (DrawMode == TabDrawMode.OwnerDrawFixed)
            {
                using (var b = new SolidBrush(ThemeColors.Window))
                    e.Graphics.FillRectangle(b, this.ClientRectangle);
            
                // Each call repaints the whole strip and every header, not only the tab in
                // e.Index, and then returns without the base drawing.
                for (int i = 0; i < TabPages.Count; i++)
                {
                    TabPage page = TabPages[i];
                    RectangleF r = GetTabRect(i);
                    Color c1 = ThemeColors.Window;
                    Color c2 = ThemeColors.Window;
                    Color text = ThemeColors.WindowText;
                    // Both gradient stops are the window color, so the fill is effectively solid.
                    using (LinearGradientBrush br = new LinearGradientBrush(r, c1, c2, LinearGradientMode.Vertical))
                        e.Graphics.FillRectangle(br, r);
                    using (SolidBrush b = new SolidBrush(text))
                    {
                        StringFormat stFormat = new StringFormat();
                        e.Graphics.DrawString(page.Text, Font, b, CreateTabHeaderTextRect(r), stFormat);
                    }
                }
                return;
            }
            base.OnDrawItem(e);
        }
        private static RectangleF CreateTabHeaderTextRect(RectangleF tabTextArea)
        {
            // Insets the text 3 px from the left and 1 px from the top, trimming 1 px of height to
            // keep the bottom edge: a tab at (10,0,60,20) gives a text area of (13,1,60,19).
            tabTextArea.X += 3;
            tabTextArea.Y += 1;
            tabTextArea.Height -= 1;
            return tabTextArea;
        }
        protected override void WndProc(ref Message m)
        {
            // The base handles the paint first, so the frames drawn below sit on top of the
            // finished tabs instead of being painted over.
            base.WndProc(ref m);
            if (m.Msg == WM_PAINT && highligthTabs.Count > 0)
            {
                using (Graphics g = this.CreateGraphics())
                using (Pen p = new Pen(ThemeColors.AlertColor, 1))
                {
                    for (int i = 0; i < highligthTabs.Count; i++)
                    {
                        Rectangle r = GetTabRect(highligthTabs[i]);
                        if (r != Rectangle.Empty)
                        {
                            g.DrawRectangle(p, r.X, r.Y, r.Width, r.Height);
                        }
                    }
                }
            }
        }
    }
}
