/*
 * Collects what a theme save needs (a file name, a compress flag, nine checkboxes for parts of the
 * current look, a list of script files and six detail fields) and passes it all to
 * ThemeManager.SaveTheme. The constructor fills the controls from the caller's values, centres the
 * dialog over its owner on Load and focuses the file name on Shown. Save turns the typed name into
 * a file in the Themes folder under the config directory and asks before overwriting. It sets
 * DialogResult to OK only after the theme manager has been called.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Theme Manager's save dialog: the file name in the Themes folder, which parts of the current
    /// look go into the theme, scripts to embed and the theme's details. Save hands them to
    /// ThemeManager.SaveTheme.
    /// </summary>
    internal sealed class SaveTheme : CustomForm
    {
        private IContainer components;
        private Label label1;
        private TextBoxFix fileName;
        private CustomCheckBox compress;
        private CustomCheckBox saveColors;
        private CustomCheckBox saveFonts;
        private CustomCheckBox savePrefix;
        private CustomCheckBox saveBackgrounds;
        private CustomCheckBox saveIcons;
        private CustomCheckBox saveNicklistIcons;
        private CustomCheckBox saveNickColors;
        private CustomCheckBox saveEmoticons;
        private CustomCheckBox saveSounds;
        private Label label2;
        private ListBox scripts;
        private CustomButton addScript;
        private CustomButton removeScript;
        /// <summary>
        /// Labels and text boxes for the six details, in the order name, version, author, website,
        /// email, description; SaveClick passes details[0] to details[5] in that order.
        /// </summary>
        private Label[] detailLabels;
        private TextBoxFix[] details;
        private CustomButton button1;
        private CustomButton button2;

        internal SaveTheme(string fileName, bool compressed, bool hasBackgrounds, bool hasIcons, bool hasNicklistIcons,
            bool hasNicklistColors, bool hasEmoticons, bool hasSounds, string name, string version, string author,
            string website, string email, string description)
        {
            InitializeComponent();

            Icon = Icons.MainIcon;
            Name = "\u0003savetheme|";
            Text = Language.SaveTheme;
            label1.Text = Language.FileName + ":";
            compress.Text = Language.CompressTheme;
            saveColors.Text = Language.Colors;
            saveFonts.Text = Language.Fonts;
            savePrefix.Text = Language.Prefix;
            saveBackgrounds.Text = Language.Backgrounds;
            saveIcons.Text = Language.Icons;
            saveNicklistIcons.Text = Language.NicklistIcons;
            saveNickColors.Text = Language.NickColors;
            saveEmoticons.Text = Language.Emoticons;
            saveSounds.Text = Language.Sounds;
            label2.Text = Language.Scripts + ":";
            addScript.Text = Language.Add;
            removeScript.Text = Language.Remove;
            // detailNames and detailValues must keep the order and length of details, since the
            // loop indexes all three with the same i.
            var detailNames = new[] { Language.Name, Language.Version, Language.Author, Language.Website, Language.Email, Language.Description };
            var detailValues = new[] { name, version, author, website, email, description };
            for (var i = 0; i < details.Length; i++)
            {
                detailLabels[i].Text = detailNames[i] + ":";
                details[i].Text = detailValues[i];
            }
            button1.Text = Language.Save;
            button2.Text = Language.Cancel;

            this.fileName.Text = fileName;
            compress.Checked = compressed;
            // Colours, fonts and prefix always start checked; the other parts start checked only
            // when the caller says the current look has them.
            saveColors.Checked = true;
            saveFonts.Checked = true;
            savePrefix.Checked = true;
            saveBackgrounds.Checked = hasBackgrounds;
            saveIcons.Checked = hasIcons;
            saveNicklistIcons.Checked = hasNicklistIcons;
            saveNickColors.Checked = hasNicklistColors;
            saveEmoticons.Checked = hasEmoticons;
            saveSounds.Checked = hasSounds;

            // The owner is known only once ShowDialog has set it.
            Load += (sender, args) =>
            {
                if (Owner == null)
                    return;
                // Starts from the owner's client origin on screen and adds half the difference of
                // the outer sizes: an owner 800 wide and a dialog 500 wide put the dialog 150 to
                // the right of that origin.
                var location = Owner.PointToScreen(Point.Empty);
                location.X += (Owner.Width - Width) / 2;
                location.Y += (Owner.Height - Height) / 2;
                Location = location;
            };
            Shown += (sender, args) =>
            {
                if (Owner != null)
                    TopMost = Strings.CheckTopMost(Owner);
                this.fileName.Focus();
            };

            SetDarkModeColors();
        }

        private void AddScriptClick(object sender, EventArgs e)
        {
            var files = Choose.SelectMultiFile(this, Program.ConfDir, string.Empty);
            for (var i = 0; i < files.Length; i++)
            {
                // A file already in the list is skipped, so adding the same script twice keeps one
                // entry.
                if (!scripts.Items.Contains(files[i]))
                    scripts.Items.Add(files[i]);
            }
        }

        private void RemoveScriptClick(object sender, EventArgs e)
        {
            if (scripts.SelectedIndex > -1)
                scripts.Items.RemoveAt(scripts.SelectedIndex);
        }

        private void SaveClick(object sender, EventArgs e)
        {
            // GetFileName drops any folder typed, so "dark/blue" becomes "blue" and only the bare
            // name is joined to the Themes folder; a blank name refocuses the box and keeps the
            // dialog open.
            var name = Path.GetFileName(fileName.Text.Trim());
            if (string.IsNullOrEmpty(name))
            {
                fileName.Focus();
                return;
            }
            // A name with no extension gets .ini: "blue" becomes "blue.ini", while "blue.theme" is
            // kept as typed.
            if (string.IsNullOrEmpty(Path.GetExtension(name)))
                name += ".ini";

            // An owner that is a ThemeManager is used, otherwise the main form's; with neither,
            // Save returns and the dialog stays open.
            var themeManager = Owner as ThemeManager ?? Options.Options.MainForm.ThemeManager;
            if (themeManager == null)
                return;

            var file = Files.Combine(Program.ConfDir, "Themes", name);
            // Any answer but OK returns with the dialog still open, so another name can be typed.
            if (File.Exists(file) && RtlAwareBox.Show(this, string.Format(Language.File0AlreadyExists, name), Language.SaveTheme,
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                return;

            var scriptFiles = new string[scripts.Items.Count];
            scripts.Items.CopyTo(scriptFiles, 0);
            themeManager.SaveTheme(file, compress.Checked, saveColors.Checked, saveFonts.Checked, savePrefix.Checked,
                saveBackgrounds.Checked, saveIcons.Checked, saveNicklistIcons.Checked, saveNickColors.Checked,
                saveEmoticons.Checked, saveSounds.Checked, scriptFiles, details[0].Text, details[1].Text, details[2].Text,
                details[3].Text, details[4].Text, details[5].Text);
            DialogResult = DialogResult.OK;
            Close();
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

        /// <summary>
        /// The nine part checkboxes sit in two columns 150 apart and rows 23 apart: index 3,
        /// saveBackgrounds, has column 3 % 2 = 1 and row 3 / 2 = 1, so it lands at (162, 67).
        /// StartPosition is Manual so the location set on Load is kept.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            label1 = new Label();
            fileName = new TextBoxFix();
            compress = new CustomCheckBox();
            saveColors = new CustomCheckBox();
            saveFonts = new CustomCheckBox();
            savePrefix = new CustomCheckBox();
            saveBackgrounds = new CustomCheckBox();
            saveIcons = new CustomCheckBox();
            saveNicklistIcons = new CustomCheckBox();
            saveNickColors = new CustomCheckBox();
            saveEmoticons = new CustomCheckBox();
            saveSounds = new CustomCheckBox();
            label2 = new Label();
            scripts = new ListBox();
            addScript = new CustomButton();
            removeScript = new CustomButton();
            detailLabels = new Label[6];
            details = new TextBoxFix[6];
            button1 = new CustomButton();
            button2 = new CustomButton();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 15);
            label1.Name = "label1";
            // 
            // fileName
            // 
            fileName.Location = new Point(100, 12);
            fileName.Name = "fileName";
            fileName.Size = new Size(240, 20);
            fileName.TabIndex = 0;
            // 
            // compress
            // 
            compress.AutoSize = true;
            compress.Location = new Point(350, 14);
            compress.Name = "compress";
            compress.TabIndex = 1;
            // 
            // the parts of the theme, two columns
            // 
            var parts = new[] { saveColors, saveFonts, savePrefix, saveBackgrounds, saveIcons, saveNicklistIcons, saveNickColors, saveEmoticons, saveSounds };
            for (var i = 0; i < parts.Length; i++)
            {
                parts[i].AutoSize = true;
                parts[i].Location = new Point(12 + (i % 2) * 150, 44 + (i / 2) * 23);
                parts[i].Name = "part" + (i + 1);
                parts[i].TabIndex = 2 + i;
            }
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(310, 44);
            label2.Name = "label2";
            // 
            // scripts
            // 
            scripts.HorizontalScrollbar = true;
            scripts.Location = new Point(310, 62);
            scripts.Name = "scripts";
            scripts.Size = new Size(200, 82);
            scripts.TabIndex = 11;
            // 
            // addScript
            // 
            addScript.Location = new Point(310, 150);
            addScript.Name = "addScript";
            addScript.Size = new Size(75, 23);
            addScript.TabIndex = 12;
            addScript.Click += AddScriptClick;
            // 
            // removeScript
            // 
            removeScript.Location = new Point(391, 150);
            removeScript.Name = "removeScript";
            removeScript.Size = new Size(75, 23);
            removeScript.TabIndex = 13;
            removeScript.Click += RemoveScriptClick;
            // 
            // the theme's details
            // 
            for (var i = 0; i < details.Length; i++)
            {
                detailLabels[i] = new Label { AutoSize = true, Location = new Point(12, 188 + i * 27), Name = "detailLabel" + (i + 1) };
                details[i] = new TextBoxFix { Location = new Point(100, 185 + i * 27), Name = "detail" + (i + 1), Size = new Size(410, 20), TabIndex = 14 + i };
                Controls.Add(detailLabels[i]);
                Controls.Add(details[i]);
            }
            // 
            // button1
            // 
            button1.Location = new Point(354, 352);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 20;
            button1.Click += SaveClick;
            // 
            // button2
            // 
            button2.Location = new Point(435, 352);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 21;
            button2.Click += CancelClick;
            // 
            // SaveTheme
            // 
            AcceptButton = button1;
            CancelButton = button2;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(522, 387);
            Controls.Add(label1);
            Controls.Add(fileName);
            Controls.Add(compress);
            Controls.AddRange(parts);
            Controls.Add(label2);
            Controls.Add(scripts);
            Controls.Add(addScript);
            Controls.Add(removeScript);
            Controls.Add(button1);
            Controls.Add(button2);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
