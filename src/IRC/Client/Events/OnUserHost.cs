using System;
using System.Linq;
using static ZensaLix.Utils.Enums;
using ZensaLix.GUI;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.IRCv3;
using ZensaLix.IRC.Scripting;
using IrcCore = ZensaLix.IRC.Core.IrcCore;
using EatData = ZensaLix.Utils.Enums.EatData;
using Server = ZensaLix.IRC.Core.Server;
using Strings = ZensaLix.Utils.Strings;
using ZensaLix.IRC.Core.Channel;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Client.Events
{
    using Scripting = ZensaLix.IRC.Scripting.Scripting;

    /// <summary>
    /// Handles a userhost reply. It is used to find the external address for our own nick, to run
    /// commands queued behind userhost lookups, or else to print the reply.
    /// </summary>
    static internal class OnUserHost
    {
        /// <summary>
        /// Event fired when User Host command is received
        /// </summary>
        /// <param name="server">Server this event came from</param>
        /// <param name="user">User this event came from</param>
        /// <param name="nick">The User's Nickname</param>
        /// <param name="host">The User's Host</param>
        /// <param name="message">The message that was sent</param>
        /// <param name="rawMessage">The raw message</param>
        /// <param name="rawBytes">The raw bytes</param>
        /// <param name="localTime">The local time the message was received</param>
        /// <param name="serverTime">The time from the server</param>
        /// <param name="serverStamp">The server time stamp was available</param>
        /// <param name="messageTags">The raw message tags</param>
        internal static void IRCCore_OnUserHost(Server server, User user,
                                                string nick, string host, string message,
                                                string rawMessage, string rawBytes, 
                                                DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {
            var eatMessage = EatData.EatNone;
            
            // call Plugin Host
            eatMessage = PluginControl.PluginHost.GetData(server.ServerWrapper, rawMessage, eatMessage);

            if (eatMessage == EatData.EatAll)
                return;

            var rawMessageArray = rawMessage.Split(' ');
            var msg = IrcCore.GetMessage(rawMessage);
            eatMessage = OnRaw.LoopOnRaw(rawMessageArray[1], eatMessage, server, user, msg, rawMessage, rawBytes, localTime, serverTime, serverStamp, messageTags);

            // A reply for our own nick with a host, while ExipFetched is false, goes to GetHostIp.
            // Nothing is printed and the queue stays untouched.
            if (!server.ExipFetched && !string.IsNullOrEmpty(host)
                && Strings.Compare(nick, server.Nick, true))
            {
                eatMessage = EatData.EatText;
                OnRaw.GetHostIp(server, host);
                return;
            }

            // Every queued entry is handled by this single reply, and then the queue is emptied. A
            // queued entry is never printed as "Userhost:".
            if (server.Userhosts.Count > 0)
            {
                eatMessage = EatData.EatText;
                
                for (var i = 0; i < server.Userhosts.Count; i++)
                {
                    // An empty host means the lookup failed, so each entry reports "no such user"
                    // to the error window.
                    if (string.IsNullOrEmpty(host))
                    {
                        Scripting.ClientMessage(
                            "/" + server.Userhosts[i].Command + ": " +
                            String.Format(Language.NoSuchUser0, server.Userhosts[i].Nick),
                            Options.Options.GetOutputWin(EventName.Error, server.Name), false);
                    }
                    else
                    {
                        // "/." runs the command quietly. The command runs in whichever window is
                        // selected, not in the one that queued it.
                        Scripting.ExecuteAlias((server.Userhosts[i].Quiet ? "/." : "/") + server.Userhosts[i].Command +
                                                " " + server.Userhosts[i].Parameters, 
                                                WindowControl.SelectedWindow, null);
                    }
                }

                server.Userhosts.Clear();
            }

            // Reached with EatNone only when raw scripts left it unchanged and nothing was queued.
            if (eatMessage != EatData.EatNone)
                return;

            // The -1 colour argument differs from the event colours used by the other handlers.
            Messages.Insert(null, string.Empty, string.Empty, "Userhost: " + message,
                            server.Name, 
                            MessageType.MsgServer, -1, localTime);
        }
    }
}
