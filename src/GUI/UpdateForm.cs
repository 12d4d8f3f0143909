/*
 * Shows the update window and carries out one of several download-and-install jobs: a self-update,
 * spell-check or player plugins, dictionaries, or a zipped plugin. The constructor or ShowUpdate
 * fills an ordered list of files to fetch, and FormShown picks the target folder and adds any
 * missing dependency files. The download button starts a background thread that fetches the first
 * file, removes it from the list and starts a new thread for the next, so files arrive strictly
 * one after another. Every UI change from those threads goes through SafeInvoke. Once the list is
 * empty, button3 is shown and RestartSys installs the files or hands off to the update program.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.MediaPlayers;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.Utils;
using Microsoft.CSharp;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Dialog whose layout and final action depend on the UpdateType given at construction; that
    /// value never changes for the life of the form.
    /// </summary>
    internal sealed class UpdateForm : DarkModeForm
    {
        /// <summary>
        /// Chooses the remote folder, the dependency files added in FormShown and the install path
        /// taken in RestartSys; everything except Update, Dictionary and Plugin shares the generic
        /// plugin-install path.
        /// </summary>
        internal enum UpdateType
        {
            Update,
            Winamp,
            Itunes,
            MediaMoneky,
            SpellCheck,
            Dictionary,
            Plugin,
        }

        private delegate void InvokeHandler();

        /// <summary>
        /// Raised from DownloadFile's finally block after every file attempt, on the UI thread,
        /// whether it succeeded or failed.
        /// </summary>
        internal event EventHandler DownloadFinished;

        internal TopPanel TopPanel { get { return topPanel1; } }

        /// <summary>
        /// True only for the self-update job, as opposed to plugin and dictionary downloads.
        /// </summary>
        internal bool IsUpdate { get { return updateType == UpdateType.Update; } }

        internal bool SetFocus { set { focus = value; } }

        /// <summary>
        /// When SetFocus was given true, the window appears without taking activation from the
        /// current window.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get 
            { 
                return focus;
            }
        }
      

        /// <summary>
        /// Local name of the update program, downloaded beside upp.exe into the temp folder when
        /// the run folder is not writable.
        /// </summary>
        private const string UpdateFile = "Update48.exe";
        private readonly UpdateType updateType;
        private readonly bool isAuto;
        private readonly System.Windows.Forms.Timer animation = new System.Windows.Forms.Timer();
        /// <summary>
        /// Unix time of the offered release; the same value is turned into the changelog date and
        /// stored as the skipped version.
        /// </summary>
        private long numVersion;
        private string changes;
        private bool isBeta;
        private string version;
        /// <summary>
        /// Cumulative step for the marquee animation, running from 0 to 30 in steps of 5.
        /// </summary>
        private int anistep;
        /// <summary>
        /// Always the most recently started download thread, because each finished file replaces it
        /// with a new thread for the next file.
        /// </summary>
        private Thread thread;
        /// <summary>
        /// Key is the local file name and value is the remote name; index 0 is always the file
        /// being downloaded next.
        /// </summary>
        private readonly OrderedDictionary fileNames = new OrderedDictionary();
        /// <summary>
        /// Local names of the files already fetched, in download order; RestartSys installs from
        /// this list.
        /// </summary>
        private readonly List<string> downloadedFiles = new List<string>();
        /// <summary>
        /// Folder that downloads are written to; FormShown sets it before any download can start.
        /// </summary>
        private string remotePath = string.Empty;
        /// <summary>
        /// Set when a running player window was closed before install, so the player can be
        /// relaunched afterwards.
        /// </summary>
        private bool winampRunning;
        private bool focus;

        private IContainer components;
        private ProgressBar progressBar1;
        private CustomButton button1;
        private CustomButton button2;
        private TopPanel topPanel1;
        private Panel panel1;
        private Panel panel2;
        private CustomRichTextBox customRichTextBox;
        private LinkLabel linkLabel1;
        private Label label1;
        private CustomButton button3;
        private CustomButton button4;
        private CustomCheckBox checkBox1;
        private CustomRichTextBox richTextBox;

        internal UpdateForm(UpdateType updateType, bool isBeta, bool isAuto, string version, string changes, string fileName, IList<string> fileNames, long numVersion)
        {
            this.updateType = updateType;
            this.isBeta = isBeta;
            this.isAuto = isAuto;
            this.version = version;
            this.changes = changes;
            this.numVersion = numVersion;

            // OrderedDictionary.Add throws on a duplicate key, so a list that names the same file
            // twice fails here.
            for (int i = 0; i < fileNames.Count; i++)
                this.fileNames.Add(fileNames[i], fileNames[i]);

            // A separate update file is stored locally as upp.exe whatever its remote name, e.g.
            // remote "v123.exe" is kept under the key "upp.exe".
            if (!string.IsNullOrEmpty(fileName))
            {
                //for updates with seperate upp.exe downloads
                if (this.fileNames.Contains("upp.exe"))
                {
                    // Removing first keeps the following Add from throwing when upp.exe was
                    // already listed.
                    this.fileNames.Remove("upp.exe");
                }
                this.fileNames.Add("upp.exe", fileName);
                // Without write access the update cannot replace the running files directly, so
                // the helper program is fetched as well and later launched from the temp folder.
                if (!Program.HasWriteAccess && !this.fileNames.Contains(UpdateFile)) this.fileNames.Add(UpdateFile, UpdateFile);
            }
            InitializeComponent();

            // The status box is read-only. These handlers keep its caret hidden and its height
            // matched to its text.
            richTextBox.Cursor = Cursors.Arrow;
            richTextBox.TextChanged += RichTextBoxOnRichTextChanged;
            richTextBox.GotFocus += RichTextBoxOnGotFocus;
            richTextBox.Click += RichTextBoxOnGotFocus;
            richTextBox.UseControlBackColor = true;
            customRichTextBox.Visible = false;
            customRichTextBox.DetectUrls = false;
            Shown += OnShown;
            StartPosition = FormStartPosition.CenterScreen;

            checkBox1.Text = Language.NotifyYouAreUpdating;
            richTextBox.Text = Language.CheckingForUpdates;
            button1.Text = Language.Download;
            button2.Text = Language.Close;
            button4.Text = Language.SkipThisVersion;
            linkLabel1.Text = Language.SeeChanges;
            label1.Text = Language.ToDisableBetaUpdates;
            label1.Visible = true;
            // topPanel1 takes its caption from Tag, which the plugin and dictionary modes
            // overwrite in FormShown.
            topPanel1.Tag = string.Format("{0} {1}", Constants.AppName, Language.CheckForUpdates);
            button3.Text = Language.Restart;
            Text = string.Format("{0} {1}", Constants.AppName, Language.CheckForUpdates) + (updateType == UpdateType.Update ? " - " + Constants.FullVersion : string.Empty);
            KeyPreview = true;
            KeyDown += GlobalKeyDown.Down;
            Icon = Icons.MainIcon;
            Shown += FormShown;

            SetDarkModeColors();

            // prevent disposed exceptions if we run setshowupdatedesktop
            if (!Options.Options.UpdateDesktop) Owner = Options.Options.MainForm;
        }

        /// <summary>
        /// Fills the form with an offered update after a manual check. It stops the marquee started
        /// in FormShown, replaces the version data given at construction and re-registers the
        /// update file under the upp.exe key, exactly as the constructor does.
        /// </summary>
        internal void ShowUpdate(bool uisBeta, string uversion, string uchanges, string uorgFileName, long numVersion)
        {
            animation.Stop();
            button4.Visible = true;
            isBeta = uisBeta;
            version = uversion;
            changes = uchanges;
            this.numVersion = numVersion;

            if (!string.IsNullOrEmpty(uorgFileName))
            {
                if (fileNames.Contains("upp.exe"))
                {
                    fileNames.Remove("upp.exe");
                }
                fileNames.Add("upp.exe", uorgFileName);
                if (!Program.HasWriteAccess && !fileNames.Contains(UpdateFile)) fileNames.Add(UpdateFile, UpdateFile);
            }
            progressBar1.Visible = false;
            richTextBox.Text = string.Format(Language.ThereIsANew0VersionOfZensaLixAvailableV1, isBeta ? "beta " : string.Empty, version);
            button1.Enabled = true;
            linkLabel1.Visible = true;
            // Only prepares the hidden changelog box; it becomes visible when the See Changes link
            // is clicked.
            StripHtml(changes);
        }

        /// <summary>
        /// Turns the HTML changelog into plain text. Links are reduced to their text first.
        /// Original line breaks are then dropped, so only &lt;br&gt; tags produce new lines, and
        /// the head up to &lt;body&gt; is cut away. Paired spaces are collapsed once, so four
        /// spaces become two.
        /// </summary>
        private void StripHtml(string input)
        {
            input = ZensaLix.Utils.Strings.HtmlDecode(input);
            input = Regex.Replace(Regex.Replace(input, "<a.*?>(.*?)</a>", "$1").Replace(Environment.NewLine, string.Empty)
                                                           .Replace("<br>", Environment.NewLine)
                                                           .Replace("<br />", Environment.NewLine)
                                                           .Replace("<b>", string.Empty)
                                                           .Replace("</b>", string.Empty)
                                                           .Replace("<strike>", string.Empty)
                                                           .Replace("</strike>", string.Empty)
                                                           .Replace("</body>", string.Empty)
                                                           .Replace("</html>", string.Empty)
                                                           .Replace("\t", string.Empty),
                                                 "<html>.*?<body>",
                                                 string.Empty).Replace("  ", " ");
            customRichTextBox.Text = input;
            // Selecting all text applies the 5-pixel indents to every paragraph; the selection is
            // then cleared and its highlight colour reset to the box background.
            customRichTextBox.SelectAll();
            customRichTextBox.SelectionIndent += 5;
            customRichTextBox.SelectionRightIndent += 5;
            customRichTextBox.SelectionLength = 0;
            customRichTextBox.SelectionBackColor = customRichTextBox.BackColor;
        }

        /// <summary>
        /// Ends the checking animation and reports that no update exists; the download button stays
        /// disabled.
        /// </summary>
        internal void ShowNoUpdate()
        {
            animation.Stop();
            progressBar1.Visible = false;
            richTextBox.Text = Language.ThereAreNoNewUpdatesAtThisTime;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Stops any download still running and clears the main form's reference, so a later
            // check creates a new UpdateForm.
            if (thread != null && thread.IsAlive) thread.Abort();
            ZensaLix.Options.Options.MainForm.UpdateForm = null;
            base.OnClosing(e);
        }
        
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The configured Ctrl+D shortcut toggles desktop mode here and is kept from reaching
            // the controls.
            if (ZensaLix.Options.Shortcuts.GlobalShortcuts.ContainsKey(ZensaLix.Options.Shortcuts.GlobalShortcutsEnum.CtrlD) 
                && ZensaLix.Options.Shortcuts.GlobalShortcuts[ZensaLix.Options.Shortcuts.GlobalShortcutsEnum.CtrlD] == e.KeyData)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                ToggleDesktop();
            }
            base.OnKeyDown(e);
        }

        private void OnShown(object sender, EventArgs e)
        {
            NativeMethods.HideCaret(richTextBox.Handle);
        }

        private void RichTextBoxOnGotFocus(object sender, EventArgs e)
        {
            NativeMethods.HideCaret(richTextBox.Handle);
        }

        private void RichTextBoxOnRichTextChanged(object sender, EventArgs e)
        {
            // Grows or shrinks the status box to fit its text after each change, since messages
            // range from one line to several.
            richTextBox.Height = richTextBox.ContentHeight;
            NativeMethods.HideCaret(richTextBox.Handle);
        }

        /// <summary>
        /// Runs once when the form is first shown. The first switch picks the download folder and
        /// adds any dependency files that are not yet installed. The second switch sets the texts
        /// and buttons for each job, and for Dictionary it starts the download at once.
        /// </summary>
        private void FormShown(object sender, EventArgs e)
        {
            TopMost = ZensaLix.Utils.Strings.CheckTopMost(Options.Options.MainForm);

            switch (updateType)
            {
                case UpdateType.Plugin:
                    remotePath = Options.Options.TmpFolder;
                    break;
                case UpdateType.Dictionary:
                    remotePath = Files.Combine(Program.ConfDir, "Dict");
                    break;
                case UpdateType.SpellCheck:

                    // Only missing spell-check libraries are queued; IntPtr.Size of 8 means a
                    // 64-bit process, which selects the x64 native DLL.
                    if (!File.Exists(Files.Combine(MainForm.RunDir, "NHunspell.dll"))) fileNames.Add("NHunspell.dll", "NHunspell.dll");
                    if (!File.Exists(Files.Combine(MainForm.RunDir, IntPtr.Size == 8 ? "Hunspellx64.dll" : "Hunspellx86.dll"))) fileNames.Add(IntPtr.Size == 8 ? "Hunspellx64.dll" : "Hunspellx86.dll", IntPtr.Size == 8 ? "Hunspellx64.dll" : "Hunspellx86.dll");
                    remotePath = Options.Options.TmpFolder;
                    break;

                case UpdateType.Winamp:
                    // Each file is checked in the folder it is installed to: the interop DLL in
                    // the run folder, and gen_activewa.dll in the player's Plugins folder.
                    if (!File.Exists(Files.Combine(MainForm.RunDir, "Interop.ActiveWinamp.dll"))) fileNames.Add("Interop.ActiveWinamp.dll", "Interop.ActiveWinamp.dll");

                    Tools.SDebug("InstallPlugin: Winamp folder is " + NowPlaying.GetWinampFolder());
                    if (!File.Exists(Files.Combine(NowPlaying.GetWinampFolder(), "Plugins", "gen_activewa.dll"))) fileNames.Add("gen_activewa.dll", "gen_activewa.dll");
                    remotePath = Options.Options.TmpFolder;
                    break;

                case UpdateType.Itunes:
                    // These interop files are always queued, with no check for an existing copy.
                    fileNames.Add("Interop.iTunesLib.dll", "Interop.iTunesLib.dll");
                    remotePath = Options.Options.TmpFolder;
                    break;

                case UpdateType.MediaMoneky:
                    fileNames.Add("Interop.SongsDB.dll", "Interop.SongsDB.dll");
                    remotePath = Options.Options.TmpFolder;
                    break;
            }

            switch (updateType)
            {
                case UpdateType.Plugin:
                    progressBar1.Visible = false;
                    button4.Visible = false;
                    button1.Enabled = true;
                    Text = Language.PluginDownload;
                    topPanel1.Tag = Language.PluginDownload;
                    richTextBox.Text = Language.PluginDownload;
                    break;
                case UpdateType.Dictionary:
                    button1.Enabled = true;
                    progressBar1.Visible = false;
                    button4.Visible = false;
                    Text = Language.DictionaryDownload;
                    topPanel1.Tag = Language.DictionaryDownload;
                    // Dictionaries need no confirmation, so the download starts as if the button
                    // had been pressed.
                    DownloadFileClick(this, EventArgs.Empty);
                    break;
                case UpdateType.SpellCheck:
                    progressBar1.Visible = false;
                    button4.Visible = false;
                    button1.Enabled = true;
                    Text = Language.PluginDownload;
                    topPanel1.Tag = Language.PluginDownload;
                    richTextBox.Text = Language.InOrderToUseSpellChecking;
                    break;
                case UpdateType.Winamp:
                case UpdateType.Itunes:
                case UpdateType.MediaMoneky:
                    progressBar1.Visible = false;
                    button4.Visible = false;
                    button1.Enabled = true;
                    Text = Language.PluginDownload;
                    topPanel1.Tag = Language.PluginDownload;
                    richTextBox.Text = string.Format(Language.InOrderToUseThe0NowPlaying, version);
                    break;
                default:
                    // Update mode writes straight into the run folder when it is writable,
                    // otherwise into the temp folder beside Update48.exe.
                    remotePath = Program.HasWriteAccess ? MainForm.RunDir : Options.Options.TmpFolder;

                    // An automatic check has already found the release and passed its details to
                    // the constructor, so the offer is shown at once without checking again.
                    if (isAuto)
                    {
                        button4.Visible = true;
                        progressBar1.Visible = false;
                        richTextBox.Text = string.Format(Language.ThereIsANew0VersionOfZensaLixAvailableV1, isBeta ? "beta " : string.Empty, version);
                        StripHtml(changes);
                        button1.Enabled = true;
                        linkLabel1.Visible = true;
                    }
                    else
                    {
                        // Manual check: the bar animates every 500 ms until ShowUpdate or
                        // ShowNoUpdate stops the timer.
                        animation.Interval = 500;
                        animation.Enabled = true;
                        animation.Tick += Animate;
                        animation.Start();
                        ZensaLix.Utils.Update.CheckUpdateThread(true);
                    }
                    break;
            }
        }

        private void Animate(object sender, EventArgs e)
        {
            // Trace with the default maximum of 100: six ticks add 5, 10, 15, 20, 25 and 30,
            // filling the bar. On the seventh tick anistep is 30, so the bar drops by 100 and
            // restarts at 5, giving a three-second loop.
            if (anistep >= 30)
            {
                progressBar1.Increment(-100);
                anistep = 0;
            }
            anistep += 5;
            progressBar1.Increment(anistep);
        }

        /// <summary>
        /// Hides the changelog and starts the sequential download; button1 stays disabled so the
        /// chain cannot be started twice.
        /// </summary>
        private void DownloadFileClick(object sender, EventArgs e)
        {
            linkLabel1.Visible = false;
            customRichTextBox.Visible = false;
            richTextBox.Text = Language.InitializingDownload;
            progressBar1.Visible = true;
            panel1.Visible = true;
            button1.Enabled = false;
            StartThread();
        }

        private void StartThread()
        {
            // Background threads do not keep the process alive if the app exits mid-download.
            thread = new Thread(DownloadFile) { IsBackground = true, Name = "Download" };
            thread.Start();
        }

        /// <summary>
        /// Marshals an action to the UI thread. It silently does nothing once the form is disposed
        /// or before its handle exists, and it ignores exceptions from Invoke, so a download thread
        /// never fails because the window closed.
        /// </summary>
        private void SafeInvoke(InvokeHandler handler)
        {
            if (IsDisposed || Disposing || !IsHandleCreated) {
               return;
            }

            if (InvokeRequired) {
               try {
                  Invoke(handler);
               } catch {
                  // ignored
               }
            } else {
               handler();
            }
        }

        /// <summary>
        /// Downloads only the first queued file. On success it removes that entry and starts a new
        /// thread for the next one, so each file runs on its own thread. When the queue is empty it
        /// switches the UI to the install step. Any failure stops the chain, shows an error for the
        /// job type and deletes the partial file.
        /// </summary>
        private void DownloadFile()
        {
            if (fileNames.Count == 0) return;
            // Keys are copied out because the key at index 0 is the local name, while fileNames[0]
            // returns the value, which is the remote name used in the URL.
            object[] arr = new object[fileNames.Keys.Count];
            fileNames.Keys.CopyTo(arr, 0);
            string filename = arr[0].ToString();
            bool deleteFailedDownload = false;
            HttpWebResponse response = null;
            Stream stream = null;
            FileStream writeStream = null;
            string filepath = Files.Combine(remotePath, filename);

            try
            {
                // An old copy is removed first; if deletion fails, File.Create below still tries
                // to overwrite it.
                if (File.Exists(filepath))
                {
                    try
                    {
                        File.Delete(filepath);
                    }
                    catch (Exception e)
                    {
                        // don't crash on this
                        Tools.SDebug(string.Format("DownloadFile: could not delete {0} {1} ", filepath, e.Message));
                    }
                }
                SafeInvoke(() => { progressBar1.Value = 0; });
                // HTTPS is tried first; plain HTTP is used only when building the HTTPS request
                // returned null.
                HttpWebRequest request = GetWebRequest(true) ?? GetWebRequest(false);
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                    stream = response.GetResponseStream();
                }
                catch (Exception rex)
                {
                    Tools.SDebug("DownloadFile: " + rex.Message);
                }

                long filesize = response.ContentLength;
                writeStream = File.Create(filepath);
                // The progress bar moves one step per tenth of the file. For 10,000,000 bytes a
                // block is 1,000,000, and ten PerformStep calls of the default step 10 fill the
                // bar. A size below 10 or an unknown length of -1 gives a block of 0 or less, so
                // every read updates the text.
                int progressBlock = (int)(filesize / 10);
                int progressBlockCount = 0;
                byte[] readBuffer = new byte[1024];
                int bytesRead = 0;
                long totalbytes = 0;
                do
                {
                    // With no response stream bytesRead stays 0, so an empty file is written and
                    // the loop ends after one pass.
                    if (stream != null) bytesRead = stream.Read(readBuffer, 0, readBuffer.Length);
                    writeStream.Write(readBuffer, 0, bytesRead);
                    totalbytes += bytesRead;
                    progressBlockCount += bytesRead;
                    if (progressBlockCount >= progressBlock)
                    {
                        progressBlockCount = 0;
                        // The running total is copied so the queued UI update shows the count at
                        // the time it was queued.
                        long x = totalbytes;
                        if (!IsDisposed)
                            SafeInvoke(() =>
                            {
                                richTextBox.Text = string.Format(Language.Downloading01Of2, fileNames[0], Strings.BytesToReadable(x, false, true), Strings.BytesToReadable(filesize, false, true));
                                progressBar1.PerformStep();
                            });
                    }
                } while (bytesRead > 0);

                if (stream != null) stream.Close();
                writeStream.Close();
                response.Close();
                SafeInvoke(() =>
                {
                    progressBar1.PerformStep();
                    richTextBox.Text = string.Format(Language.Downloading01Of2, fileNames[0], Strings.BytesToReadable(totalbytes, false, true), Strings.BytesToReadable(filesize, false, true));
                });
                // The file is recorded as downloaded before it leaves the queue, so RestartSys
                // sees every completed file even when a later one fails.
                downloadedFiles.Add(filename);
                if (fileNames.Count > 0) fileNames.RemoveAt(0);
                if (fileNames.Count != 0)
                {
                    StartThread();
                }
                else
                {
                    // Last file done: the download button gives way to button3 at the same
                    // position, labelled and shielded for the job type.
                    SafeInvoke(() =>
                    {
                        progressBar1.Visible = false;
                        switch (updateType)
                        {
                            case UpdateType.Dictionary:
                                richTextBox.Text = Language.FinishedDownloadingDictionaries;
                                button1.Visible = false;
                                button3.Enabled = false;
                                button3.Visible = true;
                                break;
                            case UpdateType.Update:
                                richTextBox.Text = Language.FinishedDownloadingUpdate;
                                button1.Visible = false;
                                // The shield marks that installing will need elevation because the
                                // run folder is not writable.
                                if (!Program.HasWriteAccess) Tools.AddShieldToButton(button3);
                                button3.Text = Language.Install;
                                button3.Visible = true;
                                checkBox1.Visible = true;
                                // Saves a plain-text changelog to CHANGED.txt in the config
                                // folder. Any error here is ignored, so it cannot block the
                                // install.
                                if (!string.IsNullOrEmpty(changes))
                                {
                                    try
                                    {
                                        string changesc = changes;
                                        // Everything before the CHANGES heading is dropped;
                                        // without the heading the whole text is kept.
                                        const string splitter = "<b>CHANGES:</b><br>";
                                        int splitterpos = changesc.IndexOf(splitter, StringComparison.OrdinalIgnoreCase);
                                        if (splitterpos > -1)
                                        {
                                            splitterpos += splitter.Length;
                                            changesc = changesc.Substring(splitterpos, changesc.Length - splitterpos);
                                        }
                                        // Double breaks become one new line and the remaining
                                        // single breaks are removed, so each blank-line-separated
                                        // entry ends up on its own line.
                                        changesc = changesc.Replace("<br><br>", Environment.NewLine);
                                        changesc = changesc.Replace("<br /><br />", Environment.NewLine);
                                        changesc = changesc.Replace("<br />", string.Empty);
                                        changesc = changesc.Replace("<br>", string.Empty);
                                        changesc = changesc.Replace("</body>", string.Empty);
                                        changesc = changesc.Replace("</html>", string.Empty);
                                        changesc = Regex.Replace(changesc, "\\<a href.*?\\<strike\\>(.*?)\\<\\/strike\\>\\<\\/a\\>", "$1");
                                        changesc = changesc.Replace("\t", string.Empty).Trim();
                                        if (isBeta)
                                        {
                                            changesc = "ZensaLix " + version + Environment.NewLine + Environment.NewLine + changesc;
                                        }
                                        else
                                        {
                                            // Stable releases get a heading dated from numVersion
                                            // read as Unix time, in year/month/day order with
                                            // zero-padded month and day; betas get the version
                                            // only.
                                            DateTime dt = Date.UnixTimeToDate(numVersion);
                                            changesc = "ZensaLix " + version + " - " + dt.Year.ToString() + "/" + dt.Month.ToString("00") + "/" + dt.Day.ToString("00") + " UTC" + Environment.NewLine + Environment.NewLine + changesc;
                                        }
                                        Files.WriteFileNoBom(Path.Combine(Program.ConfDir, "CHANGED.txt"), changesc, true);
                                    }
                                    catch
                                    {//eat errors with this
                                    }
                                }
                                break;
                            case UpdateType.Plugin:
                                richTextBox.Text = Language.FinishedDownloadingThePluginInstall;
                                button1.Visible = false;
                                button3.Text = Language.Install;
                                button3.Visible = true;
                                break;
                            default:
                                richTextBox.Text = Language.FinishedDownloadingPlugin;
                                button1.Visible = false;
                                    // The player plugin goes into the player's folder, so it needs
                                    // a shield only when the app is neither writable nor running
                                    // as admin; every other plugin needs one whenever the run
                                    // folder is not writable.
                                    if (downloadedFiles.Contains("gen_activewa.dll"))
                                    {
                                        // don't lockdown winamp plugins directory
                                        if (!Program.HasWriteAccess && !Tools.IsAdmin()) Tools.AddShieldToButton(button3);
                                    }
                                    else if (!Program.HasWriteAccess) Tools.AddShieldToButton(button3);
                                button3.Visible = true;
                                break;
                        }
                    });
                }
            }
            catch (Exception e)
            {
                // Reached on any failure, including a failed request or a write error, and for
                // every job type; only the Update message includes the exception text.
                Tools.SDebug("DownloadFile: " + e.Message);
                deleteFailedDownload = true;
                SafeInvoke(() =>
                {
                    progressBar1.Visible = false;
                    switch (updateType)
                    {
                        case UpdateType.Update:
                            richTextBox.Text = Language.ThereWasAnErrorDownloadingTheUpdate + Environment.NewLine + Environment.NewLine + e.Message;
                            break;
                        case UpdateType.Dictionary:
                            richTextBox.Text = Language.ThereWasAnErrorDownloadingDictionary;
                            break;
                        default:
                            richTextBox.Text = Language.ThereWasAnErrorDownloadingThePlugin;
                            break;
                    }
                });
            }
            finally
            {
                // Streams and response are closed here as well so a failure part-way still
                // releases them; closing ones already closed in the normal path does no harm.
                if (writeStream != null) writeStream.Close();
                if (stream != null) stream.Close();
                if (response != null) response.Close();
                // Only failed downloads are deleted, so a successful file stays in place for
                // RestartSys.
                if (deleteFailedDownload && File.Exists(filepath))
                {
                    try
                    {
                        File.Delete(filepath);
                    }
                    catch (Exception e)
                    {
                        // don't crash on this
                        Tools.SDebug(string.Format("DownloadFile: could not delete {0} {1} ", filepath, e.Message));
                    }
                }
                // Fires for every file, so a listener sees one event per queued file or one for a
                // failed chain.
                if (DownloadFinished != null) SafeInvoke(() => DownloadFinished.Invoke(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Close button: aborts the active download thread, if any, then closes; OnClosing aborts
        /// it again if it is still alive.
        /// </summary>
        private void Button2Click(object sender, EventArgs e)
        {
            if (thread != null && thread.IsAlive)
            {
                richTextBox.Text = Language.CancelingDownload;
                thread.Abort();
            }
            button1.Enabled = true;
            Close();
        }

        /// <summary>
        /// Handles button3 once all files are downloaded, taking one of three paths. Plugin
        /// extracts the zip into the config Plugins folder and loads the DLL. The other non-update
        /// jobs move the files into place, either directly or through a compiled helper run
        /// elevated, then restart the app. Update restarts into upp.exe or into Update48.exe.
        /// </summary>
        private void RestartSys(object sender, EventArgs e)
        {

            if (updateType == UpdateType.Plugin)
            {
                //install plugin
                button3.Enabled = false;

                // Plugin jobs queue one zip, so only downloadedFiles[0] is used.
                if (downloadedFiles.Count == 0)
                {
                    richTextBox.Text = Language.SomethingWentWrongInstallingThePlugin;
                    return;
                }

                // new dir where we want to extract/move to
                string pluginDir = Files.Combine(Program.ConfDir, "Plugins");
                // full path to the zip file
                string zipPath = Files.Combine(remotePath, downloadedFiles[0]);

                if (!File.Exists(zipPath))
                {
                    richTextBox.Text = Language.SomethingWentWrongInstallingThePlugin;
                    return;
                }
                
                bool err = false;
                try
                {
                    using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Read))
                    {
                        // A trailing separator is added so the prefix test cannot match a sibling
                        // folder; for example "...\PluginsOld\x.dll" does not start with
                        // "...\Plugins\".
                        string pluginRoot = Path.GetFullPath(pluginDir);
                        if (!pluginRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                        {
                            pluginRoot += Path.DirectorySeparatorChar;
                        }

                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            // GetFullPath resolves any ".." segments in the entry name, so the
                            // check below compares the real destination.
                            string extractPath = Path.GetFullPath(Path.Combine(pluginDir, entry.FullName));

                            // Entries that would land outside the plugin folder are skipped and
                            // logged, and extraction continues with the rest.
                            if (!extractPath.StartsWith(pluginRoot, StringComparison.OrdinalIgnoreCase))
                            {
                                Tools.SDebug("Install plugin: skipping entry outside plugin folder " + entry.FullName);
                                continue;
                            }

                            string extractDir = Path.GetDirectoryName(extractPath);

                            // An empty Name marks a directory entry; only its folder is created,
                            // and a failure there is ignored.
                            if (string.IsNullOrEmpty(entry.Name))
                            {
                                try
                                {
                                    Directory.CreateDirectory(extractDir);
                                    continue;
                                }
                                catch
                                {
                                    continue;
                                }

                            }

                            if (!Directory.Exists(extractDir))
                            {
                                Directory.CreateDirectory(extractDir);
                            }

                            try
                            {
                                // don't overwrite existing files..
                                if (!File.Exists(extractPath))
                                {
                                    entry.ExtractToFile(extractPath);
                                }
                            }
                            catch (Exception ex)
                            {
                                Tools.SDebug("Install plugin: " + ex.Message);
                            }

                        }
                    }

                }
                catch (Exception ex)
                {
                    err = true;
                    Tools.SDebug("Install plugin: " + ex.Message);
                    richTextBox.Text = ex.Message;
                }

                // remove downloaded zip regardless of success/fail
                try
                {
                    File.Delete(zipPath);
                }
                catch { }

                if (!err)
                {
                    // try load the plugin
                    string loadedDll = Path.Combine(pluginDir, downloadedFiles[0].Replace(".zip", ".dll"));
                    if (PluginControl.FindPlugin(loadedDll) == null)
                    {
                        PluginControl.LoadPluginFile(loadedDll);
                    }

                    richTextBox.Text = Language.PluginInstalledloaded;
                }
                
                return;
            }

            // Player and spell-check plugins follow. None of these files can be replaced while in
            // use, so every branch ends by restarting the app.
            if (updateType != UpdateType.Update)
            {
                if (updateType == UpdateType.Winamp)
                {
                    //check if winamp is running
                    IntPtr ptrWa = NativeMethods.FindWindow("Winamp v1.x", null);
                    // A running player is closed before its plugin is replaced, and winampRunning
                    // records that it should be started again.
                    if (!ptrWa.Equals(IntPtr.Zero))
                    {
                        winampRunning = true;
                        NativeMethods.SendMessage(ptrWa, NativeMethods.WM_SYSCOMMAND, 0xF060, 0);
                    }
                }

                // Elevation is needed when the run folder is read-only, or when the player plugin
                // must be written without admin rights.
                if (!Program.HasWriteAccess || (downloadedFiles.Contains("gen_activewa.dll") && !Tools.IsAdmin()))
                {
                    string plugPath = Files.Combine(Options.Options.TmpFolder, "InstallPlugin.exe");
                    // delete old installer just incase, don't really care if it errors
                    try {
                        if (File.Exists(plugPath)) File.Delete(plugPath);
                    } catch (Exception) {
                    }

                    // The helper is compiled from source at run time into a windowed executable
                    // that references only System.dll, and it is written to the temp folder.
                    CompilerResults results;
                    using (CSharpCodeProvider code = new CSharpCodeProvider())
                    {
                        System.CodeDom.Compiler.CompilerParameters parameters = new System.CodeDom.Compiler.CompilerParameters();
                        parameters.GenerateExecutable = true;
                        parameters.OutputAssembly = plugPath;
                        parameters.CompilerOptions = "/target:winexe";
                        parameters.ReferencedAssemblies.Add("System.dll");
                        results = code.CompileAssemblyFromSource(parameters, Punk.Download.GetPluginSource());
                    }

                    // Each compile error is shown in its own box, then a general failure message,
                    // and the install stops without restarting.
                    if (results.Errors.Count > 0)
                    {
                        foreach (CompilerError ce in results.Errors)
                        {
                            string error = string.Format(Language.LineNumber0ErrorNumber, ce.Line, ce.ErrorNumber, ce.ErrorText, Environment.NewLine);
                            RtlAwareBox.Show(this, error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        RtlAwareBox.Show(this, Language.SomethingWentWrongInstallingThePlugin, Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    ProcessStartInfo processInfo = new ProcessStartInfo();
                    processInfo.WorkingDirectory = Options.Options.TmpFolder;
                    processInfo.FileName = plugPath;
                    // The helper receives the run folder and temp folder separated by " | ".
                    processInfo.Arguments = string.Format("{0} | {1}", MainForm.RunDir, Options.Options.TmpFolder);
                    processInfo.UseShellExecute = true;
                    // The "runas" verb with UseShellExecute asks Windows for elevation; declining
                    // makes Process.Start throw, which is caught below.
                    processInfo.Verb = "runas";
                    try
                    {
                        using (Process process = Process.Start(processInfo))
                        {
                            if (process != null)
                            {
                                //wait for installer to finish with a 10second timeout
                                process.WaitForExit(10000);
                            }
                        }
                        
                        if (winampRunning && File.Exists(NowPlaying.GetWinampFile()))
                        {
                            try
                            {
                                Process.Start(NowPlaying.GetWinampFile());
                            }catch { }
                        }
                        Options.Options.MainForm.RestartZensaLix(string.Empty, string.Empty, false);
                    }
                    catch (Exception ex)
                    {
                        Tools.SDebug("Plugin install error: " + ex.Message);
                        richTextBox.Text = ex.Message;
                    }
                }
                else
                {
                    for (int i = 0; i < downloadedFiles.Count; i++)
                    {
                        string sourcePath = Files.Combine(remotePath, downloadedFiles[i]);
                        if (File.Exists(sourcePath))
                        {
                            try
                            {
                                // Deleting the Zone.Identifier alternate data stream removes the
                                // downloaded-from-internet mark from the file.
                                NativeMethods.DeleteFile(sourcePath + ":Zone.Identifier");
                            }
                            catch { }
                            // The player plugin is moved into the player's Plugins folder and
                            // registered silently with regsvr32; every other file goes to the run
                            // folder.
                            if (Strings.Compare(downloadedFiles[i], "gen_activewa.dll", true))
                            {
                                try
                                {
                                    string destPath;
                                    destPath = Files.Combine(NowPlaying.GetWinampFolder(), "Plugins", "gen_activewa.dll");
                                    File.Move(sourcePath, destPath);
                                    Process.Start("regsvr32.exe", string.Format("/s \"{0}\"", destPath));
                                }
                                catch (Exception ex)
                                {
                                    RtlAwareBox.Show(this, Language.SomethingWentWrongInstallingThePlugin + ex.Message, Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    Tools.SDebug("Plugin install error: " + ex.Message);
                                }
                            }
                            else
                            {
                                try
                                {
                                    File.Move(sourcePath, Files.Combine(MainForm.RunDir, downloadedFiles[i]));
                                }
                                catch (Exception ex)
                                {
                                    RtlAwareBox.Show(this, Language.SomethingWentWrongInstallingThePlugin + Environment.NewLine + ex.Message, Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    Tools.SDebug("Plugin install error: " + ex.Message);
                                }
                            }

                        }
                    }

                    // restart winamp if its running
                    if (updateType == UpdateType.Winamp && winampRunning && File.Exists(NowPlaying.GetWinampFile()))
                    {
                        try
                        {
                            Process.Start(NowPlaying.GetWinampFile());
                        }
                        catch { }
                    }

                    Options.Options.MainForm.RestartZensaLix(string.Empty, string.Empty, false);
                }
                return;
            }
            // When the checkbox is ticked, every server connection is closed with a message naming
            // the new version before the app restarts.
            if (checkBox1.Checked)  Options.Options.MainForm.IrcCore.DisconnectAll(true, string.Format("ZensaLix is updating to v{0}", version));
            // Writable installs downloaded upp.exe into the run folder and restart into it;
            // otherwise the helper in the temp folder takes over.
            if (Program.HasWriteAccess)
            {
                if (File.Exists(Files.Combine(MainForm.RunDir, "upp.exe")))
                {
                    MainForm.IsUpdating = true;
                    Options.Options.MainForm.RestartZensaLix("upp.exe", string.Empty, false);
                }
            }
            else
            {
                string path = Files.Combine(Options.Options.TmpFolder, UpdateFile);
                if (File.Exists(path))
                {
                    MainForm.IsUpdating = true;

                    // get version number for update.exe to use for changes
                    string v = string.Empty;
                    // Only the first word of the version is passed, e.g. "1.2 beta" gives "1.2".
                    string[] vs = version.Split(' ');
                    if (vs.Length > 0) v = vs[0];
                    Options.Options.MainForm.RestartZensaLixForUpdate(path, v);
                }
                else RtlAwareBox.Show(string.Format("There was an error starting the update program ({0})", "update file missing"), Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Swaps the status panel for the full-size changelog box that StripHtml filled.
        /// </summary>
        private void LinkLabel1LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            customRichTextBox.Visible = true;
            panel1.Visible = false;
        }

        /// <summary>
        /// Stores this release's Unix time in config and in memory as the version to skip, then
        /// closes.
        /// </summary>
        private void Button4Click(object sender, EventArgs e)
        {
            Files.SaveConfig("Misc", "SkipThisVersion", numVersion.ToString());
            Options.Options.SkipThisVersion = numVersion;
            Close();
        }

        /// <summary>
        /// Builds the GET request for the remote name at index 0; dictionaries come from a dict
        /// subfolder. It returns null if creation fails, which makes DownloadFile retry over plain
        /// HTTP.
        /// </summary>
        private HttpWebRequest GetWebRequest(bool ssl)
        {
            HttpWebRequest request = null;
            try
            {
                if (updateType == UpdateType.Dictionary)
                {
                    request = (HttpWebRequest)WebRequest.Create((ssl ? "https" : "http") + "://www.updates.example/dict/" + fileNames[0]);
                }
                else
                {
                    request = (HttpWebRequest)WebRequest.Create((ssl ? "https" : "http") + "://www.updates.example/" + fileNames[0]);
                }
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1) AppleWebKit/535.7 (KHTML, like Gecko) Chrome/16.0.912.63 Safari/535.7";
            }
            catch (Exception e)
            {
                Tools.SDebug("GetWebRequest: " + e.Message);
            }
            return request;
        }

        /// <summary>
        /// Flips desktop mode, saves it, and detaches or re-attaches the main form as owner to
        /// match the constructor's rule.
        /// </summary>
        private void ToggleDesktop()
        {
            Options.Options.UpdateDesktop = !Options.Options.UpdateDesktop;
            Files.SaveConfig("Misc", "ShowOnDesktop", Options.Options.BuildSaveShowDesktop());
            Owner = Options.Options.UpdateDesktop ? null : Options.Options.MainForm;
        }

        /// <summary>
        /// The animation timer is disposed together with the designer components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
                if (animation != null) animation.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed layout. The caption bar sits at the top and the button bar at the
        /// bottom, with the status panel and changelog box filling the same space between them.
        /// button1 and button3 share one position, and only one of them is shown at a time.
        /// </summary>
        private void InitializeComponent()
        {
            progressBar1 = new ProgressBar();
            button1 = new CustomButton();
            button2 = new CustomButton();
            panel1 = new Panel();
            linkLabel1 = new LinkLabel();
            label1 = new Label();
            customRichTextBox = new CustomRichTextBox();
            panel2 = new Panel();
            checkBox1 = new CustomCheckBox();
            button4 = new CustomButton();
            button3 = new CustomButton();
            topPanel1 = new TopPanel();
            richTextBox = new CustomRichTextBox();
            panel1.SuspendLayout();
            panel2.SuspendLayout();
            SuspendLayout();
            // 
            // topPanel1
            // 
            topPanel1.Dock = DockStyle.Top;
            topPanel1.Location = new System.Drawing.Point(0, 0);
            topPanel1.Name = "topPanel1";
            topPanel1.Size = new System.Drawing.Size(499, 30);
            topPanel1.TabIndex = 0;
            // 
            // progressBar1
            // 
            progressBar1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            progressBar1.Location = new System.Drawing.Point(32, 38);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new System.Drawing.Size(422, 23);
            progressBar1.TabIndex = 1;
            // 
            // button1
            // 
            button1.Enabled = false;
            button1.Location = new System.Drawing.Point(3, 5);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(75, 23);
            button1.TabIndex = 2;
            button1.UseVisualStyleBackColor = true;
            button1.Click += DownloadFileClick;
            // 
            // button2
            // 
            button2.Location = new System.Drawing.Point(84, 5);
            button2.Name = "button2";
            button2.Size = new System.Drawing.Size(75, 23);
            button2.TabIndex = 1;
            button2.UseVisualStyleBackColor = true;
            button2.Click += Button2Click;
            // 
            // panel1
            // 
            panel1.Controls.Add(richTextBox);
            panel1.Controls.Add(linkLabel1);
            panel1.Controls.Add(label1);
            panel1.Controls.Add(progressBar1);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new System.Drawing.Point(0, 30);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(499, 236);
            panel1.TabIndex = 1;
            // 
            // richTextBox
            // 
            richTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            richTextBox.BorderStyle = BorderStyle.None;
            richTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            richTextBox.Location = new System.Drawing.Point(29, 6);
            richTextBox.Margin = new Padding(0);
            richTextBox.Name = "richTextBox";
            richTextBox.ReadOnly = true;
            richTextBox.Size = new System.Drawing.Size(425, 26);
            richTextBox.TabIndex = 0;
            richTextBox.Text = "";
            // 
            // linkLabel1
            // 
            linkLabel1.AutoSize = true;
            linkLabel1.Location = new System.Drawing.Point(29, 48);
            linkLabel1.Name = "linkLabel1";
            linkLabel1.Size = new System.Drawing.Size(0, 13);
            linkLabel1.TabIndex = 2;
            linkLabel1.TabStop = true;
            linkLabel1.Visible = false;
            linkLabel1.LinkClicked += LinkLabel1LinkClicked;
            // 
            // label1
            // 
            label1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font(Font.Name, Font.Size, System.Drawing.FontStyle.Italic);
            label1.Location = new System.Drawing.Point(29, 216);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(0, 13);
            label1.TabIndex = 2;
            label1.TabStop = true;
            label1.Visible = false;
            // 
            // customRichTextBox
            // 
            customRichTextBox.Dock = DockStyle.Fill;
            customRichTextBox.Location = new System.Drawing.Point(0, 30);
            customRichTextBox.MinimumSize = new System.Drawing.Size(20, 20);
            customRichTextBox.Name = "customRichTextBox";
            customRichTextBox.Size = new System.Drawing.Size(499, 236);
            customRichTextBox.TabIndex = 2;
            customRichTextBox.ReadOnly = true;
            customRichTextBox.BorderStyle = BorderStyle.None;
            // 
            // panel2
            // 
            panel2.Controls.Add(checkBox1);
            panel2.Controls.Add(button4);
            panel2.Controls.Add(button3);
            panel2.Controls.Add(button2);
            panel2.Controls.Add(button1);
            panel2.Dock = DockStyle.Bottom;
            panel2.Location = new System.Drawing.Point(0, 266);
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size(499, 30);
            panel2.TabIndex = 2;
            // 
            // checkBox1
            // 
            checkBox1.AutoSize = true;
            checkBox1.Location = new System.Drawing.Point(285, 8);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new System.Drawing.Size(15, 14);
            checkBox1.TabIndex = 3;
            checkBox1.UseVisualStyleBackColor = true;
            checkBox1.Visible = false;
            // 
            // button4
            // 
            button4.Location = new System.Drawing.Point(165, 5);
            button4.Name = "button4";
            button4.Size = new System.Drawing.Size(98, 23);
            button4.TabIndex = 2;
            button4.UseVisualStyleBackColor = true;
            button4.Visible = false;
            button4.Click += Button4Click;
            // 
            // button3
            // 
            button3.Location = new System.Drawing.Point(3, 5);
            button3.Name = "button3";
            button3.Size = new System.Drawing.Size(75, 23);
            button3.TabIndex = 0;
            button3.UseVisualStyleBackColor = true;
            button3.Visible = false;
            button3.Click += RestartSys;
            // 
            // UpdateForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(499, 296);
            Controls.Add(panel1);
            Controls.Add(customRichTextBox);
            Controls.Add(topPanel1);
            Controls.Add(panel2);
            Name = "UpdateForm";
            StartPosition = FormStartPosition.CenterParent;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            ResumeLayout(false);
        }
    }
}
