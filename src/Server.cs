/*
 * Holds the state of one IRC server connection: its settings, status flags, timing values,
 * channels and two synchronized line queues. Connect starts a new ConnectThread for the host and
 * port, and SendRaw only queues lines on Outgoing while a connect thread exists and the connection
 * is connecting or connected. The constructor subscribes ServerOnReadLine to its own OnReadLine,
 * so each line raised through CallbackOnReadLine or SendFakeRaw first goes through built-in
 * handling of 001, PING, PONG and ERROR. Disconnect clears both queues, stops and drops both
 * threads, resets the flags and raises OnDisconnect only if a connection was active. Retry waits
 * AutoRetryDel seconds on a background thread and then calls Connect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;
using ZensaLix.GUI;

namespace ZensaLix {
    public class Server : AdiIRCAPI.IServer, IDisposable {
        /// <summary>
        /// Subscribing here puts ServerOnReadLine ahead of any handler added later, so
        /// registration, PONG replies and lag are updated before other subscribers see the line.
        /// </summary>
        public Server(string window) {
            Window = window;
            OnReadLine += ServerOnReadLine;
        }

        #region Custom
        public string Ident {
            get { return ident; }
            set { ident = value; }
        }

        public string ConnectString {
            get { return connectString; }
            set { connectString = value; }
        }

        public Dictionary<string, ChannelControl> Channels {
            get { return channels; }
        }

        public string Window {
            get { return window; }
            set { window = value; }
        }

        public Collection<string> AutoCommands {
            get { return autoCommands; }
        }

        public Collection<string> AutoChannels {
            get { return autoChannels; }
        }

        public string Password {
            get { return password; }
            set { password = value; }
        }

        public bool IsConnected {
            get { return isConnected; }
            set { isConnected = value; }
        }

        public bool IsConnecting {
            get { return isConnecting; }
            set { isConnecting = value; }
        }

        public bool IsReconnecting {
            get { return isReConnecting; }
            set { isReConnecting = value; }
        }

        public bool IsRegistered {
            get { return isRegistered; }
            set { isRegistered = value; }
        }

        public string ExternalIp {
            get { return externalIp; }
            set { externalIp = value; }
        }

        public bool ExipFetched {
            get { return exipFetched; }
            set { exipFetched = value; }
        }

        public bool AutoRetry {
            get { return autoRetry; }
            set { autoRetry = value; }
        }

        public int AutoRetrys {
            get { return autoRetrys; }
            set { autoRetrys = value; }
        }

        public int Retrys {
            get { return retrys; }
            set { retrys = value; }
        }

        /// <summary>
        /// Delay in seconds before Retry reconnects; the default 5 becomes a 5000 ms sleep in
        /// RetryTimerTick.
        /// </summary>
        public int AutoRetryDel {
            get { return autoRetryDel; }
            set { autoRetryDel = value; }
        }

        public bool AutoReconnect {
            get { return autoReconnect; }
            set { autoReconnect = value; }
        }

        public int PingInt {
            get { return pingInt; }
            set { pingInt = value; }
        }

        public int PingTime {
            get { return pingTime; }
            set { pingTime = value; }
        }

        /// <summary>
        /// PONG handling subtracts this from the arrival time to get Lag, so it has to be set
        /// together with HasSentPing when a ping goes out.
        /// </summary>
        public DateTime PingSent {
            get { return pingSent; }
            set { pingSent = value; }
        }

        public DateTime PongRec {
            get { return pongRec; }
            set { pongRec = value; }
        }

        public int LagCheckInt {
            get { return lagCheckInt; }
            set { lagCheckInt = value; }
        }

        public DateTime QuitSent {
            get { return quitSent; }
            set { quitSent = value; }
        }

        /// <summary>
        /// Chooses the ERROR outcome in ServerOnReadLine: the Error flag when false, a rewound
        /// QuitSent when true.
        /// </summary>
        public bool IsQutting {
            get { return isQutting; }
            set { isQutting = value; }
        }

        public Thread RetryThread {
            get { return retryThread; }
            set { retryThread = value; }
        }

        public bool Error {
            get { return error; }
            set { error = value; }
        }

        public bool HostNotFound {
            get { return hostNotFound; }
            set { hostNotFound = value; }
        }

        public bool ConnectError {
            get { return connectError; }
            set { connectError = value; }
        }

        public bool PingTimeout {
            get { return pingTimeout; }
            set { pingTimeout = value; }
        }

        /// <summary>
        /// A PONG changes Lag only while this is true, and the first PONG clears it, so a second
        /// unsolicited PONG leaves Lag and PongRec untouched.
        /// </summary>
        public bool HasSentPing {
            get { return hasSentPing; }
            set { hasSentPing = value; }
        }

        /// <summary>
        /// Shares its backing field with Port, so setting either one changes both.
        /// </summary>
        public int HostPort {
            get { return port; }
            set { port = value; }
        }

        /// <summary>
        /// Filled from the first token of the 001 line, so it keeps the leading colon.
        /// </summary>
        public string HostFromServ {
            get { return hostFromServ; }
            set { hostFromServ = value; }
        }
        #endregion

        #region AdiIRCAPI.IServer Members
        public event EventHandler OnLookingUp;
        public event EventHandler OnConnecting;
        public event EventHandler OnConnected;
        public event EventHandler OnDisconnect;
        public event EventHandler OnLagChanged;
        public event EventHandler<ReadLineEventArgs> OnReadLine;
        public event EventHandler<WriteLineEventArgs> OnWriteLine;
        public event EventHandler<ChannelListChangedEventArgs> OnChannelListChanged;

        public Collection<string> LogBuffer {
            get {
                return logBuffer;
            }
        }

        public ChannelList ChannelList {
            get { return channelList; }
            set { channelList = value; }
        }

        public int Sleep {
            get { return sleep; }
            set { sleep = value; }
        }

        /// <summary>
        /// Returns the live Values view of the channels dictionary, so it reflects channels added
        /// or removed after the call.
        /// </summary>
        public ICollection GetChannels {
            get { return channels.Values; }
        }

        public string Nick {
            get { return nick; }
            set { nick = value; }
        }

        public string PrefNick {
            get { return prefNick; }
            set { prefNick = value; }
        }

        public string PrefNick2 {
            get { return prefNick2; }
            set { prefNick2 = value; }
        }

        public string UserNick {
            get { return userNick; }
            set { userNick = value; }
        }

        public string RealName {
            get { return realName; }
            set { realName = value; }
        }

        public string Host {
            get { return host; }
            set { host = value; }
        }

        public int Port {
            get { return port; }
            set { port = value; }
        }

        public IPAddress HostIP {
            get { return hostIp; }
            set { hostIp = value; }
        }

        public TimeSpan Lag {
            get { return lag; }
            set { lag = value; }
        }

        public string Network {
            get { return network; }
            set { network = value; }
        }

        public string UserPrefix {
            get { return prefix; }
            set { prefix = value; }
        }

        public string UserPrefixChars {
            get { return prefixChars; }
            set { prefixChars = value; }
        }

        public string ChannelPrefix {
            get { return channelPrefix; }
            set { channelPrefix = value; }
        }

        public bool IsUsingSSL {
            get { return isUsingSsl; }
            set { isUsingSsl = value; }
        }

        public Encoding Encoding {
            get { return encoding; }
            set { encoding = value; }
        }

        public bool RegainNick {
            get { return regainnick; }
            set { regainnick = value; }
        }

        public ListenThread ListenThread {
            get { return listenThread; }
            set { listenThread = value; }
        }

        /// <summary>
        /// Disconnect clears this queue; nothing in this class adds to it.
        /// </summary>
        public Queue Incoming {
            get { return incoming; }
        }

        public Queue Outgoing {
            get {
                return outgoing;
            }
        }

        /// <summary>
        /// Only enqueues the line and does not write it. Returns false when neither connecting nor
        /// connected, or when Disconnect has already dropped the connect thread.
        /// </summary>
        public bool SendRaw(string data) {
            if (isConnected || isConnecting) {
                if (connectThread != null) {
                    outgoing.Enqueue(data);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Raises OnReadLine as if the line had come from the server, behind the same gate as
        /// SendRaw. Because ServerOnReadLine is subscribed, a fake "PING x" queues a real "PONG x".
        /// </summary>
        public bool SendFakeRaw(string data) {
            if (isConnected || isConnecting) {
                if (connectThread != null && OnReadLine != null) {
                    OnReadLine.Invoke(this, new ReadLineEventArgs(this, data));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Lowercases the text before looking it up, so it finds only users whose keys are stored
        /// in lower case. The first channel in dictionary order that holds the nick supplies the
        /// result.
        /// </summary>
        public AdiIRCAPI.IUser FindUser(string text) {
            if (string.IsNullOrEmpty(text)) {
                return null;
            }

            foreach (ChannelControl channel in channels.Values) {
                if (channel.Users.ContainsKey(text.ToLower())) {
                    return channel.Users[text.ToLower()];
                }
            }

            return null;
        }
        #endregion

        /// <summary>
        /// The third argument is true when the channel list's ChannelType equals its default value.
        /// </summary>
        public void ToggleChannelList(bool showChannelList) {
            if (OnChannelListChanged != null) {
                OnChannelListChanged(this, new ChannelListChangedEventArgs(this, showChannelList, channelList.ChannelType == default(AdiIRCAPI.ChannelType)));
            }
        }

        /// <summary>
        /// A new ConnectThread is created on each call. It is started before any live retry thread
        /// is aborted, so when this runs on the retry thread through RetryTimerTick, the new
        /// attempt has already started.
        /// </summary>
        public void Connect() {
            Tools.SDebug("Connnect called");

            connectThread = new ConnectThread(this, host, port);
            connectThread.Start();
            Tools.SDebug("Connnect called and working");

            if (retryThread != null && retryThread.IsAlive) {
                retryThread.Abort();
                retryThread = null;
            }
        }

        /// <summary>
        /// The earlier state is captured before the flags are reset, because OnDisconnect depends
        /// on it. After a full disconnect (isreconnect false) all three flags are false, so a
        /// second call raises no second event.
        /// </summary>
        public void Disconnect(bool isreconnect) {
            Tools.SDebug("Disconnect called " + isreconnect);
            bool wasConnected = false;
            if (isConnecting || isConnected || isReConnecting) {
                wasConnected = true;
            }
            Tools.SDebug("Disconnect step0 done");
            // The queues are cleared first, so lines left from this connection are not sent or
            // read on the next one.
            incoming.Clear();
            outgoing.Clear();
            Tools.SDebug("Disconnect step1 done");
            if (listenThread != null) {
                listenThread.Stop();
                listenThread = null;
            }
            Tools.SDebug("Disconnect step2 done");
            if (connectThread != null) {
                connectThread.Stop();
                connectThread = null;
            }
            Tools.SDebug("Disconnect step3 done");
            isConnected = false;
            isConnecting = false;
            isRegistered = false;
            if (retryThread != null && retryThread.IsAlive) {
                retryThread.Abort();
                retryThread = null;
            }
            // With isreconnect true the reconnecting flag survives, so wasConnected is true again
            // on a later call and the state still shows a reconnect in progress.
            if (isreconnect == false) {
                isReConnecting = false;
            }

            if (wasConnected && OnDisconnect != null) {
                OnDisconnect.Invoke(this, EventArgs.Empty);
            }
            Tools.SDebug("Disconnect step4 done");
        }

        /// <summary>
        /// As a background thread it does not keep the process alive. Each call replaces the stored
        /// reference with a new thread.
        /// </summary>
        public void Retry() {
            retryThread = new Thread(RetryTimerTick);
            retryThread.IsBackground = true;
            retryThread.Name = "RetryThread";
            retryThread.Start();
        }

        public void RetryTimerTick() {
            // checked makes an oversized delay throw OverflowException instead of wrapping to a
            // negative sleep.
            Thread.Sleep(checked(autoRetryDel * 1000));
            Connect();
        }

        public void CallbackOnConnected() {
            if (OnConnected != null) {
                Tools.SDebug("OnConnected called");
                OnConnected.Invoke(this, EventArgs.Empty);
                return;
            }
            Tools.SDebug("WTF OnConnected missing??");
        }

        public void CallbackOnLookingUp() {
            if (OnLookingUp == null) {
                return;
            }

            Tools.SDebug("OnLookingUp called");
            OnLookingUp.Invoke(this, EventArgs.Empty);
        }

        public void CallbackOnConnecting() {
            if (OnConnecting == null) {
                return;
            }

            Tools.SDebug("OnConnecting called");
            OnConnecting.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Unlike SendFakeRaw, this does not check the connection state or the connect thread
        /// before raising the event.
        /// </summary>
        public void CallbackOnReadLine(string data) {
            if (OnReadLine != null) {
                OnReadLine.Invoke(this, new ReadLineEventArgs(this, data));
            }
        }

        public void CallbackOnWriteLine(string data) {
            if (OnWriteLine != null) {
                OnWriteLine.Invoke(this, new WriteLineEventArgs(this, data));
            }
        }

        #region Destructor
        /// <summary>
        /// Dispose(false) does nothing, so threads are only stopped by an explicit Dispose.
        /// </summary>
        ~Server() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does work: it disconnects, disposes remaining threads and
        /// removes the constructor's subscription.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                Disconnect(false); // Stop all threading

                if (connectThread != null) {
                    connectThread.Dispose();
                }

                if (listenThread != null) {
                    listenThread.Dispose();
                }

                // Removes the subscription made in the constructor, so lines raised afterwards get
                // no built-in PING, PONG or ERROR handling.
                OnReadLine -= ServerOnReadLine;
            }
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Splits on single spaces. For ":srv 001 me :Welcome", split[0] is ":srv" and split[1] is
        /// "001", so HostFromServ becomes ":srv" and the connection counts as registered.
        /// </summary>
        private void ServerOnReadLine(object sender, ReadLineEventArgs e) {
            string line = e.Line;
            string[] split = line.Split(' ');

            // normal messages always start with :
            if (line[0] == ':') {
                // process ping/pong and 001
                if (split.Length <= 1) {
                    // A prefixed line with no command token stops here and never reaches the ERROR
                    // or PING checks.
                    return;
                }

                string code = split[1];
                switch (code) {
                    case "001":
                        hostFromServ = split[0];
                        isRegistered = true;
                        return;
                    // Replies with the third token. ":srv PING :abc" queues "PONG :abc", and
                    // without a third token "PONG " is queued with an empty parameter.
                    case "PING":
                        SendRaw("PONG " + (split.Length > 2 ? split[2] : string.Empty));
                        return;
                    // Example: PingSent at 12:00:00.000 and a PONG arriving at 12:00:00.250 give a
                    // Lag of 250 ms and raise OnLagChanged.
                    case "PONG":
                        if (hasSentPing) {
                            hasSentPing = false;
                            DateTime now = DateTime.Now;
                            pongRec = now;
                            lag = now - pingSent;
                            if (OnLagChanged != null) {
                                OnLagChanged.Invoke(this, EventArgs.Empty);
                            }
                        }
                        return;
                }
            }

            // handle ERROR
            if (isConnected && split[0] == "ERROR") {
                // ERROR is acted on only while connected. When no quit is in progress it just sets
                // the Error flag.
                if (!isQutting) {
                    error = true;
                    return;
                }

                // TimeSpan(100, 100, 100) is 100 h + 100 min + 100 s, so QuitSent moves about 101
                // h 41 min 40 s into the past and any elapsed-time check against it sees it as
                // long expired.
                quitSent = DateTime.Now.Subtract(new TimeSpan(100, 100, 100));
                return;
            }

            // respond to PINGs
            if (split.Length > 0 && split[0] == "PING") {
                // Handles the unprefixed form: "PING abc" queues "PONG abc". Prefixed lines never
                // match because split[0] is then the prefix.
                SendRaw("PONG " + (split.Length > 1 ? split[1] : string.Empty));
            }
        }
        #endregion

        #region Private fields
        private bool connectError;

        /// <summary>
        /// Non-null means SendRaw and SendFakeRaw may act. Connect sets it, and Disconnect stops it
        /// and sets it to null.
        /// </summary>
        private ConnectThread connectThread;

        private bool error;

        private bool hasSentPing;

        private IPAddress hostIp;

        private bool hostNotFound;

        private bool isConnected;

        private bool isConnecting;

        private bool isQutting;

        private bool isReConnecting;

        private bool isRegistered;

        private bool isUsingSsl;

        private bool pingTimeout;

        private bool exipFetched;

        private ChannelList channelList;

        private TimeSpan lag;

        private ListenThread listenThread;

        private DateTime pingSent;

        private DateTime pongRec;

        private DateTime quitSent;

        private int retrys;

        private Thread retryThread;

        private int sleep;

        private bool regainnick;

        /// <summary>
        /// Queue.Synchronized makes each single Enqueue, Dequeue or Clear take a lock. A sequence
        /// of such calls is still not atomic.
        /// </summary>
        private readonly Queue incoming = Queue.Synchronized(new Queue());

        private readonly Queue outgoing = Queue.Synchronized(new Queue());

        /// <summary>
        /// FindUser searches every channel in this dictionary.
        /// </summary>
        private readonly Dictionary<string, ChannelControl> channels = new Dictionary<string, ChannelControl>();

        private readonly Collection<string> autoChannels = new Collection<string>();

        private readonly Collection<string> autoCommands = new Collection<string>();

        private bool autoReconnect = true;

        private bool autoRetry = true;

        private int autoRetryDel = 5;

        private int autoRetrys = 99;

        private string channelPrefix = "#";

        /// <summary>
        /// Defaults to the current culture's ANSI code page, for example 1252 on a Western European
        /// Windows setup.
        /// </summary>
        private Encoding encoding = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage);

        private string externalIp = String.Empty;

        private string host = String.Empty;

        private string hostFromServ = String.Empty;

        private int lagCheckInt = 60;

        private readonly Collection<string> logBuffer = new Collection<string>();

        private string network = string.Empty;

        private string nick = String.Empty;

        private string password = string.Empty;

        private int pingInt = 60;

        private int pingTime = 300;

        /// <summary>
        /// 6667 is the usual plain-text IRC port.
        /// </summary>
        private int port = 6667;

        /// <summary>
        /// Default user-mode prefix symbols; prefixChars holds the default mode letters.
        /// </summary>
        private string prefix = "@%+";

        private string prefixChars = "ohv";

        private string prefNick = String.Empty;

        private string prefNick2 = String.Empty;

        private string realName = String.Empty;

        private string userNick = String.Empty;

        private string window = String.Empty;

        private string connectString = string.Empty;

        private string ident = string.Empty;
        #endregion
    }
}
