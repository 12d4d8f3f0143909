/*
 * Builds an options page of two setting groups, one for channel windows and one for private
 * windows, each a checkbox over a labelled count box from 0 to 2147483647. The constructor runs
 * InitializeComponent before setting any text, because every control field is null until that call
 * creates it. Callers reach the controls themselves through four read-only properties and read or
 * set their state directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.LoggingTabs
{
    /// <summary>
    /// Page of the logging options that restore the last lines of a log into a new window.
    /// </summary>
    internal class LoggingRestoreTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox logChanLast;
        private CustomNumeric restoreChanCount;
        private Label restoreChanCountLabel;
        private CustomCheckBox logPrivLast;
        private CustomNumeric restorePrivCount;
        private Label restorePrivCountLabel;

        internal LoggingRestoreTab()
        {
            AutoScroll = true;
            InitializeComponent();

            logChanLast.Text = Language.MessagesInChannelWindows;
            // Both count labels get the same RestoreLast text, so only their row tells the channel
            // count from the private one.
            restoreChanCountLabel.Text = string.Format("{0}:", Language.RestoreLast);
            restoreChanCount.Suffix = " " + Language.Lines;
            logPrivLast.Text = Language.MessagesInPrivateWindows;
            restorePrivCountLabel.Text = string.Format("{0}:", Language.RestoreLast);
            restorePrivCount.Suffix = " " + Language.Lines;
        }

        internal CustomCheckBox LogChanLast => logChanLast;
        internal CustomNumeric RestoreChanCount => restoreChanCount;
        internal CustomCheckBox LogPrivLast => logPrivLast;
        internal CustomNumeric RestorePrivCount => restorePrivCount;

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
            logChanLast = new CustomCheckBox();
            restoreChanCount = new CustomNumeric();
            restoreChanCountLabel = new Label();
            logPrivLast = new CustomCheckBox();
            restorePrivCount = new CustomNumeric();
            restorePrivCountLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(logChanLast, 0, 0);
            tableLayoutPanel1.SetColumnSpan(logChanLast, 2);
            tableLayoutPanel1.Controls.Add(restoreChanCountLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(restoreChanCount, 1, 1);
            tableLayoutPanel1.Controls.Add(logPrivLast, 0, 2);
            tableLayoutPanel1.SetColumnSpan(logPrivLast, 2);
            tableLayoutPanel1.Controls.Add(restorePrivCountLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(restorePrivCount, 1, 3);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.TabIndex = 0;

            logChanLast.AutoSize = true;
            logChanLast.Name = "logChanLast";
            logChanLast.TabIndex = 0;
            logChanLast.UseVisualStyleBackColor = true;

            restoreChanCountLabel.Anchor = AnchorStyles.Left;
            restoreChanCountLabel.AutoSize = true;
            restoreChanCountLabel.Name = "restoreChanCountLabel";
            restoreChanCountLabel.TabIndex = 1;

            restoreChanCount.Maximum = 2147483647;
            restoreChanCount.Minimum = 0;
            restoreChanCount.Size = new Size(90, 20);
            restoreChanCount.Name = "restoreChanCount";
            restoreChanCount.TabIndex = 2;

            logPrivLast.AutoSize = true;
            logPrivLast.Name = "logPrivLast";
            logPrivLast.TabIndex = 3;
            logPrivLast.UseVisualStyleBackColor = true;

            restorePrivCountLabel.Anchor = AnchorStyles.Left;
            restorePrivCountLabel.AutoSize = true;
            restorePrivCountLabel.Name = "restorePrivCountLabel";
            restorePrivCountLabel.TabIndex = 4;

            restorePrivCount.Maximum = 2147483647;
            restorePrivCount.Minimum = 0;
            restorePrivCount.Size = new Size(90, 20);
            restorePrivCount.Name = "restorePrivCount";
            restorePrivCount.TabIndex = 5;

            Controls.Add(tableLayoutPanel1);
            Name = "LoggingRestoreTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
