using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.Utils;

namespace ZensaLix.Tests
{
    /// <summary>
    /// The windows of the program: each dialog opens from what opens it in the program, the
    /// options dialog builds its pages and keeps their values, the network list shows its tabs.
    /// Everything runs on the main window's UI thread (ProgramHost).
    /// </summary>
    [Collection("Program")]
    public class GuiTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Exceptions that reached the UI thread's ThreadException while a test ran.
        /// </summary>
        private static readonly List<Exception> UiErrors = new List<Exception>();
        private static int nickCount;

        static GuiTests()
        {
            // Mono would show its error dialog for an exception on the UI thread when nobody
            // handles ThreadException, and the test would hang in it.
            ProgramHost.Ui(() => Application.ThreadException += (s, e) => { lock (UiErrors) UiErrors.Add(e.Exception); });
        }

        private sealed class Opener
        {
            internal Type Form;
            internal bool NeedsChannel;
            internal Action<string> Open;
        }

        /// <summary>
        /// Each dialog with what opens it in the program: a /command, a menu item's or button's
        /// handler, a shortcut in the editbox, or a script identifier. Openers given a window run
        /// in a joined channel's window.
        /// </summary>
        private static readonly Dictionary<string, Opener> Openers = new Dictionary<string, Opener>
        {
            { "/quickconnect", new Opener { Form = typeof(QuickConnect), Open = w => Command("/quickconnect") } },
            { "/serverlist (old list)", new Opener { Form = typeof(ServerList), Open = w => OldServerList() } },
            { "/plugins", new Opener { Form = typeof(PluginManager), Open = w => Command("/plugins") } },
            { "/rawlog", new Opener { Form = typeof(RawLog), Open = w => Command("/rawlog") } },
            { "/search", new Opener { Form = typeof(SearchForm), Open = w => Command("/search hello") } },
            { "/showmirc -ml", new Opener { Form = typeof(LockDialog), Open = w => Command("/showmirc -ml") } },
            { "$input", new Opener { Form = typeof(Popup), Open = w => Script("noop $input(Your name?,e)") } },
            { "/abook", new Opener { Form = typeof(AddressBook), Open = w => Command("/abook") } },
            { "/channel", new Opener { Form = typeof(ChannelEditForm), NeedsChannel = true, Open = w => Command("/channel", w) } },
            { "Ctrl+K", new Opener { Form = typeof(ColorForm), NeedsChannel = true, Open = w => Key(w, Keys.Control | Keys.K) } },
            { "Ctrl+E", new Opener { Form = typeof(EmoticonsForm), NeedsChannel = true, Open = w => Key(w, Keys.Control | Keys.E) } },
            { "Events (window menu)", new Opener { Form = typeof(EventsForm), NeedsChannel = true, Open = EventsMenuItem } },
            { "Add to favorites (menu)", new Opener { Form = typeof(AddEditFavorite), Open = w => Handler(typeof(Menubar), null, "FavoritesOnClick") } },
            { "Add network (network list)", new Opener { Form = typeof(AddNetwork), Open = w => { OpenNetworkList(); Handler(typeof(NetworkList), Main.NetworkList, "AddNetworkClick"); } } },
            { "Add (play central)", new Opener { Form = typeof(AddPlayFile), NeedsChannel = true, Open = w => { Command("/play", w); Handler(typeof(PlayCentral), Main.PlayCentral, "Button6_Click"); } } },
            { "Save as file (themes)", new Opener { Form = typeof(SaveTheme), Open = w => SaveThemeButton() } },
            { "Merge (logs)", new Opener { Form = typeof(MergeFiles), Open = w => { Command("/logs"); Handler(typeof(LogForm), Main.LogForm, "Button8Click"); } } },
            // The folder picker is WinForms' own folder dialog, a form of Mono's type.
            { "$sdir", new Opener { Form = typeof(Form), Open = w => Script("noop $sdir(" + Path.GetTempPath() + ")") } },
            { "About (menu)", new Opener { Form = typeof(About), Open = w => Handler(typeof(Menubar), null, "AboutOnClick") } },
            { "/window", new Opener { Form = typeof(FormWindow), Open = w => Command("/window @gui") } },
        };

        private static MainForm Main => ProgramHost.Form;

        [Theory]
        [InlineData("/quickconnect")]
        [InlineData("/serverlist (old list)")]
        [InlineData("/plugins")]
        [InlineData("/rawlog")]
        [InlineData("/search")]
        [InlineData("/showmirc -ml")]
        [InlineData("$input")]
        [InlineData("/abook")]
        [InlineData("/channel")]
        [InlineData("Ctrl+K")]
        [InlineData("Ctrl+E")]
        [InlineData("Events (window menu)")]
        [InlineData("Add to favorites (menu)")]
        [InlineData("Add network (network list)")]
        [InlineData("Add (play central)")]
        [InlineData("Save as file (themes)")]
        [InlineData("Merge (logs)")]
        [InlineData("$sdir")]
        [InlineData("About (menu)")]
        [InlineData("/window")]
        public void DialogOpensFromItsOpener(string name)
        {
            var opener = Openers[name];
            IrcPeer fake = null;
            Server server = null;
            string window = null;
            try
            {
                if (opener.NeedsChannel)
                {
                    fake = IrcPeer.Listen();
                    server = JoinChannel(fake, "#gui");
                    window = "#gui¦" + server.Name;
                }
                var form = OpenAndClose(opener.Form, () => opener.Open(window));
                Assert.IsAssignableFrom(opener.Form, form);
            }
            finally
            {
                if (server != null)
                    ProgramHost.Ui(() => Main.IrcCore.Disconnect(server.Name, true, "bye"));
                fake?.Dispose();
            }
        }

        /// <summary>
        /// The edit box page shows the stored "cycle through nicks on an empty line" setting, not
        /// the tab-complete one, and saves it back unchanged.
        /// </summary>
        [Fact]
        public void EditboxPageSavesTheCycleEmptyTabcompleteSettingItShows()
        {
            var cycle = Options.General.CycleEmptyTabcomplete;
            var use = Options.General.UseTabcomplete;
            try
            {
                var saved = ProgramHost.Ui(() =>
                {
                    Options.General.CycleEmptyTabcomplete = false;
                    Options.General.UseTabcomplete = true;
                    try
                    {
                        return OpenOptionsAt("panel33").Save();
                    }
                    finally
                    {
                        Main.OptionsForm.Close();
                    }
                });
                Assert.Contains("CycleEmptyTabcomplete=False", saved);
            }
            finally
            {
                ProgramHost.Ui(() =>
                {
                    Options.General.CycleEmptyTabcomplete = cycle;
                    Options.General.UseTabcomplete = use;
                });
            }
        }

        /// <summary>
        /// A nick typed into the network list's panel is kept in that network when the list then
        /// shows only the favourites.
        /// </summary>
        [Fact]
        public void NetworkListKeepsAnEditWhenItShowsTheFavorites()
        {
            var file = Path.Combine(Program.ConfDir, "networks.ini");
            var saved = File.Exists(file) ? File.ReadAllText(file) : null;
            var code = Options.ServerOptions.DefaultEncoding.CodePage;
            File.WriteAllText(file, Options.Networks.BuildNetworkList(new List<Options.Networks.Network>
            {
                new Options.Networks.Network("EditNet") { Nick = "oldnick", Encoding = code },
                new Options.Networks.Network("FavNet") { Nick = "favnick", Encoding = code, Favourite = true },
            }));
            try
            {
                var nick = ProgramHost.Ui(() =>
                {
                    OpenNetworkList();
                    var list = Main.NetworkList;
                    var networks = (List<Options.Networks.Network>)Field(list, "networks");
                    try
                    {
                        list.FocusNetwork("EditNet");
                        ((GUI.NetworkListPanels.General)Field(list, "generalPanel")).Nick.Text = "newnick";
                        Handler(typeof(NetworkList), list, "ShowFavorites");
                        return networks.First(n => n.Name == "EditNet").Nick;
                    }
                    finally
                    {
                        // Back to all networks, and nothing left to ask about on close.
                        Handler(typeof(NetworkList), list, "ShowAll");
                        typeof(NetworkList).GetField("currentServerlist", Any).SetValue(list, Options.Networks.BuildNetworkList(networks));
                        list.Close();
                    }
                });
                Assert.Equal("newnick", nick);
            }
            finally
            {
                if (saved != null)
                    File.WriteAllText(file, saved);
                else
                    File.Delete(file);
            }
        }

        /// <summary>
        /// The mouse shortcuts filter takes a bracket as typed: no shortcut has one.
        /// </summary>
        [Fact]
        public void MouseShortcutsFilterTakesABracket()
        {
            var shown = ProgramHost.Ui(() =>
            {
                try
                {
                    var tab = (GUI.OptionPanels.ShortcutsTabs.MouseShortcutsTab)Field(OpenOptionsAt("panel34"), "_mouseShortcutsTab");
                    ((TextBoxFix)Field(tab, "textBoxFix1")).Text = "[";
                    return tab.DataTable3.DefaultView.Count;
                }
                finally
                {
                    Main.OptionsForm.Close();
                }
            });
            Assert.Equal(0, shown);
        }

        /// <summary>
        /// /update builds the update dialog, whose check starts at once. It goes through a proxy
        /// on a closed port of 127.0.0.1, so no server answers.
        /// </summary>
        [Fact]
        public void UpdateOpensTheUpdateDialog()
        {
            var proxy = WebRequest.DefaultWebProxy;
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)closed.LocalEndpoint).Port);
            closed.Stop();
            try
            {
                Assert.IsType<UpdateForm>(OpenAndClose(typeof(UpdateForm), () => Command("/update")));
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
        }

        /// <summary>
        /// A picture window's drawing commands run through (drawing nothing under Mono) and the
        /// script goes on after them.
        /// </summary>
        [Fact]
        public void PictureWindowDrawingCommandsLetTheScriptGoOn()
        {
            UiErrors.Clear();
            try
            {
                ProgramHost.Ui(() =>
                {
                    Scripting.GlobalVariables.Remove("%drawn");
                    Script("window -p @pic | drawrect -f @pic 4 2 10 10 50 50 | drawtext @pic 4 Arial 12 10 80 hello | drawfill @pic 4 1 30 30 | set %drawn yes");
                });
                Assert.Equal("yes", ProgramHost.Ui(() => Scripting.GlobalVariables.TryGetValue("%drawn", out var drawn) ? drawn.Val : null));
                Assert.Empty(UiErrors);
            }
            finally
            {
                ProgramHost.Ui(() => Command("/window -c @pic"));
            }
        }

        /// <summary>
        /// /edit -s with line numbers on shows a loaded script's text; what is typed into it is
        /// written by Save and takes effect.
        /// </summary>
        [Fact]
        public void ScriptEditorShowsALoadedScriptAndSavesTheChange()
        {
            var file = Path.Combine(Program.ConfDir, "edited.zs");
            File.WriteAllText(file, "alias edited { set %edited one }\r\n");
            UiErrors.Clear();
            ProgramHost.Ui(() =>
            {
                Options.Options.InitScriptsWarning = false;
                Options.Options.SaveScriptsWarning = false;
                Options.Options.LineNumbers = true;
                Command("/load -rs " + file);
                Command("/edit -s");
            });
            var form = ProgramHost.Ui(() => (EditForm)Field(Main, "editScripts"));
            try
            {
                var shown = ProgramHost.Ui(() =>
                {
                    var tree = (CustomTreeview2)Field(form, "treeView1");
                    tree.SelectedNode = tree.Nodes[file];
                    var page = (MetaCustomRichTextBox)tree.SelectedNode.Tag;
                    page.Controls.OfType<LineNumbers>().Single().Refresh();
                    var box = (CustomRichTextBox)Field(page, "customRichTextBox");
                    var text = box.Text;
                    box.Select(text.IndexOf("one", StringComparison.Ordinal), 3);
                    box.SelectedText = "two";
                    Handler(typeof(EditForm), form, "SaveMenuItemClick");
                    Command("/edited");
                    return text;
                });
                Assert.Equal("alias edited { set %edited one }", shown.TrimEnd());
                Assert.Equal("alias edited { set %edited two }", File.ReadAllText(file).TrimEnd());
                Assert.Equal("two", ProgramHost.Ui(() => Scripting.GlobalVariables["%edited"].Val));
                Assert.Empty(UiErrors);
            }
            finally
            {
                ProgramHost.Ui(() => form.Close());
            }
        }

        /// <summary>
        /// Options from the menu: every page in the tree is built when its node is selected, loads
        /// the current settings and is shown.
        /// </summary>
        [Fact]
        public void OptionsDialogBuildsEveryPageInItsTree()
        {
            UiErrors.Clear();
            var pages = ProgramHost.Ui(() =>
            {
                Main.OpenOptions(null, EventArgs.Empty);
                var form = Main.OptionsForm;
                var tree = (CustomTreeview2)Field(form, "treeView1");
                var built = new List<string>();
                try
                {
                    foreach (TreebarNode node in tree.Nodes.Cast<TreebarNode>().ToList())
                    {
                        tree.SelectedNode = node;
                        var page = node.Tag as OptionsControl;
                        if (page != null && page.Visible && page.Parent == form.Panel2)
                            built.Add(node.Name);
                    }
                    Assert.Equal(tree.Nodes.Count, built.Count);
                }
                finally
                {
                    form.Close();
                }
                return built;
            });
            // Pages 1 to 37 without 9 (no such id) and 36 (text events, opened from elsewhere).
            Assert.Equal(35, pages.Count);
            Assert.Empty(UiErrors.Where(e => e.StackTrace != null && e.StackTrace.Contains("OptionPanels")));
        }

        /// <summary>
        /// One value of each kind: changed on its page, saved with Save, it reaches config.ini and
        /// the setting (Save reloads the settings from the file), and the page of a dialog opened
        /// afterwards shows it.
        /// </summary>
        [Theory]
        [InlineData("check box")]
        [InlineData("number")]
        [InlineData("text")]
        [InlineData("choice")]
        [InlineData("list")]
        [InlineData("event sound")]
        public void OptionValueRoundTripsThroughConfig(string kind)
        {
            var c = RoundTripCases[kind];
            var config = Path.Combine(Program.ConfDir, "config.ini");
            var saved = File.Exists(config) ? File.ReadAllText(config) : null;
            try
            {
                ProgramHost.Ui(() =>
                {
                    c.Change(OpenOptionsAt(c.Node));
                    Handler(typeof(OptionsForm), Main.OptionsForm, "SaveClick");
                    Main.OptionsForm.Close();
                });
                Assert.Contains(c.Line, File.ReadAllLines(config));
                Assert.Equal(c.Expected, ProgramHost.Ui(() => c.Setting()));
                Assert.Equal(c.Expected, ProgramHost.Ui(() =>
                {
                    try
                    {
                        return c.Shown(OpenOptionsAt(c.Node));
                    }
                    finally
                    {
                        Main.OptionsForm.Close();
                    }
                }));
            }
            finally
            {
                if (saved != null)
                    File.WriteAllText(config, saved);
                ProgramHost.Ui(() => Options.Options.LoadConfig());
            }
        }

        private sealed class RoundTrip
        {
            internal string Node;
            internal Action<OptionsControl> Change;
            internal Func<OptionsControl, object> Shown;
            internal Func<object> Setting;
            internal object Expected;
            internal string Line;
        }

        private static readonly Dictionary<string, RoundTrip> RoundTripCases = new Dictionary<string, RoundTrip>
        {
            {
                "check box", new RoundTrip
                {
                    Node = "panel7", Line = "LogChannels=True", Expected = true,
                    Change = p => Tab<GUI.OptionPanels.LoggingTabs.LoggingTab>(p, "loggingTab").LogChannels.Checked = true,
                    Shown = p => Tab<GUI.OptionPanels.LoggingTabs.LoggingTab>(p, "loggingTab").LogChannels.Checked,
                    Setting = () => Logging.LogChannels,
                }
            },
            {
                // Saved as LogRemoveOldFilesDays: the reader once looked for another name.
                "number", new RoundTrip
                {
                    Node = "panel7", Line = "LogRemoveOldFilesDays=45", Expected = 45,
                    Change = p => Tab<GUI.OptionPanels.LoggingTabs.LoggingTrimTab>(p, "loggingTrimTab").RemoveOldFilesNum.Value = 45,
                    Shown = p => (int)Tab<GUI.OptionPanels.LoggingTabs.LoggingTrimTab>(p, "loggingTrimTab").RemoveOldFilesNum.Value,
                    Setting = () => Logging.RemoveOldFilesNum,
                }
            },
            {
                "text", new RoundTrip
                {
                    Node = "panel7", Line = "LogFilename=$network.$window.txt", Expected = "$network.$window.txt",
                    Change = p => Tab<GUI.OptionPanels.LoggingTabs.LoggingFilenameTab>(p, "loggingFilenameTab").LogFileName.Text = "$network.$window.txt",
                    Shown = p => Tab<GUI.OptionPanels.LoggingTabs.LoggingFilenameTab>(p, "loggingFilenameTab").LogFileName.Text,
                    Setting = () => Logging.LogFileName,
                }
            },
            {
                "choice", new RoundTrip
                {
                    Node = "panel7", Line = "SplitLogsBy=1", Expected = 1,
                    Change = p => Tab<GUI.OptionPanels.LoggingTabs.LoggingFilenameTab>(p, "loggingFilenameTab").SplitBy.SelectedIndex = 1,
                    Shown = p => Tab<GUI.OptionPanels.LoggingTabs.LoggingFilenameTab>(p, "loggingFilenameTab").SplitBy.SelectedIndex,
                    Setting = () => Logging.SortLogFoldersBy,
                }
            },
            {
                "list", new RoundTrip
                {
                    Node = "panel7", Line = "LogExclude=#quiet¦", Expected = "#quiet",
                    Change = p => Tab<GUI.OptionPanels.LoggingTabs.LoggingExcludeTab>(p, "loggingExcludeTab").LoggingExclude.Items.Add("#quiet"),
                    Shown = p => string.Join(",", Tab<GUI.OptionPanels.LoggingTabs.LoggingExcludeTab>(p, "loggingExcludeTab").LoggingExclude.Items.Cast<object>()),
                    Setting = () => string.Join(",", Logging.LoggingExcludeList),
                }
            },
            {
                // The DCC chat message sound is saved with the other event sounds; the reader once
                // skipped it.
                "event sound", new RoundTrip
                {
                    Node = "panel21", Line = "Sounds_dccchatmsg=1", Expected = 1,
                    Change = p =>
                    {
                        var tab = ((GUI.OptionPanels.Sounds)p).SoundsEventsTab;
                        tab.ComboBox1.SelectedIndex = (int)Enums.SoundEvent.DccChatMsg;
                        tab.ComboBox2.SelectedIndex = 1;
                    },
                    Shown = p => ((GUI.OptionPanels.Sounds)p).SoundsEventsTab.SoundEvents[Enums.SoundEvent.DccChatMsg].Play,
                    Setting = () => Options.SoundOptions.SoundEvents[Enums.SoundEvent.DccChatMsg].Play,
                }
            },
        };

        /// <summary>
        /// The network list from the menu, with a network in networks.ini: all nine tabs are there
        /// and show that network.
        /// </summary>
        [Fact]
        public void NetworkListOpensWithAllItsTabs()
        {
            var file = Path.Combine(Program.ConfDir, "networks.ini");
            var saved = File.Exists(file) ? File.ReadAllText(file) : null;
            // With its code page set, as Add network writes it: a network without one (-1) takes the
            // default's when shown, and closing the list then asks whether to save the change.
            var network = new Options.Networks.Network("GuiNet") { Nick = "guinick", Encoding = Options.ServerOptions.DefaultEncoding.CodePage };
            network.Servers.Add(new Options.Networks.NetworkServer { Hostname = "irc.gui.test", Ports = "6667" });
            network.Channels.Add(new Options.Networks.NetworkChannel { Name = "#guichan", AutoJoin = true });
            network.Commands.Add("/echo on connect");
            File.WriteAllText(file, Options.Networks.BuildNetworkList(new List<Options.Networks.Network> { network }));
            try
            {
                var shown = ProgramHost.Ui(() =>
                {
                    OpenNetworkList();
                    var list = Main.NetworkList;
                    try
                    {
                        var tabs = (GUI.Controls.NewTabControl.NewTabControl)Field(list, "tabControl1");
                        var texts = new List<string>();
                        foreach (var tab in tabs.Tabs.Cast<GUI.Controls.NewTabControl.Tab>().ToList())
                        {
                            tabs.SelectedTab = tab;
                            if (tab.Visible)
                                texts.Add(tab.Text);
                        }
                        texts.Add(((GUI.NetworkListPanels.General)Field(list, "generalPanel")).Nick.Text);
                        return texts;
                    }
                    finally
                    {
                        list.Close();
                    }
                });
                Assert.Equal(new[] { Language.General, Language.LoginMethod, Language.Servers, Language.Channels_, Language.Commands, "SSL", Language.Proxy, Language.Misc, "IRCv3", "guinick" }, shown);
            }
            finally
            {
                if (saved != null)
                    File.WriteAllText(file, saved);
                else
                    File.Delete(file);
            }
        }

        /// <summary>
        /// Runs an opener on the UI thread. The first new visible form of the type it shows,
        /// modeless or modal inside the opener, is taken and closed with every other form the
        /// opener left open. Fails when one of those forms raised an error on the UI thread.
        /// </summary>
        private static Form OpenAndClose(Type type, Action open)
        {
            Form found = null;
            var names = new List<string>();
            UiErrors.Clear();
            ProgramHost.Ui(() =>
            {
                var before = new HashSet<Form>(Application.OpenForms.Cast<Form>());
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    var opened = Application.OpenForms.Cast<Form>().Where(f => !before.Contains(f)).ToList();
                    var form = opened.FirstOrDefault(f => type.IsInstanceOfType(f) && f.Visible);
                    if (form == null)
                        return;
                    timer.Stop();
                    timer.Dispose();
                    found = form;
                    names.AddRange(opened.Select(f => f.GetType().FullName + "."));
                    form.Close();
                    foreach (var other in opened.Where(f => f != form).Reverse())
                        other.Close();
                };
                timer.Start();
                open();
            });
            ProgramHost.WaitFor(() => found != null, type.Name + " shown");
            Assert.Empty(UiErrors.Where(e => e.StackTrace != null && names.Any(e.StackTrace.Contains)));
            return found;
        }

        internal static void Command(string line, string window = null)
        {
            Scripting.ExecuteAlias(line, window ?? WindowControl.SelectedWindow);
        }

        /// <summary>
        /// A script line run as the program runs a -cmd line, identifiers included.
        /// </summary>
        private static void Script(string line)
        {
            var cs = new CoreScript(string.Empty);
            Parser.Parse(cs, line);
            Scripting.OnEvent(new IRC.Scripting.Script(cs), string.Empty, 0, string.Empty, null, null, null, string.Empty,
                new string[0], new string[0], new string[0], new string[0], new string[0], new string[0],
                new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
                new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(),
                new List<ModeParser.ModesStruct>());
        }

        /// <summary>
        /// A key pressed in a window's editbox.
        /// </summary>
        private static void Key(string window, Keys keys)
        {
            EventHandlers.GlobalKeyDown.KeyDownTags(WindowControl.GetFormWindow(window).Editbox, new KeyEventArgs(keys));
        }

        /// <summary>
        /// The Events item of a channel window's menu (switchbar, treebar).
        /// </summary>
        private static void EventsMenuItem(string window)
        {
            var menu = new ContextMenuStrip();
            Menus.GenerateMenu(window, false, "switchbar", menu.Items);
            menu.Items.OfType<ToolStripMenuItem>().First(i => i.Text == Language.Events).PerformClick();
        }

        private static void OldServerList()
        {
            var useNew = Options.ServerOptions.UseNewServerlist;
            Options.ServerOptions.UseNewServerlist = false;
            try
            {
                Command("/serverlist");
            }
            finally
            {
                Options.ServerOptions.UseNewServerlist = useNew;
            }
        }

        private static void OpenNetworkList()
        {
            var useNew = Options.ServerOptions.UseNewServerlist;
            Options.ServerOptions.UseNewServerlist = true;
            try
            {
                Command("/serverlist");
            }
            finally
            {
                Options.ServerOptions.UseNewServerlist = useNew;
            }
        }

        private static void SaveThemeButton()
        {
            Command("/themes");
            var tree = (CustomTreeview2)Field(Main.ThemeManager, "treeView1");
            tree.SelectedNode = tree.Nodes.Cast<TreebarNode>().First();
            Handler(typeof(ThemeManager), Main.ThemeManager, "SaveTheme");
        }

        /// <summary>
        /// Options from the menu, with the page of the given tree node selected; returns the page.
        /// </summary>
        private static OptionsControl OpenOptionsAt(string node)
        {
            Main.OpenOptions(null, EventArgs.Empty);
            var tree = (CustomTreeview2)Field(Main.OptionsForm, "treeView1");
            tree.SelectedNode = tree.Nodes[node];
            return (OptionsControl)tree.SelectedNode.Tag;
        }

        /// <summary>
        /// Calls a click handler of a menu item or button as (sender, EventArgs).
        /// </summary>
        internal static void Handler(Type type, object target, string name)
        {
            var method = type.GetMethods(Any).First(m => m.Name == name && m.GetParameters().Length == 2);
            try
            {
                method.Invoke(target, new object[] { null, EventArgs.Empty });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        internal static object Field(object target, string name)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, Any);
                if (field != null)
                    return field.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        private static T Tab<T>(OptionsControl page, string name)
        {
            return (T)Field(page, name);
        }

        /// <summary>
        /// Connects to a fake server (network ZlNet) with /server, registers and joins a channel, so its window is
        /// there.
        /// </summary>
        internal static Server JoinChannel(IrcPeer fake, string channel)
        {
            var nick = "gui" + Interlocked.Increment(ref nickCount);
            var server = ProgramHost.Ui(() =>
            {
                Command(string.Format("/server -m 127.0.0.1:{0} -i {1} {1}_ guiuser Gui Test", fake.Port, nick), string.Empty);
                return Main.IrcCore.GetServer("\u0001" + WindowControl.ConnectionId);
            });
            fake.Accept();
            fake.Expect("USER ");
            fake.Send(":fake.srv 001 " + nick + " :Welcome " + nick);
            fake.Send(":fake.srv 005 " + nick + " NETWORK=ZlNet PREFIX=(ov)@+ CHANTYPES=# CHANMODES=b,k,l,imnst :are supported");
            fake.Send(":fake.srv 376 " + nick + " :End of MOTD");
            ProgramHost.WaitFor(() => server.IsRegistered, "001");
            fake.Send(":" + nick + "!u@127.0.0.1 JOIN " + channel);
            fake.Send(":fake.srv 353 " + nick + " = " + channel + " :@" + nick);
            fake.Send(":fake.srv 366 " + nick + " " + channel + " :End of NAMES");
            ProgramHost.WaitFor(() => WindowControl.GetFormWindow(channel + "¦" + server.Name) != null, "channel window");
            return server;
        }

        /// <summary>
        /// A query whose partner changes nick is renamed in place: the treebar still shows one
        /// node for it.
        /// </summary>
        [Fact]
        public void RenamedQueryKeepsOneTreebarNode()
        {
            using (var fake = IrcPeer.Listen())
            {
                var server = JoinChannel(fake, "#treeq");
                fake.Send(":bob!b@bob.host PRIVMSG " + server.Nick + " :hi");
                ProgramHost.WaitFor(() => WindowControl.GetFormWindow("\u0002bob¦" + server.Name) != null, "query window");
                fake.Send(":bob!b@bob.host NICK bobby");
                var name = "\u0002bobby¦" + server.Name;
                ProgramHost.WaitFor(() => WindowControl.GetFormWindow(name) != null, "renamed query window");
                var count = ProgramHost.Ui(() =>
                {
                    Func<IList<TreebarNode>, int> nodes = null;
                    nodes = list => list.Count(n => n.Name == name) + list.Sum(n => nodes(n.Nodes));
                    return nodes(Main.DockManager.Treebar.Nodes);
                });
                Assert.Equal(1, count);
                IrcTests.Disconnect(server);
            }
        }

        /// <summary>
        /// Lines pasted with the caret at the start of the editbox go before the text already
        /// there, and are sent in that order.
        /// </summary>
        [Fact]
        public void PastedLinesGoBeforeTheEditboxText()
        {
            using (var fake = IrcPeer.Listen())
            {
                var server = JoinChannel(fake, "#paste");
                ProgramHost.Ui(() =>
                {
                    var editbox = WindowControl.GetFormWindow("#paste¦" + server.Name).Editbox;
                    editbox.Text = "world";
                    editbox.Select(0, 0);
                    editbox.PasteLines(new[] { "hello", "there", string.Empty }, true);
                });
                Assert.Equal("PRIVMSG #paste :hello", fake.Expect("PRIVMSG "));
                Assert.Equal("PRIVMSG #paste :there", fake.Expect("PRIVMSG "));
                Assert.Equal("PRIVMSG #paste :world", fake.Expect("PRIVMSG "));
                IrcTests.Disconnect(server);
            }
        }

        /// <summary>
        /// A window whose buffer is full keeps showing new lines when an empty line is in the
        /// buffer: the oldest lines make room for them.
        /// </summary>
        [Fact]
        public void FullBufferWithAnEmptyLineKeepsNewLines()
        {
            var shown = ProgramHost.Ui(() =>
            {
                Command("/window @buffer");
                var view = WindowControl.GetFormWindow("@buffer").TextView;
                try
                {
                    view.MaxBuffer = 3;
                    foreach (var line in new[] { "line 1", string.Empty, "line 2", "line 3", "line 4" })
                    {
                        view.Add(line, -1, string.Empty);
                        view.ForcePaintTimerTick();
                    }
                    return Enumerable.Range(0, view.FormattedLines.Count).Select(i => view.GetLine(i, false, false)).ToList();
                }
                finally
                {
                    Command("/window -c @buffer");
                }
            });
            Assert.Equal(new[] { "line 2", "line 3", "line 4" }, shown);
        }

        /// <summary>
        /// With the "Most recent" tabcomplete order (joins not included), a nick that has spoken
        /// comes before one that only joined, even when the join came later.
        /// </summary>
        [Fact]
        public void MostRecentTabcompletePutsASpeakerBeforeALaterJoin()
        {
            var useRecentNicks = Options.General.UseRecentNicks;
            Options.General.UseRecentNicks = true;
            try
            {
                using (var fake = IrcPeer.Listen())
                {
                    var server = JoinChannel(fake, "#recent");
                    var window = "#recent¦" + server.Name;
                    fake.Send(":nz!z@z.host JOIN #recent");
                    fake.Send(":nz!z@z.host PRIVMSG #recent :a spoken line");
                    ProgramHost.WaitFor(() => ProgramHost.WindowText(window).Contains("a spoken line"), "nz's line");
                    fake.Send(":nb!b@b.host JOIN #recent");
                    ProgramHost.WaitFor(() => server.Channels["#recent"].Users.ContainsKey("nb"), "nb in the channel");
                    ProgramHost.Ui(() => Command("/msg #recent hello", window));
                    var completed = ProgramHost.Ui(() =>
                    {
                        var editbox = WindowControl.GetFormWindow(window).Editbox;
                        editbox.Text = "n";
                        editbox.Select(1, 0);
                        TabComplete.Complete(editbox);
                        return editbox.Text;
                    });
                    Assert.StartsWith("nz", completed);
                    IrcTests.Disconnect(server);
                }
            }
            finally
            {
                Options.General.UseRecentNicks = useRecentNicks;
            }
        }

        /// <summary>
        /// The housekeeping tick with the toolbar hidden still writes a /disable'd group's new
        /// status into its script.
        /// </summary>
        [Fact]
        public void HousekeepingTickWithTheToolbarHiddenSavesGroupChanges()
        {
            var file = Path.Combine(Program.ConfDir, "tickgroup.zs");
            File.WriteAllText(file, "#tickgroup on\r\nalias tickgroup { }\r\n#tickgroup end\r\n");
            ProgramHost.Ui(() =>
            {
                var visible = Main.Toolbar.Visible;
                Command("/load -rs " + file);
                try
                {
                    Main.Toolbar.Visible = false;
                    Command("/disable #tickgroup");
                    Handler(typeof(MainForm), Main, "CheckPeriodically");
                }
                finally
                {
                    Main.Toolbar.Visible = visible;
                    Command("/unload -rs " + file);
                }
            });
            Assert.Equal("#tickgroup off", File.ReadAllLines(file)[0]);
        }
    }
}
