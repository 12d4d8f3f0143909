/*
 * Shows a dialog that either offers an update of the program or fetches a media-player plugin,
 * downloads the file, then offers a restart to apply it. The constructor stores the mode flags and
 * file details. FormShown then picks the file and destination for plugin modes, shows an offered
 * update, or starts an animated bar and asks the main form's tools to check, with ShowUpdate or
 * ShowNoUpdate filling in the result. The Download button runs DownloadFile on a background thread
 * that streams the file to disk and sends every UI change back through Invoke. The Restart button
 * saves and disposes the main form, then starts the program again or runs an Update.exe compiled
 * at run time.
 */
namespace ZensaLix {
	using System;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Drawing;
	using System.IO;
	using System.Net;
	using System.Threading;
	using System.Windows.Forms;
	using Microsoft.CSharp;

	public class UpdateForm : Form {
		/// <summary>
		/// Sent together, these ask a window to close as if its system-menu Close item were chosen.
		/// </summary>
		private const int WM_SYSCOMMAND = 0x0112;
		private const int SC_CLOSE = 0xF060;

		private bool _IsAuto = false;
		private bool _IsBeta = false;
		private bool _IsiTunes = false;
		private bool _IsWinamp = false;
		private bool _IsWimp = false;
		private MainForm _MainForm = null;
		private string _Version = "";
		private string _Changes = "";
		/// <summary>
		/// _FileName is the name requested from the download server; _RemotePath is the local path
		/// the download is written to, not a server path.
		/// </summary>
		private string _FileName = "";
		private string _RemotePath = "";
		/// <summary>
		/// Download worker thread; checked and aborted by OnClosing and button2_Click while it is
		/// still alive.
		/// </summary>
		private Thread aThread = null;
		private int anistep;
		private IContainer components;
		private Label label1;
		private ProgressBar progressBar1;
		private Button button1;
		private Button button2;
		private TopPanel topPanel1;
		private Panel panel1;
		private Panel panel2;
		private WebBrowser webBrowser1;
		private System.Windows.Forms.Timer animation = new System.Windows.Forms.Timer();
		private LinkLabel linkLabel1;
		private Button button3;

		/// <summary>
		/// In the plugin modes, Version carries the player name shown in the prompt, not a release
		/// number.
		/// </summary>
		public UpdateForm(MainForm mainForm, bool IsiTunes, bool IsWinamp, bool IsWimp, bool IsBeta, bool IsAuto, string Version, string Changes, string FileName, string RemotePath) {
			this._IsiTunes = IsiTunes;
			this._IsWinamp = IsWinamp;
			this._IsWimp = IsWimp;
			this._IsBeta = IsBeta;
			this._IsAuto = IsAuto;
			this._MainForm = mainForm;
			this._Version = Version;
			this._Changes = Changes;
			this._FileName = FileName;
			this._RemotePath = RemotePath;
			this.InitializeComponent();
			this.KeyPreview = true;
			this.Icon = Properties.Resources.ZensaLix4;
			this.KeyDown += new KeyEventHandler(this.FormKeyDown);
			this.Shown += new EventHandler(this.FormShown);
		}

		/// <summary>
		/// Stops any running download first, then clears the main form's updateForm reference so
		/// the main form no longer holds this closing form.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
			if (this.aThread != null && this.aThread.IsAlive) {
				aThread.Abort();
			}
			this._MainForm.updateForm = null;
			base.OnClosing(e);
		}

		private void FormShown(object Sender, EventArgs e) {
			// The _IsWinamp mode needs two files: the interop assembly in the run folder first,
			// then the plugin DLL in the player's Plugins folder. Whichever is missing first is
			// fetched, and DownloadFile chains the second.
			if (this._IsWinamp) {
				if (!File.Exists(this._MainForm.RunDir + @"\Interop.ActiveWinamp.dll")) {
					this._FileName = "Interop.ActiveWinamp.dll";
					this._RemotePath = this._MainForm.RunDir + @"\" + this._FileName;
				}
				else {
					this._FileName = "gen_activewa.dll";
					this._RemotePath = this._MainForm.WinampRealPath + @"\Plugins\" + this._FileName;
				}
			}
			else if (this._IsiTunes) {
				this._FileName = "Interop.iTunesLib.dll";
				this._RemotePath = this._MainForm.RunDir + @"\" + this._FileName;
			}

			if (this._IsiTunes || this._IsWinamp || this._IsWimp) {
				this.progressBar1.Visible = false;
				this.button1.Enabled = true;
				this.Text = "Plugin download";
				this.topPanel1.Tag = "Plugin download";
				if (this._IsWimp) {
					this.label1.Text = "In order to use the " + this._Version + " Now Playing, you need to download a plugin";
				}
				else {
					this.label1.Text = "In order to use the " + this._Version + " Now Playing, ZensaLix needs to download a plugin";
				}
			}
			else {
				// An automatic check already has the release details, so they are shown at once. A
				// manual check animates the bar until ShowUpdate or ShowNoUpdate stops the timer.
				if (this._IsAuto) {
					this.progressBar1.Visible = false;
					this.label1.Text = "There is a new " + (this._IsBeta ? "beta " : "") + "version of ZensaLix available, v" + this._Version;
					this.webBrowser1.DocumentText = this._Changes;
					this.button1.Enabled = true;
					this.linkLabel1.Visible = true;
				}
				else {
					this.animation.Interval = 500;
					this.animation.Enabled = true;
					this.animation.Tick += new EventHandler(this.Animate);
					this.animation.Start();
					this._MainForm.tools.CheckUpdate();
				}
			}
		}

		/// <summary>
		/// With the default 0 to 100 range, the bar goes 5, 15, 30, 50, 75, then 100 (105 is
		/// clamped). On the next tick anistep is 30, so the bar drops to 0 and restarts at 5,
		/// giving a six-tick, three-second loop at the 500 ms interval.
		/// </summary>
		private void Animate(object Sender, EventArgs e) {
			if (this.anistep >= 30) {
				this.progressBar1.Increment(-100);
				this.anistep = 0;
			}
			this.anistep += 5;
			this.progressBar1.Increment(this.anistep);
		}

		/// <summary>
		/// Stores the details of the found release so that a later Download click fetches the right
		/// file, then swaps the animation for the offer.
		/// </summary>
		public void ShowUpdate(bool IsBeta, string Version, string Changes, string FileName, string RemotePath) {
			this.animation.Stop();
			this._IsBeta = IsBeta;
			this._Version = Version;
			this._Changes = Changes;
			this._FileName = FileName;
			this._RemotePath = RemotePath;
			this.progressBar1.Visible = false;
			this.label1.Text = "There is a new " + (this._IsBeta ? "beta " : "") + "version of ZensaLix available, v" + this._Version;
			this.webBrowser1.DocumentText = this._Changes;
			this.button1.Enabled = true;
			this.linkLabel1.Visible = true;
		}

		public void ShowNoUpdate() {
			this.animation.Stop();
			this.progressBar1.Visible = false;
			this.label1.Text = "There is no new updates at this time";
		}

		/// <summary>
		/// In plugin modes, sets the main form's player choice back to None before closing.
		/// </summary>
		private void CloseForm(object sender, EventArgs e) {
			if (this._IsWimp || this._IsWinamp || this._IsiTunes) { this._MainForm.MyMediaPlayer = MainForm.MediaPlayer.None; }
			this.Close();
		}

		private void FormKeyDown(object Sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Escape) {
				this.Close();
			}
			// SuppressKeyPress keeps the arrow key from reaching the focused control; Form clamps
			// Opacity to the range 0 to 1.
			if (e.Alt) {
				if (e.KeyCode == Keys.Up) {
					e.SuppressKeyPress = true;
					this.Opacity += .05;
				}
				else if (e.KeyCode == Keys.Down) {
					e.SuppressKeyPress = true;
					this.Opacity -= .05;
				}
			}
		}

		private void DownloadFileClick(object Sender, EventArgs e) {
			// For _IsWimp nothing is downloaded here; an external page opens instead.
			if (this._IsWimp) {
				this._MainForm.tools.OpenLink("http://www.microsoft.com/downloads/details.aspx?FamilyID=61fab618-43cc-4c1c-b385-7cae06926298&DisplayLang=en");
			}
			else {
				this.linkLabel1.Visible = false;
				this.webBrowser1.Visible = false;
				this.label1.Text = "Initializing download...";
				this.progressBar1.Visible = true;
				this.panel1.Visible = true;
				this.button1.Enabled = false;
				this.DownloadFile();
			}
		}

		/// <summary>
		/// Runs on a background thread, so each label or bar change goes through Invoke. On any
		/// exception the partly written file at _RemotePath is deleted in finally.
		/// </summary>
		private void DownloadFile() {
			this.aThread = new Thread(() => {
				bool HasError = false;
				HttpWebRequest objHttpWebRequest = null;
				HttpWebResponse objHttpWebResponse = null;
				Stream objStream = null;
				FileStream objFileStream = null;
				try {
					MethodInvoker mi = null;
					// Anonymous types are immutable, so x is replaced with a new instance as bytes
					// arrive. The cached delegate captures the variable x, not one instance, so
					// each call shows the latest totals.
					var x = new {
						filesize = (long)0,
						totalbytes = (long)0
					};
					objHttpWebRequest = (HttpWebRequest)WebRequest.Create("https://downloads.example/" + this._FileName);
					objHttpWebResponse = (HttpWebResponse)objHttpWebRequest.GetResponse();
					objStream = objHttpWebResponse.GetResponseStream();
					x = new {
						filesize = objHttpWebResponse.ContentLength,
						totalbytes = (long)0
					};

					objFileStream = File.Create(this._RemotePath);
					// One bar step per tenth of the file: a 10,240-byte file gives an interval of
					// 1,024. An unknown length (-1) or a file under 10 bytes gives 0, so every
					// read reports.
					int interval = (int)(x.filesize / 10);
					int progress = 0, chunk = 0;
					byte[] byteBuffer = new byte[1024];
					int intSize;
					do {
						// Read may return fewer than 1,024 bytes and returns 0 at the end of the
						// stream. That final zero-length write is harmless and ends the loop.
						intSize = objStream.Read(byteBuffer, 0, byteBuffer.Length);
						objFileStream.Write(byteBuffer, 0, intSize);
						x = new {
							filesize = x.filesize,
							totalbytes = x.totalbytes + intSize
						};
						progress += intSize;
						if (progress >= interval) {
							chunk++;
							progress = 0;
							if (mi == null) {
								mi = delegate {
									this.label1.Text = "Downloading: " + this._FileName + " " + Tools.BytesToReadable(x.totalbytes, false, true) + " of " + Tools.BytesToReadable(x.filesize, false, true);
									this.progressBar1.PerformStep();
								};
							}
							this.Invoke((MethodInvoker)mi);
						}
					} while (intSize > 0);
					objStream.Close();
					objFileStream.Close();
					objHttpWebResponse.Close();
					// A last step and label update so the final totals appear even when the last
					// chunk fell short of an interval.
					this.Invoke((MethodInvoker)delegate {
						this.progressBar1.PerformStep();
						this.label1.Text = "Downloading: " + this._FileName + " " + Tools.BytesToReadable(x.totalbytes, false, true) + " of " + Tools.BytesToReadable(x.filesize, false, true);
					});
					MethodInvoker mi2 = null;
					if (mi2 == null) {
						mi2 = delegate {
							this.progressBar1.Visible = false;
							if (this._IsiTunes || this._IsWinamp || this._IsWimp) {
								// The interop file was just fetched and the plugin is already
								// installed, so only a restart is needed.
								if (this._IsWinamp && this._FileName == "Interop.ActiveWinamp.dll" && File.Exists(this._MainForm.WinampRealPath + @"\Plugins\gen_activewa.dll")) {
									this.label1.Text = "Finished downloading plugin, please restart ZensaLix to apply the plugin";
									this.button1.Visible = false;
									this.button3.Visible = true;
								}
								else {
									if (this._IsWinamp && this._FileName == "gen_activewa.dll") {
										bool hasError = false;
										try {
											// The player is closed before regsvr32 registers the
											// DLL silently (/s), then started again from
											// WinampPath.
											IntPtr winampWindow = Win32.FindWindow(this._MainForm.WinampName, null);
											if (!winampWindow.Equals(IntPtr.Zero)) { Win32.SendMessage(winampWindow, WM_SYSCOMMAND, SC_CLOSE, 0); }
											this.label1.Text = "Registering plugin...";
											Process.Start("regsvr32.exe", "/s \"" + this._MainForm.WinampRealPath + @"\Plugins\gen_activewa.dll" + "\"");
											this.label1.Text = "Plugin registered...";
											Process.Start(this._MainForm.WinampPath);
										}
										catch {
											hasError = true;
											this.label1.Text = "Failed registering plugin...";
										}
										// On a registration failure the "Failed registering
										// plugin..." text is left showing and Restart stays
										// hidden.
										if (!hasError) {
											this.label1.Text = "Finished downloading plugin, please restart ZensaLix to apply the plugin";
											this.button1.Visible = false;
											this.button3.Visible = true;
											return;
										}
									}
									else {
										this.label1.Text = "Finished downloading plugin, please restart ZensaLix to apply the plugin";
										this.button1.Visible = false;
										this.button3.Visible = true;
									}
								}
							}
							else {
								this.label1.Text = "Finished downloading update, please restart ZensaLix to apply the update";
								this.button1.Visible = false;
								this.button3.Visible = true;
							}
						};
					}
					this.Invoke((MethodInvoker)mi2);
				}
				catch {
					HasError = true;
					MethodInvoker mi = null;
					if (mi == null) {
						mi = delegate {
							this.progressBar1.Visible = false;
							if (this._IsiTunes || this._IsWinamp || this._IsWimp) {
								this.label1.Text = "There was an error downloading the plugin, please try again later";
							}
							else {
								this.label1.Text = "There was an error downloading the update, please try again later";
							}
						};
					}
					this.Invoke((MethodInvoker)mi);
				}
				finally {
					if (objFileStream != null) { objFileStream.Close(); }
					if (objStream != null) { objStream.Close(); }
					if (objHttpWebResponse != null) { objHttpWebResponse.Close(); }
					// Runs after the success delegate above.
					if (HasError) {
						if (File.Exists(this._RemotePath)) {
							File.Delete(this._RemotePath);
						}
					}
					else {
						// Chains the second _IsWinamp file. After the interop download this points
						// at the plugin DLL, and a new thread starts if it is missing. After the
						// plugin download the file now exists, so the finished message is shown
						// instead.
						if (this._IsWinamp) {
							this._FileName = "gen_activewa.dll";
							this._RemotePath = this._MainForm.WinampRealPath + @"\Plugins\" + this._FileName;
							this.Invoke((MethodInvoker)delegate {
								if (!File.Exists(this._RemotePath)) {
									this.progressBar1.Visible = true;
									this.DownloadFile();
								}
								else {
									this.label1.Text = "Finished downloading plugin, please restart ZensaLix to apply the plugin";
									this.button1.Visible = false;
									this.button3.Visible = true;
								}
							});
						}
					}
				}
			});
			this.aThread.IsBackground = true;
			this.aThread.Start();
		}

		/// <summary>
		/// Aborting the thread leaves the finally block of DownloadFile to close the streams.
		/// </summary>
		private void button2_Click(object sender, EventArgs e) {
			if (this.aThread != null && this.aThread.IsAlive) {
				this.label1.Text = "Canceling download...";
				this.aThread.Abort();
			}
			this.button1.Enabled = true;
			this.Close();
		}

		/// <summary>
		/// Plugin modes only need the program restarted. An update instead builds Update.exe from
		/// Download.GetSource and runs it after the main form has been saved and disposed.
		/// </summary>
		private void RestartSys(object sender, EventArgs e) {
			if (this._IsiTunes || this._IsWinamp || this._IsWimp) {
				this._MainForm.isclosing = true;
				this._MainForm.SaveWindowScreens();
				this._MainForm.serverControl.DisconnectAll(true, this._MainForm.GetQuitMessage());
				this._MainForm.SaveScreenOptions();
				this._MainForm.Dispose();
				Process.Start(this._MainForm.RunDir + @"\ZensaLix.exe");
			}
			else {
				// Removed first so the compiler writes a fresh Update.exe.
				if (File.Exists(this._MainForm.RunDir + @"\Update.exe")) {
					File.Delete(this._MainForm.RunDir + @"\Update.exe");
				}
				var CompilerInfo = new CSharpCodeProvider();
				ICodeCompiler compiler = CompilerInfo.CreateCompiler();
				CompilerParameters compilerparams = new CompilerParameters();
				compilerparams.GenerateExecutable = true;
				compilerparams.OutputAssembly = this._MainForm.RunDir + @"\Update.exe";
				compilerparams.CompilerOptions = "/target:winexe";
				compilerparams.ReferencedAssemblies.Add("mscorlib.dll");
				compilerparams.ReferencedAssemblies.Add("System.dll");
				compilerparams.ReferencedAssemblies.Add("System.Windows.Forms.dll");
				compilerparams.ReferencedAssemblies.Add("System.Drawing.dll");
				compilerparams.ReferencedAssemblies.Add("System.Data.dll");
				CompilerResults results = compiler.CompileAssemblyFromSource(compilerparams, Download.GetSource());

				// Each compiler error is shown. The main form then stays open and running, since
				// nothing has been saved or disposed yet.
				if (results.Errors.Count > 0) {
					foreach (CompilerError CompErr in results.Errors) {
						MessageBox.Show("Line number " + CompErr.Line +
										", Error Number: " + CompErr.ErrorNumber +
										", '" + CompErr.ErrorText + ";" +
										Environment.NewLine);
					}
					MessageBox.Show("Something went wrong, please manually restart ZensaLix");
					return;
				}
				else {
					// Closing flag, window and screen state, server disconnect, then dispose, all
					// before Update.exe starts.
					this._MainForm.isclosing = true;
					this._MainForm.SaveWindowScreens();
					this._MainForm.serverControl.DisconnectAll(true, this._MainForm.GetQuitMessage());
					this._MainForm.SaveScreenOptions();
					this._MainForm.Dispose();
					Process.Start(this._MainForm.RunDir + @"\Update.exe");
				}
			}
		}

		/// <summary>
		/// webBrowser1 and panel1 both fill the same area, so showing the changes hides the status
		/// panel.
		/// </summary>
		private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			this.webBrowser1.Visible = true;
			this.panel1.Visible = false;
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// button3 (Restart) sits at the same spot as button1 (Download) and starts hidden, so the
		/// download code swaps one for the other. button1 starts disabled until a file is offered.
		/// </summary>
		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.webBrowser1 = new System.Windows.Forms.WebBrowser();
			this.panel2 = new System.Windows.Forms.Panel();
			this.button3 = new System.Windows.Forms.Button();
			this.topPanel1 = new TopPanel();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(29, 22);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(140, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Checking for updates...";
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(32, 38);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(422, 23);
			this.progressBar1.TabIndex = 1;
			// 
			// button1
			// 
			this.button1.Enabled = false;
			this.button1.Location = new System.Drawing.Point(3, 5);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 2;
			this.button1.Text = "Download";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.DownloadFileClick);
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(84, 5);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 3;
			this.button2.Text = "Close";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.linkLabel1);
			this.panel1.Controls.Add(this.progressBar1);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 30);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(499, 236);
			this.panel1.TabIndex = 5;
			// 
			// linkLabel1
			// 
			this.linkLabel1.AutoSize = true;
			this.linkLabel1.Location = new System.Drawing.Point(29, 48);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(71, 13);
			this.linkLabel1.TabIndex = 3;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "See Changes";
			this.linkLabel1.Visible = false;
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// webBrowser1
			// 
			this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser1.Location = new System.Drawing.Point(0, 30);
			this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser1.Name = "webBrowser1";
			this.webBrowser1.Size = new System.Drawing.Size(499, 236);
			this.webBrowser1.TabIndex = 2;
			this.webBrowser1.Visible = false;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.button3);
			this.panel2.Controls.Add(this.button2);
			this.panel2.Controls.Add(this.button1);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.Location = new System.Drawing.Point(0, 266);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(499, 30);
			this.panel2.TabIndex = 6;
			// 
			// topPanel1
			// 
			this.topPanel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.topPanel1.Location = new System.Drawing.Point(0, 0);
			this.topPanel1.Name = "topPanel1";
			this.topPanel1.Size = new System.Drawing.Size(499, 30);
			this.topPanel1.TabIndex = 4;
			this.topPanel1.Tag = "ZensaLix Update";
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(3, 5);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(75, 23);
			this.button3.TabIndex = 4;
			this.button3.Text = "Restart";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Visible = false;
			this.button3.Click += new System.EventHandler(this.RestartSys);
			// 
			// UpdateForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(499, 296);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.webBrowser1);
			this.Controls.Add(this.topPanel1);
			this.Controls.Add(this.panel2);
			this.Name = "UpdateForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ZensaLix Update";
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	}
}
