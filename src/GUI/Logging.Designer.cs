namespace ZensaLix.GUI
{
    using System;
    using System.Windows.Forms;

    public class Logging : UserControl
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.GroupBox groupBox14;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown confLogchannum;
        private System.Windows.Forms.CheckBox confLogchanlast;
        private System.Windows.Forms.CheckBox confSplitlogsbydate;
        private System.Windows.Forms.CheckBox confLogservers;
        private System.Windows.Forms.Label label144;
        private System.Windows.Forms.NumericUpDown confLogprivnum;
        private System.Windows.Forms.CheckBox confLogprivlast;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.CheckBox confLogstripmirc;
        private System.Windows.Forms.TextBox confLogtimestamp;
        private System.Windows.Forms.Label label41;
        private System.Windows.Forms.CheckBox confLogusetimestamp;
        private System.Windows.Forms.CheckBox confLogmakefolder;
        private System.Windows.Forms.CheckBox confLogprivchat;
        private System.Windows.Forms.CheckBox confLogchannels;
        private System.Windows.Forms.Button confLogbutton;
        private System.Windows.Forms.TextBox confLogfolder;
        private System.Windows.Forms.Label label40;

        public Logging()
        {
            this.InitializeComponent();
            this.groupBox14.Text = Language.Logging;
            this.confSplitlogsbydate.Text = Language.SeparateLogsByDate;
            this.confLogservers.Text = Language.LogServers;
            this.label144.Text = Language.MessagesInPrivateWindows;
            this.confLogprivlast.Text = Language.ShowLast;
            this.linkLabel1.Text = Language.ShowDateTimeVariables;
            this.confLogstripmirc.Text = Language.StripMIRCTagsColorsBoldItalicUnderline;
            this.label41.Text = Language.Timeformat + ":";
            this.confLogusetimestamp.Text = Language.UseTimestamp;
            this.confLogmakefolder.Text = Language.MakeSeperateFolderForEachServer;
            this.confLogprivchat.Text = Language.LogPrivatechat;
            this.confLogchannels.Text = Language.LogChannels;
            this.confLogbutton.Text = Language.Browse;
            this.label40.Text = Language.LogFolder + ":";
            this.confLogchanlast.Text = Language.ShowLast;
            this.label5.Text = Language.MessagesInChannelWindows;
            this.confLogchannels.CheckedChanged += this.ConfLogchannelsCheckedChanged;
            this.confLogprivchat.CheckedChanged += this.ConfLogprivchatCheckedChanged;
            this.linkLabel1.LinkClicked += Tools.ShowTimeVariables;
            this.confLogbutton.Click += this.LogButtonClick;
            this.confLogfolder.Text = MainForm.ConfDir + @"\Logs\";
            this.confLogprivchat.Checked = false;
            this.confLogchannels.Checked = false;
            this.confLogservers.Checked = false;
            this.confLogmakefolder.Checked = false;
            this.confLogusetimestamp.Checked = false;
            this.confLogtimestamp.Text = "[%yy-%mm-%dd %hh:%ii:%ss]";
            this.confLogstripmirc.Checked = true;
            this.confLogprivlast.Checked = false;
            this.confLogprivnum.Value = 10;
            this.confSplitlogsbydate.Checked = false;
            this.confLogchanlast.Checked = false;
            this.confLogchannum.Value = 10;
        }

        public TextBox ConfLogtimestamp
        {
            get { return this.confLogtimestamp; }
            set { this.confLogtimestamp = value; }
        }

        public TextBox ConfLogfolder
        {
            get { return this.confLogfolder; }
            set { this.confLogfolder = value; }
        }

        public CheckBox ConfLogchannels
        {
            get { return this.confLogchannels; }
            set { this.confLogchannels = value; }
        }

        public CheckBox ConfLogprivchat
        {
            get { return this.confLogprivchat; }
            set { this.confLogprivchat = value; }
        }

        public CheckBox ConfLogmakefolder
        {
            get { return this.confLogmakefolder; }
            set { this.confLogmakefolder = value; }
        }

        public CheckBox ConfLogusetimestamp
        {
            get { return this.confLogusetimestamp; }
            set { this.confLogusetimestamp = value; }
        }

        public CheckBox ConfLogstripmirc
        {
            get { return this.confLogstripmirc; }
            set { this.confLogstripmirc = value; }
        }

        public CheckBox ConfLogprivlast
        {
            get { return this.confLogprivlast; }
            set { this.confLogprivlast = value; }
        }

        public CheckBox ConfLogservers
        {
            get { return this.confLogservers; }
            set { this.confLogservers = value; }
        }

        public CheckBox ConfSplitlogsbydate
        {
            get { return this.confSplitlogsbydate; }
            set { this.confSplitlogsbydate = value; }
        }

        public CheckBox ConfLogchanlast
        {
            get { return this.confLogchanlast; }
            set { this.confLogchanlast = value; }
        }

        public NumericUpDown ConfLogprivnum
        {
            get { return this.confLogprivnum; }
            set { this.confLogprivnum = value; }
        }

        public NumericUpDown ConfLogchannum
        {
            get { return this.confLogchannum; }
            set { this.confLogchannum = value; }
        }

        public void ConfLogprivchatCheckedChanged(object sender, EventArgs e)
        {
            this.confLogprivlast.Enabled = this.confLogprivchat.Checked;
            this.confLogprivnum.Enabled = this.confLogprivchat.Checked;
        }

        public void ConfLogchannelsCheckedChanged(object sender, EventArgs e)
        {
            this.confLogchanlast.Enabled = this.confLogchannels.Checked;
            this.confLogchannum.Enabled = this.confLogchannels.Checked;
        }

        private void LogButtonClick(object sender, EventArgs e)
        {
            var d = this.confLogfolder.Text.Trim();
            var f = new FolderBrowserDialog();
            f.Description = Language.ChooseLogFolder;
            if (string.IsNullOrEmpty(d))
            {
                d = MainForm.ConfDir;
            }
            else if (!System.IO.Directory.Exists(d))
            {
                d = MainForm.ConfDir;
            }

            f.SelectedPath = d;
            f.ShowNewFolderButton = true;
            if (f.ShowDialog() == DialogResult.OK)
            {
                this.confLogfolder.Text = f.SelectedPath;
            }

            f.Dispose();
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
            this.groupBox14 = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.confLogchannum = new System.Windows.Forms.NumericUpDown();
            this.confLogchanlast = new System.Windows.Forms.CheckBox();
            this.confSplitlogsbydate = new System.Windows.Forms.CheckBox();
            this.confLogservers = new System.Windows.Forms.CheckBox();
            this.label144 = new System.Windows.Forms.Label();
            this.confLogprivnum = new System.Windows.Forms.NumericUpDown();
            this.confLogprivlast = new System.Windows.Forms.CheckBox();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.confLogstripmirc = new System.Windows.Forms.CheckBox();
            this.confLogtimestamp = new System.Windows.Forms.TextBox();
            this.label41 = new System.Windows.Forms.Label();
            this.confLogusetimestamp = new System.Windows.Forms.CheckBox();
            this.confLogmakefolder = new System.Windows.Forms.CheckBox();
            this.confLogprivchat = new System.Windows.Forms.CheckBox();
            this.confLogchannels = new System.Windows.Forms.CheckBox();
            this.confLogbutton = new System.Windows.Forms.Button();
            this.confLogfolder = new System.Windows.Forms.TextBox();
            this.label40 = new System.Windows.Forms.Label();
            this.groupBox14.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.confLogchannum)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.confLogprivnum)).BeginInit();
            this.SuspendLayout();
            //
            // groupBox14
            //
            this.groupBox14.Controls.Add(this.label5);
            this.groupBox14.Controls.Add(this.confLogchannum);
            this.groupBox14.Controls.Add(this.confLogchanlast);
            this.groupBox14.Controls.Add(this.confSplitlogsbydate);
            this.groupBox14.Controls.Add(this.confLogservers);
            this.groupBox14.Controls.Add(this.label144);
            this.groupBox14.Controls.Add(this.confLogprivnum);
            this.groupBox14.Controls.Add(this.confLogprivlast);
            this.groupBox14.Controls.Add(this.linkLabel1);
            this.groupBox14.Controls.Add(this.confLogstripmirc);
            this.groupBox14.Controls.Add(this.confLogtimestamp);
            this.groupBox14.Controls.Add(this.label41);
            this.groupBox14.Controls.Add(this.confLogusetimestamp);
            this.groupBox14.Controls.Add(this.confLogmakefolder);
            this.groupBox14.Controls.Add(this.confLogprivchat);
            this.groupBox14.Controls.Add(this.confLogchannels);
            this.groupBox14.Controls.Add(this.confLogbutton);
            this.groupBox14.Controls.Add(this.confLogfolder);
            this.groupBox14.Controls.Add(this.label40);
            this.groupBox14.Location = new System.Drawing.Point(3, 3);
            this.groupBox14.Name = "groupBox14";
            this.groupBox14.Size = new System.Drawing.Size(410, 271);
            this.groupBox14.TabIndex = 1;
            this.groupBox14.TabStop = false;
            //
            // label5
            //
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(132, 244);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(0, 13);
            this.label5.TabIndex = 17;
            //
            // confLogchannum
            //
            this.confLogchannum.Location = new System.Drawing.Point(78, 241);
            this.confLogchannum.Maximum = new decimal(new int[] { 30, 0, 0, 0 });
            this.confLogchannum.Name = "confLogchannum";
            this.confLogchannum.Size = new System.Drawing.Size(48, 20);
            this.confLogchannum.TabIndex = 16;
            this.confLogchannum.Value = new decimal(new int[] { 10, 0, 0, 0 });
            //
            // confLogchanlast
            //
            this.confLogchanlast.AutoSize = true;
            this.confLogchanlast.Location = new System.Drawing.Point(6, 242);
            this.confLogchanlast.Name = "confLogchanlast";
            this.confLogchanlast.Size = new System.Drawing.Size(15, 14);
            this.confLogchanlast.TabIndex = 15;
            this.confLogchanlast.UseVisualStyleBackColor = true;
            //
            // confSplitlogsbydate
            //
            this.confSplitlogsbydate.AutoSize = true;
            this.confSplitlogsbydate.Location = new System.Drawing.Point(7, 120);
            this.confSplitlogsbydate.Name = "confSplitlogsbydate";
            this.confSplitlogsbydate.Size = new System.Drawing.Size(15, 14);
            this.confSplitlogsbydate.TabIndex = 14;
            this.confSplitlogsbydate.UseVisualStyleBackColor = true;
            //
            // confLogservers
            //
            this.confLogservers.AutoSize = true;
            this.confLogservers.Location = new System.Drawing.Point(7, 84);
            this.confLogservers.Name = "confLogservers";
            this.confLogservers.Size = new System.Drawing.Size(15, 14);
            this.confLogservers.TabIndex = 1;
            this.confLogservers.UseVisualStyleBackColor = true;
            //
            // label144
            //
            this.label144.AutoSize = true;
            this.label144.Location = new System.Drawing.Point(132, 218);
            this.label144.Name = "label144";
            this.label144.Size = new System.Drawing.Size(0, 13);
            this.label144.TabIndex = 13;
            //
            // confLogprivnum
            //
            this.confLogprivnum.Location = new System.Drawing.Point(78, 215);
            this.confLogprivnum.Maximum = new decimal(new int[] { 30, 0, 0, 0 });
            this.confLogprivnum.Name = "confLogprivnum";
            this.confLogprivnum.Size = new System.Drawing.Size(48, 20);
            this.confLogprivnum.TabIndex = 12;
            this.confLogprivnum.Value = new decimal(new int[] { 10, 0, 0, 0 });
            //
            // confLogprivlast
            //
            this.confLogprivlast.AutoSize = true;
            this.confLogprivlast.Location = new System.Drawing.Point(6, 217);
            this.confLogprivlast.Name = "confLogprivlast";
            this.confLogprivlast.Size = new System.Drawing.Size(15, 14);
            this.confLogprivlast.TabIndex = 11;
            this.confLogprivlast.UseVisualStyleBackColor = true;
            //
            // linkLabel1
            //
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(223, 188);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(0, 13);
            this.linkLabel1.TabIndex = 10;
            //
            // confLogstripmirc
            //
            this.confLogstripmirc.AutoSize = true;
            this.confLogstripmirc.Location = new System.Drawing.Point(7, 138);
            this.confLogstripmirc.Name = "confLogstripmirc";
            this.confLogstripmirc.Size = new System.Drawing.Size(15, 14);
            this.confLogstripmirc.TabIndex = 9;
            //
            // confLogtimestamp
            //
            this.confLogtimestamp.Location = new System.Drawing.Point(70, 186);
            this.confLogtimestamp.Margin = new System.Windows.Forms.Padding(3, 1, 3, 3);
            this.confLogtimestamp.Name = "confLogtimestamp";
            this.confLogtimestamp.Size = new System.Drawing.Size(147, 20);
            this.confLogtimestamp.TabIndex = 8;
            //
            // label41
            //
            this.label41.AutoSize = true;
            this.label41.Location = new System.Drawing.Point(4, 188);
            this.label41.Name = "label41";
            this.label41.Size = new System.Drawing.Size(0, 13);
            this.label41.TabIndex = 7;
            //
            // confLogusetimestamp
            //
            this.confLogusetimestamp.AutoSize = true;
            this.confLogusetimestamp.Location = new System.Drawing.Point(7, 156);
            this.confLogusetimestamp.Margin = new System.Windows.Forms.Padding(3, 0, 3, 2);
            this.confLogusetimestamp.Name = "confLogusetimestamp";
            this.confLogusetimestamp.Size = new System.Drawing.Size(15, 14);
            this.confLogusetimestamp.TabIndex = 6;
            //
            // confLogmakefolder
            //
            this.confLogmakefolder.AutoSize = true;
            this.confLogmakefolder.Location = new System.Drawing.Point(7, 102);
            this.confLogmakefolder.Margin = new System.Windows.Forms.Padding(3, 3, 3, 1);
            this.confLogmakefolder.Name = "confLogmakefolder";
            this.confLogmakefolder.Size = new System.Drawing.Size(15, 14);
            this.confLogmakefolder.TabIndex = 5;
            //
            // confLogprivchat
            //
            this.confLogprivchat.AutoSize = true;
            this.confLogprivchat.Location = new System.Drawing.Point(7, 66);
            this.confLogprivchat.Margin = new System.Windows.Forms.Padding(3, 1, 3, 3);
            this.confLogprivchat.Name = "confLogprivchat";
            this.confLogprivchat.Size = new System.Drawing.Size(15, 14);
            this.confLogprivchat.TabIndex = 4;
            //
            // confLogchannels
            //
            this.confLogchannels.AutoSize = true;
            this.confLogchannels.Location = new System.Drawing.Point(7, 48);
            this.confLogchannels.Margin = new System.Windows.Forms.Padding(3, 3, 3, 2);
            this.confLogchannels.Name = "confLogchannels";
            this.confLogchannels.Size = new System.Drawing.Size(15, 14);
            this.confLogchannels.TabIndex = 3;
            //
            // confLogbutton
            //
            this.confLogbutton.AutoSize = true;
            this.confLogbutton.Location = new System.Drawing.Point(344, 14);
            this.confLogbutton.Name = "confLogbutton";
            this.confLogbutton.Size = new System.Drawing.Size(63, 23);
            this.confLogbutton.TabIndex = 2;
            //
            // confLogfolder
            //
            this.confLogfolder.Location = new System.Drawing.Point(65, 16);
            this.confLogfolder.Margin = new System.Windows.Forms.Padding(1, 3, 3, 3);
            this.confLogfolder.Name = "confLogfolder";
            this.confLogfolder.Size = new System.Drawing.Size(273, 20);
            this.confLogfolder.TabIndex = 1;
            //
            // label40
            //
            this.label40.AutoSize = true;
            this.label40.Location = new System.Drawing.Point(4, 19);
            this.label40.Margin = new System.Windows.Forms.Padding(3, 3, 1, 3);
            this.label40.Name = "label40";
            this.label40.Size = new System.Drawing.Size(0, 13);
            this.label40.TabIndex = 0;
            //
            // Logging
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox14);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "Logging";
            this.Size = new System.Drawing.Size(413, 508);
            this.groupBox14.ResumeLayout(false);
            this.groupBox14.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.confLogchannum)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.confLogprivnum)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
