/*
 * Builds a scrolling page of reconnect and retry options and hands its controls to the caller
 * through read-only properties. The retry check box drives ToggleRetry, which keeps the count and
 * wait numerics editable only while that box is checked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.ServerTabs
{
    /// <summary>
    /// Page of the reconnect and retry options.
    /// </summary>
    internal class ServerReconnectTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox autoReconnect;
        private CustomCheckBox autoResume;
        private CustomCheckBox autoRetry;
        private CustomNumeric autoRetryTimes;
        private Label autoRetryTimesLabel;
        private CustomNumeric retryAfter;
        private Label retryAfterLabel;

        internal ServerReconnectTab()
        {
            AutoScroll = true;
            InitializeComponent();

            autoReconnect.Text = Language.ReconnectOnServerDisconnect;
            autoResume.Text = Language.ReconnectOnResumeFromSleep;
            autoRetry.Text = Language.RetryFailedConnections;
            autoRetryTimesLabel.Text = string.Format("{0}:", Language.Retry);
            autoRetryTimes.Suffix = " " + Language.Times;
            retryAfterLabel.Text = string.Format("{0}:", Language.Wait);
            retryAfter.Suffix = " " + Language.seconds;

            // Only a change of Checked runs the update, and the constructor never calls
            // ToggleRetry. The numerics therefore keep their default enabled state until Checked
            // changes or a caller invokes ToggleRetry. Setting Checked to the value it already
            // holds raises no event.
            autoRetry.CheckedChanged += (a, b) => ToggleRetry();
        }

        internal CustomCheckBox AutoReconnect => autoReconnect;
        internal CustomCheckBox AutoResume => autoResume;
        internal CustomCheckBox AutoRetry => autoRetry;
        internal CustomNumeric AutoRetryTimes => autoRetryTimes;
        internal CustomNumeric RetryAfter => retryAfter;

        /// <summary>
        /// The retry count and delay can be edited only while retrying is on.
        /// </summary>
        internal void ToggleRetry()
        {
            // Both numerics follow the one flag. Disabling them keeps their values and only blocks
            // editing.
            autoRetryTimes.Enabled = autoRetry.Checked;
            retryAfter.Enabled = autoRetry.Checked;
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
        /// Both numerics run from 0 to int.MaxValue, so a retry count or wait of 0 is accepted.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            autoReconnect = new CustomCheckBox();
            autoResume = new CustomCheckBox();
            autoRetry = new CustomCheckBox();
            autoRetryTimes = new CustomNumeric();
            autoRetryTimesLabel = new Label();
            retryAfter = new CustomNumeric();
            retryAfterLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(autoReconnect, 0, 0);
            tableLayoutPanel1.SetColumnSpan(autoReconnect, 2);
            tableLayoutPanel1.Controls.Add(autoResume, 0, 1);
            tableLayoutPanel1.SetColumnSpan(autoResume, 2);
            tableLayoutPanel1.Controls.Add(autoRetry, 0, 2);
            tableLayoutPanel1.SetColumnSpan(autoRetry, 2);
            tableLayoutPanel1.Controls.Add(autoRetryTimesLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(autoRetryTimes, 1, 3);
            tableLayoutPanel1.Controls.Add(retryAfterLabel, 0, 4);
            tableLayoutPanel1.Controls.Add(retryAfter, 1, 4);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 5;
            tableLayoutPanel1.TabIndex = 0;

            autoReconnect.AutoSize = true;
            autoReconnect.Name = "autoReconnect";
            autoReconnect.TabIndex = 0;
            autoReconnect.UseVisualStyleBackColor = true;

            autoResume.AutoSize = true;
            autoResume.Name = "autoResume";
            autoResume.TabIndex = 1;
            autoResume.UseVisualStyleBackColor = true;

            autoRetry.AutoSize = true;
            autoRetry.Name = "autoRetry";
            autoRetry.TabIndex = 2;
            autoRetry.UseVisualStyleBackColor = true;

            autoRetryTimesLabel.Anchor = AnchorStyles.Left;
            autoRetryTimesLabel.AutoSize = true;
            autoRetryTimesLabel.Name = "autoRetryTimesLabel";
            autoRetryTimesLabel.TabIndex = 3;

            autoRetryTimes.Maximum = 2147483647;
            autoRetryTimes.Minimum = 0;
            autoRetryTimes.Size = new Size(90, 20);
            autoRetryTimes.Name = "autoRetryTimes";
            autoRetryTimes.TabIndex = 4;

            retryAfterLabel.Anchor = AnchorStyles.Left;
            retryAfterLabel.AutoSize = true;
            retryAfterLabel.Name = "retryAfterLabel";
            retryAfterLabel.TabIndex = 5;

            retryAfter.Maximum = 2147483647;
            retryAfter.Minimum = 0;
            retryAfter.Size = new Size(90, 20);
            retryAfter.Name = "retryAfter";
            retryAfter.TabIndex = 6;

            Controls.Add(tableLayoutPanel1);
            Name = "ServerReconnectTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
