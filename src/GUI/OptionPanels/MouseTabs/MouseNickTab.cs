/*
 * Builds a scrolling page of three labelled text boxes, holding the commands for a double click on
 * a nick in the nick list, the notify list or a message. The constructor lays out the rows and
 * sets the localized labels. The boxes carry no logic of their own. Outside code loads and saves
 * their text through the three read-only properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.MouseTabs
{
    /// <summary>
    /// Page of the commands run on a double click on a nick.
    /// </summary>
    internal class MouseNickTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TextBoxFix mouseClickNicklist;
        private Label mouseClickNicklistLabel;
        private TextBoxFix mouseClickNotifylist;
        private Label mouseClickNotifylistLabel;
        private TextBoxFix mouseClickMessage;
        private Label mouseClickMessageLabel;

        internal MouseNickTab()
        {
            AutoScroll = true;
            InitializeComponent();

            // Each label shows its localized text with a colon appended.
            mouseClickNicklistLabel.Text = string.Format("{0}:", Language.Nicklist);
            mouseClickNotifylistLabel.Text = string.Format("{0}:", Language.NotifyList);
            mouseClickMessageLabel.Text = string.Format("{0}:", Language.Message);
        }

        /// <summary>
        /// Returns the boxes themselves, so callers read and write Text directly.
        /// </summary>
        internal TextBoxFix MouseClickNicklist => mouseClickNicklist;
        internal TextBoxFix MouseClickNotifylist => mouseClickNotifylist;
        internal TextBoxFix MouseClickMessage => mouseClickMessage;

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
        /// label, then box, down the rows.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            mouseClickNicklist = new TextBoxFix();
            mouseClickNicklistLabel = new Label();
            mouseClickNotifylist = new TextBoxFix();
            mouseClickNotifylistLabel = new Label();
            mouseClickMessage = new TextBoxFix();
            mouseClickMessageLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(mouseClickNicklistLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(mouseClickNicklist, 1, 0);
            tableLayoutPanel1.Controls.Add(mouseClickNotifylistLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(mouseClickNotifylist, 1, 1);
            tableLayoutPanel1.Controls.Add(mouseClickMessageLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(mouseClickMessage, 1, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.TabIndex = 0;

            mouseClickNicklistLabel.Anchor = AnchorStyles.Left;
            mouseClickNicklistLabel.AutoSize = true;
            mouseClickNicklistLabel.Name = "mouseClickNicklistLabel";
            mouseClickNicklistLabel.TabIndex = 0;

            mouseClickNicklist.Size = new Size(260, 20);
            mouseClickNicklist.Name = "mouseClickNicklist";
            mouseClickNicklist.TabIndex = 1;

            mouseClickNotifylistLabel.Anchor = AnchorStyles.Left;
            mouseClickNotifylistLabel.AutoSize = true;
            mouseClickNotifylistLabel.Name = "mouseClickNotifylistLabel";
            mouseClickNotifylistLabel.TabIndex = 2;

            mouseClickNotifylist.Size = new Size(260, 20);
            mouseClickNotifylist.Name = "mouseClickNotifylist";
            mouseClickNotifylist.TabIndex = 3;

            mouseClickMessageLabel.Anchor = AnchorStyles.Left;
            mouseClickMessageLabel.AutoSize = true;
            mouseClickMessageLabel.Name = "mouseClickMessageLabel";
            mouseClickMessageLabel.TabIndex = 4;

            mouseClickMessage.Size = new Size(260, 20);
            mouseClickMessage.Name = "mouseClickMessage";
            mouseClickMessage.TabIndex = 5;

            Controls.Add(tableLayoutPanel1);
            Name = "MouseNickTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
