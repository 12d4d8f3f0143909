/*
 * Dialog that adds or edits one entry in the nick icon list held by a NicklistIconsTab. When id
 * points at an existing entry, the constructor loads it into the controls; when id is -1, the form
 * shows defaults. Handlers keep each option checkbox in step with its text box as the user types,
 * and keep the pairs useMask/noAddress and anyMode/useChannelModes exclusive. On Save, Apply
 * builds a fresh NickItem from the controls, writes it into the tab's list and asks the tab to
 * refresh that row. The form reads and writes icons.NickIconList directly, so id must stay a valid
 * index while the dialog is open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.OptionPanels.IconsTabs;
using ZensaLix.IRC;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.GUI
{
    internal sealed class AddEditNickIcon : DarkModeForm
    {
        private readonly NicklistIconsTab icons;
        /// <summary>
        /// Index of the edited entry in the tab's NickIconList, or -1 to add a new one; SetDefaults
        /// treats any value at or below -1 as add mode, while the title and Apply test for exactly
        /// -1.
        /// </summary>
        private readonly int id;
        /// <summary>
        /// True only while TabComplete.Complete runs, so MaskOnTextChanged can tell completion
        /// edits from user typing and leave the completion state alone.
        /// </summary>
        private bool isTabbing;

        private IContainer components;
        private Label label2;
        private CustomComboBox method;
        private CustomGroupBox groupBox1;
        private Label label4;
        private Label label3;
        private CustomComboBox idleTime;
        private CustomCheckBox noMode;
        private CustomCheckBox anyMode;
        private TextBoxFix channelModes;
        private CustomCheckBox useChannelModes;
        private CustomCheckBox useMask;
        private TextBoxFix mask;
        private CustomButton button1;
        private CustomButton button2;
        private TextBoxFix textBoxFix1;
        private CustomButton button3;
        private TextBoxFix userLevels;
        private CustomCheckBox useUserLevels;
        private PictureBox pictureBox1;
        private HelpButton helpButton1;
        private Label label1;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomGroupBox groupBox2;
        private CustomCheckBox protect;
        private CustomCheckBox vop;
        private CustomCheckBox aop;
        private CustomCheckBox notifyList;
        private CustomCheckBox ignoreList;
        private CustomCheckBox abook;
        private TextBoxFix channels;
        private Label label5;
        private TextBoxFix networks;
        private Label label6;
        private CustomCheckBox away;
        private TableLayoutPanel tableLayoutPanel2;
        private CustomCheckBox noAddress;

        /// <summary>
        /// Order matters: InitializeComponent must run before any control is touched, and the mask,
        /// channelModes and userLevels handlers are attached before SetDefaults, so loading an
        /// entry also ticks the matching checkboxes.
        /// </summary>
        internal AddEditNickIcon(NicklistIconsTab icons, int id) {
            Form parentForm = icons.FindForm();
            this.id = id;
            this.icons = icons;
            this.Owner = parentForm;
            this.Icon = Icons.MainIcon;
            InitializeComponent();
            this.KeyPreview = true;
            this.KeyDown += OnKeyDown;
            textBoxFix1.TextChanged += TextBoxFix1OnTextChanged;
            if (parentForm != null) {
                this.Shown += (sender, args) => { this.TopMost = Strings.CheckTopMost(parentForm); };
                // Centres the dialog on the owner's client origin; e.g. an owner 800 wide and a
                // dialog 400 wide give an X offset of (800 - 400 - 12) / 2 = 194.
                Point location = parentForm.PointToScreen(Point.Empty);
                location.X += (parentForm.Width - this.Width - 12) / 2;
                location.Y += (parentForm.Height - this.Height - 12) / 2;
                this.Location = location;
            }
            this.Shown += delegate { button3.Focus(); };
            this.PreviewKeyDown += OnPreviewKeyDown;
            away.Text = Language.Away;
            label1.Text = String.Format("{0}:", Language.Icon);
            groupBox1.Text = String.Format("{0}:", Language.ApplyIconToUsersMatching);
            label2.Text = String.Format("{0}:", Language.Method);
            label4.Text = Language.mins;
            label3.Text = String.Format("{0}:", Language.Idletime);
            noMode.Text = Language.Nomode;
            anyMode.Text = Language.Anymode;
            useChannelModes.Text = String.Format("{0}:", Language.Channelmodes);
            useMask.Text = String.Format("{0}:", Language.NickorAddress);
            button1.Text = Language.Save;
            button2.Text = Language.Close;
            button3.Text = Language.Browse;
            // Ticking either noAddress or useMask unticks the other; unticking one leaves the
            // other as it is.
            noAddress.CheckedChanged += delegate { if (noAddress.Checked) { useMask.Checked = false; } };
            useMask.CheckedChanged += delegate { if (useMask.Checked) { noAddress.Checked = false; } };
            useUserLevels.Text = String.Format("{0}:", Language.UserLevels);
            groupBox2.Text = String.Format("{0}:", Language.Lists);
            notifyList.Text = Language.Notify;
            ignoreList.Text = Language.Ignore;
            abook.Text = Language.AddressBook;
            aop.Text = Language.Op;
            vop.Text = Language.Voice;
            protect.Text = Language.Protect;
            noAddress.Text = Language.NoAddress;
            label5.Text = String.Format("{0}:", Language.Channel_s);
            label6.Text = String.Format("{0}:", Language.NetworknameorServeraddress);
            helpButton1.Click += button4_Click;
            // The designer stores textBoxFix1 in button3.Tag, which is the only link between this
            // shared browse handler and the icon path box.
            button3.Click += Choose.File;
            useChannelModes.CheckedChanged += UseChannelModesOnCheckedChanged;
            anyMode.CheckedChanged += AnyModeOnCheckedChanged;
            this.Text = String.Format("{0} {1}", ((this.id == -1) ? Language.Add : Language.Edit), Language.Nick);
            method.Items.Add(Language.MessageAndNicklist);
            method.Items.Add(Language.Message);
            method.Items.Add(Language.Nicklist);
            // Index 0 stands for both message and nicklist; Apply maps the three indexes back to
            // NickItemMethod flags.
            method.SelectedIndex = 0;
            idleTime.Items.Add(Language.neverlower);
            idleTime.Items.Add("10");
            idleTime.Items.Add("20");
            idleTime.Items.Add("30");
            idleTime.Items.Add("40");
            idleTime.Items.Add("50");
            idleTime.Items.Add("60");
            // Apply reads this text with Num.ToInt and -1 as the default, so the non-numeric first
            // item and the numeric presets go through the same parse.
            idleTime.Text = Language.neverlower;
            FormWindow fw = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            // Prefills the modes from the selected window's server prefix, else a resource
            // default; ChannelModesOnTextChanged is attached only afterwards, so this prefill
            // alone does not tick useChannelModes.
            channelModes.Text = fw != null && fw.Server != null ? fw.Server.UserPrefix : Resources.DefaultNickChars;
            mask.TextChanged += MaskOnTextChanged;
            channelModes.TextChanged += ChannelModesOnTextChanged;
            userLevels.TextChanged += UserLevelsOnTextChanged;
            SetDefaults();
            // Takes 19 pixels off the designer height of the lists group box.
            groupBox2.Size = new Size(groupBox2.Size.Width, groupBox2.Size.Height - 19);
            SetDarkModeColors();
        }

        internal void SetMask(string mask) {
            this.mask.Text = mask;
        }

        /// <summary>
        /// The preview is cleared first, so an empty, missing or unreadable path leaves it blank;
        /// any exception while loading the icon is swallowed, so typing a partial path does not
        /// throw.
        /// </summary>
        private void TextBoxFix1OnTextChanged(object sender, EventArgs e) {
            pictureBox1.Image = null;
            try
            {
                if (string.IsNullOrEmpty(textBoxFix1.Text) || !File.Exists(textBoxFix1.Text))
                {
                    return;
                }
                pictureBox1.Image = Files.IconFromFile(textBoxFix1.Text).ToBitmap();
            }
            catch { }
        }

        /// <summary>
        /// Only a bare F1 opens help; the key press is suppressed so it goes no further.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e) {
            if (e.Modifiers != Keys.None || e.KeyCode != Keys.F1) {
                return;
            }
            e.SuppressKeyPress = true;
            e.Handled = true;
            button4_Click(this, EventArgs.Empty);
        }

        private List<NickItem> NickItems {
            get {
                return this.icons.NickIconList;
            }
        }

        /// <summary>
        /// Adds the Win32 WS_EX_COMPOSITED extended style, which makes the form and its children
        /// paint double-buffered and cuts flicker.
        /// </summary>
        protected override CreateParams CreateParams {
            get {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x02000000;
                return cp;
            }
        }

        /// <summary>
        /// Ctrl+Tab runs nick completion only while the mask box has focus; in every other case the
        /// key goes through normal dialog handling.
        /// </summary>
        protected override bool ProcessDialogKey(Keys e) {
            if (e == (Keys.Control | Keys.Tab) && mask.Focused)
            {
                this.isTabbing = true;
                TabComplete.Complete(mask);
                this.isTabbing = false;
                return true;
            }
            return base.ProcessDialogKey(e);
        }

        /// <summary>
        /// Clearing the text unticks the checkbox, and any text ticks it.
        /// </summary>
        private void UserLevelsOnTextChanged(object sender, EventArgs eventArgs) {
            useUserLevels.Checked = !string.IsNullOrEmpty(userLevels.Text);
        }

        /// <summary>
        /// Setting the other checkbox fires its own handler, but that handler's condition then
        /// fails, so the two handlers cannot loop.
        /// </summary>
        private void AnyModeOnCheckedChanged(object sender, EventArgs e) {
            if (anyMode.Checked && useChannelModes.Checked) {
                useChannelModes.Checked = false;
            }
        }

        private void UseChannelModesOnCheckedChanged(object sender, EventArgs e) {
            if (useChannelModes.Checked && anyMode.Checked) {
                anyMode.Checked = false;
            }
        }

        private void ChannelModesOnTextChanged(object sender, EventArgs e) {
            useChannelModes.Checked = !String.IsNullOrEmpty(channelModes.Text);
        }

        /// <summary>
        /// Typing resets tab completion, so the next Ctrl+Tab starts fresh instead of cycling
        /// through the previous matches.
        /// </summary>
        private void MaskOnTextChanged(object sender, EventArgs e) {
            useMask.Checked = !string.IsNullOrEmpty(mask.Text);
            if (!this.isTabbing) {
                TabComplete.ResetTab();
            }
        }

        /// <summary>
        /// Copies the stored entry into the controls. An idle time not in the preset list, such as
        /// 15, is appended to the list first. When the method is neither exactly Message nor
        /// exactly Nicklist, the combo keeps index 0. Setting mask.Text runs MaskOnTextChanged
        /// again, so useMask ends up matching whether the mask is empty.
        /// </summary>
        private void SetDefaults() {
            if (id <= -1) {
                return;
            }
            away.Checked = NickItems[id].Away;
            aop.Checked = NickItems[id].Aop;
            vop.Checked = NickItems[id].Vop;
            protect.Checked = NickItems[id].Protect;
            ignoreList.Checked = NickItems[id].Ignore;
            notifyList.Checked = NickItems[id].Notify;
            abook.Checked = NickItems[id].AddressBook;
            userLevels.Text = NickItems[id].Levels;
            textBoxFix1.Text = NickItems[id].Icon;
            anyMode.Checked = NickItems[id].AnyMode;
            noMode.Checked = NickItems[id].NoMode;
            if (NickItems[id].IdleTime > 0) {
                if (!idleTime.Items.Contains(NickItems[id].IdleTime.ToString())) {
                    idleTime.Items.Add(NickItems[id].IdleTime.ToString());
                }
                idleTime.Text = NickItems[id].IdleTime.ToString();
            }
            useUserLevels.Checked = !string.IsNullOrEmpty(NickItems[id].Levels);
            useMask.Checked = !string.IsNullOrEmpty(NickItems[id].Mask);
            noAddress.Checked = NickItems[id].NoAddress;
            mask.Text = NickItems[id].Mask;
            useChannelModes.Checked = !String.IsNullOrEmpty(NickItems[id].ChannelModes);
            channelModes.Text = NickItems[id].ChannelModes;
            if (NickItems[id].NickItemMethod == NickItemMethod.Message) {
                method.SelectedIndex = 1;
            }
            if (NickItems[id].NickItemMethod == NickItemMethod.Nicklist) {
                method.SelectedIndex = 2;
            }
            networks.Text = string.Join(",", NickItems[id].Networks.ToArray());
            channels.Text = string.Join(",", NickItems[id].Channels.ToArray());
        }

        private void Close(object sender, EventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Always builds a new NickItem and, when editing, replaces the old one outright, so its
        /// colour fields reset to -1 and empty strings. Mask entries without "@" get "!*@*"
        /// appended: "bob,al@host" gives "bob!*@*" and "al@host". Networks are split on commas
        /// without trimming. Channels are trimmed, prefixed with "#" when needed, and deduplicated:
        /// " foo, #bar,foo" gives "#foo" and "#bar". The tab is told which row changed: the new
        /// last index when adding, otherwise id.
        /// </summary>
        private void Apply(object sender, EventArgs e) {
            NickItem ni = new NickItem();
            ni.Icon = textBoxFix1.Text;
            ni.AnyMode = anyMode.Checked;
            ni.NoMode = noMode.Checked;
            ni.ChannelModes = useChannelModes.Checked ? channelModes.Text : string.Empty;
            ni.Color = -1;
            ni.RgbColor = string.Empty;
            ni.BackColor = -1;
            ni.RgbBackColor = string.Empty;
            ni.IdleTime = Num.ToInt(idleTime.Text, -1);
            ni.Mask = useMask.Checked ? mask.Text : string.Empty;
            ni.Levels = useUserLevels.Checked ? userLevels.Text : string.Empty;
            ni.Ignore = ignoreList.Checked;
            ni.Notify = notifyList.Checked;
            ni.AddressBook = abook.Checked;
            ni.Aop = aop.Checked;
            ni.Vop = vop.Checked;
            ni.Protect = protect.Checked;
            ni.Away = away.Checked;
            ni.NoAddress = noAddress.Checked;
            if (useMask.Checked) {
                string[] maskSplit = mask.Text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < maskSplit.Length; i++) {
                    ni.Nicks.Add(maskSplit[i].IndexOf("@", StringComparison.Ordinal) == -1 ? maskSplit[i] + "!*@*" : maskSplit[i]);
                }
            }
            switch (method.SelectedIndex) {
                case 0:
                    ni.NickItemMethod = NickItemMethod.Message | NickItemMethod.Nicklist;
                    break;
                case 1:
                    ni.NickItemMethod = NickItemMethod.Message;
                    break;
                case 2:
                    ni.NickItemMethod = NickItemMethod.Nicklist;
                    break;
            }
            ni.Networks.AddRange(networks.Text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            foreach (string channel in channels.Text.Split(new[] { ',' })) {
                string checkChan = channel.Trim();
                if (!String.IsNullOrEmpty(checkChan)) {
                    checkChan = !checkChan.StartsWith("#", StringComparison.Ordinal) ? "#" + checkChan : checkChan;
                    if (!ni.Channels.Contains(checkChan))
                    {
                        ni.Channels.Add(checkChan);
                    }
                }
            }
            if (id == -1) {
                NickItems.Add(ni);
            }
            else {
                NickItems[id] = ni;
            }
            this.icons.UpdateItems(id == -1 ? NickItems.Count - 1 : id);
            this.Close();
        }

        /// <summary>
        /// Escape closes the dialog without saving.
        /// </summary>
        private void OnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e) {
            if (e.KeyCode == Keys.Escape) {
                this.Close();
            }
        }

        /// <summary>
        /// With Shift held, this opens the help page in a browser; otherwise it runs the help alias
        /// with underscores turned into spaces, giving "AddEdit Nicklist Icon Dialog".
        /// </summary>
        private static void button4_Click(object sender, EventArgs e) {
            const string helpFile = "AddEdit_Nicklist_Icon_Dialog";
            if (ModifierKeys == Keys.Shift) {
                Files.OpenLink("https://help.example/projects/client/wiki/" + helpFile.Replace("/", String.Empty));
            }
            else {
                Scripting.ExecuteAlias("/!.help " + helpFile.Replace("_", " "), WindowControl.SelectedWindow, null, 0, false, false, false);
            }
        }

        /// <summary>
        /// Disposes the designer component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. AcceptButton makes Enter run Apply and CancelButton makes Escape act as
        /// Close. StartPosition is Manual, so the location set in the constructor is respected. The
        /// labels start empty and get their localized text in the constructor.
        /// </summary>
        private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(AddEditNickIcon));
			label2 = new Label();
			method = new CustomComboBox();
			groupBox1 = new CustomGroupBox();
			away = new CustomCheckBox();
			groupBox2 = new CustomGroupBox();
			protect = new CustomCheckBox();
			vop = new CustomCheckBox();
			aop = new CustomCheckBox();
			notifyList = new CustomCheckBox();
			ignoreList = new CustomCheckBox();
			abook = new CustomCheckBox();
			userLevels = new TextBoxFix();
			useUserLevels = new CustomCheckBox();
			label4 = new Label();
			label3 = new Label();
			idleTime = new CustomComboBox();
			noMode = new CustomCheckBox();
			anyMode = new CustomCheckBox();
			channelModes = new TextBoxFix();
			useChannelModes = new CustomCheckBox();
			useMask = new CustomCheckBox();
			mask = new TextBoxFix();
			button1 = new CustomButton();
			button2 = new CustomButton();
			textBoxFix1 = new TextBoxFix();
			button3 = new CustomButton();
			pictureBox1 = new PictureBox();
			label1 = new Label();
			tableLayoutPanel1 = new TableLayoutPanel();
			channels = new TextBoxFix();
			label5 = new Label();
			networks = new TextBoxFix();
			label6 = new Label();
			tableLayoutPanel2 = new TableLayoutPanel();
			noAddress = new CustomCheckBox();
			helpButton1 = new HelpButton();
			groupBox1.SuspendLayout();
			groupBox2.SuspendLayout();
			((ISupportInitialize)(pictureBox1)).BeginInit();
			tableLayoutPanel1.SuspendLayout();
			tableLayoutPanel2.SuspendLayout();
			SuspendLayout();
			// 
			// label2
			// 
			label2.Anchor = AnchorStyles.Left;
			label2.AutoSize = true;
			label2.Location = new Point(3, 7);
			label2.Name = "label2";
			label2.Size = new Size(0, 13);
			label2.TabIndex = 0;
			// 
			// method
			// 
			method.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
			method.AutoCompleteSource = AutoCompleteSource.ListItems;
			tableLayoutPanel1.SetColumnSpan(method, 3);
			method.DropDownStyle = ComboBoxStyle.DropDownList;
			method.FormattingEnabled = true;
			method.Location = new Point(9, 3);
			method.Name = "method";
			method.Size = new Size(126, 21);
			method.TabIndex = 1;
			// 
			// groupBox1
			// 
			groupBox1.Controls.Add(tableLayoutPanel2);
			groupBox1.Controls.Add(away);
			groupBox1.Controls.Add(groupBox2);
			groupBox1.Controls.Add(userLevels);
			groupBox1.Controls.Add(useUserLevels);
			groupBox1.Controls.Add(label4);
			groupBox1.Controls.Add(label3);
			groupBox1.Controls.Add(idleTime);
			groupBox1.Controls.Add(noMode);
			groupBox1.Controls.Add(anyMode);
			groupBox1.Controls.Add(channelModes);
			groupBox1.Controls.Add(useChannelModes);
			groupBox1.Controls.Add(mask);
			groupBox1.Location = new Point(12, 98);
			groupBox1.Name = "groupBox1";
			groupBox1.Size = new Size(375, 222);
			groupBox1.TabIndex = 1;
			groupBox1.TabStop = false;
			// 
			// away
			// 
			away.AutoSize = true;
			away.Location = new Point(10, 186);
			away.Name = "away";
			away.Size = new Size(15, 14);
			away.TabIndex = 11;
			away.UseVisualStyleBackColor = true;
			// 
			// groupBox2
			// 
			groupBox2.Controls.Add(protect);
			groupBox2.Controls.Add(vop);
			groupBox2.Controls.Add(aop);
			groupBox2.Controls.Add(notifyList);
			groupBox2.Controls.Add(ignoreList);
			groupBox2.Controls.Add(abook);
			groupBox2.Location = new Point(246, 52);
			groupBox2.Name = "groupBox2";
			groupBox2.Size = new Size(120, 161);
			groupBox2.TabIndex = 12;
			groupBox2.TabStop = false;
			// 
			// protect
			// 
			protect.AutoSize = true;
			protect.Location = new Point(6, 117);
			protect.Name = "protect";
			protect.Size = new Size(15, 14);
			protect.TabIndex = 5;
			protect.UseVisualStyleBackColor = true;
			// 
			// vop
			// 
			vop.AutoSize = true;
			vop.Location = new Point(6, 97);
			vop.Name = "vop";
			vop.Size = new Size(15, 14);
			vop.TabIndex = 4;
			vop.UseVisualStyleBackColor = true;
			// 
			// aop
			// 
			aop.AutoSize = true;
			aop.Location = new Point(6, 77);
			aop.Name = "aop";
			aop.Size = new Size(15, 14);
			aop.TabIndex = 3;
			aop.UseVisualStyleBackColor = true;
			// 
			// notifyList
			// 
			notifyList.AutoSize = true;
			notifyList.Location = new Point(6, 57);
			notifyList.Name = "notifyList";
			notifyList.Size = new Size(15, 14);
			notifyList.TabIndex = 2;
			notifyList.UseVisualStyleBackColor = true;
			// 
			// ignoreList
			// 
			ignoreList.AutoSize = true;
			ignoreList.Location = new Point(6, 37);
			ignoreList.Name = "ignoreList";
			ignoreList.Size = new Size(15, 14);
			ignoreList.TabIndex = 1;
			ignoreList.UseVisualStyleBackColor = true;
			// 
			// abook
			// 
			abook.AutoSize = true;
			abook.Location = new Point(6, 17);
			abook.Name = "abook";
			abook.Size = new Size(15, 14);
			abook.TabIndex = 0;
			abook.UseVisualStyleBackColor = true;
			// 
			// userLevels
			// 
			userLevels.Location = new Point(129, 108);
			userLevels.Name = "userLevels";
			userLevels.Size = new Size(100, 20);
			userLevels.TabIndex = 5;
			// 
			// useUserLevels
			// 
			useUserLevels.AutoSize = true;
			useUserLevels.Location = new Point(129, 85);
			useUserLevels.Name = "useUserLevels";
			useUserLevels.Size = new Size(15, 14);
			useUserLevels.TabIndex = 3;
			useUserLevels.UseVisualStyleBackColor = true;
			// 
			// label4
			// 
			label4.AutoSize = true;
			label4.Location = new Point(197, 159);
			label4.Name = "label4";
			label4.Size = new Size(0, 13);
			label4.TabIndex = 10;
			// 
			// label3
			// 
			label3.AutoSize = true;
			label3.Location = new Point(126, 135);
			label3.Name = "label3";
			label3.Size = new Size(0, 13);
			label3.TabIndex = 7;
			// 
			// idleTime
			// 
			idleTime.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
			idleTime.AutoCompleteSource = AutoCompleteSource.ListItems;
			idleTime.FormattingEnabled = true;
			idleTime.Location = new Point(129, 157);
			idleTime.Name = "idleTime";
			idleTime.Size = new Size(62, 21);
			idleTime.TabIndex = 9;
			// 
			// noMode
			// 
			noMode.AutoSize = true;
			noMode.Location = new Point(10, 160);
			noMode.Name = "noMode";
			noMode.Size = new Size(15, 14);
			noMode.TabIndex = 8;
			noMode.UseVisualStyleBackColor = true;
			// 
			// anyMode
			// 
			anyMode.AutoSize = true;
			anyMode.Location = new Point(10, 134);
			anyMode.Name = "anyMode";
			anyMode.Size = new Size(15, 14);
			anyMode.TabIndex = 6;
			anyMode.UseVisualStyleBackColor = true;
			// 
			// channelModes
			// 
			channelModes.Location = new Point(10, 108);
			channelModes.Name = "channelModes";
			channelModes.Size = new Size(100, 20);
			channelModes.TabIndex = 4;
			// 
			// useChannelModes
			// 
			useChannelModes.AutoSize = true;
			useChannelModes.Location = new Point(10, 85);
			useChannelModes.Name = "useChannelModes";
			useChannelModes.Size = new Size(15, 14);
			useChannelModes.TabIndex = 2;
			useChannelModes.UseVisualStyleBackColor = true;
			// 
			// useMask
			// 
			useMask.AutoSize = true;
			useMask.Location = new Point(3, 3);
			useMask.Name = "useMask";
			useMask.Size = new Size(15, 14);
			useMask.TabIndex = 0;
			useMask.UseVisualStyleBackColor = true;
			// 
			// mask
			// 
			mask.Location = new Point(10, 51);
			mask.Name = "mask";
			mask.Size = new Size(221, 20);
			mask.TabIndex = 1;
			// 
			// button1
			// 
			button1.Location = new Point(15, 432);
			button1.Name = "button1";
			button1.Size = new Size(75, 23);
			button1.TabIndex = 6;
			button1.UseVisualStyleBackColor = true;
			button1.Click += Apply;
			// 
			// button2
			// 
			button2.DialogResult = DialogResult.Cancel;
			button2.Location = new Point(96, 432);
			button2.Name = "button2";
			button2.Size = new Size(75, 23);
			button2.TabIndex = 7;
			button2.UseVisualStyleBackColor = true;
			button2.Click += Close;
			// 
			// textBoxFix1
			// 
			tableLayoutPanel1.SetColumnSpan(textBoxFix1, 2);
			textBoxFix1.Location = new Point(3, 43);
			textBoxFix1.Name = "textBoxFix1";
			textBoxFix1.Size = new Size(247, 20);
			textBoxFix1.TabIndex = 3;
			textBoxFix1.Tag = 5;
			// 
			// button3
			// 
			button3.Location = new Point(256, 43);
			button3.Name = "button3";
			button3.Size = new Size(75, 23);
			button3.TabIndex = 4;
			button3.Tag = textBoxFix1;
			button3.UseVisualStyleBackColor = true;
			// 
			// pictureBox1
			// 
			pictureBox1.Location = new Point(337, 43);
			pictureBox1.Name = "pictureBox1";
			pictureBox1.Size = new Size(16, 16);
			pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
			pictureBox1.TabIndex = 10;
			pictureBox1.TabStop = false;
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new Point(3, 27);
			label1.Name = "label1";
			label1.Size = new Size(0, 13);
			label1.TabIndex = 2;
			// 
			// tableLayoutPanel1
			// 
			tableLayoutPanel1.ColumnCount = 4;
			tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
			tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
			tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
			tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
			tableLayoutPanel1.Controls.Add(label2, 0, 0);
			tableLayoutPanel1.Controls.Add(label1, 0, 1);
			tableLayoutPanel1.Controls.Add(pictureBox1, 3, 2);
			tableLayoutPanel1.Controls.Add(method, 1, 0);
			tableLayoutPanel1.Controls.Add(button3, 2, 2);
			tableLayoutPanel1.Controls.Add(textBoxFix1, 0, 2);
			tableLayoutPanel1.Location = new Point(15, 12);
			tableLayoutPanel1.Name = "tableLayoutPanel1";
			tableLayoutPanel1.RowCount = 3;
			tableLayoutPanel1.RowStyles.Add(new RowStyle());
			tableLayoutPanel1.RowStyles.Add(new RowStyle());
			tableLayoutPanel1.RowStyles.Add(new RowStyle());
			tableLayoutPanel1.Size = new Size(372, 71);
			tableLayoutPanel1.TabIndex = 0;
			// 
			// channels
			// 
			channels.Location = new Point(17, 399);
			channels.Name = "channels";
			channels.Size = new Size(226, 20);
			channels.TabIndex = 5;
			// 
			// label5
			// 
			label5.AutoSize = true;
			label5.Location = new Point(15, 380);
			label5.Name = "label5";
			label5.Size = new Size(0, 13);
			label5.TabIndex = 4;
			// 
			// networks
			// 
			networks.Location = new Point(17, 351);
			networks.Name = "networks";
			networks.Size = new Size(226, 20);
			networks.TabIndex = 3;
			// 
			// label6
			// 
			label6.AutoSize = true;
			label6.Location = new Point(15, 333);
			label6.Name = "label6";
			label6.Size = new Size(0, 13);
			label6.TabIndex = 2;
			// 
			// tableLayoutPanel2
			// 
			tableLayoutPanel2.ColumnCount = 2;
			tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
			tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
			tableLayoutPanel2.Controls.Add(useMask, 0, 0);
			tableLayoutPanel2.Controls.Add(noAddress, 1, 0);
			tableLayoutPanel2.Location = new Point(8, 18);
			tableLayoutPanel2.Name = "tableLayoutPanel2";
			tableLayoutPanel2.RowCount = 1;
			tableLayoutPanel2.RowStyles.Add(new RowStyle());
			tableLayoutPanel2.Size = new Size(357, 21);
			tableLayoutPanel2.TabIndex = 0;
			// 
			// noAddress
			// 
			noAddress.AutoSize = true;
			noAddress.Location = new Point(24, 3);
			noAddress.Name = "noAddress";
			noAddress.Size = new Size(80, 17);
			noAddress.TabIndex = 1;
			noAddress.UseVisualStyleBackColor = true;
			// 
			// helpButton1
			// 
			helpButton1.AccessibleName = "Help";
			helpButton1.Cursor = Cursors.Hand;
			helpButton1.FlatStyle = FlatStyle.Flat;
			helpButton1.Location = new Point(174, 432);
			helpButton1.Margin = new Padding(0);
			helpButton1.Name = "helpButton1";
			helpButton1.Padding = new Padding(0, 0, 0, 2);
			helpButton1.Size = new Size(25, 25);
			helpButton1.TabIndex = 8;
			helpButton1.UseVisualStyleBackColor = true;
			// 
			// AddEditNickIcon
			// 
			AcceptButton = button1;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = button2;
			ClientSize = new Size(394, 463);
			Controls.Add(channels);
			Controls.Add(label5);
			Controls.Add(networks);
			Controls.Add(label6);
			Controls.Add(tableLayoutPanel1);
			Controls.Add(helpButton1);
			Controls.Add(button2);
			Controls.Add(button1);
			Controls.Add(groupBox1);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			KeyPreview = true;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "AddEditNickIcon";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			groupBox1.ResumeLayout(false);
			groupBox1.PerformLayout();
			groupBox2.ResumeLayout(false);
			groupBox2.PerformLayout();
			((ISupportInitialize)(pictureBox1)).EndInit();
			tableLayoutPanel1.ResumeLayout(false);
			tableLayoutPanel1.PerformLayout();
			tableLayoutPanel2.ResumeLayout(false);
			tableLayoutPanel2.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
        }
    }
}
