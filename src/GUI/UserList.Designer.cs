namespace ZensaLix.GUI
{
    partial class UserList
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
            this.groupBox12 = new System.Windows.Forms.GroupBox();
            this.confUserlistpreo = new System.Windows.Forms.ComboBox();
            this.confUserlistprev = new System.Windows.Forms.ComboBox();
            this.confUserlistpreh = new System.Windows.Forms.ComboBox();
            this.label116 = new System.Windows.Forms.Label();
            this.label115 = new System.Windows.Forms.Label();
            this.label114 = new System.Windows.Forms.Label();
            this.label113 = new System.Windows.Forms.Label();
            this.confUserlistprey = new System.Windows.Forms.ComboBox();
            this.label106 = new System.Windows.Forms.Label();
            this.confUserlistpreu = new System.Windows.Forms.ComboBox();
            this.label105 = new System.Windows.Forms.Label();
            this.label104 = new System.Windows.Forms.Label();
            this.confUserlistprew = new System.Windows.Forms.ComboBox();
            this.button23 = new System.Windows.Forms.Button();
            this.confUserlistfont = new System.Windows.Forms.TextBox();
            this.label103 = new System.Windows.Forms.Label();
            this.groupbox42 = new System.Windows.Forms.GroupBox();
            this.confUserlistvis = new System.Windows.Forms.CheckBox();
            this.confUserlistsort = new System.Windows.Forms.ComboBox();
            this.label156 = new System.Windows.Forms.Label();
            this.confUserlistyourpre = new System.Windows.Forms.CheckBox();
            this.confUserliststrip = new System.Windows.Forms.CheckBox();
            this.confUserlistmulti = new System.Windows.Forms.CheckBox();
            this.groupBox12.SuspendLayout();
            this.groupbox42.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox12
            // 
            this.groupBox12.Controls.Add(this.confUserlistpreo);
            this.groupBox12.Controls.Add(this.confUserlistprev);
            this.groupBox12.Controls.Add(this.confUserlistpreh);
            this.groupBox12.Controls.Add(this.label116);
            this.groupBox12.Controls.Add(this.label115);
            this.groupBox12.Controls.Add(this.label114);
            this.groupBox12.Controls.Add(this.label113);
            this.groupBox12.Controls.Add(this.confUserlistprey);
            this.groupBox12.Controls.Add(this.label106);
            this.groupBox12.Controls.Add(this.confUserlistpreu);
            this.groupBox12.Controls.Add(this.label105);
            this.groupBox12.Controls.Add(this.label104);
            this.groupBox12.Controls.Add(this.confUserlistprew);
            this.groupBox12.Controls.Add(this.button23);
            this.groupBox12.Controls.Add(this.confUserlistfont);
            this.groupBox12.Controls.Add(this.label103);
            this.groupBox12.Location = new System.Drawing.Point(3, 3);
            this.groupBox12.Name = "groupBox12";
            this.groupBox12.Size = new System.Drawing.Size(410, 242);
            this.groupBox12.TabIndex = 2;
            this.groupBox12.TabStop = false;
            // 
            // confUserlistpreo
            // 
            this.confUserlistpreo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.confUserlistpreo.FormattingEnabled = true;
            this.confUserlistpreo.Location = new System.Drawing.Point(70, 129);
            this.confUserlistpreo.Name = "confUserlistpreo";
            this.confUserlistpreo.Size = new System.Drawing.Size(121, 21);
            this.confUserlistpreo.TabIndex = 15;
            // 
            // confUserlistprev
            // 
            this.confUserlistprev.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.confUserlistprev.FormattingEnabled = true;
            this.confUserlistprev.Location = new System.Drawing.Point(70, 179);
            this.confUserlistprev.Name = "confUserlistprev";
            this.confUserlistprev.Size = new System.Drawing.Size(121, 21);
            this.confUserlistprev.TabIndex = 14;
            // 
            // confUserlistpreh
            // 
            this.confUserlistpreh.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.confUserlistpreh.FormattingEnabled = true;
            this.confUserlistpreh.Location = new System.Drawing.Point(70, 154);
            this.confUserlistpreh.Name = "confUserlistpreh";
            this.confUserlistpreh.Size = new System.Drawing.Size(121, 21);
            this.confUserlistpreh.TabIndex = 13;
            // 
            // label116
            // 
            this.label116.AutoSize = true;
            this.label116.Location = new System.Drawing.Point(9, 183);
            this.label116.Name = "label116";
            this.label116.Size = new System.Drawing.Size(0, 13);
            this.label116.TabIndex = 12;
            // 
            // label115
            // 
            this.label115.AutoSize = true;
            this.label115.Location = new System.Drawing.Point(9, 157);
            this.label115.Name = "label115";
            this.label115.Size = new System.Drawing.Size(0, 13);
            this.label115.TabIndex = 11;
            // 
            // label114
            // 
            this.label114.AutoSize = true;
            this.label114.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label114.Location = new System.Drawing.Point(7, 61);
            this.label114.Name = "label114";
            this.label114.Size = new System.Drawing.Size(0, 13);
            this.label114.TabIndex = 10;
            // 
            // label113
            // 
            this.label113.AutoSize = true;
            this.label113.Location = new System.Drawing.Point(9, 132);
            this.label113.Name = "label113";
            this.label113.Size = new System.Drawing.Size(0, 13);
            this.label113.TabIndex = 9;
            // 
            // confUserlistprey
            // 
            this.confUserlistprey.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.confUserlistprey.FormattingEnabled = true;
            this.confUserlistprey.Location = new System.Drawing.Point(70, 104);
            this.confUserlistprey.Name = "confUserlistprey";
            this.confUserlistprey.Size = new System.Drawing.Size(121, 21);
            this.confUserlistprey.TabIndex = 8;
            // 
            // label106
            // 
            this.label106.AutoSize = true;
            this.label106.Location = new System.Drawing.Point(9, 107);
            this.label106.Name = "label106";
            this.label106.Size = new System.Drawing.Size(0, 13);
            this.label106.TabIndex = 7;
            // 
            // confUserlistpreu
            // 
            this.confUserlistpreu.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.confUserlistpreu.FormattingEnabled = true;
            this.confUserlistpreu.Location = new System.Drawing.Point(70, 204);
            this.confUserlistpreu.Name = "confUserlistpreu";
            this.confUserlistpreu.Size = new System.Drawing.Size(121, 21);
            this.confUserlistpreu.TabIndex = 6;
            // 
            // label105
            // 
            this.label105.AutoSize = true;
            this.label105.Location = new System.Drawing.Point(9, 207);
            this.label105.Name = "label105";
            this.label105.Size = new System.Drawing.Size(0, 13);
            this.label105.TabIndex = 5;
            // 
            // label104
            // 
            this.label104.AutoSize = true;
            this.label104.Location = new System.Drawing.Point(9, 83);
            this.label104.Name = "label104";
            this.label104.Size = new System.Drawing.Size(0, 13);
            this.label104.TabIndex = 4;
            // 
            // confUserlistprew
            // 
            this.confUserlistprew.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.confUserlistprew.FormattingEnabled = true;
            this.confUserlistprew.Location = new System.Drawing.Point(70, 79);
            this.confUserlistprew.Name = "confUserlistprew";
            this.confUserlistprew.Size = new System.Drawing.Size(121, 21);
            this.confUserlistprew.TabIndex = 3;
            // 
            // button23
            // 
            this.button23.Location = new System.Drawing.Point(308, 19);
            this.button23.Name = "button23";
            this.button23.Size = new System.Drawing.Size(75, 23);
            this.button23.TabIndex = 2;
            this.button23.Tag = this.confUserlistfont;
            this.button23.UseVisualStyleBackColor = true;
            // 
            // confUserlistfont
            // 
            this.confUserlistfont.Location = new System.Drawing.Point(37, 21);
            this.confUserlistfont.Name = "confUserlistfont";
            this.confUserlistfont.Size = new System.Drawing.Size(267, 20);
            this.confUserlistfont.TabIndex = 1;
            // 
            // label103
            // 
            this.label103.AutoSize = true;
            this.label103.Location = new System.Drawing.Point(7, 23);
            this.label103.Name = "label103";
            this.label103.Size = new System.Drawing.Size(0, 13);
            this.label103.TabIndex = 0;
            // 
            // groupbox42
            // 
            this.groupbox42.Controls.Add(this.confUserlistvis);
            this.groupbox42.Controls.Add(this.confUserlistsort);
            this.groupbox42.Controls.Add(this.label156);
            this.groupbox42.Controls.Add(this.confUserlistyourpre);
            this.groupbox42.Controls.Add(this.confUserliststrip);
            this.groupbox42.Controls.Add(this.confUserlistmulti);
            this.groupbox42.Location = new System.Drawing.Point(3, 251);
            this.groupbox42.Name = "groupbox42";
            this.groupbox42.Size = new System.Drawing.Size(410, 123);
            this.groupbox42.TabIndex = 8;
            this.groupbox42.TabStop = false;
            // 
            // confUserlistvis
            // 
            this.confUserlistvis.AutoSize = true;
            this.confUserlistvis.Location = new System.Drawing.Point(9, 16);
            this.confUserlistvis.Name = "confUserlistvis";
            this.confUserlistvis.Size = new System.Drawing.Size(15, 14);
            this.confUserlistvis.TabIndex = 13;
            this.confUserlistvis.UseVisualStyleBackColor = true;
            // 
            // confUserlistsort
            // 
            this.confUserlistsort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.confUserlistsort.FormattingEnabled = true;
            this.confUserlistsort.Location = new System.Drawing.Point(87, 93);
            this.confUserlistsort.Name = "confUserlistsort";
            this.confUserlistsort.Size = new System.Drawing.Size(121, 21);
            this.confUserlistsort.TabIndex = 12;
            // 
            // label156
            // 
            this.label156.AutoSize = true;
            this.label156.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label156.Location = new System.Drawing.Point(5, 96);
            this.label156.Name = "label156";
            this.label156.Size = new System.Drawing.Size(0, 13);
            this.label156.TabIndex = 11;
            // 
            // confUserlistyourpre
            // 
            this.confUserlistyourpre.AutoSize = true;
            this.confUserlistyourpre.Location = new System.Drawing.Point(9, 68);
            this.confUserlistyourpre.Name = "confUserlistyourpre";
            this.confUserlistyourpre.Size = new System.Drawing.Size(15, 14);
            this.confUserlistyourpre.TabIndex = 2;
            this.confUserlistyourpre.UseVisualStyleBackColor = true;
            // 
            // confUserliststrip
            // 
            this.confUserliststrip.AutoSize = true;
            this.confUserliststrip.Location = new System.Drawing.Point(9, 51);
            this.confUserliststrip.Name = "confUserliststrip";
            this.confUserliststrip.Size = new System.Drawing.Size(15, 14);
            this.confUserliststrip.TabIndex = 1;
            this.confUserliststrip.UseVisualStyleBackColor = true;
            // 
            // confUserlistmulti
            // 
            this.confUserlistmulti.AutoSize = true;
            this.confUserlistmulti.Location = new System.Drawing.Point(9, 34);
            this.confUserlistmulti.Name = "confUserlistmulti";
            this.confUserlistmulti.Size = new System.Drawing.Size(15, 14);
            this.confUserlistmulti.TabIndex = 0;
            this.confUserlistmulti.UseVisualStyleBackColor = true;
            // 
            // UserList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupbox42);
            this.Controls.Add(this.groupBox12);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "UserList";
            this.Size = new System.Drawing.Size(413, 508);
            this.groupBox12.ResumeLayout(false);
            this.groupBox12.PerformLayout();
            this.groupbox42.ResumeLayout(false);
            this.groupbox42.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox12;
        private System.Windows.Forms.ComboBox confUserlistpreo;
        private System.Windows.Forms.ComboBox confUserlistprev;
        private System.Windows.Forms.ComboBox confUserlistpreh;
        private System.Windows.Forms.Label label116;
        private System.Windows.Forms.Label label115;
        private System.Windows.Forms.Label label114;
        private System.Windows.Forms.Label label113;
        private System.Windows.Forms.ComboBox confUserlistprey;
        private System.Windows.Forms.Label label106;
        private System.Windows.Forms.ComboBox confUserlistpreu;
        private System.Windows.Forms.Label label105;
        private System.Windows.Forms.Label label104;
        private System.Windows.Forms.ComboBox confUserlistprew;
        private System.Windows.Forms.Button button23;
        private System.Windows.Forms.TextBox confUserlistfont;
        private System.Windows.Forms.Label label103;
        private System.Windows.Forms.GroupBox groupbox42;
        private System.Windows.Forms.CheckBox confUserlistvis;
        private System.Windows.Forms.ComboBox confUserlistsort;
        private System.Windows.Forms.Label label156;
        private System.Windows.Forms.CheckBox confUserlistyourpre;
        private System.Windows.Forms.CheckBox confUserliststrip;
        private System.Windows.Forms.CheckBox confUserlistmulti;
    }
}
