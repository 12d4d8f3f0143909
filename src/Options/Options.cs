/*
 * Holds process-wide client settings as static fields that any code can read or change, since the
 * class is static and partial and every field is internal. Besides the flags, it turns the list of
 * saved editor scroll positions into one delimited string and offers a string extension that wraps
 * text in the IRC bold code depending on message settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ZensaLix.Options
{
    static partial class Options
    {
        internal static GUI.MainForm MainForm;
        internal static GUI.FormWindow LastFormWindow;
        internal static bool BlockAutoConnect = false;
        internal static bool IdentifierWarning = false;
        internal static bool ShowIndentLines = false;
        internal static bool ScriptsAlwaysOnTop = false;
        internal static bool ScriptsDesktop = false;
        internal static bool OptionsDesktop = false;
        internal static bool PluginsDesktop = false;
        internal static bool ThemesDesktop = false;
        internal static bool NetworklistDesktop = false;
        internal static bool ChannellistDesktop = false;
        internal static bool LogsDesktop = false;
        internal static bool AbookDesktop = false;
        internal static bool HelpDesktop = false;
        internal static bool UpdateDesktop = false;
        internal static bool ViewlogDesktop = false;
        internal static bool BackupScriptsOnSave = false;
        internal static bool BracketCheckOnExit = false;
        internal static bool SearchDesktop = false;
        internal static bool QuickConnectDesktop = false;
        internal static bool AnimateIcon = false;
        internal static bool AnimateIconPrivate = false;
        internal static bool AnimateIconChannel = false;
        internal static bool AutoConnect = false;
        internal static bool AutoOpenServerList = true;
        internal static bool UpdateTitleLag = false;
        internal static bool WindowsThemeColors = false;
        internal static int LastScriptMenu = 0;
        internal static bool ShowFavorites = false;
        internal static bool OpenServerList = false;
        internal static int LastOptionsTab = 0;

        internal static long PrevBandwidthDown = 0;
        internal static long PrevBandwidthUp = 0;
        internal static long SkipThisVersion = 0;
        internal static bool WhoisOnHighlight = false;
        internal static bool WhoisOnPrivMessage = false;
        internal static bool UseOldRtb = false;
        internal static bool AutoRawlog = false;
        internal static bool SyntaxHighlight = false;
        internal static bool WordWrap = false;
        internal static bool SpellCheckInstalled = false;
        internal static bool SpellCheckIgnoreNicks = false;
        internal static bool SwapXButtons = false;
        internal static int ShowCloseIcons = 0;

        private static long currentVersion;
        private static bool tempHighlightPlaySound;
        private static int tempHighFlashTime;
        private static bool tempShowBalloonHighlight;
        

        /// <summary>
        /// SaveEditScrollPos reads each entry at indexes 0, 1 and 2, so every array added here
        /// needs at least three elements or saving throws.
        /// </summary>
        internal static List<int[]> LastEditScrollPos = new List<int[]>();

        internal static string SaveEditScrollPos()
        {
            StringBuilder sbl = new StringBuilder();
            for (int i = 0; i < LastEditScrollPos.Count; i++)
            {
                // Joins the three numbers with commas and ends each entry with ¦, so entries
                // {1,2,3} and {4,5,6} build "1,2,3¦4,5,6¦".
                sbl.Append(LastEditScrollPos[i][0].ToString() + "," + LastEditScrollPos[i][1].ToString() + "," + LastEditScrollPos[i][2].ToString() + "¦");
            }
            // Trimming drops the separator after the last entry, giving "1,2,3¦4,5,6"; an empty
            // list yields an empty string.
            return sbl.ToString().TrimEnd(new[] { '¦' } );
        }

        internal static string BoldiFyText(this string text)
        {
            // Text comes back unchanged unless BoldiFy is on and StripControlCodes is off, so
            // stripping takes precedence over bolding.
            if(!IRC.Client.Messages.BoldiFy || IRC.Client.Messages.StripControlCodes) return text;
            // \x02 is the IRC bold toggle, so one code before and one after bolds exactly this
            // text; "nick" becomes \x02nick\x02.
            return "\x02" + text + "\x02";
        }

    }
}
