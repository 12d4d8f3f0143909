/*
 * Dialog that adds a new nick-color rule or edits an existing one in the list held by a
 * NickColorsTab. The constructor builds and localizes the controls, links pairs of checkboxes so
 * they exclude each other, and ties each "use" checkbox to whether its text box has text.
 * SetDefaults then copies the item at id into the controls. Apply reads the controls back into a
 * new NickItem, normalizes masks and channels, then appends or replaces the entry in the shared
 * list and tells the tab which index changed before closing. F1, the help button and Shift+click
 * all go through button4_Click.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.OptionPanels.NickcolorsTabs;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.Properties;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.GUI
{
    internal sealed class AddEditNickColor : GUI.Controls.DarkModeForm
    {
        /// <summary>
        /// Owning tab. Its NickColorItems list is both read and written, and its form is used as
        /// owner and for centering.
        /// </summary>
        private readonly NickColorsTab nickColors;
        /// <summary>
        /// Index of the item being edited in NickItems, or -1 for a new item. It decides whether
        /// SetDefaults loads anything, which title is shown, and whether Apply adds or replaces.
        /// </summary>
        private readonly int id;
        /// <summary>
        /// True only while TabComplete.Complete runs, so the text changes that completion makes do
        /// not reset the completion state in MaskOnTextChanged.
        /// </summary>
        private bool isTabbing;

        private IContainer components;
        private ColoredComboBox nickColor;
        private Label label1;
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
        private TextBoxFix userLevels;
        private CustomCheckBox useUserLevels;
        private CustomGroupBox groupBox2;
        private CustomCheckBox notifyList;
        private CustomCheckBox ignoreList;
        private CustomCheckBox abook;
        private HelpButton helpButton1;
        private CustomCheckBox protect;
        private CustomCheckBox vop;
        private CustomCheckBox aop;
        private TextBoxFix channels;
        private Label label5;
        private TextBoxFix networks;
        private Label label6;
        private CustomCheckBox away;
        private CustomCheckBox randomColor;
        private CustomGroupBox groupBox3;
        private CustomCheckBox checkBox3;
        private CustomCheckBox checkBox2;
        private CustomCheckBox checkBox1;
        private TableLayoutPanel tableLayoutPanel1;
        private Label label7;
        private ColoredComboBox backColor;
        private TableLayoutPanel tableLayoutPanel2;
        private CustomCheckBox noAddress;

        internal AddEditNickColor(NickColorsTab nickColors, int id)
        {
            // FindForm can return null. In that case centering and the TopMost check are skipped.
            var form = nickColors.FindForm();
            this.id = id;
            this.nickColors = nickColors;
            Owner = form;
            Icon = Options.Icons.MainIcon;
            // Every control field is null until this call, so all control setup must come after
            // it.
            InitializeComponent();

            nickColor.InitColors(false);
            backColor.InitColors(false);
            KeyPreview = true;
            KeyDown += OnKeyDown;

            if (form != null)
            {
                // TopMost is read from the owner when the dialog is shown, not when it is built.
                Shown += (sender, args) => TopMost = form.CheckTopMost();
                var location = form.PointToScreen(new Point(0, 0));
                // Centers on the owner's client area plus a 12-pixel allowance. For example, a
                // form 800 wide and a dialog 400 wide give (800-400-12)/2 = 194 pixels right of
                // the client origin.
                location.X += (form.Width - Width - 12) / 2;
                location.Y += (form.Height - Height - 12) / 2;
                Location = location;
            }

            Shown += (sender, args) => nickColor.Focus();
            PreviewKeyDown += OnPreviewKeyDown;

            groupBox3.Text = Language.Font;
            checkBox1.Text = Language.Italic;
            checkBox2.Text = Language.Bold;
            checkBox3.Text = Language.Underline;
            label7.Text = Language.Background;
            label1.Text = string.Format("{0}:", Language.NickColor);
            groupBox1.Text = string.Format("{0}:", Language.Applycolortousersmatching);
            label2.Text = string.Format("{0}:", Language.Method);
            label4.Text = Language.mins;
            label3.Text = string.Format("{0}:", Language.Idletime);
            noMode.Text = Language.Nomode;
            anyMode.Text = Language.Anymode;
            useChannelModes.Text = string.Format("{0}:", Language.Channelmodes);
            useMask.Text = string.Format("{0}:", Language.NickorAddress);
            noAddress.Text = Language.NoAddress;
            // Checking either noAddress or useMask unchecks the other. Unchecking does nothing, so
            // both may be off.
            noAddress.CheckedChanged += (sender, args) =>
            {
                if (noAddress.Checked)
                    useMask.Checked = false;
            };
            useMask.CheckedChanged += (sender, args) =>
            {
                if (useMask.Checked)
                    noAddress.Checked = false;
            };
            away.Text = Language.Away;
            button1.Text = Language.Save;
            button2.Text = Language.Close;
            label5.Text = string.Format("{0}:", Language.Channel_s);
            label6.Text = string.Format("{0}:", Language.NetworknameorServeraddress);
            useUserLevels.Text = string.Format("{0}:", Language.UserLevels);
            groupBox2.Text = string.Format("{0}:", Language.Lists);
            notifyList.Text = Language.Notify;
            ignoreList.Text = Language.Ignore;
            abook.Text = Language.AddressBook;
            aop.Text = Language.Op;
            vop.Text = Language.Voice;
            protect.Text = Language.Protect;
            randomColor.Text = Language.UseRandomColor;
            // Random color only disables the two pickers. Apply still saves their values.
            randomColor.CheckedChanged += (sender, args) =>
            {
                nickColor.Enabled = !randomColor.Checked;
                backColor.Enabled = !randomColor.Checked;
            };

            helpButton1.Click += button4_Click;
            useChannelModes.CheckedChanged += UseChannelModesOnCheckedChanged;
            // anyMode and useChannelModes exclude each other in the same way as the mask pair
            // above.
            anyMode.CheckedChanged += AnyModeOnCheckedChanged;

            Text = string.Format("{0} {1}", this.id == -1 ? Language.Add : Language.Edit, Language.Nick);

            // Item order matters. SetDefaults and Apply map index 0, 1 and 2 to Message|Nicklist,
            // Message and Nicklist.
            method.Items.Add(Language.MessageAndNicklist);
            method.Items.Add(Language.Message);
            method.Items.Add(Language.Nicklist);
            method.SelectedIndex = 0;

            // The first entry is the "never" text rather than a number. The numeric entries are
            // minutes.
            idleTime.Items.Add(Language.neverlower);
            idleTime.Items.Add("10");
            idleTime.Items.Add("20");
            idleTime.Items.Add("30");
            idleTime.Items.Add("40");
            idleTime.Items.Add("50");
            idleTime.Items.Add("60");
            idleTime.Text = Language.neverlower;

            var window = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            // The channel-mode default comes from the selected window's server prefix, or from the
            // resource default when there is no window or server. The TextChanged handler is
            // attached only afterwards, so this assignment does not tick useChannelModes.
            channelModes.Text = window != null && window.Server != null ? window.Server.UserPrefix : Resources.DefaultNickChars;

            mask.TextChanged += MaskOnTextChanged;
            channelModes.TextChanged += ChannelModesOnTextChanged;
            userLevels.TextChanged += UserLevelsOnTextChanged;

            // Runs after the TextChanged handlers are attached, so text loaded for an edit also
            // updates the matching checkboxes.
            SetDefaults();

            groupBox2.Size = new Size(groupBox2.Size.Width, groupBox2.Size.Height - 19);
            SetDarkModeColors();
        }

        internal void SetMask(string mask)
        {
            this.mask.Text = mask;
        }

        /// <summary>
        /// KeyPreview lets the form see F1 before the focused control. Plain F1 only: any modifier
        /// skips it.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.F1 || e.Modifiers != Keys.None)
                return;

            e.SuppressKeyPress = true;
            e.Handled = true;

            button4_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the tab's own list, so Add and index assignment here change the tab's data
        /// directly.
        /// </summary>
        private List<NickItem> NickItems
        {
            get { return nickColors.NickColorItems; }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x02000000;  // Turn on WS_EX_COMPOSITED
                return cp;
            }
        }

        /// <summary>
        /// Ctrl+Tab in the mask box runs nick completion and returns true so focus does not move.
        /// Every other key goes to the base handling.
        /// </summary>
        protected override bool ProcessDialogKey(Keys e)
        {
            if (e == (Keys.Tab | Keys.Control) && mask.Focused)
            {
                isTabbing = true;
                TabComplete.Complete(mask);
                isTabbing = false;
                return true;
            }

            return base.ProcessDialogKey(e);
        }

        /// <summary>
        /// Typing ticks the box and clearing unticks it. If the user then unticks it by hand, Apply
        /// saves an empty Levels.
        /// </summary>
        private void UserLevelsOnTextChanged(object sender, EventArgs eventArgs)
        {
            useUserLevels.Checked = !string.IsNullOrEmpty(userLevels.Text);
        }

        private void AnyModeOnCheckedChanged(object sender, EventArgs e)
        {
            if (anyMode.Checked && useChannelModes.Checked)
                useChannelModes.Checked = false;
        }

        private void UseChannelModesOnCheckedChanged(object sender, EventArgs e)
        {
            if (useChannelModes.Checked && anyMode.Checked)
                anyMode.Checked = false;
        }

        private void ChannelModesOnTextChanged(object sender, EventArgs e)
        {
            useChannelModes.Checked = !string.IsNullOrEmpty(channelModes.Text);
        }

        /// <summary>
        /// Any edit by the user restarts tab completion. Edits made by completion itself do not.
        /// </summary>
        private void MaskOnTextChanged(object sender, EventArgs e)
        {
            useMask.Checked = !string.IsNullOrEmpty(mask.Text);
            if (isTabbing)
                return;
            TabComplete.ResetTab();
        }

        /// <summary>
        /// Does nothing for a new item (id -1), which keeps the constructor defaults.
        /// </summary>
        private void SetDefaults()
        {
            if (id > -1)
            {
                away.Checked = NickItems[id].Away;
                aop.Checked = NickItems[id].Aop;
                vop.Checked = NickItems[id].Vop;
                protect.Checked = NickItems[id].Protect;

                ignoreList.Checked = NickItems[id].Ignore;
                notifyList.Checked = NickItems[id].Notify;
                abook.Checked = NickItems[id].AddressBook;
                userLevels.Text = NickItems[id].Levels;

                anyMode.Checked = NickItems[id].AnyMode;
                noMode.Checked = NickItems[id].NoMode;

                // Stored colors are one below the combo item value. For example, Color 4 selects
                // item 5, and Apply subtracts 1 again.
                nickColor.SelectedItem = NickItems[id].Color + 1;
                nickColor.Color = NickItems[id].GetRgbColor();
                backColor.SelectedItem = NickItems[id].BackColor + 1;
                backColor.Color = NickItems[id].GetRgbBackColor();
                randomColor.Checked = NickItems[id].RandomColor;

                checkBox1.Checked = (NickItems[id].FontStyle & FontStyle.Italic) == FontStyle.Italic;
                checkBox2.Checked = (NickItems[id].FontStyle & FontStyle.Bold) == FontStyle.Bold;
                checkBox3.Checked = (NickItems[id].FontStyle & FontStyle.Underline) == FontStyle.Underline;

                // Zero or less leaves the "never" text. A value not in the list, such as 15, is
                // added so it can be shown.
                if (NickItems[id].IdleTime > 0)
                {
                    if (!idleTime.Items.Contains(NickItems[id].IdleTime.ToString()))
                        idleTime.Items.Add(NickItems[id].IdleTime.ToString());

                    idleTime.Text = NickItems[id].IdleTime.ToString();
                }

                useUserLevels.Checked = !string.IsNullOrEmpty(NickItems[id].Levels);
                useMask.Checked = !string.IsNullOrEmpty(NickItems[id].Mask);
                // Order matters here. If NoAddress is true, useMask is unchecked. Setting
                // mask.Text next re-ticks useMask when the mask is not empty, and that unticks
                // noAddress again.
                noAddress.Checked = NickItems[id].NoAddress;
                mask.Text = NickItems[id].Mask;

                useChannelModes.Checked = !string.IsNullOrEmpty(NickItems[id].ChannelModes);
                channelModes.Text = NickItems[id].ChannelModes;

                // Message|Nicklist matches neither test and keeps index 0 from the constructor.
                if (NickItems[id].NickItemMethod == NickItemMethod.Message)
                    method.SelectedIndex = 1;
                if (NickItems[id].NickItemMethod == NickItemMethod.Nicklist)
                    method.SelectedIndex = 2;

                // Joined with commas to match the comma split in Apply.
                networks.Text = string.Join(",", NickItems[id].Networks.ToArray());
                channels.Text = string.Join(",", NickItems[id].Channels.ToArray());
            }
        }

        private void Close(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// A new NickItem is always built. For an edit it replaces the old object at id rather than
        /// changing it in place.
        /// </summary>
        private void Apply(object sender, EventArgs e)
        {
            // Num.ToInt is given -1 as its fallback. Index 100 stores a custom RGB value as hex
            // without its first character. Text whose "use" box is unticked is saved as empty.
            var nickitem = new NickItem
            {
                AnyMode = anyMode.Checked,
                NoMode = noMode.Checked,
                ChannelModes = useChannelModes.Checked ? channelModes.Text : String.Empty,

                Color = Num.ToInt(nickColor.SelectedItem.ToString(), -1) - 1,
                RgbColor = nickColor.SelectedIndex == 100 ? Strings.ToHtmlColor(nickColor.Color).Substring(1) : string.Empty,

                BackColor = Num.ToInt(backColor.SelectedItem.ToString(), -1) - 1,
                RgbBackColor = backColor.SelectedIndex == 100 ? Strings.ToHtmlColor(backColor.Color).Substring(1) : string.Empty,

                IdleTime = Num.ToInt(idleTime.Text, -1),
                Mask = useMask.Checked ? mask.Text : String.Empty,
                NoAddress = noAddress.Checked,
                Levels = useUserLevels.Checked ? userLevels.Text : String.Empty,

                Ignore = ignoreList.Checked,
                Notify = notifyList.Checked,
                AddressBook = abook.Checked,

                Aop = aop.Checked,
                Vop = vop.Checked,
                Protect = protect.Checked,
                Away = away.Checked,
                RandomColor = randomColor.Checked
            };

            // Each ticked box ORs in one style flag. With none ticked, FontStyle keeps its initial
            // value.
            if (checkBox1.Checked)
                nickitem.FontStyle |= FontStyle.Italic;
            if (checkBox2.Checked)
                nickitem.FontStyle |= FontStyle.Bold;
            if (checkBox3.Checked)
                nickitem.FontStyle |= FontStyle.Underline;

            // Each comma-separated mask without "@" gets "!*@*" appended. For example, "bob"
            // becomes "bob!*@*", while "bob!x@host" is kept. Empty pieces are dropped.
            if (useMask.Checked)
            {
                var masks = mask.Text.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < masks.Length; i++)
                { nickitem.Nicks.Add(masks[i].IndexOf("@", StringComparison.Ordinal) == -1 ? masks[i] + "!*@*" : masks[i]); }
            }

            // No default case. Any other index leaves NickItemMethod at its initial value.
            switch (method.SelectedIndex)
            {
                // Nicklist and Message
                case 0:
                    nickitem.NickItemMethod = NickItemMethod.Message | NickItemMethod.Nicklist;
                    break;
                // Message
                case 1:
                    nickitem.NickItemMethod = NickItemMethod.Message;
                    break;
                //Nicklist
                case 2:
                    nickitem.NickItemMethod = NickItemMethod.Nicklist;
                    break;
            }

            // Network names are split on commas but not trimmed or de-duplicated, unlike channels.
            nickitem.Networks.AddRange(networks.Text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

            // Channels are trimmed, blanks skipped, "#" is prefixed and duplicates removed. For
            // example, " dev, #dev ,," yields the single entry "#dev".
            var chans = channels.Text.Split(',');
            foreach (var channel in chans)
            {
                var c = channel.Trim();
                if (string.IsNullOrEmpty(c))
                    continue;

                c = !c.StartsWith("#", StringComparison.Ordinal) ? "#" + c : c;
                if (!nickitem.Channels.Contains(c))
                    nickitem.Channels.Add(c);
            }

            if (id == -1)
            {
                NickItems.Add(nickitem);
            }
            else
            {
                NickItems[id] = nickitem;
            }

            // For an add, the new item is the last entry, so Count - 1 is its index.
            nickColors.UpdateItems(id == -1 ? NickItems.Count - 1 : id);
            Close();
        }

        /// <summary>
        /// Escape closes the dialog without saving, just like the Close button.
        /// </summary>
        private void OnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                Close();
        }

        /// <summary>
        /// Re-use our menu code so we can guarantee F1 will open an accurate match for the help on what each box means.
        /// </summary>
        private static void button4_Click(object sender, EventArgs e)
        {
            const string helpTopic = "AddEdit_Nickcolor_Dialog";
            // Only Shift alone, compared exactly, opens the online help page. Any other modifier
            // state runs the help alias in the selected window, with underscores in the topic
            // replaced by spaces.
            var keys = ModifierKeys;
            if (keys == Keys.Shift)
            {
                Files.OpenLink("https://docs.example/projects/help/wiki/" + helpTopic.Replace("/", string.Empty));
                return;
            }
            Scripting.ExecuteAlias("/!.help " + helpTopic.Replace("_", " "), WindowControl.SelectedWindow, null, 0, false, false, false);
        }

        /// <summary>
        /// Releases the designer container if it exists, then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Label texts are left empty here and set by the constructor. button1
        /// runs Apply and button2 runs Close. As AcceptButton and CancelButton they also answer
        /// Enter and Escape.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AddEditNickColor));
            label1 = new Label();
            label2 = new Label();
            method = new CustomComboBox();
            groupBox1 = new CustomGroupBox();
            tableLayoutPanel2 = new TableLayoutPanel();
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
            channels = new TextBoxFix();
            label5 = new Label();
            networks = new TextBoxFix();
            label6 = new Label();
            randomColor = new CustomCheckBox();
            groupBox3 = new CustomGroupBox();
            checkBox3 = new CustomCheckBox();
            checkBox2 = new CustomCheckBox();
            checkBox1 = new CustomCheckBox();
            tableLayoutPanel1 = new TableLayoutPanel();
            label7 = new Label();
            noAddress = new CustomCheckBox();
            nickColor = new ColoredComboBox();
            backColor = new ColoredComboBox();
            helpButton1 = new HelpButton();
            groupBox1.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            groupBox2.SuspendLayout();
            groupBox3.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            //
            // label1
            //
            label1.AutoSize = true;
            label1.Location = new Point(3, 0);
            label1.Name = "label1";
            label1.Size = new Size(0, 13);
            label1.TabIndex = 0;
            //
            // label2
            //
            label2.AutoSize = true;
            label2.Location = new Point(131, 0);
            label2.Name = "label2";
            label2.Size = new Size(0, 13);
            label2.TabIndex = 2;
            //
            // method
            //
            method.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            method.AutoCompleteSource = AutoCompleteSource.ListItems;
            method.DropDownStyle = ComboBoxStyle.DropDownList;
            method.FormattingEnabled = true;
            method.Location = new Point(131, 16);
            method.Name = "method";
            method.Size = new Size(121, 21);
            method.TabIndex = 5;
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
            groupBox1.Location = new Point(12, 96);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(374, 218);
            groupBox1.TabIndex = 2;
            groupBox1.TabStop = false;
            //
            // tableLayoutPanel2
            //
            tableLayoutPanel2.ColumnCount = 2;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel2.Controls.Add(useMask, 0, 0);
            tableLayoutPanel2.Controls.Add(noAddress, 1, 0);
            tableLayoutPanel2.Location = new Point(8, 19);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 1;
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.Size = new Size(337, 21);
            tableLayoutPanel2.TabIndex = 0;
            //
            // away
            //
            away.AutoSize = true;
            away.Location = new Point(10, 181);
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
            groupBox2.Location = new Point(244, 49);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(120, 166);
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
            userLevels.Location = new Point(131, 105);
            userLevels.Name = "userLevels";
            userLevels.Size = new Size(100, 20);
            userLevels.TabIndex = 5;
            //
            // useUserLevels
            //
            useUserLevels.AutoSize = true;
            useUserLevels.Location = new Point(131, 82);
            useUserLevels.Name = "useUserLevels";
            useUserLevels.Size = new Size(15, 14);
            useUserLevels.TabIndex = 3;
            useUserLevels.UseVisualStyleBackColor = true;
            //
            // label4
            //
            label4.AutoSize = true;
            label4.Location = new Point(199, 156);
            label4.Name = "label4";
            label4.Size = new Size(0, 13);
            label4.TabIndex = 10;
            //
            // label3
            //
            label3.AutoSize = true;
            label3.Location = new Point(128, 132);
            label3.Name = "label3";
            label3.Size = new Size(0, 13);
            label3.TabIndex = 7;
            //
            // idleTime
            //
            idleTime.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            idleTime.AutoCompleteSource = AutoCompleteSource.ListItems;
            idleTime.FormattingEnabled = true;
            idleTime.Location = new Point(131, 154);
            idleTime.Name = "idleTime";
            idleTime.Size = new Size(62, 21);
            idleTime.TabIndex = 9;
            //
            // noMode
            //
            noMode.AutoSize = true;
            noMode.Location = new Point(10, 157);
            noMode.Name = "noMode";
            noMode.Size = new Size(15, 14);
            noMode.TabIndex = 8;
            noMode.UseVisualStyleBackColor = true;
            //
            // anyMode
            //
            anyMode.AutoSize = true;
            anyMode.Location = new Point(10, 131);
            anyMode.Name = "anyMode";
            anyMode.Size = new Size(15, 14);
            anyMode.TabIndex = 6;
            anyMode.UseVisualStyleBackColor = true;
            //
            // channelModes
            //
            channelModes.Location = new Point(10, 105);
            channelModes.Name = "channelModes";
            channelModes.Size = new Size(100, 20);
            channelModes.TabIndex = 4;
            //
            // useChannelModes
            //
            useChannelModes.AutoSize = true;
            useChannelModes.Location = new Point(10, 82);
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
            mask.Location = new Point(10, 48);
            mask.Name = "mask";
            mask.Size = new Size(221, 20);
            mask.TabIndex = 1;
            //
            // button1
            //
            button1.Location = new Point(15, 428);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 8;
            button1.UseVisualStyleBackColor = true;
            button1.Click += Apply;
            //
            // button2
            //
            button2.DialogResult = DialogResult.Cancel;
            button2.Location = new Point(96, 428);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 9;
            button2.UseVisualStyleBackColor = true;
            button2.Click += Close;
            //
            // channels
            //
            channels.Location = new Point(17, 389);
            channels.Name = "channels";
            channels.Size = new Size(226, 20);
            channels.TabIndex = 6;
            //
            // label5
            //
            label5.AutoSize = true;
            label5.Location = new Point(15, 370);
            label5.Name = "label5";
            label5.Size = new Size(0, 13);
            label5.TabIndex = 5;
            //
            // networks
            //
            networks.Location = new Point(17, 341);
            networks.Name = "networks";
            networks.Size = new Size(226, 20);
            networks.TabIndex = 4;
            //
            // label6
            //
            label6.AutoSize = true;
            label6.Location = new Point(15, 323);
            label6.Name = "label6";
            label6.Size = new Size(0, 13);
            label6.TabIndex = 3;
            //
            // randomColor
            //
            randomColor.AutoSize = true;
            randomColor.Location = new Point(22, 70);
            randomColor.Name = "randomColor";
            randomColor.Size = new Size(15, 14);
            randomColor.TabIndex = 1;
            randomColor.UseVisualStyleBackColor = true;
            //
            // groupBox3
            //
            groupBox3.Controls.Add(checkBox3);
            groupBox3.Controls.Add(checkBox2);
            groupBox3.Controls.Add(checkBox1);
            groupBox3.Location = new Point(256, 331);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new Size(120, 85);
            groupBox3.TabIndex = 7;
            groupBox3.TabStop = false;
            //
            // checkBox3
            //
            checkBox3.AutoSize = true;
            checkBox3.Location = new Point(15, 62);
            checkBox3.Name = "checkBox3";
            checkBox3.Size = new Size(15, 14);
            checkBox3.TabIndex = 2;
            checkBox3.UseVisualStyleBackColor = true;
            //
            // checkBox2
            //
            checkBox2.AutoSize = true;
            checkBox2.Location = new Point(15, 41);
            checkBox2.Name = "checkBox2";
            checkBox2.Size = new Size(15, 14);
            checkBox2.TabIndex = 1;
            checkBox2.UseVisualStyleBackColor = true;
            //
            // checkBox1
            //
            checkBox1.AutoSize = true;
            checkBox1.Location = new Point(15, 20);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new Size(15, 14);
            checkBox1.TabIndex = 0;
            checkBox1.UseVisualStyleBackColor = true;
            //
            // tableLayoutPanel1
            //
            tableLayoutPanel1.ColumnCount = 3;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(label1, 0, 0);
            tableLayoutPanel1.Controls.Add(label7, 1, 0);
            tableLayoutPanel1.Controls.Add(nickColor, 0, 1);
            tableLayoutPanel1.Controls.Add(label2, 2, 0);
            tableLayoutPanel1.Controls.Add(method, 2, 1);
            tableLayoutPanel1.Controls.Add(backColor, 1, 1);
            tableLayoutPanel1.Location = new Point(12, 10);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.Size = new Size(374, 54);
            tableLayoutPanel1.TabIndex = 0;
            //
            // label7
            //
            label7.AutoSize = true;
            label7.Location = new Point(67, 0);
            label7.Name = "label7";
            label7.Size = new Size(0, 13);
            label7.TabIndex = 1;
            //
            // nickColor
            //
            nickColor.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            nickColor.AutoCompleteSource = AutoCompleteSource.ListItems;
            nickColor.DrawMode = DrawMode.OwnerDrawFixed;
            nickColor.DropDownStyle = ComboBoxStyle.DropDownList;
            nickColor.FormattingEnabled = true;
            nickColor.Location = new Point(3, 16);
            nickColor.Name = "nickColor";
            nickColor.Size = new Size(58, 21);
            nickColor.TabIndex = 3;
            //
            // backColor
            //
            backColor.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            backColor.AutoCompleteSource = AutoCompleteSource.ListItems;
            backColor.DrawMode = DrawMode.OwnerDrawFixed;
            backColor.DropDownStyle = ComboBoxStyle.DropDownList;
            backColor.FormattingEnabled = true;
            backColor.Location = new Point(67, 16);
            backColor.Name = "backColor";
            backColor.Size = new Size(58, 21);
            backColor.TabIndex = 4;
            //
            // helpButton1
            //
            helpButton1.AccessibleName = "Help";
            helpButton1.Cursor = Cursors.Hand;
            helpButton1.FlatStyle = FlatStyle.Flat;
            helpButton1.Location = new Point(174, 428);
            helpButton1.Margin = new Padding(0);
            helpButton1.Name = "helpButton1";
            helpButton1.Padding = new Padding(0, 0, 0, 2);
            helpButton1.Size = new Size(25, 25);
            helpButton1.TabIndex = 10;
            helpButton1.UseVisualStyleBackColor = true;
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
            // AddEditNickColor
            //
            AcceptButton = button1;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = button2;
            ClientSize = new Size(393, 461);
            Controls.Add(tableLayoutPanel1);
            Controls.Add(groupBox3);
            Controls.Add(randomColor);
            Controls.Add(channels);
            Controls.Add(label5);
            Controls.Add(networks);
            Controls.Add(label6);
            Controls.Add(helpButton1);
            Controls.Add(button2);
            Controls.Add(button1);
            Controls.Add(groupBox1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AddEditNickColor";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel2.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
