/*
 * Implements the script commands and lookups for named hash tables that the whole client shares:
 * making, freeing, renaming, adding to, incrementing, decrementing and deleting from tables,
 * loading them from files and saving them to files, plus the $hget and $hfind style queries. Every
 * handler works on the static Dictionarys map, which maps a table name, ignoring case, to a
 * HashTable whose keys are item names (also ignoring case) and whose values are UserVariable
 * entries. Command handlers receive the command line split into param, with the command word at
 * index 0. They treat an optional token starting with '-' as a block of single-letter switches.
 * They report failures through Scripting.ShowScriptError and confirmations through
 * Scripting.ClientMessage. Items given auto-decrease, auto-increase or timed removal are also
 * listed in their table's AutoAdjustItems, and each call to Adjust walks those lists to step
 * counters and drop expired entries.
 */
using ZensaLix.IRC.Client;
using ZensaLix.Utils;
using ZensaLix.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.IRC.Scripting.Classes
{
    /// <summary>
    /// Static command layer over the shared table registry; it holds no state apart from
    /// Dictionarys.
    /// </summary>
    internal static class HashTables
    {
        /// <summary>
        /// Registry of every table, shared by all handlers and by Adjust. Because the comparer is
        /// OrdinalIgnoreCase, "Nicks" and "nicks" name the same table, so a duplicate check or a
        /// rename between the two spellings counts as the same entry.
        /// </summary>
        private static readonly Dictionary<string, HashTable<string, UserVariable>> Dictionarys =
            new Dictionary<string, HashTable<string, UserVariable>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Creates a hash table using the specified options.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="script">Script raising this command</param>
        /// <param name="line"></param>
        internal static void Hmake(string[] param, Script script, int line)
        {
            // param[0] is the command word, so parsing starts at index 1, where either the switch
            // token or the table name sits.
            var p = 1;
            // parse the switches
            var s = false;
            // Only the first argument is checked for switches. Each character of that token is
            // tested, so "-s" and "-xs" both set s, and letters with no case, including the
            // leading '-', are ignored.
            if (p < param.Length && !string.IsNullOrEmpty(param[p]) && param[p][0] == '-')
            {
                //process switches
                for (int i = 0; i < param[p].Length; i++)
                {
                    switch (param[p][i])
                    {
                        case 's':
                            s = true;
                            break;
                    }
                }
                // Step past the switch token so that param[p] is the table name.
                p++;  //update
            }

            // Without a table name there is nothing to make, so the command stops here.
            if (p >= param.Length)
            {
                Scripting.ShowScriptError(script, "/hmake: " + Language.InsufficientParameters, line);
                return;
            }
            string tablename = param[p];
            // Default table size to 100
            int tableslots = 100;
            // The slot count is optional. If the next token is missing or fails Num.IsNumeric, it
            // is ignored and the default of 100 stays.
            p++;
            if (p < param.Length && ZensaLix.Utils.Num.IsNumeric(param[p]))
            {
                // If the conversion throws, the error is shown but execution goes on with
                // tableslots still at 100, so the table is still created.
                try
                {
                    tableslots = Convert.ToInt32(param[p]);
                }
                catch
                {
                    Scripting.ShowScriptError(script, string.Format("/hmake: " + Language.InvalidParameters, tablename), line);
                }
            }

            //check if we have a hash table that way
            if (Dictionarys.ContainsKey(tablename))
            {
                // An existing table, even one spelled with different case, is never replaced; the
                // command just reports it.
                Scripting.ShowScriptError(script, "/hmake: " + string.Format(Language.Table0Exists, tablename), line);
                return;
            }

            //alright, add an hash table
            try
            {
                // The slot count is only the Dictionary's starting capacity and is kept in
                // OriginalSize for $hget(...).size. Dictionary grows past it, so it does not cap
                // the item count. A negative capacity makes the constructor throw, which the catch
                // below reports.
                var table =
                    new HashTable<string, UserVariable>(tableslots, StringComparer.OrdinalIgnoreCase)
                    {
                        OriginalSize = tableslots
                    };
                // The table becomes visible to every other command from this point on.
                Dictionarys.Add(tablename, table);

                // The final argument is !s, so the -s switch flips it for this confirmation, as in
                // every handler here.
                Scripting.ClientMessage(string.Format(Language.MadeHashTable01, tablename, tableslots), WindowControl.SelectedWindow, false, !s);
            }
            catch
            {
                Scripting.ShowScriptError(script, string.Format("/hmake: " + Language.InvalidParameters, tablename), line);
            }
        }

        /// <summary>
        /// Frees a hash table.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="script">Script raising this command</param>
        /// <param name="line"></param>
        internal static void Hfree(string[] param, Script script, int line)
        {
            // Same layout as /hmake: an optional switch token at index 1, then the table name or
            // pattern.
            var p = 1;
            // parse the switches
            var s = false;
            // The w switch turns the name into a wildcard pattern that can free many tables at
            // once.
            var w = false;
            if (p < param.Length && !string.IsNullOrEmpty(param[p]) && param[p][0] == '-')
            {
                //process switches
                for (int i = 0; i < param[p].Length; i++)
                {
                    switch (param[p][i])
                    {
                        case 's':
                            s = true;
                            break;
                        case 'w':
                            w = true;
                            break;
                    }
                }
                p++;  //update
            }

            // A name or pattern is required.
            if (p >= param.Length)
            {
                Scripting.ShowScriptError(script, "/hfree: " + Language.InsufficientParameters, line);
                return;
            }

            var tablename = param[p];

            // Exact path: the table must exist, or an error is shown.
            if (!w)
            {
                if (!Dictionarys.ContainsKey(tablename))
                {
                    Scripting.ShowScriptError(script, string.Format("/hfree: " + Language.NoSuchTable0, tablename), line);
                    return;
                }

                // The item count is read before removal so the message can report how many items
                // the freed table held.
                int count = Dictionarys[tablename].Count;
                Dictionarys.Remove(tablename);
                Scripting.ClientMessage(string.Format(Language.FreedHashTable01, tablename, count), WindowControl.SelectedWindow, false, !s);
            }
            else
            {
                var count = 0;
                // The table name argument is compiled into a wildcard matcher, which is tested
                // against every registered table name.
                var wc = MetaRegexExt.WildCard(tablename, true);
                // The keys are copied into an array first because removing entries from a
                // Dictionary while enumerating its Keys would throw InvalidOperationException.
                string[] keys = new string[Dictionarys.Count];
                Dictionarys.Keys.CopyTo(keys, 0);
                foreach (var key in keys)
                {
                    // Only names that match the pattern are removed and counted.
                    if (!wc.IsMatch(key)) continue;
                    if (Dictionarys.ContainsKey(key))
                    {
                        Dictionarys.Remove(key);
                    }
                    // In wildcard mode count is the number of tables freed, not items, so the
                    // message differs from the exact path.
                    count++;
                }
                // If no table matches, this still reports 0 tables rather than showing an error.
                Scripting.ClientMessage(string.Format(Language.Freed0HashTablesMatching1, count, tablename), WindowControl.SelectedWindow, false, !s);
            }
        }

        /// <summary>
        /// Adds an entry to a hash table.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="script">Script raising this command</param>
        /// <param name="line"></param>
        internal static void Hadd(string[] param, Script script, int line)
        {
            // Joining and re-splitting with RemoveEmptyEntries collapses runs of spaces, so the
            // data "a   b" is stored as "a b" and leading or trailing spaces are lost.
            param = string.Join(" ", param).Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            // p walks the arguments: switches, then table, then item, then the data that fills the
            // rest of the line.
            var p = 1;
            // parse the switches
            var s = false;
            // m makes a missing table on demand, using maxSize as its slot count.
            var m = false;
            // -1 means no -u switch was given; 0 means remove when the script ends; a positive
            // value is a lifetime in seconds.
            var parseUnset = -1;
            var parseAutoDecrease = false;
            var binary = false;
            var noEncode = false;
            // Slot count for a table made by -m when no digits follow the m.
            int maxSize = 100;
            if (p < param.Length && !string.IsNullOrEmpty(param[p]) && param[p][0] == '-')
            {
                //process switches
                for (int i = 0; i < param[p].Length; i++)
                {
                    switch (param[p][i])
                    {
                        // With -b the data argument names a script binary variable whose bytes
                        // become the item's value.
                        case 'b':
                            binary = true;
                            break;
                        // -c chooses NoNullValue instead of Copy when the binary variable is read.
                        case 'c':
                            noEncode = true;
                            break;
                        // Digits that follow m in the same token form the size. For "-m50s",
                        // lastChar stops at 's', so Substring gives "50" and maxSize becomes 50.
                        // The outer loop then meets '5' and '0', which match no case, and 's'
                        // still sets s.
                        case 'm':
                            m = true;
                            var lastChar = i + 1;
                            while (lastChar < param[p].Length && char.IsDigit(param[p][lastChar]))
                                lastChar++;
                            // If no digits follow, the substring is empty and maxSize is passed as
                            // the fallback, so the default of 100 is kept.
                            maxSize = Num.ToInt(param[p].Substring(i + 1, lastChar - (i + 1)), maxSize);
                            break;
                        case 's':
                            s = true;
                            break;
                        // Digits are read the same way as for m: "-u30" gives 30 seconds, "-u0"
                        // gives 0, and a bare "-u" keeps -1 through the fallback, which is the
                        // same as not giving the switch.
                        case 'u':
                            lastChar = i + 1;
                            while (lastChar < param[p].Length && char.IsDigit(param[p][lastChar]))
                                lastChar++;
                            parseUnset = Num.ToInt(param[p].Substring(i + 1, lastChar - (i + 1)), -1);
                            break;
                        // -z marks the item for auto-decrease, which Adjust carries out.
                        case 'z':
                            parseAutoDecrease = true;
                            break;
                    }
                }
                p++;  //update
            }
            // A table and an item name are required. The data may be absent, in which case it
            // becomes an empty string.
            if (param.Length < p + 2)
            {
                Scripting.ShowScriptError(script, "/hadd: " + Language.InsufficientParameters, line);
                return;
            }
            var tablename = param[p];
            p++;
            var item = param[p];
            p++;
            // Everything after the item, joined with single spaces, is the value.
            var data = string.Join(" ", param, p, param.Length - p).Trim(new[] { ' ' });

            // Stays empty unless -b is used; it is copied into the item's Bvalue further down.
            var bData = new byte[0];
            if (binary)
            {
                // In binary mode only the first word of the data is used, and it must be a binary
                // variable name starting with '&'.
                param = data.Split(new[] { ' ' });

                if (param.Length < 1 || !param[0].StartsWith("&", StringComparison.Ordinal))
                {
                    Scripting.ShowScriptError(script, "/hadd: " + Language.InvalidParameters, line);
                    return;
                }

                data = param[0];
                // A binary variable can only come from a running script, so a null script is
                // rejected along with an unknown name.
                if (script == null || !script.BinaryVariables.ContainsKey(data))
                {
                    Scripting.ShowScriptError(script, "/hadd: " + Language.InvalidParameters, line);
                    return;
                }

                // With -c the bytes come from NoNullValue, otherwise from Copy.
                bData = noEncode ? script.BinaryVariables[data].NoNullValue.ToArray() : script.BinaryVariables[data].Copy;

                try
                {
                    // The decoded text only seeds a new item's Val; it is replaced by an empty
                    // string once the binary branch below runs.
                    data = Encoding.UTF8.GetString(bData);
                }
                catch
                {
                    Scripting.ShowScriptError(script, "/hadd: " + Language.OutOfMemory, line);
                    return;
                }
            }

            // Without -m, adding to a missing table is an error. With -m the table is made first.
            if (!m && !Dictionarys.ContainsKey(tablename))
            {
                Scripting.ShowScriptError(script, string.Format("/hadd: " + Language.NoSuchTable0, tablename), line);
                return;
            }

            if (m && !Dictionarys.ContainsKey(tablename))
            {
                // Made just as /hmake would, with OriginalSize set so that $hget(...).size reports
                // maxSize.
                var newTable = new HashTable<string, UserVariable>(maxSize, StringComparer.OrdinalIgnoreCase)
                {
                    OriginalSize = maxSize
                };
                Dictionarys.Add(tablename, newTable);
                Scripting.ClientMessage(string.Format(Language.MadeHashTable01, tablename, maxSize), WindowControl.SelectedWindow, false, !s);
            }
            // From here the table is certain to exist.
            var table = Dictionarys[tablename];
            UserVariable uv;
            // A new item is created, while an existing one is updated in place, so flags not set
            // below, such as AutoIncrease, are kept.
            if (!table.ContainsKey(item))
            {
                uv = new UserVariable(item, data);
                table.Add(item, uv);
            }
            else
            {
                uv = table[item];
                uv.Val = data;
            }

            // A binary item keeps its bytes in Bvalue and an empty Val. $hget and /hsave choose
            // between the two through the Binary flag.
            if (binary)
            {
                uv.Val = string.Empty;
                uv.Bvalue.Clear();
                uv.Bvalue.AddRange(bData);
            }

            // The flag always follows the latest add, so re-adding without -b marks the item as
            // text again.
            uv.Binary = binary;

            // -uN: the item expires N seconds from now. Adjust removes it after UnsetAt has
            // passed.
            if (parseUnset > 0)
            {
                uv.UnsetAt = DateTime.Now.AddSeconds(parseUnset);
                uv.AutoRemove = true;
            }
            else if (parseUnset == 0)
            {
                // With no script to attach to, the item is given an expiry of now, so the next
                // Adjust call removes it.
                if (script == null)
                {
                    uv.UnsetAt = DateTime.Now.AddSeconds(parseUnset);
                    uv.AutoRemove = true;
                }
                else
                    script.RunAfter.Add("/!.hdel " + tablename + " " + item);
            }
            else
            {
                // Adding without -u clears timed removal; UnsetAt is left as it was but is no
                // longer checked.
                uv.AutoRemove = false;
            }
            // -z is applied on every add, so adding again without it turns auto-decrease off.
            uv.AutoDecrease = parseAutoDecrease;

            // AutoAdjustItems must list exactly the items that carry an auto flag, because Adjust
            // visits only the names listed there. An item that loses all its flags is removed from
            // the list.
            if (uv.AutoDecrease || uv.AutoIncrease || uv.AutoRemove)
            {
                if (!table.AutoAdjustItems.ContainsKey(uv.Name)) table.AutoAdjustItems.Add(uv.Name, uv.Name);
            }
            else if (table.AutoAdjustItems.ContainsKey(uv.Name))
            {
                table.AutoAdjustItems.Remove(uv.Name);
            }

            // Confirmation message for the added item; -s flips its final argument.
            Scripting.ClientMessage(string.Format(Language.AddedItem0ToHashTable1, item, tablename), WindowControl.SelectedWindow, false, !s);
        }

        /// <summary>
        /// Increments a hash table entry.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="script">Script raising this command</param>
        /// <param name="line"></param>
        internal static void Hinc(string[] param, Script script, int line)
        {
            // Same switch set as /hadd. Here -b names the binary variable that holds the amount,
            // not the value.
            var p = 1;
            // parse the switches
            var s = false;
            var m = false;
            var parseUnset = -1;
            var parseAutoDecrease = false;
            var binary = false;
            var noEncode = false;
            int maxSize = 100;
            if (p < param.Length && !string.IsNullOrEmpty(param[p]) && param[p][0] == '-')
            {
                //process switches
                for (int i = 0; i < param[p].Length; i++)
                {
                    switch (param[p][i])
                    {
                        case 'b':
                            binary = true;
                            break;
                        case 'c':
                            noEncode = true;
                            break;
                        case 'm':
                            m = true;
                            var lastChar = i + 1;
                            while (lastChar < param[p].Length && char.IsDigit(param[p][lastChar]))
                                lastChar++;
                            maxSize = Num.ToInt(param[p].Substring(i + 1, lastChar - (i + 1)), maxSize);
                            break;
                        case 's':
                            s = true;
                            break;
                        case 'u':
                            lastChar = i + 1;
                            while (lastChar < param[p].Length && char.IsDigit(param[p][lastChar]))
                                lastChar++;
                            parseUnset = Num.ToInt(param[p].Substring(i + 1, lastChar - (i + 1)), -1);
                            break;
                        case 'z':
                            parseAutoDecrease = true;
                            break;
                    }
                }
                p++;  //update
            }
            // A table and an item are required; the amount is optional.
            if (param.Length < p + 2)
            {
                Scripting.ShowScriptError(script, "/hinc: " + Language.InsufficientParameters, line);
                return;
            }
            var tablename = param[p];
            p++;
            var item = param[p];
            p++;

            // Default step of 1. A non-numeric amount also falls back to 1.
            var amount = 1M;
            if (p < param.Length)
            {
                // In binary mode the token is looked up as a binary variable name directly, and
                // its bytes are decoded as UTF-8 text and parsed as the amount.
                if (binary)
                {
                    if (script == null || !script.BinaryVariables.ContainsKey(param[p]))
                    {
                        Scripting.ShowScriptError(script, "/hinc: " + Language.InvalidParameters, line);
                        return;
                    }

                    byte[] bData = noEncode
                        ? script.BinaryVariables[param[p]].NoNullValue.ToArray()
                        : script.BinaryVariables[param[p]].Copy;

                    amount = Num.ToDecimal(Encoding.UTF8.GetString(bData), 1M);
                }
                else
                    amount = Num.ToDecimal(param[p], 1M);
            }

            // Without -m the table must already exist.
            if (!m && !Dictionarys.ContainsKey(tablename))
            {
                Scripting.ShowScriptError(script, string.Format("/hinc: " + Language.NoSuchTable0, tablename), line);
                return;
            }

            // With -m, a missing table is made with maxSize slots before the increment.
            if (m && !Dictionarys.ContainsKey(tablename))
            {
                var newTable = new HashTable<string, UserVariable>(maxSize, StringComparer.OrdinalIgnoreCase)
                {
                    OriginalSize = maxSize
                };
                Dictionarys.Add(tablename, newTable);
                Scripting.ClientMessage(string.Format(Language.MadeHashTable01, tablename, maxSize), WindowControl.SelectedWindow, false, !s);
            }
            var table = Dictionarys[tablename];
            UserVariable uv;
            // A missing item starts at the amount itself, as if counting up from zero.
            if (!table.ContainsKey(item))
            {
                uv = new UserVariable(item, amount.ToString());
                table.Add(item, uv);
            }
            else
            {
                uv = table[item];
                // A non-numeric current value counts as 0. Example: value "5" and "/hinc t x 3"
                // gives "8"; value "abc" with the default step gives "1".
                uv.Val = (Num.ToDecimal(uv.Val, 0M) + amount).ToString();
            }

            // Timed removal works as in /hadd, except that there is no else branch: leaving out -u
            // does not clear an existing AutoRemove.
            if (parseUnset > 0)
            {
                uv.UnsetAt = DateTime.Now.AddSeconds(parseUnset);
                uv.AutoRemove = true;
            }
            else if (parseUnset == 0)
            {
                if (script == null)
                {
                    uv.UnsetAt = DateTime.Now.AddSeconds(parseUnset);
                    uv.AutoRemove = true;
                }
                else
                    script.RunAfter.Add("/!.hdel " + tablename + " " + item);
            }
            // Auto-decrease is reset on every increment unless -z is given again.
            uv.AutoDecrease = parseAutoDecrease;

            // Keeps AutoAdjustItems matching the item's flags so that Adjust sees the change.
            if (uv.AutoDecrease || uv.AutoIncrease || uv.AutoRemove)
            {
                if (!table.AutoAdjustItems.ContainsKey(uv.Name)) table.AutoAdjustItems.Add(uv.Name, uv.Name);
            }
            else if (table.AutoAdjustItems.ContainsKey(uv.Name))
            {
                table.AutoAdjustItems.Remove(uv.Name);
            }

            // Confirmation message for the incremented item; -s flips its final argument.
            Scripting.ClientMessage(string.Format(Language.IncItem0InHashTable1, item, tablename), WindowControl.SelectedWindow, false, !s);
        }

        /// <summary>
        /// Decrements a hash table entry.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="script">Script raising this command</param>
        /// <param name="line"></param>
        internal static void Hdec(string[] param, Script script, int line)
        {
            // Same parsing as /hinc. Only the arithmetic sign and the message differ.
            var p = 1;
            // parse the switches
            var s = false;
            var m = false;
            var parseUnset = -1;
            var parseAutoDecrease = false;
            var binary = false;
            var noEncode = false;
            int maxSize = 100;
            if (p < param.Length && !string.IsNullOrEmpty(param[p]) && param[p][0] == '-')
            {
                //process switches
                for (int i = 0; i < param[p].Length; i++)
                {
                    switch (param[p][i])
                    {
                        case 'b':
                            binary = true;
                            break;
                        case 'c':
                            noEncode = true;
                            break;
                        case 'm':
                            m = true;
                            var lastChar = i + 1;
                            while (lastChar < param[p].Length && char.IsDigit(param[p][lastChar]))
                                lastChar++;
                            maxSize = Num.ToInt(param[p].Substring(i + 1, lastChar - (i + 1)), maxSize);
                            break;
                        case 's':
                            s = true;
                            break;
                        case 'u':
                            lastChar = i + 1;
                            while (lastChar < param[p].Length && char.IsDigit(param[p][lastChar]))
                                lastChar++;
                            parseUnset = Num.ToInt(param[p].Substring(i + 1, lastChar - (i + 1)), -1);
                            break;
                        case 'z':
                            parseAutoDecrease = true;
                            break;
                    }
                }
                p++;  //update
            }
            // A table and an item are required; the amount is optional.
            if (param.Length < p + 2)
            {
                Scripting.ShowScriptError(script, "/hdec: " + Language.InsufficientParameters, line);
                return;
            }
            var tablename = param[p];
            p++;
            var item = param[p];
            p++;

            // The amount is subtracted. Because the fallback is 1, a non-numeric amount subtracts
            // 1.
            var amount = 1M;
            if (p < param.Length)
            {
                // The binary amount is read from a script binary variable exactly as in /hinc.
                if (binary)
                {
                    if (script == null || !script.BinaryVariables.ContainsKey(param[p]))
                    {
                        Scripting.ShowScriptError(script, "/hdec: " + Language.InvalidParameters, line);
                        return;
                    }

                    byte[] bData = noEncode
                        ? script.BinaryVariables[param[p]].NoNullValue.ToArray()
                        : script.BinaryVariables[param[p]].Copy;

                    amount = Num.ToDecimal(Encoding.UTF8.GetString(bData), 1M);
                }
                else
                    amount = Num.ToDecimal(param[p], 1M);
            }

            // Without -m the table must already exist.
            if (!m && !Dictionarys.ContainsKey(tablename))
            {
                Scripting.ShowScriptError(script, string.Format("/hdec: " + Language.NoSuchTable0, tablename), line);
                return;
            }

            // With -m, a missing table is made with maxSize slots before the decrement.
            if (m && !Dictionarys.ContainsKey(tablename))
            {
                var newTable = new HashTable<string, UserVariable>(maxSize, StringComparer.OrdinalIgnoreCase)
                {
                    OriginalSize = maxSize
                };
                Dictionarys.Add(tablename, newTable);
                Scripting.ClientMessage(string.Format(Language.MadeHashTable01, tablename, maxSize), WindowControl.SelectedWindow, false, !s);
            }
            var table = Dictionarys[tablename];
            UserVariable uv;
            if (!table.ContainsKey(item))
            {
                // A new item starts at minus amount, as though it had counted down from zero.
                uv = new UserVariable(item, (-amount).ToString());
                table.Add(item, uv);
            }
            else
            {
                uv = table[item];
                // Example: value "10" and "/hdec t x 4" gives "6". A non-numeric value is taken as
                // 0, so it becomes "-4".
                uv.Val = (Num.ToDecimal(uv.Val, 0M) - amount).ToString();
            }

            // Timed removal works as in /hinc; leaving out -u keeps any existing AutoRemove.
            if (parseUnset > 0)
            {
                uv.UnsetAt = DateTime.Now.AddSeconds(parseUnset);
                uv.AutoRemove = true;
            }
            else if (parseUnset == 0)
            {
                if (script == null)
                {
                    uv.UnsetAt = DateTime.Now.AddSeconds(parseUnset);
                    uv.AutoRemove = true;
                }
                else
                    script.RunAfter.Add("/!.hdel " + tablename + " " + item);
            }
            // As in /hinc, -z must be given again each time to keep auto-decrease.
            uv.AutoDecrease = parseAutoDecrease;
            if (uv.AutoDecrease || uv.AutoIncrease || uv.AutoRemove)
            {
                if (!table.AutoAdjustItems.ContainsKey(uv.Name)) table.AutoAdjustItems.Add(uv.Name, uv.Name);
            }
            else if (table.AutoAdjustItems.ContainsKey(uv.Name))
            {
                table.AutoAdjustItems.Remove(uv.Name);
            }

            // Confirmation message for the decremented item; -s flips its final argument.
            Scripting.ClientMessage(string.Format(Language.DecItem0InHashTable1, item, tablename), WindowControl.SelectedWindow, false, !s);
        }

        /// <summary>
        /// Removes an entry from a hash table.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="script">Script raising this command</param>
        /// <param name="line"></param>
        /// <param name="quiet"></param>
        internal static void Hdel(string[] param, Script script, int line, bool quiet)
        {
            // quiet comes from the caller, not from a switch. It is ORed into the message
            // argument, so a quiet call, such as one queued by the -u0 path, behaves the same
            // whether or not -s was given.
            var p = 1;
            // parse the switches
            var s = false;
            // w makes the item argument a wildcard pattern over item names.
            var w = false;
            if (p < param.Length && !string.IsNullOrEmpty(param[p]) && param[p][0] == '-')
            {
                //process switches
                for (int i = 0; i < param[p].Length; i++)
                {
                    switch (param[p][i])
                    {
                        case 's':
                            s = true;
                            break;
                        case 'w':
                            w = true;
                            break;
                    }
                }
                p++;  //update
            }

            // Both a table and an item (or pattern) are required.
            if (param.Length < p + 2)
            {
                Scripting.ShowScriptError(script, "/hdel: " + Language.InsufficientParameters, line);
                return;
            }

            var tablename = param[p];
            p++;
            var item = param[p];

            // A missing table is an error even in wildcard mode.
            if (!Dictionarys.ContainsKey(tablename))
            {
                Scripting.ShowScriptError(script, string.Format("/hdel: " + Language.NoSuchTable0, tablename), line);
                return;
            }
            var table = Dictionarys[tablename];
            if (!w)
            {
                // Deleting an item that does not exist is silently ignored and gives no message.
                if (table.ContainsKey(item))
                {
                    table.Remove(item);
                    // The item is also removed from AutoAdjustItems so the list keeps naming only
                    // live items.
                    if (table.AutoAdjustItems.ContainsKey(item)) table.AutoAdjustItems.Remove(item);
                    Scripting.ClientMessage(string.Format(Language.DeletedItem0FromHashTable1, item, tablename), WindowControl.SelectedWindow, false, !s || quiet);
                }
            }
            else
            {
                var count = 0;
                // The pattern is matched against item names only, never values.
                var wc = MetaRegexExt.WildCard(item, true);
                // The keys are copied first because the loop removes entries from the table it is
                // going through.
                string[] keys = new string[table.Keys.Count];
                table.Keys.CopyTo(keys, 0);
                foreach (var key in keys)
                {
                    // Each copied key is checked again before removal.
                    if (!table.ContainsKey(key)) continue;
                    if (!wc.IsMatch(key)) continue;
                    table.Remove(key);
                    if (table.AutoAdjustItems.ContainsKey(key)) table.AutoAdjustItems.Remove(key);
                    count++;
                }
                // Reports how many items matched and were removed, along with the pattern and the
                // table.
                Scripting.ClientMessage(string.Format(Language.Deleted01ItemsFromHashTable2, count, item, tablename), WindowControl.SelectedWindow, false, !s || quiet);
            }
        }

        /// <summary>
        /// Loads an hash table from a file.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="script"></param>
        /// <param name="line"></param>
        internal static void Hload(string[] param, Script script, int line)
        {
            // Everything after the command word is re-split with Strings.SplitQuotes, so a quoted
            // path containing spaces stays one argument. That is why p starts at 0 here.
            var parameters = Strings.SplitQuotes(string.Join(" ", param, 1, param.Length - 1), false);
            var p = 0;
            // parse the switches
            var s = false;
            // n: items are keyed by record or line number instead of names read from the file.
            var n = false;
            // i reads an INI-style section; it takes priority over b and B.
            var i = false;
            // b reads binary records with 2-byte length prefixes; B reads them with 4-byte
            // prefixes.
            var b = false;
            var B = false;
            var m = false;
            int maxSize = 100;
            if (p < parameters.Count && !string.IsNullOrEmpty(parameters[p]) && parameters[p][0] == '-')
            {
                //process switches
                for (int j = 0; j < parameters[p].Length; j++)
                {
                    switch (parameters[p][j])
                    {
                        case 'b':
                            b = true;
                            break;
                        case 'B':
                            B = true;
                            break;
                        case 'i':
                            i = true;
                            break;
                        case 'n':
                            n = true;
                            break;
                        case 's':
                            s = true;
                            break;
                        case 'm':
                            m = true;
                            var lastChar = j + 1;
                            while (lastChar < parameters[p].Length && char.IsDigit(parameters[p][lastChar]))
                                lastChar++;
                            maxSize = Num.ToInt(parameters[p].Substring(j + 1, lastChar - (j + 1)), maxSize);
                            break;
                    }
                }
                p++;  //update
            }

            // A table name and a file name are required. A third argument is the optional INI
            // section name.
            if (p + 2 > parameters.Count)
            {
                Scripting.ShowScriptError(script, "/hload: " + Language.InsufficientParameters, line);
                return;
            }
            var tablename = parameters[p];
            p++;
            // The file argument is resolved through Files.FindPath before it is checked and
            // opened.
            var filename = Files.FindPath(parameters[p]);
            // -m makes the table when it is missing, so a load can create its target.
            if (m && !Dictionarys.ContainsKey(tablename))
            {
                var newTable = new HashTable<string, UserVariable>(maxSize, StringComparer.OrdinalIgnoreCase)
                {
                    OriginalSize = maxSize
                };
                Dictionarys.Add(tablename, newTable);
                Scripting.ClientMessage(string.Format(Language.MadeHashTable01, tablename, maxSize), WindowControl.SelectedWindow, false, !s);
            }
            // Without -m, loading into a missing table is an error, and nothing is read.
            if (!Dictionarys.ContainsKey(tablename))
            {
                Scripting.ShowScriptError(script, "/hload: " + string.Format(Language.NoSuchTable0, tablename), line);
                return;
            }
            if (!File.Exists(filename))
            {
                Scripting.ShowScriptError(script, "/hload: " + string.Format(Language.UnableToOpenFile0, filename), line);
                return;
            }
            // Binary formats are used only when b or B is given and i is not.
            if (!i && (b || B))
            {
                var input = new List<byte>();
                try
                {
                    // The whole file is buffered into a list before parsing, so every length
                    // prefix can be checked against the data already read.
                    using (var file = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        var buffer = new byte[4096];
                        int bytes;
                        while ((bytes = file.Read(buffer, 0, buffer.Length)) > 0)
                            for (var y = 0; y < bytes; y++)
                                input.Add(buffer[y]);
                    }
                }
                catch
                {
                    Scripting.ShowScriptError(script, "/hload: " + string.Format(Language.UnableToOpenFile0, filename), line);
                    return;
                }

                // A file shorter than one 2-byte prefix returns without any message.
                if (input.Count < 2) return;

                // Without -n, records alternate between name and data. first says which kind comes
                // next.
                var first = true;
                UserVariable uv = null;

                try
                {
                    // count numbers the records. It becomes the item key only in -n mode.
                    var count = 0;
                    for (var z = 0; z < input.Count; z++)
                    {
                        count++;
                        int itemLength;
                        if (B)
                        {
                            // The prefix is read with BitConverter in the machine's byte order,
                            // which matches what Hsave writes on the same platform. Reading past
                            // the end of the list throws, and the catch below turns that into a
                            // load error.
                            itemLength = BitConverter.ToInt32(new[] { input[z], input[z + 1], input[z + 2], input[z + 3] }, 0);
                            z += 4;
                        }
                        else
                        {
                            itemLength = BitConverter.ToUInt16(new[] { input[z], input[z + 1] }, 0);
                            z += 2;
                        }
                        // GetRange also throws if the length claims more bytes than remain.
                        byte[] readBytes = input.GetRange(z, itemLength).ToArray();

                        if (first && !n)
                        {
                            // A zero-length name record is treated as a corrupt file. Items loaded
                            // before this point stay in the table.
                            if (itemLength == 0)
                            {
                                Scripting.ShowScriptError(script, "/hload: " + string.Format("error loading hash table '{0}' from '{1}'", tablename, filename), line);
                                return;
                            }
                            // The name bytes are UTF-8 text. An existing item with that name is
                            // reused, and its data is overwritten by the next record.
                            var name = Encoding.UTF8.GetString(readBytes);
                            if (!Dictionarys[tablename].ContainsKey(name))
                            {
                                uv = new UserVariable(name, string.Empty);
                                Dictionarys[tablename].Add(name, uv);
                            }
                            else
                            {
                                uv = Dictionarys[tablename][name];
                            }
                            first = false;
                        }
                        else
                        {
                            if (n)
                            {
                                // With -n every record is data, keyed "1", "2", "3" and so on in
                                // file order.
                                var encode = count.ToString();
                                if (!Dictionarys[tablename].ContainsKey(encode))
                                {
                                    uv = new UserVariable(encode, string.Empty);
                                    Dictionarys[tablename].Add(encode, uv);
                                }
                                else
                                {
                                    uv = Dictionarys[tablename][encode];
                                }
                            }

                            // Loaded items are always binary, with Val emptied, just as in /hadd
                            // -b.
                            uv.Binary = true;
                            uv.Bvalue.Clear();
                            uv.Val = string.Empty;
                            uv.Bvalue.AddRange(readBytes);
                            // After a data record, the next record is a name again.
                            first = true;
                        }
                        // Jumps z to the last byte of this record; the loop's z++ then lands on
                        // the next prefix. Example with -b: z=0 and length 3 give z=2 after the
                        // prefix, the data is bytes 2 to 4, z becomes 4, then 5 for the next
                        // prefix.
                        z += readBytes.Length - 1;
                    }
                }
                catch
                {
                    Scripting.ShowScriptError(script, "/hload: " + string.Format("error loading hash table '{0}' from '{1}'", tablename, filename), line);
                    return;
                }
            }
            else
            {
                // Text formats read the whole file as lines through Files.ReadInvalidFile.
                var lines = Files.ReadInvalidFile(filename);
                // Move to the optional section name used by -i; the default is "hashtable".
                p++;

                var headname = "hashtable";
                if (p < parameters.Count) headname = parameters[p];

                if (i)
                {
                    for (var l = 0; l < lines.Count; l++)
                    {
                        // Only the first line that matches the section header is used, because of
                        // the break at the end of this block.
                        if (lines[l].Compare("[" + headname + "]", true))
                        {
                            var line1 = l + 1;
                            // The section ends at the first empty line, the next line starting
                            // with '[', or the end of the file.
                            while (line1 < lines.Count && !string.IsNullOrEmpty(lines[line1]) && lines[line1][0] != '[')
                            {
                                //allow comments //
                                if (lines[line1].StartsWith(";", StringComparison.Ordinal))
                                {
                                    line1++;
                                }
                                else
                                {
                                    // Only lines with '=' after at least one character are used.
                                    // Lines with no '=', or beginning with it, are skipped.
                                    var split = lines[line1].IndexOf("=", StringComparison.Ordinal);
                                    if (split > 0)
                                    {
                                        var splits = new string[2];
                                        splits[0] = lines[line1].Substring(0, split);
                                        split++;
                                        splits[1] = lines[line1].Substring(split, lines[line1].Length - split);
                                        // The key is kept untrimmed, and only a blank key is
                                        // skipped. The value goes through Strings.NoQt before it
                                        // is stored.
                                        if (!string.IsNullOrEmpty(splits[0].Trim()))
                                        {
                                            var value = Strings.NoQt(splits[1]);
                                            if (!Dictionarys[tablename].ContainsKey(splits[0]))
                                            {
                                                var uv = new UserVariable(splits[0], value);
                                                Dictionarys[tablename].Add(splits[0], uv);
                                            }
                                            else
                                            {
                                                Dictionarys[tablename][splits[0]].Val = value;
                                            }
                                        }
                                    }
                                    line1++;
                                }
                            }
                            break;
                        }
                    }
                }
                else if (n)
                {
                    // -n text mode: each line becomes one item keyed by its 1-based line number,
                    // including empty lines.
                    var count = 0;
                    for (var k = 0; k < lines.Count; k++)
                    {
                        count++;
                        var encode = count.ToString();
                        if (!Dictionarys[tablename].ContainsKey(encode))
                        {
                            var uv = new UserVariable(encode, lines[k]);
                            Dictionarys[tablename].Add(encode, uv);
                        }
                        else
                        {
                            Dictionarys[tablename][encode].Val = lines[k];
                        }
                    }
                }
                else
                {
                    // Default format: names and values on alternating lines. Example: lines
                    // "a","1","b","2","c" load a=1 and b=2, and the unpaired "c" is dropped.
                    for (var k = 0; k < lines.Count; k += 2)
                    {
                        var name = lines[k];
                        // An empty name line ends the load early, so items after a blank line are
                        // not read.
                        if (string.IsNullOrEmpty(name) || k + 1 >= lines.Count) break;
                        var value = lines[k + 1];
                        if (!Dictionarys[tablename].ContainsKey(name))
                        {
                            var uv = new UserVariable(name, value);
                            Dictionarys[tablename].Add(name, uv);
                        }
                        else
                        {
                            Dictionarys[tablename][name].Val = value;
                        }
                    }
                }
            }
            // Confirmation message naming the table and the resolved file path.
            Scripting.ClientMessage(string.Format(Language.LoadedHashTable0From1, tablename, filename), WindowControl.SelectedWindow, false, !s);
        }

        /// <summary>
        /// Changes a hash tables name.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="script">Script raising this command</param>
        /// <param name="line"></param>
        /// <param name="quiet"></param>
        internal static void Hrename(string[] param, Script script, int line, bool quiet)
        {
            // Takes exactly the old and new names at param[1] and param[2]; there is no switch
            // parsing.
            if (param.Length < 3)
            {
                Scripting.ShowScriptError(script, "/hrename: " + Language.InsufficientParameters, line);
                return;
            }
            if (!Dictionarys.ContainsKey(param[1]))
            {
                Scripting.ShowScriptError(script, "/hrename: " + string.Format(Language.NoSuchTable0, param[1]), line);
                return;
            }
            // Names are compared ignoring case, so renaming "foo" to "FOO" is rejected as already
            // existing.
            if (Dictionarys.ContainsKey(param[2]))
            {
                Scripting.ShowScriptError(script, "/hrename: " + string.Format(Language.Table0Exists, param[2]), line);
                return;
            }
            // The same HashTable object is moved under the new key, so items, sizes and
            // AutoAdjustItems all carry over.
            var table = Dictionarys[param[1]];
            Dictionarys.Remove(param[1]);
            Dictionarys.Add(param[2], table);
            // This message prints when the caller passes quiet, unlike the -s handling in the
            // other commands.
            Scripting.ClientMessage("/hrename: " + string.Format("renamed table '{0}' to '{1}'", param[1], param[2]), WindowControl.SelectedWindow, false, quiet);
        }

        /// <summary>
        /// Saves a hash table to a file.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="script">Script raising this command</param>
        /// <param name="line"></param>
        internal static void Hsave(string[] param, Script script, int line)
        {
            // Arguments are split as in Hload so quoted paths stay whole; p starts at 0.
            var parameters = Strings.SplitQuotes(string.Join(" ", param, 1, param.Length - 1), false);

            var p = 0;
            // parse the switches
            bool s = false, n = false, i = false, a = false, u = false, b = false, B = false;
            if (p < parameters.Count && !string.IsNullOrEmpty(parameters[p]) && parameters[p][0] == '-')
            {
                //process switches
                for (var j = 0; j < parameters[p].Length; j++)
                {
                    switch (parameters[p][j])
                    {
                        case 's':
                            s = true;
                            break;
                        case 'n':
                            n = true;
                            break;
                        case 'i':
                            i = true;
                            break;
                        case 'a':
                            a = true;
                            break;
                        case 'u':
                            u = true;
                            break;
                        case 'b':
                            b = true;
                            break;
                        case 'B':
                            B = true;
                            break;
                    }
                }
                p++;  //update
            }
            // A table name and a file path are required.
            if (p + 2 > parameters.Count)
            {
                Scripting.ShowScriptError(script, "/hsave: " + Language.InsufficientParameters, line);
                return;
            }
            var tablename = parameters[p];
            p++;
            var filepath = Files.FindPath(parameters[p]);
            p++;
            var headname = "hashtable";
            // The optional third argument names the INI section; the default is "hashtable".
            if (p < parameters.Count) headname = parameters[p];

            if (!Dictionarys.ContainsKey(tablename))
            {
                Scripting.ShowScriptError(script, string.Format("/hsave: " + Language.NoSuchTable0, tablename), line);
                return;
            }
            // Binary output is used when b or B is given, unless i overrides it.
            if (!i && (b || B))
            {
                try
                {
                    // we have to encode the data and save the table
                    using (var file = File.Open(filepath, a ? FileMode.Append : FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
                    {
                        // Without -a, OpenOrCreate keeps any old content, so the file is cut to
                        // zero length before writing.
                        if (!a) file.SetLength(0);
                        using (var output = new BinaryWriter(file, Encoding.UTF8))
                        {
                            var largeItems = false;
                            foreach (var uv in Dictionarys[tablename].Values)
                            {
                                // Items set to expire are skipped unless -u is given.
                                if (uv.AutoRemove && !u) continue;
                                // Binary items are written from Bvalue; text items as the UTF-8
                                // bytes of Val.
                                var data = uv.Binary ? uv.Bvalue.ToArray() : Encoding.UTF8.GetBytes(uv.Val);
                                // A 2-byte prefix cannot hold more than 65535, so such an item
                                // stops the save with an error. Records already written stay in
                                // the file.
                                if (b && data.Length > 65535) largeItems = true;
                                if (!n)
                                {
                                    var name = Encoding.UTF8.GetBytes(uv.Name);
                                    // Each name record is its byte length (2 bytes with -b, 4 with
                                    // -B) followed by the UTF-8 name. This is the layout Hload
                                    // reads back.
                                    var buffer = B ? BitConverter.GetBytes(name.Length) : BitConverter.GetBytes((ushort)name.Length);
                                    output.Write(buffer, 0, buffer.Length);
                                    output.Write(name, 0, name.Length);
                                }
                                if (largeItems)
                                {
                                    Scripting.ShowScriptError(script, "/hsave: " + string.Format("error saving hash table '{0}' to '{1}'", tablename, filepath), line);
                                    return;
                                }
                                // An empty value is written as a zero prefix with no bytes. Hload
                                // then reads it as an empty data record.
                                if (data.Length == 0)
                                {
                                    var empty = B ? BitConverter.GetBytes(0) : BitConverter.GetBytes((ushort)0);
                                    output.Write(empty, 0, empty.Length);
                                    continue;
                                }
                                // The value's length prefix uses the same width as the name's,
                                // followed by the value bytes.
                                var data2 = B ? BitConverter.GetBytes(data.Length) : BitConverter.GetBytes((ushort)data.Length);
                                output.Write(data2, 0, data2.Length);
                                output.Write(data, 0, data.Length);
                            }
                        }
                    }
                }
                catch (OutOfMemoryException)
                {
                    // Out-of-memory gets its own message. Every other exception is logged through
                    // Tools.SDebug and reported as a failure to open the file.
                    Scripting.ShowScriptError(script, "/hsave: " + Language.OutOfMemory, line);
                    return;
                }
                catch (Exception e) //couldn't open, or other error
                {
                    Tools.SDebug("/hsave: " + e.Message);
                    Scripting.ShowScriptError(script, "/hsave: " + string.Format(Language.UnableToOpenFile0, filepath), line);
                    return;
                }
            }
            else if (i)
            {
                // windows 'ini-based' hash table
                var inputLines = Files.ReadInvalidFile(filepath);
                inputLines = Ini.RemIniRemoveInvalid(inputLines, headname);
                // A blank line separates the new section from earlier content only when there is
                // any.
                if (inputLines.Count > 0) inputLines.Add(string.Empty);
                inputLines.Add("[" + headname + "]");
                var data = 0;
                foreach (UserVariable uv in Dictionarys[tablename].Values)
                {
                    if (uv.AutoRemove && !u) continue;
                    // With -n the keys become "n0", "n1" and so on, numbered only over the items
                    // actually written. Values are written as they are, while Hload passes them
                    // through Strings.NoQt.
                    inputLines.Add((n ? "n" + data : uv.Name) + "=" + uv.Val);
                    data++;
                }
                // The trailing blank line ends the section, which is where Hload's reader stops.
                inputLines.Add(string.Empty);
                // and add our new data
                if (!Files.WriteFileNoBom(filepath, string.Join(Environment.NewLine, inputLines.ToArray()), false))
                {
                    Scripting.ShowScriptError(script, "/hsave: " + string.Format(Language.UnableToOpenFile0, filepath), line);
                    return;
                }
            }
            else
            {
                // mirc-based text-based hash table
                try
                {
                    // Same open-or-append handling as the binary branch.
                    using (var file = File.Open(filepath, a ? FileMode.Append : FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
                    {
                        if (!a) file.SetLength(0);
                        using (var output = new StreamWriter(file))
                        {
                            foreach (UserVariable uv in Dictionarys[tablename].Values)
                            {
                                if (uv.AutoRemove && !u) continue;
                                // Line breaks are removed from values so each value takes exactly
                                // one line, keeping the name and value alternation that Hload
                                // expects.
                                if (!n) output.WriteLine(uv.Name);
                                output.WriteLine(uv.Val.Replace("\r\n", string.Empty).Replace("\n", string.Empty).Replace("\r", string.Empty));
                            }
                        }
                    }
                }
                catch (OutOfMemoryException)
                {
                    Scripting.ShowScriptError(script, "/hsave: " + Language.OutOfMemory, line);
                    return;
                }
                catch (Exception e) //couldn't open, or other error
                {
                    Tools.SDebug("/hsave: " + e.Message);
                    Scripting.ShowScriptError(script, "/hsave: " + string.Format(Language.UnableToOpenFile0, filepath), line);
                    return;
                }
            }
            // Confirmation message naming the table and the resolved file path.
            Scripting.ClientMessage("/hsave: " + string.Format(Language.SavedHashTable0To1, tablename, filepath), WindowControl.SelectedWindow, false, !s);
        }

        /// <summary>
        /// Gets a hash table entry.
        /// </summary>
        /// <returns></returns>
        internal static string Hget(List<string> parameters, Script script, string property)
        {
            // parameters[0] is a table name or a 1-based table index; property is the suffix such
            // as ".item", ".data", ".size" or ".unset".
            string tablename = parameters[0];
            if (Num.IsNumeric(tablename))
            {
                var table = Num.ToInt(tablename, -1);
                // $hget(0) with no item gives the number of tables.
                if (table == 0 && parameters.Count == 1) return Dictionarys.Count.ToString();
                var count = 0;
                // N selects the Nth table in Dictionary enumeration order, which is not sorted. If
                // N is out of range, tablename stays the number text and is looked up as a name.
                foreach (var key in Dictionarys.Keys)
                {
                    count++;
                    if (count != table) continue;
                    tablename = key;
                    break;
                }
            }
            if (!Dictionarys.ContainsKey(tablename))
            {
                // For a missing table, asking for item 0 with .item still returns "0" as the item
                // count. Every other query returns an empty string.
                if (parameters.Count == 2 && parameters[1].Compare("0", false) && property.Compare(".item", true))
                {
                    return "0";
                }
                return string.Empty;
            }
            var table1 = Dictionarys[tablename];

            // With only a table argument, .size gives the size recorded at creation, and anything
            // else gives the table's name, so $hget(1) returns the first table's name.
            if (parameters.Count == 1)
            {
                if (property.ToLower() == ".size")
                    return table1.OriginalSize.ToString();
                return tablename;
            }
            if (parameters.Count > 1)
            {
                var itemname = parameters[1];
                property = property.ToLower();

                // No property: a direct lookup by item name. A third argument starting with '&'
                // copies the value into that binary variable and returns its byte count instead of
                // the value.
                if (string.IsNullOrEmpty(property))
                {
                    UserVariable uv;
                    if (!table1.TryGetValue(itemname, out uv)) return string.Empty;
                    if (parameters.Count > 2 && parameters[2].StartsWith("&", StringComparison.Ordinal))
                        return SetBinVarData(script, uv, parameters[2]);
                    return uv.Val;
                }

                if (property.Compare(".unset", false))
                {
                    UserVariable uv;
                    if (!table1.TryGetValue(itemname, out uv)) return string.Empty;
                    // Seconds left before a timed item expires, truncated toward zero. Example:
                    // 90.7 s left gives "90". The result can be negative if Adjust has not yet
                    // removed an expired item.
                    if (uv.AutoRemove) return ((int)(uv.UnsetAt - DateTime.Now).TotalSeconds).ToString();
                    // For an auto-decrease item, the tick counter that Adjust lowers is returned
                    // instead.
                    if (uv.AutoDecrease) return uv.DecreaseTicks.ToString();
                    return "0";
                }

                // Beyond this point the item argument is a position, used only by .item and .data.
                if (!property.Compare(".item", false) && !property.Compare(".data", false)) return string.Empty;

                var temp = Num.ExtractNumber(itemname);
                itemname = string.Empty;

                var item = Num.ToInt(temp, -1);
                // Position 0 gives the number of items in the table.
                if (item == 0) return table1.Count.ToString();
                var count = 0;
                // Position N selects the Nth key in enumeration order. If N is past the end,
                // itemname stays empty, the lookup fails, and an empty string is returned.
                foreach (var key in table1.Keys)
                {
                    count++;
                    if (count != item) continue;
                    itemname = key;
                    break;
                }
                UserVariable uv2;
                if (!table1.TryGetValue(itemname, out uv2)) return string.Empty;
                if (!string.IsNullOrEmpty(itemname))
                {
                    // The property was lowered above, so ".Item" matches ".item".
                    switch (property)
                    {
                        case ".item":
                            return uv2.Name;
                        case ".data":
                            // As with a direct lookup, a '&' third argument copies the data into a
                            // binary variable and returns its byte count.
                            if (parameters.Count > 2 && parameters[2].StartsWith("&", StringComparison.Ordinal))
                                return SetBinVarData(script, uv2, parameters[2]);
                            return uv2.Val;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Copies an item's value into a script binary variable, creating the variable if needed
        /// and replacing its contents. It returns the byte count as text; with a null script
        /// nothing is stored but the count is still returned. Example: a text value "héllo" is 6
        /// UTF-8 bytes, so "6" is returned.
        /// </summary>
        private static string SetBinVarData(Script script, UserVariable userVariable, string binvar)
        {
            byte[] bData = userVariable.Binary
                ? userVariable.Bvalue.ToArray()
                : Encoding.UTF8.GetBytes(userVariable.Val);

            if (script != null)
            {
                if (!script.BinaryVariables.ContainsKey(binvar))
                {
                    var uv = new UserVariable(binvar);
                    script.BinaryVariables.Add(binvar, uv);
                }

                script.BinaryVariables[binvar].Bvalue.Clear();
                script.BinaryVariables[binvar].Bvalue.AddRange(bData);
            }

            return bData.Length.ToString();
        }

        /// <summary>
        /// hmatch and hregex select the wildcard or regex variants, which ignore the flag and
        /// command arguments. script must not be null, since its state is read in the first loop.
        /// </summary>
        internal static string Hfind(List<string> parameters, Script script, int line, string property, bool hmatch, bool hregex)
        {
            // Only the first four arguments are evaluated as identifiers. A fifth, the command
            // text, is kept raw so it can be run once for each match.
            for (int i = 0; i < parameters.Count; i++)
            {
                if (i >= 4) break;
                var identifiers = MetaIdentifiers.ParseIdentifiers(parameters[i], false, false, null, 1, false);
                parameters[i] = MetaIdentifiers.ExecuteIdentifiers(script, line, identifiers, false);
                // An evaluation that halts or fails stops the search with an empty result.
                if (script.Halt || script.Error || script.FakeHalt) return string.Empty;
            }
            var hashtableName = parameters[0];
            var sIndex = 0;
            Script workingOn = null;
            // A fifth argument is parsed into a separate Script that shares the caller's
            // variables, binary variables and context, so the command can change them.
            if (parameters.Count > 4 && !hmatch && !hregex)
            {
                var cs = new CoreScript(script.FullPath);
                Parser.Parse(cs, parameters[4], line, false);
                workingOn = new Script(cs)
                {
                    User = script.User,
                    Channel = script.Channel,
                    Server = script.Server,
                    Window = script.Window,
                    Variables = script.Variables,
                    BinaryVariables = script.BinaryVariables,
                    EventCode = script.EventCode,
                    Alias = script.Alias,
                    BlockDebug = script.BlockDebug,
                    UserVariables = script.UserVariables,
                    ParmMessagex = script.ParmMessagex
                };
            }
            var count = 0;
            // A numeric first argument picks a table by position. 0 with no other argument returns
            // the number of tables.
            if (Num.IsNumeric(parameters[0]))
            {
                sIndex = Num.ToInt(parameters[0], -1);
                if (sIndex == 0 && parameters.Count == 1)
                    return Dictionarys.Count.ToString();
                // The table index is 1-based, as in $hget: with tables a, b, c enumerated in that
                // order, 1 selects a.
                foreach (var key in Dictionarys.Keys)
                {
                    count++;
                    if (count != sIndex) continue;
                    hashtableName = key;
                    break;
                }
            }
            // data is the text or pattern to search for.
            var data = parameters[1];
            // sIndex is reused: it is now the wanted match number, 1 by default. 0 asks for the
            // number of matches instead of a key.
            sIndex = parameters.Count > 2 ? Num.ToInt(parameters[2], 0) : 1;

            // The variant flags preset the mode; only plain $hfind reads the flag string.
            var wild = hmatch;
            var nWild = false;
            var nWildReverse = false;
            var regex = hregex;
            // .data searches the values instead of the names, but the result is still the matching
            // key.
            var property2 = property.Compare(".data", true);
            var redoMatchCase = true;
            var hwild = true;

            if (parameters.Count > 3 && !hregex && !hmatch)
            {
                for (var i = 0; i < parameters[3].Length; i++)
                {
                    switch (parameters[3][i])
                    {
                        // H lets a /halt inside the per-match command halt the calling script.
                        case 'H':
                            redoMatchCase = false;
                            break;
                        // w: data is a wildcard pattern tested against each key or value.
                        case 'w':
                            wild = true;
                            break;
                        // W reverses it: each key or value is the wildcard pattern, tested against
                        // data.
                        case 'W':
                            nWild = true;
                            break;
                        case 'r':
                            regex = true;
                            break;
                        // R: each key or value is compiled as a regex and tested against data.
                        case 'R':
                            nWildReverse = true;
                            break;
                        // N sets the second argument to false for WildCard and Compare.
                        case 'N':
                            hwild = false;
                            break;
                    }
                }
            }

            // A missing table gives "0" when counting and an empty string when a match number was
            // asked for.
            if (!Dictionarys.ContainsKey(hashtableName))
            {
                if (sIndex != 0) return string.Empty;
                return "0";
            }
            var commandList = new List<string>();
            var table = Dictionarys[hashtableName];
            count = 0;
            var lastFound = string.Empty;
            // Only one mode is used: r first, then R, then W or w, then a plain comparison. W and
            // w together run both passes, with count carried through.
            if (regex)
            {
                var reg = new MetaRegexExt(data) {Strip = false};

                // An invalid pattern matches nothing, so the count is 0.
                if (reg.ValidRegex)
                {
                    foreach (var key in table.Keys)
                    {
                        if (!reg.IsMatch(property2 ? table[key].Val : key)) continue;
                        count++;
                        if (workingOn != null)
                        {
                            // With a command, a match number of 0 collects every match, and N
                            // collects only the Nth match.
                            if (sIndex < 1 || count == sIndex)
                                commandList.Add(key);
                        }
                        // The loop stops at the Nth match. Example: keys a1, a2 and b1 in that
                        // order, data "a*" with -w: N=2 returns "a2", and N=0 returns "2".
                        if (count != sIndex) continue;
                        lastFound = key;
                        break;
                    }
                }
            }
            else if (nWildReverse)
            {
                foreach (var key in table.Keys)
                {
                    // A new matcher is built for each key because here the key is the pattern.
                    var reg = new MetaRegexExt(property2 ? table[key].Val : key) { Strip = false };
                    if (!reg.ValidRegex || !reg.IsMatch(data)) continue;
                    count++;
                    if (workingOn != null)
                    {
                        if (sIndex < 1 || count == sIndex)
                            commandList.Add(key);
                    }
                    if (count != sIndex) continue;
                    lastFound = key;
                    break;
                }
            }
            else if (wild || nWild)
            {
                if (nWild)
                {
                    foreach (var key in table.Keys)
                    {
                        // Each key or value is made into a wildcard and tested against data.
                        if (!MetaRegexExt.WildCard(property2 ? table[key].Val : key, hwild).IsMatch(data)) continue;
                        count++;
                        if (workingOn != null)
                        {
                            if (sIndex < 1 || count == sIndex)
                                commandList.Add(key);
                        }
                        if (count != sIndex) continue;
                        lastFound = key;
                        break;
                    }
                }
                if (wild)
                {
                    // The wildcard is built once from data and reused for every key.
                    var dataReg = MetaRegexExt.WildCard(data, hwild);
                    foreach (var key in table.Keys)
                    {
                        if (!dataReg.IsMatch(property2 ? table[key].Val : key)) continue;
                        count++;
                        if (workingOn != null)
                        {
                            if (sIndex < 1 || count == sIndex)
                                commandList.Add(key);
                        }
                        if (count != sIndex) continue;
                        lastFound = key;
                        break;
                    }
                }
            }
            else
            {
                foreach (var key in table.Keys)
                {
                    // Plain mode compares each key or value with data through Compare.
                    if (!((property2 ? table[key].Val : key).Compare(data, hwild))) continue;
                    count++;
                    if (workingOn != null)
                    {
                        if (sIndex < 1 || count == sIndex)
                            commandList.Add(key);
                    }
                    if (count != sIndex) continue;
                    lastFound = key;
                    break;
                }
            }
            // Commands run only after the search ends, so they can change the table without
            // upsetting the enumeration above.
            if (workingOn != null)
            {
                for (var i = 0; i < commandList.Count; i++)
                {
                    // The matched key, split on spaces, becomes the command's Message and
                    // Messagex.
                    workingOn.Message = commandList[i].Split(new[] { ' ' });
                    workingOn.Messagex = commandList[i].Split(new[] { ' ' });
                    Scripting.ExecuteScript(workingOn, 0, 0);
                    // An error in the command is copied to the caller, with its message, and ends
                    // the search.
                    if (workingOn.Error)
                    {
                        script.Error = true;
                        script.ErrorMsg = workingOn.ErrorMsg;
                        return string.Empty;
                    }
                    if (!redoMatchCase && workingOn.Halt)
                    {
                        script.Halt = true;
                        return string.Empty;
                    }
                }
            }
            
            // The Nth matching key, or an empty string if there were fewer matches, or the count
            // when 0 was asked for.
            if (sIndex != 0) return lastFound;
            return count.ToString();
        }

        /// <summary>
        /// Each call carries out one step for every listed item in every table: auto-decrease or
        /// auto-increase by 1, then removal of items that are no longer numeric, have dropped below
        /// zero, or have expired.
        /// </summary>
        internal static void Adjust()
        {
            var removeThese = new List<string>();
            foreach (var table1 in
                from tablename in Dictionarys.Keys where Dictionarys.ContainsKey(tablename) select Dictionarys[tablename])
            {
                removeThese.Clear();
                // The names are copied first because items are removed from AutoAdjustItems
                // further down.
                var items = new string[table1.AutoAdjustItems.Count];
                table1.AutoAdjustItems.Keys.CopyTo(items, 0);
                foreach (var item2 in items)
                {
                    UserVariable uv;
                    // Names whose item has already gone are skipped.
                    if (!table1.TryGetValue(item2, out uv)) continue;
                    if (uv.AutoDecrease)
                    {
                        if (Num.IsNumeric(uv.Val))
                        {
                            var val = Num.ToDecimal(uv.Val, -1M);
                            // A value that would drop below zero is removed instead. Example: "1"
                            // becomes "0", and on the next call "0" is removed; "0.5" is removed
                            // at once.
                            if (val - 1M < 0M) removeThese.Add(uv.Name);
                            else uv.Val = Num.FormatNumber(((val - 1M)).ToString(ZensaLix.Options.Options.ScriptCulture), false);
                            // DecreaseTicks drops on each numeric step, including the one that
                            // removes the item.
                            uv.DecreaseTicks--;
                        }
                        else
                        {
                            // A non-numeric value cannot be counted down, so the item is dropped.
                            removeThese.Add(uv.Name);
                        }
                    }
                    else if (uv.AutoIncrease)
                    {
                        // Auto-increase is checked only when auto-decrease is off. It adds 1 each
                        // call, formatted with ScriptCulture.
                        if (Num.IsNumeric(uv.Val))
                        {
                            var val = Num.ToDecimal(uv.Val, -1M);
                            uv.Val = Num.FormatNumber((val + 1M).ToString(ZensaLix.Options.Options.ScriptCulture),
                                false);
                        }
                        else
                        {
                            // As with decrease, a non-numeric value ends the item.
                            removeThese.Add(uv.Name);
                        }
                    }
                    // Timed removal is checked separately, so a name can be queued twice. The
                    // ContainsKey guards below make a repeat harmless.
                    if (uv.AutoRemove && DateTime.Now > uv.UnsetAt) removeThese.Add(uv.Name);
                }
                // Removal happens after the scan, from both the table and AutoAdjustItems.
                for (var i = 0; i < removeThese.Count; i++)
                {
                    var uvname = removeThese[i];
                    if (table1.ContainsKey(uvname))
                        table1.Remove(uvname);
                    if (table1.AutoAdjustItems.ContainsKey(uvname)) table1.AutoAdjustItems.Remove(uvname);
                }
            }
        }

        /// <summary>
        /// A Dictionary extended with the size recorded when the table was made and the set of item
        /// names that Adjust must visit.
        /// </summary>
        internal class HashTable<TKey, TValue> : Dictionary<TKey, TValue>
        {
            /// <summary>
            /// Reported by $hget(...).size. It is not a limit, since the Dictionary grows past it.
            /// </summary>
            internal int OriginalSize = 100;
            /// <summary>
            /// Each name maps to itself, so this acts as a set that ignores case and matches item
            /// names.
            /// </summary>
            internal readonly Dictionary<string, string> AutoAdjustItems = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// The capacity and the comparer go straight to Dictionary; callers pass
            /// OrdinalIgnoreCase so item names ignore case.
            /// </summary>
            public HashTable(int capacity, IEqualityComparer<TKey> comparer)
                : base(capacity, comparer)
            {
            }
        }
    }
}
