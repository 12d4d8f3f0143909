/*
 * Builds a tab with a labelled, multi-line box for link patterns; it has no load or save logic, so
 * its text is filled and read through the Blacklist property.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.InlineImagesTabs
{
    /// <summary>
    /// Page of the links whose images are never downloaded, one pattern per line.
    /// </summary>
    internal class InlineImagesBlacklistTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TextBoxFix blacklist;
        private Label blacklistLabel;

        internal InlineImagesBlacklistTab()
        {
            AutoScroll = true;
            // Must run before the label text is set, since it creates blacklistLabel.
            InitializeComponent();

            blacklistLabel.Text = string.Format("{0}:", Language.NeverFownloadFrom);
        }

        internal TextBoxFix Blacklist => blacklist;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The box has wrapping off and both scroll bars, so a long pattern stays on one line.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            blacklist = new TextBoxFix();
            blacklistLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(blacklistLabel, 0, 0);
            tableLayoutPanel1.SetColumnSpan(blacklistLabel, 2);
            tableLayoutPanel1.Controls.Add(blacklist, 0, 1);
            tableLayoutPanel1.SetColumnSpan(blacklist, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.TabIndex = 0;

            blacklistLabel.Anchor = AnchorStyles.Left;
            blacklistLabel.AutoSize = true;
            blacklistLabel.Name = "blacklistLabel";
            blacklistLabel.TabIndex = 0;

            blacklist.Multiline = true;
            blacklist.ScrollBars = ScrollBars.Both;
            blacklist.WordWrap = false;
            blacklist.Size = new Size(360, 100);
            blacklist.Name = "blacklist";
            blacklist.TabIndex = 1;

            Controls.Add(tableLayoutPanel1);
            Name = "InlineImagesBlacklistTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
