/*
 * Shows a modal form for one server of a network: the constructor loads the given server's fields,
 * or the default port for a new one, and SaveClick writes them back. An edited server is changed
 * in place. A new one is created with the network's name and added to network.Servers only on
 * save, so Cancel changes nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;
using static ZensaLix.Options.Networks;

namespace ZensaLix.GUI.NetworkListPanels
{
    /// <summary>
    /// Dialog that adds a server to a network, or edits one of its servers. Saving writes the
    /// fields into the server (a new one is added to the network) and closes with DialogResult OK.
    /// </summary>
    internal sealed class AddEditServer : DarkModeForm
    {
        private readonly Network network;
        private readonly NetworkServer networkServer;
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private TextBoxFix hostname;
        private TextBoxFix ports;
        private TextBoxFix password;
        private TextBoxFix description;
        private CustomCheckBox ssl;
        private CustomCheckBox tls;
        private FlowLayoutPanel buttons;
        private CustomButton button1;
        private CustomButton button2;

        internal AddEditServer(Network network, NetworkServer networkServer)
        {
            this.network = network;
            this.networkServer = networkServer;
            InitializeComponent();
            Icon = Icons.MainIcon;

            Text = networkServer == null ? Language.AddServer : Language.Edit + " " + Language.Server;
            label1.Text = string.Format("{0}:", Language.Hostname);
            label2.Text = string.Format("{0}:", Language.Ports);
            label3.Text = string.Format("{0}:", Language.Password);
            label4.Text = string.Format("{0}:", Language.Description);
            ssl.Text = "SSL";
            tls.Text = "TLS";
            button1.Text = Language.Save;
            button2.Text = Language.Cancel;

            if (networkServer != null)
            {
                hostname.Text = networkServer.Hostname;
                ports.Text = networkServer.Ports;
                password.Text = networkServer.Password;
                description.Text = networkServer.Description;
                ssl.Checked = networkServer.Ssl;
                tls.Checked = networkServer.Tls;
            }
            else
            {
                // A new server's ports field starts filled with the default port, so an untouched
                // form saves that value.
                ports.Text = ServerOptions.DefaultPort;
            }

            SetDarkModeColors();
        }

        /// <summary>
        /// A blank hostname keeps the dialog open; blank ports take the default port.
        /// </summary>
        private void SaveClick(object sender, EventArgs e)
        {
            // A hostname of only spaces counts as blank, and returning leaves the dialog open with
            // no DialogResult set.
            if (string.IsNullOrEmpty(hostname.Text.Trim()))
            {
                return;
            }
            // NetworkName is set only when creating; an edited server keeps whatever network name
            // it already had.
            NetworkServer server = networkServer ?? new NetworkServer { NetworkName = network.Name };
            server.Hostname = hostname.Text.Trim();
            // Ports are trimmed, and a blank field falls back to the default, so a user who clears
            // it still saves a port. Otherwise the text is stored as typed, with no parsing.
            server.Ports = string.IsNullOrEmpty(ports.Text.Trim()) ? ServerOptions.DefaultPort : ports.Text.Trim();
            server.Password = password.Text;
            server.Description = description.Text;
            server.Ssl = ssl.Checked;
            server.Tls = tls.Checked;
            if (networkServer == null)
            {
                network.Servers.Add(server);
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void CancelClick(object sender, EventArgs e)
        {
            // Closing a modal form without a DialogResult reports Cancel, so the caller sees the
            // server left as it was.
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a seven-row grid with labels on the left and inputs on the right. Enter runs
        /// Save and Escape runs Cancel through AcceptButton and CancelButton, and the password box
        /// hides its characters.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            label1 = new Label();
            label2 = new Label();
            label3 = new Label();
            label4 = new Label();
            hostname = new TextBoxFix();
            ports = new TextBoxFix();
            password = new TextBoxFix();
            description = new TextBoxFix();
            ssl = new CustomCheckBox();
            tls = new CustomCheckBox();
            buttons = new FlowLayoutPanel();
            button1 = new CustomButton();
            button2 = new CustomButton();
            tableLayoutPanel1.SuspendLayout();
            buttons.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(label1, 0, 0);
            tableLayoutPanel1.Controls.Add(hostname, 1, 0);
            tableLayoutPanel1.Controls.Add(label2, 0, 1);
            tableLayoutPanel1.Controls.Add(ports, 1, 1);
            tableLayoutPanel1.Controls.Add(label3, 0, 2);
            tableLayoutPanel1.Controls.Add(password, 1, 2);
            tableLayoutPanel1.Controls.Add(label4, 0, 3);
            tableLayoutPanel1.Controls.Add(description, 1, 3);
            tableLayoutPanel1.Controls.Add(ssl, 1, 4);
            tableLayoutPanel1.Controls.Add(tls, 1, 5);
            tableLayoutPanel1.Controls.Add(buttons, 1, 6);
            tableLayoutPanel1.Location = new Point(9, 9);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 7;
            tableLayoutPanel1.TabIndex = 0;

            label1.Anchor = AnchorStyles.Left;
            label1.AutoSize = true;
            label1.Name = "label1";
            label2.Anchor = AnchorStyles.Left;
            label2.AutoSize = true;
            label2.Name = "label2";
            label3.Anchor = AnchorStyles.Left;
            label3.AutoSize = true;
            label3.Name = "label3";
            label4.Anchor = AnchorStyles.Left;
            label4.AutoSize = true;
            label4.Name = "label4";

            hostname.Name = "hostname";
            hostname.Size = new Size(240, 20);
            hostname.TabIndex = 0;
            ports.Name = "ports";
            ports.Size = new Size(240, 20);
            ports.TabIndex = 1;
            password.Name = "password";
            password.Size = new Size(240, 20);
            password.TabIndex = 2;
            password.UseSystemPasswordChar = true;
            description.Name = "description";
            description.Size = new Size(240, 20);
            description.TabIndex = 3;

            ssl.AutoSize = true;
            ssl.Name = "ssl";
            ssl.TabIndex = 4;
            ssl.UseVisualStyleBackColor = true;
            tls.AutoSize = true;
            tls.Name = "tls";
            tls.TabIndex = 5;
            tls.UseVisualStyleBackColor = true;

            buttons.AutoSize = true;
            buttons.Controls.Add(button1);
            buttons.Controls.Add(button2);
            buttons.Name = "buttons";
            buttons.TabIndex = 6;
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 0;
            button1.UseVisualStyleBackColor = true;
            button1.Click += SaveClick;
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 1;
            button2.UseVisualStyleBackColor = true;
            button2.Click += CancelClick;

            AcceptButton = button1;
            CancelButton = button2;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(tableLayoutPanel1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AddEditServer";
            Padding = new Padding(9);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            buttons.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
