/*
 * Builds the global proxy options page as a two-column table of labelled inputs for proxy use,
 * protocol, host, port and credentials. The constructor creates the controls, then sets label
 * texts and drop-down items, and the owning options code loads and saves settings through the
 * exposed controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.ProxyTabs
{
    /// <summary>
    /// Page of the global proxy. UseProxy index 0 is None, 1 Server, 2 Dcc and 3 Both; ProxyProtocol
    /// index 0 is Socks4, 1 Socks5 and 2 Http.
    /// </summary>
    internal class ProxyTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox useProxy;
        private Label useProxyLabel;
        private CustomComboBox proxyProtocol;
        private Label proxyProtocolLabel;
        private TextBoxFix proxyHostname;
        private Label proxyHostnameLabel;
        private CustomNumeric proxyPort;
        private Label proxyPortLabel;
        private TextBoxFix proxyUsername;
        private Label proxyUsernameLabel;
        private TextBoxFix proxyPassword;
        private Label proxyPasswordLabel;

        /// <summary>
        /// InitializeComponent must run before the label and item setup below, since it creates
        /// every control those lines touch.
        /// </summary>
        internal ProxyTab()
        {
            AutoScroll = true;
            InitializeComponent();

            useProxyLabel.Text = string.Format("{0}:", Language.Connection);
            // The order of adding fixes each item's index, so reordering these lines changes what
            // a stored index means.
            useProxy.Items.Add(Language.None);
            useProxy.Items.Add(Language.Server);
            useProxy.Items.Add(Language.Dcc);
            useProxy.Items.Add(Language.Both);
            proxyProtocolLabel.Text = string.Format("{0}:", Language.Protocol);
            proxyProtocol.Items.Add("Socks4");
            proxyProtocol.Items.Add("Socks5");
            proxyProtocol.Items.Add("Http");
            proxyHostnameLabel.Text = string.Format("{0}:", Language.Hostname);
            proxyPortLabel.Text = string.Format("{0}:", Language.Port);
            proxyUsernameLabel.Text = string.Format("{0}:", Language.Username);
            proxyPasswordLabel.Text = string.Format("{0}:", Language.Password);
        }

        /// <summary>
        /// The properties expose the controls themselves, so callers read and set SelectedIndex,
        /// Text or Value directly.
        /// </summary>
        internal CustomComboBox UseProxy => useProxy;
        internal CustomComboBox ProxyProtocol => proxyProtocol;
        internal TextBoxFix ProxyHostname => proxyHostname;
        internal CustomNumeric ProxyPort => proxyPort;
        internal TextBoxFix ProxyUsername => proxyUsername;
        internal TextBoxFix ProxyPassword => proxyPassword;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rows 0 to 5 each hold a label in column 0 and its editor in column 1. The port box is
        /// bounded to 0..65535 and the password box masks its text.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            useProxy = new CustomComboBox();
            useProxyLabel = new Label();
            proxyProtocol = new CustomComboBox();
            proxyProtocolLabel = new Label();
            proxyHostname = new TextBoxFix();
            proxyHostnameLabel = new Label();
            proxyPort = new CustomNumeric();
            proxyPortLabel = new Label();
            proxyUsername = new TextBoxFix();
            proxyUsernameLabel = new Label();
            proxyPassword = new TextBoxFix();
            proxyPasswordLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(useProxyLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(useProxy, 1, 0);
            tableLayoutPanel1.Controls.Add(proxyProtocolLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(proxyProtocol, 1, 1);
            tableLayoutPanel1.Controls.Add(proxyHostnameLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(proxyHostname, 1, 2);
            tableLayoutPanel1.Controls.Add(proxyPortLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(proxyPort, 1, 3);
            tableLayoutPanel1.Controls.Add(proxyUsernameLabel, 0, 4);
            tableLayoutPanel1.Controls.Add(proxyUsername, 1, 4);
            tableLayoutPanel1.Controls.Add(proxyPasswordLabel, 0, 5);
            tableLayoutPanel1.Controls.Add(proxyPassword, 1, 5);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 6;
            tableLayoutPanel1.TabIndex = 0;

            useProxyLabel.Anchor = AnchorStyles.Left;
            useProxyLabel.AutoSize = true;
            useProxyLabel.Name = "useProxyLabel";
            useProxyLabel.TabIndex = 0;

            useProxy.DropDownStyle = ComboBoxStyle.DropDownList;
            useProxy.FormattingEnabled = true;
            useProxy.Size = new Size(220, 21);
            useProxy.Name = "useProxy";
            useProxy.TabIndex = 1;

            proxyProtocolLabel.Anchor = AnchorStyles.Left;
            proxyProtocolLabel.AutoSize = true;
            proxyProtocolLabel.Name = "proxyProtocolLabel";
            proxyProtocolLabel.TabIndex = 2;

            proxyProtocol.DropDownStyle = ComboBoxStyle.DropDownList;
            proxyProtocol.FormattingEnabled = true;
            proxyProtocol.Size = new Size(220, 21);
            proxyProtocol.Name = "proxyProtocol";
            proxyProtocol.TabIndex = 3;

            proxyHostnameLabel.Anchor = AnchorStyles.Left;
            proxyHostnameLabel.AutoSize = true;
            proxyHostnameLabel.Name = "proxyHostnameLabel";
            proxyHostnameLabel.TabIndex = 4;

            proxyHostname.Size = new Size(260, 20);
            proxyHostname.Name = "proxyHostname";
            proxyHostname.TabIndex = 5;

            proxyPortLabel.Anchor = AnchorStyles.Left;
            proxyPortLabel.AutoSize = true;
            proxyPortLabel.Name = "proxyPortLabel";
            proxyPortLabel.TabIndex = 6;

            proxyPort.Maximum = 65535;
            proxyPort.Minimum = 0;
            proxyPort.Size = new Size(90, 20);
            proxyPort.Name = "proxyPort";
            proxyPort.TabIndex = 7;

            proxyUsernameLabel.Anchor = AnchorStyles.Left;
            proxyUsernameLabel.AutoSize = true;
            proxyUsernameLabel.Name = "proxyUsernameLabel";
            proxyUsernameLabel.TabIndex = 8;

            proxyUsername.Size = new Size(260, 20);
            proxyUsername.Name = "proxyUsername";
            proxyUsername.TabIndex = 9;

            proxyPasswordLabel.Anchor = AnchorStyles.Left;
            proxyPasswordLabel.AutoSize = true;
            proxyPasswordLabel.Name = "proxyPasswordLabel";
            proxyPasswordLabel.TabIndex = 10;

            proxyPassword.Size = new Size(260, 20);
            proxyPassword.UseSystemPasswordChar = true;
            proxyPassword.Name = "proxyPassword";
            proxyPassword.TabIndex = 11;

            Controls.Add(tableLayoutPanel1);
            Name = "ProxyTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
