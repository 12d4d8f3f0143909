namespace ZensaLix.GUI.OptionPanels {
    partial class OColors {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.groupBox6 = new ZensaLix.GUI.Controls.CustomGroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.windowsThemeColors = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.useRgbColors = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.useDarkMode = new ZensaLix.GUI.Controls.CustomComboBox();
            this.colorGrid = new ZensaLix.GUI.Controls.ColorGrid();
            this.groupBox6.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.colorGrid);
            this.groupBox6.Controls.Add(this.tableLayoutPanel1);
            this.groupBox6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox6.Location = new System.Drawing.Point(0, 0);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(413, 388);
            this.groupBox6.TabIndex = 0;
            this.groupBox6.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.windowsThemeColors, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.useRgbColors, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.useDarkMode, 1, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(407, 81);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // windowsThemeColors
            // 
            this.windowsThemeColors.AutoSize = true;
            this.windowsThemeColors.Location = new System.Drawing.Point(3, 23);
            this.windowsThemeColors.Name = "windowsThemeColors";
            this.windowsThemeColors.Size = new System.Drawing.Size(15, 14);
            this.windowsThemeColors.TabIndex = 1;
            this.windowsThemeColors.UseVisualStyleBackColor = false;
            this.tableLayoutPanel1.SetColumnSpan(this.windowsThemeColors, 2);
            // 
            // useRgbColors
            // 
            this.useRgbColors.AutoSize = true;
            this.useRgbColors.Location = new System.Drawing.Point(3, 3);
            this.useRgbColors.Name = "useRgbColors";
            this.useRgbColors.Size = new System.Drawing.Size(15, 14);
            this.useRgbColors.TabIndex = 0;
            this.useRgbColors.UseVisualStyleBackColor = false;
            this.tableLayoutPanel1.SetColumnSpan(this.useRgbColors, 2);
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 47);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "label1";
            // 
            // useDarkMode
            // 
            this.useDarkMode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.useDarkMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.useDarkMode.FormattingEnabled = true;
            this.useDarkMode.IsCustomDrawn = false;
            this.useDarkMode.Location = new System.Drawing.Point(44, 43);
            this.useDarkMode.Name = "useDarkMode";
            this.useDarkMode.Size = new System.Drawing.Size(360, 21);
            this.useDarkMode.TabIndex = 3;
            // 
            // colorGrid
            // 
            this.colorGrid.BackColor = System.Drawing.SystemColors.Window;
            this.colorGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.colorGrid.ForeColor = System.Drawing.SystemColors.WindowText;
            this.colorGrid.Location = new System.Drawing.Point(3, 97);
            this.colorGrid.Name = "colorGrid";
            this.colorGrid.Size = new System.Drawing.Size(407, 288);
            this.colorGrid.TabIndex = 1;
            // 
            // OColors
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox6);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "OColors";
            this.Size = new System.Drawing.Size(413, 388);
            this.groupBox6.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private GUI.Controls.CustomGroupBox groupBox6;
        private GUI.Controls.ColorGrid colorGrid;
        private GUI.Controls.CustomCheckBox useRgbColors;
        private GUI.Controls.CustomCheckBox windowsThemeColors;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label label1;
        private GUI.Controls.CustomComboBox useDarkMode;
    }
}
