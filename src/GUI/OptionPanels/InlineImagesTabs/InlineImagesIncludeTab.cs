using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.InlineImagesTabs
{
    /// <summary>
    /// Page of the channels and users that always get inline images.
    /// </summary>
    internal class InlineImagesIncludeTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomEditListBox include;
        private Label includeLabel;
        private FlowLayoutPanel includeButtons;
        private CustomButton includeAdd;
        private CustomButton includeRemove;

        internal InlineImagesIncludeTab()
        {
            AutoScroll = true;
            InitializeComponent();

            includeLabel.Text = string.Format("{0}:", Language.AlwaysInlineImagesFor);
            includeAdd.Text = Language.Add;
            includeAdd.Click += IncludeAddClick;
            includeRemove.Text = Language.Remove;
            includeRemove.Click += IncludeRemoveClick;
        }

        internal CustomEditListBox Include => include;

        /// <summary>
        /// Adds the typed text once; blank text and an entry already in the list are skipped.
        /// </summary>
        private void IncludeAddClick(object sender, EventArgs e)
        {
            string text = include.Text.Trim();
            if (text.Length == 0 || include.Items.Contains(text))
            {
                return;
            }
            include.Items.Add(text);
            include.Text = string.Empty;
        }

        private void IncludeRemoveClick(object sender, EventArgs e)
        {
            if (include.SelectedIndex > -1)
            {
                include.Items.RemoveAt(include.SelectedIndex);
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
            include = new CustomEditListBox();
            includeLabel = new Label();
            includeButtons = new FlowLayoutPanel();
            includeAdd = new CustomButton();
            includeRemove = new CustomButton();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(includeLabel, 0, 0);
            tableLayoutPanel1.SetColumnSpan(includeLabel, 2);
            tableLayoutPanel1.Controls.Add(include, 0, 1);
            tableLayoutPanel1.SetColumnSpan(include, 2);
            tableLayoutPanel1.Controls.Add(includeButtons, 0, 2);
            tableLayoutPanel1.SetColumnSpan(includeButtons, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.TabIndex = 0;

            includeLabel.Anchor = AnchorStyles.Left;
            includeLabel.AutoSize = true;
            includeLabel.Name = "includeLabel";
            includeLabel.TabIndex = 0;

            include.Size = new Size(260, 120);
            include.Name = "include";
            include.TabIndex = 1;

            includeAdd.AutoSize = true;
            includeAdd.Name = "includeAdd";
            includeAdd.TabIndex = 2;
            includeAdd.UseVisualStyleBackColor = true;

            includeRemove.AutoSize = true;
            includeRemove.Name = "includeRemove";
            includeRemove.TabIndex = 3;
            includeRemove.UseVisualStyleBackColor = true;

            includeButtons.AutoSize = true;
            includeButtons.Controls.Add(includeAdd);
            includeButtons.Controls.Add(includeRemove);
            includeButtons.Name = "includeButtons";
            includeButtons.TabIndex = 4;

            Controls.Add(tableLayoutPanel1);
            Name = "InlineImagesIncludeTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
