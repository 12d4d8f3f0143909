/*
 * Find-and-replace bar for an edit form, working on that form's CustomRichTextBox. Searches start
 * from the current selection: forward searches start at its end and backward searches end at its
 * start. When nothing is found, the search either walks the boxes of neighbouring nodes
 * (GetNext/GetPrevious, when searchAll is checked) or wraps around inside the same box (when
 * CycleSearchResults is set). Regex searches scan RealText and select the match themselves; plain
 * searches use RichTextBox.Find. The search and replace histories are static, so every instance
 * shares them, and ShowResult recolours both combos to signal a miss.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;
using static ZensaLix.Options.Shortcuts;
using static ZensaLix.Options.WindowOptions;
using static ZensaLix.Options.Options;

namespace ZensaLix.GUI.Controls
{
    internal sealed class EditFormSearchBox : UserControl
    {
        /// <summary>
        /// Target form for all search and replace work; most handlers return early while it is
        /// null.
        /// </summary>
        private EditForm editForm;
        /// <summary>
        /// Backing value for the write-only All property, which also shows or hides the searchAll
        /// checkbox.
        /// </summary>
        private bool all;
        private IContainer components;
        private PictureBox pictureBox1;
        private Label label1;
        private CustomComboBox customComboBox1;
        private CustomButton button1;
        private CustomButton button2;
        private CustomCheckBox exact;
        private CustomCheckBox regex;
        private Label label2;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox customComboBox2;
        private CustomButton button3;
        private CustomButton button4;
        private CustomCheckBox searchAll;
        private CustomCheckBox selectAll;
        /// <summary>
        /// Text actually searched for; ClearSearch copies the combo text into it at the start of
        /// each search, so edits to the combo take effect on the next Next/Previous press.
        /// </summary>
        private string lastSearch = string.Empty;

        /// <summary>
        /// Static, so the history persists across every search box in the process until cleared
        /// from a combo's context menu.
        /// </summary>
        internal static readonly List<string> SearchHistory = new List<string>();
        internal static readonly List<string> ReplaceHistory = new List<string>();

        internal EditFormSearchBox()
        {
            Font = DefaultFont;
            InitializeComponent();

            pictureBox1.Image = Resources.Stop;
            label1.Text = $"{Language.Find}:";
            button1.Text = Language.Next;
            button2.Text = Language.Previous;
            exact.Text = Language.ExactMatch;
            regex.Text = Language.Regex;

            label2.Text = $"{Language.Replace}:";
            button3.Text = Language.Replace;
            button4.Text = Language.ReplaceAll;

            searchAll.Text = Language.SearchAllFiles;
            selectAll.Text = Language.HighlightEntireLine;

            customComboBox1.KeyDown += CustomComboBox1OnKeyDown;
            customComboBox1.PreviewKeyDown += CustomComboBox1OnPreviewKeyDown;
            customComboBox1.MouseWheel += CustomComboBox1OnMouseWheel;
            customComboBox1.GotFocus += CustomComboBox1OnGotFocus;
            // Any edit of the search text resets both combos to normal colours, so an earlier "not
            // found" highlight does not linger.
            customComboBox1.TextChanged += (a, b) => ShowResult(true);

            button1.Click += SearchForward;
            button2.Click += SearchBackward;

            // The replace combo reuses the search combo's key handler, so Enter or F3 there also
            // searches, with Shift searching backward.
            customComboBox2.KeyDown += CustomComboBox1OnKeyDown;
            customComboBox2.MouseWheel += CustomComboBox1OnMouseWheel;
            customComboBox2.GotFocus += CustomComboBox2OnGotFocus;
            customComboBox2.TextChanged += (a, b) => ShowResult(true);

            customComboBox1.CustomMenu();
            // Every time the menu opens, this appends a separator and a Clear All item; Clear All
            // empties the shared history and the combo's items, then reseeds the dropdown from the
            // now empty list.
            customComboBox1.ContextMenuStrip.Opening += (a, b) =>
            {
                customComboBox1.ContextMenuStrip.Items.Add(new ToolStripSeparator());
                var clearall = new CustomMenuItem { Text = Language.ClearAll };
                clearall.Click += (d, e) => {
                    SearchHistory.Clear();
                    customComboBox1.Items.Clear();
                    customComboBox1.SetDefaultDropDown(SearchHistory, string.Empty);
                };
                customComboBox1.ContextMenuStrip.Items.Add(clearall);
            };

            customComboBox2.CustomMenu();
            customComboBox2.ContextMenuStrip.Opening += (a, b) =>
            {
                customComboBox2.ContextMenuStrip.Items.Add(new ToolStripSeparator());
                var clearall = new CustomMenuItem { Text = Language.ClearAll };
                clearall.Click += (d, e) => {
                    ReplaceHistory.Clear();
                    customComboBox2.Items.Clear();
                    customComboBox2.SetDefaultDropDown(ReplaceHistory, string.Empty);
                };
                customComboBox2.ContextMenuStrip.Items.Add(clearall);
            };

            customComboBox1.SetDefaultDropDown(SearchHistory, string.Empty);
            customComboBox2.SetDefaultDropDown(ReplaceHistory, string.Empty);

            // searchAll stays hidden until All is set to true; nothing in this class makes
            // selectAll visible.
            searchAll.Visible = false;
            selectAll.Visible = false;

            pictureBox1.Click += ToggleSearch;
            button3.Click += ReplaceOnClick;
            button4.Click += ReplaceAllOnClick;

            // Key presses on the control itself go through the same Enter/F3/paging logic as the
            // combos.
            KeyDown += CustomComboBox1OnKeyDown;

            // Sizes the control to the table's preferred height so both rows fit. Each child of
            // the table then gets an Escape handler (only with no modifiers) that hides the bar.
            Height = tableLayoutPanel1.PreferredSize.Height;
            for (int i = 0; i < tableLayoutPanel1.Controls.Count; i++)
            {
                tableLayoutPanel1.Controls[i].KeyDown += (sender, e) =>
                {
                    switch (e.KeyCode)
                    {
                        case Keys.Escape when e.Modifiers == Keys.None:
                            e.Handled = true;
                            e.SuppressKeyPress = true;
                            ToggleSearch(false);
                            break;
                    }
                };
            }
        }

        internal bool All { set { all = value; searchAll.Visible = all; } }

        internal EditForm EditForm { get => editForm; set => editForm = value; }

        /// <summary>
        /// Maps to the search combo; setting it also selects the whole text, so the next keystroke
        /// replaces it.
        /// </summary>
        public override string Text
        {
            get => customComboBox1.Text;
            set { customComboBox1.Text = value; customComboBox1.Select(0, customComboBox1.Text.Length); }
        }

        internal CustomCheckBox UseExact => exact;

        internal CustomCheckBox UseRegex => regex;

        internal CustomCheckBox SearchAll => searchAll;

        /// <summary>
        /// With check true on an already visible bar and the ToggleSearchbox option off, this only
        /// reselects and refocuses the search text instead of hiding the bar. Otherwise it flips
        /// visibility. On hide, focus goes back to the rich text box of the form found with
        /// FindForm; on show, the search text is selected and focused.
        /// </summary>
        internal void ToggleSearch(bool check)
        {
            if (check && Visible && !ToggleSearchbox)
            {
                customComboBox1.SelectAll();
                customComboBox1.Focus();
                return;
            }
            Visible = !Visible;
            if (!Visible)
            {
                if (FindForm() is EditForm editForm && editForm.CustomRichTextBox != null) editForm.CustomRichTextBox.Focus();
            }
            else
            {
                customComboBox1.SelectAll();
                customComboBox1.Focus();
            }
        }

        private void ToggleSearch(object sender, EventArgs e)
        {
            ToggleSearch(false);
        }

        /// <summary>
        /// Runs in this order: record history, collapse the selection past the current match, then
        /// search forward from there. If the search text is empty, the caret has still moved but
        /// the colours are left unchanged.
        /// </summary>
        internal void SearchForward(object sender, EventArgs e)
        {
            customComboBox1.UpdateHistory(SearchHistory, customComboBox1.Text);
            ClearSearch(true);
            if (EditForm == null || customComboBox1.Text.Length == 0) return;
            var richTextBox = EditForm.CustomRichTextBox;
            if (richTextBox == null) return;
            int pos;
            // When the caret sits at the end there is nothing left to scan. Example: TextLength 10
            // with selection start 8 and length 2 gives 10 >= 10, so pos is -1 and the fallbacks
            // below run.
            if (richTextBox.SelectionStart + richTextBox.SelectionLength >= richTextBox.TextLength) pos = -1;
            else
            {
                pos = regex.Checked
                    ? RegexSearch(lastSearch, richTextBox.SelectionStart + richTextBox.SelectionLength,
                        richTextBox.TextLength, exact.Checked, true)
                    : richTextBox.Find(lastSearch, richTextBox.SelectionStart + richTextBox.SelectionLength,
                        richTextBox.TextLength,
                        exact.Checked ? RichTextBoxFinds.MatchCase : RichTextBoxFinds.None);
            }
            // Walks the following nodes' boxes, searching each from position 0. It stops when a
            // match is found (switching node unless the match is in the current box), when FindBox
            // returns null, or after wrapping back to the current box, which is then searched in
            // full.
            if (pos < 0 && searchAll.Checked)
            {
                var currentNode = EditForm.GetNext(EditForm.SelectedItem);
                var box = EditForm.FindBox(currentNode);
                while (box != null)
                {
                    var length = box.TextLength;
                    pos = regex.Checked
                        ? RegexSearchIn(box, lastSearch, 0, length, exact.Checked, true)
                        : box.Find(lastSearch, 0, length, exact.Checked ? RichTextBoxFinds.MatchCase : RichTextBoxFinds.None);

                    if (pos > -1)
                    {
                        if (box == richTextBox) break;
                        EditForm.ChangeNode(currentNode);
                        break;
                    }
                    if (box == richTextBox) break;
                    currentNode = EditForm.GetNext(currentNode);
                    box = EditForm.FindBox(currentNode);
                }
            }
            else if (pos < 0 && Options.Options.CycleSearchResults)
            {
                pos = regex.Checked
                    ? RegexSearch(lastSearch, 0, richTextBox.SelectionStart, exact.Checked, true)
                    : richTextBox.Find(lastSearch, 0, richTextBox.SelectionStart,
                        exact.Checked ? RichTextBoxFinds.MatchCase : RichTextBoxFinds.None);
            }
            ShowResult(pos >= 0);
        }

        /// <summary>
        /// Mirror of SearchForward: ClearSearch(false) collapses the selection to its start, so the
        /// current match is excluded. Unlike the forward search, an empty search text resets the
        /// colours before returning.
        /// </summary>
        internal void SearchBackward(object sender, EventArgs e)
        {
            customComboBox1.UpdateHistory(SearchHistory, customComboBox1.Text);
            ClearSearch(false);
            if (editForm == null) return;
            if (customComboBox1.Text.Length == 0)
            {
                ShowResult(true);
                return;
            }

            var richTextBox = editForm.CustomRichTextBox;
            if (richTextBox == null) return;
            var pos = -1;
            if (richTextBox.SelectionStart == 0)
            {
                pos = -1;
            }
            else if (regex.Checked)
            {
                // With the backward direction, RegexSearch selects the last match lying wholly
                // inside [0, caret).
                pos = RegexSearch(lastSearch, 0, richTextBox.SelectionStart, exact.Checked, false);
            }
            else if (richTextBox.SelectionStart > 0)
            {
                pos = richTextBox.Find(lastSearch, 0, richTextBox.SelectionStart,
                RichTextBoxFinds.Reverse | (exact.Checked ? RichTextBoxFinds.MatchCase : RichTextBoxFinds.None));
            }
            // Walks previous nodes with GetPrevious, searching each whole box in reverse, with the
            // same stop rules as the forward walk.
            if (pos < 0 && searchAll.Checked)
            {
                var currentNode = editForm.GetPrevious(editForm.SelectedItem);
                var box = editForm.FindBox(currentNode);
                while (box != null)
                {
                    pos = regex.Checked
                        ? RegexSearchIn(box, lastSearch, 0, box.TextLength, exact.Checked, false)
                        : box.Find(lastSearch, 0, box.TextLength,
                            RichTextBoxFinds.Reverse | (exact.Checked ? RichTextBoxFinds.MatchCase : RichTextBoxFinds.None));

                    if (pos > -1)
                    {
                        if (box == richTextBox) break;
                        editForm.ChangeNode(currentNode);
                        break;
                    }
                    if (box == richTextBox) break;
                    currentNode = editForm.GetPrevious(currentNode);
                    box = editForm.FindBox(currentNode);
                }
            }
            else if (pos < 0 && Options.Options.CycleSearchResults)
            {
                pos = regex.Checked
                    ? RegexSearch(lastSearch, richTextBox.SelectionStart, richTextBox.TextLength, exact.Checked, false)
                    : richTextBox.Find(lastSearch, richTextBox.SelectionStart, richTextBox.TextLength,
                        RichTextBoxFinds.Reverse | (exact.Checked ? RichTextBoxFinds.MatchCase : RichTextBoxFinds.None));
            }
            ShowResult(pos > -1);
        }

        /// <summary>
        /// Focus given to the bar is passed on to the search combo.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            customComboBox1.Focus();
        }

        private static void CustomComboBox1OnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Marks Shift+Tab as an input key, so the combo receives it as an ordinary key press.
            if (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Tab)
                e.IsInputKey = true;
        }

        /// <summary>
        /// The wheel scrolls the editor, not the combo's items; only the sign of Delta counts. With
        /// Ctrl held, each event scrolls one line. Otherwise it scrolls MouseWheelScrollLines lines
        /// (for example, three calls for a setting of 3), or one page when the system setting is
        /// -1.
        /// </summary>
        private void CustomComboBox1OnMouseWheel(object sender, MouseEventArgs e)
        {
            if (editForm == null || editForm.CustomRichTextBox == null) return;
            if (ModifierKeys == Keys.Control)
            {
                if (e.Delta > 0)
                    editForm.CustomRichTextBox.ScrollUp();
                else if (e.Delta < 0)
                    editForm.CustomRichTextBox.ScrollDown();
            }
            else
            {
                if (SystemInformation.MouseWheelScrollLines == -1)
                {
                    if (e.Delta > 0)
                        editForm.CustomRichTextBox.ScrollPageUp();
                    else if (e.Delta < 0)
                        editForm.CustomRichTextBox.ScrollPageDown();
                }
                else
                {
                    for (var i = 0; i < SystemInformation.MouseWheelScrollLines; i++)
                    {
                        if (e.Delta > 0)
                            editForm.CustomRichTextBox.ScrollUp();
                        else if (e.Delta < 0)
                            editForm.CustomRichTextBox.ScrollDown();
                    }
                }
            }
        }

        private void ScrollPage(bool down)
        {
            if (editForm == null || editForm.CustomRichTextBox == null) return;
            if (down)
                editForm.CustomRichTextBox.ScrollPageDown();
            else
                editForm.CustomRichTextBox.ScrollPageUp();
        }

        /// <summary>
        /// Events already handled elsewhere, such as by the Escape handler, are ignored. The user's
        /// Ctrl+F shortcut, when it is mapped, calls ToggleSearch(true), so on an open bar it
        /// usually just refocuses. Only a modifier of exactly Shift makes Enter or F3 search
        /// backward; Page Down and Page Up scroll the editor.
        /// </summary>
        private void CustomComboBox1OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Handled || e.SuppressKeyPress) return;
            if (GlobalShortcuts.ContainsKey(GlobalShortcutsEnum.CtrlF) &&
                GlobalShortcuts[GlobalShortcutsEnum.CtrlF] == e.KeyData)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                ToggleSearch(true);
            }
            else
            {
                switch (e.KeyCode)
                {
                    case Keys.F3:
                    case Keys.Enter:
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                        if (e.Modifiers == Keys.Shift)
                            SearchBackward(this, EventArgs.Empty);
                        else
                            SearchForward(this, EventArgs.Empty);
                        break;

                    case Keys.Next:
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                        ScrollPage(true);
                        break;

                    case Keys.Prior:
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                        ScrollPage(false);
                        break;
                }
            }
        }

        /// <summary>
        /// True restores the theme colours. False paints both combos in an alert colour, with text
        /// and background chosen separately for dark and light mode.
        /// </summary>
        private void ShowResult(bool result)
        {
            customComboBox1.ForeColor = result
                ? ThemeColors.WindowText
                : ThemeColors.DarkModeEnabled ? Color.Black : Color.White;
            customComboBox1.BackColor = result
                ? ThemeColors.Window
                : ThemeColors.DarkModeEnabled ? ThemeColors.AlertColor : Color.FromArgb(255, 102, 102);
            customComboBox2.ForeColor = result
                ? ThemeColors.WindowText
                : ThemeColors.DarkModeEnabled ? Color.Black : Color.White;
            customComboBox2.BackColor = result
                ? ThemeColors.Window
                : ThemeColors.DarkModeEnabled ? ThemeColors.AlertColor : Color.FromArgb(255, 102, 102);
        }

        /// <summary>
        /// Collapses the selection to a caret so the next Find does not hit the current match
        /// again. Example: selection start 5 with length 3 leaves the caret at 8 when forward and
        /// at 5 when backward.
        /// </summary>
        private void ClearSearch(bool forward)
        {
            if (editForm == null) return;
            if (!Strings.Compare(customComboBox1.Text, lastSearch, false)) lastSearch = customComboBox1.Text;
            if (editForm.CustomRichTextBox == null) return;
            if (forward)
                editForm.CustomRichTextBox.Select(
                    editForm.CustomRichTextBox.SelectionStart + editForm.CustomRichTextBox.SelectionLength, 0);
            else
                editForm.CustomRichTextBox.Select(editForm.CustomRichTextBox.SelectionStart, 0);
        }

        private void CustomComboBox2OnGotFocus(object sender, EventArgs e)
        {
            customComboBox2.Select(0, customComboBox2.Text.Length);
        }

        private void CustomComboBox1OnGotFocus(object sender, EventArgs e)
        {
            customComboBox1.Select(0, customComboBox1.Text.Length);
        }

        /// <summary>
        /// When the selected text does not match the search text under Strings.Compare, the first
        /// click only finds the next match. Once a match is selected, the next click replaces it.
        /// </summary>
        private void ReplaceOnClick(object sender, EventArgs e)
        {
            customComboBox1.UpdateHistory(SearchHistory, customComboBox1.Text);
            customComboBox2.UpdateHistory(ReplaceHistory, customComboBox2.Text);
            if (editForm == null || editForm.CustomRichTextBox == null) return;
            if (!Strings.Compare(customComboBox1.Text, editForm.CustomRichTextBox.SelectedText, !exact.Checked))
            {
                SearchForward(sender, e);
                return;
            }
            if (editForm.CustomRichTextBox.SelectionLength == 0)
                return;
            // After replacing, the inserted text is selected, so SearchForward resumes after it.
            // Replacing "a" with "aa" therefore does not match inside the new text.
            var pos = editForm.CustomRichTextBox.SelectionStart;
            editForm.CustomRichTextBox.SelectedText = customComboBox2.Text;
            editForm.CustomRichTextBox.Select(pos, customComboBox2.Text.Length);
            editForm.ShowNotifyText("Replaced 1 item");
            SearchForward(sender, e);
        }

        /// <summary>
        /// Replaces over the whole text as a single SelectedText assignment, then puts the caret at
        /// 0. The entire text must be selected first because both replace paths read SelectedText.
        /// </summary>
        private void ReplaceAllOnClick(object sender, EventArgs e)
        {
            customComboBox1.UpdateHistory(SearchHistory, customComboBox1.Text);
            customComboBox2.UpdateHistory(ReplaceHistory, customComboBox2.Text);
            if (editForm == null || editForm.CustomRichTextBox == null || editForm.CustomRichTextBox.TextLength == 0 ||
                customComboBox1.Text.Length == 0) return;
            ClearSearch(true);
            editForm.CustomRichTextBox.Select(0, editForm.CustomRichTextBox.TextLength);
            int count; 
            if (regex.Checked)
                editForm.CustomRichTextBox.SelectedText = RegexReplace(customComboBox1.Text, customComboBox2.Text, exact.Checked, out count);
            else
                editForm.CustomRichTextBox.SelectedText = Strings.Replace(editForm.CustomRichTextBox.SelectedText, customComboBox1.Text, customComboBox2.Text, exact.Checked ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase, out count); 
            editForm.CustomRichTextBox.Select(0, 0);
            editForm.ShowNotifyText("Replaced " + count + " item(s)"); 
        } 

        /// <summary>
        /// Regex search in the form's current rich text box; returns -1 when there is no form or
        /// box.
        /// </summary>
        private int RegexSearch(string pattern, int start, int end, bool exact, bool direction)
        {
            return RegexSearchIn(editForm?.CustomRichTextBox, pattern, start, end, exact, direction);
        }

        /// <summary>
        /// Matches are found in RealText.Substring(start, end - start), so each index is relative
        /// and start is added back. Example: start 10 with a match at Index 3 selects and returns
        /// 13. Forward returns the first successful match and backward the last. Any exception,
        /// such as a bad pattern or an out-of-range slice, returns -1 with the selection unchanged.
        /// </summary>
        private int RegexSearchIn(MetaCustomRichTextBox box, string pattern, int start, int end, bool exact, bool direction)
        {
            if (box == null) return -1;
            customComboBox1.UpdateHistory(SearchHistory, customComboBox1.Text);
            try
            {
                // Builds a PCRE-style delimited pattern with the s flag, and appends the i
                // (case-insensitive) flag only when Exact Match is off.
                var regex = new MetaRegexExt("/(*UTF8)" + pattern + "/s" + (exact ? string.Empty : "i"));
                var matches = regex.Matches(box.RealText.Substring(start, end - start));
                if (direction)
                {
                    for (int i = 0; i < matches.Count; i++)
                    {
                        if (!matches[i].Success) continue;
                        box.Select(start + matches[i].Index, matches[i].Length);
                        return start + matches[i].Index;
                    }
                }
                else
                {
                    for (int i = matches.Count - 1; i > -1; i--)
                    {
                        if (!matches[i].Success) continue;
                        box.Select(start + matches[i].Index, matches[i].Length);
                        return start + matches[i].Index;
                    }
                }
            }
            catch
            {
                // ignored
            }
            return -1;
        }

        /// <summary>
        /// Replaces every match in the current selection: the evaluator counts each match and
        /// returns replace unchanged. If the regex throws, the original text is returned, so the
        /// caller writes back the text it read, along with the count reached so far.
        /// </summary>
        private string RegexReplace(string pattern, string replace, bool exact, out int matches)
        {
            matches = 0;
            var count = 0;
            if (editForm == null || editForm.CustomRichTextBox == null) return string.Empty;
            var text = editForm.CustomRichTextBox.SelectedText;
            try
            {
                var regex = new MetaRegexExt("/(*UTF8)" + pattern + "/s" + (exact ? string.Empty : "i"));
                var result = regex.Replace(text, match =>
                {
                    count++;
                    return replace;
                }, false);
                matches = count;
                return result;
            }
            catch
            {
                // ignored
            }
            matches = count;
            return text;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a 9-column, 2-row table holding the search controls in row 0 and the
        /// replace controls in row 1, with the close picture in the last column.
        /// </summary>
        private void InitializeComponent()
        {
            pictureBox1 = new PictureBox();
            label1 = new Label();
            customComboBox1 = new CustomComboBox();
            button1 = new CustomButton();
            button2 = new CustomButton();
            exact = new CustomCheckBox();
            regex = new CustomCheckBox();
            label2 = new Label();
            tableLayoutPanel1 = new TableLayoutPanel();
            customComboBox2 = new CustomComboBox();
            button3 = new CustomButton();
            button4 = new CustomButton();
            searchAll = new CustomCheckBox();
            selectAll = new CustomCheckBox();
            ((ISupportInitialize)pictureBox1).BeginInit();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // pictureBox1
            // 
            pictureBox1.Anchor = AnchorStyles.Right;
            pictureBox1.Cursor = Cursors.Hand;
            pictureBox1.Location = new Point(2477, 5);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(16, 16);
            pictureBox1.TabIndex = 0;
            pictureBox1.TabStop = false;
            // 
            // label1
            // 
            label1.Anchor = AnchorStyles.Right;
            label1.AutoSize = true;
            label1.Location = new Point(4, 7);
            label1.Name = "label1";
            label1.Size = new Size(0, 13);
            label1.TabIndex = 0;
            // 
            // customComboBox1
            // 
            customComboBox1.Anchor = AnchorStyles.Left;
            customComboBox1.Location = new Point(9, 3);
            customComboBox1.Name = "customComboBox1";
            customComboBox1.Size = new Size(120, 20);
            customComboBox1.TabIndex = 1;
            // 
            // button1
            // 
            button1.Location = new Point(135, 3);
            button1.Name = "button1";
            button1.Size = new Size(75, 21);
            button1.TabIndex = 2;
            button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            button2.Location = new Point(216, 3);
            button2.Name = "button2";
            button2.Size = new Size(75, 21);
            button2.TabIndex = 3;
            button2.UseVisualStyleBackColor = true;
            // 
            // exact
            // 
            exact.Anchor = AnchorStyles.Left;
            exact.AutoSize = true;
            exact.Location = new Point(297, 6);
            exact.Name = "exact";
            exact.Size = new Size(15, 14);
            exact.TabIndex = 4;
            exact.UseVisualStyleBackColor = true;
            // 
            // regex
            // 
            regex.Anchor = AnchorStyles.Left;
            regex.AutoSize = true;
            regex.Location = new Point(318, 6);
            regex.Name = "regex";
            regex.Size = new Size(15, 14);
            regex.TabIndex = 5;
            regex.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            label2.Anchor = AnchorStyles.Right;
            label2.AutoSize = true;
            label2.Location = new Point(4, 34);
            label2.Name = "label2";
            label2.Size = new Size(0, 13);
            label2.TabIndex = 8;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 9;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(label1, 0, 0);
            tableLayoutPanel1.Controls.Add(label2, 0, 1);
            tableLayoutPanel1.Controls.Add(regex, 5, 0);
            tableLayoutPanel1.Controls.Add(customComboBox1, 1, 0);
            tableLayoutPanel1.Controls.Add(exact, 4, 0);
            tableLayoutPanel1.Controls.Add(button1, 2, 0);
            tableLayoutPanel1.Controls.Add(button2, 3, 0);
            tableLayoutPanel1.Controls.Add(customComboBox2, 1, 1);
            tableLayoutPanel1.Controls.Add(button3, 2, 1);
            tableLayoutPanel1.Controls.Add(button4, 3, 1);
            tableLayoutPanel1.Controls.Add(pictureBox1, 8, 0);
            tableLayoutPanel1.Controls.Add(searchAll, 6, 0);
            tableLayoutPanel1.Controls.Add(selectAll, 7, 0);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.Size = new Size(2496, 55);
            tableLayoutPanel1.TabIndex = 0;
            // 
            // customComboBox2
            // 
            customComboBox2.Anchor = AnchorStyles.Left;
            customComboBox2.Location = new Point(9, 31);
            customComboBox2.Name = "customComboBox2";
            customComboBox2.Size = new Size(120, 20);
            customComboBox2.TabIndex = 9;
            // 
            // button3
            // 
            button3.Location = new Point(135, 30);
            button3.Name = "button3";
            button3.Size = new Size(75, 22);
            button3.TabIndex = 10;
            button3.UseVisualStyleBackColor = true;
            // 
            // button4
            // 
            button4.Location = new Point(216, 30);
            button4.Name = "button4";
            button4.Size = new Size(75, 22);
            button4.TabIndex = 11;
            button4.UseVisualStyleBackColor = true;
            // 
            // searchAll
            // 
            searchAll.Anchor = AnchorStyles.Left;
            searchAll.AutoSize = true;
            searchAll.Location = new Point(339, 6);
            searchAll.Name = "searchAll";
            searchAll.Size = new Size(15, 14);
            searchAll.TabIndex = 6;
            searchAll.UseVisualStyleBackColor = true;
            // 
            // selectAll
            // 
            selectAll.Anchor = AnchorStyles.Left;
            selectAll.AutoSize = true;
            selectAll.Location = new Point(360, 5);
            selectAll.Name = "selectAll";
            selectAll.Size = new Size(65, 17);
            selectAll.TabIndex = 7;
            selectAll.Text = "selectAll";
            selectAll.UseVisualStyleBackColor = true;
            // 
            // EditFormSearchBox
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tableLayoutPanel1);
            Name = "EditFormSearchBox";
            Size = new Size(2496, 55);
            ((ISupportInitialize)pictureBox1).EndInit();
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
