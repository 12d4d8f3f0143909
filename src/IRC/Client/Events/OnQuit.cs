/*
 * Handles an IRC user quitting. Plugins are notified first and may suppress the event.
 * Before-event scripts may then halt the text, a tip may pop up, and the quit line is written to
 * the user's query window, each listed channel window and the server window. On-event scripts run
 * next, and the user is finally removed from each channel window. One eatType value carries
 * through every stage: EatAll stops right after the plugins, EatText hides window output but still
 * runs scripts and removals, and any value other than EatNone marks the event as halted for
 * scripts.
 */
using System;
using System.Collections.Generic;
using ZensaLix.GUI;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.IRCv3;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.IRC.Client.Events
{
    static class OnQuit
    {
        /// <summary>
        /// OnQuit Event
        /// </summary>
        internal static void IRCCore_OnQuit(Server server, User user, string quitMessage, SafeDictionary<string, string> channelNicks, string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {
            // When the main form is missing or closing, the method returns before plugins or
            // scripts are notified.
            if (Options.Options.MainForm == null || MainForm.IsClosing) return;
            var eatType = EatData.EatNone;

            // Each plugin host takes the current eat value and returns a new one, so the older
            // host sees the version-2 result and its return decides everything below.
            eatType = PluginHostv2.SendQuit(server.ServerWrapperv2, new Plugins.InterfacesV2.UserWrapper(user), quitMessage, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatType);
            eatType = PluginHost.SendQuit(server.ServerWrapper, server.FindUser(user.Nick).UserWrapper, quitMessage, eatType);

            // EatAll skips display, both script passes and removal of the user from channel
            // windows.
            if (eatType == EatData.EatAll) return;

            var fromUser = user.Mask;
            var lastScript = string.Empty;
            int numStripped = 0;

            // Control codes are stripped when enabled globally or when the user's mask is ignored
            // for codes; otherwise numStripped stays 0, which scripts receive as $stripped.
            var strippedQuit = (Messages.StripControlCodes || IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Codes, server, string.Empty, string.Empty)) ? quitMessage.StripAll(out numStripped) : quitMessage;

            //OnBeforeEvents
            if (Scripting.Scripting.Events)
            {
                for (var i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++)
                {
                    var coreScript = Scripting.Scripting.OnBeforeEvents[i];
                    // A script entry matches when its second trigger parameter is QUIT, its group
                    // check passes and its access level (first parameter) accepts the user's mask,
                    // which also yields ulevel. An entry is skipped when its path equals the
                    // script that last ran.
                    if (!lastScript.Compare(coreScript.FullPath, true) && coreScript.TriggerParams != null && coreScript.TriggerParams[1].Compare("QUIT", true) && Grouping.CheckGroup(coreScript) && UserAccessLevels.CheckAccessLevel(coreScript.TriggerParams[0], fromUser, out var ulevel))
                    {
                        // NotHalted scripts skip events already eaten; NotMe skips our own quit
                        // and Me accepts only it, both by case-insensitive nick comparison.
                        if (coreScript.NotHalted && eatType != EatData.EatNone) continue;
                        if (coreScript.NotMe && user.Nick.Compare(server.Nick, true)) continue;
                        if (coreScript.Me && !user.Nick.Compare(server.Nick, true)) continue;

                        lastScript = coreScript.FullPath;
                        // $clevel drops leading plus signs from the first trigger parameter, so
                        // "+5" becomes "5".
                        var otherVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                        {
                            {"$halted", eatType != EatData.EatNone ? "$true" : "$false"},
                            {"$stripped", numStripped.ToString()},
                            {"$ulevel", ulevel},
                            {"$clevel", coreScript.TriggerParams[0].TrimStart('+')},
                            {"$msgtags", messageTags},
                        };
                        if (serverStamp)
                        {
                            // The cast to long cuts the Unix time to whole seconds.
                            otherVars.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                        }

                        // The message arrives both as word arrays with empty entries removed and
                        // as plain space splits that keep them; the last argument tells the script
                        // whether the event is already halted.
                        var halt = Scripting.Scripting.OnBeforeEvent(new Script(coreScript), "QUIT", user, null, server, server.Name, strippedQuit.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), strippedQuit.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), strippedQuit.Split(' '), otherVars, new List<ModeParser.ModesStruct>(), eatType != EatData.EatNone);
                        // Only the first halt turns EatNone into EatText; a value already set by
                        // plugins is left as it is.
                        if (eatType == EatData.EatNone && halt)
                        {
                            eatType = EatData.EatText;
                        }
                    }
                }
            }

            //TIPS
            if (eatType == EatData.EatNone && TipsOptions.UseTips && TipsOptions.TipsList[TipsItem.ChannelQuit] == 1)
            {
                Options.Options.MainForm.ShowTip(TipsOptions.TipTimes,
                    Language.Quit + Environment.NewLine + server.Network,
                    string.Format(Language._0HasQuiIR1, user.Nick, quitMessage),
                    server.Name,
                    TipsItem.ChannelQuit,
                    user.Mask,
                    server);
            }

            var bolduser = Options.Options.BoldiFyText(user.Nick);
            var fromuser = string.Format("{0}@{1}", user.Ident, user.Host);
            var displayQuitMessage = !string.IsNullOrEmpty(strippedQuit) ? string.Format("({0})", strippedQuit + '\u000F') : string.Empty;
            // On 16 December local time, "reset by peer" in the displayed text becomes "reset by
            // per"; scripts still receive strippedQuit unchanged.
            if (localTime.Day == 16 && localTime.Month == 12)
            {
                displayQuitMessage = displayQuitMessage.Replace("reset by peer", "reset by per");
            }
            var outputMessage = FormatQuitMessage(bolduser, fromuser, displayQuitMessage);

            var target = string.Concat("\u0002", user.Nick, "¦", server.Name);
            if (eatType != EatData.EatText && WindowControl.CheckWindow(target))
            {
                Messages.Insert(null, string.Empty, string.Empty, outputMessage, target, MessageType.MsgServer, ColorOptions.GetEventColor(EventNameColors.Quit), localTime);
            }

            foreach (string chan in channelNicks.Keys)
            {
                target = string.Concat(chan, "¦", server.Name);
                // Only event options 0 and 2 print the line in this channel. Option 2, or a user
                // absent from RecentUsers where recent-spoke filtering applies, sets the final
                // Insert argument.
                var eventOption = WindowOptions.ShowEvent(EventName.Quit, chan, server.Network);
                if (eatType != EatData.EatText)
                {
                    if (eventOption == 0 || eventOption == 2)
                    {
                        var thisOutputMessage = outputMessage;
                        // While the user is still listed in the channel, the line uses that
                        // channel's ChannelNick form of the user instead of the plain nick.
                        if (server.Channels.ContainsKey(chan) && server.Channels[chan].Users.ContainsKey(user.Nick))
                        {
                            var chanUser = server.Channels[chan].Users[user.Nick];
                            var chanUsername = Options.Options.BoldiFyText(chanUser.ChannelNick);
                            thisOutputMessage = FormatQuitMessage(chanUsername, fromuser, displayQuitMessage);
                        }
                        Messages.Insert(null, string.Empty, null, thisOutputMessage, target, MessageType.MsgServer,
                            ColorOptions.GetEventColor(EventNameColors.Quit), localTime, EventName.Quit,
                            eventOption == 2 || (Messages.UseRecentSpoke(chan) && server.Channels.ContainsKey(chan) && !server.Channels[chan].RecentUsers.ContainsKey(user.Nick)));
                    }
                }
            }

            //Window Messages
            if (eatType == EatData.EatNone && Options.Options.EventList[EventName.Quit] == 1)
            {
                Messages.Insert(null, string.Empty, string.Empty, outputMessage, server.Name, MessageType.MsgServer, ColorOptions.GetEventColor(EventNameColors.Quit), localTime);
            }

            //OnEvents
            if (Scripting.Scripting.Events)
            {
                // Resetting lastScript keeps on-event matching separate from the before-event
                // pass.
                lastScript = string.Empty;
                for (var i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
                {
                    var coreScript = Scripting.Scripting.OnEvents[i];
                    // Same filters as the before-event pass, but OnEvent's result is ignored, so
                    // these scripts cannot change eatType.
                    if (!lastScript.Compare(coreScript.FullPath, true) && coreScript.TriggerParams != null && coreScript.TriggerParams[1].Compare("QUIT", true) && Grouping.CheckGroup(coreScript) && UserAccessLevels.CheckAccessLevel(coreScript.TriggerParams[0], fromUser, out var ulevel))
                    {
                        if (coreScript.NotHalted && eatType != EatData.EatNone) continue;
                        if (coreScript.NotMe && user.Nick.Compare(server.Nick, true)) continue;
                        if (coreScript.Me && !user.Nick.Compare(server.Nick, true)) continue;

                        lastScript = coreScript.FullPath;
                        var otherVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                        {
                            {"$halted", eatType != EatData.EatNone ? "$true" : "$false"},
                            {"$stripped", numStripped.ToString()},
                            {"$ulevel", ulevel},
                            {"$clevel", coreScript.TriggerParams[0].TrimStart('+')},
                            {"$msgtags", messageTags},
                        };
                        if (serverStamp)
                        {
                            otherVars.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                        }

                        // When EventId equals long.MaxValue - 1, the id passed is 0 and EventId is
                        // left unchanged; otherwise EventId is incremented first and the new value
                        // passed.
                        Scripting.Scripting.OnEvent(new Script(coreScript), "QUIT", Scripting.Scripting.EventId == long.MaxValue - 1 ? 0 : ++Scripting.Scripting.EventId, string.Empty, user, null, server, server.Name, strippedQuit.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), strippedQuit.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), strippedQuit.Split(' '), otherVars, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Scripting.Calias>(), new List<ModeParser.ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
                    }
                }
            }

            //Remove user from channels
            foreach (string chan in channelNicks.Keys)
            {
                // Removal comes last so the channel formatting and scripts above can still find
                // the user; it also runs when the text was eaten.
                target = string.Concat(chan, "¦", server.Name);
                WindowControl.RemoveUser(target, channelNicks[chan]);
            }
        }

        /// <summary>
        /// Builds a quit line from already-formatted parts. By default it is the HasQuitIRC2
        /// template with nick, mask and message. Short joins/parts give the Quits text, ": " and
        /// the nick, then the mask only if addresses are shown, then the message. With addresses
        /// hidden, it is the nick plus " has quit irc". quitMessage already carries its
        /// parentheses.
        /// </summary>
        private static string FormatQuitMessage(string fromNick, string fromMask, string quitMessage)
        {
            var outputMessage = string.Format(Language.HasQuitIRC2, fromNick, fromMask, quitMessage);
            if (Messages.ShortJoinsParts)
            {
                outputMessage = Language.Quits + ": " + fromNick;
                if (Messages.ShowAddresses) outputMessage += " (" + fromMask + ")";
                if (!String.IsNullOrEmpty(quitMessage)) outputMessage += " " + quitMessage;
            }
            else if (!Messages.ShowAddresses)
            {
                outputMessage = fromNick + " has quit irc";
                if (!String.IsNullOrEmpty(quitMessage)) outputMessage += " " + quitMessage;
            }

            return outputMessage;
        }

    }
}
