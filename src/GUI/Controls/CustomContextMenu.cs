/*
 * Context menu using the global renderer that stays open when a separator is clicked and closes on
 * Ctrl+Space.
 */
using System.Windows.Forms;

namespace ZensaLix.GUI.Controls
{
    /// <summary>
    /// Custom context menu strip
    /// </summary>
    internal sealed class CustomContextMenu : ContextMenuStrip
    {
        private bool ignoreclick;

        internal CustomContextMenu()
        {
            Renderer = Options.Options.GlobalRenderer;
        }

        protected override void OnItemClicked(ToolStripItemClickedEventArgs e)
        {
            // Remembered for OnClosing, which follows the click and cancels the close only when a
            // separator was clicked.
            ignoreclick = e.ClickedItem is ToolStripSeparator;
            base.OnItemClicked(e);
        }

        protected override void OnClosing(ToolStripDropDownClosingEventArgs e)
        {
            if (ignoreclick && e.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
            {
                e.Cancel = true;
            }

            base.OnClosing(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Ctrl+Space closes the menu, and the key press is not passed on.
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Space)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                Close();
                return;
            }

            base.OnKeyDown(e);
        }
    }
}
