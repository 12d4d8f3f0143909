/*
 * Handles a NOTICE addressed to the user, sending it through plugins, ignore lists, scripts and
 * the display in that order. The v2 and then the v1 plugin host decide the EatData; EatAll or an
 * ignore on notices ends handling. Matching on-before NOTICE script events can then raise the
 * state to EatText. Unless it is EatText, a tip, a sound, a notice-list entry and the window
 * message are produced. Matching on NOTICE events run last. Both script loops share the
 * control-code-stripped text and the stripped-character count.
 */
using System;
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
using ZensaLix.Utils.RegexExt;
using static ZensaLix.Utils.Enums;
// ReSharper disable once RedundantUsingDirective
using System.Collections.Generic;
// ReSharper disable once RedundantUsingDirective
using System.Linq;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnNotice
    {
        #region OnNotice
        /// <summary>
        /// Event triggered when a user sends a NOTICE to you.
        /// </summary>
        /// <param name="server">Server details</param>
        /// <param name="user">Sender user of the NOTICE</param>
        /// <param name="message">NOTICE message</param>
        /// <param name="targetNick">The User the Notice was sent too - can be us or a channel</param>
        /// <param name="rawMessage">Raw unparsed IRC message</param>
        /// <param name="rawBytes">Raw unparsed IRC message split by bytes</param>
        /// <param name="localTime">The time the message was received of this computer</param>
        /// <param name="serverTime">IRCv3 Message timestamp. If server supports server-time spec</param>
        /// <param name="serverStamp">Is the message timestamp contain timestamp from server.</param>
        /// <param name="messageTags">IRCv3 Message tags</param>
        internal static void IRCCore_OnNotice(Server server, User user, string targetNick,
            string message, string rawMessage, string rawBytes,
            DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {
            // Starts uneaten; the v2 host's verdict becomes the input of the v1 host.
            EatData eatData = EatData.EatNone;
            eatData = Plugins.PluginControl.PluginHostv2.SendPrivateNotice(server.ServerWrapperv2, new Plugins.InterfacesV2.UserWrapper(user), message, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatData);
            // The v1 host gets the wrapper of the user looked up by the sender's nick.
            eatData = Plugins.PluginControl.PluginHost.SendUserNotice(server.ServerWrapper, server.FindUser(user.Nick).UserWrapper, message, eatData);
            // EatAll from a plugin, or an ignore entry for notices matching the sender's mask and
            // text, stops all handling, including scripts.
            if (eatData == EatData.EatAll ||
                IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Notice, server, string.Empty, message)) { return; }

            FormWindow formWindow = WindowControl.GetFormWindow('\u0002' + user.Nick + '¦' + server.Name);
            if (formWindow != null)
            {
                // An open private window with the sender gets its idle time reset to the current
                // UTC time.
                formWindow.Idle = DateTime.UtcNow;
            }

            // The target window for notices is resolved once per server and used by the scripts
            // and the display.
            string outputWin = Options.Options.GetOutputWin(EventName.Notice, server.Name);
            string userMask = user.Mask;
            string lastScriptTrigger = string.Empty;
            // Stays 0 unless the text is stripped, in which case StripAll reports how many
            // characters it removed; scripts read this as $stripped.
            int strippedChars = 0;
            // Codes are stripped when stripping is on globally or when the sender is ignored for
            // codes.
            string msg = Messages.StripControlCodes || IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Codes, server, string.Empty, message)
                            ? Strings.StripAll(message, out strippedChars)
                            : message;

            // Only when scripting events are enabled do the on-before NOTICE events run.
            if (Scripting.Scripting.Events)
            {
                // eatData is read per event and can be raised inside the loop, so an earlier
                // script's eat affects later NotHalted checks.
                for (int i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++)
                {
                    var currentEvent = Scripting.Scripting.OnBeforeEvents[i];

                    // Skip scripts that already triggered.
                    if (Strings.Compare(lastScriptTrigger, currentEvent.FullPath, true)) { continue; }
                    // No params = not loaded correctly (command charset fail etc)
                    if (currentEvent.TriggerParams == null) { continue; }
                    // we are looking to trigger on an event
                    if (!Strings.Compare(currentEvent.TriggerParams[1], "NOTICE", true)) { continue; }
                    // Event is enabled.
                    if (!Grouping.CheckGroup(currentEvent)) { continue; }

                    // Events whose level in TriggerParams[0] does not apply to the sender's mask
                    // are skipped; the matched level is exposed as $ulevel.
                    if (!UserAccessLevels.CheckAccessLevel(currentEvent.TriggerParams[0], userMask, out var ulevel))
                    {
                        continue;
                    }

                    // NotHalted skips once anything has eaten the notice; NotMe and Me filter on
                    // whether the sender is the client's own nick.
                    if (currentEvent.NotHalted && eatData != EatData.EatNone) { continue; }
                    if (currentEvent.NotMe && Strings.Compare(user.Nick, server.Nick, true))
                    {
                        continue;
                    }
                    if (currentEvent.Me && !Strings.Compare(user.Nick, server.Nick, true))
                    {
                        continue;
                    }

                    // TriggerParams[2] is evaluated against the message context to get the match
                    // key, which scripts read as $matchkey.
                    var matchKey = Scripting.Scripting.EvalParameter(currentEvent.TriggerParams[2], currentEvent.FullPath,
                        null, user, server, outputWin,
                        msg, rawMessage, rawBytes);
                    // Regex events compile the key as a regex; other events use the other
                    // MetaRegexExt constructor with true.
                    MetaRegexExt regex = currentEvent.Regex
                            ? new MetaRegexExt(matchKey)
                            : new MetaRegexExt(matchKey, true);
                    // RegularExp.MetaRegexExt is shared state, overwritten by each regex event
                    // that reaches this point, even if it then fails to match.
                    if (currentEvent.Regex) { RegularExp.MetaRegexExt = regex; }
                    // The event is skipped if the key is not valid or finds no match in the
                    // original text, not the stripped text.
                    if (!regex.ValidRegex || regex.Matches(message).Count < 1) { continue; }

                    // get the window name, do we want this to window to open?
                    var windowEvalParam =
                        Scripting.Scripting.EvalParameter(currentEvent.TriggerParams[3], currentEvent.FullPath,
                        null, user, server, outputWin,
                        msg, rawMessage, rawBytes);
                    string wName;
                    // TriggerParams[3] must select a private window for the sender's nick, or the
                    // event is skipped.
                    if (!Tokens.IsWindowTok(WindowType.Private, user.Nick, windowEvalParam, out wName)) { continue; }

                    // OnEvent can pass to other onEvents too, so dont send multiple times
                    lastScriptTrigger = currentEvent.FullPath;

                    // Like the match key, $target holds the nick or channel the notice was
                    // addressed to.
                    var eventVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                        {   {"$halted", eatData != EatData.EatNone ? "$true" : "$false"},
                            {"$stripped", strippedChars.ToString()},
                            {"$ulevel", ulevel },
                            {"$clevel", currentEvent.TriggerParams[0].TrimStart('+') },
                            {"$matchkey", matchKey},
                            {"$msgtags", messageTags },
                            {"$target", targetNick },
                        };

                    // The server timestamp is added only when the server supplied one.
                    if (serverStamp)
                    {
                        eventVariables.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                    }
                    // The stripped text is passed both without empty entries and with a plain
                    // split. A true result means the script asked to eat the notice.
                    var sendingResult = Scripting.Scripting.OnBeforeEvent(new Script(currentEvent), "NOTICE", user, null,
                    server, outputWin,
                    msg.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                    rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                    msg.Split(' '),
                    rawMessage.Split(' '), rawBytes.Split(' '),
                    msg.Split(' '),
                    eventVariables,
                    new List<ModesStruct>(), (uint)eatData != 0);

                    // OnBeforeEvent triggered and asked AdiIRC to eat this message.
                    if (eatData == EatData.EatNone && sendingResult) { eatData = EatData.EatText; }

                }
            }
            // EatAll already returned above, so only EatText from a plugin or script suppresses
            // the tip, sound and display.
            if (eatData != EatData.EatText)
            {
                // A tip is shown only when tips are enabled and the PrivateNotice tip is switched
                // on (value 1).
                if (TipsOptions.UseTips && TipsOptions.TipsList[TipsItem.PrivateNotice] == 1)
                {
                    Options.Options.MainForm.ShowTip(TipsOptions.TipTimes, Language.PrivateNotice + Environment.NewLine + server.Network,
                                                     String.Format(Language._0Notice1, user.Nick, message), outputWin, TipsItem.OtherNotice, user.Mask, server);
                }
                // Get the soundfile and play it.
                Highlights.PlayEventSound(SoundEvent.Notice, string.Empty, null);

                // This fully stripped copy feeds the notice list and, for code-ignored senders,
                // the window text.
                var strippedmsg = Strings.StripAll(message);

                // Notice-list row fields: formatted local time without codes or padding, network,
                // sender, our nick, stripped text.
                string[] eventMessage = new string[] { Strings.StripAll(Date.FormatTime(true, DockManager.TimeFormat, localTime.ToLocalTime())).Trim(' '),
                                       server.Network, user.Nick, server.Nick, strippedmsg
                                      };
                // Local time is also given as Unix time for the entry.
                Options.Options.MainForm.DockManager.AddNoticeMessage(eventMessage, string.Empty, server.Network, Date.DateToUnixTime(localTime.ToLocalTime()));

                // The sender is shown as "-nick-". The text is stripped only when the sender is
                // ignored for codes.
                Messages.Insert(string.Empty, string.Empty, "-" + user.Nick + "-",
                                (IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Codes, server, string.Empty, message) ? strippedmsg : message),
                        outputWin, MessageType.MsgNotice, -1, localTime, EventName.Normal, false);
            }

            // Check for on Notice events
            if (!Scripting.Scripting.Events)
            {
                // On NOTICE events are skipped when scripting events are disabled.
                return;
            }

            // Reset so the on-event loop deduplicates scripts on its own.
            lastScriptTrigger = string.Empty;
            // The filters repeat those of the on-before loop but read the final eatData, which
            // this loop never changes.
            for (int i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
            {
                var currentEvent = Scripting.Scripting.OnEvents[i];

                // Skip scripts that already triggered.
                if (Strings.Compare(lastScriptTrigger, currentEvent.FullPath, true)) { continue; }
                // No params = not loaded correctly (command charset fail etc)
                if (currentEvent.TriggerParams == null) { continue; }
                // we are looking to trigger on an event
                if (!Strings.Compare(currentEvent.TriggerParams[1], "NOTICE", true)) { continue; }
                // Event is enabled.
                if (!Grouping.CheckGroup(currentEvent)) { continue; }

                // A failed access-level check skips the event; otherwise the level fills $ulevel.
                if (!UserAccessLevels.CheckAccessLevel(currentEvent.TriggerParams[0], userMask, out var ulevel))
                {
                    continue;
                }

                // A notice eaten by a plugin or an on-before script keeps NotHalted events from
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

                // The match key is evaluated again per event, since it may depend on the current
                // message context.
                var matchKey = Scripting.Scripting.EvalParameter(currentEvent.TriggerParams[2], currentEvent.FullPath,
                    null, user, server, outputWin,
                    msg, rawMessage, rawBytes);
                MetaRegexExt regex = currentEvent.Regex
                        ? new MetaRegexExt(matchKey)
                        : new MetaRegexExt(matchKey, true);
                if (currentEvent.Regex) { RegularExp.MetaRegexExt = regex; }
                // Matching again uses the original message, not the stripped text.
                if (!regex.ValidRegex || regex.Matches(message).Count < 1) { continue; }

                // get the window name, do we want this to window to open?
                var windowEvalParam =
                    Scripting.Scripting.EvalParameter(currentEvent.TriggerParams[3], currentEvent.FullPath,
                    null, user, server, outputWin,
                    msg, rawMessage, rawBytes);
                string wName;
                // The window parameter must select the sender's private window for the event to
                // run.
                if (!Tokens.IsWindowTok(WindowType.Private, user.Nick, windowEvalParam, out wName)) { continue; }

                // OnEvent can pass to other onEvents too, so dont send multiple times
                lastScriptTrigger = currentEvent.FullPath;

                // The same variable set as the on-before loop, with $halted reflecting the final
                // eat state.
                var eventVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {   {"$halted", eatData != EatData.EatNone ? "$true" : "$false"},
                    {"$stripped", strippedChars.ToString()},
                    {"$ulevel", ulevel },
                    {"$clevel", currentEvent.TriggerParams[0].TrimStart('+') },
                    {"$matchkey", matchKey},
                    {"$msgtags", messageTags },
                    {"$target", targetNick }
                };
                if (serverStamp)
                {
                    eventVariables.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                }

                // The shared counter advances per event. At long.MaxValue - 1 it is left unchanged
                // and the event gets id 0.
                long eventId;
                if (Scripting.Scripting.EventId != long.MaxValue - 1)
                {
                    eventId = Scripting.Scripting.EventId + 1;
                    Scripting.Scripting.EventId = eventId;
                }
                else
                {
                    eventId = 0;
                }

                // Each event gets fresh, empty variable dictionaries and lists, so scripts share
                // no per-call state here.
                Scripting.Scripting.OnEvent(new Script(currentEvent), "NOTICE", eventId, string.Empty,
                    user, null,
                server, outputWin,
                msg.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                msg.Split(' '),
                rawMessage.Split(' '), rawBytes.Split(' '),
                msg.Split(' '),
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
