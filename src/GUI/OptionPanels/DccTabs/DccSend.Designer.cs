namespace ZensaLix.GUI.OptionPanels.DccTabs
{
    partial class DccSend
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
            this.dccPassive = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.useFastSend = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.label6 = new System.Windows.Forms.Label();
            this.dccIpv6 = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.sendBuffer = new ZensaLix.GUI.Controls.CustomComboBox();
            this.dccPortEnd = new ZensaLix.GUI.Controls.CustomNumeric();
            this.dccPortStart = new ZensaLix.GUI.Controls.CustomNumeric();
            this.label79 = new System.Windows.Forms.Label();
            this.label80 = new System.Windows.Forms.Label();
            this.autoGetIp = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.dccExIp = new ZensaLix.GUI.Controls.CustomComboBox();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dccPortEnd)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dccPortStart)).BeginInit();
            this.SuspendLayout();
            // 
            // dccPassive
            // 
            this.dccPassive.AutoSize = true;
            this.dccPassive.Location = new System.Drawing.Point(3, 23);
            this.dccPassive.Name = "dccPassive";
            this.dccPassive.Size = new System.Drawing.Size(15, 14);
            this.dccPassive.TabIndex = 1;
            this.dccPassive.UseVisualStyleBackColor = true;
            // 
            // useFastSend
            // 
            this.useFastSend.AutoSize = true;
            this.useFastSend.Location = new System.Drawing.Point(3, 3);
            this.useFastSend.Name = "useFastSend";
            this.useFastSend.Size = new System.Drawing.Size(15, 14);
            this.useFastSend.TabIndex = 0;
            this.useFastSend.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.label6, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.dccIpv6, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.dccPassive, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.sendBuffer, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.useFastSend, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.dccPortEnd, 3, 2);
            this.tableLayoutPanel1.Controls.Add(this.dccPortStart, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.label79, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.label80, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.autoGetIp, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.dccExIp, 1, 4);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 7;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(407, 143);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // label6
            // 
            this.label6.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(3, 73);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(0, 13);
            this.label6.TabIndex = 4;
            // 
            // dccIpv6
            // 
            this.dccIpv6.AutoSize = true;
            this.dccIpv6.Location = new System.Drawing.Point(3, 123);
            this.dccIpv6.Name = "dccIpv6";
            this.dccIpv6.Size = new System.Drawing.Size(15, 14);
            this.dccIpv6.TabIndex = 5;
            this.dccIpv6.UseVisualStyleBackColor = true;
            // 
            // sendBuffer
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.sendBuffer, 3);
            this.sendBuffer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sendBuffer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.sendBuffer.FormattingEnabled = true;
            this.sendBuffer.Location = new System.Drawing.Point(24, 69);
            this.sendBuffer.Name = "sendBuffer";
            this.sendBuffer.Size = new System.Drawing.Size(380, 21);
            this.sendBuffer.TabIndex = 5;
            // 
            // dccPortEnd
            // 
            this.dccPortEnd.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dccPortEnd.Location = new System.Drawing.Point(220, 43);
            this.dccPortEnd.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.dccPortEnd.Name = "dccPortEnd";
            this.dccPortEnd.Size = new System.Drawing.Size(184, 20);
            this.dccPortEnd.TabIndex = 3;
            this.dccPortEnd.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            // 
            // dccPortStart
            // 
            this.dccPortStart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dccPortStart.Location = new System.Drawing.Point(24, 43);
            this.dccPortStart.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.dccPortStart.Name = "dccPortStart";
            this.dccPortStart.Size = new System.Drawing.Size(184, 20);
            this.dccPortStart.TabIndex = 2;
            this.dccPortStart.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            // 
            // label79
            // 
            this.label79.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label79.AutoSize = true;
            this.label79.Location = new System.Drawing.Point(3, 46);
            this.label79.Name = "label79";
            this.label79.Size = new System.Drawing.Size(0, 13);
            this.label79.TabIndex = 0;
            // 
            // label80
            // 
            this.label80.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label80.AutoSize = true;
            this.label80.Location = new System.Drawing.Point(214, 46);
            this.label80.Name = "label80";
            this.label80.Size = new System.Drawing.Size(0, 13);
            this.label80.TabIndex = 1;
            // 
            // autoGetIp
            // 
            this.autoGetIp.AutoSize = true;
            this.autoGetIp.Location = new System.Drawing.Point(3, 96);
            this.autoGetIp.Name = "autoGetIp";
            this.autoGetIp.Size = new System.Drawing.Size(15, 14);
            this.autoGetIp.TabIndex = 3;
            this.autoGetIp.UseVisualStyleBackColor = true;
            // 
            // dccExIp
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.dccExIp, 3);
            this.dccExIp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dccExIp.FormattingEnabled = true;
            this.dccExIp.Location = new System.Drawing.Point(24, 96);
            this.dccExIp.Name = "dccExIp";
            this.dccExIp.Size = new System.Drawing.Size(380, 21);
            this.dccExIp.TabIndex = 4;
            // 
            // DccSend
            // 
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "DccSend";
            this.Size = new System.Drawing.Size(407, 154);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dccPortEnd)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dccPortStart)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        } 
        #endregion

        private ZensaLix.GUI.Controls.CustomCheckBox dccPassive;
        private ZensaLix.GUI.Controls.CustomCheckBox useFastSend;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label label80;
        private ZensaLix.GUI.Controls.CustomNumeric dccPortStart;
        private ZensaLix.GUI.Controls.CustomNumeric dccPortEnd;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label79;
        private ZensaLix.GUI.Controls.CustomCheckBox dccIpv6;
        private ZensaLix.GUI.Controls.CustomCheckBox autoGetIp;
        private ZensaLix.GUI.Controls.CustomComboBox dccExIp;
        private ZensaLix.GUI.Controls.CustomComboBox sendBuffer;
    }
}
