/*
 * Builds the options page for where logs are written and how log lines are stamped: text boxes for
 * the folder, file name patterns and timestamp format, check boxes, and a split-period list. The
 * constructor fills in localized texts and hooks the file name box so every edit refreshes a
 * preview label through GeneratePreview. The owning panel reads and sets each control through the
 * internal properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.Utils;

namespace ZensaLix.GUI.OptionPanels.LoggingTabs
{
    /// <summary>
    /// Page of the log folder, the file names and the timestamp of logged lines, with a preview of
    /// the file name. SplitBy index 0 makes a folder per day, then week, month and year.
    /// </summary>
    internal class LoggingFilenameTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TextBoxFix logFolder;
        private Label logFolderLabel;
        private CustomCheckBox logMakeFolder;
        private TextBoxFix logFileName;
        private Label logFileNameLabel;
        private TextBoxFix logFileNameRotated;
        private Label logFileNameRotatedLabel;
        private Label variables;
        private Label preview;
        private CustomCheckBox splitByDate;
        private CustomComboBox splitBy;
        private CustomCheckBox logUseTimestamp;
        private TextBoxFix logTimestamp;
        private Label logTimestampLabel;
        private CustomCheckBox logServerTime;

        internal LoggingFilenameTab()
        {
            AutoScroll = true;
            InitializeComponent();

            logFolderLabel.Text = string.Format("{0}:", Language.LogFolder);
            logMakeFolder.Text = Language.MakeSeparateFolderForEachServer;
            logFileNameLabel.Text = string.Format("{0}:", Language.FileName);
            logFileNameRotatedLabel.Text = string.Format("{0}:", Language.RotatedFilename);
            splitByDate.Text = Language.SeparateLogs;
            // These four entries are literal English, not localized, and their order fixes which
            // index means which period.
            splitBy.Items.Add("Day");
            splitBy.Items.Add("Week");
            splitBy.Items.Add("Month");
            splitBy.Items.Add("Year");
            logUseTimestamp.Text = Language.UseTimestamp;
            logTimestampLabel.Text = string.Format("{0}:", Language.Timeformat);
            logServerTime.Text = Language.UseServerTime;

            variables.Text = Language.VariablesNetworkChannelCount;
            // The preview changes only on edits to this box or a direct GeneratePreview call;
            // edits to the rotated name box do not update it.
            logFileName.TextChanged += (a, b) => GeneratePreview();
        }

        internal TextBoxFix LogFolder => logFolder;
        internal CustomCheckBox LogMakeFolder => logMakeFolder;
        internal TextBoxFix LogFileName => logFileName;
        internal TextBoxFix LogFileNameRotated => logFileNameRotated;
        internal CustomCheckBox SplitByDate => splitByDate;
        internal CustomComboBox SplitBy => splitBy;
        internal CustomCheckBox LogUseTimestamp => logUseTimestamp;
        internal TextBoxFix LogTimestamp => logTimestamp;
        internal CustomCheckBox LogServerTime => logServerTime;

        /// <summary>
        /// Shows the file name a channel log gets with the current name pattern, filled in the way
        /// Logging.FindLogFile fills it.
        /// </summary>
        internal void GeneratePreview()
        {
            // Replace is case-sensitive, so '$Network' stays as typed, and '.log' is always
            // appended, so an empty pattern previews as '.log'. For the pattern
            // '$network_$channel_$count' the preview reads 'Network_#channel_1.log'; $date and
            // $mdate take today's date as formatted by Date.FixTime.
            preview.Text = logFileName.Text
                .Replace("$network", "Network")
                .Replace("$channel", "#channel")
                .Replace("$count", "1")
                .Replace("$date", Date.FixTime("%yyyy%mm%dd", DateTime.Now))
                .Replace("$mdate", Date.FixTime("%yyyy%mm", DateTime.Now)) + ".log";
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
        /// Rows 0 to 10 hold either a label in column 0 with its box in column 1 or one control
        /// spanning both columns; layout is suspended until all properties are set.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            logFolder = new TextBoxFix();
            logFolderLabel = new Label();
            logMakeFolder = new CustomCheckBox();
            logFileName = new TextBoxFix();
            logFileNameLabel = new Label();
            logFileNameRotated = new TextBoxFix();
            logFileNameRotatedLabel = new Label();
            variables = new Label();
            preview = new Label();
            splitByDate = new CustomCheckBox();
            splitBy = new CustomComboBox();
            logUseTimestamp = new CustomCheckBox();
            logTimestamp = new TextBoxFix();
            logTimestampLabel = new Label();
            logServerTime = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(logFolderLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(logFolder, 1, 0);
            tableLayoutPanel1.Controls.Add(logMakeFolder, 0, 1);
            tableLayoutPanel1.SetColumnSpan(logMakeFolder, 2);
            tableLayoutPanel1.Controls.Add(logFileNameLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(logFileName, 1, 2);
            tableLayoutPanel1.Controls.Add(logFileNameRotatedLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(logFileNameRotated, 1, 3);
            tableLayoutPanel1.Controls.Add(variables, 0, 4);
            tableLayoutPanel1.SetColumnSpan(variables, 2);
            tableLayoutPanel1.Controls.Add(preview, 0, 5);
            tableLayoutPanel1.SetColumnSpan(preview, 2);
            tableLayoutPanel1.Controls.Add(splitByDate, 0, 6);
            tableLayoutPanel1.SetColumnSpan(splitByDate, 2);
            tableLayoutPanel1.Controls.Add(splitBy, 0, 7);
            tableLayoutPanel1.SetColumnSpan(splitBy, 2);
            tableLayoutPanel1.Controls.Add(logUseTimestamp, 0, 8);
            tableLayoutPanel1.SetColumnSpan(logUseTimestamp, 2);
            tableLayoutPanel1.Controls.Add(logTimestampLabel, 0, 9);
            tableLayoutPanel1.Controls.Add(logTimestamp, 1, 9);
            tableLayoutPanel1.Controls.Add(logServerTime, 0, 10);
            tableLayoutPanel1.SetColumnSpan(logServerTime, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 11;
            tableLayoutPanel1.TabIndex = 0;

            logFolderLabel.Anchor = AnchorStyles.Left;
            logFolderLabel.AutoSize = true;
            logFolderLabel.Name = "logFolderLabel";
            logFolderLabel.TabIndex = 0;

            logFolder.Size = new Size(260, 20);
            logFolder.Name = "logFolder";
            logFolder.TabIndex = 1;

            logMakeFolder.AutoSize = true;
            logMakeFolder.Name = "logMakeFolder";
            logMakeFolder.TabIndex = 2;
            logMakeFolder.UseVisualStyleBackColor = true;

            logFileNameLabel.Anchor = AnchorStyles.Left;
            logFileNameLabel.AutoSize = true;
            logFileNameLabel.Name = "logFileNameLabel";
            logFileNameLabel.TabIndex = 3;

            logFileName.Size = new Size(260, 20);
            logFileName.Name = "logFileName";
            logFileName.TabIndex = 4;

            logFileNameRotatedLabel.Anchor = AnchorStyles.Left;
            logFileNameRotatedLabel.AutoSize = true;
            logFileNameRotatedLabel.Name = "logFileNameRotatedLabel";
            logFileNameRotatedLabel.TabIndex = 5;

            logFileNameRotated.Size = new Size(260, 20);
            logFileNameRotated.Name = "logFileNameRotated";
            logFileNameRotated.TabIndex = 6;

            variables.AutoSize = true;
            variables.Name = "variables";
            variables.TabIndex = 7;

            preview.AutoSize = true;
            preview.Name = "preview";
            preview.TabIndex = 8;

            splitByDate.AutoSize = true;
            splitByDate.Name = "splitByDate";
            splitByDate.TabIndex = 9;
            splitByDate.UseVisualStyleBackColor = true;

            splitBy.DropDownStyle = ComboBoxStyle.DropDownList;
            splitBy.FormattingEnabled = true;
            splitBy.Size = new Size(220, 21);
            splitBy.Name = "splitBy";
            splitBy.TabIndex = 10;

            logUseTimestamp.AutoSize = true;
            logUseTimestamp.Name = "logUseTimestamp";
            logUseTimestamp.TabIndex = 11;
            logUseTimestamp.UseVisualStyleBackColor = true;

            logTimestampLabel.Anchor = AnchorStyles.Left;
            logTimestampLabel.AutoSize = true;
            logTimestampLabel.Name = "logTimestampLabel";
            logTimestampLabel.TabIndex = 12;

            logTimestamp.Size = new Size(260, 20);
            logTimestamp.Name = "logTimestamp";
            logTimestamp.TabIndex = 13;

            logServerTime.AutoSize = true;
            logServerTime.Name = "logServerTime";
            logServerTime.TabIndex = 14;
            logServerTime.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "LoggingFilenameTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
