/*
 * Holds everything about one IRC connection: the settings taken from the chosen network server
 * entry, what the server advertised about itself, the channel and user tables, and the paths that
 * lines take in and out. Outgoing text goes from SendRaw or SendModes into SendRaw2. There,
 * OnBeforeWriteLine handlers and the script parser may rewrite or drop the line, and the result is
 * put on the synchronized outgoing queue. Incoming bytes arrive at CallbackOnReadLine, which
 * decodes them, runs plugin and script hooks and raises OnReadLine. Connect starts a
 * ConnectThread. Disconnect stops it, puts the per-session state back to its defaults and, when
 * asked to reconnect, arms a one-shot System.Threading.Timer that calls Connect again from a
 * thread-pool thread. Script parsing in both directions is marshalled onto the main form with a
 * blocking Invoke, so callers wait for its result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ZensaLix.Options;
using static ZensaLix.Options.Networks;
using ZensaLix.Utils;
using System.Windows.Forms;
using static ZensaLix.Utils.Enums;
using ZensaLix.GUI;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Core.Channel;
using System.Collections.Concurrent;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Plugins.Interfaces;
using ZensaLix.IRC.Client;
using System.Linq;
using System.Collections.ObjectModel;
using ZensaLix.IRC.Core.IRCv3;
using System.Net.Sockets;
using ZensaLix.IRC.Core.Threads;
using ZensaLix.IRC.Core.Proxy;
using System.Net;
using static ZensaLix.Utils.Notify;
using ZensaLix.IRC.Identd;
using Sysinfo = ZensaLix.Utils.Sysinfo;

namespace ZensaLix.IRC.Core
{
    internal sealed class Server
    {
        #region Public Sub New
        /// <summary>
        /// The name keys this connection's window lookup (see ServerWrapperv2) and, with any '\x01'
        /// characters removed, forms ConnectionId. The wrapper is built once here and kept for the
        /// object's lifetime.
        /// </summary>
        internal Server(string name)
        {
            this.name = name;
           iserver = new ServerWrapper(this);
        }
        #endregion
        #region Events
        internal event System.EventHandler OnLookingUp;
        internal event System.EventHandler OnConnecting;
        internal event System.EventHandler OnConnected;
        internal event System.EventHandler OnDisconnect;
        internal event System.EventHandler OnReconnect;
        /// <summary>
        /// Uses the custom BeforeWriteLine delegate rather than EventHandler so that SendRaw2 can
        /// read back the Data and EatData that handlers changed on the shared argument object.
        /// </summary>
        internal event BeforeWriteLine OnBeforeWriteLine;
        internal event EventHandler<Core.ServerEventArgs.ReadLineEventArgs> OnReadLine;
        /// <summary>
        /// Raised before decoding in CallbackOnReadLine, and the bytes left in the argument
        /// afterwards are the ones decoded. An empty or null array stops the line there.
        /// </summary>
        internal event EventHandler<IrcCore.RawDataArgs> OnRawReadLine;
        internal event EventHandler<Core.ServerEventArgs.WriteLineEventArgs> OnWriteLine;
        internal event System.EventHandler OnServerError;
        #endregion
        #region Declarations
        private readonly ServerWrapper iserver;
        
        internal ServerWrapper ServerWrapper => iserver;

       
        /// <summary>
        /// Found anew on each read, by looking up the form window whose key is this server's name.
        /// The result is null when no such window exists or its wrapper does not implement the v2
        /// server interface.
        /// </summary>
        internal ZensaLix.Plugins.ApiV2.Interfaces.IServer ServerWrapperv2
        {
            get
            {
                FormWindow oFormWindow = WindowControl.GetFormWindow(name);
                return oFormWindow != null ? oFormWindow.WindowWrapperv2 as ZensaLix.Plugins.ApiV2.Interfaces.IServer : null;
            }
        }

        /// <summary>
        /// Tri-state override read by RequestEchoMessage; see the field for the meaning of its
        /// values.
        /// </summary>
        internal int UseEchoMessage
        {
            get
            {
                return useEchoMessage;
            }
            set
            {
                useEchoMessage = value;
            }
        }

        /// <summary>
        /// Same tri-state as the other Use* overrides: UsingSts treats 1 as on, -1 as off and 0 as
        /// following IRCv3.Sts.UseSts.
        /// </summary>
        internal int UseSts
        {
            get { return useSts; }
            set { useSts = value; }
        }

        internal int UseSaslError
        {
            get
            {
                return useSaslError;
            }
            set
            {
                useSaslError = value;
            }
        }

        internal int UseServerTime
        {
            get
            {
                return useServerTime;
            }
            set
            {
                useServerTime = value;
            }
        }

        /// <summary>
        /// Lock object exposed for callers that need to serialise work on the connection stream;
        /// nothing in this class takes it itself.
        /// </summary>
        internal object StreamLock => streamLock;

        internal bool SuccessfulConnection
        {
            get { return successfulConnection; }
            set { successfulConnection = value; }
        }

        internal CsList ClosedWindows => closedWindows;

        internal CsList CapsRequested => capsRequested;

        internal Dictionary<string, IRCv3CapItem> CapsAvailable => capsAvailable;

        internal Dictionary<string, string> ServerVariables => serverVariables;

        internal SafeList<string> SentNotifyCommands => sentNotifyCommands;

        internal bool ShowFavoriteList
        {
            get { return showFavoritelist; }
            set { showFavoritelist = value; }
        }

        internal int MaxTargets
        {
            get { return maxtargets; }
            set { maxtargets = value; }
        }

        private ServerDebug debug = null;
        private bool connectError;
        private ConnectThread connectThread;
        private ServerError error = ServerError.None;
        private bool hasSentPing = false;
        private IPAddress hostIp = null;
        private bool isConnected = false;
        private bool isConnecting = false;
        private int useEchoMessage = 0; // 0 = From options, 1 = enable , -1 = disable
        /// <summary>
        /// Tri-state like the fields around it: 1 forces STS handling on, -1 forces it off, and 0
        /// defers to IRCv3.Sts.UseSts.
        /// </summary>
        private int useSts = 0;
        private int useSaslError = 0; // 0 = From options, 1 = enable , -1 = disable
        private int useServerTime = 0; // 0 = From options, 1 = enable , -1 = disable
        private readonly object streamLock = new object();
        /// <summary>
        /// Both raw queues are wrapped by Queue.Synchronized, so single Enqueue, Dequeue and Clear
        /// calls take an internal lock. Enumerating them still needs the SyncRoot lock.
        /// </summary>
        private readonly Queue incomingRaw = System.Collections.Queue.Synchronized(new System.Collections.Queue());
        private readonly Queue outgoing = System.Collections.Queue.Synchronized(new System.Collections.Queue());
        /// <summary>
        /// Channel and user tables are SafeDictionary instances. FindUser, GetChannels and GetUsers
        /// lock their SyncRoot while walking them.
        /// </summary>
        private readonly SafeDictionary<string, Channel.Channel> channels = new SafeDictionary<string, Channel.Channel>();
        private readonly SafeDictionary<string, User> users = new SafeDictionary<string, User>();
        private readonly Collection<string> nickList = new Collection<string>();
        private readonly List<string> realChannelModesWithArgs = new List<string>();
        private readonly List<string> realChannelModesWithRequiredArgs = new List<string>();
        private readonly List<string> labels = new List<string>();
        /// <summary>
        /// Case-insensitive, so "Alice" and "alice" share one notify entry.
        /// </summary>
        private readonly Dictionary<string, OnlineItem> notifyCache = new Dictionary<string, OnlineItem>(StringComparer.OrdinalIgnoreCase);
        private readonly SafeList<string> sentNotifyCommands = new SafeList<string>();
        private readonly CsList isOnNicks = new CsList();
        private readonly CsList lastIsOnNicks = new CsList();
        private readonly List<UserHostStruct> userhosts = new List<UserHostStruct>();
        private readonly Dictionary<string, IRCv3.Batch> batches = new Dictionary<string, IRCv3.Batch>();
        /// <summary>
        /// ISUPPORT-style values keyed without regard to case; emptied on every Disconnect.
        /// </summary>
        private readonly Dictionary<string, string> serverVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly CsList closedWindows = new CsList();
        private readonly CsList closedPrivateWindows = new CsList();
        /// <summary>
        /// Deferred lines that ProccessIncoming and ProccessOutgoing drain first-in first-out after
        /// the next parsed read or write.
        /// </summary>
        private readonly List<QueueItem> queueIncoming = new List<QueueItem>();
        private readonly List<QueueItem> queueOutgoing = new List<QueueItem>();
        private readonly List<NetworkChannel> autoChannels = new List<NetworkChannel>();
        private readonly List<string> autoCommands = new List<string>();
        private readonly List<NetworkServer> servers = new List<NetworkServer>();
        private readonly SafeList<IrcCore.RawlogLine> rawlogBuffer = new SafeList<IrcCore.RawlogLine>();
        private readonly CsList capsRequested = new CsList();
        private readonly Dictionary<string, IRCv3CapItem> capsAvailable = new Dictionary<string, IRCv3CapItem>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Channels waiting for a paced JOIN through ChannelJoinQueue; duplicates are rejected
        /// there.
        /// </summary>
        private readonly Queue<string> channelJoinQueue = new Queue<string>();
        private bool showFavoritelist = true;
        private string networkLabel = string.Empty;
        private Encoding encoding = Encoding.Default;
        private string host = string.Empty;
        private string orghost = string.Empty;
        private string hostFromServ = string.Empty;
        private string externalIp = string.Empty;
        private string externalHost = string.Empty;
        private int lagCheckInt = 1000;
        private string network = string.Empty;
        private string orgNetwork = string.Empty;
        private string networkFromServer = string.Empty;
        private string nick = string.Empty;
        private string password = string.Empty;
        private string perServerPassword = string.Empty;
        private string loginPassword = string.Empty;
        private string loginUsername = string.Empty;
        private int pingTime = 300;
        /// <summary>
        /// Port and orgPort start at the options default and are replaced by Connect when a server
        /// entry exists.
        /// </summary>
        private int port = ServerOptions.DefaultPortInt;
        private int orgPort = ServerOptions.DefaultPortInt;
        /// <summary>
        /// These protocol defaults (prefixes, lengths, modes count) are written back by Disconnect.
        /// A change to an initial value here must be repeated there, or a reconnected session would
        /// start with different values than a fresh one.
        /// </summary>
        private string channelPrefix = "#&";
        private string prefix = "@%+";
        private string reversePrefix = "+%@";
        private string prefixChars = "ohv";
        private string prefNick = string.Empty;
        private string prefNick2 = string.Empty;
        private string realName = string.Empty;
        private string userNick = string.Empty;
        /// <summary>
        /// Initial value follows the global option; UseRegainNick recomputes it from the per-server
        /// override.
        /// </summary>
        private bool regainnick = IrcCore.RegainNick;
        private string connectString = string.Empty;
        private string channelModes = string.Empty;
        private string userModes = string.Empty;
        private AddressFamily addressFamily = AddressFamily.InterNetwork;
        private int topicLength = 150;
        private int banLength = 45;
        private int exceptLength = 45;
        private int inviteLength = 45;
        private int lineLength = 512;
        private bool useIson = true;
        /// <summary>
        /// Largest number of mode changes SendModes puts on one MODE line.
        /// </summary>
        private int modes = 5;
        private DateTime connectedAt = DateTime.UtcNow;
        private DateTime disconnectedAt = DateTime.UtcNow;
        private DateTime idleTime = DateTime.UtcNow;
        private DateTime notifycheck = DateTime.UtcNow;
        private string elist = string.Empty;
        /// <summary>
        /// -1 is the initial value; the field is only stored and read through SslProtocol.
        /// </summary>
        private int sslProtocol = -1;
        private int proxyPort = 1080;
        private ProxyType proxyProtocol = ProxyType.Http;
        private bool useAutoCommands = true;
        private bool triggerOnConnect = true;
        private bool triggerChannelList = true;
        private bool ipv4 = true;
        private bool ipv6 = true;
        private bool whoEnabled = true;
        private string xdccCmmand = string.Empty;
        private string usermode = string.Empty;
        private string bantype = string.Empty;
        private bool useGlobalQuitMessage = true;
        private string quitMessage = string.Empty;
        /// <summary>
        /// Reset to 1 by Disconnect.
        /// </summary>
        private int maxtargets = 1;
        private string statusMsg = string.Empty;
        private bool hasAway = true;
        /// <summary>
        /// Initial value follows the global option; UseTrackAway recomputes it from the per-server
        /// override.
        /// </summary>
        private bool trackAwayStatus = IrcCore.TrackAway;
        private string botMode = string.Empty;

        #endregion

        #region Properties
        
        /// <summary>
        /// Name with every '\x01' character removed, e.g. "\x01net\x01" becomes "net". Name itself
        /// is left as it is.
        /// </summary>
        internal string ConnectionId => Name.Replace(char.ToString('\x01'), string.Empty);

        internal string Nick
        {
            get { return nick; }
            // An empty or null value is stored as the literal "Nick", so the getter never returns
            // an empty string after a set.
            set
            {
                nick = value;
                if (string.IsNullOrEmpty(nick))
                    nick = "Nick";
            }
        }

        internal string PrefNick
        {
            get
            {
                return prefNick;
            }
            set
            {
                prefNick = value;
                if (string.IsNullOrEmpty(prefNick))
                    userNick = "Nick";
            }
        }

        internal string PrefNick2
        {
            get
            {
                return prefNick2;
            }
            set
            {
                prefNick2 = value;
            }
        }

        internal string UserNick
        {
            get
            {
                return userNick;
            }
            // Every '!' is removed first, since '!' separates nick from ident in a prefix. "a!b"
            // is stored as "ab", and "!" or "" becomes "UserNick". A null value throws
            // NullReferenceException from Replace before the empty check runs.
            set
            {
                userNick = value.Replace("!", string.Empty);
                if (string.IsNullOrEmpty(userNick))
                    userNick = "UserNick";
            }
        }

        internal string RealName
        {
            get
            {
                return realName;
            }
            set
            {
                realName = value;
            }
        }

        internal string Host
        {
            get
            {
                return host;
            }
            set
            {
                host = value;
            }
        }

        internal int OrgPort => orgPort;

        internal int Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
            }
        }

        internal string PortPrefix
        {
            // Prefixes the port with "+" for SSL or "*" for STARTTLS-style TLS, and SSL wins if
            // both flags are set. Port 6697 with IsUsingSsl gives "+6697", and a plain 6667 gives
            // "6667". Connect reads the same markers from a server entry's Ports string.
            get
            {
                string prefix = string.Empty;
                if (IsUsingSsl)
                    prefix += "+";
                else if (IsUsingTls)
                    prefix += "*";
                return prefix + Port;
            }
        }

        internal int LocalPort
        {
            get { return localPort; }
            set { localPort = value; }
        }

        internal IPAddress HostIp
        {
            get { return hostIp; }
            set { hostIp = value; }
        }

        internal TimeSpan Lag
        {
            get { return lag; }
            set { lag = value; }
        }

        internal string Network
        {
            get
            {
                return network;
            }
            set
            {
                network = value;
            }
        }

        internal string BotMode
        {
            get
            {
                return botMode;
            }
            set
            {
                botMode = value;
            }
        }

        internal string UserPrefix
        {
            get
            {
                return prefix;
            }
            // Keeps reversePrefix in step. The default "@%+" yields "+%@", the same value the
            // reversePrefix field starts with. Setting prefix directly instead of through this
            // property would leave the two out of step.
            set
            {
                prefix = value;
                reversePrefix = Strings.Reverse(prefix);
            }
        }

        internal string UserPrefixChars
        {
            get
            {
                return prefixChars;
            }
            set
            {
                prefixChars = value;
            }
        }

        internal string ChannelPrefix
        {
            get
            {
                return channelPrefix;
            }
            // An empty or null value is ignored so the class always has at least one channel
            // prefix. Disconnect writes "#&" back.
            set
            {
                if (string.IsNullOrEmpty(value)) return;
                channelPrefix = value;
            }
        }

        internal bool IsUsingSsl
        {
            get { return isUsingSsl; }
            set { isUsingSsl = value; }
        }

        internal Encoding Encoding
        {
            // When the server is marked UTF-8 only, UTF-8 is reported regardless of what was
            // stored. The stored encoding is kept, so clearing Utf8Only brings it back.
            get
            {
                if (utf8only)
                {
                    return Encoding.UTF8;
                }
                else
                {
                    return encoding;
                }
            }
            set
            {
                encoding = value;
            }
        }

        /// <summary>
        /// Same list instance as RealChannelModesWithArgs; both names expose one backing list.
        /// </summary>
        internal List<string> ChannelModesWithArgs
        {
            get { return realChannelModesWithArgs; }
        }

        internal List<string> ChannelModesWithRequiredArgs
        {
            get { return realChannelModesWithRequiredArgs; }
        }

        internal List<string> Labels
        {
            get { return labels; }
        }

        internal ServerError Error
        {
            get { return error; }
            // The event fires on every set to a value other than None, including setting the same
            // error twice. Setting None clears the field silently.
            set
            {
                error = value;
                if (error != ServerError.None)
                    OnServerError?.Invoke(this, EventArgs.Empty);
            }
        }

        internal bool ConnectError
        {
            get { return connectError; }
            set { connectError = value; }
        }

        internal bool Away
        {
            get
            {
                return away;
            }
            set
            {
                away = value;
            }
        }

        internal string AwayMessage
        {
            get
            {
                return awaymsg;
            }
            set
            {
                awaymsg = value;
            }
        }

        internal DateTime IdleTime
        {
            get { return idleTime; }
            set { idleTime = value; }
        }

        internal DateTime AwayTime
        {
            get
            {
                return awaytime;
            }
            set
            {
                awaytime = value;
            }
        }

        internal int TopicLength
        {
            get
            {
                return topicLength;
            }
            set
            {
                topicLength = value;
            }
        }

        internal int BanLength
        {
            get
            {
                return banLength;
            }
            set
            {
                banLength = value;
            }
        }

        internal bool ConnectionSuccess
        {
            get
            {
                return connectionSuccess;
            }
            set
            {
                connectionSuccess = value;
            }
        }

        internal int ExceptLength
        {
            get
            {
                return exceptLength;
            }
            set
            {
                exceptLength = value;
            }
        }

        internal int InviteLength
        {
            get
            {
                return inviteLength;
            }
            set
            {
                inviteLength = value;
            }
        }

        internal int QuietLength
        {
            get
            {
                return quietLength;
            }
            set
            {
                quietLength = value;
            }
        }

        internal int LineLength
        {
            get
            {
                return lineLength;
            }
            set
            {
                lineLength = value;
            }
        }

        internal string BanType
        {
            get { return bantype; }
            set { bantype = value; }
        }

        internal bool UseGlobalQuitMessage
        {
            get { return useGlobalQuitMessage; }
            set { useGlobalQuitMessage = value; }
        }

        internal string QuitMessage
        {
            get { return quitMessage; }
            set { quitMessage = value; }
        }

        internal LoginMethod LoginMethod
        {
            get { return loginMethod; }
            set { loginMethod = value; }
        }

        internal string LastQuitMessage
        {
            get
            {
                return lastQuitMessage;
            }
            set
            {
                lastQuitMessage = value;
            }
        }

        internal int DelayJoin
        {
            get
            {
                return delayJoin;
            }
            set
            {
                delayJoin = value;
            }
        }

        internal int DelayBetweenJoins
        {
            get
            {
                return delayBetweenJoins;
            }
            set
            {
                delayBetweenJoins = value;
            }
        }

        internal bool RegainNick
        {
            get { return regainnick; }
            set { regainnick = value; }
        }

        internal bool TrackAwayStatus
        {
            get { return trackAwayStatus; }
            set { trackAwayStatus = value; }
        }

        internal string ChannelModes
        {
            get
            {
                return channelModes;
            }
            set
            {
                channelModes = value;
            }
        }

        internal string NetworkLabel
        {
            get
            {
                return networkLabel;
            }
            set
            {
                networkLabel = value;
            }
        }

        internal DateTime ConnectedAt
        {
            get { return connectedAt; }
            set { connectedAt = value; }
        }

        internal DateTime DisconnectedAt => disconnectedAt;

        internal string ExternalIp
        {
            get { return externalIp; }
            set { externalIp = value; }
        }

        internal string ExternalHost
        {
            get { return externalHost; }
            set { externalHost = value; }
        }

        internal string HostTarget
        {
            get { return orghost; }
            set { orghost = value; }
        }

        internal bool UseNetworkLabel
        {
            get { return useNetworkLabel; }
            set { useNetworkLabel = value; }
        }

        internal bool IsReconnecting
        {
            get { return isReConnecting; }
            set { isReConnecting = value; }
        }

        internal bool IsRegistered
        {
            get { return isRegistered; }
            set { isRegistered = value; }
        }

        /// <summary>
        /// True from the time IsConnecting is set until registration completes.
        /// </summary>
        internal bool IsLoggingOn => isConnecting && !isRegistered;

        internal bool IsConnected
        {
            get { return isConnected; }
            set { isConnected = value; }
        }

        /// <summary>
        /// Also writes isConnecting2, so the two flags agree after any set through here. Connect
        /// and Disconnect write the fields directly.
        /// </summary>
        internal bool IsConnecting
        {
            get { return isConnecting; }
            set {
                isConnecting = value;
                isConnecting2 = value;
            }
        }

        internal int ModesLength
        {
            get
            {
                return modes;
            }
            set
            {
                modes = value;
            }
        }

        internal string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Delegates to TimeData.Uptime with the arguments "server" and the type number as text.
        /// </summary>
        internal string Uptime(int type) => TimeData.Uptime(this, new List<string> { "server", type.ToString() });

        internal List<string> RealChannelModesWithArgs
        {
            get { return realChannelModesWithArgs; }
        }

        internal List<string> RealChannelModesWithRequiredArgs
        {
            get { return realChannelModesWithRequiredArgs; }
        }

        internal string ReversePrefix
        {
            get { return reversePrefix; }
        }


        internal Dictionary<string, IRCv3.Batch> Batches
        {
            get
            {
                return batches;
            }
        }

        internal bool UseAutoCommands
        {
            get
            {
                return useAutoCommands;
            }
            set
            {
                useAutoCommands = value;
            }
        }

        internal bool TriggerOnConnect
        {
            get
            {
                return triggerOnConnect;
            }
            set
            {
                triggerOnConnect = value;
            }
        }

        internal bool TriggerChannelList
        {
            get
            {
                return triggerChannelList;
            }
            set
            {
                triggerChannelList = value;
            }
        }

        internal bool TlsSent
        {
            get
            {
                return tlsSent;
            }
            set
            {
                tlsSent = value;
            }
        }

        internal bool WhoSent
        {
            get { return whoSent; }
            set { whoSent = value; }
        }

        internal bool WhoisSent
        {
            get { return whoisSent; }
            set { whoisSent = value; }
        }

        internal bool WhoxSent
        {
            get { return whoxSent; }
            set { whoxSent = value; }
        }

        internal string StatusMsg
        {
            get
            {
                return statusMsg;
            }
            set
            {
                statusMsg = value;
            }
        }

        internal bool UserhostSent
        {
            get
            {
                return userhostSent;
            }
            set
            {
                userhostSent = value;
            }
        }

        internal bool WhoEnabled
        {
            get
            {
                return whoEnabled;
            }
            set
            {
                whoEnabled = value;
            }
        }

        internal bool HasAwayNotify
        {
            get
            {
                return hasAwayNotify;
            }
            set
            {
                hasAwayNotify = value;
            }
        }

        internal bool HasLabel
        {
            get { return hasLabel; }
            set { hasLabel = value; }
        }

        internal bool HasAway
        {
            get
            {
                return hasAway;
            }
            set
            {
                hasAway = value;
            }
        }

        internal bool HasIRCx
        {
            get { return hasIRCx; }
            set { hasIRCx = value; }
        }

        internal bool IRCxSent
        {
            get { return ircxSent; }
            set { ircxSent = value; }
        }

        internal bool HasSetName
        {
            get { return hasSetname; }
            set { hasSetname = value; }
        }

        internal bool UwhoSent
        {
            get { return uwhoSent; }
            set { uwhoSent = value; }
        }

        internal bool UctcpSent
        {
            get { return uctcpSent; }
            set { uctcpSent = value; }
        }

        internal bool NotifySent
        {
            get { return notifySent; }
            set { notifySent = value; }
        }

        internal bool Utf8Only
        {
            get
            {
                return utf8only;
            }
            set
            {
                utf8only = value;
            }
        }

        internal bool NotifyHideOffline
        {
            get { return notifyHideOffline; }
            set { notifyHideOffline = value; }
        }

        internal string XdccCmmand
        {
            get { return xdccCmmand; }
            set { xdccCmmand = value; }
        }

        /// <summary>
        /// Combines the override with the global option. With IrcCore.RegainNick true, 0 gives
        /// true, 1 gives true and -1 gives false. With it false, only 1 gives true. RegainNick's
        /// own setter can later override the result.
        /// </summary>
        internal int UseRegainNick
        {
            get { return useRegainNick; }
            set
            {
                useRegainNick = value;
                regainnick = (IrcCore.RegainNick && useRegainNick == 0) || useRegainNick == 1;
            }
        }

        /// <summary>
        /// Same rule as UseRegainNick, applied to IrcCore.TrackAway: 1 forces tracking on, -1
        /// forces it off, 0 follows the global option.
        /// </summary>
        internal int UseTrackAway
        {
            get
            {
                return useTrackAwayStatus;
            }
            set
            {
                useTrackAwayStatus = value;
                trackAwayStatus = (IrcCore.TrackAway && useTrackAwayStatus == 0) || (useTrackAwayStatus == 1);
            }
        }

        internal string Usermode
        {
            get { return usermode; }
            set { usermode = value; }
        }

        internal string SortedUserModes
        {
            // Sorts the user modes without regard to case: "oiwB" compares as b,i,o,w and returns
            // "Biow". Array.Sort is not stable, so the relative order of a letter and its
            // other-case twin (e.g. "O" and "o") is not fixed.
            get
            {
                char[] parts = UserModes.ToCharArray();
                Array.Sort(parts, (x, y) => Char.ToLower(x) - Char.ToLower(y));
                return new string(parts);
            }
        }

        internal bool HasTls
        {
            get
            {
                return hasTls;
            }
            set
            {
                hasTls = value;
            }
        }

        internal bool HasSasl
        {
            get
            {
                return hasSasl;
            }
            set
            {
                hasSasl = value;
            }
        }

        internal bool HasEchoMessage
        {
            get
            {
                return hasEchoMessage;
            }
            set
            {
                hasEchoMessage = value;
            }
        }

        /// <summary>
        /// All four must hold: echo-message was requested (RequestEchoMessage), the server said it
        /// supports it, it appears in the cap table, and that cap entry is enabled. The ContainsKey
        /// check stops the indexer from throwing on a missing key.
        /// </summary>
        internal bool UsingEchoMessage => (RequestEchoMessage && hasEchoMessage &&
                        CapsAvailable.ContainsKey("echo-message") &&
                        capsAvailable["echo-message"].Enabled);

        /// <summary>
        /// A per-server 1 forces the request, -1 suppresses it, and 0 follows
        /// ServerOptions.UseEchoMessage. UsingServerTime, UsingSts and UsingSaslError below apply
        /// the same rule to their own global options.
        /// </summary>
        internal bool RequestEchoMessage => ((useEchoMessage == 1 || (ServerOptions.UseEchoMessage && useEchoMessage == 0)));

        internal bool UsingServerTime => (useServerTime == 1 || (IrcCore.UseServerTime && useServerTime == 0));

        internal bool UsingSts => (useSts == 1 || (IRCv3.Sts.UseSts && useSts == 0));

        internal bool UsingSaslError => (useSaslError == 1 || (ServerOptions.DisconnectSasl && useSaslError == 0));

        internal bool HasBatch
        {
            get
            {
                return hasBatch;
            }
            set
            {
                hasBatch = value;
            }
        }

        /// <summary>
        /// Splits one mode change over several MODE lines, at most `modes` targets per line. With
        /// modes = 5, "+", "o", "#c" and seven targets, it sends "MODE #c +ooooo a b c d e" and
        /// then "MODE #c +oo f g". Each target adds one copy of mode to the flags and a leading
        /// space before its own name. An empty targets array sends nothing, and a modes value of 0
        /// or less sends one target per line.
        /// </summary>
        internal void SendModes(string plusOrMinus, string mode, string channel, string[] targets)
        {
            StringBuilder modeFlags = new StringBuilder();
            StringBuilder targetString = new StringBuilder();

            int sentModes = 0; // Current amount of modes parsed
            for (int i = 0; i < targets.Length; i++)
            {
                sentModes++; // Increment the amount of modes

                modeFlags.Append(mode);

                targetString.Append(' ');
                targetString.Append(targets[i]);

                if (sentModes >= modes) // Reached max modes
                {
                    // Sent with isMsg false, so no label tag is added, and with utf8 true.
                    SendRaw($@"MODE {channel} {plusOrMinus}{modeFlags}{targetString}", false, true);
                    modeFlags.Length = 0;
                    targetString.Length = 0;
                    sentModes = 0;
                }
            }
            if ((modeFlags.Length > 0) || (targetString.Length > 0)) // Send any pendings modes
            {
                SendRaw($@"MODE {channel} {plusOrMinus}{modeFlags}{targetString}", false, true);
            }
        }

        internal bool IsUsingTls
        {
            get { return isUsingTls; }
            set
            {
                isUsingTls = value;
            }
        }

        internal bool AcceptInvalidCert
        {
            get { return acceptInvalidCert; }
            set { acceptInvalidCert = value; }
        }

        internal bool CustomCert
        {
            get { return customCert; }
            set { customCert = value; }
        }

        internal string ClientCertificate
        {
            get { return clientCertificate; }
            set { clientCertificate = value; }
        }

        internal string ClientCertificatePassword
        {
            get { return clientCertificatePassword; }
            set { clientCertificatePassword = value; }
        }

        internal bool PrioritizeIpv6
        {
            get { return prioritizeIpv6; }
            set { prioritizeIpv6 = value; }
        }

        internal bool Ipv4
        {
            get { return ipv4; }
            set { ipv4 = value; }
        }

        internal bool Ipv6
        {
            get { return ipv6; }
            set { ipv6 = value; }
        }

        internal bool CustomProxy
        {
            get { return customProxy; }
            set { customProxy = value; }
        }

        internal string ProxyHostname
        {
            get { return proxyHostname; }
            set { proxyHostname = value; }
        }

        internal string ProxyUsername
        {
            get { return proxyUsername; }
            set { proxyUsername = value; }
        }

        internal string ProxyPassword
        {
            get { return proxyPassword; }
            set { proxyPassword = value; }
        }

        internal int ProxyPort
        {
            get { return proxyPort; }
            set { proxyPort = value; }
        }

        internal ProxyType ProxyProtocol
        {
            get { return proxyProtocol; }
            set { proxyProtocol = value; }
        }

        internal int UseProxy
        {
            get { return useProxy; }
            set { useProxy = value; }
        }

        internal Dictionary<string, OnlineItem> NotifyCache => notifyCache;

        internal CsList IsOnNicks => isOnNicks;

        internal CsList LastIsOnNicks => lastIsOnNicks;

        internal int SslProtocol
        {
            get
            {
                return sslProtocol;
            }
            set
            {
                sslProtocol = value;
            }
        }

        internal ServerDebug Debug
        {
            get { return debug; }
            set { debug = value; }
        }

        internal bool SkipJoin
        {
            get { return skipJoin; }
            set { skipJoin = value; }
        }

        internal string OrgNetwork
        {
            get { return orgNetwork; }
            set { orgNetwork = value; }
        }

        internal string NetworkFromServer
        {
            get { return networkFromServer; }
            set { networkFromServer = value; }
        }

        internal bool UseWatch
        {
            get { return useWatch; }
            set { useWatch = value; }
        }

        internal bool UseMonitor
        {
            get { return useMonitor; }
            set { useMonitor = value; }
        }

        internal bool UseIson
        {
            get { return useIson; }
            set { useIson = value; }
        }

        internal DateTime NotifyCheck
        {
            get { return notifycheck; }
            set { notifycheck = value; }
        }

        internal DateTime LastSync
        {
            get { return lastSync; }
            set { lastSync = value; }
        }

        internal bool SentCommands
        {
            get { return sentCommands; }
            set { sentCommands = value; }
        }

        internal bool SentJoinChannels
        {
            get
            {
                return sentJoinChannels;
            }
            set
            {
                sentJoinChannels = value;
            }
        }

        internal bool UseNamesx
        {
            get { return useNamesx; }
            set { useNamesx = value; }
        }

        internal bool UseWhox
        {
            get { return useWhox; }
            set { useWhox = value; }
        }

        internal bool IsOperator
        {
            get { return isOperator; }
            set { isOperator = value; }
        }

        internal string UserModes
        {
            get { return userModes; }
            set { userModes = value; }
        }

        internal string Elist
        {
            get { return elist; }
            set { elist = value; }
        }

        internal AddressFamily AddressFamily
        {
            get { return addressFamily; }
            set { addressFamily = value; }
        }

        internal bool RecieveList
        {
            get { return recieveList; }
            set { recieveList = value; }
        }

        internal bool BlockList
        {
            get { return blockList; }
            set { blockList = value; }
        }

        internal Collection<string> NickList => nickList;

        internal string Ident
        {
            get
            {
                // Falls back to the configured user nick when our own nick is not yet in the user
                // table or its ident is still empty.
                return users.ContainsKey(nick) ? (string.IsNullOrEmpty(users[nick].Ident) ? userNick : users[nick].Ident) : userNick;
            }
        }

        internal string UserHost
        {
            get
            {
                // Same fallback pattern as Ident, using the machine-wide external host from
                // Sysinfo when our own user record has no host.
                return users.ContainsKey(nick) ? (string.IsNullOrEmpty(users[nick].Host) ? Sysinfo.ExternalHost : users[nick].Host) : Sysinfo.ExternalHost;
            }
        }

        internal string ConnectString
        {
            get { return connectString; }
            set { connectString = value; }
        }

        internal bool SslConnected
        {
            get { return sslConnected; }
            set { sslConnected = value; }
        }

        internal SafeDictionary<string, Channel.Channel> Channels => channels;

        internal SafeDictionary<string, User> Users => users;

        internal List<string> AutoCommands => autoCommands;

        internal List<NetworkChannel> AutoChannels => autoChannels;

        internal List<NetworkServer> Servers => servers;

        internal string Password
        {
            get { return password; }
            set { password = value; }
        }

        internal string PerServerPassword
        {
            get
            {
                return perServerPassword;
            }
            set
            {
                perServerPassword = value;
            }
        }

        internal string LoginPassword
        {
            get { return loginPassword; }
            set { loginPassword = value; }
        }

        internal string LoginUsername
        {
            get { return loginUsername; }
            set { loginUsername = value; }
        }

        internal bool IsConnecting2
        {
            get { return isConnecting2; }
            set { isConnecting2 = value; }
        }

        internal bool ExipFetched
        {
            get { return exipFetched; }
            set { exipFetched = value; }
        }

        internal int Retrys
        {
            get { return retrys; }
            set { retrys = value; }
        }

        internal int PingTime
        {
            get { return pingTime; }
            set { pingTime = value; }
        }

        internal DateTime PingSent
        {
            get { return pingSent; }
            set { pingSent = value; }
        }

        internal DateTime PongRec
        {
            get { return pongRec; }
            set { pongRec = value; }
        }

        internal int LagCheckInt
        {
            get { return lagCheckInt; }
            set { lagCheckInt = value; }
        }

        internal bool IsQutting
        {
            get { return isQutting; }
            set { isQutting = value; }
        }

        /// <summary>
        /// Another name for Port; both read and write the same field.
        /// </summary>
        internal int HostPort
        {
            get { return port; }
            set { port = value; }
        }

        internal string HostFromServ
        {
            // Prefers the host name the server reported and falls back to the configured host, so
            // it never returns empty while host is set.
            get
            {
                if (!string.IsNullOrEmpty(hostFromServ))
                    return hostFromServ;

                return host;
            }
            set { hostFromServ = value; }
        }

        /// <summary>
        /// Empty unless the connection is connecting, connected or registered, so a window showing
        /// it goes blank while idle.
        /// </summary>
        internal string HostFromServConnected => (!IsConnected && !IsConnecting && !IsRegistered) ? string.Empty : HostFromServ;

        /// <summary>
        /// WinForms timers, so their Tick handlers run on the UI thread. Disconnect stops and
        /// disposes both.
        /// </summary>
        internal Timer JoinTimer
        {
            get { return joinTimer; }
            set { joinTimer = value; }
        }

        internal Timer JoinTimerChannelList
        {
            get { return joinTimerChannelList; }
            set { joinTimerChannelList = value; }
        }

        internal bool RegainNickSent
        {
            get { return regainnickSent; }
            set { regainnickSent = value; }
        }

        /// <summary>
        /// Synchronized queue filled by SendRaw2. Disconnect empties it.
        /// </summary>
        internal Queue Outgoing => outgoing;

        internal Queue IncomingRaw => incomingRaw;

        internal bool HasSentPing
        {
            get { return hasSentPing; }
            set { hasSentPing = value; }
        }

        internal int Ipindex
        {
            get { return ipindex; }
            set { ipindex = value; }
        }

        internal int ServerIndex
        {
            get { return serverIndex; }
            set { serverIndex = value; }
        }

        internal int PortIndex
        {
            get { return portIndex; }
            set { portIndex = value; }
        }

        internal int NickIndex
        {
            get { return nickIndex; }
            set { nickIndex = value; }
        }

        internal bool CapSent
        {
            get
            {
                return capSent;
            }
            set
            {
                capSent = value;
            }
        }

        internal bool CapListSent
        {
            get { return capListSent; }
            set { capListSent = value; }
        }

        internal bool ChallengeSent
        {
            get { return challengeSent; }
            set { challengeSent = value; }
        }

        internal IRCv3.Sasl.SaslMechanism SaslMechanism { get; set; }

        internal string SaslScram { get; set; }

        internal bool SaslSent
        {
            get { return saslSent; }
            set { saslSent = value; }
        }

        internal bool IsSaslAuthed
        {
            get
            {
                return isSaslAuthed;
            }
            set
            {
                isSaslAuthed = value;
            }
        }

        internal List<UserHostStruct> Userhosts => userhosts;

        internal List<QueueItem> QueueIncoming => queueIncoming;

        internal List<QueueItem> QueueOutgoing => queueOutgoing;

        internal bool ValidRemoteCert
        {
            get
            {
                return validRemoteCert;
            }
            set
            {
                validRemoteCert = value;
            }
        }

        /// <summary>
        /// Null whenever no ConnectThread exists, for example before Connect or after Disconnect.
        /// </summary>
        internal System.Security.Cryptography.X509Certificates.X509Certificate X509Certificate => connectThread == null ? null : connectThread.X509Certificate;

        internal SafeList<IrcCore.RawlogLine> RawlogBuffer => rawlogBuffer;
        #endregion

        #region Property Helpers
        /// <summary>
        /// Searches the channels in dictionary order under the channel lock and returns the first
        /// membership that matches. Otherwise it wraps either the known global user or a new User
        /// for text in a placeholder channel with an empty name. It never returns null, so callers
        /// must check the channel name to tell the cases apart.
        /// </summary>
        internal Channel.ChannelUser FindUser(string text)
        {
            lock (Channels.SyncRoot)
            {
                foreach (Channel.Channel channel in channels.Values)
                {
                    if (channel.Users.ContainsKey(text))
                        return channel.Users[text];
                }
            }

            return users.ContainsKey(text) ? 
                        new Channel.ChannelUser(users[text], new Channel.Channel(this, string.Empty, string.Empty)) : 
                        new Channel.ChannelUser(new User(text, this), new Channel.Channel(this, string.Empty, string.Empty));
        }

        /// <summary>
        /// Returns a snapshot list built under the lock. Callers can iterate it while other threads
        /// change the table, but later additions are not reflected.
        /// </summary>
        internal List<Channel.Channel> GetChannels
        {
            get
            {
                lock (channels.SyncRoot)
                {
                    List<Channel.Channel> ret = new List<Channel.Channel>();
                    foreach (Channel.Channel channel in channels.Values)
                    {
                        ret.Add(channel);
                    }
                    return ret;
                }
            }
        }

        /// <summary>
        /// Snapshot of the user table, taken under its lock like GetChannels.
        /// </summary>
        internal List<User> GetUsers
        {
            get
            {
                lock (users.SyncRoot)
                {
                    List<User> ret = new List<User>();
                    foreach (User user in users.Values)
                    {
                        ret.Add(user);
                    }
                    return ret;
                }
            }
        }
        #endregion
        #region Public methods
        internal bool SendRaw(string data, bool isMsg = false, bool utf8 = true)
        {
            if (isMsg)
            {
                IrcCore.LabelId++;
                if (IrcCore.LabelId > 9999)
                {
                    IrcCore.LabelId = 1;
                }
                if (HasLabel)
                {
                    string labelId = IrcCore.LabelId.ToString().PadLeft(4, '0');
                    if (!labels.Contains(labelId))
                        labels.Add(labelId);
                    data = "@label=" + labelId + " " + data;
                }
            }
            // Script parsing runs only when the global Scripting.ParseLine switch is on, and
            // SendRaw2 checks that switch again.
            return SendRaw2(data, Scripting.Scripting.ParseLine, utf8);
        }

        /// <summary>
        /// Writes bytes straight to the connection thread, skipping hooks, scripts and the outgoing
        /// queue. Returns false when neither connected nor connecting, or when no thread exists.
        /// </summary>
        internal bool SendRawData(byte[] data)
        {
            if (!isConnected && !isConnecting || connectThread == null)
                return false;

            connectThread.WriteRawBytes(data);

            return true;
        }

        /// <summary>
        /// Injects a line as though the server had sent it, raising OnReadLine with the final flag
        /// true. The second text is the line's UTF-8 bytes, each widened to one char, the same form
        /// CallbackOnReadLine builds. Returns false when there is no connection thread or no
        /// OnReadLine subscriber.
        /// </summary>
        internal bool SendFakeRaw(string data)
        {
            if ((isConnected || isConnecting) && connectThread != null)
            {
                if (OnReadLine != null)
                {
                    byte[] recievedData = Encoding.UTF8.GetBytes(data);
                    StringBuilder recievedText = new StringBuilder();

                    for (int i = 0; i < recievedData.Length; i++)
                        recievedText.Append((char)recievedData[i]);

                    OnReadLine.Invoke(this, new Core.ServerEventArgs.ReadLineEventArgs(this, data, recievedText.ToString(), true));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Paces JOINs: each timer tick sends one queued channel, and the timer stops once the
        /// queue is empty. Calls with "#a", "#b" and "#a" queue two entries, send "JOIN #a" on the
        /// first tick and "JOIN #b" on the second. The timer is created once and reused. Each call
        /// resets its interval, which the WinForms timer rejects below 1.
        /// </summary>
        internal void ChannelJoinQueue(int interval, string channel)
        {
            if (!channelJoinQueue.Contains(channel))
                channelJoinQueue.Enqueue(channel);

            if (joinTimerChannelList == null)
            {
                joinTimerChannelList = new Timer();
                joinTimerChannelList.Tick += (a, b) =>
                {
                    if (channelJoinQueue.Count > 0)
                    {
                        string nextChannel = channelJoinQueue.Dequeue();
                        SendRaw("JOIN " + nextChannel, false, true);
                    }

                    if (channelJoinQueue.Count == 0)
                    {
                        joinTimerChannelList.Stop();
                    }
                };
            }

            joinTimerChannelList.Interval = interval;
            // Turns the timer on only while there is work, so a call whose channel was already
            // queued still restarts pacing at the new interval.
            joinTimerChannelList.Enabled = channelJoinQueue.Count > 0;
        }

        internal void Disconnect()
        {
            Disconnect(false);
        }

        /// <summary>
        /// Returns at once if already connected. Otherwise it copies host, a random port from the
        /// entry's port range and the SSL/TLS choice from servers[serverIndex] when that index is
        /// valid. SSL is chosen by the entry's flag or a Ports string starting with "+". TLS is
        /// chosen only when SSL is not, by its flag or a leading "*". Sts.SetPort runs after this
        /// choice and may change it before the thread starts.
        /// </summary>
        internal void Connect()
        {
            if (isConnected)
                return;

            IrcCore.WriteLine(this, "Connect called");
            if (servers.Count > 0 && serverIndex < servers.Count)
            {
                orghost = servers[serverIndex].Hostname;
                host = servers[serverIndex].Hostname;
                // Random.Next's upper bound is exclusive, so any index from 0 to Count-1 can be
                // chosen. An empty range falls back to the default port.
                port = servers[serverIndex].PortRange.Count > 0 ?
                        servers[serverIndex].PortRange[TextNumbers.Randgen.Next(0, servers[serverIndex].PortRange.Count)] :
                        ServerOptions.DefaultPortInt;
                orgPort = port;
                isUsingSsl = servers[serverIndex].Ssl || servers[serverIndex].Ports.StartsWith("+", StringComparison.Ordinal);
                isUsingTls = !isUsingSsl && (servers[serverIndex].Tls || servers[serverIndex].Ports.StartsWith("*", StringComparison.Ordinal));
                perServerPassword = servers[serverIndex].Password;
            }

            IRCv3.Sts.SetPort(this, true);
            idleTime = DateTime.UtcNow;
            // Only isConnecting2 is raised here; isConnecting is left for the connection thread or
            // other callers to set.
            isConnecting2 = true;
            connectThread = new ConnectThread(this);
            connectThread.Start();
            IrcCore.WriteLine(this, "Connect called and working");
        }

        internal void Dispose()
        {
            Dispose(true);
        }

        internal void SendForcedRaw(string data)
        {
            if ((isConnected || isConnecting) && connectThread != null)
            {
                connectThread.WriteRaw(data);
            }
        }

        /// <summary>
        /// Tears the session down and puts every per-session field back to its starting value. With
        /// isreconnect false, the server, port and IP indices and the retry count are zeroed, the
        /// retry timer is disposed, and the method ends. With true, those are kept, retrys is
        /// increased, OnReconnect fires and Retry schedules a new Connect.
        /// </summary>
        internal void Disconnect(bool isreconnect)
        {
            IRCv3.Sts.UpdateStsOnDisconnect(orghost);
            if (Identd.Identd.OnlyWhileConnecting)
                Identd.Identd.Stop();
            // Any exception from stopping channel timers is swallowed so the rest of the teardown
            // still runs.
            try
            {
                foreach (Channel.Channel channel in channels.Values)
                    channel.StopAllTimers();
            }
            catch (Exception) {

            }
            IrcCore.WriteLine(this, "Disconnect called " + isreconnect);

            // Captured before the flags below are cleared, because OnDisconnect is raised only for
            // a connection that was active. A second Disconnect on an idle server therefore raises
            // no event.
            bool wasConnected = isConnecting || isConnected || isReConnecting;
            IrcCore.WriteLine(this, "Disconnect step0 done");

            outgoing.Clear();
            IrcCore.WriteLine(this, "Disconnect step1 done");

            IrcCore.WriteLine(this, "Disconnect step2 done");

            // Close our socket and do other end of connection cleanup
            if (connectThread != null)
            {
                // Dropping the reference makes SendRaw2, SendRawData and SendForcedRaw refuse to
                // queue or write until Connect creates a new thread.
                connectThread.Stop();
                connectThread = null;
            }
            IrcCore.WriteLine(this, "Disconnect step3 done");

            if (joinTimer != null)
            {
                joinTimer.Stop();
                joinTimer.Dispose();
                joinTimer = null;
            }

            if (joinTimerChannelList != null)
            {
                joinTimerChannelList.Stop();
                joinTimerChannelList.Dispose();
                joinTimerChannelList = null;
            }

            // Auto-join channels are dropped only once the auto commands have been sent for this
            // session.
            if (sentCommands)
                AutoChannels.Clear();

            isConnected = false;
            isConnecting = false;
            isConnecting2 = false;
            isRegistered = false;
            sentCommands = false;
            nickIndex = 0;
            exipFetched = false;
            capSent = false;
            capListSent = false;
            regainnickSent = false;
            challengeSent = false;
            blockList = false;
            recieveList = false;
            lag = new TimeSpan(0);
            skipJoin = false;

            incomingRaw.Clear();
            outgoing.Clear();
            channels.Clear();
            users.Clear();
            realChannelModesWithArgs.Clear();
            realChannelModesWithRequiredArgs.Clear();
            labels.Clear();
            notifyCache.Clear();
            isOnNicks.Clear();
            lastIsOnNicks.Clear();

            hasSentPing = false;

            // These values match the field initializers, so a reconnect starts from the same
            // protocol defaults as a new Server.
            channelPrefix = "#&";
            prefix = "@%+";
            prefixChars = "ohv";
            botMode = string.Empty;

            channelModes = string.Empty;
            userModes = string.Empty;
            isOperator = false;
            useNamesx = false;
            useWhox = false;
            topicLength = 150;
            banLength = 45;
            exceptLength = 45;
            inviteLength = 45;
            quietLength = 0;
            lineLength = 512;
            useWatch = false;
            useMonitor = false;
            useIson = true;
            modes = 5;
            away = false;
            awaymsg = string.Empty;
            elist = string.Empty;
            userhosts.Clear();
            queueIncoming.Clear();
            queueOutgoing.Clear();

            hasTls = false;
            hasSasl = false;
            hasEchoMessage = false;
            hasBatch = false;
            sslConnected = false;
            tlsSent = false;
            saslSent = false;
            uwhoSent = false;
            uctcpSent = false;
            notifySent = false;
            notifyHideOffline = false;
            whoSent = false;
            whoisSent = false;
            whoxSent = false;
            userhostSent = false;
            isSaslAuthed = false;
            batches.Clear();
            whoEnabled = true;
            hasAwayNotify = false;
            statusMsg = string.Empty;
            hasLabel = false;
            hasSetname = false;

            idleTime = DateTime.UtcNow;

            capsRequested.Clear();

            capsAvailable.Clear();
            serverVariables.Clear();

            showFavoritelist = true;
            sentNotifyCommands.Clear();

            maxtargets = 1;

            SaslMechanism = null;
            SaslScram = string.Empty;
            isQutting = false;
            LocalPort = 0;
            validRemoteCert = false;

            channelJoinQueue.Clear();

            hasAway = true;

            hasIRCx = false;
            ircxSent = false;
            utf8only = false;

            // A deliberate disconnect forgets where in the server, port and IP lists the retries
            // had reached, so the next Connect starts from the first entry.
            if (!isreconnect)
            {
                retrys = 0;
                isReConnecting = false;
                serverIndex = 0;
                portIndex = 0;
                ipindex = 0;
                timer?.Dispose();
            }

            // Raised after the state reset above, so handlers see an empty channel table and
            // cleared flags.
            if (wasConnected)
                OnDisconnect?.Invoke(this, EventArgs.Empty);

            connectionSuccess = false;
            hostFromServ = string.Empty;
            IrcCore.WriteLine(this, "Disconnect step4 done");
            disconnectedAt = DateTime.UtcNow;

            if (!isreconnect) // Not reconnecting . Do not retry
            {
                IrcCore.WriteLine(this, "isreconnect = false, exiting");
                return;
            }

            // Counts this attempt before listeners are told, so OnReconnect handlers see the
            // updated count.
            retrys++;
            OnReconnect?.Invoke(this, EventArgs.Empty);

            Retry();
        }

        /// <summary>
        /// Each Callback* method returns at once when nobody is subscribed, so the log line appears
        /// only when the event is actually raised.
        /// </summary>
        internal void CallbackOnConnected()
        {
            if (OnConnected == null) return;
            IrcCore.WriteLine(this, "OnConnected called");
            OnConnected(this, EventArgs.Empty);
        }

        internal void CallbackOnLookingUp()
        {
            if (OnLookingUp == null) return;
            IrcCore.WriteLine(this, "OnLookingUp called");
            OnLookingUp(this, EventArgs.Empty);
        }

        internal void CallbackOnConnecting()
        {
            if (OnConnecting == null) return;
            IrcCore.WriteLine(this, "OnConnecting called");
            OnConnecting(this, EventArgs.Empty);
        }

        /// <summary>
        /// First lets OnBeforeWriteLine handlers rewrite the line or stop it: any EatData other
        /// than EatNone returns false at once. Then, if enabled, it runs the script parser and
        /// enqueues the result when a connection thread exists. When parseLine is true it then
        /// drains queueOutgoing. The return value says only whether this line was enqueued, not
        /// whether it reached the socket.
        /// </summary>
        internal bool SendRaw2(string data, bool parseLine, bool utf8)
        {
            if (OnBeforeWriteLine != null)
            {
                IrcCore.StringDataArgs dataArgs = new IrcCore.StringDataArgs(this, data, EatData.EatNone);
                OnBeforeWriteLine(dataArgs);
                if (dataArgs.EatData != EatData.EatNone)
                    return false;

                data = dataArgs.Data;
            }

            string parsedData = data;

            // We dont call IrcCore.ParseLine here as we require a return value from the main thread
            if (parseLine && Scripting.Scripting.ParseLine)
            {
                // Invoke blocks this thread until the main form runs the delegate, which yields
                // the parser's returned string. Calling it from the UI thread runs the delegate
                // directly.
                parsedData = (string)Options.Options.MainForm.Invoke(new CallBackDelegate(delegate ()
                {
                    // The second argument is the encoded bytes, each widened to one char. With
                    // utf8, "é" becomes the two chars U+00C3 U+00A9. Otherwise Encode32 supplies
                    // the bytes.
                    byte[] buffer = utf8 ? Encoding.UTF8.GetBytes(data) : Utils.Strings.Encode32(data);
                    StringBuilder dataText = new StringBuilder();

                    for (int i = 0; i < buffer.Length; i++)
                        dataText.Append((char)buffer[i]);

                    return Client.Events.OnParseLine.IRCCore_OnParseLine(data, dataText.ToString(), false, ref utf8, this);
                }));
            }

            bool success = false;
            if (isConnected || isConnecting)
            {
                if (connectThread != null)
                {
                    outgoing.Enqueue(parsedData);
                    success = true;
                }
            }

            // Lines that scripts deferred into queueOutgoing are sent only after a parsed send, so
            // nested sends go out after the current line.
            if (parseLine)
                ProccessOutgoing();

            return success;
        }

        /// <summary>
        /// Decodes a received line, hands it to plugins and the script parser, and raises
        /// OnReadLine. Decoding uses Strings.DecodeString when the utf8 flag is off or
        /// UseUtf8Fallback2 is on. Otherwise a UTF-8 server encoding tries strict UTF-8 and then
        /// Encoding.Default, and any other encoding tries UTF-8, then the server encoding, then the
        /// default, but only when UseUtf8Fallback is on. When decoding falls back, utf8 is set to
        /// false and passed by ref to the parser.
        /// </summary>
        internal void CallbackOnReadLine(byte[] buffer, bool parseLine, bool utf8)
        {
            IrcCore.RawDataArgs rawDataArgs = new IrcCore.RawDataArgs(this, buffer);
            OnRawReadLine?.Invoke(this, rawDataArgs);
            if (OnReadLine == null) return;
            // Subscribers to OnRawReadLine may replace the bytes; a null or empty result ends
            // processing without OnReadLine or draining the incoming queue.
            if (rawDataArgs.Bytes == null || rawDataArgs.Bytes.Length == 0) return;

            string line;

            if (IrcCore.UseUtf8Fallback2 || !utf8)
            {
                line = Strings.DecodeString(rawDataArgs.Bytes);
            }
            else
            {
                if (Encoding.CodePage == Encoding.UTF8.CodePage)
                {
                    try
                    {
                        line = IrcCore.Utf8Encoding.GetString(rawDataArgs.Bytes);
                    }
                    catch (DecoderFallbackException)
                    {
                        utf8 = false;
                        line = Encoding.Default.GetString(rawDataArgs.Bytes);
                    }
                }
                else
                {
                    if (IrcCore.UseUtf8Fallback)
                    {
                        try
                        {
                            line = IrcCore.Utf8Encoding.GetString(rawDataArgs.Bytes);
                        }
                        catch (DecoderFallbackException)
                        {
                            utf8 = false;
                            try
                            {
                                line = Encoding.GetString(rawDataArgs.Bytes);
                            }
                            catch (DecoderFallbackException)
                            {
                                line = Encoding.Default.GetString(rawDataArgs.Bytes);
                            }
                        }
                    }
                    else
                        line = Encoding.GetString(rawDataArgs.Bytes);
                }
            }

            // Built from the original buffer, not from bytes a raw handler may have replaced, with
            // each byte widened to one char as in SendRaw2.
            StringBuilder dataText = new StringBuilder();
            for (int i = 0; i < buffer.Length; i++)
                dataText.Append((char)buffer[i]);

            // A line that decodes to empty raises no events, yet deferred incoming items are still
            // drained below when parseLine is set.
            if (!string.IsNullOrEmpty(line))
            {
                IrcCore.StringDataArgs dataArgs = new IrcCore.StringDataArgs(this, line, EatData.EatNone);
                // Plugins may rewrite the decoded text through dataArgs.Data before scripts see
                // it.
                Plugins.PluginControl.PluginHostv2.SendStringDataReceived(dataArgs);
                line = dataArgs.Data;

                // Send this raw off to the main forms parsing methods
                if (parseLine && Scripting.Scripting.ParseLine)
                {
                    line = (string)Options.Options.MainForm.Invoke(new Action(() =>
                    {
                        return Client.Events.OnParseLine.IRCCore_OnParseLine(line, dataText.ToString(), true, ref utf8, this);
                    }));
                }

                OnReadLine(this, new Core.ServerEventArgs.ReadLineEventArgs(this, line, dataText.ToString(), false));
            }

            if (!parseLine) return;

            ProccessIncoming();
        }

        internal void CallBackBeforeWriteBytes(IrcCore.RawDataArgs e)
        {
            Plugins.PluginControl.PluginHostv2.SendRawBytesSent(e);
        }

        /// <summary>
        /// Upgrades the existing connection to TLS. Any exception, including a missing connection
        /// thread, is logged with a "STARTTLS:" prefix and not rethrown.
        /// </summary>
        internal void ConnectSsl()
        {
            try
            {
                connectThread.ConnectSsl();
            }
            catch (Exception e)
            {
                IrcCore.WriteLine(this, "STARTTLS: " + e.Message);
            }
        }

        /// <summary>
        /// Drains deferred incoming lines oldest first. Each item is removed before it is
        /// processed, so the nested ProccessIncoming reached through CallbackOnReadLine sees only
        /// the remaining items. The text is always turned back into UTF-8 bytes, and the item's
        /// Utf8 flag only picks the decoding path.
        /// </summary>
        internal void ProccessIncoming()
        {
            while (queueIncoming.Count > 0)
            {
                QueueItem item = queueIncoming[0];
                string text = item.Text;
                bool parseLine = item.ParseLine;
                bool utf8 = item.Utf8;
                queueIncoming.RemoveAt(0);
                CallbackOnReadLine(Encoding.UTF8.GetBytes(text), parseLine, utf8);
            }
        }

        /// <summary>
        /// Drains deferred outgoing lines oldest first through SendRaw2 with each item's own flags.
        /// Removing before sending keeps a nested drain from sending an item twice.
        /// </summary>
        internal void ProccessOutgoing()
        {
            while (queueOutgoing.Count > 0)
            {
                QueueItem item = queueOutgoing[0];
                string text = item.Text;
                bool parseLine = item.ParseLine;
                bool utf8 = item.Utf8;
                queueOutgoing.RemoveAt(0);
                SendRaw2(text, parseLine, utf8);
            }
        }

        internal void CallbackOnWriteLine(string data)
        {
            if (OnWriteLine != null)
                OnWriteLine(this, new Core.ServerEventArgs.WriteLineEventArgs(this, data));
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Disconnects without reconnecting and disposes the retry timer.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            Disconnect();
            if (connectThread != null)
                connectThread.Dispose();
            timer?.Dispose();
        }

        /// <summary>
        /// Callback of the one-shot threading timer, so it runs on a thread-pool thread rather than
        /// the UI thread. The timer is disposed before Connect, and Connect returns at once if a
        /// connection is already up.
        /// </summary>
        private void RetryConnect(object state)
        {
            timer?.Dispose();
            Connect();
        }

        /// <summary>
        /// Replaces any pending retry with a new one-shot timer. AutoRetryTime is in seconds, so 30
        /// gives a 30000 ms due time. A period of -1 means the timer fires once and does not
        /// repeat.
        /// </summary>
        private void Retry()
        {
            timer?.Dispose();
            IrcCore.WriteLine(this, "Queueing reconnect in " + IrcCore.AutoRetryTime + " seconds");
            timer = new System.Threading.Timer(RetryConnect, null, IrcCore.AutoRetryTime * 1000, -1);
        }
        #endregion
        #region CallBack Delegates
        private delegate string CallBackDelegate();
        /// <summary>
        /// This Action returns a string and hides System.Action inside this class.
        /// CallbackOnReadLine's Invoke therefore gets the parser's result back to cast.
        /// </summary>
        private delegate string Action();
        #endregion

        /// <summary>
        /// Pending USERHOST-style request, kept in the userhosts list that Disconnect clears.
        /// </summary>
        internal struct UserHostStruct
        {
            internal string Nick;
            internal string Command;
            internal string Parameters;
            internal bool Quiet;
        }

        #region Date her
        /// <summary>
        /// Deferred line stored with the parseLine and utf8 flags it is later replayed with by
        /// ProccessIncoming or ProccessOutgoing.
        /// </summary>
        internal struct QueueItem
        {
            internal bool ParseLine;
            internal string Text;
            internal bool Utf8;
        }

        /// <summary>
        /// Handlers receive the mutable argument object; SendRaw2 reads its Data and EatData after
        /// they return.
        /// </summary>
        internal delegate void BeforeWriteLine(IrcCore.StringDataArgs e);

        private string lastQuitMessage;
        private int delayJoin;
        private int delayBetweenJoins;
        /// <summary>
        /// Written together with isConnecting by IsConnecting's setter, but Connect raises only
        /// this one.
        /// </summary>
        private bool isConnecting2;
        private bool isQutting;
        private bool isReConnecting;
        private bool isRegistered;
        private bool isUsingSsl;
        private bool exipFetched;
        private TimeSpan lag;
        private DateTime pingSent = new DateTime(0L);
        private DateTime pongRec = new DateTime(0L);
        private int retrys;
        /// <summary>
        /// One-shot reconnect timer created by Retry and disposed by RetryConnect, Dispose and
        /// non-reconnect Disconnect.
        /// </summary>
        private System.Threading.Timer timer;
        private Timer joinTimer;
        private Timer joinTimerChannelList;
        private string name; // Window/Connection Identifier
        private bool regainnickSent;
        private int nickIndex;
        private bool isOperator;
        /// <summary>
        /// Index fields are kept across reconnect Disconnects and zeroed otherwise; Connect reads
        /// serverIndex to choose the entry.
        /// </summary>
        private int ipindex;
        private int serverIndex;
        private int portIndex;
        private bool useNamesx;
        private bool useUhnames;
        private bool useWhox;
        private bool sentCommands;
        private bool sentJoinChannels;
        private int quietLength;
        private bool useWatch;
        private bool useMonitor;
        private bool away;
        private string awaymsg;
        private DateTime awaytime;
        private bool connectionSuccess;
        private bool challengeSent;
        private bool capSent;
        private bool capListSent;
        private bool saslSent;
        private bool isSaslAuthed;
        private bool blockList; // Simply do not send the command and reply with numeric
        private bool recieveList; // Send the command but block the work required to dynamically do it
        private bool skipJoin;
        private bool prioritizeIpv6;
        private bool customProxy;
        private string proxyHostname;
        private string proxyUsername;
        private string proxyPassword;
        private bool acceptInvalidCert;
        private bool customCert;
        private string clientCertificate = string.Empty;
        private string clientCertificatePassword = string.Empty;
        private bool useNetworkLabel;
        private bool isUsingTls = false;
        private LoginMethod loginMethod = LoginMethod.None;
        private bool hasTls;
        private bool hasSasl;
        private bool hasEchoMessage;
        private bool hasBatch;
        private DateTime lastSync;
        private bool sslConnected;
        private bool tlsSent;
        private bool whoSent;
        private bool whoisSent;
        private bool whoxSent;
        private bool userhostSent;
        private bool uwhoSent;
        private bool uctcpSent;
        private bool notifySent;
        private bool notifyHideOffline;
        private int useProxy;
        private bool hasAwayNotify;
        private bool hasLabel;
        private bool hasSetname;
        private int useRegainNick;
        private int localPort;
        private bool validRemoteCert;
        private bool successfulConnection;
        private bool hasIRCx;
        private bool ircxSent;
        private int useTrackAwayStatus;
        private bool utf8only;
        #endregion
    }
}
