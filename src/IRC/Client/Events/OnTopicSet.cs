using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows.Forms;
using static ZensaLix.Utils.Enums;
using ZensaLix.GUI;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Core.IRCv3;
using ZensaLix.IRC.Scripting;
using IrcCore = ZensaLix.IRC.Core.IrcCore;
using Date = ZensaLix.Utils.Date;
using EatData = ZensaLix.Utils.Enums.EatData;
using Channel = ZensaLix.IRC.Core.Channel.Channel;
using Server = ZensaLix.IRC.Core.Server;
using Strings = ZensaLix.Utils.Strings;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Utils;
using Scripting = ZensaLix.IRC.Scripting.Scripting;

namespace ZensaLix.IRC.Client.Events
{
    /// <summary>
    /// Handles the reply that gives who set a channel topic and when. It only prints. No channel
    /// state changes here.
    /// </summary>
    static internal class OnTopicSet
    {
        /// <summary>
        /// Event fired when Topic Set command is recieved
        /// </summary>
        /// <param name="server">Server this event came from</param>
        /// <param name="user">User this event came from</param>
        /// <param name="channelName">Channel this event is for</param>
        /// <param name="setAt">Time that the topic was set</param>
        /// <param name="setBy">The User that set the topic</param>
        /// <param name="rawMessage">The raw message</param>
        /// <param name="rawBytes">The raw bytes of the message</param>
        /// <param name="localTime">The local time the message was received</param>
        /// <param name="serverTime">The time from the server</param>
        /// <param name="serverStamp">The server time stamp was available</param>
        /// <param name="messageTags">The raw message tags</param>
        internal static void IRCCore_OnTopicSet(Server server, User user,
                                                string channelName, string setAt, string setBy,
                                                string rawMessage, string rawBytes,
                                                DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {
            var eatMessage = EatData.EatNone;

            // call Plugin Host
            eatMessage = PluginControl.PluginHost.GetData(server.ServerWrapper, rawMessage, eatMessage);

            var window = channelName + "¦" + server.Name;
            // setAt is shown exactly as the caller passes it. It is not parsed here.
            var boldNickSetBy = Options.Options.BoldiFyText(setBy);
            var boldTimeSetAt = Options.Options.BoldiFyText(setAt);

            // EatAll from the legacy plugin host skips the v2 hosts, the raw scripts and the
            // display.
            if (eatMessage == EatData.EatAll)
                return;

            // call Plugin Host v2
            var tagsArray = MessageTags.MessageTagsArray(messageTags);
            // Index 1 is the command token, e.g. ":server 333 me #chan nick 123" gives "333".
            var rawMessageArray = rawMessage.Split(' ');
            var message = IrcCore.GetMessage(rawMessage);
            eatMessage = PluginControl.PluginHostv2.SendRawServerEventReceived(server.ServerWrapperv2, rawMessageArray[1], message, rawMessage, rawBytes, serverTime,
                                                                               tagsArray, eatMessage);
            eatMessage = OnRaw.LoopOnRaw(rawMessageArray[1], eatMessage, server, user, message, rawMessage, rawBytes, localTime, serverTime, serverStamp, messageTags);

            // Same routing as the topic reply: a channel missing from server.Channels sends the
            // text to the server window.
            var eventDestination = server.Channels.ContainsKey(channelName) ? Options.WindowOptions.ShowEvent(EventName.Topic, channelName, server.Network) : 1;

            // Any eat level, EatText included, suppresses this line.
            if (eatMessage == EatData.EatNone)
                    Messages.Insert(null, string.Empty, null, 
                                    string.Format(Language.TopicSetBy0At1, boldNickSetBy, boldTimeSetAt),
                                                  eventDestination == 1 ? server.Name : window, 
                                                  MessageType.MsgServer | MessageType.MsgNoHighlight, 
                                                  ColorOptions.GetEventColor(EventNameColors.Topic), 
                                                  localTime, EventName.Topic, eventDestination == 2);
        }
    }
}
