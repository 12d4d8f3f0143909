/*
 * Stores one ignore entry as a plain record. It holds a mask, a network, a channel list, ignore
 * flags, match-text options, a note and timing settings. It has no logic of its own, and its
 * string fields start empty rather than null.
 */
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using System;

namespace ZensaLix.IRC.Client
{
    internal sealed class IgnoreItem
    {
        private string mask = string.Empty;
        private string network = string.Empty;
        private CsList channels = new CsList();
        /// <summary>
        /// Starts at the Unix epoch, not DateTime.MinValue, so an entry whose time was never set
        /// still carries a real calendar value.
        /// </summary>
        private DateTime unsetAt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        private string note = string.Empty;
        private IgnoreFlags ignoreFlags;
        private bool autoRemove;
        private int unsetAfter;
        private bool caseSensetive;
        private bool regex;
        private string matchText = string.Empty;

        internal bool CaseSensetive { get => caseSensetive; set => caseSensetive = value; }
        internal string Note { get => note; set => note = value; }
        internal bool Regex { get => regex; set => regex = value; }
        internal DateTime UnsetAt { get => unsetAt; set => unsetAt = value; }
        internal int UnsetAfter { get => unsetAfter; set => unsetAfter = value; }
        internal bool AutoRemove { get => autoRemove; set => autoRemove = value; }
        internal IgnoreFlags IgnoreFlags { get => ignoreFlags; set => ignoreFlags = value; }
        internal string MatchText { get => matchText; set => matchText = value; }
        internal string Mask { get => mask; set => mask = value; }
        internal string Network { get => network; set => network = value; }
        /// <summary>
        /// The setter swaps the whole list, so callers holding the old instance no longer see
        /// changes.
        /// </summary>
        internal CsList Channels { get => channels; set => channels = value; }
    }
}
