/*
 * Builds a settings tab for a network's proxy: a checkbox for the global proxy settings, then
 * connection scope, protocol, host, credentials and port. The six proxy inputs are enabled only
 * while that checkbox is cleared. The constructor starts the inputs disabled and then checks the
 * box. Outside code reads and sets the controls through the internal properties.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.Properties;

namespace ZensaLix.GUI.NetworkListPanels
{
    internal class Proxy : Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel6;
        private Controls.CustomCheckBox globalProxy;
        private Label label13;
        private Controls.CustomNumeric proxyPort;
        private Label label14;
        private Label label15;
        private Controls.CustomComboBox proxyProtocol;
        private Controls.TextBoxFix proxyPassword;
        private Label label16;
        private Label label17;
        private Controls.TextBoxFix proxyHostname;
        private Controls.TextBoxFix proxyUsername;
        private Label label22;
        private Controls.CustomComboBox useProxy;

        internal Proxy()
        {
            InitializeComponent();
            AutoScroll = true;
            globalProxy.Text = Language.UseGlobalProxySettings;
            label13.Text = $"{Language.Protocol}:";
            label17.Text = $"{Language.Hostname}:";
            label14.Text = $"{Language.Username}:";
            label16.Text = $"{Language.Password}:";
            label15.Text = $"{Language.Port}:";
            label22.Text = $"{Language.Connection}:";

            // The protocol list holds Socks4, Socks5 and Http at indexes 0 to 2, and the
            // constructor selects index 2, Http. The connection list holds None, Server, Dcc and
            // Both at indexes 0 to 3, and no entry in it is selected here.
            proxyProtocol.Items.Add("Socks4");
            proxyProtocol.Items.Add("Socks5");
            proxyProtocol.Items.Add("Http");

            useProxy.Items.Add(Language.None);
            useProxy.Items.Add(Language.Server);
            useProxy.Items.Add(Language.Dcc);
            useProxy.Items.Add(Language.Both);

            proxyProtocol.SelectedIndex = 2;
            // Disabling the inputs here matches the checked state set at the end of the
            // constructor. Changing Checked from false to true raises CheckedChanged, which writes
            // the same disabled state again.
            proxyHostname.Enabled = false;
            proxyPort.Enabled = false;
            proxyUsername.Enabled = false;
            proxyPassword.Enabled = false;
            proxyProtocol.Enabled = false;
            useProxy.Enabled = false;

            // The handler is attached before Checked is set, so it runs on that first change. Each
            // change sets all six inputs to the opposite of Checked, so clearing the box enables
            // every one of them.
            globalProxy.CheckedChanged += (a, b) =>
            {
                proxyHostname.Enabled = !globalProxy.Checked;
                proxyPort.Enabled = !globalProxy.Checked;
                proxyUsername.Enabled = !globalProxy.Checked;
                proxyPassword.Enabled = !globalProxy.Checked;
                proxyProtocol.Enabled = !globalProxy.Checked;
                useProxy.Enabled = !globalProxy.Checked;
            };
            globalProxy.Checked = true;
        }

        internal Controls.CustomCheckBox GlobalProxy => globalProxy;

        internal Controls.TextBoxFix ProxyHostname => proxyHostname;

        /// <summary>
        /// The port field is exposed as the base NumericUpDown type. Its range comes from
        /// InitializeComponent, with a maximum of 65535 and a starting value of 0.
        /// </summary>
        internal NumericUpDown ProxyPort => proxyPort;

        internal Controls.TextBoxFix ProxyUsername => proxyUsername;

        internal Controls.TextBoxFix ProxyPassword => proxyPassword;

        internal Controls.CustomComboBox ProxyProtocol => proxyProtocol;

        internal Controls.CustomComboBox UseProxy => useProxy;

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
            this.tableLayoutPanel6 = new TableLayoutPanel();
            this.globalProxy = new Controls.CustomCheckBox();
            this.label13 = new Label();
            this.proxyPort = new Controls.CustomNumeric();
            this.label14 = new Label();
            this.label15 = new Label();
            this.proxyProtocol = new Controls.CustomComboBox();
            this.proxyPassword = new Controls.TextBoxFix();
            this.label16 = new Label();
            this.label17 = new Label();
            this.proxyHostname = new Controls.TextBoxFix();
            this.proxyUsername = new Controls.TextBoxFix();
            this.label22 = new Label();
            this.useProxy = new Controls.CustomComboBox();
            this.tableLayoutPanel6.SuspendLayout();
            ((ISupportInitialize)this.proxyPort).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel6
            // 
            this.tableLayoutPanel6.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanel6.AutoSize = true;
            this.tableLayoutPanel6.ColumnCount = 2;
            this.tableLayoutPanel6.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel6.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel6.Controls.Add(this.globalProxy, 0, 0);
            this.tableLayoutPanel6.Controls.Add(this.label13, 0, 2);
            this.tableLayoutPanel6.Controls.Add(this.proxyPort, 1, 6);
            this.tableLayoutPanel6.Controls.Add(this.label14, 0, 4);
            this.tableLayoutPanel6.Controls.Add(this.label15, 0, 6);
            this.tableLayoutPanel6.Controls.Add(this.proxyProtocol, 1, 2);
            this.tableLayoutPanel6.Controls.Add(this.proxyPassword, 1, 5);
            this.tableLayoutPanel6.Controls.Add(this.label16, 0, 5);
            this.tableLayoutPanel6.Controls.Add(this.label17, 0, 3);
            this.tableLayoutPanel6.Controls.Add(this.proxyHostname, 1, 3);
            this.tableLayoutPanel6.Controls.Add(this.proxyUsername, 1, 4);
            this.tableLayoutPanel6.Controls.Add(this.label22, 0, 1);
            this.tableLayoutPanel6.Controls.Add(this.useProxy, 1, 1);
            this.tableLayoutPanel6.Location = new Point(0, 0);
            this.tableLayoutPanel6.Margin = new Padding(2);
            this.tableLayoutPanel6.Name = "tableLayoutPanel6";
            this.tableLayoutPanel6.RowCount = 7;
            this.tableLayoutPanel6.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel6.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel6.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel6.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel6.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel6.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel6.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel6.Size = new Size(447, 180);
            this.tableLayoutPanel6.TabIndex = 0;
            // 
            // globalProxy
            // 
            this.globalProxy.AutoSize = true;
            this.tableLayoutPanel6.SetColumnSpan(this.globalProxy, 2);
            this.globalProxy.Location = new Point(3, 3);
            this.globalProxy.Name = "globalProxy";
            this.globalProxy.Size = new Size(15, 14);
            this.globalProxy.TabIndex = 0;
            this.globalProxy.UseVisualStyleBackColor = true;
            // 
            // label13
            // 
            this.label13.Anchor = AnchorStyles.Left;
            this.label13.AutoSize = true;
            this.label13.Location = new Point(2, 54);
            this.label13.Margin = new Padding(2, 0, 2, 0);
            this.label13.Name = "label13";
            this.label13.Size = new Size(0, 13);
            this.label13.TabIndex = 3;
            // 
            // proxyPort
            // 
            this.proxyPort.Dock = DockStyle.Fill;
            this.proxyPort.Location = new Point(9, 155);
            this.proxyPort.Maximum = 65535m;
            this.proxyPort.Name = "proxyPort";
            this.proxyPort.Size = new Size(435, 20);
            this.proxyPort.TabIndex = 12;
            this.proxyPort.Value = 0m;
            // 
            // label14
            // 
            this.label14.Anchor = AnchorStyles.Left;
            this.label14.AutoSize = true;
            this.label14.Location = new Point(2, 106);
            this.label14.Margin = new Padding(2, 0, 2, 0);
            this.label14.Name = "label14";
            this.label14.Size = new Size(0, 13);
            this.label14.TabIndex = 7;
            // 
            // label15
            // 
            this.label15.Anchor = AnchorStyles.Left;
            this.label15.AutoSize = true;
            this.label15.Location = new Point(2, 159);
            this.label15.Margin = new Padding(2, 0, 2, 0);
            this.label15.Name = "label15";
            this.label15.Size = new Size(0, 13);
            this.label15.TabIndex = 11;
            // 
            // proxyProtocol
            // 
            this.proxyProtocol.Dock = DockStyle.Fill;
            this.proxyProtocol.DropDownStyle = ComboBoxStyle.DropDownList;
            this.proxyProtocol.FormattingEnabled = true;
            this.proxyProtocol.Location = new Point(9, 50);
            this.proxyProtocol.Name = "proxyProtocol";
            this.proxyProtocol.Size = new Size(435, 21);
            this.proxyProtocol.TabIndex = 4;
            // 
            // proxyPassword
            // 
            this.proxyPassword.Dock = DockStyle.Fill;
            this.proxyPassword.Location = new Point(9, 129);
            this.proxyPassword.Name = "proxyPassword";
            this.proxyPassword.PasswordChar = '*';
            this.proxyPassword.Size = new Size(435, 20);
            this.proxyPassword.TabIndex = 10;
            // 
            // label16
            // 
            this.label16.Anchor = AnchorStyles.Left;
            this.label16.AutoSize = true;
            this.label16.Location = new Point(2, 132);
            this.label16.Margin = new Padding(2, 0, 2, 0);
            this.label16.Name = "label16";
            this.label16.Size = new Size(0, 13);
            this.label16.TabIndex = 9;
            // 
            // label17
            // 
            this.label17.Anchor = AnchorStyles.Left;
            this.label17.AutoSize = true;
            this.label17.Location = new Point(2, 80);
            this.label17.Margin = new Padding(2, 0, 2, 0);
            this.label17.Name = "label17";
            this.label17.Size = new Size(0, 13);
            this.label17.TabIndex = 5;
            // 
            // proxyHostname
            // 
            this.proxyHostname.Dock = DockStyle.Fill;
            this.proxyHostname.Location = new Point(9, 77);
            this.proxyHostname.Name = "proxyHostname";
            this.proxyHostname.Size = new Size(435, 20);
            this.proxyHostname.TabIndex = 6;
            // 
            // proxyUsername
            // 
            this.proxyUsername.Dock = DockStyle.Fill;
            this.proxyUsername.Location = new Point(9, 103);
            this.proxyUsername.Name = "proxyUsername";
            this.proxyUsername.Size = new Size(435, 20);
            this.proxyUsername.TabIndex = 8;
            // 
            // label22
            // 
            this.label22.Anchor = AnchorStyles.Left;
            this.label22.AutoSize = true;
            this.label22.Location = new Point(3, 27);
            this.label22.Name = "label22";
            this.label22.Size = new Size(0, 13);
            this.label22.TabIndex = 1;
            // 
            // useProxy
            // 
            this.useProxy.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this.useProxy.AutoCompleteSource = AutoCompleteSource.ListItems;
            this.useProxy.Dock = DockStyle.Fill;
            this.useProxy.DropDownStyle = ComboBoxStyle.DropDownList;
            this.useProxy.FormattingEnabled = true;
            this.useProxy.Location = new Point(9, 23);
            this.useProxy.Name = "useProxy";
            this.useProxy.Size = new Size(435, 21);
            this.useProxy.TabIndex = 2;
            // 
            // Proxy
            // 
            this.Controls.Add(this.tableLayoutPanel6);
            this.Name = "Proxy";
            this.Size = new Size(453, 192);
            this.tableLayoutPanel6.ResumeLayout(false);
            this.tableLayoutPanel6.PerformLayout();
            ((ISupportInitialize)this.proxyPort).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
