/*
 * Builds the SSL settings page: a client certificate path with a Browse button, check boxes for
 * using the global certificate and accepting invalid certificates, and a protocol drop-down. The
 * page stores no settings of its own, and callers read and set the controls through its four
 * properties.
 */
using System;
using System.ComponentModel;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Controls.NewTabControl;


namespace ZensaLix.GUI.NetworkListPanels
{
    internal class Ssl : Tab
    {
        private IContainer components = null;
        private CustomCheckBox useGlobalCertificate;
        private CustomCheckBox acceptInvalidSsl;
        private System.Windows.Forms.Label label21;
        private CustomComboBox sslProtocol;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel7;
        private CustomButton button8;
        private TextBoxFix certificate;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label1;

        internal Ssl()
        {
            InitializeComponent();

            AutoScroll = true;
            useGlobalCertificate.Text = Language.UseGlobalClientCertificate;
            acceptInvalidSsl.Text = Language.AcceptInvalidSSLCertificate;
            label21.Text = String.Format("{0}:", Language.SSLProtocol);
            button8.Text = Language.Browse;

            label8.Text = String.Format("{0}:", Language.ClientCertificateFile);
            label1.Text = Language.CertificatesPFXFormat;
            // The Browse button's Tag refers to the certificate text box, whose Tag holds a .pfx
            // filter in the description|pattern form used by file dialogs. Both are set before
            // Choose.File is attached as the click handler.
            certificate.Tag = Language.ClientCertificateFile + @" (*.pfx)|*.pfx";
            button8.Tag = certificate;

            button8.Click += Choose.File;

            // The item index encodes the choice: 0 is Auto, 1 to 5 are SSL2 through TLS1.2, and
            // index 6 (TLS1.3) exists only when the OS build number is 22000 or higher.
            sslProtocol.Items.Add(Language.Auto);
            sslProtocol.Items.Add("SSL2");
            sslProtocol.Items.Add("SSL3");
            sslProtocol.Items.Add("TLS1.0");
            sslProtocol.Items.Add("TLS1.1");
            sslProtocol.Items.Add("TLS1.2");
            if (Environment.OSVersion.Version.Build >= 22000)
                sslProtocol.Items.Add("TLS1.3");
            // New pages default to Auto and to using the global certificate.
            sslProtocol.SelectedIndex = 0;
            useGlobalCertificate.Checked = true;
        }

        /// <summary>
        /// These properties expose the controls themselves, so callers read and write their state
        /// directly.
        /// </summary>
        internal CustomCheckBox AcceptInvalidSsl => acceptInvalidSsl;

        internal CustomCheckBox UseGlobalCertificate => useGlobalCertificate;

        internal TextBoxFix Certificate => certificate;

        internal CustomComboBox SslProtocol => sslProtocol;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            useGlobalCertificate = new CustomCheckBox();
            acceptInvalidSsl = new CustomCheckBox();
            label21 = new System.Windows.Forms.Label();
            sslProtocol = new CustomComboBox();
            tableLayoutPanel7 = new System.Windows.Forms.TableLayoutPanel();
            button8 = new CustomButton();
            certificate = new TextBoxFix();
            label8 = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            tableLayoutPanel7.SuspendLayout();
            SuspendLayout();
            // 
            // useGlobalCertificate
            // 
            useGlobalCertificate.Anchor = System.Windows.Forms.AnchorStyles.Left;
            useGlobalCertificate.AutoSize = true;
            useGlobalCertificate.Location = new System.Drawing.Point(3, 45);
            useGlobalCertificate.Name = "useGlobalCertificate";
            useGlobalCertificate.Size = new System.Drawing.Size(15, 14);
            useGlobalCertificate.TabIndex = 4;
            useGlobalCertificate.UseVisualStyleBackColor = true;
            // 
            // acceptInvalidSsl
            // 
            acceptInvalidSsl.Anchor = System.Windows.Forms.AnchorStyles.Left;
            acceptInvalidSsl.AutoSize = true;
            acceptInvalidSsl.Location = new System.Drawing.Point(3, 65);
            acceptInvalidSsl.Name = "acceptInvalidSsl";
            acceptInvalidSsl.Size = new System.Drawing.Size(15, 14);
            acceptInvalidSsl.TabIndex = 5;
            acceptInvalidSsl.UseVisualStyleBackColor = true;
            // 
            // label21
            // 
            label21.Anchor = System.Windows.Forms.AnchorStyles.Left;
            label21.AutoSize = true;
            label21.Location = new System.Drawing.Point(3, 89);
            label21.Name = "label21";
            label21.Size = new System.Drawing.Size(0, 13);
            label21.TabIndex = 6;
            // 
            // sslProtocol
            // 
            sslProtocol.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            sslProtocol.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            sslProtocol.Dock = System.Windows.Forms.DockStyle.Fill;
            sslProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            sslProtocol.FormattingEnabled = true;
            sslProtocol.Location = new System.Drawing.Point(44, 85);
            sslProtocol.Name = "sslProtocol";
            sslProtocol.Size = new System.Drawing.Size(314, 21);
            sslProtocol.TabIndex = 7;
            // 
            // tableLayoutPanel7
            // 
            tableLayoutPanel7.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            tableLayoutPanel7.AutoSize = true;
            tableLayoutPanel7.ColumnCount = 3;
            tableLayoutPanel7.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel7.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel7.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel7.Controls.Add(sslProtocol, 1, 4);
            tableLayoutPanel7.Controls.Add(label21, 0, 4);
            tableLayoutPanel7.Controls.Add(acceptInvalidSsl, 0, 3);
            tableLayoutPanel7.Controls.Add(useGlobalCertificate, 0, 2);
            tableLayoutPanel7.Controls.Add(button8, 2, 0);
            tableLayoutPanel7.Controls.Add(certificate, 1, 0);
            tableLayoutPanel7.Controls.Add(label8, 0, 0);
            tableLayoutPanel7.Controls.Add(label1, 1, 1);
            tableLayoutPanel7.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanel7.Name = "tableLayoutPanel7";
            tableLayoutPanel7.RowCount = 5;
            tableLayoutPanel7.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel7.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel7.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel7.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel7.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel7.Size = new System.Drawing.Size(442, 109);
            tableLayoutPanel7.TabIndex = 0;
            // 
            // button8
            // 
            button8.Anchor = System.Windows.Forms.AnchorStyles.Left;
            button8.AutoSize = true;
            button8.Location = new System.Drawing.Point(364, 3);
            button8.Name = "button8";
            button8.Size = new System.Drawing.Size(75, 23);
            button8.TabIndex = 2;
            button8.UseVisualStyleBackColor = true;
            // 
            // certificate
            // 
            certificate.Dock = System.Windows.Forms.DockStyle.Fill;
            certificate.Location = new System.Drawing.Point(44, 3);
            certificate.Name = "certificate";
            certificate.Size = new System.Drawing.Size(314, 20);
            certificate.TabIndex = 1;
            // 
            // label8
            // 
            label8.Anchor = System.Windows.Forms.AnchorStyles.Left;
            label8.AutoSize = true;
            label8.Location = new System.Drawing.Point(3, 8);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(35, 13);
            label8.TabIndex = 0;
            label8.Text = "label8";
            // 
            // label1
            // 
            label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            label1.AutoSize = true;
            tableLayoutPanel7.SetColumnSpan(label1, 2);
            label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label1.Location = new System.Drawing.Point(44, 29);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(35, 13);
            label1.TabIndex = 3;
            label1.Text = "label1";
            // 
            // Ssl
            // 
            Controls.Add(tableLayoutPanel7);
            Name = "Ssl";
            Size = new System.Drawing.Size(447, 115);
            tableLayoutPanel7.ResumeLayout(false);
            tableLayoutPanel7.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
