using System;
using System.Linq;

namespace ZensaLix.Plugins.InterfacesV2
{
    /// <summary>
    /// Thin pass-through for add-ons. Every member except Strip dereferences
    /// Options.Options.MainForm on each call, so that form must be set first.
    /// </summary>
    public class ToolsWrapper : ZensaLix.Plugins.ApiV2.Interfaces.ITools
    {
        /// <summary>
        /// Strip colors, bold, italic, underline formatting code from text
        /// </summary>
        /// <param name="text">Text to strip</param>
        /// <returns>string</returns>
        public string Strip(string text)
        {
            // Unlike the single-code strip methods, this goes through Utils.Strings and does not
            // touch the main form.
            return Utils.Strings.StripAll(text);
        }

        /// <summary>
        /// Strip color codes from the text
        /// </summary>
        /// <param name="text">Text to strip color codes from</param>
        /// <returns>string</returns>
        public string StripColors(string text)
        {
            return Options.Options.MainForm.Tools.StripColors(text);
        }

        /// <summary>
        /// Strip bold codes from text
        /// </summary>
        /// <param name="text">Text to strip bold codes from</param>
        /// <returns>string</returns>
        public string StripBold(string text)
        {
            return Options.Options.MainForm.Tools.StripBold(text);
        }

        /// <summary>
        /// Strip italic codes from text
        /// </summary>
        /// <param name="text">Text to strip italic codes from</param>
        /// <returns>string</returns>
        public string StripItalic(string text)
        {
            return Options.Options.MainForm.Tools.StripItalic(text);
        }

        /// <summary>
        /// Strip underline codes from text
        /// </summary>
        /// <param name="text">Text to strip underline codes from</param>
        /// <returns>string</returns>
        public string StripUnderline(string text)
        {
            return Options.Options.MainForm.Tools.StripUnderline(text);
        }

        /// <summary>
        /// Write a message to the debug window
        /// </summary>
        /// <param name="text">Text to write</param>
        public void Debug(string text)
        {
            Options.Options.MainForm.Tools.Debug(text);
        }

        /// <summary>
        /// Convert text into a time based on the specified syntax.
        /// </summary>
        /// <param name="syntax">The return text syntax</param>
        /// <param name="time">A DateTime structure to convert into a time passed</param>
        /// <returns>The new text based on the syntax</returns>
        public string FormatTime(string syntax, DateTime time)
        {
            // The syntax string is passed through unchanged, so its format rules are those of
            // ParseTime, despite the different method name.
            return Options.Options.MainForm.Tools.ParseTime(syntax, time);
        }

        /// <summary>
        /// Add bold formatting code to text.
        /// </summary>
        /// <param name="text">Text to add formatting to</param>
        /// <returns>string</returns>
        public string Boldify(string text)
        {
            // Only bold is added here; there is no matching helper for italic or underline.
            return Options.Options.MainForm.Tools.Boldify(text);
        }
    }
}
