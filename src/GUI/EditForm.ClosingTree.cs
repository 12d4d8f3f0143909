/*
 * Handles the lifecycle and tree-panel behaviour of the editor form for scripts, commands, menus,
 * plugins and single-file lists. On closing it may veto the close, save pages that changed only
 * through bracket checking, run LOAD and START events for newly initialised scripts, and write
 * caret and scroll positions, search history and the last selection into config.ini in one pass.
 * The tree's selection handler keeps a most-recent-first history list, which the Ctrl+Tab handling
 * in ProcessCmdKey rotates to switch between pages. The context menu is rebuilt on each opening
 * from the edit type and the load state of the selected node. Drag-and-drop reorders nodes and
 * rebuilds LoadedList from the tree before saving and reloading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.GUI
{
    internal sealed partial class EditForm : SavedWindow
    {
        /// <summary>
        /// The close has two phases: persistence runs before base.OnClosing, and clearing
        /// MainForm's reference runs only if nothing cancelled the close.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // When CheckModified returns true with the warning option on, the close is cancelled
            // and nothing below is saved or written to config.ini.
            if (Options.Options.SaveScriptsWarning && CheckModified())
            {
                e.Cancel = true;
            }
            else
            {
                // NicklistButtons passes this test but has no case in the switch below, so with
                // BracketCheckOnExit on, no bracket save happens for it here.
                if (Options.Options.BracketCheckOnExit && (editType == EditType.Script || editType == EditType.Command || editType == EditType.Menu || editType == EditType.NicklistButtons))
                {
                    switch (editType)
                    {
                        case EditType.Menu:
                        {
                            // Menu pages are matched by the node's display Text, while script and
                            // command pages below are matched by the node Name.
                            for (int i = 0; i < treeView1.Nodes.Count; i++)
                            {
                                string s = treeView1.Nodes[i].Text;
                                var mcrtb = FindPage(s);
                                // Pages the user has edited are skipped here, so a bracket check
                                // on exit never saves over unsaved user edits.
                                if (mcrtb != null && !mcrtb.IsEdited)
                                {
                                    // The last out value reports whether the bracket check left
                                    // the text as it was; only when it did not is the page saved.
                                    GetCheckBrackets(mcrtb, false, out _, out _, out bool unchanged);
                                    if (!unchanged) SaveMenu(s);
                                }
                            }

                            break;
                        }
                        case EditType.Script:
                        {
                            for (int i = 0; i < treeView1.Nodes.Count; i++)
                            {
                                string s = treeView1.Nodes[i].Name;
                                var rtb = GetRichTextBox(s);
                                // File.Exists limits the save to pages already on disk, so an
                                // unsaved new page is not written just because its brackets were
                                // adjusted.
                                if (rtb != null && !rtb.IsEdited && File.Exists(s))
                                {
                                    GetCheckBrackets(rtb, false, out _, out _, out bool unchanged);
                                    if (!unchanged) SaveScript(GetMetaCustomRichTextBox(s), true);
                                }
                            }

                            break;
                        }
                        case EditType.Command:
                        {
                            for (int i = 0; i < treeView1.Nodes.Count; i++)
                            {
                                string s = treeView1.Nodes[i].Name;
                                var rtb = GetRichTextBox(s);
                                if (rtb != null && !rtb.IsEdited && File.Exists(s))
                                {
                                    GetCheckBrackets(rtb, false, out _, out _, out bool unchanged);
                                    if (!unchanged) SaveScript(GetMetaCustomRichTextBox(s), true);
                                }
                            }

                            break;
                        }
                    }
                }
                else if (editType == EditType.NicklistButtons && CustomRichTextBox != null && !CustomRichTextBox.IsEdited && File.Exists(file))
                {
                    GetCheckBrackets(CustomRichTextBox, false, out _, out _, out bool unchanged);
                    if (!unchanged) SaveFile(GetMetaCustomRichTextBox(file));
                }

                // InitScripts returns at once unless this is the script editor, so calling it for
                // every edit type is harmless.
                InitScripts();

                // readError is passed to Files.SaveConfig at the end, so the save can take into
                // account that the original file was not read.
                List<string> content = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out bool readError);
                if (editType == EditType.Script)
                {
                    for (int i = 0; i < treeView1.Nodes.Count; i++)
                    {
                        string key = treeView1.Nodes[i].Name;
                        var rtb = GetRichTextBox(key);
                        if (rtb != null)
                        {
                            // Each entry stores three numbers in a fixed order: caret index,
                            // vertical scroll, horizontal scroll.
                            int[] val = { rtb.SelectionStart, rtb.VerticalScrollPos, rtb.HorizontalScrollPos };
                            // The entry is added if the key is missing and overwritten if present,
                            // so a path is stored at most once.
                            if (!Scripting.ScriptsScrollPos.ContainsKey(key)) Scripting.ScriptsScrollPos.Add(key, val);
                            else Scripting.ScriptsScrollPos[key] = val;
                        }
                    }
                    // The whole ScriptsScrollPos dictionary is serialised, so entries for scripts
                    // no longer in the tree are kept as well.
                    Ini.WriteIni(content, "Misc", "LastScriptScrollPos", Scripts.SaveScriptsScrollPos());
                }
                else if (editType == EditType.Command)
                {
                    for (int i = 0; i < treeView1.Nodes.Count; i++)
                    {
                        string key = treeView1.Nodes[i].Name;
                        var rtb = GetRichTextBox(key);
                        if (rtb != null)
                        {
                            int[] val = { rtb.SelectionStart, rtb.VerticalScrollPos, rtb.HorizontalScrollPos };
                            if (!Scripting.AliasScrollPos.ContainsKey(key)) Scripting.AliasScrollPos.Add(key, val);
                            else Scripting.AliasScrollPos[key] = val;
                        }
                    }
                    Ini.WriteIni(content, "Misc", "LastAliasScrollPos", Scripts.SaveAliasScrollPos());
                }
                else if (editType == EditType.Menu)
                {
                    for (int i = 0; i < treeView1.Nodes.Count; i++)
                    {
                        var mcrtb = FindPage(treeView1.Nodes[i].Text);
                        // Menu pages use the node index as the slot in LastEditScrollPos, so the
                        // slot follows tree order rather than the menu name.
                        if (mcrtb != null) Options.Options.LastEditScrollPos[i] = new[] { mcrtb.SelectionStart, mcrtb.VerticalScrollPos, mcrtb.HorizontalScrollPos };
                    }
                    Ini.WriteIni(content, "Misc", "LastEditScrollPos", Options.Options.SaveEditScrollPos());
                }
                else if (CustomRichTextBox != null)
                {
                    // Each single-file edit type has a fixed slot in LastEditScrollPos; types not
                    // listed in the switch keep pos at 0.
                    int pos = 0;
                    switch (editType)
                    {
                        case EditType.Vars:
                            pos = 7;
                            break;
                        case EditType.Users:
                            pos = 8;
                            break;
                        case EditType.Slap:
                            pos = 9;
                            break;
                        case EditType.NowPlaying:
                            pos = 10;
                            break;
                        case EditType.Quit:
                            pos = 11;
                            break;
                        case EditType.NicklistButtons:
                            pos = 12;
                            break;
                    }
                    Options.Options.LastEditScrollPos[pos] = new[] { CustomRichTextBox.SelectionStart, CustomRichTextBox.VerticalScrollPos, CustomRichTextBox.HorizontalScrollPos };
                    Ini.WriteIni(content, "Misc", "LastEditScrollPos", Options.Options.SaveEditScrollPos());
                }

                // Search and replace history are stored as one value each, joined with the '¦'
                // character.
                Ini.WriteIni(content, "Misc", "LastScriptSearch",
                             string.Join('¦'.ToString(), EditFormSearchBox.SearchHistory.ToArray()));
                Ini.WriteIni(content, "Misc", "LastScriptSearchReplace",
                             string.Join('¦'.ToString(), EditFormSearchBox.ReplaceHistory.ToArray()));

                if (editType == EditType.Script && selectedItem != null)
                {
                    Options.Options.LastScript = selectedItem.Name;
                    // The in-memory option keeps the full path, while the INI value goes through
                    // Files.ReplacePath.
                    Ini.WriteIni(content, "Misc", "LastScript", Files.ReplacePath(selectedItem.Name));
                }
                else if (editType == EditType.Command && selectedItem != null)
                {
                    Options.Options.LastAlias = selectedItem.Name;
                    Ini.WriteIni(content, "Misc", "LastAlias", Files.ReplacePath(selectedItem.Name));
                }
                else if (editType == EditType.Menu && treeView1.SelectedNode != null)
                {
                    // The menu editor remembers the selected node's index rather than a name.
                    Options.Options.LastScriptMenu = treeView1.SelectedNode.Index;
                    Ini.WriteIni(content, "Misc", "LastMenu", Options.Options.LastScriptMenu.ToString());
                }
                if (editType == EditType.Script)
                {
                    Options.Options.LastScriptSplit = splitContainer1.SplitterDistance;
                    Ini.WriteIni(content, "Misc", "LastScriptSplit", Options.Options.LastScriptSplit.ToString());
                }
                // All INI edits above change only the in-memory content list; this single call
                // writes them out together.
                Files.SaveConfig(string.Join(Environment.NewLine, content), readError);
            }

            // The base handler may still set Cancel, so the MainForm reference is cleared only
            // after it has run.
            base.OnClosing(e);
            if (e.Cancel) return;

            // Setting MainForm's field for this edit type to null stops it from pointing at the
            // closing form.
            switch (editType)
            {
                case EditType.Slap:
                    Options.Options.MainForm.EditSlaps = null;
                    break;
                case EditType.NowPlaying:
                    Options.Options.MainForm.EditNp = null;
                    break;
                case EditType.Quit:
                    Options.Options.MainForm.EditQuits = null;
                    break;
                case EditType.Command:
                    Options.Options.MainForm.EditAliases = null;
                    break;
                case EditType.Script:
                    Options.Options.MainForm.EditScripts = null;
                    break;
                case EditType.Menu:
                    Options.Options.MainForm.EditMenus = null;
                    break;
                case EditType.Vars:
                    Options.Options.MainForm.EditVars = null;
                    break;
                case EditType.Users:
                    Options.Options.MainForm.EditUsers = null;
                    break;
                case EditType.NicklistButtons:
                    Options.Options.MainForm.EditNicklistButtons = null;
                    break;
                case EditType.Plugins:
                    Options.Options.MainForm.EditPlugins = null;
                    break;
            }
        }

        /// <summary>
        /// Recomputes the file label after a resize so the ellipsised path fits the new width of
        /// the fourth table column.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // With no selection the label shows just the prefix and an empty name.
            string s = selectedItem != null ? selectedItem.Name : string.Empty;
            if (s.StartsWith(Program.ConfDir, StringComparison.OrdinalIgnoreCase))
            {
                // Example: with ConfDir "C:\cfg" and name "C:\cfg\scripts\a.ini", removing ConfDir
                // leaves "\scripts\a.ini" and Substring(1) drops the leading separator, giving
                // "scripts\a.ini".
                s = Strings.Replace(s, Program.ConfDir, string.Empty, StringComparison.OrdinalIgnoreCase).Substring(1);
            }

            // The null checks guard against resize events that arrive before the designer controls
            // exist.
            int[] w = tableLayoutPanel1 != null ? tableLayoutPanel1.GetColumnWidths() : new int[0];
            // The label uses column index 3, so fewer than four columns leaves the label text
            // unchanged.
            if (w.Length > 3 && label1 != null)
            {
                label1.Text = CompactString(Language.File + ": " + s, w[3], label1.Font);
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // With ScriptsDesktop off, MainForm is told this form is the active one.
            if (!Options.Options.ScriptsDesktop) Options.Options.MainForm.ActivateForm = this;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Keys.Back (8) combined with Keys.LButton (1) equals the value of Keys.Tab (9), so
            // this matches Ctrl+Tab and Ctrl+Shift+Tab.
            if (keyData == ((Keys.Back | Keys.Control | Keys.LButton) ) | keyData == ((Keys.Back | Keys.Control | Keys.LButton | Keys.Shift)))
            {
                // The handlers run only on key down, so holding the keys repeats the switch.
                if (msg.Msg == NativeMethods.WM_KEYDOWN || msg.Msg == NativeMethods.WM_SYSKEYDOWN)
                {
                    // OnKeyDown runs first so that a KeyDown subscriber can set Handled or
                    // SuppressKeyPress and stop the page switch.
                    var e = new KeyEventArgs(keyData);
                    OnKeyDown(e);
                    if (!e.SuppressKeyPress && !e.Handled)
                    {
                        // Ctrl+Shift+Tab selects the oldest entry in history. If selecting raises
                        // TreeView1OnAfterSelect, that entry moves to the front: from [A,B,C], C
                        // is selected and the list becomes [C,A,B], so repeated presses walk
                        // backwards.
                        if (keyData == ((Keys.Back | Keys.Control | Keys.LButton | Keys.Shift)))
                        {
                            if (history.Count > 1)
                            {
                                string last = history[history.Count - 1];
                                if (treeView1.Nodes.ContainsKey(last)) treeView1.SelectedNode = treeView1.Nodes[last]; 
                            }
                        }
                        else
                        {
                            // Ctrl+Tab selects the second entry and then moves the former first
                            // entry to the end. If selection raises TreeView1OnAfterSelect,
                            // [A,B,C] becomes [B,A,C], then removing A and appending it gives
                            // [B,C,A]; the next press gives [C,A,B], cycling through every page.
                            if (history.Count > 1)
                            {
                                string first = history[0];
                                string second = history[1];
                                if (treeView1.Nodes.ContainsKey(second)) treeView1.SelectedNode = treeView1.Nodes[second];
                                if (history.Contains(first)) history.Remove(first);
                                // The rotation runs even when the second name is no longer a tree
                                // node.
                                history.Insert(history.Count, first);
                            }
                        }
                    }
                } 
                else if (msg.Msg == 257 || msg.Msg == 261)
                {
                    var e = new KeyEventArgs(keyData);
                    OnKeyUp(e);
                }
                // Returning true consumes the key in all message cases, so the tree and text box
                // never receive Ctrl+Tab.
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Shortens text to fit width pixels, putting an ellipsis in the middle of a path.
        /// </summary>
        private static string CompactString(string text, int width, Font font)
        {
            // TextFormatFlags.ModifyString writes the truncated text into the string passed to
            // MeasureText, so a separate copy is passed and then returned instead of altering the
            // caller's string.
            string txtTrunc = string.Copy(text);
            TextRenderer.MeasureText(txtTrunc, font, new System.Drawing.Size(width, 0), TextFormatFlags.ModifyString | TextFormatFlags.PathEllipsis);
            return txtTrunc;
        }

        /// <summary>
        /// Forwards focus from the panel to its first child, the page at the top of the z-order.
        /// </summary>
        private void Panel2OnGotFocus(object sender, EventArgs e)
        {
            if (splitContainer1.Panel2.Controls.Count > 0) splitContainer1.Panel2.Controls[0].Select();
        }

        /// <summary>
        /// Fires LOAD and then START custom events for each script in initFiles, but only in the
        /// script editor.
        /// </summary>
        private void InitScripts()
        {
            if (editType != EditType.Script) return;
            bool first = true;
            string mask = QuickConnect.Nick + "!*@*";
            // The loop runs over a copy, so it does not rely on initFiles staying the same while
            // the events run.
            string[] files = new string[initFiles.Count];
            initFiles.CopyTo(files, 0);
            foreach (var file in files)
            {
                // The warning is shown at most once per call, when the first file with a matching
                // event is found; files without one leave first true.
                if (first && Options.Options.InitScriptsWarning)
                {
                    for (int i = 0; i < Scripting.OnEvents.Count; i++)
                    {
                        CoreScript os = Scripting.OnEvents[i];
                        if (os.TriggerParams != null)
                        {
                            // TriggerParams[1] holds the event name and TriggerParams[0] the
                            // access level, which is checked against a mask built from the
                            // quick-connect nick.
                            if (Strings.Compare(os.TriggerParams[1], "LOAD", true) ||
                                Strings.Compare(os.TriggerParams[1], "START", true))
                            {
                                if (
                                    Strings.Compare(os.FullPath, file, true) &&
                                    UserAccessLevels.CheckAccessLevel(os.TriggerParams[0], mask, out _))
                                {
                                    // Choosing anything other than OK returns at once, so neither
                                    // this file nor any later file gets its LOAD or START event.
                                    if (RtlAwareBox.Show(Options.Options.MainForm, Language.InitializationsCommands,
                                                         Language.ScriptWarning, MessageBoxButtons.OKCancel,
                                                         MessageBoxIcon.Warning) != DialogResult.OK)
                                        return;
                                    first = false;
                                    break;
                                }
                            }
                        }
                    }
                }
                // LOAD is raised before START for each file.
                Scripting.OnCustomEvent(file, "LOAD");
                Scripting.OnCustomEvent(file, "START");
            }
        }

        /// <summary>
        /// Rebuilds the tree's context menu on every opening, so the items always match the current
        /// edit type and selection.
        /// </summary>
        private void ContextMenuStripOnOpening(object sender, CancelEventArgs e)
        {
            e.Cancel = false;
            treeView1.ContextMenuStrip.Items.Clear();
            List<ToolStripItem> ts = new List<ToolStripItem>();
            if (editType == EditType.Script || editType == EditType.Command || editType == EditType.Plugins || editType == EditType.Menu)
            {
                // Reload, Unload and, for scripts, Ignore appear only when the focused node is in
                // LoadedList.
                if (treeView1.SelectedNode != null && LoadedList.Contains(treeView1.SelectedNode.Name))
                {
                    CustomMenuItem reload = new CustomMenuItem();
                    reload.Text = Language.Reload;
                    reload.Click += ReLoadMenuItemClick;
                    ts.Add(reload);

                    CustomMenuItem unload = new CustomMenuItem();
                    unload.Text = Language.Unload;
                    unload.Click += UnloadMenuItemOnClick;
                    ts.Add(unload);

                    if (editType == EditType.Script)
                    {
                        CustomMenuItem ignore = new CustomMenuItem();
                        ignore.Text = Language.Ignore;
                        // The check mark reflects only the focused node, although the click
                        // handler toggles every selected node.
                        ignore.Checked = Scripting.IgnoredScripts.Contains(treeView1.SelectedNode.Name);
                        ignore.Click += IgnoreMenuItemOnClick;
                        ts.Add(ignore);
                    }
                    ts.Add(new ToolStripSeparator());
                }

                CustomMenuItem save = new CustomMenuItem();
                save.Text = Language.Save;
                // Save works on any number of selected nodes, while Save As and Rename need
                // exactly one.
                save.Enabled = treeView1.SelectedNodes.Count > 0;
                save.Click += SaveMenuItemClick;
                ts.Add(save);

                CustomMenuItem Saveas = new CustomMenuItem();
                Saveas.Text = Language.SaveAs;
                Saveas.Enabled = treeView1.SelectedNodes.Count == 1;
                Saveas.Click += SaveAsMenuItemClick;
                ts.Add(Saveas);

                if (editType != EditType.Menu)
                {
                    CustomMenuItem rename = new CustomMenuItem();
                    rename.Text = Language.Rename;
                    rename.Enabled = treeView1.SelectedNodes.Count == 1;
                    rename.Click += RenameMenuItemClick;
                    ts.Add(rename);
                }
                ts.Add(new ToolStripSeparator());

                // Folder, external editor and copy-path items need a loaded focused node, except
                // in the menu editor, where they are always shown.
                if ((treeView1.SelectedNode != null && LoadedList.Contains(treeView1.SelectedNode.Name)) || editType == EditType.Menu)
                {
                    CustomMenuItem open = new CustomMenuItem();
                    open.Text = Language.OpenFolder;
                    open.Click += OpenFolderClick;
                    ts.Add(open);

                    CustomMenuItem openInEditor = new CustomMenuItem();
                    openInEditor.Text = Language.OpenInExternalEditor;
                    openInEditor.Click += ExternalEditorClick;
                    ts.Add(openInEditor);

                    CustomMenuItem copyPath = new CustomMenuItem();
                    copyPath.Text = Language.CopyPath;
                    copyPath.Click += delegate
                    {
                        CopyPath();
                    };
                    ts.Add(copyPath);

                    ts.Add(new ToolStripSeparator());
                }

                if (editType != EditType.Menu)
                {
                    CustomMenuItem unloadAll = new CustomMenuItem();
                    unloadAll.Text = Language.UnloadAll;
                    unloadAll.Click += UnloadAllClick;
                    ts.Add(unloadAll);
                }
            }
            if (editType == EditType.Menu)
            {
                CustomMenuItem reset = new CustomMenuItem();
                reset.Text = Language.Reset;
                reset.Click += ResetClick;
                ts.Add(reset);
            }

            // Edit types not covered above still get this separator and the Delete item.
            ts.Add(new ToolStripSeparator());

            CustomMenuItem delete = new CustomMenuItem();
            delete.Text = Language.Delete;
            delete.Click += DeleteMenuItemClick;
            ts.Add(delete);


            treeView1.ContextMenuStrip.Items.AddRange(ts.ToArray());
            e.Cancel = false;
        }

        /// <summary>
        /// Toggles ignore for each selected node that is loaded, greys ignored nodes, then saves
        /// and reloads the script list.
        /// </summary>
        private void IgnoreMenuItemOnClick(object sender, EventArgs e)
        {
            if (editType != EditType.Script) return;
            // ToArray snapshots the selection so the loop does not depend on SelectedNodes staying
            // the same while nodes are recoloured.
            foreach (var node in treeView1.SelectedNodes.ToArray())
            {
                if (LoadedList.Contains(node.Name))
                {
                    if (Scripting.IgnoredScripts.Contains(node.Name))
                    {
                        Scripting.IgnoredScripts.Remove(node.Name);
                    }
                    else
                    {
                        Scripting.IgnoredScripts.Add(node.Name);
                    }
                    // The colour is read back from IgnoredScripts after the toggle, so it always
                    // matches the stored state.
                    node.ForeColor = Scripting.IgnoredScripts.Contains(node.Name)
                                         ? ThemeColors.GrayText
                                         : treeView1.ForeColor;
                }
            }
            // Saving before Load(false) makes the reload read the new ignore list.
            Scripts.Save();
            Scripts.Load(false);
        }

        /// <summary>
        /// Opens every selected node in the external editor for file-based lists; other types open
        /// only the current page.
        /// </summary>
        private void ExternalEditorClick(object sender, EventArgs e)
        {
            if (editType == EditType.Script || editType == EditType.Command || editType == EditType.Plugins)
            {
                for (int i = 0; i < treeView1.SelectedNodes.Count; i++)
                {
                    Files.OpenExternalScriptEditor(treeView1.SelectedNodes[i].Name);
                }
            }
            else if (selectedItem != null)
            {
                Files.OpenExternalScriptEditor(selectedItem.Name);
            }
        }

        /// <summary>
        /// Keeps history ordered most recent first and without duplicates: the selected page name
        /// is removed, then inserted at index 0.
        /// </summary>
        private void TreeView1OnAfterSelect(object sender, TreebarEventArgs e)
        {
            if (e.Node == null) return;
            selectedItem = e.Node.Tag as MetaCustomRichTextBox;
            // Nodes whose Tag is not a MetaCustomRichTextBox leave history and the title
            // untouched.
            if (selectedItem == null) return;
            UpdateTitle();
            // BringToFront makes the page the visible control in the shared panel.
            selectedItem.BringToFront();
            if (history.Contains(selectedItem.Name)) history.Remove(selectedItem.Name);
            history.Insert(0, selectedItem.Name);
        }

        private void TreeView1OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.C)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                CopyPath();
            }
            else if (e.KeyCode == Keys.Delete)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                DeleteMenuItemClick(this, EventArgs.Empty);
            }
            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.I)
            {
                if (editType == EditType.Script || editType == EditType.Command || editType == EditType.Plugins)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    // Nodes that were not selected are gathered before the selection is cleared.
                    List<TreebarNode> sel = new List<TreebarNode>();
                    for (int i = 0; i < treeView1.Nodes.Count; i++)
                    {
                        if (!treeView1.SelectedNodes.Contains(treeView1.Nodes[i]))
                        {
                            sel.Add(treeView1.Nodes[i]);
                        }
                    }
                    treeView1.SelectedNodes.Clear();
                    if (sel.Count > 0)
                    {
                        // The first gathered node becomes the focused node; the Contains check
                        // below keeps it from being added to SelectedNodes twice if setting
                        // SelectedNode already added it.
                        treeView1.SelectedNode = sel[0];
                    }
                    for (int i = 0; i < sel.Count; i++)
                    {
                        if (!treeView1.SelectedNodes.Contains(sel[i])) treeView1.SelectedNodes.Add(sel[i]);
                    }
                    // Invalidate repaints the tree so the new selection highlight shows at once.
                    treeView1.Invalidate();
                }
            }
        }

        /// <summary>
        /// Moves the dragged nodes before the node under the cursor, or to the end when dropped on
        /// empty space, and then makes the load order follow the new tree order.
        /// </summary>
        private void TreeView1OnDragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(typeof(TreebarNode[])) is TreebarNode[] nodes && nodes.Length > 0)
            {
                Point p = treeView1.PointToClient(new Point(e.X, e.Y));
                TreebarNode dv = treeView1.GetNodeAt(p);
                // The dragged nodes are sorted with CompareNodes first, so they are placed in that
                // order whatever order they were selected in.
                Array.Sort(nodes, new CompareNodes());
                for (int i = 0; i < nodes.Length; i++)
                {
                    treeView1.Nodes.Remove(nodes[i]);
                    if (dv == null) treeView1.Nodes.Add(nodes[i]);
                    else treeView1.Nodes.Insert(dv.Index, nodes[i]);
                }
                // LoadedList is rebuilt from the tree, so it follows the order the user arranged;
                // the Contains check drops duplicate names.
                LoadedList.Clear();
                for (int i = 0; i < treeView1.Nodes.Count; i++)
                {
                    if (!LoadedList.Contains(treeView1.Nodes[i].Name)) LoadedList.Add(treeView1.Nodes[i].Name);
                }

                // Commands are saved through their own method; every other type goes through
                // Scripts.Save before the reload.
                if (editType == EditType.Command) Scripts.SaveCommands();
                else Scripts.Save();
                Scripts.Load(true);
            }
        }

        private void OpenFolderClick(object sender, EventArgs e)
        {
            // Opens Explorer for each selected node. An existing file is highlighted with /select;
            // a missing file falls back to opening its folder if that exists.
            if (editType == EditType.Script || editType == EditType.Command || editType == EditType.Plugins)
            {
                for (int i = 0; i < treeView1.SelectedNodes.Count; i++)
                {
                    try
                    {
                        string name = treeView1.SelectedNodes[i].Name;
                        if (System.IO.File.Exists(name))
                        {
                            System.Diagnostics.Process.Start("Explorer", "/select,\"" + name + "\"");
                        }
                        else
                        {
                            string dir = System.IO.Path.GetDirectoryName(name);
                            if (System.IO.Directory.Exists(dir))
                            {
                                System.Diagnostics.Process.Start("Explorer", "\"" + dir + "\"");
                            }
                        }
                    }
                    catch { }
                } 
            }
            else if (selectedItem != null)
            {
                try
                {
                    if (System.IO.File.Exists(selectedItem.Name))
                    {
                        System.Diagnostics.Process.Start("Explorer", "/select,\"" + selectedItem.Name + "\"");
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Refreshes the window title, the status from RichTextBoxOnSelectionChanged and the file
        /// label for the selected page.
        /// </summary>
        private void UpdateTitle()
        {
            if (selectedItem == null) return;
            // A leading "*" marks the title when the current text box has unsaved edits.
            Text = $"AdiIRC {title} - {(CustomRichTextBox != null && CustomRichTextBox.IsEdited ? "*" : string.Empty) + Path.GetFileName(selectedItem.Name)}";
            RichTextBoxOnSelectionChanged(this, EventArgs.Empty);
            string s = selectedItem.Name;
            if (s.StartsWith(Program.ConfDir, StringComparison.OrdinalIgnoreCase))
            {
                s = Strings.Replace(s, Program.ConfDir, string.Empty, StringComparison.OrdinalIgnoreCase).Substring(1);
            }
            int[] w = tableLayoutPanel1.GetColumnWidths();
            if (w.Length > 3)
            {
                // timerString, when set, is appended after " - " before the label is shortened to
                // the column width.
                label1.Text = CompactString(Language.File + ": " + s + (!string.IsNullOrEmpty(timerString) ? " - " + timerString : string.Empty), w[3], label1.Font);
            }
        }

        /// <summary>
        /// Creates and fills the text boxes that the tree shows for the current edit type.
        /// </summary>
        private void LoadItems()
        {
            string filename = Path.GetFileName(file);
            switch (editType)
            {
                case EditType.Menu:
                {
                    // The menu editor always has exactly seven pages, one per menu file, and
                    // LoadMenu fills them.
                    CreateScriptFolder();
                    AddEditBox(Scripting.StatusMenuFile, "Status");
                    AddEditBox(Scripting.ChannelMenuFile, "Channel");
                    AddEditBox(Scripting.QueryMenuFile, "Query");
                    AddEditBox(Scripting.NicklistMenuFile, "Nicklist");
                    AddEditBox(Scripting.MenubarMenuFile, "Menubar");
                    AddEditBox(Scripting.ChannelLinkMenuFile, "ChannelLink");
                    AddEditBox(Scripting.LinkMenuFile, "Link");
                    LoadMenu();
                    break;
                }
                case EditType.Script:
                case EditType.Command:
                case EditType.Plugins:
                {
                    CreateScriptFolder();
                    for (int i = 0; i < LoadedList.Count; i++)
                    {
                        AddEditBox(LoadedList[i], Path.GetFileName(LoadedList[i]));
                        // Each page is looked up in Panel2 by the same key passed to AddEditBox,
                        // which is the file's full path.
                        LoadFile(splitContainer1.Panel2.Controls[LoadedList[i]] as MetaCustomRichTextBox);
                    }
                    // An empty list still opens with one new blank page.
                    if (splitContainer1.Panel2.Controls.Count == 0) NewMenuItemClick(this, EventArgs.Empty);
                    break;
                }
                default:
                {
                    // Single-file editors reuse the existing page if one with this key is already
                    // present.
                    if (!splitContainer1.Panel2.Controls.ContainsKey(file)) AddEditBox(file, filename);
                    LoadFile(splitContainer1.Panel2.Controls[file] as MetaCustomRichTextBox);
                    if (editType == EditType.NicklistButtons && !File.Exists(file))
                    {
                        // When the nicklist buttons file does not exist yet, the page starts with
                        // the built-in default buttons.
                        CustomRichTextBox.RealText = FixEndings(Resources.DefaultNicklistButtons, false);
                    }
                    break;
                }
            }
        }
    }
}
