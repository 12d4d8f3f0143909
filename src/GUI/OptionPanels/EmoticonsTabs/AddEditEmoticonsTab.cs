/*
 * Lets the user build a list of emoticons, each a trimmed text paired with an image path, held in
 * an EmoticonsGrid that outer code reaches through ListView. The constructor lays out the page,
 * then sets the localized label texts and creates the Browse, Add and Remove buttons in code.
 * Browse fills the file box from a file dialog, Add turns both boxes into a sorted new grid entry,
 * and Remove deletes the selected entries.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.EmoticonsTabs
{
    /// <summary>
    /// Page of the emoticons: each one is a text and the image file that replaces it.
    /// </summary>
    internal class AddEditEmoticonsTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private EmoticonsGrid listView;
        private TextBoxFix emoticonText;
        private Label emoticonTextLabel;
        private TextBoxFix emoticonFile;
        private Label emoticonFileLabel;
        private FlowLayoutPanel buttons;
        private CustomButton browseButton;
        private CustomButton addButton;
        private CustomButton removeButton;

        internal AddEditEmoticonsTab()
        {
            AutoScroll = true;
            // InitializeComponent creates the labels and the buttons panel used below, so it has
            // to run first or those lines would throw NullReferenceException.
            InitializeComponent();

            emoticonTextLabel.Text = string.Format("{0}:", Language.Text);
            emoticonFileLabel.Text = string.Format("{0}:", Language.File);

            browseButton = new CustomButton { AutoSize = true, Text = Language.Browse };
            addButton = new CustomButton { AutoSize = true, Text = Language.Add };
            removeButton = new CustomButton { AutoSize = true, Text = Language.Remove };
            buttons.Controls.AddRange(new Control[] { browseButton, addButton, removeButton });
            browseButton.Click += BrowseClick;
            addButton.Click += AddClick;
            // A lambda adapts the click to RemoveSelected, which takes no sender or event
            // arguments.
            removeButton.Click += (a, b) => RemoveSelected();
        }

        internal EmoticonsGrid ListView => listView;

        private void BrowseClick(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                // Two filter entries: "Images" matching the six picture extensions, and one shown
                // as *.* that matches any file.
                dialog.Filter = "Images|*.png;*.gif;*.jpg;*.jpeg;*.bmp;*.ico|*.*|*.*";
                if (dialog.ShowDialog(FindForm()) == DialogResult.OK)
                {
                    emoticonFile.Text = dialog.FileName;
                }
            }
        }

        /// <summary>
        /// Adds the text with the image file; an image that cannot be read is added without a
        /// picture, as the page does when it loads the list.
        /// </summary>
        private void AddClick(object sender, EventArgs e)
        {
            // Both boxes must hold more than whitespace; for example a text of "  " with a file
            // chosen returns here and leaves both boxes as typed.
            if (emoticonText.Text.Trim().Length == 0 || emoticonFile.Text.Trim().Length == 0)
            {
                return;
            }
            Image image = null;
            try
            {
                // The empty catch swallows whatever the Bitmap constructor throws, such as for a
                // missing file, and keeps image null.
                image = new Bitmap(emoticonFile.Text.Trim());
            }
            catch
            {
            }
            listView.AddItem(emoticonText.Text.Trim(), image, emoticonFile.Text.Trim());
            listView.Sort();
            listView.RefreshLayout();
            // The boxes are cleared only after an entry was added, ready for the next one.
            emoticonText.Text = string.Empty;
            emoticonFile.Text = string.Empty;
        }

        private void RemoveSelected()
        {
            listView.Remove(listView.SelectedItems.ToArray());
            listView.RefreshLayout();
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
            listView = new EmoticonsGrid();
            emoticonText = new TextBoxFix();
            emoticonTextLabel = new Label();
            emoticonFile = new TextBoxFix();
            emoticonFileLabel = new Label();
            buttons = new FlowLayoutPanel();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(listView, 0, 0);
            tableLayoutPanel1.SetColumnSpan(listView, 2);
            tableLayoutPanel1.Controls.Add(emoticonTextLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(emoticonText, 1, 1);
            tableLayoutPanel1.Controls.Add(emoticonFileLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(emoticonFile, 1, 2);
            tableLayoutPanel1.Controls.Add(buttons, 0, 3);
            tableLayoutPanel1.SetColumnSpan(buttons, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.TabIndex = 0;

            listView.Size = new Size(380, 180);
            listView.Name = "listView";
            listView.TabIndex = 0;

            emoticonTextLabel.Anchor = AnchorStyles.Left;
            emoticonTextLabel.AutoSize = true;
            emoticonTextLabel.Name = "emoticonTextLabel";
            emoticonTextLabel.TabIndex = 1;

            emoticonText.Size = new Size(260, 20);
            emoticonText.Name = "emoticonText";
            emoticonText.TabIndex = 2;

            emoticonFileLabel.Anchor = AnchorStyles.Left;
            emoticonFileLabel.AutoSize = true;
            emoticonFileLabel.Name = "emoticonFileLabel";
            emoticonFileLabel.TabIndex = 3;

            emoticonFile.Size = new Size(260, 20);
            emoticonFile.Name = "emoticonFile";
            emoticonFile.TabIndex = 4;

            buttons.AutoSize = true;
            buttons.Name = "buttons";
            buttons.TabIndex = 5;

            Controls.Add(tableLayoutPanel1);
            Name = "AddEditEmoticonsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
