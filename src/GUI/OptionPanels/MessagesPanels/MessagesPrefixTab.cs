/*
 * Builds the page where the prefix texts for system, user, emote and ctcp lines are entered.
 * InitializeComponent puts four label and text box pairs in a two column table, one pair per row.
 * The constructor then sets the label texts, each ending in a colon. The properties expose the
 * text boxes for reading and writing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.MessagesPanels
{
    /// <summary>
    /// Page of the prefixes put before system, user, emote and ctcp lines.
    /// </summary>
    internal class MessagesPrefixTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TextBoxFix prefixSys;
        private Label prefixSysLabel;
        private TextBoxFix prefixUser;
        private Label prefixUserLabel;
        private TextBoxFix prefixEmote;
        private Label prefixEmoteLabel;
        private TextBoxFix prefixCtcp;
        private Label prefixCtcpLabel;

        internal MessagesPrefixTab()
        {
            AutoScroll = true;
            InitializeComponent();

            prefixSysLabel.Text = string.Format("{0}:", Language.System);
            prefixUserLabel.Text = string.Format("{0}:", Language.User);
            prefixEmoteLabel.Text = string.Format("{0}:", Language.Emote);
            prefixCtcpLabel.Text = string.Format("{0}:", Language.Ctcp);
        }

        internal TextBoxFix PrefixSys => prefixSys;
        internal TextBoxFix PrefixUser => prefixUser;
        internal TextBoxFix PrefixEmote => prefixEmote;
        internal TextBoxFix PrefixCtcp => prefixCtcp;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Tab order runs label then box down the rows, from 0 to 7, and each text box is 260
        /// pixels wide.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            prefixSys = new TextBoxFix();
            prefixSysLabel = new Label();
            prefixUser = new TextBoxFix();
            prefixUserLabel = new Label();
            prefixEmote = new TextBoxFix();
            prefixEmoteLabel = new Label();
            prefixCtcp = new TextBoxFix();
            prefixCtcpLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(prefixSysLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(prefixSys, 1, 0);
            tableLayoutPanel1.Controls.Add(prefixUserLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(prefixUser, 1, 1);
            tableLayoutPanel1.Controls.Add(prefixEmoteLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(prefixEmote, 1, 2);
            tableLayoutPanel1.Controls.Add(prefixCtcpLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(prefixCtcp, 1, 3);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.TabIndex = 0;

            prefixSysLabel.Anchor = AnchorStyles.Left;
            prefixSysLabel.AutoSize = true;
            prefixSysLabel.Name = "prefixSysLabel";
            prefixSysLabel.TabIndex = 0;

            prefixSys.Size = new Size(260, 20);
            prefixSys.Name = "prefixSys";
            prefixSys.TabIndex = 1;

            prefixUserLabel.Anchor = AnchorStyles.Left;
            prefixUserLabel.AutoSize = true;
            prefixUserLabel.Name = "prefixUserLabel";
            prefixUserLabel.TabIndex = 2;

            prefixUser.Size = new Size(260, 20);
            prefixUser.Name = "prefixUser";
            prefixUser.TabIndex = 3;

            prefixEmoteLabel.Anchor = AnchorStyles.Left;
            prefixEmoteLabel.AutoSize = true;
            prefixEmoteLabel.Name = "prefixEmoteLabel";
            prefixEmoteLabel.TabIndex = 4;

            prefixEmote.Size = new Size(260, 20);
            prefixEmote.Name = "prefixEmote";
            prefixEmote.TabIndex = 5;

            prefixCtcpLabel.Anchor = AnchorStyles.Left;
            prefixCtcpLabel.AutoSize = true;
            prefixCtcpLabel.Name = "prefixCtcpLabel";
            prefixCtcpLabel.TabIndex = 6;

            prefixCtcp.Size = new Size(260, 20);
            prefixCtcp.Name = "prefixCtcp";
            prefixCtcp.TabIndex = 7;

            Controls.Add(tableLayoutPanel1);
            Name = "MessagesPrefixTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
