using ZensaLix.GUI;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Core;
using ZensaLix.Utils;
using ZensaLix.Options;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.IRC.Client.Events
{
    /// <summary>
    /// Applies a nick change to the private window and the channel windows without printing
    /// anything or running scripts.
    /// </summary>
    internal static class OnNickChanged
    {
        /// <summary>
        /// Ensures the correct nickname is used in all the windows.
        /// </summary>
        /// <param name="server">Server details</param>
        /// <param name="nick">Old nickname</param>
        /// <param name="newNick">New nickname</param>
        internal static void IRCCore_OnNickChanged(Server server, string nick, string newNick, SafeDictionary<string, string> channelPrefix)
        {
            // What window is this for? only done for private messages windows
            var windowName = '\u0002' + nick + '¦' + server.Name;
            var fixedNewNick = '\u0002' + newNick + '¦' + server.Name;

            if (WindowControl.CheckWindow(windowName) && !WindowControl.CheckWindow(fixedNewNick))
            {
                WindowControl.Rename(windowName, fixedNewNick);
                WindowControl.SetWindowTabText(fixedNewNick, newNick);
                WindowControl.RefreshPrivWindowTitle(WindowControl.GetFormWindow(fixedNewNick));
            }

            foreach (string prefix in channelPrefix.Keys)
            {
                windowName = prefix + "¦" + server.Name;

                // Is there a channel window open?
                FormWindow formWindow = WindowControl.GetFormWindow(windowName);
                if (formWindow != null)
                {
                    // The treebar entry is replaced rather than renamed, with the user's prefix
                    // kept on both sides.
                    Options.Options.MainForm.DockManager.Treebar.RemoveUser(windowName, channelPrefix[prefix] + nick);
                    Options.Options.MainForm.DockManager.Treebar.AddUser(windowName, new[] { channelPrefix[prefix] + newNick }, server.UserPrefix);

                    // Nick in the nicklist with prefix? Lets change it.
                    if (formWindow.Nicklist != null)
                    {
                        formWindow.Nicklist.RenameNick(channelPrefix[prefix] + nick, channelPrefix[prefix] + newNick);
                        Options.Options.MainForm.DockManager.RenameNick(channelPrefix[prefix] + nick, channelPrefix[prefix] + newNick, formWindow);
                    }
                    WindowControl.RefreshChannelWindowTitle(formWindow);
                }
            }
        }
    }
}
