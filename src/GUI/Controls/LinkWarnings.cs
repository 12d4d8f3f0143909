using System;
using System.Windows.Forms;

namespace ZensaLix.GUI.Controls
{
    /// <summary>
    /// The confirmation asked before a clicked link is opened, when the Links option LinkWarning
    /// is on.
    /// </summary>
    internal static class LinkWarnings
    {
        /// <summary>
        /// Returns true when the link may be opened: the warning is off, or the user answered Yes.
        /// link is the link to open.
        /// </summary>
        internal static bool LinkWarning(string url, Form form, out string link)
        {
            link = url;
            if (!Options.Links.LinkWarning) return true;
            return RtlAwareBox.Show(form, Language.Youhaveclickedonalink + Environment.NewLine + Environment.NewLine + url, Language.LinkWarning,
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
        }
    }
}
