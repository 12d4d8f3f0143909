using System;
using System.Windows.Forms;

namespace ZensaLix.GUI.Controls
{
    class CustomToolStripPanel : ToolStripPanel
    {
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // 0x14 is WM_ERASEBKGND; any exception while erasing the background is swallowed
                // instead of escaping the message loop.
                case 0x14:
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
