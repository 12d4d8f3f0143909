using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;
using Dcc = ZensaLix.IRC.DCC.Dcc;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Asks whether to accept a DCC SEND offer. Accept saves the file into the DCC folder (the
    /// script-chosen one or the folder DccFolders picks), replacing an existing file; Resume asks
    /// the sender to go on from the end of the existing file; Save as picks another file; Ignore
    /// drops the offer.
    /// </summary>
    internal sealed class DccPopup : CustomForm
    {
        private IContainer components;
        private PictureBox pictureBox1;
        private Label label1;
        private CustomButton button1;
        private CustomButton button2;
        private CustomButton button3;
        private CustomButton button4;

        private readonly string fileName;
        private readonly long fileSize;
        private readonly string nick;
        private readonly string hostIp;
        private readonly int hostPort;
        private readonly string ticket;
        private readonly Server server;
        private readonly bool isSend;
        private readonly bool isSsl;
        private readonly string fullPath;

        internal DccPopup(string fileName, long fileSize, string nick, string hostIp, int hostPort, string ticket, Server server,
            bool isSend, string address, bool fileExists, bool isSsl, string dccFolder)
        {
            this.fileName = fileName;
            this.fileSize = fileSize;
            this.nick = nick;
            this.hostIp = hostIp;
            this.hostPort = hostPort;
            this.ticket = ticket;
            this.server = server;
            this.isSend = isSend;
            this.isSsl = isSsl;
            // A folder chosen by a script is resolved through Files.FindPath; otherwise DccFolders
            // picks one from the file name and the nick.
            var directory = !string.IsNullOrEmpty(dccFolder) ? Files.FindPath(dccFolder) : DccFolders.GetFolder(fileName, nick);
            // Only the saved name goes through Logging.FixLogChars; the label, the transfer entry
            // and the RESUME request keep the name as offered.
            fullPath = Files.Combine(directory, Logging.FixLogChars(fileName));

            InitializeComponent();

            Icon = Icons.MainIcon;
            Name = "\u0003dccpopup|";
            Text = Language.DccGet + (server != null ? " - " + server.Network : string.Empty);
            label1.Text = string.Format(Language._0WantsToDccSendYouFile1, nick + " (" + address + ")", fileName) + Environment.NewLine +
                          Language.Size + ": " + Strings.BytesToReadable(fileSize) + Environment.NewLine +
                          (fileExists ? Language.Overwrite + ": " : string.Empty) + fullPath;
            pictureBox1.Image = SystemIcons.Question.ToBitmap();
            button1.Text = fileExists ? Language.Overwrite : Language.Accept;
            button2.Text = Language.Resume;
            // Resume needs bytes already on disk, so it is offered only when the file exists.
            button2.Visible = fileExists;
            button3.Text = Language.SaveAs;
            button4.Text = Language.Ignore;

            // TopMost is set once shown, following the main window's setting.
            Shown += (sender, args) => { TopMost = Strings.CheckTopMost(Options.Options.MainForm); };
            SetDarkModeColors();
        }

        private void Receive(string path)
        {
            try
            {
                // Accept and Save as always replace an existing file, so an older copy is removed
                // before the transfer opens it.
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception)
            {
                // The transfer reports the failure to write the file.
            }
            Options.Options.MainForm.DockManager.EnsureVisible(Options.Options.MainForm.DockManager.TransferMonitor);
            // Secure offers are queued as SGET, plain ones as GET.
            Dcc.Receive(Dcc.AddDccFile(nick, hostIp, hostPort, fileName, path, server, fileSize, isSend,
                isSsl ? "SGET" : "GET", isSsl, ticket));
        }

        private void AcceptClick(object sender, EventArgs e)
        {
            Receive(fullPath);
            Close();
        }

        private void ResumeClick(object sender, EventArgs e)
        {
            var file = new FileInfo(fullPath);
            // The entry must exist before RESUME is sent, because its ResumeBytes gives the offset
            // in the request.
            var dccFile = Dcc.AddDccFile(nick, hostIp, hostPort, fileName, fullPath, server, fileSize, isSend,
                isSsl ? "SGET" : "GET", isSsl, ticket);
            // If no entry is created, no RESUME goes out and the popup just closes.
            if (dccFile != null)
            {
                // As with automatic resume, the tail of the file is fetched again.
                dccFile.ResumeBytes = Math.Max(0, file.Length - Options.Dcc.DccResumeBytes);
                Options.Options.MainForm.DockManager.EnsureVisible(Options.Options.MainForm.DockManager.TransferMonitor);
                // Sent as DCC RESUME, the quoted name, the sender's port and the offset; the
                // ticket is appended only when one was offered.
                var dccCommand = "DCC RESUME " + Dcc.Qt(fileName) + " " + hostPort + " " + dccFile.ResumeBytes +
                                 (!string.IsNullOrEmpty(ticket) ? " " + ticket : string.Empty);
                Scripting.ExecuteAlias("/!.ctcp " + dccFile.Nick + " " + dccCommand, dccFile.Server.Name);
            }
            Close();
        }

        private void SaveAsClick(object sender, EventArgs e)
        {
            // The picker starts at the default path. Cancelling it leaves the popup open so
            // another choice can be made.
            var path = Choose.SaveFile(this, fullPath, string.Empty);
            if (string.IsNullOrEmpty(path))
                return;
            Receive(path);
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
            button3 = new CustomButton();
            button4 = new CustomButton();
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
            label1.Size = new Size(330, 60);
            label1.TabIndex = 0;
            // 
            // button1
            // 
            button1.Location = new Point(66, 82);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 1;
            button1.Click += AcceptClick;
            // 
            // button2
            // 
            button2.Location = new Point(147, 82);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 2;
            button2.Click += ResumeClick;
            // 
            // button3
            // 
            button3.Location = new Point(228, 82);
            button3.Name = "button3";
            button3.Size = new Size(75, 23);
            button3.TabIndex = 3;
            button3.Click += SaveAsClick;
            // 
            // button4
            // 
            button4.Location = new Point(309, 82);
            button4.Name = "button4";
            button4.Size = new Size(75, 23);
            button4.TabIndex = 4;
            button4.Click += IgnoreClick;
            // 
            // DccPopup
            // 
            AcceptButton = button1;
            CancelButton = button4;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(396, 117);
            Controls.Add(pictureBox1);
            Controls.Add(label1);
            Controls.Add(button1);
            Controls.Add(button2);
            Controls.Add(button3);
            Controls.Add(button4);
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
