/*
 * Holds the state of one DCC session: peer addresses and port, file names and sizes, byte
 * counters, timing, and the sockets, streams and thread that carry it. Most members are plain
 * properties over private fields. HostIp and ClientIp normalize addresses on assignment, and
 * AverageSpeed and Percentage are computed from the counters each time they are read. WriteLine
 * sends one text line over whichever connection is set, and Cleanup releases the UPnP mapping and
 * closes every stream and socket, setting each field to null so that a second call skips what is
 * already closed.
 */
using ZensaLix.Options;
using ZensaLix.Utils;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Proxy;

namespace ZensaLix.IRC.DCC
{
    internal sealed class DccFile
    {
        #region Defaults
        internal int UpnpPort
        {
            get => upnpPort;
            set => upnpPort = value;
        }

        internal bool Passive
        {
            get => passive;
            set => passive = value;
        }

        internal string PassiveId
        {
            get => passiveId;
            set => passiveId = value;
        }

        /// <summary>
        /// Both timestamps start at construction time; AverageSpeed measures elapsed time from
        /// StartedAt, so callers that start the transfer later need to reset it.
        /// </summary>
        DateTime startedAt = DateTime.UtcNow;
        DateTime endedAt = DateTime.UtcNow;
        internal string DccId
        {
            get => dccId;
            set => dccId = value;
        }
        internal bool Ended
        {
            get => ended;
            set => ended = value;
        }
        internal bool UseUpnp
        {
            get => useUpnp;
            set => useUpnp = value;
        }
        internal DateTime StartedAt
        {
            get => startedAt;
            set => startedAt = value;
        }
        internal DateTime EndedAt
        {
            get => endedAt;
            set => endedAt = value;
        }
        internal string Status
        {
            get => status;
            set => status = value;
        }
        internal bool Aborted
        {
            get => aborted;
            set => aborted = value;
        }
        internal long FileSize
        {
            get => fileSize;
            set => fileSize = value;
        }
        internal long Rate
        {
            get => rate;
            set => rate = value;
        }
        internal string HostIp
        {
            get => hostIp;
            set
            {
                // The raw value is kept as given, while textIp receives the canonical form when it
                // parses as an address (for example "::0001" becomes "::1"), or the unchanged text
                // otherwise, such as a host name or null.
                hostIp = value;
                try
                {
                    textIp = IPAddress.Parse(hostIp).ToString();
                }
                catch
                {
                    textIp = hostIp;
                }
            }
        }

        internal string TextIp => textIp;

        internal string ClientIp
        {
            get => clientIp;
            set
            {
                // Unlike HostIp, no raw copy is kept: clientIp holds the canonical address when
                // parsing succeeds and the value as given when it fails.
                try
                {
                    clientIp = IPAddress.Parse(value).ToString();
                }
                catch
                {
                    clientIp = value;
                }
            }
        }
        internal int HostPort
        {
            get => hostPort;
            set => hostPort = value;
        }
        internal string OrgFileName
        {
            get => orgFileName;
            set => orgFileName = value;
        }
        internal string FileName
        {
            // An empty or unset filename falls back to orgFileName, so a renamed target is
            // reported by its new name and otherwise by the name it arrived with.
            get => !string.IsNullOrEmpty(filename) ? filename : orgFileName;
            set => filename = value;
        }
        internal string FilePath
        {
            get => filePath;
            set => filePath = value;
        }
        internal Server Server
        {
            get => server;
            set => server = value;
        }
        internal string Nick
        {
            get => nick;
            set => nick = value;
        }
        internal bool IsSend
        {
            get => isSend;
            set => isSend = value;
        }
        internal string Type
        {
            get => type;
            set => type = value;
        }
        internal bool Ssl
        {
            get => ssl;
            set => ssl = value;
        }
        internal long BytesTransfered
        {
            get => bytesTransfered;
            set => bytesTransfered = value;
        }
        internal bool IsConnected
        {
            get => isConnected;
            set => isConnected = value;
        }
        internal long LastBytes
        {
            get => lastBytes;
            set => lastBytes = value;
        }
        internal long ResumeBytes
        {
            get => resumeBytes;
            set => resumeBytes = value;
        }
        internal ProxySocket Socket
        {
            get => socket;
            set => socket = value;
        }
        internal SslStream SslStream
        {
            get => sslStream;
            set => sslStream = value;
        }
        internal Socket ClientSocket
        {
            get => clientSocket;
            set => clientSocket = value;
        }
        internal FileStream FileStream
        {
            get => fileStream;
            set => fileStream = value;
        }
        internal NetworkStream NetworkStream
        {
            get => networkStream;
            set => networkStream = value;
        }
        internal Thread Thread
        {
            get => thread;
            set => thread = value;
        }
        internal long AverageSpeed
        {
            get
            {
                // Resumed bytes were not moved in this session, so they are subtracted and only
                // this session's bytes count toward the speed; a negative result is reported as 0.
                var adjustedTransfer = bytesTransfered - resumeBytes;
                if (adjustedTransfer < 0)
                {
                    return 0;
                }
                // Elapsed time runs to endedAt once Ended is set and to the current time while the
                // transfer runs; for example, 3000 transferred, 1000 resumed and 4 seconds elapsed
                // gives 500 bytes per second.
                return (long)(adjustedTransfer / (((Ended ? endedAt : DateTime.UtcNow) - StartedAt).TotalSeconds));
            }
        }
        internal string Percentage
        {
            get
            {
                // A zero size returns "0" instead of dividing by zero, which also covers transfers
                // whose size is not yet known.
                if (fileSize == 0)
                {
                    return "0";
                }
                // The division is done in decimal and formatted with at most two decimal places in
                // the main form's culture; for example, 1234 of 5000 bytes gives 123400 / 5000 =
                // "24.68".
                return ((100 * bytesTransfered) / (decimal)fileSize).ToString("#0.##", Options.Options.MainForm.CurrentCulture);
            }
        }
        private long fileSize;
        private string hostIp;
        private string textIp;
        /// <summary>
        /// clientIp and dccId start empty rather than null, and status starts as "waiting" until
        /// something else sets it.
        /// </summary>
        private string clientIp = string.Empty;
        private int hostPort;
        private string dccId = string.Empty;
        private string orgFileName;
        private string filePath;
        private string filename;
        private Server server;
        private string nick;
        private bool isSend;
        private long bytesTransfered;
        private bool isConnected;
        private long lastBytes;
        private long resumeBytes;
        private ProxySocket socket; 
        private Socket clientSocket;
        private SslStream sslStream;
        private FileStream fileStream;
        private NetworkStream networkStream;
        private string type;
        private bool ssl;
        private Thread thread;
        private bool aborted;
        private bool ended;
        private string status = "waiting";
        private long rate;
        private bool useUpnp;
        private string passiveId;
        private bool passive;
        #endregion
        private int upnpPort;

        internal void WriteLine(string text)
        {
            try
            {
                // The SSL stream takes priority, then the accepted client socket, then the proxy
                // socket, so sslStream must be set whenever Ssl is true.
                if (ssl)
                {
                    sslStream.Write(Encoding.UTF8.GetBytes(text + "\n"));
                }
                else if (clientSocket != null)
                {
                    clientSocket.Send(Encoding.UTF8.GetBytes(text + "\n"));
                }
                else
                {
                    socket.Send(Encoding.UTF8.GetBytes(text + "\n"));
                }
            }
            catch (Exception ex)
            { Tools.SDebug("DCC Chat socket send " + ex.Message); }
        }

        internal void Cleanup()
        {
            // The TCP port mapping for upnpPort is removed only when UseUpnp is set, and this
            // happens before any stream or socket is closed.
            if (UseUpnp)
            {
                Upnp.Remove(upnpPort, "TCP");
            }

            // Each resource is closed inside its own try block, so a failure on one does not stop
            // the rest from being released.
            try
            {
                if (sslStream != null)
                {
                    sslStream.Close();
                    // Setting the field to null after closing makes a later Cleanup call skip this
                    // stream.
                    sslStream = null;
                }
            }
            catch
            {
                // ignored
            }

            try
            {
                if (networkStream != null)
                {
                    networkStream.Close();
                    networkStream = null;
                }
            }
            catch
            {
                // ignored
            }
            try
            {
                if (clientSocket != null)
                {
                    // Shutdown is attempted only when the OS major version is above 4 and the
                    // minor version is above 0; for example, 5.1 passes, while 6.0 does not
                    // because its minor number is 0. Close still runs in either case.
                    if (Sysinfo.OSVersion.Version.Major > 4 && Sysinfo.OSVersion.Version.Minor > 0)
                    {
                        try
                        {
                            clientSocket.Shutdown(SocketShutdown.Both);
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                    clientSocket.Close();
                    clientSocket = null;
                }
            }
            catch
            {
                // ignored
            }

            try
            {
                if (socket != null)
                {
                    // The proxy socket gets the same version check and the same Shutdown then
                    // Close sequence as the client socket.
                    if (Sysinfo.OSVersion.Version.Major > 4 && Sysinfo.OSVersion.Version.Minor > 0)
                    {
                        try
                        {
                            socket.Shutdown(SocketShutdown.Both);
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                    socket.Close();
                    socket = null;
                }
            }
            catch
            {
                // ignored
            }

            try
            {
                // The file stream is closed last, after the network side is down; closing a
                // FileStream flushes any data still in its buffer to disk.
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream = null;
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
