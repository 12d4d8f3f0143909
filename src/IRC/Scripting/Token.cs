using System.Collections.Generic;

namespace ZensaLix.IRC.Scripting
{
    /// <summary>
    /// One parsed statement of a CoreScript, as Parser.Group stores it in CoreScript.Tokens and
    /// Scripting.ExecuteScript runs it. A Block token points at its list of tokens through
    /// SubTokenId, an index into CoreScript.Tokens.
    /// </summary>
    internal sealed class Token
    {
        internal Parser.TokenIdent TokenIdent;
        internal int Line;
        internal string Code;
        internal Parser.ParseFlags ParseFlags;
        /// <summary>
        /// The identifiers of Code parsed ahead; an empty list when Code holds "[ ]" brackets,
        /// which are parsed when the token runs.
        /// </summary>
        internal List<StringToken> VariableTokens;
        internal int SubTokenId;
    }
}
