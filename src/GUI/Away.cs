/*
 * Edits away and back settings separately for each network and keeps them in awayItems, one
 * AwayItems entry per network name. Picking a network in confNetworks first saves the form into
 * the entry of the network shown before (tracked by networkIndex), then blanks the fields and
 * loads the new network's entry if it has one. confUseaway enables or disables every editing
 * control through ToggleAway, and confAwaycnick enables the nick box. Edits to the network still
 * on screen are not in awayItems until SaveAway is called for its index, so callers should call
 * SaveAway before reading AwayItems.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace ZensaLix.GUI
{
    /// <summary>
    ///     Away UserControl
    /// </summary>
    public class Away : UserControl
    {
        private IContainer components;
        private GroupBox groupBox29;
        private Label label149;
        private Label label148;
        private Label label147;
        private Label label146;
        private Label label145;
        private Label label143;
        private Label label141;
        private Label label140;
        private Label label139;
        private Label label138;
        private CheckBox confAutoback;
        private LinkLabel linkLabel10;
        private LinkLabel linkLabel9;
        private CheckBox confAwaycnick;
        private CheckBox confBacknotc;
        private TextBox confBackmsg;
        private Button button32;
        private ComboBox confBackcmds;
        private Button button31;
        private Button button30;
        private ComboBox confAwayignore;
        private Button button29;
        private Button button28;
        private ComboBox confAwaycmds;
        private Button button27;
        private TextBox confAwaymsg;
        private CheckBox confAwaynoth;
        private CheckBox confAwaynotp;
        private CheckBox confAwaynotc;
        private TextBox confAwaynick;
        private ComboBox confNetworks;
        private NumericUpDown confAutoawaymin;
        private CheckBox confAutoaway;
        private CheckBox confUseaway;

        /// <summary>
        /// Keyed by the ToString text of the confNetworks item. SaveAway adds an entry the first
        /// time a network is saved, so a network that was never saved has no entry here.
        /// </summary>
        private readonly Dictionary<string, AwayItems> awayItems = new Dictionary<string, AwayItems>();
        /// <summary>
        /// Position in confNetworks of the network whose values are now in the fields. It starts at
        /// -1, so the first selection has nothing to save and cannot write blank fields into an
        /// entry.
        /// </summary>
        private int networkIndex = -1;

        /// <summary>
        ///     Initializes a new instance of the <see cref="Away" /> class.
        /// </summary>
        public Away()
        {
            // Must run first: every control used below is created inside InitializeComponent and
            // is null until then.
            InitializeComponent();
            groupBox29.Text = Language.Away;
            confAutoback.Text = Language.AutomaticallySetBackWhenTyping;
            linkLabel10.Text = Language.ShowDateTimeVariables;
            linkLabel9.Text = Language.ShowDateTimeVariables;
            // Captions come from Language at runtime, and a colon is appended to those that
            // introduce a field. The designer leaves the labels with no text.
            confAwaycnick.Text = Language.ChangeNickTo + @":";
            confBacknotc.Text = Language.NotifyYouAreBackInChannels + @":";
            label149.Text = Language.BackMessage + @":";
            button32.Text = Language.Remove;
            button31.Text = Language.Add;
            label148.Text = Language.NotifyYouAreAwayIn + @":";
            label147.Text = Language.RunCommands + @":";
            button30.Text = Language.Remove;
            button29.Text = Language.Add;
            label146.Text = Language.DisableAwayInChannelsUsers + @":";
            button28.Text = Language.Remove;
            button27.Text = Language.Add;
            label145.Text = Language.RunCommands + @":";
            label143.Text = Language.AwayMessage + @":";
            confAwaynoth.Text = Language.HighlightedMessages;
            confAwaynotp.Text = Language.PrivMessages;
            confAwaynotc.Text = Language.Channels;
            label141.Text = Language.SettingsFor + @":";
            label140.Text = Language.MinutesIdle;
            confAutoaway.Text = Language.AutomaticallySetAwayAfter + @":";
            label139.Text = Language.OnBack + @":";
            label138.Text = Language.OnAway + @":";
            confUseaway.Text = Language.EnableAway;

            // Only these three controls get handlers of their own. Changing the change-nick box,
            // the master away box or the network selection drives all state changes in this
            // control.
            confAwaycnick.CheckedChanged += ConfAwaycnickCheckedChanged;
            confUseaway.CheckedChanged += ConfUseawayCheckedChanged;
            // The add and remove buttons share handlers from Tools. In this file, the only link
            // from a button to its list is the button's Tag, set in InitializeComponent: 27 and 28
            // point to confAwaycmds, 29 and 30 to confAwayignore, 31 and 32 to confBackcmds.
            button27.Click += Tools.CombobuttonAdd;
            button29.Click += Tools.CombobuttonAdd;
            button31.Click += Tools.CombobuttonAdd;
            button32.Click += Tools.CombobuttonRemove;
            button30.Click += Tools.CombobuttonRemove;
            button28.Click += Tools.CombobuttonRemove;
            confNetworks.SelectedIndexChanged += ConfNetworksSelectedIndexChanged;
            // Both link labels use the same handler, one beside the away message and one beside
            // the back message.
            linkLabel9.LinkClicked += Tools.ShowTimeVariables;
            linkLabel10.LinkClicked += Tools.ShowTimeVariables;
        }

        /// <summary>
        ///     Gets the away items.
        /// </summary>
        public Dictionary<string, AwayItems> AwayItems
        {
            // Returns the live dictionary, not a copy. Changes made through it are what LoadAway
            // shows the next time that network is selected.
            get
            {
                return awayItems;
            }
        }

        /// <summary>
        ///     Gets or sets the confAwaynick.
        /// </summary>
        public TextBox ConfAwaynick
        {
            // These setters only replace the field. The old control stays inside groupBox29, and
            // any handler the constructor attached stays on the old control.
            get
            {
                return confAwaynick;
            }
            set
            {
                confAwaynick = value;
            }
        }

        /// <summary>
        ///     Gets or sets the confAwaymsg.
        /// </summary>
        public TextBox ConfAwaymsg
        {
            get
            {
                return confAwaymsg;
            }
            set
            {
                confAwaymsg = value;
            }
        }

        /// <summary>
        ///     Gets or sets the confAutoawaymin.
        /// </summary>
        public NumericUpDown ConfAutoawaymin
        {
            get
            {
                return confAutoawaymin;
            }
            set
            {
                confAutoawaymin = value;
            }
        }

        /// <summary>
        ///     Gets or sets the confNetworks.
        /// </summary>
        public ComboBox ConfNetworks
        {
            get
            {
                return confNetworks;
            }
            set
            {
                confNetworks = value;
            }
        }

        /// <summary>
        ///     Gets or sets the confAwaycmds.
        /// </summary>
        public ComboBox ConfAwaycmds
        {
            get
            {
                return confAwaycmds;
            }
            set
            {
                confAwaycmds = value;
            }
        }

        /// <summary>
        ///     Gets or sets the confAwayignore.
        /// </summary>
        public ComboBox ConfAwayignore
        {
            get
            {
                return confAwayignore;
            }
            set
            {
                confAwayignore = value;
            }
        }

        /// <summary>
        ///     Gets or sets the confBackcmds.
        /// </summary>
        public ComboBox ConfBackcmds
        {
            get
            {
                return confBackcmds;
            }
            set
            {
                confBackcmds = value;
            }
        }

        /// <summary>
        ///     Gets or sets the confBackmsg.
        /// </summary>
        public TextBox ConfBackmsg
        {
            get
            {
                return confBackmsg;
            }
            set
            {
                confBackmsg = value;
            }
        }

        /// <summary>
        ///     Gets or sets the confAutoback.
        /// </summary>
        public CheckBox ConfAutoback
        {
            get
            {
                return confAutoback;
            }
            set
            {
                confAutoback = value;
            }
        }

        /// <summary>
        ///     Gets or sets the confAwaycnick.
        /// </summary>
        public CheckBox ConfAwaycnick
        {
            get
            {
                return confAwaycnick;
            }
            set
            {
                confAwaycnick = value;
            }
        }

        /// <summary>
        ///     Gets or sets the confBacknotc.
        /// </summary>
        public CheckBox ConfBacknotc
        {
            get
            {
                return confBacknotc;
            }
            set
            {
                confBacknotc = value;
            }
        }

        /// <summary>
        ///     Gets or sets the confAwaynoth.
        /// </summary>
        public CheckBox ConfAwaynoth
        {
            get
            {
                return confAwaynoth;
            }
            set
            {
                confAwaynoth = value;
            }
        }

        /// <summary>
        ///     Gets or sets the confAwaynotp.
        /// </summary>
        public CheckBox ConfAwaynotp
        {
            get
            {
                return confAwaynotp;
            }
            set
            {
                confAwaynotp = value;
            }
        }

        /// <summary>
        ///     Gets or sets the confAwaynotc.
        /// </summary>
        public CheckBox ConfAwaynotc
        {
            get
            {
                return confAwaynotc;
            }
            set
            {
                confAwaynotc = value;
            }
        }

        /// <summary>
        ///     Gets or sets the confAutoaway.
        /// </summary>
        public CheckBox ConfAutoaway
        {
            get
            {
                return confAutoaway;
            }
            set
            {
                confAutoaway = value;
            }
        }

        /// <summary>
        ///     Gets or sets the confUseaway.
        /// </summary>
        public CheckBox ConfUseaway
        {
            get
            {
                return confUseaway;
            }
            set
            {
                confUseaway = value;
            }
        }

        /// <summary>
        ///     Gets or sets the LinkLabel10.
        /// </summary>
        public LinkLabel LinkLabel10
        {
            get
            {
                return linkLabel10;
            }
            set
            {
                linkLabel10 = value;
            }
        }

        /// <summary>
        ///     Gets or sets the LinkLabel9.
        /// </summary>
        public LinkLabel LinkLabel9
        {
            get
            {
                return linkLabel9;
            }
            set
            {
                linkLabel9 = value;
            }
        }

        /// <summary>
        ///     Toggles the away nick.
        /// </summary>
        private void ToggleAwayNick()
        {
            // The away nick box can be edited only while the change-nick box is checked.
            confAwaynick.Enabled = confAwaycnick.Checked;
        }

        /// <summary>
        ///     Toggles the away.
        /// </summary>
        public void ToggleAway()
        {
            // Master switch. When away is off, every editing control is disabled, including the
            // nick box. The early return skips ToggleAwayNick, so the nick box stays disabled
            // whatever confAwaycnick holds.
            if (!confUseaway.Checked)
            {
                confAutoaway.Enabled = false;
                confAutoback.Enabled = false;
                confAutoawaymin.Enabled = false;
                confNetworks.Enabled = false;
                confAwaynick.Enabled = false;
                confAwaynotc.Enabled = false;
                confAwaynotp.Enabled = false;
                confAwaynoth.Enabled = false;
                confAwaymsg.Enabled = false;
                confAwaycmds.Enabled = false;
                confAwayignore.Enabled = false;
                confBackcmds.Enabled = false;
                confBacknotc.Enabled = false;
                confAwaycnick.Enabled = false;
                confBackmsg.Enabled = false;
                button27.Enabled = false;
                button28.Enabled = false;
                button29.Enabled = false;
                button30.Enabled = false;
                button31.Enabled = false;
                button32.Enabled = false;
                return;
            }

            // Everything is enabled first, and ToggleAwayNick runs last. Calling it earlier would
            // have no effect, because the line setting confAwaynick.Enabled to true would override
            // its choice.
            confAutoaway.Enabled = true;
            confAutoback.Enabled = true;
            confAutoawaymin.Enabled = true;
            confNetworks.Enabled = true;
            confAwaynick.Enabled = true;
            confAwaynotc.Enabled = true;
            confAwaynotp.Enabled = true;
            confAwaynoth.Enabled = true;
            confAwaymsg.Enabled = true;
            confAwaycmds.Enabled = true;
            confAwayignore.Enabled = true;
            confBackcmds.Enabled = true;
            confBacknotc.Enabled = true;
            confAwaycnick.Enabled = true;
            confBackmsg.Enabled = true;
            button27.Enabled = true;
            button28.Enabled = true;
            button29.Enabled = true;
            button30.Enabled = true;
            button31.Enabled = true;
            button32.Enabled = true;

            ToggleAwayNick();
        }

        /// <summary>
        ///     Saves the away.
        /// </summary>
        /// <param name="index">The index.</param>
        public void SaveAway(int index)
        {
            // index is a position in confNetworks.Items, and an index out of range throws. The
            // selection handler checks the range before it calls this. An entry is created on
            // first save, named after the item's text.
            if (!awayItems.ContainsKey(confNetworks.Items[index].ToString()))
            {
                awayItems.Add(confNetworks.Items[index].ToString(), new AwayItems(confNetworks.Items[index].ToString()));
            }

            // Looked up only after the entry is known to exist, so the indexer cannot throw
            // KeyNotFoundException.
            AwayItems currentItem = awayItems[confNetworks.Items[index].ToString()];

            currentItem.AwayNick = confAwaynick.Text;
            currentItem.ShowAwayChannels = confAwaynotc.Checked;
            currentItem.ShowAwayPrivates = confAwaynotp.Checked;
            currentItem.ShowAwayHighlights = confAwaynoth.Checked;
            currentItem.AwayMessage = confAwaymsg.Text;
            currentItem.ShowBackchannels = confBacknotc.Checked;
            currentItem.ChangeNick = confAwaycnick.Checked;
            currentItem.BackMessage = confBackmsg.Text;

            // Each list is cleared and rebuilt from its combo box, so items removed in the UI are
            // removed from the entry too. Empty strings are skipped and duplicates are kept; for
            // example, items "a", "", "a" are stored as "a", "a".
            currentItem.AwayCommands.Clear();
            for (int i = 0; i < confAwaycmds.Items.Count; i++)
            {
                if (!string.IsNullOrEmpty(confAwaycmds.Items[i].ToString()))
                {
                    currentItem.AwayCommands.Add(confAwaycmds.Items[i].ToString());
                }
            }

            currentItem.AwayIgnores.Clear();
            for (int i = 0; i < confAwayignore.Items.Count; i++)
            {
                if (!string.IsNullOrEmpty(confAwayignore.Items[i].ToString()))
                {
                    currentItem.AwayIgnores.Add(confAwayignore.Items[i].ToString());
                }
            }

            currentItem.BackCommands.Clear();
            for (int i = 0; i < confBackcmds.Items.Count; i++)
            {
                if (!string.IsNullOrEmpty(confBackcmds.Items[i].ToString()))
                {
                    currentItem.BackCommands.Add(confBackcmds.Items[i].ToString());
                }
            }
        }

        #region Private Functions

        private void ConfNetworksSelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected. Returning here leaves the fields and
            // networkIndex untouched, so the shown network's edits are still saved on the next
            // real selection.
            if (confNetworks.SelectedIndex <= -1)
            {
                return;
            }

            // The new name is read before anything is saved or cleared. It is used later to look
            // up the entry to load.
            string networkname = confNetworks.Items[confNetworks.SelectedIndex].ToString();

            // Saves the network still shown before its fields are wiped. The range check skips the
            // save if the list shrank after networkIndex was recorded. For example, with
            // networkIndex 3 and only 2 items, the pending edits are dropped instead of throwing.
            if (networkIndex > -1 && networkIndex < confNetworks.Items.Count)
            {
                SaveAway(networkIndex);
            }

            // Updated only after the save, so the save above still targets the old network and the
            // next change saves into this one.
            networkIndex = confNetworks.SelectedIndex;

            // Resets every field, so a network with no entry shows blanks and not the previous
            // network's values. The lists must be emptied because LoadAway only appends.
            // Unchecking confAwaycnick also raises its CheckedChanged, which disables the nick box
            // when the value changes.
            confAwaycmds.Items.Clear();
            confAwayignore.Items.Clear();
            confBackcmds.Items.Clear();
            confAwaynick.Text = string.Empty;
            confAwaynotc.Checked = false;
            confAwaynotp.Checked = false;
            confAwaynoth.Checked = false;
            confAwaymsg.Text = string.Empty;
            confBacknotc.Checked = false;
            confAwaycnick.Checked = false;
            confBackmsg.Text = string.Empty;

            // Networks with no saved entry keep the blank defaults set just above.
            if (awayItems.ContainsKey(networkname))
            {
                LoadAway(networkname);
            }
        }

        /// <summary>
        /// Expects an entry for network to exist, since the indexer throws otherwise. It also
        /// expects the lists to be emptied already, because it only adds to them.
        /// </summary>
        private void LoadAway(string network)
        {
            // load away settings from network
            AwayItems currentItem = awayItems[network];
            confAwaynick.Text = currentItem.AwayNick;
            confAwaynotc.Checked = currentItem.ShowAwayChannels;
            confAwaynotp.Checked = currentItem.ShowAwayPrivates;
            confAwaynoth.Checked = currentItem.ShowAwayHighlights;
            confAwaymsg.Text = currentItem.AwayMessage;
            confBacknotc.Checked = currentItem.ShowBackchannels;
            confAwaycnick.Checked = currentItem.ChangeNick;
            confBackmsg.Text = currentItem.BackMessage;

            // Items are added in stored order, so the list looks the same as it did when saved.
            for (int i = 0; i < currentItem.AwayCommands.Count; i++)
            {
                confAwaycmds.Items.Add(currentItem.AwayCommands[i]);
            }

            for (int i = 0; i < currentItem.AwayIgnores.Count; i++)
            {
                confAwayignore.Items.Add(currentItem.AwayIgnores[i]);
            }

            for (int i = 0; i < currentItem.BackCommands.Count; i++)
            {
                confBackcmds.Items.Add(currentItem.BackCommands[i]);
            }

            // Brings the nick box's Enabled state into line with the loaded ChangeNick value. This
            // matters when Checked did not change and so raised no event.
            ToggleAwayNick();
        }

        private void ConfUseawayCheckedChanged(object sender, EventArgs e)
        {
            // Runs whenever the master away box changes, including when it is set from code.
            ToggleAway();
        }

        private void ConfAwaycnickCheckedChanged(object sender, EventArgs e)
        {
            ToggleAwayNick();
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is guarded against null. It is disposed only when Dispose is called with
            // disposing set to true.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Each add and remove button's Tag is set to its combo box here.
        /// SuspendLayout and BeginInit are paired with ResumeLayout and EndInit at the end, so
        /// layout runs once. confAutoawaymin keeps NumericUpDown's default range of 0 to 100.
        /// Labels have zero width until the constructor gives them text, and AutoSize then sizes
        /// them.
        /// </summary>
        private void InitializeComponent()
        {
            groupBox29 = new GroupBox();
            confAutoback = new CheckBox();
            linkLabel10 = new LinkLabel();
            linkLabel9 = new LinkLabel();
            confAwaycnick = new CheckBox();
            confBacknotc = new CheckBox();
            confBackmsg = new TextBox();
            label149 = new Label();
            button32 = new Button();
            confBackcmds = new ComboBox();
            button31 = new Button();
            label148 = new Label();
            label147 = new Label();
            button30 = new Button();
            confAwayignore = new ComboBox();
            button29 = new Button();
            label146 = new Label();
            button28 = new Button();
            confAwaycmds = new ComboBox();
            button27 = new Button();
            label145 = new Label();
            confAwaymsg = new TextBox();
            label143 = new Label();
            confAwaynoth = new CheckBox();
            confAwaynotp = new CheckBox();
            confAwaynotc = new CheckBox();
            confAwaynick = new TextBox();
            label141 = new Label();
            confNetworks = new ComboBox();
            label140 = new Label();
            confAutoawaymin = new NumericUpDown();
            confAutoaway = new CheckBox();
            label139 = new Label();
            label138 = new Label();
            confUseaway = new CheckBox();
            groupBox29.SuspendLayout();
            ((ISupportInitialize)confAutoawaymin).BeginInit();
            SuspendLayout();
            // 
            // groupBox29
            // 
            groupBox29.Controls.Add(confAutoback);
            groupBox29.Controls.Add(linkLabel10);
            groupBox29.Controls.Add(linkLabel9);
            groupBox29.Controls.Add(confAwaycnick);
            groupBox29.Controls.Add(confBacknotc);
            groupBox29.Controls.Add(confBackmsg);
            groupBox29.Controls.Add(label149);
            groupBox29.Controls.Add(button32);
            groupBox29.Controls.Add(button31);
            groupBox29.Controls.Add(confBackcmds);
            groupBox29.Controls.Add(label148);
            groupBox29.Controls.Add(label147);
            groupBox29.Controls.Add(button30);
            groupBox29.Controls.Add(button29);
            groupBox29.Controls.Add(label146);
            groupBox29.Controls.Add(confAwayignore);
            groupBox29.Controls.Add(button28);
            groupBox29.Controls.Add(button27);
            groupBox29.Controls.Add(confAwaycmds);
            groupBox29.Controls.Add(label145);
            groupBox29.Controls.Add(confAwaymsg);
            groupBox29.Controls.Add(label143);
            groupBox29.Controls.Add(confAwaynoth);
            groupBox29.Controls.Add(confAwaynotp);
            groupBox29.Controls.Add(confAwaynotc);
            groupBox29.Controls.Add(confAwaynick);
            groupBox29.Controls.Add(label141);
            groupBox29.Controls.Add(confNetworks);
            groupBox29.Controls.Add(label140);
            groupBox29.Controls.Add(confAutoawaymin);
            groupBox29.Controls.Add(confAutoaway);
            groupBox29.Controls.Add(label139);
            groupBox29.Controls.Add(label138);
            groupBox29.Controls.Add(confUseaway);
            groupBox29.Dock = DockStyle.Fill;
            groupBox29.Location = new Point(0, 0);
            groupBox29.Name = "groupBox29";
            groupBox29.Size = new Size(413, 508);
            groupBox29.TabIndex = 1;
            groupBox29.TabStop = false;
            // 
            // confAutoback
            // 
            confAutoback.AutoSize = true;
            confAutoback.Location = new Point(9, 37);
            confAutoback.Name = "confAutoback";
            confAutoback.Size = new Size(15, 14);
            confAutoback.TabIndex = 37;
            confAutoback.UseVisualStyleBackColor = true;
            // 
            // linkLabel10
            // 
            linkLabel10.AutoSize = true;
            linkLabel10.Location = new Point(280, 450);
            linkLabel10.Name = "linkLabel10";
            linkLabel10.Size = new Size(0, 13);
            linkLabel10.TabIndex = 36;
            // 
            // linkLabel9
            // 
            linkLabel9.AutoSize = true;
            linkLabel9.Location = new Point(280, 134);
            linkLabel9.Name = "linkLabel9";
            linkLabel9.Size = new Size(0, 13);
            linkLabel9.TabIndex = 35;
            // 
            // confAwaycnick
            // 
            confAwaycnick.AutoSize = true;
            confAwaycnick.Location = new Point(74, 89);
            confAwaycnick.Name = "confAwaycnick";
            confAwaycnick.Size = new Size(15, 14);
            confAwaycnick.TabIndex = 34;
            confAwaycnick.UseVisualStyleBackColor = true;
            // 
            // confBacknotc
            // 
            confBacknotc.AutoSize = true;
            confBacknotc.Location = new Point(10, 427);
            confBacknotc.Name = "confBacknotc";
            confBacknotc.Size = new Size(15, 14);
            confBacknotc.TabIndex = 33;
            confBacknotc.UseVisualStyleBackColor = true;
            // 
            // confBackmsg
            // 
            confBackmsg.Location = new Point(9, 468);
            confBackmsg.Name = "confBackmsg";
            confBackmsg.Size = new Size(397, 20);
            confBackmsg.TabIndex = 31;
            // 
            // label149
            // 
            label149.AutoSize = true;
            label149.Location = new Point(7, 449);
            label149.Name = "label149";
            label149.Size = new Size(0, 13);
            label149.TabIndex = 29;
            // 
            // button32
            // 
            button32.Location = new Point(132, 350);
            button32.Name = "button32";
            button32.Size = new Size(75, 23);
            button32.TabIndex = 28;
            button32.Tag = confBackcmds;
            button32.UseVisualStyleBackColor = true;
            // 
            // confBackcmds
            // 
            confBackcmds.DropDownStyle = ComboBoxStyle.Simple;
            confBackcmds.FormattingEnabled = true;
            confBackcmds.Location = new Point(9, 326);
            confBackcmds.Name = "confBackcmds";
            confBackcmds.Size = new Size(121, 98);
            confBackcmds.TabIndex = 26;
            // 
            // button31
            // 
            button31.AutoSize = true;
            button31.Location = new Point(132, 326);
            button31.Name = "button31";
            button31.Size = new Size(75, 24);
            button31.TabIndex = 27;
            button31.Tag = confBackcmds;
            button31.UseVisualStyleBackColor = true;
            // 
            // label148
            // 
            label148.AutoSize = true;
            label148.Location = new Point(7, 115);
            label148.Name = "label148";
            label148.Size = new Size(0, 13);
            label148.TabIndex = 25;
            // 
            // label147
            // 
            label147.AutoSize = true;
            label147.Location = new Point(8, 310);
            label147.Name = "label147";
            label147.Size = new Size(0, 13);
            label147.TabIndex = 24;
            // 
            // button30
            // 
            button30.Location = new Point(331, 217);
            button30.Name = "button30";
            button30.Size = new Size(75, 23);
            button30.TabIndex = 23;
            button30.Tag = confAwayignore;
            button30.UseVisualStyleBackColor = true;
            // 
            // confAwayignore
            // 
            confAwayignore.DropDownStyle = ComboBoxStyle.Simple;
            confAwayignore.FormattingEnabled = true;
            confAwayignore.Location = new Point(210, 194);
            confAwayignore.Name = "confAwayignore";
            confAwayignore.Size = new Size(121, 98);
            confAwayignore.TabIndex = 20;
            // 
            // button29
            // 
            button29.AutoSize = true;
            button29.Location = new Point(331, 193);
            button29.Name = "button29";
            button29.Size = new Size(75, 24);
            button29.TabIndex = 22;
            button29.Tag = confAwayignore;
            button29.UseVisualStyleBackColor = true;
            // 
            // label146
            // 
            label146.AutoSize = true;
            label146.Location = new Point(207, 178);
            label146.Name = "label146";
            label146.Size = new Size(0, 13);
            label146.TabIndex = 21;
            // 
            // button28
            // 
            button28.Location = new Point(132, 216);
            button28.Name = "button28";
            button28.Size = new Size(75, 23);
            button28.TabIndex = 19;
            button28.Tag = confAwaycmds;
            button28.UseVisualStyleBackColor = true;
            // 
            // confAwaycmds
            // 
            confAwaycmds.DropDownStyle = ComboBoxStyle.Simple;
            confAwaycmds.FormattingEnabled = true;
            confAwaycmds.Location = new Point(9, 193);
            confAwaycmds.Name = "confAwaycmds";
            confAwaycmds.Size = new Size(121, 98);
            confAwaycmds.TabIndex = 17;
            // 
            // button27
            // 
            button27.AutoSize = true;
            button27.Location = new Point(132, 192);
            button27.Name = "button27";
            button27.Size = new Size(75, 24);
            button27.TabIndex = 18;
            button27.Tag = confAwaycmds;
            button27.UseVisualStyleBackColor = true;
            // 
            // label145
            // 
            label145.AutoSize = true;
            label145.Location = new Point(7, 178);
            label145.Name = "label145";
            label145.Size = new Size(0, 13);
            label145.TabIndex = 16;
            // 
            // confAwaymsg
            // 
            confAwaymsg.Location = new Point(9, 152);
            confAwaymsg.Name = "confAwaymsg";
            confAwaymsg.Size = new Size(397, 20);
            confAwaymsg.TabIndex = 14;
            // 
            // label143
            // 
            label143.AutoSize = true;
            label143.Location = new Point(7, 134);
            label143.Name = "label143";
            label143.Size = new Size(0, 13);
            label143.TabIndex = 13;
            // 
            // confAwaynoth
            // 
            confAwaynoth.AutoSize = true;
            confAwaynoth.Location = new Point(281, 115);
            confAwaynoth.Name = "confAwaynoth";
            confAwaynoth.Size = new Size(15, 14);
            confAwaynoth.TabIndex = 12;
            confAwaynoth.UseVisualStyleBackColor = true;
            // 
            // confAwaynotp
            // 
            confAwaynotp.AutoSize = true;
            confAwaynotp.Location = new Point(189, 114);
            confAwaynotp.Name = "confAwaynotp";
            confAwaynotp.Size = new Size(15, 14);
            confAwaynotp.TabIndex = 11;
            confAwaynotp.UseVisualStyleBackColor = true;
            // 
            // confAwaynotc
            // 
            confAwaynotc.AutoSize = true;
            confAwaynotc.Location = new Point(122, 114);
            confAwaynotc.Name = "confAwaynotc";
            confAwaynotc.Size = new Size(15, 14);
            confAwaynotc.TabIndex = 10;
            confAwaynotc.UseVisualStyleBackColor = true;
            // 
            // confAwaynick
            // 
            confAwaynick.Location = new Point(175, 87);
            confAwaynick.Name = "confAwaynick";
            confAwaynick.Size = new Size(118, 20);
            confAwaynick.TabIndex = 9;
            // 
            // label141
            // 
            label141.AutoSize = true;
            label141.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            label141.Location = new Point(5, 63);
            label141.Name = "label141";
            label141.Size = new Size(0, 13);
            label141.TabIndex = 7;
            // 
            // confNetworks
            // 
            confNetworks.FormattingEnabled = true;
            confNetworks.Location = new Point(84, 59);
            confNetworks.Name = "confNetworks";
            confNetworks.Size = new Size(121, 21);
            confNetworks.TabIndex = 6;
            // 
            // label140
            // 
            label140.AutoSize = true;
            label140.Location = new Point(307, 18);
            label140.Name = "label140";
            label140.Size = new Size(0, 13);
            label140.TabIndex = 5;
            // 
            // confAutoawaymin
            // 
            confAutoawaymin.Location = new Point(256, 15);
            confAutoawaymin.Name = "confAutoawaymin";
            confAutoawaymin.Size = new Size(46, 20);
            confAutoawaymin.TabIndex = 4;
            // 
            // confAutoaway
            // 
            confAutoaway.AutoSize = true;
            confAutoaway.Location = new Point(96, 17);
            confAutoaway.Name = "confAutoaway";
            confAutoaway.Size = new Size(15, 14);
            confAutoaway.TabIndex = 3;
            confAutoaway.UseVisualStyleBackColor = true;
            // 
            // label139
            // 
            label139.AutoSize = true;
            label139.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            label139.Location = new Point(7, 291);
            label139.Name = "label139";
            label139.Size = new Size(0, 13);
            label139.TabIndex = 2;
            // 
            // label138
            // 
            label138.AutoSize = true;
            label138.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            label138.Location = new Point(6, 90);
            label138.Name = "label138";
            label138.Size = new Size(0, 13);
            label138.TabIndex = 1;
            // 
            // confUseaway
            // 
            confUseaway.AutoSize = true;
            confUseaway.Location = new Point(9, 17);
            confUseaway.Name = "confUseaway";
            confUseaway.Size = new Size(15, 14);
            confUseaway.TabIndex = 0;
            confUseaway.UseVisualStyleBackColor = true;
            // 
            // Away
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(groupBox29);
            Margin = new Padding(0);
            Name = "Away";
            Size = new Size(413, 508);
            groupBox29.ResumeLayout(false);
            groupBox29.PerformLayout();
            ((ISupportInitialize)confAutoawaymin).EndInit();
            ResumeLayout(false);
        }

        #endregion
    }
}
