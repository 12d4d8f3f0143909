/*
 * Watches each loaded script, alias, plugin script and the fixed variable, user, nicklist and menu
 * files on disk, and asks on the UI thread whether to reload any that change. Start builds one
 * FileSystemWatcher per path, stored in Watchers. Change events, and renames onto a watched name,
 * call NotifyChange. NotifyChange queues the full path in DialogFiles and, unless a prompt batch
 * is already pending, posts one to the main form. That batch prompts for a snapshot of the queue,
 * reloads each accepted file through its editor and loader, and reposts itself if new paths
 * arrived meanwhile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using static ZensaLix.Plugins.PluginControl;

namespace ZensaLix.Utils
{
    internal static class MonitorScripts
    {
        /// <summary>
        /// Paths waiting for a reload prompt, each at most once. NotifyChange adds to it from
        /// watcher threads, and the posted batch reads and removes from it on the UI thread.
        /// </summary>
        private static readonly List<string> DialogFiles = new List<string>();
        /// <summary>
        /// While true, NotifyChange drops every event, so changes made during a pause are never
        /// queued.
        /// </summary>
        private static bool paused;

        /// <summary>
        /// Keyed by the path given to AddWatcher, ignoring case, so one file listed twice with
        /// different casing gets a single watcher.
        /// </summary>
        internal static Dictionary<string, FileSystemWatcher> Watchers = new Dictionary<string, FileSystemWatcher>((StringComparer.OrdinalIgnoreCase));
        /// <summary>
        /// True from the moment a prompt batch is posted until that batch finishes, so only one
        /// batch is queued or showing dialogs at a time.
        /// </summary>
        private static bool running;

        /// <summary>
        /// Removes a queued path; the list uses default case-sensitive equality, so the path must
        /// match the queued full path exactly.
        /// </summary>
        internal static void RemoveFile(string file)
        {
            if (DialogFiles.Contains(file))
                DialogFiles.Remove(file);
        }

        /// <summary>
        /// The flag is set before events are switched off, so NotifyChange also drops an event
        /// already in flight on another thread.
        /// </summary>
        internal static void Pause()
        {
            paused = true;
            foreach (var watcher in Watchers.Values)
                watcher.EnableRaisingEvents = false;
        }

        /// <summary>
        /// Changes made while paused raised no event, so re-enabling does not prompt for them.
        /// </summary>
        internal static void Resume()
        {
            paused = false;
            foreach (var watcher in Watchers.Values)
                watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Switches every watcher off before forgetting it. The queue of pending prompts stays, so
        /// a restart, as every script reload makes, still asks about them.
        /// </summary>
        internal static void Stop()
        {
            foreach (var watcher in Watchers.Values)
                watcher.EnableRaisingEvents = false;

            // With the dictionary empty, AddWatcher's duplicate check no longer sees the old
            // paths, so Start can watch them again.
            Watchers.Clear();
        }

        /// <summary>
        /// Calls Stop first so a restart never leaves a second watcher on a file. When monitoring
        /// is off, it returns with nothing watched and nothing queued.
        /// </summary>
        internal static void Start()
        {
            Stop();
            if (!Options.Options.MonitorScripts)
            {
                DialogFiles.Clear();
                return;
            }

            // Scripts come first, then aliases, then every plugin's script list, then the fixed
            // files. A path found in more than one list keeps the first watcher made for it,
            // because AddWatcher skips known keys.
            for (var i = 0; i < Scripting.LoadedScripts.Count; i++)
                AddWatcher(Scripting.LoadedScripts[i]);

            for (var i = 0; i < Scripting.LoadedAliases.Count; i++)
                AddWatcher(Scripting.LoadedAliases[i]);

            foreach (var list in PluginHostv2.LoadedPluginScripts.Keys)
                for (var i = 0; i < PluginHostv2.LoadedPluginScripts[list].Count; i++)
                    AddWatcher(PluginHostv2.LoadedPluginScripts[list][i]);

            AddWatcher(Scripting.VarFile);
            AddWatcher(Scripting.UsersFile);
            AddWatcher(Scripting.NicklistFile);
            AddWatcher(Scripting.StatusMenuFile);
            AddWatcher(Scripting.ChannelMenuFile);
            AddWatcher(Scripting.QueryMenuFile);
            AddWatcher(Scripting.NicklistMenuFile);
            AddWatcher(Scripting.MenubarMenuFile);
            AddWatcher(Scripting.ChannelLinkMenuFile);
            AddWatcher(Scripting.LinkMenuFile);
        }

        /// <summary>
        /// Watches the file's directory with the file name as Filter, so only that name raises
        /// events. For example, "C:\scripts\main.txt" gives Path "C:\scripts" and Filter
        /// "main.txt".
        /// </summary>
        private static void AddWatcher(string filename)
        {
            if (Watchers.ContainsKey(filename)) return;
            try
            {
                var watcher = new FileSystemWatcher
                {
                    Path = Path.GetDirectoryName(filename),
                    Filter = Path.GetFileName(filename),
                    NotifyFilter = (NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite),
                };

                // One save can raise Changed several times. NotifyChange adds a path only if it is
                // not already queued, so these collapse into one prompt while a batch is pending.
                watcher.Changed += WatcherOnChanged;
                watcher.Created += (o, e) => { };
                // e.FullPath is the name after the rename, so only a rename onto the watched path,
                // compared ignoring case, prompts.
                watcher.Renamed += (sender, e) => {

                    // When file monitoring is enabled its possible that the watcher will miss some events such as save files
                    // so we dont want it to try and reload the old filename so we should only add new file if the new name matches the old one.

                    if (Strings.Compare(filename, e.FullPath, true))
                        NotifyChange(e.FullPath);
                };
                watcher.Deleted += (o, e) => { };

                // The watcher is stored only if its construction succeeded. If the directory is
                // missing, the exception is swallowed and the path stays unwatched until a later
                // Start tries again.
                Watchers.Add(filename, watcher);
                watcher.EnableRaisingEvents = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on a watcher thread and passes on the full path, which is the watched directory
        /// joined with the file name.
        /// </summary>
        private static void WatcherOnChanged(object sender, FileSystemEventArgs e)
        {
            NotifyChange(e.FullPath);
        }

        /// <summary>
        /// Queues the path, then posts at most one prompt batch; later calls only add to the queue
        /// that the pending batch will snapshot.
        /// </summary>
        private static void NotifyChange(string fullpath)
        {
            if (paused) return;

            if (!DialogFiles.Contains(fullpath))
                DialogFiles.Add(fullpath);
            if (running) return;
            running = true;
            // BeginInvoke returns at once, so the watcher thread never waits while the modal
            // dialogs are open.
            Options.Options.MainForm.BeginInvoke((System.Windows.Forms.MethodInvoker)(() => {

                // The loop works on a copy because watcher threads may add paths to DialogFiles
                // while the dialogs are showing.
                var temp = new string[DialogFiles.Count];
                DialogFiles.CopyTo(temp);

                for (var j = 0; j < temp.Length; j++)
                {
                    var filename = temp[j];
                    // Each path gets its own Yes/No dialog; answering No reloads nothing, and the
                    // path is still removed from the queue afterwards.
                    if (RtlAwareBox.Show(string.Format(Language.ThisFileHasBeenChanged, Path.GetFileName(filename)),
                            Language.FileChanged, System.Windows.Forms.MessageBoxButtons.YesNo,
                            System.Windows.Forms.MessageBoxIcon.Asterisk) == System.Windows.Forms.DialogResult.Yes)
                    {
                        // We must first remove the file from the Scripting.LoadedScriptsBytes or else when we reload ReadFile
                        // it will load the old contents instead of from the file
                        if (Scripting.LoadedScriptsBytes.ContainsKey(filename))
                            Scripting.LoadedScriptsBytes.Remove(filename);

                        if (Scripting.LoadedAliasesBytes.ContainsKey(filename))
                            Scripting.LoadedAliasesBytes.Remove(filename);

                        if (Scripting.LoadedOtherBytes.ContainsKey(filename))
                            Scripting.LoadedOtherBytes.Remove(filename);

                        // The branches are tried in order and the first match wins. Scripts and
                        // aliases match by exact list membership; the fixed files match by
                        // case-insensitive comparison.
                        if (Scripting.LoadedScripts.Contains(filename))
                        {
                            // The open editor, if any, is handed the path through ExternalLoad
                            // before Scripts.Load(true) reloads the scripts.
                            if (Options.Options.MainForm.EditScripts != null)
                                Options.Options.MainForm.EditScripts.ExternalLoad(filename, string.Empty, -1);
                            Scripts.Load(true);
                        }
                        else if (Scripting.LoadedAliases.Contains(filename))
                        {
                            if (Options.Options.MainForm.EditAliases != null)
                                Options.Options.MainForm.EditAliases.ExternalLoad(filename, string.Empty, -1);
                            Scripts.Load(true);
                        }
                        else if (Strings.Compare(filename, Scripting.VarFile, true))
                        {
                            // Variables, users and nicklist buttons each have their own loader
                            // instead of the full Scripts.Load.
                            if (Options.Options.MainForm.EditVars != null)
                                Options.Options.MainForm.EditVars.ExternalLoad(filename, string.Empty, -1);
                            UserVariables.LoadScriptVariables(filename);
                        }
                        else if (Strings.Compare(filename, Scripting.UsersFile, true))
                        {
                            if (Options.Options.MainForm.EditUsers != null)
                                Options.Options.MainForm.EditUsers.ExternalLoad(filename, string.Empty, -1);
                            UserAccessLevels.LoadUsers(filename);
                        }
                        else if (Strings.Compare(filename, Scripting.NicklistFile, true))
                        {
                            if (Options.Options.MainForm.EditNicklistButtons != null)
                                Options.Options.MainForm.EditNicklistButtons.ExternalLoad(filename, string.Empty, -1);
                            Options.Options.LoadNicklistButtons();
                        }
                        else if (Strings.Compare(filename, Scripting.StatusMenuFile, true))
                        {
                            // Every menu file goes through the shared EditMenus editor, with the
                            // path passed as both string arguments, and then a full Scripts.Load.
                            if (Options.Options.MainForm.EditMenus != null)
                                Options.Options.MainForm.EditMenus.ExternalLoad(filename, filename, -1);
                            Scripts.Load(true);
                        }
                        else if (Strings.Compare(filename, Scripting.ChannelMenuFile, true))
                        {
                            if (Options.Options.MainForm.EditMenus != null)
                                Options.Options.MainForm.EditMenus.ExternalLoad(filename, filename, -1);
                            Scripts.Load(true);
                        }
                        else if (Strings.Compare(filename, Scripting.QueryMenuFile, true))
                        {
                            if (Options.Options.MainForm.EditMenus != null)
                                Options.Options.MainForm.EditMenus.ExternalLoad(filename, filename, -1);
                            Scripts.Load(true);
                        }
                        else if (Strings.Compare(filename, Scripting.NicklistMenuFile, true))
                        {
                            if (Options.Options.MainForm.EditMenus != null)
                                Options.Options.MainForm.EditMenus.ExternalLoad(filename, filename, -1);
                            Scripts.Load(true);
                        }
                        else if (Strings.Compare(filename, Scripting.MenubarMenuFile, true))
                        {
                            if (Options.Options.MainForm.EditMenus != null)
                                Options.Options.MainForm.EditMenus.ExternalLoad(filename, filename, -1);
                            Scripts.Load(true);
                        }
                        else if (Strings.Compare(filename, Scripting.ChannelLinkMenuFile, true))
                        {
                            if (Options.Options.MainForm.EditMenus != null)
                                Options.Options.MainForm.EditMenus.ExternalLoad(filename, filename, -1);
                            Scripts.Load(true);
                        }
                        else if (Strings.Compare(filename, Scripting.LinkMenuFile, true))
                        {
                            if (Options.Options.MainForm.EditMenus != null)
                                Options.Options.MainForm.EditMenus.ExternalLoad(filename, filename, -1);
                            Scripts.Load(true);
                        }
                    }
                }

                // Only the snapshot's paths are removed, so paths queued during the dialogs stay.
                // A repeat event for a snapshot path found it already queued, so it is removed
                // here without a second prompt.
                foreach (var done in temp)
                    DialogFiles.Remove(done);
                // running must be cleared before the call below, or NotifyChange would return at
                // its running check and the leftover paths would wait for the next file event.
                running = false;
                if (DialogFiles.Count > 0)
                    NotifyChange(DialogFiles[0]);

            }));
        }
    }
}
