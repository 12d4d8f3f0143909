using System;
using System.Runtime.InteropServices;

namespace ZensaLix.Utils
{
    /// <summary>
    /// A high resolution periodic timer (the Windows multimedia timer). Start returns 0 when the
    /// system offers none; callers then use an ordinary timer.
    /// </summary>
    internal sealed class MultimediaTimer : IDisposable
    {
        private delegate void TimerCallback(uint id, uint msg, IntPtr user, IntPtr reserved1, IntPtr reserved2);

        [DllImport("winmm.dll", EntryPoint = "timeSetEvent")]
        private static extern uint TimeSetEvent(uint delay, uint resolution, TimerCallback callback, IntPtr user, uint eventType);

        [DllImport("winmm.dll", EntryPoint = "timeKillEvent")]
        private static extern uint TimeKillEvent(uint id);

        // TIME_PERIODIC | TIME_KILL_SYNCHRONOUS
        private const uint PeriodicKillSynchronous = 0x0001 | 0x0100;

        private readonly TimerCallback callback;

        private uint timerId;

        internal MultimediaTimer()
        {
            callback = OnTick;
        }

        /// <summary>
        /// Raised on a thread of the system's timer every Interval milliseconds.
        /// </summary>
        internal event EventHandler Elapsed;

        /// <summary>
        /// Milliseconds between two Elapsed events.
        /// </summary>
        internal uint Interval { get; set; }

        /// <summary>
        /// The accuracy asked for, in milliseconds.
        /// </summary>
        internal uint Resolution { get; set; }

        /// <summary>
        /// Starts the timer. Returns its id, 0 when it could not start.
        /// </summary>
        internal int Start()
        {
            Stop();
            try
            {
                timerId = TimeSetEvent(Interval, Resolution, callback, IntPtr.Zero, PeriodicKillSynchronous);
            }
            catch (DllNotFoundException)
            {
                timerId = 0;
            }
            catch (EntryPointNotFoundException)
            {
                timerId = 0;
            }
            return (int)timerId;
        }

        internal void Stop()
        {
            if (timerId == 0) return;
            try
            {
                TimeKillEvent(timerId);
            }
            catch (DllNotFoundException)
            {
            }
            timerId = 0;
        }

        public void Dispose()
        {
            Stop();
        }

        private void OnTick(uint id, uint msg, IntPtr user, IntPtr reserved1, IntPtr reserved2)
        {
            Elapsed?.Invoke(this, EventArgs.Empty);
        }
    }
}
