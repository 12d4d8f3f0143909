/*
 * Shows a dialog that adds a notify entry to a NotifyTab's NotifyItems list or edits one already
 * in it. The constructor localizes the labels, wires the sound controls and preview buttons,
 * centres the dialog on its owner and calls SetDefaults, which copies an existing entry into the
 * controls in edit mode. Apply does the reverse: it builds a NotifyItem from the controls, stores
 * it, asks the tab to refresh and closes. UpdateEnabled runs whenever the default-sound box or
 * either sound type changes, and enables only the controls that apply to the current choices.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using static ZensaLix.Utils.Notify;
using ZensaLix.GUI.OptionPanels.NotifyTabs;
using ZensaLix.GUI.Controls;
using Color = System.Drawing.Color;

namespace ZensaLix.GUI
{
    internal sealed class AddEditNotify : DarkModeForm
    {
        /// <summary>
        /// Owning tab; its NotifyItems list is read by SetDefaults and written by Apply.
        /// </summary>
        private readonly NotifyTab _notifyList;
        /// <summary>
        /// Exactly -1 means add mode, and any other value is an index into NotifyItems. SetDefaults
        /// skips loading for every value at or below -1, but Apply treats only -1 as add.
        /// </summary>
        private readonly int _id;

        private IContainer components;
        private CustomButton button1;
        private CustomButton button2;
        private TableLayoutPanel tableLayoutPanel1;
        private TextBoxFix note;
        private TextBoxFix network;
        private Label label1;
        private Label label2;
        private Label label3;
        private TextBoxFix nickname;
        private CustomButton button3;
        private CustomButton button4;
        private Label label4;
        private Label label5;
        private CustomCheckBox useDefaultSound;
        private CustomCheckBox performWhois;
        private TextBoxFix onlineSound;
        private TextBoxFix offlineSound;
        private CustomButton button5;
        private CustomButton button6;
        private CustomComboBox onlineSoundType;
        private CustomComboBox offlineSoundType;
        private ZensaLix.GUI.Controls.HelpButton helpButton1;

        /// <summary>
        /// FindForm can give null, so Owner may be null; the dialog is then left unpositioned and
        /// never made topmost.
        /// </summary>
        internal AddEditNotify(NotifyTab notifyList, int id)
        {
            Form form = notifyList.FindForm();
            _id = id;
            _notifyList = notifyList;
            Owner = form;
            Icon = Icons.MainIcon;
            
            InitializeComponent();

            KeyPreview = true;
            KeyDown += OnKeyDown;

            label1.Text = string.Format("{0}:", Language.Nickname);
            label2.Text = string.Format("{0}:", Language.Network);
            label3.Text = string.Format("{0}:", Language.Note);
            label4.Text = string.Format("{0}:", Language.OnlineSound);
            label5.Text = string.Format("{0}:", Language.OfflineSound);
            useDefaultSound.Text = Language.UseDefaultSounds;
            performWhois.Text = Language.PerformWhois;
            // The type combos are disabled here to match the default-sound box, which starts
            // checked.
            onlineSoundType.Enabled = false;
            offlineSoundType.Enabled = false;
            useDefaultSound.CheckedChanged += UpdateEnabled;
            onlineSoundType.SelectedIndexChanged += UpdateEnabled;
            offlineSoundType.SelectedIndexChanged += UpdateEnabled;
            useDefaultSound.Checked = true;

            onlineSound.Tag = 7;
            offlineSound.Tag = 7;
            button3.Text = Language.Browse;
            // Each Browse button carries the text box it fills in its Tag, so both can share one
            // click handler.
            button3.Tag = onlineSound;
            button3.Click += EventHandlers.Choose.File;
            button4.Text = Language.Browse;
            button4.Tag = offlineSound;
            button4.Click += EventHandlers.Choose.File;
            button5.Click += Button5OnClick;
            button6.Click += Button6OnClick;
            button5.Image = Icons.ScaleIcon(form, Resources.winamp_play);
            button6.Image = Icons.ScaleIcon(form, Resources.winamp_play);
            button5.Tag = button5.Image;
            button6.Tag = button6.Image;

            // The item order fixes the stored integers: 0 is no sound, 1 is a beep and 2 plays a
            // file. The preview handlers and UpdateEnabled test these indexes directly.
            onlineSoundType.Items.AddRange(new object[]
            {
                Language.Nosound, 
                Language.Beep, 
                Language.Playsound
            });
            offlineSoundType.Items.AddRange(new object[]
            {
                Language.Nosound, 
                Language.Beep, 
                Language.Playsound
            });
            // These starting values hold in add mode; SetDefaults overwrites them when editing.
            onlineSoundType.SelectedIndex = 0;
            offlineSoundType.SelectedIndex = 0;

            if (form != null)
            {
                // TopMost is rechecked against the owner each time the dialog is shown.
                Shown += (sender, args) => TopMost = Strings.CheckTopMost(form);
                Point point = form.PointToScreen(Point.Empty);
                // Centres the dialog over the owner, less a 12 pixel margin. For example, a 600
                // pixel wide owner and a 397 pixel wide dialog give (600 - 397 - 12) / 2 = 95
                // pixels from the owner's left edge.
                point.X += (form.Width - Width - 12) / 2;
                point.Y += (form.Height - Height - 12) / 2;
                Location = point;
            }

            PreviewKeyDown += OnPreviewKeyDown;
            Shown += OnShown;
            button1.Text = Language.Save;
            button2.Text = Language.Close;
            helpButton1.Click += button7_Click;

            Text = string.Format("{0} {1}", (_id == -1 ? Language.Add : Language.Edit), Language.Notify);
            // SetDefaults runs after the change handlers are attached, so loading an entry's sound
            // types and default flag refreshes the enabled state.
            SetDefaults();

            SetDarkModeColors();
        }


        /// <summary>
        /// Adds the composited style each time the window handle is created, so the form and its
        /// children paint double-buffered.
        /// </summary>
        protected override CreateParams CreateParams {
            get {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x02000000; // WS_EX_COMPOSITED
                return cp;
            }
        }

        /// <summary>
        /// With Shift held this opens the wiki page in a browser. Otherwise it runs the help alias
        /// with the page name, its underscores turned into spaces, against the selected window.
        /// </summary>
        private static void button7_Click(object sender, EventArgs e) {
            if (ModifierKeys == Keys.Shift) {
                Files.OpenLink("https://help.example/wiki/" + "AddEdit_Notify_Dialog".Replace("/", string.Empty));
            } else {
                Scripting.ExecuteAlias("/!.help " + "AddEdit_Notify_Dialog".Replace("_", " "), WindowControl.SelectedWindow, null, 0, false, false, false);
            }
        }

        /// <summary>
        /// Plain F1 acts like the help button. SuppressKeyPress keeps the key from reaching the
        /// focused control.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e) {
            if (e.Modifiers == Keys.None && e.KeyCode == Keys.F1) {
                e.SuppressKeyPress = true;
                e.Handled = true;
                button7_Click(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Works as a toggle: if any highlight sound is playing, the click only stops it. Otherwise
        /// it beeps for type 1, or for type 2 plays the file when the path resolves to an existing
        /// file. An empty or missing path does nothing.
        /// </summary>
        private void Button5OnClick(object sender, EventArgs e)
        {
            if (Highlights.IsPlaying())
            {
                Highlights.StopHighlightSound();
                return;
            }
            if (onlineSoundType.SelectedIndex == 1)
            {
                Highlights.Beep();
                return;
            }
            if (onlineSoundType.SelectedIndex == 2 && 
                !string.IsNullOrEmpty(onlineSound.Text) &&
                File.Exists(Files.FindPath(onlineSound.Text)))
            {
                Highlights.PlaySound(onlineSound.Text, SoundEvent.Preview);
            }
        }

        /// <summary>
        /// Mirrors Button5OnClick for the offline sound type and path.
        /// </summary>
        private void Button6OnClick(object sender, EventArgs e)
        {
            if (Highlights.IsPlaying())
            {
                Highlights.StopHighlightSound();
                return;
            }
            if (offlineSoundType.SelectedIndex == 1)
            {
                Highlights.Beep();
                return;
            }
            if (offlineSoundType.SelectedIndex == 2 &&
                !string.IsNullOrEmpty(offlineSound.Text) &&
                File.Exists(Files.FindPath(offlineSound.Text)))
            {
                Highlights.PlaySound(offlineSound.Text, SoundEvent.Preview);
            }
        }

        private void OnShown(object sender, EventArgs e) => nickname.Focus();
        /// <summary>
        /// Adapts Close to the event handler signature so button2's Click can use it.
        /// </summary>
        private void Close(object sender, EventArgs e) => Close();

        /// <summary>
        /// A nickname that is empty or only whitespace returns without saving and leaves the dialog
        /// open. The stored texts are not trimmed.
        /// </summary>
        private void Apply(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(nickname.Text.Trim())) return;

            NotifyItem notifyItem = new NotifyItem();
            notifyItem.Nickname = nickname.Text;
            notifyItem.Network = network.Text;
            notifyItem.Note = note.Text;
            notifyItem.OnlineSoundType = onlineSoundType.SelectedIndex;
            notifyItem.OnlineSound = onlineSound.Text;
            notifyItem.OfflineSoundType = offlineSoundType.SelectedIndex;
            notifyItem.OfflineSound = offlineSound.Text;
            notifyItem.UseGlobalSound = useDefaultSound.Checked;
            notifyItem.Whois = performWhois.Checked;

            if (_id == -1) _notifyList.NotifyItems.Add(notifyItem);
            else _notifyList.NotifyItems[_id] = notifyItem;

            // Passes the row to select: adding to a list of three items stores the new one at
            // index 3, so 3 is passed.
            _notifyList.UpdateItems(_id == -1 ? _notifyList.NotifyItems.Count - 1 : _id);
            Close(null, null);
        }

        /// <summary>
        /// Copies the entry at _id into the controls. _id must be a valid index into NotifyItems.
        /// </summary>
        private void SetDefaults()
        {
            if (_id <= -1) return;

            nickname.Text = _notifyList.NotifyItems[_id].Nickname;
            network.Text = _notifyList.NotifyItems[_id].Network;
            note.Text = _notifyList.NotifyItems[_id].Note;

            onlineSoundType.SelectedIndex = _notifyList.NotifyItems[_id].OnlineSoundType;
            // The stored path is shown as it is, found or not, so saving writes it back unchanged.
            onlineSound.Text = _notifyList.NotifyItems[_id].OnlineSound;
            offlineSoundType.SelectedIndex = _notifyList.NotifyItems[_id].OfflineSoundType;
            offlineSound.Text = _notifyList.NotifyItems[_id].OfflineSound;

            // This is set after the sound types so that, if the value changes, UpdateEnabled sees
            // the loaded selections.
            useDefaultSound.Checked = _notifyList.NotifyItems[_id].UseGlobalSound;
            performWhois.Checked = _notifyList.NotifyItems[_id].Whois;
        }

        private void OnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Escape also closes through CancelButton; this preview handler catches the key before
            // a focused control takes it.
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// For example, with default sounds unchecked and the online type set to Beep (1), the
        /// combo and the preview button are enabled, but the path box and Browse stay disabled
        /// because only index 2 uses a file.
        /// </summary>
        private void UpdateEnabled(object sender, EventArgs e)
        {
            onlineSoundType.Enabled = !useDefaultSound.Checked;
            offlineSoundType.Enabled = !useDefaultSound.Checked;
            onlineSound.Enabled = (onlineSoundType.SelectedIndex == 2) && !useDefaultSound.Checked;
            button3.Enabled = (onlineSoundType.SelectedIndex == 2)&& !useDefaultSound.Checked;
            button5.Enabled = (onlineSoundType.SelectedIndex > 0) && !useDefaultSound.Checked;
            offlineSound.Enabled = (offlineSoundType.SelectedIndex == 2) && !useDefaultSound.Checked;
            button4.Enabled = (offlineSoundType.SelectedIndex == 2) && !useDefaultSound.Checked;
            button6.Enabled = (offlineSoundType.SelectedIndex > 0) && !useDefaultSound.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the controls are released by the base
            // form.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a nine-row, four-column table holds the fields, with the Browse and
        /// preview buttons in rows 4 and 6. button1 is the AcceptButton and runs Apply, so Enter
        /// saves, and button2 is the CancelButton and closes the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            new ComponentResourceManager(typeof(AddEditNotify));
            button1 = new CustomButton();
            button2 = new CustomButton();
            tableLayoutPanel1 = new TableLayoutPanel();
            note = new TextBoxFix();
            network = new TextBoxFix();
            label1 = new Label();
            label2 = new Label();
            label3 = new Label();
            nickname = new TextBoxFix();
            button3 = new CustomButton();
            button4 = new CustomButton();
            label4 = new Label();
            label5 = new Label();
            useDefaultSound = new CustomCheckBox();
            performWhois = new CustomCheckBox();
            onlineSound = new TextBoxFix();
            offlineSound = new TextBoxFix();
            button5 = new CustomButton();
            button6 = new CustomButton();
            onlineSoundType = new CustomComboBox();
            offlineSoundType = new CustomComboBox();
            helpButton1 = new ZensaLix.GUI.Controls.HelpButton();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // button1
            // 
            button1.Location = new Point(12, 268);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 1;
            button1.UseVisualStyleBackColor = true;
            button1.Click += Apply;
            // 
            // button2
            // 
            button2.DialogResult = DialogResult.Cancel;
            button2.Location = new Point(93, 268);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 2;
            button2.UseVisualStyleBackColor = true;
            button2.Click += Close;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 4;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(note, 1, 2);
            tableLayoutPanel1.Controls.Add(network, 1, 1);
            tableLayoutPanel1.Controls.Add(label1, 0, 0);
            tableLayoutPanel1.Controls.Add(label2, 0, 1);
            tableLayoutPanel1.Controls.Add(label3, 0, 2);
            tableLayoutPanel1.Controls.Add(nickname, 1, 0);
            tableLayoutPanel1.Controls.Add(button3, 2, 4);
            tableLayoutPanel1.Controls.Add(button4, 2, 6);
            tableLayoutPanel1.Controls.Add(label4, 0, 3);
            tableLayoutPanel1.Controls.Add(label5, 0, 5);
            tableLayoutPanel1.Controls.Add(useDefaultSound, 1, 7);
            tableLayoutPanel1.Controls.Add(performWhois, 1, 8);
            tableLayoutPanel1.Controls.Add(onlineSound, 1, 4);
            tableLayoutPanel1.Controls.Add(offlineSound, 1, 6);
            tableLayoutPanel1.Controls.Add(button5, 3, 4);
            tableLayoutPanel1.Controls.Add(button6, 3, 6);
            tableLayoutPanel1.Controls.Add(onlineSoundType, 1, 3);
            tableLayoutPanel1.Controls.Add(offlineSoundType, 1, 5);
            tableLayoutPanel1.Location = new Point(12, 12);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 9;
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.Size = new Size(357, 240);
            tableLayoutPanel1.TabIndex = 0;
            // 
            // note
            // 
            note.Dock = DockStyle.Fill;
            note.Location = new Point(9, 55);
            note.Name = "note";
            note.Size = new Size(237, 20);
            note.TabIndex = 5;
            // 
            // network
            // 
            network.Dock = DockStyle.Fill;
            network.Location = new Point(9, 29);
            network.Name = "network";
            network.Size = new Size(237, 20);
            network.TabIndex = 3;
            // 
            // label1
            // 
            label1.Anchor = AnchorStyles.Left;
            label1.AutoSize = true;
            label1.Location = new Point(3, 6);
            label1.Name = "label1";
            label1.Size = new Size(0, 13);
            label1.TabIndex = 0;
            // 
            // label2
            // 
            label2.Anchor = AnchorStyles.Left;
            label2.AutoSize = true;
            label2.Location = new Point(3, 32);
            label2.Name = "label2";
            label2.Size = new Size(0, 13);
            label2.TabIndex = 2;
            // 
            // label3
            // 
            label3.Anchor = AnchorStyles.Left;
            label3.AutoSize = true;
            label3.Location = new Point(3, 58);
            label3.Name = "label3";
            label3.Size = new Size(0, 13);
            label3.TabIndex = 4;
            // 
            // nickname
            // 
            nickname.Dock = DockStyle.Fill;
            nickname.Location = new Point(9, 3);
            nickname.Name = "nickname";
            nickname.Size = new Size(237, 20);
            nickname.TabIndex = 1;
            // 
            // button3
            // 
            button3.Enabled = false;
            button3.Location = new Point(252, 108);
            button3.Name = "button3";
            button3.Size = new Size(75, 23);
            button3.TabIndex = 9;
            button3.UseVisualStyleBackColor = true;
            // 
            // button4
            // 
            button4.Enabled = false;
            button4.Location = new Point(252, 164);
            button4.Name = "button4";
            button4.Size = new Size(75, 23);
            button4.TabIndex = 14;
            button4.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            label4.Anchor = AnchorStyles.Left;
            label4.AutoSize = true;
            label4.Location = new Point(3, 85);
            label4.Name = "label4";
            label4.Size = new Size(0, 13);
            label4.TabIndex = 6;
            // 
            // label5
            // 
            label5.Anchor = AnchorStyles.Left;
            label5.AutoSize = true;
            label5.Location = new Point(3, 141);
            label5.Name = "label5";
            label5.Size = new Size(0, 13);
            label5.TabIndex = 11;
            // 
            // useDefaultSound
            // 
            useDefaultSound.AutoSize = true;
            useDefaultSound.Checked = true;
            useDefaultSound.CheckState = CheckState.Checked;
            tableLayoutPanel1.SetColumnSpan(useDefaultSound, 3);
            useDefaultSound.Location = new Point(9, 193);
            useDefaultSound.Name = "useDefaultSound";
            useDefaultSound.Size = new Size(15, 14);
            useDefaultSound.TabIndex = 16;
            useDefaultSound.UseVisualStyleBackColor = true;
            // 
            // performWhois
            // 
            performWhois.AutoSize = true;
            tableLayoutPanel1.SetColumnSpan(performWhois, 3);
            performWhois.Location = new Point(9, 213);
            performWhois.Name = "performWhois";
            performWhois.Size = new Size(15, 14);
            performWhois.TabIndex = 17;
            performWhois.UseVisualStyleBackColor = true;
            // 
            // onlineSound
            // 
            onlineSound.Dock = DockStyle.Fill;
            onlineSound.Enabled = false;
            onlineSound.Location = new Point(9, 108);
            onlineSound.Name = "onlineSound";
            onlineSound.Size = new Size(237, 20);
            onlineSound.TabIndex = 8;
            // 
            // offlineSound
            // 
            offlineSound.Dock = DockStyle.Fill;
            offlineSound.Enabled = false;
            offlineSound.Location = new Point(9, 164);
            offlineSound.Name = "offlineSound";
            offlineSound.Size = new Size(237, 20);
            offlineSound.TabIndex = 13;
            // 
            // button5
            // 
            button5.Enabled = false;
            button5.Image = Resources.winamp_play;
            button5.Location = new Point(333, 108);
            button5.Name = "button5";
            button5.Size = new Size(21, 21);
            button5.TabIndex = 10;
            button5.UseVisualStyleBackColor = true;
            // 
            // button6
            // 
            button6.Enabled = false;
            button6.Image = Resources.winamp_play;
            button6.Location = new Point(333, 164);
            button6.Name = "button6";
            button6.Size = new Size(21, 21);
            button6.TabIndex = 15;
            button6.UseVisualStyleBackColor = true;
            // 
            // onlineSoundType
            // 
            onlineSoundType.DropDownStyle = ComboBoxStyle.DropDownList;
            onlineSoundType.FormattingEnabled = true;
            onlineSoundType.Location = new Point(9, 81);
            onlineSoundType.Name = "onlineSoundType";
            onlineSoundType.Size = new Size(121, 21);
            onlineSoundType.TabIndex = 7;
            // 
            // offlineSoundType
            // 
            offlineSoundType.DropDownStyle = ComboBoxStyle.DropDownList;
            offlineSoundType.FormattingEnabled = true;
            offlineSoundType.Location = new Point(9, 137);
            offlineSoundType.Name = "offlineSoundType";
            offlineSoundType.Size = new Size(121, 21);
            offlineSoundType.TabIndex = 12;
            // 
            // helpButton1
            // 
            helpButton1.Cursor = Cursors.Hand;
            helpButton1.FlatAppearance.BorderSize = 0;
            helpButton1.FlatAppearance.CheckedBackColor = Color.Transparent;
            helpButton1.FlatAppearance.MouseDownBackColor = Color.Transparent;
            helpButton1.FlatAppearance.MouseOverBackColor = Color.Transparent;
            helpButton1.FlatStyle = FlatStyle.Flat;
            helpButton1.Location = new Point(171, 268);
            helpButton1.Margin = new Padding(0);
            helpButton1.Name = "helpButton1";
            helpButton1.Size = new Size(25, 25);
            helpButton1.TabIndex = 3;
            helpButton1.UseVisualStyleBackColor = true;
            // 
            // AddEditNotify
            // 
            AcceptButton = button1;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = button2;
            ClientSize = new Size(381, 302);
            Controls.Add(helpButton1);
            Controls.Add(tableLayoutPanel1);
            Controls.Add(button2);
            Controls.Add(button1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AddEditNotify";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
