/*
 * Shows caught links in a five-column grid and offers ways to open, copy, save, delete, or jump to
 * where a link was seen. Columns are added in a fixed order, so cell 1 is the network, 2 the
 * channel and 4 the URL in every handler. Every path that opens a link first passes it through
 * LinkWarnings.LinkWarning and opens the text it returns, only when that call returns true. The
 * context menu is rebuilt each time it opens, so its enabled states follow the current selection
 * and row count.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using ZensaLix.IRC.Scripting;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.Utils;

namespace ZensaLix.GUI.Docking
{
    internal sealed class UrlCatcherDataGrid : CustomDataGrid
    {
        internal UrlCatcherDataGrid()
        {
            AllowDelete = true;
            // Column order fixes the cell indexes used below: 0 time, 1 network, 2 channel, 3
            // nick, 4 url.
            CustomColumn column = new CustomColumn(this);
            column.Text = Language.Time;
            column.Name = "time";
            column.Width = 100;
            column.Numeric = true;
            AddColumn(column);
            column = new CustomColumn(this);
            column.Text = Language.Network;
            column.Name = "network";
            column.Width = 100;
            AddColumn(column);
            column = new CustomColumn(this);
            column.Text = Language.Channel;
            column.Name = "channel";
            column.Width = 100;
            AddColumn(column);
            column = new CustomColumn(this);
            column.Text = Language.Nick;
            column.Name = "nick";
            column.Width = 100;
            AddColumn(column);
            column = new CustomColumn(this);
            column.Name = "url";
            column.Text = Language.Url;
            column.Width = -1;
            column.AutoExpand = true;
            AddColumn(column);
            // Rebuilds the menu whenever the grid raises MenuPopup.
            MenuPopup += ContextMenuStripOpening;
            AccessibleName = Language.URLCatcher;
            BackColor = SystemColors.Window;
            ForeColor = SystemColors.WindowText;
            BorderStyle = BorderStyle.None;
            Dock = DockStyle.Fill;
            Location = Point.Empty;
            Name = "dataGridView";
            MultiSelect = true;
            SelectFirstRaw = false;
            Size = new Size(284, 227);
            TabIndex = 0;

            RowsAdded += DataGridViewRowsAdded;
            MouseDoubleClick += DataGridView1MouseDoubleClick;

        }

        /// <summary>
        /// Has the event-handler shape so it can be attached directly to the Clear menu item.
        /// </summary>
        internal void Clear(object sender, EventArgs e)
        {
            ClearRows();
        }

        private void ContextMenuStripOpening(object sender, CancelEventArgs e)
        {
            ContextMenuStrip.Items.Clear();
            e.Cancel = false;
            CustomMenuItem cm = new CustomMenuItem { Text = Language.OpenInBrowser };
            cm.Click += OpenLink;
            cm.Enabled = SelectedRows.Count > 0;
            ContextMenuStrip.Items.Add(cm);
            cm = new CustomMenuItem { Text = Language.CopyLink };
            // Copies only the URL cell of the current SelectedRow.
            cm.Click += (a, b) => ClipBoard.Copy(SelectedRow.Cells[4].Text, false);
            cm.Enabled = SelectedRows.Count > 0;
            ContextMenuStrip.Items.Add(cm);
            cm = new CustomMenuItem { Text = Language.Copy };
            cm.Click += (a, b) => Copy();
            cm.Enabled = SelectedRows.Count > 0;
            ContextMenuStrip.Items.Add(cm);
            cm = new CustomMenuItem { Text = Language.SaveAs };
            cm.Click += SaveAs;
            cm.Enabled = Rows.Count > 0;
            ContextMenuStrip.Items.Add(cm);
            ContextMenuStrip.Items.Add(new ToolStripSeparator());
            cm = new CustomMenuItem { Text = DockManager.MonitorUrls ? Language.StopMonitoring : Language.StartMonitoring };
            // Flips URL monitoring and saves the setting at once.
            cm.Click += (a, b) => { DockManager.MonitorUrls = !DockManager.MonitorUrls; DockManager.SaveMonitors(); };
            ContextMenuStrip.Items.Add(cm);
            ContextMenuStrip.Items.Add(new ToolStripSeparator());
            cm = new CustomMenuItem { Text = Language.ChangeFont };
            cm.Click += (a, b) => new CustomFontDialog(MainForm.GetTopForm(this.FindForm()), null, CustomFontDialog.FontDialogType.UrlGrid, true, false, "Microsoft Sans Serif", 8, FontStyle.Regular, DockManager.OtherFont, DockManager.OtherFontSize, DockManager.OtherFontStyle).Show(MainForm.GetTopForm(this.FindForm()));
            ContextMenuStrip.Items.Add(cm);
            ContextMenuStrip.Items.Add(new ToolStripSeparator());
            cm = new CustomMenuItem { Text = Language.Remove };
            cm.Click += DeleteItem;
            cm.Enabled = SelectedRows.Count > 0;
            ContextMenuStrip.Items.Add(cm);
            cm = new CustomMenuItem { Text = Language.Clear };
            cm.Click += Clear;
            cm.Enabled = Rows.Count > 0;
            ContextMenuStrip.Items.Add(cm);
            ContextMenuStrip.Items.Add(new ToolStripSeparator());
            cm = new CustomMenuItem { Text = Language.Options };
            // Opens the options dialog through a scripting alias.
            cm.Click += (a, b) => Scripting.ExecuteAlias("/.!options -t " + Language.Monitor, WindowControl.SelectedWindow, null, 0, false, false, false);
            ContextMenuStrip.Items.Add(cm);
        }

        private void SaveAs(object sender, EventArgs e)
        {
            string fileName = Choose.SaveFile(MainForm.GetTopForm(FindForm()), Language.URLCatcher + ".txt",
                "4", true);
            // A null or empty name means no file was chosen.
            if (String.IsNullOrEmpty(fileName)) return;
            Files.WriteFileNoBom(fileName, Strings.DataGridToString(this, false), true);
        }

        /// <summary>
        /// Each selected link is checked on its own; declined links are skipped and the rest still
        /// open.
        /// </summary>
        private void OpenLink(object sender, EventArgs e)
        {
            for (int i = 0; i < SelectedRows.Count; i++)
            {
                string warningReply;
                if (LinkWarnings.LinkWarning(SelectedRows[i].Cells[4].Text, FindForm(), out warningReply))
                {
                    Files.OpenLink(warningReply);
                }
            }
        }

        /// <summary>
        /// The clicked column picks the action: the URL column opens the link, while network,
        /// channel and nick jump to the source window and search there for the URL text.
        /// </summary>
        private void DataGridView1MouseDoubleClick(object sender, MouseEventArgs e)
        {

            var row = GetRowByPoint(e.Y);
            if (row == null) return;
            string network = row.Cells[1].Text;
            string channel = row.Cells[2].Text;
            if (SelectedColumn == 4)
            {
                string warningReply;
                if (LinkWarnings.LinkWarning(row.Cells[4].Text, FindForm(), out warningReply))
                {
                    Files.OpenLink(warningReply);
                }
            } else if (SelectedColumn == 1 || SelectedColumn == 2 || SelectedColumn == 3)
            {
                foreach (Server server in Options.Options.MainForm.IrcCore.Servers.Values)
                {
                    if (server == null) continue;
                    if (Strings.Compare(server.Network, network, true))
                    {
                        FormWindow win;
                        // A channel cell equal to the network name selects the server's own
                        // window.
                        if (Strings.Compare(network, channel, true))
                        {
                            win = WindowControl.GetFormWindow(server.Name);
                        }
                        else
                        {
                            // Window names join the channel and server name with "¦"; the form
                            // with a "\x02" prefix is tried only when the plain one is missing.
                            win = WindowControl.GetFormWindow(channel + "¦" + server.Name);
                            if (win == null) win = WindowControl.GetFormWindow("\x02" + channel + "¦" + server.Name);
                        }
                        // Stops at the first server with a matching network, even when no window
                        // is found.
                        if (win == null || win.TextView == null) return;
                        WindowControl.SetSelectedWindow(win.Name);
                        // Resets the search before searching forward for the URL text.
                        win.TextView.ResetSearch(true);
                        win.TextView.SearchForward(row.Cells[4].Text, false, false, false, false, false);
                        return;
                    }
                }
            }
        }
        private void DeleteItem(object sender, EventArgs e)
        {
            // Copied to an array first because RemoveRow changes SelectedRows while iterating.
            CustomRow[] rows = new CustomRow[SelectedRows.Count];
            SelectedRows.CopyTo(rows);
            foreach (CustomRow row in rows)
            {
                RemoveRow(row);
            }
        }

        private void DataGridViewRowsAdded(object sender, EventArgs e)
        {
            // Scrolls to new rows only when the grid is not focused and already at the bottom, so
            // a user reading older rows is not moved.
            if (Focused || !IsBottom) return;
            EnsureVisible(Rows.Count - 1);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Enter with no modifiers opens the selected row's link and is marked handled so the
            // key press goes no further.
            if (e.Modifiers == Keys.None && e.KeyCode == Keys.Return && SelectedRow != null)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                string warningReply;
                if (LinkWarnings.LinkWarning(SelectedRow.Cells[4].Text, FindForm(), out warningReply))
                {
                    Files.OpenLink(warningReply);
                }
            }
            base.OnKeyDown(e);
        }
    }
}
