/*
 * Counts, looks up, writes and removes entries in INI-style text files for script commands. Each
 * operation first loads the file as a list of lines through Files.ReadInvalidFile. It then finds a
 * section by comparing a whole line with "[name]" through Strings.Compare, and treats the
 * following lines, up to the next line starting with '[', as that section's key=value lines.
 * CountIni and the script form of ReadIni skip blank and ';' lines inside a section, while the
 * remove and write paths end a section at its first blank line. Changes are made on the in-memory
 * list and written back whole with Files.WriteFileNoBom; the list-based overloads work on a list
 * without touching disk.
 */
using ZensaLix.Utils;
using System;
using System.Collections.Generic;

namespace ZensaLix.IRC.Scripting.Classes
{
    static class Ini
    {
        /// <summary>
        /// Returns its answer as text. param[0] is the file, param[1] a section name or 1-based
        /// section number, and an optional param[2] a key name or 1-based key number. With a
        /// section name alone it gives that section's key count, and with a number alone that
        /// section's name. Adding a key name gives the key's 1-based position, a key number gives
        /// the key's name, and 0 gives the key count. A missing section or key yields an empty
        /// string.
        /// </summary>
        internal static string CountIni(string[] param)
        {
            // The file is read once, and every branch below only reads this list.
            List<string> list = Files.ReadInvalidFile(Files.FindPath(param[0]));

            int itemNum = 0;
            int lineNum = 0;
            string itemStr = string.Empty;
            string lineStr = string.Empty;

            // A numeric argument selects by position and anything else selects by name, so exactly
            // one of itemNum and itemStr is used below.
            if (Num.IsNumeric(param[1]))
            {
                itemNum = Num.ToInt(param[1], -1);
            }
            else
            {
                itemStr = param[1];
            }

            // Negative positions are clamped to 0, so they end in the section-count result at the
            // bottom of the method.
            if (itemNum < 0)
                itemNum = 0;

            if (param.Length == 2)
            {
                if (!string.IsNullOrEmpty(itemStr))
                {
                    int iSections = 0;

                    for (int i = 0; i < list.Count; i++)
                    {
                        if (Strings.Compare(list[i], "[" + itemStr + "]", true))
                        {
                            int j = i + 1;
                            // The section body runs until the next line whose first character is
                            // '['; blank lines inside it do not end it here.
                            while (j < list.Count && (string.IsNullOrEmpty(list[j]) || list[j][0] != '['))
                            {
                                if (list[j].StartsWith(";", StringComparison.Ordinal) || string.IsNullOrEmpty(list[j]))
                                {
                                    j++;
                                    continue;
                                }

                                // Only lines with '=' after at least one character count as keys.
                                // Example: the lines 'a=1', ';c', 'b' and '=x' give a count of 1.
                                if (list[j].IndexOf("=", StringComparison.Ordinal) > 0)
                                    iSections++;

                                j++;
                            }

                            // Only the first header matching the name is counted, and the method
                            // returns even if that section has no keys.
                            return iSections.ToString();
                        }
                    }

                    return string.Empty;
                }
                else if (itemNum > 0)
                {
                    int j = 0;
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Sections are numbered from 1 by lines that both start with '[' and end
                        // with ']'.
                        if (list[i].StartsWith("[", StringComparison.Ordinal) && list[i].EndsWith("]", StringComparison.Ordinal))
                        {
                            j++;
                        }

                        // j changes only on header lines, so it first equals itemNum on that
                        // header itself. Asking for 3 in a file with two headers never matches and
                        // yields an empty string.
                        if (j == itemNum)
                        {
                            // Every bracket character is removed, not just the outer pair, so the
                            // header '[a[b]]' returns 'ab'.
                            return list[i].Replace("[", string.Empty).Replace("]", string.Empty);
                        }
                    }

                    return string.Empty;
                }
            }
            else if (param.Length > 2)
            {
                // The third argument is read the same way as the second: numeric means a key
                // position, anything else a key name.
                if (Num.IsNumeric(param[2]))
                {
                    lineNum = Num.ToInt(param[2], -1);
                }
                else
                {
                    lineStr = param[2];
                }

                if (lineNum < 0)
                    lineNum = 0;

                if (!string.IsNullOrEmpty(itemStr))
                {
                    if (!string.IsNullOrEmpty(lineStr))
                    {
                        // j is declared outside the file loop, and the loop goes on after a
                        // matching header, so a second header with the same name continues the key
                        // numbering.
                        int j = 0;
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (Strings.Compare(list[i], "[" + itemStr + "]", true))
                            {
                                int k = i + 1;
                                while (k < list.Count && (string.IsNullOrEmpty(list[k]) || list[k][0] != '['))
                                {
                                    if (list[k].StartsWith(";", StringComparison.Ordinal) || string.IsNullOrEmpty(list[k]))
                                    {
                                        k++;
                                        continue;
                                    }

                                    int pos = list[k].IndexOf("=", StringComparison.Ordinal);
                                    if (pos > 0)
                                    {
                                        j++;
                                        string[] split = new string[2];
                                        split[0] = list[k].Substring(0, pos);
                                        pos++;
                                        split[1] = list[k].Substring(pos, list[k].Length - pos);

                                        // The position counts key lines only, not comments or
                                        // blank lines. Example: 'a=1', ';x', 'b=2' gives 2 for b.
                                        if (Strings.Compare(split[0], lineStr, true))
                                            return j.ToString();
                                    }

                                    k++;
                                }
                            }
                        }

                        return string.Empty;
                    }
                    else if (lineNum > 0)
                    {
                        int j = 0;
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (Strings.Compare(list[i], "[" + itemStr + "]", true))
                            {
                                int k = i + 1;
                                while (k < list.Count && (string.IsNullOrEmpty(list[k]) || list[k][0] != '['))
                                {
                                    if (list[k].StartsWith(";", StringComparison.Ordinal) || string.IsNullOrEmpty(list[k]))
                                    {
                                        k++;
                                        continue;
                                    }

                                    int pos = list[k].IndexOf("=", StringComparison.Ordinal);
                                    if (pos > 0)
                                    {
                                        j++;
                                        string[] split = new string[2];
                                        split[0] = list[k].Substring(0, pos);
                                        pos++;
                                        split[1] = list[k].Substring(pos, list[k].Length - pos);

                                        // The returned name is everything before the first '=',
                                        // exactly as written in the file.
                                        if (j == lineNum)
                                            return split[0];
                                    }

                                    k++;
                                }
                            }
                        }

                        return string.Empty;
                    }
                    else if (lineNum == 0)
                    {
                        // Key count of the first matching section, the same result as the
                        // two-argument form with a section name.
                        int j = 0;
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (Strings.Compare(list[i], "[" + itemStr + "]", true))
                            {
                                int k = i + 1;
                                while (k < list.Count && (string.IsNullOrEmpty(list[k]) || list[k][0] != '['))
                                {
                                    if (list[k].StartsWith(";", StringComparison.Ordinal) || string.IsNullOrEmpty(list[k]))
                                    {
                                        k++;
                                        continue;
                                    }

                                    if (list[k].IndexOf("=", StringComparison.Ordinal) > 0)
                                        j++;

                                    k++;
                                }

                                return j.ToString();
                            }
                        }

                        return string.Empty;
                    }
                }
                else if (itemNum > 0)
                {
                    if (!string.IsNullOrEmpty(lineStr))
                    {
                        int j = 0;
                        int k = 0;
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (list[i].StartsWith("[", StringComparison.Ordinal) && list[i].EndsWith("]", StringComparison.Ordinal))
                            {
                                k++;
                            }

                            // k keeps its value for every line of the selected section, not only
                            // its header, so this check holds until the next header raises k.
                            if (k == itemNum)
                            {
                                int l = i + 1;
                                while (l < list.Count && (string.IsNullOrEmpty(list[l]) || list[l][0] != '['))
                                {
                                    if (list[l].StartsWith(";", StringComparison.Ordinal) || string.IsNullOrEmpty(list[l]))
                                    {
                                        l++;
                                        continue;
                                    }

                                    int pos = list[l].IndexOf("=", StringComparison.Ordinal);
                                    if (pos > 0)
                                    {
                                        j++;
                                        string[] split = new string[2];
                                        split[0] = list[l].Substring(0, pos);
                                        pos++;
                                        split[1] = list[l].Substring(pos, list[l].Length - pos);

                                        if (Strings.Compare(split[0], lineStr, true))
                                            return j.ToString();
                                    }

                                    l++;
                                }
                            }
                        }

                        return string.Empty;
                    }
                    else if (lineNum > 0)
                    {
                        int j = 0;
                        int k = 0;
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (list[i].StartsWith("[", StringComparison.Ordinal) && list[i].EndsWith("]", StringComparison.Ordinal))
                            {
                                k++;
                            }

                            if (k == itemNum)
                            {
                                int l = i + 1;
                                while (l < list.Count && (string.IsNullOrEmpty(list[l]) || list[l][0] != '['))
                                {
                                    if (list[l].StartsWith(";", StringComparison.Ordinal) || string.IsNullOrEmpty(list[l]))
                                    {
                                        l++;
                                        continue;
                                    }

                                    int pos = list[l].IndexOf("=", StringComparison.Ordinal);
                                    if (pos > 0)
                                    {
                                        j++;
                                        string[] split = new string[2];
                                        split[0] = list[l].Substring(0, pos);
                                        pos++;
                                        split[1] = list[l].Substring(pos, list[l].Length - pos);

                                        if (j == lineNum)
                                            return split[0];
                                    }

                                    l++;
                                }

                                // Returning here stops a section with fewer than lineNum keys from
                                // being rescanned for the following lines, where k still equals
                                // itemNum.
                                return string.Empty;
                            }
                        }

                        return string.Empty;
                    }
                    else if (lineNum == 0)
                    {
                        int j = 0;
                        int k = 0;
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (list[i].StartsWith("[", StringComparison.Ordinal) && list[i].EndsWith("]", StringComparison.Ordinal))
                            {
                                k++;
                            }

                            if (k == itemNum)
                            {
                                int l = i + 1;
                                while (l < list.Count && (string.IsNullOrEmpty(list[l]) || list[l][0] != '['))
                                {
                                    if (list[l].StartsWith(";", StringComparison.Ordinal) || string.IsNullOrEmpty(list[l]))
                                    {
                                        l++;
                                        continue;
                                    }

                                    if (list[l].IndexOf("=", StringComparison.Ordinal) > 0)
                                        j++;

                                    l++;
                                }

                                // Returns on the selected header, so the count covers only that
                                // section.
                                return j.ToString();
                            }
                        }

                        return string.Empty;
                    }
                }
            }

            // Reached when the section argument resolves to 0 or is empty; counts header lines in
            // the whole file. Example: '[a]', 'x=1', '[b]' gives 2.
            if (itemNum == 0)
            {
                int iSections = 0;

                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].StartsWith("[", StringComparison.Ordinal) && list[i].EndsWith("]", StringComparison.Ordinal))
                    {
                        iSections++;
                    }
                }

                return iSections.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns one key's value and, unless the 'n' switch is set, evaluates identifiers in it
        /// in the caller's context. With more than three arguments, param[1] holds switches and
        /// section and key are used exactly as given. Otherwise section and key are param[1] and
        /// param[2] with quotes removed by Strings.NoQt.
        /// </summary>
        internal static string ReadIni(string[] param, Script script)
        {
            string sSection;
            string sItem;
            bool noparse = false, multiLine = false;
            if (param.Length > 3)
            {
                // An 'n' or 'p' anywhere in the switch argument counts, so '-np' sets both; 'p'
                // splits off commands after ' | '.
                noparse = param[1].IndexOf('n') > -1;
                multiLine = param[1].IndexOf('p') > -1;
                sSection = param[2];
                sItem = param[3];
            }
            else
            {
                sSection = Strings.NoQt(param[1]);
                sItem = Strings.NoQt(param[2]);
            }

            List<string> list = Files.ReadInvalidFile(Files.FindPath(Strings.NoQt(param[0])));
            for (int i = 0; i < list.Count; i++)
            {
                if (Strings.Compare(list[i], "[" + sSection + "]", true))
                {
                    int j = i + 1;
                    while (j < list.Count && (string.IsNullOrEmpty(list[j]) || list[j][0] != '['))
                    {
                        if (list[j].StartsWith(";", StringComparison.Ordinal) || string.IsNullOrEmpty(list[j]))
                        {
                            j++;
                            continue;
                        }

                        int pos = list[j].IndexOf("=", StringComparison.Ordinal);
                        if (pos > 0)
                        {
                            string[] split = new string[2];
                            split[0] = list[j].Substring(0, pos);
                            pos++;
                            split[1] = list[j].Substring(pos, list[j].Length - pos);

                            if (Strings.Compare(split[0], sItem, true))
                            {
                                // If the matched key text holds a space followed by a non-empty
                                // word, that second word is returned in place of the value.
                                // Example: key 'a b' returns 'b'.
                                string[] items = split[0].Split(' ');
                                if (items.Length > 1 && !string.IsNullOrEmpty(items[1]))
                                {
                                    return items[1];
                                }

                                // With 'n' the value is kept exactly as stored; otherwise
                                // FilesFolders.TrimStart is applied before the pipe search.
                                sItem = noparse ? split[1] : FilesFolders.TrimStart(split[1], false);

                                // ExecuteAfter and return
                                if (multiLine)
                                {
                                    // loop till pipe is found. similar to MIRC it is whitespace / pipe / whitespace
                                    for (int k = 0; k < sItem.Length; k++)
                                    {
                                        // A pipe counts only with a space directly before and
                                        // after it, and only the first such pipe splits the value.
                                        // Example: for 'a | b' the pipe is at k=2 and start moves
                                        // to 3. ' b' is parsed and queued, then k drops back to 2
                                        // and the value is cut to Substring(0, 1), which is 'a'.
                                        if (sItem[k] == '|' && k > 0 && sItem[k - 1] == ' ' && (k + 1 < sItem.Length && sItem[k + 1] == ' '))
                                        {
                                            // remove the pipe
                                            int start = k++;
                                            if (start + 1 < sItem.Length)
                                                start++;

                                            // The remainder is parsed as its own script against
                                            // the caller's file path and is queued on
                                            // script.ExecuteAfter rather than run now.
                                            var s = new CoreScript(script.FullPath);
                                            Parser.Parse(s, sItem.Substring(start, sItem.Length - start), 0, false);

                                            Script it = new Script(s);
                                            script.ExecuteAfter.Add(it);

                                            k -= 1;
                                            sItem = sItem.Substring(0, k - 1);
                                            break;
                                        }
                                    }
                                }

                                // Quotes are removed after the split, so they apply only to the
                                // part that stays as the value.
                                sItem = Strings.NoQt(sItem);

                                // Returned unevaluated when 'n' is set or nothing is left to
                                // evaluate.
                                if (noparse || string.IsNullOrEmpty(sItem))
                                    return sItem;

                                // A separate Script takes over channel, user, server and window,
                                // so identifiers resolve as for the caller while any error stays
                                // on tmpScript until copied below.
                                Script tmpScript = new Script(new CoreScript(script.FullPath));
                                tmpScript.Channel = script.Channel;
                                tmpScript.User = script.User;
                                tmpScript.Server = script.Server;
                                tmpScript.Window = script.Window;

                                var ids = MetaIdentifiers.ParseIdentifiers(sItem, false, false, null, 1, false);
                                string result = MetaIdentifiers.ExecuteIdentifiers(tmpScript, 1, ids, false);

                                // On error the caller receives the error state and an empty value,
                                // not a partly evaluated result.
                                if (tmpScript.Error)
                                {
                                    script.Error = tmpScript.Error;
                                    script.ErrorMsg = tmpScript.ErrorMsg;
                                    return string.Empty;
                                }

                                // A single Replace pass halves runs of spaces rather than
                                // collapsing them: three spaces become two. Leading and trailing
                                // spaces are then trimmed.
                                return result.Replace("  ", " ").Trim(' ');
                            }
                        }

                        j++;
                    }

                    // Only the first header matching the section is searched; this break ends the
                    // outer loop whether or not the key was found.
                    break;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// For callers that do not need to know whether the section exists.
        /// </summary>
        internal static List<string> ReadIni(string file, string section, bool split)
        {
            return ReadIni(file, section, split, out bool found);
        }

        /// <summary>
        /// Reads the given path as it is; unlike the script commands, it does not pass the path
        /// through Files.FindPath.
        /// </summary>
        internal static List<string> ReadIni(string file, string section, bool split, out bool found)
        {
            return ReadIni(Files.ReadInvalidFile(file), section, split, out found);
        }

        internal static List<string> ReadIni(List<string> list, string section, bool split)
        {
            return ReadIni(list, section, split, out bool found);
        }

        /// <summary>
        /// Returns the body of the first matching section, one entry per line up to the next line
        /// starting with '['. Blank and ';' lines are included, so entry positions follow the file.
        /// With split, each entry becomes the text after the first '=', and a line whose '=' is
        /// missing or at index 0 or 1 gives an empty string. Example: 'ab=1' gives '1', but 'a=1'
        /// gives ''.
        /// </summary>
        internal static List<string> ReadIni(List<string> list, string section, bool split, out bool found)
        {
            // found separates a missing section from an empty one, because both return an empty
            // list.
            found = false;
            List<string> items = new List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                if (Strings.Compare(list[i], "[" + section + "]", true))
                {
                    found = true;
                    for (int j = i + 1; j < list.Count && (list[j].Length == 0 || list[j][0] != '['); j++)
                    {
                        if (split)
                        {
                            int pos = list[j].IndexOf("=", StringComparison.Ordinal);
                            if (pos > 1)
                            {
                                pos++;
                                items.Add(list[j].Substring(pos, list[j].Length - pos));
                            }
                            else
                            {
                                items.Add(string.Empty);
                            }
                        }
                        else
                        {
                            items.Add(list[j]);
                        }
                    }
                    return items;
                }
            }
            return items;
        }

        /// <summary>
        /// With a section and key, removes the first matching key line from the first matching
        /// section. With only a section, removes that whole section through RemIni(list, section).
        /// The arguments after param[0] are rejoined and split with Strings.SplitQuotes, so a
        /// quoted file name may contain spaces. What follows the file is split on single spaces
        /// into section and key.
        /// </summary>
        internal static void RemIni(string[] param, Script script, int line)
        {
            // At least two entries after param[0] are required before any parsing is done.
            if (param.Length < 3)
            {
                Scripting.ShowScriptError(script, "/remini: " + Language.InsufficientParameters, line);
                return;
            }

            var parts = Strings.SplitQuotes(string.Join(" ", param, 1, param.Length - 1), true);

            string directory = Files.FindPath(parts[0]);

            param = string.Join(" ", parts.ToArray(), 1, parts.Count - 1).Split(' ');

            string sSection = param[0];

            List<string> list = Files.ReadInvalidFile(directory);
            if (param.Length < 2)
            {
                list = RemIni(list, sSection);
            }
            else
            {
                string sItem = param[1];
                int rPos = -1;

                for (int i = 0; i < list.Count; i++)
                {
                    if (Strings.Compare(list[i], "[" + sSection + "]", true))
                    {
                        int j = i + 1;
                        // Here a blank line ends the section, so a key placed after a blank line
                        // inside its section is not found and nothing is removed.
                        while (j < list.Count && (!string.IsNullOrEmpty(list[j]) && list[j][0] != '['))
                        {
                            int pos = list[j].IndexOf("=", StringComparison.Ordinal);
                            if (pos > 0)
                            {
                                var split = new string[2];
                                split[0] = list[j].Substring(0, pos);
                                pos++;
                                split[1] = list[j].Substring(pos, list[j].Length - pos);

                                if (Strings.Compare(split[0], sItem, true))
                                {
                                    rPos = j;
                                    break;
                                }
                            }

                            j++;
                        }

                        break;
                    }
                }

                // At most one line is removed; if the key was not found, the unchanged list is
                // still written back.
                if (rPos > -1)
                    list.RemoveAt(rPos);
            }

            // Lines are joined with Environment.NewLine, and no trailing newline is added here.
            Files.WriteFileNoBom(directory, string.Join(Environment.NewLine, list.ToArray()), false);
        }

        /// <summary>
        /// Removes the first section with this header from the list in place and returns the same
        /// list. Example: removing 'b' from '[a]', 'x=1', '', '[b]', 'y=2' takes out indexes 2 to 4
        /// and leaves '[a]', 'x=1'.
        /// </summary>
        internal static List<string> RemIni(List<string> list, string section)
        {
            int removeSt = -1;
            int removeEn = -1;
            for (int i = 0; i < list.Count; i++)
            {
                if (Strings.Compare(list[i], "[" + section + "]", true))
                {
                    // A blank line directly above the header is removed along with it, so no
                    // separator is left behind.
                    removeSt = i > 0 && string.IsNullOrEmpty(list[i - 1]) ? i - 1 : i;

                    int j = i + 1;
                    // The removed range ends at the first blank line, the next line starting with
                    // '[', or the end of the list; any section lines after a blank line stay in
                    // the list.
                    while (j < list.Count && (!string.IsNullOrEmpty(list[j]) && list[j][0] != '['))
                    {
                        j++;
                    }

                    removeEn = j;

                    break;
                }
            }

            if (removeSt > -1 && removeEn > -1)
            {
                list.RemoveRange(removeSt, removeEn - removeSt);

                // Removing the first section can leave its trailing blank separator at index 0,
                // and that line is dropped here. Example: removing 'a' from '[a]', 'x=1', '',
                // '[b]' leaves '[b]'.
                if (list.Count > 0 && string.IsNullOrEmpty(list[0]))
                    list.RemoveAt(0);
            }

            return list;
        }

        /// <summary>
        /// Keeps header lines, the unbroken run of non-blank lines after each header, and blank
        /// lines once something has been kept. Lines before the first header, lines after a blank
        /// inside a section, and lines starting with '[' without a closing ']' are dropped.
        /// Example: 'x', '[a]', 'k=1', '', 'z=2' becomes '[a]', 'k=1', ''.
        /// </summary>
        internal static List<string> RemIniRemoveInvalid(List<string> list, string section)
        {
            // This function removes invalid section data before passing the data onto the standard ini remove

            List<string> newList = new List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                if (newList.Count > 0 && string.IsNullOrEmpty(list[i]))
                    newList.Add(list[i]);
                else if (list[i].StartsWith("[", StringComparison.Ordinal) && list[i].EndsWith("]", StringComparison.Ordinal))
                {
                    newList.Add(list[i]);

                    // get any items for this section
                    int j = i + 1;
                    // Lines copied here are visited again by the outer loop, but they are neither
                    // blank nor headers there, so they are not added twice.
                    while (j < list.Count && (!string.IsNullOrEmpty(list[j]) && list[j][0] != '['))
                    {
                        newList.Add(list[j++]);
                    }
                }
            }

            return RemIni(newList, section);
        }

        /// <summary>
        /// Sets one key in a section and writes the file back, with the key and section created if
        /// missing. Arguments after param[0] are an optional switch word, the file (quoted if it
        /// has spaces), the section, the key and the value text.
        /// </summary>
        internal static void WriteIni(string[] param, Script script, int line)
        {
            int paramStart = 1;
            bool remove = false;

            // A first argument starting with '-' is a switch word; only 'z' is recognised, and the
            // word is always consumed.
            if (paramStart < param.Length && !string.IsNullOrEmpty(param[paramStart]) && param[paramStart][0] == '-')
            {
                for (int i = 0; i < param[paramStart].Length; i++)
                {
                    if (param[paramStart][i] == 'z')
                        remove = true;
                }
                paramStart++;
            }

            string fullParams = string.Join(" ", param, paramStart, param.Length - paramStart);

            int pEnd = -1;
            // Quoted file example: '"my file.ini" sec key some text' gives the file 'my file.ini'
            // and leaves 'sec key some text'.
            if (fullParams.Length > 1)
                pEnd = fullParams.IndexOf('"', 1);

            string file;
            if (fullParams.Length > 0 && fullParams[0] == '"' && pEnd > -1)
            {
                file = fullParams.Substring(1, pEnd - 1);
                fullParams = fullParams.Substring(pEnd + 1).TrimStart(' ');
            }
            else
            {
                pEnd = fullParams.IndexOf(' ', 0);
                if (pEnd > -1)
                {
                    file = fullParams.Substring(0, pEnd);
                    fullParams = fullParams.Substring(pEnd + 1).TrimStart(' ');
                }
                else
                {
                    file = fullParams;
                    fullParams = string.Empty;
                }
            }

            string section = String.Empty;
            string item = String.Empty;
            // Splitting on single spaces means a doubled space yields an empty entry. For example,
            // 'sec  key' leaves the key empty, which is rejected below.
            param = fullParams.Split(' ');
            if (param.Length != 0)
            {
                section = param[0];
            }

            if (param.Length > 1)
            {
                item = param[1];
            }

            string text = string.Empty;
            if (param.Length > 2)
            {
                text = string.Join(" ", param, 2, param.Length - 2);
            }

            // && binds tighter than ||, so file, section and key are always required. Text is
            // required without -z and must be absent with -z; with -z the key is then written with
            // an empty value.
            if (string.IsNullOrEmpty(file) || string.IsNullOrEmpty(section) || string.IsNullOrEmpty(item) || string.IsNullOrEmpty(text) && !remove || !(string.IsNullOrEmpty(text)) && remove)
            {
                Scripting.ShowScriptError(script, "/writeini: " + Language.InsufficientParameters, line);
                return;
            }

            // A section containing '=' is rejected, as is a section starting with '[' when the
            // text ends with ']'.
            if (section.Contains("=") || section.StartsWith("[", StringComparison.Ordinal) && text.EndsWith("]", StringComparison.Ordinal))
            {
                Scripting.ShowScriptError(script, "/writeini: " + Language.InvalidParameters, line);
                return;
            }

            file = Files.FindPath(file);
            List<string> list = Files.ReadInvalidFile(file);

            list = WriteIni(list, section, item, text);

            string data = string.Join(Environment.NewLine, list.ToArray());

            // The file is made to end with a newline, unlike the file written by RemIni.
            if (!data.EndsWith(Environment.NewLine, StringComparison.Ordinal))
                data += Environment.NewLine;

            // Failure is reported through the script error using the resolved path.
            if (!Files.WriteFileNoBom(file, data, false))
                Scripting.ShowScriptError(script, "/writeini: " + string.Format(Language.UnableToOpenFile0, file), line);
        }

        /// <summary>
        /// Updates the list in place and returns it. Inside each header matching the section, the
        /// first key line with a matching key is replaced. If the first matching section lacks the
        /// key, the pair is inserted at the end of its unbroken run. Otherwise a new section is
        /// appended.
        /// </summary>
        internal static List<string> WriteIni(List<string> list, string section, string item, string text)
        {
            bool found = false;
            for (int i = 0; i < list.Count; i++)
            {
                if (Strings.Compare(list[i], "[" + section + "]", true))
                {
                    int j = i + 1;
                    // A blank line ends the scan, so the search covers only lines up to the first
                    // blank line after the header.
                    while (j < list.Count && (!string.IsNullOrEmpty(list[j]) && list[j][0] != '['))
                    {
                        int pos = list[j].IndexOf("=", StringComparison.Ordinal);
                        if (pos > 0)
                        {
                            var split = new string[2];
                            split[0] = list[j].Substring(0, pos);
                            pos++;
                            split[1] = list[j].Substring(pos, list[j].Length - pos);

                            if (Strings.Compare(split[0], item, true))
                            {
                                // The whole line is replaced, so the key takes the spelling passed
                                // in item.
                                list[j] = item + "=" + text;
                                found = true;
                                // This break leaves only the inner scan, and the outer loop goes
                                // on. A later section with the same header also has a matching key
                                // replaced, while the now-true found prevents any insertion there.
                                break;
                            }
                        }

                        j++;
                    }

                    if (!found)
                    {
                        // j is the blank line, next header or list end where the scan stopped.
                        // Example: writing 'y=2' into 'a' of '[a]', 'x=1', '', '[b]' inserts at
                        // index 2, before the blank line.
                        list.Insert(j, item + "=" + text);
                        found = true;
                        break;
                    }
                }
            }

            if (!found)
            {
                // A blank separator goes before the new section unless the list is empty.
                if (list.Count > 0)
                    list.Add(string.Empty);

                list.Add("[" + section + "]");
                list.Add(item + "=" + text);
            }

            return list;
        }
    }
}
