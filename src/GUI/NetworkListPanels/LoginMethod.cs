/*
 * Builds a settings tab where a network's login method is chosen and a username and password are
 * entered, with a checkbox that unmasks the password. The constructor first builds the grid, then
 * fills in localized labels and the method list. Outside code reads the inputs through the
 * internal properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.Properties;

namespace ZensaLix.GUI.NetworkListPanels
{
    internal class LoginMethod : Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel11;
        private Label label6;
        private Controls.CustomComboBox loginmethod;
        private Label label29;
        private Controls.TextBoxFix loginPassword;
        private Controls.CustomCheckBox showLoginPassword;
        private Label label30;
        private Controls.TextBoxFix loginUsername;

        internal LoginMethod()
        {
            AutoScroll = true;
            InitializeComponent();
            label6.Text = $"{Language.LoginMethod}:";
            // The order of this list fixes each method's index. Index 0 is Language.None and the
            // six others follow as written, so inserting or moving an entry shifts the index of
            // every entry after it.
            loginmethod.Items.AddRange(new object[] {
                Language.None, 
                "SASL (username + password)", 
                "SASL EXTERNAL (certificate)",
                "NickServ (/MSG NickServ + password)", 
                "NickServ (/NICKSERV + password)", 
                "Challenge Auth (username + password)",
                "SASL SCRAM (username + password)"
            });

            label30.Text = $"{Language.Username}:";
            label29.Text = $"{Language.Password}:";
            showLoginPassword.Text = Language.ShowPassword;

            // This is set after the items are added, because an index beyond an empty list would
            // throw.
            loginmethod.SelectedIndex = 0;
            showLoginPassword.CheckedChanged += showLoginPassword_CheckedChanged;
        }

        internal TextBox LoginPassword => loginPassword;

        internal TextBox LoginUsername => loginUsername;

        internal Controls.CustomComboBox CustomLoginMethod => loginmethod;

        private void showLoginPassword_CheckedChanged(object sender, EventArgs e)
        {
            // When the box is checked the password shows as plain text; unchecking masks it again.
            // The designer starts the field masked and the checkbox unchecked, so the two agree
            // before the first toggle.
            loginPassword.UseSystemPasswordChar = !showLoginPassword.Checked;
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
            this.tableLayoutPanel11 = new TableLayoutPanel();
            this.label6 = new Label();
            this.loginmethod = new Controls.CustomComboBox();
            this.label29 = new Label();
            this.loginPassword = new Controls.TextBoxFix();
            this.showLoginPassword = new Controls.CustomCheckBox();
            this.label30 = new Label();
            this.loginUsername = new Controls.TextBoxFix();
            this.tableLayoutPanel11.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel11
            // 
            this.tableLayoutPanel11.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanel11.AutoSize = true;
            this.tableLayoutPanel11.ColumnCount = 2;
            this.tableLayoutPanel11.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel11.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel11.Controls.Add(this.label6, 0, 0);
            this.tableLayoutPanel11.Controls.Add(this.loginmethod, 1, 0);
            this.tableLayoutPanel11.Controls.Add(this.label29, 0, 2);
            this.tableLayoutPanel11.Controls.Add(this.loginPassword, 1, 2);
            this.tableLayoutPanel11.Controls.Add(this.showLoginPassword, 1, 3);
            this.tableLayoutPanel11.Controls.Add(this.label30, 0, 1);
            this.tableLayoutPanel11.Controls.Add(this.loginUsername, 1, 1);
            this.tableLayoutPanel11.Location = new Point(0, 0);
            this.tableLayoutPanel11.Name = "tableLayoutPanel11";
            this.tableLayoutPanel11.RowCount = 4;
            this.tableLayoutPanel11.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel11.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel11.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel11.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel11.Size = new Size(304, 99);
            this.tableLayoutPanel11.TabIndex = 4;
            // 
            // label6
            // 
            this.label6.Anchor = AnchorStyles.Left;
            this.label6.AutoSize = true;
            this.label6.Location = new Point(3, 7);
            this.label6.Name = "label6";
            this.label6.Size = new Size(0, 13);
            this.label6.TabIndex = 0;
            // 
            // loginmethod
            // 
            this.loginmethod.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this.loginmethod.AutoCompleteSource = AutoCompleteSource.ListItems;
            this.loginmethod.Dock = DockStyle.Fill;
            this.loginmethod.DropDownStyle = ComboBoxStyle.DropDownList;
            this.loginmethod.FormattingEnabled = true;
            this.loginmethod.Location = new Point(9, 3);
            this.loginmethod.Name = "loginmethod";
            this.loginmethod.Size = new Size(292, 21);
            this.loginmethod.TabIndex = 2;
            // 
            // label29
            // 
            this.label29.Anchor = AnchorStyles.Left;
            this.label29.AutoSize = true;
            this.label29.Location = new Point(3, 59);
            this.label29.Name = "label29";
            this.label29.Size = new Size(0, 13);
            this.label29.TabIndex = 2;
            // 
            // loginPassword
            // 
            this.loginPassword.Dock = DockStyle.Fill;
            this.loginPassword.Location = new Point(9, 56);
            this.loginPassword.Name = "loginPassword";
            this.loginPassword.Size = new Size(292, 20);
            this.loginPassword.TabIndex = 3;
            this.loginPassword.UseSystemPasswordChar = true;
            // 
            // showLoginPassword
            // 
            this.showLoginPassword.AutoSize = true;
            this.showLoginPassword.Location = new Point(9, 82);
            this.showLoginPassword.Name = "showLoginPassword";
            this.showLoginPassword.Size = new Size(15, 14);
            this.showLoginPassword.TabIndex = 4;
            this.showLoginPassword.UseVisualStyleBackColor = true;
            // 
            // label30
            // 
            this.label30.Anchor = AnchorStyles.Left;
            this.label30.AutoSize = true;
            this.label30.Location = new Point(3, 33);
            this.label30.Name = "label30";
            this.label30.Size = new Size(0, 13);
            this.label30.TabIndex = 0;
            // 
            // loginUsername
            // 
            this.loginUsername.Dock = DockStyle.Fill;
            this.loginUsername.Location = new Point(9, 30);
            this.loginUsername.Name = "loginUsername";
            this.loginUsername.Size = new Size(292, 20);
            this.loginUsername.TabIndex = 1;
            // 
            // LoginMethod
            // 
            this.Controls.Add(this.tableLayoutPanel11);
            this.Name = "LoginMethod";
            this.Size = new Size(309, 101);
            this.tableLayoutPanel11.ResumeLayout(false);
            this.tableLayoutPanel11.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
