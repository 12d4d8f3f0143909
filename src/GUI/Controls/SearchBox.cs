/*
 * A find bar docked at the bottom of a window that sends its query and option checkboxes to a
 * TextView's SearchForward or SearchBackward, then colors its text box by the result. Every text
 * change runs a forward search. Enter or F3 searches again, and Shift reverses the direction.
 * Escape from any child control hides the bar, and the Ctrl+F shortcut refocuses or toggles it.
 * lastSearch holds the previous query, so a forward search resets the view's search state only
 * when the query changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.Options;
using Shortcuts = ZensaLix.Options.Shortcuts;
using ZensaLix.Properties;
using ZensaLix.Utils;
using ZensaLix.IRC.Scripting;

namespace ZensaLix.GUI.Controls
{
    internal sealed class SearchBox : UserControl
    {
        /// <summary>
        /// Compared with the text box on each search to detect a changed query.
        /// </summary>
        private string lastSearch = string.Empty;
        private TextView textView;

        private IContainer components;
        private PictureBox pictureBox1;
        private Label label1;
        private TextBoxFix textBox1;
        private CustomButton button1;
        private CustomButton button2;
        private CustomCheckBox exact;
        private CustomCheckBox regex;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox wildcard;
        private CustomCheckBox highlightAll;

        internal SearchBox(TextView textView)
        {
            Font = DefaultFont;
            InitializeComponent();
            this.textView = textView;
            pictureBox1.Image = Resources.Stop;
            label1.Text = string.Format("{0}:", Language.Find);
            button1.Text = Language.Up;
            button2.Text = Language.Down;
            exact.Text = Language.ExactMatch;
            regex.Text = Language.Regex;
            wildcard.Text = Language.Wildcard;
            highlightAll.Text = Language.HighlightAll;
            // Regex and wildcard exclude each other: checking one unchecks the other, while exact
            // match and highlight all stay independent.
            regex.CheckedChanged += delegate { if (regex.Checked) wildcard.Checked = false; };
            wildcard.CheckedChanged += delegate { if (wildcard.Checked) regex.Checked = false; };
            textBox1.KeyDown += TextBox1OnKeyDown;
            textBox1.PreviewKeyDown += TextBox1OnPreviewKeyDown;
            textBox1.TextChanged += TextBox1OnTextChanged;
            textBox1.MouseWheel += TextBox1OnMouseWheel;
            textBox1.GotFocus += TextBox1OnGotFocus;
            // The Up button runs SearchForward and the Down button runs SearchBackward.
            button1.Click += SearchForward;
            button2.Click += SearchBackward;
            pictureBox1.Click += ToggleSearch;
            KeyDown += TextBox1OnKeyDown;
            // Sizes the bar to one row of its controls, replacing the 55-pixel height set in
            // InitializeComponent.
            Height = tableLayoutPanel1.PreferredSize.Height;
            // register key down event for all controls in this form so we can escape out of it from all controls.
            for (var i = 0; i < tableLayoutPanel1.Controls.Count; i++)
                tableLayoutPanel1.Controls[i].KeyDown += delegate(object sender, KeyEventArgs e)
                {
                    // Only a bare Escape hides the bar; combinations such as Shift+Escape pass
                    // through. Because the bar is visible, ToggleSearch(false) takes the hide
                    // path.
                    if (e.KeyCode == Keys.Escape)
                        if (e.Modifiers == Keys.None)
                        {
                            e.Handled = true;
                            e.SuppressKeyPress = true;
                            ToggleSearch(this, EventArgs.Empty);
                        }
                };
            // Runs after InitializeComponent so the theme reaches every child control.
            SetDarkModeColors();
        }

        /// <summary>
        /// Selecting all text after assignment means the next keystroke replaces it; the assignment
        /// also fires TextChanged and so a forward search.
        /// </summary>
        public override string Text { get { return textBox1.Text; } set { textBox1.Text = value; textBox1.Select(0, textBox1.TextLength); } }
        internal TextView TextView
        {
            set
            {
                textView = value;
                // Clears the selection in the newly assigned view.
                ClearSearch(false);
            }
        }

        internal CustomCheckBox UseExact { get { return exact; } }
        internal CustomCheckBox UseRegex { get { return regex; } }
        internal void Reset()
        {
            textView.ClearSelection();
            textView.ResetSearch(true);
        }

        internal void ToggleSearch(bool check)
        {
            // check is true only for the Ctrl+F path; when ToggleSearchbox is off, a repeated
            // Ctrl+F reselects the query instead of hiding the bar.
            if (check && Visible && !WindowOptions.ToggleSearchbox)
            {
                // Search button pressed while visible.
                textBox1.SelectAll();
                textBox1.Focus();
                return;
            }

            if (Visible)
            {

                // When hiding, focus goes to the window's edit box if it has one; otherwise it
                // goes to the text view.
                var window = FindForm() as FormWindow;
                if (window != null)
                    if (window.TextView != null)
                        textView.ClearSelection();
                if (window != null && window.Editbox != null)
                {
                    window.Editbox.Focus();
                    Visible = false;
                    return;
                }
                if (textView != null)
                    textView.Focus();
                Visible = false;
                return;
            }
            // When showing the bar, any previous query is selected so typing replaces it.
            Visible = true;
            textBox1.SelectAll();
            textBox1.Focus();
        }

        private void ToggleSearch(object sender, EventArgs e)
        {
            ToggleSearch(false);
        }

        internal void SearchForward(object sender, EventArgs e)
        {
            ClearSearch(true);
            if (textView == null) return;
            // A changed query resets the view's search state, so the search starts over for the
            // new text rather than continuing from the last match.
            if (Strings.Compare(textBox1.Text, lastSearch, false) == false)
            {
                textView.ResetSearch(true);
                lastSearch = textBox1.Text;
            }
            ShowResult(textView.SearchForward(lastSearch, exact.Checked, regex.Checked, wildcard.Checked, highlightAll.Checked, false));
        }

        internal void SearchBackward(object sender, EventArgs e)
        {
            // Unlike SearchForward, a changed query here only updates lastSearch and does not call
            // ResetSearch.
            ClearSearch(false);
            if (textView == null) return;
            if (Strings.Compare(textBox1.Text, lastSearch, false) == false)
                lastSearch = textBox1.Text;
            ShowResult(textView.SearchBackward(lastSearch, exact.Checked, regex.Checked, wildcard.Checked, highlightAll.Checked, false));
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            textBox1.Focus();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // Records the containing window in Identifiers.LeftWindow when the pointer leaves the
            // bar.
            if (FindForm() is FormWindow)
                Identifiers.LeftWindow = FindForm() as FormWindow;
            base.OnMouseLeave(e);
        }

        private static void TextBox1OnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Marking Shift+Tab as an input key makes it reach KeyDown instead of normal focus
            // navigation, where TextBox1OnKeyDown forwards it.
            if (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Tab)
                e.IsInputKey = true;
        }

        private void TextBox1OnMouseWheel(object sender, MouseEventArgs e)
        {
            if (textView == null) return;
            // With Control held, each wheel event scrolls exactly one line, whatever the system
            // setting.
            if (ModifierKeys == Keys.Control)
            {
                if (e.Delta > 0) textView.ScrollUp();
                else if (e.Delta < 0) textView.ScrollDown();
                return;
            }
            // -1 is the system setting for scrolling a whole page per wheel notch.
            if (SystemInformation.MouseWheelScrollLines == -1)
            {
                if (e.Delta > 0) textView.ScrollPageUp();
                else if (e.Delta < 0) textView.ScrollPageDown();
            }
            else
            {
                // A nonzero application setting overrides the system value; for example, with the
                // app value 0 and the system value 3, one upward event calls ScrollUp three times.
                int numRows = ZensaLix.IRC.Client.Messages.MouseWheelScrollLines == 0 ? SystemInformation.MouseWheelScrollLines : ZensaLix.IRC.Client.Messages.MouseWheelScrollLines;
                for (int i = 0; i < numRows; i++)
                    if (e.Delta > 0) textView.ScrollUp();
                    else if (e.Delta < 0) textView.ScrollDown();
            }
        }

        private void ScrollPage(bool down)
        {
            if (textView == null) return;
            if (down) textView.ScrollPageDown();
            else textView.ScrollPageUp();
        }

        private void TextBox1OnTextChanged(object sender, EventArgs e)
        {
            // Each edit searches immediately, and the changed text makes SearchForward reset the
            // view's search state first.
            SearchForward(this, EventArgs.Empty);
        }

        private void TextBox1OnKeyDown(object sender, KeyEventArgs e)
        {
            // Returns early when an earlier handler has already marked the key handled.
            if (e.Handled || e.SuppressKeyPress) return;
            // Forward shift tab to text view control.
            if (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Tab)
            {
                var form = FindForm() as FormWindow;
                // Outside a FormWindow, Shift+Tab is left unhandled here.
                if (form != null)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    ZensaLix.IRC.Client.WindowControl.FocusNext(form, 2);
                }
            }
            else
            {
                // Compares the configurable Ctrl+F binding with the full KeyData, modifiers
                // included, so only the exact bound combination matches.
                if (Shortcuts.GlobalShortcuts.ContainsKey(Shortcuts.GlobalShortcutsEnum.CtrlF) && Shortcuts.GlobalShortcuts[Shortcuts.GlobalShortcutsEnum.CtrlF] == e.KeyData)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    ToggleSearch(true);
                    return;
                }
                switch (e.KeyCode)
                {
                    case Keys.Return:
                    case Keys.F3:
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                        // Only Shift alone reverses the search; any other modifier combination,
                        // such as Ctrl+Enter, searches forward.
                        if (e.Modifiers == Keys.Shift)
                            SearchBackward(this, EventArgs.Empty);
                        else
                            SearchForward(this, EventArgs.Empty);
                        break;
                    // Page Down and Page Up scroll the text view while focus stays in the search
                    // box.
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

        private void ShowResult(bool result)
        {
            // A match restores the theme's window colors. A failed search shows black text on
            // AlertColor in dark mode and white text on a red background otherwise.
            textBox1.ForeColor = result ? ThemeColors.WindowText : ThemeColors.DarkModeEnabled ? Color.Black : Color.White;
            textBox1.BackColor = result ? ThemeColors.Window : ThemeColors.DarkModeEnabled ? ThemeColors.AlertColor : Color.FromArgb(255, 102, 102);
        }

        private void ClearSearch(bool forward)
        {
            // Does nothing without a view; the forward argument does not affect what happens.
            if (textView == null) return;
            textView.ClearSelection();
        }

        private void TextBox1OnGotFocus(object sender, EventArgs e)
        {
            textBox1.Select(0, textBox1.TextLength);
        }

        private void SetDarkModeColors()
        {
            BackColor = ThemeColors.Control;
            ForeColor = ThemeColors.ControlText;
            // Applies theme colors to every descendant control through RecursiveScanControls.
            for (var i = 0; i < Controls.Count; i++)
                RecursiveScanControls(Controls[i]);
        }

        private void RecursiveScanControls(Control control)
        {
            ThemeColors.SetControlColor(control);
            for (var i = 0; i < control.Controls.Count; i++)
                RecursiveScanControls(control.Controls[i]);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds an 11-column, one-row table holding the label, text box, Up, Down, highlight all,
        /// exact match, regex, wildcard and close picture in columns 0 to 6, 9 and 10; columns 7
        /// and 8 stay empty. The bar starts hidden and docked at the bottom.
        /// </summary>
        private void InitializeComponent()
        {
            pictureBox1 = new PictureBox();
            label1 = new Label();
            textBox1 = new TextBoxFix();
            button1 = new CustomButton();
            button2 = new CustomButton();
            exact = new CustomCheckBox();
            regex = new CustomCheckBox();
            tableLayoutPanel1 = new TableLayoutPanel();
            wildcard = new CustomCheckBox();
            highlightAll = new CustomCheckBox();
            ((ISupportInitialize)pictureBox1).BeginInit();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // pictureBox1
            pictureBox1.Anchor = AnchorStyles.Right;
            pictureBox1.Cursor = Cursors.Hand;
            pictureBox1.Location = new Point(2125, 19);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(16, 16);
            pictureBox1.TabIndex = 0;
            pictureBox1.TabStop = false;
            // label1
            label1.Anchor = AnchorStyles.Right;
            label1.AutoSize = true;
            label1.Location = new Point(4, 21);
            label1.Name = "label1";
            label1.Size = new Size(0, 13);
            label1.TabIndex = 0;
            // textBox1
            textBox1.Anchor = AnchorStyles.Left;
            textBox1.Location = new Point(9, 17);
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(264, 20);
            textBox1.TabIndex = 1;
            // button1
            button1.Location = new Point(279, 3);
            button1.Name = "button1";
            button1.Size = new Size(75, 21);
            button1.TabIndex = 2;
            button1.UseVisualStyleBackColor = true;
            // button2
            button2.Location = new Point(360, 3);
            button2.Name = "button2";
            button2.Size = new Size(75, 21);
            button2.TabIndex = 3;
            button2.UseVisualStyleBackColor = true;
            // exact
            exact.Anchor = AnchorStyles.Left;
            exact.AutoSize = true;
            exact.Location = new Point(527, 20);
            exact.Name = "exact";
            exact.Size = new Size(15, 14);
            exact.TabIndex = 4;
            exact.UseVisualStyleBackColor = true;
            // regex
            regex.Anchor = AnchorStyles.Left;
            regex.AutoSize = true;
            regex.Location = new Point(548, 20);
            regex.Name = "regex";
            regex.Size = new Size(15, 14);
            regex.TabIndex = 5;
            regex.UseVisualStyleBackColor = true;
            // tableLayoutPanel1
            tableLayoutPanel1.ColumnCount = 11;
            for (var i = 0; i < 11; i++)
                tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(label1, 0, 0);
            tableLayoutPanel1.Controls.Add(regex, 6, 0);
            tableLayoutPanel1.Controls.Add(textBox1, 1, 0);
            tableLayoutPanel1.Controls.Add(exact, 5, 0);
            tableLayoutPanel1.Controls.Add(button1, 2, 0);
            tableLayoutPanel1.Controls.Add(button2, 3, 0);
            tableLayoutPanel1.Controls.Add(pictureBox1, 10, 0);
            tableLayoutPanel1.Controls.Add(wildcard, 9, 0);
            tableLayoutPanel1.Controls.Add(highlightAll, 4, 0);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Size = new Size(2144, 55);
            tableLayoutPanel1.TabIndex = 0;
            // wildcard
            wildcard.Anchor = AnchorStyles.Left;
            wildcard.AutoSize = true;
            wildcard.Location = new Point(569, 20);
            wildcard.Name = "wildcard";
            wildcard.Size = new Size(15, 14);
            wildcard.TabIndex = 6;
            wildcard.UseVisualStyleBackColor = true;
            // highlightAll
            highlightAll.Anchor = AnchorStyles.Left;
            highlightAll.AutoSize = true;
            highlightAll.Location = new Point(441, 19);
            highlightAll.Name = "highlightAll";
            highlightAll.Size = new Size(80, 17);
            highlightAll.TabIndex = 7;
            highlightAll.UseVisualStyleBackColor = true;
            // SearchBox
            Dock = DockStyle.Bottom;
            Visible = false;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tableLayoutPanel1);
            Name = "SearchBox";
            Size = new Size(2144, 55);
            ((ISupportInitialize)pictureBox1).EndInit();
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
