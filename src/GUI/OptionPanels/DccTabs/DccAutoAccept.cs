/*
 * Builds the DCC auto accept settings page: three drop-down lists and a multiline host list in a
 * five-row, two-column table, exposed through properties for the owner to read and set. The
 * constructor fills the items in an order that fixes the index meanings in the class summary. It
 * also wires one handler that enables the host box only for the choice that uses it. The host box
 * and its label span both columns, so the list gets the full width.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.DccTabs
{
    /// <summary>
    /// Page of the DCC auto accept options. CustomComboBox index 0 shows the get dialog, 1 ignores,
    /// 2 accepts every file and 3 accepts files from the listed hosts only; CustomComboBox2 index 0
    /// shows the chat dialog, 1 ignores and 2 accepts; DccExists index 0 asks, 1 resumes and 2
    /// overwrites.
    /// </summary>
    internal class DccAutoAccept : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox customComboBox;
        private Label customComboBoxLabel;
        private TextBoxFix dccHosts;
        private Label dccHostsLabel;
        private CustomComboBox customComboBox2;
        private Label customComboBox2Label;
        private CustomComboBox dccExists;
        private Label dccExistsLabel;

        internal DccAutoAccept()
        {
            AutoScroll = true;
            // Must run before the lines below, because the labels and combos are created inside
            // it.
            InitializeComponent();

            customComboBoxLabel.Text = string.Format("{0}:", Language.OnGetRequest);
            customComboBox.Items.Add(Language.ShowGetDialog);
            customComboBox.Items.Add(Language.Ignore);
            customComboBox.Items.Add(Language.AutoAcceptTransfers);
            // The fourth entry sits at index 3, which is the value the selection handler below
            // tests. Moving it breaks the link between this choice and the host box.
            customComboBox.Items.Add(Language.AutoAcceptOnlyFromHost);
            dccHostsLabel.Text = string.Format("{0}:", Language.Hosts);
            customComboBox2Label.Text = string.Format("{0}:", Language.OnChatRequest);
            // This list has three entries, so its indexes run from 0 to 2.
            customComboBox2.Items.Add(Language.ShowChatDialog);
            customComboBox2.Items.Add(Language.Ignore);
            customComboBox2.Items.Add(Language.AutoAcceptChats);
            dccExistsLabel.Text = string.Format("{0}:", Language.IfFileExists);
            dccExists.Items.Add(Language.Ask);
            dccExists.Items.Add(Language.Resume);
            dccExists.Items.Add(Language.Overwrite);

            // The host list is only read when files are accepted from the listed hosts.
            customComboBox.SelectedIndexChanged += (a, b) => dccHosts.Enabled = customComboBox.SelectedIndex == 3;
        }

        /// <summary>
        /// The controls themselves are exposed so the owner can read and set SelectedIndex and the
        /// host text directly.
        /// </summary>
        internal CustomComboBox CustomComboBox => customComboBox;
        internal TextBoxFix DccHosts => dccHosts;
        internal CustomComboBox CustomComboBox2 => customComboBox2;
        internal CustomComboBox DccExists => dccExists;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The host box has a row of its own (row 2), below its label in row 1, and both span the
        /// two columns. It is multiline with both scroll bars and no word wrap, so each host stays
        /// on one line.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            customComboBox = new CustomComboBox();
            customComboBoxLabel = new Label();
            dccHosts = new TextBoxFix();
            dccHostsLabel = new Label();
            customComboBox2 = new CustomComboBox();
            customComboBox2Label = new Label();
            dccExists = new CustomComboBox();
            dccExistsLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(customComboBoxLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(customComboBox, 1, 0);
            tableLayoutPanel1.Controls.Add(dccHostsLabel, 0, 1);
            tableLayoutPanel1.SetColumnSpan(dccHostsLabel, 2);
            tableLayoutPanel1.Controls.Add(dccHosts, 0, 2);
            tableLayoutPanel1.SetColumnSpan(dccHosts, 2);
            tableLayoutPanel1.Controls.Add(customComboBox2Label, 0, 3);
            tableLayoutPanel1.Controls.Add(customComboBox2, 1, 3);
            tableLayoutPanel1.Controls.Add(dccExistsLabel, 0, 4);
            tableLayoutPanel1.Controls.Add(dccExists, 1, 4);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 5;
            tableLayoutPanel1.TabIndex = 0;

            customComboBoxLabel.Anchor = AnchorStyles.Left;
            customComboBoxLabel.AutoSize = true;
            customComboBoxLabel.Name = "customComboBoxLabel";
            customComboBoxLabel.TabIndex = 0;

            customComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            customComboBox.FormattingEnabled = true;
            customComboBox.Size = new Size(220, 21);
            customComboBox.Name = "customComboBox";
            customComboBox.TabIndex = 1;

            dccHostsLabel.Anchor = AnchorStyles.Left;
            dccHostsLabel.AutoSize = true;
            dccHostsLabel.Name = "dccHostsLabel";
            dccHostsLabel.TabIndex = 2;

            dccHosts.Multiline = true;
            dccHosts.ScrollBars = ScrollBars.Both;
            dccHosts.WordWrap = false;
            dccHosts.Size = new Size(360, 100);
            dccHosts.Name = "dccHosts";
            dccHosts.TabIndex = 3;

            customComboBox2Label.Anchor = AnchorStyles.Left;
            customComboBox2Label.AutoSize = true;
            customComboBox2Label.Name = "customComboBox2Label";
            customComboBox2Label.TabIndex = 4;

            customComboBox2.DropDownStyle = ComboBoxStyle.DropDownList;
            customComboBox2.FormattingEnabled = true;
            customComboBox2.Size = new Size(220, 21);
            customComboBox2.Name = "customComboBox2";
            customComboBox2.TabIndex = 5;

            dccExistsLabel.Anchor = AnchorStyles.Left;
            dccExistsLabel.AutoSize = true;
            dccExistsLabel.Name = "dccExistsLabel";
            dccExistsLabel.TabIndex = 6;

            dccExists.DropDownStyle = ComboBoxStyle.DropDownList;
            dccExists.FormattingEnabled = true;
            dccExists.Size = new Size(220, 21);
            dccExists.Name = "dccExists";
            dccExists.TabIndex = 7;

            Controls.Add(tableLayoutPanel1);
            Name = "DccAutoAccept";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
