/*
 * Runs DCC file transfers over direct TCP sockets. Recive connects to a sender's advertised
 * address and writes the incoming data to disk. OpenStream binds a local port, advertises it to a
 * nick in a CTCP DCC SEND message and streams a file to whoever connects. Each transfer runs on
 * its own background thread and is registered in a dictionary keyed by file name, which also acts
 * as a stop signal, since both transfer loops end once their entry is gone. Progress goes to a
 * per-file row in the DCC form's grid through WriteLine and to a notice in the server's output
 * window through WriteNotify, both marshalled to the UI thread with Invoke.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using ZensaLix.GUI;
using System.IO;

namespace ZensaLix
{
    /// <summary>
    /// Keeps no socket state between calls; everything for one transfer lives in its DccFiles entry
    /// and in the locals of its worker thread.
    /// </summary>
    public class Dcc
    {
        /// <summary>
        /// Gives access to the DCC form, the output windows and the server connection; worker
        /// threads touch the UI only through Invoke on this form or the DCC form.
        /// </summary>
        readonly MainForm mainForm;
        /// <summary>
        /// Active transfers keyed by file name alone, so two transfers with the same name can't
        /// coexist even from different nicks or servers. It is read and written from the worker
        /// threads as well as through Threads.
        /// </summary>
        readonly Dictionary<string, DccFiles> threads = new Dictionary<string, DccFiles>();

        public Dcc(MainForm mainForm)
        {
            this.mainForm = mainForm;
        }

        /// <summary>
        /// Returns the live dictionary itself; removing an entry makes the running loop for that
        /// file stop at its next check, with no error message.
        /// </summary>
        public Dictionary<string, DccFiles> Threads
        { get { return threads; } }
        
        /// <summary>
        /// Callback function to handle incoming DCC requests.
        /// </summary>        
        public void Recive(string usernick, string hostIp, int hostPort, long fileSize, string filePath, 
            string fileName, string server)
        {
            // The grid row is written before the duplicate check below, so a repeated request with
            // the same file name and nick sets the existing row's status to waiting even though no
            // new transfer starts.
            WriteLine(fileName, "GET", usernick, Language.Waiting);

            DccFiles dccData = new DccFiles();
            dccData.Usernick = usernick;
            dccData.HostIp = hostIp;
            dccData.HostPort = hostPort;
            dccData.FileName = fileName;
            dccData.FilePath = filePath;
            dccData.Server = server;
            dccData.IsSend = false;
            dccData.FileSize = fileSize;
            
            if (threads.ContainsKey(fileName))
                return;

            threads.Add(fileName, dccData);

            // The worker owns the socket and the output stream and runs everything from connecting
            // to cleanup, so Recive returns at once.
            var thread = new Thread(() =>
                    {
                        Socket socket;
                        long bytesReceived = 0;
                        byte[] transferBuffer = new Byte[8192];

                        WriteLine(dccData.FileName, "GET", dccData.Usernick, Language.Connecting);

                        IPAddress ipAddress = null;
                        bool startConnection = true;
                        bool startTransfer = true;

                        // The thread ends here before any socket exists if the host text can't be
                        // parsed.
                        try { ipAddress = IPAddress.Parse(dccData.HostIp); }
                        catch (FormatException fe)
                        {
                            Tools.SDebug("Recive dcc 1: " + fe.Message);
                            MessageBox.Show("´Possibly malformed DCC request, please take a screenshot and report this at http://dev.chatclient.example" +Environment.NewLine + dccData.HostIp);
                            startConnection = false;
                        }
                        catch (SocketException se)
                        {
                            Tools.SDebug("Recive dcc 1: " + se.Message);
                            WriteLine(dccData.FileName, "GET", dccData.Usernick, Language.ConnectionFailedUnknownHost);
                            this.WriteNotify(string.Format(Language.DCCSENDFrom0ConnectionFailedUnknownHost, dccData.Usernick), dccData.Server);
                            startConnection = false;
                        }
                        if (!startConnection)
                            return;
                        IPEndPoint client = new IPEndPoint(ipAddress, dccData.HostPort);
                        socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        
                        // Both timeouts come from options, so a stalled peer makes Receive or Send
                        // throw; that lands in the outer catch and is reported with the exception
                        // text.
                        socket.ReceiveTimeout = Options.DccTimeout;
                        socket.SendTimeout = Options.DccTimeout;

                        // On failure the socket is closed and the entry removed, so the same file
                        // name can be requested again.
                        try { socket.Connect(client); }
                        catch (SocketException se)
                        {
                            Tools.SDebug("Recive dcc 2: " + se.Message);
                            WriteLine(dccData.FileName, "GET", dccData.Usernick, Language.ConnectionFailedCouldNotConnect);
                            this.WriteNotify(string.Format(Language.DCCSENDFrom0ConnectionFailedCouldNotConnect, dccData.Usernick), dccData.Server);
                            startTransfer = false;
                            socket.Close();
                            threads.Remove(dccData.FileName);
                        }
                        if (!startTransfer)
                            return;
                        
                        WriteLine(dccData.FileName, "GET", dccData.Usernick, Language.Connected);
                        try
                        {
                            bool noErrorPrompts = true;
                            // When the target exists, the user either allows deletion (File.Create
                            // then recreates the file) or picks another path. Cancelling the
                            // second dialog aborts, but the socket is still closed and the entry
                            // removed below.
                            if (File.Exists(filePath))
                            {
                                if (RtlAwareMessageBox.Show(Language.FileAllreadyExistsOverwrite, Language.Warning, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.OK)
                                {
                                    try
                                    {
                                        File.Delete(filePath);
                                        // Will overwrite file in the following File.Create line
                                    }
                                    catch (Exception ex)
                                    {
                                        Tools.SDebug("DCC GET delete current file: " + ex.Message);
                                        noErrorPrompts = false;
                                        RtlAwareMessageBox.Show(Language.CouldntOverwriteFileAbortingDCC, Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                    }
                                }
                                else // ask user for new file location
                                {
                                    // Showing this dialog from a worker thread is why the thread
                                    // is set to STA before it starts. The chosen path replaces the
                                    // captured filePath used by File.Create.
                                    OpenFileDialog saveFileDialog1 = new OpenFileDialog();
                                    saveFileDialog1.Title = Language.ChooseLocation;
                                    saveFileDialog1.FileName = filePath;
                                    saveFileDialog1.Filter = Language.AllFiles + " (*.*)|*.*";
                                    saveFileDialog1.FilterIndex = 1;
                                    saveFileDialog1.RestoreDirectory = true;

                                    if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                                    {
                                        filePath = saveFileDialog1.FileName;
                                    }
                                    else
                                    {
                                        noErrorPrompts = false;
                                        RtlAwareMessageBox.Show(Language.NoPathSelectedAbortingDCC, Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                    }
                                }
                            }

                            if (noErrorPrompts)
                            {
                                Stream outStream;
                                outStream = File.Create(filePath);

                                try
                                {
                                    // Stops when the announced size is reached, when the socket
                                    // disconnects, or when the entry has been removed from the
                                    // dictionary elsewhere.
                                    while (bytesReceived < dccData.FileSize && socket.Connected &&
                                           threads.ContainsKey(dccData.FileName))
                                    {
                                        int received = socket.Receive(transferBuffer);
                                        if (received != -1)
                                        {
                                            bytesReceived += received;
                                            // Zero bytes means the peer closed the connection
                                            // before the announced size. This is the only loop
                                            // exit reported as a failure.
                                            if (received == 0)
                                            {
                                                WriteNotify(string.Format(Language.DCCSENDFrom0TransferFailed, dccData.Usernick), dccData.Server);
                                                WriteLine(dccData.FileName, "GET", dccData.Usernick, string.Format(Language.TransferFailed, bytesReceived));
                                                break;
                                            }

                                            outStream.Write(transferBuffer, 0, received);

                                            // After each chunk the running total goes back as a
                                            // 4-byte acknowledgement. For example, 74565 bytes
                                            // (0x00012345) is sent as 00 01 23 45.
                                            socket.Send(Format(bytesReceived));
                                            // Lets anything holding this DccFiles entry see
                                            // progress while the loop runs.
                                            dccData.BytesTransfered = bytesReceived;
                                        }
                                    }
                                }
                                finally
                                {
                                    // The file is closed even when Receive throws, for example on
                                    // a timeout.
                                    outStream.Close();
                                }

                                // A transfer cut short by cancellation or disconnection gets no
                                // completion message.
                                if (bytesReceived >= dccData.FileSize)
                                {
                                    WriteNotify(string.Format(Language.DCCSENDFrom0TransferDone1Bytes, dccData.Usernick, bytesReceived), dccData.Server);
                                    WriteLine(dccData.FileName, "GET", dccData.Usernick, string.Format(Language.TransferDone0Bytes, bytesReceived));
                                }
                            }
                            socket.Close();

                            if (threads.ContainsKey(dccData.FileName))
                                threads.Remove(dccData.FileName);
                        }
                        catch (Exception e)
                        {
                            Tools.SDebug("Recive dcc 3: " + e.Message);
                            socket.Close();
                            threads.Remove(dccData.FileName);
                            // The refused branch is chosen when "refused" appears in the exception
                            // text at an index above zero. Any other error, timeouts included, is
                            // shown with its raw message.
                            if (e.Message.IndexOf("refused") > 0)
                            {
                                this.WriteNotify(string.Format(Language.DCCSENDFrom0ConnectionRefused, dccData.Usernick), dccData.Server);
                                WriteLine(dccData.FileName, "GET", dccData.Usernick, Language.ConnectionRefusedByRemoteUser);
                            }
                            else
                            {
                                this.WriteNotify(string.Format(Language.DCCSENDFrom0UnknownError1, dccData.Usernick, e.Message), dccData.Server);
                                WriteLine(dccData.FileName, "GET", dccData.Usernick, string.Format(Language.UnknownError0, e.Message));
                            }
                        }
                    }) { IsBackground = true, Name = "DCC Recive" };
            // STA is required for the OpenFileDialog the worker may show.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Open outgoing file stream and listen for incoming remote user DCC requests.
        /// </summary>        
        public void OpenStream(string usernick, string file, string server, string externalIp)
        {
            Tools.SDebug("OpenStream called");

            // Binding, announcing and sending all happen on this background thread; the caller
            // only starts it.
            var thread = new Thread(() =>
            {
                try
                {
                    Tools.SDebug("OpenStream thread started");
                    IPAddress ipAddress = IPAddress.Any;

                    // A malformed externalIp throws here and reaches the outer catch, which shows
                    // a generic error box.
                    long ipAsLong = IpAddressToLongBackwards(externalIp);

                    Socket serverSocket = null;
                    int remotePort = 0;

                    byte[] ackBuffer = new byte[4];
                    byte[] transferBuffer = new byte[8192];

                    // Tries ports from DccStartPort up to but not including DccEndPort and keeps
                    // the first that binds. A socket that fails to bind is closed but stays
                    // assigned, so the check below relies on remotePort staying 0 when nothing
                    // bound.
                    for (int port = Options.DccStartPort; port < Options.DccEndPort; port++)
                    {
                        try
                        {
                            IPEndPoint bind = new IPEndPoint(ipAddress, port);
                            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                            serverSocket.Bind(bind);

                            remotePort = port;
                            break;
                        }
                        catch (Exception e)
                        {
                            Tools.SDebug("OpenStream 1: " + e.Message);
                            if (serverSocket != null)
                                serverSocket.Close();
                        }
                    }
                    if (serverSocket != null && remotePort != 0)
                    {
                        Tools.SDebug("OpenStream Serversocket ok, remoteport ok");

                        FileStream outStream = File.OpenRead(file);

                        DccFiles dccData = new DccFiles();

                        dccData.Usernick = usernick;
                        dccData.HostIp = ipAsLong.ToString();
                        dccData.HostPort = remotePort;
                        dccData.FileSize = outStream.Length;
                        string[] files = outStream.Name.Split(Path.DirectorySeparatorChar);
                        // Only the last path component is announced, with spaces turned into
                        // underscores, because the DCC SEND line separates its fields with spaces.
                        dccData.FileName = files[files.Length - 1].Replace(" ", "_");
                        dccData.FilePath = Path.GetFullPath(file);
                        dccData.Server = server;
                        dccData.IsSend = true;

                        // A name already in the dictionary goes to the else branch, which releases
                        // the file and socket without contacting the peer.
                        if (!threads.ContainsKey(dccData.FileName))
                        {
                            threads.Add(dccData.FileName, dccData);

                            WriteLine(dccData.FileName, "SEND", dccData.Usernick, Language.Waiting);

                            Tools.SDebug("OpenStream sent: PRIVMSG " + usernick + " :" + ((char)1) + "DCC SEND " + dccData.FileName + " " + ipAsLong + " " + remotePort + " " + dccData.FileSize + ((char)1));
                            // The offer is a CTCP message: between the two char 1 delimiters come
                            // the file name, the address integer, the port and the size, in that
                            // order.
                            this.mainForm.ServerControl.SendRaw("PRIVMSG " + usernick + " :" + ((char)1) + "DCC SEND " + dccData.FileName + " " + ipAsLong + " " + remotePort + " " + dccData.FileSize + ((char)1), server);
                            
                            try
                            {
                                Tools.SDebug("OpenStream Before listen");
                                // The backlog is one connection. No timeout is set on Accept here,
                                // so the thread waits until some peer connects.
                                serverSocket.Listen(1);
                                Tools.SDebug("OpenStream After listen");
                                Socket clientSocket = serverSocket.Accept();

                                WriteLine(dccData.FileName, "SEND", dccData.Usernick, Language.Accepted);

                                int outBytes;
                                // Each pass sends one chunk and then blocks on a 4-byte Receive
                                // before reading the next. The acknowledged value is never
                                // checked; it only paces the sender. The loop ends at end of file,
                                // on disconnect, or when the entry is removed.
                                while ((outBytes = outStream.Read(transferBuffer, 0, transferBuffer.Length)) != 0 && clientSocket.Connected && threads.ContainsKey(dccData.FileName))
                                {
                                    clientSocket.Send(transferBuffer, 0, outBytes, SocketFlags.None);
                                    dccData.BytesTransfered += outBytes;
                                    clientSocket.Receive(ackBuffer);
                                }

                                clientSocket.Close();
                            }
                            catch (Exception err)
                            {
                                Tools.SDebug("OpenStream 2: " + err.Message);
                                this.WriteNotify(string.Format(Language.DCCSENDTo0UnknownError1, dccData.Usernick, err.Message), dccData.Server);
                                WriteLine(dccData.FileName, "SEND", dccData.Usernick, string.Format(Language.UnknownError0, err.Message));
                            }
                            finally
                            {
                                outStream.Close();
                                // Shutdown and Disconnect run only when the OS major version is
                                // above 4 and the minor version above 0, for example 6.1 but not
                                // 6.0. Close below runs in every case.
                                if (Environment.OSVersion.Version.Major > 4 && Environment.OSVersion.Version.Minor > 0)
                                {
                                    try
                                    {
                                        serverSocket.Shutdown(SocketShutdown.Both);
                                        serverSocket.Disconnect(true);
                                    }
                                    catch (SocketException se)
                                    {
                                        Tools.SDebug("OpenStream 3: " + se.Message);
                                    }
                                }
                                serverSocket.Close();
                            }

                            // Completion is judged by bytes handed to Send, not by the last
                            // acknowledgement received.
                            if (dccData.BytesTransfered >= dccData.FileSize)
                            {
                                this.WriteNotify(string.Format(
                                    Language.DCCSENDTo0TransferDone1Bytes,
                                    dccData.Usernick, dccData.BytesTransfered), dccData.Server);
                                WriteLine(dccData.FileName, "SEND", dccData.Usernick, string.Format(Language.TransferDone0Bytes, dccData.BytesTransfered));
                            }
                            if (threads.ContainsKey(dccData.FileName))
                                threads.Remove(dccData.FileName);
                        }
                        else
                        {
                            // Same cleanup as the finally block above, done before the error box
                            // so the file and port are free while it is shown.
                            outStream.Close();
                            if (Environment.OSVersion.Version.Major > 4 && Environment.OSVersion.Version.Minor > 0)
                            {
                                try
                                {
                                    serverSocket.Shutdown(SocketShutdown.Both);
                                    serverSocket.Disconnect(true);
                                }
                                catch (SocketException se)
                                {
                                    Tools.SDebug("OpenStream 3: " + se.Message);
                                }
                            }
                            serverSocket.Close();
                            RtlAwareMessageBox.Show(Language.FilenameAllreadyInUse, Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        }
                    }
                    else
                    {
                        RtlAwareMessageBox.Show(Language.DidNotFoundAnyAvailablePorts, Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                }
                catch (Exception e)
                {
                    Tools.SDebug("OpenStream 4: " + e.Message);
                    // Catch-all for the whole worker; without it an exception would end the
                    // background thread with no message to the user.
                    RtlAwareMessageBox.Show(@"Please report this error: " + e.Message, @"Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }) { IsBackground = true, Name = "OpenStream" };
            thread.Start();
        }

        /// <summary>
        /// Write a line to the DCC GUI datagrid.
        /// </summary>        
        public void WriteLine(string fileName, string type, string userNick, string message)
        {
            // When the DCC form isn't open, status updates are dropped rather than queued.
            if (mainForm.DccForm == null)
                return;
            try
            {
                DccForm dccForm = mainForm.DccForm;
                // Invoke blocks the calling worker until the grid update has run on the form's UI
                // thread.
                dccForm.Invoke(new MethodInvoker(() => {
                    bool found = false;
                    for (int i = 0; i < mainForm.DccForm.DataGridView1.Rows.Count; i++)
                    {
                        // Rows match on file name (column 0) and nick (column 1), ignoring case.
                        // Every matching row gets its status cell (column 3) updated, not just the
                        // first.
                        if (string.Compare(mainForm.DccForm.DataGridView1.Rows[i].Cells[0].Value.ToString(),
                                       fileName, true) == 0 &&
                            string.Compare(mainForm.DccForm.DataGridView1.Rows[i].Cells[1].Value.ToString(),
                                       userNick, true) == 0)
                        {
                            mainForm.DccForm.DataGridView1.Rows[i].Cells[3].Value = message;
                            found = true;
                        }
                    }
                    if (found) return;
                    // A new row's cells are file name, nick, type and message, the order the match
                    // above reads.
                    string[] tmp = new string[4];
                    tmp[0] = fileName;
                    tmp[1] = userNick;
                    tmp[2] = type;
                    tmp[3] = message;

                    mainForm.DccForm.DataGridView1.Rows.Add(tmp);                
                }));
            }
            catch (Exception e) { Tools.SDebug("DCC Writeline: " + e.Message); }
        }

        /// <summary>
        /// Format incoming file byte data for use with DCC transfers.
        /// </summary>
        private static byte[] Format(long bytesReceived)
        {
            // Yields the low 32 bits of the count in big-endian byte order, so counts of 4 GiB or
            // more wrap around.
            byte[] ack = new Byte[4];
            byte[] ackBuffer = BitConverter.GetBytes(NetworkUnsignedLong(bytesReceived));
            Array.Copy(ackBuffer, 0, ack, 0, 4);
            return ack;
        }

        /// <summary>
        /// Shifts the low 32 bits of a value into network byte order and returns them as a
        /// non-negative long.
        /// </summary>
        private static long NetworkUnsignedLong(long hostOrder)
        {
            // On a little-endian machine HostToNetworkOrder reverses all eight bytes, which puts
            // the low 32 bits, byte-reversed, in the upper half. Shifting right by 32 and masking
            // recovers them. For 0x00012345 the result is 0x45230100, which BitConverter writes as
            // 00 01 23 45.
            long lng = IPAddress.HostToNetworkOrder(hostOrder);
            return lng >> 32 & 0xFFFFFFFFL;
        }

        /// <summary>
        /// Convert external IP to uint value, required for DCC transfers
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static uint IpAddressToLongBackwards(String text)
        {
            IPAddress ip = IPAddress.Parse(text);
            var addr = ip.GetAddressBytes();
            uint num = (uint)addr[0] << 24;
            num = (uint)(num + (uint)(addr[1] << 16));
            num = (uint)(num + (uint)(addr[2] << 8));
            num = (uint)(num + (uint)addr[3]);
            return num;
        }

        /// <summary>
        /// Adds DCC connection notifications to the configured window.
        /// </summary>
        private void WriteNotify(string str, string server)
        {
            // Runs the insert on the main form's thread into the output window that InputControl
            // returns for this server. Exceptions, such as one from a disposed form, are only
            // logged.
            try
            {
                mainForm.Invoke(new MethodInvoker(() =>
                    mainForm.Messages.Insert(null, str, mainForm.InputControl.GetOutputWin(6, server), 3, false,
                                             -1, DateTime.Now)
                    ));
            }
            catch (Exception err) { Tools.SDebug("DCCC WriteNotify: " + err.Message); }
        }
    }
}
