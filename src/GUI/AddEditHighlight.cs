/*
 * Shows a form that adds a new highlight rule or edits an existing one in the HighlightEditTab's
 * HighlightItems list. The id picks the mode: -1 or lower means add, and any other value is the
 * index of the item to edit. The constructor builds the controls, fills the combo boxes, then
 * calls SetDefaults, which loads the stored item or sets add-mode defaults. SaveClick reads the
 * controls into a new HighlightItem, appends it or replaces the item at id, asks the tab to
 * refresh through UpdateItems, and closes the form. Sound preview and help are side paths, and
 * closing the form stops any preview sound.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.OptionPanels.HighlightTabs;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;

namespace ZensaLix.GUI {
    internal sealed class AddEditHighlight : DarkModeForm {
        /// <summary>
        /// Owning tab: SetDefaults reads its HighlightItems list, SaveClick writes to it, and the
        /// constructor takes the owner form and position from the tab's form.
        /// </summary>
        private readonly HighlightEditTab highlights;
        /// <summary>
        /// Index of the edited item in highlights.HighlightItems, or -1 and below in add mode. In
        /// edit mode it is used directly as a list index, so it must stay in range while the form
        /// is open.
        /// </summary>
        private readonly int id;

        private IContainer components;
        private Label label1;
        private TextBoxFix highlight;
        private Label label2;
        private CustomComboBox match;
        private CustomCheckBox caseSensetive;
        private CustomCheckBox regex;
        private Label label3;
        private CustomCheckBox flash;
        private CustomComboBox flashTimes;
        private Label label5;
        private CustomCheckBox tip;
        private CustomComboBox tipTimes;
        private Label label6;
        private Label label7;
        private TextBoxFix tipMessage;
        private CustomButton save;
        private CustomButton close;
        private CustomComboBox beep;
        private Label label4;
        private TextBoxFix file;
        private CustomButton play;
        private CustomButton browse;
        private ColoredComboBox linecolor;
        private Label label8;
        private TextBoxFix command;
        private HelpButton helpButton1;
        private Label label9;
        private TextBoxFix network;
        private TableLayoutPanel tableLayoutPanel1;
        private TextBoxFix channel;
        private Label label10;
        private TextBoxFix nicks;
        private Label label11;
        private CustomGroupBox groupBox1;
        private TableLayoutPanel tableLayoutPanel2;
        private CustomCheckBox checkBox3;
        private CustomCheckBox checkBox2;
        private CustomCheckBox checkBox1;
        private TableLayoutPanel tableLayoutPanel3;
        private Label label12;
        private ColoredComboBox backColor;

        internal AddEditHighlight(HighlightEditTab highlights, int id) {
            // FindForm can return null when the tab is not on a form; then Owner stays null and
            // the TopMost and centering steps below are skipped.
            var form = highlights.FindForm();
            this.highlights = highlights;
            this.id = id;
            Owner = form;
            Icon = Icons.MainIcon;
            Text = this.id <= -1 ? Language.AddHighlight : Language.EditHighlight;

            InitializeComponent();

            // InitComponent must have run first, because the color combo boxes do not exist until
            // then.
            linecolor.InitColors(false);
            backColor.InitColors(false);

            KeyPreview = true;
            KeyDown += OnKeyDown;
            Closing += OnClosing;

            file.Tag = 7;
            play.Image = Icons.ScaleIcon(form, Resources.winamp_play);
            play.Tag = play.Image;

            if (form != null) {
                // TopMost is decided only once the form is shown, from the owner's state.
                Shown += (sender, args) => {
                    TopMost = Strings.CheckTopMost(form);
                };
                // Centers over the owner in screen coordinates, starting at its client origin and
                // adding half the size difference less 12. For example, a 900-pixel owner and a
                // 680-pixel form give an X offset of (900-680-12)/2 = 104.
                var location = form.PointToScreen(Point.Empty);
                location.X += (form.Width - Width - 12) / 2;
                location.Y += (form.Height - Height - 12) / 2;
                Location = location;
            }

            groupBox1.Text = Language.Font;
            checkBox1.Text = Language.Italic;
            checkBox2.Text = Language.Bold;
            checkBox3.Text = Language.Underline;
            label12.Text = Language.Background;
            label1.Text = string.Format("{0}:", Language.Highlight);
            label2.Text = string.Format("{0}:", Language.MatchOn);
            caseSensetive.Text = Language.CaseSensitive;
            regex.Text = Language.Regex;
            label3.Text = string.Format("{0}:", Language.Color);
            flash.Text = Language.FlashMessage;
            label5.Text = Language.time_s;
            tip.Text = Language.TipMessage;
            label6.Text = Language.secs;
            label9.Text = string.Format("{0}:", Language.Message);
            save.Text = Language.Save;
            close.Text = Language.Close;
            label4.Text = string.Format("{0}:", Language.File);
            browse.Text = Language.Browse;
            label8.Text = string.Format("{0}:", Language.RunCommand);
            label7.Text = string.Format("{0}:", Language.NetworknameorServeraddress);
            label10.Text = string.Format("{0}:", Language.Channel_s);
            label11.Text = string.Format("{0}:", Language.NickorAddress);
            helpButton1.Click += button1_Click;

            beep.Items.AddRange(new object[] {
                Language.Nosound,
                Language.Beep,
                Language.Playsound
            });

            // The flash list is editable text rather than a fixed list, and "--" is what
            // SetDefaults shows for a stored count of 0 or less.
            flashTimes.Items.Add("--");
            flashTimes.Items.Add("1");
            flashTimes.Items.Add("5");
            flashTimes.Items.Add("10");
            flashTimes.Items.Add("30");
            flashTimes.Items.Add("60");

            // SetDefaults shows "3" here when the stored tip time is 0 or less.
            tipTimes.Items.Add("3");
            tipTimes.Items.Add("60");

            match.Items.AddRange(new object[] {
                Language.Message,
                Language.Nickname,
                Language.Both
            });
            save.Text = Language.Save;
            close.Text = Language.Close;
            browse.Text = Language.Browse;
            // The shared chooser handler gets this button as sender, and its Tag points it at the
            // file box to fill.
            browse.Click += EventHandlers.Choose.File;
            browse.Tag = file;
            // Moving beep from no selection to index 0 raises BeepSelectedIndexChanged, which
            // keeps file, browse and play disabled.
            match.SelectedIndex = 0;
            beep.SelectedIndex = 0;
            // Inserts the value 19 at position 1 of both color lists and shifts later entries
            // down, so the add-mode default of SelectedIndex 1 picks this entry.
            linecolor.Items.Insert(1, 19);
            backColor.Items.Insert(1, 19);
            // Must come after the lists are filled, since it selects entries by index and by item.
            SetDefaults();

            SetDarkModeColors();
        }

        /// <summary>
        /// Prefills the match text; in edit mode it replaces the text SetDefaults loaded.
        /// </summary>
        internal void SetMask(string mask) {
            highlight.Text = mask;
        }

        /// <summary>
        /// Adds one extended style bit to whatever the base form requests, before the window handle
        /// is created.
        /// </summary>
        protected override CreateParams CreateParams {
            get {
                var cp = base.CreateParams;
                cp.ExStyle |= 0x02000000;
                return cp;
            }
        }

        /// <summary>
        /// Only Shift on its own opens the dialog's web help page; any other modifier state runs
        /// the help alias in the selected window, with underscores in the topic turned into spaces.
        /// </summary>
        private static void button1_Click(object sender, EventArgs e) {
            if (Control.ModifierKeys == Keys.Shift) {
                Files.OpenLink($"https://dev.example/projects/chatclient/wiki/{"AddEdit_Highlight_Dialog".Replace("/", string.Empty)}");
                return;
            }

            Scripting.ExecuteAlias($"/!.help {"AddEdit_Highlight_Dialog".Replace("_", " ")}", WindowControl.SelectedWindow, null, 0, false, false, false);
        }

        /// <summary>
        /// Stops a preview started from PlayClick so the sound does not outlive the form.
        /// </summary>
        private static void OnClosing(object sender, CancelEventArgs e) {
            Highlights.StopHighlightSound();
        }

        private void OnKeyDown(object sender, KeyEventArgs e) {
            // KeyPreview lets the form see keys before the focused control does. Only a bare F1 is
            // handled, and it is suppressed so the control does not also receive it.
            if (e.Modifiers != Keys.None || e.KeyCode != Keys.F1) {
                return;
            }

            e.SuppressKeyPress = true;
            e.Handled = true;
            button1_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// In add mode only the colors and times get defaults; in edit mode each stored field is
        /// copied into its control.
        /// </summary>
        private void SetDefaults() {
            if (id <= -1) {
                linecolor.SelectedIndex = 1;
                backColor.SelectedIndex = 0;
                flashTimes.Text = "--";
                tipTimes.Text = "3";
                return;
            }

            beep.SelectedIndex = highlights.HighlightItems[id].Beep;
            file.Text = highlights.HighlightItems[id].SoundFile;
            linecolor.SelectedItem = highlights.HighlightItems[id].Color;
            // Both the palette entry and the RGB value are restored, matching SaveClick, which
            // keeps an RGB string only for index 101.
            linecolor.Color = highlights.HighlightItems[id].GetRgbColor();
            backColor.SelectedItem = highlights.HighlightItems[id].BackColor;
            backColor.Color = highlights.HighlightItems[id].GetRgbBackColor();
            caseSensetive.Checked = highlights.HighlightItems[id].CaseSensetive;
            regex.Checked = highlights.HighlightItems[id].Regex;
            flash.Checked = highlights.HighlightItems[id].Flash;
            // A count of 0 or less shows "--", while 5 shows "5".
            flashTimes.Text = highlights.HighlightItems[id].FlashTimes > 0 ? highlights.HighlightItems[id].FlashTimes.ToString() : "--";
            tip.Checked = highlights.HighlightItems[id].Tip;
            tipTimes.Text = highlights.HighlightItems[id].TipTimes > 0 ? highlights.HighlightItems[id].TipTimes.ToString() : "3";
            // SelectedText inserts at the caret, which in this still-empty box gives the same text
            // as assigning Text.
            tipMessage.SelectedText = highlights.HighlightItems[id].TipMessage;
            command.Text = highlights.HighlightItems[id].Command;
            highlight.Text = highlights.HighlightItems[id].Text;
            network.Text = highlights.HighlightItems[id].Network;
            channel.Text = highlights.HighlightItems[id].Channel;
            // Joined with commas, the separator SaveClick splits on.
            nicks.Text = string.Join(",", highlights.HighlightItems[id].Nicks.ToArray());
            // Each flag is tested on its own, so Bold|Underline ticks only the bold and underline
            // boxes.
            checkBox1.Checked = (highlights.HighlightItems[id].FontStyle & FontStyle.Italic) == FontStyle.Italic;
            checkBox2.Checked = (highlights.HighlightItems[id].FontStyle & FontStyle.Bold) == FontStyle.Bold;
            checkBox3.Checked = (highlights.HighlightItems[id].FontStyle & FontStyle.Underline) == FontStyle.Underline;
            // Any value other than exactly Message or Nickname, such as both flags combined,
            // selects Both.
            switch (highlights.HighlightItems[id].HighlightMethod) {
            case HighlightMethod.Message:
                match.SelectedIndex = 0;
                break;
            case HighlightMethod.Nickname:
                match.SelectedIndex = 1;
                break;
            default:
                match.SelectedIndex = 2;
                break;
            }
        }

        private void SaveClick(object sender, EventArgs e) {
            // Empty match text returns silently and leaves the form open.
            if (string.IsNullOrEmpty(highlight.Text)) {
                return;
            }

            // Builds a fresh item, so fields not set here do not carry over from the old one.
            // Color and BackColor parse the selected item's text with -1 as fallback. The RGB
            // strings are filled only when index 101 is selected, and they drop the first
            // character of the HTML color.
            var item = new HighlightItem {
                Text = highlight.Text,
                Beep = beep.SelectedIndex,
                CaseSensetive = caseSensetive.Checked,
                Color = Num.ToInt(linecolor.SelectedItem.ToString(), -1),
                RgbColor = linecolor.SelectedIndex == 101 ? Strings.ToHtmlColor(linecolor.Color).Substring(1) : string.Empty,
                BackColor = Num.ToInt(backColor.SelectedItem.ToString(), -1),
                RgbBackColor = backColor.SelectedIndex == 101 ? Strings.ToHtmlColor(backColor.Color).Substring(1) : string.Empty,
                Flash = flash.Checked,
                FlashTimes = Num.ToInt(flashTimes.Text, 0),
                Regex = regex.Checked,
                SoundFile = file.Text,
                Tip = tip.Checked,
                TipTimes = Num.ToInt(tipTimes.Text, 0),
                TipMessage = tipMessage.Text,
                Command = command.Text,
                Network = network.Text,
                Channel = channel.Text
            };
            // RemoveEmptyEntries drops blanks but keeps spaces: "a,,b," gives a and b, while "a,
            // b" gives "a" and " b".
            item.Nicks.AddRange(nicks.Text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

            // Each ticked box ORs its flag into the new item's style.
            if (checkBox1.Checked) {
                item.FontStyle |= FontStyle.Italic;
            }
            if (checkBox2.Checked) {
                item.FontStyle |= FontStyle.Bold;
            }
            if (checkBox3.Checked) {
                item.FontStyle |= FontStyle.Underline;
            }

            // Index 2, or any other value, stores both flags combined, which is the reverse of
            // SetDefaults' default branch.
            switch (match.SelectedIndex) {
            case 0:
                item.HighlightMethod = HighlightMethod.Message;
                break;
            case 1:
                item.HighlightMethod = HighlightMethod.Nickname;
                break;
            default:
                item.HighlightMethod = HighlightMethod.Message | HighlightMethod.Nickname;
                break;
            }

            // Add mode appends and edit mode replaces in place. UpdateItems then gets the new last
            // index or id; for example, adding to a list of 4 passes 4.
            if (id <= -1) {
                highlights.HighlightItems.Add(item);
            }
            else {
                highlights.HighlightItems[id] = item;
            }

            highlights.UpdateItems(id <= -1 ? highlights.HighlightItems.Count - 1 : id);

            Close();
        }

        private void CloseClick(object sender, EventArgs e) {
            Close();
        }

        private void PlayClick(object sender, EventArgs e) {
            // Works as a toggle: while a preview plays, a click only stops it.
            if (Highlights.IsPlaying()) {
                Highlights.StopHighlightSound();
                return;
            }

            // Index 1 beeps. Index 2 plays only when the text is non-empty and FindPath resolves
            // to an existing file; otherwise nothing happens.
            if (beep.SelectedIndex == 1) {
                Highlights.Beep();
                return;
            }

            if (beep.SelectedIndex == 2 && !string.IsNullOrEmpty(file.Text) && File.Exists(Files.FindPath(file.Text))) {
                Highlights.PlaySound(file.Text, Enums.SoundEvent.Preview);
            }
        }

        /// <summary>
        /// Keeps the controls in step with the sound choice: file and browse are enabled only for
        /// index 2, and play for any index above 0. For example, index 1 enables play but leaves
        /// file disabled.
        /// </summary>
        private void BeepSelectedIndexChanged(object sender, EventArgs e) {
            file.Enabled = beep.SelectedIndex == 2;
            browse.Enabled = beep.SelectedIndex == 2;
            play.Enabled = beep.SelectedIndex > 0;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                components?.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            var resources = new ComponentResourceManager(typeof(AddEditHighlight));
            label1 = new Label();
            highlight = new TextBoxFix();
            label2 = new Label();
            match = new CustomComboBox();
            caseSensetive = new CustomCheckBox();
            regex = new CustomCheckBox();
            label3 = new Label();
            flash = new CustomCheckBox();
            flashTimes = new CustomComboBox();
            label5 = new Label();
            tip = new CustomCheckBox();
            tipTimes = new CustomComboBox();
            label6 = new Label();
            label7 = new Label();
            tipMessage = new TextBoxFix();
            save = new CustomButton();
            close = new CustomButton();
            beep = new CustomComboBox();
            label4 = new Label();
            file = new TextBoxFix();
            play = new CustomButton();
            browse = new CustomButton();
            label8 = new Label();
            command = new TextBoxFix();
            label9 = new Label();
            network = new TextBoxFix();
            tableLayoutPanel1 = new TableLayoutPanel();
            nicks = new TextBoxFix();
            channel = new TextBoxFix();
            label10 = new Label();
            label11 = new Label();
            groupBox1 = new CustomGroupBox();
            tableLayoutPanel2 = new TableLayoutPanel();
            checkBox3 = new CustomCheckBox();
            checkBox1 = new CustomCheckBox();
            checkBox2 = new CustomCheckBox();
            tableLayoutPanel3 = new TableLayoutPanel();
            label12 = new Label();
            backColor = new ColoredComboBox();
            linecolor = new ColoredComboBox();
            helpButton1 = new HelpButton();
            tableLayoutPanel1.SuspendLayout();
            groupBox1.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            tableLayoutPanel3.SuspendLayout();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(3, 9);
            label1.Name = "label1";
            label1.Size = new Size(0, 13);
            label1.TabIndex = 0;
            // 
            // highlight
            // 
            highlight.Location = new Point(6, 27);
            highlight.Name = "highlight";
            highlight.Size = new Size(312, 20);
            highlight.TabIndex = 1;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(3, 64);
            label2.Name = "label2";
            label2.Size = new Size(0, 13);
            label2.TabIndex = 2;
            // 
            // match
            // 
            match.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            match.AutoCompleteSource = AutoCompleteSource.ListItems;
            match.DropDownStyle = ComboBoxStyle.DropDownList;
            match.FormattingEnabled = true;
            match.Location = new Point(64, 61);
            match.Name = "match";
            match.Size = new Size(121, 21);
            match.TabIndex = 3;
            // 
            // caseSensetive
            // 
            caseSensetive.AutoSize = true;
            caseSensetive.Location = new Point(64, 90);
            caseSensetive.Name = "caseSensetive";
            caseSensetive.Size = new Size(15, 14);
            caseSensetive.TabIndex = 4;
            caseSensetive.UseVisualStyleBackColor = true;
            // 
            // regex
            // 
            regex.AutoSize = true;
            regex.Location = new Point(177, 90);
            regex.Name = "regex";
            regex.Size = new Size(15, 14);
            regex.TabIndex = 5;
            regex.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            label3.Anchor = AnchorStyles.Left;
            label3.AutoSize = true;
            label3.Location = new Point(3, 7);
            label3.Name = "label3";
            label3.Size = new Size(0, 13);
            label3.TabIndex = 0;
            // 
            // flash
            // 
            flash.AutoSize = true;
            flash.Location = new Point(6, 209);
            flash.Name = "flash";
            flash.Size = new Size(15, 14);
            flash.TabIndex = 12;
            flash.UseVisualStyleBackColor = true;
            // 
            // flashTimes
            // 
            flashTimes.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            flashTimes.AutoCompleteSource = AutoCompleteSource.ListItems;
            flashTimes.FormattingEnabled = true;
            flashTimes.Location = new Point(130, 207);
            flashTimes.Name = "flashTimes";
            flashTimes.Size = new Size(67, 21);
            flashTimes.TabIndex = 13;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(204, 210);
            label5.Name = "label5";
            label5.Size = new Size(0, 13);
            label5.TabIndex = 14;
            // 
            // tip
            // 
            tip.AutoSize = true;
            tip.Location = new Point(6, 237);
            tip.Name = "tip";
            tip.Size = new Size(15, 14);
            tip.TabIndex = 15;
            tip.UseVisualStyleBackColor = true;
            // 
            // tipTimes
            // 
            tipTimes.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            tipTimes.AutoCompleteSource = AutoCompleteSource.ListItems;
            tipTimes.FormattingEnabled = true;
            tipTimes.Location = new Point(130, 237);
            tipTimes.Name = "tipTimes";
            tipTimes.Size = new Size(67, 21);
            tipTimes.TabIndex = 16;
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new Point(205, 242);
            label6.Name = "label6";
            label6.Size = new Size(0, 13);
            label6.TabIndex = 17;
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new Point(3, 0);
            label7.Name = "label7";
            label7.Size = new Size(0, 13);
            label7.TabIndex = 0;
            // 
            // tipMessage
            // 
            tipMessage.Dock = DockStyle.Fill;
            tipMessage.Location = new Point(3, 133);
            tipMessage.Name = "tipMessage";
            tipMessage.Size = new Size(306, 20);
            tipMessage.TabIndex = 7;
            // 
            // save
            // 
            save.Location = new Point(10, 277);
            save.Name = "save";
            save.Size = new Size(75, 23);
            save.TabIndex = 20;
            save.UseVisualStyleBackColor = true;
            save.Click += SaveClick;
            // 
            // close
            // 
            close.DialogResult = DialogResult.Cancel;
            close.Location = new Point(91, 277);
            close.Name = "close";
            close.Size = new Size(75, 23);
            close.TabIndex = 21;
            close.UseVisualStyleBackColor = true;
            close.Click += CloseClick;
            // 
            // beep
            // 
            beep.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            beep.AutoCompleteSource = AutoCompleteSource.ListItems;
            beep.DropDownStyle = ComboBoxStyle.DropDownList;
            beep.FormattingEnabled = true;
            beep.Location = new Point(36, 115);
            beep.Name = "beep";
            beep.Size = new Size(121, 21);
            beep.TabIndex = 6;
            beep.SelectedIndexChanged += BeepSelectedIndexChanged;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(5, 145);
            label4.Name = "label4";
            label4.Size = new Size(0, 13);
            label4.TabIndex = 7;
            // 
            // file
            // 
            file.Enabled = false;
            file.Location = new Point(36, 142);
            file.Name = "file";
            file.Size = new Size(169, 20);
            file.TabIndex = 8;
            // 
            // play
            // 
            play.Enabled = false;
            play.Image = Resources.winamp_play;
            play.Location = new Point(292, 140);
            play.Name = "play";
            play.Size = new Size(21, 21);
            play.TabIndex = 10;
            play.UseVisualStyleBackColor = true;
            play.Click += PlayClick;
            // 
            // browse
            // 
            browse.Enabled = false;
            browse.Location = new Point(211, 140);
            browse.Name = "browse";
            browse.Size = new Size(75, 23);
            browse.TabIndex = 9;
            browse.UseVisualStyleBackColor = true;
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new Point(3, 156);
            label8.Name = "label8";
            label8.Size = new Size(0, 13);
            label8.TabIndex = 8;
            // 
            // command
            // 
            command.Dock = DockStyle.Fill;
            command.Location = new Point(3, 172);
            command.Name = "command";
            command.Size = new Size(306, 20);
            command.TabIndex = 9;
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new Point(3, 117);
            label9.Name = "label9";
            label9.Size = new Size(0, 13);
            label9.TabIndex = 6;
            // 
            // network
            // 
            network.Dock = DockStyle.Fill;
            network.Location = new Point(3, 16);
            network.Name = "network";
            network.Size = new Size(306, 20);
            network.TabIndex = 1;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(nicks, 0, 5);
            tableLayoutPanel1.Controls.Add(channel, 0, 3);
            tableLayoutPanel1.Controls.Add(label8, 0, 8);
            tableLayoutPanel1.Controls.Add(network, 0, 1);
            tableLayoutPanel1.Controls.Add(command, 0, 9);
            tableLayoutPanel1.Controls.Add(label7, 0, 0);
            tableLayoutPanel1.Controls.Add(tipMessage, 0, 7);
            tableLayoutPanel1.Controls.Add(label9, 0, 6);
            tableLayoutPanel1.Controls.Add(label10, 0, 2);
            tableLayoutPanel1.Controls.Add(label11, 0, 4);
            tableLayoutPanel1.Location = new Point(345, 14);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 10;
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.Size = new Size(312, 208);
            tableLayoutPanel1.TabIndex = 18;
            // 
            // nicks
            // 
            nicks.Dock = DockStyle.Fill;
            nicks.Location = new Point(3, 94);
            nicks.Name = "nicks";
            nicks.Size = new Size(306, 20);
            nicks.TabIndex = 5;
            // 
            // channel
            // 
            channel.Dock = DockStyle.Fill;
            channel.Location = new Point(3, 55);
            channel.Name = "channel";
            channel.Size = new Size(306, 20);
            channel.TabIndex = 3;
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Location = new Point(3, 39);
            label10.Name = "label10";
            label10.Size = new Size(0, 13);
            label10.TabIndex = 2;
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Location = new Point(3, 78);
            label11.Name = "label11";
            label11.Size = new Size(41, 13);
            label11.TabIndex = 4;
            label11.Text = "label11";
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(tableLayoutPanel2);
            groupBox1.Location = new Point(345, 228);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(309, 51);
            groupBox1.TabIndex = 19;
            groupBox1.TabStop = false;
            groupBox1.Text = "groupBox1";
            // 
            // tableLayoutPanel2
            // 
            tableLayoutPanel2.ColumnCount = 3;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel2.Controls.Add(checkBox3, 2, 0);
            tableLayoutPanel2.Controls.Add(checkBox1, 0, 0);
            tableLayoutPanel2.Controls.Add(checkBox2, 1, 0);
            tableLayoutPanel2.Location = new Point(6, 19);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 1;
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.Size = new Size(297, 24);
            tableLayoutPanel2.TabIndex = 0;
            // 
            // checkBox3
            // 
            checkBox3.AutoSize = true;
            checkBox3.Location = new Point(45, 3);
            checkBox3.Name = "checkBox3";
            checkBox3.Size = new Size(15, 14);
            checkBox3.TabIndex = 2;
            checkBox3.UseVisualStyleBackColor = true;
            // 
            // checkBox1
            // 
            checkBox1.AutoSize = true;
            checkBox1.Location = new Point(3, 3);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new Size(15, 14);
            checkBox1.TabIndex = 0;
            checkBox1.UseVisualStyleBackColor = true;
            // 
            // checkBox2
            // 
            checkBox2.AutoSize = true;
            checkBox2.Location = new Point(24, 3);
            checkBox2.Name = "checkBox2";
            checkBox2.Size = new Size(15, 14);
            checkBox2.TabIndex = 1;
            checkBox2.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel3
            // 
            tableLayoutPanel3.ColumnCount = 4;
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel3.Controls.Add(label3, 0, 0);
            tableLayoutPanel3.Controls.Add(linecolor, 1, 0);
            tableLayoutPanel3.Controls.Add(label12, 2, 0);
            tableLayoutPanel3.Controls.Add(backColor, 3, 0);
            tableLayoutPanel3.Location = new Point(6, 168);
            tableLayoutPanel3.Name = "tableLayoutPanel3";
            tableLayoutPanel3.RowCount = 1;
            tableLayoutPanel3.RowStyles.Add(new RowStyle());
            tableLayoutPanel3.Size = new Size(312, 26);
            tableLayoutPanel3.TabIndex = 11;
            // 
            // label12
            // 
            label12.Anchor = AnchorStyles.Left;
            label12.AutoSize = true;
            label12.Location = new Point(73, 7);
            label12.Name = "label12";
            label12.Size = new Size(0, 13);
            label12.TabIndex = 2;
            // 
            // backColor
            // 
            backColor.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            backColor.AutoCompleteSource = AutoCompleteSource.ListItems;
            backColor.DrawMode = DrawMode.OwnerDrawFixed;
            backColor.DropDownStyle = ComboBoxStyle.DropDownList;
            backColor.FormattingEnabled = true;
            backColor.Location = new Point(79, 3);
            backColor.Name = "backColor";
            backColor.Size = new Size(58, 21);
            backColor.TabIndex = 3;
            // 
            // linecolor
            // 
            linecolor.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            linecolor.AutoCompleteSource = AutoCompleteSource.ListItems;
            linecolor.DrawMode = DrawMode.OwnerDrawFixed;
            linecolor.DropDownStyle = ComboBoxStyle.DropDownList;
            linecolor.FormattingEnabled = true;
            linecolor.Location = new Point(9, 3);
            linecolor.Name = "linecolor";
            linecolor.Size = new Size(58, 21);
            linecolor.TabIndex = 1;
            // 
            // helpButton1
            // 
            helpButton1.AccessibleName = "Help";
            helpButton1.Cursor = Cursors.Hand;
            helpButton1.FlatAppearance.BorderSize = 0;
            helpButton1.FlatAppearance.CheckedBackColor = Color.Transparent;
            helpButton1.FlatAppearance.MouseDownBackColor = Color.Transparent;
            helpButton1.FlatAppearance.MouseOverBackColor = Color.Transparent;
            helpButton1.FlatStyle = FlatStyle.Flat;
            helpButton1.Location = new Point(169, 277);
            helpButton1.Margin = new Padding(0);
            helpButton1.Name = "helpButton1";
            helpButton1.Padding = new Padding(0, 0, 0, 2);
            helpButton1.Size = new Size(25, 25);
            helpButton1.TabIndex = 22;
            helpButton1.UseVisualStyleBackColor = true;
            // 
            // AddEditHighlight
            // 
            AcceptButton = save;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = close;
            ClientSize = new Size(667, 311);
            Controls.Add(tableLayoutPanel3);
            Controls.Add(groupBox1);
            Controls.Add(tableLayoutPanel1);
            Controls.Add(helpButton1);
            Controls.Add(browse);
            Controls.Add(play);
            Controls.Add(file);
            Controls.Add(label4);
            Controls.Add(beep);
            Controls.Add(close);
            Controls.Add(save);
            Controls.Add(label6);
            Controls.Add(tipTimes);
            Controls.Add(tip);
            Controls.Add(label5);
            Controls.Add(flashTimes);
            Controls.Add(flash);
            Controls.Add(regex);
            Controls.Add(caseSensetive);
            Controls.Add(match);
            Controls.Add(label2);
            Controls.Add(highlight);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AddEditHighlight";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            groupBox1.ResumeLayout(false);
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel2.PerformLayout();
            tableLayoutPanel3.ResumeLayout(false);
            tableLayoutPanel3.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
