using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Scripting
{
    [SuppressMessage("ReSharper", "RedundantIfElseBlock")]
    [SuppressMessage("ReSharper", "RedundantAssignment")]
    internal static class Parser
    {
        /// <summary>
        /// Bit flags kept on each Token; CreateToken sets Raw when the first word is var or
        /// sockread, and Brackets when the text holds both '[ ' and ' ]', and the values combine
        /// with bitwise OR.
        /// </summary>
        [Flags]
        internal enum ParseFlags
        {
            None = 0,
            Raw = 1,
            Brackets = 2,
            Loop = 4
        }

        #region Enums

        /// <summary>
        /// Kinds shared by the first-pass TempToken list and the final Token lists; Group drops
        /// Whitespace, Newline and NewlineExtra, and only Group produces Block, Expression and
        /// ExpressionNoOp.
        /// </summary>
        internal enum TokenIdent
        {
            Null,
            If,
            Elseif,
            Else,
            While,
            Label,
            BlockStart,
            BlockEnd,
            Expression,
            ExpressionNoOp,
            String,
            EvalString,
            Whitespace,
            Newline,
            /// <summary>
            /// A ' | ' separator between statements on one line; keyword checks treat it like a
            /// newline when deciding whether a statement starts.
            /// </summary>
            NewlineExtra,
            Property,
            Block,
            Identifier,
            UserVariable,
            Function,
            And,
            Or,
            Operator,
            Comma,
            Not,
            /// <summary>
            /// An 'else' followed by a newline or the end of the text instead of a space; Group
            /// treats it like Else when wrapping a command that follows.
            /// </summary>
            InvalidElse
        }

        /// <summary>
        /// First-pass token built by Parse: its kind, raw text and the source line it was read on;
        /// Group turns a list of these into Token objects.
        /// </summary>
        private struct TempToken
        {
            internal int Line;
            internal TokenIdent TokenIdent;
            internal string Code;
        }

        #endregion

        /// <summary>
        /// Strips only a leading run of '/', '!', '.' and '&amp;', plus spaces when whitespace is
        /// true, so '//!.echo' becomes 'echo' while '/echo/' keeps its trailing slash.
        /// </summary>
        internal static string TrimSpecialCharacters(string text, bool whitespace = false)
        {
            return whitespace ? text.TrimStart(' ', '/', '!', '.', '&') : text.TrimStart('/', '!', '.', '&');
        }

        internal static bool Parse(CoreScript script, string text, int startline = 0, bool editBox = false)
        {
            // MenuDepth is taken before the text is normalized below.
            if (script.Menu)
                script.MenuDepth = Strings.CountStart(text, '.');

            // Splitting on spaces with empty entries removed and rejoining turns every run of
            // spaces into one and drops leading and trailing spaces, so '  echo   hi ' becomes
            // 'echo hi'; newlines and tabs are kept, and later checks such as ' | ' rely on the
            // single spaces.
            var split = text.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
            text = string.Join(" ", split);
            if (string.IsNullOrEmpty(text)) return false;

            if (script.Menu)
            {
                // The leading dots of a menu line are split from the rest by inserting ' $+ ', so
                // '..Join' becomes '.. $+ Join'.
                var num = 0;
                while (num < text.Length && text[num] == '.') num++;
                if (num > 0)
                    text = text.Insert(num, " $+ ");
            }

            var temptokens = new List<TempToken>();
            var sb = new StringBuilder();
            var currLine = startline;
            if (currLine == 0) currLine = 1;
            // A body starting with '{' is a multi-line block; any other body is a single line, and
            // scanning stops at its first newline.
            var isBlock = text.TrimStart(new[] {' '}).StartsWith("{", StringComparison.Ordinal);
            var isExtraLine = false;
            var hasEnd = false;
            var isEnd = false;

            // Each character either flushes the word gathered in sb by emitting a TempToken and
            // continuing, or falls through the switch and is appended to sb, so sb holds the text
            // read since the last emitted token.
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];

                if (isExtraLine)
                {
                    // A newline ends the region and then goes through the switch like any other
                    // newline.
                    if (c == '\n')
                    {
                        isExtraLine = false;
                        hasEnd = false;
                    }
                    else if (c == ' ' && Peek(text, i, 3) == " | ")
                    {
                        i += 2;

                        if (hasEnd)
                        {
                            isExtraLine = false;
                            hasEnd = false;

                            if (Peek(text, i, 4) == " /* ")
                            {
                                i += 4;
                                isExtraLine = true;
                            }
                        }
                        else
                        {
                            if (Peek(text, i, 4) == " */ ")
                            {
                                i += 4;
                                hasEnd = true;
                            }
                        }
                    }

                    // When the region has just closed, the current character still goes through
                    // the switch below.
                    if (isExtraLine) continue;
                }

                switch (c)
                {
                    case '$':
                        // '$&' followed only by spaces and a newline joins the next line to this
                        // one: the marker, the spaces and the newline are skipped and only the
                        // line counter advances, so even a single-line body reads on past that
                        // newline.
                        if (Peek(text, i, 2) == "$&")
                        {
                            var num2 = i + 2;
                            var num3 = 0;
                            for (; num2 < text.Length && text[num2] == ' '; num2++) num3++;
                            if (Peek(text, num2, 1) == "\n")
                            {
                                currLine++;
                                i += 2 + num3;
                                continue;
                            }
                        }

                        break;
                    case ';':
                        // A ';' at a statement start (text start, or after a newline, ' | ', '{'
                        // or '}') begins a comment that runs to the end of the line.
                        if (sb.Length == 0)
                        {
                            var tokenIdent = PeakNoWhiteSpace(temptokens.Count - 1, temptokens);
                            if (i == 0 || tokenIdent == TokenIdent.Newline || tokenIdent == TokenIdent.NewlineExtra ||
                                tokenIdent == TokenIdent.BlockEnd || tokenIdent == TokenIdent.BlockStart)
                            {
                                i++;
                                var num4 = i;
                                while (num4 < text.Length && text[num4] != '\n')
                                {
                                    // A standalone '}' ends the comment early so the block still
                                    // closes.
                                    if (text[num4] == '}')
                                    {
                                        if ((num4 == 0 || text[num4 - 1] == ' ') &&
                                            (num4 + 1 >= text.Length || text[num4 + 1] == ' ' || text[num4 + 1] == '\n'))
                                            break;
                                    }
                                    else if (text[num4] == '|')
                                    {
                                        // A standalone '|' also ends the comment; this step back
                                        // plus the one after the loop leaves i two before the '|',
                                        // so the loop increment lands on the space before it and
                                        // the ' ' case sees ' | '.
                                        if (num4 == 0 || text[num4 - 1] == ' ')
                                        {
                                            if (num4 + 1 >= text.Length || text[num4 + 1] == ' ')
                                            {
                                                num4--;
                                                break;
                                            }
                                        }
                                    }

                                    num4++;
                                }

                                // Stepping back makes the loop increment land on the character
                                // that stopped the scan, the newline or '}', so it is handled
                                // normally; at the end of the text the loop simply finishes.
                                num4--;
                                i = num4;
                                continue;
                            }
                        }

                        break;

                    case ' ':
                        // ' | ' becomes a NewlineExtra token, and i moves to its trailing space so
                        // the loop increment passes it; other spaces become Whitespace tokens,
                        // which also flush the word in sb.
                        if (Peek(text, i, 3) == " | ")
                        {
                            AddToken(TokenIdent.NewlineExtra, sb, currLine, " | ", temptokens);
                            i += 2;
                            if (Peek(text, i, 4) == " /* ")
                            {
                                i += 4;
                                isExtraLine = true;
                            }
                        }
                        else
                        {
                            AddToken(TokenIdent.Whitespace, sb, currLine, " ", temptokens);
                        }

                        continue;

                    case '|':
                        // A '|' that starts a line continued with '$&' has no space before it, so
                        // the ' ' case cannot match ' | '; Peek looks back into text, which still
                        // holds the skipped '$&' and newline, and i++ passes the space after the
                        // '|'.
                        if (Peek(text, i - 3, 3) == "$&\n" || Peek(text, i - 4, 4) == "$& \n")
                        {
                            if (Peek(text, i, 1) == " ")
                            {
                                AddToken(TokenIdent.NewlineExtra, sb, currLine, " | ", temptokens);
                                i++;
                                continue;
                            }
                        }

                        break;

                    case 'I':
                    case 'i':
                        // 'if' is a keyword only when sb holds nothing but command prefixes, the
                        // next character is a space, a newline or the end, and the previous
                        // non-whitespace token starts a statement; sb is cleared as soon as the
                        // word matches.
                        if (string.IsNullOrEmpty(RemovePrefix(sb.ToString())) &&
                            Strings.Compare(Peek(text, i, 2), "if", true))
                        {
                            var str = Peek(text, i + 2, 1);
                            if (string.IsNullOrEmpty(str) || str[0] == ' ' || str[0] == '\n')
                            {
                                sb.Length = 0;
                                var tokenIdent = PeakNoWhiteSpace(temptokens.Count - 1, temptokens);
                                if (tokenIdent == TokenIdent.Newline || tokenIdent == TokenIdent.NewlineExtra ||
                                    tokenIdent == TokenIdent.BlockStart || tokenIdent == TokenIdent.BlockEnd ||
                                    tokenIdent == TokenIdent.Null)
                                {
                                    AddToken(TokenIdent.If, sb, currLine, "if", temptokens);
                                    // With no space after 'if' an empty String is added so Group
                                    // still finds a condition after the If token; i += 2 plus the
                                    // loop increment also passes the character after the keyword.
                                    if (!Strings.Compare(str, " ", false))
                                        AddToken(TokenIdent.String, sb, currLine, string.Empty, temptokens);
                                    i += 2;
                                    continue;
                                }
                            }
                        }

                        break;

                    case 'E':
                    case 'e':
                        if (string.IsNullOrEmpty(RemovePrefix(sb.ToString())))
                        {
                            // 'else if' and 'elseif' both yield Elseif and, unlike 'if', are not
                            // accepted right after '{'; a following character other than a space
                            // or newline breaks out, and the letter is appended to sb as text.
                            if (Strings.Compare(Peek(text, i, 7), "else if", true))
                            {
                                sb.Length = 0;
                                var str = Peek(text, i + 7, 1);
                                if (!string.IsNullOrEmpty(str) && str[0] != ' ' && str[0] != '\n')
                                    break;
                                var tokenIdent = PeakNoWhiteSpace(temptokens.Count - 1, temptokens);
                                if (tokenIdent != TokenIdent.Newline && tokenIdent != TokenIdent.NewlineExtra &&
                                    tokenIdent != TokenIdent.BlockEnd && tokenIdent != TokenIdent.Null)
                                    break;
                                AddToken(TokenIdent.Elseif, sb, currLine, "else if", temptokens);
                                if (!Strings.Compare(str, " ", false))
                                    AddToken(TokenIdent.String, sb, currLine, string.Empty, temptokens);
                                i += 7;
                                continue;
                            }

                            if (Strings.Compare(Peek(text, i, 6), "elseif", true))
                            {
                                sb.Length = 0;
                                var str = Peek(text, i + 6, 1);
                                if (!string.IsNullOrEmpty(str) && str[0] != ' ' && str[0] != '\n')
                                    break;
                                var tokenIdent = PeakNoWhiteSpace(temptokens.Count - 1, temptokens);
                                if (tokenIdent != TokenIdent.Newline && tokenIdent != TokenIdent.NewlineExtra &&
                                    tokenIdent != TokenIdent.BlockEnd && tokenIdent != TokenIdent.Null)
                                    break;
                                AddToken(TokenIdent.Elseif, sb, currLine, "elseif", temptokens);
                                if (!Strings.Compare(str, " ", false))
                                    AddToken(TokenIdent.String, sb, currLine, string.Empty, temptokens);
                                i += 6;
                                continue;
                            }

                            if (Strings.Compare(Peek(text, i, 4), "else", true))
                            {
                                sb.Length = 0;
                                var str = Peek(text, i + 4, 1);
                                if (string.IsNullOrEmpty(str) || str[0] == ' ' || str[0] == '\n')
                                {
                                    var tokenIdent = PeakNoWhiteSpace(temptokens.Count - 1, temptokens);
                                    if (tokenIdent == TokenIdent.Newline || tokenIdent == TokenIdent.NewlineExtra ||
                                        tokenIdent == TokenIdent.BlockEnd || tokenIdent == TokenIdent.Null)
                                    {
                                        // 'else' followed by a space gives Else; followed by a
                                        // newline or the end it gives InvalidElse; a longer word
                                        // such as 'elsewhere' fails the next-character test and
                                        // stays text.
                                        AddToken(Strings.Compare(str, " ", false) ? TokenIdent.Else : TokenIdent.InvalidElse,
                                            sb, currLine, "else",
                                            temptokens);
                                        i += 4;
                                        continue;
                                    }
                                }
                            }
                        }

                        break;

                    case 'W':
                    case 'w':
                        // 'while' needs a trailing space; i += 5 together with the loop increment
                        // passes the keyword and that space.
                        if (string.IsNullOrEmpty(RemovePrefix(sb.ToString())) &&
                            Strings.Compare(Peek(text, i, 6), "while ", true))
                        {
                            var tokenIdent = PeakNoWhiteSpace(temptokens.Count - 1, temptokens);
                            if (tokenIdent == TokenIdent.Newline || tokenIdent == TokenIdent.NewlineExtra ||
                                tokenIdent == TokenIdent.BlockStart || tokenIdent == TokenIdent.BlockEnd ||
                                tokenIdent == TokenIdent.Null)
                            {
                                AddToken(TokenIdent.While, sb, currLine, "while", temptokens);
                                i += 5;
                                continue;
                            }
                        }

                        break;

                    case '{':
                        // Braces count only when they stand alone between spaces, tabs, newlines
                        // or the text ends, so the '{' in a word like 'a{b' stays part of the
                        // word.
                        if (i == 0 || text[i - 1] == '\n' || text[i - 1] == ' ' || text[i - 1] == '\t')
                        {
                            if (i + 1 >= text.Length || text[i + 1] == '\n' || text[i + 1] == ' ' ||
                                text[i + 1] == '\t')
                            {
                                AddToken(TokenIdent.BlockStart, sb, currLine, "{", temptokens);
                                continue;
                            }
                        }

                        break;

                    case '}':
                        if (i == 0 || text[i - 1] == '\n' || text[i - 1] == ' ' || text[i - 1] == '\t')
                        {
                            if (i + 1 >= text.Length || text[i + 1] == '\n' || text[i + 1] == ' ' ||
                                text[i + 1] == '\t')
                            {
                                AddToken(TokenIdent.BlockEnd, sb, currLine, "}", temptokens);
                                continue;
                            }
                        }

                        break;

                    case '\n':
                        // A single-line body stops at its first newline and the rest of the text
                        // is ignored; in a block each newline becomes a Newline token and advances
                        // the line counter.
                        if (!isBlock)
                        {
                            isEnd = true;
                            break;
                        }

                        AddToken(TokenIdent.Newline, sb, currLine, "\n", temptokens);
                        currLine++;
                        continue;
                }

                // Only the newline case sets isEnd, and it breaks out of the switch instead of
                // continuing, so the newline is not appended.
                if (isEnd) break;
                sb.Append(text[i]);
            }

            // The last word has no terminator to flush it, so it is added here, trimmed of spaces.
            if (sb.Length > 0)
            {
                temptokens.Add(new TempToken
                {
                    TokenIdent = TokenIdent.String,
                    Code = sb.ToString().Trim(' '),
                    Line = currLine
                });
                sb.Length = 0;
            }

            Group(script, temptokens, editBox);
            temptokens.Clear();
            return true;
        }

        /// <summary>
        /// Reads an event header of colon-separated fields, optionally led by 'me:', into
        /// TriggerParams and then parses the body after it. For '1:text:*hi*:#:echo hi',
        /// EventParamLength('text') is 3, so TriggerParams becomes ['1', 'text', '*hi*', '#'] and
        /// Parse receives 'echo hi'.
        /// </summary>
        internal static bool ParseTrigger(CoreScript coreScript, string text, int startline)
        {
            if (string.IsNullOrEmpty(text)) return false;
            var split = text.Split(':');
            if (split.Length < 2) return false;
            var startParam = 0;
            // A leading 'me' field sets Me and shifts every later field by one.
            if (Strings.Compare(split[0], "me", true))
            {
                coreScript.Me = true;
                startParam = 1;
            }

            // The event name is the field after the level; an unknown event (0) or too few fields
            // fails.
            var len = EventParamLength(split[startParam + 1], split.Length, true, coreScript);
            if (len == 0 || split.Length < len + startParam) return false;

            coreScript.TriggerParams = new string[len + 1];
            // flen is the offset in text just past the fields copied so far, one colon each,
            // starting past 'me:' when present; in the example above it ends at 12, where '#'
            // begins.
            var flen = coreScript.Me ? split[0].Length + 1 : 0;
            for (var i = 0; i < len; i++)
            {
                flen += split[i + startParam].Length + 1;
                // Only the level goes through ParseTriggerFlags, which strips flag characters and
                // sets properties such as Regex before the scan below reads it.
                if (i == 0)
                    coreScript.TriggerParams[0] = ParseTriggerFlags(coreScript, split[i + startParam]);
                else
                    coreScript.TriggerParams[i] = split[i + startParam];
            }

            var regex = false;
            // The last header field runs to the next ':' or to a '{' preceded by a space or ':';
            // with Regex set, each '/' toggles a state in which ':' is not a delimiter, so a
            // pattern like '/a:b/' stays whole.
            for (var i = flen; i < text.Length; i++)
            {
                if (coreScript.Regex && text[i] == '/') regex = !regex;
                if (text[i] == ':' && !regex)
                {
                    // A ':' as the last character leaves no body, so the trigger fails.
                    if (i + 1 >= text.Length) return false;
                    coreScript.TriggerParams[len] = text.Substring(flen, i - flen);
                    return Parse(coreScript, text.Substring(i + 1).TrimStart(' '), startline, false);
                }

                if (text[i] == '{' && i > 0)
                {
                    if (text[i - 1] == ' ' || text[i - 1] == ':')
                    {
                        // The '{' stays in the text handed to Parse, which makes the body parse as
                        // a multi-line block.
                        coreScript.TriggerParams[len] = text.Substring(flen, i - flen).TrimEnd(' ');
                        return Parse(coreScript, text.Substring(i).TrimStart(' '), startline, false);
                    }
                }
            }

            // Reaching the end without a delimiter fails.
            return false;
        }

        /// <summary>
        /// Returns how many fields precede the last header field of the named event, or 0 for an
        /// unknown event; ParseTrigger stores that many fields and then the last one. With
        /// setFlags, some events also switch on global Scripting flags or coreScript.Before.
        /// </summary>
        internal static int EventParamLength(string scriptEvent, int paramLength, bool setFlags,
            CoreScript coreScript)
        {
            switch (scriptEvent.ToLower())
            {
                case "text":
                case "notice":
                case "vcmd":
                case "action":
                case "clienttext":
                    return 3;
                case "open":
                    // paramLength is the field count of the whole trigger: '1:open:?:echo' has 4,
                    // so 2 is returned and TriggerParams holds '1', 'open' and '?' as the last
                    // field.
                    return paramLength == 4 ? 2 : 3;
                case "dialog":
                    return 4;
                case "keydown":
                    if (setFlags) Scripting.UseKeyDown = true;
                    return 3;
                case "keyup":
                    if (setFlags) Scripting.UseKeyUp = true;
                    return 3;
                case "char":
                    if (setFlags) Scripting.UseChar = true;
                    return 3;
                case "hotlink":
                    if (setFlags) coreScript.Before = true;
                    return 3;
                case "parseline":
                    if (setFlags) Scripting.ParseLine = true;
                    return 3;
                // Two fields, level and event name, with the next field as the last one:
                // '1:join:#chan:echo hi' gives ['1', 'join', '#chan'].
                case "topic":
                case "dehelp":
                case "help":
                case "deowner":
                case "owner":
                case "deadmin":
                case "admin":
                case "deop":
                case "op":
                case "devoice":
                case "voice":
                case "mode":
                case "servermode":
                case "rawmode":
                case "join":
                case "part":
                case "kick":
                case "invite":
                case "snotice":
                case "wallops":
                case "sockopen":
                case "sockread":
                case "sockwrite":
                case "socklisten":
                case "sockclose":
                case "udpread":
                case "error":
                case "signal":
                case "serverop":
                case "dccserver":
                case "chgial":
                case "tabcomp":
                case "zip":
                case "unzip":
                case "input":
                case "sendfail":
                case "getfail":
                case "filesent":
                case "filercvd":
                case "download":
                case "ctcpreply":
                case "ban":
                case "unban":
                case "serv":
                case "close":
                case "logon":
                case "chat":
                case "active":
                    return 2;
                case "mscroll":
                    if (setFlags) Scripting.Mscroll = true;
                    return 2;
                case "closing":
                    if (setFlags) coreScript.Before = true;
                    return 2;
                // Only the level precedes the last field, which is then the event name itself:
                // '1:connect:echo hi' gives ['1', 'connect'].
                case "darkmodechanged":
                case "options":
                case "agent":
                case "connect":
                case "connectfail":
                case "disconnect":
                case "dns":
                case "ping":
                case "pong":
                case "notify":
                case "unotify":
                case "nick":
                case "quit":
                case "usermode":
                case "playend":
                case "start":
                case "unload":
                case "song":
                case "appactive":
                case "resume":
                case "suspend":
                case "load":
                case "songend":
                case "mp3end":
                case "waveend":
                case "midiend":
                case "nosound":
                case "exit":
                    return 1;
            }

            return 0;
        }

        /// <summary>
        /// Tests whether the brace at num in lineText stands alone. An opening '{' may follow the
        /// start, ':', a space or a line break and must be followed by a space or line break, so a
        /// '{' at the very end does not count; a closing '}' may also end the text.
        /// </summary>
        internal static bool IsValidBracket(char c, int num, string lineText)
        {
            if (c == '{')
            {
                if (num == 0 || lineText[num - 1] == ':' || lineText[num - 1] == ' ' || lineText[num - 1] == '\n' ||
                    lineText[num - 1] == '\r')
                {
                    if (num + 1 < lineText.Length)
                    {
                        if (lineText[num + 1] == ' ' || lineText[num + 1] == '\n' || lineText[num + 1] == '\r')
                            return true;
                    }
                }
            }

            if (c == '}')
            {
                if (num == 0 || lineText[num - 1] == ' ' || lineText[num - 1] == '\n' || lineText[num - 1] == '\r')
                {
                    if (num + 1 >= lineText.Length ||
                        (num + 1 < lineText.Length &&
                         (lineText[num + 1] == ' ' || lineText[num + 1] == '\n' || lineText[num + 1] == '\r')))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes every '$', '&amp;', '@', '!' and '^' wherever it appears in the level field,
        /// setting Regex, NotHalted, OnlyOps, NotMe and Before in that order, and returns the rest;
        /// '@!100' sets OnlyOps and NotMe and returns '100'. Properties are only ever set to true
        /// here.
        /// </summary>
        internal static string ParseTriggerFlags(CoreScript coreScript, string flags)
        {
            if (flags.IndexOf('$') > -1)
            {
                coreScript.Regex = true;
                flags = flags.Replace("$", string.Empty);
            }

            if (flags.IndexOf('&') > -1)
            {
                coreScript.NotHalted = true;
                flags = flags.Replace("&", string.Empty);
            }

            if (flags.IndexOf('@') > -1)
            {
                coreScript.OnlyOps = true;
                flags = flags.Replace("@", string.Empty);
            }

            if (flags.IndexOf('!') > -1)
            {
                coreScript.NotMe = true;
                flags = flags.Replace("!", string.Empty);
            }

            if (flags.IndexOf('^') > -1)
            {
                coreScript.Before = true;
                flags = flags.Replace("^", string.Empty);
            }

            return flags;
        }

        /// <summary>
        /// Reads the word at i, up to a space, ')' or the end, and returns the index just past it
        /// when the lowercased word is a known comparison operator, else -1; for '$1 == 2' with i =
        /// 3 the word is '==' and 5 is returned. Each listed operator also appears with a leading
        /// '!', and '&amp;&amp;' and '||' count only when allOperators is true.
        /// </summary>
        internal static int Operator(string text, int i, bool allOperators)
        {
            var num = i;
            while (num < text.Length && (text[num] != ' ' && text[num] != ')')) num++;
            // An empty word, with i already on a space, a ')' or past the end, is not an operator.
            if (num <= i) return -1;
            var temp = text.Substring(i, num - i).ToLower();
            switch (temp)
            {
                case "!&":
                case "!//":
                case "!<":
                case "!<=":
                case "!=":
                case "!==":
                case "!===":
                case "!>":
                case "!>=":
                case "!isadmin":
                case "!isalnum":
                case "!isalpha":
                case "!isban":
                case "!ischan":
                case "!isexcept":
                case "!ishop":
                case "!ishelp":
                case "!isignore":
                case "!isin":
                case "!isincs":
                case "!isinvite":
                case "!isletter":
                case "!islower":
                case "!isnum":
                case "!ison":
                case "!isop":
                case "!isowner":
                case "!isreg":
                case "!isupper":
                case "!isurl":
                case "!isvo":
                case "!isvoice":
                case "!iswm":
                case "!iswmcs":
                case "!\\\\":
                case "!isnotify":
                case "!isaop":
                case "!isavoice":
                case "!isprotect":
                case "&":
                case "//":
                case "<":
                case "<=":
                case "=":
                case "==":
                case "===":
                case ">":
                case ">=":
                case "isadmin":
                case "isalnum":
                case "isalpha":
                case "isban":
                case "ischan":
                case "isexcept":
                case "ishop":
                case "ishelp":
                case "isignore":
                case "isin":
                case "isincs":
                case "isinvite":
                case "isletter":
                case "islower":
                case "isnum":
                case "ison":
                case "isop":
                case "isowner":
                case "isreg":
                case "isupper":
                case "isurl":
                case "isvo":
                case "isvoice":
                case "iswm":
                case "iswmcs":
                case "\\\\":
                case "isnotify":
                case "isaop":
                case "isavoice":
                case "isprotect":
                    return num;
            }

            return allOperators switch {
                true when temp == "&&" || temp == "||" => num,
                _ => -1
            };
        }

        /// <summary>
        /// True for a fixed subset of the operators Operator accepts, in plain and '!' forms,
        /// compared after lowercasing; anything else, such as '==' or '&amp;&amp;', gives false.
        /// </summary>
        internal static bool IsOneParameter(string op)
        {
            var temp = op.ToLower();
            switch (temp)
            {
                case "!isalpha":
                case "!isalnum":
                case "!isaop":
                case "!isavoice":
                case "!ischan":
                case "!isignore":
                case "!isletter":
                case "!islower":
                case "!isnotify":
                case "!isnum":
                case "!isprotect":
                case "!isupper":
                case "!isurl":
                case "isalnum":
                case "isalpha":
                case "isaop":
                case "isavoice":
                case "ischan":
                case "isignore":
                case "isletter":
                case "islower":
                case "isnotify":
                case "isnum":
                case "isprotect":
                case "isupper":
                case "isurl":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Decides from a command line's prefix characters and words whether it is raw; testraw is
        /// set only for 'unset' and for timer lines ending in a variable command. Empty entries are
        /// removed by the split, so every word has at least one character to index.
        /// </summary>
        internal static bool IsRawCommand(string text, out bool testraw)
        {
            testraw = false;
            var num = 0;
            for (;
                num < text.Length && (text[num] == ' ' || text[num] == '/' || text[num] == '!' ||
                                      text[num] == '&' || text[num] == '.');
                num++) ;
            // trigger holds the leading run of ' ', '/', '!', '&' and '.', and text keeps the
            // rest.
            var trigger = text.Substring(0, num);
            text = text.Substring(num);
            var split = text.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length == 0) return false;
            // A prefix containing '!&', like the commands set, inc, dec, sockread, echox, rawx and
            // fakeraw, gives true unless the last word starts with '%': '/set %x 5' gives true,
            // '/set %x' gives false.
            switch (trigger.IndexOf("!&", StringComparison.Ordinal))
            {
                case > -1:
                    return !(split[split.Length - 1][0] == '%');
            }

            if (Strings.Compare(split[0], "set", true)) return !(split[split.Length - 1][0] == '%');
            if (Strings.Compare(split[0], "inc", true)) return !(split[split.Length - 1][0] == '%');
            if (Strings.Compare(split[0], "dec", true)) return !(split[split.Length - 1][0] == '%');
            if (Strings.Compare(split[0], "sockread", true)) return !(split[split.Length - 1][0] == '%');
            if (Strings.Compare(split[0], "echox", true)) return !(split[split.Length - 1][0] == '%');
            if (Strings.Compare(split[0], "rawx", true)) return !(split[split.Length - 1][0] == '%');
            if (Strings.Compare(split[0], "fakeraw", true)) return !(split[split.Length - 1][0] == '%');
            if (Strings.Compare(split[0], "unset", true))
            {
                testraw = true;
                return true;
            }

            // For a word starting with 'timer' followed by more words, the last word is checked,
            // or the one before it when the last starts with '-'; only set, inc, dec or unset
            // there give true, so 'timer1 1 0 unset -x' checks 'unset'.
            if (!split[0].StartsWith("timer", StringComparison.OrdinalIgnoreCase) || split.Length <= 1)
                return false;
            var index = split.Length - 1;
            if (index > 0 && split[index].StartsWith("-", StringComparison.Ordinal)) index--;
            if (!Strings.Compare(split[index], "set", true) && !Strings.Compare(split[index], "inc", true) &&
                !Strings.Compare(split[index], "dec", true) && !Strings.Compare(split[index], "unset", true)) return false;
            testraw = true;
            return true;
        }

        /// <summary>
        /// Finds where a parenthesized condition ends and an inline command begins. From a leading
        /// '(', it counts '(' and ')' until they balance, moves to the next space and returns that
        /// index when more text follows that is not ' &amp;&amp; ' or ' || '; otherwise it scans on
        /// into the next group. '($1 == 2) echo hi' gives 9, '(a) &amp;&amp; (b) echo' gives 10,
        /// and text without a trailing command gives -1.
        /// </summary>
        private static int ParseExpression(string text)
        {
            var num1 = 0;
            var num2 = 0;
            if (text.Length == 0) return -1;
            if (text[0] == '(')
            {
                for (var index = 0; index < text.Length; ++index)
                {
                    switch (text[index])
                    {
                        case '(':
                            ++num1;
                            break;
                        case ')':
                            ++num2;
                            if (num1 == num2)
                            {
                                ++index;
                                while (index < text.Length && text[index] != ' ') ++index;
                                if (index < text.Length && Peek(text, index, 4) != " && " &&
                                    Peek(text, index, 4) != " || ")
                                    return index;
                            }

                            break;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// True when '[ ' and ' ]' both occur anywhere, in any order; CreateToken then skips
        /// identifier parsing and sets the Brackets flag.
        /// </summary>
        private static bool HasBrackets(string text)
        {
            return text.IndexOf("[ ", StringComparison.Ordinal) > -1 && text.IndexOf(" ]", StringComparison.Ordinal) > -1;
        }

        /// <summary>
        /// Returns the length characters at num, or an empty string when num is negative or the
        /// span runs past the end, so lookahead and lookbehind need no range checks; Peek('ab', 1,
        /// 2) is empty because 1 + 2 &gt; 2.
        /// </summary>
        private static string Peek(string text, int num, int length)
        {
            if (num < 0) return string.Empty;
            return num + length >= text.Length + 1 ? string.Empty : text.Substring(num, length);
        }

        /// <summary>
        /// Same as Peek after moving num past any spaces.
        /// </summary>
        private static string PeakNoWhitespace(string text, int num, int length)
        {
            if (num < 0) return string.Empty;
            while (num < text.Length && text[num] == ' ') ++num;
            return num + length >= text.Length + 1 ? string.Empty : text.Substring(num, length);
        }

        /// <summary>
        /// Strips the prefixes Parse allows before a keyword: all leading '/' unless there are five
        /// or more, then at most one '!' and one '.'; '//!.' becomes empty, so the keyword after it
        /// is recognized, while '/////' stays.
        /// </summary>
        private static string RemovePrefix(string cmd)
        {
            if (!cmd.StartsWith("/////", StringComparison.Ordinal)) cmd = cmd.TrimStart('/');
            if (cmd.StartsWith("!", StringComparison.Ordinal)) cmd = cmd.Substring(1);
            if (cmd.StartsWith(".", StringComparison.Ordinal)) cmd = cmd.Substring(1);
            return cmd;
        }

        /// <summary>
        /// Returns the kind of the nearest token at or before i that is not Whitespace, or Null for
        /// an index outside the list, so an empty list reports Null, which counts as a statement
        /// start; index 0 is returned as it is, even when it is whitespace.
        /// </summary>
        private static TokenIdent PeakNoWhiteSpace(int i, IList<TempToken> temptokens)
        {
            if (i <= -1 || i >= temptokens.Count) return TokenIdent.Null;
            while (i > 0 && temptokens[i].TokenIdent == TokenIdent.Whitespace) --i;
            return temptokens[i].TokenIdent;
        }

        /// <summary>
        /// Files the flat first-pass list into script.Tokens, a list of token lists: text outside
        /// braces goes into list 0, each '{' opens a new list referenced from the enclosing one,
        /// and each '}' returns to the enclosing list. Runs of words become Expression,
        /// ExpressionNoOp or String tokens.
        /// </summary>
        private static void Group(CoreScript script, IList<TempToken> temptokens, bool editBox)
        {
            // Create token holders.
            script.Tokens.Add(new List<Token>());

            // Start off in the default script block.
            var scriptBlock = 0;

            // Run through the tokens that we temporarily cached.
            for (var i = 0; i < temptokens.Count; i++)
            {
                var item = temptokens[i];
                switch (item.TokenIdent)
                {
                    // Weed out whitespace.
                    case TokenIdent.Whitespace:
                        continue;
                    // Weed out new lines no longer needed.
                    case TokenIdent.Newline:
                        continue;
                    // Weed out extra new lines no longer needed.
                    case TokenIdent.NewlineExtra:
                        continue;
                    // Start a new script block for holding the tokens.
                    case TokenIdent.BlockStart:
                    {
                        // BlockStart and a Block token whose SubTokenId is the new list's index go
                        // into the enclosing list, which reaches the nested one that way; later
                        // tokens go into the new list.
                        var lastScriptBlock = scriptBlock;
                        script.Tokens.Add(new List<Token>());
                        scriptBlock = script.Tokens.Count - 1;
                        AddToken(script, new Token
                        {
                            TokenIdent = TokenIdent.BlockStart,
                            Line = item.Line,
                            Code = item.Code
                        }, lastScriptBlock);
                        AddToken(script, new Token
                        {
                            TokenIdent = TokenIdent.Block,
                            Line = item.Line,
                            SubTokenId = scriptBlock
                        }, lastScriptBlock);
                        continue;
                    }
                    case TokenIdent.BlockEnd:
                    {
                        // SetEndIf walks back to the nearest list with more BlockStart than
                        // BlockEnd tokens, the one holding this brace's BlockStart, and the
                        // BlockEnd is placed there; for '{ a { b } }' the first '}' lands in list
                        // 1 and the second in list 0.
                        scriptBlock = SetEndIf(script, scriptBlock);
                        AddToken(script, new Token
                        {
                            TokenIdent = TokenIdent.BlockEnd,
                            Line = item.Line,
                            Code = item.Code
                        }, scriptBlock);
                        continue;
                    }
                    // Calculate expression blocks mainly.
                    case TokenIdent.String:
                    {
                        var sb = new StringBuilder();
                        var isExpression = false;
                        var isElseIf = false;
                        // The kind before the run decides its role: after If, Elseif or While it
                        // is a condition; after Else or InvalidElse it is a command wrapped in its
                        // own braces.
                        var tokenIdent = PeakNoWhiteSpace(i - 1, temptokens);
                        if (tokenIdent == TokenIdent.If || tokenIdent == TokenIdent.Elseif ||
                            tokenIdent == TokenIdent.While)
                        {
                            isExpression = true;
                        }
                        else if (tokenIdent == TokenIdent.Else || tokenIdent == TokenIdent.InvalidElse)
                        {
                            isElseIf = true;
                        }

                        var lineNum = item.Line;
                        // Consecutive String and Whitespace tokens are joined back into one text,
                        // and i is left on the last of them.
                        while (i < temptokens.Count && (temptokens[i].TokenIdent == TokenIdent.String ||
                                                        temptokens[i].TokenIdent == TokenIdent.Whitespace))
                            sb.Append(temptokens[i++].Code);
                        i--;
                        var text = sb.ToString().Trim(' ');
                        if (isExpression)
                        {
                            // A condition followed by '{' stays whole.
                            if (i + 1 < temptokens.Count && temptokens[i + 1].TokenIdent == TokenIdent.BlockStart)
                            {
                                AddToken(script, CreateToken(text, lineNum, TokenIdent.Expression), scriptBlock);
                                continue;
                            }
                            
                            // A condition with an inline command, as in 'if ($1 == 2) echo hi', is
                            // split at ParseExpression's index into an Expression and the command
                            // wrapped in BlockStart and BlockEnd, all in the current list with no
                            // Block token or nested list.
                            var index = ParseExpression(text);
                            if (index > -1)
                            {
                                AddToken(script, CreateToken(text.Substring(0, index), lineNum, TokenIdent.Expression),
                                    scriptBlock);
                                AddToken(script, new Token
                                {
                                    TokenIdent = TokenIdent.BlockStart,
                                    Line = lineNum,
                                    Code = "{"
                                }, scriptBlock);
                                text = text.Substring(index, text.Length - index).Trim(' ');
                                // In edit-box mode a command that starts with '$' or '%' once
                                // prefixes and spaces are trimmed is replaced by 'halt'.
                                if (editBox)
                                {
                                    var candidate = TrimSpecialCharacters(text, true);
                                    if (candidate.StartsWith("$", StringComparison.Ordinal) ||
                                        candidate.StartsWith("%", StringComparison.Ordinal))
                                        text = "halt";
                                }

                                AddToken(script, CreateToken(text, lineNum, TokenIdent.String), scriptBlock);
                                AddToken(script, new Token
                                {
                                    TokenIdent = TokenIdent.BlockEnd,
                                    Line = lineNum,
                                    Code = "}"
                                }, scriptBlock);
                                continue;
                            }

                            // A condition that neither precedes '{' nor carries a command, such as
                            // 'if (x)' ending a line, becomes ExpressionNoOp.
                            AddToken(script, CreateToken(text, lineNum, TokenIdent.ExpressionNoOp), scriptBlock);
                            continue;
                        }

                        // 'else echo hi' ends up as Else, then BlockStart, 'echo hi' and BlockEnd
                        // in the current list.
                        if (isElseIf)
                        {
                            AddToken(script, new Token
                            {
                                TokenIdent = TokenIdent.BlockStart,
                                Line = lineNum,
                                Code = "{"
                            }, scriptBlock);
                            AddToken(script, CreateToken(text, lineNum, TokenIdent.String), scriptBlock);
                            AddToken(script, new Token
                            {
                                TokenIdent = TokenIdent.BlockEnd,
                                Line = lineNum,
                                Code = "}"
                            }, scriptBlock);
                            continue;
                        }

                        if (editBox)
                        {
                            var candidate = TrimSpecialCharacters(text, true);
                            if (candidate.StartsWith("$", StringComparison.Ordinal) ||
                                candidate.StartsWith("%", StringComparison.Ordinal))
                                text = "halt";
                        }

                        AddToken(script, CreateToken(text, lineNum, TokenIdent.String), scriptBlock);
                        continue;
                    }
                    // If, Elseif, Else, InvalidElse and While keep their kind and text.
                    default:
                        AddToken(script, new Token
                        {
                            TokenIdent = item.TokenIdent,
                            Line = item.Line,
                            Code = item.Code
                        }, scriptBlock);
                        continue;
                }
            }
        }

        /// <summary>
        /// Builds a final token from merged text. For anything but an Expression the first word is
        /// inspected: 'var' or 'sockread' after prefixes sets Raw, and a '/' word whose stripped
        /// form starts with '$' gets ' $+ ' inserted before its first '$', so '/$cmd a' becomes '/
        /// $+ $cmd a'. Bracketed text keeps an empty VariableTokens list; other text goes through
        /// MetaIdentifiers.ParseIdentifiers.
        /// </summary>
        private static Token CreateToken(string text, int line, TokenIdent tokenIdent)
        {
            var token = new Token
            {
                TokenIdent = tokenIdent,
                ParseFlags = ParseFlags.None
            };
            if (tokenIdent != TokenIdent.Expression)
            {
                // Empty entries are removed, so the rebuilt text has single spaces between words.
                var split = text.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries);
                if (split.Length != 0)
                {
                    var str = TrimSpecialCharacters(split[0], false);
                    if (Strings.Compare(str, "var", true) || Strings.Compare(str, "sockread", true))
                    {
                        token.ParseFlags |= ParseFlags.Raw;
                    }
                    else if (split[0].StartsWith("/", StringComparison.Ordinal) &&
                             str.StartsWith("$", StringComparison.Ordinal))
                    {
                        var length = split[0].IndexOf("$", StringComparison.Ordinal);
                        if (length > -1)
                        {
                            text = split[0].Substring(0, length) + " $+ " +
                                   split[0].Substring(length, split[0].Length - length);
                            if (split.Length > 1) text = text + " " + string.Join(" ", split, 1, split.Length - 1);
                        }
                    }
                }
            }

            token.Code = text;
            token.Line = line;
            if (HasBrackets(text))
            {
                token.VariableTokens = new List<StringToken>();
                token.ParseFlags |= ParseFlags.Brackets;
            }
            else
            {
                token.VariableTokens =
                    MetaIdentifiers.ParseIdentifiers(text, tokenIdent == TokenIdent.Expression, false);
            }

            return token;
        }

        /// <summary>
        /// Flushes any pending word in stringBuilder as an untrimmed String token, then appends a
        /// token of kind ident; both get the same line, and the builder is emptied so the next word
        /// starts fresh.
        /// </summary>
        private static void AddToken(TokenIdent ident, StringBuilder stringBuilder, int line, string text,
            ICollection<TempToken> temptokens)
        {
            if (stringBuilder.Length > 0)
            {
                temptokens.Add(new TempToken
                {
                    TokenIdent = TokenIdent.String,
                    Code = stringBuilder.ToString(),
                    Line = line
                });
                stringBuilder.Length = 0;
            }

            temptokens.Add(new TempToken
            {
                TokenIdent = ident,
                Code = text,
                Line = line
            });
        }

        /// <summary>
        /// Appends the token to the list at index, with a negative index treated as 0.
        /// </summary>
        private static void AddToken(CoreScript coreScript, Token token, int index)
        {
            switch (index)
            {
                case < 0:
                    index = 0;
                    break;
            }

            coreScript.Tokens[index].Add(token);
        }

        /// <summary>
        /// True when the list at currIndex has as many BlockStart as BlockEnd tokens, or when the
        /// index is out of range or the list is empty; both counters start at -1, which leaves the
        /// comparison unchanged.
        /// </summary>
        private static bool CheckEndIf(CoreScript coreScript, int currIndex)
        {
            if (currIndex <= -1 || currIndex >= coreScript.Tokens.Count || coreScript.Tokens[currIndex].Count <= 0)
                return true;
            var num1 = -1;
            var num2 = -1;
            for (var index = 0; index < coreScript.Tokens[currIndex].Count; ++index)
            {
                switch (coreScript.Tokens[currIndex][index].TokenIdent)
                {
                    case TokenIdent.BlockStart:
                        ++num1;
                        break;
                    case TokenIdent.BlockEnd:
                        ++num2;
                        break;
                }
            }

            return num1 == num2;
        }

        /// <summary>
        /// Walks from currIndex toward list 0 while each list is balanced and returns the first
        /// unbalanced index, or 0; an enclosing list always has a lower index because Group creates
        /// each list when its '{' is read.
        /// </summary>
        private static int SetEndIf(CoreScript coreScript, int currIndex)
        {
            var num = currIndex;
            while (num > 0)
            {
                if (CheckEndIf(coreScript, num))
                    --num;
                else
                    break;
            }

            return num;
        }
    }
}
