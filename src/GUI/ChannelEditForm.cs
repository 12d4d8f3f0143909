/*
 * Edits one channel's topic, its simple mode flags, its user limit and key, and four mask lists
 * that share one layout built in InitializeComponent. RefreshChannel copies the Channel object
 * into the controls under the loading flag. User edits reach the server only as raw TOPIC and MODE
 * lines from SaveClick, AddOrEditMask and RemoveMaskClick, while RequestList asks for list
 * contents. The selected tab index picks the entry in ListModes, maskLists, the channel's four
 * lists and IsSynced together, so all of them must keep the same order. Column widths and the sort
 * order live in options, and the sorter reads the sort option again at every comparison.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Channel editor of a channel window: its topic, its modes and its ban, except, invite and
    /// quiet lists. A list is asked from the server the first time its page is shown and on
    /// Refresh; the server's replies and mode changes call RefreshChannel. Masks are added and
    /// edited with AddEditMaskForm, optionally lifted again after some minutes. Save sends the
    /// topic and mode changes.
    /// </summary>
    internal sealed class ChannelEditForm : SavedWindow
    {
        /// <summary>
        /// The mask list letters, in page order.
        /// </summary>
        private static readonly string[] ListModes = { "b", "e", "I", "q" };

        private IContainer components;
        private Label topicLabel;
        private TextBox topic;
        private Label topicSetBy;
        private CustomCheckBox noExternalMessages;
        private CustomCheckBox onlyOpsSetTopic;
        private CustomCheckBox inviteOnly;
        private CustomCheckBox moderated;
        private CustomCheckBox isPrivate;
        private CustomCheckBox secret;
        private CustomCheckBox limit;
        private CustomNumeric limitValue;
        private CustomCheckBox key;
        private TextBoxFix keyValue;
        private TabControl tabControl1;
        /// <summary>
        /// One ListView per ListModes entry, created in InitializeComponent at the same index as
        /// the tab page that holds it.
        /// </summary>
        private ListView[] maskLists;
        private CustomButton addMask;
        private CustomButton editMask;
        private CustomButton removeMask;
        private CustomButton refreshMasks;
        private CustomButton saveButton;
        private CustomButton closeButton;

        private readonly FormWindow formWindow;
        /// <summary>
        /// Set when the user types in the topic box. While it is set, RefreshChannel leaves the box
        /// alone, so a server update cannot overwrite an unsaved edit. SaveClick clears it.
        /// </summary>
        private bool topicModified;
        /// <summary>
        /// True while RefreshChannel writes into the controls, so the topic box's TextChanged
        /// handler does not mistake that text for a user edit.
        /// </summary>
        private bool loading;

        internal ChannelEditForm(FormWindow formWindow)
        {
            this.formWindow = formWindow;

            InitializeComponent();

            Name = "\u0003channeleditor|";
            Icon = Icons.MainIcon;
            Text = Language.ChannelEditor + " - " + formWindow.WindowName;
            topicLabel.Text = Language.Topic + ":";
            noExternalMessages.Text = Language.NoExternalMessages;
            onlyOpsSetTopic.Text = Language.OnlyOpsSetTopic;
            inviteOnly.Text = Language.InviteOnly;
            moderated.Text = Language.Moderated;
            isPrivate.Text = Language.Private;
            secret.Text = Language.Secret;
            limit.Text = Language.LimitTo;
            key.Text = Language.Key;
            tabControl1.TabPages[0].Text = Language.BanList;
            tabControl1.TabPages[1].Text = Language.ExceptList;
            tabControl1.TabPages[2].Text = Language.InviteList;
            tabControl1.TabPages[3].Text = Language.QuietList;
            // Saved widths are a comma list of up to three numbers. A missing entry gives that
            // column its default width of 200, 70 or 200.
            var widths = Options.Options.ChannelEditListColumns.Split(',');
            foreach (var list in maskLists)
            {
                list.Columns.Add("mask", Language.Address, widths.Length > 0 ? Num.ToInt(widths[0], 200) : 200);
                list.Columns.Add("setat", Language.SetAt, widths.Length > 1 ? Num.ToInt(widths[1], 70) : 70);
                list.Columns.Add("setby", Language.SetBy, widths.Length > 2 ? Num.ToInt(widths[2], 200) : 200);
                // Each list gets its own sorter, but every sorter reads the same sort option, so
                // the four lists always sort alike.
                list.ListViewItemSorter = new MaskSorter();
            }
            addMask.Text = Language.Add;
            editMask.Text = Language.Edit;
            removeMask.Text = Language.Remove;
            refreshMasks.Text = Language.Refresh;
            saveButton.Text = Language.Save;
            closeButton.Text = Language.Close;
            KeyPreview = true;
            KeyDown += EventHandlers.GlobalKeyDown.Down;

            // The controls are filled before the window shows. The first list request waits for
            // Shown, and later pages are requested when their tab is selected.
            RefreshChannel();
            LoadSettings(MainForm.GetTopForm(formWindow), false);
            Shown += (sender, args) =>
            {
                TopMost = Strings.CheckTopMost(MainForm.GetTopForm(formWindow));
                RequestList(false);
            };

            SetDarkModeColors();
        }

        /// <summary>
        /// The channel window being edited.
        /// </summary>
        internal FormWindow FormWindow => formWindow;

        /// <summary>
        /// Looked up by window name on every use rather than held, so it is null once the server is
        /// gone or the channel has left its Channels table. Every caller returns early on null.
        /// </summary>
        private Channel CurrentChannel =>
            formWindow.Server != null && formWindow.Server.Channels.ContainsKey(formWindow.WindowName) ? formWindow.Server.Channels[formWindow.WindowName] : null;

        /// <summary>
        /// Shows the channel's state again. A topic given is the new topic; the one in the box is
        /// kept while it has unsaved changes.
        /// </summary>
        internal void RefreshChannel(string newTopic = null)
        {
            var channel = CurrentChannel;
            if (channel == null || IsDisposed)
                return;

            loading = true;
            // A passed topic is taken only when the box has no pending edit. With an empty
            // newTopic the channel's stored topic is shown.
            if (!topicModified)
            {
                topic.Text = !string.IsNullOrEmpty(newTopic) ? newTopic : channel.Topic;
                topicModified = false;
            }
            topicSetBy.Text = !string.IsNullOrEmpty(channel.TopicSetBy)
                ? string.Format(Language.TopicSetBy0At1, channel.TopicSetBy, channel.TopicSetAt)
                : string.Empty;
            noExternalMessages.Checked = channel.NoExternalMsgs;
            onlyOpsSetTopic.Checked = channel.OnlyOpsSetTopic;
            inviteOnly.Checked = channel.IsInviteOnly;
            moderated.Checked = channel.IsModerated;
            isPrivate.Checked = channel.IsPrivate;
            secret.Checked = channel.IsSecret;
            limit.Checked = channel.ChannelLimit > 0;
            // Clamped into the control's Minimum..Maximum range. With the Maximum of 1000000 set
            // in InitializeComponent, a limit of 2000000 shows as 1000000.
            limitValue.Value = Math.Max(limitValue.Minimum, Math.Min(limitValue.Maximum, channel.ChannelLimit));
            key.Checked = !string.IsNullOrEmpty(channel.ChannelPassword);
            keyValue.Text = channel.ChannelPassword ?? string.Empty;
            // Cleared before the lists are filled, since only the topic box reacts to this flag.
            loading = false;

            // Same order as ListModes and the tab pages: ban, except, invite, quiet.
            var masks = new[] { channel.BanList, channel.ExceptList, channel.InviteList, channel.QuietList };
            for (var i = 0; i < maskLists.Length; i++)
            {
                FillList(maskLists[i], masks[i]);
            }
            UpdateButtons();
        }

        /// <summary>
        /// Rebuilds a list from scratch. Each item keeps its ChannelMask in Tag for MaskSorter. A
        /// SetAt of 0 or less leaves the date column empty.
        /// </summary>
        private static void FillList(ListView listView, Collection<ChannelMask> masks)
        {
            listView.BeginUpdate();
            listView.Items.Clear();
            foreach (var mask in masks)
            {
                var item = new ListViewItem(new[]
                {
                    mask.Mask,
                    mask.SetAt > 0 ? Date.UnixTimeToDate(mask.SetAt).ToLocalTime().ToString("g") : string.Empty,
                    mask.SetBy
                })
                { Tag = mask };
                listView.Items.Add(item);
            }
            listView.Sort();
            listView.EndUpdate();
        }

        /// <summary>
        /// Index 0, or any index outside 1..3, falls back to the ban list's flag.
        /// </summary>
        private bool IsSynced(Channel channel, int index)
        {
            switch (index)
            {
                case 1:
                    return channel.ExceptionSynced2;
                case 2:
                    return channel.InviteSynced2;
                case 3:
                    return channel.QuietSynced2;
                default:
                    return channel.BanSynced2;
            }
        }

        /// <summary>
        /// Asks the server for the shown list, when it was never received or when forced. The
        /// reply is kept out of the window and ends in RefreshChannel.
        /// </summary>
        private void RequestList(bool force)
        {
            var channel = CurrentChannel;
            var index = tabControl1.SelectedIndex;
            // Nothing is sent while offline or with no page selected. A list already received is
            // skipped unless Refresh forces the request.
            if (channel == null || index < 0 || !channel.Server.IsConnected || (!force && IsSynced(channel, index)))
                return;
            var masks = new[] { channel.BanList, channel.ExceptList, channel.InviteList, channel.QuietList };
            // The local list is emptied before asking, so old entries do not stay next to the new
            // reply.
            masks[index].Clear();
            channel.SyncChannel = true;
            // A list letter with no mask asks for the list instead of setting a mode; for example,
            // index 1 sends "MODE #chan +e".
            channel.Server.SendRaw("MODE " + channel.Name + " +" + ListModes[index], false, true);
        }

        /// <summary>
        /// Null when no page is selected (SelectedIndex of -1).
        /// </summary>
        private ListView SelectedList => tabControl1.SelectedIndex > -1 ? maskLists[tabControl1.SelectedIndex] : null;

        private void UpdateButtons()
        {
            var list = SelectedList;
            // Edit needs exactly one selected mask; Remove needs at least one.
            editMask.Enabled = list != null && list.SelectedItems.Count == 1;
            removeMask.Enabled = list != null && list.SelectedItems.Count > 0;
        }

        private void SendMode(string mode)
        {
            var channel = CurrentChannel;
            if (channel != null && channel.Server.IsConnected)
                channel.Server.SendRaw("MODE " + channel.Name + " " + mode, false, true);
        }

        /// <summary>
        /// Lifts a mask after some minutes, as /ban -u does.
        /// </summary>
        private void SetUnsetTimer(Channel channel, string modeLetter, string mask, int minutes)
        {
            // Any timer already pending for this mask and letter is disposed and dropped first, so
            // re-adding a mask replaces its old timer instead of stacking a second one. With
            // minutes of 0 or less the method only cancels.
            var timers = channel.GetBanTimers(modeLetter);
            var timer = channel.GetUnsetTimer(mask, timers);
            if (timer != null)
            {
                timer.Dispose();
                timers.Remove(timer);
            }
            if (minutes <= 0)
                return;
            timer = new UnsetTimer
            {
                Command = string.Format("/MODE {0} -{1} {2}", channel.Name, modeLetter, mask),
                Channel = channel,
                Mask = mask,
                Interval = (int)Math.Min(int.MaxValue, minutes * 60000L),
                BanType = modeLetter
            };
            timers.Add(timer);
            timer.Start();
        }

        private void AddOrEditMask(string oldMask)
        {
            var channel = CurrentChannel;
            var index = tabControl1.SelectedIndex;
            if (channel == null || index < 0)
                return;
            using (var dialog = new AddEditMaskForm(this, index, oldMask, channel))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                var modeLetter = ListModes[index];
                // When the mask text changed, the old mask is removed and its pending unset is
                // cancelled. For example, editing *!*@old to *!*@new sends "-b *!*@old" and then
                // "+b *!*@new".
                if (!string.IsNullOrEmpty(oldMask) && !Strings.Compare(oldMask, dialog.Mask, true))
                {
                    SendMode("-" + modeLetter + " " + oldMask);
                    SetUnsetTimer(channel, modeLetter, oldMask, 0);
                }
                // An unchanged mask is not sent again, but its timer is still reset from the
                // dialog's Unset choice below. This lets an edit add, change or cancel a delayed
                // unset.
                if (string.IsNullOrEmpty(oldMask) || !Strings.Compare(oldMask, dialog.Mask, true))
                    SendMode("+" + modeLetter + " " + dialog.Mask);
                SetUnsetTimer(channel, modeLetter, dialog.Mask, dialog.Unset ? dialog.UnsetAt : 0);
            }
        }

        private void AddMaskClick(object sender, EventArgs e)
        {
            AddOrEditMask(string.Empty);
        }

        private void EditMaskClick(object sender, EventArgs e)
        {
            var list = SelectedList;
            if (list == null || list.SelectedItems.Count != 1)
                return;
            // An item's Text is its first column, the mask.
            AddOrEditMask(list.SelectedItems[0].Text);
        }

        private void RemoveMaskClick(object sender, EventArgs e)
        {
            var list = SelectedList;
            var channel = CurrentChannel;
            if (list == null || channel == null)
                return;
            var modeLetter = ListModes[tabControl1.SelectedIndex];
            // Each selected mask goes out as its own MODE line. The displayed list is not changed
            // here.
            foreach (ListViewItem item in list.SelectedItems)
            {
                SendMode("-" + modeLetter + " " + item.Text);
                SetUnsetTimer(channel, modeLetter, item.Text, 0);
            }
        }

        private void SaveClick(object sender, EventArgs e)
        {
            var channel = CurrentChannel;
            if (channel == null || !channel.Server.IsConnected)
                return;

            // Sent only when the user edited the box and the text differs from the channel's
            // topic. Environment.NewLine sequences become spaces because an IRC line cannot
            // contain them. The flag is cleared either way, so later refreshes show the server's
            // topic again.
            if (topicModified && topic.Text != channel.Topic)
                channel.Server.SendRaw("TOPIC " + channel.Name + " :" + topic.Text.Replace(Environment.NewLine, " "), false, true);
            topicModified = false;

            // Letters turned on collect in plus and letters turned off in minus. The parameters
            // for l and k go in args, in the order their letters join plus.
            var plus = new StringBuilder();
            var minus = new StringBuilder();
            var args = new List<string>();
            // Adds a letter only when the checkbox and the channel disagree; unchanged flags are
            // left out.
            Action<bool, bool, char> flag = (wanted, current, letter) =>
            {
                if (wanted && !current)
                    plus.Append(letter);
                else if (!wanted && current)
                    minus.Append(letter);
            };
            flag(noExternalMessages.Checked, channel.NoExternalMsgs, 'n');
            flag(onlyOpsSetTopic.Checked, channel.OnlyOpsSetTopic, 't');
            flag(inviteOnly.Checked, channel.IsInviteOnly, 'i');
            flag(moderated.Checked, channel.IsModerated, 'm');
            flag(isPrivate.Checked, channel.IsPrivate, 'p');
            flag(secret.Checked, channel.IsSecret, 's');
            // A new or changed limit is sent with its value. Unchecking removes the limit, and
            // that removal takes no parameter.
            if (limit.Checked && (int)limitValue.Value != channel.ChannelLimit)
            {
                plus.Append('l');
                args.Add(((int)limitValue.Value).ToString());
            }
            else if (!limit.Checked && channel.ChannelLimit > 0)
                minus.Append('l');
            var newKey = keyValue.Text.Trim();
            var oldKey = channel.ChannelPassword ?? string.Empty;
            // The old key goes when it is unchecked or changed. Its removal is sent as a separate
            // MODE line before the combined one.
            if (!string.IsNullOrEmpty(oldKey) && (!key.Checked || newKey != oldKey))
            {
                // A key is removed with the key itself.
                SendMode("-k " + oldKey);
            }
            // An empty key text adds nothing, so checking Key with no text leaves the channel
            // without a key.
            if (key.Checked && !string.IsNullOrEmpty(newKey) && newKey != oldKey)
            {
                plus.Append('k');
                args.Add(newKey);
            }

            // For example, checking i and m, unchecking s and setting a limit of 50 gives plus
            // "iml", minus "s" and args "50", which sends "MODE #chan +iml-s 50".
            var mode = (plus.Length > 0 ? "+" + plus : string.Empty) + (minus.Length > 0 ? "-" + minus : string.Empty);
            if (mode.Length > 0)
                SendMode(mode + (args.Count > 0 ? " " + string.Join(" ", args.ToArray()) : string.Empty));
        }

        private void CloseClick(object sender, EventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Only the first list's widths are saved. On load the constructor gives all four lists
            // the same widths.
            var columns = maskLists[0].Columns;
            Options.Options.ChannelEditListColumns = columns[0].Width + "," + columns[1].Width + "," + columns[2].Width;
            // Clears the main form's reference only if it still points at this instance.
            if (Options.Options.MainForm.ChannelEditForm == this)
                Options.Options.MainForm.ChannelEditForm = null;
        }

        private void ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Clicking the sorted column again turns the order around.
            var name = ((ListView)sender).Columns[e.Column].Name;
            // The option holds a column name, a space, then Asc or Desc. Only Desc counts as
            // descending.
            var sort = Options.Options.ChannelEditListSort.Split(' ');
            var descending = sort.Length > 1 && Strings.Compare(sort[1], "Desc", true);
            // A different column keeps the current direction. With "setat Desc", clicking Set at
            // gives "setat Asc" and clicking Set by gives "setby Desc".
            if (Strings.Compare(sort[0], name, true))
                descending = !descending;
            Options.Options.ChannelEditListSort = name + (descending ? " Desc" : " Asc");
            // All four lists are resorted because they share the one option.
            foreach (var list in maskLists)
            {
                list.Sort();
            }
        }

        /// <summary>
        /// Sorts by the column and order in Options.ChannelEditListSort, such as "setat Desc".
        /// </summary>
        private sealed class MaskSorter : IComparer
        {
            public int Compare(object x, object y)
            {
                // Items are compared by their Tag ChannelMask, not by cell text, so Set at orders
                // by Unix time rather than by the formatted date string.
                var a = (ChannelMask)((ListViewItem)x).Tag;
                var b = (ChannelMask)((ListViewItem)y).Tag;
                var sort = Options.Options.ChannelEditListSort.Split(' ');
                int result;
                // Any name other than setat or setby, including mask, sorts by mask text, ignoring
                // case.
                switch (sort[0].ToLower())
                {
                    case "setat":
                        result = a.SetAt.CompareTo(b.SetAt);
                        break;
                    case "setby":
                        result = string.Compare(a.SetBy, b.SetBy, StringComparison.OrdinalIgnoreCase);
                        break;
                    default:
                        result = string.Compare(a.Mask, b.Mask, StringComparison.OrdinalIgnoreCase);
                        break;
                }
                // Descending is the ascending result negated.
                return sort.Length > 1 && Strings.Compare(sort[1], "Desc", true) ? -result : result;
            }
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
        /// Builds the controls in code. The mode boxes go two per row, 250 px apart, starting at y
        /// 102 in 24 px steps; the seventh, limit (i=6), lands at x 12, y 174, beside limitValue,
        /// and key at x 262. One tab page and list are made per ListModes entry, so tab, list and
        /// letter indices coincide. Changing the tab updates the buttons and requests that page's
        /// list.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            topicLabel = new Label();
            topic = new TextBox();
            topicSetBy = new Label();
            noExternalMessages = new CustomCheckBox();
            onlyOpsSetTopic = new CustomCheckBox();
            inviteOnly = new CustomCheckBox();
            moderated = new CustomCheckBox();
            isPrivate = new CustomCheckBox();
            secret = new CustomCheckBox();
            limit = new CustomCheckBox();
            limitValue = new CustomNumeric();
            key = new CustomCheckBox();
            keyValue = new TextBoxFix();
            tabControl1 = new TabControl();
            maskLists = new ListView[ListModes.Length];
            addMask = new CustomButton();
            editMask = new CustomButton();
            removeMask = new CustomButton();
            refreshMasks = new CustomButton();
            saveButton = new CustomButton();
            closeButton = new CustomButton();
            ((ISupportInitialize)limitValue).BeginInit();
            tabControl1.SuspendLayout();
            SuspendLayout();
            // 
            // topicLabel
            // 
            topicLabel.AutoSize = true;
            topicLabel.Location = new Point(12, 9);
            topicLabel.Name = "topicLabel";
            // 
            // topic
            // 
            topic.Location = new Point(12, 27);
            topic.Multiline = true;
            topic.Name = "topic";
            topic.ScrollBars = ScrollBars.Vertical;
            topic.Size = new Size(496, 50);
            topic.TabIndex = 0;
            topic.TextChanged += (sender, args) =>
            {
                if (!loading)
                    topicModified = true;
            };
            // 
            // topicSetBy
            // 
            topicSetBy.AutoEllipsis = true;
            topicSetBy.Location = new Point(12, 80);
            topicSetBy.Name = "topicSetBy";
            topicSetBy.Size = new Size(496, 15);
            // 
            // the mode check boxes, two columns
            // 
            var modes = new[] { noExternalMessages, onlyOpsSetTopic, inviteOnly, moderated, isPrivate, secret, limit, key };
            for (var i = 0; i < modes.Length; i++)
            {
                modes[i].AutoSize = true;
                modes[i].Location = new Point(12 + (i % 2) * 250, 102 + (i / 2) * 24);
                modes[i].Name = "mode" + (i + 1);
                modes[i].TabIndex = 1 + i;
            }
            // 
            // limitValue
            // 
            limitValue.Location = new Point(120, 173);
            limitValue.Maximum = 1000000;
            limitValue.Name = "limitValue";
            limitValue.Size = new Size(80, 20);
            limitValue.TabIndex = 9;
            // 
            // keyValue
            // 
            keyValue.Location = new Point(370, 173);
            keyValue.Name = "keyValue";
            keyValue.Size = new Size(138, 20);
            keyValue.TabIndex = 10;
            // 
            // tabControl1: one mask list per page
            // 
            tabControl1.Location = new Point(12, 204);
            tabControl1.Name = "tabControl1";
            tabControl1.Size = new Size(496, 200);
            tabControl1.TabIndex = 11;
            for (var i = 0; i < maskLists.Length; i++)
            {
                var page = new TabPage { Name = "maskPage" + (i + 1) };
                maskLists[i] = new ListView
                {
                    Dock = DockStyle.Fill,
                    FullRowSelect = true,
                    HideSelection = false,
                    Name = "maskList" + (i + 1),
                    View = View.Details
                };
                maskLists[i].SelectedIndexChanged += (sender, args) => UpdateButtons();
                maskLists[i].DoubleClick += EditMaskClick;
                maskLists[i].ColumnClick += ColumnClick;
                page.Controls.Add(maskLists[i]);
                tabControl1.TabPages.Add(page);
            }
            tabControl1.SelectedIndexChanged += (sender, args) =>
            {
                UpdateButtons();
                RequestList(false);
            };
            // 
            // mask buttons
            // 
            var maskButtons = new[] { addMask, editMask, removeMask, refreshMasks };
            for (var i = 0; i < maskButtons.Length; i++)
            {
                maskButtons[i].Location = new Point(12 + i * 81, 410);
                maskButtons[i].Size = new Size(75, 23);
                maskButtons[i].TabIndex = 12 + i;
            }
            addMask.Name = "addMask";
            addMask.Click += AddMaskClick;
            editMask.Name = "editMask";
            editMask.Click += EditMaskClick;
            removeMask.Name = "removeMask";
            removeMask.Click += RemoveMaskClick;
            refreshMasks.Name = "refreshMasks";
            refreshMasks.Click += (sender, args) => RequestList(true);
            // 
            // saveButton
            // 
            saveButton.Location = new Point(352, 446);
            saveButton.Name = "saveButton";
            saveButton.Size = new Size(75, 23);
            saveButton.TabIndex = 16;
            saveButton.Click += SaveClick;
            // 
            // closeButton
            // 
            closeButton.Location = new Point(433, 446);
            closeButton.Name = "closeButton";
            closeButton.Size = new Size(75, 23);
            closeButton.TabIndex = 17;
            closeButton.Click += CloseClick;
            // 
            // ChannelEditForm
            // 
            CancelButton = closeButton;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(520, 481);
            Controls.Add(topicLabel);
            Controls.Add(topic);
            Controls.Add(topicSetBy);
            Controls.AddRange(modes);
            Controls.Add(limitValue);
            Controls.Add(keyValue);
            Controls.Add(tabControl1);
            Controls.AddRange(maskButtons);
            Controls.Add(saveButton);
            Controls.Add(closeButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ((ISupportInitialize)limitValue).EndInit();
            tabControl1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
