/*
 * Shows received notices in a grid of time, network, nick, target and message, and lets the user
 * jump from a row back to the chat window it came from. The constructor builds the columns and
 * wires the handlers. The context menu is rebuilt from the current selection each time it opens,
 * and links are parsed out of the selected message. Double-click and Enter share one path: the
 * row's network picks a server, the server name plus the target or nick finds a window, and that
 * window's text is searched for the message. Cells are read by index, so the column order matters.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI.Docking
{
	sealed class NoticeMessageDataGrid : CustomDataGrid
    {
        internal NoticeMessageDataGrid()
		{
			// Rows can be deleted by the user; the Remove menu item and DeleteItem use the same
			// row removal.
			AllowDelete = true;
            AllowDrop = true;

            // Columns are added in this order, which fixes the cell indices used later: 0 time, 1
            // network, 2 nick, 3 target, 4 message.
            var colTime = new CustomColumn(this)
            {
                Text = Language.Time, Name = "time", Width = 100, Numeric = true
            };
            AddColumn(colTime);

            var colNetwork = new CustomColumn(this)
            {
                Text = Language.Network, Name = "network", Width = 100
            };
            AddColumn(colNetwork);

            var colNick = new CustomColumn(this)
            {
                Text = Language.Nick,  Name = "nick", Width = 100
            };
            AddColumn(colNick);

            var colTarget = new CustomColumn(this)
            {
                Text = Language.Target, Name = "target", Width = 100
            };
            AddColumn(colTarget);

            var colMessage = new CustomColumn(this)
            {
                Text = Language.Message, Name = "message", Width = -1, AutoExpand = true
            };
            AddColumn(colMessage);

            // The menu has no fixed items; ContextMenuStripOnOpening fills it each time it is
            // about to show.
            MenuPopup += ContextMenuStripOnOpening;

			AccessibleName = Language.Notice;
			BackColor = SystemColors.Window;
		    ForeColor = SystemColors.WindowText;
			BorderStyle = BorderStyle.None;
		    
			Dock = DockStyle.Fill;
		    
            Location = new Point(0, 0);
            Name = "dataGridView";
		    MultiSelect = true;
            SelectFirstRaw = false;
            
			Size = new Size(284, 227);
		    
			TabIndex = 0;
            // Both double-click and Enter (through OnKeyDown) end in OnMouseDoubleClick, which
            // reads only the selected row, so the mouse position in the event args is never used.
            MouseDoubleClick += OnMouseDoubleClick;
            RowsAdded += DataGridViewRowsAdded;
		}

        /// <summary>
        /// Has an event-handler signature so it can be wired straight to the Clear menu item's
        /// Click.
        /// </summary>
        internal void Clear(object sender, EventArgs e)
        {
            ClearRows();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Enter with no modifiers and a selected row acts like a double-click; the key is
            // marked handled and suppressed so the grid does not treat it as a normal key press.
            if (e.Modifiers == 0 && e.KeyCode == Keys.Return && SelectedRow != null)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                base.OnKeyDown(e);
                OnMouseDoubleClick(this, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
            }
            base.OnKeyDown(e);
        }

        void ContextMenuStripOnOpening(object sender, CancelEventArgs e)
        {
            // Items are cleared first so entries from the previous opening don't pile up.
            ContextMenuStrip.Items.Clear();
            e.Cancel = false;

            // Links are taken only from the message cell (index 4) of the selected row; with no
            // selection the list stays empty and both link submenus are disabled.
            var links = new List<Urls.UrlItem>();
            if(SelectedRow != null)
                Urls.ParseUrl(SelectedRow.Cells[4].Text, false, false, links);

            var copyMenuItem = new CustomMenuItem();
            copyMenuItem.Text = Language.Copy;
            copyMenuItem.Enabled = SelectedRows.Count > 0;
            copyMenuItem.Click += (a,b) => Copy();
            ContextMenuStrip.Items.Add(copyMenuItem);

            var openLinkItem = new CustomMenuItem();
            openLinkItem.Text = "Open link";
            openLinkItem.Enabled = links.Count > 0;
            // One submenu entry per parsed link, so a message with two URLs gives two entries. The
            // url local is declared inside the loop, so each click handler keeps its own link
            // rather than the last one.
            for (var i = 0; i < links.Count; i++)
            {
                var url = links[i].Url;
                var linkMenuItem = new CustomMenuItem();
                linkMenuItem.Text = url;
                linkMenuItem.Click += (a,b) =>
                    {
                        string warningMessage;
                        // The link opens only when LinkWarnings.LinkWarning returns true; the
                        // warning text it hands back is not used here.
                        if (LinkWarnings.LinkWarning(url, FindForm(), out warningMessage))
                            Files.OpenLink(url);
                    };
                    
                openLinkItem.DropDownItems.Add(linkMenuItem);
            }
            ContextMenuStrip.Items.Add(openLinkItem);

            var copyLinkItem = new CustomMenuItem();
            copyLinkItem.Text = Language.CopyLink;
            copyLinkItem.Enabled = links.Count > 0;
            for (var i = 0; i < links.Count; i++)
            {
                var url = links[i].Url;
                var linkMenuItem = new CustomMenuItem();
                linkMenuItem.Text = url;
                linkMenuItem.Click += (a,b) => ClipBoard.Copy(url, false);
                copyLinkItem.DropDownItems.Add(linkMenuItem);
            }
            ContextMenuStrip.Items.Add(copyLinkItem);

            var saveAsItem = new CustomMenuItem();
            saveAsItem.Text = Language.SaveAs;
            saveAsItem.Enabled = Rows.Count > 0;
            saveAsItem.Click += SaveAs;
            ContextMenuStrip.Items.Add(saveAsItem);


            ContextMenuStrip.Items.Add(new ToolStripSeparator());


            var stopMonitoring = new CustomMenuItem();
            // The label is picked when the menu opens; the click flips DockManager.MonitorNotice
            // and saves it through SaveMonitors.
            stopMonitoring.Text = DockManager.MonitorNotice ? Language.StopMonitoring : Language.StartMonitoring;
            stopMonitoring.Click += (a,b) =>
                {
                     DockManager.MonitorNotice = !DockManager.MonitorNotice;
                     DockManager.SaveMonitors();
                };
            ContextMenuStrip.Items.Add(stopMonitoring);


            ContextMenuStrip.Items.Add(new ToolStripSeparator());


            var changeFontItem = new CustomMenuItem();
            changeFontItem.Text = Language.ChangeFont;
            // Opens a non-modal font dialog of the notice-grid type, owned by the top form. It is
            // given fixed font values together with the current DockManager.OtherFont, size and
            // style.
            changeFontItem.Click += (a,b) => new CustomFontDialog(MainForm.GetTopForm(FindForm()), null,  CustomFontDialog.FontDialogType.NoticeGrid, true, false, @"Microsoft Sans Serif", 8, System.Drawing.FontStyle.Regular, DockManager.OtherFont, DockManager.OtherFontSize, DockManager.OtherFontStyle).Show(MainForm.GetTopForm(FindForm()));
            ContextMenuStrip.Items.Add(changeFontItem);


            ContextMenuStrip.Items.Add(new ToolStripSeparator());


            var removeItem = new CustomMenuItem
            {
                Text = Language.Remove,
            };
            removeItem.Click += DeleteItem;
            removeItem.Enabled = SelectedRows.Count > 0;
            ContextMenuStrip.Items.Add(removeItem);


            var clearItem = new CustomMenuItem
            {
                Text = Language.Clear
            };
            clearItem.Click += Clear;
            clearItem.Enabled = Rows.Count > 0;
            ContextMenuStrip.Items.Add(clearItem);

            ContextMenuStrip.Items.Add(new ToolStripSeparator());


            var findItem = new CustomMenuItem();
            findItem.Text = Language.Search;
            // The check mark mirrors whether the search box exists and is visible right now.
            findItem.Checked = SearchBox != null && SearchBox.Visible;
            findItem.Click += (a,b) => ToggleSearchBox();
            ContextMenuStrip.Items.Add(findItem);


            var optionsItem = new CustomMenuItem();
            optionsItem.Text = Language.Options;
            optionsItem.Click += (a,b) => Scripting.ExecuteAlias("/.!options -t " + Language.Monitor, WindowControl.SelectedWindow, null, 0, false, false, false);
            ContextMenuStrip.Items.Add(optionsItem);
        }

        void SaveAs(object sender, EventArgs e)
        {
            // A null or empty name from the save dialog means nothing is written; otherwise the
            // whole grid is turned to text and written without a byte order mark.
            var fileName = EventHandlers.Choose.SaveFile(MainForm.GetTopForm(FindForm()), Language.Notices + @".txt", "4", true);
            if (string.IsNullOrEmpty(fileName)) return;
            Files.WriteFileNoBom(fileName, Strings.DataGridToString(this, false), true);
        }

        void DeleteItem(object sender, EventArgs e)
        {
            // The selection is copied to an array first, because removing rows can change
            // SelectedRows while it is being looped over.
            var items = new CustomRow[SelectedRows.Count];
            SelectedRows.CopyTo(items);
            foreach(var item in items)
                RemoveRow(item);
        }

        void DataGridViewRowsAdded(object sender, EventArgs e)
        {
            // New rows scroll into view only if the grid doesn't have focus and was already at the
            // bottom. This keeps the user's place while they read older rows; Rows.Count - 1 is
            // the index of the newest row.
            if (Focused) return;
            if (!IsBottom) return;
            EnsureVisible(Rows.Count - 1);
        }

        void OnMouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (SelectedRow == null) return;
            var net = SelectedRow.Cells[1].Text;
            // Window names are built as "\x02" + name + "¦" + server name. Target and nick get the
            // same prefix so they can be matched against those names.
            var nick = "\x02" + SelectedRow.Cells[2].Text;
	        var targ = "\x02" + SelectedRow.Cells[3].Text;  

	        var message = SelectedRow.Cells[4].Text;
        
            foreach (var server in Options.Options.MainForm.IrcCore.Servers.Values)
            {
                // Servers are skipped until one has a network that Strings.Compare matches to the
                // row's network cell.
                if (server == null || !Strings.Compare(server.Network, net , true)) continue;
                var whoWindow = WindowControl.GetFormWindow(targ + "¦" + server.Name);
	            // The target's window is tried first and the nick's window second. If neither
	            // exists on the first matching server, the method returns without trying other
	            // servers.
	            if (whoWindow == null)
	            {
		            whoWindow = WindowControl.GetFormWindow(nick + "¦" + server.Name);
		            if (whoWindow == null) return;
	            }

                if (whoWindow.TextView == null) return;
                
                WindowControl.SetSelectedWindow(whoWindow.Name);

                whoWindow.TextView.ResetSearch(true);
               
                // The search is reset first so it starts fresh and finds the notice text, not a
                // match left over from an earlier search; break stops at the first matching
                // server.
                whoWindow.TextView.SearchForward(message, false, false, false, false, false);
                break;
            }
        }
    }
}
