/*
 * Rebuilds the right-click menu of a rich text box each time it opens, so every item reflects the
 * box's current state: selection, undo and redo, read-only mode, clipboard contents and
 * spell-check settings. Popup is the opening handler. It finds the text box behind the menu and
 * adds spell-check entries for the word under the last click. It then adds the edit commands and
 * the editbox-only options such as submit, spell-check languages and input history, and finally
 * lets plugins see or discard the result. Clicks that change spell-check state call
 * ToggleSpellCheck to refresh every window's editbox, while GetLanguages and GetName supply the
 * dictionary list and its display names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.Utils;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Plugins;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Properties;
using SpellCheck = ZensaLix.Utils.SpellCheck;

namespace ZensaLix.EventHandlers
{
    internal static class TextInputMenu
    {
        /// <summary>
        /// Handles the menu's opening event. The strip may belong to a CustomRichTextBox directly
        /// or to a LineNumbers control that wraps one. The commands act on box, while con is the
        /// control whose menu is rebuilt. Setting e.Cancel at the end stops an empty menu from
        /// showing.
        /// </summary>
        internal static void Popup(object sender, CancelEventArgs e)
        {
            var tss = sender as ContextMenuStrip;
            if (tss == null) return;
            CustomRichTextBox box = tss.SourceControl as CustomRichTextBox;
            Control con = box;
            if (box == null)
            {
                var linebox = tss.SourceControl as LineNumbers;
                if (linebox == null || linebox.CustomRichTextBox == null)
                    return;
                box = linebox.CustomRichTextBox;
                con = linebox;
            }
            Form frm = box?.FindForm();
            // Boxes on a ThemeManager form return here, before the items are cleared, so their
            // menu is left as it was.
            if (frm is ThemeManager)
                return;
            // Only an Editbox gets spell-check, submit, language and history entries. Otherwise
            // fw, its hosting window, stays null and is passed as null to the spell-check calls
            // and the plugin host.
            var editbox = tss.SourceControl as Editbox;
            FormWindow fw = null;
            if (editbox != null)
                fw = editbox.FindForm() as FormWindow;
            // The menu is emptied and refilled on each opening, so no item or captured state
            // carries over from an earlier opening.
            con.ContextMenuStrip.Items.Clear();
            var l = new List<ToolStripItem>();
            if (Options.Options.SpellCheckInstalled && Options.Options.UseSpellCheck && editbox != null)
            {
                // Maps the last click position to a character index. A value of -1, or an index
                // past the end of the text, means no word is under the click, and the spell-check
                // block is skipped.
                int pointer = editbox.GetCharIndexFromPosition(editbox.LastClick);
                string text = editbox.Text;
                if (pointer > -1 && pointer < text.Length)
                {
                    if (char.IsLetter(text[pointer]) || text[pointer] == '\'')
                    {
                        // Walks back to the first character of the word. With text "it's bad" and
                        // a click on index 6, the loop stops at the space at 4, and pointer
                        // becomes 5. With a click on index 3, it runs past the start to -1, which
                        // is left unincremented and then clamped to 0. A click at index 0 skips
                        // the walk.
                        if (pointer > 0)
                        {
                            while (pointer > -1 && (char.IsLetter(text[pointer]) || text[pointer] == '\''))
                                pointer--;
                            if (pointer > -1)
                                pointer++;
                        }
                        if (pointer < 0)
                            pointer = 0;
                        //go forward to find out where the end of the word is
                        var end = pointer;
                        // Walks forward to one past the word's last letter or apostrophe. For
                        // "bad" above, end goes from 5 to 8, giving Substring(5, 3).
                        while (end < text.Length && (char.IsLetter(text[end]) || text[end] == '\''))
                            end++;
                        //get the word
                        string word = text.Substring(pointer, end - pointer);
                        // Offers removal only when the word is already in the dictionary for this
                        // window. Removing it refreshes all editboxes so their underlines update.
                        if (!String.IsNullOrEmpty(word) && SpellCheck.WordExist(word, fw))
                        {
                            CustomMenuItem mi = new CustomMenuItem { Text = String.Format(Language.Remove0FromDictionary, word) };
                            mi.Click += (a, b) =>
                            {
                                SpellCheck.Remove(word, fw);
                                ToggleSpellCheck();
                            };
                            l.Add(mi);
                            l.Add(new ToolStripSeparator());
                        }
                        // The undo entry does not depend on the clicked word and appears whenever
                        // SpellCheck holds a last added word.
                        if (!String.IsNullOrEmpty(SpellCheck.LastAddedWord))
                        {
                            CustomMenuItem mi = new CustomMenuItem { Text = Language.UndoAddToDictionary };
                            mi.Click += (a, b) =>
                            {
                                SpellCheck.Remove(SpellCheck.LastAddedWord, fw);
                                ToggleSpellCheck();
                            };
                            l.Add(mi);
                        }
                        // The suggestions submenu is built only for a word that fails the check
                        // and has at least one suggestion. Otherwise Add and Ignore All are not
                        // offered either, since they live inside that submenu.
                        if (!String.IsNullOrEmpty(word) && !SpellCheck.Check(word, fw))
                        {
                            List<string> spellSuggestions = SpellCheck.GetSuggestions(word, fw);
                            if (spellSuggestions.Count > 0)
                            {
                                //Suggestions
                                CustomMenuItem sug = new CustomMenuItem { Text = Language.Suggestions };
                                List<ToolStripItem> ll = new List<ToolStripItem>();
                                foreach (var t in spellSuggestions)
                                {
                                    var menuItem2 = new CustomMenuItem {Text = t};
                                    menuItem2.Click += (a, b) =>
                                    {
                                        // Replaces the word using the start and end positions
                                        // computed when the menu opened.
                                        editbox.Select(pointer, end - pointer);
                                        editbox.SelectedText = menuItem2.Text;
                                    };
                                    ll.Add(menuItem2);
                                }
                                ll.Add(new ToolStripSeparator());
                                //add to dictionary
                                CustomMenuItem addb = new CustomMenuItem { Text = String.Format(Language.Add0ToDictionary, word) };
                                addb.Click += (a, b) =>
                                {
                                    SpellCheck.Add(word, fw);
                                    ToggleSpellCheck();
                                };
                                ll.Add(addb);
                                //ignore all
                                var ignoreAll = new CustomMenuItem { Text = Language.IgnoreAll };
                                ignoreAll.Click += (a, b) =>
                                {
                                    // Each ignored word is stored once; a repeated Ignore All does
                                    // nothing, not even a refresh.
                                    if (!SpellCheck.Ignore.Contains(word))
                                    {
                                        SpellCheck.Ignore.Add(word);
                                        ToggleSpellCheck();
                                    }
                                };
                                ll.Add(ignoreAll);
                                sug.DropDownItems.AddRange(ll.ToArray());
                                l.Add(sug);
                                l.Add(new ToolStripSeparator());
                            }
                        }
                    }
                }
            }

            // Undo, Redo, Cut, Paste and Delete are hidden in read-only boxes, while Copy and
            // Select All stay visible. Each item is enabled according to the box's state at
            // opening time.
            CustomMenuItem mItem = new CustomMenuItem { Text = Language.Undo };
            mItem.ShortcutKeyDisplayString = Resources.Ctrl_Z;
            mItem.Enabled = box.CanUndo;
            mItem.Visible = !box.ReadOnly;
            mItem.Click += (a, b) => box.Undo();
            l.Add(mItem);

            mItem = new CustomMenuItem { Text = Language.Redo };
            mItem.ShortcutKeyDisplayString = Resources.Ctrl_Y;
            mItem.Enabled = box.CanRedo;
            mItem.Click += (a, b) => box.Redo();
            mItem.Visible = !box.ReadOnly;
            l.Add(mItem);

            l.Add(new ToolStripSeparator());

            mItem = new CustomMenuItem { Text = Language.Cut };
            mItem.ShortcutKeyDisplayString = Resources.Ctrl_X;
            mItem.Enabled = box.SelectionLength > 0;
            mItem.Click += (a, b) => box.Cut();
            mItem.Visible = !box.ReadOnly;
            l.Add(mItem);

            mItem = new CustomMenuItem { Text = Language.Copy }; 
            mItem.ShortcutKeyDisplayString = Resources.Ctrl_C;
            mItem.Enabled = box.SelectionLength > 0;
            // Checks the selection again at click time and copies nothing when it is empty.
            mItem.Click += (a, b) =>
            {
                if (box.SelectionLength > 0)
                    ClipBoard.Copy(box.SelectedText.Replace("\r\n", Environment.NewLine)
                        .Replace("\r", Environment.NewLine).Replace("\n", Environment.NewLine), false);
            };
            l.Add(mItem);

            mItem = new CustomMenuItem { Text = Language.Paste }; 
            mItem.ShortcutKeyDisplayString = Resources.Ctrl_V;
            // Paste is enabled when the box reports it can paste either Unicode or plain text.
            mItem.Enabled = box.CanPaste(DataFormats.GetFormat(DataFormats.UnicodeText)) || box.CanPaste(DataFormats.GetFormat(DataFormats.Text));
            mItem.Visible = !box.ReadOnly;
            mItem.Click += (a, b) =>
            {
                // Outside Wine, an editbox uses its own DoPaste. Other boxes paste Unicode text
                // when available, else plain text, so only a text format is inserted. Under Wine,
                // the box's default Paste is used.
                if (!Sysinfo.Wine)
                {
                    if (editbox != null)
                        editbox.DoPaste();
                    else
                    {
                        box.Paste(box.CanPaste(DataFormats.GetFormat(DataFormats.UnicodeText)) ? DataFormats.GetFormat(DataFormats.UnicodeText) : DataFormats.GetFormat(DataFormats.Text));
                    }
                }
                else
                    box.Paste();
            };
            l.Add(mItem);

            mItem = new CustomMenuItem { Text = Language.Delete };
            mItem.ShortcutKeyDisplayString = Resources.Del;
            mItem.Enabled = box.SelectionLength > 0;
            mItem.Visible = !box.ReadOnly;
            mItem.Click += (a, b) => box.SelectedText = string.Empty;
            l.Add(mItem);

            if (editbox != null)
            {
                mItem = new CustomMenuItem { Text = Language.Submit };
                mItem.ShortcutKeyDisplayString = Resources.Enter;
                // Submit is enabled only while the box has text, and it runs the editbox's own
                // submit.
                mItem.Enabled = box.Text.Length > 0;
                mItem.Click += (a, b) => editbox.DoSubmit();
                l.Add(mItem);
                if (Editbox.ShowPasteSubmitMenu)
                {
                    // A single & in a ToolStrip item's text marks a mnemonic, so it is doubled to
                    // display literally; the history entries below do the same.
                    mItem = new CustomMenuItem { Text = Language.PasteSubmit.Replace("&", "&&") };
                    mItem.Enabled = box.CanPaste(DataFormats.GetFormat(DataFormats.UnicodeText)) || box.CanPaste(DataFormats.GetFormat(DataFormats.Text));
                    // Pastes with the same Wine rule as Paste, then submits at once.
                    mItem.Click += (a, b) =>
                    {
                        if (!Sysinfo.Wine)
                            editbox.DoPaste();
                        else
                            box.Paste();
                        editbox.DoSubmit();
                    };
                    l.Add(mItem);
                }
            }

            l.Add(new ToolStripSeparator());

            if (editbox != null)
            {
                mItem = new CustomMenuItem {Text = Language.CheckSpelling};
                mItem.Checked = Options.Options.UseSpellCheck &&
                                Options.Options.SpellCheckInstalled;
                // If spell check is not installed, the click opens an update form for it, but only
                // when none is already open, and leaves the settings unchanged. Otherwise it flips
                // UseSpellCheck, stores it under Misc/SpellCheck and refreshes every editbox.
                mItem.Click += (a, b) =>
                {
                    if (!Options.Options.SpellCheckInstalled)
                    {
                        if (Options.Options.MainForm.UpdateForm == null)
                        {
                            Options.Options.MainForm.UpdateForm = new UpdateForm(UpdateForm.UpdateType.SpellCheck, false,
                                false, "SpellCheck", string.Empty, string.Empty, new List<string>(), 0);
                            Options.Options.MainForm.UpdateForm.Show();
                        }
                        return;
                    }
                    Options.Options.UseSpellCheck = !Options.Options.UseSpellCheck;
                    Files.SaveConfig("Misc", "SpellCheck", Options.Options.UseSpellCheck.ToString());
                    ToggleSpellCheck();
                };
                l.Add(mItem);

                mItem = new CustomMenuItem { Text = Language.IgnoreNicks };
                mItem.Checked = Options.Options.SpellCheckIgnoreNicks;
                mItem.Click += (a, b) =>
                {
                    // Flipped, saved and applied to every editbox in the same way as Check
                    // Spelling.
                    Options.Options.SpellCheckIgnoreNicks = !Options.Options.SpellCheckIgnoreNicks;
                    Files.SaveConfig("Misc", "SpellCheckIgnoreNicks", Options.Options.SpellCheckIgnoreNicks.ToString());
                    ToggleSpellCheck();
                };
                l.Add(mItem);

                // Language menus are built only when spell check is installed. The global list
                // sets SpellCheckLang, stores it, reloads the language through SetLang and
                // refreshes all editboxes.
                if (Options.Options.SpellCheckInstalled)
                {
                    mItem = new CustomMenuItem { Text = Language.DefaultLanguages };
                    CustomMenuItem mItem2;
                    List<ToolStripItem> ll = new List<ToolStripItem>();
                    var languages = GetLanguages();
                    foreach (var t in languages)
                    {
                        //override the string to pass to the events
                        string temp = t;
                        mItem2 = new CustomMenuItem { Text = GetName(t) };
                        mItem2.Checked = Strings.Compare(temp, Options.Options.SpellCheckLang, true);
                        mItem2.Click += (a, b) =>
                        {
                            Options.Options.SpellCheckLang = temp;
                            Files.SaveConfig("Misc", "SpellCheckLang", Options.Options.SpellCheckLang);
                            SpellCheck.SetLang();
                            ToggleSpellCheck();
                        };
                        ll.Add(mItem2);
                    }
                    ll.Add(new ToolStripSeparator());
                    mItem2 = new CustomMenuItem { Text = Language.AddDictionaries };
                    mItem2.Click += Options.Options.MainForm.OpenAddDictionaries;
                    ll.Add(mItem2);
                    mItem.DropDownItems.AddRange(ll.ToArray());
                    l.Add(mItem);

                    // This submenu sets only this window's SpellCheckLanguage: empty means follow
                    // the default language, and "off" disables checking for the window. These
                    // clicks neither save config nor call ToggleSpellCheck.
                    if (fw != null)
                    {
                        mItem = new CustomMenuItem { Text = Language.Languages };
                        ll = new List<ToolStripItem>();
                        mItem2 = new CustomMenuItem { Text = Language.Default };
                        mItem2.Checked = string.IsNullOrEmpty(fw.SpellCheckLanguage);
                        mItem2.Click += (o, args) =>
                        {
                            fw.SpellCheckLanguage = string.Empty;
                        };
                        ll.Add(mItem2);

                        mItem2 = new CustomMenuItem { Text = Language.Off };
                        mItem2.Checked = Strings.Compare(fw.SpellCheckLanguage, "off", true);
                        mItem2.Click += (o, args) =>
                        {
                            // Clicking Off while already off returns the window to the default, so
                            // the item acts as a toggle.
                            fw.SpellCheckLanguage = Strings.Compare(fw.SpellCheckLanguage, "off", true) ? string.Empty : "off";
                        };
                        ll.Add(mItem2);

                        for (int i = 0; i < languages.Count; i++)
                        {
                            //override the string to pass to the events
                            string temp = languages[i];
                            mItem2 = new CustomMenuItem { Text = GetName(temp) };
                            mItem2.Checked = Strings.Compare(temp, fw.SpellCheckLanguage, true);
                            mItem2.Click += (a, b) => { fw.SpellCheckLanguage = temp; };
                            ll.Add(mItem2);
                        }
                        ll.Add(new ToolStripSeparator());
                        mItem2 = new CustomMenuItem { Text = Language.AddDictionaries };
                        mItem2.Click += Options.Options.MainForm.OpenAddDictionaries;
                        ll.Add(mItem2);
                        mItem.DropDownItems.AddRange(ll.ToArray());
                        l.Add(mItem);
                    }
                }
                l.Add(new ToolStripSeparator());
                // The history submenu is disabled when the history is empty, which also makes its
                // Clear entry unreachable.
                mItem = new CustomMenuItem { Text = Language.History };
                mItem.Enabled = editbox.History.Count > 0;
                CustomMenuItem mItem3 = new CustomMenuItem { Text = Language.Clear };
                // Clear and the history entries run script aliases aimed at the editbox's form,
                // identified by its Name.
                mItem3.Click += (o, args) =>
                {
                    IRC.Scripting.Scripting.ExecuteAlias("/!.clear -h", editbox.FindForm().Name);
                };
                mItem.DropDownItems.Add(mItem3);
                mItem.DropDownItems.Add(new ToolStripSeparator());
                for (int i = 0; i < editbox.History.Count; i++)
                {
                    //try not to reference a variable in a delegate, copy it locally
                    var temp = i;
                    // Shows at most the first 30 characters of each entry and appends "..." when
                    // the entry is longer.
                    mItem3 = new CustomMenuItem
                    {
                        Text = (Strings.SafeSubstring(editbox.History[i], 0, 30) +
                        (editbox.History[i].Length > 30 ? "..." : string.Empty)).Replace("&", "&&"),
                    };
                    mItem3.Click += (o, args) =>
                    {
                        // The alias takes a one-based position, so History[0] sends "-ah1".
                        IRC.Scripting.Scripting.ExecuteAlias("/!.editbox -ah" + (temp + 1), editbox.FindForm().Name);
                    };
                    mItem.DropDownItems.Add(mItem3);
                }
                l.Add(mItem);
                l.Add(new ToolStripSeparator());
            }
            
            mItem = new CustomMenuItem { Text = Language.SelectAll };
            mItem.ShortcutKeyDisplayString = Resources.Ctrl_A;
            mItem.Enabled = box.Text.Length > 0;
            mItem.Click += (a, b) => box.SelectAll();
            l.Add(mItem);

            // Check Brackets is offered only in an EditForm that has UseBrackets set.
            if (frm != null)
            {
                var ef = frm as EditForm;
                if (ef != null && ef.UseBrackets)
                {
                    l.Add(new ToolStripSeparator());
                    mItem = new CustomMenuItem { Text = Language.CheckBrackets };
                    mItem.ShortcutKeyDisplayString = Resources.Ctrl_H;
                    mItem.Enabled = box.Text.Length > 0;
                    mItem.Click += (a, b) => ef.CheckBrackets();
                    l.Add(mItem);
                }
            }
            con.ContextMenuStrip.Items.AddRange(l.ToArray());
            if (editbox != null)
            {
                // Plugins receive the finished item collection. Any result other than EatNone
                // removes every item, and the menu is then cancelled below.
                var eat = PluginHostv2.SendMenu(fw?.WindowWrapperv2, ZensaLix.Plugins.ApiV2.Enumerators.MenuType.Editbox, 
                    ZensaLix.Plugins.ApiV2.Enumerators.MenuContext.Window, string.Empty, con.ContextMenuStrip.Items, Enums.EatData.EatNone);
                //Check for plugins that want to clear the menu
                if (eat != Enums.EatData.EatNone)
                    con.ContextMenuStrip.Items.Clear();
            }
            e.Cancel = con.ContextMenuStrip.Items.Count == 0;
        }
        /// <summary>
        /// Turns a dictionary file name into a display name. It lowercases the name and turns
        /// underscores into hyphens, so "en_US" becomes "en-us". The table names a few codes
        /// directly; others get CultureInfo's English name, such as "English (United States)". A
        /// code that CultureInfo rejects falls through, and the original string is returned
        /// unchanged.
        /// </summary>
        internal static string GetName(string codepage)
        {
            string lang = codepage.ToLowerInvariant().Replace("_","-");
            switch (lang)
            {
                case "sr-rs-latn": return "Serbian - Serbia (Latin)";
                case "sr-rs-cyrl": return "Serbian - Serbia (Cyrillic)";
                case "ln-cd":return "Lingala (Congo - Kinshasa)";
                case "yi":return "Yiddish";
                case "ny-mw":return "Malawi Kwacha";
                case "nr-za":return "Ndebele (South Africa)";
                case "ve-za":return "Venda (South Africa)";
                case "ss-za":return "Swazi/Swati (South Africa)";
                case "ht-ht":return "Haitian";
                case "ha-gh":return "Hausa (Ghana)";
                case "fur-it":return "Friulian";
                case "eo-eo":return "Esperanto";
                case "ee-gh":return "Ewe (Ghana)";
                case "an-es":return "Aragonese (Spain)";
                case "eo-all":return "Esperanto (All)";
                case "gv-gb":return "Manx (United Kingdom)";
                case "ku-tr":return "Kurdish (Turkey)";
                case "sw-tz":return "Swahili (Tanzania)";
                case "ak-gh":return "Akan (Ghana)";
                default:
                    try
                    {
                        return new System.Globalization.CultureInfo(lang).EnglishName;
                    }
                    catch
                    { }
                    break;
            }
            return codepage;
        }
        /// <summary>
        /// Toggle spell check on/off
        /// </summary>
        private static void ToggleSpellCheck()
        {
            // Applies the current UseSpellCheck setting to every open window's editbox. It is also
            // called after dictionary changes, where forcing a new check updates the underlines.
            foreach (FormWindow temp in WindowControl.Windows)
            {
                if (temp.Editbox != null)
                {
                    temp.Editbox.CustomUndo = Options.Options.UseSpellCheck;
                    if (temp.Editbox.CustomUndo)
                    {
                        temp.Editbox.ForceSpellCheck();
                    }
                    else
                    {
                        // Turning checking off clears underlines from the whole text by selecting
                        // all of it, then restores the user's selection start and length.
                        int pos = temp.Editbox.SelectionStart;
                        int len = temp.Editbox.SelectionLength;
                        temp.Editbox.Select(0, (temp.Editbox.TextLength));
                        temp.Editbox.SelectionUnderlineStyle(false);
                        temp.Editbox.Select(pos, len);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the dictionaries in the Dict folder under the configuration directory, one entry
        /// per *.dic file name without its extension. Files starting with hyph_ (in any case) and
        /// duplicates are skipped. A missing folder gives an empty list.
        /// </summary>
        private static CsList GetLanguages()
        {
            CsList languages = new CsList();
            string dictDir = Files.Combine(Program.ConfDir, "Dict");
            if (System.IO.Directory.Exists(dictDir))
            {
                string[] temp = System.IO.Directory.GetFiles(dictDir, "*.dic");
                foreach (var t in temp)
                {
                    if (!System.IO.Path.GetFileName(t).StartsWith("hyph_", StringComparison.OrdinalIgnoreCase))
                    {
                        var lang = System.IO.Path.GetFileNameWithoutExtension(t);
                        if (!String.IsNullOrEmpty(lang) && !languages.Contains(lang)) languages.Add(lang);
                    }
                }
            }
            return languages;
        }
    }
}
