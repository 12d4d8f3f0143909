/*
 * Builds a settings tab of per-network options: regaining the nick, tracking away status, user
 * mode, ban type and quit message. The constructor lays out a three-column grid, fills in
 * localized labels and the two three-choice lists, and links the quit-message box to the global
 * checkbox. Outside code reads and writes the controls through the internal properties.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.Properties;

namespace ZensaLix.GUI.NetworkListPanels
{
    internal class Misc : Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel10;
        private Label label23;
        private Label label24;
        private Label label25;
        private Controls.CustomComboBox regainNick;
        private Controls.TextBoxFix userMode;
        private Controls.TextBoxFix banType;
        private Label label26;
        private Controls.CustomCheckBox useGlobalQuitMessage;
        private Controls.TextBoxFix quitMessage;
        private Label label27;
        private Label label1;
        private Controls.CustomComboBox awayStatus;

        internal Misc()
        {
            InitializeComponent();

            AutoScroll = true;

            label23.Text = $"{Language.Trytoregainnick}:";
            label1.Text = $"{Language.TrackUsersAwayStatus}:";
            label24.Text = $"{Language.UserMode}:";
            label25.Text = $"{Language.DefaultBanType}:";
            // Both lists hold Default, On and Off in that order, so index 0 is Default, 1 is On
            // and 2 is Off. The constructor starts each list at index 0.
            regainNick.Items.Add(Language.Default);
            regainNick.Items.Add(Language.On);
            regainNick.Items.Add(Language.Off);
            // This label sits in the third grid column, next to the ban type box. Its text comes
            // from Resources rather than Language, and no colon is added to it.
            label26.Text = Resources.DefaultBanMask;
            label27.Text = $"{Language.QuitMessage}:";
            useGlobalQuitMessage.Text = Language.UseGlobalQuitMessage;
            regainNick.SelectedIndex = 0;


            awayStatus.Items.Add(Language.Default);
            awayStatus.Items.Add(Language.On);
            awayStatus.Items.Add(Language.Off);
            awayStatus.SelectedIndex = 0;

            // Starts in line with the checkbox. Each CheckedChanged keeps
            // it in line with the checkbox.
            quitMessage.Enabled = !useGlobalQuitMessage.Checked;
        }

        internal Controls.CustomComboBox TrackAwayStatus => awayStatus;

        internal Controls.CustomComboBox RegainNick => regainNick;
                        
        internal Controls.TextBoxFix UserMode => userMode;

        internal Controls.TextBoxFix BanType => banType;

        internal Controls.CustomCheckBox UseGlobalQuitMessage => useGlobalQuitMessage;

        internal Controls.TextBoxFix QuitMessage => quitMessage;

        /// <summary>
        /// This handler is attached to CheckedChanged in InitializeComponent. Checking the box
        /// disables the quit-message field, and unchecking enables it again without clearing its
        /// text.
        /// </summary>
        private void useGlobalQuitMessage_CheckedChanged(object sender, System.EventArgs e)
        {
            quitMessage.Enabled = !useGlobalQuitMessage.Checked;
        }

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
            this.tableLayoutPanel10 = new TableLayoutPanel();
            this.label23 = new Label();
            this.label24 = new Label();
            this.label25 = new Label();
            this.regainNick = new Controls.CustomComboBox();
            this.userMode = new Controls.TextBoxFix();
            this.banType = new Controls.TextBoxFix();
            this.label26 = new Label();
            this.useGlobalQuitMessage = new Controls.CustomCheckBox();
            this.quitMessage = new Controls.TextBoxFix();
            this.label27 = new Label();
            this.label1 = new Label();
            this.awayStatus = new Controls.CustomComboBox();
            this.tableLayoutPanel10.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel10
            // 
            this.tableLayoutPanel10.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanel10.AutoSize = true;
            this.tableLayoutPanel10.ColumnCount = 3;
            this.tableLayoutPanel10.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel10.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel10.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel10.Controls.Add(this.label23, 0, 0);
            this.tableLayoutPanel10.Controls.Add(this.label24, 0, 2);
            this.tableLayoutPanel10.Controls.Add(this.label25, 0, 3);
            this.tableLayoutPanel10.Controls.Add(this.regainNick, 1, 0);
            this.tableLayoutPanel10.Controls.Add(this.userMode, 1, 2);
            this.tableLayoutPanel10.Controls.Add(this.banType, 1, 3);
            this.tableLayoutPanel10.Controls.Add(this.label26, 2, 3);
            this.tableLayoutPanel10.Controls.Add(this.useGlobalQuitMessage, 1, 4);
            this.tableLayoutPanel10.Controls.Add(this.quitMessage, 1, 5);
            this.tableLayoutPanel10.Controls.Add(this.label27, 0, 5);
            this.tableLayoutPanel10.Controls.Add(this.label1, 0, 1);
            this.tableLayoutPanel10.Controls.Add(this.awayStatus, 1, 1);
            this.tableLayoutPanel10.Location = new Point(0, 0);
            this.tableLayoutPanel10.Name = "tableLayoutPanel10";
            this.tableLayoutPanel10.RowCount = 6;
            this.tableLayoutPanel10.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel10.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel10.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel10.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel10.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel10.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel10.Size = new Size(435, 152);
            this.tableLayoutPanel10.TabIndex = 0;
            // 
            // label23
            // 
            this.label23.Anchor = AnchorStyles.Left;
            this.label23.AutoSize = true;
            this.label23.Location = new Point(3, 7);
            this.label23.Name = "label23";
            this.label23.Size = new Size(0, 13);
            this.label23.TabIndex = 0;
            // 
            // label24
            // 
            this.label24.Anchor = AnchorStyles.Left;
            this.label24.AutoSize = true;
            this.label24.Location = new Point(3, 60);
            this.label24.Name = "label24";
            this.label24.Size = new Size(0, 13);
            this.label24.TabIndex = 4;
            // 
            // label25
            // 
            this.label25.Anchor = AnchorStyles.Left;
            this.label25.AutoSize = true;
            this.label25.Location = new Point(3, 86);
            this.label25.Name = "label25";
            this.label25.Size = new Size(0, 13);
            this.label25.TabIndex = 6;
            // 
            // regainNick
            // 
            this.regainNick.Dock = DockStyle.Fill;
            this.regainNick.DropDownStyle = ComboBoxStyle.DropDownList;
            this.regainNick.FormattingEnabled = true;
            this.regainNick.Location = new Point(9, 3);
            this.regainNick.Name = "regainNick";
            this.regainNick.Size = new Size(417, 21);
            this.regainNick.TabIndex = 1;
            // 
            // userMode
            // 
            this.userMode.Dock = DockStyle.Fill;
            this.userMode.Location = new Point(9, 57);
            this.userMode.Name = "userMode";
            this.userMode.Size = new Size(417, 20);
            this.userMode.TabIndex = 5;
            // 
            // banType
            // 
            this.banType.Dock = DockStyle.Fill;
            this.banType.Location = new Point(9, 83);
            this.banType.Name = "banType";
            this.banType.Size = new Size(417, 20);
            this.banType.TabIndex = 7;
            // 
            // label26
            // 
            this.label26.Anchor = AnchorStyles.Left;
            this.label26.AutoSize = true;
            this.label26.Location = new Point(432, 86);
            this.label26.Name = "label26";
            this.label26.Size = new Size(0, 13);
            this.label26.TabIndex = 8;
            // 
            // useGlobalQuitMessage
            // 
            this.useGlobalQuitMessage.AutoSize = true;
            this.useGlobalQuitMessage.Location = new Point(9, 109);
            this.useGlobalQuitMessage.Name = "useGlobalQuitMessage";
            this.useGlobalQuitMessage.Size = new Size(15, 14);
            this.useGlobalQuitMessage.TabIndex = 9;
            this.useGlobalQuitMessage.UseVisualStyleBackColor = true;
            this.useGlobalQuitMessage.CheckedChanged += new System.EventHandler(this.useGlobalQuitMessage_CheckedChanged);
            // 
            // quitMessage
            // 
            this.quitMessage.Dock = DockStyle.Fill;
            this.quitMessage.Location = new Point(9, 129);
            this.quitMessage.Name = "quitMessage";
            this.quitMessage.Size = new Size(417, 20);
            this.quitMessage.TabIndex = 11;
            // 
            // label27
            // 
            this.label27.Anchor = AnchorStyles.Left;
            this.label27.AutoSize = true;
            this.label27.Location = new Point(3, 132);
            this.label27.Name = "label27";
            this.label27.Size = new Size(0, 13);
            this.label27.TabIndex = 10;
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Location = new Point(3, 34);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0, 13);
            this.label1.TabIndex = 2;
            // 
            // awayStatus
            // 
            this.awayStatus.Dock = DockStyle.Fill;
            this.awayStatus.DropDownStyle = ComboBoxStyle.DropDownList;
            this.awayStatus.FormattingEnabled = true;
            this.awayStatus.Location = new Point(9, 30);
            this.awayStatus.Name = "awayStatus";
            this.awayStatus.Size = new Size(417, 21);
            this.awayStatus.TabIndex = 3;
            // 
            // Misc
            // 
            this.Controls.Add(this.tableLayoutPanel10);
            this.Name = "Misc";
            this.Size = new Size(439, 161);
            this.tableLayoutPanel10.ResumeLayout(false);
            this.tableLayoutPanel10.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
