/*
 * Processes one incoming channel text message from start to finish. If the message is not fake,
 * the v2 plugin host sees it first and then the v1 host. The message is dropped when a plugin eats
 * all of it or when the sender is on the channel ignore list. Next, matching "on before" TEXT
 * scripts run and can halt the default display. If nothing halted it, the message is written to
 * the channel window, with tip, sound, ZNC playback handling and optional text-event formatting.
 * Last, matching "on" TEXT scripts run. eatData carries state through every stage, and matchtext
 * is the copy used for both matching and display.
 */
using System;
using System.Collections.Generic;
using ZensaLix.GUI;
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
    /// Stateless holder for the channel-message handler. All state it touches lives in the channel,
    /// the window and static scripting and options classes.
    /// </summary>
    internal static class OnChannelMessage
    {
        /// <summary>
        /// fake skips both plugin hosts. echoMessage skips the ignore check, the tip and the sound,
        /// but still displays the message and fires scripts.
        /// </summary>
        internal static void IRCCore_OnChannelMessage(Server server, Channel channel, User user, string message, string rawMessage, string rawBytes, bool fake, DateTime localTime, DateTime serverTime,
            bool serverStamp, string messageTags, bool echoMessage)
        {
            // Each plugin host receives the current eatData and returns the new value, so whatever
            // the v2 host decides is the input for the v1 host.
            var eatData = EatData.EatNone;
            // A nick missing from the channel's user list gets a fresh ChannelUser, so the v2
            // wrapper and text-event variables always have an object to read.
            var channelUser = channel.Users.ContainsKey(user.Nick) ? channel.Users[user.Nick] : new ChannelUser(user, channel);

            // Fake messages never reach plugins, so eatData stays EatNone for them unless a
            // before-event script halts them.
            if (!fake)
            {
                // Plugins.v2

                eatData = PluginHostv2.SendChannelMessage(channel.ChannelWrapperv2, channelUser.ChannelUserWrapperV2, message,
		            rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatData, out message);

                // Plugins.v1

                eatData = PluginHost.SendMessage(server.ServerWrapper, channel.ChannelWrapper,
                    (channel.Users.ContainsKey(user.Nick) ? channel.Users[user.Nick].UserWrapper : null), message, eatData);
            }

            // Only EatAll returns here. EatText still lets scripts run later. A user-ignored
            // sender is dropped only for non-echo messages, so echoes of our own text are never
            // filtered out.
            if (eatData == EatData.EatAll || ((!echoMessage) && (IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Channel, server, channel.Name, message))))
                return;

            // A non-empty prefix later switches display to the notice-style "*nick:prefix#chan*"
            // line instead of a normal user message.
            var prefix = IrcCore.GetChannelPrefix(rawMessage, server); //check for channel prefix
            // Window key format is channel, broken bar, server name, for example "#test¦irc1". The
            // same key is rebuilt for every script call below.
            var window = channel.Name + "¦" + server.Name;
            var usermask = user.Mask;
            // Holds the FullPath of the script that last fired. Entries from that same file are
            // skipped until a different file fires, so one file fires at most once in a row.
            var scriptTrigger = string.Empty;
            // The ANSI conversion happens before stripping and matching, so scripts and display
            // both see the converted text.
            message = Classes.Other.Ansi2Mirc(message);

            /*
             * Methods: OnBeforeEvents first to see if we need to halt the default handler
             */
            var stripped = 0;
            // Control codes are stripped when stripping is on globally or when this sender is
            // ignored for codes only.
            var unicodestrip = Messages.StripControlCodes || IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Codes, server, channel.Name, message);
            // stripped stays 0 when no stripping is done. Its value is passed to scripts as
            // $stripped.
            var matchtext = unicodestrip ? Strings.StripAll(message, out stripped) : message;

            // OnBeforeEvent
            if (Scripting.Scripting.Events)
            {
                // Indexed loop over the before-event list. Every entry is tested even after one
                // halts, because later scripts can still observe $halted.
                for (var i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++)
                {
                    var script = Scripting.Scripting.OnBeforeEvents[i];
                    string accessLevel;
                    // TriggerParams holds [0] the access level, [1] the event name, [2] the match
                    // text and [3] the window list. A script qualifies only if its group is
                    // enabled, the sender meets the level, and NotHalted, NotMe, Me and OnlyOps
                    // all hold. OnlyOps requires our own nick to be an op in this channel.
                    if (!Strings.Compare(scriptTrigger, script.FullPath, true) && script.TriggerParams != null &&
                        Strings.Compare(script.TriggerParams[1], "TEXT", true) && Grouping.CheckGroup(script) &&
                        UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], usermask, out accessLevel) &&
                        (!script.NotHalted || eatData == EatData.EatNone) && (!script.NotMe || !Strings.Compare(user.Nick, server.Nick, true))
                    && (!script.Me || Strings.Compare(user.Nick, server.Nick, true)) &&
                        (!script.OnlyOps || (channel.Users.ContainsKey(server.Nick) && channel.Users[server.Nick].IsOp)))
                    {
                        // The match text is evaluated per script with the current message, so it
                        // can contain identifiers that expand against this user and channel.
                        var matchkey = Scripting.Scripting.EvalParameter(script.TriggerParams[2], script.FullPath, channel, user, server, window, matchtext,
                            rawMessage, rawBytes);
                        // The Regex flag picks the constructor. Non-regex scripts use the overload
                        // with true.
                        var regex = script.Regex
                            ? new Utils.RegexExt.MetaRegexExt(matchkey)
                            : new Utils.RegexExt.MetaRegexExt(matchkey, true);
                        // Only regex scripts publish their pattern to the shared static
                        // MetaRegexExt. A non-regex script leaves the previously stored one in
                        // place.
                        if (script.Regex)
                            Classes.RegularExp.MetaRegexExt = regex;
                        // An invalid pattern silently skips the script. At least one match against
                        // matchtext, not the raw message, is required.
                        if (regex.ValidRegex && regex.Matches(matchtext).Count > 0)
                        {
                            var scriptwins = Scripting.Scripting.EvalParameter(script.TriggerParams[3], script.FullPath, channel, user, server, window, matchtext, rawMessage, rawBytes);
                            string windowMatch;
                            // The evaluated window list must include this channel name, otherwise
                            // the script does not fire.
                            if (Tokens.IsWindowTok(WindowType.Channel, channel.Name, scriptwins, out windowMatch))
                            {
                                scriptTrigger = script.FullPath;
                                // Case-insensitive table of event data. $halted reflects eatData
                                // before this script runs, and $clevel drops the leading '+' from
                                // the level.
                                var dataVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                                {
                                    { "$halted", eatData != EatData.EatNone ? "$true" : "$false" },
                                    { "$stripped", stripped.ToString() },
                                    { "$ulevel", accessLevel },
                                    { "$clevel", script.TriggerParams[0].TrimStart('+') },
                                    { "$matchkey", matchkey },
                                    { "$msgtags", messageTags}
                                };

                                // $msgstamp exists only when the server supplied a timestamp. It
                                // is that time as whole Unix seconds.
                                if (serverStamp)
                                    dataVars.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());

                                // Word arrays are passed both with empty entries removed and as
                                // plain single-space splits, so double spaces give empty tokens
                                // only in the second form.
                                var result = Scripting.Scripting.OnBeforeEvent(new Script(script), "TEXT", user, channel, server, channel.Name + "¦" + server.Name,
                                    matchtext.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                                    rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), matchtext.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), matchtext.Split(' '), dataVars,
                                    new List<ModeParser.ModesStruct>(), eatData != EatData.EatNone);
                                // The first script that halts turns EatNone into EatText. After
                                // that, NotHalted scripts are skipped and later scripts see
                                // $halted as $true.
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
            var win = WindowControl.GetFormWindow(window);

            // The message is displayed only when neither a plugin nor a before-event halted it.
            if (eatData == EatData.EatNone)
            {
                // Echoed copies of our own messages get no tip and no sound.
                if (!echoMessage)
                {
                    // The tip is shown when TipsOptions.CheckIgnore returns true for this channel.
                    if (TipsOptions.CheckIgnore(TipsItem.ChannelMessage, channel.Name))
                    {
                        // The tip body uses message, not matchtext, so it is not affected by
                        // control-code stripping.
                        Options.Options.MainForm.ShowTip(TipsOptions.TipTimes, Language.ChannelMessage + Environment.NewLine + server.Network, string.Format(Language._0On1Says2, user.Nick, channel.Name, message), window, TipsItem.ChannelMessage, usermask, server);
                    }

                    // The channel message sound is played with the channel name and window key.
                    Highlights.PlayEventSound(SoundEvent.ChanMsg, channel.Name, window);
                }

                // Starts as a plain user message. ZNC and playback handling below OR in
                // MsgNoHighlight.
                var msgType = MessageType.MsgUser;

                // Global
                if (win != null)
                {
                    // Focus tracking
                    win.Idle = DateTime.UtcNow;

                    // ZNC specific
                    if (Strings.Compare(user.Nick, "***", false))
                    {
                        // toggle playback of history
                        win.ZncPlayback = !win.ZncPlayback;
                    }
                    else if (Strings.Compare(user.Nick, "*buffextras", true))
                    {
                        // no highlight on znc history joins
                        msgType |= MessageType.MsgNoHighlight;
                    }

                    // During playback, FormatZncMessage rewrites matchtext and extracts a time.
                    // localTime is replaced only when there is no server timestamp, because a
                    // server time is the more exact source.
                    if (win.ZncPlayback)
                    {
                        var time = localTime;
                        msgType |= MessageType.MsgNoHighlight;
                        IrcClient.FormatZncMessage(matchtext, time, out matchtext, out time);
                        if (!serverStamp)
                            localTime = time;
                    }
                }

                // If notification, send to specific window
                if (!string.IsNullOrEmpty(prefix))
                {
                    // send notice to specific window
                    Messages.Insert(channel.Users.ContainsKey(user.Nick) ? channel.Users[user.Nick].ChannelNick : user.Nick, string.Empty,
                        "*" + (channel.Users.ContainsKey(user.Nick) ? channel.Users[user.Nick].ChannelNick : user.Nick) +
                        ":" + prefix + channel.Name + "*", matchtext, window, MessageType.MsgNotice, -1, localTime);
                }
                else
                {
                    // Text events
                    var textEvent = false;
                    // Stays empty unless a TextChan text event applies. An empty result later
                    // falls back to matchtext.
                    var textformat = string.Empty;
                    // TextChan formatting applies only when text events are on and that event is
                    // defined.
                    if (TextEvents.UseTextEvents && TextEvents.Events.ContainsKey("TextChan"))
                    {
                        // convert 'string' into a format newline can handle
                        textformat = TextEvents.Events["TextChan"].Text.Replace('¦'.ToString(), " ¦ ");
                        // Format variables come from the channel user and user, plus the text, our
                        // nick, the channel, the target window name and the formatted timestamp.
                        var info = new TextEvents.FormatVariables(channelUser, user);
                        info.Text = matchtext;
                        info.Me = server.Nick;
                        info.Chan = channel.Name;
                        info.Target = win != null ? win.WindowName : channel.Name;
                        // Timestamp is built from localTime, so a ZNC playback time is already
                        // applied here.
                        info.Timestamp = Date.FormatTime(Messages.UseTimestamp, Messages.TimeFormat, localTime);

                        // With Evaluate set, the format is run through the identifier engine.
                        // textEvent is true only if that run had no script error.
                        if (TextEvents.Events["TextChan"].Evaluate)
                        {
                            // Throwaway script context with no source. IgnoreError keeps a bad
                            // format from raising script errors, and the format variables are
                            // exposed as user variables.
                            var script = new Script(new CoreScript(string.Empty))
                            {
                                User = user,
                                Channel = channel,
                                Server = server,
                                Window = window,
                                Message = matchtext.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                                RawMessage = rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                                Messagex = matchtext.Split(' '),
                                ParmMessagex = matchtext.Split(' '),
                                RawMessagex = rawMessage.Split(' '),
                                RawBytes = rawBytes.Split(' '),
                                IgnoreError = true,
                                EventCode = "TEXT",
                                UserVariables = info.GetVariables(),
                            };

                            // Identifiers are parsed first. The parsed list then drives
                            // ExecuteIdentifiersWrapper, and its result replaces textformat.
                            var hasList = MetaIdentifiers.ParseIdentifiers(textformat, false, false, null, 1, false);
                            textformat = Scripting.Scripting.ExecuteIdentifiersWrapper(script, 1, hasList);
                            textEvent = !script.Error;
                        }
                        else
                        {
                            // Plain substitution path. It always counts as a successful text
                            // event.
                            textEvent = true;
                            textformat = info.GetFormattedText(textformat);
                        }
                    }

                    if (textEvent)
                    {
                        var customlabel = string.Empty;
                        var customcolor = string.Empty;
                        // Exactly three " ¦ " parts give label, colour and text. For example, "<n>
                        // ¦ 4 ¦ hi" yields label "<n>", colour "4" and text "hi". Any other count
                        // keeps the whole string as text.
                        var mArray = textformat.Split(new[] { " ¦ " }, StringSplitOptions.None);
                        if (mArray.Length == 3)
                        {
                            customlabel = mArray[0];
                            customcolor = mArray[1];
                            textformat = mArray[2];
                        }

                        // The formatted path passes serverTime, while the fallback below passes
                        // localTime.
                        Messages.Insert(user.Nick, customlabel, customcolor, string.IsNullOrEmpty(textformat) ? matchtext : textformat, window,
                            msgType, -1, serverTime, EventName.Normal, false);
                    }
                    else
                    {
                        // left out EventName here intentionally, in case this is a znc thing
                        Messages.Insert(user.Nick, string.Empty, string.Empty, matchtext, window, msgType,
                            -1, localTime);
                    }
                }
            }

            // After-events are skipped entirely when scripting events are off. They still run when
            // a before-event set EatText.
            if (!Scripting.Scripting.Events) return;

            /*
             * Now do the OnEvents
             */
            scriptTrigger = string.Empty;
            // Reset so that the file fired during the before-events does not block its own
            // on-event entries.
            for (var i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
            {
                var script = Scripting.Scripting.OnEvents[i];

                string accessLevel;
                // Same filter as the before-events. eatData may now be EatText, which skips
                // NotHalted scripts.
                if (!Strings.Compare(scriptTrigger, script.FullPath, true) && script.TriggerParams != null &&
                    Strings.Compare(script.TriggerParams[1], "TEXT", true) && Grouping.CheckGroup(script) &&
                    UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], usermask, out accessLevel) &&
                    (!script.NotHalted || eatData == EatData.EatNone) && (!script.NotMe || !Strings.Compare(user.Nick, server.Nick, true))
                    && (!script.Me || Strings.Compare(user.Nick, server.Nick, true)) &&
                    (!script.OnlyOps || (channel.Users.ContainsKey(server.Nick) && channel.Users[server.Nick].IsOp)))
                {
                    var matchkey = Scripting.Scripting.EvalParameter(script.TriggerParams[2], script.FullPath, channel, user, server, window, matchtext,
                        rawMessage, rawBytes);
                    var regex = script.Regex
                        ? new Utils.RegexExt.MetaRegexExt(matchkey)
                        : new Utils.RegexExt.MetaRegexExt(matchkey, true);
                    if (script.Regex)
                        Classes.RegularExp.MetaRegexExt = regex;
                    if (regex.ValidRegex && regex.Matches(matchtext).Count > 0)
                    {
                        var scriptwins = Scripting.Scripting.EvalParameter(script.TriggerParams[3], script.FullPath, channel, user, server, window, matchtext, rawMessage,
                            rawBytes);
                        string windowMatch;
                        if (Tokens.IsWindowTok(WindowType.Channel, channel.Name, scriptwins, out windowMatch))
                        {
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

                            if (serverStamp)
                                dataVars.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());

                            long eventId;
                            // Increments the shared event counter. Example: 5 becomes 6, which is
                            // stored and used. Once the counter reaches MaxValue-1 it stops
                            // advancing and every later event gets id 0.
                            if (Scripting.Scripting.EventId != long.MaxValue - 1)
                            {
                                eventId = Scripting.Scripting.EventId + 1;
                                Scripting.Scripting.EventId = eventId;
                            }
                            else
                            {
                                eventId = 0;
                            }

                            // Each on-event gets fresh, empty variable tables and lists. Only
                            // dataVars carries values from this message.
                            Scripting.Scripting.OnEvent(new Script(script), "TEXT", eventId, string.Empty, user, channel, server, channel.Name + "¦" + server.Name,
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
