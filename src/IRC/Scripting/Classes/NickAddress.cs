/*
 * Answers script lookups about nicks, addresses, channel lists, the notify list and DCC hosts. It
 * reads the connected server's user and channel tables, the nicklist controls of open windows, and
 * a few static lists, and returns every result as a string. Most methods share one calling shape:
 * a list of positional arguments, often including an index where 0 asks for a count and N for the
 * Nth match counted from 1, plus a property suffix such as ".nick" that picks which field of that
 * match to return. Yes/no answers come back as "$true" or "$false", and most misses return an
 * empty string, or "0" for count requests. Server and channel user dictionaries are enumerated
 * under their SyncRoot lock. Channel arguments written as "@" plus a number are replaced by the
 * name of the channel window with that id when it belongs to the script's server.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Color = System.Drawing.Color;
using ZensaLix.Utils.RegexExt;
using Notify2 = ZensaLix.Utils.Notify;

namespace ZensaLix.IRC.Scripting.Classes
{
    internal static class NickAddress
    {
        internal static long IalId;

        /// <summary>
        /// Internal $address
        /// </summary>
        internal static string Address(Script script, List<string> parameters)
        {
            // Without a server or a live connection no address can be built. parameters[0] is the
            // nick and parameters[1] the mask type, so callers must pass at least two entries or
            // the indexing throws.
            if (script.Server == null || !script.Server.IsConnected) return string.Empty;
            // The lock keeps the Users dictionary stable between the ContainsKey check, the read
            // that follows, and the reads of the user's fields.
            lock (script.Server.Users.SyncRoot)
            {
                if (script.Server == null || !script.Server.Users.ContainsKey(parameters[0])) return string.Empty;
                User user = script.Server.Users[parameters[0]];
                // A user known to the server but sharing no channel, or lacking an ident or a
                // host, yields empty, so ServerOptions.GetBanType is only called with nick, ident
                // and host all present.
                if (user.Channels.Count == 0) return string.Empty;
                if (string.IsNullOrEmpty(user.Ident)) return string.Empty;
                if (string.IsNullOrEmpty(user.Host)) return string.Empty;
                // A non-numeric type argument falls back to 0 through ToInt(0); the server object
                // is passed along with the three address parts.
                return ServerOptions.GetBanType(parameters[1].ToInt(0), user.Nick, user.Ident, user.Host, script.Server);
            }
        }

        internal static string ComChan(Script script, List<string> parameters, string property)
        {
            // parameters[0] is the nick to look for and parameters[1] the index: 0 asks how many
            // channels are shared with it, N asks for the Nth shared channel. A non-numeric index
            // becomes 0 and so gives the count.
            int wh = parameters[1].ToInt(0);
            // Without a server a count request still answers "0" and an indexed one answers empty;
            // the list methods further down split their answers the same way.
            if (script.Server == null) return wh == 0 ? "0" : string.Empty;
            int chanCount = 0;
            if (wh == 0)
            {
                lock (script.Server.Users.SyncRoot)
                {
                    // Channels are taken from the client's own entry in Users, keyed by
                    // Server.Nick; if that entry is missing, no channel counts as shared and the
                    // result is 0.
                    if (!script.Server.Users.ContainsKey(script.Server.Nick)) return chanCount.ToString();
                    User usRef = script.Server.Users[script.Server.Nick];
                    foreach (string cKey in usRef.Channels.Keys)
                    {
                        // A channel counts when its user table holds the target nick as a key, so
                        // matching follows whatever key comparison that table uses.
                        if (usRef.Channels[cKey].Users.ContainsKey(parameters[0])) chanCount++;
                    }
                }
                return chanCount.ToString();
            }
            // Indexed path: walk the client's channels in key order, counting only those that hold
            // the target; the channel that brings the count to wh is the answer. Example: own
            // channels #a (has target), #b (does not), #c (has) with wh 2: #a makes 1, #b leaves
            // 1, #c makes 2 and is returned.
            lock (script.Server.Users.SyncRoot)
            {
                if (!script.Server.Users.ContainsKey(script.Server.Nick)) return string.Empty;
                User usRef = script.Server.Users[script.Server.Nick];
                foreach (string cKey in usRef.Channels.Keys)
                {
                    if (usRef.Channels[cKey].Users.ContainsKey(parameters[0])) chanCount++;
                    if (chanCount != wh) continue;
                    // The entry read here is the client's own ChannelUser (usRef.Nick), so .op,
                    // .help, .voice, .admin and .owner report the client's status in that shared
                    // channel, not the target's.
                    ChannelUser chanUserRef = usRef.Channels[cKey].Users[usRef.Nick];
                    switch (property)
                    {
                        case ".op":
                            return chanUserRef.IsOp ? "$true" : "$false";
                        case ".help":
                            return chanUserRef.IsHalfOp ? "$true" : "$false";
                        case ".voice":
                            return chanUserRef.HasVoice ? "$true" : "$false";
                        case ".admin":
                            return chanUserRef.IsAdmin ? "$true" : "$false";
                        case ".owner":
                            return chanUserRef.IsOwner ? "$true" : "$false";
                        // Any other property, including none, returns the channel name itself.
                        default:
                            return cKey;
                    }
                }
                // Reached when fewer than wh channels are shared, or when wh is negative and no
                // count can equal it.
                return string.Empty;
            }
        }

        internal static string Ial(List<string> parameters, string property, Script script)
        {
            if (script.Server == null) return string.Empty;
            // With only a mask the first match is returned; a second argument selects the match. A
            // non-numeric one becomes -1, which no running count can equal, so the call returns
            // empty.
            int wh = 1;
            if (parameters.Count == 2) wh = parameters[1].ToInt(-1);
            int count = 0;
            string mask = parameters[0];
            // A bare nick containing none of '!', '@' or '*' is widened to nick!*@*, so "bob"
            // matches bob with any ident and host; anything already holding one of those
            // characters is used as typed.
            if (mask.IndexOf("!", StringComparison.Ordinal) == -1 && mask.IndexOf("@", StringComparison.Ordinal) == -1 && mask.IndexOf("*", StringComparison.Ordinal) == -1) mask += "!*@*";
            // The wildcard mask is turned into a Regex once, before either loop, and tested
            // against each user's full Mask.
            Regex rmask = MetaRegexExt.WildCard(mask, true);
            #region $ial(4) = COUNT
            if (wh == 0)
            {
                // A disconnected server reports a count of 0 here, while indexed requests further
                // down return empty instead.
                if (!script.Server.IsConnected) return count.ToString();
                lock (script.Server.Users.SyncRoot)
                {
                    foreach (string usKey in script.Server.Users.Keys)
                    {
                        User usRef = script.Server.Users[usKey]; //Get User object
                        if (usRef.Channels.Count == 0) continue; //Fix ghosted usernames in $ial count
                        // Users with no known host are skipped too, so only entries with a
                        // complete address are counted.
                        if (string.IsNullOrEmpty(usRef.Host)) continue;
                        string uniq = usRef.Mask;
                        if (rmask.IsMatch(uniq)) count++; //Match rmask against pretty mask
                    }
                }
                return count.ToString();
            }
            #endregion
            // Indexed requests also give up when the server is disconnected.
            if (!script.Server.IsConnected) return string.Empty;
            lock (script.Server.Users.SyncRoot)
            {
                // The indexed path uses the same filters as the count, so index N lands on the Nth
                // user the count would have included, provided the table does not change between
                // the two calls.
                foreach (string usKey in script.Server.Users.Keys)
                {
                    User usRef = script.Server.Users[usKey]; //Get User object
                    if (usRef.Channels.Count == 0) continue; //Fix ghosted usernames in $ial count
                    if (string.IsNullOrEmpty(usRef.Host)) continue;
                    if (!rmask.IsMatch(usRef.Mask)) continue;
                    count++;
                    if (count != wh) continue;
                    switch (property) //$ial(id)
                    {
                        case ".id":
                            // .id returns the IalId stored on the matched User, not the static
                            // field of this class.
                            return usRef.IalId.ToString();
                        case ".away":
                        case ".isaway":
                            return usRef.IsAway ? "$true" : "$false";
                        case ".bot":
                        case ".isbot":
                            return usRef.IsBot ? "$true" : "$false";
                        case ".name":
                        case ".realname":
                        case ".gecos":
                            return usRef.RealName;
                        case ".account":
                            return usRef.AccountName;
                        case ".nick":
                            return usRef.Nick;
                        case ".user":
                            return usRef.Ident;
                        case ".host":
                            return usRef.Host;
                        case ".addr":
                            return usRef.Ident + "@" + usRef.Host;
                        case ".mark":
                            // .mark returns only the mark stored under the key "default"; named
                            // marks are read through Ialmark.
                            return usRef.Mark.ContainsKey("default") ? usRef.Mark["default"] : string.Empty;
                        default:
                            // No property returns the full mask, while an unrecognised property
                            // returns empty rather than falling back to the mask.
                            return string.IsNullOrEmpty(property) ? usRef.Mask : string.Empty;
                    }
                }
            }
            return string.Empty;
        }

        internal static string Ialmark(List<string> parameters, string property, Script script)
        {
            if (script.Server == null) return string.Empty;
            int wh = 1;
            // Arguments mirror Ial: a mask, then optionally an index or a mark name. A non-numeric
            // second argument sets wh to -1, which keeps it out of the count branch and sends it
            // to the name lookup further down.
            if (parameters.Count == 2) wh = parameters[1].ToInt(-1);
            int count = 0;
            string mask = parameters[0];
            // Same bare-nick widening as in Ial.
            if (mask.IndexOf("!", StringComparison.Ordinal) == -1 && mask.IndexOf("@", StringComparison.Ordinal) == -1 && mask.IndexOf("*", StringComparison.Ordinal) == -1) mask += "!*@*";
            // Only one user is examined: GetUser hands back the last address match in enumeration
            // order, so a broad mask settles on a single user's marks. If no user is found the
            // result is empty, even for a count request.
            User user = GetUser(script.Server, mask);
            if (user == null) return string.Empty;
            #region $ial(4) = COUNT
            // For this method index 0 counts the marks held by that one user, not the matching
            // users.
            if (wh == 0)
            {
                if (!script.Server.IsConnected) return count.ToString();
                int num = user.Mark.Count;
                return num.ToString();
            }
            #endregion
            if (!script.Server.IsConnected) return string.Empty;
            // $ialmark(user) or $ialmark(user, x)
            if (parameters.Count < 2 || parameters[1].IsNumeric())
            {
                // Index path walks mark keys in dictionary order; .name returns the key, .mark its
                // stored value, no property returns the key, and anything else returns empty.
                foreach (string mKey in user.Mark.Keys)
                {
                    count++;
                    if (count != wh) continue;
                    switch (property) //$ial(id)
                    {
                        case ".name":
                            return mKey;
                        case ".mark":
                            return user.Mark[mKey];
                        default:
                            return string.IsNullOrEmpty(property) ? mKey : string.Empty;
                    }
                }
            }
            else if (parameters.Count > 1)
            {
                // Name path compares each key with the argument through Strings.Compare with its
                // true flag, then returns the argument itself for .name or the value stored under
                // it for .mark; the running count plays no part here.
                foreach (string mKey in user.Mark.Keys)
                {
                    if (Strings.Compare(mKey, parameters[1], true))
                    {
                        switch (property) //$ial(id)
                        {
                            case ".name":
                                return parameters[1];
                            case ".mark":
                                return user.Mark[parameters[1]];
                            default:
                                return string.IsNullOrEmpty(property) ? mKey : string.Empty;
                        }
                    }
                }
            }
            // Reached when the index exceeds the number of marks, or when no key matches the given
            // name.
            return string.Empty;
        }

        internal static string IalChan(Script script, List<string> parameters, string property)
        {
            int wh = 1;
            // parameters[0] is the mask, parameters[1] the channel, and an optional parameters[2]
            // the index, which defaults to the first match.
            if (parameters.Count == 3) wh = parameters[2].ToInt(-1);
            int count = 0;
            string mask = parameters[0];
            // Same bare-nick widening as in Ial.
            if (mask.IndexOf("!", StringComparison.Ordinal) == -1 && mask.IndexOf("@", StringComparison.Ordinal) == -1 && mask.IndexOf("*", StringComparison.Ordinal) == -1) mask += "!*@*";
            Regex rmask = MetaRegexExt.WildCard(mask, true);
            string chan = parameters[1];
            // The "@" plus number form is looked up as a window id. The channel name is replaced
            // only if that window is a channel window on the script's own server; otherwise the
            // text is looked up in the channel table unchanged.
            if (chan.StartsWith("@", StringComparison.Ordinal) && Num.IsIntNumeric(chan.Substring(1)))
            {
                FormWindow w = WindowControl.FindFormWindowById(Num.ToInt(chan.Substring(1), 0));
                if (w != null && w.WindowType == WindowType.Channel && w.Server == script.Server)
                    chan = w.WindowName;
            }
            #region $ial(chan, 4) = COUNT
            // Counts channel users matching the mask; an unknown channel or a missing server
            // answers "0".
            if (wh == 0)
            {
                if (script.Server == null || !script.Server.Channels.ContainsKey(chan)) return count.ToString();
                Channel cRef = script.Server.Channels[chan];
                // The lock is taken on this channel's own user table, not on the server-wide Users
                // table that Ial locks.
                lock (cRef.Users.SyncRoot)
                {
                    foreach (string usKey in cRef.Users.Keys)
                    {
                        ChannelUser cuRef = script.Server.Channels[chan].Users[usKey]; //Get User object
                        // Entries with no host yet are left out both here and in the indexed
                        // search below, so the two stay aligned.
                        if (string.IsNullOrEmpty(cuRef.Host)) continue;
                        if (rmask.IsMatch(cuRef.Mask)) count++;
                    }
                }
                return count.ToString();
            }
            #endregion
            // Get Server UserList
            if (script.Server == null || !script.Server.Channels.ContainsKey(chan)) return string.Empty;
            Channel channelRef = script.Server.Channels[chan];
            lock (channelRef.Users.SyncRoot)
            {
                foreach (string usKey in channelRef.Users.Keys)
                {
                    ChannelUser user = channelRef.Users[usKey];
                    if (string.IsNullOrEmpty(user.Host)) continue;
                    if (!rmask.IsMatch(user.Mask)) continue;
                    count++;
                    if (count != wh) continue;
                    switch (property) //$ial(id)
                    {
                        case ".bot":
                        case ".isbot":
                            return user.IsBot ? "$true" : "$false";
                        case ".away":
                        case ".isaway":
                            return user.IsAway ? "$true" : "$false";
                        case ".cnick":
                            return user.ChannelNick;
                        case ".pnick":
                            return user.ChannelPrefixNick;
                        case ".nick":
                            return user.Nick;
                        case ".user":
                            return user.Ident;
                        case ".gecos":
                            return user.RealName;
                        case ".account":
                            return user.AccountName;
                        case ".host":
                            return user.Host;
                        case ".addr":
                            return user.Ident + "@" + user.Host;
                        case ".mark":
                            // .mark reaches through to the server-wide User behind this channel
                            // entry, so it shows the same "default" mark that Ial returns.
                            return user.User.Mark.ContainsKey("default") ? user.User.Mark["default"] : string.Empty;
                        default:
                            // Unlike Ial, any unrecognised or empty property returns the full
                            // mask.
                            return user.Mask;
                    }
                }
            }
            return string.Empty;
        }
        internal static string Ibl(Script script, List<string> parameters, string property)
        {
            // parameters[0] is the channel, as a name or "@" window id, and parameters[1] the
            // index into the channel's ban list: 0 returns how many entries it holds, N the Nth
            // entry counted from 1. Iel, Iil and Iql follow this exact shape over the except,
            // invite and quiet lists.
            int wh = parameters[1].ToInt(0);
            if (script.Server == null) return wh == 0 ? "0" : string.Empty;
            string chan = parameters[0];
            if (chan.StartsWith("@", StringComparison.Ordinal) && Num.IsIntNumeric(chan.Substring(1)))
            {
                FormWindow w = WindowControl.FindFormWindowById(Num.ToInt(chan.Substring(1), 0));
                if (w != null && w.WindowType == WindowType.Channel && w.Server == script.Server)
                    chan = w.WindowName;
            }
            if (!script.Server.Channels.ContainsKey(chan)) return wh == 0 ? "0" : string.Empty;
            Channel channelRef = script.Server.Channels[chan];
            if (wh == 0) return channelRef.BanList.Count.ToString();
            // Shift to a zero-based list index; with the range check that follows, index 1 reads
            // BanList[0] and negative or past-the-end values return empty. Example: with 3 bans,
            // wh 3 becomes 2 and is read, while wh 4 becomes 3 and is refused.
            wh -= 1;
            if (wh <= -1 || channelRef.BanList.Count <= 0 || wh >= channelRef.BanList.Count) return string.Empty;
            // The property is matched exactly as written, with no case folding, here and in Iel.
            switch (property)
            {
                case ".secs":
                    // .secs looks for a pending timer on this mask in BanTimers and reports its
                    // Duration, or "0" when the entry has no timer.
                    UnsetTimer time = channelRef.GetUnsetTimer(channelRef.BanList[wh].Mask, channelRef.BanTimers);
                    if (time == null) return "0";
                    return time.Duration.ToString();
                case ".by":
                    return channelRef.BanList[wh].SetBy;
                case ".date":
                    // .date treats SetAt as Unix time and formats it through Date.FixTime with a
                    // fixed pattern, while .ctime returns the stored number as it is.
                    return Date.FixTime("%mmm %oo %HH:%mm%tt", Date.UnixTimeToDate(channelRef.BanList[wh].SetAt));
                case ".ctime":
                    return channelRef.BanList[wh].SetAt.ToString(); 
                default:
                    return channelRef.BanList[wh].Mask;
            }
           
        }

        internal static string Iel(Script script, List<string> parameters, string property)
        {
            // Same flow as Ibl, over ExceptList and ExceptTimers.
            int wh = parameters[1].ToInt(0);
            if (script.Server == null) return wh == 0 ? "0" : string.Empty;
            string chan = parameters[0];
            if (chan.StartsWith("@", StringComparison.Ordinal) && Num.IsIntNumeric(chan.Substring(1)))
            {
                FormWindow w = WindowControl.FindFormWindowById(Num.ToInt(chan.Substring(1), 0));
                if (w != null && w.WindowType == WindowType.Channel && w.Server == script.Server)
                    chan = w.WindowName;
            }
            if (!script.Server.Channels.ContainsKey(chan)) return wh == 0 ? "0" : string.Empty;
            Channel channelRef = script.Server.Channels[chan];
            if (wh == 0) return channelRef.ExceptList.Count.ToString();
            wh -= 1;
            if (wh <= -1 || channelRef.ExceptList.Count <= 0 || wh >= channelRef.ExceptList.Count) return string.Empty;
            switch (property)
            {
                case ".secs":
                    UnsetTimer time = channelRef.GetUnsetTimer(channelRef.ExceptList[wh].Mask, channelRef.ExceptTimers);
                    if (time == null) return "0";
                    return time.Duration.ToString();
                case ".by":
                    return channelRef.ExceptList[wh].SetBy;
                case ".date":
                    return Date.FixTime("%mmm %oo %HH:%mm%tt", Date.UnixTimeToDate(channelRef.ExceptList[wh].SetAt));
                case ".ctime":
                    return channelRef.ExceptList[wh].SetAt.ToString(); 
                default:
                    return channelRef.ExceptList[wh].Mask;
            }

        }

        internal static string Iil(Script script, List<string> parameters, string property)
        {
            // Same flow as Ibl, over InviteList and InviteTimers.
            int wh = parameters[1].ToInt(0);
            if (script.Server == null) return wh == 0 ? "0" : string.Empty;
            string chan = parameters[0];
            if (chan.StartsWith("@", StringComparison.Ordinal) && Num.IsIntNumeric(chan.Substring(1)))
            {
                FormWindow w = WindowControl.FindFormWindowById(Num.ToInt(chan.Substring(1), 0));
                if (w != null && w.WindowType == WindowType.Channel && w.Server == script.Server)
                    chan = w.WindowName;
            }
            if (!script.Server.Channels.ContainsKey(chan)) return wh == 0 ? "0" : string.Empty;
            Channel channelRef = script.Server.Channels[chan];
            if (wh == 0) return channelRef.InviteList.Count.ToString();
            wh -= 1;
            if (wh <= -1 || channelRef.InviteList.Count <= 0 || wh >= channelRef.InviteList.Count) return string.Empty;
            // Here the property is lower-cased first, so ".BY" and ".by" select the same field.
            switch (property.ToLower())
            {
                case ".secs":
                    UnsetTimer time = channelRef.GetUnsetTimer(channelRef.InviteList[wh].Mask, channelRef.InviteTimers);
                    if (time == null) return "0";
                    return time.Duration.ToString();
                case ".by":
                    return channelRef.InviteList[wh].SetBy;
                case ".date":
                    return Date.FixTime("%mmm %oo %HH:%mm%tt", Date.UnixTimeToDate(channelRef.InviteList[wh].SetAt));
                case ".ctime":
                    return channelRef.InviteList[wh].SetAt.ToString();
                default:
                    return channelRef.InviteList[wh].Mask;
            }
        }

        internal static string Iql(Script script, List<string> parameters, string property)
        {
            // Same flow as Iil, over QuietList and QuietTimers, with the property lower-cased as
            // well.
            int wh = parameters[1].ToInt(0);
            if (script.Server == null) return wh == 0 ? "0" : string.Empty;
            string chan = parameters[0];
            if (chan.StartsWith("@", StringComparison.Ordinal) && Num.IsIntNumeric(chan.Substring(1)))
            {
                FormWindow w = WindowControl.FindFormWindowById(Num.ToInt(chan.Substring(1), 0));
                if (w != null && w.WindowType == WindowType.Channel && w.Server == script.Server)
                    chan = w.WindowName;
            }
            if (!script.Server.Channels.ContainsKey(chan)) return wh == 0 ? "0" : string.Empty;
            Channel channelRef = script.Server.Channels[chan];
            if (wh == 0) return channelRef.QuietList.Count.ToString();
            wh -= 1;
            if (wh <= -1 || channelRef.QuietList.Count <= 0 || wh >= channelRef.QuietList.Count) return string.Empty;
            switch (property.ToLower())
            {
                case ".secs":
                    UnsetTimer time = channelRef.GetUnsetTimer(channelRef.QuietList[wh].Mask, channelRef.QuietTimers);
                    if (time == null) return "0";
                    return time.Duration.ToString();
                case ".by":
                    return channelRef.QuietList[wh].SetBy;
                case ".date":
                    return Date.FixTime("%mmm %oo %HH:%mm%tt", Date.UnixTimeToDate(channelRef.QuietList[wh].SetAt));
                case ".ctime":
                    return channelRef.QuietList[wh].SetAt.ToString();
                default:
                    return channelRef.QuietList[wh].Mask;
            }
        }

        internal static string Mask(Script script, List<string> parameters)
        {
            // Splits a full address of the form nick!ident@host at the last '!' and the last '@';
            // input missing either character is returned unchanged.
            int nsep = parameters[0].LastIndexOf("!", StringComparison.Ordinal);
            int ssep = parameters[0].LastIndexOf("@", StringComparison.Ordinal);
            if (nsep <= -1 || ssep <= -1) return parameters[0];
            try
            {
                string ident = parameters[0].Substring(nsep + 1, ssep - nsep - 1);
                string host = parameters[0].Substring(ssep + 1, parameters[0].Length - ssep - 1);
                string nick = parameters[0].Substring(0, nsep);
                // A leading ':' as found on raw IRC prefixes is dropped. An empty nick, from input
                // starting with '!', makes nick[0] throw, and the catch then returns the input.
                nick = nick[0] == ':' ? nick.Substring(1) : nick;
                // If any part is still empty the input is returned; otherwise parameters[1] picks
                // the mask type, as in Address.
                if (string.IsNullOrEmpty(ident)) return parameters[0];
                if (string.IsNullOrEmpty(host)) return parameters[0];
                if (string.IsNullOrEmpty(nick)) return parameters[0];
                return ServerOptions.GetBanType(parameters[1].ToInt(0), nick, ident, host, script.Server);
            }
            catch
            {
                // The catch also covers '@' placed before '!', where the ident length comes out
                // negative and Substring throws.
                return parameters[0];
            }
        }

        internal static string Nick(Script script, List<string> parameters, string property)
        {
            //$nick(#channel,mode) or $nick(#channel,mode,access)
            string access = parameters.Count > 2 ? parameters[2] : "a";
            //$nick(#channel,mode,access,ignoreaccess)
            string ignoreaccess = parameters.Count > 3 ? parameters[3] : string.Empty;
            // parameters[0] names the channel window, parameters[1] is either a position or a
            // nickname, parameters[2] the access letters to include (default "a", everyone) and
            // parameters[3] the letters to exclude (default none).
            string chan = parameters[0];
            // The window supplies the nicklist, whose display order defines every position in this
            // method; its WindowName then replaces the argument so "@id" forms reach the channel
            // table by name.
            FormWindow wRef = WindowControl.FindWindow(chan, script.Server);
            if (wRef == null || wRef.Nicklist == null) return string.Empty;
            chan = wRef.WindowName; //accommodate for @id in the channel name
            // Numeric second argument: return the Nth nick, in nicklist order, that passes both
            // filters, or the number that pass when N is 0.
            if (parameters[1].IsNumeric()) //$nick(#channel,<num>,mode)
            {
                // An N of 0 can never equal count, which is at least 1 after each increment, so
                // the loop runs to the end and the total is returned after it.
                int nickNumber = parameters[1].ToInt(-1);
                if (nickNumber < 0) return string.Empty;
                int count = 0;
                if (script.Server != null && script.Server.Channels.ContainsKey(chan))
                {
                    Channel cRef = script.Server.Channels[chan];
                    for (int i = 0; i < wRef.Nicklist.Items.Count; i++)
                    {
                        // Nicklist text carries mode prefixes; names that, once stripped, are not
                        // keys of the channel's user table are skipped and not counted.
                        string item = IrcCore.StripPrefixfromNick(wRef.Nicklist.Items[i].Text, wRef.Server);
                        if (!cRef.Users.ContainsKey(item)) continue;
                        ChannelUser user = cRef.Users[item];
                        // Include filter: with 'a' in access everyone passes. Otherwise a user
                        // passes when a status they hold has one of its letters present: owner q ~
                        // * ., admin ! &, op o @, half-op h %, voice v +, or 'r' for users with no
                        // op, half-op or voice. Example: access "o+" keeps only ops and voiced
                        // users.
                        if (access.Count('a') <= 0 && 
                            !(user.IsOwner && (access.Count('q') > 0 || access.Count('~') > 0 || access.Count('*') > 0
                             || access.Count('.') > 0)) &&
                            !(user.IsAdmin && (access.Count('a') > 0 || access.Count('!') > 0 || access.Count('&') > 0)) &&
                            !(user.IsOp && (access.Count('o') > 0 || access.Count('@') > 0)) &&
                            !(user.IsHalfOp && (access.Count('h') > 0 || access.Count('%') > 0)) &&
                            !(user.HasVoice && (access.Count('v') > 0 || access.Count('+') > 0))
                             && !(!user.IsOp && !user.IsHalfOp && !user.HasVoice && access.Count('r') > 0)) continue;
                        // Exclude filter, using the same letters: a user holding a status whose
                        // letter appears in ignoreaccess is dropped, and any 'a' in ignoreaccess
                        // drops every user, leaving the count at 0.
                        if (ignoreaccess.Count('a') > 0 || user.IsOwner && (ignoreaccess.Count('q') > 0 || ignoreaccess.Count('~') > 0 || ignoreaccess.Count('*') > 0 || ignoreaccess.Count('.') > 0)) continue;
                        if (ignoreaccess.Count('a') > 0 || user.IsAdmin && (ignoreaccess.Count('a') > 0 || ignoreaccess.Count('!') > 0 || ignoreaccess.Count('&') > 0)) continue;
                        if (ignoreaccess.Count('a') > 0 || user.IsOp && (ignoreaccess.Count('o') > 0 || ignoreaccess.Count('@') > 0)) continue;
                        if (ignoreaccess.Count('a') > 0 || user.IsHalfOp && (ignoreaccess.Count('h') > 0 || ignoreaccess.Count('%') > 0)) continue;
                        if (ignoreaccess.Count('a') > 0 || user.HasVoice && (ignoreaccess.Count('v') > 0 || ignoreaccess.Count('+') > 0)) continue;
                        // A surviving user is counted unless they hold no op, half-op or voice
                        // while ignoreaccess contains 'r'.
                        if (ignoreaccess.Count('a') > 0 || user.IsOp || user.IsHalfOp || user.HasVoice || ignoreaccess.Count('r') <= 0) count++;
                        else continue;
                        if (nickNumber != count) continue; //got our nick;
                        switch (property.ToLower())
                        {
                            case ".cmode":
                                return user.ChannelPrefix;
                            case ".cnick":
                                return user.ChannelNick;
                            // .rgbcolor tries its sources in order: an RGB colour set on the
                            // nicklist item, then an RGB colour from the matching nick colour rule
                            // when rules are on, then the random RGB colour when random RGB
                            // colours are on; otherwise it returns empty.
                            case ".rgbcolor":
                                {
                                    int cData = wRef.Nicklist.Items.ContainsPos(user.Nick);
                                    if (cData > -1)
                                    {
                                        NicklistItem item2 = wRef.Nicklist.Items[cData];
                                        if (item2.RgbNickColor != Color.Empty)
                                        {
                                            return Other.Rgb(new CsList { item2.RgbNickColor.R.ToString(), item2.RgbNickColor.G.ToString(), item2.RgbNickColor.B.ToString() }, string.Empty);
                                        }
                                    }
                                    if (NicklistColors.UseNickColors)
                                    {
                                        NickItem nData = NicklistColors.FindNickColor(user.Nick, user.Mask,
                                            user.ChannelPrefix, cRef.Name, NickItemMethod.Message, -1, script.Server);
                                        if (nData != null && !string.IsNullOrEmpty(nData.RgbColor))
                                            return Other.Rgb(new CsList { nData.GetRgbColor().R.ToString(), nData.GetRgbColor().G.ToString(), nData.GetRgbColor().B.ToString() }, string.Empty);
                                    }
                                    if (NicklistColors.UseRandomNickColors && NicklistColors.UseRgbRandomNickColors)
                                    {
                                        // The random colour is reversed when it and the text view
                                        // background fall on the same side of a perceived
                                        // brightness of 130. Example: nick 200 on background 240
                                        // is reversed, 200 on 40 is kept; a nick at exactly 130
                                        // satisfies one side whatever the background, so it is
                                        // always reversed.
                                        Color nClr = user.NickColor2;
                                        //fix colours hard to read
                                        int br = nClr.PerceivedBrightness();
                                        int br2 = wRef.TextView.BackColor.PerceivedBrightness();
                                        if ((br >= 130 && br2 >= 130) || (br <= 130 && br2 <= 130)) nClr = nClr.ReverseColor();
                                        return Other.Rgb(new CsList { nClr.R.ToString(), nClr.G.ToString(), nClr.B.ToString() }, string.Empty);
                                    }
                                    return string.Empty;
                                }
                            // .color falls back in the same order for colour numbers: the item's
                            // own colour, then a non-random rule colour with 99 reported as 1,
                            // then 1 when random colours are off, otherwise the user's internal
                            // random colour.
                            case ".color":
                                {
                                    int cData = wRef.Nicklist.Items.ContainsPos(user.Nick);
                                    if (cData > -1)
                                    {
                                        NicklistItem item2 = wRef.Nicklist.Items[cData];
                                        if (item2.NickColor > -1)
                                        {
                                            return item2.NickColor.ToString();
                                        }
                                    }
                                    if (NicklistColors.UseNickColors)
                                    {
                                        NickItem nData = NicklistColors.FindNickColor(user.Nick, user.Mask,
                                            user.ChannelPrefix, cRef.Name, NickItemMethod.Message, -1, script.Server);
                                        if (nData != null && nData.Color > -1 && !nData.RandomColor)
                                            return nData.Color == 99 ? "1" : nData.Color.ToString();
                                    }
                                    return !NicklistColors.UseRandomNickColors ? "1" : user.InternalNickColor.ToString();
                                }
                            // .colordd makes the same choice as .color but passes the number
                            // through ColorPad; this case finds the nicklist item by the stripped
                            // item text rather than by user.Nick.
                            case ".colordd":
                                {
                                    int cData = wRef.Nicklist.Items.ContainsPos(item);
                                    if (cData > -1)
                                    {
                                        NicklistItem item2 = wRef.Nicklist.Items[cData];
                                        if (item2.NickColor > -1)
                                        {
                                            return item2.NickColor.ColorPad();
                                        }
                                    }
                                    if (NicklistColors.UseNickColors)
                                    {
                                        NickItem nData = NicklistColors.FindNickColor(user.Nick, user.Mask,
                                            user.ChannelPrefix, cRef.Name, NickItemMethod.Message, -1, script.Server);
                                        if (nData != null && nData.Color > -1 && !nData.RandomColor)
                                            return (nData.Color == 99 ? 1 : nData.Color).ColorPad();
                                    }
                                    return (NicklistColors.UseRandomNickColors ? user.InternalNickColor : 1).ColorPad();
                                }
                            case ".pnick":
                                return user.ChannelPrefixNick;
                            case ".joined":
                                // .joined and .idle give the seconds from the stored time to
                                // DateTime.UtcNow, cast to long so the fraction is dropped.
                                return ((long)(DateTime.UtcNow - user.Joined).TotalSeconds).ToString();
                            case ".idle":
                                return ((long)(DateTime.UtcNow - user.IdleTime).TotalSeconds).ToString();
                            default:
                                // Any other property, including none, returns the plain nick.
                                return user.Nick;
                        }
                    }
                }
                else return string.Empty;
                // After the loop: the total for N 0, or empty when N exceeds the number of
                // matches.
                if (nickNumber == 0) return count.ToString();
                return string.Empty;
            }
            //$nick(#channel,<nickname>,mode) or $nick(#channel,<nickname>,mode,access)
            if (script.Server == null || !script.Server.Channels.ContainsKey(chan)) return string.Empty;
            // Nickname path: walk the nicklist with the same two filters, counting survivors until
            // the named nick is reached (Strings.Compare with its true flag), then answer the
            // property for it.
            int nickCount = 0;
            Channel channelRef = script.Server.Channels[chan];
            // asnum decides what the default property returns: with 'a' in access, the nick's
            // 1-based row in the nicklist (i + 1); otherwise its position among filtered nicks.
            // Example: rows [@al, x, +bo] with access "v" give bo position 1, while the default
            // "a" gives row 3.
            bool asnum = access.Contains("a");
            for (int i = 0; i < wRef.Nicklist.Items.Count; i++)
            {
                string item = IrcCore.StripPrefixfromNick(wRef.Nicklist.Items[i].Text, wRef.Server);
                if (!channelRef.Users.ContainsKey(item)) continue;
                ChannelUser user = channelRef.Users[item];
                if (access.Count('a') <= 0 &&
                    !(user.IsOwner && (access.Count('q') > 0 || access.Count('~') > 0 || access.Count('*') > 0 ||
                                       access.Count('.') > 0)) &&
                    !(user.IsAdmin && (access.Count('a') > 0 || access.Count('!') > 0 || access.Count('&') > 0)) &&
                    !(user.IsOp && (access.Count('o') > 0 || access.Count('@') > 0)) &&
                    !(user.IsHalfOp && (access.Count('h') > 0 || access.Count('%') > 0)) &&
                    !(user.HasVoice && (access.Count('v') > 0 || access.Count('+') > 0))
                    &&                                          
                    !(!user.IsOp && !user.IsHalfOp && !user.HasVoice && access.Count('r') > 0))
                    continue;
                if (ignoreaccess.Count('a') > 0 || user.IsOwner && (ignoreaccess.Count('q') > 0 || ignoreaccess.Count('~') > 0 || ignoreaccess.Count('*') > 0 || ignoreaccess.Count('.') > 0)) continue;
                if (ignoreaccess.Count('a') > 0 || user.IsAdmin && (ignoreaccess.Count('a') > 0 || ignoreaccess.Count('!') > 0 || ignoreaccess.Count('&') > 0)) continue;
                if (ignoreaccess.Count('a') > 0 || user.IsOp && (ignoreaccess.Count('o') > 0 || ignoreaccess.Count('@') > 0)) continue;
                if (ignoreaccess.Count('a') > 0 || user.IsHalfOp && (ignoreaccess.Count('h') > 0 || ignoreaccess.Count('%') > 0)) continue;
                if (ignoreaccess.Count('a') > 0 || user.HasVoice && (ignoreaccess.Count('v') > 0 || ignoreaccess.Count('+') > 0)) continue;
                if (ignoreaccess.Count('a') > 0 || user.IsOp || user.IsHalfOp || user.HasVoice || ignoreaccess.Count('r') <= 0) nickCount++;
                else continue;
                if (!Strings.Compare(user.Nick, parameters[1], true)) continue; //got our nick
                switch (property.ToLower())
                {
                    case ".cmode":
                        return user.ChannelPrefix;
                    case ".cnick":
                        return user.ChannelNick;
                    case ".rgbcolor":
                        {
                            // This case finds the nicklist item by stripped item text; the
                            // fallbacks match the positional branch.
                            int cData = wRef.Nicklist.Items.ContainsPos(item);
                            if (cData > -1)
                            {
                                NicklistItem item2 = wRef.Nicklist.Items[cData];
                                if (item2.RgbNickColor != Color.Empty)
                                {
                                    return Other.Rgb(new CsList { item2.RgbNickColor.R.ToString(), item2.RgbNickColor.G.ToString(), item2.RgbNickColor.B.ToString() }, string.Empty);
                                }
                            }
                            if (NicklistColors.UseNickColors)
                            {
                                NickItem nData = NicklistColors.FindNickColor(user.Nick, user.Mask,
                                    user.ChannelPrefix, channelRef.Name, NickItemMethod.Message, -1, script.Server);
                                if (nData != null && !string.IsNullOrEmpty(nData.RgbColor))
                                    return Other.Rgb(new CsList { nData.GetRgbColor().R.ToString(), nData.GetRgbColor().G.ToString(), nData.GetRgbColor().B.ToString() }, string.Empty);
                            }
                            if (NicklistColors.UseRandomNickColors && NicklistColors.UseRgbRandomNickColors)
                            {
                                Color nClr = user.NickColor2;
                                //fix colours hard to read
                                int br = nClr.PerceivedBrightness();
                                int br2 = wRef.TextView.BackColor.PerceivedBrightness();
                                if ((br >= 130 && br2 >= 130) || (br <= 130 && br2 <= 130)) nClr = nClr.ReverseColor();
                                return Other.Rgb(new CsList { nClr.R.ToString(), nClr.G.ToString(), nClr.B.ToString() }, string.Empty);
                            }
                            return string.Empty;
                        }
                    case ".color":
                        {
                            int cData = wRef.Nicklist.Items.ContainsPos(user.Nick);
                            if (cData > -1)
                            {
                                NicklistItem item2 = wRef.Nicklist.Items[cData];
                                if (item2.NickColor > -1)
                                {
                                    return item2.NickColor.ToString();
                                }
                            }
                            if (NicklistColors.UseNickColors)
                            {
                                NickItem nData = NicklistColors.FindNickColor(user.Nick, user.Mask,
                                    user.ChannelPrefix, channelRef.Name, NickItemMethod.Message, -1, script.Server);
                                if (nData != null && nData.Color > -1 && !nData.RandomColor)
                                    return nData.Color == 99 ? "1" : nData.Color.ToString();
                            }
                            return !NicklistColors.UseRandomNickColors ? "1" : user.InternalNickColor.ToString();
                        }
                    case ".pnick":
                        return user.ChannelPrefixNick;
                    case ".joined":
                        return ((long)(DateTime.UtcNow - user.Joined).TotalSeconds).ToString();
                    case ".idle":
                        return ((long)(DateTime.UtcNow - user.IdleTime).TotalSeconds).ToString();
                    default:
                        return asnum ? (i + 1).ToString() : nickCount.ToString();
                }
            }
            // Empty when the nick is absent from the nicklist or removed by the filters.
            return string.Empty;
        }

        internal static string EventNicks(Script script, List<string> parameters, ChannelModes channelMode, bool reverse)
        {
            // Returns the Nth nick, in nicklist order, whose channel modes fit channelMode, or the
            // number that fit when the index is 0; negative or non-numeric indices give empty.
            string chan = parameters[0];
            FormWindow wRef = WindowControl.FindWindow(chan, script.Server);
            if (wRef == null || wRef.Nicklist == null) return string.Empty;
            chan = wRef.WindowName; //accommodate for @id in the channel name
            int nickNumber = parameters[1].ToInt(-1);
            if (nickNumber < 0) return string.Empty;
            int count = 0;
            try
            {
                // A missing server or channel makes this indexer throw; the outer catch logs the
                // message through Tools.SDebug and the method still returns 0 or empty below.
                Channel channelRef = script.Server.Channels[chan];
                lock (channelRef.Users.SyncRoot)
                {
                    for (int i = 0; i < wRef.Nicklist.Items.Count; i++)
                    {
                        string item = IrcCore.StripPrefixfromNick(wRef.Nicklist.Items[i].Text, wRef.Server);
                        if (!channelRef.Users.ContainsKey(item)) continue;
                        try
                        {
                            ChannelUser user = channelRef.Users[item];
                            // Without reverse a user needs every flag in channelMode; with reverse
                            // only users whose combined mode value compares lower than channelMode
                            // are kept. A failure while reading the entry just skips that nick.
                            if ((!reverse && ((user.ChannelModes & channelMode) != channelMode)) ||
                                (reverse &&
                                 (user.ChannelModes >= channelMode))) //doesn't have all the modes we are looking for
                                continue;
                        }
                        catch
                        {
                            continue;
                        }
                        count++;
                        // The returned name is the prefix-stripped nicklist text, not the
                        // ChannelUser's Nick.
                        if (nickNumber == count) return item;
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.SDebug("EventNicks: " + ex.Message);
            }
            // Index 0 always ends here, since count is at least 1 whenever the return above is
            // checked, and gets the total.
            return nickNumber == 0 ? count.ToString() : string.Empty;
        }

        internal static string Notify(List<string> parameters, string property, Script script)
        {
            // Optional parameters[1] holds filter letters, in either case: 'n' keeps online
            // entries, 'f' offline ones; without it both are kept. An entry counts as online only
            // when the server is connected and its NotifyCache entry is marked Online.
            bool checkOn = parameters.Count < 2 || parameters[1].IndexOf("n", StringComparison.OrdinalIgnoreCase) > -1;
            bool checkOff = parameters.Count < 2 || parameters[1].IndexOf("f", StringComparison.OrdinalIgnoreCase) > -1;
            if (parameters[0].IsNumeric())
            {
                // Numeric first argument: 0 asks for a count, N for the Nth notify entry that
                // passes the filter, in NotifyList key order.
                int wh = parameters[0].ToInt(0);
                if (wh == 0)
                {
                    // With both filters the whole list size is returned without checking anyone's
                    // status; with just one, each entry is sorted into online or offline and that
                    // side's tally is returned.
                    if (checkOn && checkOff) return Notify2.NotifyList.Count.ToString();
                    int cOn = 0;
                    int cOff = 0;
                    foreach (string nKey in Notify2.NotifyList.Keys)
                    {
                        if (script.Server != null && script.Server.IsConnected && script.Server.NotifyCache.ContainsKey(nKey) && script.Server.NotifyCache[nKey].Online) cOn++;
                        else cOff++;
                    }
                    if (checkOn) return cOn.ToString();
                    // With neither 'n' nor 'f' in the flags nothing is returned here, and the loop
                    // below skips every entry, so the result is empty.
                    if (checkOff) return cOff.ToString();
                }
                int count = 0;
                foreach (string nKey in Notify2.NotifyList.Keys)
                {
                    bool on = script.Server != null && script.Server.IsConnected && script.Server.NotifyCache.ContainsKey(nKey) && script.Server.NotifyCache[nKey].Online;
                    if ((on && checkOn == false) || (!on && checkOff == false)) continue;
                    count++;
                    if (count != wh) continue;
                    // The property is matched as written here, but lower-cased in the nickname
                    // branch.
                    switch (property)
                    {
                        case ".ison":
                            return script.Server != null && script.Server.IsConnected && script.Server.NotifyCache.ContainsKey(nKey) && script.Server.NotifyCache[nKey].Online ? "$true" : "$false";
                        case ".note":
                            return Notify2.NotifyList[nKey].Note;
                        case ".sound":
                            // .sound maps the online sound setting: type 1 gives "beep", type 2
                            // the stored OnlineSound, anything else empty; .sound2 does the same
                            // for the offline setting.
                            switch (Notify2.NotifyList[nKey].OnlineSoundType)
                            {
                                case 1:
                                    return "beep";
                                case 2:
                                    return Notify2.NotifyList[nKey].OnlineSound;
                                default:
                                    return string.Empty;
                            }
                        case ".sound2":
                            switch (Notify2.NotifyList[nKey].OfflineSoundType)
                            {
                                case 1:
                                    return "beep";
                                case 2:
                                    return Notify2.NotifyList[nKey].OfflineSound;
                                default:
                                    return string.Empty;
                            }
                        case ".whois":
                            return Notify2.NotifyList[nKey].Whois ? "$true" : "$false";
                        case ".account":
                            // .account, .away, .awaymsg and .gecos come from the server's user
                            // table and are empty when the server is offline or the nick is not a
                            // key there, whatever its notify status.
                            return script.Server != null && script.Server.IsConnected && script.Server.Users.ContainsKey(nKey) ? script.Server.Users[nKey].AccountName : string.Empty;
                        case ".away":
                            return script.Server != null && script.Server.IsConnected && script.Server.Users.ContainsKey(nKey) ? script.Server.Users[nKey].IsAway ? "$true" : "$false" : string.Empty;
                        case ".awaymsg":
                            return script.Server != null && script.Server.IsConnected && script.Server.Users.ContainsKey(nKey) ? script.Server.Users[nKey].AwayMessage : string.Empty;
                        case ".gecos":
                            return script.Server != null && script.Server.IsConnected && script.Server.Users.ContainsKey(nKey) ? script.Server.Users[nKey].RealName : string.Empty;
                        case ".addr":
                            // .addr returns the Hostname cached for the nick, and only while that
                            // entry is online.
                            return script.Server != null && script.Server.IsConnected && script.Server.NotifyCache.ContainsKey(nKey) && script.Server.NotifyCache[nKey].Online ? script.Server.NotifyCache[nKey].Hostname : string.Empty;
                        case ".network":
                            return Notify2.NotifyList[nKey].Network;
                        default:
                            return nKey;
                    }
                }
            }
            else // nick specified
            {
                // Nickname branch: every filtered entry up to and including the match is counted,
                // so the default property returns the nick's 1-based position among filtered
                // entries; a nick that is filtered out or absent yields empty.
                int count = 0;
                foreach (string nKey in Notify2.NotifyList.Keys)
                {
                    bool on = script.Server != null && script.Server.IsConnected && script.Server.NotifyCache.ContainsKey(nKey) && script.Server.NotifyCache[nKey].Online;
                    if ((on && checkOn == false) || (!on && checkOff == false)) continue;
                    count++;
                    if (!Strings.Compare(nKey, parameters[0], true)) continue;
                    // This branch knows fewer properties; others, such as .sound2 or .account,
                    // fall to the default and return the position.
                    switch (property.ToLowerInvariant())
                    {
                        case ".ison":
                            return script.Server != null && script.Server.IsConnected && script.Server.NotifyCache.ContainsKey(nKey) && script.Server.NotifyCache[nKey].Online ? "$true" : "$false";
                        case ".note":
                            return Notify2.NotifyList[nKey].Note;
                        case ".sound":
                            switch (Notify2.NotifyList[nKey].OnlineSoundType)
                            {
                                case 1:
                                    return "beep";
                                case 2:
                                    return Notify2.NotifyList[nKey].OnlineSound;
                                default:
                                    return string.Empty;
                            }
                        case ".whois":
                            return Notify2.NotifyList[nKey].Whois ? "$true" : "$false";
                        case ".addr":
                            return script.Server != null && script.Server.IsConnected && script.Server.NotifyCache.ContainsKey(nKey) && script.Server.NotifyCache[nKey].Online ? script.Server.NotifyCache[nKey].Hostname : string.Empty;
                        case ".network":
                            return Notify2.NotifyList[nKey].Network;
                        default:
                            return count.ToString();
                    }
                }
            }
            return string.Empty;
        }

        internal static string SNick(Script script, List<string> parameters)
        {
            // parameters[0] names the window. Without parameters[1], wh is -1 and all selected
            // nicks are returned; 0 returns the selection count and N the Nth selected nick. A
            // non-numeric index becomes 0.
            int wh = parameters.Count > 1 ? parameters[1].ToInt(0) : -1;
            if (script.Server == null) return string.Empty;
            string tgt = parameters[0];
            if (tgt.StartsWith("@", StringComparison.Ordinal) && Num.IsIntNumeric(tgt.Substring(1)))
            {
                FormWindow w = WindowControl.FindFormWindowById(Num.ToInt(tgt.Substring(1), 0));
                if (w != null && w.WindowType == WindowType.Channel && w.Server == script.Server)
                    tgt = w.WindowName;
            }
            // Nicklist boxes are looked up by window name and server name joined with '¦', so the
            // key is specific to this script's server.
            tgt = tgt + "¦" + script.Server.Name;
            NicklistBox listBox = WindowControl.GetListBox(tgt);
            if (listBox != null)
            {
                if (wh == -1)
                {
                    StringBuilder sb = new StringBuilder();
                    // Selected indices outside the item range are skipped; each name is stripped
                    // of its prefix and the trailing comma is removed, giving for example "al,bo".
                    for (int i = 0; i < listBox.SelectedIndices.Count; i++)
                    {
                        if (listBox.SelectedIndices[i] <= -1 || listBox.SelectedIndices[i] >= listBox.Items.Count) continue;
                        sb.Append(IrcCore.StripPrefixfromNick(listBox.Items[listBox.SelectedIndices[i]].Text, script.Server));
                        sb.Append(',');
                    }
                    if (sb.Length > 0 && sb[sb.Length - 1] == ',') sb.Remove(sb.Length - 1, 1);
                    return sb.ToString();
                }
                if (wh == 0)
                {
                    return listBox.SelectedIndices.Count.ToString();
                }
                int whi = wh - 1;
                // For index 1 with nothing in SelectedIndices, the single SelectedIndex is used
                // instead when it points at a valid row.
                if (whi == 0 && listBox.SelectedIndices.Count == 0 && listBox.Items.Count > 0 && listBox.SelectedIndex > -1 && listBox.SelectedIndex < listBox.Items.Count)
                {
                    return IrcCore.StripPrefixfromNick(listBox.Items[listBox.SelectedIndex].Text, script.Server);
                }
                if (whi > -1 && whi < listBox.SelectedIndices.Count)
                {
                    if (listBox.SelectedIndices[whi] <= -1 || listBox.SelectedIndices[whi] >= listBox.Items.Count) return string.Empty;
                    return IrcCore.StripPrefixfromNick(listBox.Items[listBox.SelectedIndices[whi]].Text, script.Server);
                }
            }
            // No box found, or an index past the selection: "0" for a count request, empty
            // otherwise.
            return wh == 0 ? "0" : string.Empty;
        }

        internal static string SNicks(Script script)
        {
            // Builds the same comma-joined selection as SNick without an index, but finds the box
            // from the script's own Window; a missing box or selection gives empty.
            NicklistBox list = WindowControl.GetListBox(script.Window);
            if (list != null && list.SelectedIndices != null)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < list.SelectedIndices.Count; i++)
                {
                    if (list.SelectedIndices[i] <= -1 || list.SelectedIndices[i] >= list.Items.Count) continue;
                    sb.Append(IrcCore.StripPrefixfromNick(list.Items[list.SelectedIndices[i]].Text, script.Server));
                    sb.Append(',');
                }
                if (sb.Length > 0 && sb[sb.Length - 1] == ',') sb.Remove(sb.Length - 1, 1);
                return sb.ToString();
            }
            return string.Empty;
        }

        internal static string Trust(List<string> parameters)
        {
            // The index comes from parameters[0] through Num.ExtractNumber and ToInt with 0 as the
            // fallback; 0 returns how many DCC hosts are stored.
            int wh = Num.ToInt(Num.ExtractNumber(parameters[0]), 0);
            if (wh == 0) return Dcc.DccHosts.Count.ToString();
            // Other values are 1-based: "2" reads DccHosts[1], and anything past the end, or below
            // 1, gives empty.
            wh -= 1;
            if (wh > -1 && Dcc.DccHosts.Count > 0 && wh < Dcc.DccHosts.Count) return Dcc.DccHosts[wh];
            return string.Empty;
        }

        /// <summary>
        /// Returns the last user, in Users enumeration order, whose Mask matches the wildcard
        /// pattern, skipping users with no channel or no host, and null when none match. The loop
        /// does not stop at the first hit, so later matches replace earlier ones; it runs under the
        /// Users lock like the Ial scans.
        /// </summary>
        private static User GetUser(Server server, string pattern)
        {
            Regex rMask = MetaRegexExt.WildCard(pattern, true);
            User nUser = null;
            lock (server.Users.SyncRoot)
            {
                foreach (string usKey in server.Users.Keys)
                {
                    User user = server.Users[usKey]; //Get User object
                    if (user.Channels.Count == 0) continue; //Fix ghosted usernames in $ial count
                    if (string.IsNullOrEmpty(user.Host)) continue;
                    string uniq = user.Mask;
                    if (rMask.IsMatch(uniq)) nUser = user; //Match rMask against pretty mask
                }
            }
            return nUser;
        }
    }
}
