/*
 * Picks the foreground and background colours for a window's tab from an ordered list of user
 * rules, and also reads, writes and copies that list. GetTabColor walks TabColorsList in order and
 * applies the first rule whose bar kind, network list and mask fit the window. LoadTabColors
 * parses the [TabColorItems] section into rules, BuildTabColorString turns a rule back into the
 * same '¦'-separated form, and SaveTabColors rewrites that section of config.ini from
 * TabColorsList. TabColorItem holds one rule and turns its hex strings into colours.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Color = System.Drawing.Color;

namespace ZensaLix.Options
{
    [SuppressMessage("ReSharper", "FieldCanBeMadeReadOnly.Global"), SuppressMessage("ReSharper", "ConvertToConstant.Global")]
    internal static class TabColors
    {
        internal static bool UseTabColors;

        /// <summary>
        /// Starts from the passed colours and returns them unchanged when no rule fits. The first
        /// rule that passes every test ends the search even if it sets neither colour, so list
        /// order is priority.
        /// </summary>
        internal static void GetTabColor(Color c, Color b, string window, string network, bool treebar, out Color c2, out Color b2)
        {
            c2 = c;
            b2 = b;
            for (var i = 0; i < TabColorsList.Count; i++)
            {
                var t = TabColorsList[i];
                // A rule must carry the flag for the bar being drawn; a rule with both flags
                // applies to either bar.
                if (treebar && ((t.BarMethod & BarMethod.Treebar) != BarMethod.Treebar)) continue;
                if (!treebar && ((t.BarMethod & BarMethod.Switchbar) != BarMethod.Switchbar)) continue;
                // An empty network list matches every network.
                if (t.Networks.Count > 0)
                {
                    var use = false;
                    for (var j = 0; j < t.Networks.Count; j++)
                    {
                        if (!Strings.Compare(t.Networks[j], network, true)) continue;
                        use = true;
                        break;
                    }
                    if (!use) continue;
                }
                if (!Strings.IsMatch(t.Mask, window)) continue;
                // A hex string wins over the palette index. Only index values 1 to 98 are used, so
                // 0, -1 and 99 leave the colour as passed. An unparsable hex string yields white
                // through GetRgbColor.
                if (!string.IsNullOrEmpty(t.RgbColor)) c2 = t.GetRgbColor();
                else if (t.Color > 0.1 && t.Color < 99)
                {
                    c2 = Messages.OrgMessageColors[t.Color];
                }
                if (!string.IsNullOrEmpty(t.RgbBackColor)) b2 = t.GetRgbBackColor();
                else if (t.BackColor > 0.1 && t.BackColor < 99)
                {
                    b2 = Messages.OrgMessageColors[t.BackColor];
                }
                break;
            }
        }

        /// <summary>
        /// Reads only the first [TabColorItems] section, stopping at a blank line or the next
        /// section header. The key before '=' is ignored, and rules keep their file order.
        /// </summary>
        internal static List<TabColorItem> LoadTabColors(IList<string> lines)
        {
            var list = new List<TabColorItem>();
            for (var i = 0; i < lines.Count; i++)
            {
                if (!Strings.Compare(lines[i], "[TabColorItems]", true)) continue;
                for (var j = (i + 1); j < lines.Count; j++)
                {
                    if (string.IsNullOrEmpty(lines[j])) break;
                    if (lines[j][0] == '[') break;
                    var index = lines[j].IndexOf("=", StringComparison.Ordinal);
                    // Skips lines with no '=' or with nothing before it.
                    if (index <= 0) continue;
                    var data = new[] { lines[j].Substring(0, index), null };
                    index++;
                    data[1] = lines[j].Substring(index, lines[j].Length - index);
                    var items = data[1].Split('¦');
                    // Lines with fewer than seven '¦' fields are dropped.
                    if (items.Length <= 6) continue;
                    var tci = new TabColorItem
                    {
                        Mask = items[0],
                        BarMethod = (BarMethod)Num.ToInt(items[1], 3),
                        Color = Num.ToInt(items[2], -1),
                        RgbColor = items[3],
                        BackColor = Num.ToInt(items[4], -1),
                        RgbBackColor = items[5],
                        RandomColor = Strings.IsBool(items[6])
                    };
                    // The eighth field is a comma list of networks; empty entries are removed, so
                    // a trailing comma adds nothing.
                    tci.Networks.AddRange(items[7].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                    // Palette value 16 together with a hex string is stored as 99, which
                    // GetTabColor never treats as a palette index.
                    if (tci.Color == 16 && !string.IsNullOrEmpty(tci.RgbColor)) tci.Color = 99;
                    list.Add(tci);
                }
                break;
            }
            return list;
        }

        /// <summary>
        /// Writes the fields in the order LoadTabColors reads them and always emits eight fields,
        /// even with no networks. For example, mask #chan*, bar value 3, colour 4, no hex, back
        /// colour -1, no hex, not random and networks a and b give #chan*¦3¦4¦¦-1¦¦False¦a,b.
        /// </summary>
        internal static string BuildTabColorString(TabColorItem tabColorItem)
        {
            return tabColorItem.Mask + "¦" +
                   ((int)tabColorItem.BarMethod) + "¦" +
                   tabColorItem.Color + "¦" +
                   tabColorItem.RgbColor + "¦" +
                   tabColorItem.BackColor + "¦" +
                   tabColorItem.RgbBackColor + "¦" +
                   tabColorItem.RandomColor + "¦" +
                   string.Join(",", tabColorItem.Networks.ToArray());
        }

        /// <summary>
        /// Removes the whole section first so deleted rules don't survive. It then writes keys n0,
        /// n1, ... in list order, which keeps rule priority after a reload. The byte-order-mark
        /// state read here is passed back to SaveConfig.
        /// </summary>
        internal static void SaveTabColors()
        {
            bool bom;
            var lines = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out bom);
            Ini.RemIni(lines, "TabColorItems");
            var i = 0;
            foreach (var tci in TabColorsList)
            {
                Ini.WriteIni(lines, "TabColorItems", "n" + i, BuildTabColorString(tci));
                i++;
            }
            Files.SaveConfig(string.Join(Environment.NewLine, lines.ToArray()), bom);
        }

        /// <summary>
        /// Makes new items and new network lists, so editing the copy leaves items unchanged.
        /// </summary>
        internal static List<TabColorItem> CloneTabColorItems(List<TabColorItem> items)
        {
            var c = new List<TabColorItem>();
            for (var i = 0; i < items.Count; i++)
            {
                var l = items[i];
                var t = new TabColorItem
                {
                    Mask = l.Mask,
                    BarMethod = l.BarMethod,
                    Color = l.Color,
                    RgbColor = l.RgbColor,
                    RandomColor = l.RandomColor,
                    RgbBackColor = l.RgbBackColor,
                    BackColor = l.BackColor
                };
                // Networks has no setter, so the names are copied into the new item's own list.
                for (var j = 0; j < items[i].Networks.Count; j++) t.Networks.Add(items[i].Networks[j]);
                c.Add(t);
            }
            return c;
        }
        /// <summary>
        /// Shared rule list read by GetTabColor and SaveTabColors; its order is the match priority.
        /// </summary>
        internal static List<TabColorItem> TabColorsList = new List<TabColorItem>();
    }

    internal sealed class TabColorItem
    {
        private readonly CsList networks = new CsList();
        /// <summary>
        /// rgbBackColor starts empty and rgbColor starts null; both are checked with IsNullOrEmpty,
        /// so they behave the same.
        /// </summary>
        private string rgbBackColor = string.Empty;
        private string mask;
        private int color;
        private string rgbColor;
        private BarMethod barMethod;
        private bool randomColor;
        private int backColor;

        internal int BackColor
        {
            get { return backColor; }
            set { backColor = value; }
        }

        internal string RgbBackColor
        {
            get { return rgbBackColor; }
            set { rgbBackColor = value; }
        }

        internal bool RandomColor
        {
            get { return randomColor; }
            set { randomColor = value; }
        }

        internal string Mask
        {
            get { return mask; }
            set { mask = value; }
        }

        internal int Color
        {
            get { return color; }
            set { color = value; }
        }

        internal string RgbColor
        {
            get { return rgbColor; }
            set { rgbColor = value; }
        }

        internal BarMethod BarMethod
        {
            get { return barMethod; }
            set { barMethod = value; }
        }

        internal CsList Networks
        {
            get { return networks; }
        }

        /// <summary>
        /// Gives the hex colour as decimal R,G,B, so FF8000 gives 255,128,0. An unparsable value
        /// comes back from GetRgbColor as white, which gives 255,255,255, and an empty value gives
        /// an empty string.
        /// </summary>
        internal string GetStrRgbColor()
        {
            if (!string.IsNullOrEmpty(rgbColor))
            {
                try
                {
                    var c = GetRgbColor();
                    return c.R + "," + c.G + "," + c.B;
                }
                catch
                {
                    // ignore
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Hex is stored without '#', which is added here before parsing. Empty or unparsable
        /// values give white.
        /// </summary>
        internal System.Drawing.Color GetRgbColor()
        {
            if (!string.IsNullOrEmpty(rgbColor))
            {
                try
                {
                    return ColorTranslator.FromHtml("#" + rgbColor);
                }
                catch
                {
                    // ignore
                }
            }
            return System.Drawing.Color.White;
        }

        /// <summary>
        /// Parses the background hex the same way as GetRgbColor.
        /// </summary>
        internal System.Drawing.Color GetRgbBackColor()
        {
            if (!string.IsNullOrEmpty(rgbBackColor))
            {
                try
                {
                    return ColorTranslator.FromHtml("#" + rgbBackColor);
                }
                catch
                {
                    // ignore
                }
            }
            return System.Drawing.Color.White;
        }

        /// <summary>
        /// Each stored network is used as the pattern for Strings.IsMatch, as masks are in
        /// GetTabColor, rather than the Strings.Compare that GetTabColor uses for networks.
        /// </summary>
        internal bool ContainsNetwork(string network)
        {
            for (var i = 0; i < networks.Count; i++)
            {
                if (Strings.IsMatch(networks[i], network))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
