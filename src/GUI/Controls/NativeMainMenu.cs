/*
 * A ToolStrip renderer that draws menus, menu bars, separators, check marks, borders and overflow
 * chevrons with the Windows visual-style Menu and Rebar classes, and uses flat ThemeColors fills
 * when dark mode is on. Each override first calls EnsureRenderer, which checks support and creates
 * the single shared VisualStyleRenderer on first use. The override must then call SetParameters
 * for the exact class, part and state before drawing, because the renderer starts with an
 * unrelated placeholder element. When desktop composition is off, a classic path recolors item
 * text and arrows itself, and the theme given to the constructor adds a prefix to the class names.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using ZensaLix.Options;
using ZensaLix.IRC.Scripting;

namespace ZensaLix.GUI.Controls
{
    internal sealed class NativeMainMenu : ToolStripSystemRenderer
    {
        /// <summary>
        /// Values passed as the margin property id to GetThemeMargins.
        /// </summary>
        private enum MarginTypes
        {
            Sizing = 3601
        }

        /// <summary>
        /// Numbered states of the bar item part; GetItemState returns these values as plain ints.
        /// </summary>
        private enum MenuBarItemStates
        {
            Normal = 1,
            Hover,
            Pushed,
            Disabled,
            DisabledHover,
            DisabledPushed
        }

        private enum MenuPopupCheckBackgroundStates
        {
            Disabled = 1,
            Normal
        }

        private enum MenuPopupCheckStates
        {
            CheckmarkNormal = 1,
            CheckmarkDisabled
        }

        private enum MenuPopupItemStates
        {
            Normal = 1,
            Hover,
            Disabled,
            DisabledHover
        }

        /// <summary>
        /// Part ids of the Menu class. The code passes them as literals, so 8 is BarItem, 10
        /// PopupBorders, 13 PopupGutter, 14 PopupItem and 15 PopupSeparator.
        /// </summary>
        private enum MenuParts
        {
            BarItem = 8,
            PopupBorders = 10,
            PopupCheck,
            PopupCheckBackground,
            PopupGutter,
            PopupItem,
            PopupSeparator
        }

        [DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled")]
        public static extern IntPtr DwmIsCompositionEnabled(out bool pfEnabled);

        /// <summary>
        /// Read once per renderer instance, so a change in composition affects only renderers
        /// created afterwards.
        /// </summary>
        private readonly bool isClassic = IsClassic();

        /// <summary>
        /// One shared renderer, created on first use, whose class, part and state are overwritten
        /// by every SetParameters call, so each draw must set its parameters first.
        /// </summary>
        private VisualStyleRenderer? renderer;

        private ToolbarTheme Theme { get; set; }

        private string MenuClass => SubclassPrefix + "Menu";

        private string RebarClass => SubclassPrefix + "Rebar";

        /// <summary>
        /// The prefix picks a themed variant of a class. MediaToolbar gives "Media::Menu" and
        /// "Media::Rebar", while any other theme gives plain "Menu" and "Rebar".
        /// </summary>
        private string SubclassPrefix
        {
            get
            {
                return Theme switch
                {
                    ToolbarTheme.MediaToolbar => "Media::",
                    ToolbarTheme.CommunicationsToolbar => "Communications::",
                    ToolbarTheme.BrowserTabBar => "BrowserTabBar::",
                    ToolbarTheme.HelpBar => "Help::",
                    _ => string.Empty
                };
            }
        }

        public NativeMainMenu(ToolbarTheme theme)
        {
            Theme = theme;
        }

        protected override void Initialize(ToolStrip toolStrip)
        {
            // Strips hosted in a panel become transparent, but the dark-mode check after it wins,
            // so in dark mode every strip gets the Control color.
            if (toolStrip.Parent is CustomToolStripPanel || toolStrip.Parent is ToolStripPanel)
                toolStrip.BackColor = Color.Transparent;
            if (ThemeColors.DarkModeEnabled)
                toolStrip.BackColor = ThemeColors.Control;
            base.Initialize(toolStrip);
        }

        protected override void InitializePanel(ToolStripPanel toolStripPanel)
        {
            // Each child strip goes through the same Initialize, so it gets the transparency and
            // dark-mode colors before the panel itself is initialized.
            for (var i = 0; i < toolStripPanel.Controls.Count; i++)
            {
                if (toolStripPanel.Controls[i] is ToolStrip toolStrip) Initialize(toolStrip);
            }
            base.InitializePanel(toolStripPanel);
        }

        protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
        {
            // The arrow takes the themed text color of the popup item or bar item part for the
            // item's current state. In classic mode that color is then replaced by highlight text
            // for a selected item, or by the item's own foreground color.
            if (EnsureRenderer(MenuClass, e.Item.IsOnDropDown ? 14 : 8, GetItemState(e.Item)))
            {
                e.ArrowColor = GetItemTextColor(e.Item);
            }

            if (isClassic)
            {
                if (e.Item.Selected)
                {
                    e.ArrowColor = ThemeColors.HighlightText;
                }
                else
                {
                    e.ArrowColor = e.Item.ForeColor;
                }
            }
            base.OnRenderArrow(e);
        }

        protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
        {
            // Part 13 is the popup gutter. When it is defined and the strip is a drop-down, only
            // the gutter is drawn and base is skipped; for a supported strip that is not a
            // drop-down, nothing is drawn.
            if (EnsureRenderer(MenuClass, 13, 0))
            {
                if (e != null && e.ToolStrip.IsDropDown)
                {
                    renderer.SetParameters(MenuClass, 13, 0);
                    var padding = GetThemeMargins(e.Graphics, MarginTypes.Sizing);
                    // num is the horizontal space left over after the display rectangle, the theme
                    // sizing margins, one pixel and the margin's own width. For example, a
                    // 200-wide strip with a 170-wide display rectangle, 2-pixel margins and a
                    // 24-wide margin gives 200 - 170 - 2 - 2 - 1 - 24 = 1.
                    var num = e.ToolStrip.Width - e.ToolStrip.DisplayRectangle.Width - padding.Left - padding.Right -
                              1 - e.AffectedBounds.Width;
                    var affectedBounds = e.AffectedBounds;
                    // The gutter is inset 2 pixels at the top and bottom, so it is 4 pixels
                    // shorter than the margin.
                    affectedBounds.Y += 2;
                    affectedBounds.Height -= 4;
                    var width = renderer.GetPartSize(e.Graphics, ThemeSizeType.True).Width;
                    if (e.ToolStrip.RightToLeft == RightToLeft.Yes)
                    {
                        affectedBounds = new Rectangle(affectedBounds.X - num, affectedBounds.Y, width,
                            affectedBounds.Height);
                        affectedBounds.X += width;
                    }
                    else
                    {
                        // In left-to-right layout the gutter's right edge sits at the margin width
                        // plus num; continuing the example with a 3-pixel gutter, X = 24 + 1 - 3 =
                        // 22. In right-to-left layout it starts num pixels left of the margin and
                        // is then shifted right by its own width.
                        affectedBounds = new Rectangle(affectedBounds.Width + num - width, affectedBounds.Y, width,
                            affectedBounds.Height);
                    }
                    renderer.DrawBackground(e.Graphics, affectedBounds);
                    return;
                }
            }
            else
            {
                base.OnRenderImageMargin(e);
            }
        }

        protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
        {
            // In dark mode the check mark is two fixed line segments, (7,15)-(11,18) and
            // (11,18)-(18,10), in item coordinates, drawn with no background square.
            if (ThemeColors.DarkModeEnabled)
            {
                e.Graphics.DrawLine(new Pen(ThemeColors.ControlText, 1.0f), 7, 15, 11, 18);
                e.Graphics.DrawLine(new Pen(ThemeColors.ControlText, 1.0f), 11, 18, 18, 10);
                return;
            }
            // Part 12 is PopupCheckBackground; state 2 is Normal and 1 is Disabled.
            if (EnsureRenderer(MenuClass,
                12, e.Item.Enabled ? 2 : 1))
            {
                var backgroundRectangle = GetBackgroundRectangle(e.Item);
                // The background is made square, with its width set to the item's height.
                backgroundRectangle.Width = backgroundRectangle.Height;
                if (e.Item.RightToLeft == RightToLeft.Yes)
                {
                    // For right-to-left items it is mirrored across the client width: the new X is
                    // the client width minus X minus the width.
                    backgroundRectangle = new Rectangle(e.ToolStrip.ClientSize.Width - backgroundRectangle.X -
                                                        backgroundRectangle.Width, backgroundRectangle.Y,
                        backgroundRectangle.Width, backgroundRectangle.Height);
                }
                renderer.SetParameters(MenuClass, 12,
                    e.Item.Enabled ? 2 : 1);
                renderer.DrawBackground(e.Graphics, backgroundRectangle);
                var imageRectangle = e.ImageRectangle;
                if (e.ToolStrip.RightToLeft != RightToLeft.Yes)
                {
                    // The check image is placed at half of the background's right and bottom
                    // edges, minus half its own size, plus 2 pixels across. With a background at X
                    // 2 and 22 wide, and a 16-pixel image, X = 24/2 - 8 + 2 = 6.
                    imageRectangle.X = (backgroundRectangle.X + backgroundRectangle.Width) / 2 -
                                       imageRectangle.Width / 2 + 2;
                    imageRectangle.Y = (backgroundRectangle.Y + backgroundRectangle.Height) / 2 -
                                       imageRectangle.Height / 2;
                }
                // Part 11 is PopupCheck. Here state 1 is CheckmarkNormal and 2 is
                // CheckmarkDisabled, the reverse of the background states.
                renderer.SetParameters(MenuClass, 11,
                    e.Item.Enabled ? 1 : 2);
                renderer.DrawBackground(e.Graphics, imageRectangle);
                return;
            }
            base.OnRenderItemCheck(e);
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs? e)
        {
            // Classic mode draws the text itself and never calls base, so the color rules below
            // are the only ones it applies.
            if (isClassic)
            {
                // A selected item uses highlight text. An unselected top-level item on the Menubar
                // uses the main form menubar's foreground color, and any other item uses its own.
                if (e.Item.Selected)
                {
                    e.TextColor = ThemeColors.HighlightText;
                }
                else if (e.Item.OwnerItem == null && e.Item.Owner is Menubar)
                {
                    e.TextColor = Options.Options.MainForm.Menubar.ForeColor;
                }
                else
                {
                    e.TextColor = e.Item.ForeColor;
                }
                var color = e.TextColor;
                var textFont = e.TextFont;
                var text = e.Text;
                var textRectangle = e.TextRectangle;
                var textFormat = e.TextFormat;
                // A disabled item always uses GrayText, whatever color was chosen above.
                color = e.Item.Enabled ? color : ThemeColors.GrayText;
                // Vertical text is drawn across into a bitmap with its width and height swapped,
                // then rotated into place. A 16x60 text rectangle uses a 60x16 bitmap, turned 90
                // degrees for Vertical90 and 270 otherwise. An empty rectangle skips this, since a
                // zero-sized Bitmap cannot be created.
                if (e.TextDirection != ToolStripTextDirection.Horizontal && textRectangle.Width > 0 &&
                    textRectangle.Height > 0)
                {
                    var size = FlipSize(textRectangle.Size);
                    using (var bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppPArgb))
                    {
                        using (var graphics = Graphics.FromImage(bitmap))
                        {
                            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                            TextRenderer.DrawText(graphics, text, textFont, new Rectangle(Point.Empty, size),
                                color, textFormat);
                            bitmap.RotateFlip(e.TextDirection == ToolStripTextDirection.Vertical90
                                ? RotateFlipType.Rotate90FlipNone
                                : RotateFlipType.Rotate270FlipNone);
                            e.Graphics.DrawImage(bitmap, textRectangle);
                        }
                    }
                }
                else
                {
                    TextRenderer.DrawText(e.Graphics, text, textFont, textRectangle, color, textFormat);
                }
            }
            else
            {
                // On the themed path the text color comes from the visual style when the part is
                // defined, and top-level Menubar items still take the menubar foreground before
                // base draws the text.
                if (EnsureRenderer(MenuClass, e.Item.IsOnDropDown ? 14 : 8,
                    GetItemState(e.Item)))
                {
                    e.TextColor = GetItemTextColor(e.Item);
                }
                if (e.Item.OwnerItem == null && e.Item.Owner is Menubar)
                {
                    e.TextColor = Options.Options.MainForm.Menubar.ForeColor;
                }
                base.OnRenderItemText(e);
            }

            // A disabled top-level script menu item gets a 25-pixel arrow strip at its right edge,
            // or at the left edge in right-to-left layout. The strip spans the item's height from
            // Y 0 and is drawn through OnRenderArrow, so it follows the same color rules.
            if (e.Item is ScriptMenuItem scriptMenuItem && !scriptMenuItem.Enabled && scriptMenuItem.IsTopMenu3)
            {
                var bounds = scriptMenuItem.Bounds;
                bounds.Y = 0;
                var arrow = ArrowDirection.Right;
                if (e.ToolStrip.RightToLeft == RightToLeft.Yes)
                {
                    arrow = ArrowDirection.Left;
                    bounds.X = 0;
                    bounds.Width = 25;
                }
                else
                {
                    bounds.X = bounds.Right - 25;
                    bounds.Width = 25;
                }
                var e2 = new ToolStripArrowRenderEventArgs(e.Graphics, e.Item, bounds, e.TextColor, arrow);
                OnRenderArrow(e2);
            }
        }

        /// <summary>
        /// Returns the size with width and height swapped. Size is a struct, so the caller's own
        /// value is unchanged.
        /// </summary>
        public static Size FlipSize(Size size)
        {
            var width = size.Width;
            size.Width = size.Height;
            size.Height = width;
            return size;
        }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            // Themed drawing is used only outside dark mode. Otherwise a selected item gets a
            // Highlight fill, and any other item gets its back color, or Control in dark mode on
            // strips other than the Menubar.
            if (EnsureRenderer(MenuClass, 14, 8) && !ThemeColors.DarkModeEnabled)
            {
                var num = e.Item.IsOnDropDown ? 14 : 8;
                renderer.SetParameters(MenuClass, num,
                    GetItemState(e.Item));
                var backgroundRectangle = GetBackgroundRectangle(e.Item);
                renderer.DrawBackground(e.Graphics, backgroundRectangle, backgroundRectangle);
            }
            else
            {
                if (e.Item.Selected)
                {
                    var rect = new Rectangle(Point.Empty, e.Item.Size);
                    using (Brush brush = new SolidBrush(ThemeColors.Highlight))
                    {
                        e.Graphics.FillRectangle(brush, rect);
                        return;
                    }
                }

                var rect2 = new Rectangle(Point.Empty, e.Item.Size);
                using (Brush brush2 = new SolidBrush(ThemeColors.DarkModeEnabled && !(e.ToolStrip is Menubar)
                           ? ThemeColors.Control
                           : e.Item.BackColor))
                {
                    e.Graphics.FillRectangle(brush2, rect2);
                }
            }
        }

        protected override void OnRenderOverflowButtonBackground(ToolStripItemRenderEventArgs e)
        {
            // The chevron state is chosen from pressed first, then selected, then normal.
            var part = VisualStyleElement.Rebar.Chevron.Normal.State;
            if (e.Item.Pressed)
            {
                part = VisualStyleElement.Rebar.Chevron.Pressed.State;
            }
            else if (e.Item.Selected)
            {
                part = VisualStyleElement.Rebar.Chevron.Hot.State;
            }
            var text = RebarClass;
            // BrowserTabBar uses the plain Rebar class instead of "BrowserTabBar::Rebar".
            if (Theme == ToolbarTheme.BrowserTabBar)
            {
                text = "Rebar";
            }

            if (EnsureRenderer(text,
                VisualStyleElement.Rebar.Chevron.Normal.Part, part))
            {
                renderer.SetParameters(text,
                    VisualStyleElement.Rebar.Chevron.Normal.Part, part);
                renderer.DrawBackground(e.Graphics, new Rectangle(Point.Empty, e.Item.Size));
                return;
            }
            base.OnRenderOverflowButtonBackground(e);
        }

        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            if (ThemeColors.DarkModeEnabled)
            {
                // A dark separator is a full-width band of Control, then the same rectangle shrunk
                // by 2 pixels on every side and filled with the Separator color, so an item 6
                // pixels tall leaves a 2-pixel line.
                var rectangle = new Rectangle(e.ToolStrip.DisplayRectangle.Left, 0, e.ToolStrip.Width,
                    e.Item.Height);
                {
                    using (Brush brush = new SolidBrush(ThemeColors.Control))
                    {
                        e.Graphics.FillRectangle(brush, new Rectangle(0, rectangle.Y, rectangle.Width,
                            rectangle.Height));
                    }
                }
                {
                    using (Brush brush2 = new SolidBrush(ThemeColors.Separator))
                    {
                        rectangle.Inflate(-2, -2);
                        e.Graphics.FillRectangle(brush2, rectangle);
                        return;
                    }
                }
            }

            // Themed separators (part 15) apply only to drop-downs; separators on bars fall
            // through to base.
            if (e.ToolStrip.IsDropDown && EnsureRenderer(MenuClass,
                15, 0))
            {
                renderer.SetParameters(MenuClass, 15,
                    0);
                var rectangle3 = new Rectangle(e.ToolStrip.DisplayRectangle.Left, 0,
                    e.ToolStrip.DisplayRectangle.Width, e.Item.Height);
                renderer.DrawBackground(e.Graphics, rectangle3, rectangle3);
                return;
            }

            base.OnRenderSeparator(e);
        }

        protected override void OnRenderSplitButtonBackground(ToolStripItemRenderEventArgs e)
        {
            // Element -1 checks only visual-style support. The base background is drawn first,
            // then the drop-down arrow over the split button's arrow area.
            if (EnsureRenderer("Menu", -1, -1))
            {
                var toolStripSplitButton = (ToolStripSplitButton)e.Item;
                base.OnRenderSplitButtonBackground(e);
                OnRenderArrow(new ToolStripArrowRenderEventArgs(e.Graphics, toolStripSplitButton,
                    toolStripSplitButton.DropDownButtonBounds, Color.Red,
                    ArrowDirection.Down));
                return;
            }
            base.OnRenderSplitButtonBackground(e);
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            // Part 10 is the popup border; for a supported strip that is not a drop-down, nothing
            // is drawn.
            if (EnsureRenderer(MenuClass, 10, 0))
            {
                renderer.SetParameters(MenuClass, 10, 0);
                if (e.ToolStrip.IsDropDown)
                {
                    // Excluding the client rectangle shrunk by one pixel limits the theme draw to
                    // a 1-pixel outline. The original clip is restored before the dark-mode
                    // overdraw, which paints a 3-pixel Control frame and then a 1-pixel
                    // ControlLightLight edge.
                    var clip = e.Graphics.Clip;
                    var clientRectangle = e.ToolStrip.ClientRectangle;
                    clientRectangle.Inflate(-1, -1);
                    e.Graphics.ExcludeClip(clientRectangle);
                    renderer.DrawBackground(e.Graphics, e.ToolStrip.ClientRectangle, e.AffectedBounds);
                    e.Graphics.Clip = clip;
                    if (ThemeColors.DarkModeEnabled)
                    {
                        var rect = new Rectangle(0, 0, e.AffectedBounds.Width - 1, e.AffectedBounds.Height - 1);
                        using (var pen = new Pen(ThemeColors.Control, 3.0f))
                        {
                            e.Graphics.DrawRectangle(pen, rect);
                        }
                        rect = new Rectangle(0, 0, e.AffectedBounds.Width - 1, e.AffectedBounds.Height - 1);
                        using (var pen2 = new Pen(ThemeColors.ControlLightLight, 1.0f))
                        {
                            e.Graphics.DrawRectangle(pen2, rect);
                        }
                    }
                    return;
                }
            }
            else
            {
                base.OnRenderToolStripBorder(e);
            }
        }

        protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
        {
            base.OnRenderItemImage(e);
            // A Switchbar button gets a see-through white wash (alpha 150) over its image, sized
            // to the image and moved 1 pixel right while pressed. Other items keep only the base
            // image.
            if (!(e.Item is SwitchbarButton)) return;
            var imageRectangle = e.ImageRectangle;
            if (imageRectangle == Rectangle.Empty || e.Image == null) return;
            if (e.Item.Pressed) imageRectangle.X += 1;
            using (Brush brush = new SolidBrush(Color.FromArgb(150, 255, 255, 255)))
            {
                e.Graphics.FillRectangle(brush, imageRectangle.X, imageRectangle.Y,
                    e.Image.Width, e.Image.Height);
            }
        }

        /// <summary>
        /// Maps an item to a state value. Drop-down items use the popup item states (1 normal, 2
        /// hover, 3 disabled, 4 disabled hover), and bar items use the bar item states, where a
        /// pressed item is 3, or 6 when disabled. For example, a selected, disabled bar item that
        /// is not pressed returns 5.
        /// </summary>
        private static int GetItemState(ToolStripItem item)
        {
            var selected = item.Selected;
            if (item.IsOnDropDown)
            {
                if (item.Enabled)
                {
                    return selected ? 2 : 1;
                }
                return selected ? 4 : 3;
            }
            if (item.Pressed)
            {
                return item.Enabled ? 3 : 6;
            }
            if (item.Enabled)
            {
                return selected ? 2 : 1;
            }
            return selected ? 5 : 4;
        }

        /// <summary>
        /// A bar item fills its whole size from the origin. A drop-down item starts one pixel
        /// inside its content rectangle, is one pixel narrower than it, and keeps the item's full
        /// height.
        /// </summary>
        private static Rectangle GetBackgroundRectangle(ToolStripItem item)
        {
            if (!item.IsOnDropDown)
            {
                return new Rectangle(Point.Empty, item.Bounds.Size);
            }
            var bounds = item.Bounds;
            bounds.X = item.ContentRectangle.X + 1;
            bounds.Width = item.ContentRectangle.Width - 1;
            bounds.Y = 0;
            return bounds;
        }

        private static bool IsSupported(string className, int element, int style)
        {
            // Visual styles must be enabled; element -1 skips the check for that single element.
            return VisualStyleRenderer.IsSupported && (element == -1 ||
                                                       VisualStyleRenderer.IsElementDefined(
                                                           VisualStyleElement.CreateElement(className,
                                                               element, style)));
        }

        private bool EnsureRenderer(string className, int element, int style)
        {
            if (!IsSupported(className, element, style)) return false;
            // Created with a placeholder element only so that one instance exists; callers
            // retarget it with SetParameters.
            if (renderer == null)
                renderer =
                    new VisualStyleRenderer(VisualStyleElement.Button.PushButton.Normal);
            return true;
        }

        private Color GetItemTextColor(ToolStripItem item)
        {
            // Dark mode ignores the theme. Otherwise the renderer is retargeted to the item's part
            // and state, which also leaves it set to that element for the caller.
            if (ThemeColors.DarkModeEnabled)
            {
                return ThemeColors.ControlText;
            }
            var partId = item.IsOnDropDown ? 14 : 8;
            renderer.SetParameters(MenuClass, partId, GetItemState(item));
            return renderer.GetColor(ColorProperty.TextColor);
        }

        private Padding GetThemeMargins(IDeviceContext? dc, MarginTypes marginType)
        {
            try
            {
                // The HDC taken from the graphics is released in the finally block, even when the
                // native call throws; a nonzero result gives zero padding.
                var hdc = dc.GetHdc();
                // Uses the renderer's current part and state, so callers set the parameters first,
                // as OnRenderImageMargin does.
                return NativeMethods.GetThemeMargins(renderer.Handle, hdc, renderer.Part, renderer.State,
                    (int)marginType, IntPtr.Zero, out var margins) == 0
                    ? new Padding(margins.cxLeftWidth, margins.cyTopHeight, margins.cxRightWidth, margins.cyBottomHeight)
                    : new Padding(0);
            }
            finally
            {
                dc.ReleaseHdc();
            }
        }

        internal static bool IsClassic()
        {
            try
            {
                // Composition turned off means classic rendering. If the call throws, for example
                // when dwmapi.dll is missing, the system is treated as not classic.
                DwmIsCompositionEnabled(out var compositionEnabled);
                return !compositionEnabled;
            }
            catch
            {
                return false;
            }
        }
    }
}
