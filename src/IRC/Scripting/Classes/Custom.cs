/*
 * Provides script identifiers and two commands for an IRC client's scripting engine. Each
 * identifier method takes the already-split arguments, plus in most cases a property suffix such
 * as ".name", and returns plain text. Many share the same conventions: positions are 1-based,
 * position 0 returns a count, booleans come back as "$true" or "$false", and a miss yields an
 * empty string. InlineImage and EchoMonitor are commands that return nothing and report bad input
 * through Scripting.ShowScriptError. The menu builders (InviteMenu, SlapsMenu, DiskMenu,
 * EcnodingMenu) return "label:command" lines. The only internal helpers are GetEncoder, used by
 * Screenshot, and ReplacePrefix, used by PrefixUser and PrefixEmote.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Docking;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.Properties;
using ZensaLix.Utils;
using StatusBar = ZensaLix.GUI.Controls.Statusbar;
using Urls = ZensaLix.Utils.Urls;

namespace ZensaLix.IRC.Scripting.Classes
{
    /// <summary>
    /// Has no fields of its own. Each method reads or changes live client state through other
    /// static classes such as Options, WindowControl and DockManager, so results reflect the moment
    /// of the call.
    /// </summary>
    static class Custom
    {
        /// <summary>
        /// Runs an external program and returns everything it wrote to standard output. With three
        /// or more parameters, the second is a flag string ("n" = minimized, "h" = hidden) and the
        /// third is the argument line. With exactly two, the second is the argument line. For
        /// example, ["tool.exe", "hn", "-v"] starts tool.exe with arguments "-v".
        /// </summary>
        internal static string Exec(List<string> parameters, Script script)
        {
            string fileName = parameters[0], param = string.Empty;
            bool hide = false, minimize = false;
            // The flag string is only looked for when a third parameter exists, so a two-parameter
            // call can never be read as flags.
            if (parameters.Count > 2)
            {
                minimize = parameters[1].IndexOf("n", StringComparison.OrdinalIgnoreCase) > -1;
                hide = parameters[1].IndexOf("h", StringComparison.OrdinalIgnoreCase) > -1;
                param = parameters[2];
            }
            else if (parameters.Count > 1) param = parameters[1];

            // Start the process.
            var process = new Process();
            process.StartInfo.FileName = fileName;
            process.StartInfo.Arguments = param;
            // Redirecting the output streams requires UseShellExecute to be false, so the program
            // is started directly rather than through the shell.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            if (hide)
            {
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }
            // Minimized is applied after the hidden settings, so a flag string containing both "h"
            // and "n" ends with the Minimized window style while CreateNoWindow stays true.
            if (minimize) process.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
            // Relative file names in the argument line therefore resolve against the configuration
            // folder, not the client's current directory.
            process.StartInfo.WorkingDirectory = Program.ConfDir;
            try
            {
                process.Start();
                // Standard error is drained asynchronously so that a program filling its error
                // pipe cannot stall while this thread waits on standard output. No handler is
                // attached in this method, so those lines are discarded.
                process.BeginErrorReadLine();
            }
            catch
            {
                // Any start failure, such as a missing file, returns the same empty string as a
                // program that printed nothing.
                return string.Empty;
            }

            // ReadToEnd blocks the calling thread until the program closes its output stream.
            return process.StandardOutput.ReadToEnd();
        }

        /// <summary>
        /// Looks up a loaded plugin by 1-based position in PluginControl.LoadedPluginsv2 and
        /// returns one of its details. A non-numeric first parameter gives an empty string.
        /// </summary>
        internal static string Plugins(List<string> parameters, string property)
        {
            if (Num.IsNumeric(parameters[0]))
            {
                int plugin = Num.ToInt(parameters[0], 0);
                // Zero or a negative position returns the plugin count instead of a plugin.
                if (plugin < 1) return PluginControl.LoadedPluginsv2.Count.ToString();
                plugin--;
                if (PluginControl.LoadedPluginsv2.Count > 0 && plugin < PluginControl.LoadedPluginsv2.Count)
                {
                    // The property is lower-cased, so ".NAME" and ".name" behave the same.
                    switch (property.ToLower())
                    {
                        case ".name":
                            return PluginControl.LoadedPluginsv2[plugin].Instance.PluginName;
                        case ".desc":
                            return PluginControl.LoadedPluginsv2[plugin].Instance.PluginDescription;
                        case ".author":
                            return PluginControl.LoadedPluginsv2[plugin].Instance.PluginAuthor;
                        case ".version":
                            return PluginControl.LoadedPluginsv2[plugin].Instance.PluginVersion;
                        case ".email":
                            return PluginControl.LoadedPluginsv2[plugin].Instance.PluginEmail;
                        case ".fname":
                            return PluginControl.LoadedPluginsv2[plugin].AssemblyPath;
                        default:
                            // An empty property falls back to the plugin name. Any other unknown
                            // property breaks out and reaches the empty return.
                            if (string.IsNullOrEmpty(property))
                                return PluginControl.LoadedPluginsv2[plugin].Instance.PluginName;
                            break;
                    }
                }
                return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Reports IRCv3 capabilities from the script's server, addressed either by 1-based
        /// position or by capability name. Unlike most methods here, the property is matched
        /// case-sensitively.
        /// </summary>
        internal static string Ircv3Caps(List<string> parameters, Script script, string property)
        {
            // Without a server, only ".enabled" gets an answer ("$false"). Every other property
            // gives an empty string.
            if (script.Server == null)
            {
                if (!Strings.Compare(property, ".enabled", true)) return string.Empty;
                return "$false";
            }

            if (Num.IsNumeric(parameters[0]))
            {
                int pos = Num.ToInt(parameters[0], 0);
                // Position zero or below returns the number of capabilities the server offered.
                if (pos < 1) return script.Server.CapsAvailable.Count.ToString();
                int s = 0;
                // Positions count dictionary keys in enumeration order. For example, "2" selects
                // the second key the loop visits.
                foreach (var key in script.Server.CapsAvailable.Keys)
                {
                    s++;
                    if (s != pos) continue;
                    switch (property)
                    {
                        case ".name":
                            return key;
                        case ".value":
                            return script.Server.CapsAvailable[key].CapValue;
                        case ".enabled":
                            return script.Server.CapsAvailable[key].Enabled ? "$true" : "$false";
                        default:
                            // With an unknown non-empty property the loop continues. Since s then
                            // passes pos, no later key can match and the result is empty.
                            if (!string.IsNullOrEmpty(property)) continue;
                            return key;
                    }
                }
                return string.Empty;
            }
            // Name lookup uses the dictionary's own key comparison, so its case rules come from
            // how CapsAvailable was created.
            if (script.Server.CapsAvailable.ContainsKey(parameters[0]))
            {
                switch (property)
                {
                    case ".name":
                        // ".name" returns the stored capability name rather than echoing the
                        // parameter back.
                        return script.Server.CapsAvailable[parameters[0]].Name;
                    case ".value":
                        return script.Server.CapsAvailable[parameters[0]].CapValue;
                    case ".enabled":
                        return script.Server.CapsAvailable[parameters[0]].Enabled ? "$true" : "$false";
                    default:
                        if (string.IsNullOrEmpty(property))
                            return script.Server.CapsAvailable[parameters[0]].Name;
                        break;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns spelling suggestions for the word in parameters[0]. The optional second
        /// parameter is a 1-based index that defaults to 1; an index of 0 returns the suggestion
        /// count. When spell checking is not installed the list stays empty, so the count is "0"
        /// and any index is empty. For example, with three suggestions, "2" returns suggestions[1].
        /// </summary>
        internal static string Spellcheck(List<string> parameters, Script script)
        {
            int pos = (parameters.Count > 1) ? Num.ToInt(parameters[1], 1) : 1;
            var suggestions = new List<string>();
            if (Options.Options.SpellCheckInstalled) suggestions = SpellCheck.GetSuggestions(parameters[0]);
            // Converts to 0-based, so the requested 0 becomes -1 and selects the count branch.
            pos--;
            if (pos < 0) return suggestions.Count.ToString();
            if (suggestions.Count > 0 && pos < suggestions.Count)
                return suggestions[pos];
            return string.Empty;
        }

        /// <summary>
        /// Reads a nicklist icon entry, selected either by 1-based position or by a nick matched
        /// against each entry's nick patterns, and returns one of its settings.
        /// </summary>
        internal static string Inick(List<string> parameters, string property, Script script)
        {
            NickItem nickItem = null;
            if (Num.IsNumeric(parameters[0]))
            {
                var pos = Num.ToInt(parameters[0], 0);
                // Position 0 returns the number of icon entries.
                if (pos == 0) return NicklistIcons.NickIconItems.Count.ToString();
                pos--;
                if (NicklistIcons.NickIconItems.Count > 0 && pos < NicklistIcons.NickIconItems.Count)
                    nickItem = NicklistIcons.NickIconItems[pos];
                // With a numeric selector and no property, the entry's OrgNick is returned, or an
                // empty string if no entry was found.
                if (string.IsNullOrEmpty(property))
                    return nickItem == null ? string.Empty : nickItem.OrgNick;
            }
            else
            {
                // Name lookup only runs while nicklist icons are shown. Otherwise nickItem stays
                // null and every property below returns its empty, "0" or "$false" default.
                if (NicklistIcons.ShowNicklistIcons)
                {
                    string pattern = Strings.FormatPattern(parameters[0]);
                    int found = 0, temp = -1;
                    foreach (var item in NicklistIcons.NickIconItems)
                    {
                        // temp tracks the 0-based index of the entry being examined, and found
                        // copies it when a nick matches.
                        temp++;
                        if (item.Nicks.Count <= 0) continue;
                        for (int i = 0; i < item.Nicks.Count; i++)
                        {
                            var nickChk = item.Nicks[i];
                            // A stored "$me" is replaced by the user's current nick on this
                            // server, so such entries match the user's own nick.
                            if (script.Server != null) nickChk = nickChk.Replace("$me", script.Server.Nick);
                            if (!Strings.Compare(nickChk, pattern, true)) continue;
                            found = temp;
                            nickItem = item;
                            // break leaves only the inner loop. The outer loop keeps going, so a
                            // later entry that also matches replaces found and nickItem.
                            break;
                        }
                    }

                    // With no property, the name form answers with the 1-based position of the
                    // matched entry, or "0" when none matched.
                    if (string.IsNullOrEmpty(property))
                        return nickItem != null ? (found + 1).ToString() : "0";
                }
            }

            // Every boolean property reads "$false" when no entry was found, so the caller cannot
            // tell a missing entry from an unset flag.
            switch (property.ToLower())
            {
                case ".icon":
                    return nickItem == null ? string.Empty : nickItem.Icon;
                case ".modes":
                    return nickItem == null ? string.Empty : nickItem.ChannelModes;
                case ".levels":
                    return nickItem == null ? string.Empty : nickItem.Levels;
                case ".anymode":
                    return nickItem == null || !nickItem.AnyMode ? "$false" : "$true";
                case ".nomode":
                    return nickItem == null || !nickItem.NoMode ? "$false" : "$true";
                case ".ignore":
                    return nickItem == null || !nickItem.Ignore ? "$false" : "$true";
                case ".op":
                    return nickItem == null || !nickItem.Aop ? "$false" : "$true";
                case ".voice":
                    return nickItem == null || !nickItem.Vop ? "$false" : "$true";
                case ".protect":
                    return nickItem == null || !nickItem.Protect ? "$false" : "$true";
                case ".away":
                    return nickItem == null || !nickItem.Away ? "$false" : "$true";
                case ".notify":
                    return nickItem == null || !nickItem.Notify ? "$false" : "$true";
                case ".abook":
                    return nickItem == null || !nickItem.AddressBook ? "$false" : "$true";
                case ".idle":
                    // Idle time reads "0" when no entry was found.
                    return nickItem == null ? "0" : nickItem.IdleTime.ToString();
                case ".network":
                    // Network names are joined with commas.
                    return nickItem == null ? string.Empty : string.Join(",", nickItem.Networks.ToArray());
                case ".channel":
                    return nickItem == null ? string.Empty : string.Join(",", nickItem.Networks.ToArray());
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Reads an entry of the script's custom alias list. Position 0 returns the count, positive
        /// positions are 1-based, and negative positions count back from the end.
        /// </summary>
        internal static string Calias(List<string> parameters, string property, Script script)
        {
            int pos = Num.ToInt(parameters[0], 0);
            if (pos == 0) return script.Calias.Count.ToString();
            // Example with Count = 5: "2" becomes index 1, "-1" becomes 4 (the last entry), "-5"
            // becomes 0, and "-6" becomes -1, which the next check rejects.
            if (pos > -1)
                pos--;
            else
                pos = script.Calias.Count + pos;

            // Any out-of-range index, or an empty list, returns an empty string before the switch
            // runs.
            if (pos <= -1 || pos >= script.Calias.Count || script.Calias.Count <= 0) return string.Empty;
            switch (property.ToLower())
            {
                case ".alias":
                    // Leading slashes are trimmed, so an alias stored as "/foo" reads as "foo".
                    return script.Calias[pos].Alias.TrimStart('/');
                case ".fname":
                    return script.Calias[pos].Filename;
                case ".line":
                    var calias = script.Calias[pos];
                    return calias.Line.ToString();
                case ".isid":
                    return script.Calias[pos].IsId ? "$true" : "$false";
                case ".fromeditbox":
                    return script.Calias[pos].FromEditbox ? "$true" : "$false";
                default:
                    if (string.IsNullOrEmpty(property))
                        return script.Calias[pos].Alias.TrimStart('/');
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Looks up an emoticon in Options.Emoticons.Files, either by 1-based position or by its
        /// image key.
        /// </summary>
        internal static string Emoticons(List<string> parameters, string property)
        {
            // Starts from a blank ImageItem so a miss still reaches the switch and yields empty
            // strings rather than a null dereference.
            var item = new ImageItem();
            int found = -1;
            bool isNumeric = Num.IsNumeric(parameters[0]);
            if (isNumeric)
            {
                var pos = Num.ToInt(parameters[0], 0);
                // Position 0 returns the number of emoticon files.
                if (pos == 0) return Options.Emoticons.Files.Count.ToString();
                pos--;
                if (Options.Emoticons.Files.Count > 0 && pos < Options.Emoticons.Files.Count)
                    item = Options.Emoticons.Files[pos];
            }
            else
            {
                for (int i = 0; i < Options.Emoticons.Files.Count; i++)
                {
                    // Whether key matching ignores case follows the Emoticons.IgnoreCase option.
                    if (!Strings.Compare(Options.Emoticons.Files[i].ImageKey, parameters[0], Options.Emoticons.IgnoreCase)) continue;
                    found = i;
                    item = Options.Emoticons.Files[i];
                    break;
                }
            }
            switch (property.ToLower())
            {
                case ".file":
                    return string.IsNullOrEmpty(item.Filename) ? string.Empty : item.Filename;
                case ".key":
                    return string.IsNullOrEmpty(item.ImageKey) ? string.Empty : item.ImageKey;
                default:
                    // With no property, the numeric form returns the key and the name form returns
                    // the 1-based position, or an empty string when nothing matched.
                    if (!string.IsNullOrEmpty(property)) break;
                    if (isNumeric)
                        return string.IsNullOrEmpty(item.ImageKey) ? string.Empty : item.ImageKey;
                    return found > -1 ? (found + 1).ToString() : string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Handles the inline-image command. The first element of param is dropped. The rest is
        /// rejoined and split again with quotes respected, so a quoted window name or path stays
        /// one token. The command can toggle the feature, edit include and exclude lists, clear
        /// previews or cache entries, or download an image into a window.
        /// </summary>
        internal static void InlineImage(string[] param, string window, Server server, Script script, int line)
        {
            var paramList = Strings.SplitQuotes(string.Join(" ", param, 1, param.Length - 1), false);
            const string paramError = "/inlineimage: ";
            int iParam = 0, imgPosOffset = -1;
            bool all = false, server2 = false, url2 = false, preview2 = false;
            bool clear = false, exclude = false, include = false;

            // "on" and "off" only persist the setting and set the runtime flag, then return.
            if (iParam < paramList.Count && Strings.Compare(paramList[iParam], "on", true))
            {
                Files.SaveConfig("InlineImages", "UseInlineImages", "True");
                InlineImages.UseInlineImages = true;
                return;
            }

            if (iParam < paramList.Count && Strings.Compare(paramList[iParam], "off", true))
            {
                Files.SaveConfig("InlineImages", "UseInlineImages", "False");
                InlineImages.UseInlineImages = false;
                return;
            }

            // Parse optional switches
            if (iParam < paramList.Count && paramList[iParam].Length > 1 && paramList[iParam][0] == '-' &&
                Char.IsLetter(paramList[iParam][1]))
            {
                // Switch letters: x = exclude, n = include, d = remove from both lists, c = clear
                // previews, r = remove a URL, a = selected window, s = server window, and i
                // followed by digits = line position. The loop also visits the leading '-' and the
                // digits after 'i', and these match no case.
                for (int i = 0; i < paramList[iParam].Length; i++)
                {
                    switch (paramList[iParam][i])
                    {
                        case 'x':
                            exclude = true;
                            break;
                        case 'n':
                            include = true;
                            break;
                        case 'd':
                            clear = true;
                            break;
                        case 'c':
                            preview2 = true;
                            break;
                        case 'r':
                            url2 = true;
                            break;
                        case 'a':
                            all = true;
                            break;
                        case 's':
                            server2 = true;
                            break;
                        case 'i':
                            {
                                // Reads the digits that follow 'i' as a 1-based line number. For
                                // example, "-ai12" gives 12, and a bare "-i" gives -1.
                                int j;
                                for (j = i + 1; j < paramList[iParam].Length && char.IsDigit(paramList[iParam][j]); j++) { }
                                imgPosOffset = Num.ToInt(paramList[iParam].Substring(i + 1, j - (i + 1)), -1);
                            }
                            break;
                    }
                }
                // The switch token is consumed, so the next token is either a window name or the
                // start of the URL.
                iParam++;
            }

            // -r needs something to remove, so it fails when no token is left after the switches.
            if (url2 && iParam >= paramList.Count)
            {
                Scripting.ShowScriptError(script, paramError + Language.InsufficientParameters, line);
                return;
            }

            // Clear cached images
            if (preview2 && !all && !server2 && iParam + 1 > paramList.Count)
            {
                // -c on its own, without -a or -s and with no window named, clears previews in
                // every open window.
                foreach (var w in WindowControl.Windows)
                    w.TextView?.RemoveAllPreviews();
                return;
            }

            // Remove cached id
            if (url2 && !all && !server2 && iParam + 1 >= paramList.Count)
            {
                // -r followed by a single token treats that token as a URL and removes it from
                // every window. The cached file, named by the MD5 of the URL, is deleted from the
                // cache folder, and delete errors are ignored.
                foreach (var w in WindowControl.Windows)
                    w.TextView?.RemoveUrl(paramList[iParam]);
                var strMd5 = Strings.Md5(paramList[iParam]);
                var cacheFile = Files.Combine(InlineImages.RealCacheFolder, strMd5);
                if (File.Exists(cacheFile))
                {
                    try
                    {
                        File.Delete(cacheFile);
                    }
                    catch
                    {
                    }
                }
                return;
            }

            FormWindow windowObj = null;
            // The target window is chosen here: -a uses the selected window, -s uses the current
            // server's window, and otherwise the next token names the window.
            if (all)
            {
                windowObj = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            }
            else if (server2)
            {
                // With -s and no server, windowObj stays null, and each later branch reports an
                // invalid window.
                if (server != null)
                    windowObj = WindowControl.GetFormWindow(server.Name);
            }
            else
            {
                if (iParam >= paramList.Count)
                {
                    Scripting.ShowScriptError(script, paramError + Language.InsufficientParameters, line);
                    return;
                }
                // The window name is resolved against the current server and consumed, so the rest
                // of the tokens form the URL.
                windowObj = WindowControl.FindWindow(paramList[iParam], server);
                iParam++;
            }

            // -c with a window clears only that window's previews. It is checked before -d, -x and
            // -n, so it wins when they are combined.
            if (preview2)
            {
                if (windowObj == null || windowObj.TextView == null)
                {
                    Scripting.ShowScriptError(script, paramError + Language.InvalidWindow, line);
                    return;
                }
                windowObj.TextView.RemoveAllPreviews();
                return;
            }

            // -d removes the window's key from both lists.
            if (clear)
            {
                if (windowObj == null || windowObj.TextView == null)
                {
                    Scripting.ShowScriptError(script, paramError + Language.InvalidWindow, line);
                    return;
                }
                // Channel windows on a server are keyed by network name, so the setting covers
                // every channel on that network. Other windows are keyed by their own name.
                string key = windowObj.WindowType == Enums.WindowType.Channel && windowObj.Server != null
                    ? windowObj.Server.Network
                    : windowObj.WindowName;
                if (InlineImages.ExcludeList.Contains(key))
                    InlineImages.ExcludeList.Remove(key);
                if (InlineImages.IncludeList.Contains(key))
                    InlineImages.IncludeList.Remove(key);
                // Both lists are saved on every change, joined with '¦'.
                Files.SaveConfig("InlineImages", "InlineImagesExclude", string.Join("¦", InlineImages.ExcludeList));
                Files.SaveConfig("InlineImages", "InlineImagesInclude", string.Join("¦", InlineImages.IncludeList));
                return;
            }

            // -x also drops the key from the include list, so a key never sits in both lists at
            // once.
            if (exclude)
            {
                if (windowObj == null || windowObj.TextView == null)
                {
                    Scripting.ShowScriptError(script, paramError + Language.InvalidWindow, line);
                    return;
                }
                string key = windowObj.WindowType == Enums.WindowType.Channel && windowObj.Server != null
                    ? windowObj.Server.Network
                    : windowObj.WindowName;
                if (InlineImages.IncludeList.Contains(key))
                    InlineImages.IncludeList.Remove(key);
                if (!InlineImages.ExcludeList.Contains(key))
                    InlineImages.ExcludeList.Add(key);
                Files.SaveConfig("InlineImages", "InlineImagesExclude", string.Join("¦", InlineImages.ExcludeList));
                Files.SaveConfig("InlineImages", "InlineImagesInclude", string.Join("¦", InlineImages.IncludeList));
                return;
            }

            // -n mirrors -x: the key leaves the exclude list and joins the include list if not
            // already there.
            if (include)
            {
                if (windowObj == null || windowObj.TextView == null)
                {
                    Scripting.ShowScriptError(script, paramError + Language.InvalidWindow, line);
                    return;
                }
                string key = windowObj.WindowType == Enums.WindowType.Channel && windowObj.Server != null
                    ? windowObj.Server.Network
                    : windowObj.WindowName;
                if (InlineImages.ExcludeList.Contains(key))
                    InlineImages.ExcludeList.Remove(key);
                if (!InlineImages.IncludeList.Contains(key))
                    InlineImages.IncludeList.Add(key);
                Files.SaveConfig("InlineImages", "InlineImagesExclude", string.Join("¦", InlineImages.ExcludeList));
                Files.SaveConfig("InlineImages", "InlineImagesInclude", string.Join("¦", InlineImages.IncludeList));
                return;
            }

            // All remaining tokens are rejoined with single spaces to form the URL or file path.
            string url = string.Join(" ", paramList.ToArray(), iParam, paramList.Count - iParam);
            if (string.IsNullOrEmpty(url))
            {
                Scripting.ShowScriptError(script, paramError + Language.InsufficientParameters, line);
                return;
            }

            if (windowObj == null || windowObj.TextView == null)
            {
                Scripting.ShowScriptError(script, paramError + Language.InvalidWindow, line);
                return;
            }

            // Remove preview dont download, simply remove image from Preview folder
            if (url2)
            {
                windowObj.TextView.RemoveUrl(url);
                var strMd5 = Strings.Md5(url);
                var cacheFile = Files.Combine(Files.Combine(InlineImages.RealCacheFolder, "Preview"), strMd5);
                if (File.Exists(cacheFile))
                {
                    try
                    {
                        File.Delete(cacheFile);
                    }
                    catch
                    {
                    }
                }
                return;
            }

            // Returns silently when inline images are not enabled for this window.
            if (!InlineImages.InlineImagesInWindow(windowObj)) return;
            bool useCache = false;
            // Anything not starting with "http" or "www" is treated as a local file, resolved
            // through Files.FindPath and passed with useCache set to true.
            if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase) &&
                !url.StartsWith("www", StringComparison.OrdinalIgnoreCase))
            {
                useCache = true;
                url = Files.FindPath(url);
            }
            // Converts the 1-based -i value to 0-based. An unset value (-1) becomes -2 and "-i0"
            // becomes -1, and both negatives place the image after the last line
            // (FormattedLines.Count). For example, "-i3" places it at index 2.
            imgPosOffset--;
            windowObj.TextView.ForcePaintTimerTick();
            InlineImages.DownloadImage(url, windowObj, imgPosOffset < 0 ? windowObj.TextView.FormattedLines.Count : imgPosOffset, useCache);
        }

        /// <summary>
        /// Writes a line of text to the server monitor, or with -h to the channel monitor. param[0]
        /// is the command name, used only in error text. The expected layout is: name, optional
        /// colour number, optional switches, an optional colour name for -c, an optional prefix for
        /// -v, then the message. A lone command name returns without any error.
        /// </summary>
        internal static void EchoMonitor(string window, string[] param, bool quiet, Script script, int line)
        {
            if (param.Length == 1) return;
            string alias = param[0];
            int iParam = 1;
            // 16 is the default colour index, used when no colour is given.
            short fore = 16;
            bool strip = false, timestamp = false, colorize = false, canoncolor = false, text = false;
            short send = -1; long unixdate = -1;
            bool chan = true;

            // search for my optional fore color param
            if (iParam < param.Length)
            {
                int i;
                // A leading token made only of digits is a colour number. It is consumed whatever
                // its length, but only read when it has fewer than three digits. For example, "4"
                // sets colour 4, while "123" is skipped and leaves 16.
                for (i = 0; i < param[iParam].Length && Char.IsDigit(param[iParam][i]); i++) { }
                if (i >= param[iParam].Length)
                {
                    if (i < 3) fore = (short)Num.ToInt(param[iParam], 24);
                    iParam++;
                }
            }

            // Parse optional switches
            if (iParam < param.Length && param[iParam].Length > 1 && param[iParam][0] == '-' &&
                Char.IsLetter(param[iParam][1]))
            {
                // Switch letters: h = channel monitor, c = colour by name, r = strip codes, t =
                // timestamp, u = marker layout, v = prefix, and w followed by digits = emoticon
                // mode. 's' is accepted but has no effect.
                for (int i = 0; i < param[iParam].Length; i++)
                {
                    switch (param[iParam][i])
                    {
                        case 's':
                            break;
                        case 'h':
                            chan = false;
                            break;
                        case 'c':
                            colorize = true;
                            break;
                        case 'r':
                            // -r only strips when the global StripControlCodes option is on.
                            strip = Messages.StripControlCodes;
                            break;
                        case 't':
                            {
                                // -t may carry digits giving a Unix time to stamp instead of the
                                // current time. A bare "-t" leaves unixdate at -1, which means
                                // now.
                                timestamp = true;
                                int j;
                                for (j = i + 1; j < param[iParam].Length && char.IsDigit(param[iParam][j]); j++) { }
                                unixdate = Num.ToLong(param[iParam].Substring(i + 1, j - (i + 1)), -1);
                            }
                            break;
                        case 'u':
                            canoncolor = true;
                            break;
                        case 'v':
                            text = true;
                            break;
                        case 'w':
                            {
                                int j;
                                for (j = i + 1; j < param[iParam].Length && char.IsDigit(param[iParam][j]); j++) { }
                                // The digits after 'w' choose where emoticons are replaced: 0 =
                                // the text after the first word, 1 = the first word, 2 = both.
                                // Without -w, send stays -1 and nothing is replaced.
                                send = Num.ToShort(param[iParam].Substring(i + 1, j - (i + 1)), 0);
                            }
                            break;
                    }
                }
                iParam++;
            }

            // Get optional color palette if -c
            if (colorize && iParam < param.Length)
            {
                // With -c, the remaining tokens are re-split with quotes respected so a quoted
                // colour name stays one token. Its quotes are removed and it is turned into a
                // colour index. The rest is split again on plain spaces and iParam restarts at 0.
                param = Strings.SplitQuotes(string.Join(" ", param, iParam, param.Length - iParam), true).ToArray();
                fore = (short)ColorOptions.GetColorFromName(param[0].Replace("\"", string.Empty), false);
                param = string.Join(" ", param, 1, param.Length - 1).Split(' ');
                iParam = 0;
            }

            // Grab optional prefix
            var prefix = string.Empty;
            // With -v, the next token becomes a prefix followed by a space.
            if (text && iParam < param.Length)
            {
                prefix = param[iParam] + " ";
                iParam++;
            }

            // Grab message
            string echotext = string.Join(" ", param, iParam, param.Length - iParam);

            // Nothing left after the switches and options is an error, reported with the command
            // name.
            if (string.IsNullOrEmpty(echotext))
            {
                Scripting.ShowScriptError(script, alias + ": " + Language.InsufficientParameters, line);
                return;
            }

            // find and style urls
            if (Links.CaptureLinks)
            {
                var urlList = new List<Urls.UrlItem>();
                echotext = Urls.ParseUrl(echotext, Links.StyleLinks, Links.UseLinksColor, urlList);
                if (Links.StyleChannelLinks) echotext = Urls.ParseChannelLink(echotext, Links.UseChannelLinksColor);
            }

            // The first word is treated as the nick and the rest as the message. The emoticon
            // modes and the marker layout below both depend on this split.
            string[] splitted = echotext.Split(' ');

            string emotenick = splitted.Length > 0 ? splitted[0] : string.Empty;
            string emotetext = splitted.Length > 0 ? string.Join(" ", splitted, 1, splitted.Length - 1) : string.Empty;

            // Replace embedded emoticons
            if (Options.Emoticons.UseEmoticons)
            {
                // Emoticons are only replaced when the feature is enabled, even if -w was given.
                if (send == 0) { emotetext = Options.Emoticons.Replace(emotetext); }
                else if (send == 1) { emotenick = Options.Emoticons.Replace(emotenick); }
                else if (send == 2)
                {
                    emotetext = Options.Emoticons.Replace(emotetext);
                    emotenick = Options.Emoticons.Replace(emotenick);
                }
            }

            // The nick and the text are rejoined, and no trailing space is added when the text is
            // empty.
            echotext = emotenick;
            if (!string.IsNullOrEmpty(emotetext)) echotext += " " + emotetext;
            if (strip) echotext = Strings.StripAll(echotext);
            // Without -u, the private-use character U+E210 is placed before the first word and
            // again at the first space, or at the end for a single word. For example, "nick hello"
            // becomes M+"nick"+M+" hello". With -u, both markers go at the very start and no word
            // is enclosed.
            if (!canoncolor)
            {
                echotext = '\uE210'.ToString() + echotext;
                int pos = echotext.IndexOf(' ');
                if (pos > -1)
                    echotext = echotext.Insert(pos, '\uE210'.ToString());
                else
                    echotext = echotext + '\uE210';
            }
            else
            {
                echotext = '\uE210'.ToString() + '\uE210' + echotext;
            }
            // The -v prefix takes precedence. The timestamp is only added when no prefix was
            // requested.
            if (text)
                echotext = prefix + echotext;
            else if (timestamp)
            {
                var now = DateTime.Now;
                if (unixdate > 0)
                    now = Date.UnixTimeToDate(unixdate).ToLocalTime();
                // The default server-monitor output uses the ServerTimestamp format, and -h uses
                // ChannelTimestamp.
                echotext = Date.FormatTime(chan ? DockManager.ServerTimestamp : DockManager.ChannelTimestamp,
                    Messages.TimeFormat, now) + echotext;
            }
            // Stripping again here also covers the prefix or timestamp added after the first
            // strip.
            var textOut = strip ? Strings.StripAll(echotext) : echotext;
            if (!chan)
            {
                // fore is passed as the line colour, and the method returns so only one monitor
                // receives the line.
                Options.Options.MainForm.DockManager.ChannelTextView.AddLine(textOut, -1, false, fore);
                return;
            }
            Options.Options.MainForm.DockManager.ServerTextView.AddLine(textOut, -1, false, fore);
        }

        /// <summary>
        /// Reads the input-line history of the window named in parameters[0] on the script's
        /// server. A missing window or input box gives an empty string.
        /// </summary>
        internal static string EditboxHistory(List<string> parameters, Script script, string property)
        {
            FormWindow formWindow = WindowControl.FindWindow(parameters[0], script.Server);
            if (formWindow == null || formWindow.Editbox == null) return string.Empty;
            // ".pos" returns the history pointer plus one, so a pointer of -1 reads as "0".
            if (Strings.Compare(property, ".pos", true)) return (formWindow.HistoryPointer + 1).ToString();
            int pos = (parameters.Count > 1) ? Num.ToInt(parameters[1], 0) : 0;
            // A missing or zero second parameter returns the history length. Otherwise it is a
            // 1-based index into the history.
            if (pos == 0) return formWindow.Editbox.History.Count.ToString();
            pos--;
            if (formWindow.Editbox.History.Count > 0 && pos > -1 && pos < formWindow.Editbox.History.Count)
                return formWindow.Editbox.History[pos];
            return string.Empty;
        }

        /// <summary>
        /// Reports on top-level menubar items, selected by 1-based position or by item name. Items
        /// for which Menubar.IgnoreItem is true are never counted or addressable.
        /// </summary>
        internal static string Menubar(List<string> parameters, string property)
        {
            int total = 0;
            if (Num.IsIntNumeric(parameters[0]))
            {
                int pos = Num.ToInt(parameters[0], 0);
                // Position zero or below returns the number of items that are not ignored.
                if (pos < 1)
                {
                    for (int i = 0; i < Options.Options.MainForm.Menubar.Items.Count; i++)
                    {
                        if (!GUI.Controls.Menubar.IgnoreItem(Options.Options.MainForm.Menubar.Items[i]))
                            total++;
                    }
                    return total.ToString();
                }
                pos--;
                // This early bound check uses the raw item count. Positions past the non-ignored
                // count still end with an empty result after the loop.
                if (pos >= Options.Options.MainForm.Menubar.Items.Count)
                    return string.Empty;
                // total starts at -1 so that the first non-ignored item gets number 0, matching
                // the 0-based pos.
                total = -1;
                for (var i = 0; i < Options.Options.MainForm.Menubar.Items.Count; i++)
                {
                    if (GUI.Controls.Menubar.IgnoreItem(Options.Options.MainForm.Menubar.Items[i])) continue;
                    total++;
                    if (pos != total) continue;
                    switch (property.ToLower())
                    {
                        case ".w":
                            return Options.Options.MainForm.Menubar.Items[i].Bounds.Width.ToString();
                        case ".h":
                            return Options.Options.MainForm.Menubar.Items[i].Bounds.Height.ToString();
                        case ".x":
                            return Options.Options.MainForm.Menubar.Items[i].Bounds.X.ToString();
                        case ".y":
                            return Options.Options.MainForm.Menubar.Items[i].Bounds.Y.ToString();
                        // ".dx" and ".dy" convert the item's location from menubar coordinates to
                        // screen coordinates.
                        case ".dx":
                            return
                                Options.Options.MainForm.Menubar.PointToScreen(
                                    Options.Options.MainForm.Menubar.Items[i].Bounds.Location).X.ToString();
                        case ".dy":
                            return
                                Options.Options.MainForm.Menubar.PointToScreen(
                                    Options.Options.MainForm.Menubar.Items[i].Bounds.Location).Y.ToString();
                        case ".type":
                            return (Options.Options.MainForm.Menubar.Items[i] is ToolStripSeparator) ? "separator" : "menu";
                        case ".name":
                            return Options.Options.MainForm.Menubar.Items[i].Name;
                        case ".text":
                            return Options.Options.MainForm.Menubar.Items[i].Text;
                        case ".icon":
                            return (Options.Options.MainForm.Menubar.Items[i].DisplayStyle ==
                                    ToolStripItemDisplayStyle.Image)
                                ? "$true"
                                : "$false";
                        case ".visible":
                            return (Options.Options.MainForm.Menubar.Items[i].Visible) ? "$true" : "$false";
                        case ".custom":
                            // ".custom" is true when the item's name is a key in Menubar.TopMenus.
                            return (GUI.Controls.Menubar.TopMenus.ContainsKey(Options.Options.MainForm.Menubar.Items[i].Name)
                                ? "$true"
                                : "$false");
                        case ".popup":
                            // ".popup" returns the TopMenus entry's Popup, and an empty string
                            // when the name is not there or its entry is null.
                            return GUI.Controls.Menubar.TopMenus.ContainsKey(Options.Options.MainForm.Menubar.Items[i].Name)
                                ? (GUI.Controls.Menubar.TopMenus[Options.Options.MainForm.Menubar.Items[i].Name] == null
                                       ? string.Empty
                                       : GUI.Controls.Menubar.TopMenus[Options.Options.MainForm.Menubar.Items[i].Name].Popup)
                                : string.Empty;
                        default:
                            if (string.IsNullOrEmpty(property))
                                return Options.Options.MainForm.Menubar.Items[i].Name;
                            break;
                    }
                    return string.Empty;
                }
                return string.Empty;
            }

            // Name lookup still counts non-ignored items, so an empty property returns the match's
            // 1-based position. Here the property is matched case-sensitively.
            for (int j = 0; j < Options.Options.MainForm.Menubar.Items.Count; j++)
            {
                if (GUI.Controls.Menubar.IgnoreItem(Options.Options.MainForm.Menubar.Items[j])) continue;
                total++;
                if (!Strings.Compare(Options.Options.MainForm.Menubar.Items[j].Name, parameters[0], true)) continue;
                switch (property)
                {
                    case ".w":
                        return Options.Options.MainForm.Menubar.Items[j].Bounds.Width.ToString();
                    case ".h":
                        return Options.Options.MainForm.Menubar.Items[j].Bounds.Height.ToString();
                    case ".x":
                        return Options.Options.MainForm.Menubar.Items[j].Bounds.X.ToString();
                    case ".y":
                        return Options.Options.MainForm.Menubar.Items[j].Bounds.Y.ToString();
                    case ".dx":
                        return
                            Options.Options.MainForm.Menubar.PointToScreen(
                                Options.Options.MainForm.Menubar.Items[j].Bounds.Location).X.ToString();
                    case ".dy":
                        return
                            Options.Options.MainForm.Menubar.PointToScreen(
                                Options.Options.MainForm.Menubar.Items[j].Bounds.Location).Y.ToString();
                    case ".name":
                        return Options.Options.MainForm.Menubar.Items[j].Name;
                    case ".type":
                        return (Options.Options.MainForm.Menubar.Items[j] is ToolStripSeparator)
                            ? "separator"
                            : "menu";
                    case ".text":
                        return Options.Options.MainForm.Menubar.Items[j].Text;
                    case ".icon":
                        return (Options.Options.MainForm.Menubar.Items[j].DisplayStyle == ToolStripItemDisplayStyle.Image)
                            ? "$true"
                            : "$false";
                    case ".visible":
                        return (Options.Options.MainForm.Menubar.Items[j].Visible) ? "$true" : "$false";
                    case ".custom":
                        return (GUI.Controls.Menubar.TopMenus.ContainsKey(Options.Options.MainForm.Menubar.Items[j].Name)
                            ? "$true"
                            : "$false");
                    case ".popup":
                        return GUI.Controls.Menubar.TopMenus.ContainsKey(Options.Options.MainForm.Menubar.Items[j].Name)
                            ? (GUI.Controls.Menubar.TopMenus[Options.Options.MainForm.Menubar.Items[j].Name] == null
                                   ? string.Empty
                                   : GUI.Controls.Menubar.TopMenus[Options.Options.MainForm.Menubar.Items[j].Name].Popup)
                            : string.Empty;
                    default:
                        if (string.IsNullOrEmpty(property))
                            return total.ToString();
                        break;
                }
                return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the output setting for an event type as text. parameters[0] is the event name,
        /// and the optional [1] and [2] are a target and a user. An unknown event name gives an
        /// empty string.
        /// </summary>
        internal static string EventTarget(List<string> parameters, Script script)
        {
            bool hasuser = false;
            var ev = Enums.EventName.Normal;
            // hasuser marks the events that carry a user (join, part, quit, nick). Only these take
            // part in the recent-speaker check below.
            switch (parameters[0].ToLower())
            {
                case "join":
                    ev = Enums.EventName.Join;
                    hasuser = true;
                    break;
                case "mode":
                    ev = Enums.EventName.Mode;
                    break;
                case "part":
                    ev = Enums.EventName.Part;
                    hasuser = true;
                    break;
                case "topic":
                    ev = Enums.EventName.Topic;
                    break;
                case "quit":
                    ev = Enums.EventName.Quit;
                    hasuser = true;
                    break;
                case "ctcp":
                    ev = Enums.EventName.Ctcp;
                    break;
                case "kick":
                    ev = Enums.EventName.Kick;
                    break;
                case "nick":
                    ev = Enums.EventName.Nick;
                    hasuser = true;
                    break;
                case "names":
                    ev = Enums.EventName.Names;
                    break;
                case "away":
                    ev = Enums.EventName.Away;
                    break;
                case "invite":
                    ev = Enums.EventName.Invite;
                    break;
                case "whois":
                    ev = Enums.EventName.Whois;
                    break;
                case "error":
                    ev = Enums.EventName.Error;
                    break;
                case "wallops":
                    ev = Enums.EventName.Wallops;
                    break;
                case "notice":
                    ev = Enums.EventName.Notice;
                    break;
                case "motd":
                    ev = Enums.EventName.Motd;
                    break;
                case "snotice":
                    ev = Enums.EventName.SNotice;
                    break;
                case "pingpong":
                    ev = Enums.EventName.PingPong;
                    break;
                case "private":
                    ev = Enums.EventName.Private;
                    break;
                case "sctcp":
                    ev = Enums.EventName.SCtcp;
                    break;
                case "cnotice":
                    ev = Enums.EventName.CNotice;
                    break;
                case "cctcp":
                    ev = Enums.EventName.CCtcp;
                    break;
            }
            if (ev == Enums.EventName.Normal) return string.Empty;
            // For those events, when the channel uses recent-speaker filtering and the user is not
            // among its RecentUsers, the fixed value "2" is returned before any stored setting is
            // read.
            if ((parameters.Count > 2) &
                hasuser &&
                Messages.UseRecentSpoke(parameters[1]) &&
                script.Server.Channels.ContainsKey(parameters[1]) &&
                !script.Server.Channels[parameters[1]].RecentUsers.ContainsKey(parameters[2]))
            {
                return "2";
            }
            if (parameters.Count > 1)
            {
                // Per-window settings are keyed as "network|target".
                var key = script.Server.Network + "|" + parameters[1];
                if (WindowOptions.SavedWindows.ContainsKey(key) &&
                    WindowOptions.SavedWindows[key].EventList.ContainsKey(ev) &&
                    WindowOptions.SavedWindows[key].EventList[ev] != 0)
                {
                    // A stored 0 means there is no per-window value. Non-zero values are kept one
                    // higher than the result, so a stored 3 returns "2".
                    return (WindowOptions.SavedWindows[key].EventList[ev] - 1).ToString();
                }
            }
            // Falls back to the global setting for the event.
            return Options.Options.EventList[ev].ToString();
        }

        /// <summary>
        /// Reports on status bar items, selected by 1-based position or by name. Unlike Menubar,
        /// every item is counted and none are skipped.
        /// </summary>
        internal static string Statusbar(List<string> parameters, string property)
        {
            if (Num.IsIntNumeric(parameters[0]))
            {
                int pos = Num.ToInt(parameters[0], 0);
                // Position zero or below returns the item count.
                if (pos < 1) return Options.Options.MainForm.Statusbar.Items.Count.ToString();
                pos--;
                if (pos >= Options.Options.MainForm.Statusbar.Items.Count)
                    return string.Empty;
                for (var i = 0; i < Options.Options.MainForm.Statusbar.Items.Count; i++)
                {
                    if (pos != i) continue;
                    switch (property.ToLower())
                    {
                        case ".w":
                            return Options.Options.MainForm.Statusbar.Items[i].Bounds.Width.ToString();
                        case ".h":
                            return Options.Options.MainForm.Statusbar.Items[i].Bounds.Height.ToString();
                        case ".x":
                            return Options.Options.MainForm.Statusbar.Items[i].Bounds.X.ToString();
                        case ".y":
                            return Options.Options.MainForm.Statusbar.Items[i].Bounds.Y.ToString();
                        case ".dx":
                            return
                                Options.Options.MainForm.Statusbar.PointToScreen(
                                    Options.Options.MainForm.Statusbar.Items[i].Bounds.Location).X.ToString();
                        case ".dy":
                            return
                                Options.Options.MainForm.Statusbar.PointToScreen(
                                    Options.Options.MainForm.Statusbar.Items[i].Bounds.Location).Y.ToString();
                        case ".name":
                            return Options.Options.MainForm.Statusbar.Items[i].Name;
                        case ".text":
                            return Options.Options.MainForm.Statusbar.Items[i].Text;
                        case ".icon":
                            // ".icon" is true when the item has an image set.
                            return (Options.Options.MainForm.Statusbar.Items[i].Image == null ? "$false" : "$true");
                        case ".visible":
                            return (Options.Options.MainForm.Statusbar.Items[i].Visible ? "$true" : "$false");
                        case ".custom":
                            // ".custom", ".popup", ".iconfile" and ".alias" read from
                            // Statusbar.CustomItems by item name. The last three return an empty
                            // string for items that are not custom.
                            return (StatusBar.CustomItems.ContainsKey(Options.Options.MainForm.Statusbar.Items[i].Name)
                                ? "$true"
                                : "$false");
                        case ".tooltip":
                            return Options.Options.MainForm.Statusbar.Items[i].ToolTipText;
                        case ".popup":
                            return StatusBar.CustomItems.ContainsKey(Options.Options.MainForm.Statusbar.Items[i].Name)
                                ? StatusBar.CustomItems[Options.Options.MainForm.Statusbar.Items[i].Name].Popup
                                : string.Empty;
                        case ".iconfile":
                            return StatusBar.CustomItems.ContainsKey(Options.Options.MainForm.Statusbar.Items[i].Name)
                                ? StatusBar.CustomItems[Options.Options.MainForm.Statusbar.Items[i].Name].IconFile
                                : string.Empty;
                        case ".alias":
                            return StatusBar.CustomItems.ContainsKey(Options.Options.MainForm.Statusbar.Items[i].Name)
                                ? StatusBar.CustomItems[Options.Options.MainForm.Statusbar.Items[i].Name].Alias
                                : string.Empty;
                        default:
                            if (string.IsNullOrEmpty(property))
                                return Options.Options.MainForm.Statusbar.Items[i].Name;
                            break;
                    }
                    return string.Empty;
                }
                return string.Empty;
            }
            // The name form has no ".icon", ".popup" or ".iconfile" case, so those fall to default
            // and return an empty string. An empty property returns the 1-based position.
            for (int j = 0; j < Options.Options.MainForm.Statusbar.Items.Count; j++)
            {
                if (!Strings.Compare(Options.Options.MainForm.Statusbar.Items[j].Name, parameters[0], true))
                    continue;
                switch (property.ToLower())
                {
                    case ".w":
                        return Options.Options.MainForm.Statusbar.Items[j].Bounds.Width.ToString();
                    case ".h":
                        return Options.Options.MainForm.Statusbar.Items[j].Bounds.Height.ToString();
                    case ".x":
                        return Options.Options.MainForm.Statusbar.Items[j].Bounds.X.ToString();
                    case ".y":
                        return Options.Options.MainForm.Statusbar.Items[j].Bounds.Y.ToString();
                    case ".dx":
                        return
                            Options.Options.MainForm.Statusbar.PointToScreen(
                                Options.Options.MainForm.Statusbar.Items[j].Bounds.Location).X.ToString();
                    case ".dy":
                        return
                            Options.Options.MainForm.Statusbar.PointToScreen(
                                Options.Options.MainForm.Statusbar.Items[j].Bounds.Location).Y.ToString();
                    case ".name":
                        return Options.Options.MainForm.Statusbar.Items[j].Name;
                    case ".text":
                        return Options.Options.MainForm.Statusbar.Items[j].Text;
                    case ".visible":
                        return (Options.Options.MainForm.Statusbar.Items[j].Visible) ? "$true" : "$false";
                    case ".custom":
                        return (StatusBar.CustomItems.ContainsKey(Options.Options.MainForm.Statusbar.Items[j].Name)
                            ? "$true"
                            : "$false");
                    case ".tooltip":
                        return Options.Options.MainForm.Statusbar.Items[j].ToolTipText;
                    case ".alias":
                        return StatusBar.CustomItems.ContainsKey(Options.Options.MainForm.Statusbar.Items[j].Name)
                            ? StatusBar.CustomItems[Options.Options.MainForm.Statusbar.Items[j].Name].Alias
                            : string.Empty;
                    default:
                        if (string.IsNullOrEmpty(property))
                            return (j + 1).ToString();
                        break;
                }
                return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Runs a WMI query and returns one value from the results. Accepted forms are: [namespace]
        /// query position [property index], or [namespace] query property-name. A position of 0
        /// returns the object count, and a property index of 0 returns the property count.
        /// </summary>
        internal static string WmiQuery(List<string> parameters, string property)
        {
            int pos = 1;
            string str, strSection = string.Empty;
            int iParamPos = 0;

            // A first parameter containing a backslash is taken as the namespace path for the
            // scope, and the query follows it.
            if (parameters[0].IndexOf("\\") > -1)
            {
                strSection = parameters[0];
                iParamPos++;
            }

            int prop = -1;
            string strQueryType = parameters[iParamPos];
            iParamPos++;
            // At least one parameter must follow the query.
            if (iParamPos >= parameters.Count)
                return string.Empty;

            if (Num.IsNumeric(parameters[iParamPos]))
            {
                pos = Num.ToInt(parameters[iParamPos], 0);
                iParamPos++;
                if (iParamPos < parameters.Count)
                {
                    str = parameters[iParamPos];
                    if (Num.IsIntNumeric(str))
                        prop = Num.ToInt(str, -1);
                }
                else
                {
                    // A position with nothing after it selects the first property.
                    str = "1";
                    prop = 1;
                }
            }
            else
            {
                // A non-numeric parameter is a property name. pos stays 1, so the first object is
                // read and prop stays -1.
                str = parameters[iParamPos];
            }

            try
            {
                var scope = new ManagementScope(strSection);
                var query = new ObjectQuery(strQueryType);
                ManagementObjectCollection objSearcher;
                using (var searcher = new ManagementObjectSearcher(scope, query)) { objSearcher = searcher.Get(); }

                // Position 0 answers with the object count.
                if (pos == 0) return objSearcher.Count.ToString();

                int count = 0;
                foreach (ManagementObject obj in objSearcher)
                {
                    count++;
                    if (count != pos) continue;
                    // With a numeric property index, the properties are walked in order. Index 0
                    // walks all of them and returns the total. Setting the outer property to "key"
                    // returns the property name instead of its value.
                    if (prop > -1)
                    {
                        count = 0;
                        foreach (PropertyData pc in obj.Properties)
                        {
                            count++;
                            if (prop <= 0 || count != prop) continue;
                            return Strings.Compare(property, "key", true) ? pc.Name : pc.Value.ToString();
                        }
                        return (prop == 0 ? count.ToString() : string.Empty);
                    }
                    // Otherwise the named property of the selected object is read.
                    return obj[str].ToString();
                }
            }
            catch (Exception ex)
            {
                // Failures such as a bad query, an unreachable namespace or an unknown property
                // name are logged. The caller then gets "0" for a count request and an empty
                // string otherwise.
                Tools.SDebug("WmiQuery: " + ex.Message);
            }
            return (pos == 0 ? "0" : string.Empty);
        }

        /// <summary>
        /// Formats a nick with the user-prefix template. parameters are the channel, the nick and
        /// an optional prefix. When the script's server knows the channel and the nick, the live
        /// channel prefix replaces the given one.
        /// </summary>
        internal static string PrefixUser(List<string> parameters, Script script)
        {
            string nick = parameters[1];
            string prefix = parameters.Count > 2 ? parameters[2] : string.Empty;
            if ((script != null) &&
                (script.Server != null) &&
                script.Server.Channels.ContainsKey(parameters[0]) &&
                script.Server.Channels[parameters[0]].Users.ContainsKey(parameters[1]))
            {
                prefix = script.Server.Channels[parameters[0]].Users[parameters[1]].ChannelPrefix;
            }
            // The template comes from Messages.PrefixUser, and the substitution is done by
            // ReplacePrefix.
            return ReplacePrefix(Messages.PrefixUser, nick, prefix);
        }

        /// <summary>
        /// Same as PrefixUser but uses the emote template Messages.PrefixEmote.
        /// </summary>
        internal static string PrefixEmote(List<string> parameters, Script script)
        {
            string nick = parameters[1];
            string prefix = parameters.Count > 2 ? parameters[2] : string.Empty;
            if ((script != null) &&
                (script.Server != null) &&
                script.Server.Channels.ContainsKey(parameters[0]) &&
                script.Server.Channels[parameters[0]].Users.ContainsKey(parameters[1]))
            {
                prefix = script.Server.Channels[parameters[0]].Users[parameters[1]].ChannelPrefix;
            }
            return ReplacePrefix(Messages.PrefixEmote, nick, prefix);
        }

        internal static string ImageChar(List<string> parameters)
        {
            // Runs the emoticon replacement over the given text and returns the result.
            return Options.Emoticons.Replace(parameters[0]);
        }

        /// <summary>
        /// Returns the title of the first top-level window found by class name. The optional second
        /// parameter is a window title to match, and an empty value is passed as null so only the
        /// class is used.
        /// </summary>
        internal static string WindowTitle(List<string> parameters)
        {
            IntPtr hWnd = NativeMethods.FindWindow(parameters[0],
                parameters.Count > 1 && !String.IsNullOrEmpty(parameters[1]) ? parameters[1] : null);
            if (!hWnd.Equals(IntPtr.Zero))
            {
                // A 256-character buffer receives the title, and the length the call reports is
                // used to cut it back before trimming.
                string buff = new String('\0', 256);
                int size = NativeMethods.GetWindowText(hWnd, buff, buff.Length);
                return buff.Substring(0, size).Trim();
            }
            return string.Empty;
        }

        internal static string Loop(List<string> parameters, Script script, int line)
        {
            // Go through the ident bit as we need to parse $ and $1- $+ etc
            var tokens = MetaIdentifiers.ParseIdentifiers(parameters[0], false, false, null, 1, false);
            // Both count parameters are evaluated through the identifier engine before any number
            // is taken from them.
            parameters[0] = Scripting.ExecuteIdentifiersWrapper(script, line, tokens);
            tokens = MetaIdentifiers.ParseIdentifiers(parameters[1], false, false, null, 1, false);
            parameters[1] = Scripting.ExecuteIdentifiersWrapper(script, line, tokens);

            // Number based loop
            int number = Num.ToInt(Num.ExtractNumber(parameters[0]), 1);
            // The start is the first number in parameters[0] (default 1). The end, which is
            // exclusive, is the start plus the count from parameters[1]. For example, "3" and "4"
            // give the values 3, 4, 5 and 6.
            int numberto = Num.ToInt(Num.ExtractNumber(parameters[1]), 1) + number;

            // Each "\1" in the template becomes " $+ $1 $+ ", so the loop value is joined onto the
            // surrounding text. The template is parsed once and evaluated on every pass.
            tokens = MetaIdentifiers.ParseIdentifiers(parameters[2].Replace("\\1", " $+ $1 $+ ").Replace("  ", " "), false, false, null, 1, false);

            // Save var copy to work with
            string[] savm = script.Message;
            string[] savrmm = script.RawMessage;

            const char spcs = ' ';
            var result = new StringBuilder();
            for (var i = number; i < numberto; i++)
            {
                // Each pass makes the message a single element, so $1 reads the current loop
                // value. Message and RawMessage are restored after the loop.
                script.Message = new[] { i.ToString() };
                script.RawMessage = script.Message;
                result.Append(Scripting.ExecuteIdentifiersWrapper(script, line, tokens));
                result.Append(spcs);
            }

            // Restore original vars
            script.Message = savm;
            script.RawMessage = savrmm;

            // Results are joined with spaces, double spaces are collapsed and the ends are
            // trimmed.
            return result.ToString().Replace("  ", " ").Trim();
        }

        /// <summary>
        /// Captures an area of the screen to the file in parameters[0] and returns the resolved
        /// path, or an empty string on failure. The second parameter holds the area flags and
        /// format letters. What follows depends on the area mode.
        /// </summary>
        internal static string Screenshot(List<string> parameters, Script script, int line)
        {
            ImageFormat imageFormat = null;
            // The area flags are z (explicit rectangle), a (foreground window) and r (interactive
            // selection), matched case-insensitively. If several are given, z wins, then a, then
            // r.
            bool window = (parameters.Count > 1) && parameters[1].IndexOf("z", StringComparison.OrdinalIgnoreCase) > -1;
            bool foreground = (parameters.Count > 1) && parameters[1].IndexOf("a", StringComparison.OrdinalIgnoreCase) > -1;
            bool select = (parameters.Count > 1) && parameters[1].IndexOf("r", StringComparison.OrdinalIgnoreCase) > -1;
            // An integer third parameter is the encoder quality, capped at 100. In z mode that
            // slot holds the left edge, so quality is set again there.
            long quality = (parameters.Count > 2) && Num.IsIntNumeric(parameters[2]) ? Num.ToLong(parameters[2], -1) : -1;
            if (quality > 100) quality = 100;
            int left, top, width, height;
            Rectangle bounds;

            // Find optional format flag
            if (parameters.Count > 1)
            {
                // The first recognised format letter wins because the loop stops as soon as a
                // format is set, and BMP is the default. For example, "aj" captures the foreground
                // window as JPEG.
                for (int i = 0; i < parameters[1].Length; i++)
                {
                    switch (parameters[1][i])
                    {
                        case ('E'):
                        case ('e'):
                            imageFormat = ImageFormat.Emf;
                            break;
                        case ('B'):
                        case ('b'):
                            imageFormat = ImageFormat.Bmp;
                            break;
                        case ('G'):
                        case ('g'):
                            imageFormat = ImageFormat.Gif;
                            break;
                        case ('I'):
                        case ('i'):
                            imageFormat = ImageFormat.Icon;
                            break;
                        case ('J'):
                        case ('j'):
                            imageFormat = ImageFormat.Jpeg;
                            break;
                        case ('P'):
                        case ('p'):
                            imageFormat = ImageFormat.Png;
                            break;
                        case ('T'):
                        case ('t'):
                            imageFormat = ImageFormat.Tiff;
                            break;
                        case ('W'):
                        case ('w'):
                            imageFormat = ImageFormat.Wmf;
                            break;
                        case ('X'):
                        case ('x'):
                            imageFormat = ImageFormat.Exif;
                            break;
                    }
                    if (imageFormat != null)
                    {
                        break;
                    }
                }
            }
            if (imageFormat == null) imageFormat = ImageFormat.Bmp;

            // Find optional bounds flag if available
            if (window)
            {
                const string scrErr = "$screenshot: ";
                // z needs left, top, width and height in parameters 2 to 5. An optional seventh
                // parameter gives the quality, otherwise it is 100.
                if (parameters.Count < 6)
                {
                    Scripting.ShowScriptError(script, scrErr + Language.InsufficientParameters, line);
                    return string.Empty;
                }
                left = Num.ToInt(parameters[2], 0);
                top = Num.ToInt(parameters[3], 0);
                width = Num.ToInt(parameters[4], 0);
                height = Num.ToInt(parameters[5], 0);
                bounds = new Rectangle(left, top, width, height);
                if (parameters.Count > 6)
                    quality = Num.ToLong(parameters[6], -1);
                else quality = 100;
            }
            else if (foreground)
            {
                IntPtr hWnd = NativeMethods.GetForegroundWindow();
                NativeMethods.Rect rect;
                if (hWnd == IntPtr.Zero || !NativeMethods.GetWindowRect(hWnd, out rect))
                {
                    Scripting.ShowScriptError(script, "$screenshot: no window found", line);
                    return string.Empty;
                }
                // The window rectangle's edges are converted to a size: width is right minus left
                // and height is bottom minus top.
                bounds = new Rectangle(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
            }
            else if (select)
            {
                var s = new SelectRectangle();
                // Cancelling the selection dialog returns an empty string and writes no file.
                if (s.ShowDialog() == DialogResult.OK)
                {
                    bounds = s.SelectedArea;
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                // Get full screen if no rect defined
                bounds = Screen.GetBounds(Point.Empty);
            }

            var strFilename = Files.FindPath(parameters[0]);
            // A rectangle with zero or negative width or height writes nothing and returns an
            // empty string.
            if ((bounds.Width < 1) || (bounds.Height < 1)) return string.Empty;
            using (var bmpResult = new Bitmap(bounds.Width, bounds.Height))
            {
                // We are only interested in one screen, use left top for now
                using (var g = Graphics.FromImage(bmpResult))
                {
                    // The screen area starting at the rectangle's corner is copied into the bitmap
                    // from its origin.
                    g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                }
                try
                {
                    // When a quality is set, the image is saved through the codec from GetEncoder
                    // with a Quality parameter. Otherwise the format's default save is used.
                    if (quality > -1)
                    {
                        var myEncoder = System.Drawing.Imaging.Encoder.Quality;
                        var myEncoderParameters = new EncoderParameters(1);
                        var myEncoderParameter = new EncoderParameter(myEncoder, quality);
                        myEncoderParameters.Param[0] = myEncoderParameter;

                        bmpResult.Save(strFilename, GetEncoder(imageFormat), myEncoderParameters);
                    }
                    else
                    {
                        bmpResult.Save(strFilename, imageFormat);
                    }
                }
                catch (Exception)
                {
                    // Any save failure is reported with the resolved file name, and the empty
                    // return tells the caller no file was written.
                    Scripting.ShowScriptError(script, "$screenshot: unable to save to file '" + strFilename + "'", line);
                    return string.Empty;
                }
            }
            return strFilename;
        }

        /// <summary>
        /// Returns the load of one CPU, or the CPU count for 0. The number is extracted from the
        /// parameter and is 1-based. For example, on a machine with 4 CPUs, "2" queries index "1",
        /// and "5" returns an empty string.
        /// </summary>
        internal static string CpuLoad(List<string> parameters, bool cores)
        {
            int cpu = Num.ToInt(Num.ExtractNumber(parameters[0]), 0);
            if (cpu == 0) return Utils.Sysinfo.CpuCount;
            int maxCpu = Num.ToInt(Utils.Sysinfo.CpuCount, 0);
            if (cpu > maxCpu) return string.Empty;
            cpu--;
            return Utils.Sysinfo.CpuLoad(cpu.ToString(), cores);
        }

        /// <summary>
        /// Lists fonts or checks whether a font exists. If the second parameter contains a
        /// lower-case "t", the installed font collection is used; otherwise the Sysinfo.Fonts list
        /// is used. A number returns the count (for 0) or the 1-based font name. A name returns
        /// "$true" or "$false".
        /// </summary>
        internal static string Font(List<string> p)
        {
            bool showFonts = (p.Count > 1) && p[1].Contains("t");
            if (Num.IsIntNumeric(p[0]))
            {
                int pos = Num.ToInt(p[0], -1);
                // A new installed-font collection is built on each call, so the count reflects
                // fonts installed since start-up.
                if (pos == 0) return showFonts ? new System.Drawing.Text.InstalledFontCollection().Families.Length.ToString() : Utils.Sysinfo.Fonts.Count.ToString();
                pos--;
                if (showFonts)
                {
                    var fonts = new System.Drawing.Text.InstalledFontCollection().Families;
                    if (pos > -1 && pos < fonts.Length)
                        return fonts[pos].Name;
                }
                else
                {
                    if (pos > -1 && pos < Utils.Sysinfo.Fonts.Count)
                        return Utils.Sysinfo.Fonts[pos];
                }
            }
            else
            {
                if (showFonts)
                {
                    var fonts = new System.Drawing.Text.InstalledFontCollection().Families;
                    for (int i = 0; i < fonts.Length; i++)
                    {
                        if (Strings.Compare(p[0], fonts[i].Name, true))
                            return "$true";
                    }
                    return "$false";
                }
                for (int i = 0; i < Utils.Sysinfo.Fonts.Count; i++)
                {
                    if (Strings.Compare(p[0], Utils.Sysinfo.Fonts[i], true))
                        return "$true";
                }
                return "$false";
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds one entry of an invite menu. parameters[0] is a 1-based position among the
        /// current server's channel windows, in switchbar order, and parameters[1] is the nick to
        /// invite.
        /// </summary>
        internal static string InviteMenu(Script script, List<string> parameters)
        {
            if (!Num.IsNumeric(parameters[0])) return string.Empty;
            int pos = Num.ToInt(parameters[0], -1);
            if (pos < 1) return string.Empty;
            if (script.Server == null) return string.Empty;
            var total = 0;
            FormWindow formWin;
            foreach (var item in Options.Options.MainForm.Switchbar.Items)
            {
                formWin = WindowControl.GetFormWindow(((ToolStripItem)item).Name);
                if (formWin == null) continue;
                // Only channel windows belonging to this exact server object are counted. Other
                // items leave total unchanged.
                if (formWin.WindowType == Enums.WindowType.Channel &&
                    ReferenceEquals(formWin.Server, script.Server)) total++;
                if (pos != total) continue;
                // Returns "label:command". For example, the nick bob and the channel #x give the
                // To text, then "#x:invite bob #x".
                return string.Format("{0} {1}:invite {2} {1}", Language.To, formWin.WindowName, parameters[1]);
            }
            return string.Empty;
        }

        internal static string Style(List<string> parameters)
        {
            // Hyphens are removed before parsing, so "-1" gives "$style(1)". Text that does not
            // parse gives an empty string.
            int style = Num.ToInt(parameters[0].Replace("-", string.Empty), -1);
            if (style < 0) return string.Empty;
            return "$style(" + style + ")";
        }

        /// <summary>
        /// Loads an icon for a menu entry into script.Image and always returns an empty string.
        /// parameters[0] is the file, and the optional parameters[1] is the image index within it,
        /// defaulting to 0.
        /// </summary>
        internal static string MenuIcon(List<string> parameters, Script script, int line)
        {
            // Cleared first so that a missing file leaves no icon from an earlier call on the same
            // script.
            script.Image = null;
            int f = 0;
            if (parameters.Count > 1)
                f = Num.ToInt(parameters[1], 0);
            string icon =
                Files.FindPath(parameters[0]).Trim(' ');
            if (!File.Exists(icon))
            {
                // A missing file is reported through the script's error handling, and the script's
                // ErrorMsg is then shown in its window.
                Scripting.ShowScriptError(script, "$menuicon: " + string.Format(Language.NoSuchFile0, icon), line);
                Scripting.ShowScriptError(script.ErrorMsg, script.Window);
                return string.Empty;
            }
            script.Image = Files.ImageFromFile(icon, 1, f);
            return string.Empty;
        }

        /// <summary>
        /// Builds one entry of the slap menu from Scripting.SlapsFile. parameters[0] is a 1-based
        /// position among non-empty lines, and parameters[1] is the target nick.
        /// </summary>
        internal static string SlapsMenu(List<string> parameters, Script script)
        {
            if (script == null) return string.Empty;
            if (!Num.IsNumeric(parameters[0])) return string.Empty;

            // An empty target nick is replaced by the user's own nick on the current server.
            if (parameters.Count > 1 && string.IsNullOrEmpty(parameters[1]) && script.Server != null) parameters[1] = script.Server.Nick;

            int pos = Num.ToInt(parameters[0], 0);
            int actual = 0;

            var fileContents = Files.ReadFileNoComments(Scripting.SlapsFile);

            // Position 0 returns the number of lines that ReadFileNoComments gave back.
            if (pos == 0) return fileContents.Count.ToString();
            if (parameters.Count < 2) return string.Empty;
            for (int i = 0; i < fileContents.Count; i++)
            {
                // Empty lines are skipped when counting positions.
                if (string.IsNullOrEmpty(fileContents[i])) continue;
                actual++;
                if (pos != actual) continue;

                // Both $nick and $user in the slap line are turned into $1, which is then bound to
                // the target nick.
                var params0 = fileContents[i].Replace("$nick", "$1").Replace("$user", "$1");
                // A fresh Script carries over the caller's user, channel, server and window, so
                // evaluating $1 does not overwrite the caller's message.
                var script2 = new Script(new CoreScript(string.Empty));
                script2.User = script.User;
                script2.Channel = script.Channel;
                script2.Server = script.Server;
                script2.Window = script.Window;
                script2.Message = new[] { parameters[1] };
                script2.Messagex = new[] { parameters[1] };
                script2.ParmMessagex = new[] { parameters[1] };
                var tokens = MetaIdentifiers.ParseIdentifiers(params0, false, false, null, 1, false);
                params0 = MetaIdentifiers.ExecuteIdentifiers(script2, 1, tokens);

                // Returns "label:/slap nick position", so the command can find the same line
                // again.
                return params0 + ":/slap " + parameters[1] + " " + pos;
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds one entry of a disk menu from the drives that report ready. Position 0 returns
        /// the number of ready drives.
        /// </summary>
        internal static string DiskMenu(List<string> parameters)
        {
            if (!Num.IsNumeric(parameters[0])) return string.Empty;
            var pos = Num.ToInt(parameters[0], -1);
            if (pos < 0) return string.Empty;
            var actual = 0;
            if (pos == 0)
            {
                foreach (var drive in System.IO.DriveInfo.GetDrives())
                {
                    if (drive.IsReady) actual++;
                }
                return actual.ToString();
            }
            foreach (var drive in System.IO.DriveInfo.GetDrives())
            {
                if (!drive.IsReady) continue;
                actual++;
                if (pos != actual) continue;
                long tSize = 0, tfSize = 0;
                try
                {
                    // Size queries can fail even on a ready drive. Sizes then stay 0 and are shown
                    // as such.
                    tSize = drive.IsReady ? drive.TotalSize : 0;
                    tfSize = drive.IsReady ? drive.TotalFreeSpace : 0;
                }
                catch { }
                string fSize = Strings.BytesToReadable(tSize, false, true), fFree = Strings.BytesToReadable(tfSize, false, true);

                var retData = drive.Name;
                var volName = drive.VolumeLabel;
                // A drive "C:\" with no label reads as "C (" followed by the Untitled text, then
                // "free/total", then ":/diskinfo C".
                return string.Format("{0} ({1}) {2}/{3}", retData.Replace(":", string.Empty).Replace("\\", string.Empty), volName.Length == 0 ? Language.Untitled : volName, fFree, fSize) + ":/diskinfo " + retData.Replace(":", string.Empty).Replace("\\", string.Empty);
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds one entry of the encoding menu. Entry 1 is the system default, entry 2 is UTF-8,
        /// and entries from 3 onward map to Options.EncodingInfo[pos - 3]. When script.Menu is set,
        /// the label carries a command and the active encoding is marked with "$style(1) ".
        /// Otherwise only the display name is returned.
        /// </summary>
        internal static string EcnodingMenu(Script script, List<string> parameters)
        {
            if (!Num.IsNumeric(parameters[0])) return string.Empty;
            int pos = Num.ToInt(parameters[0], -1);
            if (pos < 0) return string.Empty;
            switch (pos)
            {
                case 0:
                    // Position 0 returns the entry count, given as EncodingInfo.Length plus one.
                    return (Options.Options.EncodingInfo.Length + 1).ToString();
                case 1:
                    return script.Menu ? Language.SystemDefault + ":/encoding -1" : Language.SystemDefault;
                case 2:
                    // UTF-8 is code page 65001. It is marked when the current server uses it.
                    return script.Menu
                            ? ((script.Server != null) && Strings.Compare(script.Server.Encoding.CodePage.ToString(), "65001", false)
                               ? "$style(1) "
                               : string.Empty) + Resources.UnicodeUTF8 + ":/encoding 65001"
                            : Resources.UnicodeUTF8;
                default:
                    // Position 3 maps to EncodingInfo[0], position 4 to EncodingInfo[1], and so
                    // on.
                    if (pos - 3 < Options.Options.EncodingInfo.Length - 1)
                    {
                        return script.Menu
                                   ? ((script.Server != null) &&
                                      Strings.Compare(script.Server.Encoding.CodePage.ToString(), Options.Options.EncodingInfo[pos - 3].CodePage.ToString(), false)
                                          ? "$style(1) "
                                          : string.Empty) + Options.Options.EncodingInfo[pos - 3].DisplayName + ":/encoding " + Options.Options.EncodingInfo[pos - 3].CodePage.ToString()
                                   : Options.Options.EncodingInfo[pos - 3].DisplayName;
                    }
                    return string.Empty;
            }
        }

        /// <summary>
        /// Reports on dock layout. With a side name (left, right, top or bottom), the next
        /// parameters are 1-based container, panel and tab positions. With a monitor name or a
        /// window name, the properties describe where that tab is docked.
        /// </summary>
        internal static string DockPanels(List<string> parameters, string property, Script script)
        {
            var p1 = parameters[0];
            if (Strings.Compare(p1, "left", true) || Strings.Compare(p1, "right", true) || Strings.Compare(p1, "top", true) || Strings.Compare(p1, "bottom", true))
            {
                List<DockContainer> item;
                switch (p1.ToLowerInvariant())
                {
                    case "left": item = Options.Options.MainForm.DockManager.LeftDocks; break;
                    case "right": item = Options.Options.MainForm.DockManager.RightDocks; break;
                    case "bottom": item = Options.Options.MainForm.DockManager.BottomDocks; break;
                    // Only "top" reaches the default branch, because the side test above admits
                    // just four names.
                    default: item = Options.Options.MainForm.DockManager.TopDocks; break;
                }
                // A side name alone returns the number of containers on that side.
                if (parameters.Count == 1) return item.Count.ToString();
                DockContainer dc = null; DockPanel panel = null; Tab tab = null; DockPanelTop pt = null;
                // All positions are 1-based and converted to 0-based. Missing or zero values
                // become -1.
                var dockPos = Num.ToInt(parameters[1], 0);
                dockPos--;
                var panelNum = (parameters.Count > 2) ? Num.ToInt(parameters[2], 0) : 0;
                panelNum--;
                var tabPos = (parameters.Count > 3) ? Num.ToInt(parameters[3], 0) : 0;
                tabPos--;
                if (dockPos > -1 && dockPos < item.Count && item.Count > 0)
                {
                    dc = item[dockPos];
                    if (dc != null && panelNum > -1 && panelNum < dc.Panels.Count && dc.Panels.Count > 0)
                    {
                        panel = dc.Panels[panelNum];
                        // With four parameters and a tab position of 0, the number of tabs in the
                        // panel is returned.
                        if (parameters.Count > 3 && tabPos == -1)
                        {
                            return panel == null || panel.CustomTabControl == null
                                ? "0"
                                : panel.CustomTabControl.Tabs.Count.ToString();
                        }
                        if (panel != null && panel.CustomTabControl != null &&
                            tabPos > -1 && tabPos < panel.CustomTabControl.Tabs.Count &&
                            panel.CustomTabControl.Tabs.Count > 0)
                        {
                            tab = panel.CustomTabControl.Tabs[tabPos];
                            if (tab != null)
                                pt = DockManager.FindDockPanelTop(tab);
                        }
                    }
                }
                // With two parameters, a container position of 0 returns the container count.
                // Otherwise the position is echoed back if the container exists.
                if (parameters.Count == 2)
                {
                    if (dockPos < 0) return item.Count.ToString();
                    return dc == null ? string.Empty : (dockPos + 1).ToString();
                }
                // With three parameters, a panel position of 0 returns the panel count. Otherwise
                // the position is echoed back if the panel exists.
                if (parameters.Count == 3)
                {
                    if (panelNum < 0) return dc == null ? string.Empty : dc.Panels.Count.ToString();
                    return panel == null ? string.Empty : (panelNum + 1).ToString();
                }
                // With four or more parameters, a tab must have been found before any property is
                // read.
                if (tabPos < 0) return panel == null || panel.CustomTabControl == null ? string.Empty : panel.CustomTabControl.Tabs.Count.ToString();
                if (tab == null) return string.Empty;
                switch (property.ToLowerInvariant())
                {
                    case ".side":
                        return p1.ToLower();
                    case ".h":
                        return panel.Height.ToString();
                    case ".w":
                        return panel.Width.ToString();
                    case ".visible":
                        // ".visible" reports the visibility of the container, not of the tab
                        // itself.
                        return (!dc.Visible ? "$false" : "$true");
                    case ".pinned":
                        return pt == null || !pt.Pinned ? "$false" : "$true";
                    case ".locked":
                        return pt == null || !pt.Locked ? "$false" : "$true";
                    case ".name":
                        return tab.Text;
                    case ".panel":
                        return (panelNum + 1).ToString();
                    case ".container":
                        return (dockPos + 1).ToString();
                    case ".tab":
                        return (tabPos + 1).ToString();
                    default:
                        if (string.IsNullOrEmpty(property)) return tab.Text;
                        break;
                }
                return string.Empty;
            }

            Tab obj;
            switch (parameters[0].ToLower())
            {
                case ("server"):
                    obj = Options.Options.MainForm.DockManager.ServerMonitor; break;
                case ("channel"):
                    obj = Options.Options.MainForm.DockManager.ChannelMonitor; break;
                case ("private"):
                    obj = Options.Options.MainForm.DockManager.PrivateMonitor; break;
                case ("url"):
                    obj = Options.Options.MainForm.DockManager.UrlMonitor; break;
                case ("notify"):
                    obj = Options.Options.MainForm.DockManager.NotifyMonitor; break;
                case ("notice"):
                    obj = Options.Options.MainForm.DockManager.NoticeMonitor; break;
                case ("dcc"):
                    obj = Options.Options.MainForm.DockManager.TransferMonitor; break;
                case ("highlight"):
                    obj = Options.Options.MainForm.DockManager.HighlightMonitor; break;
                case ("treebar"):
                    obj = Options.Options.MainForm.DockManager.TreebarMonitor; break;
                case ("nicklist"):
                    obj = Options.Options.MainForm.DockManager.NicklistMonitor; break;
                default:
                    var srv = script?.Server;
                    // Any other name is looked up as a window on the script's server, and its
                    // parent tab is used.
                    var formWin = WindowControl.FindWindow(parameters[0], srv); obj = formWin?.Parent as Tab; break;
            }
            if (obj == null) return string.Empty;
            DockStyle ds;
            int contPos, panePos, tabPos2, width, height;
            bool vis, pinned, locked;
            // GetTabPos fills in the docking details. A DockStyle of None means the tab is not
            // docked, so positional properties are empty and flags are "$false".
            Options.Options.MainForm.DockManager.GetTabPos(obj, out ds, out contPos, out panePos, out tabPos2, out width,
                out height,
                out vis, out pinned, out locked);

            switch (property.ToLowerInvariant())
            {
                case ".side":
                    return ds == DockStyle.None ? string.Empty : ds.ToString().ToLower();
                case ".name":
                    return obj.Text;
                case ".locked":
                    return ds != DockStyle.None && locked ? "$true" : "$false";
                case ".pinned":
                    return ds != DockStyle.None && pinned ? "$true" : "$false";
                case ".visible":
                    return ds != DockStyle.None && vis ? "$true" : "$false";
                case ".w":
                    return ds == DockStyle.None ? string.Empty : width.ToString();
                case ".h":
                    return ds == DockStyle.None ? string.Empty : height.ToString();
                case ".container":
                    return ds == DockStyle.None ? string.Empty : (contPos + 1).ToString();
                case ".panel":
                    return ds == DockStyle.None ? string.Empty : (panePos + 1).ToString();
                case ".tab":
                    return ds == DockStyle.None ? string.Empty : (tabPos2 + 1).ToString();
                case ".wid":
                    // ".wid" finds a window by a key made of character code 3 followed by the tab
                    // text with spaces removed and lower-cased, then returns that window's id.
                    var fwin = WindowControl.GetFormWindow(((char)3) + obj.Text.Replace(" ", string.Empty).ToLower());
                    return fwin == null ? string.Empty : fwin.WindowId.ToString();
                default:
                    // With no property, the result is whether the tab's parent is visible.
                    if (string.IsNullOrEmpty(property)) return obj.Parent != null && obj.Parent.Visible ? "$true" : "$false";
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Reports whether a lock key is on. The key name is matched case-insensitively, and
        /// unknown names return "$false".
        /// </summary>
        internal static string KeyLocked(List<string> parameters)
        {
            if (Strings.Compare(parameters[0], "CapsLock", true) && Control.IsKeyLocked(Keys.CapsLock)) return "$true";
            if (Strings.Compare(parameters[0], "ScrollLock", true) && Control.IsKeyLocked(Keys.Scroll)) return "$true";
            if (Strings.Compare(parameters[0], "NumLock", true) && Control.IsKeyLocked(Keys.NumLock)) return "$true";
            if (Strings.Compare(parameters[0], "Insert", true) && Control.IsKeyLocked(Keys.Insert)) return "$true";
            return "$false";
        }

        internal static string Insert(List<string> p)
        {
            // Insert string into another string at a position, 0 will prefix it at the beginning.
            var pos = Num.ToInt(p[2], -1);
            // Positions past the end are clamped, so inserting "X" into "abc" at 5 gives "abcX". A
            // negative or unparsable position returns an empty string.
            if (pos > p[0].Length) pos = p[0].Length;
            if (pos >= 0)
                return p[0].Insert(pos, p[1]);
            return string.Empty;
        }
        /// <summary>
        /// Returns the image codec whose format id matches the given format, or null if none
        /// matches. Screenshot uses it to save with a quality setting.
        /// </summary>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();

            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// Fills a prefix template with the nick and its channel prefix. "$nickcolor" must be
        /// replaced before "$nick", because "$nick" is a prefix of it and would otherwise leave
        /// "color" behind. "$nickcolor" becomes empty, and "$imagechar" becomes the private-use
        /// character U+F001.
        /// </summary>
        internal static string ReplacePrefix(string text, string nick, string prefix)
        {
            return text.Replace("$status", prefix)
                    .Replace("$user", nick)
                    .Replace("$pnick", prefix + nick)
                    .Replace("$nnick", Strings.StripColors(nick))
                    .Replace("$nickcolor", string.Empty)
                    .Replace("$nick", nick)
                    .Replace("$imagechar", '\uF001'.ToString());
        }
    }
}
