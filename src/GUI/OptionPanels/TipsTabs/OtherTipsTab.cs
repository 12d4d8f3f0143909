/*
 * Sets up an options tab of ten check boxes for other events and a copy-text option, placed in a
 * table grid and captioned from Language strings once InitializeComponent has created them. As in
 * the other tips tabs, the boxes are reached through read-only properties, and their Checked state
 * is read and written outside this class.
 */
namespace ZensaLix.GUI.OptionPanels.TipsTabs {
    using GUI.Controls.NewTabControl;
    using System.Drawing;
    using System.Windows.Forms;

    internal class OtherTipsTab : Tab {
        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tableLayoutPanel3;
        private Controls.CustomCheckBox otherNotice;
        private Controls.CustomCheckBox otherSend;
        private Controls.CustomCheckBox otherInvite;
        private Controls.CustomCheckBox otherConnect;
        private Controls.CustomCheckBox otherGet;
        private Controls.CustomCheckBox otherAway;
        private Controls.CustomCheckBox otherNotify;
        private Controls.CustomCheckBox otherChat;
        private Controls.CustomCheckBox otherList;
        private Controls.CustomCheckBox copyText;

        internal OtherTipsTab() {
            // AutoScroll shows scroll bars when the tab is smaller than the table, which is about
            // 389 by 61 pixels.
            this.AutoScroll = true;
            this.InitializeComponent();
            this.otherNotice.Text = Language.Notice;
            this.otherSend.Text = Language.DccSend;
            this.otherInvite.Text = Language.Invite;
            this.otherConnect.Text = Language.Connect;
            this.otherGet.Text = Language.DccGet;
            this.otherAway.Text = Language.Away;
            this.otherNotify.Text = Language.Notify;
            this.otherChat.Text = Language.DccChat;
            this.otherList.Text = Language.List;
            this.copyText.Text = Language.CopyText;
        }

        internal Controls.CustomCheckBox OtherNotice => this.otherNotice;
        internal Controls.CustomCheckBox OtherSend => this.otherSend;
        internal Controls.CustomCheckBox OtherInvite => this.otherInvite;
        internal Controls.CustomCheckBox OtherConnect => this.otherConnect;
        internal Controls.CustomCheckBox OtherGet => this.otherGet;
        internal Controls.CustomCheckBox OtherAway => this.otherAway;
        internal Controls.CustomCheckBox OtherNotify => this.otherNotify;
        internal Controls.CustomCheckBox OtherChat => this.otherChat;
        internal Controls.CustomCheckBox OtherList => this.otherList;
        internal Controls.CustomCheckBox CopyText => this.copyText;

        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the boxes in a four-column, three-row grid: row 0 holds connect, send, invite and
        /// copy text; row 1 holds notice, get and away; row 2 holds notify, chat and list. TabIndex
        /// values 0 to 9 follow that row order, so copy text is reached fourth, after invite.
        /// </summary>
        private void InitializeComponent() {
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.otherNotice = new Controls.CustomCheckBox();
            this.otherSend = new Controls.CustomCheckBox();
            this.otherInvite = new Controls.CustomCheckBox();
            this.otherConnect = new Controls.CustomCheckBox();
            this.otherGet = new Controls.CustomCheckBox();
            this.otherAway = new Controls.CustomCheckBox();
            this.otherNotify = new Controls.CustomCheckBox();
            this.otherChat = new Controls.CustomCheckBox();
            this.otherList = new Controls.CustomCheckBox();
            this.copyText = new Controls.CustomCheckBox();
            this.tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();

            this.tableLayoutPanel3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanel3.AutoSize = true;
            this.tableLayoutPanel3.ColumnCount = 4;
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel3.Controls.Add(this.otherNotice, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.otherSend, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.otherInvite, 2, 0);
            this.tableLayoutPanel3.Controls.Add(this.otherConnect, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.otherGet, 1, 1);
            this.tableLayoutPanel3.Controls.Add(this.otherAway, 2, 1);
            this.tableLayoutPanel3.Controls.Add(this.otherNotify, 0, 2);
            this.tableLayoutPanel3.Controls.Add(this.otherChat, 1, 2);
            this.tableLayoutPanel3.Controls.Add(this.otherList, 2, 2);
            this.tableLayoutPanel3.Controls.Add(this.copyText, 3, 0);
            this.tableLayoutPanel3.Location = new Point(0, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 3;
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel3.Size = new Size(389, 61);
            this.tableLayoutPanel3.TabIndex = 0;

            this.otherNotice.AutoSize = true;
            this.otherNotice.Location = new Point(3, 23);
            this.otherNotice.Name = "otherNotice";
            this.otherNotice.Size = new Size(15, 14);
            this.otherNotice.TabIndex = 4;
            this.otherNotice.UseVisualStyleBackColor = true;

            this.otherSend.AutoSize = true;
            this.otherSend.Location = new Point(24, 3);
            this.otherSend.Name = "otherSend";
            this.otherSend.Size = new Size(15, 14);
            this.otherSend.TabIndex = 1;
            this.otherSend.UseVisualStyleBackColor = true;

            this.otherInvite.AutoSize = true;
            this.otherInvite.Location = new Point(45, 3);
            this.otherInvite.Name = "otherInvite";
            this.otherInvite.Size = new Size(15, 14);
            this.otherInvite.TabIndex = 2;
            this.otherInvite.UseVisualStyleBackColor = true;

            this.otherConnect.AutoSize = true;
            this.otherConnect.Location = new Point(3, 3);
            this.otherConnect.Name = "otherConnect";
            this.otherConnect.Size = new Size(15, 14);
            this.otherConnect.TabIndex = 0;
            this.otherConnect.UseVisualStyleBackColor = true;

            this.otherGet.AutoSize = true;
            this.otherGet.Location = new Point(24, 23);
            this.otherGet.Name = "otherGet";
            this.otherGet.Size = new Size(15, 14);
            this.otherGet.TabIndex = 5;
            this.otherGet.UseVisualStyleBackColor = true;

            this.otherAway.AutoSize = true;
            this.otherAway.Location = new Point(45, 23);
            this.otherAway.Name = "otherAway";
            this.otherAway.Size = new Size(15, 14);
            this.otherAway.TabIndex = 6;
            this.otherAway.UseVisualStyleBackColor = true;

            this.otherNotify.AutoSize = true;
            this.otherNotify.Location = new Point(3, 43);
            this.otherNotify.Name = "otherNotify";
            this.otherNotify.Size = new Size(15, 14);
            this.otherNotify.TabIndex = 7;
            this.otherNotify.UseVisualStyleBackColor = true;

            this.otherChat.AutoSize = true;
            this.otherChat.Location = new Point(24, 43);
            this.otherChat.Name = "otherChat";
            this.otherChat.Size = new Size(15, 14);
            this.otherChat.TabIndex = 8;
            this.otherChat.UseVisualStyleBackColor = true;

            this.otherList.AutoSize = true;
            this.otherList.Location = new Point(45, 43);
            this.otherList.Name = "otherList";
            this.otherList.Size = new Size(15, 14);
            this.otherList.TabIndex = 9;
            this.otherList.UseVisualStyleBackColor = true;

            this.copyText.AutoSize = true;
            this.copyText.Location = new Point(66, 3);
            this.copyText.Name = "copyText";
            this.copyText.Size = new Size(15, 14);
            this.copyText.TabIndex = 3;
            this.copyText.UseVisualStyleBackColor = true;

            this.Controls.Add(this.tableLayoutPanel3);
            this.Name = "OtherTipsTab";
            this.Size = new Size(395, 68);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
