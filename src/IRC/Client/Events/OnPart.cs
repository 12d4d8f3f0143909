/*
 * Handles a user leaving a channel. The part goes first to the version 2 and then the version 1
 * plugin hooks, where EatAll ends the handler; before-event scripts may then set EatText. Next
 * come the tip, the part sound, the part line in the channel or server window, and the on-event
 * scripts. Last, the nick is removed from the channel window's user list. Scripts and display use
 * the message with control codes stripped when global stripping is on or the sender is ignored for
 * codes, and $stripped reports how many were removed.
 */
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Core.IRCv3;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;
using System;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnPart
    {
        // IrcCore event handlers
        internal static void IRCCore_OnPart(Server server, Channel channel, ChannelUser channelUser, User user, string partMessage, string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {
            EatData halt = EatData.EatNone;
            // The version 2 hook gets the channel's current entry for this nick when one exists,
            // otherwise a new ChannelUser built around the user; the version 1 hook below uses the
            // channelUser argument directly.
            var channelUser2 = channel.Users.ContainsKey(user.Nick) ? channel.Users[user.Nick] : new ChannelUser(user, channel);
           
            // V2 Plugins OnPart Event
            halt = PluginControl.PluginHostv2.SendPart(channel.ChannelWrapperv2, channelUser2.ChannelUserWrapperV2, partMessage, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halt);

            // V1 Plugins OnPart Event
            if (PluginControl.PluginHost != null)
            {
                // The version 1 host may be absent, and then the version 2 result alone counts;
                // when present, it receives the version 2 halt and its return value becomes the
                // halt.
                halt = PluginControl.PluginHost.SendPart(server.ServerWrapper, channel.ChannelWrapper, channelUser.UserWrapper, partMessage, halt);
            }
            // Only EatAll stops here, and it is the only way to skip the nick's removal at the
            // end; EatText still lets tips and scripts run but hides the part line and sound.
            if (halt == EatData.EatAll)
            {
                return;
            }

            //User event will only be called once
            var lastScript = String.Empty;
            // chanName is the window key, the channel and server names joined by '¦'; it is used
            // for script calls, tips, display and the final user removal.
            var chanName = channel.Name + "¦" + server.Name;
            // Access levels for PART scripts are checked against the parting user's full mask.
            var netName = user.Mask;
            var stripCount = 0;
            // Stripping applies when global stripping is on or the user's mask carries the Codes
            // ignore flag for this channel; otherwise stripCount stays 0 and the message is used
            // unchanged.
            var strippedMsg = (Messages.StripControlCodes || IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Codes, server, channel.Name, String.Empty)) ? Strings.StripAll(partMessage, out stripCount) : partMessage;
            if (Scripting.Scripting.Events)
            {
                for (var i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++)
                {
                    var ev = Scripting.Scripting.OnBeforeEvents[i];
                    // Once an event runs, further entries from the same script file are skipped
                    // until an event from another script runs.
                    if (Strings.Compare(lastScript, ev.FullPath, true))
                        continue;
                    if (ev.TriggerParams == null)
                        continue;
                    if (!Strings.Compare(ev.TriggerParams[1], "PART", true))
                        continue;
                    if (!Grouping.CheckGroup(ev))
                        continue;
                    if (!UserAccessLevels.CheckAccessLevel(ev.TriggerParams[0], netName, out var userLevel)) continue;
                    // Me events run only for the client's own part, NotMe only for other users,
                    // and OnlyOps only while the client is in this channel's user list with op
                    // status.
                    if ((ev.NotHalted && halt != EatData.EatNone) ||
                        (ev.NotMe && Strings.Compare(user.Nick, server.Nick, true)) ||
                        (ev.Me && !Strings.Compare(user.Nick, server.Nick, true)) ||
                        (ev.OnlyOps && !(channel.Users.ContainsKey(server.Nick) && channel.Users[server.Nick].IsOp)))
                        continue;
                    // TriggerParams[2] is evaluated into a channel list, which must include this
                    // channel's name for the event to run.
                    var chan = Scripting.Scripting.EvalParameter(ev.TriggerParams[2], ev.FullPath, channel, user,
                                                                               server, chanName, strippedMsg, rawMessage, rawBytes);
                    if (!Tokens.IsWindowTok(WindowType.Channel, channel.Name, chan, out var key)) continue;

                    lastScript = ev.FullPath;
                    var identifiers = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        {"$halted", halt != Utils.Enums.EatData.EatNone ? "$true" : "$false"},
                        {"$stripped", stripCount.ToString()},
                        {"$ulevel", userLevel},
                        {"$clevel", ev.TriggerParams[0].TrimStart('+')},
                        { "$msgtags", messageTags }
                    };
                    if (serverStamp)
                        identifiers.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                    // The first two word arrays drop empty entries and the next three keep them,
                    // e.g. "a  b" gives [a, b] with RemoveEmptyEntries but [a, "", b] with Split('
                    // '); the stripped message is split both ways, and split once more as the last
                    // array.
                    var result = Scripting.Scripting.OnBeforeEvent(new Scripting.Script(ev), "PART", user, channel,
                                                                                 server,
                                                                                 channel.Name + "¦" + server.Name,
                                                                                 strippedMsg.Split(
                                                                                     new[] { " " },
                                                                                     StringSplitOptions.RemoveEmptyEntries),
                                                                                 rawMessage.Split(
                                                                                     new[] { " " },
                                                                                     StringSplitOptions.RemoveEmptyEntries),
                                                                                 strippedMsg.Split(' '),
                                                                                 rawMessage.Split(' '),
                                                                                 rawBytes.Split(' '),
                                                                                 strippedMsg.Split(' '),
                                                                                 identifiers,
                                                                                 new System.Collections.Generic.List<Core.ModeParser.ModesStruct>(),
                                                                                 halt != Utils.Enums.EatData.EatNone);
                    // The first before-script returning true changes EatNone to EatText; later
                    // true results leave it there.
                    if (halt == Utils.Enums.EatData.EatNone & result)
                        halt = Utils.Enums.EatData.EatText;
                }
            }
            // When the parting nick is the client's own, the tip says the client has left; other
            // users get a tip naming them, with the part message in parentheses after the channel
            // when one was given, e.g. "#c (bye)".
            if (Strings.Compare(channelUser.Nick, server.Nick, true))
            {
                //Tips
                if (TipsOptions.UseTips && TipsOptions.TipsList[TipsItem.ChannelPart] == 1)

                    Options.Options.MainForm.ShowTip(TipsOptions.TipTimes,
                                                     Language.Part + Environment.NewLine + server.Network,
                                                     String.Format(Language.YouHaveLeftChannel0, channel.Name),
                                                     chanName, TipsItem.ChannelPart,
                                                     String.Empty, server);
            }
            else
            {
                //Tips
                if (TipsOptions.UseTips && TipsOptions.TipsList[TipsItem.ChannelPart] == 1)
                    Options.Options.MainForm.ShowTip(TipsOptions.TipTimes,
                                                     Language.Part + Environment.NewLine + server.Network,
                                                     String.Format(Language._0HasLeftChannel1, user.Nick, String.IsNullOrEmpty(partMessage) ? channel.Name : channel.Name + " (" + partMessage + ")"),
                                                     chanName, TipsItem.ChannelPart,
                                                     user.Mask, server);
            }
            //Play sound
            if (halt == EatData.EatNone && Strings.Compare(channelUser.Nick, server.Nick, true))
                Highlights.PlayEventSound(SoundEvent.Part, String.Empty, null);

            // Display message
            var setting = WindowOptions.ShowEvent(EventName.Part, channel.Name, server.Network);
            // ShowEvent picks the target: setting 1 sends the line to the server window and any
            // other value to the channel window. The final Insert flag is true for setting 2, or
            // when recent-spoke filtering is on for this channel and the nick is not in
            // RecentUsers.
            var window = WindowControl.GetFormWindow(chanName);
            // keepOpen comes from the global option or from the channel window's own option; a
            // missing window counts as false.
            var keepOpen = General.KeepOpenPart || (window != null && window.KeepOpenPart);
            if (halt == EatData.EatNone)
            {
                // Other users' parts are always shown when not halted; the client's own part is
                // shown only when the window is being kept open.
                if (keepOpen || !Strings.Compare(channelUser.Nick, server.Nick, true))
                {
                    // sMessage is empty when there is no message, otherwise " (msg)" with an extra
                    // character appended to the message inside the parentheses.
                    var sName = Options.Options.BoldiFyText(channelUser.ChannelNick);
                    var sData = String.Format("{0}@{1}", user.Ident, user.Host);
                    var sMessage = !String.IsNullOrEmpty(strippedMsg)
                        ? String.Format(" ({0})", strippedMsg + "\u000F")
                        : String.Empty;
                    var str = String.Format(Language.Parts23, sName, sData, Options.Options.BoldiFyText(channel.Name), sMessage);
                    // Three layouts: ShortJoinsParts gives the Parts label, the name, the
                    // ident@host only when ShowAddresses is on, and the message; otherwise,
                    // without ShowAddresses, "name parts #chan (msg)"; otherwise the Parts23
                    // template filled with name, ident@host, channel and message.
                    if (Messages.ShortJoinsParts)
                    {
                        str = Language.Parts + ": " + sName;
                        if (Messages.ShowAddresses)
                            str += " (" + sData + ")";
                        str += sMessage;
                    }
                    else if (!Messages.ShowAddresses)
                    {
                        str = sName + " parts " + Options.Options.BoldiFyText(channel.Name) + sMessage;
                    }
                    Messages.Insert(null, String.Empty, null, str, setting == 1 ? server.Name : chanName,
                                    MessageType.MsgServer, ColorOptions.GetEventColor(EventNameColors.Part), localTime,
                                    EventName.Part, setting == 2 || (Messages.UseRecentSpoke(channel.Name) && !channel.RecentUsers.ContainsKey(channelUser.Nick)));
                }
            }

            // User event will only be called once
            if (Scripting.Scripting.Events)
            {
                lastScript = String.Empty;
                // On-events run after display with the same filters as the before-events; halt is
                // no longer changed, so $halted reflects only the plugins and before-scripts.
                for (var i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
                {
                    var ev = Scripting.Scripting.OnEvents[i];
                    if (Strings.Compare(lastScript, ev.FullPath, true))
                        continue;
                    if (ev.TriggerParams == null)
                        continue;
                    if (!Strings.Compare(ev.TriggerParams[1], "PART", true))
                        continue;
                    if (!Grouping.CheckGroup(ev))
                        continue;
                    if (!UserAccessLevels.CheckAccessLevel(ev.TriggerParams[0], netName, out var userLevel)) continue;
                    // As in the before-events, NotHalted events are skipped whenever halt is set.
                    if ((ev.NotHalted && halt != EatData.EatNone) ||
                        (ev.NotMe && Strings.Compare(user.Nick, server.Nick, true)) ||
                        (ev.Me && !Strings.Compare(user.Nick, server.Nick, true)) ||
                        (ev.OnlyOps && !(channel.Users.ContainsKey(server.Nick) && channel.Users[server.Nick].IsOp)))
                        continue;
                    var chan = Scripting.Scripting.EvalParameter(ev.TriggerParams[2], ev.FullPath, channel, user,
                                                                               server, chanName, strippedMsg, rawMessage, rawBytes);
                    if (!Tokens.IsWindowTok(WindowType.Channel, channel.Name, chan, out var key)) continue;

                    lastScript = ev.FullPath;
                    var identifiers = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        {"$halted", halt != Utils.Enums.EatData.EatNone ? "$true" : "$false"},
                        {"$stripped", stripCount.ToString()},
                        {"$ulevel", userLevel},
                        {"$clevel", ev.TriggerParams[0].TrimStart('+')},
                        { "$msgtags", messageTags }
                    };
                    if (serverStamp)
                        identifiers.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                    // Each on-event takes the next value of the shared EventId counter; once the
                    // counter sits at long.MaxValue - 1, the id passed is 0.
                    var eventId = Scripting.Scripting.EventId != long.MaxValue - 1 ? ++Scripting.Scripting.EventId : 0;
                    Scripting.Scripting.OnEvent(new Scripting.Script(ev), "PART", eventId,
                                                                String.Empty, user, channel,
                                                                server,
                                                                channel.Name + "¦" + server.Name,
                                                                strippedMsg.Split(new[] { " " },
                                                                                  StringSplitOptions.RemoveEmptyEntries),
                                                                rawMessage.Split(new[] { " " },
                                                                                 StringSplitOptions.RemoveEmptyEntries),
                                                                strippedMsg.Split(' '), rawMessage.Split(' '),
                                                                rawBytes.Split(' '), strippedMsg.Split(' '),
                                                                identifiers,
                                                                new System.Collections.Generic.Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                                                new System.Collections.Generic.Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                                                new System.Collections.Generic.List<string>(),
                                                                new System.Collections.Generic.List<Scripting.Scripting.Calias>(),
                                                                new System.Collections.Generic.List<Core.ModeParser.ModesStruct>(),
                                                                null, null, false, true, String.Empty, false, String.Empty);
                }
            }
            // Remove user from channel after PART event is sent
            WindowControl.RemoveUser(chanName, channelUser.ChannelNick);
        }
    }
}
