/*
 * Implements two script commands. Filter reads the arguments in a fixed order: a switch cluster,
 * an optional range, optional sort fields, the source, the destination, an optional sort alias,
 * and finally the match text. It collects lines from a window, editbox history, file or dialog
 * control, keeps those that match (or, with -x, those that do not), optionally numbers and sorts
 * them, and writes them to a window, history, file, dialog control, or an alias run once per line.
 * It reports the kept count in the calling script's $filtered variable and honours a haltfilter
 * variable that scripts set with -H. Highlight adds or removes a window in the shared highlight
 * exclude list, saves that list, and prints the window's current state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.IRC.Scripting.Dialogs;
using ZensaLix.Options;
using ZensaLix.Utils;
using Timer = System.Windows.Forms.Timer;

namespace ZensaLix.IRC.Commands
{
    // IRC Commands
    internal static partial class Commands
    {
        /// <summary>
        /// Parses the switches and arguments, resolves a source and a destination, filters the
        /// source lines into a new list, then writes that list out. Most failures report a script
        /// error through ShowScriptError and return before anything is written. The script argument
        /// may be null, and each use of it is guarded.
        /// </summary>
        internal static void Filter(string[] param, Server server, Scripting.Script script, int line)
        {
            // The parameters are joined and split again so that quoted arguments stay whole.
            // Parsing starts at index 1, so args[0] is never read as an argument.
            var args = Strings.SplitQuotes(string.Join(" ", param), true);
            var i = 1;

            var optionC = false;
            var optionD = false;
            var optionE = false;
            var optionF = false;
            var optionG = false;
            var optionH = false;
            var optionI = false;
            var optionJ = false;
            var optionK = false;
            var optionL = false;
            var optionM = false;
            var optionN = false;
            var optionO = false;
            var optionP = false;
            var optionR = false;
            var optionS = false;
            var optionT = false;
            var optionU = false;

            var aliasName = string.Empty;

            var range = string.Empty;
            var sortField1 = string.Empty;
            var sortField2 = string.Empty;

            var sortScript = string.Empty;

            var sourceFile = string.Empty;
            var sourceWindow = string.Empty;
            var sourceDialog = string.Empty;
            var sourceDialogControl = string.Empty;

            var destFile = string.Empty;
            var destWindow = string.Empty;
            var destDialog = string.Empty;
            var destDialogControl = string.Empty;

            // Holds only the switch letters where order matters (s, k, f, i, o, w). The first one
            // picks the source, and the letters left over pick the destination.
            var flags = new List<char>();
            // The cluster is read only when the next argument starts with '-'. Without it, source
            // and destination are inferred from the shape of the arguments further down.
            if (i < args.Count && !string.IsNullOrEmpty(args[i]) && args[i][0] == '-')
            {
                var index = i;
                i++;
                for (var j = 0; j < args[index].Length; j++)
                {
                    switch (args[index][j])
                    {
                        // -H does not filter. It marks the calling script with haltfilter (added
                        // only when the key is absent) and returns at once, ignoring every other
                        // letter. The per-line alias loop below stops when an alias sets this key.
                        case 'H':
                            {
                                if (script != null && !script.Variables.ContainsKey("haltfilter")) script.Variables.Add("haltfilter", "$true");
                                return;
                            }

                        case 's':
                            {
                                flags.Add('s');
                                break;
                            }

                        // Each letter only sets a flag here. The matching arguments are consumed
                        // later in a fixed order: range (-r), then two sort fields (-t), then
                        // source, destination, and sort alias (-a).
                        case 'a':
                            {
                                optionT = true;
                                break;
                            }

                        case 'k':
                            {
                                flags.Add('k');
                                break;
                            }

                        case 'r':
                            {
                                optionU = true;
                                break;
                            }

                        case 't':
                            {
                                optionO = true;
                                break;
                            }

                        case 'f':
                            {
                                flags.Add('f');
                                break;
                            }

                        case 'l':
                            {
                                optionM = true;
                                break;
                            }

                        case 'L':
                            {
                                optionN = true;
                                break;
                            }

                        case 'i':
                            {
                                flags.Add('i');
                                break;
                            }

                        case 'o':
                            {
                                flags.Add('o');
                                break;
                            }

                        case 'w':
                            {
                                flags.Add('w');
                                break;
                            }

                        case 'x':
                            {
                                optionE = true;
                                break;
                            }

                        case 'n':
                            {
                                optionF = true;
                                break;
                            }

                        case 'c':
                            {
                                optionG = true;
                                break;
                            }

                        case 'e':
                            {
                                optionH = true;
                                break;
                            }

                        case 'u':
                            {
                                optionI = true;
                                break;
                            }

                        case 'b':
                            {
                                optionJ = true;
                                break;
                            }

                        case 'g':
                            {
                                optionK = true;
                                break;
                            }

                        case 'z':
                            {
                                optionL = true;
                                break;
                            }

                        case 'N':
                            {
                                optionP = true;
                                break;
                            }

                        case 'E':
                            {
                                optionR = true;
                                break;
                            }

                        case 'D':
                            {
                                optionS = true;
                                break;
                            }
                    }
                }
            }

            // -r takes the next argument as the range text, for example "5" or "3-7". It is parsed
            // further down.
            if (optionU)
            {
                if (i < args.Count)
                {
                    range = args[i];
                    i++;
                }
            }

            if (optionO)
            {
                if (i < args.Count)
                {
                    sortField1 = args[i];
                    i++;
                    if (i < args.Count)
                    {
                        sortField2 = args[i];
                        i++;
                    }
                }

                // -t needs both sort fields. If either is missing, the command fails here before
                // any source is read.
                if (string.IsNullOrEmpty(sortField1) || string.IsNullOrEmpty(sortField2))
                {
                    Scripting.Scripting.ShowScriptError(script, "/filter: " + Language.InvalidParameters, line);
                    return;
                }
            }

            // Counts whether a source switch was consumed. When it stays 0, the source is inferred
            // from the next argument instead.
            var action = 0;
            if (flags.Count > 0)
            {
                // Only s, f, w or i as the first letter choose the source, and the letter is
                // removed so it cannot also choose the destination. For example, "-fw log.txt
                // @out" reads the file log.txt and writes to the window @out. When the first
                // letter is k or o, nothing is removed.
                switch (flags[0])
                {
                    case 's':
                        {
                            flags.RemoveAt(0);
                            action++;
                        }

                        // -s needs no argument. optionC later replaces the name with the current
                        // server's window name.
                        optionC = true;
                        sourceWindow = "Status Window";
                        break;
                    case 'f':
                        {
                            flags.RemoveAt(0);
                            action++;
                        }

                        if (i >= args.Count) break;
                        // File arguments go through Files.FindPath, both here and for the file
                        // destination below.
                        sourceFile = Files.FindPath(args[i]);
                        i++;
                        break;
                    case 'w':
                        {
                            flags.RemoveAt(0);
                            action++;
                        }

                        if (i >= args.Count) break;
                        sourceWindow = args[i];
                        i++;
                        break;
                    case 'i':
                        {
                            flags.RemoveAt(0);
                            action++;
                        }

                        if (i < args.Count)
                        {
                            sourceDialog = args[i];
                            i++;
                            if (i < args.Count)
                            {
                                sourceDialogControl = args[i];
                                i++;
                            }
                        }

                        break;
                }
            }

            // With no source switch, a name containing '.' is taken as a file and a name starting
            // with '@' as a window. Any other name is still consumed but sets no source, which
            // ends in the invalid-parameters error below.
            if (action == 0 && i < args.Count)
            {
                if (args[i].IndexOf('.') > -1)
                    sourceFile = Files.FindPath(args[i]);
                else if (args[i].StartsWith("@", StringComparison.Ordinal))
                    sourceWindow = args[i];
                i++;
            }

            // The destination is the highest-ranked leftover letter, not the first one: k=5, w=4,
            // s=3, f=2, o=1. For example, leftover [o, w] gives 4, a window. A leftover 'i' has no
            // rank, so it leaves method at 0 and no destination is set.
            var method = 0;
            if (flags.Count > 0)
            {
                for (var j = 0; j < flags.Count; j++)
                {
                    switch (flags[j])
                    {
                        case 'k':
                            {
                                method = 5;
                                break;
                            }

                        case 'w':
                            {
                                if (method < 4)
                                {
                                    method = 4;
                                }

                                break;
                            }

                        case 's':
                            {
                                if (method < 3)
                                {
                                    method = 3;
                                }

                                break;
                            }

                        case 'f':
                            {
                                if (method < 2)
                                {
                                    method = 2;
                                }

                                break;
                            }

                        case 'o':
                            {
                                if (method < 1)
                                {
                                    method = 1;
                                }

                                break;
                            }
                    }
                }

                switch (method)
                {
                    // -k names an alias that will be called once per kept line instead of writing
                    // anywhere.
                    case 5:
                        if (i >= args.Count) break;
                        aliasName = args[i];
                        i++;
                        break;
                    case 4:
                        if (i >= args.Count) break;
                        destWindow = args[i];
                        i++;
                        break;
                    case 3:
                        optionD = true;
                        destWindow = "Status Window";
                        break;
                    case 2:
                        if (i >= args.Count) break;
                        destFile = Files.FindPath(args[i]);
                        i++;
                        break;
                    case 1:
                        // -o reads a dialog name and then a control name. Each read stops early if
                        // the arguments run out.
                        if (i >= args.Count) break;
                        destDialog = args[i];
                        i++;
                        if (i >= args.Count) break;
                        destDialogControl = args[i];
                        i++;
                        break;
                }
            }
            else if (i < args.Count)
            {
                if (args[i].IndexOf('.') > -1)
                    destFile = Files.FindPath(args[i]);
                else destWindow = args[i];
                i++;
            }

            // -a consumes one more argument, a sort alias. It is read after the destination and
            // before the match text.
            if (optionT)
            {
                if (i < args.Count)
                {
                    sortScript = args[i];
                    i++;
                }
            }

            // Whatever is left becomes the match text, joined with single spaces. Empty text
            // becomes "*".
            string filterText = string.Join(" ", args.ToArray(), i, args.Count - i);
            if (string.IsNullOrEmpty(filterText)) filterText = "*";
            else if (Strings.Compare(filterText, Environment.NewLine, true)) { optionK = true; filterText = "/^$/"; }

            #region Range

            var start = 1;
            var end = -1;

            if (!string.IsNullOrEmpty(range))
            {
                var matches = range.Split('-');
                // A range whose first part is not an integer is ignored, and every line is
                // processed.
                if (Num.IsIntNumeric(matches[0]))
                {
                    switch (matches.Length)
                    {
                        case 1:
                            end = Num.ToInt(matches[0], 1) + 1;
                            break;
                        case 2:
                            start = Num.ToInt(matches[0], 1);
                            end = Num.ToInt(matches[1], -1) + 1;
                            break;
                    }
                }
            }

            start--;
            end--;

            #endregion

            #region Source

            var source = new List<NicklistItem>();
            if (!string.IsNullOrEmpty(sourceWindow))
            {
                if (optionC && server != null) sourceWindow = server.Name;
                else if (!sourceWindow.StartsWith("@", StringComparison.Ordinal) && server != null)
                {
                    if (Tools.IsChan(server.ChannelPrefix, sourceWindow)) sourceWindow = sourceWindow + '¦' + server.Name;
                    else sourceWindow = '\u0002' + sourceWindow + '¦' + server.Name;
                }

                var window = WindowControl.GetFormWindow(sourceWindow);
                // The window must have a text view or a nicklist to be read. A window with only an
                // editbox is rejected unless -E was given.
                if (window == null || window.TextView == null && window.Nicklist == null)
                {
                    Scripting.Scripting.ShowScriptError(script, "/filter: " + Language.InvalidWindow, line);
                    return;
                }

                // -E reads the editbox history lines in stored order, in place of the text view or
                // nicklist.
                if (optionR)
                {
                    if (window.Editbox == null)
                    {
                        Scripting.Scripting.ShowScriptError(script, "/filter: " + Language.InvalidWindow, line);
                        return;
                    }
                    for (var j = 0; j < window.Editbox.History.Count; j++) source.Add(new NicklistItem { Text = window.Editbox.History[j] });
                }
                else
                {
                    // The nicklist is read when -l is given or when the window has no text view.
                    // Nick colours are copied only with -z, so without it the items carry colour 0
                    // and Color.Empty.
                    if ((optionM || window.TextView == null) && window.Nicklist != null)
                    {
                        for (var j = 0; j < window.Nicklist.Items.Count; j++)
                        {
                            var item = window.Nicklist.Items[j];
                            source.Add(new NicklistItem
                            {
                                Text = item.Text,
                                NickColor = optionL ? item.NickColor : 0,
                                RgbNickColor = optionL ? item.RgbNickColor : System.Drawing.Color.Empty
                            });
                        }
                    }
                    else if (window.TextView != null)
                    {
                        window.TextView.ForcePaintTimerTick();
                        // Without -z, the text view is flattened to one string (optionP comes from
                        // -N) and split on newlines, so each display line becomes one plain item.
                        // With -z, FormattedTextWithLineColors supplies the whole list, including
                        // colours.
                        if (!optionL)
                        {
                            var formattedText = window.TextView.FormattedText(optionP, true);
                            if (!string.IsNullOrEmpty(formattedText))
                            {
                                var lines = formattedText.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                                foreach (var text in lines) source.Add(new NicklistItem { Text = text });
                            }
                        }
                        else
                        {
                            source = window.TextView.FormattedTextWithLineColors(optionP);
                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(sourceFile))
            {
                // The name "nul" is accepted even though File.Exists is false for it. Any other
                // missing file fails here.
                if (!Strings.Compare(sourceFile, "nul", true) && !File.Exists(sourceFile))
                {
                    Scripting.Scripting.ShowScriptError(script, "/filter: " + string.Format(Language.UnableToOpenFile0, sourceFile), line);
                    return;
                }

                foreach (var text in Files.ReadInvalidFile(sourceFile)) source.Add(new NicklistItem { Text = text });
            }
            else if (!string.IsNullOrEmpty(sourceDialog))
            {
                // Items are read from whichever of the four control types the control is: combo,
                // list box, or either text box. A control of any other type yields an empty
                // source, not an error.
                var cont = Dialogs.FindControl(sourceDialog, sourceDialogControl);
                if (cont == null)
                {
                    Scripting.Scripting.ShowScriptError(script, "/filter: " + Language.InvalidWindow, line);
                    return;
                }

                var dialogCombo = cont as DialogCombo;
                if (dialogCombo != null)
                    for (var j = 0; j < dialogCombo.Items.Count; j++)
                        source.Add(new NicklistItem { Text = dialogCombo.Items[j].ToString() });

                var dialogList = cont as ListBox;
                if (dialogList != null)
                    for (var j = 0; j < dialogList.Items.Count; j++)
                        source.Add(new NicklistItem { Text = dialogList.Items[j].ToString() });

                var dialogText = cont as TextBoxFix;
                if (dialogText != null)
                    foreach (var text in dialogText.Lines)
                        source.Add(new NicklistItem { Text = text });

                var dialogRichText = cont as CustomRichTextBox;
                if (dialogRichText != null)
                    foreach (var text in dialogRichText.Lines)
                        source.Add(new NicklistItem { Text = text });
            }
            else
            {
                Scripting.Scripting.ShowScriptError(script, "/filter: " + Language.InvalidParameters, line);
                return;
            }

            #endregion

            // -g (or a newline-only match text, forced above) uses the one-argument MetaRegexExt
            // constructor. Otherwise the text is built with the second argument set to true.
            var pattern = optionK ? new ZensaLix.Utils.RegexExt.MetaRegexExt(filterText) : new ZensaLix.Utils.RegexExt.MetaRegexExt(filterText, true);
            if (pattern == null)
            {
                Scripting.Scripting.ShowScriptError(script, "/filter: " + Language.InvalidParameters, line);
                return;
            }

            var filtered = new List<NicklistItem>();
            // Clamps the range to the list. An end past the list, or below 1 after the shift,
            // becomes source.Count. A start past the list produces no lines.
            if (start > source.Count) start = source.Count;
            if (end > source.Count || end < 1) end = source.Count;

            for (var j = start; j < end; j++)
            {
                var item = source[j];
                // A line is kept when it matches without -x, or when it does not match with -x. -b
                // tests the StripAll form of the text, but the unstripped text is what gets kept.
                if (!optionE)
                {
                    if (pattern.IsMatch(optionJ ? source[j].Text.StripAll() : source[j].Text))
                    {
                        // -n prefixes the original 1-based position, not the position among the
                        // kept lines. With range "3-7", a match at source[4] becomes "5 text". The
                        // prefix is written into the source item itself.
                        if (optionF) item.Text = Convert.ToString(j + 1) + " " + item.Text;
                        filtered.Add(item);
                    }
                }

                if (!optionE) continue;
                if (pattern.IsMatch(optionJ ? source[j].Text.StripAll() : source[j].Text)) continue;

                if (optionF) item.Text = Convert.ToString(j + 1) + " " + item.Text;
                filtered.Add(item);
            }

            if (script != null)
            {
                // $filtered is replaced on each call, and it counts the kept lines before any
                // destination runs. It is set even if the destination later fails.
                if (script.Variables.ContainsKey("$filtered")) script.Variables.Remove("$filtered");
                script.Variables.Add("$filtered", Convert.ToString(filtered.Count));
            }

            // A sort alias (-a) wins over -t. -e reverses only the token sort, and optionI (-u) is
            // passed to the token sorter unchanged.
            if (!string.IsNullOrEmpty(sortScript))
            {
                filtered.Sort(new FilterScriptSortingArr(sortScript));
            }
            else if (optionO)
            {
                filtered.Sort(new FilterTokenSortinArr(sortField1, sortField2, optionI));
                if (optionH) filtered.Reverse();
            }

            if (!string.IsNullOrEmpty(aliasName))
            {
                // The alias call is compiled once, as "noop $name($1)", into a CoreScript tied to
                // the caller's path. Each kept line then runs it as a fresh Script.
                var cs = new CoreScript(script != null ? script.FullPath : string.Empty);
                Scripting.Parser.Parse(cs, "noop $" + aliasName + "($1)", line, false);

                // If CheckGroup rejects the compiled script, the method ends with no output and no
                // error.
                if (Grouping.CheckGroup(cs))
                {
                    for (var j = 0; j < filtered.Count; j++)
                    {
                        // DoBreak is checked before every line, so a break in the calling script
                        // stops the loop partway through.
                        if (Scripting.Scripting.DoBreak(script, line)) break;
                        var nck = filtered[j];
                        var v = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        var s = new Scripting.Script(cs);
                        // The line text is passed in several of the event's argument positions, so
                        // the alias sees it as $1. Binary variables start from the caller's set
                        // when a caller exists.
                        Scripting.Scripting.OnEvent(s, string.Empty, 0, string.Empty, null, null, server, server != null ? server.Name : string.Empty, new[] { nck.Text }, new string[0], new[] { nck.Text }, new string[0], new string[0], new[] { nck.Text }, v, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), script != null ? script.BinaryVariables : new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Scripting.Calias>(), new List<ModeParser.ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);

                        // An error inside the alias is copied to the caller and stops all
                        // remaining lines.
                        if (s.Error)
                        {
                            if (script != null) script.Error = s.Error;
                            return;
                        }

                        // Binary variables are copied back after each line, so changes made by one
                        // alias call are visible to the next call and to the caller.
                        if (script != null) script.BinaryVariables = s.BinaryVariables;
                        // An alias that runs /filter -H sets haltfilter on its own script. The key
                        // is removed and the remaining lines are skipped.
                        if (s.Variables.ContainsKey("haltfilter"))
                        {
                            s.Variables.Remove("haltfilter");
                            return;
                        }
                    }
                    return;
                }
            }
            else if (!string.IsNullOrEmpty(destWindow))
            {
                // The destination window name is resolved with the same key rules as the source
                // window.
                if (optionD && server != null) destWindow = server.Name;
                else if (!destWindow.StartsWith("@", StringComparison.Ordinal) && server != null)
                {
                    if (Tools.IsChan(server.ChannelPrefix, destWindow)) destWindow = destWindow + '¦' + server.Name;
                    else destWindow = '\u0002' + destWindow + '¦' + server.Name;
                }

                var window = WindowControl.GetFormWindow(destWindow);
                if (window == null || window.TextView == null && window.Nicklist == null)
                {
                    Scripting.Scripting.ShowScriptError(script, "/filter: " + Language.InvalidWindow, line);
                    return;
                }

                // -D appends the kept lines to the editbox history, and -c clears that history
                // first. The window must have an editbox.
                if (optionS)
                {
                    if (window.Editbox == null)
                    {
                        Scripting.Scripting.ShowScriptError(script, "/filter: " + Language.InvalidWindow, line);
                        return;
                    }
                    if (optionG) window.ClearHistory();
                    var fl = new List<string>();
                    for (var j = 0; j < filtered.Count; j++) fl.Add(filtered[j].Text);
                    window.Editbox.History.AddRange(fl.ToArray());
                }
                else
                {
                    // The nicklist is written when -L is given or the window has no text view. -c
                    // clears both the list and the dock manager's copy, and NicklistChanged runs
                    // after adding so the change is shown.
                    if ((optionN || window.TextView == null) && window.Nicklist != null)
                    {
                        if (optionG) { window.Nicklist.Clear(); Options.Options.MainForm.DockManager.ClearNicklist(window); }
                        window.Nicklist.Items.AddRange(filtered);
                        window.Nicklist.NicklistChanged();
                    }
                    else if (window.TextView != null)
                    {
                        if (optionG) window.TextView.Clear();
                        window.TextView.ForcePaintTimerTick();
                        // -z writes each line through FormatLine with its stored colour. An
                        // RgbNickColor equal to transparent black (all four ARGB values zero) is
                        // passed as -1. Any other value goes through Messages.CacheColor first.
                        if (optionL)
                        {
                            var isBottom = window.TextView.IsBottom;
                            var emptyColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
                            for (var j = 0; j < filtered.Count; j++)
                            {
                                var item = filtered[j];
                                window.TextView.FormatLine(item.Text, -1, -1, (short)item.NickColor, (short)(item.RgbNickColor != emptyColor ? Messages.CacheColor(item.RgbNickColor) : -1), -1, isBottom, false);
                            }
                        }
                        else
                        {
                            for (var j = 0; j < filtered.Count; j++) window.TextView.Add(filtered[j].Text);
                        }
                        // After adding lines, the view is resized and scrolled to the end, whether
                        // or not -c cleared it.
                        window.TextView.ResizeMessages();
                        window.TextView.ScrollEnd();
                    }
                }
            }
            else if (!string.IsNullOrEmpty(destFile))
            {
                // The source list is reused as the output buffer, since all kept lines are already
                // in filtered.
                source.Clear();

                // Without -c, the existing lines of the file are read first, so the kept lines are
                // appended after them.
                if (!optionG)
                    foreach (var text in Files.ReadInvalidFile(destFile))
                        source.Add(new NicklistItem { Text = text });

                source.AddRange(filtered);

                // Adds an empty last item when the last line has text, so the joined output ends
                // with a newline. For example, ["a", "b"] is written as "a", newline, "b",
                // newline.
                if (source.Count > 0 && !string.IsNullOrEmpty(source[source.Count - 1].Text))
                    source.Add(new NicklistItem { Text = string.Empty });

                var fl = new List<string>();
                for (var j = 0; j < source.Count; j++) fl.Add(source[j].Text);
                // A failed write reports an error unless the destination is "nul".
                if (!Files.WriteFileNoBom(destFile, string.Join(Environment.NewLine, fl.ToArray(), 0, fl.Count), false) &&
                    !Strings.Compare(destFile, "nul", true))
                {
                    Scripting.Scripting.ShowScriptError(script, "/filter: " + string.Format(Language.UnableToOpenFile0, destFile), line);
                    return;
                }
            }
            else if (!string.IsNullOrEmpty(destDialog))
            {
                var cont = Dialogs.FindControl(destDialog, destDialogControl);
                if (cont == null)
                {
                    Scripting.Scripting.ShowScriptError(script, "/filter: " + Language.InvalidWindow, line);
                    return;
                }

                // Kept lines are written to whichever control type was found. Combo and list boxes
                // get one item per line, and -c clears them first.
                var dialogCombo = cont as DialogCombo;
                if (dialogCombo != null)
                {
                    if (optionG) dialogCombo.Items.Clear();

                    var fl = new List<string>();
                    for (var j = 0; j < filtered.Count; j++) fl.Add(filtered[j].Text);
                    dialogCombo.Items.AddRange(fl.ToArray());
                }

                var dialogList = cont as ListBox;
                if (dialogList != null)
                {
                    if (optionG) dialogList.Items.Clear();

                    var fl = new List<string>();
                    for (var j = 0; j < filtered.Count; j++) fl.Add(filtered[j].Text);
                    dialogList.Items.AddRange(fl.ToArray());
                }

                var dialogText = cont as TextBoxFix;
                if (dialogText != null)
                {
                    // For text boxes, the kept lines are joined by newlines and appended directly
                    // to the existing text, with no separator in between. With -c, the box is
                    // emptied first.
                    if (optionG) dialogText.Text = string.Empty;

                    var fl = new List<string>();
                    for (var j = 0; j < filtered.Count; j++) fl.Add(filtered[j].Text);
                    dialogText.Text = dialogText.Text + string.Join(Environment.NewLine, fl.ToArray(), 0, fl.Count);
                }

                var dialogRichText = cont as CustomRichTextBox;
                if (dialogRichText != null)
                {
                    if (optionG) dialogRichText.Text = string.Empty;

                    var fl = new List<string>();
                    for (var j = 0; j < filtered.Count; j++) fl.Add(filtered[j].Text);
                    dialogRichText.Text = dialogRichText.Text + string.Join(Environment.NewLine, fl.ToArray(), 0, fl.Count);
                }
            }
            else
            {
                // Reached when no destination was resolved. Filtering has already run and
                // $filtered is already set.
                Scripting.Scripting.ShowScriptError(script, "/filter: " + Language.InvalidParameters, line);
            }
        }

        /// <summary>
        /// Looks up the window by the given name and returns silently if it does not exist. "off"
        /// adds the window's name to Options.HighlightExcludeList, and "on" removes it. The list is
        /// saved as one '¦'-joined string, only when it actually changes, and nothing else happens
        /// on disk. Any other value, or no value at all, only reports the state.
        /// </summary>
        internal static void Highlight(string[] param, bool quiet, string window)
        {
            var form = WindowControl.GetFormWindow(window);
            if (form == null) return;
            if (param.Length > 1)
            {
                if (Strings.Compare(param[1], "off", true))
                {
                    if (!Options.Options.HighlightExcludeList.Contains(form.WindowName))
                    {
                        Options.Options.HighlightExcludeList.Add(form.WindowName);
                        Files.SaveConfig("Highlight", "HighlightExclude", string.Join('¦'.ToString(), Options.Options.HighlightExcludeList.ToArray()));
                    }
                }
                else
                {
                    if (Strings.Compare(param[1], "on", true) &&
                        Options.Options.HighlightExcludeList.Contains(form.WindowName))
                    {
                        Options.Options.HighlightExcludeList.Remove(form.WindowName);
                        Files.SaveConfig("Highlight", "HighlightExclude",
                            string.Join('¦'.ToString(), Options.Options.HighlightExcludeList.ToArray()));
                    }
                }
            }

            // Reports "off" when the window is in the exclude list and "on" otherwise. The quiet
            // flag is passed through to ClientMessage.
            Scripting.Scripting.ClientMessage(string.Format("Highlight is {0}",
                (Options.Options.HighlightExcludeList.Contains(form.WindowName)
                    ? Language.Off.ToLower()
                    : Language.On.ToLower())), window, false, quiet);
        }
    }
}
