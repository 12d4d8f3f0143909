/*
 * Builds the options page of three check boxes for what UPnP is used for: the IP address, DCC
 * connections and the identd server, each in its own full-width row. The page only lays out the
 * boxes and sets their localized texts. The owning page reads and writes their state through the
 * three properties, and no handlers are attached here.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.ServerTabs
{
    /// <summary>
    /// Page of what UPnP is used for.
    /// </summary>
    internal class ServerUpnpTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox useUpnpIp;
        private CustomCheckBox useUpnpDcc;
        private CustomCheckBox useUpnpIdentd;

        internal ServerUpnpTab()
        {
            AutoScroll = true;
            InitializeComponent();

            useUpnpIp.Text = Language.IpAddress;
            useUpnpDcc.Text = Language.DCCConnections;
            useUpnpIdentd.Text = Language.IdentdServer;
        }

        internal CustomCheckBox UseUpnpIp => useUpnpIp;
        internal CustomCheckBox UseUpnpDcc => useUpnpDcc;
        internal CustomCheckBox UseUpnpIdentd => useUpnpIdentd;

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
            tableLayoutPanel1 = new TableLayoutPanel();
            useUpnpIp = new CustomCheckBox();
            useUpnpDcc = new CustomCheckBox();
            useUpnpIdentd = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(useUpnpIp, 0, 0);
            tableLayoutPanel1.SetColumnSpan(useUpnpIp, 2);
            tableLayoutPanel1.Controls.Add(useUpnpDcc, 0, 1);
            tableLayoutPanel1.SetColumnSpan(useUpnpDcc, 2);
            tableLayoutPanel1.Controls.Add(useUpnpIdentd, 0, 2);
            tableLayoutPanel1.SetColumnSpan(useUpnpIdentd, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.TabIndex = 0;

            useUpnpIp.AutoSize = true;
            useUpnpIp.Name = "useUpnpIp";
            useUpnpIp.TabIndex = 0;
            useUpnpIp.UseVisualStyleBackColor = true;

            useUpnpDcc.AutoSize = true;
            useUpnpDcc.Name = "useUpnpDcc";
            useUpnpDcc.TabIndex = 1;
            useUpnpDcc.UseVisualStyleBackColor = true;

            useUpnpIdentd.AutoSize = true;
            useUpnpIdentd.Name = "useUpnpIdentd";
            useUpnpIdentd.TabIndex = 2;
            useUpnpIdentd.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "ServerUpnpTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
