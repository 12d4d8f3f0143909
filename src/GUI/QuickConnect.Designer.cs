using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.GUI
{
    public class QuickConnect : UserControl {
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.confRealname = new System.Windows.Forms.TextBox();
            this.confUsernick = new System.Windows.Forms.TextBox();
            this.confNick2 = new System.Windows.Forms.TextBox();
            this.confNick = new System.Windows.Forms.TextBox();
            this.label57 = new System.Windows.Forms.Label();
            this.label56 = new System.Windows.Forms.Label();
            this.label55 = new System.Windows.Forms.Label();
            this.label54 = new System.Windows.Forms.Label();
            this.groupBox27 = new System.Windows.Forms.GroupBox();
            this.linkLabel4 = new System.Windows.Forms.LinkLabel();
            this.confQuickconnect = new System.Windows.Forms.CheckBox();
            this.confAutojoin = new System.Windows.Forms.TextBox();
            this.confServerport = new System.Windows.Forms.TextBox();
            this.confServerhost = new System.Windows.Forms.TextBox();
            this.label60 = new System.Windows.Forms.Label();
            this.label59 = new System.Windows.Forms.Label();
            this.label58 = new System.Windows.Forms.Label();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.confChanlistlist = new System.Windows.Forms.CheckBox();
            this.confChanliststart = new System.Windows.Forms.CheckBox();
            this.groupBox2.SuspendLayout();
            this.groupBox27.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.confRealname);
            this.groupBox2.Controls.Add(this.confUsernick);
            this.groupBox2.Controls.Add(this.confNick2);
            this.groupBox2.Controls.Add(this.confNick);
            this.groupBox2.Controls.Add(this.label57);
            this.groupBox2.Controls.Add(this.label56);
            this.groupBox2.Controls.Add(this.label55);
            this.groupBox2.Controls.Add(this.label54);
            this.groupBox2.Location = new System.Drawing.Point(3, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(410, 74);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            // 
            // confRealname
            // 
            this.confRealname.Location = new System.Drawing.Point(230, 43);
            this.confRealname.Name = "confRealname";
            this.confRealname.Size = new System.Drawing.Size(110, 20);
            this.confRealname.TabIndex = 7;
            // 
            // confUsernick
            // 
            this.confUsernick.Location = new System.Drawing.Point(59, 43);
            this.confUsernick.Name = "confUsernick";
            this.confUsernick.Size = new System.Drawing.Size(100, 20);
            this.confUsernick.TabIndex = 6;
            // 
            // confNick2
            // 
            this.confNick2.Location = new System.Drawing.Point(230, 18);
            this.confNick2.Name = "confNick2";
            this.confNick2.Size = new System.Drawing.Size(110, 20);
            this.confNick2.TabIndex = 5;
            // 
            // confNick
            // 
            this.confNick.Location = new System.Drawing.Point(59, 17);
            this.confNick.Name = "confNick";
            this.confNick.Size = new System.Drawing.Size(100, 20);
            this.confNick.TabIndex = 4;
            // 
            // label57
            // 
            this.label57.AutoSize = true;
            this.label57.Location = new System.Drawing.Point(166, 47);
            this.label57.Name = "label57";
            this.label57.Size = new System.Drawing.Size(0, 13);
            this.label57.TabIndex = 3;
            // 
            // label56
            // 
            this.label56.AutoSize = true;
            this.label56.Location = new System.Drawing.Point(4, 47);
            this.label56.Name = "label56";
            this.label56.Size = new System.Drawing.Size(0, 13);
            this.label56.TabIndex = 2;
            // 
            // label55
            // 
            this.label55.AutoSize = true;
            this.label55.Location = new System.Drawing.Point(166, 21);
            this.label55.Name = "label55";
            this.label55.Size = new System.Drawing.Size(0, 13);
            this.label55.TabIndex = 1;
            // 
            // label54
            // 
            this.label54.AutoSize = true;
            this.label54.Location = new System.Drawing.Point(5, 20);
            this.label54.Name = "label54";
            this.label54.Size = new System.Drawing.Size(0, 13);
            this.label54.TabIndex = 0;
            // 
            // groupBox27
            // 
            this.groupBox27.Controls.Add(this.linkLabel4);
            this.groupBox27.Controls.Add(this.confQuickconnect);
            this.groupBox27.Controls.Add(this.confAutojoin);
            this.groupBox27.Controls.Add(this.confServerport);
            this.groupBox27.Controls.Add(this.confServerhost);
            this.groupBox27.Controls.Add(this.label60);
            this.groupBox27.Controls.Add(this.label59);
            this.groupBox27.Controls.Add(this.label58);
            this.groupBox27.Location = new System.Drawing.Point(3, 83);
            this.groupBox27.Name = "groupBox27";
            this.groupBox27.Size = new System.Drawing.Size(410, 127);
            this.groupBox27.TabIndex = 2;
            this.groupBox27.TabStop = false;
            // 
            // linkLabel4
            // 
            this.linkLabel4.AutoSize = true;
            this.linkLabel4.Location = new System.Drawing.Point(273, 103);
            this.linkLabel4.Name = "linkLabel4";
            this.linkLabel4.Size = new System.Drawing.Size(0, 13);
            this.linkLabel4.TabIndex = 7;
            // 
            // confQuickconnect
            // 
            this.confQuickconnect.AutoSize = true;
            this.confQuickconnect.Location = new System.Drawing.Point(8, 101);
            this.confQuickconnect.Name = "confQuickconnect";
            this.confQuickconnect.Size = new System.Drawing.Size(15, 14);
            this.confQuickconnect.TabIndex = 6;
            this.confQuickconnect.UseVisualStyleBackColor = true;
            // 
            // confAutojoin
            // 
            this.confAutojoin.Location = new System.Drawing.Point(7, 73);
            this.confAutojoin.Name = "confAutojoin";
            this.confAutojoin.Size = new System.Drawing.Size(390, 20);
            this.confAutojoin.TabIndex = 5;
            // 
            // confServerport
            // 
            this.confServerport.Location = new System.Drawing.Point(317, 20);
            this.confServerport.Name = "confServerport";
            this.confServerport.Size = new System.Drawing.Size(80, 20);
            this.confServerport.TabIndex = 4;
            // 
            // confServerhost
            // 
            this.confServerhost.Location = new System.Drawing.Point(58, 19);
            this.confServerhost.Name = "confServerhost";
            this.confServerhost.Size = new System.Drawing.Size(218, 20);
            this.confServerhost.TabIndex = 3;
            // 
            // label60
            // 
            this.label60.AutoSize = true;
            this.label60.Location = new System.Drawing.Point(4, 55);
            this.label60.Name = "label60";
            this.label60.Size = new System.Drawing.Size(0, 13);
            this.label60.TabIndex = 2;
            // 
            // label59
            // 
            this.label59.AutoSize = true;
            this.label59.Location = new System.Drawing.Point(282, 22);
            this.label59.Name = "label59";
            this.label59.Size = new System.Drawing.Size(0, 13);
            this.label59.TabIndex = 1;
            // 
            // label58
            // 
            this.label58.AutoSize = true;
            this.label58.Location = new System.Drawing.Point(4, 23);
            this.label58.Name = "label58";
            this.label58.Size = new System.Drawing.Size(0, 13);
            this.label58.TabIndex = 0;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.confChanlistlist);
            this.groupBox5.Controls.Add(this.confChanliststart);
            this.groupBox5.Location = new System.Drawing.Point(3, 216);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(410, 68);
            this.groupBox5.TabIndex = 3;
            this.groupBox5.TabStop = false;
            // 
            // confChanlistlist
            // 
            this.confChanlistlist.AutoSize = true;
            this.confChanlistlist.Location = new System.Drawing.Point(7, 41);
            this.confChanlistlist.Name = "confChanlistlist";
            this.confChanlistlist.Size = new System.Drawing.Size(15, 14);
            this.confChanlistlist.TabIndex = 1;
            this.confChanlistlist.UseVisualStyleBackColor = true;
            // 
            // confChanliststart
            // 
            this.confChanliststart.AutoSize = true;
            this.confChanliststart.Location = new System.Drawing.Point(7, 22);
            this.confChanliststart.Name = "confChanliststart";
            this.confChanliststart.Size = new System.Drawing.Size(15, 14);
            this.confChanliststart.TabIndex = 0;
            this.confChanliststart.UseVisualStyleBackColor = true;
            // 
            // QuickConnect
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.groupBox27);
            this.Controls.Add(this.groupBox2);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "QuickConnect";
            this.Size = new System.Drawing.Size(413, 508);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox27.ResumeLayout(false);
            this.groupBox27.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        public QuickConnect() {
            InitializeComponent();
            groupBox5.Text = Language.ChannelList;
            confChanliststart.Text = Language.ShowChannelListOnEmptyConnect;
            confChanlistlist.Text = Language.ShowChannelListOnList;
            groupBox27.Text = Language.ServerInfo;
            linkLabel4.Text = Language.OpenAdvancedServerlist;
            confQuickconnect.Text = Language.EnableQuickConnect;
            label60.Text = Language.AutojoinChannels;
            label59.Text = Language.Port;
            label58.Text = Language.Host + ":";
            groupBox2.Text = Language.UserInfo;
            label57.Text = Language.RealName + ":";
            label56.Text = Language.UserNick + ":";
            label55.Text = Language.Alternative + ":";
            label54.Text = Language.Nick;
            // Defaults.
            confQuickconnect.Checked = true;
            confNick.Text = "Nick";
            confNick2.Text = "Nick_";
            confUsernick.Text = "UserNick";
            confRealname.Text = "RealNick";
            confAutojoin.Text = "#adiirc";
            confServerhost.Text = "irc.nordicirc.com";
            confServerport.Text = "6667";
            confChanliststart.Checked = true;
            confChanlistlist.Checked = true;
        }

        public LinkLabel LinkLabel4 {
            get { return linkLabel4; }
            set { linkLabel4 = value; }
        }

        private IContainer components;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox confRealname;
        private System.Windows.Forms.TextBox confUsernick;
        private System.Windows.Forms.TextBox confNick2;
        private System.Windows.Forms.TextBox confNick;
        private System.Windows.Forms.Label label57;
        private System.Windows.Forms.Label label56;
        private System.Windows.Forms.Label label55;
        private System.Windows.Forms.Label label54;
        private System.Windows.Forms.GroupBox groupBox27;
        private LinkLabel linkLabel4;
        private System.Windows.Forms.CheckBox confQuickconnect;
        private System.Windows.Forms.TextBox confAutojoin;
        private System.Windows.Forms.TextBox confServerport;
        private System.Windows.Forms.TextBox confServerhost;
        private System.Windows.Forms.Label label60;
        private System.Windows.Forms.Label label59;
        private System.Windows.Forms.Label label58;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.CheckBox confChanlistlist;
        private System.Windows.Forms.CheckBox confChanliststart;
        public CheckBox ConfChanliststart {
            get { return confChanliststart; }
            set { confChanliststart = value; }
        }
        public CheckBox ConfChanlistlist {
            get { return confChanlistlist; }
            set { confChanlistlist = value; }
        }

        public CheckBox ConfQuickconnect {
            get { return confQuickconnect; }
            set { confQuickconnect = value; }
        }
        public TextBox ConfServerhost {
            get { return confServerhost; }
            set { confServerhost = value; }
        }
        public TextBox ConfServerport {
            get { return confServerport; }
            set { confServerport = value; }
        }
        public TextBox ConfAutojoin {
            get { return confAutojoin; }
            set { confAutojoin = value; }
        }

        public TextBox ConfNick {
            get { return confNick; }
            set { confNick = value; }
        }
        public TextBox ConfNick2 {
            get { return confNick2; }
            set { confNick2 = value; }
        }
        public TextBox ConfUsernick {
            get { return confUsernick; }
            set { confUsernick = value; }
        }
        public TextBox ConfRealname {
            get { return confRealname; }
            set { confRealname = value; }
        }
    }
}
