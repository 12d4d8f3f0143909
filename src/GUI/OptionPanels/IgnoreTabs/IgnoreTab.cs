using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using System.Collections.Generic;
using ZensaLix.Utils;
using ZensaLix.IRC.Client;

namespace ZensaLix.GUI.OptionPanels.IgnoreTabs
{
    /// <summary>
    /// Page of the ignore list, edited one entry at a time in AddEditIgnore.
    /// </summary>
    internal class IgnoreTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox useIgnore;
        private CustomListBox listBox;
        private FlowLayoutPanel buttons;
        private List<IgnoreItem> items = new List<IgnoreItem>();
        private AddEditIgnore editDialog;
        private CustomButton addButton;
        private CustomButton editButton;
        private CustomButton deleteButton;
        private CustomButton upButton;
        private CustomButton downButton;

        internal IgnoreTab()
        {
            AutoScroll = true;
            InitializeComponent();

            useIgnore.Text = Language.EnableIgnore;

            addButton = new CustomButton { AutoSize = true, Text = Language.Add };
            editButton = new CustomButton { AutoSize = true, Text = Language.Edit };
            deleteButton = new CustomButton { AutoSize = true, Text = Language.Delete };
            upButton = new CustomButton { AutoSize = true, Text = Language.Up };
            downButton = new CustomButton { AutoSize = true, Text = Language.Down };
            buttons.Controls.AddRange(new Control[] { addButton, editButton, deleteButton, upButton, downButton });
            addButton.Click += (a, b) => AddItem();
            editButton.Click += (a, b) => EditItem();
            deleteButton.Click += DeleteClick;
            upButton.Click += (a, b) => MoveItem(-1);
            downButton.Click += (a, b) => MoveItem(1);
            listBox.ListBox.DoubleClick += (a, b) => EditItem();
        }

        internal CustomCheckBox UseIgnore => useIgnore;

        /// <summary>
        /// The page's working copy of the items; the add/edit dialog writes into it and then calls
        /// UpdateItems.
        /// </summary>
        internal List<IgnoreItem> IgnoreItems => items;

        /// <summary>
        /// Rebuilds the list from the items and selects the item at index; -1 or an index past the
        /// end selects nothing.
        /// </summary>
        internal void UpdateItems(int index)
        {
            listBox.Items.Clear();
            for (int i = 0; i < items.Count; i++)
            {
                listBox.Items.Add((string.IsNullOrEmpty(items[i].Network) ? items[i].Mask : items[i].Mask + " (" + items[i].Network + ")"));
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
            editDialog = new AddEditIgnore(this, -1);
            editDialog.Show();
        }

        /// <summary>
        /// Opens the dialog for the selected item; nothing happens when no item is selected.
        /// </summary>
        internal void EditItem()
        {
            if (listBox.SelectedIndex < 0 || listBox.SelectedIndex >= items.Count)
            {
                return;
            }
            editDialog = new AddEditIgnore(this, listBox.SelectedIndex);
            editDialog.Show();
        }

        /// <summary>
        /// Edits the first item whose mask matches the mask, ignoring case, or adds a new item with
        /// the mask filled in.
        /// </summary>
        internal void Open(string mask)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (Strings.Compare(items[i].Mask, mask, true))
                {
                    listBox.SelectedIndex = i;
                    EditItem();
                    return;
                }
            }
            AddItem();
            editDialog.SetMask(mask);
        }

        private void DeleteClick(object sender, EventArgs e)
        {
            int index = listBox.SelectedIndex;
            if (index < 0 || index >= items.Count)
            {
                return;
            }
            items.RemoveAt(index);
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
            var item = items[index];
            items.RemoveAt(index);
            items.Insert(target, item);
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
            useIgnore = new CustomCheckBox();
            listBox = new CustomListBox();
            buttons = new FlowLayoutPanel();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(useIgnore, 0, 0);
            tableLayoutPanel1.SetColumnSpan(useIgnore, 2);
            tableLayoutPanel1.Controls.Add(listBox, 0, 1);
            tableLayoutPanel1.SetColumnSpan(listBox, 2);
            tableLayoutPanel1.Controls.Add(buttons, 0, 2);
            tableLayoutPanel1.SetColumnSpan(buttons, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.TabIndex = 0;

            useIgnore.AutoSize = true;
            useIgnore.Name = "useIgnore";
            useIgnore.TabIndex = 0;
            useIgnore.UseVisualStyleBackColor = true;

            listBox.Size = new Size(300, 140);
            listBox.Name = "listBox";
            listBox.TabIndex = 1;

            buttons.AutoSize = true;
            buttons.Name = "buttons";
            buttons.TabIndex = 2;

            Controls.Add(tableLayoutPanel1);
            Name = "IgnoreTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
