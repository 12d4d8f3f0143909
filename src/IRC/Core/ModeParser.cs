/*
 * Applies a channel MODE message to the cached channel state and then raises the matching events.
 * Parse first lets plugins veto the whole message. It then walks the mode letters of param[3] from
 * left to right, with an index into param handing out their arguments. Along the way it updates
 * user prefixes, the ban, except, invite and quiet lists, and plain channel flags, and it collects
 * one ModesStruct for each prefix or list change. The collected list and an eat flag then go
 * through two passes of raw, whole-mode and per-event handlers, where each handler's result feeds
 * the next one. Only the first pass reaches the plugin calls for except, invite and quiet changes.
 */
using System;
using System.Collections.Generic;
using ZensaLix.IRC.Client.Events;
using ZensaLix.IRC.Core.Channel;
using static ZensaLix.Plugins.PluginControl;
using ChannelUserWrapper = ZensaLix.Plugins.InterfacesV2.ChannelUserWrapper;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using System.Linq;
using ZensaLix.IRC.Core.IRCv3;

namespace ZensaLix.IRC.Core
{
    internal static class ModeParser
    {
        /// <summary>
        /// One pending event. Type is 0 for the first recorded change in the message, 1 when the
        /// look-ahead finds a later letter of the group it checks, and 2 when it finds none.
        /// ChannelUser is filled only for prefix events and ChannelMask only for list events, and
        /// the other field stays at its default.
        /// </summary>
        internal struct ModesStruct
        {
            internal int Type;
            internal string EventName;
            internal ChannelUser ChannelUser;
            internal ChannelMask ChannelMask;
        }

        /// <summary>
        /// param[3] holds the mode string and param[4] onward hold its arguments, while a param[0]
        /// without '!' marks the sender as a server. All state changes are made during the letter
        /// loop, before any event handler runs, so handlers see the updated channel.
        /// </summary>
        internal static void Parse(Server server, Channel.Channel channel, User user, string from, string message,
            string rawMessage, string rawBytes, string[] param, DateTime localTime, DateTime serverTime,
            bool serverStamp, string messageTags)
        {

            var eatData = EatData.EatNone;

            //Call plugins before we parse
            eatData = PluginHost.SendMode(server.ServerWrapper, channel.ChannelWrapper, server.FindUser(user.Nick).UserWrapper, message, eatData);
            // An EatAll result returns before the channel is touched or any event fires. Any other
            // result that is not EatNone still parses the modes, but the events are then flagged
            // as eaten.
            if (eatData == EatData.EatAll)
                return;

            var fromUser = from;

            // New list entries record their setter as the full user mask when both ident and host
            // are known, and as the raw from string otherwise.
            if (!String.IsNullOrEmpty(user.Ident) && !String.IsNullOrEmpty(user.Host))
                fromUser = user.Mask;

            // From here on the eat state is carried as a bool, which is true for every plugin
            // result except EatNone.
            var eatdata = (eatData == EatData.EatNone ? false : true);
            var eventList = new List<ModesStruct>();

            // Set by plain channel flags, by 'l' and 'k', and by 'q' when the server has no quiet
            // list. When it stays false, the whole-mode OnMode and OnServerMode calls are skipped
            // and only the raw and per-event handlers run.
            var callAllEvent = false;
            // With no mode string the loop sees only a single '+' character.
            var modes = param.Length > 3 ? param[3].ToCharArray() : new[] {'+'};
            // A mode string that does not start with a sign is treated as a removal until a '+'
            // appears.
            var plus = modes[0] == '+';

            // idx points at the last argument consumed, and every letter that takes an argument
            // increments it first, so the first argument read is param[4]. Example: for "+ov alice
            // bob", 'o' reads param[4] alice and 'v' reads param[5] bob.
            var idx = 3;
            // first stays true until the first prefix or list change is recorded, and that change
            // gets Type 0.
            var first = true;
            for (var i = 0; i < modes.Length; i++)
            {
                //channel prefix
                if (server.UserPrefixChars.Contains(modes[i].ToString()))
                {
                    // A prefix letter always consumes an argument, even when that nick is not in
                    // channel.Users and the letter is skipped, so the letters after it still line
                    // up with their arguments.
                    idx++;
                    if ((idx >= param.Length) || (!channel.Users.ContainsKey(param[idx])))
                        continue;
                    var chanuser = channel.Users[param[idx]];
                    // The displayed nick is kept from before the toggle so that OnPrefixChanged
                    // can report its old form.
                    var oldnick = chanuser.ChannelNick;
                    chanuser.ToggleFlag(modes[i].ToString(), plus);

                    var outOfSequence = true;
                    // Looks ahead for any later prefix letter or 'b'. Example: in "+oov a b c" the
                    // first 'o' gets Type 0, the second 'o' gets 1 because 'v' follows it, and 'v'
                    // gets 2 because nothing follows it.
                    for (var j = (i + 1); j < param[3].Length; j++)
                    {
                        if (server.UserPrefixChars.Contains(modes[j].ToString()) || modes[j] == 'b')
                        {
                            outOfSequence = false;
                            break;
                        }
                    }
                    var seq = first ? 0 : outOfSequence ? 2 : 1;
                    first = false;

                    switch (modes[i])
                    {
                        case 'v':
                            chanuser.HasVoice = plus;
                            eventList.Add(new ModesStruct { Type = seq, ChannelUser = chanuser, EventName = plus ? "VOICE" : "DEVOICE" });
                            break;
                        case 'h':
                            chanuser.IsHalfOperator = plus;
                            eventList.Add(new ModesStruct { Type = seq, ChannelUser = chanuser, EventName = plus ? "HELP" : "DEHELP" });
                            break;
                        case 'o':
                            chanuser.IsOperator = plus;
                            eventList.Add(new ModesStruct { Type = seq, ChannelUser = chanuser, EventName = plus ? "OP" : "DEOP" });
                            break;
                        case 'a':
                            chanuser.IsPOperator = plus;
                            eventList.Add(new ModesStruct { Type = seq, ChannelUser = chanuser, EventName = plus ? "ADMIN" : "DEADMIN" });
                            break;
                        case 'q':
                            chanuser.IsOwner = plus;
                            eventList.Add(new ModesStruct { Type = seq, ChannelUser = chanuser, EventName = plus ? "OWNER" : "DEOWNER" });
                            break;
                        // 'y' updates IsCop but adds no event, although first has already been
                        // cleared, so the next recorded change does not get Type 0.
                        case 'y':
                            chanuser.IsCop = plus;
                            break;
                    }

                    // Raised right after the toggle for every applied prefix letter, including 'y'
                    // and letters that have no case in the switch.
                    OnPrefixChanged.IRCCore_OnPrefixChanged(server, channel, chanuser, oldnick);
                }
                else
                {
                    // argUsed marks that the argument-table checks below already took param[idx]
                    // for this letter, so the list cases reuse that argument instead of consuming
                    // another one.
                    var argUsed = false;
                    // Letters in RealChannelModesWithRequiredArgs take an argument whether they
                    // are set or removed, and running out of arguments skips the letter.
                    if (server.RealChannelModesWithRequiredArgs.Contains(modes[i].ToString()))
                    {
                        argUsed = true;
                        idx++;
                        if (idx >= param.Length)
                            continue;
                        channel.ToggleFlagArgs(modes[i].ToString(), param[idx], plus);
                    }

                    if (server.RealChannelModesWithArgs.Contains(modes[i].ToString()))
                    {
                        // Letters in RealChannelModesWithArgs consume an argument only when they
                        // are set.
                        if (plus)
                        {
                            argUsed = true;
                            idx++;
                            if (idx >= param.Length)
                                continue;
                            channel.ToggleFlagArgs(modes[i].ToString(), param[idx], true);
                        }
                        else
                        {
                            //If the mode is removed we do not get an argument in server responses but we can set it to empty string for +k & +l at least
                            channel.ToggleFlagArgs(modes[i].ToString(), String.Empty, false);
                        }
                    }

                    // This switch runs after the table checks, so a letter handled there can also
                    // update a named property or a list below.
                    switch (modes[i])
                    {
                        // The signs only change how the following letters apply. Example: "+o-v"
                        // sets 'o' and removes 'v'.
                        case '+':
                            plus = true;
                            break;
                        case '-':
                            plus = false;
                            break;
                        case 'b':
                            // If a table check already consumed the argument, that same argument
                            // is reused as the ban mask. Otherwise the next one is taken, and the
                            // letter is skipped when none is left.
                            if (!argUsed)
                                idx++;
                            if (idx >= param.Length)
                                continue;
                            if (plus)
                            {
                                // A new entry is stamped with the local clock as Unix time and
                                // with fromUser as its setter, not with data from the server.
                                var cMask = new ChannelMask(param[idx], (long)Date.DateToUnixTime(DateTime.Now), fromUser);
                                channel.BanList.Add(cMask);

                                var outOfSequen = true;
                                for (var x = (i + 1); x < param[3].Length; x++)
                                {
                                    if (server.UserPrefixChars.Contains(modes[x].ToString()) || modes[x] == 'b')
                                    {
                                        outOfSequen = false;
                                        break;
                                    }
                                }
                                var seqe = first ? 0 : outOfSequen ? 2 : 1;
                                first = false;

                                eventList.Add(new ModesStruct { Type = seqe, EventName = "BAN", ChannelMask = cMask });
                            }
                            else
                            {
                                var removed = false;

                                var outOfSequen = true;
                                for (var x = (i + 1); x < param[3].Length; x++)
                                {
                                    if (server.UserPrefixChars.Contains(modes[x].ToString()) || modes[x] == 'b')
                                    {
                                        outOfSequen = false;
                                        break;
                                    }
                                }
                                var seq = first ? 0 : outOfSequen ? 2 : 1;
                                first = false;

                                // Only the first cached entry whose mask matches according to
                                // Strings.Compare is removed, and the event carries that entry's
                                // stored setter and time.
                                for (var bans = 0; bans < channel.BanList.Count; bans++)
                                {
                                    if (Strings.Compare(channel.BanList[bans].Mask, param[idx]))
                                    {
                                        removed = true;
                                        eventList.Add(new ModesStruct { Type = seq, EventName = "UNBAN", ChannelMask = channel.BanList[bans] });
                                        channel.BanList.RemoveAt(bans);
                                        break;
                                    }
                                }
                                // A mask that is not in the cached list still raises UNBAN, with a
                                // fresh entry holding the current time and fromUser.
                                if (!removed)
                                    eventList.Add(new ModesStruct { Type = seq, EventName = "UNBAN", ChannelMask = new ChannelMask(param[idx], (long)Date.DateToUnixTime(DateTime.Now), fromUser) });
                            }
                            break;
                        case 'e': //Ban exempt list
                            {
                                if (!argUsed)
                                    idx++;
                                if (idx >= param.Length)
                                    continue;
                                if (plus)
                                {
                                    var cMask = new ChannelMask(param[idx], (long)Date.DateToUnixTime(DateTime.Now), fromUser);
                                    channel.ExceptList.Add(cMask);

                                    // For excepts the look-ahead counts later prefix letters or
                                    // 'e'.
                                    var outOfSequence = true;
                                    for (var j = (i + 1); j < param[3].Length; j++)
                                    {
                                        if (server.UserPrefixChars.Contains(modes[j].ToString()) || modes[j] == 'e')
                                        {
                                            outOfSequence = false;
                                            break;
                                        }
                                    }
                                    var seq = first ? 0 : outOfSequence ? 2 : 1;
                                    first = false;

                                    eventList.Add(new ModesStruct { Type = seq, EventName = "EXCEPT", ChannelMask = cMask });
                                }
                                else
                                {
                                    var removed = false;

                                    var outOfSequen = true;
                                    for (var j = (i + 1); j < param[3].Length; j++)
                                    {
                                        if (server.UserPrefixChars.Contains(modes[j].ToString()) || modes[j] == 'e')
                                        {
                                            outOfSequen = false;
                                            break;
                                        }
                                    }
                                    var seqx = first ? 0 : outOfSequen ? 2 : 1;
                                    first = false;

                                    // Only the first matching except entry is removed. A mask that
                                    // is not found is still reported as UNEXCEPT with a fresh
                                    // entry.
                                    for (var exlist = 0; exlist < channel.ExceptList.Count; exlist++)
                                    {
                                        if (Strings.Compare(channel.ExceptList[exlist].Mask, param[idx]))
                                        {
                                            removed = true;
                                            eventList.Add(new ModesStruct { Type = seqx, EventName = "UNEXCEPT", ChannelMask = channel.ExceptList[exlist] });
                                            channel.ExceptList.RemoveAt(exlist);
                                            break;
                                        }
                                    }
                                    if (!removed)
                                        eventList.Add(new ModesStruct { Type = seqx, EventName = "UNEXCEPT", ChannelMask = new ChannelMask(param[idx], (long)Date.DateToUnixTime(DateTime.Now), fromUser) });
                                }
                            }
                            break;
                        case 'I': //Invite list
                            {
                                if (!argUsed) idx++;
                                if (idx >= param.Length)
                                    continue;
                                if (plus)
                                {
                                    var cMask = new ChannelMask(param[idx], (long)Date.DateToUnixTime(DateTime.Now), fromUser);
                                    channel.InviteList.Add(cMask);

                                    var outOfSequence = true;
                                    for (var j = (i + 1); j < param[3].Length; j++)
                                    {
                                        // When an invite mask is added, the look-ahead counts
                                        // later prefix letters or 'I'.
                                        if (server.UserPrefixChars.Contains(modes[j].ToString()) || modes[j] == 'I')
                                        {
                                            outOfSequence = false;
                                            break;
                                        }
                                    }
                                    var seq = first ? 0 : outOfSequence ? 2 : 1;
                                    first = false;

                                    eventList.Add(new ModesStruct { Type = seq, EventName = "INVITE", ChannelMask = cMask });
                                }
                                else
                                {
                                    var removed = false;

                                    var outOfSequen = true;
                                    for (var j = (i + 1); j < param[3].Length; j++)
                                    {
                                        if (server.UserPrefixChars.Contains(modes[j].ToString()) || modes[j] == 'b')
                                        {
                                            outOfSequen = false;
                                            break;
                                        }
                                    }
                                    var seq = first ? 0 : outOfSequen ? 2 : 1;
                                    first = false;

                                    // Only the first matching invite entry is removed. A mask that
                                    // is not found is still reported as UNINVITE with a fresh
                                    // entry.
                                    for (var inlist = 0; inlist < channel.InviteList.Count; inlist++)
                                    {
                                        if (Strings.Compare(channel.InviteList[inlist].Mask, param[idx]))
                                        {
                                            removed = true;
                                            eventList.Add(new ModesStruct { Type = seq, EventName = "UNINVITE", ChannelMask = channel.InviteList[inlist] });
                                            channel.InviteList.RemoveAt(inlist);
                                            break;
                                        }
                                    }
                                    if (!removed)
                                        eventList.Add(new ModesStruct { Type = seq, EventName = "UNINVITE", ChannelMask = new ChannelMask(param[idx], (long)Date.DateToUnixTime(DateTime.Now), fromUser) });
                                }
                            }
                            break;
                        case 'q': //Quiet list
                            // A 'q' letter reaches this branch only when it is not in
                            // server.UserPrefixChars. It is handled as a quiet list only when
                            // server.QuietLength is positive, and otherwise as a plain flag that
                            // triggers the whole-mode events.
                            if (server.QuietLength > 0)
                            {
                                if (!argUsed) idx++;
                                if (idx >= param.Length)
                                    continue;
                                if (plus)
                                {
                                    var cMask = new ChannelMask(param[idx], (long)Date.DateToUnixTime(DateTime.Now), fromUser);
                                    channel.QuietList.Add(cMask);

                                    var outOfSequence = true;
                                    for (var j = (i + 1); j < param[3].Length; j++)
                                    {
                                        if (server.UserPrefixChars.Contains(modes[j].ToString()) || modes[j] == 'q')
                                        {
                                            outOfSequence = false;
                                            break;
                                        }
                                    }
                                    var seq = first ? 0 : outOfSequence ? 2 : 1;
                                    first = false;
                                    eventList.Add(new ModesStruct { Type = seq, EventName = "QUIET", ChannelMask = cMask });
                                }
                                else
                                {
                                    var removed = false;

                                    var outOfSequen = true;
                                    for (var j = (i + 1); j < param[3].Length; j++)
                                    {
                                        if (server.UserPrefixChars.Contains(modes[j].ToString()) || modes[j] == 'b')
                                        {
                                            outOfSequen = false;
                                            break;
                                        }
                                    }
                                    var seq = first ? 0 : outOfSequen ? 2 : 1;
                                    first = false;

                                    // Only the first matching quiet entry is removed. A mask that
                                    // is not found is still reported as UNQUIET with a fresh
                                    // entry.
                                    for (var quiets = 0; quiets < channel.QuietList.Count; quiets++)
                                    {
                                        if (Strings.Compare(channel.QuietList[quiets].Mask, param[idx]))
                                        {
                                            removed = true;
                                            eventList.Add(new ModesStruct { Type = seq, EventName = "UNQUIET", ChannelMask = channel.QuietList[quiets] });
                                            channel.QuietList.RemoveAt(quiets);
                                            break;
                                        }
                                    }
                                    if (!removed)
                                        eventList.Add(new ModesStruct { Type = seq, EventName = "UNQUIET", ChannelMask = new ChannelMask(param[idx], (long)Date.DateToUnixTime(DateTime.Now), fromUser) });
                                }
                            }
                            else
                            {
                                callAllEvent = true;
                                channel.ToggleFlag(modes[i].ToString(), plus);
                            }
                            break;
                        case 'l': // channel limit
                            callAllEvent = true;
                            // The limit argument is consumed only when the mode is set, and
                            // removal sets ChannelLimit to 0. Convert.ToInt32 throws
                            // FormatException on a non-numeric argument and OverflowException on
                            // one outside the int range.
                            if (plus && !argUsed) idx++;
                            if (plus && idx >= param.Length)
                                continue;
                            channel.ChannelLimit = !plus ? 0 : Convert.ToInt32(param[idx]);
                            channel.ToggleFlag(modes[i].ToString(), plus);
                            break;
                        case 'k':
                            callAllEvent = true;
                            // The key consumes an argument on removal too, when no table check
                            // took one, and with no argument left the letter is skipped and the
                            // key is kept. Removal clears ChannelPassword.
                            if (!argUsed) idx++;
                            if (idx >= param.Length)
                                continue;
                            channel.ChannelPassword = !plus ? String.Empty : param[idx];
                            channel.ToggleFlag(modes[i].ToString(), plus);
                            break;
                        // Each simple flag copies the sign into a named channel property and also
                        // into the generic flag set through ToggleFlag.
                        case 'm':
                            callAllEvent = true;
                            channel.IsModerated = plus;
                            channel.ToggleFlag(modes[i].ToString(), plus);
                            break;
                        case 'i':
                            callAllEvent = true;
                            channel.IsInviteOnly = plus;
                            channel.ToggleFlag(modes[i].ToString(), plus);
                            break;
                        case 'p':
                            callAllEvent = true;
                            channel.IsPrivate = plus;
                            channel.ToggleFlag(modes[i].ToString(), plus);
                            break;
                        case 's':
                            callAllEvent = true;
                            channel.IsSecret = plus;
                            channel.ToggleFlag(modes[i].ToString(), plus);
                            break;
                        case 't':
                            callAllEvent = true;
                            channel.OnlyOpsSetTopic = plus;
                            channel.ToggleFlag(modes[i].ToString(), plus);
                            break;
                        case 'n':
                            callAllEvent = true;
                            channel.NoExternalMsgs = plus;
                            channel.ToggleFlag(modes[i].ToString(), plus);
                            break;
                        case 'P':
                            callAllEvent = true;
                            channel.IsSecure = plus;
                            channel.ToggleFlag(modes[i].ToString(), plus);
                            break;
                        default:
                            // Any other letter is recorded only through ToggleFlag, but it still
                            // enables the whole-mode events.
                            callAllEvent = true;
                            channel.ToggleFlag(modes[i].ToString(), plus);
                            break;
                    }
                }
            }

            // A source without '!' is treated as a server rather than as a user mask.
            var isServer = param[0].IndexOf("!", StringComparison.Ordinal) < 0;

            // The first pass runs the raw handler, then the whole-mode handler when callAllEvent
            // is set, then one handler per event. Each handler returns the updated eat flag, which
            // is passed to the next.
            eatdata = OnRawMode.IRCCore_OnRawMode(true, eatdata, server, user, channel, message, rawMessage, rawBytes, localTime, serverTime, serverStamp, eventList, messageTags, isServer);

            if (callAllEvent)
            {
                if (isServer)
                    eatdata = OnServerMode.IRCCore_OnServerMode(true, false, eatdata, server, user, channel, message, rawMessage,
                        rawMessage, localTime, serverTime, serverStamp, messageTags, eventList);
                else
                    eatdata = OnMode.IRCCore_OnMode(true, false, eatdata, server, channel, user, message, rawMessage, rawMessage,
                        localTime, serverTime, serverStamp, eventList, messageTags);
            }

            for (var i = 0; i < eventList.Count; i++)
            {
                var item = eventList[i];
                switch (item.EventName.ToUpperInvariant())
                {
                    case "OP":
                    case "VOICE":
                    case "DEVOICE":
                    case "HELP":
                    case "DEHELP":
                    case "DEOP":
                    case "ADMIN":
                    case "DEADMIN":
                    case "OWNER":
                    case "DEOWNER":
                        // When the source is a server, OP is passed as SERVEROP, and every other
                        // prefix event keeps its own name.
                        eatdata = OnUsermodeEvent.IRCCore_OnUsermodeEvent(true, eatdata, server, channel, user, item.ChannelUser, message,
                            item.Type, (isServer && Strings.Compare(item.EventName, "OP", true)) ? "SERVEROP" : item.EventName.ToUpperInvariant(),
                            rawMessage, rawBytes, localTime, serverTime, serverStamp, eventList, messageTags, isServer);
                        break;
                    case "UNBAN":
                    case "BAN":
                        eatdata = OnBan.IRCCore_OnBanUnban(true, eatdata, server, channel, user, item.ChannelMask, item.Type,
                            item.EventName.ToUpperInvariant(), message, rawMessage, rawBytes, localTime, serverTime, serverStamp,
                            eventList, messageTags, isServer);
                        break;
                    //Special Events New for ADIIRC 3.0 - To allow plugin handling of rare multi channel modes
                    //****************** START **********************
                    case "EXCEPT":
                        // The v2 plugin calls receive whether the event's Type is 0 and whether it
                        // is 2. They turn their return value back into eatdata, where anything
                        // other than EatNone counts as eaten. A server setter is passed by nick,
                        // while a user setter is passed as a wrapper around a newly built
                        // ChannelUser for that user and channel.
                        if (isServer)
                            eatdata = PluginHostv2.CallChannelServerModeListBanExempt(channel.ChannelWrapperv2, user.Nick, item.ChannelMask.Mask, (item.Type == 0), (item.Type == 2), rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatdata ? EatData.EatAll : EatData.EatNone) != (int)EatData.EatNone;
                        else
                            eatdata = PluginHostv2.CallChannelModeListBanExempt(channel.ChannelWrapperv2, new ChannelUserWrapper(new ChannelUser(user, channel)), item.ChannelMask.Mask, (item.Type == 0), (item.Type == 2), rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatdata ? EatData.EatAll : EatData.EatNone) != (int)EatData.EatNone;
                        break;
                    case "UNEXCEPT":
                        if (isServer)
                            eatdata = PluginHostv2.CallChannelServerModeListBanUnExempt(channel.ChannelWrapperv2, user.Nick, item.ChannelMask.Mask, (item.Type == 0), (item.Type == 2), rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatdata ? EatData.EatAll : EatData.EatNone) != (int)EatData.EatNone;
                        else
                            eatdata = PluginHostv2.CallChannelModeListBanUnExempt(channel.ChannelWrapperv2, new ChannelUserWrapper(new ChannelUser(user, channel)), item.ChannelMask.Mask, (item.Type == 0), (item.Type == 2), rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatdata ? EatData.EatAll : EatData.EatNone) != (int)EatData.EatNone;
                        break;
                    case "INVITE":
                        if (isServer)
                            eatdata = PluginHostv2.CallChannelServerModeListInviteExempt(channel.ChannelWrapperv2, user.Nick, item.ChannelMask.Mask, (item.Type == 0), (item.Type == 2), rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatdata ? EatData.EatAll : EatData.EatNone) != (int)EatData.EatNone;
                        else
                            eatdata = PluginHostv2.CallChannelModeListInviteExempt(channel.ChannelWrapperv2, new ChannelUserWrapper(new ChannelUser(user, channel)), item.ChannelMask.Mask, (item.Type == 0), (item.Type == 2), rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatdata ? EatData.EatAll : EatData.EatNone) != (int)EatData.EatNone;
                        break;
                    case "UNINVITE":
                        if (isServer)
                            eatdata = PluginHostv2.CallChannelServerModeListInviteUnExempt(channel.ChannelWrapperv2, user.Nick, item.ChannelMask.Mask, (item.Type == 0), (item.Type == 2), rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatdata ? EatData.EatAll : EatData.EatNone) != (int)EatData.EatNone;
                        else
                            eatdata = PluginHostv2.CallChannelModeListInviteUnExempt(channel.ChannelWrapperv2, new ChannelUserWrapper(new ChannelUser(user, channel)), item.ChannelMask.Mask, (item.Type == 0), (item.Type == 2), rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatdata ? EatData.EatAll : EatData.EatNone) != (int)EatData.EatNone;
                        break;
                    case "QUIET":
                        if (isServer)
                            eatdata = PluginHostv2.CallChannelServerModeListQuiet(channel.ChannelWrapperv2, user.Nick, item.ChannelMask.Mask, (item.Type == 0), (item.Type == 2), rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatdata ? EatData.EatAll : EatData.EatNone) != (int)EatData.EatNone;
                        else
                            eatdata = PluginHostv2.CallChannelModeListQuiet(channel.ChannelWrapperv2, new ChannelUserWrapper(new ChannelUser(user, channel)), item.ChannelMask.Mask, (item.Type == 0), (item.Type == 2), rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatdata ? EatData.EatAll : EatData.EatNone) != (int)EatData.EatNone;
                        break;
                    case "UNQUIET":
                        if (isServer)
                            eatdata = PluginHostv2.CallChannelServerModeListUnQuiet(channel.ChannelWrapperv2, user.Nick, item.ChannelMask.Mask, (item.Type == 0), (item.Type == 2), rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatdata ? EatData.EatAll : EatData.EatNone) != (int)EatData.EatNone;
                        else
                            eatdata = PluginHostv2.CallChannelModeListUnQuiet(channel.ChannelWrapperv2, new ChannelUserWrapper(new ChannelUser(user, channel)), item.ChannelMask.Mask, (item.Type == 0), (item.Type == 2), rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatdata ? EatData.EatAll : EatData.EatNone) != (int)EatData.EatNone;
                        break;
                        //****************** END ************************
                }
            }

            // The second pass calls the whole-mode handler with its second flag set to true, then
            // the raw handler, then the whole-mode handler again when callAllEvent is set, then
            // the per-event handlers. The results are no longer stored.
            if (!isServer)
            {
                OnMode.IRCCore_OnMode(false, true, eatdata, server, channel, user, message, rawMessage, rawMessage,
                    localTime, serverTime, serverStamp, eventList, messageTags);
            }
            else
            {
                OnServerMode.IRCCore_OnServerMode(false, true, eatdata, server, user, channel, message, rawMessage, rawMessage, localTime,
                    serverTime, serverStamp, messageTags, eventList);
            }

            OnRawMode.IRCCore_OnRawMode(false, eatdata, server, user, channel, message, rawMessage, rawBytes, localTime, serverTime, serverStamp, eventList, messageTags, isServer);

            if (callAllEvent)
            {
                // This is the same test as isServer, made again directly on param[0].
                if (param[0].IndexOf("!", StringComparison.Ordinal) > -1)
                    OnMode.IRCCore_OnMode(false, false, eatdata, server, channel, user, message, rawMessage, rawMessage,
                        localTime, serverTime, serverStamp, eventList, messageTags);
                else
                    OnServerMode.IRCCore_OnServerMode(false, false, eatdata, server, user, channel, message, rawMessage, rawMessage, localTime,
                        serverTime, serverStamp, messageTags, eventList);
            }

            // The second per-event loop covers only prefix and ban events, so except, invite and
            // quiet changes get no second call.
            for (var i = 0; i < eventList.Count; i++)
            {
                var item = eventList[i];
                switch (item.EventName.ToUpperInvariant())
                {
                    case "VOICE":
                    case "DEVOICE":
                    case "HELP":
                    case "DEHELP":
                    case "OP":
                    case "DEOP":
                    case "ADMIN":
                    case "DEADMIN":
                    case "OWNER":
                    case "DEOWNER":
                        OnUsermodeEvent.IRCCore_OnUsermodeEvent(false, eatdata, server, channel, user, item.ChannelUser, message,
                            item.Type, (isServer && Strings.Compare(item.EventName, "OP", true)) ? "SERVEROP" : item.EventName.ToUpperInvariant(),
                            rawMessage, rawBytes, localTime, serverTime, serverStamp, eventList, messageTags, isServer);
                        break;
                    case "UNBAN":
                    case "BAN":
                        OnBan.IRCCore_OnBanUnban(false, eatdata, server, channel, user, item.ChannelMask, item.Type,
                            item.EventName.ToUpperInvariant(), message, rawMessage, rawBytes, localTime, serverTime, serverStamp,
                            eventList, messageTags, isServer);
                        break;
                }
            }
        }
    }
}
