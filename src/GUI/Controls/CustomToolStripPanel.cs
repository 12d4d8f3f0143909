using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.GUI.Controls
{
    class CustomToolStripPanel : ToolStripPanel
    {
        /// <summary>
        /// Mono measures the bars as if they shared one row; the panel takes the height (left and
        /// right: the width) of all its rows.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            var size = base.GetPreferredSize(proposedSize);
            if (Rows.Length == 0) return size;
            var last = Rows[Rows.Length - 1].Bounds;
            return Orientation == Orientation.Horizontal ? new Size(size.Width, Math.Max(size.Height, last.Bottom)) : new Size(Math.Max(size.Width, last.Right), size.Height);
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // 0x14 is WM_ERASEBKGND; any exception while erasing the background is swallowed
                // instead of escaping the message loop.
                case WindowsMessages.WM_ERASEBKGND:
                    try
                    {
                        base.WndProc(ref m);
                    }
                    catch (Exception)
                    {
                    }
                    break;

                default:
                    base.WndProc(ref m);
                    break;
            }
        }
    }
}
