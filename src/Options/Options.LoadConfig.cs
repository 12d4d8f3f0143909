/*
 * Reads config.ini into key=value lines, sends each lower-cased key to the static option holder it
 * sets, then runs the dependent loaders and recolours every open window, dock, grid and bar from
 * the colours that result. Most cases write static fields directly. A few values are gathered into
 * locals and applied only after the loop, so they take effect once the whole file has been seen.
 * FirstRunOptions is shared with post-loop loaders that read it again, and it is cleared only
 * after they run, so the next call reads the file afresh. FirstLoad gates one-time work and is
 * cleared near the end, just before a version-based migration that stamps the config.
 */
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Proxy;
using ZensaLix.IRC.Core.IRCv3;
using ZensaLix.IRC.Away;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.GUI;
using ZensaLix.GUI.Docking;
using ZensaLix.GUI.Toasts;
using ZensaLix.MediaPlayers;
using Toolbar = ZensaLix.GUI.Controls.Toolbar;
using Sysinfo = ZensaLix.Utils.Sysinfo;

namespace ZensaLix.Options
{
    /// <summary>
    /// Applies the saved settings to the static option holders and then pushes the resulting
    /// colours, fonts and layout onto every open window. All state here is static, so each call
    /// overwrites what the previous call set.
    /// </summary>
    internal static partial class Options
    {
        #region Public Methods

        /// <summary>
        /// Called at startup and again on reload. Keys gated on FirstLoad (scroll positions,
        /// toolbar items, the last update check, remote IP and host) are applied only on the first
        /// call, because FirstLoad is cleared near the end. Settings read into locals are applied
        /// after the loop, so the position of their keys in the file does not matter.
        /// </summary>
        internal static void LoadConfig()
        {
            // Set only when an updateinterval line holds a value different from the current one.
            // It lets a reload recompute the next update check without waiting for the first load.
            bool intervalChanged = false;
            // True only when a lastupdatecheck line was applied on the first load. Without one,
            // the current time is stored as the last check further down.
            bool updateCheckLoaded = false;
            // Set when the marker size or line spacing actually changed. It triggers
            // Messages.UpdateFonts after the loop instead of on every line.
            bool updateFonts = false;
            // Any ddeserver line sets this, whatever its value, and that stops Dde.RegisterDde
            // from being called after the loop. In that case the ddeserver case restarts DDE
            // itself when its state differs from the registered one.
            bool ddeServerSet = false;
            // The main text font, and the fallback for the editbox and topic box when those keys
            // are absent or empty. It is applied only after the loop.
            string defaultEnetryFont = @"Verdana,9,0";
            // Both stay empty unless their keys appear. That emptiness is the signal used after
            // the loop to substitute the main font, so an editboxfont line with an empty value
            // behaves the same as no line at all.
            string txtboxFont = string.Empty, topicboxFont = string.Empty;
            // Border style and titlebar visibility start from their current values and are written
            // back only after the loop. A config without these keys keeps what is set now.
            var bordstyle = WindowOptions.BorderStyle;
            // The titlebar flag is copied now so that a config lacking showtitlebar writes the
            // current value back unchanged after the loop.
            var showTitlebar = WindowOptions.ShowTitlebar;
            // Inline images stay off unless a useinlineimages line turns them on. The include and
            // exclude strings are handed over together after the loop, so their order in the file
            // does not matter.
            var inlineEnabled = false;
            // Both filters start empty, so a reload whose file lacks these keys hands empty
            // strings to UpdateIncludeExclude and clears any filters set by an earlier load.
            string inlineexclude = string.Empty;
            // Only the last inlineimagesinclude line counts, because each line overwrites this
            // local.
            string inlineinclude = string.Empty;
            // Held back until the colours have been pushed to all windows, then assigned to
            // ThemeColors.UseDarkMode near the end.
            int textviewStyle = 0;

            // The config is always the fixed name config.ini inside Program.ConfDir.
            var configFile = Files.Combine(Program.ConfDir, "config.ini");
            // DccHosts entries are only ever added by the DccHosts_ keys in the default branch.
            // Clearing here keeps a reload from adding the same hosts twice.
            Dcc.DccHosts.Clear();
            // A single two-slot buffer is reused for every line: slot 0 is the key and slot 1 is
            // the value. The catch block reads slot 0 to report the failing key.
            var p = new string[2];
            // The file is read only when FirstRunOptions is empty. A caller can pre-fill the list
            // to apply lines without touching disk. The list is cleared at the end of this method,
            // so the next call reads the file again.
            if (FirstRunOptions.Count == 0)
            {
                // Filled by the out parameter of ReadFileInternal and tested only after the lock
                // has been released.
                bool fileReadError;
                // The read is done under LockObject so that no other holder of the same lock sees
                // FirstRunOptions half-assigned.
                lock (LockObject)
                {
                    FirstRunOptions = Files.ReadFileInternal(configFile, out fileReadError);
                }

                // Before the first successful load there are no settings to fall back on, so the
                // user is told and the process ends. On a later reload a read error just returns,
                // leaving the current settings in place.
                if (fileReadError)
                {
                    // ConfigLoaded stays false until a first read succeeds, so this check
                    // separates a failed startup from a failed reload.
                    if (!MainForm.ConfigLoaded)
                    {
                        RtlAwareBox.Show("There was an error reading the config file, AdiIRC will now close",
                            Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // IsClosing is set first so that shutdown paths can tell this exit apart
                        // from a normal one. Application.Exit only asks the message loops to end,
                        // while Environment.Exit ends the process at once, so nothing after this
                        // runs.
                        MainForm.IsClosing = true;
                        // The exit request is made first and the hard process exit follows, so
                        // both the message loops and the process are told to stop.
                        Application.Exit();
                        Environment.Exit(0);
                    }
                    // By this point only Dcc.DccHosts has been cleared. Every other setting keeps
                    // its value from the previous load, and none of the post-loop loaders or
                    // recolouring run.
                    return;
                }
            }

            // This is set only once a read has succeeded or the list was pre-filled. A failed
            // first read therefore keeps it false and takes the exit path above.
            MainForm.ConfigLoaded = true;

            // The whole loop sits inside one try. If a line throws, every line after it is
            // skipped, and the method then carries on with the post-loop loading using whatever
            // was applied so far.
            try
            {
                // Lines are applied in file order. When two lines set the same field, the later
                // one wins, except in cases that merge or compare values.
                for (var i = 0; i < FirstRunOptions.Count; i++)
                {
                    var configLine = FirstRunOptions[i];
                    // Only the first '=' splits the line. For example, "Quitmsg=a=b" gives the key
                    // "quitmsg" and the value "a=b".
                    var x = configLine.IndexOf(@"=", StringComparison.Ordinal);
                    // Lines with no '=' are skipped, which covers blank lines and section headers.
                    if (x <= -1) continue;
                    // Keys are lower-cased with the invariant culture, so every case label below
                    // must be written in lower case. The value keeps its original case.
                    p[0] = configLine.Substring(0, x).ToLowerInvariant();
                    // Steps past the '=' so the value starts at the next character. A line such as
                    // "Nick=" therefore gives an empty value, not a skipped line.
                    x++;
                    // The value is taken exactly as written, with no trimming. Only the cases that
                    // call Trim strip leading or trailing spaces.
                    p[1] = configLine.Substring(x, configLine.Length - x);
                    if (p[0].StartsWith(@"CONF_", StringComparison.OrdinalIgnoreCase))
                    {
                        // Drops the five-character "conf_" prefix, so "CONF_Nick=x" and "Nick=x"
                        // both reach the "nick" case. The test is already on the lower-cased key,
                        // so case plays no part in it.
                        p[0] = p[0].Substring(5);
                    }

                    // Keys that match no case fall to the default branch. That branch handles the
                    // indexed colour, event colour and DCC host prefixes and silently ignores
                    // anything else.
                    switch (p[0])
                    {
                        case "inlineimagesusetempfolder":
                            // Every Strings.IsBool assignment overwrites its flag outright. Unlike
                            // the Num.To* calls, there is no fallback to the current value, so
                            // whatever IsBool returns for the text becomes the setting.
                            InlineImages.UseTempFolder = Strings.IsBool(p[1]);
                            // Both the temp-folder flag and the cache-folder key recompute
                            // RealCacheFolder, so the result is the same whichever line comes
                            // first. With the flag on, images go to an AdiIRC folder inside the
                            // user's temp path.
                            InlineImages.RealCacheFolder = InlineImages.UseTempFolder
                                ? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "AdiIRC")
                                : InlineImages.CacheFolder;
                            break;
                        case "inlineimagescachefolder":
                            // The stored folder is whatever Files.FindPath returns for the text,
                            // so CacheFolder never holds the raw value from the file.
                            InlineImages.CacheFolder = Files.FindPath(p[1]);
                            InlineImages.RealCacheFolder = InlineImages.UseTempFolder
                                ? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "AdiIRC")
                                : InlineImages.CacheFolder;
                            break;
                        case "inlineimagesuseproxy":
                            // Only stored here. This method does not push it to any running image
                            // download.
                            InlineImages.UseProxy = Strings.IsBool(p[1]);
                            break;
                        case "useinlineimages":
                            // Held in a local and passed to InlineImages.LoadUrls after the loop,
                            // so a reload without this key passes false and turns inline images
                            // off.
                            inlineEnabled = Strings.IsBool(p[1]);
                            break;
                        case "inlineimagesmaxbytes":
                            // Every Num.To* call with the current value as the fallback leaves the
                            // setting unchanged when the text does not parse. Calls with a literal
                            // fallback, such as 2 or 100, reset the setting to that literal
                            // instead.
                            InlineImages.MaxBytes = Num.ToLong(p[1], InlineImages.MaxBytes);
                            break;
                        case "inlineimagesmaxlines":
                            // Parsed with Num.ToShort against the current count, so unparsable
                            // text keeps MaxLines as it was.
                            InlineImages.MaxLines = Num.ToShort(p[1], InlineImages.MaxLines);
                            break;
                        case "animateinlineimages":
                            InlineImages.AnimateGifs = Strings.IsBool(p[1]);
                            break;
                        case "inlineimagesmaxcache":
                            // The cache limit is parsed as an int with the current value as
                            // fallback.
                            InlineImages.MaxCache = Num.ToInt(p[1], InlineImages.MaxCache);
                            break;
                        case "inlineimagesexclude":
                            // Only the last inlineimagesexclude line is kept, because the local is
                            // overwritten each time.
                            inlineexclude = p[1];
                            break;
                        case "inlineimagesinclude":
                            // Held back until after the loop, where it is passed together with the
                            // exclude string.
                            inlineinclude = p[1];
                            break;
                        case "ddename":
                        {
                            // The old name is captured so that DDE restarts only when the name
                            // really changes, not on every reload.
                            var ddeName = Dde.DdeName;
                            // The new name is stored before the restart check, so RestartDde sees
                            // the new name when it runs.
                            Dde.DdeName = p[1];
                            // A reload that repeats the same name leaves the DDE server running as
                            // it is.
                            if (!Strings.Compare(Dde.DdeName, ddeName, false))
                            {
                                // Runs inside the loop, so a file with two different ddename lines
                                // can restart DDE twice.
                                Dde.RestartDde();
                            }
                        }
                            break;
                        case "ddeserver":
                        {
                            // Reaching this case is what skips RegisterDde later. The restart
                            // below runs only when the wanted server state differs from
                            // Dde.Registered.
                            ddeServerSet = true;
                            // Stored before the comparison, so both the test and any restart use
                            // the new value.
                            Dde.DdeServer = Strings.IsBool(p[1]);
                            if (Dde.DdeServer != Dde.Registered)
                            {
                                // Restarting here is the only DDE action taken for this key, since
                                // the later RegisterDde call is skipped once this case has run.
                                Dde.RestartDde();
                            }
                        }
                            break;
                        case "ddecheckname":
                            Dde.DdeCheckName = Strings.IsBool(p[1]);
                            break;
                        case "ddedelay":
                            Dde.DdeDelay = Num.ToInt(p[1], Dde.DdeDelay);
                            break;
                        case "monitortimestamp":
                            // Kept as raw format text. Nothing here checks that it is a valid time
                            // format.
                            DockManager.TimeFormat = p[1];
                            break;
                        case "monitorservernickcolumn":
                            DockManager.ServerNickColumn = Strings.IsBool(p[1]);
                            break;
                        case "monitorservertimestamp":
                            DockManager.ServerTimestamp = Strings.IsBool(p[1]);
                            break;
                        case "monitorservernetwork":
                            DockManager.ServerNetwork = Strings.IsBool(p[1]);
                            break;
                        case "monitorchannelnickcolumn":
                            DockManager.ChannelNickColumn = Strings.IsBool(p[1]);
                            break;
                        case "monitorchanneltimestamp":
                            DockManager.ChannelTimestamp = Strings.IsBool(p[1]);
                            break;
                        case "monitorchannelnetwork":
                            DockManager.ChannelNetwork = Strings.IsBool(p[1]);
                            break;
                        case "monitorignoreduplicates":
                            DockManager.IgnoreDuplicates = Strings.IsBool(p[1]);
                            break;
                        case "monitorexcludeactive":
                            DockManager.ExcluteActive = Strings.IsBool(p[1]);
                            break;
                        case "monitorserverfont":
                            // The raw font text is passed on unchanged, and interpreting it is
                            // left to the setter.
                            DockManager.SetServerFont(p[1]);
                            break;
                        case "monitorchannelfont":
                            DockManager.SetChannelFont(p[1]);
                            break;
                        case "monitorotherfont":
                            // Unlike the server and channel fonts, which go through static
                            // DockManager methods, this one is set on the MainForm.DockManager
                            // instance.
                            MainForm.DockManager.SetOtherFont(p[1]);
                            break;
                        case "monitorexclude":
                        {
                            // Comma-separated. Entries are trimmed and blanks dropped, but
                            // duplicates are kept, unlike the '¦'-separated lists further down
                            // that check Contains.
                            DockManager.ExcludeWindows.Clear();
                            // For example, " #a, ,#b" gives "#a" and "#b". A repeated name is
                            // added a second time.
                            var exs = p[1].Split(',');
                            for (var h = 0; h < exs.Length; h++)
                            {
                                if (!string.IsNullOrEmpty(exs[h].Trim()))
                                {
                                    // The trimmed text is what gets stored, so " #a " is kept as
                                    // "#a".
                                    DockManager.ExcludeWindows.Add(exs[h].Trim());
                                }
                            }
                        }
                            break;
                        case "monitorinclude":
                        {
                            // The list is rebuilt from scratch, so the last monitorinclude line
                            // replaces any earlier ones.
                            DockManager.IncludeWindows.Clear();
                            // Same rules as monitorexclude: split on commas, trimmed, blanks
                            // dropped, duplicates kept.
                            var incs = p[1].Split(',');
                            for (var h = 0; h < incs.Length; h++)
                            {
                                if (!string.IsNullOrEmpty(incs[h].Trim()))
                                {
                                    DockManager.IncludeWindows.Add(incs[h].Trim());
                                }
                            }
                        }
                            break;
                        case "autoaway":
                            {
                                // The auto-away flags are only stored. Away.LoadAway runs after
                                // the loop.
                                Away.UseAutoAway = Strings.IsBool(p[1]);
                                break;
                            }

                        case "autoback":
                            {
                                Away.UseAutoBack = Strings.IsBool(p[1]);
                                break;
                            }

                        case "autoawaymin":
                            {
                                Away.AutoAwayMin = Num.ToInt(p[1], Away.AutoAwayMin);
                                break;
                            }

                        case "useaway":
                            {
                                Away.UseAway = Strings.IsBool(p[1]);
                                break;
                            }
                        case "backgroundimg":
                            {
                                // The path is resolved before comparing. If it names the same file
                                // as before, the loaded image is kept and no new image is created
                                // on reload.
                                string oldBg = Backgrounds.MainBgFile;
                                // The resolved path is stored even when it matches the old one, so
                                // MainBgFile always holds the last line's value.
                                Backgrounds.MainBgFile = Files.FindPath(p[1]);
                                if (Strings.Compare(oldBg, Backgrounds.MainBgFile, true))
                                {
                                    // Leaving here also skips the dispose below, so the image that
                                    // is already in use stays valid.
                                    break;
                                }
                                // The old image is disposed before it is replaced so its GDI
                                // resources are released. Replacing it without disposing would
                                // leave them to the finalizer.
                                if (Backgrounds.MainBackgroundImage != null)
                                {
                                    // Disposed only when an image exists, which covers a first
                                    // load with no previous background.
                                    Backgrounds.MainBackgroundImage.Dispose();
                                }
                                // The field is reassigned right after the dispose, so a disposed
                                // image is never left referenced.
                                Backgrounds.MainBackgroundImage = Files.ImageFromFile(Backgrounds.MainBgFile);
                                break;
                            }
                        case "cbackgroundimg":
                            {
                                // Same compare, dispose and reload flow as the main background,
                                // but for the channel image.
                                string oldBg = Backgrounds.ChannelBgFile;
                                Backgrounds.ChannelBgFile = Files.FindPath(p[1]);
                                // An unchanged path keeps the current channel image and does no
                                // file I/O.
                                if (Strings.Compare(oldBg, Backgrounds.ChannelBgFile, true))
                                {
                                    break;
                                }
                                if (Backgrounds.ChannelBackgroundImage != null)
                                {
                                    Backgrounds.ChannelBackgroundImage.Dispose();
                                }
                                // The new image replaces the disposed one straight away.
                                Backgrounds.ChannelBackgroundImage = Files.ImageFromFile(Backgrounds.ChannelBgFile);
                                break;
                            }
                        case "mbbackground":
                            {
                                // Unlike the main and channel backgrounds, the bar images are
                                // disposed and reloaded on every call, even when the path has not
                                // changed.
                                Backgrounds.MenubarFile = Files.FindPath(p[1]);
                                // Reads the live menubar control. A null Menubar would throw here
                                // and end the loop in the catch block.
                                if (MainForm.Menubar.BackgroundImage != null)
                                {
                                    MainForm.Menubar.BackgroundImage.Dispose();
                                }
                                // The image is set on the control itself, so it shows without any
                                // post-loop step.
                                MainForm.Menubar.BackgroundImage = Files.ImageFromFile(Backgrounds.MenubarFile);

                                break;
                            }
                        case "tbbackground":
                            {
                                // Same dispose-then-load pattern, applied to the toolbar control's
                                // own background.
                                Backgrounds.ToolbarFile = Files.FindPath(p[1]);
                                if (MainForm.Toolbar.BackgroundImage != null)
                                {
                                    MainForm.Toolbar.BackgroundImage.Dispose();
                                }
                                // Set on the live toolbar. The per-button image is a separate key.
                                MainForm.Toolbar.BackgroundImage = Files.ImageFromFile(Backgrounds.ToolbarFile);

                                break;
                            }
                        case "tbbbackground":
                            {
                                // Only the static image is replaced here. The toolbar buttons are
                                // pointed at it later, in the loop over Toolbar.Items after the
                                // main loop.
                                Backgrounds.ToolbarButtonFile = Files.FindPath(p[1]);
                                if (Backgrounds.ToolbarButtonImage != null)
                                {
                                    Backgrounds.ToolbarButtonImage.Dispose();
                                }
                                // Until that later loop runs, the buttons may still reference the
                                // image disposed just above.
                                Backgrounds.ToolbarButtonImage = Files.ImageFromFile(Backgrounds.ToolbarButtonFile);
                                break;
                            }
                        case "cbbackground":
                            {
                                // The switchbar background is written to the control at once.
                                Backgrounds.SwitchbarFile = Files.FindPath(p[1]);
                                if (MainForm.Switchbar.BackgroundImage != null)
                                {
                                    MainForm.Switchbar.BackgroundImage.Dispose();
                                }
                                MainForm.Switchbar.BackgroundImage = Files.ImageFromFile(Backgrounds.SwitchbarFile);
                                break;
                            }
                        case "switcbarbuttonsbackground":
                            {
                                // This image is stored on Backgrounds, and this method never hands
                                // it to a control.
                                Backgrounds.SwitchbarButtonsFile = Files.FindPath(p[1]);
                                if (Backgrounds.SwitchbarButtonsBackgroundImage != null)
                                {
                                    Backgrounds.SwitchbarButtonsBackgroundImage.Dispose();
                                }
                                Backgrounds.SwitchbarButtonsBackgroundImage =
                                    Files.ImageFromFile(Backgrounds.SwitchbarButtonsFile);
                                break;
                            }
                        case "sbbackground":
                            {
                                // The treebar image is kept on Backgrounds rather than set on the
                                // treebar control here.
                                Backgrounds.TreebarFile = Files.FindPath(p[1]);
                                if (Backgrounds.TreebarBackgroundImage != null)
                                {
                                    Backgrounds.TreebarBackgroundImage.Dispose();
                                }
                                Backgrounds.TreebarBackgroundImage = Files.ImageFromFile(Backgrounds.TreebarFile);
                                break;
                            }
                        case "ulbackground":
                            {
                                // The nicklist image is kept on Backgrounds. The post-loop
                                // recolouring sets nicklist colours, not this image.
                                Backgrounds.NicklistFile = Files.FindPath(p[1]);
                                if (Backgrounds.NicklistImage != null)
                                {
                                    Backgrounds.NicklistImage.Dispose();
                                }
                                Backgrounds.NicklistImage = Files.ImageFromFile(Backgrounds.NicklistFile);
                                break;
                            }
                        case "stbackground":
                            {
                                // The statusbar background is set on the live control, like the
                                // menubar and toolbar.
                                Backgrounds.StatusbarFile = Files.FindPath(p[1]);
                                if (MainForm.Statusbar.BackgroundImage != null)
                                {
                                    MainForm.Statusbar.BackgroundImage.Dispose();
                                }
                                MainForm.Statusbar.BackgroundImage = Files.ImageFromFile(Backgrounds.StatusbarFile);
                                break;
                            }
                        case "bglayout":
                            {
                                // The layout is written only when it differs, so an unchanged
                                // value never goes through the setter.
                                var currentValue = Backgrounds.ChannelBackgroundLayout;
                                // The value is lower-cased with the current culture here, unlike
                                // the key, which used the invariant culture.
                                var newValue = Drawing.GetImageLayout(p[1].ToLower());
                                if (currentValue != newValue)
                                {
                                    Backgrounds.ChannelBackgroundLayout = newValue;
                                }
                                break;
                            }
                        case "mainbglayout":
                            {
                                var currentValue = Backgrounds.MainBackgroundLayout;
                                var newValue = Drawing.GetImageLayout(p[1].ToLower());
                                if (currentValue != newValue)
                                {
                                    Backgrounds.MainBackgroundLayout = newValue;
                                }

                                break;
                            }
                        case "mbbglayout":
                            {
                                // Written straight to the control with no change test, unlike the
                                // channel and main layouts above.
                                MainForm.Menubar.BackgroundImageLayout = Drawing.GetImageLayout(p[1].ToLower());
                                break;
                            }
                        case "tbbglayout":
                            {
                                MainForm.Toolbar.BackgroundImageLayout = Drawing.GetImageLayout(p[1].ToLower());
                                break;
                            }
                        case "tbbbglayout":
                            {
                                // Stored for later, when each toolbar button whose name starts
                                // with "tsb" is given this layout.
                                Backgrounds.ToolbarButtonLayout = Drawing.GetImageLayout(p[1].ToLower());
                                break;
                            }
                        case "cbbglayout":
                            {
                                MainForm.Switchbar.BackgroundImageLayout =
                                    Drawing.GetImageLayout(p[1].ToLower());
                                break;
                            }
                        case "switcbarbuttonslayout":
                            {
                                Backgrounds.SwitchbarButtonsBackgroundLayout =
                                    Drawing.GetImageLayout(p[1].ToLower());
                                break;
                            }
                        case "sbbglayout":
                            {
                                Backgrounds.TreebarBackgroundLayout = Drawing.GetImageLayout(p[1].ToLower());
                                break;
                            }
                        case "ulbglayout":
                            {
                                Backgrounds.NicklistImageLayout = Drawing.GetImageLayout(p[1].ToLower());
                                break;
                            }
                        case "stbglayout":
                            {
                                MainForm.Statusbar.BackgroundImageLayout = Drawing.GetImageLayout(p[1].ToLower());
                                break;
                            }
                        case "usetrans":
                            {
                                // Read after the loop to decide whether windows and their text
                                // views copy the MdiClient colour instead of the background event
                                // colour.
                                Backgrounds.UseTransparency = Strings.IsBool(p[1]);
                                break;
                            }
                        case "usemaintrans":
                            {
                                // Read after the loop when each MdiClient control is given the
                                // desktop colour or the MDI background colour.
                                Backgrounds.UseMainTransparency = Strings.IsBool(p[1]);
                                break;
                            }
                        case "usenicklisttrans":
                            {
                                // Also decides, after the loop, which background the nicklist
                                // message colours are extracted against.
                                Backgrounds.UseNicklistTransparency = Strings.IsBool(p[1]);
                                break;
                            }
                        case "customcolors":
                            // Stored as raw text, and nothing in this method parses it.
                            CustomColors = p[1];
                            break;
                        case "windowsthemecolors":
                            // Decides after the loop whether the bars and docked data grids use
                            // ColorOptions colours or system colours.
                            WindowsThemeColors = Strings.IsBool(p[1]);
                            break;
                        case "usergbcolors":
                            // Passed as the last argument to every ExtractMessageColors call after
                            // the loop.
                            ColorOptions.UseRgbColors = Strings.IsBool(p[1]);
                            break;
                        case "usedarkmode":
                            // Not applied here. The value waits in textviewStyle until after all
                            // windows are recoloured. An unparsable value keeps the current
                            // UseDarkMode.
                            textviewStyle = Num.ToInt(p[1], ThemeColors.UseDarkMode);
                            break;
                        case "usehostnamecolors":
                            NicklistBox.UseHostname = Strings.IsBool(p[1]);
                            break;
                        case "colors":
                        {
                            // Colours are listed in order, separated by '¦', with "r,g,b" per
                            // entry. Entry 0 sets colour index 1. For example, "0,0,0¦255,0,0"
                            // sets index 1 to black and index 2 to red.
                            var colorsData = p[1].Split('¦');
                            for (var o = 0; o < colorsData.Length; o++)
                            {
                                // Split on commas with no trimming, so spaces around numbers go
                                // straight to Num.ToInt. The color_ keys in the default branch
                                // remove spaces first.
                                var rgb = colorsData[o].Split(',');
                                // Entries that do not have exactly three parts, or that hold a
                                // non-numeric part, are skipped, and that index keeps its old
                                // colour.
                                if (rgb.Length != 3) continue;
                                // A part that does not parse gives -1, which the test below
                                // rejects.
                                var r = Num.ToInt(rgb[0], -1);
                                var g = Num.ToInt(rgb[1], -1);
                                var b = Num.ToInt(rgb[2], -1);

                                // Only negatives are screened out here. A component above 255
                                // makes Color.FromArgb throw, and that throw ends the loop in the
                                // catch block.
                                if (r > -1 && g > -1 && b > -1)
                                {
                                    // Removing first means Add never meets an index that is
                                    // already there, so a present index is simply replaced.
                                    ColorOptions.Colors.Remove(o + 1);
                                    ColorOptions.Colors.Add(o + 1, Color.FromArgb(r, g, b));
                                }
                            }
                        }
                            break;
                        case "dccexip":
                            // Stored as text, with no address validation here.
                            Sysinfo.BindIp = p[1];
                            break;
                        case "dccsendbuffer":
                            Dcc.SendBuffer = Num.ToInt(p[1], Dcc.SendBuffer);
                            // Any value above 7 becomes 3. Values of 7 or below are kept as
                            // parsed.
                            Dcc.SendBuffer = Dcc.SendBuffer > 7 ? 3 : Dcc.SendBuffer;
                            break;
                        case "dccgetbuffer":
                            Dcc.GetBuffer = Num.ToInt(p[1], Dcc.GetBuffer);
                            // Same clamp as the send buffer: 8 becomes 3, while 7, 0 or a negative
                            // number is kept as parsed.
                            Dcc.GetBuffer = Dcc.GetBuffer > 7 ? 3 : Dcc.GetBuffer;
                            break;
                        case "dccshowtaskbar":
                            Dcc.ShowTaskbarProgress = Strings.IsBool(p[1]);
                            break;
                        case "autogetip":
                            Dcc.UseIpFromServer = Strings.IsBool(p[1]);
                            break;
                        case "dccipv6":
                            Dcc.PrioritizeIpv6 = Strings.IsBool(p[1]);
                            break;
                        case "dccpath":
                            // The folder is stored as resolved by Files.FindPath.
                            Dcc.DccPath = Files.FindPath(p[1]);
                            break;
                        case "dccpstart":
                            Dcc.DccStartPort = Num.ToInt(p[1], Dcc.DccStartPort);
                            break;
                        case "dccpend":
                            Dcc.DccEndPort = Num.ToInt(p[1], Dcc.DccEndPort);
                            break;
                        case "dccpreventsleep":
                            Dcc.PreventSleep = Strings.IsBool(p[1]);
                            break;
                        case "dccresumeignore":
                            Dcc.TurnBackIgnore = Strings.IsBool(p[1]);
                            break;
                        case "dccresumeignoremins":
                            Dcc.TurnBackIgnoreMins = Num.ToInt(p[1], Dcc.TurnBackIgnoreMins);
                            break;
                        case "dccresumelastbytes":
                            Dcc.DccResumeBytes = Num.ToInt(p[1], Dcc.DccResumeBytes);
                            break;
                        case "usepassivedcc":
                            Dcc.UsePassiveDcc = Strings.IsBool(p[1]);
                            break;
                        case "dccauto":
                        // Both key names set the same flag. Whichever appears later in the file
                        // wins.
                        case "autodcc":
                            Dcc.AutoStartDcc = Strings.IsBool(p[1]);
                            break;
                        case "dccignoresend":
                            Dcc.IgnoreDccSend = Strings.IsBool(p[1]);
                            break;
                        case "dccautoall":
                            Dcc.AutoStartDccAll = Strings.IsBool(p[1]);
                            break;
                        case "usefastget":
                            Dcc.UseFastGet = Strings.IsBool(p[1]);
                            break;
                        case "usefastsend":
                            Dcc.UseFastSend = Strings.IsBool(p[1]);
                            break;
                        case "dccfileexists":
                            Dcc.DccFileExists = Num.ToInt(p[1], Dcc.DccFileExists);
                            break;
                        case "usedccignore":
                            Dcc.EnableDccIgnore = Strings.IsBool(p[1]);
                            break;
                        case "dccignoremethod":
                            Dcc.DccIgnoreMethod = Num.ToInt(p[1], Dcc.DccIgnoreMethod);
                            break;
                        case "dccaccept":
                            // Kept as raw text. Interpreting the accept list is left to the DCC
                            // code.
                            Dcc.DccAccept = p[1];
                            break;
                        case "dccignore":
                            Dcc.DccIgnore = p[1];
                            break;
                        case "dccautochat":
                            Dcc.AutoStartDccChat = Strings.IsBool(p[1]);
                            break;
                        case "dccignorechat":
                            Dcc.IgnoreDccChat = Strings.IsBool(p[1]);
                            break;
                        case "showevents":
                        {
                            // Position in the list is the event number, cast to Enums.EventName.
                            // Only events already present in EventList are updated. Extra
                            // positions, and ones with no matching key, are ignored.
                            var eventStates = p[1].Split('¦');
                            for (var o = 0; o < eventStates.Length; o++)
                            {
                                if (EventList.ContainsKey((Enums.EventName) o))
                                {
                                    // An entry that does not parse sets that event to 0 rather
                                    // than keeping its old value.
                                    EventList[(Enums.EventName) o] = Num.ToInt(eventStates[o], 0);
                                }
                            }
                        }
                            break;
                        case "defaultlevel":
                            // A missing or unparsable level becomes 1, not the current level.
                            UserAccessLevels.DefaultLevel = Num.ToInt(p[1], 1);
                            break;
                        case "updateinterval":
                            {
                                // A missing or unparsable value becomes 2, not the current
                                // interval. The flag compares against the interval as it was
                                // before this line.
                                var newInterval = Num.ToInt(p[1], 2);
                                intervalChanged = !(General.AutoUpdateInterval == newInterval);
                                General.AutoUpdateInterval = newInterval;
                                break;
                            }
                        case "betaupdate":
                            General.AutoBetaUpdate = Strings.IsBool(p[1]);
                            break;
                        case "autoinvite":
                            General.AutoJoinInvite = Strings.IsBool(p[1]);
                            break;
                        case "alwaysontop":
                            General.AlwaysOnTop = Strings.IsBool(p[1]);
                            break;
                        case "autoupdate":
                            // The value is not read. Any autoupdate line sets the interval to 2,
                            // and if an updateinterval line comes later in the file, that line
                            // wins.
                            General.AutoUpdateInterval = 2;
                            break;
                        case "keepopen":
                            General.KeepOpen = Strings.IsBool(p[1]);
                            break;
                        case "keepopenpart":
                            General.KeepOpenPart = Strings.IsBool(p[1]);
                            break;
                        case "rejoinkick":
                            General.RejoinKick = Strings.IsBool(p[1]);
                            break;
                        case "rejoinreconnect":
                            General.RejoinReconnect = Strings.IsBool(p[1]);
                            break;
                        case "cyclehistory":
                            History.CycleHistory = Strings.IsBool(p[1]);
                            break;

                        case "usetabcomplete":
                            General.UseTabcomplete = Strings.IsBool(p[1]);
                            break;

                        case "tabcompletevariables":
                            General.TabcompleteVariables = Strings.IsBool(p[1]);
                            break;

                        case "cycleemptytabcomplete":
                            General.CycleEmptyTabcomplete = Strings.IsBool(p[1]);
                            break;

                        case "tabcompleteprefix":
                            General.TabCompletePrefix = p[1];
                            break;

                        case "firstwordprefix":
                            General.FirstWordPrefix = p[1];
                            break;

                        case "tabcompletesuffix":
                            General.TabCompleteSuffix = p[1];
                            break;

                        case "firstwordsuffix":
                            General.FirstWordSuffix = p[1];
                            break;

                        case "tabcompleteorder":
                            General.UseRecentNicks = Strings.IsBool(p[1]);
                            break;

                        case "tabincludejoins":
                            General.TabIncludeJoins = Strings.IsBool(p[1]);
                            break;

                        case "globshortkey":
                            General.GlobalHotKey = p[1];
                            break;
                        case "onlyonecopy":
                            General.OnlyOneCopy = Strings.IsBool(p[1]);
                            break;
                        case "ctcpdisable":
                            General.DisableCtcp = Strings.IsBool(p[1]);
                            break;
                        case "startminimized":
                            General.StartMinimized = Strings.IsBool(p[1]);
                            break;
                        case "confirmclose":
                            General.AskForCloseApp = Strings.IsBool(p[1]);
                            break;
                        case "confirmdisconnect":
                            General.AskForDisconnect = Strings.IsBool(p[1]);
                            break;
                        case "confirmclosemdi":
                            // One key sets both the server and the channel confirmation. A
                            // confirmcloseserver or confirmclosechannel line that comes later
                            // overrides its half.
                            General.AskOnCloseServer = Strings.IsBool(p[1]);
                            General.AskOnCloseChannel = Strings.IsBool(p[1]);
                            break;
                        case "confirmcloseserver":
                            General.AskOnCloseServer = Strings.IsBool(p[1]);
                            break;
                        case "confirmclosechannel":
                            General.AskOnCloseChannel = Strings.IsBool(p[1]);
                            break;
                        case "confirmclosequery":
                            General.AskOnCloseQuery = Strings.IsBool(p[1]);
                            break;
                        case "checkircurl":
                            General.CheckRegUrl = Strings.IsBool(p[1]);
                            break;
                        case "openircurl":
                            // Unparsable text gives 2, not the current choice.
                            General.OpenIrcUrl = Num.ToInt(p[1], 2);
                            break;
                        case "disablechanneleditcontrols":
                            General.DisbleChannelEditOp = Strings.IsBool(p[1]);
                            break;
                        case "bordersize":
                            // Unparsable text gives 2, whatever the border size was before.
                            General.BorderSize = Num.ToInt(p[1], 2);
                            break;
                        case "hidechannelkey":
                            General.HideChannelKey = Strings.IsBool(p[1]);
                            break;
                        case "inviteexclude":
                        {
                            InviteExcludeList.Clear();
                            // '¦'-separated. Entries are trimmed, blanks dropped and duplicates
                            // skipped.
                            var inviteItem = p[1].Split('¦');
                            for (var o = 0; o < inviteItem.Length; o++)
                            {
                                var invitem = inviteItem[o].Trim();
                                // For example, "a¦ a ¦¦b" keeps "a" and "b", each once.
                                if (!string.IsNullOrEmpty(invitem) && !InviteExcludeList.Contains(invitem))
                                {
                                    // The list is cleared at the top of this case, so the last
                                    // inviteexclude line replaces earlier ones.
                                    InviteExcludeList.Add(invitem);
                                }
                            }
                        }
                            break;
                        case "useident":
                            // The identd settings live on IRC.Identd.Identd. IdentPort is read
                            // again at the end of the first load to add a UPnP mapping when
                            // UseUpnpIdentd is on.
                            IRC.Identd.Identd.UseIdent = Strings.IsBool(p[1]);
                            break;
                        case "identdwhileconnecting":
                            IRC.Identd.Identd.OnlyWhileConnecting = Strings.IsBool(p[1]);
                            break;
                        case "showidentdrequests":
                            IRC.Identd.Identd.ShowIdentdRequests = Strings.IsBool(p[1]);
                            break;
                        case "useusernameidentnick":
                            IRC.Identd.Identd.IdentUseUsername = Strings.IsBool(p[1]);
                            break;
                        case "identnick":
                            IRC.Identd.Identd.IdentNick = p[1];
                            break;
                        case "identsys":
                            IRC.Identd.Identd.IdentSys = p[1];
                            break;
                        case "identport":
                            // An unparsable port keeps the current one, which is also the port
                            // later mapped over UPnP.
                            IRC.Identd.Identd.IdentPort = Num.ToInt(p[1], IRC.Identd.Identd.IdentPort);
                            break;
                        case "capturelinks":
                            Links.CaptureLinks = Strings.IsBool(p[1]);
                            break;
                        case "stylelinks":
                            {
                                Links.UseLinksFont = Strings.IsBool(p[1]);
                                // One key drives both the link font and the link colour. A
                                // separate uselinksfont or uselinkscolor line later in the file
                                // overrides one of them.
                                Links.UseLinksColor = Links.UseLinksFont;
                                break;
                            }
                        case "uselinksfont":
                            Links.UseLinksFont = Strings.IsBool(p[1]);
                            break;
                        case "uselinkscolor":
                            Links.UseLinksColor = Strings.IsBool(p[1]);
                            break;
                        case "usechannellinksfont":
                            Links.UseChannelLinksFont = Strings.IsBool(p[1]);
                            break;
                        case "usechannellinkscolor":
                            Links.UseChannelLinksColor = Strings.IsBool(p[1]);
                            break;
                        case "linkwarning":
                            Links.LinkWarning = Strings.IsBool(p[1]);
                            break;
                        case "singleclick":
                            Links.SingleClickLinks = Strings.IsBool(p[1]);
                            break;
                        case "linksdefault":
                            Links.OpenLinksDefault = Strings.IsBool(p[1]);
                            break;
                        case "linksbrowser":
                            // The browser path is resolved through Files.FindPath before it is
                            // stored.
                            Links.LinksBrowser = Files.FindPath(p[1]);
                            break;
                        case "linkscommandline":
                            Links.CommandLine = p[1];
                            break;
                        case "doubleclickserver":
                            // The command text is stored exactly as written, and each window kind
                            // has its own key.
                            MouseOptions.MouseClickServer = p[1];
                            break;
                        case "doubleclickprivate":
                            MouseOptions.MouseClickPrivate = p[1];
                            break;
                        case "doubleclickchannel":
                            MouseOptions.MouseClickChannel = p[1];
                            break;
                        case "doubleclicknicklist":
                            MouseOptions.MouseClickNicklist = p[1];
                            break;
                        case "doubleclicknotifylist":
                            MouseOptions.MouseClickNotifylist = p[1];
                            break;
                        case "doubleclickmessage":
                            MouseOptions.MouseClickMessage = p[1];
                            break;
                        case "loglockfiles":
                            Logging.LockFiles = Strings.IsBool(p[1]);
                            break;
                        case "usecustomlogeditor":
                            // Stored as an int, not a flag, with the current value as fallback.
                            Logging.UseCustomLogEditor = Num.ToInt(p[1], Logging.UseCustomLogEditor);
                            break;
                        case "customlogeditor":
                            Logging.CustomLogEditor = Files.FindPath(p[1]);
                            break;
                        case "logremoveoldfiles":
                            Logging.RemoveOldFiles = Strings.IsBool(p[1]);
                            break;
                        case "logremoveoldfilesdays":
                            // A missing or unparsable value resets this to 31 days, not to the
                            // current setting.
                            Logging.RemoveOldFilesNum = Num.ToInt(p[1], 31);
                            break;
                        case "trimlogfiles":
                            Logging.TrimLogFiles = Strings.IsBool(p[1]);
                            break;
                        case "trimlogfilesnum":
                            // Unparsable text gives 100 lines.
                            Logging.TrimLogFIlesNum = Num.ToInt(p[1], 100);
                            break;
                        case "logrotatemax":
                            // Unparsable text gives 100, not the current split size.
                            Logging.SplitLogfilesAt = Num.ToInt(p[1], 100);
                            break;
                        case "logrotate":
                            Logging.SplitLogfiles = Strings.IsBool(p[1]);
                            break;
                        case "logfilename":
                            // One pass halves runs of spaces in pairs. Two spaces become one,
                            // three become two and four become two, so long runs are shortened but
                            // not always to one space.
                            Logging.LogFileName = p[1].Replace("  ", " ");
                            break;
                        case "logfilenamerotated":
                            // Same space folding as LogFileName.
                            Logging.LogFileNameRotated = p[1].Replace("  ", " ");
                            break;
                        case "logfolder":
                            // The space folding runs before FindPath, so the resolved folder is
                            // built from the folded text.
                            Logging.LogFolder = Files.FindPath(p[1].Replace("  ", " "));
                            break;
                        case "logprivchat":
                            Logging.LogPrivate = Strings.IsBool(p[1]);
                            break;
                        case "logservers":
                            Logging.LogServers = Strings.IsBool(p[1]);
                            break;
                        case "logchannels":
                            Logging.LogChannels = Strings.IsBool(p[1]);
                            break;
                        case "loghiddenevents":
                            Logging.LogHiddenEvents = Strings.IsBool(p[1]);
                            break;
                        case "logmakefolder":
                            Logging.LogMakeFolder = Strings.IsBool(p[1]);
                            break;
                        case "logsessions":
                            Logging.UseSessions = Strings.IsBool(p[1]);
                            break;
                        case "logusetimestamp":
                            Logging.LogUseTimestamp = Strings.IsBool(p[1]);
                            break;
                        case "logtimestamp":
                            Logging.LogTimeFormat = p[1];
                            break;
                        case "logstripmirc":
                            Logging.LogStripMirc = Strings.IsBool(p[1]);
                            break;
                        case "splitlogsbydate":
                            Logging.SortLogFoldersByDate = Strings.IsBool(p[1]);
                            break;
                        case "splitlogsby":
                            Logging.SortLogFoldersBy = Num.ToInt(p[1], Logging.SortLogFoldersBy);
                            break;
                        case "logprivlast":
                            Logging.RestoreLogPriv = Strings.IsBool(p[1]);
                            break;
                        case "logprivnum":
                            Logging.RestoreLogNum = Num.ToInt(p[1], Logging.RestoreLogNum);
                            break;
                        case "logchanlast":
                            Logging.RestoreChanLog = Strings.IsBool(p[1]);
                            break;
                        case "logchannum":
                            Logging.RestoreChanLogNum = Num.ToInt(p[1], Logging.RestoreChanLogNum);
                            break;
                        case "loguseservertime":
                            Logging.LogServerTime = Strings.IsBool(p[1]);
                            break;
                        case "loguselinecolors":
                            Logging.LogUseLineColors = Strings.IsBool(p[1]);
                            break;
                        case "lognickcolumn":
                            Logging.LogNickcolumn = Strings.IsBool(p[1]);
                            break;
                        case "loglinkcharacter":
                            Logging.LogLinkCharacter = Strings.IsBool(p[1]);
                            break;
                        case "loginclude":
                        {
                            Logging.LoggingIncludeList.Clear();
                            var ex = p[1].Split('¦');
                            // '¦'-separated. Entries are trimmed, blanks dropped and duplicates
                            // skipped. The list is cleared first, so the last loginclude line
                            // replaces earlier ones.
                            for (var o = 0; o < ex.Length; o++)
                            {
                                var iter = ex[o].Trim();
                                if (!string.IsNullOrEmpty(iter) &&
                                    !Logging.LoggingIncludeList.Contains(iter))
                                {
                                    Logging.LoggingIncludeList.Add(iter);
                                }
                            }
                        }
                            break;
                        case "logexclude":
                        {
                            // The exclude list is rebuilt in the same way as loginclude: cleared,
                            // split on '¦', trimmed, blanks and duplicates dropped.
                            Logging.LoggingExcludeList.Clear();
                            var ex = p[1].Split('¦');
                            for (var o = 0; o < ex.Length; o++)
                            {
                                var iter = ex[o].Trim();
                                if (!string.IsNullOrEmpty(iter) &&
                                    !Logging.LoggingExcludeList.Contains(iter))
                                {
                                    Logging.LoggingExcludeList.Add(iter);
                                }
                            }
                        }
                            break;
                        case "logmessages":
                            // Unparsable text gives 0.
                            Logging.LogMessages = Num.ToInt(p[1], 0);
                            break;
                        case "logevents":
                        {
                            // Not cleared first, so events from an earlier load that have no
                            // position in this line keep their old values.
                            var ex = p[1].Split('¦');
                            for (var o = 0; o < ex.Length; o++)
                            {
                                // Unlike showevents, missing events are added here. Every position
                                // in the list ends up in Logging.Events, even ones beyond the
                                // known event names.
                                if (Logging.Events.ContainsKey((Enums.EventName) o))
                                {
                                    // An entry that does not parse stores 0 for that event.
                                    Logging.Events[(Enums.EventName) o] = Num.ToInt(ex[o], 0);
                                }
                                else
                                {
                                    // New positions are added, so a longer line grows the
                                    // dictionary.
                                    Logging.Events.Add((Enums.EventName) o, Num.ToInt(ex[o], 0));
                                }
                            }
                        }
                            break;
                        case "winampmsg1":
                            // Turns '%' into '$' and opens up a quoted $song with $+ joins. For
                            // example, "np: '%song'" becomes "np: ' $+ $song $+ '".
                            NowPlaying.WinampMessage1 = p[1].Replace("%", "$").Replace(@"'$song'", @"' $+ $song $+ '");
                            break;
                        case "winampmsg2":
                            // The same rewrite as the first message, and $user inside quotes is
                            // opened the same way.
                            NowPlaying.WinampMessage2 =
                                p[1].Replace("%", "$")
                                    .Replace(@"'$song'", @"' $+ $song $+ '")
                                    .Replace(@"'$user'", @"' $+ $user $+ '");
                            break;
                        case "winampouttype1":
                            NowPlaying.WinampStyle1 = Strings.IsBool(p[1]);
                            break;
                        case "winampouttype2":
                            NowPlaying.WinampStyle2 = Strings.IsBool(p[1]);
                            break;
                        case "winamppath":
                            // Stored as raw text, without path resolution, unlike most path keys
                            // here.
                            NowPlaying.WinampPath = p[1];
                            break;
                        case "winampm3u":
                            NowPlaying.WinampM3U = p[1];
                            break;
                        case "winampplmax":
                            NowPlaying.WinampPlaylistMax = Num.ToInt(p[1], NowPlaying.WinampPlaylistMax);
                            break;
                        case "randomnp":
                            NowPlaying.UseRandomNowPlaying = Strings.IsBool(p[1]);
                            break;
                        case "mediaplayer":
                            // The player choice is an int with the current value as fallback.
                            NowPlaying.MyMediaPlayer = Num.ToInt(p[1], NowPlaying.MyMediaPlayer);
                            break;
                        case "showscrollbar":
                        {
                            // Numbers are stored as given. Of the non-numeric values, the literal
                            // "False" maps to 1 and any other text maps to 0.
                            if (Num.IsNumeric(p[1]))
                            {
                                // The fallback 1 applies only when ToInt rejects text that
                                // IsNumeric accepted.
                                Messages.ShowScrollbar = Num.ToInt(p[1], 1);
                            }
                            else if (Strings.Compare(p[1], "False", true))
                            {
                                // For example, "false" in any case that Strings.Compare accepts
                                // maps to 1, while "yes" maps to 0.
                                Messages.ShowScrollbar = 1;
                            }
                            else
                            {
                                Messages.ShowScrollbar = 0;
                            }
                        }
                            break;
                        case "markersize":
                        {
                            // The change test parses with fallback 0, but the stored value uses
                            // fallback 2. For a numeric value both give the same number.
                            var newSize = Num.ToInt(p[1], 0);
                            // Leaving here when nothing changed keeps updateFonts unset by this
                            // line. For example, with a current size of 3, "abc" gives 0 here,
                            // differs from 3, and the stored size becomes 2.
                            if (newSize == Messages.MarkerSize) break;
                            Messages.MarkerSize = Num.ToInt(p[1], 2);
                            // Font and layout metrics are rebuilt once after the loop, and only
                            // when the size really changed.
                            updateFonts = true;
                        }
                            break;
                        case "showshortjoinparts":
                            Messages.ShortJoinsParts = Strings.IsBool(p[1]);
                            break;
                        case "showuseraddresses":
                            Messages.ShowAddresses = Strings.IsBool(p[1]);
                            break;
                        case "daychanged":
                            Messages.DayChanged = Strings.IsBool(p[1]);
                            break;
                        case "showjoined":
                            Messages.ShowJoined = Strings.IsBool(p[1]);
                            break;
                        case "msgmaxbuffer":
                            // Unparsable text gives 500. After the loop, every text view without a
                            // custom buffer takes this value.
                            Messages.MaxBuffer = Num.ToInt(p[1], 500);
                            break;
                        case "usetimestamp":
                            Messages.UseTimestamp = Strings.IsBool(p[1]);
                            break;
                        case "timestamp":
                            // Stored as raw format text. The version migration at the end can
                            // rewrite its %h patterns for old configs.
                            Messages.TimeFormat =
                                p[1];
                            break;
                        case "prefixsys":
                            // Trimmed, so leading and trailing spaces written in the file are
                            // lost.
                            Messages.PrefixSys = p[1].Trim();
                            break;
                        case "prefixuser":
                            // Both prefixes rewrite $user to $pnick before trimming, so either
                            // form in the file produces the same prefix.
                            Messages.PrefixUser = p[1].Replace("$user", "$pnick").Trim();
                            break;
                        case "prefixctcp":
                            Messages.PrefixCtcp = p[1].Trim();
                            break;
                        case "prefixemote":
                            Messages.PrefixEmote = p[1].Replace("$user", "$pnick").Trim();
                            break;
                        case "stripmirc":
                            Messages.StripControlCodes = Strings.IsBool(p[1]);
                            break;
                        case "stripmirctopicbox":
                            Messages.StripTopicControlCodes = Strings.IsBool(p[1]);
                            break;
                        case "autofocusinput":
                        // Both key names set the same clipboard flag.
                        case "autocopy":
                            Messages.AutoCopyClipboard = Strings.IsBool(p[1]);
                            break;
                        case "boldify":
                            Messages.BoldiFy = Strings.IsBool(p[1]);
                            break;
                        case "spacing":
                        {
                            var newSpacing = Num.ToInt(p[1], 0);
                            // As with markersize, an unchanged spacing skips the font rebuild
                            // after the loop.
                            if (newSpacing == Messages.Spacing) break;
                            // Parsed again with the same fallback as the change test, so the
                            // stored value always equals newSpacing.
                            Messages.Spacing = Num.ToInt(p[1], 0);
                            updateFonts = true;
                        }

                            break;
                        case "msgemptyline":
                            Messages.MsgEmptyLine = Strings.IsBool(p[1]);
                            break;
                        case "useunreadline":
                            Messages.UseLineMarker = Strings.IsBool(p[1]);
                            break;
                        case "usesmallunreadline":
                            Messages.UseSmallLineMarker = Strings.IsBool(p[1]);
                            break;
                        case "msgwrapwidth":
                            // Parsed as an int and narrowed to short, and an int outside short
                            // range wraps. For example, 40000 becomes -25536.
                            Messages.MsgWrapWidth = (short) Num.ToInt(p[1], Messages.MsgWrapWidth);
                            break;
                        case "autoscrollwhentyping":
                            Messages.AutoScrollWhenTyping = Strings.IsBool(p[1]);
                            break;
                        case "disableeval":
                            Messages.DisableEval = Strings.IsBool(p[1]);
                            break;
                        case "globalhistory":
                            History.UseGlobalHistory = Strings.IsBool(p[1]);
                            break;
                        case "editboxhistory":
                            // Unparsable text gives 100, not the current history size.
                            History.MaxHistory = Num.ToInt(p[1], 100);
                            break;
                        case "editboxsavehistory":
                            History.SaveRestoreHistory = Strings.IsBool(p[1]);
                            break;
                        case "font":
                            // The three fonts are only collected here. They are applied together
                            // after the loop, where empty editbox and topic box fonts fall back to
                            // this one.
                            defaultEnetryFont = p[1];
                            break;
                        case "topicboxfont":
                            topicboxFont = p[1];
                            break;
                        case "editboxfont":
                            txtboxFont = p[1];
                            break;
                        case "usenickcolumn":
                            Messages.UseNickColumn = Strings.IsBool(p[1]);
                            break;
                        case "nickcolumndivider":
                            Messages.NickColumnDivider = Num.ToInt(p[1], Messages.NickColumnDivider);
                            break;
                        case "nickcolumnsepcolors":
                            Messages.SeparateNickColumnColors = Strings.IsBool(p[1]);
                            break;
                        case "nickcolumndividerwidth":
                            Messages.NickColumnDividerWidth = Num.ToInt(p[1], Messages.NickColumnDividerWidth);
                            break;
                        case "nickcolumnwidth":
                            Messages.NickColumnWidth = Num.ToInt(p[1], Messages.NickColumnWidth);
                            break;
                        case "nickcolumnexpand":
                            Messages.NickColumExpand = Strings.IsBool(p[1]);
                            break;
                        case "nickcolumnsize":
                            Messages.CustomNickColumnSize = Num.ToInt(p[1], Messages.CustomNickColumnSize);
                            break;
                        case "pixelspacing":
                            Messages.PixelSpacing = Num.ToInt(p[1], Messages.PixelSpacing);
                            break;
                        case "leftborder":
                            Messages.LeftBorder = Num.ToInt(p[1], Messages.LeftBorder);
                            break;
                        case "bottomborder":
                            Messages.BottomBorder = Num.ToInt(p[1], Messages.BottomBorder);
                            break;
                        case "ignoretimestamp":
                            Messages.IgnoreTimestamp = Strings.IsBool(p[1]);
                            break;
                        case "ignorenick":
                            Messages.IgnoreNick = Strings.IsBool(p[1]);
                            break;
                        case "ignorelasttimestamp":
                            Messages.IgnoreLastTimestamp = Strings.IsBool(p[1]);
                            break;
                        case "usedrawtext":
                            Messages.UseDrawText = Strings.IsBool(p[1]);
                            break;
                        case "drawlines":
                            Messages.DrawLines = Strings.IsBool(p[1]);
                            break;
                        case "showscrollicon":
                            Messages.ShowScrollIcon = Strings.IsBool(p[1]);
                            break;
                        case "showlinemarkericon":
                            Messages.ShowLineMarkerIcon = Strings.IsBool(p[1]);
                            break;
                        case "highlightmatchlines":
                            Messages.HoverMatch = Strings.IsBool(p[1]);
                            break;
                        case "classicterminalboldhighlight":
                            Messages.ClassicTerminalBoldHighlight = Strings.IsBool(p[1]);
                            break;
                        case "usereversecolorcodes":
                            Messages.ReverseWithColors = Strings.IsBool(p[1]);
                            break;
                        case "splitlongmessages":
                            Messages.SplitMessages = Strings.IsBool(p[1]);
                            break;
                        case "mousewheelscrolllines":
                            Messages.MouseWheelScrollLines = Num.ToInt(p[1], Messages.MouseWheelScrollLines);
                            break;
                        case "recentspokeevents":
                            Messages.RecentSpokeEvents = Strings.IsBool(p[1]);
                            break;
                        case "recentspokeeventsmin":
                            // Stored in seconds, with a floor of one minute. "5" gives 300, and
                            // "0" or "-3" give 60.
                            Messages.RecentSpokeEventsMin = Math.Max(Num.ToInt(p[1], Messages.RecentSpokeEventsMin), 1)*60;
                            break;
                        case "recentspokenchannelsexclude":
                            Messages.ExcludeRecentChannels.Clear();
                            // Comma-separated with empty entries dropped. Entries are not trimmed,
                            // so " #a" and "#a" are different entries.
                            Messages.ExcludeRecentChannels.AddRange(p[1].Split(new []{","}, StringSplitOptions.RemoveEmptyEntries));
                            break;
                        case "recentspokenchannelsinclude":
                            Messages.IncludeRecentChannels.Clear();
                            // Same rules as the exclude list: split on commas, empty entries
                            // dropped, no trimming.
                            Messages.IncludeRecentChannels.AddRange(p[1].Split(new []{","}, StringSplitOptions.RemoveEmptyEntries));
                            break;
                        case "messagesshowtooltips":
                            Messages.ShowTooltips = Strings.IsBool(p[1]);
                            break;
                        case "messagestooltiptext":
                            Messages.TooltipText = p[1];
                            break;
                        case "usehighlight":
                            Highlights.UseHighlight = Strings.IsBool(p[1]);
                            break;
                        case "flashprivate":
                        // These two key names set the private-flash flag, and the next two set the
                        // channel-flash flag. The last line in the file wins.
                        case "flash2":
                            Highlights.FlashPrivate = Strings.IsBool(p[1]);
                            break;
                        case "flashchannel":
                        case "flash3":
                            Highlights.FlashChannel = Strings.IsBool(p[1]);
                            break;
                        case "flashwhole":
                            Highlights.FlashEntireLine = Strings.IsBool(p[1]);
                            break;
                        case "highwhois":
                            WhoisOnHighlight = Strings.IsBool(p[1]);
                            break;
                        case "privwhois":
                            WhoisOnPrivMessage = Strings.IsBool(p[1]);
                            break;
                        case "animateicon":
                            AnimateIcon = Strings.IsBool(p[1]);
                            break;
                        case "animateiconprivate":
                            AnimateIconPrivate = Strings.IsBool(p[1]);
                            break;
                        case "animateiconchannel":
                            AnimateIconChannel = Strings.IsBool(p[1]);
                            break;
                        case "highnotice":
                            {
                                Highlights.HighShowActive = Strings.IsBool(p[1]);
                                break;
                            }
                        // Both spellings set the same temp flag, and the later line wins.
                        case "gighballoon":
                        case "highballoon":
                            {
                                // Held in temp fields instead of on Highlights directly.
                                // LoadHighlight runs after the loop.
                                tempShowBalloonHighlight = Strings.IsBool(p[1]);
                                break;
                            }
                        case "highflashtime":
                            // An unparsable value keeps the temp value from before this line.
                            tempHighFlashTime = Num.ToInt(p[1], tempHighFlashTime);
                            break;
                        case "highlight":
                            // Kept as raw text for the post-loop highlight load.
                            tempHighlights = p[1];
                            break;
                        case "hlsoundfile":
                            // The sound path is resolved before it is held for the highlight load.
                            tempHighlightSound = Files.FindPath(p[1]);
                            break;
                        case "hlsound1":
                            tempHighlightPlaySound = Strings.IsBool(p[1]);
                            break;
                        case "highlightexclude":
                        case "hlignore":
                        {
                            // '¦'-separated and trimmed. Entries that
                            // Highlights.CheckHighlightIgnore accepts are left out of the list.
                            HighlightExcludeList.Clear();
                            var hlignoreEntry = p[1].Split('¦');
                            for (var o = 0; o < hlignoreEntry.Length; o++)
                            {
                                var entry = hlignoreEntry[o].Trim();
                                if (string.IsNullOrEmpty(entry)) continue;
                                if (Highlights.CheckHighlightIgnore(entry))
                                    continue;

                                // No duplicate check is made, so the same entry can appear in the
                                // list twice.
                                HighlightExcludeList.Add(entry);
                            }
                        }
                            break;
                        case "flashicons":
                            WindowOptions.FlashIcons = Strings.IsBool(p[1]);
                            break;
                        case "flashtext":
                            Highlights.FlashText = Strings.IsBool(p[1]);
                            break;
                        case "flashhighlights":
                            Highlights.Flash = Strings.IsBool(p[1]);
                            break;
                        case "highlighttips":
                            Highlights.UseHighlightTips = Strings.IsBool(p[1]);
                            break;
                        case "highlightsounds":
                            Highlights.UseHighlightSounds = Strings.IsBool(p[1]);
                            break;
                        case "highlightsoundsfocused":
                            Highlights.FocusedSound = Strings.IsBool(p[1]);
                            break;
                        case "highlightsoundsactive":
                            Highlights.PlayActiveSound = Strings.IsBool(p[1]);
                            break;
                        case "ignoremultihighlight":
                            Highlights.IgnoreMultiHighlight = Strings.IsBool(p[1]);
                            break;
                        case "ignoremultihighlightmax":
                            Highlights.IgnoreMultiHighlightMax = Num.ToInt(p[1], Highlights.IgnoreMultiHighlightMax);
                            break;
                        case "favicons":
                            Icons.UseFavIcon = Strings.IsBool(p[1]);
                            break;
                        case "mainicon":
                            // Every icon key passes the raw value and false to its Icons setter,
                            // and each key sets exactly one icon.
                            Icons.SetMainIcon(p[1], false);
                            break;
                        case "servericon":
                            Icons.SetServerConnectedIcon(p[1], false);
                            break;
                        case "channelicon":
                            Icons.SetChannelIcon(p[1], false);
                            break;
                        case "privicon":
                            Icons.SetPrivIcon(p[1], false);
                            break;
                        case "toolicon":
                            Icons.SetToolIcon(p[1], false);
                            break;
                        case "customicon":
                            Icons.SetCustomCustomIcon(p[1], false);
                            break;
                        case "foldericon":
                            Icons.SetFolderIcon(p[1], false);
                            break;
                        case "notifyicon":
                            Icons.SetNotifyIcon(p[1], false);
                            break;
                        case "monitoricon":
                            Icons.SetMonitorIcon(p[1], false);
                            break;
                        case "highlighticon":
                            Icons.SetHighlightIcon(p[1], false);
                            break;
                        case "treebararrowdownicon":
                            Icons.SetTreebarArrowDownIcon(p[1], false);
                            break;
                        case "treebararrowrighticon":
                            Icons.SetTreebarArrowRightIcon(p[1], false);
                            break;
                        case "scrolltobottomicon":
                            Icons.SetScrollToBottomIcon(p[1], false);
                            break;
                        case "treebarcloseicon":
                            Icons.SetTreebarCloseIcon(p[1], false);
                            break;
                        case "linemarkericon":
                            Icons.SetLineMarkerIcon(p[1], false);
                            break;
                        case "treebarshowtooltips":
                            Treebar.TreebarShowTooltips = Strings.IsBool(p[1]);
                            break;
                        case "toolbarconnectedicon":
                            Icons.SetToolbarConnectedIcon(p[1], false);
                            break;
                        case "toolbarconnectingicon":
                            Icons.SetToolbarConnectingIcon(p[1], false);
                            break;
                        case "toolbardisconnectedicon":
                            Icons.SetToolbarDisconnectedIcon(p[1], false);
                            break;
                        case "toolbarserverlisticon":
                            Icons.SetToolbarServerListIcon(p[1], false);
                            break;
                        case "toolbaroptionsicon":
                            Icons.SetToolbarOptionsIcon(p[1], false);
                            break;
                        case "toolbardccicon":
                            Icons.SetToolbarDccIcon(p[1], false);
                            break;
                        case "toolbarcascadeicon":
                            Icons.SetToolbarCascadeIcon(p[1], false);
                            break;
                        case "toolbartilehorizicon":
                            Icons.SetToolbarTileHorizIcon(p[1], false);
                            break;
                        case "toolbartileverticon":
                            Icons.SetToolbarTileVertIcon(p[1], false);
                            break;
                        case "toolbarwinampicon":
                            Icons.SetToolbarWinampIcon(p[1], false);
                            break;
                        case "toolbarprevicon":
                            Icons.SetToolbarPrevIcon(p[1], false);
                            break;
                        case "toolbarplayicon":
                            Icons.SetToolbarPlayIcon(p[1], false);
                            break;
                        case "toolbarpauseicon":
                            Icons.SetToolbarPauseIcon(p[1], false);
                            break;
                        case "toolbarstopicon":
                            Icons.SetToolbarStopIcon(p[1], false);
                            break;
                        case "toolbarnexticon":
                            Icons.SetToolbarNextIcon(p[1], false);
                            break;
                        case "toolbarnowplayingicon":
                            Icons.SetToolbarNowPlayingIcon(p[1], false);
                            break;
                        case "toolbarchannellisticon":
                            Icons.SetToolbarChannelListIcon(p[1], false);
                            break;
                        case "toolbarscriptseditoricon":
                            Icons.SetToolbarScriptEditorIcon(p[1], false);
                            break;
                        case "useproxy":
                            {
                                // Written directly here, but the proxyprotcol case below also sets
                                // UseProxy. Whichever of the two keys comes later in the file
                                // decides it.
                                IrcCore.UseProxy = Num.ToInt(p[1], 0);
                                break;
                            }

                        case "proxyusername":
                            {
                                IrcCore.ProxyUsername = p[1];
                                break;
                            }

                        case "proxypassword":
                            {
                                IrcCore.ProxyPassword = p[1];
                                break;
                            }

                        case "proxyport":
                            {
                                // Unparsable text gives 1080, not the current port.
                                IrcCore.ProxyPort = Num.ToInt(p[1], 1080);
                                break;
                            }

                        case "proxyhostname":
                            {
                                IrcCore.ProxyHostname = p[1];
                                break;
                            }

                        case "proxyprotcol":
                            {
                                // Uses its own numbering: 0 is Http with the proxy off, 1 is
                                // Socks4, 2 is Socks5 and 3 is Http, the last three with the proxy
                                // on. Any other number, or text, leaves both protocol and proxy
                                // flag as they were.
                                switch (Num.ToInt(p[1], 0))
                                {

                                    case 0:
                                        {
                                            IrcCore.ProxyProtocol = ProxyType.Http;
                                            IrcCore.UseProxy = 0;

                                            break;
                                        }

                                    case 1:
                                        {
                                            IrcCore.ProxyProtocol = ProxyType.Socks4;
                                            IrcCore.UseProxy = 1;

                                            break;
                                        }

                                    case 2:
                                        {
                                            IrcCore.ProxyProtocol = ProxyType.Socks5;
                                            IrcCore.UseProxy = 1;

                                            break;
                                        }

                                    case 3:
                                        {
                                            IrcCore.ProxyProtocol = ProxyType.Http;
                                            IrcCore.UseProxy = 1;

                                            break;
                                        }

                                }

                                break;
                            }

                        case "proxyprotocol":
                            {
                                // Uses a different numbering from the key above: 0 is Socks4, 1 is
                                // Socks5, and everything else, including text, is Http. It never
                                // touches UseProxy.
                                switch (Num.ToInt(p[1], 2))
                                {

                                    case 0:
                                        {
                                            IrcCore.ProxyProtocol = ProxyType.Socks4;

                                            break;
                                        }

                                    case 1:
                                        {
                                            IrcCore.ProxyProtocol = ProxyType.Socks5;

                                            break;
                                        }

                                    default:
                                        {
                                            IrcCore.ProxyProtocol = ProxyType.Http;

                                            break;
                                        }

                                }

                                break;
                            }

                        case "useservertime":
                            {
                                IrcCore.UseServerTime = Strings.IsBool(p[1]);
                                break;
                            }
                        case "newserverlist":
                            {
                                ServerOptions.UseNewServerlist = Strings.IsBool(p[1]);
                                break;
                            }

                        case "defaultport":
                            {
                                // Kept as text, not parsed as a number.
                                ServerOptions.DefaultPort = p[1];
                                break;
                            }

                        case "certificate":
                            {
                                ServerOptions.Certificate = Files.FindPath(p[1]);
                                break;
                            }

                        case "validatecert":
                            {
                                // Stored as an int, and unparsable text gives 1.
                                ServerOptions.ValidateCertificates = Num.ToInt(p[1], 1);
                                break;
                            }

                        case "autoreconnect":
                            {
                                IrcCore.AutoReconnect = Strings.IsBool(p[1]);
                                break;
                            }

                        case "autoresume":
                            {
                                ServerOptions.AutoResume = Strings.IsBool(p[1]);
                                break;
                            }

                        case "retryafter":
                            {
                                IrcCore.AutoRetryTime = Num.ToInt(p[1], IrcCore.AutoRetryTime);
                                break;
                            }

                        case "autoretrytimes":
                            {
                                IrcCore.AutoRetrys = Num.ToInt(p[1], IrcCore.AutoRetrys);
                                break;
                            }

                        case "autoretry":
                            {
                                IrcCore.AutoRetry = Strings.IsBool(p[1]);
                                break;
                            }

                        case "quitmsg":
                            {
                                ServerOptions.DefaultQuitMsg = p[1];
                                break;
                            }

                        case "partmsg":
                            {
                                ServerOptions.DefaultPartMsg = p[1];
                                break;
                            }

                        case "defaultban":
                            {
                                ServerOptions.DefaultBanType = p[1];
                                break;
                            }
                        case "randomquit":
                            {
                                ServerOptions.UseRandomQuitMessage = Strings.IsBool(p[1]);
                                break;
                            }

                        case "useutf8fallback":
                            {
                                IrcCore.UseUtf8Fallback = Strings.IsBool(p[1]);

                                break;
                            }

                        case "useutf8fallback2":
                            {
                                IrcCore.UseUtf8Fallback2 = Strings.IsBool(p[1]);

                                break;
                            }
                        case "trackaway":
                            {
                                IrcCore.TrackAway = Strings.IsBool(p[1]);
                                break;
                            }

                        case "trackawaymax":
                            {
                                // Unparsable text gives 100.
                                IrcCore.TrackAwayMax = Num.ToInt(p[1], 100);
                                break;
                            }

                        case "senddelay":
                            {
                                // Unparsable text gives 200, not the current delay.
                                IrcCore.SendDelay = Num.ToInt(p[1], 200);
                                break;
                            }

                        case "useservergrouplabels":
                            {
                                ServerOptions.UseServerGroupLabels = Strings.IsBool(p[1]);
                                break;
                            }

                        case "regainnick":
                            {
                                IrcCore.RegainNick = Strings.IsBool(p[1]);
                                break;
                            }

                        case "regainnicksecs":
                            {
                                ServerOptions.RegainNickSecs = Num.ToInt(p[1], ServerOptions.RegainNickSecs);
                                break;
                            }
                        case "defaultenc":
                            {
                                // A missing or -1 value picks the system default encoding. Any
                                // other number is taken as a code page, and Encoding.GetEncoding
                                // throws for one it does not know, which ends the loop in the
                                // catch block.
                                var encNum = Num.ToInt(p[1], -1);
                                ServerOptions.DefaultEncoding = encNum == -1
                                    ? System.Text.Encoding.Default
                                    : System.Text.Encoding.GetEncoding(encNum);
                                break;
                            }

                        case "usesounds":
                            {
                                SoundOptions.UseSounds = Strings.IsBool(p[1]);
                                break;
                            }

                        case "focusedsounds":
                            {
                                SoundOptions.FocusedSound = Strings.IsBool(p[1]);
                                break;
                            }

                        case "activesounds":
                            {
                                SoundOptions.PlayActiveWindows = Strings.IsBool(p[1]);
                                break;
                            }

                        case "usecustombeeps":
                            {
                                SoundOptions.UseCustomBeep = Strings.IsBool(p[1]);
                                break;
                            }

                        case "custombeepsfile":
                            {
                                SoundOptions.CustomBeepFile = Files.FindPath(p[1]);
                                break;
                            }

                        case "beeps":
                            {
                                // Unparsable text gives 5 beeps.
                                SoundOptions.Beeps = Num.ToInt(p[1], 5);
                                break;
                            }

                        case "beepsdelay":
                            {
                                // Unparsable text gives a delay of 100.
                                SoundOptions.BeepDelay = Num.ToInt(p[1], 100);
                                break;
                            }

                        case "sounds_connect":
                            {
                                // Each sounds_ key maps to exactly one Enums.SoundEvent, and the
                                // raw value is handed to SetSound.
                                SoundOptions.SetSound(p[1], Enums.SoundEvent.Connect);
                                break;
                            }

                        case "sounds_disconnect":
                            {
                                SoundOptions.SetSound(p[1], Enums.SoundEvent.Disconnect);
                                break;
                            }

                        case "sounds_join":
                            {
                                SoundOptions.SetSound(p[1], Enums.SoundEvent.Join);
                                break;
                            }

                        case "sounds_part":
                            {
                                SoundOptions.SetSound(p[1], Enums.SoundEvent.Part);
                                break;
                            }

                        case "sounds_invite":
                            {
                                SoundOptions.SetSound(p[1], Enums.SoundEvent.Invite);
                                break;
                            }

                        case "sounds_kick":
                            {
                                SoundOptions.SetSound(p[1], Enums.SoundEvent.Kick);
                                break;
                            }

                        case "sounds_notice":
                            {
                                SoundOptions.SetSound(p[1], Enums.SoundEvent.Notice);
                                break;
                            }

                        case "sounds_dccsend":
                            {
                                SoundOptions.SetSound(p[1], Enums.SoundEvent.DccSend);
                                break;
                            }

                        case "sounds_dccchat":
                            {
                                SoundOptions.SetSound(p[1], Enums.SoundEvent.DccChat);
                                break;
                            }

                        case "sounds_dccchatmsg":
                            {
                                SoundOptions.SetSound(p[1], Enums.SoundEvent.DccChatMsg);
                                break;
                            }

                        case "sounds_privmsg":
                            {
                                SoundOptions.SetSound(p[1], Enums.SoundEvent.PrivMsg);
                                break;
                            }

                        case "sounds_chanmsg":
                            {
                                SoundOptions.SetSound(p[1], Enums.SoundEvent.ChanMsg);
                                break;
                            }

                        case "sounds_buffer":
                            {
                                SoundOptions.SetSound(p[1], Enums.SoundEvent.Buffer);
                                break;
                            }

                        case "sounds_dccsuccess":
                            {
                                SoundOptions.SetSound(p[1], Enums.SoundEvent.DccSuccess);
                                break;
                            }

                        case "sounds_dccfail":
                            {
                                SoundOptions.SetSound(p[1], Enums.SoundEvent.DccFail);
                                break;
                            }

                        case "sounds_notifyonline":
                            {
                                SoundOptions.SetSound(p[1], Enums.SoundEvent.NotifyOnline);
                                break;
                            }

                        case "sounds_notifyoffline":
                            {
                                SoundOptions.SetSound(p[1], Enums.SoundEvent.NotifyOffline);
                                break;
                            }

                        case "sounds_openprivatewindow":
                            {
                                SoundOptions.SetSound(p[1], Enums.SoundEvent.OpenPrivateWindow);
                                break;
                            }

                        case "sounds_opendccchatwindow":
                            {
                                SoundOptions.SetSound(p[1], Enums.SoundEvent.OpenDccChatWindow);
                                break;
                            }

                        case "wavefolder":
                            {
                                // Each folder key passes a fixed type name and the raw value to
                                // SetFolder.
                                SoundOptions.SetFolder("Wave", p[1]);
                                break;
                            }
                        case "midifolder":
                            {
                                SoundOptions.SetFolder("Midi", p[1]);
                                break;
                            }
                        case "mp3folder":
                            {
                                SoundOptions.SetFolder("Mp3", p[1]);
                                break;
                            }
                        case "wmafolder":
                            {
                                SoundOptions.SetFolder("Wma", p[1]);
                                break;
                            }
                        case "oggfolder":
                            {
                                SoundOptions.SetFolder("Ogg", p[1]);
                                break;
                            }

                        case "excludebeep":
                            {
                                SoundOptions.BeepingExcludeList.Clear();
                                // '¦'-separated. Blanks are dropped and duplicates skipped, but
                                // entries are not trimmed. The include list below follows the same
                                // rules.
                                var beepsEx = p[1].Split('¦');
                                for (var o = 0; o < beepsEx.Length; o++)
                                {
                                    if (!string.IsNullOrEmpty(beepsEx[o]) &&
                                        !SoundOptions.BeepingExcludeList.Contains(beepsEx[o]))
                                    {
                                        SoundOptions.BeepingExcludeList.Add(beepsEx[o]);
                                    }
                                }
                                break;
                            }

                        case "includebeep":
                            {
                                SoundOptions.BeepingIncludeList.Clear();
                                // Same rules as excludebeep: cleared, '¦'-separated, untrimmed,
                                // blanks and duplicates dropped.
                                var beepsIn = p[1].Split('¦');
                                for (var o = 0; o < beepsIn.Length; o++)
                                {
                                    if (!string.IsNullOrEmpty(beepsIn[o]) &&
                                        !SoundOptions.BeepingIncludeList.Contains(beepsIn[o]))
                                    {
                                        SoundOptions.BeepingIncludeList.Add(beepsIn[o]);
                                    }
                                }
                                break;
                            }

                        case "statusbardock":
                            {
                                // The fallback dock side is Bottom for the statusbar, while the
                                // switchbar, menubar and toolbar fall back to Top.
                                Statusbar.StatusbarDockStyle = GetDockStyle(p[1], DockStyle.Bottom);
                                break;
                            }
                        case "fullscreenstatusbar":
                            {
                                // The fullscreen dock side also falls back to Bottom.
                                Statusbar.FullscreenStatusbarDockStyle = GetDockStyle(p[1], DockStyle.Bottom);
                                break;
                            }
                        case "statusbar":
                            {
                                Statusbar.ShowStatusbar = Strings.IsBool(p[1]);
                                break;
                            }
                        case "fullscreenshowstatusbar":
                            {
                                Statusbar.FullscreenShowStatusbar = Strings.IsBool(p[1]);
                                break;
                            }
                        case "statusinfo":
                            {
                                Statusbar.ShowInfo = Strings.IsBool(p[1]);
                                // Label visibility is set at once here, as well as stored, because
                                // nothing after the loop reapplies it.
                                MainForm.Statusbar.InfoLabel.Visible = Statusbar.ShowInfo;
                                break;
                            }
                        case "statusserver":
                            {
                                Statusbar.ShowServer = Strings.IsBool(p[1]);
                                // Same store-and-show pattern as the info label, for the server
                                // label.
                                MainForm.Statusbar.Serverlabel.Visible = Statusbar.ShowServer;
                                break;
                            }
                        case "statusnick":
                            {
                                Statusbar.ShowNick = Strings.IsBool(p[1]);
                                MainForm.Statusbar.NickLabel.Visible = Statusbar.ShowNick;
                                break;
                            }
                        case "statuslag":
                            {
                                Statusbar.ShowLag = Strings.IsBool(p[1]);
                                MainForm.Statusbar.LagLabel.Visible = Statusbar.ShowLag;
                                break;
                            }

                        case "statuswinamp":
                            {
                                // Unlike the other statusbar items, no label visibility is set
                                // here.
                                Statusbar.ShowMediaplayer = Strings.IsBool(p[1]);
                                break;
                            }

                        case "statusbw":
                            {
                                Statusbar.ShowBw = Strings.IsBool(p[1]);
                                MainForm.Statusbar.BandwidthLabel.Visible = Statusbar.ShowBw;
                                break;
                            }
                        case "statusprogress":
                            {
                                Statusbar.ShowProgress = Strings.IsBool(p[1]);
                                MainForm.Statusbar.ToolStripProgressBar.Visible = Statusbar.ShowProgress;
                                break;
                            }
                        case "hlsoundstatus":
                            {
                                Statusbar.ShowSound = Strings.IsBool(p[1]);
                                MainForm.Statusbar.MuteLabel.Visible = Statusbar.ShowSound;
                                break;
                            }

                        case "statusbarexpand":
                            {

                                Statusbar.AutoExpand = Strings.IsBool(p[1]);
                                // Auto-expand uses Flow layout, and without it the statusbar uses
                                // Table layout.
                                MainForm.Statusbar.LayoutStyle = Statusbar.AutoExpand
                                                                           ? ToolStripLayoutStyle.Flow
                                                                           : ToolStripLayoutStyle.Table;
                                break;
                            }
                        case "bw":
                            {
                                // The adaptor name is stored as raw text.
                                Sysinfo.NetworkAdaptor = p[1];
                                break;
                            }
                        case "sysinfo":
                            {
                                // The value must be exactly "name¦template". Anything else is
                                // ignored. Unlike the list keys, these lines add up across the
                                // file, one trigger per name.
                                var v = p[1].Split('¦');
                                if (v.Length != 2)
                                {
                                    break;
                                }
                                // Removing before adding keeps Dictionary.Add from throwing on a
                                // repeated name, so a later line for the same name replaces the
                                // earlier template.
                                if (SysinfoTriggers.ContainsKey(v[0]))
                                {
                                    SysinfoTriggers.Remove(v[0]);
                                }
                                // Memory templates are rewritten so the unit is a separate word.
                                // For example, "$memfreeMB" becomes "$memfree Mb".
                                SysinfoTriggers.Add(v[0],
                                                    v[1].Replace("$memtotalMb", "$memtotal Mb")
                                                        .Replace("$memfreeMb", "$memfree Mb")
                                                        .Replace("$memtotalMB", "$memtotal Mb")
                                                        .Replace("$memfreeMB", "$memfree Mb"));
                                break;
                            }
                        case "usetray":
                            TrayIconOptions.UseTrayIcon = Strings.IsBool(p[1]);
                            // Errors from showing or hiding the tray icon are swallowed so that
                            // one failure does not end the whole load in the catch block.
                            try
                            {
                                MainForm.NotifyIcon.Visible = TrayIconOptions.UseTrayIcon;
                            }
                            catch { }
                            break;
                        case "minimizetray":
                            TrayIconOptions.MinimizeToTray = Strings.IsBool(p[1]);
                            break;
                        case "hidetaskbar":
                            // Applied at once through MainForm. The parsed flag is not stored by
                            // this case.
                            MainForm.ToggleTaskbar(Strings.IsBool(p[1]));
                            break;
                        case "trayclose":
                            TrayIconOptions.SendToTrayOnExit = Strings.IsBool(p[1]);
                            break;
                        case "traysingleclick":
                            TrayIconOptions.UseSingleClickTray = Strings.IsBool(p[1]);
                            break;
                        case "treebarshowmode":
                            {
                                // The number is cast straight to the enum, and unparsable text
                                // gives 0.
                                Treebar.TreebarShow = (Enums.TreebarShowMode) Num.ToInt(p[1], 0);
                                break;
                            }
                        case "treebarfullwidthrightclick":
                            Treebar.UseFullWidthRightClick = Strings.IsBool(p[1]);
                            break;
                        case "treebarmousescroll":
                            Treebar.UseMouseScroll = Strings.IsBool(p[1]);
                            break;
                        case "treebarunreadfollowsscrollbar":
                            Treebar.UnreadFollowsScrollbar = Strings.IsBool(p[1]);
                            break;
                        case "treebarcollapseothers":
                            Treebar.CollapseOthers = Strings.IsBool(p[1]);
                            break;
                        case "treebarshowcloseicon":
                            Treebar.TreebarShowCloseIcon = Num.ToInt(p[1], Treebar.TreebarShowCloseIcon);
                            break;
                        case "treebarexpandfoldersfocus":
                            Treebar.ExpandFolderOnFocus = Strings.IsBool(p[1]);
                            break;
                        case "treebarshowshortcuts":
                            Treebar.ShowShortcuts = Strings.IsBool(p[1]);
                            break;
                        case "treebarshowarrows":
                            Treebar.TreebarShowArrows = Strings.IsBool(p[1]);
                            break;
                        case "useflattreebar":
                            // A true/false key that writes the same field as treebarshowmode: true
                            // gives Left and false gives Off. The later line wins.
                            Treebar.TreebarShow = Strings.IsBool(p[1])
                                                      ? Enums.TreebarShowMode.Left
                                                      : Enums.TreebarShowMode.Off;
                            break;
                        case "treebaruseservercolor":
                            // left sidebar server text color
                            Treebar.UseServerColor = Strings.IsBool(p[1]);
                            break;
                        case "treebarspacing":
                            // Set on the treebar control itself rather than on a static option,
                            // with the control's current spacing as fallback.
                            MainForm.DockManager.Treebar.NodeSpacing = Num.ToInt(p[1],
                                                                                 MainForm.DockManager.Treebar.NodeSpacing);
                            break;
                        case "treebarnetwork":
                            Treebar.Network = Strings.IsBool(p[1]);
                            break;
                        case "treebarnick":
                            Treebar.Nick = Strings.IsBool(p[1]);
                            break;
                        case "treebarwindowmenu":
                            Treebar.TreebarWindowMenu = Strings.IsBool(p[1]);
                            break;
                        case "treebarshowicons":
                        case "sideshowicons":
                            // left sidebar buttons, on or off
                            Treebar.TreebarShowIcons = Strings.Compare(p[1], "True", true);
                            break;
                        case "sidebarfontws":
                            // left sidebar server font weight
                            Treebar.Treebarws = (FontStyle) Num.ToInt(p[1], (int) Treebar.Treebarws);
                            break;
                        case "sidebarfontwc":
                            // left sidebar channel font weight
                            Treebar.Treebarwc = (FontStyle) Num.ToInt(p[1], (int) Treebar.Treebarwc);
                            break;
                        case "sidebarfontwp":
                            // left sidebar priv font weight
                            Treebar.Treebarwp = (FontStyle) Num.ToInt(p[1], (int) Treebar.Treebarwp);
                            break;
                        case "sidebarfontwt":
                            // left sidebar notice font weight
                            Treebar.Treebarwt = (FontStyle) Num.ToInt(p[1], (int) Treebar.Treebarwt);
                            break;
                        case "sidebarfontwpr":
                            // left sidebar highlight font weight
                            Treebar.Treebarwpr = (FontStyle) Num.ToInt(p[1], (int) Treebar.Treebarwpr);
                            break;
                        case "sidebarfontwy":
                            // left sidebar message font weight
                            Treebar.Treebarwy = (FontStyle) Num.ToInt(p[1], (int) Treebar.Treebarwy);
                            break;
                        case "sidebarfontwco":
                            // left sidebar channel offline font weight
                            Treebar.Treebarwco = (FontStyle) Num.ToInt(p[1], (int) Treebar.Treebarwco);
                            break;
                        case "sidebarfontwho":
                            // left sidebar server offline font weight
                            Treebar.Treebarwho = (FontStyle) Num.ToInt(p[1], (int) Treebar.Treebarwho);
                            break;
                        case "sidebarfontwv":
                            // left sidebar folder font weight
                            Treebar.Treebarwv = (FontStyle) Num.ToInt(p[1], (int) Treebar.Treebarwv);
                            break;
                        case "sidebarfontwn":
                            // left sidebar notify font weight
                            Treebar.Treebarwn = (FontStyle) Num.ToInt(p[1], (int) Treebar.Treebarwn);
                            break;
                        case "treebarfontweight":
                        {
                            var fonts = p[1].Split('¦');
                            // Needs at least 10 '¦' fields, or the line is ignored. With 11 or 12
                            // fields, field 10 is also read. Fields 11 and 12 need 13 fields, so a
                            // 12-field line never applies field 11. Field 13 needs 14 fields and
                            // field 14 needs 15.
                            if (fonts.Length <= 9)
                            {
                                break;
                            }
                            // Each field is cast to FontStyle, so values combine flag bits. For
                            // example, 3 is Bold plus Italic, and an unparsable field keeps that
                            // style's current value.
                            Treebar.Treebarws = (FontStyle) Num.ToInt(fonts[0], (int) Treebar.Treebarws);
                            Treebar.Treebarwc = (FontStyle) Num.ToInt(fonts[1], (int) Treebar.Treebarwc);
                            Treebar.Treebarwp = (FontStyle) Num.ToInt(fonts[2], (int) Treebar.Treebarwp);
                            Treebar.Treebarwt = (FontStyle) Num.ToInt(fonts[3], (int) Treebar.Treebarwt);
                            Treebar.Treebarwpr = (FontStyle) Num.ToInt(fonts[4], (int) Treebar.Treebarwpr);
                            Treebar.Treebarwy = (FontStyle) Num.ToInt(fonts[5], (int) Treebar.Treebarwy);
                            Treebar.Treebarwco = (FontStyle) Num.ToInt(fonts[6], (int) Treebar.Treebarwco);
                            Treebar.Treebarwho = (FontStyle) Num.ToInt(fonts[7], (int) Treebar.Treebarwho);
                            Treebar.Treebarwv = (FontStyle) Num.ToInt(fonts[8], (int) Treebar.Treebarwv);
                            Treebar.Treebarwn = (FontStyle) Num.ToInt(fonts[9], (int) Treebar.Treebarwn);
                            if (fonts.Length <= 10)
                            {
                                break;
                            }
                            // Reached with 11 or more fields, so an 11-field line stops right
                            // after this style.
                            Treebar.Treebarwf = (FontStyle) Num.ToInt(fonts[10], (int) Treebar.Treebarwf);
                            if (fonts.Length <= 12)
                            {
                                break;
                            }
                            Treebar.Treebarwow = (FontStyle) Num.ToInt(fonts[11], (int) Treebar.Treebarwow);
                            Treebar.Treebarwpo = (FontStyle) Num.ToInt(fonts[12], (int) Treebar.Treebarwpo);
                            if (fonts.Length <= 13)
                            {
                                break;
                            }
                            Treebar.Treebarwcu = (FontStyle) Num.ToInt(fonts[13], (int) Treebar.Treebarwcu);
                            if (fonts.Length <= 14)
                            {
                                break;
                            }
                            Treebar.Treebarwno = (FontStyle) Num.ToInt(fonts[14], (int) Treebar.Treebarwno);
                        }
                            break;

                        #region Links options

                        case "linksfontweight":
                            {
                                // The number goes through byte on its way to TextView.Style. A
                                // missing or unparsable value gives 4.
                                Links.LinkStyle = (TextView.Style) (byte) Num.ToInt(p[1], 4);
                                break;
                            }

                        #endregion
                        case "treebarfont":
                        case "sidebarfont":
                            // left sidebar font
                            MainForm.DockManager.Treebar.SetFont(p[1]);
                            break;
                        case "treebarstrip":
                        case "sidebarstrip":
                            // left sidebar strip prefix
                            Treebar.TreebarStripPrefix = Strings.IsBool(p[1]);
                            break;
                        case "treebaryoufollow":
                        case "sidebarpre":
                            // left sidebar show you follow
                            Treebar.TreebarYouFollow = Strings.IsBool(p[1]);
                            break;
                        case "treebarshowusers":
                        case "sideshowusers":
                            // left sidebar show nicklist
                            {
                                // The old state is kept so ToggleNicklist runs only on a real
                                // change. Calling it when nothing changed would flip the view.
                                var tempshow = Treebar.TreebarShowNicklist;
                                Treebar.TreebarShowNicklist = Strings.IsBool(p[1]);
                                if (tempshow != Treebar.TreebarShowNicklist)
                                {
                                    MainForm.DockManager.Treebar.ToggleNicklist();
                                }
                                break;
                            }

                        case "treebarusersfollow":
                        case "sideusersfollow":
                            // left sidebar follow
                            Treebar.TreebarChanFollow = Strings.IsBool(p[1]);
                            break;
                        case "treebarscroll":
                            // left sidebar scrolling
                            Treebar.TreebarHorizontalScroll = Strings.IsBool(p[1]);
                            break;
                        case "treebarverticalscroll":
                            Treebar.TreebarVerticalScroll = Strings.IsBool(p[1]);
                            break;
                        case "treebarusefolders":
                        {
                            var tempfolders = Treebar.UseFolders;
                            // Stored before the comparison below, so Reset rebuilds with the new
                            // folder setting.
                            Treebar.UseFolders = Strings.IsBool(p[1]);
                            if (tempfolders != Treebar.UseFolders)
                            {
                                // if it's changed, update the sidebar automatically
                                MainForm.DockManager.Treebar.Reset();
                            }
                            break;
                        }

                        case "treebarshowcount":
                        {
                            var tempshowcnt = Treebar.ShowCount;
                            Treebar.ShowCount = Strings.IsBool(p[1]);
                            // As with the nicklist toggle, ToggleShowCount runs only when the flag
                            // changes, so a reload with the same value leaves the treebar alone.
                            if (tempshowcnt != Treebar.ShowCount)
                            {
                                MainForm.DockManager.Treebar.ToggleShowCount();
                            }
                            break;
                        }

                        case "treebarshowmessagescount":
                            Treebar.ShowOnlyMessagesCount = Strings.IsBool(p[1]);
                            break;
                        case "treebarshowunreadcount":
                            Treebar.ShowUnreadMessageCount = Strings.IsBool(p[1]);
                            break;
                        case "nicklistprioheight":
                            NicklistBox.PrioritizeHeight = Strings.IsBool(p[1]);
                            break;
                        case "nicklistspacing":
                            // Unparsable text gives 0 extra height.
                            NicklistBox.ExtraHeight = Num.ToInt(p[1], 0);
                            break;
                        case "nicklistlock":
                            NicklistBox.LockNicklist = Strings.IsBool(p[1]);
                            break;
                        case "nicklistdrawlines":
                            NicklistBox.DrawLines = Strings.IsBool(p[1]);
                            break;
                        case "nicklistshowtooltips":
                            NicklistBox.ShowTooltip = Strings.IsBool(p[1]);
                            break;
                        case "nicklisttooltip":
                            NicklistBox.TooltipText = p[1];
                            break;
                        case "nicklistusercount":
                            NicklistBox.UserCountText = p[1];
                            break;
                        case "nicklistpos":
                        case "userlistpos":
                        {
                            // Both key names cast the number to WindowOptions.NicklistPos, and
                            // unparsable text gives 0. After the loop, nicklists still on their
                            // default dock follow this value.
                            NicklistBox.NicklistDefaultPos = (WindowOptions.NicklistPos) Num.ToInt(p[1], 0);
                            break;
                        }

                        case "nicklistsize":
                        case "userlistsize":
                        {
                            // Both key names share this size, with the current size as fallback.
                            WindowOptions.NicklistSize = Num.ToInt(p[1], WindowOptions.NicklistSize);
                            break;
                        }

                        case "nicklistyourpre":
                        case "userlistyourpre":
                            NicklistBox.NicklistYouFollow = Strings.IsBool(p[1]);
                            break;
                        case "nicklistbuttons":
                        case "userlistbuttons":
                            NicklistBox.NicklistShowButtons = Strings.IsBool(p[1]);
                            break;
                        case "nicklistmulti":
                        case "userlistmulti":
                            NicklistBox.NicklistMultiSelect = Strings.IsBool(p[1]);
                            break;
                        case "nicklistmousedragselect":
                            NicklistBox.MouseDragSelect = Strings.IsBool(p[1]);
                            break;
                        case "nickliststrip":
                        case "userliststrip":
                            NicklistBox.NicklistStripPrefix = Strings.IsBool(p[1]);
                            break;
                        case "nicklistsort":
                        case "userlistsort":
                        {
                            var val = Num.ToInt(p[1], NicklistBox.NicklistSort);
                            // The list is resorted only when the sort mode changes. Both branches
                            // store the value.
                            if (val != NicklistBox.NicklistSort)
                            {
                                NicklistBox.NicklistSort = val;
                                // The resort runs after the new mode is stored, so it sorts by the
                                // new mode.
                                NicklistBox.ResortNicklist();
                            }
                            else
                            {
                                NicklistBox.NicklistSort = val;
                            }
                            break;
                        }

                        case "nicklistfont":
                        case "userlistfont":
                        {
                            // Both key names pass the raw font text to NicklistBox.SetFont.
                            NicklistBox.SetFont(p[1]);
                            break;
                        }

                        case "nicklistshowscrollbar":
                        {
                            // Uses the same mapping as showscrollbar: numbers are kept, "False"
                            // becomes 1 and other text becomes 0.
                            if (Num.IsNumeric(p[1]))
                            {
                                // The fallback 1 applies only when ToInt rejects text that
                                // IsNumeric accepted.
                                NicklistBox.ShowScrollbar = Num.ToInt(p[1], 1);
                            }
                            else if (Strings.Compare(p[1], "False", true))
                            {
                                NicklistBox.ShowScrollbar = 1;
                            }
                            else
                            {
                                NicklistBox.ShowScrollbar = 0;
                            }
                        }
                            break;
                        case "nicklistcolorprefix":
                            NicklistBox.NicklistColorPrefix = Strings.IsBool(p[1]);
                            break;
                        case "nicklistautohide":
                            NicklistBox.NicklistAutoHide = Strings.IsBool(p[1]);
                            break;
                        case "nicklistautohideinterval":
                            NicklistBox.AutoHideInterval = Num.ToInt(p[1], NicklistBox.AutoHideInterval);
                            break;
                        case "userlistprew":
                            // Each userlistpre key sets one prefix style as a FontStyle cast,
                            // keeping the current style when the text does not parse.
                            NicklistBox.NicklistW = (FontStyle) Num.ToInt(p[1], (int) NicklistBox.NicklistW);
                            break;
                        case "userlistprey":
                            NicklistBox.NicklistY = (FontStyle) Num.ToInt(p[1], (int) NicklistBox.NicklistY);
                            break;
                        case "userlistpreu":
                            NicklistBox.NicklistU = (FontStyle) Num.ToInt(p[1], (int) NicklistBox.NicklistU);
                            break;
                        case "userlistpreo":
                            NicklistBox.NicklistO = (FontStyle) Num.ToInt(p[1], (int) NicklistBox.NicklistO);
                            break;
                        case "userlistpreh":
                            NicklistBox.NicklistH = (FontStyle) Num.ToInt(p[1], (int) NicklistBox.NicklistH);
                            break;
                        case "userlistprev":
                            NicklistBox.NicklistV = (FontStyle) Num.ToInt(p[1], (int) NicklistBox.NicklistV);
                            break;
                        case "nicklistfontweight":
                        {
                            var fonts = p[1].Split('¦');
                            // Needs at least 6 '¦' fields, or the line is ignored. Field order
                            // here is W, Y, H, O, V, U, which is not the order of the single
                            // userlistpre keys. Fields 6 and 7 need 8 fields, so a 7-field line
                            // reads only the first six.
                            if (fonts.Length <= 5)
                            {
                                break;
                            }
                            NicklistBox.NicklistW = (FontStyle) Num.ToInt(fonts[0], (int) NicklistBox.NicklistW);
                            NicklistBox.NicklistY = (FontStyle) Num.ToInt(fonts[1], (int) NicklistBox.NicklistY);
                            NicklistBox.NicklistH = (FontStyle) Num.ToInt(fonts[2], (int) NicklistBox.NicklistH);
                            NicklistBox.NicklistO = (FontStyle) Num.ToInt(fonts[3], (int) NicklistBox.NicklistO);
                            NicklistBox.NicklistV = (FontStyle) Num.ToInt(fonts[4], (int) NicklistBox.NicklistV);
                            NicklistBox.NicklistU = (FontStyle) Num.ToInt(fonts[5], (int) NicklistBox.NicklistU);
                            if (fonts.Length <= 7)
                            {
                                break;
                            }
                            NicklistBox.NicklistOw = (FontStyle) Num.ToInt(fonts[6], (int) NicklistBox.NicklistOw);
                            NicklistBox.NicklistPo = (FontStyle) Num.ToInt(fonts[7], (int) NicklistBox.NicklistPo);
                        }
                            break;
                        case "shownicklisticons":
                            NicklistIcons.ShowNicklistIcons = Strings.IsBool(p[1]);
                            break;
                        case "nicklistshowusercount":
                            NicklistBox.ShowUserCount = Strings.IsBool(p[1]);
                            break;
                        case "nicklistautohideexclude":
                        {
                            NicklistBox.ExcludeAutohide.Clear();
                            // '¦'-separated. Blanks are dropped and duplicates skipped. Entries
                            // are not trimmed, and the names must match window names exactly for
                            // the auto-hide test after the loop.
                            var exs = p[1].Split('¦');
                            for (var h = 0; h < exs.Length; h++)
                            {
                                if (!string.IsNullOrEmpty(exs[h]) && !NicklistBox.ExcludeAutohide.Contains(exs[h]))
                                {
                                    NicklistBox.ExcludeAutohide.Add(exs[h]);
                                }
                            }
                            break;
                        }
                        case "nicklistautohideinclude":
                        {
                            NicklistBox.IncludeAutohide.Clear();
                            var incs = p[1].Split('¦');
                            for (var h = 0; h < incs.Length; h++)
                            {
                                if (!string.IsNullOrEmpty(incs[h]) && !NicklistBox.IncludeAutohide.Contains(incs[h]))
                                {
                                    NicklistBox.IncludeAutohide.Add(incs[h]);
                                }
                            }
                            break;
                        }

                        case "quickpassword":
                            // Stored exactly as written in the file.
                            QuickConnect.Password = p[1];
                            break;
                        case "quickenablessl":
                            QuickConnect.EnableSsl = Strings.IsBool(p[1]);
                            break;
                        case "quickautoupdate":
                            QuickConnect.AutoUpdate = Strings.IsBool(p[1]);
                            break;
                        case "quickconnect":
                            QuickConnect.ShowQuickConnect = Strings.IsBool(p[1]);
                            break;
                        case "usernick":
                            QuickConnect.UserNick = p[1];
                            break;
                        case "realname":
                            QuickConnect.RealName = p[1];
                            break;
                        case "nick2":
                            QuickConnect.AlternateNick = p[1];
                            break;
                        case "nick":
                            QuickConnect.Nick = p[1];
                            break;
                        case "autojoin":
                            QuickConnect.AutoChannels = p[1];
                            break;
                        case "serverhost":
                            QuickConnect.ServerHost = p[1];
                            break;
                        case "serverport":
                            QuickConnect.ServerPort = p[1];
                            break;
                        case "chanliststart":
                            QuickConnect.ShowChannelListStart = Strings.IsBool(p[1]);
                            break;
                        case "chanlist":
                            QuickConnect.ShowChannelList = Strings.IsBool(p[1]);
                            break;
                        case "chanminusers":
                            // Unparsable text gives 5, not the current value. The two channel keys
                            // below use the same fallback.
                            QuickConnect.MinUsers = Num.ToInt(p[1], 5);
                            break;
                        case "chandelayjoins":
                            QuickConnect.DelayBetweenJoins = Num.ToInt(p[1], 5);
                            break;
                        case "chanmaxusers":
                            QuickConnect.MaxUsers = Num.ToInt(p[1], 5);
                            break;
                        case "quickcommands":
                        {
                            QuickConnect.QuickCommands.Clear();
                            // '¦'-separated. Blanks are dropped but duplicates are kept, and order
                            // is preserved.
                            var cms = p[1].Split('¦');
                            for (var o = 0; o < cms.Length; o++)
                            {
                                if (!string.IsNullOrEmpty(cms[o]))
                                {
                                    QuickConnect.QuickCommands.Add(cms[o]);
                                }
                            }
                        }
                            break;

                        #region Window options

                        case "titlebartext":
                            WindowOptions.TitlebarText = p[1];
                            break;
                        case "togglesearchbox":
                            WindowOptions.ToggleSearchbox = Strings.IsBool(p[1]);
                            break;
                        case "autohidetopicbox":
                            TopicBox.AutoHide = Strings.IsBool(p[1]);
                            break;
                        case "autohidetopicboxinterval":
                            TopicBox.AutoHideInterval = Num.ToInt(p[1], TopicBox.AutoHideInterval);
                            break;
                        case "maintransparency":
                            WindowOptions.MainTransparency = Num.ToInt(p[1], WindowOptions.MainTransparency);
                            break;
                        case "undockedtransparency":
                            WindowOptions.UndockedTransparency = Num.ToInt(p[1], WindowOptions.UndockedTransparency);
                            break;
                        case "opennewwindowsondesktop":
                            WindowOptions.OpenNewWindowsOnDesktop = Strings.IsBool(p[1]);
                            break;
                        case "editboxpadding":
                            // Unparsable text gives 0 padding. The topic box padding below works
                            // the same way.
                            WindowOptions.EditboxPadding = Num.ToInt(p[1], 0);
                            break;
                        case "topicboxpadding":
                            WindowOptions.TopicboxPadding = Num.ToInt(p[1], 0);
                            break;
                        case "autotile":
                            WindowOptions.AutoTile = Num.ToInt(p[1], 0);
                            break;
                        case "borderstyle":
                            // Held in bordstyle until after the loop. Unparsable text gives
                            // Sizable rather than the current style.
                            bordstyle = (FormBorderStyle) Num.ToInt(p[1], (int) FormBorderStyle.Sizable);
                            break;
                        case "undockedwindowstyle":
                            // Applied at once, with Sizable for unparsable text.
                            WindowOptions.UndockedWindowStyle = (FormBorderStyle) Num.ToInt(p[1], (int) FormBorderStyle.Sizable);
                            break;
                        case "showtitlebar":
                            showTitlebar = Strings.IsBool(p[1]);
                            break;
                        case "menubaricons":
                            WindowOptions.MenubarShowIcons = Strings.IsBool(p[1]);
                            // The MDI icon item is shown or hidden at once to match the flag.
                            MainForm.Menubar.MdiIconItem.Visible = WindowOptions.MenubarShowIcons;
                            break;
                        case "menubarwindowicons":
                            WindowOptions.MenubarShowWindowsIcons = Strings.IsBool(p[1]);
                            // The menubar window icons are refreshed straight away rather than
                            // after the loop.
                            MainForm.Menubar.ForceUpdateControlIcons();
                            break;
                        case "editboxlines":
                            // Uses its own numbering: 0 means 1 line, 1 means 2 lines and 2 means
                            // 0. Any other number leaves the setting unchanged. The editboxlines2
                            // key below stores the number as given.
                            switch (Num.ToInt(p[1], WindowOptions.EditboxLines))
                            {
                                case 0:
                                    WindowOptions.EditboxLines = 1;
                                    break;
                                case 1:
                                    WindowOptions.EditboxLines = 2;
                                    break;
                                case 2:
                                    WindowOptions.EditboxLines = 0;
                                    break;
                            }
                            break;
                        case "editboxlines2":
                            // Since both keys write EditboxLines, whichever of editboxlines and
                            // editboxlines2 comes later in the file wins.
                            WindowOptions.EditboxLines = Num.ToInt(p[1], WindowOptions.EditboxLines);
                            break;
                        case "zoomeditbox":
                            WindowOptions.ZoomEditbox = Strings.IsBool(p[1]);
                            break;
                        case "editboxautocompletetags":
                            WindowOptions.AutoCompleteTags = Strings.IsBool(p[1]);
                            break;
                        case "spellcheckcolor":
                            // Unparsable text gives 0.
                            WindowOptions.SpellcheckColor = Num.ToInt(p[1], 0);
                            break;
                        case "confirmpaste":
                            Editbox.ConfirmPasteLines = Strings.IsBool(p[1]);
                            break;
                        case "confirmpastelines":
                            Editbox.PasteLInes = Num.ToInt(p[1], Editbox.PasteLInes);
                            break;
                        case "editboxshowpastesubmit":
                            Editbox.ShowPasteSubmitMenu = Strings.IsBool(p[1]);
                            break;
                        case "editboxminimumlines":
                            Editbox.MinimumLines = Num.ToInt(p[1], Editbox.MinimumLines);
                            break;
                        case "editboxdoevents":
                            Editbox.EditboxDoEvents = Strings.IsBool(p[1]);
                            break;
                        case "middleclickclose":
                            WindowOptions.MiddleClickClose = Strings.IsBool(p[1]);
                            break;
                        case "hidewindowactivate":
                            WindowOptions.HideWindowActivate = Strings.IsBool(p[1]);
                            break;
                        case "windoworder":
                            WindowOptions.WindowOrderOptions = p[1];
                            break;
                        case "clearunusedwindows":
                            WindowOptions.RemoveUnusedWindows = Strings.IsBool(p[1]);
                            break;
                        case "clearunusedwindowsinterval":
                            WindowOptions.RemoveUnusedWindowsInterval = Num.ToInt(p[1], WindowOptions.RemoveUnusedWindowsInterval);
                            break;
                        case "sortserverwinstatus":
                            WindowOptions.SortServerWindowsByConnection = Strings.IsBool(p[1]);
                            break;
                        case "sortwin":
                            WindowOptions.WindowSortOrder = Num.ToInt(p[1], WindowOptions.WindowSortOrder);
                            break;
                        case "sortserverwin":
                            WindowOptions.ServerWindowSortOrder = Num.ToInt(p[1], WindowOptions.ServerWindowSortOrder);
                            break;
                        case "autofocuswin":
                            WindowOptions.FocusNewWindows = Strings.IsBool(p[1]);
                            break;
                        case "minimizeprivatewindows":
                            // The file stores whether to minimise, and the setting stores the
                            // opposite, whether to focus.
                            WindowOptions.FocusNewPrivateWindows = !Strings.IsBool(p[1]);
                            break;
                        case "ircmaximized":
                            WindowOptions.StartMaximized = Strings.IsBool(p[1]);
                            break;
                        case "openwinmsg":
                            WindowOptions.OpenWindowOnMsg = Strings.IsBool(p[1]);
                            break;
                        case "openwinpriv":
                            WindowOptions.OpenWindowOnPriv = Strings.IsBool(p[1]);
                            break;
                        case "showtopic":
                            // Accepts either a bool or an integer. Text such as "True" maps to
                            // Visible or Hidden, and an integer is cast straight to
                            // VisibilityStyle.
                            if (!Num.IsIntNumeric(p[1]))
                            {
                                WindowOptions.ShowTopic = Strings.IsBool(p[1])
                                    ? Enums.VisibilityStyle.Visible
                                    : Enums.VisibilityStyle.Hidden;
                                break;
                            }
                            // Only text that passed IsIntNumeric reaches here. For example, "2" is
                            // cast to the VisibilityStyle value 2.
                            WindowOptions.ShowTopic = (Enums.VisibilityStyle) Num.ToInt(p[1], 0);
                            break;
                        case "dockbarvis":
                            Switchbar.ShowSwitchbar = Strings.IsBool(p[1]);
                            break;
                        case "fullscreenshowswitchbar":
                            Switchbar.FullscreenShowSwitchbar = Strings.IsBool(p[1]);
                            break;
                        case "showmenubar":
                            Menubar.ShowMenubar = Strings.IsBool(p[1]);
                            break;
                        case "fullscreenshowmenubar":
                            Menubar.FullscreenShowMenubar = Strings.IsBool(p[1]);
                            break;
                        case "toolbar":
                            Toolbar.ShowToolbar = Strings.IsBool(p[1]);
                            break;
                        case "fullscreenshowtoolbar":
                            Toolbar.FullscreenShowToolbar = Strings.IsBool(p[1]);
                            break;
                        case "savemainwin":
                            WindowOptions.RestoreMainWindow = Strings.IsBool(p[1]);
                            break;
                        case "savechannels":
                            WindowOptions.SaveChannels = Strings.IsBool(p[1]);
                            break;
                        case "minimizemdi":
                            WindowOptions.MinimizeOnClose = Strings.IsBool(p[1]);
                            break;
                        case "channeltitles":
                            // The three title templates are checked for $lag after the loop to set
                            // UpdateTitleLag.
                            WindowOptions.ChannelTitleText = p[1];
                            break;
                        case "servertitles":
                            WindowOptions.ServerTitleText = p[1];
                            break;
                        case "privtitles":
                            WindowOptions.PrivTitleText = p[1];
                            break;
                        case "channeltooltip":
                            WindowOptions.ChannelTooltip = p[1];
                            break;
                        case "servertooltip":
                            WindowOptions.ServerTooltips = p[1];
                            break;
                        case "privtooltip":
                            WindowOptions.PrivTooltip = p[1];
                            break;

                        #endregion

                        #region Server options

                        case "saveservers":
                            ServerOptions.SaveServers = Strings.IsBool(p[1]);
                            break;
                        case "autoupdatechannelsinclude":
                            ServerOptions.IncludeChannels.Clear();
                            // Comma-separated with empty entries dropped, but not trimmed.
                            ServerOptions.IncludeChannels.AddRange(p[1].Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries));
                            break;
                        case "autoupdatechannelsexclude":
                            ServerOptions.ExcludeChannels.Clear();
                            // Same rules as the include list: split on commas, empties dropped, no
                            // trimming.
                            ServerOptions.ExcludeChannels.AddRange(p[1].Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries));
                            break;
                        case "useechomessage":
                            ServerOptions.UseEchoMessage = Strings.IsBool(p[1]);
                            break;
                        case "showechomessage":
                            ServerOptions.ShowEchoMessage = Num.ToInt(p[1], ServerOptions.ShowEchoMessage);
                            break;
                        case "disconnectsaslerror":
                            ServerOptions.DisconnectSasl = Strings.IsBool(p[1]);
                            break;
                        case "alwaysautojoinchannels":
                            ServerOptions.AlwaysAutoJoin = Strings.IsBool(p[1]);
                            break;
                        case "closeserverlistconnect":
                            ServerOptions.CloseServerlistConnect = Strings.IsBool(p[1]);
                            break;
                        case "confirmconnect":
                        case "showconfirmconnect":
                            // Both key names set the same value, with the current one as fallback.
                            ServerOptions.ConfirmConnect = Num.ToInt(p[1], ServerOptions.ConfirmConnect);
                            break;
                        case "closewindowsdisconnect":
                            ServerOptions.CloseWindowsDisconnect = Strings.IsBool(p[1]);
                            break;

                        #endregion

                        #region Tips

                        case "usetips":
                            {
                                TipsOptions.UseTips = Strings.IsBool(p[1]);
                                break;
                            }
                        case "usewindowstoast":
                            {
                                ToastManager.UseToasts = Strings.IsBool(p[1]);
                                break;
                            }

                        case "fullscreentips":
                            {
                                TipsOptions.FullscreenTips = Strings.IsBool(p[1]);
                                break;
                            }

                        case "balloonfocused":
                        case "focusedtips":
                            {
                                TipsOptions.FocusedTips = Strings.IsBool(p[1]);
                                break;
                            }

                        case "animatetips":
                            {
                                TipsOptions.AnimateTips = Strings.IsBool(p[1]);
                                break;
                            }

                        case "queuetips":
                            {
                                TipsOptions.QueueTips = Num.ToInt(p[1], TipsOptions.QueueTips);
                                break;
                            }

                        case "tiptimes":
                            {
                                TipsOptions.TipTimes = Num.ToInt(p[1], TipsOptions.TipTimes);
                                break;
                            }
                        case "tipscreen":
                            {
                                TipsOptions.TipScreen = Num.ToInt(p[1], TipsOptions.TipScreen);
                                break;
                            }
                        case "tipfont":
                            {
                                TipsOptions.SetFont(p[1]);
                                break;
                            }

                        case "tips":
                            {
                                var sp = p[1].Split('¦');
                                // Position in the list is the Enums.TipsItem number. Only items
                                // already present in TipsList are updated.
                                for (var o = 0; o < sp.Length; o++)
                                {
                                    if (TipsOptions.TipsList.ContainsKey((Enums.TipsItem) o))
                                    {
                                        TipsOptions.TipsList[(Enums.TipsItem) o] = Num.ToInt(sp[o], 0);
                                    }
                                }
                                break;
                            }
                        case "showballoonpriv":
                            {
                                // Writes through the indexer, so PrivateMessage is added if
                                // missing. The channel key below works the same way.
                                TipsOptions.TipsList[Enums.TipsItem.PrivateMessage] = Strings.IsBool(p[1]) ? 1 : 0;
                                break;
                            }

                        case "showballoonmsg":
                            {
                                TipsOptions.TipsList[Enums.TipsItem.ChannelMessage] = Strings.IsBool(p[1]) ? 1 : 0;
                                break;
                            }

                        case "excludetips":
                            {
                                TipsOptions.TipsExcludeList.Clear();
                                // '¦'-separated. Blanks are dropped and duplicates skipped, but
                                // entries are not trimmed.
                                var ex = p[1].Split('¦');
                                for (var o = 0; o < ex.Length; o++)
                                {
                                    if (!string.IsNullOrEmpty(ex[o]) && !TipsOptions.TipsExcludeList.Contains(ex[o]))
                                    {
                                        TipsOptions.TipsExcludeList.Add(ex[o]);
                                    }
                                }
                                break;
                            }
                        case "includetips":
                            {
                                // Same rules as excludetips, applied to the include list.
                                TipsOptions.TipsIncludeList.Clear();
                                var ex = p[1].Split('¦');
                                for (var o = 0; o < ex.Length; o++)
                                {
                                    if (!string.IsNullOrEmpty(ex[o]) && !TipsOptions.TipsIncludeList.Contains(ex[o]))
                                    {
                                        TipsOptions.TipsIncludeList.Add(ex[o]);
                                    }
                                }
                                break;
                            }

                        #endregion

                        #region Switchbar options

                        case "switchbarmousescroll":
                            {
                                Switchbar.UseMouseScroll = Strings.IsBool(p[1]);
                                break;
                            }
                        case "switchbarshowservers":
                            {
                                Switchbar.ShowServers = Strings.IsBool(p[1]);
                                break;
                            }
                        case "switchbarminwidth":
                            {
                                var val = Num.ToInt(p[1], Switchbar.SwitchbarMinSize);
                                // The items are resized only when the minimum width changes, so a
                                // reload with the same value skips the relayout.
                                var sizeChanged = !(val == Switchbar.SwitchbarMinSize);
                                Switchbar.SwitchbarMinSize = val;
                                if (sizeChanged)
                                {
                                    MainForm.Switchbar.ResizeItems();
                                }
                                break;
                            }

                        case "switchbarwidth":
                        case "channelbarwidth":
                            {
                                // Both key names share the resize-on-change logic used for the
                                // minimum width.
                                var val = Num.ToInt(p[1], Switchbar.SwitchbarSize);
                                var sizeChanged = !(val == Switchbar.SwitchbarSize);
                                Switchbar.SwitchbarSize = val;
                                if (sizeChanged)
                                {
                                    MainForm.Switchbar.ResizeItems();
                                }
                                break;
                            }

                        case "switchbarimage":
                        case "channelbarimage":
                            {
                                // Stored first, then pushed to the current switchbar buttons
                                // below.
                                Switchbar.SwitchbarShowIcons = Strings.IsBool(p[1]);
                                ToolStripItemDisplayStyle style = Switchbar.SwitchbarShowIcons
                                    ? ToolStripItemDisplayStyle.ImageAndText
                                    : ToolStripItemDisplayStyle.Text;
                                // Items whose name starts with Tools.Seperator keep their display
                                // style. DisplayStyle is assigned only when it differs, so
                                // unchanged buttons are not touched.
                                for (var i1 = 0; i1 < MainForm.Switchbar.Items.Count; i1++)
                                {
                                    if (!MainForm.Switchbar.Items[i1].Name.StartsWith(Tools.Seperator,
                                        StringComparison.Ordinal))
                                    {
                                        if (MainForm.Switchbar.Items[i1].DisplayStyle != style)
                                        {
                                            MainForm.Switchbar.Items[i1].DisplayStyle = style;
                                        }
                                    }
                                }
                                break;
                            }

                        case "switchbarlines":
                            {
                                Switchbar.Lines = Num.ToInt(p[1], Switchbar.Lines);
                                break;
                            }

                        case "switchbarnetwork":
                            {
                                Switchbar.Network = Strings.IsBool(p[1]);
                                break;
                            }
                        case "switchbarnick":
                            {
                                Switchbar.Nick = Strings.IsBool(p[1]);
                                break;
                            }
                        case "switchbarfont":
                            {
                                MainForm.Switchbar.SetFont(p[1]);
                                break;
                            }
                        case "switchbarshowtooltips":
                            Switchbar.SwitchbarShowTooltips = Strings.IsBool(p[1]);
                            break;

                        #endregion

                        #region Dock manager

                        case "enablemonitor":
                        {
                            var config = p[1].Split('¦');
                            // Fields by position: channels, servers, private, notice, highlights,
                            // URLs. Missing trailing fields keep their values, and fields beyond
                            // the sixth are ignored.
                            for (var o = 0; o < config.Length; o++)
                            {
                                switch (o)
                                {
                                    case 0:
                                        DockManager.MonitorChannels = Strings.IsBool(config[o]);
                                        break;
                                    case 1:
                                        DockManager.MonitorServers = Strings.IsBool(config[o]);
                                        break;
                                    case 2:
                                        DockManager.MonitorPrivate = Strings.IsBool(config[o]);
                                        break;
                                    case 3:
                                        DockManager.MonitorNotice = Strings.IsBool(config[o]);
                                        break;
                                    case 4:
                                        DockManager.MonitorHighlights = Strings.IsBool(config[o]);
                                        break;
                                    case 5:
                                        DockManager.MonitorUrls = Strings.IsBool(config[o]);
                                        break;
                                }
                            }
                        }
                            break;
                        case "monitorbuffer":
                        {
                            // Missing trailing fields leave those buffers as they were, and fields
                            // beyond the sixth are ignored.
                            var values = p[1].Split('¦');
                            for (var o = 0; o < values.Length; o++)
                            {
                                switch (o)
                                {
                                    case 0:
                                        // The same six positions as enablemonitor. Each field that
                                        // does not parse becomes 100 rather than keeping its
                                        // value.
                                        DockManager.ChannelBuffer = Num.ToInt(values[o], 100);
                                        break;
                                    case 1:
                                        DockManager.ServerBuffer = Num.ToInt(values[o], 100);
                                        break;
                                    case 2:
                                        DockManager.PrivateBuffer = Num.ToInt(values[o], 100);
                                        break;
                                    case 3:
                                        DockManager.NoticeBuffer = Num.ToInt(values[o], 100);
                                        break;
                                    case 4:
                                        DockManager.HighlightBuffer = Num.ToInt(values[o], 100);
                                        break;
                                    case 5:
                                        DockManager.UrlBuffer = Num.ToInt(values[o], 100);
                                        break;
                                }
                            }
                        }
                            break;
                        case "monitorshowmessages":
                            // Unparsable text gives 0.
                            DockManager.ShowMessages = Num.ToInt(p[1], 0);
                            break;
                        case "monitorprefervertical":
                            DockManager.PreferVertical = Strings.IsBool(p[1]);
                            break;
                        case "monitorshowscrollbars":
                            DockManager.ShowScrollbars = Strings.IsBool(p[1]);
                            break;
                        case "monitorserverdaychanged":
                            DockManager.ServerDayChanged = Strings.IsBool(p[1]);
                            break;
                        case "monitorchanneldaychanged":
                            DockManager.ChannelDayChanged = Strings.IsBool(p[1]);
                            break;
                        case "monitorshowevents":
                        {
                            // Not cleared first, so events from a previous load that have no
                            // position in this line keep their values.
                            var eventStates = p[1].Split('¦');
                            for (var o = 0; o < eventStates.Length; o++)
                            {
                                // As with logevents, events not yet present are added, so every
                                // position ends up in the dictionary.
                                if (DockManager.Events.ContainsKey((Enums.EventName) o))
                                {
                                    DockManager.Events[(Enums.EventName)o] = Num.ToInt(eventStates[o], 0);
                                }
                                else
                                {
                                    DockManager.Events.Add((Enums.EventName) o, Num.ToInt(eventStates[o], 0));
                                }
                            }
                        }
                            break;

                        case "monitorsave":
                        {
                            var values = p[1].Split('¦');
                            for (var o = 0; o < values.Length; o++)
                            {
                                switch (o)
                                {
                                    case 0:
                                        // Fields by position: private, notice, highlight, URL.
                                        // Extra fields are ignored.
                                        DockManager.SavePrivMonitor = Strings.IsBool(values[o]);
                                        break;
                                    case 1:
                                        DockManager.SaveNoticeMonitor = Strings.IsBool(values[o]);
                                        break;
                                    case 2:
                                        DockManager.SaveHighlightMonitor = Strings.IsBool(values[o]);
                                        break;
                                    case 3:
                                        DockManager.SaveUrlMonitor = Strings.IsBool(values[o]);
                                        break;
                                }
                            }
                        }
                            break;
                        #endregion

                        #region Notify

                        case "usenotify":
                            Notify.Enable = Strings.IsBool(p[1]);
                            break;
                        case "notifyshowaddress":
                            Notify.ShowAddress = Strings.IsBool(p[1]);
                            break;
                        case "notifyshowtime":
                            Notify.ShowTime = Strings.IsBool(p[1]);
                            break;
                        case "treebarshownotify":
                            Treebar.ShowNotify = Num.ToInt(p[1], Treebar.ShowNotify);
                            break;
                        #endregion

                        #region IP Server
                        case "useupnpip":
                            // UseUpnpIdentd, set by a nearby key, is read again at the end of the
                            // first load. These UPnP flags are only stored here.
                            Upnp.UsePnpIp = Strings.IsBool(p[1]);
                            break;

                        case "useupnpdcc":
                            Upnp.UseUpnpDcc = Strings.IsBool(p[1]);
                            break;

                        // If this is on during the first load, the ident port is mapped once near
                        // the end of the method.
                        case "useupnpidentd":
                            Upnp.UseUpnpIdentd = Strings.IsBool(p[1]);
                            break;

                        case "upnpip":
                            Upnp.UpnpLocalIp = p[1];
                            break;
                            #endregion

                        #region Scripting options

                        case "statusmenufile":
                            Scripting.StatusMenuFile = Files.FindPath(p[1]);
                            break;
                        case "channelmenufile":
                            Scripting.ChannelMenuFile = Files.FindPath(p[1]);
                            break;
                        case "querymenufile":
                            Scripting.QueryMenuFile = Files.FindPath(p[1]);
                            break;
                        case "nicklistmenufile":
                            Scripting.NicklistMenuFile = Files.FindPath(p[1]);
                            break;
                        case "menubarmenufile":
                            Scripting.MenubarMenuFile = Files.FindPath(p[1]);
                            break;
                        case "channellinkmenufile":
                            Scripting.ChannelLinkMenuFile = Files.FindPath(p[1]);
                            break;
                        case "linkmenufile":
                            Scripting.LinkMenuFile = Files.FindPath(p[1]);
                            break;
                        case "useautoopusers":
                            AutoUserControl.UseAutoOpUsers = Strings.IsBool(p[1]);
                            break;
                        case "useautovoiceusers":
                            AutoUserControl.UseAutoVoiceUsers = Strings.IsBool(p[1]);
                            break;
                        case "useautoprotectusers":
                            AutoUserControl.UseAutoProtectUsers = Strings.IsBool(p[1]);
                            break;
                        case "excludeflash":
                        {
                            FlashingExcludeList.Clear();
                            // The four flash and tray lists below all use the same rules:
                            // '¦'-separated, blanks dropped, duplicates skipped, no trimming.
                            var ex = p[1].Split('¦');
                            for (var o = 0; o < ex.Length; o++)
                            {
                                if (!string.IsNullOrEmpty(ex[o]) && !FlashingExcludeList.Contains(ex[o]))
                                {
                                    FlashingExcludeList.Add(ex[o]);
                                }
                            }
                        }
                            break;
                        case "includeflash":
                        {
                            FlashingIncludeList.Clear();
                            // Same rules as excludeflash for the flashing include list.
                            var ex = p[1].Split('¦');
                            for (var o = 0; o < ex.Length; o++)
                            {
                                if (!string.IsNullOrEmpty(ex[o]) && !FlashingIncludeList.Contains(ex[o]))
                                {
                                    FlashingIncludeList.Add(ex[o]);
                                }
                            }
                        }
                            break;
                        case "excludeanimatetray":
                        {
                            AnimateTrayExcludeList.Clear();
                            var ex = p[1].Split('¦');
                            for (var o = 0; o < ex.Length; o++)
                            {
                                if (!string.IsNullOrEmpty(ex[o]) && !AnimateTrayExcludeList.Contains(ex[o]))
                                {
                                    AnimateTrayExcludeList.Add(ex[o]);
                                }
                            }
                        }
                            break;
                        case "includeanimatetray":
                        {
                            AnimateTrayIncludeList.Clear();
                            var ex = p[1].Split('¦');
                            for (var o = 0; o < ex.Length; o++)
                            {
                                if (!string.IsNullOrEmpty(ex[o]) && !AnimateTrayIncludeList.Contains(ex[o]))
                                {
                                    AnimateTrayIncludeList.Add(ex[o]);
                                }
                            }
                        }
                            break;
                        case "spellcheck":
                            UseSpellCheck = Strings.IsBool(p[1]);
                            break;
                        case "spellchecklang":
                            SpellCheckLang = p[1];
                            break;
                        case "spellcheckignorenicks":
                            SpellCheckIgnoreNicks = Strings.IsBool(p[1]);
                            break;
                        case "lastoptions":
                            LastOptions = p[1];
                            break;
                        case "lastoptionstab":
                            // Unparsable text gives 0.
                            LastOptionsTab = Num.ToInt(p[1], 0);
                            break;
                        case "lockbars":
                            General.LockToolbars = Strings.IsBool(p[1]);
                            break;
                        case "initscriptswarning":
                            InitScriptsWarning = Strings.IsBool(p[1]);
                            break;
                        case "savescriptswarning":
                            SaveScriptsWarning = Strings.IsBool(p[1]);
                            break;
                        case "identifierwarning":
                            IdentifierWarning = Strings.IsBool(p[1]);
                            break;
                        case "monitorscripts":
                            MonitorScripts = Strings.IsBool(p[1]);
                            // Start is called whatever the value is. The flag is stored just
                            // before it.
                            Utils.MonitorScripts.Start();
                            break;
                        case "showlinenumbers":
                            LineNumbers = Strings.IsBool(p[1]);
                            break;
                        case "showindentlines":
                            ShowIndentLines = Strings.IsBool(p[1]);
                            break;
                        case "scriptsalwaysontop":
                            ScriptsAlwaysOnTop = Strings.IsBool(p[1]);
                            break;
                        case "scriptsdesktop":
                            ScriptsDesktop = Strings.IsBool(p[1]);
                            break;
                        case "showondesktop":
                        {
                            var desktops = p[1].Split('¦');
                            // Needs at least 11 '¦' fields, or nothing is applied. Field 11 is
                            // read when there are 12 or more, and field 12 when there are 13 or
                            // more.
                            if (desktops.Length <= 10)
                            {
                                break;
                            }
                            // Fields are read by fixed position. Field 0 writes the same
                            // ScriptsDesktop flag as the scriptsdesktop key, so the later of the
                            // two lines wins.
                            ScriptsDesktop = Strings.IsBool(desktops[0]);
                            OptionsDesktop = Strings.IsBool(desktops[1]);
                            PluginsDesktop = Strings.IsBool(desktops[2]);
                            ThemesDesktop = Strings.IsBool(desktops[3]);
                            NetworklistDesktop = Strings.IsBool(desktops[4]);
                            ChannellistDesktop = Strings.IsBool(desktops[5]);
                            AbookDesktop = Strings.IsBool(desktops[6]);
                            HelpDesktop = Strings.IsBool(desktops[7]);
                            UpdateDesktop = Strings.IsBool(desktops[8]);
                            ViewlogDesktop = Strings.IsBool(desktops[9]);
                            LogsDesktop = Strings.IsBool(desktops[10]);
                            // Field 11 needs 12 or more fields, and field 12 needs 13 or more.
                            if (desktops.Length > 11)
                            {
                                SearchDesktop = Strings.IsBool(desktops[11]);
                            }
                            if (desktops.Length <= 12)
                            {
                                break;
                            }
                            QuickConnectDesktop = Strings.IsBool(desktops[12]);
                        }
                            break;
                        case "scriptsctcp":
                            Scripting.Ctcp = Strings.IsBool(p[1]);
                            break;
                        case "scriptsevents":
                            Scripting.Events = Strings.IsBool(p[1]);
                            break;
                        case "scriptsraw":
                            Scripting.Raw = Strings.IsBool(p[1]);
                            break;
                        case "backupscripts":
                            BackupScriptsOnSave = Strings.IsBool(p[1]);
                            break;
                        case "bracketcheckscripts":
                            BracketCheckOnExit = Strings.IsBool(p[1]);
                            break;
                        case "findselection":
                            FindSelection = Strings.IsBool(p[1]);
                            break;
                        case "cyclesearchresults":
                            CycleSearchResults = Strings.IsBool(p[1]);
                            break;
                        case "showscriptlist":
                            ShowScriptList = Strings.IsBool(p[1]);
                            break;
                        case "scheme":
                            ThemeScheme = p[1];
                            break;
                        case "theme":
                            Theme = Files.FindPath(p[1]);
                            break;
                        case "usepcre":
                            MetaRegexExt.UsePcre = Strings.IsBool(p[1]);
                            break;
                        case "useignore":
                            UseIgnore = Strings.IsBool(p[1]);
                            break;

                        #endregion
                        case "appname":
                            // An empty value falls back to "AdiIRC", so the app name is never
                            // blank.
                            Constants.AppName = string.IsNullOrEmpty(p[1]) ? "AdiIRC" : p[1];
                            break;
                        case "searchengine":
                            SearchEngine = p[1];
                            // The toolbar search bar is rebuilt at once, since nothing after the
                            // loop does it.
                            MainForm.Toolbar.SetSearchBar();
                            break;
                        case "usesyntaxhighlight":
                            SyntaxHighlight = Strings.IsBool(p[1]);
                            break;
                        case "wordwrap":
                            WordWrap = Strings.IsBool(p[1]);
                            break;
                        case "smoothscroll":
                            SmoothScroll = Strings.IsBool(p[1]);
                            break;
                        case "showeditformtop":
                            ShowEditFormTop = Strings.IsBool(p[1]);
                            break;
                        case "editformshowcloseicons":
                            ShowCloseIcons = Num.ToInt(p[1], ShowCloseIcons);
                            break;
                        case "editformfont":
                            EditForm.SetFont(p[1]);
                            break;
                        #region file locations, no gui way to move them (yet?)
                        case "lastscript":
                            LastScript = Files.FindPath(p[1]);
                            break;
                        case "lastalias":
                            LastAlias = Files.FindPath(p[1]);
                            break;
                        case "lastmenu":
                            LastScriptMenu = Num.ToInt(p[1], 0);
                            break;
                        case "lastscriptscrollpos":
                            // Scroll positions and split sizes of the script editor are restored
                            // only on the first load, so a reload does not move an editor that is
                            // open.
                            if (!FirstLoad)
                            {
                                break;
                            }
                            // Stored as raw text for the script editor to read.
                            Scripting.ScriptsScrollPosStr = p[1];
                            break;
                        case "lastaliasscrollpos":
                            if (!FirstLoad)
                            {
                                break;
                            }
                            Scripting.AliasScrollPosStr = p[1];
                            break;
                        case "lasteditscrollpos":
                            if (!FirstLoad)
                            {
                                break;
                            }
                            var posString = p[1].Split('¦');
                            for (var o = 0; o < posString.Length; o++)
                            {
                                // Only slots already in LastEditScrollPos are filled. Each entry
                                // needs at least three comma fields, and extra fields are ignored.
                                // For example, "10,20,30¦5,6" sets slot 0 to 10,20,30 and leaves
                                // slot 1 as it was.
                                if (o >= LastEditScrollPos.Count)
                                {
                                    continue;
                                }
                                var preds = posString[o].Split(',');
                                if (preds.Length <= 2) continue;

                                LastEditScrollPos[o] =
                                    new[]
                                        {
                                            Num.ToInt(preds[0], 0),
                                            Num.ToInt(preds[1], 0),
                                            Num.ToInt(preds[2], 0)
                                        };
                            }
                            break;
                        case "lastscriptsplit":
                            // Every split position falls back to 0 when unparsable and, unlike the
                            // scroll positions above, is applied on every load.
                            LastScriptSplit = Num.ToInt(p[1], 0);
                            break;
                        case "lastoptionssplit":
                            LastOptionsSplit = Num.ToInt(p[1], 0);
                            break;
                        case "lastthemesplit":
                            LastThemeSplit = Num.ToInt(p[1], 0);
                            break;
                        case "lastserversplit":
                            LastServerSplit = Num.ToInt(p[1], 0);
                            break;
                        case "lastrawlogsplit":
                            LastRawlogSplit = Num.ToInt(p[1], 0);
                            break;
                        case "lastnetworksplit":
                            LastNetworkSplit = Num.ToInt(p[1], 0);
                            break;
                        case "lastnetwork":
                            LastNetwork = p[1];
                            break;
                        case "externaleditor":
                            ExternalEditor = p[1];
                            break;
                        #endregion
                        case "openserverlist":
                            OpenServerList = Strings.IsBool(p[1]);
                            break;
                        case "serverllstfavorites":
                            ShowFavorites = Strings.IsBool(p[1]);
                            break;
                        case "tabcheck":
                        {
                            var data = p[1].Split('¦');
                            for (var o = 0; o < data.Length; o++)
                            {
                                // Entry 0 goes to tab 1. Only the text "true" counts as checked.
                                TabCheckToEvent(o + 1, Strings.Compare(data[o], "true", true));
                            }
                        }
                            break;
                        case "nickcolors":
                            NicklistColors.UseRandomNickColors = Strings.IsBool(p[1]);
                            break;

                        case "rgbnickcolors":
                            NicklistColors.UseRgbRandomNickColors = Strings.IsBool(p[1]);
                            break;

                        case "rgbnickcolorbrightness":
                            NicklistColors.RandomColorBrightness = Num.ToInt(p[1], NicklistColors.RandomColorBrightness);
                            break;

                        case "nickcolorsentireline":
                            NicklistColors.ColorEntireLine = Strings.IsBool(p[1]);
                            break;
                        case "nickcolorsmessages":
                            NicklistColors.ShowNickColors = Strings.IsBool(p[1]);
                            break;
                        case "dockbar":
                            Switchbar.SwitchbarDockside = GetDockStyle(p[1], DockStyle.Top);
                            break;

                        case "fullscreenswitchbar":
                            Switchbar.FullscreenSwitchbarDockside = GetDockStyle(p[1], DockStyle.Top);
                            break;

                        case "dockmenu":
                            Menubar.MenubarDockside = GetDockStyle(p[1], DockStyle.Top);
                            break;

                        case "fullscreenmenubar":
                            Menubar.FullscreenMenubarDockside = GetDockStyle(p[1], DockStyle.Top);
                            break;

                        case "docktool":
                            Toolbar.ToolbarDockside = GetDockStyle(p[1], DockStyle.Top);
                            break;

                        case "fullscreentoolbar":
                            Toolbar.FullscreenToolbarDockside = GetDockStyle(p[1], DockStyle.Top);
                            break;
                        case "tbitemsright":
                        case "tbitems":
                            // Toolbar items are built only on the first load. The key name decides
                            // whether items go on the right side.
                            if (!FirstLoad)
                            {
                                break;
                            }
                            // p[0] is already lower-cased, so this compare sets the right-side
                            // flag only for the tbitemsright key.
                            MainForm.Toolbar.LoadToolbar(p[1], Strings.Compare(p[0], "tbitemsright", true));
                            break;
                        case "openrawlog":
                            AutoRawlog = Strings.IsBool(p[1]);
                            break;
                        case "rawlogbuffer":
                            IrcCore.RawlogMaxBuffer = Num.ToInt(p[1], IrcCore.RawlogMaxBuffer);
                            break;
                        case "rawlogtimestamp":
                            RawLog.RawlogTimestamp = Strings.IsBool(p[1]);
                            break;

                        case "version":
                            {
                                // Used only by the migration block at the end. An unparsable value
                                // keeps the current version.
                                currentVersion = Num.ToLong(p[1], currentVersion);
                                break;
                            }
                        case "skipthisversion":
                            // Unparsable text gives 0, not the current value.
                            SkipThisVersion = Num.ToLong(p[1], 0);
                            break;
                        case "channellistsort":
                            ChannelListSort = p[1];
                            break;
                        case "channellistcolumns":
                            ChannelListColumns = p[1];
                            break;
                        case "loglistcolumns":
                            LogListColumns = p[1];
                            break;
                        case "loglistsort":
                            LogListSort = p[1];
                            break;
                        case "searchlistcolumns":
                            SearchListColumns = p[1];
                            break;
                        case "searchlistsort":
                            SearchListSort = p[1];
                            break;
                        case "channeleditlistcolumns":
                            ChannelEditListColumns = p[1];
                            break;
                        case "channeleditlistsort":
                            ChannelEditListSort = p[1];
                            break;
                        case "lastsearchtext":
                            SearchForm.SearchTextHistory.Clear();
                            // Split on the character whose code is 166, with empty entries
                            // dropped. Order is preserved and entries are not trimmed.
                            SearchForm.SearchTextHistory.AddRange(p[1].Split(new[] {"" + Convert.ToChar(166)},
                                                                             StringSplitOptions.RemoveEmptyEntries));
                            break;
                        case "lastsearchwindow":
                            // Same split and rules as the search text history.
                            SearchForm.SearchWindowHistory.Clear();
                            SearchForm.SearchWindowHistory.AddRange(p[1].Split(new[] {"" + Convert.ToChar(166)},
                                                                               StringSplitOptions.RemoveEmptyEntries));
                            break;

                        case "nickcolorsmethod":
                            // Cast to Enums.NickItemMethod, and unparsable text gives 1.
                            NicklistColors.NickItemsMethod = (Enums.NickItemMethod) Num.ToInt(p[1], 1);
                            break;

                        case "usenickcolors":
                            NicklistColors.UseNickColors = Strings.IsBool(p[1]);
                            break;

                        case "usetabcolors":
                            TabColors.UseTabColors = Strings.IsBool(p[1]);
                            break;
                        case "lastupdatecheck":
                            // Only the first load takes the stored check time. A value that does
                            // not parse counts as "now", which pushes the next check one full
                            // interval away.
                            if (!FirstLoad)
                            {
                            break;
                        }
                            // Set before parsing, so even an unparsable value counts as a loaded
                            // check time.
                            updateCheckLoaded = true;
                            LastUpdateCheck = Date.UnixTimeToDate(Num.ToDouble(p[1], Date.DateToUnixTime(DateTime.UtcNow)));
                            break;
                        case "notify":
                        {
                            Notify.NotifyList.Clear();
                            // '¦'-separated and trimmed. The first occurrence of a nick wins and
                            // duplicates are skipped. The list is rebuilt from scratch and
                            // Notify.Update runs once it is done.
                            var nicks = p[1].Split('¦');
                            for (var o = 0; o < nicks.Length; o++)
                            {
                                var nick = nicks[o].Trim();
                                if (string.IsNullOrEmpty(nick) || Notify.NotifyList.ContainsKey(nick)) continue;
                                // Each nick gets a new NotifyItem with only Nickname set here.
                                var item = new Notify.NotifyItem();
                                item.Nickname = nick;
                                Notify.NotifyList.Add(nick, item);
                            }
                            Notify.Update(false);
                        }
                            break;
                        case "menubarfont":
                            // The menubar, toolbar and statusbar fonts are applied to the live
                            // controls at once.
                            MainForm.Menubar.SetFont(p[1]);
                            break;
                        case "toolbarfont":
                            MainForm.Toolbar.SetFont(p[1]);
                            break;
                        case "statusbarfont":
                            MainForm.Statusbar.SetFont(p[1]);
                            break;
                        case "channellistfont":
                            ChannelListForm.SetFont(p[1]);
                            break;
                        case "useemoticons":
                            Emoticons.UseEmoticons = Strings.IsBool(p[1]);
                            break;
                        case "useanimatedemoticons":
                            Emoticons.AnimateGifs = Strings.IsBool(p[1]);
                            break;
                        case "emoticonscase":
                            Emoticons.IgnoreCase = Strings.IsBool(p[1]);
                            break;
                        case "emoticonsword":
                            Emoticons.WordBoundry = Strings.IsBool(p[1]);
                            break;
                        case "emoticonsstretch":
                            Emoticons.Stretch = Strings.IsBool(p[1]);
                            break;
                        case "emoticonsuseregex":
                            Emoticons.UseRegex = Strings.IsBool(p[1]);
                            break;
                        case "emoticonsregex":
                            // Stored as raw text. It is not compiled or checked here.
                            Emoticons.EmoteRegex = p[1];
                            break;
                        case "emoticonsexclude":
                        {
                            Emoticons.ExcludeList.Clear();
                            // Splits on both '¦' and ',', so the two separators can be mixed in
                            // one value. Entries are trimmed and deduplicated.
                            var reg = p[1].Split('¦', ',');
                            for (var o = 0; o < reg.Length; o++)
                            {
                                var r = reg[o].Trim();
                                if (!string.IsNullOrEmpty(r) && !Emoticons.ExcludeList.Contains(r))
                                {
                                    Emoticons.ExcludeList.Add(r);
                                }
                            }
                        }
                            break;
                        case "emoticonsinclude":
                        {
                            Emoticons.IncludeList.Clear();
                            // Same rules as emoticonsexclude: '¦' or ',' separators, trimmed,
                            // deduplicated.
                            var reg = p[1].Split('¦', ',');
                            for (var o = 0; o < reg.Length; o++)
                            {
                                var r = reg[o].Trim();
                                if (!string.IsNullOrEmpty(r) && !Emoticons.IncludeList.Contains(r))
                                {
                                    Emoticons.IncludeList.Add(r);
                                }
                            }
                        }
                            break;
                        case "varfile":
                            Scripting.VarFile = Files.FindPath(p[1]);
                            break;
                        case "usersfile":
                            Scripting.UsersFile = Files.FindPath(p[1]);
                            break;
                        case "nicklistfile":
                            Scripting.NicklistFile = Files.FindPath(p[1]);
                            break;
                        case "usexbuttons":
                            UseXButtons = Strings.IsBool(p[1]);
                            break;
                        case "swapxbuttons":
                            SwapXButtons = Strings.IsBool(p[1]);
                            break;
                        case "refreshmintime":
                            // Unparsable text gives 0.
                            Messages.RefreshTime = Num.ToInt(p[1], 0);
                            break;
                        case "useoldrtb":
                            UseOldRtb = Strings.IsBool(p[1]);
                            break;
                        case "useoldsoundapi":
                            // The file stores whether to use the old API, and the setting stores
                            // the opposite.
                            Sounds.UseWmp = !Strings.IsBool(p[1]);
                            break;
                        case "favoritespopup":
                            FavoriteList.PopupFavorites = Strings.IsBool(p[1]);
                            break;
                        case "favoritesautojoin":
                            FavoriteList.AutoJoinFavorites = Strings.IsBool(p[1]);
                            break;
                        case "lastscriptsearch":
                            EditFormSearchBox.SearchHistory.Clear();
                            EditFormSearchBox.SearchHistory.AddRange(p[1].Split(new[] {"" + Convert.ToChar(166)},
                                                                                StringSplitOptions.RemoveEmptyEntries));
                            break;
                        case "lastscriptsearchreplace":
                            EditFormSearchBox.ReplaceHistory.Clear();
                            EditFormSearchBox.ReplaceHistory.AddRange(p[1].Split(new[] {"" + Convert.ToChar(166)},
                                                                                 StringSplitOptions.RemoveEmptyEntries));
                            break;
                        case "usests":
                            Sts.UseSts = Strings.IsBool(p[1]);
                            break;
                        case "lastcontroltab":
                            Abook.LastControlTab = Num.ToInt(p[1], Abook.LastControlTab);
                            break;
                        case "remoteipaddress":
                            // The remote address and host are taken only on the first load, so
                            // values found during the session are not overwritten by a reload.
                            if (!FirstLoad)
                            {
                                break;
                            }
                            Sysinfo.ExternalIp = p[1];
                            break;
                        case "remotehostname":
                            if (!FirstLoad)
                            {
                                break;
                            }
                            Sysinfo.ExternalHost = p[1];
                            break;
                        default:
                            if (p[0].StartsWith("color_", StringComparison.OrdinalIgnoreCase))
                            {
                                // 6 is the length of "color_". "color_4" gives index 4, and
                                // "color_x" gives -1 and is ignored.
                                var colorIndex = Num.ToInt(p[0].Substring(6, p[0].Length - 6), -1);
                                if (colorIndex > -1)
                                {
                                    // Spaces are removed first, so "255, 0, 0" parses. Each
                                    // component must be in 0..255, or the line is ignored.
                                    var rgbValues = p[1].Replace(" ", string.Empty).Split(',');
                                    if (rgbValues.Length == 3)
                                    {
                                        var red = Num.ToInt(rgbValues[0], -1);
                                        var green = Num.ToInt(rgbValues[1], -1);
                                        var blue = Num.ToInt(rgbValues[2], -1);
                                        // For example, "255, 128, 0" is accepted once the spaces
                                        // are removed, while "300,0,0" fails the bound and the
                                        // line is ignored.
                                        if (red > -1 && green > -1 && blue > -1 && red < 256 && green < 256 && blue < 256)
                                        {
                                            ColorOptions.Colors.Remove(colorIndex);
                                            ColorOptions.Colors.Add(colorIndex, Color.FromArgb(red, green, blue));
                                        }
                                    }
                                    else if (p[1].StartsWith("#", StringComparison.Ordinal))
                                    {
                                        // Reached only when the value did not split into three
                                        // parts. Any exception from ColorTranslator.FromHtml ends
                                        // the loop in the catch block.
                                        ColorOptions.Colors.Remove(colorIndex);
                                        ColorOptions.Colors.Add(colorIndex, ColorTranslator.FromHtml(p[1]));
                                    }
                                    else if (Num.IsNumeric(p[1]))
                                    {
                                        // A single number is turned into a colour by
                                        // Other.FromRgb, replacing any colour at that index.
                                        ColorOptions.Colors.Remove(colorIndex);
                                        ColorOptions.Colors.Add(colorIndex, Other.FromRgb(p[1]));
                                    }
                                }
                            }
                            else if (p[0].StartsWith("eventcolor_", StringComparison.OrdinalIgnoreCase))
                            {
                                // 11 is the length of "eventcolor_". Only events already in
                                // EventColors are replaced, and none are added.
                                var eventIndex = Num.ToInt(p[0].Substring(11, p[0].Length - 11), -1);
                                // A negative index from an unparsable suffix passes this test, and
                                // the ContainsKey check below then decides.
                                if (eventIndex < ColorOptions.EventColors.Count)
                                {
                                    var eventColor = (Enums.EventNameColors) eventIndex;
                                    if (ColorOptions.EventColors.ContainsKey(eventColor))
                                    {
                                        ColorOptions.EventColors.Remove(eventColor);
                                        // The new value replaces the old one, and unparsable text
                                        // gives 0.
                                        ColorOptions.EventColors.Add(eventColor, Num.ToInt(p[1], 0));
                                    }
                                }
                            }
                            else if (p[0].StartsWith("DccHosts_", StringComparison.OrdinalIgnoreCase))
                            {
                                // The key was lower-cased, so the mixed-case "DccHosts_" prefix
                                // matches only because the test ignores case.
                                var host = p[1].Trim();
                                if (!string.IsNullOrEmpty(host))
                                {
                                    // No duplicate check is made. The list was emptied at the
                                    // start of the method, so each load rebuilds it.
                                    Dcc.DccHosts.Add(host);
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Only the outer message goes to the debug log. Inner exception messages are
                // joined with no separator and passed to the report dialog.
                Tools.SDebug("LoadConfig: " + e.Message);
                // Walks the whole inner chain, adding each message from the outermost to the
                // innermost.
                Exception ex = e.InnerException;
                string err = string.Empty;
                while (ex != null)
                {
                    err += ex.Message;
                    ex = ex.InnerException;
                }
                // p still holds the key of the line being handled when the exception was raised,
                // so the report names the failing setting. p[0] is null only if the throw happened
                // before the first key was split.
                using (var bugReport = new BugReports(e.TargetSite.ToString(), e.Message,
                                                      string.Format("{0} {1}", e.StackTrace, p[0] != null ? "p = " + Environment.NewLine + p[0] : string.Empty),
                                                      string.Empty + err, string.Empty + e.Data))
                {
                    // Something went wrong.... bad config?
                    if (bugReport.ShowDialog(MainForm.GetTopForm(MainForm)) != DialogResult.OK)
                    {
                        // Any result other than OK shuts down and skips every post-loop step. OK
                        // carries on with the settings applied so far.
                        MainForm.ShutDown(string.Empty);
                        return;
                    }
                }
            }

            // The docking layout is loaded once. Later reloads recolour the existing docks instead
            // of rebuilding them.
            if (!DockManager.IsLoaded)
            {
                MainForm.DockManager.LoadDocking();
            }

            // From here on the loaders run in a fixed order after every load, whether or not a
            // line threw inside the loop.
            PluginHostv2.LoadPluginScripts();
            Shortcuts.LoadShortcuts();
            WindowOptions.LoadWindows();
            Away.LoadAway();
            // Runs after the loop, so it sees the temp highlight fields that the switch cases
            // filled.
            LoadHighlight();
            // These two read their entries straight from FirstRunOptions, so they must run before
            // the list is cleared below.
            NicklistColors.NickColorItems = NicklistColors.LoadNickColors(FirstRunOptions);
            TabColors.TabColorsList = TabColors.LoadTabColors(FirstRunOptions);
            
            // This loader and those after it run after the two FirstRunOptions readers above, and
            // the list is still intact while they run.
            NicklistIcons.Load();
            LoadLastScripts();
            LoadLastAliases();
            LoadLastPluginScripts();
            LoadLastLogs();
            // LoadIgnore runs on every load, whatever value UseIgnore ended up with.
            LoadIgnore();
            LoadNicklistButtons();
            ServerOptions.LoadCerts();
            // Called after the emoticon flags and filter lists were set by the loop.
            Emoticons.Load();
            Abook.LoadUsers();
            AutoUserControl.LoadUsers();
            Logging.LoadLogFiles();
            DccFolders.Load();
            Notify.Load();
            // The inline-image flag and filters were held in locals during the loop and are
            // applied here in one step.
            InlineImages.LoadUrls(inlineEnabled);
            InlineImages.UpdateIncludeExclude(inlineinclude, inlineexclude);
            FavoriteList.LoadFavorites();
            Sts.LoadSts();
            PlayFiles.LoadPresets();
            MouseOptions.LoadDragDropOptions();
            TextEvents.Load();
            // Skipped whenever a ddeserver line was seen, because that case already restarted DDE
            // as needed.
            if (!ddeServerSet)
            {
                Dde.RegisterDde();
            }

            // Clearing forces the next call to read config.ini again rather than reuse these
            // lines.
            FirstRunOptions.Clear();
            // The search ignores case, so "$LAG" in a title template also enables lag updates. The
            // templates must be non-null by this point.
            UpdateTitleLag = WindowOptions.ChannelTitleText.IndexOf("$lag", StringComparison.OrdinalIgnoreCase) > -1
                             || WindowOptions.PrivTitleText.IndexOf("$lag", StringComparison.OrdinalIgnoreCase) > -1
                             || WindowOptions.ServerTitleText.IndexOf("$lag", StringComparison.OrdinalIgnoreCase) > -1;
            // Example: with "Font=Arial,10,0" and no EditboxFont line, the editbox gets
            // "Arial,10,0". With no Font line either, it gets the built-in default.
            if (string.IsNullOrEmpty(txtboxFont))
            {
                txtboxFont = defaultEnetryFont;
            }

            if (string.IsNullOrEmpty(topicboxFont))
            {
                topicboxFont = defaultEnetryFont;
            }

            // The main font is always applied, and it is the value the other two took when they
            // were empty.
            Messages.SetFont(defaultEnetryFont);
            TopicBox.SetFont(topicboxFont);
            Editbox.SetFont(txtboxFont);
            // Runs after all three text fonts have been set.
            CustomRichTextBox.UpdateFontColors();
            // With nicklist transparency, the nicklist colours are worked out against the MDI
            // background instead of the listbox colour.
            NicklistBox.NickListColors = Messages.ExtractMessageColors(ColorOptions.Colors,
                                                                       Backgrounds.UseNicklistTransparency
                                                                           ? ColorOptions.GetColor(Enums.Color.MdiBackground)
                                                                           : ColorOptions.GetRealEventColor(
                                                                               Enums.EventNameColors.Listbox,
                                                                               Enums.Color.Listbox), ColorOptions.UseRgbColors);
            // The text-window message colours are extracted against the background event colour,
            // not against the nicklist or MDI colour.
            Messages.MessageColors = Messages.ExtractMessageColors(ColorOptions.Colors,
                                                                   ColorOptions.GetRealEventColor(
                                                                       Enums.EventNameColors.Background), ColorOptions.UseRgbColors);
            // Built with Color.Empty as the background, so this set is computed without any
            // background.
            Messages.OrgMessageColors = Messages.ExtractMessageColors(ColorOptions.Colors,
                                                                   Color.Empty, ColorOptions.UseRgbColors);
            // The search form is optional, so it is recoloured only when it exists.
            if (MainForm.SearchForm != null)
            {
                MainForm.SearchForm.UpdateColors();
            }
            // Every open channel list window is recoloured with the new colours.
            foreach (ChannelListForm channelList in MainForm.ChannelList.Values)
            {
                channelList.UpdateColors();
            }
            // The toast colour set is extracted against the toast background colour.
            TaskbarNotifier.MessageColors = Messages.ExtractMessageColors(ColorOptions.Colors,
                                                                          ColorOptions.GetColor(Enums.Color.ToastBackground), ColorOptions.UseRgbColors);

            #region Docking colors

            // The four pinned panels share the tab background. Each dock container below also gets
            // its padding reset before it is recoloured.
            MainForm.DockManager.LeftPinnedPanel.BackColor =
                MainForm.DockManager.RightPinnedPanel.BackColor =
                    MainForm.DockManager.TopPinnedPanel.BackColor =
                        MainForm.DockManager.BottomPinnedPanel.BackColor = ColorOptions.GetColor(Enums.Color.TabBackground);
            // Each pinned panel gets its tab colours after its back colour was set just above.
            MainForm.DockManager.SetTabColors(MainForm.DockManager.LeftPinnedPanel);
            MainForm.DockManager.SetTabColors(MainForm.DockManager.RightPinnedPanel);
            MainForm.DockManager.SetTabColors(MainForm.DockManager.TopPinnedPanel);
            MainForm.DockManager.SetTabColors(MainForm.DockManager.BottomPinnedPanel);
            // Each side's dock list is walked in turn, applying the same padding, back colour and
            // tab colours.
            for (var i = 0; i < MainForm.DockManager.LeftDocks.Count; i++)
            {
                DockContainer dock = MainForm.DockManager.LeftDocks[i];
                dock.SetPadding();
                dock.BackColor = ColorOptions.GetColor(Enums.Color.TabBackground);
                MainForm.DockManager.SetTabColors(dock);
            }
            for (var i = 0; i < MainForm.DockManager.RightDocks.Count; i++)
            {
                DockContainer dock = MainForm.DockManager.RightDocks[i];
                dock.SetPadding();
                dock.BackColor = ColorOptions.GetColor(Enums.Color.TabBackground);
                MainForm.DockManager.SetTabColors(dock);
            }
            for (var i = 0; i < MainForm.DockManager.TopDocks.Count; i++)
            {
                DockContainer dock = MainForm.DockManager.TopDocks[i];
                dock.SetPadding();
                dock.BackColor = ColorOptions.GetColor(Enums.Color.TabBackground);
                MainForm.DockManager.SetTabColors(dock);
            }
            for (var i = 0; i < MainForm.DockManager.BottomDocks.Count; i++)
            {
                DockContainer dock = MainForm.DockManager.BottomDocks[i];
                dock.SetPadding();
                dock.BackColor = ColorOptions.GetColor(Enums.Color.TabBackground);
                MainForm.DockManager.SetTabColors(dock);
            } 
            #endregion

            // On the first load, a stored check time sets the next check. Without one, "now" is
            // saved as the last check in the file, and the in-memory LastUpdateCheck is left as it
            // is.
            if (FirstLoad)
            {
                // on first load, determine next update time
                if (updateCheckLoaded)
                {
                    NextUpdateCheck = LastUpdateCheck.AddDays(GetInterval());
                }
                else
                {
                    // or if it's our first run, just set now as last check time
                    Files.SaveConfig("Misc", "LastUpdateCheck", ((long) Date.DateToUnixTime(DateTime.UtcNow)).ToString());
                }
            }

            // if it's the first time we load the 
            if (FirstLoad || intervalChanged)
            {
                // config, or the update interval has changed we need to calculate
                // the next update time
                if (General.AutoUpdateInterval > 0)
                {

                    // Reached only with a positive AutoUpdateInterval. With 0 or less nothing is
                    // scheduled here, though on a first load with a stored check time
                    // NextUpdateCheck was already set above.
                    NextUpdateCheck = LastUpdateCheck.AddDays(GetInterval());

                    // Only the first load checks at once when overdue. A reload that changes the
                    // interval just moves the next check. For example, if GetInterval() returns 7
                    // and the last check was 10 days ago, the next check would be 3 days in the
                    // past, so the check runs now.
                    if (NextUpdateCheck < DateTime.UtcNow && FirstLoad)
                    {
                        // The last check is reset and saved before checking, so an update that
                        // restarts the client does not trigger another check straight away.
                        LastUpdateCheck = DateTime.UtcNow;
                        NextUpdateCheck = LastUpdateCheck.AddDays(GetInterval());
                        Files.SaveConfig("Misc", "LastUpdateCheck", ((long) Date.DateToUnixTime(DateTime.UtcNow)).ToString());
                        Tools.SDebug("Checking for update, next update check at " +
                            NextUpdateCheck.ToLocalTime().ToString());
                        Update.CheckUpdate(false, false);
                        // The update check may begin shutdown. In that case the method returns at
                        // once, skipping the UI refresh, the FirstLoad reset and the migration.
                        if (MainForm.IsClosing) return;
                    }
                    else
                    {
                        // Display date
                        Tools.SDebug("Next update check at " + NextUpdateCheck.ToLocalTime().ToString());
                    }
                }
            }

            // Runs after the loop, so the toolbar flags from any line are in place.
            ToggleToolbars();
            MainForm.Menubar.SetShortcuts();
            // Titles are refreshed after the title templates have been loaded and UpdateTitleLag
            // has been computed.
            WindowControl.RefreshAllWindowTitles();
            #region Docking: Server/channel text colors changed
            // Both docked text views take the background event colour, whatever the transparency
            // flags are.
            MainForm.DockManager.ChannelTextView.BackColor =
                MainForm.DockManager.ServerTextView.BackColor =
                    ColorOptions.GetRealEventColor(Enums.EventNameColors.Background);
            // Controls[0] of each docked text view is invalidated directly so it repaints with the
            // new background.
            MainForm.DockManager.ChannelTextView.Controls[0].Invalidate();
            // Invalidated on the first child control, like the channel view above. The view must
            // have at least one child, or the indexer throws.
            MainForm.DockManager.ServerTextView.Controls[0].Invalidate();
            #endregion
            // Runs only when the marker size or spacing changed during the loop.
            if (updateFonts)
            {
                Messages.UpdateFonts(false);
            }
            // With WindowsThemeColors true, the bars take the colours from ColorOptions. Otherwise
            // they use the system control colours.
            MainForm.Switchbar.BackColor = WindowsThemeColors
                                         ? ColorOptions.GetColor(Enums.Color.SwitchbarBackground)
                                         : SystemColors.Control;
            // Each bar is invalidated after its colours are set, so it repaints with them.
            MainForm.Switchbar.Invalidate();
            MainForm.Menubar.ForeColor = WindowsThemeColors
                                       ? ColorOptions.GetColor(Enums.Color.MenubarText)
                                       : SystemColors.ControlText;
            MainForm.Menubar.BackColor = WindowsThemeColors
                                       ? ColorOptions.GetColor(Enums.Color.MenubarBackgorund)
                                       : SystemColors.Control;
            MainForm.Menubar.Invalidate();
            MainForm.Toolbar.BackColor = WindowsThemeColors
                                       ? ColorOptions.GetColor(Enums.Color.ToolbarBackground)
                                       : SystemColors.Control;
            MainForm.Toolbar.ForeColor = WindowsThemeColors
                                       ? ColorOptions.GetColor(Enums.Color.ToolbarText)
                                       : SystemColors.ControlText;
            MainForm.Toolbar.Invalidate();
            MainForm.Statusbar.BackColor = WindowsThemeColors
                                         ? ColorOptions.GetColor(Enums.Color.StatusbarBackground)
                                         : SystemColors.Control;
            MainForm.Statusbar.ForeColor = WindowsThemeColors
                                         ? ColorOptions.GetColor(Enums.Color.StatusbarText)
                                         : SystemColors.ControlText;
            MainForm.Statusbar.Invalidate();
            if (MainForm.ActiveMdiChild != null)
            {
                // The active MDI child is looked up by name. A null result skips the nick colour
                // and the lag refresh.
                FormWindow window = WindowControl.GetFormWindow(MainForm.ActiveMdiChild.Name);
                if (window != null)
                {
                    // The nick label is shown in the away colour when the active window's server
                    // is away. Otherwise it follows the statusbar text colour.
                    MainForm.Statusbar.NickLabel.ForeColor = window.Server != null && window.Server.Away
                                                                 ? ColorOptions.GetColor(Enums.Color.StatusbarAway)
                                                                 : MainForm.Statusbar.ForeColor;
                    // Lag is refreshed only when the window has a server.
                    if (window.Server != null)
                    {
                        WindowControl.RefreshLag(window.Server);
                    }
                }
            }
            // Every open toast notifier is recoloured and repainted.
            foreach (TaskbarNotifier notifier in MainForm.TaskbarNotifiers)
            {
                notifier.BackColor = ColorOptions.GetColor(Enums.Color.ToastBackground);
                notifier.ForeColor = ColorOptions.GetColor(Enums.Color.ToastText);
                notifier.Invalidate();
            }
            foreach (FormWindow window in WindowControl.Windows)
            {
                // Icon and text colour are set before the tool-window check, so every window gets
                // them.
                Icons.SetIcon(window);
                WindowControl.SetWindowForeColor(window);
                // Tool windows get only their icon and text colour and skip everything below.
                if (window.WindowType == Enums.WindowType.Tool)
                {
                    continue;
                }
                if (window.WindowType == Enums.WindowType.Channel)
                {
                    // Channel windows have their bar text reset with an empty string.
                    WindowControl.SetBarText(window, string.Empty);
                }
                // With transparency on, the window copies MainForm.MdiClient.BackColor as it
                // stands here. The loop over MainForm.Controls that recolours MdiClient controls
                // runs only further down.
                window.BackColor = Backgrounds.UseTransparency
                                       ? MainForm.MdiClient.BackColor
                                       : ColorOptions.GetRealEventColor(Enums.EventNameColors.Background);
                if (window.TextView != null)
                {
                    // Custom windows keep their own line marker setting, while every other text
                    // view follows the global one.
                    if (window.WindowType != Enums.WindowType.Custom)
                    {
                        window.TextView.UseLineMarker = Messages.UseLineMarker;
                    }
                    window.TextView.BackColor = Backgrounds.UseTransparency
                                                    ? MainForm.MdiClient.BackColor
                                                    : ColorOptions.GetRealEventColor(Enums.EventNameColors.Background);
                    // Windows with their own buffer size keep it. All others take the global
                    // maximum.
                    if (!window.TextView.UseCustomBuffer)
                    {
                        // For example, with msgmaxbuffer=1000 every window without a custom buffer
                        // gets 1000.
                        window.TextView.MaxBuffer = Messages.MaxBuffer;
                    }
                    window.TextView.Invalidate();
                }
                if (window.Editbox != null)
                {
                    // Editbox colours use the event colour with an Enums.Color fallback pair, like
                    // the nicklist.
                    window.Editbox.BackColor = ColorOptions.GetRealEventColor(Enums.EventNameColors.Editbox,
                                                                              Enums.Color.Editbox);
                    window.Editbox.ForeColor = ColorOptions.GetRealEventColor(Enums.EventNameColors.EditboxText,
                                                                              Enums.Color.EditboxText);
                    window.Editbox.BorderColor = ColorOptions.GetColor(Enums.Color.ToolingBorders);
                    // The line count comes from editboxlines or editboxlines2, whichever was
                    // applied last in the file.
                    window.Editbox.EditboxLines = WindowOptions.EditboxLines;
                    window.Editbox.Invalidate();
                }
                if (window.TopicBox != null)
                {
                    // Topic boxes always take these colours and are never transparent.
                    window.TopicBox.BorderColor = ColorOptions.GetColor(Enums.Color.ToolingBorders);
                    window.TopicBox.BackColor = ColorOptions.GetColor(Enums.Color.TopicBackground);
                    window.TopicBox.ForeColor = ColorOptions.GetColor(Enums.Color.TopicText);
                    // Only topic boxes still on their default visibility follow the global
                    // ShowTopic setting.
                    if (window.TopicBox.DefaultVisibility)
                    {
                        window.TopicBox.VisibilityStyle = WindowOptions.ShowTopic;
                    }
                    window.TopicBox.Invalidate();
                }
                // does nothing if the window doesn't have topictext set
                WindowControl.TopicChanged(WindowControl.GetChannel(window.Name));

                // Custom windows still get the nicklist colours below.
                if (window.Nicklist != null)
                {
                    // Custom windows keep their own dock and auto-hide state and are only
                    // recoloured.
                    if (window.WindowType != Enums.WindowType.Custom)
                    {
                        // Only nicklists still on their default dock follow the global position.
                        // Anything other than Left docks them Right, and Off hides them.
                        if (window.Nicklist.DefaultDock)
                        {
                            window.Nicklist.Dock = NicklistBox.NicklistDefaultPos == WindowOptions.NicklistPos.Left
                                                       ? DockStyle.Left
                                                       : DockStyle.Right;
                            window.Nicklist.Off = NicklistBox.NicklistDefaultPos == WindowOptions.NicklistPos.Off;
                        }
                        // Buttons follow the global flag for every non-custom nicklist, whatever
                        // its dock.
                        window.Nicklist.ToggleButtons(NicklistBox.NicklistShowButtons, false);
                        // Exclusion wins over inclusion. A window in ExcludeAutohide never
                        // auto-hides, even when it is also in IncludeAutohide or global auto-hide
                        // is on.
                        window.Nicklist.AutoHide =
                            !NicklistBox.ExcludeAutohide.Contains(window.WindowName) &&
                            (NicklistBox.NicklistAutoHide
                             || NicklistBox.IncludeAutohide.Contains(window.WindowName));
                        // A nicklist is visible only when it is neither off nor auto-hidden. For
                        // example, a default-dock nicklist with position Off is hidden.
                        window.Nicklist.Visible = !window.Nicklist.Off && !window.Nicklist.AutoHide;
                    }
                    // Nicklist background follows the nicklist transparency flag, separately from
                    // the window transparency used above.
                    window.Nicklist.BackColor = Backgrounds.UseNicklistTransparency
                                                    ? MainForm.MdiClient.BackColor
                                                    : ColorOptions.GetRealEventColor(Enums.EventNameColors.Listbox,
                                                                                     Enums.Color.Listbox);
                    // Text colour is set whether or not transparency is on.
                    window.Nicklist.ForeColor = ColorOptions.GetRealEventColor(Enums.EventNameColors.ListboxText,
                                                                               Enums.Color.ListboxText);
                    window.Nicklist.Invalidate();
                }
            }
            #region Docking - DataGrids
            // Each docked data grid gets the same seven colours: border, column background and
            // text, selection background and text, and body background and text. Each then falls
            // back to the matching system colour when WindowsThemeColors is false.
            MainForm.DockManager.DccTransferDataGrid.BorderColor = WindowsThemeColors
                                        ? ColorOptions.GetColor(Enums.Color.DataGridViewBorder)
                                        : SystemColors.ControlDark;

            // The DCC transfer grid gets the first full set of seven colours.
            MainForm.DockManager.DccTransferDataGrid.ColumnBackColor = WindowsThemeColors
                                                ? ColorOptions.GetColor(Enums.Color.DataGridViewColumnBackground)
                                                : SystemColors.Control;

            MainForm.DockManager.DccTransferDataGrid.ColumnForeColor = WindowsThemeColors
                                                ? ColorOptions.GetColor(Enums.Color.DataGridViewColumnForeground)
                                                : SystemColors.ControlText;

            MainForm.DockManager.DccTransferDataGrid.SelectedBackColor = WindowsThemeColors
                                                  ? ColorOptions.GetColor(Enums.Color.DataGridViewSelectedBackground)
                                                  : SystemColors.Highlight;

            MainForm.DockManager.DccTransferDataGrid.SelectedForeColor = WindowsThemeColors
                                                  ? ColorOptions.GetColor(Enums.Color.DataGridViewSelectedForeground)
                                                  : SystemColors.HighlightText;

            MainForm.DockManager.DccTransferDataGrid.BackColor = WindowsThemeColors
                             ? ColorOptions.GetColor(Enums.Color.DataGridViewBackground)
                             : SystemColors.Window;

            MainForm.DockManager.DccTransferDataGrid.ForeColor = WindowsThemeColors
                             ? ColorOptions.GetColor(Enums.Color.DataGridViewForeground)
                             : SystemColors.WindowText;

            MainForm.DockManager.DccTransferDataGrid.Invalidate();

            // The highlight grid gets the same seven assignments as the DCC grid.
            MainForm.DockManager.HighlightDataGrid.BorderColor = WindowsThemeColors
                        ? ColorOptions.GetColor(Enums.Color.DataGridViewBorder)
                        : SystemColors.ControlDark;

            MainForm.DockManager.HighlightDataGrid.ColumnBackColor = WindowsThemeColors
                                                ? ColorOptions.GetColor(Enums.Color.DataGridViewColumnBackground)
                                                : SystemColors.Control;

            MainForm.DockManager.HighlightDataGrid.ColumnForeColor = WindowsThemeColors
                                                ? ColorOptions.GetColor(Enums.Color.DataGridViewColumnForeground)
                                                : SystemColors.ControlText;

            MainForm.DockManager.HighlightDataGrid.SelectedBackColor = WindowsThemeColors
                                                  ? ColorOptions.GetColor(Enums.Color.DataGridViewSelectedBackground)
                                                  : SystemColors.Highlight;

            MainForm.DockManager.HighlightDataGrid.SelectedForeColor = WindowsThemeColors
                                                  ? ColorOptions.GetColor(Enums.Color.DataGridViewSelectedForeground)
                                                  : SystemColors.HighlightText;

            MainForm.DockManager.HighlightDataGrid.BackColor = WindowsThemeColors
                             ? ColorOptions.GetColor(Enums.Color.DataGridViewBackground)
                             : SystemColors.Window;

            MainForm.DockManager.HighlightDataGrid.ForeColor = WindowsThemeColors
                             ? ColorOptions.GetColor(Enums.Color.DataGridViewForeground)
                             : SystemColors.WindowText;

            MainForm.DockManager.HighlightDataGrid.Invalidate();

            // The notice grid gets the same seven assignments.
            MainForm.DockManager.NoticeMessageDataGrid.BorderColor = WindowsThemeColors
                        ? ColorOptions.GetColor(Enums.Color.DataGridViewBorder)
                        : SystemColors.ControlDark;

            MainForm.DockManager.NoticeMessageDataGrid.ColumnBackColor = WindowsThemeColors
                                                ? ColorOptions.GetColor(Enums.Color.DataGridViewColumnBackground)
                                                : SystemColors.Control;

            MainForm.DockManager.NoticeMessageDataGrid.ColumnForeColor = WindowsThemeColors
                                                ? ColorOptions.GetColor(Enums.Color.DataGridViewColumnForeground)
                                                : SystemColors.ControlText;

            MainForm.DockManager.NoticeMessageDataGrid.SelectedBackColor = WindowsThemeColors
                                                  ? ColorOptions.GetColor(Enums.Color.DataGridViewSelectedBackground)
                                                  : SystemColors.Highlight;

            MainForm.DockManager.NoticeMessageDataGrid.SelectedForeColor = WindowsThemeColors
                                                  ? ColorOptions.GetColor(Enums.Color.DataGridViewSelectedForeground)
                                                  : SystemColors.HighlightText;

            MainForm.DockManager.NoticeMessageDataGrid.BackColor = WindowsThemeColors
                             ? ColorOptions.GetColor(Enums.Color.DataGridViewBackground)
                             : SystemColors.Window;

            MainForm.DockManager.NoticeMessageDataGrid.ForeColor = WindowsThemeColors
                             ? ColorOptions.GetColor(Enums.Color.DataGridViewForeground)
                             : SystemColors.WindowText;

            MainForm.DockManager.NoticeMessageDataGrid.Invalidate();

            // The notify grid gets the same seven assignments.
            MainForm.DockManager.NotifyDataGrid.BorderColor = WindowsThemeColors
                        ? ColorOptions.GetColor(Enums.Color.DataGridViewBorder)
                        : SystemColors.ControlDark;

            MainForm.DockManager.NotifyDataGrid.ColumnBackColor = WindowsThemeColors
                                                ? ColorOptions.GetColor(Enums.Color.DataGridViewColumnBackground)
                                                : SystemColors.Control;

            MainForm.DockManager.NotifyDataGrid.ColumnForeColor = WindowsThemeColors
                                                ? ColorOptions.GetColor(Enums.Color.DataGridViewColumnForeground)
                                                : SystemColors.ControlText;

            MainForm.DockManager.NotifyDataGrid.SelectedBackColor = WindowsThemeColors
                                                  ? ColorOptions.GetColor(Enums.Color.DataGridViewSelectedBackground)
                                                  : SystemColors.Highlight;

            MainForm.DockManager.NotifyDataGrid.SelectedForeColor = WindowsThemeColors
                                                  ? ColorOptions.GetColor(Enums.Color.DataGridViewSelectedForeground)
                                                  : SystemColors.HighlightText;

            MainForm.DockManager.NotifyDataGrid.BackColor = WindowsThemeColors
                             ? ColorOptions.GetColor(Enums.Color.DataGridViewBackground)
                             : SystemColors.Window;

            MainForm.DockManager.NotifyDataGrid.ForeColor = WindowsThemeColors
                             ? ColorOptions.GetColor(Enums.Color.DataGridViewForeground)
                             : SystemColors.WindowText;

            MainForm.DockManager.NotifyDataGrid.Invalidate();

            // The private message grid gets the same seven assignments.
            MainForm.DockManager.PrivateMessageDataGrid.BorderColor = WindowsThemeColors
                        ? ColorOptions.GetColor(Enums.Color.DataGridViewBorder)
                        : SystemColors.ControlDark;

            MainForm.DockManager.PrivateMessageDataGrid.ColumnBackColor = WindowsThemeColors
                                                ? ColorOptions.GetColor(Enums.Color.DataGridViewColumnBackground)
                                                : SystemColors.Control;

            MainForm.DockManager.PrivateMessageDataGrid.ColumnForeColor = WindowsThemeColors
                                                ? ColorOptions.GetColor(Enums.Color.DataGridViewColumnForeground)
                                                : SystemColors.ControlText;

            MainForm.DockManager.PrivateMessageDataGrid.SelectedBackColor = WindowsThemeColors
                                                  ? ColorOptions.GetColor(Enums.Color.DataGridViewSelectedBackground)
                                                  : SystemColors.Highlight;

            MainForm.DockManager.PrivateMessageDataGrid.SelectedForeColor = WindowsThemeColors
                                                  ? ColorOptions.GetColor(Enums.Color.DataGridViewSelectedForeground)
                                                  : SystemColors.HighlightText;

            MainForm.DockManager.PrivateMessageDataGrid.BackColor = WindowsThemeColors
                             ? ColorOptions.GetColor(Enums.Color.DataGridViewBackground)
                             : SystemColors.Window;

            MainForm.DockManager.PrivateMessageDataGrid.ForeColor = WindowsThemeColors
                             ? ColorOptions.GetColor(Enums.Color.DataGridViewForeground)
                             : SystemColors.WindowText;

            MainForm.DockManager.PrivateMessageDataGrid.Invalidate();

            // The URL catcher grid gets the last set of seven assignments.
            MainForm.DockManager.UrlCatcherDataGrid.BorderColor = WindowsThemeColors
                        ? ColorOptions.GetColor(Enums.Color.DataGridViewBorder)
                        : SystemColors.ControlDark;

            MainForm.DockManager.UrlCatcherDataGrid.ColumnBackColor = WindowsThemeColors
                                                ? ColorOptions.GetColor(Enums.Color.DataGridViewColumnBackground)
                                                : SystemColors.Control;

            MainForm.DockManager.UrlCatcherDataGrid.ColumnForeColor = WindowsThemeColors
                                                ? ColorOptions.GetColor(Enums.Color.DataGridViewColumnForeground)
                                                : SystemColors.ControlText;

            MainForm.DockManager.UrlCatcherDataGrid.SelectedBackColor = WindowsThemeColors
                                                  ? ColorOptions.GetColor(Enums.Color.DataGridViewSelectedBackground)
                                                  : SystemColors.Highlight;

            MainForm.DockManager.UrlCatcherDataGrid.SelectedForeColor = WindowsThemeColors
                                                  ? ColorOptions.GetColor(Enums.Color.DataGridViewSelectedForeground)
                                                  : SystemColors.HighlightText;

            MainForm.DockManager.UrlCatcherDataGrid.BackColor = WindowsThemeColors
                             ? ColorOptions.GetColor(Enums.Color.DataGridViewBackground)
                             : SystemColors.Window;

            MainForm.DockManager.UrlCatcherDataGrid.ForeColor = WindowsThemeColors
                             ? ColorOptions.GetColor(Enums.Color.DataGridViewForeground)
                             : SystemColors.WindowText;

            MainForm.DockManager.UrlCatcherDataGrid.Invalidate(); 
            #endregion

            #region Docking: Nicklist
            
            // The docked nicklist follows the same button flag as window nicklists, but always
            // uses the listbox colours and never transparency.
            MainForm.DockManager.NicklistBox.ToggleButtons(NicklistBox.NicklistShowButtons, false);
            MainForm.DockManager.NicklistBox.BackColor =
                ColorOptions.GetRealEventColor(Enums.EventNameColors.Listbox, Enums.Color.Listbox);
            // The text colour also uses the listbox event and colour fallback pair.
            MainForm.DockManager.NicklistBox.ForeColor =
                ColorOptions.GetRealEventColor(Enums.EventNameColors.ListboxText,
                                               Enums.Color.ListboxText);
            #endregion
            MainForm.DockManager.NicklistBox.Invalidate();
            // The raw log window may not exist, so it is recoloured only when it does.
            if (MainForm.RawLog != null)
            {
                for (var i = 0; i < MainForm.RawLog.Panel.Controls.Count; i++)
                {
                    // Only TextView children are recoloured, and other controls in the panel are
                    // skipped.
                    var textView = MainForm.RawLog.Panel.Controls[i] as TextView;
                    if (textView != null)
                    {
                        textView.BackColor =
                            ColorOptions.GetRealEventColor(Enums.EventNameColors.Background);
                        textView.ForeColor =
                            ColorOptions.GetRealEventColor(Enums.EventNameColors.Normal);
                    }
                }
                // The raw log treebar takes the text-window colours plus the selected-node
                // colours.
                if (MainForm.RawLog.Treebar != null)
                {
                    MainForm.RawLog.Treebar.BackColor =
                        ColorOptions.GetRealEventColor(Enums.EventNameColors.Background);
                    MainForm.RawLog.Treebar.ForeColor = ColorOptions.GetRealEventColor(Enums.EventNameColors.Normal);
                    MainForm.RawLog.Treebar.SelectedBackgroundColor = ColorOptions.GetColor(Enums.Color.SelectedTreebarBackground);
                    MainForm.RawLog.Treebar.SelectedTextColor = ColorOptions.GetColor(Enums.Color.SelectedTreebarText);
                }
            }
            // The script debug treebar is recoloured only when both the form and its treebar
            // exist.
            if (MainForm.DebugScripts != null && MainForm.DebugScripts.Treebar != null)
            {
                MainForm.DebugScripts.Treebar.BackColor =
                    ColorOptions.GetRealEventColor(Enums.EventNameColors.Background);
                MainForm.DebugScripts.Treebar.ForeColor =
                    ColorOptions.GetRealEventColor(Enums.EventNameColors.Normal);
            }
            // The MdiClient is found by scanning the form's controls. With main transparency it
            // takes the desktop colour instead of the MDI background.
            for (var i = 0; i < MainForm.Controls.Count; i++)
            {
                // More than one MdiClient would each get the same colour, since the loop does not
                // stop at the first.
                var client = MainForm.Controls[i] as MdiClient;
                if (client != null) client.BackColor = Backgrounds.UseMainTransparency
                                                        ? SystemColors.Desktop
                                                        : ColorOptions.GetColor(Enums.Color.MdiBackground);
            }
            for (var i = 0; i < MainForm.Toolbar.Items.Count; i++)
            {
                // Only items whose name starts with "tsb" get the toolbar button background and
                // layout.
                if (!MainForm.Toolbar.Items[i].Name.StartsWith("tsb", StringComparison.OrdinalIgnoreCase)) continue;
                // Buttons are pointed at the current ToolbarButtonImage here. Until this runs they
                // still reference whatever image they had before the load.
                MainForm.Toolbar.Items[i].BackgroundImage = Backgrounds.ToolbarButtonImage;
                MainForm.Toolbar.Items[i].BackgroundImageLayout = Backgrounds.ToolbarButtonLayout;
            }
            // Applied only now, so the border style and titlebar lines could appear anywhere in
            // the file.
            WindowOptions.BorderStyle = bordstyle;
            WindowOptions.ShowTitlebar = showTitlebar;
            // The treebar background is written only when it differs, so an unchanged colour is
            // not assigned again.
            if (MainForm.DockManager.Treebar.BackColor !=
                ColorOptions.GetRealEventColor(Enums.EventNameColors.Treebar, Enums.Color.Treebar))
            {
                MainForm.DockManager.Treebar.BackColor =
                    ColorOptions.GetRealEventColor(Enums.EventNameColors.Treebar, Enums.Color.Treebar);
            }
            // Folder colours and font styles are refreshed after the treebar background.
            MainForm.DockManager.Treebar.UpdateFolderColor();
            MainForm.DockManager.Treebar.UpdateFontStyle();
            // The theme manager is optional and is repainted only when it exists.
            if (MainForm.ThemeManager != null)
            {
                MainForm.ThemeManager.Repaint();
            }
            // Each top panel is refreshed only when its form exists and the panel is visible.
            if (MainForm.OptionsForm != null && MainForm.OptionsForm.TopPanel.Visible)
            {
                MainForm.OptionsForm.TopPanel.Refresh();
            }
            if (MainForm.NetworkList != null && MainForm.NetworkList.TopPanel.Visible)
            {
                MainForm.NetworkList.TopPanel.Refresh();
            }
            if (MainForm.PluginManager != null && MainForm.PluginManager.TopPanel.Visible)
            {
                MainForm.PluginManager.TopPanel.Refresh();
            }
            if (MainForm.ServerList != null && MainForm.ServerList.TopPanel.Visible)
            {
                MainForm.ServerList.TopPanel.Refresh();
            }
            if (MainForm.ThemeManager != null && MainForm.ThemeManager.TopPanel.Visible)
            {
                MainForm.ThemeManager.TopPanel.Refresh();
            }
            if (MainForm.UpdateForm != null && MainForm.UpdateForm.TopPanel.Visible)
            {
                MainForm.UpdateForm.TopPanel.Refresh();
            }
            // With no usedarkmode line at all, this writes the initial 0. An unparsable line kept
            // the current value instead.
            ThemeColors.UseDarkMode = textviewStyle;

            // The UPnP mapping for the ident port is added once per session. FirstLoad is cleared
            // here, which turns all FirstLoad-gated keys into no-ops on later calls.
            if (FirstLoad)
            {
                // The UPnP flag and ident port are both final by now, because the loop has
                // finished.
                if (Upnp.UseUpnpIdentd)
                {
                    // The mapping uses the ident port loaded above, the protocol "TCP" and an
                    // empty third argument.
                    Upnp.Add(IRC.Identd.Identd.IdentPort, "TCP", string.Empty);
                }
                FirstLoad = false;
            }

            #region Outdated config settings

            // A config stamped at or above this version needs no migration and returns here
            // without saving the version again.
            if (currentVersion >= 1698614330L)
            {
                return;
            }
            // A config with no usable version skips every step below, but still gets stamped with
            // the current version at the end.
            if (currentVersion > 0)
            {
                // Each step tests the loaded version on its own, so an old config runs every step
                // whose threshold it meets, in this order.
                if (currentVersion <= 1549010311L)
                {
                    // These saved-window entries are dropped only for configs at or below the
                    // given version, each checked on its own.
                    if (WindowOptions.SavedWindows.ContainsKey("\u0003networklist|"))
                    {
                        WindowOptions.SavedWindows.Remove("\u0003networklist|");
                    }
                }

                // Removes this saved-window key only for configs at or below this threshold.
                if (currentVersion <= 1480900418L)
                {
                    if (WindowOptions.SavedWindows.ContainsKey("\u0003channeleditor|"))
                    {
                        WindowOptions.SavedWindows.Remove("\u0003channeleditor|");
                    }
                }

                // This step changes the live toolbar, not only stored settings.
                if (currentVersion <= 1465272890L)
                {
                    // The two search buttons are inserted only when Tsb1 is already on the
                    // toolbar. The toolbar is saved right away so the change lasts.
                    if (MainForm.Toolbar.Items.Contains(MainForm.Toolbar.Tsb1))
                    // make sure this wasn't first load with new config
                    {
                        MainForm.Toolbar.Items.Insert(0, MainForm.Toolbar.Tsb26);
                        // insert new browser searh buttons
                        MainForm.Toolbar.Items.Insert(1, MainForm.Toolbar.Tsb27);
                        // Saved at once, so the inserted buttons are written back even if the user
                        // changes nothing.
                        MainForm.Toolbar.SaveToolbar();
                    }
                }
            
                // Time formats from configs at or below this threshold are migrated here.
                if (currentVersion <= 1382833119L)
                {
                    // update logging time format
                    Logging.LogTimeFormat = Logging.LogTimeFormat.Replace("%hh", "%HH");
                    // "%hh" is replaced before "%h", so "%hh:%nn" becomes "%HH:%nn" and the second
                    // replace finds nothing left to change.
                    Logging.LogTimeFormat = Logging.LogTimeFormat.Replace("%h", "%H");

                    Messages.TimeFormat = Messages.TimeFormat.Replace("%hh", "%HH");
                    // Same two-step replace for the message timestamp.
                    Messages.TimeFormat = Messages.TimeFormat.Replace("%h", "%H");

                    // Both formats are saved straight away, so the next load reads the migrated
                    // strings rather than converting them again.
                    Files.SaveConfig("Logging", "Logtimestamp", Logging.LogTimeFormat);
                    Files.SaveConfig("Messages", "Timestamp", Messages.TimeFormat);
                }
                // This threshold uses strictly less than, while the ones above use less than or
                // equal.
                if (currentVersion < 1634158752L)
                {
                    // Removes this saved-window key for configs strictly below the threshold.
                    if (WindowOptions.SavedWindows.ContainsKey("\u0003options|"))
                    {
                        WindowOptions.SavedWindows.Remove("\u0003options|");
                    }
                }
            }
            // Stamping the version after migrating means each step above runs only once. Later
            // loads return early at the version test.
            Files.SaveConfig("Misc", "Version", 1698614330L.ToString());
#endregion
        }

        #endregion Public Methods
    }
}
