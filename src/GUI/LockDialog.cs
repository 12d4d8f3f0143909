using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Password dialog of the client lock. With no lock password yet it asks for one and stores
    /// its MD5 in MainForm.PasswordHash (MainForm.Lock then locks). While locked it asks the
    /// password and, when its MD5 matches, unlocks and shows the main window again.
    /// </summary>
    internal sealed class LockDialog : CustomForm
    {
        private IContainer components;
        private Label label1;
        private TextBoxFix textBox1;
        private CustomButton button1;
        private CustomButton button2;

        /// <summary>
        /// True when the dialog sets a new password, false when it unlocks.
        /// </summary>
        private readonly bool setPassword;

        internal LockDialog()
        {
            InitializeComponent();
            // The mode is fixed here. A hash set later does not turn an open dialog into an unlock
            // dialog.
            setPassword = string.IsNullOrEmpty(Options.Options.MainForm.PasswordHash);

            Icon = Icons.MainIcon;
            Name = "\u0003lock|";
            Text = setPassword ? Language.Password : Language.Locked;
            label1.Text = Language.Password + ":";
            button1.Text = Language.OK;
            button2.Text = Language.Cancel;
            // The unlock dialog stands alone, since its owner, the main window, is hidden.
            ShowInTaskbar = !setPassword;
            // When setting a password the dialog centres on its parent; when unlocking it centres
            // on the screen.
            StartPosition = setPassword ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
            Shown += (sender, args) => { textBox1.Focus(); };

            SetDarkModeColors();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Options.Options.MainForm.LockDialog = null;
        }

        private void OkClick(object sender, EventArgs e)
        {
            // An empty box is neither stored nor checked; focus just returns to it.
            if (string.IsNullOrEmpty(textBox1.Text))
            {
                textBox1.Focus();
                return;
            }

            // Setting and unlocking hash with the same call, so the same text gives the same hash.
            var hash = Other.Md5(new List<string> { textBox1.Text }, null, 0);
            if (setPassword)
            {
                // Only the hash is stored here; locking itself happens elsewhere.
                Options.Options.MainForm.PasswordHash = hash;
                DialogResult = DialogResult.OK;
                Close();
                return;
            }

            // A wrong password keeps the lock and clears the box for another try.
            if (hash != Options.Options.MainForm.PasswordHash)
            {
                textBox1.Clear();
                textBox1.Focus();
                return;
            }

            // Locked is cleared before the main window is shown again.
            Options.Options.MainForm.Locked = false;
            DialogResult = DialogResult.OK;
            Close();
            Options.Options.MainForm.RealMainFormToggleDisplay(true, false);
        }

        private void CancelClick(object sender, EventArgs e)
        {
            // Cancel changes nothing, so a locked client stays locked.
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
            label1 = new Label();
            textBox1 = new TextBoxFix();
            button1 = new CustomButton();
            button2 = new CustomButton();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 15);
            label1.Name = "label1";
            label1.TabIndex = 0;
            // 
            // textBox1
            // 
            textBox1.Location = new Point(90, 12);
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(182, 20);
            textBox1.TabIndex = 1;
            textBox1.UseSystemPasswordChar = true;
            // 
            // button1
            // 
            button1.Location = new Point(116, 44);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 2;
            button1.Click += OkClick;
            // 
            // button2
            // 
            button2.Location = new Point(197, 44);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 3;
            button2.Click += CancelClick;
            // 
            // LockDialog
            // 
            AcceptButton = button1;
            CancelButton = button2;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(284, 79);
            Controls.Add(label1);
            Controls.Add(textBox1);
            Controls.Add(button1);
            Controls.Add(button2);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
