/*
 * Gives plugins control of the text buffer of one named window: reading lines, adding, inserting,
 * replacing and removing them, and scrolling. It finds the window's TextView again on each call
 * through WindowControl.GetFormWindow. After the window closes, reads return defaults and every
 * command does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.Plugins.ApiV2.Interfaces;

namespace ZensaLix.Plugins.InterfacesV2
{
    public class TextViewWrapper : ITextView
    {
        private readonly string name;

        /// <summary>
        /// The name is kept as given and used only as the lookup key for the window.
        /// </summary>
        public TextViewWrapper(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Null when either the window or its text view is missing; every member tests this before
        /// use.
        /// </summary>
        private TextView TextView
        {
            get
            {
                FormWindow formWindow = WindowControl.GetFormWindow(name);
                if (formWindow == null)
                    return null;
                else if (formWindow.TextView == null)
                    return null;
                return formWindow.TextView;
            }
        }

        /// <summary>
        /// Reports true when no view is found, whereas the numeric members fall back to 0.
        /// </summary>
        public bool UseTimestamp => TextView == null || TextView.UseTimestamp;

        public int MaxBuffer
        {
            get => TextView == null ? 0 : TextView.MaxBuffer;
            // Setting the buffer size has no effect while the view is missing.
            set
            {
                if (TextView != null)
                    TextView.MaxBuffer = value;
            }
        }

        public int MaxScrollbar => TextView == null ? 0 : TextView.MaxScrollbar;
        public int ScrollbarPos => TextView == null ? 0 : TextView.ScrollbarPos;

        /// <summary>
        /// A new empty list is returned when there is no view; otherwise the view's own Lines value
        /// is handed back as it is.
        /// </summary>
        public ICollection Lines
        {
            get
            {
                if (TextView == null)
                {
                    return new List<string>();
                }
                return TextView.Lines;
            }
        }

        /// <summary>
        /// The index goes straight to the view. Without a view, any index gives an empty string.
        /// </summary>
        public string GetLine(int line)
        {
            return TextView == null ? string.Empty : TextView.GetLine(line);
        }

        /// <summary>
        /// The colour is given both as an int and as an RGB string, and both are passed to the view
        /// unchanged along with the text.
        /// </summary>
        public void Add(string text, int lineColor, string rgbLineColor)
        {
            if (TextView != null)
                TextView.Add(text, lineColor, rgbLineColor);
        }

        public void Insert(string text, int line, int lineColor, string rgbLineColor)
        {
            if (TextView != null)
                TextView.Insert(text, line, lineColor, rgbLineColor);
        }

        public void Replace(string text, int line, int lineColor, string rgbLineColor)
        {
            if (TextView != null)
                TextView.Replace(text, line, lineColor, rgbLineColor);
        }

        /// <summary>
        /// Start and end are handed to the view's Remove unchanged, with no range checking in this
        /// wrapper.
        /// </summary>
        public void Remove(int start, int end)
        {
            if (TextView != null)
                TextView.Remove(start, end);
        }

        public void Clear()
        {
            if (TextView != null)
                TextView.Clear();
        }

        public void ScrollTo(int line)
        {
            if (TextView != null)
                TextView.ScrollTo(line);
        }

        public void ScrollToUnreadLine()
        {
            if (TextView != null)
                TextView.ScrollToUnreadLine();
        }

        public void ScrollHome()
        {
            if (TextView != null)
                TextView.ScrollHome();
        }

        public void ScrollEnd()
        {
            if (TextView != null)
                TextView.ScrollEnd();
        }

        public void ScrollDown()
        {
            if (TextView != null)
                TextView.ScrollDown();
        }

        public void ScrollUp()
        {
            if (TextView != null)
                TextView.ScrollUp();
        }

        public void ScrollPageUp()
        {
            if (TextView != null)
                TextView.ScrollPageUp();
        }

        public void ScrollPageDown()
        {
            if (TextView != null)
                TextView.ScrollPageDown();
        }
    }
}
