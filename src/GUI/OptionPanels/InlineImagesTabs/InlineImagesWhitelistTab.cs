/*
 * Builds a tab with a labelled, multi-line box for link patterns; nothing here loads or saves it,
 * so its text is set and read through the Whitelist property.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.InlineImagesTabs
{
    /// <summary>
    /// Page of the links whose images are always downloaded, one pattern per line.
    /// </summary>
    internal class InlineImagesWhitelistTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TextBoxFix whitelist;
        private Label whitelistLabel;

        internal InlineImagesWhitelistTab()
        {
            AutoScroll = true;
            // Creates whitelistLabel, so it has to come before the label text is set.
            InitializeComponent();

            whitelistLabel.Text = string.Format("{0}:", Language.DownloadFromLinks);
        }

        internal TextBoxFix Whitelist => whitelist;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The label and the box each span both columns of a two-row table, and with wrapping off
        /// each line of the box shows as one pattern.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            whitelist = new TextBoxFix();
            whitelistLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(whitelistLabel, 0, 0);
            tableLayoutPanel1.SetColumnSpan(whitelistLabel, 2);
            tableLayoutPanel1.Controls.Add(whitelist, 0, 1);
            tableLayoutPanel1.SetColumnSpan(whitelist, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.TabIndex = 0;

            whitelistLabel.Anchor = AnchorStyles.Left;
            whitelistLabel.AutoSize = true;
            whitelistLabel.Name = "whitelistLabel";
            whitelistLabel.TabIndex = 0;

            whitelist.Multiline = true;
            whitelist.ScrollBars = ScrollBars.Both;
            whitelist.WordWrap = false;
            whitelist.Size = new Size(360, 100);
            whitelist.Name = "whitelist";
            whitelist.TabIndex = 1;

            Controls.Add(tableLayoutPanel1);
            Name = "InlineImagesWhitelistTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
