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
    /// Confirms pasting more lines than Editbox.PasteLInes into a window. The text can be changed
    /// first; Paste sends its lines through the editbox as a paste, Cancel drops it.
    /// </summary>
    internal sealed class ConfirmDialog : CustomForm
    {
        private IContainer components;
        private Label label1;
        private TextBox textBox1;
        private CustomButton button1;
        private CustomButton button2;

        private readonly FormWindow formWindow;
        private readonly Editbox editbox;

        internal ConfirmDialog(FormWindow formWindow, Editbox editbox, string text)
        {
            this.formWindow = formWindow;
            this.editbox = editbox;

            InitializeComponent();

            Icon = Icons.MainIcon;
            Name = "\u0003confirmpaste|";
            Text = Language.ConfirmPasting;
            // "\r\n" is listed before "\r" so a CRLF counts as one break, not two. Empty text
            // still gives one empty line, shown as (1), and a trailing newline adds an empty last
            // line.
            var lines = text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            label1.Text = Language.ConfirmPaste + " (" + lines.Length + ")" + (formWindow != null ? " - " + formWindow.WindowName : string.Empty);
            textBox1.Lines = lines;
            button1.Text = Language.Paste;
            button2.Text = Language.Cancel;

            // The cast lets ?? fall back to the main form when there is no window.
            var owner = (Form)formWindow ?? Options.Options.MainForm;
            Owner = MainForm.GetTopForm(owner);
            StartPosition = FormStartPosition.Manual;
            // This centres the dialog on the owner's client origin in screen coordinates. For
            // example, an owner 800 wide and a dialog 450 wide give an offset of 175. A wider
            // dialog gets a negative offset.
            var location = Owner.PointToScreen(Point.Empty);
            location.X += (Owner.Width - Width) / 2;
            location.Y += (Owner.Height - Height) / 2;
            Location = location;
            Shown += (sender, args) =>
            {
                // This follows the owner's topmost state once the dialog is visible.
                TopMost = Strings.CheckTopMost(Owner);
                button1.Focus();
            };

            SetDarkModeColors();
        }

        private void PasteClick(object sender, EventArgs e)
        {
            Close();
            // The editbox can be closed while the dialog is open; the paste is then dropped.
            if (editbox == null || editbox.IsDisposed)
                return;
            // What is pasted is the box's lines as edited, not the original text.
            editbox.PasteLines(textBox1.Lines, true);
            editbox.Focus();
        }

        private void CancelClick(object sender, EventArgs e)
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
            label1 = new Label();
            textBox1 = new TextBox();
            button1 = new CustomButton();
            button2 = new CustomButton();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 9);
            label1.Name = "label1";
            label1.TabIndex = 0;
            // 
            // textBox1
            // 
            textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            textBox1.Location = new Point(12, 28);
            textBox1.Multiline = true;
            textBox1.Name = "textBox1";
            textBox1.ScrollBars = ScrollBars.Both;
            textBox1.Size = new Size(410, 190);
            textBox1.TabIndex = 1;
            textBox1.WordWrap = false;
            // 
            // button1
            // 
            button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button1.Location = new Point(266, 226);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 2;
            button1.Click += PasteClick;
            // 
            // button2
            // 
            button2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button2.Location = new Point(347, 226);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 3;
            button2.Click += CancelClick;
            // 
            // ConfirmDialog
            // 
            CancelButton = button2;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(434, 261);
            Controls.Add(label1);
            Controls.Add(textBox1);
            Controls.Add(button1);
            Controls.Add(button2);
            MinimizeBox = false;
            ShowInTaskbar = false;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
