/*
 * Describes a window's text buffer to v2 plugins: reading lines, adding, inserting, replacing and
 * removing them, and scrolling.
 */
using System.Collections;

namespace ZensaLix.Plugins.ApiV2.Interfaces
{
    /// <summary>
    /// The text buffer of a window.
    /// </summary>
    public interface ITextView
    {
        bool UseTimestamp { get; }
        int MaxBuffer { get; set; }
        int MaxScrollbar { get; }
        int ScrollbarPos { get; }
        ICollection Lines { get; }
        string GetLine(int line);
        /// <summary>
        /// Each writing method takes a line color twice, as a number and as an RGB string, the same
        /// pair IUser.NickColor and IChannelUser.RgbNickColor show.
        /// </summary>
        void Add(string text, int lineColor, string rgbLineColor);
        void Insert(string text, int line, int lineColor, string rgbLineColor);
        void Replace(string text, int line, int lineColor, string rgbLineColor);
        void Remove(int start, int end);
        void Clear();
        void ScrollTo(int line);
        void ScrollToUnreadLine();
        void ScrollHome();
        void ScrollEnd();
        void ScrollDown();
        void ScrollUp();
        void ScrollPageUp();
        void ScrollPageDown();
    }
}
