/*
 * Processes a private action (emote) from another user through plugins, ignore rules, user scripts
 * and the display. The eatText value carries the state shared by every stage: both plugin hosts
 * can raise it, and a halting before-event lifts it from EatNone to EatText. If no query window
 * exists and opening one is enabled, OPEN before-events run, then the window is created and OPEN
 * on-events run. ACTION before-events come next and can suppress the default display. Display,
 * WHOIS, tip, sound and away handling follow, and ACTION on-events run last. Most script passes
 * share one filter shape and rely on prevMatchID to skip later events from a file that already
 * matched.
 */
using System;
using System.Collections.Generic;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Away;
using ZensaLix.IRC.Core;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Plugins.InterfacesV2;
using ZensaLix.Plugins;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Date = ZensaLix.Utils.Date;

namespace ZensaLix.IRC.Client.Events
{
    using Scripting = ZensaLix.IRC.Scripting.Scripting;

    /// <summary>
    /// Keeps no state of its own; it reads and writes static state on Scripting, Options,
    /// WindowControl and the server object.
    /// </summary>
    internal static class OnPrivateAction
    {
        /// <summary>
        /// localTime drives display timestamps, while serverTime feeds plugins and $msgstamp, which
        /// is added only when serverStamp is set. fake only stops the legacy plugin host from being
        /// called.
        /// </summary>
        internal static void IRCCore_OnPrivateAction(Server server, User user, string targetNick, string message, string rawMessage, 
            string rawBytes, bool fake, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {
            var eatText = EatData.EatNone;
            // eatText starts at EatNone and goes through the v2 plugin host first, so the legacy
            // host below receives whatever the v2 plugins returned.
            eatText = PluginHostv2.SendPrivateActionMessage(server.ServerWrapperv2, new UserWrapper(user), message, rawMessage, 
                rawBytes, serverTime, Core.IRCv3.MessageTags.MessageTagsArray(messageTags), eatText);

            //invoke OnPrivateMessage event handler 
            if (PluginControl.PluginHost != null && !fake)
            {
                // Passes the wrapper of the user found by nick on the server, not a wrapper built
                // from the user argument as the v2 call does.
                eatText = PluginControl.PluginHost.SendPrivMessage(server.ServerWrapper, server.FindUser(user.Nick).UserWrapper, message, eatText);
            }

            var chatWindow = string.Format("{0}{1}{2}{3}", '\u0002', user.Nick, '¦', server.Name);
            // Private ignore is only checked when no query window is open yet, because of the
            // short-circuit. An open conversation therefore keeps receiving messages from an
            // ignored mask, while EatAll from a plugin always ends processing.
            if (eatText == EatData.EatAll || (!WindowControl.CheckWindow(chatWindow) && IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Private, server, string.Empty, message)))
                return;

            // ident@host, shown as the query window's topic text and compared against it to detect
            // a changed host.
            string hostmask = string.Format("{0}@{1}", user.Ident, user.Host);
            string identMask = user.Mask;
            // Holds the FullPath of the last matching event. Later events from that same file are
            // skipped until an event from a different file matches.
            string prevMatchID = String.Empty;

            // ANSI codes are converted to mIRC codes first, so the stripping below also removes
            // them.
            message = Other.Ansi2Mirc(message);
            var stripCounter = 0;
            // Stripping happens when the global option is on or the sender is ignored for codes.
            // Otherwise stripCounter stays 0 and $stripped reports 0.
            var finalMessage = Messages.StripControlCodes || IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Codes, server, string.Empty, message) ? Strings.StripAll(message, out stripCounter) : message;
            // Decides where the message is shown: true sends it to the query window, false to the
            // configured private output window.
            var openQuery = false;
            // Captured before any window is opened here; later it limits automatic WHOIS to
            // messages that had no window before.
            var windowExists = WindowControl.CheckWindow(chatWindow);
            if (!windowExists)
            {
                // With this option off, no window and no OPEN events; the message falls through to
                // the output window.
                if (Options.WindowOptions.OpenWindowOnPriv)
                {
                    openQuery = true;

                    if (Scripting.Events)
                    {
                        for (var i = 0; i < Scripting.OnBeforeEvents.Count; i++)
                        {
                            var s = Scripting.OnBeforeEvents[i];

                            string accessLevel;
                            // An event needs access level in TriggerParams[0], event name in [1]
                            // and window filter in [2]. It is skipped when its group is off or the
                            // sender's level fails. It is also skipped when it is NotHalted and
                            // something already halted, or when its Me/NotMe flag conflicts with
                            // whether the sender is our own nick.
                            if (Strings.Compare(prevMatchID, s.FullPath, true) || s.TriggerParams == null || !Strings.Compare(s.TriggerParams[1], "OPEN", true) ||
                                !Grouping.CheckGroup(s) || !UserAccessLevels.CheckAccessLevel(s.TriggerParams[0], identMask, out accessLevel) ||
                                (s.NotHalted && eatText != EatData.EatNone) || (s.NotMe && Strings.Compare(user.Nick, server.Nick, true)) || (s.Me && !Strings.Compare(user.Nick, server.Nick, true)))
                                continue;

                            var windowCheck = Scripting.EvalParameter(s.TriggerParams[2], s.FullPath, null, user, server, chatWindow, finalMessage, rawMessage, rawBytes);
                            string windowMatch;
                            // The evaluated filter must match a private window for the sender's
                            // nick.
                            if (!Tokens.IsWindowTok(WindowType.Private, user.Nick, windowCheck, out windowMatch))
                                continue;

                            var secondParam = string.Empty;
                            // For OPEN the match text is optional in [3]. An empty or absent value
                            // skips the match test and leaves $matchkey empty.
                            if (s.TriggerParams.Length > 3 && !string.IsNullOrEmpty(s.TriggerParams[3]))
                            {
                                secondParam = Scripting.EvalParameter(s.TriggerParams[3], s.FullPath, null, user, server, chatWindow, finalMessage, rawMessage, rawBytes);
                                // Built as a regex when the event is flagged Regex, otherwise with
                                // the two-argument form. An invalid pattern skips the event just
                                // like a failed match.
                                var regEx = (s.Regex ? new Utils.RegexExt.MetaRegexExt(secondParam) : new Utils.RegexExt.MetaRegexExt(secondParam, true));
                                // Only regex events are stored in the shared
                                // RegularExp.MetaRegexExt, so the last regex evaluated stays there
                                // after the loop.
                                if (s.Regex) RegularExp.MetaRegexExt = regEx;
                                if (!regEx.ValidRegex || regEx.Matches(finalMessage).Count == 0) //match wasn't found, skip this script
                                    continue;
                            }

                            prevMatchID = s.FullPath;
                            // $halted reflects eatText at the moment this event runs; $clevel is
                            // the event's level with leading '+' signs removed.
                            var replacements = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                            {
                                {"$halted", eatText != EatData.EatNone ? "$true" : "$false"},
                                {"$stripped", stripCounter.ToString()},
                                {"$ulevel", accessLevel},
                                {"$clevel", s.TriggerParams[0].TrimStart('+')},
                                {"$matchkey", secondParam},
                                {"$msgtags", messageTags},
                                {"$target", targetNick}
                            };
                            if (serverStamp)
                                replacements.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());

                            // Gets the currently selected window rather than chatWindow, because
                            // the query window has not been created yet.
                            var haltDefault = Scripting.OnBeforeEvent(new Script(s), "OPEN", user, null, server, WindowControl.SelectedWindow, finalMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                                rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), finalMessage.Split(' '), rawMessage.Split(' '),
                                rawBytes.Split(' '), finalMessage.Split(' '), replacements, new List<ModesStruct>(), eatText != EatData.EatNone);

                            // A halt only lifts EatNone to EatText; a later event that returns
                            // false does not undo it.
                            if (eatText == EatData.EatNone && haltDefault)
                                eatText = EatData.EatText;
                        }
                    }

                    // Any halt here, from scripts or a plugin returning EatText, ends the whole
                    // handler. No window is opened, nothing is displayed, and no ACTION events or
                    // away checks run.
                    if (eatText != EatData.EatNone)
                        return;

                    // Window name and server are passed separately; together they form the same
                    // key as chatWindow.
                    WindowControl.AddWindow("\u0002" + user.Nick, server.Name, String.Empty, false, WindowType.Private, string.Empty, false);

                    // The topic box may be absent, hence the null check.
                    var topicBox = WindowControl.GetTopicTextBox(chatWindow);
                    if (topicBox != null)
                        topicBox.Text = hostmask;

                    if (Scripting.Events)
                    {
                        // Reset so the OPEN on-event pass filters duplicates independently of the
                        // before-event pass.
                        prevMatchID = string.Empty;
                        for (var i = 0; i < Scripting.OnEvents.Count; i++)
                        {
                            var s = Scripting.OnEvents[i];

                            string accessLevel;
                            if (Strings.Compare(prevMatchID, s.FullPath, true) || s.TriggerParams == null || !Strings.Compare(s.TriggerParams[1], "OPEN", true) ||
                                !Grouping.CheckGroup(s) || !UserAccessLevels.CheckAccessLevel(s.TriggerParams[0], identMask, out accessLevel) ||
                                (s.NotHalted && eatText != EatData.EatNone) || (s.NotMe && Strings.Compare(user.Nick, server.Nick, true)) || (s.Me && !Strings.Compare(user.Nick, server.Nick, true)))
                                continue;

                            var windowCheck = Scripting.EvalParameter(s.TriggerParams[2], s.FullPath, null, user, server, chatWindow, finalMessage, rawMessage, rawBytes);
                            string windowMatch;
                            if (!Tokens.IsWindowTok(WindowType.Private, user.Nick, windowCheck, out windowMatch))
                                continue;

                            var secondParam = string.Empty;
                            if (s.TriggerParams.Length > 3 && !string.IsNullOrEmpty(s.TriggerParams[3]))
                            {
                                secondParam = Scripting.EvalParameter(s.TriggerParams[3], s.FullPath, null, user, server, chatWindow, finalMessage, rawMessage, rawBytes);
                                var regEx = (s.Regex ? new Utils.RegexExt.MetaRegexExt(secondParam) : new Utils.RegexExt.MetaRegexExt(secondParam, true));
                                if (s.Regex) RegularExp.MetaRegexExt = regEx;
                                if (!regEx.ValidRegex || regEx.Matches(finalMessage).Count == 0) //match wasn't found, skip this script
                                    continue;
                            }

                            prevMatchID = s.FullPath;
                            var replacements = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                            {
                                {"$halted", eatText != EatData.EatNone ? "$true" : "$false"},
                                {"$ulevel", accessLevel},
                                {"$clevel", s.TriggerParams[0].TrimStart('+')},
                                {"$matchkey", secondParam},
                                {"$msgtags", messageTags},
                                {"$target", targetNick}
                            };
                            if (serverStamp)
                                replacements.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());

                            long scriptEventId;
                            // Takes the next value of the shared counter, so EventId 5 gives id 6.
                            // Once the counter equals long.MaxValue - 1 it is no longer
                            // incremented and each event gets 0, so the ++ cannot overflow.
                            if (Scripting.EventId != long.MaxValue - 1)
                                scriptEventId = ++Scripting.EventId;
                            else
                                scriptEventId = 0;

                            // Each call gets fresh, case-insensitive variable dictionaries and
                            // empty lists, so nothing carries over between events.
                            Scripting.OnEvent(new Script(s), "OPEN", scriptEventId, string.Empty, user, null, server, chatWindow, finalMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                                rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), finalMessage.Split(' '), rawMessage.Split(' '),
                                rawBytes.Split(' '), finalMessage.Split(' '), replacements, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(), new List<ModesStruct>(),
                                null, null, false, true, string.Empty, false, string.Empty);
                        }
                    }

                    // Played only when a window was opened for this message.
                    Highlights.PlayEventSound(SoundEvent.OpenPrivateWindow, user.Nick, null);
                }
            }
            else
            {
                // A key that exists without a form window leaves openQuery false, so the message
                // goes to the output window.
                var formWindow = WindowControl.GetFormWindow(chatWindow);
                if (formWindow != null)
                {
                    openQuery = true;
                    // Marks the conversation as active now, in UTC.
                    formWindow.Idle = DateTime.UtcNow;
                    // Refresh happens only when the topic is empty or differs case-insensitively
                    // from ident@host, so an unchanged host causes no work.
                    if (formWindow.TopicBox != null && (string.IsNullOrEmpty(formWindow.TopicBox.Text) || !Strings.Compare(formWindow.TopicBox.Text, hostmask, true)))
                    {
                        // The title is refreshed before the new topic text is written.
                        WindowControl.RefreshPrivWindowTitle(formWindow);
                        formWindow.TopicBox.Text = hostmask;
                    }
                }
            }

            // ACTION before-events run whether or not a query window was opened.
            if (Scripting.Events)
            {
                prevMatchID = string.Empty;
                for (var i = 0; i < Scripting.OnBeforeEvents.Count; i++)
                {
                    var s = Scripting.OnBeforeEvents[i];
                    string accessLevel;
                    // Same filter as the OPEN passes, but only events named ACTION are kept.
                    if (Strings.Compare(prevMatchID, s.FullPath, true) || s.TriggerParams == null || !Strings.Compare(s.TriggerParams[1], "ACTION", true) ||
                        !Grouping.CheckGroup(s) || !UserAccessLevels.CheckAccessLevel(s.TriggerParams[0], identMask, out accessLevel) ||
                        (s.NotHalted && eatText != EatData.EatNone) || (s.NotMe && Strings.Compare(user.Nick, server.Nick, true)) || (s.Me && !Strings.Compare(user.Nick, server.Nick, true)))
                        continue;

                    // For ACTION the match text sits in [2] and the window filter in [3], the
                    // reverse of OPEN. [3] is read unconditionally, so these events need at least
                    // four trigger parameters.
                    var checkChans = Scripting.EvalParameter(s.TriggerParams[2], s.FullPath, null, user, server, chatWindow, finalMessage, rawMessage, rawBytes);
                    var checkMsg = (s.Regex ? new Utils.RegexExt.MetaRegexExt(checkChans) : new Utils.RegexExt.MetaRegexExt(checkChans, true));
                    if (s.Regex) RegularExp.MetaRegexExt = checkMsg;
                    // Matched against finalMessage, which may already be stripped of control
                    // codes.
                    if (!checkMsg.ValidRegex || checkMsg.Matches(finalMessage).Count == 0) //match wasn't found, skip this script
                        continue;

                    var checkWindow = Scripting.EvalParameter(s.TriggerParams[3], s.FullPath, null, user, server, chatWindow, finalMessage, rawMessage, rawBytes);
                    string windowMatch;
                    if (!Tokens.IsWindowTok(WindowType.Private, user.Nick, checkWindow, out windowMatch))
                        continue;

                    prevMatchID = s.FullPath;
                    var replacements = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        {"$halted", eatText != EatData.EatNone ? "$true" : "$false"},
                        {"$stripped", stripCounter.ToString()},
                        {"$ulevel", accessLevel},
                        {"$clevel", s.TriggerParams[0].TrimStart('+')},
                        {"$matchkey", checkChans},
                        {"$msgtags", messageTags},
                        {"$target", targetNick}
                    };
                    if (serverStamp)
                        replacements.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());

                    // chatWindow is passed even when no query window exists for it.
                    var haltDefault = Scripting.OnBeforeEvent(new Script(s), "ACTION", user, null, server, chatWindow, finalMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                        rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), finalMessage.Split(' '), rawMessage.Split(' '),
                        rawBytes.Split(' '), finalMessage.Split(' '), replacements, new List<ModesStruct>(), eatText != EatData.EatNone);

                    // Same escalation as the OPEN pass: EatNone becomes EatText on the first halt.
                    if (eatText == EatData.EatNone && haltDefault)
                        eatText = EatData.EatText;
                }
            }

            // A halt skips this whole display block, but the away check and ACTION on-events below
            // still run.
            if (eatText != EatData.EatText)
            {
                // WHOIS only for a conversation that had no window before this message, and only
                // with the option on.
                if (!windowExists && Options.Options.WhoisOnPrivMessage)
                {
                    if (Options.Options.LastWhois.ContainsKey(user.Nick))
                    {
                        // Throttled per nick to once every 10 minutes. A message 5 minutes after
                        // the last WHOIS sends nothing; one 11 minutes after sends and resets the
                        // time.
                        if (Options.Options.LastWhois[user.Nick].AddMinutes(10) < DateTime.UtcNow)
                        {
                            Options.Options.LastWhois[user.Nick] = DateTime.UtcNow;
                            // The flag is set before the request is sent, so it is already in
                            // place when the reply arrives.
                            server.WhoisSent = true;
                            server.SendRaw(string.Format("WHOIS {0} {0}", user.Nick), false, true);
                        }
                    }
                    else
                    {
                        // A nick seen for the first time is recorded and queried at once.
                        Options.Options.LastWhois.Add(user.Nick, DateTime.UtcNow);
                        server.WhoisSent = true;
                        server.SendRaw(string.Format("WHOIS {0} {0}", user.Nick), false, true);
                    }
                }

                // The tip shows the unstripped message and points to the query window or the
                // private output window.
                if (TipsOptions.CheckIgnore(TipsItem.PrivateMessage, user.Nick))
                    Options.Options.MainForm.ShowTip(TipsOptions.TipTimes, Language.PrivateMessage + Environment.NewLine + server.Network, string.Format(Language._0Says1, user.Nick, message), (openQuery ? chatWindow : Options.Options.GetOutputWin(EventName.Private, server.Name)), TipsItem.ChannelMessage, user.Mask, server);

                Highlights.PlayEventSound(SoundEvent.PrivMsg, user.Nick, chatWindow);

                // Local-time stamp in the dock's format, with control codes and surrounding spaces
                // removed.
                var channelStamp = Strings.StripAll(Date.FormatTime(true, DockManager.TimeFormat, localTime.ToLocalTime())).Trim(' ');
                // Always fully stripped, regardless of the strip option used for finalMessage.
                var strippedText = Strings.StripAll(message);
                string[] messageDetails =
                {
                    channelStamp,
                    server.Network,
                    user.Nick,
                    strippedText
                };
                // The window name is passed only for a query window; otherwise it is empty.
                Options.Options.MainForm.DockManager.AddPrivMessage(messageDetails, openQuery ? chatWindow : string.Empty, server.Network, Date.DateToUnixTime(localTime.ToLocalTime()));

                if (openQuery)
                {
                    // Shown as an emote by the nick, and the tree node for the window is expanded.
                    Messages.Insert(user.Nick, string.Empty, string.Empty, finalMessage, chatWindow, MessageType.MsgEmote, -1, localTime);
                    Options.Options.MainForm.DockManager.Treebar.ExpandNode(chatWindow, server);
                }
                else
                {
                    // Without a query window it goes to the private output window as a
                    // notice-style line, with "bob" shown as "-bob-".
                    Messages.Insert(String.Empty, String.Empty, "-" + user.Nick + "-", finalMessage, Options.Options.GetOutputWin(
                        EventName.Private, server.Name), MessageType.MsgNotice, -1, localTime, EventName.Normal, false);
                }
            }

            // Runs only when away handling is on and this server is marked away, even after a
            // halt.
            if (Away.Away.UseAway && server.Away)
                Away.Away.CheckSendMessage(server, user.Nick, true);

            // ACTION on-events run last, after display, whatever eatText holds. They learn about a
            // halt through $halted, and NotHalted ones are skipped once anything has halted.
            if (!Scripting.Events) return;
            prevMatchID = string.Empty;
            // Reset again so this final pass filters duplicates independently of the ACTION
            // before-event pass.
            for (var i = 0; i < Scripting.OnEvents.Count; i++)
            {
                var s = Scripting.OnEvents[i];
                string accessLevel;
                if (Strings.Compare(prevMatchID, s.FullPath, true) || s.TriggerParams == null || !Strings.Compare(s.TriggerParams[1], "ACTION", true) ||
                    !Grouping.CheckGroup(s) || !UserAccessLevels.CheckAccessLevel(s.TriggerParams[0], identMask, out accessLevel) ||
                    (s.NotHalted && eatText != EatData.EatNone) || (s.NotMe && Strings.Compare(user.Nick, server.Nick, true)) || (s.Me && !Strings.Compare(user.Nick, server.Nick, true)))
                    continue;

                // Same parameter layout as the ACTION before-events: [2] is the match text, [3]
                // the window filter.
                var checkChans = Scripting.EvalParameter(s.TriggerParams[2], s.FullPath, null, user, server, chatWindow, finalMessage, rawMessage, rawBytes);
                var checkMsg = (s.Regex ? new Utils.RegexExt.MetaRegexExt(checkChans) : new Utils.RegexExt.MetaRegexExt(checkChans, true));
                if (s.Regex) RegularExp.MetaRegexExt = checkMsg;
                // A non-matching or invalid pattern skips only this event; the loop continues.
                if (!checkMsg.ValidRegex || checkMsg.Matches(finalMessage).Count == 0) //match wasn't found, skip this script
                    continue;

                var checkWindow = Scripting.EvalParameter(s.TriggerParams[3], s.FullPath, null, user, server, chatWindow, finalMessage, rawMessage, rawBytes);
                string windowMatch;
                if (!Tokens.IsWindowTok(WindowType.Private, user.Nick, checkWindow, out windowMatch))
                    continue;

                prevMatchID = s.FullPath;
                var replacements = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    {"$halted", eatText != EatData.EatNone ? "$true" : "$false"},
                    {"$stripped", stripCounter.ToString()},
                    {"$ulevel", accessLevel},
                    {"$clevel", s.TriggerParams[0].TrimStart('+')},
                    {"$matchkey", checkChans},
                    {"$msgtags", messageTags},
                    {"$target", targetNick}
                };
                if (serverStamp)
                    replacements.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());

                long scriptEventId;
                // Same capped counter as the OPEN pass; both passes draw ids from the one shared
                // Scripting.EventId.
                if (Scripting.EventId != long.MaxValue - 1)
                    scriptEventId = ++Scripting.EventId;
                else
                    scriptEventId = 0;

                // Unlike the before-events, the result is ignored, so these events cannot change
                // eatText or the display.
                Scripting.OnEvent(new Script(s), "ACTION", scriptEventId, string.Empty, user, null, server, chatWindow, finalMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                    rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), finalMessage.Split(' '), rawMessage.Split(' '),
                    rawBytes.Split(' '), finalMessage.Split(' '), replacements, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                    new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(), new List<ModesStruct>(),
                    null, null, false, true, string.Empty, false, string.Empty);
            }
        }
    }
}
