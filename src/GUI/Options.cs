/*
 * Runs the options dialog: a tree of pages on the left picks one of eighteen panels on the right,
 * and the settings on those panels are read from and written back to config.ini. The constructor
 * builds the form and adds the pages in a fixed order, and that order in Panel2.Controls is what
 * ChangeNode and the wheel handler index into. It then seeds defaults, builds the color grid and
 * parses config.ini into the page controls. SaveConfig writes the controls back as key=value
 * lines, rewrites ignore.ini and away.ini, updates the irc protocol handler in the registry and
 * asks the rest of the program to reload. Closing without applying asks once whether to save.
 */
#region Using Directives

using ZensaLix.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

#endregion

namespace ZensaLix.GUI {
    /// <summary>
    /// Options dialog tied to the MainForm it was opened from. It clears mainForm.OptionsForm when
    /// its window handle goes away or the Close button is used. Inside this class the bare name
    /// Options means this form, which is why the static settings class is written as
    /// ZensaLix.Options.
    /// </summary>
    public sealed class Options : Form {
        /// <summary>
        /// Owner passed in by the caller. It is read for TopMost, the running culture, away items
        /// and the server list, and written through OptionsForm and RestartZensaLix.
        /// </summary>
        private readonly MainForm mainForm;
        /// <summary>
        /// Set to true by SaveConfig and never cleared, so after one Apply the prompt in OnClosing
        /// no longer appears for the rest of this form's life.
        /// </summary>
        private bool isSaved;

        public Options(MainForm mainForm) {
            this.mainForm = mainForm;

            // Path of the running executable, built from MainForm.RunDir plus the assembly's file
            // name. It must match the quoted path in the registry command exactly for the check
            // below to count as registered, and SaveConfig writes this same string into that
            // command.
            runPath = MainForm.RunDir + Path.DirectorySeparatorChar + Path.GetFileName(Assembly.GetExecutingAssembly().Location);

            // InitializeComponent must run before Translate, because Translate looks up tree nodes
            // by the names given there and appends the page controls after panel15 in Panel2.
            InitializeComponent();
            Translate();

            // The wheel is hooked on both the form and the tree so that wheel movement over them
            // can scroll the color grid while the Colors page is showing; see OptionsMouseWheel.
            MouseWheel += OptionsMouseWheel;
            treeView1.MouseWheel += OptionsMouseWheel;

            Icon = Resources.ZensaLix4;
            DoubleBuffered = true;
            // KeyPreview lets OptionsKeyDown see Escape and the Alt+arrow keys first, even while a
            // child control such as a text box has focus.
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            // HandleDestroyed fires however the window goes away, including Escape and the
            // title-bar close button, so mainForm.OptionsForm is cleared on every path and not
            // only through the Close button.
            HandleDestroyed += ConfigFormHandleDestroyed;
            KeyDown += OptionsKeyDown;
            StartPosition = FormStartPosition.CenterScreen;
            // TopMost is copied once from the main form here; later changes on the main form do
            // not reach this dialog.
            TopMost = this.mainForm.TopMost;

            treeView1.ExpandAll();
            // Order matters. InitConfig seeds the default color table and toolbar list, InitColors
            // builds the grid from those defaults, and LoadConfig then overwrites them with saved
            // values and rebuilds the grid again at its end.
            InitConfig();
            InitColors();
            LoadConfig();
            // The protocol-handler checkbox is set from the registry, not from config.ini. It is
            // read after LoadConfig so no loaded value can override it, and any exception on the
            // way is only logged.
            try {
                RegistryKey registryKey = Registry.ClassesRoot;
                // A missing irc key or a missing shell\open\command subkey leaves isRegged false.
                // A missing default value gives null, and the Split call below then throws, which
                // the catch logs.
                registryKey = registryKey.OpenSubKey(@"irc");
                if (registryKey != null) {
                    registryKey = registryKey.OpenSubKey(@"shell\open\command\");
                    if (registryKey != null) {
                        var defaultValue = (string)registryKey.GetValue(null);
                        // Example: a default value of "C:\Apps\client.exe" "%l" splits on the
                        // quote character into an empty string, the path, a space, %l and an empty
                        // string, so cmd[1] is the path that SaveConfig wrote.
                        var cmd = defaultValue.Split('"');
                        // The string comparison is ordinal and case-sensitive, so a stored path
                        // that differs from runPath only in letter case counts as not registered.
                        if (cmd.Length > 1 && cmd[1] == runPath) isRegged = true;
                    }
                }
            } catch (Exception ex) {
                Tools.SDebug("CheckRegUrl: " + ex.Message);
            }
            // The checkbox now mirrors the registry state at open time. SaveConfig compares it
            // with isRegged to decide whether to add or remove the handler.
            general.ConfRegircurl.Checked = isRegged;
        }

        /// <summary>
        /// Runs on every close path, including Escape, the Close button and the title bar. When
        /// nothing has been applied the user is asked to save: OK saves and Cancel drops the edits.
        /// In both cases the close goes ahead, because e.Cancel is never set.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e) {
            if (!isSaved && RtlAwareMessageBox.Show(Language.DoYouWantToSave, Language.Warning, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK) {
                SaveConfig();
            }
            base.OnClosing(e);
        }
        #region Designer

        /// <summary>
        /// Standard disposal: it releases the designer components container when one exists and
        /// disposing is true, then lets the base form dispose itself and its child controls.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the form. A 30-pixel TopPanel sits at the top, a 29-pixel button strip at the
        /// bottom, and a SplitContainer fills the rest, with the tree on the left (splitter at 128)
        /// and panel15 on the right. The tree gets one root node named Options with seventeen
        /// children whose names run from panel1 to panel20, not in numeric order. All node texts
        /// start empty and Translate fills them. panel15 is the only control added to Panel2 here,
        /// so it sits at index 0 and the pages added later follow it.
        /// </summary>
        private void InitializeComponent() {
            var treeNode1 = new TreeNode(string.Empty);
            var treeNode2 = new TreeNode(string.Empty);
            var treeNode3 = new TreeNode(string.Empty);
            var treeNode4 = new TreeNode(string.Empty);
            var treeNode5 = new TreeNode(string.Empty);
            var treeNode6 = new TreeNode(string.Empty);
            var treeNode7 = new TreeNode(string.Empty);
            var treeNode8 = new TreeNode(string.Empty);
            var treeNode9 = new TreeNode(string.Empty);
            var treeNode10 = new TreeNode(string.Empty);
            var treeNode11 = new TreeNode(string.Empty);
            var treeNode12 = new TreeNode(string.Empty);
            var treeNode13 = new TreeNode(string.Empty);
            var treeNode14 = new TreeNode(string.Empty);
            var treeNode15 = new TreeNode(string.Empty);
            var treeNode16 = new TreeNode(string.Empty);
            var treeNode17 = new TreeNode(string.Empty);
            var treeNode18 = new TreeNode(string.Empty, new[] { treeNode1, treeNode2, treeNode3, treeNode4, treeNode5, treeNode6, treeNode7, treeNode8, treeNode9, treeNode10, treeNode11, treeNode12, treeNode13, treeNode14, treeNode15, treeNode16, treeNode17 });
            var resources = new ComponentResourceManager(typeof(Options));
            splitContainer1 = new SplitContainer();
            treeView1 = new TreeView();
            panel15 = new Panel();
            pictureBox1 = new PictureBox();
            linkLabel3 = new LinkLabel();
            label98 = new Label();
            label97 = new Label();
            label96 = new Label();
            label95 = new Label();
            label67 = new Label();
            panel6 = new Panel();
            button4 = new Button();
            button1 = new Button();
            button3 = new Button();
            label82 = new Label();
            dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
            dataGridViewTextBoxColumn3 = new DataGridViewTextBoxColumn();
            dataGridViewTextBoxColumn4 = new DataGridViewTextBoxColumn();
            panel17 = new TopPanel();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            panel15.SuspendLayout();
            ((ISupportInitialize)(pictureBox1)).BeginInit();
            panel6.SuspendLayout();
            SuspendLayout();
            // 
            // splitContainer1
            // 
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.Location = new System.Drawing.Point(0, 30);
            splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            splitContainer1.Panel1.Controls.Add(treeView1);
            // 
            // splitContainer1.Panel2
            // 
            splitContainer1.Panel2.Controls.Add(panel15);
            splitContainer1.Size = new System.Drawing.Size(555, 508);
            splitContainer1.SplitterDistance = 128;
            splitContainer1.TabIndex = 1;
            // 
            // treeView1
            // 
            treeView1.Dock = DockStyle.Fill;
            treeView1.HideSelection = false;
            treeView1.Location = new System.Drawing.Point(0, 0);
            treeView1.Name = "treeView1";
            treeNode1.Name = "panel1";
            treeNode1.Text = "";
            treeNode2.Name = "panel18";
            treeNode2.Text = "";
            treeNode3.Name = "panel2";
            treeNode3.Text = "";
            treeNode4.Name = "panel3";
            treeNode4.Text = "";
            treeNode5.Name = "panel4";
            treeNode5.Text = "";
            treeNode6.Name = "panel5";
            treeNode6.Text = "";
            treeNode7.Name = "panel7";
            treeNode7.Text = "";
            treeNode8.Name = "panel8";
            treeNode8.Text = "";
            treeNode9.Name = "panel9";
            treeNode9.Text = "";
            treeNode10.Name = "panel10";
            treeNode10.Text = "";
            treeNode11.Name = "panel11";
            treeNode11.Text = "";
            treeNode12.Name = "panel12";
            treeNode12.Text = "";
            treeNode13.Name = "panel13";
            treeNode13.Text = "";
            treeNode14.Name = "panel14";
            treeNode14.Text = "";
            treeNode15.Name = "panel16";
            treeNode15.Text = "";
            treeNode16.Name = "panel19";
            treeNode16.Text = "";
            treeNode17.Name = "panel20";
            treeNode17.Text = "";
            treeNode18.Name = "Options";
            treeNode18.Text = "";
            treeView1.Nodes.AddRange(new TreeNode[] { treeNode18 });
            treeView1.Size = new System.Drawing.Size(128, 508);
            treeView1.TabIndex = 42;
            treeView1.AfterSelect += ChangeNode;
            // 
            // panel15
            // 
            panel15.Controls.Add(pictureBox1);
            panel15.Controls.Add(linkLabel3);
            panel15.Controls.Add(label98);
            panel15.Controls.Add(label97);
            panel15.Controls.Add(label96);
            panel15.Controls.Add(label95);
            panel15.Controls.Add(label67);
            panel15.Dock = DockStyle.Fill;
            panel15.Location = new System.Drawing.Point(0, 0);
            panel15.Name = "panel15";
            panel15.Size = new System.Drawing.Size(423, 508);
            panel15.TabIndex = 45;
            // 
            // pictureBox1
            // 
            pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            pictureBox1.Location = new System.Drawing.Point(366, 10);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(50, 49);
            pictureBox1.TabIndex = 6;
            pictureBox1.TabStop = false;
            // 
            // linkLabel3
            // 
            linkLabel3.AutoSize = true;
            linkLabel3.Location = new System.Drawing.Point(260, 129);
            linkLabel3.Name = "linkLabel3";
            linkLabel3.Size = new System.Drawing.Size(0, 13);
            linkLabel3.TabIndex = 5;
            linkLabel3.TabStop = true;
            linkLabel3.LinkClicked += LinkLabel3LinkClicked;
            // 
            // label98
            // 
            label98.AutoSize = true;
            label98.Location = new System.Drawing.Point(10, 129);
            label98.Name = "label98";
            label98.Size = new System.Drawing.Size(0, 13);
            label98.TabIndex = 4;
            // 
            // label97
            // 
            label97.AutoSize = true;
            label97.Location = new System.Drawing.Point(11, 113);
            label97.Name = "label97";
            label97.Size = new System.Drawing.Size(0, 13);
            label97.TabIndex = 3;
            // 
            // label96
            // 
            label96.AutoSize = true;
            label96.Location = new System.Drawing.Point(11, 73);
            label96.Name = "label96";
            label96.Size = new System.Drawing.Size(0, 13);
            label96.TabIndex = 2;
            // 
            // label95
            // 
            label95.AutoSize = true;
            label95.Location = new System.Drawing.Point(11, 55);
            label95.Name = "label95";
            label95.Size = new System.Drawing.Size(0, 13);
            label95.TabIndex = 1;
            // 
            // label67
            // 
            label67.AutoSize = true;
            label67.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label67.Location = new System.Drawing.Point(12, 14);
            label67.Name = "label67";
            label67.Size = new System.Drawing.Size(0, 13);
            label67.TabIndex = 0;
            // 
            // panel6
            // 
            panel6.Controls.Add(button4);
            panel6.Controls.Add(button1);
            panel6.Controls.Add(button3);
            panel6.Dock = DockStyle.Bottom;
            panel6.Location = new System.Drawing.Point(0, 538);
            panel6.Name = "panel6";
            panel6.Size = new System.Drawing.Size(555, 29);
            panel6.TabIndex = 0;
            // 
            // button4
            // 
            button4.AutoSize = true;
            button4.Location = new System.Drawing.Point(3, 3);
            button4.Name = "button4";
            button4.Size = new System.Drawing.Size(75, 23);
            button4.TabIndex = 42;
            button4.Click += Button4Click;
            // 
            // button1
            // 
            button1.AutoSize = true;
            button1.Location = new System.Drawing.Point(80, 3);
            button1.Margin = new Padding(3, 3, 1, 3);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(75, 23);
            button1.TabIndex = 42;
            button1.Click += Button1Click;
            // 
            // button3
            // 
            button3.AutoSize = true;
            button3.Location = new System.Drawing.Point(157, 3);
            button3.Margin = new Padding(2, 3, 3, 3);
            button3.Name = "button3";
            button3.Size = new System.Drawing.Size(75, 23);
            button3.TabIndex = 42;
            button3.Click += Button3Click;
            // 
            // label82
            // 
            label82.Anchor = AnchorStyles.None;
            label82.AutoSize = true;
            label82.Location = new System.Drawing.Point(3, 43);
            label82.Name = "label82";
            label82.Size = new System.Drawing.Size(0, 13);
            label82.TabIndex = 1;
            // 
            // dataGridViewTextBoxColumn1
            // 
            dataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            dataGridViewTextBoxColumn1.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn2
            // 
            dataGridViewTextBoxColumn2.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            dataGridViewTextBoxColumn2.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn3
            // 
            dataGridViewTextBoxColumn3.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            dataGridViewTextBoxColumn3.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn4
            // 
            dataGridViewTextBoxColumn4.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            dataGridViewTextBoxColumn4.ReadOnly = true;
            // 
            // panel17
            // 
            panel17.Dock = DockStyle.Top;
            panel17.Location = new System.Drawing.Point(0, 0);
            panel17.Name = "panel17";
            panel17.Size = new System.Drawing.Size(555, 30);
            panel17.TabIndex = 7;
            panel17.Tag = "Options";
            // 
            // Options
            // 
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            ClientSize = new System.Drawing.Size(555, 567);
            Controls.Add(splitContainer1);
            Controls.Add(panel17);
            Controls.Add(panel6);
            Name = "Options";
            StartPosition = FormStartPosition.CenterScreen;
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            splitContainer1.ResumeLayout(false);
            panel15.ResumeLayout(false);
            panel15.PerformLayout();
            ((ISupportInitialize)(pictureBox1)).EndInit();
            panel6.ResumeLayout(false);
            panel6.PerformLayout();
            ResumeLayout(false);
        }
        #endregion

        #region Vars

        /// <summary>
        /// Given its real value in the constructor before InitializeComponent; the initializer only
        /// covers the moment before that.
        /// </summary>
        private readonly string runPath = string.Empty;
        /// <summary>
        /// The dockbar and window geometry fields are not shown on any page. LoadConfig stores
        /// their raw strings and SaveConfig writes them back unchanged, so saving from this dialog
        /// keeps the main window's stored layout. "-1" is what gets written when config.ini had no
        /// such key.
        /// </summary>
        private string confDockbar = "top";
        private string confWindowheight = "-1";
        private string confWindowmode = "normal";
        private string confWindowwidth = "-1";
        private string confWindowx = "-1";
        private string confWindowy = "-1";
        /// <summary>
        /// Sidebar dock side and width are also passed through without a control. The width is
        /// parsed as an int on load, and the dock text is lowercased on save.
        /// </summary>
        private string sideBarDock = "left";
        private int sideBarWidth = 150;
        /// <summary>
        /// The default is built from the localized Users text when the form is constructed. A
        /// CONF_channellistSort line replaces it word for word, and SaveConfig writes it back as
        /// is.
        /// </summary>
        private string channelListSort = Language.Users + " Desc";

        /// <summary>
        /// Each page is created by its field initializer, which runs before the constructor body,
        /// so Translate and LoadConfig can use the pages at once. Their Panel2 indices come from
        /// the order of the Add calls in Translate, not from the order of these fields.
        /// </summary>
        private readonly Messages messages = new Messages();
        private readonly Display display = new Display();
        private readonly OColors ocolors = new OColors();
        private readonly Highlights highlights = new Highlights();
        private readonly MediaPlayer mediaplayer = new MediaPlayer();
        private readonly Windows windows = new Windows();
        private readonly Logging logging = new Logging();
        private readonly General general = new General();
        private readonly Identd identd = new Identd();
        private readonly Server oserver = new Server();
        private readonly QuickConnect quickConnect = new QuickConnect();
        private readonly Sysinfo sysinfo = new Sysinfo();
        private readonly StatusBar statusbar = new StatusBar();
        private readonly Dcc dcc = new Dcc();
        private readonly UserList userList = new UserList();
        private readonly Away away = new Away();
        private readonly SideBar sidebar = new SideBar();
        /// <summary>
        /// Registry state read once in the constructor and never updated afterwards. SaveConfig
        /// treats it as the current state when it decides whether to register or unregister.
        /// </summary>
        private readonly bool isRegged;

        /// <summary>
        /// Version numbers carried from config.ini to the saved file unchanged; no control in this
        /// dialog edits them.
        /// </summary>
        private long confSkipthisversion;
        private long confVersion;

        /// <summary>
        /// Read from CONF_openrawlog and written back under the same key; no page shows it.
        /// </summary>
        private bool autoRawlog;

        /// <summary>
        /// Toolbar layout as a list of item names separated by '¦'. InitConfig sets the default, a
        /// CONF_tbitems line replaces it, and SaveConfig writes it back untouched.
        /// </summary>
        private string toolBarItems;
        private IContainer components;
        private SplitContainer splitContainer1;
        private TreeView treeView1;
        private Panel panel6;
        private Button button3;
        private Button button1;
        private Button button4;
        private Panel panel15;
        private LinkLabel linkLabel3;
        private Label label98;
        private Label label97;
        private Label label96;
        private Label label95;
        private Label label67;
        private Label label82;
        private PictureBox pictureBox1;
        private TopPanel panel17;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        #endregion

        #region  Links

        /// <summary>
        /// Opens the forum page through Tools.OpenLink. The handler is static because it uses no
        /// state of the form.
        /// </summary>
        private static void LinkLabel3LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            Tools.OpenLink("http://www.chatclient.example/forum/");
        }

        #endregion
        #region Font

        /// <summary>
        /// Sets the localized texts and adds the seventeen page controls to Panel2 after panel15,
        /// which sits at index 0. The resulting indices are: 0 panel15, 1 messages, 2 display, 3
        /// ocolors, 4 highlights, 5 mediaplayer, 6 windows, 7 logging, 8 general, 9 identd, 10
        /// oserver, 11 quickConnect, 12 sysinfo, 13 statusbar, 14 dcc, 15 userList, 16 away and 17
        /// sidebar. ChangeNode and OptionsMouseWheel use these numbers directly, so reordering the
        /// Add calls changes which page each node shows.
        /// </summary>
        private void Translate() {
            // Nodes are found by the Name set in InitializeComponent. If a name does not match,
            // the indexer returns null and the Text assignment throws.
            treeView1.Nodes["Options"].Text = Language.Options;

            treeView1.Nodes["Options"].Nodes["panel1"].Text = Language.Messages;
            splitContainer1.Panel2.Controls.Add(messages);

            treeView1.Nodes["Options"].Nodes["panel18"].Text = Language.Display;
            splitContainer1.Panel2.Controls.Add(display);

            treeView1.Nodes["Options"].Nodes["panel2"].Text = Language.Colors;
            splitContainer1.Panel2.Controls.Add(ocolors);

            treeView1.Nodes["Options"].Nodes["panel3"].Text = Language.Highlights;
            splitContainer1.Panel2.Controls.Add(highlights);

            treeView1.Nodes["Options"].Nodes["panel4"].Text = Language.MediaPlayer;
            splitContainer1.Panel2.Controls.Add(mediaplayer);

            treeView1.Nodes["Options"].Nodes["panel5"].Text = Language.Windows;
            splitContainer1.Panel2.Controls.Add(windows);

            treeView1.Nodes["Options"].Nodes["panel7"].Text = Language.Logging;
            splitContainer1.Panel2.Controls.Add(logging);

            treeView1.Nodes["Options"].Nodes["panel8"].Text = Language.General;
            splitContainer1.Panel2.Controls.Add(general);

            treeView1.Nodes["Options"].Nodes["panel9"].Text = Language.Identd;
            splitContainer1.Panel2.Controls.Add(identd);

            treeView1.Nodes["Options"].Nodes["panel10"].Text = Language.Server;
            splitContainer1.Panel2.Controls.Add(oserver);

            treeView1.Nodes["Options"].Nodes["panel11"].Text = Language.QuickConnect;
            splitContainer1.Panel2.Controls.Add(quickConnect);

            treeView1.Nodes["Options"].Nodes["panel12"].Text = Language.Sysinfo;
            splitContainer1.Panel2.Controls.Add(sysinfo);

            treeView1.Nodes["Options"].Nodes["panel13"].Text = Language.Statusbar;
            splitContainer1.Panel2.Controls.Add(statusbar);

            treeView1.Nodes["Options"].Nodes["panel14"].Text = Language.DCC;
            splitContainer1.Panel2.Controls.Add(dcc);

            treeView1.Nodes["Options"].Nodes["panel16"].Text = Language.Userlist;
            splitContainer1.Panel2.Controls.Add(userList);

            treeView1.Nodes["Options"].Nodes["panel19"].Text = Language.Away;
            splitContainer1.Panel2.Controls.Add(away);

            treeView1.Nodes["Options"].Nodes["panel20"].Text = Language.Sidebar;
            splitContainer1.Panel2.Controls.Add(sidebar);

            // Link labels that live on the pages are wired here, because their handlers need
            // mainForm or this form, which the pages do not hold.
            quickConnect.LinkLabel4.LinkClicked += LinkLabel4LinkClicked;
            sysinfo.LinkLabel6.LinkClicked += LinkLabel6LinkClicked;
            oserver.LinkLabel8.LinkClicked += LinkLabel8LinkClicked;
            mediaplayer.LinkLabel7.LinkClicked += LinkLabel7LinkClicked;

            linkLabel3.Text = Language.Forum;
            label98.Text = Language.OrGotAGreatIdeaForNewFeaturesTryAskingInOur;
            label97.Text = Language.IfYouHaveProblemsUnderstanding;
            label96.Text = Language.ClickOnOneOfTheItemsToTheLeft;
            label95.Text = Language.HereYouCanMakeChanges;
            label67.Text = "ZensaLix " + Language.Options;
            button4.Text = Language.Apply;
            button1.Text = Language.Reset;
            button3.Text = Language.Close;
            // The title bar shows the product name joined to the localized word for options.
            Text = @"ZensaLix - " + Language.Options;
        }
        #endregion

        #region Events

        /// <summary>
        /// Scrolls the standard color grid by one row per wheel event, whatever the size of Delta,
        /// and only while the Colors page (Panel2 index 3) is visible and the grid has rows.
        /// Example: with first visible row 5, a wheel-up event makes it 4 and a wheel-down event
        /// makes it 6. Scrolling stops at row 0 and at RowCount - 1.
        /// </summary>
        private void OptionsMouseWheel(object sender, MouseEventArgs e) {
            if (!splitContainer1.Panel2.Controls[3].Visible || ocolors.ConfStdcolors.RowCount <= 0) return;
            if (e.Delta > 0) {
                if (ocolors.ConfStdcolors.FirstDisplayedScrollingRowIndex > 0) ocolors.ConfStdcolors.FirstDisplayedScrollingRowIndex--;
            } else if (e.Delta < 0) {
                if (ocolors.ConfStdcolors.FirstDisplayedScrollingRowIndex < ocolors.ConfStdcolors.RowCount - 1) ocolors.ConfStdcolors.FirstDisplayedScrollingRowIndex++;
            }
        }

        /// <summary>
        /// Hides all eighteen panels, then shows the one that the selected node's Name maps to. The
        /// names do not follow the panel numbers: panel18 shows index 2 and panel16 shows index 15,
        /// which follows the Add order in Translate. Any other node, such as the root Options node,
        /// falls to the default and shows the welcome panel at index 0.
        /// </summary>
        private void ChangeNode(object sender, TreeViewEventArgs e) {
            // Hiding every panel first leaves exactly one panel visible after each selection,
            // whichever one was showing before.
            splitContainer1.Panel2.Controls[0].Visible = false;
            splitContainer1.Panel2.Controls[1].Visible = false;
            splitContainer1.Panel2.Controls[2].Visible = false;
            splitContainer1.Panel2.Controls[3].Visible = false;
            splitContainer1.Panel2.Controls[4].Visible = false;
            splitContainer1.Panel2.Controls[5].Visible = false;
            splitContainer1.Panel2.Controls[6].Visible = false;
            splitContainer1.Panel2.Controls[7].Visible = false;
            splitContainer1.Panel2.Controls[8].Visible = false;
            splitContainer1.Panel2.Controls[9].Visible = false;
            splitContainer1.Panel2.Controls[10].Visible = false;
            splitContainer1.Panel2.Controls[11].Visible = false;
            splitContainer1.Panel2.Controls[12].Visible = false;
            splitContainer1.Panel2.Controls[13].Visible = false;
            splitContainer1.Panel2.Controls[14].Visible = false;
            splitContainer1.Panel2.Controls[15].Visible = false;
            splitContainer1.Panel2.Controls[16].Visible = false;
            splitContainer1.Panel2.Controls[17].Visible = false;

            // AfterSelect fires after the selection has changed, so SelectedNode is already the
            // node the user just picked.
            switch (treeView1.SelectedNode.Name) {
                case "panel1":
                    splitContainer1.Panel2.Controls[1].Visible = true;
                    break;
                case "panel18":
                    splitContainer1.Panel2.Controls[2].Visible = true;
                    break;
                case "panel2":
                    splitContainer1.Panel2.Controls[3].Visible = true;
                    break;
                case "panel3":
                    splitContainer1.Panel2.Controls[4].Visible = true;
                    break;
                case "panel4":
                    splitContainer1.Panel2.Controls[5].Visible = true;
                    break;
                case "panel5":
                    splitContainer1.Panel2.Controls[6].Visible = true;
                    break;
                case "panel7":
                    splitContainer1.Panel2.Controls[7].Visible = true;
                    break;
                case "panel8":
                    splitContainer1.Panel2.Controls[8].Visible = true;
                    break;
                case "panel9":
                    splitContainer1.Panel2.Controls[9].Visible = true;
                    break;
                case "panel10":
                    splitContainer1.Panel2.Controls[10].Visible = true;
                    break;
                case "panel11":
                    splitContainer1.Panel2.Controls[11].Visible = true;
                    break;
                case "panel12":
                    splitContainer1.Panel2.Controls[12].Visible = true;
                    break;
                case "panel13":
                    splitContainer1.Panel2.Controls[13].Visible = true;
                    break;
                case "panel14":
                    splitContainer1.Panel2.Controls[14].Visible = true;
                    break;
                case "panel16":
                    splitContainer1.Panel2.Controls[15].Visible = true;
                    break;
                case "panel19":
                    splitContainer1.Panel2.Controls[16].Visible = true;
                    break;
                case "panel20":
                    splitContainer1.Panel2.Controls[17].Visible = true;
                    break;
                default:
                    splitContainer1.Panel2.Controls[0].Visible = true;
                    break;
            }
        }
        #endregion

        #region SetConf
        /// <summary>
        /// Seeds defaults that LoadConfig may overwrite. Tools.InitColors fills the ConfColors
        /// table and the toolbar item list is rebuilt. Button1Click also calls it, after the user
        /// confirms a reset.
        /// </summary>
        private void InitConfig() {
            Tools.InitColors(ocolors.ConfColors);

            // Builds the default toolbar list: tsb1 to tsb17 followed by tsb20, eighteen names
            // joined by (char)166, the '¦' character this file uses as its list separator. No
            // separator follows the last name.
            var sb = new StringBuilder();
            sb.Append("tsb1");
            sb.Append((char)166);
            sb.Append("tsb2");
            sb.Append((char)166);
            sb.Append("tsb3");
            sb.Append((char)166);
            sb.Append("tsb4");
            sb.Append((char)166);
            sb.Append("tsb5");
            sb.Append((char)166);
            sb.Append("tsb6");
            sb.Append((char)166);
            sb.Append("tsb7");
            sb.Append((char)166);
            sb.Append("tsb8");
            sb.Append((char)166);
            sb.Append("tsb9");
            sb.Append((char)166);
            sb.Append("tsb10");
            sb.Append((char)166);
            sb.Append("tsb11");
            sb.Append((char)166);
            sb.Append("tsb12");
            sb.Append((char)166);
            sb.Append("tsb13");
            sb.Append((char)166);
            sb.Append("tsb14");
            sb.Append((char)166);
            sb.Append("tsb15");
            sb.Append((char)166);
            sb.Append("tsb16");
            sb.Append((char)166);
            sb.Append("tsb17");
            sb.Append((char)166);
            sb.Append("tsb20");

            toolBarItems = sb.ToString();
        }
        #endregion

        #region GetConf
        /// <summary>
        /// Parses config.ini into the page controls and the pass-through fields, then fills lists
        /// that come from elsewhere: the highlight ignore list, the away items and the network
        /// combo box. If config.ini is missing it returns at once, so none of that later filling
        /// runs and the controls keep their designer values. Unknown keys are only logged, but a
        /// color part that Convert.ToInt32 cannot parse throws out of this method and out of the
        /// constructor.
        /// </summary>
        private void LoadConfig() {
            // lock(this) lets only one call at a time run on this instance; it does not protect
            // the files on disk.
            lock(this) {
                // p is reused for every line, with p[0] holding the key and p[1] the value.
                var p = new string[2];

                if (!File.Exists(MainForm.ConfDir + Path.DirectorySeparatorChar + "config.ini")) return;

                var confFile = new Collection<string>();
                // ReSharper disable AssignNullToNotNullAttribute
                using (var confReader = new StreamReader(MainForm.ConfDir + Path.DirectorySeparatorChar + "config.ini")) {
                    // ReSharper restore AssignNullToNotNullAttribute
                    while (confReader.Peek() >= 0) confFile.Add(confReader.ReadLine());
                }

                // Each line is split at its first '=' only, so a value may itself contain '='.
                // Example: CONF_quitmsg=a=b gives the key CONF_quitmsg and the value a=b. Lines
                // without '=', such as section headers like [Messages] and blank lines, are
                // skipped.
                for (int i = 0; i < confFile.Count; i++) {
                    string atemp = confFile[i];
                    int j = atemp.IndexOf("=");
                    if (j <= -1) continue;

                    p[0] = atemp.Substring(0, j);
                    j += 1;
                    p[1] = atemp.Substring(j, atemp.Length - j);
                    // A boolean key is true only when its value is the text true in any letter
                    // case. SaveConfig writes True or False, and anything else, including an empty
                    // value, reads as false.
                    switch (p[0]) {
                        case "CONF_usetimestamp":
                            messages.ConfUsetimestamp.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                            break;
                        case "CONF_timestamp":
                            //migrate old timestamps
                            if (p[1] == "[%h:%m:%s]") p[1] = "[%hh:%ii:%ss]";
                            // A timestamp in the older [%h:%m:%s] form has already been rewritten
                            // above to the [%hh:%ii:%ss] form before it reaches the text box. Any
                            // other pattern is kept as written.
                            messages.ConfTimestamp.Text = p[1];
                            break;
                        case "CONF_prefixsys":
                            messages.ConfPrefixsys.Text = p[1];
                            break;
                        case "CONF_prefixuser":
                            messages.ConfPrefixuser.Text = p[1];
                            break;
                        case "CONF_prefixctcp":
                            messages.ConfPrefixctcp.Text = p[1];
                            break;
                        case "CONF_prefixemote":
                            messages.ConfPrefixemote.Text = p[1];
                            break;
                        // The older key CONF_stripbold sets the same checkbox as CONF_stripmirc.
                        // SaveConfig writes only CONF_stripmirc, and when both keys appear the
                        // later line in the file wins.
                        case "CONF_stripbold":
                            messages.ConfStripmirc.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                            break;
                        case "CONF_stripmirc":
                            messages.ConfStripmirc.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                            break;
                        case "CONF_font":
                            messages.Conffont.Text = p[1];
                            break;
                        case "CONF_winampmsg1":
                            mediaplayer.ConfWinampmsg1.Text = p[1];
                            break;
                        case "CONF_winampmsg2":
                            mediaplayer.ConfWinampmsg2.Text = p[1];
                            break;
                        case "CONF_winamppath":
                            mediaplayer.ConfWinamp.Text = p[1];
                            break;
                        case "CONF_winampm3u":
                            mediaplayer.ConfWinampm3U.Text = p[1];
                            break;
                        case "CONF_winampplmax":
                            // Numeric boxes pass their current Value, converted to int, as the
                            // second argument of Tools.ToInt. Assigning a number outside the box's
                            // Minimum..Maximum range makes NumericUpDown throw
                            // ArgumentOutOfRangeException.
                            mediaplayer.ConfWinampplmax.Value = Tools.ToInt(p[1], Convert.ToInt32(mediaplayer.ConfWinampplmax.Value));
                            break;
                        case "CONF_winampouttype1":
                            mediaplayer.ConfWinampouttype1.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                            break;
                        case "CONF_winampouttype2":
                            mediaplayer.ConfWinampouttype2.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                            break;
                        case "CONF_mediaplayer":
                            // A combo box index from the file must be -1 or inside the item count;
                            // any other number makes the SelectedIndex setter throw
                            // ArgumentOutOfRangeException.
                            mediaplayer.ConfMediaplayer.SelectedIndex = Tools.ToInt(p[1], mediaplayer.ConfMediaplayer.SelectedIndex);
                            break;
                        case "CONF_toolbar":
                            windows.ConfToolbar.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                            break;
                        case "CONF_dockbarvis":
                            windows.ConfDockbarvis.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                            break;
                        case "CONF_ircmaximized":
                            windows.ConfIrcmaximized.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                            break;
                        case "CONF_colors":
                            // Older color format on one line: each '¦'-separated entry is an r,g,b
                            // triple for color key position+1. Example: 255,0,0¦10,20,30 sets key
                            // 1 to red and key 2 to (10,20,30). Entries without exactly three
                            // parts, or with a negative part, are skipped. A part above 255 makes
                            // Color.FromArgb throw.
                            string[] colors = p[1].Split('¦');
                            for (int c = 0; c < colors.Length; c++) {
                                string[] num = colors[c].Split(',');
                                if (num.Length != 3) continue;
                                int r = Convert.ToInt32(num[0]);
                                int green = Convert.ToInt32(num[1]);
                                int b = Convert.ToInt32(num[2]);
                                if (r <= -1 || green <= -1 || b <= -1) continue;
                                // Remove followed by Add replaces the entry whether or not the key
                                // existed before.
                                ocolors.ConfColors.Remove(c + 1);
                                ocolors.ConfColors.Add(c + 1, Color.FromArgb(r, green, b));
                            }
                            // Redraws the grid right away. The InitColors call after the loop
                            // repeats this once all keys have been read.
                            InitColors();
                            break;
                        default:
                            // Per-key color lines, as SaveConfig writes them. The 11 in Substring
                            // is the length of CONF_color_, so CONF_color_17=0,0,0 gives index 17.
                            // A suffix that is not a number, or a negative color part, skips the
                            // line. The continue here moves on to the next line of the file, not
                            // out of a switch.
                            if (p[0].StartsWith("CONF_color_")) {
                                int index = Tools.ToInt(p[0].Substring(11, p[0].Length - 11), -1);
                                if (index <= -1) continue;
                                // colors was declared in the CONF_colors section, but every
                                // section of one switch block shares a single scope, so it is
                                // reused here and below as a scratch array.
                                colors = p[1].Split(',');
                                if (colors.Length != 3) continue;
                                int r = Convert.ToInt32(colors[0]);
                                int green = Convert.ToInt32(colors[1]);
                                int b = Convert.ToInt32(colors[2]);
                                if (r <= -1 || green <= -1 || b <= -1) continue;
                                ocolors.ConfColors.Remove(index);
                                ocolors.ConfColors.Add(index, Color.FromArgb(r, green, b));
                                continue;
                            }
                            switch (p[0]) {
                                case "CONF_tabcheck":
                                    string[] tabcheck = p[1].Split('¦');
                                    // Eleven flags is an older layout. Positions 2 and 9 are
                                    // dropped, positions 0 and 1 map to keys 1 and 2, and
                                    // positions 3 to 8 and 10 keep their own number as the key.
                                    // Example: position 4 sets key 4 and position 10 sets key 10.
                                    if (tabcheck.Length == 11) {
                                        for (int d = 0; d < tabcheck.Length; d++) {
                                            switch (d) {
                                                case 2:
                                                case 9:
                                                    break;
                                                default:
                                                    int key = d == 0 || d == 1 ? d + 1 : d;
                                                    if (windows.ConfTabcheck.ContainsKey(key)) {
                                                        windows.ConfTabcheck.Remove(key);
                                                        windows.ConfTabcheck.Add(key, string.Compare(tabcheck[d], "true", StringComparison.OrdinalIgnoreCase) == 0);
                                                    }
                                                    break;
                                            }
                                        }
                                    } else {
                                        // Any other count maps position d to key d+1. SaveConfig
                                        // writes nine flags, so a file it wrote sets keys 1 to 9.
                                        // Only keys already present in ConfTabcheck are replaced,
                                        // so flags with no matching key are ignored.
                                        for (int d = 0; d < tabcheck.Length; d++) {
                                            if (windows.ConfTabcheck.ContainsKey(d + 1)) {
                                                windows.ConfTabcheck.Remove(d + 1);
                                                windows.ConfTabcheck.Add(d + 1, string.Compare(tabcheck[d], "true", StringComparison.OrdinalIgnoreCase) == 0);
                                            }
                                        }
                                    }
                                    // InitTabs is called once after either branch, so the page can
                                    // reflect the updated ConfTabcheck values.
                                    windows.InitTabs();
                                    break;
                                case "CONF_openwinmsg":
                                    windows.ConfOpenwinmsg.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_openwinpriv":
                                    windows.ConfOpenwinpriv.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_showtopic":
                                    windows.ConfShowtopic.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_usehighlight":
                                    highlights.ConfUsehighlight.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_flash1":
                                    highlights.ConfFlash1.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_flash3":
                                    highlights.ConfFlash3.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_highflashtime":
                                    highlights.ConfHighflashtime.Value = Tools.ToInt(p[1], Convert.ToInt32(highlights.ConfHighflashtime.Value));
                                    break;
                                case "CONF_highlight":
                                    // The highlight list is replaced, not merged. Blank entries
                                    // are skipped, including the empty piece that follows the
                                    // trailing '¦' SaveConfig writes.
                                    highlights.ConfHighlight.Items.Clear();
                                    colors = p[1].Split('¦');
                                    for (int c = 0; c < colors.Length; c++) {
                                        if (!string.IsNullOrEmpty(colors[c].Trim())) highlights.ConfHighlight.Items.Add(colors[c]);
                                    }
                                    break;
                                case "CONF_flashwhole":
                                    highlights.ConfFlashwhole.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_highwhois":
                                    highlights.ConfHighwhois.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_privwhois":
                                    highlights.ConfPrivwhois.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_highballoon":
                                    highlights.ConfHighballoon.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_animateicon":
                                    highlights.ConfAnimateicon.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_balloontext":
                                    highlights.ConfBalloon.Text = p[1];
                                    break;
                                case "CONF_balloonlength":
                                    highlights.ConfBalloonlength.Value = Tools.ToInt(p[1], Convert.ToInt32(highlights.ConfBalloonlength.Value));
                                    break;
                                case "CONF_hlsoundfile":
                                    highlights.ConfHlsoundfile.Text = p[1];
                                    break;
                                case "CONF_hlsound1":
                                    highlights.ConfHlsound1.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_hlsound2":
                                    highlights.ConfHlsound2.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_hlsound3":
                                    highlights.ConfHlsound3.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_customcolors":
                                    //customcolors
                                    colors = p[1].Split('¦');
                                    ocolors.CustomColors.Clear();
                                    // Each non-empty piece is one integer color value. The
                                    // trailing separator from SaveConfig leaves an empty last
                                    // piece, which is skipped; a piece that is not a number makes
                                    // Convert.ToInt32 throw.
                                    for (int c = 0; c < colors.Length; c++) if (!string.IsNullOrEmpty(colors[c])) ocolors.CustomColors.Add(Convert.ToInt32(colors[c]));
                                    break;
                                case "CONF_openhighwin":
                                    highlights.ConfOpenhighwin.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_logfolder":
                                    logging.ConfLogfolder.Text = p[1];
                                    break;
                                case "CONF_logprivchat":
                                    logging.ConfLogprivchat.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_logchannels":
                                    logging.ConfLogchannels.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_logservers":
                                    logging.ConfLogservers.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_logmakefolder":
                                    logging.ConfLogmakefolder.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_logusetimestamp":
                                    logging.ConfLogusetimestamp.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_logtimestamp":
                                    logging.ConfLogtimestamp.Text = p[1];
                                    break;
                                case "CONF_logstripmirc":
                                    logging.ConfLogstripmirc.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_splitlogsbydate":
                                    logging.ConfSplitlogsbydate.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_usetray":
                                    general.ConfUsetray.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_minimizetray":
                                    general.ConfMinimizetray.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_autoupdate":
                                    general.ConfAutoupdate.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_betaupdate":
                                    general.ConfBetaupdate.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_autoinvite":
                                    general.ConfAutoinvite.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_alwaysontop":
                                    general.ConfAlwaysontop.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_keepopen":
                                    general.ConfKeepopen.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_rejoinkick":
                                    general.ConfRejoinkick.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_linksdefault":
                                    // Default and custom link handling are stored as one flag. The
                                    // two checkboxes are always set to opposite states, and only
                                    // the default one is saved.
                                    if (string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0) {
                                        general.ConfLinksdefault.Checked = true;
                                        general.ConfLinkscustom.Checked = false;
                                    } else {
                                        general.ConfLinksdefault.Checked = false;
                                        general.ConfLinkscustom.Checked = true;
                                    }
                                    break;
                                case "CONF_linksbrowser":
                                    general.ConfLinksbrowser.Text = p[1];
                                    break;
                                case "CONF_userlistmulti":
                                    userList.ConfUserlistmulti.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_nickcolors":
                                    messages.ConfNickcolors.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_useident":
                                    identd.ConfUseident.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_identnick":
                                    identd.ConfIdentnick.Text = p[1];
                                    break;
                                case "CONF_identsys":
                                    identd.ConfIdentsys.Text = p[1];
                                    break;
                                case "CONF_identport":
                                    identd.ConfIdentport.Text = p[1];
                                    break;
                                case "CONF_autoreconnect":
                                    oserver.ConfAutoreconnect.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_retryafter":
                                    oserver.ConfRetryafter.Value = Tools.ToInt(p[1], Convert.ToInt32(oserver.ConfRetryafter.Value));
                                    break;
                                case "CONF_autoretrytimes":
                                    oserver.ConfAutoretrytimes.Value = Tools.ToInt(p[1], Convert.ToInt32(oserver.ConfAutoretrytimes.Value));
                                    break;
                                case "CONF_autoretry":
                                    oserver.ConfAutoretry.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_quitmsg":
                                    oserver.ConfQuitmsg.Text = p[1];
                                    break;
                                case "CONF_partmsg":
                                    oserver.ConfPartmsg.Text = p[1];
                                    break;
                                case "CONF_defaultban":
                                    oserver.ConfDefaultban.Text = p[1];
                                    break;
                                case "CONF_quickconnect":
                                    quickConnect.ConfQuickconnect.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_usernick":
                                    quickConnect.ConfUsernick.Text = p[1];
                                    break;
                                case "CONF_nick2":
                                    quickConnect.ConfNick2.Text = p[1];
                                    break;
                                case "CONF_nick":
                                    quickConnect.ConfNick.Text = p[1];
                                    break;
                                case "CONF_realname":
                                    quickConnect.ConfRealname.Text = p[1];
                                    break;
                                case "CONF_serverhost":
                                    quickConnect.ConfServerhost.Text = p[1];
                                    break;
                                case "CONF_serverport":
                                    quickConnect.ConfServerport.Text = p[1];
                                    break;
                                case "CONF_autojoin":
                                    quickConnect.ConfAutojoin.Text = p[1];
                                    break;
                                case "CONF_dockbar":
                                    confDockbar = p[1];
                                    break;
                                case "CONF_bw":
                                    // Text that is not one of the listed bandwidths selects the
                                    // first item instead, but Bandwidth still receives the raw
                                    // text from the file.
                                    if (sysinfo.ConfBw.Items.Contains(p[1])) sysinfo.ConfBw.SelectedItem = p[1];
                                    else sysinfo.ConfBw.SelectedIndex = 0;
                                    sysinfo.Bandwidth = p[1];
                                    break;
                                case "CONF_sysinfo":
                                    // There is one CONF_sysinfo line per trigger, in the form
                                    // trigger¦output. Only lines with exactly two parts are used,
                                    // and a repeated trigger replaces the earlier output. An
                                    // output that itself contains '¦' splits into more parts and
                                    // is skipped.
                                    var cfSysInfo = p[1].Split('¦');
                                    if (cfSysInfo.Length == 2) {
                                        if (sysinfo.SysInfo.ContainsKey(cfSysInfo[0])) sysinfo.SysInfo.Remove(cfSysInfo[0]);
                                        sysinfo.SysInfo.Add(cfSysInfo[0], cfSysInfo[1]);
                                    }
                                    break;
                                case "CONF_statusbar":
                                    statusbar.ConfStatusbar.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_statusinfo":
                                    statusbar.ConfStatusinfo.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_statusnick":
                                    statusbar.ConfStatusnick.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_statuslag":
                                    statusbar.ConfStatuslag.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_statuswinamp":
                                    statusbar.ConfStatuswinamp.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_statusbw":
                                    statusbar.ConfStatusbw.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_statusinterval":
                                    statusbar.ConfStatusinterval.Value = Tools.ToInt(p[1], Convert.ToInt32(statusbar.ConfStatusinterval.Value));
                                    break;
                                case "CONF_statusclick":
                                    statusbar.ConfStatusclick.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                // The older key CONF_opendcc feeds the same checkbox as
                                // CONF_dccauto, and only CONF_dccauto is written on save.
                                case "CONF_opendcc":
                                case "CONF_dccauto":
                                    dcc.ConfDccauto.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_openrawlog":
                                    autoRawlog = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_autogetip":
                                    dcc.ConfAutogetip.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    // The external IP box stays editable only while automatic IP
                                    // detection is off, so it is enabled as the opposite of the
                                    // checkbox.
                                    dcc.ConfDccexip.Enabled = !(string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0);
                                    break;
                                case "CONF_dccexip":
                                    dcc.ConfDccexip.Text = p[1];
                                    break;
                                case "CONF_dccpath":
                                    dcc.ConfDccpath.Text = p[1];
                                    break;
                                case "CONF_dccpstart":
                                    dcc.ConfDccpstart.Value = Tools.ToInt(p[1], Convert.ToInt32(dcc.ConfDccpstart.Value));
                                    break;
                                case "CONF_dccpend":
                                    dcc.ConfDccpend.Value = Tools.ToInt(p[1], Convert.ToInt32(dcc.ConfDccpend.Value));
                                    break;
                                case "CONF_tbitems":
                                    toolBarItems = p[1];
                                    break;
                                case "CONF_confirmclose":
                                    general.ConfConfirmclose.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_confirmdisconnect":
                                    general.ConfConfirmdisconnect.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_autocopy":
                                    messages.ConfAutocopy.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_autofocusinput":
                                    messages.ConfAutofocusinput.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_windowheight":
                                    confWindowheight = p[1];
                                    break;
                                case "CONF_windowwidth":
                                    confWindowwidth = p[1];
                                    break;
                                case "CONF_windowx":
                                    confWindowx = p[1];
                                    break;
                                case "CONF_windowy":
                                    confWindowy = p[1];
                                    break;
                                case "CONF_windowmode":
                                    confWindowmode = p[1];
                                    break;
                                case "CONF_highnotice":
                                    highlights.ConfHighnotice.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_trayclose":
                                    general.ConfTrayclose.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_randomquit":
                                    oserver.ConfRandomquit.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_userlistprew":
                                    userList.ConfUserlistprew.SelectedIndex = Tools.ToInt(p[1], userList.ConfUserlistprew.SelectedIndex);
                                    break;
                                case "CONF_userlistprey":
                                    userList.ConfUserlistprey.SelectedIndex = Tools.ToInt(p[1], userList.ConfUserlistprey.SelectedIndex);
                                    break;
                                case "CONF_userlistpreu":
                                    userList.ConfUserlistpreu.SelectedIndex = Tools.ToInt(p[1], userList.ConfUserlistpreu.SelectedIndex);
                                    break;
                                case "CONF_userlistpreo":
                                    userList.ConfUserlistpreo.SelectedIndex = Tools.ToInt(p[1], userList.ConfUserlistpreo.SelectedIndex);
                                    break;
                                case "CONF_userlistpreh":
                                    userList.ConfUserlistpreh.SelectedIndex = Tools.ToInt(p[1], userList.ConfUserlistpreh.SelectedIndex);
                                    break;
                                case "CONF_userlistprev":
                                    userList.ConfUserlistprev.SelectedIndex = Tools.ToInt(p[1], userList.ConfUserlistprev.SelectedIndex);
                                    break;
                                case "CONF_userlistfont":
                                    userList.ConfUserlistfont.Text = p[1];
                                    break;
                                case "CONF_userlistsort":
                                    userList.ConfUserlistsort.SelectedIndex = Tools.ToInt(p[1], userList.ConfUserlistsort.SelectedIndex);
                                    break;
                                case "CONF_userliststrip":
                                    userList.ConfUserliststrip.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_userlistvis":
                                    userList.ConfUserlistvis.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_savemainwin":
                                    windows.ConfSavemainwin.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_savechannels":
                                    windows.ConfSavechannels.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_confirmclosemdi":
                                    general.ConfConfirmclosemdi.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_userlistyourpre":
                                    userList.ConfUserlistyourpre.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_minimizemdi":
                                    windows.ConfMinimizemdi.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_randomnp":
                                    mediaplayer.ConfRandomnp.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_useaway":
                                    away.ConfUseaway.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_autoaway":
                                    away.ConfAutoaway.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_autoback":
                                    away.ConfAutoback.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_autoawaymin":
                                    away.ConfAutoawaymin.Value = Tools.ToInt(p[1], Convert.ToInt32(away.ConfAutoawaymin.Value));
                                    break;
                                case "CONF_backgroundimg":
                                    display.ConfBackgroundimg.Text = p[1];
                                    break;
                                case "CONF_cbackgroundimg":
                                    display.ConfCbackgroundimg.Text = p[1];
                                    break;
                                case "CONF_usetrans":
                                    display.ConfUsetrans.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_bglayout":
                                    // Layouts are stored by their display text, and the item whose
                                    // text matches is selected. If nothing matches, the previous
                                    // selection stays.
                                    for (int g = 0; g < display.ConfBglayout.Items.Count; g++) if (display.ConfBglayout.Items[g].ToString() == p[1]) display.ConfBglayout.SelectedIndex = g;
                                    break;
                                case "CONF_mainbglayout":
                                    for (int g = 0; g < display.ConfMainbglayout.Items.Count; g++) if (display.ConfMainbglayout.Items[g].ToString() == p[1]) display.ConfMainbglayout.SelectedIndex = g;
                                    break;
                                case "CONF_hidetaskbar":
                                    general.ConfHidetaskbar.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_tabcompletesuffix":
                                    general.ConfTabcompletesuffix.Text = p[1];
                                    break;
                                case "CONF_firstwordsuffix":
                                    general.ConfFirstwordsuffix.Text = p[1];
                                    break;
                                case "CONF_logprivlast":
                                    logging.ConfLogprivlast.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_logprivnum":
                                    logging.ConfLogprivnum.Value = Tools.ToInt(p[1], Convert.ToInt32(logging.ConfLogprivnum.Value));
                                    break;
                                case "CONF_logchanlast":
                                    logging.ConfLogchanlast.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_logchannum":
                                    logging.ConfLogchannum.Value = Tools.ToInt(p[1], Convert.ToInt32(logging.ConfLogchannum.Value));
                                    break;
                                case "CONF_channeltitles":
                                    windows.ConfChanneltitles.Text = p[1];
                                    break;
                                case "CONF_servertitles":
                                    windows.ConfServertitles.Text = p[1];
                                    break;
                                case "CONF_privtitles":
                                    windows.ConfPrivtitles.Text = p[1];
                                    break;
                                case "CONF_globshortkey":
                                    general.ConfGlobshortkey.Text = p[1];
                                    break;
                                case "CONF_lang":
                                    general.ConfLang.SelectedItem = p[1];
                                    break;
                                case "CONF_sidebar":
                                    sidebar.ConfSidebarvis.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_sidebardock":
                                    sideBarDock = p[1];
                                    break;
                                case "CONF_sidebarw":
                                    // The sidebar width keeps its current value as the second
                                    // argument of Tools.ToInt, alongside the text from the file.
                                    // It has no control and is written back under CONF_sidebarw.
                                    sideBarWidth = Tools.ToInt(p[1], sideBarWidth);
                                    break;
                                case "CONF_sidebarfontws":
                                    sidebar.ConfSidebarfontws.SelectedIndex = Tools.ToInt(p[1], sidebar.ConfSidebarfontws.SelectedIndex);
                                    break;
                                case "CONF_sidebarfontwc":
                                    sidebar.ConfSidebarfontwc.SelectedIndex = Tools.ToInt(p[1], sidebar.ConfSidebarfontwc.SelectedIndex);
                                    break;
                                case "CONF_sidebarfontwp":
                                    sidebar.ConfSidebarfontwp.SelectedIndex = Tools.ToInt(p[1], sidebar.ConfSidebarfontwp.SelectedIndex);
                                    break;
                                case "CONF_sidebarfontwt":
                                    sidebar.ConfSidebarfontwt.SelectedIndex = Tools.ToInt(p[1], sidebar.ConfSidebarfontwt.SelectedIndex);
                                    break;
                                case "CONF_sidebarfontwpr":
                                    sidebar.ConfSidebarfontwpr.SelectedIndex = Tools.ToInt(p[1], sidebar.ConfSidebarfontwpr.SelectedIndex);
                                    break;
                                case "CONF_sidebarfontwy":
                                    sidebar.ConfSidebarfontwy.SelectedIndex = Tools.ToInt(p[1], sidebar.ConfSidebarfontwy.SelectedIndex);
                                    break;
                                case "CONF_sidebarfontwco":
                                    sidebar.ConfSidebarfontwco.SelectedIndex = Tools.ToInt(p[1], sidebar.ConfSidebarfontwco.SelectedIndex);
                                    break;
                                case "CONF_sidebarfontwho":
                                    sidebar.ConfSidebarfontwho.SelectedIndex = Tools.ToInt(p[1], sidebar.ConfSidebarfontwho.SelectedIndex);
                                    break;
                                case "CONF_sidebarfontwv":
                                    sidebar.ConfSidebarfontwv.SelectedIndex = Tools.ToInt(p[1], sidebar.ConfSidebarfontwv.SelectedIndex);
                                    break;
                                case "CONF_sidebarfontwn":
                                    sidebar.ConfSidebarfontwn.SelectedIndex = Tools.ToInt(p[1], sidebar.ConfSidebarfontwn.SelectedIndex);
                                    break;
                                case "CONF_sidebarstrip":
                                    sidebar.ConfSidebarstrip.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_sidebarpre":
                                    sidebar.ConfSidebarpre.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_sidebarfont":
                                    sidebar.ConfSidebarfont.Text = p[1];
                                    break;
                                case "CONF_sideusersfollow":
                                    sidebar.ConfSideusersfollow.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_sideshowusers":
                                    sidebar.ConfSideshowusers.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_sideshowicons":
                                    sidebar.ConfSideshowicons.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_chanliststart":
                                    quickConnect.ConfChanliststart.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_chanlist":
                                    quickConnect.ConfChanlistlist.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_ctcpdisable":
                                    general.ConfCtcpdisable.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_version":
                                    confVersion = Tools.ConvertToLong(p[1], confVersion);
                                    break;
                                case "CONF_hlsoundstatus":
                                    statusbar.ConfHlsoundstatus.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_autofocuswin":
                                    windows.ConfAutofocuswin.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_sortwin":
                                    windows.ConfSortwin.SelectedIndex = Tools.ToInt(p[1], windows.ConfSortwin.SelectedIndex);
                                    break;
                                case "CONF_skipthisversion":
                                    confSkipthisversion = Tools.ConvertToLong(p[1], confSkipthisversion);
                                    break;
                                case "CONF_onlyonecopy":
                                    general.ConfOnlyonecopy.Checked = string.Compare(p[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_channellistSort":
                                    channelListSort = p[1];
                                    break;
                                case "CONF_defaultenc":
                                    // The encoding is stored as an integer and assigned to the
                                    // combo box's SelectedValue. Text that is not a number becomes
                                    // -1 before the assignment.
                                    var encoding = Tools.ToInt(p[1], -1);
                                    oserver.ConfDefaultenc.SelectedValue = encoding;
                                    break;
                                default:
                                    // Host lines arrive as CONF_dcchosts_N keys and are appended
                                    // in file order, each followed by a newline. N itself is not
                                    // used, so gaps left by skipped blank lines do not matter.
                                    if (p[0].StartsWith("CONF_dcchosts_")) dcc.ConfDcchosts.AppendText(p[1] + Environment.NewLine);
                                    else Tools.SDebug("Unknown Options: " + p[0]);
                                    break;
                            }
                            break;
                    }
                }
                // Once all keys are read, the highlight and away pages refresh their dependent
                // states. The grid is then rebuilt from the final color table, which several
                // CONF_color_ lines may have changed.
                highlights.ToggleHighlight();
                away.ToggleAway();
                InitColors();

                highlights.ConfIgnorehl.Items.Clear();
                // The ignore entries are copied item by item into the list box. SaveConfig later
                // writes that list box back to ignore.ini as type 2 lines.
                for (int i = 0; i < ZensaLix.Options.HighlightIgnoreList.Count; i++) highlights.ConfIgnorehl.Items.Add(ZensaLix.Options.HighlightIgnoreList[i]);

                away.AwayItems.Clear();
                // Away settings come from the main form, keyed by network, and are copied into the
                // page's own dictionary entry by entry. SaveConfig writes them from there.
                foreach (var kvp in mainForm.Away.Items) away.AwayItems[kvp.Key] = kvp.Value;
                away.ConfNetworks.Items.Clear();
                // Other Networks is added first, so it is always item 0. SelectedIndex is set to 0
                // at the end, so the page opens on it.
                away.ConfNetworks.Items.Add("Other Networks");
                foreach (string network in away.AwayItems.Keys) {
                    // Networks are gathered from three sources: away items, connected servers and
                    // servers.ini. The Contains check keeps each name only once. Blank names are
                    // logged but still added.
                    if (!away.ConfNetworks.Items.Contains(network)) {
                        if (string.IsNullOrEmpty(network.Trim())) Tools.SDebug("Awayitems network = nothing? ");
                        away.ConfNetworks.Items.Add(network);
                    }
                }
                // Only the values of the server collection are read; each connected server adds
                // its Network name when it is not already listed.
                foreach (ZensaLix.Server srv in mainForm.ServerControl.Servers.Values) {
                    if (!away.ConfNetworks.Items.Contains(srv.Network)) {
                        if (string.IsNullOrEmpty(srv.Network.Trim())) Tools.SDebug("Serveritems network = nothing? (" + srv.Network + " - " + srv.Host + ")");
                        away.ConfNetworks.Items.Add(srv.Network);
                    }
                }
                // Find hidden networks
                var p2 = new string[2];

                // Only lines whose key begins with server are read. Their value must have more
                // than nine '¦' fields, and field 0 is taken as the network name. Example: a value
                // with ten fields whose first field is Net1 adds Net1 unless it is already in the
                // list.
                if (File.Exists(MainForm.ConfDir + Path.DirectorySeparatorChar + "servers.ini")) {
                // ReSharper disable AssignNullToNotNullAttribute
                    using (var confReader = new StreamReader(MainForm.ConfDir + Path.DirectorySeparatorChar + "servers.ini")) {
                        // ReSharper restore AssignNullToNotNullAttribute
                        while (confReader.Peek() >= 0) {
                            string atemp = confReader.ReadLine();
                            int j = atemp.IndexOf("=");
                            if (j > -1) {
                                p2[0] = atemp.Substring(0, j);
                                j += 1;
                                p2[1] = atemp.Substring(j, atemp.Length - j);
                                if (p2[0].StartsWith("server")) {
                                    var s = p2[1].Split('¦');
                                    if (s.Length > 9 && !away.ConfNetworks.Items.Contains(s[0])) {
                                        if (string.IsNullOrEmpty(s[0].Trim())) Tools.SDebug("Awayitems2 network = nothing? ");
                                        away.ConfNetworks.Items.Add(s[0]);
                                    }
                                }
                            }
                        }
                    }
                }

                // Index 0 is always the Other Networks entry added above.
                away.ConfNetworks.SelectedIndex = 0;

                //update
                general.ConfUsetrayCheckedChanged(this, EventArgs.Empty);
                // Setting Checked raises CheckedChanged only when the value actually changes.
                // These handlers, and the tray one just above, are therefore called directly, so
                // the loaded state is applied even when it equals the designer default.
                logging.ConfLogprivchatCheckedChanged(this, EventArgs.Empty);
                logging.ConfLogchannelsCheckedChanged(this, EventArgs.Empty);
                sidebar.ConfSideshowusersCheckedChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        #region InitColors
        /// <summary>
        /// Rebuilds the color grid from scratch: it clears all rows, then adds section headers and
        /// color pairs in a fixed order. Each AddColor call names one or two keys of
        /// ocolors.ConfColors, with the localized label to show beside each, and -1 means the slot
        /// holds no color. Called from the constructor, after the older CONF_colors key, and at the
        /// end of LoadConfig.
        /// </summary>
        private void InitColors() {
            ocolors.ConfStdcolors.Rows.Clear();

            // A first key of -1 makes a section header row, here for the message colors.
            AddColor(ocolors.ConfStdcolors, Language.Messages, -1, string.Empty, -1);
            AddColor(ocolors.ConfStdcolors, Language.Background, 22, Language.Normal, 17);
            AddColor(ocolors.ConfStdcolors, Language.Your, 31, Language.System, 18);
            AddColor(ocolors.ConfStdcolors, Language.Highlights, 19, Language.Action
                                                                        , 20);
            AddColor(ocolors.ConfStdcolors, Language.CTCP, 21, Language.Joins, 43);
            AddColor(ocolors.ConfStdcolors, Language.Parts, 44, Language.Quit
                                                                        , 45);
            AddColor(ocolors.ConfStdcolors, Language.Topic, 46, Language.Mode, 47);
            AddColor(ocolors.ConfStdcolors, Language.Names, 48, Language.Whois
                                                                        , 49);
            AddColor(ocolors.ConfStdcolors, Language.Kick, 50, Language.Client, 38);
            AddColor(ocolors.ConfStdcolors, Language.Links, 35, Language.Notice
                                                                        , 37);
            AddColor(ocolors.ConfStdcolors, Language.Channelbar, -1, string.Empty, -1);
            AddColor(ocolors.ConfStdcolors, Language.Normal, 23, Language.Message
                                                                        , 24);
            AddColor(ocolors.ConfStdcolors, Language.Highlights, 25, Language.System
                                                                        , 26);
            AddColor(ocolors.ConfStdcolors, Language.Inactive, 36, string.Empty, -1);
            AddColor(ocolors.ConfStdcolors, Language.InputBox, -1, string.Empty, -1);
            AddColor(ocolors.ConfStdcolors, Language.Background, 29, Language.Text
                                                                        , 30);
            AddColor(ocolors.ConfStdcolors, Language.TopicBox, -1, string.Empty, -1);
            AddColor(ocolors.ConfStdcolors, Language.Background, 51, Language.Text
                                                                        , 52);
            AddColor(ocolors.ConfStdcolors, Language.Links, 53, string.Empty, -1);
            AddColor(ocolors.ConfStdcolors, Language.Userlist, -1, string.Empty, -1);
            AddColor(ocolors.ConfStdcolors, Language.Background, 27, Language.Your
                                                                        , 39);
            AddColor(ocolors.ConfStdcolors, Language.Normal, 28, Language.ChannelOp
                                                                        , 32);
            AddColor(ocolors.ConfStdcolors, Language.ChannelHalfop, 33, Language.Voice
                                                                        , 34);
            AddColor(ocolors.ConfStdcolors, Language.PrefixChannelOp, 40, Language.PrefixChannelHalfop
                                                                        , 41);
            AddColor(ocolors.ConfStdcolors, Language.PrefixVoice, 42, string.Empty, -1);
            AddColor(ocolors.ConfStdcolors, "mIRC " + Language.Colors, -1, string.Empty, -1);
            // The sixteen mIRC palette entries 0 to 15 use keys 1 to 16, one above the palette
            // number. For example, label 4 uses key 5 and label 15 uses key 16.
            AddColor(ocolors.ConfStdcolors, "0", 1, "1", 2);
            AddColor(ocolors.ConfStdcolors, "2", 3, "3", 4);
            AddColor(ocolors.ConfStdcolors, "4", 5, "5", 6);
            AddColor(ocolors.ConfStdcolors, "6", 7, "7", 8);
            AddColor(ocolors.ConfStdcolors, "8", 9, "9", 10);
            AddColor(ocolors.ConfStdcolors, "10", 11, "11", 12);
            AddColor(ocolors.ConfStdcolors, "12", 13, "13", 14);
            AddColor(ocolors.ConfStdcolors, "14", 15, "15", 16);
            AddColor(ocolors.ConfStdcolors, Language.Misc, -1, string.Empty, -1);
            AddColor(ocolors.ConfStdcolors, Language.TopPanel1, 55, Language.TopPanel2
                                                                        , 56);
            AddColor(ocolors.ConfStdcolors, Language.TopPanelText, 57, Language.MainBackground
                                                                        , 54);
            AddColor(ocolors.ConfStdcolors, Language.Sidebar, -1, string.Empty, -1);
            AddColor(ocolors.ConfStdcolors, Language.Background, 58, Language.Server
                                                                        , 59);
            AddColor(ocolors.ConfStdcolors, Language.Private, 60, Language.Tool
                                                                        , 61);
            AddColor(ocolors.ConfStdcolors, Language.Normal, 62, Language.Message
                                                                        , 63);
            AddColor(ocolors.ConfStdcolors, Language.System, 64, Language.Highlights
                                                                        , 65);
            AddColor(ocolors.ConfStdcolors, Language.SelectedBack, 66, Language.SelectedText
                                                                        , 67);
            AddColor(ocolors.ConfStdcolors, Language.SidebarUserlist, -1, string.Empty, -1);
            AddColor(ocolors.ConfStdcolors, Language.Your, 68, Language.Normal
                                                                        , 69);
            AddColor(ocolors.ConfStdcolors, Language.ChannelOp, 70, Language.ChannelHalfop
                                                                        , 71);
            AddColor(ocolors.ConfStdcolors, Language.Voice, 72, Language.PrefixChannelOp
                                                                        , 73);
            AddColor(ocolors.ConfStdcolors, Language.PrefixChannelHalfop, 74, Language.PrefixVoice
                                                                        , 75);
        }

        /// <summary>
        /// Appends one row of four cells to d: label, swatch, label, swatch. A swatch cell holds
        /// the text Color plus its key, but its fore and back colors are both set to that key's
        /// color, so the text cannot be seen and the cell shows as a plain color. There are three
        /// shapes: both keys set; only the first set, with the right half greyed in
        /// SystemColors.Control; or a first key of -1, which gives a bold grey header row and
        /// ignores the second key.
        /// </summary>
        private void AddColor(DataGridView d, string text1, int color1, string text2, int color2) {
            if (color1 > -1) {
                if (color2 > -1) {
                    // Example: AddColor(d, Background, 22, Normal, 17) adds the row Background,
                    // Color22, Normal, Color17. Cell 1 is painted with ConfColors[22] and cell 3
                    // with ConfColors[17].
                    d.Rows.Add(text1, "Color" + color1, text2, "Color" + color2);

                    // Rows.Add appends at the end, so the new row is the last one.
                    int row = d.Rows.Count - 1;

                    // Label cells stay white with black text even when selected, so selecting a
                    // row does not change how its labels look.
                    d.Rows[row].Cells[0].Style.BackColor = Color.White;
                    d.Rows[row].Cells[0].Style.SelectionBackColor = Color.White;
                    d.Rows[row].Cells[0].Style.SelectionForeColor = Color.Black;

                    // The cast requires that the key exists in ConfColors and holds a Color. Each
                    // of the four style colors uses it, so selection never changes the swatch.
                    d.Rows[row].Cells[1].Style.BackColor = (Color)ocolors.ConfColors[color1];
                    d.Rows[row].Cells[1].Style.SelectionBackColor = (Color)ocolors.ConfColors[color1];
                    d.Rows[row].Cells[1].Style.ForeColor = (Color)ocolors.ConfColors[color1];
                    d.Rows[row].Cells[1].Style.SelectionForeColor = (Color)ocolors.ConfColors[color1];

                    d.Rows[row].Cells[2].Style.BackColor = Color.White;
                    d.Rows[row].Cells[2].Style.SelectionBackColor = Color.White;
                    d.Rows[row].Cells[2].Style.SelectionForeColor = Color.Black;

                    d.Rows[row].Cells[3].Style.BackColor = (Color)ocolors.ConfColors[color2];
                    d.Rows[row].Cells[3].Style.SelectionBackColor = (Color)ocolors.ConfColors[color2];
                    d.Rows[row].Cells[3].Style.ForeColor = (Color)ocolors.ConfColors[color2];
                    d.Rows[row].Cells[3].Style.SelectionForeColor = (Color)ocolors.ConfColors[color2];
                } else {
                    // Only one color in this row: the empty right-hand cells get the header row's
                    // grey so nothing can be picked there.
                    d.Rows.Add(text1, "Color" + color1, string.Empty, string.Empty);

                    int row = d.Rows.Count - 1;

                    d.Rows[row].Cells[0].Style.BackColor = Color.White;
                    d.Rows[row].Cells[0].Style.SelectionBackColor = Color.White;
                    d.Rows[row].Cells[0].Style.SelectionForeColor = Color.Black;

                    d.Rows[row].Cells[1].Style.BackColor = (Color)ocolors.ConfColors[color1];
                    d.Rows[row].Cells[1].Style.SelectionBackColor = (Color)ocolors.ConfColors[color1];
                    d.Rows[row].Cells[1].Style.ForeColor = (Color)ocolors.ConfColors[color1];
                    d.Rows[row].Cells[1].Style.SelectionForeColor = (Color)ocolors.ConfColors[color1];

                    d.Rows[row].Cells[2].Style.ForeColor = Color.Black;
                    d.Rows[row].Cells[2].Style.BackColor = SystemColors.Control;
                    d.Rows[row].Cells[2].Style.SelectionBackColor = SystemColors.Control;
                    d.Rows[row].Cells[2].Style.SelectionForeColor = Color.Black;


                    d.Rows[row].Cells[3].Style.ForeColor = Color.Black;
                    d.Rows[row].Cells[3].Style.BackColor = SystemColors.Control;
                    d.Rows[row].Cells[3].Style.SelectionBackColor = SystemColors.Control;
                    d.Rows[row].Cells[3].Style.SelectionForeColor = Color.Black;
                }
            } else {
                // With a single value, Rows.Add fills only the first cell. The row's default style
                // greys every cell, and the label cell gets a bold font.
                d.Rows.Add(text1);
                int row = d.Rows.Count - 1;
                d.Rows[row].DefaultCellStyle.ForeColor = Color.Black;
                d.Rows[row].DefaultCellStyle.BackColor = SystemColors.Control;
                d.Rows[row].DefaultCellStyle.SelectionBackColor = SystemColors.Control;
                d.Rows[row].DefaultCellStyle.SelectionForeColor = Color.Black;

                // A new bold Font based on the grid's font is created for each header row.
                d.Rows[row].Cells[0].Style.Font = new Font(d.Font, FontStyle.Bold);
            }
        }
        #endregion

        #region SaveConfig
        /// <summary>
        /// The Apply button saves without closing the dialog.
        /// </summary>
        private void Button4Click(object sender, EventArgs e) {
            SaveConfig();
        }

        /// <summary>
        /// Writes every page back to disk, then makes the program reload. The steps run in this
        /// order: the registry protocol handler, config.ini, ignore.ini and away.ini. Then
        /// ZensaLix.Options.LoadConfig and MainForm.LoadIgnore reload, and finally a restart is
        /// offered if the language changed. The Close button is disabled while this runs and
        /// enabled again just before the reload.
        /// </summary>
        private void SaveConfig() {
            // isSaved is set first, so OnClosing stops asking even if a later step throws.
            isSaved = true;
            button3.Enabled = false;

            // isRegged keeps the registry state from when the form opened. While the box stays
            // checked on a form that opened unregistered, each Apply deletes and recreates the
            // key.
            if (general.ConfRegircurl.Checked) {
                if (!isRegged) {
                    try {
                        // Any existing irc key is removed before the new one is written. Failures
                        // are logged, and the creation below is still attempted in its own try
                        // block.
                        Registry.ClassesRoot.DeleteSubKeyTree(@"irc");
                        Registry.ClassesRoot.DeleteSubKey(@"irc");
                    } catch (Exception ex) {
                        Tools.SDebug(String.Format("Regurl add: {0}", ex.Message));
                    }
                    try {
                        RegistryKey registryKey = Registry.ClassesRoot.CreateSubKey(@"irc");
                        if (registryKey != null) {
                            // A value with an empty name is the key's default value. The URL
                            // Protocol value marks the key as a URL scheme handler, and
                            // DefaultIcon points at the executable's first icon.
                            registryKey.SetValue(string.Empty, "URL:IRC Protocol");
                            registryKey.SetValue("URL Protocol", string.Empty);
                            RegistryKey iconKey = registryKey.CreateSubKey(@"DefaultIcon");
                            if (iconKey != null) iconKey.SetValue(string.Empty, String.Format("\"{0}\",0", runPath), RegistryValueKind.String);
                            RegistryKey shellKey = registryKey.CreateSubKey(@"shell\open\command");
                            // Example: with runPath C:\Apps\client.exe the command becomes
                            // "C:\Apps\client.exe" "%l". Its first quoted part is what the
                            // constructor compares with runPath.
                            if (shellKey != null)
                                shellKey.SetValue(string.Empty, String.Format("\"{0}\" \"%l\"", runPath), RegistryValueKind.String);
                        }
                    } catch (Exception ex) {
                        Tools.SDebug(String.Format("Regurl add: {0}", ex.Message));
                    }
                }
            } else {
                // Unchecking removes the key only if it was registered when the form opened;
                // errors are logged under a separate prefix.
                if (isRegged) {
                    try {
                        Registry.ClassesRoot.DeleteSubKeyTree(@"irc");
                        Registry.ClassesRoot.DeleteSubKey(@"irc");
                    } catch (Exception ex) {
                        Tools.SDebug(String.Format("Regurl del: {0}", ex.Message));
                    }
                }
            }

            // Sysinfo save last input
            if (sysinfo.SysinfoIndex > -1 && sysinfo.SysInfo.ContainsKey(sysinfo.ComboTriggers.Items[sysinfo.SysinfoIndex].ToString())) sysinfo.SysInfo[sysinfo.ComboTriggers.Items[sysinfo.SysinfoIndex].ToString()] = sysinfo.SysOutput.Text;

            // config.ini is rebuilt from nothing on every save, and each key=value line comes from
            // the current controls or from a pass-through field. The bracketed section headers are
            // only for people reading the file. LoadConfig skips them because they contain no '='.
            var sb = new StringBuilder();
            sb.Append("[Messages]");
            sb.Append(Environment.NewLine);
            sb.Append("CONF_usetimestamp=");
            // Appending a bool writes True or False, which LoadConfig accepts because its
            // comparison ignores letter case.
            sb.Append(messages.ConfUsetimestamp.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_timestamp=");
            sb.Append(messages.ConfTimestamp.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_prefixsys=");
            sb.Append(messages.ConfPrefixsys.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_prefixuser=");
            sb.Append(messages.ConfPrefixuser.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_prefixctcp=");
            sb.Append(messages.ConfPrefixctcp.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_prefixemote=");
            sb.Append(messages.ConfPrefixemote.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_stripmirc=");
            sb.Append(messages.ConfStripmirc.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_autocopy=");
            sb.Append(messages.ConfAutocopy.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_autofocusinput=");
            sb.Append(messages.ConfAutofocusinput.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_font=");
            sb.Append(messages.Conffont.Text);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append("[MediaPlayer]");
            sb.Append(Environment.NewLine);
            sb.Append("CONF_winampmsg1=");
            sb.Append(mediaplayer.ConfWinampmsg1.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_winampmsg2=");
            sb.Append(mediaplayer.ConfWinampmsg2.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_winampouttype1=");
            sb.Append(mediaplayer.ConfWinampouttype1.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_winampouttype2=");
            sb.Append(mediaplayer.ConfWinampouttype2.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_winamppath=");
            sb.Append(mediaplayer.ConfWinamp.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_winampm3u=");
            sb.Append(mediaplayer.ConfWinampm3U.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_winampplmax=");
            // This value is taken from the text of the numeric box rather than its Value;
            // LoadConfig parses it back with Tools.ToInt.
            sb.Append(mediaplayer.ConfWinampplmax.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_randomnp=");
            sb.Append(mediaplayer.ConfRandomnp.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_mediaplayer=");
            sb.Append(mediaplayer.ConfMediaplayer.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append("[Colors]");
            sb.Append(Environment.NewLine);
            // Writes CONF_color_N lines for keys 1 through ConfColors.Count and skips any key that
            // is absent. Example: with Count 75 and every key present, CONF_color_1 to
            // CONF_color_75 are written as r,g,b. Alpha is not stored.
            for (int i = 1; i < ocolors.ConfColors.Count + 1; i++) {
                if (!ocolors.ConfColors.ContainsKey(i)) continue;
                var c = (Color)ocolors.ConfColors[i];
                sb.Append("CONF_color_");
                sb.Append(i);
                sb.Append('=');
                sb.Append(c.R);
                sb.Append(',');
                sb.Append(c.G);
                sb.Append(',');
                sb.Append(c.B);
                sb.Append(Environment.NewLine);
            }

            sb.Append(Environment.NewLine);
            sb.Append("[Highlight]");
            sb.Append(Environment.NewLine);
            sb.Append("CONF_usehighlight=");
            sb.Append(highlights.ConfUsehighlight.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_flash1=");
            sb.Append(highlights.ConfFlash1.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_flash3=");
            sb.Append(highlights.ConfFlash3.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_flashwhole=");
            sb.Append(highlights.ConfFlashwhole.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_highflashtime=");
            sb.Append(highlights.ConfHighflashtime.Value);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_highlight=");
            // Every highlight is followed by '¦', including the last one, so two items a and b
            // give a¦b¦. LoadConfig drops the empty last piece.
            for (int i = 0; i < highlights.ConfHighlight.Items.Count; i++) {
                sb.Append(highlights.ConfHighlight.Items[i]);
                sb.Append((char)166);
            }
            sb.Append(Environment.NewLine);
            sb.Append("CONF_highwhois=");
            sb.Append(highlights.ConfHighwhois.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_privwhois=");
            sb.Append(highlights.ConfPrivwhois.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_highballoon=");
            sb.Append(highlights.ConfHighballoon.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_animateicon=");
            sb.Append(highlights.ConfAnimateicon.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_balloonlength=");
            sb.Append(highlights.ConfBalloonlength.Value);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_balloontext=");
            sb.Append(highlights.ConfBalloon.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_highnotice=");
            sb.Append(highlights.ConfHighnotice.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_hlsound1=");
            sb.Append(highlights.ConfHlsound1.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_hlsound2=");
            sb.Append(highlights.ConfHlsound2.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_hlsound3=");
            sb.Append(highlights.ConfHlsound3.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_hlsoundfile=");
            sb.Append(highlights.ConfHlsoundfile.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_openhighwin=");
            sb.Append(highlights.ConfOpenhighwin.Checked);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            sb.Append("[Windows]");
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sortwin=");
            sb.Append(windows.ConfSortwin.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_autofocuswin=");
            sb.Append(windows.ConfAutofocuswin.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_ircmaximized=");
            sb.Append(windows.ConfIrcmaximized.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_tabcheck=");
            // Nine flags are written, one per tab checkbox. On load, nine values take the d+1
            // branch and set keys 1 to 9.
            sb.Append(windows.ConfTabCheck1.Checked);
            sb.Append((char)166);
            sb.Append(windows.ConfTabCheck2.Checked);
            sb.Append((char)166);
            sb.Append(windows.ConfTabCheck3.Checked);
            sb.Append((char)166);
            sb.Append(windows.ConfTabCheck4.Checked);
            sb.Append((char)166);
            sb.Append(windows.ConfTabCheck5.Checked);
            sb.Append((char)166);
            sb.Append(windows.ConfTabCheck6.Checked);
            sb.Append((char)166);
            sb.Append(windows.ConfTabCheck7.Checked);
            sb.Append((char)166);
            sb.Append(windows.ConfTabCheck8.Checked);
            sb.Append((char)166);
            sb.Append(windows.ConfTabCheck9.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_openwinmsg=");
            sb.Append(windows.ConfOpenwinmsg.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_openwinpriv=");
            sb.Append(windows.ConfOpenwinpriv.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_showtopic=");
            sb.Append(windows.ConfShowtopic.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_dockbarvis=");
            sb.Append(windows.ConfDockbarvis.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_toolbar=");
            sb.Append(windows.ConfToolbar.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_statusbar=");
            sb.Append(statusbar.ConfStatusbar.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_savemainwin=");
            sb.Append(windows.ConfSavemainwin.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_savechannels=");
            sb.Append(windows.ConfSavechannels.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_minimizemdi=");
            sb.Append(windows.ConfMinimizemdi.Checked);
            sb.Append(Environment.NewLine);
            // Window geometry and mode are written back exactly as they were read, or as -1 and
            // normal when config.ini had none.
            sb.Append("CONF_windowheight=");
            sb.Append(confWindowheight);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_windowwidth=");
            sb.Append(confWindowwidth);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_windowx=");
            sb.Append(confWindowx);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_windowy=");
            sb.Append(confWindowy);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_windowmode=");
            sb.Append(confWindowmode);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_channeltitles=");
            sb.Append(windows.ConfChanneltitles.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_servertitles=");
            sb.Append(windows.ConfServertitles.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_privtitles=");
            sb.Append(windows.ConfPrivtitles.Text);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            sb.Append("[Logging]");
            sb.Append(Environment.NewLine);
            sb.Append("CONF_logfolder=");
            sb.Append(logging.ConfLogfolder.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_logprivchat=");
            sb.Append(logging.ConfLogprivchat.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_logprivlast=");
            sb.Append(logging.ConfLogprivlast.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_logprivnum=");
            sb.Append(logging.ConfLogprivnum.Value);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_logchanlast=");
            sb.Append(logging.ConfLogchanlast.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_logchannum=");
            sb.Append(logging.ConfLogchannum.Value);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_logchannels=");
            sb.Append(logging.ConfLogchannels.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_logservers=");
            sb.Append(logging.ConfLogservers.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_logmakefolder=");
            sb.Append(logging.ConfLogmakefolder.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_logusetimestamp=");
            sb.Append(logging.ConfLogusetimestamp.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_logtimestamp=");
            sb.Append(logging.ConfLogtimestamp.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_logstripmirc=");
            sb.Append(logging.ConfLogstripmirc.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_splitlogsbydate=");
            sb.Append(logging.ConfSplitlogsbydate.Checked);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            sb.Append("[General]");
            sb.Append(Environment.NewLine);
            sb.Append("CONF_lang=");
            // With no language selected, en-US is written instead.
            sb.Append(general.ConfLang.SelectedItem != null ? general.ConfLang.SelectedItem.ToString() : "en-US");
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sidebarw=");
            sb.Append(sideBarWidth);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sidebardock=");
            // The dock side is lowercased on save; LoadConfig keeps whatever case the file holds.
            sb.Append(sideBarDock.ToLower());
            sb.Append(Environment.NewLine);
            sb.Append("CONF_usetray=");
            sb.Append(general.ConfUsetray.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_minimizetray=");
            sb.Append(general.ConfMinimizetray.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_hidetaskbar=");
            sb.Append(general.ConfHidetaskbar.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_trayclose=");
            sb.Append(general.ConfTrayclose.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_autoupdate=");
            sb.Append(general.ConfAutoupdate.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_betaupdate=");
            sb.Append(general.ConfBetaupdate.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_autoinvite=");
            sb.Append(general.ConfAutoinvite.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_alwaysontop=");
            sb.Append(general.ConfAlwaysontop.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_keepopen=");
            sb.Append(general.ConfKeepopen.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_rejoinkick=");
            sb.Append(general.ConfRejoinkick.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_linksdefault=");
            sb.Append(general.ConfLinksdefault.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_linksbrowser=");
            sb.Append(general.ConfLinksbrowser.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_nickcolors=");
            sb.Append(messages.ConfNickcolors.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_confirmclose=");
            sb.Append(general.ConfConfirmclose.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_confirmdisconnect=");
            sb.Append(general.ConfConfirmdisconnect.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_confirmclosemdi=");
            sb.Append(general.ConfConfirmclosemdi.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_userlistmulti=");
            sb.Append(userList.ConfUserlistmulti.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_autoaway=");
            sb.Append(away.ConfAutoaway.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_autoback=");
            sb.Append(away.ConfAutoback.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_autoawaymin=");
            sb.Append(away.ConfAutoawaymin.Value);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_useaway=");
            sb.Append(away.ConfUseaway.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_tabcompletesuffix=");
            sb.Append(general.ConfTabcompletesuffix.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_firstwordsuffix=");
            sb.Append(general.ConfFirstwordsuffix.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_globshortkey=");
            sb.Append(general.ConfGlobshortkey.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_onlyonecopy=");
            sb.Append(general.ConfOnlyonecopy.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_ctcpdisable=");
            sb.Append(general.ConfCtcpdisable.Checked);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append("[Identd]");
            sb.Append(Environment.NewLine);
            sb.Append("CONF_useident=");
            sb.Append(identd.ConfUseident.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_identnick=");
            sb.Append(identd.ConfIdentnick.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_identsys=");
            sb.Append(identd.ConfIdentsys.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_identport=");
            sb.Append(identd.ConfIdentport.Text);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            sb.Append("[Server]");
            sb.Append(Environment.NewLine);
            sb.Append("CONF_retryafter=");
            sb.Append(oserver.ConfRetryafter.Value);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_autoretry=");
            sb.Append(oserver.ConfAutoretry.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_autoretrytimes=");
            sb.Append(oserver.ConfAutoretrytimes.Value);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_autoreconnect=");
            sb.Append(oserver.ConfAutoreconnect.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_quitmsg=");
            sb.Append(oserver.ConfQuitmsg.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_randomquit=");
            sb.Append(oserver.ConfRandomquit.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_partmsg=");
            sb.Append(oserver.ConfPartmsg.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_defaultban=");
            sb.Append(oserver.ConfDefaultban.Text);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            sb.Append("[Sysinfo]");
            sb.Append(Environment.NewLine);
            // One CONF_sysinfo line is written per trigger, as trigger¦output, and LoadConfig
            // collects them back into the dictionary.
            foreach (string key in sysinfo.SysInfo.Keys) {
                sb.Append("CONF_sysinfo=");
                sb.Append(key);
                sb.Append((char)166);
                sb.Append(sysinfo.SysInfo[key]);
                sb.Append(Environment.NewLine);
            }
            sb.Append("CONF_bw=");
            // The cast to object lets ?? combine SelectedItem with an empty string. With nothing
            // selected, nothing follows the equals sign.
            sb.Append(sysinfo.ConfBw.SelectedItem ?? (object)string.Empty);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            sb.Append("[Statusbar]");
            sb.Append(Environment.NewLine);
            sb.Append("CONF_statusbar=");
            sb.Append(statusbar.ConfStatusbar.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_statusinfo=");
            sb.Append(statusbar.ConfStatusinfo.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_statusnick=");
            sb.Append(statusbar.ConfStatusnick.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_statuslag=");
            sb.Append(statusbar.ConfStatuslag.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_statuswinamp=");
            sb.Append(statusbar.ConfStatuswinamp.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_statusbw=");
            sb.Append(statusbar.ConfStatusbw.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_statusinterval=");
            sb.Append(statusbar.ConfStatusinterval.Value);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_hlsoundstatus=");
            sb.Append(statusbar.ConfHlsoundstatus.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_statusclick=");
            sb.Append(statusbar.ConfStatusclick.Checked);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            sb.Append("[DCC]");
            sb.Append(Environment.NewLine);
            sb.Append("CONF_dccexip=");
            sb.Append(dcc.ConfDccexip.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_autogetip=");
            sb.Append(dcc.ConfAutogetip.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_dccpath=");
            sb.Append(dcc.ConfDccpath.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_dccpstart=");
            sb.Append(dcc.ConfDccpstart.Value);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_dccpend=");
            sb.Append(dcc.ConfDccpend.Value);
            sb.Append(Environment.NewLine);
            // Each non-blank line of the hosts box becomes CONF_dcchosts_i, where i is its line
            // index. A blank line between two hosts therefore gives keys _0 and _2, and LoadConfig
            // ignores the number.
            for (int i = 0; i < dcc.ConfDcchosts.Lines.Length; i++) {
                if (dcc.ConfDcchosts.Lines[i] == null || string.IsNullOrEmpty(dcc.ConfDcchosts.Lines[i].Trim())) continue;
                sb.Append("CONF_dcchosts_");
                sb.Append(i);
                sb.Append('=');
                sb.Append(dcc.ConfDcchosts.Lines[i]);
                sb.Append(Environment.NewLine);
            }
            sb.Append("CONF_dccauto=");
            sb.Append(dcc.ConfDccauto.Checked);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            sb.Append("[Userlist]");
            sb.Append(Environment.NewLine);
            sb.Append("CONF_userlistsort=");
            sb.Append(userList.ConfUserlistsort.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_userlistvis=");
            sb.Append(userList.ConfUserlistvis.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_userlistfont=");
            sb.Append(userList.ConfUserlistfont.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_userliststrip=");
            sb.Append(userList.ConfUserliststrip.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_userlistyourpre=");
            sb.Append(userList.ConfUserlistyourpre.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_userlistprew=");
            sb.Append(userList.ConfUserlistprew.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_userlistprey=");
            sb.Append(userList.ConfUserlistprey.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_userlistpreh=");
            sb.Append(userList.ConfUserlistpreh.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_userlistpreo=");
            sb.Append(userList.ConfUserlistpreo.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_userlistprev=");
            sb.Append(userList.ConfUserlistprev.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_userlistpreu=");
            sb.Append(userList.ConfUserlistpreu.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            sb.Append("[sidebar]");
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sidebar=");
            sb.Append(sidebar.ConfSidebarvis.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sidebarfont=");
            sb.Append(sidebar.ConfSidebarfont.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sidebarfontws=");
            sb.Append(sidebar.ConfSidebarfontws.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sidebarfontwc=");
            sb.Append(sidebar.ConfSidebarfontwc.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sidebarfontwp=");
            sb.Append(sidebar.ConfSidebarfontwp.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sidebarfontwt=");
            sb.Append(sidebar.ConfSidebarfontwt.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sidebarfontwpr=");
            sb.Append(sidebar.ConfSidebarfontwpr.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sidebarfontwy=");
            sb.Append(sidebar.ConfSidebarfontwy.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sidebarfontwco=");
            sb.Append(sidebar.ConfSidebarfontwco.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sidebarfontwho=");
            sb.Append(sidebar.ConfSidebarfontwho.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sidebarfontwv=");
            sb.Append(sidebar.ConfSidebarfontwv.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sidebarfontwn=");
            sb.Append(sidebar.ConfSidebarfontwn.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sidebarfontws=");
            sb.Append(sidebar.ConfSidebarfontws.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sidebarstrip=");
            sb.Append(sidebar.ConfSidebarstrip.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sideusersfollow=");
            sb.Append(sidebar.ConfSideusersfollow.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sideshowusers=");
            sb.Append(sidebar.ConfSideshowusers.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sideshowicons=");
            sb.Append(sidebar.ConfSideshowicons.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_sidebarpre=");
            sb.Append(sidebar.ConfSidebarpre.Checked);
            sb.Append(Environment.NewLine + Environment.NewLine);

            sb.Append("[Display]");
            sb.Append(Environment.NewLine);
            sb.Append("CONF_backgroundimg=");
            sb.Append(display.ConfBackgroundimg.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_cbackgroundimg=");
            sb.Append(display.ConfCbackgroundimg.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_usetrans=");
            sb.Append(display.ConfUsetrans.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_bglayout=");
            // This needs a selection in each layout box, because SelectedIndex -1 would make the
            // Items indexer throw.
            sb.Append(display.ConfBglayout.Items[display.ConfBglayout.SelectedIndex]);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_mainbglayout=");
            sb.Append(display.ConfMainbglayout.Items[display.ConfMainbglayout.SelectedIndex]);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            // The custom colors are written as integers, each followed by '¦', and the [Misc]
            // header is added only when the list exists.
            if (ocolors.CustomColors != null) {
                sb.Append("[Misc]");
                sb.Append(Environment.NewLine);
                sb.Append("CONF_customcolors=");
                for (int i = 0; i < ocolors.CustomColors.Count; i++) {
                    sb.Append(ocolors.CustomColors[i]);
                    sb.Append((char)166);
                }
                sb.Append(Environment.NewLine);
            }

            // These keys follow whichever header came last; LoadConfig does not care which section
            // a key sits in.
            sb.Append("CONF_quickconnect=");
            sb.Append(quickConnect.ConfQuickconnect.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_usernick=");
            sb.Append(quickConnect.ConfUsernick.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_nick2=");
            sb.Append(quickConnect.ConfNick2.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_nick=");
            sb.Append(quickConnect.ConfNick.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_realname=");
            sb.Append(quickConnect.ConfRealname.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_autojoin=");
            sb.Append(quickConnect.ConfAutojoin.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_serverhost=");
            sb.Append(quickConnect.ConfServerhost.Text);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_serverport=");
            sb.Append(quickConnect.ConfServerport.Text);
            sb.Append(Environment.NewLine);

            sb.Append("CONF_dockbar=");
            sb.Append(confDockbar);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_tbitems=");
            sb.Append(toolBarItems);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_chanliststart=");
            sb.Append(quickConnect.ConfChanliststart.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_chanlist=");
            sb.Append(quickConnect.ConfChanlistlist.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_version=");
            sb.Append(confVersion);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_skipthisversion=");
            sb.Append(confSkipthisversion);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_channellistSort=");
            sb.Append(channelListSort);
            sb.Append(Environment.NewLine);
            sb.Append("CONF_openrawlog=");
            sb.Append(autoRawlog);
            sb.Append(Environment.NewLine);
            // StringBuilder.Append writes nothing for a null SelectedValue, so an empty encoding
            // is saved. The StreamWriter below overwrites config.ini as UTF-8, which LoadConfig's
            // StreamReader reads by default, so the non-ASCII '¦' separator survives the round
            // trip.
            sb.Append("CONF_defaultenc=");
            sb.Append(oserver.ConfDefaultenc.SelectedValue);
            sb.Append(Environment.NewLine);
            // ReSharper disable AssignNullToNotNullAttribute
            using (TextWriter textWriter = new StreamWriter(MainForm.ConfDir + Path.DirectorySeparatorChar + "config.ini")) {
                // ReSharper restore AssignNullToNotNullAttribute
                textWriter.Write(sb.ToString());
            }

            // Save ignorelist
            sb = new StringBuilder();
            // ReSharper disable AssignNullToNotNullAttribute
            // ReSharper disable AssignNullToNotNullAttribute
            if (File.Exists(MainForm.ConfDir + Path.DirectorySeparatorChar + "ignore.ini")) {
                // ReSharper restore AssignNullToNotNullAttribute
                // ReSharper restore AssignNullToNotNullAttribute
                using (var confReader = new StreamReader(MainForm.ConfDir + Path.DirectorySeparatorChar + "ignore.ini")) {
                    // Existing ignore.ini lines are kept only if they have exactly three '¦'
                    // fields and a type field other than 2. Every type 2 line is dropped here and
                    // rewritten from the highlight ignore list below, so the list box fully
                    // replaces those entries.
                    while (confReader.Peek() >= 0) {
                        string atemp = confReader.ReadLine();
                        var s = atemp.Split('¦');
                        if (s.Length != 3) continue;
                        if (s[0] == "2") continue;
                        sb.Append(atemp);
                        sb.Append(Environment.NewLine);
                    }
                }
            }
            // Each non-blank item becomes 2¦time¦item. The time is DateTime.Now in the current
            // culture's default format, so every entry of one save gets roughly the same time.
            for (int i = 0; i < highlights.ConfIgnorehl.Items.Count; i++) {
                if (!string.IsNullOrEmpty(highlights.ConfIgnorehl.Items[i].ToString())) {
                    sb.Append("2");
                    sb.Append((char)166);
                    sb.Append(DateTime.Now);
                    sb.Append((char)166);
                    sb.Append(highlights.ConfIgnorehl.Items[i]);
                    sb.Append(Environment.NewLine);
                }
            }
            // As with config.ini, ignore.ini is overwritten in full with the kept lines plus the
            // new ones.
            using (TextWriter textWriter = new StreamWriter(MainForm.ConfDir + Path.DirectorySeparatorChar + "ignore.ini")) {
                textWriter.Write(sb.ToString());
            }

            // Save Away
            if (away.ConfNetworks.SelectedIndex > -1) away.SaveAway(away.ConfNetworks.SelectedIndex);
            // SaveAway has just stored the on-screen fields of the selected network into
            // AwayItems, so they are included. away.ini gets one block per network: a network=
            // line, the single-valued CONF_ keys, then repeated awaycmd, awayignore and backcmd
            // lines, one per list entry.
            sb = new StringBuilder();
            foreach (var network in away.AwayItems.Keys) {
                var aw = away.AwayItems[network];
                sb.Append("network=");
                sb.Append(network);
                sb.Append(Environment.NewLine);
                sb.Append("CONF_awaynick=");
                sb.Append(aw.AwayNick);
                sb.Append(Environment.NewLine);
                sb.Append("CONF_awaynotc=");
                sb.Append(aw.ShowAwayChannels);
                sb.Append(Environment.NewLine);
                sb.Append("CONF_awaynotp=");
                sb.Append(aw.ShowAwayPrivates);
                sb.Append(Environment.NewLine);
                sb.Append("CONF_awaynoth=");
                sb.Append(aw.ShowAwayHighlights);
                sb.Append(Environment.NewLine);
                sb.Append("CONF_awaymsg=");
                sb.Append(aw.AwayMessage);
                sb.Append(Environment.NewLine);
                sb.Append("CONF_backnotc=");
                sb.Append(aw.ShowBackchannels);
                sb.Append(Environment.NewLine);
                sb.Append("CONF_awaycnick=");
                sb.Append(aw.ChangeNick);
                sb.Append(Environment.NewLine);
                sb.Append("CONF_backmsg=");
                sb.Append(aw.BackMessage);
                sb.Append(Environment.NewLine);
                // List settings are written as repeated keys, one line per entry, and order within
                // each list is kept.
                for (int i = 0; i < aw.AwayCommands.Count; i++) {
                    sb.Append("awaycmd=");
                    sb.Append(aw.AwayCommands[i]);
                    sb.Append(Environment.NewLine);
                }
                for (int i = 0; i < aw.AwayIgnores.Count; i++) {
                    sb.Append("awayignore=");
                    sb.Append(aw.AwayIgnores[i]);
                    sb.Append(Environment.NewLine);
                }
                for (int i = 0; i < aw.BackCommands.Count; i++) {
                    sb.Append("backcmd=");
                    sb.Append(aw.BackCommands[i]);
                    sb.Append(Environment.NewLine);
                }
            }
            // away.ini is overwritten in full, so networks no longer in AwayItems disappear from
            // it.
            using (TextWriter textWriter = new StreamWriter(MainForm.ConfDir + Path.DirectorySeparatorChar + "away.ini")) {
                textWriter.Write(sb.ToString());
            }

            // Close is enabled again only after all three files have been written.
            button3.Enabled = true;
            // Makes the rest of the program reread the files just written: the static
            // ZensaLix.Options settings and the main form's ignore list.
            ZensaLix.Options.LoadConfig();
            MainForm.LoadIgnore();
            if (!Focused) Focus();
            // A restart is offered only when a language is selected and its trimmed name differs
            // from the running culture's name. Example: picking de-DE while en-US is running asks,
            // and picking en-US again returns here.
            if (general.ConfLang.SelectedItem == null || general.ConfLang.SelectedItem.ToString().Trim() == mainForm.CurrentCulture.Name.Trim()) return;
            if (RtlAwareMessageBox.Show(Language.ZensaLixNeedsToBeRestartedToChangeLanguage, Language.Warning, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK) {
                mainForm.RestartZensaLix(string.Empty);
            }
        }
        #endregion

        #region Button Actions
        /// <summary>
        /// Close runs OnClosing, which may ask to save. OptionsForm is then cleared, as
        /// ConfigFormHandleDestroyed also does.
        /// </summary>
        private void Button3Click(object sender, EventArgs e) {
            Close();
            mainForm.OptionsForm = null;
        }

        /// <summary>
        /// After confirmation, reruns InitConfig, which resets only the color table and the toolbar
        /// item list. Nothing reaches disk until SaveConfig runs.
        /// </summary>
        private void Button1Click(object sender, EventArgs e) {
            if (RtlAwareMessageBox.Show(Language.AreYouSureYouWantToResetAllOptions, Language.Warning, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK) {
                InitConfig();
            }
        }
        #endregion

        #region Misc
        /// <summary>
        /// Clears the main form's reference to this dialog whenever the window handle is destroyed,
        /// whichever path closed it.
        /// </summary>
        private void ConfigFormHandleDestroyed(object sender, EventArgs e) {
            mainForm.OptionsForm = null;
        }

        /// <summary>
        /// Escape closes the form through OnClosing. Alt+Up and Alt+Down change the window opacity
        /// by 0.05 per press, and SuppressKeyPress stops the arrow from also reaching the focused
        /// control. Form.Opacity stays between 0 and 1, so from 1.0 Alt+Down gives 0.95 and Alt+Up
        /// has no further effect.
        /// </summary>
        private void OptionsKeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Escape) Close();
            else if (e.Alt && e.KeyCode == Keys.Up) {
                e.SuppressKeyPress = true;
                Opacity += 0.05;
            } else if (e.Alt && e.KeyCode == Keys.Down) {
                e.SuppressKeyPress = true;
                Opacity -= 0.05;
            }
        }

        /// <summary>
        /// Opens the main form's server list and passes this form as the sender.
        /// </summary>
        private void LinkLabel4LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            mainForm.OpenServerList(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows the system information dialog through the main form's Tools instance.
        /// </summary>
        private void LinkLabel6LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            mainForm.Tools.ShowSyinfoDialog();
        }

        /// <summary>
        /// Opens a non-modal editor on quits.txt under the localized custom quit messages title.
        /// Its flags are false and false, where the now-playing editor passes true for the first.
        /// </summary>
        private void LinkLabel8LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            new EditForm(mainForm, "quits.txt", Language.CustomQuitMessages, false, false).Show();
        }

        /// <summary>
        /// Opens a non-modal editor on nowplaying.txt under the localized now-playing title, with
        /// the first flag true and the second false.
        /// </summary>
        private void LinkLabel7LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            new EditForm(mainForm, "nowplaying.txt", Language.CustomNowPlaying, true, false).Show();
        }
        #endregion
    }
}
