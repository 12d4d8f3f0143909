namespace ZensaLix.GUI
{
    partial class General
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        
        private System.Windows.Forms.GroupBox groupBox16;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox confFirstwordsuffix;
        private System.Windows.Forms.CheckBox confOnlyonecopy;
        private System.Windows.Forms.ComboBox confLang;
        private System.Windows.Forms.CheckBox confCtcpdisable;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.TextBox confGlobshortkey;
        private System.Windows.Forms.Label label151;
        private System.Windows.Forms.CheckBox confRegircurl;
        private System.Windows.Forms.TextBox confTabcompletesuffix;
        private System.Windows.Forms.Label label142;
        private System.Windows.Forms.CheckBox confConfirmclosemdi;
        private System.Windows.Forms.Button confBrowseButton;
        private System.Windows.Forms.TextBox confLinksbrowser;
        private System.Windows.Forms.CheckBox confConfirmdisconnect;
        private System.Windows.Forms.CheckBox confRejoinkick;
        private System.Windows.Forms.CheckBox confConfirmclose;
        private System.Windows.Forms.Label label43;
        private System.Windows.Forms.CheckBox confAlwaysontop;
        private System.Windows.Forms.CheckBox confKeepopen;
        private System.Windows.Forms.RadioButton confLinkscustom;
        private System.Windows.Forms.CheckBox confAutoinvite;
        private System.Windows.Forms.RadioButton confLinksdefault;
        private System.Windows.Forms.CheckBox confBetaupdate;
        private System.Windows.Forms.Label label42;
        private System.Windows.Forms.Label label136;
        private System.Windows.Forms.CheckBox confAutoupdate;
        private System.Windows.Forms.CheckBox confHidetaskbar;
        private System.Windows.Forms.CheckBox confTrayclose;
        private System.Windows.Forms.CheckBox confMinimizetray;
        private System.Windows.Forms.CheckBox confUsetray;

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
            this.groupBox16 = new System.Windows.Forms.GroupBox();
            this.label9 = new System.Windows.Forms.Label();
            this.confFirstwordsuffix = new System.Windows.Forms.TextBox();
            this.confOnlyonecopy = new System.Windows.Forms.CheckBox();
            this.confLang = new System.Windows.Forms.ComboBox();
            this.confCtcpdisable = new System.Windows.Forms.CheckBox();
            this.label19 = new System.Windows.Forms.Label();
            this.confGlobshortkey = new System.Windows.Forms.TextBox();
            this.label151 = new System.Windows.Forms.Label();
            this.confRegircurl = new System.Windows.Forms.CheckBox();
            this.confTabcompletesuffix = new System.Windows.Forms.TextBox();
            this.label142 = new System.Windows.Forms.Label();
            this.confConfirmclosemdi = new System.Windows.Forms.CheckBox();
            this.confBrowseButton = new System.Windows.Forms.Button();
            this.confLinksbrowser = new System.Windows.Forms.TextBox();
            this.confConfirmdisconnect = new System.Windows.Forms.CheckBox();
            this.confRejoinkick = new System.Windows.Forms.CheckBox();
            this.confConfirmclose = new System.Windows.Forms.CheckBox();
            this.label43 = new System.Windows.Forms.Label();
            this.confAlwaysontop = new System.Windows.Forms.CheckBox();
            this.confKeepopen = new System.Windows.Forms.CheckBox();
            this.confLinkscustom = new System.Windows.Forms.RadioButton();
            this.confAutoinvite = new System.Windows.Forms.CheckBox();
            this.confLinksdefault = new System.Windows.Forms.RadioButton();
            this.confBetaupdate = new System.Windows.Forms.CheckBox();
            this.label42 = new System.Windows.Forms.Label();
            this.label136 = new System.Windows.Forms.Label();
            this.confAutoupdate = new System.Windows.Forms.CheckBox();
            this.confHidetaskbar = new System.Windows.Forms.CheckBox();
            this.confTrayclose = new System.Windows.Forms.CheckBox();
            this.confMinimizetray = new System.Windows.Forms.CheckBox();
            this.confUsetray = new System.Windows.Forms.CheckBox();
            this.groupBox16.SuspendLayout();
            this.SuspendLayout();
            //
            // groupBox16
            //
            this.groupBox16.Controls.Add(this.label9);
            this.groupBox16.Controls.Add(this.confFirstwordsuffix);
            this.groupBox16.Controls.Add(this.confOnlyonecopy);
            this.groupBox16.Controls.Add(this.confLang);
            this.groupBox16.Controls.Add(this.confCtcpdisable);
            this.groupBox16.Controls.Add(this.label19);
            this.groupBox16.Controls.Add(this.confGlobshortkey);
            this.groupBox16.Controls.Add(this.label151);
            this.groupBox16.Controls.Add(this.confRegircurl);
            this.groupBox16.Controls.Add(this.confTabcompletesuffix);
            this.groupBox16.Controls.Add(this.label142);
            this.groupBox16.Controls.Add(this.confConfirmclosemdi);
            this.groupBox16.Controls.Add(this.confBrowseButton);
            this.groupBox16.Controls.Add(this.confConfirmdisconnect);
            this.groupBox16.Controls.Add(this.confRejoinkick);
            this.groupBox16.Controls.Add(this.confConfirmclose);
            this.groupBox16.Controls.Add(this.label43);
            this.groupBox16.Controls.Add(this.confAlwaysontop);
            this.groupBox16.Controls.Add(this.confLinksbrowser);
            this.groupBox16.Controls.Add(this.confKeepopen);
            this.groupBox16.Controls.Add(this.confLinkscustom);
            this.groupBox16.Controls.Add(this.confAutoinvite);
            this.groupBox16.Controls.Add(this.confLinksdefault);
            this.groupBox16.Controls.Add(this.confBetaupdate);
            this.groupBox16.Controls.Add(this.label42);
            this.groupBox16.Controls.Add(this.label136);
            this.groupBox16.Controls.Add(this.confAutoupdate);
            this.groupBox16.Controls.Add(this.confHidetaskbar);
            this.groupBox16.Controls.Add(this.confTrayclose);
            this.groupBox16.Controls.Add(this.confMinimizetray);
            this.groupBox16.Controls.Add(this.confUsetray);
            this.groupBox16.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox16.Location = new System.Drawing.Point(0, 0);
            this.groupBox16.Name = "groupBox16";
            this.groupBox16.Size = new System.Drawing.Size(413, 508);
            this.groupBox16.TabIndex = 1;
            this.groupBox16.TabStop = false;
            //
            // label9
            //
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(4, 372);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(0, 13);
            this.label9.TabIndex = 17;
            // 
            // confFirstwordsuffix
            //
            this.confFirstwordsuffix.Location = new System.Drawing.Point(110, 373);
            this.confFirstwordsuffix.Name = "confFirstwordsuffix";
            this.confFirstwordsuffix.Size = new System.Drawing.Size(294, 20);
            this.confFirstwordsuffix.TabIndex = 16;
            //
            // confOnlyonecopy
            //
            this.confOnlyonecopy.AutoSize = true;
            this.confOnlyonecopy.Location = new System.Drawing.Point(4, 52);
            this.confOnlyonecopy.Name = "confOnlyonecopy";
            this.confOnlyonecopy.Size = new System.Drawing.Size(15, 14);
            this.confOnlyonecopy.TabIndex = 15;
            this.confOnlyonecopy.UseVisualStyleBackColor = true;
            //
            // confLang
            //
            this.confLang.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.confLang.FormattingEnabled = true;
            this.confLang.Location = new System.Drawing.Point(104, 458);
            this.confLang.Name = "confLang";
            this.confLang.Size = new System.Drawing.Size(121, 21);
            this.confLang.TabIndex = 14;
            //
            // confCtcpdisable
            //
            this.confCtcpdisable.AutoSize = true;
            this.confCtcpdisable.Location = new System.Drawing.Point(5, 155);
            this.confCtcpdisable.Name = "confCtcpdisable";
            this.confCtcpdisable.Size = new System.Drawing.Size(15, 14);
            this.confCtcpdisable.TabIndex = 13;
            this.confCtcpdisable.UseVisualStyleBackColor = true;
            //
            // label19
            //
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(3, 459);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(0, 13);
            this.label19.TabIndex = 10;
            //
            // confGlobshortkey
            //
            this.confGlobshortkey.Location = new System.Drawing.Point(219, 432);
            this.confGlobshortkey.Name = "confGlobshortkey";
            this.confGlobshortkey.Size = new System.Drawing.Size(185, 20);
            this.confGlobshortkey.TabIndex = 9;
            //
            // label151
            //
            this.label151.AutoSize = true;
            this.label151.Location = new System.Drawing.Point(3, 431);
            this.label151.Name = "label151";
            this.label151.Size = new System.Drawing.Size(0, 13);
            this.label151.TabIndex = 8;
            //
            // confRegircurl
            //
            this.confRegircurl.AutoSize = true;
            this.confRegircurl.Location = new System.Drawing.Point(6, 400);
            this.confRegircurl.Name = "confRegircurl";
            this.confRegircurl.Size = new System.Drawing.Size(15, 14);
            this.confRegircurl.TabIndex = 7;
            this.confRegircurl.UseVisualStyleBackColor = true;
            //
            // confTabcompletesuffix
            //
            this.confTabcompletesuffix.Location = new System.Drawing.Point(110, 348);
            this.confTabcompletesuffix.Name = "confTabcompletesuffix";
            this.confTabcompletesuffix.Size = new System.Drawing.Size(294, 20);
            this.confTabcompletesuffix.TabIndex = 1;
            //
            // label142
            //
            this.label142.AutoSize = true;
            this.label142.Location = new System.Drawing.Point(3, 347);
            this.label142.Name = "label142";
            this.label142.Size = new System.Drawing.Size(0, 13);
            this.label142.TabIndex = 0;
            //
            // confConfirmclosemdi
            //
            this.confConfirmclosemdi.AutoSize = true;
            this.confConfirmclosemdi.Location = new System.Drawing.Point(6, 315);
            this.confConfirmclosemdi.Name = "confConfirmclosemdi";
            this.confConfirmclosemdi.Size = new System.Drawing.Size(15, 14);
            this.confConfirmclosemdi.TabIndex = 2;
            this.confConfirmclosemdi.UseVisualStyleBackColor = true;
            //
            // confBrowseButton
            //
            this.confBrowseButton.AutoSize = true;
            this.confBrowseButton.Location = new System.Drawing.Point(329, 243);
            this.confBrowseButton.Name = "confBrowseButton";
            this.confBrowseButton.Size = new System.Drawing.Size(75, 23);
            this.confBrowseButton.TabIndex = 6;
            this.confBrowseButton.Tag = this.confLinksbrowser;
            //
            // confLinksbrowser
            //
            this.confLinksbrowser.Location = new System.Drawing.Point(60, 248);
            this.confLinksbrowser.Margin = new System.Windows.Forms.Padding(3, 1, 3, 3);
            this.confLinksbrowser.Name = "confLinksbrowser";
            this.confLinksbrowser.Size = new System.Drawing.Size(266, 20);
            this.confLinksbrowser.TabIndex = 4;
            this.confLinksbrowser.Tag = "*.exe|*.exe";
            //
            // confConfirmdisconnect
            //
            this.confConfirmdisconnect.AutoSize = true;
            this.confConfirmdisconnect.Location = new System.Drawing.Point(6, 297);
            this.confConfirmdisconnect.Name = "confConfirmdisconnect";
            this.confConfirmdisconnect.Size = new System.Drawing.Size(15, 14);
            this.confConfirmdisconnect.TabIndex = 1;
            this.confConfirmdisconnect.UseVisualStyleBackColor = true;
            //
            // confRejoinkick
            //
            this.confRejoinkick.AutoSize = true;
            this.confRejoinkick.Location = new System.Drawing.Point(167, 187);
            this.confRejoinkick.Name = "confRejoinkick";
            this.confRejoinkick.Size = new System.Drawing.Size(15, 14);
            this.confRejoinkick.TabIndex = 1;
            this.confRejoinkick.UseVisualStyleBackColor = true;
            //
            // confConfirmclose
            //
            this.confConfirmclose.AutoSize = true;
            this.confConfirmclose.Location = new System.Drawing.Point(6, 279);
            this.confConfirmclose.Name = "confConfirmclose";
            this.confConfirmclose.Size = new System.Drawing.Size(15, 14);
            this.confConfirmclose.TabIndex = 0;
            this.confConfirmclose.UseVisualStyleBackColor = true;
            //
            // label43
            //
            this.label43.AutoSize = true;
            this.label43.Location = new System.Drawing.Point(2, 247);
            this.label43.Name = "label43";
            this.label43.Size = new System.Drawing.Size(0, 13);
            this.label43.TabIndex = 5;
            //
            // confAlwaysontop
            //
            this.confAlwaysontop.AutoSize = true;
            this.confAlwaysontop.Location = new System.Drawing.Point(5, 137);
            this.confAlwaysontop.Name = "confAlwaysontop";
            this.confAlwaysontop.Size = new System.Drawing.Size(15, 14);
            this.confAlwaysontop.TabIndex = 0;
            this.confAlwaysontop.UseVisualStyleBackColor = true;
            //
            // confKeepopen
            //
            this.confKeepopen.AutoSize = true;
            this.confKeepopen.Location = new System.Drawing.Point(5, 186);
            this.confKeepopen.Name = "confKeepopen";
            this.confKeepopen.Size = new System.Drawing.Size(15, 14);
            this.confKeepopen.TabIndex = 0;
            this.confKeepopen.UseVisualStyleBackColor = true;
            //
            // confLinkscustom
            //
            this.confLinkscustom.AutoSize = true;
            this.confLinkscustom.Location = new System.Drawing.Point(176, 219);
            this.confLinkscustom.Margin = new System.Windows.Forms.Padding(2, 3, 3, 2);
            this.confLinkscustom.Name = "confLinkscustom";
            this.confLinkscustom.Size = new System.Drawing.Size(14, 13);
            this.confLinkscustom.TabIndex = 3;
            //
            // confAutoinvite
            //
            this.confAutoinvite.AutoSize = true;
            this.confAutoinvite.Location = new System.Drawing.Point(5, 118);
            this.confAutoinvite.Name = "confAutoinvite";
            this.confAutoinvite.Size = new System.Drawing.Size(15, 14);
            this.confAutoinvite.TabIndex = 0;
            //
            // confLinksdefault
            //
            this.confLinksdefault.AutoSize = true;
            this.confLinksdefault.Location = new System.Drawing.Point(76, 218);
            this.confLinksdefault.Margin = new System.Windows.Forms.Padding(0, 3, 2, 3);
            this.confLinksdefault.Name = "confLinksdefault";
            this.confLinksdefault.Size = new System.Drawing.Size(14, 13);
            this.confLinksdefault.TabIndex = 2;
            //
            // confBetaupdate
            //
            this.confBetaupdate.AutoSize = true;
            this.confBetaupdate.Location = new System.Drawing.Point(208, 84);
            this.confBetaupdate.Name = "confBetaupdate";
            this.confBetaupdate.Size = new System.Drawing.Size(15, 14);
            this.confBetaupdate.TabIndex = 1;
            //
            // label42
            //
            this.label42.AutoSize = true;
            this.label42.Location = new System.Drawing.Point(2, 219);
            this.label42.Margin = new System.Windows.Forms.Padding(3, 3, 1, 3);
            this.label42.Name = "label42";
            this.label42.Size = new System.Drawing.Size(0, 13);
            this.label42.TabIndex = 1;
            //
            // label136
            //
            this.label136.AutoSize = true;
            this.label136.Location = new System.Drawing.Point(3, 85);
            this.label136.Name = "label136";
            this.label136.Size = new System.Drawing.Size(0, 13);
            this.label136.TabIndex = 2;
            //
            // confAutoupdate
            //
            this.confAutoupdate.AutoSize = true;
            this.confAutoupdate.Location = new System.Drawing.Point(119, 84);
            this.confAutoupdate.Name = "confAutoupdate";
            this.confAutoupdate.Size = new System.Drawing.Size(15, 14);
            this.confAutoupdate.TabIndex = 0;
            //
            // confHidetaskbar
            //
            this.confHidetaskbar.AutoSize = true;
            this.confHidetaskbar.Location = new System.Drawing.Point(4, 34);
            this.confHidetaskbar.Name = "confHidetaskbar";
            this.confHidetaskbar.Size = new System.Drawing.Size(15, 14);
            this.confHidetaskbar.TabIndex = 3;
            this.confHidetaskbar.UseVisualStyleBackColor = true;
            //
            // confTrayclose
            //
            this.confTrayclose.AutoSize = true;
            this.confTrayclose.Location = new System.Drawing.Point(145, 35);
            this.confTrayclose.Name = "confTrayclose";
            this.confTrayclose.Size = new System.Drawing.Size(15, 14);
            this.confTrayclose.TabIndex = 2;
            this.confTrayclose.UseVisualStyleBackColor = true;
            //
            // confMinimizetray
            //
            this.confMinimizetray.AutoSize = true;
            this.confMinimizetray.Location = new System.Drawing.Point(145, 16);
            this.confMinimizetray.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.confMinimizetray.Name = "confMinimizetray";
            this.confMinimizetray.Size = new System.Drawing.Size(15, 14);
            this.confMinimizetray.TabIndex = 1;
            //
            // confUsetray
            //
            this.confUsetray.AutoSize = true;
            this.confUsetray.Location = new System.Drawing.Point(4, 15);
            this.confUsetray.Margin = new System.Windows.Forms.Padding(3, 3, 3, 1);
            this.confUsetray.Name = "confUsetray";
            this.confUsetray.Size = new System.Drawing.Size(15, 14);
            this.confUsetray.TabIndex = 0;
            //
            // General
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox16);
            this.Name = "General";
            this.Size = new System.Drawing.Size(413, 508);
            this.groupBox16.ResumeLayout(false);
            this.groupBox16.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        public System.Windows.Forms.RadioButton ConfLinksdefault
        {
            get { return confLinksdefault; }
            set { confLinksdefault = value; }
        }

        public System.Windows.Forms.RadioButton ConfLinkscustom
        {
            get { return confLinkscustom; }
            set { confLinkscustom = value; }
        }

        public System.Windows.Forms.ComboBox ConfLang
        {
            get { return confLang; }
            set { confLang = value; }
        }
        
        public System.Windows.Forms.CheckBox ConfUsetray
        {
            get { return confUsetray; }
            set { confUsetray = value; }
        }

        public System.Windows.Forms.CheckBox ConfMinimizetray
        {
            get { return confMinimizetray; }
            set { confMinimizetray = value; }
        }

        public System.Windows.Forms.CheckBox ConfTrayclose
        {
            get { return confTrayclose; }
            set { confTrayclose = value; }
        }

        public System.Windows.Forms.CheckBox ConfHidetaskbar
        {
            get { return confHidetaskbar; }
            set { confHidetaskbar = value; }
        }

        public System.Windows.Forms.CheckBox ConfAutoupdate
        {
            get { return confAutoupdate; }
            set { confAutoupdate = value; }
        }

        public System.Windows.Forms.CheckBox ConfBetaupdate
        {
            get { return confBetaupdate; }
            set { confBetaupdate = value; }
        }

        public System.Windows.Forms.CheckBox ConfAutoinvite
        {
            get { return confAutoinvite; }
            set { confAutoinvite = value; }
        }

        public System.Windows.Forms.CheckBox ConfKeepopen
        {
            get { return confKeepopen; }
            set { confKeepopen = value; }
        }

        public System.Windows.Forms.CheckBox ConfAlwaysontop
        {
            get { return confAlwaysontop; }
            set { confAlwaysontop = value; }
        }

        public System.Windows.Forms.CheckBox ConfConfirmclose
        {
            get { return confConfirmclose; }
            set { confConfirmclose = value; }
        }

        public System.Windows.Forms.CheckBox ConfRejoinkick
        {
            get { return confRejoinkick; }
            set { confRejoinkick = value; }
        }

        public System.Windows.Forms.CheckBox ConfConfirmdisconnect
        {
            get { return confConfirmdisconnect; }
            set { confConfirmdisconnect = value; }
        }

        public System.Windows.Forms.CheckBox ConfConfirmclosemdi
        {
            get { return confConfirmclosemdi; }
            set { confConfirmclosemdi = value; }
        }

        public System.Windows.Forms.CheckBox ConfCtcpdisable
        {
            get { return confCtcpdisable; }
            set { confCtcpdisable = value; }
        }

        public System.Windows.Forms.CheckBox ConfRegircurl
        {
            get { return confRegircurl; }
            set { confRegircurl = value; }
        }

        public System.Windows.Forms.CheckBox ConfOnlyonecopy
        {
            get { return confOnlyonecopy; }
            set { confOnlyonecopy = value; }
        }

        public System.Windows.Forms.TextBox ConfTabcompletesuffix
        {
            get { return confTabcompletesuffix; }
            set { confTabcompletesuffix = value; }
        }

        public System.Windows.Forms.TextBox ConfLinksbrowser
        {
            get { return confLinksbrowser; }
            set { confLinksbrowser = value; }
        }

        public System.Windows.Forms.TextBox ConfGlobshortkey
        {
            get { return confGlobshortkey; }
            set { confGlobshortkey = value; }
        }

        public System.Windows.Forms.TextBox ConfFirstwordsuffix
        {
            get { return confFirstwordsuffix; }
            set { confFirstwordsuffix = value; }
        }
    }
}
