/*
 * Shows a crash dialog that offers to send the caught exception's details, plus an optional user
 * comment, as a form-encoded HTTP POST. The constructor stores the five exception strings and
 * fills in the localized texts. The two buttons then drive a two-step flow gated by dataSent. The
 * first click on either button ends the sending stage: button1 sends and button2 skips, and both
 * hide the comment box and relabel the buttons Continue and Exit. The second click closes the
 * dialog with OK or Cancel, so the caller can decide whether to keep running.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace ZensaLix.GUI
{
    public sealed class BugReports : Form
    {
        /// <summary>
        /// False until the first click on either button; once true, later clicks close the dialog
        /// instead of sending again.
        /// </summary>
        private bool dataSent;

        private System.ComponentModel.IContainer components;
        private TopPanel topPanel1;
        private Label label1;
        private Button button1;
        private Button button2;
        private TextBox textBox1;
        private Label label2;

        /// <summary>
        /// Set once from the constructor arguments. Each must be non-null, because sending calls
        /// Replace on every one of them.
        /// </summary>
        private readonly string data = String.Empty;
        private readonly string innerException = String.Empty;
        private readonly string message = String.Empty;
        private readonly string stackTrace = String.Empty;
        private readonly string targetSite = String.Empty;

        public BugReports(string targetSite, string message, string stackTrace, string innerException, string data)
        {
            this.targetSite = targetSite;
            this.message = message;
            this.stackTrace = stackTrace;
            this.innerException = innerException;
            this.data = data;

            // Creates the designer controls, so every assignment below that touches a control must
            // come after this call.
            InitializeComponent();

            Icon = Properties.Resources.AdiIRC4;

            Text = Language.SorryAdiIRCCrashed;
            topPanel1.Tag = Language.SorryAdiIRCCrashed;
            // The message is wrapped in double quotes before it goes into the localized sentence's
            // placeholder.
            label1.Text = String.Format(Language.ThereWasABugCausingAdiIRCToCrash, "\"" + message + "\"");
            button1.Text = Language.OK;
            button2.Text = Language.Cancel;
            label2.Text = Language.WhatDidYouDoWhenAdiIRCCrashed;
        }

        private void Button1Click(object sender, EventArgs e)
        {
            if (!dataSent)
            {
                try
                {
                    var ascii = new ASCIIEncoding();
                    // Ampersands are removed from every value so that no value can split into
                    // extra form fields; for example, a message "a&b=c" is sent as "ab=c".
                    string postData = "targetsite=" + targetSite.Replace("&", String.Empty);
                    postData += "&message=" + message.Replace("&", String.Empty);
                    postData += "&stacktrace=" + stackTrace.Replace("&", String.Empty);
                    postData += "&innerexception=" + innerException.Replace("&", String.Empty);
                    postData += "&data=" + data.Replace("&", String.Empty);
                    postData += "&version=1.8.7";
                    postData += "&build=" + 1297770566L;
                    postData += "&comment=" + textBox1.Text.Replace("&", String.Empty);
                    // ASCIIEncoding turns each non-ASCII character into a question mark, one byte
                    // per character, so ContentLength equals the length of postData.
                    byte[] byteData = ascii.GetBytes(postData);
                    var request = (HttpWebRequest) WebRequest.Create("http://www.bugtracker.example/submitbug.php");
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = byteData.Length;
                    Stream stream = request.GetRequestStream();
                    stream.Write(byteData, 0, byteData.Length);
                    stream.Close();
                    // Reached only when building the request and writing the body threw nothing;
                    // any exception goes to the catch, which logs it and shows the failure text
                    // instead.
                    label1.Text = Language.YourBugreportHasBeenSent;
                }
                catch (Exception ce)
                {
                    Tools.SDebug("Bugreport send: " + ce.Message);
                    label1.Text = Language.ThereWasAnErrorSendingTheBugReport;
                }
                // Runs after both success and failure, switching the dialog to its closing stage.
                textBox1.Visible = false;
                label2.Visible = false;
                button1.Text = Language.Continue;
                button2.Text = Language.Exit;
                dataSent = true;
                return;
            }
            // Second click: setting DialogResult closes the modal dialog with OK.
            DialogResult = DialogResult.OK;
        }

        private void Button2Click(object sender, EventArgs e)
        {
            // The comment box is hidden on either stage, since no report will be sent from here.
            textBox1.Visible = false;
            label2.Visible = false;
            if (dataSent)
            {
                // A click after a send or a skip closes the dialog with Cancel.
                DialogResult = DialogResult.Cancel;
                return;
            }
            button1.Text = Language.Continue;
            button2.Text = Language.Exit;
            label1.Text = Language.IfYouWantToContinue;
            // Ends the sending stage without sending, so button1 now closes the dialog with OK.
            dataSent = true;
        }

        protected override void Dispose(bool disposing)
        {
            // Releases designer components only on explicit disposal, not on the finalizer path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the controls at fixed pixel positions and wires both button clicks. label1
        /// auto-sizes from zero width to fit the text set in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new Label();
            button1 = new Button();
            button2 = new Button();
            textBox1 = new TextBox();
            label2 = new Label();
            topPanel1 = new TopPanel();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(7, 44);
            label1.Name = "label1";
            label1.Size = new Size(0, 13);
            label1.TabIndex = 1;
            // 
            // button1
            // 
            button1.Location = new Point(6, 243);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 2;
            button1.UseVisualStyleBackColor = true;
            button1.Click += Button1Click;
            // 
            // button2
            // 
            button2.Location = new Point(87, 243);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 3;
            button2.UseVisualStyleBackColor = true;
            button2.Click += Button2Click;
            // 
            // textBox1
            // 
            textBox1.Location = new Point(6, 177);
            textBox1.Multiline = true;
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(365, 61);
            textBox1.TabIndex = 4;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(7, 158);
            label2.Name = "label2";
            label2.Size = new Size(197, 13);
            label2.TabIndex = 5;
            // 
            // topPanel1
            // 
            topPanel1.Dock = DockStyle.Top;
            topPanel1.Location = new Point(0, 0);
            topPanel1.Name = "topPanel1";
            topPanel1.Size = new Size(383, 29);
            topPanel1.TabIndex = 0;
            // 
            // BugReports
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(383, 273);
            Controls.Add(label2);
            Controls.Add(textBox1);
            Controls.Add(button2);
            Controls.Add(button1);
            Controls.Add(label1);
            Controls.Add(topPanel1);
            Name = "BugReports";
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
