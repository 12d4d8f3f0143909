using System;
using System.Windows.Forms;

namespace ZensaLix.IRC.Core.Channel
{
    /// <summary>
    /// Lifts a timed ban (or except, invite or quiet entry) once its time is up: it runs Command,
    /// a "/MODE #chan -b mask", on the channel's server and drops itself from the channel's timer
    /// list for its type.
    /// </summary>
    internal sealed class UnsetTimer : Timer
    {
        private DateTime started = DateTime.UtcNow;

        internal UnsetTimer()
        {
            Tick += OnTick;
        }

        internal string Command { get; set; } = string.Empty;

        internal Channel Channel { get; set; }

        internal string Mask { get; set; } = string.Empty;

        /// <summary>
        /// The mode letter: b, e, I or q.
        /// </summary>
        internal string BanType { get; set; } = "b";

        /// <summary>
        /// Seconds left until the entry is lifted.
        /// </summary>
        internal int Duration => Math.Max(0, (int)(Interval / 1000 - (DateTime.UtcNow - started).TotalSeconds));

        internal new void Start()
        {
            started = DateTime.UtcNow;
            base.Start();
        }

        private void OnTick(object sender, EventArgs e)
        {
            Stop();
            if (Channel != null)
            {
                Channel.GetBanTimers(BanType).Remove(this);
                Scripting.Scripting.ExecuteAlias(Command, Channel.Server.Name, null, 0, false, false, false);
            }
            Dispose();
        }
    }
}
