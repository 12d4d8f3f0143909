/*
 * Manages an ordered list of notify entries, where the items list is the data and the list box is
 * a display that UpdateItems rebuilds from it, so after each rebuild list index i shows items[i].
 * Add and Edit open an AddEditNotify for index -1 or the selected index. Delete, Up and Down
 * change items in place and rebuild the display with the affected entry selected. The buttons are
 * made in code after InitializeComponent, because the flow panel they go into must exist first.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using System.Collections.Generic;
using ZensaLix.Utils;

namespace ZensaLix.GUI.OptionPanels.NotifyTabs
{
    /// <summary>
    /// Page of the notify list, edited one entry at a time in AddEditNotify.
    /// </summary>
    internal class NotifyTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox useNotify;
        private CustomCheckBox showAddress;
        private CustomCheckBox showTime;
        private CustomListBox listBox;
        private FlowLayoutPanel buttons;
        /// <summary>
        /// Created with the field, so the list is not null even before any item is loaded.
        /// </summary>
        private List<ZensaLix.Utils.Notify.NotifyItem> items = new List<ZensaLix.Utils.Notify.NotifyItem>();
        /// <summary>
        /// Holds only the most recently opened dialog; each Add or Edit replaces it with a new one.
        /// </summary>
        private AddEditNotify editDialog;
        private CustomButton addButton;
        private CustomButton editButton;
        private CustomButton deleteButton;
        private CustomButton upButton;
        private CustomButton downButton;

        internal NotifyTab()
        {
            AutoScroll = true;
            InitializeComponent();

            useNotify.Text = Language.EnableNotify;
            showAddress.Text = Language.ShowAddress;
            showTime.Text = Language.ShowTime;

            addButton = new CustomButton { AutoSize = true, Text = Language.Add };
            editButton = new CustomButton { AutoSize = true, Text = Language.Edit };
            deleteButton = new CustomButton { AutoSize = true, Text = Language.Delete };
            upButton = new CustomButton { AutoSize = true, Text = Language.Up };
            downButton = new CustomButton { AutoSize = true, Text = Language.Down };
            buttons.Controls.AddRange(new Control[] { addButton, editButton, deleteButton, upButton, downButton });
            addButton.Click += (a, b) => AddItem();
            editButton.Click += (a, b) => EditItem();
            deleteButton.Click += DeleteClick;
            // The step is the change in index: -1 moves an item toward the top of the list and 1
            // toward the bottom.
            upButton.Click += (a, b) => MoveItem(-1);
            downButton.Click += (a, b) => MoveItem(1);
            // Double-clicking an entry does the same as the Edit button.
            listBox.ListBox.DoubleClick += (a, b) => EditItem();
        }

        internal CustomCheckBox UseNotify => useNotify;
        internal CustomCheckBox ShowAddress => showAddress;
        internal CustomCheckBox ShowTime => showTime;

        /// <summary>
        /// The page's working copy of the items; the add/edit dialog writes into it and then calls
        /// UpdateItems.
        /// </summary>
        internal List<ZensaLix.Utils.Notify.NotifyItem> NotifyItems => items;

        /// <summary>
        /// Rebuilds the list from the items and selects the item at index; -1 or an index past the
        /// end selects nothing.
        /// </summary>
        internal void UpdateItems(int index)
        {
            listBox.Items.Clear();
            for (int i = 0; i < items.Count; i++)
            {
                // An entry reads as the nickname alone when Network is null or empty, and
                // otherwise as the nickname followed by the network in parentheses; for example,
                // nick and net give nick (net).
                listBox.Items.Add((string.IsNullOrEmpty(items[i].Network) ? items[i].Nickname : items[i].Nickname + " (" + items[i].Network + ")"));
            }
            if (index > -1 && index < listBox.Items.Count)
            {
                listBox.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Opens the dialog for a new item; it is appended when the dialog is saved.
        /// </summary>
        internal void AddItem()
        {
            editDialog = new AddEditNotify(this, -1);
            editDialog.Show();
        }

        /// <summary>
        /// Opens the dialog for the selected item; nothing happens when no item is selected.
        /// </summary>
        internal void EditItem()
        {
            // Checking items.Count as well means a selection is only used when it names an
            // existing item.
            if (listBox.SelectedIndex < 0 || listBox.SelectedIndex >= items.Count)
            {
                return;
            }
            editDialog = new AddEditNotify(this, listBox.SelectedIndex);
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
            // Selects the item that moved into the deleted slot, or the new last item. Deleting
            // index 2 of 3 selects 1, and deleting the only item gives Min(0, -1) = -1, so nothing
            // is selected.
            UpdateItems(Math.Min(index, items.Count - 1));
        }

        /// <summary>
        /// Moves the selected item one place up (-1) or down (1); the first item cannot go up and
        /// the last cannot go down.
        /// </summary>
        private void MoveItem(int step)
        {
            int index = listBox.SelectedIndex;
            int target = index + step;
            if (index < 0 || index >= items.Count || target < 0 || target >= items.Count)
            {
                return;
            }
            // Removing before inserting keeps target valid: with 3 items, moving index 1 down
            // removes it, leaving 2 items, and then inserts it at 2, the end.
            var item = items[index];
            items.RemoveAt(index);
            items.Insert(target, item);
            // Selecting target makes the selection follow the moved item, so repeated clicks keep
            // moving the same entry.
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

        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            useNotify = new CustomCheckBox();
            showAddress = new CustomCheckBox();
            showTime = new CustomCheckBox();
            listBox = new CustomListBox();
            buttons = new FlowLayoutPanel();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(useNotify, 0, 0);
            tableLayoutPanel1.SetColumnSpan(useNotify, 2);
            tableLayoutPanel1.Controls.Add(showAddress, 0, 1);
            tableLayoutPanel1.SetColumnSpan(showAddress, 2);
            tableLayoutPanel1.Controls.Add(showTime, 0, 2);
            tableLayoutPanel1.SetColumnSpan(showTime, 2);
            tableLayoutPanel1.Controls.Add(listBox, 0, 3);
            tableLayoutPanel1.SetColumnSpan(listBox, 2);
            tableLayoutPanel1.Controls.Add(buttons, 0, 4);
            tableLayoutPanel1.SetColumnSpan(buttons, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 5;
            tableLayoutPanel1.TabIndex = 0;

            useNotify.AutoSize = true;
            useNotify.Name = "useNotify";
            useNotify.TabIndex = 0;
            useNotify.UseVisualStyleBackColor = true;

            showAddress.AutoSize = true;
            showAddress.Name = "showAddress";
            showAddress.TabIndex = 1;
            showAddress.UseVisualStyleBackColor = true;

            showTime.AutoSize = true;
            showTime.Name = "showTime";
            showTime.TabIndex = 2;
            showTime.UseVisualStyleBackColor = true;

            listBox.Size = new Size(300, 140);
            listBox.Name = "listBox";
            listBox.TabIndex = 3;

            buttons.AutoSize = true;
            buttons.Name = "buttons";
            buttons.TabIndex = 4;

            Controls.Add(tableLayoutPanel1);
            Name = "NotifyTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
