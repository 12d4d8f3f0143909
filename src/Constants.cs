namespace ZensaLix {
    using ZensaLix.Utils;
    using ZensaLix.Options;
    using System;

    /// <summary>
    /// Summary description for Constants.
    /// </summary>
    internal static class Constants {
        /// <summary>
        /// The custom char
        /// </summary>
        internal const char CustomChar = '@';
        /// <summary>
        /// The action char
        /// </summary>
        internal const char ActionChar = '\u0001';
        /// <summary>
        /// The bold char
        /// </summary>
        internal const char BoldChar = '\u0002';
        /// <summary>
        /// The color char
        /// </summary>
        internal const char ColorChar = '\u0003';
        /// <summary>
        /// The italic char
        /// </summary>
        internal const char ItalicChar = '\u001D';
        /// <summary>
        /// The strike char
        /// </summary>
        internal const char StrikeChar = '\u001E';
        /// <summary>
        /// The reverse char
        /// </summary>
        internal const char ReverseChar = '\u0016';
        /// <summary>
        /// The priv char
        /// </summary>
        internal const char PrivChar = '\u0002';
        /// <summary>
        /// The stop tags
        /// </summary>
        internal const char StopTags = '\u000F';
        /// <summary>
        /// The sep char
        /// </summary>
        internal const char SepChar = '¦';
        /// <summary>
        /// The second sep char
        /// </summary>
        internal const char SecondSepChar = '£';
        /// <summary>
        /// The server char
        /// </summary>
        internal const char ServerChar = '\u0001';
        /// <summary>
        /// The tool char
        /// </summary>
        internal const char ToolChar = '\u0003';
        /// <summary>
        /// The DCC chat char
        /// </summary>
        internal const char DccChatChar = '=';
        /// <summary>
        /// The under line char
        /// </summary>
        internal const char UnderLineChar = '\u001F';
        /// <summary>
        /// The link char
        /// </summary>
        internal const char LinkChar = '\uF000';
        /// <summary>
        /// The emoticon char
        /// </summary>
        internal const char EmoticonChar = '\uF001';
        /// <summary>
        /// The color char2
        /// </summary>
        internal const char ColorChar2 = '\uF002';
        /// <summary>
        /// The bracket char
        /// </summary>
        internal const char BracketChar = '\uF003';
        /// <summary>
        /// The image preview char
        /// </summary>
        internal const char ImagePreviewChar = '\uF004';
        /// <summary>
        /// The nick icon char
        /// </summary>
        internal const char NickIconChar = '\uF005';
        /// <summary>
        /// The color char3
        /// </summary>
        internal const char ColorChar3 = '\u0004';
        /// <summary>
        /// The one kb
        /// </summary>
        internal const double OneKb = 1024;
        /// <summary>
        /// The one MB
        /// </summary>
        internal const double OneMb = 1024 * 1024;
        /// <summary>
        /// The one GB
        /// </summary>
        internal const double OneGb = 1024 * 1024 * 1024;
        /// <summary>
        /// The one tb
        /// </summary>
        internal const double OneTb = (1024.0 * 1024.0 * 1024.0 * 1024.0);
        /// <summary>
        /// The one pb
        /// </summary>
        internal const double OnePb = (1024.0 * 1024.0 * 1024.0 * 1024.0 * 1024.0);
        /// <summary>
        /// The one eb
        /// </summary>
        internal const double OneEb = (1024.0 * 1024.0 * 1024.0 * 1024.0 * 1024.0 * 1024.0);

        /// <summary>
        /// The full system information
        /// </summary>
        internal const string FullSysInfo = "\u0002OS:\u0002 $osbits bit $osversion $+ , \u0002CPU:\u0002 $cpucount x $cpuname @ $cpumhz MHz $cpucache KB Cache, \u0002MEM:\u0002 $memtotal MB, $memfreep $+ % ( $+ $memfree MB) free, \u0002DISKS:\u0002 total $disktotal - $diskfree free, \u0002GFX:\u0002 $gfx $gfxram MB, \u0002SCREEN:\u0002 $screen $+ , $screenw x $screenh @ $screenb bit, $screenhz Hz, \u0002AUDIO:\u0002 $audio $+ , \u0002UPTIME:\u0002 $updays d, $uphours h, $upmins m";
        /// <summary>
        /// The winamp name
        /// </summary>
        internal const string WinampName = "Winamp v1.x";
        /// <summary>
        /// The DCC timeout
        /// </summary>
        internal const int DccTimeout = 2 * 60 * 1000;
        /// <summary>
        /// The nick column character.
        /// </summary>
        internal const char NickColumnChar = '\uE210';
        /// <summary>
        /// The notify character.
        /// </summary>
        internal const char NotifyChar = '\uE211';
        /// <summary>
        /// The AGENT
        /// </summary>
        internal const string Agent = "Mozilla/5.0 (Windows NT 6.1) AppleWebKit/535.7 (KHTML, like Gecko) Chrome/16.0.912.63 Safari/535.7";
        /// <summary>
        /// The beta
        /// </summary>
        internal const bool Beta = true;
        /// <summary>
        /// The version
        /// </summary>
        internal const string Version = "4.5";
        /// <summary>
        /// The build date
        /// </summary>
        internal const long BuildDate = 1698614330;
        /// <summary>
        /// The away file
        /// </summary>
        internal const string AwayFile = "away.ini";
        /// <summary>
        /// The command file
        /// </summary>
        internal const string CmdFile = "commands.ini";
        /// <summary>
        /// The configuration file
        /// </summary>
        internal const string ConfigFile = "config.ini";
        /// <summary>
        /// The ignore file
        /// </summary>
        internal const string IgnoreFile = "ignore.ini";
        /// <summary>
        /// The address book file
        /// </summary>
        internal const string AddressBookFile = "addrbk.ini";
        /// <summary>
        /// The control file
        /// </summary>
        internal const string ControlFile = "control.ini";
        /// <summary>
        /// The toolbar file
        /// </summary>
        internal const string ToolbarFile = "toolbar.ini";
        /// <summary>
        /// The now playing file
        /// </summary>
        internal const string NowPlayingFile = "nowplaying.txt";
        /// <summary>
        /// The quit file
        /// </summary>
        internal const string QuitFile = "quits.txt";
        /// <summary>
        /// The server file
        /// </summary>
        internal const string ServerFile = "servers.ini";
        /// <summary>
        /// The network file
        /// </summary>
        internal const string NetworkFile = "networks.ini";
        /// <summary>
        /// The slaps file
        /// </summary>
        internal const string SlapsFile = "slaps.txt";
        /// <summary>
        /// The variable file
        /// </summary>
        internal const string VarFile = "vars.ini";
        /// <summary>
        /// The users file
        /// </summary>
        internal const string UsersFile = "users.ini";
        /// <summary>
        /// The nick list file
        /// </summary>
        internal const string NickListFile = "nicklistbuttons.ini";
        /// <summary>
        /// The menu file
        /// </summary>
        internal const string MenuFile = "menus.ini";
        /// <summary>
        /// The windows file
        /// </summary>
        internal const string WindowsFile = "positions.ini";
        /// <summary>
        /// The valid nick chars
        /// </summary>
        internal const string ValidNickChars = "æøåÆØÅ_-\\[]{}^`|";
        /// <summary>
        /// The one kib
        /// </summary>
        internal const decimal OneKib = 1000;
        /// <summary>
        /// The one MIB
        /// </summary>
        internal const decimal OneMib = 1000 * 1000;
        /// <summary>
        /// The one GIB
        /// </summary>
        internal const decimal OneGib = 1000 * 1000 * 1000;
        /// <summary>
        /// The one tib
        /// </summary>
        internal const decimal OneTib = 1000 * 1000 * 1000m * 1000;
        /// <summary>
        /// The one pib
        /// </summary>
        internal const decimal OnePib = 1000 * 1000 * 1000m * 1000 * 1000;
        /// <summary>
        /// The application name
        /// </summary>
        private static string appName = "ZensaLix";
        /// <summary>
        /// The application title name
        /// </summary>
        internal static string AppTitleName = AppName + " - ";

        /// <summary>
        /// Gets the full version.
        /// </summary>
        /// <value>The full version.</value>
        internal static string FullVersion {
            // Computed again on every read from Version and BuildDate, which is a Unix time in
            // seconds.
            get {
                var buildDate =
                    Date.UnixTimeToDate((Constants.BuildDate));
                // Month and day are padded to two digits, so version 4.5 built on 5 March reads
                // "4.5 Beta Build <year>/03/05 64 Bit". The words Beta and 64 Bit are literal text
                // in this string, so the Beta constant does not change them.
                return Constants.Version + " Beta Build " + buildDate.Year + "/" + buildDate.Month.ToString("00") + "/" +
                       buildDate.Day.ToString("00") + " 64 Bit";
            }
        }
        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        /// <value>The name of the application.</value>
        internal static string AppName {
            // The static initializer of AppTitleName reads this getter. Field initializers run in
            // textual order, so appName must stay declared above AppTitleName. Otherwise the title
            // would start as just " - ".
            get => appName;
            set {
                // Assigning the current name returns early, so assigning the same value again
                // updates neither the window nor the titles.
                if (appName == value) return;
                // The field must change before AppTitleName is rebuilt, because that line reads
                // the name back through the getter.
                appName = value;
                // Options.Options.MainForm must already be assigned, or this line throws. Because
                // it sets a Windows Forms control property, the name should be changed on the UI
                // thread.
                Options.Options.MainForm.Text = appName;
                // Keeps the title prefix in step with the new name. For example, "Foo" gives "Foo
                // - ".
                AppTitleName = AppName + " - ";
                // The title bar option takes the bare name, without the " - " suffix used by
                // AppTitleName.
                WindowOptions.TitlebarText = appName;
            }
        }
    }
}
