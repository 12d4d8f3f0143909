/*
 * Implements the token-list operations of the scripting language. Text is treated as a list of
 * items separated by one character, which is passed as an int code such as 44 for ',' or 32 for
 * space. Most functions split the text with empty entries removed, so runs of separators collapse
 * and positions are counted 1-based over the non-empty items. They then rebuild the result by
 * appending each kept item plus a separator and dropping the final separator. Range arguments such
 * as "2", "-1", "3-" or "2-4" are parsed by GetTokRange (for reading) or DelTokRange (for editing)
 * into an inclusive 1-based start and end, and results come back as strings, including counts and
 * the literals "$true" and "$false".
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ZensaLix.IRC.Scripting.Classes
{
    /// <summary>
    /// Members take the separator as an int character code and cast it to char for splitting and
    /// joining, so a caller passes e.g. 46 for '.'.
    /// </summary>
    internal static class Tokens
    {
        /// <summary>
        ///     Cleans a string in a way that it doesn't have two tokenizing characters grouped together
        /// </summary>
        /// <param name="text">The string to be cleaned</param>
        /// <param name="c">The token character</param>
        internal static string CleanText(string text, char c)
        {
            // Collapses each run of separators to one and then trims separators from both ends;
            // e.g. "a,,b," with ',' becomes "a,b," before the trim and "a,b" after.
            var sb = new StringBuilder();
            for (var i = 0; i < text.Length; i++)
            {
                // A separator is skipped only when the next char is also a separator, so the last
                // one in each run survives.
                if (c == text[i] && i + 1 < text.Length && text[i + 1] == c)
                    continue;

                sb.Append(text[i]);
            }
            // Trim drops leading and trailing separators, so the result never starts or ends with
            // c.
            return sb.ToString().Trim(c);
        }

        /// <summary>
        ///     adds in a token at the end of the list, not adding if it already exists.
        /// </summary>
        /// <param name="text">Text to be appended</param>
        /// <param name="token">Token to add</param>
        /// <param name="ch">Char to tokenize with</param>
        /// <param name="ignoreCase">Whether to ignore case or not</param>
        /// <returns></returns>
        internal static string AddTok(string text, string token, int ch, bool ignoreCase)
        {
            // A zero character code means no separator, so the text is returned unchanged.
            if (ch == 0) return text;
            //to see if it already exists
            var ar = text.Split((char)ch);
            foreach (var t in ar)
            {
                if (Utils.Strings.Compare(t, token, ignoreCase))
                    return text;
            }
            // Cleaning before the append keeps the new item from landing after a doubled or
            // trailing separator; e.g. "a,b," becomes "a,b" and then "a,b,c".
            text = CleanText(text, (char)ch);
            text = text + (char)ch + token;
            // When the cleaned text is empty the append yields ",c", and dropping the leading
            // separator leaves just "c".
            if (text.Length > 0 && text[0] == ch)
            {
                text = text.Substring(1);
            }
            return text;
        }

        /// <summary>
        /// With start 0 returns how many items equal token; with start N returns the 1-based
        /// position, among all items, of the Nth match, or an empty string when there are fewer
        /// than N matches. An empty orgch or token, or a negative start, gives an empty string.
        /// </summary>
        internal static string FindTok(string text, string token, int start, int ch, string orgch, bool ignoreCase)
        {
            if (start < 0 || string.IsNullOrEmpty(orgch) || string.IsNullOrEmpty(token))
                return string.Empty;
            var ar = text.Split(new[] { (char)ch }, StringSplitOptions.RemoveEmptyEntries);

            // e.g. text "a b a", token "a", ch 32: start 0 gives "2", start 2 gives "3", start 3
            // gives "".
            if (start == 0)
            {
                var ii = 0;
                for (var i = 0; i < ar.Length; i++)
                {
                    if (Utils.Strings.Compare(ar[i], token, ignoreCase))
                        ii++;
                }
                return ii.ToString();
            }
            int iii = 0;
            for (var i = 0; i < ar.Length; i++)
            {
                if (Utils.Strings.Compare(ar[i], token, ignoreCase))
                    iii++;
                // The counter only rises on a match, so it first equals start at the Nth matching
                // item.
                if (iii == start)
                {
                    // i is zero-based, hence the +1 for the script-facing position.
                    return (i + 1).ToString();
                }
            }
            return string.Empty; ;
        }


        /// <summary>
        /// Removes the items whose 1-based positions fall in the range n as parsed by DelTokRange;
        /// e.g. "a.b.c.d" with n "2-3" and ch 46 gives "a.d", and n "-1" removes the last item.
        /// </summary>
        internal static string DelTok(string text, string n, int ch)
        {
            var list = text.Split(new[] { (char)ch }, StringSplitOptions.RemoveEmptyEntries);
            int startIndex, endIndex;
            // DelTokRange leaves start and end at 0 for a range it can't read, and since positions
            // start at 1 nothing is then removed.
            DelTokRange(list.Length, n, out startIndex, out endIndex);
            var newText = new StringBuilder();
            for (var i = 0; i < list.Length; i++)
            {
                // A position i+1 inside the inclusive range is skipped; every other item is copied
                // with a trailing separator.
                if (i + 1 >= startIndex && i + 1 <= endIndex)
                    continue;
                newText.Append(list[i]);
                newText.Append((char)ch);
            }
            // Drops the one trailing separator added after the last kept item.
            if (newText.Length > 0 && newText[newText.Length - 1] == ch)
                newText.Remove(newText.Length - 1, 1);
            return newText.ToString();
        }

        /// <summary>
        /// Returns the items in range n joined by the separator; e.g. "a b c d" with n "2" gives
        /// "b", "-2" gives "c", "3-" gives "c d" and "3-1" gives "a b c". An empty n or orgch gives
        /// an empty string.
        /// </summary>
        internal static string GetTok(string text, string n, int ch, string orgch)
        {
            if (string.IsNullOrEmpty(n))
                return string.Empty;
            if (string.IsNullOrEmpty(orgch)) return string.Empty;

            var list = text.Split(new[] { (char)ch }, StringSplitOptions.RemoveEmptyEntries);
            // GetTokRange rejects "0", "-0" and ranges starting with a non-digit; for those the
            // item count is returned, so n "0" yields "4" for four items.
            if (!GetTokRange(list.Length, n, out var startIndex, out var endIndex))
            {
                return list.Length.ToString();
            }

            var newText = new StringBuilder();
            for (var i = 0; i < list.Length; i++)
            {
                // Positions outside the range are skipped, so a range lying past the end, e.g. "7"
                // of four items, copies nothing and returns "".
                if (!(i + 1 >= startIndex && i + 1 <= endIndex))
                    continue;
                newText.Append(list[i]);
                newText.Append((char)ch);
            }
            if (newText.Length > 0 && newText[newText.Length - 1] == ch)
                newText.Remove(newText.Length - 1, 1);
            return newText.ToString();
        }

        /// <summary>
        /// Inserts token so that it becomes item n: "a b c" with token "x" and n "2" gives "a x b
        /// c"; n "0" or a number past the end appends, and a negative n counts from the end.
        /// </summary>
        internal static string InsTok(string text, string token, string n, int ch)
        {
            // With a negative character code and non-empty text nothing is inserted and an empty
            // string comes back.
            if (ch < 0 && !string.IsNullOrEmpty(text))
                return string.Empty;
            // n is reduced by Utils.Num.ExtractNumber, then a leading minus is split off and
            // remembered so the magnitude can be parsed alone.
            n = Utils.Num.ExtractNumber(n);
            bool neg = false;

            if (n.StartsWith("-", StringComparison.Ordinal))
            {
                neg = true;
                n = n.Substring(1);
            }
            int num = Utils.Num.ToInt(n, 0);

            var list = text.Split(new[] { (char)ch }, StringSplitOptions.RemoveEmptyEntries);
            if (num == 0)
                num = list.Length + 1;
            else if (neg)
            {
                // Negative positions count back from the end: with four items "-1" gives 4-1+1 =
                // 4, so the token goes before the last item; "-10" gives -5, clamped to 1, so it
                // goes first.
                num = list.Length - num;
                num++;
                if (num < 1)
                    num = 1;
            }
            var newText = new StringBuilder();
            for (var i = 0; i < list.Length; i++)
            {
                // The token is written just before the item currently at position num.
                if (i + 1 == num)
                {
                    newText.Append(token);
                    // A character code of 0 means items are joined with no separator at all.
                    if (ch > 0)
                        newText.Append((char)ch);
                }
                newText.Append(list[i]);
                if (ch > 0)
                    newText.Append((char)ch);
            }
            // When num is beyond the list, e.g. n "0" (num = Length+1) or "9" with three items,
            // the loop never reached it and the token is appended here.
            if (num > list.Length)
            {
                newText.Append(token);
                if (ch > 0)
                    newText.Append((char)ch);
            }
            if (newText.Length > 0 && newText[newText.Length - 1] == ch)
                newText.Remove(newText.Length - 1, 1);

            return newText.ToString();
        }

        /// <summary>
        /// Script-facing form of BIsTok, returning the literal "$true" or "$false".
        /// </summary>
        internal static string IsTok(string text, string token, int ch, bool ignoreCase)
        {
            if (!BIsTok(text, token, ch, ignoreCase))
                return "$false";
            return "$true";
        }

        /// <summary>
        /// True when any non-empty item equals token per Utils.Strings.Compare; the loop stops at
        /// the first match.
        /// </summary>
        internal static bool BIsTok(string text, string token, int ch, bool ignoreCase)
        {
            var list = text.Split(new[] { (char)ch }, StringSplitOptions.RemoveEmptyEntries);
            bool returnBool = false;
            foreach (var t in list)
            {
                if (!Utils.Strings.Compare(t, token, ignoreCase))
                    continue;
                returnBool = true;
                break;
            }
            return returnBool;
        }

        /// <summary>
        /// Like FindTok, but an item matches when it contains token as a substring (ordinal,
        /// optionally ignoring case), and start N returns the Nth matching item itself rather than
        /// its position. e.g. "apple banana grape" with "ap": start 0 gives "2", start 2 gives
        /// "grape", start 3 gives "".
        /// </summary>
        internal static string MatchTok(string text, string token, int start, int ch, string orgstart, bool ignoreCase)
        {
            if (start < 0 || string.IsNullOrEmpty(token) || string.IsNullOrEmpty(orgstart))
                return string.Empty;

            var ar = text.Split(new[] { (char)ch }, StringSplitOptions.RemoveEmptyEntries);
            var ret = new StringBuilder();
            // start is 0 here, so it is reused as the match counter.
            if (start == 0) // return the number of matching tokens
            {
                foreach (var t in ar)
                {
                    if (t.IndexOf(token, !ignoreCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) > -1)
                        start++;
                }
                ret.Append(start);
            }
            else
            {
                int i = 0; // return the nth matched token
                for (int cur = 0; cur < ar.Length; cur++)
                {
                    if (ar[cur].IndexOf(token, !ignoreCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        i++;
                        if (i == start)
                        {
                            ret.Append(ar[cur]);
                            break;
                        }
                    }
                }
            }
            return ret.ToString();
        }
        /// <summary>
        /// Counts the non-empty items; e.g. "a,,b," with 44 gives "2". A negative character code
        /// gives an empty string.
        /// </summary>
        internal static string NuMTok(string text, int ch)
        {
            if (ch < 0)
                return string.Empty;
            return text.Split(new[] { (char)ch }, StringSplitOptions.RemoveEmptyEntries).Length.ToString();
        }
        /// <summary>
        /// Overwrites each item in range n with token, using the same range rules as DelTok:
        /// "a.b.c" with token "x" and n "2" gives "a.x.c", and n "2-3" gives "a.x.x". An empty n
        /// gives an empty string.
        /// </summary>
        internal static string PutTok(string text, string token, string n, int ch)
        {
            if (string.IsNullOrEmpty(n))
                return string.Empty;
            var list = text.Split(new[] { (char)ch }, StringSplitOptions.RemoveEmptyEntries);
            int startIndex, endIndex;
            DelTokRange(list.Length, n, out startIndex, out endIndex);
            var ret = new StringBuilder();
            for (var i = 0; i < list.Length; i++)
            {
                if (i + 1 >= startIndex && i + 1 <= endIndex)
                {
                    // An empty replacement for the first item is skipped entirely so the result
                    // doesn't begin with a bare separator; e.g. "a.b" with token "" and n "1"
                    // gives "b".
                    if (i == 0 && string.IsNullOrEmpty(token))
                        continue;

                    ret.Append(token);
                    ret.Append((char)ch);
                    continue;
                }
                ret.Append(list[i]);
                ret.Append((char)ch);
            }
            if (ret.Length > 0 && ret[ret.Length - 1] == ch)
                ret.Remove(ret.Length - 1, 1);
            return ret.ToString();
        }

        /// <summary>
        /// Removes exact matches of token: start 0 removes every match, start N only the Nth; e.g.
        /// "a b a c a" with "a" gives "b c" for start 0 and "a b c a" for start 2. An empty text or
        /// orgstart gives an empty string.
        /// </summary>
        internal static string RemTok(string text, string token, int start, int ch, string orgstart, bool ignoreCase)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(orgstart))
                return string.Empty;
            // A negative start is treated as 0, so it removes all matches.
            if (start < 0)
                start = 0;

            var ar = text.Split(new[] { (char)ch }, StringSplitOptions.RemoveEmptyEntries);
            var ret = new StringBuilder();
            if (start == 0) // remove all occurances of matched token
            {
                for (var i = 0; i < ar.Length; i++)
                {
                    if (Utils.Strings.Compare(ar[i], token, ignoreCase))
                        continue;
                    ret.Append(ar[i]);
                    ret.Append((char)ch);
                }
            }
            else
            {
                int x = 0; // remove only the nth one
                for (int i = 0; i < ar.Length; i++)
                {
                    if (!Utils.Strings.Compare(ar[i], token, ignoreCase))
                    {
                        ret.Append(ar[i]);
                        ret.Append((char)ch);
                        continue;
                    }
                    x++;
                    // Matches other than the Nth are kept, so with fewer than N matches the items
                    // come back unchanged apart from collapsed separators.
                    if (x != start)
                    {
                        ret.Append(ar[i]);
                        ret.Append((char)ch);
                    }
                }
            }
            if (ret.Length > 0 && ret[ret.Length - 1] == ch)
                ret.Remove(ret.Length - 1, 1);
            return ret.ToString();
        }

        /// <summary>
        /// Replaces exact matches of token with newtoken: start 0 replaces all, start N only the
        /// Nth; e.g. "a b a" with "a" to "z" gives "z b z" for start 0 and "a b z" for start 2. A
        /// negative start acts like 0; an empty orgstart gives an empty string.
        /// </summary>
        internal static string RepTok(string text, string token, string newtoken, int start, int ch, string orgstart, bool ignoreCase)
        {
            if (string.IsNullOrEmpty(orgstart))
                return string.Empty;
            if (start < 0)
                start = 0;
            var ar = text.Split(new[] { (char)ch }, StringSplitOptions.RemoveEmptyEntries);
            var ret = new StringBuilder();
            if (start == 0) // replace all tokens with this token
            {
                for (var i = 0; i < ar.Length; i++)
                {
                    if (!Utils.Strings.Compare(ar[i], token, ignoreCase))
                    {
                        ret.Append(ar[i]);
                        ret.Append((char)ch);
                        continue;
                    }
                    ret.Append(newtoken);
                    ret.Append((char)ch);
                }
            }
            else
            {
                int x = 0; // replace the nth token
                for (int i = 0; i < ar.Length; i++)
                {
                    if (!Utils.Strings.Compare(ar[i], token, ignoreCase))
                    {
                        ret.Append(ar[i]);
                        ret.Append((char)ch);
                        continue;
                    }
                    x++;
                    // Other matches are copied as they are; only the match counted as start is
                    // swapped.
                    if (x != start)
                    {
                        ret.Append(ar[i]);
                        ret.Append((char)ch);
                        continue;
                    }
                    ret.Append(newtoken);
                    ret.Append((char)ch);
                }
            }
            if (ret.Length > 0 && ret[ret.Length - 1] == ch)
                ret.Remove(ret.Length - 1, 1);
            return ret.ToString();
        }
        /// <summary>
        /// Finds the smallest or highest string
        /// </summary>
        /// <returns></returns>
        internal static string MinMaxTok(List<string> parameters, Script script, string property, bool min)
        {
            // The property chooses the sort: numeric by default, ".text" alphabetic ignoring case,
            // ".textcs" alphabetic with case, ".nick" nick-list order. For a maximum 'r' is added
            // so the largest comes first, and the first item is taken either way.
            string sort = "n";
            bool ignoreCase = true;
            if (Utils.Strings.Compare(property, ".text", true))
                sort = "a";
            else if (Utils.Strings.Compare(property, ".textcs", true))
            {
                sort = "a";
                ignoreCase = false;
            }
            else if (Utils.Strings.Compare(property, ".nick", true))
                sort = "c";
            if (!min)
                sort += "r";

            string list = string.Empty;
            int ch = (int)' ';
            // A single parameter is split on spaces; several parameters are joined on ',' and
            // sorted on ',' so each parameter counts as one item.
            if (parameters.Count < 2)
                list = parameters[0];
            else
            {
                list = String.Join(",", parameters.ToArray());
                ch = (int)',';
            }
            // The sorted string is split again and its first item is the result.
            string[] ar = SortTok(list, ch, sort, ((char)ch).ToString(), ignoreCase, script.Window).Split((char)ch);
            return (ar.Length != 0 ? ar[0] : string.Empty);
        }

        /// <summary>
        /// Sorts the items and rejoins them with the separator. Each letter of sort sets a mode:
        /// 'n' numeric, 'a' alphabetic with the comparer's numeric option on, 'c' nick-list order
        /// for the given window, 'r' reversed; other letters are ignored. 'n' wins over the rest,
        /// then 'a', then 'c'; with none of them, e.g. sort "r", a plain alphabetic comparer is
        /// used. An empty orgch or sort gives an empty string.
        /// </summary>
        internal static string SortTok(string text, int ch, string sort, string orgch, bool ignoreCase, string window)
        {
            Console.WriteLine(text);
            if (string.IsNullOrEmpty(orgch) || string.IsNullOrEmpty(sort)) return string.Empty;
            var numSort = false;
            var nickSort = false;
            var reverseSort = false;
            var alphaSort = false;
            for (var i = 0; i < sort.Length; i++)
            {
                switch (sort[i])
                {
                    case 'n':
                        numSort = true;
                        break;
                    case 'c':
                        nickSort = true;
                        break;
                    case 'r':
                        reverseSort = true;
                        break;
                    case 'a':
                        alphaSort = true;
                        break;
                }
            }
            var list = text.Split(new[] { (char)ch }, StringSplitOptions.RemoveEmptyEntries);
            // Numeric sort splits items by the value Utils.Num.ExtractDecimal finds: negative
            // values, non-negative values, and items with none (empty or a bare "-"), which keep
            // their original order.
            if (numSort)
            {
                var negative = new List<string>();
                var numbers = new List<string>();
                var normal = new List<string>();
                for (var i = 0; i < list.Length; i++)
                {
                    var decimalVersion = Utils.Num.ExtractDecimal(list[i]);
                    if (Utils.Strings.Compare(decimalVersion, "-", false) || string.IsNullOrEmpty(decimalVersion))
                    {
                        numbers.Add(list[i]);
                    }
                    else if (decimalVersion.StartsWith("-", StringComparison.Ordinal))
                    {
                        negative.Add(list[i]);
                    }
                    else
                    {
                        normal.Add(list[i]);
                    }
                }
                var newList = new List<string>();

                var nlist = negative.ToArray();
                var comparer = new Utils.AlphaNumericSorting();
                comparer.Alpha = false;
                comparer.Numeric = true;
                comparer.IgnoreCase = ignoreCase;

                Array.Sort(nlist, comparer);
                var nlist2 = normal.ToArray();
                Array.Sort(nlist2, comparer);

                // Ascending order puts negatives first, then items with no number, then the rest;
                // reversed, each sorted group is reversed and the group order flips, while the
                // no-number group stays in the middle.
                if (reverseSort)
                {
                    Array.Reverse(nlist2);
                    newList.AddRange(nlist2);
                    newList.AddRange(numbers.ToArray());
                    Array.Reverse(nlist);
                    newList.AddRange(nlist);
                }
                else
                {
                    newList.AddRange(nlist);
                    newList.AddRange(numbers.ToArray());
                    newList.AddRange(nlist2);
                }
                list = newList.ToArray();

                // Returns early, so the reversal at the end of the method is not applied a second
                // time.
                return string.Join(((char)ch).ToString(), list);
            }

            if (alphaSort)
            {
                var comparer = new Utils.AlphaNumericSorting();
                comparer.Alpha = true;
                comparer.Numeric = true;
                comparer.IgnoreCase = ignoreCase;
                Array.Sort(list, comparer);
            }
            else if (nickSort)
            {
                // Nick sorting needs the form window that owns the nick list, looked up by window
                // name.
                var c = new Utils.NicklistSorting();
                c.FormWindow = Client.WindowControl.GetFormWindow(window);
                Array.Sort(list, c);
            }
            else
            {
                var comparer = new Utils.AlphaNumericSorting();
                comparer.Alpha = true;
                comparer.Numeric = false;
                comparer.IgnoreCase = ignoreCase;
                Array.Sort(list, comparer);
            }
            // Reversal for the non-numeric modes happens after sorting, so "ar" gives descending
            // alphabetic order.
            if (reverseSort)
                Array.Reverse(list);

            return string.Join(((char)ch).ToString(), list);
        }

        /// <summary>
        /// True when id matches any comma-separated entry of pattern, either as a wildcard or as an
        /// inclusive number range "a-b"; e.g. pattern "5-8,help" matches id "7" and id "help".
        /// </summary>
        internal static bool IsDialogTok(string id, string pattern)
        {
            string[] ar = pattern.Split(new[] { ',' });
            for (int i = 0; i < ar.Length; i++)
            {
                if (Utils.RegexExt.MetaRegexExt.WildCard(ar[i], true).IsMatch(id))
                {
                    return true;
                }
                // An entry whose first two dash-separated parts parse as integers is a range;
                // further parts, as in "1-2-3", are ignored.
                string[] dnumbers = ar[i].Split('-');
                {
                    if (dnumbers.Length > 1 && Int32.TryParse(dnumbers[0], out int start) && Int32.TryParse(dnumbers[1], out int end))
                    {
                        // Ranges must be non-negative and not descending, so "8-5" matches
                        // nothing.
                        if (end >= start && end >= 0 && start >= 0)
                        {
                            for (int a = start; a < end + 1; a++)
                            {
                                // Matching compares decimal text, so id "07" does not match the
                                // range "5-8".
                                if (Utils.Strings.Compare(a.ToString(), id, false))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tests a window against a comma-separated list of window patterns and reports through
        /// matchkey the first entry that matched, or an empty string when none does.
        /// </summary>
        internal static bool IsWindowTok(Utils.Enums.WindowType windowType, string windowName, string pattern, out string matchkey)
        {
            matchkey = string.Empty;
            string name = windowName;
            // The name is given the prefix of its type (custom '@', tool or panel '~', chat '=')
            // unless it already has it, so wildcard entries can target a type; e.g. custom window
            // "stats" is matched as "@stats".
            if (windowType == Utils.Enums.WindowType.Custom && !name.StartsWith("@", StringComparison.Ordinal)) name = "@" + windowName;
            if ((windowType == Utils.Enums.WindowType.Tool || windowType == Utils.Enums.WindowType.Panel) && !name.StartsWith("~", StringComparison.Ordinal)) name = "~" + windowName;
            if (windowType == Utils.Enums.WindowType.Chat && !name.StartsWith("=", StringComparison.Ordinal)) name = "=" + windowName;

            string[] wildmatches = pattern.Split(',');
            for (var i = 0; i < wildmatches.Length; i++)
            {
                switch (wildmatches[i])
                {
                    // A lone "!" entry is skipped.
                    case "!":
                        break;
                    // "*" matches any window; the single-character entries "#", "?", "@", "=" and
                    // "~" match by window type alone: channel, private, custom, chat, and tool or
                    // panel.
                    case "*":
                        matchkey = wildmatches[i];
                        return true;
                    case "#":
                        if (windowType == Utils.Enums.WindowType.Channel)
                        {
                            matchkey = wildmatches[i];
                            return true;
                        }
                        break;
                    case "?":
                        if (windowType == Utils.Enums.WindowType.Private)
                        {
                            matchkey = wildmatches[i];
                            return true;
                        }
                        break;
                    case "@":
                        if (windowType == Utils.Enums.WindowType.Custom)
                        {
                            matchkey = wildmatches[i];
                            return true;
                        }
                        break;
                    case "=":
                        if (windowType == Utils.Enums.WindowType.Chat)
                        {
                            matchkey = wildmatches[i];
                            return true;
                        }
                        break;
                    case "~":
                        if (windowType == Utils.Enums.WindowType.Tool ||
                            windowType == Utils.Enums.WindowType.Panel)
                        {
                            matchkey = wildmatches[i];
                            return true;
                        }
                        break;
                    default:
                        // Any other entry is a wildcard against the prefixed name; e.g. for custom
                        // "stats", pattern "#,@st*" fails on "#", matches on "@st*", and "@st*"
                        // becomes matchkey.
                        if (Utils.RegexExt.MetaRegexExt.WildCard(wildmatches[i], true).IsMatch(name))
                        {
                            matchkey = wildmatches[i];
                            return true;
                        }
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Like FindTok but with a wildcard pattern, and start N returns the Nth matching item
        /// itself: "one two three" with "t*" gives "2" for start 0 and "three" for start 2. A
        /// negative start or empty pattern gives an empty string; ignoreCase goes to the wildcard
        /// builder.
        /// </summary>
        internal static string WildTok(string text, string pattern, int start, int ch, bool ignoreCase)
        {
            if (start < 0)
                return string.Empty;
            if (pattern.Length == 0) { return string.Empty; }
            var ar = text.Split(new[] { (char)ch }, StringSplitOptions.RemoveEmptyEntries);

            // The pattern is turned into a regex once and reused for every item.
            var re = Utils.RegexExt.MetaRegexExt.WildCard(pattern, ignoreCase);
            var ii = 0;
            if (start == 0)
            {
                for (var i = 0; i < ar.Length; i++)
                {
                    if (re.IsMatch(ar[i]))
                        ii++;
                }
                return ii.ToString();
            }
            for (var i = 0; i < ar.Length; i++)
            {
                if (re.IsMatch(ar[i]))
                    ii++;
                if (ii == start)
                {
                    return ar[i];
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Finds the range for operations like $gettok
        /// </summary>
        /// <param name="count"></param>
        /// <param name="n"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        private static bool GetTokRange(int count, string n, out int start, out int end)
        {
            // Spaces are removed so "2 - 4" reads as "2-4". Returns false for input that isn't a
            // position or range, which GetTok treats as a request for the item count.
            n = n.Replace(" ", string.Empty);
            start = 0;
            end = 0;
            bool single = true;

            string startString = string.Empty;
            string endString = string.Empty;
            bool last = false; // $gettok(abcdef,3-,32)

            // "-0" is turned into "0" so it is rejected like "0".
            if (Utils.Strings.Compare(n, "-0", false))
                n = "0";
            for (var i = 0; i < n.Length; i++)
            {
                var c = n[i];
                // At position 0 this rejects a lone zero (a '0' not followed by a digit, as in "0"
                // or "0-3") and any character other than a digit or '-'; "05" passes, and at later
                // positions the check has no effect.
                if (((c == '0' && (i + 1 >= n.Length || !Char.IsDigit(n[i + 1])))) ||
                    (!Char.IsDigit(c) && c != '-'))
                {
                    if (i == 0)
                        return false;
                }

                if (c == '-')
                {
                    // A leading '-' starts a negative start value that runs up to the next '-' or
                    // the end; e.g. "-2--1" takes "-2" here.
                    if (i == 0)
                    {
                        int si = i;
                        while (i + 1 < n.Length && n[i + 1] != '-') i++;
                        startString = n.Substring(si, (i - si) + 1);
                    }
                    else
                    {
                        // A later '-' ends the start value; whatever follows is the end value, and
                        // nothing following means "to the end", as in "3-".
                        i++;
                        single = false;
                        endString = n.Substring(i, n.Length - i);
                        last = string.IsNullOrEmpty(endString);
                        i = n.Length;
                    }
                    continue;
                }
                startString = startString + c;
            }
            // After the loop the start value must be a digit, or a '-' followed by a digit.
            if (string.IsNullOrEmpty(startString) || startString == "-") return false;

            if (startString[0] == '-')
            {
                if (startString.Length < 2 || !Char.IsDigit(startString[1]))
                    return false;
            }
            else if (!Char.IsDigit(startString[0]))
                return false;

            startString = Utils.Num.ExtractNumber(startString);
            endString = Utils.Num.ExtractNumber(endString);

            start = Utils.Num.ToInt(startString, 0);
            end = Utils.Num.ToInt(endString, 0);

            // For a single position a negative value counts from the end: with five items "-2"
            // gives 5-2+1 = 4, and end equals start.
            if (single)
            {
                if (start < 0)
                    start = (count + start) + 1;
                end = start;
            }
            else if (last)
            {
                if (start < 0)
                    start = (count + start) + 1;
                end = count;
            }
            else
            {
                // Both ends may be negative and are put in order, so with five items "-2--1" gives
                // 4..5 and "4-2" gives 2..4.
                if (start < 0)
                    start = (count + start) + 1;
                if (end < 0)
                    end = (count + end) + 1;
                int s = start;
                int e = end;
                start = Math.Min(s, e);
                end = Math.Max(s, e);
            }
            return true;
        }

        /// <summary>
        /// Finds the range for operations like $deltok
        /// </summary>
        /// <param name="count"></param>
        /// <param name="n"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        private static void DelTokRange(int count, string n, out int start, out int end)
        {
            // Same parsing as GetTokRange but without rejecting input: anything it can't read
            // leaves start and end at 0, a range no 1-based position falls in.
            n = n.Replace(" ", string.Empty);
            start = 0;
            end = 0;

            // strip
            for (int i = 0; i < n.Length; i++)
            {
                // If a digit shows up after other leading characters, e.g. "x3", parsing stops
                // with the 0..0 range; a leading digit or '-' leaves n as it is.
                if (Char.IsDigit(n[i]))
                {
                    if (i > 0) return;
                    if (i <= 0) break;
                    i--;
                    n = n.Substring(i, n.Length - i);
                    break;
                }
                if (n[i] == '-')
                {
                    if (i <= 0) break;
                    i--;
                    n = n.Substring(i, n.Length - i);
                    break;
                }
            }

            bool single = true;

            string startString = string.Empty;
            string endString = string.Empty;
            bool last = false; // $gettok(abcdef,3-,32)
            for (int i = 0; i < n.Length; i++)
            {
                var c = n[i];
                if (c == '-')
                {
                    if (i == 0)
                    {
                        int si = i;
                        while (i + 1 < n.Length && n[i + 1] != '-') i++;
                        startString = n.Substring(si, (i - si) + 1);
                    }
                    else
                    {
                        i++;
                        single = false;
                        endString = n.Substring(i, n.Length - i);
                        last = string.IsNullOrEmpty(endString);
                        i = n.Length;
                    }
                    continue;
                }
                startString = startString + c;
            }

            // An empty start or a bare "-" also leaves the 0..0 range.
            if (string.IsNullOrEmpty(startString) || startString == "-") return;

            startString = Utils.Num.ExtractNumber(startString);
            endString = Utils.Num.ExtractNumber(endString);

            start = Utils.Num.ToInt(startString, 0);
            end = Utils.Num.ToInt(endString, 0);

            // With five items, "2" gives 2..2, "-1" gives 5..5, "3-" gives 3..5 and "4-2" gives
            // 2..4; "0" gives 0..0, so DelTok removes nothing.
            if (single)
            {
                if (start < 0)
                    start = (count + start) + 1;
                end = start;
                return;
            }
            if (last)
            {
                if (start < 0)
                    start = (count + start) + 1;
                end = count;
                return;
            }
            if (start < 0)
                start = (count + start) + 1;
            if (end < 0)
                end = (count + end) + 1;
            int s = start;
            int e = end;
            start = Math.Min(s, e);
            end = Math.Max(s, e);
        }
    }
}
