/*
 * Implements /unload, which removes a loaded alias file, client script or plugin-engine script.
 * Switches in the first token pick the kind: -a for aliases, and under -r either -l for a file
 * handled by a plugin script engine chosen by its extension, or -s for a client script; -n keeps
 * the UNLOAD event from being raised. The file is matched by bare name against the matching loaded
 * list. Aliases and scripts are dropped from monitoring, caches and list, then saved, reloaded and
 * monitored again; plugin scripts are saved and their engine told. Open editors are notified.
 */
using System;
using System.IO;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Plugins;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Commands
{
    internal static partial class Commands
    {
        internal static void Unload(string[] param, string window, bool quiet, Script script, int line)
        {
            // dispatch starts true, so the UNLOAD event fires unless -n is given.
            int startPos = 1;
            bool aliases = false;
            bool plugin = false;
            bool script_ = false;
            bool dispatch = true;
            bool options = false;
            // Switch letters other than a, r, s, n and l are ignored.
            if (startPos < param.Length && !String.IsNullOrEmpty(param[startPos]) && param[startPos][0] == '-')
            {
                for (int i = 0; i < param[startPos].Length; i++)
                {
                    switch (param[startPos][i])
                    {
                        case 'a':
                            aliases = true;
                            break;
                        case 'r':
                            plugin = true;
                            break;
                        case 's':
                            script_ = true;
                            break;
                        case 'n':
                            dispatch = false;
                            break;
                        case 'l':
                            options = true;
                            break;
                    }
                }
                startPos++;
            }

            // At least one of -a, -r or -s and a file argument must be present.
            if ((!(aliases || plugin || script_) || startPos >= param.Length))
            {
                Scripting.Scripting.ShowScriptError(script, "/unload: " + Language.InsufficientParameters, line);
                return;
            }

            // The rest of the line is joined back into one path with quotes stripped, so names
            // with spaces work; only its bare file name is used for matching, and a path ending in
            // a separator gives an empty name and is rejected.
            string file = String.Join(" ", param, startPos, param.Length - startPos).Replace("\"", string.Empty);
            string file_ = Path.GetFileName(file);

            if (string.IsNullOrEmpty(file_))
            {
                Scripting.Scripting.ShowScriptError(script, String.Format("/unload: " + Language.NoSuchFile0, file),
                    line);
                return;
            }

            if (aliases)
            {
                // find from loaded list
                string loadedFile = string.Empty;
                // The first loaded alias path that ends with the bare name, ignoring case, is
                // taken, so any directory given in the argument is not compared.
                foreach (string lf in Scripting.Scripting.LoadedAliases)
                {
                    if (lf.EndsWith(file_, StringComparison.OrdinalIgnoreCase))
                    {
                        loadedFile = lf;
                        break;
                    }
                }
                
                if (string.IsNullOrEmpty(loadedFile))
                {
                    Scripting.Scripting.ShowScriptError(script,
                        String.Format("/unload: " + Language.NoSuchFile0, file), line);
                    return;
                }

                // The file leaves monitoring, the byte cache and the loaded list before
                // SaveCommands, so the saved list and the reload through Scripts.Load(true) no
                // longer include it; MonitorScripts.Start at the end restarts monitoring after the
                // reload.
                MonitorScripts.RemoveFile(loadedFile);
                
                if (Scripting.Scripting.LoadedAliasesBytes.ContainsKey(loadedFile))
                {
                    Scripting.Scripting.LoadedAliasesBytes.Remove(loadedFile);
                }
                
                Scripting.Scripting.LoadedAliases.Remove(loadedFile);

                // Save scripts list to file
                Scripts.SaveCommands();

                // Load the scripts
                Scripts.Load(true);
                Scripting.Scripting.ClientMessage(String.Format(Language.UnloadedAliases0, loadedFile), window, false,
                    quiet);

                // An open alias editor, if any, is told about the unload through ExternalUnload.
                if (Options.Options.MainForm.EditAliases != null)
                {
                    Options.Options.MainForm.EditAliases.ExternalUnload(loadedFile);
                }

                MonitorScripts.Start();
            }
            else if (plugin)
            {
                if (options)
                {
                    // Find extension id from filename
                    string pTypeId = string.Empty;
                    
                    try
                    {
                        // If Path.GetExtension throws, the extension stays empty and the engine
                        // lookup below decides the outcome.
                        pTypeId = Path.GetExtension(file);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                    PluginScriptEngine engine = PluginHostv2.GetEngineFromExtension(pTypeId);
                    
                    if (engine == null)
                    {
                        Scripting.Scripting.ShowScriptError(script, "/unload: no script engine for this file type", line);
                        return;
                    }
                    
                    // An extension with no entry yet gets an empty list, so the search below finds
                    // nothing and reports no such file instead of failing on a missing key.
                    if (!PluginHostv2.LoadedPluginScripts.ContainsKey(pTypeId))
                    {
                        PluginHostv2.LoadedPluginScripts.Add(pTypeId, new CsList());
                    }

                    CsList pluginlist = PluginHostv2.LoadedPluginScripts[pTypeId];

                    string loadedFile = string.Empty;
                    
                    foreach (string lf in pluginlist)
                    {
                        if (lf.EndsWith(file_, StringComparison.OrdinalIgnoreCase))
                        {
                            loadedFile = lf;
                            break;
                        }
                    }
                    
                    if (string.IsNullOrEmpty(loadedFile))
                    {
                        Scripting.Scripting.ShowScriptError(script,
                            String.Format("/unload: " + Language.NoSuchFile0, file), line);
                        return;
                    }

                    // The saved plugin list drops the matched path, while the engine call and the
                    // message receive the argument as typed.
                    pluginlist.Remove(loadedFile);

                    // Save plugin scripts list
                    PluginHostv2.SavePluginScripts();

                    // Tell the right plugin engine to unload the file
                    PluginHostv2.SendEngineScriptUnload(file);

                    Scripting.Scripting.ClientMessage(String.Format("Unloaded plugin script '{0}'", file), window,
                        false, quiet);

                    // Only an open plugin editor working with the same engine is notified.
                    if (Options.Options.MainForm.EditPlugins != null)
                    {
                        if (Options.Options.MainForm.EditPlugins.Engine == engine)
                        {
                            Options.Options.MainForm.EditPlugins.ExternalUnload(file);
                        }
                    }
                }

                if (script_)
                {
                    // find from loaded list
                    string loadedFile = string.Empty;
                    
                    foreach (string lf in Scripting.Scripting.LoadedScripts)
                    {
                        if (lf.EndsWith(file_, StringComparison.OrdinalIgnoreCase))
                        {
                            loadedFile = lf;
                            break;
                        }
                    }
                    
                    if (string.IsNullOrEmpty(loadedFile))
                    {
                        Scripting.Scripting.ShowScriptError(script,
                            String.Format("/unload: " + Language.NoSuchFile0, file), line);
                        return;
                    }

                    MonitorScripts.RemoveFile(loadedFile);

                    if (Scripting.Scripting.LoadedScriptsBytes.ContainsKey(loadedFile))
                    {
                        Scripting.Scripting.LoadedScriptsBytes.Remove(loadedFile);
                    }

                    // The UNLOAD event is raised while the file is still in LoadedScripts and its
                    // groups still exist, before the cleanup below.
                    if (dispatch)
                    {
                        Scripting.Scripting.OnCustomEvent(loadedFile, "UNLOAD");
                    }

                    // Group names are copied into an array first so groups can be removed while
                    // looping; each group whose File matches the unloaded path through
                    // Strings.Compare is dropped.
                    string[] toRemove = new string[Scripting.Classes.Grouping.Groups.Count];
                    Scripting.Classes.Grouping.Groups.Keys.CopyTo(toRemove, 0);
                    foreach (string gName in toRemove)
                    {
                        if (Scripting.Classes.Grouping.Groups.ContainsKey(gName) && Strings.Compare(Scripting.Classes.Grouping.Groups[gName].File, loadedFile, true))
                        {
                            Scripting.Classes.Grouping.Groups.Remove(gName);
                        }
                    }

                    // Any IgnoredScripts entry for the path is removed as well.
                    if (Scripting.Scripting.IgnoredScripts.Contains(loadedFile))
                    {
                        Scripting.Scripting.IgnoredScripts.Remove(loadedFile);
                    }

                    // Removal comes before Scripts.Save so both the saved list and the reload
                    // exclude the file.
                    Scripting.Scripting.LoadedScripts.Remove(loadedFile);

                    // Save scripts list to file
                    Scripts.Save();

                    // Load the scripts
                    Scripts.Load(true);
                    Scripting.Scripting.ClientMessage(String.Format(Language.UnloadedScript0, loadedFile), window,
                        false, quiet);

                    // Open script editor and debugger windows are each told about the unload.
                    if (Options.Options.MainForm.EditScripts != null)
                    {
                        Options.Options.MainForm.EditScripts.ExternalUnload(loadedFile);
                    }

                    if (Options.Options.MainForm.DebugScripts != null)
                    {
                        Options.Options.MainForm.DebugScripts.ExternalUnload(loadedFile);
                    }
                    
                    MonitorScripts.Start();
                }
            }
        }
    }
}
