using System;
using ZensaLix.Options;
using ZensaLix.Plugins.Api;

namespace ZensaLix.Plugins.Interfaces
{
    /// <summary>
    /// Internal and stateless, so plugins reach it only through ITools. Every member reads
    /// Options.Options.MainForm.Tools at call time, so it always uses whichever Tools the main form
    /// holds right then. MainForm must already be set before any member is used, or the access
    /// throws NullReferenceException.
    /// </summary>
    class ToolsWrapper : ITools
    {
        /// <summary>
        /// Gets the bold character
        /// </summary>
        public char BoldChar => Options.Options.MainForm.Tools.BoldChar;

        /// <summary>
        /// Gets the color character
        /// </summary>
        public char ColorChar => Options.Options.MainForm.Tools.ColorChar;

        /// <summary>
        /// Gets the underline character
        /// </summary>
        public char UnderLineChar => Options.Options.MainForm.Tools.UnderLineChar;

        /// <summary>
        /// Gets the action character
        /// </summary>
        public char ActionChar => Options.Options.MainForm.Tools.ActionChar;

        /// <summary>
        /// Gets the nick column character
        /// </summary>
        public char NickColumnChar => Options.Options.MainForm.Tools.NickColumnChar;

        /// <summary>
        /// Gets the url character
        /// </summary>
        public char LinkChar => Options.Options.MainForm.Tools.LinkChar;

        /// <summary>
        /// Gets the file path separator character
        /// </summary>
        public string PS => Options.Options.MainForm.Tools.PS;

        /// <summary>
        /// Strips all color format characters from the specified string.
        /// </summary>
        /// <param name="str">The string to strip from.</param>
        /// <returns>The stripped string.</returns>
        public string StripColors(string str)
        {
            // Each strip method removes only one kind of formatting. To remove several, chain
            // them, for example StripBold(StripColors(s)).
            return Options.Options.MainForm.Tools.StripColors(str);
        }

        /// <summary>
        /// Strips all bold format characters from the specified string.
        /// </summary>
        /// <param name="str">The string to strip from.</param>
        /// <returns>The stripped string.</returns>
        public string StripBold(string str)
        {
            return Options.Options.MainForm.Tools.StripBold(str);
        }

        /// <summary>
        /// Strips all italic format characters from the specified string.
        /// </summary>
        /// <param name="str">The string to strip from.</param>
        /// <returns>The stripped string.</returns>
        public string StripItalic(string str)
        {
            return Options.Options.MainForm.Tools.StripItalic(str);
        }

        /// <summary>
        /// Strips all underline format characters from the specified string.
        /// </summary>
        /// <param name="str">The string to strip from.</param>
        /// <returns>The stripped string.</returns>
        public string StripUnderline(string str)
        {
            return Options.Options.MainForm.Tools.StripUnderline(str);
        }

        /// <summary>
        /// Logs debug message to file
        /// </summary>
        /// <param name="str">The message to log.</param>
        public bool Debug(string str)
        {
            // The bool from Tools is returned unchanged so the plugin can check whether the write
            // succeeded.
            return Options.Options.MainForm.Tools.Debug(str);
        }

        /// <summary>
        /// Parse $time string
        /// </summary>
        /// <param name="syntax">Time syntax.</param>
        /// <param name="time">DateTime object to parse with.</param>
        public string ParseTime(string syntax, DateTime time)
        {
            // The tokens accepted in syntax are defined by Tools; nothing is checked here.
            return Options.Options.MainForm.Tools.ParseTime(syntax, time);
        }

        /// <summary>
        /// Parse Unix time into a DateTime object.
        /// </summary>
        /// <param name="time">Unix time to parse.</param>
        /// <returns>UTC DateTime</returns>
        public DateTime UnixTimeToDate(double time)
        {
            // Takes double so fractional seconds can be passed: 1.5 means one and a half seconds
            // after the epoch.
            return Options.Options.MainForm.Tools.UnixTimeToDate(time);
        }

        /// <summary>
        /// Returns the specified DateTime object as a Unix timestamp (Seconds since 1970).
        /// </summary>
        /// <param name="time">Date time object to get timestamp from.</param>
        /// <returns>Unix time as an integer</returns>
        public long DateToUnixTime(DateTime time)
        {
            // Returns long because seconds past Int32.MaxValue (2,147,483,647) would overflow an
            // int.
            return Options.Options.MainForm.Tools.DateToUnixTime(time);
        }

        /// <summary>
        /// Determines whether the specified string is valid numeric value.
        /// </summary>
        /// <param name="str">String to test.</param>
        /// <returns>True if string is numeric, otherwise false.</returns>
        public bool IsNumeric(string str)
        {
            // What counts as numeric (sign, decimal point, empty string) is decided by Tools.
            return Options.Options.MainForm.Tools.IsNumeric(str);
        }

        /// <summary>
        /// Opens a updatable version of messagebox.
        /// </summary>
        /// <param name="height">Height of window.</param>
        /// <param name="width">Width of window.</param>
        /// <param name="title">Title.</param>
        /// <param name="text">Text.</param>
        public void ToolWindow(int height, int width, string title, string text)
        {
            // Height comes before width in this signature, and arguments are forwarded in that
            // same order, so callers must not pass width first.
            Options.Options.MainForm.Tools.ToolWindow(height, width, title, text);
        }

        /// <summary>
        /// Formats a string into bold.
        /// </summary>
        /// <param name="text">The text.</param>
        public string Boldify(string text)
        {
            return Options.Options.MainForm.Tools.Boldify(text);
        }

        /// <summary>
        /// Split a string into an array of strings.
        /// </summary>
        /// <param name="str">String to split.</param>
        /// <param name="splitBy">Characters to split by.</param>
        /// <returns>String array.</returns>
        public string[] SplitString(string str, string splitBy)
        {
            return Options.Options.MainForm.Tools.SplitString(str, splitBy);
        }

        /// <summary>
        /// Tokenize system specific values.
        /// </summary>
        /// <param name="str">String to tokenize.</param>
        /// <param name="args">ID for value to parse.</param>
        /// <returns>Parsed sys-info token string</returns>
        public string ParseSysinfo(string str, string args)
        {
            return Options.Options.MainForm.Tools.ParseSysinfo(str, args);
        }
    }
}
