/*
 * Edits the away settings: a few global flags plus one set of away options per network, with
 * "Other Networks" as the fallback entry. LoadCurrent copies the stored items into the awayItems
 * dictionary and fills the network combo box. The per-network controls show only one entry at a
 * time: changing the combo selection writes the controls back into the dictionary for the previous
 * index, then loads the new one. Save flushes the current selection and turns everything into an
 * [Away] and an [AwayItems] text section with '¦'-separated fields. "Other Networks" is stored
 * under that literal English name but keyed and shown under the localized Language.OtherNetworks
 * label.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;

namespace ZensaLix.GUI.OptionPanels {
    /// <inheritdoc />
    internal sealed partial class Away : OptionsControl {
        /// <summary>
        /// Working copies of the per-network settings, keyed by the exact text of the matching
        /// confNetworks item. LoadCurrent builds new AwayItems objects with their own lists, so
        /// edits here go into these copies rather than the entries of IRC.Away.Away.Items.
        /// </summary>
        private readonly Dictionary<string, IRC.Away.AwayItems> awayItems = new Dictionary<string, IRC.Away.AwayItems>();
        /// <summary>
        /// Index in confNetworks of the entry the controls currently hold. At -1, the first
        /// selection change has nothing to save back.
        /// </summary>
        private int networkIndex = -1;

        /// <summary>
        /// The designer layout is built first, then labels are localized, handlers are attached,
        /// and Reset sets defaults and enabled states.
        /// </summary>
        internal Away() {
            InitializeComponent();

            Name = "panel19";
            linkLabel10.Text = Language.ShowDateTimeVariables;
            linkLabel9.Text = Language.ShowDateTimeVariables;
            label149.Text = $@"{Language.BackMessage}:";
            button32.Text = Language.Remove;
            button31.Text = Language.Add;
            label148.Text = $@"{Language.NotifyYouAreAwayIn}:";
            label147.Text = $@"{Language.RunCommands}:";
            button30.Text = Language.Remove;
            button29.Text = Language.Add;
            label146.Text = $@"{Language.DisableAwayInChannelsUsers}:";
            button28.Text = Language.Remove;
            button27.Text = Language.Add;
            label145.Text = $@"{Language.RunCommands}:";
            label143.Text = $@"{Language.AwayMessage}:";
            label141.Text = $@"{Language.SettingsFor}:";
            label140.Text = Language.MinutesIdle;
            groupBox1.Text = Language.Away;
            groupBox3.Text = $@"{Language.OnBack}:";
            groupBox2.Text = $@"{Language.OnAway}:";
            autoAway.Text = $@"{Language.AutomaticallySetAwayAfter}:";
            autoBack.Text = Language.AutomaticallySetBackWhenSendingMessages;
            awayChangeNick.Text = $@"{Language.ChangeNickTo}:";
            backNotifyChannel.Text = $@"{Language.NotifyYouAreBackInChannels}:";
            awayNotifyHighlight.Text = Language.HighlightedMessages;
            awayNotifyQuery.Text = Language.PrivateMessages.ToLower();
            awayNotifyChannel.Text = Language.Channels;
            useAway.Text = Language.EnableAway;
            awayGlobal.Text = Language.UseGlobalSettings;

            // awayGlobal's CheckedChanged handler is not attached here because InitializeComponent
            // already attaches it.
            awayChangeNick.CheckedChanged += AwayChangeNickCheckedChanged;
            useAway.CheckedChanged += UseAwayCheckedChanged;
            confNetworks.SelectedIndexChanged += ConfNetworksSelectedIndexChanged;
            // Three lists share the same Add and Remove handlers. InitializeComponent sets each
            // button's Tag to its list: 27/28 for confAwaycmds, 29/30 for confAwayignore, and
            // 31/32 for confBackcmds.
            button27.Click += ComboButton.CombobuttonAdd;
            button29.Click += ComboButton.CombobuttonAdd;
            button31.Click += ComboButton.CombobuttonAdd;
            button32.Click += ComboButton.CombobuttonRemove;
            button30.Click += ComboButton.CombobuttonRemove;
            button28.Click += ComboButton.CombobuttonRemove;
            linkLabel9.LinkClicked += Utils.Date.ShowTimeVariables;
            linkLabel10.LinkClicked += Utils.Date.ShowTimeVariables;

            Reset();
        }

        /// <inheritdoc />
        internal override string Url => "Away_Options";

        /// <inheritdoc />
        internal override void Reset() {
            // Restores the defaults for every control. autoAwayMin's designer Minimum is 1, so the
            // default of 10 is within range.
            useAway.Checked = false;
            autoAway.Checked = false;
            autoBack.Checked = false;
            autoAwayMin.Value = 10;
            awayNick.Text = Resources.DefaultAwayNick;
            awayNotifyChannel.Checked = false;
            awayNotifyQuery.Checked = false;
            awayNotifyHighlight.Checked = false;
            awayMessage.Text = string.Empty;

            backNotifyChannel.Checked = false;
            awayChangeNick.Checked = false;
            backMessage.Text = string.Empty;
            awayGlobal.Checked = true;

            // Leaves only the "Other Networks" entry. Setting SelectedIndex to 0 runs
            // ConfNetworksSelectedIndexChanged. In the constructor networkIndex is still -1, so
            // nothing is saved, and awayItems is empty, so nothing is loaded. ToggleAway then
            // disables the controls because useAway is unchecked.
            awayItems.Clear();
            confNetworks.Items.Clear();
            confNetworks.Items.Add(Language.OtherNetworks);
            useAway.Checked = false;
            confNetworks.SelectedIndex = 0;
            ToggleAway();
        }

        /// <inheritdoc />
        internal override void LoadCurrent() {
            // Fills the controls from the live IRC.Away.Away settings and rebuilds the list of
            // networks to choose from.
            useAway.Checked = IRC.Away.Away.UseAway;
            autoAway.Checked = IRC.Away.Away.UseAutoAway;
            autoBack.Checked = IRC.Away.Away.UseAutoBack;

            // If assigning the stored minutes throws, for example because the value is outside the
            // control's Minimum..Maximum, the exception is ignored and the control keeps its
            // previous value.
            try {
                autoAwayMin.Value = IRC.Away.Away.AutoAwayMin;
            }
            catch { }

            //---Starting to load in
            awayItems.Clear();
            // Any stored key equal to "Other Networks", ignoring case, is renamed to the localized
            // label so it matches combo entry 0. Save performs the reverse mapping.
            foreach (var item in IRC.Away.Away.Items) {
                var newKey = Strings.Compare(item.Key, "Other Networks", true)
                    ? Language.OtherNetworks
                    : item.Key;

                //---Base new away items
                var ai = new IRC.Away.AwayItems(newKey) {
                    ChangeNick = item.Value.ChangeNick,
                    Nick = item.Value.Nick,
                    AwayMessage = item.Value.AwayMessage,
                    BackMessage = item.Value.BackMessage,
                    AwayNick = item.Value.AwayNick,
                    ShowAwayChannels = item.Value.ShowAwayChannels,
                    ShowAwayHighlights = item.Value.ShowAwayHighlights,
                    ShowAwayPrivates = item.Value.ShowAwayPrivates,
                    ShowBackchannels = item.Value.ShowBackchannels,
                    UseGlobal = item.Value.UseGlobal
                };

                //---Doing the commands
                for (var i = 0; i < item.Value.AwayCommands.Count; i++) { ai.AwayCommands.Add(item.Value.AwayCommands[i]); }
                // Lists are copied one element at a time into the new item's lists, so adding to
                // or clearing the working copy leaves the stored item's lists untouched.
                for (var i = 0; i < item.Value.AwayIgnores.Count; i++) { ai.AwayIgnores.Add(item.Value.AwayIgnores[i]); }
                for (var i = 0; i < item.Value.BackCommands.Count; i++) { ai.BackCommands.Add(item.Value.BackCommands[i]); }

                //---Saving new away item
                awayItems[newKey] = ai;
            }

            // The combo order is: "Other Networks" first, then dictionary keys not already listed
            // and not blank, then the network of every known server not yet present. Example: keys
            // {Other Networks, NetA} and servers on NetA and NetB give [Other Networks, NetA,
            // NetB].
            confNetworks.Items.Clear();
            confNetworks.Items.Add(Language.OtherNetworks);
            foreach (var item in awayItems.Keys)
                if (!confNetworks.Items.Contains(item) && !string.IsNullOrEmpty(item.Trim()))
                    confNetworks.Items.Add(item);
            // Networks added here from the servers may have no entry in awayItems. Selecting one
            // clears the lists and loads nothing until SaveAway creates its entry.
            foreach (var item in Options.Options.MainForm.IrcCore.Servers.Values)
                if (!confNetworks.Items.Contains(item.Network))
                    confNetworks.Items.Add(item.Network);

            // The "Other Networks" values are loaded before the selection is set. When setting
            // index 0 makes the handler save the previous index, the controls then already hold
            // freshly loaded values. The handler then clears the lists and loads the entry again.
            LoadAway(Language.OtherNetworks);
            confNetworks.SelectedIndex = 0;

            ToggleAway();
        }

        /// <inheritdoc />
        internal override string Save() {
            // Writes the currently shown network back into awayItems so edits made since the last
            // selection change are included.
            if (confNetworks.SelectedIndex > -1) SaveAway(confNetworks.SelectedIndex);

            var str = new System.Text.StringBuilder();
            // Booleans are appended through StringBuilder.Append(bool), so they appear as True or
            // False. A blank line ends each section.
            str.Append("[Away]");
            str.Append(Environment.NewLine);

            str.Append("AutoAway=");
            str.Append(autoAway.Checked);
            str.Append(Environment.NewLine);

            str.Append("AutoBack=");
            str.Append(autoBack.Checked);
            str.Append(Environment.NewLine);

            str.Append("AutoAwayMin=");
            str.Append(autoAwayMin.Value);
            str.Append(Environment.NewLine);

            str.Append("UseAway=");
            str.Append(useAway.Checked);
            str.Append(Environment.NewLine);
            str.Append(Environment.NewLine);

            str.Append("[AwayItems]");
            str.Append(Environment.NewLine);

            // A single counter runs across all items, so keys are n0, n1, ... with no repeats in
            // the section. Each AwayNetwork line is followed by that network's AwayCmd, AwayIgnore
            // and BackCmd lines. Example: two away commands and one back command give
            // n0=AwayNetwork, n1 and n2=AwayCmd, n3=BackCmd, and the next network starts at n4.
            var counter = 0;
            foreach (var item in awayItems.Keys) {
                var ai = awayItems[item];
                // The field order after the tag is name, UseGlobal, ShowAwayChannels,
                // ShowAwayPrivates, ShowAwayHighlights, ShowBackchannels, ChangeNick, AwayNick,
                // AwayMessage, BackMessage. A reader splitting on '¦' must use the same order.
                str.Append("n" + counter + "=AwayNetwork");
                str.Append('¦');
                // The localized label is written back as the literal "Other Networks", so the
                // saved key does not depend on the UI language.
                str.Append(Strings.Compare(item, Language.OtherNetworks, true) ? "Other Networks" : item);
                str.Append('¦');
                str.Append(ai.UseGlobal);
                str.Append('¦');
                str.Append(ai.ShowAwayChannels);
                str.Append('¦');
                str.Append(ai.ShowAwayPrivates);
                str.Append('¦');
                str.Append(ai.ShowAwayHighlights);
                str.Append('¦');
                str.Append(ai.ShowBackchannels);
                str.Append('¦');
                str.Append(ai.ChangeNick);
                str.Append('¦');
                str.Append(ai.AwayNick);
                str.Append('¦');
                str.Append(ai.AwayMessage);
                str.Append('¦');
                str.Append(ai.BackMessage);
                str.Append(Environment.NewLine);
                counter++;
                for (var i = 0; i < ai.AwayCommands.Count; i++) {
                    str.Append("n" + counter + "=AwayCmd");
                    str.Append('¦');
                    str.Append(ai.AwayCommands[i]);
                    str.Append(Environment.NewLine);
                    counter++;
                }
                for (var i = 0; i < ai.AwayIgnores.Count; i++) {
                    str.Append("n" + counter + "=AwayIgnore");
                    str.Append('¦');
                    str.Append(ai.AwayIgnores[i]);
                    str.Append(Environment.NewLine);
                    counter++;
                }
                for (var i = 0; i < ai.BackCommands.Count; i++) {
                    str.Append("n" + counter + "=BackCmd");
                    str.Append('¦');
                    str.Append(ai.BackCommands[i]);
                    str.Append(Environment.NewLine);
                    counter++;
                }
            }
            
            str.Append(Environment.NewLine);
            return str.ToString();
        }

        /// <summary>
        /// When away is off, every option control and list button is disabled. When it is on, all
        /// are enabled first, and then ToggleAwayNick makes awayNick follow the change-nick
        /// checkbox.
        /// </summary>
        private void ToggleAway() {
            if (!useAway.Checked) {
                autoAway.Enabled = false;
                autoBack.Enabled = false;
                autoAwayMin.Enabled = false;
                confNetworks.Enabled = false;
                awayNick.Enabled = false;
                awayNotifyChannel.Enabled = false;
                awayNotifyQuery.Enabled = false;
                awayNotifyHighlight.Enabled = false;
                awayMessage.Enabled = false;
                confAwaycmds.Enabled = false;
                confAwayignore.Enabled = false;
                confBackcmds.Enabled = false;

                backNotifyChannel.Enabled = false;
                awayChangeNick.Enabled = false;
                backMessage.Enabled = false;


                button27.Enabled = false;
                button28.Enabled = false;
                button29.Enabled = false;
                button30.Enabled = false;
                button31.Enabled = false;
                button32.Enabled = false;
                return;
            }

            autoAway.Enabled = true;
            autoBack.Enabled = true;
            autoAwayMin.Enabled = true;
            confNetworks.Enabled = true;
            awayNick.Enabled = true;
            awayNotifyChannel.Enabled = true;
            awayNotifyQuery.Enabled = true;
            awayNotifyHighlight.Enabled = true;
            awayMessage.Enabled = true;
            confAwaycmds.Enabled = true;
            confAwayignore.Enabled = true;
            confBackcmds.Enabled = true;

            backNotifyChannel.Enabled = true;
            awayChangeNick.Enabled = true;
            backMessage.Enabled = true;


            button27.Enabled = true;
            button28.Enabled = true;
            button29.Enabled = true;
            button30.Enabled = true;
            button31.Enabled = true;
            button32.Enabled = true;

            ToggleAwayNick();
        }

        /// <summary>
        /// Stores the controls into the item keyed by the combo text at index, creating the item if
        /// it is missing. The lists are rebuilt from the list boxes, and empty strings are skipped.
        /// </summary>
        private void SaveAway(int index) {
            if (!awayItems.ContainsKey(confNetworks.Items[index].ToString()))
                awayItems.Add(confNetworks.Items[index].ToString(), new IRC.Away.AwayItems(confNetworks.Items[index].ToString()));

            var ai = awayItems[confNetworks.Items[index].ToString()];
            ai.AwayNick = awayNick.Text;
            ai.ShowAwayChannels = awayNotifyChannel.Checked;
            ai.ShowAwayPrivates = awayNotifyQuery.Checked;
            ai.ShowAwayHighlights = awayNotifyHighlight.Checked;
            ai.AwayMessage = awayMessage.Text;
            ai.ShowBackchannels = backNotifyChannel.Checked;
            ai.ChangeNick = awayChangeNick.Checked;
            ai.BackMessage = backMessage.Text;
            // The "Other Networks" entry always gets UseGlobal true, whatever awayGlobal shows.
            // Any other network takes the checkbox value: NetA with awayGlobal unchecked stores
            // false.
            ai.UseGlobal = Strings.Compare(ai.Network, Language.OtherNetworks, true) || awayGlobal.Checked;

            ai.AwayCommands.Clear();
            for (var i = 0; i < confAwaycmds.Items.Count; i++) if (!string.IsNullOrEmpty(confAwaycmds.Items[i].ToString())) ai.AwayCommands.Add(confAwaycmds.Items[i].ToString());

            ai.AwayIgnores.Clear();
            for (var i = 0; i < confAwayignore.Items.Count; i++) if (!string.IsNullOrEmpty(confAwayignore.Items[i].ToString())) ai.AwayIgnores.Add(confAwayignore.Items[i].ToString());

            ai.BackCommands.Clear();
            for (var i = 0; i < confBackcmds.Items.Count; i++) if (!string.IsNullOrEmpty(confBackcmds.Items[i].ToString())) ai.BackCommands.Add(confBackcmds.Items[i].ToString());
        }

        /// <summary>
        /// awayNick can be edited only while awayChangeNick is checked.
        /// </summary>
        private void ToggleAwayNick() {
            awayNick.Enabled = awayChangeNick.Checked;
        }

        /// <summary>
        /// Fires when switching the networks on the away options page, loads the away options for the selected network into memory
        /// </summary>
        private void ConfNetworksSelectedIndexChanged(object sender, EventArgs e) {
            // SelectedIndex is -1 after the items are cleared, and then there is nothing to save
            // or load.
            if (confNetworks.SelectedIndex <= -1) return;
            var newKey = confNetworks.Items[confNetworks.SelectedIndex].ToString();
            //---Disable global setting when we're loading other networks
            awayGlobal.Enabled = !Strings.Compare(newKey, Language.OtherNetworks, true);

            // The range check skips the save when the combo list has been rebuilt with fewer items
            // than the stored index.
            if (networkIndex > -1 && networkIndex < confNetworks.Items.Count) SaveAway(networkIndex);

            networkIndex = confNetworks.SelectedIndex;

            // The lists are cleared even when newKey has no stored item. Such a network keeps the
            // previous network's scalar values, and the next SaveAway stores them under its own
            // key.
            confAwaycmds.Items.Clear();
            confAwayignore.Items.Clear();
            confBackcmds.Items.Clear();

            if (awayItems.ContainsKey(newKey)) LoadAway(newKey);
        }

        /// <summary>
        /// Does nothing for an unknown network. The list items are appended, so callers clear the
        /// lists first.
        /// </summary>
        private void LoadAway(string network) {
            if (!awayItems.ContainsKey(network)) return;

            var ai = awayItems[network];
            awayNick.Text = ai.AwayNick;
            awayNotifyChannel.Checked = ai.ShowAwayChannels;
            awayNotifyQuery.Checked = ai.ShowAwayPrivates;
            awayNotifyHighlight.Checked = ai.ShowAwayHighlights;
            awayMessage.Text = ai.AwayMessage;
            backNotifyChannel.Checked = ai.ShowBackchannels;
            awayChangeNick.Checked = ai.ChangeNick;
            backMessage.Text = ai.BackMessage;
            awayGlobal.Checked = ai.UseGlobal;

            // Called directly because setting Checked raises CheckedChanged only when the value
            // changes. The call also picks up the awayGlobal.Enabled value the caller has just
            // set.
            ConfAwayGlobalCheckedChanged(this, EventArgs.Empty);

            for (var i = 0; i < ai.AwayCommands.Count; i++) confAwaycmds.Items.Add(ai.AwayCommands[i]);
            for (var i = 0; i < ai.AwayIgnores.Count; i++) confAwayignore.Items.Add(ai.AwayIgnores[i]);
            for (var i = 0; i < ai.BackCommands.Count; i++) confBackcmds.Items.Add(ai.BackCommands[i]);

            // Runs last, so awayNick's enabled state follows awayChangeNick and replaces the state
            // set by ConfAwayGlobalCheckedChanged.
            ToggleAwayNick();
        }

        /// <summary>
        /// Fires when enabling/disabling away. Toggles it all
        /// </summary>
        private void UseAwayCheckedChanged(object sender, EventArgs e) {
            ToggleAway();
        }

        /// <summary>
        /// Enables or disables away nick-text entry box when clicking on the change nick checkbox on the away options page
        /// </summary>
        private void AwayChangeNickCheckedChanged(object sender, EventArgs e) {
            ToggleAwayNick();
        }

        /// <summary>
        /// Each per-network control is enabled when awayGlobal is unchecked or disabled. For the
        /// fallback entry (disabled) the controls are enabled; for a network with awayGlobal
        /// checked they are disabled.
        /// </summary>
        private void ConfAwayGlobalCheckedChanged(object sender, EventArgs e) {
            awayNick.Enabled = !awayGlobal.Checked || !awayGlobal.Enabled;
            awayNotifyChannel.Enabled = !awayGlobal.Checked || !awayGlobal.Enabled;
            awayNotifyQuery.Enabled = !awayGlobal.Checked || !awayGlobal.Enabled;
            awayNotifyHighlight.Enabled = !awayGlobal.Checked || !awayGlobal.Enabled;
            awayMessage.Enabled = !awayGlobal.Checked || !awayGlobal.Enabled;
            confAwaycmds.Enabled = !awayGlobal.Checked || !awayGlobal.Enabled;
            confAwayignore.Enabled = !awayGlobal.Checked || !awayGlobal.Enabled;
            confBackcmds.Enabled = !awayGlobal.Checked || !awayGlobal.Enabled;

            backNotifyChannel.Enabled = !awayGlobal.Checked || !awayGlobal.Enabled;
            awayChangeNick.Enabled = !awayGlobal.Checked || !awayGlobal.Enabled;
            backMessage.Enabled = !awayGlobal.Checked || !awayGlobal.Enabled;

            button27.Enabled = !awayGlobal.Checked || !awayGlobal.Enabled;
            button28.Enabled = !awayGlobal.Checked || !awayGlobal.Enabled;
            button29.Enabled = !awayGlobal.Checked || !awayGlobal.Enabled;
            button30.Enabled = !awayGlobal.Checked || !awayGlobal.Enabled;
            button31.Enabled = !awayGlobal.Checked || !awayGlobal.Enabled;
            button32.Enabled = !awayGlobal.Checked || !awayGlobal.Enabled;
        }

    }
}
