/*
 * Holds the tip settings and decides whether a tip applies to an event in a given window, and on
 * which screen it appears. TipsList maps each tip kind to 1 or 0 and is filled by Reset.
 * CheckIgnore combines that map with the per-window include and exclude lists; it reads TipsList
 * directly, so a kind missing from the dictionary throws KeyNotFoundException.
 */
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.Options
{
    /// <summary>
    /// Options - TipsOptions
    /// </summary>
    internal static class TipsOptions
    {
        #region Tips
        /// <summary>
        /// A value of 1 means on for every window except those in the exclude list; 0 means off
        /// except for windows in the include list.
        /// </summary>
        internal static readonly Dictionary<TipsItem, int> TipsList = new Dictionary<TipsItem, int>();

        internal static readonly CsList TipsIncludeList = new CsList();
        internal static readonly CsList TipsExcludeList = new CsList();

        internal static bool UseTips = true;
        internal static bool FullscreenTips = true;
        internal static bool FocusedTips = true;

        internal static int QueueTips = 30;
        internal static int TipTimes = 10;

        /// <summary>
        /// 0 selects the main window's screen, 1 the primary screen, and 2 and up pick from
        /// Screen.AllScreens; see GetWorkingArea.
        /// </summary>
        internal static int TipScreen = 0;

        internal static string TipsFont = Control.DefaultFont.Name;
        /// <summary>
        /// The cast truncates, so a size of 8.25 becomes 8.
        /// </summary>
        internal static int TipsFontSize = (int)Control.DefaultFont.Size;
        internal static FontStyle TipsFontStyle = Control.DefaultFont.Style;

        internal static bool AnimateTips = true;
        #endregion

        #region Methods
        /// <summary>
        /// Gets the working area for showing tip windows.
        /// </summary>
        /// <returns></returns>
        internal static Rectangle GetWorkingArea()
        {
            if (TipScreen == 0)
            {
                return Screen.GetWorkingArea(Options.MainForm.RealBounds);
            }
            else if (TipScreen == 1)
            {
                return Screen.GetWorkingArea(Screen.PrimaryScreen.Bounds);
            }
            else
            {
                // Numbering starts at 2 because 0 and 1 are taken, so TipScreen 3 picks the second
                // entry of Screen.AllScreens. An index past the last screen falls back to the main
                // window's screen.
                int screenIndex = 2;

                foreach (Screen s in Screen.AllScreens)
                {
                    if (screenIndex == TipScreen)
                    {
                        return Screen.GetWorkingArea(s.Bounds);
                    }

                    screenIndex++;
                }

                return Screen.GetWorkingArea(Options.MainForm.RealBounds);
            }
        }

        internal static void Reset()
        {
            // Clearing first is required, because Dictionary.Add throws on a key that is already
            // present.
            TipsList.Clear();

            TipsList.Add(TipsItem.ChannelMessage, 0);
            TipsList.Add(TipsItem.ChannelNotice, 0);
            TipsList.Add(TipsItem.ChannelCtcp, 0);
            TipsList.Add(TipsItem.ChannelJoin, 0);
            TipsList.Add(TipsItem.ChannelPart, 0);
            TipsList.Add(TipsItem.ChannelKick, 0);
            TipsList.Add(TipsItem.ChannelMode, 0);
            TipsList.Add(TipsItem.ChannelTopic, 0);
            TipsList.Add(TipsItem.ChannelNick, 0);
            TipsList.Add(TipsItem.ChannelQuit, 0);
            // Private messages, connects and notify events default to 1; every other kind defaults
            // to 0.
            TipsList.Add(TipsItem.PrivateMessage, 1);
            TipsList.Add(TipsItem.PrivateNotice, 0);
            TipsList.Add(TipsItem.PrivateCtcp, 0);
            TipsList.Add(TipsItem.PrivateNick, 0);
            TipsList.Add(TipsItem.OtherConnect, 1);
            TipsList.Add(TipsItem.OtherNotice, 0);
            TipsList.Add(TipsItem.OtherNotify, 1);
            TipsList.Add(TipsItem.OtherSend, 0);
            TipsList.Add(TipsItem.OtherGet, 0);
            TipsList.Add(TipsItem.OtherChat, 0);
            TipsList.Add(TipsItem.OtherInvite, 0);
            TipsList.Add(TipsItem.OtherAway, 0);
            TipsList.Add(TipsItem.OtherList, 0);
            TipsList.Add(TipsItem.CopyText, 0);
        }

        internal static bool CheckIgnore(TipsItem tipsItem, string window)
        {
            if (!UseTips)
                return false;

            // Returns false when tips are off. Otherwise it returns true for a kind set to 1
            // unless the window is excluded, or for a kind set to 0 only when the window is
            // included. After Reset, PrivateMessage is 1, so it returns true for any window not in
            // TipsExcludeList.
            return ((TipsList[tipsItem] == 1 && (!TipsExcludeList.Contains(window)))
                || (TipsList[tipsItem] == 0 && TipsIncludeList.Contains(window)));
        }

        internal static void SetFont(string font)
        {
            // Copies the name, size and style parsed from the font string.
            FontItem fontItem = Fonts.ParseFont(font);

            TipsFont = fontItem.Name;
            TipsFontSize = fontItem.Size;
            TipsFontStyle = fontItem.FontStyle;
        }
        #endregion
    }
}
