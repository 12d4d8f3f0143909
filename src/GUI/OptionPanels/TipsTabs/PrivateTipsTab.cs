/*
 * Sets up a small options tab of four check boxes for private-message events, arranged in a
 * two-by-two table and captioned from Language strings after InitializeComponent has created them.
 * The boxes are exposed through read-only properties for other code to read and set.
 */
namespace ZensaLix.GUI.OptionPanels.TipsTabs {
    using GUI.Controls.NewTabControl;
    using System.Drawing;
    using System.Windows.Forms;

    internal class PrivateTipsTab : Tab {
        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tableLayoutPanel2;
        private Controls.CustomCheckBox privateNotice;
        private Controls.CustomCheckBox privateMessage;
        private Controls.CustomCheckBox privateNick;
        private Controls.CustomCheckBox privateCtcp;

        internal PrivateTipsTab() {
            this.AutoScroll = true;
            this.InitializeComponent();
            this.privateNotice.Text = Language.Notice;
            this.privateNick.Text = Language.Nick;
            this.privateMessage.Text = Language.Message;
            this.privateCtcp.Text = Language.Ctcp;
        }

        internal Controls.CustomCheckBox PrivateMessage => this.privateMessage;
        internal Controls.CustomCheckBox PrivateNick => this.privateNick;
        internal Controls.CustomCheckBox PrivateNotice => this.privateNotice;
        internal Controls.CustomCheckBox PrivateCtcp => this.privateCtcp;

        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid holds message and ctcp in row 0, and notice and nick in row 1. TabIndex values
        /// 0 to 3 follow that row order.
        /// </summary>
        private void InitializeComponent() {
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.privateNotice = new Controls.CustomCheckBox();
            this.privateMessage = new Controls.CustomCheckBox();
            this.privateNick = new Controls.CustomCheckBox();
            this.privateCtcp = new Controls.CustomCheckBox();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();

            this.tableLayoutPanel2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanel2.AutoSize = true;
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.privateNotice, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.privateMessage, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.privateNick, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.privateCtcp, 1, 0);
            this.tableLayoutPanel2.Location = new Point(0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel2.Size = new Size(389, 42);
            this.tableLayoutPanel2.TabIndex = 0;

            this.privateNotice.AutoSize = true;
            this.privateNotice.Location = new Point(3, 23);
            this.privateNotice.Name = "privateNotice";
            this.privateNotice.Size = new Size(15, 14);
            this.privateNotice.TabIndex = 2;
            this.privateNotice.UseVisualStyleBackColor = true;

            this.privateMessage.AutoSize = true;
            this.privateMessage.Location = new Point(3, 3);
            this.privateMessage.Name = "privateMessage";
            this.privateMessage.Size = new Size(15, 14);
            this.privateMessage.TabIndex = 0;
            this.privateMessage.UseVisualStyleBackColor = true;

            this.privateNick.AutoSize = true;
            this.privateNick.Location = new Point(24, 23);
            this.privateNick.Name = "privateNick";
            this.privateNick.Size = new Size(15, 14);
            this.privateNick.TabIndex = 3;
            this.privateNick.UseVisualStyleBackColor = true;

            this.privateCtcp.AutoSize = true;
            this.privateCtcp.Location = new Point(24, 3);
            this.privateCtcp.Name = "privateCtcp";
            this.privateCtcp.Size = new Size(15, 14);
            this.privateCtcp.TabIndex = 1;
            this.privateCtcp.UseVisualStyleBackColor = true;

            this.Controls.Add(this.tableLayoutPanel2);
            this.Name = "PrivateTipsTab";
            this.Size = new Size(395, 51);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
