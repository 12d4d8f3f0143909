/*
 * Drives the ZensaLix client end to end from xUnit. One real MainForm runs on its own STA UI
 * thread, and tests reach into it through ProgramHost.Ui and poll its state with WaitFor. Each
 * test sets up a loopback IrcPeer as a fake server, or starts ngircd, and issues commands with
 * Scripting.ExecuteAlias as if they were typed. It then checks both the raw lines the client sends
 * and the Server objects and window text the client updates. Register and Welcome script the
 * accept, NICK/USER and 001/005/376 exchange that most tests need first, and Disconnect ends each
 * connection with /quit. Tests that change static options or retry times restore them in finally
 * blocks, because every test in the Program collection shares the form and these statics.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;

namespace ZensaLix.Tests
{
    /// <summary>
    /// The program's main window, started once on its own UI thread as Program.Main starts it,
    /// with a config folder of its own. The IRC core raises its handlers through this form.
    /// </summary>
    internal static class ProgramHost
    {
        /// <summary>
        /// Created lazily by the first Form access and kept for the rest of the process; it is
        /// assigned on the UI thread inside Start, before that thread signals ready.
        /// </summary>
        private static MainForm form;

        /// <summary>
        /// Reading Form starts the window on first use. On every read it then re-points
        /// Options.Options.MainForm at this instance, so the code under test finds this form.
        /// </summary>
        internal static MainForm Form
        {
            get
            {
                if (form == null)
                    Start();
                // Other tests may have put another form here.
                Options.Options.MainForm = form;
                return form;
            }
        }

        /// <summary>
        /// Runs func synchronously on the UI thread through Control.Invoke and casts the boxed
        /// result back. An exception thrown inside func surfaces on the calling test thread.
        /// </summary>
        internal static T Ui<T>(Func<T> func)
        {
            return (T)Form.Invoke(func);
        }

        /// <summary>
        /// Same as Ui&lt;T&gt; for work with no result; the calling thread blocks until the action
        /// has run on the UI thread.
        /// </summary>
        internal static void Ui(Action action)
        {
            Form.Invoke(action);
        }

        /// <summary>
        /// Polls a condition on the UI thread until it holds.
        /// </summary>
        internal static void WaitFor(Func<bool> condition, string what, int seconds = 10)
        {
            // Each check runs on the UI thread, so it reads state the way the client's handlers
            // leave it there. Between checks the test thread sleeps 20 ms. With the default 10
            // seconds, a condition still false after about 10 s throws a TimeoutException naming
            // what was awaited. Conditions may call Ui or WindowText themselves, because Invoke
            // from the UI thread runs inline.
            var watch = Stopwatch.StartNew();
            while (!Ui(condition))
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException("waited for " + what);
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The text a window shows, one line per shown line.
        /// </summary>
        internal static string WindowText(string window)
        {
            // A window that does not exist, or has no text view, yields an empty string rather
            // than an error. A WaitFor on its text therefore stays false until the window appears.
            return Ui(() =>
            {
                var textView = WindowControl.GetFormWindow(window)?.TextView;
                if (textView == null)
                    return string.Empty;
                // Reads each formatted line index from 0 to Count-1 with GetLine(i, false, false)
                // and joins the lines with \n; three shown lines give a string with two \n
                // separators.
                return string.Join("\n", Enumerable.Range(0, textView.FormattedLines.Count).Select(i => textView.GetLine(i, false, false)));
            });
        }

        /// <summary>
        /// Creates a fresh temporary config folder and writes its path into Program's private
        /// static confDir by reflection, so the form reads and writes its config there. It also
        /// switches off the two checks that would stop or block startup.
        /// </summary>
        private static void Start()
        {
            var dir = Path.Combine(Path.GetTempPath(), "zl-program-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            typeof(Program).GetField("confDir", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, dir);
            // Under Mono every process has mono as its main module, so the one-copy check would
            // take any other Mono process for a running copy.
            Options.General.OnlyOneCopy = false;
            // The quick-connect dialog is modal and would hold the UI thread.
            QuickConnect.ShowQuickConnect = false;

            // ready is set either by the first Application.Idle after the form's message loop
            // starts or by a startup exception, so the test thread waits for whichever comes
            // first.
            var ready = new ManualResetEvent(false);
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    form = new MainForm();
                    // The handler unhooks itself before signalling, so only the first idle tick
                    // sets ready.
                    EventHandler idle = null;
                    idle = (s, e) =>
                    {
                        Application.Idle -= idle;
                        ready.Set();
                    };
                    Application.Idle += idle;
                    // Application.Run blocks this thread for the life of the form; its message
                    // loop is what delivers every later Invoke and BeginInvoke call.
                    Application.Run(form);
                }
                catch (Exception e)
                {
                    error = e;
                    ready.Set();
                }
            }) { IsBackground = true, Name = "UI" };
            // WinForms needs a single-threaded apartment on the thread that creates and runs its
            // controls.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Fails after 60 seconds with neither signal. An exception caught on the UI thread is
            // rethrown here wrapped, so the first test that touches Form reports why the form
            // never came up.
            if (!ready.WaitOne(60000))
                throw new TimeoutException("MainForm did not show");
            if (error != null)
                throw new InvalidOperationException("MainForm failed", error);
            // The UI thread waits in native code, so the test domain could not unload while its
            // message loop runs.
            AppDomain.CurrentDomain.DomainUnload += (s, e) =>
            {
                // ExitThread is posted to the UI thread's own loop, which ends Application.Run
                // there; the unload then waits up to 10 seconds for that thread to finish.
                form.BeginInvoke(new MethodInvoker(Application.ExitThread));
                thread.Join(10000);
            };
        }
    }

    /// <summary>
    /// A line-based peer over 127.0.0.1: the test plays the IRC server (listening) or another
    /// client (connecting), sends lines and reads what the other side wrote.
    /// </summary>
    internal sealed class IrcPeer : IDisposable
    {
        /// <summary>
        /// Null for peers made by Connect. Port and Accept need it, so only peers made by Listen
        /// can use them.
        /// </summary>
        private readonly TcpListener listener;
        /// <summary>
        /// Filled by the reader thread started in Open with one entry per line, its CRLF already
        /// stripped by ReadLine. Expect drains it, and lines that Expect skips are gone for good.
        /// </summary>
        private readonly BlockingCollection<string> received = new BlockingCollection<string>();
        /// <summary>
        /// Set by Open, so Send, Drop and RemotePort need Accept or Connect to have run first.
        /// </summary>
        private TcpClient client;
        private Stream stream;

        private IrcPeer(TcpListener listener)
        {
            this.listener = listener;
        }

        /// <summary>
        /// Listen binds port 0 so the OS picks a free port; this reads back the port it picked.
        /// </summary>
        internal int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>
        /// The port the other side of the accepted connection uses.
        /// </summary>
        internal int RemotePort => ((IPEndPoint)client.Client.RemoteEndPoint).Port;

        internal static IrcPeer Listen()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return new IrcPeer(listener);
        }

        /// <summary>
        /// Connects at once and starts reading, for a test that plays a second IRC user or queries
        /// identd.
        /// </summary>
        internal static IrcPeer Connect(int port)
        {
            var peer = new IrcPeer(null);
            peer.Open(new TcpClient("127.0.0.1", port));
            return peer;
        }

        internal void Accept()
        {
            // Waits up to 10 seconds for the client under test to connect and fails the test
            // otherwise. Accept may be called again after Drop, which is how the reconnect tests
            // take the second connection.
            var task = listener.AcceptTcpClientAsync();
            Assert.True(task.Wait(10000), "the client did not connect");
            Open(task.Result);
        }

        internal void Send(string line)
        {
            // Each line is written as UTF-8 with the CRLF ending that IRC uses to frame its lines.
            var bytes = Encoding.UTF8.GetBytes(line + "\r\n");
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads lines until one starts with the given text, and returns it.
        /// </summary>
        internal string Expect(string start, int seconds = 10)
        {
            // The whole wait shares one deadline. Each TryTake gets only the time left, so a
            // stream of non-matching lines cannot stretch it. Non-matching lines are thrown away:
            // Expect("PART ") skips a MODE line that arrived before it.
            var watch = Stopwatch.StartNew();
            while (true)
            {
                var left = TimeSpan.FromSeconds(seconds) - watch.Elapsed;
                if (left <= TimeSpan.Zero || !received.TryTake(out var line, left))
                    throw new TimeoutException("no line starting with " + start);
                if (line.StartsWith(start, StringComparison.Ordinal))
                    return line;
            }
        }

        /// <summary>
        /// Closes the accepted connection; the listener stays open for the next one.
        /// </summary>
        internal void Drop()
        {
            // The client under test sees its link close; the reconnect tests rely on this to
            // trigger the client's retry.
            client.Close();
        }

        /// <summary>
        /// Closes whichever of the two this peer has; once the listener is stopped, later connects
        /// to its port are refused.
        /// </summary>
        public void Dispose()
        {
            client?.Close();
            listener?.Stop();
        }

        /// <summary>
        /// Open replaces client and stream, so after a Drop and a new Accept, Send goes to the new
        /// connection. The reader is a background thread, so it never keeps the process alive. When
        /// its socket closes, ReadLine returns null or throws, and either way the thread ends
        /// without reporting anything.
        /// </summary>
        private void Open(TcpClient tcpClient)
        {
            client = tcpClient;
            stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.UTF8);
            new Thread(() =>
            {
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                        received.Add(line);
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }
    }

    /// <summary>
    /// Debian's ngircd listening on 127.0.0.1 on a free port, with its config file in a folder of
    /// its own; Dispose stops it and removes the folder.
    /// </summary>
    internal sealed class Ngircd : IDisposable
    {
        /// <summary>
        /// A unique folder per instance, so the config and pid file of one ngircd never collide
        /// with another's.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "zl-ngircd-" + Guid.NewGuid().ToString("N"));
        private readonly Process process;

        internal Ngircd()
        {
            Directory.CreateDirectory(dir);
            Port = IrcTests.FreePort();
            var conf = Path.Combine(dir, "ngircd.conf");
            File.WriteAllText(conf, "[Global]\nName = irc.test\nInfo = test\nListen = 127.0.0.1\nPorts = " + Port +
                "\nMotdPhrase = test\nPidFile = " + Path.Combine(dir, "pid") +
                "\n[Options]\nPAM = no\nIdent = no\nDNS = no\n[Limits]\nMaxConnectionsIP = 0\n");
            // -f points ngircd at the config written above. Its output and error streams are
            // redirected and read asynchronously, so the pipes keep draining while it runs.
            process = Process.Start(new ProcessStartInfo("ngircd", "-n -f " + conf)
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // The constructor returns only once a TCP connect to the port succeeds, or throws
            // after about 10 seconds of refusals.
            IrcTests.WaitForPort(Port);
        }

        internal int Port { get; }

        public void Dispose()
        {
            // Killing the process stops the server. The folder is then removed with its config and
            // pid file.
            process.Kill();
            process.WaitForExit(5000);
            process.Dispose();
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// xUnit runs the tests of one collection one at a time. These tests depend on that, because
    /// they share ProgramHost's single form and the static options they change.
    /// </summary>
    [Collection("Program")]
    public class IrcTests
    {
        /// <summary>
        /// Shared counter behind the me&lt;n&gt; and pal&lt;n&gt; nicks. It is bumped with
        /// Interlocked, so successive calls give me1, me2 and so on, and no nick repeats within the
        /// run.
        /// </summary>
        private static int nickCount;

        /// <summary>
        /// Connection job against a real server: /server as typed, registration, the auto-join,
        /// a message out from the channel window and one in from another user.
        /// </summary>
        [Fact]
        public void ConnectsRegistersJoinsAndTalksOnALocalServer()
        {
            using (var ngircd = new Ngircd())
            {
                var port = ngircd.Port;
                // -j #zl makes /server join #zl once registered, so the JOIN awaited below is sent
                // by the client itself.
                var server = ConnectCommand(port, "zlnick", "-j #zl");
                ProgramHost.WaitFor(() => server.IsRegistered, "001");
                ProgramHost.WaitFor(() => server.Channels.ContainsKey("#zl"), "our JOIN");
                // A channel window's name is the channel, a ¦ and the server's name; the other
                // tests build their window names the same way.
                var window = "#zl¦" + server.Name;

                using (var peer = IrcPeer.Connect(port))
                {
                    // The peer registers as a plain second user. The 366 (end of NAMES) shows that
                    // its JOIN has completed on the server.
                    peer.Send("NICK peer");
                    peer.Send("USER peer 0 * :Peer");
                    peer.Expect(":irc.test 001 ");
                    peer.Send("JOIN #zl");
                    peer.Expect(":irc.test 366 ");
                    ProgramHost.WaitFor(() => server.Channels["#zl"].Users.ContainsKey("peer"), "peer in the nick list");

                    // /msg runs on the UI thread with the channel window as its context. The peer
                    // then receives it with the client's nick!user@host prefix, so Expect matches
                    // on ":zlnick!".
                    ProgramHost.Ui(() => IRC.Scripting.Scripting.ExecuteAlias("/msg #zl hello from the client", window));
                    Assert.EndsWith(" PRIVMSG #zl :hello from the client", peer.Expect(":zlnick!"));

                    peer.Send("PRIVMSG #zl :hello from peer");
                    ProgramHost.WaitFor(() => ProgramHost.WindowText(window).Contains("hello from peer"), "peer's text in the channel window");
                }
                Disconnect(server);
            }
        }

        [Fact]
        public void JoinAddsChannelAndUsers()
        {
            using (var fake = IrcPeer.Listen())
            {
                var server = Register(fake, out var nick);
                // A JOIN whose prefix is our own nick creates the channel and opens its window.
                fake.Send(":" + nick + "!u@127.0.0.1 JOIN #jt");
                ProgramHost.WaitFor(() => server.Channels.ContainsKey("#jt"), "channel");
                // The client asks for the channel modes after its own join.
                fake.Expect("MODE #jt");
                var window = "#jt¦" + server.Name;
                Assert.True(ProgramHost.Ui(() => WindowControl.GetFormWindow(window) != null), "channel window");

                // bob's ident and host come from the nick!ident@host prefix, as the asserts below
                // check.
                fake.Send(":bob!bobid@bob.host JOIN #jt");
                ProgramHost.WaitFor(() => server.Channels["#jt"].Users.ContainsKey("bob"), "bob in the channel");
                var bob = server.Users["bob"];
                Assert.Equal("bobid", bob.Ident);
                Assert.Equal("bob.host", bob.Host);
                Assert.True(bob.Channels.ContainsKey("#jt"));
                Assert.True(server.Users[nick].Channels.ContainsKey("#jt"));
                // The join line shows the nick followed by ident@host in parentheses.
                ProgramHost.WaitFor(() => ProgramHost.WindowText(window).Contains("bob (bobid@bob.host) joins #jt"), "join line");
                Disconnect(server);
            }
        }

        [Fact]
        public void PrivmsgGoesToTheChannelWindowAndToAQueryWindow()
        {
            using (var fake = IrcPeer.Listen())
            {
                var server = Register(fake, out var nick);
                Join(fake, server, nick, "#pm");

                fake.Send(":bob!b@bob.host PRIVMSG #pm :hello channel");
                ProgramHost.WaitFor(() => ProgramHost.WindowText("#pm¦" + server.Name).Contains("hello channel"), "channel text");

                // A PRIVMSG addressed to our nick rather than a channel opens a query window,
                // whose name is built from bob and the server name. The text must appear there and
                // not in the channel window.
                fake.Send(":bob!b@bob.host PRIVMSG " + nick + " :hello you");
                var query = "\u0002bob¦" + server.Name;
                ProgramHost.WaitFor(() => ProgramHost.WindowText(query).Contains("hello you"), "query text");
                Assert.DoesNotContain("hello you", ProgramHost.WindowText("#pm¦" + server.Name));
                Disconnect(server);
            }
        }

        [Fact]
        public void ModeSetsAndTakesChannelStatus()
        {
            using (var fake = IrcPeer.Listen())
            {
                var server = Register(fake, out var nick);
                Join(fake, server, nick, "#mt");
                fake.Send(":bob!b@bob.host JOIN #mt");
                ProgramHost.WaitFor(() => server.Channels["#mt"].Users.ContainsKey("bob"), "bob in the channel");
                var bob = server.Channels["#mt"].Users["bob"];

                // +ov with two arguments gives bob both statuses; each mode letter takes the next
                // argument in order.
                fake.Send(":op!o@op.host MODE #mt +ov bob bob");
                ProgramHost.WaitFor(() => bob.IsOperator && bob.HasVoice, "+ov");
                ProgramHost.WaitFor(() => ProgramHost.WindowText("#mt¦" + server.Name).Contains("op sets mode +ov bob bob"), "mode line");
                // With PREFIX=(ov)@+ from Welcome, the op sign is shown ahead of voice when a nick
                // has both.
                Assert.Equal("@bob", bob.ChannelNick);
                Assert.False(ProgramHost.Ui(() => IrcCore.IsOperator(server.Channels["#mt"])));

                // -o+o in one line takes op from bob and gives it to our own nick. bob keeps
                // voice, so his shown nick changes to +bob.
                fake.Send(":op!o@op.host MODE #mt -o+o bob " + nick);
                ProgramHost.WaitFor(() => !bob.IsOperator, "-o");
                Assert.True(bob.HasVoice);
                Assert.Equal("+bob", bob.ChannelNick);
                ProgramHost.WaitFor(() => IrcCore.IsOperator(server.Channels["#mt"]), "+o on us");
                Disconnect(server);
            }
        }

        /// <summary>
        /// CTCP VERSION gets a notice with the version, and none while "Disable CTCP reply" is on.
        /// </summary>
        [Fact]
        public void CtcpVersionIsAnsweredWithANoticeUnlessRepliesAreDisabled()
        {
            using (var fake = IrcPeer.Listen())
            {
                var server = Register(fake, out var nick);
                fake.Send(":bob!b@bob.host PRIVMSG " + nick + " :\u0001VERSION\u0001");
                var reply = fake.Expect("NOTICE bob :\u0001VERSION ");
                Assert.Equal("NOTICE bob :\u0001VERSION ZensaLix " + Constants.FullVersion + "\u0001", reply);

                // DisableCtcp is a static option shared with the other tests, so the finally block
                // turns it back off even when an assert fails.
                Options.General.DisableCtcp = true;
                try
                {
                    fake.Send(":bob!b@bob.host PRIVMSG " + nick + " :\u0001VERSION\u0001");
                    // The request is shown before its reply would go out.
                    ProgramHost.WaitFor(() => WindowControl.Windows.Sum(w => Regex.Matches(ProgramHost.WindowText(w.Name), "CTCP VERSION from bob").Count) == 2, "the second request shown");
                    // The raw NOTICE must be the next NOTICE the fake reads. A CTCP reply to the
                    // second request would arrive first and fail the Equal.
                    ProgramHost.Ui(() => IRC.Scripting.Scripting.ExecuteAlias("/raw NOTICE bob :after", server.Name));
                    Assert.Equal("NOTICE bob :after", fake.Expect("NOTICE bob :"));
                }
                finally
                {
                    Options.General.DisableCtcp = false;
                }
                Disconnect(server);
            }
        }

        /// <summary>
        /// /part in a channel window: the server's PART closes the window, and no second PART
        /// follows.
        /// </summary>
        [Fact]
        public void PartSendsOnePart()
        {
            using (var fake = IrcPeer.Listen())
            {
                var server = Register(fake, out var nick);
                Join(fake, server, nick, "#pa");
                var window = "#pa¦" + server.Name;
                // /part runs with the channel window as context; the client should send PART #pa
                // once and then wait for the server's echo.
                ProgramHost.Ui(() => IRC.Scripting.Scripting.ExecuteAlias("/part #pa", window));
                fake.Expect("PART #pa");
                // The server's echo of our own PART is what closes the window.
                fake.Send(":" + nick + "!u@127.0.0.1 PART #pa :Leaving");
                ProgramHost.WaitFor(() => WindowControl.GetFormWindow(window) == null, "the window closed");
                // PART #after is a marker. If the echo had made the client send another PART #pa,
                // Expect("PART ") would return that line first and the Equal would fail.
                ProgramHost.Ui(() => IRC.Scripting.Scripting.ExecuteAlias("/raw PART #after", server.Name));
                Assert.Equal("PART #after", fake.Expect("PART "));
                Disconnect(server);
            }
        }

        /// <summary>
        /// Notify through ISON: a 303 reply naming the nick shows its online line in the server
        /// window, and the next one without it shows its offline line.
        /// </summary>
        [Fact]
        public void NotifyShowsOnlineAndOfflineLinesFromIson()
        {
            using (var fake = IrcPeer.Listen())
            {
                var server = Register(fake, out var nick);
                // A fresh pal nick keeps this notify entry from matching one left over from
                // another test.
                var pal = "pal" + Interlocked.Increment(ref nickCount);
                // lines(n) holds once exactly n lines of the server window end with a space and
                // the pal nick. The online line gives one such line and the offline line gives the
                // second.
                Func<bool> lines(int count) => () => ProgramHost.WindowText(server.Name).Split('\n').Count(l => l.TrimEnd().EndsWith(" " + pal)) == count;
                try
                {
                    ProgramHost.Ui(() => IRC.Scripting.Scripting.ExecuteAlias("/notify " + pal, server.Name));
                    fake.Expect("ISON " + pal);
                    // 303 is the ISON reply; a list that names pal marks it online.
                    fake.Send(":fake.srv 303 " + nick + " :" + pal);
                    ProgramHost.WaitFor(lines(1), "the online line");

                    // The ping thread asks again each minute.
                    ProgramHost.Ui(() => Utils.Notify.Start(server, false, true));
                    fake.Expect("ISON " + pal);
                    // An empty 303 list means pal is no longer online, which must add the offline
                    // line.
                    fake.Send(":fake.srv 303 " + nick + " :");
                    ProgramHost.WaitFor(lines(2), "the offline line");
                }
                finally
                {
                    // The notify list is shared state, so pal is removed even when the test fails.
                    ProgramHost.Ui(() => IRC.Scripting.Scripting.ExecuteAlias("/notify -r " + pal, server.Name));
                }
                Disconnect(server);
            }
        }

        /// <summary>
        /// After the link drops and the automatic reconnect registers again, /quit sends QUIT
        /// with its reason.
        /// </summary>
        [Fact]
        public void QuitAfterAReconnectSendsQuitWithTheReason()
        {
            // AutoRetryTime is static. It is set to 1 so the reconnect comes quickly, and the
            // finally block restores the old value.
            var retryTime = IrcCore.AutoRetryTime;
            IrcCore.AutoRetryTime = 1;
            try
            {
                using (var fake = IrcPeer.Listen())
                {
                    var server = Register(fake, out var nick);
                    // Dropping the accepted link makes the client reconnect. The listener is still
                    // open, so Welcome accepts the new connection and registers it again.
                    fake.Drop();
                    Welcome(fake, server, nick);
                    Disconnect(server);
                    // The /quit bye from Disconnect must reach the new connection as QUIT :bye.
                    Assert.Equal("QUIT :bye", fake.Expect("QUIT"));
                }
            }
            finally
            {
                IrcCore.AutoRetryTime = retryTime;
            }
        }

        /// <summary>
        /// A network whose first server refuses the connection: the retry goes to its second.
        /// </summary>
        [Fact]
        public void NetworkRetryConnectsToItsNextServer()
        {
            var retryTime = IrcCore.AutoRetryTime;
            IrcCore.AutoRetryTime = 1;
            try
            {
                using (var fake = IrcPeer.Listen())
                {
                    var nick = "me" + Interlocked.Increment(ref nickCount);
                    var network = new Options.Networks.Network("zlnet") { Nick = nick, Username = "zluser", Fullname = "Zl Test" };
                    // The first server's port comes from FreePort with nothing listening there, so
                    // the connect to it is refused; the second server is the fake.
                    network.Servers.Add(new Options.Networks.NetworkServer { Hostname = "127.0.0.1", Ports = FreePort().ToString() });
                    network.Servers.Add(new Options.Networks.NetworkServer { Hostname = "127.0.0.1", Ports = fake.Port.ToString() });
                    // Networks.Connect runs on the UI thread and returns the Server object;
                    // Welcome then waits for the retry to reach the fake's listener.
                    var server = ProgramHost.Ui(() => Options.Networks.Connect(network, string.Empty, true));
                    Welcome(fake, server, nick);
                    Disconnect(server);
                }
            }
            finally
            {
                IrcCore.AutoRetryTime = retryTime;
            }
        }

        /// <summary>
        /// A right-click menu of a channel window's text carries a loaded script's "menu channel"
        /// items, and a click runs the item.
        /// </summary>
        [Fact]
        public void ChannelWindowTextMenuShowsTheScriptsChannelMenu()
        {
            // The script is written into the program's temporary config folder; /unload in the
            // finally block takes it out of the loaded scripts again.
            var file = Path.Combine(Program.ConfDir, "chanmenu.zs");
            // A single menu channel block with one item, Mark channel, which sets %menuchan to
            // $chan.
            File.WriteAllText(file, "menu channel {\r\n  Mark channel:set %menuchan $chan\r\n}\r\n");
            using (var fake = IrcPeer.Listen())
            {
                var server = Register(fake, out var nick);
                Join(fake, server, nick, "#me");
                ProgramHost.Ui(() => IRC.Scripting.Scripting.ExecuteAlias("/load -rs " + file, server.Name));
                try
                {
                    ProgramHost.Ui(() =>
                    {
                        var menu = WindowControl.GetFormWindow("#me¦" + server.Name).TextView.ContextMenuStrip;
                        // Invokes OnOpening by reflection to build the menu items as a right-click
                        // would, without showing the menu on screen.
                        typeof(ToolStripDropDown).GetMethod("OnOpening", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, new object[] { new CancelEventArgs() });
                        menu.Items.OfType<ToolStripItem>().Single(i => i.Text == "Mark channel").PerformClick();
                    });
                    // %menuchan equal to #me shows that the item ran with $chan bound to the
                    // window's channel.
                    Assert.Equal("#me", ProgramHost.Ui(() => IRC.Scripting.Scripting.GlobalVariables["%menuchan"].Val));
                }
                finally
                {
                    ProgramHost.Ui(() => IRC.Scripting.Scripting.ExecuteAlias("/unload -rs " + file, server.Name));
                }
                Disconnect(server);
            }
        }

        /// <summary>
        /// A read thread stopped by a disconnect wakes when the socket shuts down; that is no read
        /// error, or the server would reconnect after /quit.
        /// </summary>
        [Fact]
        public void StoppedReadThreadReportsNoErrorWhenTheSocketShutsDown()
        {
            using (var fake = IrcPeer.Listen())
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                socket.Connect(IPAddress.Loopback, fake.Port);
                fake.Accept();
                // A Server built directly and marked connected, read by a ReadThread over the raw
                // socket with no SSL stream. The sleeps give the thread time to start reading and
                // then to react to the shutdown.
                var server = new Server("\u0001read") { IsConnected = true };
                var readThread = new IRC.Core.Threads.ReadThread(server, socket, null);
                Thread.Sleep(200);
                readThread.Stop();
                socket.Shutdown(SocketShutdown.Both);
                Thread.Sleep(200);
                // Any read error recorded here would make the server reconnect after a /quit.
                Assert.Equal(ServerError.None, server.Error);
            }
        }

        /// <summary>
        /// /server as typed in a window, opening a new server window; returns its server.
        /// </summary>
        internal static Server ConnectCommand(int port, string nick, string extra)
        {
            return ProgramHost.Ui(() =>
            {
                IRC.Scripting.Scripting.ExecuteAlias(string.Format("/server -m 127.0.0.1:{0} -i {1} {1}_ zluser Zl Test {2}", port, nick, extra), string.Empty);
                // The new server is looked up by a name built from WindowControl.ConnectionId,
                // read in the same UI call as the /server command.
                return Options.Options.MainForm.IrcCore.GetServer("\u0001" + WindowControl.ConnectionId);
            });
        }

        /// <summary>
        /// Connects to the fake server and answers the registration the client sends.
        /// </summary>
        private static Server Register(IrcPeer fake, out string nick)
        {
            // Each call gets the next me<n> nick from the shared counter.
            nick = "me" + Interlocked.Increment(ref nickCount);
            var server = ConnectCommand(fake.Port, nick, string.Empty);
            Welcome(fake, server, nick);
            return server;
        }

        /// <summary>
        /// Accepts the client's connection and answers the registration it sends.
        /// </summary>
        private static void Welcome(IrcPeer fake, Server server, string nick)
        {
            // The fake answers CAP LS with an empty list and sends 001. It then sends a 005 whose
            // PREFIX, CHANTYPES and CHANMODES the mode and join tests depend on, and a 376 to end
            // the MOTD.
            fake.Accept();
            // NICK must be read before USER; Expect discards any other lines the client sends in
            // between.
            fake.Expect("NICK " + nick);
            fake.Expect("USER zluser 0 * :Zl Test");
            fake.Send(":fake.srv CAP * LS :");
            fake.Send(":fake.srv 001 " + nick + " :Welcome to the Fake IRC Network " + nick);
            fake.Send(":fake.srv 005 " + nick + " PREFIX=(ov)@+ CHANTYPES=# CHANMODES=b,k,l,imnst :are supported");
            fake.Send(":fake.srv 376 " + nick + " :End of MOTD");
            // Returns only once the client has handled the 001 and marked itself registered.
            ProgramHost.WaitFor(() => server.IsRegistered, "001");
        }

        private static void Join(IrcPeer fake, Server server, string nick, string channel)
        {
            // Sends our JOIN, then a NAMES reply listing only our nick and its end, in the order a
            // server sends them.
            fake.Send(":" + nick + "!u@127.0.0.1 JOIN " + channel);
            fake.Send(":fake.srv 353 " + nick + " = " + channel + " :" + nick);
            fake.Send(":fake.srv 366 " + nick + " " + channel + " :End of NAMES");
            ProgramHost.WaitFor(() => server.Channels.ContainsKey(channel), "our JOIN");
        }

        internal static void Disconnect(Server server)
        {
            // /quit runs synchronously on the UI thread, so the client is already marked
            // disconnected when Ui returns.
            ProgramHost.Ui(() => IRC.Scripting.Scripting.ExecuteAlias("/quit bye", server.Name));
            Assert.False(server.IsConnected);
        }

        internal static int FreePort()
        {
            // Binding port 0 and stopping at once yields a port that was free a moment ago;
            // callers then bind or connect to it themselves.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        internal static void WaitForPort(int port)
        {
            // Tries a TCP connect every 50 ms and closes each one at once. After 10 seconds of
            // refusals the last SocketException is rethrown.
            var watch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException)
                {
                    if (watch.Elapsed.TotalSeconds > 10)
                        throw;
                    Thread.Sleep(50);
                }
            }
        }
        /// <summary>
        /// While the client connects, identd answers a query for the connection's local port and
        /// the server's port with the user name given to /server.
        /// </summary>
        [Fact]
        public void IdentdAnswersTheUserOfTheConnectionBeingMade()
        {
            // IdentPort is static; each identd test gives it a fresh free port of its own.
            IRC.Identd.Identd.IdentPort = FreePort();
            using (var fake = IrcPeer.Listen())
            {
                var server = ConnectCommand(fake.Port, "meident", string.Empty);
                fake.Accept();
                fake.Expect("NICK meident");
                // identd listens while the connection is being made, so the test waits for its
                // port before the 001 ends registration.
                WaitForPort(IRC.Identd.Identd.IdentPort);
                using (var ident = IrcPeer.Connect(IRC.Identd.Identd.IdentPort))
                {
                    // The query is the client's local port, a comma, then the server's port. The
                    // reply repeats the pair as "port, port", then the USERID and UNIX fields and
                    // the user name given to /server.
                    ident.Send(fake.RemotePort + " , " + fake.Port);
                    Assert.Equal(fake.RemotePort + ", " + fake.Port + " : USERID : UNIX : zluser", ident.Expect(fake.RemotePort + ","));
                }
                // A bare 001 is enough to end registration before Disconnect.
                fake.Send(":fake.srv 001 meident :Welcome");
                ProgramHost.WaitFor(() => server.IsRegistered, "001");
                Disconnect(server);
            }
        }

        /// <summary>
        /// /away with a message and /away alone send AWAY; the server's 306 and 305 replies set
        /// and clear the away state and message.
        /// </summary>
        [Fact]
        public void AwayFollowsTheServersNowAwayAndUnawayReplies()
        {
            using (var fake = IrcPeer.Listen())
            {
                var server = Register(fake, out var nick);
                ProgramHost.Ui(() => IRC.Scripting.Scripting.ExecuteAlias("/away gone to lunch", server.Name));
                // /away with text sends it as the trailing parameter of AWAY.
                Assert.Equal("AWAY :gone to lunch", fake.Expect("AWAY"));
                fake.Send(":fake.srv 306 " + nick + " :You have been marked as being away");
                // The away state changes only on the server's 306, not when the command is sent.
                ProgramHost.WaitFor(() => server.Away, "306");
                Assert.Equal("gone to lunch", server.AwayMessage);

                ProgramHost.Ui(() => IRC.Scripting.Scripting.ExecuteAlias("/away", server.Name));
                // /away alone sends AWAY with an empty trailing parameter, which asks the server
                // to clear the away state.
                Assert.Equal("AWAY :", fake.Expect("AWAY"));
                fake.Send(":fake.srv 305 " + nick + " :You are no longer marked as being away");
                ProgramHost.WaitFor(() => !server.Away, "305");
                // The 305 also clears the stored message to an empty string.
                Assert.Equal(string.Empty, server.AwayMessage);
                Disconnect(server);
            }
        }

        /// <summary>
        /// /join with a keyed channel and another one: the other channel is not sent in the key
        /// list, so both are joined.
        /// </summary>
        [Fact]
        public void JoinWithAKeyAndAnotherChannelJoinsBoth()
        {
            using (var fake = IrcPeer.Listen())
            {
                var server = Register(fake, out var nick);
                // #jka secret,#jkb: the key goes with #jka only, and #jkb goes out in a JOIN of
                // its own without a key.
                ProgramHost.Ui(() => IRC.Scripting.Scripting.ExecuteAlias("/join #jka secret,#jkb", server.Name));
                Assert.Equal("JOIN #jka secret", fake.Expect("JOIN "));
                Assert.Equal("JOIN #jkb", fake.Expect("JOIN "));
                Disconnect(server);
            }
        }

        /// <summary>
        /// A server that stops answering PING: once PingTime passes after an unanswered PING the
        /// link counts as dead and the client reconnects.
        /// </summary>
        [Fact]
        public void UnansweredPingTimesOutAndReconnects()
        {
            var retryTime = IrcCore.AutoRetryTime;
            var noPingSecs = Options.ServerOptions.NoPingSecs;
            IrcCore.AutoRetryTime = 1;
            // Both NoPingSecs and AutoRetryTime are static and are restored in finally; setting
            // them to 1 makes the client send its PING and reconnect quickly.
            Options.ServerOptions.NoPingSecs = 1;
            try
            {
                using (var fake = IrcPeer.Listen())
                {
                    var server = Register(fake, out var nick);
                    // PingTime is set on this server after registration. The fake reads the PING
                    // and never answers it, so once PingTime passes the link is dropped and
                    // Welcome handles the reconnect.
                    server.PingTime = 3;
                    fake.Expect("PING");
                    Welcome(fake, server, nick);
                    Disconnect(server);
                }
            }
            finally
            {
                IrcCore.AutoRetryTime = retryTime;
                Options.ServerOptions.NoPingSecs = noPingSecs;
            }
        }

        /// <summary>
        /// SCRAM login with a server that offers only SCRAM-SHA-1 in its sasl capability: the
        /// client asks for that mechanism.
        /// </summary>
        [Fact]
        public void ScramLoginUsesTheMechanismTheServerOffers()
        {
            using (var fake = IrcPeer.Listen())
            {
                // -l scram secret asks for a SCRAM login with that password, which makes the
                // client start with CAP LS.
                var server = ConnectCommand(fake.Port, "mescram", "-l scram secret");
                fake.Accept();
                fake.Expect("CAP LS");
                fake.Send(":fake.srv CAP * LS :sasl=SCRAM-SHA-1");
                // The fake offers only SCRAM-SHA-1 in its sasl value, so after the ACK the client
                // must name exactly that mechanism.
                Assert.Contains("sasl", fake.Expect("CAP REQ"));
                fake.Send(":fake.srv CAP * ACK :sasl");
                Assert.Equal("AUTHENTICATE SCRAM-SHA-1", fake.Expect("AUTHENTICATE"));
                Disconnect(server);
            }
        }

        /// <summary>
        /// An ident query whose connection is reset does not end identd: the next query is still
        /// answered.
        /// </summary>
        [Fact]
        public void IdentdAnswersAfterAResetQuery()
        {
            IRC.Identd.Identd.IdentPort = FreePort();
            using (var fake = IrcPeer.Listen())
            {
                var server = ConnectCommand(fake.Port, "meidrst", string.Empty);
                fake.Accept();
                fake.Expect("NICK meidrst");
                WaitForPort(IRC.Identd.Identd.IdentPort);
                // LingerState (true, 0) makes Close send a TCP reset instead of a normal close, so
                // identd sees a query whose connection is reset.
                using (var reset = new TcpClient("127.0.0.1", IRC.Identd.Identd.IdentPort))
                    reset.LingerState = new LingerOption(true, 0);
                // A normal query after the reset must still get the full reply.
                using (var ident = IrcPeer.Connect(IRC.Identd.Identd.IdentPort))
                {
                    ident.Send(fake.RemotePort + " , " + fake.Port);
                    Assert.Equal(fake.RemotePort + ", " + fake.Port + " : USERID : UNIX : zluser", ident.Expect(fake.RemotePort + ","));
                }
                fake.Send(":fake.srv 001 meidrst :Welcome");
                ProgramHost.WaitFor(() => server.IsRegistered, "001");
                Disconnect(server);
            }
        }

        /// <summary>
        /// Over SSL a burst larger than one read is read whole: the stream still holds the rest
        /// after the first read, though the socket has nothing more to show.
        /// </summary>
        [Fact]
        public void SslReadThreadReadsTheWholeBurst()
        {
            var dir = Path.Combine(Path.GetTempPath(), "zl-tls-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // openssl writes a self-signed key and certificate for CN t, then packs them into
            // c.pfx with an empty password and SHA1/3DES protection.
            Process.Start(new ProcessStartInfo("sh", "-c \"openssl req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -subj /CN=t -days 1 && " +
                "openssl pkcs12 -export -in c.pem -inkey k.pem -out c.pfx -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1\"")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true }).WaitForExit();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                socket.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                // The test's own SslStream plays the server. The client side's validation callback
                // returns true for any certificate, so the self-signed one is accepted.
                using (var peer = new SslStream(listener.AcceptTcpClient().GetStream()))
                using (var ssl = new SslStream(new NetworkStream(socket), false, (a, b, c, d) => true))
                {
                    // The server handshake starts asynchronously, so the client handshake on this
                    // thread can meet it.
                    var auth = peer.AuthenticateAsServerAsync(new X509Certificate2(Path.Combine(dir, "c.pfx"), string.Empty));
                    ssl.AuthenticateAsClient("t");
                    auth.Wait();
                    var lines = new BlockingCollection<string>();
                    var server = new Server("\u0001tls") { IsConnected = true, SslConnected = true };
                    // OnRawReadLine hands over each line read as bytes; they are decoded into a
                    // queue that the loop below drains.
                    server.OnRawReadLine += (s, e) => lines.Add(Encoding.UTF8.GetString(e.Bytes));
                    var readThread = new IRC.Core.Threads.ReadThread(server, socket, ssl);
                    // 300 NOTICE lines of 24 to 26 bytes each, 7690 bytes in all, written at once.
                    var burst = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Range(0, 300).Select(i => ":srv NOTICE me :line " + i + "\r\n")));
                    peer.Write(burst, 0, burst.Length);
                    var last = string.Empty;
                    while (last != ":srv NOTICE me :line 299" && lines.TryTake(out var line, 5000))
                        last = line;
                    readThread.Stop();
                    Assert.Equal(":srv NOTICE me :line 299", last);
                }
            }
            listener.Stop();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Notify through MONITOR: the list goes out in MONITOR + lines that each fit the line
        /// length with their commas, and together carry every nick.
        /// </summary>
        [Fact]
        public void NotifyMonitorLinesFitTheLineLength()
        {
            using (var fake = IrcPeer.Listen())
            {
                var server = ConnectCommand(fake.Port, "memon", string.Empty);
                fake.Accept();
                fake.Expect("USER ");
                fake.Send(":fake.srv 001 memon :Welcome");
                // MONITOR=100 in the 005 makes the client use MONITOR for notify instead of ISON.
                fake.Send(":fake.srv 005 memon MONITOR=100 :are supported");
                ProgramHost.WaitFor(() => server.UseMonitor, "MONITOR from 005");
                // 60 nicks of 8 characters each, from mon00000 to mon00059.
                var pals = Enumerable.Range(0, 60).Select(i => "mon" + i.ToString("D5")).ToArray();
                try
                {
                    ProgramHost.Ui(() => Array.ForEach(pals, pal => IRC.Scripting.Scripting.ExecuteAlias("/notify " + pal, server.Name)));
                    // /notify with no argument sends the list: MONITOR C first, then MONITOR +
                    // lines.
                    ProgramHost.Ui(() => IRC.Scripting.Scripting.ExecuteAlias("/notify", server.Name));
                    fake.Expect("MONITOR C");
                    var sent = new List<string>();
                    while (!pals.All(sent.Contains))
                    {
                        var line = fake.Expect("MONITOR + ");
                        // Each line plus the CRLF it is sent with must fit LineLength, hence
                        // LineLength - 2 as the upper bound.
                        Assert.InRange(line.Length, 0, server.LineLength - 2);
                        // Substring(10) drops the 10 characters of "MONITOR + "; lines are read
                        // until every pal has been seen in one of them.
                        sent.AddRange(line.Substring(10).Split(','));
                    }
                }
                finally
                {
                    // The wildcard removes all 60 entries from the shared notify list even when
                    // the test fails.
                    ProgramHost.Ui(() => IRC.Scripting.Scripting.ExecuteAlias("/notify -r mon*", server.Name));
                }
                Disconnect(server);
            }
        }

        /// <summary>
        /// /lock with a flag group before the password hashes the password, so /lock -r with it
        /// removes the lock.
        /// </summary>
        [Fact]
        public void LockSetWithAFlagGroupIsRemovedByItsPassword()
        {
            try
            {
                // -q is the flag group placed before the password. The test only checks that /lock
                // -r with the same password unlocks the form.
                ProgramHost.Ui(() => IRC.Scripting.Scripting.ExecuteAlias("/lock -q secret", string.Empty));
                Assert.True(ProgramHost.Ui(() => Options.Options.MainForm.Locked));
                ProgramHost.Ui(() => IRC.Scripting.Scripting.ExecuteAlias("/lock -r secret", string.Empty));
                Assert.False(ProgramHost.Ui(() => Options.Options.MainForm.Locked));
            }
            finally
            {
                ProgramHost.Ui(() =>
                {
                    // Whatever the commands left behind, the form is set unlocked and
                    // RealMainFormToggleDisplay(true, false) is called, so later tests start from
                    // an unlocked form.
                    Options.Options.MainForm.Locked = false;
                    Options.Options.MainForm.RealMainFormToggleDisplay(true, false);
                });
            }
        }

        /// <summary>
        /// /options -t with no tab name after it opens the options without failing.
        /// </summary>
        [Fact]
        public void OptionsWithTheTabFlagAndNoTabNameOpensTheOptions()
        {
            try
            {
                ProgramHost.Ui(() => IRC.Scripting.Scripting.ExecuteAlias("/options -t", string.Empty));
                Assert.True(ProgramHost.Ui(() => Options.Options.MainForm.OptionsForm != null));
            }
            finally
            {
                // Closes the options window if one opened, since the form is shared with the other
                // tests.
                ProgramHost.Ui(() => Options.Options.MainForm.OptionsForm?.Close());
            }
        }

        /// <summary>
        /// With ParseLine set, as a loaded PARSELINE script sets it, and script events off, an
        /// incoming UTF-8 line is still shown decoded.
        /// </summary>
        [Fact]
        public void ParsedLineIsShownDecodedWithEventsOff()
        {
            // ParseLine and Events are static scripting switches read and set on the UI thread.
            // The old ParseLine is restored afterwards, while Events is always set back to true.
            var parseLine = ProgramHost.Ui(() => IRC.Scripting.Scripting.ParseLine);
            ProgramHost.Ui(() => { IRC.Scripting.Scripting.ParseLine = true; IRC.Scripting.Scripting.Events = false; });
            try
            {
                using (var fake = IrcPeer.Listen())
                {
                    var server = Register(fake, out var nick);
                    Join(fake, server, nick, "#pl");
                    // é is not ASCII, so it travels as two UTF-8 bytes and shows as one character
                    // only if the line is decoded as UTF-8.
                    fake.Send(":bob!b@bob.host PRIVMSG #pl :caf\u00e9 word");
                    // Waits on the ASCII part first, then checks that the accented word came
                    // through intact.
                    ProgramHost.WaitFor(() => ProgramHost.WindowText("#pl¦" + server.Name).Contains(" word"), "bob's text");
                    Assert.Contains("caf\u00e9 word", ProgramHost.WindowText("#pl¦" + server.Name));
                    Disconnect(server);
                }
            }
            finally
            {
                ProgramHost.Ui(() => { IRC.Scripting.Scripting.ParseLine = parseLine; IRC.Scripting.Scripting.Events = true; });
            }
        }
    }
}
