/*
 * A three-page wizard that adds a server entry to the ServerList window it is opened from. The
 * form stacks three docked panels, and Button1Click advances a step counter to show one panel at a
 * time, checking the network on the first page and the server name on the second. On the last
 * click it creates the network node if needed, then adds and selects a server node in the list's
 * tree. It then copies the host, port, channels and auto-connect flag into the list window's
 * fields and closes. FormShown fills the network combo box from the tree's top-level nodes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI
{
    internal sealed class AddServer : DarkModeForm
    {
        /// <summary>
        /// The window this dialog edits: its tree is read when the form is shown, and its tree and
        /// text boxes are written on the final step.
        /// </summary>
        private readonly ServerList serverList;
        private TopPanel topPanel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel4;
        private CustomNumeric numericUpDown1;
        private System.Windows.Forms.Label label4;
        private TextBoxFix textBox2;
        private System.Windows.Forms.Label label3;
        private TextBoxFix textBox1;
        private System.Windows.Forms.Label label2;
        private CustomComboBox comboBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;
        private CustomButton button2;
        private CustomButton button1;
        private TextBoxFix textBox3;
        private System.Windows.Forms.Label label5;
        private CustomCheckBox checkBox1;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Wizard page counter, starting at 1 for the network page. Button1Click increments it
        /// before switching, so the first click lands on case 2.
        /// </summary>
        private int step = 1;

        /// <summary>
        ///     Initializes a new instance of the <see cref="AddServer" /> class.
        /// </summary>
        internal AddServer(ServerList serverList)
        {
            // With a null list the constructor stops before InitializeComponent, so none of the
            // controls are created.
            if (serverList == null)
                return;
            this.serverList = serverList;
            InitializeComponent();
            // Centers the dialog over the list window in screen coordinates. A list 600 pixels
            // wide and a form 360 wide give an X offset of (600 - 360) / 2 = 120. The designer
            // sets StartPosition to Manual, so this Location is kept.
            var loc = this.serverList.PointToScreen(Point.Empty);
            loc.X += (this.serverList.Width - Width) / 2;
            loc.Y += (this.serverList.Height - Height) / 2;
            Location = loc;
            // KeyPreview lets the form see key presses before the focused control, so the shared
            // GlobalKeyDown handler runs for every key.
            KeyPreview = true;
            KeyDown += GlobalKeyDown.Down;
            Icon = Icons.MainIcon;
            Shown += FormShown;
            label7.Text = Language.EGQuakenet;
            label1.Text = Language.ChooseAddNetwork;
            label6.Text = Language.EGIrcQuakenetOrg;
            label2.Text = Language.TypeAServername;
            label5.Text = $@"{Language.Jointhesechannels}:";
            checkBox1.Text = Language.AutomaticallyConnectToThisServer;
            label4.Text = Language.ServerPort;
            label3.Text = Language.ServerHost;
            button2.Text = Language.Close;
            button1.Text = Language.Next;
            topPanel1.Tag = Language.AddServer;
            Text = Constants.AppTitleName + Language.AddServer;
            numericUpDown1.Value = ServerOptions.DefaultPortInt;
            SetDarkModeColors();
        }

        /// <summary>
        ///     Gets the create params.
        /// </summary>
        /// <value>The create params.</value>
        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // ORs one extended window style bit into the parameters the base form builds,
                // keeping every style the base already set.
                cp.ExStyle |= 0x02000000;
                return cp;
            }
        }

        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        /// <summary>
        ///     Handles the Shown event of the AddServer control.
        /// </summary>
        private void FormShown(object sender, EventArgs e)
        {
            TopMost = Strings.CheckTopMost(serverList);

            // Each top-level tree node is a network. Their texts become the combo box items, which
            // also feed its SuggestAppend auto-complete.
            for (var i = 0; i < serverList.TreeView1.Nodes.Count; i++)
            {
                comboBox1.Items.Add(serverList.TreeView1.Nodes[i].Text);
            }
            // Preselects the tree's selected node only when its text matches one of the network
            // names just added.
            if (serverList.TreeView1.SelectedNode != null && comboBox1.Items.Contains(serverList.TreeView1.SelectedNode.Text))
            {
                comboBox1.SelectedText = serverList.TreeView1.SelectedNode.Text;
            }
            comboBox1.Focus();
        }

        /// <summary>
        ///     Handles the Click event of the button1 control.
        /// </summary>
        private void Button1Click(object sender, EventArgs e)
        {
            // Bound to the Next/Save button, which is also the AcceptButton, so Enter advances as
            // well. On a fresh form the first click moves step from 1 to 2. An empty network
            // resets it to 1, so the next click tries page two again.
            step++;

            switch (step)
            {
                case 1:
                    panel2.Visible = true;
                    panel3.Visible = false;
                    panel4.Visible = false;
                    comboBox1.Focus();
                    break;

                // Leaving the network page needs a non-empty combo text, either picked or typed.
                case 2:
                    if (string.IsNullOrEmpty(comboBox1.Text))
                    {
                        step = 1;
                        RtlAwareBox.Show(this, Language.PleaseChooseOrTypeANetwork,
                            Language.Error, MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                        comboBox1.Focus();
                        break;
                    }
                    panel2.Visible = false;
                    panel3.Visible = true;
                    panel4.Visible = false;
                    textBox1.Focus();
                    break;

                // Leaving the server-name page needs a name. On failure step drops back to 2 so
                // the same page stays.
                case 3:
                    if (string.IsNullOrEmpty(textBox1.Text))
                    {
                        step = 2;
                        RtlAwareBox.Show(this, Language.PleaseTypeAServername,
                            Language.Error, MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                        textBox1.Focus();
                        break;
                    }
                    // The host box is prefilled with the server name, and the button becomes Save
                    // because the next click commits.
                    textBox2.Text = textBox1.Text;
                    button1.Text = Language.Save;
                    panel2.Visible = false;
                    panel3.Visible = false;
                    panel4.Visible = true;
                    textBox2.Focus();
                    break;

                // Commit step. A network name with no node gets a new node keyed by a fresh GUID,
                // and the code then finds it again through GetNetwork(cText).
                case 4:
                    if (serverList != null)
                    {
                        var cText = comboBox1.Text;
                        if (serverList.GetNetwork(cText) == null)
                        {
                            serverList.TreeView1.Nodes.Add(Guid.NewGuid().ToString(),
                                cText);
                        }
                        // The server node uses its name as both key and text, and
                        // Nodes[serverName] finds it by that key. With a duplicate name, the
                        // indexer yields the first node holding it.
                        serverList.GetNetwork(cText).Expand();
                        var serverName = textBox1.Text;
                        serverList.GetNetwork(cText)
                            .Nodes.Add(serverName, serverName);
                        serverList.TreeView1.SelectedNode =
                            serverList.GetNetwork(cText).Nodes[serverName];

                        // Nick and identity fields come from the QuickConnect defaults. The lines
                        // after copy this wizard's host, port, auto-connect box, server name and
                        // channel list into the list window's editor.
                        serverList.TextBox6.Text = QuickConnect.Nick;
                        serverList.TextBox7.Text = QuickConnect.AlternateNick;
                        serverList.TextBox8.Text = QuickConnect.UserNick;
                        serverList.TextBox9.Text = QuickConnect.RealName;

                        serverList.TextBox1.Text = textBox2.Text;
                        serverList.TextBox2.Text = numericUpDown1.Value.ToString();
                        serverList.CheckBox1.Checked = checkBox1.Checked;
                        serverList.TextBox11.Text = serverName;
                        serverList.TextBox3.Text = textBox3.Text;

                        Close();
                    }
                    break;
            }
        }

        /// <summary>
        ///     Handles the Click event of the button2 control.
        /// </summary>
        private void Button2Click(object sender, EventArgs e)
        {
            // This button is also the CancelButton, so Escape closes the wizard without adding
            // anything.
            Close();
        }

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        ///     true if managed resources should be
        ///     disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            panel2 = new System.Windows.Forms.Panel();
            this.label7 = new System.Windows.Forms.Label();
            comboBox1 = new CustomComboBox();
            label1 = new System.Windows.Forms.Label();
            panel3 = new System.Windows.Forms.Panel();
            this.label6 = new System.Windows.Forms.Label();
            textBox1 = new TextBoxFix();
            label2 = new System.Windows.Forms.Label();
            panel4 = new System.Windows.Forms.Panel();
            textBox3 = new TextBoxFix();
            label5 = new System.Windows.Forms.Label();
            checkBox1 = new CustomCheckBox();
            numericUpDown1 = new CustomNumeric();
            label4 = new System.Windows.Forms.Label();
            textBox2 = new TextBoxFix();
            label3 = new System.Windows.Forms.Label();
            panel1 = new System.Windows.Forms.Panel();
            button2 = new CustomButton();
            button1 = new CustomButton();
            topPanel1 = new TopPanel();
            panel2.SuspendLayout();
            panel3.SuspendLayout();
            panel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel2
            // 
            panel2.Controls.Add(this.label7);
            panel2.Controls.Add(comboBox1);
            panel2.Controls.Add(label1);
            panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            panel2.Location = new System.Drawing.Point(0, 30);
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size(352, 159);
            panel2.TabIndex = 1;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(4, 33);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(0, 13);
            this.label7.TabIndex = 2;
            // 
            // comboBox1
            // 
            comboBox1.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            comboBox1.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            comboBox1.FormattingEnabled = true;
            comboBox1.Location = new System.Drawing.Point(118, 11);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new System.Drawing.Size(121, 21);
            comboBox1.TabIndex = 1;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(4, 15);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(0, 13);
            label1.TabIndex = 0;
            // 
            // panel3
            // 
            panel3.Controls.Add(this.label6);
            panel3.Controls.Add(textBox1);
            panel3.Controls.Add(label2);
            panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            panel3.Location = new System.Drawing.Point(0, 30);
            panel3.Name = "panel3";
            panel3.Size = new System.Drawing.Size(352, 159);
            panel3.TabIndex = 2;
            panel3.Visible = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(4, 36);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(0, 13);
            this.label6.TabIndex = 2;
            // 
            // textBox1
            // 
            textBox1.Location = new System.Drawing.Point(108, 11);
            textBox1.Name = "textBox1";
            textBox1.Size = new System.Drawing.Size(221, 20);
            textBox1.TabIndex = 1;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(4, 15);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(0, 13);
            label2.TabIndex = 0;
            // 
            // panel4
            // 
            panel4.Controls.Add(textBox3);
            panel4.Controls.Add(label5);
            panel4.Controls.Add(checkBox1);
            panel4.Controls.Add(numericUpDown1);
            panel4.Controls.Add(label4);
            panel4.Controls.Add(textBox2);
            panel4.Controls.Add(label3);
            panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            panel4.Location = new System.Drawing.Point(0, 30);
            panel4.Name = "panel4";
            panel4.Size = new System.Drawing.Size(352, 159);
            panel4.TabIndex = 2;
            panel4.Visible = false;
            // 
            // textBox3
            // 
            textBox3.Location = new System.Drawing.Point(101, 60);
            textBox3.Name = "textBox3";
            textBox3.Size = new System.Drawing.Size(228, 20);
            textBox3.TabIndex = 4;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(4, 64);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(0, 13);
            label5.TabIndex = 3;
            // 
            // checkBox1
            // 
            checkBox1.AutoSize = true;
            checkBox1.Location = new System.Drawing.Point(7, 106);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new System.Drawing.Size(15, 14);
            checkBox1.TabIndex = 5;
            checkBox1.UseVisualStyleBackColor = true;
            // 
            // numericUpDown1
            // 
            numericUpDown1.Location = new System.Drawing.Point(101, 36);
            numericUpDown1.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            numericUpDown1.Name = "numericUpDown1";
            numericUpDown1.Size = new System.Drawing.Size(60, 20);
            numericUpDown1.TabIndex = 2;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(4, 40);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(0, 13);
            label4.TabIndex = 1;
            // 
            // textBox2
            // 
            textBox2.Location = new System.Drawing.Point(101, 11);
            textBox2.Name = "textBox2";
            textBox2.Size = new System.Drawing.Size(228, 20);
            textBox2.TabIndex = 0;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(4, 15);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(0, 13);
            label3.TabIndex = 0;
            // 
            // panel1
            // 
            panel1.Controls.Add(button2);
            panel1.Controls.Add(button1);
            panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            panel1.Location = new System.Drawing.Point(0, 159);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(352, 30);
            panel1.TabIndex = 2;
            // 
            // button2
            // 
            button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            button2.Location = new System.Drawing.Point(84, 4);
            button2.Name = "button2";
            button2.Size = new System.Drawing.Size(75, 23);
            button2.TabIndex = 1;
            button2.UseVisualStyleBackColor = true;
            button2.Click += new System.EventHandler(Button2Click);
            // 
            // button1
            // 
            button1.Location = new System.Drawing.Point(3, 4);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(75, 23);
            button1.TabIndex = 0;
            button1.UseVisualStyleBackColor = true;
            button1.Click += new System.EventHandler(Button1Click);
            // 
            // topPanel1
            // 
            topPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            topPanel1.Location = new System.Drawing.Point(0, 0);
            topPanel1.Name = "topPanel1";
            topPanel1.Size = new System.Drawing.Size(352, 30);
            topPanel1.TabIndex = 0;
            // 
            // AddServer
            // 
            AcceptButton = button1;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = button2;
            ClientSize = new System.Drawing.Size(352, 189);
            this.Controls.Add(panel1);
            this.Controls.Add(panel2);
            this.Controls.Add(panel4);
            this.Controls.Add(panel3);
            this.Controls.Add(topPanel1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AddServer";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            panel3.ResumeLayout(false);
            panel3.PerformLayout();
            panel4.ResumeLayout(false);
            panel4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
