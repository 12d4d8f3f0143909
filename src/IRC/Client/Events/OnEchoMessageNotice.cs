/*
 * Writes a notice the own client sent into the currently selected window, prefixed with the
 * target, so target "bob" shows as "-> -bob-". The line is tagged as a notice and stamped with
 * local time.
 */
using ZensaLix.IRC.Core;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;
using System;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnEchoMessageNotice
    {
        #region IRCCore OnEchoMessageNotice

        internal static void IRCCore_OnEchoMessageNotice(Server server, string target, string message, string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {
            Messages.Insert(string.Empty, string.Empty, string.Format("-> -{0}-", target), message, WindowControl.SelectedWindow, MessageType.MsgNotice, -1, localTime);
        }

        #endregion
    }
}
