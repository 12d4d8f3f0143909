/*
 * Keeps the lists of loaded alias and script files in config.ini and turns those files into the
 * shared registries in Scripting, Menus and Grouping. Load is the entry point: it stops the file
 * monitor, empties every registry, then runs the alias loader before the menu and user loading and
 * the script loader after them, and finally re-initialises commands and restarts the monitor. Both
 * loaders read their file list from config.ini unless reloading, cache each file's text compressed
 * in LoadedAliasesBytes or LoadedScriptsBytes, and split the text into blocks that go to Parser.
 * Save and SaveCommands write the lists and their index-matched scroll positions back. The
 * scroll-position strings left in Scripting are consumed once, when the next load applies them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Scripting
{
    /// <summary>
    /// Has no state of its own; every method reads and writes the static collections and strings on
    /// Scripting, so their order of calls is what matters.
    /// </summary>
    internal static class Scripts
    {
        #region Scripts

        /// <summary>
        /// Rebuilds the [Scripts] section from LoadedScripts and saves the whole config. Keys run
        /// n0, n1, … in list order, and an ignored script gets ",1" after its path, e.g. a third,
        /// ignored script becomes n2=path,1, which LoadScripts reads back as an ignored entry.
        /// </summary>
        internal static void Save()
        {
            bool readError;
            var iniData = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out readError);

            // The old section is removed first so that entries for scripts no longer in the list
            // do not survive the rewrite.
            Ini.RemIni(iniData, "Scripts");

            int scriptnum = 0;
            for (int i = 0; i < Scripting.LoadedScripts.Count; i++)
            {
                // The path goes through Files.ReplacePath before it is written; LoadScripts
                // applies Files.FindPath to the value when reading it back.
                string scriptfile = Files.ReplacePath(Scripting.LoadedScripts[i]);
                if (Scripting.IgnoredScripts.Contains(Scripting.LoadedScripts[i]))
                    scriptfile += ",1";
                Ini.WriteIni(iniData, "Scripts", "n" + scriptnum, scriptfile);
                scriptnum++;
            }
            // The scroll string is built from the same LoadedScripts order, so entry k of it
            // belongs to key nk.
            Ini.WriteIni(iniData, "Misc", "LastScriptScrollPos", SaveScriptsScrollPos());
            // The edited lines are joined back into one text and handed to SaveConfig together
            // with the read-error flag from the earlier read.
            Files.SaveConfig(string.Join(Environment.NewLine, iniData.ToArray()), readError);
        }

        /// <summary>
        /// Applies the saved scroll positions to loaded scripts by index. The stored string holds
        /// one entry per script, separated by '¦', and each entry holds three comma-separated
        /// numbers. With "10,0,5¦0,0,0" and two scripts, the first gets {10,0,5} and the second
        /// {0,0,0}.
        /// </summary>
        internal static void LoadScriptScrollPos()
        {
            if (string.IsNullOrEmpty(Scripting.ScriptsScrollPosStr)) return;
            var tmpscrollpos = Scripting.ScriptsScrollPosStr.Split('¦');
            for (int i = 0; i < Scripting.LoadedScripts.Count; i++)
            {
                // A script that already has a position keeps it, and scripts past the number of
                // stored entries get none.
                if (!Scripting.ScriptsScrollPos.ContainsKey(Scripting.LoadedScripts[i]) && tmpscrollpos.Length != 0 &&
                    i < tmpscrollpos.Length)
                {
                    var data = tmpscrollpos[i].Split(',');
                    // Entries with fewer than three comma parts are skipped; any parts beyond the
                    // third are ignored.
                    if (data.Length > 2)
                    {
                        Scripting.ScriptsScrollPos.Add(Scripting.LoadedScripts[i],
                            new[] {Num.ToInt(data[0], 0), Num.ToInt(data[1], 0), Num.ToInt(data[2], 0)});
                    }
                }
            }
            // The string is cleared so that the saved positions are applied only once; later calls
            // return at the first check and leave ScriptsScrollPos to the running values.
            Scripting.ScriptsScrollPosStr = string.Empty;
        }

        /// <summary>
        /// Same as LoadScriptScrollPos but for alias files, AliasScrollPosStr and AliasScrollPos.
        /// </summary>
        internal static void LoadAliasScrollPos()
        {
            if (string.IsNullOrEmpty(Scripting.AliasScrollPosStr)) return;
            var tmpscrollpos = Scripting.AliasScrollPosStr.Split('¦');
            for (int i = 0; i < Scripting.LoadedAliases.Count; i++)
            {
                if (!Scripting.AliasScrollPos.ContainsKey(Scripting.LoadedAliases[i]) && tmpscrollpos.Length != 0 &&
                    i < tmpscrollpos.Length)
                {
                    var data = tmpscrollpos[i].Split(',');
                    if (data.Length > 2)
                    {
                        Scripting.AliasScrollPos.Add(Scripting.LoadedAliases[i],
                            new[] {Num.ToInt(data[0], 0), Num.ToInt(data[1], 0), Num.ToInt(data[2], 0)});
                    }
                }
            }
            Scripting.AliasScrollPosStr = string.Empty;
        }

        /// <summary>
        /// Serialises the alias scroll positions in LoadedAliases order, writing "0,0,0" for files
        /// without one. Two files, the first at {3,1,2} and the second unknown, give "3,1,2¦0,0,0";
        /// an empty list gives an empty string.
        /// </summary>
        internal static string SaveAliasScrollPos()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < Scripting.LoadedAliases.Count; i++)
            {
                string file = Scripting.LoadedAliases[i];
                if (Scripting.AliasScrollPos.ContainsKey(file))
                    sb.Append(Scripting.AliasScrollPos[file][0] + "," + Scripting.AliasScrollPos[file][1] + "," +
                              Scripting.AliasScrollPos[file][2]);
                else
                    sb.Append("0,0,0");
                sb.Append('¦');
            }
            // Every entry is followed by '¦', so the final separator is trimmed off; no entry
            // itself ends in '¦'.
            return sb.ToString().TrimEnd('¦');
        }

        /// <summary>
        /// Script counterpart of SaveAliasScrollPos, producing the string that Save stores as
        /// LastScriptScrollPos.
        /// </summary>
        internal static string SaveScriptsScrollPos()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < Scripting.LoadedScripts.Count; i++)
            {
                string file = Scripting.LoadedScripts[i];
                if (Scripting.ScriptsScrollPos.ContainsKey(file))
                    sb.Append(Scripting.ScriptsScrollPos[file][0] + "," + Scripting.ScriptsScrollPos[file][1] + "," +
                              Scripting.ScriptsScrollPos[file][2]);
                else
                    sb.Append("0,0,0");
                sb.Append('¦');
            }
            return sb.ToString().TrimEnd('¦');
        }

        #endregion

        #region Commands
        
        /// <summary>
        /// Rebuilds the [Aliases] section from LoadedAliases, as n0, n1, … in list order, and saves
        /// the config. Unlike Save, it writes no ignore marker.
        /// </summary>
        internal static void SaveCommands()
        {
            bool readError;
            var iniData = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out readError);

            Ini.RemIni(iniData, "Aliases");

            int aliasnum = 0;
            for (int i = 0; i < Scripting.LoadedAliases.Count; i++)
            {
                Ini.WriteIni(iniData, "Aliases", "n" + aliasnum, Files.ReplacePath(Scripting.LoadedAliases[i]));
                aliasnum++;
            }
            Ini.WriteIni(iniData, "Misc", "LastAliasScrollPos", SaveAliasScrollPos());
            Files.SaveConfig(string.Join(Environment.NewLine, iniData.ToArray()), readError);
        }

        #endregion

        #region Loader

        /// <summary>
        /// Rebuilds all script state from scratch. With reload set, the current file lists are kept
        /// and only their contents are parsed again; otherwise the lists are first read from
        /// config.ini.
        /// </summary>
        internal static void Load(bool reload)
        {
            // The monitor is stopped while the registries are emptied and refilled, and it is
            // started again only after both loaders have finished.
            MonitorScripts.Stop();
            // These flags are reset to fixed values before any file is parsed.
            Scripting.ParseLine = false;
            Scripting.TextAdded = true;
            Scripting.UseChar = false;
            Scripting.UseKeyDown = false;
            Scripting.UseKeyUp = false;
            // Every registry that the loaders fill is emptied here; without this, a reload would
            // append a second copy of each event, command, dialog, menu event and group.
            Scripting.OnRaw.Clear();
            Scripting.OnCtcp.Clear();
            Scripting.OnEvents.Clear();
            Scripting.OnBeforeEvents.Clear();
            Scripting.UserCommands.Clear();
            Scripting.ScriptCommands.Clear();
            Scripting.Dialogs.Clear();
            Menus.CustomEvents.Clear();
            Grouping.Groups.Clear();

            // Aliases are loaded even when scripts are disabled; only LoadScripts depends on
            // DisableScripts.
            LoadCommands(reload);
            Menus.LoadMenu();

            UserAccessLevels.LoadUsers(Scripting.UsersFile);

            if (!Scripting.DisableScripts) LoadScripts(reload);

            // Runs after both loaders, once UserCommands and ScriptCommands hold the newly parsed
            // commands.
            Options.Options.InitCommands(Options.Options.Commands, true, true);
            MonitorScripts.Start();

            // Signals that the scripts have changed, after everything is loaded, with no text and
            // an empty variable table.
            Scripting.OnSignal("adiirc_to_web_scriptschanged", string.Empty, new Dictionary<string, UserVariable>());
        }

        #endregion

        #region Command Loader

        /// <summary>
        /// Fills LoadedAliases from config.ini when not reloading, drops cache entries for files no
        /// longer listed, then parses each listed file into UserCommands. If config.ini has no
        /// [Aliases] header at all, commands.ini in the config folder is used instead.
        /// </summary>
        private static void LoadCommands(bool reload)
        {
            bool newversion = false;

            if (!reload)
            {
                bool readfailed;
                var iniData = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out readfailed);
                // On a failed read the method returns before clearing LoadedAliases, so the
                // previous list and cache are kept, no alias file is parsed and no scroll
                // positions are applied.
                if (readfailed) return;

                Scripting.LoadedAliases.Clear();

                for (int i = 0; i < iniData.Count; i++)
                {
                    string lower = iniData[i];
                    // Only the first [Aliases] header is used; the break below ends the search
                    // after it.
                    if (lower.Compare("[Aliases]", true))
                    {
                        newversion = true;
                        i++;
                        // A section ends at the end of the data, at a blank line or at the next
                        // line starting with '['.
                        while (i < iniData.Count && !string.IsNullOrEmpty(iniData[i]) && iniData[i][0] != '[')
                        {
                            int pos = iniData[i].IndexOf("=", StringComparison.Ordinal);
                            // Lines without '=' or starting with '=' are skipped. For
                            // "n0=aliases.ini", the key is "n0" and the value is "aliases.ini";
                            // the key is not used, so files are taken in the order their lines
                            // appear.
                            if (pos > 0)
                            {
                                var split = new[] {iniData[i].Substring(0, pos), null};
                                pos++;
                                split[1] = iniData[i].Substring(pos, iniData[i].Length - pos);
                                string file = Files.FindPath(split[1]);
                                // Duplicate paths and files that do not exist on disk are not
                                // added.
                                if (!Scripting.LoadedAliases.Contains(file)) if (File.Exists(file)) Scripting.LoadedAliases.Add(file);
                            }
                            i++;
                        }
                        break;
                    }
                }
                // newversion is set by the header alone, so an empty [Aliases] section still
                // prevents the default file from being added.
                if (!newversion)
                {
                    string file = Files.Combine(Program.ConfDir, "commands.ini");
                    // The built-in default commands are written to commands.ini only when that
                    // file does not exist, so an existing file is never overwritten.
                    string[] defaultcommands = Properties.Resources.DefaultCommands.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                    var tmpdefaultcommands = new List<string>();
                    for (int i = 0; i < defaultcommands.Length; i++) tmpdefaultcommands.Add(defaultcommands[i]);
                    if (!File.Exists(file)) Files.WriteFileNoBom(file, string.Join(Environment.NewLine, tmpdefaultcommands.ToArray()), false);
                    Scripting.LoadedAliases.Add(file);
                }
            }

            // The keys are copied into an array first, because removing entries from the
            // dictionary while enumerating its Keys would throw.
            var keys = new string[Scripting.LoadedAliasesBytes.Count];
            Scripting.LoadedAliasesBytes.Keys.CopyTo(keys, 0);
            for (int i = 0; i < keys.Length; i++)
            {
                string file = keys[i];
                // Drops cached text for files that have left the list, so the cache only holds
                // files that are currently loaded.
                if (!Scripting.LoadedAliases.Contains(file) && Scripting.LoadedAliasesBytes.ContainsKey(file))
                    Scripting.LoadedAliasesBytes.Remove(file);
            }

            for (int i = 0; i < Scripting.LoadedAliases.Count; i++)
            {
                string file = Scripting.LoadedAliases[i];
                var data = new List<string>();

                // A file that is already cached is parsed from its compressed copy rather than
                // read from disk again; an empty decompressed text gives no lines.
                if (Scripting.LoadedAliasesBytes.ContainsKey(file))
                {
                    string filedata = Strings.DeCompressString(Scripting.LoadedAliasesBytes[file]);
                    if (!string.IsNullOrEmpty(filedata))
                        data.AddRange(filedata.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
                }
                else
                {
                    data = Files.ReadFile(file);
                    for (int j = 0; j < data.Count; j++)
                    {
                        // If the file contains an [aliases] line, only that INI section is parsed;
                        // otherwise the whole file is.
                        if (data[j].Compare("[aliases]", true))
                        {
                            data = Ini.ReadIni(file, "aliases", true);
                            break;
                        }
                    }

                    // The cache holds exactly the lines chosen above. It is written before
                    // LoadCommands(data, file) adds its trailing empty line to the same list, so
                    // the cached text does not include that line.
                    if (!Scripting.LoadedAliasesBytes.ContainsKey(file))
                        Scripting.LoadedAliasesBytes.Add(file, Strings.CompressString(string.Join(Environment.NewLine, data.ToArray())));
                }

                LoadCommands(data, file);
            }
            // Scroll positions are matched by index, so they are applied only after LoadedAliases
            // has its final order.
            LoadAliasScrollPos();
        }

        /// <summary>
        /// Parses one alias file in the plain format, where a line at brace depth zero starts a
        /// command. Its first word, prefixed with '/' when it lacks one, is the trigger, and the
        /// rest of the line starts the body. Lines inside braces continue that body. When the next
        /// command starts, or the file ends, the collected body is parsed into a CoreScript and
        /// added under UserCommands[trigger]. For example, "greet /say hi" registers "/greet" with
        /// the body "/say hi".
        /// </summary>
        private static void LoadCommands(IList<string> lines, string file)
        {
            // Holds the 1-based file line at which the current body starts, so Parser can report
            // positions relative to the file; -1 means no start has been recorded yet.
            short lineStartPointer = -1;

            bool multilinecomment = false;
            int multicommentlayers = 0;
            // Counts the standalone braces that are currently open; while it is above zero, lines
            // belong to the current command rather than starting a new one.
            int ignores = 0;

            string lastsection = string.Empty;
            string trigger = string.Empty;

            var data = new StringBuilder();

            // The caller's list is modified here: an empty line is added when the last line is not
            // empty.
            if (lines.Count > 0 && !string.IsNullOrEmpty(lines[lines.Count - 1]))
                lines.Add(string.Empty);

            for (int i = 0; i < lines.Count; i++)
            {
                // Replace runs only once, so four spaces become two rather than one; the words
                // from Split(' ') can therefore still include empty strings.
                string line = lines[i].Replace("  ", " ").Trim(' ');
                var split = line.Split(' ');

                // Empty lines and lines whose first word starts with ';' or '#' are comments.
                // Inside a block they still add an empty body line, so the body's line count keeps
                // matching the file.
                if (split.Length == 0 || string.IsNullOrEmpty(line) || (!string.IsNullOrEmpty(split[0]) && (split[0][0] == ';' || split[0][0] == '#')))
                {
                    if (ignores > 0)
                        data.Append('\n');
                }
                else
                {
                    if (Strings.SafeSubstring(line, 0, 2) == "/*")
                    {
                        multilinecomment = true;
                        multicommentlayers++;
                    }
                    if (Strings.SafeSubstring(line, line.Length - 2, 2) == "*/")
                    {
                        multicommentlayers--;
                        if (multicommentlayers < 0) multicommentlayers = 0;
                        if (multilinecomment && multicommentlayers == 0)
                        {
                            multilinecomment = false;
                            if (ignores > 0)
                                data.Append('\n');
                            // The closing line itself is dropped, and only a newline is kept when
                            // the comment lies inside a block.
                            continue;
                        }
                    }

                    if (multilinecomment)
                    {
                        if (ignores > 0)
                            data.Append('\n');
                    }
                    else
                    {
                        // A non-comment line at depth zero starts a new command, so whatever was
                        // collected for the previous trigger is flushed first.
                        if (ignores == 0 && !string.IsNullOrEmpty(split[0].Trim()))
                        {
                            if (!string.IsNullOrEmpty(trigger) && data.Length > 0)
                            {
                                if (!Scripting.UserCommands.ContainsKey(trigger))
                                    Scripting.UserCommands.Add(trigger, new List<CoreScript>());

                                var cs = new CoreScript(file);
                                cs.TriggerParams = new[] { lastsection };
                                // TriggerParams receives the text that followed the trigger on the
                                // command's first line, and trailing whitespace is trimmed from
                                // the body before parsing.
                                Parser.Parse(cs, data.ToString().TrimEnd(),
                                    lineStartPointer, false);
                                Scripting.UserCommands[trigger].Add(cs);

                                if (!Scripting.ScriptCommands.Contains(trigger))
                                    Scripting.ScriptCommands.Add(trigger);

                                // Resetting to -1 lets the check below record the new command's
                                // first line as i + 1.
                                lineStartPointer = -1;
                            }

                            data.Length = 0;

                            if (lineStartPointer == -1)
                                lineStartPointer = (short)(i + 1);

                            trigger = split[0][0] == '/' ? split[0] : "/" + split[0];

                            // A trigger of "/alias" is replaced by an empty string, so its body is
                            // collected but never registered, because both flushes require a
                            // non-empty trigger.
                            if (trigger.Compare("/alias", true)) trigger = string.Empty;

                            lastsection = string.Join(" ", split, 1, split.Length - 1);

                            data.Append(string.Join(" ", split, 1, split.Length - 1));
                            data.Append('\n');
                        }
                        else
                        {
                            // A continuation line is appended whole; the start line is set here
                            // only when no line has been recorded for this body yet.
                            if (lineStartPointer == -1)
                                lineStartPointer = (short)(i + 1);
                            data.Append(line);
                            data.Append('\n');
                        }

                        // A brace counts only as a standalone token, with a space or the line edge
                        // on both sides. "greet {" opens a level, while "x {a}" changes nothing,
                        // because the braces there touch other characters.
                        for (int j = 0; j < line.Length; j++)
                        {
                            switch (line[j])
                            {
                                case '{':
                                    {
                                        if ((j == 0 || line[j - 1] == ' ') &&
                                            (j + 1 >= line.Length || line[j + 1] == ' '))
                                        {
                                            ignores++;
                                        }
                                    }
                                    break;
                                case '}':
                                    {
                                        if ((j == 0 || line[j - 1] == ' ') &&
                                            (j + 1 >= line.Length || line[j + 1] == ' '))
                                        {
                                            ignores--;
                                        }
                                    }
                                    break;
                            }
                        }
                        // An unmatched "}" cannot drive the count below zero, so a stray closer
                        // does not block later commands.
                        if (ignores < 0)
                            ignores = 0;
                    }
                }
            }

            // The last command has no following command line to flush it, so it is registered
            // here.
            if (!string.IsNullOrEmpty(trigger) && data.Length > 0)
            {
                if (!Scripting.UserCommands.ContainsKey(trigger))
                    Scripting.UserCommands.Add(trigger, new List<CoreScript>());

                var cs = new CoreScript(file);
                cs.TriggerParams = new[] { lastsection };

                Parser.Parse(cs, data.ToString().TrimEnd(),
                    lineStartPointer, false);

                Scripting.UserCommands[trigger].Add(cs);

                if (!Scripting.ScriptCommands.Contains(trigger))
                    Scripting.ScriptCommands.Add(trigger);
            }
        }

        #endregion

        #region Script Loader

        /// <summary>
        /// Fills LoadedScripts and IgnoredScripts from config.ini when not reloading, drops cache
        /// entries for files no longer listed, then parses each existing file that is not ignored.
        /// Lines at brace depth zero beginning with on, alias, ctcp, raw, menu or dialog start a
        /// block. "#name on|off|end" lines set the current group. Each finished block is passed to
        /// Add with its type, starting line, trigger, parameters, group and local flag.
        /// </summary>
        private static void LoadScripts(bool reload)
        {
            if (!reload)
            {
                // Both lists are cleared before config.ini is read, so a failed read leaves no
                // scripts listed, and the return below also skips LoadScriptScrollPos.
                Scripting.LoadedScripts.Clear();
                Scripting.IgnoredScripts.Clear();
                bool readfailed;
                var iniData = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out readfailed);
                if (readfailed) return;

                for (int i = 0; i < iniData.Count; i++)
                {
                    string lower = iniData[i];
                    if (lower.Compare("[Scripts]", true))
                    {
                        i++;
                        while (i < iniData.Count && !string.IsNullOrEmpty(iniData[i]) && iniData[i][0] != '[')
                        {
                            int pos = iniData[i].IndexOf("=", StringComparison.Ordinal);
                            if (pos > 0)
                            {
                                var split = new[] { iniData[i].Substring(0, pos), null };
                                pos++;
                                split[1] = iniData[i].Substring(pos, iniData[i].Length - pos);
                                // FindPath is applied to the whole value, including any ",1"
                                // marker, and the value is split only afterwards.
                                string file = Files.FindPath(split[1]);
                                bool ignored = false;
                                var files = file.Split(',');
                                // A value with exactly two comma parts marks an ignored script:
                                // "n1=a.mrc,1" keeps the path found for "a.mrc" and flags it as
                                // ignored.
                                if (files.Length == 2)
                                {
                                    ignored = true;
                                    file = files[0];
                                }
                                // Ignored files stay in LoadedScripts so that Save writes them
                                // back with their marker; they are only skipped when parsing.
                                if (!Scripting.LoadedScripts.Contains(file)) 
                                    if (File.Exists(file))
                                    {
                                        Scripting.LoadedScripts.Add(file);
                                        if (ignored && !Scripting.IgnoredScripts.Contains(file))
                                            Scripting.IgnoredScripts.Add(file);
                                    }
                            }
                            i++;
                        }
                        break;
                    }
                }
            }

            var keys = new string[Scripting.LoadedScriptsBytes.Count];
            Scripting.LoadedScriptsBytes.Keys.CopyTo(keys, 0);
            for (int i = 0; i < keys.Length; i++)
            {
                string file = keys[i];
                if (!Scripting.LoadedScripts.Contains(file) && Scripting.LoadedScriptsBytes.ContainsKey(file))
                    Scripting.LoadedScriptsBytes.Remove(file);
            }

            for (int i = 0; i < Scripting.LoadedScripts.Count; i++)
            {
                string file = Scripting.LoadedScripts[i];
                // Files removed from disk since listing, and ignored files, are not parsed, but
                // they remain in the list.
                if (File.Exists(file) && !Scripting.IgnoredScripts.Contains(file))
                {
                    string striptedFilename = file;

                    // True while a block has been started and not yet handed to Add; each new
                    // block start or group marker flushes it first.
                    bool ignores = false;
                    string filetype = string.Empty;
                    StringBuilder data = new StringBuilder();
                    // Counts the 1-based number of the current file line; triggerLine keeps the
                    // value at the line where the current block began.
                    short lineStartPointer = 0;
                    short triggerLine = 0;
                    string trigger = string.Empty;
                    string[] triggerparams = new string[] { };
                    bool multilinecomment = false;
                    int multiCommentDepth = 0;
                    string group = string.Empty;
                    bool local = false;
                    int braceDepth = 0;

                    var filedata = new List<String>();
                    if (Scripting.LoadedScriptsBytes.ContainsKey(file))
                    {
                        var str = Strings.DeCompressString(Scripting.LoadedScriptsBytes[file]);
                        if (!string.IsNullOrEmpty(str))
                            filedata.AddRange(str.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
                    }
                    else
                    {
                        filedata = Files.ReadFile(file);
                        for (int j = 0; j < filedata.Count; j++)
                        {
                            // If the file contains a [script] line, only that INI section is
                            // parsed and cached.
                            if (filedata[j].Compare("[script]", true))
                            {
                                filedata = Ini.ReadIni(file, "script", true);
                                break;
                            }
                        }
                        if (!Scripting.LoadedScriptsBytes.ContainsKey(file))
                            Scripting.LoadedScriptsBytes.Add(file, Strings.CompressString(string.Join(Environment.NewLine, filedata.ToArray())));
                    }

                    for (int j = 0; j < filedata.Count; j++)
                    {
                        // The counter advances before any skip, so comment and blank lines still
                        // count toward the line numbers given to Add.
                        lineStartPointer++;

                        string line = filedata[j].Trim();
                        // Unlike the alias parser, empty words are dropped, so runs of spaces
                        // never produce empty tokens.
                        string[] split = line.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                        // Only ';' starts a line comment here, because '#' lines are group
                        // markers; inside a block a skipped line still adds an empty body line to
                        // keep numbering aligned.
                        if (split.Length == 0 || string.IsNullOrEmpty(line) || (!string.IsNullOrEmpty(split[0]) && split[0][0] == ';'))
                        {
                            if (ignores) data.Append('\n');
                            continue;
                        }

                        if (Strings.SafeSubstring(line, 0, 2) == "/*")
                        {
                            multiCommentDepth++;
                            multilinecomment = true;
                        }
                        if (Strings.SafeSubstring(line, line.Length - 2, 2) == "*/")
                        {
                            multiCommentDepth--;
                            if (multiCommentDepth < 0) multiCommentDepth = 0;
                            if (multilinecomment && multiCommentDepth == 0)
                            {
                                if (ignores) data.Append('\n');
                                multilinecomment = false;
                                continue;
                            }
                        }

                        if (multilinecomment)
                        {
                            if (ignores) data.Append('\n');
                            continue;
                        }

                        // At depth zero, a '#' line with exactly two tokens is a group marker;
                        // lines with any other token count are kept only as empty lines inside a
                        // block.
                        if (braceDepth == 0 && split[0][0] == '#')
                        {
                            if (split.Length == 2)
                            {
                                // The pending block is flushed before the group changes, so it
                                // keeps the group that was active when it was written.
                                if (ignores)
                                {
                                    Add(data.ToString(), striptedFilename, triggerLine, filetype, trigger, triggerparams, group, local);
                                    data.Length = 0;
                                    ignores = false;
                                    filetype = string.Empty;
                                    trigger = string.Empty;
                                    local = false;
                                }

                                // "#name end" leaves the group. "#name on" or "#name off" makes it
                                // current, and the first such line for a name also registers the
                                // Group with its file, 1-based line and on/off status. Later
                                // markers for that name only switch to it and leave the stored
                                // status unchanged.
                                if (split[1].Compare("end", true))
                                    group = string.Empty;
                                else if (split[1].Compare("on", true) || split[1].Compare("off", true))
                                {
                                    if (!Grouping.Groups.ContainsKey(split[0]))
                                    {
                                        group = split[0];
                                        var tmpgrp = new Grouping.Group();
                                        tmpgrp.File = striptedFilename;
                                        tmpgrp.Name = split[0];
                                        tmpgrp.Line = j + 1;
                                        tmpgrp.Status = split[1].Compare("on", true);
                                        Grouping.Groups.Add(group, tmpgrp);
                                    }
                                    else
                                    {
                                        group = split[0];
                                    }
                                }
                            }
                            else
                            {
                                if (ignores) data.Append('\n');
                            }
                            continue;
                        }

                        // An "on" block keeps the rest of the line as the start of its body; Add's
                        // default branch later hands it to Parser.ParseTrigger.
                        if (braceDepth == 0 && split[0].Compare("on", true))
                        {
                            if (ignores)
                            {
                                Add(data.ToString(), striptedFilename, triggerLine, filetype, trigger, triggerparams, group, local);
                            }
                            data.Length = 0;
                            filetype = "on";
                            ignores = true;
                            triggerLine = lineStartPointer;
                            trigger = string.Empty;
                            local = false;

                            if (split.Length > 1)
                            {
                                data.Append(string.Join(" ", split, 1, split.Length - 1));
                                data.Append('\n');
                            }
                        }
                        else if (braceDepth == 0 && split[0].Compare("alias", true))
                        {
                            if (ignores)
                            {
                                Add(data.ToString(), striptedFilename, triggerLine, filetype, trigger, triggerparams, group, local);
                            }
                            data.Length = 0;
                            filetype = "alias";
                            ignores = true;
                            local = false;
                            triggerLine = lineStartPointer;

                            if (split.Length > 1)
                            {
                                if (split[1].Compare("-l", true))
                                {
                                    local = true;
                                    if (split.Length > 2)
                                    {
                                        trigger = split[2];
                                        data.Append(string.Join(" ", split, 3, split.Length - 3));
                                        data.Append('\n');
                                    }
                                }
                                else
                                {
                                    trigger = split[1];
                                    data.Append(string.Join(" ", split, 2, split.Length - 2));
                                    data.Append('\n');
                                }

                                triggerparams = new string[] { string.Join(" ", split, 1, split.Length - 1) };

                                if (!string.IsNullOrEmpty(trigger) && trigger[0] != '/')
                                    trigger = "/" + trigger;
                            }
                        }
                        else if (braceDepth == 0 && split[0].Compare("ctcp", true))
                        {
                            if (ignores)
                            {
                                Add(data.ToString(), striptedFilename, triggerLine, filetype, trigger, triggerparams, group, local);
                            }
                            data.Length = 0;
                            // The text after "ctcp" is split on ':'. In "ctcp *:VERSION:echo hi",
                            // the third part does not start with '#', '?' or '*', so it is treated
                            // as body text: the parameters become ["*","VERSION","*"] and the body
                            // "echo hi". In "ctcp 1:PING:#:{", the parameters are ["1","PING","#"]
                            // and the body is "{".
                            string[] ctcp = string.Join(" ", split, 1, split.Length - 1).Split(':');
                            if (ctcp.Length >= 3)
                            {
                                triggerparams = new string[3];
                                if (!ctcp[2].StartsWith("#", StringComparison.Ordinal) && !ctcp[2].StartsWith("?", StringComparison.Ordinal) && !ctcp[2].StartsWith("*", StringComparison.Ordinal))
                                {
                                    triggerparams[0] = ctcp[0];
                                    triggerparams[1] = ctcp[1];
                                    triggerparams[2] = "*";
                                    // The remaining parts are joined with ':' again, so colons
                                    // inside the command body survive the split.
                                    data.Append(string.Join(":", ctcp, 2, ctcp.Length - 2).TrimStart());
                                }
                                else
                                {
                                    triggerparams[0] = ctcp[0];
                                    triggerparams[1] = ctcp[1];
                                    triggerparams[2] = ctcp[2];
                                    data.Append(string.Join(":", ctcp, 3, ctcp.Length - 3).TrimStart());
                                }
                                local = false;
                                filetype = "ctcp";
                                ignores = true;
                                triggerLine = lineStartPointer;
                                trigger = string.Empty;
                                data.Append('\n');
                            }
                        }
                        else if (braceDepth == 0 && split[0].Compare("raw", true))
                        {
                            if (ignores)
                            {
                                Add(data.ToString(), striptedFilename, triggerLine, filetype, trigger, triggerparams, group, local);
                            }
                            data.Length = 0;
                            // "raw 001:*:echo hi" gives the parameters ["001","*"] and the body
                            // "echo hi"; with fewer than two parts, no raw block is set up.
                            string[] raw = string.Join(" ", split, 1, split.Length - 1).Split(':');
                            if (raw.Length >= 2)
                            {
                                triggerparams = new string[2];
                                for (int k = 0; k < 2; k++)
                                    triggerparams[k] = raw[k];
                                local = false;
                                filetype = "raw";
                                ignores = true;
                                triggerLine = lineStartPointer;
                                trigger = string.Empty;
                                data.Append(string.Join(":", raw, 2, raw.Length - 2).TrimStart());
                                data.Append('\n');
                            }
                        }
                        else if (braceDepth == 0 && split[0].Compare("menu", true))
                        {
                            if (ignores)
                            {
                                Add(data.ToString(), striptedFilename, triggerLine, filetype, trigger, triggerparams, group, local);
                            }
                            data.Length = 0;
                            local = false;
                            filetype = "menu";
                            ignores = true;
                            triggerLine = lineStartPointer;
                            trigger = split.Length > 1 ? split[1] : string.Empty;
                            if (split.Length > 2)
                                data.Append(string.Join(" ", split, 2, split.Length - 2));
                            data.Append('\n');
                        }
                        else if (braceDepth == 0 && split[0].Compare("dialog", true))
                        {
                            if (ignores)
                            {
                                Add(data.ToString(), striptedFilename, triggerLine, filetype, trigger, triggerparams, group, local);
                            }
                            data.Length = 0;
                            local = false;
                            filetype = "dialog";
                            ignores = true;
                            triggerLine = lineStartPointer;
                            if (split.Length > 1)
                            {
                                if (split[1].Compare("-l", true))
                                {
                                    local = true;
                                    if (split.Length > 2)
                                    {
                                        trigger = split[2];
                                        data.Append(string.Join(" ", split, 3, split.Length - 3));
                                        data.Append('\n');
                                    }
                                }
                                else
                                {
                                    trigger = split[1];
                                    data.Append(string.Join(" ", split, 2, split.Length - 2));
                                    data.Append('\n');
                                }
                            }
                        }
                        else
                        {
                            data.Append(line);
                            data.Append('\n');
                        }
                        
                        // Keywords are recognised only at depth zero, so "on" or "alias" inside a
                        // block is body text. "{" counts when followed by a space or the line end
                        // and preceded by the line start, a space or ':', which covers "raw
                        // 1:*:{". "}" needs only a space or the line start before it. Keyword
                        // lines are counted too, so "alias foo {" opens depth 1 after its block
                        // has started.
                        for (int k = 0; k < line.Length; k++)
                        {
                            switch (line[k])
                            {
                                case '{':
                                    {
                                        if (((k + 1 >= line.Length || line[k + 1] == ' ') && (k == 0 || line[k - 1] == ' ' || line[k-1] == ':')))
                                            braceDepth++;
                                    }
                                    break;
                                case '}':
                                    {
                                        if ((k == 0 || line[k - 1] == ' '))
                                            braceDepth--;
                                    }
                                    break;
                            }
                        }

                        if (braceDepth < 0)
                            braceDepth = 0;
                    }

                    // The last block in the file has no following keyword to flush it, so it is
                    // added here when it has any text.
                    if (ignores && data.Length > 0)
                    {
                        Add(data.ToString(), striptedFilename, triggerLine, filetype, trigger, triggerparams, group, local);
                    }
                }
            }
            LoadScriptScrollPos();
        }

        /// <summary>
        /// Registers one parsed block according to its type. Aliases go to UserCommands, ctcp and
        /// raw blocks to OnCtcp and OnRaw, dialogs to Dialogs and menus to Menus.ReadMenuSection.
        /// Every other type goes through Parser.ParseTrigger into OnEvents or OnBeforeEvents.
        /// Except for dialogs and menus, a block is stored only when its parse returns true.
        /// </summary>
        private static void Add(string data, string file, int currline, string lastfunc, string trigger, string[] triggerParams, string group, bool local)
        {
            var tmpitem = new CoreScript(file);
            tmpitem.Group = group;
            tmpitem.Local = local;

            switch (lastfunc.ToLower())
            {
                case "alias":
                    {
                        if (trigger.Compare("/alias", true)) return;

                        tmpitem.TriggerParams = triggerParams;
                        // Local aliases are added to UserCommands but kept out of ScriptCommands.
                        if (Parser.Parse(tmpitem, data, currline, false))
                        {
                            if (!Scripting.UserCommands.ContainsKey(trigger))
                                Scripting.UserCommands.Add(trigger, new List<CoreScript>());
                            Scripting.UserCommands[trigger].Add(tmpitem);

                            if (!local && !Scripting.ScriptCommands.Contains(trigger))
                                Scripting.ScriptCommands.Add(trigger);
                        }
                    }
                    break;
                case "ctcp":
                    {
                        // The first parameter is replaced by what ParseTriggerFlags returns for
                        // this item before the parameters are stored.
                        triggerParams[0] = Parser.ParseTriggerFlags(tmpitem, triggerParams[0]);

                        tmpitem.TriggerParams = triggerParams;
                        if (Parser.Parse(tmpitem, data, currline, false))
                        {
                            Scripting.OnCtcp.Add(tmpitem);
                        }
                    }
                    break;
                case "raw":
                    {
                        triggerParams[0] = Parser.ParseTriggerFlags(tmpitem, triggerParams[0]);

                        // Any value other than "*" is left-padded with zeros to three characters,
                        // e.g. "1" becomes "001"; strings already three or more characters long
                        // are unchanged.
                        if (!triggerParams[0].Compare("*", false))
                            triggerParams[0] = triggerParams[0].PadLeft(3, '0');
                        tmpitem.TriggerParams = triggerParams;
                        if (Parser.Parse(tmpitem, data, currline, false))
                        {
                            Scripting.OnRaw.Add(tmpitem);
                        }
                    }
                    break;
                case "dialog":
                    {
                        // Dialog bodies are not parsed here; the trimmed lines, including any
                        // final empty one, are stored for later use.
                        var lines = new List<string>();
                        var splitter = data.Split('\n');
                        for (int i = 0; i < splitter.Length; i++)
                        {
                            lines.Add(splitter[i].Trim());
                        }

                        var item = new Scripting.DialogItem();
                        item.Filename = file;
                        item.Lines = lines;
                        item.Local = local;
                        item.Name = trigger;
                        Scripting.Dialogs.Add(item);
                    }
                    break;
                case "menu":
                    {
                        var lines = new List<string>();
                        // The trailing newline is removed first so that no empty last row is made.
                        // If the first line is not "{", the block is dropped; for "{\nitem:cmd\n}"
                        // the rows become "r0={", "r1=item:cmd" and "r2=}".
                        var split = data.TrimEnd('\n').Split('\n');
                        if (split.Length < 1 || !split[0].Trim(' ').Compare("{", false))
                            return;
                        for (int i = 0; i < split.Length; i++)
                        {
                            lines.Add("r" + i + "=" + split[i]);
                        }

                        // Each listed name is matched in lower case, and the listed short and long
                        // names are mapped to Status, Channel, Nicklist, Query and Menubar. Other
                        // names are passed through unchanged, and the same rows are read once for
                        // each name.
                        var menus = trigger.Split(',');
                        for (int j = 0; j < menus.Length; j++)
                        {
                            switch (menus[j].ToLower())
                            {
                                case "spopup":
                                case "server":
                                    menus[j] = "Status";
                                    break;
                                case "cpopup":
                                    menus[j] = "Channel";
                                    break;
                                case "lpopup":
                                case "userlist":
                                    menus[j] = "Nicklist";
                                    break;
                                case "qpopup":
                                case "private":
                                    menus[j] = "Query";
                                    break;
                                case "mpopup":
                                    menus[j] = "Menubar";
                                    break;
                            }

                            bool notfound;
                            Menus.ReadMenuSection(string.Empty, string.Empty, string.Empty, Menus.MenuItems, lines, menus[j], file, currline, group, string.Empty, out notfound);
                        }
                    }
                    break;
                // Covers "on" blocks and any other type; the item's Before flag, set during
                // ParseTrigger, decides which event list receives it.
                default:
                    if (Parser.ParseTrigger(tmpitem, data, currline))
                    {
                        if (tmpitem.Before)
                        {
                            Scripting.OnBeforeEvents.Add(tmpitem);
                        }
                        else
                        {
                            Scripting.OnEvents.Add(tmpitem);
                        }
                    }
                    break;
            }
        }

        #endregion
    }
}
