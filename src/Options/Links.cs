/*
 * Holds link-handling and link-styling options as mutable static fields, plus two read-only
 * properties derived from the font and color flags.
 */
using ZensaLix.GUI.Controls;
using System.Drawing;

namespace ZensaLix.Options
{
    internal static class Links
    {
        internal static FontStyle FontStyle = FontStyle.Underline;
        internal static bool CaptureLinks = true;
        internal static bool UseLinksFont = true;
        internal static bool UseLinksColor = true;
        internal static string LinksBrowser = string.Empty;
        internal static string CommandLine = string.Empty;
        internal static bool OpenLinksDefault = true;
        internal static bool LinkWarning = true;
        internal static TextView.Style LinkStyle = TextView.Style.Underline;
        internal static bool UseChannelLinksFont;
        internal static bool UseChannelLinksColor;
        /// <summary>
        /// Recomputed on each read, so it follows later flag changes; for example, font off and
        /// color on still gives true.
        /// </summary>
        internal static bool StyleLinks { get { return UseLinksFont || UseLinksColor; } }
        /// <summary>
        /// False by default, since both channel flags start false.
        /// </summary>
        internal static bool StyleChannelLinks { get { return UseChannelLinksFont || UseChannelLinksColor; } }
        internal static bool SingleClickLinks;

    }
}
