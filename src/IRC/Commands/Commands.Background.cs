/*
 * Runs a script command that sets, re-lays-out, clears or exports background images for a chat
 * window and for the main form, its toolbar, menubar, status bar, switchbar, tree bar and their
 * buttons. A single dash-prefixed flag word chooses the targets, an ImageLayout and a mode (set
 * image, layout only, clear, import). The method then resolves the named, active or status window
 * and changes it, and after that handles each flagged main-form element in a fixed order. Element
 * changes go into Options.Backgrounds or the controls and are written with Files.SaveConfig under
 * the "Backgrounds" section. Missing arguments and files are reported through
 * Scripting.ShowScriptError, while image load or assignment failures are only logged with
 * Tools.SDebug.
 */
namespace ZensaLix.IRC.Commands
{
    using ZensaLix;
    using ZensaLix.GUI;
    using ZensaLix.GUI.Controls;
    using ZensaLix.IRC.Client;
    using ZensaLix.IRC.Core;
    using ZensaLix.IRC.Scripting;
    using ZensaLix.Utils;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    internal static partial class Commands
    {
        /// <summary>
        /// Handles the background command: window is the caller's current window (used by -a),
        /// server is used both to look up windows and for its Name (used by -s), and script with
        /// line are passed through only for error reporting.
        /// </summary>
        internal static void Background(string[] param, string window, Server server, Script script, int line)
        {
            // The parameters are joined and re-split with Strings.SplitQuotes, and parsing starts
            // at index 1, so args[0] is never read here.
            List<string> args = Strings.SplitQuotes(string.Join(" ", param), false);
            int i = 1;
            bool activeWindow = false, main = false, statusWindow = false,
                toolbar = false, toolbarButtons = false, switchbar = false, switchbarButtons = false,
                treebar = false, clear = false, statusbar = false, menubar = false;
            ImageLayout layout = ImageLayout.Center;
            bool filename = true;
            bool setLayout = false, import = false;
            // Only args[1] can hold flags, and only when it begins with '-'; a dash word in any
            // later position is taken as a window name or file path.
            if (i < args.Count && !string.IsNullOrEmpty(args[i]) && args[i][0] == '-')
            {
                for (int ii = 0; ii < args[i].Length; ii++)
                {
                    // Every character of the flag word is examined, including the leading '-', and
                    // characters with no case are ignored. Layout letters overwrite each other, so
                    // the last one wins: "-cr" ends with Stretch.
                    switch (args[i][ii])
                    {
                        // Any target letter clears filename, which means no window-name argument
                        // is expected before the file path.
                        case 'a': filename = false; activeWindow = true; break;
                        case 'b': filename = false; treebar = true; break;
                        case 'c': layout = ImageLayout.Center; setLayout = true; break;
                        // 'd' and 'g' only suppress the window-name argument and select no target
                        // in this method.
                        case 'd': filename = false; break;
                        case 'e': import = true; break;
                        case 'f': layout = ImageLayout.Zoom; setLayout = true; break;
                        case 'g': filename = false; break;
                        case 'h': filename = false; switchbar = true; break;
                        case 'o': filename = false; switchbarButtons = true; break;
                        case 'l': filename = false; toolbar = true; break;
                        case 'm': filename = false; main = true; break;
                        case 'n': layout = ImageLayout.None; setLayout = true; break;
                        case 'r': layout = ImageLayout.Stretch; setLayout = true; break;
                        case 's': filename = false; statusWindow = true; break;
                        case 't': layout = ImageLayout.Tile; setLayout = true; break;
                        case 'u': filename = false; toolbarButtons = true; break;
                        case 'x': clear = true; break;
                        case 'y': filename = false; statusbar = true; break;
                        case 'z': filename = false; menubar = true; break;
                    }
                }
                // Step past the flag word so args[i] now points at the window name or the file
                // path.
                i++;
            }

            string win = String.Empty;
            Image img = null;
            // With no target letter, the next argument is a window name and the one after it is
            // the file: for args[1]="-f", args[2]="#chan", args[3]="pic.jpg", win becomes "#chan"
            // with Zoom layout.
            if (filename)
            {
                if (i >= args.Count)
                {
                    // A layout-only request such as args[1]="-t" with nothing after it ends
                    // silently, while any other request missing the window name is reported as an
                    // error.
                    if (!setLayout)
                    {
                        Scripting.ShowScriptError(script, "/background: " + Language.InsufficientParameters, line);
                    }
                    return;
                }
                win = args[i];
                i++;
            }
            else if (activeWindow)
            {
                // -a takes priority over -s when both are given, because this branch is checked
                // first.
                win = window;
            }
            else if (statusWindow)
            {
                // The status window is looked up by the server's Name, through the same FindWindow
                // call as a named window.
                win = server.Name;
            }
            // setLayout survives only when no file path follows. With args[1]="-mr" and
            // args[2]="bg.png", setLayout becomes false and the image is set with Stretch layout;
            // with "-mr" alone, only the layout changes.
            string fname = i >= args.Count ? string.Empty : args[i];
            setLayout = setLayout && string.IsNullOrEmpty(fname);
            if (!string.IsNullOrEmpty(fname))
            {
                try
                {
                    // The image is loaded once and shared by the window and every flagged element.
                    // If loading throws, img stays null and the later branches still assign that
                    // null and store the path.
                    img = Files.ImageFromFile(fname);
                }
                catch (Exception ex)
                {
                    Tools.SDebug("/background: " + ex.Message);
                }
            }
            if (!string.IsNullOrEmpty(win))
            {
                // If no window matches, the method returns here, so any element targets given in
                // the same flag word are not processed either.
                FormWindow fw = WindowControl.FindWindow(win, server);
                if (fw == null)
                {
                    return;
                }
                // Clearing removes the window's image and its custom marker, and redraws both the
                // form and its text view. Because the method returns here, element targets given
                // in the same command are not cleared.
                if (clear)
                {
                    fw.CustomBackgroundFile = string.Empty;
                    fw.CustomBackground = false;
                    fw.BackgroundImage = null;
                    fw.Invalidate();
                    if (fw.TextView != null)
                    {
                        fw.TextView.Invalidate();
                    }
                    return;
                }
                // Import copies this window's custom background into the channel defaults in
                // Options.Backgrounds and saves the path and layout. A window without a custom
                // background leaves the defaults unchanged.
                if (import)
                {
                    if (!fw.CustomBackground)
                    {
                        return;
                    }
                    Options.Backgrounds.ChannelBackgroundImage = fw.BackgroundImage;
                    Options.Backgrounds.ChannelBackgroundLayout = fw.BackgroundImageLayout;
                    Files.SaveConfig("Backgrounds", "CBackgroundimg", fw.CustomBackgroundFile);
                    // The layout is saved from the value just copied into Options, which is the
                    // window's own layout and not one parsed from the flags.
                    Files.SaveConfig("Backgrounds", "BgLayout", Options.Backgrounds.ChannelBackgroundLayout.ToString());
                    return;
                }
                // A layout-only change touches just BackgroundImageLayout. It stores no path and
                // sets no custom marker, and nothing is written to the config.
                if (setLayout)
                {
                    fw.BackgroundImageLayout = layout;
                    fw.Invalidate();
                    if (fw.TextView != null)
                    {
                        fw.TextView.Invalidate();
                    }
                    return;
                }
                // An empty fname also fails this check. For example, args[1]="#chan" with nothing
                // after it reaches here with fname empty and reports NoSuchFile0 with an empty
                // name.
                if (!File.Exists(fname))
                {
                    Scripting.ShowScriptError(script, string.Format("/background: " + Language.NoSuchFile0, fname), line);
                    return;
                }

                // A failed assignment is only logged, and the path, custom marker and layout below
                // are still recorded.
                try
                {
                    fw.BackgroundImage = img;
                }
                catch (Exception ex)
                {
                    Tools.SDebug("/background: " + ex.Message);
                }
                fw.CustomBackgroundFile = fname;
                fw.CustomBackground = true;
                fw.BackgroundImageLayout = layout;
                // The text view is redrawn separately because invalidating the form does not cover
                // it here; TextView may be null, hence the check.
                fw.Invalidate();
                if (fw.TextView != null)
                {
                    fw.TextView.Invalidate();
                }
            }

            #region Options

            // Element targets run in this order: main, toolbar, menubar, statusbar, switchbar,
            // treebar, toolbar buttons, switchbar buttons. Each clear or layout-only branch
            // returns, so "-mlx" clears only the main background and leaves the toolbar as it is.
            if (main)
            {
                if (clear)
                {
                    // The main background is kept in Options.Backgrounds, and invalidating
                    // MainForm makes it repaint from there.
                    Options.Backgrounds.MainBgFile = string.Empty;
                    Options.Backgrounds.MainBackgroundImage = null;
                    Options.Options.MainForm.Invalidate();
                    // An empty BackgroundImg value is written so the cleared state persists in the
                    // config.
                    Files.SaveConfig("Backgrounds", "BackgroundImg", string.Empty);
                    return;
                }
                if (setLayout)
                {
                    Options.Backgrounds.MainBackgroundLayout = layout;
                    Options.Options.MainForm.Invalidate();
                    // The layout is saved under its own key, so a later layout-only change keeps
                    // the stored image path.
                    Files.SaveConfig("Backgrounds", "MainBgLayout", layout.ToString());
                    return;
                }
                // A missing file stops here before anything changes, so the previous main
                // background and its saved path stay in place.
                if (!File.Exists(fname))
                {
                    Scripting.ShowScriptError(script, string.Format("/background: " + Language.NoSuchFile0, fname), line);
                    return;
                }
                try
                {
                    Options.Backgrounds.MainBackgroundImage = img;
                }
                catch (Exception ex)
                {
                    Tools.SDebug("/background: " + ex.Message);
                }
                Options.Backgrounds.MainBgFile = fname;
                // The parsed layout is applied even when no layout letter was given; it then
                // defaults to Center.
                Options.Backgrounds.MainBackgroundLayout = layout;
                Options.Options.MainForm.Invalidate();
                // The path and the layout are saved as two separate keys, matching the keys used
                // by the clear and layout-only branches above.
                Files.SaveConfig("Backgrounds", "BackgroundImg", Options.Backgrounds.MainBgFile);
                Files.SaveConfig("Backgrounds", "MainBgLayout", layout.ToString());
            }
            // The toolbar's image and layout are set directly on the control, while only the file
            // path is kept in Options.Backgrounds.
            if (toolbar)
            {
                if (clear)
                {
                    Options.Backgrounds.ToolbarFile = string.Empty;
                    // Only the toolbar's own background is cleared here; backgrounds of its
                    // individual buttons are handled by the toolbar-button branch.
                    Options.Options.MainForm.Toolbar.BackgroundImage = null;
                    Options.Options.MainForm.Toolbar.Invalidate();
                    Files.SaveConfig("Backgrounds", "TbBackground", string.Empty);
                    return;
                }
                if (setLayout)
                {
                    Options.Options.MainForm.Toolbar.BackgroundImageLayout = layout;
                    Options.Options.MainForm.Toolbar.Invalidate();
                    Files.SaveConfig("Backgrounds", "TbBgLayout", layout.ToString());
                    return;
                }
                // Same missing-file check as the main target: nothing changes and an error is
                // shown for the given path.
                if (!File.Exists(fname))
                {
                    Scripting.ShowScriptError(script, string.Format("/background: " + Language.NoSuchFile0, fname), line);
                    return;
                }
                try
                {
                    Options.Options.MainForm.Toolbar.BackgroundImage = img;
                }
                catch (Exception ex)
                {
                    Tools.SDebug("/background: " + ex.Message);
                }
                Options.Backgrounds.ToolbarFile = fname;
                Options.Options.MainForm.Toolbar.BackgroundImageLayout = layout;
                Options.Options.MainForm.Toolbar.Invalidate();
                Files.SaveConfig("Backgrounds", "TbBackground", Options.Backgrounds.ToolbarFile);
                Files.SaveConfig("Backgrounds", "TbBgLayout", layout.ToString());

            }
            // Menubar handling follows the toolbar pattern, with its own config keys MbBackground
            // and MbBgLayout.
            if (menubar)
            {
                if (clear)
                {
                    Options.Backgrounds.MenubarFile = string.Empty;
                    Options.Options.MainForm.Menubar.BackgroundImage = null;
                    Options.Options.MainForm.Menubar.Invalidate();
                    Files.SaveConfig("Backgrounds", "MbBackground", string.Empty);
                    return;
                }
                if (setLayout)
                {
                    Options.Options.MainForm.Menubar.BackgroundImageLayout = layout;
                    Options.Options.MainForm.Menubar.Invalidate();
                    Files.SaveConfig("Backgrounds", "MbBgLayout", layout.ToString());
                    return;
                }
                // This branch goes straight to the assignment. When fname is empty or failed to
                // load, img is null, so the menubar image is removed and the empty or unreadable
                // path is stored and saved.
                try
                {
                    Options.Options.MainForm.Menubar.BackgroundImage = img;
                }
                catch (Exception ex)
                {
                    Tools.SDebug("/background: " + ex.Message);
                }
                Options.Backgrounds.MenubarFile = fname;
                Options.Options.MainForm.Menubar.BackgroundImageLayout = layout;
                Options.Options.MainForm.Menubar.Invalidate();
                Files.SaveConfig("Backgrounds", "MbBackground", Options.Backgrounds.MenubarFile);
                Files.SaveConfig("Backgrounds", "MbBgLayout", layout.ToString());
            }
            // Status bar handling follows the same pattern as the menubar, including the direct
            // assignment without a file check, with keys StBackground and StBgLayout.
            if (statusbar)
            {
                if (clear)
                {
                    Options.Backgrounds.StatusbarFile = string.Empty;
                    Options.Options.MainForm.Statusbar.BackgroundImage = null;
                    Options.Options.MainForm.Statusbar.Invalidate();
                    Files.SaveConfig("Backgrounds", "StBackground", string.Empty);
                    return;
                }
                if (setLayout)
                {
                    Options.Options.MainForm.Statusbar.BackgroundImageLayout = layout;
                    Options.Options.MainForm.Statusbar.Invalidate();
                    Files.SaveConfig("Backgrounds", "StBgLayout", layout.ToString());
                    return;
                }
                try
                {
                    Options.Options.MainForm.Statusbar.BackgroundImage = img;
                }
                catch (Exception ex)
                {
                    Tools.SDebug("/background: " + ex.Message);
                }
                Options.Backgrounds.StatusbarFile = fname;
                Options.Options.MainForm.Statusbar.BackgroundImageLayout = layout;
                Options.Options.MainForm.Statusbar.Invalidate();
                Files.SaveConfig("Backgrounds", "StBackground", Options.Backgrounds.StatusbarFile);
                Files.SaveConfig("Backgrounds", "StBgLayout", layout.ToString());
            }
            // Switchbar handling applies only to the bar itself; the switchbar buttons are handled
            // by their own branch further down. Keys are CbBackground and CbBgLayout.
            if (switchbar)
            {
                if (clear)
                {
                    Options.Backgrounds.SwitchbarFile = string.Empty;
                    Options.Options.MainForm.Switchbar.BackgroundImage = null;
                    Options.Options.MainForm.Switchbar.Invalidate();
                    Files.SaveConfig("Backgrounds", "CbBackground", string.Empty);
                    return;
                }
                if (setLayout)
                {
                    Options.Options.MainForm.Switchbar.BackgroundImageLayout = layout;
                    Options.Options.MainForm.Switchbar.Invalidate();
                    Files.SaveConfig("Backgrounds", "CbBgLayout", layout.ToString());
                    return;
                }
                try
                {
                    Options.Options.MainForm.Switchbar.BackgroundImage = img;
                }
                catch (Exception ex)
                {
                    Tools.SDebug("/background: " + ex.Message);
                }
                Options.Backgrounds.SwitchbarFile = fname;
                Options.Options.MainForm.Switchbar.BackgroundImageLayout = layout;
                Options.Options.MainForm.Switchbar.Invalidate();
                Files.SaveConfig("Backgrounds", "CbBackground", Options.Backgrounds.SwitchbarFile);
                Files.SaveConfig("Backgrounds", "CbBgLayout", layout.ToString());
            }
            // The tree bar's image and layout-only value live in Options.Backgrounds rather than
            // on the control, and invalidating the tree bar makes it repaint with them. Keys are
            // SbBackground and SbBgLayout.
            if (treebar)
            {
                if (clear)
                {
                    Options.Backgrounds.TreebarFile = string.Empty;
                    // Clearing sets the stored tree bar image to null and then invalidates the
                    // tree bar so it redraws without it.
                    Options.Backgrounds.TreebarBackgroundImage = null;
                    Options.Options.MainForm.DockManager.Treebar.Invalidate();
                    Files.SaveConfig("Backgrounds", "SbBackground", string.Empty);
                    return;
                }
                if (setLayout)
                {
                    // A layout-only change updates the stored tree bar layout, whereas the
                    // set-image path below writes the layout onto the tree bar control itself.
                    Options.Backgrounds.TreebarBackgroundLayout = layout;
                    Options.Options.MainForm.DockManager.Treebar.Invalidate();
                    Files.SaveConfig("Backgrounds", "SbBgLayout", layout.ToString());
                    return;
                }
                try
                {
                    Options.Backgrounds.TreebarBackgroundImage = img;
                }
                catch (Exception ex)
                {
                    Tools.SDebug("/background: " + ex.Message);
                }
                Options.Backgrounds.TreebarFile = fname;
                // The set-image path puts the layout on the DockManager's tree bar control, not on
                // Options.Backgrounds.TreebarBackgroundLayout.
                Options.Options.MainForm.DockManager.Treebar.BackgroundImageLayout = layout;
                Options.Options.MainForm.DockManager.Treebar.Invalidate();
                Files.SaveConfig("Backgrounds", "SbBackground", Options.Backgrounds.TreebarFile);
                Files.SaveConfig("Backgrounds", "SbBgLayout", layout.ToString());
            }
            // Toolbar buttons are the toolbar items whose Name starts with "tsb", compared without
            // regard to case; all other items keep their backgrounds.
            if (toolbarButtons)
            {
                if (clear)
                {
                    Options.Backgrounds.ToolbarButtonFile = string.Empty;
                    // Only the matching items lose their images. The toolbar is invalidated once
                    // after the loop instead of once per item.
                    for (int i2 = 0; i2 < Options.Options.MainForm.Toolbar.Items.Count; i2++)
                    {
                        if (Options.Options.MainForm.Toolbar.Items[i2].Name.StartsWith("tsb", StringComparison.OrdinalIgnoreCase))
                        {
                            Options.Options.MainForm.Toolbar.Items[i2].BackgroundImage = null;
                        }
                    }
                    Options.Options.MainForm.Toolbar.Invalidate();
                    Files.SaveConfig("Backgrounds", "TbbBackground", string.Empty);
                    return;
                }
                if (setLayout)
                {
                    for (int i2 = 0; i2 < Options.Options.MainForm.Toolbar.Items.Count; i2++)
                    {
                        if (Options.Options.MainForm.Toolbar.Items[i2].Name.StartsWith("tsb", StringComparison.OrdinalIgnoreCase))
                        {
                            Options.Options.MainForm.Toolbar.Items[i2].BackgroundImageLayout = layout;
                        }
                    }
                    Options.Options.MainForm.Toolbar.Invalidate();
                    Files.SaveConfig("Backgrounds", "TbbBgLayout", layout.ToString());
                    return;
                }
                // The file check comes before the loop, so a missing file leaves every button
                // unchanged.
                if (!File.Exists(fname))
                {
                    Scripting.ShowScriptError(script, string.Format("/background: " + Language.NoSuchFile0, fname), line);
                    return;
                }
                for (int i2 = 0; i2 < Options.Options.MainForm.Toolbar.Items.Count; i2++)
                {
                    if (Options.Options.MainForm.Toolbar.Items[i2].Name.StartsWith("tsb", StringComparison.OrdinalIgnoreCase))
                    {
                        // Layout is set before the image on each button, and a failed image
                        // assignment on one button is logged without stopping the loop over the
                        // rest.
                        Options.Options.MainForm.Toolbar.Items[i2].BackgroundImageLayout = layout;
                        try
                        {
                            Options.Options.MainForm.Toolbar.Items[i2].BackgroundImage = img;
                        }
                        catch (Exception ex)
                        {
                            Tools.SDebug("/background: " + ex.Message);
                        }
                    }
                }
                Options.Backgrounds.ToolbarButtonFile = fname;
                // Unlike the toolbar itself, the button layout is also kept in
                // Options.Backgrounds, and that stored value is what gets saved.
                Options.Backgrounds.ToolbarButtonLayout = layout;
                Options.Options.MainForm.Toolbar.Invalidate();
                Files.SaveConfig("Backgrounds", "TbbBackground", Options.Backgrounds.ToolbarButtonFile);
                Files.SaveConfig("Backgrounds", "TbbBgLayout", Options.Backgrounds.ToolbarButtonLayout.ToString());
            }
            // Switchbar buttons are picked by type rather than by name: only items that are
            // SwitchbarButton instances are changed.
            if (switchbarButtons)
            {
                if (clear)
                {
                    Options.Backgrounds.SwitchbarButtonsFile = string.Empty;
                    for (int i2 = 0; i2 < Options.Options.MainForm.Switchbar.Items.Count; i2++)
                    {
                        // The pattern match both filters the items and gives a typed reference, so
                        // items of any other type are skipped.
                        if (Options.Options.MainForm.Switchbar.Items[i2] is SwitchbarButton button)
                        {
                            button.BackgroundImage = null;
                        }
                    }
                    Options.Options.MainForm.Switchbar.Invalidate();
                    Files.SaveConfig("Backgrounds", "SwitcbarButtonsBackground", string.Empty);
                    return;
                }
                if (setLayout)
                {
                    for (int i2 = 0; i2 < Options.Options.MainForm.Switchbar.Items.Count; i2++)
                    {
                        if (Options.Options.MainForm.Switchbar.Items[i2] is SwitchbarButton button)
                        {
                            button.BackgroundImageLayout = layout;
                        }
                    }
                    Options.Options.MainForm.Switchbar.Invalidate();
                    Files.SaveConfig("Backgrounds", "SwitcbarButtonsLayout", layout.ToString());
                    return;
                }
                // As with toolbar buttons, a missing file is reported before any button is
                // touched.
                if (!File.Exists(fname))
                {
                    Scripting.ShowScriptError(script, string.Format("/background: " + Language.NoSuchFile0, fname), line);
                    return;
                }
                for (int i2 = 0; i2 < Options.Options.MainForm.Switchbar.Items.Count; i2++)
                {
                    if (Options.Options.MainForm.Switchbar.Items[i2] is SwitchbarButton button)
                    {
                        // Each matching button gets the same layout and the same shared img
                        // instance.
                        button.BackgroundImageLayout = layout;
                        try
                        {
                            button.BackgroundImage = img;
                        }
                        catch (Exception ex)
                        {
                            Tools.SDebug("/background: " + ex.Message);
                        }
                    }
                }
                // The path and layout are stored in Options.Backgrounds and then saved, so the
                // config matches what the buttons now show.
                Options.Backgrounds.SwitchbarButtonsFile = fname;
                Options.Backgrounds.SwitchbarButtonsBackgroundLayout = layout;
                Options.Options.MainForm.Switchbar.Invalidate();
                // The key names used here are the same ones the clear and layout-only branches
                // above write, so all three modes update one pair of settings.
                Files.SaveConfig("Backgrounds", "SwitcbarButtonsBackground", Options.Backgrounds.SwitchbarButtonsFile);
                Files.SaveConfig("Backgrounds", "SwitcbarButtonsLayout", Options.Backgrounds.SwitchbarButtonsBackgroundLayout.ToString());
            }

            #endregion
        }
    }
}
