/*
 * Implements several script commands of the IRC client: removing departed nicks from channel
 * nicklists on PART, KICK and QUIT events, the /url catcher, /font for window parts and
 * client-wide bars, and the /ialfill and /ialmark commands for the user address list. Each of the
 * four commands that takes a parameter array reads its arguments from index 1 on. An optional
 * leading dash token sets flags letter by letter, and the remaining tokens are then consumed in a
 * fixed order. Results go straight into shared static settings, the main form's controls and the
 * server's channel and user tables. Persistent values are written through Files.SaveConfig, and
 * errors are reported through Scripting.ShowScriptError with the script line.
 */
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace ZensaLix.IRC.Commands {
  internal static partial class Commands {
    #region Update nl

    /// <summary>
    /// Removes a leaving user from channel nicklists. A channel window is addressed by the channel
    /// name and the server name joined by the character built from code point 166. It does nothing
    /// unless script, server and script.Channel are all set, even for QUIT, which does not read
    /// script.Channel.
    /// </summary>
    internal static void UpdateNl(Server server, Script script) {
      if (script == null || server == null || script.Channel == null)
        return;

      if (Strings.Compare(script.EventCode, "PART", true)) {
        // PART removes the event's own user from the parted channel only.
        WindowControl.RemoveUser(script.Channel.Name + Char.ConvertFromUtf32(166) + server.Name, script.User.Nick);
      } else if (Strings.Compare(script.EventCode, "KICK", true)) {
        // On KICK the nick removed is taken from the $knick script variable, not from script.User.
        WindowControl.RemoveUser(script.Channel.Name + Char.ConvertFromUtf32(166) + server.Name, script.Variables["$knick"]);
      } else if (Strings.Compare(script.EventCode, "QUIT", true)) {
        // A QUIT is not tied to one channel, so the nick is removed from every channel recorded
        // for the user. server.Users.SyncRoot is held while the user's channel collection is
        // walked.
        lock (server.Users.SyncRoot) {
          foreach (Channel channel in script.User.Channels.Values) {
            WindowControl.RemoveUser(channel.Name + Char.ConvertFromUtf32(166) + server.Name, script.User.Nick);
          }
        }
      }
    }

    #endregion

    #region /url
    /// <summary>
    /// <para> URL Catcher                                        </para>
    /// <para> SYNTAX /url [on|off|show|hide|-anrilsw] [N|URL]   </para>
    /// <para>   on/off - Toggle URL monitor                      </para>
    /// <para>   show/hide - Show or hide the URL Catcher         </para>
    /// <para>   -r N - remove entry N                            </para>
    /// <para>   N - launch entry N from the catcher              </para>
    /// <para>   URL - launch url                                 </para>
    /// </summary>
    internal static void Url(string[] param, string window, bool quiet, Script script, int line) {
      // ret indexes the first argument; param[0] is never read.
      int ret = 1;

      // With no arguments the command does nothing and shows no error.
      if (param.Length == 1)
        return;

      if (Strings.Compare(param[ret], "on", true)) {
        DockManager.MonitorUrls = true;

        // All six monitor flags are stored as one separator-joined string in this order: channels,
        // servers, private, notice, highlights, URLs. The whole string is rewritten even though
        // only the URL flag changed, so reordering it here changes which flag each position holds.
        Files.SaveConfig("Monitors", "EnableMonitor", DockManager.MonitorChannels + Char.ConvertFromUtf32(166) + DockManager.MonitorServers + "¦" + 
          DockManager.MonitorPrivate + "¦" + DockManager.MonitorNotice + "¦" + DockManager.MonitorHighlights + "¦" + DockManager.MonitorUrls);

        Scripting.Scripting.ClientMessage("URL Catcher is on", window, false, quiet);
      } else if (Strings.Compare(param[ret], "off", true)) {
        DockManager.MonitorUrls = false;

        Files.SaveConfig("Monitors", "EnableMonitor", DockManager.MonitorChannels + Char.ConvertFromUtf32(166) + DockManager.MonitorServers + "¦" +
          DockManager.MonitorPrivate + "¦" + DockManager.MonitorNotice + "¦" + DockManager.MonitorHighlights + "¦" + DockManager.MonitorUrls);

        Scripting.Scripting.ClientMessage("URL Catcher is off", window, false, quiet);
      } else if (Strings.Compare(param[ret], "show", true)) {
        // show and hide toggle the dock only when its current visibility differs, so repeating
        // either leaves the dock as it is.
        if (!Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.UrlMonitor))
          Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.UrlMonitor);
      } else if (Strings.Compare(param[ret], "hide", true)) {
        if (Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.UrlMonitor))
          Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.UrlMonitor);
      } else {
        bool remove = false;
        bool browser = false;
        bool noWarning = false;
        bool hasOptions = false;

        // A leading dash token is parsed letter by letter. Unknown letters and 'a' set nothing,
        // and the token is consumed so that ret points at the entry number or URL.
        if (ret < param.Length && !string.IsNullOrEmpty(param[ret]) && param[ret][0] == '-') {
          for (int i = 0; i < param[ret].Length; i++) {
            switch (param[ret][i]) {
              case 'a':
                break;
              case 'r':
                remove = true;
                break;
              case 'n':
                browser = true;
                break;
              case 'i':
              case 'l':
              case 's':
                // Any of -i, -l or -s makes the command end below with no action, whatever other
                // letters or arguments were given.
                noWarning = true;
                break;
              case 'w':
                hasOptions = true;
                break;
            }
          }

          ret++;
        }

        if (noWarning)
          return;

        // -r takes precedence over opening a link, and it needs an entry number after the flags.
        if (remove) {
          if (ret >= param.Length) {
            Scripting.Scripting.ShowScriptError(script, "/url: " + Language.InsufficientParameters, line);
            return;
          }

          // Entry numbers are one-based: '/url -r 3' removes grid row index 2. A non-numeric N
          // converts to the default 0, then becomes -1. Like an out-of-range number, it is then
          // ignored without an error.
          int j = Num.ToInt(param[ret], 0); // remove action
          j--;

          if (j >= 0 && Options.Options.MainForm.DockManager.UrlCatcherDataGrid.Rows.Count > 0 && j < Options.Options.MainForm.DockManager.UrlCatcherDataGrid.Rows.Count) {
            Options.Options.MainForm.DockManager.UrlCatcherDataGrid.Rows.RemoveAt(j);
          }
          return;
        }

        // All remaining tokens are rejoined with spaces and passed through Strings.NoQt before
        // being tested or opened.
        string urlToken = Strings.NoQt(string.Join(" ", param, ret, param.Length - ret));
        
        if (Num.IsNumeric(urlToken)) {
          // The numeric test looks at the joined token, but the number is parsed from param[ret]
          // alone; for a single token the two are the same. Entry 1 maps to row 0, and the link is
          // read from cell 4 of that row.
          int j = Num.ToInt(param[ret], 0);

          j--;

          if (j >= 0 && Options.Options.MainForm.DockManager.UrlCatcherDataGrid.Rows.Count > 0 && j < Options.Options.MainForm.DockManager.UrlCatcherDataGrid.Rows.Count) {
            Files.OpenLink(Options.Options.MainForm.DockManager.UrlCatcherDataGrid.Rows[j].Cells[4].Text);
          }
          return;
        } else {
          if (hasOptions) {
            string urlLink;
            
            // With -w the token goes through LinkWarnings.LinkWarning for the window's form. A
            // link is opened only when that call returns true, and the urlLink it returns is
            // opened rather than the typed token.
            if (LinkWarnings.LinkWarning(urlToken, WindowControl.GetFormWindow(window), out urlLink)) {
              if (browser) {
                Files.OpenUrlDefault(urlLink);
              } else {
                Files.OpenLink(urlLink);
              }
            }
            return;
          } else {
            // -n selects Files.OpenUrlDefault and its absence selects Files.OpenLink, the same
            // choice as in the -w branch.
            if (browser) {
              Files.OpenUrlDefault(urlToken);
            } else {
              Files.OpenLink(urlToken);
            }
          }
        }
      }
    }
    #endregion

    #region /font
    /// <summary>
    /// <para> SYNTAX /font [-abdeghilmnoprstuwxz] [<paramref name="window"/>] [size] [fontname]   </para>
    /// <para>      No parameters shows form - browse for font                   </para>
    /// <para>      -a current window                                            </para>
    /// <para>      -s server window                                             </para>
    /// <para>      -b make font bold                                            </para>
    /// <para>      -i make font italic                                          </para>
    /// <para>      -u make font underline                                       </para>
    /// <para>      -l nicklist                                                  </para>
    /// <para>      -t text area                                                 </para>
    /// <para>      -e editbox                                                   </para>
    /// <para>      -d changes the default font                                  </para>
    /// <para>      -z use the default font, or change it if a font is supplied  </para>
    /// <para>      -x resets the font                                           </para>
    /// <para>      -r treebar                                                   </para>
    /// <para>      -w switchbar                                                 </para>
    /// <para>      -o toolbar                                                   </para>
    /// <para>      -m menubar                                                   </para>
    /// <para>      -c statusbar                                                 </para>
    /// <para>      -n monitor other font                                        </para>
    /// <para>      -p tips                                                      </para>
    /// <para>      -f monitor server font                                       </para>
    /// <para>      -g monitor channel font                                      </para>
    /// <para>      -h channel list                                              </para>
    /// </summary>
    internal static void Font(string[] param, Server server, string window, Script script, int line) {
      // No arguments, or only blanks, opens the font dialog for the given window instead of
      // changing anything.
      if (param.Length < 2 || string.IsNullOrEmpty(string.Join(" ", param, 1, param.Length - 1).Trim())) {
        Menus.OpenChangeFontDialog(WindowControl.GetFormWindow(window));
        return;
      }

      // The arguments after the command name are rejoined and resplit by Strings.SplitQuotes. From
      // here on, query index 0 is the first argument, unlike param.
      var query = Strings.SplitQuotes(string.Join(" ", param, 1, param.Length - 1).Trim(), false);

      bool activeWindow = false;
      bool defaultFont = false;
      bool changedefault = false;
      bool statusWindow = false;
      bool chan = false;
      bool channelMonitor = false;
      bool serverMonitor = false;
      bool otherMonitor = false;
      bool channelList = false;
      bool input = false;
      bool menubar = false;
      bool switchbar = false;
      bool status = false;
      bool toolbar = false;
      bool reset = false;
      bool tips = false;
      bool treebar = false;
      bool commandbox = false;

      // Style starts as Regular, and -b, -i and -u OR their bits in, so '-biu' gives bold, italic
      // and underline together.
      FontStyle style = FontStyle.Regular;

      int ret = 0;

      // Only the first token can hold flags, and letters without a case are ignored.
      if (ret < query.Count && !string.IsNullOrEmpty(query[ret]) && query[ret][0] == '-') {
        for (int i = 0; i < query[ret].Length; i++) {
          switch (query[ret][i]) {
            case 'a':
              activeWindow = true;
              break;
            case 's':
              statusWindow = true;
              break;
            case 'b':
              style |= FontStyle.Bold;
              break;
            case 'i':
              style |= FontStyle.Italic;
              break;
            case 'l':
              input = true;
              break;
            case 't':
              chan = true;
              break;
            case 'e':
              commandbox = true;
              break;
            case 'u':
              style |= FontStyle.Underline;
              break;
            case 'd':
              changedefault = true;
              break;
            case 'z':
              defaultFont = true;
              break;
            case 'r':
              treebar = true;
              break;
            case 'w':
              switchbar = true;
              break;
            case 'o':
              toolbar = true;
              break;
            case 'm':
              menubar = true;
              break;
            case 'c':
              status = true;
              break;
            case 'n':
              otherMonitor = true;
              break;
            case 'p':
              tips = true;
              break;
            case 'x':
              reset = true;
              break;
            case 'f':
              serverMonitor = true;
              break;
            case 'g':
              channelMonitor = true;
              break;
            case 'h':
              channelList = true;
              break;
          }
        }
        ret++;
      }

      // At least one token must follow the flags, except with -z, -d or -x, which can act without
      // a name or size. For example, '/font -x' alone falls through to the selected window and, if
      // it is not a custom window, turns its text area back to the global message font.
      if (ret >= query.Count && !defaultFont && !changedefault && !reset) {
        Scripting.Scripting.ShowScriptError(script, "/font: " + Language.InsufficientParameters, line);
        return;
      }

      string fontName = string.Empty;
      // 8 is the size kept when no size token is found. For example, '/font -ad Arial' resolves
      // the selected window, finds no size, and saves Arial at size 8 as the default message font.
      int fontSize = 8;
      bool hasSize = false;

      // Any bar, monitor, tips or channel-list flag takes this branch and returns at its end, so
      // window flags such as -a, -t or -e given with them have no effect. An optional integer size
      // comes first, and every remaining token forms one font name shared by all selected targets.
      if (otherMonitor || switchbar || treebar || menubar || status || toolbar || tips || channelMonitor || serverMonitor || channelList) {
        if (ret < query.Count && Num.IsIntNumeric(query[ret])) {
          hasSize = true;
          fontSize = Num.ToInt(query[ret], 8);
          ret++;
        }

        if (ret < query.Count)
          fontName = string.Join(" ", query.ToArray(), ret, query.Count - ret);

        // The targets run in this fixed order and share fontName, fontSize and style. With -x,
        // each target's reset block assigns all three before they are used, so every target still
        // gets its own defaults.
        if (channelMonitor) {
          if (reset) {
            fontName = "Verdana";
            fontSize = 9;
            style = FontStyle.Regular;
          }

          // The monitor font is passed as one 'name,size,style' string with the style as its
          // integer value. The saved value is then read back from DockManager rather than built
          // from the local values.
          DockManager.SetChannelFont(fontName + "," + fontSize.ToString() + "," + ((int)style).ToString());
          Files.SaveConfig("Fonts", "MonitorChannelFont", DockManager.ChannelFont + "," + DockManager.ChannelFontSize.ToString() + "," + ((int)DockManager.ChannelFontStyle).ToString());
        }

        if (serverMonitor) {
          if (reset) {
            fontName = "Verdana";
            fontSize = 9;
            style = FontStyle.Regular;
          }

          DockManager.SetServerFont(fontName + "," + fontSize.ToString() + "," + ((int)style).ToString());
          Files.SaveConfig("Fonts", "MonitorServerFont", DockManager.ServerFont + "," + DockManager.ServerFontSize.ToString() + "," + ((int)DockManager.ServerFontStyle).ToString());
        }

        if (status) {
          if (reset) {
            fontName = "Segoe UI";
            fontSize = 9;
            style = FontStyle.Regular;
          }

          GUI.Controls.Statusbar.StatusbarFont = fontName;
          GUI.Controls.Statusbar.StatusbarFontSize = fontSize;
          GUI.Controls.Statusbar.StatusbarFontStyle = style;

          // The setting is saved before the font is applied, so it is stored even if building the
          // Font fails below.
          Files.SaveConfig("Fonts", "StatusbarFont", GUI.Controls.Statusbar.StatusbarFont + "," + GUI.Controls.Statusbar.StatusbarFontSize.ToString() + "," + ((int)GUI.Controls.Statusbar.StatusbarFontStyle).ToString());

          // The Font constructor throws for a size that is not positive, for example after '/font
          // -c 0 Arial'. The failure is dropped and the status bar keeps its previous font.
          try {
            Options.Options.MainForm.Statusbar.Font = new Font(GUI.Controls.Statusbar.StatusbarFont, GUI.Controls.Statusbar.StatusbarFontSize, GUI.Controls.Statusbar.StatusbarFontStyle);
          } catch { }
        }

        if (switchbar) {
          if (reset) {
            fontName = "Microsoft Sans Serif";
            fontSize = 8;
            style = FontStyle.Regular;
          }

          GUI.Controls.Switchbar.SwitchbarFont = fontName;
          GUI.Controls.Switchbar.SwitchbarFontSize = fontSize;
          GUI.Controls.Switchbar.SwitchbarFontStyle = style;

          Files.SaveConfig("Fonts", "SwitchbarFont", GUI.Controls.Switchbar.SwitchbarFont + "," + GUI.Controls.Switchbar.SwitchbarFontSize.ToString() + "," + ((int)GUI.Controls.Switchbar.SwitchbarFontStyle).ToString());

          try {
            Options.Options.MainForm.Switchbar.Font = new Font(GUI.Controls.Switchbar.SwitchbarFont, GUI.Controls.Switchbar.SwitchbarFontSize, GUI.Controls.Switchbar.SwitchbarFontStyle);
          } catch { }
        }

        if (toolbar) {
          if (reset) {
            fontName = "Microsoft Sans Serif";
            fontSize = 8;
            style = FontStyle.Regular;
          }

          Toolbar.ToolbarFont = fontName;
          Toolbar.ToolbarFontSize = fontSize;
          Toolbar.ToolbarFontStyle = style;

          Files.SaveConfig("Fonts", "ToolbarFont", Toolbar.ToolbarFont + "," + Toolbar.ToolbarFontSize.ToString() + "," + ((int)Toolbar.ToolbarFontStyle).ToString());

          try {
            Options.Options.MainForm.Toolbar.Font = new Font(Toolbar.ToolbarFont, Toolbar.ToolbarFontSize, Toolbar.ToolbarFontStyle);
          } catch { }          
        }

        if (menubar) {
          if (reset) {
            fontName = "Segoe UI";
            fontSize = 9;
            style = FontStyle.Regular;
          }

          GUI.Controls.Menubar.MenubarFont = fontName;
          GUI.Controls.Menubar.MenubarFontSize = fontSize;
          GUI.Controls.Menubar.MenubarFontStyle = style;

          Files.SaveConfig("Fonts", "MenubarFont", GUI.Controls.Menubar.MenubarFont + "," + GUI.Controls.Menubar.MenubarFontSize.ToString() + "," + ((int)GUI.Controls.Menubar.MenubarFontStyle).ToString());

          // The menubar font is built here without a try block, unlike the status bar, switchbar,
          // toolbar and editbox.
          Options.Options.MainForm.Menubar.Font = new Font(GUI.Controls.Menubar.MenubarFont, GUI.Controls.Menubar.MenubarFontSize, GUI.Controls.Menubar.MenubarFontStyle);
        }

        if (otherMonitor) {
          if (reset) {
            fontName = "Microsoft Sans Serif";
            fontSize = 8;
            style = FontStyle.Regular;
          }

          Options.Options.MainForm.DockManager.SetOtherFont(fontName + "," + fontSize.ToString() + "," + ((int)style).ToString());
          Files.SaveConfig("Fonts", "MonitorOtherFont", DockManager.OtherFont + "," + DockManager.OtherFontSize.ToString() + "," + ((int)DockManager.OtherFontStyle).ToString());
        }

        if (treebar) {
          if (reset) {
            fontName = "Segoe UI";
            fontSize = 9;
            style = FontStyle.Regular;
          }

          Options.Options.MainForm.DockManager.Treebar.SetFont(fontName + "," + fontSize.ToString() + "," + ((int)style).ToString());
          // Unlike the monitors and the bars, the treebar and tips save the local values directly
          // instead of reading them back from the component.
          Files.SaveConfig("Fonts", "TreebarFont", fontName + "," + fontSize.ToString() + "," + ((int)style).ToString());
        }

        if (tips) {
          if (reset) {
            // A tips reset copies the WinForms default control font. Its size is truncated by the
            // int cast, so a size of 8.25 would become 8.
            fontName = System.Windows.Forms.Control.DefaultFont.Name;
            fontSize = (int)System.Windows.Forms.Control.DefaultFont.Size;
            style = System.Windows.Forms.Control.DefaultFont.Style;
          }

          TipsOptions.SetFont(fontName + "," + fontSize.ToString() + "," + ((int)style).ToString());
          Files.SaveConfig("Fonts", "TipFont", fontName + "," + fontSize.ToString() + "," + ((int)style).ToString());
        }

        if (channelList) {
          if (reset) {
            fontName = "Microsoft Sans Serif";
            fontSize = 8;
            style = FontStyle.Regular;
          }

          ChannelListForm.SetFont(fontName + "," + fontSize.ToString() + "," + ((int)style).ToString());
          Files.SaveConfig("Fonts", "ChannelListFont", ChannelListForm.ChannelListFont + "," + ChannelListForm.ChannelListFontSize.ToString() + "," + ((int)ChannelListForm.ChannelListFontStyle).ToString());
        }

        return;
      }

      // From here on only per-window parts are handled, and a window must resolve or the command
      // ends silently.
      FormWindow fwindow = null;

      if (activeWindow) {
        fwindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
      } else if (statusWindow) {
        // -s resolves the status window by the server's name. If that name is null, fwindow stays
        // null and the command ends.
        if (server.Name != null) {
          fwindow = WindowControl.GetFormWindow(server.Name);
        }
      } else {
        // Without -a or -s, a non-numeric next token is taken as a window name searched on this
        // server. '/font #chan 10 Arial' targets #chan, while '/font 10 Arial' targets the
        // selected window.
        if (ret < query.Count && !Num.IsNumeric(query[ret])) {
          fwindow = WindowControl.FindWindow(query[ret], server);
          ret++;
        } else {
          fwindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
        }
      }

      if (fwindow == null)
        return;

      // The size-then-name layout is the same as in the bar branch, and the name is every token
      // left after the size.
      if (ret < query.Count && Num.IsIntNumeric(query[ret])) {
        hasSize = true;
        fontSize = Num.ToInt(query[ret], 0);
        ret++;
      }

      if (ret < query.Count)
        fontName = string.Join(" ", query.ToArray(), ret, query.Count - ret);

      if (fwindow.WindowType == WindowType.Custom) {
        // For a custom window, giving no part flag means all three parts. -z, -d and -x are not
        // consulted on this path.
        if (!commandbox && !input && !chan) {
          commandbox = true;
          input = true;
          chan = true;
        }

        // A missing name or size falls back to the window's stored values, so '/font -a 12' on a
        // custom window keeps its font name and changes only the size.
        fontName = string.IsNullOrEmpty(fontName) ? fwindow.WindowFont : fontName;
        fontSize = !hasSize ? fwindow.WindowFontSize : fontSize;

        // A size below 1 is treated as a point value by magnitude and converted with the form's
        // vertical DPI. At 96 DPI, -9 becomes round(96 × 9 / 72) = 12. A zero stays 0, and if the
        // graphics call throws, the size is left unchanged.
        if (fontSize < 1) {
          try {
            using (var gfx = Options.Options.MainForm.CreateGraphics()) {
              fontSize = (int)Math.Round(gfx.DpiY * Math.Abs(fontSize) / 72f, MidpointRounding.AwayFromZero);
            }
          } catch { }
        }

        // The window's own font fields are stored first, then each part that exists is rebuilt
        // with the same name, size and style.
        fwindow.WindowFont = fontName;
        fwindow.WindowFontSize = fontSize;
        fwindow.WindowFontStyle = style;

        if (chan && fwindow.TextView != null) {
          fwindow.TextView.CreateFont(fontName, fontSize, style);
        }

        if (input && fwindow.Nicklist != null) {
          fwindow.Nicklist.CreateFont(fontName, fontSize, style);
        }

        if (commandbox && fwindow.Editbox != null) {
          try {
            fwindow.Editbox.Font = new Font(fontName, fontSize, style);
          } catch (Exception) { }
        }
      } else {
        // In other windows, giving no part flag means the text area only.
        if (!commandbox && !input && !chan) {
          chan = true;
        }

        // -d, or -z with a name, writes the global default for each selected part to config and to
        // the part's static fields, then calls that part's UpdateFonts. The resolved window is not
        // changed directly on this path.
        if (changedefault || (defaultFont && !string.IsNullOrEmpty(fontName))) {
          if (chan) {
            Files.SaveConfig("Messages", "Font", fontName + "," + fontSize.ToString() + "," + ((int)style).ToString());
            Messages.MessageFont = fontName;
            Messages.MessageFontSize = fontSize;
            Messages.MessageFontStyle = style;
            Messages.UpdateFonts(true);
          }
          if (input) {
            Files.SaveConfig("Nicklist", "NicklistFont", fontName + "," + fontSize.ToString() + "," + ((int)style).ToString());
            NicklistBox.NicklistFont = fontName;
            NicklistBox.NicklistFontSize = fontSize;
            NicklistBox.NicklistFontStyle = style;
            NicklistBox.UpdateFonts();
          }
          if (commandbox) {
            Files.SaveConfig("Messages", "EditboxFont", fontName + "," + fontSize.ToString() + "," + ((int)style).ToString());
            Editbox.EditboxFont = fontName;
            Editbox.EditboxFontSize = fontSize;
            Editbox.EditboxFontStyle = style;
            Editbox.UpdateFonts();
          }
        } else {
          // Otherwise only this window changes. -z without a name, or -x, turns the part's custom
          // font off and reloads the global default. Any other combination turns the custom font
          // on.
          if (chan && fwindow.TextView != null) {
            fwindow.TextView.UseCustomFont = !defaultFont && !reset;
            if (fwindow.TextView.UseCustomFont) {
              // fontName is reassigned here, so when -t and -l are both given without a name, the
              // nicklist branch below receives the text area's font name rather than its own.
              fontName = string.IsNullOrEmpty(fontName) ? fwindow.TextView.MessageFont : fontName;
              // A missing or non-positive size keeps the text area's current size here. Custom
              // windows instead convert sizes below 1 through the DPI formula.
              fontSize = !hasSize || fontSize < 1 ? fwindow.TextView.MessageFontSize : fontSize;
              fwindow.TextView.CreateFont(fontName, fontSize, style);
            } else {
              fwindow.TextView.CreateFont(Messages.MessageFont, Messages.MessageFontSize, Messages.MessageFontStyle);
            }
          }

          if (input && fwindow.Nicklist != null) {
            fwindow.Nicklist.UseCustomFont = !defaultFont && !reset;
            if (fwindow.Nicklist.UseCustomFont) {
              // The nicklist's stored custom font name and size fill in whatever was not supplied
              // or set by the text area branch above.
              fontName = string.IsNullOrEmpty(fontName) ? fwindow.Nicklist.CustomFont : fontName;
              fontSize = !hasSize || fontSize < 1 ? fwindow.Nicklist.CustomFontSize : fontSize;

              fwindow.Nicklist.CreateFont(fontName, fontSize, style);
            } else {
              fwindow.Nicklist.CreateFont(NicklistBox.NicklistFont, NicklistBox.NicklistFontSize, NicklistBox.NicklistFontStyle);
            }
          }

          if (commandbox && fwindow.Editbox != null) {
            fwindow.Editbox.UseCustomFont = !defaultFont && !reset;
            if (fwindow.Editbox.UseCustomFont) {
              // The editbox's current Font supplies any missing values, with its size truncated by
              // the int cast. A failed Font construction leaves the editbox unchanged.
              fontName = string.IsNullOrEmpty(fontName) ? fwindow.Editbox.Font.Name : fontName;
              fontSize = !hasSize || fontSize < 1 ? (int)fwindow.Editbox.Font.Size : fontSize;
              try {
                fwindow.Editbox.Font = new Font(fontName, fontSize, style);
              } catch (Exception) { }
            } else {
              try {
                fwindow.Editbox.Font = new Font(Editbox.EditboxFont, Editbox.EditboxFontSize, Editbox.EditboxFontStyle);
              } catch (Exception) { }
            }
          }
        }
      }
    }
    #endregion

    #region /ialfill
    /// <summary>
    /// Requests a WHO listing for one channel to fill the internal address list. It tracks progress
    /// through the channel's SyncWho, IalIsFilled and ShowEndSync fields and the server's WhoSent
    /// field.
    /// </summary>
    internal static void IalFill(string[] param, Server server, bool quiet, string window, Script script, int line) {
      // A server that is connecting is accepted as well as one that is connected.
      if (server == null || (!server.IsConnected && !server.IsConnecting)) {
        Scripting.Scripting.ShowScriptError(script, "/ialfill: " + Language.NotConnectedToAServer, line);
        return;
      }

      int ret = 1;

      bool force = false;

      // Only the letter f is meaningful in the flag token; it forces a fill even when the channel
      // is already marked as filled.
      if (ret < param.Length && !string.IsNullOrEmpty(param[ret]) && param[ret][0] == '-') {
        for (int i = 0; i < param[ret].Length; i++) {
          if (param[ret][i] == 'f')
            force = true;
        }
        ret++;
      }

      FormWindow fwindow;

      // An explicit channel must start with one of the server's channel prefixes and have an open
      // channel window on this server. Otherwise the current window is used.
      if (ret < param.Length) {
        string chan = ret < param.Length ? param[ret].Trim() : string.Empty;

        if (!Tools.IsChan(server.ChannelPrefix, chan)) {
          Scripting.Scripting.ShowScriptError(script, "/ialfill: " + Language.InvalidParameters, line);
          return;
        }

        fwindow = WindowControl.FindWindow(chan, server);

        if (fwindow == null || fwindow.WindowType != WindowType.Channel) {
          Scripting.Scripting.ShowScriptError(script, "/ialfill: " + "not on channel " + chan, line);
          return;
        }
      } else {
        fwindow = WindowControl.GetFormWindow(window);
      }

      // This repeats the channel-window check for the path that used the current window.
      if (fwindow == null || fwindow.WindowType != WindowType.Channel) {
        Scripting.Scripting.ShowScriptError(script, "/ialfill: " + Language.InsufficientParameters, line);
        return;
      }

      // The filled and in-progress checks apply only when the window name is a key in
      // server.Channels. A channel window missing from that table still gets a WHO sent.
      if (server.Channels.ContainsKey(fwindow.WindowName)) {
        Channel chan = server.Channels[fwindow.WindowName];

        if (!force && chan.IalIsFilled)
          return;

        if (chan.SyncWho) {
          Scripting.Scripting.ClientMessage("IAL fill " + fwindow.WindowName + " in progress", window, false, quiet);
          return;
        }

        // SyncWho marks the fill as running, so a second call reports it in progress instead of
        // sending another WHO. ShowEndSync is set to the opposite of quiet.
        chan.SyncWho = true;
        chan.ShowEndSync = !quiet;
      }
      Scripting.Scripting.ClientMessage("IAL fill " + fwindow.WindowName + " started", window, false, quiet);

      // server.WhoSent is set before the request. With WHOX support, the request names its wanted
      // reply fields through the %-format instead of using the plain WHO form.
      server.WhoSent = true;
      if (server.UseWhox) {
        server.SendRaw("WHO " + fwindow.WindowName + " %acdfhlnrstu,995", false, true);
      } else {
        server.SendRaw("WHO " + fwindow.WindowName, false, true);
      }
    }
    #endregion

    #region /ialmark
    /// <summary>
    /// Sets or clears a mark string stored under a reason key on one user, or, with -W, on every
    /// user on a channel whose nick matches a wildcard. The arguments are read in order: flags,
    /// nick, the reason when -n is given, then the mark text.
    /// </summary>
    internal static void Ialmark(string[] param, Server server, bool quiet, string window, Script script, int line) {
      // Without -n every mark is stored under this fixed reason key.
      string reason = "default";
      bool listOne = false;
      bool listAll = false;
      bool listWild = false;
      bool listAllNicks = false;

      int ret = 1;

      // -n reads a reason and -r forces removal. -w makes the reason a wildcard, but only together
      // with -n. -W makes the nick a wildcard over all users.
      if (ret < param.Length && !string.IsNullOrEmpty(param[ret]) && param[ret][0] == '-') {
        for (int i = 0; i < param[ret].Length; i++) {
          switch (param[ret][i]) {
            case 'n':
              listOne = true;
              break;
            case 'r':
              listAll = true;
              break;
            case 'w':
              listWild = true;
              break;
            case 'W':
              listAllNicks = true;
              break;
          }
        }
        ret++;
      }

      if (ret >= param.Length) {
        Scripting.Scripting.ShowScriptError(script, "/ialmark: " + Language.InsufficientParameters, line);
        return;
      }

      string nick = param[ret];
      ret++;

      // A single nick must be known and on at least one channel, or the command ends silently.
      // With -W only a server is required.
      if (listAllNicks) {
        if (server == null) {
          return;
        }
      } else {
        if (server == null || !server.Users.ContainsKey(nick) || server.Users[nick].Channels.Count == 0) {
          return;
        }
      }

      var user = listAllNicks ? null : server.Users[nick];

      if (listOne) {
        if (ret >= param.Length) {
          Scripting.Scripting.ShowScriptError(script, "/ialmark: " + Language.InsufficientParameters, line);
          return;
        }

        reason = param[ret];
        ret++;
      }

      // The remaining tokens form the mark text, trimmed of spaces, and an empty text removes the
      // mark just as -r does. '/ialmark -n bob away gone fishing' sets bob's 'away' mark to 'gone
      // fishing', while '/ialmark bob' clears bob's 'default' mark.
      string mark = string.Join(" ", param, ret, param.Length - ret).Trim(new[] {' '});

      int count = 0;

      // The nick pattern is built on every call but only consulted with -W.
      var rNick = MetaRegexExt.WildCard(nick, true);

      // The loop runs under server.Users.SyncRoot. Without -W, its body swaps in the single user
      // and breaks after the first pass, so it runs exactly once.
      lock (server.Users.SyncRoot) {
        foreach (var u in server.Users.Values) {
          var localUser = u;

          if (listAllNicks) {
            if (localUser.Channels.Count == 0 || !rNick.IsMatch(localUser.Nick))
              continue;

            // count includes every matching user on a channel, whether or not that user held the
            // reason key.
            count++;
          } else {
            localUser = user;
          }

          if (listAll || string.IsNullOrEmpty(mark)) {
            if (listOne && listWild) {
              var reasonReg = MetaRegexExt.WildCard(reason, true);
              // A copy of the keys is walked, so the Mark collection is not changed while its own
              // key collection is being enumerated.
              var keys = new string[localUser.Mark.Keys.Count];
              localUser.Mark.Keys.CopyTo(keys, 0);
              foreach (string keyword in keys) {
                if (localUser.Mark.ContainsKey(keyword) && reasonReg.IsMatch(keyword)) {
                  localUser.Mark.Remove(keyword);
                }
              }
            } else {
              // Without a wildcard reason only the exact key is removed, and a missing key is
              // ignored.
              if (localUser.Mark.ContainsKey(reason))
                localUser.Mark.Remove(reason);
            }
          } else {
            if (listOne && listWild) {
              var reasonReg = MetaRegexExt.WildCard(reason, true);
              var keys = new string[localUser.Mark.Keys.Count];
              localUser.Mark.Keys.CopyTo(keys, 0);
              foreach (string keyword in keys) {
                if (localUser.Mark.ContainsKey(keyword) && reasonReg.IsMatch(keyword)) {
                  localUser.Mark[keyword] = mark;
                }
              }
            } else {
              // An existing reason is overwritten and a new one is added, so each reason holds one
              // mark per user.
              if (!localUser.Mark.ContainsKey(reason)) {
                localUser.Mark.Add(reason, mark);
              } else
                localUser.Mark[reason] = mark;
            }
          }

          if (user != null)
            break;
        }
      }

      // With -W the reported name is the match count followed by the lowercased Language.Nicks
      // text.
      nick = listAllNicks ? count.ToString() + " " + Language.Nicks.ToLowerInvariant() : nick;

      // The reply describes a removal whenever -r was given or the mark was empty. With -W it is
      // sent even when no user matched.
      Scripting.Scripting.ClientMessage(listAll || string.IsNullOrEmpty(mark) ? string.Format(Language.Unmarked0, nick + @" '" + reason + @"'") : 
        string.Format(Language.Marked0With1, nick + " '" + reason + @"'", mark), window, false, quiet);
    }

    #endregion
  }
}
