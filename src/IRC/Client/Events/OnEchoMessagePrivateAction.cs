/*
 * Shows an action the own client sent to a user in that user's query window, creating the window
 * if needed. A new window gets the user's ident@host as its topic text. An existing window has its
 * idle time reset, and its title and topic are refreshed when the shown host is empty or differs.
 * The emote line is then inserted under the own nick.
 */
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Core;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;
using System;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnEchoMessagePrivateAction
    {
        #region IRCCore OnEchoMessagePrivateAction

        internal static void IRCCore_OnEchoMessagePrivateAction(Server server, User user, string message, string rawMessage, string rawBytes, bool fake, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {           
            var fw = string.Format("{0}{1}{2}{3}", '\u0002', user.Nick, '¦', server.Name);
            var userHostname = string.Format("{0}@{1}", user.Ident, user.Host);

            if (!WindowControl.CheckWindow(fw))
            {
                WindowControl.AddWindow("\u0002" + user.Nick, server.Name, string.Empty, false, WindowType.Private, string.Empty);
                // The topic box is looked up after the window is added, and it is filled only if
                // the lookup returns one.
                TopicBox tB = WindowControl.GetTopicTextBox(fw);
                if (tB != null)
                    tB.Text = userHostname;
            }
            else
            {
                FormWindow formWindow = WindowControl.GetFormWindow(fw);
                if (formWindow != null)
                {
                    formWindow.Idle = DateTime.UtcNow;
                    if (formWindow.TopicBox != null)
                    {
                        // The title is refreshed and the topic reset only when the stored host is
                        // empty or fails Strings.Compare against the current ident@host.
                        if (string.IsNullOrEmpty(formWindow.TopicBox.Text) || !Strings.Compare(formWindow.TopicBox.Text, userHostname, true))
                        {
                            WindowControl.RefreshPrivWindowTitle(formWindow);
                            formWindow.TopicBox.Text = userHostname;
                        }
                    }
                }
            }

            Messages.Insert(server.Nick, string.Empty, string.Empty, message, fw, MessageType.MsgEmote, -1, localTime);
        }

        #endregion
    }
}
