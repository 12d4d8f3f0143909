/*
 * Builds an options page with two label-and-combo rows, private notices and private CTCPs, in a
 * two-column table. The constructor creates the controls first, then fills the labels and the two
 * choices of each combo from Language; the owner reads and sets the selections through the two
 * properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.EventsTabs
{
    /// <summary>
    /// Page of the events options: one combo per event picks the window its messages go to.
    /// Index 0 shows the event in the active window and 1 in the server window.
    /// </summary>
    internal class PrivateEventsTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox eventsPrivateNotice;
        private Label eventsPrivateNoticeLabel;
        private CustomComboBox eventsPrivateCtcp;
        private Label eventsPrivateCtcpLabel;

        internal PrivateEventsTab()
        {
            AutoScroll = true;
            // Must run before the lines below, which use the controls it creates.
            InitializeComponent();

            eventsPrivateNoticeLabel.Text = string.Format("{0}:", Language.Notices);
            // Items are added in index order, active window first, so the owner's stored index
            // depends on this order.
            eventsPrivateNotice.Items.Add(Language.ActiveWindow);
            eventsPrivateNotice.Items.Add(Language.StatusWindow);
            eventsPrivateCtcpLabel.Text = string.Format("{0}:", Language.Ctcps);
            eventsPrivateCtcp.Items.Add(Language.ActiveWindow);
            eventsPrivateCtcp.Items.Add(Language.StatusWindow);
        }

        /// <summary>
        /// No selection is set here; the owner is expected to choose the index after building the
        /// page.
        /// </summary>
        internal CustomComboBox EventsPrivateNotice => eventsPrivateNotice;
        internal CustomComboBox EventsPrivateCtcp => eventsPrivateCtcp;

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
            eventsPrivateNotice = new CustomComboBox();
            eventsPrivateNoticeLabel = new Label();
            eventsPrivateCtcp = new CustomComboBox();
            eventsPrivateCtcpLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(eventsPrivateNoticeLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(eventsPrivateNotice, 1, 0);
            tableLayoutPanel1.Controls.Add(eventsPrivateCtcpLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(eventsPrivateCtcp, 1, 1);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.TabIndex = 0;

            eventsPrivateNoticeLabel.Anchor = AnchorStyles.Left;
            eventsPrivateNoticeLabel.AutoSize = true;
            eventsPrivateNoticeLabel.Name = "eventsPrivateNoticeLabel";
            eventsPrivateNoticeLabel.TabIndex = 0;

            eventsPrivateNotice.DropDownStyle = ComboBoxStyle.DropDownList;
            eventsPrivateNotice.FormattingEnabled = true;
            eventsPrivateNotice.Size = new Size(220, 21);
            eventsPrivateNotice.Name = "eventsPrivateNotice";
            eventsPrivateNotice.TabIndex = 1;

            eventsPrivateCtcpLabel.Anchor = AnchorStyles.Left;
            eventsPrivateCtcpLabel.AutoSize = true;
            eventsPrivateCtcpLabel.Name = "eventsPrivateCtcpLabel";
            eventsPrivateCtcpLabel.TabIndex = 2;

            eventsPrivateCtcp.DropDownStyle = ComboBoxStyle.DropDownList;
            eventsPrivateCtcp.FormattingEnabled = true;
            eventsPrivateCtcp.Size = new Size(220, 21);
            eventsPrivateCtcp.Name = "eventsPrivateCtcp";
            eventsPrivateCtcp.TabIndex = 3;

            Controls.Add(tableLayoutPanel1);
            Name = "PrivateEventsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
