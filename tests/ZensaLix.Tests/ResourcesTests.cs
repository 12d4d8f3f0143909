using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;
using ZensaLix.IRC.Client;

namespace ZensaLix.Tests
{
    [Collection("Program")]
    public class ResourcesTests
    {
        [Fact]
        public void EveryLanguageStringHasAText()
        {
            var missing = typeof(Language).GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
                .Where(p => p.PropertyType == typeof(string))
                .Where(p => string.IsNullOrEmpty((string)p.GetValue(null)))
                .Select(p => p.Name)
                .ToList();

            Assert.Empty(missing);
        }

        [Fact]
        public void LanguageTextsTakeTheNumbersTheirCallersFormat()
        {
            Assert.Equal("alice accepted dcc send of file a.txt", string.Format(Language._0AcceptedDccSendOfFile1, "alice", "a.txt"));
        }

        [Fact]
        public void EveryResourceReturnsAValue()
        {
            foreach (var property in typeof(Properties.Resources).GetProperties(BindingFlags.Static | BindingFlags.NonPublic))
            {
                var value = property.GetValue(null);
                Assert.True(value != null, property.Name);
                if (value is Image image)
                {
                    Assert.True(image.Width > 0, property.Name);
                }
            }
        }

        /// <summary>
        /// A peer's nick change on a local server: the channel window names the old and the new nick.
        /// </summary>
        [Fact]
        public void NickChangeLineNamesTheOldAndTheNewNick()
        {
            var dir = Path.Combine(Path.GetTempPath(), "zl-nick-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var conf = Path.Combine(dir, "ngircd.conf");
            File.WriteAllText(conf, "[Global]\nName = irc.test\nInfo = test\nListen = 127.0.0.1\nPorts = " + port +
                "\nMotdPhrase = test\nPidFile = " + Path.Combine(dir, "pid") + "\n[Options]\nPAM = no\nIdent = no\nDNS = no\n");
            using (var ngircd = Process.Start(new ProcessStartInfo("ngircd", "-n -f " + conf) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                ngircd.BeginOutputReadLine();
                ngircd.BeginErrorReadLine();
                try
                {
                    ProgramHost.WaitFor(() =>
                    {
                        try
                        {
                            using (new TcpClient("127.0.0.1", port))
                                return true;
                        }
                        catch (SocketException)
                        {
                            return false;
                        }
                    }, "ngircd");
                    var server = ProgramHost.Ui(() =>
                    {
                        IRC.Scripting.Scripting.ExecuteAlias("/server -m 127.0.0.1:" + port + " -i rsnick rsnick_ rsuser Rs -j #rs", string.Empty);
                        return Options.Options.MainForm.IrcCore.GetServer("\u0001" + WindowControl.ConnectionId);
                    });
                    ProgramHost.WaitFor(() => server.Channels.ContainsKey("#rs"), "our JOIN");
                    using (var peer = IrcPeer.Connect(port))
                    {
                        peer.Send("NICK rspeer");
                        peer.Send("USER rspeer 0 * :Peer");
                        peer.Send("JOIN #rs");
                        ProgramHost.WaitFor(() => server.Channels["#rs"].Users.ContainsKey("rspeer"), "peer in the channel");
                        peer.Send("NICK rspeer2");
                        var window = "#rs\u00a6" + server.Name;
                        ProgramHost.WaitFor(() => ProgramHost.WindowText(window).Contains("is now known as"), "nick line");
                        Assert.EndsWith("* rspeer is now known as rspeer2", ProgramHost.WindowText(window).Split('\n').Last(l => l.Contains("is now known as")));
                    }
                    ProgramHost.Ui(() => IRC.Scripting.Scripting.ExecuteAlias("/quit bye", server.Name));
                }
                finally
                {
                    ngircd.Kill();
                    ngircd.WaitForExit(5000);
                    Directory.Delete(dir, true);
                }
            }
        }

        [Fact]
        public void WjumpNamesThePositionItRejects()
        {
            var shown = ProgramHost.Ui(() =>
            {
                var editbox = WindowControl.Windows.First(w => w.Editbox != null).Editbox;
                editbox.Text = "/wjump abc";
                editbox.DoSubmit();
                return WindowControl.SelectedWindow;
            });
            Assert.Contains("/wjump: Not a valid position abc", ProgramHost.WindowText(shown));
        }
    }
}
