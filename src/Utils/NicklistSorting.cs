/*
 * Orders nicknames for a nick list. NicklistSorting compares plain strings, and NicklistSorting2
 * applies the same rules to each NicklistItem's Text. The prefix string is the global PrefixChars
 * unless a window's server or the channel's server supplies its ReversePrefix. With a channel,
 * users whose entries exist are first ordered by activity (HasSpoken, IdleTime, TabIncludeJoins).
 * After that, NicklistSort == 1 sorts alphabetically without the prefix; otherwise the prefix rank
 * decides, and then the full text ignoring case.
 */
using System.Collections.Generic;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.Utils
{
    internal sealed class NicklistSorting : IComparer<string>
    {
        /// <summary>
        /// When formWindow is set, it decides the prefix source even if a channel was also given;
        /// the channel still drives the activity ordering.
        /// </summary>
        private readonly ZensaLix.IRC.Core.Channel.Channel channel;
        private FormWindow formWindow;

        internal NicklistSorting() {}

        internal FormWindow FormWindow { set { formWindow = value; } }

        internal NicklistSorting(ZensaLix.IRC.Core.Channel.Channel channel)
        {
            this.channel = channel;
        }
        
        /// <summary>
        /// Both names must be non-empty, because their first characters are read.
        /// </summary>
        public int Compare(string x, string y)
        {
            var prefix = Options.Options.PrefixChars;
            if (formWindow != null) {
                if (formWindow.Server != null) { prefix = formWindow.Server.ReversePrefix; }
            } else {
                if (channel != null && channel.Server != null) { prefix = channel.RealServer.ReversePrefix; }
            }
            // A name without a prefix character gets -1, which ranks below every prefix.
            var xv = prefix.IndexOf(x[0]);
            var yv = prefix.IndexOf(y[0]);
            if (channel != null)
            {
                var xx = x;
                var yy = y;
                // One leading prefix character is stripped so the name matches the keys in
                // channel.Users. If either name is missing there, the activity ordering is
                // skipped.
                if (xv > -1) xx = xx.Substring(1);
                if (yv > -1) yy = yy.Substring(1);
                if (channel.Users.ContainsKey(xx) && channel.Users.ContainsKey(yy)) {
                    // With TabIncludeJoins off, a user who has spoken sorts before one who has
                    // not. Among speakers, the larger IdleTime comes first: x at 30 and y at 10
                    // reaches the -1 branch, so x sorts first.
                    if (channel.Users[xx].HasSpoken != channel.Users[yy].HasSpoken && !General.TabIncludeJoins)
                        return channel.Users[xx].HasSpoken ? -1 : 1;
                    if (channel.Users[yy].HasSpoken || General.TabIncludeJoins) {
                        if (channel.Users[xx].IdleTime < channel.Users[yy].IdleTime) return 1;
                    }
                    if (channel.Users[xx].HasSpoken || General.TabIncludeJoins) {
                        if (channel.Users[xx].IdleTime > channel.Users[yy].IdleTime) return -1;
                    }
                    // With TabIncludeJoins off and neither user having spoken, none of these
                    // checks apply, and the names decide the order.
                    if (channel.Users[yy].HasSpoken && channel.Users[xx].HasSpoken || General.TabIncludeJoins) {
                        if (channel.Users[xx].IdleTime == channel.Users[yy].IdleTime) return 0;
                    }
                }
                if (NicklistBox.NicklistSort == 1)
                    return string.Compare(xx, yy, System.StringComparison.InvariantCultureIgnoreCase);
                // A higher index in the prefix string sorts first. For example, xv 0 against yv 2
                // returns 1, putting y ahead; with index -1, an unprefixed name sorts after every
                // prefixed one.
                if (xv != yv)
                {
                    if (xv < yv) return 1;
                    return -1;
                }
                // Ties in rank fall back to the full text, prefix included, compared ignoring
                // case.
                return string.Compare(x, y, System.StringComparison.InvariantCultureIgnoreCase);
            }
            // Without a channel there is no activity ordering; only the alphabetical or
            // prefix-rank rules apply.
            if (NicklistBox.NicklistSort == 1)
            {
                var xx = x;
                var yy = y;
                if (xv > -1) xx = xx.Substring(1);
                if (yv > -1) yy = yy.Substring(1);
                return string.Compare(xx, yy, System.StringComparison.InvariantCultureIgnoreCase);
            }
            if (xv != yv)
            {
                if (xv < yv) return 1;
                return -1;
            }
            return string.Compare(x, y, System.StringComparison.InvariantCultureIgnoreCase);
        }
    }

    /// <summary>
    /// Applies NicklistSorting's rules to NicklistItem.Text. The prefix comes from the assigned
    /// box's window server when one is set, otherwise from the channel.
    /// </summary>
    internal sealed class NicklistSorting2 : IComparer<NicklistItem>
    {
        private readonly ZensaLix.IRC.Core.Channel.Channel channel;
        private NicklistBox nicklistBox;

        internal NicklistSorting2() { }

        internal NicklistBox NicklistBox { set { nicklistBox = value; } }

        internal NicklistSorting2(ZensaLix.IRC.Core.Channel.Channel channel)
        {
            this.channel = channel;
        }

        public int Compare(NicklistItem x, NicklistItem y)
        {
            var prefix = Options.Options.PrefixChars;
            if (nicklistBox != null) {
                if (nicklistBox.FormWindow != null && nicklistBox.FormWindow.Server != null) { prefix = nicklistBox.FormWindow.Server.ReversePrefix; }
            }
            else
            {
                if (channel != null && channel.Server != null) { prefix = channel.RealServer.ReversePrefix; }
            }
            // Each item's Text must be non-empty, because its first character is read.
            var xv = prefix.IndexOf(x.Text[0]);
            var yv = prefix.IndexOf(y.Text[0]);
            if (channel != null)
            {
                var xx = x.Text;
                var yy = y.Text;
                if (xv > -1) xx = xx.Substring(1);
                if (yv > -1) yy = yy.Substring(1);
                if (channel.Users.ContainsKey(xx) && channel.Users.ContainsKey(yy))
                {
                    if (channel.Users[xx].HasSpoken != channel.Users[yy].HasSpoken && !General.TabIncludeJoins)
                        return channel.Users[xx].HasSpoken ? -1 : 1;
                    if (channel.Users[yy].HasSpoken || General.TabIncludeJoins)
                    {
                        if (channel.Users[xx].IdleTime < channel.Users[yy].IdleTime) return 1;
                    }
                    if (channel.Users[xx].HasSpoken || General.TabIncludeJoins)
                    {
                        if (channel.Users[xx].IdleTime > channel.Users[yy].IdleTime) return -1;
                    }
                    if (channel.Users[yy].HasSpoken && channel.Users[xx].HasSpoken || General.TabIncludeJoins)
                    {
                        if (channel.Users[xx].IdleTime == channel.Users[yy].IdleTime) return 0;
                    }
                }
                if (NicklistBox.NicklistSort == 1)
                    return string.Compare(xx, yy, System.StringComparison.InvariantCultureIgnoreCase);
                if (xv != yv)
                {
                    if (xv < yv) return 1;
                    return -1;
                }
                return string.Compare(x.Text, y.Text, System.StringComparison.InvariantCultureIgnoreCase);
            }
            if (NicklistBox.NicklistSort == 1)
            {
                var xx = x.Text;
                var yy = y.Text;
                if (xv > -1) xx = xx.Substring(1);
                if (yv > -1) yy = yy.Substring(1);
                return string.Compare(xx, yy, System.StringComparison.InvariantCultureIgnoreCase);
            }
            if (xv != yv)
            {
                if (xv < yv) return 1;
                return -1;
            }
            return string.Compare(x.Text, y.Text, System.StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
