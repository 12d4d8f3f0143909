/*
 * Builds a page of six labelled number fields for how many lines the server, channel, private,
 * notice, highlight and URL panels keep. Each row has its label in column 0 and its field in
 * column 1. The properties pass the fields to other code, which reads and sets their values.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.MonitorPanelsTabs
{
    /// <summary>
    /// Page of the number of lines each monitor panel keeps.
    /// </summary>
    internal class MonitorPanelsBufferTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomNumeric serverBuffer;
        private Label serverBufferLabel;
        private CustomNumeric channelBuffer;
        private Label channelBufferLabel;
        private CustomNumeric privateBuffer;
        private Label privateBufferLabel;
        private CustomNumeric noticeBuffer;
        private Label noticeBufferLabel;
        private CustomNumeric highlightBuffer;
        private Label highlightBufferLabel;
        private CustomNumeric urlBuffer;
        private Label urlBufferLabel;

        internal MonitorPanelsBufferTab()
        {
            AutoScroll = true;
            InitializeComponent();

            serverBufferLabel.Text = string.Format("{0}:", Language.ServerBuffer);
            // Every suffix is a space followed by the localized word for lines. It is set only
            // after InitializeComponent has made the fields.
            serverBuffer.Suffix = " " + Language.Lines;
            channelBufferLabel.Text = string.Format("{0}:", Language.ChannelBuffer);
            channelBuffer.Suffix = " " + Language.Lines;
            privateBufferLabel.Text = string.Format("{0}:", Language.PrivateBuffer);
            privateBuffer.Suffix = " " + Language.Lines;
            noticeBufferLabel.Text = string.Format("{0}:", Language.NoticeBuffer);
            noticeBuffer.Suffix = " " + Language.Lines;
            highlightBufferLabel.Text = string.Format("{0}:", Language.HighlightsBuffer);
            highlightBuffer.Suffix = " " + Language.Lines;
            urlBufferLabel.Text = string.Format("{0}:", Language.UrlBuffer);
            urlBuffer.Suffix = " " + Language.Lines;
        }

        internal CustomNumeric ServerBuffer => serverBuffer;
        internal CustomNumeric ChannelBuffer => channelBuffer;
        internal CustomNumeric PrivateBuffer => privateBuffer;
        internal CustomNumeric NoticeBuffer => noticeBuffer;
        internal CustomNumeric HighlightBuffer => highlightBuffer;
        internal CustomNumeric UrlBuffer => urlBuffer;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// All six fields run from 0 to 2147483647, the largest int, so any non-negative int is
        /// allowed. TabIndex runs from 0 to 11 in row order, with each label before its field.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            serverBuffer = new CustomNumeric();
            serverBufferLabel = new Label();
            channelBuffer = new CustomNumeric();
            channelBufferLabel = new Label();
            privateBuffer = new CustomNumeric();
            privateBufferLabel = new Label();
            noticeBuffer = new CustomNumeric();
            noticeBufferLabel = new Label();
            highlightBuffer = new CustomNumeric();
            highlightBufferLabel = new Label();
            urlBuffer = new CustomNumeric();
            urlBufferLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(serverBufferLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(serverBuffer, 1, 0);
            tableLayoutPanel1.Controls.Add(channelBufferLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(channelBuffer, 1, 1);
            tableLayoutPanel1.Controls.Add(privateBufferLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(privateBuffer, 1, 2);
            tableLayoutPanel1.Controls.Add(noticeBufferLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(noticeBuffer, 1, 3);
            tableLayoutPanel1.Controls.Add(highlightBufferLabel, 0, 4);
            tableLayoutPanel1.Controls.Add(highlightBuffer, 1, 4);
            tableLayoutPanel1.Controls.Add(urlBufferLabel, 0, 5);
            tableLayoutPanel1.Controls.Add(urlBuffer, 1, 5);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 6;
            tableLayoutPanel1.TabIndex = 0;

            serverBufferLabel.Anchor = AnchorStyles.Left;
            serverBufferLabel.AutoSize = true;
            serverBufferLabel.Name = "serverBufferLabel";
            serverBufferLabel.TabIndex = 0;

            serverBuffer.Maximum = 2147483647;
            serverBuffer.Minimum = 0;
            serverBuffer.Size = new Size(90, 20);
            serverBuffer.Name = "serverBuffer";
            serverBuffer.TabIndex = 1;

            channelBufferLabel.Anchor = AnchorStyles.Left;
            channelBufferLabel.AutoSize = true;
            channelBufferLabel.Name = "channelBufferLabel";
            channelBufferLabel.TabIndex = 2;

            channelBuffer.Maximum = 2147483647;
            channelBuffer.Minimum = 0;
            channelBuffer.Size = new Size(90, 20);
            channelBuffer.Name = "channelBuffer";
            channelBuffer.TabIndex = 3;

            privateBufferLabel.Anchor = AnchorStyles.Left;
            privateBufferLabel.AutoSize = true;
            privateBufferLabel.Name = "privateBufferLabel";
            privateBufferLabel.TabIndex = 4;

            privateBuffer.Maximum = 2147483647;
            privateBuffer.Minimum = 0;
            privateBuffer.Size = new Size(90, 20);
            privateBuffer.Name = "privateBuffer";
            privateBuffer.TabIndex = 5;

            noticeBufferLabel.Anchor = AnchorStyles.Left;
            noticeBufferLabel.AutoSize = true;
            noticeBufferLabel.Name = "noticeBufferLabel";
            noticeBufferLabel.TabIndex = 6;

            noticeBuffer.Maximum = 2147483647;
            noticeBuffer.Minimum = 0;
            noticeBuffer.Size = new Size(90, 20);
            noticeBuffer.Name = "noticeBuffer";
            noticeBuffer.TabIndex = 7;

            highlightBufferLabel.Anchor = AnchorStyles.Left;
            highlightBufferLabel.AutoSize = true;
            highlightBufferLabel.Name = "highlightBufferLabel";
            highlightBufferLabel.TabIndex = 8;

            highlightBuffer.Maximum = 2147483647;
            highlightBuffer.Minimum = 0;
            highlightBuffer.Size = new Size(90, 20);
            highlightBuffer.Name = "highlightBuffer";
            highlightBuffer.TabIndex = 9;

            urlBufferLabel.Anchor = AnchorStyles.Left;
            urlBufferLabel.AutoSize = true;
            urlBufferLabel.Name = "urlBufferLabel";
            urlBufferLabel.TabIndex = 10;

            urlBuffer.Maximum = 2147483647;
            urlBuffer.Minimum = 0;
            urlBuffer.Size = new Size(90, 20);
            urlBuffer.Name = "urlBuffer";
            urlBuffer.TabIndex = 11;

            Controls.Add(tableLayoutPanel1);
            Name = "MonitorPanelsBufferTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
