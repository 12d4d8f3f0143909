/*
 * Lets the user preview, install, save and apply colour and layout themes kept as key=value .ini
 * files in a themes folder under the configuration directory. Setup waits for the Shown event,
 * which seeds the colour table, builds hidden preview controls and lists the theme files, so
 * LoadTheme must not run before then. Picking a list entry calls LoadTheme, which resets every
 * scalar setting to a default. It then overlays the default colours, the live Options values or
 * the lines of the matching file, and redraws the sample user list, topic and messages from the
 * colour table. The save and install buttons share the file format LoadTheme reads, and applying a
 * theme hands only its colours to Options.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace ZensaLix.GUI
{
    public partial class ThemeManager : Form
    {
        #region Public Methods

        /// <summary>
        /// Sample topic for the preview's topic strip; it contains a link so the link-colouring
        /// replacement in LoadTheme has something to mark with colour index 2.
        /// </summary>
        const string TopicText = "This is a test topic, link test http://www.ircclient.example and some more text";

        /// <summary>
        /// The owning main window; it is read only in the constructor, to copy its TopMost setting.
        /// </summary>
        readonly MainForm mainForm;
        InputBox inputBox;
        /// <summary>
        /// The preview message area; like topic below, it is created in ThemeManagerShown, so it
        /// stays null until the form has been shown.
        /// </summary>
        ExRtb messages;
        /// <summary>
        /// From here through useTimestamp, the fields hold the previewed theme's settings;
        /// LoadTheme gives each a fixed default on every call before overlaying a source, and
        /// Button2Click writes each one out under its CONF_ key.
        /// </summary>
        string msgFont;
        int msgFontSize;
        string prefixCtcp;
        string prefixEmote;
        string prefixSys;
        string prefixUser;
        bool sidebarDrawIcons;
        string sidebarFont;
        int sidebarFontSize;
        int sideBarwc;
        int sideBarwco;
        int sideBarwho;
        int sideBarwn;
        int sideBarwp;
        int sideBarwpr;
        int sideBarws;
        int sideBarwt;
        int sideBarwv;
        int sideBarwy;
        bool sidebarYouFollow;
        bool stripSidebarPrefix;
        bool stripUserPrefix;
        string timeFormat;
        ExRtb topic;
        /// <summary>
        /// Created in ThemeManagerShown with this form passed in; LoadTheme fills it with fixed
        /// sample nicks and colours it from the table.
        /// </summary>
        ThemeUserList userList;
        string userListFont;
        int userListH;
        int userListO;
        int userListU;
        int userListV;
        int userListW;
        int userListY;
        bool userListYouFollow;
        bool useTimestamp;

        /// <summary>
        /// Themes folder, built in ThemeManagerShown from the config directory and the
        /// Language.Themes name; it stays empty until then, so LoadThemes and the file branch of
        /// LoadTheme depend on that handler having run.
        /// </summary>
        string remotePath = string.Empty;
        /// <summary>
        /// Colour table keyed by integer colour id, holding Color values; LoadTheme may replace the
        /// whole table with a clone of Options.Colors, so read it through Colors each time rather
        /// than keeping an older reference.
        /// </summary>
        Hashtable colors = new Hashtable();

        /// <summary>
        /// Starts at 8 so UserListFontSize has a value before any theme is loaded.
        /// </summary>
        int userListFontSize = 8;

        /// <summary>
        /// Only wires up the form; the preview controls, the colour table contents and the theme
        /// list are built later in ThemeManagerShown.
        /// </summary>
        public ThemeManager(MainForm mainForm)
        {
            this.mainForm = mainForm;
            InitializeComponent();
            // KeyPreview lets FormKeyDown see Escape and Alt+arrow presses even while a child
            // control such as the list box has focus.
            KeyPreview = true;
            Icon = ZensaLix.Properties.Resources.AdiIRC4;
            KeyDown += FormKeyDown;
            Shown += ThemeManagerShown;
            // Copies the main window's TopMost so this dialog is not left behind a topmost main
            // form.
            TopMost = this.mainForm.TopMost;
        }

        /// <summary>
        /// Read-only views of the settings last set by LoadTheme; their values change whenever
        /// another theme is selected.
        /// </summary>
        public string UserListFont { get { return userListFont; } }
        public int UserListFontSize { get { return userListFontSize; } }
        public int UserListH {get { return userListH; } }
        public int UserListO { get { return userListO; } }
        public int UserListU { get { return userListU; } }
        public int UserListV { get { return userListV; } }
        public int UserListW { get { return userListW; } }
        public int UserListY { get { return userListY; } }
        /// <summary>
        /// Returns whichever table object is current, which LoadTheme may have swapped for a clone.
        /// </summary>
        public Hashtable Colors { get { return colors; } }

        public bool StripUserPrefix { get { return stripUserPrefix; } }

        public bool UserListYouFollow { get { return userListYouFollow; } }

        /// <summary>
        /// Static because it uses no instance state; it opens the fixed themes web page through
        /// Tools.OpenLink.
        /// </summary>
        static void LinkLabel1LinkClicked(object sender,
                                          LinkLabelLinkClickedEventArgs e)
        {
            Tools.OpenLink("http://www.ircclient.example/themes/");
        }


        /// <summary>
        /// Does the real setup in a fixed order: colour table, themes path, preview controls, then
        /// the theme list. The preview controls start hidden and stay hidden until the first list
        /// selection.
        /// </summary>
        void ThemeManagerShown(object sender, EventArgs e)
        {
            // Fills the colour table before any theme is picked, so the table is populated before
            // any preview is drawn.
            Tools.InitColors(Colors);
            remotePath = MainForm.ConfDir + Path.DirectorySeparatorChar + Language.Themes;

            userList = new ThemeUserList(this);
            userList.AllowDrop = true;
            userList.Dock = DockStyle.Fill;
            userList.FormattingEnabled = true;
            userList.Location = new Point(0, 0);
            userList.SelectionMode = SelectionMode.MultiSimple;
            userList.ScrollAlwaysVisible = false;
            userList.Sorted = false;
            userList.TabStop = false;
            // The second Dock assignment is the one that stands, so the user list sits on the
            // right edge.
            userList.Dock = DockStyle.Right;
            userList.Visible = false;

            topic = new ExRtb(null, false, false, true);
            topic.TabStop = false;
            topic.AutoSize = true;
            topic.Dock = DockStyle.Top;
            topic.Location = new Point(0, 0);
            topic.Size = new Size(292, 19);
            topic.Multiline = false;
            topic.Visible = true;
            topic.DetectUrls = false;
            topic.ReadOnly = true;
            // Ends hidden like the other preview controls; ListBox1SelectedIndexChanged makes it
            // visible.
            topic.Visible = false;

            inputBox = new InputBox();
            inputBox.TabStop = true;
            inputBox.AutoSize = true;
            inputBox.Dock = DockStyle.Bottom;
            inputBox.Location = new Point(0, 0);
            inputBox.Size = new Size(292, 19);
            inputBox.Name = "inputBox";
            inputBox.Visible = false;

            messages = new ExRtb(null, false, true, true);
            messages.TabStop = false;
            messages.Dock = DockStyle.Fill;
            messages.Location = new Point(3, 3);
            messages.Name = "messages";
            messages.Size = new Size(267, 155);
            messages.Text = string.Empty;
            messages.DetectUrls = false;
            messages.HideSelection = true;
            messages.ReadOnly = true;
            messages.Visible = false;
            // WinForms docks controls from the end of the collection backward, so with this order
            // the topic, input box and user list claim the top, bottom and right first, and the
            // Fill-docked message box takes the space left over; reordering these Adds changes the
            // layout.
            splitContainer1.Panel2.Controls.Add(messages);
            splitContainer1.Panel2.Controls.Add(userList);
            splitContainer1.Panel2.Controls.Add(inputBox);
            splitContainer1.Panel2.Controls.Add(topic);

            // Runs last because it needs remotePath, which is set above.
            LoadThemes();
        }

        #endregion

        #region Private Methods and Properties

        /// <summary>
        /// Adds one entry per file in the themes folder after the two entries InitializeComponent
        /// puts first; a missing folder leaves just those two.
        /// </summary>
        void LoadThemes()
        {
            if (!Directory.Exists(remotePath)) {
                return;
            }

            foreach (string file in Directory.GetFiles(remotePath)) {
                string fileName = Path.GetFileName(file);
                // Replace removes ".ini" wherever it occurs, so "dark.ini" is listed as "dark",
                // while files with other extensions keep their full names; LoadTheme later looks
                // for the listed name plus ".ini".
                if (fileName != null)
                    listBox1.Items.Add(fileName.Replace(".ini", string.Empty));
            }
        }

        /// <summary>
        /// Starts by giving every scalar setting a fixed default. "default" (any letter case) then
        /// resets the colour table, "current" copies every value and a clone of the colours from
        /// Options, and any other name is read from name + ".ini" in the themes folder if that file
        /// exists. A name matching none of these keeps the defaults and the colour table as it was.
        /// All preview controls are then refilled, and userList, topic and messages are used
        /// unguarded, so ThemeManagerShown must have run first.
        /// </summary>
        void LoadTheme(string theme)
        {
            useTimestamp = true;
            timeFormat = "[%hh:%ii:%ss]";
            msgFont = "Verdana";
            msgFontSize = 8;
            prefixSys = "*";
            prefixUser = "\\b <$user>\\b0 ";
            prefixEmote = "\\b * $user\\b0 ";
            prefixCtcp = ">";
            userListFont = "Verdana";
            userListFontSize = 8;
            stripUserPrefix = false;
            userListYouFollow = true;
            userListW = 0;
            userListY = 0;
            userListU = 0;
            userListO = 0;
            userListH = 0;
            userListV = 0;
            sidebarFont = "Microsoft Sans Serif";
            sidebarFontSize = 8;
            sideBarws = 1;
            sideBarwc = 0;
            sideBarwp = 0;
            sideBarwt = 0;
            sideBarwpr = 0;
            sideBarwy = 0;
            sideBarwco = 0;
            sideBarwho = 0;
            sideBarwv = 0;
            sideBarwn = 0;
            stripSidebarPrefix = false;
            sidebarYouFollow = true;
            sidebarDrawIcons = true;

            // Ordinal, case-insensitive comparison, so "Default" and "DEFAULT" take this branch
            // too.
            if (string.Compare(theme, "default", StringComparison.OrdinalIgnoreCase) == 0) {
                Tools.InitColors(Colors);
            } else if (string.Compare(theme, "current", StringComparison.OrdinalIgnoreCase) == 0) {
                useTimestamp = Options.UseTimestamp;
                timeFormat = Options.TimeFormat;
                msgFont = Options.MessageFont;
                msgFontSize = Options.MessageFontSize;
                prefixSys = Options.PrefixSys;
                prefixUser = Options.PrefixUser;
                prefixEmote = Options.PrefixEmote;
                prefixCtcp = Options.PrefixCtcp;
                userListFont = Options.UserListFont;
                userListFontSize = Options.UserListFontSize;
                stripUserPrefix = Options.StripUserPrefix;
                userListYouFollow = Options.UserListYouFollow;
                userListW = Options.UserListW;
                userListY = Options.UserListY;
                userListU = Options.UserListU;
                userListO = Options.UserListO;
                userListH = Options.UserListH;
                userListV = Options.UserListV;
                sidebarFont = Options.SidebarFont;
                sidebarFontSize = Options.SidebarFontSize;
                sideBarws = Options.SideBarws;
                sideBarwc = Options.SideBarwc;
                sideBarwp = Options.SideBarwp;
                sideBarwt = Options.SideBarwt;
                sideBarwpr = Options.SideBarwpr;
                sideBarwy = Options.SideBarwy;
                sideBarwco = Options.SideBarwco;
                sideBarwho = Options.SideBarwho;
                sideBarwv = Options.SideBarwv;
                sideBarwn = Options.SideBarwn;
                stripSidebarPrefix = Options.StripSidebarPrefix;
                sidebarYouFollow = Options.SidebarYouFollow;
                sidebarDrawIcons = Options.SidebarDrawIcons;
                // A clone, so entries later added to or removed from colors leave Options.Colors
                // itself unchanged.
                colors = (Hashtable) Options.Colors.Clone();
            } else if (File.Exists(remotePath + Path.DirectorySeparatorChar + theme + ".ini")) {
                // A file theme starts from the current colours, so any colour id the file omits
                // keeps its current value for the casts from Colors[27], [52] and so on below.
                colors = (Hashtable) Options.Colors.Clone();
                // Reads line by line until Peek reports the end of the stream.
                using (StreamReader sr = new StreamReader(remotePath + Path.DirectorySeparatorChar + theme + ".ini")) {
                    while (sr.Peek() >= 0) {
                        string line = sr.ReadLine();
                        string[] lineSplit = line.Split('=');
                        // Only lines with exactly one '=' are used: header comment lines, blank
                        // lines and any value that itself contains '=' are skipped, and keys not
                        // listed below are ignored unless they are colour keys.
                        if (lineSplit.Length == 2) {
                            switch (lineSplit[0]) {
                                case "CONF_usetimestamp":
                                    // Any value other than "true", in any letter case, gives
                                    // false; Button2Click writes bools as "True" or "False", which
                                    // this reads back correctly.
                                    useTimestamp = string.Compare(lineSplit[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_font":
                                    msgFont = string.Empty;
                                    // The value is a font name then a size, split on spaces:
                                    // "Courier New 10" gives "Courier", "New", "10". The last
                                    // token goes to Tools.ToInt with 8 as its second argument, and
                                    // the rest are rejoined with single spaces into "Courier New".
                                    string[] msgFontSplit = lineSplit[1].Split(' ');
                                    int fSize = Tools.ToInt(msgFontSplit[msgFontSplit.Length - 1], 8);
                                    for (int i = 0; i < msgFontSplit.Length - 1; i++) {
                                        msgFont = msgFont + msgFontSplit[i] + " ";
                                    }
                                    msgFont = msgFont.Trim();
                                    msgFontSize = fSize;
                                    break;
                                case "CONF_timestamp":
                                    // Only this exact string is rewritten; any other format is
                                    // stored as written.
                                    if (lineSplit[1] == "[%h:%m:%s]")
                                        lineSplit[1] = "[%hh:%ii:%ss]";
                                    timeFormat = lineSplit[1];
                                    break;
                                case "CONF_prefixsys":
                                    prefixSys = lineSplit[1];
                                    break;
                                case "CONF_prefixuser":
                                    prefixUser = lineSplit[1];
                                    break;
                                case "CONF_prefixctcp":
                                    prefixCtcp = lineSplit[1];
                                    break;
                                case "CONF_prefixemote":
                                    prefixEmote = lineSplit[1];
                                    break;
                                case "CONF_userlistfont":
                                    userListFont = string.Empty;
                                    // Same name-then-size split as CONF_font, here for the user
                                    // list font.
                                    string[] userListFontSplit = lineSplit[1].Split(' ');
                                    int ufSize = Tools.ToInt(userListFontSplit[userListFontSplit.Length - 1], 8);
                                    for (int i = 0; i < userListFontSplit.Length - 1; i++) {
                                        userListFont = userListFont + userListFontSplit[i] + " ";
                                    }
                                    userListFont = userListFont.Trim();
                                    userListFontSize = ufSize;
                                    break;
                                case "CONF_userliststrip":
                                    stripUserPrefix = string.Compare(lineSplit[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_userlistyourpre":
                                    userListYouFollow = string.Compare(lineSplit[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_userlistprew":
                                    userListW = Tools.ToInt(lineSplit[1], userListW);
                                    break;
                                case "CONF_userlistprey":
                                    userListY = Tools.ToInt(lineSplit[1], userListY);
                                    break;
                                case "CONF_userlistpreu":
                                    userListU = Tools.ToInt(lineSplit[1], userListU);
                                    break;
                                case "CONF_userlistpreo":
                                    userListO = Tools.ToInt(lineSplit[1], userListO);
                                    break;
                                case "CONF_userlistpreh":
                                    userListH = Tools.ToInt(lineSplit[1], userListH);
                                    break;
                                case "CONF_userlistprev":
                                    userListV = Tools.ToInt(lineSplit[1], userListV);
                                    break;
                                case "CONF_sidebarfontws":
                                    sideBarws = Tools.ToInt(lineSplit[1], sideBarws);
                                    break;
                                case "CONF_sidebarfontwc":
                                    sideBarwc = Tools.ToInt(lineSplit[1], sideBarwc);
                                    break;
                                case "CONF_sidebarfontwp":
                                    sideBarwp = Tools.ToInt(lineSplit[1], sideBarwp);
                                    break;
                                case "CONF_sidebarfontwt":
                                    sideBarwt = Tools.ToInt(lineSplit[1], sideBarwt);
                                    break;
                                case "CONF_sidebarfontwpr":
                                    sideBarwpr = Tools.ToInt(lineSplit[1], sideBarwpr);
                                    break;
                                case "CONF_sidebarfontwy":
                                    sideBarwy = Tools.ToInt(lineSplit[1], sideBarwy);
                                    break;
                                case "CONF_sidebarfontwco":
                                    sideBarwco = Tools.ToInt(lineSplit[1], sideBarwco);
                                    break;
                                case "CONF_sidebarfontwho":
                                    sideBarwho = Tools.ToInt(lineSplit[1], sideBarwho);
                                    break;
                                case "CONF_sidebarfontwv":
                                    sideBarwv = Tools.ToInt(lineSplit[1], sideBarwv);
                                    break;
                                case "CONF_sidebarfontwn":
                                    sideBarwn = Tools.ToInt(lineSplit[1], sideBarwn);
                                    break;
                                case "CONF_sidebarfont":
                                    sidebarFont = string.Empty;
                                    // Same name-then-size split again, for the sidebar font.
                                    string[] sidebarFontSplit = lineSplit[1].Split(' ');
                                    int sfSize = Tools.ToInt(sidebarFontSplit[sidebarFontSplit.Length - 1], 8);
                                    for (int i = 0; i < sidebarFontSplit.Length - 1; i++) {
                                        sidebarFont = sidebarFont + sidebarFontSplit[i] + " ";
                                    }
                                    sidebarFont = sidebarFont.Trim();
                                    sidebarFontSize = sfSize;
                                    break;
                                case "CONF_sidebarstrip":
                                    stripSidebarPrefix = string.Compare(lineSplit[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_sidebarpre":
                                    sidebarYouFollow = string.Compare(lineSplit[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                case "CONF_sideshowicons":
                                    sidebarDrawIcons = string.Compare(lineSplit[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                                    break;
                                default:
                                    // Colour keys have the form CONF_color_<id>=r,g,b. For
                                    // "CONF_color_27=0,0,64", Substring(11) gives "27", so the id
                                    // is 27, and the value splits into exactly three parts. An id
                                    // or component that Tools.ToInt turns into -1 drops the whole
                                    // line.
                                    if (lineSplit[0].StartsWith("CONF_color_")) {
                                        int id = Tools.ToInt(lineSplit[0].Substring(11, lineSplit[0].Length - 11), -1);
                                        if (id > -1) {
                                            string[] colorSplit = lineSplit[1].Split(',');
                                            if (colorSplit.Length == 3) {
                                                int r = Tools.ToInt(colorSplit[0], -1);
                                                int g = Tools.ToInt(colorSplit[1], -1);
                                                int b = Tools.ToInt(colorSplit[2], -1);
                                                if (r > -1 && g > -1 && b > -1) {
                                                    Color color = Color.FromArgb(r, g, b);
                                                    // Hashtable.Add throws on a key already present, so
                                                    // an id already held (from the cloned colours or an
                                                    // earlier line) is removed first; the last line for
                                                    // an id wins.
                                                    if (Colors.Contains(id))
                                                        Colors.Remove(id);
                                                    Colors.Add(id, color);
                                                }
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            // The redraw starts here: fonts come from Options, while colours come from the table
            // just loaded. Ids 27 and 28 colour the user list, 51 and 52 the topic, 22 the message
            // background, and 29 and 30 the input box.
            userList.Font = new Font(Options.UserListFont, Options.UserListFontSize, FontStyle.Regular);
            userList.BackColor = (Color)Colors[27];
            userList.ForeColor = (Color)Colors[28];

            #region Userlist Users

            // Fixed sample nicks with @, % and + prefixes plus plain names; they replace the
            // previous preview's list.
            userList.Items.Clear();
            userList.Items.Add("@User1");
            userList.Items.Add("@User2");
            userList.Items.Add("%User3");
            userList.Items.Add("%User4");
            userList.Items.Add("+User5");
            userList.Items.Add("+User6");
            userList.Items.Add("User7");
            userList.Items.Add("User8");
            userList.Items.Add("User9");
            userList.Items.Add("User10");
            userList.Items.Add("User11");
            userList.Items.Add("User12");
            userList.Items.Add("User13");
            userList.Items.Add("User14");

            #endregion

            topic.Font = new Font(Options.MessageFont, Options.MessageFontSize, FontStyle.Regular);
            topic.BackColor = (Color) Colors[51];
            topic.ForeColor = (Color) Colors[52];

            #region Topic Test

            // Two-entry colour table for the topic: RTF index 1 is Colors[52] for the normal text
            // and index 2 is Colors[53] for links, each written like "\red0\green0\blue0;".
            string colorTbl = string.Empty;
            Color mcolor = (Color)Colors[52];
            colorTbl += @"\red" + mcolor.R + @"\green" +
                                  mcolor.G + @"\blue" +
                                  mcolor.B + ";";
            mcolor = (Color)Colors[53];
            colorTbl += @"\red" + mcolor.R + @"\green" +
                                  mcolor.G + @"\blue" +
                                  mcolor.B + ";";

            // Find and colorize any hyperlinks
            string topicText =
                Regex.Replace(TopicText,
                              @"(spotify\:[:A-Za-z0-9]*|(www\.|(http|https|ftp|news|file|irc|callto)+\:\/\/)[_.A-Za-zæøåÆØÅ0-9-]+\.[A-Za-zæøåÆØÅ0-9\()/_:;@=.+?,##%&$~-]*[^.|\{|\}|\\|\'|\# |!|\(|?|,| |>|<|;|\)])",
                              @"\cf2\ul $1\ul0\cf1 ");

            // The colour table opens with a bare ';', RTF's auto colour at index 0, so the two
            // entries above become \cf1 and \cf2, matching the \cf2 and \cf1 codes the link
            // replacement inserts. \fs takes half-points, so a font size of 8 becomes \fs16.
            string topicrtf = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033{\fonttbl{\f0\fcharset0 " + Options.MessageFont +
                              @";}}{\colortbl ;" +                              
                              colorTbl +
                              @"}\viewkind4\uc1\pard\cf1\f0\fs" + (Options.MessageFontSize*2) + " " + topicText + "}";

            topic.Rtf = topicrtf;
            topic.Modified = false;
            #endregion

            // The \cf numbers used below index into the table that FixRtf builds from Colors.
            colorTbl = ZensaLix.Messages.FixRtf(Colors);
            messages.BackColor = (Color)Colors[22];
            messages.Font = new Font(Options.MessageFont, Options.MessageFontSize, FontStyle.Regular);
            inputBox.Font = new Font(Options.MessageFont, Options.MessageFontSize, FontStyle.Regular);
            inputBox.BackColor = (Color)Colors[29];
            inputBox.ForeColor = (Color)Colors[30];
            inputBox.Text = "This is just some test text";

            string rtf = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033{\fonttbl{\f0\fcharset0 " + Options.MessageFont +
                              @";}}{\colortbl ;" +
                              colorTbl +
                              @"}\viewkind4\uc1\pard\cf1\f0\fs" + (Options.MessageFontSize*2) + " ";

            // Emits \cf1 through \cf32, each followed by spaces, ahead of any text.
            for (int i = 1; i < 33; i++) {
                rtf += "\\cf" + i + "  ";
            }

            // The 100 empty paragraphs push the sample lines to the end of the document, so
            // ScrollBottom shows them at the bottom of the box.
            for (int i = 0; i < 100; i++) {
                rtf += @" \par";
            }

            // One timestamp string, built from the Options settings, is shared by every sample
            // line.
            string time = Tools.FormatTime(Options.UseTimestamp, Options.TimeFormat, DateTime.Now);

            // Each sample line sets its colour before the timestamp and again after the prefix: 18
            // for system, 22 for the own message, 17 for another user's message (with 19 for the
            // highlighted word), 20 for the action, 21 for DCC, 24 for the notice and 25 for
            // client info. In user prefixes, $user becomes "Me" or "Dude" and $status is removed.
            rtf += @"\cf18 " + time + Tools.StripMirc(Options.PrefixSys, false, "18") + " \\cf18 " + Tools.StripMirc("System message", false, "18") + @" \par";
            rtf += @"\cf22 " + time + Tools.StripMirc(Options.PrefixUser.Replace("$status", string.Empty).Replace("$user", "Me"), false, "22") + " \\cf22 " + Tools.StripMirc("My message", false, "22") + @" \par";
            rtf += @"\cf17 " + time + Tools.StripMirc(Options.PrefixUser.Replace("$status", string.Empty).Replace("$user", "Dude"), false, "17") + " \\cf17 " + Tools.StripMirc(@"Dudes message \cf19\b Me \b0\cf17 highlighted", false, "17") + @" \par";
            rtf += @"\cf20 " + time + Tools.StripMirc(Options.PrefixEmote.Replace("$user", "Me").Replace("$status", string.Empty), false, "20") + " \\cf20 " + Tools.StripMirc("is doing some fancy action", false, "20") + @" \par";
            rtf += @"\cf21 " + time + Tools.StripMirc(Options.PrefixCtcp, false, "21") + " \\cf21 " + Tools.StripMirc("Incoming DCC SEND from Dude", false, "21") + @" \par";
            rtf += @"\cf24 " + time + @"Odin< \cf24 " + Tools.StripMirc("Notice: All hail me", false, "24") + @" \par";
            rtf += @"\cf25 " + time + Tools.StripMirc(Options.PrefixSys, false, "25") + " \\cf25 " + Tools.StripMirc("Just some client info", false, "25") + @" \par";

            // Closes the group opened by {\rtf1.
            rtf += @"}";

            messages.Rtf = rtf;
            messages.ScrollBottom();
        }

        /// <summary>
        /// Escape closes the form. Alt+Up and Alt+Down change Opacity by 0.05, which WinForms
        /// clamps to the 0 to 1 range, and SuppressKeyPress keeps the arrow from also reaching the
        /// focused control.
        /// </summary>
        void FormKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) {
                Close();
            } else if (e.Alt && e.KeyCode == Keys.Up) {
                e.SuppressKeyPress = true;
                Opacity += 0.05;
            } else if (e.Alt && e.KeyCode == Keys.Down) {
                e.SuppressKeyPress = true;
                Opacity -= 0.05;
            }
        }

        /// <summary>
        /// The first selection swaps the intro panel for the preview controls that
        /// ThemeManagerShown created hidden; later selections skip this block. The item text is the
        /// theme name, so InitializeComponent's Language.Default and Language.Current entries reach
        /// LoadTheme's built-in branches only if their text equals "default" or "current", ignoring
        /// case.
        /// </summary>
        void ListBox1SelectedIndexChanged(object sender, EventArgs e)
        {
            if (panel2.Visible) {
                panel2.Visible = false;
                messages.Visible = true;
                userList.Visible = true;
                inputBox.Visible = true;
                topic.Visible = true;
            }
            // SelectedItem is null when the selection is cleared, and then nothing is loaded.
            if (listBox1.SelectedItem != null) {
                LoadTheme(listBox1.SelectedItem.ToString());
            }
        }

        /// <summary>
        /// Applies only the previewed colours. Each id from 1 up to Colors.Count that is present in
        /// the table goes to Options.ToggleOption as a CONF_color_&lt;id&gt; key with an "r,g,b"
        /// value, the same form LoadTheme reads. No other setting is passed.
        /// </summary>
        void Button1Click(object sender, EventArgs e)
        {
            Dictionary<string, string> newColors = new Dictionary<string, string>();
            for (int i = 1; i < Colors.Count + 1; i++) {
                if (Colors.ContainsKey(i)) {
                    Color color = (Color) Colors[i];
                    newColors.Add("CONF_color_" + i, color.R + "," + color.G + "," + color.B);
                }
            }
            Options.ToggleOption(newColors, true);
        }

        /// <summary>
        /// Writes the previewed theme to a file the user picks, in the form LoadTheme and
        /// Button3Click read. The file opens with a theme header line, which the install check
        /// looks for on the first line, then a version line, the colour keys and one CONF_ line per
        /// setting.
        /// </summary>
        void Button2Click(object sender, EventArgs e)
        {
            SaveFileDialog theDialog = new SaveFileDialog();
            theDialog.Title = "Save theme";
            theDialog.Filter = "AdiIRC Theme (*.ini)|*.ini|" + Language.AllFiles + " (*.*)|*.*";
            theDialog.FileName = "MyTheme.ini";
            theDialog.FilterIndex = 1;
            theDialog.RestoreDirectory = true;
            theDialog.OverwritePrompt = true;
            if (theDialog.ShowDialog() == DialogResult.OK) {
                try {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("#AdiIRC Theme" + Environment.NewLine);
                    sb.Append("#v1.0" + Environment.NewLine + Environment.NewLine);
                    // Same id range as Button1Click: ids 1 through Colors.Count that exist in the
                    // table.
                    for (int i = 1; i < Colors.Count + 1; i++) {
                        if (Colors.ContainsKey(i)) {
                            Color color = (Color) Colors[i];
                            sb.Append("CONF_color_" + i + "=" + color.R + "," + color.G + "," + color.B +
                                      Environment.NewLine);
                        }
                    }
                    // Bools are written through ToString as "True" or "False", which LoadTheme's
                    // case-insensitive comparison with "true" reads back.
                    sb.Append("CONF_usetimestamp=" + useTimestamp + Environment.NewLine);
                    // Font and size are joined by a space, for example "Verdana 8", the
                    // last-token-is-size form that LoadTheme splits.
                    sb.Append("CONF_font=" + msgFont + " " + msgFontSize + Environment.NewLine);
                    sb.Append("CONF_timestamp=" + timeFormat + Environment.NewLine);
                    sb.Append("CONF_prefixsys=" + prefixSys + Environment.NewLine);
                    sb.Append("CONF_prefixuser=" + prefixUser + Environment.NewLine);
                    sb.Append("CONF_prefixctcp=" + prefixCtcp + Environment.NewLine);
                    sb.Append("CONF_prefixemote=" + prefixEmote + Environment.NewLine);
                    sb.Append("CONF_userlistfont=" + userListFont + " " + userListFontSize + Environment.NewLine);
                    sb.Append("CONF_userliststrip=" + stripUserPrefix + Environment.NewLine);
                    sb.Append("CONF_userlistyourpre=" + userListYouFollow + Environment.NewLine);
                    sb.Append("CONF_userlistprew=" + userListW + Environment.NewLine);
                    sb.Append("CONF_userlistprey=" + userListY + Environment.NewLine);
                    sb.Append("CONF_userlistpreu=" + userListU + Environment.NewLine);
                    sb.Append("CONF_userlistpreo=" + userListO + Environment.NewLine);
                    sb.Append("CONF_userlistpreh=" + userListH + Environment.NewLine);
                    sb.Append("CONF_userlistprev=" + userListV + Environment.NewLine);
                    sb.Append("CONF_sidebarfontws=" + sideBarws + Environment.NewLine);
                    sb.Append("CONF_sidebarfontwc=" + sideBarwc + Environment.NewLine);
                    sb.Append("CONF_sidebarfontwp=" + sideBarwp + Environment.NewLine);
                    sb.Append("CONF_sidebarfontwt=" + sideBarwt + Environment.NewLine);
                    sb.Append("CONF_sidebarfontwpr=" + sideBarwpr + Environment.NewLine);
                    sb.Append("CONF_sidebarfontwy=" + sideBarwy + Environment.NewLine);
                    sb.Append("CONF_sidebarfontwco=" + sideBarwco + Environment.NewLine);
                    sb.Append("CONF_sidebarfontwho=" + sideBarwho + Environment.NewLine);
                    sb.Append("CONF_sidebarfontwv=" + sideBarwv + Environment.NewLine);
                    sb.Append("CONF_sidebarfontwn=" + sideBarwn + Environment.NewLine);
                    sb.Append("CONF_sidebarfont=" + sidebarFont + " " + sidebarFontSize + Environment.NewLine);
                    sb.Append("CONF_sidebarstrip=" + stripSidebarPrefix + Environment.NewLine);
                    sb.Append("CONF_sidebarpre=" + sidebarYouFollow + Environment.NewLine);
                    sb.Append("CONF_sideshowicons=" + sidebarDrawIcons + Environment.NewLine);
                    sb.Append(Environment.NewLine);
                    // The text is fully built before the file is opened, and any exception here or
                    // above is shown in a message box instead of escaping the handler.
                    using (StreamWriter sw = new StreamWriter(theDialog.FileName)) {
                        sw.Write(sb.ToString());
                    }
                } catch (Exception ex) {
                    RtlAwareMessageBox.Show("There was an error saving the file: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // Disposed after every outcome, including a cancelled dialog or an error message.
            theDialog.Dispose();
        }

        /// <summary>
        /// Installs a chosen file into the themes folder in a fixed order: create the folder if
        /// needed, ask before replacing a same-named theme, check the header, copy, then list and
        /// preview it. A failed step shows a message and stops.
        /// </summary>
        void Button3Click(object sender, EventArgs e)
        {
            OpenFileDialog theDialog = new OpenFileDialog();
            theDialog.Title = "Choose Theme";
            theDialog.Filter = Language.AllFiles + " (*.*)|*.*";
            theDialog.FilterIndex = 1;
            theDialog.RestoreDirectory = true;
            if (theDialog.ShowDialog() == DialogResult.OK) {
                if (!Directory.Exists(remotePath)) {
                    try {
                        Directory.CreateDirectory(remotePath);
                    } catch (Exception ex) {
                        RtlAwareMessageBox.Show("There was an error installing the theme: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                try {
                    // Any existing theme with that name is overwritten only after the user confirms
                    // and the new file passes the header check.
                    if (File.Exists(remotePath + Path.DirectorySeparatorChar + Path.GetFileName(theDialog.FileName))) {
                        if (RtlAwareMessageBox.Show("There is allready a theme called: " + Path.GetFileName(theDialog.FileName) + " installed, overwrite?", "Warning", 
                            MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel) {
                            return;
                        }
                    }
                } catch (Exception ex) {
                    RtlAwareMessageBox.Show("There was an error installing the theme: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                using (StreamReader sr = new StreamReader(theDialog.FileName)) {
                    // Only the first line is checked; it must contain the theme header text that
                    // Button2Click writes, anywhere within the line.
                    string pastebinRtfcontrol = sr.ReadLine();
                    if (pastebinRtfcontrol != null && pastebinRtfcontrol.IndexOf("#AdiIRC Theme") > -1) {
                        try {
                            // Overwrite is true because either the user already agreed above or no
                            // file of that name existed.
                            File.Copy(theDialog.FileName,
                                         remotePath + Path.DirectorySeparatorChar + Path.GetFileName(theDialog.FileName), true);
                            // The list entry and the name given to LoadTheme drop ".ini", so
                            // LoadTheme finds the copy only when the installed file name ends in
                            // .ini.
                            string lb = Path.GetFileName(theDialog.FileName).Replace(".ini", string.Empty);                                
                            // The Contains check keeps a reinstall from adding a second entry with
                            // the same name.
                            if (!listBox1.Items.Contains(lb))
                                listBox1.Items.Add(lb);
                            LoadTheme(lb);
                        } catch (Exception ex) {
                            RtlAwareMessageBox.Show("There was an error installing the theme: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    } else {
                        RtlAwareMessageBox.Show("This is not an AdiIRC theme", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }

            theDialog.Dispose();
        }

        /// <summary>
        /// Closes the form, as Escape does in FormKeyDown.
        /// </summary>
        void Button4Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion
    }
}
