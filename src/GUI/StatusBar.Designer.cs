namespace ZensaLix.GUI {
    partial class StatusBar
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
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
            this.groupBox32 = new System.Windows.Forms.GroupBox();
            this.confHlsoundstatus = new System.Windows.Forms.CheckBox();
            this.confStatuslag = new System.Windows.Forms.CheckBox();
            this.confStatusclick = new System.Windows.Forms.CheckBox();
            this.label75 = new System.Windows.Forms.Label();
            this.label74 = new System.Windows.Forms.Label();
            this.confStatusinterval = new System.Windows.Forms.NumericUpDown();
            this.confStatusbw = new System.Windows.Forms.CheckBox();
            this.confStatuswinamp = new System.Windows.Forms.CheckBox();
            this.confStatusnick = new System.Windows.Forms.CheckBox();
            this.confStatusinfo = new System.Windows.Forms.CheckBox();
            this.confStatusbar = new System.Windows.Forms.CheckBox();
            this.groupBox32.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.confStatusinterval)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox32
            // 
            this.groupBox32.Controls.Add(this.confHlsoundstatus);
            this.groupBox32.Controls.Add(this.confStatuslag);
            this.groupBox32.Controls.Add(this.confStatusclick);
            this.groupBox32.Controls.Add(this.label75);
            this.groupBox32.Controls.Add(this.label74);
            this.groupBox32.Controls.Add(this.confStatusinterval);
            this.groupBox32.Controls.Add(this.confStatusbw);
            this.groupBox32.Controls.Add(this.confStatuswinamp);
            this.groupBox32.Controls.Add(this.confStatusnick);
            this.groupBox32.Controls.Add(this.confStatusinfo);
            this.groupBox32.Controls.Add(this.confStatusbar);
            this.groupBox32.Location = new System.Drawing.Point(3, 3);
            this.groupBox32.Name = "groupBox32";
            this.groupBox32.Size = new System.Drawing.Size(410, 224);
            this.groupBox32.TabIndex = 1;
            this.groupBox32.TabStop = false;
            // 
            // confHlsoundstatus
            // 
            this.confHlsoundstatus.AutoSize = true;
            this.confHlsoundstatus.Location = new System.Drawing.Point(6, 162);
            this.confHlsoundstatus.Name = "confHlsoundstatus";
            this.confHlsoundstatus.Size = new System.Drawing.Size(15, 14);
            this.confHlsoundstatus.TabIndex = 9;
            this.confHlsoundstatus.UseVisualStyleBackColor = true;
            // 
            // confStatuslag
            // 
            this.confStatuslag.AutoSize = true;
            this.confStatuslag.Location = new System.Drawing.Point(6, 66);
            this.confStatuslag.Name = "confStatuslag";
            this.confStatuslag.Size = new System.Drawing.Size(15, 14);
            this.confStatuslag.TabIndex = 1;
            this.confStatuslag.UseVisualStyleBackColor = true;
            // 
            // confStatusclick
            // 
            this.confStatusclick.AutoSize = true;
            this.confStatusclick.Location = new System.Drawing.Point(6, 143);
            this.confStatusclick.Name = "confStatusclick";
            this.confStatusclick.Size = new System.Drawing.Size(15, 14);
            this.confStatusclick.TabIndex = 8;
            this.confStatusclick.UseVisualStyleBackColor = true;
            // 
            // label75
            // 
            this.label75.AutoSize = true;
            this.label75.Location = new System.Drawing.Point(163, 191);
            this.label75.Name = "label75";
            this.label75.Size = new System.Drawing.Size(0, 13);
            this.label75.TabIndex = 7;
            // 
            // label74
            // 
            this.label74.AutoSize = true;
            this.label74.Location = new System.Drawing.Point(4, 191);
            this.label74.Name = "label74";
            this.label74.Size = new System.Drawing.Size(0, 13);
            this.label74.TabIndex = 6;
            // 
            // confStatusinterval
            // 
            this.confStatusinterval.Location = new System.Drawing.Point(91, 188);
            this.confStatusinterval.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.confStatusinterval.Name = "confStatusinterval";
            this.confStatusinterval.Size = new System.Drawing.Size(70, 20);
            this.confStatusinterval.TabIndex = 5;
            // 
            // confStatusbw
            // 
            this.confStatusbw.AutoSize = true;
            this.confStatusbw.Location = new System.Drawing.Point(6, 123);
            this.confStatusbw.Name = "confStatusbw";
            this.confStatusbw.Size = new System.Drawing.Size(15, 14);
            this.confStatusbw.TabIndex = 4;
            this.confStatusbw.UseVisualStyleBackColor = true;
            // 
            // confStatuswinamp
            // 
            this.confStatuswinamp.AutoSize = true;
            this.confStatuswinamp.Location = new System.Drawing.Point(6, 104);
            this.confStatuswinamp.Name = "confStatuswinamp";
            this.confStatuswinamp.Size = new System.Drawing.Size(15, 14);
            this.confStatuswinamp.TabIndex = 3;
            this.confStatuswinamp.UseVisualStyleBackColor = true;
            // 
            // confStatusnick
            // 
            this.confStatusnick.AutoSize = true;
            this.confStatusnick.Location = new System.Drawing.Point(6, 85);
            this.confStatusnick.Name = "confStatusnick";
            this.confStatusnick.Size = new System.Drawing.Size(15, 14);
            this.confStatusnick.TabIndex = 2;
            this.confStatusnick.UseVisualStyleBackColor = true;
            // 
            // confStatusinfo
            // 
            this.confStatusinfo.AutoSize = true;
            this.confStatusinfo.Location = new System.Drawing.Point(6, 47);
            this.confStatusinfo.Name = "confStatusinfo";
            this.confStatusinfo.Size = new System.Drawing.Size(15, 14);
            this.confStatusinfo.TabIndex = 1;
            this.confStatusinfo.UseVisualStyleBackColor = true;
            // 
            // confStatusbar
            // 
            this.confStatusbar.AutoSize = true;
            this.confStatusbar.Location = new System.Drawing.Point(6, 16);
            this.confStatusbar.Name = "confStatusbar";
            this.confStatusbar.Size = new System.Drawing.Size(15, 14);
            this.confStatusbar.TabIndex = 0;
            this.confStatusbar.UseVisualStyleBackColor = true;
            // 
            // StatusBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox32);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "StatusBar";
            this.Size = new System.Drawing.Size(413, 508);
            this.groupBox32.ResumeLayout(false);
            this.groupBox32.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.confStatusinterval)).EndInit();
            this.ResumeLayout(false);

		}

        #endregion

        private System.Windows.Forms.GroupBox groupBox32;
        private System.Windows.Forms.CheckBox confHlsoundstatus;
        private System.Windows.Forms.CheckBox confStatuslag;
        private System.Windows.Forms.CheckBox confStatusclick;
        private System.Windows.Forms.Label label75;
        private System.Windows.Forms.Label label74;
        private System.Windows.Forms.NumericUpDown confStatusinterval;
        private System.Windows.Forms.CheckBox confStatusbw;
        private System.Windows.Forms.CheckBox confStatuswinamp;
        private System.Windows.Forms.CheckBox confStatusnick;
        private System.Windows.Forms.CheckBox confStatusinfo;
        private System.Windows.Forms.CheckBox confStatusbar;
    }
}
