/*
 * Runs the dialog that downloads and installs either an application update or a player plugin
 * file. The constructor stores the flags and version data. FormShown then picks the server file
 * name and the local target (remotePath) for the case, and either shows the offer at once or
 * starts a pulse animation and calls mainForm.Tools.CheckUpdate, whose answer comes back through
 * ShowUpdate or ShowNoUpdate. The download button runs DownloadFile on a background thread, which
 * streams into remotePath, marshals every UI change through Invoke and may chain a second
 * download. button3 then installs the result and restarts or exits the application.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using ZensaLix.GUI.UISettings;
using AdiIRC.Properties;
using AdiIRC.Punk;
using Microsoft.CSharp;
using System.CodeDom.Compiler;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Every public entry point and event handler here runs on the UI thread; only DownloadFile
    /// runs on the worker thread.
    /// </summary>
    public sealed class UpdateForm : Form
    {
        /// <summary>
        /// Pulses progressBar1 while the update check is pending; ShowUpdate and ShowNoUpdate stop
        /// it, and Dispose releases it because it is not in components.
        /// </summary>
        private readonly System.Windows.Forms.Timer animation = new System.Windows.Forms.Timer();
        private readonly bool isAlpha;
        private readonly bool isAuto;
        /// <summary>
        /// Setting any one of these four player flags puts the form in plugin mode; IsUpdate is
        /// true only when all four are false.
        /// </summary>
        private readonly bool isiTunes;
        private readonly bool isMediaMonkey;
        private readonly bool isWimp;
        private readonly bool isWinamp;
        private readonly MainForm mainForm;
        /// <summary>
        /// Written to the skip-version option by Button4Click.
        /// </summary>
        private readonly long numVersion;
        /// <summary>
        /// Not readonly because ShowUpdate replaces it with the value found by the update check.
        /// </summary>
        private bool isBeta;
        /// <summary>
        /// Current pulse increment, cycling 5 to 30 in steps of 5 in Animate.
        /// </summary>
        private int anistep;
        private string changes = string.Empty;
        /// <summary>
        /// Server-relative name that DownloadFile appends to the download base address; FormShown,
        /// ShowUpdate and the chaining in DownloadFile all reassign it.
        /// </summary>
        private string fileName = string.Empty;
        /// <summary>
        /// Keeps the file originally asked for, so after the Update.exe helper is fetched the
        /// second download can switch back to it.
        /// </summary>
        private string orgFileName = string.Empty;
        /// <summary>
        /// Local destination of the download despite its name, either under Options.TmpFolder or
        /// under MainForm.RunDir.
        /// </summary>
        private string remotePath = string.Empty;
        /// <summary>
        /// Replaced by each StartThread, so OnClosing and Button2Click only ever abort the latest
        /// download thread.
        /// </summary>
        private Thread thread;
        private string version = string.Empty;
        /// <summary>
        /// Set by RestartSys when a window of the named player was found and messaged, so the
        /// player is started again after the install.
        /// </summary>
        private bool winampRunning;

        private IContainer components;
        private Label label1;
        private ProgressBar progressBar1;
        private Button button1;
        private Button button2;
        private TopPanel topPanel1;
        private Panel panel1;
        private Panel panel2;
        private WebBrowser webBrowser1;
        private LinkLabel linkLabel1;
        private Button button3;
        private Button button4;

        /// <summary>
        /// orgFileName starts equal to the passed fileName; ShowUpdate may later replace both.
        /// </summary>
        public UpdateForm(MainForm mainForm, bool isMediaMonkey, bool isiTunes, bool isWinamp, bool isWimp, bool isBeta, 
            bool isAuto, bool isAlpha, string version, string changes, string fileName, long numVersion)
        {
            this.isMediaMonkey = isMediaMonkey;
            this.isiTunes = isiTunes;
            this.isWinamp = isWinamp;
            this.isWimp = isWimp;
            this.isBeta = isBeta;
            this.isAuto = isAuto;
            this.mainForm = mainForm;
            this.version = version;
            this.changes = changes;
            this.fileName = fileName;
            this.isAlpha = isAlpha;
            orgFileName = fileName;
            this.numVersion = numVersion;

            // Must run before the text assignments below, because the labels and buttons are
            // created inside InitializeComponent.
            InitializeComponent();
            label1.Text = Language.CheckingForUpdates;
            button1.Text = Language.Download;
            button2.Text = Language.Close;
            button4.Text = Language.SkipThisVersion;
            linkLabel1.Text = Language.SeeChanges;
            
            topPanel1.Tag = @"AdiIRC " + Language.Update;
            button3.Text = Language.Restart;

            Text = @"AdiIRC " + Language.Update;
            // KeyPreview lets FormKeyDown see keys even while a child control such as the browser
            // has focus.
            KeyPreview = true;
            Icon = Resources.AdiIRC4;

            KeyDown += FormKeyDown;
            Shown += FormShown;
            // Copies the main form's TopMost so the dialog is not hidden behind a topmost main
            // window.
            TopMost = this.mainForm.TopMost;
        }

        public bool IsUpdate
        {
            get { return !isMediaMonkey && !isWinamp && !isWimp && !isiTunes; }
        }

        /// <summary>
        /// Callback for a found update: stops the pulse, overwrites the version data, both file
        /// names and remotePath chosen in FormShown, and enables the download button.
        /// </summary>
        public void ShowUpdate(bool uisBeta, string uversion, string uchanges, 
            string uorgFileName, string ufileName, string uremotePath)
        {
            animation.Stop();
            button4.Visible = true;
            isBeta = uisBeta;
            version = uversion;
            changes = uchanges;
            fileName = ufileName;
            orgFileName = uorgFileName;
            remotePath = uremotePath;
            progressBar1.Visible = false;
            label1.Text = string.Format(Language.ThereIsANew0VersionOfAdiIRCAvailableV1, (isBeta ? "beta " : string.Empty), version);
            button1.Enabled = true;
            linkLabel1.Visible = true;
            // The browser stays hidden here; LinkLabel1LinkClicked reveals it.
            webBrowser1.DocumentText = changes;
        }

        /// <summary>
        /// Callback for no update: the download button stays disabled, so only closing is possible.
        /// </summary>
        public void ShowNoUpdate()
        {
            animation.Stop();
            progressBar1.Visible = false;
            label1.Text = Language.ThereIsNoNewUpdatesAtThisTime;
        }

        /// <summary>
        /// Aborts a running download before closing and clears the main form's reference to this
        /// dialog.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (thread != null && thread.IsAlive)
            {
                thread.Abort();
            }
            mainForm.UpdateForm = null;
            base.OnClosing(e);
        }

        /// <summary>
        /// Chooses what to fetch. With isWinamp, the interop library is fetched first if it is
        /// missing from RunDir, and DownloadFile then chains gen_activewa.dll; otherwise only
        /// gen_activewa.dll is fetched. isWimp sets no file here because DownloadFileClick opens a
        /// web page instead of downloading.
        /// </summary>
        private void FormShown(object sender, EventArgs e)
        {
            if (isWinamp)
            {
                if (!File.Exists(MainForm.RunDir + Path.DirectorySeparatorChar + "Interop.ActiveWinamp.dll"))
                {
                    fileName = "Interop.ActiveWinamp.dll";
                    remotePath = Options.TmpFolder + Path.DirectorySeparatorChar + "Interop.ActiveWinamp.dll";
                }
                else
                {
                    fileName = "gen_activewa.dll";
                    remotePath = Options.TmpFolder + Path.DirectorySeparatorChar + "gen_activewa.dll";
                }
            }
            else if (isiTunes)
            {
                fileName = "Interop.iTunesLib.dll";
                remotePath = Options.TmpFolder + Path.DirectorySeparatorChar + "Interop.iTunesLib.dll";
            }
            else if (!isWimp && isMediaMonkey)
            {
                fileName = "Interop.SongsDB.dll";
                remotePath = Options.TmpFolder + Path.DirectorySeparatorChar + "Interop.SongsDB.dll";
            }

            if (isiTunes || isWinamp || isWimp || isMediaMonkey)
            {
                progressBar1.Visible = false;
                button4.Visible = false;
                button1.Enabled = true;
                Text = Language.PluginDownload;
                topPanel1.Tag = Language.PluginDownload;
                label1.Text = string.Format(Language.InOrderToUseThe0NowPlaying, version);
            }
            else
            {
                // With HazAccess the update file keeps the name from the constructor and is
                // written straight to upp.exe in RunDir. Without it, Update.exe is fetched into
                // the temp folder first, and DownloadFile's finally block then fetches orgFileName
                // into temp upp.exe.
                if (mainForm.HazAccess)
                {
                    remotePath = MainForm.RunDir + Path.DirectorySeparatorChar + "upp.exe";
                }
                else
                {
                    fileName = "Update.exe";
                    remotePath = Options.TmpFolder + Path.DirectorySeparatorChar + "Update.exe";
                }

                // The alpha page loads into the still hidden browser; the link shows it.
                if (isAlpha)
                {

                    progressBar1.Visible = false;
                    button1.Enabled = true;
                    linkLabel1.Visible = true;
                    webBrowser1.Visible = false;
                    webBrowser1.Url = new Uri("http://www.updates.example/NEWALPHA.php");
                    label1.Text = Language.DownloadLatestAlphabuild;
                }
                else if (isAuto)
                {
                    button4.Visible = true;
                    progressBar1.Visible = false;
                    label1.Text = string.Format(Language.ThereIsANew0VersionOfAdiIRCAvailableV1, (isBeta ? "beta " : string.Empty), version);
                    webBrowser1.DocumentText = changes;
                    button1.Enabled = true;
                    linkLabel1.Visible = true;
                }
                else
                {
                    // Pulses every 500 ms until the check answers; Tick is attached only here,
                    // once per show.
                    animation.Interval = 500;
                    animation.Enabled = true;
                    animation.Tick += Animate;
                    animation.Start();
                    mainForm.Tools.CheckUpdate();
                }
            }
        }

        /// <summary>
        /// anistep grows 5, 10, 15, 20, 25, 30 and each value is added to the bar. With the default
        /// 0..100 range the bar reads 5, 15, 30, 50, 75, then clamps at 100; the next tick finds
        /// anistep at 30, drops the bar by 100 to its minimum, resets anistep and starts again at
        /// 5.
        /// </summary>
        private void Animate(object sender, EventArgs e)
        {
            if (anistep >= 30)
            {
                progressBar1.Increment(-100);
                anistep = 0;
            }
            anistep += 5;
            progressBar1.Increment(anistep);
        }

        /// <summary>
        /// Escape closes the dialog; Alt+Up and Alt+Down change opacity by 0.05, and
        /// SuppressKeyPress keeps those keys from reaching the focused control.
        /// </summary>
        private void FormKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
            else if (e.Alt && e.KeyCode == Keys.Up)
            {
                e.SuppressKeyPress = true;
                Opacity += 0.05;
            }
            else if (e.Alt && e.KeyCode == Keys.Down)
            {
                e.SuppressKeyPress = true;
                Opacity -= 0.05;
            }
        }

        /// <summary>
        /// isWimp only opens an external page. Every other case hides the changes view, re-shows
        /// panel1 in case the browser had replaced it, and disables button1 so a second click
        /// cannot start a parallel thread.
        /// </summary>
        private void DownloadFileClick(object sender, EventArgs e)
        {
            if (isWimp)
            {
                Tools.OpenLink(@"http://www.microsoft.com/downloads/details.aspx?FamilyID=61fab618-43cc-4c1c-b385-7cae06926298&DisplayLang=en");
            }
            else
            {
                linkLabel1.Visible = false;
                webBrowser1.Visible = false;
                label1.Text = Language.InitializingDownload;
                progressBar1.Visible = true;
                panel1.Visible = true;
                button1.Enabled = false;
                StartThread();
            }
        }

        /// <summary>
        /// IsBackground keeps an unfinished download from holding the process open after the main
        /// form exits.
        /// </summary>
        private void StartThread()
        {
            thread = new Thread(DownloadFile) {IsBackground = true, Name = "Download"};
            thread.Start();
        }

        /// <summary>
        /// Worker-thread body: every control access goes through Invoke. Any exception sets
        /// cancled, which makes finally delete the partial file; a successful run may instead start
        /// the next download from finally.
        /// </summary>
        private void DownloadFile()
        {
            var cancled = false;
            HttpWebResponse response = null;
            Stream stream = null;
            FileStream localStream = null;
            try
            {
                // delete file
                if (File.Exists(remotePath))
                {
                    try
                    {
                        File.Delete(remotePath);
                    }
                    catch (Exception ex)
                    {
                        Tools.SDebug(string.Format(@"DownloadFile: could not delete {0} {1} ", remotePath, ex.Message));
                    }
                }
                Invoke(new MethodInvoker(() => progressBar1.Value = 0));

                // Download the file
                var request = (HttpWebRequest) WebRequest.Create(@"https://www.updates.example/" + fileName);
                response = (HttpWebResponse) request.GetResponse();
                stream = response.GetResponseStream();

                var filesize = response.ContentLength;
                localStream = File.Create(remotePath);
                // Progress fires roughly every tenth of ContentLength. For example, 2,000,000
                // bytes give steps = 200,000, so about ten updates with PerformStep. An unknown
                // length of -1 divides to 0, so progress fires after every read.
                var steps = (int)(filesize / 10);
                var step = 0;
                var buffer = new byte[1024];
                long totalbytes = 0;
                while (true)
                {
                    // Read returns 0 at the end of the stream; that final zero-length write and
                    // progress check are harmless, and the loop breaks only after them.
                    var bytesSize = stream.Read(buffer, 0, buffer.Length);
                    localStream.Write(buffer, 0, bytesSize);
                    totalbytes += bytesSize;
                    step += bytesSize;
                    if (step >= steps)
                    {
                        step = 0;
                        // The UI delegate captures this per-iteration copy instead of the running
                        // total.
                        var totalbytes1 = totalbytes;
                        Invoke(new MethodInvoker(() =>
                                                     {
                                                         label1.Text = string.Format(Language.Downloading01Of2, fileName, Tools.BytesToReadable(totalbytes1, false, true), Tools.BytesToReadable(filesize, false, true));
                                                         progressBar1.PerformStep();
                                                     }));
                    }
                    if (bytesSize <= 0)
                    {
                        break;
                    }
                }
                stream.Close();
                localStream.Close();
                response.Close();

                // All done
                Invoke(new MethodInvoker(() =>
                {
                    progressBar1.PerformStep();
                    label1.Text = string.Format(Language.Downloading01Of2, fileName, Tools.BytesToReadable(totalbytes, false, true), Tools.BytesToReadable(filesize, false, true));
                }));

                // Chooses the finish state. For Interop.ActiveWinamp.dll, button3 appears only if
                // gen_activewa.dll is already in the player's Plugins folder; otherwise finally
                // chains that download and its run shows the button.
                Invoke(new MethodInvoker(() =>
                {
                    progressBar1.Visible = false;
                    if (isiTunes || isWinamp || isWimp)
                    {
                        if (isWinamp && fileName == "Interop.ActiveWinamp.dll")
                        {
                            if (File.Exists(Options.WinampRealPath + Path.DirectorySeparatorChar + "Plugins" + Path.DirectorySeparatorChar + "gen_activewa.dll"))
                            {
                                label1.Text = Language.FinishedDownloadingPlugin;
                                button1.Visible = false;
                                if (!mainForm.HazAccess)
                                {
                                    Tools.AddShieldToButton(button3);
                                }
                                button3.Visible = true;
                            }
                        }
                        else if (isWinamp && fileName == "gen_activewa.dll")
                        {
                            label1.Text = Language.FinishedDownloadingPlugin;
                            button1.Visible = false;
                            if (!mainForm.HazAccess || !Tools.IsAdmin())
                            {
                                Tools.AddShieldToButton(button3);
                            }
                            button3.Visible = true;
                        }
                        else
                        {
                            label1.Text = Language.FinishedDownloadingPlugin;
                            button1.Visible = false;
                            if (!mainForm.HazAccess)
                            {
                                Tools.AddShieldToButton(button3);
                            }
                            button3.Visible = true;
                        }
                    }
                    else
                    {
                        // After the Update.exe helper, no button is shown yet, because finally
                        // immediately starts the second download and that run shows Install.
                        if (fileName != "Update.exe")
                        {
                            label1.Text = Language.FinishedDownloadingUpdate;
                            button1.Visible = false;
                            if (!mainForm.HazAccess)
                            {
                                Tools.AddShieldToButton(button3);
                            }
                            button3.Text = Language.Install;
                            button3.Visible = true;
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                Tools.SDebug(@"DownloadFile: " + ex.Message);
                cancled = true;
                if (!IsDisposed && !Disposing)
                {
                    Invoke(new MethodInvoker(() =>
                    {
                        progressBar1.Visible = false;
                        if (isiTunes || isWinamp || isWimp || isMediaMonkey)
                        {
                            label1.Text = Language.ThereWasAnErrorDownloadingThePlugin;
                        }
                        else
                        {
                            label1.Text = Language.ThereWasAnErrorDownloadingTheUpdate + Environment.NewLine + Environment.NewLine + ex.Message;
                        }
                    }));
                }
            }
            finally
            {
                if (localStream != null)
                {
                    localStream.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
                if (response != null)
                {
                    response.Close();
                }

                // Removes the partial file so that later File.Exists checks in FormShown and
                // RestartSys do not treat it as complete.
                if (cancled)
                {
                    if (File.Exists(remotePath))
                    {
                        try
                        {
                            File.Delete(remotePath);
                        }
                        catch (Exception ex)
                        {
                            Tools.SDebug(string.Format(@"DownloadFile: could not delete {0} {1} ", remotePath, ex.Message));
                        }
                    }
                }
                else
                {
                    // continue
                    if (isWinamp)
                    {
                        if (fileName == "Interop.ActiveWinamp.dll")
                        {
                            if (!File.Exists(Options.WinampRealPath + Path.DirectorySeparatorChar + "Plugins" + Path.DirectorySeparatorChar + "gen_activewa.dll"))
                            {
                                fileName = "gen_activewa.dll";
                                remotePath = Options.TmpFolder + Path.DirectorySeparatorChar + "gen_activewa.dll";
                                Invoke(new MethodInvoker(() => progressBar1.Visible = true));
                                StartThread();
                            }
                        }
                    }
                    else if (!mainForm.HazAccess && fileName == "Update.exe")
                    {
                        fileName = orgFileName;
                        remotePath = Options.TmpFolder + Path.DirectorySeparatorChar + "upp.exe";
                        Invoke(new MethodInvoker(() =>
                                                     {
                                                         progressBar1.Visible = true;
                                                         StartThread();
                                                     }));
                    }
                }
            }
        }

        /// <summary>
        /// Aborts a running download and closes; OnClosing checks the thread again, which finds it
        /// finished or aborting.
        /// </summary>
        private void Button2Click(object sender, EventArgs e)
        {
            if (thread != null && thread.IsAlive)
            {
                label1.Text = Language.CancelingDownload;
                thread.Abort();
            }
            button1.Enabled = true;
            Close();
        }

        /// <summary>
        /// Installs what was downloaded. In plugin mode it first messages the player window, if
        /// found, and remembers to restart the player. Without access, or for gen_activewa.dll
        /// without admin rights, it compiles a helper and runs it elevated; otherwise it moves the
        /// files itself. Both paths end in RestartAdiIrc.
        /// </summary>
        private void RestartSys(object sender, EventArgs e)
        {
            if (isiTunes || isWinamp || isWimp || isMediaMonkey)
            {
                if (isWinamp)
                {
                    var hwnd = NativeMethods.FindWindow(Options.WinampName, null);
                    if (!hwnd.Equals(IntPtr.Zero))
                    {
                        winampRunning = true;
                        NativeMethods.SendMessage(hwnd, 274, 61536, 0);
                    }
                }
                
                if (!mainForm.HazAccess || String.Compare(fileName, "gen_activewa.dll", true) == 0 && !Tools.IsAdmin())
                {
                    // Removes a previous helper before compiling a new one to the same path.
                    if (File.Exists(Options.TmpFolder + Path.DirectorySeparatorChar + "InstallPlugin.exe"))
                    {
                        File.Delete(Options.TmpFolder + Path.DirectorySeparatorChar + "InstallPlugin.exe");
                    }

                    // Builds a windowed executable from Download.GetPluginSource, referencing only
                    // System.dll.
                    var aCodeProvider = new CSharpCodeProvider();
                    var aParameters = new CompilerParameters {
                        GenerateExecutable = true,
                        OutputAssembly = Options.TmpFolder + Path.DirectorySeparatorChar + "InstallPlugin.Exe",
                        CompilerOptions = "/target:winexe"
                    };
                    aParameters.ReferencedAssemblies.Add("System.dll");
                    var results = aCodeProvider.CompileAssemblyFromSource(aParameters, new[] { Download.GetPluginSource() });

                    // Each compiler error gets its own message box, followed by one summary box;
                    // nothing is launched.
                    if (results.Errors.Count > 0)
                    {
                        foreach (CompilerError er in results.Errors)
                        {
                            RtlAwareMessageBox.Show("Line number " + er.Line + ", Error Number: " + er.ErrorNumber + ", '" + er.ErrorText + ";" + Environment.NewLine, "Error", 
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        RtlAwareMessageBox.Show(Language.SomethingWentWrongInstallingThePlugin, Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        // The runas verb requests elevation, which only works with
                        // UseShellExecute; the helper receives RunDir and TmpFolder separated by "
                        // | ".
                        var startInfo = new ProcessStartInfo
                        {
                            WorkingDirectory = Options.TmpFolder,
                            FileName = Options.TmpFolder + Path.DirectorySeparatorChar + "InstallPlugin.Exe",
                            Arguments = MainForm.RunDir + " | " + Options.TmpFolder,
                            UseShellExecute = true,
                            Verb = "runas"
                        };
                        try
                        {
                            var proc = Process.Start(startInfo);
                            // Waits at most 10 seconds; the restart proceeds even if the helper is
                            // still running.
                            proc.WaitForExit(10000);

                            //Start Winamp if it was running
                            if (winampRunning && File.Exists(Options.WinampPath))
                            {
                                Process.Start(Options.WinampPath);
                            }

                            mainForm.RestartAdiIrc(string.Empty);
                        }
                        catch (Exception ex)
                        {
                            Tools.SDebug(@"Plugin install error: " + ex.Message);
                            label1.Text = ex.Message;
                        }
                    }
                }
                else
                {
                    // need to move files to correct locations
                    if (String.Compare(fileName, "gen_activewa.dll", true) == 0)
                    {
                        if (File.Exists(Options.TmpFolder + Path.DirectorySeparatorChar + "Interop.ActiveWinamp.dll"))
                        {
                            // move interop
                            File.Move(Options.TmpFolder + Path.DirectorySeparatorChar + "Interop.ActiveWinamp.dll", MainForm.RunDir + Path.DirectorySeparatorChar + "Interop.ActiveWinamp.dll");
                        }
                        if (File.Exists(Options.TmpFolder + Path.DirectorySeparatorChar + "gen_activewa.dll"))
                        {
                            try
                            {
                                File.Move(Options.TmpFolder + Path.DirectorySeparatorChar + "gen_activewa.dll", Options.WinampRealPath + Path.DirectorySeparatorChar + "Plugins" + Path.DirectorySeparatorChar + "gen_activewa.dll");
                                Process.Start("regsvr32.exe", "/s \"" + Options.WinampRealPath + Path.DirectorySeparatorChar + "Plugins" + Path.DirectorySeparatorChar + "gen_activewa.dll" + "\"");
                            }
                            catch (Exception ex)
                            {
                                RtlAwareMessageBox.Show(Language.SomethingWentWrongInstallingThePlugin, Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                Tools.SDebug(@"Plugin install error: " + ex.Message);
                            }
                        }
                    }
                    else if (File.Exists(Options.TmpFolder + Path.DirectorySeparatorChar + fileName))
                    {
                        // move single plugin file
                        try
                        {
                            File.Move(Options.TmpFolder + Path.DirectorySeparatorChar + fileName, MainForm.RunDir + Path.DirectorySeparatorChar + fileName);
                        }
                        catch (Exception ex)
                        {
                            RtlAwareMessageBox.Show(Language.SomethingWentWrongInstallingThePlugin, Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            Tools.SDebug(@"Plugin install error: " + ex.Message);
                        }
                    }

                    //Start Winamp if it was running
                    if (winampRunning && File.Exists(Options.WinampPath))
                    {
                        Process.Start(Options.WinampPath);
                    }

                    mainForm.RestartAdiIrc(string.Empty);
                }
            }
            else
            {
                // Update mode: with access, upp.exe already sits in RunDir and its name is passed
                // to RestartAdiIrc. Without access, the temp Update.exe is started with RunDir as
                // its argument, and the application flags itself as closing and exits.
                if (mainForm.HazAccess)
                {
                    if (File.Exists(MainForm.RunDir + Path.DirectorySeparatorChar + "upp.exe"))
                    {
                        mainForm.RestartAdiIrc(@"upp.exe");
                    }
                }
                else if (File.Exists(Options.TmpFolder + Path.DirectorySeparatorChar + "Update.Exe"))
                {
                    Process.Start(Options.TmpFolder + Path.DirectorySeparatorChar + "Update.exe", MainForm.RunDir);
                    MainForm.Isclosing = true;
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// panel1 and webBrowser1 both fill the area under topPanel1, so hiding panel1 reveals the
        /// changes view.
        /// </summary>
        private void LinkLabel1LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            webBrowser1.Visible = true;
            panel1.Visible = false;
        }

        /// <summary>
        /// Stores numVersion both in the options and in memory, so this version is no longer
        /// offered, then closes.
        /// </summary>
        private void Button4Click(object sender, EventArgs e)
        {
            Options.ToggleOption("CONF_skipthisversion", numVersion.ToString(), string.Empty, string.Empty);
            Options.SkipThisVersion = numVersion;
            Close();
        }

        /// <summary>
        /// The timer is disposed separately because it was never added to components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (animation != null)
                {
                    animation.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// button1 and button3 share the same position; button3 stays hidden until a download
        /// finishes, and DownloadFile then hides button1. button1 starts disabled until an offer is
        /// shown.
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new Label();
            progressBar1 = new ProgressBar();
            button1 = new Button();
            button2 = new Button();
            panel1 = new Panel();
            linkLabel1 = new LinkLabel();
            webBrowser1 = new WebBrowser();
            panel2 = new Panel();
            button3 = new Button();
            button4 = new Button();
            topPanel1 = new TopPanel();
            panel1.SuspendLayout();
            panel2.SuspendLayout();
            SuspendLayout();
            // label1
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label1.Location = new Point(29, 22);
            label1.Name = "label1";
            label1.Size = new Size(0, 13);
            label1.TabIndex = 0;
            // progressBar1
            progressBar1.Location = new Point(32, 38);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new Size(422, 23);
            progressBar1.TabIndex = 1;
            // button1
            button1.Enabled = false;
            button1.Location = new Point(3, 5);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 2;
            button1.UseVisualStyleBackColor = true;
            button1.Click += DownloadFileClick;
            // button2
            button2.Location = new Point(84, 5);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 3;
            button2.UseVisualStyleBackColor = true;
            button2.Click += Button2Click;
            // panel1
            panel1.Controls.Add(linkLabel1);
            panel1.Controls.Add(progressBar1);
            panel1.Controls.Add(label1);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new Point(0, 30);
            panel1.Name = "panel1";
            panel1.Size = new Size(499, 236);
            panel1.TabIndex = 5;
            // linkLabel1
            linkLabel1.AutoSize = true;
            linkLabel1.Location = new Point(29, 48);
            linkLabel1.Name = "linkLabel1";
            linkLabel1.Size = new Size(0, 13);
            linkLabel1.TabIndex = 3;
            linkLabel1.TabStop = true;
            linkLabel1.Visible = false;
            linkLabel1.LinkClicked += LinkLabel1LinkClicked;
            // webBrowser1
            webBrowser1.Dock = DockStyle.Fill;
            webBrowser1.Location = new Point(0, 30);
            webBrowser1.MinimumSize = new Size(20, 20);
            webBrowser1.Name = "webBrowser1";
            webBrowser1.Size = new Size(499, 236);
            webBrowser1.TabIndex = 2;
            webBrowser1.Visible = false;
            // panel2
            panel2.Controls.Add(button4);
            panel2.Controls.Add(button3);
            panel2.Controls.Add(button2);
            panel2.Controls.Add(button1);
            panel2.Dock = DockStyle.Bottom;
            panel2.Location = new Point(0, 266);
            panel2.Name = "panel2";
            panel2.Size = new Size(499, 30);
            panel2.TabIndex = 6;
            // button3
            button3.Location = new Point(3, 5);
            button3.Name = "button3";
            button3.Size = new Size(75, 23);
            button3.TabIndex = 4;
            button3.UseVisualStyleBackColor = true;
            button3.Visible = false;
            button3.Click += RestartSys;
            // button4
            button4.Location = new Point(165, 5);
            button4.Name = "button4";
            button4.Size = new Size(98, 23);
            button4.TabIndex = 5;
            button4.UseVisualStyleBackColor = true;
            button4.Visible = false;
            button4.Click += Button4Click;
            // topPanel1
            topPanel1.Dock = DockStyle.Top;
            topPanel1.Location = new Point(0, 0);
            topPanel1.Name = "topPanel1";
            topPanel1.Size = new Size(499, 30);
            topPanel1.TabIndex = 4;
            // UpdateForm
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(499, 296);
            Controls.Add(panel1);
            Controls.Add(webBrowser1);
            Controls.Add(topPanel1);
            Controls.Add(panel2);
            Name = "UpdateForm";
            StartPosition = FormStartPosition.CenterParent;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            panel2.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
