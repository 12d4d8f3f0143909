namespace ZensaLix.GUI.OptionPanels.BackgroundsTabs
{
    partial class BackgroundsTab
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private ZensaLix.GUI.Controls.CustomCheckBox useTransparency;
        private ZensaLix.GUI.Controls.CustomComboBox backgroundLayout;
        private System.Windows.Forms.Label label154;
        private ZensaLix.GUI.Controls.CustomCheckBox useNicklistTransparency;
        private ZensaLix.GUI.Controls.CustomCheckBox useMainTransparency;
        private ZensaLix.GUI.Controls.CustomButton button33;
        private ZensaLix.GUI.Controls.TextBoxFix mainBacgroundImage;
        private System.Windows.Forms.Label label152;
        private System.Windows.Forms.Label label1;
        private ZensaLix.GUI.Controls.CustomComboBox customComboBox1;

        #region Component Designer generated code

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

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.useTransparency = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.backgroundLayout = new ZensaLix.GUI.Controls.CustomComboBox();
            this.label154 = new System.Windows.Forms.Label();
            this.useNicklistTransparency = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.useMainTransparency = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.button33 = new ZensaLix.GUI.Controls.CustomButton();
            this.mainBacgroundImage = new ZensaLix.GUI.Controls.TextBoxFix();
            this.label152 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.customComboBox1 = new ZensaLix.GUI.Controls.CustomComboBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.useTransparency, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.backgroundLayout, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.label154, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.useNicklistTransparency, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.useMainTransparency, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.button33, 2, 4);
            this.tableLayoutPanel1.Controls.Add(this.label152, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.mainBacgroundImage, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.customComboBox1, 1, 3);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 7;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(401, 164);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // useTransparency
            // 
            this.useTransparency.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.useTransparency, 3);
            this.useTransparency.Location = new System.Drawing.Point(3, 3);
            this.useTransparency.Name = "useTransparency";
            this.useTransparency.Size = new System.Drawing.Size(15, 14);
            this.useTransparency.TabIndex = 0;
            this.useTransparency.UseVisualStyleBackColor = true;
            // 
            // backgroundLayout
            // 
            this.backgroundLayout.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.backgroundLayout.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.backgroundLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.backgroundLayout.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.backgroundLayout.FormattingEnabled = true;
            this.backgroundLayout.Location = new System.Drawing.Point(44, 119);
            this.backgroundLayout.Name = "backgroundLayout";
            this.backgroundLayout.Size = new System.Drawing.Size(273, 21);
            this.backgroundLayout.TabIndex = 9;
            // 
            // label154
            // 
            this.label154.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label154.AutoSize = true;
            this.label154.Location = new System.Drawing.Point(3, 123);
            this.label154.Name = "label154";
            this.label154.Size = new System.Drawing.Size(0, 13);
            this.label154.TabIndex = 8;
            // 
            // useNicklistTransparency
            // 
            this.useNicklistTransparency.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.useNicklistTransparency, 3);
            this.useNicklistTransparency.Location = new System.Drawing.Point(3, 43);
            this.useNicklistTransparency.Name = "useNicklistTransparency";
            this.useNicklistTransparency.Size = new System.Drawing.Size(15, 14);
            this.useNicklistTransparency.TabIndex = 2;
            this.useNicklistTransparency.UseVisualStyleBackColor = true;
            // 
            // useMainTransparency
            // 
            this.useMainTransparency.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.useMainTransparency, 3);
            this.useMainTransparency.Location = new System.Drawing.Point(3, 23);
            this.useMainTransparency.Name = "useMainTransparency";
            this.useMainTransparency.Size = new System.Drawing.Size(15, 14);
            this.useMainTransparency.TabIndex = 1;
            this.useMainTransparency.UseVisualStyleBackColor = true;
            // 
            // button33
            // 
            this.button33.AutoSize = true;
            this.button33.Location = new System.Drawing.Point(323, 90);
            this.button33.Name = "button33";
            this.button33.Size = new System.Drawing.Size(75, 23);
            this.button33.TabIndex = 7;
            this.button33.Tag = this.mainBacgroundImage;
            this.button33.UseVisualStyleBackColor = true;
            // 
            // mainBacgroundImage
            // 
            this.mainBacgroundImage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainBacgroundImage.Location = new System.Drawing.Point(44, 90);
            this.mainBacgroundImage.Name = "mainBacgroundImage";
            this.mainBacgroundImage.Size = new System.Drawing.Size(273, 20);
            this.mainBacgroundImage.TabIndex = 6;
            this.mainBacgroundImage.Tag = 5;
            // 
            // label152
            // 
            this.label152.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label152.AutoSize = true;
            this.label152.Location = new System.Drawing.Point(3, 95);
            this.label152.Name = "label152";
            this.label152.Size = new System.Drawing.Size(0, 13);
            this.label152.TabIndex = 5;
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 67);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "label1";
            // 
            // customComboBox1
            // 
            this.customComboBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.customComboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.customComboBox1.FormattingEnabled = true;
            this.customComboBox1.Location = new System.Drawing.Point(44, 63);
            this.customComboBox1.Name = "customComboBox1";
            this.customComboBox1.Size = new System.Drawing.Size(273, 21);
            this.customComboBox1.TabIndex = 4;
            // 
            // BackgroundsTab
            // 
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "BackgroundsTab";
            this.Size = new System.Drawing.Size(407, 171);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
