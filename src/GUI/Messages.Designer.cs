using System.Windows.Forms;

namespace ZensaLix.GUI
{
    public class Messages : UserControl
    {
        #region " Form Variables "

        private System.ComponentModel.IContainer components;
        private GroupBox nickColors;
        private GroupBox groupBox3;
        private LinkLabel linkLabel2;
        private TextBox confTimestamp;
        private Label label1;
        private CheckBox confUsetimestamp;
        private GroupBox groupBox1;
        private Button confFontButton;
        private TextBox conffont;
        private GroupBox groupBox4;
        private TextBox confPrefixsys;
        private Label label107;
        private Label label72;
        private TextBox confPrefixemote;
        private Label label18;
        private TextBox confPrefixctcp;
        private Label label4;
        private TextBox confPrefixuser;
        private Label label3;
        private Label label2;
        private GroupBox groupBox15;
        private CheckBox confStripmirc;
        private GroupBox groupBox38;
        private CheckBox confAutocopy;
        private CheckBox confAutofocusinput;
        private CheckBox confNickcolors;

        #endregion

        #region " Dispose "

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region " Designer Generated Code "

        private void InitializeComponent()
        {
            nickColors = new GroupBox();
            confNickcolors = new CheckBox();
            groupBox3 = new GroupBox();
            linkLabel2 = new LinkLabel();
            confTimestamp = new TextBox();
            label1 = new Label();
            confUsetimestamp = new CheckBox();
            groupBox1 = new GroupBox();
            confFontButton = new Button();
            conffont = new TextBox();
            groupBox4 = new GroupBox();
            label107 = new Label();
            label72 = new Label();
            confPrefixemote = new TextBox();
            label18 = new Label();
            confPrefixctcp = new TextBox();
            label4 = new Label();
            confPrefixuser = new TextBox();
            label3 = new Label();
            label2 = new Label();
            confPrefixsys = new TextBox();
            groupBox15 = new GroupBox();
            confStripmirc = new CheckBox();
            groupBox38 = new GroupBox();
            confAutocopy = new CheckBox();
            confAutofocusinput = new CheckBox();
            nickColors.SuspendLayout();
            groupBox3.SuspendLayout();
            groupBox1.SuspendLayout();
            groupBox4.SuspendLayout();
            groupBox15.SuspendLayout();
            groupBox38.SuspendLayout();
            SuspendLayout();
            // 
            // nickColors
            // 
            nickColors.Controls.Add(confNickcolors);
            nickColors.Location = new System.Drawing.Point(5, 340);
            nickColors.Name = "nickColors";
            nickColors.Size = new System.Drawing.Size(408, 50);
            nickColors.TabIndex = 49;
            nickColors.TabStop = false;
            // 
            // confNickcolors
            // 
            confNickcolors.AutoSize = true;
            confNickcolors.Location = new System.Drawing.Point(11, 19);
            confNickcolors.Name = "confNickcolors";
            confNickcolors.Size = new System.Drawing.Size(15, 14);
            confNickcolors.TabIndex = 0;
            confNickcolors.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(linkLabel2);
            groupBox3.Controls.Add(confTimestamp);
            groupBox3.Controls.Add(label1);
            groupBox3.Controls.Add(confUsetimestamp);
            groupBox3.Location = new System.Drawing.Point(5, 62);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new System.Drawing.Size(408, 83);
            groupBox3.TabIndex = 48;
            groupBox3.TabStop = false;
            // 
            // linkLabel2
            // 
            linkLabel2.AutoSize = true;
            linkLabel2.Location = new System.Drawing.Point(169, 52);
            linkLabel2.Name = "linkLabel2";
            linkLabel2.Size = new System.Drawing.Size(0, 13);
            linkLabel2.TabIndex = 8;
            linkLabel2.TabStop = true;
            // 
            // confTimestamp
            // 
            confTimestamp.Location = new System.Drawing.Point(62, 50);
            confTimestamp.Name = "confTimestamp";
            confTimestamp.Size = new System.Drawing.Size(105, 20);
            confTimestamp.TabIndex = 3;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(12, 52);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(0, 13);
            label1.TabIndex = 1;
            // 
            // confUsetimestamp
            // 
            confUsetimestamp.AutoSize = true;
            confUsetimestamp.Location = new System.Drawing.Point(12, 21);
            confUsetimestamp.Name = "confUsetimestamp";
            confUsetimestamp.Size = new System.Drawing.Size(15, 14);
            confUsetimestamp.TabIndex = 7;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(confFontButton);
            groupBox1.Controls.Add(conffont);
            groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            groupBox1.Location = new System.Drawing.Point(5, 3);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(408, 56);
            groupBox1.TabIndex = 47;
            groupBox1.TabStop = false;
            // 
            // confFontButton
            // 
            confFontButton.AutoSize = true;
            confFontButton.Location = new System.Drawing.Point(277, 18);
            confFontButton.Name = "confFontButton";
            confFontButton.Size = new System.Drawing.Size(75, 23);
            confFontButton.TabIndex = 2;
            confFontButton.Tag = conffont;
            // 
            // conffont
            // 
            conffont.Location = new System.Drawing.Point(7, 20);
            conffont.Name = "conffont";
            conffont.Size = new System.Drawing.Size(267, 20);
            conffont.TabIndex = 1;
            // 
            // groupBox4
            // 
            groupBox4.Controls.Add(label107);
            groupBox4.Controls.Add(label72);
            groupBox4.Controls.Add(confPrefixemote);
            groupBox4.Controls.Add(label18);
            groupBox4.Controls.Add(confPrefixctcp);
            groupBox4.Controls.Add(label4);
            groupBox4.Controls.Add(confPrefixuser);
            groupBox4.Controls.Add(label3);
            groupBox4.Controls.Add(label2);
            groupBox4.Controls.Add(confPrefixsys);
            groupBox4.Location = new System.Drawing.Point(5, 148);
            groupBox4.Margin = new Padding(3, 3, 3, 1);
            groupBox4.Name = "groupBox4";
            groupBox4.Size = new System.Drawing.Size(408, 138);
            groupBox4.TabIndex = 46;
            groupBox4.TabStop = false;
            // 
            // label107
            // 
            label107.AutoSize = true;
            label107.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            label107.Location = new System.Drawing.Point(170, 107);
            label107.Name = "label107";
            label107.Size = new System.Drawing.Size(0, 13);
            label107.TabIndex = 44;
            // 
            // label72
            // 
            label72.AutoSize = true;
            label72.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            label72.Location = new System.Drawing.Point(170, 53);
            label72.Name = "label72";
            label72.Size = new System.Drawing.Size(0, 13);
            label72.TabIndex = 43;
            // 
            // confPrefixemote
            // 
            confPrefixemote.Location = new System.Drawing.Point(62, 104);
            confPrefixemote.Name = "confPrefixemote";
            confPrefixemote.Size = new System.Drawing.Size(100, 20);
            confPrefixemote.TabIndex = 7;
            // 
            // label18
            // 
            label18.AutoSize = true;
            label18.Location = new System.Drawing.Point(12, 110);
            label18.Name = "label18";
            label18.Size = new System.Drawing.Size(0, 13);
            label18.TabIndex = 42;
            // 
            // confPrefixctcp
            // 
            confPrefixctcp.Location = new System.Drawing.Point(62, 77);
            confPrefixctcp.Name = "confPrefixctcp";
            confPrefixctcp.Size = new System.Drawing.Size(100, 20);
            confPrefixctcp.TabIndex = 6;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(12, 83);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(0, 13);
            label4.TabIndex = 42;
            // 
            // confPrefixuser
            // 
            confPrefixuser.Location = new System.Drawing.Point(62, 50);
            confPrefixuser.Name = "confPrefixuser";
            confPrefixuser.Size = new System.Drawing.Size(100, 20);
            confPrefixuser.TabIndex = 5;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(12, 56);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(0, 13);
            label3.TabIndex = 42;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(12, 29);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(0, 13);
            label2.TabIndex = 42;
            // 
            // confPrefixsys
            // 
            confPrefixsys.Location = new System.Drawing.Point(62, 23);
            confPrefixsys.Name = "confPrefixsys";
            confPrefixsys.Size = new System.Drawing.Size(100, 20);
            confPrefixsys.TabIndex = 4;
            // 
            // groupBox15
            // 
            groupBox15.Controls.Add(confStripmirc);
            groupBox15.Location = new System.Drawing.Point(5, 289);
            groupBox15.Name = "groupBox15";
            groupBox15.Size = new System.Drawing.Size(408, 48);
            groupBox15.TabIndex = 45;
            groupBox15.TabStop = false;
            // 
            // confStripmirc
            // 
            confStripmirc.AutoSize = true;
            confStripmirc.Location = new System.Drawing.Point(11, 20);
            confStripmirc.Name = "confStripmirc";
            confStripmirc.Size = new System.Drawing.Size(15, 14);
            confStripmirc.TabIndex = 8;
            // 
            // groupBox38
            // 
            groupBox38.Controls.Add(confAutocopy);
            groupBox38.Controls.Add(confAutofocusinput);
            groupBox38.Location = new System.Drawing.Point(6, 393);
            groupBox38.Name = "groupBox38";
            groupBox38.Size = new System.Drawing.Size(407, 64);
            groupBox38.TabIndex = 50;
            groupBox38.TabStop = false;
            // 
            // confAutocopy
            // 
            confAutocopy.AutoSize = true;
            confAutocopy.Location = new System.Drawing.Point(10, 42);
            confAutocopy.Name = "confAutocopy";
            confAutocopy.Size = new System.Drawing.Size(15, 14);
            confAutocopy.TabIndex = 1;
            confAutocopy.UseVisualStyleBackColor = true;
            // 
            // confAutofocusinput
            // 
            confAutofocusinput.AutoSize = true;
            confAutofocusinput.Location = new System.Drawing.Point(10, 19);
            confAutofocusinput.Name = "confAutofocusinput";
            confAutofocusinput.Size = new System.Drawing.Size(15, 14);
            confAutofocusinput.TabIndex = 0;
            confAutofocusinput.UseVisualStyleBackColor = true;
            // 
            // Messages
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(nickColors);
            Controls.Add(groupBox3);
            Controls.Add(groupBox1);
            Controls.Add(groupBox4);
            Controls.Add(groupBox15);
            Controls.Add(groupBox38);
            Margin = new Padding(0);
            Name = "Messages";
            RightToLeft = RightToLeft.No;
            Size = new System.Drawing.Size(413, 508);
            nickColors.ResumeLayout(false);
            nickColors.PerformLayout();
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupBox4.ResumeLayout(false);
            groupBox4.PerformLayout();
            groupBox15.ResumeLayout(false);
            groupBox15.PerformLayout();
            groupBox38.ResumeLayout(false);
            groupBox38.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        #region " Constructor "

        public Messages()
        {
            InitializeComponent();
            // Language
            nickColors.Text = Language.NickColors;
            confNickcolors.Text = Language.UseRandomNickColors;
            groupBox3.Text = Language.Timestamp;
            linkLabel2.Text = Language.ShowDateTimeVariables;
            label1.Text = Language.Format + ":";
            confUsetimestamp.Text = Language.UseTimestamp;
            groupBox1.Text = Language.Font;
            confFontButton.Text = Language.Browse;
            groupBox4.Text = Language.MessagePrefix;
            label107.Text = Language.VariablesStatusUser;
            label72.Text = Language.VariablesStatusUser;
            label18.Text = Language.Emote + ":";
            label4.Text = Language.CTCP + ":";
            label3.Text = Language.User + ":";
            label2.Text = Language.System + ":";
            groupBox15.Text = Language.StripMIRCTags;
            confStripmirc.Text = Language.StripMIRCTagsColorsBoldItalicUnderline;
            groupBox38.Text = Language.CopyPaste;
            confAutocopy.Text = Language.AutoCopySelectedTextToClipboard;
            confAutofocusinput.Text = Language.AutoFocusInputbox;
            // events
            linkLabel2.LinkClicked += Tools.ShowTimeVariables;
            confFontButton.Click += Tools.ChooseFont;
            confTimestamp.KeyDown += Tools.KeyDown;
            confPrefixemote.KeyDown += Tools.KeyDown;
            confPrefixsys.KeyDown += Tools.KeyDown;
            confPrefixuser.KeyDown += Tools.KeyDown;
            confPrefixctcp.KeyDown += Tools.KeyDown;
            // Defaults
            confUsetimestamp.Checked = true;
            confTimestamp.Text = "[%hh:%ii:%ss]";
            conffont.Text = "Verdana 8";
            confPrefixsys.Text = "*";
            confPrefixuser.Text = "\x02<$user>\x02";
            confPrefixctcp.Text = ">";
            confPrefixemote.Text = "\x02* $user\x02";
            confStripmirc.Checked = false;
            confAutocopy.Checked = true;
            confAutofocusinput.Checked = true;
            confNickcolors.Checked = false;
        }

        #endregion

        public TextBox ConfPrefixsys
        {
            get { return confPrefixsys; }
            set { confPrefixsys = value; }
        }

        public TextBox ConfPrefixuser
        {
            get { return confPrefixuser; }
            set { confPrefixuser = value; }
        }

        public TextBox ConfPrefixctcp
        {
            get { return confPrefixctcp; }
            set { confPrefixctcp = value; }
        }

        public TextBox ConfPrefixemote
        {
            get { return confPrefixemote; }
            set { confPrefixemote = value; }
        }

        public TextBox Conffont
        {
            get { return conffont; }
            set { conffont = value; }
        }

        public TextBox ConfTimestamp
        {
            get { return confTimestamp; }
            set { confTimestamp = value; }
        }

        public CheckBox ConfAutofocusinput
        {
            get { return confAutofocusinput; }
            set { confAutofocusinput = value; }
        }

        public CheckBox ConfAutocopy
        {
            get { return confAutocopy; }
            set { confAutocopy = value; }
        }

        public CheckBox ConfStripmirc
        {
            get { return confStripmirc; }
            set { confStripmirc = value; }
        }

        public CheckBox ConfNickcolors
        {
            get { return confNickcolors; }
            set { confNickcolors = value; }
        }

        public CheckBox ConfUsetimestamp
        {
            get { return confUsetimestamp; }
            set { confUsetimestamp = value; }
        }
    }
}
