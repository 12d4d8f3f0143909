using System.IO;
using System.Windows.Forms;

namespace ZensaLix.GUI
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Threading;
    using ZensaLix.GUI.Controls;
    using ZensaLix.IRC.Client;
    using ZensaLix.IRC.Scripting;
    using ZensaLix.MediaPlayers;
    using ZensaLix.Options;
    using ZensaLix.Utils;

    /// <summary>
    ///
    /// </summary>
    internal sealed class Winamp : CustomForm
    {
        #region Variables

        private Thread thread;

        #endregion

        #region GUI Calls

        /// <summary>
        ///
        /// </summary>
        internal Winamp()
        {
            InitializeComponent();
            this.Icon = Icons.MainIcon;
            this.Text = Constants.AppTitleName + Language.MediaPlayerSearch;
            this.KeyPreview = true;
            this.KeyDown += EventHandlers.GlobalKeyDown.Down;
            this.listBox1.GotFocus += this.ListBox1GotFocus;
            this.listBox1.DoubleClick += this.ListBox1DoubleClick;
            this.listBox1.KeyUp += this.ListBox1KeyUp;
            this.textBox1.KeyDown += this.WinampKeyUp;
            Shown += this.WinampShown;
            SetDarkModeColors();
        }

        /// <summary>
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (this.thread != null)
            {
                this.thread.Abort();
            }

            Options.MainForm.WinampSearch = null;
        }

        /// <summary>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WinampShown(object sender, EventArgs e)
        {
            this.TopMost = Strings.CheckTopMost(Options.MainForm);
            this.textBox1.Focus();
        }

        /// <summary>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBox1GotFocus(object sender, EventArgs e)
        {
            if (this.listBox1.Items.Count > 0 && this.listBox1.SelectedItem == null)
            {
                this.listBox1.SelectedItem = this.listBox1.Items[0];
            }
        }

        /// <summary>
        /// </summary>
        private void Play()
        {
            if (this.listBox1.SelectedItem == null)
            {
                return;
            }

            var tmp = this.listBox1.SelectedItem.ToString().Split(' ');
            if (tmp.Length == 0)
            {
                return;
            }

            int pos = Num.ToInt(tmp[0].Replace(".", string.Empty), -1);
            if (pos <= -1)
            {
                return;
            }

            var mediaPlayer = NowPlaying.MyMediaPlayer;

            if (mediaPlayer == (int)NowPlaying.MediaPlayerType.Winamp)
            {
                if (NativeMethods.FindWindow("Winamp v1.x", null).Equals(IntPtr.Zero) &&
                    File.Exists(NowPlaying.GetWinampFile()))
                {
                    try
                    {
                        Process.Start(NowPlaying.GetWinampFile());
                    }
                    catch
                    {
                    }
                }
            }

            Scripting.ExecuteAlias($"/wjump {pos}", WindowControl.SelectedWindow);
        }

        /// <summary>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button1Click(object sender, EventArgs e)
        {
            this.Play();
        }

        /// <summary>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button2Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WinampKeyUp(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    this.StartSearchThread();
                    break;
                case Keys.Next:
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    NativeMethods.SendMessage(this.listBox1.Handle, (int)NativeMethods.WindowMessages.WM_VSCROLL,
                        3, 0);
                    break;
                case Keys.Prior:
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    NativeMethods.SendMessage(this.listBox1.Handle, (int)NativeMethods.WindowMessages.WM_VSCROLL,
                        2, 0);
                    break;
                case Keys.Up:
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    if (this.listBox1.SelectedIndex > 0)
                    {
                        this.listBox1.SelectedItem = this.listBox1.Items[this.listBox1.SelectedIndex - 1];
                    }

                    break;
                case Keys.Down:
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    if (this.listBox1.SelectedIndex < this.listBox1.Items.Count - 1)
                    {
                        this.listBox1.SelectedItem = this.listBox1.Items[this.listBox1.SelectedIndex + 1];
                    }

                    break;
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBox1KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
            {
                return;
            }

            e.Handled = true;
            this.Play();
        }

        /// <summary>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBox1DoubleClick(object sender, EventArgs e)
        {
            this.Play();
        }

        /// <summary>
        /// </summary>
        private void StartSearchThread()
        {
            this.listBox1.Items.Clear();
            if (this.thread != null)
            {
                this.thread.Abort();
            }

            this.thread = new Thread(this.Search)
            {
                IsBackground = true,
                Name = "MediaPlayer"
            };
            this.thread.Start();
        }

        /// <summary>
        /// </summary>
        private void Search()
        {
            Dictionary<int,string> list = Options.MainForm.NowPlaying.Search(this.textBox1.Text);
            Invoke((MethodInvoker) delegate {
                          if (list.Count == 0)
                          {
                              this.listBox1.Items.Add(Language.NoMatchesFound);
                              return;
                          }

                          foreach (var i in list.Keys)
                          {
                              this.listBox1.Items.Add($"{i} - {list[i]}");
                          }
                    });
        }

        #endregion

        #region Disposed

        /// <summary>
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.textBox1 = new ZensaLix.GUI.Controls.TextBoxFix();
            this.label2 = new System.Windows.Forms.Label();
            this.listBox1 = new ZensaLix.GUI.Controls.CustomListBox();
            this.button1 = new ZensaLix.GUI.Controls.CustomButton();
            this.button2 = new ZensaLix.GUI.Controls.CustomButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(59, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = ZensaLix.Language.SearchFor;
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(6, 31);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(313, 20);
            this.textBox1.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 54);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(45, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = ZensaLix.Language.Results;
            // 
            // listBox1
            // 
            this.listBox1.Dock = DockStyle.Fill;
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new System.Drawing.Point(5, 0);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(312, 329);
            this.listBox1.TabIndex = 1;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(3, 3);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = ZensaLix.Language.Play;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.Button1Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(84, 3);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 3;
            this.button2.Text = ZensaLix.Language.Close;
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.Button2Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.textBox1);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(322, 73);
            this.panel1.TabIndex = 2;
            this.panel1.TabStop = true;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.button1);
            this.panel2.Controls.Add(this.button2);
            this.panel2.Dock = DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 407);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(322, 30);
            this.panel2.TabIndex = 1;
            this.panel2.TabStop = true;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.listBox1);
            this.panel3.Dock = DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 73);
            this.panel3.Name = "panel3";
            this.panel3.Padding = new Padding(5, 0, 5, 0);
            this.panel3.Size = new System.Drawing.Size(322, 334);
            this.panel3.TabIndex = 0;
            this.panel3.TabStop = true;
            // 
            // Winamp
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(322, 437);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "Winamp";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Variables

        /// <summary>
        ///
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        ///
        /// </summary>
        private Label label1;

        /// <summary>
        ///
        /// </summary>
        private TextBoxFix textBox1;

        /// <summary>
        ///
        /// </summary>
        private Label label2;

        /// <summary>
        ///
        /// </summary>
        private CustomListBox listBox1;

        /// <summary>
        ///
        /// </summary>
        private CustomButton button1;

        /// <summary>
        ///
        /// </summary>
        private CustomButton button2;

        #endregion

        private Panel panel1;
        private Panel panel2;
        private Panel panel3;
    }
}
