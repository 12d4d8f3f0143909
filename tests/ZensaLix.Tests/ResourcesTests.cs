using System.Drawing;
using System.Linq;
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
            using (var ngircd = new Ngircd())
            {
                var server = IrcTests.ConnectCommand(ngircd.Port, "rsnick", "-j #rs");
                ProgramHost.WaitFor(() => server.Channels.ContainsKey("#rs"), "our JOIN");
                using (var peer = IrcPeer.Connect(ngircd.Port))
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
                IrcTests.Disconnect(server);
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
