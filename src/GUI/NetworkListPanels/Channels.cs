/*
 * Lists the channels of the network currently selected in the owning NetworkList and lets the user
 * add, edit, remove, reorder and flag them. Each grid row shows name, password, autojoin text and
 * description in columns 0 to 3, and holds the NetworkChannel object itself in hidden column 4.
 * Handlers cast that cell back to find the channel in network.Channels by reference. Most changes
 * go to network.Channels first, and then UpdateChannels rebuilds every row from it. The move
 * handlers remember the selected channel objects before the rebuild and select them again
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;
using static ZensaLix.Options.Networks;

namespace ZensaLix.GUI.NetworkListPanels {

	internal partial class Channels : Controls.NewTabControl.Tab 
	{
		/// <summary>
		/// Owner panel that supplies the current network and the Filter control. RemoveChannelClick
		/// also calls it back to refresh servers.
		/// </summary>
		private readonly NetworkList networkList;

		internal Channels(NetworkList networkList) {
			this.networkList = networkList;
			// InitializeComponent has to run first, because it creates every control that the
			// lines below set text on or hook events to.
			InitializeComponent();
			AutoScroll = true;
			channelDown.Text = Language.Down;
			channelUp.Text = Language.Up;
			autoJoinChannels.Text = Language.EnableAutojoin;
			label10.Text = String.Format("{0}:", Language.DelayBetweenJoins);
			delayBetweenJoins.Suffix = Language.seconds;
			joinDelay.Suffix = Language.seconds;
			label9.Text = String.Format("{0}:", Language.Delay);
			dataGridViewTextBoxColumn1.HeaderText = Language.Name;
			Key.HeaderText = Language.Password;
			Autojoin.HeaderText = Language.Autojoin;
			dataGridViewTextBoxColumn3.HeaderText = Language.Description;
			removeChannel.Text = Language.Remove;
			editChannel.Text = Language.Edit;
			addChannel.Text = Language.Add;
			addChannel.Click += AddChannelClick;
			editChannel.Click += EditChannelClick;
			removeChannel.Click += RemoveChannelClick;
			channelDown.Click += MoveChannelDown;
			channelUp.Click += MoveChannelUp;
			channelGrid.RowPrePaint += DataGridView2OnRowPrePaint;
			channelGrid.SelectionChanged += ChannelGridOnSelectionChanged;
			channelGrid.CellMouseDoubleClick += ChannelGridOnCellMouseDoubleClick;
			channelGrid.KeyDown += ChannelGridOnKeyDown;
			channelGrid.ContextMenuStrip = new CustomContextMenu();
			channelGrid.ContextMenuStrip.Opening += ChannelContextMenuStripOnOpening;
			// A right-click on a data row selects that row, so the context menu acts on what was
			// clicked. Header clicks have RowIndex -1 and are ignored. Holding Shift adds the row
			// to the current selection instead of replacing it.
			channelGrid.CellMouseDown += (sender, e) => {
				if (e.Button != MouseButtons.Right) {
					return;
				}

				if (e.RowIndex > -1) {
					if (ModifierKeys != Keys.Shift) {
						channelGrid.ClearSelection();
					}
					channelGrid.Rows[e.RowIndex].Selected = true;
				}
			};
			autoJoinChannels.Checked = true;
		}

		/// <summary>
		/// The next three accessors give the owner direct access to the autojoin checkbox and the
		/// two delay inputs. The delay inputs are exposed as plain NumericUpDown.
		/// </summary>
		internal CustomCheckBox AutoJoinChannels {
			get { return autoJoinChannels; }
		}

		internal NumericUpDown JoinDelay {
			get { return joinDelay; }
		}

		internal NumericUpDown DelayBetweenJoins {
			get { return delayBetweenJoins; }
		}

		/// <summary>
		/// Reapplies theme colours to each row's style just before it paints, so rows follow the
		/// current theme. Each value is written only when it differs from the theme colour.
		/// </summary>
		private void DataGridView2OnRowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e) {
			DataGridViewRow item = channelGrid.Rows[e.RowIndex];
			if (item.DefaultCellStyle.BackColor != ThemeColors.Window) {
				item.DefaultCellStyle.BackColor = ThemeColors.Window;
			}

			if (item.DefaultCellStyle.ForeColor != ThemeColors.WindowText) {
				item.DefaultCellStyle.ForeColor = ThemeColors.ControlText;
			}

			if (item.DefaultCellStyle.SelectionBackColor != ThemeColors.Highlight) {
				item.DefaultCellStyle.SelectionBackColor = ThemeColors.Highlight;
			}

			if (item.DefaultCellStyle.SelectionForeColor != ThemeColors.HighlightText) {
				item.DefaultCellStyle.SelectionForeColor = ThemeColors.HighlightText;
			}
		}

		/// <summary>
		/// The menu is rebuilt on every opening so that its Enabled and Checked states match the
		/// current selection. Checked shows only the first selected channel's flag. A click flips
		/// each selected channel on its own, so a mixed selection stays mixed but inverted.
		/// </summary>
		private void ChannelContextMenuStripOnOpening(object sender, CancelEventArgs e) {
			e.Cancel = false;
			channelGrid.ContextMenuStrip.Items.Clear();
			var menuItem = new CustomMenuItem();
			menuItem.Text = Language.Autojoin;
			menuItem.Enabled = channelGrid.SelectedRows.Count > 0;
			if (channelGrid.SelectedRows.Count > 0) {
				menuItem.Checked = ((NetworkChannel)channelGrid.SelectedRows[0].Cells[4].Value).AutoJoin;
			}
			menuItem.Click += (a, b) => {
				foreach (DataGridViewRow row in channelGrid.SelectedRows) {
					var channle = (NetworkChannel)row.Cells[4].Value;
					if (channle != null) {
						channle.AutoJoin = !channle.AutoJoin;
						// The autojoin text cell is patched in place, so no rebuild is needed.
						row.Cells[2].Value = channle.AutoJoin ? Language.Yes : Language.No;
					}
				}
			};

			channelGrid.ContextMenuStrip.Items.Add(menuItem);
			menuItem = new CustomMenuItem();
			menuItem.Text = Language.MinimizeOnJoin;
			menuItem.Enabled = channelGrid.SelectedRows.Count > 0;
			if (channelGrid.SelectedRows.Count > 0) {
				menuItem.Checked = ((NetworkChannel)channelGrid.SelectedRows[0].Cells[4].Value).Minimize;
			}
			// Minimize has no grid column, so only the channel object changes.
			menuItem.Click += (a, b) => {
				foreach (DataGridViewRow row in channelGrid.SelectedRows) {
					var channel = (NetworkChannel)row.Cells[4].Value;
					if (channel != null) {
						channel.Minimize = !channel.Minimize;
					}
				}
			};

			channelGrid.ContextMenuStrip.Items.Add(menuItem);
		}

		/// <summary>
		/// Space with no modifier toggles autojoin on every selected row, the same as the context
		/// menu item, and updates column 2 to match.
		/// </summary>
		private void ChannelGridOnKeyDown(object sender, KeyEventArgs e) {
			if (e.Modifiers == Keys.None && e.KeyCode == Keys.Space) {
				for (int i = 0; i < channelGrid.SelectedRows.Count; i++) {
					var channel = (NetworkChannel)channelGrid.SelectedRows[i].Cells[4].Value;
					channel.AutoJoin = !channel.AutoJoin;
					channelGrid.SelectedRows[i].Cells[2].Value = channel.AutoJoin ? Language.Yes : Language.No;
				}
			}
		}

		/// <summary>
		/// A left double-click opens the editor. EditChannelClick does nothing unless exactly one
		/// row is selected.
		/// </summary>
		private void ChannelGridOnCellMouseDoubleClick(object sender,
			DataGridViewCellMouseEventArgs e) {
			if (e.Button != MouseButtons.Left) {
				return;
			}

			EditChannelClick(sender, EventArgs.Empty);
		}

		private void ChannelGridOnSelectionChanged(object sender, EventArgs e) {
			networkList.Filter.Enabled = false;
			// Edit needs exactly one selected row, while remove and move accept any non-empty
			// selection.
			editChannel.Enabled = channelGrid.SelectedRows.Count == 1;
			removeChannel.Enabled = channelGrid.SelectedRows.Count > 0;
			channelDown.Enabled = channelGrid.SelectedRows.Count > 0;
			channelUp.Enabled = channelGrid.SelectedRows.Count > 0;
			networkList.Filter.Enabled = true;
		}

		/// <summary>
		/// Clears the grid before anything else, so when no network is selected the grid is left
		/// empty.
		/// </summary>
		internal void UpdateChannels() {
			channelGrid.Rows.Clear();
			Network network = networkList.GetNetwork(networkList.CurrentNetwork);
			if (network == null) {
				return;
			}
			for (int i = 0; i < network.Channels.Count; i++) {
				channelGrid.Rows.Add(new object[] {
					network.Channels[i].Name,
					network.Channels[i].Password,
					network.Channels[i].AutoJoin ? Language.Yes : Language.No,
					network.Channels[i].Description,
					network.Channels[i]
				});
			}
		}

		private void AddChannelClick(object sender, EventArgs e) {
			Network network = networkList.GetNetwork(networkList.CurrentNetwork);
			if (network == null) {
				RtlAwareBox.Show(networkList, "No network selected", Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			// A null channel is passed here, whereas EditChannelClick passes the selected one. The
			// grid is rebuilt only when the dialog returns OK.
			var addEditChannel = new AddEditChannel(network, null);
			if (addEditChannel.ShowDialog() == DialogResult.OK) {
				UpdateChannels();
			}
			channelGrid.Focus();
		}

		private void EditChannelClick(object sender, EventArgs e) {
			if (channelGrid.SelectedRows.Count != 1) {
				return;
			}
			Network network = networkList.GetNetwork(networkList.CurrentNetwork);
			if (network == null) {
				RtlAwareBox.Show(networkList, "No network selected", Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			var value =
				(NetworkChannel)channelGrid.SelectedRows[0].Cells[4].Value;
			var addEditChannel = new AddEditChannel(network, value);
			if (addEditChannel.ShowDialog() == DialogResult.OK) {
				UpdateChannels();
			}
			// The rebuild clears the selection, so the edited channel is selected again by
			// matching the object reference in column 4.
			for (int i = 0; i < channelGrid.RowCount; i++) {
				channelGrid.Rows[i].Selected = (NetworkChannel)channelGrid.Rows[i].Cells[4].Value == value;
			}
			channelGrid.Focus();
		}

		private void RemoveChannelClick(object sender, EventArgs e) {
			Network network = networkList.GetNetwork(networkList.CurrentNetwork);
			if (network == null) {
				RtlAwareBox.Show(networkList, "No network selected", Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			// Channels are removed from the network's list before their rows are removed from the
			// grid, because column 4 of those rows is what identifies them.
			for (int i = 0; i < channelGrid.SelectedRows.Count; i++) {
				var value =
					(NetworkChannel)channelGrid.SelectedRows[i].Cells[4].Value;
				if (network.Channels.Contains(value)) {
					network.Channels.Remove(value);
				}
			}
			foreach (DataGridViewRow row in channelGrid.SelectedRows) {
				channelGrid.Rows.Remove(row);
			}
			networkList.UpdateServers();
		}

		private void MoveChannelUp(object sender, EventArgs e) {
			if (channelGrid.Rows.Count == 0 || channelGrid.SelectedRows.Count == 0) {
				return;
			}
			Network network = networkList.GetNetwork(networkList.CurrentNetwork);
			if (network == null) {
				return;
			}
			// The scroll position is saved before UpdateChannels clears and refills the rows.
			var firstIndex = channelGrid.FirstDisplayedScrollingRowIndex;
			var channelNames = new List<NetworkChannel>();
			// Each selected channel moves up one place by Remove followed by Insert at j - 1. For
			// example, [A, B, C] with B selected becomes [B, A, C]. A channel already at index 0
			// stays put.
			for (int i = channelGrid.SelectedRows.Count - 1; i > -1; i--) {
				var channel = channelGrid.SelectedRows[i].Cells[4].Value as NetworkChannel;
				if (channel != null) {
					channelNames.Add(channel);
					for (int j = 0; j < network.Channels.Count; j++) {
						if (network.Channels[j] != channel) {
							continue;
						}

						if (j <= 0) {
							break;
						}

						network.Channels.Remove(channel);
						network.Channels.Insert(j - 1, channel);
						break;
					}
				}
			}

			UpdateChannels();
			for (int i = 0; i < channelGrid.RowCount; i++) {
				var channel = channelGrid.Rows[i].Cells[4].Value as NetworkChannel;
				if (channel != null) {
					channelGrid.Rows[i].Selected = channelNames.Contains(channel);
				}
			}

			// If the view was scrolled down and the last selected row is now off screen, it
			// scrolls up one row.
			if (firstIndex <= 0) {
				return;
			}
			var rect = channelGrid.DisplayRectangle.IntersectsWith(
				channelGrid.GetRowDisplayRectangle(channelGrid.SelectedRows[channelGrid.SelectedRows.Count - 1].Index, false));
			if (!rect) {
				channelGrid.FirstDisplayedScrollingRowIndex = firstIndex - 1;
			}
		}

		/// <summary>
		/// Mirror of MoveChannelUp. Each selected channel is reinserted at j + 1, so [A, B, C] with
		/// B selected becomes [A, C, B], and the last channel stays put.
		/// </summary>
		private void MoveChannelDown(object sender, EventArgs e) {
			if (channelGrid.Rows.Count == 0 || channelGrid.SelectedRows.Count == 0) {
				return;
			}
			Network network = networkList.GetNetwork(networkList.CurrentNetwork);
			if (network == null) {
				return;
			}
			var firstIndex = channelGrid.FirstDisplayedScrollingRowIndex;
			var channelNames = new List<NetworkChannel>();
			for (int i = 0; i < channelGrid.SelectedRows.Count; i++) {
				var channel = channelGrid.SelectedRows[i].Cells[4].Value as NetworkChannel;
				if (channel != null) {
					channelNames.Add(channel);
					for (int j = 0; j < network.Channels.Count; j++) {
						if (network.Channels[j] != channel) {
							continue;
						}

						if (j + 1 >= network.Channels.Count) {
							break;
						}

						network.Channels.Remove(channel);
						network.Channels.Insert(j + 1, channel);
						break;
					}
				}
			}

			UpdateChannels();
			for (int i = 0; i < channelGrid.RowCount; i++) {
				var channel = channelGrid.Rows[i].Cells[4].Value as NetworkChannel;
				if (channel != null) {
					channelGrid.Rows[i].Selected = channelNames.Contains(channel);
				}
			}

			// If the first selected row is no longer visible, the view scrolls down one row from
			// the saved position.
			var rect = channelGrid.DisplayRectangle.IntersectsWith(
				channelGrid.GetRowDisplayRectangle(channelGrid.SelectedRows[0].Index, false));
			if (!rect) {
				channelGrid.FirstDisplayedScrollingRowIndex = firstIndex + 1;
			}
		}
	}
}
