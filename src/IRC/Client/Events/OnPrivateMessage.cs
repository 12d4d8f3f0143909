/*
 * Dispatches an incoming private message to plugins, scripts and the UI, in a fixed order. Both
 * plugin hosts run first, and their eat verdict is passed along each later step. EatAll stops
 * everything. Otherwise, unless a window already exists, the private-ignore list is checked. A new
 * private window may be opened, with "open" script events before and after it is created. "Text"
 * before-events can then suppress display by setting EatText. Whois, tips, sounds, the dock list
 * and the message insert follow, then the away check, and last the "text" on-events.
 */
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Away;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.IRCv3;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Plugins.InterfacesV2;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZensaLix.IRC.Client.Events {
    /// <summary>
    /// Stateless holder for the private-message handler; everything it changes lives in other
    /// static classes, the server object or window objects.
    /// </summary>
    internal static class OnPrivateMessage {
        /// <summary>
        /// The fake parameter is not read here. localTime drives display and the dock list, while
        /// serverTime is only used for $msgstamp when serverStamp is true.
        /// </summary>
        internal static void IRCCore_OnPrivateMessage(Server server, User user, string targetNick, string message,
            string rawMessage, string rawBytes, bool fake, DateTime localTime, DateTime serverTime,
            bool serverStamp, string messageTags) {
            // The eat verdict starts at EatNone and is threaded through both plugin hosts, so each
            // host receives the previous result and returns the new one.
            var eatType = EatData.EatNone;

            // The v2 host gets the raw tag string already parsed into an array, along with the raw
            // line and the raw bytes.
            eatType = PluginHostv2.SendPrivateMessage(server.ServerWrapperv2, new UserWrapper(user),
                message, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatType);
            // The legacy host runs second and receives the v2 verdict; its wrapper comes from
            // looking the sender's nick up in the server's user list, not from the user object
            // passed in.
            eatType = ZensaLix.Plugins.PluginControl.PluginHost.SendPrivMessage(server.ServerWrapper, server.FindUser(user.Nick).UserWrapper, message, eatType);

            // EatAll ends handling outright: no window, no scripts, no display and no away reply.
            if (eatType == EatData.EatAll)
                return;

            var windowName = string.Format("{0}{1}{2}{3}", '\u0002', user.Nick, '¦', server.Name);

            // The private-ignore check is skipped when a window for this sender is already open,
            // so an ongoing conversation keeps showing messages even if the mask now matches a
            // private ignore.
            if (WindowControl.CheckWindow(windowName) ||
                !IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Private, server, string.Empty, message)) {
                // fromUser (ident@host) is what the topic box shows; from (the full mask) is what
                // user access levels are matched against.
                var fromUser = string.Format("{0}@{1}", user.Ident, user.Host);
                var from = user.Mask;
                var lastScript = string.Empty;
                // ANSI sequences are converted before stripping, so converted codes are also
                // counted and stripped below.
                message = Other.Ansi2Mirc(message);
                int numStripped = 0;
                // Codes are stripped when the global option is on or the sender matches a Codes
                // ignore; numStripped stays 0 otherwise and reaches scripts as $stripped.
                var strippedMsg = (Messages.StripControlCodes || IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Codes, server, string.Empty, message))
                        ? Strings.StripAll(message, out numStripped)
                        : message;

                // Decides later whether the text goes into the private window or, as a
                // notice-style line, into the configured output window.
                var showInWindow = false;
                // Captured before any window is created, so the whois step below can tell a
                // brand-new conversation from an existing one.
                var windowExisted = WindowControl.CheckWindow(windowName);
                if (!windowExisted) {
                    // With this option off and no window, no "open" events fire and showInWindow
                    // stays false.
                    if (WindowOptions.OpenWindowOnPriv) {
                        showInWindow = true;
                        // Script event
                        if (Scripting.Scripting.Events) {
                            for (var i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++) {
                                var scriptObj = Scripting.Scripting.OnBeforeEvents[i];

                                string matchingUsersLevel;
                                // lastScript holds the script file of the last entry that fired,
                                // so the next entry from that same file is skipped. It starts
                                // empty and is reset before each loop.
                                if (Strings.Compare(lastScript, scriptObj.FullPath, true) || scriptObj.TriggerParams == null || !Strings.Compare(scriptObj.TriggerParams[1], "open", true) ||
                                    !Grouping.CheckGroup(scriptObj) || !UserAccessLevels.CheckAccessLevel(scriptObj.TriggerParams[0], from, out matchingUsersLevel))
                                    continue;
                                // NotHalted entries are skipped once anything has eaten the event;
                                // NotMe entries skip when the sender's nick equals our own nick,
                                // and Me entries run only in that case.
                                if ((scriptObj.NotHalted && eatType != EatData.EatNone) ||
                                    (scriptObj.NotMe && Strings.Compare(user.Nick, server.Nick, true)) ||
                                    (scriptObj.Me && !Strings.Compare(user.Nick, server.Nick, true)))
                                    continue;

                                // For "open" triggers, index 2 holds the window token, evaluated
                                // and then required to match a private window for this nick.
                                var p4 = Scripting.Scripting.EvalParameter(scriptObj.TriggerParams[2], scriptObj.FullPath, null, user, server, windowName, strippedMsg, rawMessage, rawBytes);

                                string _;
                                if (!Tokens.IsWindowTok(WindowType.Private, user.Nick, p4, out _))
                                    continue;

                                // Index 3 is an optional text filter for "open"; when absent no
                                // text check is made and $matchkey is empty.
                                var matchKey = string.Empty;
                                if (scriptObj.TriggerParams.Length > 3 && !string.IsNullOrEmpty(scriptObj.TriggerParams[3])) {
                                    matchKey = Scripting.Scripting.EvalParameter(scriptObj.TriggerParams[3], scriptObj.FullPath, null, user, server,
                                        windowName, strippedMsg, rawMessage, rawBytes);
                                    // The Regex flag picks the regex constructor; otherwise the
                                    // pattern is built with the second argument set to true.
                                    var reg = scriptObj.Regex
                                        ? new MetaRegexExt(matchKey)
                                        : new MetaRegexExt(matchKey, true);
                                    // The shared static RegularExp.MetaRegexExt is overwritten
                                    // with this pattern, and it keeps that value after the loop
                                    // ends.
                                    if (scriptObj.Regex) Scripting.Classes.RegularExp.MetaRegexExt = reg;
                                    // An invalid pattern or zero matches against the stripped text
                                    // rejects this entry.
                                    if (!reg.ValidRegex || reg.Matches(strippedMsg).Count == 0)
                                        continue;
                                }

                                // lastScript is set only after every check passes, so a file whose
                                // earlier entry was rejected can still fire a later entry.
                                lastScript = scriptObj.FullPath;
                                // Case-insensitive keys; $clevel drops leading plus signs from the
                                // level, so "+5" becomes "5".
                                var info = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                                    {"$halted", eatType != EatData.EatNone ? "$true" : "$false"},
                                    {"$stripped", numStripped.ToString()},
                                    {"$ulevel", matchingUsersLevel},
                                    {"$clevel", scriptObj.TriggerParams[0].TrimStart('+')},
                                    {"$matchkey", matchKey},
                                    {"$msgtags", messageTags},
                                    {"$target", targetNick}
                                };
                                // Unix time of the server stamp, truncated to a whole long, added
                                // only for server-stamped messages.
                                if (serverStamp)
                                    info.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());

                                // The window does not exist yet, so the selected window is passed
                                // instead of windowName. RemoveEmptyEntries collapses runs of
                                // spaces, while Split(' ') keeps empty tokens: "a  b" gives
                                // ["a","b"] versus ["a","","b"].
                                var onWin = Scripting.Scripting.OnBeforeEvent(new Script(scriptObj), "OPEN",
                                    user, null, server, WindowControl.SelectedWindow,
                                    strippedMsg.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                                    rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                                    strippedMsg.Split(' '),
                                    rawMessage.Split(' '),
                                    rawBytes.Split(' '),
                                    strippedMsg.Split(' '), info,
                                    new List<ModesStruct>(), eatType != EatData.EatNone);

                                // Only the first true result moves EatNone to EatText; later
                                // entries still run, seeing $halted as true, and NotHalted entries
                                // are skipped.
                                if (eatType == EatData.EatNone && onWin)
                                    eatType = EatData.EatText;
                            }
                        }

                        // Any eat value here, whether from a plugin or an "open" script, drops the
                        // message entirely: no window, no text events, no display, no away reply.
                        if (eatType != EatData.EatNone)
                            return;

                        WindowControl.AddWindow("\u0002" + user.Nick, server.Name, string.Empty, false, WindowType.Private, string.Empty);
                        // The topic box can be missing, hence the null check before showing
                        // ident@host.
                        var topicBox = WindowControl.GetTopicTextBox(windowName);
                        if (topicBox != null)
                            topicBox.Text = fromUser;

                        // New Script event
                        if (Scripting.Scripting.Events) {
                            // Reset so file skips from the before-events do not carry into the
                            // on-events.
                            lastScript = string.Empty;
                            // On-events cannot change eatType; their results are not used.
                            for (var i = 0; i < Scripting.Scripting.OnEvents.Count; i++) {
                                var scriptObj = Scripting.Scripting.OnEvents[i];

                                string matchingUsersLevel;
                                if (Strings.Compare(lastScript, scriptObj.FullPath, true) || scriptObj.TriggerParams == null ||
                                    !Strings.Compare(scriptObj.TriggerParams[1], "open", true) ||
                                    !Grouping.CheckGroup(scriptObj) ||
                                    !UserAccessLevels.CheckAccessLevel(scriptObj.TriggerParams[0], from, out matchingUsersLevel))
                                    continue;
                                if ((scriptObj.NotHalted && eatType != EatData.EatNone) ||
                                    (scriptObj.NotMe && Strings.Compare(user.Nick, server.Nick, true)) ||
                                    (scriptObj.Me && !Strings.Compare(user.Nick, server.Nick, true)))
                                    continue;

                                var p4 = Scripting.Scripting.EvalParameter(scriptObj.TriggerParams[2], scriptObj.FullPath, null, user, server, windowName, strippedMsg, rawMessage, rawBytes);

                                string _;
                                if (!Tokens.IsWindowTok(WindowType.Private, user.Nick, p4, out _))
                                    continue;

                                var matchKey = string.Empty;
                                if (scriptObj.TriggerParams.Length > 3 && !string.IsNullOrEmpty(scriptObj.TriggerParams[3])) {
                                    matchKey = Scripting.Scripting.EvalParameter(scriptObj.TriggerParams[3], scriptObj.FullPath, null, user, server,
                                        windowName, strippedMsg, rawMessage, rawBytes);
                                    var reg = scriptObj.Regex
                                        ? new MetaRegexExt(matchKey)
                                        : new MetaRegexExt(matchKey, true);
                                    if (scriptObj.Regex) Scripting.Classes.RegularExp.MetaRegexExt = reg;
                                    if (!reg.ValidRegex || reg.Matches(strippedMsg).Count == 0)
                                        continue;
                                }

                                lastScript = scriptObj.FullPath;
                                var info = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                                    {"$halted", eatType != EatData.EatNone ? "$true" : "$false"},
                                    {"$stripped", numStripped.ToString()},
                                    {"$ulevel", matchingUsersLevel},
                                    {"$clevel", scriptObj.TriggerParams[0].TrimStart('+')},
                                    {"$matchkey", matchKey},
                                    {"$msgtags", messageTags},
                                    {"$target", targetNick}
                                };
                                if (serverStamp)
                                    info.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());

                                // When EventId is at long.MaxValue - 1, the id passed is 0 and
                                // EventId is left unchanged; otherwise EventId is incremented
                                // first and the new value is passed.
                                Scripting.Scripting.OnEvent(new Script(scriptObj), "OPEN",
                                    Scripting.Scripting.EventId == long.MaxValue - 1
                                        ? 0
                                        : ++Scripting.Scripting.EventId,
                                    string.Empty, user, null, server, windowName,
                                    strippedMsg.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                                    rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                                    strippedMsg.Split(' '),
                                    rawMessage.Split(' '),
                                    rawBytes.Split(' '),
                                    strippedMsg.Split(' '),
                                    info,
                                    new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                    new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                    new List<string>(), new List<Scripting.Scripting.Calias>(), new List<ModesStruct>());
                            }
                        }

                        // The open-window sound plays only after the window exists and the on-open
                        // events have run.
                        Highlights.PlayEventSound(SoundEvent.OpenPrivateWindow, user.Nick);
                    }
                } else {
                    // The window can be listed while no form is returned; showInWindow then stays
                    // false and the text goes to the output window.
                    var tabPage = WindowControl.GetFormWindow(windowName);
                    if (tabPage != null) {
                        // Idle is stamped in UTC.
                        tabPage.Idle = DateTime.UtcNow; // Close window idle reset
                        // Displays private messages in windows that already exist
                        showInWindow = true;
                        if (tabPage.TopicBox != null) {
                            // The title is refreshed and the topic rewritten only when the topic
                            // is empty or ident@host changed, compared case-insensitively.
                            if (string.IsNullOrEmpty(tabPage.TopicBox.Text) || !Strings.Compare(tabPage.TopicBox.Text, fromUser, true)) {
                                WindowControl.RefreshPrivWindowTitle(tabPage);
                                tabPage.TopicBox.Text = fromUser;
                            }
                        }
                    }
                }

                // Script event
                if (Scripting.Scripting.Events) {
                    // Before-text events start a fresh file-skip sequence.
                    lastScript = string.Empty;
                    for (var i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++) {
                        var scriptObj = Scripting.Scripting.OnBeforeEvents[i];

                        string matchingUsersLevel;
                        if (Strings.Compare(lastScript, scriptObj.FullPath, true) || scriptObj.TriggerParams == null || !Strings.Compare(scriptObj.TriggerParams[1], "text", true) ||
                            !Grouping.CheckGroup(scriptObj) || !UserAccessLevels.CheckAccessLevel(scriptObj.TriggerParams[0], from, out matchingUsersLevel))
                            continue;
                        if ((scriptObj.NotHalted && eatType != EatData.EatNone) ||
                            (scriptObj.NotMe && Strings.Compare(user.Nick, server.Nick, true)) ||
                            (scriptObj.Me && !Strings.Compare(user.Nick, server.Nick, true)))
                            continue;

                        // For "text" triggers the order is swapped compared with "open": index 2
                        // is the match text and index 3 the window token, and the evaluated match
                        // text becomes $matchkey.
                        var p4 = Scripting.Scripting.EvalParameter(scriptObj.TriggerParams[2], scriptObj.FullPath, null, user, server, windowName, strippedMsg, rawMessage, rawBytes);

                        var reg = scriptObj.Regex
                            ? new MetaRegexExt(p4)
                            : new MetaRegexExt(p4, true);
                        if (scriptObj.Regex) Scripting.Classes.RegularExp.MetaRegexExt = reg;
                        if (!reg.ValidRegex || reg.Matches(strippedMsg).Count == 0)
                            continue;

                        string _;
                        // The window token is evaluated only after the text has matched.
                        if (!Tokens.IsWindowTok(WindowType.Private, user.Nick, Scripting.Scripting.EvalParameter(scriptObj.TriggerParams[3], scriptObj.FullPath, null, user, server, windowName, strippedMsg, rawMessage, rawBytes), out _))
                            continue;

                        lastScript = scriptObj.FullPath;
                        var info = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                            {"$halted", eatType != EatData.EatNone ? "$true" : "$false"},
                            {"$stripped", numStripped.ToString()},
                            {"$ulevel", matchingUsersLevel},
                            {"$clevel", scriptObj.TriggerParams[0].TrimStart('+')},
                            {"$matchkey", p4},
                            {"$msgtags", messageTags},
                            {"$target", targetNick}
                        };
                        if (serverStamp)
                            info.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());

                        var onText = Scripting.Scripting.OnBeforeEvent(new Script(scriptObj), "TEXT",
                            user, null, server, windowName,
                            strippedMsg.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                            rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                            strippedMsg.Split(' '),
                            rawMessage.Split(' '),
                            rawBytes.Split(' '),
                            strippedMsg.Split(' '), info,
                            new List<ModesStruct>(), eatType != EatData.EatNone);

                        // As with "open", only the first true result moves EatNone to EatText.
                        if (eatType == EatData.EatNone && onText)
                            eatType = EatData.EatText;
                    }
                }

                // Only EatText suppresses display here; with an existing window, any other
                // non-EatAll plugin verdict still shows the message.
                if (eatType != EatData.EatText) {
                    // Whois the user
                    if (!windowExisted && Options.Options.WhoisOnPrivMessage) {
                        if (Options.Options.LastWhois.ContainsKey(user.Nick)) {
                            if (Options.Options.LastWhois[user.Nick].AddMinutes(10) < DateTime.Now) {
                                Options.Options.LastWhois[user.Nick] = DateTime.Now;
                                server.WhoisSent = true;
                                // Naming the nick twice asks the user's own server to answer,
                                // which is standard IRC usage; WhoisSent is set before the send.
                                server.SendRaw(string.Format("WHOIS {0} {0}", user.Nick));
                            }
                        } else {
                            Options.Options.LastWhois.Add(user.Nick, DateTime.Now);
                            server.WhoisSent = true;
                            server.SendRaw(string.Format("WHOIS {0} {0}", user.Nick));
                        }
                    }

                    // The tip fires when this check returns true; it uses the converted but
                    // unstripped message and targets the private window or the private output
                    // window.
                    if (TipsOptions.CheckIgnore(TipsItem.PrivateMessage, user.Nick))
                        Options.Options.MainForm.ShowTip(TipsOptions.TipTimes,
                            Language.PrivateMessage + Environment.NewLine + server.Network,
                            string.Format(Language._0Says1, user.Nick, message), showInWindow ? windowName : Options.Options.GetOutputWin(EventName.Private, server.Name),
                            TipsItem.ChannelMessage, user.Mask, server);

                    // play sound for message event
                    Highlights.PlayEventSound(SoundEvent.PrivMsg, user.Nick, windowName);
                    // Fully stripped for the dock list regardless of the strip option or ignore
                    // flags.
                    string plainText = Strings.StripAll(message);
                    // The parts are the formatted local time, stripped of codes and trimmed of
                    // spaces, then the network, the nick and the plain text.
                    string[] tipSentenceParts = {
                        Strings.StripAll(Date.FormatTime(true, DockManager.TimeFormat, localTime.ToLocalTime()))
                        .Trim(' '), server.Network, user.Nick, plainText };
                    // An empty window name tells the dock list that no private window holds this
                    // message.
                    Options.Options.MainForm.DockManager.AddPrivMessage(tipSentenceParts, showInWindow ? windowName : string.Empty, server.Network, Date.DateToUnixTime(localTime.ToLocalTime()));

                    if (showInWindow) {
                        // Shown as a user message in the private window, whose tree node is then
                        // expanded.
                        Messages.Insert(user.Nick, string.Empty, string.Empty, strippedMsg, windowName, MessageType.MsgUser, -1, localTime);
                        Options.Options.MainForm.DockManager.Treebar.ExpandNode(windowName, server);
                    } else {
                        // Without a window, the nick is framed as -nick- and inserted as a notice
                        // line in the private output window.
                        Messages.Insert(string.Empty, string.Empty, "-" + user.Nick + "-", strippedMsg,
                            Options.Options.GetOutputWin(EventName.Private, server.Name), MessageType.MsgNotice, -1, localTime);
                    }
                }

                // The away check runs even when a before-text script ate the message.
                if (Away.Away.UseAway && server.Away)
                    Away.Away.CheckSendMessage(server, user.Nick, true);

                // New script event
                if (Scripting.Scripting.Events) {
                    // On TEXT events fire after the message has been displayed. Because lastScript
                    // is reset here, the file-skip rule starts over.
                    lastScript = string.Empty;
                    for (var i = 0; i < Scripting.Scripting.OnEvents.Count; i++) {
                        var scriptObj = Scripting.Scripting.OnEvents[i];

                        string matchingUsersLevel;
                        if (Strings.Compare(lastScript, scriptObj.FullPath, true) || scriptObj.TriggerParams == null || !Strings.Compare(scriptObj.TriggerParams[1], "text", true) ||
                            !Grouping.CheckGroup(scriptObj) || !UserAccessLevels.CheckAccessLevel(scriptObj.TriggerParams[0], from, out matchingUsersLevel))
                            continue;
                        if ((scriptObj.NotHalted && eatType != EatData.EatNone) ||
                            (scriptObj.NotMe && Strings.Compare(user.Nick, server.Nick, true)) ||
                            (scriptObj.Me && !Strings.Compare(user.Nick, server.Nick, true)))
                            continue;

                        // Same field order as the before-text loop: index 2 is the match text and
                        // index 3 the window token.
                        var p4 = Scripting.Scripting.EvalParameter(scriptObj.TriggerParams[2], scriptObj.FullPath, null, user, server, windowName, strippedMsg, rawMessage, rawBytes);
                        var reg = scriptObj.Regex ? new MetaRegexExt(p4) : new MetaRegexExt(p4, true);
                        if (scriptObj.Regex) Scripting.Classes.RegularExp.MetaRegexExt = reg;
                        if (!reg.ValidRegex || reg.Matches(strippedMsg).Count == 0)
                            continue;

                        string _;
                        if (!Tokens.IsWindowTok(WindowType.Private, user.Nick, Scripting.Scripting.EvalParameter(scriptObj.TriggerParams[3], scriptObj.FullPath, null, user, server, windowName, strippedMsg, rawMessage, rawBytes), out _))
                            continue;

                        lastScript = scriptObj.FullPath;
                        var info = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                            {"$halted", eatType != EatData.EatNone ? "$true" : "$false"},
                            {"$stripped", numStripped.ToString()},
                            {"$ulevel", matchingUsersLevel},
                            {"$clevel", scriptObj.TriggerParams[0].TrimStart('+')},
                            {"$matchkey", p4},
                            {"$msgtags", messageTags},
                            {"$target", targetNick}
                        };
                        if (serverStamp)
                            info.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());

                        Scripting.Scripting.OnEvent(new Script(scriptObj), "TEXT",
                            Scripting.Scripting.EventId == long.MaxValue - 1
                                ? 0
                                : ++Scripting.Scripting.EventId,
                            string.Empty, user, null, server, windowName,
                            strippedMsg.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                            rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                            strippedMsg.Split(' '),
                            rawMessage.Split(' '),
                            rawBytes.Split(' '),
                            strippedMsg.Split(' '),
                            info,
                            new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                            new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                            new List<string>(), new List<Scripting.Scripting.Calias>(), new List<ModesStruct>());
                    }
                }
            }
        }
    }
}
