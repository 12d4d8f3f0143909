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
    /// Handles the topic text a server sends for a channel, shown as "topic is". Plugins and raw
    /// scripts may eat it.
    /// </summary>
    static internal class OnTopics
    {
        /// <summary>
        /// Event fired when Topics command is recieved
        /// </summary>
        /// <param name="server">Server this event came from</param>
        /// <param name="user">User this event came from</param>
        /// <param name="channelName">Channel this event is for</param>
        /// <param name="topic">Topic For Channel</param>
        /// <param name="rawMessage">The raw message</param>
        /// <param name="rawBytes">The raw bytes of the message</param>
        /// <param name="localTime">The local time the message was received</param>
        /// <param name="serverTime">The time from the server</param>
        /// <param name="serverStamp">The server time stamp was available</param>
        /// <param name="messageTags">The raw message tags</param>
        internal static void IRCCore_OnTopics(Server server, User user,
                                              string channelName, string topic,
                                              string rawMessage, string rawBytes,
                                              DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {
            var eatMessage = EatData.EatNone;
            var channel = server.Channels.ContainsKey(channelName) ? server.Channels[channelName] : null;

            // call Plugin Host
            eatMessage = PluginControl.PluginHost.GetData(server.ServerWrapper, rawMessage, eatMessage);

            var window = channelName + "¦" + server.Name;
            var joinedTopic = topic + "\u000F";

            // Locals are built first, but nothing visible happens before this EatAll check.
            if (eatMessage == EatData.EatAll)
                return;

            // call Plugin Host v2
            var tagsArray = MessageTags.MessageTagsArray(messageTags);
            // Index 1 is read as the command token, so the raw line must have a prefix. For
            // example ":server 332 me #chan :text" gives "332".
            var rawMessageArray = rawMessage.Split(' ');
            var message = IrcCore.GetMessage(rawMessage);
            eatMessage = PluginControl.PluginHostv2.SendRawServerEventReceived(server.ServerWrapperv2, rawMessageArray[1], message, rawMessage, rawBytes, serverTime,
                                                                               tagsArray, eatMessage);
            // Raw scripts get the plugin result and may raise it further.
            eatMessage = OnRaw.LoopOnRaw(rawMessageArray[1], eatMessage, server, user, message, rawMessage, rawBytes, localTime, serverTime, serverStamp, messageTags);

            /**********************/
            /* Update Topic Lines */
            /**********************/
            WindowControl.TopicChanged(channel);
            // The topic line and the title refresh before the eat check, so eaten text still
            // updates the window.
            WindowControl.RefreshChannelWindowTitle(WindowControl.GetFormWindow(window));

            // When there is no channel object the text always goes to the server window (1).
            var eventDestination = channel == null ? 1 : Options.WindowOptions.ShowEvent(EventName.Topic, channelName, server.Network);

            // Marked MsgNoHighlight so the topic text cannot trigger a highlight.
            if (eatMessage == EatData.EatNone)
                    Messages.Insert(null, string.Empty, null,
                                    string.Format(Language.TopicIs0, joinedTopic),
                                                  eventDestination == 1 ? server.Name : window, 
                                                  MessageType.MsgServer | MessageType.MsgNoHighlight, 
                                                  ColorOptions.GetEventColor(EventNameColors.Topic), 
                                                  localTime, EventName.Topic, eventDestination == 2);
        }
    }
}
