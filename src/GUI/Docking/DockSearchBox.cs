/*
 * A find bar that searches a CustomDataGrid and docks at the bottom of its host, starting hidden.
 * Each edit of the text box runs a forward search, and the result recolours the box to show
 * whether anything matched. Enter or F3 searches forward, Shift with either key searches backward,
 * Escape hides the bar, and Page Up/Down and the mouse wheel scroll the grid. lastSearch is shared
 * by both search directions to tell when the query has changed. The regex and wildcard options are
 * kept mutually exclusive.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using static ZensaLix.Options.Shortcuts;
using ZensaLix.Properties;
using ZensaLix.Utils;

namespace ZensaLix.GUI.Docking
{
    internal sealed class DockSearchBox : UserControl
    {
        /// <summary>
        /// Grid that searches and scrolling act on; it can be null, and the search, scroll and
        /// toggle paths check for that before using it.
        /// </summary>
        private CustomDataGrid customDataGrid;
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
        /// <summary>
        /// Query most recently sent to the grid; it starts empty, and comparing it with the text
        /// box shows whether a search is new or a repeat.
        /// </summary>
        private string lastSearch = string.Empty;

        internal DockSearchBox(CustomDataGrid customDataGrid)
        {
            this.Font = DefaultFont;
            InitializeComponent();
            this.customDataGrid = customDataGrid;

            pictureBox1.Image = Resources.Stop;
            label1.Text = String.Format("{0}:", Language.Find);
            button1.Text = Language.Up;
            button2.Text = Language.Down;
            exact.Text = Language.ExactMatch;
            regex.Text = Language.Regex;
            wildcard.Text = Language.Wildcard;
            highlightAll.Text = Language.HighlightAll;

            // Checking one of regex or wildcard unchecks the other. That uncheck fires the other
            // handler, which does nothing because its box is now unchecked, so the two handlers
            // cannot loop.
            regex.CheckedChanged += (a, b) =>
            {
                if (regex.Checked)
                    wildcard.Checked = false;
            };
            wildcard.CheckedChanged += (a, b) =>
            {
                if (wildcard.Checked)
                    regex.Checked = false;
            };

            textBox1.KeyDown += TextBox1OnKeyDown;
            textBox1.PreviewKeyDown += TextBox1OnPreviewKeyDown;
            textBox1.TextChanged += TextBox1OnTextChanged;
            textBox1.MouseWheel += TextBox1OnMouseWheel;
            textBox1.GotFocus += TextBox1OnGotFocus;
            button1.Click += SearchForward;
            button2.Click += SearchBackward;
            pictureBox1.Click += ToggleSearch;
            // The control's own KeyDown shares the text box handler, so the shortcuts still work
            // when focus is on the bar rather than in the box.
            KeyDown += TextBox1OnKeyDown;

            // Shrinks the bar to the table's preferred height instead of the designer's 55 pixels.
            this.Height = tableLayoutPanel1.PreferredSize.Height;
            SetDarkModeColors();
        }

        public override string Text
        {
            get { return textBox1.Text; }
            // Setting the text also raises TextChanged and so runs a forward search. Selecting all
            // of it lets the next keystroke replace the query.
            set { textBox1.Text = value; textBox1.Select(0, textBox1.TextLength); }
        }

        internal CustomDataGrid CustomDataGrid
        {
            // Switching grids clears the selection on the newly assigned grid.
            set { customDataGrid = value; ClearSearch(false); }
        }

        internal CustomCheckBox UseExact
        {
            get { return exact; }
        }

        internal CustomCheckBox UseRegex
        {
            get { return regex; }
        }

        internal void Reset()
        {
            customDataGrid.ClearSelection();
            customDataGrid.ResetSearch(true);
        }

        /// <summary>
        /// With check true, the bar visible and ToggleSearchbox off, Ctrl+F only refocuses and
        /// reselects the query. Otherwise a visible bar gives focus back to the grid and hides, and
        /// a hidden bar shows and takes focus.
        /// </summary>
        internal void ToggleSearch(bool check)
        {
            if (check && Visible && !WindowOptions.ToggleSearchbox)
            {
                textBox1.SelectAll();
                textBox1.Focus();
            }
            else if (Visible)
            {
                if (customDataGrid != null) customDataGrid.Focus();
                Visible = false;
            }
            else
            {
                Visible = true;
                textBox1.SelectAll();
                textBox1.Focus();
            }
        }

        /// <summary>
        /// Click handler for the close picture; passing false means it always toggles.
        /// </summary>
        private void ToggleSearch(object sender, EventArgs e)
        {
            ToggleSearch(false);
        }

        internal void SearchForward(object sender, EventArgs e)
        {
            ClearSearch(true);

            if (customDataGrid == null)
                return;

            // A changed query resets the grid's search state before it is recorded, so the search
            // starts over rather than continuing from the last match.
            if (!Strings.Compare(textBox1.Text, lastSearch, false))
            {
                customDataGrid.ResetSearch(true);
                lastSearch = textBox1.Text;
            }
            ShowResult(customDataGrid.SearchForward(lastSearch, exact.Checked, regex.Checked, wildcard.Checked, highlightAll.Checked, false));
        }

        internal void SearchBackward(object sender, EventArgs e)
        {
            ClearSearch(false);

            if (customDataGrid == null)
                return;

            // Backward search records a new query but does not reset the grid's search state as
            // the forward path does.
            if (!Strings.Compare(textBox1.Text, lastSearch, false))
            {
                lastSearch = textBox1.Text;
            }
            ShowResult(customDataGrid.SearchBackward(lastSearch, exact.Checked, regex.Checked, wildcard.Checked, highlightAll.Checked, false));
        }


        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            textBox1.Focus();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
        }

        private static void TextBox1OnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Marks Shift+Tab as an input key so it reaches KeyDown, which then ignores it.
            if (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Tab)
                e.IsInputKey = true;
        }

        private void TextBox1OnMouseWheel(object sender, MouseEventArgs e)
        {
            if (customDataGrid == null) return;
            // Ctrl+wheel scrolls one step per event, whatever the delta's size.
            if (Control.ModifierKeys == Keys.Control)
            {
                if (e.Delta > 0)
                    customDataGrid.ScrollUp(false);
                else if (e.Delta < 0)
                    customDataGrid.ScrollDown(false);
            }
            else if (SystemInformation.MouseWheelScrollLines == -1)
            {
                if (e.Delta > 0)
                    customDataGrid.PageUp(false);
                else if (e.Delta < 0)
                    customDataGrid.PageDown(false);
            }
            else
            {
                // A nonzero Messages.MouseWheelScrollLines overrides the system value. For
                // example, a system value of 3 with the option at 0 gives 3 scroll steps, and the
                // option at 5 gives 5.
                int iterations = (Messages.MouseWheelScrollLines == 0) ? SystemInformation.MouseWheelScrollLines : Messages.MouseWheelScrollLines;
                for (int i = 0; i < iterations; i++)
                {
                    if (e.Delta > 0)
                        customDataGrid.ScrollUp(false);
                    else if (e.Delta < 0)
                        customDataGrid.ScrollDown(false);
                }
            }
        }

        private void ScrollPage(bool down)
        {
            if (customDataGrid == null) return;

            if (down)
                customDataGrid.PageDown(false);
            else
                customDataGrid.PageUp(false);
        }

        private void TextBox1OnTextChanged(object sender, EventArgs e)
        {
            // Every edit makes the text differ from lastSearch, so each keystroke restarts an
            // incremental search from a reset grid.
            SearchForward(this, EventArgs.Empty);
        }

        private void TextBox1OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Handled || e.SuppressKeyPress)
                return;

            if (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Tab)
                return;

            // Compares the whole KeyData, modifiers included, with the configured Ctrl+F binding,
            // which may be absent from the map.
            if (Shortcuts.GlobalShortcuts.ContainsKey(GlobalShortcutsEnum.CtrlF) &&
                Shortcuts.GlobalShortcuts[GlobalShortcutsEnum.CtrlF] == e.KeyData)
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
                    // Modifiers must equal Shift exactly, so Ctrl+Shift+Enter still searches
                    // forward.
                    if (e.Modifiers == Keys.Shift)
                        SearchBackward(this, EventArgs.Empty);
                    else
                        SearchForward(this, EventArgs.Empty);
                    break;
                case Keys.Escape:
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    ToggleSearch(this, EventArgs.Empty);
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

        private void ShowResult(bool result)
        {
            // A match restores the theme colours. No match shows black on AlertColor in dark mode,
            // or white on light red otherwise.
            textBox1.ForeColor = result ? ThemeColors.WindowText : ThemeColors.DarkModeEnabled ? Color.Black : Color.White;
            textBox1.BackColor = result ? ThemeColors.Window : ThemeColors.DarkModeEnabled ? ThemeColors.AlertColor : Color.FromArgb(255, 102, 102);
        }

        private void ClearSearch(bool forward)
        {
            if (customDataGrid != null)
                customDataGrid.ClearSelection();
        }

        private void TextBox1OnGotFocus(object sender, EventArgs e)
        {
            textBox1.Select(0, textBox1.TextLength);
        }

        /// <summary>
        /// Applies theme colours to the bar, then walks every child control depth-first so nested
        /// controls such as those in the table are themed too.
        /// </summary>
        private void SetDarkModeColors()
        {
            BackColor = ThemeColors.Control;
            ForeColor = ThemeColors.ControlText;
            for (int i = 0; i < Controls.Count; i++)
            {
                RecursiveScanControls(Controls[i]);
            }
        }

        private void RecursiveScanControls(Control control)
        {
            ThemeColors.SetControlColor(control);
            for (int i = 0; i < control.Controls.Count; i++)
            {
                RecursiveScanControls(control.Controls[i]);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer component container when it exists.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.textBox1 = new ZensaLix.GUI.Controls.TextBoxFix();
            this.button1 = new ZensaLix.GUI.Controls.CustomButton();
            this.button2 = new ZensaLix.GUI.Controls.CustomButton();
            this.exact = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.regex = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.wildcard = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.highlightAll = new ZensaLix.GUI.Controls.CustomCheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox1.Location = new System.Drawing.Point(2125, 19);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(16, 16);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0, 13);
            this.label1.TabIndex = 0;
            // 
            // textBox1
            // 
            this.textBox1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.textBox1.Location = new System.Drawing.Point(9, 17);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(264, 20);
            this.textBox1.TabIndex = 1;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(279, 3);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 21);
            this.button1.TabIndex = 2;
            this.button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(360, 3);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 21);
            this.button2.TabIndex = 3;
            this.button2.UseVisualStyleBackColor = true;
            // 
            // exact
            // 
            this.exact.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.exact.AutoSize = true;
            this.exact.Location = new System.Drawing.Point(527, 20);
            this.exact.Name = "exact";
            this.exact.Size = new System.Drawing.Size(15, 14);
            this.exact.TabIndex = 4;
            this.exact.UseVisualStyleBackColor = true;
            // 
            // regex
            // 
            this.regex.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.regex.AutoSize = true;
            this.regex.Location = new System.Drawing.Point(548, 20);
            this.regex.Name = "regex";
            this.regex.Size = new System.Drawing.Size(15, 14);
            this.regex.TabIndex = 5;
            this.regex.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 11;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.regex, 6, 0);
            this.tableLayoutPanel1.Controls.Add(this.textBox1, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.exact, 5, 0);
            this.tableLayoutPanel1.Controls.Add(this.button1, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.button2, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.pictureBox1, 10, 0);
            this.tableLayoutPanel1.Controls.Add(this.wildcard, 9, 0);
            this.tableLayoutPanel1.Controls.Add(this.highlightAll, 4, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(2144, 55);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // wildcard
            // 
            this.wildcard.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.wildcard.AutoSize = true;
            this.wildcard.Location = new System.Drawing.Point(569, 20);
            this.wildcard.Name = "wildcard";
            this.wildcard.Size = new System.Drawing.Size(15, 14);
            this.wildcard.TabIndex = 6;
            this.wildcard.UseVisualStyleBackColor = true;
            // 
            // highlightAll
            // 
            this.highlightAll.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.highlightAll.AutoSize = true;
            this.highlightAll.Location = new System.Drawing.Point(441, 19);
            this.highlightAll.Name = "highlightAll";
            this.highlightAll.Size = new System.Drawing.Size(80, 17);
            this.highlightAll.TabIndex = 7;
            this.highlightAll.UseVisualStyleBackColor = true;
            // 
            // DockSearchBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.Name = "SearchBox";
            this.Size = new System.Drawing.Size(2144, 55);
            this.Visible = false;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
