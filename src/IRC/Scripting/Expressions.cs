/*
 * Evaluates the condition of a script /if or /while line and returns whether it holds.
 * LoopExpression walks the parsed tokens left to right. It splits them into segments at And/Or
 * tokens, recurses into nested blocks, and hands each plain segment to PrepareExpression.
 * PrepareExpression resolves identifiers, variables and function blocks to text, finds the first
 * operator among the resulting pieces and splits the text into a left and right operand for
 * ExecuteExpression; with no operator it tests the text as one true/false value. Each evaluated
 * segment overwrites the script variables $v1, $v2, $ifmatch and $ifmatch2, and LoopExpression
 * checks script.Error after each segment it evaluates at an And or Or.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.IRC.Scripting
{
    /// <summary>
    /// Holds no static fields; results depend only on the tokens passed in, the Script (whose
    /// Variables are written) and the server, channel, auto-user, ignore and notify data read by
    /// the operators.
    /// </summary>
    internal static class Expressions
    {
        /// <summary>
        /// Records which logical operator came before the current segment. LoopExpression uses it
        /// to decide whether a nested block or the last segment still needs evaluating: after And
        /// only while the result so far is true, after Or only while it is false.
        /// </summary>
        private enum State
        {
            None,
            And,
            Or
        }

        /// <summary>
        /// One resolved piece of a condition: the text left after identifiers and blocks were
        /// executed, plus the kind of token it came from. String pieces are later split on spaces
        /// to look for operators and counted by their spaces; every other kind is one indivisible
        /// value, even if its text contains spaces.
        /// </summary>
        internal struct OperatorToken
        {
            internal string Text;
            internal Parser.TokenIdent TokenIdent;
        }

        /// <summary>
        /// Evaluates a token list as a chain of segments joined by And/Or, strictly left to right
        /// with no precedence between the two. Tokens collect in filter until an operator arrives,
        /// then the segment is evaluated and the method returns as soon as the answer is fixed.
        /// state holds the latest segment result. filterFirstSet is true when that result came from
        /// a nested block rather than from filter, so the next operator must not evaluate filter
        /// again.
        /// </summary>
        internal static bool LoopExpression(Script script, IList<StringToken> list, int line, bool isIf)
        {
            // Both start true, so a list with no evaluable segment, including an empty list,
            // returns true.
            var state = true;
            var returnValue = true;
            var filterState = State.None;
            var filterFirstSet = false;
            var blockStart = false;
            // firstToken is handed to PrepareExpression as its setvariable argument and becomes
            // false after the first And is evaluated.
            var firstToken = true;
            var filter = new List<StringToken>();

            for (var i = 0; i < list.Count; i++)
            {
                var stringToken = list[i];
                switch (stringToken.TokenIdent)
                {
                    case Parser.TokenIdent.Block:
                        // A block whose first sub-token is a Function is a function call. It is
                        // kept as one value of the current segment, and PrepareExpression executes
                        // it later, instead of being evaluated here as a nested condition.
                        if (stringToken.SubTokens.Count > 0 && stringToken.SubTokens[0].TokenIdent == Parser.TokenIdent.Function)
                        {
                            filter.Add(stringToken);
                            // Clearing filterFirstSet marks that filter now holds something the
                            // next And/Or, or the end of the loop, must evaluate.
                            filterFirstSet = false;
                        }
                        else if (stringToken.SubTokens.Count == 1 && stringToken.SubTokens[0].TokenIdent == Parser.TokenIdent.BlockStart)
                        {
                            // A block containing nothing but a BlockStart is not evaluated; it is
                            // passed on as a literal "(" string token in the segment text.
                            var bs = new StringToken { Code = "(", TokenIdent = Parser.TokenIdent.String };
                            filter.Add(bs);                            
                        }
                        else
                        {
                            // Any other block is a nested condition, evaluated recursively only
                            // when its value can still matter: with no operator before it, after
                            // an And while the result so far is true, or after an Or while it is
                            // false. Otherwise state keeps the earlier result.
                            if (filterState == State.None || filterState == State.And && state || filterState == State.Or && !state)
                            {
                                returnValue = LoopExpression(script, stringToken.SubTokens, line, isIf);
                                state = returnValue;
                            }
                            // Tokens collected before the nested block are discarded.
                            // filterFirstSet tells the next And/Or and the end of the loop that
                            // this segment's value is already in state.
                            filter.Clear();
                            filterFirstSet = true;
                        }
                        break;
                    case Parser.TokenIdent.String:
                    case Parser.TokenIdent.EvalString:
                    case Parser.TokenIdent.Identifier:
                    case Parser.TokenIdent.UserVariable:
                        // Plain values are only collected. Unlike Not and Function, they leave
                        // filterFirstSet as it is, so values that follow a nested block in the
                        // same segment are not evaluated on their own.
                        filter.Add(stringToken);
                        break;
                    // Not and Function tokens begin a segment that must be evaluated, so they
                    // clear filterFirstSet as well as joining filter.
                    case Parser.TokenIdent.Not:
                        filter.Add(stringToken);
                        filterFirstSet = false;
                        break;
                    case Parser.TokenIdent.Function:
                        filter.Add(stringToken);                        
                        filterFirstSet = false;
                        break;
                    case Parser.TokenIdent.And:
                        // The segment is evaluated only if its value did not already come from a
                        // nested block; its result becomes state.
                        if (!filterFirstSet)
                        {
                            returnValue = PrepareExpression(script, line, filter, firstToken, isIf);
                            state = returnValue;
                            firstToken = false;
                            // A script error raised during evaluation ends the whole condition
                            // with false.
                            if (script.Error)
                            {
                                return false;
                            }
                        }
                        // And short-circuits: a false result so far ends the whole condition as
                        // false, and the remaining tokens are never evaluated.
                        if (!state)
                        {
                            return false;
                        }
                        filterFirstSet = false;
                        filterState = State.And;
                        filter.Clear();
                        break;
                    case Parser.TokenIdent.Or:
                        // Or short-circuits: a nested block that already produced true makes the
                        // condition true without evaluating anything more.
                        if (filterFirstSet && state)
                        {
                            return true;
                        }
                        if (!filterFirstSet)
                        {
                            returnValue = PrepareExpression(script, line, filter, firstToken, isIf);
                            state = returnValue;
                            if (script.Error)
                            {
                                return false;
                            }
                        }
                        filterFirstSet = false;
                        // A true left side settles the Or as true; otherwise filterState becomes
                        // Or so the next segment is evaluated.
                        if (state)
                        {
                            return true;
                        }
                        filterState = State.Or;
                        filter.Clear();
                        break;
                    // BlockStart and BlockEnd tokens appearing directly in this list are paired
                    // through the blockStart flag rather than evaluated.
                    case Parser.TokenIdent.BlockStart:
                        blockStart = true;  //for the first block, dont add a block to the output tokens
                        break;
                    case Parser.TokenIdent.BlockEnd:
                        // A BlockEnd seen while blockStart is false, meaning no BlockStart since
                        // the previous BlockEnd, is passed on as a literal ")" string. A BlockEnd
                        // that closes a BlockStart in this list adds nothing.
                        if (!blockStart)
                        {
                            var be = new StringToken { Code = ")", TokenIdent = Parser.TokenIdent.String };
                            filter.Add(be);                            
                        }
                        blockStart = false;
                        break;
                }                
            }

            // The last segment is evaluated under the same rule as a nested block, and only when
            // its value did not come from a nested block; otherwise the stored state is the
            // answer. Example: for "x || y" with x false, the Or evaluates x, sets filterState to
            // Or, and this step evaluates and returns y.
            if (filterState == State.None || filterState == State.And && state || filterState == State.Or && !state)
            {
                if (list.Count > 0 && !filterFirstSet)
                {
                    return PrepareExpression(script, line, filter, firstToken, isIf);
                }
            }
            return state;
        }

        /// <summary>
        /// Adds text as a new token. When append is set and the list is not empty, the text is
        /// instead concatenated onto the last token, which keeps its original TokenIdent. When
        /// append is set but the list is empty, a new token is added.
        /// </summary>
        private static void AddToken(IList<OperatorToken> tokens, string text, Parser.TokenIdent tokenIdent, bool append)
        {
            if (append && tokens.Count > 0)
            {
                // OperatorToken is a struct, so the indexer hands back a copy; the edited copy has
                // to be written back or the change is lost.
                var tmp = tokens[tokens.Count - 1];
                tmp.Text += text;
                tokens[tokens.Count - 1] = tmp;
                return;
            }
            var tok = new OperatorToken {Text = text, TokenIdent = tokenIdent};
            tokens.Add(tok);
        }

        /// <summary>
        /// Concatenates the Text of length tokens starting at start, with no separator, so spaces
        /// between operands come only from String tokens. The caller keeps start + length within
        /// tokens.Count; it rebuilds the operand text on either side of an operator.
        /// </summary>
        private static string CombineTokens(IList<OperatorToken> tokens, int start, int length)
        {
            var builder = new StringBuilder();
            for (var i = start; i < start+length; i++)
            {
                builder.Append(tokens[i].Text);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Evaluates one segment that has no And/Or. The first pass resolves every token to text,
        /// filling tokens and the concatenated exprnCon. The segment then either yields an operator
        /// and returns ExecuteExpression's result, is rejected with a format error and false, or is
        /// tested as one value that is false when it is empty, 0 or $false. Whitespace, newline and
        /// Property tokens never reach tokens or the text.
        /// </summary>
        internal static bool PrepareExpression(Script script, int line, IList<StringToken> list, bool setvariable, bool isIf)
        {
            var numTokens = 0;
            var exprnCon = new StringBuilder();
            var tokens = new List<OperatorToken>();
            // Set by a $+ identifier; makes the next resolved value join the previous token
            // instead of starting a new one.
            var append = false;
            for (var i = 0; i < list.Count; i++)
            {
                switch (list[i].TokenIdent)
                {
                    case Parser.TokenIdent.Whitespace:
                    case Parser.TokenIdent.Newline:
                    case Parser.TokenIdent.NewlineExtra:
                    case Parser.TokenIdent.Property:
                        continue;
                    case Parser.TokenIdent.Block:
                        // A block is executed as a whole through MetaIdentifiers, and its full
                        // result becomes one Block token. Spaces inside the result are therefore
                        // never split into operator candidates.
                        numTokens++;
                        var returnStr = MetaIdentifiers.ExecuteIdentifiers(script, line, list[i].SubTokens, false);
                        AddToken(tokens, returnStr, Parser.TokenIdent.Block, append);
                        exprnCon.Append(returnStr);
                        append = false;
                        break;
                    case Parser.TokenIdent.String:
                        // A string made only of spaces at either end of the list is dropped, so it
                        // adds no leading or trailing piece to the text.
                        if ((i == 0 || i == list.Count - 1) && string.IsNullOrEmpty(list[i].Code.Trim(' '))) //is whitespace
                        {
                            continue;
                        }
                        returnStr = list[i].Code;
                        if (!Strings.Compare(returnStr, " ", false))
                        {
                            numTokens += Strings.Count(returnStr, ' ');
                        }
                        // After $+, the string is merged into the previous token only when that
                        // token is also a String. After any other kind it becomes a separate
                        // String token, so it is still split on spaces when looking for operators.
                        if (append && tokens.Count > 0 && tokens[tokens.Count - 1].TokenIdent != Parser.TokenIdent.String)
                        {
                            //we pre-fix the new string to the last token
                            AddToken(tokens, returnStr, Parser.TokenIdent.String, false);
                        }
                        else
                        {
                            AddToken(tokens, returnStr, Parser.TokenIdent.String, append);
                        }
                        exprnCon.Append(returnStr);
                        append = false;
                        break;
                    case Parser.TokenIdent.Not:
                        // A ! directly followed by a lone "%" string consumes both tokens and adds
                        // no text at all.
                        if (i + 1 < list.Count && 
                            (list[i + 1].TokenIdent == Parser.TokenIdent.String && Strings.Compare("%", list[i + 1].Code, false)))                            
                        {
                            numTokens++;

                            //in this case valid input is the string % on its own (yes its a bit of a dirty hack, but ! before a -protected variable causes issue with parsing)
                            i++;
                        }
                        else if (i + 1 < list.Count &&
                            (list[i + 1].TokenIdent == Parser.TokenIdent.EvalString ||
                             list[i + 1].TokenIdent == Parser.TokenIdent.Identifier ||
                             list[i + 1].TokenIdent == Parser.TokenIdent.UserVariable))
                        {
                            // A ! before one identifier, user variable or eval string inverts that
                            // single value. A number that formats to "0" becomes "1" and any other
                            // number "0", $false becomes $true, and other text gives $true when
                            // empty and $false otherwise. Example: !$x with $x resolving to 5
                            // gives "0", and with $x resolving to an empty string gives "$true".
                            // The token keeps the kind of the inverted token.
                            var tokType = list[i + 1].TokenIdent;
                            numTokens++;

                            i++;

                            var notFilter = new List<StringToken>();
                            notFilter.Add(list[i]);
                            var res = MetaIdentifiers.ExecuteIdentifiers(script, line, notFilter, false);

                            if (Num.IsNumeric(res))
                            {
                                returnStr = Strings.Compare(Num.FormatNumber(res, true), "0", false) ? "1" : "0";
                                AddToken(tokens, returnStr, tokType, append);
                                exprnCon.Append(returnStr);
                            }
                            else if (Strings.Compare(res, "$false", true))
                            {
                                returnStr = "$true";
                                AddToken(tokens, returnStr, tokType, append);
                                exprnCon.Append(returnStr);
                            }
                           
                            else
                            {
                                returnStr = string.IsNullOrEmpty(res) ? "$true" : "$false";
                                AddToken(tokens, returnStr, tokType, append);
                                exprnCon.Append(returnStr);
                            }

                            append = false;
                            continue;
                        }
                        else if (i + 1 < list.Count && 
                            list[i + 1].SubTokens.Count > 0 && 
                            list[i+1].TokenIdent == Parser.TokenIdent.Block && 
                            list[i + 1].SubTokens[0].TokenIdent == Parser.TokenIdent.Function)
                        {
                            // A ! before a function-call block applies the same inversion to the
                            // function's result, which is stored as a Block token.
                            numTokens++;

                            i++;

                            var res = MetaIdentifiers.ExecuteIdentifiers(script, line, list[i].SubTokens, false);

                            if (Num.IsNumeric(res))
                            {
                                returnStr = Strings.Compare(Num.FormatNumber(res, true), "0", false) ? "1" : "0";
                                AddToken(tokens, returnStr, Parser.TokenIdent.Block, append);
                                exprnCon.Append(returnStr);
                            }
                            else if (Strings.Compare(res, "$false", true))
                            {
                                returnStr = "$true";
                                AddToken(tokens, returnStr, Parser.TokenIdent.Block, append);
                                exprnCon.Append(returnStr);
                            }
                            else
                            {
                                returnStr = string.IsNullOrEmpty(res) ? "$true" : "$false";
                                AddToken(tokens, returnStr, Parser.TokenIdent.Block, append);
                                exprnCon.Append(returnStr);
                            }

                        }
                        // A ! followed by none of these forms adds no text. append is cleared
                        // after every Not that reaches this point.
                        append = false;
                        break;
                    case Parser.TokenIdent.Identifier:                        
                        // $+ is a join marker, not a value. It produces no token and makes the
                        // next value concatenate onto the previous token. For example, values 1
                        // and 2 directly joined by $+ give the single token "12".
                        if (Strings.Compare(list[i].Code, "$+", false))
                        {
                            append = true;      //append the next string/identifer to the last token
                            if (numTokens > 1)  //for now we don't want to count $+ as a token
                            {
                                numTokens--;    //remove num tokens to avoid false errors being thrown
                            }
                            continue;
                        }
                        // Any other identifier is executed on its own and becomes one Identifier
                        // token.
                        var tempFilter = new List<StringToken>();
                        tempFilter.Add(list[i]);
                        returnStr = MetaIdentifiers.ExecuteIdentifiers(script, line, tempFilter, false);
                        AddToken(tokens, returnStr, Parser.TokenIdent.Identifier, append);
                        exprnCon.Append(returnStr);
                        append = false;
                        numTokens++;
                        break;
                    case Parser.TokenIdent.EvalString:
                        // An eval string is resolved like an identifier but stored as a String
                        // token. Its result is therefore split on spaces during the operator
                        // search and can itself supply the operator.
                        numTokens++;
                        tempFilter = new List<StringToken>();
                        tempFilter.Add(list[i]);
                        returnStr = MetaIdentifiers.ExecuteIdentifiers(script, line, tempFilter, false);
                        AddToken(tokens, returnStr, Parser.TokenIdent.String, append);
                        exprnCon.Append(returnStr);
                        append = false;
                        break;
                    case Parser.TokenIdent.UserVariable:
                        // A user variable's value stays one UserVariable token, so spaces inside
                        // it never produce operator candidates.
                        numTokens++;
                        tempFilter = new List<StringToken>();
                        tempFilter.Add(list[i]);
                        returnStr = MetaIdentifiers.ExecuteIdentifiers(script, line, tempFilter, false);
                        AddToken(tokens, returnStr, Parser.TokenIdent.UserVariable, append);
                        exprnCon.Append(returnStr);
                        append = false;
                        break;
                    case Parser.TokenIdent.Function:
                        numTokens++;
                        break;
                }
            }

            var evalString = exprnCon.ToString();

			// A segment that resolved to exactly one String token enters the operator search even
			// with fewer than two counted pieces. Every other segment needs more than one counted
			// piece.
			var isSingleValid = (tokens.Count == 1 && tokens[0].TokenIdent == Parser.TokenIdent.String);

            //count the valid tokens
            numTokens = 0;
            for (var i = 0; i < tokens.Count; i++)
            {
                // A String counts one per space it contains, except a string that is exactly one
                // space, which counts nothing; every other token counts 1. Example: Identifier
                // "5", String " > ", Identifier "3" gives 1 + 2 + 1 = 4.
                if (tokens[i].TokenIdent == Parser.TokenIdent.String)
                {
                    if (!Strings.Compare(tokens[i].Text, " ", false))
                    {
                        numTokens += Strings.Count(tokens[i].Text, ' ');
                    }
                }
                else
                {
                    numTokens++;
                }
            }
            // An empty text, or a lone non-String value, skips straight to the single-value test
            // below.
            if (!string.IsNullOrEmpty(evalString) && (numTokens > 1 || isSingleValid))
            {
                //first check each token for expression operators
                if (tokens.Count > 0)
                {                    
                    var tracker = -1; //don't count whitespace tokens
                    for (var i = 0; i < tokens.Count; i++)
                    {
                        var opToken = tokens[i];
                        var splitText = new string[] { opToken.Text };
                        if (opToken.TokenIdent == Parser.TokenIdent.String)
                        {
                            splitText = opToken.Text.Split(' ');
                        }
                        for (var j = 0; j < splitText.Length; j++)
                        {
                            tracker++;
                            var lower = splitText[j].ToLower();
                            // tracker numbers every piece across all tokens, including empty
                            // pieces left by splitting on spaces. A piece is tried as an operator
                            // only from the second one onwards, so the very first piece is always
                            // an operand. Parser.Operator decides on the lower-cased piece; a
                            // result above -1 means it is an operator.
                            if (tracker >= 1 && Parser.Operator(lower, 0, false) > -1)
                            {
                                // var1 is all text before the operator and var2 all text after it.
                                // Earlier and later tokens are concatenated as they stand, and the
                                // other pieces of the operator's own String are re-joined with
                                // single spaces. Example: tokens "5", " > ", "3" split the middle
                                // string into "", ">", "". The operator is piece 1 of token 1, so
                                // var1 = "5" + "" = "5" and var2 = "" + "3" = "3".
                                var var1 = string.Empty;
                                var var2 = string.Empty;
                                if (i > 0)
                                {
                                    var1 = CombineTokens(tokens, 0, i);
                                }
                                if (splitText.Length > 1 && j > 0)
                                {
                                    var1 += string.Join(" ", splitText, 0, j);
                                }
                                if (splitText.Length > 1 && j + 1 < splitText.Length)
                                {
                                    var2 += string.Join(" ", splitText, j + 1, splitText.Length - (j + 1));
                                }
                                if (i + 1 < tokens.Count)
                                {
                                    var2 += CombineTokens(tokens, i + 1, tokens.Count - (i + 1));
                                }
                                //this removes any extra space tokens (as they are merged together with the string)
                                if (opToken.TokenIdent != Parser.TokenIdent.String || j == 0)
                                {
                                    // When the operator is a whole non-String token or the first
                                    // piece of a String, var1 comes only from earlier tokens, so
                                    // one trailing space is trimmed. var2 loses one leading space
                                    // when the operator is a whole token or the last piece. Only a
                                    // single space is removed at each side.
                                    if (var1.EndsWith(" ", StringComparison.Ordinal))
                                    {
                                        var1 = var1.Substring(0, var1.Length - 1);
                                    }
                                }
                                if (opToken.TokenIdent != Parser.TokenIdent.String || j == splitText.Length - 1)
                                {
                                    if (var2.StartsWith(" ", StringComparison.Ordinal))
                                    {
                                        var2 = var2.Substring(1);
                                    }
                                }

                                // An operator that ends the segment is rejected unless
                                // Parser.IsOneParameter accepts it, in which case it runs with an
                                // empty var2.
                                if (!Parser.IsOneParameter(lower) && j == splitText.Length - 1 && i == tokens.Count - 1)
                                {
                                    //this stops op-codes at the end of the loop having a blank var2 without error'ing.
                                    Scripting.ShowScriptError(script, (isIf ? "/if: " : "/while ") + Language.InvalidFormat, line);
                                    return false;
                                }

                                // Only the first operator found is used, and everything after it
                                // becomes var2. For "a == b == c", var1 is "a" and var2 is "b ==
                                // c". The operands are published as $v1/$v2 before the comparison
                                // runs.
                                SetVariables(script, var1, var2);
                                return ExecuteExpression(script, var1, var2, lower);
                            }
                        }
                    }
                }
              
                //secondly check if we have multiple valid tokens, but no operand.              
                if (tokens.Count > 1 && numTokens > 2)
                {
                    // No operator was found among several values. The error names the first token
                    // after the first one that is not a single-space string.
                    for (var i = 1; i < tokens.Count; i++)
                    {
                        if (tokens[i].TokenIdent != Parser.TokenIdent.String || !Strings.Compare(tokens[i].Text, " ", false))
                        {
                            Scripting.ShowScriptError(script, (isIf ? "/if: " : "/while ") + "'" + tokens[i].Text + "' unknown operator", line);
                            return false;
                        }
                    }
                    // Every later token was a single space, so the error names an empty operator.
                    Scripting.ShowScriptError(script, (isIf ? "/if: " : "/while ") + "'' unknown operator", line);
                    return false;
                }
                //now if we have a single valid token where we valid whitespaces inbetween, let the user know
                if (isSingleValid)
                {
                    // A single String with spaces but no operator: the piece after the first space
                    // is reported as the unknown operator. Example: "abc xyz" reports 'xyz'.
                    var splitText = tokens[0].Text.Split(' ');
                    if (splitText.Length > 1)
                    {
                        for (var i = 1; i < splitText.Length; i++)
                        {
                            Scripting.ShowScriptError(script, (isIf ? "/if: " : "/while ") + "'" + splitText[i] + "' unknown operator", line);
                            return false;
                        }
                        Scripting.ShowScriptError(script, (isIf ? "/if: " : "/while ") + Language.InvalidFormat, line);
                        return false;
                    }
                }
                //thirdly, if we have multiple valid tokens (or a single token if it is a string where we valid whitespaces inbetween)
                //let the user know there is a formatting error
                if (!isSingleValid || numTokens > 1)
                {
                    // A segment that is not a single String, or still counts more than one piece,
                    // cannot be read as one value either.
                    Scripting.ShowScriptError(script, (isIf ? "/if: " : "/while ") + Language.InvalidFormat, line);
                    return false;
                }
            }

            // Single-value test: the whole text becomes $v1/$ifmatch, with empty $v2/$ifmatch2.
            // Numbers are passed through Num.FormatNumber before the "0" test.
            SetVariables(script, evalString, string.Empty);
            if (Num.IsNumeric(evalString))
            {
                evalString = Num.FormatNumber(evalString, true);
            }
            // "0" and $false in any letter case are false. Example: "yes" is true, "$FALSE" is
            // false.
            if (Strings.Compare(evalString, "0", false) || Strings.Compare(evalString, "$false", true))
            {
                return false;
            }

            if (string.IsNullOrEmpty(evalString))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overwrites the four match variables shared with the rest of the script: $ifmatch and $v1
        /// get the left operand, $ifmatch2 and $v2 the right one. In an And/Or chain they hold the
        /// operands of the last segment that reached an operator or the single-value test.
        /// </summary>
        private static void SetVariables(Script script, string var1, string var2)
        {
            if (script.Variables.ContainsKey("$ifmatch"))
            {
                script.Variables.Remove("$ifmatch");
            }
            if (script.Variables.ContainsKey("$ifmatch2"))
            {
                script.Variables.Remove("$ifmatch2");
            }
            if (script.Variables.ContainsKey("$v1"))
            {
                script.Variables.Remove("$v1");
            }
            if (script.Variables.ContainsKey("$v2"))
            {
                script.Variables.Remove("$v2");
            }
            // Each key was removed just above, so Add never meets an existing key.
            script.Variables.Add("$ifmatch", var1);
            script.Variables.Add("$ifmatch2", var2);
            script.Variables.Add("$v1", var1);
            script.Variables.Add("$v2", var2);
        }


        /// <summary>
        /// Applies one lower-cased operator to its two text operands. Comparison operators compare
        /// as doubles when both sides pass Num.IsNumeric, and otherwise compare text ordinally
        /// ignoring case or through CompareString. The is-operators read the current server's
        /// channels and user lists, the auto-user lists, the ignore check and the notify list. Each
        /// !-prefixed form is written as the opposite of its positive form, including the cases of
        /// missing server, channel or user.
        /// </summary>
        private static bool ExecuteExpression(Script script, string var1, string var2, string op)
        {
            switch (op.ToLower())
            {
                // Not greater, meaning equal or less. With an empty side: a numeric var1 against
                // an empty var2 is not greater (true), a non-numeric var1 against an empty var2 is
                // greater (false), and an empty var1 is never greater. Example: "5 !> 7" compares
                // 5.0 with 7.0 and returns true.
                case "!>":
                    if (string.IsNullOrEmpty(var1) || string.IsNullOrEmpty(var2))
                    {
                        if (Num.IsNumeric(var1) && string.IsNullOrEmpty(var2))
                        {
                            return true;
                        }
                        if (!string.IsNullOrEmpty(var1) && string.IsNullOrEmpty(var2))
                        {
                            return false;
                        }
                        return true;
                    }
                    if (Num.IsNumeric(var1) & Num.IsNumeric(var2))
                    {
                        var val1 = Num.ToDouble(var1, 0);
                        var val2 = Num.ToDouble(var2, 0);

                        return val1.Equals(val2) || val1 < val2;
                    }
                    // Text falls back to an ordinal comparison ignoring case. Example: "B !> a"
                    // compares B with A, which is greater, so the result is false.
                    var test = string.Compare(var1, var2, StringComparison.OrdinalIgnoreCase);
                    return test == 0 || test < 0;
                // Not less, meaning equal or greater. An empty var1 counts as not less than a
                // numeric var2 (true) but less than any other non-empty var2 (false); an empty
                // var2 always gives true.
                case "!<":
                    if (string.IsNullOrEmpty(var1) || string.IsNullOrEmpty(var2))
                    {
                        if (string.IsNullOrEmpty(var1) && Num.IsNumeric(var2))
                        {
                            return true;
                        }
                        if (string.IsNullOrEmpty(var1) && !string.IsNullOrEmpty(var2))
                        {
                            return false;
                        }
                        return true;
                    }
                    if (Num.IsNumeric(var1) & Num.IsNumeric(var2))
                    {
                        var val1 = Num.ToDouble(var1, 0);
                        var val2 = Num.ToDouble(var2, 0);

                        return val1.Equals(val2) || val1 > val2;
                    }
                    test = string.Compare(var1, var2, StringComparison.OrdinalIgnoreCase);
                    return test == 0 || test > 0;
                // Not less-or-equal, which is strictly greater. Both empty counts as equal, so
                // false. An empty var1 gives true against a numeric var2 and false against other
                // text, and a non-empty var1 against an empty var2 gives true.
                case "!<=":
                    if (string.IsNullOrEmpty(var1) || string.IsNullOrEmpty(var2))
                    {
                        if (string.IsNullOrEmpty(var1) && Num.IsNumeric(var2))
                        {
                            return true;
                        }
                        if (string.IsNullOrEmpty(var1) && !string.IsNullOrEmpty(var2))
                        {
                            return false;
                        }
                        if (string.IsNullOrEmpty(var1) && string.IsNullOrEmpty(var2))
                        {
                            return false;
                        }
                        return true;
                    }
                    if (Num.IsNumeric(var1) & Num.IsNumeric(var2))
                    {
                        return (Num.ToDouble(var1, 0) > Num.ToDouble(var2, 0));
                    }
                    return string.Compare(var1, var2, StringComparison.OrdinalIgnoreCase) > 0;
                // Not greater-or-equal, which is strictly less. Both empty gives false, a
                // non-numeric var1 against an empty var2 gives false, and a numeric var1 against
                // an empty var2, or an empty var1 against a non-empty var2, gives true.
                case "!>=":
                    if (string.IsNullOrEmpty(var1) || string.IsNullOrEmpty(var2))
                    {
                        if (Num.IsNumeric(var1) && string.IsNullOrEmpty(var2))
                        {
                            return true;
                        }
                        if (!string.IsNullOrEmpty(var1) && string.IsNullOrEmpty(var2))
                        {
                            return false;
                        }
                        if (string.IsNullOrEmpty(var1) && string.IsNullOrEmpty(var2))
                        {
                            return false;
                        }
                        return true;
                    }
                    if (Num.IsNumeric(var1) & Num.IsNumeric(var2))
                    {
                        return (Num.ToDouble(var1, 0) < Num.ToDouble(var2, 0));
                    }
                    return String.Compare(var1, var2, StringComparison.OrdinalIgnoreCase) < 0;
                // Numbers compare as doubles. Anything else goes through CompareString, ignoring
                // case here and ordinal in !===.
                case "!==":
                    if (Num.IsNumeric(var1) & Num.IsNumeric(var2))
                    {
                        var val1 = Num.ToDouble(var1, 0);
                        return !val1.Equals(Num.ToDouble(var2, 0));
                    }
                    return CompareString(var1, var2, StringComparison.OrdinalIgnoreCase) != 0;
                case "!===":
                    if (Num.IsNumeric(var1) & Num.IsNumeric(var2))
                    {
                        var val1 = Num.ToDouble(var1, 0);
                        return !val1.Equals(Num.ToDouble(var2, 0));
                    }
                    return CompareString(var1, var2, StringComparison.Ordinal) != 0;
                // With no server there are no channels, so var1 is never a channel and the
                // negation is true.
                case "!ischan":
                    if (script.Server != null)
                    {
                        return !script.Server.Channels.ContainsKey(var1);
                    }
                    return true;
                // An empty var1 counts as not contained, so the result is true whatever var2 is.
                case "!isin":
                    if (var1.Length > 0)
                    {
                        return var2.IndexOf(var1, StringComparison.OrdinalIgnoreCase) < 0;
                    }
                    return true;
                case "!isincs":
                    if (var1.Length > 0)
                    {
                        return var2.IndexOf(var1, StringComparison.Ordinal) < 0;
                    }
                    return true;
                case "!isnum":
                    return !IsNum(var1, var2);
                // var1 counts as a URL only when the URL parser finds exactly one match covering
                // the whole of var1; text that merely contains a URL does not count.
                case "!isurl":
                    var urlResult = new List<Utils.Urls.UrlItem>();
                    Utils.Urls.ParseUrl(var1, false, false, urlResult);
                    if (urlResult.Count == 1 && urlResult[0].Start == 0 && urlResult[0].Length == var1.Length)
                    {
                        return false;
                    }
                    return true;
                // The auto-protect, auto-voice and auto-op lookups take var1 and var2 with an
                // empty third argument; a null match means not listed.
                case "!isprotect":
                    return AutoUserControl.GetAutoProtectUserMatch(var1, var2, string.Empty) == null;
                case "!isavoice":
                    return AutoUserControl.GetAutoVoiceUserMatch(var1, var2, string.Empty) == null;
                case "!isaop":
                    return AutoUserControl.GetAutoOpUserMatch(var1, var2, string.Empty) == null;
                // var1 is looked up as a key in the Users of channel var2; a missing server,
                // channel or user all count as not on.
                case "!ison":
                    if (script.Server != null)
                    {
                        if (!script.Server.Channels.ContainsKey(var2) || !script.Server.Channels[var2].Users.ContainsKey(var1))
                            return true;

                        return false;
                    }
                    return true;
                // The channel-status negations return true whenever the server, the channel var2
                // or the user var1 cannot be found.
                case "!isop":
                    if (script.Server != null && script.Server.Channels.ContainsKey(var2))
                    {
                        if (script.Server.Channels[var2].Users.ContainsKey(var1))
                        {
                            return !script.Server.Channels[var2].Users[var1].IsOp;
                        }
                    }
                    return true;
                case "!ishop":
                case "!ishelp":
                    if (script.Server != null && script.Server.Channels.ContainsKey(var2))
                    {
                        if (script.Server.Channels[var2].Users.ContainsKey(var1))
                        {
                            return !script.Server.Channels[var2].Users[var1].IsHalfOp;
                        }
                    }
                    return true;
                // Admin here also covers owner and the IsCop flag, so the result is false if the
                // user has any of the three.
                case "!isadmin":
                    if (script.Server != null && script.Server.Channels.ContainsKey(var2))
                    {
                        if (script.Server.Channels[var2].Users.ContainsKey(var1))
                        {
                            var adminUser = script.Server.Channels[var2].Users[var1];
                            return !(adminUser.IsAdmin || adminUser.IsOwner || adminUser.IsCop);
                        }
                    }
                    return true;
                case "!isowner":
                    if (script.Server != null && script.Server.Channels.ContainsKey(var2))
                    {
                        if (script.Server.Channels[var2].Users.ContainsKey(var1))
                        {
                            return !script.Server.Channels[var2].Users[var1].IsOwner;
                        }
                    }
                    return true;
                case "!isvo":
                case "!isvoice":
                    if (script.Server != null && script.Server.Channels.ContainsKey(var2))
                    {
                        if (script.Server.Channels[var2].Users.ContainsKey(var1))
                        {
                            return !script.Server.Channels[var2].Users[var1].HasVoice;
                        }
                    }
                    return true;
                // A regular user has none of voice, half-op or op. The negation is therefore true
                // when the user has any of them, and also true when the user cannot be found.
                case "!isreg":
                    if (script.Server != null && script.Server.Channels.ContainsKey(var2))
                    {
                        if (script.Server.Channels[var2].Users.ContainsKey(var1))
                        {
                            return (script.Server.Channels[var2].Users[var1].HasVoice ||
                                    script.Server.Channels[var2].Users[var1].IsHalfOp ||
                                    script.Server.Channels[var2].Users[var1].IsOp);
                        }
                    }
                    return true;
				// var1 is the wildcard pattern and var2 the text matched against it; the two
				// wildcard forms differ only in the flag passed to MetaRegexExt.WildCard.
				case "!iswmcs":
                    return !MetaRegexExt.WildCard(var1, false).IsMatch(var2);
                case "!iswm":
                    return !MetaRegexExt.WildCard(var1, true).IsMatch(var2);
                case "!isletter":
                    //true = false
                    if (!string.IsNullOrEmpty(var2) && !string.IsNullOrEmpty(var1))
                    {
                        // With both operands given, only var1's first character is looked for in
                        // var2, by exact character comparison.
                        for (var i = 0; i < var2.Length; i++)
                        {
                            if (var1[0] == var2[i])
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                    // Without var2, only var1's first character is tested with char.IsLetter.
                    if (!string.IsNullOrEmpty(var1))
                    {
                        return !char.IsLetter(var1[0]);
                    }
                    return true;
                case "!isalpha":
                    //true =false
                    if (string.IsNullOrEmpty(var1))
                    {
                        return true;
                    }                   
                    // One character that is not a letter makes the negation true. An empty var1 is
                    // never alphabetic, so it also gives true.
                    for (var i = 0; i < var1.Length; i++)
                    {
                        if (!char.IsLetter(var1[i]))
                        {
                            return true;
                        }
                    }
                    return false;
                case "!isalnum":
                    //true =false
                    if (string.IsNullOrEmpty(var1))
                    {
                        return true;
                    }
                    for (var i = 0; i < var1.Length; i++)
                    {
                        if (!char.IsLetterOrDigit(var1[i]))
                        {
                            return true;
                        }
                    }
                    return false;
                case "!islower":
                    //true =false
                    return !Strings.IsLower(var1);
                case "!isupper":
                    //true =false
                    return !Strings.IsUpper(var1);
                // Bans, invites, quiets and excepts match by comparing var1 with each stored mask
                // as a whole, ignoring case, not as a wildcard. Example: "*!*@host" matches only a
                // list entry whose mask is exactly that text.
                case "!isban":
                    //true =false
                    if (script.Server == null || !script.Server.Channels.ContainsKey(var2))
                    {
                        return true;
                    }
                    for (var i = 0; i < script.Server.Channels[var2].BanList.Count; i++)
                    {
                        if (Strings.Compare(var1, script.Server.Channels[var2].BanList[i].Mask, true))
                        {
                            return false;
                        }
                    }
                    return true;
                case "!isinvite":
                    //true =false
                    if (script.Server == null || !script.Server.Channels.ContainsKey(var2))
                    {
                        return true;
                    }
                    for (var i = 0; i < script.Server.Channels[var2].InviteList.Count; i++)
                    {
                        if (Strings.Compare(var1, script.Server.Channels[var2].InviteList[i].Mask, true))
                        {
                            return false;
                        }
                    }
                    return true;
                case "!isquiet":
                    //true =false
                    if (script.Server == null || !script.Server.Channels.ContainsKey(var2))
                    {
                        return true;
                    }
                    for (var i = 0; i < script.Server.Channels[var2].QuietList.Count; i++)
                    {
                        if (Strings.Compare(var1, script.Server.Channels[var2].QuietList[i].Mask, true))
                        {
                            return false;
                        }
                    }
                    return true;
                case "!isexcept":
                    //true =false
                    if (script.Server == null || !script.Server.Channels.ContainsKey(var2))
                    {
                        return true;
                    }
                    for (var i = 0; i < script.Server.Channels[var2].ExceptList.Count; i++)
                    {
                        if (Strings.Compare(var1, script.Server.Channels[var2].ExceptList[i].Mask, true))
                        {
                            return false;
                        }
                    }
                    return true;
                // var2 names one ignore type as a letter or word, turned into flags by GetFlags;
                // an unrecognised var2 gives IgnoreFlags.Empty.
                case "!isignore":
                    var flags = GetFlags(var2);
                    return !IrcClient.CheckIgnore2(var1, flags, script.Server, string.Empty, string.Empty);
                // Exact negation of isnotify below, including the network check.
                case "!isnotify":
                    if (Utils.Notify.NotifyList.ContainsKey(var1))
                    {
                        //user is in the notify list
                        var notifyNet = Utils.Notify.NotifyList[var1].Network;
                        if (!string.IsNullOrEmpty(notifyNet) && script.Server != null)
                        {
                            //notify item is for a specific network, check if it matches the current server
                            return !Strings.Compare(notifyNet, script.Server.Network, true) &&
                                   !Strings.Compare(notifyNet, script.Server.HostTarget, true);
                        }
                        return false;
                    }
                    return true;
                // Greater than. A non-numeric var1 is greater than an empty var2, while a numeric
                // var1 against an empty var2, or any empty var1, is not. Example: "10 > 9"
                // compares 10.0 with 9.0 and is true, and "b > A" compares text ignoring case and
                // is also true.
                case ">":
                    if (string.IsNullOrEmpty(var1) || string.IsNullOrEmpty(var2))
                    {
                        if (Num.IsNumeric(var1) && string.IsNullOrEmpty(var2))
                        {
                            return false;
                        }
                        if (!string.IsNullOrEmpty(var1) && string.IsNullOrEmpty(var2))
                        {
                            return true;
                        }
                        return false;
                    }
                    if (Num.IsNumeric(var1) && Num.IsNumeric(var2))
                    {
                        return (Num.ToDouble(var1, 0) > Num.ToDouble(var2, 0));
                    }
                    return string.Compare(var1, var2, StringComparison.OrdinalIgnoreCase) > 0;
                // Less than. An empty var1 is less than a non-empty non-numeric var2 but not less
                // than a numeric one, and an empty var2 never gives true.
                case "<":
                    if (string.IsNullOrEmpty(var1) || string.IsNullOrEmpty(var2))
                    {
                        if (string.IsNullOrEmpty(var1) && Num.IsNumeric(var2))
                        {
                            return false;
                        }
                        if (string.IsNullOrEmpty(var1) && !string.IsNullOrEmpty(var2))
                        {
                            return true;
                        }
                        return false;
                    }
                    if (Num.IsNumeric(var1) && Num.IsNumeric(var2))
                    {
                        return (Num.ToDouble(var1, 0) < Num.ToDouble(var2, 0));
                    }
                    return string.Compare(var1, var2, StringComparison.OrdinalIgnoreCase) < 0;
                // Both empty counts as equal, so true. The text fallback treats a comparison
                // result below 1 as less or equal.
                case "<=":
                    if (string.IsNullOrEmpty(var1) || string.IsNullOrEmpty(var2))
                    {
                        if (string.IsNullOrEmpty(var1) && Num.IsNumeric(var2))
                        {
                            return false;
                        }
                        if (string.IsNullOrEmpty(var1) && !string.IsNullOrEmpty(var2))
                        {
                            return true;
                        }
                        if (string.IsNullOrEmpty(var1) && string.IsNullOrEmpty(var2))
                        {
                            return true;
                        }
                        return false;
                    }
                    if (Num.IsNumeric(var1) && Num.IsNumeric(var2))
                    {
                        var val1 = Num.ToDouble(var1, 0);
                        var val2 = Num.ToDouble(var2, 0);

                        return val1.Equals(val2) || Num.ToDouble(var1, 0) < Num.ToDouble(var2, 0);
                    }
                    return string.Compare(var1, var2, StringComparison.OrdinalIgnoreCase) < 1;
                // Both empty counts as equal, so true. The text fallback treats a comparison
                // result above -1 as greater or equal.
                case ">=":
                    if (string.IsNullOrEmpty(var1) || string.IsNullOrEmpty(var2))
                    {
                        if (Num.IsNumeric(var1) && string.IsNullOrEmpty(var2))
                        {
                            return false;
                        }
                        if (!string.IsNullOrEmpty(var1) && string.IsNullOrEmpty(var2))
                        {
                            return true;
                        }
                        if (string.IsNullOrEmpty(var1) && string.IsNullOrEmpty(var2))
                        {
                            return true;
                        }
                        return false;
                    }
                    if (Num.IsNumeric(var1) && Num.IsNumeric(var2))
                    {
                        var val1 = Num.ToDouble(var1, 0);
                        var val2 = Num.ToDouble(var2, 0);

                        return val1.Equals(val2) || Num.ToDouble(var1, 0) > Num.ToDouble(var2, 0);
                    }
                    return string.Compare(var1, var2, StringComparison.OrdinalIgnoreCase) > -1;
                // Numbers compare as doubles and other text through CompareString ignoring case.
                // Example: "abc = ABC" is true.
                case "=":
                case "==":
                    if (Num.IsNumeric(var1) && Num.IsNumeric(var2))
                    {
                        var val1 = Num.ToDouble(var1, 0);
                        return val1.Equals(Num.ToDouble(var2, 0));
                    }
                    return CompareString(var1, var2, StringComparison.OrdinalIgnoreCase) == 0;
                // Same as == except that the text comparison is ordinal, so "A === a" is false.
                case "===":
                    if (Num.IsNumeric(var1) && Num.IsNumeric(var2))
                    {
                        var val1 = Num.ToDouble(var1, 0);
                        return val1.Equals(Num.ToDouble(var2, 0));
                    }
                    return CompareString(var1, var2, StringComparison.Ordinal) == 0;
                // Exact negation of ==, using the same numeric and case-insensitive text rules.
                case "!=":
                    if (Num.IsNumeric(var1) && Num.IsNumeric(var2))
                    {
                        var val1 = Num.ToDouble(var1, 0);
                        return !val1.Equals(Num.ToDouble(var2, 0));
                    }
                    return CompareString(var1, var2, StringComparison.OrdinalIgnoreCase) != 0;
                // Both values are truncated to int and ANDed bitwise, and a non-zero result is
                // true. Example: 6 & 3 gives 2, true, and 4 & 3 gives 0, false. Non-numeric
                // operands give false here and true for !&.
                case "&":
                    if (Num.IsNumeric(var1) && Num.IsNumeric(var2))
                    {
                        var val1 = Num.ToDouble(var1, -42);
                        var val2 = Num.ToDouble(var2, -42);
                        return ((int)val1 & (int)val2) != 0;
                    }
                    return false;
                case "!&":
                    if (Num.IsNumeric(var1) && Num.IsNumeric(var2))
                    {
                        var val1 = Num.ToDouble(var1, -42);
                        var val2 = Num.ToDouble(var2, -42);
                        return ((int)val1 & (int)val2) == 0;
                    }
                    return true;
                // The two C# literals are the operators !\\ and //. The result is true when var2 %
                // var1 is 0. Example: "3 // 12" gives 12 % 3 = 0, true. With var1 = 0, the double
                // remainder is NaN, which never equals 0, so the result is false.
                case "!\\\\":
                case "//":
                    {
                        //var2 is a multiple of var1 when the remainder is 0
                        var val1 = Num.ToDouble(var1, -42);
                        var val2 = Num.ToDouble(var2, -42);
                        try
                        {
                            var mod = (val2 % val1);
                            return (mod.Equals(0));
                        }
                        catch (Exception)
                        { }
                        return false;
                    }
                // !// and the operator \\ are the inverse: true when var2 % var1 is not 0, which
                // includes the NaN case of var1 = 0.
                case "!//":
                case "\\\\":
                    {
                        //var2 is not a multiple of var1 when the remainder is not 0
                        var val1 = Num.ToDouble(var1, -42);
                        var val2 = Num.ToDouble(var2, -42);
                        try
                        {
                            var mod = (val2 % val1);
                            return !(mod.Equals(0));
                        }
                        catch (Exception)
                        { }
                        return true;
                    }
                // var1 is the text searched for and var2 the text searched, ignoring case; an
                // empty var1 is never in anything. Example: "LO isin hello" is true.
                case "isin":
                    if (var1.Length > 0)
                    {
                        return var2.IndexOf(var1, StringComparison.OrdinalIgnoreCase) > -1;
                    }
                    return false;
                // Ordinal search, so letter case must match. Example: "LO isincs hello" is false
                // and "lo isincs hello" true.
                case "isincs":
                    if (var1.Length > 0)
                    {
                        return var2.IndexOf(var1, StringComparison.Ordinal) > -1;
                    }
                    return false;
                // var1 is looked up as a key in the current server's channel table; with no server
                // the result is false.
                case "ischan":
                    if (script.Server != null)
                    {
                        return script.Server.Channels.ContainsKey(var1);
                    }
                    return false;
                // Numeric test with an optional value or range in var2; the rules are in IsNum.
                case "isnum":
                    return IsNum(var1, var2);
                // True only when channel var2 exists on the current server and has var1 as a key
                // in its Users.
                case "ison":
                    if (script.Server != null)
                    {
                        if (script.Server.Channels.ContainsKey(var2))
                        {
                            return script.Server.Channels[var2].Users.ContainsKey(var1);
                        }
                    }
                    return false;
                // Same whole-string URL rule as !isurl: exactly one match starting at 0 and
                // spanning all of var1.
                case "isurl":
                    urlResult = new List<Utils.Urls.UrlItem>();
                    Utils.Urls.ParseUrl(var1, false, false, urlResult);
                    return urlResult.Count == 1 && urlResult[0].Start == 0 && urlResult[0].Length == var1.Length;
                // The channel-status checks require the server, channel var2 and user var1 to
                // exist, and are false otherwise.
                case "isop":
                    if (script.Server != null)
                    {
                        if (script.Server.Channels.ContainsKey(var2))
                        {
                            if (script.Server.Channels[var2].Users.ContainsKey(var1))
                            {
                                return script.Server.Channels[var2].Users[var1].IsOp;
                            }
                        }
                    }
                    return false;
                case "isprotect":
                    return AutoUserControl.GetAutoProtectUserMatch(var1, var2, string.Empty) != null;
                case "isavoice":
                    return AutoUserControl.GetAutoVoiceUserMatch(var1, var2, string.Empty) != null;
                case "isaop":
                    return AutoUserControl.GetAutoOpUserMatch(var1, var2, string.Empty) != null;
                // ishelp and ishop are the same test, reading the user's IsHalfOp flag.
                case "ishelp":
                case "ishop":
                    if (script.Server != null)
                    {
                        if (script.Server.Channels.ContainsKey(var2))
                        {
                            if (script.Server.Channels[var2].Users.ContainsKey(var1))
                            {
                                return script.Server.Channels[var2].Users[var1].IsHalfOp;
                            }
                        }
                    }
                    return false;
                // user is null when var1 is not in the channel. The short-circuit && then gives
                // false, and otherwise admin, owner or the IsCop flag count.
                case "isadmin":
                    if (script.Server != null)
                    {
                        if (script.Server.Channels.ContainsKey(var2))
                        {
                            var user = script.Server.Channels[var2].Users.ContainsKey(var1) ?
                                script.Server.Channels[var2].Users[var1] : null;

                            return user != null && (user.IsAdmin || user.IsOwner || user.IsCop);
                        }
                    }
                    return false;
                case "isowner":
                    if (script.Server != null)
                    {
                        if (script.Server.Channels.ContainsKey(var2))
                        {
                            if (script.Server.Channels[var2].Users.ContainsKey(var1))
                            {
                                return script.Server.Channels[var2].Users[var1].IsOwner;
                            }
                        }
                    }
                    return false;
                case "isvo":
                case "isvoice":
                    if (script.Server != null)
                    {
                        if (script.Server.Channels.ContainsKey(var2))
                        {
                            if (script.Server.Channels[var2].Users.ContainsKey(var1))
                            {
                                return script.Server.Channels[var2].Users[var1].HasVoice;
                            }
                        }
                    }
                    return false;
                // Regular means the user is in channel var2 with none of voice, half-op or op; a
                // user who cannot be found is not regular.
                case "isreg":
                    if (script.Server != null)
                    {
                        if (script.Server.Channels.ContainsKey(var2))
                        {
                            if (script.Server.Channels[var2].Users.ContainsKey(var1))
                            {
                                return !(script.Server.Channels[var2].Users[var1].HasVoice ||
                                        script.Server.Channels[var2].Users[var1].IsHalfOp ||
                                        script.Server.Channels[var2].Users[var1].IsOp);
                            }
                        }
                    }
                    return false;
                // Pattern var1 is matched against var2; iswm passes true to MetaRegexExt.WildCard
                // and iswmcs passes false.
                case "iswm":
                    return MetaRegexExt.WildCard(var1, true).IsMatch(var2);
				case "iswmcs":
                    return MetaRegexExt.WildCard(var1, false).IsMatch(var2);
                // Example: "x isletter xyz" is true and "a isletter xyz" false. With var2 empty,
                // "q isletter" is true and "7 isletter" false.
                case "isletter":
                    if (!string.IsNullOrEmpty(var2) && !string.IsNullOrEmpty(var1))
                    {
                        for (var i = 0; i < var2.Length; i++)
                        {
                            if (var1[0] == var2[i])
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                    if (!string.IsNullOrEmpty(var1))
                    {
                        return char.IsLetter(var1[0]);
                    }
                    return false;
                // char.IsLetter and char.IsLetterOrDigit accept letters and digits outside ASCII
                // as well; an empty var1 gives false for both isalpha and isalnum.
                case "isalpha":
                    if (string.IsNullOrEmpty(var1))
                    {
                        return false;
                    }                    
                    for (var i = 0; i < var1.Length; i++)
                    {
                        if (!char.IsLetter(var1[i]))
                        {
                            return false;
                        }
                    }
                    return true;
                case "isalnum":
                    if (string.IsNullOrEmpty(var1))
                    {
                        return false;
                    }
                    for (var i = 0; i < var1.Length; i++)
                    {
                        if (!char.IsLetterOrDigit(var1[i]))
                        {
                            return false;
                        }
                    }
                    return true;
                // The letter-case tests are delegated to Strings.IsLower and Strings.IsUpper on
                // var1 alone.
                case "islower":
                    return Strings.IsLower(var1);
                case "isupper":
                    return Strings.IsUpper(var1);
                // Each list test needs the server and channel var2. It returns true on the first
                // mask equal to var1 and false when none matches.
                case "isban":
                    if (script.Server == null || !script.Server.Channels.ContainsKey(var2))
                    {
                        return false;
                    }
                    for (var i = 0; i < script.Server.Channels[var2].BanList.Count; i++)
                    {
                        if (Strings.Compare(var1, script.Server.Channels[var2].BanList[i].Mask, true))
                        {
                            return true;
                        }
                    }
                    return false;
                case "isinvite":
                    if (script.Server == null || !script.Server.Channels.ContainsKey(var2))
                    {
                        return false;
                    }
                    for (var i = 0; i < script.Server.Channels[var2].InviteList.Count; i++)
                    {
                        if (Strings.Compare(var1, script.Server.Channels[var2].InviteList[i].Mask, true))
                        {
                            return true;
                        }
                    }
                    return false;
                case "isquiet":
                    if (script.Server == null || !script.Server.Channels.ContainsKey(var2))
                    {
                        return false;
                    }
                    for (var i = 0; i < script.Server.Channels[var2].QuietList.Count; i++)
                    {
                        if (Strings.Compare(var1, script.Server.Channels[var2].QuietList[i].Mask, true))
                        {
                            return true;
                        }
                    }
                    return false;
                case "isexcept":
                    if (script.Server == null || !script.Server.Channels.ContainsKey(var2))
                    {
                        return false;
                    }
                    for (var i = 0; i < script.Server.Channels[var2].ExceptList.Count; i++)
                    {
                        if (Strings.Compare(var1, script.Server.Channels[var2].ExceptList[i].Mask, true))
                        {
                            return true;
                        }
                    }
                    return false;
                // Flags from var2 select which kind of ignore IrcClient.CheckIgnore2 checks for
                // var1 on the current server.
                case "isignore":
                    flags = GetFlags(var2);
                    return IrcClient.CheckIgnore2(var1, flags, script.Server, string.Empty, string.Empty);
                // A notify entry tied to a network counts only when that network equals the
                // server's Network or HostTarget, ignoring case. With no network set, or no
                // server, any entry for var1 counts.
                case "isnotify":
                    if (Utils.Notify.NotifyList.ContainsKey(var1))
                    {
                        //user is in the notify list
                        var notifyNet = Utils.Notify.NotifyList[var1].Network;
                        if (!string.IsNullOrEmpty(notifyNet) && script.Server != null)
                        {
                            //notify item is for a specific network, check if it matches the current server
                            return Strings.Compare(notifyNet, script.Server.Network, true) ||
                                   Strings.Compare(notifyNet, script.Server.HostTarget, true);
                        }
                        return true;
                    }
                    return false;
            }
            // Operators not listed above evaluate to false.
            return false;
        }

        /// <summary>
        /// String comparison used by the equality operators when the doubles path was not taken. If
        /// both sides pass this class's own IsDecimal or IsNumeric tests, both are first rewritten
        /// with Num.FormatNumber, so their formatted forms are compared. Otherwise the raw strings
        /// are compared with the given comparison. Returns String.Compare's result, where 0 means
        /// equal.
        /// </summary>
        private static int CompareString(string var1, string var2, StringComparison stringComparison)
        {
            var match1IsDec = false;
            var match1IsNum = false;
            var match2IsDec = false;
            var match2IsNum = false;
            if (IsDecimal(var1))
            {
                match1IsDec = true;
            }
            else if (IsNumeric(var1))
            {
                match1IsNum = true;
            }
            if (IsDecimal(var2))
            {
                match2IsDec = true;
            }
            else if (IsNumeric(var2))
            {
                match2IsNum = true;
            }
            // Formatting applies only when both sides look numeric; a number compared with plain
            // text is compared as written.
            if (((match1IsNum || match1IsDec) && (match2IsNum || match2IsDec)))
            {
                var1 = Num.FormatNumber(var1, true);
                var2 = Num.FormatNumber(var2, true);
            }            
            return String.Compare(var1, var2, stringComparison);
        }

        /// <summary>
        /// True for optionally signed number characters with exactly one period. A sign is accepted
        /// only in the first position, and char.IsNumber also accepts non-ASCII numeric characters.
        /// Example: "-1.5" and "2." are true, while "15" (no period) and "1.2.3" are false.
        /// </summary>
        private static bool IsDecimal(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            var hasPeriod = false;
            for (var i = 0; i < text.Length; i++)
            {
                if (!char.IsNumber(text[i]))
                {
                    if (i == 0 && (text[i] == '+' || text[i] == '-'))
                    {
                        continue;
                    }
                    if (!hasPeriod && text[i] == '.')
                    {
                        hasPeriod = true;
                        continue;
                    }
                    return false;
                }
            }
            return hasPeriod;
        }

        /// <summary>
        /// Splits range text such as "10-15" and returns true when a separator "-" appears after
        /// the first character. left and right are the bounds after Num.ExtractNumber, with left
        /// defaulting to "0"; leftd and rightd keep the raw texts, with leftd defaulting to "0".
        /// isValidRange becomes false once a separator is found, and the method returns its
        /// negation.
        /// </summary>
        private static bool GetRange(string text, out string left, out string right, out string leftd, out string rightd)
        {
            // Spaces are removed first, so "10 - 15" parses like "10-15".
            text = text.Replace(" ", string.Empty);
	        var isValidRange = true;
            left = string.Empty;
            right = string.Empty;
            leftd = string.Empty;
            rightd = string.Empty;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '-')
                {
                    // A leading "-" starts a negative lower bound: all characters up to the next
                    // "-" are copied into left at once. Example: "-5-10" gives left "-5", and the
                    // loop then reaches the separator.
                    if (i == 0)
                    {
                        var startIndex = i;
                        while (i + 1 < text.Length && text[i + 1] != '-')
                        {
                            i++;
                        }
                        left = text.Substring(startIndex, i - startIndex + 1);
                    }
                    else
                    {
                        // Any later "-" is the separator. The rest of the text, which may itself
                        // start with "-", becomes right, and the loop ends. Example: "10--5" gives
                        // right "-5", and "10-" gives an empty right.
                        i++;
                        isValidRange = false;
                        right = text.Substring(i, text.Length - i);
                        i = text.Length;
                    }
                    continue;
                }
                // Characters other than "-" collect into left, so without a separator the whole
                // text is the lower bound.
                left += text[i].ToString();
            }
            // The raw texts are saved before extraction; IsNum's decimal path parses them rather
            // than the extracted forms.
            leftd = left;
            rightd = right;
            if (string.IsNullOrEmpty(leftd))
            {
                leftd = "0";
            }
            left = Num.ExtractNumber(left);
            right = Num.ExtractNumber(right);
            if (string.IsNullOrEmpty(left))
            {
                left = "0";
            }

            return !isValidRange;
        }

        /// <summary>
        /// True for optionally signed number characters with no period. A lone "+" or "-" is false
        /// because a sign needs at least one more character. Example: "-42" is true and "4.2"
        /// false.
        /// </summary>
        private static bool IsNumeric(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            for (var i = 0; i < text.Length; i++)
            {
                if (!char.IsNumber(text[i]))
                {
                    if (i == 0 && text.Length > 1 && (text[i] == '+' || text[i] == '-'))
                    {
                        continue;
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Implements isnum. var1 must be a real number, and with no var2 that is enough. Otherwise
        /// var2 is a single value (equality), a range "low-high", or an open range "low-" meaning
        /// at least low. Bounds may come in either order because the smaller and larger are taken.
        /// Values reaching decimal.MaxValue are compared as BigInteger, and all others as decimal.
        /// </summary>
        private static bool IsNum(string var1, string var2)
        {
            if (!Num.IsRealNumeric(var1.Trim(' ')))
            {
                return false;
            }
            if (string.IsNullOrEmpty(var2.Trim(' ')))
            {
                return true;
            }
            string left, right, leftd, rightd;
            var isValidRange = GetRange(var2, out left, out right, out leftd, out rightd); //10-15 input returns 10 and 15
            var num = Num.ToBigInteger(var1.Trim(' '), 0);
            // The lower bound must be numeric after extraction; otherwise no value can match.
            if (!Num.IsRealNumeric(left))
            {
                return false;
            }
            var no1 = Num.ToBigInteger(left, 0);            
            var no2 = Num.IsRealNumeric(right) ? Num.ToBigInteger(right, 0) : 0;            
            // When any value reaches decimal.MaxValue, the test stays in BigInteger with the
            // extracted bounds. Without a separator, no2 = no1, so the test is equality. With a
            // separator, an empty right bound means num >= no1, and a non-numeric right bound
            // fails.
            if (num >= (BigInteger)decimal.MaxValue || no1 >= (BigInteger)decimal.MaxValue || no2 >= (BigInteger)decimal.MaxValue)
            {
                if (!isValidRange)
                {
                    no2 = no1;
                }
                else
                {
                    if (string.IsNullOrEmpty(right))
                    {
                        return num >= no1;
                    }
                    if (!Num.IsRealNumeric(right))
                    {
                        return false;
                    }
                }
                return num >= BigInteger.Min(no1, no2) && num <= BigInteger.Max(no1, no2);
            }
            else
            {
                // Otherwise decimal arithmetic on the raw bound texts. "12 isnum 10-15" checks 12
                // against 10 and 15 with Num.IsWithin, and "12 isnum 15-10" gives the same answer
                // because Math.Min and Math.Max reorder the bounds. "20 isnum 10-" returns 20 >=
                // 10, true, and "12 isnum 12" has no separator, so both bounds are 12.
                var num2 = Num.ToDecimal(var1.Trim(' '), 0);            
                if (!Num.IsNumeric(leftd))
                {
                    return false;
                }
                var no1Dec = Num.ToDecimal(leftd, 0);
                decimal no2Dec;
                if (!isValidRange)
                {
                    no2Dec = no1Dec;
                }
                else
                {
                    if (string.IsNullOrEmpty(rightd))
                    {
                        return num2 >= no1Dec;
                    }
                    if (!Num.IsNumeric(rightd))
                    {
                        return false;
                    }
                    no2Dec = Num.ToDecimal(rightd, 0);
                }
                return Num.IsWithin(num2, Math.Min(no1Dec, no2Dec), Math.Max(no1Dec, no2Dec));
            }
        }

        /// <summary>
        /// Maps one ignore type name to an IgnoreFlags value, as a one-letter code or a full word,
        /// and returns Empty for anything unrecognised. Most tests ignore case, but i/I and e/E are
        /// compared case-sensitively because each pair selects different flags: Invite versus
        /// InlineImages, and Exclude versus Emoticons. Matching tests are ORed into the result.
        /// </summary>
        private static IgnoreFlags GetFlags(string text)
        {
            var flags = IgnoreFlags.Empty;
            if (Strings.Compare(text, "c", true) || Strings.Compare(text, "channel", true))
            {
                flags |= IgnoreFlags.Channel;
            }
            if (Strings.Compare(text, "t", true) || Strings.Compare(text, "ctcp", true))
            {
                flags |= IgnoreFlags.Ctcp;
            }
            if (Strings.Compare(text, "p", true) || Strings.Compare(text, "private", true))
            {
                flags |= IgnoreFlags.Private;
            }
            if (Strings.Compare(text, "n", true) || Strings.Compare(text, "notice", true))
            {
                flags |= IgnoreFlags.Notice;
            }            
            if (Strings.Compare(text, "i", false) || Strings.Compare(text, "Invite", true))
            {
                flags |= IgnoreFlags.Invite;
            }
            if (Strings.Compare(text, "d", true) || Strings.Compare(text, "dcc", true))
            {
                flags |= IgnoreFlags.Dcc;
            }
            if (Strings.Compare(text, "k", true) || Strings.Compare(text, "codes", true))
            {
                flags |= IgnoreFlags.Codes;
            }
            if (Strings.Compare(text, "e", false) || Strings.Compare(text, "exclude", true))
            {
                flags |= IgnoreFlags.Exclude;
            }
            if (Strings.Compare(text, "y", true) || Strings.Compare(text, "tips", true))
            {
                flags |= IgnoreFlags.Tips;
            }
            if (Strings.Compare(text, "h", true) || Strings.Compare(text, "highlight", true))
            {
                flags |= IgnoreFlags.Highlight;
            }
            if (Strings.Compare(text, "I", false) || Strings.Compare(text, "InlineImages", true))
            {
                flags |= IgnoreFlags.InlineImages;
            }
            if (Strings.Compare(text, "E", false) || Strings.Compare(text, "Emoticons", true))
            {
                flags |= IgnoreFlags.Emoticons;
            }
            return flags;
        }     
    }
}
