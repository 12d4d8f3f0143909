/*
 * A status-strip label that owns a ToolTip with its own show, hide and reshow timings.
 */
using System.Windows.Forms;

namespace ZensaLix {
    public class StatusLabel : ToolStripStatusLabel {
        private readonly ToolTip toolTip = new ToolTip();

        public StatusLabel() {
            toolTip.AutoPopDelay = 5000;
            toolTip.InitialDelay = 1000;
            toolTip.ReshowDelay = 500;
        }
    }
}
