/*
 * Builds the certificate options page: a text box for a client certificate file and a drop-down
 * that chooses how invalid server certificates are handled, each with a label. The owning code
 * sets and reads them through Certificate and ValidateCert.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.ServerTabs
{
    /// <summary>
    /// Page of the certificate options. ValidateCert index 0 rejects invalid server certificates,
    /// 1 asks and 2 accepts them.
    /// </summary>
    internal class ServerCertificateTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TextBoxFix certificate;
        private Label certificateLabel;
        private CustomComboBox validateCert;
        private Label validateCertLabel;

        internal ServerCertificateTab()
        {
            AutoScroll = true;
            InitializeComponent();

            certificateLabel.Text = string.Format("{0}:", Language.ClientCertificateFile);
            validateCertLabel.Text = string.Format("{0}:", Language.RemoteCertificate);
            // The order of adding fixes the index of each choice, so inserting or reordering here
            // changes what a stored index means.
            validateCert.Items.Add("Reject invalid certificates");
            validateCert.Items.Add(Language.Ask);
            validateCert.Items.Add(Language.AutomaticallyAcceptInvalid);
        }

        internal TextBoxFix Certificate => certificate;
        internal CustomComboBox ValidateCert => validateCert;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The drop-down uses the DropDownList style, so users can only pick one of the three items
        /// and cannot type text.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            certificate = new TextBoxFix();
            certificateLabel = new Label();
            validateCert = new CustomComboBox();
            validateCertLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(certificateLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(certificate, 1, 0);
            tableLayoutPanel1.Controls.Add(validateCertLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(validateCert, 1, 1);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.TabIndex = 0;

            certificateLabel.Anchor = AnchorStyles.Left;
            certificateLabel.AutoSize = true;
            certificateLabel.Name = "certificateLabel";
            certificateLabel.TabIndex = 0;

            certificate.Size = new Size(260, 20);
            certificate.Name = "certificate";
            certificate.TabIndex = 1;

            validateCertLabel.Anchor = AnchorStyles.Left;
            validateCertLabel.AutoSize = true;
            validateCertLabel.Name = "validateCertLabel";
            validateCertLabel.TabIndex = 2;

            validateCert.DropDownStyle = ComboBoxStyle.DropDownList;
            validateCert.FormattingEnabled = true;
            validateCert.Size = new Size(220, 21);
            validateCert.Name = "validateCert";
            validateCert.TabIndex = 3;

            Controls.Add(tableLayoutPanel1);
            Name = "ServerCertificateTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
