/*
 * Builds and runs the main application window. The constructor works in a fixed order. It sets
 * process-wide network and culture settings and keeps only one copy of the program running. It
 * probes for optional native components and prepares a double buffer. It hooks window, system and
 * network events, builds the toolbar panels and bars, and finds the MDI client. It then loads
 * configuration, scripts and icons and starts the timers. Other code reaches the form through
 * Options.Options.MainForm and uses its properties to reach child forms and bars. The WindowState,
 * Location, Size and TopMost overrides keep the lock state, realBounds and the menu in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.ServerEventArgs;
using ZensaLix.IRC.Identd;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.MediaPlayers;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;
using NHunspell;
using Clipboard = System.Windows.Forms.Clipboard;
using File = System.IO.File;
using Path = System.IO.Path;
using Timer = System.Windows.Forms.Timer;
using Toolbar = ZensaLix.GUI.Controls.Toolbar;
using Sysinfo = ZensaLix.Utils.Sysinfo;

namespace ZensaLix.GUI
{
    internal sealed partial class MainForm : DarkModeForm
    {        
        /// <summary>
        /// Set once in the constructor from the hash of the form's runtime type.
        /// </summary>
        internal static int HashCode;
        private readonly List<Form> blockingForms = new List<Form>();
        private TaskbarNotifier.TaskbarNotifierStruct lastTaskbarNotifier;
        private readonly List<string> resumeServers = new List<string>();
        private readonly List<TaskbarNotifier> taskbarNotifiers = new List<TaskbarNotifier>();
        private CustomFontDialog customFontDialog;
        /// <summary>
        /// The flashing, bandwidth and fullscreen timers are only configured in the constructor and
        /// not started there; the last two are exposed as properties so other code can start and
        /// stop them.
        /// </summary>
        private readonly Timer flashingTimer = new Timer();
        private readonly Timer bandWidth = new Timer();
        private readonly Timer workTimer = new Timer();
        private readonly Timer checkFullscreen = new Timer();
        private readonly Dictionary<string, ChannelListForm> channelList = new Dictionary<string, ChannelListForm>();
        private readonly Timer serverTimer = new Timer();
        private readonly Timer nickColorTimer = new Timer();
        /// <summary>
        /// Created with a 1x1 maximum buffer, so any larger allocation gets a temporary buffer
        /// instead of the context's cached one.
        /// </summary>
        private readonly BufferedGraphicsContext bufferedGraphicsContext;
        private BufferedGraphics bufferedGraphics;
        private readonly List<ViewLogForm> viewLogFormList = new List<ViewLogForm>();
        private string passwordHash = String.Empty;
        private bool menubarWarning = true;
        private bool fullscreenWarning = true;
        private bool opacityWarning = true;
        private bool detachWarning = true;
        /// <summary>
        /// Starts at construction time.
        /// </summary>
        private DateTime dayChanged = DateTime.Now;
        private static Popup popup;
        internal static bool IsUpdating;
        internal static bool IsClosing;
        private bool appActive;
        internal static bool ConfigLoaded;
        /// <summary>
        /// While true, the WindowState setter refuses every state except Minimized.
        /// </summary>
        private bool locked;
        internal static bool IsRestarting;
        private LockDialog lockDialog;
        private Form activateForm;
        private bool activateapp;
        private bool blockActivate;
        private int callBack;
        private EditForm editScripts;
        private EditForm editAliases;
        private EditForm editVars;
        private EditForm editUsers;
        private EditForm editMenus;
        private EditForm editSlaps;
        private EditForm editNp;
        private EditForm editQuits;
        private EditForm editNicklistButtons;
        private EditForm editPlugins;
        private AddressBook addressBook;
        private FavoriteList favoriteList;
        private ChannelEditForm channelEditForm;
        private ColorForm colorForm;
        private EmoticonsForm emoticonsForm;
        private EditToolbar editToolbar;
        private OptionsForm optionsForm;
        private PluginManager pluginManager;
        private LogForm logForm;
        private SearchForm searchForm;
        private ThemeManager themeManager;
        private EventsForm eventsForm;
        private PlayCentral playCentral;
        private AddDictionaries addDictionaries;
        private LinkRequest linkRequest;
        private readonly DockManager dockManager;
        private RawLog rawLog;
        private RawLog scripts;
        private readonly CustomToolStripPanel toolStripPanelLeft;
        private readonly CustomToolStripPanel toolStripPanelBottom;
        private readonly CustomToolStripPanel toolStripPanelRight;
        private readonly CustomToolStripPanel toolStripPanelTop;
        private readonly Toolbar toolbar;
        private readonly Switchbar switchbar;
        private readonly Statusbar statusbar;
        private ServerList serverList;
        private NetworkList networklist;
        private UpdateForm updateForm;
        private QuickConnect quickConnect;
        /// <summary>
        /// Starts as an empty rectangle at the origin; only read through LastMdiRectangle here.
        /// </summary>
        private Rectangle lastMdiRectangle = new Rectangle(0, 0, 0, 0);
        private FormWindowState lastMdiFormWindowState;
        private Winamp winampSearch;
        private readonly NowPlaying nowPlaying;
        private readonly Tools tools;
        private bool isActive;
        private bool saved;
        private bool isConfirmingClose;
        private FormWindowState loadWindowState = FormWindowState.Normal;
        private bool fullScreen;
        private FormWindowState lastFormState = FormWindowState.Normal;
        private FormWindowState formStateBeforeFullScreen = FormWindowState.Normal;
        private bool animateIcon;
        private bool animateIconBlack;
        /// <summary>
        /// Last bounds while the form was visible and not minimized, so a minimized form does not
        /// overwrite its restore position; written by the LocationChanged handler and by the
        /// Location and Size setters.
        /// </summary>
        private Rectangle realBounds;
        private bool isTaskBarFlashing;
        private MdiWrapper mdiWrapper;
        private System.Threading.Timer nowplayingThread;
        private readonly IrcCore ircCore;
        private string popupString = String.Empty;
        private readonly Menubar menubar;
        /// <summary>
        /// Passed to Tools.ChangeCulture at the start of construction.
        /// </summary>
        private CultureInfo currentCulture = new CultureInfo("en-US");
        private NotifyIcon notifyIcon;
        private CustomContextMenu contextMenuStrip;
        private readonly MdiClient mdiClient;
        private ToolStripContainer toolStripContainer1;
        private CustomMenuItem customMenuItem1;
        private CustomMenuItem customMenuItem3;
        private ToolStripSeparator toolStripSeparator1;
        private CustomMenuItem customMenuItem4;
        private CustomMenuItem customMenuItem5;
        private CustomMenuItem customMenuItem6;
        private ToolStripSeparator toolStripSeparator2;
        private CustomMenuItem customMenuItem7;
        private ToolStripSeparator toolStripSeparator3;
        private CustomMenuItem customMenuItem8;
        private CustomMenuItem customMenuItem9;
        private CustomMenuItem customMenuItem10;
        private CustomMenuItem customMenuItem11;
        private string lastSong = String.Empty;
        private readonly Object lockObject = new Object();
        private const int Mymenu2 = 1001;
        /// <summary>
        /// True only when the OS platform reports Win32Windows; set in the constructor.
        /// </summary>
        private static bool isWin32;
        /// <summary>
        /// Null until ProcessId is first read, then holds the cached id.
        /// </summary>
        private static int? processId;
        
        // ReSharper disable once UnusedMember.Local
        private IContainer components;

        /// <summary>
        /// Options.Options.MainForm is assigned near the top so that code run later in this
        /// constructor (config, scripts, full-screen toggle) can already reach this form.
        /// </summary>
        internal MainForm()
        {
            // Enables TLS 1.0 through 1.3 for outgoing web requests; if the runtime rejects the
            // combination, the exception is swallowed and its default protocols stay in force.
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            }
            catch
            {
                // ignored
            }

            Text = Constants.AppName;
            Options.Options.MainForm = this;
            HashCode = GetType().GetHashCode();
            // RegisterWindowMessage returns the same id in every process that registers the same
            // string, which lets a second copy signal the running one.
            NativeMethods.ZENSALIX_ACTIVATE = NativeMethods.RegisterWindowMessage("ZENSALIX_ACTIVATE");
            Tools.ChangeCulture(CurrentCulture);
            WindowOptions.LoadMainWindow();

            // Only one copy
            if (General.OnlyOneCopy)
            {
                // Looks for another process with the same name; the current process is skipped by
                // comparing ids.
                Process current = Process.GetCurrentProcess();
                Process[] procs = Process.GetProcessesByName(current.ProcessName);
                for (int i = 0; i < procs.Length; i++)
                {
                    // Another version is running, send activate message and die..
                    if (current.Id != procs[i].Id)
                    {
                        // Reading MainModule of another process can throw, for example across
                        // users or bitness; such processes are skipped rather than treated as
                        // copies.
                        try
                        {
                            // See if the processes are using the same file location to run
                            if (procs[i].MainModule == null || !Strings.Compare(procs[i].MainModule.FileName, current.MainModule.FileName, true))
                                continue;
                        }
                        catch
                        {
                            continue;
                        }
                          
                        // Send activate message..
                        NativeMethods.PostMessage((IntPtr)0xFFFF, NativeMethods.ZENSALIX_ACTIVATE, (IntPtr)procs[i].Id, IntPtr.Zero);
                        IsClosing = true;
                        break;
                    }
                }
            }

            // Kill us cos there is another copy running..
            if (IsClosing)
            {
                Process.GetCurrentProcess().Kill();
                Application.Exit();
                return;
            }

            // Any registry failure just leaves VcInstalled unset.
            try
            {
                Sysinfo.OsBit = Sysinfo.Is64Bit();

                // Check if the VC++ runtimes are installed
                Object installed;
                // On a 64-bit OS the key is under Wow6432Node, picking x64 or x86 by the process
                // bitness; on a 32-bit OS only the x86 key exists. Example: Major "14" parses to
                // 14, and since 14 >= 14 VcInstalled becomes true; a missing value gives null and
                // the flag stays unset.
                if (Sysinfo.OsBit)
                    installed = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\VisualStudio\14.0\VC\Runtimes\" + (Environment.Is64BitProcess ? "x64" : "x86"), "Major", null);
                else
                    installed = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x86", "Major", null);

                if (installed != null && installed.ToString().ToInt(0) >= 14)
                    MetaRegexExt.VcInstalled = true;
            }
            catch (Exception) { }

            // Detect if Media Player components are installed
            try
            {
                // Looks for Wmp.dll in the System32 folder under the Windows directory; if
                // creating WMPlayer then throws, WmpInstalled is forced false even when the file
                // exists.
                Sounds.WmpInstalled = File.Exists(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "System32"), "Wmp.dll"));
                Sounds.WmPlayer = new WMPlayer();
            }
            catch
            {
                Sounds.WmpInstalled = false;
            }

            // PCRE is tested by running it, independent of the VC runtime check; both results and
            // the UsePcre setting are written to the debug log.
            MetaRegexExt.PcreWorking = RegexExtPcre.TestRegx();
            Tools.SDebug("UsePcre = " + MetaRegexExt.UsePcre + ", VCInstalled = " + MetaRegexExt.VcInstalled + ", TestRegex = " + MetaRegexExt.PcreWorking);

            // Clearing cached culture data after a system clock or time-zone change makes later
            // date and time formatting use the new settings.
            Microsoft.Win32.SystemEvents.TimeChanged += delegate 
            {
                Options.Options.ScriptCulture.ClearCachedData();
                CultureInfo.CurrentCulture.ClearCachedData();
            };

            // Allocation needs a Graphics for this form, so it is created and disposed around the
            // call; failures are only logged.
            try
            {
                bufferedGraphicsContext = new BufferedGraphicsContext {MaximumBuffer = new Size(1, 1)};
                using (Graphics graph = CreateGraphics())
                    bufferedGraphics = bufferedGraphicsContext.Allocate(graph, ClientRectangle);
            }
            catch (Exception mdiex)
            {
                Tools.SDebug("MDI: " + mdiex.Message);
            }
            // These settings favour speed: no interpolation, anti-aliasing or pixel offset, and
            // SourceCopy overwrites pixels instead of blending them.
            bufferedGraphics.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            bufferedGraphics.Graphics.SmoothingMode = SmoothingMode.None;
            bufferedGraphics.Graphics.PixelOffsetMode = PixelOffsetMode.None;
            bufferedGraphics.Graphics.CompositingQuality = CompositingQuality.HighSpeed;
            bufferedGraphics.Graphics.CompositingMode = CompositingMode.SourceCopy;
          
            // Set before InitializeComponent so the taskbar choice from the loaded window options
            // applies when the form is built.
            ShowInTaskbar = !WindowOptions.HideTaskbar;
            InitializeComponent();

            // KeyPreview lets the global key handler see keys before the focused child control
            // does.
            KeyPreview = true;
            KeyDown += GlobalKeyDown.Down;

            Activated += MainFormActivate;
            Deactivate += MainFormDeactivate;
            // Run from the message loop as .NET raises Shown. Mono raises it at once, and OnResize
            // shows the form while this constructor still runs.
            Shown += (sender, e) => BeginInvoke(new EventHandler(OnShown), sender, e);
            HandleCreated += OnHandleCreated;
            HandleDestroyed += OnHandleDestroyed;
            Load += OnLoad;
            // Minimized or hidden moves are ignored so realBounds keeps the last usable position.
            LocationChanged += (a,b) => 
            {
                if (Visible && WindowState != FormWindowState.Minimized)
                    realBounds = Bounds;
            };

            isWin32 = Sysinfo.OSVersion.Platform == PlatformID.Win32Windows;
            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEventsPowerModeChanged;
            // Both network events empty the bandwidth interface list and then pick the adapter
            // again, so the bandwidth display never uses a stale interface.
            NetworkChange.NetworkAddressChanged += (s, e) =>
            {
                Sysinfo.BandwidthInterfaces = new NetworkInterface[0];
                Sysinfo.SetNetworkAdapter();
            };
            NetworkChange.NetworkAvailabilityChanged += (s, e) =>
            {
                Sysinfo.BandwidthInterfaces = new NetworkInterface[0];
                Sysinfo.SetNetworkAdapter();
            };

            // Names identify which edge a panel is docked to.
            toolStripPanelTop = new CustomToolStripPanel {Dock = DockStyle.Top, Name = "top"};
            toolStripPanelBottom = new CustomToolStripPanel {Dock = DockStyle.Bottom, Name = "bottom"};
            toolStripPanelLeft = new CustomToolStripPanel {Dock = DockStyle.Left, Name = "left"};
            toolStripPanelRight = new CustomToolStripPanel {Dock = DockStyle.Right, Name = "right"};

            menubar = new Menubar();
            MainMenuStrip = menubar;
            
            dockManager = new DockManager();
            toolbar = new Toolbar();
            statusbar = new Statusbar();
            // WinForms docks controls in reverse z-order, so the panel added last (top) claims the
            // full width first, then bottom; left and right fit between them.
            Controls.Add(toolStripPanelRight);
            Controls.Add(toolStripPanelLeft);
            Controls.Add(toolStripPanelBottom);
            Controls.Add(toolStripPanelTop);
            // The status bar goes in the bottom panel and the menu bar in the top one; the
            // switchbar and toolbar are created here but not placed in a panel.
            toolStripPanelBottom.Controls.Add(statusbar);        
            toolStripPanelTop.Controls.Add(menubar);
            switchbar = new Switchbar();
            
            // Lines written to and read from the IRC connection are routed to this form's
            // handlers.
            ircCore = new IrcCore();
            ircCore.OnWriteLine += IrcCoreOnOnWriteLine;
            ircCore.OnReadLine += IrcCoreOnOnReadLine;
            
            IrcClient.Events();
            tools = new Tools();
            nowPlaying = new NowPlaying();
            IrcCore.OnDebug += IRCCore_OnDebug;
            Application.AddMessageFilter(new MouseFilter());

            // InitializeComponent creates the MdiClient among the form's controls; the first one
            // found is wired up and wrapped, and if none exists mdiClient and mdiWrapper stay
            // null.
            for (int i = 0; i < Controls.Count; i++)
            {
                mdiClient = Controls[i] as MdiClient;
                if (mdiClient == null) continue;
                // When the last MDI child window is removed, the menu bar's window icons are
                // refreshed.
                mdiClient.ControlRemoved += (a,b) => { if (mdiClient.Controls.Count == 0) Menubar.UpdateControlIcons(); };
                mdiClient.Paint += MdiClientOnPaint;
                mdiClient.Resize += MdiClientOnResize;
                mdiClient.ContextMenuStrip = new CustomContextMenu();
                mdiClient.ContextMenuStrip.Opening += ContextMenuStripOnOpening;
                mdiWrapper = new MdiWrapper(mdiClient);
                break;
            }

            // Detect wine for the titlebar
            Sysinfo.Wine = Sysinfo.IsWine();

            // Defaults are set before the saved config is loaded; loading may set IsClosing, which
            // skips the rest of start-up.
            Options.Options.InitConfig();
            Options.Options.LoadConfig();
            
            if (IsClosing) return;

            // Spell checking is installed when the hunspell library is where the runtime loads the
            // program's libraries from; the default language's dictionary is then loaded from the
            // Dict folder.
            try
            {
                // Spell checking counts as installed only when the hunspell assembly is in the
                // base directory, and the language is set only then; errors are logged and
                // start-up continues.
                Options.Options.SpellCheckInstalled = File.Exists(Files.Combine(AppDomain.CurrentDomain.BaseDirectory, "WeCantSpell.Hunspell.dll"));
                if (Options.Options.SpellCheckInstalled)
                    SpellCheck.SetLang();
            }
            catch (Exception ex)
            {
                Tools.SDebug("SpellCheck: " + ex.Message);
            }
            Sysinfo.GetDarkMode();

            // Ok lets set up everything for our main tray icon...
            notifyIcon.Text = Constants.AppName;

            // Restores the saved window state and enters full screen only if it is not already
            // active, since ToggleFullScreen flips the mode.
            if (WindowOptions.RestoreMainWindow)
                WindowOptions.SetMainWindow(WindowOptions.WindowState);

            if (WindowOptions.FullScreen && !fullScreen)
                ToggleFullScreen(this, EventArgs.Empty);

            // History and monitor data are restored before scripts load, and script variables are
            // loaded before the scripts that read them.
            History.Restore();
            dockManager.LoadMonitorData();

            // Load script variables..
            UserVariables.LoadScriptVariables(Scripting.VarFile);
            Scripts.Load(false);                    // Load scripts after core loaded..

            Icon = Icons.MainIcon;
            // The tray icon is cut from the main icon at the system's small icon size.
            notifyIcon.Icon = new Icon(Icons.MainIcon, SystemInformation.SmallIconSize.Width, SystemInformation.SmallIconSize.Height);

            // The ident server runs all the time only when it is enabled and not limited to the
            // connecting phase.
            if (Identd.UseIdent && !Identd.OnlyWhileConnecting)
                Identd.Start();

            // Every 5 seconds CheckPeriodically runs; the 1-second work timer starts here too.
            serverTimer.Interval = 5000;
            serverTimer.Tick += CheckPeriodically;
            serverTimer.Start();

            flashingTimer.Interval = 500;
            flashingTimer.Tick += FlashingTimerTick;
            workTimer.Interval = 1000;
            workTimer.Tick += WorkTimerOnTick;
            workTimer.Start();

            bandWidth.Interval = 1000;
            bandWidth.Tick += BandwidthOnTick;

            checkFullscreen.Interval = 100;
            checkFullscreen.Tick += CheckFullscreenTick;

            // Invalidate nick color cache every 60 seconds
            nickColorTimer.Interval = (1000 * 60);
            // Every minute nick colors are redrawn. Window titles are refreshed only when a
            // channel, server or private title template contains $serveruptime, in any letter
            // case, so the shown uptime advances.
            nickColorTimer.Tick += (a, b) =>
            {
                NicklistBox.InvalidateAll();
                if (WindowOptions.ChannelTitleText.IndexOf("$serveruptime", StringComparison.OrdinalIgnoreCase) > -1
                    || WindowOptions.ServerTitleText.IndexOf("$serveruptime", StringComparison.OrdinalIgnoreCase) > -1
                    || WindowOptions.PrivTitleText.IndexOf("$serveruptime", StringComparison.OrdinalIgnoreCase) > -1)
                    WindowControl.RefreshAllWindowTitles();
            };
            nickColorTimer.Start();

            // Bars are set up after config load so they reflect the loaded options.
            Setbars();
            Sysinfo.Preload();
        }

        /// <summary>
        /// Hides the base property so every assignment passes the lock check.
        /// </summary>
        public new FormWindowState WindowState
        {
            get { return base.WindowState; }
            set
            {
                // Prevent locked main window from being restored..
                if (value != FormWindowState.Minimized && locked)
                {
                    if (lockDialog == null)
                    {
                        lockDialog = new LockDialog();
                        lockDialog.Show();
                    }
                    lockDialog.Activate();
                    return;
                }
                base.WindowState = value;
            }
        }

        /// <summary>
        /// Unlike the LocationChanged handler, this setter records the position into realBounds
        /// even when the form is hidden or minimized.
        /// </summary>
        public new Point Location
        {
            get { return base.Location; }
            set
            {
                realBounds.X = value.X;
                realBounds.Y = value.Y;
                base.Location = value;
            }
        }

        /// <summary>
        /// Records the new size into realBounds before the base size changes, whether or not the
        /// form is visible.
        /// </summary>
        public new Size Size
        {
            get { return base.Size; }
            set
            {
                realBounds.Width = value.Width;
                realBounds.Height = value.Height;
                base.Size = value;
            }
        }

        /// <summary>
        /// Set runtime only topmost on/off
        /// </summary>
        public new bool TopMost
        {
            // Read through CheckTopMost rather than the base property.
            get { return this.CheckTopMost(); }
            set
            {
                // The handle state is captured before base.TopMost is set, so the menu is only
                // rebuilt when the form already existed.
                bool created = IsHandleCreated;

                base.TopMost = value;

                // Before the handle exists there is no menu to update, so only the flag is set.
                if (!created)
                    return;

                // Update menu image
                CreateMenu();
            }
        }

        internal bool IsTaskBarFlashing
        {
            get { return isTaskBarFlashing; }
            set { isTaskBarFlashing = value; }
        }

        /// <summary>
        /// The current process id is read once, the Process object is disposed, and the id is
        /// cached in processId.
        /// </summary>
        internal static int ProcessId
        {
            get
            {
                if (!processId.HasValue)
                {
                    using (Process current = Process.GetCurrentProcess())
                        processId = current.Id;
                }

                return processId.Value;
            }
        }

        internal static bool IsWin32
        {
            get { return isWin32; }
        }

        internal static Popup Popup
        {
            get { return popup; }
            set { popup = value; }
        }

        /// <summary>
        /// Read-only view of the bounds kept by the LocationChanged handler and the Location and
        /// Size setters.
        /// </summary>
        internal Rectangle RealBounds
        {
            get { return realBounds; }
        }

        internal Timer Bandwidth
        {
            get { return bandWidth; }
        }

        internal CustomFontDialog CustomFontDialog
        {
            get { return customFontDialog; }
            set { customFontDialog = value; }
        }

        internal TaskbarNotifier.TaskbarNotifierStruct LastTaskbarNotifier
        {
            get { return lastTaskbarNotifier; }
            set { lastTaskbarNotifier = value; }
        }

        internal bool Locked
        {
            get { return locked; }
            set { locked = value; }
        }

        internal string PasswordHash
        {
            get { return passwordHash; }
            set { passwordHash = value; }
        }

        internal QuickConnect QuickConnect
        {
            get { return quickConnect; }
            set { quickConnect = value; }
        }

        /// <summary>
        /// Write-only; setting it to null makes the WindowState setter create a new dialog the next
        /// time a restore is blocked.
        /// </summary>
        internal LockDialog LockDialog
        {
            set { lockDialog = value; }
        }

        internal Form ActivateForm
        {
            get { return activateForm; }
            set { activateForm = value; }
        }

        internal Timer CheckFullscreen
        {
            get { return checkFullscreen;}
        }

        internal ChannelEditForm ChannelEditForm
        {
            get { return channelEditForm; }
            set { channelEditForm = value; }
        }

        internal MdiClient MdiClient
        {
            get { return mdiClient; }
        }

        /// <summary>
        /// Write-only; every assignment also calls ToggleFlashingTimer through
        /// Options.Options.MainForm, which is this form after construction.
        /// </summary>
        internal bool AnimateIcon
        {
            set 
            { 
                animateIcon = value;
                Options.Options.MainForm.ToggleFlashingTimer();
            }
        }

        internal Dictionary<string, ChannelListForm> ChannelList
        {
            get { return channelList; }
        }

        internal List<TaskbarNotifier> TaskbarNotifiers
        {
            get { return taskbarNotifiers; }
        }

        internal EditForm EditQuits
        {
            get { return editQuits; }
            set { editQuits = value; }
        }

        internal EditForm EditNp
        {
            get { return editNp; }
            set { editNp = value; }
        }

        internal EditForm EditSlaps
        {
            get { return editSlaps; }
            set { editSlaps = value; }
        }

        internal EditForm EditAliases
        {
            get { return editAliases; }
            set { editAliases = value; }
        }

        internal EditForm EditScripts
        {
            get { return editScripts; }
            set { editScripts = value; }
        }

        internal EditForm EditMenus
        {
            get { return editMenus; }
            set { editMenus = value; }
        }

        internal EditForm EditVars
        {
            get { return editVars; }
            set { editVars = value; }
        }

        internal EditForm EditUsers
        {
            get { return editUsers; }
            set { editUsers = value; }
        }

        internal EditForm EditNicklistButtons
        {
            get { return editNicklistButtons; }
            set { editNicklistButtons = value; }
        }

        internal EditForm EditPlugins
        {
            get { return editPlugins; }
            set { editPlugins = value; }
        }

        internal AddressBook AddressBook
        {
            get { return addressBook; }
            set { addressBook = value; }
        }

        internal ThemeManager ThemeManager
        {
            get { return themeManager; }
            set { themeManager = value; }
        }

        internal EventsForm EventsForm
        {
            get { return eventsForm; }
            set { eventsForm = value; }
        }

        internal PlayCentral PlayCentral
        {
            get { return playCentral; }
            set { playCentral = value; }
        }

        internal AddDictionaries AddDictionaries
        {
            set { addDictionaries = value; }
        }

        internal LinkRequest LinkRequest
        {
            set { linkRequest = value; }
        }

        internal DockManager DockManager
        {
            get { return dockManager; }
        }

        internal CustomToolStripPanel ToolStripPanelTop
        {
            get { return toolStripPanelTop; }
        }

        internal CustomToolStripPanel ToolStripPanelBottom
        {
            get { return toolStripPanelBottom; }
        }

        internal CustomToolStripPanel ToolStripPanelLeft
        {
            get { return toolStripPanelLeft; }
        }

        internal CustomToolStripPanel ToolStripPanelRight
        {
            get { return toolStripPanelRight; }
        }

        internal Toolbar Toolbar
        {
            get { return toolbar; }
        }

        internal EditToolbar EditToolbar
        {
            get { return editToolbar; }
            set { editToolbar = value; }
        }

        internal LogForm LogForm
        {
            get { return logForm; }
            set { logForm = value; }
        }

        internal SearchForm SearchForm
        {
            get { return searchForm; }
            set { searchForm = value; }
        }

        internal Statusbar Statusbar
        {
            get { return statusbar; }
        }

        internal ServerList ServerList
        {
            get { return serverList; }
            set { serverList = value; }
        }

        internal NetworkList NetworkList
        {
            get { return networklist; }
            set { networklist = value; }
        }

        internal Winamp WinampSearch
        {
            get { return winampSearch; }
            set { winampSearch = value; }
        }

        internal NowPlaying NowPlaying
        {
            get { return nowPlaying; }
        }

        internal Tools Tools
        {
            get { return tools; }
        }

        internal UpdateForm UpdateForm
        {
            get { return updateForm; }
            set { updateForm = value; }
        }

        internal RawLog RawLog
        {
            get { return rawLog; }
            set { rawLog = value; }
        }

        internal RawLog DebugScripts
        {
            get { return scripts; }
            set { scripts = value; }
        }

        internal PluginManager PluginManager
        {
            get { return pluginManager; }
            set { pluginManager = value; }
        }

        internal ColorForm ColorForm
        {
            get { return colorForm; }
            set { colorForm = value; }
        }

        internal EmoticonsForm EmoticonsForm
        {
            get { return emoticonsForm; }
            set { emoticonsForm = value; }
        }

        internal string PopupString
        {
            get { return popupString; }
            set { popupString = value; }
        }

        internal bool FullScreen
        {
            get { return fullScreen; }
        }

        internal bool IsActive
        {
            get { return isActive; }
        }

        internal Switchbar Switchbar
        {
            get { return switchbar; }
        }

        internal IrcCore IrcCore
        {
            get { return ircCore; }
        }

        internal CultureInfo CurrentCulture
        {
            get { return currentCulture; }
            set { currentCulture = value; }
        }

        internal OptionsForm OptionsForm
        {
            get { return optionsForm; }
            set { optionsForm = value; }
        }

        internal NotifyIcon NotifyIcon
        {
            get { return notifyIcon; }
        }

        internal Menubar Menubar
        {
            get { return menubar; }
        }

        internal FormWindowState LastWindowState
        {
            get { return lastFormState; }
            set { lastFormState = value; }
        }

        internal FavoriteList FavoriteList
        {
            get { return favoriteList; }
            set { favoriteList = value; }
        }

        internal FormWindowState LastMdiFormWindowState
        {
            get { return lastMdiFormWindowState; }
        }

        internal Rectangle LastMdiRectangle
        {
            get { return lastMdiRectangle; }
        }

        internal List<ViewLogForm> ViewLogFormListList
        {
            get { return viewLogFormList; }
        }

        internal bool OpacityWarning
        {
            get { return opacityWarning; }
            set { opacityWarning = value; }
        }

        /// <summary>
        /// Computed on every read by MainFormActive, not from the appActive field.
        /// </summary>
        internal bool AppActive
        {
            get { return MainFormActive(); }
        }

        /// <summary>
        /// If form is the dock manager's pinned popup, the main form is used instead. Every open
        /// form is then scanned, and the last topmost one found wins. Example: open forms [main, A
        /// topmost, B topmost] returns B. With no topmost form, the possibly replaced input is
        /// returned.
        /// </summary>
        internal static Form GetTopForm(Form form)
        {
            if (form == DockManager.PopupPinnedForm)
                form = Options.Options.MainForm;

            for (int i = 0; i < Application.OpenForms.Count; i++)
            {
                if (Application.OpenForms[i].CheckTopMost())
                    form = Application.OpenForms[i];
            }

            return form;
        }

        /// <summary>
        /// Plugin loading is left to PluginControl.LoadPlugins; nothing in this constructor calls
        /// it.
        /// </summary>
        internal static void InitializePlugins()
        {
            PluginControl.LoadPlugins();
        }
    }
}
