/*
 * Fills and tracks the pages of the multi-page edit window. AddEditBox builds each page as a
 * MetaCustomRichTextBox container holding either a CustomRichTextBox with a LineNumbers gutter or
 * an EditControl, adds it to splitContainer1.Panel2, and links it to a treeView1 node through the
 * node's Tag. LoadFile, LoadMenu and ReadMenuSection then put text into the pages. They prefer
 * compressed text cached in the Scripting byte dictionaries over reading the file from disk, and
 * afterwards clear each page's edited flag and undo history. FormShown restores saved caret and
 * scroll positions and the last selected page. The edit and text-change handlers keep an unsaved
 * marker on each edited page's node label, and FindPage strips '*' from labels before matching.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;

#endregion

namespace ZensaLix.GUI
{
    internal sealed partial class EditForm : SavedWindow
    {
        /// <summary>
        /// Loads a page's content according to editType, using the box Name both as the cache key
        /// and as the file path passed to Files. When a Scripting dictionary holds compressed text
        /// under that name, it is used instead of the disk file. A null box returns with nothing
        /// changed.
        /// </summary>
        private void LoadFile(MetaCustomRichTextBox customRichTextBox)
        {
            if (customRichTextBox == null)
                return;

            switch (editType)
            {
                // Variable pages are not shown raw: each kept line is rewritten as name, space,
                // value.
                case Enums.EditType.Vars:
                    customRichTextBox.Clear();
                    var vars = new List<string>();
                    string loadedBytes;
                    if (Scripting.LoadedOtherBytes.ContainsKey(customRichTextBox.Name))
                    {
                        loadedBytes = Strings.DeCompressString(Scripting.LoadedOtherBytes[customRichTextBox.Name]);
                        if (!string.IsNullOrEmpty(loadedBytes))
                            vars.AddRange(loadedBytes.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
                    }
                    else
                    {
                        vars = Files.ReadFile(customRichTextBox.Name);
                    }
                    // For each line, the first space or '=' is found. A line is kept only when
                    // that first separator is an '=' past index 0, and that '=' becomes a space.
                    // For example "%nick=bob" becomes "%nick bob". "%a b=c" is dropped because the
                    // space comes first, and "=x", an empty line or a line with neither character
                    // are dropped because pos stays or lands at 0.
                    for (var v = 0; v < vars.Count; v++)
                    {
                        var pos = 0;
                        for (var x = 0; x < vars[v].Length; x++)
                        {
                            if (vars[v][x] == ' ' || vars[v][x] == '=')
                            {
                                pos = x;
                                break;
                            }
                        }
                        // The pos == 0 test runs first, so an empty line is skipped before
                        // vars[v][pos] is indexed.
                        if ((pos == 0) || (vars[v][pos] == ' '))
                            continue;
                        // Every kept line ends in Environment.NewLine, so the box text ends with a
                        // newline after the last variable.
                        var str = vars[v].Substring(0, pos) + " " + vars[v].Substring(pos + 1, vars[v].Length - pos - 1) + Environment.NewLine;
                        customRichTextBox.AppendText(str);
                    }
                    break;
                case Enums.EditType.Script:
                    string scriptText;
                    if (Scripting.LoadedScriptsBytes.ContainsKey(customRichTextBox.Name))
                    {
                        scriptText = Strings.DeCompressString(Scripting.LoadedScriptsBytes[customRichTextBox.Name]);
                    }
                    else
                    {
                        var sb = new StringBuilder();
                        Files.ReadFileStr(customRichTextBox.Name, sb);
                        scriptText = sb.ToString();
                    }
                    // Script text containing a "[script]" header line is cut down to that
                    // section's lines, read with Ini.ReadIni for the box Name and joined with
                    // Environment.NewLine. Text without the header is shown whole.
                    if (scriptText.IndexOf("[script]" + Environment.NewLine, StringComparison.OrdinalIgnoreCase) > -1)
                    {
                        var scriptTextSection = Ini.ReadIni(customRichTextBox.Name, "script", true);
                        customRichTextBox.RealText = FixEndings(string.Join(Environment.NewLine, scriptTextSection.ToArray(), 0, scriptTextSection.Count));
                    }
                    else
                    {
                        customRichTextBox.RealText = FixEndings(scriptText);
                    }
                    break;
                case Enums.EditType.Command:
                    string loadedBytesString;
                    // Cached alias text is shown whole. Only text read from disk is checked for an
                    // "[aliases]" section.
                    if (Scripting.LoadedAliasesBytes.ContainsKey(customRichTextBox.Name))
                    {
                        loadedBytesString = Strings.DeCompressString(Scripting.LoadedAliasesBytes[customRichTextBox.Name]);
                        customRichTextBox.RealText = FixEndings(loadedBytesString);
                    }
                    else
                    {
                        var sb = new StringBuilder();
                        Files.ReadFileStr(customRichTextBox.Name, sb);
                        loadedBytesString = sb.ToString();
                        if (loadedBytesString.IndexOf("[aliases]" + Environment.NewLine, StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            var loadedBytesStringSection = Ini.ReadIni(customRichTextBox.Name, "aliases", true);
                            customRichTextBox.RealText = FixEndings(string.Join(Environment.NewLine, loadedBytesStringSection.ToArray(), 0, loadedBytesStringSection.Count));
                        }
                        else
                        {
                            customRichTextBox.RealText = FixEndings(loadedBytesString);
                        }
                    }
                    break;
                // Both list types share the LoadedOtherBytes cache and show their text unchanged
                // apart from FixEndings.
                case Enums.EditType.Users:
                case Enums.EditType.NicklistButtons:
                    string listString;
                    if (Scripting.LoadedOtherBytes.ContainsKey(customRichTextBox.Name))
                    {
                        listString = Strings.DeCompressString(Scripting.LoadedOtherBytes[customRichTextBox.Name]);
                    }
                    else
                    {
                        var sb = new StringBuilder();
                        Files.ReadFileStr(customRichTextBox.Name, sb);
                        listString = sb.ToString();
                    }
                    customRichTextBox.RealText = FixEndings(listString);
                    break;
                // Any other edit type always reads from disk and never consults a cache.
                default:
                    var sbString = new StringBuilder();
                    Files.ReadFileStr(customRichTextBox.Name, sbString);
                    customRichTextBox.RealText = FixEndings(sbString.ToString());
                    break;
            }
            // Only pages with the legacy rich text box, where EditControl is null, get a new Font
            // built from their current one. An ArgumentException from the Font constructor is
            // ignored, so the box keeps its old font.
            try
            {
                if (customRichTextBox.EditControl == null)
                {
                    var defFont = customRichTextBox.Font;
                    customRichTextBox.Font = new Font(defFont.Name, defFont.Size, defFont.Style);
                }
            }
            catch (ArgumentException)
            {
            }
            // The flag and undo history are cleared after the text is set, so the loaded content
            // becomes the unmodified baseline and Undo cannot step back past it.
            if (customRichTextBox.IsEdited)
                customRichTextBox.IsEdited = false;
            customRichTextBox.ResetUndo();
        }

        /// <summary>
        /// Returns true only when the caller should abort, which happens when the user presses
        /// Cancel. If no page is edited, it returns false without asking. No returns false and
        /// discards nothing on disk. Yes, or any other dialog result, first runs
        /// SaveAllMenuItemOnClick and then returns false.
        /// </summary>
        private bool CheckModified()
        {
            var modified = false;
            for (var i = 0; i < splitContainer1.Panel2.Controls.Count; i++)
            {
                var richTextBox = splitContainer1.Panel2.Controls[i] as MetaCustomRichTextBox;
                // Children of Panel2 that are not MetaCustomRichTextBox pages are skipped. The
                // first edited page found is enough to show the prompt.
                if (richTextBox == null || !richTextBox.IsEdited)
                    continue;
                modified = true;
                break;
            }
            if (!modified)
                return false;
            var dialogResult = RtlAwareBox.Show(this, Language.ScriptsHaveUnsavedChanged, Language.Warning, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
            switch (dialogResult)
            {
                case DialogResult.Cancel:
                    return true;
                case DialogResult.No:
                    return false;
                default:
                    SaveAllMenuItemOnClick(this, EventArgs.Empty);
                    return false;
            }
        }

        private void FormShown(object sender, EventArgs e)
        {
            // The window stays on top if either the scripts option or the main form's topmost
            // check asks for it.
            TopMost = Options.Options.ScriptsAlwaysOnTop || Options.Options.MainForm.CheckTopMost();
            // With no selected page nothing was loaded, so all restoring below is skipped.
            if (selectedItem == null)
                return;

            UpdateTitle();


            // Each saved position is an int array: [0] is the caret index, [1] the vertical scroll
            // and [2] the horizontal scroll. Scripts look theirs up by node name in
            // Scripting.ScriptsScrollPos, and nodes without an entry are left alone.
            if (editType == Enums.EditType.Script)
            {
                for (var i = 0; i < treeView1.Nodes.Count; i++)
                {
                    var name = treeView1.Nodes[i].Name;
                    if (!Scripting.ScriptsScrollPos.ContainsKey(name))
                        continue;
                    var customRichTextBox = GetRichTextBox(name);
                    if (customRichTextBox == null)
                        continue;

                    // The caret is moved only for an index from 0 to TextLength, so a stored index
                    // past the end of a shorter text is ignored. Scroll values are applied only
                    // when greater than 0.
                    if ((Scripting.ScriptsScrollPos[name][0] > -1) && (Scripting.ScriptsScrollPos[name][0] <= customRichTextBox.TextLength))
                        customRichTextBox.SelectionStart = Scripting.ScriptsScrollPos[name][0];

                    if (Scripting.ScriptsScrollPos[name][2] > 0)
                        customRichTextBox.HorizontalScrollPos = Scripting.ScriptsScrollPos[name][2];

                    if (Scripting.ScriptsScrollPos[name][1] > 0)
                        customRichTextBox.VerticalScrollPos = Scripting.ScriptsScrollPos[name][1];

                    customRichTextBox.ResetUndo();
                }
            }
            else if (editType == Enums.EditType.Command)
            {
                // Alias pages use the same three-slot layout, taken from Scripting.AliasScrollPos.
                for (var i = 0; i < treeView1.Nodes.Count; i++)
                {
                    var name = treeView1.Nodes[i].Name;
                    if (!Scripting.AliasScrollPos.ContainsKey(name))
                        continue;
                    var customRichTextBox = GetRichTextBox(name);
                    if (customRichTextBox == null)
                        continue;

                    if ((Scripting.AliasScrollPos[name][0] > -1) && (Scripting.AliasScrollPos[name][0] <= customRichTextBox.TextLength))
                        customRichTextBox.SelectionStart = Scripting.AliasScrollPos[name][0];

                    if (Scripting.AliasScrollPos[name][2] > 0)
                        customRichTextBox.HorizontalScrollPos = Scripting.AliasScrollPos[name][2];

                    if (Scripting.AliasScrollPos[name][1] > 0)
                        customRichTextBox.VerticalScrollPos = Scripting.AliasScrollPos[name][1];

                    customRichTextBox.ResetUndo();
                }
            }
            else if (editType == Enums.EditType.Menu)
            {
                // Menu pages are found by node label and read Options.Options.LastEditScrollPos by
                // node position, so node i uses slot i. The single-page types below use slots 7 to
                // 12.
                for (var i = 0; i < treeView1.Nodes.Count; i++)
                {
                    var customRichTextBox = FindPage(treeView1.Nodes[i].Text);
                    if (customRichTextBox == null)
                        continue;

                    if ((Options.Options.LastEditScrollPos[i][0] > -1) && (Options.Options.LastEditScrollPos[i][0] <= customRichTextBox.TextLength))
                        customRichTextBox.SelectionStart = Options.Options.LastEditScrollPos[i][0];

                    if (Options.Options.LastEditScrollPos[i][2] > 0)
                        customRichTextBox.HorizontalScrollPos = Options.Options.LastEditScrollPos[i][2];

                    if (Options.Options.LastEditScrollPos[i][1] > 0)
                        customRichTextBox.VerticalScrollPos = Options.Options.LastEditScrollPos[i][1];

                    customRichTextBox.ResetUndo();
                }
            }
            else if (CustomRichTextBox != null)
            {
                // Single-page types map to fixed slots. Any edit type not listed keeps t = 0,
                // which is also the slot the first menu node reads.
                var t = 0;
                switch (editType)
                {
                    case Enums.EditType.Vars:
                        t = 7;
                        break;
                    case Enums.EditType.Users:
                        t = 8;
                        break;
                    case Enums.EditType.Slap:
                        t = 9;
                        break;
                    case Enums.EditType.NowPlaying:
                        t = 10;
                        break;
                    case Enums.EditType.Quit:
                        t = 11;
                        break;
                    case Enums.EditType.NicklistButtons:
                        t = 12;
                        break;
                }
                if ((Options.Options.LastEditScrollPos[t][0] > -1) && (Options.Options.LastEditScrollPos[t][0] <= CustomRichTextBox.TextLength))
                    CustomRichTextBox.SelectionStart = Options.Options.LastEditScrollPos[t][0];

                if (Options.Options.LastEditScrollPos[t][2] > 0)
                    CustomRichTextBox.HorizontalScrollPos = Options.Options.LastEditScrollPos[t][2];

                if (Options.Options.LastEditScrollPos[t][1] > 0)
                    CustomRichTextBox.VerticalScrollPos = Options.Options.LastEditScrollPos[t][1];

                CustomRichTextBox.ResetUndo();
            }


            // Menus restore the stored node index, which is ignored when out of range. Scripts and
            // aliases restore by stored name, which must match a page in Panel2, and the tree node
            // is selected only if one has the same key.
            if (editType == Enums.EditType.Menu && Options.Options.LastScriptMenu > -1 && Options.Options.LastScriptMenu < treeView1.Nodes.Count)
                treeView1.SelectedNode = treeView1.Nodes[Options.Options.LastScriptMenu];
            else if (editType == Enums.EditType.Script && !string.IsNullOrEmpty(Options.Options.LastScript) &&
                     splitContainer1.Panel2.Controls.ContainsKey(Options.Options.LastScript))
            {
                // selectedItem is set even when no tree node with that key exists.
                selectedItem = splitContainer1.Panel2.Controls[Options.Options.LastScript] as MetaCustomRichTextBox;
                if (treeView1.Nodes.ContainsKey(Options.Options.LastScript))
                    treeView1.SelectedNode = treeView1.Nodes[Options.Options.LastScript];
            }
            else if (editType == Enums.EditType.Command && !string.IsNullOrEmpty(Options.Options.LastAlias) &&
                     splitContainer1.Panel2.Controls.ContainsKey(Options.Options.LastAlias))
            {
                selectedItem = splitContainer1.Panel2.Controls[Options.Options.LastAlias] as MetaCustomRichTextBox;
                if (treeView1.Nodes.ContainsKey(Options.Options.LastAlias))
                    treeView1.SelectedNode = treeView1.Nodes[Options.Options.LastAlias];
            }

            // Focus is given last, after the selection has been restored above.
            if (CustomRichTextBox != null)
                CustomRichTextBox.Focus();
        }

        /// <summary>
        /// Fills the seven menu pages. Each section is first read from its own file. If it is not
        /// found there, the built-in DefaultMenu resource is searched with defaults set, which
        /// leaves the page's edited flag alone.
        /// </summary>
        private void LoadMenu()
        {
            var defaultMenu = new List<string>();
            // The resource is split on a literal "\r\n", while file text elsewhere is split on
            // Environment.NewLine.
            defaultMenu.AddRange(Resources.DefaultMenu.Split(new[] { "\r\n" }, StringSplitOptions.None));

            bool result;

            // The result of the defaults pass is not checked, so a section missing from both
            // sources leaves its page empty.
            ReadMenuSection("Status", ReadMenuFile(GetMenuFileFromNode("Status")), out result);
            if (!result) ReadMenuSection("Status", defaultMenu, out result, true);

            ReadMenuSection("Channel", ReadMenuFile(GetMenuFileFromNode("Channel")), out result);
            if (!result) ReadMenuSection("Channel", defaultMenu, out result, true);

            ReadMenuSection("Query", ReadMenuFile(GetMenuFileFromNode("Query")), out result);
            if (!result) ReadMenuSection("Query", defaultMenu, out result, true);

            ReadMenuSection("Nicklist", ReadMenuFile(GetMenuFileFromNode("Nicklist")), out result);
            if (!result) ReadMenuSection("Nicklist", defaultMenu, out result, true);

            ReadMenuSection("Menubar", ReadMenuFile(GetMenuFileFromNode("Menubar")), out result);
            if (!result) ReadMenuSection("Menubar", defaultMenu, out result, true);

            ReadMenuSection("ChannelLink", ReadMenuFile(GetMenuFileFromNode("ChannelLink")), out result);
            if (!result) ReadMenuSection("ChannelLink", defaultMenu, out result, true);

            ReadMenuSection("Link", ReadMenuFile(GetMenuFileFromNode("Link")), out result);
            if (!result) ReadMenuSection("Link", defaultMenu, out result, true);
        }

        /// <summary>
        /// Returns the file's lines, taken from cached compressed text when present and otherwise
        /// from disk. Cached text that decompresses to null or empty gives an empty list; it does
        /// not fall back to the disk file.
        /// </summary>
        private static List<string> ReadMenuFile(string file)
        {
            var menu = new List<string>();
            string loadedBytesString;
            if (Scripting.LoadedOtherBytes.ContainsKey(file))
            {
                loadedBytesString = Strings.DeCompressString(Scripting.LoadedOtherBytes[file]);
                if (!string.IsNullOrEmpty(loadedBytesString))
                    menu.AddRange(loadedBytesString.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            }
            else
            {
                menu = Files.ReadFile(file);
            }
            return menu;
        }

        /// <summary>
        /// Writes one menu page back into its file while keeping the file's other sections. The
        /// existing lines are loaded from the cache or from disk, the named section is removed, and
        /// each box line is written as keys n0, n1 and so on under that section. For example, lines
        /// "Join" and "Part" become n0=Join and n1=Part.
        /// </summary>
        private void SaveMenu(string section)
        {
            var customRichTextBox = FindPage(section);
            if (customRichTextBox == null)
                return;
            var file = GetMenuFileFromNode(section);

            var list = new List<string>();
            string loadedBytesString;
            if (Scripting.LoadedOtherBytes.ContainsKey(file))
            {
                loadedBytesString = Strings.DeCompressString(Scripting.LoadedOtherBytes[file]);
                if (!string.IsNullOrEmpty(loadedBytesString))
                    list.AddRange(loadedBytesString.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            }
            else
            {
                list = Files.ReadFile(file);
            }

            Ini.RemIni(list, section);

            var numLines = 0;
            // Every line in Lines is written, including a trailing empty one. BuilMenuSection
            // drops that last empty line instead.
            foreach (var s in customRichTextBox.Lines)
            {
                Ini.WriteIni(list, section, "n" + numLines, s);
                numLines++;
            }
            // The file's cache entry is removed whether or not the write succeeded, so the next
            // read of that file goes to disk.
            var result = Files.WriteFileNoBom(file, string.Join(Environment.NewLine, list.ToArray()), false, false);
            if (Scripting.LoadedOtherBytes.ContainsKey(file))
                Scripting.LoadedOtherBytes.Remove(file);

            // A failed write is only reported with the file path. The page's edited flag is not
            // touched here in either case.
            if (!result)
            {
                RtlAwareBox.Show(
                    this,
                    string.Format("There was an error saving the file: {0}", file),
                    Language.Error,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Replaces a page's text with the values of the first matching section in list and reports
        /// through sectionFound whether one was found. When the page does not exist, it returns
        /// with sectionFound false, so LoadMenu tries the defaults, which also find no page.
        /// </summary>
        private void ReadMenuSection(string section, IList<string> list, out bool sectionFound, bool defaults = false)
        {
            sectionFound = false;
            var customRichTextBox = FindPage(section);
            if (customRichTextBox == null)
                return;

            customRichTextBox.Clear();

            var sb = string.Empty;
            for (var i = 0; i < list.Count; i++)
            {
                // Besides "[section]", some sections accept other headers. Query takes [Private]
                // or [qpopup], Status takes [Server] or [spopup], Nicklist takes [Userlist] or
                // [lpopup], Menubar takes [mpopup] and Channel takes [cpopup]. ChannelLink and
                // Link match only their own header.
                if (!Strings.Compare(list[i], '[' + section + ']', true))
                {
                    if (Strings.Compare(section, "Query", true))
                    {
                        if (!Strings.Compare(list[i], "[Private]", true) &&
                            !Strings.Compare(list[i], "[qpopup]", true))
                            continue;
                    }
                    else if (Strings.Compare(section, "Status", true))
                    {
                        if (!Strings.Compare(list[i], "[Server]", true) &&
                            !Strings.Compare(list[i], "[spopup]", true))
                            continue;
                    }
                    else if (Strings.Compare(section, "Nicklist", true))
                    {
                        if (!Strings.Compare(list[i], "[Userlist]", true) &&
                            !Strings.Compare(list[i], "[lpopup]", true))
                            continue;
                    }
                    else if (Strings.Compare(section, "Menubar", true))
                    {
                        if (!Strings.Compare(list[i], "[mpopup]", true))
                            continue;
                    }
                    else if (Strings.Compare(section, "Channel", true))
                    {
                        if (!Strings.Compare(list[i], "[cpopup]", true))
                            continue;
                    }
                    else
                    {
                        continue;
                    }
                }
                // Only the first matching header is used. Its body runs until an empty line or the
                // next line starting with '['. Each body line with '=' after at least one
                // character adds the text after the first '=', plus a newline, and the key is
                // dropped. For example "n0=Join:/join #a" adds "Join:/join #a", while "=x" or a
                // line without '=' adds nothing.
                sectionFound = true;
                for (var j = i + 1; j < list.Count; j++)
                {
                    if (string.IsNullOrEmpty(list[j])) break;
                    if (list[j][0] == '[') break;
                    var p = list[j].IndexOf("=", StringComparison.Ordinal);
                    if (p > 0)
                    {
                        var values = new string[2];
                        values[0] = list[j].Substring(0, p);
                        p++;
                        values[1] = list[j].Substring(p, list[j].Length - p);
                        sb += values[1] + Environment.NewLine;
                    }
                }
                break;
            }
            // With defaults true, IsEdited stays as the text assignment left it, so a page filled
            // from the default menu is not reset to unmodified. Undo history is cleared either
            // way.
            customRichTextBox.RealText = FixEndings(sb);
            if (!defaults && customRichTextBox.IsEdited)
                customRichTextBox.IsEdited = false;
            customRichTextBox.ResetUndo();
        }

        /// <summary>
        /// Matches node labels with every '*' removed, so an unsaved marker does not hide a page.
        /// Returns the Tag of the first matching node if it is a MetaCustomRichTextBox, and null
        /// otherwise or when nothing matches.
        /// </summary>
        private MetaCustomRichTextBox FindPage(string text)
        {
            for (var i = 0; i < treeView1.Nodes.Count; i++)
            {
                if (!Strings.Compare(treeView1.Nodes[i].Text.Replace("*", string.Empty), text, true))
                    continue;

                return treeView1.Nodes[i].Tag == null ? null : treeView1.Nodes[i].Tag as MetaCustomRichTextBox;
            }
            return null;
        }

        /// <summary>
        /// Returns the page as INI text: a "[section]" header, then n0=, n1= and so on, one per
        /// line, each ending in Environment.NewLine. Returns an empty string when the page is
        /// missing. A final empty line is not written, such as the newline ReadMenuSection leaves
        /// after the last value, so Lines {"a", "b", ""} gives only n0=a and n1=b.
        /// </summary>
        private string BuilMenuSection(string section)
        {
            var customRichTextBox = FindPage(section);
            if (customRichTextBox == null)
                return string.Empty;

            var sb = new StringBuilder();
            sb.Append('[' + section + ']');
            sb.Append(Environment.NewLine);

            var numLines = 0;
            foreach (var s in customRichTextBox.Lines)
            {
                // numLines grows on every pass, so it equals the loop index and this test hits
                // only the last line.
                if (numLines == customRichTextBox.Lines.Length - 1 && string.IsNullOrEmpty(s))
                    break;

                sb.Append('n');
                sb.Append(numLines);
                sb.Append('=');
                sb.Append(s);
                sb.Append(Environment.NewLine);
                numLines++;
            }
            return FixEndings(sb.ToString());
        }

        /// <summary>
        /// Creates a page with Name set to name, which serves as the cache and file key, and Text
        /// set to text. It picks the editor kind by newEditor, adds the page to Panel2 and to a
        /// tree node, and makes it the selected item.
        /// </summary>
        private void AddEditBox(string name, string text)
        {
            // history keeps names newest first. A name already present is not moved to the front.
            if (!history.Contains(name))
            {
                history.Insert(0, name);
            }

            var metaBox = new MetaCustomRichTextBox
            {
                Name = name,
                Text = text,
                Dock = DockStyle.Fill
            };

            // Legacy path: a CustomRichTextBox plus a LineNumbers gutter inside the container.
            // Tabs become spaces except in plugin pages, and syntax highlighting is turned on only
            // for scripts and commands.
            if (!newEditor)
            {
                var customRichTextBox = new CustomRichTextBox
                {
                    UseSpaces = (editType != Enums.EditType.Plugins),
                    AcceptsTab = true,
                    DetectUrls = false,
                    LanguageOption = RichTextBoxLanguageOptions.DualFont
                };

                if (editType == Enums.EditType.Script || editType == Enums.EditType.Command)
                    customRichTextBox.SyntaxHighlight = Options.Options.SyntaxHighlight;

                customRichTextBox.Dock = DockStyle.Fill;
                customRichTextBox.Text = string.Empty;
                customRichTextBox.WordWrap = Options.Options.WordWrap;
                customRichTextBox.BorderStyle = BorderStyle.None;
                customRichTextBox.KeyDown += GlobalKeyDown.KeyDownTags;
                customRichTextBox.HideSelection = false;
                customRichTextBox.ContextMenuStrip = new CustomContextMenu();
                customRichTextBox.ContextMenuStrip.Opening += TextInputMenu.Popup;
                // The legacy box reports changes through OnEdited and OnUnEdited, which add or
                // strip the node's unsaved marker.
                customRichTextBox.OnEdited += RichTextBoxOnOnEdited;
                customRichTextBox.OnUnEdited += RichTextBoxOnUnEdited;
                customRichTextBox.SelectionChanged += RichTextBoxOnSelectionChanged;
                customRichTextBox.AllowDrop = true;
                customRichTextBox.DragEnter += CustomRichTextBoxOnDragEnter;
                customRichTextBox.DragOver += CustomRichTextBoxOnDragOver;
                customRichTextBox.DragDrop += CustomRichTextBoxOnDragDrop;
                customRichTextBox.BackColor = ColorOptions.GetColor(ColorOptions.BuiltIn.ScriptsBackground);
                customRichTextBox.ForeColor = ColorOptions.GetColor(ColorOptions.BuiltIn.ScriptsText);

                var lineNumbers = new LineNumbers
                {
                    Size = new Size(5, splitContainer1.Panel2.Height),
                    CustomRichTextBox = customRichTextBox,
                    Visible = Options.Options.LineNumbers
                };

                metaBox.Controls.Add(customRichTextBox);
                metaBox.Controls.Add(lineNumbers);

                customRichTextBox.Text = " ";
                // If the configured font cannot be built (ArgumentException), the box and the
                // gutter keep their default fonts.
                try
                {
                    customRichTextBox.Font = new Font(EditFormFont, EditFormFontSize, EditFormFontStyle);
                }
                catch (ArgumentException)
                {
                }
                customRichTextBox.Text = string.Empty;
                try
                {
                    lineNumbers.Font = new Font(EditFormFont, EditFormFontSize, EditFormFontStyle);
                }
                catch (ArgumentException)
                {
                }
                // Only this path sets metaBox.CustomRichTextBox. The other path sets
                // metaBox.EditControl, which LoadFile tests before touching the font.
                metaBox.CustomRichTextBox = customRichTextBox;
            }
            else
            {
                // EditControl path: changes arrive through OnTextChanged, and
                // EditControlOnOnTextChanged sets the node marker from IsEdited.
                var editControl = new EditControl(editType)
                {
                    Dock = DockStyle.Fill,
                    Text = string.Empty
                };
                editControl.KeyDown += GlobalKeyDown.KeyDownTags;
                editControl.OnSelectionChanged += RichTextBoxOnSelectionChanged;
                editControl.OnTextChanged += EditControlOnOnTextChanged;
                editControl.AllowDrop = true;
                editControl.DragEnter += CustomRichTextBoxOnDragEnter;
                editControl.DragOver += CustomRichTextBoxOnDragOver;
                editControl.DragDrop += CustomRichTextBoxOnDragDrop;

                editControl.BackColor = ColorOptions.GetColor(ColorOptions.BuiltIn.ScriptsBackground);
                editControl.ForeColor = ColorOptions.GetColor(ColorOptions.BuiltIn.ScriptsText);
                editControl.ShowLineNumbers = Options.Options.LineNumbers;
                editControl.ShowIndentLines = Options.Options.ShowIndentLines;

                metaBox.Controls.Add(editControl);
                metaBox.EditControl = editControl;
                try
                {
                    // Here the font is set on the container rather than on the editor.
                    metaBox.Font = new Font(EditFormFont, EditFormFontSize, EditFormFontStyle);
                }
                catch (ArgumentException)
                {
                }
            }

            // Panel2 children are found by Name in CheckModified and FormShown. BringToFront shows
            // the new page above earlier ones.
            treeView1.SelectedNodes.Clear();
            splitContainer1.Panel2.Controls.Add(metaBox);
            metaBox.BringToFront();

            // Menu nodes are keyed and labelled by text, the section name, so FindPage and the
            // handlers can find them by section. Other types are keyed by name and labelled with
            // text's file name without extension, so "scripts/away.txt" shows as "away".
            switch (editType)
            {
                case Enums.EditType.Menu:
                    treeView1.Nodes.Add(text, text);
                    treeView1.Nodes[text].Tag = metaBox;
                    treeView1.SelectedNode = treeView1.Nodes[text];
                    break;
                case Enums.EditType.Script:
                    treeView1.Nodes.Add(name, Path.GetFileNameWithoutExtension(text));
                    treeView1.Nodes[name].Tag = metaBox;
                    treeView1.SelectedNode = treeView1.Nodes[name];
                    // A script node is grayed when all scripting is disabled or when the script is
                    // listed in IgnoredScripts.
                    treeView1.Nodes[name].ForeColor =
                        (Scripting.DisableScripts || Scripting.IgnoredScripts.Contains(name)) ?
                         ThemeColors.GrayText : treeView1.ForeColor;
                    break;
                case Enums.EditType.Plugins:
                    treeView1.Nodes.Add(name, Path.GetFileNameWithoutExtension(text));
                    treeView1.Nodes[name].Tag = metaBox;
                    treeView1.SelectedNode = treeView1.Nodes[name];
                    break;
                default:
                    treeView1.Nodes.Add(name, Path.GetFileNameWithoutExtension(text));
                    treeView1.Nodes[name].Tag = metaBox;
                    treeView1.SelectedNode = treeView1.Nodes[name];
                    break;
            }

            selectedItem = metaBox;
            // The new page takes focus only if the form itself has focus.
            if (Focused)
                metaBox.Focus();
        }

        /// <summary>
        /// Keeps the node label in step with the editor's IsEdited state: leading '*' characters
        /// are trimmed, then Resources.Star is prefixed when the editor is edited. The container's
        /// Name is tried first, and menu pages fall back to the container's Text.
        /// </summary>
        private void EditControlOnOnTextChanged(object sender, EventArgs e)
        {
            var editControl = sender as EditControl;
            if (editControl?.Parent == null)
                return;

            var name = editControl.Parent.Name;
            var menuSection = editControl.Parent.Text;

            if (treeView1.Nodes.ContainsKey(name))
            {
                var nodeText = editControl.IsEdited ? Resources.Star + treeView1.Nodes[name].Text.TrimStart('*') : treeView1.Nodes[name].Text.TrimStart('*');
                // The label is rewritten only when it differs, but the title is updated either
                // way.
                if (!Strings.Compare(nodeText, treeView1.Nodes[name].Text, true))
                {
                    treeView1.Nodes[name].Text = nodeText;
                }

                UpdateTitle();
                return;
            }

            if (editType != Enums.EditType.Menu || !treeView1.Nodes.ContainsKey(menuSection))
                return;

            {
                var nodeText = editControl.IsEdited ? Resources.Star + treeView1.Nodes[menuSection].Text.TrimStart('*') : treeView1.Nodes[menuSection].Text.TrimStart('*');
                if (!Strings.Compare(nodeText, treeView1.Nodes[menuSection].Text, true))
                {
                    treeView1.Nodes[menuSection].Text = nodeText;
                }
                UpdateTitle();
            }
        }

        private void RichTextBoxOnSelectionChanged(object sender, EventArgs e)
        {
            int lineCount = CustomRichTextBox?.Lines.Length ?? 0;
            // With no box, or with text giving zero lines, the label shows the default
            // EditFormDefaultNum text.
            if (CustomRichTextBox == null || lineCount == 0)
            {
                label2.Text = Resources.EditFormDefaultNum;
                return;
            }

            var selectionStart = CustomRichTextBox.SelectionStart;
            var line = CustomRichTextBox.GetLineFromCharIndex(selectionStart);
            label2.Text = string.Format("{0}:{1}/{2} ({3:0.#}k)",
                selectionStart - CustomRichTextBox.GetFirstCharIndexFromLine(line) + 1,
                line + 1,
                lineCount,
                (decimal)(Encoding.UTF8.GetByteCount(CustomRichTextBox.RealText)) / 1024);
        }

        /// <summary>
        /// Prefixes Resources.Star to the node label without checking for an existing marker. The
        /// container's Name is tried first, then the section text for menu pages.
        /// </summary>
        private void RichTextBoxOnOnEdited(object sender, EventArgs e)
        {
            var richTextBox = sender as CustomRichTextBox;
            if (richTextBox?.Parent == null)
                return;

            var name = richTextBox.Parent.Name;
            var menuSection = richTextBox.Parent.Text;

            if (treeView1.Nodes.ContainsKey(name))
            {
                treeView1.Nodes[name].Text = Resources.Star + treeView1.Nodes[name].Text;
                UpdateTitle();
            }
            else if (editType == Enums.EditType.Menu && treeView1.Nodes.ContainsKey(menuSection))
            {
                treeView1.Nodes[menuSection].Text = Resources.Star + treeView1.Nodes[menuSection].Text;
                UpdateTitle();
            }
        }

        /// <summary>
        /// Replace removes every '*' in the label, not only a leading marker. The return after the
        /// name match keeps a page from also being matched as a menu section.
        /// </summary>
        private void RichTextBoxOnUnEdited(object sender, EventArgs e)
        {
            var richTextBox = sender as CustomRichTextBox;
            if (richTextBox?.Parent == null)
                return;

            string name = richTextBox.Parent.Name;
            string menuSection = richTextBox.Parent.Text;

            if (treeView1.Nodes.ContainsKey(name))
            {
                treeView1.Nodes[name].Text = treeView1.Nodes[name].Text.Replace("*", string.Empty);
                UpdateTitle();
                return;
            }

            if (editType == Enums.EditType.Menu && treeView1.Nodes.ContainsKey(menuSection))
            {
                treeView1.Nodes[menuSection].Text = treeView1.Nodes[menuSection].Text.Replace("*", string.Empty);
                UpdateTitle();
            }
        }
    }
}
