/*
 * Handles drag-and-drop, saving, keyboard shortcuts and unloading for the editor form that holds
 * script, command and plugin files. Dropped files are opened or focused by full path, passed to
 * LoadFile, then loaded through a script alias whose flag depends on editType. FormKeyDown maps
 * key combinations to menu handlers and performs two edits itself: turning hex digits into a
 * character, and moving the caret to a matching bracket. SaveScript pauses MonitorScripts around
 * the backup and the write. Unload and UnloadAllClick remove editors, tree nodes and tracked
 * names, and record each name as unloaded and recent.
 */
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ZensaLix.GUI
{
    internal sealed partial class EditForm : SavedWindow
    {
        #region Drag
        /// <summary>
        /// Accepts file drops only in Script, Command and Plugins editors; for any other edit type,
        /// or data that is not a file list, e.Effect is left as it was.
        /// </summary>
        private void CustomRichTextBoxOnDragEnter(object sender, DragEventArgs e)
        {
            if (editType == EditType.Script || editType == EditType.Command || editType == EditType.Plugins)
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop)) e.Effect = DragDropEffects.All;
            }
        }

        /// <summary>
        /// Repeats the DragEnter test for each move of the pointer over the box, so the same drops
        /// stay accepted.
        /// </summary>
        private void CustomRichTextBoxOnDragOver(object sender, DragEventArgs e)
        {
            if (editType == EditType.Script || editType == EditType.Command || editType == EditType.Plugins)
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop)) e.Effect = DragDropEffects.All;
            }
        }

        private void CustomRichTextBoxOnDragDrop(object sender, DragEventArgs e)
        {
            // Same edit-type and file-list guard as the drag handlers; any other drop is ignored
            // here.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop) || (editType != EditType.Script && editType != EditType.Command && editType != EditType.Plugins)) return;
            e.Effect = DragDropEffects.None;
            var files = (string[])e.Data.GetData(DataFormats.FileDrop);
            // An empty file list does nothing.
            if (files.Length == 0) return;
            for (var z = 0; z < files.Length; z++)
            {
                var file = new FileInfo(files[z]);
                // Editor controls in the right panel and tree nodes are both keyed by full path,
                // so an open file is selected again rather than added a second time.
                if (splitContainer1.Panel2.Controls.ContainsKey(file.FullName))
                {
                    selectedItem = splitContainer1.Panel2.Controls[file.FullName] as MetaCustomRichTextBox;
                    treeView1.SelectedNode = treeView1.Nodes[file.FullName];
                }
                else AddEditBox(file.FullName, Path.GetFileName(file.FullName));
                // The control is looked up again by full path, so this one call covers both the
                // reused editor and the one AddEditBox just created.
                LoadFile(splitContainer1.Panel2.Controls[file.FullName] as MetaCustomRichTextBox);
                // The alias flag follows editType: -rs for scripts, -rl for plugins, -a for
                // commands. Unload and UnloadAllClick use the same flags with /!.unload.
                switch (editType)
                {
                    case EditType.Script:
                        Scripting.ExecuteAlias("/!.load -rs " + file.FullName, WindowControl.SelectedWindow, null);
                        break;
                    case EditType.Plugins:
                        Scripting.ExecuteAlias("/!.load -rl " + file.FullName, WindowControl.SelectedWindow, null);
                        break;
                    case EditType.Command:
                        Scripting.ExecuteAlias("/!.load -a " + file.FullName, WindowControl.SelectedWindow, null);
                        break;
                }

            }
        }
        #endregion

        #region Save/Create Script
        /// <summary>
        /// Writes an editor's lines to the file named by the editor's Name. A file that does not
        /// yet exist is always written; an existing one is written only when it is edited or force
        /// is true.
        /// </summary>
        private void SaveScript(MetaCustomRichTextBox customRichTextBox, bool force)
        {
            if (customRichTextBox == null) return;
            var isScriptFile = File.Exists(customRichTextBox.Name);
            if (editType == EditType.Script)
            {
                // The cached bytes for this path are dropped before the edit check, so they are
                // discarded even when the method returns below without writing.
                if (Scripting.LoadedScriptsBytes.ContainsKey(customRichTextBox.Name)) Scripting.LoadedScriptsBytes.Remove(customRichTextBox.Name);
            }
            else if (editType == EditType.Command)
            {
                if (Scripting.LoadedAliasesBytes.ContainsKey(customRichTextBox.Name)) Scripting.LoadedAliasesBytes.Remove(customRichTextBox.Name);
            }
            // Example: an existing file that is unedited, with force false, gives editStatus false
            // and returns at once. A new path gives isScriptFile false and is always saved.
            var editStatus = force || customRichTextBox.IsEdited;
            if ((isScriptFile && !editStatus)) return;
            // From here on, every return and the rethrow in the backup step call
            // MonitorScripts.Resume first.
            MonitorScripts.Pause();
            // Only an existing file gets a backup. When the file exists, editStatus is already
            // known to be true at this point, because the early return above covers the other
            // case.
            if (Options.Options.BackupScriptsOnSave & isScriptFile & editStatus)
            {
                var pp = Path.GetDirectoryName(customRichTextBox.Name);
                if (pp != null)
                {
                    // The backup name replaces the extension, so "dir/foo.ini" is copied to
                    // "dir/foo.bak". Files that differ only by extension share one backup.
                    var fp = Files.Combine(pp, Path.GetFileNameWithoutExtension(customRichTextBox.Name) + ".bak");
                    try
                    {
                        // The old backup is deleted first because File.Copy without the overwrite
                        // flag throws when the target already exists.
                        if (File.Exists(fp)) Files.DeleteFile(fp);
                        File.Copy(customRichTextBox.Name, fp);
                    }
                    catch
                    {
                        // The monitor resumes before the exception is rethrown, so a failed backup
                        // does not leave it paused. The exception still reaches the caller and
                        // nothing is written.
                        MonitorScripts.Resume();
                        throw;
                    }
                }
            }
            // Each line is followed by Environment.NewLine, the last line included. The text then
            // goes through FixEndings with false and is written without a BOM.
            var txt = new StringBuilder();
            if (editType == EditType.Command)
            {

                foreach (var line in customRichTextBox.Lines)
                {
                    txt.Append(line);
                    txt.Append(Environment.NewLine);
                }
            }
            else
            {
                foreach (var line in customRichTextBox.Lines)
                {
                    txt.Append(line);
                    txt.Append(Environment.NewLine);
                }
            }
            // When WriteFileNoBom returns false, the monitor resumes, an error box shows, and the
            // reload and plugin notice below are skipped.
            if (!Files.WriteFileNoBom(customRichTextBox.Name, FixEndings(txt.ToString(), false), false))
            {
                MonitorScripts.Resume();
                RtlAwareBox.Show(this, string.Format("There was an error saving the file: {0}", customRichTextBox.Name), Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // A file that did not exist before is read back into its own editor after its
            // first write.
            if (!isScriptFile) LoadFile(customRichTextBox);
            // Plugin editors notify the plugin host: Reloading when the file existed before this
            // save, Loading when this save created it.
            if (editType == EditType.Plugins) Plugins.PluginControl.PluginHostv2.SendEngineScriptLoad(customRichTextBox.Name, isScriptFile ? ZensaLix.Plugins.ApiV2.Enumerators.PluginScriptLoadType.Reloading : ZensaLix.Plugins.ApiV2.Enumerators.PluginScriptLoadType.Loading);
            MonitorScripts.Resume();
        }

        /// <summary>
        /// Creates scriptDir if it is missing. A failure is shown in a message box and not
        /// rethrown, so the caller carries on without the folder.
        /// </summary>
        private void CreateScriptFolder()
        {
            if (Directory.Exists(scriptDir)) return;
            try
            {
                Directory.CreateDirectory(scriptDir);
            }
            catch (Exception ex)
            {
                RtlAwareBox.Show(this,
                    string.Format(Language.ThereWasAnErrorCreatingTheScriptFolder, ex.Message),
                    Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }
        #endregion

        #region Misc Form Events
        private void CloseForm(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Tests shortcuts in a fixed order and stops at the first match. Most matches set Handled
        /// and SuppressKeyPress so the key never reaches the editor. Only keys that match no
        /// branch, and do not return early, reach KeyBindings.Check at the end.
        /// </summary>
        private void FormKeyDown(object sender, KeyEventArgs e)
        {
            // Escape first closes the main form's colour form if one is open. Otherwise it hides a
            // visible search box. With neither, it returns unhandled and skips KeyBindings.Check.
            if (e.KeyCode == Keys.Escape)
            {
                if (Options.Options.MainForm.ColorForm != null)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    Options.Options.MainForm.ColorForm.Close();
                    return;
                }
                if (searchBox == null || !searchBox.Visible) return;
                e.Handled = true;
                e.SuppressKeyPress = true;
                searchBox.ToggleSearch(false);
                if (Options.Options.FindSelection && searchBox.Visible && CustomRichTextBox != null && !string.IsNullOrEmpty(CustomRichTextBox.SelectedText)) searchBox.Text = CustomRichTextBox.SelectedText;
                return;
            }
            // Alt+X replaces the run of hex digits just before the caret with that code point.
            // Example: on the line "x263A" with the caret at the end, the loop walks back over A,
            // 3, 6 and 2, stops at 'x', parses "263A", and swaps the four digits for U+263A.
            if (CustomRichTextBox != null && CustomRichTextBox.EditControl != null && e.Modifiers == Keys.Alt && e.KeyCode == Keys.X)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                var i = CustomRichTextBox.SelectionStart;
                var line = CustomRichTextBox.GetLineFromCharIndex(i); //current line
                var lineStart = CustomRichTextBox.GetFirstCharIndexFromLine(line); //the index of the first character of the current line 
                var charStart = i;
                var numLines = CustomRichTextBox.Lines.Length;
                var unic = '\0';
                // The caret must be past the start of its line, so there is at least one character
                // to test.
                if (line > -1 && line < numLines && numLines > 0 && i > lineStart)
                {
                    // The "\n" added here is not a hex digit, so it can never join the run.
                    var currentLine = CustomRichTextBox.Lines[line] + "\n";
                    // Math.Min keeps the first index inside the line. The walk goes backwards and
                    // stops at the first non-hex character.
                    for (var x = Math.Min((charStart - lineStart), currentLine.Length) - 1; x > -1; x--)
                    {
                        if (!Strings.IsHex(currentLine[x].ToString())) break;
                        charStart--;
                    }
                    try
                    {
                        // Runs shorter than four digits are zero-padded, so "41" becomes "0041",
                        // which is 'A'. If parsing fails, unic stays '\0' and nothing is replaced.
                        unic = (char)int.Parse(currentLine.Substring(charStart - lineStart, i - charStart).PadLeft(4, '0'), System.Globalization.NumberStyles.HexNumber);
                    }
                    catch { }
                }
                if (charStart != i && unic != '\0')
                {
                    CustomRichTextBox.Select(charStart, i - charStart);
                    CustomRichTextBox.SelectedText = unic.ToString();
                }
                return;
            }
            // Ctrl+M moves the caret to the matching bracket. Parentheses and square brackets are
            // matched only within the current line. Braces are matched across the whole text,
            // counting only those that Parser.IsValidBracket accepts.
            if (e.Modifiers == (Keys.Control) && e.KeyCode == Keys.M)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                if (CustomRichTextBox == null) return;
                var i = CustomRichTextBox.SelectionStart;
                var line = CustomRichTextBox.GetLineFromCharIndex(i); //current line
                var lineStart = CustomRichTextBox.GetFirstCharIndexFromLine(line); //the index of the first character of the current line
                // charStart is the caret's column within its line; i remains the absolute index.
                var charStart = i - lineStart;
                var numLines = CustomRichTextBox.Lines.Length;
                if (line > -1 && line < numLines && numLines > 0)
                {
                    // The added "\n" gives the column at the end of the line a character to read.
                    var currentLine = CustomRichTextBox.Lines[line] + "\n";
                    charStart = Math.Min(charStart, currentLine.Length);
                    var unic = currentLine[charStart];
                    // An opener counts when it is either under the caret or directly before it.
                    if (charStart < currentLine.Length && (unic == '(' || unic == '[' || (charStart > 0 && (currentLine[charStart - 1] == '(' || currentLine[charStart - 1] == '['))))
                    {
                        switch (unic)
                        {
                            case '(': break;
                            case '[': break;
                            // The opener is the character before the caret, so the scan starts one
                            // column earlier.
                            default:
                                charStart = charStart - 1;
                                unic = currentLine[charStart];
                                break;
                        }
                        // Nesting is counted forwards and the caret lands just after the matching
                        // closer. Example: in "f(a(b))" from column 1, the count rises to 2 at
                        // column 3, falls to 1 at 5 and to 0 at 6, so the caret goes to column 7.
                        // With no match, the caret does not move.
                        var parCount = 1;
                        for (var x = charStart + 1; x < currentLine.Length; x++)
                        {
                            if ((unic == '(' && currentLine[x] == ')') || (unic == '[' && currentLine[x] == ']')) parCount--;
                            else if ((unic == '(' && currentLine[x] == '(') || (unic == '[' && currentLine[x] == '[')) parCount++;
                            if (parCount != 0) continue;
                            CustomRichTextBox.Select(lineStart + (charStart + (x - charStart)) + 1, 0);
                            break;
                        }
                        return;
                    }
                    // A closer before the caret is preferred over one under it. The column must be
                    // above 1 for this branch.
                    if (charStart > 1 && (unic == ')' || unic == ']' || currentLine[charStart - 1] == ')' || currentLine[charStart - 1] == ']'))
                    {
                        if (currentLine[charStart - 1] == ')' || currentLine[charStart - 1] == ']')
                        {
                            charStart--;
                            unic = currentLine[charStart];
                        }

                        // Depth starts at -1 for the closer and is counted backwards; the caret
                        // lands just before the matching opener. Example: "(a)" with the caret
                        // after ')' steps back to column 2, scans 'a', then '(' at column 0 makes
                        // depth 0, so the caret goes to column 0.
                        var depth = -1;
                        for (var x = charStart - 1; x > -1; x--)
                        {
                            if ((unic == ')' && currentLine[x] == ')') || (unic == ']' && currentLine[x] == ']')) depth--;
                            else if ((unic == ')' && currentLine[x] == '(') || (unic == ']' && currentLine[x] == '[')) depth++;
                            if (depth != 0) continue;
                            CustomRichTextBox.Select(lineStart + x, 0);
                            break;
                        }
                        return;
                    }
                    // When the caret is not on a brace but the character before it is, both the
                    // absolute index and the column step back one, so the brace scans start from
                    // that brace.
                    if (unic != '{' && unic != '}' && charStart > 0)
                    {
                        if (currentLine[charStart - 1] == '{' || currentLine[charStart - 1] == '}')
                        {
                            i--;
                            charStart--;
                            unic = currentLine[charStart];
                        }
                    }

                    // RealText is the whole text, and the brace scans below index it with the
                    // absolute position i. The test on the starting brace, however, uses the line
                    // and its column.
                    var allLines = CustomRichTextBox.RealText;
                    if (unic == '{' && Parser.IsValidBracket(unic, charStart, currentLine))
                    {
                        // Counts forwards through the whole text and places the caret just after
                        // the matching '}'.
                        var count = 1;
                        for (var x = i + 1; x < allLines.Length; x++)
                        {
                            if (allLines[x] == '}' && Parser.IsValidBracket('}', x, allLines)) count--;
                            else if (allLines[x] == '{' && Parser.IsValidBracket('{', x, allLines)) count++;
                            if (count != 0) continue;
                            CustomRichTextBox.Select(x + 1, 0);
                            break;
                        }
                        return;
                    }
                    if (unic == '}' && Parser.IsValidBracket(unic, charStart, currentLine))
                    {
                        // Counts backwards and places the caret just before the matching '{'.
                        var count = -1;
                        for (var x = i - 1; x > -1; x--)
                        {
                            if (allLines[x] == '}' && Parser.IsValidBracket('}', x, allLines)) count--;
                            else if (allLines[x] == '{' && Parser.IsValidBracket('{', x, allLines)) count++;
                            if (count != 0) continue;
                            CustomRichTextBox.Select(x, 0);
                            break;
                        }
                    }
                }
                return;
            }
            if (e.Modifiers == (Keys.Shift | Keys.Control) && e.KeyCode == Keys.R)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                ShowScriptlistOnClick(this, EventArgs.Empty);
                return;
            }
            // Ctrl+W unloads the selected nodes, Ctrl+Shift+W unloads all loaded ones, and
            // Ctrl+Shift+Alt+W calls UnloadAllActiveClick. Modifiers are compared for equality, so
            // these three cannot overlap.
            if (e.Modifiers == (Keys.Control) && e.KeyCode == Keys.W)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                UnloadMenuItemOnClick(this, new EventArgs());
                return;
            }
            if (e.Modifiers == (Keys.Shift | Keys.Control) && e.KeyCode == Keys.W)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                UnloadAllClick(this, new EventArgs());
                return;
            }
            if (e.Modifiers == (Keys.Shift | Keys.Control | Keys.Alt) && e.KeyCode == Keys.W)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                UnloadAllActiveClick(this, new EventArgs());
                return;
            }
            if (e.Modifiers == (Keys.Shift | Keys.Control) && e.KeyCode == Keys.S)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                SaveAllMenuItemOnClick(null, EventArgs.Empty);
                return;
            }
            // Skipped while Tools.IsAltGrPressed is true, because Windows reports AltGr as
            // Ctrl+Alt, and typing AltGr+S would otherwise open Save As.
            if (e.Modifiers == (Keys.Control | Keys.Alt) && e.KeyCode == Keys.S && !Tools.IsAltGrPressed)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                SaveAsMenuItemClick(null, EventArgs.Empty);
                return;
            }
            // Alt+Left, Alt+Up or Ctrl+PageUp selects the previous tree node; on the first node
            // nothing changes. && binds tighter than ||, which gives the intended grouping.
            if (e.Modifiers == Keys.Alt && (e.KeyCode == Keys.Left || e.KeyCode == Keys.Up) || e.Modifiers == Keys.Control && e.KeyCode == Keys.PageUp)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                if (treeView1.SelectedNode.PrevNode != null) treeView1.SelectedNode = treeView1.SelectedNode.PrevNode;
                return;
            }
            // The forward counterpart: moves to the next node and stays put on the last one.
            if ((e.Modifiers == Keys.Alt && (e.KeyCode == Keys.Right || e.KeyCode == Keys.Down)) || (e.Modifiers == Keys.Control && e.KeyCode == Keys.PageDown))
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                if (treeView1.SelectedNode.NextNode != null) treeView1.SelectedNode = treeView1.SelectedNode.NextNode;
                return;
            }
            if (e.Modifiers == (Keys.Control) && e.KeyCode == Keys.S)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                SaveMenuItemClick(null, EventArgs.Empty);
                return;
            }
            if (e.Modifiers == (Keys.Control) && e.KeyCode == Keys.L)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                LoadMenuItemClick(this, new EventArgs());
                return;
            }
            // The find key comes from the configurable GlobalShortcuts table and is compared with
            // KeyData, which carries both the key and its modifiers. When FindSelection is on, the
            // current selection is copied into the search box.
            if (Options.Shortcuts.GlobalShortcuts.ContainsKey(Options.Shortcuts.GlobalShortcutsEnum.CtrlF) && Options.Shortcuts.GlobalShortcuts[Options.Shortcuts.GlobalShortcutsEnum.CtrlF] == e.KeyData)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                if (searchBox == null) return;
                searchBox.ToggleSearch(true);
                if (Options.Options.FindSelection && searchBox.Visible && CustomRichTextBox != null && !string.IsNullOrEmpty(CustomRichTextBox.SelectedText)) searchBox.Text = CustomRichTextBox.SelectedText;
                return;
            }
            // Same as find, but also ticks SearchAll so the search covers every open editor.
            if (Options.Shortcuts.GlobalShortcuts.ContainsKey(Options.Shortcuts.GlobalShortcutsEnum.CtrlShiftF) &&
                Options.Shortcuts.GlobalShortcuts[Options.Shortcuts.GlobalShortcutsEnum.CtrlShiftF] == e.KeyData)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                if (searchBox == null) return;
                searchBox.ToggleSearch(true);
                if (searchBox.Visible && !searchBox.SearchAll.Checked) searchBox.SearchAll.Checked = true;
                if (Options.Options.FindSelection && searchBox.Visible && CustomRichTextBox != null && !string.IsNullOrEmpty(CustomRichTextBox.SelectedText)) searchBox.Text = CustomRichTextBox.SelectedText;
                return;
            }

            if (e.Modifiers == (Keys.Control) && e.KeyCode == Keys.H)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                CheckBracketsClick(this, EventArgs.Empty);
                return;
            }
            if (e.Modifiers == (Keys.None) && e.KeyCode == Keys.F3)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                FindnextClick(this, EventArgs.Empty);
                return;
            }
            if (e.Modifiers == (Keys.Shift) && e.KeyCode == Keys.F3)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                FindprevClick(this, EventArgs.Empty);
                return;
            }
            if (e.Modifiers == (Keys.None) && e.KeyCode == Keys.F5)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                ReLoadMenuItemClick(this, EventArgs.Empty);
                return;
            }
            // Shift+F5 calls LoadFile on the selected editor before reloading it.
            if (e.Modifiers == (Keys.Shift) && e.KeyCode == Keys.F5)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                LoadFile(selectedItem);
                ReLoadMenuItemClick(this, EventArgs.Empty);
                return;
            }
            if (e.Modifiers == (Keys.Control) && e.KeyCode == Keys.G)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                GotoMenuItemClick(this, EventArgs.Empty);
                return;
            }
            if (e.Modifiers == (Keys.Shift | Keys.Control) && e.KeyCode == Keys.G)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                GotoCharMenuItemClick(this, EventArgs.Empty);
                return;
            }

            // Ctrl+N works only in Script, Command and Plugins editors; for other types the key
            // returns unhandled and skips KeyBindings.Check.
            if (e.Modifiers == (Keys.Control) && e.KeyCode == Keys.N)
            {
                if (editType != EditType.Script && editType != EditType.Command && editType != EditType.Plugins) return;
                e.Handled = true;
                e.SuppressKeyPress = true;
                NewMenuItemClick(this, EventArgs.Empty);
                return;
            }
            // Pastes as plain text: Unicode text when the clipboard offers it, otherwise Text, so
            // rich formatting is not pasted. Shift+Insert is excluded when Sysinfo.Wine is true.
            // Paste errors are swallowed.
            if ((e.Modifiers == (Keys.Control) && e.KeyCode == Keys.V) || (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Insert && !Sysinfo.Wine))
            {
                // When the editor lacks focus, the key is left unhandled so the focused control
                // gets it.
                if (CustomRichTextBox == null || !CustomRichTextBox.Focused) return;
                e.Handled = true;
                e.SuppressKeyPress = true;
                try
                {
                    CustomRichTextBox.Paste(CustomRichTextBox.CanPaste(DataFormats.GetFormat(DataFormats.UnicodeText)) ? DataFormats.GetFormat(DataFormats.UnicodeText) : DataFormats.GetFormat(DataFormats.Text));
                }
                catch { }
                return;
            }
            // Unlike most branches, Ctrl+Shift+T is not marked handled before RestoreMenuItemClick
            // runs.
            if (e.Modifiers == (Keys.Shift | Keys.Control) && e.KeyCode == Keys.T)
            {
                RestoreMenuItemClick(this, EventArgs.Empty);
                return;
            }
            // Alt plus a top-row digit selects that tree node by position, skipping the check when
            // AltGr is down. Example: Alt+3 gives NumKey 2, the third node.
            if (!Tools.IsAltGrPressed && e.Modifiers == Keys.Alt && ((e.KeyCode >= Keys.D1 && e.KeyCode <= Keys.D9) || (e.KeyCode >= Keys.NumPad1 && e.KeyCode <= Keys.NumPad9)))
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                var NumKey = -1;
                switch (e.KeyCode)
                {
                    case Keys.D1: NumKey = 0; break;
                    case Keys.D2: NumKey = 1; break;
                    case Keys.D3: NumKey = 2; break;
                    case Keys.D4: NumKey = 3; break;
                    case Keys.D5: NumKey = 4; break;
                    case Keys.D6: NumKey = 5; break;
                    case Keys.D7: NumKey = 6; break;
                    case Keys.D8: NumKey = 7; break;
                    case Keys.D9: NumKey = 8; break;
                }
                // A digit past the last node is ignored.
                if (NumKey <= -1 || NumKey >= treeView1.Nodes.Count || treeView1.Nodes.Count <= 0) return;
                treeView1.SelectedNode = treeView1.Nodes[NumKey];
                if (CustomRichTextBox == null) return;
                CustomRichTextBox.Focus();
                return;
            }
            // The desktop shortcut is also read from GlobalShortcuts and is not marked handled.
            if (Options.Shortcuts.GlobalShortcuts.ContainsKey(Options.Shortcuts.GlobalShortcutsEnum.CtrlD) && Options.Shortcuts.GlobalShortcuts[Options.Shortcuts.GlobalShortcutsEnum.CtrlD] == e.KeyData)
            {
                ShowOnDesktopClick(this, EventArgs.Empty);
                return;
            }
            // Every key not consumed above is checked against the user key bindings in the Editors
            // context.
            Options.KeyBindings.Check(FindForm(), e, Options.Shortcuts.ShortcutContext.Editors);
        }

        private void UnloadMenuItemOnClick(object sender, EventArgs e)
        {
            Unload(treeView1.SelectedNodes.ToArray());
        }

        /// <summary>
        /// Closes the given nodes' editors and unloads each file that is in LoadedList. With more
        /// than one node, the user confirms first.
        /// </summary>
        private void Unload(ICollection<TreebarNode> list)
        {
            if (list.Count == 0) return;
            var save = false;
            if (list.Count > 1 && RtlAwareBox.Show(this, string.Format(Language.AreYouSureUnload0Scripts, list.Count), Language.Warning, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK) return;
            unloadedScripts.Clear();
            foreach (var node in list)
            {
                var crtb = node.Tag as MetaCustomRichTextBox;
                // Only edited editors that have child controls trigger the prompt. Answering No
                // moves on and prompts again at the next edited node; Yes stops prompting; Cancel
                // aborts the whole unload.
                if (crtb == null || crtb.Controls.Count <= 0 || !crtb.IsEdited) continue;
                {
                    var result = RtlAwareBox.Show(this, Language.ScriptsHaveUnsavedChanged, Language.Warning, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                    if (result == DialogResult.Cancel) return;
                    save = result == DialogResult.Yes;
                    if (save) break;
                }
            }
            // After a Yes, SaveScript runs for every listed node, not just the one that prompted.
            // With force false, existing unedited files are skipped.
            if (save)
            {
                foreach (var node in list)
                {
                    SaveScript(node.Tag as MetaCustomRichTextBox, false);
                }
            }
            // The selected index is taken before any removal so that the same position can be
            // selected again afterwards.
            var index = treeView1.SelectedNode?.Index ?? 0;
            foreach (var node in list)
            {
                // unloadedScripts was cleared above, so it holds only this call's names, each
                // once.
                if (!unloadedScripts.Contains(node.Name))
                    unloadedScripts.Add(node.Name);
                InsertRecent(node.Name);
                // Only files in LoadedList get the unload alias; the rest are just closed.
                if (LoadedList.Contains(node.Name))
                {
                    switch (editType)
                    {
                        case EditType.Script:
                            Scripting.ExecuteAlias("/!.unload -rs " + node.Name, WindowControl.SelectedWindow, null);
                            break;
                        case EditType.Plugins:
                            Scripting.ExecuteAlias("/!.unload -rl " + node.Name, WindowControl.SelectedWindow, null);
                            break;
                        case EditType.Command:
                            Scripting.ExecuteAlias("/!.unload -a " + node.Name, WindowControl.SelectedWindow, null);
                            break;
                    }
                }
                var tmp = node.Tag as MetaCustomRichTextBox;
                if (splitContainer1.Panel2.Controls.Contains(tmp))
                    splitContainer1.Panel2.Controls.Remove(tmp);
                if (initFiles.Contains(node.Name))
                    initFiles.Remove(node.Name);
                if (history.Contains(node.Name))
                    history.Remove(node.Name);
                if (treeView1.Nodes.Contains(node))
                    treeView1.Nodes.Remove(node);
            }
            // A single remaining node is selected. Otherwise the old index is reused if it is
            // still in range. Example: removing the selected third of three nodes leaves index 2
            // out of range, so the selection is left to the tree.
            if (treeView1.Nodes.Count == 1) treeView1.SelectedNode = treeView1.Nodes[0];
            else if (index > -1 && treeView1.Nodes.Count > 0 && index < treeView1.Nodes.Count) treeView1.SelectedNode = treeView1.Nodes[index];
            // When no editor remains, NewMenuItemClick runs so the form is never left empty.
            if (splitContainer1.Panel2.Controls.Count == 0) NewMenuItemClick(this, EventArgs.Empty);
        }

        /// <summary>
        /// Unloads every file in LoadedList, then clears all nodes and editors. If nothing is
        /// loaded, it returns without closing anything.
        /// </summary>
        private void UnloadAllClick(object sender, EventArgs e)
        {
            var tmp = 0;
            // Nodes are copied into an array first, so both loops run over a fixed snapshot.
            var nodesTemp = new TreebarNode[treeView1.Nodes.Count];
            treeView1.Nodes.CopyTo(nodesTemp, 0);
            foreach (var node in nodesTemp)
            {
                if (LoadedList.Contains(node.Name))
                    tmp++;
            }
            // Confirmation is asked even for a single loaded file. Cancel leaves everything open.
            if (tmp == 0 || RtlAwareBox.Show(this, string.Format(Language.AreYouSureUnload0Scripts, tmp), Language.Warning, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK) return;
            unloadedScripts.Clear();
            foreach (var node in nodesTemp)
            {
                // Files that are open but not in LoadedList are not unloaded, added to recent or
                // recorded in unloadedScripts, yet they are still closed by the clears below.
                if (!LoadedList.Contains(node.Name)) continue;
                InsertRecent(node.Name);
                if (!unloadedScripts.Contains(node.Name))
                    unloadedScripts.Add(node.Name);
                switch (editType)
                {
                    case EditType.Script:
                        Scripting.ExecuteAlias("/!.unload -rs " + node.Name, WindowControl.SelectedWindow, null);
                        break;
                    case EditType.Plugins:
                        Scripting.ExecuteAlias("/!.unload -rl " + node.Name, WindowControl.SelectedWindow, null);
                        break;
                    case EditType.Command:
                        Scripting.ExecuteAlias("/!.unload -a " + node.Name, WindowControl.SelectedWindow, null);
                        break;
                }
            }
            initFiles.Clear();
            treeView1.Nodes.Clear();
            splitContainer1.Panel2.Controls.Clear();
            // Right after Clear the panel has no controls, so NewMenuItemClick always runs here.
            if (splitContainer1.Panel2.Controls.Count == 0) NewMenuItemClick(this, EventArgs.Empty);
        }
        #endregion
    }
}
