/*
 * Wraps one image file. The image is loaded on first use of Image or LineHeight, sized to the
 * current line height, and animated with a WinForms timer if it has several frames. Each tick
 * moves to the next frame and asks every window in FormWindows to repaint this ImageKey. Windows
 * that fail are dropped, and the timer stops when none remain or the loop count runs out. Start,
 * Stop and ResetIndex let callers control the animation, and Dispose frees the image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.Utils;

namespace ZensaLix.Options
{
    class ImageItem
    {
        internal string ImageKey;
        internal string Filename;

        Image image;
        Size size = Size.Empty;
        short lineHeight;
        bool loaded;
        bool fixedAspect, nicklist;

        //Animation
        Timer timerInterval;
        FrameDimension frameDimension;
        int frameCount;
        int[] delayTimes;
        int loopCount, frameIndex, loopsRemaining;

        internal bool Nicklist
        {
            get { return nicklist; }
            set { nicklist = value; }
        }
        internal Size Size { get { return size; } }
        internal bool FixedAspect
        {
            set { fixedAspect = value; CalculateSize(); }
        }
        internal Image Image
        {
            get
            {
                // Loading happens once. CalculateSize reads Image itself, so it also triggers the
                // load if it runs first.
                if (!loaded)
                {
                    LoadImage();
                    CalculateSize();
                }
                return image;
            }
            set => image = value;
        }
        internal short LineHeight
        {
            set
            {
                lineHeight = value;

                if (!loaded)
                    LoadImage();

                CalculateSize();
            }
        }
        /// <summary>
        /// Fixed-aspect images never animate, whatever the global emoticon setting is.
        /// </summary>
        bool AnimateGifs { get { return !fixedAspect && Emoticons.AnimateGifs; } }
        internal List<FormWindow> FormWindows = new List<FormWindow>();

        internal void Start()
        {
            // The timer exists only for multi-frame images, so Start does nothing for still
            // images.
            if (AnimateGifs && timerInterval != null)
                timerInterval.Start();
        }
        internal void Stop()
        {
            if (timerInterval != null)
                timerInterval.Stop();
        }
        internal void ResetIndex()
        {
            frameIndex = 0;
        }
        internal void Dispose()
        {
            if (image == null) return;

            try
            {
                image.Dispose();
            }
            catch {}
        }

        void LoadImage()
        {
            try
            {
                if (File.Exists(Filename))
                {
                    var orig = Image.FromFile(Filename);
                    var fd = new FrameDimension(orig.FrameDimensionsList[0]);
                    var fc = orig.GetFrameCount(fd);
                    // Animated files keep the original Image because frames are selected from it
                    // later. Still images are copied into a 32bpp premultiplied bitmap and the
                    // original is disposed, so the source file is released.
                    if (fc > 1)
                    {
                        frameDimension = fd;
                        frameCount = fc;
                        image = orig;

                        var timeProperty = orig.GetPropertyItem(0x5100);
                        delayTimes = new int[frameCount];
                        for (var j = 0; j < delayTimes.Length; j++)
                        {
                            // Each frame delay is a four-byte entry multiplied by 10, and results
                            // under 11 become 100. A stored 0 or 1 therefore gives 100 ms, while a
                            // stored 5 gives 50 ms.
                            var val = BitConverter.ToInt32(timeProperty.Value, j * 4) * 10;
                            if (val < 11) val = 100;
                            delayTimes[j] = val;
                        }

                        var loopprop = orig.GetPropertyItem(0x5101);
                        // loopsRemaining counts down in Animate; a loopCount of zero never stops
                        // the timer there.
                        loopCount = BitConverter.ToInt16(loopprop.Value, 0);
                        loopsRemaining = loopCount;

                        timerInterval = new Timer();
                        timerInterval.Interval = delayTimes[0] < 1 ? 1 : delayTimes[0];
                        timerInterval.Tick += Animate;
                    }
                    else
                    {
                        var clone = new Bitmap(orig.Width, orig.Height, PixelFormat.Format32bppPArgb);
                        using (var gr = Graphics.FromImage(clone))
                        {
                            gr.DrawImage(orig, 0, 0, orig.Width, orig.Height);
                        }
                        orig.Dispose();
                        image = clone;
                    }
                }
            }
            catch {}
            // Set even when loading fails, so a missing or unreadable file is not tried again and
            // Image stays null.
            loaded = true;
        }
        void CalculateSize()
        {
            if (Image == null)
            {
                size = Size.Empty;
                return;
            }

            // Fixed aspect fits the image inside a lineHeight square: a 32×16 image at line height
            // 20 has ratio 2 and becomes 20×10.
            if (fixedAspect)
            {
                RectangleF newSize = new RectangleF();
                var targetRatio = lineHeight / (float)lineHeight;
                var imgRatio = Image.Width / (float)Image.Height;
                if (imgRatio > targetRatio)
                {
                    newSize.Width = lineHeight;
                    newSize.Height = lineHeight / imgRatio;
                }
                else
                {
                    newSize.Height = lineHeight;
                    newSize.Width = lineHeight * imgRatio;
                }
                size = new Size((int)newSize.Size.Width, (int)newSize.Size.Height);
            }
            else
            {
                // Otherwise the height is scaled to the line height and the width follows: 32×16
                // at line height 20 gives a = 1.25 and a size of 40×20.
                float a = (float)lineHeight / (float)Image.Height;
                var wx = (float)(int)(Image.Width * a);
                var hy = (float)(int)(Image.Height * a);
                size = new Size((int)wx, (int)hy);
            }
        }
        void Animate(object sender, EventArgs e)
        {
            // When the index wraps past the last frame, a positive loopCount is counted down; with
            // loopCount 2 the timer stops on the third wrap.
            if (++frameIndex >= frameCount)
            {
                frameIndex = 0;
                if (loopCount > 0)
                    if (--loopsRemaining < 0)
                        timerInterval.Stop();
            }

            if (Image == null)
            {
                FormWindows.Clear();
                timerInterval.Stop();
                return;
            }

            var origi = frameIndex;
            if (origi > frameIndex || origi < 0) origi = 0;
            Image.SelectActiveFrame(frameDimension, origi);

            // The list is copied first because windows are removed from it inside the loop.
            var windows = new FormWindow[FormWindows.Count];
            FormWindows.CopyTo(windows);

            foreach (var window in windows)
            {
                if (!(window.TextView != null && 
                        window.TextView.PaintImage(ImageKey, true)))
                    FormWindows.Remove(window);
            }

            // The next wait uses the new frame's own delay, with a minimum of 1 ms.
            timerInterval.Interval = delayTimes[frameIndex] < 1 ? 1 : delayTimes[frameIndex];
            if (FormWindows.Count == 0)
                timerInterval.Stop();
        }
    }
}
