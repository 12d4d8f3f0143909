/*
 * Carries one text line as event data; only this assembly can create it, and the line cannot
 * change afterwards.
 */
using System;

namespace ZensaLix
{
    public class DebugEventArgs : EventArgs
    {
        private readonly string line;

        internal DebugEventArgs(string line)
        {
            this.line = line;
        }
        public string Line
        {
            get { return line; }
        }
    }
}
