/*
 * Builds the editor's menus when they open and lets other code load, unload, reorder and restyle
 * the edit boxes this window holds. Each edit box is a control in splitContainer1.Panel2 keyed by
 * its file name and is paired with a treeView1 node of the same name, and most methods here look
 * both up by that name and keep them in step. The editType field decides which loaded and
 * last-edited lists apply and whether brackets are used. The to-do menu is rebuilt from the
 * selected box's text each time it opens, while the editors menu is filled once. Font settings are
 * parsed into shared static fields by SetFont and applied to every box by UpdateFontsColors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.IO;
using ZensaLix.Plugins;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using static ZensaLix.Utils.Enums;
using ZensaLix.IRC.Scripting.Classes;
using Color = System.Drawing.Color;
using ColorType = ZensaLix.Utils.Enums.Color;

namespace ZensaLix.GUI
{
    internal sealed partial class EditForm : SavedWindow
    {
        /// <summary>
        /// Handles show close icons menu changing
        /// </summary>
        private void ShowCloseIconsOnDropDownOpening(object sender, EventArgs e)
        {
            // At most one of the four items ends checked, for ShowCloseIcons values 0 to 3; any
            // other value leaves all four unchecked.
            showCloseIconsOff.Checked = Options.Options.ShowCloseIcons == 0;
            showCloseIconsHover.Checked = Options.Options.ShowCloseIcons == 1;
            showCloseIconsAlways.Checked = Options.Options.ShowCloseIcons == 2;
            showCloseIconsActive.Checked = Options.Options.ShowCloseIcons == 3;
        }

        /// <summary>
        /// Handles opening the editor menu drop down
        /// This allows editing multiple different scripts, aliases, etc from one window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditorsMenuItemOnDropDownOpening(object sender, EventArgs e)
        {
            // The list is built only while fewer than two items are present, so later openings
            // keep the first build and its Checked marks reflect editType as it was then. Each
            // item switches editors by running the /.!edit alias with its own switch against the
            // selected window instead of changing this form directly.
            if (editorsMenuItem.DropDownItems.Count < 2)
            {
                var tempCustomMenuItem = new CustomMenuItem();

                tempCustomMenuItem.Text = Language.EditScripts;
                tempCustomMenuItem.Checked = editType == EditType.Script;

                tempCustomMenuItem.Click += (o, args) =>
                    {
                        // The arguments after the window, null, 0 and three false flags, are the
                        // same for every item below; only the switch letter differs.
                        Scripting.ExecuteAlias("/.!edit -s", WindowControl.SelectedWindow, null, 0, false, false, false);
                    };

                editorsMenuItem.DropDownItems.Add(tempCustomMenuItem);

                tempCustomMenuItem = new CustomMenuItem();

                tempCustomMenuItem.Text = Language.EditAliases;
                tempCustomMenuItem.Checked = editType == EditType.Command;

                tempCustomMenuItem.Click += (o, args) =>
                {
                    Scripting.ExecuteAlias("/.!edit -a", WindowControl.SelectedWindow, null, 0, false, false, false);
                };

                editorsMenuItem.DropDownItems.Add(tempCustomMenuItem);

                tempCustomMenuItem = new CustomMenuItem();

                tempCustomMenuItem.Text = Language.EditMenus;
                tempCustomMenuItem.Checked = editType == EditType.Menu;

                tempCustomMenuItem.Click += (o, args) =>
                {
                    Scripting.ExecuteAlias("/.!edit -m", WindowControl.SelectedWindow, null, 0, false, false, false);
                };

                editorsMenuItem.DropDownItems.Add(tempCustomMenuItem);

                tempCustomMenuItem = new CustomMenuItem();

                tempCustomMenuItem.Text = Language.EditVariables;
                tempCustomMenuItem.Checked = editType==EditType.Vars;

                tempCustomMenuItem.Click += (o, args) =>
                {
                    Scripting.ExecuteAlias("/.!edit -v", WindowControl.SelectedWindow, null, 0, false, false, false);
                };

                editorsMenuItem.DropDownItems.Add(tempCustomMenuItem);

                tempCustomMenuItem = new CustomMenuItem();

                tempCustomMenuItem.Text = Language.EditUsers;
                tempCustomMenuItem.Checked = editType == EditType.Users;

                tempCustomMenuItem.Click += (o, args) =>
                {
                    Scripting.ExecuteAlias("/.!edit -u", WindowControl.SelectedWindow, null, 0, false, false, false);
                };

                editorsMenuItem.DropDownItems.Add(tempCustomMenuItem);

                tempCustomMenuItem = new CustomMenuItem();

                tempCustomMenuItem.Text = Language.EditSlaps;
                tempCustomMenuItem.Checked = editType == EditType.Slap;

                tempCustomMenuItem.Click += (o, args) =>
                {
                    Scripting.ExecuteAlias("/.!edit -l", WindowControl.SelectedWindow, null, 0, false, false, false);
                };

                editorsMenuItem.DropDownItems.Add(tempCustomMenuItem);

                tempCustomMenuItem = new CustomMenuItem();

                tempCustomMenuItem.Text = Language.EditNowPlaying;
                tempCustomMenuItem.Checked = editType == EditType.NowPlaying;

                tempCustomMenuItem.Click += (o, args) =>
                {
                    Scripting.ExecuteAlias("/.!edit -n", WindowControl.SelectedWindow, null, 0, false, false, false);
                };

                editorsMenuItem.DropDownItems.Add(tempCustomMenuItem);

                tempCustomMenuItem = new CustomMenuItem();

                tempCustomMenuItem.Text = Language.EditQuits;
                tempCustomMenuItem.Checked = editType == EditType.Quit;

                tempCustomMenuItem.Click += (o, args) =>
                {
                    Scripting.ExecuteAlias("/.!edit -q", WindowControl.SelectedWindow, null, 0, false, false, false);
                };

                editorsMenuItem.DropDownItems.Add(tempCustomMenuItem);

                tempCustomMenuItem = new CustomMenuItem();

                tempCustomMenuItem.Text = Language.EditNicklistButtons;
                tempCustomMenuItem.Checked = editType == EditType.NicklistButtons;

                tempCustomMenuItem.Click += (o, args) =>
                {
                    Scripting.ExecuteAlias("/.!edit -i", WindowControl.SelectedWindow, null, 0, false, false, false);
                };

                editorsMenuItem.DropDownItems.Add(tempCustomMenuItem);
            }
        }

        /// <summary>
        /// Handles opening the to-do menu drop down
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TodoMenuItemOnDropDownOpening(object sender, EventArgs e)
        {
            // Cleared on every opening, so the list follows edits made since the last time it was
            // shown.
            todoMenuItem.DropDownItems.Clear();

            // Starts at -1 so the increment at the top of the loop gives a zero-based line index,
            // the same numbering GetFirstCharIndexFromLine uses in the click handlers.
            var lineCount = -1;
            var todoItems = new List<PriorityItem>();

            var isMultiLineComment = false;

            // Collect the to-do items
            foreach (var line in CustomRichTextBox.Lines)
            {
                lineCount++;

                var tempLine = line.TrimStart();

                if (tempLine.StartsWith(";TODO", StringComparison.OrdinalIgnoreCase)
                    || tempLine.StartsWith(";//TODO", StringComparison.OrdinalIgnoreCase))
                {
                    isMultiLineComment = false;
                    tempLine = tempLine.Substring(1);
                }
                else if (tempLine.StartsWith("; TODO", StringComparison.OrdinalIgnoreCase)
                    || tempLine.StartsWith("; //TODO", StringComparison.OrdinalIgnoreCase))
                {
                    isMultiLineComment = false;
                    tempLine = tempLine.Substring(1).TrimStart(' ');
                }
                else if (tempLine.StartsWith("/* TODO", StringComparison.OrdinalIgnoreCase)
                    || tempLine.StartsWith("/* //TODO", StringComparison.OrdinalIgnoreCase))
                {
                    isMultiLineComment = false;
                    tempLine = tempLine.Substring(2).TrimStart(' ');
                }
                else if (isMultiLineComment
                    && (tempLine.StartsWith("TODO", StringComparison.OrdinalIgnoreCase)
                        || tempLine.StartsWith(" TODO", StringComparison.OrdinalIgnoreCase)))
                {
                    isMultiLineComment = false;
                    tempLine = tempLine.TrimStart(' ');
                }
                else
                {
                    isMultiLineComment = tempLine.Compare("/*");
                    tempLine = string.Empty;
                }

                if (!string.IsNullOrEmpty(tempLine))
                {
                    var todoText = string.Empty;
                    var todoPriority = 0;

                    var split = tempLine.Split(' ');

                    if (split.Length > 1)
                    {
                        // With priority
                        if (split[1].IsIntNumeric())
                        {
                            todoPriority = split[1].ToInt();
                            todoText = string.Join(" ", split, 2, split.Length - 2);
                        }
                        // Without priority
                        else
                            todoText = string.Join(" ", split, 1, split.Length - 1);
                    }
                    // Every matched line is recorded, even with empty text, together with its
                    // zero-based line index.
                    todoItems.Add(new PriorityItem
                    {
                        Line = lineCount,
                        Text = todoText.TrimStart(' '),
                        Priority = todoPriority
                    });
                }
            }

            // Sort item
            todoItems.Sort(new PrioritySorting());

            // Create a new drop down list
            for (var i = 0; i < todoItems.Count; i++)
            {
                // Items are handled in the order PrioritySorting left them.
                var item = todoItems[i];
                var line = item.Line.ToString();

                // Items are named by their line index, so a second item for the same line would be
                // skipped.
                if (!todoMenuItem.DropDownItems.ContainsKey(line))
                {
                    var textTooltip = (item.Line + 1) + ": - " + (string.IsNullOrEmpty(item.Text) ? "TODO" : item.Text);

                    var tempCustomMenuItem = new CustomMenuItem();

                    tempCustomMenuItem.Name = line;
                    tempCustomMenuItem.ToolTipText = textTooltip;
                    // Menu text is cut to 70 characters while the tooltip keeps the full string.
                    tempCustomMenuItem.Text = Strings.SafeSubstring(textTooltip, 0, 70);

                    tempCustomMenuItem.Click += (o, args) =>
                        {
                            // The handler captures the line name and parses it back to an index,
                            // putting the caret at the start of that line with nothing selected.
                            CustomRichTextBox.Select(CustomRichTextBox.GetFirstCharIndexFromLine(line.ToInt()), 0);
                            CustomRichTextBox.Focus();
                        };

                    todoMenuItem.DropDownItems.Add(tempCustomMenuItem);
                }
            }

            // The separator is added only when to-do entries exist, so an empty list shows just
            // the Add item.
            if (todoItems.Count > 0)
                todoMenuItem.DropDownItems.Add(new ToolStripSeparator());

            var tempCustomMenuItem2 = new CustomMenuItem();

            tempCustomMenuItem2.Text = Language.Add;

            tempCustomMenuItem2.Click += (o, args) =>
                {
                    // A null or empty answer leaves the text untouched.
                    var text = Other.Input(new List<string> { "TODO text:", "e" });

                    if (!string.IsNullOrEmpty(text))
                    {
                        // The caret and selection length are saved so they can be put back,
                        // shifted past the inserted comment, at the end.
                        var s = CustomRichTextBox.SelectionStart;
                        var k = CustomRichTextBox.SelectionLength;

                        text = ";TODO " + text;
                        int line = CustomRichTextBox.GetLineFromCharIndex(CustomRichTextBox.SelectionStart);
                        int c = 0;

                        if (line > 0)
                        {
                            // Only leading spaces are counted for the indent; the first other
                            // character, tab included, stops the count.
                            for (int i = 0; i < CustomRichTextBox.Lines[line].Length; i++)
                            {
                                if (CustomRichTextBox.Lines[line][i] != ' ')
                                    break;
                                c++;
                            }

                            int prevLineIndex = CustomRichTextBox.GetFirstCharIndexFromLine(line) - 1;
                            CustomRichTextBox.Select(prevLineIndex, 0);
                            text = Environment.NewLine + Strings.Repeat(" ", c) + text;
                            CustomRichTextBox.SelectedText = text;
                        }
                        else
                        {
                            // On the first line there is no earlier line to append to, so the
                            // comment goes at the very start, unindented, followed by a newline.
                            CustomRichTextBox.Select(0, 0);
                            text += Environment.NewLine;
                            CustomRichTextBox.SelectedText = text;
                        }
                        // The saved start moves forward by the inserted length minus one, and the
                        // saved selection length is applied again.
                        CustomRichTextBox.Select(s + text.Length - 1, k);
                    }
                };

            todoMenuItem.DropDownItems.Add(tempCustomMenuItem2);
        }

        /// <summary>
        /// Gets the plugin script engine
        /// </summary>
        internal PluginScriptEngine Engine
        {
            get { return engine; }
        }

        /// <summary>
        /// Gets the currently selected box
        /// </summary>
        internal MetaCustomRichTextBox CustomRichTextBox
        {
            get
            {
                // A box with no child controls is treated as no selection; callers get null in
                // both cases.
                if (selectedItem == null || selectedItem.Controls.Count <= 0)
                    return null;
                return selectedItem;
            }
        }

        /// <summary>
        /// Gets the line numbers of the currently selected box
        /// </summary>
        internal LineNumbers LineNumbers
        {
            get
            {
                // The gutter is taken as the second child of the selected box; with fewer than two
                // children, or a second child of another type, null is returned.
                if (selectedItem == null || selectedItem.Controls.Count <= 1)
                    return null;
                return selectedItem.Controls[1] as LineNumbers;
            }
        }

        /// <summary>
        /// Gets the currently selected item
        /// </summary>
        internal string SelectedItem
        {
            get
            {
                // An empty string, not null, means nothing is selected.
                if (selectedItem == null)
                    return string.Empty;
                return selectedItem.Name;
            }
        }

        /// <summary>
        /// Checks if the current box should show auto brackets
        /// </summary>
        internal bool UseBrackets
        {
            get
            {
                // Scripts, aliases, menus and nicklist buttons use brackets; every other edit
                // type, such as variables or users, gives false.
                return (editType == EditType.Script || editType == EditType.Command ||
                        editType == EditType.Menu ||
                        editType == EditType.NicklistButtons);
            }
        }

        /// <summary>
        /// Gets the loaded scripts/aliases
        /// </summary>
        private CsList LoadedList
        {
            get
            {
                // Plugin scripts are kept per engine extension; a missing entry is created and
                // stored on first access, so later reads return the same list. Other types not
                // listed get a new empty list on each call, so anything added to it is not kept.
                switch (editType)
                {
                    case EditType.Script:
                        return Scripting.LoadedScripts;
                    case EditType.Command:
                        return Scripting.LoadedAliases;
                    case EditType.Plugins:
                        if (!PluginControl.PluginHostv2.LoadedPluginScripts.ContainsKey(engine.Extension))
                            PluginControl.PluginHostv2.LoadedPluginScripts.Add(engine.Extension, new CsList());
                        return PluginControl.PluginHostv2.LoadedPluginScripts[engine.Extension];
                }
                return new CsList();
            }
        }

        /// <summary>
        /// Gets the last edited scripts/aliases
        /// </summary>
        private CsList LastList
        {
            get
            {
                // As with LoadedList, types not listed get a new empty list on each call, so
                // changes to it are lost.
                switch (editType)
                {
                    case EditType.Script:
                        return Options.Options.LastScripts;
                    case EditType.Command:
                        return Options.Options.LastAliases;
                    case EditType.Plugins:
                        return Options.Options.LastPluginScripts;
                }
                return new CsList();
            }
        }

        /// <summary>
        /// Gets the next script name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        internal string GetNext(string name)
        {
            // Wraps around, so the node after the last is the first. With fewer than two nodes, or
            // a name not in the tree, the result is an empty string.
            if (treeView1.Nodes.Count > 1 && treeView1.Nodes.ContainsKey(name))
            {
                var node = treeView1.Nodes[name].NextNode ?? treeView1.Nodes[0];
                if (node != null)
                    return node.Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the previous script name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        internal string GetPrevious(string name)
        {
            if (treeView1.Nodes.Count > 1 && treeView1.Nodes.ContainsKey(name))
            {
                // Wraps the other way: with nodes a, b and c, the one before a is c.
                var node = treeView1.Nodes[name].PrevNode ?? treeView1.Nodes[treeView1.Nodes.Count - 1];
                if (node != null)
                    return node.Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Sets the font for controls that need it
        /// fontstring: FontName|Size|FontStyle
        /// </summary>
        /// <param name="font"></param>
        internal static void SetFont(string font)
        {
            // Only the parsed name, size and style are stored in the shared static fields; open
            // boxes keep their current font until UpdateFontsColors builds a Font from these
            // fields.
            var fontItem = Fonts.ParseFont(font);
            EditFormFont = fontItem.Name;
            EditFormFontSize = fontItem.Size;
            EditFormFontStyle = fontItem.FontStyle;
        }

        /// <summary>
        /// Finds a box based off its name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        internal MetaCustomRichTextBox FindBox(string name)
        {
            // Null is returned both when no control has this name and when the named control is
            // not an edit box.
            if (splitContainer1.Panel2.Controls.ContainsKey(name))
                return splitContainer1.Panel2.Controls[name] as MetaCustomRichTextBox;
            return null;
        }

        /// <summary>
        /// Changes to the node with the specified name
        /// </summary>
        /// <param name="name"></param>
        internal void ChangeNode(string name)
        {
            // Unknown names are ignored; setting SelectedNode raises the tree's selection events.
            if (treeView1.Nodes.ContainsKey(name))
                treeView1.SelectedNode = treeView1.Nodes[name];
        }

        /// <summary>
        /// Handles external file loading
        /// This allows /loadscript /editscript filename to match an already loaded file
        /// or change the file name of the an already loaded one
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="currentFilename"></param>
        /// <param name="scriptpos"></param>
        internal void ExternalLoad(string filename, string currentFilename, int scriptpos)
        {
            // Special condition for loading/editing menu files
            if (editType == EditType.Menu)
            {
                // Check for an open menu file
                if (splitContainer1.Panel2.Controls.ContainsKey(currentFilename))
                {
                    // Change the name of this item
                    splitContainer1.Panel2.Controls[currentFilename].Name = filename;

                    // Update the menu/editbox
                    var menuSection = splitContainer1.Panel2.Controls[filename].Text;
                    bool sectionFound;
                    // The open menu box is renamed to the new file name, then its section, taken
                    // from the box's Text, is reread from the menu file. The sectionFound result is
                    // not used.
                    ReadMenuSection(menuSection, Files.ReadFile(GetMenuFileFromNode(menuSection)), out sectionFound, false);
                }
            }
            else
            {
                // A box is added only if none is keyed by this file name, so loading a file that
                // is already open reuses its box; LoadFile then runs on the box in either case.
                if (!splitContainer1.Panel2.Controls.ContainsKey(filename))
                {
                    AddEditBox(filename, Path.GetFileName(filename));
                }
                LoadFile(splitContainer1.Panel2.Controls[filename] as MetaCustomRichTextBox);

                // scriptpos is one-based. It is clamped to the node count and then lowered by one
                // for Insert: with three nodes, 5 becomes 3 and then index 2, moving the node to
                // the end. Zero or negative values leave the order as it is.
                if (scriptpos > 0 && 
                    treeView1.Nodes.Count > 1 && 
                    treeView1.Nodes.ContainsKey(filename)
                    )
                {
                    // Clamp the position to the node count
                    if (scriptpos > treeView1.Nodes.Count)
                        scriptpos = treeView1.Nodes.Count;
                    scriptpos--;

                    var node = treeView1.Nodes[filename];
                    // The selection is saved before the node is removed and put back after the
                    // insert, so it stays on the node that was selected before the move.
                    var oldNode = treeView1.SelectedNode;

                    treeView1.Nodes.Remove(node);
                    treeView1.Nodes.Insert(scriptpos, node);

                    if (oldNode != null)
                        treeView1.SelectedNode = oldNode;
                }
            }
        }

        /// <summary>
        /// Handles external file unloading
        /// This allows /unload to unload the current open file for editing
        /// </summary>
        /// <param name="filename"></param>
        internal void ExternalUnload(string filename)
        {
            // Nothing happens unless an edit box is keyed by this file name; the tree node is
            // removed only if one exists with that name.
            if (splitContainer1.Panel2.Controls.ContainsKey(filename))
            {
                if (treeView1.Nodes.ContainsKey(filename))
                {
                    var node = treeView1.Nodes[filename];

                    // Is this the current selected one?
                    if (node == treeView1.SelectedNode)
                    {
                        // Find a new node to use
                        var nextNode = node.NextNode ?? node.PrevNode;

                        // Remove the node
                        treeView1.Nodes.Remove(treeView1.Nodes[filename]);

                        // Change to a new node
                        if (nextNode != null)
                            treeView1.SelectedNode = nextNode;
                    }
                    else
                    {
                        // Just remove it as we won't be updating this on the UI
                        treeView1.Nodes.Remove(treeView1.Nodes[filename]);
                    }
                }

                // Remove the editbox
                splitContainer1.Panel2.Controls.Remove(splitContainer1.Panel2.Controls[filename]);

                // When the last box has been removed, the New menu handler runs as if it had been
                // clicked.
                if (splitContainer1.Panel2.Controls.Count == 0)
                    NewMenuItemClick(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handles external toggling scripts on/off
        /// </summary>
        internal void ExternalToggleColor()
        {
            for (var i = 0; i < treeView1.Nodes.Count; i++)
            {
                // Nodes are grayed when all scripts are disabled or the node's name is in the
                // ignored list, and otherwise take the tree's current fore color, so this must run
                // after that color is set.
                treeView1.Nodes[i].ForeColor = (Scripting.DisableScripts || Scripting.IgnoredScripts.Contains(treeView1.Nodes[i].Name))
                                                                  ? ThemeColors.GrayText
                                                                  : treeView1.ForeColor;
            }
        }

        /// <summary>
        /// Handles updating the colors/fonts
        /// </summary>
        internal void UpdateFontsColors()
        {
            treeView1.BackColor = ColorOptions.GetColor(ColorType.EditTree1BackColorControl);
            treeView1.ForeColor = ColorOptions.GetColor(ColorType.EditTree1ForeColorControl);
            // With line numbers off, the container gets a fixed light gray instead of the gutter
            // color.
            splitContainer1.BackColor = Options.Options.LineNumbers
                                            ? ColorOptions.GetColor(ColorType.EditTree3ForeColorControl)
                                            : Color.FromArgb(233, 233, 233);

            var currentBox = CustomRichTextBox;
            var currentLineNumbers = LineNumbers;

            // One Font built from the static fields of SetFont is given to every box and gutter
            // whose font differs, so unchanged controls are not reassigned.
            var tempFont = new Font(EditFormFont, EditFormFontSize, EditFormFontStyle);

            if (currentBox != null)
            {
                // Any exception while comparing or assigning the font is ignored, keeping the old
                // font and going on to the wrap and color settings.
                try
                {
                    if (!FontEquals(tempFont, currentBox.Font))
                        currentBox.Font = tempFont;
                }
                catch { }

                currentBox.WordWrap = Options.Options.WordWrap;
                currentBox.BackColor = ColorOptions.GetColor(ColorType.EditTree1BackColorControl);
                currentBox.ForeColor = ColorOptions.GetColor(ColorType.EditTree1ForeColorControl);
                // Only the selected box and gutter get an explicit Refresh here.
                currentBox.Refresh();
            }

            if (currentLineNumbers != null)
            {
                try
                {
                    if (!FontEquals(tempFont, currentLineNumbers.Font))
                        currentLineNumbers.Font = tempFont;
                }
                catch { }
                currentLineNumbers.BackColor = ColorOptions.GetColor(ColorType.EditTree3ForeColorControl);
                // The gutter uses the EditTree3 colors with fore and back swapped against their
                // names, the same pairing used for the container above.
                currentLineNumbers.ForeColor = ColorOptions.GetColor(ColorType.EditTree3BackColorControl);
                currentLineNumbers.Refresh();
            }

            // Update rest
            for (var i = 0; i < splitContainer1.Panel2.Controls.Count; i++)
            {
                // The selected box and gutter were done above and are skipped here. A child that
                // is not an edit box gets no settings, but its second child is still checked for a
                // gutter.
                var box = splitContainer1.Panel2.Controls[i] as MetaCustomRichTextBox;
                if (box != null && box != currentBox)
                {
                    try
                    {
                        if (!FontEquals(tempFont, box.Font))
                            box.Font = tempFont;
                    }
                    catch { }

                    box.WordWrap = Options.Options.WordWrap;
                    box.BackColor = ColorOptions.GetColor(ColorType.EditTree1BackColorControl);
                    box.ForeColor = ColorOptions.GetColor(ColorType.EditTree1ForeColorControl);
                }

                if (splitContainer1.Panel2.Controls[i].Controls.Count > 1)
                {
                    var box2 = splitContainer1.Panel2.Controls[i].Controls[1] as LineNumbers;
                    if (box2 != null && box2 != currentLineNumbers)
                    {
                        try
                        {
                            if (!FontEquals(tempFont, box2.Font))
                                box2.Font = tempFont;
                        }
                        catch { }
                        box2.BackColor = ColorOptions.GetColor(ColorType.EditTree3ForeColorControl);
                        box2.ForeColor = ColorOptions.GetColor(ColorType.EditTree3BackColorControl);
                    }
                }
            }

            // Runs after the tree's fore color is updated, so node colors that are not grayed
            // follow the new setting.
            ExternalToggleColor();

            // The top panel is refreshed only while visible.
            if (topPanel.Visible)
                topPanel.Refresh();
        }

        /// <summary>
        /// Forces the check brackets to update
        /// </summary>
        internal void CheckBrackets()
        {
            // Runs the same handler as the check brackets command, with this form as the sender.
            CheckBracketsClick(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the window text to notify short messages
        /// </summary>
        /// <param name="text"></param>
        internal void ShowNotifyText(string text)
        {
            // The message is stored in timerString for UpdateTitle to show, then the timer is
            // started.
            timerString = text;
            UpdateTitle();
            timer.Start();
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            // Drags over the form itself go to the edit box's drag handler, with the form as
            // sender, before the base class raises its own DragOver.
            CustomRichTextBoxOnDragOver(this, e);
            base.OnDragOver(e);
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            // Drops on the form are handled like drops on the edit box before the base class
            // raises DragDrop.
            CustomRichTextBoxOnDragDrop(this, e);
            base.OnDragDrop(e);
        }
    }
}
