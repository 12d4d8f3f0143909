/*
 * Builds the page for the quick connect server: host, port and password boxes in label-and-editor
 * rows, with an SSL check box spanning both columns below them. The owning code loads and saves
 * the values through the exposed controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.QuickConnectTabs
{
    /// <summary>
    /// Page of the server quick connect uses.
    /// </summary>
    internal class QuickConnectServerInfoTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TextBoxFix serverhost;
        private Label serverhostLabel;
        private TextBoxFix serverPort;
        private Label serverPortLabel;
        private TextBoxFix password;
        private Label passwordLabel;
        private CustomCheckBox enableSsl;

        internal QuickConnectServerInfoTab()
        {
            AutoScroll = true;
            InitializeComponent();

            serverhostLabel.Text = string.Format("{0}:", Language.Host);
            serverPortLabel.Text = string.Format("{0}:", Language.Port);
            passwordLabel.Text = string.Format("{0}:", Language.Password);
            enableSsl.Text = Language.Is_SSL;
        }

        /// <summary>
        /// ServerPort is a plain text box, so readers get the raw port text with no range applied
        /// by this page.
        /// </summary>
        internal TextBoxFix Serverhost => serverhost;
        internal TextBoxFix ServerPort => serverPort;
        internal TextBoxFix Password => password;
        internal CustomCheckBox EnableSsl => enableSsl;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The password box masks its input, and tab order runs down the rows from host to the SSL
        /// box.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            serverhost = new TextBoxFix();
            serverhostLabel = new Label();
            serverPort = new TextBoxFix();
            serverPortLabel = new Label();
            password = new TextBoxFix();
            passwordLabel = new Label();
            enableSsl = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(serverhostLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(serverhost, 1, 0);
            tableLayoutPanel1.Controls.Add(serverPortLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(serverPort, 1, 1);
            tableLayoutPanel1.Controls.Add(passwordLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(password, 1, 2);
            tableLayoutPanel1.Controls.Add(enableSsl, 0, 3);
            tableLayoutPanel1.SetColumnSpan(enableSsl, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.TabIndex = 0;

            serverhostLabel.Anchor = AnchorStyles.Left;
            serverhostLabel.AutoSize = true;
            serverhostLabel.Name = "serverhostLabel";
            serverhostLabel.TabIndex = 0;

            serverhost.Size = new Size(260, 20);
            serverhost.Name = "serverhost";
            serverhost.TabIndex = 1;

            serverPortLabel.Anchor = AnchorStyles.Left;
            serverPortLabel.AutoSize = true;
            serverPortLabel.Name = "serverPortLabel";
            serverPortLabel.TabIndex = 2;

            serverPort.Size = new Size(260, 20);
            serverPort.Name = "serverPort";
            serverPort.TabIndex = 3;

            passwordLabel.Anchor = AnchorStyles.Left;
            passwordLabel.AutoSize = true;
            passwordLabel.Name = "passwordLabel";
            passwordLabel.TabIndex = 4;

            password.Size = new Size(260, 20);
            password.UseSystemPasswordChar = true;
            password.Name = "password";
            password.TabIndex = 5;

            enableSsl.AutoSize = true;
            enableSsl.Name = "enableSsl";
            enableSsl.TabIndex = 6;
            enableSsl.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "QuickConnectServerInfoTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
