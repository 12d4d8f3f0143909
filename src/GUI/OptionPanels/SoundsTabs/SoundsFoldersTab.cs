/*
 * Edits one folder for each sound file type, kept in folders and keyed by the exact text the combo
 * shows, such as "Wave (*.wav)". Picking a type stores the box text under the type shown so far,
 * then loads the picked type's folder. If the picked type has no entry, the box is cleared
 * instead. The constructor attaches the handler before selecting the first type, so that selection
 * runs the handler too. The owner must add a key for each type, because edits to missing keys are
 * dropped.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using System.Collections.Generic;

namespace ZensaLix.GUI.OptionPanels.SoundsTabs
{
    /// <summary>
    /// Page of the folder each sound file type is looked for in.
    /// </summary>
    internal class SoundsFoldersTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox folderType;
        private Label folderTypeLabel;
        private TextBoxFix textBoxFix1;
        private Label textBoxFix1Label;
        /// <summary>
        /// Keys must match the combo texts character for character. SaveFolder only overwrites keys
        /// that already exist and never adds one.
        /// </summary>
        private readonly Dictionary<string, string> folders = new Dictionary<string, string>();
        /// <summary>
        /// The type whose folder the box holds; it stays null until the first selection.
        /// </summary>
        private string shownFolder;

        internal SoundsFoldersTab()
        {
            AutoScroll = true;
            InitializeComponent();

            folderTypeLabel.Text = string.Format("{0}:", Language.FileType);
            folderType.Items.Add("Wave (*.wav)");
            folderType.Items.Add("Midi (*.mid)");
            folderType.Items.Add("Mp3 (*.mp3)");
            folderType.Items.Add("Wma (*.wma)");
            folderType.Items.Add("Ogg (*.ogg)");
            textBoxFix1Label.Text = string.Format("{0}:", Language.Folder);

            folderType.SelectedIndexChanged += FolderTypeOnSelectedIndexChanged;
            // This fires the handler. shownFolder is still null, so nothing is saved, and the box
            // then shows the first type's folder as it stands at this moment.
            folderType.SelectedIndex = 0;
        }

        internal TextBoxFix TextBoxFix1 => textBoxFix1;

        /// <summary>
        /// Folder of every file type, keyed by the type as the combo shows it.
        /// </summary>
        internal Dictionary<string, string> Folders => folders;

        /// <summary>
        /// The file type picked in the combo, or null when none is picked.
        /// </summary>
        internal string CurrentFolder => folderType.SelectedItem as string;

        /// <summary>
        /// Writes the folder in the box back to the file type it shows.
        /// </summary>
        internal void SaveFolder()
        {
            // With no type shown, or a type missing from folders, the box text is not stored
            // anywhere.
            if (shownFolder != null && folders.ContainsKey(shownFolder))
            {
                folders[shownFolder] = textBoxFix1.Text;
            }
        }

        /// <summary>
        /// Keeps the folder of the type shown so far, then shows the folder of the picked type.
        /// </summary>
        private void FolderTypeOnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Saving has to run before shownFolder changes, so that the text goes to the type it
            // was typed for.
            SaveFolder();
            shownFolder = CurrentFolder;
            // For example, picking "Mp3 (*.mp3)" with no "Mp3 (*.mp3)" key leaves the box empty
            // rather than keeping the previous type's folder.
            textBoxFix1.Text = shownFolder != null && folders.ContainsKey(shownFolder) ? folders[shownFolder] : string.Empty;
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
            folderType = new CustomComboBox();
            folderTypeLabel = new Label();
            textBoxFix1 = new TextBoxFix();
            textBoxFix1Label = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(folderTypeLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(folderType, 1, 0);
            tableLayoutPanel1.Controls.Add(textBoxFix1Label, 0, 1);
            tableLayoutPanel1.Controls.Add(textBoxFix1, 1, 1);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.TabIndex = 0;

            folderTypeLabel.Anchor = AnchorStyles.Left;
            folderTypeLabel.AutoSize = true;
            folderTypeLabel.Name = "folderTypeLabel";
            folderTypeLabel.TabIndex = 0;

            folderType.DropDownStyle = ComboBoxStyle.DropDownList;
            folderType.FormattingEnabled = true;
            folderType.Size = new Size(220, 21);
            folderType.Name = "folderType";
            folderType.TabIndex = 1;

            textBoxFix1Label.Anchor = AnchorStyles.Left;
            textBoxFix1Label.AutoSize = true;
            textBoxFix1Label.Name = "textBoxFix1Label";
            textBoxFix1Label.TabIndex = 2;

            textBoxFix1.Size = new Size(260, 20);
            textBoxFix1.Name = "textBoxFix1";
            textBoxFix1.TabIndex = 3;

            Controls.Add(tableLayoutPanel1);
            Name = "SoundsFoldersTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
