/*
 * Builds a settings panel for DCC transfers, with a download folder and browse button, an
 * auto-accept checkbox with a host list, and a send section holding a bind IP and a port range.
 * The constructor creates the layout, sets localized captions, wires three handlers and then fills
 * defaults. The handlers keep the host box and the IP box enabled only when their checkboxes allow
 * it. The public properties expose the controls themselves rather than their values.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZensaLix;
using System.Net;

#endregion

namespace ZensaLix.GUI
{
        public class Dcc : System.Windows.Forms.UserControl
        { 
                public NumericUpDown ConfDccpstart {
                        get { return confDccpstart; }
                        set { confDccpstart = value; }
                }

                public NumericUpDown ConfDccpend {
                        get { return confDccpend; }
                        set { confDccpend = value; }
                }

                public TextBox ConfDccpath {
                        get { return confDccpath; }
                        set { confDccpath = value; }
                }

                public TextBox ConfDcchosts {
                        get { return confDcchosts; }
                        set { confDcchosts = value; }
                }

                public TextBox ConfDccexip {
                        get { return confDccexip; }
                        set { confDccexip = value; }
                }

                public CheckBox ConfDccauto {
                        get { return confDccauto; }
                        set { confDccauto = value; }
                }

                public CheckBox ConfAutogetip {
                        get { return confAutogetip; }
                        set { confAutogetip = value; }
                }
		
		private IContainer components;
		private GroupBox groupBox33;
		private Label label70;
		private TextBox confDcchosts;
		private CheckBox confDccauto;
		private Button button2;
		private TextBox confDccpath;
		private Label label78;
		private GroupBox groupBox34;
		private CheckBox confAutogetip;
		private Label label81;
		private TextBox confDccexip;
		private NumericUpDown confDccpend;
		private Label label80;
		private Label label79;
		private NumericUpDown confDccpstart;
		
		public Dcc()
		{
			// Must run first, because every control used below is created there; the labels get
			// their captions here because the layout code leaves them without text.
			InitializeComponent();           
                        
                        //localization
                        groupBox34.Text = Language.DCCSend;
                        confAutogetip.Text = Language.AutomaticallyGetExternalIp;
                        label81.Text = Language.BindDCCToIP + ":";
                        label80.Text = Language.PortrangeEnd + ":";
                        label79.Text = Language.PortrangeStart + ":";
                        groupBox33.Text = Language.DCCGet;
                        label70.Text = Language.AutoAcceptOnlyFromHost;
                        confDccauto.Text = Language.AutoAcceptTransfers;
                        button2.Text = Language.Browse;
                        label78.Text = Language.DefaultDownloadDir + ":";

                        //set events
                        button2.Click += new EventHandler(Button2Click);
                        // Handlers are attached before the defaults below, so setting Checked can
                        // already fire them.
                        confAutogetip.CheckedChanged += new EventHandler(ConfAutogetipCheckedChanged);
                        confDccauto.CheckedChanged += new EventHandler(ConfDccautoCheckedChanged);
			
                        //set values
                        confDccpath.Text = MainForm.ConfDir + "\\download";
			// Checked starts false, so setting it true fires ConfAutogetipCheckedChanged, which
			// disables confDccexip before the explicit disable below.
			confAutogetip.Checked = true;
			// Already false, so no CheckedChanged fires here, which is why confDcchosts is
			// disabled by hand on the next line.
			confDccauto.Checked = false;
			confDcchosts.Enabled = false;
                        // Uses the first address the resolver returns for the local host name,
                        // which can be IPv4 or IPv6.
                        confDccexip.Text = Dns.GetHostEntry(Dns.GetHostName()).AddressList[0].ToString();
			confDccexip.Enabled = false;
			// Both lie inside the 0 to 100000 range set in InitializeComponent; a value outside
			// Minimum or Maximum would throw.
			confDccpstart.Value = 1024;
			confDccpend.Value = 5000;
		}

                /// <summary>
                /// Starts the picker at the typed path, or at the desktop when the trimmed text is
                /// empty or names no existing folder. For example, "   " trims to empty and opens
                /// at the desktop. Only OK writes the choice back, and Cancel leaves the text as it
                /// was.
                /// </summary>
                void Button2Click(object sender, EventArgs e)
                {
                        string cur = confDccpath.Text.Trim();
                        FolderBrowserDialog fbrowser = new FolderBrowserDialog();
                        fbrowser.Description = Language.ChooseDownloadFolder;

                        if (String.IsNullOrEmpty(cur))
                                cur = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        else if (!Directory.Exists(cur))
                                cur = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        
                        fbrowser.SelectedPath = cur;
                        fbrowser.ShowNewFolderButton = true;

                        if (fbrowser.ShowDialog() == DialogResult.OK)
                        {
                                confDccpath.Text = fbrowser.SelectedPath;
                        }
                }

                void ConfAutogetipCheckedChanged(object sender, EventArgs e)
                {
                        // Inverted: the IP box is editable only while automatic detection is off.
                        confDccexip.Enabled = !confAutogetip.Checked;
                }

                void ConfDccautoCheckedChanged(object sender, EventArgs e)
                {
                        confDcchosts.Enabled = confDccauto.Checked;
                }

                /// <summary>
                /// The container is disposed only when disposing is true and it is set; the base
                /// class is disposed in every case.
                /// </summary>
                protected override void Dispose(bool disposing) {
                        if (disposing && components != null)
                                components.Dispose();
                        base.Dispose(disposing);
                }

                /// <summary>
                /// Layout is suspended and both numeric boxes are held in initialization while
                /// properties are set, then released at the end, so layout runs once. The labels
                /// are AutoSize with zero width until the constructor gives them text.
                /// </summary>
                private void InitializeComponent()
                {
                        this.groupBox33 = new System.Windows.Forms.GroupBox();
                        this.label70 = new System.Windows.Forms.Label();
                        this.confDcchosts = new System.Windows.Forms.TextBox();
                        this.confDccauto = new System.Windows.Forms.CheckBox();
                        this.button2 = new System.Windows.Forms.Button();
                        this.confDccpath = new System.Windows.Forms.TextBox();
                        this.label78 = new System.Windows.Forms.Label();
                        this.groupBox34 = new System.Windows.Forms.GroupBox();
                        this.confAutogetip = new System.Windows.Forms.CheckBox();
                        this.label81 = new System.Windows.Forms.Label();
                        this.confDccexip = new System.Windows.Forms.TextBox();
                        this.confDccpend = new System.Windows.Forms.NumericUpDown();
                        this.label80 = new System.Windows.Forms.Label();
                        this.label79 = new System.Windows.Forms.Label();
                        this.confDccpstart = new System.Windows.Forms.NumericUpDown();
                        this.groupBox33.SuspendLayout();
                        this.groupBox34.SuspendLayout();
                        ((System.ComponentModel.ISupportInitialize)(this.confDccpend)).BeginInit();
                        ((System.ComponentModel.ISupportInitialize)(this.confDccpstart)).BeginInit();
                        this.SuspendLayout();
                        // 
                        // groupBox33
                        // 
                        this.groupBox33.Controls.Add(this.label70);
                        this.groupBox33.Controls.Add(this.confDcchosts);
                        this.groupBox33.Controls.Add(this.confDccauto);
                        this.groupBox33.Controls.Add(this.button2);
                        this.groupBox33.Controls.Add(this.confDccpath);
                        this.groupBox33.Controls.Add(this.label78);
                        this.groupBox33.Location = new System.Drawing.Point(0, 2);
                        this.groupBox33.Name = "groupBox33";
                        this.groupBox33.Size = new System.Drawing.Size(410, 210);
                        this.groupBox33.TabIndex = 1;
                        this.groupBox33.TabStop = false;
                        // 
                        // label70
                        // 
                        this.label70.AutoSize = true;
                        this.label70.Location = new System.Drawing.Point(9, 92);
                        this.label70.Name = "label70";
                        this.label70.Size = new System.Drawing.Size(0, 13);
                        this.label70.TabIndex = 5;
                        // 
                        // confDcchosts
                        // 
                        this.confDcchosts.Location = new System.Drawing.Point(10, 111);
                        this.confDcchosts.Multiline = true;
                        this.confDcchosts.Name = "confDcchosts";
                        this.confDcchosts.ScrollBars = System.Windows.Forms.ScrollBars.Both;
                        this.confDcchosts.Size = new System.Drawing.Size(397, 88);
                        this.confDcchosts.TabIndex = 4;
                        // 
                        // confDccauto
                        // 
                        this.confDccauto.AutoSize = true;
                        this.confDccauto.Location = new System.Drawing.Point(11, 60);
                        this.confDccauto.Name = "confDccauto";
                        this.confDccauto.Size = new System.Drawing.Size(15, 14);
                        this.confDccauto.TabIndex = 3;
                        this.confDccauto.UseVisualStyleBackColor = true;
                        // 
                        // button2
                        // 
                        this.button2.Location = new System.Drawing.Point(332, 33);
                        this.button2.Name = "button2";
                        this.button2.Size = new System.Drawing.Size(75, 23);
                        this.button2.TabIndex = 2;
                        this.button2.UseVisualStyleBackColor = true;
                        // 
                        // confDccpath
                        // 
                        this.confDccpath.Location = new System.Drawing.Point(10, 35);
                        this.confDccpath.Name = "confDccpath";
                        this.confDccpath.Size = new System.Drawing.Size(316, 20);
                        this.confDccpath.TabIndex = 1;
                        // 
                        // label78
                        // 
                        this.label78.AutoSize = true;
                        this.label78.Location = new System.Drawing.Point(6, 18);
                        this.label78.Name = "label78";
                        this.label78.Size = new System.Drawing.Size(0, 13);
                        this.label78.TabIndex = 0;
                        // 
                        // groupBox34
                        // 
                        this.groupBox34.Controls.Add(this.confAutogetip);
                        this.groupBox34.Controls.Add(this.label81);
                        this.groupBox34.Controls.Add(this.confDccexip);
                        this.groupBox34.Controls.Add(this.confDccpend);
                        this.groupBox34.Controls.Add(this.label80);
                        this.groupBox34.Controls.Add(this.label79);
                        this.groupBox34.Controls.Add(this.confDccpstart);
                        this.groupBox34.Location = new System.Drawing.Point(0, 213);
                        this.groupBox34.Name = "groupBox34";
                        this.groupBox34.Size = new System.Drawing.Size(410, 126);
                        this.groupBox34.TabIndex = 2;
                        this.groupBox34.TabStop = false;
                        // 
                        // confAutogetip
                        // 
                        this.confAutogetip.AutoSize = true;
                        this.confAutogetip.Location = new System.Drawing.Point(176, 100);
                        this.confAutogetip.Name = "confAutogetip";
                        this.confAutogetip.Size = new System.Drawing.Size(15, 14);
                        this.confAutogetip.TabIndex = 6;
                        this.confAutogetip.UseVisualStyleBackColor = true;
                        // 
                        // label81
                        // 
                        this.label81.AutoSize = true;
                        this.label81.Location = new System.Drawing.Point(5, 81);
                        this.label81.Name = "label81";
                        this.label81.Size = new System.Drawing.Size(0, 13);
                        this.label81.TabIndex = 5;
                        // 
                        // confDccexip
                        // 
                        this.confDccexip.Location = new System.Drawing.Point(7, 97);
                        this.confDccexip.Name = "confDccexip";
                        this.confDccexip.Size = new System.Drawing.Size(163, 20);
                        this.confDccexip.TabIndex = 4;
                        // 
                        // confDccpend
                        // 
                        this.confDccpend.Location = new System.Drawing.Point(90, 39);
                        this.confDccpend.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
                        this.confDccpend.Name = "confDccpend";
                        this.confDccpend.Size = new System.Drawing.Size(71, 20);
                        this.confDccpend.TabIndex = 3;
                        // 
                        // label80
                        // 
                        this.label80.AutoSize = true;
                        this.label80.Location = new System.Drawing.Point(88, 21);
                        this.label80.Name = "label80";
                        this.label80.Size = new System.Drawing.Size(0, 13);
                        this.label80.TabIndex = 2;
                        // 
                        // label79
                        // 
                        this.label79.AutoSize = true;
                        this.label79.Location = new System.Drawing.Point(5, 21);
                        this.label79.Name = "label79";
                        this.label79.Size = new System.Drawing.Size(0, 13);
                        this.label79.TabIndex = 1;
                        // 
                        // confDccpstart
                        // 
                        this.confDccpstart.Location = new System.Drawing.Point(8, 39);
                        this.confDccpstart.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
                        this.confDccpstart.Name = "confDccpstart";
                        this.confDccpstart.Size = new System.Drawing.Size(73, 20);
                        this.confDccpstart.TabIndex = 0;
                        // 
                        // Dcc
                        // 
                        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                        this.Controls.Add(this.groupBox34);
                        this.Controls.Add(this.groupBox33);
                        this.Margin = new System.Windows.Forms.Padding(0);
                        this.Name = "Dcc";
                        this.Size = new System.Drawing.Size(413, 508);
                        this.groupBox33.ResumeLayout(false);
                        this.groupBox33.PerformLayout();
                        this.groupBox34.ResumeLayout(false);
                        this.groupBox34.PerformLayout();
                        ((System.ComponentModel.ISupportInitialize)(this.confDccpend)).EndInit();
                        ((System.ComponentModel.ISupportInitialize)(this.confDccpstart)).EndInit();
                        this.ResumeLayout(false);

                }
        }
}
