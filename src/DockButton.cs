/*
 * A ToolStripButton subclass that adds only an empty constructor.
 */
using System.Windows.Forms;

namespace ZensaLix {
    public class DockButton : ToolStripButton {
        public DockButton() {
        }
    }
}
