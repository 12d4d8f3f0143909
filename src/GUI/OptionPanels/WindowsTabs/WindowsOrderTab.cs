/*
 * Builds the window order options page: two sort-mode drop-downs, a check box, and an editable
 * list of window types or names with Add, Delete, Up and Down buttons. InitializeComponent places
 * an empty flow panel in the table's last row, and the constructor then creates the four buttons
 * and puts them into it. The button handlers change only the list box's items and selection, and
 * other code reads the result through WindowOrder. comboBox1 feeds the list: its text, typed or
 * picked from five fixed entries, is what Add inserts.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.WindowsTabs
{
    /// <summary>
    /// Page of the order windows are listed in. Sortwin and SortServerWindows index 0 sorts
    /// alphabetically and 1 as the windows appear.
    /// </summary>
    internal class WindowsOrderTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox sortwin;
        private Label sortwinLabel;
        private CustomComboBox sortServerWindows;
        private Label sortServerWindowsLabel;
        private CustomCheckBox sortConnected;
        private CustomListBox windowOrder;
        private CustomComboBox comboBox1;
        private Label comboBox1Label;
        private FlowLayoutPanel buttons;
        private CustomButton addButton;
        private CustomButton deleteButton;
        private CustomButton upButton;
        private CustomButton downButton;

        internal WindowsOrderTab()
        {
            AutoScroll = true;
            InitializeComponent();

            sortwinLabel.Text = string.Format("{0}:", Language.SortChannelPrivate);
            sortwin.Items.Add(Language.Alphabetically);
            sortwin.Items.Add(Language.AsTheyAppear);
            sortServerWindowsLabel.Text = string.Format("{0}:", Language.SortServerWindows);
            sortServerWindows.Items.Add(Language.Alphabetically);
            sortServerWindows.Items.Add(Language.AsTheyAppear);
            sortConnected.Text = Language.SortServerWindowsByConnection;
            comboBox1Label.Text = string.Format("{0}:", Language.WindowTypeOrName);
            // These five entries are fixed English text, not Language strings; because the combo
            // is DropDown style, a user can also type any other name.
            comboBox1.Items.Add("Notify Windows");
            comboBox1.Items.Add("Channel Windows");
            comboBox1.Items.Add("Private Windows");
            comboBox1.Items.Add("Chat Windows");
            comboBox1.Items.Add("Custom Windows");

            // The buttons are built here, after InitializeComponent has created the buttons panel,
            // and are not exposed through any property.
            addButton = new CustomButton { AutoSize = true, Text = Language.Add };
            deleteButton = new CustomButton { AutoSize = true, Text = Language.Delete };
            upButton = new CustomButton { AutoSize = true, Text = Language.Up };
            downButton = new CustomButton { AutoSize = true, Text = Language.Down };
            buttons.Controls.AddRange(new Control[] { addButton, deleteButton, upButton, downButton });
            addButton.Click += AddClick;
            deleteButton.Click += DeleteClick;
            // Up and Down share MoveItem and differ only in the sign of the step.
            upButton.Click += (a, b) => MoveItem(-1);
            downButton.Click += (a, b) => MoveItem(1);
        }

        internal CustomComboBox Sortwin => sortwin;
        internal CustomComboBox SortServerWindows => sortServerWindows;
        internal CustomCheckBox SortConnected => sortConnected;
        internal CustomListBox WindowOrder => windowOrder;
        internal CustomComboBox ComboBox1 => comboBox1;

        /// <summary>
        /// Adds the window type or name typed in the combo once; blank text is skipped.
        /// </summary>
        private void AddClick(object sender, EventArgs e)
        {
            // Trimming stores "  abc " as "abc", and text made only of spaces becomes empty and is
            // rejected below.
            string text = comboBox1.Text.Trim();
            // Contains compares against the stored strings with case-sensitive string equality, so
            // adding "Channel Windows" twice keeps one entry, while "channel windows" counts as
            // new.
            if (text.Length == 0 || windowOrder.Items.Contains(text))
            {
                return;
            }
            windowOrder.Items.Add(text);
            // The box is cleared only after a successful add, so a rejected duplicate stays in it
            // for editing.
            comboBox1.Text = string.Empty;
        }

        private void DeleteClick(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and in that case Delete does nothing.
            if (windowOrder.SelectedIndex > -1)
            {
                windowOrder.Items.RemoveAt(windowOrder.SelectedIndex);
            }
        }

        /// <summary>
        /// Moves the selected entry one place up (-1) or down (1).
        /// </summary>
        private void MoveItem(int step)
        {
            int index = windowOrder.SelectedIndex;
            int target = index + step;
            // With three items and the last one selected, Down gives target 3, which equals Count,
            // so nothing moves; with nothing selected, index is -1 and the method returns before
            // Items is read.
            if (index < 0 || target < 0 || target >= windowOrder.Items.Count)
            {
                return;
            }
            // Removing and then inserting at the target works in both directions because the
            // target is adjacent: for [A,B,C] with C selected, Up removes C to give [A,B] and
            // inserts it at 1, giving [A,C,B].
            object item = windowOrder.Items[index];
            windowOrder.Items.RemoveAt(index);
            windowOrder.Items.Insert(target, item);
            // The moved item is selected again, so repeated clicks keep moving the same entry.
            windowOrder.SelectedIndex = target;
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
        /// Labels sit in column 0, anchored left, with their controls in column 1; the check box,
        /// the list and the button panel span both columns.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            sortwin = new CustomComboBox();
            sortwinLabel = new Label();
            sortServerWindows = new CustomComboBox();
            sortServerWindowsLabel = new Label();
            sortConnected = new CustomCheckBox();
            windowOrder = new CustomListBox();
            comboBox1 = new CustomComboBox();
            comboBox1Label = new Label();
            buttons = new FlowLayoutPanel();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(sortwinLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(sortwin, 1, 0);
            tableLayoutPanel1.Controls.Add(sortServerWindowsLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(sortServerWindows, 1, 1);
            tableLayoutPanel1.Controls.Add(sortConnected, 0, 2);
            tableLayoutPanel1.SetColumnSpan(sortConnected, 2);
            tableLayoutPanel1.Controls.Add(windowOrder, 0, 3);
            tableLayoutPanel1.SetColumnSpan(windowOrder, 2);
            tableLayoutPanel1.Controls.Add(comboBox1Label, 0, 4);
            tableLayoutPanel1.Controls.Add(comboBox1, 1, 4);
            tableLayoutPanel1.Controls.Add(buttons, 0, 5);
            tableLayoutPanel1.SetColumnSpan(buttons, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 6;
            tableLayoutPanel1.TabIndex = 0;

            sortwinLabel.Anchor = AnchorStyles.Left;
            sortwinLabel.AutoSize = true;
            sortwinLabel.Name = "sortwinLabel";
            sortwinLabel.TabIndex = 0;

            sortwin.DropDownStyle = ComboBoxStyle.DropDownList;
            sortwin.FormattingEnabled = true;
            sortwin.Size = new Size(220, 21);
            sortwin.Name = "sortwin";
            sortwin.TabIndex = 1;

            sortServerWindowsLabel.Anchor = AnchorStyles.Left;
            sortServerWindowsLabel.AutoSize = true;
            sortServerWindowsLabel.Name = "sortServerWindowsLabel";
            sortServerWindowsLabel.TabIndex = 2;

            sortServerWindows.DropDownStyle = ComboBoxStyle.DropDownList;
            sortServerWindows.FormattingEnabled = true;
            sortServerWindows.Size = new Size(220, 21);
            sortServerWindows.Name = "sortServerWindows";
            sortServerWindows.TabIndex = 3;

            sortConnected.AutoSize = true;
            sortConnected.Name = "sortConnected";
            sortConnected.TabIndex = 4;
            sortConnected.UseVisualStyleBackColor = true;

            windowOrder.Size = new Size(260, 120);
            windowOrder.Name = "windowOrder";
            windowOrder.TabIndex = 5;

            comboBox1Label.Anchor = AnchorStyles.Left;
            comboBox1Label.AutoSize = true;
            comboBox1Label.Name = "comboBox1Label";
            comboBox1Label.TabIndex = 6;

            comboBox1.DropDownStyle = ComboBoxStyle.DropDown;
            comboBox1.FormattingEnabled = true;
            comboBox1.Size = new Size(220, 21);
            comboBox1.Name = "comboBox1";
            comboBox1.TabIndex = 7;

            buttons.AutoSize = true;
            buttons.Name = "buttons";
            buttons.TabIndex = 8;

            Controls.Add(tableLayoutPanel1);
            Name = "WindowsOrderTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
