/*
 * Answers script property queries about windows, text lines and nicklist entries by reading live
 * UI state and returning it as strings. Window first resolves a target from a name, from a
 * wildcard plus a match position, or from a number (0, -1, -2 and -3 are special), and then maps a
 * property suffix to a value. Line reads one line from either a nicklist or a text view, Fline
 * finds the nth line matching a pattern, and Sline reads the nth selected nicklist entry. Fline
 * also leaves the matched line number in the shared static Flinen field. When a window is missing
 * or an index is out of range, the methods return string.Empty, and yes/no properties come back as
 * "$true" or "$false".
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Color = System.Drawing.Color;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.IRC.Scripting.Classes
{
    /// <summary>
    /// Fline writes Flinen; the methods otherwise keep no state of their own and read window and
    /// switchbar data through Options.Options.MainForm and WindowControl on every call.
    /// </summary>
    static class CustomWindows
    {
        /// <summary>
        /// parameters[0] is a window name, a wildcard or a number, and an optional parameters[1]
        /// picks the nth wildcard match. The property suffix (".x", ".title" and so on) is compared
        /// after ToLower, and any suffix not listed returns the window's name.
        /// </summary>
        internal static string Window(Script script, List<string> parameters, string property)
        {
            // Starts as the raw first parameter; the wildcard loop or the numeric lookup may
            // replace it before the final FindWindow lookup.
            var windowName = parameters[0];
            FormWindow window;

            //Wildcardwindows first param can either be window name or count, enabled by second param
            if (parameters.Count > 1)
            {
                // An empty second parameter ends the query. It is not read as 0, which would
                // otherwise turn the call into a count.
                if (string.IsNullOrEmpty(parameters[1])) return string.Empty;

                var wildcard = MetaRegexExt.WildCard(parameters[0], true);
                // A non-numeric second parameter becomes 0, which turns the call into a count of
                // matching windows.
                var index = Num.ToInt(parameters[1], 0);
                var count = 0;

                // The loop never breaks, because the full match count is needed for the index 0
                // case. Since count equals index only once, windowName is assigned at most once.
                for (var i = 0; i < Options.Options.MainForm.Switchbar.Items.Count; i++)
                {
                    var win = WindowControl.GetFormWindow(
                        Options.Options.MainForm.Switchbar.Items[i].Name);

                    // Custom windows match no matter which server they belong to; every other type
                    // must belong to the calling script's server. All windows must also match the
                    // wildcard.
                    if (win == null || (win.WindowType != WindowType.Custom && win.Server != script.Server ) ||
                        !wildcard.IsMatch(win.WindowName)) continue;

                    count++;
                    if (count != index) continue;
                    // A server window is reported under "Status Window", the same name the default
                    // property case returns. If index exceeds the number of matches (for example
                    // index 5 with two matches), windowName keeps the pattern text and is looked
                    // up by that name below.
                    windowName = (win.WindowType == WindowType.Server) ? "Status Window" : win.WindowName;
                }

                // With index 0 the number of matches is returned; three matching windows give "3".
                if (index == 0) return count.ToString();
            }

            //window number?
            if (!Num.IsIntNumeric(windowName))
            {
                //Find window by name
                window = WindowControl.FindWindow(windowName, script.Server);
                // A name that resolves to no window gives an empty result for every property.
                if (window == null) return string.Empty;
            }
            else
            {
                //window by number
                int index, count, i;
                FormWindow win;

                // Numeric names are read as positions; 0, -1, -2 and -3 are handled specially
                // before the positional search.
                index = Num.ToInt(windowName, 0);
                //window count
                if (index == 0)
                {
                    // This count includes only custom windows, unlike the wildcard count above,
                    // which covers every matching window type on the script's server.
                    count = 0;
                    for (i = 0; i < Options.Options.MainForm.Switchbar.Items.Count; i++)
                    {
                        win = WindowControl.GetFormWindow(
                            Options.Options.MainForm.Switchbar.Items[i].Name);
                        if (win == null) continue;
                        if (win.WindowType == WindowType.Custom) count++;
                    }

                    return count.ToString();
                }
                //desktop
                if (index == -1)
                {
                    // -1 stands for the desktop. The position, id and hwnd-style offsets are fixed
                    // at "0", and the size comes from the primary screen only.
                    switch (property.ToLower())
                    {
                        case ".x":
                        case ".y":
                        case ".dx":
                        case ".dy":
                        case ".wid":
                        case ".cid":
                            return "0";
                        case ".w":
                        case ".dw":
                            return Screen.PrimaryScreen.Bounds.Width.ToString();
                        case ".h":
                        case ".dh":
                            return Screen.PrimaryScreen.Bounds.Height.ToString();
                        case ".state":
                            return "normal";
                        case ".icon":
                            return "off";
                        case ".type":
                            return "desktop";
                        case ".hwnd":
                            return NativeMethods.GetDesktopWindow().ToString();
                        default:
                            return string.Empty;
                    }
                }
                // -2 stands for the main form. .x/.y/.w/.h use the outer bounds, .dx/.dy give the
                // screen position of the client area origin, and .dw/.dh give the client size.
                if (index == -2)
                {
                    switch (property.ToLower())
                    {
                        case ".x":
                            return Options.Options.MainForm.Location.X.ToString();
                        case ".y":
                            return Options.Options.MainForm.Location.Y.ToString();
                        case ".dx":
                            return Options.Options.MainForm.PointToScreen(Point.Empty).X.ToString();
                        case ".dy":
                            return Options.Options.MainForm.PointToScreen(Point.Empty).Y.ToString();
                        case ".wid":
                        case ".cid":
                            return "0";
                        case ".w":
                            return Options.Options.MainForm.Width.ToString();
                        case ".dw":
                            return Options.Options.MainForm.ClientSize.Width.ToString();
                        case ".h":
                            return Options.Options.MainForm.Height.ToString();
                        case ".dh":
                            return Options.Options.MainForm.ClientSize.Height.ToString();
                        case ".state":
                            // Hidden is checked first because a hidden form still reports a
                            // WindowState.
                            if (Options.Options.MainForm.Visible)
                                return Options.Options.MainForm.WindowState.ToString().ToLower();
                            return "hidden";
                        case ".icon":
                            return "off";
                        case ".type":
                            return "mirc";
                        case ".hwnd":
                            return Options.Options.MainForm.Handle.ToString();
                        case ".layer":
                            // Opacity runs from 0 to 1 and is scaled to 0–255 without rounding, so
                            // 0.5 yields "127.5".
                            return (Options.Options.MainForm.Opacity * 255).ToString();
                        case ".ontop":
                            if (!Strings.CheckTopMost(Options.Options.MainForm)) return "$false";
                            return "$true";
                        case ".fullscreen":
                            if (!Options.Options.MainForm.FullScreen) return "$false";
                            return "$true";
                        default:
                            return string.Empty;
                    }
                }
                // -3 stands for the MDI client area inside the main form and uses the same
                // outer/client split as -2.
                if (index == -3)
                {
                    switch (property.ToLower())
                    {
                        case ".x":
                            return Options.Options.MainForm.MdiClient.Location.X.ToString();
                        case ".y":
                            return Options.Options.MainForm.MdiClient.Location.Y.ToString();
                        case ".dx":
                            return Options.Options.MainForm.MdiClient.PointToScreen(Point.Empty).X.ToString();
                        case ".dy":
                            return Options.Options.MainForm.MdiClient.PointToScreen(Point.Empty).Y.ToString();
                        case ".wid":
                        case ".cid":
                            return "0";
                        case ".w":
                            return Options.Options.MainForm.MdiClient.Width.ToString();
                        case ".dw":
                            return Options.Options.MainForm.MdiClient.ClientSize.Width.ToString();
                        case ".h":
                            return Options.Options.MainForm.MdiClient.Height.ToString();
                        case ".dh":
                            return Options.Options.MainForm.MdiClient.ClientSize.Height.ToString();
                        case ".state":
                            return "normal";
                        case ".icon":
                            return "off";
                        case ".type":
                            return "mdi";
                        case ".hwnd":
                            return Options.Options.MainForm.MdiClient.Handle.ToString();
                        default:
                            return string.Empty;
                    }
                }

                //window by name
                count = 0;
                // A positive number picks the nth custom window in switchbar order, counting from
                // 1; "2" is the second custom window. If there are fewer custom windows,
                // windowName keeps the numeric text and is looked up by that name.
                for (i = 0; i < Options.Options.MainForm.Switchbar.Items.Count; i++)
                {
                    win = WindowControl.GetFormWindow(
                        Options.Options.MainForm.Switchbar.Items[i].Name);
                    if (win == null || win.WindowType != WindowType.Custom) continue;

                    count++;
                    if (count != index) continue;

                    windowName = win.WindowName;
                    break;
                }

                window = WindowControl.FindWindow(windowName, script.Server);
                if (window == null) return string.Empty;
            }

            //Get property
            switch (property.ToLower())
            {
                // From here on, properties are read from the resolved window.
                case ".eb":
                    if (window.Editbox == null) return "0";
                    return "1";
                case ".bitmap":
                    return window.PictureWindow ? "$true" : "$false";
                case ".collapsed":
                    // The treebar node is looked up by the server's Name, or by an empty string
                    // when the window has no server.
                    var node = Options.Options.MainForm.DockManager.Treebar.FindNode(
                        (window.Server != null) ? window.Server.Name : string.Empty, window.Server);
                    if (node != null && node.Collapsed) return "$true";
                    return "$false";
                case ".mscrollpos":
                    // Windows without a text view report scroll position and maximum as "1".
                    return window.TextView == null ? "1" : window.TextView.ScrollBar.Value.ToString();
                case ".mscrollmax":
                    return window.TextView == null ? "1" : window.TextView.WrappedLineCount.ToString();
                case ".x":
                    return window.Location.X.ToString();
                case ".y":
                    return window.Location.Y.ToString();
                case ".w":
                    return window.Width.ToString();
                case ".h":
                    return window.Height.ToString();
                case ".cx":
                case ".dx":
                    // The horizontal nonclient size is halved to get one side border, on the
                    // assumption that both borders are equal. With Width 200, ClientSize.Width 184
                    // and the client origin at screen x 108, the border is 8 and the result is
                    // "100".
                    return (window.PointToScreen(Point.Empty).X - (window.Width - window.ClientSize.Width)/2).ToString();
                case ".cy":
                case ".dy":
                    // borderStyle holds one side border in pixels. Taking the vertical nonclient
                    // size minus that border gives the height above the client area: with Height
                    // 300, client height 270 and border 8 that is 22, so a client origin at y 150
                    // gives "128".
                    var borderStyle = (window.Width - window.ClientSize.Width) / 2;
                    return (window.PointToScreen(Point.Empty).Y -
                            (window.Height - window.ClientSize.Height - borderStyle)).ToString();
                case ".dw":
                    if (window.TextView == null) return window.ClientSize.Width.ToString();
                    // A visible scrollbar's width is taken off the text view width.
                    return (window.TextView.Width - (window.TextView.ScrollBar.Visible
                                                         ? window.TextView.ScrollBar.Width
                                                         : 0)).ToString();
                case ".dh":
                    if (window.TextView == null) return window.ClientSize.Height.ToString();
                    return window.TextView.Height.ToString();
                case ".bw":
                    if (!window.PictureWindow) return string.Empty;
                    return window.BitmapSize.Width.ToString();
                case ".bh":
                    if (!window.PictureWindow) return string.Empty;
                    return window.BitmapSize.Height.ToString();
                case ".mdi":
                    if (window.Parent == null) return "$false";
                    return "$true";
                case ".title":
                    // Custom window titles drop the first whitespace-separated word of Text, so
                    // "@w Hello there" gives "Hello there" and a single word gives an empty
                    // string.
                    if (window.WindowType == WindowType.Custom)
                    {
                        var textSplit = window.Text.Split();
                        if (textSplit.Length <= 1) return string.Empty;
                        return string.Join(" ", textSplit, 1, textSplit.Length - 1);
                    }
                    return window.Text;
                case ".state":
                    if (window.Visible) return window.WindowState.ToString().ToLower();
                    return "hidden";
                case ".font":
                    // Only custom windows have their own font; the font properties for other types
                    // report the global message font.
                    return window.WindowType == WindowType.Custom
                               ? window.WindowFont
                               : Messages.MessageFont;
                case ".fontdialogsize":
                    return window.WindowType == WindowType.Custom
                               ? window.WindowFontSize.ToString()
                               : Messages.MessageFontSize.ToString();
                case ".fontsize":
                    // The point size is turned into pixels as size × DpiY / 72 and rounded half
                    // away from zero: 9pt at 96 DPI gives 12, and 10pt gives 13.33, which rounds
                    // to 13. The graphics object is disposed by the using block.
                    using (var graphics = window.CreateGraphics())
                    {
                        return
                            ((int)Math.Round(
                                (graphics.DpiY * (window.WindowType == WindowType.Custom ? window.WindowFontSize : Messages.MessageFontSize) / 72.0f),
                                MidpointRounding.AwayFromZero)).ToString();
                    }
                case ".fontbold":
                    // Each style flag is tested by masking, so styles such as Bold|Italic report
                    // true for both bold and italic.
                    if ((((window.WindowType == WindowType.Custom) ? window.WindowFontStyle : Messages.MessageFontStyle) & FontStyle.Bold) != FontStyle.Bold) return "$false";
                    return "$true";
                case ".fontitalic":
                    if ((((window.WindowType == WindowType.Custom) ? window.WindowFontStyle : Messages.MessageFontStyle) & FontStyle.Italic) != FontStyle.Italic) return "$false";
                    return "$true";
                case ".fontunderline":
                    if ((((window.WindowType == WindowType.Custom) ? window.WindowFontStyle : Messages.MessageFontStyle) & FontStyle.Underline) != FontStyle.Underline) return "$false";
                    return "$true";
                case ".fontcs":
                    if (window.TextView == null) return "0";
                    return window.TextView.Charset.ToString();
                case ".backgroundfile":
                    // A path is returned only when the file exists. File.Exists is false for the
                    // empty fallback, so the case breaks out to the final empty return.
                    var backfile = window.CustomBackground ? window.CustomBackgroundFile : string.Empty;
                    if (System.IO.File.Exists(backfile)) return backfile;
                    break;
                case ".backgroundlayout":
                    // Without a custom background, the global channel background layout is
                    // reported instead.
                    return window.CustomBackground ? 
                        window.BackgroundImageLayout.ToString().ToLowerInvariant() : 
                        Backgrounds.ChannelBackgroundLayout.ToString().ToLowerInvariant();
                case ".iconfile":
                    var ifile = window.CustomIcon ? window.CustomIconFile : string.Empty;
                    if (System.IO.File.Exists(ifile)) return ifile;
                    break;
                case ".logfile":
                    var logfile = window.LogFile;
                    if (System.IO.File.Exists(logfile)) return logfile;
                    break;
                case ".historyfile":
                    // With global history, every window shares one file under
                    // ConfDir/Cache/History.
                    if (History.UseGlobalHistory) return Files.Combine(Files.Combine(Files.Combine(Program.ConfDir, "Cache"), "History"), "global.log");
                    // Otherwise the path is ConfDir/Cache/History/<network>/<name>.log, and both
                    // parts pass through FixLogChars. Server windows use the network name as the
                    // file name, while other windows use WindowName.
                    return Files.Combine(Files.Combine(Files.Combine(Files.Combine(Program.ConfDir, "Cache"), "History"),
                        Logging.FixLogChars(window.Server?.Network ?? string.Empty)), Logging.FixLogChars((window.WindowType == WindowType.Server) ? window.Server.Network : window.WindowName) + ".log");
                case ".stamp":
                    if (!Messages.TimestampStatus(window, string.Empty)) return "$false";
                    return "$true";
                case ".icon":
                    if (!Switchbar.SwitchbarShowIcons) return "off";
                    return "on";
                case ".ontop":
                    if (!Strings.CheckTopMost(window)) return "$false";
                    return "$true";
                case ".type":
                    // Window types with no case here break out to the empty return.
                    switch (window.WindowType)
                    {
                        case WindowType.Channel:
                            return "channel";
                        case WindowType.Server:
                            return "status";
                        case WindowType.Private:
                            return "query";
                        case WindowType.Custom:
                            if (!window.PictureWindow) return "custom";
                            return "picture";
                        case WindowType.Chat:
                            return "chat";
                        case WindowType.Tool:
                            return "tool";
                        case WindowType.Panel:
                            return "panel";
                    }
                    break;
                case ".ansync":
                    if (!window.AssociateServer) return "$false";
                    return "$true";
                case ".wid":
                    return window.WindowId.ToString();
                case ".cid":
                    // .cid is the server's Name with its first character removed, or empty when
                    // the window has no server.
                    return window.Server == null ? string.Empty : window.Server.Name.Substring(1);
                case ".hwnd":
                    return window.Handle.ToInt64().ToString();
                case ".sbtext":
                    // The switchbar is keyed by the window's control Name, not by WindowName.
                    if (Options.Options.MainForm.Switchbar.Items.ContainsKey(window.Name))
                        return ((SwitchbarButton)Options.Options.MainForm.Switchbar.Items[window.Name]).RealText;
                    break;
                case ".sbcolor":
                    switch (window.WindowColor)
                    {
                        case WindowColorEnum.System:
                            return "event";
                        case WindowColorEnum.Message:
                            return "message";
                        case WindowColorEnum.Highlight:
                            return "highlight";
                    }
                    break;
                case ".sbstate":
                    if (Options.Options.MainForm.Switchbar.Items.ContainsKey(window.Name) &&
                        window.HideMdi != 0 && window.HideMdi != 2) return "1";
                    return "0";
                case ".tbtext":
                    var sNode = Options.Options.MainForm.DockManager.Treebar.FindNode(window.Name, window.Server);
                    if (sNode != null) return sNode.Text;
                    break;
                case ".tbstate":
                    if (Options.Options.MainForm.DockManager.Treebar.FindNode(window.Name, window.Server) != null)
                        return "1";
                    return "0";
                case ".lb":
                    // Returns "0" when there is no nicklist or it is switched off, "2" when the
                    // nicklist sits beside a text view, and "1" for a nicklist alone.
                    if (window.Nicklist != null && !window.Nicklist.Off)
                        return (window.TextView != null) ? "2" : "1";
                    return "0";
                case ".topicbox":
                    if (window.TopicBox != null)
                    {
                        // The global ShowTopic option applies unless the topic box has opted out
                        // of default visibility and carries its own style.
                        var topicStyle = Options.WindowOptions.ShowTopic;

                        if (!window.TopicBox.DefaultVisibility)
                            topicStyle = window.TopicBox.VisibilityStyle;

                        switch (topicStyle)
                        {
                            case VisibilityStyle.Off:
                                return "0";
                            case VisibilityStyle.Show:
                                return "1";
                            case VisibilityStyle.ShowSticky:
                                return "2";
                        }
                    }
                    return "0";
                case ".idle":
                    switch (window.WindowType)
                    {
                        case WindowType.Channel:
                            // Channel idle time comes from the server's channel record in whole
                            // seconds; a channel missing from that record falls through to the
                            // empty return.
                            if (window.Server != null && window.Server.Channels.ContainsKey(window.WindowName))
                                return
                                    ((long)(DateTime.UtcNow - window.Server.Channels[window.WindowName].Idle).
                                         TotalSeconds).ToString();
                            break;
                        case WindowType.Private:
                        case WindowType.Chat:
                            return ((long)(DateTime.UtcNow - window.Idle).TotalSeconds).ToString();
                    }
                    return string.Empty;
                case ".isbottom":
                    // A window without a text view counts as being at the bottom.
                    if (window.TextView != null && !window.TextView.IsBottom) return "$false";
                    return "$true";
                case ".unread":
                    return window.UnreadMessages.ToString();
                case ".layer":
                    return (window.Opacity*255).ToString();
                case ".fullscreen":
                    if (!window.Fullscreen) return "$false";
                    return "$true";
                default:
                    // An unknown or missing suffix returns the window name, with server windows
                    // reported as "Status Window".
                    return window.WindowType == WindowType.Server ? "Status Window" : window.WindowName;
            }
            // Reached by the cases above that break without returning.
            return string.Empty;
        }

        /// <summary>
        /// parameters[0] names the window and parameters[1] the line, and a third parameter of "1"
        /// forces a nicklist query. Line numbers start at 1, negative numbers count from the end,
        /// and 0 returns the total. At least two parameters are expected.
        /// </summary>
        internal static string Line(Script script, List<string> parameters, string property)
        {
            if (string.IsNullOrEmpty(parameters[1])) return string.Empty;
            // The nicklist path is also taken, without this flag, when the window has no text
            // view.
            var nick = (parameters.Count == 3) && (parameters[2] == "1");

            //Convert parameters to an index
            var index = Num.ToInt(Num.ExtractNumber(parameters[1]), 0);

            //Get window
            var window = WindowControl.FindWindow(parameters[0], script.Server);
            // An unknown window returns empty before any index is used.
            if (window == null) return string.Empty;

            //Nicklist querying
            if (nick || (window.TextView == null))
            {
                if (window.Nicklist == null) return string.Empty;

                // With 5 items, 1 maps to position 0, -1 maps to 4 and -5 maps to 0. -6 maps to -1
                // and is rejected by the range check below.
                if (index == 0) return window.Nicklist.Items.Count.ToString();
                if (index > -1) index--;
                else index = window.Nicklist.Items.Count + index;

                //If index out of range or no items return early
                if ((index <= -1) || (window.Nicklist.Items.Count == 0) ||
                    (index >= window.Nicklist.Items.Count)) return string.Empty;
                // In channels, the displayed nick is passed through StripPrefixfromNick before it
                // is looked up or returned.
                var nickline = (window.WindowType == WindowType.Channel)
                    ? IrcCore.StripPrefixfromNick(window.Nicklist.Items[index].Text, script.Server)
                    : window.Nicklist.Items[index].Text;
                // The server user record is null when the window has no server or the nick is not
                // known to it; mask and colour rules then work without a mask.
                var user = window.Server != null ? window.Server.Users.ContainsKey(nickline) ? window.Server.Users[nickline] : null : null;
                var chan = Scripting.FindChannel(window);
                var cu = chan != null ? chan.Users.ContainsKey(nickline) ? chan.Users[nickline] : null : null;
                var prefix = string.Empty;
                // "@%+" is the fallback prefix set when the window has no server.
                var userPrefix = window.Server?.UserPrefix ?? "@%+";
                // Walks the prefix characters in order and stops at the first one equal to the
                // nick's first character. Only &, *, ., ~, !, @, % and + are accepted, so any
                // other match is skipped and the prefix stays empty.
                for (var i = 0; i < userPrefix.Length; i++)
                {
                    if ((nickline.Length == 0) || (nickline[0] != userPrefix[i])) continue;
                    if ((userPrefix[i] != '&') && (userPrefix[i] != '*') && (userPrefix[i] != '.') && (userPrefix[i] != '~') && (userPrefix[i] != '!'))
                        if ((userPrefix[i] != '@') && (userPrefix[i] != '%') && (userPrefix[i] != '+')) continue;
                    prefix = userPrefix[i].ToString();
                    break;
                }

                var mask = user != null ? user.Mask : string.Empty;
                // Idle time is in whole minutes, and -1 means no channel user record exists.
                var idle = cu != null ? (int)((DateTime.UtcNow - cu.IdleTime).TotalSeconds / 60) : -1;

                switch (property.ToLower())
                {
                    case ".state":
                        if (!window.Nicklist.SelectedIndices.Contains(index)) return "0";
                        return "1";
                    case ".color":
                        // Colour is chosen in order: the item's own NickColor, then a nick colour
                        // rule (where 99 is reported as "1"), then the user's random colour when
                        // random colours apply to the nicklist, and finally "1".
                        var nickColorPos = window.Nicklist.Items.ContainsPos(nickline);
                        if (nickColorPos > -1 && window.Nicklist.Items[nickColorPos].NickColor > -1)
                            return window.Nicklist.Items[nickColorPos].NickColor.ToString();
                        if (NicklistColors.UseNickColors)
                        {
                            var item = NicklistColors.FindNickColor(nickline, mask,
                                prefix, chan?.Name ?? string.Empty,
                                NickItemMethod.Nicklist, idle,
                                window.Server);
                            if (item != null && item.Color > -1 && !item.RandomColor)
                                return (item.Color != 99) ? item.Color.ToString() : "1";
                        }
                        if (NicklistColors.UseRandomNickColors &&
                            ((NicklistColors.NickItemsMethod & NickItemMethod.Nicklist) == NickItemMethod.Nicklist) &&
                            (cu != null && cu.InternalNickColor > -1))
                            return cu.InternalNickColor.ToString();
                        return "1";
                    case ".rgbcolor":
                        var nickRgbColorPos = window.Nicklist.Items.ContainsPos(nickline);
                        // The RGB value comes from the item's own colour if one is set, otherwise
                        // from a matching rule's RgbColor; with neither, the result is empty.
                        if (nickRgbColorPos > -1 && window.Nicklist.Items[nickRgbColorPos].RgbNickColor != Color.Empty)
                            return Other.Rgb(new CsList { window.Nicklist.Items[nickRgbColorPos].RgbNickColor.R.ToString(), window.Nicklist.Items[nickRgbColorPos].RgbNickColor.G.ToString(), window.Nicklist.Items[nickRgbColorPos].RgbNickColor.B.ToString() }, string.Empty);
                        if (NicklistColors.UseNickColors)
                        {
                            var item = NicklistColors.FindNickColor(nickline, mask,
                                prefix, chan?.Name ?? string.Empty,
                                NickItemMethod.Nicklist, idle,
                                window.Server);
                            if (item != null && !string.IsNullOrEmpty(item.RgbColor))
                            {
                                var color = item.GetRgbColor();
                                return Other.Rgb(new CsList { color.R.ToString(), color.G.ToString(), color.B.ToString() }, string.Empty);
                            }
                        }
                        return string.Empty;
                }
                // Any other suffix returns the nick text.
                return nickline;
            }

            //Textbox querying
            if (window.TextView == null) return string.Empty;
            // Runs the text view's paint tick before FormattedLines is read; Fline does the same
            // before its scan.
            window.TextView.ForcePaintTimerTick();

            //No index just return total
            if (index == 0) return window.TextView.FormattedLines.Count.ToString();
            // Uses the same 1-based and from-the-end mapping as the nicklist path above.
            if (index > -1) index--;
            else index = window.TextView.FormattedLines.Count + index;

            //If index out of range or no items return early
            if ((index <= -1) || (window.TextView.FormattedLines.Count == 0) ||
                (index >= window.TextView.FormattedLines.Count)) return string.Empty;

            switch (property.ToLower())
            {
                case ".nickcolumn":
                    // Differs from the plain text result below only in the last GetLine argument.
                    return window.TextView.GetLine(index, true, true);
                case ".state":
                    return "0";
                case ".color":
                    // A line's colour is taken from its first segment.
                    return window.TextView.FormattedLines[index][0].LineColor.ToString();
                case ".rgbcolor":
                    // Finds the RGB value by scanning CachedColors for the first key whose cached
                    // value equals the line's RgbLineColor. A negative value or a colour with no
                    // match returns empty.
                    if (window.TextView.FormattedLines[index][0].RgbLineColor <= -1) return string.Empty;
                    foreach (var key in Messages.CachedColors.Keys)
                    {
                        if (Messages.CachedColors[key] != window.TextView.FormattedLines[index][0].RgbLineColor) continue;
                        return Other.Rgb(new CsList { key.R.ToString(), key.G.ToString(), key.B.ToString() }, string.Empty);
                    }
                    return string.Empty;
            }

            return window.TextView.GetLine(index, true, false);
        }

        /// <summary>
        /// parameters[0] is the window, [1] the pattern, [2] the nth match to find (default 1), [3]
        /// a flag number and [4] a 1-based line to start from. Index 0 returns the number of
        /// matches instead of a line.
        /// </summary>
        internal static string Fline(Script script, List<string> parameters, string property, int line)
        {
            // Flinen is reset on every call and set to the 1-based line number only when a match
            // is found.
            Flinen = "0";

            var fileFlag = parameters.Count > 3 ? Num.ToInt(Num.ExtractNumber(parameters[3]), 0) : 0;
            // The start line becomes 0-based and is clamped at 0: "5" gives 4, while "0", negative
            // values or no value give 0. An unparseable value defaults to 1 and so also gives 0.
            var endLine = parameters.Count > 4 ? Math.Max(0, Num.ToInt(Num.ExtractNumber(parameters[4]), 1) - 1) : 0;
            // Negative indexes are clamped to 0 below, which turns them into a count query.
            var index = parameters.Count > 2 ? Num.ToInt(Num.ExtractNumber(parameters[2]), 0) : 1;

            // A flag of 2 or more selects the single-argument MetaRegexExt constructor, and lower
            // flags use the wildcard form with true. Flags 1 and 3 select the nicklist.
            var wildFlag = fileFlag > 1;
            var readFromFile = fileFlag == 1 || fileFlag == 3;

            if (index < 0) index = 0;

            //Query window
            var window = WindowControl.FindWindow(parameters[0], script.Server);
            if (window == null) return string.Empty;

            var wildcard = !wildFlag ? new MetaRegexExt(parameters[1], true) : new MetaRegexExt(parameters[1]);
            // An invalid pattern gives an empty result before any line is scanned.
            if (!wildcard.ValidRegex) return string.Empty;

            // If the nicklist is chosen but the window has none, the code falls through to the
            // text view scan when one exists.
            if (readFromFile || (window.TextView == null))
            {
                //Nicklist querying
                if (window.Nicklist != null)
                {
                    var count = 0;

                    // A start beyond the list is clamped to the count, so the loop simply does not
                    // run.
                    endLine = endLine > window.Nicklist.Items.Count ? window.Nicklist.Items.Count : endLine;
                    for (var i = endLine; i < window.Nicklist.Items.Count; i++)
                    {
                        var linex = (window.WindowType == WindowType.Channel) ? IrcCore.StripPrefixfromNick(window.Nicklist.Items[i].Text, script.Server) : window.Nicklist.Items[i].Text;
                        if (!wildcard.IsMatch(linex)) continue;

                        count++;
                        // Matches are counted from the start line, so index 2 returns the second
                        // matching nick at or after it.
                        if (count != index) continue;

                        Flinen = (i + 1).ToString();
                        if (property.ToLower() == ".text") return linex;

                        return (i + 1).ToString();
                    }

                    // A nonzero index that was not reached returns empty, while index 0 returns
                    // how many matches were found.
                    if (index != 0) return string.Empty;

                    return count.ToString();
                }
            }

            //Textbox querying
            if (window.TextView != null)
            {
                window.TextView.ForcePaintTimerTick();

                // One builder is reused for every line and cleared to length 0 after each rejected
                // line.
                var textBuilder = new StringBuilder();
                var count = 0;

                endLine = endLine > window.TextView.FormattedLines.Count ? window.TextView.FormattedLines.Count : endLine;
                for (var i = endLine; i < window.TextView.FormattedLines.Count; i++)
                {
                    textBuilder.Append(window.TextView.GetLine(i, true, false));
                    // Empty lines are skipped without testing the pattern and are not counted.
                    if (textBuilder.Length == 0) continue;

                    if (!wildcard.IsMatch(textBuilder.ToString()))
                    {
                        textBuilder.Length = 0;
                        continue;
                    }

                    count++;
                    if (count != index)
                    {
                        textBuilder.Length = 0;
                        continue;
                    }

                    Flinen = (i + 1).ToString();
                    // ".text" returns the matched line's text; any other suffix returns its
                    // 1-based line number.
                    if (property.ToLower() == ".text") return textBuilder.ToString();
                    return (i + 1).ToString();
                }

                if (index != 0) return string.Empty;

                return count.ToString();
            }
            // Reached only when the window has neither a nicklist nor a text view.
            return string.Empty;
        }

        /// <summary>
        /// Returns the nth selected nicklist entry, counting from 1, and 0 returns how many entries
        /// are selected. ".ln" returns the entry's 1-based position in the list instead of its
        /// text.
        /// </summary>
        internal static string Sline(Script script, List<string> parameters, string property)
        {
            //Convert parameters to an index
            var index = Num.ToInt(parameters[1], 0);

            //Get window
            var window = WindowControl.FindWindow(parameters[0], script.Server);
            if (window == null) return string.Empty;

            //Not a nicklist
            if (window.Nicklist == null) return string.Empty;

            //No index just return total
            if (index == 0) return window.Nicklist.SelectedIndices.Count.ToString();
            // Negative indexes are not counted from the end here: -1 becomes -2 and is rejected.
            index--;    //decrement to find selected index of n
            if ((index <= -1) || (window.Nicklist.SelectedIndices.Count == 0) ||
                (index >= window.Nicklist.SelectedIndices.Count)) return string.Empty;

            // ".ln" is answered before the selected position is checked against the item count.
            if (property.ToLower() == ".ln") return (window.Nicklist.SelectedIndices[index] + 1).ToString();

            //If index out of range return early
            if ((window.Nicklist.SelectedIndices[index] <= -1) || (window.Nicklist.Items.Count == 0) ||
                (window.Nicklist.SelectedIndices[index] >= window.Nicklist.Items.Count)) return string.Empty;
            // Channel nicks are stripped of their prefix, as in Line.
            if (window.WindowType == WindowType.Channel)
                return IrcCore.StripPrefixfromNick(window.Nicklist.Items[window.Nicklist.SelectedIndices[index]].Text, script.Server);
            return window.Nicklist.Items[window.Nicklist.SelectedIndices[index]].Text;
        }

        /// <summary>
        /// Shared by every caller in the process and overwritten by each Fline call. It holds "0"
        /// when Fline finds no match, or when it returns before scanning because the window or
        /// pattern was not usable.
        /// </summary>
        internal static string Flinen = "0";
    }
}
