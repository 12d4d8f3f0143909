/*
 * Keeps an in-memory contact list loaded from addrbk.ini, answers script lookups against it, and
 * drives the /abook and /uwho commands. LoadUsers replaces Users from the file. AbookIdent then
 * filters those contacts with a wildcard on the nick and returns one field, one note line, a note
 * count or a match count. AbookCmd turns switch letters into calls on the main form's address book
 * and options dialog. Uwho clears the shared static whois fields, records the calling window and
 * sends a WHOIS, or falls back to AbookCmd with -w when no nick is given.
 */
using System;
using System.Collections.Generic;
using ZensaLix.IRC.Core;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.IRC.Scripting.Classes
{
    internal static class Abook
    {
        /// <summary>
        /// One contact read from addrbk.ini. Every field starts empty. Notes holds each note line
        /// followed by Environment.NewLine, so it ends with a newline whenever any note exists.
        /// </summary>
        internal sealed class AbookUser
        {
            internal String Nick = String.Empty;
            internal String Name = String.Empty;
            internal String Email = String.Empty;
            internal String Website = String.Empty;
            internal String Address = String.Empty;
            internal String Notes = String.Empty;
            internal String Picture = String.Empty;
        }

        /// <summary>
        /// Contacts in file order. LoadUsers replaces the contents, and AbookIdent counts positions
        /// in this order, so position 1 is the first matching entry in the file.
        /// </summary>
        internal static readonly List<AbookUser> Users = new List<AbookUser>();

        
        // /uwho
        internal static string Name = String.Empty;
        internal static string Nick = String.Empty;
        internal static string Address = String.Empty;
        internal static string Channels = String.Empty;
        internal static string IdleTime = String.Empty;
        internal static string LoginTime = String.Empty;
        internal static string AwayInfo = String.Empty;
        internal static string Server = String.Empty;
        internal static string Status = String.Empty;
        internal static string CtcpReply = String.Empty;

        // window $abook, window used
        internal static string Window = String.Empty;

        internal static int LastControlTab = 0;

        /// <summary>
        /// Resolves an address-book lookup. One numeric parameter picks the Nth of all contacts.
        /// One other parameter is a wildcard, and its first match is used. Two parameters give a
        /// wildcard and a position among its matches. With position 0 no entry is returned and the
        /// result is the number of matches: "a*" and "0" with three nicks starting with a gives
        /// "3".
        /// </summary>
        internal static String AbookIdent(List<String> parameters, String property)
        {
            property = property.ToLower();

            int position = 0;
            String pattern = "*";
            bool usepos = false;
            if (parameters.Count == 1)
            {
                if (Num.IsIntNumeric(parameters[0]))
                {
                    usepos = true;
                    position = Num.ToInt(parameters[0], 0);
                }
                else
                {
                    pattern = parameters[0];
                }
            }
            else
            {
                // With two or more parameters the position is always used; any parameters after
                // the second are ignored.
                usepos = true;
                pattern = parameters[0];
                position = Num.ToInt(parameters[1], 0);
            }

            var regExp = MetaRegexExt.WildCard(pattern, true);
            int j = 0;
            foreach (var user in Users)
            {
                if (!regExp.IsMatch(user.Nick))
                    continue;
                // j counts only users whose nick matches, so positions are relative to the
                // filtered list rather than the whole of Users.
                j++;

                // When a position is requested, every match except the position'th is skipped.
                // Position 0 skips them all, so the loop runs out and the count is returned at the
                // end.
                if (usepos && (position == 0 || j != position))
                    continue;

                switch (property.ToLower())
                {
                    case ".nick":
                        return user.Nick;
                    case ".info":
                    case ".name":
                        return user.Name;
                    case ".address":
                        return user.Address;
                    case ".website":
                        return user.Website;
                    case ".email":
                        return user.Email;
                    case ".picture":
                        return user.Picture;
                    default:
                        // Without the .note prefix, an empty property returns the nick. Any other
                        // unknown property gives the match number j when no position was asked for
                        // (1 for the first match of a plain wildcard), or an empty string
                        // otherwise.
                        if (!property.StartsWith(".note", StringComparison.Ordinal))
                            return String.IsNullOrEmpty(property) ? user.Nick : (position == 0 ? j.ToString() : String.Empty);

                        // The text after ".note" selects a line. Splitting on NewLine leaves a
                        // trailing empty element, because every stored note ends with NewLine.
                        String notespos = property.Substring(5);
                        int p = 0;
                        var notes = user.Notes.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                        // ".note" alone returns the first note line, which is an empty string when
                        // the contact has no notes.
                        if (String.IsNullOrEmpty(notespos))
                        {
                            return (p > -1 && notes.Length != 0 && p < notes.Length ? notes[p] : (position == 0 ? j.ToString() : String.Empty));
                        }
                        // ".noteN" is one-based. With Notes "a\nb\n", ".note2" gives "b". ".note0"
                        // gives the note count: the split yields ["a","b",""], Length 3, so "2".
                        // Out-of-range numbers fall back the same way as unknown properties.
                        if (Num.IsNumeric(notespos))
                        {
                            p = Num.ToInt(property.Substring(5), -1);
                            p--;
                            if (p == -1)
                                return (notes.Length - 1).ToString();
                            return (p > -1 && notes.Length != 0 && p < notes.Length ? notes[p] : (position == 0 ? j.ToString() : String.Empty));
                        }
                        // Any other suffix, such as ".notes", also returns the note count.
                        return (notes.Length - 1).ToString();
                }
            }
            // Reached when no entry was returned. Position 0 gives the match count; otherwise the
            // result is empty because fewer than position entries matched.
            return position == 0 ? j.ToString() : String.Empty;
        }

        /// <summary>
        /// Handles /abook. param[0] is the command word. An optional param[1] starting with '-'
        /// holds switch letters, and the argument after it is a nick passed to the address book.
        /// Letters other than w, c, n, l and h are ignored.
        /// </summary>
        internal static void AbookCmd(String[] param, Server server, String window)
        {
            int i = 1;
            bool foundw = false, foundc = false, foundn = false, foundl = false, foundh = false;
            // Parse /abook switches and set flags
            if (i < param.Length && !String.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                // Scans every character including the leading '-', which matches no case, so "-wc"
                // sets both w and c.
                for (int j = 0; j < param[i].Length; j++)
                {
                    switch (param[i][j])
                    {
                        case 'w':
                            foundw = true;
                            break;
                        case 'c':
                            foundc = true;
                            break;
                        case 'n':
                            foundn = true;
                            break;
                        case 'l':
                            foundl = true;
                            break;
                        case 'h':
                            foundh = true;
                            break;
                    }
                }
                i++;
            }

            String addr = String.Empty;

            if (i < param.Length)
            {
                addr = param[i];
            }

            // Records the calling window in the shared static even when only the options dialog
            // ends up being opened.
            Window = window;

            // Show the addressbook
            if (!foundn && !foundl && !foundh)
            {
                // Runs only when none of n, l and h is present; those switches open the options
                // dialog instead.
                Options.Options.MainForm.OpenAddressBook(server, window, addr);
            }
            // Set the page index
            if (foundw)
            {
                // The w and c switches address MainForm.AddressBook directly, whether or not
                // OpenAddressBook ran just above.
                Options.Options.MainForm.AddressBook.SelectTab(1);
                Options.Options.MainForm.AddressBook.SelectNick(addr);
            }
            // Notify Page
            if (foundn)
            {
                Options.Options.MainForm.OpenOptions(null, EventArgs.Empty);
                Options.Options.MainForm.OptionsForm.SetSelectedTab(Language.Notify);
                // This early return means the c, l and h switches are not applied once n is set,
                // and the return after l likewise stops h, so "-nl" shows only the notify page.
                return;
            }
            if (foundc)
            {
                Options.Options.MainForm.AddressBook.SelectTab(2);
            }
            if (foundl)
            {
                Options.Options.MainForm.OpenOptions(null, EventArgs.Empty);
                Options.Options.MainForm.OptionsForm.SetSelectedTab(Language.NickColors);
                return;
            }
            if (foundh)
            {
                Options.Options.MainForm.OpenOptions(null, EventArgs.Empty);
                Options.Options.MainForm.OptionsForm.SetSelectedTab(Language.Highlights);
            }
        }

        /// <summary>
        /// Handles /uwho. It needs a connected server; otherwise a script error is reported at the
        /// given line and no state changes.
        /// </summary>
        internal static void Uwho(String[] param, Server server, String window, bool quiet, Script script, int line)
        {
            if (server == null || !server.IsConnected)
            {
                Scripting.ShowScriptError(script, "/uwho: " + Language.NotConnectedToAServer, line);
                return;
            }

            // Clears the shared whois fields and Window before a new lookup, so values from an
            // earlier reply are not mixed with this one.
            Reset();
            // Show addressbook if no params are passed
            if (param.Length < 2)
            {
                // With no nick, opens the address book on tab 1 through the -w path, with an empty
                // nick.
                AbookCmd(new[] { "/abook", "-w" }, server, window);
                return;
            }
            Scripting.ClientMessage(String.Format(Language.LookingUp0UserInfo, param[1]), window, false, quiet);
            // Set again here because Reset just emptied Window.
            Window = window;
            // Flags the server before sending, so the flag is already in place when the reply
            // arrives.
            server.UwhoSent = true;
            // An optional third argument is appended after the nick, for example "WHOIS nick
            // extra".
            server.SendRaw("WHOIS " + param[1] + (param.Length > 2 ? " " + param[2] : String.Empty), false, true);
        }

        /// <summary>
        /// Rebuilds Users from addrbk.ini in the config directory. A "[nick]" header is followed by
        /// key=value lines, such as "name=Bob Smith" or "note1=hi", up to a blank line or the next
        /// header.
        /// </summary>
        internal static void LoadUsers()
        {
            bool readError;
            List<string> adrBook = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "addrbk.ini"), out readError);
            // An unreadable file returns before Users is cleared, so contacts already loaded stay.
            if (readError)
                return;

            // Clear out the users
            Users.Clear();
            for (int i = 0; i < adrBook.Count; i++)
            {
                // A line counts as a section header when it starts with '[' or ends with ']'.
                // Other lines outside a section are skipped.
                if (!adrBook[i].StartsWith("[", StringComparison.Ordinal) &&
                    !adrBook[i].EndsWith("]", StringComparison.Ordinal))
                {
                    continue;
                }

                // Drops the first and last characters, so "[Bob]" gives the nick "Bob".
                var newAbookUser = new AbookUser { Nick = adrBook[i].Substring(1, adrBook[i].Length - 2) };
                Users.Add(newAbookUser);

                int j = i + 1;
                // Key lines are read until the file ends, an empty line appears, or a line begins
                // with '['.
                while (j < adrBook.Count && !String.IsNullOrEmpty(adrBook[j]) && adrBook[j][0] != '[')
                {
                    int pos = adrBook[j].IndexOf("=", StringComparison.Ordinal);
                    // pos > 0 requires a non-empty key, so lines with no '=' or starting with it
                    // are ignored. The value is everything after the first '=', so "note1=a=b"
                    // stores "a=b".
                    if (pos > 0)
                    {
                        String[] val = new String[2];
                        val[0] = adrBook[j].Substring(0, pos);

                        pos++;
                        val[1] = adrBook[j].Substring(pos, adrBook[j].Length - pos);
                        // Keys match case-insensitively. "ipaddr" fills Address, and picture
                        // values are resolved through Files.FindPath.
                        switch (val[0].ToLower())
                        {
                            case "name":
                                newAbookUser.Name = val[1];
                                break;
                            case "email":
                                newAbookUser.Email = val[1];
                                break;
                            case "website":
                                newAbookUser.Website = val[1];
                                break;
                            case "ipaddr":
                                newAbookUser.Address = val[1];
                                break;
                            case "picture":
                                newAbookUser.Picture = Files.FindPath(val[1]);
                                break;
                            default:
                                // Any key beginning with "note", such as note1 or note2, appends
                                // one line to Notes in file order.
                                if (val[0].StartsWith("note", StringComparison.OrdinalIgnoreCase))
                                {
                                    newAbookUser.Notes += val[1] + Environment.NewLine;
                                }
                                break;
                        }
                    }
                    j++;
                }
                // Sets i so that the loop's i++ lands on j, the blank line or the next header, and
                // that header is handled on the next pass.
                i = j - 1;
            }
        }

        /// <summary>
        /// Empties the whois fields and Window; Users and LastControlTab are left as they are.
        /// </summary>
        private static void Reset()
        {
            Nick = String.Empty;
            Name = String.Empty;
            Address = String.Empty;
            Channels = String.Empty;
            IdleTime = String.Empty;
            LoginTime = String.Empty;
            AwayInfo = String.Empty;
            Server = String.Empty;
            Status = String.Empty;
            CtcpReply = String.Empty;
            Window = String.Empty;
        }
    }
}
