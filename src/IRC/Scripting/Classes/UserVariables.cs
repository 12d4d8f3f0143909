/*
 * Manages the scripting engine's user variables: the global table in Scripting.GlobalVariables and
 * each script's own UserVariables table. Set, SetVar, ParseVar, IncreaseDecrease and UnSet
 * implement the /set, /var, /inc, /dec and /unset commands; each reads optional flag letters from
 * param[1] and then the variable name. CalcVal evaluates simple 'x op y' values for these
 * commands. LoadScriptVariables and SaveVars move the global table to and from Scripting.VarFile
 * as name=value lines, keeping a compressed copy of the file text in Scripting.LoadedOtherBytes.
 * Adjust applies each variable's auto-decrease, auto-increase and expiry rules, and Vars answers
 * lookups by wildcard pattern.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using ZensaLix.GUI;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;

namespace ZensaLix.IRC.Scripting.Classes {
    /// <summary>
    /// Holds no state of its own; every method reads and writes the shared tables on Scripting or
    /// on the Script passed in.
    /// </summary>
    internal static class UserVariables {

        /// <summary>
        /// Writes each global variable as a name=value line to Scripting.VarFile. Unless editor is
        /// set, variables marked UnsetOnExit, AutoDecrease or AutoRemove are left out of the file,
        /// and when exit is also set they are removed from the table as well. With editor set,
        /// every variable is written, and script monitoring is paused during the write and resumed
        /// after it.
        /// </summary>
        internal static void SaveVars(bool exit, bool editor) {
            if (editor) Utils.MonitorScripts.Pause();
            StringBuilder text = new StringBuilder();
            // The keys are copied to an array first because entries may be removed inside the
            // loop, and removing entries would break enumeration of the live key collection.
            string[] keys = new string[Scripting.GlobalVariables.Count];
            Scripting.GlobalVariables.Keys.CopyTo(keys, 0);
            foreach (string key in keys) {
                if (Scripting.GlobalVariables.ContainsKey(key)) {
                    if (!editor) {
                        if (Scripting.GlobalVariables[key].UnsetOnExit ||
                            Scripting.GlobalVariables[key].AutoDecrease ||
                            Scripting.GlobalVariables[key].AutoRemove) {
                            if (exit) {
                                Scripting.GlobalVariables.Remove(key);
                            }
                            continue;
                        }
                    }

                    text.Append(key);
                    text.Append('=');
                    text.Append(Scripting.GlobalVariables[key].Val);
                    text.Append(Environment.NewLine);
                }
            }
            // Dropping the cached copy forces the next LoadScriptVariables call to reread the file
            // just written instead of using the older compressed text.
            if (Scripting.LoadedOtherBytes.ContainsKey(Scripting.VarFile)) Scripting.LoadedOtherBytes.Remove(Scripting.VarFile);
            // An empty table creates no new file, but an existing file is still overwritten, so
            // removed variables do not come back on the next load.
            if (text.Length != 0 || File.Exists(Scripting.VarFile)) {
                Files.SaveFileWithBackup(Path.GetDirectoryName(Scripting.VarFile), Path.GetFileName(Scripting.VarFile), text.ToString());
            }
            if (editor) Utils.MonitorScripts.Resume();
        }

        /// <summary>
        /// Replaces the global table with the variables found in file. A missing file empties the
        /// table. The text comes from the compressed cache when present; otherwise it is read from
        /// disk and cached for later calls.
        /// </summary>
        internal static void LoadScriptVariables(string file) {
            if (!File.Exists(file)) {
                Scripting.GlobalVariables.Clear();
                return;
            }

            List<string> lines = new List<string>();
            if (Scripting.LoadedOtherBytes.ContainsKey(file)) {
                string fileContents = Strings.DeCompressString(Scripting.LoadedOtherBytes[file]);
                if (!string.IsNullOrEmpty(fileContents)) {
                    // Splitting on Environment.NewLine matches how lines are joined when the cache
                    // is filled and when SaveVars writes the file.
                    lines.AddRange(fileContents.Split(new [] { Environment.NewLine }, StringSplitOptions.None));
                }
            }
            else {
                bool readError;
                lines = Files.ReadFileInternal(file, out readError);
                // If the read fails, the current variables are kept rather than cleared.
                if (readError) return;
                Scripting.LoadedOtherBytes.Add(file, Strings.CompressString(String.Join(Environment.NewLine, lines.ToArray())));
            }

            //Clear variable list
            Scripting.GlobalVariables.Clear();

            // The same two-slot array is reused for every line: slot 0 holds the name, slot 1 the
            // value.
            string[] variable = new string[2];
            for (int i = 0; i < lines.Count; i++) {
                // Only the first '=' separates name from value, so the line '%a=b=c' gives name
                // '%a' and value 'b=c'. Lines with no '=' are skipped.
                int pos = lines[i].IndexOf("=", StringComparison.Ordinal);
                if (pos <= -1) continue;

                variable[0] = lines[i].Substring(0, pos);
                pos++;
                variable[1] = lines[i].Substring(pos, (lines[i].Length - pos));

                // Names not starting with '%' are ignored, including the empty name from a line
                // that begins with '='. For a repeated name the first line wins.
                if (variable[0].Length >= 1 && variable[0][0] == '%') {
                    if (!Scripting.GlobalVariables.ContainsKey(variable[0])) {
                        Scripting.GlobalVariables.Add(variable[0], new UserVariable(variable[0], variable[1]));
                    }
                }
            }
        }

        /// <summary>
        /// Prints each global variable as 'name = value' to window. Script locals are not listed.
        /// </summary>
        internal static void ListVars(string window) {
            string[] keys = new string[Scripting.GlobalVariables.Count];
            Scripting.GlobalVariables.Keys.CopyTo(keys, 0);
            foreach (string key in keys) {
                if (Scripting.GlobalVariables.ContainsKey(key)) {
                    var var = Scripting.GlobalVariables[key];
                    Scripting.ClientMessage(string.Format("{0} = {1}", var.Name, var.Val), window, false);
                }
            }
        }

        /// <summary>
        /// Removes variables whose names match each pattern argument; wildcard matching lets one
        /// argument remove many. param[0] is the command word. param[1] may hold flag letters: s
        /// shows messages, l searches the script's locals, and g searches the globals. Other
        /// letters in the flag word are ignored.
        /// </summary>
        internal static void UnSet(string[] param, string window, Script script, int line) {
            //unset [-l][-s] <%var1> [%var2] [%var3].....
            if (param.Length <= 1) {
                Scripting.ShowScriptError(script, "/unset: " + Language.InsufficientParameters, line);
                return;
            }
            bool showMessages = false;
            int pos = 1;
            bool localVar = false;
            bool bothLocalAndGlobal = false;

            if (pos < param.Length && param[pos].Length > 0 && param[pos][0] == '-') {
                for (int i = 0; i < param[pos].Length; i++) {
                    switch (param[pos][i]) {
                        case 's':
                            showMessages = true;
                            break;
                        case 'l':
                            localVar = true;
                            break;
                        case 'g':
                            bothLocalAndGlobal = true;
                            break;
                        default:
                            break;
                    }
                }
                pos++;
            }
            //Check $show
            if (showMessages && script != null && script.Variables.ContainsKey("$show") && script.Variables["$show"].Compare("$false", true)) {
                showMessages = false;
            }

            // The flag word was present but no pattern follows it.
            if (pos >= param.Length) {
                Scripting.ShowScriptError(script, "/unset: " + Language.InsufficientParameters, line);
                return;
            }
            int length = param.Length;
            for (int i = pos; i < length; i++) {
                Regex reg = param[i].WildCard(true);
                bool foundLocal = false;
                // foundWildCard marks patterns containing '*', '?' or '&'. Such a pattern is
                // applied to both tables, while a plain name removes a global only when no local
                // matched.
                bool foundWildCard = param[i].IndexOf('*') > -1 || param[i].IndexOf('?') > -1 || param[i].IndexOf('&') > -1;
                if (script != null) {
                    // Locals are searched when l is set or g is not, so g alone skips them.
                    // Without a script there are no locals to search.
                    if (localVar || !bothLocalAndGlobal) {
                        string[] keys = new string[script.UserVariables.Count];
                        script.UserVariables.Keys.CopyTo(keys, 0);
                        foreach (string key in keys) {
                            if (script.UserVariables.ContainsKey(key) && reg.IsMatch(key)) {
                                foundLocal = true;
                                script.UserVariables.Remove(key);
                                Scripting.ClientMessage(string.Format(Language.Unset0, key), window, false, !showMessages);
                            }
                        }
                    }
                }
                // Globals are searched when l is not set or g is set, so -lg covers both tables.
                // With no flags, '/unset %x' inside a script that has a local %x removes only the
                // local, while '/unset %x*' removes matches from both tables.
                if ((!localVar || bothLocalAndGlobal) && (!foundLocal || foundWildCard)) {
                    string[] keys = new string[Scripting.GlobalVariables.Count];
                    Scripting.GlobalVariables.Keys.CopyTo(keys, 0);
                    foreach (string key in keys) {
                        if (Scripting.GlobalVariables.ContainsKey(key) && reg.IsMatch(key)) {
                            Scripting.GlobalVariables.Remove(key);
                            // Each removal is reported through ClientMessage; the last argument is
                            // the negation of showMessages.
                            Scripting.ClientMessage(string.Format(Language.Unset0, key), window, false, !showMessages);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds an amount to a numeric variable, or subtracts it when decrease is set, and creates
        /// a global when the name is not found. Flag letters in param[1]: B evaluates the amount
        /// with big integers, c sets auto-increase, z sets auto-decrease, e sets unset-on-exit, s
        /// shows messages, and u followed by digits sets a lifetime in seconds. quiet forces
        /// messages off regardless of s or $show.
        /// </summary>
        internal static void IncreaseDecrease(string[] param, string window, bool decrease, Script script, int line, bool quiet) {
            int timer = -1;
            bool autoDecrease = false;
            bool autoIncrease = false;
            bool unsetOnExit = false;
            bool bigNumber = false;
            int pos = 1;
            bool showMessages = false;

            if (pos < param.Length && param[pos].Length > 0 && param[pos][0] == '-') {
                for (int i = 0; i < param[pos].Length; i++) {
                    char cur = param[pos][i];
                    switch (cur) {
                        case 'B':
                            bigNumber = true;
                            break;
                        case 'c':
                            autoIncrease = true;
                            break;
                        case 'e':
                            unsetOnExit = true;
                            break;
                        case 's':
                            showMessages = true;
                            break;
                        case 'u':
                            // Reads the run of digits right after 'u', so '-su30' sets timer to
                            // 30. The loop then visits those digits, and they fall to the default
                            // case. A bare 'u' hands an empty string to Num.ToInt.
                            int endPos = i + 1;
                            while (endPos < param[pos].Length && char.IsDigit(param[pos][endPos])) endPos++;

                            timer = Num.ToInt(param[pos].Substring(i + 1, endPos - (i + 1)));
                            break;
                        case 'z':
                            autoDecrease = true;
                            break;
                        default:
                            break;
                    }
                }
                pos++;
            }
            //Check $show
            if (showMessages && script != null && script.Variables.ContainsKey("$show") && script.Variables["$show"].Compare("$false", true)) {
                showMessages = false;
            }
            if (quiet) showMessages = false;
            // A variable name starting with '%' must follow the flags.
            if (pos >= param.Length || param[pos].Length == 0 || param[pos][0] != '%') {
                Scripting.ShowScriptError(script, (decrease ? "/dec" : "/inc") + ": " + Language.InsufficientParameters, line);
                return;
            }
            string varname = param[pos];
            pos++;
            // Everything after the name is the amount, evaluated through CalcVal, so '/inc %x 2 *
            // 3' adds 6. An empty amount means 1, and Num.ToDecimal also falls back to 1.
            string str_val = CalcVal(string.Join(" ", param, pos, param.Length - pos), bigNumber);
            if (string.IsNullOrEmpty(str_val)) str_val = "1";
            decimal val = Num.ToDecimal(str_val, 1);


            // A local with this name takes priority over any global. Its value changes only when
            // it is numeric or empty, and empty counts as 0. A non-numeric value keeps its text
            // but still receives the flags below.
            if (script != null && script.UserVariables.ContainsKey(varname)) {
                UserVariable v = script.UserVariables[varname];
                if ((Num.IsNumeric(v.Val) || string.IsNullOrEmpty(v.Val))) {
                    decimal tmpDecimal = Num.ToDecimal(v.Val, 0);
                    // If the decimal arithmetic throws, the value is replaced by the amount alone,
                    // with a leading '-' for a decrease.
                    try {
                        v.Val = Num.FormatNumber((decrease ? tmpDecimal - val : tmpDecimal + val).ToString(Options.Options.ScriptCulture));
                    }
                    catch {
                        v.Val = decrease ? "-" + val : val.ToString(Options.Options.ScriptCulture);
                    }
                    Scripting.ClientMessage(string.Format("{0} {1} to {2}", decrease ? "Dec" : "Inc", varname, v.Val), window, false, !showMessages);
                }
                // On this local path a zero timer only sets an expiry of the current time; it
                // schedules no /unset.
                if (timer > -1) {
                    v.UnsetAt = DateTime.Now.AddSeconds(timer);
                    v.AutoRemove = true;
                }
                if (autoDecrease) v.AutoDecrease = true;
                if (autoIncrease) v.AutoIncrease = true;
                if (unsetOnExit) v.UnsetOnExit = true;
                // Inc and Quiet are overwritten on every call, while the other flags are only ever
                // switched on here, never off.
                v.Inc = !decrease;
                v.Quiet = !showMessages;
                return;
            }
            // An existing global changes under the same numeric rule as a local. A missing one
            // starts from 0, so '/dec %n 3' creates %n with the value -3.
            if (Scripting.GlobalVariables.ContainsKey(varname)) {
                UserVariable tmpVar = Scripting.GlobalVariables[varname];
                if ((Num.IsNumeric(tmpVar.Val) || string.IsNullOrEmpty(tmpVar.Val))) {
                    decimal tmpDecimal = Num.ToDecimal(tmpVar.Val, 0);
                    try {
                        tmpVar.Val = Num.FormatNumber((decrease ? tmpDecimal - val : tmpDecimal + val).ToString(Options.Options.ScriptCulture));
                    }
                    catch {
                        tmpVar.Val = decrease ? "-" + val : val.ToString(Options.Options.ScriptCulture);
                    }
                    Scripting.ClientMessage(string.Format("{0} {1} to {2}", decrease ? "Dec" : "Inc", varname, tmpVar.Val), window, false, !showMessages);
                }
            } else {
                string tempVal = Num.FormatNumber((decrease ? 0 - val : 0 + val).ToString(Options.Options.ScriptCulture));
                var tempVar = new UserVariable(varname, tempVal);
                Scripting.GlobalVariables.Add(varname, tempVar);

                Scripting.ClientMessage(string.Format("{0} {1} to {2}", decrease ? "Dec" : "Inc", varname, tempVal), window, false, !showMessages);
            }
            // The global exists at this point in both branches above, so this lookup finds it.
            var val2 = Scripting.GlobalVariables[varname];
            val2.Quiet = !showMessages;
            if (timer > -1) {
                val2.UnsetAt = DateTime.Now.AddSeconds(timer);
                val2.AutoRemove = true;
            }
            // A zero timer removes the variable right away. The /unset command is queued on the
            // script's RunAfter list, or run at once when there is no script. Splitting the
            // command on spaces gives the layout UnSet expects, with the command word in param[0].
            if (timer == 0) {
                string cmd = string.Format("/unset {0}{1}", showMessages ? "-s " : "", varname);
                if (script != null) script.RunAfter.Add(cmd);
                else UnSet(cmd.Split(' '), window, null, line);
            }
            if (autoDecrease) val2.AutoDecrease = true;
            if (autoIncrease) val2.AutoIncrease = true;
            if (unsetOnExit) val2.UnsetOnExit = true;
            val2.Inc = !decrease;
        }

        /// <summary>
        /// Empties only the global table; script locals are untouched.
        /// </summary>
        internal static void UnSetAll() {
            Scripting.GlobalVariables.Clear();
        }

        /// <summary>
        /// Assigns a value to a variable. Flag letters in param[1]: B evaluates with big integers,
        /// e sets unset-on-exit, k keeps an existing expiry, n stores the text without evaluation,
        /// and p acts like n but also keeps a literal "" and trailing spaces. i sets the variable
        /// only if it does not exist yet, l creates a local, g goes straight to the global table, s
        /// shows messages, u&lt;digits&gt; sets a lifetime in seconds, and z sets auto-decrease.
        /// </summary>
        internal static void Set(string[] param, string window, Script script, int line) {
            if (param.Length <= 1) {
                Scripting.ShowScriptError(script, "/set: " + Language.InsufficientParameters, line);
                return;
            }
            int pos = 1;
            int timer = -1;
            bool autoRemove = false;
            bool autoDecrease = false;
            bool unsetOnExit = false;
            bool showMessages = false;
            bool noEval = false;
            bool localVar = false;
            bool isValid = false;
            bool globalVar = false;
            bool bigNumber = false;
            bool regValue = false;

            if (pos < param.Length && !string.IsNullOrEmpty(param[pos]) && param[pos][0] == '-') {
                for (int i = 0; i < param[pos].Length; i++) {
                    switch (param[pos][i]) {
                        case 'B':
                            bigNumber = true;
                            break;
                        case 'e':
                            unsetOnExit = true;
                            break;
                        case 'k':
                            autoRemove = true;
                            break;
                        case 'n':
                            noEval = true;
                            break;
                        case 'p':
                            noEval = true;
                            regValue = true;
                            break;
                        case 'i':
                            isValid = true;
                            break;
                        case 'l':
                            localVar = true;
                            break;
                        case 'g':
                            globalVar = true;
                            break;
                        case 's':
                            showMessages = true;
                            break;
                        case 'u':
                            // if there's a number after the char, extract it
                            int endpos = i + 1;
                            while (endpos < param[pos].Length && char.IsDigit(param[pos][endpos])) endpos++;
                            timer = Num.ToInt(param[pos].Substring(i + 1, endpos - (i + 1)));
                            break;
                        case 'z':
                            autoDecrease = true;
                            break;
                    }
                }
                pos++;
            }
            //Check varname
            if ((pos >= param.Length) || (param[pos].Length == 0)) {
                Scripting.ShowScriptError(script, "/set: " + Language.InsufficientParameters, line);
                return;
            }
            if (param[pos][0] != '%') {
                Scripting.ShowScriptError(script, "/set: " + Language.InvalidParameters, line);
                return;
            }

            //Check $show
            if (showMessages && script != null &&
                script.Variables.ContainsKey("$show") && script.Variables["$show"].Compare("$false", true)) {
                showMessages = false;
            }

            string varname = param[pos];
            pos++;

            string varVal = string.Join(" ", param, pos, param.Length - pos);
            // A value of exactly two double quotes stands for an empty string unless p was given.
            if (!regValue && Strings.Compare(varVal, "\"\"", false)) varVal = string.Empty;

            varVal = noEval ? varVal : CalcVal(varVal, bigNumber);

            // A single trailing space is trimmed, but two or more trailing spaces are kept as
            // written: 'abc ' becomes 'abc', and 'abc  ' is left alone. p skips this step.
            varVal = !regValue && varVal.Length > 1 && varVal.EndsWith(" ", StringComparison.Ordinal) && !varVal.EndsWith("  ", StringComparison.Ordinal) ? varVal.TrimEnd(' ') : varVal;

            // With a script and no g flag, an existing local is updated in place and l creates a
            // new local. Otherwise control falls through to the global table.
            if (script != null && !globalVar) {
                if (script.UserVariables.ContainsKey(varname)) {
                    // i leaves an existing variable unchanged.
                    if (isValid) return;
                    UserVariable z = script.UserVariables[varname];
                    z.Val = varVal;
                    // A positive timer sets an expiry. Otherwise the expiry is cleared unless k
                    // was given. A zero timer does nothing more on this path.
                    if (timer > 0) {
                        z.UnsetAt = DateTime.Now.AddSeconds(timer);
                        z.AutoRemove = true;
                    }
                    else {
                        if (!autoRemove) z.AutoRemove = false;
                    }
                    z.AutoDecrease = autoDecrease;
                    z.UnsetOnExit = unsetOnExit;

                    Scripting.ClientMessage(string.Format("Set {0} to {1}", varname, varVal), window, false, !showMessages);
                    return;
                }
                // A new local receives only its value; the timer and the other flags are not
                // applied to it.
                if (localVar) {
                    var var = new UserVariable(varname, varVal);
                    script.UserVariables.Add(varname, var);
                    Scripting.ClientMessage(string.Format("Set {0} to {1}", varname, varVal), window, false, !showMessages);
                    return;
                }
            }

            //Global var
            if (Scripting.GlobalVariables.ContainsKey(varname)) {
                // i leaves an existing global unchanged, including its flags.
                if (isValid) return;
                UserVariable var = Scripting.GlobalVariables[varname];
                var.Val = varVal;
            } else {
                var var = new UserVariable(varname, varVal);
                Scripting.GlobalVariables.Add(varname, var);
            }
            // Quiet, AutoDecrease and UnsetOnExit are reassigned on every global /set, so a later
            // /set without e or z clears them.
            UserVariable ourVar = Scripting.GlobalVariables[varname];
            ourVar.Quiet = !showMessages;
            ourVar.AutoDecrease = autoDecrease;
            ourVar.UnsetOnExit = unsetOnExit;
            Scripting.ClientMessage(string.Format(Language.Set0To1, varname, varVal), window, false, !showMessages);

            // The expiry follows the same rule as for locals: a positive timer sets it, and
            // otherwise it is cleared unless k was given.
            if (timer > 0) {
                ourVar.UnsetAt = DateTime.Now.AddSeconds(timer);
                ourVar.AutoRemove = true;
            }
            else {
                if (!autoRemove) ourVar.AutoRemove = false;
            }
            // A zero timer removes the variable right after setting it. The /unset is queued on
            // the script's RunAfter list or, with no script, run now. Its split form matches
            // UnSet's parameters.
            if ((!localVar) && (timer == 0)) {
                string cmd = string.Format("/unset {0}{1}", showMessages ? "-s " : "", varname);
                if (script != null) script.RunAfter.Add(cmd);
                else UnSet(cmd.Split(' '), window, null, line);
            }
        }




        /// <summary>
        /// Handles one /var assignment; ParseVar splits a comma list into these. Returns false only
        /// when the script is halted or in error after evaluation, which tells ParseVar to stop.
        /// Malformed input returns true with nothing set. Flag letters: B evaluates with big
        /// integers, s shows the message, g stores in the global table, n skips CalcVal, p acts
        /// like n and keeps "" and trailing spaces, and i sets only when absent. The halt check
        /// reads script's fields, so callers pass a non-null script.
        /// </summary>
        internal static bool SetVar(string[] param, Script script, int line, bool doEval) {
            int pos = 1;
            bool isLocal = false;
            bool bigNumber = false;
            bool raw = false;
            bool noParse = false;
            bool regValue = false;
            bool isValid = false;
            // fullParam rebuilds the command text for the script debugger only; it plays no part
            // in the assignment.
            StringBuilder fullParam = new StringBuilder();
            fullParam.Append(param[0]);
            fullParam.Append(' ');
            if (pos < param.Length && param[pos].Length > 0 && param[pos][0] == '-') {
                for (int i = 0; i < param[pos].Length; i++) {
                    switch (param[pos][i]) {
                        case 'B':
                            bigNumber = true;
                            break;
                        case 's':
                            raw = true;
                            break;
                        case 'g':
                            isLocal = true;
                            break;
                        case 'n':
                            noParse = true;
                            break;
                        case 'p':
                            noParse = true;
                            regValue = true;
                            break;
                        case 'i':
                            isValid = true;
                            break;
                        default:
                            break;
                    }
                }
                fullParam.Append(' ');
                fullParam.Append(param[pos]);
                pos++;
            }
            string varVal = string.Empty;
            if ((param.Length <= 1) || (pos >= param.Length) || (param[pos].Length == 0) || (param[pos][0] != '%')) {
                // invalid /var shouldn't be an error
                return (true);
            }
            //Check $show
            if (raw && script != null && script.Variables.ContainsKey("$show") && script.Variables["$show"].Compare("$false", true)) {
                raw = false;
            }

            string varname = param[pos];
            pos++;

            // Check for = which can be optional
            if (pos + 1 < param.Length && param[pos] == "=") {
                pos++;
            }

            // Parse for $+
            if (doEval && (pos < param.Length) && param[pos].Compare("$+", false)) {
                varVal = string.Join(" ", param, pos, param.Length - pos);
                List<StringToken> parsedText = MetaIdentifiers.ParseIdentifiers(varVal, false, false, script, line, true);
                param = !noParse ? (CalcVal(MetaIdentifiers.ExecuteIdentifiers(script, line, parsedText, false), bigNumber)).Split(' ') : MetaIdentifiers.ExecuteIdentifiers(script, line, parsedText, false).Split(' ');
                if (param.Length != 0) {
                    varname += param[0];
                    varVal = String.Join(" ", param, 1, param.Length - 1);
                }
            }
            else if (pos < param.Length) {
                varVal = String.Join(" ", param, pos, param.Length - pos);
                // A lone trailing space is trimmed, but two or more are kept.
                varVal = varVal.Length > 1 && varVal.EndsWith(" ", StringComparison.Ordinal) && !varVal.EndsWith("  ", StringComparison.Ordinal) ? varVal.TrimEnd(' ') : varVal;

                // With doEval, identifiers in the value are expanded first, and the result then
                // goes through CalcVal unless n or p was given. Without doEval only CalcVal runs.
                if (doEval) {
                    List<StringToken> parsedText = MetaIdentifiers.ParseIdentifiers(varVal, false, false, script, line, true);
                    varVal = !noParse ? CalcVal(MetaIdentifiers.ExecuteIdentifiers(script, line, parsedText, false), bigNumber) : MetaIdentifiers.ExecuteIdentifiers(script, line, parsedText, false);
                }
                else varVal = CalcVal(varVal, bigNumber);
            }

            fullParam.Append(varname);
            fullParam.Append(' ');
            fullParam.Append(varVal);

            // The debugger sees the assignment before the halt check, so a halted script still
            // reports it.
            if (Options.Options.MainForm.DebugScripts != null) {
                Options.Options.MainForm.DebugScripts.DebugScript(fullParam.ToString(), script, line, true);
            }

            // Evaluation may have halted the script or raised an error. In that case nothing is
            // stored, and false stops ParseVar from running later items.
            if (script.Halt || script.Error || script.FakeHalt) return false;

            // A literal "" means empty, and a lone trailing space is trimmed again because
            // evaluation may have produced one. p skips both steps.
            varVal = (!regValue && varVal.Compare("\"\"", false)) ? string.Empty : varVal;
            varVal = !regValue && varVal.Length > 1 && varVal.EndsWith(" ", StringComparison.Ordinal) && !varVal.EndsWith("  ", StringComparison.Ordinal) ? varVal.TrimEnd(' ') : varVal;

            // isLocal is set by the g flag and sends the value to the global table. Without g the
            // value goes to the script's locals.
            if (!isLocal) {

                if (script.UserVariables.ContainsKey(varname)) {
                    if (isValid) return true;


                    script.UserVariables[varname].Val = varVal;
                }
                else {
                    var var = new UserVariable(varname, varVal);
                    script.UserVariables.Add(varname, var);
                }
            }
            else {
                if (Scripting.GlobalVariables.ContainsKey(varname)) {
                    if (isValid) return true;

                    UserVariable var = Scripting.GlobalVariables[varname];
                    var.Val = varVal;
                }
                else {
                    var var = new UserVariable(varname, varVal);
                    Scripting.GlobalVariables.Add(varname, var);
                }
            }

            // The message is hidden unless s was given and $show did not override it.
            Scripting.ClientMessage(string.Format(Language.Set0To1, varname, varVal), script.Window, false, !raw);

            return true;
        }

        /// <summary>
        /// Adjusts all variables that have inc, dec, secs or unset features
        /// </summary>
        internal static void Adjust() {
            // Keys are copied so variables can be removed while the loop runs.
            string[] keys = new string[Scripting.GlobalVariables.Count];
            Scripting.GlobalVariables.Keys.CopyTo(keys, 0);
            foreach (string key in keys) {
                if (Scripting.GlobalVariables.ContainsKey(key)) {
                    UserVariable var = Scripting.GlobalVariables[key];
                    // AutoDecrease counts down by one on each call and removes the variable once
                    // the result would fall below 1: '3' becomes '2', then '1', and a value of '1'
                    // is removed. An empty value reads as -1 and is removed at once, and so is any
                    // non-numeric value.
                    if (var.AutoDecrease) {
                        //push the value down 1
                        if (Num.IsNumeric(var.Val) || String.IsNullOrEmpty(var.Val)) {
                            decimal tmpDecimal = Num.ToDecimal(var.Val, -1);
                            if (tmpDecimal - 1 < 1) {
                                Scripting.GlobalVariables.Remove(key);
                                // Messages go to the server of the selected window, and only for
                                // variables not marked Quiet.
                                if (var.Quiet == false) {
                                    FormWindow activeWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                                    if ((activeWindow != null) && (activeWindow.Server != null)) {
                                        Scripting.ClientMessage(string.Format(Language.Unset0, key), activeWindow.Server.Name, false);
                                    }
                                }
                            }
                            else {
                                var.Val = Num.FormatNumber((tmpDecimal - 1).ToString(Options.Options.ScriptCulture));
                                if (var.Quiet == false) {
                                    FormWindow activeWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                                    if ((activeWindow != null) && (activeWindow.Server != null)) {
                                        Scripting.ClientMessage(string.Format("{0} {1} to {2}", var.Inc ? "Inc" : "Dec", key, var.Val), activeWindow.Server.Name, false);
                                    }
                                }
                            }
                        }
                        else {
                            Scripting.GlobalVariables.Remove(key);
                            if (var.Quiet == false) {
                                FormWindow activeWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                                if ((activeWindow != null) && (activeWindow.Server != null)) {
                                    Scripting.ClientMessage(string.Format(Language.Unset0, key), activeWindow.Server.Name, false);
                                }
                            }
                        }
                    }
                    else if (var.AutoIncrease) {
                        if (Num.IsNumeric(var.Val) || String.IsNullOrEmpty(var.Val)) {
                            decimal tmpDecimal = Num.ToDecimal(var.Val, -1);
                            var.Val = Num.FormatNumber((tmpDecimal + 1).ToString(Options.Options.ScriptCulture));
                        }
                        else {
                            Scripting.GlobalVariables.Remove(key);
                        }
                    }
                    // Expiry is checked after the counting rules, by comparing the current time
                    // with UnsetAt.
                    if ((var.AutoRemove) && (DateTime.Now > var.UnsetAt)) {
                        Scripting.GlobalVariables.Remove(key);
                        if (var.Quiet == false) {
                            FormWindow activeWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                            if ((activeWindow != null) && (activeWindow.Server != null)) {
                                Scripting.ClientMessage(string.Format(Language.Unset0, key), activeWindow.Server.Name, false);
                            }
                        }
                    }
                }
            }
            return;
        }
        /// <summary>
        ///  Handles identifiers in the form of $vars(),$?vars(),$?!vars()
        /// </summary>
        /// <param name="parameters">parameters should be split by , </param>
        internal static string Vars(List<string> parameters, string property, Script script, int line) {
            // parameters[1], when given, is a 1-based match index N. Without it cnt is 0, and the
            // method returns the number of matches instead of one match.
            int cnt = parameters.Count > 1 ? parameters[1].ToInt(1) : 0;
            string str = parameters[0];
            int pos = 0;
            // For a pattern starting with '%', the text up to the first space is kept as written
            // and only the rest goes through identifier evaluation. Other patterns are evaluated
            // whole.
            if (str.StartsWith("%", StringComparison.Ordinal)) {
                int idx = str.IndexOf(" ", StringComparison.Ordinal);
                pos = idx > -1 ? idx : str.Length;
            }
            List<StringToken> tokens = MetaIdentifiers.ParseIdentifiers(str.Substring(pos), false, false, null, 1);
            str = (pos > 0 ? str.Substring(0, pos) : string.Empty) + MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, false);

            if (string.IsNullOrEmpty(str.Trim())) {
                return string.Empty;
            }
            // A missing '%' prefix is added, so 'foo*' matches the same names as '%foo*'.
            if (!str.StartsWith("%", StringComparison.Ordinal)) {
                str = "%" + str;
            }
            Regex reg = str.WildCard(true);
            int foundCnt = 0;
            // Locals are counted before globals, so N runs across both tables. With locals %a1 and
            // globals %a2 and %a3 all matching '%a*', N=2 selects %a2 and a count query returns 3.
            // Order within each table is the dictionary's enumeration order.
            if (script != null) {
                foreach (string key in script.UserVariables.Keys) {
                    if (reg.IsMatch(key)) {
                        foundCnt++;
                        if (cnt != 0 && foundCnt == cnt) {
                            var prop = property;
                            switch (prop) {
                                case ".value":
                                    return script.UserVariables[key].Val;
                                case ".local":
                                    return "$true";
                                case ".unset":
                                case ".secs":
                                // Returns the rounded number of seconds until expiry, or 0 for a
                                // variable with no expiry.
                                return script.UserVariables[key].AutoRemove ? Math.Round((script.UserVariables[key].UnsetAt - DateTime.Now).TotalSeconds).ToString() : "0";
                                default:
                                    // Any other property returns the matched name.
                                    return key;
                            }
                        }
                    }
                }
            }
            foreach (string key in Scripting.GlobalVariables.Keys) {
                if (reg.IsMatch(key)) {
                    foundCnt++;
                    if (cnt != 0 && foundCnt == cnt) {
                        var prop = property;
                        switch (prop) {
                            case ".value":
                                return Scripting.GlobalVariables[key].Val;
                            case ".local":
                                return "$false";
                            case ".unset":
                            case ".secs":
                                return Scripting.GlobalVariables[key].AutoRemove ? Math.Round((Scripting.GlobalVariables[key].UnsetAt - DateTime.Now).TotalSeconds).ToString() : "0";
                            default:
                                return key;
                        }
                    }
                }
            }
            // N was beyond the number of matches.
            if (cnt != 0) {
                return string.Empty;
            }
            return (foundCnt.ToString());
        }

        /// <summary>
        /// Splits a /var command holding several comma-separated assignments and passes each one to
        /// SetVar with the command word and flags repeated. For example, 'var -s %a 1, %b
        /// $calc(1,2)' becomes 'var -s %a 1' and 'var -s %b $calc(1,2)'.
        /// </summary>
        internal static void ParseVar(string text, Script script, int line) {
            string rawString = "var";
            string[] tmp = text.Split(' ');
            // The flag word, when present, is carried into every later assignment so all of them
            // share the same flags.
            if (tmp.Length > 1 && tmp[1][0] == '-') rawString = rawString + " " + tmp[1];

            // A trailing comma is dropped so it does not start an empty assignment.
            if (text.TrimEnd(' ').EndsWith(",", StringComparison.Ordinal)) {
                text = text.TrimEnd(' ').Substring(0, text.TrimEnd(' ').Length - 1);
            }

            List<Parser.TokenIdent> scopes = new List<Parser.TokenIdent>();
            StringBuilder cur = new StringBuilder();
            for (int i = 0; i < text.Length; i++) {
                switch (text[i]) {
                    // U+F003 characters are dropped from the text.
                    case '\uF003':
                        continue;
                    case '$':
                        // A '$' starting a word begins an identifier, and its name is copied
                        // whole. When '(' follows the name, a Function scope is pushed so that
                        // commas inside its arguments are not treated as separators.
                        if (i == 0 || text[i - 1] == ' ' || text[i - 1] == '#' || cur.Length == 0) {
                            int pos = i + 1;
                            while (pos < text.Length && text[pos] != ' ' && text[pos] != '(' && text[pos] != ')' && text[pos] != ',') {
                                pos++;
                            }
                            if (pos < text.Length && text[pos] == '(') {
                                scopes.Add(Parser.TokenIdent.Function);
                                cur.Append(text.Substring(i, pos + 1 - i));
                                i = pos;
                                continue;
                            }
                            // For '$+', the space after it is copied as well.
                            if (text.Substring(i, pos - i).Compare("$+", false) && pos < text.Length && text[pos] == ' ') {
                                pos++;
                            }
                            cur.Append(text.Substring(i, pos - i));
                            i = pos - 1;
                            continue;
                        }
                        break;
                    // Plain parentheses push a Block scope. A ')' pops the innermost scope of
                    // either kind, and an unmatched ')' is ignored.
                    case '(':
                        scopes.Add(Parser.TokenIdent.Block);
                        break;
                    case ')':
                        if (scopes.Count > 0) {
                            scopes.RemoveAt(scopes.Count - 1);
                        }
                        break;
                    // A comma splits assignments only when no Function scope is open and the comma
                    // is followed by '%' or by one space and '%'. An open Block scope alone does
                    // not stop the split.
                    case ',':
                        int j = 0;
                        for (; j < scopes.Count; j++) {
                            if (scopes[j] == Parser.TokenIdent.Function) {
                                break; //Break out of for-loop
                            }
                        }
                        if (j == scopes.Count && ((i + 1 < text.Length && text[i + 1] == '%') || (i + 2 < text.Length && text[i + 1] == ' ' && text[i + 2] == '%'))) {
                            //Start of new variable
                            if (cur.Length > 0) {
                                // If SetVar reports a halt, the remaining assignments are not run.
                                if (!SetVar(cur.ToString().Split(' '), script, line, true)) return;
                                cur.Length = 0;
                            }
                            // When a space follows the comma, that space is appended on the next
                            // pass. The separator after rawString is added here only when no space
                            // follows.
                            if (i + 1 < text.Length && text[i + 1] == ' ') {
                                cur.Append(rawString);
                            }
                            else {
                                cur.Append(rawString);
                                cur.Append(' ');
                            }
                            // Scopes are reset for the new assignment.
                            scopes.Clear();
                            continue;
                        }
                        break;
                }
                cur.Append(text[i]);
            }
            if (cur.Length > 0) {
                // The result is not checked because no assignment follows the last one.
                SetVar(cur.ToString().Split(' '), script, line, true);
            }

        }



        /// <summary>
        /// Evaluates a value of exactly three space-separated tokens 'x op y' and returns any other
        /// text unchanged. Splitting on single spaces means '2 + 3' gives '5', but '2  + 3' has
        /// four tokens and is returned as is. An unknown operator also returns the text unchanged.
        /// </summary>
        internal static string CalcVal(string text, bool bigNumber) {
            string[] param = text.Split(new[] { " " }, StringSplitOptions.None);
            // With bigNumber and both operands valid as BigInteger, exact integer arithmetic is
            // used. Otherwise the decimal path below is tried.
            if (bigNumber && param.Length == 3 && param[0].IsBigInteger() && param[2].IsBigInteger()) {
                BigInteger y = Num.ToBigInteger(param[2], 0);
                BigInteger x = Num.ToBigInteger(param[0], 0);
                BigInteger tmpDecimal;
                try {
                    switch (param[1]) {
                        case "+":
                            tmpDecimal = x + y;
                            break;
                        case "-":
                            tmpDecimal = x - y;
                            break;
                        case "*":
                            tmpDecimal = x * y;
                            break;
                        case "/":
                        case "//":
                            // Division by zero returns 0. Both '/' and '//' are integer division
                            // here.
                            if (y == 0) return "0";
                            tmpDecimal = x / y;
                            break;
                        case "%":
                            // '%' by zero throws. A '^' exponent outside the int range throws in
                            // the cast, and a negative one throws in BigInteger.Pow. Every such
                            // failure yields 0.
                            tmpDecimal = x % y;
                            break;
                        case "^":
                            tmpDecimal = BigInteger.Pow(x, (int)y);
                            break;
                        default:
                            return text;
                    }
                }
                catch {
                    tmpDecimal = 0;
                }
                if (tmpDecimal == 0) tmpDecimal = 0;
                return tmpDecimal.ToString();
            }
            try {
                // Decimal path. Any exception here, such as overflow or '%' by zero, makes the
                // result '0' and is logged through Tools.SDebug.
                if (param.Length == 3 && (Num.IsNumeric(param[0]) && Num.IsNumeric(param[2]))) {
                    decimal y = Num.ToDecimal(param[2], 0);
                    decimal x = Num.ToDecimal(param[0], 0);
                    decimal tmpDecimal;
                    switch (param[1]) {
                        case "+":
                            tmpDecimal = x + y;
                            return Num.FormatNumber(tmpDecimal.ToString(Options.Options.ScriptCulture));
                        case "-":
                            tmpDecimal = x - y;
                            return Num.FormatNumber(tmpDecimal.ToString(Options.Options.ScriptCulture));
                        case "*":
                            tmpDecimal = x * y;
                            return Num.FormatNumber(tmpDecimal.ToString(Options.Options.ScriptCulture));
                        case "/":
                            // Division by zero yields 0 instead of an error.
                            tmpDecimal = y == 0 ? 0 : x / y;
                            return Num.FormatNumber(tmpDecimal.ToString(Options.Options.ScriptCulture));
                        case "%":
                            tmpDecimal = x % y;
                            return Num.FormatNumber(tmpDecimal.ToString(Options.Options.ScriptCulture));
						case "^":
							try {
								// An exponent whose text contains '.' is treated as fractional and
								// computed through double. A negative whole exponent also goes
								// through double, and other whole exponents use DecimalPow.Pow to
								// keep a decimal result. Failures give 0.
								if (y.ToString(Options.Options.ScriptCulture).IndexOf(".", StringComparison.Ordinal) > -1) {
									tmpDecimal = Convert.ToDecimal(Math.Pow((double)x, (double)y));
								}
								else {
									tmpDecimal = y < 0 ? Convert.ToDecimal(Math.Pow((double)x, (double)y)) : DecimalPow.Pow(x, (uint)y);
								}
							}
							catch {
								tmpDecimal = 0;
							}
							return Num.FormatNumber(tmpDecimal.ToString(Options.Options.ScriptCulture));
                        case "&":
                            //*un* bitwise operator
                            var uPara = Num.ToBigInteger(param[0], 0);
                            var uPara2 = Num.ToBigInteger(param[2], 0);
                            var uPara3 = uPara < uPara2 ? uPara2 & uPara : uPara & uPara2;
                            // A negative result is passed through Num.ToLong and cast to uint, so
                            // it is reported as an unsigned 32-bit number.
                            if (uPara3 < 0) {
                                var tmpUint = (uint)Num.ToLong(uPara3.ToString(), 0);
                                return tmpUint.ToString();
                            }
                            else {
                                return uPara3.ToString();
                            }
                    }
                }
            }
            catch (Exception e) {
                text = "0";
                Tools.SDebug("/var: " + e.Message);
            }
            return text;
        }


    }
}
