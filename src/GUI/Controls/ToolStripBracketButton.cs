/*
 * Toolbar button that shows its ToolTipText through its own ToolTip, on the parent strip 20 pixels
 * above the cursor when hovered, and hides it on mouse leave.
 */
using System.Windows.Forms;

namespace ZensaLix.GUI.Controls
{
    internal class ToolStripBracketButton : ToolStripButton
    {
        private readonly ToolTip toolTip = new ToolTip();

        protected override void OnMouseHover(System.EventArgs e)
        {
            var loc = new System.Drawing.Point(Cursor.Position.X, Cursor.Position.Y - 20);
            toolTip.Show(ToolTipText,Parent, Parent.PointToClient(loc));
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            toolTip.Hide(Parent);
            base.OnMouseLeave(e);
        }
    }
}
