/*
 * Implements the /load and /reload commands. Each one reads an optional leading switch token,
 * turns the remaining parameters into a file path, and records that file in shared script state
 * before asking the script system to reload. Aliases, remote scripts and plugin scripts live in
 * ordered lists, and a number after -a or -s sets the file's position in its list. Popups,
 * nicklist buttons, variables and users are stored as single config entries instead. Every branch
 * then refreshes the matching editor window if one is open and prints a client message that
 * honours quiet. Load also restarts the file monitor and can fire LOAD and START events after an
 * optional warning prompt, while ReLoad does neither.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.Plugins.ApiV2.Enumerators;
using Microsoft.Win32;

namespace ZensaLix.IRC.Commands
{
    using Scripting = ZensaLix.IRC.Scripting.Scripting;

    internal static partial class Commands
    {
        /// <summary>
        /// Handles /reload. The branches are checked in order -a, -b, -p, -r, and only the first
        /// flag present runs. Inside -r, the -l, -s, -v and -u parts are separate ifs, so "-rlsv"
        /// runs all three of those blocks on the same file. If none of a, b, p or r is given, only
        /// the file-existence check happens.
        /// </summary>
        internal static void ReLoad(string[] param, string window, bool quiet, Script script, int line)
        {
            // param[0] is skipped. The switch token, when present, is param[1], and the file name
            // starts right after it.
            var iParam = 1;
            var addAlias = false;
            var popups = false;
            var remote = false;
            var channelMenu = false;
            var queryMenu = false;
            var nicklistMenu = false;
            var nicklistButtons = false;
            var menubarMenu = false;
            var channelLinkMenu = false;
            var linkMenu = false;
            var users = false;
            var variables = false;
            var statusOrScript = false;
            var addScript = false;

            // A value of -1 means no position was requested. Every reorder path below checks
            // loadNum > 0, so -1, and any non-positive number read after -a or -s, leaves list
            // order alone.
            var loadNum = -1;

            // Only the first parameter is read as a switch group, and only when it starts with
            // '-'. The '-' itself and any unknown letters match no case and are skipped.
            if (iParam < param.Length && !string.IsNullOrEmpty(param[iParam]) && param[iParam][0] == '-')
            {
                var c = 0; while (c < param[iParam].Length)
                {
                    switch (param[iParam][c])
                    {
                        case 'b': 
                            nicklistButtons = true;
                            break;
                        case 'p':
                            popups = true;
                            break;
                        case 'a':
                            addAlias = true;
                            // Reads the run of digits right after 'a' as a 1-based position. For
                            // "-a3": c is 1, aNumIndex stops at 3, and Substring(2, 1) gives "3",
                            // so loadNum is 3. The outer loop still steps over those digits, but
                            // they match no case.
                            var aNumIndex = c + 1;
                            while (aNumIndex < param[iParam].Length && char.IsDigit(param[iParam][aNumIndex])) { aNumIndex++; }
                            loadNum = Utils.Num.ToInt(param[iParam].Substring(c + 1, (aNumIndex - (c + 1))), 0);
                            break;
                        case 'r': 
                            remote = true;
                            break;
                        case 'c': 
                            channelMenu = true;
                            break;
                        case 'q': 
                            queryMenu = true;
                            break;
                        case 'n': 
                            nicklistMenu = true;
                            break;
                        case 'm': 
                            menubarMenu = true;
                            break;
                        case 'e':
                            channelLinkMenu = true;
                            break;
                        case 'i': 
                            linkMenu = true;
                            break;
                        case 'u': 
                            users = true;
                            break;
                        case 'v': 
                            variables = true;
                            break;
                        case 's': 
                            statusOrScript = true;
                            // Same digit scan as for 'a'. Since both cases write loadNum, a token
                            // like "-a2s5" keeps the number that comes last, here 5.
                            var sNumIndex = c + 1;
                            while (sNumIndex < param[iParam].Length && char.IsDigit(param[iParam][sNumIndex])) { sNumIndex++; }
                            loadNum = Utils.Num.ToInt(param[iParam].Substring(c + 1, (sNumIndex - (c + 1))), 0);
                            break;
                        case 'l': 
                            addScript = true;
                            break;
                    }
                    c++;
                } iParam++; }

            // Joins everything after the switch token with single spaces, so a path split across
            // several parameters becomes one string again.
            var file = string.Join(" ", param, iParam, param.Length - iParam);
            // Quote characters are removed before the path is resolved. Load's version of this
            // step does not remove them.
            file = Files.FindPath(file.Replace("\"", string.Empty));

            // A file that doesn't exist stops the command before any list, cache or config entry
            // is changed.
            if (!File.Exists(file))
            {
                Scripting.ShowScriptError(script, string.Format("/reload: "+Language.NoSuchFile0, file), line);
                return;
            }

            if (addAlias)
            {
                // Drops the monitor entry and any cached bytes stored under this path before the
                // alias list is reloaded below.
                MonitorScripts.RemoveFile(file);
                if (Scripting.LoadedAliasesBytes.ContainsKey(file))
                    Scripting.LoadedAliasesBytes.Remove(file);

                // The file is moved only when a positive position was given and the list already
                // has more than one entry. Otherwise it is appended if missing. Example: [A,B,C]
                // with file B and "-a1" becomes [A,C] after removal, then x is 0, giving [B,A,C].
                if (loadNum > 0 && Scripting.LoadedAliases.Count > 1)
                {
                    if (Scripting.LoadedAliases.Contains(file))
                        Scripting.LoadedAliases.Remove(file);

                    var x = loadNum - 1;
                    // Clamps the insert index to the list length. With two entries left after
                    // removal, "-a9" gives x = 8, which becomes 2, so the file goes to the end.
                    if (x > Scripting.LoadedAliases.Count)
                        x = Scripting.LoadedAliases.Count;
                    Scripting.LoadedAliases.Insert(x, file);
                    Scripts.SaveCommands();
                }
                else
                {
                    // With no position, a file already in the list keeps its place, and
                    // SaveCommands runs only when the list actually gained an entry.
                    if (!Scripting.LoadedAliases.Contains(file))
                    {
                        Scripting.LoadedAliases.Add(file);
                        Scripts.SaveCommands();
                    }
                }
                Scripts.Load(true);
                Scripting.ClientMessage(string.Format(Language.ReLoadedAliases0, file), window, false, quiet);

                // The alias editor is refreshed only when it is open. It receives the same
                // loadNum, including -1 when no position was given.
                if (Options.Options.MainForm.EditAliases!=null)
                {
                    Options.Options.MainForm.EditAliases.ExternalLoad(file, string.Empty, loadNum);
                }
            }
            else if (nicklistButtons)
            {
                // Nicklist buttons are one config value, not a list. The path is stored through
                // Files.ReplacePath and the buttons are reloaded from config. Unlike Load, this
                // branch does not refresh the nicklist button editor.
                MonitorScripts.RemoveFile(file);
                if (Scripting.LoadedOtherBytes.ContainsKey(file))
                    Scripting.LoadedOtherBytes.Remove(file);

                Files.SaveConfig("Misc", "NicklistFile", Files.ReplacePath(file));
                Options.Options.LoadNicklistButtons();
                Scripting.ClientMessage(string.Format(Language.LoadedNicklistButtonsFrom0, file), window, false, quiet);
            }
            else if (popups)
            {
                // Ends up holding the file that was configured for the chosen menu before this
                // call. It is passed to EditMenus.ExternalLoad as its second argument.
                var popUpType = string.Empty;
                MonitorScripts.RemoveFile(file);
                if (Scripting.LoadedOtherBytes.ContainsKey(file))
                    Scripting.LoadedOtherBytes.Remove(file);

                // The first matching flag in this order picks the menu, and here -s means the
                // status menu. Menu paths are saved as given, without the Files.ReplacePath step
                // used for the Misc keys.
                if (statusOrScript)
                { popUpType = Scripting.StatusMenuFile; Scripting.StatusMenuFile = file; Files.SaveConfig("Menus", "StatusMenuFile", file); }
                else if (channelMenu)
                { popUpType = Scripting.ChannelMenuFile; Scripting.ChannelMenuFile = file; Files.SaveConfig("Menus", "ChannelMenuFile", file); }
                else if (queryMenu)
                { popUpType = Scripting.QueryMenuFile; Scripting.QueryMenuFile = file; Files.SaveConfig("Menus", "QueryMenuFile", file); }
                else if (nicklistMenu)
                { popUpType = Scripting.NicklistMenuFile; Scripting.NicklistMenuFile = file; Files.SaveConfig("Menus", "NicklistMenuFile", file); }
                else if (menubarMenu)
                { popUpType = Scripting.MenubarMenuFile; Scripting.MenubarMenuFile = file; Files.SaveConfig("Menus", "MenubarMenuFile", file); }
                else if (channelLinkMenu)
                { popUpType = Scripting.ChannelLinkMenuFile; Scripting.ChannelLinkMenuFile = file; Files.SaveConfig("Menus", "ChannelLinkMenuFile", file); }
                else if (linkMenu)
                { popUpType = Scripting.LinkMenuFile; Scripting.LinkMenuFile = file; Files.SaveConfig("Menus", "LinkMenuFile", file); }
                else
                {
                    // -p with no menu letter is rejected, though the monitor and cache entries for
                    // the file have already been removed by this point.
                    Scripting.ShowScriptError(script, "/reload: invalid switch", line);
                    return;
                }
                Scripts.Load(false);

                if (Options.Options.MainForm.EditMenus != null)
                {
                    Options.Options.MainForm.EditMenus.ExternalLoad(file, popUpType, 0);
                }

                Scripting.ClientMessage(string.Format("(Re)loaded popup '{0}'", file), window, false, quiet);
            }
            else if (remote)
            {
                // Registers the file with a plugin scripting engine chosen by its extension. This
                // is separate from the built-in script list handled under -s.
                if (addScript)
                {
                    MonitorScripts.RemoveFile(file);
                    var ext = string.Empty;
                    // If GetExtension throws, ext stays empty and the engine lookup gets that
                    // value. A null engine ends the command.
                    try { ext = Path.GetExtension(file); }
                    catch (Exception) { }

                    var engine = ZensaLix.Plugins.PluginControl.PluginHostv2.GetEngineFromExtension(ext);

                    if (engine == null)
                    {
                        Scripting.ShowScriptError(script, "/reload: no script engine for this file type", line);
                        return;
                    }

                    // The per-extension list is created the first time an extension is seen, so
                    // every engine's scripts are ordered on their own.
                    if (!ZensaLix.Plugins.PluginControl.PluginHostv2.LoadedPluginScripts.ContainsKey(ext))
                        ZensaLix.Plugins.PluginControl.PluginHostv2.LoadedPluginScripts.Add(ext, new CsList());
                    var pluginScriptList = ZensaLix.Plugins.PluginControl.PluginHostv2.LoadedPluginScripts[ext];
                    // Same positioning rule as aliases. The engine is told Reloading when the file
                    // was already listed and ReOrder when this call inserted it for the first
                    // time.
                    if (loadNum > 0 && pluginScriptList.Count > 1)
                    {
                        var hasId = pluginScriptList.Contains(file);
                        if (hasId)
                            pluginScriptList.Remove(file);

                        var x = loadNum - 1;
                        if (x > pluginScriptList.Count)
                            x = pluginScriptList.Count;
                        pluginScriptList.Insert(x, file);
                        ZensaLix.Plugins.PluginControl.PluginHostv2.SavePluginScripts();

                        ZensaLix.Plugins.PluginControl.PluginHostv2.SendEngineScriptLoad(file,
                            hasId ? PluginScriptLoadType.Reloading : PluginScriptLoadType.ReOrder);
                    }
                    else
                    {
                        // With no position, a new file is appended and announced as Loading. A
                        // file already listed is left in place and announced as Reloading.
                        if (!pluginScriptList.Contains(file))
                        {
                            pluginScriptList.Add(file);
                            ZensaLix.Plugins.PluginControl.PluginHostv2.SavePluginScripts();

                            ZensaLix.Plugins.PluginControl.PluginHostv2.SendEngineScriptLoad(file, PluginScriptLoadType.Loading);
                        }
                        else
                        {
                            // Send api message
                            ZensaLix.Plugins.PluginControl.PluginHostv2.SendEngineScriptLoad(file, PluginScriptLoadType.Reloading);
                        }

                    }

                    Scripting.ClientMessage(string.Format("(Re)loaded plugin script '{0}'", file), window, false, quiet);

                    // The plugin editor is refreshed only when it is open and showing the same
                    // engine the file maps to.
                    if (Options.Options.MainForm.EditPlugins!=null&& Options.Options.MainForm.EditPlugins.Engine==engine)
                    {
                        Options.Options.MainForm.EditPlugins.ExternalLoad(file, string.Empty, loadNum);
                    }
                }
                // Remote scripts use the same remove-cache, reorder-or-append and save pattern as
                // aliases, but with LoadedScripts and Scripts.Save.
                if (statusOrScript)
                {
                    MonitorScripts.RemoveFile(file);
                    if (Scripting.LoadedScriptsBytes.ContainsKey(file))
                        Scripting.LoadedScriptsBytes.Remove(file);

                    if (loadNum > 0 && Scripting.LoadedScripts.Count > 1)
                    {
                        if (Scripting.LoadedScripts.Contains(file))
                            Scripting.LoadedScripts.Remove(file);

                        var x = loadNum - 1;
                        if (x > Scripting.LoadedScripts.Count)
                            x = Scripting.LoadedScripts.Count;
                        Scripting.LoadedScripts.Insert(x, file);
                        Scripts.Save();
                    }
                    else
                    {
                        if (!Scripting.LoadedScripts.Contains(file))
                        {
                            Scripting.LoadedScripts.Add(file);
                            Scripts.Save();
                        }
                    }
                    Scripts.Load(true);
                    Scripting.ClientMessage(string.Format(Language.ReLoadedScript0,file), window, false, quiet);

                    if (Options.Options.MainForm.EditScripts != null)
                    {
                        Options.Options.MainForm.EditScripts.ExternalLoad(file, string.Empty, loadNum);
                    }

                    // The debugger window gets the file and position too, without the empty second
                    // argument the editors take.
                    if (Options.Options.MainForm.DebugScripts != null)
                    {
                        Options.Options.MainForm.DebugScripts.ExternalLoad(file, loadNum);
                    }
                }
                // Variables are one config value. Misc/VarFile is rewritten only when
                // Strings.Compare finds the path differs from Scripting.VarFile, but the variables
                // are loaded from the file in every case.
                if (variables)
                {
                    MonitorScripts.RemoveFile(file);
                    if (Scripting.LoadedOtherBytes.ContainsKey(file))
                        Scripting.LoadedOtherBytes.Remove(file);

                    if (!Strings.Compare(file, Scripting.VarFile, true))
                    {
                        Files.SaveConfig("Misc", "VarFile", Files.ReplacePath(file));
                    }
                    UserVariables.LoadScriptVariables(file);
                    Scripting.ClientMessage(string.Format(Language.LoadedVariablesFrom0, file), window, false, quiet);
                }
                // Same pattern as variables, but for Misc/UsersFile and the user access levels.
                if (users)
                {
                    MonitorScripts.RemoveFile(file);
                    if (Scripting.LoadedOtherBytes.ContainsKey(file))
                        Scripting.LoadedOtherBytes.Remove(file);

                    if (!Strings.Compare(file, Scripting.UsersFile, true))
                    {
                        Files.SaveConfig("Misc", "UsersFile", Files.ReplacePath(file));
                    }
                    UserAccessLevels.LoadUsers(file);
                    Scripting.ClientMessage(string.Format(Language.LoadedUsersFrom, file), window, false, quiet);
                }
            }
        }

        /// <summary>
        /// Handles /load with the same switch parsing and branch order as ReLoad. It differs in
        /// these ways: quotes are kept in the path, the monitor is restarted after alias, plugin
        /// and script loads, the nicklist button editor is refreshed, a plugin script that is
        /// already listed gets no engine message, and scripts can fire LOAD and START events.
        /// </summary>
        internal static void Load(string[] param, string window, bool quiet, Script script, int line)
        {
            var iParam = 1;
            var addAlias = false;
            var popups = false;
            var remote = false;
            var channelMenu = false;
            var queryMenu = false;
            var nicklistMenu = false;
            var nicklistButtons = false;
            var menubarMenu = false;
            var channelLinkMenu = false;
            var linkMenu = false;
            var users = false;
            var variables = false;
            var statusOrScript = false; 
            var addScript = false;

            var loadNum = -1;

            // Only the first parameter is read as switches, and only when it starts with '-'.
            // Unknown letters and the digits after 'a' or 's' match no case and are skipped.
            if (iParam < param.Length && !string.IsNullOrEmpty(param[iParam]) && param[iParam][0] == '-')
            {
                var c = 0; while (c < param[iParam].Length)
                {
                    switch (param[iParam][c])
                    {
                        case 'b': nicklistButtons = true;
                            break;
                        case 'p': popups = true;
                            break;
                        case 'a': 
                            addAlias = true;
                            // Reads the digits after 'a' as a 1-based list position. For example,
                            // "-a2" gives loadNum 2.
                            var aNumIndex = c + 1;
                            while (aNumIndex < param[iParam].Length && char.IsDigit(param[iParam][aNumIndex])) { aNumIndex++; }
                            loadNum = Utils.Num.ToInt(param[iParam].Substring(c + 1, (aNumIndex - (c + 1))), 0);
                            break;
                        case 'r': 
                            remote = true;
                            break;
                        case 'c': channelMenu = true;
                            break;
                        case 'q': queryMenu = true;
                            break;
                        case 'n': nicklistMenu = true;
                            break;
                        case 'm': menubarMenu = true;
                            break;
                        case 'e': channelLinkMenu = true;
                            break;
                        case 'i': linkMenu = true;
                            break;
                        case 'u': users = true;
                            break;
                        case 'v': variables = true;
                            break;
                        case 's':
                            statusOrScript = true;
                            var sNumIndex = c + 1;
                            while (sNumIndex < param[iParam].Length && char.IsDigit(param[iParam][sNumIndex])) { sNumIndex++; }
                            loadNum = Utils.Num.ToInt(param[iParam].Substring(c + 1, (sNumIndex - (c + 1))), 0);
                            break;
                        case 'l':
                            addScript = true;
                            break;
                    }
                    c++;
                } iParam++; }

            var file = string.Join(" ", param, iParam, param.Length - iParam);
            // Unlike ReLoad, quote characters are not removed before the path is resolved.
            file = Files.FindPath(file);

            if (!File.Exists(file))
            {
                Scripting.ShowScriptError(script, "/load: "+string.Format(Language.NoSuchFile0, file), line);
                return;
            }

            if (addAlias)
            {
                MonitorScripts.RemoveFile(file);
                if (Scripting.LoadedAliasesBytes.ContainsKey(file))
                    Scripting.LoadedAliasesBytes.Remove(file);

                // Repositions only for a positive number when the list has more than one entry.
                // The index is clamped so a number past the end appends.
                if (loadNum > 0 && Scripting.LoadedAliases.Count > 1)
                {
                    if (Scripting.LoadedAliases.Contains(file))
                        Scripting.LoadedAliases.Remove(file);

                    var x = loadNum - 1;
                    if (x > Scripting.LoadedAliases.Count)
                        x = Scripting.LoadedAliases.Count;
                    Scripting.LoadedAliases.Insert(x, file);
                    Scripts.SaveCommands();
                }
                else
                {
                    if (!Scripting.LoadedAliases.Contains(file))
                    {
                        Scripting.LoadedAliases.Add(file);
                        Scripts.SaveCommands();
                    }
                }

                Scripts.Load(true);

                if (Options.Options.MainForm.EditAliases != null)
                {
                    Options.Options.MainForm.EditAliases.ExternalLoad(file, string.Empty, loadNum);
                }

                Scripting.ClientMessage(string.Format(Language.LoadedAliases0, file), window, false, quiet);
                // Restarts monitoring after the alias file was removed from the monitor above.
                MonitorScripts.Start();
            }
            else if (nicklistButtons)
            {
                MonitorScripts.RemoveFile(file);
                if (Scripting.LoadedOtherBytes.ContainsKey(file))
                    Scripting.LoadedOtherBytes.Remove(file);

                Files.SaveConfig("Misc", "NicklistFile", Files.ReplacePath(file));
                Options.Options.LoadNicklistButtons();
                Scripting.ClientMessage(string.Format(Language.LoadedNicklistButtonsFrom0, file), window, false, quiet);

                // The nicklist button editor, when open, gets position 0 because buttons have no
                // list order.
                if (Options.Options.MainForm.EditNicklistButtons!=null)
                {
                    Options.Options.MainForm.EditNicklistButtons.ExternalLoad(file, string.Empty, 0);
                }
            }
            else if (popups)
            {
                var popUpType = string.Empty;
                MonitorScripts.RemoveFile(file);
                if (Scripting.LoadedOtherBytes.ContainsKey(file))
                    Scripting.LoadedOtherBytes.Remove(file);

                // The first matching flag picks the menu, with -s meaning the status menu.
                // popUpType keeps the file that was configured before.
                if (statusOrScript)
                { popUpType = Scripting.StatusMenuFile; Scripting.StatusMenuFile = file; Files.SaveConfig("Menus", "StatusMenuFile", file); }
                else if (channelMenu)
                { popUpType = Scripting.ChannelMenuFile; Scripting.ChannelMenuFile = file; Files.SaveConfig("Menus", "ChannelMenuFile", file); }
                else if (queryMenu)
                { popUpType = Scripting.QueryMenuFile; Scripting.QueryMenuFile = file; Files.SaveConfig("Menus", "QueryMenuFile", file); }
                else if (nicklistMenu)
                { popUpType = Scripting.NicklistMenuFile; Scripting.NicklistMenuFile = file; Files.SaveConfig("Menus", "NicklistMenuFile", file); }
                else if (menubarMenu)
                { popUpType = Scripting.MenubarMenuFile; Scripting.MenubarMenuFile = file; Files.SaveConfig("Menus", "MenubarMenuFile", file); }
                else if (channelLinkMenu)
                { popUpType = Scripting.ChannelLinkMenuFile; Scripting.ChannelLinkMenuFile = file; Files.SaveConfig("Menus", "ChannelLinkMenuFile", file); }
                else if (linkMenu)
                { popUpType = Scripting.LinkMenuFile; Scripting.LinkMenuFile = file; Files.SaveConfig("Menus", "LinkMenuFile", file); }
                else
                {
                    // -p with no menu letter is rejected after the monitor and cache entries were
                    // already dropped.
                    Scripting.ShowScriptError(script, "/load: invalid switch", line);
                    return;
                }
                Scripts.Load(false);

                if (Options.Options.MainForm.EditMenus != null)
                {
                    Options.Options.MainForm.EditMenus.ExternalLoad(file, popUpType, 0);
                }

                Scripting.ClientMessage(string.Format("Loaded popup '{0}'", file), window, false, quiet);
            }
            else if (remote)
            {
                if (addScript)
                {
                    // Unlike ReLoad, this branch does not call MonitorScripts.RemoveFile first. It
                    // only restarts the monitor at the end.
                    var ext = string.Empty;
                    try { ext = Path.GetExtension(file); }catch { }

                    var engine = ZensaLix.Plugins.PluginControl.PluginHostv2.GetEngineFromExtension(ext);

                    if (engine == null)
                    {
                        Scripting.ShowScriptError(script, "/load: no script engine for this file type", line);
                        return;
                    }

                    if (!ZensaLix.Plugins.PluginControl.PluginHostv2.LoadedPluginScripts.ContainsKey(ext))
                        ZensaLix.Plugins.PluginControl.PluginHostv2.LoadedPluginScripts.Add(ext, new CsList());
                    var pluginScriptList = ZensaLix.Plugins.PluginControl.PluginHostv2.LoadedPluginScripts[ext];
                    // Example: the list for ".x" is [P,Q] and a new file R is given with position
                    // 1. R is inserted at index 0 and sent as ReOrder. If the file was P, it is
                    // removed, reinserted and sent as Reloading.
                    if (loadNum > 0 && pluginScriptList.Count > 1)
                    {
                        var hasId = pluginScriptList.Contains(file);
                        if (hasId)
                            pluginScriptList.Remove(file);

                        var x = loadNum - 1;
                        if (x > pluginScriptList.Count)
                            x = pluginScriptList.Count;
                        pluginScriptList.Insert(x, file);
                        ZensaLix.Plugins.PluginControl.PluginHostv2.SavePluginScripts();

                        ZensaLix.Plugins.PluginControl.PluginHostv2.SendEngineScriptLoad(file,
                            hasId ? PluginScriptLoadType.Reloading : PluginScriptLoadType.ReOrder);
                    }
                    else
                    {
                        // A file that is already listed and has no position causes no save and no
                        // engine message, but the editor refresh and client message below still
                        // run.
                        if (!pluginScriptList.Contains(file))
                        {
                            pluginScriptList.Add(file);
                            ZensaLix.Plugins.PluginControl.PluginHostv2.SavePluginScripts();

                            ZensaLix.Plugins.PluginControl.PluginHostv2.SendEngineScriptLoad(file, PluginScriptLoadType.Loading);
                        }
                    }

                    if (Options.Options.MainForm.EditPlugins!=null && Options.Options.MainForm.EditPlugins.Engine==engine)
                    {
                        Options.Options.MainForm.EditPlugins.ExternalLoad(file, string.Empty, loadNum);
                    }

                    Scripting.ClientMessage(string.Format("Loaded plugin script '{0}'", file), window, false, quiet);
                    MonitorScripts.Start();
                }
                if (statusOrScript)
                {
                    MonitorScripts.RemoveFile(file);
                    if (Scripting.LoadedScriptsBytes.ContainsKey(file))
                        Scripting.LoadedScriptsBytes.Remove(file);

                    // Same reorder-or-append rule as aliases, applied to LoadedScripts and
                    // persisted with Scripts.Save.
                    if (loadNum > 0 && Scripting.LoadedScripts.Count > 1)
                    {
                        if (Scripting.LoadedScripts.Contains(file))
                            Scripting.LoadedScripts.Remove(file);

                        var x = loadNum - 1;
                        if (x > Scripting.LoadedScripts.Count)
                            x = Scripting.LoadedScripts.Count;
                        Scripting.LoadedScripts.Insert(x, file);
                        Scripts.Save();
                    }
                    else
                    {
                        if (!Scripting.LoadedScripts.Contains(file))
                        {
                            Scripting.LoadedScripts.Add(file);
                            Scripts.Save();
                        }
                    }
                    // The script is loaded here, before any warning prompt. Cancelling the prompt
                    // below only stops the LOAD and START events, not the load itself.
                    Scripts.Load(true);

                    // Events fire by default and are questioned only when InitScriptsWarning is
                    // set.
                    var fire = true;
                    if (Options.Options.InitScriptsWarning)
                    {
                        // Looks for an event defined in this file whose second trigger parameter
                        // matches LOAD or START under Strings.Compare. Entries with no trigger
                        // parameters are skipped.
                        for (var i = 0; i < Scripting.OnEvents.Count; i++)
                        {
                            var tmp = Scripting.OnEvents[i];
                            if (tmp.TriggerParams == null) continue;
                            if (!(Strings.Compare(tmp.TriggerParams[1], "LOAD", true) ||
                                  Strings.Compare(tmp.TriggerParams[1], "STARt", true)))
                                continue;
                            if (!Strings.Compare(tmp.FullPath, file, true))
                                continue;
                            // The first matching event shows one OK/Cancel warning, and the break
                            // means there is at most one prompt per load. Choosing Cancel sets
                            // fire to false.
                            fire = RtlAwareBox.Show(Options.Options.MainForm, Language.InitializationsCommands,
                                       Language.ScriptWarning,
                                       MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) ==
                                   DialogResult.OK;
                            break;
                        }
                    }

                    // The editor and the debugger each get the file and requested position when
                    // their window is open.
                    if (Options.Options.MainForm.EditScripts != null)
                    {
                        Options.Options.MainForm.EditScripts.ExternalLoad(file,
                            string.Empty, loadNum);
                    }

                    if (Options.Options.MainForm.DebugScripts != null)
                    {
                        Options.Options.MainForm.DebugScripts.ExternalLoad(file,
                            loadNum);
                    }

                    Scripting.ClientMessage(string.Format(Language.LoadedScript0, file), window, false, quiet);

                    // LOAD is raised before START, both for this file only.
                    if (fire)
                    {
                        Scripting.OnCustomEvent(file, "LOAD");
                        Scripting.OnCustomEvent(file, "START");
                    }

                    // Restarts monitoring for the script file, which was removed from the monitor
                    // at the start of this branch.
                    MonitorScripts.Start();
                }
                if (variables)
                {
                    MonitorScripts.RemoveFile(file);
                    if (Scripting.LoadedOtherBytes.ContainsKey(file))
                        Scripting.LoadedOtherBytes.Remove(file);

                    // Misc/VarFile is updated only when the path differs from the current one, and
                    // the variables are loaded either way.
                    if (!Strings.Compare(file, Scripting.VarFile, true))
                    {
                        Files.SaveConfig("Misc", "VarFile", Files.ReplacePath(file));
                    }
                    UserVariables.LoadScriptVariables(file);
                    Scripting.ClientMessage(string.Format(Language.LoadedVariablesFrom0, file), window, false, quiet);
                }
                if (users)
                {
                    MonitorScripts.RemoveFile(file);
                    if (Scripting.LoadedOtherBytes.ContainsKey(file))
                        Scripting.LoadedOtherBytes.Remove(file);

                    // Misc/UsersFile is updated only when the path differs from the current one,
                    // and the users are loaded either way.
                    if (!Strings.Compare(file, Scripting.UsersFile, true))
                    {
                        Files.SaveConfig("Misc", "UsersFile", Files.ReplacePath(file));
                    }
                    UserAccessLevels.LoadUsers(file);
                    Scripting.ClientMessage(string.Format(Language.LoadedUsersFrom, file), window, false, quiet);
                }
            }
        }
    }
}
