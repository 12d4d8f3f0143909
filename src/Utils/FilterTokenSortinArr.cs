/*
 * Orders nicklist items by one token of their text, serving as an IComparer<NicklistItem>. The
 * constructor sets an AlphaNumericSorting to either alphabetic or numeric mode and turns the
 * delimiter string into a number. Compare then takes a token from each item's Text through
 * Tokens.GetTok and lets that sorter order the pair.
 */
using System.Collections.Generic;
using ZensaLix.IRC.Scripting.Classes;

namespace ZensaLix.Utils
{
    internal sealed class FilterTokenSortinArr : IComparer<NicklistItem>
    {
        private readonly string token = string.Empty;
        private readonly int delimiter = -1;
        private readonly AlphaNumericSorting alphaNumericSorting = new AlphaNumericSorting();

        internal FilterTokenSortinArr(string token, string delimiter, bool numeric)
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

        public int Compare(NicklistItem a, NicklistItem b)
        {
            // A delimiter below 1, including the -1 fallback passed to Num.ToInt, makes every pair
            // compare equal (0), so no token ordering is applied.
            if (delimiter < 1)
            {
                return 0;
            }

            return alphaNumericSorting.Compare(Tokens.GetTok(a.Text, token, delimiter, delimiter.ToString()), Tokens.GetTok(b.Text, token, delimiter, delimiter.ToString()));
        }
    }
}
