/*
 * Builds the log trimming page as three pairs of rows, each a checkbox followed by a count box
 * that spans both columns with no label of its own. The constructor sets the checkbox texts and
 * unit suffixes after InitializeComponent has created the controls, and the read-only properties
 * expose the six controls to callers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.LoggingTabs
{
    /// <summary>
    /// Page of the logging options that trim, rotate and remove log files.
    /// </summary>
    internal class LoggingTrimTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox useTrimLogFiles;
        private CustomNumeric trimLogFiles;
        private CustomCheckBox logsRotate;
        private CustomNumeric logsRotateMax;
        private CustomCheckBox removeOldFiles;
        private CustomNumeric removeOldFilesNum;

        internal LoggingTrimTab()
        {
            AutoScroll = true;
            InitializeComponent();

            useTrimLogFiles.Text = Language.TrimLogFilesTo;
            // The KB suffix is a fixed string for both size boxes, while the day suffix below
            // comes from Language.
            trimLogFiles.Suffix = " KB";
            logsRotate.Text = Language.SplitLogFilesAt;
            logsRotateMax.Suffix = " KB";
            removeOldFiles.Text = Language.RemoveLogFilesOlderThan;
            removeOldFilesNum.Suffix = " " + Language.Days;
        }

        internal CustomCheckBox UseTrimLogFiles => useTrimLogFiles;
        internal CustomNumeric TrimLogFiles => trimLogFiles;
        internal CustomCheckBox LogsRotate => logsRotate;
        internal CustomNumeric LogsRotateMax => logsRotateMax;
        internal CustomCheckBox RemoveOldFiles => removeOldFiles;
        internal CustomNumeric RemoveOldFilesNum => removeOldFilesNum;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// All three count boxes take 0 to 2147483647 and sit in column 0 spanning both columns, so
        /// each lines up under its checkbox.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            useTrimLogFiles = new CustomCheckBox();
            trimLogFiles = new CustomNumeric();
            logsRotate = new CustomCheckBox();
            logsRotateMax = new CustomNumeric();
            removeOldFiles = new CustomCheckBox();
            removeOldFilesNum = new CustomNumeric();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(useTrimLogFiles, 0, 0);
            tableLayoutPanel1.SetColumnSpan(useTrimLogFiles, 2);
            tableLayoutPanel1.Controls.Add(trimLogFiles, 0, 1);
            tableLayoutPanel1.SetColumnSpan(trimLogFiles, 2);
            tableLayoutPanel1.Controls.Add(logsRotate, 0, 2);
            tableLayoutPanel1.SetColumnSpan(logsRotate, 2);
            tableLayoutPanel1.Controls.Add(logsRotateMax, 0, 3);
            tableLayoutPanel1.SetColumnSpan(logsRotateMax, 2);
            tableLayoutPanel1.Controls.Add(removeOldFiles, 0, 4);
            tableLayoutPanel1.SetColumnSpan(removeOldFiles, 2);
            tableLayoutPanel1.Controls.Add(removeOldFilesNum, 0, 5);
            tableLayoutPanel1.SetColumnSpan(removeOldFilesNum, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 6;
            tableLayoutPanel1.TabIndex = 0;

            useTrimLogFiles.AutoSize = true;
            useTrimLogFiles.Name = "useTrimLogFiles";
            useTrimLogFiles.TabIndex = 0;
            useTrimLogFiles.UseVisualStyleBackColor = true;

            trimLogFiles.Maximum = 2147483647;
            trimLogFiles.Minimum = 0;
            trimLogFiles.Size = new Size(90, 20);
            trimLogFiles.Name = "trimLogFiles";
            trimLogFiles.TabIndex = 1;

            logsRotate.AutoSize = true;
            logsRotate.Name = "logsRotate";
            logsRotate.TabIndex = 2;
            logsRotate.UseVisualStyleBackColor = true;

            logsRotateMax.Maximum = 2147483647;
            logsRotateMax.Minimum = 0;
            logsRotateMax.Size = new Size(90, 20);
            logsRotateMax.Name = "logsRotateMax";
            logsRotateMax.TabIndex = 3;

            removeOldFiles.AutoSize = true;
            removeOldFiles.Name = "removeOldFiles";
            removeOldFiles.TabIndex = 4;
            removeOldFiles.UseVisualStyleBackColor = true;

            removeOldFilesNum.Maximum = 2147483647;
            removeOldFilesNum.Minimum = 0;
            removeOldFilesNum.Size = new Size(90, 20);
            removeOldFilesNum.Name = "removeOldFilesNum";
            removeOldFilesNum.TabIndex = 5;

            Controls.Add(tableLayoutPanel1);
            Name = "LoggingTrimTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
