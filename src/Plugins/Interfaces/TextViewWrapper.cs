/*
 * Exposes a GUI TextView to plugins as ITextView, forwarding every property and method unchanged
 * to the wrapped control: reading lines, adding, inserting, replacing and removing them, and
 * scrolling. It holds only the control reference; line numbers, colours and ranges are interpreted
 * by TextView itself.
 */
using System.Collections;
using ZensaLix.GUI.Controls;
using ZensaLix.Plugins.Api;

namespace ZensaLix.Plugins.Interfaces
{
    public class TextViewWrapper : ITextView
    {
        private readonly TextView textView;

        public TextViewWrapper(TextView textView)
        {
            this.textView = textView;
        }

        /// <summary>
        /// Read-only for plugins; of the properties here, only MaxBuffer can be set.
        /// </summary>
        public bool UseTimestamp => textView.UseTimestamp;

        public int MaxBuffer { get { return textView.MaxBuffer; } set { textView.MaxBuffer = value; } }

        public int MaxScrollbar => textView.MaxScrollbar;

        public int ScrollbarPos => textView.ScrollbarPos;

        /// <summary>
        /// Hands back whatever collection TextView.Lines returns, with no wrapping.
        /// </summary>
        public ICollection Lines => textView.Lines;

        public string GetLine(int line)
        {
            return textView.GetLine(line);
        }

        /// <summary>
        /// lineColor and rgbLineColor are passed through as given, and Insert and Replace accept
        /// the same pair.
        /// </summary>
        public void Add(string text, int lineColor, string rgbLineColor)
        {
            textView.Add(text, lineColor, rgbLineColor);
        }

        public void Insert(string text, int line, int lineColor, string rgbLineColor)
        {
            textView.Insert(text, line, lineColor, rgbLineColor);
        }

        public void Replace(string text, int line, int lineColor, string rgbLineColor)
        {
            textView.Replace(text, line, lineColor, rgbLineColor);
        }

        /// <summary>
        /// start and end go to TextView unchanged, so range checks and whether end is inclusive are
        /// decided there.
        /// </summary>
        public void Remove(int start, int end)
        {
            textView.Remove(start, end);
        }

        public void Clear()
        {
            textView.Clear();
        }

        public void ScrollTo(int line)
        {
            textView.ScrollTo(line);
        }

        public void ScrollToUnreadLine()
        {
            textView.ScrollToUnreadLine();
        }

        public void ScrollHome()
        {
            textView.ScrollHome();
        }

        public void ScrollEnd()
        {
            textView.ScrollEnd();
        }

        public void ScrollDown()
        {
            textView.ScrollDown();
        }

        public void ScrollUp()
        {
            textView.ScrollUp();
        }

        public void ScrollPageUp()
        {
            textView.ScrollPageUp();
        }

        public void ScrollPageDown()
        {
            textView.ScrollPageDown();
        }
    }
}
