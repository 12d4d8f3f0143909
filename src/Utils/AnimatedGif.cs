using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace ZensaLix.Utils
{
    /// <summary>
    /// An inline image with more than one frame. While started, it steps through the frames with
    /// each frame's own delay and repaints the windows that show it.
    /// </summary>
    internal sealed class AnimatedGif : InlineImageItem
    {
        /// <summary>
        /// The GIF frame delay property, in hundredths of a second per frame.
        /// </summary>
        private const int FrameDelayProperty = 0x5100;

        private readonly FrameDimension dimension;
        private readonly int frameCount;
        private readonly int[] delays;
        private readonly Timer timer = new Timer();
        private int index;

        /// <summary>
        /// With fewer than 2 frames, Start never runs the timer and the frame is never switched.
        /// </summary>
        internal AnimatedGif(Image image, FrameDimension dimension, int frameCount, short lineHeight)
        {
            Image = image;
            this.dimension = dimension;
            this.frameCount = frameCount;
            delays = new int[frameCount];
            byte[] delayBytes = null;
            try
            {
                // GetPropertyItem throws ArgumentException when the image lacks this property.
                delayBytes = image.GetPropertyItem(FrameDelayProperty).Value;
            }
            catch (ArgumentException)
            {
                // No delay property: every frame gets the default below.
            }
            for (var i = 0; i < frameCount; i++)
            {
                // Each frame's delay takes 4 bytes, in hundredths of a second; multiplying by 10
                // gives milliseconds, so 5 becomes 50 ms. If the table is too short to cover a
                // frame, that frame gets 0.
                var delay = delayBytes != null && delayBytes.Length >= (i + 1) * 4 ? BitConverter.ToInt32(delayBytes, i * 4) * 10 : 0;
                // Any delay under 20 ms, including 0, becomes 100 ms. So a GIF that states 0 or 1
                // plays at ten frames a second.
                delays[i] = delay < 20 ? 100 : delay;
            }
            LineHeight = lineHeight;
            timer.Tick += NextFrame;
        }

        internal override Image Image
        {
            get
            {
                var image = base.Image;
                if (image != null && frameCount > 1)
                {
                    // SelectActiveFrame changes the current frame of the shared Image, so the
                    // switch is made under a lock on that image.
                    lock (image)
                    {
                        image.SelectActiveFrame(dimension, index);
                    }
                }
                return image;
            }
            set { base.Image = value; }
        }

        internal override void Start()
        {
            if (frameCount < 2 || timer.Enabled) return;
            // The first interval is the current frame's own delay. Calling Start while the timer
            // is already running leaves it unchanged.
            timer.Interval = delays[index];
            timer.Start();
        }

        internal override void Stop()
        {
            timer.Stop();
        }

        /// <summary>
        /// This changes only the frame number; a running timer keeps its current interval.
        /// </summary>
        internal override void ResetIndex()
        {
            index = 0;
        }

        internal override void Dispose()
        {
            // The timer is stopped first, so that no tick fires while the item's image is being
            // disposed.
            timer.Stop();
            timer.Dispose();
            base.Dispose();
        }

        private void NextFrame(object sender, EventArgs e)
        {
            // The index wraps around: with 3 frames it runs 0, 1, 2, 0.
            index = (index + 1) % frameCount;
            // The next tick waits for the new frame's own delay.
            timer.Interval = delays[index];
            foreach (var formWindow in FormWindows)
            {
                // Windows in FormWindows that are null, disposed or without a text view are
                // skipped rather than repainted.
                if (formWindow != null && !formWindow.IsDisposed && formWindow.TextView != null)
                {
                    formWindow.TextView.Invalidate();
                }
            }
        }
    }
}
