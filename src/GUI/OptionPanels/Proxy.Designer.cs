using System.Windows.Forms;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.GUI.OptionPanels.ProxyTabs;

namespace ZensaLix.GUI.OptionPanels
{
    internal sealed class Proxy : ZensaLix.GUI.Controls.OptionsControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private NewTabControl tabControl1;

        readonly ProxyTab proxyTab = new ProxyTab();

        internal Proxy()
        {
            Dock = DockStyle.Fill;
            InitializeComponent();
            proxyTab.Text = Language.Proxy;
            tabControl1.Tabs.Add(proxyTab);
            Name = "panel22";
            Reset();
        }

        internal override string Url => "Proxy_Options";

        internal override void Reset()
        {
            proxyTab.UseProxy.SelectedIndex = 0;
            proxyTab.ProxyHostname.Text = string.Empty;
            proxyTab.ProxyUsername.Text = string.Empty;
            proxyTab.ProxyPassword.Text = string.Empty;
            proxyTab.ProxyPort.Value = 1080;
            proxyTab.ProxyProtocol.SelectedIndex = 2;
        }

        internal override void LoadCurrent()
        {
            proxyTab.UseProxy.SelectedIndex = IRC.Core.IrcCore.UseProxy;
            proxyTab.ProxyHostname.Text = IRC.Core.IrcCore.ProxyHostname;
            proxyTab.ProxyUsername.Text = IRC.Core.IrcCore.ProxyUsername;
            proxyTab.ProxyPassword.Text = IRC.Core.IrcCore.ProxyPassword;
            proxyTab.ProxyPort.Value = IRC.Core.IrcCore.ProxyPort;

            switch (IRC.Core.IrcCore.ProxyProtocol)
            {
                case IRC.Core.Proxy.ProxyType.Socks4:
                    proxyTab.ProxyProtocol.SelectedIndex = 0;
                    break;
                case IRC.Core.Proxy.ProxyType.Socks5:
                    proxyTab.ProxyProtocol.SelectedIndex = 1;
                    break;
                default:
                    proxyTab.ProxyProtocol.SelectedIndex = 2;
                    break;
            }
        }

        internal override string Save()
        {
            var text = new System.Text.StringBuilder();
            text.Append("[Proxy]");
            text.Append(System.Environment.NewLine);
            text.Append("UseProxy=");
            text.Append(proxyTab.UseProxy.SelectedIndex);
            text.Append(System.Environment.NewLine);
            text.Append("ProxyProtocol=");
            text.Append(proxyTab.ProxyProtocol.SelectedIndex);
            text.Append(System.Environment.NewLine);
            text.Append("ProxyHostname=");
            text.Append(proxyTab.ProxyHostname.Text);
            text.Append(System.Environment.NewLine);
            text.Append("ProxyUsername=");
            text.Append(proxyTab.ProxyUsername.Text);
            text.Append(System.Environment.NewLine);
            text.Append("ProxyPassword=");
            text.Append(proxyTab.ProxyPassword.Text);
            text.Append(System.Environment.NewLine);
            text.Append("ProxyPort=");
            text.Append(proxyTab.ProxyPort.Value);
            text.Append(System.Environment.NewLine);
            text.Append(System.Environment.NewLine);
            return text.ToString();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new ZensaLix.GUI.Controls.NewTabControl.NewTabControl();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Size = new System.Drawing.Size(292, 133);
            this.tabControl1.TabIndex = 0;
            // 
            // Proxy
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "Proxy";
            this.Size = new System.Drawing.Size(292, 133);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
