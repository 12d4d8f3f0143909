/*
 * Keeps an ordered list of file-type-to-folder rows that the user edits through two text boxes.
 * Selecting a row copies its type and folder into the boxes. Add builds a new DccFolderItem from
 * the boxes, while Edit writes them back into the selected row's Tag item and cells. Delete, Up
 * and Down change the list itself. Each handler that changes the selection or the row count ends
 * in SetButtons, so the button states follow the selection.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.DccTabs
{
    /// <summary>
    /// Page of the download folders picked by file type. Each row carries its DccFolderItem as Tag;
    /// the boxes below edit the type and folder of the selected row.
    /// </summary>
    internal class DccGetFolders : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private ListView listView;
        private TextBoxFix fileType;
        private Label fileTypeLabel;
        private TextBoxFix folder;
        private Label folderLabel;
        private FlowLayoutPanel buttons;
        private CustomButton addButton;
        private CustomButton editButton;
        private CustomButton deleteButton;
        private CustomButton upButton;
        private CustomButton downButton;

        internal DccGetFolders()
        {
            AutoScroll = true;
            // Must come first, since the list view, text boxes and the button panel are created
            // inside it.
            InitializeComponent();

            fileTypeLabel.Text = string.Format("{0}:", Language.Type);
            folderLabel.Text = string.Format("{0}:", Language.Folder);

            // Column 0 holds the type as the item text, and column 1 holds the folder, read back
            // as SubItems[1].
            listView.Columns.Add(Language.Type, 120);
            listView.Columns.Add(Language.Folder, 250);
            // The buttons are built here rather than in InitializeComponent. They are added to the
            // flow panel in this order, which is their left-to-right order.
            addButton = new CustomButton { AutoSize = true, Text = Language.Add };
            editButton = new CustomButton { AutoSize = true, Text = Language.Edit };
            deleteButton = new CustomButton { AutoSize = true, Text = Language.Delete };
            upButton = new CustomButton { AutoSize = true, Text = Language.Up };
            downButton = new CustomButton { AutoSize = true, Text = Language.Down };
            buttons.Controls.AddRange(new Control[] { addButton, editButton, deleteButton, upButton, downButton });
            addButton.Click += AddClick;
            editButton.Click += EditClick;
            deleteButton.Click += DeleteClick;
            // The step is added to the row index, so Up moves by -1 and Down by 1.
            upButton.Click += (a, b) => MoveItem(-1);
            downButton.Click += (a, b) => MoveItem(1);
            listView.SelectedIndexChanged += ListViewOnSelectedIndexChanged;
            // Runs once with nothing selected, so every button but Add starts disabled.
            SetButtons();
        }

        internal ListView ListView => listView;

        /// <summary>
        /// Edit, Delete, Up and Down work on the selected row, so they are enabled only while a
        /// row is selected.
        /// </summary>
        internal void SetButtons()
        {
            // The && stops SelectedIndices[0] from being read when nothing is selected. Example
            // with three rows: selecting index 0 disables Up, index 2 disables Down, and index 1
            // enables both.
            bool selected = listView.SelectedIndices.Count > 0;
            editButton.Enabled = selected;
            deleteButton.Enabled = selected;
            upButton.Enabled = selected && listView.SelectedIndices[0] > 0;
            downButton.Enabled = selected && listView.SelectedIndices[0] < listView.Items.Count - 1;
        }

        private void ListViewOnSelectedIndexChanged(object sender, EventArgs e)
        {
            // With no selection the boxes keep their text, so it can still be added as a new row.
            // A row without a second cell shows an empty folder.
            if (listView.SelectedItems.Count > 0)
            {
                fileType.Text = listView.SelectedItems[0].Text;
                folder.Text = listView.SelectedItems[0].SubItems.Count > 1 ? listView.SelectedItems[0].SubItems[1].Text : string.Empty;
            }
            SetButtons();
        }

        private void AddClick(object sender, EventArgs e)
        {
            // A blank or whitespace-only type or folder adds nothing. Values are stored trimmed,
            // and a type already in the list is added again as a separate row.
            if (fileType.Text.Trim().Length == 0 || folder.Text.Trim().Length == 0)
            {
                return;
            }
            // OpenWith and Run start empty because this page has no boxes for them.
            var folderItem = new ZensaLix.Options.DccFolders.DccFolderItem
            {
                Text = fileType.Text.Trim(),
                Folder = folder.Text.Trim(),
                OpenWith = string.Empty,
                Run = string.Empty
            };
            // The folder goes both into the tooltip and into the second cell. The Tag keeps the
            // item itself, so Edit can update it later.
            var item = new ListViewItem { Text = folderItem.Text, ToolTipText = folderItem.Folder, Tag = folderItem };
            item.SubItems.Add(folderItem.Folder);
            listView.Items.Add(item);
            // Selecting the new row lets Edit, Delete and the move buttons act on it at once.
            item.Selected = true;
            SetButtons();
        }

        /// <summary>
        /// Writes the type and folder in the boxes to the selected row and its folder item.
        /// </summary>
        private void EditClick(object sender, EventArgs e)
        {
            // Uses the same blank checks as Add. A row whose Tag is not a DccFolderItem is left
            // unchanged.
            if (listView.SelectedItems.Count == 0 || fileType.Text.Trim().Length == 0 || folder.Text.Trim().Length == 0)
            {
                return;
            }
            ListViewItem item = listView.SelectedItems[0];
            var folderItem = item.Tag as ZensaLix.Options.DccFolders.DccFolderItem;
            if (folderItem == null)
            {
                return;
            }
            folderItem.Text = fileType.Text.Trim();
            folderItem.Folder = folder.Text.Trim();
            item.Text = folderItem.Text;
            item.ToolTipText = folderItem.Folder;
            // Every row built by Add has this second cell. No SetButtons call is needed here,
            // since neither the selection nor the row count changes.
            item.SubItems[1].Text = folderItem.Folder;
        }

        private void DeleteClick(object sender, EventArgs e)
        {
            if (listView.SelectedItems.Count == 0)
            {
                return;
            }
            // With MultiSelect off, the removed row was the only selection, so SetButtons then
            // disables the row buttons.
            listView.Items.Remove(listView.SelectedItems[0]);
            SetButtons();
        }

        /// <summary>
        /// Moves the selected row one place up (-1) or down (1).
        /// </summary>
        private void MoveItem(int step)
        {
            if (listView.SelectedItems.Count == 0)
            {
                return;
            }
            ListViewItem item = listView.SelectedItems[0];
            // Example with rows 0 to 3: Up on row 0 gives a target of -1 and Down on row 3 gives
            // 4. Both return with the list unchanged.
            int target = item.Index + step;
            if (target < 0 || target >= listView.Items.Count)
            {
                return;
            }
            // After removal the later rows shift down by one, so inserting at the old index plus
            // step lands the row one place over in either direction. Example: Down on row 1
            // removes it and inserts it at 2, giving the order 0, old 2, old 1, old 3.
            listView.Items.Remove(item);
            listView.Items.Insert(target, item);
            // Removing the row drops its selection, so it is selected again to keep the moved row
            // active.
            item.Selected = true;
            SetButtons();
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
        /// HideSelection false keeps the selected row highlighted while focus is in the text boxes.
        /// MultiSelect false means SelectedItems holds at most one row, which every handler above
        /// relies on by reading index 0.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            listView = new ListView();
            fileType = new TextBoxFix();
            fileTypeLabel = new Label();
            folder = new TextBoxFix();
            folderLabel = new Label();
            buttons = new FlowLayoutPanel();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(listView, 0, 0);
            tableLayoutPanel1.SetColumnSpan(listView, 2);
            tableLayoutPanel1.Controls.Add(fileTypeLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(fileType, 1, 1);
            tableLayoutPanel1.Controls.Add(folderLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(folder, 1, 2);
            tableLayoutPanel1.Controls.Add(buttons, 0, 3);
            tableLayoutPanel1.SetColumnSpan(buttons, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.TabIndex = 0;

            listView.Size = new Size(380, 140);
            listView.FullRowSelect = true;
            listView.HideSelection = false;
            listView.MultiSelect = false;
            listView.View = View.Details;
            listView.Name = "listView";
            listView.TabIndex = 0;

            fileTypeLabel.Anchor = AnchorStyles.Left;
            fileTypeLabel.AutoSize = true;
            fileTypeLabel.Name = "fileTypeLabel";
            fileTypeLabel.TabIndex = 1;

            fileType.Size = new Size(260, 20);
            fileType.Name = "fileType";
            fileType.TabIndex = 2;

            folderLabel.Anchor = AnchorStyles.Left;
            folderLabel.AutoSize = true;
            folderLabel.Name = "folderLabel";
            folderLabel.TabIndex = 3;

            folder.Size = new Size(260, 20);
            folder.Name = "folder";
            folder.TabIndex = 4;

            buttons.AutoSize = true;
            buttons.Name = "buttons";
            buttons.TabIndex = 5;

            Controls.Add(tableLayoutPanel1);
            Name = "DccGetFolders";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
