/*
 * Checks that the program's resources and texts are usable: every Language string and every
 * Properties.Resources entry must have a value, and a format text must fill its placeholders. The
 * class also follows three messages through the running program: a nick-change line from a local
 * ngircd server, with an IrcPeer as the second client; the /wjump error; and an older-format
 * ignore entry loaded from config.ini. That last test edits config.ini under Program.ConfDir and
 * restores or deletes it in finally.
 */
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
            // The search covers only static non-public properties, so public ones are skipped. Of
            // those, only string-typed properties are checked.
            var missing = typeof(Language).GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
                .Where(p => p.PropertyType == typeof(string))
                .Where(p => string.IsNullOrEmpty((string)p.GetValue(null)))
                .Select(p => p.Name)
                .ToList();

            // Collecting the names first makes a failure list every empty string at once, not just
            // the first one.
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
            // Each resource is read through its property. A null value fails with the property's
            // name as the message.
            foreach (var property in typeof(Properties.Resources).GetProperties(BindingFlags.Static | BindingFlags.NonPublic))
            {
                var value = property.GetValue(null);
                Assert.True(value != null, property.Name);
                // Only images get the extra check, so an image that loads with zero width fails as
                // well.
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
                // The "-j #rs" argument joins the channel on connect, which the wait below
                // confirms.
                var server = IrcTests.ConnectCommand(ngircd.Port, "rsnick", "-j #rs");
                ProgramHost.WaitFor(() => server.Channels.ContainsKey("#rs"), "our JOIN");
                using (var peer = IrcPeer.Connect(ngircd.Port))
                {
                    peer.Send("NICK rspeer");
                    peer.Send("USER rspeer 0 * :Peer");
                    peer.Send("JOIN #rs");
                    // Waiting until the client lists rspeer in the channel makes sure the nick
                    // change applies to a user it already knows.
                    ProgramHost.WaitFor(() => server.Channels["#rs"].Users.ContainsKey("rspeer"), "peer in the channel");
                    peer.Send("NICK rspeer2");
                    var window = "#rs\u00a6" + server.Name;
                    ProgramHost.WaitFor(() => ProgramHost.WindowText(window).Contains("is now known as"), "nick line");
                    // Only the last line containing the phrase is checked, so nick lines from
                    // earlier runs do not matter.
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
                // The message is looked for in the window selected after the command runs, not
                // necessarily the one typed into.
                return WindowControl.SelectedWindow;
            });
            Assert.Contains("/wjump: Not a valid position abc", ProgramHost.WindowText(shown));
        }

        /// <summary>
        /// An ignore entry of an older config, without the regex, match text and note fields, is
        /// loaded with the rest of the settings.
        /// </summary>
        [Fact]
        public void IgnoreEntryWithoutTheLaterFieldsLoads()
        {
            // Program.ConfDir is the program's config folder once it runs.
            var config = ProgramHost.Ui(() => System.IO.Path.Combine(Program.ConfDir, "config.ini"));
            // The value is null when no config existed, so finally knows to delete the file
            // instead of restoring it.
            var saved = System.IO.File.Exists(config) ? System.IO.File.ReadAllText(config) : null;
            try
            {
                // Both CRLF and LF endings are split. A missing file gives a single empty line,
                // and the section header is then appended.
                var lines = (saved ?? string.Empty).Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.None).ToList();
                var at = lines.FindIndex(l => l == "[Ignore]");
                if (at < 0)
                {
                    lines.Add("[Ignore]");
                    at = lines.Count - 1;
                }
                // The entry goes right after the [Ignore] header as n0. It has eight ¦-separated
                // fields, with the mask second.
                lines.Insert(at + 1, "n0=0\u00a6old!*@*\u00a6\u00a6False\u00a60\u00a60\u00a6\u00a6False");
                System.IO.File.WriteAllText(config, string.Join("\r\n", lines));
                var masks = ProgramHost.Ui(() =>
                {
                    Options.Options.LoadConfig();
                    return Options.Options.IgnoreList.Select(i => i.Mask).ToList();
                });
                Assert.Contains("old!*@*", masks);
            }
            finally
            {
                if (saved != null)
                    System.IO.File.WriteAllText(config, saved);
                else
                    System.IO.File.Delete(config);
                // The settings are reloaded so the in-memory settings match the restored file
                // again.
                ProgramHost.Ui(() => Options.Options.LoadConfig());
            }
        }
    }
}
