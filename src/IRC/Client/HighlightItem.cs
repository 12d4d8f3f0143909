/*
 * Describes one highlight rule and answers the matching and color questions asked about it.
 * Setting Channel or Network also rebuilds a private comma-split list. ContainsChannel and
 * ContainsNetwork test against those lists. ContainsMask tests against Nicks, which callers fill
 * directly. Colors are stored as hex text without a '#'. The helper methods parse that text into a
 * Color or into an "R,G,B" string, and fall back when it is empty or invalid.
 */
using ZensaLix.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ZensaLix.IRC.Client
{
    internal sealed class HighlightItem
    {
        private string text;
        private HighlightMethod highlightMethod;
        private bool caseSensetive;
        private bool regex;
        private int color;
        private int backColor;
        private int beep;
        private bool flash;
        private bool tip;
        private int flashtimes;
        private int tiptimes;
        private string soundFile = string.Empty;
        /// <summary>
        /// Derived state: networks and channels are rebuilt only by the Network and Channel
        /// setters, so they stay in step with those strings. They are readonly and never exposed.
        /// </summary>
        private readonly CsList networks = new CsList();
        private readonly CsList channels = new CsList();
        private string tipMessage = string.Empty;
        private string command = string.Empty;
        private string network = string.Empty;
        private string channel = string.Empty;
        /// <summary>
        /// Hex digits with no leading '#', such as "FF8000"; the color helpers add the '#' before
        /// parsing.
        /// </summary>
        private string rgbColor = string.Empty;
        private string rgbBackColor = string.Empty;
        private readonly CsList nicks = new CsList();
        private FontStyle fontStyle;

        internal FontStyle FontStyle { get => fontStyle; set => fontStyle = value; }
        internal string Text { get => text; set => text = value; }
        internal string RgbColor { get => rgbColor; set => rgbColor = value; }
        internal string RgbBackColor { get => rgbBackColor; set => rgbBackColor = value; }
        internal HighlightMethod HighlightMethod { get => highlightMethod; set => highlightMethod = value; }
        internal bool CaseSensetive { get => caseSensetive; set => caseSensetive = value; }
        internal bool Regex { get => regex; set => regex = value; }
        internal int Beep { get => beep; set => beep = value; }
        internal bool Flash { get => flash; set => flash = value; }
        internal int FlashTimes { get => flashtimes; set => flashtimes = value; }
        internal bool Tip { get => tip; set => tip = value; }
        internal int TipTimes { get => tiptimes; set => tiptimes = value; }
        internal int Color { get => color; set => color = value; }
        internal int BackColor { get => backColor; set => backColor = value; }
        internal string SoundFile { get => soundFile; set => soundFile = value; }
        internal string TipMessage { get => tipMessage; set => tipMessage = value; }
        internal string Command { get => command; set => command = value; }

        internal string Channel
        {
            get => channel;
            // Keeps the raw text and splits it into channels; the value must not be null, since it
            // is split directly.
            set
            {
                channel = value;
                // Clearing first means a new value fully replaces the old entries instead of
                // adding to them.
                channels.Clear();
                // RemoveEmptyEntries drops gaps, so "#a,,#b," yields just "#a" and "#b".
                channels.AddRange(channel.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        internal string Network
        {
            get => network;
            set
            {
                network = value;
                networks.Clear();
                // Same split as Channel: "net1,,net2" gives two entries, and an empty string
                // leaves the list empty.
                networks.AddRange(network.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        internal CsList Nicks => nicks;

        /// <summary>
        /// Scans the list set through Network and returns true on the first entry Strings.IsMatch
        /// accepts; an empty list always gives false.
        /// </summary>
        internal bool ContainsNetwork(string network)
        {
            for (var a = 0; a < networks.Count; a++) if (Strings.IsMatch(networks[a], network)) return true;
            return false;
        }

        internal bool ContainsChannel(string channel)
        {
            for (var a = 0; a < channels.Count; a++) if (Strings.IsMatch(channels[a], channel)) return true;
            return false;
        }

        /// <summary>
        /// Both each stored nick and the given mask pass through Strings.FormatPattern before they
        /// are compared, and the first match ends the scan.
        /// </summary>
        internal bool ContainsMask(string mask)
        {
            for (var a = 0; a < nicks.Count; a++) if (Strings.IsMatch(Strings.FormatPattern(nicks[a]), Strings.FormatPattern(mask))) return true;
            return false;
        }

        /// <summary>
        /// Gives "R,G,B" text, so "FF8000" becomes "255,128,0". An empty value, or one FromHtml
        /// rejects, yields an empty string because the exception is swallowed.
        /// </summary>
        internal string GetStrRgbColor()
        {
            if (!string.IsNullOrEmpty(rgbColor))
            {
                try
                {
                    var clr = ColorTranslator.FromHtml('#' + rgbColor);
                    return clr.R + "," + clr.G + "," + clr.B;
                }
                catch { }
            }
            return string.Empty;
        }

        internal string GetStrRgbBackColor()
        {
            if (!string.IsNullOrEmpty(rgbBackColor))
            {
                try
                {
                    var clr = ColorTranslator.FromHtml('#' + rgbBackColor);
                    return clr.R + "," + clr.G + "," + clr.B;
                }
                catch { }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the parsed color, or White when the text is empty or cannot be parsed.
        /// </summary>
        internal Color GetRgbColor()
        {
            if (!string.IsNullOrEmpty(rgbColor))
            {
                try { return ColorTranslator.FromHtml('#' + rgbColor); }
                catch { }
            }
            return System.Drawing.Color.White;
        }

        /// <summary>
        /// Unlike the foreground, this falls back to Black on empty or unparsable text.
        /// </summary>
        internal Color GetRgbBackColor()
        {
            if (!string.IsNullOrEmpty(rgbBackColor))
            {
                try { return ColorTranslator.FromHtml('#' + rgbBackColor); }
                catch { }
            }
            return System.Drawing.Color.Black;
        }
    }
}
