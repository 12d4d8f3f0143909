using System;
using System.Windows.Forms;

namespace ZensaLix.IRC.Scripting.Dialogs
{
    /// <summary>
    /// Override the checkedlistbox to add our custom mouseevents
    /// </summary>
    internal class DialogCheckedListBox : CheckedListBox
    {
        private bool ignoreSelection;

        internal bool IgnoreSelection
        {
            set { ignoreSelection = value; }
        }


        /// <summary>
        /// Do our own clickhandling.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            DialogItems.ControlDoubleClick(this, EventArgs.Empty);
        }

        /// <summary>
        /// Do our own clickhandling.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // When IgnoreSelection is set, single clicks are not reported, but double clicks still
            // are.
            if (ignoreSelection)
                return;
            // Posting the report lets the current mouse message finish first, so the engine sees
            // the list as it stands after the click.
            BeginInvoke((MethodInvoker)delegate
            {
                DialogItems.ControlClick(this, EventArgs.Empty);
            });
        }

    }
}
