/*
 * Handles an INVITE to a channel. The invite is offered to the v2 plugin host with a freshly built
 * Channel, then to the v1 host with our existing channel object or a new one; EatAll ends the
 * handler. It records the channel as the last invite, drops ignored senders and picks the output
 * window. It then runs before scripts that can raise pluginEvent to EatText. A tip and sound
 * follow only if nothing ate the event, and the handler then either auto-joins or prints an invite
 * notice. Finally, on-event scripts run with fresh event ids.
 */
using System;
using System.Collections.Generic;
using ZensaLix.GUI;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Classes = ZensaLix.IRC.Scripting.Classes;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnUserInvite
    {
        /***************************************************************************
         *  Event Name   : ON USER INVITE                                           *
         *  Description  : Triggers when user invited to channel.                   *
         ***************************************************************************/
        internal static void IRCCore_OnUserInvite(Server server, User user, string channel, string rawMessage, 
            string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {
            var pluginEvent = EatData.EatNone;

            // A new Channel object is built for the v2 wrapper, rather than taken from
            // server.Channels; chanUser comes from its user table or is a new ChannelUser.
            var userChannel = new Core.Channel.Channel(server, channel, string.Empty);
            var chanUser = userChannel.Users.ContainsKey(user.Nick) 
                ? userChannel.Users[user.Nick] 
                : new Core.Channel.ChannelUser(user, userChannel);

            pluginEvent = PluginControl.PluginHostv2.SendChannelInvite(server.ServerWrapperv2, userChannel.Name, chanUser.ChannelUserWrapperV2, rawMessage, rawBytes,
                serverTime, Core.IRCv3.MessageTags.MessageTagsArray(messageTags), pluginEvent);

            // The existing channel is used when we are already in it, otherwise a temporary one is
            // built for the v1 wrapper.
            Core.Channel.Channel curChannel = server.Channels.ContainsKey(channel)
                ? server.Channels[channel]
                : new Core.Channel.Channel(server, channel, string.Empty);
            var curUser = server.FindUser(user.Nick);

            pluginEvent = PluginControl.PluginHost.SendUserInvite(server.ServerWrapper, curChannel.ChannelWrapper, curUser.UserWrapper, pluginEvent);
            // EatAll returns before LastInvite is set. An ignore match returns after it, so an
            // ignored invite still becomes the last invite.
            if (pluginEvent == EatData.EatAll)
                return;

            // Add to the last invite list
            Options.Options.LastInvite = channel;

            // Check incoming ignores
            if (IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Invite, server, string.Empty, string.Empty))
                return;

            // Set the output window to use
            string outputWin = Options.Options.GetOutputWin(EventName.Invite, server.Name);

            string userMask = user.Mask; // get mask for scripts..
            string lastCleanScript = string.Empty;

            // Do on invite events
            if (Scripting.Scripting.Events)
            {
                for (int i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++)
                {
                    CoreScript scpt = Scripting.Scripting.OnBeforeEvents[i];
                    string userLevel;

                    // Scripts can be sent multiple events so make sure we arn't executing the same script multiple times
                    if (Strings.Compare(lastCleanScript, scpt.FullPath, true)) continue;

                    // Make sure script has trigger and event is invite
                    if (scpt.TriggerParams == null || !Strings.Compare(scpt.TriggerParams[1], "INVITE", true)) continue;

                    // Check group
                    if (!Classes.Grouping.CheckGroup(scpt)) continue;

                    // Check access level
                    if (!UserAccessLevels.CheckAccessLevel(scpt.TriggerParams[0], userMask, out userLevel)) continue;

                    // Check halted
                    if (scpt.NotHalted && pluginEvent != EatData.EatNone) continue;

                    // The trigger pattern is evaluated with no channel and with the output window
                    // as the window argument.
                    string triggerMatch = Scripting.Scripting.EvalParameter(scpt.TriggerParams[2], scpt.FullPath, null, user, server,
                        outputWin, string.Empty, rawMessage, rawBytes);

                    // Check match
                    string matchValue;
                    // The evaluated pattern is matched against the invited channel's name.
                    if (!Tokens.IsWindowTok(WindowType.Channel, channel, triggerMatch, out matchValue)) continue;

                    // The path is stored only once all checks pass; $chan carries the invited
                    // channel name to the script.
                    lastCleanScript = scpt.FullPath;

                    // Create variable list
                    var userVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        {"$chan", channel},
                        {"$halted", pluginEvent != EatData.EatNone ? "$true" : "$false"},
                        {"$ulevel", userLevel},
                        {"$clevel", scpt.TriggerParams[0].TrimStart('+')},
                        {"$msgtags", messageTags}
                    };
                    if (serverStamp)
                        userVariables.Add("$msgstamp", Date.DateToUnixTime(serverTime).ToString());

                    // Before scripts get a null channel and server.Name as the window.
                    bool result = Scripting.Scripting.OnBeforeEvent(new Scripting.Script(scpt), "INVITE",
                        user, null, server, server.Name, new string[0], rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                        new string[0], rawMessage.Split(' '), rawBytes.Split(' '),
                        new string[0], userVariables, new List<ModeParser.ModesStruct>(), pluginEvent != EatData.EatNone);

                    // The first script returning true raises EatNone to EatText, which marks later
                    // scripts as halted.
                    if (pluginEvent == EatData.EatNone && result)
                    {
                        pluginEvent = EatData.EatText;
                    }
                }
            }

            // Check if we can display tips
            if (pluginEvent == EatData.EatNone)
            {
                // The tip and sound appear only when no plugin or script ate the invite.
                if (TipsOptions.UseTips == true && TipsOptions.TipsList[TipsItem.OtherInvite] == 1)
                {
                    Options.Options.MainForm.ShowTip(TipsOptions.TipTimes, Language.Invite + Environment.NewLine + server.Network,
                        string.Format(Language._0HasInvitedYouToJoinChannel1, user.Nick, channel), outputWin, TipsItem.OtherInvite, user.Mask, server);
                }

                Highlights.PlayEventSound (SoundEvent.Invite, string.Empty, null);
            }

            // Auto-join happens even when scripts ate the text, unless the channel is on the
            // invite-ignore list for this server.
            if (General.AutoJoinInvite && !Options.Options.CheckInviteIgnore(channel, server))
            {
                IrcClient.Join(channel, server);
            }
            else if (pluginEvent != EatData.EatText)
            {
                // The notice is printed only when auto-join did not run and the text was not
                // eaten; EatAll has already returned by this point.
                string snick = Options.Options.BoldiFyText(user.Nick);
                string sChannel = Options.Options.BoldiFyText(channel);
                Messages.Insert(null, string.Empty, string.Empty,
                    string.Format(Language.InvitesYouToJoin1, snick, sChannel), outputWin, MessageType.MsgServer, -1, localTime);
            }

            // Unlike the before-event loop, this loop is not gated on Scripting.Scripting.Events,
            // and it runs whether or not we auto-joined.
            lastCleanScript = string.Empty;
            // Find any on event scripts
            for (int i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
            {
                CoreScript scpt = Scripting.Scripting.OnEvents[i];
                string userLevel;

                // Scripts can be sent multiple events so make sure we arn't executing the same script multiple times
                if (Strings.Compare(lastCleanScript, scpt.FullPath, true)) continue;

                // Make sure script has trigger and event is invite
                if (scpt.TriggerParams == null || !Strings.Compare(scpt.TriggerParams[1], "INVITE", true)) continue;

                // Check group
                if (!Classes.Grouping.CheckGroup(scpt)) continue;

                // Check access level
                if (!UserAccessLevels.CheckAccessLevel(scpt.TriggerParams[0], userMask, out userLevel)) continue;

                // Check halted
                if (scpt.NotHalted && pluginEvent != EatData.EatNone) continue;

                // The same filters as the before pass are applied, with the halted check using the
                // final pluginEvent.
                string triggerMatch = Scripting.Scripting.EvalParameter(scpt.TriggerParams[2], scpt.FullPath, null, user, server,
                    outputWin, string.Empty, rawMessage, rawBytes);

                // Check match
                string matchValue;
                if (!Tokens.IsWindowTok(WindowType.Channel, channel, triggerMatch, out matchValue)) continue;

                lastCleanScript = scpt.FullPath;

                // Create variable list
                var userVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    {"$chan", channel},
                    {"$halted", pluginEvent != EatData.EatNone ? "$true" : "$false"},
                    {"$ulevel", userLevel},
                    {"$clevel", scpt.TriggerParams[0].TrimStart('+')},
                    {"$msgtags", messageTags}
                };
                if (serverStamp)
                    userVariables.Add("$msgstamp", Date.DateToUnixTime(serverTime).ToString());

                // Ids increase per call, and 0 is used without incrementing once EventId equals
                // long.MaxValue - 1.
                long eventId = Scripting.Scripting.EventId != long.MaxValue - 1 ? ++Scripting.Scripting.EventId : 0L;

                // Each call gets a null channel, server.Name as the window, and fresh, empty
                // variable dictionaries and lists.
                Scripting.Scripting.OnEvent(new Script(scpt), "INVITE", eventId, string.Empty,
                    user, null, server, server.Name, new string[0], rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                    new string[0], rawMessage.Split(' '), rawBytes.Split(' '),
                    new string[0], userVariables, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                    new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(),
                    new List<Scripting.Scripting.Calias>(), new List<ModeParser.ModesStruct>(), null, null,
                    false, true, string.Empty, false, string.Empty);
            }
        }
    }
}
