/*
 * Processes one incoming channel notice through the same pipeline as channel messages, with some
 * differences. Both plugin hosts always run, since there is no fake or echo flag. Ignoring uses
 * the Notice flag. Scripts match the "NOTICE" event. When the channel window does not exist, the
 * notice goes to the output window configured for channel notices. eatData chains from the plugins
 * through the before-event scripts. Display runs only when nothing is eaten and adds a tip, a
 * sound and an entry in the dock notice list. The "on" NOTICE scripts run last.
 */
using System;
using System.Collections.Generic;
using ZensaLix.GUI;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Core.IRCv3;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Classes = ZensaLix.IRC.Scripting.Classes;

namespace ZensaLix.IRC.Client.Events
{
    /// <summary>
    /// Stateless holder for the channel-notice handler. It reads and updates channel, window and
    /// static scripting and options state.
    /// </summary>
    internal static class OnChannelNotice
    {
        /// <summary>
        /// Has no fake or echo flag, so plugins, the ignore list, the tip and the sound apply to
        /// every notice.
        /// </summary>
        internal static void IRCCore_OnChannelNotice(Server server, Channel channel, User user, string message, string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime,
            bool serverStamp, string messageTags)
        {
            // Passed to the v2 host, whose result then feeds the v1 host.
            var eatData = EatData.EatNone;

            // Plugins.v2
            var channelUser = channel.Users.ContainsKey(user.Nick) ? channel.Users[user.Nick] : new ChannelUser(user, channel);

            // A missing channel user is replaced by a fresh ChannelUser, so the v2 wrapper always
            // has an object.
            eatData = PluginHostv2.SendChannelNotice(channel.ChannelWrapperv2, channelUser.ChannelUserWrapperV2, message,
	            rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatData);

            // Plugins.v1
            eatData = PluginHost.SendChannelNotice(server.ServerWrapper, channel.ChannelWrapper, server.FindUser(user.Nick).UserWrapper, message, eatData);

            // EatAll or a notice-ignored sender ends all processing, including scripts. EatText
            // does not return here.
            if (eatData == EatData.EatAll || IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Notice, server, channel.Name, message))
            {
                return;
            }

            // A non-empty prefix switches display to the "- nick:prefix#chan-" form below.
            var prefix = IrcCore.GetChannelPrefix(rawMessage, server); //check for channel prefix
            // Channel window key, channel name then server name, separated by a broken bar.
            var window = channel.Name + "¦" + server.Name;

            //make sure we have a winobj created...
            if (WindowControl.CheckWindow(window) == false)
            {
                // Without a channel window, the notice and the script evaluation use the
                // configured channel-notice output window. The script calls below still receive
                // the channel key as their window.
                window = Options.Options.GetOutputWin(EventName.CNotice, server.Name);
            }
            else
            {
                // When the window exists, its idle time is refreshed on every notice, even one a
                // script halts later.
                var winobj = WindowControl.GetFormWindow(window);
                if (winobj != null)
                {
                    //update idle time
                    winobj.Idle = DateTime.UtcNow;
                }
            }

            var usermask = user.Mask;
            var scriptTrigger = string.Empty;
            // ANSI is converted before stripping and matching, so both use the same text.
            message = Classes.Other.Ansi2Mirc(message);
            /*
             * Methods: OnBeforeEvents first to see if we need to halt the default handler
             */
            var stripped = 0;
            // Stripping happens globally or for senders ignored for codes. stripped stays 0
            // otherwise and is passed to scripts as $stripped.
            var unicodestrip = Messages.StripControlCodes || IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Codes, server, channel.Name, message);
            var matchtext = unicodestrip ? Strings.StripAll(message, out stripped) : message;

            // OnBeforeEvent
            if (Scripting.Scripting.Events)
            {
                // Indexed loop over every before-event. Later entries still run after a halt and
                // see $halted.
                for (var i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++)
                {
                    var script = Scripting.Scripting.OnBeforeEvents[i];
                    string accessLevel;
                    // Same filter as for channel text, but on the NOTICE event. TriggerParams
                    // holds the level, event, match text and window list in that order.
                    if (!Strings.Compare(scriptTrigger, script.FullPath, true) && script.TriggerParams != null &&
                        Strings.Compare(script.TriggerParams[1], "NOTICE", true) && Grouping.CheckGroup(script) &&
                        UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], usermask, out accessLevel) &&
                        (!script.NotHalted || eatData == EatData.EatNone) && (!script.NotMe || !Strings.Compare(user.Nick, server.Nick, true))
                        && (!script.Me || Strings.Compare(user.Nick, server.Nick, true)) &&
                        (!script.OnlyOps || (channel.Users.ContainsKey(server.Nick) && channel.Users[server.Nick].IsOp)))
                    {
                        var matchkey = Scripting.Scripting.EvalParameter(script.TriggerParams[2], script.FullPath, channel, user, server, window, matchtext,
                            rawMessage, rawBytes);
                        // The Regex flag picks the constructor. Only regex scripts overwrite the
                        // shared static MetaRegexExt.
                        var regex = script.Regex
                            ? new Utils.RegexExt.MetaRegexExt(matchkey)
                            : new Utils.RegexExt.MetaRegexExt(matchkey, true);
                        if (script.Regex)
                            Classes.RegularExp.MetaRegexExt = regex;
                        // Invalid patterns skip the script. Matching uses matchtext.
                        if (regex.ValidRegex && (regex.Matches(matchtext).Count > 0))
                        {
                            var scriptwins = Scripting.Scripting.EvalParameter(script.TriggerParams[3], script.FullPath, channel, user, server, window, matchtext, rawMessage,
                                rawBytes);
                            string windowMatch;
                            // The evaluated window list must include this channel.
                            if (Tokens.IsWindowTok(WindowType.Channel, channel.Name, scriptwins, out windowMatch))
                            {
                                // Later entries from the same file are skipped until another file
                                // fires.
                                scriptTrigger = script.FullPath;
                                var dataVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                                {
                                    { "$halted", eatData != EatData.EatNone ? "$true" : "$false" },
                                    { "$stripped", stripped.ToString() },
                                    { "$ulevel", accessLevel },
                                    { "$clevel", script.TriggerParams[0].TrimStart('+') },
                                    { "$matchkey", matchkey },
                                    { "$msgtags", messageTags}
                                };

                                // $msgstamp is added only when the server gave a timestamp, as
                                // whole Unix seconds.
                                if (serverStamp)
                                    dataVars.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());

                                var result = Scripting.Scripting.OnBeforeEvent(new Script(script), "NOTICE", user, channel, server, channel.Name + "¦" + server.Name,
                                    matchtext.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                                    rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), matchtext.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), matchtext.Split(' '), dataVars,
                                    new List<ModeParser.ModesStruct>(), eatData != EatData.EatNone);
                                // The first halting script turns EatNone into EatText. That hides
                                // the display and skips NotHalted scripts afterwards.
                                if (eatData == EatData.EatNone && result)
                                    eatData = EatData.EatText;
                            }
                        }
                    }
                }
            }

            /*
             * Now to add the message to the ui
             */

            if (eatData == EatData.EatNone)
            {
                // Always fully stripped, whatever the global setting. It feeds the dock list and
                // the codes-ignored display.
                var strippedMsg = Strings.StripAll(matchtext);

                // Tips require tips enabled and the channel-notice entry in TipsList set to 1.
                if (TipsOptions.UseTips && TipsOptions.TipsList[TipsItem.ChannelNotice] == 1)
                {
                    Options.Options.MainForm.ShowTip(TipsOptions.TipTimes, Language.ChannelNotice + Environment.NewLine + server.Network, string.Format(Language._0On1Notice2, user.Nick, channel.Name, matchtext), window, TipsItem.ChannelNotice, usermask, server);
                }

                // The notice sound gets an empty channel name, unlike the channel-message sound.
                Highlights.PlayEventSound(SoundEvent.Notice, string.Empty, window);
                // Dock row values in order: the stripped, trimmed local time in the dock's format,
                // then network, nick, channel and plain text.
                var alertVars = new[] { Strings.StripAll(Date.FormatTime(true, DockManager.TimeFormat, localTime.ToLocalTime())).Trim(' '), server.Network, user.Nick, channel.Name, strippedMsg };
                // The dock entry gets the same local time as Unix seconds.
                Options.Options.MainForm.DockManager.AddNoticeMessage(alertVars, channel.Name, server.Network, Date.DateToUnixTime(localTime.ToLocalTime()));
                if (!string.IsNullOrEmpty(prefix))
                {
                    // send notice to specific window
                    Messages.Insert(channel.Users.ContainsKey(user.Nick) ? channel.Users[user.Nick].ChannelNick : user.Nick, string.Empty,
                        "- " + (channel.Users.ContainsKey(user.Nick) ? channel.Users[user.Nick].ChannelNick : user.Nick) + ":" + prefix + channel.Name + "-", matchtext, window, MessageType.MsgNotice, -1, localTime);
                }
                else
                {
                    // Non-prefixed notices show as "-nick:#chan-". When the sender is ignored for
                    // codes, the fully stripped text replaces matchtext.
                    Messages.Insert(string.Empty, string.Empty, string.Format("-{0}:{1}-", user.Nick, channel.Name), IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Codes, server, channel.Name, message) ? strippedMsg : matchtext, window, MessageType.MsgNotice, -1, localTime, EventName.Normal, false);
                }
            }

            //send to Event...
            if (!Scripting.Scripting.Events) return;

            /*
             * Now do the OnEvents
             */
            scriptTrigger = string.Empty;
            // Runs whenever scripting events are on, including after a before-event halt.
            // scriptTrigger was reset first.
            for (var i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
            {
                var script = Scripting.Scripting.OnEvents[i];

                string accessLevel;
                // Same filter as the before-events. eatData may now be EatText.
                if (!Strings.Compare(scriptTrigger, script.FullPath, true) && script.TriggerParams != null &&
                    Strings.Compare(script.TriggerParams[1], "NOTICE", true) && Grouping.CheckGroup(script) &&
                    UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], usermask, out accessLevel) &&
                    (!script.NotHalted || eatData == EatData.EatNone) && (!script.NotMe || !Strings.Compare(user.Nick, server.Nick, true))
                    && (!script.Me || Strings.Compare(user.Nick, server.Nick, true)) &&
                    (!script.OnlyOps || (channel.Users.ContainsKey(server.Nick) && channel.Users[server.Nick].IsOp)))
                {
                    // The match text is re-evaluated per script against the resolved window.
                    var matchkey = Scripting.Scripting.EvalParameter(script.TriggerParams[2], script.FullPath, channel, user, server, window, matchtext,
                        rawMessage, rawBytes);
                    var regex = script.Regex
                        ? new Utils.RegexExt.MetaRegexExt(matchkey)
                        : new Utils.RegexExt.MetaRegexExt(matchkey, true);
                    // Only regex scripts publish their pattern to the shared static slot.
                    if (script.Regex)
                        Classes.RegularExp.MetaRegexExt = regex;
                    // Invalid patterns or no match skip the script.
                    if (regex.ValidRegex && (regex.Matches(matchtext).Count > 0))
                    {
                        var scriptwins = Scripting.Scripting.EvalParameter(script.TriggerParams[3], script.FullPath, channel, user, server, window, matchtext, rawMessage,
                            rawBytes);
                        string windowMatch;
                        // The window list must include the channel name.
                        if (Tokens.IsWindowTok(WindowType.Channel, channel.Name, scriptwins, out windowMatch))
                        {
                            scriptTrigger = script.FullPath;
                            // Case-insensitive event data. $halted shows whether a plugin or
                            // before-event halted the notice.
                            var dataVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                            {
                                { "$halted", eatData != EatData.EatNone ? "$true" : "$false" },
                                { "$stripped", stripped.ToString() },
                                { "$ulevel", accessLevel },
                                { "$clevel", script.TriggerParams[0].TrimStart('+') },
                                { "$matchkey", matchkey },
                                { "$msgtags", messageTags}
                            };

                            if (serverStamp)
                                dataVars.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());

                            long eventId;
                            // Increments the shared counter. Once it reaches MaxValue-1, every
                            // later event gets id 0 and the counter stops advancing.
                            if (Scripting.Scripting.EventId != long.MaxValue - 1)
                            {
                                eventId = Scripting.Scripting.EventId + 1;
                                Scripting.Scripting.EventId = eventId;
                            }
                            else
                            {
                                eventId = 0;
                            }

                            // Fresh, empty variable tables and lists are passed per script. Only
                            // dataVars holds values from this notice.
                            Scripting.Scripting.OnEvent(new Script(script), "NOTICE", eventId, string.Empty, user, channel, server, channel.Name + "¦" + server.Name,
                                matchtext.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                                rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), matchtext.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), matchtext.Split(' '), dataVars,
                                new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                new List<string>(), new List<Scripting.Scripting.Calias>(), new List<ModeParser.ModesStruct>(),
                                null, null, false, true, string.Empty, false, string.Empty);
                        }
                    }
                }
            }
        }
    }
}
