/*
 * A dialog that reports an error and lets the user send a report with a comment, continue, close,
 * or view details. The constructor logs the error text and positions the form over the main window
 * when that window is still alive. It also keeps the five error strings for the send and details
 * buttons. Button1Click builds an ampersand-separated body from those strings, the version values
 * and the comment, then posts it, with one attempt per dialog. Continue sets DialogResult to OK
 * while Close is the cancel button, so a caller can tell them apart.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI
{
    internal sealed class BugReports : DarkModeForm
    {
        private readonly string data;
        private readonly string innerException;
        private readonly string message;
        private readonly string stackTrace;
        private readonly string targetSite;
        /// <summary>
        /// Set after the first send attempt, whether it succeeded or failed, so later clicks on
        /// Send return at once.
        /// </summary>
        private bool dataSent;
        private System.ComponentModel.IContainer components;
        private TopPanel topPanel1;
        private CustomButton button1;
        private CustomButton button2;
        private TextBoxFix textBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label4;
        private CustomButton button3;
        private CustomButton button4;

        internal BugReports(string targetSite, string message, string stackTrace, string innerException, string data)
        {
            Tools.SDebug(@"-------------");
            Tools.SDebug("Bugreport: " + message);
            Tools.SDebug(innerException);
            Tools.SDebug(stackTrace);
            Tools.SDebug(@"-------------");

            // Prefers the active form as the anchor. If the main form is missing or being
            // disposed, the dialog centers on screen and mainForm becomes null.
            var mainForm = Form.ActiveForm ?? Options.Options.MainForm;
            if (Options.Options.MainForm == null || Options.Options.MainForm.Disposing || Options.Options.MainForm.IsDisposed)
            {
                mainForm = null;
                StartPosition = FormStartPosition.CenterScreen;
            }
            else
            {
                // Centers over the anchor in screen coordinates, then replaces the anchor with the
                // form MainForm.GetTopForm returns. The Shown handler passes that form to
                // CheckTopMost.
                var loc = mainForm.PointToScreen(Point.Empty);
                loc.X += (mainForm.Width - Width) / 2;
                loc.Y += (mainForm.Height - Height) / 2;
                Location = loc;
                mainForm = MainForm.GetTopForm(mainForm);
            }
            this.targetSite = targetSite;
            this.message = message;
            this.stackTrace = stackTrace;
            this.innerException = innerException;
            this.data = data;
            InitializeComponent();
            // TopMost is decided on Shown, using the captured mainForm, which is null in the
            // screen-centered case.
            Shown += (sender, args) =>
            {
                TopMost = Strings.CheckTopMost(mainForm);
            };
            KeyPreview = true;
            KeyDown += GlobalKeyDown.Down;
            Icon = Icons.MainIcon;
            Text = Language.SorryZensaLixCrashed;
            textBox1.KeyDown += TextBox1OnKeyDown;
            button1.Text = Language.Send;
            label1.Text = Language.ThereWasAnErrorCausingZensaLixToCrash;
            label4.Text = Language.WhatDidYouDoWhenZensaLixCrashed;
            button3.Text = Language.Continue;
            button2.Text = Language.Close;
            button4.Text = Language.Details;
            topPanel1.Tag = Language.SorryZensaLixCrashed;
            SetDarkModeColors();
        }

        /// <summary>
        /// Ctrl+A in the comment box selects all its text. Marking the event handled and
        /// suppressing the key press stops the keystroke from reaching the box as input, while
        /// other keys pass through unchanged.
        /// </summary>
        private void TextBox1OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Modifiers != Keys.Control || e.KeyCode != Keys.A)
            {
                return;
            }
            e.Handled = true;
            e.SuppressKeyPress = true;
            textBox1.SelectAll();
        }
        /// <summary>
        ///     Handles the Click event of the button1 control.
        /// </summary>
        private void Button1Click(object sender, EventArgs e)
        {
            if (dataSent)
                return;
            try
            {
                // Ampersands are removed from each value so that none can add extra fields to the
                // ampersand-separated body. A null field throws here and ends in the catch.
                var postData = "targetsite=" + targetSite.Replace("&", string.Empty);
                postData += "&message=" + message.Replace("&", string.Empty);
                postData += "&stacktrace=" + stackTrace.Replace("&", string.Empty);
                postData += "&innerexception=" + innerException.Replace("&", string.Empty);
                postData += "&data=" + data.Replace("&", string.Empty);
                postData += "&version=" + Constants.FullVersion;
                postData += "&build=" + 1698614330L;
                postData += "&comment=" + textBox1.Text.Replace("&", string.Empty);

                // The comment box is hidden and Send disabled only after the post returns without
                // throwing.
                Web.Post("https://www.bugs-portal.example/submitbug.php", postData);
                textBox1.Visible = false;
                label4.Visible = false;
                label1.Text = Language.YourBugreportHasBeenSent;
                button1.Enabled = false;
            }
            catch (Exception ex)
            {
                // On failure the error is logged and shown in label1, and the comment box stays
                // visible.
                Tools.SDebug("Bugreport send: " + ex.Message);
                label1.Text =
                    Language.ThereWasAnErrorSendingTheBugReport;
            }
            dataSent = true;
        }

        /// <summary>
        ///     Handles the Click event of the button2 control.
        /// </summary>
        private void Button2Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        ///     Handles the Click event of the button3 control.
        /// </summary>
        private void Button3Click(object sender, EventArgs e)
        {
            // The OK result marks Continue, distinct from the Cancel result set on the Close
            // button.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        ///     Handles the Click event of the button4 control.
        /// </summary>
        private void Button4Click(object sender, EventArgs e)
        {
            // Shows the message, target site and stack trace, separated by blank lines, in a
            // ToolWindow owned by this dialog. The inner exception and data strings are left out.
            var tw = new ToolWindow(Language.Details, message + Environment.NewLine + Environment.NewLine + targetSite +
                                                       Environment.NewLine + Environment.NewLine + stackTrace, this);
            tw.Show();
        }

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        ///     true if managed resources should be
        ///     disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            topPanel1 = new TopPanel();
            button1 = new CustomButton();
            button2 = new CustomButton();
            textBox1 = new TextBoxFix();
            label1 = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            button3 = new CustomButton();
            button4 = new CustomButton();
            SuspendLayout();
            //
            // topPanel1
            // 
            topPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            topPanel1.Location = new System.Drawing.Point(0, 0);
            topPanel1.Name = "topPanel1";
            topPanel1.Size = new System.Drawing.Size(383, 29);
            topPanel1.TabIndex = 0;
            // 
            // button1
            // 
            button1.Location = new System.Drawing.Point(6, 249);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(75, 23);
            button1.TabIndex = 4;
            button1.UseVisualStyleBackColor = true;
            button1.Click += Button1Click;
            // 
            // button2
            // 
            button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            button2.Location = new System.Drawing.Point(168, 249);
            button2.Name = "button2";
            button2.Size = new System.Drawing.Size(75, 23);
            button2.TabIndex = 6;
            button2.UseVisualStyleBackColor = true;
            button2.Click += Button2Click;
            // 
            // textBox1
            // 
            textBox1.Location = new System.Drawing.Point(6, 183);
            textBox1.Multiline = true;
            textBox1.Name = "textBox1";
            textBox1.Size = new System.Drawing.Size(365, 61);
            textBox1.TabIndex = 3;
            textBox1.AcceptsReturn = true;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(9, 40);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(0, 13);
            label1.TabIndex = 1;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(9, 164);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(0, 13);
            label4.TabIndex = 2;
            // 
            // button3
            // 
            button3.DialogResult = System.Windows.Forms.DialogResult.OK;
            button3.Location = new System.Drawing.Point(87, 249);
            button3.Name = "button3";
            button3.Size = new System.Drawing.Size(75, 23);
            button3.TabIndex = 5;
            button3.UseVisualStyleBackColor = true;
            button3.Click += Button3Click;
            // 
            // button4
            // 
            button4.Location = new System.Drawing.Point(250, 249);
            button4.Name = "button4";
            button4.Size = new System.Drawing.Size(75, 23);
            button4.TabIndex = 7;
            button4.UseVisualStyleBackColor = true;
            button4.Click += Button4Click;
            // 
            // BugReports
            // 
            AcceptButton = button1;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = button2;
            ClientSize = new System.Drawing.Size(383, 282);
            Controls.Add(button4);
            Controls.Add(button3);
            Controls.Add(label4);
            Controls.Add(label1);
            Controls.Add(textBox1);
            Controls.Add(button2);
            Controls.Add(button1);
            Controls.Add(topPanel1);
            KeyPreview = true;
            Name = "BugReports";
            StartPosition = FormStartPosition.Manual;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
