/*
 * Holds one inline image along with its cache file path and the display size it gets when scaled
 * to a line height. File is worked out from Url on each read. Size stays empty until LineHeight is
 * set, and setting it needs Image to be set already.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ZensaLix.GUI;

namespace ZensaLix.Utils
{
    internal class InlineImageItem
    {
        internal virtual Image Image
        {
            get { return image; }
            set { image = value; }
        }

        internal string Url;

        internal string File
        {
            get
            {
                // The cache file name is the Strings.Md5 value of Url, placed in
                // InlineImages.RealCacheFolder.
                var md5Name = Strings.Md5(Url);
                return Files.Combine(InlineImages.RealCacheFolder, md5Name);
            }
        }

        internal Size Size = Size.Empty;

        internal short LineHeight
        {
            get { return lineHeight; }
            set
            {
                lineHeight = value;

                // Height is capped at lineHeight times InlineImages.MaxLines, rounded up. With a
                // cap of 48, a 200x100 image gets ratio 0.48 and Size 96x48, while a 120x40 image
                // keeps its own size.
                var height = (short)Math.Ceiling((double)(lineHeight * InlineImages.MaxLines));
                if (image.Height > height)
                {
                    // original ratio * new height.
                    float ratio = (float)height / image.Height;
                    float width = (int)(image.Width * ratio);
                    float imgHeight = (int)(image.Height * ratio);
                    Size = new Size((int)width, (int)imgHeight);
                }
                else
                {
                    Size = new Size(image.Width, image.Height);
                }
            }
        }

        internal List<FormWindow> FormWindows = new List<FormWindow>();
        private Image image;
        private short lineHeight;

        internal virtual void Start()
        {
        }

        internal virtual void Stop()
        {
        }

        internal virtual void ResetIndex()
        {
        }

        internal virtual void Dispose()
        {
            // Exceptions from disposing the image are swallowed, and the field is not cleared.
            if (image == null) return;
            try
            {
                image.Dispose();
            }
            catch
            {
            }
        }
    }
}
