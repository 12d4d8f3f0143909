/*
 * Handles an echoed DCC request with an empty body, so such echoes produce no output or window
 * change.
 */
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;
using System;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnEchoMessageDccRequest
    {
        #region IRCCore OnEchoMessageDccRequest

        internal static void IRCCore_OnEchoMessageDccRequest(Server server, Channel channel, User user, string command, string args, string rawMessage, DateTime serverTime, string messageTags)
        {
            // Not in use
        }

        #endregion
    }
}
