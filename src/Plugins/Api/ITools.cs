/*
 * Gives plugins the client's formatting characters and helpers for stripping formatting,
 * converting times and splitting text.
 */
using System;

namespace ZensaLix.Plugins.Api
{
    /// <summary>
    /// Text and time helpers handed to every plugin.
    /// </summary>
    public interface ITools
    {
        char BoldChar { get; }
        char ColorChar { get; }
        char UnderLineChar { get; }
        char ActionChar { get; }
        char NickColumnChar { get; }
        char LinkChar { get; }
        string PS { get; }
        string StripColors(string str);
        string StripBold(string str);
        string StripItalic(string str);
        string StripUnderline(string str);
        bool Debug(string str);
        string ParseTime(string syntax, DateTime time);
        /// <summary>
        /// UnixTimeToDate takes a double while DateToUnixTime returns a long, so the two directions
        /// differ in type.
        /// </summary>
        DateTime UnixTimeToDate(double time);
        long DateToUnixTime(DateTime time);
        bool IsNumeric(string str);
        void ToolWindow(int height, int width, string title, string text);
        string Boldify(string text);
        /// <summary>
        /// SplitString splits on a whole string, not a single char.
        /// </summary>
        string[] SplitString(string str, string splitBy);
        string ParseSysinfo(string str, string args);
    }
}
