namespace ZensaLix.GUI
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Forms;

    public class OColors : UserControl
    {
        private readonly ArrayList customColors = new ArrayList();
        private readonly Hashtable confColors = new Hashtable();

        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.DataGridView confStdcolors;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn6;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn7;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn8;
        private System.Windows.Forms.GroupBox groupBox6;

        public OColors()
        {
            this.InitializeComponent();
            this.groupBox6.Text = Language.Colors;
            this.dataGridViewTextBoxColumn5.HeaderText = string.Empty;
            this.dataGridViewTextBoxColumn6.HeaderText = string.Empty;
            this.dataGridViewTextBoxColumn7.HeaderText = string.Empty;
            this.dataGridViewTextBoxColumn8.HeaderText = string.Empty;
            this.confStdcolors.CellClick += this.DataGridView1CellClick;
        }

        public DataGridView ConfStdcolors
        {
            get { return this.confStdcolors; }
            set { this.confStdcolors = value; }
        }

        public Hashtable ConfColors
        {
            get { return this.confColors; }
        }

        public ArrayList CustomColors
        {
            get { return this.customColors; }
        }

        private void DataGridView1CellClick(object sender, DataGridViewCellEventArgs e)
        {
            var grid = (DataGridView)sender;
            if (grid == null)
            {
                return;
            }

            if (e.RowIndex <= -1 || (e.ColumnIndex != 1 && e.ColumnIndex != 3))
            {
                return;
            }

            var cell = grid.Rows[e.RowIndex].Cells[e.ColumnIndex];
            if (cell.Value == null || string.IsNullOrEmpty(cell.Value.ToString()))
            {
                return;
            }

            var dialog = new ColorDialog();
            dialog.Color = cell.Style.BackColor;
            dialog.AnyColor = true;
            dialog.AllowFullOpen = true;
            dialog.FullOpen = true;

            var dialogColors = dialog.CustomColors;
            for (var i = 0; i < this.customColors.Count; i++)
            {
                if (i < dialogColors.Length)
                {
                    dialogColors[i] = (int)this.customColors[i];
                }
            }

            dialog.CustomColors = dialogColors;

            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            var text = cell.Value.ToString();
            var colorIndex = Tools.ToInt(text.Substring(5, text.Length - 5), -1);
            if (colorIndex > -1)
            {
                this.confColors[colorIndex] = dialog.Color;
            }

            cell.Style.BackColor = dialog.Color;
            cell.Style.SelectionBackColor = dialog.Color;
            cell.Style.ForeColor = dialog.Color;
            cell.Style.SelectionForeColor = dialog.Color;

            this.customColors.Clear();
            for (var i = 0; i < dialog.CustomColors.Length; i++)
            {
                this.customColors.Add(dialog.CustomColors[i]);
            }
        }

        // Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.confStdcolors = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn7 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn8 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.confStdcolors)).BeginInit();
            this.groupBox6.SuspendLayout();
            this.SuspendLayout();
            //
            // confStdcolors
            //
            this.confStdcolors.AllowUserToAddRows = false;
            this.confStdcolors.AllowUserToDeleteRows = false;
            this.confStdcolors.BackgroundColor = System.Drawing.SystemColors.Control;
            this.confStdcolors.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.confStdcolors.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.confStdcolors.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.dataGridViewTextBoxColumn5, this.dataGridViewTextBoxColumn6, this.dataGridViewTextBoxColumn7, this.dataGridViewTextBoxColumn8 });
            this.confStdcolors.Dock = System.Windows.Forms.DockStyle.Fill;
            this.confStdcolors.EnableHeadersVisualStyles = false;
            this.confStdcolors.Location = new System.Drawing.Point(3, 16);
            this.confStdcolors.MultiSelect = false;
            this.confStdcolors.Name = "confStdcolors";
            this.confStdcolors.ReadOnly = true;
            this.confStdcolors.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.confStdcolors.RowHeadersVisible = false;
            this.confStdcolors.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.confStdcolors.RowTemplate.Height = 18;
            this.confStdcolors.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.confStdcolors.ShowCellErrors = false;
            this.confStdcolors.ShowEditingIcon = false;
            this.confStdcolors.ShowRowErrors = false;
            this.confStdcolors.Size = new System.Drawing.Size(407, 489);
            this.confStdcolors.TabIndex = 2;
            //
            // dataGridViewTextBoxColumn5
            //
            this.dataGridViewTextBoxColumn5.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
            this.dataGridViewTextBoxColumn5.ReadOnly = true;
            this.dataGridViewTextBoxColumn5.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewTextBoxColumn5.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            //
            // dataGridViewTextBoxColumn6
            //
            this.dataGridViewTextBoxColumn6.Name = "dataGridViewTextBoxColumn6";
            this.dataGridViewTextBoxColumn6.ReadOnly = true;
            this.dataGridViewTextBoxColumn6.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewTextBoxColumn6.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            //
            // dataGridViewTextBoxColumn7
            //
            this.dataGridViewTextBoxColumn7.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn7.Name = "dataGridViewTextBoxColumn7";
            this.dataGridViewTextBoxColumn7.ReadOnly = true;
            this.dataGridViewTextBoxColumn7.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewTextBoxColumn7.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            //
            // dataGridViewTextBoxColumn8
            //
            this.dataGridViewTextBoxColumn8.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn8.Name = "dataGridViewTextBoxColumn8";
            this.dataGridViewTextBoxColumn8.ReadOnly = true;
            this.dataGridViewTextBoxColumn8.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewTextBoxColumn8.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            //
            // groupBox6
            //
            this.groupBox6.Controls.Add(this.confStdcolors);
            this.groupBox6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox6.Location = new System.Drawing.Point(0, 0);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(413, 508);
            this.groupBox6.TabIndex = 3;
            this.groupBox6.TabStop = false;
            //
            // OColors
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox6);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "OColors";
            this.Size = new System.Drawing.Size(413, 508);
            ((System.ComponentModel.ISupportInitialize)(this.confStdcolors)).EndInit();
            this.groupBox6.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
