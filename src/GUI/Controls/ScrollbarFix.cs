/*
 * A vertical scroll bar that discards Value assignments outside its range and logs exceptions
 * raised while handling two reflected message types. When AutoHide is on, mouse movement,
 * visibility changes and value changes restart a 3-second timer. When the timer fires, the bar
 * hides itself and raises AutohideTriggered.
 */
using System;
using System.Windows.Forms;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI.Controls
{
    internal class ScrollbarFix : VScrollBar
    {
        /// <summary>
        /// Declared without override, so code that holds this object as a VScrollBar reaches the
        /// base Value, which still throws on out-of-range values.
        /// </summary>
        internal int Value
        {
            get { return base.Value; }
            set { try { base.Value = value; } catch { } }
        }

        private Timer scrolltimer;
        private bool autoHide;
        internal event EventHandler AutohideTriggered;

        internal ScrollbarFix()
        {
            MouseMove += delegate { RefreshTimer(); };
            VisibleChanged += delegate { RefreshTimer(); };
            ValueChanged += delegate { RefreshTimer(); };
        }

        protected override void WndProc(ref Message m)
        {
            // Reflected horizontal and vertical scroll messages
            if(m.Msg == 0x2114 || m.Msg == 0x2115)
            {
                try
                {
                    base.WndProc(ref m);
                }
                catch (Exception ex)
                {
                    Tools.SDebug("Scrollbar crash: " + ex.Message);
                }
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Turning AutoHide off stops any pending countdown. Turning it on does not start one until
        /// the next mouse move, visibility change or value change.
        /// </summary>
        internal bool AutoHide { get { return autoHide; } set { if (autoHide == value) return; autoHide = value; if (!autoHide && scrolltimer != null) scrolltimer.Stop(); } }
        private void RefreshTimer()
        {
            if (autoHide == false || Visible == false) return;
            // Stopping before Start resets the countdown, so each activity gives a fresh 3
            // seconds.
            if (scrolltimer != null) { scrolltimer.Stop(); }
            else
            {
                // The timer is created on first use and reused afterwards.
                scrolltimer = new Timer { Interval = 3000 };
                scrolltimer.Tick += delegate
                {
                    scrolltimer.Stop();
                    // Hiding fires VisibleChanged, but RefreshTimer returns early because Visible
                    // is now false, so the timer does not restart.
                    Visible = false;
                    if (AutohideTriggered != null)
                        AutohideTriggered(this, EventArgs.Empty);
                };
            }
            scrolltimer.Start();
        }
    }
}
