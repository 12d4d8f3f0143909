/*
 * Four state holders for the scripting layer. Script keeps the mutable context of one running
 * script around a CoreScript: event data, server, channel and user, variables, flow flags and
 * label and loop positions. Its file, path, group, token and menu properties pass through to the
 * CoreScript, with empty fallbacks when there is none. Sock keeps the settings and live state of a
 * socket a script opens: TLS options, addresses, counters, an incoming byte buffer and a queue of
 * pending writes, whose sizes Outgoing sums. UserVariable holds a named value as a string or as
 * bytes, and StringToken is a node in a parent-and-children token tree.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.DCC;
using ZensaLix.IRC.Scripting.Classes;
using static ZensaLix.IRC.Scripting.Scripting;
using ZensaLix.Utils;
using Application = System.Windows.Forms.Application;

namespace ZensaLix.IRC.Scripting
{
    /// <summary>
    /// Nearly every member is a plain field behind a get/set property, so callers drive all state
    /// changes. The only logic is the null-guarded pass-through to coreScript.
    /// </summary>
    internal sealed class Script
    {
        /// <summary>
        /// Readonly and may be null. The File, FullPath, Dir, Group, Tokens, Menu and ParentMenu
        /// properties check it before reading from it.
        /// </summary>
        private readonly CoreScript coreScript;
        private bool blockDebug;
        private long eventId;
        private Core.Server server;
        private Core.Channel.Channel channel;
        /// <summary>
        /// Readonly and exposed through a getter alone, so callers can add or remove queued scripts
        /// but cannot swap the list. RunAfter, by contrast, has a setter.
        /// </summary>
        private readonly List<Script> executeAfter = new List<Script>();
        private Core.Server orgServer;
        private Core.User user;
        private bool exit;
        private bool error;
        private bool ignoreError;
        private bool halt;
        private bool fakeHalt;
        private int menuStyle;
        private Sock socket;
        private DnsUtils.DnsStruct dns;
        /// <summary>
        /// Keys ignore case under the ordinal rules, so "Nick" and "nick" name the same entry. A
        /// dictionary assigned through the setter keeps whatever comparer it was built with, so
        /// lookups stay case-insensitive only if the caller's dictionary was built that way too.
        /// </summary>
        private Dictionary<string, UserVariable> userVariables =
                new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Same case-insensitive keying as userVariables, kept as a separate map so binary values
        /// never share a lookup with text ones.
        /// </summary>
        private Dictionary<string, UserVariable> binaryVariables =
                new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Plain name-to-string map with the same case-insensitive comparer. Values here are bare
        /// strings, with none of the UserVariable flags.
        /// </summary>
        private Dictionary<string, string> variables =
                new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private List<Calias> calias = new List<Calias>();
        /// <summary>
        /// The message arrays start as empty arrays rather than null, so Length and loops work on a
        /// fresh Script until a setter assigns something else.
        /// </summary>
        private string[] message = new string[0];
        private string[] rawMessage = new string[0];
        private string eventCode = string.Empty;
        private string alias = string.Empty;
        private string window = string.Empty;
        /// <summary>
        /// All four label positions start at -1, a value that is never a valid list index.
        /// </summary>
        private int labelindex = -1;
        private int labelsubindex = -1;
        private int lastLabelIndex = -1;
        private int lastLabelSubIndex = -1;
        private string[] rawBytes = new string[0];
        private string prop = string.Empty;
        private string errorMsg = string.Empty;
        private bool sbreak;
        private bool scontinue;
        private bool haltDef;
        private bool isid;
        private string[] messagex = new string[0];
        private string[] parmMessagex = new string[0];
        private string[] rawMessagex = new string[0];
        private bool loop;
        private int whileCount;
        private int loopPos;
        /// <summary>
        /// Starts as an empty list, so readers of ModeStructs can iterate without a null check
        /// unless a caller assigns null.
        /// </summary>
        private List<ModeParser.ModesStruct> modesStructs = new List<ModeParser.ModesStruct>();
        private Image image;
        private bool fromEditbox = false;
        private bool cmdBox = false;
        private DccFile dccFile;

        /// <summary>
        /// Stores only the CoreScript. Every other field keeps its initializer until a caller sets
        /// it, and passing null is tolerated by the pass-through properties.
        /// </summary>
        internal Script(CoreScript coreScript)
        {
            this.coreScript = coreScript;
        }
        internal CoreScript CoreScript
        {
            get { return coreScript; }
        }
        internal int WhileCount
        {
            get { return whileCount; }
            set { whileCount = value; }
        }
        internal bool Loop
        {
            get { return loop; }
            set { loop = value; }
        }
        internal int LoopPos
        {
            get { return loopPos; }
            set { loopPos = value; }
        }
        internal bool Isid
        {
            get { return isid; }
            set { isid = value; }
        }
        internal string Prop
        {
            get { return prop; }
            set { prop = value; }
        }
        internal int MenuStyle
        {
            get { return menuStyle; }
            set { menuStyle = value; }
        }
        internal DccFile DccFile
        {
            get { return dccFile; }
            set { dccFile = value; }
        }
        internal bool FromEditbox
        {
            get { return fromEditbox; }
            set { fromEditbox = value; }
        }
        internal bool CmdBox
        {
            get { return cmdBox; }
            set { cmdBox = value; }
        }
        internal Sock Socket
        {
            get { return socket; }
            set { socket = value; }
        }
        internal DnsUtils.DnsStruct Dns
        {
            get { return dns; }
            set { dns = value; }
        }
        /// <summary>
        /// Readonly list exposed without a setter, so menu items are added in place rather than
        /// replaced.
        /// </summary>
        private readonly List<ScriptMenuItem> toolMenuItems = new List<ScriptMenuItem>();
        internal List<ScriptMenuItem> ToolMenuItems
        {
            get { return toolMenuItems; }
        }
        internal string Window
        {
            get { return window; }
            set { window = value; }
        }
        internal string Alias
        {
            get { return alias; }
            set { alias = value; }
        }
        internal string EventCode
        {
            get { return eventCode; }
            set { eventCode = value; }
        }
        internal long EventId
        {
            get { return eventId; }
            set { eventId = value; }
        }
        internal Core.Server Server
        {
            get { return server; }
            set { server = value; }
        }
        internal Core.Server OrgServer
        {
            get { return orgServer; }
            set { orgServer = value; }
        }
        internal Core.Channel.Channel Channel
        {
            get { return channel; }
            set { channel = value; }
        }
        internal Core.User User
        {
            get { return user; }
            set { user = value; }
        }
        /// <summary>
        /// Returns string.Empty when no CoreScript is attached. File, FullPath, Dir and Group all
        /// use the same guard.
        /// </summary>
        internal string File { get { return coreScript == null ? string.Empty : coreScript.File; } }
        internal string FullPath { get { return coreScript == null ? string.Empty : coreScript.FullPath; } }
        internal string Dir { get { return coreScript == null ? string.Empty : coreScript.Dir; } }
        internal string Group { get { return coreScript == null ? string.Empty : coreScript.Group; } }
        /// <summary>
        /// With no CoreScript this builds a new empty list on every call, so anything added to it
        /// is lost. Otherwise it hands back the CoreScript's own list, and changes made through it
        /// are seen there.
        /// </summary>
        internal List<List<Token>> Tokens { get { return coreScript == null ? new List<List<Token>>() : coreScript.Tokens; } }
        private List<string> runAfter = new List<string>();
        internal List<string> RunAfter
        {
            get { return runAfter; }
            set { runAfter = value; }
        }
        internal List<Calias> Calias
        {
            get { return calias; }
            set { calias = value; }
        }
        internal List<ModeParser.ModesStruct> ModeStructs
        {
            get { return modesStructs; }
            set { modesStructs = value; }
        }
        internal List<Script> ExecuteAfter
        {
            get { return executeAfter; }
        }
        internal Dictionary<string, UserVariable> UserVariables
        {
            get { return userVariables; }
            set { userVariables = value; }
        }
        internal Dictionary<string, UserVariable> BinaryVariables
        {
            get { return binaryVariables; }
            set { binaryVariables = value; }
        }
        internal Dictionary<string, string> Variables
        {
            get { return variables; }
            set { variables = value; }
        }
        internal bool BlockDebug
        {
            get { return blockDebug; }
            set { blockDebug = value; }
        }
        internal string[] Message
        {
            get { return message; }
            set { message = value; }
        }
        internal string[] RawMessage
        {
            get { return rawMessage; }
            set { rawMessage = value; }
        }
        internal string[] Messagex
        {
            get { return messagex; }
            set { messagex = value; }
        }
        internal string[] ParmMessagex
        {
            get { return parmMessagex; }
            set { parmMessagex = value; }
        }
        internal string[] RawMessagex
        {
            get { return rawMessagex; }
            set { rawMessagex = value; }
        }
        internal string[] RawBytes
        {
            get { return rawBytes; }
            set { rawBytes = value; }
        }
        internal bool Exit
        {
            get { return exit; }
            set { exit = value; }
        }
        internal int LastLabelIndex
        {
            get { return lastLabelIndex; }
            set { lastLabelIndex = value; }
        }
        internal int LastLabelSubIndex
        {
            get { return lastLabelSubIndex; }
            set { lastLabelSubIndex = value; }
        }
        internal bool Error
        {
            get { return error; }
            set { error = value; }
        }
        internal bool IgnoreError
        {
            get { return ignoreError; }
            set { ignoreError = value; }
        }
        internal bool Halt
        {
            get { return halt; }
            set { halt = value; }
        }
        internal bool FakeHalt
        {
            get { return fakeHalt; }
            set { fakeHalt = value; }
        }
        internal bool HaltDef
        {
            get { return haltDef; }
            set { haltDef = value; }
        }
        internal string ErrorMsg
        {
            get { return errorMsg; }
            set { errorMsg = value; }
        }
        /// <summary>
        /// Menu is false and ParentMenu is 0 when there is no CoreScript behind this Script.
        /// </summary>
        internal bool Menu { get { return coreScript != null && coreScript.Menu; } }
        internal int ParentMenu { get { return coreScript == null ? 0 : coreScript.ParentMenu; } }
        internal bool Break
        {
            get { return sbreak; }
            set { sbreak = value; }
        }
        internal bool Continue
        {
            get { return scontinue; }
            set { scontinue = value; }
        }
        internal int LabelIndex
        {
            get { return labelindex; }
            set { labelindex = value; }
        }
        internal int LabelSubIndex
        {
            get { return labelsubindex; }
            set { labelsubindex = value; }
        }
        internal Image Image
        {
            get { return image; }
            set { image = value; }
        }
    }
    /// <summary>
    /// Network socket state owned by a script. The name and the listen mode come from the
    /// constructor, and listen cannot change afterwards. Everything else, from the raw socket and
    /// TLS stream to certificates and byte counters, is set by callers through properties.
    /// </summary>
    internal sealed class Sock
    {
        private readonly bool listen;
        private bool useBindIp;
        private System.Net.Security.SslStream sslStream;
        private bool ssl;
        private bool starttls;
        /// <summary>
        /// Readonly receive buffer. Callers append to and trim this one list through Incomming
        /// rather than replacing it.
        /// </summary>
        private readonly List<byte> incomming = new List<byte>();
        private System.Net.Sockets.Socket socket;
        private string name;
        /// <summary>
        /// Pending writes, held in a SafeList. Outgoing adds up the OutGoing counts of the entries
        /// on each read.
        /// </summary>
        private readonly SafeList<QuededSockWrite> quededSockWrites = new SafeList<QuededSockWrite>();
        private string sockErr;
        private string sockErrMsg;
        private bool udp;
        /// <summary>
        /// Byte counters are int and are written only through their setters. Nothing here resets
        /// them or guards them against overflow.
        /// </summary>
        private int bytesSent;
        private int bytesReceived;

        /// <summary>
        /// Captured once, in UTC, when the Sock is built, and never changed, so Started gives the
        /// creation time.
        /// </summary>
        private readonly DateTime started = DateTime.UtcNow;
        private bool isRunning = true;
        private string mark = string.Empty;
        private System.Net.IPAddress ip;
        private System.Net.IPAddress localip;
        private System.Net.IPAddress bindIp;
        private int localport;
        private int bindPort;
        private int port;
        private string host;
        private int lastbytes;
        private Thread thread;
        /// <summary>
        /// Both timestamps start at construction time in UTC. An idle check made before any traffic
        /// therefore measures the socket's age.
        /// </summary>
        private DateTime lastSent = DateTime.UtcNow;
        private DateTime lastReceived = DateTime.UtcNow;
        /// <summary>
        /// keep and disableNagle default to true. Every other bool in this class defaults to false.
        /// </summary>
        private bool keep = true;
        private bool disableNagle = true;
        private bool ipv4;
        private bool ipv6;
        private bool useUpnp;
        private bool preventCertCache;
        private bool acceptInvalidCert;
        private bool displayWarning;
        private bool skipInvalidCert;
        private X509Certificate2 certificate;
        private X509Certificate2Collection cert;
        /// <summary>
        /// Saddr and Sport start as empty strings rather than null, as does certFile. The IPAddress
        /// fields and host stay null until set.
        /// </summary>
        private string saddr = string.Empty;
        private string sport = string.Empty;
        private bool dualStack;
        private string certFile = string.Empty;
        internal Sock(string name, bool listen)
        {
            this.name = name;
            this.listen = listen;
        }
        internal bool PreventCertCache
        {
            get { return preventCertCache; }
            set { preventCertCache = value; }
        }
        internal bool SkipInvalidCert
        {
            get { return skipInvalidCert; }
            set { skipInvalidCert = value; }
        }
        internal bool DisplayWarning
        {
            get { return displayWarning; }
            set { displayWarning = value; }
        }
        internal bool AcceptInvalidCert
        {
            get { return acceptInvalidCert; }
            set { acceptInvalidCert = value; }
        }
        internal bool UseBindIp
        {
            get { return useBindIp; }
            set { useBindIp = value; }
        }
        internal X509Certificate2Collection Cert
        {
            get { return cert; }
            set { cert = value; }
        }
        internal X509Certificate2 Certificate
        {
            get { return certificate; }
            set { certificate = value; }
        }
        internal string CertFile
        {
            get { return certFile; }
            set { certFile = value; }
        }
        internal bool UseUpnp
        {
            get { return useUpnp; }
            set { useUpnp = value; }
        }
        internal string Host
        {
            get { return host; }
            set { host = value; }
        }
        internal System.Net.IPAddress RemoteIpAddress
        {
            get { return ip; }
            set { ip = value; }
        }
        internal int RemotePort
        {
            get { return port; }
            set { port = value; }
        }
        internal System.Net.IPAddress LocalIpAddress
        {
            get { return localip; }
            set { localip = value; }
        }
        internal int LocalPort
        {
            get { return localport; }
            set { localport = value; }
        }
        internal System.Net.IPAddress BindIp
        {
            get { return bindIp; }
            set { bindIp = value; }
        }
        internal int BindPort
        {
            get { return bindPort; }
            set { bindPort = value; }
        }
        internal DateTime LastSent
        {
            get { return lastSent; }
            set { lastSent = value; }
        }
        internal DateTime LastReceived
        {
            get { return lastReceived; }
            set { lastReceived = value; }
        }
        internal int BytesSent
        {
            get { return bytesSent; }
            set { bytesSent = value; }
        }
        internal int BytesReceived
        {
            get { return bytesReceived; }
            set { bytesReceived = value; }
        }
        internal DateTime Started
        {
            get { return started; }
        }
        internal bool Listen
        {
            get { return listen; }
        }
        internal bool Udp
        {
            get { return udp; }
            set { udp = value; }
        }
        internal bool Ssl
        {
            get { return ssl; }
            set { ssl = value; }
        }
        internal bool Starttls
        {
            get { return starttls; }
            set { starttls = value; }
        }
        internal bool IsRunning
        {
            get { return isRunning; }
            set { isRunning = value; }
        }
        internal string Name
        {
            get { return name; }
            set { name = value; }
        }
        internal string Mark
        {
            get { return mark; }
            set { mark = value; }
        }
        internal string SockErr
        {
            get { return sockErr; }
            set { sockErr = value; }
        }
        internal string SockErrMsg
        {
            get { return sockErrMsg; }
            set { sockErrMsg = value; }
        }
        internal Thread Thread
        {
            get { return thread; }
            set { thread = value; }
        }
        internal System.Net.Sockets.Socket Socket
        {
            get { return socket; }
            set { socket = value; }
        }
        internal bool DualStack
        {
            get { return dualStack; }
            set { dualStack = value; }
        }
        internal System.Net.Security.SslStream SslStream
        {
            get { return sslStream; }
            set { sslStream = value; }
        }
        internal List<byte> Incomming
        {
            get { return incomming; }
        }
        internal SafeList<QuededSockWrite> QuededSockWrite
        {
            get { return quededSockWrites; }
        }
        /// <summary>
        /// Recomputed on every read rather than cached. It walks the queue by index and adds each
        /// entry's OutGoing.Count. For example, two queued writes holding 100 and 50 items give
        /// 150, and an empty queue gives 0.
        /// </summary>
        internal int Outgoing
        {
            get
            {
                var num = 0;
                for (var i = 0; i < quededSockWrites.Count; i++)
                {
                    num += quededSockWrites[i].OutGoing.Count;
                }
                return num;

            }
        }
        internal int LastBytes
        {
            get { return lastbytes; }
            set { lastbytes = value; }
        }
        internal bool Keep
        {
            get { return keep; }
            set { keep = value; }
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
        internal bool DisableNagle
        {
            get { return disableNagle; }
            set { disableNagle = value; }
        }
        internal string Saddr
        {
            get { return saddr; }
            set { saddr = value; }
        }
        internal string Sport
        {
            get { return sport; }
            set { sport = value; }
        }
    }
    /// <summary>
    /// A named script variable. It is text unless Binary is set, in which case Val is read from the
    /// byte list. It also carries flags and a tick count for timed unset, auto increase and auto
    /// decrease, which other code acts on.
    /// </summary>
    internal sealed class UserVariable
    {
        /// <summary>
        /// The name is fixed at construction, so renaming means creating a new UserVariable.
        /// </summary>
        private readonly string name;
        private string val;
        /// <summary>
        /// Starts empty, so Val on a variable marked binary but never filled decodes to an empty
        /// string.
        /// </summary>
        private List<byte> bval = new List<byte>();
        /// <summary>
        /// Defaults to DateTime.MinValue until a caller sets a time.
        /// </summary>
        private DateTime unsetAt;
        private bool autoDecrease;
        private bool autoRemove;
        private bool unsetOnExit;
        private bool autoIncrease;
        private bool quiet;
        private bool binary;
        private bool inc;
        private int decreaseTicks;
        /// <summary>
        /// Creates a text variable. The other constructor leaves val null, so Val returns null for
        /// it unless Binary is set or a value is assigned.
        /// </summary>
        internal UserVariable(string name, string val)
        {
            this.name = name;
            this.val = val;
        }
        /// <summary>
        /// Returns a new array filled from Bvalue at the time of the call. Changing that array does
        /// not touch the list, and later list changes do not reach the array.
        /// </summary>
        internal byte[] Copy
        {
            get
            {
                var r = new byte[Bvalue.Count];
                Bvalue.CopyTo(r);
                return r;
            }
        }
        internal bool Binary
        {
            get { return binary; }
            set { binary = value; }
        }
        internal UserVariable(string name)
        {
            this.name = name;
        }
        internal bool Quiet
        {
            get { return quiet; }
            set { quiet = value; }
        }
        internal string Name
        {
            get { return name; }
        }
        /// <summary>
        /// When Binary is true, the getter decodes the whole byte list as UTF-8, including any zero
        /// bytes; for example, bytes 104 and 105 give "hi". The setter always writes the text
        /// field, so assigning Val while Binary is true has no visible effect until Binary turns
        /// false.
        /// </summary>
        internal string Val
        {
            get { return binary ? System.Text.Encoding.UTF8.GetString(Bvalue.ToArray()) : val; }
            set { val = value; }
        }
        internal List<byte> Bvalue
        {
            get { return bval; }
            set { bval = value; }
        }
        /// <summary>
        /// Counts the bytes before the first zero and returns just that prefix as a new list. For
        /// example, bytes 65, 66, 0, 67 give c = 2 and the list [65, 66]. A list with no zero byte
        /// yields a copy of the whole list, and a leading zero yields an empty list.
        /// </summary>
        internal List<byte> NoNullValue
        {
            get
            {
                var c = 0;
                for (var i = 0; i < bval.Count; i++)
                {
                    if (bval[i] == 0) break;
                    c++;
                }
                return bval.GetRange(0, c);
            }
        }
        internal DateTime UnsetAt
        {
            get { return unsetAt; }
            set { unsetAt = value; }
        }
        /// <summary>
        /// Acts only when the flag actually changes. Turning auto-decrease on or off resets
        /// decreaseTicks to int.MaxValue, while setting the current value again leaves the tick
        /// count as it is.
        /// </summary>
        internal bool AutoDecrease
        {
            get { return autoDecrease; }
            set
            {
                if (autoDecrease != value)
                {
                    decreaseTicks = int.MaxValue;
                    autoDecrease = value;
                }
            }
        }
        /// <summary>
        /// The setter writes the count directly and skips the reset that AutoDecrease applies on a
        /// change.
        /// </summary>
        internal int DecreaseTicks
        {
            get { return decreaseTicks; }
            set { decreaseTicks = value; }
        }
        internal bool AutoIncrease
        {
            get { return autoIncrease; }
            set { autoIncrease = value; }
        }
        internal bool AutoRemove
        {
            get { return autoRemove; }
            set { autoRemove = value; }
        }
        internal bool UnsetOnExit
        {
            get { return unsetOnExit; }
            set { unsetOnExit = value; }
        }
        internal bool Inc
        {
            get { return inc; }
            set { inc = value; }
        }
    }
    /// <summary>
    /// A node in a token tree: a Parser.TokenIdent, its code text, a brackets flag, an optional
    /// parent and child nodes. All fields start at their defaults, with nulls for the references.
    /// </summary>
    internal sealed class StringToken
    {
        /// <summary>
        /// The parent link and subTokens are set separately. Adding a child to subTokens does not
        /// set that child's Parent, so callers must keep the two consistent.
        /// </summary>
        private StringToken parent;
        private Parser.TokenIdent tokenIdent;
        private string code;
        private bool brackets;
        /// <summary>
        /// Starts null rather than as an empty list, so code that adds children must assign a list
        /// first.
        /// </summary>
        private List<StringToken> subTokens;
        internal StringToken Parent
        {
            get { return parent; }
            set { parent = value; }
        }
        internal Parser.TokenIdent TokenIdent
        {
            get { return tokenIdent; }
            set { tokenIdent = value; }
        }
        internal string Code
        {
            get { return code; }
            set { code = value; }
        }
        internal bool Brackets
        {
            get { return brackets; }
            set { brackets = value; }
        }
        internal List<StringToken> SubTokens
        {
            get { return subTokens; }
            set { subTokens = value; }
        }
    }
}
