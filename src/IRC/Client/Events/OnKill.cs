/*
 * Prints a "killed by" notice for a server KILL to the server window, naming the killer and ending
 * the reason with an \x000F formatting reset.
 */
using System;
using ZensaLix.IRC.Core;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnKill
    {
        internal static void IRCCore_OnKill(Server server, User user, string killReason, DateTime localTime, string messageTags)
        {
            Messages.Insert(null, string.Empty,
                string.Empty,
                string.Format(Language.YouWereKilledBy01, user.Nick,
                    killReason + "\x000F"), server.Name, MessageType.MsgServer, -1, localTime);
        }
    }
}
