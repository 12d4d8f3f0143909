/*
 * Shows a fixed dialog whose image and labels are filled from the program's icon, constants and
 * language strings once the designer layout exists. Its one button is both the accept and the
 * cancel button, so Enter, Escape and a click all close it. Whether it stays on top is settled
 * when it is shown, from the top form over the main form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Help > About: the program's icon, name and full version.
    /// </summary>
    internal sealed class About : CustomForm
    {
        private IContainer components;
        private PictureBox pictureBox1;
        private Label label1;
        private Label label2;
        private CustomButton button1;

        internal About()
        {
            InitializeComponent();

            Icon = Icons.MainIcon;
            Name = "\u0003about|";
            Text = Language.About;
            // A failure to turn the icon into a bitmap is swallowed, so the picture box stays
            // empty and the dialog still opens.
            try
            {
                pictureBox1.Image = Icons.MainIcon.ToBitmap();
            }
            catch
            {
                // No icon is shown.
            }
            label1.Text = Constants.AppName;
            label2.Text = Constants.FullVersion;
            button1.Text = Language.Close;

            var owner = MainForm.GetTopForm(Options.Options.MainForm);
            Shown += (sender, args) => { TopMost = Strings.CheckTopMost(owner); };

            SetDarkModeColors();
        }

        private void CloseClick(object sender, EventArgs e)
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
            label2 = new Label();
            button1 = new CustomButton();
            ((ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();
            // 
            // pictureBox1
            // 
            pictureBox1.Location = new Point(12, 12);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(48, 48);
            pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBox1.TabStop = false;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
            label1.Location = new Point(72, 14);
            label1.Name = "label1";
            label1.TabIndex = 0;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(74, 42);
            label2.Name = "label2";
            label2.TabIndex = 1;
            // 
            // button1
            // 
            button1.Location = new Point(217, 74);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 2;
            button1.Click += CloseClick;
            // 
            // About
            // 
            AcceptButton = button1;
            CancelButton = button1;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(304, 109);
            Controls.Add(pictureBox1);
            Controls.Add(label1);
            Controls.Add(label2);
            Controls.Add(button1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ((ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
