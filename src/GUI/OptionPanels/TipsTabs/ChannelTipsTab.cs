/*
 * Sets up an options tab of ten check boxes for channel events, laid out in a table grid and
 * captioned from Language strings. The constructor runs InitializeComponent first, because the
 * check box fields stay null until it creates them. The boxes are exposed only through read-only
 * properties, so other code reads and writes their Checked state and this class never touches it.
 */
namespace ZensaLix.GUI.OptionPanels.TipsTabs {
    using GUI.Controls.NewTabControl;
    using System.Drawing;
    using System.Windows.Forms;

    internal class ChannelTipsTab : Tab {
        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private Controls.CustomCheckBox channelNotice;
        private Controls.CustomCheckBox channelJoin;
        private Controls.CustomCheckBox channelMode;
        private Controls.CustomCheckBox channelMessage;
        private Controls.CustomCheckBox channelPart;
        private Controls.CustomCheckBox channelTopic;
        private Controls.CustomCheckBox channelCtcp;
        private Controls.CustomCheckBox channelKick;
        private Controls.CustomCheckBox channelNick;
        private Controls.CustomCheckBox channelQuit;

        internal ChannelTipsTab() {
            // With AutoScroll on, the tab scrolls when it is sized smaller than the table, which
            // is about 389 by 62 pixels.
            this.AutoScroll = true;
            this.InitializeComponent();
            this.channelNotice.Text = Language.Notice;
            this.channelJoin.Text = Language.Join;
            this.channelMode.Text = Language.Mode;
            this.channelMessage.Text = Language.Message;
            this.channelPart.Text = Language.Part;
            this.channelTopic.Text = Language.Topic;
            this.channelCtcp.Text = Language.Ctcp;
            this.channelKick.Text = Language.Kick;
            this.channelNick.Text = Language.Nick;
            this.channelQuit.Text = Language.Quit;
        }

        /// <summary>
        /// Each property returns the live control rather than a copy of its value, so a caller can
        /// both read and change the box.
        /// </summary>
        internal Controls.CustomCheckBox ChannelMessage => this.channelMessage;
        internal Controls.CustomCheckBox ChannelNotice => this.channelNotice;
        internal Controls.CustomCheckBox ChannelCtcp => this.channelCtcp;
        internal Controls.CustomCheckBox ChannelJoin => this.channelJoin;
        internal Controls.CustomCheckBox ChannelPart => this.channelPart;
        internal Controls.CustomCheckBox ChannelKick => this.channelKick;
        internal Controls.CustomCheckBox ChannelMode => this.channelMode;
        internal Controls.CustomCheckBox ChannelTopic => this.channelTopic;
        internal Controls.CustomCheckBox ChannelNick => this.channelNick;
        internal Controls.CustomCheckBox ChannelQuit => this.channelQuit;

        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the boxes in a four-column, three-row grid: row 0 holds message, join, mode and
        /// quit; row 1 holds notice, part and topic; row 2 holds ctcp, kick and nick. TabIndex
        /// values 0 to 9 follow that row order, so Tab moves left to right and top to bottom.
        /// </summary>
        private void InitializeComponent() {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.channelNotice = new Controls.CustomCheckBox();
            this.channelJoin = new Controls.CustomCheckBox();
            this.channelMode = new Controls.CustomCheckBox();
            this.channelMessage = new Controls.CustomCheckBox();
            this.channelPart = new Controls.CustomCheckBox();
            this.channelTopic = new Controls.CustomCheckBox();
            this.channelCtcp = new Controls.CustomCheckBox();
            this.channelKick = new Controls.CustomCheckBox();
            this.channelNick = new Controls.CustomCheckBox();
            this.channelQuit = new Controls.CustomCheckBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();

            this.tableLayoutPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.channelNotice, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.channelJoin, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.channelMode, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.channelMessage, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.channelPart, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.channelTopic, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.channelCtcp, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.channelKick, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.channelNick, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.channelQuit, 3, 0);
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new Size(389, 62);
            this.tableLayoutPanel1.TabIndex = 0;

            this.channelNotice.AutoSize = true;
            this.channelNotice.Location = new Point(3, 23);
            this.channelNotice.Name = "channelNotice";
            this.channelNotice.Size = new Size(15, 14);
            this.channelNotice.TabIndex = 4;
            this.channelNotice.UseVisualStyleBackColor = true;

            this.channelJoin.AutoSize = true;
            this.channelJoin.Location = new Point(24, 3);
            this.channelJoin.Name = "channelJoin";
            this.channelJoin.Size = new Size(15, 14);
            this.channelJoin.TabIndex = 1;
            this.channelJoin.UseVisualStyleBackColor = true;

            this.channelMode.AutoSize = true;
            this.channelMode.Location = new Point(45, 3);
            this.channelMode.Name = "channelMode";
            this.channelMode.Size = new Size(15, 14);
            this.channelMode.TabIndex = 2;
            this.channelMode.UseVisualStyleBackColor = true;

            this.channelMessage.AutoSize = true;
            this.channelMessage.Location = new Point(3, 3);
            this.channelMessage.Name = "channelMessage";
            this.channelMessage.Size = new Size(15, 14);
            this.channelMessage.TabIndex = 0;
            this.channelMessage.UseVisualStyleBackColor = true;

            this.channelPart.AutoSize = true;
            this.channelPart.Location = new Point(24, 23);
            this.channelPart.Name = "channelPart";
            this.channelPart.Size = new Size(15, 14);
            this.channelPart.TabIndex = 5;
            this.channelPart.UseVisualStyleBackColor = true;

            this.channelTopic.AutoSize = true;
            this.channelTopic.Location = new Point(45, 23);
            this.channelTopic.Name = "channelTopic";
            this.channelTopic.Size = new Size(15, 14);
            this.channelTopic.TabIndex = 6;
            this.channelTopic.UseVisualStyleBackColor = true;

            this.channelCtcp.AutoSize = true;
            this.channelCtcp.Location = new Point(3, 43);
            this.channelCtcp.Name = "channelCtcp";
            this.channelCtcp.Size = new Size(15, 14);
            this.channelCtcp.TabIndex = 7;
            this.channelCtcp.UseVisualStyleBackColor = true;

            this.channelKick.AutoSize = true;
            this.channelKick.Location = new Point(24, 43);
            this.channelKick.Name = "channelKick";
            this.channelKick.Size = new Size(15, 14);
            this.channelKick.TabIndex = 8;
            this.channelKick.UseVisualStyleBackColor = true;

            this.channelNick.AutoSize = true;
            this.channelNick.Location = new Point(45, 43);
            this.channelNick.Name = "channelNick";
            this.channelNick.Size = new Size(15, 14);
            this.channelNick.TabIndex = 9;
            this.channelNick.UseVisualStyleBackColor = true;

            this.channelQuit.AutoSize = true;
            this.channelQuit.Location = new Point(66, 3);
            this.channelQuit.Name = "channelQuit";
            this.channelQuit.Size = new Size(15, 14);
            this.channelQuit.TabIndex = 3;
            this.channelQuit.UseVisualStyleBackColor = true;

            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ChannelTipsTab";
            this.Size = new Size(396, 67);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
