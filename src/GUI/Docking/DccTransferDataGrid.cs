/*
 * Shows DCC file transfers in a grid and matches each row back to a transfer object in Dcc.Threads
 * by reading the row's cell texts. The context menu is rebuilt every time it opens. Its abort,
 * remove, delete and clear actions all go through one static Abort helper, which flags and cleans
 * up the transfer, can drop it from Dcc.Threads and, for received files, can move the file to the
 * recycle bin. Enter on the selected row, or a double-click on a row, opens the file named in the
 * hidden path cell after a confirmation. New rows scroll into view only while the grid is
 * unfocused and already scrolled to the bottom.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.Utils;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.DCC;
using ZensaLix.IRC.Scripting;

namespace ZensaLix.GUI.Docking
{
	sealed class DccTransferDataGrid : CustomDataGrid
	{
		internal DccTransferDataGrid()
		{
			AllowDelete = true;

			MenuPopup += ContextMenuStripOnOpening;

			// Column order fixes the cell indexes used throughout this class; index 1 is the full
			// path read by OpenFolder, OnKeyDown and the double-click handler, so inserting or
			// reordering columns shifts every index used below.
			CustomColumn column = new CustomColumn(this) {Name = "orgFilename", Visible = false};
			AddColumn(column);

			column = new CustomColumn(this) { Name = "filePath", Visible = false };
			AddColumn(column);

			column = new CustomColumn(this) { Name = "fileName", Width = 100, Text = Language.FileName };
			AddColumn(column);

			column = new CustomColumn(this) { Name = "nick", Width = 100, Text = Language.Nick };
			AddColumn(column);

			column = new CustomColumn(this) { Name = "type", Width = 100, Text = Language.Type };
			AddColumn(column);

			column = new CustomColumn(this) { Text = Language.IP, Name = "ip", Width = 100 };
			AddColumn(column);

			column = new CustomColumn(this) { Name = "size", Width = 100, Text = Language.Size, Enabled = false };
			AddColumn(column);

			column = new CustomColumn(this) { Name = "remaining", Width = 100, Text = Language.Remaining, Enabled = false };
			AddColumn(column);

			column = new CustomColumn(this) { Name = "percentage", Width = 100, Text = "Progress", Enabled = false };
			AddColumn(column);

			column = new CustomColumn(this) { Name = "speed", Width = 100, Text = Language.Speed };
			AddColumn(column);

			column = new CustomColumn(this) { Name = "average", Width = 100, Text = Language.AverageSpeed, Enabled = false };
			AddColumn(column);

			column = new CustomColumn(this) { Name = "estimate", Width = 100, Text = Language.Estimate };
			AddColumn(column);

			column = new CustomColumn(this) { Width = -1, AutoExpand = true, Name = "message", Text = Language.Message };
			AddColumn(column);

			BorderStyle = BorderStyle.None;
			AccessibleName = Language.DCCTransfers;
			BackColor = SystemColors.Window;
			ForeColor = SystemColors.WindowText;
			Dock = DockStyle.Fill;
			Location = Point.Empty;
			Name = "dataGridView";
			MultiSelect = true;
			SelectFirstRaw = false;
			Size = new Size(284, 227);
			TabIndex = 0;

			RowsAdded += DataGridViewRowsAdded;
			MouseDoubleClick += DataGridView1MouseDoubleClick;

			// Transfers that exist before the grid is built are each reported once through
			// Dcc.WriteLine, with a waiting status and empty extra fields.
			foreach (DccFile dccFile in Dcc.Threads)
				Dcc.WriteLine(dccFile, Language.Waiting, string.Empty, string.Empty);
		}

		/// <summary>
		/// Aborts every transfer shown, drops it from Dcc.Threads and then empties the grid. Abort
		/// never removes rows itself, so indexing Rows by position during the loop stays valid.
		/// </summary>
		internal void Clear(object sender, EventArgs e)
		{
			for (int i = 0; i < Rows.Count; i++)
				Abort(Rows[i], true, false, false);

			ClearRows();
		}

		/// <summary>
		/// Finds the transfer behind a row, stops it and returns whether the row may be removed.
		/// remove drops the transfer from Dcc.Threads, delete recycles the file of a received
		/// transfer, and completed turns the call into a no-op that returns false for a transfer
		/// that hasn't got all its bytes. A row with no matching transfer returns true, so callers
		/// still clear it.
		/// </summary>
		static bool Abort(CustomRow d, bool remove, bool delete, bool completed)
		{
			string nick = d.Cells[0].Text;
			string filename = d.Cells[3].Text;
			string type = d.Cells[4].Text;

			// The flag passed first is true only when the type cell reads SEND or SSEND; any other
			// type text is looked up with false.
			DccFile dccFile = Dcc.GetDccFile(Strings.Compare(type, "SEND", true) || Strings.Compare(type, "SSEND", true), filename, nick);
			if (dccFile == null)
			{
				Tools.SDebug("Abort DCC: transfer not found (" + nick + "/" + filename + "/" + type + ")");
				return true;
			}
			// With completed set, an unfinished transfer is left alone. For example, 500 of 1000
			// bytes returns false, so ClearCompleted keeps that row, while 1000 of 1000 falls
			// through and is aborted and removed.
			if (completed && dccFile.BytesTransfered < dccFile.FileSize)
				return false;
			d.Cells[8].Text = Language.Aborted;
			dccFile.Aborted = true;
			dccFile.Cleanup();

			// delete the file if it was aborted when recieving, don't do this with send because it might not be an incomplete send
			if (delete && !dccFile.IsSend)
			{
				// Any failure while moving the file is swallowed, so the abort still completes and
				// the transfer is still removed when requested.
				try { FileOperation.MoveToRecycleBin(dccFile.FilePath); }
				catch { }
			}

			if (remove)
				Dcc.Threads.Remove(dccFile);

			return true;
		}

		/// <summary>
		/// Rebuilds the whole menu each time it opens, so enabled and checked states match the
		/// selection and row count at that moment. Actions that need a selection are disabled when
		/// nothing is selected, and the clear actions are disabled when there are no rows.
		/// </summary>
		void ContextMenuStripOnOpening(object sender, CancelEventArgs e)
		{
			ContextMenuStrip.Items.Clear();

			e.Cancel = false;

			CustomMenuItem menuItem = new CustomMenuItem();

			menuItem.Text = Language.Abort;
			menuItem.Click += Abort;
			menuItem.Enabled = SelectedRows.Count > 0;

			ContextMenuStrip.Items.Add(menuItem);

			ContextMenuStrip.Items.Add(new ToolStripSeparator());

			menuItem = new CustomMenuItem();
			menuItem.Text = Language.Copy;
			menuItem.Click += (a, b) => Copy();
			menuItem.Enabled = SelectedRows.Count > 0;

			ContextMenuStrip.Items.Add(menuItem);

			menuItem = new CustomMenuItem();
			menuItem.Text = Language.OpenFolder;
			menuItem.Click += OpenFolder;
			menuItem.Enabled = SelectedRows.Count > 0;

			ContextMenuStrip.Items.Add(menuItem);

			ContextMenuStrip.Items.Add(new ToolStripSeparator());

			menuItem = new CustomMenuItem();
			menuItem.Text = Language.ChangeFont;
			// The font dialog gets fixed default font values plus the current shared font settings
			// from DockManager, and it is shown over the top-level form.
			menuItem.Click += (a, b) => new CustomFontDialog(MainForm.GetTopForm(FindForm()), null, CustomFontDialog.FontDialogType.DccTransferGrid, true, false, "Microsoft Sans Serif", 8, FontStyle.Regular, DockManager.OtherFont, DockManager.OtherFontSize, DockManager.OtherFontStyle).Show(MainForm.GetTopForm(FindForm()));
			ContextMenuStrip.Items.Add(menuItem);

			ContextMenuStrip.Items.Add(new ToolStripSeparator());

			menuItem = new CustomMenuItem();
			menuItem.Text = Language.Remove;
			menuItem.Click += Remove;
			menuItem.Enabled = SelectedRows.Count > 0;

			ContextMenuStrip.Items.Add(menuItem);

			menuItem = new CustomMenuItem();
			menuItem.Text = Language.RemoveAndDelete;
			menuItem.Click += Delete;
			menuItem.Enabled = SelectedRows.Count > 0;

			ContextMenuStrip.Items.Add(menuItem);

			menuItem = new CustomMenuItem();
			menuItem.Text = Language.ClearAll;
			menuItem.Click += Clear;
			menuItem.Enabled = Rows.Count > 0;

			ContextMenuStrip.Items.Add(menuItem);

			menuItem = new CustomMenuItem();
			menuItem.Text = Language.ClearCompleted;
			menuItem.Click += ClearCompleted;
			menuItem.Enabled = Rows.Count > 0;

			ContextMenuStrip.Items.Add(menuItem);

			ContextMenuStrip.Items.Add(new ToolStripSeparator());

			menuItem = new CustomMenuItem();
			menuItem.Text = Language.Search;
			menuItem.Checked = SearchBox != null && SearchBox.Visible;
			menuItem.Click += (a, b) => ToggleSearchBox();

			ContextMenuStrip.Items.Add(menuItem);

			menuItem = new CustomMenuItem();
			menuItem.Text = Language.Options;
			// Runs the options alias with the DCC page name as its -t argument in the selected
			// window.
			menuItem.Click += (a, b) => Scripting.ExecuteAlias("/.!options -t " + Language.Dcc, WindowControl.SelectedWindow, null, 0, false, false, false);

			ContextMenuStrip.Items.Add(menuItem);
		}

		/// <summary>
		/// Walks a copy of the rows because rows are removed during the loop. Only rows that Abort
		/// approves are removed, which covers finished transfers and rows whose transfer can no
		/// longer be found.
		/// </summary>
		void ClearCompleted(object sender, EventArgs e)
		{
			CustomRow[] rows = new CustomRow[Rows.Count];
			Rows.CopyTo(rows);
			foreach (CustomRow custRow in rows)
			{
				if (Abort(custRow, true, false, true))
					RemoveRow(custRow);
			}
		}

		/// <summary>
		/// With no row selected, opens the DCC folder if it exists; otherwise opens Explorer on the
		/// row's file path. A missing path makes the command do nothing, and failures to start
		/// Explorer are ignored.
		/// </summary>
		void OpenFolder(object sender, EventArgs e)
		{
			if (SelectedRow == null)
			{
				if (!Directory.Exists(Options.Dcc.DccPath))
					return;
				try
				{
					Process.Start("Explorer", Options.Dcc.DccPath);
				}
				catch
				{ }
			}
			else
			{
				try
				{
					if (!File.Exists(SelectedRow.Cells[1].Text))
						return;
					// The /select switch with the quoted path makes Explorer open the containing
					// folder with that file highlighted.
					Process.Start("Explorer", "/select,\"" + SelectedRow.Cells[1].Text + "\"");
				}
				catch { }
			}
		}

		/// <summary>
		/// Enter without modifiers on a selected row opens its file, and the key press is
		/// suppressed. Base handling still runs afterwards for every key.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.Modifiers == Keys.None && e.KeyCode == Keys.Return && SelectedRow != null)
			{
				// open file

				e.Handled = true;
				e.SuppressKeyPress = true;

				OpenFile(SelectedRow.Cells[1].Text);
			}

			base.OnKeyDown(e);
		}

		/// <summary>
		/// Asks for confirmation, checks that the file exists, then hands the path to Process.Start
		/// so the associated program opens it. A FileNotFoundException at start gets the same
		/// not-exists message as the earlier check, and any other exception is shown with its
		/// message instead of escaping the UI handler.
		/// </summary>
		static void OpenFile(string file)
		{
			if (RtlAwareBox.Show(Language.AreYouSureYouWantToOpenThisFile, Language.Warning, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) != DialogResult.OK)
				return;

			if (!File.Exists(file))
			{
				RtlAwareBox.Show(Language.FileDoesNotExists, Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			try
			{
				try
				{
					Process.Start(file);
				}
				catch (FileNotFoundException)
				{
					RtlAwareBox.Show(Language.FileDoesNotExists, Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			catch (Exception ex)
			{
				RtlAwareBox.Show("Error opening file: " + ex.Message, Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Aborts the selected transfers without removing them from Dcc.Threads or the grid; the
		/// selection is copied first so the loop works on a fixed set.
		/// </summary>
		void Abort(Object sender, EventArgs e)
		{
			CustomRow[] rows = new CustomRow[SelectedRows.Count];
			SelectedRows.CopyTo(rows);
			foreach (CustomRow customRow in rows)
				Abort(customRow, false, false, false);
		}

		/// <summary>
		/// Aborts each selected transfer, drops it from Dcc.Threads and removes its row. The copy
		/// keeps the loop stable while RemoveRow changes the selection.
		/// </summary>
		void Remove(Object sender, EventArgs e)
		{
			CustomRow[] rows = new CustomRow[SelectedRows.Count];
			SelectedRows.CopyTo(rows);
			foreach (CustomRow customRow in rows)
			{
				Abort(customRow, true, false, false);
				RemoveRow(customRow);
			}
		}

		/// <summary>
		/// Works like Remove but also passes delete, so a received file is moved to the recycle
		/// bin; Abort leaves the files of sends untouched.
		/// </summary>
		void Delete(Object sender, EventArgs e)
		{
			CustomRow[] rows = new CustomRow[SelectedRows.Count];
			SelectedRows.CopyTo(rows);
			foreach (CustomRow customRow in rows)
			{
				Abort(customRow, true, true, false);
				RemoveRow(customRow);
			}
		}

		/// <summary>
		/// Scrolls to a new last row only when the grid is unfocused and was already showing the
		/// bottom, so a user scrolled back through older transfers is not interrupted.
		/// </summary>
		void DataGridViewRowsAdded(object sender, EventArgs e)
		{
			if (!Focused && IsBottom)
				EnsureVisible(Rows.Count-1);
		}

		/// <summary>
		/// Opens the file of the row under the pointer's vertical position; a double-click on empty
		/// space does nothing.
		/// </summary>
		void DataGridView1MouseDoubleClick(object sender, MouseEventArgs e)
		{
			CustomRow row = GetRowByPoint(e.Y);
			if (row == null)
				return;
			OpenFile(row.Cells[1].Text);
		}
	}
}
