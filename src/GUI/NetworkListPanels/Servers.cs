/*
 * Shows the servers of the network currently selected in the owning NetworkList in a read-only
 * grid, and lets the user add, edit, remove and reorder them. UpdateServers rebuilds every grid
 * row from network.Servers. The NetworkServer object itself is kept in a hidden last column, so a
 * handler can map a selected row back to its list entry by reference. Each button handler looks up
 * the current network again, changes network.Servers directly, then calls UpdateServers and
 * reselects rows by comparing the stored objects. Selection changes decide which buttons are
 * enabled.
 */
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.Options;
using static ZensaLix.Options.Networks;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZensaLix.GUI.NetworkListPanels
{
    internal class Servers : Tab
    {
        /// <summary>
        /// Owner panel whose CurrentNetwork and GetNetwork supply the network every handler works
        /// on; it is also the parent for error boxes.
        /// </summary>
        private readonly NetworkList networkList;
        private IContainer components = null;
        private CustomButton serverDown;
        private CustomButton serverUp;
        private DataGridView serverGrid;
        private DataGridViewTextBoxColumn hostname;
        private DataGridViewTextBoxColumn Ports;
        private DataGridViewTextBoxColumn ssl;
        private DataGridViewTextBoxColumn pass;
        private DataGridViewTextBoxColumn Description;
        /// <summary>
        /// Hidden column whose cell values are the NetworkServer objects; handlers read it by the
        /// name "networkServer".
        /// </summary>
        private DataGridViewTextBoxColumn networkServer;
        private CustomButton removeServer;
        private CustomButton editServer;
        private CustomButton addServer;
        private TableLayoutPanel tableLayoutPanel1;

        internal Servers(NetworkList networkList)
        {
            this.networkList = networkList;
            InitializeComponent();

            AutoScroll = true;
            // InitializeComponent sets no captions, so every header and button text except the
            // literal SSL header comes from Language here.
            serverUp.Text = Language.Up;
            hostname.HeaderText = Language.Hostname;
            Ports.HeaderText = Language.Ports;
            ssl.HeaderText = @"SSL";
            pass.HeaderText = Language.Password;
            Description.HeaderText = Language.Description;
            removeServer.Text = Language.Remove;
            editServer.Text = Language.Edit;
            addServer.Text = Language.Add;
            serverDown.Text = Language.Down;

            serverGrid.RowPrePaint += DataGridView2OnRowPrePaint;
            serverGrid.SelectionChanged += ServerGridOnSelectionChanged;
            serverGrid.CellMouseDoubleClick += ServerGridOnCellMouseDoubleClick;
            addServer.Click += AddServerClick;
            editServer.Click += EditServerClick;
            removeServer.Click += RemoveServerClick;
            serverUp.Click += MoveServerUp;
            serverDown.Click += MoveServerDown;
        }

        /// <summary>
        /// Clears and refills the grid with one row per server in list order, so right after this
        /// call row i shows network.Servers[i]. With no current network the grid is left empty.
        /// </summary>
        internal void UpdateServers()
        {
            serverGrid.Rows.Clear();
            Network network = networkList.GetNetwork(networkList.CurrentNetwork);
            if (network == null) return;
            for (int i = 0; i < network.Servers.Count; i++)
            {
                NetworkServer server = network.Servers[i];
                // The SSL cell shows Yes when Ssl or Tls is set or Ports starts with "+" or "*";
                // for example, Ports "+6697" shows Yes with both flags false. The password cell
                // only says whether a non-empty password exists.
                serverGrid.Rows.Add(server.Hostname, server.Ports, server.Ssl || server.Ports.StartsWith("+", StringComparison.Ordinal) || server.Tls || server.Ports.StartsWith("*", StringComparison.Ordinal) ? Language.Yes : Language.No, !string.IsNullOrEmpty(server.Password) ? Language.Yes : Language.No, server.Description, server);
            }
        }

        /// <summary>
        /// Runs before each row paints and reassigns each default color of the row only when it
        /// differs from the compared theme color.
        /// </summary>
        private void DataGridView2OnRowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
        {
            DataGridViewRow row = serverGrid.Rows[e.RowIndex];
            if (row.DefaultCellStyle.BackColor != ThemeColors.Window) row.DefaultCellStyle.BackColor = ThemeColors.Window;
            if (row.DefaultCellStyle.ForeColor != ThemeColors.WindowText) row.DefaultCellStyle.ForeColor = ThemeColors.ControlText;
            if (row.DefaultCellStyle.SelectionBackColor != ThemeColors.Highlight) row.DefaultCellStyle.SelectionBackColor = ThemeColors.Highlight;
            if (row.DefaultCellStyle.SelectionForeColor != ThemeColors.HighlightText) row.DefaultCellStyle.SelectionForeColor = ThemeColors.HighlightText;
        }

        private void AddServerClick(object sender, EventArgs e)
        {
            Network network = networkList.GetNetwork(networkList.CurrentNetwork);
            if (network == null)
            {
                RtlAwareBox.Show(networkList, "No network selected", Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The dialog gets null as the server here, where edit passes the selected one. The
            // grid is rebuilt only when the dialog returns OK.
            AddEditServer add = new AddEditServer(network, null);
            if (add.ShowDialog() == DialogResult.OK) UpdateServers();
            serverGrid.Focus();
        }

        private void EditServerClick(object sender, EventArgs e)
        {
            // only edit one at a time
            if (serverGrid.SelectedRows.Count != 1) return;
            Network network = networkList.GetNetwork(networkList.CurrentNetwork);
            if (network == null)
            {
                RtlAwareBox.Show(networkList, "No network selected", Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Reads the NetworkServer from the hidden column of the single selected row.
            var networkServer = (NetworkServer)serverGrid.SelectedRows[0].Cells["networkServer"].Value;

            AddEditServer edit = new AddEditServer(network, networkServer);
            if (edit.ShowDialog() == DialogResult.OK) UpdateServers();
            // Runs whether or not the dialog was confirmed. It selects the row holding the edited
            // server, found by reference, and deselects every other row.
            for (int i = 0; i < serverGrid.RowCount; i++)
            {
                serverGrid.Rows[i].Selected = (NetworkServer)serverGrid.Rows[i].Cells["networkServer"].Value == networkServer;
            }
            serverGrid.Focus();
        }

        private void RemoveServerClick(object sender, EventArgs e)
        {
            Network network = networkList.GetNetwork(networkList.CurrentNetwork);
            if (network == null)
            {
                RtlAwareBox.Show(networkList, "No network selected", Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Removes the selected servers from the network list first; Contains skips any that
            // are not in it. The grid rows are dropped afterwards and the grid is rebuilt.
            for (int i = 0; i < serverGrid.SelectedRows.Count; i++)
            {
                var ns = (NetworkServer)serverGrid.SelectedRows[i].Cells["networkServer"].Value;
                if (network.Servers.Contains(ns)) network.Servers.Remove(ns);
            }

            foreach (DataGridViewRow item in serverGrid.SelectedRows)
            {
                serverGrid.Rows.Remove(item);
            }

            UpdateServers();
        }

        /// <summary>
        /// Moves each selected server one place earlier in network.Servers; for example, A,B,C with
        /// C selected becomes A,C,B. Several selected servers are moved one at a time, walking
        /// SelectedRows from its end, so the result depends on that order.
        /// </summary>
        private void MoveServerUp(object sender, EventArgs e)
        {
            if (serverGrid.Rows.Count == 0 || serverGrid.SelectedRows.Count == 0) return;
            Network network = networkList.GetNetwork(networkList.CurrentNetwork);
            if (network == null) return;
            // The top visible row is remembered because the rows are recreated below.
            var firstrow = serverGrid.FirstDisplayedScrollingRowIndex;
            var serverList = new List<NetworkServer>();
            for (int i = serverGrid.SelectedRows.Count - 1; i > -1; i--)
            {
                var ns = serverGrid.SelectedRows[i].Cells["networkServer"].Value as NetworkServer;
                if (ns == null) continue;
                serverList.Add(ns);
                for (int n = 0; n < network.Servers.Count; n++)
                {
                    if (network.Servers[n] != ns) continue;
                    // A server already at index 0 stays where it is.
                    if (n <= 0) break;
                    network.Servers.Remove(ns);
                    network.Servers.Insert(n - 1, ns);
                    break;
                }
            }
            UpdateServers();
            // UpdateServers recreated the rows, so the moved servers are reselected by reference.
            for (int i = 0; i < serverGrid.RowCount; i++)
            {
                var ns = serverGrid.Rows[i].Cells["networkServer"].Value as NetworkServer;
                if (ns == null) continue;
                serverGrid.Rows[i].Selected = serverList.Contains(ns);
            }
            // A value of 0 or less means the grid was not scrolled, so there is nothing to adjust.
            // Otherwise, if the last entry in SelectedRows is outside the visible area, the view
            // is scrolled one row above the saved position.
            if (firstrow <= 0) return;
            if (!serverGrid.DisplayRectangle.IntersectsWith(serverGrid.GetRowDisplayRectangle(serverGrid.SelectedRows[serverGrid.SelectedRows.Count - 1].Index, false)))
                serverGrid.FirstDisplayedScrollingRowIndex = firstrow - 1;
        }

        /// <summary>
        /// Mirror of MoveServerUp: each selected server moves one place later, walking SelectedRows
        /// from its start, and the last server stays in place.
        /// </summary>
        private void MoveServerDown(object sender, EventArgs e)
        {
            if (serverGrid.Rows.Count == 0 || serverGrid.SelectedRows.Count == 0) return;
            Network network = networkList.GetNetwork(networkList.CurrentNetwork);
            if (network == null) return;
            var firstrow = serverGrid.FirstDisplayedScrollingRowIndex;
            var serverList = new List<NetworkServer>();
            for (int i = 0; i < serverGrid.SelectedRows.Count; i++)
            {
                var ns = serverGrid.SelectedRows[i].Cells["networkServer"].Value as NetworkServer;
                if (ns == null) continue;
                serverList.Add(ns);
                for (int n = 0; n < network.Servers.Count; n++)
                {
                    if (network.Servers[n] != ns) continue;
                    if (n + 1 >= network.Servers.Count) break;
                    network.Servers.Remove(ns);
                    network.Servers.Insert(n + 1, ns);
                    break;
                }
            }
            UpdateServers();
            for (int i = 0; i < serverGrid.RowCount; i++)
            {
                var ns = serverGrid.Rows[i].Cells["networkServer"].Value as NetworkServer;
                if (ns == null) continue;
                serverGrid.Rows[i].Selected = serverList.Contains(ns);
            }
            // Scrolls one row below the saved position when the row of SelectedRows[0] lies
            // outside the visible area.
            if (!serverGrid.DisplayRectangle.IntersectsWith(serverGrid.GetRowDisplayRectangle(serverGrid.SelectedRows[0].Index, false)))
                serverGrid.FirstDisplayedScrollingRowIndex = firstrow + 1;
        }

        /// <summary>
        /// Only left double-clicks open the editor, and EditServerClick still ignores the click
        /// unless exactly one row is selected.
        /// </summary>
        private void ServerGridOnCellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            EditServerClick(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Filter is disabled while the buttons are updated and enabled again afterwards. Edit
        /// needs exactly one selected row, while remove and both move buttons need at least one.
        /// </summary>
        private void ServerGridOnSelectionChanged(object sender, EventArgs eventArgs)
        {
            networkList.Filter.Enabled = false;
            editServer.Enabled = (serverGrid.SelectedRows.Count == 1);
            removeServer.Enabled = (serverGrid.SelectedRows.Count > 0);
            serverDown.Enabled = (serverGrid.SelectedRows.Count > 0);
            serverUp.Enabled = (serverGrid.SelectedRows.Count > 0);
            networkList.Filter.Enabled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid spans all six rows of the left column, and the buttons sit in the right column
        /// with a fixed 20-pixel spacer row before Up and Down. Every button but Add starts
        /// disabled. All columns are read-only and not sortable, so the row order stays the list
        /// order.
        /// </summary>
        private void InitializeComponent()
        {
            serverDown = new CustomButton();
            serverUp = new CustomButton();
            serverGrid = new DataGridView();
            hostname = new DataGridViewTextBoxColumn();
            Ports = new DataGridViewTextBoxColumn();
            ssl = new DataGridViewTextBoxColumn();
            pass = new DataGridViewTextBoxColumn();
            Description = new DataGridViewTextBoxColumn();
            networkServer = new DataGridViewTextBoxColumn();
            removeServer = new CustomButton();
            editServer = new CustomButton();
            addServer = new CustomButton();
            tableLayoutPanel1 = new TableLayoutPanel();
            ((ISupportInitialize)(serverGrid)).BeginInit();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // serverDown
            // 
            serverDown.AutoSize = true;
            serverDown.Enabled = false;
            serverDown.Location = new System.Drawing.Point(384, 139);
            serverDown.Name = "serverDown";
            serverDown.Size = new System.Drawing.Size(75, 23);
            serverDown.TabIndex = 5;
            serverDown.UseVisualStyleBackColor = true;
            // 
            // serverUp
            // 
            serverUp.AutoSize = true;
            serverUp.Enabled = false;
            serverUp.Location = new System.Drawing.Point(384, 110);
            serverUp.Name = "serverUp";
            serverUp.Size = new System.Drawing.Size(75, 23);
            serverUp.TabIndex = 4;
            serverUp.UseVisualStyleBackColor = true;
            // 
            // serverGrid
            // 
            serverGrid.AllowUserToAddRows = false;
            serverGrid.AllowUserToDeleteRows = false;
            serverGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            serverGrid.BorderStyle = BorderStyle.Fixed3D;
            serverGrid.CellBorderStyle = DataGridViewCellBorderStyle.None;
            serverGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            serverGrid.Columns.AddRange(new DataGridViewColumn[] { hostname, Ports, ssl, pass, Description, networkServer });
            serverGrid.Dock = DockStyle.Fill;
            serverGrid.EnableHeadersVisualStyles = false;
            serverGrid.Location = new System.Drawing.Point(3, 3);
            serverGrid.Name = "serverGrid";
            serverGrid.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            serverGrid.RowHeadersVisible = false;
            serverGrid.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            tableLayoutPanel1.SetRowSpan(serverGrid, 6);
            serverGrid.RowTemplate.Height = 18;
            serverGrid.RowTemplate.Resizable = DataGridViewTriState.False;
            serverGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            serverGrid.ShowCellErrors = false;
            serverGrid.ShowEditingIcon = false;
            serverGrid.ShowRowErrors = false;
            serverGrid.Size = new System.Drawing.Size(375, 161);
            serverGrid.TabIndex = 0;
            // 
            // hostname
            // 
            hostname.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            hostname.Name = "hostname";
            hostname.ReadOnly = true;
            hostname.SortMode = DataGridViewColumnSortMode.NotSortable;
            hostname.Width = 59;
            // 
            // Ports
            // 
            Ports.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            Ports.Name = "Ports";
            Ports.ReadOnly = true;
            Ports.SortMode = DataGridViewColumnSortMode.NotSortable;
            Ports.Width = 37;
            // 
            // ssl
            // 
            ssl.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            ssl.Name = "ssl";
            ssl.ReadOnly = true;
            ssl.SortMode = DataGridViewColumnSortMode.NotSortable;
            ssl.Width = 25;
            // 
            // pass
            // 
            pass.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            pass.Name = "pass";
            pass.ReadOnly = true;
            pass.SortMode = DataGridViewColumnSortMode.NotSortable;
            pass.Width = 35;
            // 
            // Description
            // 
            Description.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            Description.Name = "Description";
            Description.ReadOnly = true;
            Description.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // networkServer
            // 
            networkServer.HeaderText = "";
            networkServer.Name = "networkServer";
            networkServer.ReadOnly = true;
            networkServer.SortMode = DataGridViewColumnSortMode.NotSortable;
            networkServer.Visible = false;
            // 
            // removeServer
            // 
            removeServer.AutoSize = true;
            removeServer.Enabled = false;
            removeServer.Location = new System.Drawing.Point(384, 61);
            removeServer.Name = "removeServer";
            removeServer.Size = new System.Drawing.Size(75, 23);
            removeServer.TabIndex = 3;
            removeServer.UseVisualStyleBackColor = true;
            // 
            // editServer
            // 
            editServer.AutoSize = true;
            editServer.Enabled = false;
            editServer.Location = new System.Drawing.Point(384, 32);
            editServer.Name = "editServer";
            editServer.Size = new System.Drawing.Size(75, 23);
            editServer.TabIndex = 2;
            editServer.UseVisualStyleBackColor = true;
            // 
            // addServer
            // 
            addServer.AutoSize = true;
            addServer.Location = new System.Drawing.Point(384, 3);
            addServer.Name = "addServer";
            addServer.Size = new System.Drawing.Size(75, 23);
            addServer.TabIndex = 1;
            addServer.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(addServer, 1, 0);
            tableLayoutPanel1.Controls.Add(serverGrid, 0, 0);
            tableLayoutPanel1.Controls.Add(serverDown, 1, 5);
            tableLayoutPanel1.Controls.Add(editServer, 1, 1);
            tableLayoutPanel1.Controls.Add(serverUp, 1, 4);
            tableLayoutPanel1.Controls.Add(removeServer, 1, 2);
            tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 6;
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.Size = new System.Drawing.Size(462, 167);
            tableLayoutPanel1.TabIndex = 0;
            // 
            // Servers
            // 
            Controls.Add(tableLayoutPanel1);
            Name = "Servers";
            Size = new System.Drawing.Size(467, 174);
            ((ISupportInitialize)(serverGrid)).EndInit();
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
