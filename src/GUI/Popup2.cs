/*
 * Custom message box that shows an icon, plays the matching system sound, wraps its text to 300 px
 * and maps its buttons to a DialogResult. The constructor calls MeasureString, which wraps the
 * text the same way OnPaint does and records the number of wrapped lines in lineCount. The
 * measured size then sets ClientSize and the row of right-aligned buttons. OnPaint redraws the
 * text with identical wrapping and centres it when lineCount is 1. Each click handler sets
 * DialogResult and buttonClicked before closing, and OnClosed supplies a default result when none
 * of them ran.
 */
using ZensaLix.GUI.Controls;
using ZensaLix.Options;
using ZensaLix.Utils;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.GUI
{
    internal sealed class Popup2 : Controls.DarkModeForm
    {
        /// <summary>
        /// Raw message, split on CRLF, CR or LF in both MeasureString and OnPaint.
        /// </summary>
        private readonly string text;

        private readonly MessageBoxButtons messageBoxButtons;
        private readonly bool focusCancel;
        /// <summary>
        /// Number of wrapped lines, counted only by MeasureString; OnPaint centres the text when it
        /// is 1.
        /// </summary>
        private int lineCount;
        /// <summary>
        /// Set by the three click handlers so OnClosed keeps their DialogResult instead of applying
        /// its default.
        /// </summary>
        private bool buttonClicked;
        private IContainer components;
        private CustomButton yesButton;
        private CustomButton cancelButton;
        private CustomButton noButton;
        private PictureBox pictureBox1;
        /// <summary>
        /// Number of visible buttons, set in the constructor for each MessageBoxButtons mode;
        /// MeasureString uses it for the minimum width.
        /// </summary>
        private readonly int buttons = 2;

        internal Popup2(Form owner, string headline, string text, MessageBoxButtons messageBoxButtons, MessageBoxIcon icon, bool focusCancel)
        {
            // Falls back to the main form because the positioning and activation below dereference
            // owner.
            owner = owner ?? Options.Options.MainForm;

            this.text = text;
            Name = "popup2";
            Text = headline;
            this.messageBoxButtons = messageBoxButtons;
            this.focusCancel = focusCancel;

            InitializeComponent();

            Shown += (sender, args) =>
            {
                TopMost = Strings.CheckTopMost(owner);
            };

            StartPosition = FormStartPosition.Manual;
            KeyPreview = true;
            KeyDown += EventHandlers.GlobalKeyDown.Down;

            // Enter maps to yesButton and the form's cancel action to cancelButton, whose handler
            // gives No in YesNo mode and Cancel otherwise.
            AcceptButton = yesButton;
            CancelButton = cancelButton;

            cancelButton.Text = Language.Cancel;
            yesButton.Text = Language.OK;

            // Replaces the FixedToolWindow style set in InitializeComponent.
            FormBorderStyle = FormBorderStyle.Fixed3D;
            MinimizeBox = false;
            MaximizeBox = false;

            var location = owner.PointToScreen(Point.Empty);
            location.X += (owner.Width - Width) / 2;
            location.Y += (owner.Height - Height) / 2;
            Location = location;

            pictureBox1.Visible = true;

            // Icons other than these four leave the picture box visible but without an image and
            // play no sound.
            if (icon == MessageBoxIcon.Asterisk)
            {
                pictureBox1.Image = SystemIcons.Information.ToBitmap();
                System.Media.SystemSounds.Asterisk.Play();
            }
            else if (icon == MessageBoxIcon.Question)
            {
                pictureBox1.Image = SystemIcons.Question.ToBitmap();
                System.Media.SystemSounds.Question.Play();
            }
            else if (icon == MessageBoxIcon.Exclamation)
            {
                pictureBox1.Image = SystemIcons.Warning.ToBitmap();
                System.Media.SystemSounds.Exclamation.Play();
            }
            else if (icon == MessageBoxIcon.Hand)
            {
                pictureBox1.Image = SystemIcons.Error.ToBitmap();
                System.Media.SystemSounds.Hand.Play();
            }

            var size = MeasureString();
            // Adds 108 px in total around the wrapped text width; text 200 px wide gives a client
            // width of 308.
            size.Width += 60;
            size.Width += 48;

            // Keeps the text area at least as tall as the 36-px picture box.
            if (size.Height < 36)
            {
                size.Height = 36;
            }

            // Leaves 15-px gaps above the text, below it and below the buttons; 36 px of text and
            // a 23-px button give a client height of 104, and buttonHeight puts the button row at
            // y = 76.
            ClientSize = new Size(size.Width, 15 + size.Height + 15 + yesButton.Height + 15);
            var buttonHeight = size.Height + 40;

            // Buttons are chained right to left, starting 10 px inside the right edge with 10-px
            // gaps; in OK mode a 75-px button in a 308-px client sits at x = 223.
            if (this.messageBoxButtons == MessageBoxButtons.OK)
            {
                buttons = 1;
                noButton.Visible = false;
                cancelButton.Visible = false;

                yesButton.Location = new Point(ClientSize.Width - yesButton.Width - 10, buttonHeight);
            }
            else if (this.messageBoxButtons == MessageBoxButtons.YesNoCancel)
            {
                buttons = 3;

                yesButton.Text = Language.Yes;
                noButton.Text = Language.No;
                cancelButton.Text = Language.Cancel;

                cancelButton.Location = new Point(ClientSize.Width - cancelButton.Width - 10, buttonHeight);
                noButton.Location = new Point(cancelButton.Location.X - noButton.Width - 10, buttonHeight);
                yesButton.Location = new Point(noButton.Location.X - yesButton.Width - 10, buttonHeight);
            }
            else if (this.messageBoxButtons == MessageBoxButtons.YesNo)
            {
                // cancelButton is reused as No, so the form's CancelButton and Button2Click both
                // give No; noButton is hidden.
                buttons = 2;

                yesButton.Text = Language.Yes;
                cancelButton.Text = Language.No;
                noButton.Visible = false;

                cancelButton.Location = new Point(ClientSize.Width - cancelButton.Width - 10, buttonHeight);
                yesButton.Location = new Point(cancelButton.Location.X - yesButton.Width - 10, buttonHeight);
            }
            else if (this.messageBoxButtons == MessageBoxButtons.OKCancel)
            {
                buttons = 2;

                yesButton.Text = Language.OK;
                cancelButton.Text = Language.Cancel;
                noButton.Visible = false;

                cancelButton.Location = new Point(ClientSize.Width - cancelButton.Width - 10, buttonHeight);
                yesButton.Location = new Point(cancelButton.Location.X - yesButton.Width - 10, buttonHeight);
            }

            // Brings the owner up: shown, restored from minimized and activated.
            Options.Options.MainForm.RealMainFormToggleDisplay(true, false);
            if (!owner.Visible)
            {
                owner.Visible = true;
            }

            if (owner.WindowState == FormWindowState.Minimized)
            {
                owner.WindowState = FormWindowState.Normal;
            }

            owner.Activate();
            SetDarkModeColors();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Text starts at x = 30 + icon width + 15, which is 81 with the 36-px icon, and at y =
            // 20.
            var y = 20;
            var fontSize = Utils.Fonts.FontSize((int)Font.Size, e.Graphics);
            const int maxLength = 300;
            var x = 30 + pictureBox1.Width + 15;
            using (var g = CreateGraphics())
            {
                foreach (var line in text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None))
                {
                    var str = line;
                    if (string.IsNullOrEmpty(str))
                    {
                        // An empty line advances y by the height of "W" so blank lines keep their
                        // spacing.
                        var size2 = Utils.Fonts.MeasureString(IntPtr.Zero, g, "W", Font.Name, fontSize, FontStyle.Regular, maxLength, 50, out var b2, true);
                        y += size2.Height;
                        continue;
                    }

                    while (str.Length > 0)
                    {
                        var size = Utils.Fonts.MeasureString(IntPtr.Zero, g, str, Font.Name, fontSize, FontStyle.Regular, maxLength, 50, out var chars, true);
                        // Nothing fits, so the loop stops instead of measuring the same string
                        // forever.
                        if (chars == 0)
                        {
                            break;
                        }

                        // Backs up to just after the last space so words are not split. For "hello
                        // world" with chars = 8, chars becomes 6 and "hello " is drawn first. If
                        // there is no space, the line is cut mid-word.
                        if (chars < str.Length && chars > 1)
                        {
                            var i = chars;
                            for (; i > 0 && str[i - 1] != ' '; i--)
                            {
                            }
                            if (i > 0)
                            {
                                chars = i;
                            }
                        }

                        var newX = x;
                        // A text that wrapped to exactly one line is centred across the client
                        // width plus icon width plus 15; a 300-px client and a 100-px line give x
                        // = (300 + 51 - 100) / 2 = 125.
                        if (lineCount == 1)
                        {
                            newX = ((ClientSize.Width + (pictureBox1.Visible ? pictureBox1.Width + 15 : 0)) - size.Width) / 2;
                        }

                        Utils.Fonts.DrawString(IntPtr.Zero, e.Graphics, str.Substring(0, chars), Font.Name, fontSize, FontStyle.Regular, ForeColor, Color.Empty, newX, y, true, true);
                        // Drops the drawn part, including the trailing space when wrapping broke
                        // at one.
                        str = str.Substring(chars, str.Length - chars);
                        y += size.Height;
                    }
                }
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Initial focus goes to cancelButton when focusCancel is set, otherwise to yesButton.
            if (focusCancel)
            {
                cancelButton.Focus();
            }
            else
            {
                yesButton.Focus();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Reached when no click handler ran, for example via the title bar close box: YesNo
            // gives No, OKCancel and YesNoCancel give Cancel, any other mode gives OK.
            if (!buttonClicked)
            {
                if (messageBoxButtons == MessageBoxButtons.YesNo)
                {
                    DialogResult = DialogResult.No;
                }
                else if (messageBoxButtons == MessageBoxButtons.OKCancel || messageBoxButtons == MessageBoxButtons.YesNoCancel)
                {
                    DialogResult = DialogResult.Cancel;
                }
                else
                {
                    DialogResult = DialogResult.OK;
                }
            }

            base.OnClosed(e);
        }

        private Size MeasureString()
        {
            var height = 0;
            const int maxLength = 300;
            // Starts wide enough for a button row: buttons times the button width plus 15, which
            // is 165 with buttons at 2 and 75-px buttons.
            var longest = buttons * yesButton.Width + 15;
            using (var g = CreateGraphics())
            {
                var fontSize = Utils.Fonts.FontSize((int)Font.Size, g);
                foreach (var line in text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None))
                {
                    var str = line;
                    if (string.IsNullOrEmpty(str))
                    {
                        var size2 = Utils.Fonts.MeasureString(IntPtr.Zero, g, "W", Font.Name, fontSize, FontStyle.Regular, maxLength, 50, out var b2, true);
                        height += size2.Height;
                        continue;
                    }

                    // Same wrapping as OnPaint, so lineCount and height agree with what is drawn;
                    // each wrapped piece adds its height and may raise longest.
                    while (str.Length > 0)
                    {
                        var size = Utils.Fonts.MeasureString(IntPtr.Zero, g, str, Font.Name, fontSize, FontStyle.Regular, maxLength, 50, out var chars, true);
                        if (chars == 0)
                        {
                            break;
                        }

                        if (chars < str.Length && chars > 1)
                        {
                            var i = chars;
                            for (; i > 0 && str[i - 1] != ' '; i--)
                            {
                            }
                            if (i > 0)
                            {
                                chars = i;
                            }
                        }

                        str = str.Substring(chars, str.Length - chars);
                        lineCount++;
                        height = height + size.Height;
                        if (size.Width > longest)
                        {
                            longest = size.Width;
                        }
                    }
                }
            }

            // Caps the width at the same 300 passed as the measuring limit.
            if (longest > maxLength)
            {
                longest = maxLength;
            }

            return new Size(longest, height);
        }

        private void Button1Click(object sender, EventArgs e)
        {
            // yesButton's handler: Yes in YesNo and YesNoCancel, OK in OK and OKCancel.
            if (messageBoxButtons == MessageBoxButtons.YesNoCancel || messageBoxButtons == MessageBoxButtons.YesNo)
            {
                DialogResult = DialogResult.Yes;
            }
            else
            {
                DialogResult = DialogResult.OK;
            }
            buttonClicked = true;
            Close();
        }

        private void Button2Click(object sender, EventArgs e)
        {
            // In YesNo mode this button is labelled No.
            DialogResult = messageBoxButtons == MessageBoxButtons.YesNo ? DialogResult.No : DialogResult.Cancel;
            buttonClicked = true;
            Close();
        }

        private void Button3Click(object sender, EventArgs e)
        {
            // noButton is only visible in YesNoCancel, where this gives No.
            if (messageBoxButtons == MessageBoxButtons.YesNoCancel || messageBoxButtons == MessageBoxButtons.YesNo)
            {
                DialogResult = DialogResult.No;
            }
            else
            {
                DialogResult = DialogResult.Cancel;
            }
            buttonClicked = true;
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

        /// <summary>
        /// Designer layout; the constructor later replaces the button positions, border style and
        /// client size, and makes the picture box visible.
        /// </summary>
        private void InitializeComponent()
        {
            yesButton = new CustomButton();
            noButton = new CustomButton();
            cancelButton = new CustomButton();
            pictureBox1 = new PictureBox();
            ((ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();
            // 
            // yesButton
            // 
            yesButton.Location = new Point(133, 68);
            yesButton.Name = "yesButton";
            yesButton.Size = new Size(75, 23);
            yesButton.TabIndex = 2;
            yesButton.UseVisualStyleBackColor = true;
            yesButton.Click += Button1Click;
            // 
            // noButton
            // 
            noButton.Location = new Point(52, 68);
            noButton.Name = "noButton";
            noButton.Size = new Size(75, 23);
            noButton.TabIndex = 3;
            noButton.UseVisualStyleBackColor = true;
            noButton.Click += Button3Click;
            // 
            // cancelButton
            // 
            cancelButton.Location = new Point(214, 68);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(70, 23);
            cancelButton.TabIndex = 4;
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += Button2Click;
            // 
            // pictureBox1
            // 
            pictureBox1.Location = new Point(24, 22);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(36, 36);
            pictureBox1.TabIndex = 5;
            pictureBox1.TabStop = false;
            pictureBox1.Visible = false;
            // 
            // Popup2
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(349, 104);
            Controls.Add(pictureBox1);
            Controls.Add(cancelButton);
            Controls.Add(noButton);
            Controls.Add(yesButton);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "Popup";
            ShowIcon = false;
            ShowInTaskbar = false;
            ((ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
