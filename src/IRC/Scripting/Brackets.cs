using System;
using System.Collections.Generic;
using System.Text;
using ZensaLix.Utils;
using static ZensaLix.IRC.Scripting.Parser;

namespace ZensaLix.IRC.Scripting
{
    /// <summary>
    /// Turns balanced [ ] groups in a script line into a token tree and replaces each outermost
    /// group with its evaluated value.
    /// </summary>
    internal static class Brackets
    {
        ///<summary>Extracts [] brackets from a string and replaces it with the value of the brackets. Returns the evaluated text.</summary>
        internal static string LoopBrackets(Script script, int line, IList<StringToken> list, out bool eval)
        {
            var loopText = new StringBuilder();
            //This is the string that will be evaluated
            var loopCode = new StringBuilder();
            //This is the raw code that will be parsed
            var stackCode = new StringBuilder();
            //This is the same code, but the stacked block kept intact
            eval = true;
            var haveBlocks = false;

            //loop through code and extract code blocks
            for (var i = 0; i < list.Count; i++)
            {
                if (list[i].TokenIdent == TokenIdent.Block)
                {
                    // Each nested block overwrites the out value, so after the loop eval holds the
                    // last block's verdict. The space check below runs only if that verdict is
                    // still true.
                    var b = LoopBrackets(script, line, list[i].SubTokens, out eval);
                    loopText.Append(b);
                    // Only stackCode wraps each nested result in \xf003 markers, so the stacked
                    // path keeps every block's value as one unit while loopText holds it bare.
                    stackCode.Append('\xf003');
                    stackCode.Append(b);
                    stackCode.Append('\xf003');
                    haveBlocks = true;
                }
                else
                {
                    loopText.Append(list[i].Code);
                    loopCode.Append(list[i].Code);
                    stackCode.Append(list[i].Code);
                }
            }

            // loopCode receives only non-block text. When a group contains nothing but nested
            // blocks, the space check is skipped and eval keeps the nested verdict.
            var written = loopCode.Length > 0;
            if (eval && written)
            {
                //Unpack variables since we need to know if the variable contains spaces and if so we need to disable the use of evalidentifiers
                //e.g $calc([%a=$calc(1 + 1)] + 2)
                var tokens = MetaIdentifiers.ParseIdentifiers(loopCode.ToString(), false, false, null, line, false);
                // A space inside a String token turns eval off and stops checking that token. A
                // space at the very start is allowed when the previous token is $+, and one at the
                // very end when the next token is $+. A space in the middle, as in "a b", always
                // turns eval off.
                for (var i = 0; i < tokens.Count; i++)
                {
                    if (tokens[i].TokenIdent != TokenIdent.String) continue;
                    for (var j = 0; j < tokens[i].Code.Length; j++)
                    {
                        if (tokens[i].Code[j] != ' ') continue;

                        if (j == 0)
                        {
                            if (i != 0 && tokens[i - 1].TokenIdent == TokenIdent.Identifier && tokens[i - 1].Code.Compare("$+"))
                                continue;
                            eval = false;
                            break;
                        }
                        if (j == tokens[i].Code.Length - 1)
                        {
                            if (i + 1 < tokens.Count && tokens[i + 1].TokenIdent == TokenIdent.Identifier && tokens[i + 1].Code.Compare("$+"))
                                continue;
                            eval = false;
                            break;
                        }
                        eval = false;
                        break;
                    }
                }
            }

            var ret = loopText.ToString();

            //We should only execute when there are no blocks at all.
            if (eval || !haveBlocks)
            {
                ret = ExecuteBrackets(script, line, ret);
                loopText.Length = 0;
                loopText.Append(ret);
            }
            else
            {
                //Stacked blocks, don't execute brackets, pass it all onto MetaIdentifiers which will then execute each valid change type 
                //for example $calc([$calc(10 + 1)] + [$calc(10 + 1)]) should be evalutated like so:
                //"$calc(
                //[$calc(10 + 1)]
                // + 
                //[$calc(10 + 1)]
                //)"
                //Then de-stacked afterwards, the above is just an example on line breaks are not actually added.
                ret = stackCode.ToString();
                ret = ExecuteBrackets(script, line, ret);
                loopText.Length = 0;
                loopText.Append(ret);
            }

            return loopText.ToString();
        }


        /// <summary>
        /// Rebuilds the text token by token. $+ tokens are dropped and join their neighbours;
        /// identifiers, user variables and blocks are executed; anything else is copied as it is.
        /// </summary>
        private static string ExecuteBrackets(Script script, int line, string text)
        {
            var b = new StringBuilder();
            var tokens = MetaIdentifiers.ParseIdentifiers(text, false, false, null, line, false);

            for (var i = 0; i < tokens.Count; i++)
            {
                var e = tokens[i];
                switch (e.TokenIdent)
                {
                    case TokenIdent.String:
                        //Look for the $ + sequence
                        if (e.Code.Compare("$"))
                        {
                            // A lone "$" followed by $+ is joined to the token after the $+ chain
                            // and reparsed, so "$ $+ me" becomes "$me". A second "$ $+" before
                            // that token makes the prefix "$$".
                            var escape = "$";
                            if ((i == 0 || tokens[i - 1].TokenIdent != TokenIdent.Identifier || !tokens[i - 1].Code.StartsWith("$+", StringComparison.Ordinal)) &&
                                i + 1 < tokens.Count && tokens[i + 1].TokenIdent == TokenIdent.Identifier && tokens[i + 1].Code.Compare("$+"))
                            {
                                //Found it skip identifiers to the next token
                                i++;

                                //Found $ + sequence if next token is dollar escape it
                                //e.g $+ $ $+ $ $+ echo
                                while (i + 1 < tokens.Count && tokens[i + 1].TokenIdent == TokenIdent.Identifier && tokens[i + 1].Code.Compare("$+"))
                                    i++;
                                // When the $+ chain runs to the end of the tokens, the "$" and the
                                // $+ tokens are dropped and nothing is written.
                                if (i + 1 >= tokens.Count)
                                    continue;

                                i++;
                                if (tokens[i].Code.Compare("$") && i + 1 < tokens.Count && tokens[i + 1].TokenIdent == TokenIdent.Identifier && tokens[i + 1].Code.Compare("$+"))
                                {
                                    //Next identifier is also a dollar char
                                    i++;
                                    escape += "$";

                                    while (i + 1 < tokens.Count && tokens[i + 1].TokenIdent == TokenIdent.Identifier && tokens[i + 1].Code.Compare("$+"))
                                        i++;
                                    if (i + 1 < tokens.Count)
                                        i++;
                                }

                                // A block after the chain executes its own sub-tokens; the escape
                                // prefix is not applied to it.
                                var code = tokens[i].TokenIdent == TokenIdent.Block ? tokens[i].SubTokens : MetaIdentifiers.ParseIdentifiers(escape + tokens[i].Code, false, false, null, line, false);
                                b.Append(MetaIdentifiers.ExecuteIdentifiers(script, line, code, false));

                                continue;
                            }
                        }
                        break;
                    case TokenIdent.EvalString:
                    case TokenIdent.Identifier:
                        if (e.Code.StartsWith("$+", StringComparison.Ordinal)) continue;
                        // An identifier right after a $+ is not executed here; it falls through
                        // and is copied as raw code.
                        if (i == 0 || tokens[i - 1].TokenIdent != TokenIdent.Identifier || !tokens[i - 1].Code.StartsWith("$+", StringComparison.Ordinal))
                        {
                            var code = MetaIdentifiers.ParseIdentifiers(e.Code, false, false, null, line, false);
                            var val = MetaIdentifiers.ExecuteIdentifiers(script, line, code, false);
                            //Skip over $+ identifiers
                            if (i + 1 < tokens.Count && tokens[i + 1].TokenIdent == TokenIdent.Identifier && tokens[i + 1].Code.Compare("$+"))
                            {
                                // The identifier's value is concatenated with the next token's
                                // code, or with its block text from Combine, and the result is
                                // parsed and executed again. For example, "$a $+ b" runs the value
                                // of $a followed by "b".
                                i++;
                                if (i + 1 < tokens.Count)
                                {
                                    i++;
                                    code = MetaIdentifiers.ParseIdentifiers(val + (tokens[i].TokenIdent == TokenIdent.Block ? MetaIdentifiers.Combine(tokens[i].SubTokens) : tokens[i].Code), false, false, null, line, false);
                                    val = MetaIdentifiers.ExecuteIdentifiers(script, line, code, false);
                                }
                            }
                            b.Append(val);
                            continue;
                        }
                        break;
                    case TokenIdent.UserVariable:
                        if (i == 0 || tokens[i - 1].TokenIdent != TokenIdent.Identifier || !tokens[i - 1].Code.StartsWith("$+", StringComparison.Ordinal))
                        {
                            var code = MetaIdentifiers.ParseIdentifiers(e.Code, false, false, null, line, false);
                            b.Append(MetaIdentifiers.ExecuteIdentifiers(script, line, code, false));
                            continue;
                        }
                        break;
                    case TokenIdent.Block:
                        if (i == 0 || tokens[i - 1].TokenIdent != TokenIdent.Identifier || !tokens[i - 1].Code.StartsWith("$+", StringComparison.Ordinal))
                        {
                            b.Append(MetaIdentifiers.ExecuteIdentifiers(script, line, e.SubTokens, false));
                            continue;
                        }
                        // A block directly after $+ is not executed; its sub-tokens are written
                        // back as text through Combine.
                        b.Append(MetaIdentifiers.Combine(e.SubTokens));
                        continue;
                }
                b.Append(tokens[i].Code);
            }

            return b.ToString();
        }



        ///<summary>Replaces inline variables with the value of the variables</summary>
        /// <remarks>
        /// valid press: [%v1]
        /// valid press: [%v1] wielkośc
        /// valid press: piare przed [%v8] wielkośc
        /// valid press: piare przed[%v8]v wielkośc
        /// valid press: piare przed[%v8]v]wielkośc
        /// valid press: piare przed[%v8]] wielkośc
        /// invalid press: piare przed[%v8] wielkośc]
        /// invalid press: piare przed[%v8]wielkośc]
        /// invalid press: piare przed[%v8][wielkośc]
        /// invalid press: piare przed[%v8]wielko[ść]
        /// </remarks>
        internal static string ParseBrackets(string text, Script script, int line, bool isVar)
        {
            var sb = new StringBuilder();
            var evalSb = new StringBuilder();
            // currentToken moves down on each valid '[' and back up through Parent on each valid
            // ']'.
            var root = new StringToken { SubTokens = new List<StringToken>(), Parent = null, Code = "root" };
            var currentToken = root;
            var depth = 0;
            var parseComma = false;

            var p = new StringParser(text);
            while (!p.EndOfText)
            {
                var c = p.Peek(0);
                //Valid start braceket such as startup [
                //1st check is it a valid start bracket
                //2nd check if this valid start bracket is the start of event parse mode statement
                switch (c)
                {
                    case '[':
                        if (IsValidStartBracket(p, isVar) && FoundEvenBrackets(p, isVar))
                        {
                            // Only an outermost '[' decides parseComma; it is true when the four
                            // characters after the bracket are " $+ ".
                            if (depth == 0)
                            {
                                //If this is the first start val check if this is an $+ statement. This is important as we need to prune any trailing whitespace caused by $+
                                //e.g echo -a piece [$+ $+] [$iif(on, test, off)]
                                parseComma = p.Peek(p.Position + 1, 4).Compare(" $+ ");

                                //Bracket inside of a $+ sequence that has a trailing whitespace
                                //add it to skip it
                            }
                            else if (p.Peek(p.Position + 1, 4).Compare(" $+ ") && sb.Length > 0 && sb[sb.Length - 1] == ' ')
                            {
                                // A nested '[' followed by " $+ " drops one buffered trailing
                                // space, so the inner result joins the text before it.
                                sb.Length--;
                            }
                            depth++;

                            //We need to create a new token, anything before the current token will become a string token unless the current token is of block type
                            if (sb.Length > 0)
                            {
                                var t1 = new StringToken
                                {
                                    TokenIdent = TokenIdent.String,
                                    Code = sb.ToString()
                                };

                                currentToken.SubTokens.Add(t1);
                                sb.Length = 0;
                            }

                            currentToken = new StringToken { Parent = currentToken, TokenIdent = TokenIdent.Block, Code = "[", SubTokens = new List<StringToken>() };
                            currentToken.Parent.SubTokens.Add(currentToken);
                            //Skip the bracket and the whitespace that follows it
                            p.MoveAhead(2);
                            continue;
                        }

                        //Invalid start bracket found, but we need to allow overly loose parsing for certain scripts
                        /* allow: 
                         * [perm]perm [ok]: /did -ra #test 1 Event Moo! $iif(edited isnum,timer APoi 1 %rss.interval / 1000 . $+ s
                            echo $iif([,OOPS -> [,[I DID IT])
                            echo $iif(],OOPS -> ],[I DID IT])
                            echo -a blah blah [test] $iif([,OOPS -> [,pieces [hello[]$iif($,OOPS -> $,pieces [hello[])
                            echo -a blah blah [test] $iif([,OOPS -> [,pieces [hello]] [$iif($,OOPS -> $,pieces [hello]]
                            echo -a blah blah [test] $iif([,OOPS -> [,pieces [hello]]])
                            /set foo 1
                            /echo -a testa $iif([,2,3)
                            /echo -a testa $iif(],2,3)
                            /set oopsie [
                            /echo -a start $+ %oopsie
                            /set oopsie2 ]
                            /echo -a start $+ %oopsie2 end
                            /echo -a testa $iif($,v,^)
                        */
                        if (p.Peek(-1) == '\0' || p.Peek(-1) == ' ')
                        {
                            // A "[[" at the start of the text or after a space, followed by end of
                            // text or a space, skips its first '[' without writing it. Any other
                            // invalid '[' falls through as literal text.
                            if (p.Peek(1) == '[')
                            {
                                //Special cases - [[] or [[]text]
                                if (p.Peek(2) == '\0')
                                {
                                    p.MoveAhead();
                                    continue;
                                }
                                if (p.Peek(2) == ' ')
                                {
                                    p.MoveAhead();
                                    continue;
                                }
                            }

                        }
                        break;
                    case ']':

                        if (depth > 0 && IsValidEndBracket(p, isVar))
                        {
                            // Only one trailing space is removed, so "b  " becomes "b ".
                            if (sb.Length > 0)
                            {
                                //Strip trailing white espace
                                if (sb[sb.Length - 1] == ' ')
                                    sb.Length--;
                                if (sb.Length > 0)
                                {

                                    //Empty brackets will not become string tokens, instead just anything before the bracket if not empty
                                    var t1 = new StringToken
                                    {
                                        TokenIdent = TokenIdent.String,
                                        Code = sb.ToString()
                                    };

                                    currentToken.SubTokens.Add(t1);
                                    sb.Length = 0;
                                }
                            }

                            //Move pointer to parent but does not create a new token
                            if (currentToken.Parent != null)
                                currentToken = currentToken.Parent;
                            depth--;
                            
                            //Not the outermost end bracket, keep going
                            if (depth != 0)
                            {
                                // Inner ']' characters are consumed and never written; the token
                                // tree already records the nesting.
                                p.MoveAhead();
                                continue;
                            }

                            //We found our start bracket's closing tag, execute id and cleanup ourselves, return none of these to the main parse process since they have been handled
                            bool eval;
                            // root holds only the one outermost block here. Text outside groups
                            // goes to evalSb and root is cleared after each group, so SubTokens[0]
                            // is that block.
                            var encoded = LoopBrackets(script, line, root.SubTokens[0].SubTokens, out eval);
                            
                            // When the group began with " $+ ", one space before it in the output
                            // is removed, so "x [ $+ y ]" joins the result onto "x".
                            if (parseComma && evalSb.Length > 0 && evalSb[evalSb.Length - 1] == ' ')
                                evalSb.Length--;

                            // An empty result writes nothing, not even the markers.
                            var skip = string.IsNullOrEmpty(encoded);
                            if (!skip)
                            {
                                evalSb.Append('\xf003');
                                evalSb.Append(encoded);
                                evalSb.Append('\xf003');
                            }
                            //Ignore trailing whitespace for strings and identifiers, we dont need it anymore
                            if (p.Peek(1) == ' ')
                            {
                                // The space after ']' is consumed when the result was empty, to
                                // avoid a double space. It is also consumed when the four
                                // characters read there match " $+ ", so the value joins the
                                // following text.
                                if (skip || p.Peek(p.Position - 4, 4).Compare(" $+ "))
                                    p.MoveAhead();
                            }
                            parseComma = false;

                            //Clear out all block tokens since we have executed identifiers
                            root.SubTokens.Clear();
                            p.MoveAhead();
                            continue;
                        }
                        
                        // Outside a group, any buffered text is flushed to the output before this
                        // ']' is handled as plain text; inside a group it stays buffered.
                        if (depth == 0)
                        {
                            evalSb.Append(sb);
                            sb.Length = 0;
                        }

                        //Logic to ignore stray ] flat [] can occur if scripts are loosely written, we allow ] to became valid if surrounded by spaces or empty ones
                        //e.g echo -a [] [test]. Same goes for end strings
                        if ((p.Peek(-1) == '\0' || p.Peek(-1) == ' ') &&
                            p.Peek(1) == ']' && (p.Peek(2) == '\0' || p.Peek(2) == ' '))
                        {
                            p.MoveAhead();
                            continue;
                        }
                        break;
                }
                // Characters outside groups go straight to the output; inside a group they are
                // buffered for the current block token.
                if (depth == 0)
                    evalSb.Append(p.Peek(0));
                else
                    sb.Append(p.Peek(0));

                p.MoveAhead();
            }
            return evalSb.ToString();
        }

        /// <summary>
        /// Scans forward from the current '[' and reports whether it is matched. The parser is
        /// always moved back to start, so the caller resumes at the same '['. A ']' seen while the
        /// count is zero is ignored. When the text ends first, the '[' is treated as literal text.
        /// </summary>
        static bool FoundEvenBrackets(StringParser parser, bool isVar)
        {
            var start = parser.Position;
            var counter = 0;
            char c;
            while ((c = parser.Peek(0)) != '\0')
            {
                switch (c)
                {
                    case '[':
                        // A start bracket counts only at the start of the text, after a space, or
                        // after a comma when isVar, and only when a space follows it. "a [ b ]"
                        // opens a group; "a[ b ]" and "[b ]" do not.
                        if (IsValidStartBracket(parser, isVar))
                            counter++;
                        break;
                    case ']':
                        if (counter > 0 && IsValidEndBracket(parser, isVar))
                        {
                            counter--;
                            if (counter == 0)
                            {
                                parser.MoveTo(start);
                                return true;
                            }
                        }
                        break;
                }
                parser.MoveAhead();
            }
            parser.MoveTo(start);
            return false;
        }

        //Checks if a bracket was inline such as the pieces of [share] x example
        static bool IsValidStartBracket(StringParser parser, bool isVar)
        {
            //[test moo \1 moo [test] cat [cat foo]]
            //Flat first bracket set is ok if all following closing brackets are followed by a whitespace character or eol
            if (parser.Position == 0 || parser.Peek(-1) == ' ' || (isVar && parser.Peek(-1) == ','))
            {
                //On valid start bracket cannot be followed by EOL
                if (parser.Peek(1) == ' ')
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the preceding-space test applies only to the
        /// isVar comma branch. Both "a ] b" and "a] b" end a group, and with isVar "a ],%b" does
        /// but "a],%b" does not. A ']' at position 0 never ends a group.
        /// </summary>
        static bool IsValidEndBracket(StringParser parser, bool isVar)
        {
            //Invalid if bracket is the first character
            if (parser.Position > 0 && (parser.Peek(1) == '\0' || parser.Peek(1) == ' ' || (isVar && (parser.Peek(1) == ',' && (parser.Peek(2) == '%' || (parser.Peek(2) == ' ' && parser.Peek(3) == '%')))) &&
                                        parser.Peek(-1) == ' '))
                return true;
            return false;
        }
    }
}
