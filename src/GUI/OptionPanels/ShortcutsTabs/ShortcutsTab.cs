/*
 * Lists global shortcuts in a read-only grid over dataTable1, which the owning page fills and
 * reads through DataTable1 in the column order set in the constructor. A combination pressed in
 * the shortcut box is written straight into the selected row. Reset writes the row's entry from
 * shortcuts.DefaultShortcuts, and Unset writes Keys.None. Each of these paths goes through
 * SetSelected, which also refreshes that row's font through the owning page. Typing in the filter
 * box narrows the table's DefaultView by name or shortcut text, and every row's font is refreshed
 * whenever the grid becomes visible.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using System.Data;
using OptionsShortcuts = ZensaLix.Options.Shortcuts;

namespace ZensaLix.GUI.OptionPanels.ShortcutsTabs
{
    /// <summary>
    /// Page of the global shortcuts in a grid bound to DataTable1. Pressing keys in the shortcut box
    /// sets the selected row; Reset restores its default and Unset clears it. Rows that differ from
    /// the defaults are shown bold.
    /// </summary>
    internal class ShortcutsTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TextBoxFix filter;
        private DataGridView grid;
        private TextBoxFix shortcutKey;
        private Label shortcutKeyLabel;
        private FlowLayoutPanel buttons;
        /// <summary>
        /// The owning page, which supplies DefaultShortcuts for Reset and ChangeCellFont for
        /// marking rows.
        /// </summary>
        private readonly Shortcuts shortcuts;
        private readonly DataTable dataTable1 = new DataTable("DataTable1");
        private CustomButton resetButton;
        private CustomButton unsetButton;
        private Keys shortcutKeys;

        internal ShortcutsTab(Shortcuts shortcuts)
        {
            this.shortcuts = shortcuts;
            AutoScroll = true;
            InitializeComponent();

            shortcutKeyLabel.Text = string.Format("{0}:", Language.Shortcut);

            resetButton = new CustomButton { AutoSize = true, Text = Language.Reset };
            unsetButton = new CustomButton { AutoSize = true, Text = Language.Unset };
            buttons.Controls.AddRange(new Control[] { resetButton, unsetButton });
            resetButton.Click += (a, b) => SetSelected(SelectedDefault());
            unsetButton.Click += (a, b) => SetSelected(Keys.None);
            shortcutKey.KeyDown += ShortcutKeyOnKeyDown;
            filter.FilterText = true;
            filter.TextChanged += FilterOnTextChanged;

            // Column order is what the page adds rows in: the enum, its name, the keys and their
            // text. The enum and the keys are hidden.
            dataTable1.Columns.Add(new DataColumn("NameEnum", typeof(OptionsShortcuts.GlobalShortcutsEnum)));
            dataTable1.Columns.Add(new DataColumn(Language.Name, typeof(string)));
            dataTable1.Columns.Add(new DataColumn("ShortcutVal", typeof(Keys)));
            dataTable1.Columns.Add(new DataColumn(Language.Shortcut, typeof(string)));
            dataTable1.Columns[0].ColumnMapping = MappingType.Hidden;
            dataTable1.Columns[2].ColumnMapping = MappingType.Hidden;
            grid.DataSource = dataTable1;
            grid.VisibleChanged += (a, b) => MarkChanged();
        }

        internal DataTable DataTable1 => dataTable1;

        /// <summary>
        /// Shows bold the rows whose keys differ from the defaults.
        /// </summary>
        private void MarkChanged()
        {
            // Nothing is done while the grid is hidden; the next change to visible runs
            // ChangeCellFont on every row.
            if (!grid.Visible)
            {
                return;
            }
            foreach (DataGridViewRow row in grid.Rows)
            {
                shortcuts.ChangeCellFont(grid, row);
            }
        }

        private DataRowView SelectedRow()
        {
            return grid.SelectedRows.Count > 0 ? grid.SelectedRows[0].DataBoundItem as DataRowView : null;
        }

        private Keys SelectedDefault()
        {
            DataRowView row = SelectedRow();
            // A row with no entry in DefaultShortcuts resets to Keys.None, the same as Unset.
            if (row == null || !shortcuts.DefaultShortcuts.ContainsKey((OptionsShortcuts.GlobalShortcutsEnum)row["NameEnum"]))
            {
                return Keys.None;
            }
            return shortcuts.DefaultShortcuts[(OptionsShortcuts.GlobalShortcutsEnum)row["NameEnum"]];
        }

        /// <summary>
        /// Writes the keys and their text to the selected row.
        /// </summary>
        private void SetSelected(Keys keys)
        {
            DataRowView row = SelectedRow();
            if (row == null)
            {
                return;
            }
            row["ShortcutVal"] = keys;
            // Keys.None is shown as the localized None text rather than GetKeyText's output.
            row[Language.Shortcut] = keys == Keys.None ? Language.None : OptionsShortcuts.GetKeyText(keys);
            // A row is selected at this point, since SelectedRow returned non-null above.
            shortcuts.ChangeCellFont(grid, grid.SelectedRows[0]);
        }

        /// <summary>
        /// Quotes and % are dropped from the filter text, and * and [ are wrapped in brackets so they
        /// match literally, as on the mouse tab.
        /// </summary>
        private void FilterOnTextChanged(object sender, EventArgs e)
        {
            // [ is replaced before *, so the brackets added around * are not escaped again. For
            // example, typing 50% [x]*' gives 50 [[]x][*].
            string text = filter.Text.Replace("'", string.Empty).Replace("%", string.Empty)
                                .Replace("[", "[[]").Replace("*", "[*]");
            // An empty result clears the filter; for example, typing only quotes or % shows every
            // row.
            dataTable1.DefaultView.RowFilter = string.IsNullOrEmpty(text)
                ? string.Empty
                : Language.Name + " LIKE '%" + text + "%' OR " + Language.Shortcut + " LIKE '%" + text + "%'";
        }
        /// <summary>
        /// The pressed key combination becomes the shortcut shown in the box; the key is not typed.
        /// </summary>
        private void ShortcutKeyOnKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            e.SuppressKeyPress = true;
            shortcutKeys = e.KeyData;
            shortcutKey.Text = OptionsShortcuts.GetKeyText(e.KeyData);
            // Unlike the custom shortcuts tab, each captured combination is applied to the
            // selected row at once. A lone modifier press is applied too, as its key code with its
            // modifier flag.
            SetSelected(shortcutKeys);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            filter = new TextBoxFix();
            grid = new DataGridView();
            shortcutKey = new TextBoxFix();
            shortcutKeyLabel = new Label();
            buttons = new FlowLayoutPanel();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(filter, 0, 0);
            tableLayoutPanel1.SetColumnSpan(filter, 2);
            tableLayoutPanel1.Controls.Add(grid, 0, 1);
            tableLayoutPanel1.SetColumnSpan(grid, 2);
            tableLayoutPanel1.Controls.Add(shortcutKeyLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(shortcutKey, 1, 2);
            tableLayoutPanel1.Controls.Add(buttons, 0, 3);
            tableLayoutPanel1.SetColumnSpan(buttons, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.TabIndex = 0;

            filter.Size = new Size(380, 20);
            filter.Name = "filter";
            filter.TabIndex = 0;

            grid.Size = new Size(380, 160);
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            grid.MultiSelect = false;
            grid.ReadOnly = true;
            grid.RowHeadersVisible = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.Name = "grid";
            grid.TabIndex = 1;

            shortcutKeyLabel.Anchor = AnchorStyles.Left;
            shortcutKeyLabel.AutoSize = true;
            shortcutKeyLabel.Name = "shortcutKeyLabel";
            shortcutKeyLabel.TabIndex = 2;

            shortcutKey.Size = new Size(260, 20);
            shortcutKey.Name = "shortcutKey";
            shortcutKey.TabIndex = 3;

            buttons.AutoSize = true;
            buttons.Name = "buttons";
            buttons.TabIndex = 4;

            Controls.Add(tableLayoutPanel1);
            Name = "ShortcutsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
