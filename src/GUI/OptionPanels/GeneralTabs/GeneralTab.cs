/*
 * Builds the general options page: the constructor creates the controls, sets their translated
 * captions, fills the language list from language pack folders beside the program, and fills the
 * update-frequency list. The controls are exposed through read-only properties for other code to
 * reach. CheckLang reports whether the chosen language differs from the running culture. A
 * key-down handler turns each key press in the shortcut box into text such as "Ctrl&Shift&F5" in
 * place of normal typing.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using ZensaLix.Utils;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.GeneralTabs
{
    internal class GeneralTab : GUI.Controls.NewTabControl.Tab
    {
        #region Init

        internal GeneralTab()
        {
            AutoScroll = true;
            // Must run before the caption lines below, because it creates the controls they touch;
            // reordering would dereference null fields.
            InitializeComponent();

            lockBars.Text = Language.LockBars;
            // Label captions get a colon appended through string.Format, while check box captions
            // are used as they are.
            label151.Text = string.Format("{0}:", Language.GlobalShortcutToHideShowMainWindow);
            alwaysOnTop.Text = Language.AdiIRCIsAlwaysOnTopOfOtherWindows;
            betaupdate.Text = Language.IncludeBetaVersions;
            label136.Text = string.Format("{0}:", Language.CheckForUpdates);
            label19.Text = string.Format("{0}:", Language.ChooseLanguage);
            disableCtcp.Text = Language.DisableCTCPReply;
            allowOnlyOneCopy.Text = Language.AllowOnlyOneCopy;
            startMinimized.Text = Language.StartMinimized;
            startWithWindows.Text = Language.StartwithWindows;
            label10.Text = string.Format("{0}:", Language.Bordersize);
            hideChannelKey.Text = Language.HideChannelKey;
            channelEditOp.Text = Language.DisableChannelEditControls;
            borderSize.Suffix = Language.Pixels;
            borderSize.Minimum = 0;
            // The range runs from 0 up to int.MaxValue, so any non-negative border width is
            // accepted.
            borderSize.Maximum = 2147483647;
            globalShortKey.KeyDown += GlobalShortKeyOnKeyDown;

            // en-US is added before the scan, so a folder named en-US is caught by the Contains
            // check and not listed twice.
            language.Items.Add("en-US");
            // Starts empty so that, if listing the run directory throws, the loop below runs zero
            // times and only en-US is offered.
            string[] langdirs = new string[0];
            try
            {
                langdirs = Directory.GetDirectories(MainForm.RunDir);
            }
            catch (Exception)
            {}

            for (int i = 0; i < langdirs.Length; i++)
            {
                try
                {
                    string[] folders = Directory.GetFiles(langdirs[i]);
                    foreach (string file in folders)
                    {
                        // A folder counts as a language pack only if it holds a file ending in
                        // ZensaLix.resources.dll (the satellite assembly name), in any letter case.
                        if (!file.EndsWith("ZensaLix.resources.dll", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        // The culture name is the text after the last backslash, e.g.
                        // "C:\App\de-DE" gives "de-DE"; a path with no backslash, or one only at
                        // index 0, is skipped.
                        int pos = langdirs[i].LastIndexOf(@"\", StringComparison.Ordinal);
                        if (pos < 1)
                        {
                            continue;
                        }
                        // An unknown folder name makes GetCultureInfo throw, and the empty catch
                        // below drops that folder.
                        CultureInfo cInfo = CultureInfo.GetCultureInfo(langdirs[i].Substring(pos + 1, langdirs[i].Length - pos - 1));
                        if (language.Items.Contains(cInfo.Name))
                        {
                            // Either way the file loop stops after the first matching file, so
                            // each folder adds at most one entry.
                            break;
                        }
                        language.Items.Add(cInfo.Name);
                        break;
                    }
                }catch
                {
                }
            }

            // Items are added in this fixed order, giving indexes 0 to 3 from Never to Monthly.
            autoUpdate.Items.Add(Language.Never);
            autoUpdate.Items.Add(Language.Daily);
            autoUpdate.Items.Add(Language.Weekly);
            autoUpdate.Items.Add(Language.Monthly);
        }
        #endregion

        #region Public Properties
        internal CustomCheckBox ChannelEditOp => channelEditOp;
        internal CustomCheckBox LockBars => lockBars;
        internal CustomCheckBox HideChannelKey => hideChannelKey;
        internal CustomNumeric BorderSize => borderSize;
        internal TextBoxFix GlobalShortKey => globalShortKey;
        internal CustomComboBox Lang => language;
        internal CustomCheckBox DisableCtcp => disableCtcp;
        internal CustomComboBox AutoUpdate => autoUpdate;
        internal CustomCheckBox Betaupdate => betaupdate;
        internal CustomCheckBox AlwaysOnTop => alwaysOnTop;
        internal CustomCheckBox AllowOnlyOneCopy => allowOnlyOneCopy;
        internal CustomCheckBox StartMinimized => startMinimized;
        internal CustomCheckBox StartWithWindows => startWithWindows;
        #endregion

        #region Methods
        /// <summary>
        /// Returns false when nothing is selected; otherwise returns the negated Strings.Compare
        /// result for the trimmed selected name and the trimmed name of the main form's current
        /// culture.
        /// </summary>
        internal bool CheckLang()
        {
            return language.SelectedItem != null && !Strings.Compare(language.SelectedItem.ToString().Trim(), Options.Options.MainForm.CurrentCulture.Name.Trim(), false);
        }

        private void GlobalShortKeyOnKeyDown(object sender, KeyEventArgs e)
        {
            // Backspace alone keeps the text box's default handling; every other key is suppressed
            // so typed characters never reach the box.
            if (e.KeyCode == Keys.Back)
            {
                return;
            }
            e.Handled = true;
            e.SuppressKeyPress = true;
            // Escape or Delete clears the shortcut.
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Delete)
            {
                globalShortKey.Text = string.Empty;
                return;
            }
            // Modifiers are always written in the order Ctrl, Alt, Shift, each followed by "&", so
            // Shift+Ctrl+F5 yields "Ctrl&Shift&F5".
            string holdMod = string.Empty;
            string theKey = string.Empty;
            if ((e.Modifiers & Keys.Control) == Keys.Control)
            {
                holdMod += "Ctrl&";
            }
            if ((e.Modifiers & Keys.Alt) == Keys.Alt)
            {
                holdMod += "Alt&";
            }
            if (e.Shift)
            {
                holdMod += "Shift&";
            }
            // Control and Shift key codes add no key name, so holding only Ctrl shows "Ctrl&"
            // until a non-modifier key is pressed.
            if (e.KeyCode != Keys.Control && e.KeyCode != Keys.ControlKey && e.KeyCode != Keys.LControlKey &&
                e.KeyCode != Keys.RControlKey && e.KeyCode != Keys.Shift && e.KeyCode != Keys.ShiftKey &&
                e.KeyCode != Keys.LShiftKey && e.KeyCode != Keys.RShiftKey && e.KeyCode != Keys.Alt)
            {
                theKey += e.KeyCode.ToString();
            }
            theKey = holdMod + theKey;
            globalShortKey.Text = theKey;
        }
        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The container is disposed only when called from Dispose(), not from a finalizer, and
            // only if it was created.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.startWithWindows = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.startMinimized = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.allowOnlyOneCopy = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.alwaysOnTop = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.disableCtcp = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.hideChannelKey = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.lockBars = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.channelEditOp = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.betaupdate = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.label136 = new System.Windows.Forms.Label();
            this.autoUpdate = new ZensaLix.GUI.Controls.CustomComboBox();
            this.borderSize = new ZensaLix.GUI.Controls.CustomNumeric();
            this.label10 = new System.Windows.Forms.Label();
            this.globalShortKey = new ZensaLix.GUI.Controls.TextBoxFix();
            this.label151 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.language = new ZensaLix.GUI.Controls.CustomComboBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.borderSize)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // startWithWindows
            // 
            this.startWithWindows.AutoSize = true;
            this.startWithWindows.Location = new System.Drawing.Point(3, 3);
            this.startWithWindows.Name = "startWithWindows";
            this.startWithWindows.Size = new System.Drawing.Size(15, 14);
            this.startWithWindows.TabIndex = 0;
            this.startWithWindows.UseVisualStyleBackColor = true;
            // 
            // startMinimized
            // 
            this.startMinimized.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.startMinimized, 2);
            this.startMinimized.Location = new System.Drawing.Point(24, 3);
            this.startMinimized.Name = "startMinimized";
            this.startMinimized.Size = new System.Drawing.Size(15, 14);
            this.startMinimized.TabIndex = 1;
            this.startMinimized.UseVisualStyleBackColor = true;
            // 
            // allowOnlyOneCopy
            // 
            this.allowOnlyOneCopy.AutoSize = true;
            this.allowOnlyOneCopy.Location = new System.Drawing.Point(3, 23);
            this.allowOnlyOneCopy.Name = "allowOnlyOneCopy";
            this.allowOnlyOneCopy.Size = new System.Drawing.Size(15, 14);
            this.allowOnlyOneCopy.TabIndex = 2;
            this.allowOnlyOneCopy.UseVisualStyleBackColor = true;
            // 
            // alwaysOnTop
            // 
            this.alwaysOnTop.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.alwaysOnTop, 2);
            this.alwaysOnTop.Location = new System.Drawing.Point(24, 23);
            this.alwaysOnTop.Name = "alwaysOnTop";
            this.alwaysOnTop.Size = new System.Drawing.Size(15, 14);
            this.alwaysOnTop.TabIndex = 3;
            this.alwaysOnTop.UseVisualStyleBackColor = true;
            // 
            // disableCtcp
            // 
            this.disableCtcp.AutoSize = true;
            this.disableCtcp.Location = new System.Drawing.Point(3, 43);
            this.disableCtcp.Name = "disableCtcp";
            this.disableCtcp.Size = new System.Drawing.Size(15, 14);
            this.disableCtcp.TabIndex = 4;
            this.disableCtcp.UseVisualStyleBackColor = true;
            // 
            // hideChannelKey
            // 
            this.hideChannelKey.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.hideChannelKey, 2);
            this.hideChannelKey.Location = new System.Drawing.Point(24, 43);
            this.hideChannelKey.Name = "hideChannelKey";
            this.hideChannelKey.Size = new System.Drawing.Size(15, 14);
            this.hideChannelKey.TabIndex = 5;
            this.hideChannelKey.UseVisualStyleBackColor = true;
            // 
            // lockBars
            // 
            this.lockBars.AutoSize = true;
            this.lockBars.Location = new System.Drawing.Point(3, 63);
            this.lockBars.Name = "lockBars";
            this.lockBars.Size = new System.Drawing.Size(15, 14);
            this.lockBars.TabIndex = 6;
            this.lockBars.UseVisualStyleBackColor = true;
            // 
            // channelEditOp
            // 
            this.channelEditOp.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.channelEditOp, 2);
            this.channelEditOp.Location = new System.Drawing.Point(24, 63);
            this.channelEditOp.Name = "channelEditOp";
            this.channelEditOp.Size = new System.Drawing.Size(15, 14);
            this.channelEditOp.TabIndex = 7;
            this.channelEditOp.UseVisualStyleBackColor = true;
            // 
            // betaupdate
            // 
            this.betaupdate.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.betaupdate.AutoSize = true;
            this.betaupdate.Location = new System.Drawing.Point(401, 86);
            this.betaupdate.Name = "betaupdate";
            this.betaupdate.Size = new System.Drawing.Size(15, 14);
            this.betaupdate.TabIndex = 10;
            // 
            // label136
            // 
            this.label136.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label136.AutoSize = true;
            this.label136.Location = new System.Drawing.Point(3, 87);
            this.label136.Name = "label136";
            this.label136.Size = new System.Drawing.Size(0, 13);
            this.label136.TabIndex = 8;
            // 
            // autoUpdate
            // 
            this.autoUpdate.Dock = System.Windows.Forms.DockStyle.Fill;
            this.autoUpdate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.autoUpdate.FormattingEnabled = true;
            this.autoUpdate.Location = new System.Drawing.Point(24, 83);
            this.autoUpdate.Name = "autoUpdate";
            this.autoUpdate.Size = new System.Drawing.Size(371, 21);
            this.autoUpdate.TabIndex = 9;
            // 
            // borderSize
            // 
            this.borderSize.Dock = System.Windows.Forms.DockStyle.Fill;
            this.borderSize.Location = new System.Drawing.Point(24, 163);
            this.borderSize.Name = "borderSize";
            this.borderSize.Size = new System.Drawing.Size(371, 20);
            this.borderSize.TabIndex = 16;
            this.borderSize.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            // 
            // label10
            // 
            this.label10.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(3, 167);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(0, 13);
            this.label10.TabIndex = 15;
            // 
            // globalShortKey
            // 
            this.globalShortKey.Dock = System.Windows.Forms.DockStyle.Fill;
            this.globalShortKey.Location = new System.Drawing.Point(24, 110);
            this.globalShortKey.Name = "globalShortKey";
            this.globalShortKey.Size = new System.Drawing.Size(371, 20);
            this.globalShortKey.TabIndex = 12;
            // 
            // label151
            // 
            this.label151.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label151.AutoSize = true;
            this.label151.Location = new System.Drawing.Point(3, 113);
            this.label151.Name = "label151";
            this.label151.Size = new System.Drawing.Size(0, 13);
            this.label151.TabIndex = 11;
            // 
            // label19
            // 
            this.label19.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(3, 140);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(0, 13);
            this.label19.TabIndex = 13;
            // 
            // language
            // 
            this.language.Dock = System.Windows.Forms.DockStyle.Fill;
            this.language.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.language.FormattingEnabled = true;
            this.language.Location = new System.Drawing.Point(24, 136);
            this.language.Name = "language";
            this.language.Size = new System.Drawing.Size(371, 21);
            this.language.TabIndex = 14;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.borderSize, 1, 7);
            this.tableLayoutPanel1.Controls.Add(this.betaupdate, 2, 4);
            this.tableLayoutPanel1.Controls.Add(this.label10, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.startWithWindows, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.language, 1, 6);
            this.tableLayoutPanel1.Controls.Add(this.label19, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.globalShortKey, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.autoUpdate, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.label151, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.label136, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.startMinimized, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.allowOnlyOneCopy, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.channelEditOp, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.lockBars, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.hideChannelKey, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.disableCtcp, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.alwaysOnTop, 1, 1);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 8;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(419, 188);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // GeneralTab
            // 
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "GeneralTab";
            this.Size = new System.Drawing.Size(419, 193);
            ((System.ComponentModel.ISupportInitialize)(this.borderSize)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private IContainer components;
        private CustomCheckBox startWithWindows;
        private CustomCheckBox startMinimized;
        private CustomCheckBox allowOnlyOneCopy;
        private CustomCheckBox alwaysOnTop;
        private CustomCheckBox disableCtcp;
        private CustomCheckBox hideChannelKey;
        private CustomCheckBox lockBars;
        private CustomCheckBox channelEditOp;
        private CustomCheckBox betaupdate;
        /// <summary>
        /// These labels get their text only in the constructor; until then their designer size is
        /// zero width.
        /// </summary>
        private Label label136;
        private CustomComboBox autoUpdate;
        private CustomNumeric borderSize;
        private Label label10;
        private TextBoxFix globalShortKey;
        private Label label151;
        private Label label19;
        private CustomComboBox language;
        private TableLayoutPanel tableLayoutPanel1;
        #endregion
    }
}
