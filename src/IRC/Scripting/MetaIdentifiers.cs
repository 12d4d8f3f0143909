/*
 * Turns script text into a tree of tokens, then evaluates that tree into output text, expanding
 * $identifiers, calls with arguments, %variables and a lone '#'. ParseIdentifiers scans the
 * characters once. It builds a nested Block node for each call or parenthesised group, then trims
 * spaces with CleanWhiteSpaces. ExecuteIdentifiers walks those tokens, recursing into Blocks and
 * running each call when its closing parenthesis arrives. Both track their position with a flat
 * marker list or a per-call argument list rather than the tree depth. The Script passed in is
 * shared state: its Halt, Error and FakeHalt flags end evaluation early, and its loop fields drive
 * $*.
 */
using System;
using System.Collections.Generic;
using System.Text;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Utils;
using ZensaLix.GUI;
using ZensaLix.Options;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting.Classes;

namespace ZensaLix.IRC.Scripting
{
    /// <summary>
    /// Keeps no fields of its own. All working state lives in locals, in the token lists being
    /// built or read, and in the Script object that is handed in.
    /// </summary>
    internal static class MetaIdentifiers
    {
        /// <summary>
        /// Evaluates one level of a token list from ParseIdentifiers. Top-level text goes into
        /// result, and the arguments of the call that is currently open go into parameters. A
        /// nested call always arrives as a Block token and is evaluated by recursion, so each level
        /// has at most one open call. That call runs when its BlockEnd is reached. With testraw
        /// set, %variables that follow a raw command, or that are the target of a leading " =", are
        /// left unexpanded. Any error, halt or finished $* loop returns an empty string instead of
        /// the partial text.
        /// </summary>
        internal static string ExecuteIdentifiers(Script script, int line, List<StringToken> variableTokens, bool testraw = false)
        {
            // One entry per argument of the open call. BlockStart adds the first entry and each
            // Comma adds another, and every value inside the call is appended to the last entry.
            List<string> parameters = new List<string>();
            StringBuilder result = new StringBuilder();
            // True between a Function token and its BlockEnd. While it is set, values go into
            // parameters instead of result.
            bool inIdent = false;
            string curIdent = string.Empty;
            // Set by a "$$" prefix on a call. An empty result from that call then sets
            // script.FakeHalt.
            bool plusIdent = false;
            // Holds the line at which the open call began, for the missing ")" error after the
            // loop.
            int pc = 0;
            bool channelPrefix = false;
            // Cleared by a "$~" prefix and passed to IdentifierFunctions.Parse.
            bool ref1 = true;
            // Records whether the last value appended was empty. The default case uses it to drop
            // the leading space of the following text.
            bool nullToken = false;
            // True when the previous token was the $+ join identifier. plusBeforeLastToken keeps
            // the same flag one token further back.
            bool prevTokenWasPlus = false;
            bool plusBeforeLastToken = false;


            // The loop index is also advanced inside cases: raw argument collection jumps i
            // forward, and BlockEnd consumes a trailing Property token.
            for (int i = 0; i < variableTokens.Count; i++)
            {
                var tokenIdent = variableTokens[i].TokenIdent;
                if (!inIdent && (tokenIdent == Parser.TokenIdent.Property ||
                                 tokenIdent == Parser.TokenIdent.BlockStart ||
                                 tokenIdent == Parser.TokenIdent.Comma ||
                                 tokenIdent == Parser.TokenIdent.BlockEnd))
                {   // Outside of an identifier these are plain text
                    // They then fall to the default case and are appended as literal text.
                    tokenIdent = Parser.TokenIdent.String;
                }

                switch (tokenIdent)
                {
                    // An eval token such as "$!name" loses its first '!' and is appended
                    // unevaluated, so "$!name" is emitted as "$name" for later processing.
                    case Parser.TokenIdent.EvalString:
                        if (inIdent)
                        {   // Eval identifiers get sent to parser
                            parameters[parameters.Count - 1] += Strings.ReplaceFirst(variableTokens[i].Code, "!", string.Empty);
                        }
                        else
                        {
                            result.Append(Strings.ReplaceFirst(variableTokens[i].Code, "!", string.Empty));
                        }
                        // Every value-producing case shifts prevTokenWasPlus into
                        // plusBeforeLastToken and then clears it. Only the Identifier case can set
                        // it, for $+.
                        plusBeforeLastToken = prevTokenWasPlus;
                        prevTokenWasPlus = false;
                        nullToken = false;
                        break;

                    // Nothing is done here, because BlockEnd reads a Property that directly
                    // follows it and skips over it.
                    case Parser.TokenIdent.Property:
                        break;

                    // Starts a call. Nested calls are separate Block tokens, so a Function token
                    // seen while a call is already open means the tokens are malformed, and
                    // evaluation stops with an error.
                    case Parser.TokenIdent.Function:
                        if (inIdent)
                        {
                            Scripting.ShowScriptError(script, string.Format("Unexpected function \"{0}\"", variableTokens[i].Code), line);
                            return string.Empty;
                        }
                        // The per-call flags are reset before the prefixes of this call are read.
                        channelPrefix = false;
                        ref1 = true;
                        plusIdent = false;
                        pc = line;
                        curIdent = variableTokens[i].Code;

                        // Check identifier commands
                        if (curIdent.StartsWith("#", StringComparison.Ordinal))
                        {
                            // A leading '#' is removed and recorded in channelPrefix, and the
                            // remaining name is checked for the other prefixes.
                            channelPrefix = true;
                            curIdent = curIdent.Substring(1);
                        }
                        // The prefixes are peeled in a fixed order: '#', then "$$", then "$~". So
                        // "#$$~foo" ends as "$foo" with channelPrefix set, plusIdent set and
                        // ref1 cleared. Reordering these checks changes which combinations are
                        // recognised.
                        if (curIdent.StartsWith("$$", StringComparison.Ordinal))
                        {
                            curIdent = curIdent.Substring(1);
                            plusIdent = true;
                        }
                        if (curIdent.StartsWith("$~", StringComparison.Ordinal))
                        {
                            curIdent = "$" + curIdent.Substring(2);
                            ref1 = false;
                        }
                        // Arguments belong to one call only, so any left from an earlier call at
                        // this level are discarded.
                        parameters.Clear();
                        inIdent = true;
                        break;

                    // Opens the first argument slot. For the identifiers listed below, the first
                    // argument is not evaluated here. Its tokens up to the next Comma or BlockEnd
                    // are turned back into source text, so the function itself can interpret them.
                    // For example, in $calc(%x + 1) the argument becomes "%x + 1", because a
                    // UserVariable token's Code is its name.
                    case Parser.TokenIdent.BlockStart:
                        parameters.Add(string.Empty);

                        if (Strings.Compare(curIdent, "$regsubex", true) ||
                            Strings.Compare(curIdent, "$regsub", true) ||
                            Strings.Compare(curIdent, "$calc", true) ||
                            Strings.Compare(curIdent, "$calcint", true) ||
                            Strings.Compare(curIdent, "$var", true) || 
                            Strings.Compare(curIdent, "$hfind", true) || 
                            Strings.Compare(curIdent, "$eval", true) || 
                            Strings.Compare(curIdent, "$evalnext", true) || 
                            Strings.Compare(curIdent, "$+", true) ||
                            Strings.Compare(curIdent, "$", true) || 
                            Strings.Compare(curIdent, "$loop", true) ||
                            Strings.Compare(curIdent, "$submenu", true) ||
                            Strings.Compare(curIdent, "$cb", true))
                        {
                            // Finds where the first argument ends: the next Comma or BlockEnd at
                            // this level.
                            int j = i + 1;
                            while (j < variableTokens.Count &&
                                   variableTokens[j].TokenIdent != Parser.TokenIdent.Comma &&
                                   variableTokens[j].TokenIdent != Parser.TokenIdent.BlockEnd)
                            {
                                j++;
                            }
                            // If no terminator exists, nothing is collected, and the tokens are
                            // evaluated one by one as usual.
                            if (j < variableTokens.Count && (variableTokens[j].TokenIdent == Parser.TokenIdent.Comma ||
                                                             variableTokens[j].TokenIdent == Parser.TokenIdent.BlockEnd))
                            {
                                var subresult = new StringBuilder();
                                for (var jj = i + 1; jj < j; jj++)
                                {
                                    if (variableTokens[jj].TokenIdent == Parser.TokenIdent.Block)
                                    {
                                        // Nested groups are flattened with Combine, which rebuilds
                                        // their parentheses from the BlockStart and BlockEnd
                                        // children.
                                        subresult.Append(Combine(variableTokens[jj].SubTokens));
                                    }
                                    else if (variableTokens[jj].TokenIdent == Parser.TokenIdent.Identifier &&
                                             Strings.Compare(variableTokens[jj].Code, "$+", false))
                                    {
                                        // ParseIdentifiers strips the spaces around a $+ join, so
                                        // they are put back here to keep the raw text
                                        // re-parseable.
                                        subresult.Append(" $+ ");
                                    }
                                    else
                                    {
                                        subresult.Append(variableTokens[jj].Code);
                                    }
                                }
                                // Setting i to j - 1 makes the loop's increment land on the Comma
                                // or BlockEnd, which then runs its own case.
                                i = j - 1;
                                parameters[parameters.Count - 1] += subresult.ToString();
                            }
                        }
                        else if (Strings.Compare(curIdent, "$iif", true))
                        {
                            // The first argument of $iif is its condition. It is collected raw,
                            // parsed as an expression and evaluated by Expressions.LoopExpression.
                            // parameters[0] then holds the bool's text, "True" or "False".
                            int j = i + 1;
                            while (j < variableTokens.Count &&
                                   variableTokens[j].TokenIdent != Parser.TokenIdent.Comma &&
                                   variableTokens[j].TokenIdent != Parser.TokenIdent.BlockEnd)
                            {
                                j++;
                            }
                            // Only a condition followed by a comma is evaluated here. $iif(cond)
                            // with nothing after it is rejected at BlockEnd for having too few
                            // parameters.
                            if (j < variableTokens.Count && variableTokens[j].TokenIdent == Parser.TokenIdent.Comma)
                            {
                                var subresult = new StringBuilder();
                                for (var jj = i + 1; jj < j; jj++)
                                {
                                    if (variableTokens[jj].TokenIdent == Parser.TokenIdent.Block)
                                    {
                                        subresult.Append(Combine(variableTokens[jj].SubTokens));
                                    }
                                    else if (variableTokens[jj].TokenIdent == Parser.TokenIdent.Identifier &&
                                             Strings.Compare(variableTokens[jj].Code, "$+", false))
                                    {
                                        subresult.Append(" $+ ");
                                    }
                                    else
                                    {
                                        subresult.Append(variableTokens[jj].Code);
                                    }
                                }
                                i = j - 1;
                                // An empty condition, as in $iif(,a,b), is reported as invalid and
                                // ends evaluation.
                                if (subresult.Length == 0)
                                {
                                    Scripting.ShowScriptError(script, curIdent + ": " + Language.InvalidParameters, line);
                                    return string.Empty;
                                }
                                // The condition is tokenised in expression mode, so "!", "&&",
                                // "||" and bare parentheses become operator and group tokens.
                                var parsetokens = ParseIdentifiers(subresult.ToString(), true, false, null, 1, false);
                                parameters[0] = (subresult.Length > 0 && Expressions.LoopExpression(script, parsetokens, line, true)).ToString();
                            }
                        }
                        break;

                    // Adds the next argument slot. For the identifiers listed below, each later
                    // argument is also kept as raw text. For $iif this means the two branches stay
                    // unevaluated until BlockEnd picks one of them. Unlike BlockStart, this list
                    // includes $findfile and $finddir and leaves out $var and $submenu, so for
                    // those two only the first argument is raw.
                    case Parser.TokenIdent.Comma:
                        parameters.Add(string.Empty);

                        if (Strings.Compare(curIdent, "$regsubex", true) ||
                            Strings.Compare(curIdent, "$regsub", true) ||
                            Strings.Compare(curIdent, "$calc", true) ||
                            Strings.Compare(curIdent, "$calcint", true) ||
                            Strings.Compare(curIdent, "$findfile", true) ||
                            Strings.Compare(curIdent, "$finddir", true) ||
                            Strings.Compare(curIdent, "$iif", true) ||
                            Strings.Compare(curIdent, "$hfind", true) ||
                            Strings.Compare(curIdent, "$eval", true) ||
                            Strings.Compare(curIdent, "$evalnext", true) ||
                            Strings.Compare(curIdent, "$loop", true) ||
                            Strings.Compare(curIdent, "$cb", true) ||
                            Strings.Compare(curIdent, "$+", true) ||
                            Strings.Compare(curIdent, "$", true))
                        {
                            // Scans to the end of this argument, the same way BlockStart does for
                            // the first one.
                            int j = i + 1;
                            while (j < variableTokens.Count && 
                                   variableTokens[j].TokenIdent != Parser.TokenIdent.Comma &&
                                   variableTokens[j].TokenIdent != Parser.TokenIdent.BlockEnd)
                            {
                                j++;
                            }
                            if (j < variableTokens.Count)
                            {
                                if (variableTokens[j].TokenIdent == Parser.TokenIdent.Comma || 
                                    variableTokens[j].TokenIdent == Parser.TokenIdent.BlockEnd)
                                {
                                    var subresult = new StringBuilder();
                                    for (var jj = i + 1; jj < j; jj++)
                                    {
                                        if (variableTokens[jj].TokenIdent == Parser.TokenIdent.Block)
                                        {
                                            subresult.Append(Combine(variableTokens[jj].SubTokens));
                                        }
                                        else if (variableTokens[jj].TokenIdent == Parser.TokenIdent.Identifier &&
                                                 Strings.Compare(variableTokens[jj].Code, "$+", false))
                                        {
                                            subresult.Append(" $+ ");
                                        }
                                        else
                                        {
                                            subresult.Append(variableTokens[jj].Code);
                                        }
                                    }
                                    // The index jumps to just before the terminator, which is then
                                    // processed by the loop as its own token.
                                    i = j - 1;
                                    parameters[parameters.Count - 1] += subresult.ToString();
                                }
                            }
                        }
                        break;

                    // Finishes the open call. A Property token right after the ")" is consumed as
                    // meta text and passed to IdentifierFunctions.Parse. For example, "$f(1).bar"
                    // gives meta ".bar".
                    case Parser.TokenIdent.BlockEnd:
                        string meta = string.Empty;
                        if (i + 1 < variableTokens.Count && variableTokens[i + 1].TokenIdent == Parser.TokenIdent.Property)
                        {
                            i++;
                            meta = variableTokens[i].Code;
                        }
                        // $iif must have two or three arguments. parameters[0] already holds
                        // "True" or "False" from the condition evaluated at BlockStart.
                        if (Strings.Compare(curIdent, "$iif", true))
                        {
                            if (parameters.Count < 2)
                            {
                                Scripting.ShowScriptError(script, curIdent + ": " + Language.InsufficientParameters, line);
                                return string.Empty;
                            }
                            if (parameters.Count > 3)
                            {
                                Scripting.ShowScriptError(script, curIdent + ": " + Language.TooManyParameters, line);
                                return string.Empty;
                            }
                            string par3 = string.Empty;
                            if (parameters.Count == 3)
                            {   // 3 parm iif
                                par3 = parameters[2];
                            }
                            // The chosen branch is parsed and evaluated only now. For example,
                            // $iif(1 == 1, yes, no) yields parameters ["True", "yes", "no"] and
                            // evaluates "yes". With two arguments a false condition evaluates the
                            // empty par3.
                            var parsetokens = ParseIdentifiers(Strings.Compare(parameters[0], "true", true) ? parameters[1] : par3, false, false, null, 1, false);
                            // Raw-command detection is passed on only while nothing has been
                            // written to this level's result yet.
                            var iifResult = ExecuteIdentifiers(script, line, parsetokens, (testraw && result.Length == 0));
                            nullToken = string.IsNullOrEmpty(iifResult);
                            // The last two arguments let AppendText drop a trailing space when an
                            // empty value ends the text.
                            AppendText(iifResult, result, nullToken, IsLastToken(variableTokens, i), prevTokenWasPlus);
                            plusBeforeLastToken = prevTokenWasPlus;
                            prevTokenWasPlus = false;
                        }
                        else if (Strings.Compare(curIdent, "$", false) || Strings.Compare(curIdent, "$eval", true))
                        {
                            // A bare "$(...)" and $eval both go to Other.Eval with the collected
                            // arguments. $evalnext below goes to Other.EvalNext instead.
                            var evalResult = ZensaLix.IRC.Scripting.Classes.Other.Eval(script, line, parameters, (testraw && result.Length == 0));
                            nullToken = string.IsNullOrEmpty(evalResult);
                            AppendText(evalResult, result, nullToken, IsLastToken(variableTokens, i), prevTokenWasPlus);
                            plusBeforeLastToken = prevTokenWasPlus;
                            prevTokenWasPlus = false;
                        }
                        else if (Strings.Compare(curIdent, "$evalnext", true))
                        {
                            var evalResult = ZensaLix.IRC.Scripting.Classes.Other.EvalNext(script, line, parameters, (testraw && result.Length == 0));
                            nullToken = string.IsNullOrEmpty(evalResult);
                            AppendText(evalResult, result, nullToken, IsLastToken(variableTokens, i), prevTokenWasPlus);
                            plusBeforeLastToken = prevTokenWasPlus;
                            prevTokenWasPlus = false;
                        }
                        else if (curIdent.StartsWith("$*", StringComparison.Ordinal))
                        {   // $* loop identifier
                            // The call form of $* marks the script as looping and emits the word
                            // at script.LoopPos. Once LoopPos reaches the end of script.Message,
                            // the whole evaluation returns an empty string.
                            if (!script.Loop) { script.Loop = true; }
                            if (script.LoopPos < script.Message.Length)
                            {
                                var mess = script.Message[script.LoopPos];
                                nullToken = string.IsNullOrEmpty(mess);
                                AppendText(mess, result, nullToken, IsLastToken(variableTokens, i), prevTokenWasPlus);
                                plusBeforeLastToken = prevTokenWasPlus;
                                prevTokenWasPlus = false;
                            }
                            else
                            {   // Loop finished
                                return string.Empty;
                            }
                        }
                        else
                        {
                            // All other calls go to IdentifierFunctions.Parse with the collected
                            // arguments, the meta property and the prefix flags.
                            var parsed = IdentifierFunctions.Parse(curIdent, meta, parameters, script, line, ref1, channelPrefix);
                            // A "$$" call that produced nothing sets FakeHalt. The halt check
                            // below then returns an empty string for the whole level.
                            if (plusIdent && string.IsNullOrEmpty(parsed))
                            {   // Halt further processing of the line
                                script.FakeHalt = true;
                            }
                            else
                            {
                                nullToken = string.IsNullOrEmpty(parsed);
                                AppendText(parsed, result, nullToken, IsLastToken(variableTokens, i), prevTokenWasPlus);
                                plusBeforeLastToken = prevTokenWasPlus;
                                prevTokenWasPlus = false;
                            }
                        }
                        // Check here if script has aborted, don't want to continue with Ident tokens
                        if (script.Halt || script.Error || script.FakeHalt) { return string.Empty; }
                        
                        // The call is closed, so later values go back into result until the next
                        // Function token.
                        curIdent = string.Empty;
                        inIdent = false;
                        break;

                    // A Block is a nested call or a parenthesised group, and is always evaluated
                    // by recursion. Inside a call its value joins the current argument.
                    case Parser.TokenIdent.Block:
                        if (inIdent)
                        {   // Sub-identifier
                            var tmp = ExecuteIdentifiers(script, line, variableTokens[i].SubTokens, false);
                            nullToken = string.IsNullOrEmpty(tmp);
                            parameters[parameters.Count - 1] = AppendText(tmp, parameters[parameters.Count - 1], nullToken, IsLastToken(variableTokens, i), prevTokenWasPlus);
                            plusBeforeLastToken = prevTokenWasPlus;
                            prevTokenWasPlus = false;
                        }
                        else
                        {
                            // At top level with testraw set, a block that begins with $iif, $,
                            // $eval or $evalnext is evaluated with testraw kept on, so raw-command
                            // detection carries into the value it produces.
                            if (testraw && variableTokens[i].SubTokens.Count > 0)
                            {
                                if (Strings.Compare(variableTokens[i].SubTokens[0].Code, "$iif", true) || Strings.Compare(variableTokens[i].SubTokens[0].Code, "$", false) ||
                                    Strings.Compare(variableTokens[i].SubTokens[0].Code, "$eval", true) || Strings.Compare(variableTokens[i].SubTokens[0].Code, "$evalnext", true))
                                {
                                    var tmp2 = ExecuteIdentifiers(script, line, variableTokens[i].SubTokens, true);
                                    nullToken = string.IsNullOrEmpty(tmp2);
                                    AppendText(tmp2, result, nullToken, IsLastToken(variableTokens, i), prevTokenWasPlus);
                                    plusBeforeLastToken = prevTokenWasPlus;
                                    prevTokenWasPlus = false;
                                    if (script.Error || script.Halt || script.FakeHalt) { return string.Empty; }
                                    // The block has already been appended, so this leaves the
                                    // switch instead of evaluating it a second time below.
                                    break;
                                }                                
                            }
                            // Every other top-level block is evaluated with testraw off.
                            var tmp = ExecuteIdentifiers(script, line, variableTokens[i].SubTokens, false);
                            nullToken = string.IsNullOrEmpty(tmp);
                            AppendText(tmp, result, nullToken, IsLastToken(variableTokens, i), prevTokenWasPlus);
                            plusBeforeLastToken = prevTokenWasPlus;
                            prevTokenWasPlus = false;
                        }
                        if (script.Error || script.Halt || script.FakeHalt) { return string.Empty; }
                        break;

                    // A bare identifier without parentheses, optionally prefixed by '#', '=', "$$"
                    // or "$~".
                    case Parser.TokenIdent.Identifier:
                        // Guarantees that parameters has a last entry, because values inside a
                        // call are written to parameters[Count - 1].
                        if (parameters.Count == 0)
                        {   // JUST INCASE
                            parameters.Add(string.Empty);
                        }

                        var code = variableTokens[i].Code;
                        channelPrefix = false;
                        bool chatPrefix = false;

                        // '#' and '=' are mutually exclusive here. '=' is only produced for
                        // "=$nick" and sets the chat prefix flag passed to Identifiers.Replace.
                        if (code.StartsWith("#", StringComparison.Ordinal))
                        {
                            // The prefix character is removed before lookup, and its meaning
                            // travels as a flag to Identifiers.Replace.
                            code = code.Substring(1);
                            channelPrefix = true;
                        }
                        else if (code.StartsWith("=", StringComparison.Ordinal))
                        {
                            code = code.Substring(1);
                            chatPrefix = true;
                        }

                        // Check identifier commands
                        var idplus = code.StartsWith("$$", StringComparison.Ordinal);
                        // Peeling works on the text left after '#' or '='. For example, "$$nick"
                        // becomes "$nick" with idplus set, and a bare "$$" becomes "$" with
                        // idplussingle set.
                        var idplussingle = idplus && code.Length == 2;
                        if (idplus) { code = code.Substring(1); }
                        // A "$~" name such as "$~nick" becomes "$nick" with idref false. That
                        // skips the alias, plugin and unknown-identifier handling below.
                        var idref = !code.StartsWith("$~", StringComparison.Ordinal);
                        if (!idref) { code = "$" + code.Substring(2); }
                        
                        string identResult;
                        bool isMeta;
                        // The bare $* token reads the current loop word directly, the same way the
                        // call form does. Setting isMeta keeps it out of the alias lookup.
                        if (code.StartsWith("$*", StringComparison.Ordinal))
                        {   // $* loop identifier
                            isMeta = true;
                            if (!script.Loop) { script.Loop = true; }
                            if (script.LoopPos < script.Message.Length)
                            {
                                identResult = script.Message[script.LoopPos];
                            }
                            else
                            {   // Loop finished
                                return string.Empty;
                            }
                        }
                        else
                        {
                            // Built-in names are resolved here. When isMeta comes back false and
                            // idref is set, the name is then tried as a custom alias and as a
                            // plugin command.
                            identResult = Identifiers.Replace(script, code, line, channelPrefix, chatPrefix, out isMeta);
                        }

                        // Returning the literal "$$" also keeps the empty-result halt below from
                        // firing, since that check excludes idplussingle.
                        if (idplussingle)
                        {   // Force prevention of set command
                            identResult = "$$";
                        }
                        else if (!isMeta && idref)
                        {
                            // Derives the alias name from the identifier. The '$' is dropped, then
                            // one leading "//", "/" or "." is dropped, and "/" is put in front.
                            // For example, "$foo" and "$/foo" both look up "/foo".
                            var aliasname = code.Substring(1);
                            if (aliasname.StartsWith("//", StringComparison.Ordinal)) { aliasname = aliasname.Substring(2); }
                            else if (aliasname.StartsWith("/", StringComparison.Ordinal)) { aliasname = aliasname.Substring(1); }
                            else if (aliasname.StartsWith("/.", StringComparison.Ordinal)) { aliasname = aliasname.Substring(2); }
                            else if (aliasname.StartsWith(".", StringComparison.Ordinal)) { aliasname = aliasname.Substring(1); }
                            aliasname = "/" + aliasname;
                            // The alias is searched relative to this script's path. It runs only
                            // if it is found and belongs to a different core script from the
                            // running one.
                            CoreScript coreScript = Scripting.FindAlias(aliasname, script.FullPath);
                            if (coreScript != null && coreScript != script.CoreScript)
                            {   // Custom identifier
                                // The call stack is copied, and a frame for this identifier call
                                // is added to the copy. The caller's own Calias list is left as it
                                // was.
                                var newCalias = new List<Scripting.Calias>(script.Calias);
                                Scripting.Calias newcInfo = new Scripting.Calias();
                                newcInfo.Alias = aliasname;
                                newcInfo.Line = line;
                                newcInfo.Filename = script.FullPath;
                                newcInfo.IsId = true;
                                // The editbox and command-box flags carry over only from the
                                // outermost call, that is, when the caller's stack is empty.
                                newcInfo.FromEditbox = script.Calias.Count == 0 && script.FromEditbox;
                                newCalias.Add(newcInfo);

                                // The alias runs in a new Script object. It receives the caller's
                                // global and binary variables but a new, empty case-insensitive
                                // local variable table. The string it returns is appended to
                                // identResult.
                                Script s = new Script(coreScript);
                                s.FromEditbox = script.Calias.Count == 0 && script.FromEditbox;
                                s.CmdBox = script.Calias.Count == 0 && script.CmdBox;
                                s.DccFile = script.DccFile;
                                identResult += Scripting.OnEvent(s, script.EventCode, script.EventId, script.Alias, script.User, script.Channel, script.Server, script.Window, new string[0], script.RawMessage, new string[0], script.RawMessagex, script.RawBytes, script.ParmMessagex, script.Variables, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), script.BinaryVariables, script.RunAfter, newCalias, script.ModeStructs, script.Socket, script.Dns, script.BlockDebug, false, script.ErrorMsg, true, string.Empty);

                                // After the alias returns, its outcome is copied back to the
                                // caller: variables, pending RunAfter work, halt and error state,
                                // label positions and any image. HaltDef is only ever raised,
                                // never cleared.
                                if (s.HaltDef)
                                {
                                    script.HaltDef = true;
                                }
                                // The caller adopts the callee's Variables and BinaryVariables
                                // references, so changes the alias made to them are seen from here
                                // on.
                                script.Variables = s.Variables;
                                script.BinaryVariables = s.BinaryVariables;
                                script.RunAfter = s.RunAfter;
                                script.Halt = s.Halt;
                                script.FakeHalt = s.FakeHalt;
                                script.Error = s.Error;
                                script.ErrorMsg = s.ErrorMsg;
                                script.LastLabelIndex = s.LastLabelIndex;
                                script.LastLabelSubIndex = s.LastLabelSubIndex;
                                if (s.Image != null)
                                {
                                    script.Image = s.Image;
                                }
                            }
                            else if (PluginHost.FindCommand(aliasname.TrimStart('/')))
                            {   // Plugin command
                                // A plugin identifier is called only when the script's window can
                                // be found, and an empty string is used otherwise. The name is
                                // passed without its leading slash and with no arguments.
                                FormWindow window = WindowControl.GetFormWindow(script.Window);
                                identResult = window == null ? string.Empty : PluginHost.CallIdentifier(window.WindowWrapper, aliasname.TrimStart('/'), new string[0]);
                            }
                            else if (PluginHostv2.FindCommand(aliasname.TrimStart('/')))
                            {   // Plugin command
                                FormWindow window = WindowControl.GetFormWindow(script.Window);
                                identResult = window == null ? string.Empty : PluginHostv2.CallIdentifier(window.WindowWrapperv2, aliasname.TrimStart('/'), new string[0]);
                            }
                            else if (Options.Options.IdentifierWarning && idref)
                            {   // Unknown identifier
                                // Reported only when the identifier-warning option is on. The
                                // original token text, including any prefix, appears in the
                                // message.
                                Scripting.ShowScriptError(script, string.Format("No such identifier: {0}", variableTokens[i].Code), line);
                            }

                            // Check here if script has aborted, don't want to continue with Ident tokens
                            if (script.Error || script.Halt || script.FakeHalt) { return string.Empty; }
                        }

                        // "$$name" with an empty value sets FakeHalt and stops at once.
                        if (idplus && !idplussingle && string.IsNullOrEmpty(identResult))
                        {
                            script.FakeHalt = true;
                            return string.Empty;    // Prevent set
                        }

                        // $+ is excluded so that its result is never treated as a missing value,
                        // which would trigger trailing-space removal.
                        nullToken = string.IsNullOrEmpty(identResult) && !code.StartsWith("$+", StringComparison.Ordinal);
                        if (inIdent)
                        {   // Identifiers inside of identifiers
                            parameters[parameters.Count - 1] = AppendText(identResult, parameters[parameters.Count - 1], nullToken, IsLastToken(variableTokens, i), prevTokenWasPlus);
                        }
                        else
                        {
                            AppendText(identResult, result, nullToken, IsLastToken(variableTokens, i), prevTokenWasPlus);
                        }
                        plusBeforeLastToken = prevTokenWasPlus;
                        // Marks a $+ so that the next token's AppendText keeps the space before
                        // it. Through plusBeforeLastToken, the token after that also keeps its
                        // leading space. For example, in "$+ $empty text", the space before "text"
                        // survives even though $empty is empty.
                        prevTokenWasPlus = code.StartsWith("$+", StringComparison.Ordinal);
                        break;

                    // A %variable token is resolved in one of three ways, checked in order.
                    case Parser.TokenIdent.UserVariable:
                        var uservariable = string.Empty;
                        // When testraw is on and the text so far is a raw command, the name stays
                        // unexpanded. Parser.IsRawCommand writes testraw through its out argument,
                        // so its value from here on comes from that call.
                        if (testraw && result.Length > 0 && Parser.IsRawCommand(result.ToString(), out testraw))
                        {
                            uservariable = variableTokens[i].Code;
                        }
                        else if (testraw && i == 0 && variableTokens.Count > 1 && variableTokens[i + 1].Code.StartsWith(" =", StringComparison.Ordinal))
                        {   // Disable userval expansion on lhs of =
                            // The variable that opens the token list and is followed by text
                            // starting with " =", as in "%x = 5", is kept as its name. testraw is
                            // turned off for the rest of this level.
                            uservariable = variableTokens[i].Code;
                            testraw = false;
                        }
                        else
                        {
                            // Otherwise the script's local variables are checked before the global
                            // ones. A name found in neither yields an empty value.
                            if (script.UserVariables.ContainsKey(variableTokens[i].Code))
                            {
                                uservariable = script.UserVariables[variableTokens[i].Code].Val;
                            }
                            else if (Scripting.GlobalVariables.ContainsKey(variableTokens[i].Code))
                            {
                                uservariable = Scripting.GlobalVariables[variableTokens[i].Code].Val;
                            }
                        }
                        // An empty variable counts as an empty value, so the trailing-space and
                        // leading-space trimming both apply to it.
                        nullToken = string.IsNullOrEmpty(uservariable);
                        if (inIdent)
                        {
                            parameters[parameters.Count - 1] = AppendText(uservariable, parameters[parameters.Count - 1], nullToken, IsLastToken(variableTokens, i), prevTokenWasPlus);
                        }
                        else
                        {
                            AppendText(uservariable, result, nullToken, IsLastToken(variableTokens, i), prevTokenWasPlus);
                        }
                        plusBeforeLastToken = prevTokenWasPlus;
                        prevTokenWasPlus = false;
                        break;

                    // Plain text and operator tokens are appended unchanged, apart from the space
                    // trimming.
                    default:
                        var token = variableTokens[i].Code;

                        // When the previous value was empty, one leading space of this text is
                        // dropped. For example, "$none text" with $none empty gives "text", not "
                        // text". A $+ two tokens back prevents the drop.
                        if (nullToken && !plusBeforeLastToken && token.Length > 0 && token.StartsWith(" ", StringComparison.Ordinal))
                        {   // Remove whitespace if value of next token is empty
                            token = token.Substring(1);
                        }
                        // A String token never counts as empty, so only empty operator or other
                        // non-String tokens start the trimming for the next token.
                        nullToken = variableTokens[i].TokenIdent != Parser.TokenIdent.String && string.IsNullOrEmpty(variableTokens[i].Code);
                        if (inIdent)
                        {   // Identifiers inside of identifiers
                            parameters[parameters.Count - 1] = AppendText(token, parameters[parameters.Count - 1], nullToken, IsLastToken(variableTokens, i), prevTokenWasPlus);
                        }
                        else
                        {
                            AppendText(token, result, nullToken, IsLastToken(variableTokens, i), prevTokenWasPlus);
                        }
                        plusBeforeLastToken = prevTokenWasPlus;
                        prevTokenWasPlus = false;

                        // Unlike the other halt checks, this one tolerates a null script.
                        if (script != null)
                        {
                            if (script.Error || script.Halt || script.FakeHalt) { return string.Empty; }
                        }
                        break;
                }
            }
            // A call left open at the end is reported against the line where it began, but the
            // text built so far is still returned.
            if (inIdent)
            {
                Scripting.ShowScriptError(script, "Missing \")\" at " + curIdent, pc);
            }
            return result.ToString();
        }

        /// <summary>
        /// Tokenises text in one pass. Plain characters collect in sb and are flushed through
        /// ParseUserVariables before any structural token. tLast is the tree node receiving tokens:
        /// "$f(" opens a Block node holding Function and BlockStart, and the matching ")" closes
        /// it. list is a flat stack of open-call (Function) and "(" (Block) markers, used to tell
        /// whether a comma or ')' belongs to a call. expression turns "!", " &amp;&amp; ", " || "
        /// and bare parentheses into operators, and calc does the same for bare parentheses.
        /// brackets runs Brackets.ParseBrackets first and disables the "[ [" and "] ]" handling.
        /// </summary>
        internal static List<StringToken> ParseIdentifiers(string text, bool expression = false, bool calc = false, Script script = null, int line = 0, bool brackets = false)
        {   // Called by multiple threads and functions
            if (brackets) { text = Brackets.ParseBrackets(text, script, line, false); }
            var list = new List<StringToken>();    // script tokens
            var sb = new StringBuilder(); // tokenizer
            // A synthetic root node. The method returns its children, never the root itself.
            var tRoot = new StringToken();
            tRoot.SubTokens = new List<StringToken>();
            tRoot.Parent = null;
            tRoot.Code = "root";
            var tLast = tRoot;

            // Several checks compare Peek results with '\x0', which these checks treat as a
            // position before the start or past the end of the text.
            var parser = new StringParser(text);
            while (!parser.EndOfText)
            {
                char c = parser.Peek(0); //current parser.Position identifier

                // A no-parse marker. Outside any call, the text up to the next marker is copied
                // into sb with the markers removed, so "$me" wrapped in markers stays plain text.
                // Inside a call, only the marker character itself is skipped.
                if (c == '\uF003') // remove noparse character
                {   
                    parser.MoveAhead(1);
                    if (IsInAnyIdentifier(list)) { continue; } // Strip char if parameter to identifier
                    int pp = parser.Position;
                    while (!parser.EndOfText && parser.Peek(0) != '\uF003') { parser.MoveAhead(1); }
                    // This steps over the closing marker. Extract then includes it, which is why
                    // markers are stripped from the extracted text.
                    parser.MoveAhead(1);
                    string tnp = parser.Extract(pp, parser.Position);
                    sb.Append(tnp.Replace('\uF003'.ToString(), string.Empty));
                    continue;
                }
                bool handled = false;
                switch (c)
                {
                    // A word made only of "[[" loses its first '[': that one is marked handled and
                    // not appended, while the second '[' follows a '[' and is kept. So "[["
                    // becomes "[", and "]]" becomes "]" the same way.
                    case '[':
                        if (!brackets)
                        {
                            if (parser.Peek(-1) == '\x0' || parser.Peek(-1) == ' ')
                            {
                                if (parser.Peek(1) == '[')
                                {
                                    if (parser.Peek(2) == '\x0') { handled = true; }
                                    else if (parser.Peek(2) == ' ') { handled = true; }
                                }
                            }
                        }
                        break;
                    case ']':
                        if (!brackets)
                        {
                            if (parser.Peek(-1) == '\x0' || parser.Peek(-1) == ' ')
                            {
                                if (parser.Peek(1) == ']')
                                {
                                    if (parser.Peek(2) == '\x0') { handled = true; }
                                    else if (parser.Peek(2) == ' ') { handled = true; }
                                }
                            }
                        }
                        break;
                    // In expression mode, a '!' at the start, after a space or after '(' and
                    // directly before '$' or '%' becomes a Not token. For example, "!$away" gives
                    // Not followed by the $away identifier.
                    case '!':
                        if (expression)
                        {
                            if (parser.Position == 0 || parser.Peek(-1) == ' ' || parser.Peek(-1) == '(')
                            {
                                if (parser.Peek(1) == '$' || parser.Peek(1) == '%')
                                {
                                    if (sb.Length > 0)
                                    {   // Handle user variables
                                        ParseUserVariables(sb.ToString(), tLast.SubTokens, calc);
                                        sb.Length = 0;
                                    }
                                    var token = new StringToken();
                                    token.TokenIdent = Parser.TokenIdent.Not;
                                    token.Code = "!";
                                    tLast.SubTokens.Add(token);
                                    handled = true;
                                    break;
                                }
                            }
                        }
                        break;
                    case ',':
                        // A comma separates arguments only when the innermost open marker is a
                        // call. Inside a nested "(" group, as in "$f(a (b,c))", it stays text.
                        if (list.Count > 0 && list[list.Count - 1].TokenIdent == Parser.TokenIdent.Function)
                        {   // Comma seperator
                            if (sb.Length > 0)
                            {   // Handle user variables
                                ParseUserVariables(sb.ToString(), tLast.SubTokens, calc);
                                sb.Length = 0;
                            }
                            var token = new StringToken();
                            token.TokenIdent = Parser.TokenIdent.Comma;
                            token.Code = ",";
                            tLast.SubTokens.Add(token);
                            handled = true;
                            break;
                        }
                        break;
                    // '$' starts an identifier at the start of text, after a space, right after a
                    // flushed token (sb empty), after a channel or chat prefix, or anywhere in
                    // calc mode. So "a$b" stays plain text.
                    case '$':
                        var cpfx = IsChannelPrefix(sb.ToString()); // Check for channel prefix ($#)
                        var chpfx = IsChatPrefix(sb.ToString(), parser, list);
                        if (parser.Position == 0 || parser.Peek(-1) == ' ' || sb.Length == 0 || cpfx || calc || chpfx)
                        {   // Identifier found      
                            int pos;
                            // The '#' or '=' prefix is already in sb. It is removed there and the
                            // start moves back one character, so the token's Code carries it, as
                            // in "#$chan", for ExecuteIdentifiers to peel.
                            if (cpfx | chpfx)
                            {
                                sb.Remove(sb.Length - 1, 1); // Line to remove char just read after it already entered into sb
                                pos = parser.Position - 1;
                            }
                            else
                            {
                                pos = parser.Position;
                            }
                            if (sb.Length > 0)
                            {   // Handle user variables
                                ParseUserVariables(sb.ToString(), tLast.SubTokens, calc);
                                sb.Length = 0;
                            }
                            var inIdent = IsInAnyIdentifier(list);
                            // Counts the "(" groups opened since the innermost call. Zero means a
                            // comma here separates that call's arguments.
                            int bracketcount = CountParenthese(list);
                            bool noComma = false;

                            // Steps past the '$', an optional no-parse marker, a second '$' of
                            // "$$" and a '~' of "$~". All of these stay inside the extracted Code,
                            // because extraction starts at pos.
                            parser.MoveAhead(1);
                            if (parser.Peek(0) == '\uF003') { parser.MoveAhead(1); }

                            // For a name starting with a digit, such as $1, a '(' does not end the
                            // name, so $1(x) is not read as a call.
                            if (char.IsDigit(parser.Peek(0))) { noComma = true; }
                            if (parser.Peek(0) == '$') { parser.MoveAhead(1); }
                            if (parser.Peek(0) == '~') { parser.MoveAhead(1); }    // No ref

                            // The $* token runs to the next space. Inside a call it stops at a
                            // top-level comma or at a ')' that closes more than it opened. In
                            // expression or calc mode it stops at either parenthesis.
                            if (parser.Peek(0) == '*')   //Called from loop
                            {
                                parser.MoveAhead(1);
                                while (!parser.EndOfText &&
                                       parser.Peek(0) != ' ')
                                {
                                    if (inIdent && bracketcount == 0 && parser.Peek(0) == ',') { break; }
                                    if (parser.Peek(0) == '(')
                                    {
                                        if (expression | calc) { break; }
                                        if (inIdent)
                                        {
                                            var blockToken = new StringToken();
                                            blockToken.TokenIdent = Parser.TokenIdent.Block;
                                            blockToken.Code = "(";
                                            list.Add(blockToken);
                                            bracketcount++;
                                        }
                                    }
                                    if (parser.Peek(0) == ')')
                                    {
                                        if (expression | calc || IsInFindFile(list)) { break; }
                                        if (inIdent)
                                        {
                                            bracketcount--;
                                            if (list.Count > 0) { RemovePopList(list, Parser.TokenIdent.Block); }
                                            if (bracketcount < 0) { break; }
                                        }
                                    }
                                    parser.MoveAhead(1);
                                }
                                var token = new StringToken();
                                token.TokenIdent = Parser.TokenIdent.Identifier;
                                token.Code = parser.Extract(pos, parser.Position).Replace('\uF003'.ToString(), string.Empty);
                                tLast.SubTokens.Add(token);
                                // Steps back one, because the MoveAhead at the end of the outer
                                // loop moves forward again onto the character that ended the name.
                                parser.MoveAhead(-1);
                                handled = true;
                                break;
                            }

                            // Inside a call, "$!" directly followed by ',', '(' or ')' is not
                            // treated as an eval token.
                            var noBrackets = inIdent && ((parser.Peek(1) == ',' || parser.Peek(1) == ')' || parser.Peek(1) == '('));
                            // "$!name" becomes an EvalString token, scanned with the same stop
                            // rules as $*.
                            if (parser.Peek(0) == '!' && parser.Peek(1) != ' ' && parser.Peek(1) != '\x0' && !noBrackets)
                            {   // Eval token
                                parser.MoveAhead(1);
                                while (!parser.EndOfText &&
                                       parser.Peek(0) != ' ')
                                {
                                    if (inIdent && bracketcount == 0 && parser.Peek(0) == ',') { break; }
                                    if (parser.Peek(0) == '(')
                                    {
                                        if (expression | calc) { break; }
                                        if (inIdent)
                                        {
                                            var blockToken = new StringToken();
                                            blockToken.TokenIdent = Parser.TokenIdent.Block;
                                            blockToken.Code = "(";
                                            list.Add(blockToken);
                                            bracketcount++;
                                        }
                                    }
                                    if (parser.Peek(0) == ')')
                                    {
                                        if (expression | calc || IsInFindFile(list)) { break; }
                                        if (inIdent)
                                        {
                                            bracketcount--;
                                            if (list.Count > 0) { RemovePopList(list, Parser.TokenIdent.Block); }
                                            if (bracketcount < 0) { break; }
                                        }
                                    }
                                    parser.MoveAhead(1);
                                }
                                var token = new StringToken();
                                token.TokenIdent = Parser.TokenIdent.EvalString;
                                token.Code = parser.Extract(pos, parser.Position).Replace('\uF003'.ToString(), string.Empty);
                                tLast.SubTokens.Add(token);
                                parser.MoveAhead(-1);
                                handled = true;
                                break;
                            }

                            // "$+" not followed by '(' is the join operator, handled after the
                            // name scan.
                            var noAdd = parser.Peek(0) == '+' && parser.Peek(1) != '(';

                            if (parser.Peek(0) == '?')  //Support for hardcoded 'byref' last arg
                            {
                                parser.MoveAhead(1);
                                // Unless "?(" follows, the name is scanned in parts: a run of '!',
                                // '*' and digits, an optional '=', text up to a space or double
                                // quote, then a quoted part that may contain spaces. For example,
                                // "$?="enter a value"" becomes one Identifier token.
                                if (!Strings.Compare(parser.Peek(parser.Position, 2), "?(", false))
                                {
                                    while (!parser.EndOfText && ((parser.Peek(0) == '!') || (parser.Peek(0) == '*') || (char.IsDigit(parser.Peek(0)))))
                                    {   //For arrays
                                        parser.MoveAhead(1);
                                    }
                                    if (parser.Peek(0) == '=') { parser.MoveAhead(1); }     //Support for hardcoded 'matchcase'
                                    while (!parser.EndOfText && (parser.Peek(0) != '"' && parser.Peek(0) != ' '))
                                    {   //Will get identifiers properly now
                                        if (inIdent && bracketcount == 0 && parser.Peek(0) == ',') { break; }  //Support for 'byref' identifiers
                                        if (parser.Peek(0) == '(')
                                        {
                                            if (expression | calc) { break; }
                                            if (inIdent)
                                            {
                                                var blockToken = new StringToken();
                                                blockToken.TokenIdent = Parser.TokenIdent.Block;
                                                blockToken.Code = "(";
                                                list.Add(blockToken);
                                                bracketcount++;
                                            }
                                        }
                                        if (parser.Peek(0) == ')')
                                        {
                                            if (expression | calc || IsInFindFile(list)) { break; }
                                            if (inIdent)
                                            {
                                                if (list.Count > 0) { RemovePopList(list, Parser.TokenIdent.Block); }
                                                bracketcount--;
                                                if (bracketcount < 0) { break; }
                                            }
                                        }
                                        parser.MoveAhead(1);
                                    }
                                    //Is quoted string
                                    if (parser.Peek(0) == '"')
                                    {
                                        // Inside the quotes, only calc mode stops at a
                                        // parenthesis. A top-level comma in a call still ends the
                                        // token.
                                        parser.MoveAhead(1);
                                        while (!parser.EndOfText && parser.Peek(0) != '"')
                                        {
                                            if (inIdent && bracketcount == 0 && parser.Peek(0) == ',') { break; }
                                            if (parser.Peek(0) == '(')
                                            {
                                                if (calc) { break; }
                                                if (inIdent)
                                                {
                                                    var blockToken = new StringToken();
                                                    blockToken.TokenIdent = Parser.TokenIdent.Block;
                                                    blockToken.Code = "(";
                                                    list.Add(blockToken);
                                                    bracketcount++;
                                                }
                                            }
                                            if (parser.Peek(0) == ')')
                                            {
                                                if (calc || IsInFindFile(list)) { break; }
                                                if (inIdent)
                                                {
                                                    if (list.Count > 0) { RemovePopList(list, Parser.TokenIdent.Block); }
                                                    bracketcount--;
                                                    if (bracketcount < 0) { break; }
                                                }
                                            }
                                            parser.MoveAhead(1);
                                        }
                                    }
                                    // When the closing quote was reached, scanning continues past
                                    // it to the next space, so the closing quote is part of the
                                    // token.
                                    if (parser.Peek(0) == '"')
                                    {
                                        while (!parser.EndOfText && parser.Peek(0) != ' ')
                                        {
                                            if (inIdent && bracketcount == 0 && parser.Peek(0) == ',') { break; }
                                            if (parser.Peek(0) == '(')
                                            {
                                                if (expression | calc) { break; }
                                                if (inIdent)
                                                {
                                                    var blockToken = new StringToken();
                                                    blockToken.TokenIdent = Parser.TokenIdent.Block;
                                                    blockToken.Code = "(";
                                                    list.Add(blockToken);
                                                    bracketcount++;
                                                }
                                            }
                                            if (parser.Peek(0) == ')')
                                            {
                                                if (expression | calc || IsInFindFile(list)) { break; }
                                                if (inIdent)
                                                {
                                                    if (list.Count > 0) { RemovePopList(list, Parser.TokenIdent.Block); }
                                                    bracketcount--;
                                                    if (bracketcount < 0) { break; }
                                                } 
                                            }
                                            parser.MoveAhead(1);
                                        }
                                    }

                                    var token2 = new StringToken();
                                    token2.TokenIdent = Parser.TokenIdent.Identifier;
                                    token2.Code = parser.Extract(pos, parser.Position).Replace('\uF003'.ToString(), string.Empty);
                                    tLast.SubTokens.Add(token2);
                                    parser.MoveAhead(-1);
                                    handled = true;
                                    break;
                                }
                            }
                        
                            // The general name scan. It stops at a space, at a top-level comma
                            // inside a call, at a '(' that starts a call, or at a ')' that ends
                            // the enclosing group. A ')' that closes a '(' seen inside the name
                            // pops that marker and continues.
                            while (!parser.EndOfText &&
                                   parser.Peek(0) != ' ')
                            {
                                if (inIdent && bracketcount == 0 && parser.Peek(0) == ',') { break; }
                                if (parser.Peek(0) == '(')
                                {
                                    // Because && binds more loosely than |, this reads as: not a
                                    // digit name, and either not $+ or in expression or calc mode.
                                    // For example, "$f(" stops here so the call can open, while
                                    // "$1(" does not.
                                    if (!noComma && !noAdd | expression | calc) { break; }   // Join idents
                                    if (inIdent)
                                    {
                                        var blockToken = new StringToken();
                                        blockToken.TokenIdent = Parser.TokenIdent.Block;
                                        blockToken.Code = "(";
                                        list.Add(blockToken);
                                        bracketcount++;
                                    }
                                }
                                if (parser.Peek(0) == ')')
                                {
                                    if (expression | calc || IsInFindFile(list)) { break; } // Find file uses brackets in (<path>) format
                                    if (inIdent)
                                    {
                                        if (list.Count > 0) { RemovePopList(list, Parser.TokenIdent.Block); }
                                        bracketcount--;
                                        if (bracketcount < 0) { break; }
                                    }
                                }
                                parser.MoveAhead(1);
                            }

                            var ident = parser.Extract(pos, parser.Position).Replace('\uF003'.ToString(), string.Empty);
                            // A name directly followed by '(' opens a call: a new Block node with
                            // Function and BlockStart children becomes tLast. A Function marker is
                            // pushed onto list, and the '(' itself is consumed by the loop's final
                            // MoveAhead.
                            if (parser.Peek(0) == '(')
                            {
                                tLast = new StringToken() { Parent = tLast, TokenIdent = Parser.TokenIdent.Block, Code = "()", SubTokens = new List<StringToken>() };
                                tLast.Parent.SubTokens.Add(tLast);
                                var function = new StringToken();
                                function.TokenIdent = Parser.TokenIdent.Function;
                                function.Code = ident;
                                tLast.SubTokens.Add(function);
                                var bs = new StringToken();
                                bs.TokenIdent = Parser.TokenIdent.BlockStart;
                                bs.Code = "(";
                                tLast.SubTokens.Add(bs);
                                var identifier = new StringToken();
                                identifier.TokenIdent = Parser.TokenIdent.Function;
                                identifier.Code = ident;
                                list.Add(identifier);
                                handled = true;
                                break;
                            }
                            // A lone "$" or "$~" is not an identifier and is kept as text, as in
                            // "cost $ 5".
                            if (Strings.Compare(ident, "$", false))
                            {
                                sb.Append("$");
                                parser.MoveAhead(-1);
                                handled = true;
                                break;
                            }
                            if (Strings.Compare(ident, "$~", false))
                            {
                                sb.Append("$~");
                                parser.MoveAhead(-1);
                                handled = true;
                                break;
                            }
                            // For the join operator, one trailing space is removed from the
                            // previous String token, or that token is dropped if it is just " ".
                            // Following spaces are skipped too, so "a $+ b" yields the tokens "a",
                            // "$+", "b".
                            if (noAdd)
                            {
                                ident = "$+";
                                if (tLast.SubTokens.Count > 0 && tLast.SubTokens[tLast.SubTokens.Count - 1].TokenIdent == Parser.TokenIdent.String && tLast.SubTokens[tLast.SubTokens.Count - 1].Code.EndsWith(" ", StringComparison.Ordinal))
                                {
                                    if (Strings.Compare(tLast.SubTokens[tLast.SubTokens.Count - 1].Code, " ", false))
                                    {   // Remove whitespace string token
                                        tLast.SubTokens.RemoveAt(tLast.SubTokens.Count - 1);
                                    }
                                    else
                                    {
                                        tLast.SubTokens[tLast.SubTokens.Count - 1].Code = tLast.SubTokens[tLast.SubTokens.Count - 1].Code.Remove(tLast.SubTokens[tLast.SubTokens.Count - 1].Code.Length - 1, 1);
                                    }
                                }
                                while (parser.Peek(0) == ' ') { parser.MoveAhead(1); }  // Strip forward whitespaces, otherwise identifiers containing " + " will result in extra whitespace in output
                            }
                            var token3 = new StringToken();
                            token3.TokenIdent = Parser.TokenIdent.Identifier;
                            token3.Code = ident;
                            tLast.SubTokens.Add(token3);
                            parser.MoveAhead(-1);
                            handled = true;
                            break;
                        }
                        break;
                    // Every '(' not consumed above pushes a Block marker, so a later ')' pops the
                    // right entry. Inside a call the character itself still goes into sb as text.
                    case '(':
                        var tokenx = new StringToken();
                        tokenx.TokenIdent = Parser.TokenIdent.Block;
                        tokenx.Code = "(";
                        list.Add(tokenx);

                        // Since && binds more loosely than |, this is (expression or calc) and not
                        // in a call. Only then does a bare '(' open its own group node in the
                        // tree.
                        if (expression | calc && !IsInAnyIdentifier(list))
                        {
                            if (sb.Length > 0)
                            {   // Handle user variables
                                ParseUserVariables(sb.ToString(), tLast.SubTokens, calc);
                                sb.Length = 0;
                            }
                            tLast = new StringToken() { Parent = tLast, TokenIdent = Parser.TokenIdent.Block, Code = "(", SubTokens = new List<StringToken>() };
                            tLast.Parent.SubTokens.Add(tLast);
                            var token = new StringToken();
                            token.TokenIdent = Parser.TokenIdent.BlockStart;
                            token.Code = "(";
                            tLast.SubTokens.Add(token);
                            handled = true;
                            break;
                        }
                        break;
                    case ')':
                        // A ')' whose innermost marker is a call closes that call with BlockEnd.
                        if (list.Count > 0 && list[list.Count - 1].TokenIdent == Parser.TokenIdent.Function)
                        {   // Found end of identifier
                            if (sb.Length > 0)
                            {   // Handle user variables
                                ParseUserVariables(sb.ToString(), tLast.SubTokens, calc);
                                sb.Length = 0;
                            }
                            var token = new StringToken();
                            token.TokenIdent = Parser.TokenIdent.BlockEnd;
                            token.Code = ")";
                            tLast.SubTokens.Add(token);
                            var wasInIdent = list.Count > 0 && list[list.Count - 1].TokenIdent == Parser.TokenIdent.Function && IsInIdentifier(tLast.SubTokens); // Find nested idents ($numeric($community(.member_count)))
                            bool metaa = false;
                            // Text directly after the ')' that starts with '.' is read up to a
                            // space as a Property token, including the dot. For example,
                            // "$f(1).bar" gives ".bar". Inside a nested call it also stops at ')'
                            // or ','.
                            if (parser.Peek(1) == '.') // Check for $identifier.META
                            {
                                metaa = true;
                                parser.MoveAhead(1);
                                int pos = parser.Position;
                                parser.MoveAhead(1);

                                while (!parser.EndOfText && parser.Peek(0) != ' ')
                                {
                                    if (wasInIdent && (parser.Peek(0) == ')' || parser.Peek(0) == ',')) { break; } // Avoid dropping token.. $numeric($community(.member_count))
                                    parser.MoveAhead(1);
                                }
                                var tokenm = new StringToken();
                                tokenm.TokenIdent = Parser.TokenIdent.Property;
                                tokenm.Code = parser.Extract(pos, parser.Position);
                                tLast.SubTokens.Add(tokenm);
                                parser.MoveAhead(-1);
                            }
                            // The tree and the marker list are both popped, so later tokens go to
                            // the enclosing level.
                            if (tLast.Parent != null)
                            {
                                tLast = tLast.Parent;
                            }
                            list.RemoveAt(list.Count - 1);
                            wasInIdent = list.Count > 0 && list[list.Count - 1].TokenIdent == Parser.TokenIdent.Function && IsInIdentifier(tLast.SubTokens); // Find nested idents ($numeric($community(.member_count)))
                            var inIdent = IsInAnyIdentifier(list);
                            // Inside calc-like calls, in calc mode, or after a property, nothing
                            // more is skipped.
                            if (calc || metaa || IsInCalc(list))
                            {
                                handled = true;
                                break;
                            }

                            // Otherwise the characters stuck to the ')' are passed over without
                            // being added to sb. The skip runs to the next space, or to a ')' or
                            // ',' while still nested or in expression mode.
                            parser.MoveAhead(1);
                            while (!parser.EndOfText && parser.Peek(0) != ' ')   //Identifier param logic stopping drop off char
                            {
                                if (expression | inIdent | wasInIdent && (parser.Peek(0) == ')' || parser.Peek(0) == ',')) { break; } // Avoid dropping token.. $numeric($community(.member_count))
                                parser.MoveAhead(1);
                            }
                            parser.MoveAhead(-1);
                            handled = true;
                            break;
                        }
                        // A ')' that does not close a call pops the latest marker, normally the
                        // Block pushed by its '('.
                        if (list.Count > 0) { list.RemoveAt(list.Count - 1); }

                        // In expression or calc mode outside a call, the group is closed in the
                        // tree and tLast moves back to its parent, unless it is already at the
                        // root.
                        if (expression | calc && !IsInAnyIdentifier(list))
                        {
                            if (sb.Length > 0)
                            {   // Handle user variables
                                ParseUserVariables(sb.ToString(), tLast.SubTokens, calc);
                                sb.Length = 0;
                            }
                            var token = new StringToken();
                            token.TokenIdent = Parser.TokenIdent.BlockEnd;
                            token.Code = ")";
                            tLast.SubTokens.Add(token);
                            handled = true;
                            if (tLast.Parent == null) { break; }
                            tLast = tLast.Parent;
                            break;
                        }
                        break;
                    case '&':
                        // " && " is recognised only with a space on each side. Pending text is
                        // flushed with trailing spaces trimmed, and text made only of spaces is
                        // discarded.
                        if (expression && parser.Peek(parser.Position - 1, 4) == " && ")
                        {
                            // Together with the loop's own step this consumes "&& ". The leading
                            // space was already in sb and has been trimmed.
                            parser.MoveAhead(2);
                            if (sb.ToString().Trim(' ').Length > 0)
                            {
                                ParseUserVariables(sb.ToString().TrimEnd(' '), tLast.SubTokens, calc);
                            }
                            sb.Length = 0;
                            var token2 = new StringToken();
                            token2.TokenIdent = Parser.TokenIdent.And;
                            token2.Code = " && ";
                            tLast.SubTokens.Add(token2);
                            handled = true;
                            break;
                        }
                        break;
                    // " || " is handled the same way as " && ", producing an Or token.
                    case '|':
                        if (expression && parser.Peek(parser.Position - 1, 4) == " || ")
                        {
                            parser.MoveAhead(2);
                            if (sb.ToString().Trim(' ').Length > 0)
                            {
                                ParseUserVariables(sb.ToString().TrimEnd(' '), tLast.SubTokens, calc);
                            }
                            sb.Length = 0;
                            var token2 = new StringToken();
                            token2.TokenIdent = Parser.TokenIdent.Or;
                            token2.Code = " || ";
                            tLast.SubTokens.Add(token2);
                            handled = true;
                            break;
                        }
                        break;
                }
                // Any character not turned into a token is kept as plain text.
                if (!handled && !parser.EndOfText) { sb.Append(parser.Peek(0)); }
                parser.MoveAhead(1);
            }
            // Clean up any leftovers
            if (sb.Length > 0)
            {   // Handle user variables
                // Flushes whatever text remains after the last structural token.
                ParseUserVariables(sb.ToString(), tLast.SubTokens, calc);
                sb.Length = 0;
            }
            CleanWhiteSpaces(tRoot.SubTokens, expression);
            return tRoot.SubTokens;
        }

        private static void Print(StringToken token, string level)
        {
            if (token.SubTokens != null)
            {
                for (int i = 0; i < token.SubTokens.Count; i++)
                {
                    Print(token.SubTokens[i], level + "-----");
                }
            }
        }

        /// <summary>
        /// Removes only the most recent entry of the given kind, searching from the end of the
        /// list. Nothing changes if there is none.
        /// </summary>
        private static void RemovePopList(IList<StringToken> list, Parser.TokenIdent tokenIdent)
        {
            for (int i = list.Count - 1; i > -1; i--)
            {
                if (list[i].TokenIdent == tokenIdent)
                {
                    list.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// True when any call is open at any depth, not only the innermost.
        /// </summary>
        private static bool IsInAnyIdentifier(IList<StringToken> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].TokenIdent == Parser.TokenIdent.Function) { return true; }
            }
            return false;
        }

        /// <summary>
        /// True when any open call, at any depth, is $calc, $calcint, $findfile or $finddir,
        /// compared case-insensitively.
        /// </summary>
        private static bool IsInCalc(IList<StringToken> list)
        {
            // Calc like this : $calc(11/2/(5+10)+2
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].TokenIdent == Parser.TokenIdent.Function)
                {
                    if (Strings.Compare(list[i].Code, "$calc", true) ||
                        Strings.Compare(list[i].Code, "$calcint", true) ||
                        Strings.Compare(list[i].Code, "$findfile", true) ||
                        Strings.Compare(list[i].Code, "$finddir", true))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the same four names as IsInCalc. It is consulted where a ')' may end an
        /// identifier name.
        /// </summary>
        private static bool IsInFindFile(IList<StringToken> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].TokenIdent == Parser.TokenIdent.Function)
                {
                    if (Strings.Compare(list[i].Code, "$calc", true) ||
                        Strings.Compare(list[i].Code, "$calcint", true) ||
                        Strings.Compare(list[i].Code, "$findfile", true) ||
                        Strings.Compare(list[i].Code, "$finddir", true))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool IsInIifOrCalc(IList<StringToken> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].TokenIdent == Parser.TokenIdent.Function)
                {
                    if (Strings.Compare(list[i].Code, "$iif", true) ||
                        Strings.Compare(list[i].Code, "$calc", true) ||
                        Strings.Compare(list[i].Code, "$calcint", true))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when the pending text is exactly "#" or ends with " #", so "join #" qualifies and
        /// "a#" does not.
        /// </summary>
        private static bool IsChannelPrefix(string text)
        {
            if (text.Length == 1 && text[0] == '#') { return true; }
            if (text.Length > 1 && text[text.Length - 1] == '#' && text[text.Length - 2] == ' ') { return true; }
            return false;
        }

        /// <summary>
        /// True for a pending "=" or text ending " =" when "$nick" follows, compared
        /// case-insensitively. The character after "$nick" must be a space or the end of text, or,
        /// inside a call, a ',' or ')'. So "=$nick" matches and "=$nickname" does not.
        /// </summary>
        private static bool IsChatPrefix(string text, StringParser stringparser, List<StringToken> tokens)
        {
            if (text.Length == 1 && text[0] == '=' || text.Length > 1 && text[text.Length - 1] == '=' && text[text.Length - 2] == ' ')
            {
                int pos = stringparser.Position;
                if (Strings.Compare(stringparser.Peek(pos, 5), "$nick", true))
                {
                    var peek = stringparser.Peek(pos + 5, 1);
                    if (peek == " " || peek == string.Empty)
                    {
                        return true;
                    }
                    else if (IsInAnyIdentifier(tokens))
                    {   // Inside identifier, is for logic stopping drop off char
                        if (peek == "," || peek == ")")
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when a tree node's children begin with a Function token, meaning the node is a call
        /// block.
        /// </summary>
        private static bool IsInIdentifier(IList<StringToken> list)
        {
            return list.Count > 0 && list[0].TokenIdent == Parser.TokenIdent.Function;
        }

        /// <summary>
        /// Trims spaces at call and group edges, recursing into every Block. Inside a call, or
        /// anywhere in expression mode, it strips leading spaces after "(" and trailing spaces
        /// before ")". Inside a call it also strips spaces on both sides of a comma. For example,
        /// "$f( a , b )" ends with arguments "a" and "b".
        /// </summary>
        private static void CleanWhiteSpaces(IList<StringToken> list, bool expression)
        {
            if (list == null) { return; }
            bool inIdent = false;

            for (int i = 0; i < list.Count; i++)
            {
                switch (list[i].TokenIdent)
                {
                    // Each recursion has its own inIdent, so a nested node's state does not leak
                    // into its parent.
                    case Parser.TokenIdent.Block:
                        CleanWhiteSpaces(list[i].SubTokens, expression);
                        break;

                    case Parser.TokenIdent.Function:
                        inIdent = true;
                        break;

                    case Parser.TokenIdent.BlockStart:
                        if (!(expression | inIdent)) { break; }
                        if (i + 1 >= list.Count) { break; }

                        var tokenn = list[i + 1];
                        if (tokenn.TokenIdent != Parser.TokenIdent.String) { break; }
                        if (tokenn.Code.Length <= 0) { break; }
                        if (tokenn.Code[0] != ' ') { break; }
                        var txtn = list[i + 1].Code.TrimStart(' ');
                        tokenn.Code = txtn;
                        list[i + 1] = tokenn;
                        break;

                    case Parser.TokenIdent.Comma:
                        if (!inIdent) { break; }
                        if (i > 0)
                        {
                            var token1 = list[i - 1];
                            if (token1.TokenIdent == Parser.TokenIdent.String)
                            {
                                if (token1.Code.Length > 0)
                                {
                                    if (token1.Code[token1.Code.Length - 1] == ' ')
                                    {
                                        var txt = token1.Code.TrimEnd(' ');
                                        token1.Code = txt;
                                        list[i - 1] = token1;
                                    }
                                }
                            }
                        }
                        if (i + 1 >= list.Count) { break; }
                        var token2 = list[i + 1];
                        if (token2.TokenIdent != Parser.TokenIdent.String) { break; }
                        if (token2.Code.Length <= 0) { break; }
                        if (token2.Code[0] != ' ') { break; }
                        var txt2 = token2.Code.TrimStart(' ');
                        token2.Code = txt2;
                        list[i + 1] = token2;
                        break;

                    case Parser.TokenIdent.BlockEnd:
                        if (expression | inIdent)
                        {
                            if (i > 0)
                            {
                                var token1 = list[i - 1];
                                if (token1.TokenIdent == Parser.TokenIdent.String)
                                {
                                    if (token1.Code.Length > 0)
                                    {
                                        if (token1.Code[token1.Code.Length - 1] == ' ')
                                        {
                                            var txt = token1.Code.TrimEnd(' ');
                                            token1.TokenIdent = Parser.TokenIdent.String;
                                            token1.Code = txt;
                                            list[i - 1] = token1;
                                        }
                                    }
                                }
                            }
                        }
                        // Text after the call's closing parenthesis is outside the call, so comma
                        // trimming stops.
                        inIdent = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Splits plain text into tokens. A %name that runs to the next space becomes a
        /// UserVariable, a lone '#' becomes the $chan identifier, and everything else stays String.
        /// For example, "hi %nick #" gives "hi ", %nick, " " and $chan.
        /// </summary>
        private static void ParseUserVariables(string text, ICollection<StringToken> tokens, bool calc)
        {
            StringToken token;

            var sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                switch (text[i])
                {
                    case '#':
                        // '#' counts only as a whole word: at a word start, and followed by a
                        // space or the end of text. So "#chan" stays text.
                        if ((i - 1 > -1 && text[i - 1] == ' ') || sb.Length == 0 || i == 0)
                        {
                            if (i == text.Length - 1 || (i + 1 < text.Length && text[i + 1] == ' '))
                            {
                                if (sb.Length > 0)
                                {
                                    token = new StringToken();
                                    token.TokenIdent = Parser.TokenIdent.String;
                                    token.Code = sb.ToString();
                                    tokens.Add(token);
                                    sb.Length = 0;
                                }

                                token = new StringToken();
                                token.TokenIdent = Parser.TokenIdent.Identifier;
                                token.Code = "$chan";
                                tokens.Add(token);
                                continue;
                            }
                        }
                        break;
                    case '%':
                        // '%' must start a word unless in calc mode, where "5*%x" also yields a
                        // variable. A lone "%" stays text, because the name would be empty.
                        if (calc || i == 0 || text[i - 1] == ' ' || sb.Length == 0)
                        {
                            int j = i + 1;
                            while (j < text.Length && text[j] != ' ') { j++; }
                            if (i + 1 < j)
                            {   // Found user variable
                                if (sb.Length > 0)
                                {
                                    token = new StringToken();
                                    token.TokenIdent = Parser.TokenIdent.String;
                                    token.Code = sb.ToString();
                                    tokens.Add(token);
                                    sb.Length = 0;
                                }

                                token = new StringToken();
                                token.TokenIdent = Parser.TokenIdent.UserVariable;
                                token.Code = text.Substring(i, j - i);
                                tokens.Add(token);
                                // i is placed on the last character of the name, so the loop's
                                // increment lands on the space after it.
                                j--;
                                i = j;
                                continue;
                            }
                        }
                        break;
                }
                sb.Append(text[i]);
            }
            // Cleanup
            if (sb.Length <= 0) { return; }

            token = new StringToken();
            token.TokenIdent = Parser.TokenIdent.String;
            token.Code = sb.ToString();
            tokens.Add(token);
            sb.Length = 0;
        }

        /// <summary>
        /// Counts the "(" markers pushed since the innermost call. The search stops at that call's
        /// Function marker.
        /// </summary>
        private static int CountParenthese(IList<StringToken> list)
        {
            int bc = 0;
            for (int i = list.Count - 1; i > -1; i--)
            {
                if (list[i].TokenIdent == Parser.TokenIdent.Function) { break; }
                if (list[i].TokenIdent == Parser.TokenIdent.Block) { bc++; }
            }
            return bc;
        }

        // String character appender with null token checks
        private static void AppendText(string text, StringBuilder stringBuilder, bool nullToken, bool last, bool prevTokenWasPlus)
        {
            // When an empty value is the last in its argument or output, one trailing space
            // already written is removed, unless the previous token was $+. For example, "hello "
            // followed by an empty final $x gives "hello".
            if (!prevTokenWasPlus && nullToken && last && stringBuilder.Length > 0 && stringBuilder[stringBuilder.Length - 1] == ' ')
            {   // Strip whitespace if last token is empty
                stringBuilder.Length--;
            }
            stringBuilder.Append(text);
        }

        // String character appender, used when processing parameters
        private static string AppendText(string text, string oldText, bool nullToken, bool last, bool prevTokenWasPlus)
        {
            // Same rule for argument strings. In that case the shortened old text is returned
            // without the new text.
            if (!prevTokenWasPlus && nullToken && last && oldText.Length > 0 && oldText[oldText.Length - 1] == ' ')
            {   // Strip whitespace if last token is empty
                return oldText.Substring(0, oldText.Length - 1);
            }
            return oldText + text;
        }

        /// <summary>
        /// True at the end of the list, or when the next token is a BlockEnd or Comma, that is, at
        /// the end of an argument.
        /// </summary>
        private static bool IsLastToken(IList<StringToken> variableTokens, int index)
        {
            return index + 1 > variableTokens.Count - 1 || (variableTokens[index + 1].TokenIdent == Parser.TokenIdent.BlockEnd || variableTokens[index + 1].TokenIdent == Parser.TokenIdent.Comma);
        }

        /// <summary>
        /// Turns tokens back into source-like text for raw arguments. A token with children
        /// contributes only its children, so a call block rebuilds as Function, "(", arguments and
        /// ")". For example, a "$f(a,b)" block becomes "$f(a,b)". The $+ join gets its spaces back.
        /// </summary>
        internal static string Combine(IList<StringToken> variableTokens)
        {
            var subresult = new StringBuilder();
            for (var jj = 0; jj < variableTokens.Count; jj++)
            {
                if (variableTokens[jj].SubTokens != null)
                {
                    subresult.Append(Combine(variableTokens[jj].SubTokens));
                }
                else if (variableTokens[jj].TokenIdent == Parser.TokenIdent.Identifier &&
                         Strings.Compare(variableTokens[jj].Code, "$+", false))
                {
                    subresult.Append(" $+ ");
                }
                else
                {
                    subresult.Append(variableTokens[jj].Code);
                }
            }
            return subresult.ToString();
        }
    }
}
