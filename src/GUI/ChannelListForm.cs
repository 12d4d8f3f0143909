/*
 * Shows the channel list an IRC server returns and lets the user filter it, join channels, copy or
 * save the rows, and follow links found in topics. Incoming entries reach Add either one at a time
 * or buffered and flushed once a second by insertTimer, and EndList flushes the rest. Every entry
 * is kept in an unfiltered list, while the grid holds only the entries that match the filter text
 * and the min/max user range. Changes to the filter or the range restart filterTimer, and its tick
 * rebuilds the grid from that list. On closing, the filter bounds, join delay, column widths and
 * the "don't show again" choice are written back to config.ini, and the form removes itself from
 * the main form's per-server registry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Ini = ZensaLix.IRC.Scripting.Classes.Ini;
using Shortcuts = ZensaLix.Options.Shortcuts;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Per-server channel list window; the main form keys each open instance by server name, and
    /// OnClosing removes that entry.
    /// </summary>
    sealed class ChannelListForm : SavedWindow
    {
        private readonly Server server;
        /// <summary>
        /// Debounce for filter changes: Filter restarts it on each keystroke or range change, so
        /// the grid is rebuilt only once, after input pauses. Its Interval is never set here, so it
        /// keeps the Timer default.
        /// </summary>
        private readonly Timer filterTimer = new Timer();
        /// <summary>
        /// Batches rows that Add receives with update set, flushing bufferList into the grid once
        /// per second instead of adding one row per server reply.
        /// </summary>
        private readonly Timer insertTimer = new Timer();
        /// <summary>
        /// 0 makes closing store the checkbox under the Chanliststart key; any other value uses the
        /// Chanlist key.
        /// </summary>
        private readonly int channelType;
        /// <summary>
        /// Font shared by every channel list window; SetFont updates all three values and
        /// re-creates the font on each open form.
        /// </summary>
        internal static string ChannelListFont = "Microsoft Sans Serif";
        internal static int ChannelListFontSize = 8;
        internal static FontStyle ChannelListFontStyle = FontStyle.Regular;
        /// <summary>
        /// Every entry received for the current listing, matching or not; FilterTimerTick rebuilds
        /// the grid from it, and UpdateUserCount uses it for the totals.
        /// </summary>
        private readonly List<ListItem> list = new List<ListItem>();
        /// <summary>
        /// Set when a listing completes in EndList; SaveList writes it in the saved file's header
        /// line.
        /// </summary>
        private DateTime lastcheck = DateTime.Now;

        /// <summary>
        /// Pairs the prebuilt grid row with its user count as an int, so filtering compares numbers
        /// without parsing the cell text again.
        /// </summary>
        private struct ListItem
        {
            internal int UserCount;
            internal CustomDataGrid.CustomRow CustomRow;
        }

        /// <summary>
        /// A 0 for type stands for the list shown at startup, which changes the setting the
        /// checkbox saves on close.
        /// </summary>
        internal ChannelListForm(Server server, int type)
        {
            SavedWindowType = WindowTypeEnum.ChannelList;
            channelType = type;
            this.server = server;
            filterTimer.Tick += FilterTimerTick;
            InitializeComponent();
            dataGridView1.BackColor = ColorOptions.GetRealEventColor(EventNameColors.Background);
            dataGridView1.ForeColor = ColorOptions.GetRealEventColor(EventNameColors.Normal);
            dataGridView1.SelectedBackColor = ColorOptions.GetColor(120);
            dataGridView1.SelectedForeColor = ColorOptions.GetColor(121);
            dataGridView1.MultiSelect = true;
            dataGridView1.UseColors = true;
            dataGridView1.CreateFont(ChannelListFont + "," + ChannelListFontSize.ToString() + "," + ((int)ChannelListFontStyle));
            dataGridView1.KeyDown += DataGridView1KeyDown;
            dataGridView1.MouseDoubleClick += DataGridView1MouseDoubleClick;
            dataGridView1.HorizontalScrollVisible = true;
            dataGridView1.UseMissingGlyphs = true;
            dataGridView1.MenuPopup += ContextMenuStripOnOpening;
            Name = "\x0003" + "channellist|";
            Shown += (a, b) => { TopMost = Strings.CheckTopMost(Options.Options.MainForm); };
            insertTimer.Interval = 1000;
            insertTimer.Tick += InsertTimerOnTick;
            // Positions the form against the selected window's form, falling back to the main
            // form. If neither exists, setup stops here, after the grid colours and handlers
            // above.
            var myForm = (Form)WindowControl.GetFormWindow(WindowControl.SelectedWindow) ?? Options.Options.MainForm;
            if (myForm == null)
                return;
            LoadSettings(myForm, Options.Options.ChannellistDesktop);
            KeyPreview = true;
            KeyDown += GlobalKeyDown.Down;
            KeyDown += OnKeyDown;
            Icon = Icons.MainIcon;
            topPanel1.Tag = string.Format(Language.Channels0, server.Network);
            Text = string.Format(Language.Channels0, server.Network);
            label2.Text = Language.PressGetListToGetAListOfChannels;
            closeButton.Text = Language.Close;
            renameButton.Text = Language.Join;
            getListbutton.Text = Language.GetList;
            saveButton.Text = Language.Save;
            checkBox1.Text = Language.DontShowThisBoxAgain;
            label1.Text = string.Format(@"{0}:", Language.JoinChannels);
            label3.Text = string.Format(@"{0}:", Language.FilterChannels);
            label5.Text = Language.Maxusers;
            label4.Text = Language.Minusers;
            filterText.TextChanged += (sender, args) => Filter();
            saveButton.Enabled = false;
            // A listing already in progress on this server leaves Get List disabled; EndList turns
            // it back on.
            getListbutton.Enabled = !server.RecieveList;
            label7.Text = Language.DelayBetweenJoins;
            label8.Text = Language.seconds;
            delayJoins.Value = QuickConnect.DelayBetweenJoins;

            numericUpDown1.Value = QuickConnect.MinUsers;
            numericUpDown2.Value = QuickConnect.MaxUsers;
            // Saved widths are used only when exactly four comma-separated values are stored, one
            // per column. Otherwise the fixed defaults apply, and ToInt supplies the same default
            // when one value does not parse.
            var dataGridViewColumns = Options.Options.ChannelListColumns.Split(',');
            var colChannel = new CustomDataGrid.CustomColumn(dataGridView1);
            colChannel.Text = Language.Channel;
            colChannel.Name = "channel";
            colChannel.Width = (dataGridViewColumns.Length == 4) ? dataGridViewColumns[0].ToInt(70) : 70;
            dataGridView1.AddColumn(colChannel);

            var colUsers = new CustomDataGrid.CustomColumn(dataGridView1);
            colUsers.Text = Language.Users;
            colUsers.Name = "users";
            colUsers.Width = (dataGridViewColumns.Length == 4) ? dataGridViewColumns[1].ToInt(50) : 50;
            dataGridView1.AddColumn(colUsers);

            var colMode = new CustomDataGrid.CustomColumn(dataGridView1);
            colMode.Text = Language.Mode;
            colMode.Name = "mode";
            colMode.Width = (dataGridViewColumns.Length == 4) ? dataGridViewColumns[2].ToInt(70) : 70;
            dataGridView1.AddColumn(colMode);

            var colTopic = new CustomDataGrid.CustomColumn(dataGridView1);
            colTopic.Text = Language.Topic;
            colTopic.Name = "Topic";
            // The topic column takes the remaining width instead of a stored value; OnClosing
            // still saves its width as the fourth entry.
            colTopic.Width = -1;
            colTopic.AutoExpand = true;
            colTopic.Tags = true;
            dataGridView1.AddColumn(colTopic);

            // The stored sort is "<column name> <direction>", as written by DataGridView1Sorted.
            // The column is restored only when a column by that name exists.
            dataGridViewColumns = Options.Options.ChannelListSort.Split(' ');
            if (dataGridViewColumns.Length == 2)
            {
                var sortedColumn = dataGridView1.GetColumnByName(dataGridViewColumns[0]);
                if (sortedColumn != null)
                    dataGridView1.SortedColumn = sortedColumn;
                dataGridView1.SortAscending = dataGridViewColumns[1].Compare("ASC", true);
            }
            // Attached after the saved sort is restored, so restoring it does not immediately
            // write the setting back.
            dataGridView1.SortedChanged += DataGridView1Sorted;
            label6.Text = string.Format(Language.Displaying0UsersOn1Channels, "0/0", "0/0" + list.Count);
            Show();
            getListbutton.Focus();
            // When the list is not a desktop window, it is owned by the main form and kept off the
            // taskbar.
            if (!Options.Options.ChannellistDesktop)
            {
                Owner = Options.Options.MainForm;
                ShowInTaskbar = false;
            }
            SetDarkModeColors();
        }

        internal void UpdateColors()
        {
            dataGridView1.UpdateColors();
            Invalidate();
        }

        /// <summary>
        /// Parses a font string and stores it in the static fields. It re-creates the font on every
        /// open channel list only when the name, size or style changed, or on the first load of
        /// options. A form whose font creation throws ArgumentException keeps its old font, and the
        /// loop goes on to the next form.
        /// </summary>
        internal static void SetFont(string font)
        {
            FontItem f = Fonts.ParseFont(font);
            bool change = !f.Name.Compare(ChannelListFont, false) || f.Size != ChannelListFontSize ||
                          f.FontStyle != ChannelListFontStyle;
            ChannelListFont = f.Name;
            ChannelListFontSize = f.Size;
            ChannelListFontStyle = f.FontStyle;
            if (!change && !Options.Options.FirstLoad) return;
            foreach (ChannelListForm cl in Options.Options.MainForm.ChannelList.Values)
            {
                try
                {
                    cl.dataGridView1.CreateFont(font);
                }
                catch (ArgumentException) { }
            }
        }

        private readonly List<ListItem> bufferList = new List<ListItem>();

        /// <summary>
        /// Moves each buffered entry into the full list, then adds it to the grid only if it passes
        /// the same filter as FilterTimerTick. The buffer is then emptied, and the counts and
        /// layout are refreshed once for the whole batch.
        /// </summary>
        private void InsertTimerOnTick(object sender, EventArgs e)
        {
            for (var i = 0; i < bufferList.Count; i++)
            {
                var item = bufferList[i];
                list.Add(item);
                // The text filter matches if the text appears, ignoring case, in the channel name
                // or the topic; an empty filter matches everything.
                if (!string.IsNullOrEmpty(filterText.Text) && item.CustomRow.Cells[0].Text.IndexOf(filterText.Text, StringComparison.OrdinalIgnoreCase) <= -1 &&
                    item.CustomRow.Cells[3].Text.IndexOf(filterText.Text, StringComparison.OrdinalIgnoreCase) <= -1)
                    continue;
                // Keeps counts from min to max inclusive. With min 5 and max 10000, a channel with
                // 4 users fails the first test (4 <= 4), 5 passes, and 10001 fails the second test
                // (10001 >= 10001).
                if (item.UserCount <= numericUpDown1.Value - 1 || item.UserCount >= numericUpDown2.Value + 1)
                    continue;
                dataGridView1.AddRow(item.CustomRow, true);
            }
            bufferList.Clear();
            UpdateUserCount();
            dataGridView1.RefreshLayout(true);
        }

        internal void SetFilterText(string text)
        {
            filterText.Text = text;
        }

        /// <summary>
        /// The argument is an exclusive bound, so it is stored one higher: SetMin(4) sets the field
        /// to 5, showing channels with more than 4 users.
        /// </summary>
        internal void SetMin(int min)
        {
            numericUpDown1.Value = min + 1;
        }

        /// <summary>
        /// The argument is an exclusive bound, so it is stored one lower: SetMax(100) sets the
        /// field to 99, showing channels with fewer than 100 users.
        /// </summary>
        internal void SetMax(int max)
        {
            numericUpDown2.Value = max - 1;
        }

        /// <summary>
        /// Counts only the rows shown after filtering, not every received entry.
        /// </summary>
        internal string Count()
        {
            return dataGridView1.Rows.Count.ToString();
        }

        /// <summary>
        /// Builds one four-cell row (channel, users, mode, topic) from a LIST reply, trimming
        /// spaces and measuring each cell's width. When update is set, the row goes to bufferList
        /// for the next timer flush and is not filtered yet. Otherwise it joins the full list at
        /// once and is added to the grid if it passes the filter.
        /// </summary>
        internal void Add(string channel, int userCount, string mode, string topic, bool update)
        {
            channel = channel.Trim(' ');
            mode = mode.Trim(' ');
            topic = topic.Trim(' ');
            var item = new ListItem
            {
                UserCount = userCount,
                CustomRow = new CustomDataGrid.CustomRow
                {
                    CustomDataGrid = dataGridView1
                }
            };

            CustomDataGrid.CustomRowCell cell;
            cell = new CustomDataGrid.CustomRowCell(item.CustomRow)
            {
                Text = channel,
                Width = dataGridView1.MeasureString(channel, false)
            };
            item.CustomRow.Cells.Add(cell);
            cell = new CustomDataGrid.CustomRowCell(item.CustomRow)
            {
                Text = userCount.ToString(),
                Width = dataGridView1.MeasureString(userCount.ToString(), false)
            };
            item.CustomRow.Cells.Add(cell);
            cell = new CustomDataGrid.CustomRowCell(item.CustomRow)
            {
                Text = mode,
                Width = dataGridView1.MeasureString(mode, false)
            };
            item.CustomRow.Cells.Add(cell);
            cell = new CustomDataGrid.CustomRowCell(item.CustomRow)
            {
                Text = topic,
                Width = dataGridView1.MeasureString(topic, true)
            };
            item.CustomRow.Cells.Add(cell);

            // Buffered rows are filtered later in InsertTimerOnTick, against the filter values in
            // effect at flush time.
            if (update)
            {
                bufferList.Add(item);
                if (!insertTimer.Enabled) insertTimer.Enabled = true;
                return;
            }
            else
            {
                list.Add(item);
                if (!string.IsNullOrEmpty(filterText.Text) && channel.IndexOf(filterText.Text, StringComparison.OrdinalIgnoreCase) <= -1 &&
                    topic.IndexOf(filterText.Text, StringComparison.OrdinalIgnoreCase) <= -1)
                    return;
            }
            if (userCount <= numericUpDown1.Value - 1 || userCount >= numericUpDown2.Value + 1)
                return;
            dataGridView1.AddRow(item.CustomRow, true);
        }

        /// <summary>
        /// Empties the full list and the grid before a new LIST request and resets the counter
        /// label.
        /// </summary>
        internal void Clear()
        {
            list.Clear();
            dataGridView1.ClearRows();
            UpdateUserCount();
        }

        /// <summary>
        /// Stops the batch timer and flushes whatever is still buffered, so the grid is complete
        /// before Save is enabled. Save turns on only if at least one row is shown after filtering.
        /// </summary>
        internal void EndList()
        {
            insertTimer.Enabled = false;
            InsertTimerOnTick(this, EventArgs.Empty);
            lastcheck = DateTime.Now;
            getListbutton.Enabled = true;
            saveButton.Enabled = (dataGridView1.Rows.Count > 0);
            dataGridView1.ClearSelection();
            UpdateUserCount();
        }

        /// <summary>
        /// Stops both timers so no tick runs while the form closes, then persists the filter
        /// bounds, join delay, checkbox and column widths.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            filterTimer.Enabled = false;
            insertTimer.Enabled = false;
            QuickConnect.MinUsers = (int)numericUpDown1.Value;
            QuickConnect.MaxUsers = (int)numericUpDown2.Value;
            QuickConnect.DelayBetweenJoins = (int)delayJoins.Value;
            bool readError;
            // The config file is read, updated and saved whole, unless reading it failed.
            var file = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out readError);
            if (channelType == 0)
            {
                QuickConnect.ShowChannelListStart = !checkBox1.Checked;
                Ini.WriteIni(file, "QuickConnect", "Chanliststart", checkBox1.Checked ? "false" : "true");
            }
            else
            {
                QuickConnect.ShowChannelList = !checkBox1.Checked;
                Ini.WriteIni(file, "QuickConnect", "Chanlist", checkBox1.Checked ? "false" : "true");
            }
            Ini.WriteIni(file, "QuickConnect", "ChanMinUsers", QuickConnect.MinUsers.ToString());
            Ini.WriteIni(file, "QuickConnect", "ChanMaxUsers", QuickConnect.MaxUsers.ToString());
            Ini.WriteIni(file, "QuickConnect", "ChanDelayJoins", QuickConnect.DelayBetweenJoins.ToString());
            var sb = new StringBuilder();
            // Widths are saved in column order as a comma-separated list, for example
            // "70,50,70,300", which the constructor reads back when there are exactly four values.
            for (var i = 0; i < dataGridView1.Columns.Count; i++)
            {
                sb.Append(dataGridView1.Columns[i].Width);
                sb.Append(',');
            }
            Options.Options.ChannelListColumns = sb.ToString().TrimEnd(',');
            Ini.WriteIni(file, "Misc", "ChannellistColumns", Options.Options.ChannelListColumns);
            Files.SaveConfig(string.Join(Environment.NewLine, file), readError);

            // If the server is still sending the list, BlockList is set once this window is gone.
            Options.Options.MainForm.ChannelList.Remove(server.Name);
            if (server.RecieveList)
                server.BlockList = true;
            base.OnClosing(e);
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.I)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                dataGridView1.InvertSelection();
                return;
            }
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.C)
            {
                // While a text or numeric input has focus, Ctrl+C is left to that control so its
                // own copy works.
                if (joinChannel.Focused || filterText.Focused || numericUpDown1.Focused || numericUpDown2.Focused)
                    return;
                e.Handled = true;
                e.SuppressKeyPress = true;
                var sb = new StringBuilder();
                for (var i = 0; i < dataGridView1.SelectedRows.Count; i++)
                {
                    var cells = dataGridView1.SelectedRows[i].Cells;
                    sb.Append(cells[0].Text);
                    sb.Append('\t');
                    sb.Append(cells[1].Text);
                    sb.Append('\t');
                    sb.Append(cells[2].Text);
                    sb.Append('\t');
                    sb.Append(cells[3].Text);
                    sb.Append(Environment.NewLine);
                }
                ClipBoard.Copy(sb.ToString(), false);
                return;
            }
            if (Shortcuts.GlobalShortcuts.ContainsKey(Shortcuts.GlobalShortcutsEnum.CtrlD) &&
                Shortcuts.GlobalShortcuts[Shortcuts.GlobalShortcutsEnum.CtrlD] == e.KeyData)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                ToggleDesktop();
                return;
            }
            KeyBindings.Check(this, e, Shortcuts.ShortcutContext.Global);
        }

        /// <summary>
        /// Rebuilds the grid's context menu on every opening, because its entries depend on the
        /// current selection. One selected row offers join, favorite and copy actions, and several
        /// rows offer a joint join. Links found in the first selected row's topic get a submenu.
        /// Change Font is always the last entry.
        /// </summary>
        private void ContextMenuStripOnOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = false;
            dataGridView1.ContextMenuStrip.Items.Clear();
            CustomMenuItem item;
            if (dataGridView1.SelectedRows.Count == 1)
            {
                item = new CustomMenuItem();
                item.Text = Language.JoinChannel;
                item.Click += JoinChannel;
                dataGridView1.ContextMenuStrip.Items.Add(item);
                item = new CustomMenuItem();
                item.Text = Language.AddtoFavorites;
                item.Click += CustomMenuItemOnClick;
                dataGridView1.ContextMenuStrip.Items.Add(item);
                dataGridView1.ContextMenuStrip.Items.Add(new ToolStripSeparator());
                item = new CustomMenuItem();
                item.Text = Language.CopyChannelName;
                item.Click += CopyChannelName;
                dataGridView1.ContextMenuStrip.Items.Add(item);
                item = new CustomMenuItem();
                item.Text = Language.CopyFormattedTopicText;
                item.Click += CopyFormattedTopicText;
                dataGridView1.ContextMenuStrip.Items.Add(item);
                item = new CustomMenuItem();
                item.Text = Language.CopyTopicText;
                item.Click += CopyTopicText;
                dataGridView1.ContextMenuStrip.Items.Add(item);
            }
            else if (dataGridView1.SelectedRows.Count > 1)
            {
                item = new CustomMenuItem();
                item.Text = Language.JoinChannels;
                item.Click += JoinChannels;
                dataGridView1.ContextMenuStrip.Items.Add(item);
            }

            if (dataGridView1.SelectedRows.Count > 0)
            {
                var urls = new List<Urls.UrlItem>();
                // Formatting is stripped from the topic before URLs are searched for, and only the
                // first selected row is examined even when several are selected.
                Urls.ParseUrl(dataGridView1.SelectedRows[0].Cells[3].Text.StripAll(), false, false, urls);
                if (urls.Count > 0)
                {
                    if (dataGridView1.ContextMenuStrip.Items.Count > 0)
                        dataGridView1.ContextMenuStrip.Items.Add(new ToolStripSeparator());

                    item = new CustomMenuItem();
                    item.Text = Language.Links;
                    dataGridView1.ContextMenuStrip.Items.Add(item);

                    for (var i = 0; i < urls.Count; i++)
                    {
                        var url = urls[i].Url;
                        var subItem = new CustomMenuItem();
                        subItem.Text = Language.Open + " " + url;
                        subItem.Click += (a, b) =>
                                             {
                                                 string error;
                                                 // Each link opens only after LinkWarning allows it;
                                                 // the warning may ask the user first.
                                                 if (LinkWarnings.LinkWarning(url, this, out error))
                                                     Files.OpenLink(url);
                                             };
                        item.DropDownItems.Add(subItem);
                    }
                    item.DropDownItems.Add(new ToolStripSeparator());
                    for (var i = 0; i < urls.Count; i++)
                    {
                        var url = urls[i].Url;
                        var subItem = new CustomMenuItem();
                        subItem.Text = Language.Copy + " " + url;
                        subItem.Click += (a, b) => ClipBoard.Copy(url, false);
                        item.DropDownItems.Add(subItem);
                    }

                    item.DropDownItems.Add(new ToolStripSeparator());
                    var subMenuItem = new CustomMenuItem();
                    subMenuItem.Text = Language.OpenAllLinks;
                    // All links are joined by newlines into one string, so a single LinkWarning
                    // covers the whole batch; if it refuses, none open.
                    subMenuItem.Click += (a, b) =>
                                         {
                                             var sb = new StringBuilder();
                                             for (var i = 0; i < urls.Count; i++)
                                             {
                                                 sb.Append(urls[i].Url);
                                                 sb.Append(Environment.NewLine);
                                             }
                                             string error;
                                             if (!LinkWarnings.LinkWarning(sb.ToString().Trim(), this, out error)) return;
                                             for (var i = 0; i < urls.Count; i++)
                                             {
                                                 if (!string.IsNullOrEmpty(urls[i].Url.Trim()))
                                                     Files.OpenLink(urls[i].Url.Trim());
                                             }
                                         };
                    item.DropDownItems.Add(subMenuItem);

                    subMenuItem = new CustomMenuItem();
                    subMenuItem.Text = Language.CopyAllLinks;
                    subMenuItem.Click += (a, b) =>
                                         {
                                             var sb = new StringBuilder();
                                             for (var i = 0; i < urls.Count; i++)
                                             {
                                                 sb.Append(urls[i].Url);
                                                 sb.Append(Environment.NewLine);
                                             }
                                             ClipBoard.Copy(sb.ToString().Trim(), false);
                                         };
                    item.DropDownItems.Add(subMenuItem);
                }
            }
            if (dataGridView1.ContextMenuStrip.Items.Count > 0)
                dataGridView1.ContextMenuStrip.Items.Add(new ToolStripSeparator());

            item = new CustomMenuItem();
            item.Text = Language.ChangeFont;
            item.Click += ChangeFont;
            dataGridView1.ContextMenuStrip.Items.Add(item);
        }

        /// <summary>
        /// Opens the favorite editor on a clone of the global favorites, prefilled with the
        /// selected channel name. The clone is saved only when the dialog returns OK and produced
        /// an item, so cancelling leaves the stored favorites unchanged.
        /// </summary>
        private void CustomMenuItemOnClick(object o, EventArgs e)
        {
            if (dataGridView1.SelectedRows.Count != 1)
                return;
            var favs = FavoriteList.CloneList(FavoriteList.GlobalFavoriteList);
            using (var aef = new AddEditFavorite(Options.Options.MainForm, null, favs, string.Empty,
                                                 dataGridView1.SelectedRows[0].Cells[0].Text))
            {
                if (aef.ShowDialog(MainForm.GetTopForm(Options.Options.MainForm)) != DialogResult.OK ||
                    aef.FavoriteItem == null)
                    return;
                FavoriteList.SaveFavorites(favs);
            }
        }

        private static void ChangeFont(object sender, EventArgs e)
        {
            new CustomFontDialog(MainForm.GetTopForm(Options.Options.MainForm), null,
                                 CustomFontDialog.FontDialogType.ChannelList, false, false,
                                 "SMicrosoft Sans Serif", 8, FontStyle.Regular, ChannelListFont,
                                 ChannelListFontSize, ChannelListFontStyle).Show(MainForm.GetTopForm(Options.Options.MainForm));
        }

        /// <summary>
        /// Copies the topic cell as stored, including any formatting codes; CopyTopicText below
        /// strips them first.
        /// </summary>
        private void CopyFormattedTopicText(object sender, EventArgs e)
        {
            if (dataGridView1.SelectedRows.Count != 1)
                return;
            ClipBoard.Copy(dataGridView1.SelectedRows[0].Cells[3].Text, false);
        }

        private void CopyTopicText(object sender, EventArgs e)
        {
            if (dataGridView1.SelectedRows.Count != 1)
                return;
            ClipBoard.Copy(dataGridView1.SelectedRows[0].Cells[3].Text.StripAll(), false);
        }

        private void CopyChannelName(object sender, EventArgs e)
        {
            if (dataGridView1.SelectedRows.Count != 1)
                return;
            ClipBoard.Copy(dataGridView1.SelectedRows[0].Cells[0].Text, false);
        }

        private void JoinChannels(object sender, EventArgs e)
        {
            JoinSelectedChannels();
        }

        private void JoinChannel(object sender, EventArgs e)
        {
            if (dataGridView1.SelectedRows.Count != 1)
                return;
            IrcClient.Join(dataGridView1.SelectedRows[0].Cells[0].Text, server);
        }

        /// <summary>
        /// Joins only the first selected row, even when several are selected.
        /// </summary>
        private void DataGridView1MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (dataGridView1.SelectedRows.Count <= 0)
                return;
            IrcClient.Join(dataGridView1.SelectedRows[0].Cells[0].Text, server);
        }

        /// <summary>
        /// Persists the sort as "&lt;column name&gt; Asc" or "&lt;column name&gt; Desc", the format
        /// the constructor reads back.
        /// </summary>
        private void DataGridView1Sorted(object sender, EventArgs e)
        {
            Options.Options.ChannelListSort = string.Format("{0} {1}", dataGridView1.SortedColumn.Name, dataGridView1.SortAscending ? "Asc" : "Desc");
            Files.SaveConfig("Misc", "ChannellistSort", Options.Options.ChannelListSort);
        }

        /// <summary>
        /// Enter in the grid acts like the Join button: a typed channel name wins, otherwise the
        /// selected rows are joined.
        /// </summary>
        private void DataGridView1KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            e.Handled = true;
            Button1Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Rebuilds the grid from the full list using the current filter text and user range. If
        /// exactly one row remains, it is selected so Enter joins it directly.
        /// </summary>
        private void FilterTimerTick(object sender, EventArgs e)
        {
            filterTimer.Stop();
            dataGridView1.ClearRows();

            for (var i = 0; i < list.Count; i++)
            {
                var item = list[i];
                var cells = item.CustomRow.Cells;
                if (!string.IsNullOrEmpty(filterText.Text) && cells[0].Text.IndexOf(filterText.Text, StringComparison.OrdinalIgnoreCase) <= -1 &&
                    cells[3].Text.IndexOf(filterText.Text, StringComparison.OrdinalIgnoreCase) <= -1)
                    continue;
                if (item.UserCount <= numericUpDown1.Value - 1 || item.UserCount >= numericUpDown2.Value + 1)
                    continue;
                dataGridView1.AddRow(item.CustomRow, false);
            }
            if (dataGridView1.Rows.Count == 1)
                dataGridView1.SelectedRow = dataGridView1.Rows[0];
            dataGridView1.RefreshLayout(true);
            UpdateUserCount();
        }

        /// <summary>
        /// Sums users over the shown rows by parsing their cell text, and over all received entries
        /// from the stored counts. The label shows both as "shown/total", for example "120/4500"
        /// users on "3/210" channels.
        /// </summary>
        private void UpdateUserCount()
        {
            var visibleUsers = 0;
            for (var i = 0; i < dataGridView1.Rows.Count; i++)
            {
                visibleUsers += dataGridView1.Rows[i].Cells[1].Text.ToInt(0);
            }

            var totalUsers = 0;
            for (var i = 0; i < list.Count; i++)
            {
                totalUsers += list[i].UserCount;
            }
            label6.Text = string.Format(Language.Displaying0UsersOn1Channels, (visibleUsers + "/" + totalUsers), (dataGridView1.Rows.Count + "/" + list.Count));
        }

        /// <summary>
        /// Requests a fresh list from the server. When the server's ELIST value contains U, the
        /// user range is sent as exclusive bounds: min 5 and max 10000 send "LIST &gt;4,&lt;10001".
        /// A min of 1 or less omits the lower bound. When ELIST contains M, the filter text is sent
        /// as a *text* mask.
        /// </summary>
        private void Button2Click(object sender, EventArgs e)
        {
            getListbutton.Enabled = false;
            Clear();
            server.RecieveList = true;
            var sb = new StringBuilder("LIST ");
            if (server.Elist.IndexOf("U", StringComparison.Ordinal) > -1)
            {
                if (numericUpDown1.Value - 1 < 1)
                {
                    sb.Append("<" + (numericUpDown2.Value + 1));
                }
                else
                {
                    sb.Append(">" + (numericUpDown1.Value - 1) + ",<" + (numericUpDown2.Value + 1));
                }
            }
            if (server.Elist.IndexOf("M", StringComparison.Ordinal) > -1)
            {
                sb.Append(!string.IsNullOrEmpty(filterText.Text) ? ",*" + filterText.Text + "*" : string.Empty);
            }
            // Trim drops the trailing space of "LIST " when no parameters were appended.
            server.SendRaw(sb.ToString().Trim(), false, true);
        }

        /// <summary>
        /// A name typed in the join box takes priority and is joined through the /!join alias;
        /// otherwise the selected rows are joined.
        /// </summary>
        private void Button1Click(object sender, EventArgs e)
        {
            var channel = joinChannel.Text.Trim();
            if (!string.IsNullOrEmpty(channel))
            {
                Scripting.ExecuteAlias("/!join " + channel, server.Name, null, 0, false, false, false);
                return;
            }
            JoinSelectedChannels();
        }

        /// <summary>
        /// With a join delay, each selected channel is queued separately at delay seconds times
        /// 1000 milliseconds, so a 3 gives 3000. Without a delay, the names are joined into one
        /// comma-separated request such as "#a,#b", and the last comma is removed. Empty names are
        /// skipped in both paths.
        /// </summary>
        private void JoinSelectedChannels()
        {
            if (dataGridView1.SelectedRows.Count <= 0)
                return;
            if (delayJoins.Value > 0)
            {
                for (var i = 0; i < dataGridView1.SelectedRows.Count; i++)
                {
                    var text = dataGridView1.SelectedRows[i].Cells[0].Text;
                    if (text.Length > 0)
                        server.ChannelJoinQueue((int)delayJoins.Value * 1000, text);
                }
                return;
            }

            var sb = new StringBuilder();
            for (var i = 0; i < dataGridView1.SelectedRows.Count; i++)
            {
                var text = dataGridView1.SelectedRows[i].Cells[0].Text;
                if (text.Length <= 0) continue;
                sb.Append(text);
                sb.Append(',');
            }
            if (sb.Length <= 0) return;
            sb.Length--;
            IrcClient.Join(sb.ToString(), server);
        }

        private void Button3Click(object sender, EventArgs e)
        {
            Close();
        }

        private void NumericUpDown1ValueChanged(object sender, EventArgs e)
        {
            Filter();
        }

        private void NumericUpDown2ValueChanged(object sender, EventArgs e)
        {
            Filter();
        }

        /// <summary>
        /// Stop then Start restarts the countdown, so rapid changes coalesce into one rebuild.
        /// </summary>
        private void Filter()
        {
            filterTimer.Stop();
            filterTimer.Start();
        }

        /// <summary>
        /// Writes the rows shown after filtering to a chosen file without a BOM. The first line
        /// holds the server host and the time the list was completed, and then there is one
        /// space-separated line per row. Nothing is written if no file name is chosen.
        /// </summary>
        private void SaveList(object sender, EventArgs e)
        {
            var filename = Choose.SaveFile(MainForm.GetTopForm(this), Files.Combine(Program.ConfDir, "newlist.txt"), "4", true);
            if (string.IsNullOrEmpty(filename))
                return;
            var sb = new StringBuilder();
            sb.Append(server.HostFromServ + " " + Date.FixTime("%ddd %mmm %dd %HH:%ii:%ss %yyyy", lastcheck));
            sb.Append(Environment.NewLine);
            for (int i = 0; i < dataGridView1.Rows.Count; i++)
            {
                var cells = dataGridView1.Rows[i].Cells;
                sb.Append(cells[0].Text);
                sb.Append(' ');
                sb.Append(cells[1].Text);
                sb.Append(' ');
                sb.Append(cells[2].Text);
                sb.Append(' ');
                sb.Append(cells[3].Text);
                sb.Append(Environment.NewLine);
            }

            Files.WriteFileNoBom(filename, sb.ToString(), true);
        }

        private System.ComponentModel.IContainer components;
        private TopPanel topPanel1;
        private Panel panel1;
        private CustomCheckBox checkBox1;
        private CustomButton getListbutton;
        private CustomButton renameButton;
        private CustomDataGrid dataGridView1;
        private Label label1;
        private TextBoxFix joinChannel;
        private Panel panel2;
        private Label label2;
        private CustomButton closeButton;
        private TextBoxFix filterText;
        private Label label3;
        private CustomNumeric numericUpDown2;
        private Label label5;
        private CustomNumeric numericUpDown1;
        private Label label4;
        private Label label6;
        private CustomButton saveButton;
        private Label label7;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomNumeric delayJoins;
        private Label label8;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the control tree and layout. The user range defaults of 5 and 10000 are replaced
        /// in the constructor by the saved QuickConnect values, and label texts are filled in there
        /// from the language resources.
        /// </summary>
        private void InitializeComponent()
        {
            panel1 = new Panel();
            tableLayoutPanel1 = new TableLayoutPanel();
            label7 = new Label();
            delayJoins = new CustomNumeric();
            label8 = new Label();
            saveButton = new CustomButton();
            numericUpDown2 = new CustomNumeric();
            label5 = new Label();
            numericUpDown1 = new CustomNumeric();
            label4 = new Label();
            filterText = new TextBoxFix();
            label3 = new Label();
            closeButton = new CustomButton();
            label1 = new Label();
            joinChannel = new TextBoxFix();
            checkBox1 = new CustomCheckBox();
            getListbutton = new CustomButton();
            renameButton = new CustomButton();
            panel2 = new Panel();
            label6 = new Label();
            label2 = new Label();
            dataGridView1 = new CustomDataGrid();
            topPanel1 = new TopPanel();
            panel1.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)delayJoins).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numericUpDown2).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numericUpDown1).BeginInit();
            panel2.SuspendLayout();
            SuspendLayout();

            // panel1
            panel1.Controls.Add(tableLayoutPanel1);
            panel1.Controls.Add(saveButton);
            panel1.Controls.Add(numericUpDown2);
            panel1.Controls.Add(label5);
            panel1.Controls.Add(numericUpDown1);
            panel1.Controls.Add(label4);
            panel1.Controls.Add(filterText);
            panel1.Controls.Add(label3);
            panel1.Controls.Add(closeButton);
            panel1.Controls.Add(label1);
            panel1.Controls.Add(joinChannel);
            panel1.Controls.Add(checkBox1);
            panel1.Controls.Add(getListbutton);
            panel1.Controls.Add(renameButton);
            panel1.Dock = DockStyle.Bottom;
            panel1.Location = new Point(0, 341);
            panel1.Name = "panel1";
            panel1.Size = new Size(526, 145);
            panel1.TabIndex = 1;

            // tableLayoutPanel1
            tableLayoutPanel1.ColumnCount = 3;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(label7, 0, 0);
            tableLayoutPanel1.Controls.Add(delayJoins, 1, 0);
            tableLayoutPanel1.Controls.Add(label8, 2, 0);
            tableLayoutPanel1.Location = new Point(105, 75);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.Size = new Size(387, 25);
            tableLayoutPanel1.TabIndex = 9;

            // label7
            label7.Anchor = AnchorStyles.Left;
            label7.AutoSize = true;
            label7.Location = new Point(3, 6);
            label7.Name = "label7";
            label7.Size = new Size(0, 13);
            label7.TabIndex = 0;

            // delayJoins
            delayJoins.Location = new Point(9, 3);
            delayJoins.Name = "delayJoins";
            delayJoins.Size = new Size(50, 20);
            delayJoins.TabIndex = 1;
            delayJoins.Value = 0;

            // label8
            label8.Anchor = AnchorStyles.Left;
            label8.AutoSize = true;
            label8.Location = new Point(65, 6);
            label8.Name = "label8";
            label8.Size = new Size(0, 13);
            label8.TabIndex = 2;

            // saveButton
            saveButton.Location = new Point(171, 112);
            saveButton.Name = "saveButton";
            saveButton.Size = new Size(75, 23);
            saveButton.TabIndex = 12;
            saveButton.UseVisualStyleBackColor = true;
            saveButton.Click += SaveList;

            // numericUpDown2
            numericUpDown2.Location = new Point(438, 13);
            numericUpDown2.Maximum = int.MaxValue;
            numericUpDown2.Minimum = 1;
            numericUpDown2.Name = "numericUpDown2";
            numericUpDown2.Size = new Size(54, 20);
            numericUpDown2.TabIndex = 5;
            numericUpDown2.Value = 10000;
            numericUpDown2.ValueChanged += NumericUpDown2ValueChanged;

            // label5
            label5.AutoSize = true;
            label5.Location = new Point(374, 16);
            label5.Name = "label5";
            label5.Size = new Size(0, 13);
            label5.TabIndex = 4;

            // numericUpDown1
            numericUpDown1.Location = new Point(314, 13);
            numericUpDown1.Maximum = int.MaxValue;
            numericUpDown1.Name = "numericUpDown1";
            numericUpDown1.Size = new Size(54, 20);
            numericUpDown1.TabIndex = 3;
            numericUpDown1.Value = 5;
            numericUpDown1.ValueChanged += NumericUpDown1ValueChanged;

            // label4
            label4.AutoSize = true;
            label4.Location = new Point(253, 16);
            label4.Name = "label4";
            label4.Size = new Size(0, 13);
            label4.TabIndex = 2;

            // filterText
            filterText.Location = new Point(105, 13);
            filterText.Name = "filterText";
            filterText.Size = new Size(141, 20);
            filterText.TabIndex = 1;

            // label3
            label3.AutoSize = true;
            label3.Location = new Point(12, 16);
            label3.Name = "label3";
            label3.Size = new Size(0, 13);
            label3.TabIndex = 0;

            // closeButton
            closeButton.DialogResult = DialogResult.Cancel;
            closeButton.Location = new Point(252, 112);
            closeButton.Name = "closeButton";
            closeButton.Size = new Size(75, 23);
            closeButton.TabIndex = 13;
            closeButton.UseVisualStyleBackColor = true;
            closeButton.Click += Button3Click;

            // label1
            label1.AutoSize = true;
            label1.Location = new Point(12, 48);
            label1.Name = "label1";
            label1.Size = new Size(0, 13);
            label1.TabIndex = 6;

            // joinChannel
            joinChannel.Location = new Point(105, 45);
            joinChannel.Name = "joinChannel";
            joinChannel.Size = new Size(263, 20);
            joinChannel.TabIndex = 7;

            // checkBox1
            checkBox1.AutoSize = true;
            checkBox1.Location = new Point(374, 47);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new Size(15, 14);
            checkBox1.TabIndex = 8;
            checkBox1.UseVisualStyleBackColor = true;

            // getListbutton
            getListbutton.Location = new Point(90, 112);
            getListbutton.Name = "getListbutton";
            getListbutton.Size = new Size(75, 23);
            getListbutton.TabIndex = 11;
            getListbutton.UseVisualStyleBackColor = true;
            getListbutton.Click += Button2Click;

            // renameButton
            renameButton.Location = new Point(9, 112);
            renameButton.Name = "renameButton";
            renameButton.Size = new Size(75, 23);
            renameButton.TabIndex = 10;
            renameButton.UseVisualStyleBackColor = true;
            renameButton.Click += Button1Click;

            // panel2
            panel2.Controls.Add(label6);
            panel2.Controls.Add(label2);
            panel2.Controls.Add(topPanel1);
            panel2.Dock = DockStyle.Top;
            panel2.Location = new Point(0, 0);
            panel2.Name = "panel2";
            panel2.Size = new Size(526, 103);
            panel2.TabIndex = 0;

            // label6
            label6.Dock = DockStyle.Bottom;
            label6.Location = new Point(0, 79);
            label6.Name = "label6";
            label6.Size = new Size(526, 24);
            label6.TabIndex = 2;
            label6.TextAlign = ContentAlignment.MiddleCenter;

            // label2
            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label2.Location = new Point(17, 42);
            label2.Name = "label2";
            label2.Size = new Size(0, 13);
            label2.TabIndex = 1;

            // topPanel1
            topPanel1.Dock = DockStyle.Top;
            topPanel1.Location = new Point(0, 0);
            topPanel1.Name = "topPanel1";
            topPanel1.Size = new Size(526, 30);
            topPanel1.TabIndex = 0;

            // dataGridView1
            dataGridView1.AccessibleName = "DataGridView";
            dataGridView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataGridView1.Location = new Point(7, 103);
            dataGridView1.Name = "dataGridView1";
            dataGridView1.Size = new Size(510, 232);
            dataGridView1.TabIndex = 0;

            // ChannelListForm
            AcceptButton = renameButton;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = closeButton;
            ClientSize = new Size(526, 486);
            Controls.Add(panel1);
            Controls.Add(panel2);
            Controls.Add(dataGridView1);
            KeyPreview = true;
            Name = "ChannelListForm";
            StartPosition = FormStartPosition.Manual;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)delayJoins).EndInit();
            ((System.ComponentModel.ISupportInitialize)numericUpDown2).EndInit();
            ((System.ComponentModel.ISupportInitialize)numericUpDown1).EndInit();
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            ResumeLayout(false);
        }
    }
}
