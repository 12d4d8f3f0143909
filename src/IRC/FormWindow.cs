using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace IRC {
	// MdiForm containing the chat windows and other stuff.
	public class FormWindow : System.Windows.Forms.Form {
		/// <summary>
		/// A new window starts active and set to reconnect.
		/// </summary>
		private bool _isActive = true;
		private bool _isFlashing = false;
		private bool _Reconnect = true;
		public bool _isConnected = false;
		/// <summary>
		/// 6667 is the usual default port until the constructor sets the given one.
		/// </summary>
		public int _Port = 6667;
		public string _Server = "";
		public string _NewName = "";

		public bool isActive {
			get { return _isActive; }
			set { _isActive = value; }
		}
		public bool isFlashing {
			get { return _isFlashing; }
			set { _isFlashing = value; }
		}
		public bool Reconnect {
			get { return _Reconnect; }
			set { _Reconnect = value; }
		}
		public bool isConnected {
			get { return _isConnected; }
			set { _isConnected = value; }
		}
		public int Port {
			get { return _Port; }
			set { _Port = value; }
		}
		public string Server {
			get { return _Server; }
			set { _Server = value; }
		}
		public string NewName {
			get { return _NewName; } 
			set { _NewName = value; }
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public FormWindow(string _Name, Form _Parent, string _aServer, int _aPort) {
			_Server = _aServer;
			_Port = _aPort;
			Name = _Name;
			// The MDI parent is set before InitializeComponent so the window opens inside the main
			// form.
			MdiParent = _Parent;

			InitializeComponent();

			// Double buffering cuts flicker when chat text is added often.
			DoubleBuffered = true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Text = "FormWindow";
		}
		#endregion
	}
}
