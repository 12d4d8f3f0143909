/*
 * Shows a server's SSL certificate text in a small dialog, in one of two modes chosen by the
 * display flag. In warning mode it asks the user to accept or cancel. It can also remember the
 * certificate hash for the server in ServerOptions, and it cancels itself after one minute through
 * a timer. In display mode it only shows the certificate, with a larger text box and an OK button.
 * The caller gets the result through DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace ZensaLix.GUI
{
    internal sealed class SslCertificateDisplay : Controls.DarkModeForm
    {
        /// <summary>
        /// Hash and server name that button1_Click stores when the user chooses to remember the
        /// certificate.
        /// </summary>
        private readonly string hash;
        private readonly string server;
        /// <summary>
        /// When true, accepting never writes the certificate store, whatever the check box says.
        /// </summary>
        private readonly bool preventCache;
        /// <summary>
        /// True for plain display mode, false for the accept-or-cancel warning.
        /// </summary>
        private readonly bool display;

        private System.ComponentModel.IContainer components;
        private PictureBox pictureBox1;
        private Controls.TextBoxFix textBoxFix1;
        private Controls.CustomCheckBox checkBox1;
        private Controls.CustomButton button1;
        private Controls.CustomButton button2;
        private Controls.TextBoxFix textBoxFix2;
        private Controls.TextBoxFix textBoxFix3;

        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        
        internal SslCertificateDisplay(string server, string port, string hash, string text, bool tls, bool display, bool isValid, bool preventCache)
        {
            this.display = display;
            this.server = server;
            this.hash = hash;
            this.preventCache = preventCache;
            InitializeComponent();
            Shown += (sender, args) => TopMost = Utils.Strings.CheckTopMost(Options.Options.MainForm);
            KeyPreview = true;
            // Shows the ok image for a valid certificate and the system warning icon otherwise.
            pictureBox1.Image = isValid ? Properties.Resources.ok : SystemIcons.Warning.ToBitmap();
            checkBox1.Text = Language.AutomaticallyAcceptThisCertificate;
            button1.Text = Language.OK;
            button2.Text = Language.Cancel;
            // The heading names the server and port. In warning mode it reads as server (port); in
            // display mode it carries a '*' marker when tls is true and '+' otherwise, and any
            // doubled marker is then reduced to one.
            textBoxFix2.Text = (!display ? string.Format(Language.YourConnectionToThisServer, string.Format("{0} ({1})", server, port)) : string.Format(Language.ConnectedTo012, server, tls ? "*" : "+", port)).Replace("++", "+").Replace("**", "*");
            textBoxFix1.Text = text;
            textBoxFix1.Select(0, 0);
            textBoxFix3.Text = Language.IfYouTrustThisCertificate;
            Text = Constants.AppTitleName + (!display ? Language.SSLCertificateWarning : Language.SSLCertificate);
            textBoxFix3.Visible = !display;
            button2.Visible = !display;
            checkBox1.Visible = !display;
            // Centers the dialog over the main form by starting from its screen origin and adding
            // half the difference in width and height; this relies on StartPosition.Manual from
            // InitializeComponent.
            Point loc = Options.Options.MainForm.PointToScreen(new Point(0, 0));
            loc.X += (Options.Options.MainForm.Width - Width) / 2;
            loc.Y += (Options.Options.MainForm.Height - Height) / 2;
            this.Location = loc;
            SetDarkModeColors();
            if (display)
            {
                textBoxFix1.Location = new Point(65, 38);
                textBoxFix1.Size = new Size(369, 299);
                textBoxFix1.BringToFront();
            }
            else
            {
                // After 60000 ms, one minute without an answer, the dialog cancels itself through
                // button2_Click.
                timer.Interval = 60000;
                timer.Tick += button2_Click;
                timer.Start();
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            if (display)
                Close();
            timer.Stop();
            // Any stored hash for this server is removed first, so Add never meets an existing
            // key, and then the store is saved.
            if (checkBox1.Checked && !preventCache)
            {
                if (Options.ServerOptions.Certificates.ContainsKey(server))
                    Options.ServerOptions.Certificates.Remove(server);
                Options.ServerOptions.Certificates.Add(server, hash);
                Options.ServerOptions.SaveCerts();
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Used by the cancel button and by the timer; stopping the timer first keeps it from
        /// firing again.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            timer.Stop();
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            pictureBox1 = new PictureBox();
            textBoxFix1 = new Controls.TextBoxFix();
            checkBox1 = new Controls.CustomCheckBox();
            button1 = new Controls.CustomButton();
            button2 = new Controls.CustomButton();
            textBoxFix2 = new Controls.TextBoxFix();
            textBoxFix3 = new Controls.TextBoxFix();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();
            // 
            // pictureBox1
            // 
            pictureBox1.Location = new Point(12, 12);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(40, 45);
            pictureBox1.TabIndex = 0;
            pictureBox1.TabStop = false;
            // 
            // textBoxFix1
            // 
            textBoxFix1.Location = new Point(65, 78);
            textBoxFix1.Multiline = true;
            textBoxFix1.Name = "textBoxFix1";
            textBoxFix1.ReadOnly = true;
            textBoxFix1.ScrollBars = ScrollBars.Vertical;
            textBoxFix1.Size = new Size(369, 199);
            textBoxFix1.TabIndex = 1;
            // 
            // checkBox1
            // 
            checkBox1.AutoSize = true;
            checkBox1.Location = new Point(65, 324);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new Size(15, 14);
            checkBox1.TabIndex = 3;
            checkBox1.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            button1.Location = new Point(65, 347);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 4;
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // button2
            // 
            button2.DialogResult = DialogResult.Cancel;
            button2.Location = new Point(146, 347);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 5;
            button2.UseVisualStyleBackColor = true;
            button2.Click += button2_Click;
            // 
            // textBoxFix2
            // 
            textBoxFix2.BorderStyle = BorderStyle.None;
            textBoxFix2.TabStop = false;
            textBoxFix2.Location = new Point(65, 12);
            textBoxFix2.Multiline = true;
            textBoxFix2.Name = "textBoxFix2";
            textBoxFix2.ReadOnly = true;
            textBoxFix2.Size = new Size(369, 60);
            textBoxFix2.TabIndex = 0;
            // 
            // textBoxFix3
            // 
            textBoxFix3.BorderStyle = BorderStyle.None;
            textBoxFix3.TabStop = false;
            textBoxFix3.Location = new Point(65, 283);
            textBoxFix3.Multiline = true;
            textBoxFix3.Name = "textBoxFix3";
            textBoxFix3.ReadOnly = true;
            textBoxFix3.Size = new Size(369, 35);
            textBoxFix3.TabIndex = 2;
            // 
            // SslCertificateDisplay
            // 
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            AcceptButton = button1;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = button2;
            ClientSize = new Size(474, 381);
            Controls.Add(textBoxFix3);
            Controls.Add(textBoxFix2);
            Controls.Add(button2);
            Controls.Add(button1);
            Controls.Add(checkBox1);
            Controls.Add(textBoxFix1);
            Controls.Add(pictureBox1);
            Name = "SslCertificateDisplay";
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }

}
