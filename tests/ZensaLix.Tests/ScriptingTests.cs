/*
 * Exercises the script engine by typing lines into the server window's editbox with Type, which
 * runs on the UI thread through ProgramHost.Ui. Evaluate wraps identifiers in a "//set %r" line
 * and reads %r back through Var, so every identifier result is seen as a global variable's text.
 * WriteScript writes CRLF-terminated files into Program.ConfDir, and relative file names in
 * commands resolve against that folder. Variables, hash tables, loaded scripts and open dialogs
 * belong to the one running program, so tests remove the variables they check beforehand and
 * unload, free or close what they create in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;

namespace ZensaLix.Tests
{
    /// <summary>
    /// Runs the script engine in the running program (ProgramHost) through the entry points the
    /// program uses: lines typed into a window's editbox (/load, aliases, /signal and "//" lines
    /// that evaluate identifiers) and Scripts.Load as at start. Results are read from program
    /// state: variables, hash tables and files in the program's config folder.
    /// </summary>
    [Collection("Program")]
    public class ScriptingTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the warning is turned off before every
        /// test runs.
        /// </summary>
        public ScriptingTests()
        {
            // Scripts with on LOAD/START would otherwise ask first in a message box.
            ProgramHost.Ui(() => Options.Options.InitScriptsWarning = false);
        }

        [Fact]
        public void LoadedScriptRunsItsAliasAndIsLoadedAgainAtStart()
        {
            // $+ joins $1 and "!" without a space, so "/greet world" gives "Hello world!".
            string file = WriteScript("greet.zs",
                "; greeting",
                "alias greet {",
                "  set %greeting Hello $1 $+ !",
                "}");

            Type("/load -rs " + file);
            Type("/greet world");
            Assert.Equal("Hello world!", Var("%greeting"));

            // /load saved the script in config.ini; the next start loads it from there.
            ProgramHost.Ui(() =>
            {
                // Clearing the user commands first means the next /greet can work only if
                // Scripts.Load registers the alias again; otherwise it would still be there from
                // the first /load.
                Scripting.UserCommands.Clear();
                Scripts.Load(false);
            });
            Type("/greet again");
            Assert.Equal("Hello again!", Var("%greeting"));
        }

        /// <summary>
        /// Expected yes: 1 == 2 is false and 2 == 2 &amp;&amp; 3 == 3 is true, so the || is true.
        /// </summary>
        [Fact]
        public void AndAfterOrEvaluatesItsOwnOperand()
        {
            // a || b && c: a false, so b and c decide.
            Assert.Equal("yes", Evaluate("$iif(1 == 2 || 2 == 2 && 3 == 3,yes,no)"));
        }

        /// <summary>
        /// With the p flag, $read returns "first" and runs the two inc parts; each running once
        /// gives 1 and 2, while running twice would give 2 and 4.
        /// </summary>
        [Fact]
        public void ReadWithPRunsEachQueuedCommandOnce()
        {
            File.WriteAllText(Path.Combine(Program.ConfDir, "cmds.txt"), "first | inc %p1 | inc %p2 2\r\n");
            ProgramHost.Ui(() =>
            {
                // Removed first, so both inc commands start from an unset variable and the counts
                // come only from this read.
                Scripting.GlobalVariables.Remove("%p1");
                Scripting.GlobalVariables.Remove("%p2");
            });

            Assert.Equal("first", Evaluate("$read(cmds.txt,p,1)"));
            Assert.Equal("1", Var("%p1"));
            Assert.Equal("2", Var("%p2"));
        }

        [Fact]
        public void ZlibCompressedFileDecompressesToTheSameText()
        {
            string file = Path.Combine(Program.ConfDir, "packed.txt");
            File.WriteAllText(file, "some text to pack\r\nand a second line\r\n");

            // Both identifiers return 1; the file is compressed in place and then decompressed, so
            // the next assert checks the round trip.
            Assert.Equal("1 1", Evaluate("$compress(packed.txt,m) $decompress(packed.txt,m)"));
            Assert.Equal("some text to pack\r\nand a second line\r\n", File.ReadAllText(file));
        }

        [Fact]
        public void AliasCommandReplacesAMultiLineAliasInTheGivenFile()
        {
            // The aliases file holds "/name" lines; twice spans several lines, one of them blank,
            // and after follows it.
            string file = WriteScript("multi.ini",
                "/twice {",
                "  set %twice 1",
                "",
                "  set %twice 2",
                "}",
                "/after set %after yes");
            Type("/load -a " + file);
            try
            {
                // Giving a file name makes /alias rewrite twice inside that file; the whole braced
                // block becomes the one line checked below.
                Type("/alias " + file + " twice set %twice 3");
                Type("/twice");
                // /after still running shows that replacing the block did not swallow the alias
                // after it.
                Type("/after");

                Assert.Equal("3", Var("%twice"));
                Assert.Equal("yes", Var("%after"));
                // Blank lines are filtered out, so only the order and text of the two definitions
                // are compared.
                Assert.Equal(new[] { "twice set %twice 3", "/after set %after yes" }, File.ReadAllLines(file).Where(l => l.Length > 0));
            }
            finally
            {
                // Unloaded in finally so a failed assert does not leave the aliases file loaded
                // for later tests.
                Type("/unload -a " + file);
            }
        }

        [Fact]
        public void OnEventsRunForLoadAndSignal()
        {
            // The $ prefix makes the SIGNAL name a regex; count42 matches it and $regml(1) is the
            // captured 42.
            string file = WriteScript("events.zs",
                "on *:LOAD:{ set %loaded $nopath($script) }",
                "on *:SIGNAL:greet:{ set %signal $signal $1- }",
                "on $*:SIGNAL:/^count(\\d+)$/:{ set %count $regml(1) }",
                "on *:SIGNAL:other:{ set %other yes }");

            // Removed first so the null check below shows that the "other" handler did not run.
            ProgramHost.Ui(() => Scripting.GlobalVariables.Remove("%other"));
            Type("/load -rs " + file);
            Type("/signal -n greet hi there");
            Type("/signal -n count42");

            // $nopath strips the folder from $script, leaving the file name.
            Assert.Equal("events.zs", Var("%loaded"));
            Assert.Equal("greet hi there", Var("%signal"));
            Assert.Equal("42", Var("%count"));
            Assert.Null(Var("%other"));
        }

        [Theory]
        [InlineData("$gettok(a.b.c,2,46) $gettok(a b c,2-,32) $numtok(a b c,32)", "b b c 3")]
        [InlineData("$calc((2 + 3) * 4 / 8) $calc(2 ^ 10 - 7 % 3)", "2.5 1023")]
        [InlineData("$iif(a* iswm abc && 2 isnum 1-3,yes,no) $iif(3 < 2,yes,no)", "yes no")]
        [InlineData("$regex(a1b22,/(\\d+)/g) $regml(2) $regsubex(abc,/(b)/,$upper(\\t))", "2 22 aBc")]
        [InlineData("$read(data.txt,n,2) $lines(data.txt) $read(data.txt,w,*hr*) $readn", "two 3 three 3")]
        public void IdentifiersEvaluate(string identifiers, string expected)
        {
            // The data file is written by /write, relative to the config folder.
            Type("/write -c data.txt one");
            // The first /write has -c, so data.txt is always exactly one, two, three whatever an
            // earlier row left there.
            Type("/write data.txt two");
            Type("/write data.txt three");

            Assert.Equal(expected, Evaluate(identifiers));
        }

        [Fact]
        public void VariablesAndHashTablesKeepTheirValues()
        {
            // Passed to /tables as $1, where hsave writes the table to it and hload reads it back.
            string table = Path.Combine(Program.ConfDir, "table.ini");
            WriteScript("store.zs",
                "alias vars {",
                "  set %n 5 | inc %n 3 | dec %n",
                "  set -e %session x",
                "  var %local = inside",
                "  set %pre.a 1 | set %pre.b 2",
                "  set %vars %n %local $var(%pre.*,0)",
                "  unset %pre.*",
                "}",
                "alias tables {",
                "  hmake fruit 10",
                "  hadd fruit apple red | hadd fruit pear green | hadd fruit n 5 | hinc fruit n 2",
                "  set %fruit $hget(fruit,apple) $hget(fruit,0).item $hget(fruit,n) $hfind(fruit,p*,1,w)",
                "  hsave -i fruit $1",
                "  hfree fruit",
                "  hmake again",
                "  hload -i again $1",
                "  set %again $hget(fruit) $hget(again,pear)",
                "}");
            Type("/load -rs " + Path.Combine(Program.ConfDir, "store.zs"));

            Type("/vars");
            Type("/tables " + table);

            // %n is 5 + 3 - 1 = 7; %local comes from var; $var(%pre.*,0) counts the two %pre
            // variables.
            Assert.Equal("7 inside 2", Var("%vars"));
            Assert.Null(Var("%local"));
            Assert.Null(Var("%pre.a"));
            // hinc makes n 5 + 2 = 7; the table has 3 items; p* matches only pear.
            Assert.Equal("red 3 7 pear", Var("%fruit"));
            // $hget(fruit) is empty after hfree, so %again holds only the reloaded pear value.
            Assert.Equal("green", Var("%again"));

            // At exit the variables are saved, those set with -e dropped; at start they are read
            // back.
            ProgramHost.Ui(() =>
            {
                UserVariables.SaveVars(true, false);
                // Clearing between save and load makes the checked values come only from
                // Scripting.VarFile.
                Scripting.GlobalVariables.Clear();
                UserVariables.LoadScriptVariables(Scripting.VarFile);
            });
            Assert.Equal("7", Var("%n"));
            Assert.Null(Var("%session"));
        }

        [Fact]
        public void IfAndWhileBlocksChooseAndRepeat()
        {
            // Tracing /count 5: 1 odd, 2 two, 3 odd, 4 even, 5 odd. Tracing /skip: 3 is skipped, 6
            // breaks, and goto jumps over "never".
            WriteScript("blocks.zs",
                "alias count {",
                "  var %i = 1",
                "  set %seq start",
                "  while (%i <= $1) {",
                "    if (%i == 2) { set %seq %seq two }",
                "    elseif ($calc(%i % 2) == 0) { set %seq %seq even }",
                "    else { set %seq %seq %i }",
                "    inc %i",
                "  }",
                "}",
                "alias skip {",
                "  var %i = 0",
                "  set %skip",
                "  while (%i < 10) {",
                "    inc %i",
                "    if (%i == 3) continue",
                "    if (%i == 6) break",
                "    set %skip %skip $+ %i",
                "  }",
                "  goto end",
                "  set %skip never",
                "  :end",
                "}");
            Type("/load -rs " + Path.Combine(Program.ConfDir, "blocks.zs"));

            Type("/count 5");
            Type("/skip");

            Assert.Equal("start 1 two 3 even 5", Var("%seq"));
            Assert.Equal("1245", Var("%skip"));
        }

        [Fact]
        public void ResultGivesWhatAnAliasCalledAsACommandReturned()
        {
            // answer is called as a command, not as $answer, so its return value reaches ask only
            // through $result.
            WriteScript("result.zs",
                "alias answer { return 42 }",
                "alias ask { answer | set %result $result }");
            Type("/load -rs " + Path.Combine(Program.ConfDir, "result.zs"));

            Type("/ask");

            Assert.Equal("42", Var("%result"));
        }

        [Fact]
        public void DialogTableOpensWithItsControlsAndRunsInit()
        {
            // The init handler copies the edit control's text, with ID 2, into %init when the
            // dialog opens.
            WriteScript("dialog.zs",
                "dialog ask {",
                "  title \"Ask\"",
                "  size -1 -1 120 60",
                "  option dbu",
                "  edit \"typed\", 2, 5 5 100 12",
                "  button \"OK\", 1, 5 40 40 12, ok",
                "}",
                "on *:DIALOG:ask:init:0:{ set %init $did(ask,2) }");
            // Removed first so %init can only come from this dialog's init event.
            ProgramHost.Ui(() => Scripting.GlobalVariables.Remove("%init"));
            Type("/load -rs " + Path.Combine(Program.ConfDir, "dialog.zs"));

            Type("/dialog -m ask ask");
            try
            {
                // 100 dialog units across are 200 pixels with the default dialog font.
                var edit = ProgramHost.Ui(() => Dialogs.DialogForms["ask"].Controls.Cast<System.Windows.Forms.Control>().Single(c => c.Text == "typed"));
                Assert.True(ProgramHost.Ui(() => edit.Visible));
                // Width 200 comes from the edit's 100 dialog units under option dbu.
                Assert.Equal(200, ProgramHost.Ui(() => edit.Width));
                Assert.Equal("typed", Var("%init"));
            }
            finally
            {
                // Closed in finally so a failed assert does not leave the dialog open.
                Type("/dialog -x ask");
            }
        }

        [Fact]
        public void TargetNamesTheServerWindowStatusWindow()
        {
            // Typed into the server's window: the program makes it as WindowType.Server, and the
            // identifiers read it as WindowType.Status.
            Assert.Equal("Status Window", Evaluate("$target"));
        }

        /// <summary>
        /// A line typed into the server window's editbox and sent with Enter.
        /// </summary>
        private static void Type(string line)
        {
            // Everything runs on the UI thread: the first server window that has an editbox gets
            // the text and is submitted as Enter would.
            ProgramHost.Ui(() =>
            {
                // First throws if no server window with an editbox exists, so every test needs a
                // server window.
                var editbox = WindowControl.Windows.First(w => w.WindowType == Utils.Enums.WindowType.Server && w.Editbox != null).Editbox;
                editbox.Text = line;
                editbox.DoSubmit();
            });
        }

        /// <summary>
        /// Evaluates identifiers as a typed "//" line does.
        /// </summary>
        internal static string Evaluate(string identifiers)
        {
            // Removing %r first makes a failed evaluation return null instead of an earlier
            // result.
            ProgramHost.Ui(() => Scripting.GlobalVariables.Remove("%r"));
            // The "//" prefix makes the identifiers get evaluated before set stores the result.
            Type("//set %r " + identifiers);
            return Var("%r");
        }

        private static string Var(string name)
        {
            // Null means the variable is unset, which the Assert.Null checks rely on.
            return ProgramHost.Ui(() => Scripting.GlobalVariables.TryGetValue(name, out var variable) ? variable.Val : null);
        }

        private static string WriteScript(string name, params string[] lines)
        {
            string file = Path.Combine(Program.ConfDir, name);
            // Each line ends with CRLF, the last one included.
            File.WriteAllText(file, string.Join("\r\n", lines) + "\r\n");
            return file;
        }

        [Fact]
        public void WriteReplacesTheWholeLastLineWithoutABreak()
        {
            string file = Path.Combine(Program.ConfDir, "lastline.txt");
            // The last line has no line break after it.
            File.WriteAllText(file, "one\r\ntwo");

            Type("/write -l2 lastline.txt 2");

            Assert.Equal("one\r\n2", File.ReadAllText(file));
        }

        [Fact]
        public void ReadWithACountLineReadsTheLastLineAndGivesTheCount()
        {
            // The first line, 3, is a count: index 3 reads c, the third line after it, and index 0
            // returns the count.
            File.WriteAllText(Path.Combine(Program.ConfDir, "counted.txt"), "3\r\na\r\nb\r\nc\r\n");

            Assert.Equal("c 3", Evaluate("$read(counted.txt,3) $read(counted.txt,0)"));
        }

        [Fact]
        public void MtableLoadsTheTextItSavedAsJson()
        {
            // The entry is saved to JSON, the table is freed, then it is loaded from the file, so
            // the value can only come from the saved file.
            Type("/mtable -a web url http://example.org/a");
            Type("/mtable -s web web.json");
            Type("/mtable -f web");
            Type("/mtable -l web web.json");

            Assert.Equal("http://example.org/a", Evaluate("$mtable(web,1).value"));
            // Freed afterwards so the table does not carry over into later tests.
            Type("/mtable -f web");
        }

        [Fact]
        public void FinddirCountsFoldersInSubfolders()
        {
            // Creates tree\a and tree\a\b; a count of 2 shows that subfolders are searched too.
            Directory.CreateDirectory(Path.Combine(Program.ConfDir, "tree", "a", "b"));

            Assert.Equal("2", Evaluate("$finddir(tree,*,0)"));
        }

        /// <summary>
        /// With scripts monitored, a script changed while the program asks about another is asked
        /// about too, after Yes has reloaded the first, and Yes loads its new text.
        /// </summary>
        [Fact]
        public void ScriptChangedDuringAFileChangedPromptIsAskedAboutToo()
        {
            // Both scripts set %mon, so its final value shows which text of monb ran.
            string first = WriteScript("mona.zs", "alias mona { set %mon a1 }");
            string second = WriteScript("monb.zs", "alias monb { set %mon b1 }");
            Type("/load -rs " + first);
            Type("/load -rs " + second);
            try
            {
                WriteScript("mona.zs", "alias mona { set %mon a2 }");
                // Waits up to 10 seconds for the first prompt and 2 seconds for each later one;
                // the loop ends when no prompt appears.
                for (var box = ChangedBox(10); box != null; box = ChangedBox(2))
                {
                    // True only at the first prompt: monb is rewritten while the mona prompt is
                    // still open.
                    if (File.ReadAllText(second).Contains("b1"))
                    {
                        WriteScript("monb.zs", "alias monb { set %mon b2 }");
                        // Waits half a second before answering, so the change to monb happens
                        // during the open prompt.
                        System.Threading.Thread.Sleep(500);
                    }
                    // Setting DialogResult on the prompt closes it with Yes.
                    ProgramHost.Ui(() => box.DialogResult = System.Windows.Forms.DialogResult.Yes);
                    // The next prompt is looked for only after this one has closed.
                    ProgramHost.WaitFor(() => !box.Visible, "the prompt closed");
                }
                Type("/monb");
                Assert.Equal("b2", Var("%mon"));
            }
            finally
            {
                // Unloaded in finally so the monitored scripts do not outlast the test.
                Type("/unload -rs " + first);
                Type("/unload -rs " + second);
            }
        }

        /// <summary>
        /// The file changed prompt once it shows within the given seconds, else null.
        /// </summary>
        private static System.Windows.Forms.Form ChangedBox(int seconds)
        {
            // Checks every 50 ms, on the UI thread, for a visible open form whose title is
            // Language.FileChanged.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            System.Windows.Forms.Form box = null;
            while (box == null && watch.Elapsed.TotalSeconds < seconds)
            {
                System.Threading.Thread.Sleep(50);
                box = ProgramHost.Ui(() => System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().FirstOrDefault(f => f.Visible && f.Text == Language.FileChanged));
            }
            return box;
        }

        /// <summary>
        /// 4 in base 2 is 100.
        /// </summary>
        [Fact]
        public void BaseKeepsTheZeroDigitsOfAFraction()
        {
            // 4.0000000000000001 is 4 as a double; A.A is zero in base 64.
            Assert.Equal("100 0", Evaluate("$base(4.0000000000000001,10,2) $base(A.A,64,16)"));
        }

        /// <summary>
        /// Without a delimiter, "match" is taken as plain pattern text and replaces the word; in
        /// m#/# the # delimits the pattern "/", giving aXc.
        /// </summary>
        [Fact]
        public void RegexPatternStartingWithMTakesADelimiterOnlyWhenItHasOne()
        {
            Assert.Equal("X box aXc", Evaluate("$regsubex(match box,match,X) $regsubex(a/c,m#/#,X)"));
        }

        [Fact]
        public void ZipCancelStopsAJobByItsName()
        {
            // The file that the zip job reads.
            File.WriteAllText(Path.Combine(Program.ConfDir, "tozip.txt"), "some text");
            // In one alias, so the job cannot end before it is cancelled.
            string file = WriteScript("zipcancel.zs",
                "alias zipcancel { zip zjob tozip.txt tozip.zip | zip -c zjob | set %zjobs $zip(zjob,0) }");
            Type("/load -rs " + file);

            // The alias starts the job, cancels it and counts the jobs named zjob, all in one
            // call.
            Type("/zipcancel");

            // A count of 0 means the cancel removed the job.
            Assert.Equal("0", Var("%zjobs"));
        }

        [Fact]
        public void HdecCountsDownFromZeroAndHfindTakesTheNthTable()
        {
            // hdec on an item that does not exist yet counts down from zero: 0 - 2 gives -2.
            Type("/hmake down 10");
            Type("/hdec down n 2");

            Assert.Equal("-2", Evaluate("$hget(down,n)"));
            // A numeric table is the N-th table, as in $hget(N).
            var table = 1;
            while (table < 100 && Evaluate("$hget(" + table + ")") != "down") table++;
            // The number found for "down" is used as the table argument of $hfind.
            Assert.Equal("n", Evaluate("$hfind(" + table + ",n)"));
            // Freed so later tests do not see the table.
            Type("/hfree down");
        }
    }
}
