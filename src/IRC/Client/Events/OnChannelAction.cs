/*
 * Handles an ACTION message received in a channel. Plugins and before-event scripts may halt it;
 * when it is not halted it is shown in the channel window, and after-event scripts run last.
 * Plugins are skipped for fake messages; the newer plugin host goes first and its result is passed
 * into the older one. A full plugin halt or a channel ignore drops the action entirely, while a
 * before-script halt only hides it. The text is converted from ANSI to mIRC codes and optionally
 * stripped of control codes before scripts and display use it.
 */
using System;
using System.Collections.Generic;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Core.IRCv3;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Plugins;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnChannelAction
    {
        /// <summary>
        /// fake marks a message that bypasses plugins; localTime is replaced by the playback time
        /// only when no server stamp exists.
        /// </summary>
        internal static void IRCCore_OnChannelAction(Core.Server server, Channel channel, User user, string message, string rawMessage, string rawBytes, bool fake, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {
            var halted = EatData.EatNone;
            if (fake == false)
            {
                // When the sender is not in the channel's user list, a temporary ChannelUser is
                // wrapped for the plugin.
                halted = PluginControl.PluginHostv2.SendChannelActionMessage(channel.ChannelWrapperv2, (channel.Users.ContainsKey(user.Nick) ? channel.Users[user.Nick] : new ChannelUser(user, channel)).ChannelUserWrapperV2, message, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted);
                // The older host gets a null user wrapper for senders missing from the list and
                // receives the newer host's verdict as its starting value.
                halted = PluginControl.PluginHost.SendMessage(server.ServerWrapper, channel.ChannelWrapper, (channel.Users.ContainsKey(user.Nick) ? channel.Users[user.Nick].UserWrapper : null), message, halted);
            }

            // Returning here skips display and both script phases; the ignore test sees the text
            // before ANSI conversion.
            if (halted == EatData.EatAll || IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Channel, server, channel.Name, message))
            {
                return;
            }

            // A non-empty prefix, taken from the raw line, switches display to the notice-style
            // branch below.
            string chanprefix = IrcCore.GetChannelPrefix(rawMessage, server);
            string chanName = channel.Name + "¦" + server.Name;
            string lastEvent = string.Empty;
            string uMask = user.Mask;

            message = Other.Ansi2Mirc(message);

            var stripped = 0;
            // Stripping happens when the global option is set or the sender is ignored for codes;
            // stripped receives StripAll's out value, which becomes $stripped, and stays 0
            // otherwise.
            string strippedmessage = Messages.StripControlCodes || IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Codes, server, channel.Name, message) ? Strings.StripAll(message, out stripped) : message;

            if (Scripting.Scripting.Events)
            {
                for (int i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++)
                {
                    CoreScript script = Scripting.Scripting.OnBeforeEvents[i];
                    // After a script from a file fires, further entries with that FullPath are
                    // skipped until another file's script fires.
                    if (Strings.Compare(lastEvent, script.FullPath, true)) continue;
                    // Index 0 of TriggerParams is the access level, 1 the event name, 2 the match
                    // text and 3 the window pattern.
                    if (script.TriggerParams == null) continue;
                    if (!Strings.Compare(script.TriggerParams[1], "ACTION", true)) continue;
                    if (!Grouping.CheckGroup(script)) continue;
                    if (!UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], uMask, out string accessLevel)) continue;
                    // NotHalted scripts are skipped once a plugin or an earlier before-script has
                    // halted the message.
                    if (script.NotHalted && halted != EatData.EatNone) continue;
                    if (script.NotMe && Strings.Compare(user.Nick, server.Nick, true)) continue;
                    if (script.Me && !Strings.Compare(user.Nick, server.Nick, true)) continue;
                    if (script.OnlyOps && !(channel.Users.ContainsKey(server.Nick) && channel.Users[server.Nick].IsOp)) continue;

                    string match = Scripting.Scripting.EvalParameter(script.TriggerParams[2], script.FullPath, channel, user, server, chanName, strippedmessage, rawMessage, rawBytes);
                    // Scripts flagged Regex also store their matcher in RegularExp.MetaRegexExt,
                    // where later regex lookups can reach it; other scripts build it with the true
                    // argument and leave that shared value alone.
                    MetaRegexExt regex = script.Regex ? new MetaRegexExt(match) : new MetaRegexExt(match, true);
                    if (script.Regex) { RegularExp.MetaRegexExt = regex; }
                    if (!regex.ValidRegex) continue;
                    // Matching runs on the stripped text, so control codes do not break a match
                    // when stripping is on.
                    if (regex.Matches(strippedmessage).Count == 0) continue;

                    string pattern = Scripting.Scripting.EvalParameter(script.TriggerParams[3], script.FullPath, channel, user, server, chanName, strippedmessage, rawMessage, rawBytes);
                    if (!Tokens.IsWindowTok(WindowType.Channel, channel.Name, pattern, out string _)) continue;

                    lastEvent = script.FullPath;
                    // $halted tells the script whether plugins or earlier scripts already halted
                    // the message.
                    var eventArgs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        { "$halted", halted != EatData.EatNone ? "$true" : "$false" },
                        { "$stripped", stripped.ToString() },
                        { "$ulevel", accessLevel },
                        { "$matchkey", match },
                        { "$msgtags", messageTags }
                    };
                    if (serverStamp)
                    {
                        eventArgs.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                    }
                    bool retValue = Scripting.Scripting.OnBeforeEvent(new Script(script), "ACTION", user, channel, server, channel.Name + "¦" + server.Name, strippedmessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), strippedmessage.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), strippedmessage.Split(' '), eventArgs, new List<ModeParser.ModesStruct>(), halted != EatData.EatNone);
                    // A before-script halt becomes EatText: the line is not shown, but after-event
                    // scripts still run.
                    if (halted == EatData.EatNone && retValue)
                    {
                        halted = EatData.EatText;
                    }
                }
            }

            GUI.FormWindow win = WindowControl.GetFormWindow(chanName);
            if (halted == EatData.EatNone)
            {
                // The tip is shown when TipsOptions.CheckIgnore returns true for channel messages
                // in this channel, and it uses the converted but unstripped text.
                if (Options.TipsOptions.CheckIgnore(TipsItem.ChannelMessage, channel.Name))
                {
                    Options.Options.MainForm.ShowTip(Options.TipsOptions.TipTimes, Language.ChannelAction + Environment.NewLine + server.Network, string.Format(Language._0On12, user.Nick, channel.Name, message), chanName, TipsItem.ChannelMessage, uMask, server);
                }

                Highlights.PlayEventSound(SoundEvent.ChanMsg, channel.Name, chanName);

                MessageType messageType = MessageType.MsgEmote;
                if (win != null)
                {
                    // Receiving an action resets the window's idle time.
                    win.Idle = DateTime.UtcNow;
                    // ZNC PlayBack
                    if (Strings.Compare(user.Nick, "***", false))
                    {
                        // A line from the nick *** flips the window's playback state, so one such
                        // line opens a playback block and the next closes it.
                        win.ZncPlayback = !win.ZncPlayback;
                    }
                    else if (Strings.Compare(user.Nick, "*buffextras", true))
                    {
                        // Lines relayed by *buffextras are shown without highlighting.
                        messageType |= MessageType.MsgNoHighlight;
                    }
                    if (win.ZncPlayback)
                    {
                        DateTime tmpTime = localTime;
                        messageType |= MessageType.MsgNoHighlight;
                        // During playback, FormatZncMessage rewrites the text and extracts a time;
                        // that time replaces localTime only when no server stamp was given.
                        IrcClient.FormatZncMessage(strippedmessage, tmpTime, out strippedmessage, out tmpTime);
                        if (!serverStamp) { localTime = tmpTime; }
                    }
                }

                if (!string.IsNullOrEmpty(chanprefix))
                {
                    // Prefixed messages show as a notice with a leading marker: nick bob, prefix @
                    // and channel #x give * bob:@#x. The no-highlight flags set above are not used
                    // here.
                    Messages.Insert(channel.Users.ContainsKey(user.Nick) ? channel.Users[user.Nick].ChannelNick : user.Nick, string.Empty, "* " + (channel.Users.ContainsKey(user.Nick) ? channel.Users[user.Nick].ChannelNick : user.Nick) + ":" + chanprefix + channel.Name, strippedmessage, chanName, MessageType.MsgNotice, -1, localTime);
                }
                else
                {
                    // Plain actions go in as emotes, carrying any no-highlight flags set above.
                    Messages.Insert(user.Nick, string.Empty, string.Empty, strippedmessage, chanName, messageType, -1, localTime);
                }
            }

            if (Scripting.Scripting.Events)
            {
                // lastEvent is reset so the after phase filters by file apart from the before
                // phase.
                lastEvent = string.Empty;

                for (int i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
                {
                    CoreScript script = Scripting.Scripting.OnEvents[i];
                    if (Strings.Compare(lastEvent, script.FullPath, true)) continue;
                    if (script.TriggerParams == null) continue;
                    if (!Strings.Compare(script.TriggerParams[1], "ACTION", true)) continue;
                    if (!Grouping.CheckGroup(script)) continue;
                    if (!UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], uMask, out string accessLevel)) continue;
                    // After-event scripts still run for an EatText halt, and NotHalted ones are
                    // then skipped.
                    if (script.NotHalted && halted != EatData.EatNone) continue;
                    if (script.NotMe && Strings.Compare(user.Nick, server.Nick, true)) continue;
                    if (script.Me && !Strings.Compare(user.Nick, server.Nick, true)) continue;
                    if (script.OnlyOps && !(channel.Users.ContainsKey(server.Nick) && channel.Users[server.Nick].IsOp)) continue;

                    string match = Scripting.Scripting.EvalParameter(script.TriggerParams[2], script.FullPath, channel, user, server, chanName, strippedmessage, rawMessage, rawBytes);
                    MetaRegexExt regex = script.Regex ? new MetaRegexExt(match) : new MetaRegexExt(match, true);
                    if (script.Regex) { RegularExp.MetaRegexExt = regex; }
                    if (!regex.ValidRegex) continue;
                    if (regex.Matches(strippedmessage).Count == 0) continue;

                    string pattern = Scripting.Scripting.EvalParameter(script.TriggerParams[3], script.FullPath, channel, user, server, chanName, strippedmessage, rawMessage, rawBytes);
                    if (!Tokens.IsWindowTok(WindowType.Channel, channel.Name, pattern, out string _)) continue;
                    lastEvent = script.FullPath;
                    var eventArgs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        { "$halted", halted != EatData.EatNone ? "$true" : "$false" },
                        { "$stripped", stripped.ToString() },
                        { "$ulevel", accessLevel },
                        { "$clevel", script.TriggerParams[0].TrimStart('+') },
                        { "$matchkey", match },
                        { "$msgtags", messageTags }
                    };
                    if (serverStamp)
                    {
                        eventArgs.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                    }

                    long eventId;
                    // Each fired script takes the next value of the shared Scripting.EventId; at
                    // long.MaxValue - 1 the counter stops and later scripts get id 0.
                    if (Scripting.Scripting.EventId != long.MaxValue - 1)
                    {
                        eventId = ++Scripting.Scripting.EventId;
                    }
                    else
                    {
                        eventId = 0;
                    }

                    // The arguments match the before phase, with an empty mode list because an
                    // action carries no modes, and new variable containers for each call.
                    Scripting.Scripting.OnEvent(new Script(script), "ACTION", eventId, string.Empty, user, channel, server, channel.Name + "¦" + server.Name, strippedmessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), strippedmessage.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), strippedmessage.Split(' '), eventArgs, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Scripting.Calias>(), new List<ModeParser.ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
                }
            }
        }
    }
}
