/*
 * Dialog for adding or editing one address mask, with an optional removal timer in minutes. The
 * constructor turns the selected list index into a list name and asks the channel for that mask's
 * timer. It uses the timer to pre-fill the checkbox and minute box, then centres itself over the
 * owner. Save closes with OK only for a non-blank mask, and the entered values are exposed through
 * Mask, Unset and UnsetAt.
 */
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.Options;
using ZensaLix.Utils;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.GUI
{
    internal sealed class AddEditMaskForm : DarkModeForm
    {
        private IContainer components;
        private Label label1;
        private TextBoxFix textBoxFix1;
        private CustomCheckBox checkBox1;
        private CustomNumeric customNumeric1;
        private Label label2;
        private CustomButton button1;
        private CustomButton button2;

        internal AddEditMaskForm(Form form, int selected, string mask, Channel channel)
        {
            var bname = "b";
            // Index 1, 2 and 3 select "e", "I" and "q"; 0 or any other value keeps "b", the name
            // passed to GetBanTimers.
            switch (selected)
            {
                case 1:
                    bname = "e";
                    break;
                case 2:
                    bname = "I";
                    break;
                case 3:
                    bname = "q";
                    break;
            }

            InitializeComponent();
            Icon = Icons.MainIcon;

            label1.Text = string.IsNullOrEmpty(mask) ? Language.AddAddress : Language.EditAddress;
            checkBox1.Text = $@"{Language.RemoveBanIn}:";
            label2.Text = Language.mins;

            button1.Text = Language.Save;
            button2.Text = Language.Close;

            Text = string.IsNullOrEmpty(mask) ? Language.AddAddress : Language.EditAddress;

            customNumeric1.Maximum = 35000;
            textBoxFix1.Text = mask;
            customNumeric1.Enabled = false;
            // Attached before Checked is assigned below, so pre-checking an existing timer also
            // enables the minute box; attached later, the box would stay disabled.
            checkBox1.CheckedChanged += (a, b) => { customNumeric1.Enabled = checkBox1.Checked; };

            var timers = channel.GetBanTimers(bname);
            var currentTimer = channel.GetUnsetTimer(mask, timers);
            // An empty mask means adding, so the box starts unchecked even if GetUnsetTimer
            // returns a timer.
            checkBox1.Checked = !string.IsNullOrEmpty(mask) && currentTimer != null;

            if (checkBox1.Checked && currentTimer != null)
            {
                // Integer division truncates: an Interval of 300000 gives 5, and 90000 gives 1.
                customNumeric1.Value = currentTimer.Interval / 1000 / 60;
            }

            if (form != null)
            {
                Shown += (sender, args) => { TopMost = Strings.CheckTopMost(form); };

                var location = form.PointToScreen(Point.Empty);
                // Centres over the owner, less 12 px; an 800-px-wide owner and a 230-px-wide
                // dialog give an X offset of (800 - 230 - 12) / 2 = 279.
                location.X += (form.Width - Width - 12) / 2;
                location.Y += (form.Height - Height - 12) / 2;
                Location = location;
            }

            SetDarkModeColors();
        }

        /// <summary>
        /// Trimmed, matching the test button1_Click uses to refuse an empty mask.
        /// </summary>
        internal string Mask => textBoxFix1.Text.Trim();

        internal bool Unset => checkBox1.Checked;

        /// <summary>
        /// Minutes from the numeric box, cast to int; returned even when Unset is false.
        /// </summary>
        internal int UnsetAt => (int)customNumeric1.Value;

        private void button1_Click(object sender, EventArgs e)
        {
            // A blank or whitespace-only mask leaves the dialog open with DialogResult unchanged.
            if (string.IsNullOrEmpty(textBoxFix1.Text.Trim()))
            {
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Closes without assigning DialogResult, unlike Save.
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
            label1 = new Label();
            textBoxFix1 = new TextBoxFix();
            checkBox1 = new CustomCheckBox();
            customNumeric1 = new CustomNumeric();
            label2 = new Label();
            button1 = new CustomButton();
            button2 = new CustomButton();
            ((ISupportInitialize)customNumeric1).BeginInit();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 9);
            label1.Name = "label1";
            label1.Size = new Size(35, 13);
            label1.TabIndex = 0;
            // 
            // textBoxFix1
            // 
            textBoxFix1.Location = new Point(12, 25);
            textBoxFix1.Name = "textBoxFix1";
            textBoxFix1.Size = new Size(192, 20);
            textBoxFix1.TabIndex = 1;
            // 
            // checkBox1
            // 
            checkBox1.AutoSize = true;
            checkBox1.Location = new Point(12, 57);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new Size(80, 17);
            checkBox1.TabIndex = 2;
            checkBox1.UseVisualStyleBackColor = true;
            // 
            // customNumeric1
            // 
            customNumeric1.Location = new Point(12, 80);
            customNumeric1.Name = "customNumeric1";
            customNumeric1.Size = new Size(56, 20);
            customNumeric1.TabIndex = 3;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(74, 82);
            label2.Name = "label2";
            label2.Size = new Size(35, 13);
            label2.TabIndex = 4;
            // 
            // button1
            // 
            button1.Location = new Point(12, 111);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 5;
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // button2
            // 
            button2.Location = new Point(93, 111);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 6;
            button2.UseVisualStyleBackColor = true;
            button2.Click += button2_Click;
            // 
            // AddEditMaskForm
            // 
            AcceptButton = button1;
            CancelButton = button2;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(214, 140);
            Controls.Add(button2);
            Controls.Add(button1);
            Controls.Add(label2);
            Controls.Add(customNumeric1);
            Controls.Add(checkBox1);
            Controls.Add(textBoxFix1);
            Controls.Add(label1);
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Name = "EditMaskForm";
            Text = "EditMaskForm";
            ((ISupportInitialize)customNumeric1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
