/*
 * Builds the DCC download settings page: a folder text box, a buffer-size list and three check
 * boxes in a five-row table, exposed through properties for the owner to read and set. Labels and
 * list entries are filled after InitializeComponent creates the controls. No buffer entry is
 * selected here.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.DccTabs
{
    /// <summary>
    /// Page of the DCC get options: download folder, buffer and transfer behaviour.
    /// </summary>
    internal class DccGet : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TextBoxFix dccPath;
        private Label dccPathLabel;
        private CustomComboBox getBuffer;
        private Label getBufferLabel;
        private CustomCheckBox useFastGet;
        private CustomCheckBox preventSleep;
        private CustomCheckBox taskbarProgress;

        internal DccGet()
        {
            AutoScroll = true;
            InitializeComponent();

            dccPathLabel.Text = string.Format("{0}:", Language.DownloadFolder);
            getBufferLabel.Text = string.Format("{0}:", Language.Buffer);
            // Index k is a buffer of 512 << k bytes, as on the send tab.
            for (var i = 512; i < 65537; i *= 2)
            {
                // Doubling from 512 while below 65537 gives eight entries, 512, 1024, … 65536, so
                // index 7 is 65536. The bound of 65537 is what keeps 65536 itself in the list.
                getBuffer.Items.Add(i + " bytes");
            }
            // Check boxes carry their own text, so unlike the text box and the list they have no
            // separate label and no colon.
            useFastGet.Text = Language.UseFastGet;
            preventSleep.Text = Language.PreventSleepFileTransfers;
            taskbarProgress.Text = Language.ShowProgressInTaskbar;
        }

        internal TextBoxFix DccPath => dccPath;
        internal CustomComboBox GetBuffer => getBuffer;
        internal CustomCheckBox UseFastGet => useFastGet;
        internal CustomCheckBox PreventSleep => preventSleep;
        internal CustomCheckBox TaskbarProgress => taskbarProgress;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The three check boxes each span both columns in rows 2 to 4, because their text replaces
        /// the label column.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            dccPath = new TextBoxFix();
            dccPathLabel = new Label();
            getBuffer = new CustomComboBox();
            getBufferLabel = new Label();
            useFastGet = new CustomCheckBox();
            preventSleep = new CustomCheckBox();
            taskbarProgress = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(dccPathLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(dccPath, 1, 0);
            tableLayoutPanel1.Controls.Add(getBufferLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(getBuffer, 1, 1);
            tableLayoutPanel1.Controls.Add(useFastGet, 0, 2);
            tableLayoutPanel1.SetColumnSpan(useFastGet, 2);
            tableLayoutPanel1.Controls.Add(preventSleep, 0, 3);
            tableLayoutPanel1.SetColumnSpan(preventSleep, 2);
            tableLayoutPanel1.Controls.Add(taskbarProgress, 0, 4);
            tableLayoutPanel1.SetColumnSpan(taskbarProgress, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 5;
            tableLayoutPanel1.TabIndex = 0;

            dccPathLabel.Anchor = AnchorStyles.Left;
            dccPathLabel.AutoSize = true;
            dccPathLabel.Name = "dccPathLabel";
            dccPathLabel.TabIndex = 0;

            dccPath.Size = new Size(260, 20);
            dccPath.Name = "dccPath";
            dccPath.TabIndex = 1;

            getBufferLabel.Anchor = AnchorStyles.Left;
            getBufferLabel.AutoSize = true;
            getBufferLabel.Name = "getBufferLabel";
            getBufferLabel.TabIndex = 2;

            getBuffer.DropDownStyle = ComboBoxStyle.DropDownList;
            getBuffer.FormattingEnabled = true;
            getBuffer.Size = new Size(220, 21);
            getBuffer.Name = "getBuffer";
            getBuffer.TabIndex = 3;

            useFastGet.AutoSize = true;
            useFastGet.Name = "useFastGet";
            useFastGet.TabIndex = 4;
            useFastGet.UseVisualStyleBackColor = true;

            preventSleep.AutoSize = true;
            preventSleep.Name = "preventSleep";
            preventSleep.TabIndex = 5;
            preventSleep.UseVisualStyleBackColor = true;

            taskbarProgress.AutoSize = true;
            taskbarProgress.Name = "taskbarProgress";
            taskbarProgress.TabIndex = 6;
            taskbarProgress.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "DccGet";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
