/*
 * Gives v2 plugins helpers that strip formatting from text, all of it or one kind at a time, plus
 * debug output and time formatting.
 */
using System;

namespace ZensaLix.Plugins.ApiV2.Interfaces
{
    /// <summary>
    /// Text and time helpers.
    /// </summary>
    public interface ITools
    {
        string Strip(string text);
        string StripColors(string text);
        string StripBold(string text);
        string StripItalic(string text);
        string StripUnderline(string text);
        void Debug(string text);
        string FormatTime(string syntax, DateTime time);
        string Boldify(string text);
    }
}
