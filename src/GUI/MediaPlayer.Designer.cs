namespace ZensaLix.GUI
{
    partial class MediaPlayer
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.groupBox30 = new System.Windows.Forms.GroupBox();
            this.label66 = new System.Windows.Forms.Label();
            this.confWinampplmax = new System.Windows.Forms.NumericUpDown();
            this.button18 = new System.Windows.Forms.Button();
            this.confWinampm3u = new System.Windows.Forms.TextBox();
            this.label65 = new System.Windows.Forms.Label();
            this.button17 = new System.Windows.Forms.Button();
            this.confWinamp = new System.Windows.Forms.TextBox();
            this.label61 = new System.Windows.Forms.Label();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.linkLabel7 = new System.Windows.Forms.LinkLabel();
            this.confRandomnp = new System.Windows.Forms.CheckBox();
            this.linkLabel5 = new System.Windows.Forms.LinkLabel();
            this.confMediaplayer = new System.Windows.Forms.ComboBox();
            this.label93 = new System.Windows.Forms.Label();
            this.confWinampouttype2 = new System.Windows.Forms.CheckBox();
            this.confWinampouttype1 = new System.Windows.Forms.CheckBox();
            this.confWinampmsg2 = new System.Windows.Forms.TextBox();
            this.label17 = new System.Windows.Forms.Label();
            this.confWinampmsg1 = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.groupBox30.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.confWinampplmax)).BeginInit();
            this.groupBox9.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox30
            // 
            this.groupBox30.Controls.Add(this.label66);
            this.groupBox30.Controls.Add(this.confWinampplmax);
            this.groupBox30.Controls.Add(this.button18);
            this.groupBox30.Controls.Add(this.confWinampm3u);
            this.groupBox30.Controls.Add(this.label65);
            this.groupBox30.Controls.Add(this.button17);
            this.groupBox30.Controls.Add(this.confWinamp);
            this.groupBox30.Controls.Add(this.label61);
            this.groupBox30.Location = new System.Drawing.Point(0, 282);
            this.groupBox30.Name = "groupBox30";
            this.groupBox30.Size = new System.Drawing.Size(410, 177);
            this.groupBox30.TabIndex = 22;
            this.groupBox30.TabStop = false;
            // 
            // label66
            // 
            this.label66.AutoSize = true;
            this.label66.Location = new System.Drawing.Point(4, 130);
            this.label66.Name = "label66";
            this.label66.Size = new System.Drawing.Size(0, 13);
            this.label66.TabIndex = 7;
            // 
            // confWinampplmax
            // 
            this.confWinampplmax.Location = new System.Drawing.Point(7, 150);
            this.confWinampplmax.Name = "confWinampplmax";
            this.confWinampplmax.Size = new System.Drawing.Size(60, 20);
            this.confWinampplmax.TabIndex = 6;
            // 
            // button18
            // 
            this.button18.Location = new System.Drawing.Point(324, 91);
            this.button18.Name = "button18";
            this.button18.Size = new System.Drawing.Size(75, 23);
            this.button18.TabIndex = 5;
            this.button18.Tag = this.confWinampm3u;
            this.button18.UseVisualStyleBackColor = true;
            // 
            // confWinampm3u
            // 
            this.confWinampm3u.Location = new System.Drawing.Point(6, 94);
            this.confWinampm3u.Name = "confWinampm3u";
            this.confWinampm3u.Size = new System.Drawing.Size(312, 20);
            this.confWinampm3u.TabIndex = 4;
            this.confWinampm3u.Tag = "*.m3u|*.m3u";
            // 
            // label65
            // 
            this.label65.AutoSize = true;
            this.label65.Location = new System.Drawing.Point(3, 79);
            this.label65.Name = "label65";
            this.label65.Size = new System.Drawing.Size(0, 13);
            this.label65.TabIndex = 3;
            // 
            // button17
            // 
            this.button17.Location = new System.Drawing.Point(323, 34);
            this.button17.Name = "button17";
            this.button17.Size = new System.Drawing.Size(75, 23);
            this.button17.TabIndex = 2;
            this.button17.Tag = this.confWinamp;
            this.button17.UseVisualStyleBackColor = true;
            // 
            // confWinamp
            // 
            this.confWinamp.Location = new System.Drawing.Point(5, 36);
            this.confWinamp.Name = "confWinamp";
            this.confWinamp.Size = new System.Drawing.Size(312, 20);
            this.confWinamp.TabIndex = 1;
            this.confWinamp.Tag = "*.exe|*.exe";
            // 
            // label61
            // 
            this.label61.AutoSize = true;
            this.label61.Location = new System.Drawing.Point(3, 22);
            this.label61.Name = "label61";
            this.label61.Size = new System.Drawing.Size(0, 13);
            this.label61.TabIndex = 0;
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.linkLabel7);
            this.groupBox9.Controls.Add(this.confRandomnp);
            this.groupBox9.Controls.Add(this.linkLabel5);
            this.groupBox9.Controls.Add(this.confMediaplayer);
            this.groupBox9.Controls.Add(this.label93);
            this.groupBox9.Controls.Add(this.confWinampouttype2);
            this.groupBox9.Controls.Add(this.confWinampouttype1);
            this.groupBox9.Controls.Add(this.confWinampmsg2);
            this.groupBox9.Controls.Add(this.label17);
            this.groupBox9.Controls.Add(this.confWinampmsg1);
            this.groupBox9.Controls.Add(this.label12);
            this.groupBox9.Location = new System.Drawing.Point(0, 3);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Size = new System.Drawing.Size(413, 273);
            this.groupBox9.TabIndex = 23;
            this.groupBox9.TabStop = false;
            // 
            // linkLabel7
            // 
            this.linkLabel7.AutoSize = true;
            this.linkLabel7.Location = new System.Drawing.Point(303, 161);
            this.linkLabel7.Name = "linkLabel7";
            this.linkLabel7.Size = new System.Drawing.Size(0, 13);
            this.linkLabel7.TabIndex = 10;
            // 
            // confRandomnp
            // 
            this.confRandomnp.AutoSize = true;
            this.confRandomnp.Location = new System.Drawing.Point(11, 159);
            this.confRandomnp.Name = "confRandomnp";
            this.confRandomnp.Size = new System.Drawing.Size(15, 14);
            this.confRandomnp.TabIndex = 9;
            this.confRandomnp.UseVisualStyleBackColor = true;
            // 
            // linkLabel5
            // 
            this.linkLabel5.AutoSize = true;
            this.linkLabel5.Location = new System.Drawing.Point(285, 254);
            this.linkLabel5.Name = "linkLabel5";
            this.linkLabel5.Size = new System.Drawing.Size(0, 13);
            this.linkLabel5.TabIndex = 8;
            // 
            // confMediaplayer
            // 
            this.confMediaplayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.confMediaplayer.FormattingEnabled = true;
            this.confMediaplayer.Location = new System.Drawing.Point(7, 246);
            this.confMediaplayer.Name = "confMediaplayer";
            this.confMediaplayer.Size = new System.Drawing.Size(158, 21);
            this.confMediaplayer.TabIndex = 7;
            // 
            // label93
            // 
            this.label93.AutoSize = true;
            this.label93.Location = new System.Drawing.Point(5, 226);
            this.label93.Name = "label93";
            this.label93.Size = new System.Drawing.Size(0, 13);
            this.label93.TabIndex = 6;
            // 
            // confWinampouttype2
            // 
            this.confWinampouttype2.AutoSize = true;
            this.confWinampouttype2.Location = new System.Drawing.Point(11, 141);
            this.confWinampouttype2.Margin = new System.Windows.Forms.Padding(3, 1, 3, 3);
            this.confWinampouttype2.Name = "confWinampouttype2";
            this.confWinampouttype2.Size = new System.Drawing.Size(15, 14);
            this.confWinampouttype2.TabIndex = 0;
            // 
            // confWinampouttype1
            // 
            this.confWinampouttype1.AutoSize = true;
            this.confWinampouttype1.Location = new System.Drawing.Point(11, 66);
            this.confWinampouttype1.Margin = new System.Windows.Forms.Padding(3, 1, 3, 3);
            this.confWinampouttype1.Name = "confWinampouttype1";
            this.confWinampouttype1.Size = new System.Drawing.Size(15, 14);
            this.confWinampouttype1.TabIndex = 1;
            // 
            // confWinampmsg2
            // 
            this.confWinampmsg2.Location = new System.Drawing.Point(9, 115);
            this.confWinampmsg2.Margin = new System.Windows.Forms.Padding(3, 1, 3, 3);
            this.confWinampmsg2.Name = "confWinampmsg2";
            this.confWinampmsg2.Size = new System.Drawing.Size(395, 20);
            this.confWinampmsg2.TabIndex = 2;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(6, 97);
            this.label17.Margin = new System.Windows.Forms.Padding(3, 3, 3, 2);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(0, 13);
            this.label17.TabIndex = 3;
            // 
            // confWinampmsg1
            // 
            this.confWinampmsg1.Location = new System.Drawing.Point(9, 40);
            this.confWinampmsg1.Margin = new System.Windows.Forms.Padding(3, 3, 3, 2);
            this.confWinampmsg1.Name = "confWinampmsg1";
            this.confWinampmsg1.Size = new System.Drawing.Size(395, 20);
            this.confWinampmsg1.TabIndex = 4;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(7, 20);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(0, 13);
            this.label12.TabIndex = 5;
            // 
            // MediaPlayer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox9);
            this.Controls.Add(this.groupBox30);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "MediaPlayer";
            this.Size = new System.Drawing.Size(413, 508);
            this.groupBox30.ResumeLayout(false);
            this.groupBox30.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.confWinampplmax)).EndInit();
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox groupBox30;
        private System.Windows.Forms.Label label66;
        private System.Windows.Forms.NumericUpDown confWinampplmax;
        private System.Windows.Forms.Button button18;
        private System.Windows.Forms.TextBox confWinampm3u;
        private System.Windows.Forms.Label label65;
        private System.Windows.Forms.Button button17;
        private System.Windows.Forms.TextBox confWinamp;
        private System.Windows.Forms.Label label61;
        private System.Windows.Forms.GroupBox groupBox9;
        private System.Windows.Forms.LinkLabel linkLabel7;
        private System.Windows.Forms.CheckBox confRandomnp;
        private System.Windows.Forms.LinkLabel linkLabel5;
        private System.Windows.Forms.ComboBox confMediaplayer;
        private System.Windows.Forms.Label label93;
        private System.Windows.Forms.CheckBox confWinampouttype2;
        private System.Windows.Forms.CheckBox confWinampouttype1;
        private System.Windows.Forms.TextBox confWinampmsg2;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.TextBox confWinampmsg1;
        private System.Windows.Forms.Label label12;
    }
}
