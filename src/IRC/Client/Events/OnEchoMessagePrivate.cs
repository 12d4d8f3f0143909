/*
 * Handles the echo of a private message we sent. It finds or creates the query window for the
 * target nick on this server and keeps that window's topic box showing the target's ident@host. It
 * then writes the message into the window under our own nick. Window lookup and creation go
 * through WindowControl, and output goes through Messages.Insert.
 */
using System;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Core;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnEchoMessagePrivate
    {
        /***************************************************************************
        *  Event Name   : ON ECHO_MESSAGE_PRIVATE                                  *
        *  Description  : Triggers when you send a PRIVMSG.                        *
        ***************************************************************************/
        internal static void IRCCore_OnEchoMessagePrivate(Server server, User user, User targetUser, string message,
            string rawMessage, string rawBytes, bool fake, DateTime localTime, DateTime serverTime, bool serverStamp,
            string messageTags)
        {
            var targetUserNick = targetUser.Nick;
            // The query window key is a bold control character, the nick, '¦' and the server name,
            // so nick "bob" on server "net" gives "\x0002bob¦net". AddWindow below gets the bold
            // nick and the server name as separate arguments, and the same key is then used to
            // find the new window's topic box.
            string windowname = string.Format("{0}{1}{2}{3}", '\x0002', targetUserNick, '¦', server.Name);
            string topic = string.Format("{0}@{1}", targetUser.Ident, targetUser.Host);

            if (!WindowControl.CheckWindow(windowname))
            {
                // Create a new window since no windows found.
                WindowControl.AddWindow('\x0002' + targetUserNick, server.Name, string.Empty, false,
                    WindowType.Private, string.Empty, false);
                // Set the topic to their host.
                TopicBox tBox = WindowControl.GetTopicTextBox(windowname);
                // The topic box lookup can return null, in which case the new window is left
                // without a topic.
                if (tBox != null)
                {
                    tBox.Text = topic;
                }
            }
            else
            {
                FormWindow frmWin = WindowControl.GetFormWindow(windowname);
                if (frmWin != null)
                {
                    // Idle is stamped with UTC time on every echoed message to an existing query
                    // window.
                    frmWin.Idle = DateTime.UtcNow; // Set the last message for the query.
                    // Update the query title if the topic text has changed
                    if (frmWin.TopicBox != null && (string.IsNullOrEmpty(frmWin.TopicBox.Text) ||
                                                    !Strings.Compare(frmWin.TopicBox.Text, topic, true)))
                    {
                        // The title is refreshed before the new ident@host is stored, and only
                        // when the box is empty or its text differs from the current topic.
                        WindowControl.RefreshPrivWindowTitle(frmWin);
                        frmWin.TopicBox.Text = topic;
                    }
                }
            }

            // The sender is server.Nick, which is our own nick, and -1 is passed for the colour.
            Messages.Insert(server.Nick, string.Empty, string.Empty, message, windowname, MessageType.MsgUser, -1,
                localTime);
        }
    }
}
