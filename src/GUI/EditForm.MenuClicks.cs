/*
 * Handles the editor window's menu commands: unloading, loading, reloading, saving, restoring,
 * creating, renaming and deleting script, alias and plugin files, plus toggling editor options.
 * Each tree node in treeView1 carries a file path as its Name, and the edit box in
 * splitContainer1.Panel2 with the same name holds that file's text. The file handlers keep the
 * tree, the panel, initFiles, history and LoadedList in step with each other. Loading and
 * unloading go through Scripting.ExecuteAlias with a command chosen by editType. Option toggles
 * flip a flag in Options.Options, write it to the "Misc" config section and mirror it on the menu
 * check mark.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using NHunspell;
using ZensaLix.Properties;
using Color = System.Drawing.Color;

namespace ZensaLix.GUI
{
    sealed partial class EditForm : SavedWindow
    {
        /// <summary>
        /// Closes every open file except the one whose name matches selectedItem, after a
        /// confirmation that states how many files will close. The tree nodes are copied to an
        /// array first because the second loop removes nodes from treeView1.Nodes while walking
        /// them. Example: with four files open and one selected, count is 3 and the prompt shows 3;
        /// with only the selected file open, count is 0 and nothing happens.
        /// </summary>
        private void UnloadAllActiveClick(object sender, EventArgs e)
        {
            var nodes = new TreebarNode[treeView1.Nodes.Count];
            treeView1.Nodes.CopyTo(nodes, 0);
            var count = 0;

            foreach (var node in nodes)
            {
                if (selectedItem != null && Strings.Compare(node.Name, selectedItem.Name, true))
                    continue;
                count++;
            }

            // A zero count returns before any prompt is shown, and any answer other than OK also
            // aborts.
            if (count == 0 || RtlAwareBox.Show(this, string.Format(Language.AreYouSureUnload0Scripts, count), Language.Warning,
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK) return;

            // Keeps the selected node's position so that the node now at that index can be
            // selected after the removals; 0 when nothing is selected.
            var sIndex = treeView1.SelectedNode != null ? treeView1.SelectedNode.Index : 0;
            // unloadedScripts is rebuilt from this run only, so RestoreMenuItemClick reopens just
            // the files closed here.
            unloadedScripts.Clear();
            foreach (var node in nodes)
            {
                if (selectedItem != null && Strings.Compare(node.Name, selectedItem.Name, true))
                    continue;

                // Only files in LoadedList are unloaded and added to the recent list; files that
                // are merely open in the editor are just closed.
                if (LoadedList.Contains(node.Name))
                {
                    InsertRecent(node.Name);
                    if (!unloadedScripts.Contains(node.Name)) unloadedScripts.Add(node.Name);
                    // The unload command's flag depends on editType, and other edit types send no
                    // unload command.
                    switch (editType)
                    {
                        case EditType.Script:
                            Scripting.ExecuteAlias("/!.unload -rs " + node.Name, WindowControl.SelectedWindow, null, 0, false, false);
                            break;

                        case EditType.Plugins:
                            Scripting.ExecuteAlias("/!.unload -rl " + node.Name, WindowControl.SelectedWindow, null, 0, false, false);
                            break;

                        case EditType.Command:
                            Scripting.ExecuteAlias("/!.unload -a " + node.Name, WindowControl.SelectedWindow, null, 0, false, false);
                            break;
                    }
                }

                // The node's Tag holds its edit box; taking it off the panel is what lets the
                // panel count reach zero further down.
                var box = node.Tag as MetaCustomRichTextBox;
                if (splitContainer1.Panel2.Controls.Contains(box))
                    splitContainer1.Panel2.Controls.Remove(box);

                if (initFiles.Contains(node.Name))
                    initFiles.Remove(node.Name);

                if (history.Contains(node.Name))
                    history.Remove(node.Name);

                if (treeView1.Nodes.Contains(node))
                    treeView1.Nodes.Remove(node);
            }

            // A single remaining node is selected; otherwise the old index is reused if still in
            // range, e.g. old index 2 with three nodes left selects the third node, but with two
            // nodes left no node is reselected.
            if (treeView1.Nodes.Count == 1)
            {
                treeView1.SelectedNode = treeView1.Nodes[0];
            }
            else if (sIndex > -1 && treeView1.Nodes.Count > 0 && sIndex < treeView1.Nodes.Count)
            {
                treeView1.SelectedNode = treeView1.Nodes[sIndex];
            }

            // when there are not scripts loaded after process state new tab
            if (splitContainer1.Panel2.Controls.Count == 0)
                NewMenuItemClick(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows a multi-select file dialog that starts in the folder of the selected node's file,
        /// or in scriptDir when nothing is selected. In plugin mode the filter is built from the
        /// engine's name and extension. Each chosen file is passed to LoadFile.
        /// </summary>
        private void LoadMenuItemClick(object sender, EventArgs e)
        {
            var files = EventHandlers.Choose.SelectMultiFile(MainForm.GetTopForm(this),
                    treeView1.SelectedNode != null ? Path.GetDirectoryName(treeView1.SelectedNode.Name) : scriptDir,
                    editType == EditType.Plugins ? engine.Name + " (*" + engine.Extension + ")|*" + engine.Extension : Language.op32x45x102);

            if (files.Length == 0) return;

            foreach (var file in files)
            {
                // Paths that no longer exist on disk are skipped without a message.
                if (!File.Exists(file)) continue;
                LoadFile(file);
            }
        }

        /// <summary>
        /// Reloads each selected node that is in LoadedList; only script and plugin modes are
        /// handled. The title timer is stopped and its message cleared during the loop, then "File
        /// was reloaded" is shown and the timer restarted. Plugins are reloaded through an alias
        /// command, while scripts get the UNLOAD, START and LOAD custom events raised in that
        /// order.
        /// </summary>
        private void ReLoadMenuItemClick(object sender, EventArgs e)
        {
            if (editType != EditType.Script && editType != EditType.Plugins) return;

            timer.Stop();
            timerString = string.Empty;
            UpdateTitle();
            // The loop works on a snapshot array of the current selection.
            foreach (var node in treeView1.SelectedNodes.ToArray())
            {
                if (!LoadedList.Contains(node.Name)) continue;
                if (initFiles.Contains(node.Name))
                    initFiles.Remove(node.Name);

                if (editType == EditType.Plugins)
                {
                    Scripting.ExecuteAlias("/!.reload -rl " + node.Name, WindowControl.SelectedWindow, null, 0, false, false);
                }
                else
                {
                    Scripting.OnCustomEvent(node.Name, "UNLOAD");
                    Scripting.OnCustomEvent(node.Name, "START");
                    Scripting.OnCustomEvent(node.Name, "LOAD");
                }
            }
            timerString = "File was reloaded";
            UpdateTitle();
            timer.Start();
        }

        /// <summary>
        /// Saves the selected nodes in script, alias and plugin modes, or selectedItem alone in
        /// other modes. For each selected node it finds the panel control with the same name,
        /// ignoring case; a file not yet on disk goes through SaveAs and an existing one through
        /// SaveFile. A failed save only ends the search for that node, so later nodes are still
        /// tried.
        /// </summary>
        private void SaveMenuItemClick(object sender, EventArgs e)
        {
            if (selectedItem == null) return;
            var hasSaved = false;
            if (editType == EditType.Script || editType == EditType.Command || editType == EditType.Plugins)
            {
                foreach (var nodeToSave in (treeView1.SelectedNodes))
                {
                    for (var i = 0; i < splitContainer1.Panel2.Controls.Count; i++)
                    {
                        if (!Strings.Compare(splitContainer1.Panel2.Controls[i].Name, nodeToSave.Name, true)) continue;
                        if (!((editType == EditType.Script || editType == EditType.Command || editType == EditType.Plugins) && !File.Exists(nodeToSave.Name) ?
                        SaveAs(splitContainer1.Panel2.Controls[i] as MetaCustomRichTextBox) :
                        SaveFile(splitContainer1.Panel2.Controls[i] as MetaCustomRichTextBox))) break;

                        hasSaved = true;
                        break;
                    }
                }
            }
            else
            {
                hasSaved = SaveFile(selectedItem);
            }


            // Nothing more happens unless at least one save succeeded; then non-plugin modes call
            // Scripts.Load(true) and the shared edited flag is cleared.
            if (!hasSaved) return;

            if (editType != EditType.Plugins)
                Scripts.Load(true);

            if (CustomRichTextBox.IsEdited)
                CustomRichTextBox.IsEdited = false;
        }

        /// <summary>
        /// When the last unload-all closed nothing, reopens only the first entry of LastList;
        /// otherwise reopens every file recorded in unloadedScripts. With both lists empty nothing
        /// happens.
        /// </summary>
        private void RestoreMenuItemClick(object sender, EventArgs e)
        {
            if (unloadedScripts.Count == 0 && LastList.Count > 0)
            {
                LoadFile(LastList[0]);
                return;
            }

            for (var i = 0; i < unloadedScripts.Count; i++)
                LoadFile(unloadedScripts[i]);
        }

        private void ExitMenuItemClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens a new empty file in the editor. In script and alias modes the folder and extension
        /// come from the selected file when there is one, otherwise scriptDir and ".ini" stay;
        /// plugin mode uses the engine's extension. The name is "aliases" in alias mode and
        /// "script" otherwise, plus the first counter from 1 that matches no file on disk and no
        /// open edit box, e.g. with script1.ini on disk and script2.ini open, script3.ini is
        /// chosen.
        /// </summary>
        private void NewMenuItemClick(object sender, EventArgs e)
        {
            var fileExt = ".ini";
            var dir = scriptDir;
            if (editType == EditType.Script || editType == EditType.Command)
            {
                if (selectedItem != null)
                {
                    // Exceptions from the Path calls are swallowed, leaving the default folder or
                    // extension in place.
                    try
                    {
                        dir = Path.GetDirectoryName(selectedItem.Name);
                    }
                    catch { }
                    try
                    {
                        fileExt = Path.GetExtension(selectedItem.Name);
                    }
                    catch { }
                }
            }
            else if (editType == EditType.Plugins)
            {
                fileExt = engine.Extension;
            }
            var count = 1;
            string fileName;
            for (; ; )
            {
                switch (editType)
                {
                    case EditType.Command:
                        fileName = Files.Combine(dir, @"aliases" + count + fileExt);
                        break;

                    case EditType.Plugins:
                        fileName = Files.Combine(dir, @"script" + count + fileExt);
                        break;

                    default:
                        fileName = Files.Combine(dir, @"script" + count + fileExt);
                        break;
                }

                if (!File.Exists(fileName) && !splitContainer1.Panel2.Controls.ContainsKey(fileName)) break;
                count++;
            }


            AddEditBox(fileName, fileName);

            // Removing before adding keeps a single initFiles entry for the path, placed at the
            // end.
            if (initFiles.Contains(fileName))
                initFiles.Remove(fileName);

            initFiles.Add(fileName);
            // The new box is found in the panel by the file name used as its key.
            LoadFile(splitContainer1.Panel2.Controls[fileName] as MetaCustomRichTextBox);
            CustomRichTextBox.Focus();
        }

        /// <summary>
        /// Saves selectedItem under a new name; non-plugin modes then call Scripts.Load(true) only
        /// if SaveAs reports success.
        /// </summary>
        private void SaveAsMenuItemClick(object sender, EventArgs e)
        {
            if (selectedItem == null) return;

            if (SaveAs(selectedItem) && editType != EditType.Plugins) Scripts.Load(true);
        }

        /// <summary>
        /// Renames the selected file: asks for a new base name, copies the old file to the new path
        /// with the old extension, moves each record keyed by the old path to the new one, saves
        /// the lists, updates the node and edit box, reloads, and deletes the old file last. The
        /// copy comes first, so a failed copy stops the rename before any record changes.
        /// </summary>
        private void RenameMenuItemClick(object sender, EventArgs e)
        {
            if (selectedItem == null) return;

            using (var popup = new Popup(this, Language.Rename, Language.File, Path.GetFileNameWithoutExtension(selectedItem.Name), "e"))
            {
                MainForm.Popup = popup;
                if (MainForm.Popup.ShowDialog(MainForm.GetTopForm(this)) != DialogResult.OK) return;
            }

            // The entered name is read from Options.Options.MainForm.PopupString after the dialog
            // closes; an empty or whitespace-only entry aborts.
            if (string.IsNullOrEmpty(Options.Options.MainForm.PopupString.TrimStart())) return;

            var oldFile = selectedItem.Name;
            var folder = Path.GetDirectoryName(oldFile);
            // Without a folder part in the old path no new path is built and the rename stops.
            if (string.IsNullOrEmpty(folder)) return;
            // Leading whitespace and every "/" are removed from the entered name, e.g. "
            // my/script" becomes "myscript" followed by the old extension.
            var newFile = Files.Combine(folder, Options.Options.MainForm.PopupString.TrimStart().Replace("/", string.Empty) + Path.GetExtension(selectedItem.Name));
            // When the old file is not on disk no copy is made and only the records are renamed.
            if (File.Exists(oldFile) && !Files.CopyFile(oldFile, newFile)) return;

            switch (editType)
            {
                // A scroll position record moves to the new path reset to three zeros; if the old
                // path had none, an existing entry for the new path is reset instead.
                case EditType.Script:
                    {
                        if (Scripting.ScriptsScrollPos.ContainsKey(oldFile))
                        {
                            Scripting.ScriptsScrollPos.Remove(oldFile);
                            if (!Scripting.ScriptsScrollPos.ContainsKey(newFile))
                                Scripting.ScriptsScrollPos.Add(newFile, new[] { 0, 0, 0 });
                        }
                        else
                        {
                            if (Scripting.ScriptsScrollPos.ContainsKey(newFile)) Scripting.ScriptsScrollPos[newFile] = new[] { 0, 0, 0 };
                        }
                        break;
                    }
                case EditType.Command:
                    {
                        if (Scripting.AliasScrollPos.ContainsKey(oldFile))
                        {
                            Scripting.AliasScrollPos.Remove(oldFile);
                            if (!Scripting.AliasScrollPos.ContainsKey(newFile))
                                Scripting.AliasScrollPos.Add(newFile, new[] { 0, 0, 0 });
                        }
                        else
                        {
                            if (Scripting.AliasScrollPos.ContainsKey(newFile)) Scripting.AliasScrollPos[newFile] = new[] { 0, 0, 0 };
                        }
                        break;
                    }
            }

            if (editType == EditType.Script)
            {
                // A script ignored under its old name stays ignored under the new one; otherwise
                // any ignored entry for the new path is removed.
                if (Scripting.IgnoredScripts.Contains(oldFile))
                {
                    Scripting.IgnoredScripts.Remove(oldFile);
                    if (!Scripting.IgnoredScripts.Contains(newFile))
                        Scripting.IgnoredScripts.Add(newFile);
                }
                else
                {
                    if (Scripting.IgnoredScripts.Contains(newFile))
                        Scripting.IgnoredScripts.Remove(newFile);
                }
                // Cached bytes are dropped for both paths, so the renamed file has no cached entry
                // under either name.
                if (Scripting.LoadedScriptsBytes.ContainsKey(oldFile))
                {
                    Scripting.LoadedScriptsBytes.Remove(oldFile);
                }
                if (Scripting.LoadedScriptsBytes.ContainsKey(newFile))
                {
                    Scripting.LoadedScriptsBytes.Remove(newFile);
                }
            }
            else if (editType == EditType.Command)
            {
                if (Scripting.LoadedAliasesBytes.ContainsKey(oldFile))
                {
                    Scripting.LoadedAliasesBytes.Remove(oldFile);
                }
                if (Scripting.LoadedAliasesBytes.ContainsKey(newFile))
                {
                    Scripting.LoadedAliasesBytes.Remove(newFile);
                }
            }

            // Any entry for the new path is removed first so the old entry's slot can take the new
            // path without a duplicate, e.g. an old path at index 2 is replaced in place at index
            // 2. Plugin mode leaves LoadedList alone but still uses index below.
            if (LoadedList.Contains(newFile))
            {
                LoadedList.Remove(newFile);
            }
            var index = LoadedList.GetIndex(oldFile);
            if (index > -1 && editType != EditType.Plugins)
            {
                LoadedList.Remove(oldFile);
                LoadedList.Insert(index, newFile);
            }

            // initFiles gets the new path at its end, while history keeps the entry at its old
            // position.
            if (initFiles.Contains(oldFile))
            {
                initFiles.Remove(oldFile);
                initFiles.Add(newFile);
            }

            var historyIndex = history.GetIndex(oldFile);
            if (historyIndex > -1)
            {
                history.Remove(oldFile);
                history.Insert(historyIndex, newFile);
            }

            // Writes the updated lists: alias mode saves commands, plugin mode saves nothing, and
            // other modes call Scripts.Save.
            switch (editType)
            {
                case EditType.Command:
                    Scripts.SaveCommands();
                    break;
                case EditType.Plugins:
                    break;
                default:
                    Scripts.Save();
                    break;
            }

            var fileName = Path.GetFileNameWithoutExtension(newFile);
            // The node text keeps the star prefix while the open text has unsaved edits.
            treeView1.SelectedNode.Text = (CustomRichTextBox.IsEdited ? Resources.Star : string.Empty) + fileName;
            treeView1.SelectedNode.Name = newFile;
            selectedItem.Name = newFile;
            UpdateTitle();
            // The plugin is unloaded by its old path and loaded again; the new path is passed only
            // when the old path was in LoadedList.
            if (editType == EditType.Plugins)
            {
                Scripting.ExecuteAlias("/!.unload -rl " + oldFile, WindowControl.SelectedWindow, null, 0, false, false);
                Scripting.ExecuteAlias("/!.load -rl" + (index > -1 ? " " + newFile : " "), WindowControl.SelectedWindow, null, 0, false, false);
            }
            else
            {
                Scripts.Load(true);
            }

            // Deleting the old file comes last; a failure is only logged, and the renamed copy
            // remains.
            try
            {
                File.Delete(oldFile);
            }
            catch (Exception ex)
            {
                Tools.SDebug("Delete file: " + ex.Message);
            }
        }

        /// <summary>
        /// In modes other than script, alias and plugin, moves selectedItem's file to the recycle
        /// bin, asking first only when the file exists and the editor holds text, then reloads the
        /// menu in menu mode or the item list otherwise. In script, alias and plugin modes it asks
        /// once, then for each selected node sends an unload command, removes its tree node, edit
        /// box and list entries, and moves its file to the recycle bin.
        /// </summary>
        private void DeleteMenuItemClick(object sender, EventArgs e)
        {
            if (editType != EditType.Script && editType != EditType.Command && editType != EditType.Plugins)
            {
                if (File.Exists(selectedItem.Name) && !string.IsNullOrEmpty(CustomRichTextBox.RealText) &&
                    RtlAwareBox.Show(this, string.Format(Language.AreYouSureYouWantToDelete0, selectedItem.Name), Language.Warning,
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK) return;

                if (editType == EditType.Menu)
                {
                    if (!FileOperation.MoveToRecycleBin(selectedItem.Name)) return;
                    LoadMenu();
                    return;
                }

                if (!FileOperation.MoveToRecycleBin(selectedItem.Name)) return;
                LoadItems();
                return;
            }

            if (RtlAwareBox.Show(this, string.Format(Language.AreYouSureDeleteSelectedScripts), Language.Warning,
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK) return;

            var sIndex = treeView1.SelectedNode != null ? treeView1.SelectedNode.Index : 0;
            foreach (var node in treeView1.SelectedNodes.ToArray())
            {
                // Plugin nodes are always sent an unload command; script and alias nodes only when
                // they are in LoadedList.
                if (editType == EditType.Plugins || LoadedList.Contains(node.Name))
                {
                    switch (editType)
                    {
                        case EditType.Script:
                            Scripting.ExecuteAlias("/!.unload -rs " + node.Name, WindowControl.SelectedWindow, null, 0, false, false);
                            break;

                        case EditType.Plugins:
                            Scripting.ExecuteAlias("/!.unload -rl " + node.Name, WindowControl.SelectedWindow, null, 0, false, false);
                            break;

                        case EditType.Command:
                            Scripting.ExecuteAlias("/!.unload -a " + node.Name, WindowControl.SelectedWindow, null, 0, false, false);
                            break;
                    }
                }

                if (treeView1.Nodes.ContainsKey(node.Name))
                    treeView1.Nodes.Remove(treeView1.Nodes[node.Name]);

                if (splitContainer1.Panel2.Controls.ContainsKey(node.Name))
                    splitContainer1.Panel2.Controls.Remove(splitContainer1.Panel2.Controls[node.Name]);

                if (initFiles.Contains(node.Name))
                    initFiles.Remove(node.Name);

                if (history.Contains(node.Name))
                    history.Remove(node.Name);

                // The recycle bin result is not checked here, so the editor entries are removed
                // whether or not the move succeeds.
                FileOperation.MoveToRecycleBin(node.Name);
            }

            // Same reselection rule as in UnloadAllActiveClick, using the index saved before the
            // loop.
            if (treeView1.Nodes.Count == 1)
            {
                treeView1.SelectedNode = treeView1.Nodes[0];
            }
            else if (sIndex > -1 && treeView1.Nodes.Count > 0 && sIndex < treeView1.Nodes.Count)
            {
                treeView1.SelectedNode = treeView1.Nodes[sIndex];
            }

            // when there are not scripts loaded after process state new tab
            if (splitContainer1.Panel2.Controls.Count == 0)
                NewMenuItemClick(this, EventArgs.Empty);
        }

        /// <summary>
        /// Opens the editor font dialog modelessly, passing fixed values "Verdana", 9 and
        /// FontStyle.Regular along with the current EditFormFont, size and style.
        /// </summary>
        private void ChangeFontMenuItemClick(object sender, EventArgs e)
        {
            var f = new CustomFontDialog(MainForm.GetTopForm(this), null, CustomFontDialog.FontDialogType.Editform, true, false, "Verdana", 9, FontStyle.Regular, EditFormFont,
                EditFormFontSize, EditFormFontStyle);
            f.Show(MainForm.GetTopForm(this));
        }

        private void ScriptingWikiClick(object sender, EventArgs e)
        {
            // Opens the scripting wiki page through Files.OpenLink.
            Files.OpenLink("https://dev.example/projects/editor/wiki/Scripting");
        }

        private void MediaPlayerTagsClick(object sender, EventArgs e)
        {
            Tools.ShowMediaTags(this);
        }

        private void SystemVariablesClick(object sender, EventArgs e)
        {
            Tools.ShowSyinfoDialog(this);
        }

        /// <summary>
        /// Each option toggle from here on follows one pattern: flip the flag, save it as text
        /// under its key in the "Misc" config section, then sync the menu check mark. Some keys
        /// differ from the property names, e.g. BackupScriptsOnSave is stored as "BackupScripts".
        /// </summary>
        private void InitScriptsWarningClick(object sender, EventArgs e)
        {
            Options.Options.InitScriptsWarning = !Options.Options.InitScriptsWarning;
            Files.SaveConfig("Misc", "InitScriptsWarning", Options.Options.InitScriptsWarning.ToString());
            initScriptsWarning.Checked = Options.Options.InitScriptsWarning;
        }

        private void SaveScriptsWarningClick(object sender, EventArgs e)
        {
            Options.Options.SaveScriptsWarning = !Options.Options.SaveScriptsWarning;
            Files.SaveConfig("Misc", "SaveScriptsWarning", Options.Options.SaveScriptsWarning.ToString());
            saveScriptsWarning.Checked = Options.Options.SaveScriptsWarning;
        }

        private void MonitorFileChangesOnClick(object sender, EventArgs e)
        {
            Options.Options.MonitorScripts = !Options.Options.MonitorScripts;
            Files.SaveConfig("Misc", "MonitorScripts", Options.Options.MonitorScripts.ToString());
            monitorFileChanges.Checked = Options.Options.MonitorScripts;
            // MonitorScripts.Start is called on every toggle, whether the option was switched on
            // or off.
            MonitorScripts.Start();
        }

        private void IdentifierWarningClick(object sender, EventArgs e)
        {
            Options.Options.IdentifierWarning = !Options.Options.IdentifierWarning;
            Files.SaveConfig("Misc", "IdentifierWarning", Options.Options.IdentifierWarning.ToString());
            identifierWarning.Checked = Options.Options.IdentifierWarning;
        }

        private void BackupFilesOnSaveClick(object sender, EventArgs e)
        {
            Options.Options.BackupScriptsOnSave = !Options.Options.BackupScriptsOnSave;
            Files.SaveConfig("Misc", "BackupScripts", Options.Options.BackupScriptsOnSave.ToString());
            backupFilesOnSave.Checked = Options.Options.BackupScriptsOnSave;
        }

        private void BracketCheckOnExitClick(object sender, EventArgs e)
        {
            Options.Options.BracketCheckOnExit = !Options.Options.BracketCheckOnExit;
            Files.SaveConfig("Misc", "BracketCheckScripts", Options.Options.BracketCheckOnExit.ToString());
            bracketCheckOnExit.Checked = Options.Options.BracketCheckOnExit;
        }

        private void FindSelectionClick(object sender, EventArgs e)
        {
            Options.Options.FindSelection = !Options.Options.FindSelection;
            Files.SaveConfig("Misc", "FindSelection", Options.Options.FindSelection.ToString());
            findSelection.Checked = Options.Options.FindSelection;
        }

        private void CycleSearchOnClick(object sender, EventArgs e)
        {
            Options.Options.CycleSearchResults = !Options.Options.CycleSearchResults;
            Files.SaveConfig("Misc", "CycleSearchResults", Options.Options.CycleSearchResults.ToString());
            cycleSearch.Checked = Options.Options.CycleSearchResults;
        }

        /// <summary>
        /// The new setting is pushed to every open edit box: its edit control's line numbers, and
        /// the visibility of its second child control when it has at least two. The foreach cast
        /// expects every panel control to be a MetaCustomRichTextBox.
        /// </summary>
        private void LineNumbersClick(object sender, EventArgs e)
        {
            Options.Options.LineNumbers = !Options.Options.LineNumbers;
            Files.SaveConfig("Misc", "ShowLinenumbers", Options.Options.LineNumbers.ToString());
            showLineNumbers.Checked = Options.Options.LineNumbers;
            foreach (MetaCustomRichTextBox editBox in splitContainer1.Panel2.Controls)
            {
                if (editBox.EditControl != null)
                    editBox.EditControl.ShowLineNumbers = Options.Options.LineNumbers;

                if (editBox.Controls.Count >= 2)
                    editBox.Controls[1].Visible = Options.Options.LineNumbers;
            }
            // The backdrop uses the line-number background while line numbers are on and a fixed
            // light grey otherwise.
            splitContainer1.BackColor = Options.Options.LineNumbers ? ColorOptions.GetColor(ColorOptions.LineNumbers.Background) : Color.FromArgb(233, 233, 233);
        }

        private void ShowIndentLinesClick(object sender, EventArgs e)
        {
            Options.Options.ShowIndentLines = !Options.Options.ShowIndentLines;
            Files.SaveConfig("Misc", "ShowIndentLines", Options.Options.ShowIndentLines.ToString());
            showIndentLines.Checked = Options.Options.ShowIndentLines;
            // Pushes the new indent-line setting to the edit control of every open edit box.
            foreach (MetaCustomRichTextBox editBox in splitContainer1.Panel2.Controls)
            {
                if (editBox.EditControl != null)
                    editBox.EditControl.ShowIndentLines = Options.Options.ShowIndentLines;
            }
        }

        /// <summary>
        /// The window stays on top when this option is set or when Strings.CheckTopMost returns
        /// true for the main form's options.
        /// </summary>
        private void AlwaysOnTopClick(object sender, EventArgs e)
        {
            Options.Options.ScriptsAlwaysOnTop = !Options.Options.ScriptsAlwaysOnTop;
            Files.SaveConfig("Misc", "ScriptsAlwaysOnTop", Options.Options.ScriptsAlwaysOnTop.ToString());
            alwaysOnTop.Checked = Options.Options.ScriptsAlwaysOnTop;
            TopMost = Options.Options.ScriptsAlwaysOnTop || Strings.CheckTopMost(Options.Options.MainForm);
        }

        private void ShowOnDesktopClick(object sender, EventArgs e)
        {
            // ToggleDesktop changes the desktop setting, and the check mark is read back from
            // Options.Options.ScriptsDesktop afterwards.
            ToggleDesktop();
            showOnDesktop.Checked = Options.Options.ScriptsDesktop;
        }

        /// <summary>
        /// Runs a bracket check on the current editor, only in script, alias, menu and nicklist
        /// button modes. An error code of 0 shows nothing; any other code shows a warning that
        /// includes errorCount.
        /// </summary>
        private void CheckBracketsClick(object sender, EventArgs e)
        {
            if (CustomRichTextBox == null) return;
            if (editType != EditType.Script && editType != EditType.Command && editType != EditType.Menu && editType != EditType.NicklistButtons) return;
            CustomRichTextBox.Focus();

            GetCheckBrackets(CustomRichTextBox, true, out var errorCode, out var errorCount, out var unchanged);

            if (errorCode == 0)
                return;

            RtlAwareBox.Show(this, string.Format(Language.ThereSeemsToBe, errorCount), Language.BracketError,
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
