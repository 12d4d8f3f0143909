/*
 * Provides the editor window's text re-indenting and bracket checking, its Edit, View, File and
 * Recent menu handlers, go-to and find commands, reset-to-default, and saving. Menu-opening
 * handlers read the active CustomRichTextBox, the tree selection and editType to decide which
 * items are enabled. Save All sends each editor box either to SaveAs, which first moves the shared
 * Scripting, LoadedList, initFiles and history entries from the old path to the new one, or to
 * SaveFile, which writes according to editType. Each editor box's Name holds its file path, and
 * the tree nodes are keyed by that same path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Properties;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.GUI {
    internal sealed partial class EditForm : SavedWindow {
        private void GetCheckBrackets(MetaCustomRichTextBox customRichTextBox, bool repaint, out int brackets, out int lastunbalance, out bool unchanged) {

            // The caret line and both scroll positions are saved here so they can be restored
            // after the text is replaced below.
            var lineindex = customRichTextBox.GetLineFromCharIndex(customRichTextBox.SelectionStart);
            var vertscroll = customRichTextBox.VerticalScrollPos;
            var horzscroll = customRichTextBox.HorizontalScrollPos;
            brackets = 0;
            lastunbalance = 0;
            // When true, the previous line ended in "$&", and the current line gets one extra
            // indent level.
            var firstline = false;
            var onlyonce = false;
            var bracketscount = 0;
            var bracketscount2 = 0;
            var menubrackets = 0;
            var ismenu = false;
            var commentcount = 0;
            // Each rebuilt line ends with this single character, and the result is passed through
            // FixEndings before it is compared or written back.
            var newLine = (newEditor ? '\n' : '\r');
            StringBuilder sb = new StringBuilder();
            var lines = 0;
            foreach (
                var line in
                customRichTextBox.Lines) {
                var l = line.TrimStart(' ');
                if (Strings.SafeSubstring(l, 0, 2) == "/*") {
                    commentcount++;
                }
                if (commentcount > 0) {
                    ismenu = true;
                }

                // Lines starting with ';' are indented at the current depth but never scanned for
                // brackets.
                if ((l.Length > 0 && l[0] == ';')) {
                    //Skip lines starting with ;
                    if (!string.IsNullOrEmpty(l)) {
                        sb.Append(Strings.Repeat("  ", (brackets + (ismenu ? menubrackets : 0))));
                        sb.Append(l);
                    }
                    sb.Append(newLine);
                    lines++;
                    continue;
                }
                var tmpbrackets = brackets;
                var mbrackets = menubrackets;
                // The depths before this line are kept in tmpbrackets and mbrackets so the line
                // can be indented at the smaller of its before and after depths.
                for (var k = 0; k < l.Length; k++) {
                    switch (l[k]) {
                        case '{':
                            //ignore all { unless we have a space after it
                            if (k != 0 && l[k - 1] != ' ' && l[k - 1] != ':' ||
                                (k + 1 < l.Length && l[k + 1] != ' ' && l[k + 1] != '\n' && l[k + 1] != '\r')) {
                                continue;
                            }
                            if (ismenu) {
                                menubrackets++;
                            } else {
                                bracketscount++;
                                brackets++;
                            }
                            break;
                        case '}':
                            //Ignore all } unless we have a space after it
                            if (k != 0 && l[k - 1] != ' ') {
                                continue;
                            }
                            if (k + 1 < l.Length && l[k + 1] != ' ' && l[k + 1] != '\n' && l[k + 1] != '\r') {
                                continue;
                            }
                            if (ismenu) {
                                menubrackets--;
                                // The depth is clamped at 0, so an extra '}' cannot make later
                                // lines indent negatively.
                                if (menubrackets < 0) {
                                    menubrackets = 0;
                                }
                            } else {
                                bracketscount2++;
                                brackets--;
                                if (brackets < 0) {
                                    brackets = 0;
                                }
                                // The first time closing brackets outnumber opening ones, this
                                // line is recorded and later unbalance tracking stops.
                                if (!onlyonce && bracketscount2 > bracketscount) {
                                    lastunbalance = lines + 1;
                                    onlyonce = true;
                                }
                            }
                            break;
                    }
                }
                if (!string.IsNullOrEmpty(l)) {
                    if (ismenu && Strings.SafeSubstring(l, l.Length - 2, 2) == "*/") {
                        // Using the smaller of the before and after depths keeps the "{" and "}"
                        // lines at the outer level. With "a {", "b", "}", the depths go 0→1, 1→1,
                        // 1→0, giving indents of 0, 2 and 0 spaces.
                        sb.Append(Strings.Repeat("  ",
                                                 ((brackets <= tmpbrackets ? brackets : tmpbrackets) +
                                                  (firstline ? 1 : 0))));
                        sb.Append(l);
                    } else {
                        sb.Append(Strings.Repeat("  ",
                                                 ((brackets <= tmpbrackets ? brackets : tmpbrackets) +
                                                  (ismenu
                                                       ? (menubrackets <= mbrackets ? menubrackets : mbrackets)
                                                       : 0) + (firstline ? 1 : 0))));
                        sb.Append(l);
                    }
                }
                sb.Append(newLine);
                if (!ismenu && !onlyonce) {
                    if (lastunbalance == 0 && brackets != 0) {
                        lastunbalance = lines + 1;
                    }
                    if (lastunbalance > 0 && brackets == 0) {
                        lastunbalance = 0;
                    }
                }
                // firstline is decided after the line is processed, so it affects the indent of
                // the next line only.
                firstline = (!ismenu && l.TrimEnd(' ', '\r', '\n').EndsWith("$&", StringComparison.Ordinal));
                lines++;
                if (Strings.SafeSubstring(l, l.Length - 2, 2) == "*/") {
                    commentcount--;
                    if (commentcount < 0) {
                        commentcount = 0;
                    }
                    if (commentcount == 0) {
                        ismenu = false;
                        menubrackets = 0;
                    }
                }
            }
            // The loop adds a line break after every line, so the final one is dropped to avoid
            // adding a trailing empty line.
            if (sb.Length > 0 && sb[sb.Length - 1] == newLine) {
                sb.Remove(sb.Length - 1, 1);
            }

            var s = FixEndings(sb.ToString(), true);
            unchanged = Strings.Compare(customRichTextBox.RealText, s, false);
            // Repainting is stopped before the replacement. It is only restarted when repaint is
            // true, which leaves the caller to restart it otherwise.
            customRichTextBox.StopRepaint();
            if (!unchanged) {
                // The whole text is replaced through the selection rather than by assigning it,
                // and TriggerTextChanged is then raised explicitly.
                customRichTextBox.Select(0, customRichTextBox.TextLength);
                customRichTextBox.SelectedText = s;
                customRichTextBox.TriggerTextChanged();
            }

            if (onlyonce) {
                brackets = -1;
            }
            // When the text is balanced and already formatted, the caret and scroll positions are
            // left untouched.
            if (brackets == 0 & unchanged) {
                if (repaint) {
                    customRichTextBox.StartRepaint();
                }
                return;
            }
            // If the text is balanced, the caret returns to the saved line. Otherwise it goes to
            // the 0-based start of the unbalanced line, and a -1 index puts it at the end of the
            // text.
            var index =
                customRichTextBox.GetFirstCharIndexFromLine(brackets == 0 ? lineindex : lastunbalance - 1);
            customRichTextBox.Select(index > -1 ? index : customRichTextBox.TextLength, 0);
            customRichTextBox.VerticalScrollPos = vertscroll;
            customRichTextBox.HorizontalScrollPos = horzscroll;
            if (repaint) {
                customRichTextBox.StartRepaint();
            }
        }

        /// <summary>
        /// Rebuilds the View menu each time it opens, with one item per tree node. Only the first
        /// nine get a "1 " to "9 " prefix.
        /// </summary>
        private void ViewMenuItemOnOpening(object sender, EventArgs e) {
            viewMenuItem.DropDownItems.Clear();
            var ptr = viewMenuItem.DropDownItems;
            for (var i = 0; i < treeView1.Nodes.Count; i++) {
                // Each level holds 20 items before a "More.." submenu is added and filling
                // continues inside it. With 45 nodes, the top level gets 20 items plus More, that
                // submenu gets 20 plus More, and the last 5 go one level deeper.
                if (ptr.Count > 19) {
                    var cmi = new CustomMenuItem();
                    cmi.Text = Language.More + "..";
                    ptr.Add(cmi);
                    ptr = cmi.DropDownItems;
                }

                var node = treeView1.Nodes[i];
                var item = new CustomMenuItem();
                // Menu entries show the node text, while file-based types show just the file name
                // taken from the node's path key.
                item.Text = (i + 1 < 10 ? (i + 1) + " " : string.Empty) +
                            (editType == EditType.Menu ? treeView1.Nodes[i].Text : Path.GetFileName(treeView1.Nodes[i].Name));
                // The node is captured per iteration, so each item selects its own node and then
                // returns focus to the editor.
                item.Click += delegate {
                    treeView1.SelectedNode = node;
                    if (CustomRichTextBox != null) {
                        CustomRichTextBox.Focus();
                    }
                };
                if (node == treeView1.SelectedNode) {
                    item.Checked = true;
                }
                ptr.Add(item);
            }
        }

        private void EditMenuItemOnOpening(object sender, EventArgs e) {
            undoMenuItem.Enabled = (CustomRichTextBox != null && CustomRichTextBox.CanUndo);
            redoMenuItem.Enabled = (CustomRichTextBox != null && CustomRichTextBox.CanRedo);
            cutMenuItem.Enabled = (CustomRichTextBox != null && CustomRichTextBox.SelectionLength > 0);
            copyMenuItem.Enabled = (CustomRichTextBox != null && CustomRichTextBox.SelectionLength > 0);
            // Paste is offered when either Unicode or plain text is available, which matches the
            // order PasteMenuItemClick tries.
            pasteMenuItem.Enabled = (CustomRichTextBox != null && (CustomRichTextBox.CanPaste(DataFormats.GetFormat(DataFormats.UnicodeText)) || CustomRichTextBox.CanPaste(DataFormats.GetFormat(DataFormats.Text))));
            deleteTextMenuItem.Enabled = (CustomRichTextBox != null && CustomRichTextBox.SelectionLength > 0);
        }

        private void UndoMenuItemClick(object sender, EventArgs e) {
            if (CustomRichTextBox != null) {
                CustomRichTextBox.Undo();
            }
        }

        private void RedoMenuItemClick(object sender, EventArgs e) {
            if (CustomRichTextBox != null) {
                CustomRichTextBox.Redo();
            }
        }

        private void CutMenuItemClick(object sender, EventArgs e) {
            if (CustomRichTextBox != null) {
                CustomRichTextBox.Cut();
            }
        }

        private void CopyMenuItemClick(object sender, EventArgs e) {
            if (CustomRichTextBox != null) {
                CustomRichTextBox.Copy();
            }
        }

        private void PasteMenuItemClick(object sender, EventArgs e) {
            if (CustomRichTextBox != null) {
                // Unicode text is preferred, with plain text as the fallback format.
                CustomRichTextBox.Paste(CustomRichTextBox.CanPaste(DataFormats.GetFormat(DataFormats.UnicodeText))
                                            ? DataFormats.GetFormat(DataFormats.UnicodeText)
                                            : DataFormats.GetFormat(DataFormats.Text));
            }
        }

        private void DeleteTextClick(object sender, EventArgs e) {
            if (CustomRichTextBox != null) {
                CustomRichTextBox.SelectedText = string.Empty;
            }
        }

        private void SelectallMenuItemClick(object sender, EventArgs e) {
            if (CustomRichTextBox != null) {
                CustomRichTextBox.SelectAll();
            }
        }

        private void GotoMenuItemClick(object sender, EventArgs e) {
            if (CustomRichTextBox == null) {
                return;
            }
            // The dialog result value is read afterwards from
            // Options.Options.MainForm.PopupString, not from the Popup object.
            using (MainForm.Popup = new Popup(this, Language.GoToLine, Language.Line, string.Empty, "e", new List<string>())) {
                if (MainForm.Popup.ShowDialog(MainForm.GetTopForm(this)) != DialogResult.OK) {
                    return;
                }
            }
            int line;
            if (Options.Options.MainForm.PopupString.Length <= 0) {
                return;
            }
            // The user enters a 1-based line number. It is turned into a 0-based index and clamped
            // to 0 through the line count, so "1" and any value of 0 or less both go to the first
            // line.
            line = Num.ToInt(Options.Options.MainForm.PopupString, 0) - 1;
            if (line < 0) {
                line = 0;
            }

            var lines = CustomRichTextBox.Lines.Length;
            if (line > lines) {
                // A value equal to the line count is one past the last line, and the -1 check
                // below then puts the caret at the end of the text.
                line = lines;
            }

            var index =
                CustomRichTextBox.GetFirstCharIndexFromLine(line);
            CustomRichTextBox.Select(index > -1 ? index : CustomRichTextBox.TextLength, 0);
        }

        private void GotoCharMenuItemClick(object sender, EventArgs e) {
            if (CustomRichTextBox == null) {
                return;
            }
            using (MainForm.Popup = new Popup(this, Language.GoToCharacter, Language.Character, string.Empty, "e", new List<string>())) {
                if (MainForm.Popup.ShowDialog(MainForm.GetTopForm(this)) != DialogResult.OK) {
                    return;
                }
            }
            int charindex;
            if (Options.Options.MainForm.PopupString.Length <= 0) {
                return;
            }
            // The same 1-based to 0-based conversion applies to characters, clamped to 0 through
            // TextLength so Select never gets an out-of-range start.
            charindex = Num.ToInt(Options.Options.MainForm.PopupString, 0) - 1;
            if (charindex < 0) {
                charindex = 0;
            }

            var len = CustomRichTextBox.TextLength;
            if (charindex > len) {
                charindex = len;
            }

            CustomRichTextBox.Select(charindex, 0);
        }

        private void FindClick(object sender, EventArgs e) {
            if (!searchBox.Visible) {
                searchBox.Visible = true;
            }
            searchBox.Focus();
        }

        private void FindAllClick(object sender, EventArgs e) {
            if (!searchBox.Visible) {
                searchBox.Visible = true;
            }
            // Find All is the same as Find, except that it also turns on the search box's
            // SearchAll option first.
            if (!searchBox.SearchAll.Checked) {
                searchBox.SearchAll.Checked = true;
            }
            searchBox.Focus();
        }

        private void FindnextClick(object sender, EventArgs e) {
            searchBox.SearchForward(sender, e);
        }

        private void FindprevClick(object sender, EventArgs e) {
            searchBox.SearchBackward(sender, e);
        }

        /// <summary>
        /// Restores the current editor content to its defaults. button3 is disabled while this runs
        /// and re-enabled on every exit path, including each cancelled confirmation.
        /// </summary>
        private void ResetClick(object sender, EventArgs e) {
            if (selectedItem == null) {
                return;
            }
            button3.Enabled = false;
            switch (editType) {
                case EditType.Users:
                    // Users and Vars write the in-memory data back to disk and then reload the box
                    // named by file from that file, with no confirmation.
                    UserAccessLevels.WriteUsers();
                    LoadFile(splitContainer1.Panel2.Controls[file] as MetaCustomRichTextBox);
                    break;
                case EditType.Vars:
                    UserVariables.SaveVars(false, true);
                    LoadFile(splitContainer1.Panel2.Controls[file] as MetaCustomRichTextBox);
                    break;
                case EditType.Menu:
                    // The '*' characters are removed from the node text before it is used as the
                    // menu section name, both in the prompt and in the lookup.
                    if (RtlAwareBox.Show(this, string.Format(Language.Areyousureyouwanttoresetmenu, treeView1.SelectedNode.Text.Replace("*", string.Empty)), Language.Warning,
                            MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK) {
                        button3.Enabled = true;
                        return;
                    }
                    var menudata = new List<string>();
                    // The built-in menu resource is split on CRLF, and only the selected section
                    // is read back from it by ReadMenuSection.
                    var tmpMenu = Resources.DefaultMenu.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    menudata.AddRange(tmpMenu);
                    bool sectionFound;
                    ReadMenuSection(treeView1.SelectedNode.Text.Replace("*", string.Empty), menudata, out sectionFound, false);
                    // The reset is only applied in the editor, so marking the box edited leaves
                    // saving to the user.
                    if (CustomRichTextBox != null && !CustomRichTextBox.IsEdited) {
                        CustomRichTextBox.IsEdited = true;
                    }
                    break;
                case EditType.Command:
                    if (RtlAwareBox.Show(this, string.Format(Language.Areyousureyouwanttoresetcustomcommands), Language.Warning, MessageBoxButtons.OKCancel,
                            MessageBoxIcon.Warning) != DialogResult.OK) {
                        button3.Enabled = true;
                        return;
                    }
                    // Commands and nicklist buttons are reset by replacing the whole box text with
                    // the line-ending-fixed default resource. They are then marked edited, but not
                    // saved.
                    CustomRichTextBox.RealText = FixEndings(Resources.DefaultCommands, false);
                    if (!CustomRichTextBox.IsEdited) {
                        CustomRichTextBox.IsEdited = true;
                    }
                    break;
                case EditType.NicklistButtons:
                    if (RtlAwareBox.Show(this, string.Format(Language.AreYouSureResetNicklistButtons), Language.Warning, MessageBoxButtons.OKCancel,
                            MessageBoxIcon.Warning) != DialogResult.OK) {
                        button3.Enabled = true;
                        return;
                    }
                    CustomRichTextBox.RealText = FixEndings(Resources.DefaultNicklistButtons, false);
                    if (!CustomRichTextBox.IsEdited) {
                        CustomRichTextBox.IsEdited = true;
                    }
                    break;
            }
            button3.Enabled = true;
        }

        private void FileMenuItemOnOpening(object sender, EventArgs e) {
            // Restore is available whenever the recent list has entries. Ignore starts disabled
            // and is only re-enabled below for scripts.
            restoreMenuItem.Enabled = (LastList.Count > 0);
            ignoreMenuItem.Enabled = false;
            if (editType == EditType.Menu) {
                renameMenuItem.Enabled = false;
                ignoreMenuItem.Enabled = false;
                deleteMenuItem.Enabled = false;
            }
            // For types other than Script, Command and Plugins, the remaining items keep whatever
            // state they had.
            if (editType != EditType.Script && editType != EditType.Command && editType != EditType.Plugins) {
                return;
            }
            saveAsMenuItem.Enabled = treeView1.SelectedNodes.Count == 1;
            renameMenuItem.Enabled = treeView1.SelectedNodes.Count == 1 && !(editType == EditType.Menu);
            ignoreMenuItem.Enabled = editType == EditType.Script && treeView1.SelectedNodes.Count > 0;
            // Unload and reload apply only when the selected node's path is currently in
            // LoadedList.
            unloadMenuItem.Enabled = treeView1.SelectedNode != null && LoadedList.Contains(treeView1.SelectedNode.Name);
            reloadMenuItem.Enabled = treeView1.SelectedNode != null && LoadedList.Contains(treeView1.SelectedNode.Name);
        }

        private void SaveAllMenuItemOnClick(object sender, EventArgs e) {
            switch (editType) {
                case EditType.Command:
                case EditType.Script:
                case EditType.Plugins:
                    // For file-based types, a box whose path does not exist on disk goes through
                    // SaveAs with no name, which asks the user for a file. The others are written
                    // in place.
                    for (var i = 0; i < splitContainer1.Panel2.Controls.Count; i++) {
                        if (!File.Exists(splitContainer1.Panel2.Controls[i].Name)) {
                            SaveAs(splitContainer1.Panel2.Controls[i] as MetaCustomRichTextBox, string.Empty);
                        } else {
                            SaveFile(splitContainer1.Panel2.Controls[i] as MetaCustomRichTextBox);
                        }
                    }
                    break;
                case EditType.Menu:
                    for (var i = 0; i < splitContainer1.Panel2.Controls.Count; i++) {
                        SaveFile(splitContainer1.Panel2.Controls[i] as MetaCustomRichTextBox);
                    }
                    break;
                default:
                    SaveFile(selectedItem);
                    break;
            }
            // Only the active box's edited flag is cleared here. The boxes saved in the loop have
            // their own flags cleared by SaveFile or SaveAs.
            if (CustomRichTextBox.IsEdited) {
                CustomRichTextBox.IsEdited = false;
            }
            if (editType == EditType.Plugins) {
                return;
            }
            // After saving, scripts are reloaded for every type except Plugins.
            Scripts.Load(true);
        }

        /// <summary>
        /// Saves the box under a new path and moves every per-file record from the old path to the
        /// new one before writing. It returns true only when such a rename happened.
        /// </summary>
        private bool SaveAs(MetaCustomRichTextBox customRichTextBox, string file = "") {
            if (customRichTextBox == null) {
                return false;
            }
            var oldFile = customRichTextBox.Name;
            // A non-empty file argument skips the save dialog. For Plugins, the dialog filter is
            // built from the engine's name and extension, as in "Name (*.ext)|*.ext".
            var newFile = !string.IsNullOrEmpty(file)
                              ? file
                              : Choose.SaveFile(MainForm.GetTopForm(this), oldFile,
                                                editType == EditType.Plugins
                                                    ? (engine.Name + " (*" + engine.Extension + ")|*" + engine.Extension)
                                                    : "6", true);
            if (string.IsNullOrEmpty(newFile)) {
                return false;
            }
            // Choosing the same path (case-insensitive) as an existing file just saves in place
            // and reports false, because no rename took place.
            if (Strings.Compare(newFile, oldFile, true) && File.Exists(newFile)) {
                SaveFile(customRichTextBox);
                return false;
            }
            // Refuses to overwrite a path that is in LoadedList, leaving everything unchanged.
            if (LoadedList.Contains(newFile)) {
                RtlAwareBox.Show("The file '" + newFile + "' is currently loaded and in use", Language.SaveAs, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (editType == EditType.Script) {
                // Scroll positions follow the file. The old entry is dropped and the new path
                // starts at {0, 0, 0}. If only the new path had an entry, it is reset to zeros.
                if (Scripting.ScriptsScrollPos.ContainsKey(oldFile)) {
                    Scripting.ScriptsScrollPos.Remove(oldFile);
                    if (!Scripting.ScriptsScrollPos.ContainsKey(newFile)) {
                        Scripting.ScriptsScrollPos.Add(newFile, new[] {0, 0, 0});
                    }
                } else if (Scripting.ScriptsScrollPos.ContainsKey(newFile)) {
                    Scripting.ScriptsScrollPos[newFile] = new[] { 0, 0, 0 };
                }
            } else if (editType == EditType.Command) {
                if (Scripting.AliasScrollPos.ContainsKey(oldFile)) {
                    Scripting.AliasScrollPos.Remove(oldFile);
                    if (!Scripting.AliasScrollPos.ContainsKey(newFile)) {
                        Scripting.AliasScrollPos.Add(newFile, new[] { 0, 0, 0 });
                    }
                } else if (Scripting.AliasScrollPos.ContainsKey(newFile)) {
                    Scripting.AliasScrollPos[newFile] = new[] { 0, 0, 0 };
                }
            }

            if (editType == EditType.Script) {
                // The ignored flag follows the file. If the old path was ignored, the new one
                // becomes ignored; otherwise the new path is removed from the ignored list.
                if (Scripting.IgnoredScripts.Contains(oldFile)) {
                    Scripting.IgnoredScripts.Remove(oldFile);
                    if (!Scripting.IgnoredScripts.Contains(newFile)) {
                        Scripting.IgnoredScripts.Add(newFile);
                    }
                } else if (Scripting.IgnoredScripts.Contains(newFile)) {
                    Scripting.IgnoredScripts.Remove(newFile);
                }
                // Cached loaded bytes are removed for both paths, so neither keeps an entry after
                // the rename.
                if (Scripting.LoadedScriptsBytes.ContainsKey(oldFile)) {
                    Scripting.LoadedScriptsBytes.Remove(oldFile);
                }
                if (Scripting.LoadedScriptsBytes.ContainsKey(newFile)) {
                    Scripting.LoadedScriptsBytes.Remove(newFile);
                }
            } else if (editType == EditType.Command) {
                if (Scripting.LoadedAliasesBytes.ContainsKey(oldFile)) {
                    Scripting.LoadedAliasesBytes.Remove(oldFile);
                }
                if (Scripting.LoadedAliasesBytes.ContainsKey(newFile)) {
                    Scripting.LoadedAliasesBytes.Remove(newFile);
                }
            }

            if (LoadedList.Contains(newFile)) {
                LoadedList.Remove(newFile);
            }

            // The new path takes the old path's position in LoadedList, or is appended if the old
            // path was not listed. Plugins are not recorded there.
            var index = LoadedList.GetIndex(oldFile);
            if (editType != EditType.Plugins) {
                if (index > -1) {
                    LoadedList.Remove(oldFile);
                    LoadedList.Insert(index, newFile);
                } else {
                    LoadedList.Add(newFile);
                }
            }

            if (initFiles.Contains(oldFile)) {
                initFiles.Remove(oldFile);
                initFiles.Add(newFile);
            }
            // History keeps its order by putting the new path at the old one's index.
            index = history.GetIndex(oldFile);
            if (index > -1) {
                history.Remove(oldFile);
                history.Insert(index, newFile);
            }
            // The command and script lists are saved now, after LoadedList has been updated, so
            // they refer to the new path.
            switch (editType) {
                case EditType.Command:
                    Scripts.SaveCommands();
                    break;
                case EditType.Script:
                    Scripts.Save();
                    break;
            }
            if (customRichTextBox.IsEdited) {
                customRichTextBox.IsEdited = false;
            }
            var trimmedFile = Path.GetFileNameWithoutExtension(newFile);
            // The tree node is looked up by the box's old Name, so this has to run before the Name
            // is changed below.
            if (editType != EditType.Menu) {
                customRichTextBox.Text = string.IsNullOrEmpty(trimmedFile) ? string.Empty : trimmedFile;
                if (treeView1.Nodes.ContainsKey(customRichTextBox.Name)) {
                    treeView1.Nodes[customRichTextBox.Name].Text = customRichTextBox.Text;
                    treeView1.Nodes[customRichTextBox.Name].Name = newFile;
                }
            }
            customRichTextBox.Name = newFile;
            if (Strings.Compare(selectedItem.Name, customRichTextBox.Name, true)) {
                selectedItem.Name = newFile;
            }
            UpdateTitle();
            // A plugin that was loaded under the old path is unloaded through an internal alias
            // command.
            if (editType == EditType.Plugins && LoadedList.Contains(oldFile)) {
                Scripting.ExecuteAlias("/!.unload -rl " + oldFile, WindowControl.SelectedWindow, null, 0, false, false, false);
            }
            // The text itself is written last. Menus use the box Text as the menu name, and every
            // other type goes through SaveScript.
            switch (editType) {
                case EditType.Menu:
                    SetMenuFile(newFile, customRichTextBox.Text);
                    SaveMenu(customRichTextBox.Text);
                    break;
                default:
                    SaveScript(customRichTextBox, true);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Writes one box's content according to editType and returns false if the write fails.
        /// button1 is disabled while the save runs.
        /// </summary>
        private bool SaveFile(MetaCustomRichTextBox customRichTextBox) {
            if (customRichTextBox == null) {
                return false;
            }
            button1.Enabled = false;
            switch (editType) {
                case EditType.Vars:
                    // The cached loaded bytes for this path are removed before rewriting the file.
                    if (Scripting.LoadedOtherBytes.ContainsKey(customRichTextBox.Name)) {
                        Scripting.LoadedOtherBytes.Remove(customRichTextBox.Name);
                    }
                    // Whether the file existed is recorded before the write, so a newly created
                    // file can be loaded back into the box afterwards.
                    var exists = File.Exists(customRichTextBox.Name);
                    StringBuilder sb = new StringBuilder();
                    foreach (var s in customRichTextBox.Lines) {
                        if (string.IsNullOrEmpty(s.Trim())) {
                            continue;
                        }
                        var line = s;
                        var location = 0;
                        // Finds the first space in each non-blank line, which becomes the '='
                        // separator. "%nick bob smith" is saved as "%nick=bob smith".
                        for (var i = 0; i < line.Length; i++) {
                            if (line[i] != ' ') {
                                continue;
                            }

                            location = i;
                            break;
                        }
                        // A line with no space, or one that starts with a space, gives location 0
                        // and is left out of the file.
                        if (location == 0) {
                            continue;
                        }
                        sb.Append(line.Substring(0, location));
                        sb.Append('=');
                        sb.Append(line.Substring(location + 1, line.Length - location - 1));
                        sb.Append(Environment.NewLine);
                    }

                    // The file is written without a BOM, after the line endings are normalised by
                    // FixEndings.
                    if (!Files.WriteFileNoBom(customRichTextBox.Name, FixEndings(sb.ToString(), false), false)) {
                        RtlAwareBox.Show(this, string.Format("There was an error saving the file: {0}", customRichTextBox.Name), Language.Error, MessageBoxButtons.OK,
                                         MessageBoxIcon.Error);
                        return false;
                    }
                    if (!exists) {
                        LoadFile(customRichTextBox);
                    }
                    break;
                case EditType.Script:
                case EditType.Command:
                case EditType.Plugins:
                    SaveScript(customRichTextBox, false);
                    break;
                case EditType.Menu:
                    SaveMenu(customRichTextBox.Text);
                    break;
                default:
                    // Other types, including Users and NicklistButtons, are saved line by line
                    // with blank lines removed.
                    StringBuilder sb1 = new StringBuilder();
                    foreach (var s in customRichTextBox.Lines) {
                        if (string.IsNullOrEmpty(s.Trim())) {
                            continue;
                        }
                        sb1.Append(s);
                        sb1.Append(Environment.NewLine);
                    }
                    if (Scripting.LoadedOtherBytes.ContainsKey(customRichTextBox.Name)) {
                        Scripting.LoadedOtherBytes.Remove(customRichTextBox.Name);
                    }
                    exists = File.Exists(customRichTextBox.Name);
                    if (!Files.WriteFileNoBom(customRichTextBox.Name, FixEndings(sb1.ToString(), false), false)) {
                        RtlAwareBox.Show(this, string.Format("There was an error saving the file: {0}", customRichTextBox.Name), Language.Error, MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                        return false;
                    }
                    if (!exists) {
                        LoadFile(customRichTextBox);
                    }
                    if (editType != EditType.NicklistButtons) {
                        break;
                    }
                    // After nicklist buttons are saved, the definitions are reloaded. If buttons
                    // are shown, they are rebuilt in every channel nicklist and in the docked
                    // nicklist.
                    Options.Options.LoadNicklistButtons();
                    if (!NicklistBox.NicklistShowButtons) {
                        break;
                    }
                    foreach (FormWindow fw in WindowControl.Windows) {
                        if (fw.WindowType == WindowType.Channel && fw.Nicklist != null) {
                            fw.Nicklist.ToggleButtons(true, true);
                        }
                    }
                    Options.Options.MainForm.DockManager.NicklistBox.ToggleButtons(true, true);
                    break;
            }
            if (customRichTextBox.IsEdited) {
                customRichTextBox.IsEdited = false;
            }
            // Vars and Users files are loaded back through internal alias commands, so the running
            // state matches the saved file.
            if (editType == EditType.Vars) {
                Scripting.ExecuteAlias("/!.load -rv " + customRichTextBox.Name, WindowControl.SelectedWindow, null, 0, false, false, false);
            }
            if (editType == EditType.Users) {
                Scripting.ExecuteAlias("/!.load -ru " + customRichTextBox.Name, WindowControl.SelectedWindow, null, 0, false, false, false);
            }
            button1.Enabled = true;
            return true;
        }

        /// <summary>
        /// Rebuilds the Recent menu from LastList as "n: - path" entries, with a leading ".\"
        /// hidden from the shown text. The full entry is kept in Tag.
        /// </summary>
        private void ResetRecent() {
            recentMenuItem.Enabled = (LastList.Count > 0);
            recentMenuItem.DropDownItems.Clear();
            var lst = new List<ToolStripItem>();
            for (var i = 0; i < LastList.Count; i++) {
                var ts = new CustomMenuItem();
                ts.Text = string.Format("{0}: - {1}", (i + 1), (LastList[i].StartsWith(".\\", StringComparison.Ordinal) ? LastList[i].Substring(2) : LastList[i]));
                ts.Tag = LastList[i];
                ts.Click += LoadfileFromRecentMenu;
                lst.Add(ts);
            }
            recentMenuItem.DropDownItems.AddRange(lst.ToArray());
            // The separator and the Clear item are added only when there is at least one entry.
            if (lst.Count <= 0) {
                return;
            }
            recentMenuItem.DropDownItems.Add(new ToolStripSeparator());
            var clr = new CustomMenuItem();
            clr.Text = Language.Clear;
            clr.Click += delegate {
                LastList.Clear();
                UpdateRecent();
            };
            recentMenuItem.DropDownItems.Add(clr);
        }

        private void LoadfileFromRecentMenu(object sender, EventArgs e) {
            var ts = sender as CustomMenuItem;
            if (ts == null) {
                return;
            }

            // The stored entry is resolved through Files.FindPath, and nothing happens if the
            // resulting file is not found.
            var path = Files.FindPath(ts.Tag.ToString());
            if (File.Exists(path)) {
                LoadFile(path);
            }
        }
    }
}
