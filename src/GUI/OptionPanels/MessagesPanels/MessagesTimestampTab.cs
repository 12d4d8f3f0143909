/*
 * Builds an options page with a checkbox that turns timestamps on and a text box for their format,
 * laid out in a two-column table. Other code reads and sets both controls through the two
 * properties, and the page keeps no value of its own.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.MessagesPanels
{
    /// <summary>
    /// Page of the timestamp options.
    /// </summary>
    internal class MessagesTimestampTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox useTimestamp;
        private TextBoxFix timestamp;
        private Label timestampLabel;

        internal MessagesTimestampTab()
        {
            AutoScroll = true;
            // Creates the controls first so the localized texts below have objects to go on; the
            // label text gets a colon after the word.
            InitializeComponent();

            useTimestamp.Text = Language.UseTimestamp;
            timestampLabel.Text = string.Format("{0}:", Language.Format);
        }

        internal CustomCheckBox UseTimestamp => useTimestamp;
        internal TextBoxFix Timestamp => timestamp;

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
            useTimestamp = new CustomCheckBox();
            timestamp = new TextBoxFix();
            timestampLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(useTimestamp, 0, 0);
            tableLayoutPanel1.SetColumnSpan(useTimestamp, 2);
            tableLayoutPanel1.Controls.Add(timestampLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(timestamp, 1, 1);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.TabIndex = 0;

            useTimestamp.AutoSize = true;
            useTimestamp.Name = "useTimestamp";
            useTimestamp.TabIndex = 0;
            useTimestamp.UseVisualStyleBackColor = true;

            timestampLabel.Anchor = AnchorStyles.Left;
            timestampLabel.AutoSize = true;
            timestampLabel.Name = "timestampLabel";
            timestampLabel.TabIndex = 1;

            timestamp.Size = new Size(260, 20);
            timestamp.Name = "timestamp";
            timestamp.TabIndex = 2;

            Controls.Add(tableLayoutPanel1);
            Name = "MessagesTimestampTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
