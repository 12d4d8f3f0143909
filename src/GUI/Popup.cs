using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Input dialog of $input, $?, rename and go-to prompts. The options are the $input letters:
    /// e shows an edit box, p a password box, o only an OK button, y Yes/No, n Yes/No/Cancel,
    /// v returns $ok/$yes/$no/$cancel, and i, q, w, h show the info, question, warning or error
    /// icon. Items fill the edit box's drop-down. On closing the result goes to ResultText and to
    /// MainForm.PopupString.
    /// </summary>
    internal sealed class Popup : CustomForm
    {
        private IContainer components;
        private PictureBox pictureBox1;
        private Label label1;
        private TextBoxFix textBox1;
        private CustomComboBox comboBox1;
        private CustomButton button1;
        private CustomButton button2;
        private CustomButton button3;

        private readonly string options;
        private readonly List<string> items;
        private readonly bool hasInput;
        private string resultText = string.Empty;

        internal Popup(Form owner, string title, string label, string text, string options, List<string> items = null)
        {
            owner = owner ?? Options.Options.MainForm;
            this.options = options ?? string.Empty;
            this.items = items ?? new List<string>();

            InitializeComponent();

            Icon = Icons.MainIcon;
            Name = "\u0003popup|";
            Text = title;
            label1.Text = label;

            // With items the edit box is a drop-down; a password box never is.
            hasInput = Has('e') || Has('p') || this.items.Count > 0;
            var useCombo = this.items.Count > 0 && !Has('p');
            textBox1.Visible = hasInput && !useCombo;
            comboBox1.Visible = useCombo;
            textBox1.UseSystemPasswordChar = Has('p');
            textBox1.Text = text ?? string.Empty;
            for (var i = 0; i < this.items.Count; i++)
            {
                comboBox1.Items.Add(this.items[i]);
            }
            comboBox1.Text = text ?? string.Empty;

            // Buttons from right to left: button3, button2, button1.
            if (Has('n'))
            {
                SetButton(button1, Language.Yes, DialogResult.OK);
                SetButton(button2, Language.No, DialogResult.No);
                SetButton(button3, Language.Cancel, DialogResult.Cancel);
            }
            else if (Has('y'))
            {
                button1.Visible = false;
                SetButton(button2, Language.Yes, DialogResult.OK);
                SetButton(button3, Language.No, DialogResult.No);
            }
            else if (Has('o'))
            {
                button1.Visible = false;
                button2.Visible = false;
                SetButton(button3, Language.OK, DialogResult.OK);
            }
            else
            {
                button1.Visible = false;
                SetButton(button2, Language.OK, DialogResult.OK);
                SetButton(button3, Language.Cancel, DialogResult.Cancel);
            }
            AcceptButton = button1.Visible ? button1 : button2.Visible ? button2 : button3;
            CancelButton = button3;

            if (Has('i'))
                pictureBox1.Image = SystemIcons.Information.ToBitmap();
            else if (Has('q'))
                pictureBox1.Image = SystemIcons.Question.ToBitmap();
            else if (Has('w'))
                pictureBox1.Image = SystemIcons.Warning.ToBitmap();
            else if (Has('h'))
                pictureBox1.Image = SystemIcons.Error.ToBitmap();
            pictureBox1.Visible = pictureBox1.Image != null;
            if (!pictureBox1.Visible)
            {
                label1.Left = 12;
                textBox1.Left = 12;
                comboBox1.Left = 12;
            }

            // The label wraps; the box and buttons move down below it.
            var inputTop = label1.Bottom + 8;
            textBox1.Top = inputTop;
            comboBox1.Top = inputTop;
            var buttonTop = (hasInput ? inputTop + 30 : inputTop) + 4;
            button1.Top = buttonTop;
            button2.Top = buttonTop;
            button3.Top = buttonTop;
            ClientSize = new Size(ClientSize.Width, Math.Max(buttonTop + 35, pictureBox1.Bottom + 12));

            StartPosition = FormStartPosition.Manual;
            var location = owner.PointToScreen(Point.Empty);
            location.X += (owner.Width - Width) / 2;
            location.Y += (owner.Height - Height) / 2;
            Location = location;

            Shown += (sender, args) =>
            {
                TopMost = Strings.CheckTopMost(owner);
                if (comboBox1.Visible)
                    comboBox1.Focus();
                else if (textBox1.Visible)
                {
                    textBox1.Focus();
                    textBox1.SelectAll();
                }
            };

            SetDarkModeColors();
        }

        /// <summary>
        /// The value the dialog returns: the entered text on OK or Yes; without an edit box $true
        /// or $false; with the v option $ok, $yes, $no or $cancel. Empty when cancelled.
        /// </summary>
        internal string ResultText => resultText;

        /// <summary>
        /// True when the text chosen is one of the given items, such as an existing folder.
        /// </summary>
        internal bool MoveFolders
        {
            get
            {
                for (var i = 0; i < items.Count; i++)
                {
                    if (string.Equals(items[i], resultText, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
                return false;
            }
        }

        private bool Has(char option)
        {
            return options.IndexOf(option) > -1;
        }

        private static void SetButton(CustomButton button, string text, DialogResult dialogResult)
        {
            button.Text = text;
            button.DialogResult = dialogResult;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (e.Cancel)
                return;

            var yes = DialogResult == DialogResult.OK;
            var text = comboBox1.Visible ? comboBox1.Text : textBox1.Text;
            if (Has('v'))
            {
                // Which button closed the dialog, by its caption.
                if (DialogResult == DialogResult.OK)
                    resultText = Has('y') || Has('n') ? "$yes" : "$ok";
                else if (DialogResult == DialogResult.No)
                    resultText = "$no";
                else
                    resultText = "$cancel";
            }
            else if (hasInput)
                resultText = yes ? text : string.Empty;
            else if (yes)
                resultText = "$true";
            else
                resultText = DialogResult == DialogResult.No ? "$false" : string.Empty;

            Options.Options.MainForm.PopupString = resultText;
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
            textBox1 = new TextBoxFix();
            comboBox1 = new CustomComboBox();
            button1 = new CustomButton();
            button2 = new CustomButton();
            button3 = new CustomButton();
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
            label1.AutoSize = true;
            label1.Location = new Point(54, 12);
            label1.MaximumSize = new Size(300, 0);
            label1.Name = "label1";
            label1.TabIndex = 0;
            // 
            // textBox1
            // 
            textBox1.Location = new Point(54, 34);
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(300, 20);
            textBox1.TabIndex = 1;
            // 
            // comboBox1
            // 
            comboBox1.Location = new Point(54, 34);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new Size(300, 21);
            comboBox1.TabIndex = 2;
            // 
            // button1
            // 
            button1.Location = new Point(117, 64);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 3;
            // 
            // button2
            // 
            button2.Location = new Point(198, 64);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 4;
            // 
            // button3
            // 
            button3.Location = new Point(279, 64);
            button3.Name = "button3";
            button3.Size = new Size(75, 23);
            button3.TabIndex = 5;
            // 
            // Popup
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(366, 99);
            Controls.Add(pictureBox1);
            Controls.Add(label1);
            Controls.Add(textBox1);
            Controls.Add(comboBox1);
            Controls.Add(button1);
            Controls.Add(button2);
            Controls.Add(button3);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ((ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
