/*
 * Runs plugin and spell-check scenarios against the running program. Each plugin test builds a dll
 * at run time from C# source, usually the Hello source below, and writes it to the Plugins folder
 * under Program.ConfDir. It then drives the program only through /plugins and other commands typed
 * with Type, which fills an editbox and submits it on the UI thread. The plugin tests type into
 * the first window that has an editbox and unload what they loaded, so later tests start without
 * their hooks. The spell-check test copies the system's en_US hunspell pair into the program's
 * dictionary folder before switching language.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.CSharp;
using Xunit;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.Plugins;
using ZensaLix.Utils;

namespace ZensaLix.Tests
{
    /// <summary>
    /// Plugins and spell checking in the running program (ProgramHost).
    /// </summary>
    [Collection("Program")]
    public class PluginsTests
    {
        /// <summary>
        /// The README's example plugin: /hello writes a line into the window it was typed in.
        /// </summary>
        private const string HelloSource = @"
using ZensaLix.Plugins.ApiV2.Arguments.Aliasing;
using ZensaLix.Plugins.ApiV2.Interfaces;

public class Hello : IPlugin
{
    private IPluginHost host;
    public string PluginName { get { return ""Hello""; } }
    public string PluginDescription { get { return string.Empty; } }
    public string PluginAuthor { get { return string.Empty; } }
    public string PluginVersion { get { return ""1.0""; } }
    public string PluginEmail { get { return string.Empty; } }
    public void Initialize(IPluginHost pluginHost) { host = pluginHost; host.HookCommand(""hello"", OnHello); }
    public void Dispose() { host.UnHookCommand(""hello""); }
    private void OnHello(RegisteredCommandArgs argument) { argument.Window.OutputText(""Hello from a plugin! You typed: "" + argument.FullCommand); }
}";

        /// <summary>
        /// A line typed into a window's editbox and sent with Enter.
        /// </summary>
        private static void Type(string window, string line)
        {
            // The editbox belongs to a form, so it is filled and submitted inside ProgramHost.Ui.
            // The tests check results as soon as Type returns, so they rely on the submitted
            // command being handled within this call.
            ProgramHost.Ui(() =>
            {
                var editbox = WindowControl.GetFormWindow(window).Editbox;
                editbox.Text = line;
                editbox.DoSubmit();
            });
        }

        /// <summary>
        /// Compiles the source into a new dll in the Plugins folder and gives its file name.
        /// </summary>
        private static string CompilePlugin(string prefix, string source)
        {
            // A new GUID per call gives a unique name, e.g. "Hello" plus 32 hex digits plus
            // ".dll", so a dll left by an earlier test or run is never overwritten.
            string name = prefix + Guid.NewGuid().ToString("N") + ".dll";
            string plugins = Path.Combine(Program.ConfDir, "Plugins");
            Directory.CreateDirectory(plugins);
            using (var provider = new CSharpCodeProvider())
            {
                // The plugin source is compiled against the assembly that holds PluginControl, and
                // the output path puts the dll straight into the Plugins folder.
                var parameters = new CompilerParameters(new[] { typeof(PluginControl).Assembly.Location }, Path.Combine(plugins, name));
                var results = provider.CompileAssemblyFromSource(parameters, source);
                // When compilation fails, the message joins every compiler error, one per line, so
                // the test output shows why the source did not build.
                Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>()));
            }
            // Only the bare file name is returned, because /plugins -l and FindPlugin both take
            // that form.
            return name;
        }

        [Fact]
        public void PluginLoadsRunsItsCommandAndUnloads()
        {
            var window = ProgramHost.Ui(() => WindowControl.Windows.First(w => w.Editbox != null).Name);
            string name = CompilePlugin("Hello", HelloSource);

            Type(window, "/plugins -l " + name);
            Assert.NotNull(PluginControl.FindPlugin(name));

            // The handler echoes FullCommand, so the expected text includes the "/hello" itself as
            // well as its argument.
            Type(window, "/hello world");
            Assert.Contains("Hello from a plugin! You typed: /hello world", ProgramHost.WindowText(window));

            Type(window, "/plugins -u " + name);
            Assert.Null(PluginControl.FindPlugin(name));
            // The plugin's Dispose unhooks "hello", so once -u has unloaded it, the command must
            // no longer be found.
            Assert.False(PluginControl.PluginHostv2.FindCommand("hello"));
        }

        [Fact]
        public void InviteIsShownWhenAPluginsInviteHandlerThrows()
        {
            var window = ProgramHost.Ui(() => WindowControl.Windows.First(w => w.Editbox != null).Name);
            // The Hello source is reused, but its HookCommand call is replaced with an invite
            // handler that throws on every call.
            string name = CompilePlugin("Invite", HelloSource.Replace("host.HookCommand(\"hello\", OnHello);", "host.OnUserInvitedToChannel += a => { throw new System.InvalidOperationException(); };"));
            Type(window, "/plugins -l " + name);

            using (var fake = IrcPeer.Listen())
            {
                var server = IrcTests.ConnectCommand(fake.Port, "invme", string.Empty);
                fake.Accept();
                fake.Send(":fake.srv 001 invme :Welcome");
                // Waiting for registration before sending the JOIN, and for the channel before
                // sending the INVITE, keeps the lines in the order a server would send them.
                ProgramHost.WaitFor(() => server.IsRegistered, "001");
                fake.Send(":invme!u@h JOIN #inv");
                ProgramHost.WaitFor(() => server.Channels.ContainsKey("#inv"), "our JOIN");
                fake.Send(":bob!b@h INVITE amy #inv");
                // The plugin's error is reported, and the invite line still reaches the channel.
                ProgramHost.WaitFor(() => ProgramHost.WindowText("#inv¦" + server.Name).Contains("bob invited amy to #inv"), "invite line");
                // Closes any ToolWindow left open, such as one showing the plugin's error. ToList
                // copies OpenForms first, because closing a form changes that collection while it
                // would otherwise be enumerated.
                ProgramHost.Ui(() => Application.OpenForms.OfType<ToolWindow>().ToList().ForEach(f => f.Close()));
                IrcTests.Disconnect(server);
            }
            // The throwing plugin is unloaded only after the connection has ended, so its handler
            // stays hooked for the whole exchange.
            Type(window, "/plugins -u " + name);
        }

        [Fact]
        public void InstallWithOverwriteReplacesTheCopyInThePluginsFolder()
        {
            var window = ProgramHost.Ui(() => WindowControl.Windows.First(w => w.Editbox != null).Name);
            string name = "Install" + Guid.NewGuid().ToString("N") + ".dll";
            string plugins = Path.Combine(Program.ConfDir, "Plugins");
            string source = Path.Combine(Program.ConfDir, "new");
            Directory.CreateDirectory(plugins);
            Directory.CreateDirectory(source);
            // The files hold the text "old" and "new" and are not real assemblies, so only the
            // copying done by -io is checked.
            File.WriteAllText(Path.Combine(plugins, name), "old");
            File.WriteAllText(Path.Combine(source, name), "new");

            Type(window, "/plugins -io " + Path.Combine(source, name));

            Assert.Equal("new", File.ReadAllText(Path.Combine(plugins, name)));
        }

        [Fact]
        public void SpellCheckMarksMisspeltWordsAndLearnsAddedOnes()
        {
            ProgramHost.Ui(() =>
            {
                // Installed dictionaries are the .aff/.dic pairs in ConfDir\Dict; the editbox menu
                // sets the chosen one as SpellCheckLang and calls SetLang.
                Directory.CreateDirectory(SpellCheck.DictFolder);
                foreach (var ext in new[] { ".aff", ".dic" })
                    File.Copy("/usr/share/hunspell/en_US" + ext, Path.Combine(SpellCheck.DictFolder, "en_US" + ext), true);
                // Deleting the .exc file drops the words added in earlier runs; File.Delete does
                // nothing when the file is absent.
                File.Delete(Path.Combine(SpellCheck.DictFolder, "en_US.exc"));
                Options.Options.SpellCheckLang = "en_US";
                SpellCheck.SetLang();
            });

            // SpellCheckInstalled is expected to be true once SetLang has found the en_US pair in
            // the dictionary folder.
            Assert.True(Options.Options.SpellCheckInstalled);
            Assert.True(SpellCheck.Check("spelling", null));
            Assert.False(SpellCheck.Check("speling", null));
            Assert.Contains("spelling", SpellCheck.GetSuggestions("speling"));

            // "Add to dictionary" keeps the word in the language's .exc file, read again on load.
            SpellCheck.Add("zensalix", null);
            // Loading the language again makes the next check read the added word back from the
            // .exc file rather than from memory.
            SpellCheck.SetLang();
            Assert.True(SpellCheck.Check("zensalix", null));
        }
    }
}
