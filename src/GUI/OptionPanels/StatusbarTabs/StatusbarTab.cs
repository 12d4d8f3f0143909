/*
 * Builds the statusbar page: ten check boxes stacked one per row of a two-column table, each
 * spanning both columns. The constructor sets their captions after creating them, and the owning
 * page reads and writes their state through the matching properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.StatusbarTabs
{
    /// <summary>
    /// Page of the statusbar options: which parts it shows.
    /// </summary>
    internal class StatusbarTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox showStatusbar;
        private CustomCheckBox statusInfo;
        private CustomCheckBox statusNick;
        private CustomCheckBox statusServer;
        private CustomCheckBox statusLag;
        private CustomCheckBox statusBw;
        private CustomCheckBox statusWinamp;
        private CustomCheckBox soundStatus;
        private CustomCheckBox statusProgress;
        private CustomCheckBox autoExpand;

        internal StatusbarTab()
        {
            AutoScroll = true;
            // Every check box is created here, so captions can only be set after this call.
            InitializeComponent();

            showStatusbar.Text = Language.EnableStatusbar;
            statusInfo.Text = Language.ShowInfo;
            statusNick.Text = Language.ShowNick;
            statusServer.Text = Language.ShowServer;
            statusLag.Text = Language.ShowLag;
            statusBw.Text = Language.ShowBandwidthUsage;
            statusWinamp.Text = Language.ShowMediaPlayerSong;
            soundStatus.Text = Language.ShowSoundSstatus;
            // Unlike the other captions, this one is a fixed string and is not taken from
            // Language.
            statusProgress.Text = "Show DCC progress";
            autoExpand.Text = Language.ExpandToMultipleLines;
        }

        internal CustomCheckBox ShowStatusbar => showStatusbar;
        internal CustomCheckBox StatusInfo => statusInfo;
        internal CustomCheckBox StatusNick => statusNick;
        internal CustomCheckBox StatusServer => statusServer;
        internal CustomCheckBox StatusLag => statusLag;
        internal CustomCheckBox StatusBw => statusBw;
        internal CustomCheckBox StatusWinamp => statusWinamp;
        internal CustomCheckBox SoundStatus => soundStatus;
        internal CustomCheckBox StatusProgress => statusProgress;
        internal CustomCheckBox AutoExpand => autoExpand;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the ten check boxes in rows 0 to 9, with tab indexes 0 to 9 following the rows so
        /// Tab moves down the list.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            showStatusbar = new CustomCheckBox();
            statusInfo = new CustomCheckBox();
            statusNick = new CustomCheckBox();
            statusServer = new CustomCheckBox();
            statusLag = new CustomCheckBox();
            statusBw = new CustomCheckBox();
            statusWinamp = new CustomCheckBox();
            soundStatus = new CustomCheckBox();
            statusProgress = new CustomCheckBox();
            autoExpand = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(showStatusbar, 0, 0);
            tableLayoutPanel1.SetColumnSpan(showStatusbar, 2);
            tableLayoutPanel1.Controls.Add(statusInfo, 0, 1);
            tableLayoutPanel1.SetColumnSpan(statusInfo, 2);
            tableLayoutPanel1.Controls.Add(statusNick, 0, 2);
            tableLayoutPanel1.SetColumnSpan(statusNick, 2);
            tableLayoutPanel1.Controls.Add(statusServer, 0, 3);
            tableLayoutPanel1.SetColumnSpan(statusServer, 2);
            tableLayoutPanel1.Controls.Add(statusLag, 0, 4);
            tableLayoutPanel1.SetColumnSpan(statusLag, 2);
            tableLayoutPanel1.Controls.Add(statusBw, 0, 5);
            tableLayoutPanel1.SetColumnSpan(statusBw, 2);
            tableLayoutPanel1.Controls.Add(statusWinamp, 0, 6);
            tableLayoutPanel1.SetColumnSpan(statusWinamp, 2);
            tableLayoutPanel1.Controls.Add(soundStatus, 0, 7);
            tableLayoutPanel1.SetColumnSpan(soundStatus, 2);
            tableLayoutPanel1.Controls.Add(statusProgress, 0, 8);
            tableLayoutPanel1.SetColumnSpan(statusProgress, 2);
            tableLayoutPanel1.Controls.Add(autoExpand, 0, 9);
            tableLayoutPanel1.SetColumnSpan(autoExpand, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 10;
            tableLayoutPanel1.TabIndex = 0;

            showStatusbar.AutoSize = true;
            showStatusbar.Name = "showStatusbar";
            showStatusbar.TabIndex = 0;
            showStatusbar.UseVisualStyleBackColor = true;

            statusInfo.AutoSize = true;
            statusInfo.Name = "statusInfo";
            statusInfo.TabIndex = 1;
            statusInfo.UseVisualStyleBackColor = true;

            statusNick.AutoSize = true;
            statusNick.Name = "statusNick";
            statusNick.TabIndex = 2;
            statusNick.UseVisualStyleBackColor = true;

            statusServer.AutoSize = true;
            statusServer.Name = "statusServer";
            statusServer.TabIndex = 3;
            statusServer.UseVisualStyleBackColor = true;

            statusLag.AutoSize = true;
            statusLag.Name = "statusLag";
            statusLag.TabIndex = 4;
            statusLag.UseVisualStyleBackColor = true;

            statusBw.AutoSize = true;
            statusBw.Name = "statusBw";
            statusBw.TabIndex = 5;
            statusBw.UseVisualStyleBackColor = true;

            statusWinamp.AutoSize = true;
            statusWinamp.Name = "statusWinamp";
            statusWinamp.TabIndex = 6;
            statusWinamp.UseVisualStyleBackColor = true;

            soundStatus.AutoSize = true;
            soundStatus.Name = "soundStatus";
            soundStatus.TabIndex = 7;
            soundStatus.UseVisualStyleBackColor = true;

            statusProgress.AutoSize = true;
            statusProgress.Name = "statusProgress";
            statusProgress.TabIndex = 8;
            statusProgress.UseVisualStyleBackColor = true;

            autoExpand.AutoSize = true;
            autoExpand.Name = "autoExpand";
            autoExpand.TabIndex = 9;
            autoExpand.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "StatusbarTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
