using System;
using System.Windows.Forms;

namespace ZensaLix.GUI.Controls.NewTabControl
{
    /// <summary>
    /// One page of a NewTabControl. Its Text is the header caption; its controls are the page
    /// content.
    /// </summary>
    internal class Tab : UserControl
    {
        /// <summary>
        /// A new caption changes the header size, so the owning tab control lays out again.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            var owner = Parent as NewTabControl;
            if (owner != null) owner.UpdateTabs();
        }
    }
}
