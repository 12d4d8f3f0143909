/*
 * Handles a user's nickname change, first for plugins and then for the client itself.
 * IRCCore_OnBeforeNick runs the change through the v2 plugin host and then the v1 host, and
 * returns the resulting EatData. IRCCore_OnNick receives that value as eatData. It renames the
 * user in the treebar and nick lists of every channel window, and renames an open private window.
 * It then runs matching on-before NICK script events, which can raise eatData to EatText. Next it
 * shows the change in channel, private and server windows unless the change was eaten, and finally
 * runs matching on NICK script events.
 */
using System;
using System.Collections.Generic;
using ZensaLix.GUI;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.IRCv3;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
// ReSharper disable once RedundantUsingDirective

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnNick
    {
        /// <summary>
        /// Returns how the plugins want the nick change handled; this value reaches IRCCore_OnNick
        /// as eatData.
        /// </summary>
        internal static EatData IRCCore_OnBeforeNick(Server server, User user, string nick, string newNick,
            string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {
            // Starts from EatNone so the v2 host sees an uneaten message.
            var eatAll = EatData.EatNone;
            // The v2 host's verdict is fed into the v1 host, so either host can raise or keep what
            // the other decided.
            eatAll = Plugins.PluginControl.PluginHostv2.SendNick(server.ServerWrapperv2, new Plugins.InterfacesV2.UserWrapper(user), newNick, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatAll);
            // The user is looked up by the old nick, because the server's user list has not been
            // renamed yet at this point.
            return Plugins.PluginControl.PluginHost.SendNick(server.ServerWrapper, server.FindUser(nick).UserWrapper, newNick, eatAll);
        }

        #region Handle Commands

        ///<summary>
        /// Event triggered when a user changes nickname.
        ///</summary>
        internal static void IRCCore_OnNick(Server server, User user, string nick, string newNick, SafeDictionary<string, string> channelPrefix, string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags, EatData eatData)
        {
            // Reused below for channel windows, the old and new private window names, and the PM
            // window the message is shown in.
            string windowName;
            // The mask is read once and used for the access-level checks in both script loops.
            string userMask = user.Mask;

            // Keys are channel names and values are this user's prefix in that channel. For
            // example, {"#chat": "@"} on server "net1" targets window "#chat¦net1" and renames
            // "@bob" to "@bobby".
            foreach (string prefix in channelPrefix.Keys)
            {
                // Channel window names are built as channel + '¦' + server name.
                windowName = prefix + "¦" + server.Name;
                FormWindow formWindow = WindowControl.GetFormWindow(windowName);
                if (formWindow != null)
                {
                    // The treebar is updated by a remove followed by an add, which places the new
                    // nick with the server's prefix rules.
                    Options.Options.MainForm.DockManager.Treebar.RemoveUser(windowName, channelPrefix[prefix] + nick);
                    Options.Options.MainForm.DockManager.Treebar.AddUser(windowName, new[] { channelPrefix[prefix] + newNick }, server.UserPrefix);

                    // Only windows that have a nick list get their list and the docked nick list
                    // renamed.
                    if (formWindow.Nicklist != null)
                    {
                        formWindow.Nicklist.RenameNick(channelPrefix[prefix] + nick, channelPrefix[prefix] + newNick);
                        Options.Options.MainForm.DockManager.RenameNick(channelPrefix[prefix] + nick, channelPrefix[prefix] + newNick, formWindow);
                    }
                    // The title is refreshed after the rename so it reflects the new list.
                    WindowControl.RefreshChannelWindowTitle(formWindow);
                }
            }

            var pMNewNick = '\u0002' + newNick + '¦' + server.Name;
            windowName = '\u0002' + nick + '¦' + server.Name;

            // Renames only when the old private window exists and no window for the new nick is
            // open yet, so an existing window is never overwritten.
            if (WindowControl.CheckWindow(windowName) && !WindowControl.CheckWindow(pMNewNick))
            {
                WindowControl.Rename(windowName, pMNewNick);
                WindowControl.SetWindowTabText(pMNewNick, newNick);
                WindowControl.RefreshPrivWindowTitle(WindowControl.GetFormWindow(pMNewNick));
            }

            // Scripting engine
            var lastScriptTrigger = string.Empty;
            // Only when scripting events are enabled do the on-before NICK events run.
            if (Scripting.Scripting.Events)
            {

                // Eat can be changed by scripts, so need to check it again if its eaten
                for (int i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++)
                {
                    // The loop re-reads Count on each pass and the current eatData on each event,
                    // so a script that eats the message affects the checks of later events.
                    var currentEvent = Scripting.Scripting.OnBeforeEvents[i];

                    // Skip scripts that already triggered.
                    if (Strings.Compare(lastScriptTrigger, currentEvent.FullPath, true)) { continue; }
                    // No params = not loaded correctly (command charset fail etc)
                    if (currentEvent.TriggerParams == null) { continue; }
                    // we are looking to trigger on an event
                    if (!Strings.Compare(currentEvent.TriggerParams[1], "NICK", true)) { continue; }
                    // Event is enabled.
                    if (!Grouping.CheckGroup(currentEvent)) { continue; }

                    // Skips events whose level in TriggerParams[0] does not apply to this user's
                    // mask; the matched level becomes $ulevel.
                    if (!UserAccessLevels.CheckAccessLevel(currentEvent.TriggerParams[0], userMask, out var userLevel))
                    {
                        continue;
                    }

                    // NotHalted events run only while nothing has eaten the message, whether a
                    // plugin or an earlier script in this same loop.
                    if (currentEvent.NotHalted && eatData != EatData.EatNone) { continue; }
                    // NotMe events skip the client's own nick changes, and Me events run only for
                    // them; both compare case-insensitively.
                    if (currentEvent.NotMe && Strings.Compare(user.Nick, server.Nick, true))
                    {
                        continue;
                    }
                    if (currentEvent.Me && !Strings.Compare(user.Nick, server.Nick, true))
                    {
                        continue;
                    }

                    // Only the most recent triggering script path is remembered, so later entries
                    // with that same path are skipped until another script triggers.
                    lastScriptTrigger = currentEvent.FullPath;
                    // The variable lookup ignores case, so scripts can read $NewNick or $newnick
                    // alike.
                    var eventVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                            {
                                { "$newnick",   newNick },
                                // ReSharper disable once UnneededSuffix
                                {"$halted", eatData != EatData.EatNone ? "$true" : "$false"},
                                {"$ulevel", userLevel },
                                {"$clevel", currentEvent.TriggerParams[0].TrimStart('+') },
                                {"$msgtags", messageTags },
                            };

                    // When the new nick is the client's own, the change is the client's and $me
                    // holds the old nick.
                    if (Strings.Compare(newNick, server.Nick, true))
                    {
                        eventVariables.Add("$me", nick);
                    }
                    if (serverStamp)
                    {
                        // The server timestamp is passed as Unix time in whole units, and only
                        // when the server supplied one.
                        eventVariables.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                    }
                    // Text arrays are empty because NICK carries no message body; the raw line is
                    // given both without empty entries and with a plain split, and the last
                    // argument tells the script whether the message is already eaten.
                    var sendingResult = Scripting.Scripting.OnBeforeEvent(new Script(currentEvent), "NICK", user, null,
                    server, server.Name, new string[] { },
                    rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                    new string[] { },
                    rawMessage.Split(' '), rawBytes.Split(' '), new string[] { },
                    eventVariables, new List<ModesStruct>(), (uint)eatData != 0);

                    // OnBeforeEvent triggered and asked AdiIRC to eat this message.
                    if (eatData == EatData.EatNone && sendingResult) { eatData = EatData.EatText; }
                }
            }

            // A tip is shown only when nothing ate the message, tips are enabled, and the
            // ChannelNick tip is switched on (value 1).
            if (eatData == EatData.EatNone && TipsOptions.UseTips && TipsOptions.TipsList[TipsItem.ChannelNick] == 1)
            {
                Options.Options.MainForm.ShowTip(TipsOptions.TipTimes, Language.Nick + Environment.NewLine + server.Network,
                                                 String.Format(Language._0HasChangedNicknameTo1, nick, newNick),
                                                 server.Name, TipsItem.ChannelNick, user.Mask, server);
            }

            // The bolded forms are built once and reused in every window message below.
            var nickBold = Options.Options.BoldiFyText(nick);
            var newNickBold = Options.Options.BoldiFyText(newNick);

            // Display the nick change too all joined windows
            foreach (string prefix in channelPrefix.Keys)
            {
                // Only channels with an open window get the message.
                windowName = prefix + "¦" + server.Name;
                if (!WindowControl.CheckWindow(windowName)) { continue; }

                // The show setting is looked up per channel and network. Values 0 and 2 print in
                // the channel, as the inline comment notes.
                int showEvent = WindowOptions.ShowEvent(EventName.Nick, prefix, server.Network);
                if (eatData == EatData.EatNone && (showEvent == 0 || showEvent == 2)) // Both or channel only
                {
                    // The final argument is true when the setting is 2, or when recent-spoke
                    // filtering applies to this channel and the new nick is not in its recent
                    // users.
                    Messages.Insert(null, string.Empty, null,
                                    string.Format(Language.IsNowKnownAs1, nickBold, newNickBold, server.Nick),
                                    windowName, MessageType.MsgServer,

                                    // Message Color
                                    ColorOptions.GetEventColor(EventNameColors.Nick), localTime,
                                    EventName.Nick,
                                    showEvent == 2 || Messages.UseRecentSpoke(prefix) && server.Channels.ContainsKey(prefix) && !server.Channels[prefix].RecentUsers.ContainsKey(newNick));
                }
            }

            // Display Nick message in pms
            windowName = '\u0002' + newNick + '¦' + server.Name;

            // Display Nick message in the private window
            if (Options.Options.EventList[EventName.Nick] == 0)
            {
                // With the nick event set to 0, the message is inserted into the private window
                // named by the new nick.
                if (!WindowControl.CheckWindow(windowName))
                {
                    // When no such window exists, the message is inserted only if it was not
                    // eaten.
                    if (eatData == EatData.EatNone)
                    {
                        Messages.Insert(null, string.Empty, string.Empty,
                        string.Format(Language.IsNowKnownAs1, nickBold, newNickBold, server.Nick),
                        windowName, MessageType.MsgServer, ColorOptions.GetEventColor(EventNameColors.Nick), localTime);
                    }

                }
                else
                {
                    // An existing private window gets its title refreshed even when the message is
                    // eaten; only the text insert is suppressed.
                    WindowControl.RefreshPrivWindowTitle(WindowControl.GetFormWindow(windowName));
                    if (eatData == EatData.EatNone)
                    {
                        Messages.Insert(null, string.Empty, string.Empty,
                        string.Format(Language.IsNowKnownAs1, nickBold, newNickBold, server.Nick),
                        windowName, MessageType.MsgServer, ColorOptions.GetEventColor(EventNameColors.Nick), localTime);
                    }
                }
            }

            // Nick message in the server window
            if (eatData == EatData.EatNone && Options.Options.EventList[EventName.Nick] == 1)
            {
                // With the nick event set to 1, the message goes to the server window.
                Messages.Insert(null, string.Empty, string.Empty,
                string.Format(Language.IsNowKnownAs1, nickBold, newNickBold, server.Nick),
                server.Name, MessageType.MsgServer, ColorOptions.GetEventColor(EventNameColors.Nick), localTime);
            }

            // Check for on nick events
            if (!Scripting.Scripting.Events)
            {
                // On events are skipped entirely when scripting events are disabled.
                return;
            }

            // The on-event loop tracks its own last trigger, independent of the on-before loop.
            lastScriptTrigger = string.Empty;
            // These checks mirror the on-before loop but use the final eatData; nothing here
            // changes it.
            for (int i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
            {
                var currentEvent = Scripting.Scripting.OnEvents[i];

                // Skip scripts that already triggered.
                if (Strings.Compare(lastScriptTrigger, currentEvent.FullPath, true)) { continue; }
                // No params = not loaded correctly (command charset fail etc)
                if (currentEvent.TriggerParams == null) { continue; }
                // we are looking to trigger on an event
                if (!Strings.Compare(currentEvent.TriggerParams[1], "NICK", true)) { continue; }
                // Event is enabled.
                if (!Grouping.CheckGroup(currentEvent)) { continue; }

                if (!UserAccessLevels.CheckAccessLevel(currentEvent.TriggerParams[0], userMask, out var ulevel))
                {
                    continue;
                }

                // A message eaten by a plugin or an on-before script keeps NotHalted events from
                // running.
                if (currentEvent.NotHalted && eatData != EatData.EatNone) { continue; }
                if (currentEvent.NotMe && Strings.Compare(user.Nick, server.Nick, true))
                {
                    continue;
                }
                if (currentEvent.Me && !Strings.Compare(user.Nick, server.Nick, true))
                {
                    continue;
                }
                lastScriptTrigger = currentEvent.FullPath;
                var eventVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                        {
                            { "$newnick",   newNick },
                            // ReSharper disable once UnneededSuffix
                            {"$halted", eatData != EatData.EatNone ? "$true" : "$false"},
                            {"$ulevel", ulevel },
                            {"$clevel", currentEvent.TriggerParams[0].TrimStart('+') },
                            {"$msgtags", messageTags },
                        };

                // $me is set the same way as in the on-before loop.
                if (Strings.Compare(newNick, server.Nick, true))
                {
                    eventVariables.Add("$me", nick);
                }
                if (serverStamp)
                {
                    eventVariables.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                }

                long eventId;
                // The shared event counter advances by one per event. Once it reaches
                // long.MaxValue - 1, the counter is not advanced and the event gets id 0.
                if (Scripting.Scripting.EventId != long.MaxValue - 1)
                {
                    eventId = Scripting.Scripting.EventId + 1;
                    Scripting.Scripting.EventId = eventId;
                }
                else
                {
                    eventId = 0;
                }

                // Each call gets fresh, empty variable dictionaries and lists, so no state carries
                // over between events.
                Scripting.Scripting.OnEvent(new Script(currentEvent), "NICK", eventId, string.Empty, user, null,
                    server, server.Name, new string[] { },
                    rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                    new string[] { },
                    rawMessage.Split(' '), rawBytes.Split(' '), new string[] { },
                    eventVariables,
                    new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                    new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                    new List<string>(), new List<Scripting.Scripting.Calias>(), new List<ModesStruct>(),
                    null, null, false, true, string.Empty, false, string.Empty);
            }
        }
        #endregion
    }
}
