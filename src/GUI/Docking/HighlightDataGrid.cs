/*
 * Lists highlighted messages with time, network, channel, nick and message columns, and offers
 * actions on them through a context menu rebuilt each time it opens. Links found in the selected
 * message fill the open and copy submenus, and the grid can be saved to a text file, cleared or
 * pruned. A double-click or Enter on the selected row finds a server on the same network, switches
 * to the channel or query window with that name and searches its text view for the message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.EventHandlers;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI.Docking
{
	sealed class HighlightDataGrid : CustomDataGrid
	{
		internal HighlightDataGrid()
		{
			AllowDelete = true;

			// Column order sets the cell indexes read later: 1 is network, 2 is channel and 4 is
			// message.
			CustomColumn column = new CustomColumn(this) { Name = "time", Text = Language.Time, Width = 100, Numeric = true };
			AddColumn(column);

			column = new CustomColumn(this) { Name = "network", Text = Language.Network, Width = 100 };
			AddColumn(column);

			column = new CustomColumn(this) { Name = "channel", Text = Language.Channel, Width = 100 };
			AddColumn(column);

			column = new CustomColumn(this) { Name = "nick", Text = Language.Nick, Width = 100 };
			AddColumn(column);

			column = new CustomColumn(this) { Name = "message", Text = Language.Message, Width = -1, AutoExpand = true };
			AddColumn(column);

			MenuPopup += ContextMenuStripOnOpening;

			AccessibleName = Language.Highlights;
			BackColor = SystemColors.Window;
			ForeColor = SystemColors.WindowText;
			BorderStyle = BorderStyle.None;
			Dock = DockStyle.Fill;
			Location = Point.Empty;
			MultiSelect = true;
			SelectFirstRaw = false;
			Size = new Size(284, 227);
			TabIndex = 0;

			RowsAdded += DataGridViewRowsAdded;
			MouseDoubleClick += OnMouseDoubleClick;
		}

		internal void Clear(object sender, EventArgs e)
		{
			ClearRows();
		}

		/// <summary>
		/// Enter on a selected row runs the double-click handler, which reads SelectedRow instead
		/// of the mouse position, so empty MouseEventArgs are enough.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.Modifiers == Keys.None && e.KeyCode == Keys.Return && SelectedRow != null)
			{
				// open highlight

				e.Handled = true;
				e.SuppressKeyPress = true;

				base.OnKeyDown(e);

				OnMouseDoubleClick(this, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
			}

			base.OnKeyDown(e);
		}

		/// <summary>
		/// Rebuilt each time it opens, so each item's enabled state, the monitoring label and the
		/// link submenus match the current selection and state.
		/// </summary>
		void ContextMenuStripOnOpening(object sender, CancelEventArgs e)
		{
			ContextMenuStrip.Items.Clear();

			e.Cancel = false;

			// Links are parsed only from the message cell of SelectedRow. With nothing selected
			// the list stays empty and both link menus are disabled.
			List<Urls.UrlItem> urlItems = new List<Urls.UrlItem>();
			if (SelectedRow != null)
				Urls.ParseUrl(SelectedRow.Cells[4].Text, false, false, urlItems);

			CustomMenuItem menuItem = new CustomMenuItem();

			menuItem.Text = Language.Copy;
			menuItem.Click += (a, b) => Copy();
			menuItem.Enabled = SelectedRows.Count > 0;

			ContextMenuStrip.Items.Add(menuItem);

			menuItem = new CustomMenuItem();
			menuItem.Text = "Open link";
			menuItem.Enabled = urlItems.Count > 0;
			for (int i = 0; i < urlItems.Count; i++)
			{
				// The URL is copied to a local inside the loop so each click handler captures its
				// own link.
				string url = urlItems[i].Url;
				CustomMenuItem item = new CustomMenuItem();
				item.Text = url;
				item.Click += (a, b) =>
				{
					string action;
					// The link is opened only when LinkWarning returns true; the action string it
					// puts out is not used here.
					if (LinkWarnings.LinkWarning(url, FindForm(), out action))
						Files.OpenLink(url);
				};
				menuItem.DropDownItems.Add(item);
			}

			ContextMenuStrip.Items.Add(menuItem);

			menuItem = new CustomMenuItem();
			menuItem.Text = Language.CopyLink;
			menuItem.Enabled = urlItems.Count > 0;
			for (int i = 0; i < urlItems.Count; i++)
			{
				string url = urlItems[i].Url;
				CustomMenuItem item = new CustomMenuItem();
				item.Text = url;
				item.Click += (a, b) => ClipBoard.Copy(url, false);
				menuItem.DropDownItems.Add(item);
			}

			ContextMenuStrip.Items.Add(menuItem);

			menuItem = new CustomMenuItem();
			menuItem.Text = Language.SaveAs;
			menuItem.Enabled = Rows.Count > 0;
			menuItem.Click += SaveAs;

			ContextMenuStrip.Items.Add(menuItem);

			ContextMenuStrip.Items.Add(new ToolStripSeparator());

			menuItem = new CustomMenuItem();
			// The label shows the current monitoring flag. Clicking flips the flag and saves the
			// monitor settings at once.
			menuItem.Text = DockManager.MonitorHighlights ? Language.StopMonitoring : Language.StartMonitoring;
			menuItem.Click += (a, b) =>
			{
				DockManager.MonitorHighlights = !DockManager.MonitorHighlights;
				DockManager.SaveMonitors();
			};

			ContextMenuStrip.Items.Add(menuItem);

			ContextMenuStrip.Items.Add(new ToolStripSeparator());

			menuItem = new CustomMenuItem();
			menuItem.Text = Language.ChangeFont;
			menuItem.Click += (a, b) => new CustomFontDialog(MainForm.GetTopForm(FindForm()), null, CustomFontDialog.FontDialogType.HighlightGrid, true, false, "Microsoft Sans Serif", 8, FontStyle.Regular, DockManager.OtherFont, DockManager.OtherFontSize, DockManager.OtherFontStyle).Show(MainForm.GetTopForm(FindForm()));

			ContextMenuStrip.Items.Add(menuItem);

			ContextMenuStrip.Items.Add(new ToolStripSeparator());

			menuItem = new CustomMenuItem();
			menuItem.Text = Language.Remove;
			menuItem.Enabled = SelectedRows.Count > 0;
			menuItem.Click += DeleteItem;

			ContextMenuStrip.Items.Add(menuItem);

			menuItem = new CustomMenuItem();
			menuItem.Text = Language.Clear;
			menuItem.Enabled = Rows.Count > 0;
			menuItem.Click += Clear;

			ContextMenuStrip.Items.Add(menuItem);

			ContextMenuStrip.Items.Add(new ToolStripSeparator());

			menuItem = new CustomMenuItem();
			menuItem.Text = Language.Search;
			menuItem.Checked = SearchBox != null && SearchBox.Visible;
			menuItem.Click += (a, b) => ToggleSearchBox();

			ContextMenuStrip.Items.Add(menuItem);

			menuItem = new CustomMenuItem();
			menuItem.Text = Language.Options;
			menuItem.Click += (a, b) => IRC.Scripting.Scripting.ExecuteAlias("/.!options -t " + Language.Highlights, WindowControl.SelectedWindow, null, 0, false, false, false);

			ContextMenuStrip.Items.Add(menuItem);
		}

		void SaveAs(object sender, EventArgs e)
		{
			// Suggests a file name built from the highlights title. A null or empty result means
			// nothing is chosen, so nothing is written.
			string file = Choose.SaveFile(MainForm.GetTopForm(FindForm()), Language.Highlights + ".txt", "4", true);
			if (string.IsNullOrEmpty(file))
				return;

			// Writes the grid's text form to the chosen file without a byte order mark.
			Files.WriteFileNoBom(file, Strings.DataGridToString(this, false), true);
		}

		/// <summary>
		/// Copies the selection first because removing rows changes SelectedRows during the loop.
		/// </summary>
		void DeleteItem(object sender, EventArgs e)
		{
			CustomRow[] rows = new CustomRow[SelectedRows.Count];
			SelectedRows.CopyTo(rows);
			foreach (CustomRow customRow in rows)
				RemoveRow(customRow);
		}

		/// <summary>
		/// Keeps the newest highlight in view only while the grid is unfocused and already scrolled
		/// to the bottom.
		/// </summary>
		void DataGridViewRowsAdded(object sender, EventArgs e)
		{
			if (!Focused && IsBottom)
				EnsureVisible(Rows.Count-1);
		}

		/// <summary>
		/// Ignores the mouse arguments and uses the selected row. Null servers are skipped, and
		/// only the first server whose network matches is tried. The loop breaks after that server
		/// whether or not a window is found, so other servers on the same network are never
		/// searched.
		/// </summary>
		void OnMouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (SelectedRow == null)
				return;

			string network = SelectedRow.Cells[1].Text;
			string channel = SelectedRow.Cells[2].Text;
			string message = SelectedRow.Cells[4].Text;

			foreach (Server server in Options.Options.MainForm.IrcCore.Servers.Values)
			{
				if (server == null || !Strings.Compare(server.Network, network, true))
					continue;

				// find window
				FormWindow chanWin = WindowControl.GetFormWindow(channel + '¦' + server.Name);

				// look for query
				if (chanWin == null)
				{
					chanWin = WindowControl.GetFormWindow('\u0002' + channel + '¦' + server.Name);
					if (chanWin == null)
						break;
				}

				// this shouldn't happen, but jic
				if (chanWin.TextView == null)
					break;

				// The window is selected before searching, and the previous search is reset so
				// SearchForward starts fresh for this message text.
				WindowControl.SetSelectedWindow(chanWin.Name);

				chanWin.TextView.ResetSearch(true);

				chanWin.TextView.SearchForward(message, false, false, false, false, false);
				break;
			}
		}
	}
}
