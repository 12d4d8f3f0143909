/*
 * Handles an echoed CTCP reply with an empty body, so such echoes produce no output, script event
 * or window change.
 */
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Scripting;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;
using System;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnEchoMessageCtcpReply
    {
        #region IRCCore OnEchoMessageCtcpReply

        internal static void IRCCore_OnEchoMessageCtcpReply(Server server, Channel channel, User user, string command, string args, string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {
            // Not in use
        }

        #endregion
    }
}
