using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using ZensaLix.MediaPlayers;

namespace ZensaLix.Tests
{
    /// <summary>
    /// Now playing in the running program (ProgramHost): /np with the chosen player not running,
    /// $mp3 reading a file's tag and /wsearch in the player's playlist.
    /// </summary>
    [Collection("Program")]
    public class MediaTests
    {
        public MediaTests()
        {
            // Program.ConfDir is the program's config folder once it runs.
            ProgramHost.Ui(() => { });
        }

        /// <summary>
        /// Winamp is chosen but not running: there is no such window here.
        /// </summary>
        [Fact]
        public void NpSaysThePlayerIsNotRunning()
        {
            using (var fake = IrcPeer.Listen())
            {
                var server = GuiTests.JoinChannel(fake, "#npw");
                var window = "#npw¦" + server.Name;
                WithWinamp(() =>
                {
                    ProgramHost.Ui(() => GuiTests.Command("/np", window));
                    ProgramHost.WaitFor(() => ProgramHost.WindowText(window).Contains("/np: " + Language.YourMediaPlayerIsNotRunning), "/np's message");
                });
                IrcTests.Disconnect(server);
            }
        }

        [Fact]
        public void Mp3ReadsTheTitleOfATaggedFile()
        {
            var file = Path.Combine(Program.ConfDir, "tagged.mp3");
            var title = Encoding.ASCII.GetBytes("\0Tiny Song");
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                // An ID3v2.3 tag with one TIT2 frame (sizes big-endian, the tag's 7 bits a byte),
                // then three MPEG-1 layer III frames of 128 kbit/s at 44100 Hz, silent.
                writer.Write(Encoding.ASCII.GetBytes("ID3"));
                writer.Write(new byte[] { 3, 0, 0, 0, 0, 0, (byte)(10 + title.Length) });
                writer.Write(Encoding.ASCII.GetBytes("TIT2"));
                writer.Write(new byte[] { 0, 0, 0, (byte)title.Length, 0, 0 });
                writer.Write(title);
                for (var i = 0; i < 3; i++)
                {
                    writer.Write(new byte[] { 0xFF, 0xFB, 0x90, 0x64 });
                    writer.Write(new byte[413]);
                }
            }
            Assert.Equal("Tiny Song 128", ScriptingTests.Evaluate("$mp3(" + file + ").title $mp3(" + file + ").bitrate"));
        }

        [Fact]
        public void WsearchListsThePlaylistEntriesWithTheWord()
        {
            var playlist = Path.Combine(Program.ConfDir, "playlist.m3u");
            File.WriteAllText(playlist, "#EXTM3U\n#EXTINF:120,Alpha Band - Morning Tune\nC:\\Music\\a.mp3\nC:\\Music\\Night Tune.mp3\n" +
                "#EXTINF:60,Gamma - Other\nC:\\Music\\c.mp3\n");
            var m3u = NowPlaying.WinampM3U;
            NowPlaying.WinampM3U = playlist;
            try
            {
                WithWinamp(() =>
                {
                    // Typed into the server window, where the client's messages go.
                    var window = ProgramHost.Ui(() => IRC.Client.WindowControl.Windows.First(w => w.WindowType == Utils.Enums.WindowType.Server).Name);
                    ProgramHost.Ui(() => GuiTests.Command("/wsearch tune", window));
                    Func<string[]> found = () => ProgramHost.WindowText(window).Split('\n').Where(l => l.Contains("#:")).ToArray();
                    ProgramHost.WaitFor(() => found().Length >= 2, "entries found");
                    // Titles of #EXTINF lines and bare file names, numbered by entry; not Gamma.
                    Assert.Equal(2, found().Length);
                    Assert.EndsWith("#:1 : Alpha Band - Morning Tune", found()[0]);
                    Assert.EndsWith("#:2 : Night Tune", found()[1]);
                });
            }
            finally
            {
                NowPlaying.WinampM3U = m3u;
            }
        }

        /// <summary>
        /// Runs an action with Winamp as the chosen player, as the options set it.
        /// </summary>
        private static void WithWinamp(Action action)
        {
            var player = NowPlaying.MyMediaPlayer;
            ProgramHost.Ui(() => NowPlaying.MyMediaPlayer = 1);
            try
            {
                action();
            }
            finally
            {
                ProgramHost.Ui(() => NowPlaying.MyMediaPlayer = player);
            }
        }
    }
}
