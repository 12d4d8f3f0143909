/*
 * Runs one IRC connection per server window name, each on its own background thread. That thread
 * resolves the host, opens a TCP socket, sends USER and NICK, then reads lines and hands each to
 * mainForm.ParseInput on the UI thread. It stops when the window's key leaves Sockets or the
 * socket disconnects. The Sockets and StreamWriters tables are shared between these threads and UI
 * callers: SendRaw writes only when both hold the window, and Disconnect and DisconnectAll send
 * QUIT through it. After the loop, the thread closes the streams, marks the server's channel
 * windows inactive and removes both entries.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Windows.Forms;

namespace IRC {
	
	// Control class for connections.

	/// <summary>
	/// Class controling server connections.
	/// </summary>

	public class ServerControl {
		
		/// <summary>
		/// Maps a server window name to its socket. The key is present from just before the connect
		/// attempt until cleanup, and IsConnected and the read loop both test it.
		/// </summary>
		public Hashtable Sockets;

		/// <summary>
		/// Holds a writer only after a successful connect, so SendRaw silently does nothing while a
		/// connection is still being made.
		/// </summary>
		private Hashtable StreamWriters;

		private MainForm mainForm;
		
		public ServerControl(MainForm _mainForm) {			
			mainForm = _mainForm;

			Sockets = new Hashtable();
			StreamWriters = new Hashtable();
		}

		/// <summary>
		/// Connect to new server.
		/// </summary>
		/// <param name="_Host">Address to connect to.</param>
		/// <param name="_Port">Port to connect to.</param>
		/// <param name="_Window">Server window name.</param>
		public void Connect(string _Host, int _Port, string _Window) {
			
			Thread WorkerThread = new Thread(delegate() {

				// Marks the window connected at the start. The matching toggle near the end of the
				// thread clears it on every exit path.
				if (!mainForm.windowControl.CheckConnected(_Window)) {
						mainForm.windowControl.ToggleConnected(_Window);
				}

				IPAddress ipAddress = null;

				string InputLine = null;
				string aNick = mainForm.UserNick;
				string aMore = mainForm.RealName;


				bool HostResolved = true;
				bool NoError = true;


				mainForm.Invoke(new MethodInvoker(delegate() {
					mainForm.Show(null,"Looking up "+_Host+"...",_Window,0, false);
				}));

				// A blank host skips DNS entirely and is reported the same way as a failed lookup.
				if (_Host.Trim() == "") {
					HostResolved = false;
					mainForm.Invoke(new MethodInvoker(delegate() {
						mainForm.Show(null,"Unknown host...",_Window,0, false);
					}));
				}
				else {
					try {
						// Only the first resolved address is used, and its AddressFamily decides
						// whether the socket below is IPv4 or IPv6.
						ipAddress = Dns.GetHostEntry(_Host).AddressList[0];
					}
					catch (SocketException) {
						HostResolved = false;
						mainForm.Invoke(new MethodInvoker(delegate() {
							mainForm.Show(null,"Unknown host...",_Window,0, false);
						}));
					}
				}

				// Did we manAge to resolve the host?
				if(HostResolved && !Sockets.ContainsKey(_Window)) {

					// Create endpoint
					IPEndPoint hostEndpoint = new IPEndPoint(ipAddress,_Port);

					// Create socket
					Socket MySocket = new Socket(ipAddress.AddressFamily,SocketType.Stream,ProtocolType.Tcp);
					

					// Connect socket
					
					Sockets.Add(_Window,MySocket);
					
					mainForm.Invoke(new MethodInvoker(delegate() {
						mainForm.Show(null,"Connecting to "+_Host+" ("+ipAddress.ToString()+") port "+_Port+"..",_Window,0,false);
					}));
					
					// The socket is already in Sockets during this attempt. On failure it is
					// removed again and NoError stays false, so the read loop is skipped.
					try {

						MySocket.Connect(hostEndpoint);
					}
					catch (SocketException) {
						NoError = false;
						Sockets.Remove(_Window);
						mainForm.Invoke(new MethodInvoker(delegate() {
							mainForm.Show(null,"Connection failed.",_Window,0, false);
						}));
					}
					if (NoError == true) {
						mainForm.Invoke(new MethodInvoker(delegate() {
							mainForm.Show(null,"Connected. Now logging in...",_Window,0, false);
						}));

						// Create a NetworkStream that owns socket and will AutoClose it
						NetworkStream ns = new NetworkStream(MySocket);
						
						// Create a StreamReader for convenient buffering and reading
						StreamReader sr = new StreamReader(ns,System.Text.Encoding.Default);
						
						// Create a print stream for convenient writing
						StreamWriter sw = new StreamWriter(ns,System.Text.Encoding.Default);
						
						// Don't buffer output
						sw.AutoFlush = true;
						StreamWriters.Add(_Window,sw);

						// Login
						sw.WriteLine("USER "+aNick+" 2 3 :"+aMore);
						// Logs in with the user's nick and real name. AutoFlush sends each line
						// immediately.
						sw.WriteLine("NICK "+aNick);
						
						// Removing the window's key, as DisconnectAll does, ends this loop, but
						// only after the current ReadLine returns or throws.
						while(Sockets.ContainsKey(_Window) && MySocket.Connected) {
							
							if (!Sockets.ContainsKey(_Window) || !MySocket.Connected) { break; }
							
							try {
								// Read next command from the server
								InputLine = sr.ReadLine();
								// End of stream: the server closed the connection.
								if (InputLine == null) { break; }
							}
							catch {
								// A read error is treated like a blank line. The loop then
								// re-checks Connected and the Sockets key to decide whether to go
								// on.
								InputLine = null;
							}
						
							if (InputLine != null && InputLine.Length > 0 && InputLine.Trim() != "") {
								// Instantly process commands
							
							if (mainForm != null) {
									try {
									// Invoke blocks until ParseInput finishes on the UI thread, so
									// lines are handled strictly in order. Any exception is
									// swallowed so the reader keeps running.
									mainForm.Invoke(new MethodInvoker(delegate() {
										mainForm.ParseInput(InputLine, _Window);
										})
									);
									} catch { }

							}
							InputLine = "";	
							}
							// Pauses for mainForm.SleepTimer after every line, including blank
							// ones.
							Thread.Sleep(mainForm.SleepTimer);
						}
						
						// Cleanup all
						try {
							ns.Close();
							ns = null;
							sr.Close();
							sr = null;
							sw.Close();
							sw = null;

							if(MySocket.Connected == true) {
								MySocket.Shutdown(SocketShutdown.Both);
								MySocket.Close();
								MySocket = null;
							}

							// Window names have the form name¦server. Only windows for this server
							// whose name part starts with '#' are made inactive and shown
							// "Disconnected...".
							int WindowCount = mainForm.windowControl.GetWindowCount();
							
							for (int j=0; j < WindowCount; j++) {
								string aWindow;
								if (mainForm.windowControl.GetWindowFromInt(j) != null) {
									aWindow = mainForm.windowControl.GetWindowFromInt(j);
									string[] aParam = aWindow.Split('¦');

									if (aParam.Length > 1 && aParam[1].ToLower() == _Window.ToLower()) {
										if (mainForm.windowControl.CheckWindow(aWindow)) {

											if (aParam[0].StartsWith("#")) {

												mainForm.Invoke(new MethodInvoker(delegate() {
													mainForm.windowControl.ToggleActive(aParam[0]+"¦"+aParam[1]);
													mainForm.Show(null,"Disconnected...",aParam[0]+"¦"+aParam[1],0, false);
												}));
											}
										}
									}
								}
							}
						}
						catch (SocketException err) {
							MessageBox.Show(err.Message);
						}
		
						// Removing these entries last makes IsConnected false and turns SendRaw
						// into a no-op for this window.
						if (StreamWriters.ContainsKey(_Window)) {
							StreamWriters.Remove(_Window);
						}
						
						if (Sockets.ContainsKey(_Window)) {
							Sockets.Remove(_Window);
						}

					}
				}
	
				// Reached after every outcome: a failed lookup, a failed connect, an existing
				// socket for the window, or the end of the read loop.
				if (mainForm != null) {
					try {
					mainForm.Invoke(new MethodInvoker(delegate() {
						mainForm.Show(null,"Disconnected...",_Window,0,false);
					}));
					} catch { }
				}

				if (mainForm.windowControl.CheckConnected(_Window)) {
					mainForm.windowControl.ToggleConnected(_Window);
				}

				ipAddress = null;

			});
			// A background thread does not keep the process alive once the UI exits.
			WorkerThread.IsBackground = true;
			WorkerThread.Start();
			WorkerThread = null;
		}
			
		public void DisconnectAll(string _Message) {
			Socket aSocket = null;
			for (int i=0; i < mainForm.windowControl.GetWindowCount(); i++) {
				// Treats every window not starting with '#' or '!' as a server window. It sends
				// QUIT, then drops and closes that window's socket, which stops its read loop.
				if (mainForm.windowControl != null && mainForm.windowControl.GetWindowFromInt(i) != null && !mainForm.windowControl.GetWindowFromInt(i).StartsWith("#") && !mainForm.windowControl.GetWindowFromInt(i).StartsWith("!")) {
					SendRaw("QUIT :"+_Message,mainForm.windowControl.GetWindowFromInt(i));
					aSocket = (Socket)Sockets[mainForm.windowControl.GetWindowFromInt(i)];
					Sockets.Remove(mainForm.windowControl.GetWindowFromInt(i));
					if (aSocket != null && aSocket.Connected) {
						aSocket.Shutdown(SocketShutdown.Both);
						aSocket.Close();
						aSocket = null;
					}
				}
			}
			aSocket = null;
		}

		/// <summary>
		/// Disconnect server.
		/// </summary>
		/// <param name="_Server">Address.</param>
		/// <param name="_Message">Disconnect message.</param>
		public void Disconnect(string _Server, string _Message) {
			
			// Only sends QUIT and does not close the socket. The read loop ends once the server
			// closes the connection.
			SendRaw("QUIT :"+_Message,_Server);

			// Disconnect all channels
			string[] aParam;

			string DisconnectString = null;

			int WindowCount = mainForm.windowControl.GetWindowCount();

			for (int i=0; i < WindowCount; i++) {
				if (mainForm.windowControl.GetWindowFromInt(i) != null) {
					aParam = mainForm.windowControl.GetWindowFromInt(i).Split('¦');
					// Collects the active windows of this server unless KeepOpen is set. For
					// example, "#a¦srv" and "#b¦srv" build "#a¦srv£#b¦srv£".
					if (aParam.Length > 1 && aParam[1].ToLower() == _Server.ToLower() && mainForm.windowControl.IsActive(aParam[0]+"¦"+aParam[1]) && !mainForm.KeepOpen) {
						DisconnectString += aParam[0]+"¦"+aParam[1]+"£";
					}
				}
			}
			WindowCount = 0;
			aParam = null;

			if (DisconnectString != null) {
				if (DisconnectString.EndsWith("£")) {
					// Drops the trailing '£' so the split below gives no empty last entry.
					DisconnectString = DisconnectString.Substring(0,DisconnectString.Length - 1);
				}
			}

			if (DisconnectString != null) {
				aParam = DisconnectString.Split('£');
			}

			if (DisconnectString != null) {
				for (int i=0; i < aParam.Length; i ++) {	
					if(aParam[i].Trim() != null && aParam[i].Trim() != "") {
						mainForm.windowControl.RemoveWindow(aParam[i]);
					}
				}
			}

			DisconnectString = null;
			aParam = null;
		}

		/// <summary>
		/// Checks if server is connected or not.
		/// </summary>
		/// <param name="_Server">Address to check.</param>
		
		public bool IsConnected(string _Server) {
			// Also true while a connect is in progress, because the key is added before Connect is
			// called.
			if (Sockets.ContainsKey(_Server)) {
				return true;
			}
			else {
				return false;
			}
		}

		/// <summary>
		/// Send raw string to server.
		/// </summary>
		/// <param name="_Message">Message to send.</param>
		/// <param name="_Server">Server to send to.</param>
		public void SendRaw(string _Message, string _Server) {
			// Needs both entries and a connected socket. Otherwise the message is silently
			// dropped.
			if (Sockets.ContainsKey(_Server) && StreamWriters.ContainsKey(_Server)) {
				Socket aSocket = (Socket)Sockets[_Server];
				if (aSocket.Connected) {

					StreamWriter streamWriter = (StreamWriter)StreamWriters[_Server];
					
					streamWriter.WriteLine(_Message);
					// Echoes each outgoing line to the raw log window on that window's thread,
					// when the window exists.
					if (mainForm.rawLog != null) {
						mainForm.rawLog.Invoke(new MethodInvoker(delegate() {
							mainForm.rawLog.AddLine(_Message,true);
						}));
					}
					streamWriter = null;

				}

				aSocket = null;
			}
		}
	}
}
