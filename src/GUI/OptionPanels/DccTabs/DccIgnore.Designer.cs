#region Using Directives

using System.Windows.Forms;
using ZensaLix.Properties;

#endregion

namespace ZensaLix.GUI.OptionPanels.DccTabs
{
    partial class DccIgnore
    {
        /// <summary>
        ///  Designer variable used to keep track of non-visual components.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.turnBackIgnore = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.turnBackIgnoreMins = new ZensaLix.GUI.Controls.CustomNumeric();
            this.button9 = new ZensaLix.GUI.Controls.CustomButton();
            this.button8 = new ZensaLix.GUI.Controls.CustomButton();
            this.button7 = new ZensaLix.GUI.Controls.CustomButton();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.dccIgnoreMethod = new ZensaLix.GUI.Controls.CustomComboBox();
            this.dccIgnoreFileTypes = new ZensaLix.GUI.Controls.CustomEditListBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.turnBackIgnoreMins)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // turnBackIgnore
            // 
            this.turnBackIgnore.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.turnBackIgnore.AutoSize = true;
            this.turnBackIgnore.Location = new System.Drawing.Point(3, 133);
            this.turnBackIgnore.Name = "turnBackIgnore";
            this.turnBackIgnore.Size = new System.Drawing.Size(15, 14);
            this.turnBackIgnore.TabIndex = 7;
            this.turnBackIgnore.UseVisualStyleBackColor = true;
            // 
            // turnBackIgnoreMins
            // 
            this.turnBackIgnoreMins.Dock = System.Windows.Forms.DockStyle.Fill;
            this.turnBackIgnoreMins.Location = new System.Drawing.Point(24, 130);
            this.turnBackIgnoreMins.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.turnBackIgnoreMins.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.turnBackIgnoreMins.Name = "turnBackIgnoreMins";
            this.turnBackIgnoreMins.Size = new System.Drawing.Size(279, 20);
            this.turnBackIgnoreMins.TabIndex = 8;
            this.turnBackIgnoreMins.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // button9
            // 
            this.button9.AutoSize = true;
            this.button9.Location = new System.Drawing.Point(309, 101);
            this.button9.Name = "button9";
            this.button9.Size = new System.Drawing.Size(75, 23);
            this.button9.TabIndex = 6;
            this.button9.UseVisualStyleBackColor = true;
            // 
            // button8
            // 
            this.button8.AutoSize = true;
            this.button8.Location = new System.Drawing.Point(309, 72);
            this.button8.Name = "button8";
            this.button8.Size = new System.Drawing.Size(75, 23);
            this.button8.TabIndex = 5;
            this.button8.UseVisualStyleBackColor = true;
            // 
            // button7
            // 
            this.button7.AutoSize = true;
            this.button7.Location = new System.Drawing.Point(309, 43);
            this.button7.Name = "button7";
            this.button7.Size = new System.Drawing.Size(75, 23);
            this.button7.TabIndex = 4;
            this.button7.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 27);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(0, 13);
            this.label3.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 7);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0, 13);
            this.label2.TabIndex = 0;
            // 
            // dccIgnoreMethod
            // 
            this.dccIgnoreMethod.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dccIgnoreMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dccIgnoreMethod.FormattingEnabled = true;
            this.dccIgnoreMethod.Location = new System.Drawing.Point(24, 3);
            this.dccIgnoreMethod.Name = "dccIgnoreMethod";
            this.dccIgnoreMethod.Size = new System.Drawing.Size(279, 21);
            this.dccIgnoreMethod.TabIndex = 1;
            // 
            // dccIgnoreFileTypes
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.dccIgnoreFileTypes, 2);
            this.dccIgnoreFileTypes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dccIgnoreFileTypes.FormattingEnabled = true;
            this.dccIgnoreFileTypes.Location = new System.Drawing.Point(3, 43);
            this.dccIgnoreFileTypes.Name = "dccIgnoreFileTypes";
            this.tableLayoutPanel1.SetRowSpan(this.dccIgnoreFileTypes, 3);
            this.dccIgnoreFileTypes.Size = new System.Drawing.Size(300, 81);
            this.dccIgnoreFileTypes.TabIndex = 3;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.turnBackIgnoreMins, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.dccIgnoreFileTypes, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.button9, 2, 4);
            this.tableLayoutPanel1.Controls.Add(this.label2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.dccIgnoreMethod, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.label3, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.button7, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.button8, 2, 3);
            this.tableLayoutPanel1.Controls.Add(this.turnBackIgnore, 0, 5);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 6;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(387, 153);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // DccIgnore
            // 
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "DccIgnore";
            this.Size = new System.Drawing.Size(392, 159);
            ((System.ComponentModel.ISupportInitialize)(this.turnBackIgnoreMins)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        } 
        #endregion

        private ZensaLix.GUI.Controls.CustomCheckBox turnBackIgnore;
        private ZensaLix.GUI.Controls.CustomNumeric turnBackIgnoreMins;
        private ZensaLix.GUI.Controls.CustomButton button9;
        private ZensaLix.GUI.Controls.CustomButton button8;
        private ZensaLix.GUI.Controls.CustomButton button7;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private ZensaLix.GUI.Controls.CustomComboBox dccIgnoreMethod;
        private ZensaLix.GUI.Controls.CustomEditListBox dccIgnoreFileTypes;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    }
}
