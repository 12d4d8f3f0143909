/*
 * Shows the notify list as a grid with one row per nick and connection. UpdateStatus rebuilds
 * every row from the notify list and each server's notify cache. A hidden network column records
 * which network a row came from, so the context menu can pick that server's window. Double-click
 * and Enter pass the nick in the first column to the script click event. The context menu is
 * rebuilt each time it opens, from the script-built Query menu plus fixed copy, font, remove,
 * update, search and options items.
 */
#region Using Directives

using ZensaLix.Options;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion Using Directives

namespace ZensaLix.GUI.Docking
{
    /// <summary>
    /// Class containing properties and methods for the notify list datagrid used on docking panels
    /// </summary>
    internal sealed class NotifyDataGrid : CustomDataGrid
    {
        #region Constructor & Methods

        /// <summary>
        /// Column order matters: the handlers below read the nick from cell 0 and the network from
        /// cell 1, and UpdateStatus supplies its five values in this same order.
        /// </summary>
        internal NotifyDataGrid()
        {
            // Setup Columns
            var nickColumn = new CustomColumn(this) { Text = Language.Nick, Name = "nick", Width = 100 };
            AddColumn(nickColumn);

            // The hidden network column holds only the network name, so the context menu can match
            // a row to a server; it is left empty for offline rows.
            var networkColumn = new CustomColumn(this) { Name = "network", Visible = false };
            AddColumn(networkColumn);

            var statusColumn = new CustomColumn(this) { Name = "status", Text = Language.Status, Width = 100 };
            AddColumn(statusColumn);

            var hostColumn = new CustomColumn(this) { Name = "host", Text = Language.Hostname, Width = 100 };
            AddColumn(hostColumn);

            var noteColumn = new CustomColumn(this) { Text = Language.Note, Name = "note", Width = -1, AutoExpand = true };
            AddColumn(noteColumn);

            MenuPopup += ContextMenuStripOnOpening;
            AccessibleName = Language.Notify;
            BackColor = SystemColors.Window;
            ForeColor = SystemColors.WindowText;
            BorderStyle = BorderStyle.None;
            Dock = DockStyle.Fill;
            Location = Point.Empty;
            Name = "dataGridView";
            MultiSelect = true;
            SelectFirstRaw = false;
            TabIndex = 0;

            RowsAdded += DataGridViewRowsAdded;

            MouseDoubleClick += OnDoubleClick;
        }

        /// <summary>
        /// Rebuilds the grid from scratch instead of patching rows, so it must run again after the
        /// notify list or a server's cache changes. A nick marked online on two connected servers
        /// gets two rows. A nick that no connected server lists as online gets a single Offline row
        /// with empty network and host cells.
        /// </summary>
        internal void UpdateStatus()
        {
            ClearRows();
            foreach (var nickname in Notify.NotifyList.Keys)
            {
                var found = false;
                foreach (var server in Options.Options.MainForm.IrcCore.Servers.Values)
                {
                    // Disconnected servers are skipped even if their cache still holds the nick,
                    // and the ContainsKey check comes first so the cache is only indexed for nicks
                    // it holds.
                    if (!server.IsConnected || !server.NotifyCache.ContainsKey(nickname) ||
                        !server.NotifyCache[nickname].Online) continue;
                    var onlineItem = server.NotifyCache[nickname];
                    // The status cell combines network and server host, for example "Net (host)",
                    // while the hidden column keeps the bare network.
                    AddRow([nickname,
                        onlineItem.Server.Network,
                        string.Format("{0} ({1})", onlineItem.Server.Network, onlineItem.Server.HostFromServ),
                        onlineItem.Hostname,
                        Notify.NotifyList[nickname].Note]);
                    found = true;
                }

                if (!found) AddRow([nickname, string.Empty, Language.Offline, string.Empty, Notify.NotifyList[nickname].Note]);
            }
        }

        /// <summary>
        /// A plain Enter on a selected row acts like a notify-list click: the key is marked handled
        /// and suppressed, and the selected nick goes to the click event with the current window.
        /// Enter with modifiers, or with no selection, reaches only the base handler.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Modifiers == Keys.None && e.KeyCode == Keys.Enter && SelectedRow != null)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                base.OnKeyDown(e);

                var nick = SelectedRow.Cells[0].Text;

                Scripting.ClickEvent(Options.MouseOptions.MouseClickNotifylist, nick,
                    WindowControl.GetFormWindow(WindowControl.SelectedWindow));
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Runs on every popup and clears the strip first, so items from the previous opening are
        /// not kept.
        /// </summary>
        private void ContextMenuStripOnOpening(object sender, CancelEventArgs e)
        {
            e.Cancel = false;
            ContextMenuStrip.Items.Clear();

            // Script-built Query items appear only when a row is selected, and they use the first
            // selected row even if several are selected.
            if (SelectedRows.Count > 0)
            {
                // These values are handed to the menu script as identifiers; the comparer makes
                // their lookup case-insensitive.
                var identifiers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    { "$menu", "query" },
                    { "$menutype", "notify" },
                    { "$menucontext", "window" }
                };

                var nick = SelectedRows[0].Cells[0].Text;
                var network = SelectedRows[0].Cells[1].Text;

                FormWindow fWindow = null;
                // Takes the window of the first server whose network matches the row's hidden
                // network cell.
                foreach (var server in Options.Options.MainForm.IrcCore.Servers.Values)
                {
                    if (!Strings.Compare(server.Network, network, true)) continue;
                    fWindow = WindowControl.GetFormWindow(server.Name);
                    break;
                }

                // If no server matched, the selected window is used instead; fWindow can still be
                // null, which is why its Server is read with ?.
                if (fWindow == null) fWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);

                Scripting.OnMenu(Menus.BuildMenu("Query"), null, null,
                    fWindow?.Server, ContextMenuStrip.Items, [nick], identifiers,
                    WindowControl.SelectedWindow, OnMenuType.Private, OnMenuContext.Window, false);

                // The separator is added only when the script produced items, so an empty Query
                // menu leaves no leading separator.
                if (ContextMenuStrip.Items.Count > 0) ContextMenuStrip.Items.Add(new ToolStripSeparator());
            }

            var item = new CustomMenuItem { Text = Language.Copy };
            item.Click += (_, _) => Copy();
            item.Enabled = SelectedRows.Count > 0;
            ContextMenuStrip.Items.Add(item);
            ContextMenuStrip.Items.Add(new ToolStripSeparator());
            item = new CustomMenuItem { Text = Language.ChangeFont };
            item.Click += (_, _) =>
            {
                // Opens the font dialog for the notify grid, passing Microsoft Sans Serif 8
                // regular together with the dock manager's current other-font name, size and
                // style.
                new CustomFontDialog(
                    MainForm.GetTopForm(FindForm()),
                    null,
                    CustomFontDialog.FontDialogType.NotifyGrid,
                    true,
                    false,
                    "Microsoft Sans Serif",
                    8,
                    FontStyle.Regular,
                    DockManager.OtherFont,
                    DockManager.OtherFontSize,
                    DockManager.OtherFontStyle)
                .Show(MainForm.GetTopForm(FindForm()));
            };
            ContextMenuStrip.Items.Add(item);
            ContextMenuStrip.Items.Add(new ToolStripSeparator());

            item = new CustomMenuItem { Text = Language.Remove };
            item.Enabled = SelectedRows.Count > 0;
            item.Click += (_, _) =>
            {
                // The nicks are copied before any alias runs, so the list stays fixed even if
                // running an alias changes the grid's rows.
                var dArgs = new List<string>();

                for (var i = 0; i < SelectedRows.Count; i++)
                    dArgs.Add(SelectedRows[i].Cells[0].Text);

                foreach (var arg in dArgs)
                    Scripting.ExecuteAlias("/.!notify -r " + arg, WindowControl.SelectedWindow, null, 0, false, false, false);
            };
            ContextMenuStrip.Items.Add(item);
            ContextMenuStrip.Items.Add(new ToolStripSeparator());

            item = new CustomMenuItem { Text = Language.Update };
            item.Click += (_, _) => Scripting.ExecuteAlias("/.!notify", WindowControl.SelectedWindow, null, 0, false, false, false);
            ContextMenuStrip.Items.Add(item);
            ContextMenuStrip.Items.Add(new ToolStripSeparator());

            // The item is checked while the search box exists and is visible, so clicking it hides
            // or shows the box.
            item = new CustomMenuItem { Text = Language.Search, Checked = (SearchBox != null && SearchBox.Visible) };
            item.Click += (_, _) => ToggleSearchBox();
            ContextMenuStrip.Items.Add(item);

            item = new CustomMenuItem { Text = Language.Options };
            item.Click += (_, _) => Scripting.ExecuteAlias($"/.!options -t {Language.Notify}", WindowControl.SelectedWindow, null, 0, false, false, false);
            ContextMenuStrip.Items.Add(item);
        }

        /// <summary>
        /// Scrolls to the newest row only when the grid lacks focus and IsBottom holds, so it won't
        /// jump while the user is working in the grid or reading further up.
        /// </summary>
        private void DataGridViewRowsAdded(object sender, EventArgs e)
        {
            if (Focused || !IsBottom) return;
            EnsureVisible(Rows.Count - 1);
        }


        private void OnDoubleClick(object sender, MouseEventArgs e)
        {
            // Only the vertical position is used; a click outside any row gives null and is
            // ignored.
            var row = GetRowByPoint(e.Y);
            if(row == null) return;

            var nick = row.Cells[0].Text;

            Scripting.ClickEvent(Options.MouseOptions.MouseClickNotifylist, nick,
                WindowControl.GetFormWindow(WindowControl.SelectedWindow));
        }

        #endregion Constructor & Methods
    }
}
