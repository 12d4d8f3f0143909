namespace ZensaLix.GUI
{
	partial class Highlights
	{
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.button38 = new System.Windows.Forms.Button();
			this.confHighlight = new System.Windows.Forms.ComboBox();
			this.button37 = new System.Windows.Forms.Button();
			this.label87 = new System.Windows.Forms.Label();
			this.confOpenhighwin = new System.Windows.Forms.CheckBox();
			this.label86 = new System.Windows.Forms.Label();
			this.confBalloonlength = new System.Windows.Forms.NumericUpDown();
			this.button26 = new System.Windows.Forms.Button();
			this.confIgnorehl = new System.Windows.Forms.ComboBox();
			this.label85 = new System.Windows.Forms.Label();
			this.button25 = new System.Windows.Forms.Button();
			this.confBalloon = new System.Windows.Forms.TextBox();
			this.confHighballoon = new System.Windows.Forms.CheckBox();
			this.label137 = new System.Windows.Forms.Label();
			this.label135 = new System.Windows.Forms.Label();
			this.confHlsound3 = new System.Windows.Forms.CheckBox();
			this.confHlsound2 = new System.Windows.Forms.CheckBox();
			this.tableLayoutPanel8 = new System.Windows.Forms.TableLayoutPanel();
			this.confFlash3 = new System.Windows.Forms.CheckBox();
			this.confHighwhois = new System.Windows.Forms.CheckBox();
			this.confFlash1 = new System.Windows.Forms.CheckBox();
			this.label134 = new System.Windows.Forms.Label();
			this.confPrivwhois = new System.Windows.Forms.CheckBox();
			this.label130 = new System.Windows.Forms.Label();
			this.confUsehighlight = new System.Windows.Forms.CheckBox();
			this.confFlashwhole = new System.Windows.Forms.CheckBox();
			this.confAnimateicon = new System.Windows.Forms.CheckBox();
			this.confHighnotice = new System.Windows.Forms.CheckBox();
			this.button24 = new System.Windows.Forms.Button();
			this.confHlsoundfile = new System.Windows.Forms.TextBox();
			this.label129 = new System.Windows.Forms.Label();
			this.confHlsound1 = new System.Windows.Forms.CheckBox();
			this.label45 = new System.Windows.Forms.Label();
			this.confHighflashtime = new System.Windows.Forms.NumericUpDown();
			this.label44 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			((System.ComponentModel.ISupportInitialize)(this.confBalloonlength)).BeginInit();
			this.tableLayoutPanel8.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.confHighflashtime)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// button38
			// 
			this.button38.Location = new System.Drawing.Point(186, 239);
			this.button38.Name = "button38";
			this.button38.Size = new System.Drawing.Size(75, 23);
			this.button38.TabIndex = 55;
			this.button38.Tag = this.confHighlight;
			this.button38.UseVisualStyleBackColor = true;
			// 
			// confHighlight
			// 
			this.confHighlight.DropDownStyle = System.Windows.Forms.ComboBoxStyle.Simple;
			this.confHighlight.FormattingEnabled = true;
			this.confHighlight.Location = new System.Drawing.Point(7, 217);
			this.confHighlight.Name = "confHighlight";
			this.confHighlight.Size = new System.Drawing.Size(175, 85);
			this.confHighlight.TabIndex = 53;
			// 
			// button37
			// 
			this.button37.Location = new System.Drawing.Point(186, 216);
			this.button37.Name = "button37";
			this.button37.Size = new System.Drawing.Size(75, 23);
			this.button37.TabIndex = 54;
			this.button37.Tag = this.confHighlight;
			this.button37.UseVisualStyleBackColor = true;
			// 
			// label87
			// 
			this.label87.AutoSize = true;
			this.label87.Location = new System.Drawing.Point(346, 454);
			this.label87.Name = "label87";
			this.label87.Size = new System.Drawing.Size(0, 13);
			this.label87.TabIndex = 42;
			// 
			// confOpenhighwin
			// 
			this.confOpenhighwin.AutoSize = true;
			this.confOpenhighwin.Location = new System.Drawing.Point(11, 434);
			this.confOpenhighwin.Name = "confOpenhighwin";
			this.confOpenhighwin.Size = new System.Drawing.Size(15, 14);
			this.confOpenhighwin.TabIndex = 52;
			this.confOpenhighwin.UseVisualStyleBackColor = true;
			// 
			// label86
			// 
			this.label86.AutoSize = true;
			this.label86.Location = new System.Drawing.Point(224, 454);
			this.label86.Name = "label86";
			this.label86.Size = new System.Drawing.Size(0, 13);
			this.label86.TabIndex = 40;
			// 
			// confBalloonlength
			// 
			this.confBalloonlength.Location = new System.Drawing.Point(296, 451);
			this.confBalloonlength.Name = "confBalloonlength";
			this.confBalloonlength.Size = new System.Drawing.Size(46, 20);
			this.confBalloonlength.TabIndex = 38;
			// 
			// button26
			// 
			this.button26.Location = new System.Drawing.Point(186, 364);
			this.button26.Name = "button26";
			this.button26.Size = new System.Drawing.Size(75, 23);
			this.button26.TabIndex = 51;
			this.button26.Tag = this.confIgnorehl;
			this.button26.UseVisualStyleBackColor = true;
			// 
			// confIgnorehl
			// 
			this.confIgnorehl.DropDownStyle = System.Windows.Forms.ComboBoxStyle.Simple;
			this.confIgnorehl.FormattingEnabled = true;
			this.confIgnorehl.Location = new System.Drawing.Point(7, 341);
			this.confIgnorehl.Name = "confIgnorehl";
			this.confIgnorehl.Size = new System.Drawing.Size(175, 85);
			this.confIgnorehl.TabIndex = 49;
			// 
			// label85
			// 
			this.label85.AutoSize = true;
			this.label85.Location = new System.Drawing.Point(8, 478);
			this.label85.Name = "label85";
			this.label85.Size = new System.Drawing.Size(0, 13);
			this.label85.TabIndex = 36;
			// 
			// button25
			// 
			this.button25.Location = new System.Drawing.Point(186, 341);
			this.button25.Name = "button25";
			this.button25.Size = new System.Drawing.Size(75, 23);
			this.button25.TabIndex = 50;
			this.button25.Tag = this.confIgnorehl;
			this.button25.UseVisualStyleBackColor = true;
			// 
			// confBalloon
			// 
			this.confBalloon.Location = new System.Drawing.Point(57, 475);
			this.confBalloon.Name = "confBalloon";
			this.confBalloon.Size = new System.Drawing.Size(347, 20);
			this.confBalloon.TabIndex = 35;
			// 
			// confHighballoon
			// 
			this.confHighballoon.AutoSize = true;
			this.confHighballoon.Location = new System.Drawing.Point(11, 452);
			this.confHighballoon.Name = "confHighballoon";
			this.confHighballoon.Size = new System.Drawing.Size(15, 14);
			this.confHighballoon.TabIndex = 34;
			this.confHighballoon.UseVisualStyleBackColor = true;
			// 
			// label137
			// 
			this.label137.AutoSize = true;
			this.label137.Location = new System.Drawing.Point(6, 324);
			this.label137.Name = "label137";
			this.label137.Size = new System.Drawing.Size(0, 13);
			this.label137.TabIndex = 48;
			// 
			// label135
			// 
			this.label135.AutoSize = true;
			this.label135.Location = new System.Drawing.Point(6, 147);
			this.label135.Name = "label135";
			this.label135.Size = new System.Drawing.Size(0, 13);
			this.label135.TabIndex = 47;
			// 
			// confHlsound3
			// 
			this.confHlsound3.AutoSize = true;
			this.confHlsound3.Location = new System.Drawing.Point(254, 146);
			this.confHlsound3.Name = "confHlsound3";
			this.confHlsound3.Size = new System.Drawing.Size(15, 14);
			this.confHlsound3.TabIndex = 46;
			this.confHlsound3.UseVisualStyleBackColor = true;
			// 
			// confHlsound2
			// 
			this.confHlsound2.AutoSize = true;
			this.confHlsound2.Location = new System.Drawing.Point(154, 146);
			this.confHlsound2.Name = "confHlsound2";
			this.confHlsound2.Size = new System.Drawing.Size(15, 14);
			this.confHlsound2.TabIndex = 45;
			this.confHlsound2.UseVisualStyleBackColor = true;
			// 
			// tableLayoutPanel8
			// 
			this.tableLayoutPanel8.ColumnCount = 3;
			this.tableLayoutPanel8.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
			this.tableLayoutPanel8.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
			this.tableLayoutPanel8.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
			this.tableLayoutPanel8.Controls.Add(this.confFlash3, 2, 4);
			this.tableLayoutPanel8.Controls.Add(this.confHighwhois, 2, 3);
			this.tableLayoutPanel8.Controls.Add(this.confFlash1, 1, 4);
			this.tableLayoutPanel8.Controls.Add(this.label134, 0, 4);
			this.tableLayoutPanel8.Controls.Add(this.confPrivwhois, 1, 3);
			this.tableLayoutPanel8.Controls.Add(this.label130, 0, 3);
			this.tableLayoutPanel8.Controls.Add(this.confUsehighlight, 0, 0);
			this.tableLayoutPanel8.Controls.Add(this.confFlashwhole, 1, 0);
			this.tableLayoutPanel8.Controls.Add(this.confAnimateicon, 2, 0);
			this.tableLayoutPanel8.Controls.Add(this.confHighnotice, 0, 1);
			this.tableLayoutPanel8.Location = new System.Drawing.Point(5, 22);
			this.tableLayoutPanel8.Name = "tableLayoutPanel8";
			this.tableLayoutPanel8.RowCount = 5;
			this.tableLayoutPanel8.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel8.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel8.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel8.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel8.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel8.Size = new System.Drawing.Size(403, 95);
			this.tableLayoutPanel8.TabIndex = 44;
			// 
			// confFlash3
			// 
			this.confFlash3.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.confFlash3.AutoSize = true;
			this.confFlash3.Location = new System.Drawing.Point(271, 70);
			this.confFlash3.Name = "confFlash3";
			this.confFlash3.Size = new System.Drawing.Size(15, 14);
			this.confFlash3.TabIndex = 11;
			this.confFlash3.UseVisualStyleBackColor = true;
			// 
			// confHighwhois
			// 
			this.confHighwhois.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.confHighwhois.AutoSize = true;
			this.confHighwhois.Location = new System.Drawing.Point(271, 43);
			this.confHighwhois.Name = "confHighwhois";
			this.confHighwhois.Size = new System.Drawing.Size(15, 14);
			this.confHighwhois.TabIndex = 1;
			this.confHighwhois.UseVisualStyleBackColor = true;
			// 
			// confFlash1
			// 
			this.confFlash1.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.confFlash1.AutoSize = true;
			this.confFlash1.Location = new System.Drawing.Point(137, 70);
			this.confFlash1.Margin = new System.Windows.Forms.Padding(3, 1, 3, 2);
			this.confFlash1.Name = "confFlash1";
			this.confFlash1.Size = new System.Drawing.Size(15, 14);
			this.confFlash1.TabIndex = 3;
			// 
			// label134
			// 
			this.label134.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.label134.AutoSize = true;
			this.label134.Location = new System.Drawing.Point(3, 71);
			this.label134.Name = "label134";
			this.label134.Size = new System.Drawing.Size(0, 13);
			this.label134.TabIndex = 7;
			// 
			// confPrivwhois
			// 
			this.confPrivwhois.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.confPrivwhois.AutoSize = true;
			this.confPrivwhois.Location = new System.Drawing.Point(137, 43);
			this.confPrivwhois.Name = "confPrivwhois";
			this.confPrivwhois.Size = new System.Drawing.Size(15, 14);
			this.confPrivwhois.TabIndex = 0;
			this.confPrivwhois.UseVisualStyleBackColor = true;
			// 
			// label130
			// 
			this.label130.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.label130.AutoSize = true;
			this.label130.Location = new System.Drawing.Point(3, 43);
			this.label130.Name = "label130";
			this.label130.Size = new System.Drawing.Size(0, 13);
			this.label130.TabIndex = 6;
			// 
			// confUsehighlight
			// 
			this.confUsehighlight.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.confUsehighlight.AutoSize = true;
			this.confUsehighlight.Location = new System.Drawing.Point(3, 4);
			this.confUsehighlight.Margin = new System.Windows.Forms.Padding(3, 3, 3, 1);
			this.confUsehighlight.Name = "confUsehighlight";
			this.confUsehighlight.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.confUsehighlight.Size = new System.Drawing.Size(17, 14);
			this.confUsehighlight.TabIndex = 4;
			// 
			// confFlashwhole
			// 
			this.confFlashwhole.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.confFlashwhole.AutoSize = true;
			this.confFlashwhole.Location = new System.Drawing.Point(137, 3);
			this.confFlashwhole.Name = "confFlashwhole";
			this.confFlashwhole.Size = new System.Drawing.Size(15, 14);
			this.confFlashwhole.TabIndex = 8;
			this.confFlashwhole.UseVisualStyleBackColor = true;
			// 
			// confAnimateicon
			// 
			this.confAnimateicon.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.confAnimateicon.AutoSize = true;
			this.confAnimateicon.Location = new System.Drawing.Point(271, 3);
			this.confAnimateicon.Name = "confAnimateicon";
			this.confAnimateicon.Size = new System.Drawing.Size(15, 14);
			this.confAnimateicon.TabIndex = 10;
			this.confAnimateicon.UseVisualStyleBackColor = true;
			// 
			// confHighnotice
			// 
			this.confHighnotice.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.confHighnotice.AutoSize = true;
			this.confHighnotice.Location = new System.Drawing.Point(3, 23);
			this.confHighnotice.Name = "confHighnotice";
			this.confHighnotice.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.confHighnotice.Size = new System.Drawing.Size(17, 14);
			this.confHighnotice.TabIndex = 12;
			this.confHighnotice.UseVisualStyleBackColor = true;
			// 
			// button24
			// 
			this.button24.Location = new System.Drawing.Point(322, 166);
			this.button24.Name = "button24";
			this.button24.Size = new System.Drawing.Size(75, 23);
			this.button24.TabIndex = 43;
			this.button24.Tag = this.confHlsoundfile;
			this.button24.UseVisualStyleBackColor = true;
			// 
			// confHlsoundfile
			// 
			this.confHlsoundfile.Location = new System.Drawing.Point(68, 168);
			this.confHlsoundfile.Name = "confHlsoundfile";
			this.confHlsoundfile.Size = new System.Drawing.Size(248, 20);
			this.confHlsoundfile.TabIndex = 41;
			this.confHlsoundfile.Tag = "*.wav;*.mid;*.mp3;*.wma|*.wav;*.mid;*.mp3;*.wma";
			// 
			// label129
			// 
			this.label129.AutoSize = true;
			this.label129.Location = new System.Drawing.Point(7, 171);
			this.label129.Name = "label129";
			this.label129.Size = new System.Drawing.Size(0, 13);
			this.label129.TabIndex = 39;
			// 
			// confHlsound1
			// 
			this.confHlsound1.AutoSize = true;
			this.confHlsound1.Location = new System.Drawing.Point(85, 146);
			this.confHlsound1.Name = "confHlsound1";
			this.confHlsound1.Size = new System.Drawing.Size(15, 14);
			this.confHlsound1.TabIndex = 37;
			this.confHlsound1.UseVisualStyleBackColor = true;
			// 
			// label45
			// 
			this.label45.AutoSize = true;
			this.label45.Location = new System.Drawing.Point(99, 123);
			this.label45.Margin = new System.Windows.Forms.Padding(1, 3, 3, 3);
			this.label45.Name = "label45";
			this.label45.Size = new System.Drawing.Size(0, 13);
			this.label45.TabIndex = 33;
			// 
			// confHighflashtime
			// 
			this.confHighflashtime.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
			this.confHighflashtime.Location = new System.Drawing.Point(45, 120);
			this.confHighflashtime.Margin = new System.Windows.Forms.Padding(0, 1, 2, 3);
			this.confHighflashtime.Name = "confHighflashtime";
			this.confHighflashtime.Size = new System.Drawing.Size(49, 20);
			this.confHighflashtime.TabIndex = 32;
			// 
			// label44
			// 
			this.label44.AutoSize = true;
			this.label44.Location = new System.Drawing.Point(6, 123);
			this.label44.Margin = new System.Windows.Forms.Padding(3, 3, 1, 3);
			this.label44.Name = "label44";
			this.label44.Size = new System.Drawing.Size(0, 13);
			this.label44.TabIndex = 31;
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(7, 199);
			this.label11.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(0, 13);
			this.label11.TabIndex = 30;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.button38);
			this.groupBox1.Controls.Add(this.button37);
			this.groupBox1.Controls.Add(this.confHighlight);
			this.groupBox1.Controls.Add(this.label87);
			this.groupBox1.Controls.Add(this.confOpenhighwin);
			this.groupBox1.Controls.Add(this.label86);
			this.groupBox1.Controls.Add(this.confBalloonlength);
			this.groupBox1.Controls.Add(this.button26);
			this.groupBox1.Controls.Add(this.label85);
			this.groupBox1.Controls.Add(this.button25);
			this.groupBox1.Controls.Add(this.confBalloon);
			this.groupBox1.Controls.Add(this.confIgnorehl);
			this.groupBox1.Controls.Add(this.confHighballoon);
			this.groupBox1.Controls.Add(this.label137);
			this.groupBox1.Controls.Add(this.label135);
			this.groupBox1.Controls.Add(this.confHlsound3);
			this.groupBox1.Controls.Add(this.confHlsound2);
			this.groupBox1.Controls.Add(this.tableLayoutPanel8);
			this.groupBox1.Controls.Add(this.button24);
			this.groupBox1.Controls.Add(this.confHlsoundfile);
			this.groupBox1.Controls.Add(this.label129);
			this.groupBox1.Controls.Add(this.confHlsound1);
			this.groupBox1.Controls.Add(this.label45);
			this.groupBox1.Controls.Add(this.confHighflashtime);
			this.groupBox1.Controls.Add(this.label44);
			this.groupBox1.Controls.Add(this.label11);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox1.Location = new System.Drawing.Point(0, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(413, 508);
			this.groupBox1.TabIndex = 56;
			this.groupBox1.TabStop = false;
			// 
			// Highlights
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBox1);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Name = "Highlights";
			this.Size = new System.Drawing.Size(413, 508);
			((System.ComponentModel.ISupportInitialize)(this.confBalloonlength)).EndInit();
			this.tableLayoutPanel8.ResumeLayout(false);
			this.tableLayoutPanel8.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.confHighflashtime)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button button38;
		private System.Windows.Forms.ComboBox confHighlight;
		private System.Windows.Forms.Button button37;
		private System.Windows.Forms.Label label87;
		private System.Windows.Forms.CheckBox confOpenhighwin;
		private System.Windows.Forms.Label label86;
		private System.Windows.Forms.NumericUpDown confBalloonlength;
		private System.Windows.Forms.Button button26;
		private System.Windows.Forms.ComboBox confIgnorehl;
		private System.Windows.Forms.Label label85;
		private System.Windows.Forms.Button button25;
		private System.Windows.Forms.TextBox confBalloon;
		private System.Windows.Forms.CheckBox confHighballoon;
		private System.Windows.Forms.Label label137;
		private System.Windows.Forms.Label label135;
		private System.Windows.Forms.CheckBox confHlsound3;
		private System.Windows.Forms.CheckBox confHlsound2;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel8;
		private System.Windows.Forms.CheckBox confFlash3;
		private System.Windows.Forms.CheckBox confHighwhois;
		private System.Windows.Forms.CheckBox confFlash1;
		private System.Windows.Forms.Label label134;
		private System.Windows.Forms.CheckBox confPrivwhois;
		private System.Windows.Forms.Label label130;
		private System.Windows.Forms.CheckBox confUsehighlight;
		private System.Windows.Forms.CheckBox confFlashwhole;
		private System.Windows.Forms.CheckBox confAnimateicon;
		private System.Windows.Forms.CheckBox confHighnotice;
		private System.Windows.Forms.Button button24;
		private System.Windows.Forms.TextBox confHlsoundfile;
		private System.Windows.Forms.Label label129;
		private System.Windows.Forms.CheckBox confHlsound1;
		private System.Windows.Forms.Label label45;
		private System.Windows.Forms.NumericUpDown confHighflashtime;
		private System.Windows.Forms.Label label44;
		private System.Windows.Forms.Label label11;
	}
}
