using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.Docking
{
    partial class DockPanelTop
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose (bool disposing)
        {
            if ( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.optionsButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.lockButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.pinButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 5;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.optionsButton, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.closeButton, 4, 0);
            this.tableLayoutPanel1.Controls.Add(this.lockButton, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.pinButton, 2, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0, 0, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(186, 32);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // optionsButton
            // 
            this.optionsButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.optionsButton.FlatAppearance.BorderSize = 0;
            this.optionsButton.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.optionsButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.optionsButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.optionsButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.optionsButton.Image = global::ZensaLix.Properties.Resources.dockarrow;
            this.optionsButton.Location = new System.Drawing.Point(122, 0);
            this.optionsButton.Margin = new System.Windows.Forms.Padding(0);
            this.optionsButton.Name = "optionsButton";
            this.optionsButton.Size = new System.Drawing.Size(14, 16);
            this.optionsButton.TabIndex = 4;
            this.optionsButton.UseVisualStyleBackColor = true;
            // 
            // closeButton
            // 
            this.closeButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.closeButton.FlatAppearance.BorderSize = 0;
            this.closeButton.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.closeButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.closeButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.closeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.closeButton.Image = global::ZensaLix.Properties.Resources.dockclose;
            this.closeButton.Location = new System.Drawing.Point(168, 0);
            this.closeButton.Margin = new System.Windows.Forms.Padding(0);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(16, 16);
            this.closeButton.TabIndex = 3;
            this.closeButton.UseVisualStyleBackColor = true;
            // 
            // lockButton
            // 
            this.lockButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lockButton.FlatAppearance.BorderSize = 0;
            this.lockButton.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.lockButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.lockButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.lockButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lockButton.Image = global::ZensaLix.Properties.Resources.dockunlocked;
            this.lockButton.Location = new System.Drawing.Point(152, 0);
            this.lockButton.Margin = new System.Windows.Forms.Padding(0);
            this.lockButton.Name = "lockButton";
            this.lockButton.Size = new System.Drawing.Size(16, 16);
            this.lockButton.TabIndex = 2;
            this.lockButton.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(0, 1);
            this.label1.Margin = new System.Windows.Forms.Padding(0, 1, 0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "label1";
            // 
            // pinButton
            // 
            this.pinButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pinButton.FlatAppearance.BorderSize = 0;
            this.pinButton.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.pinButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.pinButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.pinButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.pinButton.Image = global::ZensaLix.Properties.Resources.dockpin;
            this.pinButton.Location = new System.Drawing.Point(136, 0);
            this.pinButton.Margin = new System.Windows.Forms.Padding(0);
            this.pinButton.Name = "pinButton";
            this.pinButton.Size = new System.Drawing.Size(16, 16);
            this.pinButton.TabIndex = 1;
            this.pinButton.UseVisualStyleBackColor = true;
            // 
            // DockPanelTop
            // 
            this.Padding = new System.Windows.Forms.Padding(1, 1, 1, 2);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "DockPanelTop";
            this.Size = new System.Drawing.Size(186, 32);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button pinButton;
        private System.Windows.Forms.Button optionsButton;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.Button lockButton;
    }
}
