/*
 * Answers script property lookups and edits alias files for the IRC scripting layer. Mode maps a
 * dotted property to a mode event name, then either counts matching entries in the script's
 * ModeStructs or returns the nick or mask of the Nth one; CountModes and GetMode do the scanning.
 * Alias picks a target file and loads its lines from the compressed cache, the disk or the
 * built-in defaults. It then replaces or removes the block that defines one alias, writes the file
 * while MonitorScripts is paused, and reloads scripts. Script reports on loaded scripts by 1-based
 * index or by file-name suffix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZensaLix.Properties;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Scripting.Classes
{
    internal static class Remote
    {
        internal static string Mode(List<string> parameters, Script script, string property)
        {
            // parameters[0] is a 1-based position, and zero asks for a count instead of an entry;
            // the list must hold at least one element.
            var e = Num.ToInt(parameters[0]);

            if (Strings.Compare(property, ".ban"))
            {
                return e == 0 ? CountModes("BAN", script) : GetMode("BAN", e, script);
            }
            if (Strings.Compare(property, ".unban"))
            {
                return e == 0 ? CountModes("UNBAN", script) : GetMode("UNBAN", e, script);
            }
            if (Strings.Compare(property, ".owner"))
            {
                return e == 0 ? CountModes("OWNER", script) : GetMode("OWNER", e, script);
            }
            if (Strings.Compare(property, ".deowner"))
            {
                return e == 0 ? CountModes("DEOWNER", script) : GetMode("DEOWNER", e, script);
            }
            if (Strings.Compare(property, ".admin"))
            {
                return e == 0 ? CountModes("ADMIN", script) : GetMode("ADMIN", e, script);
            }
            if (Strings.Compare(property, ".deadmin"))
            {
                return e == 0 ? CountModes("DEADMIN", script) : GetMode("DEADMIN", e, script);
            }
            if (Strings.Compare(property, ".op"))
            {
                return e == 0 ? CountModes("OP", script) : GetMode("OP", e, script);
            }
            if (Strings.Compare(property, ".deop"))
            {
                return e == 0 ? CountModes("DEOP", script) : GetMode("DEOP", e, script);
            }
            if (Strings.Compare(property, ".voice"))
            {
                return e == 0 ? CountModes("VOICE", script) : GetMode("VOICE", e, script);
            }
            if (Strings.Compare(property, ".devoice"))
            {
                return e == 0 ? CountModes("DEVOICE", script) : GetMode("DEVOICE", e, script);
            }
            if (Strings.Compare(property, ".help"))
            {
                return e == 0 ? CountModes("HELP", script) : GetMode("HELP", e, script);
            }
            if (Strings.Compare(property, ".dehelp"))
            {
                return e == 0 ? CountModes("DEHELP", script) : GetMode("DEHELP", e, script);
            }
            // An unrecognised non-empty property yields empty; only an empty property falls
            // through to the unfiltered list of all mode entries.
            if (!String.IsNullOrEmpty(property))
                return String.Empty;

            if (e == 0)
                return script.ModeStructs.Count.ToString();

            // Converts from 1-based to 0-based, so 3 becomes index 2; negative input stays below
            // zero and ends at the empty return.
            e--;
            if (e > -1)
            {
                // An entry without a ChannelUser is a mask entry, so its mask text is returned
                // instead of a nick.
                if (script.ModeStructs.Count > 0 && e < script.ModeStructs.Count)
                    return script.ModeStructs[e].ChannelUser == null
                        ? script.ModeStructs[e].ChannelMask.Mask
                        : script.ModeStructs[e].ChannelUser.Nick;
            }
            return String.Empty;
        }

        /// <summary>
        /// Adds, replaces or deletes one alias definition. param[0] is the command word, and
        /// param[1] is either an existing file path or the alias name. An empty body after the name
        /// deletes the existing definition without inserting anything. A missing name is reported
        /// through ShowScriptError with the given line.
        /// </summary>
        internal static void Alias(string[] param, string window, bool quiet, Script script, int line)
        {
            var c = 1; //param should contain /alias a b c
            // When param[1] resolves to an existing file, that file is the target, and the name
            // and body each shift one position to the right.
            var filename = c < param.Length ? Files.FindPath(param[c]) : String.Empty;
            var fn = c < param.Length ? param[c] : String.Empty;
            var fileExists = false;

            if (File.Exists(filename))
            {
                fileExists = true;
                c++;
                fn = c < param.Length ? param[c] : String.Empty;
            }
            else
            {
                // Without an explicit file, the alias goes to the file that already defines it
                // (looked up with a leading slash). Otherwise it goes to the first loaded alias
                // file, or to commands.ini if none are loaded.
                var scriptToUpdate = Scripting.FindAlias((!fn.StartsWith("/", StringComparison.Ordinal) ? "/" : string.Empty) + fn);
                if (scriptToUpdate == null || String.IsNullOrEmpty(scriptToUpdate.FullPath))
                {
                    if (Scripting.LoadedAliases.Count > 0)
                        filename = Scripting.LoadedAliases[0];
                    else
                        filename = Files.FindPath("commands.ini");
                }
                else
                {
                    filename = scriptToUpdate.FullPath;
                }
            }

            // c now points at the alias name; if there is no such element, nothing is written.
            if (c >= param.Length)
            {
                Scripting.ShowScriptError(script, "/alias: " + Language.InsufficientParameters, line);
                return;
            }

            c++;

            // Everything after the name becomes the body; for example, "/alias greet /say hi"
            // gives fn "greet" and val "/say hi".
            var val = string.Join(" ", param, c, param.Length - c).Trim();
            var alias = $"{fn} {val}";
            var vals = new List<String>();

            // A target file that does not exist yet starts from the built-in default commands, so
            // the new file gets the defaults plus this alias.
            if (!fileExists && !File.Exists(filename))
            {
                var DefaultCommands = Resources.DefaultCommands.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                for (var i = 0; i < DefaultCommands.Length; i++)
                {
                    vals.Add(DefaultCommands[i]);
                }

            }
            else if (Scripting.LoadedAliasesBytes.ContainsKey(filename))
            {
                // The cached compressed text is used in preference to reading the file from disk.
                var loaded = Strings.DeCompressString(Scripting.LoadedAliasesBytes[filename]);
                if (!String.IsNullOrEmpty(loaded))
                    vals.AddRange(loaded.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            }
            else
            {
                vals = Files.ReadInvalidFile(filename);
            }

            //Search for the /alias text to replace it
            var commentopen = false;
            // bracketcount is the current brace depth, delfrom is the index of the matched
            // definition line, and deletenum is how many lines to remove from there.
            var bracketcount = 0;
            var delfrom = -1;
            var blockopen = 0;
            var deletenum = 0;

            // Finds the first top-level line whose first word matches the alias name, ignoring
            // leading slashes. It then extends the range until the braces balance, so a multi-line
            // { ... } body is removed whole.
            for (var i = 0; i < vals.Count; i++)
            {
                var v = vals[i];
                var z = v.Split(' ');
                if (z.Length == 0 || String.IsNullOrEmpty(v)) continue;
                // Lines starting with ; or # are skipped before brace counting, so braces inside
                // them never change the depth.
                if (!String.IsNullOrEmpty(z[0]) && (z[0][0] == ';' || z[0][0] == '#')) continue;
                if (Strings.SafeSubstring(v, 0, 2) == "/*")
                {
                    blockopen++;
                    commentopen = true;
                }
                if (Strings.SafeSubstring(v, v.Length - 2, 2) == "*/")
                {
                    blockopen--;
                    if (blockopen < 0)
                        blockopen = 0;
                    if (commentopen && blockopen == 0)
                    {
                        commentopen = false;
                        continue;
                    }
                }

                if (commentopen) continue;
                // A name is matched only at depth zero, so a same-named word inside another alias
                // body is not taken as a definition; only the first match is used.
                if (bracketcount == 0 && !String.IsNullOrEmpty(param[0].Trim()) && delfrom == -1 && Strings.Compare(z[0].TrimStart('/'), fn.TrimStart('/')))
                    delfrom = i;
                for (var a = 0; a < v.Length; a++)
                {
                    // A brace counts only as a standalone token bounded by spaces or line ends, so
                    // text like "{x}" leaves the depth unchanged.
                    if (v[a] == '{' && (a == 0 || v[a - 1] == ' ') && (a + 1 >= v.Length || v[a + 1] == ' '))
                        bracketcount++;
                    else if (v[a] == '}' && (a == 0 || v[a - 1] == ' ') && (a + 1 >= v.Length || v[a + 1] == ' '))
                        bracketcount--;
                }

                if (delfrom <= -1) continue;
                deletenum = i - delfrom + 1;
                if (bracketcount == 0)
                    break;
            }

            // Removing and then inserting at the same index keeps a replaced alias in its original
            // position.
            if (delfrom > -1)
            {
                vals.RemoveRange(delfrom, deletenum);
                if (!String.IsNullOrEmpty(val))
                    vals.Insert(delfrom, alias);
            }
            if (delfrom == -1 && !String.IsNullOrEmpty(val))
                vals.Add(alias);

            // The write happens between Pause and Resume. The cached compressed copy is dropped so
            // that it cannot shadow the new file contents on the next read.
            MonitorScripts.Pause();
            if (Scripting.LoadedAliasesBytes.ContainsKey(filename))
                Scripting.LoadedAliasesBytes.Remove(filename);

            Files.WriteFileNoBom(filename, String.Join(Environment.NewLine, vals.ToArray()), false);

            MonitorScripts.Resume();

            // Reloads scripts so the edited alias takes effect.
            Scripts.Load(true);

            // An empty body reports either a deletion or a not-found alias. Replacing an existing
            // alias is silent, and only a newly added alias is announced.
            if (String.IsNullOrEmpty(val))
            {
                Scripting.ClientMessage(delfrom > -1 ? string.Format(Language.Deleted0Alias, fn) : string.Format(Language.Alias0NotFound, fn),
                    window, false, quiet);
            }
            else
            {
                if (delfrom < 0)
                    Scripting.ClientMessage(string.Format(Language.Added0Alias, fn), window, false, quiet);
            }
        }

        /// <summary>
        /// A numeric parameter is a 1-based index, where 0 returns the count; any other text
        /// selects the first loaded script whose path ends with it, ignoring case. ".ignore"
        /// returns "$true" or "$false" for IgnoredScripts membership; any other property returns
        /// the resolved path. The result is empty when nothing matches.
        /// </summary>
        internal static string Script(List<String> parameters, string property)
        {
            if (Num.IsNumeric(parameters[0]))
            {
                var index = Num.ToInt(parameters[0]);
                if (index == 0)
                    return Scripting.LoadedScripts.Count.ToString();
                index--;
                if (index > -1)
                {
                    if (Scripting.LoadedScripts.Count > 0 && index < Scripting.LoadedScripts.Count)
                    {
                        if (Strings.Compare(property, ".ignore"))
                        {
                            return Scripting.IgnoredScripts.Contains(Scripting.LoadedScripts[index]) ? "$true" : "$false";
                        }
                        return Files.FindPath(Scripting.LoadedScripts[index]);
                    }
                }
            }
            else
            {
                for (var i = 0; i < Scripting.LoadedScripts.Count; i++)
                {
                    if (!Scripting.LoadedScripts[i].EndsWith(parameters[0], StringComparison.OrdinalIgnoreCase)) continue;
                    if (Strings.Compare(property, ".ignore"))
                    {
                        return Scripting.IgnoredScripts.Contains(Scripting.LoadedScripts[i]) ? "$true" : "$false";
                    }
                    return Files.FindPath(Scripting.LoadedScripts[i]);
                }
            }
            return string.Empty;
        }

        private static string CountModes(string mode, Script script)
        {
            var count = 0;
            for (var i = 0; i < script.ModeStructs.Count; i++)
            {
                if (Strings.Compare(script.ModeStructs[i].EventName, mode))
                    count++;
            }
            return count.ToString();
        }

        /// <summary>
        /// Returns the num-th entry whose EventName matches; with events OP, VOICE, OP and num 2,
        /// the third entry's nick or mask is returned. A zero or negative num never matches and
        /// yields empty.
        /// </summary>
        private static string GetMode(string mode, int num, Script script)
        {
            var found = 0;
            for (var i = 0; i < script.ModeStructs.Count; i++)
            {
                if (Strings.Compare(script.ModeStructs[i].EventName, mode))
                    found++;
                if (found == num)
                {
                    return script.ModeStructs[i].ChannelUser == null
                        ? script.ModeStructs[i].ChannelMask.Mask
                        : script.ModeStructs[i].ChannelUser.Nick;
                }
            }
            return String.Empty;
        }
    }
}
