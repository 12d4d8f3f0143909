using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.OptionPanels.IgnoreTabs;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.GUI
{
    sealed class AddEditIgnore : DarkModeForm
    {
        private readonly IgnoreTab ignoreList;
        private readonly int id;
        private IContainer components;
        private CustomButton button1;
        private CustomButton button2;
        private Label label1;
        private TextBoxFix textBox1;
        private CustomGroupBox groupBox1;
        private Label label2;
        private TextBoxFix textBox2;
        private CustomComboBox comboBox1;
        private Label label3;
        private CustomCheckBox ignoreInvite;
        private CustomCheckBox ignoreRemove;
        private CustomCheckBox ignoreTips;
        private CustomCheckBox ignoreCodes;
        private CustomCheckBox ignoreDcc;
        private CustomCheckBox ignoreCtcp;
        private CustomCheckBox ignoreNotice;
        private CustomCheckBox ignoreChannel;
        private CustomCheckBox ignorePrivate;
        private HelpButton helpButton1;
        private CustomCheckBox ignoreExclude;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox ignoreHighlight;
        private CustomCheckBox ignoreInlineImages;
        private CustomCheckBox ignoreEmote;
        private Label label4;
        private TextBoxFix channels;
        private TextBoxFix note;
        private Label label5;
        private TableLayoutPanel tableLayoutPanel2;
        private TextBoxFix matchText;
        private Label label6;
        private CustomCheckBox caseSensetive;
        private CustomCheckBox regex;
        internal AddEditIgnore(IgnoreTab ignoreList, int id)
        {
            var owner = ignoreList.FindForm();
            this.id = id;
            this.ignoreList = ignoreList;
            Owner = owner;
            Icon = Icons.MainIcon;
            InitializeComponent();
            KeyPreview = true;
            KeyDown += OnKeyDown;

            if (owner != null)
            {
                Shown += (sender, args) =>
                {
                    TopMost = Strings.CheckTopMost(owner);
                };

                var p = owner.PointToScreen(Point.Empty);
                p.X += (owner.Width - Width - 12) / 2;
                p.Y += (owner.Height - Height - 12) / 2;
                Location = p;
            }

            PreviewKeyDown += OnPreviewKeyDown;

            label1.Text = string.Format("{0}:", Language.Addressnickidenthost);
            groupBox1.Text = string.Format("{0}:", Language.IgnoreOptions);
            label2.Text = string.Format("{0}:", Language.NetworknameorServeraddress);

            Shown += OnShown;

            ignorePrivate.Text = Language.Private;
            ignoreChannel.Text = Language.Channel;
            ignoreNotice.Text = Language.Notice;
            ignoreCtcp.Text = Language.Ctcp;
            ignoreDcc.Text = Language.Dcc;
            ignoreCodes.Text = Language.Codes;
            ignoreTips.Text = Language.Tips;
            ignoreRemove.Text = string.Format("{0}:", Language.Removein);
            ignoreInvite.Text = Language.Invite;
            ignoreExclude.Text = Language.Exclude;
            ignoreHighlight.Text = Language.Highlight;
            ignoreInlineImages.Text = Language.InlineImages;
            ignoreEmote.Text = Language.Emoticons;
            label3.Text = Language.secs;
            label4.Text = string.Format("{0}:", Language.Channel_s);
            label5.Text = string.Format("{0}:", Language.Note);
            label6.Text = string.Format("{0}:", Language.OnlyOnMessagesMatching);
            caseSensetive.Text = Language.CaseSensitive;
            regex.Text = Language.Regex;
            button1.Text = Language.Save;
            button2.Text = Language.Close;

            helpButton1.Click += button3_Click;

            comboBox1.Items.Add("30");
            comboBox1.Items.Add("60");
            comboBox1.Items.Add("120");
            comboBox1.Items.Add("180");
            comboBox1.Items.Add("240");
            comboBox1.Items.Add("300");

            Text = string.Format("{0} {1}", (this.id == -1 ? Language.Add : Language.Edit), Language.Ignore);
            SetDefaults();
            SetDarkModeColors();
        }

        internal void SetMask(string mask)
        {
            textBox1.Text = mask;
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // Turn on WS_EX_COMPOSITED
                cp.ExStyle |= 0x02000000;
                return cp;
            }
        }

        private static void button3_Click(object sender, EventArgs e)
        {
            const string name = "AddEdit_Ignore_Dialog";

            if (ModifierKeys == Keys.Shift)
            {
                Files.OpenLink("https://docs.example/projects/client/wiki/" + name.Replace("/", string.Empty));
                return;
            }

            Scripting.ExecuteAlias("/!.help " + name.Replace("_", " "), WindowControl.SelectedWindow);
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Modifiers != Keys.None || e.KeyCode != Keys.F1)
            {
                return;
            }
            e.SuppressKeyPress = true;
            e.Handled = true;
            button3_Click(this, EventArgs.Empty);
        }

        private void OnShown(object sender, EventArgs e)
        {
            textBox1.Focus();
        }

        private void Close(object sender, EventArgs e)
        {
            Close();
        }

        private void Apply(object sender, EventArgs e)
        {
            var ignore = new IgnoreItem
            {
                AutoRemove = ignoreRemove.Checked,
                Mask = textBox1.Text,
                Note = note.Text,
                MatchText = matchText.Text,
                CaseSensetive = caseSensetive.Checked,
                Regex = regex.Checked
            };

            if (ignore.Mask.IndexOf('!') == -1 || ignore.Mask.IndexOf('@') == -1)
            {
                ignore.Mask = (string.IsNullOrEmpty(ignore.Mask) ? "*" : ignore.Mask) + "!*@*";
            }

            ignore.Network = textBox2.Text;

            foreach (var c in channels.Text.Split(','))
            {
                var chan = c.Trim();
                if (string.IsNullOrEmpty(chan)) continue;
                chan = !chan.StartsWith("#", StringComparison.Ordinal) && chan.IndexOf("*", StringComparison.Ordinal) < 0 ? "#" + chan : chan;
                if (!ignore.Channels.Contains(chan)) ignore.Channels.Add(chan);
            }

            if (ignorePrivate.Checked) ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Private;
            if (ignoreChannel.Checked) ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Channel;
            if (ignoreNotice.Checked) ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Notice;
            if (ignoreCtcp.Checked) ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Ctcp;
            if (ignoreDcc.Checked) ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Dcc;
            if (ignoreInvite.Checked) ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Invite;
            if (ignoreCodes.Checked) ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Codes;
            if (ignoreTips.Checked) ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Tips;
            if (ignoreHighlight.Checked) ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Highlight;
            if (ignoreInlineImages.Checked) ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.InlineImages;
            if (ignoreEmote.Checked) ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Emoticons;

            if (!ignorePrivate.Checked && !ignoreChannel.Checked && !ignoreNotice.Checked && !ignoreCtcp.Checked &&
                !ignoreDcc.Checked && !ignoreCodes.Checked && !ignoreInvite.Checked && !ignoreTips.Checked &&
                !ignoreHighlight.Checked && !ignoreInlineImages.Checked && !ignoreEmote.Checked)
            {
                ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Private;
                ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Channel;
                ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Notice;
                ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Ctcp;
                ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Dcc;
                ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Invite;
                ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Codes;
                ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Tips;
                ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Highlight;
                ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.InlineImages;
                ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Emoticons;
            }

            if (ignoreExclude.Checked) ignore.IgnoreFlags = ignore.IgnoreFlags | IgnoreFlags.Exclude;

            if (ignore.AutoRemove)
            {
                ignore.UnsetAfter = Num.ToInt(comboBox1.Text, 0);
                ignore.UnsetAt = DateTime.Now.AddSeconds(Num.ToInt(comboBox1.Text, 0));
            }

            if (id == -1)
                ignoreList.IgnoreItems.Add(ignore);
            else
                ignoreList.IgnoreItems[id] = ignore;

            ignoreList.UpdateItems(id == -1 ? ignoreList.IgnoreItems.Count - 1 : id);
            Close();
        }

        private void SetDefaults()
        {
            if (id <= -1)
                return;

            var ignoreItem = ignoreList.IgnoreItems[id];
            textBox1.Text = ignoreItem.Mask;
            textBox2.Text = ignoreItem.Network;
            channels.Text = string.Join(",", ignoreItem.Channels.ToArray());
            note.Text = ignoreItem.Note;
            matchText.Text = ignoreItem.MatchText;
            caseSensetive.Checked = ignoreItem.CaseSensetive;
            regex.Checked = ignoreItem.Regex;
            ignoreRemove.Checked = ignoreItem.AutoRemove;
            ignorePrivate.Checked = (ignoreItem.IgnoreFlags & IgnoreFlags.Private) == IgnoreFlags.Private;
            ignoreChannel.Checked = (ignoreItem.IgnoreFlags & IgnoreFlags.Channel) == IgnoreFlags.Channel;
            ignoreNotice.Checked = (ignoreItem.IgnoreFlags & IgnoreFlags.Notice) == IgnoreFlags.Notice;
            ignoreCtcp.Checked = (ignoreItem.IgnoreFlags & IgnoreFlags.Ctcp) == IgnoreFlags.Ctcp;
            ignoreDcc.Checked = (ignoreItem.IgnoreFlags & IgnoreFlags.Dcc) == IgnoreFlags.Dcc;
            ignoreInvite.Checked = (ignoreItem.IgnoreFlags & IgnoreFlags.Invite) == IgnoreFlags.Invite;
            ignoreCodes.Checked = (ignoreItem.IgnoreFlags & IgnoreFlags.Codes) == IgnoreFlags.Codes;
            ignoreExclude.Checked = (ignoreItem.IgnoreFlags & IgnoreFlags.Exclude) == IgnoreFlags.Exclude;
            ignoreTips.Checked = (ignoreItem.IgnoreFlags & IgnoreFlags.Tips) == IgnoreFlags.Tips;
            ignoreHighlight.Checked = (ignoreItem.IgnoreFlags & IgnoreFlags.Highlight) == IgnoreFlags.Highlight;
            ignoreInlineImages.Checked = (ignoreItem.IgnoreFlags & IgnoreFlags.InlineImages) == IgnoreFlags.InlineImages;
            ignoreEmote.Checked = (ignoreItem.IgnoreFlags & IgnoreFlags.Emoticons) == IgnoreFlags.Emoticons;
            comboBox1.Text = ignoreItem.UnsetAfter.ToString();
        }

        private void OnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            button1 = new CustomButton();
            button2 = new CustomButton();
            label1 = new Label();
            textBox1 = new TextBoxFix();
            groupBox1 = new CustomGroupBox();
            tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            comboBox1 = new CustomComboBox();
            label3 = new Label();
            ignorePrivate = new CustomCheckBox();
            ignoreExclude = new CustomCheckBox();
            ignoreChannel = new CustomCheckBox();
            ignoreRemove = new CustomCheckBox();
            ignoreNotice = new CustomCheckBox();
            ignoreCtcp = new CustomCheckBox();
            ignoreInvite = new CustomCheckBox();
            ignoreTips = new CustomCheckBox();
            ignoreDcc = new CustomCheckBox();
            ignoreCodes = new CustomCheckBox();
            ignoreHighlight = new CustomCheckBox();
            ignoreInlineImages = new CustomCheckBox();
            ignoreEmote = new CustomCheckBox();
            label2 = new Label();
            textBox2 = new TextBoxFix();
            label4 = new Label();
            channels = new TextBoxFix();
            note = new TextBoxFix();
            label5 = new Label();
            tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            matchText = new TextBoxFix();
            label6 = new System.Windows.Forms.Label();
            caseSensetive = new ZensaLix.GUI.Controls.CustomCheckBox();
            regex = new ZensaLix.GUI.Controls.CustomCheckBox();
            helpButton1 = new HelpButton();
            groupBox1.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            SuspendLayout();
            // 
            // button1
            // 
            button1.Location = new System.Drawing.Point(12, 278);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(75, 23);
            button1.TabIndex = 10;
            button1.UseVisualStyleBackColor = true;
            button1.Click += Apply;
            // 
            // button2
            // 
            button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            button2.Location = new System.Drawing.Point(93, 278);
            button2.Name = "button2";
            button2.Size = new System.Drawing.Size(75, 23);
            button2.TabIndex = 11;
            button2.UseVisualStyleBackColor = true;
            button2.Click += Close;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(9, 9);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(0, 13);
            label1.TabIndex = 0;
            // 
            // textBox1
            // 
            textBox1.Location = new System.Drawing.Point(12, 25);
            textBox1.Name = "textBox1";
            textBox1.Size = new System.Drawing.Size(272, 20);
            textBox1.TabIndex = 1;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(tableLayoutPanel1);
            groupBox1.Location = new System.Drawing.Point(12, 51);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(272, 148);
            groupBox1.TabIndex = 4;
            groupBox1.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 4;
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel1.Controls.Add(comboBox1, 2, 4);
            tableLayoutPanel1.Controls.Add(label3, 3, 4);
            tableLayoutPanel1.Controls.Add(ignorePrivate, 0, 0);
            tableLayoutPanel1.Controls.Add(ignoreExclude, 1, 3);
            tableLayoutPanel1.Controls.Add(ignoreChannel, 0, 1);
            tableLayoutPanel1.Controls.Add(ignoreRemove, 1, 4);
            tableLayoutPanel1.Controls.Add(ignoreNotice, 0, 2);
            tableLayoutPanel1.Controls.Add(ignoreCtcp, 0, 3);
            tableLayoutPanel1.Controls.Add(ignoreInvite, 1, 0);
            tableLayoutPanel1.Controls.Add(ignoreTips, 1, 2);
            tableLayoutPanel1.Controls.Add(ignoreDcc, 0, 4);
            tableLayoutPanel1.Controls.Add(ignoreCodes, 1, 1);
            tableLayoutPanel1.Controls.Add(ignoreHighlight, 2, 0);
            tableLayoutPanel1.Controls.Add(ignoreInlineImages, 2, 1);
            tableLayoutPanel1.Controls.Add(ignoreEmote, 2, 2);
            tableLayoutPanel1.Location = new System.Drawing.Point(6, 19);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 5;
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.Size = new System.Drawing.Size(260, 118);
            tableLayoutPanel1.TabIndex = 0;
            // 
            // comboBox1
            // 
            comboBox1.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            comboBox1.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            comboBox1.FormattingEnabled = true;
            comboBox1.Location = new System.Drawing.Point(45, 83);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new System.Drawing.Size(49, 21);
            comboBox1.TabIndex = 13;
            // 
            // label3
            // 
            label3.Anchor = System.Windows.Forms.AnchorStyles.Left;
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(100, 92);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(0, 13);
            label3.TabIndex = 14;
            // 
            // ignorePrivate
            // 
            ignorePrivate.AutoSize = true;
            ignorePrivate.Location = new System.Drawing.Point(3, 3);
            ignorePrivate.Name = "ignorePrivate";
            ignorePrivate.Size = new System.Drawing.Size(15, 14);
            ignorePrivate.TabIndex = 0;
            ignorePrivate.UseVisualStyleBackColor = true;
            // 
            // ignoreExclude
            // 
            ignoreExclude.AutoSize = true;
            ignoreExclude.Location = new System.Drawing.Point(24, 63);
            ignoreExclude.Name = "ignoreExclude";
            ignoreExclude.Size = new System.Drawing.Size(15, 14);
            ignoreExclude.TabIndex = 10;
            ignoreExclude.UseVisualStyleBackColor = true;
            // 
            // ignoreChannel
            // 
            ignoreChannel.AutoSize = true;
            ignoreChannel.Location = new System.Drawing.Point(3, 23);
            ignoreChannel.Name = "ignoreChannel";
            ignoreChannel.Size = new System.Drawing.Size(15, 14);
            ignoreChannel.TabIndex = 3;
            ignoreChannel.UseVisualStyleBackColor = true;
            // 
            // ignoreRemove
            // 
            ignoreRemove.AutoSize = true;
            ignoreRemove.Location = new System.Drawing.Point(24, 83);
            ignoreRemove.Name = "ignoreRemove";
            ignoreRemove.Size = new System.Drawing.Size(15, 14);
            ignoreRemove.TabIndex = 12;
            ignoreRemove.UseVisualStyleBackColor = true;
            // 
            // ignoreNotice
            // 
            ignoreNotice.AutoSize = true;
            ignoreNotice.Location = new System.Drawing.Point(3, 43);
            ignoreNotice.Name = "ignoreNotice";
            ignoreNotice.Size = new System.Drawing.Size(15, 14);
            ignoreNotice.TabIndex = 6;
            ignoreNotice.UseVisualStyleBackColor = true;
            // 
            // ignoreCtcp
            // 
            ignoreCtcp.AutoSize = true;
            ignoreCtcp.Location = new System.Drawing.Point(3, 63);
            ignoreCtcp.Name = "ignoreCtcp";
            ignoreCtcp.Size = new System.Drawing.Size(15, 14);
            ignoreCtcp.TabIndex = 9;
            ignoreCtcp.UseVisualStyleBackColor = true;
            // 
            // ignoreInvite
            // 
            ignoreInvite.AutoSize = true;
            ignoreInvite.Location = new System.Drawing.Point(24, 3);
            ignoreInvite.Name = "ignoreInvite";
            ignoreInvite.Size = new System.Drawing.Size(15, 14);
            ignoreInvite.TabIndex = 1;
            ignoreInvite.UseVisualStyleBackColor = true;
            // 
            // ignoreTips
            // 
            ignoreTips.AutoSize = true;
            ignoreTips.Location = new System.Drawing.Point(24, 43);
            ignoreTips.Name = "ignoreTips";
            ignoreTips.Size = new System.Drawing.Size(15, 14);
            ignoreTips.TabIndex = 7;
            ignoreTips.UseVisualStyleBackColor = true;
            // 
            // ignoreDcc
            // 
            ignoreDcc.AutoSize = true;
            ignoreDcc.Location = new System.Drawing.Point(3, 83);
            ignoreDcc.Name = "ignoreDcc";
            ignoreDcc.Size = new System.Drawing.Size(15, 14);
            ignoreDcc.TabIndex = 11;
            ignoreDcc.UseVisualStyleBackColor = true;
            // 
            // ignoreCodes
            // 
            ignoreCodes.AutoSize = true;
            ignoreCodes.Location = new System.Drawing.Point(24, 23);
            ignoreCodes.Name = "ignoreCodes";
            ignoreCodes.Size = new System.Drawing.Size(15, 14);
            ignoreCodes.TabIndex = 4;
            ignoreCodes.UseVisualStyleBackColor = true;
            // 
            // ignoreHighlight
            // 
            ignoreHighlight.AutoSize = true;
            tableLayoutPanel1.SetColumnSpan(ignoreHighlight, 2);
            ignoreHighlight.Location = new System.Drawing.Point(45, 3);
            ignoreHighlight.Name = "ignoreHighlight";
            ignoreHighlight.Size = new System.Drawing.Size(15, 14);
            ignoreHighlight.TabIndex = 2;
            ignoreHighlight.UseVisualStyleBackColor = true;
            // 
            // ignoreInlineImages
            // 
            ignoreInlineImages.AutoSize = true;
            tableLayoutPanel1.SetColumnSpan(ignoreInlineImages, 2);
            ignoreInlineImages.Location = new System.Drawing.Point(45, 23);
            ignoreInlineImages.Name = "ignoreInlineImages";
            ignoreInlineImages.Size = new System.Drawing.Size(15, 14);
            ignoreInlineImages.TabIndex = 5;
            ignoreInlineImages.UseVisualStyleBackColor = true;
            // 
            // ignoreEmote
            // 
            ignoreEmote.AutoSize = true;
            tableLayoutPanel1.SetColumnSpan(ignoreEmote, 2);
            ignoreEmote.Location = new System.Drawing.Point(45, 43);
            ignoreEmote.Name = "ignoreEmote";
            ignoreEmote.Size = new System.Drawing.Size(15, 14);
            ignoreEmote.TabIndex = 8;
            ignoreEmote.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(298, 7);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(0, 13);
            label2.TabIndex = 2;
            // 
            // textBox2
            // 
            textBox2.Location = new System.Drawing.Point(300, 25);
            textBox2.Name = "textBox2";
            textBox2.Size = new System.Drawing.Size(272, 20);
            textBox2.TabIndex = 3;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(298, 54);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(0, 13);
            label4.TabIndex = 5;
            // 
            // channels
            // 
            channels.Location = new System.Drawing.Point(300, 73);
            channels.Name = "channels";
            channels.Size = new System.Drawing.Size(272, 20);
            channels.TabIndex = 6;
            // 
            // note
            // 
            note.Location = new System.Drawing.Point(300, 120);
            note.Name = "note";
            note.Size = new System.Drawing.Size(272, 20);
            note.TabIndex = 8;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(298, 104);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(0, 13);
            label5.TabIndex = 7;
            // 
            // tableLayoutPanel2
            // 
            tableLayoutPanel2.ColumnCount = 2;
            tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            tableLayoutPanel2.Controls.Add(matchText, 0, 1);
            tableLayoutPanel2.Controls.Add(label6, 0, 0);
            tableLayoutPanel2.Controls.Add(caseSensetive, 0, 2);
            tableLayoutPanel2.Controls.Add(regex, 1, 2);
            tableLayoutPanel2.Location = new System.Drawing.Point(12, 205);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 3;
            tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            tableLayoutPanel2.Size = new System.Drawing.Size(272, 62);
            tableLayoutPanel2.TabIndex = 9;
            // 
            // matchText
            // 
            tableLayoutPanel2.SetColumnSpan(matchText, 2);
            matchText.Dock = System.Windows.Forms.DockStyle.Fill;
            matchText.Location = new System.Drawing.Point(3, 16);
            matchText.Name = "matchText";
            matchText.Size = new System.Drawing.Size(266, 20);
            matchText.TabIndex = 1;
            // 
            // label6
            // 
            label6.Anchor = System.Windows.Forms.AnchorStyles.Left;
            label6.AutoSize = true;
            tableLayoutPanel2.SetColumnSpan(label6, 2);
            label6.Location = new System.Drawing.Point(3, 0);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(35, 13);
            label6.TabIndex = 0;
            label6.Text = "label6";
            // 
            // caseSensetive
            // 
            caseSensetive.AutoSize = true;
            caseSensetive.Location = new System.Drawing.Point(3, 42);
            caseSensetive.Name = "caseSensetive";
            caseSensetive.Size = new System.Drawing.Size(80, 17);
            caseSensetive.TabIndex = 2;
            caseSensetive.Text = "checkBox1";
            caseSensetive.UseVisualStyleBackColor = true;
            // 
            // regex
            // 
            regex.AutoSize = true;
            regex.Location = new System.Drawing.Point(89, 42);
            regex.Name = "regex";
            regex.Size = new System.Drawing.Size(80, 17);
            regex.TabIndex = 3;
            regex.Text = "checkBox2";
            regex.UseVisualStyleBackColor = true;
            // 
            // helpButton1
            // 
            helpButton1.AccessibleName = "Help";
            helpButton1.Cursor = System.Windows.Forms.Cursors.Hand;
            helpButton1.FlatAppearance.BorderSize = 0;
            helpButton1.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            helpButton1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            helpButton1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            helpButton1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            helpButton1.Location = new System.Drawing.Point(171, 278);
            helpButton1.Margin = new System.Windows.Forms.Padding(0);
            helpButton1.Name = "helpButton1";
            helpButton1.Padding = new System.Windows.Forms.Padding(0, 0, 0, 2);
            helpButton1.Size = new System.Drawing.Size(25, 25);
            helpButton1.TabIndex = 12;
            helpButton1.UseVisualStyleBackColor = true;
            // 
            // AddEditIgnore
            // 
            AcceptButton = button1;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = button2;
            ClientSize = new System.Drawing.Size(580, 306);
            Controls.Add(tableLayoutPanel2);
            Controls.Add(note);
            Controls.Add(label5);
            Controls.Add(channels);
            Controls.Add(label4);
            Controls.Add(helpButton1);
            Controls.Add(textBox2);
            Controls.Add(label2);
            Controls.Add(groupBox1);
            Controls.Add(textBox1);
            Controls.Add(label1);
            Controls.Add(button2);
            Controls.Add(button1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AddEditIgnore";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            groupBox1.ResumeLayout(false);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel2.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
