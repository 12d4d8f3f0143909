/*
 * Shows a help window whose docked browser displays either a remote change list or an inline HTML
 * list of commands, chosen by the constructor flag. Pressing Escape in the form or in the browser
 * disposes the window. When its handle is destroyed, the window clears the main form's helpForm
 * reference.
 */
using System;
using System.Windows.Forms;

namespace IRC {

	/// <summary>
	/// Displays a help window, when pressing F1.
	/// </summary>
	public class Help : System.Windows.Forms.Form {
		private System.Windows.Forms.Panel panel1;
		public System.Windows.Forms.WebBrowser webBrowser1;

		/// <summary>
		/// Kept only so the HandleDestroyed handler can clear mainForm.helpForm.
		/// </summary>
		private MainForm mainForm;

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.panel1 = new System.Windows.Forms.Panel();
			this.webBrowser1 = new System.Windows.Forms.WebBrowser();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.webBrowser1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(556, 469);
			this.panel1.TabIndex = 0;
			// 
			// webBrowser1
			// 
			this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser1.Location = new System.Drawing.Point(0, 0);
			this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser1.Name = "webBrowser1";
			this.webBrowser1.Size = new System.Drawing.Size(556, 469);
			this.webBrowser1.TabIndex = 0;
			// 
			// Help
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(556, 469);
			this.Controls.Add(this.panel1);
			this.Name = "Help";
			this.Text = "Help";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Construct
		/// </summary>
		public Help(MainForm _mainForm, bool showchanges) {
			mainForm = _mainForm;
			InitializeComponent();
			// With KeyPreview set, the form's KeyDown sees keys before its child controls. The
			// browser also gets its own PreviewKeyDown handler, so Escape reaches Dispose through
			// either route.
			KeyPreview = true;

			// KeyHandling
			HandleDestroyed += new EventHandler(HelpForm_HandleDestroyed);
			KeyDown += new KeyEventHandler(Help_KeyDown);
			webBrowser1.PreviewKeyDown += new PreviewKeyDownEventHandler(this.webBrowser1_PreviewKeyDown);

			// True loads the change list from a remote Url. False sets DocumentText to the inline
			// HTML command list, so nothing is fetched over the network.
			if (showchanges == true) {
				webBrowser1.Url = new Uri("http://changes.example/client/CHANGED.txt");
			}
			else {
				webBrowser1.DocumentText = "<font face=\"Verdana\" size=\"3\"><b>Commands</b></font><br><br><font color=\"0000ff\" face=\"Verdana\" size=\"2\">/j [chan]<br>/join [chan]<br>/part [chan] [msg]<br>/close current window<br>/connect [-new] server<br>/disconnect [server] or current server<br>/quit<br>/me [msg]<br>/action [msg]<br>/nick [newnick]<br>/version [user] or own version<br>/time [user]<br>/ping [user]<br>/topic [chan] [newtopic] or gets/sets topic in current chan<br>/kick [chan] [user] [msg] or kicks user in current chan<br>/np [user] or shows now playing in chan<br>/raw [rawcode]<br>/ctcp<br>/who [chan] or show current chan<br>/names [chan] or show current chan<br>/whois [user]<br>/whowas [user]<br>/rawlog<br>/config<br>/mode [chan] [user] [modes]<br>/op [user]<br>/deop [user]<br>/hop [user]<br>/dehop [user]<br>/voice [user]<br>/devoice [user]<br>/window [server] [chan] or [int]<br>/ban [user/host] [msg]<br>/kickban [user/host]<br>/unban [host]<br>/banlist<br>/fuckem<br>/fuckup<br>/oper [user] [pass]<br>/clear<br>/msg [user] [msg]<br>/i [user] [chan]<br>/invite [user] [chan]<br>/away [msg]<br>/back<br>/kill [user] [msg]<br>/say [chan] [msg] or current chan<br>/notice [user/chan] [msg]<br>/list<br>/ame [msg]<br>/anick [newnick]<br>/slap [user]<br>/osinfo<br>/meminfo<br>/rejoin<br>/cycle [timer] [msg]<br>/reconnect [msg]<br>/wplay<br>/wstop<br>/wnext<br>/wprev<br>/wpause<br>/wup<br>/wdown<br>/wseekf<br>/wseekf<br></font>";
			}
		}

		/// <summary>
		/// Dispose handling.
		/// </summary>
		private void HelpForm_HandleDestroyed(object Sender, EventArgs e) {
			// Runs when Dispose destroys the handle, so the main form is not left holding a
			// reference to a disposed window.
			mainForm.helpForm = null;
		}

		private void Help_KeyDown(object Sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Escape) {
				// Disposing the form destroys its handle, which fires HelpForm_HandleDestroyed
				// above.
				Dispose();
			}
		}

		/// <summary>
		/// Does the same as Help_KeyDown, for keys pressed while the browser has focus.
		/// </summary>
		private void webBrowser1_PreviewKeyDown(object Sender, System.Windows.Forms.PreviewKeyDownEventArgs e) {
			if (e.KeyCode == Keys.Escape) {
				Dispose();
			}
		}
	}
}
