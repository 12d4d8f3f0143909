/*
 * Manages an ordered list of nick colour items, with Add, Edit, Delete, Up and Down buttons and
 * three check boxes. items holds the data and the list box only displays it. Each change to items
 * is followed by UpdateItems, which rebuilds every row from the items' nicks, so row i always
 * stands for items[i] after a rebuild. Add and Edit only open an AddEditNickColor dialog, passing
 * this page and an index, and then return. Delete and the move buttons change items directly and
 * rebuild at once.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using System.Collections.Generic;
using ZensaLix.Utils;
using ZensaLix.IRC.Client;

namespace ZensaLix.GUI.OptionPanels.NickcolorsTabs
{
    /// <summary>
    /// Page of the nick colour rules, edited one at a time in AddEditNickColor.
    /// </summary>
    internal class NickColorsTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox useNickColors;
        private CustomCheckBox entireLine;
        private CustomCheckBox showNickColors;
        private CustomListBox listBox;
        private FlowLayoutPanel buttons;
        /// <summary>
        /// The data behind the list box; rows are matched to items by position only.
        /// </summary>
        private List<NickItem> items = new List<NickItem>();
        /// <summary>
        /// Set by AddColor and EditColor to the dialog they open.
        /// </summary>
        private AddEditNickColor editDialog;
        private CustomButton addButton;
        private CustomButton editButton;
        private CustomButton deleteButton;
        private CustomButton upButton;
        private CustomButton downButton;

        internal NickColorsTab()
        {
            AutoScroll = true;
            InitializeComponent();

            useNickColors.Text = Language.Enablenickcolors;
            entireLine.Text = Language.ColorEntireLine;
            showNickColors.Text = Language.ColorNicksInMessages;

            // The buttons are created here rather than in InitializeComponent. This must run after
            // it, because the buttons panel does not exist before then.
            addButton = new CustomButton { AutoSize = true, Text = Language.Add };
            editButton = new CustomButton { AutoSize = true, Text = Language.Edit };
            deleteButton = new CustomButton { AutoSize = true, Text = Language.Delete };
            upButton = new CustomButton { AutoSize = true, Text = Language.Up };
            downButton = new CustomButton { AutoSize = true, Text = Language.Down };
            // The order in AddRange sets the left-to-right order of the buttons in the flow panel.
            buttons.Controls.AddRange(new Control[] { addButton, editButton, deleteButton, upButton, downButton });
            addButton.Click += (a, b) => AddColor();
            editButton.Click += (a, b) => EditColor();
            deleteButton.Click += DeleteClick;
            upButton.Click += (a, b) => MoveItem(-1);
            downButton.Click += (a, b) => MoveItem(1);
            // A double click behaves like the Edit button, and EditColor ignores it when no row is
            // selected.
            listBox.ListBox.DoubleClick += (a, b) => EditColor();
        }

        internal CustomCheckBox UseNickColors => useNickColors;
        internal CustomCheckBox EntireLine => entireLine;
        internal CustomCheckBox ShowNickColors => showNickColors;
        internal CustomListBox ListBox => listBox;

        /// <summary>
        /// The page's working copy of the items; the add/edit dialog writes into it and then calls
        /// UpdateItems.
        /// </summary>
        internal List<NickItem> NickColorItems
        {
            get { return items; }
            // Replacing the list does not refresh the rows; call UpdateItems afterwards to show
            // the new items.
            set { items = value; }
        }

        /// <summary>
        /// The add/edit dialog opened last, or null before the first one.
        /// </summary>
        internal AddEditNickColor EditNickColor => editDialog;

        /// <summary>
        /// Rebuilds the list from the items and selects the item at index; -1 or an index past the
        /// end selects nothing.
        /// </summary>
        internal void UpdateItems(int index)
        {
            // Clearing the list also drops the selection, so the selection is set again after the
            // rebuild. An item whose Nicks are "a" and "b" shows as "a, b".
            listBox.Items.Clear();
            for (int i = 0; i < items.Count; i++)
            {
                listBox.Items.Add(string.Join(", ", items[i].Nicks.ToArray()));
            }
            // With 3 rows, an index of 5 or -1 leaves nothing selected.
            if (index > -1 && index < listBox.Items.Count)
            {
                listBox.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Opens the dialog for a new item; it is appended when the dialog is saved.
        /// </summary>
        internal void AddColor()
        {
            // An index of -1 marks a new item, not an edit.
            editDialog = new AddEditNickColor(this, -1);
            editDialog.Show();
        }

        /// <summary>
        /// Opens the dialog for the selected item; nothing happens when no item is selected.
        /// </summary>
        internal void EditColor()
        {
            // The check is made against items as well as the rows, since rows can lag behind a
            // list replaced through NickColorItems.
            if (listBox.SelectedIndex < 0 || listBox.SelectedIndex >= items.Count)
            {
                return;
            }
            // The selected row's index is passed, which is the same as its position in items.
            editDialog = new AddEditNickColor(this, listBox.SelectedIndex);
            editDialog.Show();
        }

        private void DeleteClick(object sender, EventArgs e)
        {
            int index = listBox.SelectedIndex;
            if (index < 0 || index >= items.Count)
            {
                return;
            }
            items.RemoveAt(index);
            // With 3 items, deleting index 2 leaves 2, and Min(2, 1) selects the new last item.
            // Deleting the only item gives Min(0, -1) = -1, which selects nothing.
            UpdateItems(Math.Min(index, items.Count - 1));
        }

        /// <summary>
        /// Moves the selected item one place up (-1) or down (1); the first item cannot go up and
        /// the last cannot go down.
        /// </summary>
        private void MoveItem(int step)
        {
            int index = listBox.SelectedIndex;
            // With 4 items, index 3 and step 1 give a target of 4, which is out of range and
            // ignored. Index 1 and step -1 give target 0.
            int target = index + step;
            if (index < 0 || index >= items.Count || target < 0 || target >= items.Count)
            {
                return;
            }
            var item = items[index];
            // Removing and then inserting at the target swaps neighbours in both directions.
            // [A,B,C] with index 0 and step 1 becomes [B,A,C]; with index 2 and step -1 it becomes
            // [A,C,B].
            items.RemoveAt(index);
            items.Insert(target, item);
            // The selection follows the moved item, so repeated clicks keep moving the same item.
            UpdateItems(target);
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
        /// The button row is added empty here; the constructor fills it with the five buttons.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            useNickColors = new CustomCheckBox();
            entireLine = new CustomCheckBox();
            showNickColors = new CustomCheckBox();
            listBox = new CustomListBox();
            buttons = new FlowLayoutPanel();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(useNickColors, 0, 0);
            tableLayoutPanel1.SetColumnSpan(useNickColors, 2);
            tableLayoutPanel1.Controls.Add(entireLine, 0, 1);
            tableLayoutPanel1.SetColumnSpan(entireLine, 2);
            tableLayoutPanel1.Controls.Add(showNickColors, 0, 2);
            tableLayoutPanel1.SetColumnSpan(showNickColors, 2);
            tableLayoutPanel1.Controls.Add(listBox, 0, 3);
            tableLayoutPanel1.SetColumnSpan(listBox, 2);
            tableLayoutPanel1.Controls.Add(buttons, 0, 4);
            tableLayoutPanel1.SetColumnSpan(buttons, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 5;
            tableLayoutPanel1.TabIndex = 0;

            useNickColors.AutoSize = true;
            useNickColors.Name = "useNickColors";
            useNickColors.TabIndex = 0;
            useNickColors.UseVisualStyleBackColor = true;

            entireLine.AutoSize = true;
            entireLine.Name = "entireLine";
            entireLine.TabIndex = 1;
            entireLine.UseVisualStyleBackColor = true;

            showNickColors.AutoSize = true;
            showNickColors.Name = "showNickColors";
            showNickColors.TabIndex = 2;
            showNickColors.UseVisualStyleBackColor = true;

            listBox.Size = new Size(300, 140);
            listBox.Name = "listBox";
            listBox.TabIndex = 3;

            buttons.AutoSize = true;
            buttons.Name = "buttons";
            buttons.TabIndex = 4;

            Controls.Add(tableLayoutPanel1);
            Name = "NickColorsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
