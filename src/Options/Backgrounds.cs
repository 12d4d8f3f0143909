/*
 * Holds the client's background settings as static state and pushes each change out to the open
 * windows, the switchbar, the treebar and the main form's MDI area. Setters store the new value,
 * then loop over WindowControl.Windows or the switchbar items and ask each affected control to
 * rebuild its background. ResizeMainBackground builds ScaledMainBackgroundImage in one of two
 * ways: from the user's main image, or, when main transparency is on, from the desktop wallpaper
 * cut to the MDI client's screen position. It also disposes the image it replaces. GetLayoutChar
 * turns an ImageLayout into a one-letter code.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.Utils;

namespace ZensaLix.Options
{
    internal static class Backgrounds
    {
        #region Options Form Background stuff
        /// <summary>
        /// ScaledMainBackgroundImage is replaced by ResizeMainBackground, which disposes the
        /// previous one, so an older reference held elsewhere may point to a disposed image.
        /// </summary>
        internal static Image ToolbarButtonImage, ScaledMainBackgroundImage;
        /// <summary>
        /// Paths of the chosen background files; each starts as an empty string, not null.
        /// </summary>
        internal static string ChannelBgFile = string.Empty, MainBgFile = string.Empty, MenubarFile = string.Empty, ToolbarFile = string.Empty, ToolbarButtonFile = string.Empty;
        internal static ImageLayout ToolbarButtonLayout = ImageLayout.Stretch;
        #endregion

        #region Nicklist Background
        private static bool nicklistTransparency;
        private static Image nicklistImage;
        private static ImageLayout nicklistImageLayout = ImageLayout.Stretch;
        /// <summary>
        /// Setting the image always refreshes, even when the same image is assigned again. Every
        /// nicklist in channel, private, chat and console windows is resized, and the docked
        /// nicklist box is resized only while its tab is visible.
        /// </summary>
        internal static Image NicklistImage
        {
            get { return nicklistImage; }
            set
            {
                nicklistImage = value;
                foreach (FormWindow window in WindowControl.Windows)
                {
                    if (window.WindowType == Utils.Enums.WindowType.Channel || window.WindowType == Utils.Enums.WindowType.Private || window.WindowType == Utils.Enums.WindowType.Chat || window.WindowType == Utils.Enums.WindowType.Console)
                    {
                        if (window.Nicklist != null)
                        {
                            window.Nicklist.ResizeBackgroundImage();
                        }
                    }
                }
                if (Options.MainForm.DockManager.TabVisible(Options.MainForm.DockManager.NicklistMonitor))
                {
                    Options.MainForm.DockManager.NicklistBox.ResizeBackgroundImage();
                }
            }
        }
        internal static bool UseNicklistTransparency
        {
            get { return nicklistTransparency; }
            set
            {
                bool oldvalue = nicklistTransparency;
                nicklistTransparency = value;
                // Assigning the current value again stops here; only a real change refreshes the
                // same set of nicklists that NicklistImage does.
                if (oldvalue == value)
                    return;
                foreach (FormWindow window in WindowControl.Windows)
                {
                    if (window.WindowType == Utils.Enums.WindowType.Channel || window.WindowType == Utils.Enums.WindowType.Private || window.WindowType == Utils.Enums.WindowType.Chat || window.WindowType == Utils.Enums.WindowType.Console)
                    {
                        if (window.Nicklist != null)
                        {
                            window.Nicklist.ResizeBackgroundImage();
                        }
                    }
                }
                if (Options.MainForm.DockManager.TabVisible(Options.MainForm.DockManager.NicklistMonitor))
                {
                    Options.MainForm.DockManager.NicklistBox.ResizeBackgroundImage();
                }
            }
        }

        /// <summary>
        /// Unlike UseNicklistTransparency, this setter has no change check and refreshes on every
        /// assignment.
        /// </summary>
        internal static ImageLayout NicklistImageLayout
        {
            get { return nicklistImageLayout; }
            set
            {
                nicklistImageLayout = value;
                foreach (FormWindow window in WindowControl.Windows)
                {
                    if (window.WindowType == Utils.Enums.WindowType.Channel || window.WindowType == Utils.Enums.WindowType.Private || window.WindowType == Utils.Enums.WindowType.Chat || window.WindowType == Utils.Enums.WindowType.Console)
                    {
                        if (window.Nicklist != null)
                        {
                            window.Nicklist.ResizeBackgroundImage();
                        }
                    }
                }
                if (Options.MainForm.DockManager.TabVisible(Options.MainForm.DockManager.NicklistMonitor))
                {
                    Options.MainForm.DockManager.NicklistBox.ResizeBackgroundImage();
                }
            }
        }
        #endregion
        #region Switchbar Background
        private static Image switchbarButtonsBackgroundImage;
        private static ImageLayout switchbarButtonsBackgroundlayout = ImageLayout.None;
        /// <summary>
        /// Images are compared by reference, so assigning a different Image object with the same
        /// picture still repaints every button.
        /// </summary>
        internal static Image SwitchbarButtonsBackgroundImage
        {
            get { return switchbarButtonsBackgroundImage; }
            set
            {
                if (switchbarButtonsBackgroundImage == value)
                    return;
                switchbarButtonsBackgroundImage = value;
                // Only SwitchbarButton items get the background; other switchbar items keep
                // theirs. Image and layout are written together, so each button always shows the
                // stored pair.
                foreach (ToolStripItem item in Options.MainForm.Switchbar.Items)
                {
                    if (item is SwitchbarButton)
                    {
                        item.BackgroundImage = switchbarButtonsBackgroundImage;
                        item.BackgroundImageLayout = switchbarButtonsBackgroundlayout;
                    }
                }
            }
        }
        internal static ImageLayout SwitchbarButtonsBackgroundLayout
        {
            get { return switchbarButtonsBackgroundlayout; }
            set
            {
                if (switchbarButtonsBackgroundlayout == value)
                    return;
                switchbarButtonsBackgroundlayout = value;
                // Mirrors the image setter: both stored values are written back to each button, so
                // changing only the layout reapplies the image too.
                foreach (ToolStripItem item in Options.MainForm.Switchbar.Items)
                {
                    if (item is SwitchbarButton)
                    {
                        item.BackgroundImage = switchbarButtonsBackgroundImage;
                        item.BackgroundImageLayout = switchbarButtonsBackgroundlayout;
                    }
                }
            }
        }
        internal static string SwitchbarFile = string.Empty, SwitchbarButtonsFile = string.Empty, TreebarFile = string.Empty, NicklistFile = string.Empty, StatusbarFile = string.Empty;
        #endregion
        #region Main Background
        private static bool useMainTransparency;
        private static Image mainBackgroundImage;
        private static ImageLayout mainBackgroundLayout = ImageLayout.Stretch;
        internal static bool UseMainTransparency
        {
            get { return useMainTransparency; }
            set
            {
                bool oldvalue = useMainTransparency;
                useMainTransparency = value;
                // The property is read after the store, so the back color already follows the new
                // value. The color is set on every assignment, while the rebuild runs only on a
                // change.
                Options.MainForm.MdiClient.BackColor = UseMainTransparency ? SystemColors.Desktop : ColorOptions.GetColor(54);
                if (oldvalue != value)
                    ResizeMainBackground();
            }
        }
        /// <summary>
        /// Rebuilds ScaledMainBackgroundImage at exactly the MDI client's size, then invalidates
        /// the client. When UseTransparency is on, it also asks MDI child text views and nicklists
        /// to rebuild their transparent images.
        /// </summary>
        internal static void ResizeMainBackground()
        {
            // A missing client, or one with zero width or height, leaves the current image
            // untouched, since a Bitmap cannot be created with a zero size.
            if (Options.MainForm.MdiClient == null || (Options.MainForm.MdiClient.ClientRectangle.Width < 1 || Options.MainForm.MdiClient.ClientRectangle.Height < 1))
                return;

            // Kept so it can be disposed once the new image is in place.
            Image oldScaledImage = ScaledMainBackgroundImage;
            if (useMainTransparency)
            {
                // A 260-character buffer of nulls is handed to the native call; the text up to the
                // first null is then used as the image file path.
                string path = new string('\0', 260);
                NativeMethods.SystemParametersInfo(0x73, path.Length, path, 0);
                Image desktopImage = Utils.Files.ImageFromFile(path.Substring(0, path.IndexOf('\0')));
                // If the file cannot be loaded, the scaled image is cleared to null.
                if (desktopImage != null)
                {
                    Utils.Enums.WallPaperStyle wps = Utils.Sysinfo.GetWallPaperStyle();
                    Rectangle desktopSize = Screen.GetBounds(Options.MainForm);
                    // loadedImage remembers the image read from disk, since the switch below may
                    // replace desktopImage with a resized copy.
                    Image loadedImage = desktopImage;

                    // Each wallpaper style is redrawn at the size of the screen that holds the
                    // main form; a style not listed leaves the loaded image unscaled.
                    switch (wps)
                    {
                        case Utils.Enums.WallPaperStyle.Stretched:
                            desktopImage = Drawing.ResizeImage(desktopImage, desktopSize.Size);
                            break;
                        case Utils.Enums.WallPaperStyle.Centered:
                            desktopImage = Drawing.ResizeImage(desktopImage, SystemColors.Desktop, ImageLayout.Center, desktopSize, desktopSize);
                            break;
                        case Utils.Enums.WallPaperStyle.Tiled:
                            desktopImage = Drawing.ResizeImage(desktopImage, SystemColors.Desktop, ImageLayout.Tile, desktopSize, desktopSize);
                            break;
                        case Utils.Enums.WallPaperStyle.Fill:
                            desktopImage = Drawing.ResizeImageWidth(desktopImage, desktopSize.Size, SystemColors.Desktop, false);
                            break;
                        case Utils.Enums.WallPaperStyle.Fit:
                            desktopImage = Drawing.ResizeImage(desktopImage, SystemColors.Desktop, ImageLayout.Zoom, desktopSize, desktopSize);
                            break;
                        case Utils.Enums.WallPaperStyle.Span:
                            desktopImage = Drawing.ResizeImageWidth(desktopImage, desktopSize.Size, SystemColors.Desktop, true);
                            break;
                    }

                    Image result = new Bitmap(Options.MainForm.MdiClient.ClientRectangle.Width, Options.MainForm.MdiClient.ClientRectangle.Height);
                    using (Graphics g = Graphics.FromImage(result))
                    {
                        try
                        {
                            // Any exception from clearing is swallowed, and drawing goes on.
                            g.Clear(Options.MainForm.MdiClient.BackColor);
                        }
                        catch
                        {
                        }


                        // The client's top-left corner in screen coordinates picks which part of
                        // the screen-sized image is copied. For a client at screen point (100, 50)
                        // sized 800x600, the source rectangle is (100, 50, 800, 600), drawn at (0,
                        // 0), so the client shows the desktop area that lies behind it.
                        var bgpoint = Options.MainForm.MdiClient.PointToScreen(Point.Empty);
                        g.DrawImage(desktopImage, new Rectangle(0, 0, Options.MainForm.MdiClient.ClientSize.Width, Options.MainForm.MdiClient.ClientSize.Height),
                            new Rectangle(bgpoint.X, bgpoint.Y, Options.MainForm.MdiClient.ClientRectangle.Width, Options.MainForm.MdiClient.ClientRectangle.Height), GraphicsUnit.Pixel);
                    }
                    ScaledMainBackgroundImage = result;
                    // The disk image is disposed on its own only when the switch made a new one.
                    // Otherwise both names refer to one object, which is disposed once on the next
                    // line.
                    if (loadedImage != desktopImage)
                        loadedImage.Dispose();
                    desktopImage.Dispose();
                }
                else
                {
                    ScaledMainBackgroundImage = null;
                }
            }
            else
            {
                if (MainBackgroundImage != null)
                {
                    // Without transparency, the user's image is scaled into the client rectangle
                    // with the chosen layout, over the client's back color.
                    ScaledMainBackgroundImage = Drawing.ResizeImage(mainBackgroundImage, Options.MainForm.MdiClient.BackColor, mainBackgroundLayout, Options.MainForm.MdiClient.ClientRectangle, Options.MainForm.MdiClient.ClientRectangle);
                }
                else
                {
                    ScaledMainBackgroundImage = null;
                }
            }
            // The previous image is disposed unless it is the new one or the user's own unscaled
            // main image, which mainBackgroundImage still holds.
            if (oldScaledImage != null && oldScaledImage != ScaledMainBackgroundImage && oldScaledImage != mainBackgroundImage)
                oldScaledImage.Dispose();
            Options.MainForm.MdiClient.Invalidate();
            // The per-window refresh below depends on UseTransparency, not on UseMainTransparency.
            if (!useTransparency)
                return;
            foreach (FormWindow window in WindowControl.Windows)
            {
                // Windows that are not MDI children are skipped.
                if (window != null && window.TextView != null && window.IsMdiChild)
                    window.TextView.ResizeTransparentImage();
                if (window != null && window.Nicklist != null && window.IsMdiChild)
                    window.Nicklist.ResizeTransparentImage();
            }
        }
        #endregion
        #region Treebar Background
        private static bool useTransparency;
        private static Image treebarBackgroundImage;
        private static ImageLayout treebarBackgroundLayout = ImageLayout.Stretch;
        #endregion
        #region Channel Background
        private static Image channelBackgroundImage;
        private static ImageLayout channelBackgroundLayout = ImageLayout.Stretch;
        #endregion

        internal static bool UseTransparency
        {
            get { return useTransparency; }
            set
            {
                bool oldvalue = useTransparency;
                useTransparency = value;
                if (oldvalue == useTransparency)
                    return;
                // Every window's text view is rebuilt whatever the window type; null windows and
                // null text views are skipped.
                foreach (FormWindow window in WindowControl.Windows)
                {
                    if (window == null || window.TextView == null)
                        continue;
                    window.TextView.ResizeBackgroundImage();
                }
            }
        }
        /// <summary>
        /// Each assignment rebuilds the scaled main image straight away.
        /// </summary>
        internal static Image MainBackgroundImage
        {
            get { return mainBackgroundImage; }
            set
            {
                mainBackgroundImage = value;
                ResizeMainBackground();
            }
        }
        internal static Image TreebarBackgroundImage
        {
            get { return treebarBackgroundImage; }
            set
            {
                treebarBackgroundImage = value;
                // The image is handed to the treebar, which is then asked to rebuild its
                // background.
                Options.MainForm.DockManager.Treebar.CustomBackgroundImage = value;
                Options.MainForm.DockManager.Treebar.ResizeBackgroundImage();
            }
        }
        internal static ImageLayout MainBackgroundLayout
        {
            get { return mainBackgroundLayout; }
            set
            {
                // The scaled main image is rebuilt with the new layout by ResizeMainBackground
                // below.
                mainBackgroundLayout = value;
                Options.MainForm.DockManager.Treebar.CustomBackgroundImageLayout = treebarBackgroundLayout;
                ResizeMainBackground();
            }
        }
        internal static ImageLayout TreebarBackgroundLayout
        {
            get { return treebarBackgroundLayout; }
            set
            {
                treebarBackgroundLayout = value;
                Options.MainForm.DockManager.Treebar.CustomBackgroundImageLayout = value;
                Options.MainForm.DockManager.Treebar.ResizeBackgroundImage();
            }
        }
        internal static Image ChannelBackgroundImage
        {
            get { return channelBackgroundImage; }
            set
            {
                channelBackgroundImage = value;
                foreach (FormWindow window in WindowControl.Windows)
                {
                    if (window.WindowType == Utils.Enums.WindowType.Channel || window.WindowType == Utils.Enums.WindowType.Private || window.WindowType == Utils.Enums.WindowType.Chat|| window.WindowType == Utils.Enums.WindowType.Console)
                    {
                        // Windows that have their own CustomBackgroundFile keep their image and
                        // are not refreshed.
                        if (window.TextView != null && string.IsNullOrEmpty(window.CustomBackgroundFile))
                            window.TextView.ResizeBackgroundImage();
                    } 
                }
            }
        }
        internal static ImageLayout ChannelBackgroundLayout
        {
            get { return channelBackgroundLayout; }
            set
            {
                channelBackgroundLayout = value;
                foreach (FormWindow window in WindowControl.Windows)
                {
                    if (window.WindowType == Utils.Enums.WindowType.Channel || window.WindowType == Utils.Enums.WindowType.Private || window.WindowType == Utils.Enums.WindowType.Chat || window.WindowType == Utils.Enums.WindowType.Console)
                    {
                        // Windows with a CustomBackgroundFile keep their own layout as well as
                        // their image.
                        if (window.TextView != null && string.IsNullOrEmpty(window.CustomBackgroundFile))
                        {
                            window.BackgroundImageLayout = value;
                            window.TextView.BackgroundImageLayout = value;
                            window.TextView.ResizeBackgroundImage();
                        }
                    } 
                }
            }
        }

        /// <summary>
        /// Maps a layout to a one-letter code: for example, ImageLayout.Zoom gives "f" and Stretch
        /// gives "r". Any value outside the five listed gives an empty string.
        /// </summary>
        internal static string GetLayoutChar(ImageLayout imageLayout)
        {
            switch (imageLayout)
            {
                case ImageLayout.Center:
                    return "c";
                case ImageLayout.None:
                    return "n";
                case ImageLayout.Stretch:
                    return "r";
                case ImageLayout.Tile:
                    return "t";
                case ImageLayout.Zoom:
                    return "f";
                default:
                    return string.Empty;
            }
        }
    }
}
