/*
 * Keeps an editable list of names that outer code fills and reads through the Exclude property.
 * The constructor builds the layout, then sets the localized label and button texts and wires the
 * two buttons: Add appends the text typed in the list's edit box, and Remove deletes the selected
 * row.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.EmoticonsTabs
{
    /// <summary>
    /// Page of the channels and users that never get emoticons.
    /// </summary>
    internal class EmoticonsExclude : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomEditListBox exclude;
        private Label excludeLabel;
        private FlowLayoutPanel excludeButtons;
        private CustomButton excludeAdd;
        private CustomButton excludeRemove;

        internal EmoticonsExclude()
        {
            AutoScroll = true;
            // InitializeComponent creates the label and buttons, so it has to run before their
            // texts and click handlers are set.
            InitializeComponent();

            excludeLabel.Text = string.Format("{0}:", Language.DisableEmoticonsFor);
            excludeAdd.Text = Language.Add;
            excludeAdd.Click += ExcludeAddClick;
            excludeRemove.Text = Language.Remove;
            excludeRemove.Click += ExcludeRemoveClick;
        }

        internal CustomEditListBox Exclude => exclude;

        /// <summary>
        /// Adds the typed text once; blank text and an entry already in the list are skipped.
        /// </summary>
        private void ExcludeAddClick(object sender, EventArgs e)
        {
            // Trimming makes " #a " and "#a" the same entry for the duplicate check below.
            string text = exclude.Text.Trim();
            if (text.Length == 0 || exclude.Items.Contains(text))
            {
                return;
            }
            exclude.Items.Add(text);
            // The edit box is cleared only after a successful add, so skipped text stays for the
            // user to correct.
            exclude.Text = string.Empty;
        }

        private void ExcludeRemoveClick(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when no row is selected, and then the click does nothing.
            if (exclude.SelectedIndex > -1)
            {
                exclude.Items.RemoveAt(exclude.SelectedIndex);
            }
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
            exclude = new CustomEditListBox();
            excludeLabel = new Label();
            excludeButtons = new FlowLayoutPanel();
            excludeAdd = new CustomButton();
            excludeRemove = new CustomButton();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(excludeLabel, 0, 0);
            tableLayoutPanel1.SetColumnSpan(excludeLabel, 2);
            tableLayoutPanel1.Controls.Add(exclude, 0, 1);
            tableLayoutPanel1.SetColumnSpan(exclude, 2);
            tableLayoutPanel1.Controls.Add(excludeButtons, 0, 2);
            tableLayoutPanel1.SetColumnSpan(excludeButtons, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.TabIndex = 0;

            excludeLabel.Anchor = AnchorStyles.Left;
            excludeLabel.AutoSize = true;
            excludeLabel.Name = "excludeLabel";
            excludeLabel.TabIndex = 0;

            exclude.Size = new Size(260, 120);
            exclude.Name = "exclude";
            exclude.TabIndex = 1;

            excludeAdd.AutoSize = true;
            excludeAdd.Name = "excludeAdd";
            excludeAdd.TabIndex = 2;
            excludeAdd.UseVisualStyleBackColor = true;

            excludeRemove.AutoSize = true;
            excludeRemove.Name = "excludeRemove";
            excludeRemove.TabIndex = 3;
            excludeRemove.UseVisualStyleBackColor = true;

            excludeButtons.AutoSize = true;
            excludeButtons.Controls.Add(excludeAdd);
            excludeButtons.Controls.Add(excludeRemove);
            excludeButtons.Name = "excludeButtons";
            excludeButtons.TabIndex = 4;

            Controls.Add(tableLayoutPanel1);
            Name = "EmoticonsExclude";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
