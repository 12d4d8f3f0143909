/*
 * Keeps named tables of nested items in the static Tables dictionary, whose name lookups ignore
 * case, and lets scripts build, read, save and load them. Mtable handles the /mtable command: it
 * reads a switch string and then saves, loads, adds, inserts, replaces, deletes or frees a table.
 * To reach the list it changes, it walks 1-based index parameters down through Array items. Mget
 * reads a table by name or by position and returns counts, item names, values or types, or renders
 * the list as JSON, INI or XML. The Create* writers recurse into a shared StringBuilder, and
 * FromJson, FromXml and FromIni rebuild item lists for the load path.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Scripting.Classes
{
    /// <summary>
    /// MultiArrays - A multi array is a stack that holds stacks.
    /// </summary>
    static class MultiArrays
    {
        /// <summary>
        /// Creates an ini string from a multi array
        /// </summary>
        private static void CreateIni(List<MultiArrayItem> items, string table, ref StringBuilder stringBuilder)
        {
            // Writes one section header and the plain key=value lines for this list. Array
            // children are gathered and written afterwards as their own sections, so nesting depth
            // is not kept in the text.
            if (items == null) return;

            // Array items are held back here so that every plain entry of this section is written
            // before the first child section header.
            var childrenItems = new List<MultiArrayItem>();

            // Example: table t holding a=1 and an Array named sub that holds b=2 produces "[t]",
            // "a=1", a blank line, then "[sub]", "b=2" and another blank line.
            stringBuilder.Append(string.Concat("[", table, "]", Environment.NewLine));
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                // Bvar items are skipped in every output format. Booleans, numbers and text are
                // all written the same way, as unquoted values.
                switch (item.ItemType)
                {
                    case ItemType.Bvar:
                        continue;
                    case ItemType.Array:
                        childrenItems.Add(item);
                        break;
                    case ItemType.Boolean:
                        stringBuilder.Append(item.Item + "=" + item.Value); //no quotes in ini
                        stringBuilder.Append(Environment.NewLine);
                        break;
                    case ItemType.Number:
                        stringBuilder.Append(item.Item + "=" + item.Value); //no quotes in ini
                        stringBuilder.Append(Environment.NewLine);
                        break;
                    default:
                        stringBuilder.Append(item.Item + "=" + item.Value); //no quotes in ini
                        stringBuilder.Append(Environment.NewLine);
                        break;
                }
            }
            // The blank line separates this section from the child sections that follow. Mget
            // trims the trailing line breaks off the finished text.
            stringBuilder.Append(Environment.NewLine);

            // Each child section is named by its own Item, not by the parent path, so two nested
            // arrays with the same name produce two sections with the same header.
            for (var i = 0; i < childrenItems.Count; i++)
            {
                var childItem = childrenItems[i];
                CreateIni(childItem.Items, childItem.Item, ref stringBuilder);
            }
        }

        /// <summary>
        /// Appends an xml string from a multi array
        /// </summary>
        private static void CreateXml(List<MultiArrayItem> items, string table, ref StringBuilder stringBuilder)
        {
            if (items == null) return;
            // The table name and every item name and value pass through Strings.HtmEncodeCodes
            // before they are placed into tags or content.
            stringBuilder.Append("<" + Strings.HtmEncodeCodes(table) + ">");
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                switch (item.ItemType)
                {
                    case ItemType.Bvar:
                        continue;
                    case ItemType.Array:
                        // An Array becomes a nested element named by its Item, with its children
                        // written inside it. Non-Array items call Value.ToString(), so they need a
                        // non-null Value.
                        CreateXml(item.Items, item.Item, ref stringBuilder);
                        break;
                    case ItemType.Boolean:
                        stringBuilder.Append("<" + Strings.HtmEncodeCodes(item.Item) + ">" + Strings.HtmEncodeCodes(item.Value.ToString()) + "</" + Strings.HtmEncodeCodes(item.Item) + ">");
                        break;
                    case ItemType.Number:
                        stringBuilder.Append("<" + Strings.HtmEncodeCodes(item.Item) + ">" + Strings.HtmEncodeCodes(item.Value.ToString()) + "</" + Strings.HtmEncodeCodes(item.Item) + ">");
                        break;
                    default:
                        stringBuilder.Append("<" + Strings.HtmEncodeCodes(item.Item) + ">" + Strings.HtmEncodeCodes(item.Value.ToString()) + "</" + Strings.HtmEncodeCodes(item.Item) + ">");
                        break;
                }
            }
            
            stringBuilder.Append("</" + Strings.HtmEncodeCodes(table) + ">");
        }

        /// <summary>
        /// Appends a json string from a multi array
        /// </summary>
        private static void CreateJson(List<MultiArrayItem> items, string table, ref StringBuilder stringBuilder)
        {
            if (items == null) return;

            // Writes a "name": {...} pair without outer braces. Callers add the outer braces,
            // giving for example {"t": {"a": 1,"b": "x"}} for a Number a=1 and a Text b=x.
            stringBuilder.Append("\"" + EscapeJson(table) + "\": {");
            // Tracks whether an entry has been written yet, so the comma goes before each entry
            // after the first and no trailing comma is left when Bvar items come last.
            var written = false;
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                // Bvar entries are not written; a comma separates the entries that are.
                if (item.ItemType == ItemType.Bvar) continue;
                if (written) stringBuilder.Append(",");
                written = true;
                switch (item.ItemType)
                {
                    case ItemType.Array:
                        CreateJson(item.Items, item.Item, ref stringBuilder);
                        break;
                    case ItemType.Boolean:
                        // Boolean and number values are written without quotes, so the parser's
                        // sniffing in ParseValue can give them back their type on load.
                        stringBuilder.Append("\"" + EscapeJson(item.Item) + "\": " + EscapeJson(item.Value.ToString()));
                        break;
                    case ItemType.Number:
                        stringBuilder.Append("\"" + EscapeJson(item.Item) + "\": " + EscapeJson(item.Value.ToString()));
                        break;
                    case ItemType.Bvar:
                        break;
                    default:
                        // Any other type, including the default Text, is written as a quoted and
                        // escaped JSON string.
                        stringBuilder.Append("\"" + EscapeJson(item.Item) + "\": \"" + EscapeJson(item.Value.ToString()) + "\"");
                        break;
                }

            }
            stringBuilder.Append("}");
        }

        /// <summary>
        /// Escape the characters for a legal json string.
        /// </summary>
        /// <param name="text">The string to be escaped.</param>
        /// <returns>The escaped string.</returns>
        private static string EscapeJson(string text)
        {
            // A null or empty input yields an empty string, so an empty key is written as "".
            if (string.IsNullOrEmpty(text)) return string.Empty;

            int i;
            char c;
            var len = text.Length;
            var sb = new StringBuilder(len + 4);
            for (i = 0; i < len; i++)
            {
                c = text[i];
                switch (c)
                {
                    case '\\':
                    case '"':
                        sb.Append('\\');
                        sb.Append(c);
                        break;
                    // The forward slash is escaped as well; UnescapeJson turns \/ back into /
                    // through its default branch.
                    case '/':
                        sb.Append('\\');
                        sb.Append(c);
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u" + ((int)c).ToString("X4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Decodes the escapes of a json string.
        /// </summary>
        private static string UnescapeJson(string text)
        {
            // Reverses EscapeJson. A backslash that is the last character has nothing after it to
            // escape, so it is kept as is.
            var sb = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                // Only a backslash that is followed by at least one character starts an escape;
                // every other character is copied unchanged.
                if (c != '\\' || i + 1 >= text.Length)
                {
                    sb.Append(c);
                    continue;
                }
                i++;
                c = text[i];
                switch (c)
                {
                    case 'b': sb.Append('\b'); break;
                    case 't': sb.Append('\t'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'u':
                        int code;
                        if (i + 4 < text.Length && int.TryParse(text.Substring(i + 1, 4), System.Globalization.NumberStyles.HexNumber, null, out code))
                        {
                            sb.Append((char)code);
                            i += 4;
                        }
                        else sb.Append(c);
                        break;
                    // Escapes such as \" \\ \/, and any unknown letter, yield the escaped
                    // character itself without the backslash.
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gets properties from the specified multi table
        /// </summary>
        internal static string Mget(List<string> parameters, Script script, string property)
        {
            // The first parameter names the table. If it is numeric, it is first taken as a
            // 1-based position among the table names.
            var table = parameters[0];

            // Position N picks the Nth key in the order Tables.Keys enumerates. If no key is at
            // that position, the numeric text itself is looked up as a table name.
            if (Num.IsNumeric(table))
            {
                var tn = Num.ToInt(table, -1);
                // A lone parameter of 0 returns how many tables exist.
                if (tn == 0 && parameters.Count == 1) return Tables.Count.ToString();
                var c = 0;
                // The counter starts at 0 and is raised before the compare, so tn equal to 1
                // selects the first key. A negative or unparsable value never matches.
                foreach (var key in Tables.Keys)
                {
                    c++;
                    if (c != tn) continue;
                    table = key;
                    break;
                }
            }

            // A missing table gives an empty result. The exception is a request for its count with
            // "0", which gives "0" so that scripts can treat a missing table as empty.
            if (!Tables.ContainsKey(table))
            {
                if (parameters.Count == 2 && Strings.Compare(parameters[1], "0", false)) return "0";
                return string.Empty;
            }

            var items = Tables[table];

            // With only a table name, the whole table is rendered in the format named by the
            // property.
            if (parameters.Count == 1 && Strings.Compare(property, ".json", true))
            {
                var stringBuilderj = new StringBuilder();
                stringBuilderj.Append("{");
                CreateJson(items, table, ref stringBuilderj);
                stringBuilderj.Append("}");
                return stringBuilderj.ToString();
            }

            // The ini text is trimmed of the line breaks that CreateIni leaves after the last
            // section.
            if (parameters.Count == 1 && Strings.Compare(property, ".ini", true))
            {
                var stringBuilder = new StringBuilder();
                CreateIni(items, table, ref stringBuilder);
                return stringBuilder.ToString().TrimEnd('\r', '\n');
            }

            // The XML root element is named after the table.
            if (parameters.Count == 1 && Strings.Compare(property, ".xml", true))
            {
                var stringBuilder = new StringBuilder();
                CreateXml(items, table, ref stringBuilder);
                return stringBuilder.ToString();
            }

            // now get item we're after from array table
            if (parameters.Count < 2) return string.Empty;
            // Parameters between the table name and the last one are 1-based indexes into nested
            // arrays. The last parameter is the item number at the reached level.
            var levels = parameters.Count - 2;
            var level = 1;

            if (levels > 0)
            {
                // Goto requested sub level table
                for (var i = 0; i < levels; i++)
                {
                    // Each index must point at an existing Array item. Otherwise the whole lookup
                    // returns empty. For example, with parameters t, 2, 3, the walk enters item 2
                    // of t and then reads item 3 of its children.
                    var n = Num.ToInt(Num.ExtractNumber(parameters[level]), -1) - 1;
                    if (n < 0 || items.Count == 0 || n >= items.Count || items[n].ItemType != ItemType.Array) return string.Empty;
                    items = items[n].Items;
                    level++;
                }
            }

            // Item number 0 returns the count of items at the reached level instead of an item.
            var itemNumber = Num.ToInt(Num.ExtractNumber(parameters[level]), -1);
            // An empty list still returns "0" here, before the range check below.
            if (itemNumber == 0) return items.Count.ToString();
            itemNumber--;

            if (items.Count > 0 && itemNumber >= 0 && itemNumber < items.Count)
            {
                switch (property)
                {
                    case ".item":
                        return items[itemNumber].Item;
                    case ".value":
                        // Value.ToString() is called directly, so the selected item needs a
                        // non-null Value.
                        return items[itemNumber].Value.ToString();
                    case ".type":
                        return ((int)items[itemNumber].ItemType).ToString();
                    // These three render the whole list at the reached level under the table name,
                    // not just the selected item.
                    case ".json":
                        var stringBuilder1 = new StringBuilder();
                        stringBuilder1.Append("{");
                        CreateJson(items, table, ref stringBuilder1);
                        stringBuilder1.Append("}");
                        return stringBuilder1.ToString();
                    case ".ini":
                        var stringBuilder2 = new StringBuilder();
                        CreateIni(items, table, ref stringBuilder2);
                        return stringBuilder2.ToString().TrimEnd('\r', '\n');
                    case ".xml":
                        var stringBuilder3 = new StringBuilder();
                        CreateXml(items, table, ref stringBuilder3);
                        return stringBuilder3.ToString();
                    default:
                        // An empty property returns the item name, as .item does. Any other
                        // unknown property gives an empty string.
                        if (string.IsNullOrEmpty(property)) return items[itemNumber].Item;
                        break;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// MultiTable command
        /// </summary>
        internal static void Mtable(string[] param, Script script, int line)
        {
            const string commandName = "/mtable";
            // The words from index 1 of param onward are joined and re-split by
            // Strings.SplitQuotes. The index arithmetic below counts positions in this parameters
            // list.
            var parameters = Strings.SplitQuotes(string.Join(" ", param, 1, param.Length - 1), false);
            var add = false;
            var @delete = false;
            var free = false;
            var remove = false;
            var insert = false;
            var save = false;
            var load = false;
            var json = true;
            var xml = false;
            var ini = false;
            ItemType type = ItemType.Text;

            var x = 0;

            // check for switches
            if (x < parameters.Count && !string.IsNullOrEmpty(parameters[x]) && parameters[x][0] == '-')
            {
                for (var i = 0; i < parameters[x].Length; i++)
                {
                    switch (parameters[x][i])
                    {
                        // Each letter sets a flag or the item type, and letters not listed are
                        // ignored. For type, the last of T, N, B, A or V wins, and Text is used if
                        // none is given.
                        case 'X':
                            xml = true;
                            json = false;
                            ini = false;
                            break;
                        case 'J':
                            json = true;
                            xml = false;
                            ini = false;
                            break;
                        case 'I':
                            ini = true;
                            json = false;
                            xml = false;
                            break;
                        case 'l':
                            load = true;
                            break;
                        case 's':
                            save = true;
                            break;
                        case 'a':
                            add = true;
                            break;
                        case 'e':
                            remove = true;
                            break;
                        case 'd':
                            @delete = true;
                            break;
                        case 'f':
                            free = true;
                            break;
                        case 'i':
                            insert = true;
                            break;
                        case 'T':
                            type = ItemType.Text;
                            break;
                        case 'N':
                            type = ItemType.Number;
                            break;
                        case 'B':
                            type = ItemType.Boolean;
                            break;
                        case 'A':
                            type = ItemType.Array;
                            break;
                        case 'V':
                            type = ItemType.Bvar;
                            break;
                    }
                }
                // Moving past the switch string makes the table name the next parameter.
                x++;
            }

            // Every action needs a table name. When several action flags are given, only the first
            // branch, in the order save, load, add, insert, replace, delete, free, takes effect.
            if (x >= parameters.Count)
            {
                Scripting.ShowScriptError(script, commandName + ": " + Language.InsufficientParameters, line);
                return;
            }

            var table = parameters[x];
            x++;

            // save
            if (save)
            {
                // Save needs a file name after the table, and the table must already exist.
                if (x >= parameters.Count)
                {
                    Scripting.ShowScriptError(script, commandName + ": " + Language.InsufficientParameters, line);
                    return;
                }
                if (!Tables.ContainsKey(table))
                {
                    Scripting.ShowScriptError(script, commandName + ": " + string.Format(Language.NoSuchTable0, table), line);
                    return;
                }

                var items = Tables[table];
                // The file name is resolved through Files.FindPath before writing. The output is
                // trimmed and written with WriteFileNoBom, whose false result is reported as an
                // error.
                var filename = Files.FindPath(parameters[x]);

                if (xml == true)
                {
                    var stringBuilder = new StringBuilder();
                    CreateXml(items, table, ref stringBuilder);
                    if (!Files.WriteFileNoBom(filename, stringBuilder.ToString().Trim(), false))
                    {
                        Scripting.ShowScriptError(script, commandName + ": " + string.Format(Language.UnableToOpenFile0, filename), line);
                        return;
                    }
                }
                else if (ini == true)
                {
                    var stringBuilder = new StringBuilder();
                    CreateIni(items, table, ref stringBuilder);
                    if (!Files.WriteFileNoBom(filename, stringBuilder.ToString().Trim(), false))
                    {
                        Scripting.ShowScriptError(script, commandName + ": " + string.Format(Language.UnableToOpenFile0, filename), line);
                        return;
                    }
                }
                else
                {
                    var stringBuilder = new StringBuilder();
                    stringBuilder.Append("{");
                    CreateJson(items, table, ref stringBuilder);
                    stringBuilder.Append("}");
                    if (!Files.WriteFileNoBom(filename, stringBuilder.ToString().Trim(), false))
                    {
                        Scripting.ShowScriptError(script, commandName + ": " + string.Format(Language.UnableToOpenFile0, filename), line);
                        return;
                    }
                }
                return;
            }

            // load
            if (load)
            {
                // Load needs a file name and refuses a name that is already in use, so a load
                // never merges into or overwrites a table.
                if (x >= parameters.Count)
                {
                    Scripting.ShowScriptError(script, commandName + ": " + Language.InsufficientParameters, line);
                    return;
                }
                if (Tables.ContainsKey(table))
                {
                    Scripting.ShowScriptError(script, commandName + ": " + string.Format(Language.Table0Exists, table), line);
                    return;
                }

                var filename = Files.FindPath(parameters[x]);
                // Parse errors from FromJson are caught and reported as invalid json, leaving
                // Tables unchanged.
                if (json == true)
                {
                    try
                    {
                        var t = FromJson(string.Join(Environment.NewLine, Files.ReadInvalidFile(filename).ToArray()));
                        // Saved JSON has the form {"name": {...}}, so the first parsed entry is
                        // the saved table. Its children become the new table, and the saved name
                        // is replaced by the one given here. An empty document yields an empty
                        // table.
                        Tables.Add(table, t.Count > 0 ? t[0].Items : new List<MultiArrayItem>());
                    }
                    catch (Exception ex)
                    {
                        Tools.SDebug("Parse Json: " + ex.Message);
                        Scripting.ShowScriptError(script, commandName + ": invalid json", line);
                        return;
                    }
                }

                if (xml == true)
                {
                    try
                    {
                        // FromXml returns the children of the root element, so the root tag name
                        // is dropped and the given table name is used.
                        var t = FromXml(string.Join(Environment.NewLine, Files.ReadInvalidFile(filename).ToArray()));
                        Tables.Add(table, t);
                    }
                    catch (Exception ex)
                    {
                        Tools.SDebug("Parse Json: " + ex.Message);
                        Scripting.ShowScriptError(script, commandName + ": invalid xml", line);
                        return;
                    }
                }

                if (ini == true)
                {
                    // Each [section] of the file becomes an Array item of the new table, with its
                    // key=value lines as children. A file written by save has the table's own
                    // section as its first item.
                    var t = FromIni(string.Join(Environment.NewLine, Files.ReadInvalidFile(filename).ToArray()));
                    Tables.Add(table, t);
                }

                return;
            }

            // add items to table
            if (add)
            {
                // Add needs at least an item name and a value after the table.
                if (x + 1 >= parameters.Count)
                {
                    Scripting.ShowScriptError(script, commandName + ": " + Language.InsufficientParameters, line);
                    return;
                }
                // The parameter list for add is switches, table, any indexes, item and value. With
                // exactly those four, levels is 0. Each extra parameter is one more index to
                // descend.
                var levels = parameters.Count - 4;
                List<MultiArrayItem> items;
                if (levels > 0)
                {
                    if (!Tables.ContainsKey(table))
                    {
                        Scripting.ShowScriptError(script, commandName + ": " + Language.InvalidParameters, line);
                        return;
                    }
                    items = Tables[table];
                    // Goto requested sub level table
                    for (var i = 0; i < levels; i++)
                    {
                        // Example: "-aN t 2 count 5" gives levels 1. It enters item 2 of t, which
                        // must be an Array, and appends count with value 5 and type Number.
                        var n = Num.ToInt(Num.ExtractNumber(parameters[x]), -1) - 1;
                        if (n < 0 || items.Count == 0 || n >= items.Count || items[n].ItemType != ItemType.Array)
                        {
                            Scripting.ShowScriptError(script, commandName + ": " + Language.InvalidParameters, line);
                            return;
                        }
                        items = items[n].Items;
                        x++;
                    }
                }
                else
                {
                    // At top level, add creates the table on first use. Adding into a nested level
                    // requires the table and the path to exist.
                    if (!Tables.ContainsKey(table)) Tables.Add(table, new List<MultiArrayItem>());
                    items = Tables[table];
                }

                var item = parameters[x];
                x++;
                var val = parameters[x];

                // The value is stored as a string whatever the type. An Array item starts with an
                // empty child list that later adds can fill through its index.
                items.Add(new MultiArrayItem
                {
                    Item = item,
                    Value = val,
                    ItemType = type
                });
                return;
            }

            // The remaining actions need an existing table. Freeing a missing table does nothing
            // and is not an error.
            if (!Tables.ContainsKey(table))
            {
                // Only the free action reaches this silent return; for the others a missing table
                // is reported.
                if (free) return;
                Scripting.ShowScriptError(script, commandName + ": " + string.Format(Language.NoSuchTable0, table), line);
                return;
            }
            var itemList = Tables[table];

            // insert items
            if (insert)
            {
                // Insert needs a position, an item name and a value after the table.
                if (x + 2 >= parameters.Count)
                {
                    Scripting.ShowScriptError(script, commandName + ": " + Language.InsufficientParameters, line);
                    return;
                }
                // get correct item list
                var levels = parameters.Count - 5;
                // The parameter list for insert is switches, table, any indexes, position, item
                // and value, so levels counts the parameters beyond five.
                if (levels > 0)
                {
                    if (!Tables.ContainsKey(table))
                    {
                        Scripting.ShowScriptError(script, commandName + ": " + Language.InvalidParameters, line);
                        return;
                    }
                    for (var i = 0; i < levels; i++)
                    {
                        var n = Num.ToInt(Num.ExtractNumber(parameters[x]), -1) - 1;
                        if (n < 0 || itemList.Count == 0 || n >= itemList.Count || itemList[n].ItemType != ItemType.Array)
                        {
                            Scripting.ShowScriptError(script, commandName + ": " + Language.InvalidParameters, line);
                            return;
                        }
                        itemList = itemList[n].Items;
                        x++;
                    }
                }
                // get item of new array
                var itemNumber = Num.ToInt(Num.ExtractNumber(parameters[x]), -1);
                x++;
                itemNumber--;
                // The position must name an existing item. The new item goes before it, so
                // position 1 inserts at the front. Inserting into an empty list or after the last
                // item is rejected.
                if (itemNumber < 0 || itemList.Count == 0 || itemNumber >= itemList.Count)
                {
                    Scripting.ShowScriptError(script, commandName + ": " + Language.InvalidParameters, line);
                    return;
                }
                var item = parameters[x];
                x++;
                var val = parameters[x];

                itemList.Insert(itemNumber, new MultiArrayItem
                {
                    Item = item,
                    Value = val,
                    ItemType = type
                });
                return;
            }

            // replace item
            if (remove)
            {
                // The -e switch replaces an item in place. Its parameters are laid out as for
                // insert.
                if (x + 2 >= parameters.Count)
                {
                    Scripting.ShowScriptError(script, commandName + ": " + Language.InsufficientParameters, line);
                    return;
                }
                // get correct item list
                var levels = parameters.Count - 5;
                // This walks the nested indexes the same way as insert, with the same rules for
                // each index.
                if (levels > 0)
                {
                    if (!Tables.ContainsKey(table))
                    {
                        Scripting.ShowScriptError(script, commandName + ": " + Language.InvalidParameters, line);
                        return;
                    }
                    for (var i = 0; i < levels; i++)
                    {
                        var n = Num.ToInt(Num.ExtractNumber(parameters[x]), -1) - 1;
                        if (n < 0 || itemList.Count == 0 || n >= itemList.Count || itemList[n].ItemType != ItemType.Array)
                        {
                            Scripting.ShowScriptError(script, commandName + ": " + Language.InvalidParameters, line);
                            return;
                        }
                        itemList = itemList[n].Items;
                        x++;
                    }
                }
                // get item of new array
                var itemNumber = Num.ToInt(Num.ExtractNumber(parameters[x]), -1);
                x++;
                itemNumber--;
                if (itemNumber < 0 || itemList.Count == 0 || itemNumber >= itemList.Count)
                {
                    Scripting.ShowScriptError(script, commandName + ": " + Language.InvalidParameters, line);
                    return;
                }
                var item = parameters[x];
                x++;
                var val = parameters[x];

                // Name, value and type are overwritten, but the item's child list is left as it
                // was.
                var m = itemList[itemNumber];
                m.Item = item;
                m.Value = val;
                m.ItemType = type;
                return;
            }

            // delete item
            if (@delete)
            {
                // Delete needs a position after the table. Its layout is switches, table, any
                // indexes, position, so levels counts the parameters beyond three.
                if (x >= parameters.Count)
                {
                    Scripting.ShowScriptError(script, commandName + ": " + Language.InsufficientParameters, line);
                    return;
                }
                // get correct item list
                var levels = parameters.Count - 3;
                // This walks the nested indexes before the position, as insert and replace do.
                if (levels > 0)
                {
                    if (!Tables.ContainsKey(table))
                    {
                        Scripting.ShowScriptError(script, commandName + ": " + Language.InvalidParameters, line);
                        return;
                    }
                    for (var i = 0; i < levels; i++)
                    {
                        var n = Num.ToInt(Num.ExtractNumber(parameters[x]), -1) - 1;
                        if (n < 0 || itemList.Count == 0 || n >= itemList.Count || itemList[n].ItemType != ItemType.Array)
                        {
                            Scripting.ShowScriptError(script, commandName + ": " + Language.InvalidParameters, line);
                            return;
                        }
                        itemList = itemList[n].Items;
                        x++;
                    }
                }

                var itemNumber = Num.ToInt(Num.ExtractNumber(parameters[x]), -1);
                itemNumber--;
                if (itemNumber < 0 || itemList.Count == 0 || itemNumber >= itemList.Count)
                {
                    Scripting.ShowScriptError(script, commandName + ": " + Language.InvalidParameters, line);
                    return;
                }
                // Removing an Array item also drops everything nested under it.
                itemList.RemoveAt(itemNumber);
                return;
            }

            // delete array
            if (free)
            {
                // Free removes the whole table. A missing table was already handled by the silent
                // return above.
                Tables.Remove(table);
                return;
            }
        }

        /// <summary>
        /// Parses a json string into a multi array
        /// </summary>
        internal static List<MultiArrayItem> FromJson(string json)
        {
            // The text must be a single object in braces. The outer braces are stripped, and the
            // content is parsed into a throwaway parent whose children are returned.
            json = json.Trim();
            if (!json.StartsWith("{", StringComparison.Ordinal) || !json.EndsWith("}", StringComparison.Ordinal)) throw new Exception("Invalid json");
            // For saved output {"t": {"a": 1}}, this leaves "t": {"a": 1}. Parsing that returns
            // one Array item t holding a Number a.
            json = json.Substring(1, json.Length - 2);
            var parentItem = new MultiArrayItem();
            // The parsed items go into parentItem's Items list, which is what FromJson returns.
            ParseLevel(json, 0, parentItem);
            return parentItem.Items;
        }

        /// <summary>
        /// Recursive parser of json object
        /// </summary>
        private static int ParseLevel(string json, int pos, MultiArrayItem parentItem)
        {
            // sb gathers unquoted text, such as numbers and booleans, until a delimiter flushes it
            // into the current item.
            var sb = new StringBuilder();
            // str is true while the next quoted string is a key. A colon switches it to value
            // mode, and a comma or a nested object switches it back.
            var str = true;
            var item = new MultiArrayItem();

            for (var i = pos; i < json.Length; i++)
            {
                var c = json[i];
                switch (c)
                {
                    case '\t':
                    case '\n':
                    case '\r':
                    case ' ':
                        break;
                    case '"':
                        // ExtractJsonItem finds the closing quote, skipping escaped characters, so
                        // the substring between the quotes is the raw key or value.
                        var str2 = ExtractJsonItem(json, i);
                        if (str)
                        {
                            // Text between the quotes has its escapes decoded, so "a\"b" is
                            // stored as a"b.
                            item.Item = UnescapeJson(json.Substring(i + 1, str2 - i - 1));
                        }
                        else
                        {
                            // A quoted value is stored as text, and its type is left untouched.
                            ParseValue(item, UnescapeJson(json.Substring(i + 1, str2 - i - 1)), true);
                        }
                        i = str2;
                        break;
                    // A colon ends the key. Whitespace outside quotes is skipped, so unquoted
                    // values cannot contain spaces.
                    case ':':
                        if (sb.Length > 0)
                        {
                            ParseValue(item, sb.ToString(), false);
                            sb.Length = 0;
                        }
                        str = false;
                        break;
                    // A comma ends one entry. The entry is added only if it got a key, which skips
                    // empty entries.
                    case ',':
                        if (sb.Length > 0)
                        {
                            ParseValue(item, sb.ToString(), false);
                            sb.Length = 0;
                        }
                        // After a nested object, a fresh unnamed item is current, so the comma
                        // that follows the object adds nothing.
                        if (!string.IsNullOrEmpty(item.Item)) parentItem.Items.Add(item);
                        item = new MultiArrayItem();
                        str = true;
                        break;
                    // A brace after a key makes that item an Array, which is added before its
                    // children are parsed into it.
                    case '{':
                        if (sb.Length > 0)
                        {
                            ParseValue(item, sb.ToString(), false);
                            sb.Length = 0;
                        }
                        item.ItemType = ItemType.Array;
                        parentItem.Items.Add(item);
                        // The recursive call returns the index of the matching '}', and the loop's
                        // increment resumes after it.
                        i = ParseLevel(json, i + 1, item);
                        item = new MultiArrayItem();
                        str = true;
                        break;
                    // A closing brace flushes any pending unquoted value, adds the last named
                    // entry and ends this level.
                    case '}':
                        if (sb.Length > 0)
                        {
                            ParseValue(item, sb.ToString(), false);
                            sb.Length = 0;
                        }
                        if (!string.IsNullOrEmpty(item.Item)) parentItem.Items.Add(item);
                        // Returning the brace index lets the caller continue right after it.
                        return i; // end of level, return to previous level
                    default:
                        sb.Append(c);
                        break;
                }
            }

            // If no closing brace was found, the parse stops at the end of the text.
            return json.Length; //end of file
        }

        /// <summary>
        /// Tries to parse the item type by sniffing for the type
        /// </summary>
        private static void ParseValue(MultiArrayItem item, string val, bool isString)
        {
            // The raw text is always kept as the value. Only unquoted values are sniffed for a
            // type.
            item.Value = val;
            if (isString) return;

            if (Strings.Compare(val, "true", true))
            {
                item.ItemType = ItemType.Boolean;
                return;
            }
            if (Strings.Compare(val, "false", true))
            {
                item.ItemType = ItemType.Boolean;
                return;
            }

            // The value is a Number only if it is non-empty and every character is a digit by
            // char.IsNumber or a dot. For example, 12.5 qualifies but 1e5 does not and keeps its
            // type.
            var num = val.Length > 0;
            for (var i = 0; i < val.Length; i++)
            {
                var c = val[i];
                if (!char.IsNumber(c) && c != '.') num = false;
            }
            if (num) item.ItemType = ItemType.Number;
        }

        /// <summary>
        /// Determines the ending quote index of a json string 
        /// </summary>
        private static int ExtractJsonItem(string json, int start)
        {
            // A backslash skips the next character, so an escaped quote does not end the string.
            for (var x = start + 1; x < json.Length; x++)
            {
                var c = json[x];
                switch (c)
                {
                    case '"':
                        return x;
                    case '\\':
                        x++;
                        break;
                }
            }
            // An unterminated string runs to the end of the text. The caller's substring then
            // takes everything after the opening quote.
            return json.Length;
        }

        /// <summary>
        /// Parses an xml string into a multi array structure
        /// </summary>
        internal static List<MultiArrayItem> FromXml(string xml)
        {
            xml = xml.Trim();
            // A quick check that the text starts with '<' and ends with '>'. Malformed markup
            // beyond that makes LoadXml throw, and the load path catches it.
            if (!xml.StartsWith("<", StringComparison.Ordinal) || !xml.EndsWith(">", StringComparison.Ordinal)) throw new Exception("Invalid xml");
            var parentItem = new MultiArrayItem();
            var doc = new XmlDocument();
            // LoadXml parses the whole string into the document before any items are built.
            doc.LoadXml(xml);
            if (doc.DocumentElement == null) throw new Exception("Invalid xml");
            // Parsing starts at the root element, so its children become the top-level items and
            // the root name is not kept.
            ParseLevel(doc.DocumentElement, parentItem);
            return parentItem.Items;
        }

        /// <summary>
        /// Recursive parser of xml object
        /// </summary>
        private static void ParseLevel(XmlNode node, MultiArrayItem parentItem)
        {
            // Each element child becomes an item named by its tag, with its own children parsed
            // into it. Text children set the parent's Value.
            for (var i = 0; i < node.ChildNodes.Count; i++)
            {
                var childNode = node.ChildNodes[i];
                var item = new MultiArrayItem
                {
                    Item = childNode.Name
                };
                // If a node has several text children, the last one wins. Node types other than
                // text and element are ignored.
                if (childNode.NodeType == XmlNodeType.Text)
                {
                    parentItem.Value = childNode.Value;
                }
                else if (childNode.NodeType == XmlNodeType.Element)
                {
                    // Any element child marks the parent as an Array. A leaf such as <a>1</a>
                    // keeps its text as Value, and its type is left untouched.
                    parentItem.ItemType = ItemType.Array;
                    parentItem.Items.Add(item);
                    ParseLevel(childNode, item);
                }
            }
        }

        /// <summary>
        /// Parses an ini string into a multi array structure
        /// </summary>
        private static List<MultiArrayItem> FromIni(string ini)
        {
            ini = ini.Trim();
            var parentItem = new MultiArrayItem();
            // Blank lines are dropped by the split, so each part is a non-empty line.
            var parts = ini.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < parts.Length; i++)
            {
                var line = parts[i];
                // Only lines wrapped in brackets start a section. Lines before the first section
                // are ignored.
                if (!line.StartsWith("[", StringComparison.Ordinal) || !line.EndsWith("]", StringComparison.Ordinal)) continue;
                var item = new MultiArrayItem
                {
                    Item = line.Substring(1, line.Length - 2),
                    ItemType = ItemType.Array
                };
                parentItem.Items.Add(item);

                for (var x = i + 1; x < parts.Length; x++)
                {
                    // A line starting with '[' ends the current section. The outer loop then
                    // checks whether it is a valid header.
                    if (!string.IsNullOrEmpty(parts[x]) && parts[x][0] == '[') break;

                    // Lines without '=', or with '=' as the first character, are skipped because
                    // they have no key.
                    var keyPairPos = parts[x].IndexOf("=", StringComparison.Ordinal);
                    if (keyPairPos <= 0) continue;

                    var keyPair = new[] { parts[x].Substring(0, keyPairPos), "" };
                    keyPairPos++;
                    // The value is everything after the first '=', with no trimming. For example,
                    // a=b=c gives key a and value b=c.
                    keyPair[1] = parts[x].Substring(keyPairPos, parts[x].Length - keyPairPos);

                    // Values read from INI get no type; the type is left untouched whatever the
                    // text looks like.
                    item.Items.Add(new MultiArrayItem
                    {
                        Item = keyPair[0],
                        Value = keyPair[1],
                    });
                }
            }
            return parentItem.Items;
        }

        /// <summary>
        /// The multi array (table) holds a list of items
        /// </summary>
        internal static Dictionary<string, List<MultiArrayItem>> Tables = new Dictionary<string, List<MultiArrayItem>>(StringComparer.OrdinalIgnoreCase);
    }
}
