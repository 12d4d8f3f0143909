using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;
using Dcc = ZensaLix.IRC.DCC.Dcc;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Asks whether to accept a DCC CHAT offer. Accept opens the chat tab and connects it the way
    /// an automatically started chat is; Ignore drops the offer.
    /// </summary>
    internal sealed class DccChatPopup : CustomForm
    {
        private IContainer components;
        private PictureBox pictureBox1;
        private Label label1;
        private CustomButton button1;
        private CustomButton button2;

        private readonly Server server;
        private readonly string nick;
        private readonly string hostIp;
        private readonly int hostPort;
        private readonly string secure;
        private readonly bool isSsl;

        internal DccChatPopup(Server server, string nick, string hostIp, int hostPort, string address, string secure, bool isSsl)
        {
            this.server = server;
            this.nick = nick;
            this.hostIp = hostIp;
            this.hostPort = hostPort;
            this.secure = secure;
            this.isSsl = isSsl;

            InitializeComponent();

            Icon = Icons.MainIcon;
            Name = "\u0003dccchatpopup|";
            Text = Language.DccChat + (server != null ? " - " + server.Network : string.Empty);
            // The address is only shown here; the connection uses hostIp and hostPort.
            label1.Text = string.Format(Language._0WantsToDccChatWithYou, nick + " (" + address + ")");
            pictureBox1.Image = SystemIcons.Question.ToBitmap();
            button1.Text = Language.Accept;
            button2.Text = Language.Ignore;

            // No owner is set, so the topmost state follows the main form.
            Shown += (sender, args) => { TopMost = Strings.CheckTopMost(Options.Options.MainForm); };
            SetDarkModeColors();
        }

        private void AcceptClick(object sender, EventArgs e)
        {
            // The shared counter is raised before the tab opens, so a failed open leaves that id
            // unused and the next chat gets a fresh one.
            var id = ++Options.Dcc.PassiveId;
            var window = WindowControl.OpenUserTab(server.Name, nick, true);
            // If no tab opens, nothing connects and the offer is dropped, as with Ignore.
            if (window != null)
            {
                // The tab and the chat entry get the same id string, which links the window to the
                // connection.
                window.DccId = id.ToString();
                Dcc.ChatRecive(Dcc.AddDccChat(id.ToString(), nick, hostIp, hostPort, server, false, isSsl, secure));
                Scripting.ClientMessage(Language.AcknowledgingChatRequest, window.Name);
            }
            // The popup closes whether or not the tab opened.
            Close();
        }

        private void IgnoreClick(object sender, EventArgs e)
        {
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

        private void InitializeComponent()
        {
            components = new Container();
            pictureBox1 = new PictureBox();
            label1 = new Label();
            button1 = new CustomButton();
            button2 = new CustomButton();
            ((ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();
            // 
            // pictureBox1
            // 
            pictureBox1.Location = new Point(12, 12);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(32, 32);
            pictureBox1.TabStop = false;
            // 
            // label1
            // 
            label1.AutoEllipsis = true;
            label1.Location = new Point(54, 12);
            label1.Name = "label1";
            label1.Size = new Size(270, 40);
            label1.TabIndex = 0;
            // 
            // button1
            // 
            button1.Location = new Point(168, 60);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 1;
            button1.Click += AcceptClick;
            // 
            // button2
            // 
            button2.Location = new Point(249, 60);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 2;
            button2.Click += IgnoreClick;
            // 
            // DccChatPopup
            // 
            AcceptButton = button1;
            CancelButton = button2;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(336, 95);
            Controls.Add(pictureBox1);
            Controls.Add(label1);
            Controls.Add(button1);
            Controls.Add(button2);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ((ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
        }
    }
}
