/*
 * Runs the script editor's file and menu plumbing. It opens files into editor panes keyed by their
 * full path, keeps a recent-files list capped at ten entries in config.ini, fills three dropdowns
 * (listen flags, an alias jump list, a popup menu preview) each time they open, and handles option
 * toggles. Opening a file or adding or removing a recent entry changes LastList and then calls
 * UpdateRecent. UpdateRecent rewrites the whole recent section and calls ResetRecent. Each option
 * handler flips a static setting, mirrors it into its check mark and saves it to the Misc section.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Scripting = ZensaLix.IRC.Scripting;

namespace ZensaLix.GUI
{
    internal sealed partial class EditForm : SavedWindow
    {
        /// <summary>
        /// A control in Panel2 whose key is the full filename means the file is already open. In
        /// that case its tree node is selected if present, the file leaves the recent list, and
        /// neither the reload nor the load event runs. Otherwise AddEditBox creates the pane,
        /// titled with only the file name, and the overload below fills it.
        /// </summary>
        private void LoadFile(string filename)
        {
            if (splitContainer1.Panel2.Controls.ContainsKey(filename))
            {
                if (treeView1.Nodes.ContainsKey(filename))
                    treeView1.SelectedNode = treeView1.Nodes[filename];
                RemoveRecent(filename);
                return;
            }
            // Not Open
            AddEditBox(filename, Path.GetFileName(filename));

            // The lookup works because AddEditBox registers the new pane under the full filename
            // as its key, the same key used in the check above.
            LoadFile(splitContainer1.Panel2.Controls[filename] as MetaCustomRichTextBox);
            
            // Execute the Load Event (if any)
            string switches = string.Empty;
            // Switches depend on the editor type. In the menu editor they depend on the index of
            // the selected tree node, so index 1 gives "-pc". With no selected node, or an index
            // above 4, switches stays empty and the command becomes "/!.load  file" with a doubled
            // space.
            switch (editType)
            {
                case EditType.Command:
                    switches = "-a";
                    break;
                case EditType.Script:
                    switches = "-rs";
                    break;
                case EditType.Users:
                    switches = "-ru";
                    break;
                case EditType.Vars:
                    switches = "-rv";
                    break;
                case EditType.Menu:
                    if (treeView1.SelectedNode != null)
                        switch (treeView1.SelectedNode.Index)
                        {
                            case 0:
                                switches = "-ps";
                                break;
                            case 1:
                                switches = "-pc";
                                break;
                            case 2:
                                switches = "-pq";
                                break;
                            case 3:
                                switches = "-pn";
                                break;
                            case 4:
                                switches = "-pm";
                                break;
                        }
                    break;
                case EditType.NicklistButtons:
                    switches = "-b";
                    break;
                case EditType.Plugins:
                    switches = "-rl";
                    break;
            }
            // For a script file this runs "/!.load -rs <path>" against the selected window. The
            // file then leaves the recent list because it is open now.
            Scripting.Scripting.ExecuteAlias("/!.load " + switches + " " + filename, WindowControl.SelectedWindow, null, 0, false, false, false);
            RemoveRecent(filename);
        }

        /// <summary>
        /// Reads every line of config.ini, chooses the section by editor type (LastAliases,
        /// LastPluginScripts, otherwise LastScripts) and replaces it with the current list.
        /// readError goes on to SaveConfig unchanged.
        /// </summary>
        private void UpdateRecent()
        {
            bool readError;
            var inidata = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out readError);
            var lastscripts = "LastScripts";

            switch (editType)
            {
                case EditType.Command:
                    lastscripts = "LastAliases";
                    break;

                case EditType.Plugins:
                    lastscripts = "LastPluginScripts";
                    break;
            }

            // Removing the section first matters when the list shrinks. Going from ten entries to
            // nine, a stale n9 key would otherwise stay behind.
            Ini.RemIni(inidata, lastscripts);

            // itemnum always equals i, so keys run n0, n1 and on, in list order, with the newest
            // entry at n0.
            var itemnum = 0;

            for (var i = 0; i < LastList.Count; i++)
            {
                Ini.WriteIni(inidata, lastscripts, "n" + itemnum, Files.ReplacePath(LastList[i]));
                itemnum++;
            }

            Files.SaveConfig(string.Join(Environment.NewLine, inidata), readError);
            ResetRecent();
        }

        /// <summary>
        /// The Ctcp, Event and Raw handlers flip their flags but never touch these check marks, so
        /// this refresh on open is what shows the current state.
        /// </summary>
        private void ListenMenuItemOnDropDownOpening(object sender, EventArgs e)
        {
            ctcpMenuItem.Checked = Scripting.Scripting.Ctcp;
            eventsMenuItem.Checked = Scripting.Scripting.Events;
            rawMenuItem.Checked = Scripting.Scripting.Raw;
        }

        /// <summary>
        /// Scans the editor text for alias definitions and groups them into submenus by lowercase
        /// first letter. Clicking an entry moves the caret to the start of that definition's line.
        /// </summary>
        private void AliasMenuItemOnDropDownOpening(object sender, EventArgs e)
        {
            aliasMenuItem.DropDownItems.Clear();
            var scopeCount = 0;
            // Starts at -1 and is incremented first in each pass, so it holds the zero-based index
            // of the current line.
            var lastLines = -1;
            var lastline = false;
            var multiLine = 0;
            var aliaslist = new List<string>();
            foreach (var line in CustomRichTextBox.Lines)
            {
                lastLines++;
                var data = line.TrimStart();
                if (Strings.SafeSubstring(data, 0, 2) == "/*")
                    multiLine++;

                // lastline marks lines inside a block comment, which are skipped below. The line
                // that closes the comment clears it again, so that line itself is still scanned.
                if (multiLine > 0)
                    lastline = true;


                if (Strings.SafeSubstring(data, data.Length - 2, 2) == "*/")
                {
                    multiLine--;
                    if (multiLine < 0)
                        multiLine = 0;
                    if (multiLine == 0)
                        lastline = false;
                }


                // Empty lines and lines starting with ';' are skipped entirely, including brace
                // counting.
                if (data.Length > 0 && data[0] != ';')
                {
                    if (!lastline)
                    {
                        // Only lines at brace depth zero can define an alias, so commands inside
                        // an alias body are never listed.
                        if (scopeCount == 0)
                        {
                            var sdata = data.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                            if (editType == EditType.Script && sdata.Length > 1 && Strings.Compare(sdata[0], "alias", true))
                            {
                                if (Strings.Compare(sdata[1], "-l", true))
                                {
                                    if (sdata.Length > 2)
                                        aliaslist.Add(sdata[2].TrimStart('/') + "\r" + lastLines);
                                }
                                else
                                    aliaslist.Add(sdata[1].TrimStart('/') + "\r" + lastLines);
                            }
                            else if (editType == EditType.Command && sdata.Length > 1)
                                aliaslist.Add(sdata[0].TrimStart('/') + "\r" + lastLines);
                        }
                        // A brace counts only as a standalone token. '{' needs the start of the
                        // line, a space or ':' before it, and '}' needs the start or a space.
                        // After either, the line must end or a space or newline follow. So "alias
                        // x {" raises the depth to 1, while "{foo}" changes nothing.
                        for (var i = 0; i < data.Length; i++)
                        {
                            switch (data[i])
                            {
                                case '{':
                                    if ((i == 0 || data[i - 1] == ' ' || data[i - 1] == ':') &&
                                        (i + 1 >= data.Length || data[i + 1] == ' ' || data[i + 1] == '\n'))
                                        scopeCount++;
                                    break;

                                case '}':
                                    if ((i == 0 || data[i - 1] == ' ') &&
                                        (i + 1 >= data.Length || data[i + 1] == ' ' || data[i + 1] == '\n'))
                                        scopeCount--;
                                    break;
                            }
                        }
                    }
                }
            }
            // The name comes before the '\r' separator, so sorting whole entries orders the menu
            // by alias name.
            aliaslist.Sort();
            for (var z = 0; z < aliaslist.Count; z++)
            {
                var aliasitem = aliaslist[z].Split('\r');
                if (aliasitem.Length == 2)
                {
                    // Each first-letter submenu is created once and looked up by Name, so "Foo"
                    // and "far" share the "f" submenu.
                    var firstchar = aliasitem[0].ToLower()[0].ToString();
                    if (!aliasMenuItem.DropDownItems.ContainsKey(firstchar))
                    {
                        var char1 = new CustomMenuItem
                        {
                            Name = firstchar,
                            Text = firstchar
                        };
                        aliasMenuItem.DropDownItems.Add(char1);
                    }
                    var newItem = new CustomMenuItem { Text = aliasitem[0] };
                    // aliasitem is declared inside the loop, so each handler captures its own
                    // entry and jumps to its own line.
                    newItem.Click += (a, b) =>
                    { 
                        CustomRichTextBox.Select(CustomRichTextBox.GetFirstCharIndexFromLine(Num.ToInt(aliasitem[1])), 0);
                        CustomRichTextBox.Focus();
                    };
                    ((CustomMenuItem)aliasMenuItem.DropDownItems[firstchar]).DropDownItems.Add(newItem);
                }
            }
        }

        /// <summary>
        /// Previews the popup menu being edited. It wraps the editor text as a fake in-memory ini
        /// section, parses it with the normal menu reader, and renders the matching items into this
        /// dropdown. A tree node must be selected, because its text names the section.
        /// </summary>
        private void PopupMenuItemOnDropDownOpening(object sender, EventArgs e)
        {
            popupMenuItem.DropDownItems.Clear();
            var menuitems = new List<Scripting.Menus.MenuStruct>();
            var menuCache = new List<string>();
            var section = treeView1.SelectedNode.Text;
            menuCache.Add("[" + section + "]");
            var i = 0;
            // Fake the withMenu Cache
            foreach (string wline in CustomRichTextBox.Lines)
            {
                // Each editor line becomes a numbered key under the section header, so the reader
                // sees the unsaved text rather than the file on disk.
                menuCache.Add("n" + i + "=" + wline);
                i++;
            }
            var filename = GetMenuFileFromNode(section);

            bool doUpdateTriggerCache;
            Scripting.Menus.ReadMenuSection(section, string.Empty, string.Empty, menuitems, menuCache, section, filename, 0, string.Empty, string.Empty, out doUpdateTriggerCache);

            var window = WindowControl.GetFormWindow(WindowControl.SelectedWindow);

            // Keys compare case-insensitively, so scripts can read $Menu or $menu alike.
            var variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                { "$menu", section.ToLower() },
                { "$menutype", "editor" },
                { "$menucontext", "window" }
            };

            var reduceMenu = new List<KeyValuePair<Scripting.CoreScript, Scripting.CoreScript>>();
            for (var j = 0; j < menuitems.Count; j++)
            {
                // Only parsed items whose Name matches the section via IsMatch go on to OnMenu.
                if (!menuitems[j].Name.IsMatch(section))
                    continue;

                reduceMenu.Add(new KeyValuePair<Scripting.CoreScript, Scripting.CoreScript>(menuitems[j].Key, menuitems[j].Value));
            }

            // Maps the section name to a menu type. An unrecognised section stays None.
            var menutype = OnMenuType.None;

            if (Strings.Compare(treeView1.SelectedNode.Text, "Status", true))
                menutype = OnMenuType.Server;
            else if (Strings.Compare(treeView1.SelectedNode.Text, "Channel", true))
                menutype = OnMenuType.Channel;
            else if (Strings.Compare(treeView1.SelectedNode.Text, "Query", true))
                menutype = OnMenuType.Private;
            else if (Strings.Compare(treeView1.SelectedNode.Text, "Nicklist", true))
                menutype = OnMenuType.Nicklist;
            else if (Strings.Compare(treeView1.SelectedNode.Text, "Menubar", true))
                menutype = OnMenuType.Menubar;
            else if (Strings.Compare(treeView1.SelectedNode.Text, "ChannelLink", true))
                menutype = OnMenuType.ChannelLink;
            else if (Strings.Compare(treeView1.SelectedNode.Text, "Link", true))
                menutype = OnMenuType.Link;

            // window can be null when the selected window has no form, so the server is passed as
            // null in that case.
            Scripting.Scripting.OnMenu(reduceMenu, null, null, window?.Server, popupMenuItem.DropDownItems, new[] { string.Empty }, variables, WindowControl.SelectedWindow,
                menutype, OnMenuContext.Window, false);

        }

        /// <summary>
        /// The picker opens on the current editor path. A cancelled choice or a file that doesn't
        /// exist leaves the setting and config unchanged.
        /// </summary>
        private void ExternalEditorOnClick(object sender, EventArgs e)
        {
            var file = EventHandlers.Choose.SelectFile(MainForm.GetTopForm(this), Options.Options.ExternalEditor, "3");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return;

            Options.Options.ExternalEditor = file;
            Files.SaveConfig("Misc", "ExternalEditor", Options.Options.ExternalEditor);
        }

        /// <summary>
        /// Collapsing Panel1 hides the file tree. The editor pane then fills the form.
        /// </summary>
        private void ShowScriptlistOnClick(object sender, EventArgs e)
        {
            Options.Options.ShowScriptList = !Options.Options.ShowScriptList;
            showScriptlist.Checked = Options.Options.ShowScriptList;
            Files.SaveConfig("Misc", "ShowScriptList", Options.Options.ShowScriptList.ToString());
            splitContainer1.Panel1Collapsed = !Options.Options.ShowScriptList;
        }

        private void CtcpClick(object sender, EventArgs e)
        {
            Scripting.Scripting.Ctcp = !Scripting.Scripting.Ctcp;
            Files.SaveConfig("Misc", "ScriptsCtcp", Scripting.Scripting.Ctcp.ToString());
        }

        private void EventClick(object sender, EventArgs e)
        {
            Scripting.Scripting.Events = !Scripting.Scripting.Events;
            Files.SaveConfig("Misc", "ScriptsEvents", Scripting.Scripting.Events.ToString());
        }

        private void RawClick(object sender, EventArgs e)
        {
            Scripting.Scripting.Raw = !Scripting.Scripting.Raw;
            Files.SaveConfig("Misc", "ScriptsRaw", Scripting.Scripting.Raw.ToString());
        }

        /// <summary>
        /// Confirmation is asked only when switching the highlighter on. Switching it off needs
        /// none, and either way the change applies the next time the editor opens.
        /// </summary>
        private void SyntaxHighlightOnClick(object sender, EventArgs e)
        {
            if (!Options.Options.SyntaxHighlight && RtlAwareBox.Show(this, "The new editor is experimental, make sure your scripts are backed up before enabling it", Language.HighlightSyntax, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                return;

            Options.Options.SyntaxHighlight = !Options.Options.SyntaxHighlight;
            syntaxHighlight.Checked = Options.Options.SyntaxHighlight;
            Files.SaveConfig("Misc", "UseSyntaxHighlight", Options.Options.SyntaxHighlight.ToString());
            RtlAwareBox.Show(this, "Changes will take effect the next time the editor is opened", Language.HighlightSyntax, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void SmoothScrollOnClick(object sender, EventArgs e)
        {
            Options.Options.SmoothScroll = !Options.Options.SmoothScroll;
            smoothscroll.Checked = Options.Options.SmoothScroll;
            Files.SaveConfig("Misc", "SmoothScroll", Options.Options.SmoothScroll.ToString());
        }

        private void WordWrapOnClick(object sender, EventArgs e)
        {
            Options.Options.WordWrap = !Options.Options.WordWrap;
            wordwrap.Checked = Options.Options.WordWrap;
            Files.SaveConfig("Misc", "WordWrap", Options.Options.WordWrap.ToString());
            // After saving, the setting is pushed through the control class's static
            // UpdateFontColors.
            ZensaLix.GUI.Controls.CustomRichTextBox.UpdateFontColors();
        }

        private void ShowTopPanelOnClick(object sender, EventArgs e)
        {
            Options.Options.ShowEditFormTop = !Options.Options.ShowEditFormTop;
            showTopPanel.Checked = Options.Options.ShowEditFormTop;
            Files.SaveConfig("Misc", "ShowEditFormTop", Options.Options.ShowEditFormTop.ToString());
            topPanel.Visible = Options.Options.ShowEditFormTop;
        }

        /// <summary>
        /// The path is normalised before the duplicate check, so two spellings that normalise alike
        /// don't both appear. The file moves to the front, and anything past index 9 is dropped, so
        /// an eleventh entry at index 10 falls off before saving.
        /// </summary>
        private void InsertRecent(string file)
        {
            file = Files.ReplacePath(file);
            if (LastList.Contains(file))
                LastList.Remove(file);

            LastList.Insert(0, file);

            while (LastList.Count > 10)
                LastList.RemoveAt(10);

            UpdateRecent();
        }

        /// <summary>
        /// Config is rewritten even when the file wasn't in the list. Remove drops only the first
        /// match, and InsertRecent keeps entries unique.
        /// </summary>
        private void RemoveRecent(string file)
        {
            file = Files.ReplacePath(file);
            if (LastList.Contains(file))
                LastList.Remove(file);
            UpdateRecent();
        }

        /// <summary>
        /// The four close-icon handlers store 2, 3, 1 or 0 respectively, apply the value to the
        /// tree and save it under EditFormShowCloseIcons.
        /// </summary>
        private void ShowCloseIconsAlwaysOnClick(object sender, EventArgs e)
        {
            Options.Options.ShowCloseIcons = 2;
            treeView1.ShowCloseIcon = Options.Options.ShowCloseIcons;
            Files.SaveConfig("Misc", "EditFormShowCloseIcons", Options.Options.ShowCloseIcons.ToString());
        }

        private void ShowCloseIconsActiveOnClick(object sender, EventArgs e)
        {
            Options.Options.ShowCloseIcons = 3;
            treeView1.ShowCloseIcon = Options.Options.ShowCloseIcons;
            Files.SaveConfig("Misc", "EditFormShowCloseIcons", Options.Options.ShowCloseIcons.ToString());
        }

        private void ShowCloseIconsHoverOnClick(object sender, EventArgs e)
        {
            Options.Options.ShowCloseIcons = 1;
            treeView1.ShowCloseIcon = Options.Options.ShowCloseIcons;
            Files.SaveConfig("Misc", "EditFormShowCloseIcons", Options.Options.ShowCloseIcons.ToString());
        }

        private void ShowCloseIconsOffOnClick(object sender, EventArgs e)
        {
            Options.Options.ShowCloseIcons = 0;
            treeView1.ShowCloseIcon = Options.Options.ShowCloseIcons;
            Files.SaveConfig("Misc", "EditFormShowCloseIcons", Options.Options.ShowCloseIcons.ToString());
        }

        /// <summary>
        /// Copies the paths of the selected files to the clipboard
        /// </summary>
        private void CopyPath()
        {
            var sb = new StringBuilder();
            // Each tree node's Name is the full path, the same key LoadFile uses, so one path per
            // line is copied, each with a trailing newline. With nothing selected the clipboard is
            // left untouched.
            for (int i = 0; i < treeView1.SelectedNodes.Count; i++)
            {
                sb.Append(treeView1.SelectedNodes[i].Name);
                sb.Append(Environment.NewLine);
            }
            if (sb.Length > 0)
                ClipBoard.Copy(sb.ToString(), false);
        }

        /// <summary>
        /// Returns the open pane for a full path, or null when the path isn't open or the control
        /// is another type.
        /// </summary>
        private MetaCustomRichTextBox GetMetaCustomRichTextBox(string filename)
        {
            if (splitContainer1.Panel2.Controls.ContainsKey(filename))
                return splitContainer1.Panel2.Controls[filename] as MetaCustomRichTextBox;
            return null;
        }

        /// <summary>
        /// Gives the same result as GetMetaCustomRichTextBox: the pane for that path, or null.
        /// </summary>
        private MetaCustomRichTextBox GetRichTextBox(string filename)
        {
            if (splitContainer1.Panel2.Controls.ContainsKey(filename))
            {
                var rtb = splitContainer1.Panel2.Controls[filename] as MetaCustomRichTextBox;
                if (rtb != null)
                    return rtb;
            }
            return null;
        }

        /// <summary>
        /// Compares only name, size in points and style. Other properties are ignored, and sizes
        /// set in different units are compared on the same point scale.
        /// </summary>
        private static bool FontEquals(Font font, Font other)
        {
            if (font.Name != other.Name)
                return false;

            if (font.SizeInPoints != other.SizeInPoints)
                return false;

            if (font.Style != other.Style)
                return false;

            return true;
        }

        /// <summary>
        /// Gets the menu file assigned to a specified menu editor window section
        /// </summary>
        /// <param name="section">The section to look up, eg Channel, Status, Query, etc</param>
        /// <returns>The filename of the menu file or menus.ini as a fallback</returns>
        private static string GetMenuFileFromNode(string section)
        {
            // Matching is case-insensitive, so "Channel" and "channel" map to the same file.
            // Unknown sections fall back to "menus.ini".
            switch (section.ToLowerInvariant())
            {
                case "status":
                    return Scripting.Scripting.StatusMenuFile;
                case "channel":
                    return Scripting.Scripting.ChannelMenuFile;
                case "query":
                    return Scripting.Scripting.QueryMenuFile;
                case "nicklist":
                    return Scripting.Scripting.NicklistMenuFile;
                case "menubar":
                    return Scripting.Scripting.MenubarMenuFile;
                case "channellink":
                    return Scripting.Scripting.ChannelLinkMenuFile;
                case "link":
                    return Scripting.Scripting.LinkMenuFile;
                default:
                    return "menus.ini";
            }
        }

        /// <summary>
        /// Sets the menu file assigned to a specified menu editor window section
        /// </summary>
        /// <param name="file">The file assigned to the section, can be relative or fully qualified and must be the same file that was loaded in the editor</param>
        /// <param name="section">The section to look up, eg Channel, Status, Query, etc</param>
        private static void SetMenuFile(string file, string section)
        {
            // An unknown section changes nothing and writes no config, unlike the lookup above,
            // which has a fallback.
            switch (section.ToLowerInvariant())
            {
                case "status":
                    Scripting.Scripting.StatusMenuFile = file;
                    Files.SaveConfig("Menus", "StatusMenuFile", file);
                    break;
                case "channel":
                    Scripting.Scripting.ChannelMenuFile = file;
                    Files.SaveConfig("Menus", "ChannelMenuFile", file);
                    break;
                case "query":
                    Scripting.Scripting.QueryMenuFile = file;
                    Files.SaveConfig("Menus", "QueryMenuFile", file);
                    break;
                case "nicklist":
                    Scripting.Scripting.NicklistMenuFile = file;
                    Files.SaveConfig("Menus", "NicklistMenuFile", file);
                    break;
                case "menubar":
                    Scripting.Scripting.MenubarMenuFile = file;
                    Files.SaveConfig("Menus", "MenubarMenuFile", file);
                    break;
                case "channellink":
                    Scripting.Scripting.ChannelLinkMenuFile = file;
                    Files.SaveConfig("Menus", "ChannelLinkMenuFile", file);
                    break;
                case "link":
                    Scripting.Scripting.LinkMenuFile = file;
                    Files.SaveConfig("Menus", "LinkMenuFile", file);
                    break;
            }
        }

        private string FixEndings(string text, bool useCr = false)
        {
            // All trailing CR and LF characters go, then exactly one terminator is added.
            // "abc\r\n\r\n" becomes "abc" plus Environment.NewLine, or "\n" or "\r" when useCr is
            // set, depending on newEditor. Text made only of line breaks becomes empty and stays
            // empty.
            text = text.TrimEnd('\r', '\n');
            return text.Length > 0 ? text + (useCr ? newEditor ? "\n" : "\r" : Environment.NewLine) : text;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer components only on an explicit dispose, then lets the base
            // class release the window.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
