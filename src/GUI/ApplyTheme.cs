/*
 * Shows a dialog with a warning icon and a localized message, where the user picks which parts of
 * a theme to apply. The constructor takes one flag per theme part and uses them to enable and
 * pre-check the matching checkboxes. It then places the dialog over the main form's ThemeManager
 * control. OK passes every checkbox state to ThemeManager.ApplyTheme and closes the dialog; Cancel
 * just closes it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI
{
    sealed class ApplyTheme : DarkModeForm
    {
        private IContainer components;
        private PictureBox pictureBox1;
        private TextBoxFix textBoxFix1;
        private CustomButton button1;
        private CustomButton button2;
        private TableLayoutPanel tableLayoutPanel2;
        private CustomCheckBox sounds;
        private CustomCheckBox colors;
        private CustomCheckBox prefix;
        private CustomCheckBox backgrounds;
        private CustomCheckBox icons;
        private CustomCheckBox emoticons;
        private CustomCheckBox nickIcons;
        private CustomCheckBox fonts;
        private CustomCheckBox nickcolors;
        private CustomCheckBox scripts;
        private HelpButton helpButton1;

        /// <summary>
        /// A part can only be chosen if the theme has it, unless isDefault is true, which enables
        /// and checks all ten boxes.
        /// </summary>
        internal ApplyTheme(bool hasColors, bool hasFonts, bool hasPrefix, bool hasBackgrounds, bool hasIcons,
            bool hasNicklistIcons, bool hasNicklistColors, bool hasEmoticons, bool hasSounds, bool hasScripts, bool isDefault = false)
        {
            InitializeComponent();
            Icon = Icons.MainIcon;
            colors.Enabled = hasColors || isDefault;
            fonts.Enabled = hasFonts || isDefault;
            prefix.Enabled = hasPrefix || isDefault;
            // Colors, fonts and prefix are checked whenever they are enabled, so a disabled box
            // always starts unchecked and ApplyTheme receives false for a part the theme lacks.
            colors.Checked = colors.Enabled;
            fonts.Checked = fonts.Enabled;
            prefix.Checked = prefix.Enabled;

            backgrounds.Enabled = hasBackgrounds || isDefault;
            icons.Enabled = hasIcons || isDefault;
            nickIcons.Enabled = hasNicklistIcons || isDefault;
            nickcolors.Enabled = hasNicklistColors || isDefault;
            emoticons.Enabled = hasEmoticons || isDefault;
            sounds.Enabled = hasSounds || isDefault;
            scripts.Enabled = hasScripts || isDefault;

            // The other seven parts are opt-in and start checked only for the default theme.
            backgrounds.Checked = isDefault;
            icons.Checked = isDefault;
            nickIcons.Checked = isDefault;
            nickcolors.Checked = isDefault;
            emoticons.Checked = isDefault;
            sounds.Checked = isDefault;
            scripts.Checked = isDefault;

            textBoxFix1.UseControlBackColor = true;
            textBoxFix1.Text = Language.AllYourCurrentThemeColors;
            // Clears any selection so the read-only message is not shown highlighted.
            textBoxFix1.Select(0, 0);
            pictureBox1.Image = SystemIcons.Warning.ToBitmap();
            colors.Text = Language.Apply + @" " + Language.Colors.ToLower();
            fonts.Text = Language.Apply + @" " + Language.Fonts.ToLower();
            prefix.Text = Language.Apply + @" " + Language.Prefix.ToLower();
            backgrounds.Text = Language.Apply + @" " + Language.Backgrounds.ToLower();
            icons.Text = Language.Apply + @" " + Language.Icons.ToLower();
            nickIcons.Text = Language.Apply + @" " + Language.NicklistIcons.ToLower();
            nickcolors.Text = Language.Apply + @" " + Language.NickColors.ToLower();
            emoticons.Text = Language.Apply + @" " + Language.Emoticons.ToLower();
            sounds.Text = Language.Apply + @" " + Language.Sounds.ToLower();
            scripts.Text = Language.Apply + @" " + Language.Scripts.ToLower();
            button1.Text = Language.OK;
            button2.Text = Language.Cancel;
            Text = Language.ApplyTheme;

            //Set parent location
            var p = Options.Options.MainForm.ThemeManager.PointToScreen(Point.Empty);
            // This centers the dialog over ThemeManager using integer division. For example, a
            // 600-pixel-wide manager and a 420-pixel dialog give an X offset of 90; a dialog
            // larger than the manager gives a negative offset. This only takes effect because
            // StartPosition is Manual.
            p.X += (Options.Options.MainForm.ThemeManager.Width - Width) / 2;
            p.Y += (Options.Options.MainForm.ThemeManager.Height - Height) / 2;
            Location = p;
            Shown += OnShown;
            // Runs after every control exists and is configured, so the dark-mode colors reach all
            // of them.
            SetDarkModeColors();
        }

        void OnShown(object sender, EventArgs eventArgs)
        {
            // The read-only text box has TabIndex 0, so without this it would take focus first.
            button1.Focus();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // The arguments must stay in the same order as ApplyTheme's parameters.
            Options.Options.MainForm.ThemeManager.ApplyTheme(colors.Checked, fonts.Checked, prefix.Checked, backgrounds.Checked, 
                icons.Checked, nickIcons.Checked, nickcolors.Checked, emoticons.Checked, sounds.Checked, scripts.Checked);
            Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void HelpButton1OnClick(object sender, EventArgs e)
        {
            // Only Shift alone matches this check, so Shift with Ctrl does not open the web page.
            // Any other click runs the help alias in the selected window.
            if (ModifierKeys == Keys.Shift)
                Files.OpenLink("https://help.example/wiki/Apply_Theme_Dialog");
            else
                Scripting.ExecuteAlias("/!.help " + "Apply_Theme_Dialog".Replace("_", " "),
                    WindowControl.SelectedWindow, null, 0);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while the controls are created and resumed at the end. The ten
        /// checkboxes fill a two-column, five-row grid. The designer's checked defaults are
        /// overwritten by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            pictureBox1 = new PictureBox();
            textBoxFix1 = new TextBoxFix();
            button1 = new CustomButton();
            button2 = new CustomButton();
            tableLayoutPanel2 = new TableLayoutPanel();
            sounds = new CustomCheckBox();
            colors = new CustomCheckBox();
            prefix = new CustomCheckBox();
            backgrounds = new CustomCheckBox();
            icons = new CustomCheckBox();
            emoticons = new CustomCheckBox();
            nickIcons = new CustomCheckBox();
            fonts = new CustomCheckBox();
            nickcolors = new CustomCheckBox();
            scripts = new CustomCheckBox();
            helpButton1 = new HelpButton();
            ((ISupportInitialize)pictureBox1).BeginInit();
            tableLayoutPanel2.SuspendLayout();
            SuspendLayout();

            // pictureBox1
            pictureBox1.Location = new Point(12, 12);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(32, 32);
            pictureBox1.TabIndex = 1;
            pictureBox1.TabStop = false;

            // textBoxFix1
            textBoxFix1.Location = new Point(50, 12);
            textBoxFix1.Multiline = true;
            textBoxFix1.Name = "textBoxFix1";
            textBoxFix1.ReadOnly = true;
            textBoxFix1.Size = new Size(351, 67);
            textBoxFix1.TabIndex = 0;

            // button1
            button1.Location = new Point(12, 212);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 2;
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;

            // button2
            button2.DialogResult = DialogResult.Cancel;
            button2.Location = new Point(93, 212);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 3;
            button2.UseVisualStyleBackColor = true;
            button2.Click += button2_Click;

            // tableLayoutPanel2
            tableLayoutPanel2.ColumnCount = 2;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel2.Controls.Add(sounds, 0, 4);
            tableLayoutPanel2.Controls.Add(colors, 0, 0);
            tableLayoutPanel2.Controls.Add(prefix, 0, 1);
            tableLayoutPanel2.Controls.Add(backgrounds, 1, 1);
            tableLayoutPanel2.Controls.Add(icons, 1, 2);
            tableLayoutPanel2.Controls.Add(emoticons, 0, 3);
            tableLayoutPanel2.Controls.Add(nickIcons, 1, 3);
            tableLayoutPanel2.Controls.Add(fonts, 0, 2);
            tableLayoutPanel2.Controls.Add(nickcolors, 1, 0);
            tableLayoutPanel2.Controls.Add(scripts, 1, 4);
            tableLayoutPanel2.Location = new Point(50, 85);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 5;
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.Size = new Size(351, 112);
            tableLayoutPanel2.TabIndex = 1;

            // sounds
            sounds.AutoSize = true;
            sounds.Location = new Point(3, 83);
            sounds.Name = "sounds";
            sounds.Size = new Size(15, 14);
            sounds.TabIndex = 8;
            sounds.UseVisualStyleBackColor = true;

            // colors
            colors.AutoSize = true;
            colors.Checked = true;
            colors.CheckState = CheckState.Checked;
            colors.Location = new Point(3, 3);
            colors.Name = "colors";
            colors.Size = new Size(15, 14);
            colors.TabIndex = 0;
            colors.UseVisualStyleBackColor = true;

            // prefix
            prefix.AutoSize = true;
            prefix.Checked = true;
            prefix.CheckState = CheckState.Checked;
            prefix.Location = new Point(3, 23);
            prefix.Name = "prefix";
            prefix.Size = new Size(15, 14);
            prefix.TabIndex = 2;
            prefix.UseVisualStyleBackColor = true;

            // backgrounds
            backgrounds.AutoSize = true;
            backgrounds.Location = new Point(24, 23);
            backgrounds.Name = "backgrounds";
            backgrounds.Size = new Size(15, 14);
            backgrounds.TabIndex = 3;
            backgrounds.UseVisualStyleBackColor = true;

            // icons
            icons.AutoSize = true;
            icons.Location = new Point(24, 43);
            icons.Name = "icons";
            icons.Size = new Size(15, 14);
            icons.TabIndex = 5;
            icons.UseVisualStyleBackColor = true;

            // emoticons
            emoticons.AutoSize = true;
            emoticons.Location = new Point(3, 63);
            emoticons.Name = "emoticons";
            emoticons.Size = new Size(15, 14);
            emoticons.TabIndex = 6;
            emoticons.UseVisualStyleBackColor = true;

            // nickIcons
            nickIcons.AutoSize = true;
            nickIcons.Location = new Point(24, 63);
            nickIcons.Name = "nickIcons";
            nickIcons.Size = new Size(15, 14);
            nickIcons.TabIndex = 7;
            nickIcons.UseVisualStyleBackColor = true;

            // fonts
            fonts.AutoSize = true;
            fonts.Checked = true;
            fonts.CheckState = CheckState.Checked;
            fonts.Location = new Point(3, 43);
            fonts.Name = "fonts";
            fonts.Size = new Size(15, 14);
            fonts.TabIndex = 4;
            fonts.UseVisualStyleBackColor = true;

            // nickcolors
            nickcolors.AutoSize = true;
            nickcolors.Location = new Point(24, 3);
            nickcolors.Name = "nickcolors";
            nickcolors.Size = new Size(15, 14);
            nickcolors.TabIndex = 1;
            nickcolors.UseVisualStyleBackColor = true;

            // scripts
            scripts.AutoSize = true;
            scripts.Location = new Point(24, 83);
            scripts.Name = "scripts";
            scripts.Size = new Size(80, 17);
            scripts.TabIndex = 9;
            scripts.Text = "checkBox1";
            scripts.UseVisualStyleBackColor = true;

            // helpButton1
            helpButton1.Cursor = Cursors.Hand;
            helpButton1.FlatAppearance.BorderSize = 0;
            helpButton1.FlatAppearance.CheckedBackColor = Color.Transparent;
            helpButton1.FlatAppearance.MouseDownBackColor = Color.Transparent;
            helpButton1.FlatAppearance.MouseOverBackColor = Color.Transparent;
            helpButton1.FlatStyle = FlatStyle.Flat;
            helpButton1.Location = new Point(172, 212);
            helpButton1.Margin = new Padding(0);
            helpButton1.Name = "helpButton1";
            helpButton1.Padding = new Padding(0, 0, 0, 2);
            helpButton1.Size = new Size(25, 25);
            helpButton1.TabIndex = 1;
            helpButton1.UseVisualStyleBackColor = true;
            helpButton1.Click += HelpButton1OnClick;

            // ApplyTheme
            AcceptButton = button1;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = button2;
            ClientSize = new Size(413, 246);
            Controls.Add(tableLayoutPanel2);
            Controls.Add(helpButton1);
            Controls.Add(button2);
            Controls.Add(button1);
            Controls.Add(textBoxFix1);
            Controls.Add(pictureBox1);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "ApplyTheme";
            StartPosition = FormStartPosition.Manual;
            ((ISupportInitialize)pictureBox1).EndInit();
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel2.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
