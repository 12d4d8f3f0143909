using System;
using System.Collections;

namespace ZensaLix.Utils
{
    internal sealed class AlphaNumericSorting : IComparer
    {
        /// <summary>
        /// All flags default to false, so a new comparer orders only by string length until Alpha
        /// or Numeric is set.
        /// </summary>
        private bool alpha;
        private bool numeric;
        private bool ignoreCase;
        private bool reverse;

        internal bool Alpha
        {
            set { alpha = value; }
        }
        internal bool Numeric
        {
            set { numeric = value; }
        }
        internal bool IgnoreCase
        {
            set { ignoreCase = value; }
        }
        internal bool Reverse
        {
            set { reverse = value; }
        }

        /// <summary>
        /// Null and non-string items compare as empty strings. When no branch returns, the result
        /// is the length difference: "abc" against "a" gives 2.
        /// </summary>
        public int Compare(object x, object y)
        {
            string sA = (x as string ?? string.Empty);
            string sB = (y as string ?? string.Empty);

            // if sorting numbers and text
            if (alpha && numeric)
            {
                // x is a number, but y is not
                if (Num.IsNumeric(sA) && !Num.IsNumeric(sB))
                {
                    // In mixed mode numbers sort after text, or before it when reversed. Reverse
                    // only flips this group order, not the order inside the number or text group.
                    if (reverse)
                        return -1;
                    else
                        return 1;
                }
                // y is a number, but x is not
                else if (!Num.IsNumeric(sA) && Num.IsNumeric(sB))
                {
                    if (reverse)
                        return 1;
                    else
                        return -1;
                }
                // both are numbers
                else if (Num.IsNumeric(sA) && Num.IsNumeric(sB))
                {
                    // if equal
                    if (Num.ToDouble(sA, 0).Equals(Num.ToDouble(sB, 0)))
                        return 0;
                    // if x is larger
                    else if (Num.ToDouble(sA, 0) > Num.ToDouble(sB, 0))
                        return 1;
                    // if y is larger
                    else
                        return -1;
                }
                // both are text
                else if (!Num.IsNumeric(sA) && !Num.IsNumeric(sB))
                    return string.Compare(sA, sB, ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture);
            }
            // sorting only alphabetically
            else if (alpha)
                return string.Compare(sA, sB, ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture);
            // sorting only numbers
            else if (numeric)
            {
                // Numeric-only mode compares the results of Num.ExtractDecimal, not the raw
                // strings, and ignores Reverse.
                sA = Num.ExtractDecimal(sA);
                sB = Num.ExtractDecimal(sB);

                // x is a number, but y is not
                if (Num.IsNumeric(sA) && !Num.IsNumeric(sB))
                    return 1;
                // y is a number, but x is not
                else if (!Num.IsNumeric(sA) && Num.IsNumeric(sB))
                    return -1;
                // both are numbers
                else if (Num.IsNumeric(sA) && Num.IsNumeric(sB))
                {
                    // if equal
                    if (Num.ToDouble(sA, 0).Equals(Num.ToDouble(sB, 0)))
                        return 0;
                    // if x is larger
                    else if (Num.ToDouble(sA, 0) > Num.ToDouble(sB, 0))
                        return 1;
                    // if y is larger
                    else
                        return -1;
                }
                // both are text
                else if (!Num.IsNumeric(sA) && !Num.IsNumeric(sB))
                    return string.Compare(sA, sB, ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture);
            }
            // fall back to sorting by length
            return sA.Length - sB.Length;
        }
    }
}
