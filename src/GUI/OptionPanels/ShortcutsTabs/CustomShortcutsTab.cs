/*
 * Edits custom shortcuts, each a command bound to a key combination in a context, through a
 * read-only grid over dataTable2 and three input boxes below it. Selecting a grid row copies its
 * values into the boxes, and pressing keys in the shortcut box records the combination in
 * shortcutKeys instead of typing it. Add builds a new row from the boxes, Edit overwrites the
 * selected row and Remove deletes it. All three work on the table, and the grid follows through
 * the binding. The owning page fills and reads the table through DataTable2, using the column
 * order set in the constructor.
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
    /// Page of the custom shortcuts in a grid bound to DataTable2: a command run on a key
    /// combination in a context. The boxes below make a new row or change the selected one.
    /// </summary>
    internal class CustomShortcutsTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private DataGridView dataGridView2;
        private TextBoxFix command;
        private Label commandLabel;
        private TextBoxFix shortcutKey;
        private Label shortcutKeyLabel;
        private CustomComboBox context;
        private Label contextLabel;
        private FlowLayoutPanel buttons;
        private readonly DataTable dataTable2 = new DataTable("DataTable2");
        private CustomButton addButton;
        private CustomButton editButton;
        private CustomButton removeButton;
        /// <summary>
        /// Holds the last combination captured or loaded from the selected row, and SetRow stores
        /// it. Its default is Keys.None, so Add before any key press saves no shortcut.
        /// </summary>
        private Keys shortcutKeys;

        /// <summary>
        /// The owning page passes itself in, as it does for the tabs that need it; this tab keeps
        /// nothing of it.
        /// </summary>
        internal CustomShortcutsTab(Shortcuts shortcuts)
        {
            AutoScroll = true;
            InitializeComponent();

            commandLabel.Text = string.Format("{0}:", Language.Command);
            shortcutKeyLabel.Text = string.Format("{0}:", Language.Shortcut);
            contextLabel.Text = string.Format("{0}:", Language.Context);
            foreach (string name in Enum.GetNames(typeof(OptionsShortcuts.ShortcutContext)))
            {
                context.Items.Add(name);
            }
            // The first context is selected up front, so a row made before any selection still
            // gets a context.
            context.SelectedIndex = 0;

            addButton = new CustomButton { AutoSize = true, Text = Language.Add };
            editButton = new CustomButton { AutoSize = true, Text = Language.Edit };
            removeButton = new CustomButton { AutoSize = true, Text = Language.Remove };
            buttons.Controls.AddRange(new Control[] { addButton, editButton, removeButton });
            // A command that is empty or only whitespace adds nothing.
            addButton.Click += (a, b) => { if (command.Text.Trim().Length > 0) SetRow(dataTable2.NewRow(), true); };
            // Edit writes into the bound row in place, so the grid shows the change without being
            // rebound.
            editButton.Click += (a, b) => { if (SelectedRow() != null && command.Text.Trim().Length > 0) SetRow(SelectedRow().Row, false); };
            // Rows are removed from the table, because the grid itself is read-only and disallows
            // user deletes.
            removeButton.Click += (a, b) => { if (SelectedRow() != null) dataTable2.Rows.Remove(SelectedRow().Row); };
            shortcutKey.KeyDown += ShortcutKeyOnKeyDown;
            dataGridView2.SelectionChanged += DataGridView2OnSelectionChanged;

            // Column order is what the page adds rows in: command, keys, key text, context value and
            // context name. The keys and the context value are hidden.
            dataTable2.Columns.Add(new DataColumn(Language.Command, typeof(string)));
            dataTable2.Columns.Add(new DataColumn("ShortcutVal", typeof(Keys)));
            dataTable2.Columns.Add(new DataColumn(Language.Shortcut, typeof(string)));
            dataTable2.Columns.Add(new DataColumn("ContextVal", typeof(int)));
            dataTable2.Columns.Add(new DataColumn(Language.Context, typeof(string)));
            // The hidden columns keep the raw values for saving, while the visible Shortcut and
            // Context columns hold their display text. Columns are found by these same localized
            // names elsewhere.
            dataTable2.Columns[1].ColumnMapping = MappingType.Hidden;
            dataTable2.Columns[3].ColumnMapping = MappingType.Hidden;
            dataGridView2.DataSource = dataTable2;
        }

        internal DataGridView DataGridView2 => dataGridView2;
        internal DataTable DataTable2 => dataTable2;

        private DataRowView SelectedRow()
        {
            // Returns null when nothing is selected or the row is not bound to a DataRowView.
            // MultiSelect is off, so at most one row is selected.
            return dataGridView2.SelectedRows.Count > 0 ? dataGridView2.SelectedRows[0].DataBoundItem as DataRowView : null;
        }

        /// <summary>
        /// Fills the row from the boxes, and adds it to the table when it is new.
        /// </summary>
        private void SetRow(DataRow row, bool isNew)
        {
            row[Language.Command] = command.Text.Trim();
            row["ShortcutVal"] = shortcutKeys;
            row[Language.Shortcut] = OptionsShortcuts.GetKeyText(shortcutKeys);
            // SelectedIndex is -1 when nothing is chosen, and Math.Max maps that to 0. The index
            // is stored as the context value and cast to ShortcutContext for the shown name.
            row["ContextVal"] = Math.Max(context.SelectedIndex, 0);
            row[Language.Context] = ((OptionsShortcuts.ShortcutContext)Math.Max(context.SelectedIndex, 0)).ToString();
            if (isNew)
            {
                // Only new rows are added. An edited row already belongs to the table, and adding
                // it again would throw.
                dataTable2.Rows.Add(row);
            }
        }

        /// <summary>
        /// Shows the selected row in the boxes.
        /// </summary>
        private void DataGridView2OnSelectionChanged(object sender, EventArgs e)
        {
            DataRowView row = SelectedRow();
            if (row == null)
            {
                return;
            }
            command.Text = row[Language.Command].ToString();
            // Loading the stored keys means Edit without a new key press keeps the row's shortcut.
            shortcutKeys = (Keys)row["ShortcutVal"];
            shortcutKey.Text = row[Language.Shortcut].ToString();
            int contextValue = (int)row["ContextVal"];
            // A stored value outside the list falls back to the first context instead of throwing;
            // for example, 7 with three items selects index 0.
            context.SelectedIndex = contextValue >= 0 && contextValue < context.Items.Count ? contextValue : 0;
        }
        /// <summary>
        /// The pressed key combination becomes the shortcut shown in the box; the key is not typed.
        /// </summary>
        private void ShortcutKeyOnKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            e.SuppressKeyPress = true;
            // KeyData includes the modifiers; for example, Ctrl+Shift+K arrives as Keys.K |
            // Keys.Control | Keys.Shift.
            shortcutKeys = e.KeyData;
            shortcutKey.Text = OptionsShortcuts.GetKeyText(e.KeyData);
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
            dataGridView2 = new DataGridView();
            command = new TextBoxFix();
            commandLabel = new Label();
            shortcutKey = new TextBoxFix();
            shortcutKeyLabel = new Label();
            context = new CustomComboBox();
            contextLabel = new Label();
            buttons = new FlowLayoutPanel();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(dataGridView2, 0, 0);
            tableLayoutPanel1.SetColumnSpan(dataGridView2, 2);
            tableLayoutPanel1.Controls.Add(commandLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(command, 1, 1);
            tableLayoutPanel1.Controls.Add(shortcutKeyLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(shortcutKey, 1, 2);
            tableLayoutPanel1.Controls.Add(contextLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(context, 1, 3);
            tableLayoutPanel1.Controls.Add(buttons, 0, 4);
            tableLayoutPanel1.SetColumnSpan(buttons, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 5;
            tableLayoutPanel1.TabIndex = 0;

            dataGridView2.Size = new Size(380, 160);
            dataGridView2.AllowUserToAddRows = false;
            dataGridView2.AllowUserToDeleteRows = false;
            dataGridView2.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dataGridView2.MultiSelect = false;
            dataGridView2.ReadOnly = true;
            dataGridView2.RowHeadersVisible = false;
            dataGridView2.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView2.Name = "dataGridView2";
            dataGridView2.TabIndex = 0;

            commandLabel.Anchor = AnchorStyles.Left;
            commandLabel.AutoSize = true;
            commandLabel.Name = "commandLabel";
            commandLabel.TabIndex = 1;

            command.Size = new Size(260, 20);
            command.Name = "command";
            command.TabIndex = 2;

            shortcutKeyLabel.Anchor = AnchorStyles.Left;
            shortcutKeyLabel.AutoSize = true;
            shortcutKeyLabel.Name = "shortcutKeyLabel";
            shortcutKeyLabel.TabIndex = 3;

            shortcutKey.Size = new Size(260, 20);
            shortcutKey.Name = "shortcutKey";
            shortcutKey.TabIndex = 4;

            contextLabel.Anchor = AnchorStyles.Left;
            contextLabel.AutoSize = true;
            contextLabel.Name = "contextLabel";
            contextLabel.TabIndex = 5;

            context.DropDownStyle = ComboBoxStyle.DropDownList;
            context.FormattingEnabled = true;
            context.Size = new Size(220, 21);
            context.Name = "context";
            context.TabIndex = 6;

            buttons.AutoSize = true;
            buttons.Name = "buttons";
            buttons.TabIndex = 7;

            Controls.Add(tableLayoutPanel1);
            Name = "CustomShortcutsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
