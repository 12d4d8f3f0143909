namespace ZensaLix.GUI.NetworkListPanels {
	partial class Channels {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.channelDown = new ZensaLix.GUI.Controls.CustomButton();
			this.channelUp = new ZensaLix.GUI.Controls.CustomButton();
			this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
			this.autoJoinChannels = new ZensaLix.GUI.Controls.CustomCheckBox();
			this.label10 = new System.Windows.Forms.Label();
			this.delayBetweenJoins = new ZensaLix.GUI.Controls.CustomNumeric();
			this.removeChannel = new ZensaLix.GUI.Controls.CustomButton();
			this.channelGrid = new System.Windows.Forms.DataGridView();
			this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Key = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Autojoin = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.networkChannel = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.editChannel = new ZensaLix.GUI.Controls.CustomButton();
			this.addChannel = new ZensaLix.GUI.Controls.CustomButton();
			this.label9 = new System.Windows.Forms.Label();
			this.joinDelay = new ZensaLix.GUI.Controls.CustomNumeric();
			this.tableLayoutPanel5.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.delayBetweenJoins)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.channelGrid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.joinDelay)).BeginInit();
			this.SuspendLayout();
			// 
			// channelDown
			// 
			this.channelDown.AutoSize = true;
			this.channelDown.Enabled = false;
			this.channelDown.Location = new System.Drawing.Point(401, 131);
			this.channelDown.Name = "channelDown";
			this.channelDown.Size = new System.Drawing.Size(75, 23);
			this.channelDown.TabIndex = 5;
			this.channelDown.UseVisualStyleBackColor = true;
			// 
			// channelUp
			// 
			this.channelUp.AutoSize = true;
			this.channelUp.Enabled = false;
			this.channelUp.Location = new System.Drawing.Point(401, 102);
			this.channelUp.Name = "channelUp";
			this.channelUp.Size = new System.Drawing.Size(75, 23);
			this.channelUp.TabIndex = 4;
			this.channelUp.UseVisualStyleBackColor = true;
			// 
			// tableLayoutPanel5
			// 
			this.tableLayoutPanel5.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.tableLayoutPanel5.AutoSize = true;
			this.tableLayoutPanel5.ColumnCount = 3;
			this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel5.Controls.Add(this.autoJoinChannels, 0, 6);
			this.tableLayoutPanel5.Controls.Add(this.channelDown, 2, 5);
			this.tableLayoutPanel5.Controls.Add(this.channelUp, 2, 4);
			this.tableLayoutPanel5.Controls.Add(this.label10, 0, 8);
			this.tableLayoutPanel5.Controls.Add(this.delayBetweenJoins, 1, 8);
			this.tableLayoutPanel5.Controls.Add(this.removeChannel, 2, 2);
			this.tableLayoutPanel5.Controls.Add(this.channelGrid, 0, 0);
			this.tableLayoutPanel5.Controls.Add(this.editChannel, 2, 1);
			this.tableLayoutPanel5.Controls.Add(this.addChannel, 2, 0);
			this.tableLayoutPanel5.Controls.Add(this.label9, 0, 7);
			this.tableLayoutPanel5.Controls.Add(this.joinDelay, 1, 7);
			this.tableLayoutPanel5.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel5.Name = "tableLayoutPanel5";
			this.tableLayoutPanel5.RowCount = 9;
			this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel5.Size = new System.Drawing.Size(479, 229);
			this.tableLayoutPanel5.TabIndex = 0;
			// 
			// autoJoinChannels
			// 
			this.autoJoinChannels.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.autoJoinChannels.AutoSize = true;
			this.tableLayoutPanel5.SetColumnSpan(this.autoJoinChannels, 2);
			this.autoJoinChannels.Location = new System.Drawing.Point(3, 160);
			this.autoJoinChannels.Name = "autoJoinChannels";
			this.autoJoinChannels.Size = new System.Drawing.Size(15, 14);
			this.autoJoinChannels.TabIndex = 6;
			this.autoJoinChannels.UseVisualStyleBackColor = true;
			// 
			// label10
			// 
			this.label10.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(3, 209);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(0, 13);
			this.label10.TabIndex = 10;
			// 
			// delayBetweenJoins
			// 
			this.delayBetweenJoins.Dock = System.Windows.Forms.DockStyle.Fill;
			this.delayBetweenJoins.Location = new System.Drawing.Point(9, 206);
			this.delayBetweenJoins.Name = "delayBetweenJoins";
			this.delayBetweenJoins.Size = new System.Drawing.Size(386, 20);
			this.delayBetweenJoins.TabIndex = 11;
			this.delayBetweenJoins.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
			// 
			// removeChannel
			// 
			this.removeChannel.AutoSize = true;
			this.removeChannel.Enabled = false;
			this.removeChannel.Location = new System.Drawing.Point(401, 61);
			this.removeChannel.Name = "removeChannel";
			this.removeChannel.Size = new System.Drawing.Size(75, 23);
			this.removeChannel.TabIndex = 3;
			this.removeChannel.UseVisualStyleBackColor = true;
			// 
			// channelGrid
			// 
			this.channelGrid.AllowUserToAddRows = false;
			this.channelGrid.AllowUserToDeleteRows = false;
			this.channelGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
			this.channelGrid.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.channelGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			this.channelGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.channelGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.Key,
            this.Autojoin,
            this.dataGridViewTextBoxColumn3,
            this.networkChannel});
			this.tableLayoutPanel5.SetColumnSpan(this.channelGrid, 2);
			this.channelGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.channelGrid.EnableHeadersVisualStyles = false;
			this.channelGrid.Location = new System.Drawing.Point(3, 3);
			this.channelGrid.Name = "channelGrid";
			this.channelGrid.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
			this.channelGrid.RowHeadersVisible = false;
			this.channelGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.tableLayoutPanel5.SetRowSpan(this.channelGrid, 6);
			this.channelGrid.RowTemplate.Height = 18;
			this.channelGrid.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.channelGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.channelGrid.ShowCellErrors = false;
			this.channelGrid.ShowEditingIcon = false;
			this.channelGrid.ShowRowErrors = false;
			this.channelGrid.Size = new System.Drawing.Size(392, 151);
			this.channelGrid.TabIndex = 0;
			// 
			// dataGridViewTextBoxColumn1
			// 
			this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
			this.dataGridViewTextBoxColumn1.ReadOnly = true;
			this.dataGridViewTextBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.dataGridViewTextBoxColumn1.Width = 156;
			// 
			// Key
			// 
			this.Key.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.Key.Name = "Key";
			this.Key.ReadOnly = true;
			this.Key.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.Key.Width = 31;
			// 
			// Autojoin
			// 
			this.Autojoin.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.Autojoin.Name = "Autojoin";
			this.Autojoin.ReadOnly = true;
			this.Autojoin.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.Autojoin.Width = 51;
			// 
			// dataGridViewTextBoxColumn3
			// 
			this.dataGridViewTextBoxColumn3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
			this.dataGridViewTextBoxColumn3.ReadOnly = true;
			this.dataGridViewTextBoxColumn3.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// networkChannel
			// 
			this.networkChannel.HeaderText = "";
			this.networkChannel.Name = "networkChannel";
			this.networkChannel.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.networkChannel.Visible = false;
			// 
			// editChannel
			// 
			this.editChannel.AutoSize = true;
			this.editChannel.Enabled = false;
			this.editChannel.Location = new System.Drawing.Point(401, 32);
			this.editChannel.Name = "editChannel";
			this.editChannel.Size = new System.Drawing.Size(75, 23);
			this.editChannel.TabIndex = 2;
			this.editChannel.UseVisualStyleBackColor = true;
			// 
			// addChannel
			// 
			this.addChannel.AutoSize = true;
			this.addChannel.Location = new System.Drawing.Point(401, 3);
			this.addChannel.Name = "addChannel";
			this.addChannel.Size = new System.Drawing.Size(75, 23);
			this.addChannel.TabIndex = 1;
			this.addChannel.UseVisualStyleBackColor = true;
			// 
			// label9
			// 
			this.label9.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(3, 183);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(0, 13);
			this.label9.TabIndex = 7;
			// 
			// joinDelay
			// 
			this.joinDelay.Dock = System.Windows.Forms.DockStyle.Fill;
			this.joinDelay.Location = new System.Drawing.Point(9, 180);
			this.joinDelay.Name = "joinDelay";
			this.joinDelay.Size = new System.Drawing.Size(386, 20);
			this.joinDelay.TabIndex = 8;
			this.joinDelay.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
			// 
			// Channels
			// 
			this.Controls.Add(this.tableLayoutPanel5);
			this.Name = "Channels";
			this.Size = new System.Drawing.Size(483, 241);
			this.tableLayoutPanel5.ResumeLayout(false);
			this.tableLayoutPanel5.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.delayBetweenJoins)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.channelGrid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.joinDelay)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private Controls.CustomButton channelDown;
		private Controls.CustomButton channelUp;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel5;
		private Controls.CustomCheckBox autoJoinChannels;
		private System.Windows.Forms.Label label10;
		private Controls.CustomNumeric delayBetweenJoins;
		private System.Windows.Forms.Label label9;
		private Controls.CustomNumeric joinDelay;
		private System.Windows.Forms.DataGridView channelGrid;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
		private System.Windows.Forms.DataGridViewTextBoxColumn Key;
		private System.Windows.Forms.DataGridViewTextBoxColumn Autojoin;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
		private System.Windows.Forms.DataGridViewTextBoxColumn networkChannel;
		private Controls.CustomButton removeChannel;
		private Controls.CustomButton editChannel;
		private Controls.CustomButton addChannel;
	}
}
