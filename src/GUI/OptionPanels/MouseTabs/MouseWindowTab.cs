/*
 * Builds a scrolling page of three labelled text boxes, holding the commands for a double click in
 * a server, channel or private window. The constructor lays out the rows and sets the localized
 * labels. Outside code loads and saves the commands through the three read-only properties, which
 * return the boxes themselves.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.MouseTabs
{
    /// <summary>
    /// Page of the commands run on a double click in a window.
    /// </summary>
    internal class MouseWindowTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TextBoxFix mouseClickServer;
        private Label mouseClickServerLabel;
        private TextBoxFix mouseClickChannel;
        private Label mouseClickChannelLabel;
        private TextBoxFix mouseClickPrivate;
        private Label mouseClickPrivateLabel;

        internal MouseWindowTab()
        {
            AutoScroll = true;
            InitializeComponent();

            // Each label shows its localized text with a colon appended.
            mouseClickServerLabel.Text = string.Format("{0}:", Language.Server);
            mouseClickChannelLabel.Text = string.Format("{0}:", Language.Channel);
            mouseClickPrivateLabel.Text = string.Format("{0}:", Language.Private);
        }

        internal TextBoxFix MouseClickServer => mouseClickServer;
        internal TextBoxFix MouseClickChannel => mouseClickChannel;
        internal TextBoxFix MouseClickPrivate => mouseClickPrivate;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each label sits in column 0 and its box in column 1 of the same row. TabIndex alternates
        /// label, then box, from top to bottom.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            mouseClickServer = new TextBoxFix();
            mouseClickServerLabel = new Label();
            mouseClickChannel = new TextBoxFix();
            mouseClickChannelLabel = new Label();
            mouseClickPrivate = new TextBoxFix();
            mouseClickPrivateLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(mouseClickServerLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(mouseClickServer, 1, 0);
            tableLayoutPanel1.Controls.Add(mouseClickChannelLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(mouseClickChannel, 1, 1);
            tableLayoutPanel1.Controls.Add(mouseClickPrivateLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(mouseClickPrivate, 1, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.TabIndex = 0;

            mouseClickServerLabel.Anchor = AnchorStyles.Left;
            mouseClickServerLabel.AutoSize = true;
            mouseClickServerLabel.Name = "mouseClickServerLabel";
            mouseClickServerLabel.TabIndex = 0;

            mouseClickServer.Size = new Size(260, 20);
            mouseClickServer.Name = "mouseClickServer";
            mouseClickServer.TabIndex = 1;

            mouseClickChannelLabel.Anchor = AnchorStyles.Left;
            mouseClickChannelLabel.AutoSize = true;
            mouseClickChannelLabel.Name = "mouseClickChannelLabel";
            mouseClickChannelLabel.TabIndex = 2;

            mouseClickChannel.Size = new Size(260, 20);
            mouseClickChannel.Name = "mouseClickChannel";
            mouseClickChannel.TabIndex = 3;

            mouseClickPrivateLabel.Anchor = AnchorStyles.Left;
            mouseClickPrivateLabel.AutoSize = true;
            mouseClickPrivateLabel.Name = "mouseClickPrivateLabel";
            mouseClickPrivateLabel.TabIndex = 4;

            mouseClickPrivate.Size = new Size(260, 20);
            mouseClickPrivate.Name = "mouseClickPrivate";
            mouseClickPrivate.TabIndex = 5;

            Controls.Add(tableLayoutPanel1);
            Name = "MouseWindowTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
