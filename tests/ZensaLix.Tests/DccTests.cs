using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.DCC;

namespace ZensaLix.Tests
{
    /// <summary>
    /// DCC with a second client on a local ngircd: a file each way and a chat. The settings are
    /// the DCC IP 127.0.0.1, a port range and accepting offers without asking.
    /// </summary>
    [Collection("Program")]
    public class DccTests
    {
        private const string Loopback = "2130706433";

        /// <summary>
        /// /dcc send offers the file at the DCC IP on a port of the range and sends its bytes; a
        /// file the other client offers is written to the DCC folder, each chunk acknowledged with
        /// the bytes received so far.
        /// </summary>
        [Fact]
        public void SendsAFileToASecondClientAndGetsOneItOffers()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zl-dcc-" + Guid.NewGuid().ToString("N"))).FullName;
            var random = new Random(16);
            var sent = new byte[20000];
            var offered = new byte[15000];
            random.NextBytes(sent);
            random.NextBytes(offered);
            File.WriteAllBytes(Path.Combine(dir, "sent.zip"), sent);
            Options.Dcc.DccPath = dir;
            Options.Dcc.UseFastGet = false;
            using (var ngircd = new Ngircd())
            using (var peer = Join(ngircd, out var server))
            {
                ProgramHost.Ui(() => IRC.Scripting.Scripting.ExecuteAlias("/dcc send dccpeer " + Path.Combine(dir, "sent.zip"), server.Name));
                var offer = peer.Expect(":zldcc!").Split('\u0001')[1].Split(' ');
                Assert.Equal(new[] { "DCC", "SEND", "sent.zip", Loopback }, offer.Take(4));
                Assert.InRange(int.Parse(offer[4]), Options.Dcc.DccStartPort, Options.Dcc.DccEndPort - 1);
                using (var client = new TcpClient("127.0.0.1", int.Parse(offer[4])))
                {
                    var stream = client.GetStream();
                    var got = new MemoryStream();
                    var buffer = new byte[4096];
                    int read;
                    while (got.Length < sent.Length && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        got.Write(buffer, 0, read);
                        stream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)got.Length)), 0, 4);
                    }
                    Assert.Equal(sent, got.ToArray());
                }

                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                peer.Send(string.Format("PRIVMSG zldcc :\u0001DCC SEND offered.zip {0} {1} {2}\u0001", Loopback, ((IPEndPoint)listener.LocalEndpoint).Port, offered.Length));
                var accept = listener.AcceptTcpClientAsync();
                Assert.True(accept.Wait(10000), "the program did not connect");
                using (var client = accept.Result)
                {
                    var stream = client.GetStream();
                    stream.ReadTimeout = 10000;
                    stream.Write(offered, 0, offered.Length);
                    var acks = new MemoryStream();
                    stream.CopyTo(acks);
                    Assert.Equal(offered.Length, IPAddress.NetworkToHostOrder(BitConverter.ToInt32(acks.ToArray(), (int)acks.Length - 4)));
                }
                listener.Stop();
                ProgramHost.WaitFor(() => Dcc.GetDccFile(false, "dccpeer", "offered.zip")?.Ended == true, "the end of the transfer");
                Assert.Equal(offered, File.ReadAllBytes(Path.Combine(dir, "offered.zip")));
                IrcTests.Disconnect(server);
            }
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// A chat the other client offers opens its window; a line from it shows there and a line
        /// sent to =nick reaches it.
        /// </summary>
        [Fact]
        public void ChatCarriesLinesBothWays()
        {
            using (var ngircd = new Ngircd())
            using (var peer = Join(ngircd, out var server))
            using (var chat = IrcPeer.Listen())
            {
                peer.Send(string.Format("PRIVMSG zldcc :\u0001DCC CHAT chat {0} {1}\u0001", Loopback, chat.Port));
                chat.Accept();
                chat.Send("hello from the peer");
                ProgramHost.WaitFor(() => ProgramHost.WindowText("=dccpeer¦" + server.Name).Contains("hello from the peer"), "the line in the chat window");
                ProgramHost.Ui(() => IRC.Scripting.Scripting.ExecuteAlias("/msg =dccpeer hello from the client", server.Name));
                Assert.Equal("hello from the client", chat.Expect("hello"));
                IrcTests.Disconnect(server);
            }
        }

        /// <summary>
        /// Sets the DCC settings, connects the program as zldcc and a second client as dccpeer.
        /// </summary>
        private static IrcPeer Join(Ngircd ngircd, out Server server)
        {
            Utils.Sysinfo.BindIp = "127.0.0.1";
            Options.Dcc.UseIpFromServer = false;
            Options.Dcc.DccStartPort = IrcTests.FreePort();
            Options.Dcc.DccEndPort = Options.Dcc.DccStartPort + 10;
            Options.Dcc.AutoStartDccAll = true;
            Options.Dcc.AutoStartDccChat = true;
            var program = server = IrcTests.ConnectCommand(ngircd.Port, "zldcc", string.Empty);
            var peer = IrcPeer.Connect(ngircd.Port);
            peer.Send("NICK dccpeer");
            peer.Send("USER dccpeer 0 * :Peer");
            peer.Expect(":irc.test 001 ");
            ProgramHost.WaitFor(() => program.IsRegistered, "001");
            return peer;
        }
    }
}
