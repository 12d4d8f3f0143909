/*
 * Drives the running program's main window the way a user would: each step that touches controls
 * runs on the UI thread through ProgramHost.Ui, and results that arrive later (socket lines, log
 * writes, downloads, search hits) are polled with ProgramHost.WaitFor. IRC tests join a channel on
 * a fake peer from IrcPeer.Listen and disconnect before the peer is disposed. Static settings such
 * as Logging, Messages prefixes, Options flags, config.ini and menu files are saved first and put
 * back in finally blocks, because later tests share them. Private controls, handlers and methods
 * are reached through GuiTests.Field, GuiTests.Handler and reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Xunit;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.Utils;

namespace ZensaLix.Tests
{
    /// <summary>
    /// Jobs around the program's windows, run through its commands and identifiers in the
    /// running main window (ProgramHost): channel logs and the log viewer, themes, the bars,
    /// searching the windows' text and downloads.
    /// </summary>
    [Collection("Program")]
    public class WindowsTests
    {
        /// <summary>
        /// Reads ProgramHost.Form on every use, so each test sees whatever main window the host
        /// holds at that moment.
        /// </summary>
        private static MainForm Main => ProgramHost.Form;

        /// <summary>
        /// xUnit builds a new instance for each test, so an empty round trip through the UI thread
        /// comes before every test's first use of Program.ConfDir.
        /// </summary>
        public WindowsTests()
        {
            // Program.ConfDir is the program's config folder once it runs.
            ProgramHost.Ui(() => { });
        }

        [Fact]
        public void ChannelLinesAreLoggedAndViewlogShowsTheLog()
        {
            using (var fake = IrcPeer.Listen())
            {
                // JoinChannel returns the server window that the fake peer is connected to; it is
                // needed again for the disconnect at the end.
                var server = GuiTests.JoinChannel(fake, "#logw");
                // Channel logging on, with the default file name (other tests change it).
                var logChannels = Logging.LogChannels;
                var logFileName = Logging.LogFileName;
                Logging.LogChannels = true;
                Logging.LogFileName = "$channel.$network";
                try
                {
                    fake.Send(":bob!b@bob.host PRIVMSG #logw :a line for the log");
                    // With the pattern "$channel.$network", channel #logw on the fake peer's
                    // network ZlNet gives the name #logw.ZlNet.log under the Logs folder.
                    var file = Path.Combine(Program.ConfDir, "Logs", "#logw.ZlNet.log");
                    // The line is written only after it arrives over the socket, so the test polls
                    // until the file exists and holds the text.
                    ProgramHost.WaitFor(() => File.Exists(file) && ReadShared(file).Contains("a line for the log"), "the line in " + file);
                    ProgramHost.Ui(() => GuiTests.Command("/viewlog " + file));
                    var lines = ProgramHost.Ui(() =>
                    {
                        // Single throws if no viewer, or more than one, has this file open, so the
                        // lines must come from the viewer that /viewlog opened.
                        var viewer = Application.OpenForms.OfType<ViewLogForm>().Single(f => f.Filename == file);
                        var text = Enumerable.Range(0, viewer.TextView.FormattedLines.Count).Select(i => viewer.TextView.GetLine(i, false, false)).ToList();
                        // The viewer is closed inside the same UI call, so no log window stays
                        // open for later tests.
                        viewer.Close();
                        return text;
                    });
                    Assert.Contains(lines, l => l.Contains("a line for the log"));
                }
                finally
                {
                    Logging.LogChannels = logChannels;
                    Logging.LogFileName = logFileName;
                }
                // Disconnecting comes after the logging settings are restored and before the fake
                // peer is disposed.
                IrcTests.Disconnect(server);
            }
        }

        [Fact]
        public void AppliedThemeChangesTheNickPrefixOfAMessage()
        {
            var config = Path.Combine(Program.ConfDir, "config.ini");
            var saved = File.ReadAllText(config);
            // The theme writes these values into the program, so they are saved here and set back
            // by hand in the finally block.
            var prefixes = new[] { Messages.PrefixUser, Messages.PrefixSys, Messages.PrefixCtcp, Messages.PrefixEmote, Messages.TimeFormat };
            var useTimestamp = Messages.UseTimestamp;
            var themes = Path.Combine(Program.ConfDir, "Themes");
            Directory.CreateDirectory(themes);
            // The theme sets only PrefixUser, to "{$nick}", so a message from bob should show as
            // "{bob} themed words".
            File.WriteAllText(Path.Combine(themes, "Braces.ini"), "#ZensaLix Theme\r\n#v2.0\r\n\r\n[Theme]\r\nThemeName=Braces\r\nPrefixUser={$nick}\r\n");
            using (var fake = IrcPeer.Listen())
            {
                var server = GuiTests.JoinChannel(fake, "#themew");
                try
                {
                    ProgramHost.Ui(() =>
                    {
                        // /themes opens the theme manager, and its private tree is read to select
                        // the Braces node under the program's own theme group.
                        GuiTests.Command("/themes");
                        var tree = (CustomTreeview2)GuiTests.Field(Main.ThemeManager, "treeView1");
                        tree.SelectedNode = tree.Nodes[Language.ZensaLixThemes].Nodes["Braces"];
                        // What the apply dialog's OK does with only "prefix" checked.
                        Main.ThemeManager.ApplyTheme(false, false, true, false, false, false, false, false, false, false);
                        Main.ThemeManager.Close();
                    });
                    fake.Send(":bob!b@bob.host PRIVMSG #themew :themed words");
                    // A channel window's name is the channel and the server name joined by "¦".
                    ProgramHost.WaitFor(() => ProgramHost.WindowText("#themew¦" + server.Name).Contains("{bob} themed words"), "the line with the theme's prefix");
                }
                finally
                {
                    // The theme's prefixes and timestamp would otherwise stay in the config and the program.
                    File.WriteAllText(config, saved);
                    ProgramHost.Ui(() =>
                    {
                        // The config is reloaded from the restored file first, and the saved
                        // prefixes and timestamp setting are then assigned, so these values win
                        // over whatever LoadConfig sets.
                        Options.Options.LoadConfig();
                        Messages.PrefixUser = prefixes[0];
                        Messages.PrefixSys = prefixes[1];
                        Messages.PrefixCtcp = prefixes[2];
                        Messages.PrefixEmote = prefixes[3];
                        Messages.TimeFormat = prefixes[4];
                        Messages.UseTimestamp = useTimestamp;
                    });
                }
                IrcTests.Disconnect(server);
            }
        }

        /// <summary>
        /// Each bar is turned off and then on again, so it is shown once more when the test ends
        /// and later tests see the usual layout.
        /// </summary>
        [Theory]
        [InlineData("toolbar")]
        [InlineData("menubar")]
        [InlineData("statusbar")]
        [InlineData("switchbar")]
        [InlineData("treebar")]
        public void BarCommandsHideAndShowTheirBar(string bar)
        {
            ProgramHost.Ui(() => GuiTests.Command("/" + bar + " off"));
            // The identifier with the same name as the bar returns the text "$false" or "$true".
            Assert.Equal("$false", ScriptingTests.Evaluate("$" + bar));
            ProgramHost.Ui(() => GuiTests.Command("/" + bar + " on"));
            Assert.Equal("$true", ScriptingTests.Evaluate("$" + bar));
        }

        [Fact]
        public void SearchFindsAWordInTwoWindows()
        {
            ProgramHost.Ui(() =>
            {
                // /window makes two custom windows. The third echo has no "needle", so a correct
                // search yields exactly two lines.
                GuiTests.Command("/window @finda");
                GuiTests.Command("/window @findb");
                GuiTests.Command("/echo @finda first needle here");
                GuiTests.Command("/echo @findb second needle there");
                GuiTests.Command("/echo @findb no match");
                GuiTests.Command("/search needle");
            });
            // The search form's private result view is read directly, and its lines are then
            // polled because results may be filled in after /search returns.
            var results = (TextView)ProgramHost.Ui(() => GuiTests.Field(Main.SearchForm, "textView"));
            Func<string[]> lines = () => Enumerable.Range(0, results.FormattedLines.Count).Select(i => results.GetLine(i, false, false)).ToArray();
            // Waiting for exactly two lines also fails the test if the "no match" line were found.
            ProgramHost.WaitFor(() => lines().Length == 2, "two results");
            var found = ProgramHost.Ui(lines);
            ProgramHost.Ui(() => Main.SearchForm.Close());
            // Each result is "[window/network] line"; custom windows take the active server's network.
            Assert.Matches(@"^\[@finda(/\w+)?\] first needle here$", found[0]);
            Assert.Matches(@"^\[@findb(/\w+)?\] second needle there$", found[1]);
        }

        [Fact]
        public void DownloadWritesTheFileFromAnHttpUrl()
        {
            var port = IrcTests.FreePort();
            var file = Path.Combine(Program.ConfDir, "downloaded.txt");
            using (var http = new HttpListener())
            {
                http.Prefixes.Add("http://127.0.0.1:" + port + "/");
                http.Start();
                // The listener is already started, so the program's request is queued even though
                // GetContextAsync is called after the command.
                ProgramHost.Ui(() => GuiTests.Command(string.Format("/download dlw http://127.0.0.1:{0}/file.txt {1}", port, file)));
                var task = http.GetContextAsync();
                // The request must arrive within 10 seconds; the path check confirms that the URL
                // was passed on unchanged.
                Assert.True(task.Wait(10000), "the download's request");
                Assert.Equal("/file.txt", task.Result.Request.Url.AbsolutePath);
                var body = Encoding.UTF8.GetBytes("the downloaded bytes");
                // Setting the length before writing lets the client tell where the body ends once
                // the response is closed.
                task.Result.Response.ContentLength64 = body.Length;
                task.Result.Response.OutputStream.Write(body, 0, body.Length);
                task.Result.Response.Close();
                // The entry "dlw" leaves the download list when the download finishes, and that is
                // the point at which the file is read.
                ProgramHost.WaitFor(() => !IRC.Scripting.Classes.Downloads.List.ContainsKey("dlw"), "the download's end");
            }
            Assert.Equal("the downloaded bytes", File.ReadAllText(file));
        }

        /// <summary>
        /// The editor's bracket check puts the caret on the line that opens the unclosed block.
        /// </summary>
        [Fact]
        public void BracketCheckPutsTheCaretOnTheUnclosedBlock()
        {
            var file = Path.Combine(Program.ConfDir, "brackets.zs");
            // The loaded script has balanced braces; the text with an unclosed block is put into
            // the editor later.
            File.WriteAllText(file, "alias bra { echo a }\r\n");
            var highlight = Options.Options.SyntaxHighlight;
            ProgramHost.Ui(() =>
            {
                Options.Options.InitScriptsWarning = false;
                Options.Options.SaveScriptsWarning = false;
                // The editor with syntax highlighting (EditControl) keeps "\n" line ends.
                Options.Options.SyntaxHighlight = true;
                // Loads the file as a script and opens the script editor, whose private field
                // editScripts holds the form.
                GuiTests.Command("/load -rs " + file);
                GuiTests.Command("/edit -s");
            });
            var form = ProgramHost.Ui(() => (EditForm)GuiTests.Field(Main, "editScripts"));
            try
            {
                var line = ProgramHost.Ui(() =>
                {
                    var tree = (CustomTreeview2)GuiTests.Field(form, "treeView1");
                    tree.SelectedNode = tree.Nodes[file];
                    var page = (MetaCustomRichTextBox)tree.SelectedNode.Tag;
                    page.EditControl.Text = "alias bra { echo a }\nalias brb {\n  echo b";
                    typeof(EditForm).GetMethod("GetCheckBrackets", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Invoke(form, new object[] { page, true, 0, 0, false });
                    // The line that holds the caret is found from SelectionStart, which the
                    // bracket check is expected to move.
                    return page.Lines[page.GetLineFromCharIndex(page.SelectionStart)];
                });
                Assert.Equal("alias brb {", line);
            }
            finally
            {
                ProgramHost.Ui(() =>
                {
                    form.Close();
                    Options.Options.SyntaxHighlight = highlight;
                });
            }
        }

        /// <summary>
        /// Editing a notify entry and saving it keeps its sound file, also when that file is not
        /// there right now.
        /// </summary>
        [Fact]
        public void EditingANotifyEntryKeepsItsSoundFile()
        {
            // The sound path points at a file that is never created, so the test checks that the
            // path survives even when the file is missing.
            var sound = Path.Combine(Program.ConfDir, "not-here.wav");
            var saved = ProgramHost.Ui(() =>
            {
                // The tab is placed on a shown form so its controls get handles before items are
                // added and edited.
                var tab = new ZensaLix.GUI.OptionPanels.NotifyTabs.NotifyTab();
                var host = new Form();
                host.Controls.Add(tab);
                host.Show();
                tab.NotifyItems.Add(new Notify.NotifyItem { Nickname = "bob", OnlineSoundType = 2, OnlineSound = sound, OfflineSoundType = 2, OfflineSound = sound });
                // UpdateItems(0) refreshes the list at the new item, and EditItem opens the dialog
                // that the tab keeps in editDialog.
                tab.UpdateItems(0);
                tab.EditItem();
                var dialog = (AddEditNotify)GuiTests.Field(tab, "editDialog");
                ((Button)GuiTests.Field(dialog, "button1")).PerformClick();
                // The dialog is closed only if clicking button1 did not already dispose it.
                if (!dialog.IsDisposed) dialog.Close();
                host.Close();
                // The item is read after the dialog has written its values back into the tab's
                // list.
                return tab.NotifyItems[0];
            });
            Assert.Equal(sound, saved.OnlineSound);
            Assert.Equal(sound, saved.OfflineSound);
        }

        /// <summary>
        /// A menu edited in the menu editor is written to its menu file by Save.
        /// </summary>
        [Fact]
        public void MenuEditorSavesTheEditedMenu()
        {
            var file = IRC.Scripting.Scripting.StatusMenuFile;
            // A null value means no menu file existed, and the finally block then deletes the file
            // that the test made.
            var before = File.Exists(file) ? File.ReadAllText(file) : null;
            var copy = Path.Combine(Program.ConfDir, "menus-copy.ini");
            ProgramHost.Ui(() =>
            {
                Options.Options.SaveScriptsWarning = false;
                Main.OpenMenus(null, EventArgs.Empty);
            });
            var form = ProgramHost.Ui(() => (EditForm)GuiTests.Field(Main, "editMenus"));
            try
            {
                ProgramHost.Ui(() =>
                {
                    var tree = (CustomTreeview2)GuiTests.Field(form, "treeView1");
                    tree.SelectedNode = tree.Nodes["Status"];
                    var page = (MetaCustomRichTextBox)tree.SelectedNode.Tag;
                    ((CustomRichTextBox)GuiTests.Field(page, "customRichTextBox")).Text = "Say hi:/say hi";
                    GuiTests.Handler(typeof(EditForm), form, "SaveMenuItemClick");
                });
                Assert.Contains("n0=Say hi:/say hi", File.ReadAllText(file));

                // Save As writes the same menu to the new file, which becomes the status menu file.
                ProgramHost.Ui(() => typeof(EditForm).GetMethod("SaveAs", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(form, new object[] { ((CustomTreeview2)GuiTests.Field(form, "treeView1")).SelectedNode.Tag, copy }));
                Assert.Contains("n0=Say hi:/say hi", File.ReadAllText(copy));
            }
            finally
            {
                ProgramHost.Ui(() => form.Close());
                // SaveAs made the copy the status menu file, so the original path is set back
                // before the copy is deleted.
                typeof(EditForm).GetMethod("SetMenuFile", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(null, new object[] { file, "status" });
                File.Delete(copy);
                if (before == null) File.Delete(file);
                else File.WriteAllText(file, before);
            }
        }

        /// <summary>
        /// A profile whose server is set to TLS, applied to a window that used SSL, gives TLS and
        /// not SSL.
        /// </summary>
        [Fact]
        public void ProfileWithTlsOnAnSslWindowTurnsTlsOn()
        {
            // The network has one server on port 6697 with SSL on; connecting with an empty window
            // name makes a new server window.
            var network = new Options.Networks.Network("zltls") { Nick = "tlsme", Username = "zluser", Fullname = "Zl Test" };
            network.Servers.Add(new Options.Networks.NetworkServer { Hostname = "127.0.0.1", Ports = "6697", Ssl = true });
            var server = ProgramHost.Ui(() => Options.Networks.Connect(network, string.Empty, false));
            Assert.True(server.IsUsingSsl);
            network.Servers[0].Ssl = false;
            network.Servers[0].Tls = true;
            // Passing the existing window's name applies the changed profile to that same window,
            // so the same server object is checked for the switch from SSL to TLS.
            ProgramHost.Ui(() => Options.Networks.Connect(network, server.Name, false));
            Assert.False(server.IsUsingSsl);
            Assert.True(server.IsUsingTls);
        }

        /// <summary>
        /// A config whose language name is no known culture still loads the main window settings.
        /// </summary>
        [Fact]
        public void UnknownLanguageInTheConfigDoesNotStopTheMainWindowLoad()
        {
            var config = Path.Combine(Program.ConfDir, "config.ini");
            var saved = File.ReadAllText(config);
            try
            {
                // An appended [Misc] section sets Lang to a name that is no culture; the test
                // passes as long as LoadMainWindow throws nothing.
                File.WriteAllText(config, saved + "\r\n[Misc]\r\nLang=notaculture\r\n");
                ProgramHost.Ui(() => Options.WindowOptions.LoadMainWindow());
            }
            finally
            {
                File.WriteAllText(config, saved);
                // LoadMainWindow leaves the lines it read for the next LoadConfig.
                ProgramHost.Ui(() => Options.Options.FirstRunOptions.Clear());
            }
        }

        /// <summary>
        /// FileShare.ReadWrite lets the log be read while the program still holds it open for
        /// writing.
        /// </summary>
        private static string ReadShared(string file)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
