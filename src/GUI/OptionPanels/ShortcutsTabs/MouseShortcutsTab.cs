/*
 * Shows mouse shortcuts in a read-only grid bound to an in-memory DataTable, with a text box that
 * filters the rows. An Edit button, a double-click and a right-click menu all lead to changing the
 * selected row. Changes go through the AddEditMouseShortcut dialog or the menu's Reset and Unset
 * items, which write the row's hidden enum value and its display text. The shared Shortcuts object
 * supplies the default mappings and the cell-font helpers, and its DataGridView2 is refreshed
 * after each dialog edit. Column sizing and change marking are redone every time the grid becomes
 * visible.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;
using MouseShortcutsEnum = ZensaLix.Options.Shortcuts.MouseShortcutsEnum;
using MouseKeyTypes = ZensaLix.Options.Shortcuts.MouseKeyTypes;
using OptionsShortcuts = ZensaLix.Options.Shortcuts;

namespace ZensaLix.GUI.OptionPanels.ShortcutsTabs
{
    internal class MouseShortcutsTab : Controls.NewTabControl.Tab
    {
        /// <summary>
        /// Shared owner object that supplies the DefaultMouseShortcuts lookup, the ChangeCellFont
        /// and ChangeMouseCellFont helpers, and DataGridView2, which is refreshed after dialog
        /// edits.
        /// </summary>
        private readonly Shortcuts _shortcuts;
        private bool _isInited;
        private IContainer components;
        private TextBoxFix textBoxFix1;
        private TableLayoutPanel tableLayoutPanel1;
        private DataGridView mouseBased;
        private CustomButton button1;
        /// <summary>
        /// Backing table for the grid, with columns fixed by the constructor in the order NameEnum,
        /// Name, ShortcutVal, Shortcut, Context. InitSizeMode reads positions 0 and 2 by index, so
        /// that order must not change.
        /// </summary>
        private readonly DataTable dataTable3 = new DataTable("DataTable3");

        internal MouseShortcutsTab(Shortcuts shortcuts)
        {
            _shortcuts = shortcuts;
            AutoScroll = true;
            // InitializeComponent creates the text box, grid and button, so it must run before any
            // of the following lines touch them.
            InitializeComponent();

            textBoxFix1.FilterText = true;
            button1.Text = Language.Edit;

            textBoxFix1.TextChanged += TextBoxFix1OnTextChanged;
            button1.Click += button1_Click_1;

            mouseBased.CellMouseDown += DataGridView1OnCellMouseDown;
            mouseBased.CellMouseDoubleClick += DataGridView3OnCellMouseDoubleClick;
            mouseBased.RowPrePaint += MouseBasedOnRowPrePaint;
            // The menu starts with one placeholder item, and MouseMenuStripOnOpening clears and
            // rebuilds the real items on every open.
            mouseBased.ContextMenuStrip = new CustomContextMenu();
            mouseBased.ContextMenuStrip.Items.Add(string.Empty);
            mouseBased.ContextMenuStrip.Opening += MouseMenuStripOnOpening;

            // The Name, Shortcut and Context columns are named by Language strings. The filter
            // expression in TextBoxFix1OnTextChanged and the row writes in the menu use the same
            // strings, so all of them must stay in step.
            DataTable3.Columns.Add(new DataColumn("NameEnum", typeof(MouseShortcutsEnum)));
            DataTable3.Columns.Add(new DataColumn(Language.Name, typeof(string)));
            DataTable3.Columns.Add(new DataColumn("ShortcutVal", typeof(MouseKeyTypes)));
            DataTable3.Columns.Add(new DataColumn(Language.Shortcut, typeof(string)));
            DataTable3.Columns.Add(new DataColumn(Language.Context, typeof(string)));
            // Columns 0 and 2 hold the typed enum values that code reads and writes, and their
            // mapping is set to Hidden so they are not meant for display.
            DataTable3.Columns[0].ColumnMapping = MappingType.Hidden;
            DataTable3.Columns[2].ColumnMapping = MappingType.Hidden;

            // Binding happens only after all five columns are defined, so the grid sees the
            // complete schema.
            mouseBased.DataSource = DataTable3;

            // InitSizeMode runs again each time the grid is shown, not only once, so sizing and
            // change markers follow the rows current at that moment.
            mouseBased.VisibleChanged += (a, b) =>
                                             {
                                                 if (mouseBased.Visible)
                                                 {
                                                     InitSizeMode();
                                                 }
                                             };
        }

        /// <summary>
        /// Reapplies the ThemeColors values to each row just before it paints, so rows follow the
        /// current theme. Each style color is written only when it differs from the theme value.
        /// </summary>
        private void MouseBasedOnRowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
        {
            DataGridViewRow row = mouseBased.Rows[e.RowIndex];
            if (row.DefaultCellStyle.BackColor != ThemeColors.Window)
            {
                row.DefaultCellStyle.BackColor = ThemeColors.Window;
            }
            if (row.DefaultCellStyle.ForeColor != ThemeColors.WindowText)
            {
                row.DefaultCellStyle.ForeColor = ThemeColors.WindowText;
            }
            if (row.DefaultCellStyle.SelectionBackColor != ThemeColors.Highlight)
            {
                row.DefaultCellStyle.SelectionBackColor = ThemeColors.Highlight;
            }
            if (row.DefaultCellStyle.SelectionForeColor != ThemeColors.HighlightText)
            {
                row.DefaultCellStyle.SelectionForeColor = ThemeColors.HighlightText;
            }
        }

        internal DataGridView MouseBased
        {
            get { return mouseBased; }
        }

        internal DataTable DataTable3
        {
            get { return dataTable3; }
        }

        /// <summary>
        /// Requires at least three grid columns. For each row it looks up the default for the row's
        /// NameEnum and compares it with the stored ShortcutVal. A row whose value differs gets
        /// ChangeCellFont(..., true) on cell 1. Rows equal to their default are skipped, so a mark
        /// set earlier is not cleared here.
        /// </summary>
        internal void InitSizeMode()
        {
            mouseBased.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            mouseBased.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            mouseBased.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;

            foreach (DataGridViewRow row in mouseBased.Rows)
            {
                DataRow dr = ((DataRowView) row.DataBoundItem).Row;
                var name = (MouseShortcutsEnum) dr.ItemArray[0];

                if ((MouseKeyTypes) dr.ItemArray[2] != _shortcuts.DefaultMouseShortcuts[name])
                {
                    _shortcuts.ChangeCellFont(mouseBased, row.Cells[1], true);
                }
            }
        }

        /// <summary>
        /// A right press selects the row under the pointer, so the context menu and its actions
        /// apply to that row. An index of -1 means a header cell and is ignored.
        /// </summary>
        private static void DataGridView1OnCellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
            {
                return;
            }

            var sendergrid = sender as DataGridView;

            if (sendergrid == null)
            {
                return;
            }

            if (e.RowIndex != -1 && e.ColumnIndex != -1)
            {
                sendergrid.Rows[e.RowIndex].Selected = true;
            }
        }

        private void TextBoxFix1OnTextChanged(object sender, EventArgs e)
        {
            // The text goes inside a single-quoted LIKE pattern. A quote would end the literal and
            // % is a wildcard, so both are stripped. For example, typing ctrl' gives Name LIKE
            // '%ctrl%' OR Shortcut LIKE '%ctrl%' OR Context LIKE '%ctrl%'.
            // * and [ are wrapped in brackets so they match literally.
            string txt = textBoxFix1.Text.Replace("'", string.Empty).Replace("%", string.Empty)
                                    .Replace("[", "[[]").Replace("*", "[*]");

            // Input that is empty after stripping, for example a lone ' or %, clears the filter so
            // every row shows again.
            if (string.IsNullOrEmpty(txt))
            {
                dataTable3.DefaultView.RowFilter = string.Empty;
                return;
            }

            dataTable3.DefaultView.RowFilter = Language.Name + " LIKE '%" + txt + "%'" + " OR " + Language.Shortcut +
                                               " LIKE '%" + txt + "%'" + " OR " + Language.Context + " LIKE '%" + txt +
                                               "%'";
        }
        
        /// <summary>
        /// The items are rebuilt on every open so their labels and actions fit the selected row.
        /// With no selection the open is cancelled and no menu appears.
        /// </summary>
        private void MouseMenuStripOnOpening(object sender, CancelEventArgs cancelEventArgs)
        {
            mouseBased.ContextMenuStrip.Items.Clear();

            if (mouseBased.SelectedRows.Count == 0)
            {
                cancelEventArgs.Cancel = true;
                return;
            }

            var btn1 = new CustomMenuItem();
            btn1.Text = Language.Edit;
            btn1.Enabled = mouseBased.SelectedRows.Count > 0;
            btn1.Click +=
                (a, b) => EditMouseShortCut(mouseBased.SelectedRows[0]);
            mouseBased.ContextMenuStrip.Items.Add(btn1);

            // These defaults apply if the lookup or the text conversion throws, including when the
            // row is null. Reset then writes None with empty text, and its label shows no
            // bracketed part.
            MouseKeyTypes key = MouseKeyTypes.None;
            string keytext = string.Empty;
            var row = mouseBased.SelectedRows[0].DataBoundItem as DataRowView;
            try
            {
                key = _shortcuts.DefaultMouseShortcuts[(MouseShortcutsEnum) row["NameEnum"]];
                keytext = OptionsShortcuts.MouseKeysToText(key);
            }
            catch
            {
            }

            var btn2 = new CustomMenuItem();
            // The label shows the default beside the item, as "Reset (text)". key and keytext are
            // captured when the menu opens, not when the item is clicked.
            btn2.Text = Language.Reset + (!string.IsNullOrEmpty(keytext) ? " (" + keytext + ")" : string.Empty);
            btn2.Enabled = mouseBased.SelectedRows.Count > 0;
            btn2.Click += (a, b) =>
                              {
                                  // Reset writes both the hidden value and its display text, then
                                  // clears the cell mark with false, since the row now equals its
                                  // default.
                                  row["ShortcutVal"] = key;
                                  row[Language.Shortcut] = keytext;
                                  _shortcuts.ChangeCellFont(mouseBased, mouseBased.SelectedRows[0].Cells[1], false);
                              };
            mouseBased.ContextMenuStrip.Items.Add(btn2);

            var btn3 = new CustomMenuItem();
            btn3.Text = Language.Unset;
            btn3.Enabled = mouseBased.SelectedRows.Count > 0;
            btn3.Click += (a, b) =>
                              {
                                  // Unset writes None with Language.None as its text and leaves it
                                  // to ChangeMouseCellFont to decide the row's mark.
                                  row["ShortcutVal"] = MouseKeyTypes.None;
                                  row[Language.Shortcut] = Language.None;
                                  _shortcuts.ChangeMouseCellFont(mouseBased, mouseBased.SelectedRows[0]);
                              };
            mouseBased.ContextMenuStrip.Items.Add(btn3);
        }

        private void button1_Click_1(object sender, EventArgs e)
        {
            if (mouseBased.SelectedRows.Count > 0)
            {
                EditMouseShortCut(mouseBased.SelectedRows[0]);
            }
        }

        /// <summary>
        /// Maps each action to an English description. The Treebar, Switchbar and Global forms of
        /// one action share the same text, and any value not listed gives an empty string.
        /// </summary>
        internal static string GetLang(MouseShortcutsEnum pos)
        {
            switch (pos)
            {
                case MouseShortcutsEnum.TreebarNext:
                case MouseShortcutsEnum.SwitchbarNext:
                case MouseShortcutsEnum.GlobalNext:
                    return "Activate next window, excluding minimized windows";

                case MouseShortcutsEnum.TreebarNextMin:
                case MouseShortcutsEnum.SwitchbarNextMin:
                case MouseShortcutsEnum.GlobalNextMin:
                    return "Activate next window, including minimized windows";

                case MouseShortcutsEnum.TreebarNextCycle:
                case MouseShortcutsEnum.SwitchbarNextCycle:
                case MouseShortcutsEnum.GlobalNextCycle:
                    return "Activate next window in cycle order, excluding minimized windows";

                case MouseShortcutsEnum.TreebarNextCycleMin:
                case MouseShortcutsEnum.SwitchbarNextCycleMin:
                case MouseShortcutsEnum.GlobalNextCycleMin:
                    return "Activate next window in cycle order, including minimized windows";

                case MouseShortcutsEnum.TreebarPrev:
                case MouseShortcutsEnum.SwitchbarPrev:
                case MouseShortcutsEnum.GlobalPrev:
                    return "Activate previous window, excluding minimized windows";

                case MouseShortcutsEnum.TreebarPrevMin:
                case MouseShortcutsEnum.SwitchbarPrevMin:
                case MouseShortcutsEnum.GlobalPrevMin:
                    return "Activate previous window, including minimized windows";

                case MouseShortcutsEnum.TreebarPrevCycle:
                case MouseShortcutsEnum.SwitchbarPrevCycle:
                case MouseShortcutsEnum.GlobalPrevCycle:
                    return "Activate previous window in cycle order, excluding minimized windows";

                case MouseShortcutsEnum.TreebarPrevCycleMin:
                case MouseShortcutsEnum.SwitchbarPrevCycleMin:
                case MouseShortcutsEnum.GlobalPrevCycleMin:
                    return "Activate previous window in cycle order, including minimized windows";
                default:
                    return string.Empty;
            }
        }

        private void DataGridView3OnCellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            // The guard skips header double-clicks (RowIndex -1) and any index outside the current
            // rows.
            if (e.RowIndex <= -1 || e.RowIndex >= mouseBased.RowCount || mouseBased.RowCount <= 0)
            {
                return;
            }
            EditMouseShortCut(mouseBased.Rows[e.RowIndex]);
        }

        /// <summary>
        /// Opens a modal dialog that takes the row's DataRowView, which is null if the row has no
        /// bound item. The dialog result is not checked, so the font recalculation and the
        /// DataGridView2 update run whether or not the user changed anything.
        /// </summary>
        private void EditMouseShortCut(DataGridViewRow row)
        {
            if (row == null)
            {
                return;
            }

            // The using block disposes the dialog once ShowDialog returns and the follow-up
            // refresh is done.
            using (var addEditShortcuts = new AddEditMouseShortcut(row.DataBoundItem as DataRowView))
            {
                addEditShortcuts.ShowDialog(FindForm());

                _shortcuts.ChangeMouseCellFont(mouseBased, row);
                _shortcuts.DataGridView2.Update();
                _shortcuts.DataGridView2.Refresh();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The designer container is disposed only on an explicit Dispose, not during
            // finalization.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a four-row table layout. The filter box sits in row 0, the grid spans rows 1 and
        /// 2 with row 1 taking 100 percent of the free height, and the Edit button sits in row 3.
        /// The BeginInit/EndInit and Suspend/Resume calls bracket the setup so layout is applied
        /// once at the end.
        /// </summary>
        private void InitializeComponent()
        {
            textBoxFix1 = new TextBoxFix();
            mouseBased = new DataGridView();
            button1 = new CustomButton();
            tableLayoutPanel1 = new TableLayoutPanel();
            ((ISupportInitialize) mouseBased).BeginInit();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            textBoxFix1.Dock = DockStyle.Fill;
            textBoxFix1.Location = new Point(3, 3);
            textBoxFix1.Name = "textBoxFix1";
            textBoxFix1.Size = new Size(311, 20);
            textBoxFix1.TabIndex = 0;

            mouseBased.AllowUserToAddRows = false;
            mouseBased.AllowUserToDeleteRows = false;
            mouseBased.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            mouseBased.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            mouseBased.BorderStyle = BorderStyle.None;
            mouseBased.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            mouseBased.Dock = DockStyle.Fill;
            mouseBased.Location = new Point(3, 29);
            mouseBased.MultiSelect = false;
            mouseBased.Name = "mouseBased";
            mouseBased.ReadOnly = true;
            mouseBased.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            mouseBased.RowHeadersVisible = false;
            mouseBased.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            tableLayoutPanel1.SetRowSpan(mouseBased, 2);
            mouseBased.RowTemplate.Resizable = DataGridViewTriState.False;
            mouseBased.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            mouseBased.ShowCellErrors = false;
            mouseBased.ShowEditingIcon = false;
            mouseBased.ShowRowErrors = false;
            mouseBased.Size = new Size(311, 100);
            mouseBased.TabIndex = 1;

            button1.AutoSize = true;
            button1.Location = new Point(3, 135);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 2;
            button1.UseVisualStyleBackColor = true;

            tableLayoutPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            tableLayoutPanel1.Controls.Add(textBoxFix1, 0, 0);
            tableLayoutPanel1.Controls.Add(mouseBased, 0, 1);
            tableLayoutPanel1.Controls.Add(button1, 0, 3);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.Size = new Size(317, 161);
            tableLayoutPanel1.TabIndex = 1;

            Controls.Add(tableLayoutPanel1);
            Name = "MouseShortcutsTab";
            Size = new Size(320, 165);
            ((ISupportInitialize) mouseBased).EndInit();
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
