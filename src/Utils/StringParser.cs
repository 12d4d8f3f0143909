using System;

namespace ZensaLix.Utils
{
    /// <summary>
    /// handle parsing of a string
    /// </summary>
    internal sealed class StringParser
    {
        /// <summary>
        /// string buffer
        /// </summary>
        private string ptext;

        /// <summary>
        /// current position in string buffer
        /// </summary>
        private int position;

        /// <summary>
        /// null value
        /// </summary>
        internal const char NullChar = '\0';

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="text">parsed text</param>
        internal StringParser(string text)
        {
            Reset(text);
        }

        internal string Text
        {
            get
            {
                return ptext;
            }

            // Unlike Reset, this stores the value as given and keeps the position, so null must
            // not be assigned, since every member reads ptext.Length.
            set
            {
                ptext = value;
            }
        }

        /// <summary>
        /// The current position in the string buffer
        /// </summary>
        internal int Position
        {
            get
            {
                return position;
            }
        }

        /// <summary>
        /// true if we are at the end of the string buffer
        /// </summary>
        internal bool EndOfText
        {
            get
            {
                return position >= ptext.Length;
            }
        }

        /// <summary>
        /// Extract string from buffer
        /// </summary>
        /// <param name="start">start char, inclusive</param>
        /// <param name="length">length, default all available</param>
        /// <returns>Extracted part of string or empty</returns>
        internal string Peek(int start, int length)
        {
            if ((ptext.Length > start) && (start >= 0))
            {
                // A length reaching past the end returns the rest instead; for "hello", Peek(1, 2)
                // is "el" and Peek(1, 10) is "ello".
                if ((ptext.Length - start) > length)
                {
                    return ptext.Substring(start, length);
                }

                return ptext.Substring(start);
            }

            return string.Empty;
        }

        /// <summary>
        /// Peek char in buffer
        /// </summary>
        /// <param name="ahead">what char to peek relative to current position, default is current position</param>
        /// <returns>char or NullChar if out of bounds</returns>
        internal char Peek(int ahead = 0)
        {
            int posn = this.position + ahead;
            if (posn < 0)
            {
                return NullChar;
            }

            if (posn >= ptext.Length) // cannot use Length - 1 because so that the last char can be read
            {
                return NullChar;
            }

            // A real '\0' in the text looks the same as out of range.
            return ptext[posn];
        }

        /// <summary>
        /// Extract substring from string buffer
        /// </summary>
        /// <param name="start">start char, inclusive</param>
        /// <param name="end">end char, exclusive</param>
        /// <returns>string representing extracted part</returns>
        internal string Extract(int start, int end)
        {
            // End is exclusive, so Extract(2, 5) asks for 3 chars.
            return Strings.SafeSubstring(ptext, start, end - start);
        }

        /// <summary>
        /// Move current position ahead by x chars
        /// </summary>
        /// <param name="ahead">number of chars to advance by</param>
        internal void MoveAhead(int ahead = 1)
        {
            // Keeps position within 0..Length, where Length means past the last char; with length
            // 5 at 3, MoveAhead(10) gives 5 and MoveAhead(-10) gives 0.
            this.position = Math.Min(this.position + ahead, this.ptext.Length);
            if (this.position < 0)
            {
                this.position = 0;
            }
        }

        /// <summary>
        /// Move current position to x
        /// </summary>
        /// <param name="i">position to move to</param>
        internal void MoveTo(int i)
        {
            this.position = i;
            this.position = Math.Min(i, this.ptext.Length);
            if (this.position < 0)
            {
                this.position = 0;
            }
        }

        /// <summary>
        /// Moves the current position to the end of the current line buffer
        /// </summary>
        internal void MoveToEndOfLine()
        {
            char c = this.Peek(0);
            // Without the EndOfText test this loop never ends: past the end Peek gives NullChar,
            // which is no line break, and MoveAhead clamps at Length. The cursor stops on the '\r'
            // or '\n' itself, not after it.
            while (c != '\r' && c != '\n' && !this.EndOfText)
            {
                this.MoveAhead(1);
                c = this.Peek(0);
            }
        }

        /// <summary>
        /// Reset to passed text to process and set current position to 0
        /// </summary>
        /// <param name="text">text to process</param>
        private void Reset(string text)
        {
            // Null becomes empty so Length is always readable.
            this.ptext = text ?? string.Empty;
            this.position = 0;
        }
    }
}
