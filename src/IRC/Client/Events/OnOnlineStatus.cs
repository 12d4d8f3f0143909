/*
 * Handles a notify-list user going online or offline. The event passes, in order, through the
 * version 1 plugin raw-data hook, the version 2 notify hooks, before-event scripts, on-screen
 * output (treebar node, status line, tip, sound, optional WHOIS), on-event scripts, and then the
 * raw-server hooks and OnRaw dispatch. A shared halt value threads through the early stages. An
 * EatAll from either plugin stage ends the handler at once. A before-script returning true sets
 * EatText, which hides the status line and marks later scripts as halted. The raw stages at the
 * end start again from EatNone.
 */
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.IRCv3;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnOnlineStatus
    {
        // IrcCore event handlers
        internal static void IRCCore_OnlineStatus(Server server, User user, string nick, string mask, bool status, string message, string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp, bool ignore, string messageTags)
        {
            // When the server gave no mask, a wildcard user@host is appended so the access-level
            // checks still get a nick!user@host shaped address; e.g. nick "bob" with an empty mask
            // gives "bob!*@*".
            var fullAddress = nick + (String.IsNullOrEmpty(mask) ? "!*@*" : mask);
            var halt = EatData.EatNone;

            // V1 Plugins GetData Event
            halt = PluginControl.PluginHost.GetData(server.ServerWrapper, rawMessage, halt);
            // Only EatAll stops here; any other value returned by the version 1 hook is carried
            // into the version 2 notify call as its incoming halt.
            if (halt == EatData.EatAll)
            {
                return;
            }

            // V2 Plugins NotifyOnline/NotifyOffline Event
            halt = status ?
                PluginControl.PluginHostv2.SendNotifyOnline(server.ServerWrapperv2, new Plugins.InterfacesV2.UserWrapper(server.Users.ContainsKey(nick) ? server.Users[nick] : new User(nick, server)), DateTime.Now, halt) :
                PluginControl.PluginHostv2.SendNotifyOffline(server.ServerWrapperv2, new Plugins.InterfacesV2.UserWrapper(server.Users.ContainsKey(nick) ? server.Users[nick] : new User(nick, server)), halt);

            // V2 Plugin may have halted NotifyOnline/NotifyOffline events, so return
            if (halt == EatData.EatAll)
            {
                return;
            }

            // User event will only be called once
            if (Scripting.Scripting.Events)
            {
                // lastScript is set only after an event passes every filter, so once a script has
                // run, later entries with the same FullPath are skipped until an event from
                // another script runs.
                var lastScript = String.Empty;
                for (var i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++)
                {
                    var ev = Scripting.Scripting.OnBeforeEvents[i];
                    if (Strings.Compare(lastScript, ev.FullPath, true))
                        continue;
                    if (ev.TriggerParams == null)
                        continue;
                    // TriggerParams[0] holds the required access level and TriggerParams[1] the
                    // event name; going online matches NOTIFY and going offline matches UNOTIFY,
                    // compared case-insensitively.
                    if (!Strings.Compare(ev.TriggerParams[1], status ? "NOTIFY" : "UNOTIFY", true))
                        continue;
                    if (!Grouping.CheckGroup(ev))
                        continue;
                    // NotHalted events are dropped as soon as any plugin or earlier script has
                    // moved halt off EatNone.
                    if (ev.NotHalted && halt != EatData.EatNone)
                        continue;
                    // The access check uses the built fullAddress, while $fulladdress below
                    // receives the mask argument as given, which may be empty.
                    if (!UserAccessLevels.CheckAccessLevel(ev.TriggerParams[0], fullAddress, out var userLevel)) continue;

                    lastScript = ev.FullPath;
                    var identifiers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                                        {
                                            { "$nick", nick },
                                            { "$fulladdress", mask },
                                            { "$halted", halt != EatData.EatNone ? "$true" : "$false" },
                                            { "$ulevel", userLevel },
                                            { "$clevel", ev.TriggerParams[0].TrimStart('+') },
                                        };
                    // $msgstamp exists only for server-stamped lines; it is the server time as
                    // Unix seconds truncated to a long.
                    if (serverStamp)
                        identifiers.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                    var result = Scripting.Scripting.OnBeforeEvent(new Script(ev),
                                                         status ? "NOTIFY" : "UNOTIFY",
                                                         user, null,
                                                         server, server.Name,
                                                         new string[0],
                                                         new string[0],
                                                         new string[0],
                                                         new string[0],
                                                         new string[0],
                                                         new string[0],
                                                         identifiers,
                                                         new List<ModeParser.ModesStruct>(),
                                                         halt != EatData.EatNone);
                    // Both operands are bools, so & is a plain logical and here; the first script
                    // returning true turns EatNone into EatText, and later true results leave it
                    // at EatText.
                    if (halt == EatData.EatNone & result)
                        halt = EatData.EatText;
                }
            }

            // data[1] is taken as the numeric or command word of the raw line; it selects the tip
            // text and is passed to the raw-server stage at the end.
            var data = rawMessage.Split(' ');
            var text = IrcCore.GetMessage(rawMessage);
            // With ShowAddress on, the mask is shown only for online events. Double spaces left by
            // an empty part are collapsed in one pass, e.g. Format("{0} {1} {2}", "bob", "",
            // "msg") gives "bob  msg", which becomes "bob msg"; three spaces would still leave
            // two.
            var str = status && Notify.ShowAddress ? String.Format("{0} {1} {2}", nick, mask, message) : String.Format("{0} {1}", nick, message);
            str = str.Replace("  ", " ");
            // The window built here is used as the key for the treebar node, named from the nick
            // and the server name joined by '¦'.
            var window = new FormWindow("\xE211" + nick + "¦" + server.Name, WindowType.Notify, nick, server);
            if (status)
            {
                // ShowNotify 0 adds nodes but never removes them, 1 adds and removes, and 2 or
                // more only removes; e.g. with 2, an online event adds nothing while an offline
                // event still removes the node.
                if (Treebar.ShowNotify < 2)
                    Options.Options.MainForm.DockManager.Treebar.Add(window, false);
            }
            else
            {
                if (Treebar.ShowNotify != 0)
                    Options.Options.MainForm.DockManager.Treebar.RemoveNode(window, false);
            }
            // Ignored users still get the treebar update above and the on-event scripts and raw
            // hooks below; only the status line, tip, sound and WHOIS are skipped.
            if (!ignore)
            {
                // Only the status line checks halt; the tip, sound and WHOIS below run even when a
                // plugin or script returned EatText.
                if (halt == EatData.EatNone) Messages.Insert(null, String.Empty, String.Empty, str, server.Name, MessageType.MsgServer,
                                                             ColorOptions.GetEventColor(EventNameColors.Notify), localTime);
                if (TipsOptions.UseTips && TipsOptions.TipsList[TipsItem.OtherNotify] == 1)
                {
                    string msg = String.Empty;
                    // Numerics 600 and 601 map to the logged-online and logged-offline texts, 604
                    // and 609 to is-online, 605 to is-offline; any other word leaves msg empty and
                    // the tip shows the nick followed by a space.
                    switch (data[1])
                    {
                        case ("600"):
                            msg = Language.loggedOnline;
                            break;
                        case ("601"):
                            msg = Language.LoggedOffline;
                            break;
                        case ("604"):
                        case ("609"):
                            msg = Language.isOnline;
                            break;
                        case ("605"):
                            msg = Language.isOffline;
                            break;
                    }
                    Options.Options.MainForm.ShowTip(TipsOptions.TipTimes,
                                                     Language.Notify + Environment.NewLine + server.Network,
                                                     String.Format("{0} {1}", nick, msg), WindowControl.SelectedWindow,
                                                     TipsItem.OtherNotify, String.Empty, server);
                }
                // Nicks missing from the notify list, or entries set to use the global sound, play
                // the shared Notify or Unnotify event sound; otherwise the entry's own online or
                // offline sound type picks the action.
                if (!Notify.NotifyList.ContainsKey(nick) || Notify.NotifyList[nick].UseGlobalSound)
                    Highlights.PlayEventSound(status ? SoundEvent.Notify : SoundEvent.Unnotify, String.Empty, null);
                else
                    switch (status ? Notify.NotifyList[nick].OnlineSoundType : Notify.NotifyList[nick].OfflineSoundType)
                    {
                        // Type 1 beeps and type 2 plays the entry's stored sound file; any other
                        // type plays nothing.
                        case (1):
                            Commands.Commands.Beep(new string[1]);
                            break;
                        case (2):
                            Highlights.PlaySound(status ? Notify.NotifyList[nick].OnlineSound : Notify.NotifyList[nick].OfflineSound, status ? SoundEvent.Notify : SoundEvent.Unnotify);
                            break;
                    }
                if (status && Notify.NotifyList.ContainsKey(nick) && Notify.NotifyList[nick].Whois)
                {
                    // WhoisSent is raised before the WHOIS is sent, so the flag is already in
                    // place before any reply can be handled.
                    server.WhoisSent = true;
                    server.SendRaw("WHOIS " + nick);
                }
            }

            // User event will only be called once
            if (Scripting.Scripting.Events)
            {
                // Same filters as the before-events, except that NotHalted is not checked and
                // nothing here changes halt; $halted still reports the outcome of the plugins and
                // before-scripts.
                var lastScript = String.Empty;
                for (var i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
                {
                    var ev = Scripting.Scripting.OnEvents[i];
                    if (Strings.Compare(lastScript, ev.FullPath, true))
                        continue;
                    if (ev.TriggerParams == null)
                        continue;
                    if (!Strings.Compare(ev.TriggerParams[1], status ? "NOTIFY" : "UNOTIFY", true))
                        continue;
                    if (!Grouping.CheckGroup(ev))
                        continue;
                    if (!UserAccessLevels.CheckAccessLevel(ev.TriggerParams[0], fullAddress, out var userLevel)) continue;

                    lastScript = ev.FullPath;
                    var identifiers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                                        {
                                            { "$nick", nick },
                                            { "$fulladdress", mask },
                                            { "$halted", halt != EatData.EatNone ? "$true" : "$false" },
                                            { "$ulevel", userLevel },
                                            { "$clevel", ev.TriggerParams[0].TrimStart('+') },
                                        };
                    // Each on-event takes the next value of the shared EventId counter, e.g. 41
                    // becomes 42; once the counter sits at long.MaxValue - 1, the id passed is 0
                    // and the counter is not incremented.
                    var eventId = Scripting.Scripting.EventId != long.MaxValue - 1 ? ++Scripting.Scripting.EventId : 0;
                    Scripting.Scripting.OnEvent(new Script(ev), status ? "NOTIFY" : "UNOTIFY", eventId, String.Empty,
                                      null, null,
                                      server, server.Name,
                                      new string[0],
                                      new string[0],
                                      new string[0],
                                      new string[0],
                                      new string[0],
                                      new string[0],
                                      identifiers,
                                      new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                      new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                      new List<string>(),
                                      new List<Scripting.Scripting.Calias>(),
                                      new List<ModeParser.ModesStruct>(),
                                      null,
                                      null,
                                      false,
                                      true,
                                      String.Empty,
                                      false,
                                      String.Empty);
                }
            }

            // V2 Plugins RawServerEvent Event
            halt = EatData.EatNone;
            // Halt was reset just above, so the raw-server hooks run even when the notify event
            // itself was halted, and only their result is passed on to OnRaw.
            halt = PluginControl.PluginHostv2.SendRawServerEventReceived(server.ServerWrapperv2, data[1], text, rawMessage, rawBytes, 
                serverTime, MessageTags.MessageTagsArray(messageTags), halt);

            // OnRaw receives the line as a raw event keyed by the same data[1] word, together with
            // the original timestamps and tags.
            OnRaw.LoopOnRaw(data[1], halt, server, user, text, rawMessage, rawBytes, localTime, serverTime, serverStamp, messageTags);
        }
    }
}
