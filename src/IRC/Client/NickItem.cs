/*
 * Describes one nick rule: a mask, the channels and networks it applies to, and display settings
 * such as colors, icon and font style. It also holds mode and level text and a set of flags.
 * ContainsChannel and ContainsNetwork test its lists with Strings.IsMatch. The color helpers parse
 * hex text stored without a '#'. Its lists are created once and exposed read-only, so callers fill
 * them in place.
 */
using ZensaLix.Utils;
using System.Collections.Generic;
using System.Drawing;

namespace ZensaLix.IRC.Client
{
    internal sealed class NickItem
    {
        private string mask;
        private int color;
        private string rgbColor;
        private string channelModes;
        private bool anyMode;
        private bool noMode;
        private Enums.NickItemMethod nickItemMethod;
        private int idletime;
        /// <summary>
        /// A plain List&lt;string&gt;, unlike the CsList used for channels and networks, and not
        /// split from any string.
        /// </summary>
        private readonly List<string> nicks = new List<string>();
        private string orgNick;
        private readonly CsList channels = new CsList();
        private readonly CsList networks = new CsList();
        private string icon;
        private string levels;
        private bool addressBook;
        private bool ignore;
        private bool notify;
        private bool aop;
        private bool vop;
        private bool protect;
        private bool away;
        private bool randomColor;
        /// <summary>
        /// Only this color string starts empty; rgbColor starts null, and both count as unset in
        /// the helpers.
        /// </summary>
        private string rgbBackColor = string.Empty;
        private bool noAddress;
        private FontStyle fontStyle;
        private int backColor;

        internal int BackColor { get => backColor; set => backColor = value; }
        internal string RgbBackColor { get => rgbBackColor; set => rgbBackColor = value; }
        internal FontStyle FontStyle { get => fontStyle; set => fontStyle = value; }
        internal bool AddressBook { get => addressBook; set => addressBook = value; }
        internal bool RandomColor { get => randomColor; set => randomColor = value; }
        internal bool Ignore { get => ignore; set => ignore = value; }
        internal bool Notify { get => notify; set => notify = value; }
        internal bool Aop { get => aop; set => aop = value; }
        internal bool Vop { get => vop; set => vop = value; }
        internal bool Protect { get => protect; set => protect = value; }
        internal bool Away { get => away; set => away = value; }
        internal string Levels { get => levels; set => levels = value; }
        internal string Icon { get => icon; set => icon = value; }
        internal string ChannelModes { get => channelModes; set => channelModes = value; }
        internal string Mask { get => mask; set => mask = value; }
        internal bool NoAddress { get => noAddress; set => noAddress = value; }
        internal string OrgNick { get => orgNick; set => orgNick = value; }
        internal int Color { get => color; set => color = value; }
        internal string RgbColor { get => rgbColor; set => rgbColor = value; }
        internal int IdleTime { get => idletime; set => idletime = value; }
        internal Enums.NickItemMethod NickItemMethod { get => nickItemMethod; set => nickItemMethod = value; }
        internal bool AnyMode { get => anyMode; set => anyMode = value; }
        internal bool NoMode { get => noMode; set => noMode = value; }
        internal List<string> Nicks => nicks;
        internal CsList Networks => networks;
        internal CsList Channels => channels;

        /// <summary>
        /// Goes through GetRgbColor, which already swallows parse errors. So empty text gives "",
        /// "FF8000" gives "255,128,0", and unparsable non-empty text gives White's "255,255,255"
        /// instead of "".
        /// </summary>
        internal string GetStrRgbColor()
        {
            if (!string.IsNullOrEmpty(rgbColor))
            {
                try
                {
                    var clr = GetRgbColor();
                    return clr.R + "," + clr.G + "," + clr.B;
                }
                catch { }
            }
            return string.Empty;
        }

        /// <summary>
        /// Prefixes '#' and parses; empty, null or invalid text falls back to White.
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
        /// Falls back to White as well, the same as the foreground, so both default colors are
        /// equal.
        /// </summary>
        internal Color GetRgbBackColor()
        {
            if (!string.IsNullOrEmpty(rgbBackColor))
            {
                try { return ColorTranslator.FromHtml('#' + rgbBackColor); }
                catch { }
            }
            return System.Drawing.Color.White;
        }

        /// <summary>
        /// Returns true at the first stored network that Strings.IsMatch accepts; the list is
        /// filled by callers, and an empty list gives false.
        /// </summary>
        internal bool ContainsNetwork(string network)
        {
            for (var a = 0; a < networks.Count; a++) if (Strings.IsMatch(networks[a], network)) return true;
            return false;
        }

        /// <summary>
        /// Works the same way over the channel list.
        /// </summary>
        internal bool ContainsChannel(string channel)
        {
            for (var a = 0; a < channels.Count; a++) if (Strings.IsMatch(channels[a], channel)) return true;
            return false;
        }
    }
}
