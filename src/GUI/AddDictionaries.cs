using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI {
    /// <summary>
    /// Class AddDictionaries
    /// </summary>
    internal sealed class AddDictionaries : CustomForm {
        /// <summary>
        /// Contains the components of this form
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The checked list box data box1
        /// </summary>
        private GUI.Controls.CustomCheckedListBox checkedListBoxDataBox1;
        /// <summary>
        /// The panel1
        /// </summary>
        private Panel panel1;
        /// <summary>
        /// The button2
        /// </summary>
        private GUI.Controls.CustomButton button2;
        /// <summary>
        /// The button1
        /// </summary>
        private GUI.Controls.CustomButton button1;
        /// <summary>
        /// More link label
        /// </summary>
        private LinkLabel linkLabel1;
        /// <summary>
        /// The list
        /// </summary>
        private readonly System.Data.DataTable list = new System.Data.DataTable();

        /// <summary>
        /// Initializes a new instance of the <see cref="AddDictionaries" /> class.
        /// </summary>
        public AddDictionaries() {
            var point = Options.Options.MainForm.PointToScreen(System.Drawing.Point.Empty);
            point.X += (Options.Options.MainForm.Width - Width)/2;
            point.Y += (Options.Options.MainForm.Height - Height)/2;
            Location = point;

            InitializeComponent();

            Shown += (sender, args) => {
                TopMost = Strings.CheckTopMost(Options.Options.MainForm);
            };
            Text = Language.AddDictionaries;

            Name = "\x0003adddictionaries|";
            KeyPreview = true;
            KeyDown += EventHandlers.GlobalKeyDown.Down;

            Icon = Options.Icons.MainIcon;
            button1.Text = Language.Add;
            button2.Text = Language.Close;
            // The locale is set before any columns or rows exist, so all string handling in the
            // table uses the main form's culture.
            list.Locale = Options.Options.MainForm.CurrentCulture;
            // Column order is fixed: BuildList adds rows by position, and ItemArray[0] is read as
            // the ID by OpenFolder, DeleteItems and Button1Click.
            list.Columns.Add(new DataColumn("ID", typeof(string)));
            list.Columns.Add(new DataColumn("Text", typeof(string)));
            list.Columns.Add(new DataColumn("Color", typeof(System.Drawing.Color)));
            BuildList();
            checkedListBoxDataBox1.DrawData = true;
            checkedListBoxDataBox1.DataSource = list;
            checkedListBoxDataBox1.DisplayMember = "Text";
            checkedListBoxDataBox1.ValueMember = "ID";

            checkedListBoxDataBox1.ContextMenuStrip = new CustomContextMenu();
            checkedListBoxDataBox1.ContextMenuStrip.Opening += ContextMenuStripOnOpening;
            checkedListBoxDataBox1.KeyDown += CheckedListBoxDataBox1OnKeyDown;
            SetDarkModeColors();
        }

        /// <summary>
        /// Raises the <see cref="E:Closing" /> event.
        /// </summary>
        /// <param name="e">The <see cref="CancelEventArgs" /> instance containing the event data.</param>
        protected override void OnClosing(CancelEventArgs e) {
            // The main form's reference is cleared before the base class raises Closing.
            Options.Options.MainForm.AddDictionaries = null;
            base.OnClosing(e);
        }

        /// <summary>
        /// Gets the color.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>System.Drawing.Color.</returns>
        private static System.Drawing.Color GetColor(string text) {
            // Only the .dic file decides the color: green, or light green in dark mode, marks an
            // installed dictionary. A missing .aff does not change the color.
            if (File.Exists(Files.Combine(Program.ConfDir, "Dict", text + ".dic")) == false) {
                return ThemeColors.WindowText;
            }
            return ThemeColors.DarkModeEnabled ? System.Drawing.Color.LightGreen : System.Drawing.Color.Green;
        }

        /// <summary>
        /// Checkeds the list box data box1 on key down.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.KeyEventArgs"/> instance containing the event data.</param>
        private void CheckedListBoxDataBox1OnKeyDown(object sender, KeyEventArgs e) {
            if (e.Modifiers != Keys.Control || e.KeyCode != Keys.I) {
                return;
            }
            e.Handled = true;
            e.SuppressKeyPress = true;
            // The checked items are copied first because CheckedItems changes while states are
            // being set. For example, with A, B and C where only B is checked, the result is A and
            // C checked.
            var selectedItems = new System.Collections.Generic.List<object>();
            for (var i = 0; i < checkedListBoxDataBox1.CheckedItems.Count; i++) {
                selectedItems.Add(checkedListBoxDataBox1.CheckedItems[i]);
            }
            for (var i = 0; i < checkedListBoxDataBox1.Items.Count; i++) {
                checkedListBoxDataBox1.SetItemCheckState(i, CheckState.Unchecked);
            }
            for (var i = 0; i < checkedListBoxDataBox1.Items.Count; i++) {
                if (selectedItems.Contains(checkedListBoxDataBox1.Items[i]) == false) {
                    checkedListBoxDataBox1.SetItemCheckState(i, CheckState.Checked);
                }
            }
        }

        /// <summary>
        /// Contexts the menu strip on opening.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CancelEventArgs" /> instance containing the event data.</param>
        private void ContextMenuStripOnOpening(object sender, CancelEventArgs e) {
            // The menu is empty until this handler fills it, so the opening can arrive already
            // cancelled. Clearing Cancel lets the menu show.
            e.Cancel = false;
            // The menu is rebuilt on every opening so that Delete is enabled only while at least
            // one item is checked.
            checkedListBoxDataBox1.ContextMenuStrip.Items.Clear();
            var mnuItem = new CustomMenuItem {
                Text = Language.Delete,
                Enabled = (checkedListBoxDataBox1.CheckedItems.Count > 0)
            };
            mnuItem.Click += DeleteItems;
            checkedListBoxDataBox1.ContextMenuStrip.Items.Add(mnuItem);
            mnuItem = new CustomMenuItem {
                Text = Language.OpenFolder
            };
            mnuItem.Click += OpenFolder;
            checkedListBoxDataBox1.ContextMenuStrip.Items.Add(mnuItem);
        }

        /// <summary>
        /// Handles the Click event of the OpenFolder control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OpenFolder(object sender, EventArgs e) {
            // This uses the highlighted row, not the checked ones. Column 0 is the ID, which is
            // also the file base name.
            var lang = ((DataRowView) checkedListBoxDataBox1.Items[checkedListBoxDataBox1.SelectedIndex]).Row.ItemArray[0]
                ?.ToString();
            lang = lang + ".dic";
            var diccFolder = Files.Combine(Program.ConfDir, "Dict");
            lang = Files.Combine(diccFolder, lang);
            try {
                // If the .dic file exists, Explorer opens with it selected. Otherwise the Dict
                // folder is opened, and if that folder is missing nothing happens.
                if (File.Exists(lang)) {
                    Process.Start("Explorer", "/select," + lang);
                } else if (Directory.Exists(diccFolder)) {
                    Process.Start("Explorer", diccFolder);
                }
            } catch {
                /* invalid folder */
            }

        }

        /// <summary>
        /// Deletes the items.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void DeleteItems(object sender, EventArgs e) {
            // Every known companion file of each checked ID is removed. Files that do not exist
            // are skipped, and .exc is deleted even though only .dic and .aff are downloaded.
            for (var i = 0; i < checkedListBoxDataBox1.CheckedItems.Count; i++) {
                var lang = ((DataRowView) checkedListBoxDataBox1.CheckedItems[i]).Row.ItemArray[0].ToString();
                string[] extension = {
                    ".dic",
                    ".aff",
                    ".exc"
                };
                for (var o = 0; o < extension.Length; o++) {
                    var del = Files.Combine(Program.ConfDir, "Dict", lang + extension[o]);
                    if (File.Exists(del)) {
                        File.Delete(del);
                    }
                }
            }
            // Once the files are gone, the spell-check language is set again and every open edit
            // box is rechecked. Windows without an edit box are skipped.
            SpellCheck.SetLang();
            foreach (var window in WindowControl.Windows) {
                window.Editbox?.ForceSpellCheck();
            }
            // The list is rebuilt so that colors reflect the files now on disk.
            BuildList();
        }

        /// <summary>
        /// Handles the 1 Click event of the button1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void Button1Click(object sender, EventArgs e) {
            // Nothing happens when no item is checked.
            if (checkedListBoxDataBox1.CheckedItems.Count == 0) {
                return;
            }
            // An earlier update form is unhooked before it is closed. This keeps a single update
            // form at a time and stops a stale DownloadFinished from reaching this dialog.
            if (Options.Options.MainForm.UpdateForm != null) {
                Options.Options.MainForm.UpdateForm.DownloadFinished -= UpdateFormOnDownloadFinished;
                Options.Options.MainForm.UpdateForm.Close();
            }
            // This is the same Dict folder that GetColor, OpenFolder and DeleteItems read. It is
            // created before any download is started.
            var tempDirectory = Files.Combine(Program.ConfDir, "Dict");
            if (Directory.Exists(tempDirectory) == false) {
                Directory.CreateDirectory(tempDirectory);
            }
            var urlList = new System.Collections.Generic.List<string>();
            for (var i = 0; i < checkedListBoxDataBox1.CheckedItems.Count; i++) {
                var lang = ((DataRowView) checkedListBoxDataBox1.CheckedItems[i]).Row.ItemArray[0].ToString();
                // Each checked ID adds two names, .dic first and then .aff. For example, "de-AT"
                // gives "de-AT.dic" and "de-AT.aff".
                urlList.Add(lang + ".dic");
                urlList.Add(lang + ".aff");
            }
            Options.Options.MainForm.UpdateForm = new UpdateForm(UpdateForm.UpdateType.Dictionary, false, false, string.Empty, string.Empty, string.Empty, urlList, 0);
            // When the download finishes, the list is rebuilt so that new files turn green.
            Options.Options.MainForm.UpdateForm.DownloadFinished += UpdateFormOnDownloadFinished;
            Options.Options.MainForm.UpdateForm.Show();
        }

        /// <summary>
        /// Updates the form on download finished.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void UpdateFormOnDownloadFinished(object sender, EventArgs e) {
            BuildList();
        }

        /// <summary>
        /// Button2s the click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void Button2Click(object sender, EventArgs e) {
            Close();
        }

        /// <summary>
        /// Linklabel1s the link clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LinkLabelLinkClickedEventArgs"/> instance containing the event data.</param>
        private void LinkLabel1LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            Files.OpenLink("https://dev.chatclient.example/projects/chatclient/wiki/Spellcheck");
        }

        /// <summary>
        /// Builds the list.
        /// </summary>
        private void BuildList() {
            // The table is cleared and refilled in full, so colors are always recomputed from
            // disk.
            list.Rows.Clear();

            // Each entry is both the local file base name and the name requested for download.
            // Changing one changes both, so entries are kept exactly as written, separators and
            // spaces included.
            string[] locals = {
                "af-ZA", // Afrikaans
                "ak-GH",// Akan
                "am_ET",// Amharic
                "an_ES",// Spanish; Castilian (Aragon)
                "ar", // Arabic
                "as-IN",// Assamese in India
                "az-Latn-AZ",// Azerbaijani latn
                "be" ,// Belarusian
                "be-classic",
                "bg", // Bulgarian
                "bn-BD",// Bengali in Bangladesh
                "br",// Breton
                "ca",
                "ca-ES-valencia", // Catalan/Valencian
                "Cestina", // Czech alt
                "cs",
                "cy_GB", // Welsh
                "da", // Danish
                "de-AT", // German (Austria)
                "de-CH", // German (Switzerland)
                "de-DE", //German (Germany)
                "de-DE-1901", 
                "dsb", // Lower Sorbian
                "ee-GH", // Ewe
                "el-GR", // Greek
                "en-AU",
                "en-CA",
                "en-GB",
                "en-US",
                "en_NZ", // English (New Zealand)
                "eo-EO",// Esperanto
                "es-ES",
                "es_AR", // Spanish (Argentina)
                "es_MX", // Spanish (Mexico)
                "es_VE", // Spanish (Venezuela)
                "et-EE", // Estonian
                "eu", // Basque
                "fa", // Farsi
                "fo_FO", // Faroese
                "fr-classic",
                "fr-classic-reform",
                "fr-modern",
                "fr-reform",
                "fur-IT", // Furlan
                "fy",// Frisian
                "ga", // Irish
                "gd-GB", // Scottish
                "gl_ES", // Galician (Spain)
                "gu_IN", // Gujarati (India)
                "ha-GH", // Hausa
                "he", // Hebrew
                "hi_IN", // Hindi (India)
                "hr", // Croatian
                "hr-HR",
                "hsb", // Upper Sorbian
                "ht-HT", // Haitian Creole
                "hu", // Hungarian
                "hyph_pt-BR", // Brazilian Portuguese
                "hy_AM", // Armenian
                "ia-ia", // Interlingua
                "id", // Indonesian
                "is", // Icelandic
                "it_IT", // Italian
                "Kaszebsczi", // Kashubian
                "kn",// Kannada
                "ko-KR", // Korean
                "ku-TR", // Curmanji
                "la",// Latin
                "ln-CD",// Lingala
                "lo_LA",// Lao
                "lt",// Lithuanian
                "lv_LV", // Latvian
                "mg_MG", // Malagasy
                "mi", // Maori
                "mi-x-Tai Tokerau", // Maori Tai Tokerau
                "mk-MK-Cyrl", // Macedonian
                "mk-MK-Latn", // Macedonian
                "mn-MN",// Mongolian
                "mr-IN",// Marathi
                "nb", //Norwegian Bokmal
                "ne_NP", // Nepali
                "nl", // Dutch
                "nn", // Norwegian Nynorsk
                "nr-ZA", // Ndebele (south Africa)
                "nso-ZA", // 	Northern Sotho
                "ny_MW",// Chickewa (Malawi)
                "or-IN", // Oriya (India)
                "pa-IN", // Punjabi (India)
                "Papiamento", // Papiamento
                "Papiamentu", // Papiamentu
                "pl", // Polish
                "pt-BR",// Portuguese (Brazil)
                "pt-BR-antigo",
                "pt-PT", // Portuguese (Portugal)
                "ro", // Romanian
                "roa-ES-val", // Catalan/Valencian
                "ro_RO-ante1993",
                "ru", // Russian
                "ru_RU",// Russian
                "sa_IN", // Sanskrit
                "sk-SK",
                "sk-SK-ascii",
                "sl", // Slovenian
                "Songhay - Mali", // Songhay - Mali
                "sq", // Albanian
                "sr-RS-Cyrl", // Serbian, Cyrillic
                "sr-RS-Latn", // Serbian, Latin
                "ss-ZA",// Swati (south africa)
                "st-ZA", // 	Southern Sotho
                "sv",// Swedish
                "sv_FI", // Swedish (Finland)
                "sw_TZ", // Kiswahili (Tanzania)
                "ta-TA",
                "ta_IN", // Tamil (India)
                "te_IN", // Telugu (India)
                "tk_TM", // Turkmen (Turkmenistan)
                "tn-ZA", // Tswana (south africa)
                "tr", // Turkish
                "ts-ZA", // Tsonga (south africa)
                "uk-UA", // Ukrainian
                "ur", // Urdu
                "uz", // Uzbek
                "ve-ZA",// Venda (south africa)
                "vi-DauCu", // Vietnamese DauCu
                "vi-DauMoi", // Vietnamese DauMoi
                "xh-ZA", // Xhosa (south africa)
                "yi", // Yiddish (Israel)
                "zu-ZA",// Zulu (south africa)
            };
            for (var i = 0; i < locals.Length; i++) {
                // Values are added by position and must match the column order ID, Text, Color set
                // up in the constructor. Column 0 is read back as the ID elsewhere.
                list.Rows.Add(locals[i], EventHandlers.TextInputMenu.GetName(locals[i]), GetColor(locals[i]));
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Form" /> and its child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing) {
            // InitializeComponent never creates the container, so the null check is required.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent() {
            checkedListBoxDataBox1 = new GUI.Controls.CustomCheckedListBox();
            panel1 = new Panel();
            button2 = new GUI.Controls.CustomButton();
            button1 = new GUI.Controls.CustomButton();
            linkLabel1 = new LinkLabel();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // checkedListBoxDataBox1
            // 
            checkedListBoxDataBox1.CheckOnClick = true;
            checkedListBoxDataBox1.Dock = DockStyle.Fill;
            checkedListBoxDataBox1.FormattingEnabled = true;
            checkedListBoxDataBox1.Location = new System.Drawing.Point(0, 0);
            checkedListBoxDataBox1.Name = "checkedListBoxDataBox1";
            checkedListBoxDataBox1.Size = new System.Drawing.Size(284, 334);
            checkedListBoxDataBox1.Sorted = true;
            checkedListBoxDataBox1.TabIndex = 0;
            // 
            // panel1
            // 
            panel1.Controls.Add(linkLabel1);
            panel1.Controls.Add(button2);
            panel1.Controls.Add(button1);
            panel1.Dock = DockStyle.Bottom;
            panel1.Location = new System.Drawing.Point(0, 334);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(284, 40);
            panel1.TabIndex = 1;
            // 
            // button2
            // 
            button2.Location = new System.Drawing.Point(88, 8);
            button2.Name = "button2";
            button2.Size = new System.Drawing.Size(75, 23);
            button2.TabIndex = 1;
            button2.UseVisualStyleBackColor = true;
            button2.Click += new EventHandler(Button2Click);
            // 
            // button1
            // 
            button1.Location = new System.Drawing.Point(7, 8);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(75, 23);
            button1.TabIndex = 0;
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(Button1Click);
            // 
            // linkLabel1
            // 
            linkLabel1.Anchor = ((AnchorStyles) ((AnchorStyles.Top | AnchorStyles.Right)));
            linkLabel1.AutoSize = true;
            linkLabel1.Location = new System.Drawing.Point(241, 13);
            linkLabel1.Name = "linkLabel1";
            linkLabel1.Size = new System.Drawing.Size(31, 13);
            linkLabel1.TabIndex = 2;
            linkLabel1.TabStop = true;
            linkLabel1.Text = "More";
            linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(LinkLabel1LinkClicked);
            // 
            // AddDictionaries
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(284, 374);
            Controls.Add(checkedListBoxDataBox1);
            Controls.Add(panel1);
            Name = "AddDictionaries";
            StartPosition = FormStartPosition.Manual;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
