/*
 * Backs the $toolbar identifier and the /toolbar command, both of which act on the single strip at
 * Options.Options.MainForm.Toolbar. ToolbarIdentifier finds one item, either by 1-based position
 * or by name, and returns one of its properties as a script string. ToolbarCmd first reads an
 * optional switch word into flags and numeric values, then reads an optional position or label. It
 * then shows or hides the strip, clears it, restores its defaults, deletes, moves, adds or inserts
 * a button or separator, or restyles an existing item. Buttons it creates get
 * ToolStripDialogOnClick, which parses the button's stored command and runs it against the
 * selected window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting.Dialogs;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Scripting.Classes {
    /// <summary>
    /// Holds no state of its own; every method reads and changes the main form's toolbar items
    /// directly.
    /// </summary>
    static class Toolbar {
        /// <summary>
        /// Returns the requested property of one toolbar item as a string, or an empty string when
        /// the item cannot be found. A numeric first parameter is a 1-based position and anything
        /// else is an item name. property is the suffix text such as ".w" or ".tip". For example,
        /// $toolbar(3).w reads index 2 and returns that item's bounds width.
        /// </summary>
        internal static string ToolbarIdentifier(List<string> parameters, string property) {
            // Any numeric first parameter is treated as a position, so an item whose name looks
            // numeric can only be reached by position.
            if (Num.IsNumeric(parameters[0])) {
                var toolbarIndex = Num.ToInt(parameters[0]);

                //$toolbar(0) returns the count of the items
                if (toolbarIndex == 0)
                    return Options.Options.MainForm.Toolbar.Items.Count.ToString();

                //items start @1
                toolbarIndex--;

                // Runs after the decrement, so positions 1 to Count map to indexes 0 to Count-1. A
                // negative position, or one past the end, falls through to the empty string.
                if (toolbarIndex > -1 && toolbarIndex < Options.Options.MainForm.Toolbar.Items.Count) {
                    // ti is null for separators and for any item that is not a
                    // CustomToolStripButton, so .alias, .popup and .iconfile give an empty string
                    // for those items.
                    var ti = Options.Options.MainForm.Toolbar.Items[toolbarIndex] as CustomToolStripButton;

                    switch (property) {
                        case ".w":
                            // The .w, .h, .x and .y values come from Bounds, which is measured in
                            // the toolbar's client coordinates.
                            return Options.Options.MainForm.Toolbar.Items[toolbarIndex].Bounds.Width.ToString();
                        case ".h":
                            return Options.Options.MainForm.Toolbar.Items[toolbarIndex].Bounds.Height.ToString();
                        case ".x":
                            return Options.Options.MainForm.Toolbar.Items[toolbarIndex].Bounds.X.ToString();
                        case ".y":
                            return Options.Options.MainForm.Toolbar.Items[toolbarIndex].Bounds.Y.ToString();
                        case ".dx":
                            // .dx and .dy pass the item's top-left corner through the toolbar's
                            // PointToScreen, so they give screen coordinates instead of
                            // toolbar-relative ones.
                            return Options.Options.MainForm.Toolbar.PointToScreen(Options.Options.MainForm.Toolbar.Items[toolbarIndex].Bounds.Location).X.ToString();
                        case ".dy":
                            return Options.Options.MainForm.Toolbar.PointToScreen(Options.Options.MainForm.Toolbar.Items[toolbarIndex].Bounds.Location).Y.ToString();
                        case ".name":
                            return Options.Options.MainForm.Toolbar.Items[toolbarIndex].Name;
                        case ".type":
                            // Only a ToolStripSeparator reports "separator"; every other item type
                            // reports "button".
                            return (Options.Options.MainForm.Toolbar.Items[toolbarIndex] is ToolStripSeparator) ? "separator" : "button";
                        case ".tip":
                            return Options.Options.MainForm.Toolbar.Items[toolbarIndex].ToolTipText;
                        case ".alias":
                            return (ti == null) ? string.Empty : ti.Command;
                        case ".popup":
                            return (ti == null) ? string.Empty : ti.Menu;
                        case ".iconfile":
                            return (ti == null) ? string.Empty : ti.IconFile;
                        case ".width":
                            return Options.Options.MainForm.Toolbar.Items[toolbarIndex].Width.ToString();
                        case ".height":
                            return Options.Options.MainForm.Toolbar.Items[toolbarIndex].Height.ToString();
                        case ".wide":
                            // .wide and .alpha are not read from the item; they return the fixed
                            // values "$true" and "0".
                            return "$true";
                        case ".enabled":
                            return Options.Options.MainForm.Toolbar.Items[toolbarIndex].Enabled ? "$true" : "$false";
                        case ".visible":
                            return Options.Options.MainForm.Toolbar.Items[toolbarIndex].Visible ? "$true" : "$false";
                        case ".checked":
                            // Only a ToolStripButton can report checked; any other item type gives
                            // "$false".
                            return (Options.Options.MainForm.Toolbar.Items[toolbarIndex] is ToolStripButton && ((ToolStripButton)Options.Options.MainForm.Toolbar.Items[toolbarIndex]).Checked) ? "$true" : "$false";
                        case ".alpha":
                            return "0";
                        default:
                            // When no known property is given, the 1-based position is echoed
                            // back. For example, $toolbar(3) returns "3" when at least three items
                            // exist.
                            return (toolbarIndex + 1).ToString();
                    }
                }

                return string.Empty;
            }

            // Name lookup, used when the first parameter is not numeric. When no item has that
            // key, the method falls through to the empty string at the end.
            if (Options.Options.MainForm.Toolbar.Items.ContainsKey(parameters[0])) {
                var ti = Options.Options.MainForm.Toolbar.Items[parameters[0]] as CustomToolStripButton;

                switch (property) {
                    case ".w":
                        return Options.Options.MainForm.Toolbar.Items[parameters[0]].Bounds.Width.ToString();
                    case ".h":
                        return Options.Options.MainForm.Toolbar.Items[parameters[0]].Bounds.Height.ToString();
                    case ".x":
                        return Options.Options.MainForm.Toolbar.Items[parameters[0]].Bounds.X.ToString();
                    case ".y":
                        return Options.Options.MainForm.Toolbar.Items[parameters[0]].Bounds.Y.ToString();
                    case ".dx":
                        return Options.Options.MainForm.Toolbar.PointToScreen(Options.Options.MainForm.Toolbar.Items[parameters[0]].Bounds.Location).X.ToString();
                    case ".dy":
                        return Options.Options.MainForm.Toolbar.PointToScreen(Options.Options.MainForm.Toolbar.Items[parameters[0]].Bounds.Location).Y.ToString();
                    case ".name":
                        return Options.Options.MainForm.Toolbar.Items[parameters[0]].Name;
                    case ".type":
                        return "button";
                    case ".tip":
                        return Options.Options.MainForm.Toolbar.Items[parameters[0]].ToolTipText;
                    case ".alias":
                        return (ti == null) ? string.Empty : ti.Command;
                    case ".popup":
                        return (ti == null) ? string.Empty : ti.Menu;
                    case ".iconfile":
                        return (ti == null) ? string.Empty : ti.IconFile;
                    case ".width":
                        return Options.Options.MainForm.Toolbar.Items[parameters[0]].Width.ToString();
                    case ".height":
                        return Options.Options.MainForm.Toolbar.Items[parameters[0]].Height.ToString();
                    case ".wide":
                        return "$true";
                    case ".enabled":
                        return Options.Options.MainForm.Toolbar.Items[parameters[0]].Enabled ? "$true" : "$false";
                    case ".visible":
                        return Options.Options.MainForm.Toolbar.Items[parameters[0]].Visible ? "$true" : "$false";
                    case ".checked":
                        return (Options.Options.MainForm.Toolbar.Items[parameters[0]] is ToolStripButton && ((ToolStripButton)Options.Options.MainForm.Toolbar.Items[parameters[0]]).Checked) ? "$true" : "$false";
                    case ".alpha":
                        return "0";
                    default:
                        // With no property, the loop returns the 1-based position of the first
                        // item whose Name passes Compare with the given name. For example, a name
                        // found at index 4 gives "5".
                        for (var i = 0; i < Options.Options.MainForm.Toolbar.Items.Count; i++) {
                            if (Options.Options.MainForm.Toolbar.Items[i].Name.Compare(parameters[0], true))
                                return (i + 1).ToString();
                        }
                        // If no item matches in the loop, break leaves the switch and the method
                        // returns the empty string below.
                        break;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Handles /toolbar. param[0] is never read; arguments start at index 1. The command stops
        /// at the first error, which it reports through ShowScriptError using script and line.
        /// quiet is passed to the status messages of the on, off and query forms.
        /// </summary>
        internal static void ToolbarCmd(string[] param, string window, bool quiet, Script script, int line) {
            // "on" and "off" are only recognised when they are the sole argument. Each one sets
            // Visible, stores the choice under Windows/Toolbar in the config, and prints the new
            // state.
            if (param.Length == 2 && param[1].Compare("on", true)) {
                Options.Options.MainForm.Toolbar.Visible = true;
                Files.SaveConfig("Windows", "Toolbar", "True");
                Scripting.ClientMessage(string.Format("Toolbar is {0}", Language.On.ToLower()), WindowControl.SelectedWindow, false, quiet);
                return;
            }
            if (param.Length == 2 && param[1].Compare("off", true)) {
                Options.Options.MainForm.Toolbar.Visible = false;
                Files.SaveConfig("Windows", "Toolbar", "False");
                Scripting.ClientMessage(string.Format("Toolbar is {0}", Language.Off.ToLower()), WindowControl.SelectedWindow, false, quiet);
                return;
            }
            // When no arguments follow, the command only reports whether the toolbar is visible.
            if (param.Length == 1) {
                Scripting.ClientMessage(string.Format("Toolbar is {0}",
                    Options.Options.MainForm.Toolbar.Visible ? Language.On.ToLower() : Language.Off.ToLower()),
                                        WindowControl.SelectedWindow, false, quiet);
                return;
            }

            // Several switch letters set flags with different names: 'i' sets opt_l (insert at a
            // position), 'm' sets opt_k (move), 'r' sets opt_i (restore defaults), 'o' sets opt_h
            // (popup), 'l' sets opt_g (command), and 'h' sets opt_h_t (hide).
            var opt_u = false;
            var opt_p = false;
            var opt_a = false;
            var opt_d = false;
            var opt_s = false;
            var opt_t = false;
            var opt_g = false;
            var opt_h = false;
            var opt_i = false;
            var opt_c = false;
            var opt_k = false;
            var opt_l = false;
            var opt_e = false;
            var opt_b = false;
            var opt_h_t = false;
            var opt_w = false;
            var opt_f = false;
            var iconIndex = 0;
            var transparent = -1;
            var checkStyle = -1;
            var alignment = -1;

            //options
            var i = 1;
            // Only the first argument can hold switches, and only when it starts with '-'. Each
            // character is checked in turn. Unknown characters, including the '-' itself, are
            // ignored.
            if (i < param.Length && !string.IsNullOrEmpty(param[i]) && param[i][0] == '-') {
                for (var c = 0; c < param[i].Length; c++) {
                    switch (param[i][c]) {
                        case 'f':
                            opt_f = true;
                            break;
                        case 'w':
                            opt_w = true;
                            break;
                        case 'h':
                            opt_h_t = true;
                            break;
                        case 'b':
                            opt_b = true;
                            break;
                        case 'e':
                            opt_e = true;
                            break;
                        case 'i':
                            opt_l = true;
                            break;
                        case 'm':
                            opt_k = true;
                            break;
                        case 'c':
                            opt_c = true;
                            break;
                        case 'r':
                            opt_i = true;
                            break;
                        case 'o':
                            opt_h = true;
                            break;
                        case 'a':
                            opt_a = true;
                            break;
                        case 'u':
                            opt_u = true;
                            break;
                        case 'p':
                            opt_p = true;
                            break;
                        case 'd':
                            opt_d = true;
                            break;
                        case 's':
                            opt_s = true;
                            break;
                        case 't':
                            opt_t = true;
                            break;
                        case 'l':
                            opt_g = true;
                            break;
                        case 'n':
                            {
                                // Reads the run of digits right after 'n' as the icon index. For
                                // example, "-an2" gives iconIndex 2. c is not moved past those
                                // digits, so the outer loop visits them again, and they fall to
                                // the default case.
                                var n = c + 1;
                                for (; n < param[i].Length && char.IsDigit(param[i][n]); n++) { }

                                iconIndex = Num.ToInt(param[i].Substring(c + 1, n - (c + 1)));
                            }
                            break;
                        case 'z':
                            {
                                var z = c + 1;
                                for (; z < param[i].Length && char.IsDigit(param[i][z]); z++) { }

                                // The number after 'z' is handed to Files.ImageFromFile as its
                                // transparency argument whenever an image is loaded from a file.
                                transparent = Num.ToInt(param[i].Substring(c + 1, z - (c + 1)));
                            }
                            break;
                        case 'k':
                            {
                                var k = c + 1;
                                for (; k < param[i].Length && char.IsDigit(param[i][k]); k++) { }

                                // After 'k', 0 later unchecks the target button and 1 checks it.
                                // Any other value leaves the checked state unchanged.
                                checkStyle = Num.ToInt(param[i].Substring(c + 1, k - (c + 1)));
                            }
                            break;
                        case 'g':
                            {
                                var g = c + 1;
                                for (; g < param[i].Length && char.IsDigit(param[i][g]); g++) { }

                                // After 'g', 1 later means right alignment and any other given
                                // value means left. Left unset, the value stays -1.
                                alignment = Num.ToInt(param[i].Substring(c + 1, g - (c + 1)));
                            }
                            break;
                        default:
                            break;
                    }
                }
                // The index moves past the switch word only when one was present, so the next
                // argument is read as the position or label.
                i++;
            }

            // -f only checks that it comes with d, s or l (the 'l' letter sets opt_g). The command
            // then ends here whether or not that check passes.
            if (opt_f) {
                //option f needs d, s or l
                if (!opt_d && !opt_g && !opt_s) {
                    Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidParameters, line);
                    return;
                }

                return;
            }

            //clear the toolbar
            if (opt_c)
            {
                // Clearing saves right away and does not return, so -c can be combined with other
                // actions in the same call.
                Options.Options.MainForm.Toolbar.Items.Clear();
                Options.Options.MainForm.Toolbar.SaveToolbar();
            }

            var pos = -1;
            var tn = string.Empty;
            // The next argument is a position when it is an integer and a label otherwise. Only
            // one of pos and tn gets set; the other stays at -1 or empty.
            if (i < param.Length)
            {
                if (Num.IsIntNumeric(param[i]))
                {
                    //cannot insert with a numeric label 
                    if (opt_a && !opt_l)
                    {
                        Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidParameters, line);
                        return;
                    }
                    // An integer position is only rejected when adding without -i, because new
                    // buttons cannot have numeric labels.
                    pos = Num.ToInt(param[i], -1);
                }
                else
                {
                    tn = param[i];
                }
                i++;
            }

            //restore default toolbar
            if (opt_i)
            {
                // Restoring clears the strip, rebuilds the default items, saves them, and then
                // carries on, as clearing does.
                Options.Options.MainForm.Toolbar.Items.Clear();
                Options.Options.MainForm.Toolbar.SetDefaults();
                Options.Options.MainForm.Toolbar.SaveToolbar();
            }

            //delete a toolbar button
            if (opt_d)
            {
                // Deletion tries the position first and then the name. For example, "/toolbar -d
                // 2" removes the item at index 1. Deleting is the only path here that saves and
                // then returns.
                if (pos > 0 && pos <= Options.Options.MainForm.Toolbar.Items.Count)
                {
                    pos--;
                    Options.Options.MainForm.Toolbar.Items.RemoveAt(pos);
                }
                else if (Options.Options.MainForm.Toolbar.Items.ContainsKey(tn))
                {
                    Options.Options.MainForm.Toolbar.Items.RemoveByKey(tn);
                }
                else
                {
                    Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidParameters, line);
                    return;
                }
                Options.Options.MainForm.Toolbar.SaveToolbar();
                return;
            }

            //move a button
            if (opt_k)
            {
                // For a move, pos is the 1-based destination, and the next argument chooses the
                // item to move, by position or by name.
                if (i >= param.Length || pos < 1 || pos > Options.Options.MainForm.Toolbar.Items.Count)
                {
                    Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidParameters, line);
                    return;
                }
                pos--;
                var matchI = -1;
                var matchL = string.Empty;

                if (Num.IsIntNumeric(param[i]))
                {
                    matchI = Num.ToInt(param[i], -1);
                }
                else
                {
                    matchL = param[i];
                }

                ToolStripItem tsItem = null;
                // A source position that is out of range falls back to a name lookup with an empty
                // name. That normally finds nothing, so the command reports invalid parameters.
                if (matchI > 0 && matchI <= Options.Options.MainForm.Toolbar.Items.Count)
                {
                    matchI--;
                    tsItem = Options.Options.MainForm.Toolbar.Items[matchI];
                }
                else if (Options.Options.MainForm.Toolbar.Items.ContainsKey(matchL))
                {
                    tsItem = Options.Options.MainForm.Toolbar.Items[matchL];
                }
                if (tsItem == null)
                {
                    Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidParameters, line);
                    return;
                }

                // The item is removed before it is inserted, so the destination index applies to
                // the shortened list. For example, with A,B,C,D, moving 1 to position 3 removes A,
                // inserts it at index 2, and leaves B,C,A,D.
                Options.Options.MainForm.Toolbar.Items.Remove(tsItem);
                Options.Options.MainForm.Toolbar.Items.Insert(pos, tsItem);
                return;
            }

            //insert/add button
            var isOpen = true;
            Image tmpBitmap = null;

            // The remaining arguments are joined with spaces and split again by SplitQuotes. i now
            // indexes into split, not param.
            var split = string.Join(" ", param, i, param.Length - i).SplitQuotes(false);
            i = 0;

            //add a separator
            if (opt_a && opt_s)
            {
                // -as appends a separator only when the label is non-empty and not already taken;
                // otherwise nothing happens. Since opt_s skips the button block, control then
                // reaches the restyle section, which finds the new separator by its label.
                if (!string.IsNullOrEmpty(tn) && !Options.Options.MainForm.Toolbar.Items.ContainsKey(tn))
                {
                    var it = new ToolStripSeparator();
                    //Left within ToolStrip
                    it.Alignment = ToolStripItemAlignment.Left;
                    //Unique name
                    it.Name = tn;
                    //Insert new button
                    Options.Options.MainForm.Toolbar.Items.Add(it);
                }
            }
            else if (opt_l && opt_s)
            {
                // -is needs a position of at least 1 and a non-empty split. A position past the
                // end is clamped to Count, or to 1 on an empty strip, and then made 0-based. For
                // example, with 5 items, position 9 becomes index 4.
                if (i >= split.Count || pos < 1)
                {
                    Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidParameters, line);
                    return;
                }
                if (pos > Options.Options.MainForm.Toolbar.Items.Count)
                    pos = Math.Max(Options.Options.MainForm.Toolbar.Items.Count, 1);
                pos--;

                if (!string.IsNullOrEmpty(tn) && !Options.Options.MainForm.Toolbar.Items.ContainsKey(tn))
                {
                    var it = new ToolStripSeparator();
                    //Left within ToolStrip
                    it.Alignment = ToolStripItemAlignment.Left;
                    //Unique name
                    it.Name = tn;

                    Options.Options.MainForm.Toolbar.Items.Insert(pos, it);
                }
            }

            //If we were told to insert in specified pos
            if ((opt_a || opt_l) && !opt_s)
            {
                //Label argument given
                if (opt_l)
                {
                    // For -i, the position is checked and clamped as for separators, and the first
                    // split argument becomes the new button's label.
                    if (i >= split.Count || pos < 1)
                    {
                        Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidParameters, line);
                        return;
                    }
                    if (pos > Options.Options.MainForm.Toolbar.Items.Count)
                        pos = Math.Max(Options.Options.MainForm.Toolbar.Items.Count, 1);
                    pos--;
                    tn = split[i];
                    //We inserted label, increase position counter
                    i++;
                }

                //Already having a button with such label
                if (Options.Options.MainForm.Toolbar.Items.ContainsKey(tn))
                {
                    Scripting.ShowScriptError(script, "/toolbar: " + String.Format(Language.Name0InUse, tn), line);
                    return;
                }

                // These hold, in argument order after the label: td is the tooltip, tf the image
                // source, tc the command and tr the popup menu source.
                var td = string.Empty;
                var tf = string.Empty;
                var tc = string.Empty;
                var tr = string.Empty;
                var isIconFile = false;

                //We got more arguments to insert
                if (i < split.Count)
                {
                    td = split[i];
                    i++;
                }
                if (i < split.Count)
                {
                    tf = split[i];
                    // The extension test is ordinal, so it is case-sensitive: "x.ICO" is not
                    // treated as an icon file. Icon files cannot take crop numbers.
                    isIconFile = (tf.EndsWith(".ico", StringComparison.Ordinal) || tf.EndsWith(".exe", StringComparison.Ordinal) || tf.EndsWith(".dll", StringComparison.Ordinal));
                    i++;
                }
                var cropX = 0;
                var cropY = 0;
                var cropWidth = -1;
                var cropHeight = -1;
                // Up to four numeric arguments follow: cropX, cropY, cropWidth and cropHeight.
                // Each is used only when it is numeric. A width or height left at -1 later means
                // "use the full image size".
                if ((i < split.Count) && Num.IsNumeric(split[i]))
                {
                    if (isIconFile)
                    {
                        Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidParameters, line);
                        return;
                    }

                    cropX = Num.ToInt(split[i], -1);
                    i++;
                }
                if ((i < split.Count) && Num.IsNumeric(split[i]))
                {
                    cropY = Num.ToInt(split[i], -1);
                    i++;
                }
                if ((i < split.Count) && Num.IsNumeric(split[i]))
                {
                    cropWidth = Num.ToInt(split[i], -1);
                    i++;
                }
                if ((i < split.Count) && Num.IsNumeric(split[i]))
                {
                    cropHeight = Num.ToInt(split[i], -1);
                    i++;
                }
                if (i < split.Count)
                {
                    // A command must be empty or start with "/"; anything else is rejected before
                    // the button is made.
                    if (!string.IsNullOrEmpty(split[i]) && !split[i].StartsWith("/", StringComparison.Ordinal))
                    {
                        Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidParameters, line);
                        return;
                    }
                    tc = split[i];
                    i++;
                }

                if (i < split.Count)
                {
                    tr = split[i];
                    // A popup source starting with "@" is kept as given. Any other value is
                    // resolved with Files.FindPath. A missing file is reported, but the command
                    // goes on and the resolved path is kept.
                    if (!string.IsNullOrEmpty(tr) && !tr.StartsWith("@", StringComparison.Ordinal))
                    {
                        tr = Files.FindPath(tr);
                        if (!File.Exists(tr))
                        {
                            Scripting.ShowScriptError(script, "/toolbar: " + String.Format(Language.NoSuchFile0, tr), line);
                        }
                    }
                    i++;
                }

                // Checked after all the arguments are read, so -a with a label given inside split
                // also cannot create a numeric label.
                if (Num.IsIntNumeric(tn))
                {
                    Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidParameters, line);
                    return;
                }

                //If trimmed names are not matching
                if (!string.IsNullOrEmpty(tn) && !Options.Options.MainForm.Toolbar.Items.ContainsKey(tn))
                {
                    // An "@" image source must name an existing window. Only picture windows
                    // supply a bitmap. For any other window, tmpBitmap stays null and a blank
                    // image is used below.
                    if (tf.StartsWith("@", StringComparison.Ordinal))
                    {
                        if (!WindowControl.ContainsWindow(tf))
                        {
                            Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidWindow, line);
                            return;
                        }

                        var ffw = WindowControl.GetFormWindow(tf);

                        if (ffw != null && ffw.PictureWindow == true)
                        {
                            // A missing crop size defaults to the picture window's full bitmap
                            // size.
                            cropWidth = (cropWidth == -1) ? ffw.BitmapSize.Width : cropWidth;
                            cropHeight = (cropHeight == -1) ? ffw.BitmapSize.Height : cropHeight;

                            tmpBitmap = ffw.GetBitmap(cropX, cropY, cropWidth, cropHeight);

                            // The crop must be at least 16 by 16 pixels and no larger than the
                            // bitmap returned by GetBitmap.
                            if (cropWidth < 16 || cropHeight < 16 || cropWidth > tmpBitmap.Width || cropHeight > tmpBitmap.Height)
                            {
                                Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidImageSize, line);
                                return;
                            }

                            // The picture window's InternalBorder decides whether 2 extra pixels
                            // are added to the button size.
                            isOpen = ffw.InternalBorder;
                        }
                    }
                    else
                    {
                        //Not a picture in a window . .So, load the image from file (resize, whatever)
                        tf = Files.FindPath(tf);

                        // A missing image file stops the add; no button is created.
                        if (!File.Exists(tf))
                        {
                            Scripting.ShowScriptError(script, String.Format("/toolbar: " + Language.NoSuchFile0, tf), line);
                            return;
                        }

                        // The -z value and the -n icon index are applied when the file is loaded.
                        tmpBitmap = Files.ImageFromFile(tf, transparent, iconIndex);

                        // Icon files are used at their loaded size. Other images must be at most
                        // 440 pixels on a side when no crop size is given. For example, a 24x24
                        // file with no crop numbers gives a 24x24 image, and "0 0 16 16" takes its
                        // top-left 16x16.
                        if (!isIconFile)
                        {
                            if (cropWidth == -1)
                            {
                                if (tmpBitmap.Width > 440)
                                {
                                    Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidImageSize, line);
                                    return;
                                }
                                cropWidth = tmpBitmap.Width;
                            }

                            if (cropHeight == -1)
                            {
                                if (tmpBitmap.Height > 440)
                                {
                                    Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidImageSize, line);
                                    return;
                                }
                                cropHeight = tmpBitmap.Height;
                            }

                            if (cropWidth < 16 || cropHeight < 16 || cropWidth > tmpBitmap.Width || cropHeight > tmpBitmap.Height) {
                                Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidImageSize, line);
                                return;
                            }

                            // Copies the cropWidth by cropHeight region starting at cropX,cropY into a
                            // new bitmap of exactly that size, so the button shows the crop, not the
                            // whole file.
                            var tmp = new Bitmap(cropWidth, cropHeight);
                            using (var graphics = Graphics.FromImage(tmp)) {
                                graphics.DrawImage(tmpBitmap, new Rectangle(0, 0, cropWidth, cropHeight), new Rectangle(cropX, cropY, cropWidth, cropHeight), GraphicsUnit.Pixel);
                            }
                            tmpBitmap = tmp;
                        }
                    }

                    // Used when an "@" window is not a picture window, so the button still gets a
                    // 22x22 image.
                    if (tmpBitmap == null)
                    {
                        tmpBitmap = new Bitmap(22, 22);
                    }

                    // AutoSize is off and ImageScaling is None, so the image keeps its pixel size,
                    // and the button is the image plus 4 pixels, plus 2 more when isOpen. For
                    // example, a 16x16 image with isOpen gives a 22x22 button. isOpen is true
                    // unless a picture window says otherwise.
                    var cd = new CustomToolStripButton {
                        Alignment = (alignment == 1 ? ToolStripItemAlignment.Right : ToolStripItemAlignment.Left), Name = tn,
                        ImageScaling = ToolStripItemImageScaling.None, DisplayStyle = ToolStripItemDisplayStyle.Image, ToolTipText = td,
                        AutoSize = false, Width = (tmpBitmap.Size.Width + 4 + (isOpen ? 2 : 0)),
                        Height = (tmpBitmap.Size.Height + 4 + (isOpen ? 2 : 0)), Image = tmpBitmap
                    };
                    // Command, Menu and IconFile are what $toolbar later returns for .alias,
                    // .popup and .iconfile.
                    cd.Click += ToolStripDialogOnClick;
                    cd.Command = tc;
                    cd.Menu = tr;
                    cd.IconFile = tf;

                    // When the shared toolbar-button background file exists, each new button uses
                    // it, with the configured layout.
                    if (File.Exists(Backgrounds.ToolbarButtonFile))
                    {
                        cd.BackgroundImageLayout = Backgrounds.ToolbarButtonLayout;
                        cd.BackgroundImage = Files.ImageFromFile(Backgrounds.ToolbarButtonFile);
                    }

                    // The calling script's path is stored so a click later parses the command in a
                    // CoreScript made from that file. When there is no script, the path is empty.
                    cd.FileName = script != null ? script.FullPath : string.Empty;

                    // -i inserts at the clamped 0-based position; -a appends to the end.
                    if (opt_l)
                        Options.Options.MainForm.Toolbar.Items.Insert(pos, cd);
                    else
                        Options.Options.MainForm.Toolbar.Items.Add(cd);
                }
                // The add path ends here even when no button was made, for example when the label
                // was empty or already in use.
                return;
            }

            // Restyling finds the target by 1-based position when one was given, and by label
            // otherwise. A position outside 1 to Count is an error.
            ToolStripItem item = null;
            if (pos > -1)
            {
                pos--;
                if (Options.Options.MainForm.Toolbar.Items.Count > 0 && pos > -1 && pos < Options.Options.MainForm.Toolbar.Items.Count)
                {
                    item = Options.Options.MainForm.Toolbar.Items[pos];
                }
                else
                {
                    Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidParameters, line);
                    return;
                }
            }
            else if (Options.Options.MainForm.Toolbar.Items.ContainsKey(tn))
            {
                item = Options.Options.MainForm.Toolbar.Items[tn];
            }

            if (item == null)
            {
                // With neither a position nor a label, -c or -r alone count as complete commands.
                // Any other switch set reports insufficient parameters.
                if (string.IsNullOrEmpty(tn))
                {
                    if (opt_c || opt_i)
                        return;

                    Scripting.ShowScriptError(script, "/toolbar: " + Language.InsufficientParameters, line);
                    return;
                }

                Scripting.ShowScriptError(script, "/toolbar: " + String.Format(Language.NoSuchLabel0, tn), line);
                return;
            }

            //Style a toolbar button 
            if (alignment > -1) item.Alignment = (alignment == 1 ? ToolStripItemAlignment.Right : ToolStripItemAlignment.Left);

            // -t takes the next split argument as the new tooltip. Each option below reads the
            // next argument in this fixed order: -t, -p, -l, then -o.
            if (opt_t)
            {
                if (i >= split.Count)
                {
                    Scripting.ShowScriptError(script, "/toolbar: " + Language.InsufficientParameters, line);
                    return;
                }

                item.ToolTipText = split[i];
                i++;
            }

            var co = string.Empty;

            // -p replaces the item's image. Its source and optional crop numbers are parsed in the
            // same way as when adding a button.
            if (opt_p)
            {
                if (i >= split.Count)
                {
                    Scripting.ShowScriptError(script, "/toolbar: " + Language.InsufficientParameters, line);
                    return;
                }

                var isIconFile = false;
                co = split[i];
                i++;

                var cropX = 0;
                var cropY = 0;
                var cropWidth = -1;
                var cropHeight = -1;

                if ((i < split.Count) && Num.IsNumeric(split[i]))
                {
                    if (isIconFile)
                    {
                        Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidParameters, line);
                        return;
                    }

                    cropX = Num.ToInt(split[i], -1);
                    i++;
                }

                if ((i < split.Count) && Num.IsNumeric(split[i]))
                {
                    cropY = Num.ToInt(split[i], -1);
                    i++;
                }

                if ((i < split.Count) && Num.IsNumeric(split[i]))
                {
                    cropWidth = Num.ToInt(split[i], -1);
                    i++;
                }

                if ((i < split.Count) && Num.IsNumeric(split[i]))
                {
                    cropHeight = Num.ToInt(split[i], -1);
                    i++;
                }

                // An "@" source must name an open window. Only picture windows supply a bitmap,
                // with the crop defaulting to the full bitmap and the same 16-pixel minimum.
                if (co.StartsWith("@", StringComparison.Ordinal))
                {
                    if (!WindowControl.ContainsWindow(co))
                    {
                        Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidWindow, line);
                        return;
                    }

                    var ffw = WindowControl.GetFormWindow(co);

                    if (ffw != null && ffw.PictureWindow == true)
                    {
                        cropWidth = (cropWidth == -1) ? ffw.BitmapSize.Width : cropWidth;
                        cropHeight = (cropHeight == -1) ? ffw.BitmapSize.Height : cropHeight;

                        tmpBitmap = ffw.GetBitmap(cropX, cropY, cropWidth, cropHeight);

                        if (cropWidth < 16 || cropHeight < 16 || cropWidth > tmpBitmap.Width || cropHeight > tmpBitmap.Height)
                        {
                            Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidImageSize, line);
                            return;
                        }

                        isOpen = ffw.InternalBorder;
                    }
                }
                else
                {
                    // Not a picture in a window . .So, load the image from file (resize, whatever)
                    co = Files.FindPath(co);

                    if (!File.Exists(co))
                    {
                        Scripting.ShowScriptError(script, string.Format("/toolbar: " + Language.NoSuchFile0, co), line);
                        return;
                    }

                    // For file sources, the path is also stored as IconFile on custom buttons, so
                    // .iconfile reflects the new image.
                    var tlb = item as CustomToolStripButton;
                    if (tlb != null) tlb.IconFile = co;

                    // Icon files skip the 440-pixel limit and cropping, as in the add path.
                    isIconFile = (co.EndsWith(".ico", StringComparison.Ordinal) || co.EndsWith(".exe", StringComparison.Ordinal) || co.EndsWith(".dll", StringComparison.Ordinal));

                    tmpBitmap = Files.ImageFromFile(co, transparent, iconIndex);

                    if (!isIconFile)
                    {
                        if (cropWidth == -1)
                        {
                            if (tmpBitmap.Width > 440)
                            {
                                Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidImageSize, line);
                                return;
                            }
                            cropWidth = tmpBitmap.Width;
                        }

                        if (cropHeight == -1)
                        {
                            if (tmpBitmap.Height > 440)
                            {
                                Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidImageSize, line);
                                return;
                            }
                            cropHeight = tmpBitmap.Height;
                        }

                        if (cropWidth < 16 || cropHeight < 16 || cropWidth > tmpBitmap.Width || cropHeight > tmpBitmap.Height)
                        {
                            Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidImageSize, line);
                            return;
                        }

                        var tmp = new Bitmap(cropWidth, cropHeight);
                        using (var graphics = Graphics.FromImage(tmp)) {
                            graphics.DrawImage(tmpBitmap, new Rectangle(0, 0, cropWidth, cropHeight), new Rectangle(cropX, cropY, cropWidth, cropHeight), GraphicsUnit.Pixel);
                        }
                        tmpBitmap = tmp;
                    }
                }

                if (tmpBitmap == null) {
                    tmpBitmap = new Bitmap(22, 22);
                } else {
                    // After loading, cropWidth and cropHeight take the size of the bitmap actually
                    // set. This way the new width and height also fit icon files and picture-window
                    // images that were not cropped.
                    cropWidth = tmpBitmap.Width;
                    cropHeight = tmpBitmap.Height;
                }

                // Resizing is attempted but any exception is ignored. The new image is still
                // assigned either way.
                try {
                    item.Width = (cropWidth + 4 + (isOpen ? 2 : 0));
                    item.Height = (cropHeight + 4 + (isOpen ? 2 : 0));
                } catch (Exception) {
                    
                }
                item.Image = tmpBitmap;

                // required to refresh the image
                item.Invalidate();
            }


            // -l sets the command to the next argument, which must be empty or start with "/".
            // Only CustomToolStripButton items store it; the argument is used up either way.
            if (opt_g) {
                if (i >= split.Count) {
                    Scripting.ShowScriptError(script, "/toolbar: " + Language.InsufficientParameters, line);
                    return;
                }

                if (!string.IsNullOrEmpty(split[i]) && !split[i].StartsWith("/", StringComparison.Ordinal)) {
                    Scripting.ShowScriptError(script, "/toolbar: " + Language.InvalidParameters, line);
                    return;
                }
                var tlb = item as CustomToolStripButton;
                if (tlb != null) tlb.Command = split[i];

                i++;
            }


            // -o sets the popup source, using the same "@" and file rules as when adding. A
            // missing file is reported but does not stop the rest of the command.
            if (opt_h) {
                if (i >= split.Count) {
                    Scripting.ShowScriptError(script, "/toolbar: " + Language.InsufficientParameters, line);
                    return;
                }

                var popupMenu = split[i];
                if (!string.IsNullOrEmpty(popupMenu) && !popupMenu.StartsWith("@", StringComparison.Ordinal)) {
                    popupMenu = Files.FindPath(popupMenu);
                    if (!File.Exists(popupMenu)) {
                        Scripting.ShowScriptError(script, "/toolbar: " + string.Format(Language.NoSuchFile0, popupMenu), line);
                    }
                }

                var tlb = item as CustomToolStripButton;
                if (tlb != null) tlb.Menu = popupMenu;

                i++;
            }

            // -u repaints the window named by the -p source. It only takes effect when -p named an
            // open window.
            if (opt_u && !string.IsNullOrEmpty(co) && WindowControl.ContainsWindow(co)) {
                var ffw = WindowControl.GetFormWindow(co);
                if (ffw != null) ffw.Invalidate();
            }

            //set Enabled
            if (opt_e) item.Enabled = true;
            //set disabled
            if (opt_b) item.Enabled = false;
            //show the button
            if (opt_w) item.Visible = true;
            //hide the button
            if (opt_h_t) item.Visible = false;

            //unselect a toolbar button
            if (checkStyle == 0) {
                var wtb = item as ToolStripButton;
                if (wtb != null) wtb.Checked = false;
            }

            //select a toolbar button
            if (checkStyle == 1) {
                var wtb = item as ToolStripButton;
                if (wtb != null) wtb.Checked = true;
            }
        }

        /// <summary>
        /// Runs the clicked button's stored command. Items that are not CustomToolStripButton, and
        /// buttons with an empty command, are ignored.
        /// </summary>
        private static void ToolStripDialogOnClick(object sender, EventArgs e) {
            var tsBtn = sender as CustomToolStripButton;
            if (tsBtn == null || string.IsNullOrEmpty(tsBtn.Command)) return;

            // The command is parsed into a new CoreScript built from the file name stored when the
            // button was created, so each click parses it again.
            var cs = new CoreScript(tsBtn.FileName);

            Parser.Parse(cs, tsBtn.Command.TrimStart(new[] { '/' }), 1, false);

            var ffw = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            // The server and channel come from the currently selected window. When that window is
            // not a form window, the server is null.
            var srv = ffw != null ? ffw.Server : null;
            var chan = Scripting.FindChannel(ffw);

            // The event is raised only when Grouping.CheckGroup returns true for the parsed
            // script. It gets empty parameter lists and new variable tables, so no state is
            // carried over from earlier clicks.
            if (Grouping.CheckGroup(cs)) {
                Scripting.OnEvent(new Script(cs), string.Empty, 0L, string.Empty, null, chan, srv,
                                  WindowControl.SelectedWindow, new string[0], new string[0],
                                  new string[0], new string[0], new string[0], new string[0],
                                  new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
                                  new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                  new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                  new List<string>(), new List<Scripting.Calias>(), new List<ModeParser.ModesStruct>(),
                                  null, null, false, true, string.Empty, false, string.Empty);
            }
        }
    }
}
