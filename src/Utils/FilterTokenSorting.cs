/*
 * Orders plain strings by one of their tokens, serving as an IComparer<string>. The constructor
 * sets an AlphaNumericSorting to either alphabetic or numeric mode and parses the delimiter
 * string. Compare takes a token from each string through Tokens.GetTok and lets that sorter order
 * the pair.
 */
using System.Collections.Generic;
using ZensaLix.IRC.Scripting.Classes;

namespace ZensaLix.Utils
{
    internal sealed class FilterTokenSorting : IComparer<string>
    {
        private readonly string token = string.Empty;
        private readonly int delimiter = -1;
        private readonly AlphaNumericSorting alphaNumericSorting = new AlphaNumericSorting();

        internal FilterTokenSorting(string token, string delimiter, bool numeric)
        {
            if (numeric)
            {
                alphaNumericSorting.Alpha = false;
                alphaNumericSorting.Numeric = true;
            }
            else
            {
                alphaNumericSorting.Alpha = true;
                alphaNumericSorting.Numeric = false;
            }

            this.token = token;
            this.delimiter = Num.ToInt(delimiter, -1);
        }

        public int Compare(string a, string b)
        {
            // A delimiter below 1 makes every pair compare equal, so a sort using this comparer
            // applies no token ordering.
            if (delimiter < 1)
            {
                return 0;
            }

            return alphaNumericSorting.Compare(Tokens.GetTok(a, token, delimiter, delimiter.ToString()), Tokens.GetTok(b, token, delimiter, delimiter.ToString()));
        }
    }
}
