/*
 * Holds mutable scripting match state: two string builders, a list of integer start positions and
 * a list of group strings.
 */
using System.Collections.Generic;
using System.Text;

namespace ZensaLix.IRC.Scripting.Classes
{
    internal class MatchVars
    {
        internal StringBuilder A = new StringBuilder();
        internal StringBuilder AA = new StringBuilder();
        internal List<int> GroupStartAt = new List<int>();
        internal List<string> Groups = new List<string>();
    }
}
