/*
 * Passes the legacy plugin API's editbox calls straight to the GUI Editbox control: every property
 * and Select read or write the control itself, so values are always current and a set goes
 * straight to the control.
 */
using ZensaLix.GUI.Controls;
using ZensaLix.Plugins.Api;

namespace ZensaLix.Plugins.Interfaces
{
    /// <summary>
    /// The editbox of a window as the legacy plugins see it.
    /// </summary>
    public class EditboxWrapper : IEditbox
    {
        private readonly Editbox editbox;

        /// <summary>
        /// Internal, so only code in this assembly can create a wrapper.
        /// </summary>
        internal EditboxWrapper(Editbox editbox)
        {
            this.editbox = editbox;
        }

        public string Text { get { return editbox.Text; } set { editbox.Text = value; } }

        public int SelectionStart { get { return editbox.SelectionStart; } set { editbox.SelectionStart = value; } }

        public int SelectionLength { get { return editbox.SelectionLength; } set { editbox.SelectionLength = value; } }

        public string SelectedText { get { return editbox.SelectedText; } set { editbox.SelectedText = value; } }

        public void Select(int start, int length)
        {
            editbox.Select(start, length);
        }
    }
}
