using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Windows.Forms;

namespace ZensaLix.Utils
{
    /// <summary>
    /// Picture and colour helpers: resizing backgrounds and icons, drawing with transparency,
    /// recolouring and the brightness checks of nick colours.
    /// </summary>
    internal static class Drawing
    {
        /// <summary>
        /// The layout named in the settings ("none", "tile", "center", "stretch", "zoom"), Tile
        /// for anything else.
        /// </summary>
        internal static ImageLayout GetImageLayout(string name)
        {
            ImageLayout layout;
            return Enum.TryParse(name, true, out layout) ? layout : ImageLayout.Tile;
        }

        /// <summary>
        /// A colour given as "#RRGGBB", "R,G,B", an mIRC colour number (0-98) or a packed $rgb
        /// value (red in the low byte).
        /// </summary>
        internal static Color ExtractColor(string text)
        {
            text = (text ?? string.Empty).Trim();
            if (text.StartsWith("#", StringComparison.Ordinal) && text.Length == 7 && text.Substring(1).IsHex())
            {
                return Color.FromArgb(int.Parse(text.Substring(1, 2), NumberStyles.HexNumber),
                    int.Parse(text.Substring(3, 2), NumberStyles.HexNumber), int.Parse(text.Substring(5, 2), NumberStyles.HexNumber));
            }
            var parts = text.Split(',');
            if (parts.Length == 3)
            {
                return Color.FromArgb(Num.Between(Num.ToInt(parts[0], 0), 0, 255), Num.Between(Num.ToInt(parts[1], 0), 0, 255),
                    Num.Between(Num.ToInt(parts[2], 0), 0, 255));
            }
            var number = Num.ToLong(text, 0);
            var palette = IRC.Client.Messages.OrgMessageColors;
            if (number >= 0 && number < 99 && number < palette.Count)
            {
                return palette[(int)number];
            }
            return Color.FromArgb((int)(number & 0xFF), (int)((number >> 8) & 0xFF), (int)((number >> 16) & 0xFF));
        }

        /// <summary>
        /// How bright a colour looks, 0 (black) to 255 (white), weighting the channels as the eye
        /// does.
        /// </summary>
        internal static int PerceivedBrightness(this Color color)
        {
            return (int)Math.Sqrt(color.R * color.R * .241 + color.G * color.G * .691 + color.B * color.B * .068);
        }

        /// <summary>
        /// The opposite colour (each channel 255 minus its value).
        /// </summary>
        internal static Color ReverseColor(this Color color)
        {
            return Color.FromArgb(color.A, 255 - color.R, 255 - color.G, 255 - color.B);
        }

        /// <summary>
        /// A copy of the bitmap with every pixel of colour from (alpha ignored) painted in to,
        /// keeping each pixel's own alpha.
        /// </summary>
        internal static Bitmap ReplaceColor(this Bitmap bitmap, Color from, Color to)
        {
            if (bitmap == null) return null;
            var result = new Bitmap(bitmap);
            for (var y = 0; y < result.Height; y++)
            {
                for (var x = 0; x < result.Width; x++)
                {
                    var pixel = result.GetPixel(x, y);
                    if (pixel.R == from.R && pixel.G == from.G && pixel.B == from.B)
                    {
                        result.SetPixel(x, y, Color.FromArgb(pixel.A, to.R, to.G, to.B));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Puts a Graphics back to plain drawing: no transform or clip, default quality.
        /// </summary>
        internal static void ResetGraphics(Graphics graphics)
        {
            graphics.ResetTransform();
            graphics.ResetClip();
            graphics.SmoothingMode = SmoothingMode.Default;
            graphics.InterpolationMode = InterpolationMode.Default;
            graphics.PixelOffsetMode = PixelOffsetMode.Default;
            graphics.CompositingQuality = CompositingQuality.Default;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
        }

        /// <summary>
        /// Draws the source part of image into dest with the given opacity (0 to 1).
        /// </summary>
        internal static void DrawAlpha(Graphics graphics, Image image, Rectangle dest, Rectangle source, float alpha)
        {
            var matrix = new ColorMatrix { Matrix33 = alpha };
            using (var attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                graphics.DrawImage(image, dest, source.X, source.Y, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
            }
        }

        /// <summary>
        /// The icon picture (srcWidth x srcHeight) drawn at width x height.
        /// </summary>
        internal static Image ResizeIcon(Image icon, int width, int height, int srcWidth, int srcHeight,
            InterpolationMode mode = InterpolationMode.HighQualityBicubic)
        {
            var result = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.InterpolationMode = mode;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.DrawImage(icon, new Rectangle(0, 0, width, height), 0, 0, srcWidth, srcHeight, GraphicsUnit.Pixel);
            }
            return result;
        }

        /// <summary>
        /// The image stretched to width x height.
        /// </summary>
        internal static Image ResizeImage(Image image, int width, int height)
        {
            return ResizeImage(image, new Size(width, height));
        }

        /// <summary>
        /// The image stretched to size.
        /// </summary>
        internal static Image ResizeImage(Image image, Size size)
        {
            var result = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(image, 0, 0, result.Width, result.Height);
            }
            return result;
        }

        /// <summary>
        /// The image laid out (center, tile, zoom...) over a background colour in a picture of
        /// bounds' size, as a control with that background layout shows it in dest. No image (a
        /// theme without one) gives the background colour alone.
        /// </summary>
        internal static Image ResizeImage(Image image, Color backColor, ImageLayout layout, Rectangle dest, Rectangle bounds)
        {
            var result = new Bitmap(Math.Max(1, bounds.Width), Math.Max(1, bounds.Height));
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.Clear(backColor);
                if (image == null) return result;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                var area = new Rectangle(dest.X - bounds.X, dest.Y - bounds.Y, dest.Width, dest.Height);
                switch (layout)
                {
                    case ImageLayout.Tile:
                        using (var brush = new TextureBrush(image, WrapMode.Tile))
                        {
                            graphics.FillRectangle(brush, area);
                        }
                        break;
                    case ImageLayout.Center:
                        graphics.DrawImage(image, area.X + (area.Width - image.Width) / 2, area.Y + (area.Height - image.Height) / 2, image.Width, image.Height);
                        break;
                    case ImageLayout.Stretch:
                        graphics.DrawImage(image, area);
                        break;
                    case ImageLayout.Zoom:
                        var ratio = Math.Min((float)area.Width / image.Width, (float)area.Height / image.Height);
                        var width = (int)(image.Width * ratio);
                        var height = (int)(image.Height * ratio);
                        graphics.DrawImage(image, area.X + (area.Width - width) / 2, area.Y + (area.Height - height) / 2, width, height);
                        break;
                    default:
                        graphics.DrawImage(image, area.X, area.Y, image.Width, image.Height);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// The image scaled to fill size, keeping its proportions: the part that does not fit is
        /// cut off evenly on both sides. With span the width decides the scale and the picture is
        /// centred vertically.
        /// </summary>
        internal static Image ResizeImageWidth(Image image, Size size, Color backColor, bool span)
        {
            var ratio = span
                ? (float)size.Width / image.Width
                : Math.Max((float)size.Width / image.Width, (float)size.Height / image.Height);
            var width = (int)(image.Width * ratio);
            var height = (int)(image.Height * ratio);
            var result = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.Clear(backColor);
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(image, (size.Width - width) / 2, (size.Height - height) / 2, width, height);
            }
            return result;
        }

        /// <summary>
        /// The image scaled to the given height, keeping its proportions; the same image when it
        /// already has it.
        /// </summary>
        internal static Image ResizeImageHeight(this Image image, int height)
        {
            if (image == null || height <= 0 || image.Height == height) return image;
            var width = Math.Max(1, (int)Math.Round(image.Width * (double)height / image.Height));
            return ResizeImage(image, new Size(width, height));
        }
    }
}
