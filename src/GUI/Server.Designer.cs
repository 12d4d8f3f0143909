using System.Data;
using System.Text;
using System.Windows.Forms;

namespace ZensaLix.GUI
{
    public class Server : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBox25;
        private Label label89;
        private NumericUpDown confAutoretrytimes;
        private Label label88;
        private CheckBox confAutoretry;
        private Label label51;
        private NumericUpDown confRetryafter;
        private Label label50;
        private CheckBox confAutoreconnect;
        private GroupBox groupBox26;
        private LinkLabel linkLabel8;
        private CheckBox confRandomquit;
        private TextBox confQuitmsg;
        private Label label52;
        private GroupBox groupBox36;
        private TextBox confPartmsg;
        private Label label90;
        private GroupBox groupBox37;
        private Label label92;
        private TextBox confDefaultban;
        private Label label91;
        private Label label1;
        private ComboBox confDefaultenc;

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
            this.groupBox25 = new System.Windows.Forms.GroupBox();
            this.label89 = new System.Windows.Forms.Label();
            this.confAutoretrytimes = new System.Windows.Forms.NumericUpDown();
            this.label88 = new System.Windows.Forms.Label();
            this.confAutoretry = new System.Windows.Forms.CheckBox();
            this.label51 = new System.Windows.Forms.Label();
            this.confRetryafter = new System.Windows.Forms.NumericUpDown();
            this.label50 = new System.Windows.Forms.Label();
            this.confAutoreconnect = new System.Windows.Forms.CheckBox();
            this.groupBox26 = new System.Windows.Forms.GroupBox();
            this.linkLabel8 = new System.Windows.Forms.LinkLabel();
            this.confRandomquit = new System.Windows.Forms.CheckBox();
            this.confQuitmsg = new System.Windows.Forms.TextBox();
            this.label52 = new System.Windows.Forms.Label();
            this.groupBox36 = new System.Windows.Forms.GroupBox();
            this.confPartmsg = new System.Windows.Forms.TextBox();
            this.label90 = new System.Windows.Forms.Label();
            this.groupBox37 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.confDefaultenc = new System.Windows.Forms.ComboBox();
            this.label92 = new System.Windows.Forms.Label();
            this.confDefaultban = new System.Windows.Forms.TextBox();
            this.label91 = new System.Windows.Forms.Label();
            this.groupBox25.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.confAutoretrytimes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.confRetryafter)).BeginInit();
            this.groupBox26.SuspendLayout();
            this.groupBox36.SuspendLayout();
            this.groupBox37.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox25
            // 
            this.groupBox25.Controls.Add(this.label89);
            this.groupBox25.Controls.Add(this.confAutoretrytimes);
            this.groupBox25.Controls.Add(this.label88);
            this.groupBox25.Controls.Add(this.confAutoretry);
            this.groupBox25.Controls.Add(this.label51);
            this.groupBox25.Controls.Add(this.confRetryafter);
            this.groupBox25.Controls.Add(this.label50);
            this.groupBox25.Controls.Add(this.confAutoreconnect);
            this.groupBox25.Location = new System.Drawing.Point(3, 3);
            this.groupBox25.Name = "groupBox25";
            this.groupBox25.Size = new System.Drawing.Size(410, 128);
            this.groupBox25.TabIndex = 1;
            this.groupBox25.TabStop = false;
            // 
            // label89
            // 
            this.label89.AutoSize = true;
            this.label89.Location = new System.Drawing.Point(106, 75);
            this.label89.Name = "label89";
            this.label89.Size = new System.Drawing.Size(0, 13);
            this.label89.TabIndex = 7;
            // 
            // confAutoretrytimes
            // 
            this.confAutoretrytimes.Location = new System.Drawing.Point(41, 72);
            this.confAutoretrytimes.Name = "confAutoretrytimes";
            this.confAutoretrytimes.Size = new System.Drawing.Size(63, 20);
            this.confAutoretrytimes.TabIndex = 6;
            this.confAutoretrytimes.Value = new decimal(new int[] {
            99,
            0,
            0,
            0});
            // 
            // label88
            // 
            this.label88.AutoSize = true;
            this.label88.Location = new System.Drawing.Point(3, 75);
            this.label88.Name = "label88";
            this.label88.Size = new System.Drawing.Size(0, 13);
            this.label88.TabIndex = 5;
            // 
            // confAutoretry
            // 
            this.confAutoretry.AutoSize = true;
            this.confAutoretry.Location = new System.Drawing.Point(7, 37);
            this.confAutoretry.Name = "confAutoretry";
            this.confAutoretry.Size = new System.Drawing.Size(15, 14);
            this.confAutoretry.TabIndex = 4;
            this.confAutoretry.UseVisualStyleBackColor = true;
            // 
            // label51
            // 
            this.label51.AutoSize = true;
            this.label51.Location = new System.Drawing.Point(105, 103);
            this.label51.Name = "label51";
            this.label51.Size = new System.Drawing.Size(0, 13);
            this.label51.TabIndex = 3;
            // 
            // confRetryafter
            // 
            this.confRetryafter.Location = new System.Drawing.Point(41, 99);
            this.confRetryafter.Name = "confRetryafter";
            this.confRetryafter.Size = new System.Drawing.Size(64, 20);
            this.confRetryafter.TabIndex = 2;
            this.confRetryafter.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // label50
            // 
            this.label50.AutoSize = true;
            this.label50.Location = new System.Drawing.Point(4, 104);
            this.label50.Name = "label50";
            this.label50.Size = new System.Drawing.Size(0, 13);
            this.label50.TabIndex = 1;
            // 
            // confAutoreconnect
            // 
            this.confAutoreconnect.AutoSize = true;
            this.confAutoreconnect.Location = new System.Drawing.Point(7, 19);
            this.confAutoreconnect.Name = "confAutoreconnect";
            this.confAutoreconnect.Size = new System.Drawing.Size(15, 14);
            this.confAutoreconnect.TabIndex = 0;
            this.confAutoreconnect.UseVisualStyleBackColor = true;
            // 
            // groupBox26
            // 
            this.groupBox26.Controls.Add(this.linkLabel8);
            this.groupBox26.Controls.Add(this.confRandomquit);
            this.groupBox26.Controls.Add(this.confQuitmsg);
            this.groupBox26.Controls.Add(this.label52);
            this.groupBox26.Location = new System.Drawing.Point(3, 137);
            this.groupBox26.Name = "groupBox26";
            this.groupBox26.Size = new System.Drawing.Size(410, 74);
            this.groupBox26.TabIndex = 2;
            this.groupBox26.TabStop = false;
            // 
            // linkLabel8
            // 
            this.linkLabel8.AutoSize = true;
            this.linkLabel8.Location = new System.Drawing.Point(306, 55);
            this.linkLabel8.Name = "linkLabel8";
            this.linkLabel8.Size = new System.Drawing.Size(0, 13);
            this.linkLabel8.TabIndex = 3;
            // 
            // confRandomquit
            // 
            this.confRandomquit.AutoSize = true;
            this.confRandomquit.Location = new System.Drawing.Point(9, 51);
            this.confRandomquit.Name = "confRandomquit";
            this.confRandomquit.Size = new System.Drawing.Size(15, 14);
            this.confRandomquit.TabIndex = 2;
            this.confRandomquit.UseVisualStyleBackColor = true;
            // 
            // confQuitmsg
            // 
            this.confQuitmsg.Location = new System.Drawing.Point(124, 19);
            this.confQuitmsg.Name = "confQuitmsg";
            this.confQuitmsg.Size = new System.Drawing.Size(270, 20);
            this.confQuitmsg.TabIndex = 1;
            // 
            // label52
            // 
            this.label52.AutoSize = true;
            this.label52.Location = new System.Drawing.Point(6, 23);
            this.label52.Name = "label52";
            this.label52.Size = new System.Drawing.Size(0, 13);
            this.label52.TabIndex = 0;
            // 
            // groupBox36
            // 
            this.groupBox36.Controls.Add(this.confPartmsg);
            this.groupBox36.Controls.Add(this.label90);
            this.groupBox36.Location = new System.Drawing.Point(3, 217);
            this.groupBox36.Name = "groupBox36";
            this.groupBox36.Size = new System.Drawing.Size(410, 56);
            this.groupBox36.TabIndex = 3;
            this.groupBox36.TabStop = false;
            // 
            // confPartmsg
            // 
            this.confPartmsg.Location = new System.Drawing.Point(124, 23);
            this.confPartmsg.Name = "confPartmsg";
            this.confPartmsg.Size = new System.Drawing.Size(270, 20);
            this.confPartmsg.TabIndex = 1;
            // 
            // label90
            // 
            this.label90.AutoSize = true;
            this.label90.Location = new System.Drawing.Point(7, 27);
            this.label90.Name = "label90";
            this.label90.Size = new System.Drawing.Size(0, 13);
            this.label90.TabIndex = 0;
            // 
            // groupBox37
            // 
            this.groupBox37.Controls.Add(this.label1);
            this.groupBox37.Controls.Add(this.confDefaultenc);
            this.groupBox37.Controls.Add(this.label92);
            this.groupBox37.Controls.Add(this.confDefaultban);
            this.groupBox37.Controls.Add(this.label91);
            this.groupBox37.Location = new System.Drawing.Point(3, 279);
            this.groupBox37.Name = "groupBox37";
            this.groupBox37.Size = new System.Drawing.Size(410, 147);
            this.groupBox37.TabIndex = 4;
            this.groupBox37.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 92);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(91, 13);
            this.label1.TabIndex = 4;
            // 
            // confDefaultenc
            // 
            this.confDefaultenc.DisplayMember = "Text";
            this.confDefaultenc.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.confDefaultenc.FormattingEnabled = true;
            this.confDefaultenc.Location = new System.Drawing.Point(10, 108);
            this.confDefaultenc.Name = "confDefaultenc";
            this.confDefaultenc.Size = new System.Drawing.Size(216, 21);
            this.confDefaultenc.TabIndex = 51;
            this.confDefaultenc.ValueMember = "ID";
            // 
            // label92
            // 
            this.label92.AutoSize = true;
            this.label92.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label92.Location = new System.Drawing.Point(7, 66);
            this.label92.Name = "label92";
            this.label92.Size = new System.Drawing.Size(0, 13);
            this.label92.TabIndex = 2;
            // 
            // confDefaultban
            // 
            this.confDefaultban.Location = new System.Drawing.Point(9, 41);
            this.confDefaultban.Name = "confDefaultban";
            this.confDefaultban.Size = new System.Drawing.Size(217, 20);
            this.confDefaultban.TabIndex = 1;
            // 
            // label91
            // 
            this.label91.AutoSize = true;
            this.label91.Location = new System.Drawing.Point(6, 23);
            this.label91.Name = "label91";
            this.label91.Size = new System.Drawing.Size(0, 13);
            this.label91.TabIndex = 0;
            // 
            // Server
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox37);
            this.Controls.Add(this.groupBox36);
            this.Controls.Add(this.groupBox26);
            this.Controls.Add(this.groupBox25);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "Server";
            this.Size = new System.Drawing.Size(413, 508);
            this.groupBox25.ResumeLayout(false);
            this.groupBox25.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.confAutoretrytimes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.confRetryafter)).EndInit();
            this.groupBox26.ResumeLayout(false);
            this.groupBox26.PerformLayout();
            this.groupBox36.ResumeLayout(false);
            this.groupBox36.PerformLayout();
            this.groupBox37.ResumeLayout(false);
            this.groupBox37.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        public Server()
        {
            InitializeComponent();
            groupBox37.Text = Language.Misc;
            label92.Text = "$nick!$ident@$host";
            label91.Text = Language.DefaultBanType + ":";
            groupBox36.Text = Language.PartMessage;
            label90.Text = Language.DefaultPartMessage + ":";
            groupBox25.Text = Language.Reconnect;
            label89.Text = Language.Times;
            label88.Text = Language.Retry + ":";
            confAutoretry.Text = Language.RetryFailedConnections;
            label51.Text = Language.SecondsBeforeRetrying;
            label50.Text = Language.Wait + ":";
            confAutoreconnect.Text = Language.ReconnectOnServerDisconnect;
            groupBox26.Text = Language.QuitMessage;
            linkLabel8.Text = Language.ShowRandomEditor;
            confRandomquit.Text = Language.UseRandomQuitMessage;
            label52.Text = Language.DefaultQuitMessage + ":";
            label1.Text = Language.DefaultEncoding + ":";
            //set defaults
            confAutoreconnect.Checked = true;
            confRetryafter.Value = 5;
            confAutoretry.Checked = true;
            confAutoretrytimes.Value = 99;
            confQuitmsg.Text = "Going offline, see ya! (www.chatclient.example)";
            confPartmsg.Text = "Closing Window";
            confDefaultban.Text = "$nick!$ident@$host";
            confRandomquit.Checked = false;
            Popuplate();
        }

        public ComboBox ConfDefaultenc
        {
            get { return confDefaultenc; }
            set { confDefaultenc = value; }
        }

        public LinkLabel LinkLabel8
        {
            get { return linkLabel8; }
            set { linkLabel8 = value; }
        }

        public TextBox ConfDefaultban
        {
            get { return confDefaultban; }
            set { confDefaultban = value; }
        }

        public TextBox ConfPartmsg
        {
            get { return confPartmsg; }
            set { confPartmsg = value; }
        }

        public TextBox ConfQuitmsg
        {
            get { return confQuitmsg; }
            set { confQuitmsg = value; }
        }

        public NumericUpDown ConfRetryafter
        {
            get { return confRetryafter; }
            set { confRetryafter = value; }
        }

        public CheckBox ConfAutoreconnect
        {
            get { return confAutoreconnect; }
            set { confAutoreconnect = value; }
        }

        public CheckBox ConfRandomquit
        {
            get { return confRandomquit; }
            set { confRandomquit = value; }
        }

        public CheckBox ConfAutoretry
        {
            get { return confAutoretry; }
            set { confAutoretry = value; }
        }

        public NumericUpDown ConfAutoretrytimes
        {
            get { return confAutoretrytimes; }
            set { confAutoretrytimes = value; }
        }

        private void Popuplate()
        {
            DataTable tbl = new DataTable();
            tbl.Columns.Add(new DataColumn("ID", typeof (int)));
            tbl.Columns.Add(new DataColumn("Text", typeof (string)));
            tbl.Rows.Add(new object[] { -1, "System Default" });
            foreach (var c in Encoding.GetEncodings())
            {
                tbl.Rows.Add(new object[] { c.CodePage, c.DisplayName });
            }
            confDefaultenc.DataSource = tbl;
            confDefaultenc.DisplayMember = "Text";
            confDefaultenc.ValueMember = "ID";
        }
    }
}
