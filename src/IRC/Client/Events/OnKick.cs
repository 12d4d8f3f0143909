/*
 * Handles a channel KICK: offers it to both plugin APIs, runs matching on-before KICK scripts,
 * shows a tip and a channel line, runs matching on KICK scripts, removes the kicked nick from the
 * channel window and may kick the kicker in return. One EatData halted value is carried through
 * every stage. EatAll from a plugin ends the handler before anything else runs. EatText, from a
 * plugin or an on-before script, only suppresses the tip and the printed line. The two script
 * loops share their filters and tokens and differ only in the scripting call they make.
 */
using System;
using System.Collections.Generic;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Core.IRCv3;
using ZensaLix.IRC.Core.ServerEventArgs;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Plugins;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using AutoUserControl = ZensaLix.Options.AutoUserControl;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnKick
    {
        /// <summary>
        /// The kicker is user and the kicked member is targetUser. messageTags is parsed into an
        /// array for the v2 plugin and passed unparsed to scripts as $msgtags.
        /// </summary>
        internal static void IRCCore_OnKick(Server server, Channel channel, User user, ChannelUser targetUser,
            string kickReason, string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime,
            bool serverStamp, string messageTags)
        {
            // Starts unhalted. Each plugin call takes the current value and returns the new one,
            // and the script stage can only raise it from EatNone to EatText. For the v2 plugin
            // the kicker's wrapper comes from the channel's user table, or from a temporary
            // ChannelUser when the kicker is not listed there.
            var halted = EatData.EatNone;

            // Plugin Event
            halted = PluginControl.PluginHostv2.SendKick(channel.ChannelWrapperv2,
                targetUser.ChannelUserWrapperV2,
                channel.Users.ContainsKey(user.Nick)
                    ? channel.Users[user.Nick].ChannelUserWrapperV2
                    : new ChannelUser(user, channel).ChannelUserWrapperV2, kickReason, rawMessage, rawBytes,
                serverTime, MessageTags.MessageTagsArray(messageTags), halted);

            // v4.0 API
            if (PluginControl.PluginHost != null)
            {
                // Receives the v2 result as its starting value, so a halt from the first host
                // reaches the second. Here the kicker is looked up by nick through server.FindUser
                // rather than through the channel table.
                halted = PluginControl.PluginHost.SendKick(server.ServerWrapper, channel.ChannelWrapper,
                    server.FindUser(user.Nick).UserWrapper,
                    targetUser.UserWrapper,
                    kickReason, halted);
            }

            // A full halt also skips removing the kicked nick from the window and skips
            // auto-protect.
            if (halted == EatData.EatAll)
            {
                return;
            }
            // Channel window key, channel and server names joined by '¦', e.g. "#chat¦net1". It is
            // used for script context, message routing and user removal.
            var windowIndentifierName = channel.Name + "¦" + server.Name;
            var mask = user.Mask;
            // Holds the FullPath of the last matching script file. Further KICK handlers from that
            // file are skipped until a handler from another file matches.
            var lastBeforeAlias = string.Empty;
            if (Scripting.Scripting.Events)
            {
                for (var i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++)
                {
                    CoreScript thisScript = Scripting.Scripting.OnBeforeEvents[i];
                    // A handler qualifies only if it has trigger parameters and parameter 1 is
                    // KICK. Its group check must also pass, and the kicker's mask must meet the
                    // level in parameter 0; that check also yields userLevel.
                    if (Strings.Compare(lastBeforeAlias, thisScript.FullPath, true) ||
                        thisScript.TriggerParams == null ||
                        !Strings.Compare(thisScript.TriggerParams[1], "KICK", true)
                        || !Grouping.CheckGroup(thisScript) || !UserAccessLevels.CheckAccessLevel(
                            thisScript.TriggerParams[0], mask, out var userLevel))
                    {
                        continue;
                    }
                    if (thisScript.NotHalted && halted != EatData.EatNone)
                    {
                        continue;
                    }
                    // Me and NotMe compare the kicker's nick with our own, ignoring case. NotMe
                    // skips kicks we made and Me keeps only those.
                    if (thisScript.NotMe && Strings.Compare(user.Nick, server.Nick, true))
                    {
                        continue;
                    }
                    if (thisScript.Me && !Strings.Compare(user.Nick, server.Nick, true))
                    {
                        continue;
                    }
                    // OnlyOps needs our own nick in the channel's user table with operator status.
                    if (thisScript.OnlyOps &&
                        !(channel.Users.ContainsKey(server.Nick) && channel.Users[server.Nick].IsOp))
                    {
                        continue;
                    }
                    // Parameter 2 is evaluated in this event's context and must name this channel,
                    // as IsWindowTok judges it, for the handler to fire.
                    var matchtext = Scripting.Scripting.EvalParameter(thisScript.TriggerParams[2],
                        thisScript.FullPath, channel, user, server, windowIndentifierName, kickReason,
                        rawMessage, rawBytes);
                    if (Tokens.IsWindowTok(WindowType.Channel, channel.Name, matchtext, out var reMatched))
                    {
                        lastBeforeAlias = thisScript.FullPath;
                        // $knick is the kicked nick and $halted is "$true" or "$false". $clevel is
                        // the trigger level without a leading '+', so "+5" gives "5".
                        var eventTokens = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        {"$knick", targetUser.Nick},
                        {"$halted", halted != EatData.EatNone ? "$true" : "$false"},
                        {"$ulevel", userLevel},
                        {"$clevel", thisScript.TriggerParams[0].TrimStart('+')},
                        {"$msgtags", messageTags}
                    };
                        // $msgstamp, whole Unix seconds of serverTime, exists only for
                        // server-stamped messages.
                        if (serverStamp)
                        {
                            eventTokens.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                        }
                        // The reason and raw line are passed split on spaces twice, once with
                        // empty entries removed and once with them kept. A KICK carries no mode
                        // changes, so the mode list is empty.
                        var eventResult = Scripting.Scripting.OnBeforeEvent(new Script(thisScript), "KICK", user, channel,
                            server, windowIndentifierName, kickReason.Split(new[] {" "},
                                StringSplitOptions.RemoveEmptyEntries),
                            rawMessage.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries),
                            kickReason.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '),
                            kickReason.Split(' '), eventTokens, new List<ModeParser.ModesStruct>(),
                            halted != EatData.EatNone);

                        // A handler returning true raises halted to EatText only while nothing has
                        // halted yet, so a plugin's earlier value is never overwritten.
                        if (halted == EatData.EatNone && eventResult)
                        {
                            halted = EatData.EatText;
                        }
                        continue;
                    }
                }
            }

            // An eventPos of 1 sends the line to the server window, and 2 passes true as the last
            // Insert argument. The tip targets the channel window only when the value is 0.
            var eventPos = WindowOptions.ShowEvent(EventName.Kick, channel.Name, server.Network);
            // A tip needs an unhalted event, tips switched on and the ChannelKick tip entry set to
            // 1.
            if (halted == EatData.EatNone && TipsOptions.UseTips && TipsOptions.TipsList[TipsItem.ChannelKick] == 1)
            {
                Options.Options.MainForm.ShowTip(TipsOptions.TipTimes, Language.Kick + Environment.NewLine +
                                                                       server.Network,
                    string.Format(Language._0HasKicked1From23, user.Nick, targetUser.Nick, channel.Name,
                        kickReason),
                    eventPos == 0 ? windowIndentifierName : server.Name, TipsItem.ChannelKick, user.Mask, server);
            }
            if (halted == EatData.EatNone)
            {
                var formattedtargetNick = Options.Options.BoldiFyText(targetUser.Nick);
                var formattedchannel = Options.Options.BoldiFyText(channel.Name);
                var formattedSender = Options.Options.BoldiFyText(user.Nick);
                // A non-empty reason is followed by \x000F, the IRC formatting reset, so colours
                // or bold inside it stop there. An empty reason adds nothing.
                var formattedReason = !string.IsNullOrEmpty(kickReason) ? kickReason + "\x000F" : string.Empty;
                // ReSharper disable once AssignNullToNotNullAttribute
                Messages.Insert(null,
                    string.Empty, null,
                    string.Format(Language.WasKickedFrom1By23, formattedtargetNick, formattedchannel,
                        formattedSender, formattedReason), eventPos == 1 ? server.Name : windowIndentifierName,
                    MessageType.MsgServer, ColorOptions.GetEventColor(EventNameColors.Kick), localTime,
                    EventName.Kick, eventPos == 2);
            }
            // Runs after display with the same filters as the first loop. Here halted only gates
            // NotHalted handlers and fills $halted.
            if (Scripting.Scripting.Events)
            {
                lastBeforeAlias = string.Empty;
                for (var i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
                {
                    CoreScript thisScript = Scripting.Scripting.OnEvents[i];
                    if (Strings.Compare(lastBeforeAlias, thisScript.FullPath, true) ||
                        thisScript.TriggerParams == null ||
                        !Strings.Compare(thisScript.TriggerParams[1], "KICK", true)
                        || !Grouping.CheckGroup(thisScript) || !UserAccessLevels.CheckAccessLevel(
                            thisScript.TriggerParams[0], mask, out var userLevel))
                    {
                        continue;
                    }
                    if (thisScript.NotHalted && halted != EatData.EatNone)
                    {
                        continue;
                    }
                    if (thisScript.NotMe && Strings.Compare(user.Nick, server.Nick, true))
                    {
                        continue;
                    }
                    if (thisScript.Me && !Strings.Compare(user.Nick, server.Nick, true))
                    {
                        continue;
                    }
                    if (thisScript.OnlyOps &&
                        !(channel.Users.ContainsKey(server.Nick) && channel.Users[server.Nick].IsOp))
                    {
                        continue;
                    }
                    var matchtext = Scripting.Scripting.EvalParameter(thisScript.TriggerParams[2],
                        thisScript.FullPath, channel, user, server, windowIndentifierName, kickReason,
                        rawMessage, rawBytes);
                    if (Tokens.IsWindowTok(WindowType.Channel, channel.Name, matchtext, out var reMatched))
                    {
                        lastBeforeAlias = thisScript.FullPath;
                        var eventTokens = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        {"$knick", targetUser.Nick},
                        {"$halted", halted != EatData.EatNone ? "$true" : "$false"},
                        {"$ulevel", userLevel},
                        {"$clevel", thisScript.TriggerParams[0].TrimStart('+')},
                        {"$msgtags", messageTags}
                    };
                        if (serverStamp)
                        {
                            eventTokens.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                        }
                        // Each fired handler gets the shared EventId after incrementing it. Once
                        // the counter stands at long.MaxValue - 1, 0 is passed without
                        // incrementing. The two variable dictionaries and the two lists start
                        // empty.
                        Scripting.Scripting.OnEvent(new Script(thisScript), "KICK",
                            Scripting.Scripting.EventId != long.MaxValue - 1 ? ++Scripting.Scripting.EventId : 0,
                            string.Empty, user,
                            channel, server, windowIndentifierName,
                            kickReason.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries),
                            rawMessage.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries),
                            kickReason.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '),
                            kickReason.Split(' '), eventTokens,
                            new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                            new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(),
                            new List<Scripting.Scripting.Calias>(), new List<ModeParser.ModesStruct>());
                        continue;
                    }
                }
            }
            // remove user
            WindowControl.RemoveUser(windowIndentifierName, targetUser.ChannelNick);

            //AutoProtect
            if (AutoUserControl.UseAutoProtectUsers &&
                !Strings.Compare(user.Nick, server.Nick, true))
            {
                // Applies only to kicks made by someone else. If the kicked user's mask matches an
                // auto-protect entry for this channel and network, a KICK for the kicker is sent
                // on the same channel.
                var matchedUser = AutoUserControl.GetAutoProtectUserMatch(targetUser.Mask, channel.Name,
                    server.Network);
                if (matchedUser != null)
                {
                    server.SendRaw("KICK " + channel.Name + " " + user.Nick, false, true);
                }
            }
        }
    }
}
