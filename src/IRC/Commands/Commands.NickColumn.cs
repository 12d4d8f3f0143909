/*
 * Handles three commands. Two adjust how a chat window's text view lays out nick columns, and one
 * disconnects a server. NickColumn parses an optional leading flag token, then either flips the
 * global nick-column setting (saved to config and announced), or applies a width reset or a width
 * value to one validated window. Disconnect closes a server connection through the main form's
 * IrcCore, falling back to the configured quit message when no reason is given.
 */
using System;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.IRC.Scripting.Classes;

namespace ZensaLix.IRC.Commands {
    internal static partial class Commands {

        internal static void NickColumn(string[] param, string window, Server server, Script script, int line, bool quiet) {
            var p = Strings.SplitQuotes(string.Join(" ", param), false);
            var skipWindow = false;
            var widthOnly = false;
            var i = 1;
            // Flags come in a single token starting with '-', whose letters are scanned one by
            // one. 'r' resets the column width and 'w' sets it from a number. Other letters are
            // ignored, and the token is consumed either way.
            if (i < p.Count && !string.IsNullOrEmpty(p[i]) && p[i][0] == '-') {
                for (var j = 0; j < p[1].Length; j++) {
                    switch (p[1][j]) {
                        case 'r':
                            skipWindow = true;
                            break;
                        case 'w':
                            widthOnly = true;
                            break;
                    }
                }
                i++;
            }

            // on and off change only the global Messages.UseNickColumn and persist it, returning
            // before any window is looked up. So "/nickcolumn -r on" never resets a width.
            if (i < p.Count && Strings.Compare(p[i], "on", true)) {
                Messages.UseNickColumn = true;
                Files.SaveConfig("Messages", "UseNickColumn", Messages.UseNickColumn.ToString());
                Scripting.Scripting.ClientMessage(string.Format(Language.NickcolumnIs0, Messages.UseNickColumn ? Language.On.ToLower() : Language.Off.ToLower()), window, false, quiet);
                return;
            }

            if (i < p.Count && Strings.Compare(p[i], "off", true)) {
                Messages.UseNickColumn = false;
                Files.SaveConfig("Messages", "UseNickColumn", Messages.UseNickColumn.ToString());
                Scripting.Scripting.ClientMessage(string.Format(Language.NickcolumnIs0, Messages.UseNickColumn ? Language.On.ToLower() : Language.Off.ToLower()), window, false, quiet);
                return;
            }

            var fw = WindowControl.GetFormWindow(window);
            // A non-numeric token is taken as a window name, searched on this server. A numeric
            // one stays in place to serve as the width. An unknown name leaves fw null and leads
            // to the invalid-window error.
            if (i < p.Count && !Num.IsIntNumeric(p[i])) {
                fw = WindowControl.FindWindow(p[i], server);
                i++;
            }

            // Only Status, Channel, Private and Chat windows with a text view have a nick column
            // to change.
            if (fw == null || fw.TextView == null || (fw.WindowType != Utils.Enums.WindowType.Status && fw.WindowType != Utils.Enums.WindowType.Channel && fw.WindowType != Utils.Enums.WindowType.Private && fw.WindowType != Utils.Enums.WindowType.Chat)) {
                Scripting.Scripting.ShowScriptError(script, "/nickcolumn: " + Language.InvalidWindow, line);
                return;
            }

            // -r takes precedence over -w. When neither flag is given, the command only validates
            // the window and changes nothing.
            if (skipWindow) {
                fw.TextView.ResetColumnWidth();
                return;
            }

            if (widthOnly) {
                if (i >= p.Count || !Num.IsIntNumeric(p[i])) {
                    Scripting.Scripting.ShowScriptError(script, "/nickcolumn: " + Language.InvalidParameters, line);
                    return;
                }
                // With "-w 150", i points at "150" after the flag, so the width becomes 150. A
                // missing or non-numeric value is reported as invalid parameters.
                var columnWidth = Num.ToInt(p[i], 200);
                fw.TextView.SetColumnWidth(columnWidth);
            }
        }

        internal static void Disconnect(string[] param, Server server, Script script, int line) {
            if (server == null) return;

            // The reason is everything after the command word. If it is empty, the server's
            // configured quit message is used instead.
            var reason = string.Join(" ", param, 1, param.Length - 1);
            if (string.IsNullOrEmpty(reason)) reason = Options.Options.GetQuitMessage(server);

            // Connection is checked by server name through IrcCore rather than through
            // server.IsConnected as in the other commands. That same name is passed to Disconnect.
            if (!Options.Options.MainForm.IrcCore.IsConnected(server.Name)) {
                Scripting.Scripting.ShowScriptError(script, "/disconnect: " + Language.NotConnectedToAServer, line);
                return;
            }
            Options.Options.MainForm.IrcCore.Disconnect(server.Name, true, reason);
        }
    }
}
