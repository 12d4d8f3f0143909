/*
 * Handles a channel topic change. The channel is looked up on the server, or a new Channel object
 * is built when it is not tracked. Both plugin hosts can then suppress the event, and the setter
 * and time are recorded. Next it runs matching scripted on-before TOPIC handlers, refreshes the
 * topic UI, shows a tip and a message, and finally runs matching scripted TOPIC events. One
 * eatMessage value carries through every step: EatAll from the plugins stops everything, while any
 * other non-EatNone value hides the tip and message but lets UI updates and after-event scripts
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static ZensaLix.Utils.Enums;
using ZensaLix.GUI;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Core.IRCv3;
using static ZensaLix.IRC.Core.ModeParser;
using EatData = ZensaLix.Utils.Enums.EatData;
using Strings = ZensaLix.Utils.Strings;
using Logging = ZensaLix.Utils.Logging;
using Date = ZensaLix.Utils.Date;

namespace ZensaLix.IRC.Client.Events
{
    using Scripting = ZensaLix.IRC.Scripting.Scripting;

    static internal class OnTopic
    {
        /// <summary>
        /// Event fired when Channel Topic is received
        /// </summary>
        /// <param name="server">Server this event came from</param>
        /// <param name="channelName">Channel the message was sent to</param>
        /// <param name="user">Channel topic set by</param>
        /// <param name="topic">The message that was sent</param>
        /// <param name="rawMessage">The raw message</param>
        /// <param name="rawBytes">The raw bytes</param>
        /// <param name="localTime">The local time the message was received</param>
        /// <param name="serverTime">The time from the server</param>
        /// <param name="serverStamp">The server time stamp was available</param>
        /// <param name="messageTags">The raw message tags</param>
        internal static void IRCCore_OnTopic(Server server,
                                             string channelName, User user, string topic,
                                             string rawMessage, string rawBytes,
                                             DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {
            // Each host call takes the current eat value and returns an updated one, so the v1
            // host below sees the v2 host's decision.
            var eatMessage = EatData.EatNone;
            var channel = server.Channels.ContainsKey(channelName) ? server.Channels[channelName] : new Channel(server, channelName, string.Empty); // $chan() data and Caliases need to work

            // call Plugin Host
            eatMessage = PluginControl.PluginHostv2.SendTopic(channel.ChannelWrapperv2, 
                                                              (channel.Users.ContainsKey(user.Nick) ? channel.Users[user.Nick] : new ChannelUser(user, channel)).ChannelUserWrapperV2,
                                                              topic, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatMessage);
            // Runs after the v2 host and can raise or lower the eat value it returned.
            eatMessage = PluginControl.PluginHost.SendTopic(server.ServerWrapper, channel.ChannelWrapper,
                                                            server.FindUser(user.Nick).UserWrapper,
                                                            topic, eatMessage);
            // Returning here leaves TopicSetBy and TopicSetAt untouched, and no script, UI or
            // display step runs.
            if (eatMessage == EatData.EatAll)
                return;

            channel.TopicSetBy = user.Nick;
            // The set-time string is built from localTime, not serverTime, so it shows when this
            // client received the change.
            channel.TopicSetAt = Date.FixTime("%ddd %mmm %dd %HH:%ii:%ss %yyyy", localTime);

            // The same "channel¦server" key is used to find the channel form and is passed to
            // scripts as the window.
            var window = channelName + "¦" + server.Name;
            // The full mask, not only the nick, is what handler access levels are checked against.
            var fullMask = user.Mask;

            // A handler is skipped when its FullPath matches the script that most recently ran a
            // handler, so adjacent TOPIC handlers in one script run only once.
            var lastDoneScript = string.Empty;

            /***********************/
            /* Scripting.OnBefores */
            /***********************/
            
            if (Scripting.Events)
            {
                // Handlers run in list order, and a halt from one is visible to the later ones
                // through eatMessage.
                for (var i = 0; i < Scripting.OnBeforeEvents.Count; i++)
                {
                    var f = Scripting.OnBeforeEvents[i];
                    // TriggerParams holds the access level at [0], the event name at [1] and the
                    // window mask at [2]. The access check also produces accessLevel for $ulevel.
                    if (Strings.Compare(lastDoneScript, f.FullPath, true) || f.TriggerParams == null ||
                        !Strings.Compare(f.TriggerParams[1], "TOPIC", true) || !Grouping.CheckGroup(f) ||
                        !UserAccessLevels.CheckAccessLevel(f.TriggerParams[0], fullMask, out var accessLevel))
                        continue;

                    // NotHalted handlers are skipped once a plugin or an earlier on-before handler
                    // has eaten the message.
                    if (f.NotHalted && eatMessage != EatData.EatNone)
                        continue;

                    // Nicks are compared case-insensitively, so a topic set by our own nick in any
                    // case counts as "me".
                    if (f.NotMe && Strings.Compare(user.Nick, server.Nick, true))
                        continue;

                    if (f.Me && !Strings.Compare(user.Nick, server.Nick, true))
                        continue;

                    // OnlyOps requires our own nick to be in the channel's user list and to have
                    // IsOp; a channel built above for an untracked name will not pass this unless
                    // that list already holds our nick.
                    if (f.OnlyOps && !(channel != null && channel.Users.ContainsKey(server.Nick) && channel.Users[server.Nick].IsOp))
                        continue;

                    // Evaluate mask
                    var mask = Scripting.EvalParameter(f.TriggerParams[2], f.FullPath, channel, user, server, window, topic, rawMessage, rawBytes);

                    // The mask is evaluated first, so it can contain script identifiers; the
                    // handler runs only if the result matches this channel name.
                    if (!Tokens.IsWindowTok(WindowType.Channel, channelName, mask, out var _))
                        continue;

                    // Set only after every filter has passed, so a rejected handler does not block
                    // a later handler from the same script.
                    lastDoneScript = f.FullPath;

                    // Allocate system vars;
                    var systemVar = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                    // This records the halt state before this handler runs, not any halt the
                    // handler causes.
                    systemVar.Add("$halted", eatMessage != EatData.EatNone ? "$true" : "$false");
                    systemVar.Add("$ulevel", accessLevel);
                    // A level such as "+5" becomes "5" here. The "+" is still passed unchanged to
                    // the access check.
                    systemVar.Add("$clevel", f.TriggerParams[0].TrimStart(new [] {'+'}));
                    // This is whatever Topic the channel object holds; this method never assigns
                    // it, and the new text reaches scripts through the split topic arrays.
                    systemVar.Add("$topic", channel.Topic);
                    systemVar.Add("$msgtags", messageTags);
                    // $msgstamp is added only when the server sent a time, as whole Unix seconds.
                    if (serverStamp) { systemVar.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString()); }

                    // The RemoveEmptyEntries splits drop empty tokens and the plain splits keep
                    // them. For example, "a  b" becomes ["a","b"] in the first form and
                    // ["a","","b"] in the second.
                    var haltMessage = Scripting.OnBeforeEvent(new Script(f), "TOPIC", user, channel, server,
                                                              channelName + "¦" + server.Name,
                                                              topic.Split(new []{" "}, StringSplitOptions.RemoveEmptyEntries), // $1-
                                                              rawMessage.Split(new []{" "}, StringSplitOptions.RemoveEmptyEntries), // $2-
                                                              topic.Split(new []{' '}), // $1
                                                              rawMessage.Split(new []{' '}), // $2
                                                              rawBytes.Split(new []{' '}), // $1
                                                              topic.Split(new []{' '}), // text
                                                              systemVar, new List<ModesStruct>(), eatMessage != EatData.EatNone);

                    // A halt only turns EatNone into EatText, so an existing plugin eat value is
                    // never overwritten.
                    if (eatMessage == EatData.EatNone & haltMessage)
                        eatMessage = EatData.EatText;
                }
            }

            /*******************************/
            /* MainForm Update Topic Box */
            /*******************************/
            if (Options.Options.MainForm.ChannelEditForm != null)
                Options.Options.MainForm.ChannelEditForm.RefreshChannel(topic);

            /**********************/
            /* Update Topic Lines */
            /**********************/
            var channelForm = WindowControl.GetFormWindow(window);
            // The topic line and window title refresh even when the message was eaten, as long as
            // it was not EatAll.
            WindowControl.TopicChanged(topic, channelForm);
            WindowControl.RefreshChannelWindowTitle(channelForm);

            /*****************/
            /* Display */
            /*****************/
            // BoldiFy Nick
            var boldNick = Options.Options.BoldiFyText(user.Nick);
            // A value of 1 sends the line to the server window and any other value to the channel
            // window; the value 2 is also passed as the last Insert argument. For the tip below,
            // only 0 selects the channel window.
            var eventDestination = Options.WindowOptions.ShowEvent(EventName.Topic, channelName, server.Network);

            // The appended formatting-reset control character stops colours or bold left open in
            // the topic from spilling into text after it.
            var coloredTopicSetTo = topic + "\u000F";
            // A tip appears only if nothing ate the message and the ChannelTopic tip is enabled.
            if (eatMessage == EatData.EatNone &&
                TipsOptions.UseTips &&
                TipsOptions.TipsList[TipsItem.ChannelTopic] == 1)
                    Options.Options.MainForm.ShowTip(TipsOptions.TipTimes, Language.Topic + Environment.NewLine + server.Network, String.Format(Language._0On1HasChangedTopicTo2, user.Nick,
                                channelName, topic), 
                                eventDestination == 0 ? window : server.Name, TipsItem.ChannelTopic, user.Mask, server);

            // The line is shown only when no plugin or on-before handler ate it.
            if (eatMessage == EatData.EatNone)
                Messages.Insert(null, string.Empty, null,
                                 string.Format(Language.ChangesTopicTo1, boldNick, coloredTopicSetTo), 
                                 eventDestination == 1 ? server.Name : window, 
                                 MessageType.MsgServer,
                                 ColorOptions.GetEventColor(EventNameColors.Topic),
                                 localTime, EventName.Topic, eventDestination == 2);

            /************************/
            /* Scripting.OnEvents */
            /************************/
            if (!Scripting.Events)
                return;

            // This is reset so that scripts that ran in the on-before loop are not skipped here.
            lastDoneScript = string.Empty;
            for (var i = 0; i < Scripting.OnEvents.Count; i++)
            {
                var f = Scripting.OnEvents[i];
                if (Strings.Compare(lastDoneScript, f.FullPath, true) || f.TriggerParams == null ||
                    !Strings.Compare(f.TriggerParams[1], "TOPIC", true) || !Grouping.CheckGroup(f) ||
                    !UserAccessLevels.CheckAccessLevel(f.TriggerParams[0], fullMask, out var accessLevel))
                    continue;

                // Halts from the on-before loop now count too, so NotHalted handlers are skipped
                // when any earlier stage ate the message.
                if (f.NotHalted && eatMessage != EatData.EatNone)
                    continue;

                if (f.NotMe && Strings.Compare(user.Nick, server.Nick, true))
                    continue;

                if (f.Me && !Strings.Compare(user.Nick, server.Nick, true))
                    continue;

                if (f.OnlyOps && !(channel != null && channel.Users.ContainsKey(server.Nick) && channel.Users[server.Nick].IsOp))
                    continue;

                // Evaluate mask
                var mask = Scripting.EvalParameter(f.TriggerParams[2], f.FullPath, channel, user, server, window, topic, rawMessage, rawBytes);

                if (!Tokens.IsWindowTok(WindowType.Channel, channelName, mask, out var _))
                    continue;

                lastDoneScript = f.FullPath;

                // Allocate system vars;
                var systemVar = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                systemVar.Add("$halted", eatMessage != EatData.EatNone ? "$true" : "$false");
                systemVar.Add("$ulevel", accessLevel);
                systemVar.Add("$clevel", f.TriggerParams[0].TrimStart(new [] {'+'}));
                systemVar.Add("$topic", channel.Topic);
                systemVar.Add("$msgtags", messageTags);
                // The system variables are rebuilt for each handler, so no handler sees another's
                // dictionary.
                if (serverStamp) { systemVar.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString()); }

                // Each handler call gets its own id from the shared counter. For example, a
                // counter of 41 gives eventId 42 and stores 42.
                long eventId;
                if (Scripting.EventId != long.MaxValue - 1)
                {
                    eventId = Scripting.EventId + 1;
                    Scripting.EventId = eventId;
                }
                else
                {
                    // Once the counter equals long.MaxValue - 1 it is left at that value, and each
                    // later event gets id 0.
                    eventId = 0;
                }

                // New empty variable dictionaries and lists are passed for each handler, so locals
                // from one handler never reach the next.
                Scripting.OnEvent(
                    new Script(f), "TOPIC", eventId, string.Empty, user, channel, server,
                    channelName + "¦" + server.Name,
                    topic.Split(new []{" "}, StringSplitOptions.RemoveEmptyEntries), // $1-
                    rawMessage.Split(new []{" "}, StringSplitOptions.RemoveEmptyEntries), // $2-
                    topic.Split(new []{' '}), // $1
                    rawMessage.Split(new []{' '}), // $2
                    rawBytes.Split(new []{' '}), // $1
                    topic.Split(new []{' '}), // text
                    systemVar, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                    new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(),
                    new List<ModesStruct>(), null, null);
            }
        }
    }
}
