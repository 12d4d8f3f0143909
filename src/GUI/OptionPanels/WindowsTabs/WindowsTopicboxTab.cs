/*
 * Builds the topic box options: a drop-down for the visibility mode, a checkbox to auto-hide the
 * topic and a number box for the auto-hide delay. The page only creates, lays out and labels these
 * controls and exposes them through properties. It holds no values of its own and handles no
 * events.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.WindowsTabs
{
    /// <summary>
    /// Page of the topic box options. ShowTopic index is the VisibilityStyle value: Off, Show,
    /// ShowSticky.
    /// </summary>
    internal class WindowsTopicboxTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox showTopic;
        private Label showTopicLabel;
        private CustomCheckBox autoHideTopic;
        private CustomNumeric autoHideTopicInterval;
        private Label autoHideTopicIntervalLabel;

        internal WindowsTopicboxTab()
        {
            AutoScroll = true;
            InitializeComponent();

            showTopicLabel.Text = string.Format("{0}:", Language.Topicbox);
            // Adding items in this order makes index 0 Off, 1 Show and 2 ShowSticky; reordering
            // would change which mode each index means.
            showTopic.Items.Add(Language.Off);
            showTopic.Items.Add(Language.Show);
            showTopic.Items.Add(Language.ShowSticky);
            autoHideTopic.Text = Language.Autohide;
            autoHideTopicIntervalLabel.Text = string.Format("{0}:", Language.DelayAutohideFor);
        }

        internal CustomComboBox ShowTopic => showTopic;
        internal CustomCheckBox AutoHideTopic => autoHideTopic;
        internal CustomNumeric AutoHideTopicInterval => autoHideTopicInterval;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The delay box accepts 0 up to int.MaxValue, and the checkbox spans both columns of row
        /// 1.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            showTopic = new CustomComboBox();
            showTopicLabel = new Label();
            autoHideTopic = new CustomCheckBox();
            autoHideTopicInterval = new CustomNumeric();
            autoHideTopicIntervalLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(showTopicLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(showTopic, 1, 0);
            tableLayoutPanel1.Controls.Add(autoHideTopic, 0, 1);
            tableLayoutPanel1.SetColumnSpan(autoHideTopic, 2);
            tableLayoutPanel1.Controls.Add(autoHideTopicIntervalLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(autoHideTopicInterval, 1, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.TabIndex = 0;

            showTopicLabel.Anchor = AnchorStyles.Left;
            showTopicLabel.AutoSize = true;
            showTopicLabel.Name = "showTopicLabel";
            showTopicLabel.TabIndex = 0;

            showTopic.DropDownStyle = ComboBoxStyle.DropDownList;
            showTopic.FormattingEnabled = true;
            showTopic.Size = new Size(220, 21);
            showTopic.Name = "showTopic";
            showTopic.TabIndex = 1;

            autoHideTopic.AutoSize = true;
            autoHideTopic.Name = "autoHideTopic";
            autoHideTopic.TabIndex = 2;
            autoHideTopic.UseVisualStyleBackColor = true;

            autoHideTopicIntervalLabel.Anchor = AnchorStyles.Left;
            autoHideTopicIntervalLabel.AutoSize = true;
            autoHideTopicIntervalLabel.Name = "autoHideTopicIntervalLabel";
            autoHideTopicIntervalLabel.TabIndex = 3;

            autoHideTopicInterval.Maximum = 2147483647;
            autoHideTopicInterval.Minimum = 0;
            autoHideTopicInterval.Size = new Size(90, 20);
            autoHideTopicInterval.Name = "autoHideTopicInterval";
            autoHideTopicInterval.TabIndex = 4;

            Controls.Add(tableLayoutPanel1);
            Name = "WindowsTopicboxTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
