using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZensaLix.IRC.Scripting;

namespace ZensaLix.Utils
{
    /// <summary>
    /// The system clipboard as text: copy, and $cb reading it by line.
    /// </summary>
    internal static class ClipBoard
    {
        /// <summary>
        /// Puts text on the clipboard, or adds it to the text already there with append. Empty
        /// text leaves the clipboard as it is.
        /// </summary>
        internal static void Copy(string text, bool append = false)
        {
            if (string.IsNullOrEmpty(text)) return;
            try
            {
                if (append) text = GetAll() + text;
                Clipboard.SetDataObject(new DataObject(DataFormats.UnicodeText, text), true, 5, 100);
            }
            catch (Exception e)
            {
                Tools.SDebug("ClipBoard.Copy: " + e.Message);
            }
        }

        /// <summary>
        /// The whole text on the clipboard, empty when it holds none.
        /// </summary>
        internal static string GetAll()
        {
            try
            {
                return Clipboard.ContainsText() ? Clipboard.GetText() : string.Empty;
            }
            catch (Exception e)
            {
                Tools.SDebug("ClipBoard.GetAll: " + e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// $cb(N): line N of the clipboard text, 0 for the number of lines, -1 for the whole text
        /// with its lines joined by spaces. The .len property gives the length of the result.
        /// </summary>
        internal static string Get(List<string> parameters, Script script = null, int line = 0, string property = "")
        {
            var lines = GetAll().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            var n = parameters.Count > 0 ? Num.ToInt(parameters[0], 0) : 1;
            string result;
            if (n == 0)
            {
                result = (lines.Length == 1 && lines[0].Length == 0 ? 0 : lines.Length).ToString();
            }
            else if (n < 0)
            {
                result = string.Join(" ", lines);
            }
            else
            {
                result = n <= lines.Length ? lines[n - 1] : string.Empty;
            }
            return Strings.Compare(property, "len") ? result.Length.ToString() : result;
        }
    }
}
