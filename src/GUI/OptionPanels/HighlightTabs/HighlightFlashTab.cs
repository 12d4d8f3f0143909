/*
 * Builds an options page of five auto-sized check boxes, stacked one per row in a two-column table
 * where each box spans both columns. The constructor lays the boxes out first and then gives them
 * their localized texts. The read-only properties hand out the check boxes themselves, so other
 * code reads and sets their state on the live controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.HighlightTabs
{
    /// <summary>
    /// Page of the highlight options that flash the main window, the taskbar and the window icons.
    /// </summary>
    internal class HighlightFlashTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox flashHighlights;
        private CustomCheckBox flashPrivate;
        private CustomCheckBox flashChannel;
        private CustomCheckBox flashIcons;
        private CustomCheckBox flashText;

        internal HighlightFlashTab()
        {
            AutoScroll = true;
            // Must come before the text assignments below, since the check box fields stay null
            // until InitializeComponent creates them.
            InitializeComponent();

            // The first three labels share one prefix joined by a single space, for example
            // FlashMainWindowTaskbarOn + " " + Highlights.
            flashHighlights.Text = Language.FlashMainWindowTaskbarOn + " " + Language.Highlights;
            flashPrivate.Text = Language.FlashMainWindowTaskbarOn + " " + Language.PrivateMessage;
            flashChannel.Text = Language.FlashMainWindowTaskbarOn + " " + Language.ChannelMessage;
            flashIcons.Text = Language.FlashIcons;
            flashText.Text = Language.FlashText;
        }

        internal CustomCheckBox FlashHighlights => flashHighlights;
        internal CustomCheckBox FlashPrivate => flashPrivate;
        internal CustomCheckBox FlashChannel => flashChannel;
        internal CustomCheckBox FlashIcons => flashIcons;
        internal CustomCheckBox FlashText => flashText;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while rows 0 to 4 are filled and resumed once at the end, so the
        /// table sizes itself in a single pass; TabIndex 0 to 4 follows the row order.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            flashHighlights = new CustomCheckBox();
            flashPrivate = new CustomCheckBox();
            flashChannel = new CustomCheckBox();
            flashIcons = new CustomCheckBox();
            flashText = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(flashHighlights, 0, 0);
            tableLayoutPanel1.SetColumnSpan(flashHighlights, 2);
            tableLayoutPanel1.Controls.Add(flashPrivate, 0, 1);
            tableLayoutPanel1.SetColumnSpan(flashPrivate, 2);
            tableLayoutPanel1.Controls.Add(flashChannel, 0, 2);
            tableLayoutPanel1.SetColumnSpan(flashChannel, 2);
            tableLayoutPanel1.Controls.Add(flashIcons, 0, 3);
            tableLayoutPanel1.SetColumnSpan(flashIcons, 2);
            tableLayoutPanel1.Controls.Add(flashText, 0, 4);
            tableLayoutPanel1.SetColumnSpan(flashText, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 5;
            tableLayoutPanel1.TabIndex = 0;

            flashHighlights.AutoSize = true;
            flashHighlights.Name = "flashHighlights";
            flashHighlights.TabIndex = 0;
            flashHighlights.UseVisualStyleBackColor = true;

            flashPrivate.AutoSize = true;
            flashPrivate.Name = "flashPrivate";
            flashPrivate.TabIndex = 1;
            flashPrivate.UseVisualStyleBackColor = true;

            flashChannel.AutoSize = true;
            flashChannel.Name = "flashChannel";
            flashChannel.TabIndex = 2;
            flashChannel.UseVisualStyleBackColor = true;

            flashIcons.AutoSize = true;
            flashIcons.Name = "flashIcons";
            flashIcons.TabIndex = 3;
            flashIcons.UseVisualStyleBackColor = true;

            flashText.AutoSize = true;
            flashText.Name = "flashText";
            flashText.TabIndex = 4;
            flashText.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "HighlightFlashTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
