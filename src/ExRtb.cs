/*
 * Implements a rich text box used as the message view of a chat window, which rebuilds its own
 * right-click menu as the mouse moves and reacts to double-clicks on words. MessagesMouseMove
 * finds the word under the cursor and sorts it as a link, a channel or a known nick, falling back
 * to the default window menu, then passes that kind as menuType to RefreshChannelMenu.
 * RefreshChannelMenu builds the items, and their handlers send raw commands or slash commands
 * through mainForm. The lastWord and lastMenu fields carry the last result between mouse moves, so
 * a menu is rebuilt only when the word or its kind changes. WndProc handles double-clicks on the
 * same word kinds, and works with doScroll and doPaint to decide when paint messages reach the
 * base control and when to scroll to the bottom.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Management;
using System.Text;
using System.Security.Permissions;
using System.Text.RegularExpressions;

namespace ZensaLix
{
    using GUI;

    /// <summary>
    /// Every handler here reaches the rest of the program through mainForm. The window it lives in
    /// is found with FindForm and must be a FormWindow whose Name has the form "target¦server", or
    /// only a server name for a status window.
    /// </summary>
    public class ExRtb : RichTextBox
    {
        /// <summary>
        /// Set once in the constructor. It decides whether CreateParams may switch window class,
        /// and whether RefreshChannelMenu keeps the built menu or replaces it.
        /// </summary>
        private readonly bool isMessageBox;
        /// <summary>
        /// When true, the constructor never attaches MessagesMouseMove, so hovering builds no menus
        /// and mousePos stays at its default for double-clicks.
        /// </summary>
        private readonly bool isThemeMessageBox;
        private readonly MainForm mainForm;
        /// <summary>
        /// Last word classified by MessagesMouseMove (after link or prefix trimming). An unchanged
        /// word returns early, before any regex work.
        /// </summary>
        private string lastWord;
        /// <summary>
        /// Menu kind last built from a hover, as "0", "1", "2" or "4", matching the menuType passed
        /// to RefreshChannelMenu; null until the first classified hover.
        /// </summary>
        private string lastMenu;
        private bool isTrans;
        /// <summary>
        /// Last mouse position seen by MessagesMouseMove; the double-click branch in WndProc reads
        /// it to find the clicked character.
        /// </summary>
        private Point mousePos;

        /// <summary>
        /// Flipped on every 0x000f message in WndProc, so consecutive such messages alternate
        /// between the two branches there.
        /// </summary>
        private bool doPaint = true;
        /// <summary>
        /// Set by a 0x0046 message or by DoScroll. The next 0x000f message clears it and calls
        /// ScrollBottom once.
        /// </summary>
        private bool doScroll;

        /// <summary>
        /// isTrans and isMessageBox together choose the window class in CreateParams.
        /// isThemeMessageBox turns off hover handling entirely.
        /// </summary>
        public ExRtb (MainForm mainForm, bool isTrans, bool isMessageBox, bool isThemeMessageBox)
        {
            this.mainForm = mainForm;
            this.isTrans = isTrans;
            this.isMessageBox = isMessageBox;
            this.isThemeMessageBox = isThemeMessageBox;

            if (!isThemeMessageBox) 
                MouseMove += MessagesMouseMove;
            
            // The double-buffer and all-painting-in-paint styles go with the empty
            // OnPaintBackground and the swallowed 0x0014 in WndProc: background erasing is skipped
            // and the control draws in a single pass.
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);
            UpdateStyles();
        }

        /// <summary>
        /// Raised from PreProcessMessage when Return or Escape arrives, instead of letting the key
        /// reach the control.
        /// </summary>
        public event EventHandler<NoDingEventArgs> NoDing;

        /// <summary>
        /// Setting this to true makes the next 0x000f message in WndProc call ScrollBottom.
        /// </summary>
        public bool DoScroll
        {
            get { return doScroll; }
            set { doScroll = value; }
        }

        /// <summary>
        /// Changing this after the handle exists does not alter the window class already chosen in
        /// CreateParams until CreateParams is read again.
        /// </summary>
        public bool IsTrans
        {
            get { return isTrans; }
            set { isTrans = value; }
        }

        /// <summary>
        /// Written on each mouse move; WndProc uses it on a double-click to find the character
        /// under the pointer.
        /// </summary>
        public Point MousePos
        {
            get { return mousePos; }
            set { mousePos = value; }
        }

        /// <summary>
        /// msftedit.dll is loaded on every read, because it is the first operand of the &amp;&amp;
        /// chain. Only when it loads and both isTrans and isMessageBox are true do extended-style
        /// bit 0x20 and the "RICHEDIT50W" class get applied; otherwise the base parameters are
        /// returned unchanged.
        /// </summary>
        protected override CreateParams CreateParams
        {
            [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
            get
            {
                var cp = base.CreateParams;
                if (NativeMethods.LoadLibrary("msftedit.dll") != IntPtr.Zero && isTrans && isMessageBox)
                {
                    cp.ExStyle |= 0x20;
                    cp.ClassName = "RICHEDIT50W";
                }
                return cp;
            }
        }

        /// <summary>
        /// The three scroll helpers send the same message, 0x0115, to this control's own handle and
        /// differ only in wParam: 7 here, 0 in ScrollUp and 1 in ScrollDown. Each needs Handle, so
        /// the control must already have a window.
        /// </summary>
        public void ScrollBottom ()
        {
            NativeMethods.SendMessage(Handle, 0x0115, 7, 0);
        }

        public void ScrollUp ()
        {
            NativeMethods.SendMessage(Handle, 0x0115, 0, 0);
        }

        public void ScrollDown ()
        {
            NativeMethods.SendMessage(Handle, 0x0115, 1, 0);
        }

        /// <summary>
        /// Builds a new ContextMenu and assigns it to ContextMenu. menuType 0 is the window's
        /// default menu, 1 a hovered channel name, 2 a hovered nick, and 4 a hovered link; variabel
        /// carries that word. Any other menuType leaves the menu empty except for the
        /// selection/topic items added after the switch. It returns early, with ContextMenu
        /// unchanged, when the control is not hosted in a FormWindow.
        /// </summary>
        public void RefreshChannelMenu (int menuType, string variabel)
        {
            var chan = FindForm() as FormWindow;
            if (chan == null)
                return;

            string winName = chan.Name;
            string[] chanParts = winName.Split('¦');
            // Example: window "#chat¦irc.example" gives chanParts {"#chat", "irc.example"}, so
            // serverName is "irc.example". A name with no '¦' is used as the server name as it
            // stands.
            string serverName = chanParts.Length == 2 ? chanParts[1] : winName;
            Server server = mainForm.ServerControl.Servers[serverName];
            // This empty menu is what case 4 fills in, and what any menuType without a case keeps.
            ContextMenu contextMenu = new ContextMenu();
            switch (menuType)
            {
                // The window kind is chosen from the window name: a channel, then a private query,
                // else a status window.
                case 0:
                    if (Tools.IsChan(winName))
                    {
                        ChannelControl channel = mainForm.GetChannel(winName);
                        if (channel != null)
                        {
                            // chan
                            var infMenu1 = new MenuItem { Name = "MessageMenuInfo1", Text = Language.Modes };
                            // The Info commands go to channel.Server rather than serverName, and
                            // build their text from channel.Name at click time.
                            infMenu1.Click += (sender, e) => mainForm.ServerControl.SendRaw(string.Format("MODE {0}", channel.Name), channel.Server);
                            var infMenu3 = new MenuItem { Name = "MessageMenuInfo3", Text = Language.Topic };
                            infMenu3.Click += (sender, e) => mainForm.ServerControl.SendRaw(string.Format("TOPIC {0}", channel.Name), channel.Server);
                            var infMenu5 = new MenuItem { Name = "MessageMenuInfo5", Text = Language.Who };
                            infMenu5.Click += (sender, e) => mainForm.ServerControl.SendRaw(string.Format("WHO {0}", channel.Name), channel.Server);
                            var infMenu6 = new MenuItem { Name = "MessageMenuInfo6", Text = Language.Names };
                            infMenu6.Click += (sender, e) => mainForm.ServerControl.SendRaw(string.Format("NAMES {0}", channel.Name), channel.Server);
                            var infMenu = new MenuItem { Name = "MessageMenuItem1", Text = Language.Info };
                            infMenu.MenuItems.AddRange(new[] { infMenu1, infMenu3, infMenu5, infMenu6 });

                            // Each mode item carries the full window name in Name, because
                            // ChannelMenuClick splits it on '¦' to get channel and server. Checked
                            // is taken from the channel's mode flags at build time and decides
                            // later whether "+" or "-" is sent.
                            var menuChanM = new MenuItem { Name = winName, Text = Language.Moderated, Checked = channel.IsModerated, Tag = "m" };
                            menuChanM.Click += ChannelMenuClick;
                            var menuChanI = new MenuItem { Name = winName, Text = Language.InviteOnly, Checked = channel.IsInviteOnly, Tag = "i" };
                            menuChanI.Click += ChannelMenuClick;
                            var menuChanP = new MenuItem { Name = winName, Text = Language.Private, Checked = channel.IsPrivate, Tag = "p" };
                            menuChanP.Click += ChannelMenuClick;
                            var menuChanS = new MenuItem { Name = winName, Text = Language.Secret, Checked = channel.IsSecret, Tag = "s" };
                            menuChanS.Click += ChannelMenuClick;
                            var menuChanT = new MenuItem { Name = winName, Text = Language.OnlyOpsSetTopic, Checked = channel.OnlyOpsSetTopic, Tag = "t" };
                            menuChanT.Click += ChannelMenuClick;
                            var menuChanN = new MenuItem { Name = winName, Text = Language.DisableExternalMessages, Checked = channel.NoExternalMsgs, Tag = "n" };
                            menuChanN.Click += ChannelMenuClick;
                            // Shows as checked only when the limit is above zero. The menu text is
                            // Language.ChannelLimit0 formatted with the current limit.
                            var menuChanL = new MenuItem { Name = winName, Text = String.Format(Language.ChannelLimit0, channel.ChannelLimit), Checked = channel.ChannelLimit > 0, Tag = "l" };
                            menuChanL.Click += ChannelMenuClick;
                            var menuChanK = new MenuItem { Name = winName, Text = Language.ChannelPassword, Checked = channel.ChannelPassword.Length > 0, Tag = "k" };
                            menuChanK.Click += ChannelMenuClick;
                            // OpenBanlist reads Name, not Tag, so the window name here is what
                            // selects channel and server.
                            var menuChanB = new MenuItem { Name = winName, Text = Language.BanList, Tag = channel.Name };
                            menuChanB.Click += OpenBanlist;
                            var menuChanM2 = new MenuItem { Name = winName, Text = Language.Topic, Tag = channel.Name };
                            menuChanM2.Click += OpenChangeTopic;

                            var menuMod = new MenuItem { Name = Language.Moderate, Text = Language.Moderate };
                            menuMod.MenuItems.AddRange(new[] { menuChanM, menuChanI, menuChanP, menuChanS, menuChanT, menuChanN, menuChanL, menuChanK, menuChanB, menuChanM2 });

                            var menuChanMsys = new MenuItem { Name = winName, Text = Language.System };
                            menuChanMsys.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/sysinfo", winName);
                            var menuChanMsys1 = new MenuItem { Name = winName, Text = Language.OperatingSystem };
                            menuChanMsys1.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/osinfo", winName);
                            var menuChanMsys2 = new MenuItem { Name = winName, Text = Language.ProcessorS };
                            menuChanMsys2.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/cpuinfo", winName);
                            var menuChanMsys3 = new MenuItem { Name = winName, Text = Language.Memory };
                            menuChanMsys3.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/meminfo", winName);
                            var menuChanMsys4 = new MenuItem { Name = winName, Text = Language.Graphics };
                            menuChanMsys4.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/gfxinfo", winName);
                            var menuChanMsys6 = new MenuItem { Name = winName, Text = Language.Harddisks };
                            // The popup handler rebuilds this submenu's disk entries each time it
                            // opens. The fixed "All" item added below stays as index 0 and
                            // survives that rebuild.
                            menuChanMsys6.Popup += MessageMenuSys6Popup;
                            menuChanMsys6.MenuItems.Add(new MenuItem(Language.All, (sender, e) => mainForm.OutputControl.ParseOutput("/diskinfo", winName)));
                            var menuChanMsys5 = new MenuItem { Name = winName, Text = Language.Audio };
                            menuChanMsys5.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/audioinfo", winName);
                            var menuChanMsys13 = new MenuItem { Name = winName, Text = Language.Bandwidth };
                            menuChanMsys13.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/bw", winName);
                            var menuChanMsys14 = new MenuItem { Name = winName, Text = Language.SystemUptime };
                            menuChanMsys14.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/uptime", winName);
                            var menuChanSysInfo = new MenuItem { Name = "System Info", Text = Language.SystemInfo };
                            menuChanSysInfo.MenuItems.AddRange(new[] { menuChanMsys, menuChanMsys1, menuChanMsys2, menuChanMsys3, menuChanMsys4, menuChanMsys6, menuChanMsys5, menuChanMsys13, menuChanMsys14 });

                            var menuChanCl = new MenuItem { Name = winName, Text = Language.Clear };
                            menuChanCl.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/clear", winName);
                            var menuChanPl = new MenuItem { Name = "MessageMenuItem8", Text = Language.NowPlaying };
                            menuChanPl.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/np", winName);
                            var menuChanE = new MenuItem
                            {
                                Name = "MessageMenuItem13",
                                Text = Language.Encoding
                            };
                            // "-1" in both the constructor and Nick marks the system-default
                            // choice; the selected value is acted on by
                            // WindowControl.UserMenuClick, keyed by Tag "encoding".
                            var menuChanE1 = new UserMenuItem("-1", winName)
                            {
                                Text = Language.SystemDefault,
                                Nick = "-1",
                                Tag = "encoding"
                            };
                            menuChanE1.Click += mainForm.WindowControl.UserMenuClick;
                            // currentParent is the menu that receives the next full "More" item,
                            // and menuChanTemp the "More" item now filling. count starts at 2 so
                            // that the first "More" opens after 31 encodings.
                            var currentParent = menuChanE;
                            MenuItem menuChanTemp = null;
                            menuChanE.MenuItems.Add(menuChanE1);
                            var count = 2;
                            foreach (var encoding in Encoding.GetEncodings())
                            {
                                menuChanE1 = new UserMenuItem(encoding.CodePage.ToString(), winName)
                                                 {
                                                     Text = encoding.DisplayName,
                                                     Nick = encoding.CodePage.ToString(),
                                                     Tag = "encoding"
                                                 };
                                menuChanE1.Click += mainForm.WindowControl.UserMenuClick;
                                // Checked compares code pages with server.Encoding, so exactly the
                                // item(s) matching the server's code page get a check mark.
                                menuChanE1.Checked = encoding.CodePage == server.Encoding.CodePage;
                                if (menuChanTemp == null)
                                    currentParent.MenuItems.Add(menuChanE1);
                                else
                                    menuChanTemp.MenuItems.Add(menuChanE1);
                                // Trace: the k-th encoding reaches this test with count = k + 1.
                                // So the 31st encoding triggers it, starting an empty "More";
                                // count resets to 1 and then 2, so each later "More" also takes 31
                                // items before the next one opens.
                                if (count > 31)
                                {
                                    count = 1;
                                    // A filled "More" is attached to the current parent and
                                    // becomes the parent of the next one, so further pages nest
                                    // one level deeper each time.
                                    if (menuChanTemp != null)
                                    {
                                        currentParent.MenuItems.Add(menuChanTemp);
                                        currentParent = menuChanTemp;
                                    }

                                    // ReSharper disable once UseObjectOrCollectionInitializer
                                    menuChanTemp = new UserMenuItem(string.Empty, string.Empty);
                                    menuChanTemp.Text = Language.More;
                                }
                                count++;
                            }
                            // Attaches the last "More" page. When the encoding count is an exact
                            // multiple of 31, this page was created after the last item and is
                            // added with no entries.
                            if (menuChanTemp != null)
                                currentParent.MenuItems.Add(menuChanTemp);

                            var menuChanF = new MenuItem { Name = winName, Text = Language.Search };
                            menuChanF.Click += mainForm.ToggleSearch;
                            // The Ctrl+F and Ctrl+W shortcuts only act while this menu is the
                            // assigned ContextMenu.
                            menuChanF.Shortcut = Shortcut.CtrlF;

                            var menuChanSep = new MenuItem { Name = winName, Text = Language.Close };
                            menuChanSep.Click += MessagesMenuCloseWindow;
                            menuChanSep.Shortcut = Shortcut.CtrlW;

                            contextMenu = new ContextMenu();
                            // The "-" item is a separator splitting query and info entries from
                            // window actions.
                            contextMenu.MenuItems.AddRange(new[] { infMenu, menuMod, menuChanSysInfo, menuChanPl, new MenuItem("-"), menuChanE, menuChanCl, menuChanF, menuChanSep });
                        }
                    }
                    else if (Tools.IsPriv(winName))
                    {
                        // query
                        var privMenu1 = new MenuItem { Name = "MessageMenuInfo1", Text = Language.Whois };
                        // chanParts[0].Substring(1) drops the first character of the window name's
                        // target part. That text is the nick used by every query command below.
                        privMenu1.Click += (sender, e) => mainForm.ServerControl.SendRaw(string.Format("WHOIS {0}", chanParts[0].Substring(1)), serverName);
                        var privMenu2 = new MenuItem { Name = "MessageMenuInfo2", Text = Language.Who };
                        privMenu2.Click += (sender, e) => mainForm.ServerControl.SendRaw(string.Format("WHO {0}", chanParts[0].Substring(1)), serverName);
                        var privMenu3 = new MenuItem { Name = "MessageMenuInfo3", Text = Language.Whowas };
                        privMenu3.Click += (sender, e) => mainForm.ServerControl.SendRaw(string.Format("WHOWAS {0}", chanParts[0].Substring(1)), serverName);
                        var privMenu4 = new MenuItem { Name = "MessageMenuItem1", Text = Language.Info };
                        privMenu4.MenuItems.AddRange(new[] { privMenu1, privMenu2, privMenu3 });

                        // Here Name holds the hovered or passed word (variabel), not the window
                        // name; these items act through the lambdas, not through Name.
                        var privMenu61 = new MenuItem { Name = variabel, Text = Language.Version, Tag = "version" };
                        privMenu61.Click += (sender, e) => mainForm.OutputControl.ParseOutput(string.Format("/version {0}", chanParts[0].Substring(1)), winName);
                        var privMenu62 = new MenuItem { Name = variabel, Text = Language.Ping, Tag = "ping" };
                        privMenu62.Click += (sender, e) => mainForm.OutputControl.ParseOutput(string.Format("/ping {0}", chanParts[0].Substring(1)), winName);
                        var privMenu63 = new MenuItem { Name = variabel, Text = Language.Time, Tag = "time" };
                        privMenu63.Click += (sender, e) => mainForm.OutputControl.ParseOutput(string.Format("/time {0}", chanParts[0].Substring(1)), winName);
                        var privMenu6 = new MenuItem { Name = variabel, Text = "CTCP" };
                        privMenu6.MenuItems.AddRange(new[] { privMenu61, privMenu62, privMenu63 });

                        var privMenu5 = new MenuItem { Name = variabel, Text = Language.Ignore, Tag = "ignore" };
                        privMenu5.Click += (sender, e) => mainForm.OutputControl.ParseOutput(string.Format("/ignore {0}", chanParts[0].Substring(1)), winName);
                        var privMenu511 = new MenuItem { Name = variabel, Text = Language.UnIgnore, Tag = "unignore" };
                        privMenu511.Click += (sender, e) => mainForm.OutputControl.ParseOutput(string.Format("/unignore {0}", chanParts[0].Substring(1)), winName);
                        var privMenu51 = new MenuItem { Name = variabel, Text = Language.UnIgnore };
                        privMenu51.MenuItems.AddRange(new[] { privMenu5, privMenu511 });

                        // Its child items invite the query nick to each open channel on the same
                        // server.
                        var privMenu7 = new UserMenuItem(variabel, winName) { Text = Language.Invite };
                        if (server != null)
                        {
                            for (int i = 0; i < mainForm.ChannelBar.Items.Count; i++)
                            {
                                string[] chanSplit = mainForm.ChannelBar.Items[i].Name.Split('¦');
                                // An item is kept only when its channel-bar name splits into
                                // exactly two parts, the first part is a channel under this
                                // server's ChannelPrefix, and its server part equals this query's
                                // server part.
                                if (chanSplit.Length != 2 || !Tools.IsChan(server.ChannelPrefix, chanSplit[0]) || chanSplit[1] != chanParts[1])
                                    continue;
                                // UserMenuClick acts on Tag; the invite command text carries the
                                // channel and the "$userreplace" token as written here.
                                var chanMenu = new UserMenuItem(chanSplit[0], winName) { Text = string.Format("to {0}", chanSplit[0]), Tag = string.Format("invite $userreplace {0}", chanSplit[0]) };
                                chanMenu.Click += mainForm.WindowControl.UserMenuClick;
                                privMenu7.MenuItems.Add(chanMenu);
                            }
                        }
                        // Name is set to the nick after construction and Tag "dcc" routes the
                        // click through UserMenuClick.
                        var privMenu31 = new UserMenuItem(variabel, winName) { Name = chanParts[0].Substring(1), Text = Language.Send, Tag = "dcc" };
                        privMenu31.Click += mainForm.WindowControl.UserMenuClick;
                        // Added disabled, with no Click handler.
                        var privMenu32 = new MenuItem { Name = chanParts[0].Substring(1), Text = Language.Chat, Enabled = false };
                        var privMenuDcc = new MenuItem { Name = "MessageMenuItem3", Text = Language.DCC };
                        privMenuDcc.MenuItems.AddRange(new[] { privMenu31, privMenu32 });

                        var privMenuc = new MenuItem { Name = winName, Text = Language.Clear };
                        privMenuc.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/clear", winName);
                        var privMenuS = new MenuItem { Name = winName, Text = Language.System };
                        privMenuS.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/sysinfo", winName);
                        var privMenuS1 = new MenuItem { Name = winName, Text = Language.OperatingSystem };
                        privMenuS1.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/osinfo", winName);
                        var privMenuS2 = new MenuItem { Name = winName, Text = Language.ProcessorS };
                        privMenuS2.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/cpuinfo", winName);
                        var privMenuS3 = new MenuItem { Name = winName, Text = Language.Memory };
                        privMenuS3.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/meminfo", winName);
                        var privMenuS4 = new MenuItem { Name = winName, Text = Language.Graphics };
                        privMenuS4.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/gfxinfo", winName);
                        var privMenuS6 = new MenuItem { Name = winName, Text = Language.Harddisks };
                        // Unlike the channel menu, the query's disk item is a plain click with no
                        // per-disk popup.
                        privMenuS6.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/diskinfo", winName);
                        var privMenuS5 = new MenuItem { Name = winName, Text = Language.Audio };
                        privMenuS5.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/audioinfo", winName);
                        var privMenuS13 = new MenuItem { Name = winName, Text = Language.Bandwidth };
                        privMenuS13.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/bw", winName);
                        var privMenuS14 = new MenuItem { Name = winName, Text = Language.SystemUptime };
                        privMenuS14.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/uptime", winName);
                        var privMenuSysInfo = new MenuItem { Name = "System Info", Text = Language.SystemInfo };
                        privMenuSysInfo.MenuItems.AddRange(new[] { privMenuS, privMenuS1, privMenuS2, privMenuS3, privMenuS4, privMenuS6, privMenuS5, privMenuS13, privMenuS14 });

                        var privMeny = new MenuItem { Name = "MessageMenuItem8", Text = Language.NowPlaying };
                        privMeny.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/np", winName);
                        var privMenuE = new MenuItem
                        {
                            Name = "MessageMenuItem13",
                            Text = Language.Encoding
                        };
                        var privMenuE1 = new UserMenuItem("-1", winName)
                        {
                            Text = Language.SystemDefault,
                            Nick = "-1",
                            Tag = "encoding"
                        };
                        privMenuE1.Click += mainForm.WindowControl.UserMenuClick;

                        foreach (var encoding in Encoding.GetEncodings())
                        {
                            privMenuE1 = new UserMenuItem(encoding.CodePage.ToString(), winName)
                            {
                                Text = encoding.DisplayName,
                                Nick = encoding.CodePage.ToString(),
                                Tag = "encoding"
                            };
                            privMenuE1.Click += mainForm.WindowControl.UserMenuClick;
                            // Unlike the channel branch, this checks the server for null and
                            // compares Encoding objects returned by GetEncoding with
                            // server.Encoding, rather than comparing code pages.
                            privMenuE1.Checked = server != null && (Encoding.GetEncoding(encoding.CodePage) == server.Encoding);
                            privMenuE.MenuItems.Add(privMenuE1);
                        }
                        
                        var privMenuF = new MenuItem { Name = winName, Text = Language.Search };
                        privMenuF.Click += mainForm.ToggleSearch;
                        privMenuF.Shortcut = Shortcut.CtrlF;

                        var privMenuSep = new MenuItem { Name = winName, Text = Language.Close };
                        privMenuSep.Click += MessagesMenuCloseWindow;
                        privMenuSep.Shortcut = Shortcut.CtrlW;

                        contextMenu = new ContextMenu();
                        contextMenu.MenuItems.AddRange(new[] { privMenu4, privMenu6, privMenu51, privMenu7, privMenuDcc, privMenuSysInfo, privMeny, new MenuItem("-"), privMenuc, privMenuE, privMenuF, privMenuSep });
                    }
                    else
                    {
                        // status window
                        var statusTime = new MenuItem { Name = winName, Text = Language.Time };
                        // MenuServerTime and MenuServerDisconnect use Name, the whole window name,
                        // as the server name.
                        statusTime.Click += MenuServerTime;
                        var statusDisconnect = new MenuItem { Name = winName, Text = Language.Disconnect };
                        statusDisconnect.Click += MenuServerDisconnect;

                        var statusMenuE = new MenuItem
                        {
                            Name = "MessageMenuItem13",
                            Text = Language.Encoding
                        };
                        var statusMenuE1 = new UserMenuItem("-1", winName)
                        {
                            Text = Language.SystemDefault,
                            Nick = "-1",
                            Tag = "encoding"
                        };
                        statusMenuE1.Click += mainForm.WindowControl.UserMenuClick;

                        foreach (var encoding in Encoding.GetEncodings())
                        {
                            statusMenuE1 = new UserMenuItem(encoding.CodePage.ToString(), winName)
                            {
                                Text = encoding.DisplayName,
                                Nick = encoding.CodePage.ToString(),
                                Tag = "encoding"
                            };
                            statusMenuE1.Click += mainForm.WindowControl.UserMenuClick;
                            statusMenuE1.Checked = server != null && (Encoding.GetEncoding(encoding.CodePage) == server.Encoding);
                            statusMenuE.MenuItems.Add(statusMenuE1);
                        }

                        var statusClear = new MenuItem { Name = winName, Text = Language.Clear };
                        statusClear.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/clear", winName);
                        var statusFind = new MenuItem { Name = winName, Text = Language.Search };
                        statusFind.Click += mainForm.ToggleSearch;
                        statusFind.Shortcut = Shortcut.CtrlF;
                        var statusLch = new MenuItem { Name = winName, Text = Language.ChannelList };
                        statusLch.Click += (sender, e) => mainForm.OutputControl.ParseOutput("/list", winName);
                        var statusSep = new MenuItem { Name = winName, Text = Language.Close };
                        statusSep.Click += MessagesMenuCloseWindow;
                        statusSep.Shortcut = Shortcut.CtrlW;

                        contextMenu = new ContextMenu();
                        // The status window menu has no separator and no system-info entries.
                        contextMenu.MenuItems.AddRange(new[] { statusTime, statusDisconnect, statusMenuE, statusClear, statusFind, statusLch, statusSep });
                    }
                    break;
                // variabel is the hovered channel name, e.g. "#chat". Each item sends its command
                // for that name to serverName.
                case 1:
                    // join channel
                    var menu1 = new MenuItem { Name = "MessageLink1", Text = String.Format(Language.Join0, variabel) };
                    menu1.Click += (sender, e) => mainForm.ServerControl.SendRaw(string.Format("JOIN {0}", variabel), serverName);
                    var menu2 = new MenuItem { Name = "MessageLink2", Text = Language.ShowUsers };
                    menu2.Click += (sender, e) => mainForm.ServerControl.SendRaw(string.Format("NAMES {0}", variabel), serverName);
                    var menu3 = new MenuItem { Name = "MessageLink3", Text = Language.ShowTopic };
                    menu3.Click += (sender, e) => mainForm.ServerControl.SendRaw(string.Format("TOPIC {0}", variabel), serverName);
                    var menu4 = new MenuItem { Name = "MessageLink4", Text = Language.ShowMode };
                    menu4.Click += (sender, e) => mainForm.ServerControl.SendRaw(string.Format("MODE {0}", variabel), serverName);

                    contextMenu = new ContextMenu();
                    contextMenu.MenuItems.AddRange(new[] { menu1, menu2, menu3, menu4 });
                    break;
                // The user menu is built entirely by WindowControl.BuildUserMenu for the hovered
                // nick in this window.
                case 2:
                    // users
                    contextMenu = mainForm.WindowControl.BuildUserMenu(winName, variabel, false, false);
                    break;
                // A link menu keeps only these two items: the selection and topic handling below
                // is skipped for menuType 4.
                case 4: //hyperlink
                    var menu41 = new MenuItem { Name = "MessageItem2", Text = Language.OpenInBrowser };
                    menu41.Click += (sender, e) => Tools.OpenLink(variabel);
                    var menu42 = new MenuItem { Name = "MessageItem3", Text = Language.CopyLink };
                    menu42.Click += (sender, e) => Tools.CopyClipboard(variabel);
                    contextMenu.MenuItems.Add(menu41);
                    contextMenu.MenuItems.Add(menu42);
                    break;
            }
            // After the switch, a selection adds Copy. Outside message boxes, a selection replaces
            // the built menu with Copy alone, and with no selection, menu types other than 1 and 2
            // are replaced by a single topic lock toggle.
            if (menuType != 4)
            {
                if (SelectionLength > 0)
                {
                    // selected something
                    var menu = new MenuItem { Name = winName, Text = Language.Copy };
                    // SelectedText is read when the item is clicked, not when the menu is built.
                    menu.Click += (sender, e) => Tools.CopyClipboard(SelectedText);
                    menu.Shortcut = Shortcut.CtrlC;

                    // In a message box the Copy item is appended to the built menu; elsewhere it
                    // is the only item.
                    if (!isMessageBox)
                        contextMenu.MenuItems.Clear();

                    contextMenu.MenuItems.Add(menu);
                }
                else if (!isMessageBox && menuType != 1 && menuType != 2)
                {
                    // This discards everything case 0 built for channel, query and status windows,
                    // so in those windows only the topic toggle stays.
                    contextMenu.MenuItems.Clear();

                    // The item text follows the current ReadOnly state of the window's TopicBox.
                    // The same ToggleTopic call is used for both texts.
                    if (chan.TopicBox.ReadOnly)
                    {
                        var menu4 = new MenuItem { Name = "messageItem4", Text = Language.UnlockTopic, };
                        menu4.Click += (sender, e) => mainForm.WindowControl.ToggleTopic(winName);
                        contextMenu.MenuItems.Add(menu4);
                    }
                    else
                    {
                        var menu4 = new MenuItem { Name = "messageItem4", Text = Language.LockTopic };
                        menu4.Click += (sender, e) => mainForm.WindowControl.ToggleTopic(winName);
                        contextMenu.MenuItems.Add(menu4);
                    }
                }
            }

            // Assigning here replaces whatever menu was there before, including the one from the
            // previous hover.
            ContextMenu = contextMenu;
        }

        /// <summary>
        /// Message 0x0100 carrying Return or Escape is consumed here. Returning true keeps it from
        /// the control, and subscribers to NoDing get the key instead.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public override bool PreProcessMessage(ref Message msg)
        {
            // Only the low 16 bits of WParam are taken as the key code.
            var key = (Keys)((int)msg.WParam & 0xffff);
            if (msg.Msg == 0x0100 && (key == Keys.Return || key == Keys.Escape))
            {
                // WParam is cleared before the event so the consumed message carries no key value.
                msg.WParam = IntPtr.Zero;
                if (NoDing != null)
                    NoDing(this, new NoDingEventArgs(this, key));
                return true;
            }
            return base.PreProcessMessage(ref msg);
        }

        /// <summary>
        /// Left empty so no background is painted, in line with the styles set in the constructor
        /// and the 0x0014 handling in WndProc.
        /// </summary>
        protected override void OnPaintBackground (PaintEventArgs pevent)
        {
        }
        
        /// <summary>
        /// Messages without a case here go to the base control. Double-clicks and 0x0046 are not
        /// passed to the base at all.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc (ref Message m)
        {
            switch (m.Msg)
            {
                case 0x0014: // WM_ERASEBKGND
                    // Setting Msg to 0 before calling the base means the base processes message 0
                    // instead of the erase request, so no background erase happens.
                    m.Msg = 0;
                    base.WndProc(ref m);
                    return;
                // doPaint alternates on each such message. A pending doScroll is served first by
                // ScrollBottom. The following line then calls base.WndProc after either branch, so
                // on messages where doPaint is true the base runs twice, and once otherwise.
                case 0x000f:
                    doPaint = !doPaint;
                    if (doScroll)
                    {
                        doScroll = false;
                        ScrollBottom();
                    }
                    if (doPaint)
                        base.WndProc(ref m);
                    else
                        m.Result = IntPtr.Zero;
                    base.WndProc(ref m);
                    return;
                // Returning without calling the base drops this message. The flag makes the next
                // 0x000f message scroll to the bottom.
                case 0x0046:  // WM_WINDOWPOSCHANGING 
                    doScroll = true;
                    return;
                case 0x0133: // WM_CTLCOLORMSGBOX
                    base.WndProc(ref m);
                    return;
                // The base never sees this message, so the control's own double-click word
                // selection does not take place. Every path ends in a return or a break that skips
                // the base.
                case 0x0203: // WM_LBUTTONDBLCLK
                    var chan = FindForm() as FormWindow;
                    if (chan == null)
                        return;

                    // With text selected, the double-click only moves focus to the window's input
                    // box. If there is none it breaks, skipping word handling.
                    if (!String.IsNullOrEmpty(SelectedText))
                    {
                        var inputTextBox = mainForm.WindowControl.GetInputTextBox(chan.Name);
                        if (inputTextBox != null)
                        {
                            inputTextBox.Focus();
                            return;
                        }
                        break;
                    }

                    // Same word extraction as MessagesMouseMove, using the position saved on the
                    // last mouse move. Character index 0 is rejected, so a word touching the very
                    // start of the text is never handled here.
                    int charUnderMouseCursor = GetCharIndexFromPosition(mousePos);
                    if (charUnderMouseCursor > 0 && charUnderMouseCursor <= (Text.Length - 1))
                    {
                        string text = String.Format("{0} ", Text);
                        int index = text.LastIndexOfAny(new char[] { ' ', '\n', '\r' }, charUnderMouseCursor - 1);
                        int length = text.IndexOfAny(new char[] { ' ', '\n', '\r' }, charUnderMouseCursor);
                        // A break here still reaches the input-box focus at the end, while the
                        // length <= index case below returns without it.
                        if (index <= 0 || index >= text.Length || length <= 0 || length >= text.Length)
                            break;
                        if (length <= index)
                            return;

                        string wordUnderMouseCursor = text.Substring(index, (length - index)).Trim();

                        string[] windowSplit = chan.Name.Split(new[] { '¦' });
                        string serverName = windowSplit.Length == 2 ? windowSplit[1] : chan.Name;
                        // The first match, if any, is opened with Tools.OpenLink. A word that only
                        // partly matches still opens just the matched part.
                        Regex linkC = new Regex(@"(spotify\:[:A-Za-z0-9]*|(www\.|(http|https|ftp|news|file|irc|callto)+\:\/\/)[_.A-Za-zæøåÆØÅ0-9-]+\.[A-Za-zæøåÆØÅ0-9\()/_:;@=.+?,##%&$~-]*[^.|\{|\}|\\|\'|\# |!|\(|?|,| |>|<|;|\)])", RegexOptions.IgnoreCase);
                        MatchCollection mc = linkC.Matches(wordUnderMouseCursor);
                        if (mc.Count > 0)
                        {
                            var link = mc[0].Value;
                            Tools.OpenLink(link);
                        }
                        else if (wordUnderMouseCursor.StartsWith("#"))
                        {
                            // mIRC formatting is stripped and colons removed before joining, so
                            // "#chat:" sends "JOIN #chat" to the window's server. The cursor is
                            // also set to Hand.
                            string wordUnderMouseCursorCleaned = Tools.StripMirc(wordUnderMouseCursor, true, string.Empty);
                            Cursor = Cursors.Hand;
                            wordUnderMouseCursorCleaned = wordUnderMouseCursorCleaned.Replace(":", string.Empty);
                            if (mainForm != null && mainForm.ServerControl != null)
                                mainForm.ServerControl.SendRaw("JOIN " + wordUnderMouseCursorCleaned, serverName);
                        }
                        else
                        {
                            // Options.NickRegex must define a group named "name". When it matches,
                            // only that group is kept.
                            var regex = new Regex(Options.NickRegex, RegexOptions.IgnoreCase);
                            var match = regex.Match(wordUnderMouseCursor);
                            if (match.Success)
                                wordUnderMouseCursor = match.Groups["name"].Value;
                            if (mainForm != null && mainForm.ServerControl != null)
                            {
                                // Every prefix character for the server is removed from anywhere
                                // in the word, not only its start. Example: with prefixes '@' and
                                // '+', "@bob" becomes "bob".
                                char[] prefix = mainForm.ServerControl.GetPrefix(serverName);
                                for (int p = 0; p < prefix.Length; p++)
                                    wordUnderMouseCursor = wordUnderMouseCursor.Replace(prefix[p].ToString(), string.Empty);

                                // A word that begins with "#" only after prefix removal is still
                                // treated as a channel and joined.
                                if (wordUnderMouseCursor.StartsWith("#"))
                                {
                                    Cursor = Cursors.Hand;
                                    wordUnderMouseCursor = wordUnderMouseCursor.Replace(":", string.Empty);
                                    mainForm.ServerControl.SendRaw("JOIN " + wordUnderMouseCursor, serverName);
                                }
                                else
                                {
                                    ChannelControl channel = mainForm.GetChannel(chan.Name);
                                    if (channel != null)
                                    {
                                        // Channel user keys are compared in lower case. A known
                                        // user opens a private tab and returns before the focus
                                        // step below.
                                        if (channel.Users.ContainsKey(wordUnderMouseCursor.ToLower()))
                                        {
                                            mainForm.WindowControl.OpenUserTab(chan.Name, wordUnderMouseCursor);
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Reached when the word was a link, a channel, or an unknown nick; focus goes
                    // back to the input box when one exists.
                    if (mainForm != null)
                    {
                        var inputTextBox = mainForm.WindowControl.GetInputTextBox(chan.Name);
                        if (inputTextBox != null)
                        {
                            inputTextBox.Focus();
                            return;
                        }
                    }
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        /// <summary>
        /// Classifies the hovered word and rebuilds the menu only when its kind or text changes.
        /// Order matters: link first, then "#" channel, then nick, so a link starting with "#" can
        /// never reach the channel case.
        /// </summary>
        private void MessagesMouseMove (object sender, MouseEventArgs e)
        {
            var tempPos = new Point(e.X, e.Y);
            MousePos = tempPos;
            int charUnderMouseCursor = GetCharIndexFromPosition(tempPos);
            // Off the text (index 0 or past the last character), a default menu is built only for
            // non-message-box controls that currently have no menu at all; an existing menu is
            // left alone.
            if (charUnderMouseCursor <= 0 || charUnderMouseCursor > (Text.Length - 1))
            {
                if (!isMessageBox && ContextMenu == null)
                    RefreshChannelMenu(0, string.Empty);
                return;
            }

            var chan = FindForm() as FormWindow;
            if (chan == null)
                return;

            string text = String.Format("{0} ", Text);
            // Trace: with Text "hi #chan ok" and the pointer on 'c' (index 4), text is "hi #chan
            // ok ". The backward search from 3 finds the space at 2 and the forward search from 4
            // finds the space at 8, so Substring(2, 6) is " #chan", trimmed to "#chan". The
            // trailing space added first gives the last word an end boundary.
            int index = text.LastIndexOfAny(new char[] { ' ', '\n', '\r' }, charUnderMouseCursor - 1);
            int length = text.IndexOfAny(new char[] { ' ', '\n', '\r' }, charUnderMouseCursor);
            // length is really the end index of the word. A word with no separator before it
            // (index -1) or starting at 0 is ignored.
            if (index <= 0 || index >= text.Length || length <= 0 || length >= text.Length || length <= index)
                return;

            string wordUnderMouseCursor = text.Substring(index, (length-index)).Trim();
            // The raw word is compared with lastWord, which holds the last trimmed value, so a
            // link or prefixed nick can still reach the checks below on an unchanged word.
            if (String.Compare(wordUnderMouseCursor, lastWord) == 0)
                return;

            // NOTE: THIS IS WHERE URL IS CHECKED
            Regex linkC = new Regex(@"(spotify\:[:A-Za-z0-9]*|(www\.|(http|https|ftp|news|file|irc|callto)+\:\/\/)[_.A-Za-zæøåÆØÅ0-9-]+\.[A-Za-zæøåÆØÅ0-9\()/_:;@=.+?,##%&$~-]*[^.|\{|\}|\\|\'|\# |!|\(|?|,| |>|<|;|\)])", RegexOptions.IgnoreCase);
            MatchCollection mc = linkC.Matches(wordUnderMouseCursor);
            if (mc.Count > 0)
            {
                // link
                wordUnderMouseCursor = mc[0].Value;
                // Link menus are rebuilt only when the previous kind was not a link or the matched
                // link differs.
                if (lastMenu != "4" || String.Compare(wordUnderMouseCursor, lastWord) != 0)
                {
                    Cursor = Cursors.Hand;
                    lastMenu = "4";
                    RefreshChannelMenu(4, wordUnderMouseCursor);
                }
            }
            else if (wordUnderMouseCursor.StartsWith("#"))
            {
                // Colons are removed first, so "#chat:" and "#chat" give the same menu and the
                // same lastWord.
                wordUnderMouseCursor = wordUnderMouseCursor.Replace(":", string.Empty);
                if (String.Compare(lastMenu, "1") != 0 || String.Compare(wordUnderMouseCursor, lastWord) != 0)
                {
                    Cursor = Cursors.Hand;
                    lastMenu = "1";
                    RefreshChannelMenu(1, wordUnderMouseCursor);
                }
            }
            else
            {
                var regex = new Regex(Options.NickRegex, RegexOptions.IgnoreCase);
                var match = regex.Match(wordUnderMouseCursor);
                if (match.Success)
                    wordUnderMouseCursor = match.Groups["name"].Value;
                // Prefixes are looked up by the window name here, while the double-click path
                // passes the server name.
                char[] prefixes = mainForm.ServerControl.GetPrefix(chan.Name);
                for (int p = 0; p < prefixes.Length; p++)
                    wordUnderMouseCursor = wordUnderMouseCursor.Replace(prefixes[p].ToString(), string.Empty);
                ChannelControl channel = mainForm.GetChannel(chan.Name);
                // A nick present in the channel's user list gets the user menu every time this
                // branch is reached. There is no lastMenu check here, unlike the other branches.
                if (channel != null && channel.Users.ContainsKey(wordUnderMouseCursor.ToLower()))
                {
                    Cursor = Cursors.Hand;
                    lastMenu = "2";
                    RefreshChannelMenu(2, wordUnderMouseCursor);
                }
                else if (String.Compare(lastMenu, "0") != 0)
                {
                    Cursor = Cursors.Arrow;
                    lastMenu = "0";
                    RefreshChannelMenu(0, string.Empty);
                }
            }
            // Saved after trimming, so later hovers compare against the cleaned word.
            lastWord = wordUnderMouseCursor;
            return;
        }

        /// <summary>
        /// Runs when the channel menu's Harddisks submenu opens. It lists local disks through WMI
        /// under the fixed "All" entry. Any exception is written to Tools.SDebug, leaving the
        /// submenu with whatever items were added before the failure.
        /// </summary>
        private void MessageMenuSys6Popup(object sender, EventArgs e)
        {
            try
            {
                var menuItem = (MenuItem)sender;
                // Removes the previous popup's disk entries while keeping index 0, the "All" item
                // added in RefreshChannelMenu.
                while (menuItem.MenuItems.Count > 1)
                    menuItem.MenuItems.RemoveAt(1);

                // Only logical disks with DriveType 2 or 3 are listed.
                ObjectQuery objectQuery = new ObjectQuery("SELECT * FROM Win32_LogicalDisk WHERE DriveType = 2 or DriveType = 3");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(objectQuery);
                ManagementObjectCollection disks = searcher.Get();
                foreach (ManagementObject disk in disks)
                {
                    // Convert.ToInt64 returns 0 for a null property, so a disk reporting no size
                    // shows as zero bytes instead of failing.
                    var freeSpace = Convert.ToInt64(disk["FreeSpace"]);
                    var size = Convert.ToInt64(disk["Size"]);
                    string szSize = Tools.BytesToReadable(size, false, true);
                    string szFspace = Tools.BytesToReadable(freeSpace, false, true);
                    string szCaption = disk["Caption"] != null ? disk["Caption"].ToString() : string.Empty;
                    string szVol = disk["VolumeName"] != null ? disk["VolumeName"].ToString() : string.Empty;
                    // Text looks like "C: (Data) 10 GB/100 GB", with Language.Untitled for an
                    // empty volume name. Clicking runs "/diskinfo C" (colon removed) in the window
                    // named by menuItem.Name, which is the full window name.
                    menuItem.MenuItems.Add(new MenuItem(string.Format("{0} ({1}) {2}/{3}", szCaption, (szVol.Length == 0 ? Language.Untitled : szVol), szFspace, szSize), (sender2, e2) => mainForm.OutputControl.ParseOutput(string.Format("/diskinfo {0}", szCaption.Replace(":", string.Empty)), menuItem.Name)));
                }
            }
            catch (Exception ex)
            {
                Tools.SDebug(string.Format("Diskinfo {0}", ex));
            }
        }

        /// <summary>
        /// Expects the clicked item's Name to be "channel¦server"; any other shape is ignored.
        /// </summary>
        private void OpenBanlist (object sender, EventArgs e)
        {
            var menu = (MenuItem)sender;
            if (menu == null)
                return;
            string[] chanSplit = menu.Name.Split('¦');
            if (chanSplit.Length != 2)
                return;
            // A single BanList form is shared through mainForm. It is created and shown the first
            // time and only cleared after that, so the reply to the request below fills that one
            // form.
            if (mainForm.BanList == null)
            {
                mainForm.BanList = new BanList(mainForm);
                mainForm.BanList.Show();
            }
            else mainForm.BanList.ClearItems();
            // Example: Name "#chat¦irc.example" sends "MODE #chat +b" to irc.example.
            mainForm.ServerControl.SendRaw(string.Format("MODE {0} +b", chanSplit[0]), chanSplit[1]);
        }

        /// <summary>
        /// Disposing the containing FormWindow closes the window this control belongs to; nothing
        /// is sent to the server here.
        /// </summary>
        private void MessagesMenuCloseWindow (object sender, EventArgs e)
        {
            var chan = FindForm() as FormWindow;
            if (chan != null)
                chan.Dispose();
        }

        /// <summary>
        /// Toggles a channel mode from the mode submenu. Tag holds the mode letter and Name the
        /// "channel¦server" window name, which must split into exactly two parts.
        /// </summary>
        private void ChannelMenuClick (object sender, EventArgs e)
        {
            var menu = (MenuItem)sender;
            if (menu == null)
                return;

            string[] chanSplit = menu.Name.Split('¦');
            if (chanSplit.Length != 2)
                return;

            // Tag must not be null; every item wired to this handler in RefreshChannelMenu sets
            // one.
            switch (menu.Tag.ToString())
            {
                case "l":
                    var popupl = new Popup(mainForm, Language.SetLimit, Language.SetLimit);
                    if (popupl.ShowDialog() != DialogResult.OK)
                        break;
                    // The value typed in the popup is read from mainForm.PopupString after OK.
                    // Example: "50" sends "MODE #chat +l 50", while an empty value or "0" removes
                    // the limit with "-l". Cancel sends nothing.
                    if ((!String.IsNullOrEmpty(mainForm.PopupString)) && (String.Compare(mainForm.PopupString, "0") != 0))
                        mainForm.ServerControl.SendRaw(string.Format("MODE {0} +l {1}", chanSplit[0], mainForm.PopupString), chanSplit[1]);
                    else
                        mainForm.ServerControl.SendRaw(string.Format("MODE {0} -l", chanSplit[0]), chanSplit[1]);
                    break;
                case "k":
                    var popupk = new Popup(mainForm, Language.SetPassword, Language.SetPassword);
                    if (popupk.ShowDialog() != DialogResult.OK)
                        break;
                    // A non-empty value sets the key. An empty one removes it, but only when the
                    // channel is still found by window name.
                    if (!String.IsNullOrEmpty(mainForm.PopupString))
                    {
                        mainForm.ServerControl.SendRaw(string.Format("MODE {0} +k {1}", chanSplit[0], mainForm.PopupString), chanSplit[1]);
                        break;
                    }
                    var channel = mainForm.GetChannel(menu.Name);
                    if (channel == null)
                        break;
                    mainForm.ServerControl.SendRaw(string.Format("MODE {0} -k", chanSplit[0]), chanSplit[1]);
                    break;
                default:
                    // The direction comes from the Checked state captured when the menu was built.
                    // Example: Tag "m" on a checked item sends "MODE #chat -m", on an unchecked
                    // one "MODE #chat +m".
                    mainForm.ServerControl.SendRaw(string.Format("MODE {0} {1}{2}", chanSplit[0], menu.Checked ? "-" : "+", menu.Tag), chanSplit[1]);
                    break;
            }
        }

        /// <summary>
        /// The item's Name is the status window name, used directly as the server to send TIME to.
        /// </summary>
        private void MenuServerTime (object sender, EventArgs e)
        {
            var menu = (MenuItem)sender;
            if (menu != null)
                mainForm.ServerControl.SendRaw("TIME", menu.Name);
        }

        /// <summary>
        /// Disconnects the server named by the item's Name. The false and empty-string arguments
        /// are passed to ServerControl.Disconnect as they are.
        /// </summary>
        private void MenuServerDisconnect (object sender, EventArgs e)
        {
            var menu = (MenuItem)sender;
            if (menu != null)
                mainForm.ServerControl.Disconnect(menu.Name, false, string.Empty);
        }

        /// <summary>
        /// Opens a dialog prefilled with the channel's current topic. The channel is found by the
        /// item's Name, the full window name; when it is not found, no dialog appears.
        /// </summary>
        private void OpenChangeTopic (object sender, EventArgs e)
        {
            var menu = (MenuItem)sender;
            if (menu == null)
                return;

            ChannelControl channel = mainForm.GetChannel(menu.Name);
            if (channel == null)
                return;

            var popup1 = new Popup(mainForm, Language.ChangeTopic, Language.ChangeTopic) { InputBox = { Text = channel.Topic} };
            if (popup1.ShowDialog() != DialogResult.OK)
                return;
            // An empty entry sends nothing, so this dialog cannot clear the topic. A non-empty one
            // runs "/topic <text>" in the window.
            if (mainForm.PopupString.Length > 0)
                mainForm.OutputControl.ParseOutput(string.Format("/topic {0}", mainForm.PopupString), menu.Name);
        }
    }
}
