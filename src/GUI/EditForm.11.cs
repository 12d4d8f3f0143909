/*
 * A text editor form that loads a file from MainForm.ConfDir into a multiline box and writes it
 * back when Apply is clicked. The constructor stores the file name, the title and two mode flags,
 * then fills the box from the file. When the form is shown, the flags decide which link labels
 * appear. In command mode, saving rebuilds the shared Options.Commands and Options.UserCommands
 * tables from each line's first word and writes commands.ini. Otherwise, the non-blank lines are
 * written back to the same file.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using AdiIRCAPI;
using System.IO;

namespace ZensaLix.GUI
{
    public sealed class EditForm : Form
    {
        private Panel panel1;
        private TextBox textBox1;
        private Button button1;
        private Button button2;
        private LinkLabel linkLabel1;
        private TopPanel panel2;
        private LinkLabel linkLabel2;
        private System.ComponentModel.IContainer components;
        private readonly bool isCommand;
        private readonly bool showNowPlaying;
        private readonly MainForm mainForm;
        /// <summary>
        /// The file name is relative to MainForm.ConfDir; the title is used in the caption and in
        /// the header text.
        /// </summary>
        private readonly string file = string.Empty, title = string.Empty;

        public EditForm(MainForm mainForm, string file, string title, bool shownp, bool iscmd)
        {
            this.file = file;
            this.title = title;
            showNowPlaying = shownp;
            isCommand = iscmd;
            this.mainForm = mainForm;
            InitializeComponent();
            KeyPreview = true;
            Icon = Properties.Resources.ZensaLix4;
            KeyDown += FormKeyDown;
            Shown += FormShown;
            linkLabel1.Text = Language.ShowMediaPlayerTags;
            button2.Text = Language.Close;
            button1.Text = Language.Apply;
            linkLabel2.Text = Language.ShowSystemVariables;
            Text = @"ZensaLix";
            // The form copies the owner's always-on-top state so that it can stay in front of the
            // main window.
            TopMost = this.mainForm.TopMost;
            // LoadItems must run after InitializeComponent, because it appends to textBox1.
            LoadItems();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            panel1 = new System.Windows.Forms.Panel();
            linkLabel1 = new System.Windows.Forms.LinkLabel();
            button2 = new System.Windows.Forms.Button();
            button1 = new System.Windows.Forms.Button();
            textBox1 = new System.Windows.Forms.TextBox();
            linkLabel2 = new System.Windows.Forms.LinkLabel();
            panel2 = new ZensaLix.TopPanel();
            panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            panel1.Controls.Add(this.linkLabel2);
            panel1.Controls.Add(this.linkLabel1);
            panel1.Controls.Add(this.button2);
            panel1.Controls.Add(this.button1);
            panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            panel1.Location = new System.Drawing.Point(0, 258);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(548, 40);
            panel1.TabIndex = 2;
            // 
            // linkLabel1
            // 
            linkLabel1.AutoSize = true;
            linkLabel1.Location = new System.Drawing.Point(429, 14);
            linkLabel1.Name = "linkLabel1";
            linkLabel1.Size = new System.Drawing.Size(119, 13);
            linkLabel1.TabIndex = 5;
            linkLabel1.TabStop = true;
            linkLabel1.Visible = false;
            linkLabel1.LinkClicked += Tools.ShowMediaTags;
            // 
            // button2
            // 
            button2.Location = new System.Drawing.Point(84, 9);
            button2.Name = "button2";
            button2.Size = new System.Drawing.Size(75, 23);
            button2.TabIndex = 4;
            button2.UseVisualStyleBackColor = true;
            button2.Click += CloseForm;
            // 
            // button1
            // 
            button1.Location = new System.Drawing.Point(3, 9);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(75, 23);
            button1.TabIndex = 3;
            button1.UseVisualStyleBackColor = true;
            button1.Click += SaveItems;
            // 
            // textBox1
            // 
            textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            textBox1.Location = new System.Drawing.Point(0, 29);
            textBox1.Multiline = true;
            textBox1.Name = "textBox1";
            textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            textBox1.Size = new System.Drawing.Size(548, 229);
            textBox1.TabIndex = 4;
            textBox1.WordWrap = false;
            textBox1.KeyDown += Tools.KeyDown;
            // 
            // linkLabel2
            // 
            linkLabel2.AutoSize = true;
            linkLabel2.Location = new System.Drawing.Point(313, 14);
            linkLabel2.Name = "linkLabel2";
            linkLabel2.Size = new System.Drawing.Size(114, 13);
            linkLabel2.TabIndex = 6;
            linkLabel2.TabStop = true;
            linkLabel2.Visible = false;
            linkLabel2.LinkClicked += LinkLabel2LinkClicked;
            // 
            // panel2
            // 
            panel2.BackColor = System.Drawing.Color.White;
            panel2.Dock = System.Windows.Forms.DockStyle.Top;
            panel2.Location = new System.Drawing.Point(0, 0);
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size(548, 29);
            panel2.TabIndex = 3;
            // 
            // EditForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(548, 298);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "EditForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void FormShown(object sender, EventArgs e)
        {
            // Either flag shows the media tag link, but only command mode shows the system
            // variable link.
            if (showNowPlaying || isCommand)
            {
                linkLabel1.Visible = true;
            }

            if (isCommand)
            {
                linkLabel2.Visible = true;
            }

            Text = @"ZensaLix " + title;
            panel2.Tag = string.Format(Language.Edit0, title);
            textBox1.Focus();
        }

        private void LoadItems()
        {
            // A missing file leaves the box empty. Each line read gets a newline appended, so the
            // loaded text ends with one.
            if (!File.Exists(MainForm.ConfDir + Path.DirectorySeparatorChar + file)) return;
            StreamReader worldlistReader = new StreamReader(MainForm.ConfDir + Path.DirectorySeparatorChar + file);
            while (worldlistReader.Peek() >= 0)
            {
                textBox1.AppendText(worldlistReader.ReadLine() + Environment.NewLine);
            }
            worldlistReader.Close();
        }

        private void SaveCommands()
        {
            //Clear old commands
            foreach (string cmd in Options.UserCommands.Keys)
            {
                // User commands are removed from the reserved list before UserCommands is cleared.
                // Without this, names from the previous save would be rejected as reserved.
                if (Options.Commands.Contains(cmd))
                {
                    Options.Commands.Remove(cmd);
                }
            }
            Options.UserCommands.Clear();

            StringBuilder cmdfile = new StringBuilder();
            
            for (int i = 0; i < textBox1.Lines.Length; i++)
            {
                string line = textBox1.Lines[i];
                var parts = line.Split(' ');
                // Lines without a space-separated second part are skipped and left out of the
                // saved file. For "np /say hi", the key is "np" and the value is " /say hi", with
                // the leading space kept. "np " splits into two parts, so it is kept with the
                // value " ".
                if (string.IsNullOrEmpty(line.Trim()) || parts.Length <= 1) continue;
                
                if (Options.UserCommands.ContainsKey(parts[0]) || Options.Commands.Contains(parts[0]))
                {
                    // A name that is already taken is reported, but the line still reaches cmdfile
                    // below. The file keeps it, while only the first definition is registered.
                    RtlAwareMessageBox.Show(string.Format(Language.TheCommand0IsAllreadyReserved, parts[0]), Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    Options.Commands.Add(parts[0]);
                    Options.UserCommands.Add(parts[0], line.Substring(line.IndexOf(' '), line.Length - line.IndexOf(' ')));
                }
                cmdfile.Append(line + Environment.NewLine);
            }

            // Command mode writes commands.ini no matter which file name the form was opened with.
            TextWriter sw = new StreamWriter(MainForm.ConfDir + Path.DirectorySeparatorChar + "commands.ini");
            sw.Write(cmdfile.ToString());
            sw.Close();
        }

        private void SaveItems(object sender, EventArgs e)
        {
            button1.Enabled = false;

            if (isCommand)
            {
                SaveCommands();
            }
            else
            {
                StringBuilder str = new StringBuilder();

                for (int i = 0; i < textBox1.Lines.Length; i++)
                {
                    string line = textBox1.Lines[i];
                    // Blank and whitespace-only lines are dropped, so saving compacts the file.
                    if (string.IsNullOrEmpty(line.Trim())) continue;
                    str.Append(line + Environment.NewLine);
                }

                try
                {
                    TextWriter sw = new StreamWriter(MainForm.ConfDir + Path.DirectorySeparatorChar + file);
                    sw.Write(str.ToString());
                    sw.Close();
                }
                catch (Exception ex)
                {
                    // On failure, the error is logged and shown, and the box keeps its text so
                    // Apply can be tried again.
                    Tools.SDebug(@"Saveitems: " + ex.Message);
                    RtlAwareMessageBox.Show(
                        string.Format(Language.CouldNotWriteToFile0ReadOnly,
                                      MainForm.ConfDir + Path.DirectorySeparatorChar + file), Language.Error,
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }

            button1.Enabled = true;

        }

        private void CloseForm(object sender, EventArgs e)
        {
            Close();
        }

        private void FormKeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview, set in the constructor, lets these keys work even while the text box has
            // focus.
            if (e.KeyCode == Keys.Escape)
            {
                Close();
                return;
            }
            if (e.Alt && e.KeyCode == Keys.Up)
            {
                e.SuppressKeyPress = true;
                // Each press changes opacity by 0.05, and Windows Forms keeps Opacity within 0 to
                // 1.
                Opacity = Opacity + 0.05;
                return;
            }
            if (e.Alt && e.KeyCode == Keys.Down)
            {
                e.SuppressKeyPress = true;
                Opacity = Opacity - 0.05;
            }
        }

        private void LinkLabel2LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            mainForm.Tools.ShowSyinfoDialog();
        }
    }
}
