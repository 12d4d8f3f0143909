/*
 * Keeps an in-memory user list that maps address masks to lists of access-level strings plus
 * free-text info, and implements the script commands and identifiers that read and change it.
 * LoadUsers fills Userlist from the users file, or from a compressed copy already held in
 * Scripting.LoadedOtherBytes, with one "levels:address info" line per user. Auser, Guser, Iuser,
 * Ruser and Rlevel change entries and set writeUserAccess. WriteUsers later writes the list back
 * only when that flag is set. Both loading and writing end with ClearUserAccessCache, so every
 * user's cached access level is reset and nicklists redraw. Stored levels may carry a leading "=",
 * which each method strips or honours in its own way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Scripting.Classes
{
    internal static class UserAccessLevels
    {
        /// <summary>
        /// Fallback level, held as a number but compared as a string. It is returned for users who
        /// are not in the list, and Dlevel can change and persist it.
        /// </summary>
        internal static int DefaultLevel = 1;

        /// <summary>
        /// Decides whether a mask holds the requested level, and returns the matching stored level
        /// in ulevel. Only the first Userlist key that matches the mask is examined. If none of
        /// that key's levels qualifies, the result is false and later keys are not tried. Example
        /// with DefaultLevel 1 and stored levels ["5","op"]: a request for "3" succeeds through the
        /// numeric test with ulevel "5". A request for "+3" fails, because "+" turns off the
        /// numeric test and neither "5" nor "op" equals "3".
        /// </summary>
        internal static bool CheckAccessLevel(this string level, string mask, out string ulevel)
        {
            // Preset so callers get the default level whenever no stored level is matched.
            ulevel = UserAccessLevels.DefaultLevel.ToString(CultureInfo.CurrentCulture);
            bool operators = false;

            // A leading "+" asks for an exact level only. It turns off both the numeric "at least"
            // test and the default-level fallback further down.
            if (level.StartsWith("+", StringComparison.Ordinal)) {
                operators = true;
                level = level.Substring(1);
            }

            foreach (string key in Userlist.Keys) {
                if (Strings.IsMatch(key, mask)) {
                    for (int x = 0; x < Userlist[key].Levels.Count; x++) {
                        string l = Userlist[key].Levels[x];
                        // A "*" request accepts whatever the first stored level is. A matched key
                        // with no levels at all still returns false.
                        if (level.StartsWith("*", StringComparison.Ordinal)) {
                            ulevel = l;
                            return true;
                        }
                        if (Strings.Compare(l, level, true)) {
                            ulevel = l;
                            return true;
                        }
                        // Numeric comparison applies only when both the request and the stored
                        // level are integers. For example, a stored "10" satisfies a request for
                        // "5".
                        if (!operators && Num.IsIntNumeric(level) && Num.IsIntNumeric(l)) {
                            int intlevel = Num.ToInt(level, 1);
                            if (Num.ToInt(l, 1) >= intlevel) {
                                ulevel = l;
                                return true;
                            }
                        }
                    }
                    // The first matching key decides the result, even when it grants nothing.
                    return false;
                }
            }
            // From here on the mask matched no key. "*" still succeeds, with ulevel left at the
            // default.
            if (level.StartsWith("*", StringComparison.Ordinal)) {
                return true;
            }
            if (!operators) {
                // An unlisted user holds only the default level, so a request succeeds only when
                // it is exactly that number.
                return Strings.Compare(level, UserAccessLevels.DefaultLevel.ToString(CultureInfo.CurrentCulture), false);
            }
            return false;
        }

        /// <summary>
        /// With a numeric second argument, sets DefaultLevel and saves it under Misc/DefaultLevel.
        /// It always reports the current value, which also makes it usable as a plain query.
        /// </summary>
        internal static void Dlevel(string[] param, string window, bool quiet)
        {
            if (param.Length > 1 && Num.IsIntNumeric(param[1])) {
                UserAccessLevels.DefaultLevel = Num.ToInt(param[1], 1);
                Files.SaveConfig("Misc", "DefaultLevel", UserAccessLevels.DefaultLevel.ToString(CultureInfo.CurrentCulture));
            }
            Scripting.ClientMessage(string.Format(Language.RemoteDefaultUserlevelIs, UserAccessLevels.DefaultLevel), window, false, quiet);
        }

        /// <summary>
        /// Adds a user by nick instead of by mask: the ban type turns the nick's known ident and
        /// host into an address, and the work is then handed to Auser.
        /// </summary>
        internal static void Guser(string[] param, string window, bool quiet, Core.Server server, Script script, int line)
        {
            if (server == null || (server.IsConnected == false)) {
                Scripting.ShowScriptError(script, "/guser: " + Language.NotConnectedToAServer, line);
                return;
            }

            int index = 1;
            string opts = string.Empty;
            // An optional leading "-" argument holds flags, which are passed unchanged to Auser.
            if (index < param.Length && string.IsNullOrEmpty(param[index]) == false && param[index][0] == '-') {
                opts = param[index];
                index++;
            }

            // Both the level list and the nick must be present after the optional flags.
            if (index + 1 >= param.Length) {
                Scripting.ShowScriptError(script, "/guser: " + Language.InsufficientParameters, line);
                return;
            }

            string addresses = param[index];
            index++;

            // User exists and we have their information
            string nick = param[index];
            index++;
            // When the nick or its host is unknown, the user cannot be added yet. The code records
            // the nick, the command name, every argument after the command and the quiet flag in
            // server.Userhosts, marks UserhostSent, and sends a USERHOST query. It then returns
            // without changing the list.
            if (server.Users.ContainsKey(nick) == false || string.IsNullOrEmpty(server.Users[nick].Host)) {
                Core.Server.UserHostStruct u = default(Core.Server.UserHostStruct);
                u.Nick = nick;
                u.Command = "guser";
                u.Parameters = string.Join(" ", param, 1, param.Length - 1);
                u.Quiet = quiet;
                server.Userhosts.Add(u);
                server.UserhostSent = true;
                server.SendRaw("USERHOST " + nick, false, true);
                return;
            }

            int bantype = -1;
            // An optional numeric argument after the nick selects the ban type. Otherwise -1 is
            // passed to GetBanType.
            if (index < param.Length && Num.IsIntNumeric(param[index])) {
                bantype = Num.ToInt(param[index], -1);
                index++;
            }

            string info = string.Join(" ", param, index, param.Length - index);
            string address = ServerOptions.GetBanType(bantype, server.Users[nick].Nick, server.Users[nick].Ident, server.Users[nick].Host, server);

            // Rebuilds an /auser line and splits it with RemoveEmptyEntries, so an empty opts does
            // not leave an empty element. For example, levels "5" with address "*!*@host" and no
            // flags become ["/auser","5","*!*@host"].
            Auser(("/auser " + opts + " " + addresses + " " + address + " " + info).TrimEnd().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries), window, quiet, script, line);
        }

        /// <summary>
        /// Adds a user, or changes an existing one, under the key built from the address. Without
        /// the "a" flag, an existing entry is dropped and replaced by a new one. With the flag, the
        /// new levels are merged into the existing entry and its info is kept unless new info is
        /// given.
        /// </summary>
        internal static void Auser(string[] param, string window, bool quiet, Script script, int line)
        {
            int index = 1;
            bool replace = false;
            // Every character of a "-" argument is scanned. Only "a" has an effect; other letters
            // are accepted and ignored.
            if (index < param.Length && string.IsNullOrEmpty(param[index]) == false && param[index][0] == '-') {
                for (int i = 0; i < param[index].Length; i++) {
                    if (param[index][i] == 'a') {
                        replace = true;
                    }
                }
                index++;
            }

            // Requires a level list and an address after the optional flags. Any further words
            // become the info.
            if (index + 1 >= param.Length) {
                Scripting.ShowScriptError(script, param[0] + ": " + Language.InsufficientParameters, line);
                return;
            }

            // The list is marked dirty before the change is made. Every path past this point
            // changes Userlist.
            writeUserAccess = true;

            // Every level after the first gets a "=" prefix. For example, "5,op,=vip" becomes
            // ["5","=op","=vip"]. The first level keeps its form, and insertlevel records whether
            // it lacked a "=".
            List<string> levels = new List<string>(param[index].Split(','));
            bool insertlevel = !param[index].StartsWith("=", StringComparison.Ordinal);
            if (levels.Count > 1) {
                for (int i = 1; i < levels.Count; i++) {
                    levels[i] = levels[i].StartsWith("=", StringComparison.Ordinal) == false ? "=" + levels[i] : levels[i];
                }
            }
            index++;

            string address = param[index];
            index++;
            string info = string.Join(" ", param, index, param.Length - index);
            // see if the user already exists in the list, if so update it.
            bool alreadyExists = false;
            string findaddress = address;
            // An address without "!" is treated as a nick and widened to "nick!*@*". This is the
            // same key form that LoadUsers uses.
            if (findaddress.IndexOf("!", StringComparison.Ordinal) == -1) {
                findaddress += "!*@*";
            }
            foreach (string key in Userlist.Keys) {
                ListItem item = Userlist[key];
                if (item != null && Strings.Compare(key, findaddress, true)) {
                    if (replace == false) {
                        // Without "a", the old entry is removed and the loop stops. alreadyExists
                        // stays false, so a new entry is created below. Breaking right away also
                        // avoids changing the dictionary while it is still being enumerated.
                        Userlist.Remove(key);
                        break;
                    }

                    // When the first new level is a plain level, every existing level that differs
                    // from it gets a "=" prefix, so only the new first level stays unprefixed.
                    if (insertlevel) {
                        for (int i = 0; i < item.Levels.Count; i++) {
                            if (levels.Count > 0 && Strings.Compare(item.Levels[i], levels[0], true) == false) {
                                item.Levels[i] = item.Levels[i].StartsWith("=", StringComparison.Ordinal) == false ? "=" + item.Levels[i] : item.Levels[i];
                            }
                        }
                    }

                    // Walking backwards while inserting at index 0 keeps the new levels in their
                    // given order, ahead of the old ones. Levels already present are skipped. For
                    // example, old ["3"] plus new ["5","=op"] gives ["5","=op","=3"].
                    for (int i = levels.Count - 1; i > -1; i--) {
                        if (item.Levels.Contains(levels[i]) == false) {
                            item.Levels.Insert(0, levels[i]);
                        }
                    }
                    if (string.IsNullOrEmpty(info)) {
                        info = item.Info;
                    }
                    item.Info = info;
                    item.Address = address;

                    // Stores the changed item again under the same key. The break that follows
                    // keeps the enumeration from continuing over the changed dictionary.
                    UserAccessLevels.Userlist.Remove(key);
                    UserAccessLevels.Userlist.Add(key, item);
                    alreadyExists = true;
                    break;
                }
            }

            if (alreadyExists == false) {
                // New entries use the widened key, but Address keeps the form the caller typed.
                Userlist.Add(findaddress, new ListItem() { Address = address, Info = info, Levels = levels });
            }
            Scripting.ClientMessage(alreadyExists == false ? string.Format(Language.Added0ToUserList, address) : string.Format(Language.AddedLevelsToUser, address), window, false, quiet);
        }

        /// <summary>
        /// Replaces the info text of the user whose key matches the address. Giving no text clears
        /// it. Nothing is marked dirty and no message is shown when no user matches.
        /// </summary>
        internal static void Iuser(string[] param, string window, bool quiet, Script script, int line)
        {
            if (param.Length < 2) {
                Scripting.ShowScriptError(script, "/iuser: " + Language.InsufficientParameters, line);
                return;
            }

            string address = param[1];
            string info = string.Join(" ", param, 2, param.Length - 2);
            // search and  update user info
            bool didupdate = false;
            string searchaddress = address;
            if (searchaddress.IndexOf("!", StringComparison.Ordinal) == -1) {
                searchaddress += "!*@*";
            }
            foreach (string key in Userlist.Keys) {
                ListItem item = Userlist[key];
                if (item != null && Strings.Compare(key, searchaddress, true)) {
                    item.Info = info;
                    didupdate = true;
                    writeUserAccess = true;
                    break;
                }
            }

            if (!didupdate) {
                return;
            }
            Scripting.ClientMessage(string.Format(Language.UpdatedInfoForUser, address), window, false, quiet);
        }

        /// <summary>
        /// Removes levels from a user, or removes the user entirely. The address can also be a
        /// nick, turned into a mask through a ban type.
        /// </summary>
        internal static void Ruser(string[] param, string window, bool quiet, Core.Server server, Script script, int line)
        {
            if (param.Length < 2) {
                Scripting.ShowScriptError(script, "/ruser: " + Language.InsufficientParameters, line);
                return;
            }

            string[] levels = new string[0];
            string address;
            int bantype = -1;
            bool removeall = false;
            // The argument count decides the form. With three arguments, a numeric third argument
            // means "address bantype", and anything else means "levels address". With four or more
            // arguments, any words after the fourth are ignored.
            switch (param.Length) {
                // /ruser <address>
                case 2:
                    removeall = true;
                    address = param[1];
                    break;
                // /ruser <address> <bantype>
                // /ruser <level> <address>
                case 3:
                    if (Num.IsIntNumeric(param[2])) {
                        address = param[1];
                        bantype = Num.ToInt(param[2], -1);
                    } else {
                        levels = param[1].Split(',');
                        address = param[2];
                    }
                    break;
                // /ruser <level> <address> <bantype>
                default:
                    levels = param[1].Split(',');
                    address = param[2];
                    bantype = Num.ToInt(param[3], -1);
                    break;
            }

            // When a ban type is given, the address argument is a nick. It must be known on a
            // connected server, otherwise a USERHOST query is queued the same way as in Guser.
            if (bantype > -1) {
                if (server == null || (server.IsConnected == false)) {
                    Scripting.ShowScriptError(script, "/ruser: " + Language.NotConnectedToAServer, line);
                    return;
                }

                if (server.Users.ContainsKey(address) == false) {
                    Core.Server.UserHostStruct u = default(Core.Server.UserHostStruct);
                    u.Nick = address;
                    u.Command = "ruser";
                    u.Parameters = string.Join(" ", param, 1, param.Length - 1);
                    u.Quiet = quiet;
                    server.Userhosts.Add(u);
                    server.UserhostSent = true;
                    server.SendRaw("USERHOST " + address, false, true);
                    return;
                }
                address = ServerOptions.GetBanType(bantype, server.Users[address].Nick, server.Users[address].Ident, server.Users[address].Host, server);
            }

            bool alreadyExists = false;
            string findaddress = address;
            if (findaddress.IndexOf("!", StringComparison.Ordinal) == -1) {
                findaddress += "!*@*";
            }
            foreach (string key in UserAccessLevels.Userlist.Keys) {
                ListItem item = Userlist[key];
                if (item != null && Strings.Compare(key, findaddress, true)) {
                    // Loop through the remove levels and remove from the users levels
                    for (int remlevel = 0; remlevel < levels.Length; remlevel++) {
                        string remlevelitem = levels[remlevel].StartsWith("=", StringComparison.Ordinal) ? levels[remlevel].Substring(1) : levels[remlevel];
                        for (int level = 0; level < item.Levels.Count; level++) {
                            string levelitem = item.Levels[level].StartsWith("=", StringComparison.Ordinal) ? item.Levels[level].Substring(1) : item.Levels[level];
                            if (Strings.Compare(remlevelitem, levelitem, true)) {
                                item.Levels.RemoveAt(level);
                                level--;
                            }
                        }
                    }

                    // A user left with no levels is removed completely instead of being kept as an
                    // empty entry.
                    if (item.Levels.Count == 0) {
                        removeall = true;
                    }

                    if (removeall) {
                        Userlist.Remove(key);
                    }
                    alreadyExists = true;
                    // The list is marked dirty whenever a user matched, even if no level was
                    // actually removed.
                    writeUserAccess = true;
                    break;
                }
            }

            if (!alreadyExists) {
                Scripting.ClientMessage(Language.NoSuchUserInUserlist, window, false, quiet);
                return;
            }
            Scripting.ClientMessage(removeall ? string.Format(Language.Removed0FromUserlist, address) : string.Format(Language.UpdatedInfoForUser, address), window, false, quiet);
        }

        /// <summary>
        /// Strips one level from every user in the list. The "r" flag makes stored "=level" entries
        /// match as well. Users left with no levels are removed, and the message counts the users
        /// that had a matching level.
        /// </summary>
        internal static void Rlevel(string[] param, string window, bool quiet, Script script, int line)
        {
            int index = 1;
            bool removeall = false;
            if (index < param.Length && string.IsNullOrEmpty(param[index]) == false && param[index][0] == '-') {
                for (int i = 0; i < param[index].Length; i++) {
                    if (param[index][i] == 'r') {
                        removeall = true;
                    }
                }
                index++;
            }

            if (index >= param.Length) {
                Scripting.ShowScriptError(script, "/rlevel: " + Language.InsufficientParameters, line);
                return;
            }

            string ulevel = param[index];
            int totalremoved = 0;
            CsList removeditems = new CsList();
            // The list is marked dirty before scanning, even when nothing ends up matching.
            writeUserAccess = true;

            foreach (string key in Userlist.Keys) {
                ListItem item = Userlist[key];
                if (item != null) {
                    bool doremove = false;
                    // Builds each user's surviving levels instead of removing in place. A user
                    // with no surviving levels, including one that had none to begin with, is
                    // queued for removal.
                    List<string> removelist = new List<string>();
                    for (int i = 0; i < item.Levels.Count; i++) {
                        //Check if this item is a match
                        string level = item.Levels[i];
                        if (removeall) {
                            level = level.StartsWith("=", StringComparison.Ordinal) ? level.Substring(1) : level;
                        }
                        if (Strings.Compare(level, ulevel, true)) {
                            doremove = true;
                        } else {
                            removelist.Add(item.Levels[i]);
                        }
                    }
                    if (doremove) {
                        totalremoved++;
                    }

                    if (removelist.Count > 0) {
                        item.Levels = removelist;
                    } else {
                        removeditems.Add(key);
                    }
                }
            }

            // Remove any users that no longer have any levels
            for (int i = 0; i < removeditems.Count; i++) {
                Userlist.Remove(removeditems[i]);
            }

            Scripting.ClientMessage(totalremoved > 0 ? string.Format(Language.RemovedLevelsFrom0Users, totalremoved) : Language.NoUsersInUserlistMatchedRemoved, window, false, quiet);
        }

        /// <summary>
        /// Prints the formatted entries whose levels meet a comparison. A user is printed at most
        /// once, at the first level that qualifies.
        /// </summary>
        internal static void Ulist(string[] param, string window, Script script, int line)
        {
            if (param.Length < 2) {
                Scripting.ShowScriptError(script, "/ulist: " + Language.InsufficientParameters, line);
                return;
            }
            string level = param[1];

            // Setup search operators
            string operators = "=";
            // The two-character operators are tested before ">" and "<", so ">=5" is not read as
            // ">" followed by "=5". With no operator, "=" is used.
            if (level.StartsWith(">=", StringComparison.Ordinal)) {
                operators = ">=";
                level = level.Substring(2);
            } else if (level.StartsWith("<=", StringComparison.Ordinal)) {
                operators = "<=";
                level = level.Substring(2);
            } else if (level.StartsWith("=", StringComparison.Ordinal)) {
                operators = "=";
                level = level.Substring(1);
            } else if (level.StartsWith(">", StringComparison.Ordinal)) {
                operators = ">";
                level = level.Substring(1);
            } else if (level.StartsWith("<", StringComparison.Ordinal)) {
                operators = "<";
                level = level.Substring(1);
            }

            Scripting.ClientMessage(Language.RemoteUsersList, window, false, false);
            foreach (string key in UserAccessLevels.Userlist.Keys) {
                ListItem item = Userlist[key];
                if (item != null) {
                    for (int i = 0; i < item.Levels.Count; i++) {
                        // Stored "=" prefixes are stripped for the comparison, but the original
                        // string is still checked below to treat prefixed levels specially.
                        string l = item.Levels[i].StartsWith("=", StringComparison.Ordinal) ? item.Levels[i].Substring(1) : item.Levels[i];
                        //Check if this item is a match
                        if (Strings.Compare(operators, "=", false)) {
                            if (!Strings.Compare(l, level, true)) {
                                continue;
                            }
                            Scripting.ClientMessage(item.Formatted, window, false, false);
                            break;
                        }
                        // Ordering operators only compare levels where both sides are integers.
                        // Text levels are skipped.
                        if (!Num.IsIntNumeric(level) || !Num.IsIntNumeric(l)) {
                            continue;
                        }
                        int uLevel = Num.ToInt(l, 0);
                        int compareLevel = Num.ToInt(level, 0);
                        // Greater than or equal / less than or equal
                        if (Strings.Compare(operators, ">=", false)) {
                            // With ">=", an equal level passes only when it is stored without "=".
                            // With "<=", an equal level passes only when it carries "=". Levels
                            // that are strictly greater or smaller pass either way.
                            if (uLevel == compareLevel && item.Levels[i].StartsWith("=", StringComparison.Ordinal)) {
                                continue;
                            }
                            if (uLevel >= compareLevel) {
                                Scripting.ClientMessage(item.Formatted, window, false, false);
                                break;
                            }
                        }

                        if (Strings.Compare(operators, "<=", false)) {
                            if (uLevel == compareLevel && item.Levels[i].StartsWith("=", StringComparison.Ordinal) == false) {
                                continue;
                            }
                            if (uLevel <= compareLevel) {
                                Scripting.ClientMessage(item.Formatted, window, false, false);
                                break;
                            }
                        }

                        if (Strings.Compare(operators, "<", false) && uLevel < compareLevel) {
                            Scripting.ClientMessage(item.Formatted, window, false, false);
                            break;
                        }

                        if (Strings.Compare(operators, ">", false) && uLevel > compareLevel) {
                            Scripting.ClientMessage(item.Formatted, window, false, false);
                            break;
                        }
                    }
                }
            }
            Scripting.ClientMessage(Language.EndIOfUsersList, window, false, false);
        }

        /// <summary>
        /// Identifier that returns the comma-joined levels of the first user whose address matches
        /// the given pattern in either direction. It returns DefaultLevel for a blank argument or
        /// when no user matches. The levels are returned with any "=" prefixes kept.
        /// </summary>
        internal static string Level(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0].Trim(' '))) {
                return UserAccessLevels.DefaultLevel.ToString(CultureInfo.CurrentCulture);
            }
            string format = Strings.FormatPattern(parameters[0]);
            foreach (string key in Userlist.Keys) {
                ListItem item = Userlist[key];
                if (item != null) {
                    string format2 = Strings.FormatPattern(item.Address);
                    if (Strings.IsMatch(format, format2) || Strings.IsMatch(format2, format)) {
                        return string.Join(",", item.Levels.ToArray());
                    }
                }
            }
            return UserAccessLevels.DefaultLevel.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Identifier that returns the Nth user matching an address, optionally filtered by an
        /// exact level. With two arguments the second is N. With three, they are the level and N.
        /// Any other count uses N = 1 with no level filter. N of 0, including a non-numeric N in
        /// the two-argument form, returns the number of matches instead. For example, with three
        /// matches and N = 2, the second match is used.
        /// </summary>
        internal static string Ulist(List<string> parameters, string property)
        {
            string address = Strings.FormatPattern(parameters[0]);
            string level = string.Empty;
            int total = 1;
            switch (parameters.Count) {
                case 2:
                    total = Num.ToInt(parameters[1], 0);
                    break;
                case 3:
                    level = parameters[1];
                    total = Num.ToInt(parameters[2], 1);
                    break;
            }

            int found = 0;
            ListItem item = null;

            foreach (string key in Userlist.Keys) {
                ListItem x = Userlist[key];
                if (x != null) {
                    string address2 = Strings.FormatPattern(x.Address);
                    if (Strings.IsMatch(address, address2) || Strings.IsMatch(address2, address)) {
                        // The level filter compares whole stored strings, so "=op" does not match
                        // "op" here.
                        if (parameters.Count == 3) {
                            bool levelmatch = false;
                            List<string> tmplevel = new List<string>(x.Levels);
                            for (int i = 0; i < tmplevel.Count; i++) {
                                if (Strings.Compare(tmplevel[i], level, true)) {
                                    levelmatch = true;
                                    break;
                                }
                            }
                            if (levelmatch == false) {
                                continue;
                            }
                        }
                        found++;
                        // Counting continues after the Nth match so that found ends up as the full
                        // total, which only the N = 0 case uses.
                        if (total != 0 && found == total) {
                            item = x;
                        }
                    }
                }
            }

            if (total == 0) {
                return found.ToString(CultureInfo.CurrentCulture);
            }
            if (item == null) {
                return string.Empty;
            }
            if (Strings.Compare(property, ".info", true)) {
                return item.Info;
            }
            // ".info" returns the info. An empty property returns the address, and any other
            // property gives an empty string.
            return string.IsNullOrEmpty(property) ? item.Address : string.Empty;
        }

        /// <summary>
        /// One user entry. Formatted produces the same "levels:address info" line that ParseItem
        /// reads back, with the trailing space trimmed when there is no info.
        /// </summary>
        private sealed class ListItem
        {
            internal string Address;
            internal string Info;
            internal string Formatted => (string.Join(",", Levels.ToArray()) + ":" + Address + " " + Info).TrimEnd();
            internal List<string> Levels = new List<string>();
        }

        /// <summary>
        /// Collects the levels of every key that matches the mask, in key order. Duplicates across
        /// several matching keys are kept.
        /// </summary>
        internal static CsList CheckAccessLevel(string mask)
        {
            CsList ul = new CsList();
            foreach (string key in Userlist.Keys) {
                if (Strings.IsMatch(key, mask)) {
                    for (int i = 0; i < Userlist[key].Levels.Count; i++) {
                        ul.Add(Userlist[key].Levels[i]);
                    }
                }
            }
            return ul;
        }

        /// <summary>
        /// Writes the user list to the users file only when a change has been marked. Script
        /// monitoring is paused around the write and resumed afterwards.
        /// </summary>
        internal static void WriteUsers()
        {
            if (writeUserAccess == false) {
                return;
            }
            MonitorScripts.Pause();
            StringBuilder list = new StringBuilder();
            foreach (string key in Userlist.Keys) {
                var item = Userlist[key];
                if (item == null) {
                    continue;
                }
                list.Append(item.Formatted);
                list.Append(Environment.NewLine);
            }
            // Drops the cached compressed copy of the file, so that the next LoadUsers reads what
            // was just written instead of the old contents.
            if (Scripting.LoadedOtherBytes.ContainsKey(Scripting.UsersFile)) {
                Scripting.LoadedOtherBytes.Remove(Scripting.UsersFile);
            }
            // The trailing line break is trimmed, and the file is written without a byte-order
            // mark. The dirty flag is cleared only after the write.
            Files.WriteFileNoBom(Scripting.UsersFile, list.ToString().TrimEnd(Environment.NewLine.ToCharArray()), false);
            writeUserAccess = false;
            ClearUserAccessCache();
            MonitorScripts.Resume();
        }

        /// <summary>
        /// Rebuilds Userlist from the file, or from its compressed copy when one is already held.
        /// On a read error it returns early, leaving the current list untouched.
        /// </summary>
        internal static void LoadUsers(string file)
        {
            var setlines = new List<string>();
            if (Scripting.LoadedOtherBytes.ContainsKey(file)) {
                string value = Strings.DeCompressString(Scripting.LoadedOtherBytes[file]);
                if (string.IsNullOrEmpty(value) == false) {
                    setlines.AddRange((value.Split(new[] { Environment.NewLine }, StringSplitOptions.None)));
                }
            } else {
                setlines = Files.ReadFileInternal(file, out bool error);
                if (error) {
                    return;
                }
                // Keeps a compressed copy of the lines just read, so later loads of the same file
                // skip the disk.
                Scripting.LoadedOtherBytes.Add(file, Strings.CompressString(string.Join(Environment.NewLine, setlines.ToArray())));
            }
            // Parsing starts from an empty list. Lines with no ":" in their first word are
            // skipped. When two lines widen to the same key, the first line wins.
            Userlist.Clear();
            for (int line = 0; line < setlines.Count; line++) {
                ListItem item = ParseItem(setlines[line]);
                if (item != null) {
                    string address = item.Address;
                    if (address.IndexOf("!", StringComparison.Ordinal) == -1) {
                        address += "!*@*";
                    }
                    if (!UserAccessLevels.Userlist.ContainsKey(address)) {
                        UserAccessLevels.Userlist.Add(address, item);
                    }
                }
            }
            ClearUserAccessCache();
        }

        /// <summary>
        /// Resets the cached access level of every user on every server and invalidates every
        /// nicklist, so any level shown there is worked out again from the current list.
        /// </summary>
        internal static void ClearUserAccessCache()
        {
            foreach (Core.Server server in Options.Options.MainForm.IrcCore.Servers.Values) {
                foreach (Core.User user in server.Users.Values) {
                    user.CachedAccessLevel = false;
                }
            }
            foreach (GUI.FormWindow window in IRC.Client.WindowControl.Windows) {
                if (window.Nicklist != null) {
                    window.Nicklist.Invalidate();
                }
            }
        }

        private static ListItem ParseItem(string line)
        {
            string[] raw = line.Split(' ');
            if (raw.Length == 0) {
                return null;
            }
            int lpos = raw[0].IndexOf(":", StringComparison.Ordinal);
            if (lpos < 0) {
                return null;
            }
            ListItem item =
                new ListItem {
                    Address = raw[0].Substring(lpos + 1),
                    Levels = new List<string>(raw[0].Substring(0, lpos).Split(',')),
                    Info = string.Join(" ", raw, 1, raw.Length - 1)
                };
            return item;
        }

        /// <summary>
        /// Keys are addresses widened with "!*@*" when they lack "!", compared with
        /// OrdinalIgnoreCase, so keys that differ only in case collide.
        /// </summary>
        private static readonly Dictionary<string, ListItem> Userlist = new Dictionary<string, ListItem>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Dirty flag set by the commands that change the list and cleared by WriteUsers.
        /// </summary>
        private static bool writeUserAccess;
    }
}
