/*
 * Builds the options page for tracking users' away status: a check box spanning the top row, with
 * a labelled number box for a user limit below it. The owning page reads and writes both controls
 * through the two properties, and toggling the check box enables or disables the number box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.ServerTabs
{
    /// <summary>
    /// Page of the away status tracking options.
    /// </summary>
    internal class ServerTrackAwayTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox trackAway;
        private CustomNumeric trackAwayMax;
        private Label trackAwayMaxLabel;

        internal ServerTrackAwayTab()
        {
            AutoScroll = true;
            InitializeComponent();

            trackAway.Text = Language.TrackUsersAwayStatus;
            trackAwayMaxLabel.Text = string.Format("{0}:", Language.OnlyTrackAway);
            trackAwayMax.Suffix = " " + Language.Users;

            // The handler runs only when Checked actually changes, so a caller that sets Checked
            // to its current value must call ToggleTrackAway itself to bring the number box in
            // line.
            trackAway.CheckedChanged += (a, b) => ToggleTrackAway();
        }

        internal CustomCheckBox TrackAway => trackAway;
        internal CustomNumeric TrackAwayMax => trackAwayMax;

        /// <summary>
        /// The user limit can be edited only while tracking is on.
        /// </summary>
        internal void ToggleTrackAway()
        {
            trackAwayMax.Enabled = trackAway.Checked;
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
            trackAway = new CustomCheckBox();
            trackAwayMax = new CustomNumeric();
            trackAwayMaxLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(trackAway, 0, 0);
            tableLayoutPanel1.SetColumnSpan(trackAway, 2);
            tableLayoutPanel1.Controls.Add(trackAwayMaxLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(trackAwayMax, 1, 1);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.TabIndex = 0;

            trackAway.AutoSize = true;
            trackAway.Name = "trackAway";
            trackAway.TabIndex = 0;
            trackAway.UseVisualStyleBackColor = true;

            trackAwayMaxLabel.Anchor = AnchorStyles.Left;
            trackAwayMaxLabel.AutoSize = true;
            trackAwayMaxLabel.Name = "trackAwayMaxLabel";
            trackAwayMaxLabel.TabIndex = 1;

            trackAwayMax.Maximum = 2147483647;
            trackAwayMax.Minimum = 0;
            trackAwayMax.Size = new Size(90, 20);
            trackAwayMax.Name = "trackAwayMax";
            trackAwayMax.TabIndex = 2;

            Controls.Add(tableLayoutPanel1);
            Name = "ServerTrackAwayTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
