using System;
using System.ComponentModel;
using System.Windows.Forms;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using static ZensaLix.Options.Networks;
using ZensaLix.Utils;

namespace ZensaLix.GUI {
    /// <summary>
    /// Class LinkRequest
    /// </summary>
    internal sealed class LinkRequest : CustomForm {
        /// <summary>
        /// The command
        /// </summary>
        private readonly string command;
        /// <summary>
        /// The servers
        /// </summary>
        private readonly System.Collections.Generic.List<NetworkServer> servers;
        /// <summary>
        /// The auto channels
        /// </summary>
        private readonly System.Collections.Generic.List<string> autoChannels;
        /// <summary>
        /// The form window
        /// </summary>
        private readonly FormWindow formWindow;

        /// <summary>
        /// Contains the components of this form
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The button2
        /// </summary>
        private GUI.Controls.CustomButton button2;
        /// <summary>
        /// The button1
        /// </summary>
        private GUI.Controls.CustomButton button1;
        /// <summary>
        /// The text box fix1
        /// </summary>
        private GUI.Controls.TextBoxFix textBoxFix1;
        /// <summary>
        /// The label1
        /// </summary>
        private Label label1;
        /// <summary>
        /// The radio button1
        /// </summary>
        private RadioButton radioButton1;

        /// <summary>
        /// The radio button2
        /// </summary>
        private RadioButton radioButton2;

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkRequest" /> class.
        /// </summary>
        /// <param name="command">The command.</param>
        public LinkRequest(string newServer, string command, System.Collections.Generic.List<NetworkServer> servers, System.Collections.Generic.List<string> autoChannels) {
            // The target server window is resolved once, from the window selected when the dialog
            // is built. It can be null, so every later use goes through a null check.
            formWindow = WindowControl.GetFormWindow(WindowControl.FindTargetServerWindow(WindowControl.SelectedWindow));
            this.command = command;
            this.servers = servers;
            this.autoChannels = autoChannels;

            // This is paired with RemoveBlockingForm in the Closing handler below. Every path that
            // closes the dialog must pass through Closing to keep the pair balanced.
            Options.Options.MainForm.AddBlockingForm(this);

            var point = Options.Options.MainForm.PointToScreen(System.Drawing.Point.Empty);
            point.X += (Options.Options.MainForm.Width - Width)/2;
            point.Y += (Options.Options.MainForm.Height - Height)/2;
            Location = point;
            InitializeComponent();

            // TopMost follows the main form's state as it is when the dialog is shown, not when it
            // is built.
            Shown += (sender, args) => {
                TopMost = Strings.CheckTopMost(Options.Options.MainForm);
            };
            Text = Language.LinkRequest;
            Name = "\x0003linkrequest|";
            KeyPreview = true;
            KeyDown += EventHandlers.GlobalKeyDown.Down;
            Icon = Options.Icons.MainIcon;
            // The read-only text box has TabIndex 0 and takes focus on show. Clearing the
            // selection stops the whole message from appearing highlighted.
            Shown += (a, b) => {
                textBoxFix1.SelectionLength = 0;
            };
            Closing += (a, b) => {
                Options.Options.MainForm.RemoveBlockingForm(this);
            };

            button1.Text = Language.Connect;
            button2.Text = Language.Close;
            radioButton1.Text = Language.ChangeToTheNewServer;
            radioButton2.Text = Language.OpenANewConnection;
            // With no server window, the message falls back to the quick-connect host and port and
            // is shown as not connected. Either way the text reads "host:port".
            var connected = false;
            var activeServer = QuickConnect.ServerHost + ":" + QuickConnect.ServerPort;
            if (formWindow?.Server != null) {
                connected = formWindow.Server.IsConnected;
                activeServer = formWindow.Server.HostTarget + ":" + formWindow.Server.PortPrefix;
            }
            if (connected) {
                textBoxFix1.Text = "ZensaLix is currently connected to: " + activeServer + Environment.NewLine + Environment.NewLine + "ZensaLix has been asked to connect to: " + newServer;
            } else {
                textBoxFix1.Text = "ZensaLix is set to connect to: " + activeServer + Environment.NewLine + Environment.NewLine + "ZensaLix has been asked to connect to: " + newServer;
            }
            textBoxFix1.UseControlBackColor = true;
            SetDarkModeColors();
        }

        /// <summary>
        /// Raises the <see cref="E:Closing" /> event.
        /// </summary>
        /// <param name="e">The <see cref="CancelEventArgs" /> instance containing the event data.</param>
        protected override void OnClosing(CancelEventArgs e) {
            // The main form's reference is cleared before the base class raises Closing, so the
            // main form no longer points at a closing dialog.
            Options.Options.MainForm.LinkRequest = null;
            base.OnClosing(e);
        }

        /// <summary>
        /// Gets a value indicating whether [connect new].
        /// </summary>
        /// <value><c>true</c> if [connect new]; otherwise, <c>false</c>.</value>
        internal bool NewWindow {
            get { return radioButton2.Checked; }
        }

        /// <summary>
        /// Handles the 1 Click event of the button1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void Button1Click(object sender, EventArgs e) {
            // string.Empty is passed when "open a new connection" is chosen or when no server
            // window was found. Only the first option with a known window passes the current
            // server's Name.
            var server = string.Empty;
            if (radioButton1.Checked && formWindow?.Server != null) {
                server = formWindow.Server.Name;
            }
            // The command from the link is forwarded together with the server list and auto-join
            // channels given to the constructor.
            Options.Options.MainForm.ConnectWrap(server, QuickConnect.Nick, QuickConnect.AlternateNick, QuickConnect.UserNick, QuickConnect.RealName, QuickConnect.Password, servers, new System.Collections.Generic.List<string>(), autoChannels, true, ServerOptions.DefaultEncoding.CodePage, string.Empty, true, false, command);
            Close();
        }

        /// <summary>
        /// Handles the 2 Click event of the button2 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void Button2Click(object sender, EventArgs e) {
            Close();
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Form" /> and its child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent() {
            button2 = new GUI.Controls.CustomButton();
            button1 = new GUI.Controls.CustomButton();
            textBoxFix1 = new GUI.Controls.TextBoxFix();
            label1 = new Label();
            radioButton1 = new RadioButton();
            radioButton2 = new RadioButton();
            SuspendLayout();
            // 
            // button2
            // 
            button2.Location = new System.Drawing.Point(93, 208);
            button2.Name = "button2";
            button2.Size = new System.Drawing.Size(75, 23);
            button2.TabIndex = 5;
            button2.UseVisualStyleBackColor = true;
            button2.Click += new EventHandler(Button2Click);
            // 
            // button1
            // 
            button1.Location = new System.Drawing.Point(12, 208);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(75, 23);
            button1.TabIndex = 4;
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(Button1Click);
            // 
            // textBoxFix1
            // 
            textBoxFix1.Location = new System.Drawing.Point(12, 12);
            textBoxFix1.Multiline = true;
            textBoxFix1.Name = "textBoxFix1";
            textBoxFix1.ReadOnly = true;
            textBoxFix1.Size = new System.Drawing.Size(202, 96);
            textBoxFix1.TabIndex = 0;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(12, 125);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(82, 13);
            label1.TabIndex = 1;
            label1.Text = "Do you want to:";
            // 
            // radioButton1
            // 
            radioButton1.AutoSize = true;
            radioButton1.Checked = true;
            radioButton1.Location = new System.Drawing.Point(15, 151);
            radioButton1.Name = "radioButton1";
            radioButton1.Size = new System.Drawing.Size(85, 17);
            radioButton1.TabIndex = 2;
            radioButton1.TabStop = true;
            radioButton1.Text = "radioButton1";
            radioButton1.UseVisualStyleBackColor = true;
            // 
            // radioButton2
            // 
            radioButton2.AutoSize = true;
            radioButton2.Location = new System.Drawing.Point(15, 174);
            radioButton2.Name = "radioButton2";
            radioButton2.Size = new System.Drawing.Size(85, 17);
            radioButton2.TabIndex = 3;
            radioButton2.Text = "radioButton2";
            radioButton2.UseVisualStyleBackColor = true;
            // 
            // LinkRequest
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(228, 242);
            MaximizeBox = false;
            MinimizeBox = false;
            Controls.Add(button2);
            Controls.Add(radioButton2);
            Controls.Add(button1);
            Controls.Add(radioButton1);
            Controls.Add(label1);
            Controls.Add(textBoxFix1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Name = "LinkRequest";
            StartPosition = FormStartPosition.Manual;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
