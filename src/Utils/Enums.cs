using System;

namespace ZensaLix.Utils
{
    /// <summary>
    /// The enums shared by the whole program. Files import them with
    /// <c>using static ZensaLix.Utils.Enums;</c> or write <c>Enums.X</c>. Where a value is saved,
    /// cast or indexed by number, the numbers below follow that code; each such enum says where
    /// its order was taken from. Enums whose numbers nothing stores keep the order of their first
    /// listing in the code.
    /// </summary>
    internal static class Enums
    {
        /// <summary>
        /// How much of an event a script or plugin has eaten. Plugin hosts keep the highest value
        /// any handler returns and cast it by number to the v1 and v2 plugin API EatData, so the
        /// order is EatNone &lt; EatText &lt; EatAll (Plugins/InterfacesV2/PluginHost.cs).
        /// </summary>
        internal enum EatData
        {
            EatNone = 0,
            EatText = 1,
            EatAll = 2
        }

        /// <summary>
        /// The kind of a FormWindow. Cast by number to the plugin APIs' WindowType
        /// (Plugins/Interfaces/WindowWrapper.cs), which keep these numbers. Status and Console are
        /// the other names the code reads the server's window by.
        /// </summary>
        internal enum WindowType
        {
            Channel = 0,
            Private = 1,
            Custom = 2,
            Chat = 3,
            Server = 4,
            Status = 4,
            Tool = 6,
            Console = 4,
            Notify = 8,
            Panel = 9,
            Window = 10,
            Debug = 11,
            Unknown = 12
        }

        /// <summary>
        /// What the script editor (EditForm) is editing.
        /// </summary>
        internal enum EditType
        {
            Script,
            Users,
            Vars,
            Command,
            Menu,
            NicklistButtons,
            Plugins,
            Quit,
            Slap,
            NowPlaying
        }

        /// <summary>
        /// Events whose display can be switched. Saved as position lists (ShowEvents, LogEvents,
        /// MonitorShowEvents: position n is event n), so the order is the one the Events page
        /// writes ShowEvents in (GUI/OptionPanels/Events.Designer.cs Save, Options.InitConfig).
        /// </summary>
        internal enum EventName
        {
            Join = 0,
            Mode = 1,
            Part = 2,
            Topic = 3,
            Quit = 4,
            Ctcp = 5,
            Kick = 6,
            Nick = 7,
            Names = 8,
            Away = 9,
            Invite = 10,
            Whois = 11,
            Error = 12,
            Private = 13,
            Wallops = 14,
            Notice = 15,
            Motd = 16,
            SNotice = 17,
            PingPong = 18,
            SCtcp = 19,
            CNotice = 20,
            CCtcp = 21,
            UserModes = 22,
            Normal = 23
        }

        /// <summary>
        /// Colour roles of events. Saved as EventColor_&lt;number&gt; in config.ini and indexed by
        /// number on the Colors page, which shows Normal as EventColor0, System 1, Highlight 2,
        /// Action 3, Ctcp 4, Your 5, Links 6, Notice 7, Client 8, Join 9 ... Notify 19, Editbox 24,
        /// Listbox 26 (GUI/OptionPanels/OColors.cs); in RGB mode ColorOptions.GetEventColor gives the
        /// value plus 16. The order is that of ColorOptions.InitEventColors; None, which that
        /// table leaves out, comes last.
        /// </summary>
        internal enum EventNameColors
        {
            Normal = 0,
            System = 1,
            Highlight = 2,
            Action = 3,
            Ctcp = 4,
            Your = 5,
            Links = 6,
            Notice = 7,
            Client = 8,
            Join = 9,
            Part = 10,
            Quit = 11,
            Topic = 12,
            Mode = 13,
            Names = 14,
            Whois = 15,
            Kick = 16,
            Nick = 17,
            Background = 18,
            Notify = 19,
            Info2 = 20,
            Invite = 21,
            Other = 22,
            Wallops = 23,
            Editbox = 24,
            EditboxText = 25,
            Listbox = 26,
            ListboxText = 27,
            Treebar = 28,
            TreebarText = 29,
            Gray = 30,
            Title = 31,
            Inactive = 32,
            None = 33
        }

        /// <summary>
        /// Tip (toast) kinds. Saved as the position list Tips= (position n is item n), in the
        /// order the Tips page writes it (GUI/OptionPanels/Tips.cs Save, TipsOptions.TipsList);
        /// the kinds that list does not hold follow.
        /// </summary>
        internal enum TipsItem
        {
            ChannelMessage = 0,
            ChannelNotice = 1,
            ChannelCtcp = 2,
            ChannelJoin = 3,
            ChannelPart = 4,
            ChannelKick = 5,
            ChannelMode = 6,
            ChannelTopic = 7,
            ChannelNick = 8,
            ChannelQuit = 9,
            PrivateMessage = 10,
            PrivateNotice = 11,
            PrivateCtcp = 12,
            PrivateNick = 13,
            OtherConnect = 14,
            OtherNotice = 15,
            OtherNotify = 16,
            OtherSend = 17,
            OtherGet = 18,
            OtherChat = 19,
            OtherInvite = 20,
            OtherAway = 21,
            OtherList = 22,
            CopyText = 23,
            Custom = 24,
            Highlight = 25,
            PrivateMessageCtcp = 26,
            PrivateNoticeCtcp = 27
        }

        /// <summary>
        /// Sound events. The Sounds page casts its event list index to this, so the order is that
        /// of SoundOptions' SoundEvents table (Options/SoundOptions.cs); the events that table does
        /// not hold follow.
        /// </summary>
        internal enum SoundEvent
        {
            Connect = 0,
            Disconnect = 1,
            Join = 2,
            Part = 3,
            Invite = 4,
            Kick = 5,
            Notice = 6,
            DccSend = 7,
            DccChat = 8,
            DccChatMsg = 9,
            PrivMsg = 10,
            ChanMsg = 11,
            Buffer = 12,
            DccSuccess = 13,
            DccFail = 14,
            NotifyOnline = 15,
            NotifyOffline = 16,
            OpenPrivateWindow = 17,
            OpenDccChatWindow = 18,
            Highlight = 19,
            Notify = 20,
            Preview = 21,
            Unnotify = 22
        }

        /// <summary>
        /// Kind of a line given to Messages.Insert. Combined with | and tested with &amp;
        /// (Messages.Insert switches on MsgUser | MsgNoHighlight and the like).
        /// </summary>
        [Flags]
        internal enum MessageType
        {
            MsgUser = 1,
            MsgEmote = 2,
            MsgNotice = 4,
            MsgCtcp = 8,
            MsgServer = 16,
            MsgClient = 32,
            MsgLog = 64,
            MsgWallops = 128,
            MsgNoHighlight = 256,
            NoLog = 512,
            Action = 1024,
            Message = 2048,
            Event = 4096,
            Highlight = 8192
        }

        /// <summary>
        /// What an ignore entry ignores. Saved as a number in the ignore list and combined with |;
        /// a stored 0 (None) means every kind (Options.LoadIgnore). The bits follow the order in
        /// which LoadIgnore lists them, with Exclude last.
        /// </summary>
        [Flags]
        internal enum IgnoreFlags
        {
            None = 0,
            Empty = 0,
            Channel = 1,
            Ctcp = 2,
            Private = 4,
            Notice = 8,
            Invite = 16,
            Dcc = 32,
            Codes = 64,
            Tips = 128,
            Highlight = 256,
            InlineImages = 512,
            Emoticons = 1024,
            Exclude = 2048
        }

        /// <summary>
        /// Where a nick colour or icon applies. Saved as a number; $randomcolors reports 1 for
        /// messages, 2 for the nick list and 3 for both (IRC/Scripting/Identifiers.cs), and a
        /// stored 0 is read as both (NicklistColors, NicklistIcons).
        /// </summary>
        [Flags]
        internal enum NickItemMethod
        {
            None = 0,
            Message = 1,
            Nicklist = 2,
            MessageNickList = 3,
            All = 3
        }

        /// <summary>
        /// Which bars a tab colour applies to. Saved as a number, 3 (both) by default
        /// (Options/TabColors.cs).
        /// </summary>
        [Flags]
        internal enum BarMethod
        {
            Switchbar = 1,
            Treebar = 2
        }

        /// <summary>
        /// How the client logs in to a network. Saved as a number (networks.ini field 7) and used
        /// as the index of the login method list, which holds None, SASL, SASL EXTERNAL,
        /// /MSG NickServ, /NICKSERV, Challenge Auth and SASL SCRAM in that order
        /// (GUI/NetworkListPanels/LoginMethod.cs). Pass, the server password alone, has no entry
        /// there and comes last.
        /// </summary>
        internal enum LoginMethod
        {
            None = 0,
            Sasl = 1,
            External = 2,
            MsgNickserv = 3,
            Nickserv = 4,
            Auth = 5,
            Scram = 6,
            Pass = 7
        }

        /// <summary>
        /// Which setting of a server entry an update changes. None (the default) means the entry
        /// is not being updated (Options/Servers.cs).
        /// </summary>
        internal enum UpdateServerItem
        {
            None = 0,
            All,
            Nick,
            AltNick,
            Usernick,
            RealName,
            Encoding,
            Perform,
            Proxy,
            AutoConnect
        }

        /// <summary>
        /// Topic box visibility. $window().topicbox gives 0 for Off, 1 for Show and 2 for
        /// ShowSticky (IRC/Scripting/Classes/CustomWindows.cs) and /window casts those digits
        /// back; a saved window setting reads -1 when it has none, which is Default
        /// (Options/WindowOptions.cs). The old true/false setting maps to Visible and Hidden
        /// (Options.LoadConfig), which are Show and Off.
        /// </summary>
        internal enum VisibilityStyle
        {
            Default = -1,
            Off = 0,
            Show = 1,
            ShowSticky = 2,
            Hidden = Off,
            Visible = Show
        }

        /// <summary>
        /// How the treebar draws its tree. Saved as a number and used as the Treebar page's
        /// display list index; 0 is the default a missing setting gives.
        /// </summary>
        internal enum TreebarShowMode
        {
            Off = 0,
            Flat = 1,
            Arrows = 2,
            Lines = 3,
            Left = 4
        }

        /// <summary>
        /// How the desktop wallpaper is laid out (Sysinfo.GetWallPaperStyle).
        /// </summary>
        internal enum WallPaperStyle
        {
            Centered,
            Tiled,
            Stretched,
            Fit,
            Fill,
            Span
        }

        /// <summary>
        /// Activity colour of a window on the switchbar and treebar. A window's colour only ever
        /// rises (Messages.Insert: WindowColor &lt; new colour), so the order is the priority.
        /// </summary>
        internal enum WindowColorEnum
        {
            Normal = 0,
            Server = 1,
            System = 2,
            Message = 3,
            Highlight = 4
        }

        /// <summary>
        /// Channel ranks of a user, combined with | (IRC/ChannelUser.cs).
        /// </summary>
        [Flags]
        internal enum ChannelModes
        {
            None = 0,
            Voice = 1,
            Help = 2,
            Op = 4,
            Admin = 8,
            Owner = 16
        }

        /// <summary>
        /// Whether the client is in a channel window's channel ($window().status prints the name).
        /// </summary>
        internal enum ChannelStatus
        {
            Joined,
            Parted,
            Kicked
        }

        /// <summary>
        /// What a sound event plays: 0 nothing, 1 a beep, 2 a sound file (SoundOptions.SetSound).
        /// </summary>
        internal enum PlayType
        {
            NoPlay = 0,
            Beep = 1,
            SoundFile = 2
        }

        /// <summary>
        /// Monitor panel event setting, stored as the index of its list; index 0 means the event's
        /// default (GUI/OptionPanels/MonitorPanels.cs, DockManager.ShowEvent).
        /// </summary>
        internal enum ShowEvent
        {
            Show = 1,
            Hide = 2
        }

        /// <summary>
        /// What the word under the mouse in a text view is, which picks the menu it opens
        /// (TextView, Menus). Nothing saves or casts it by number.
        /// </summary>
        internal enum MenuType
        {
            None,
            Default,
            Nick,
            NickColumn,
            Nicklist,
            Link,
            ChannelLink,
            Channel,
            Private,
            Server,
            Custom,
            Menubar,
            Editbox,
            System
        }

        /// <summary>
        /// Which menu is being built. Cast by number to the plugin APIs' MenuType, which keep these
        /// numbers.
        /// </summary>
        internal enum OnMenuType
        {
            None = 0,
            Channel = 1,
            Private = 2,
            Server = 3,
            Nicklist = 4,
            Menubar = 5,
            Custom = 6,
            Link = 7,
            ChannelLink = 8
        }

        /// <summary>
        /// Where a menu is opened. Cast by number to the plugin APIs' MenuContext, which keep these
        /// numbers.
        /// </summary>
        internal enum OnMenuContext
        {
            Window = 0,
            Treebar = 1,
            Toolbar = 2,
            Hotlink = 3
        }

        /// <summary>
        /// Part of a /list reply.
        /// </summary>
        internal enum ListType
        {
            ListStart,
            ListLine,
            ListEnd
        }

        /// <summary>
        /// Slots of ColorOptions.Colors, numbered as the Colors page shows them
        /// (GUI/OptionPanels/OColors.cs: Color&lt;slot&gt;). The page has no slot of its own for
        /// the selected switchbar button, which takes the switchbar's Normal slot.
        /// </summary>
        internal enum Color
        {
            ChannelBackgroundAndWindow = 22,
            SwitchbarDefaultText = 23,
            SwitchbarSelected = 23,
            SwitchbarMsgText = 24,
            SwitchbarHighlightText = 25,
            SwitchbarSysText = 26,
            Listbox = 27,
            ListboxText = 28,
            Editbox = 29,
            EditboxText = 30,
            TopicBackground = 51,
            TopicText = 52,
            MdiBackground = 54,
            Treebar = 58,
            SelectedTreebarBackground = 66,
            SelectedTreebarText = 67,
            ToolingBorders = 76,
            MessageLine = 78,
            SwitchbarBackground = 82,
            MenubarBackgorund = 83,
            MenubarText = 84,
            ToolbarBackground = 85,
            ToolbarText = 86,
            StatusbarBackground = 87,
            StatusbarText = 88,
            DataGridViewBackground = 89,
            DataGridViewForeground = 90,
            StatusbarAway = 94,
            ToastBackground = 103,
            ToastText = 104,
            Divider = 105,
            EditTree1BackColorControl = 106,
            EditTree1ForeColorControl = 107,
            EditTree3ForeColorControl = 117,
            EditTree3BackColorControl = 118,
            HorizontalLine = 125,
            DataGridViewBorder = 126,
            DataGridViewColumnBackground = 127,
            DataGridViewColumnForeground = 128,
            DataGridViewSelectedBackground = 129,
            DataGridViewSelectedForeground = 130,
            HoverNickBackcolor = 131,
            HoverNickForecolor = 132,
            NickColumn = 133,
            TabBackground = 139,
            TabForeground = 140,
            TabActiveBackground = 141,
            TabActiveForeground = 142
        }
    }

    /// <summary>
    /// What a highlight entry matches: the message text, the nick, or both (combined with |;
    /// saved as a number, GUI/OptionPanels/Highlights.cs).
    /// </summary>
    [Flags]
    internal enum HighlightMethod
    {
        Message = 1,
        Nickname = 2
    }
}
