/*
 * Routes text typed into a window and slash commands to the code that handles them. ParseOutput
 * handles plain text: it checks the window kind and the connection state, then lets PreSendMsg
 * rewrite the text and decide whether to suppress its display, and passes the result to SendMsg
 * over either a DCC chat or the window's server. ExecuteCommand lowercases the command name in
 * param[0] and switches on it, passing the same parameter array, window, server, script and line
 * number to a static handler. It returns an empty string except for the handful of cases that
 * return their handler's result. A command with no case is first checked against the sysinfo
 * triggers and otherwise sent to the connected server as a raw line without its leading slash.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.IRC.DCC;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Plugins.ApiV2.Enumerators;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Options;
using AutoUserControl = ZensaLix.IRC.Scripting.Classes.AutoUserControl;
using Dcc = ZensaLix.IRC.DCC.Dcc;
using Sysinfo = ZensaLix.Utils.Sysinfo;

namespace ZensaLix.IRC.Commands
{
    /// <summary>
    /// Holds the two entry points and no state of its own, so every call depends only on its
    /// arguments and the shared application objects it reads.
    /// </summary>
    static class OutputControl
    {
        /// <summary>
        /// Sends plain text typed in formWindow to that window's target. It returns without sending
        /// on empty text or a null window, for custom and tool windows, and after printing a client
        /// message when the chat, the server or the window cannot take the text.
        /// </summary>
        internal static void ParseOutput(string text, FormWindow formWindow)
        {
            // Nothing is shown for empty input or a missing window; the later checks read
            // formWindow's members, so this guard must stay first.
            if (string.IsNullOrEmpty(text) || formWindow == null)
                return;
            // DCC chat windows are handled before the server check because they send through the
            // chat connection, and formWindow.Server may be null for them.
            if (formWindow.WindowType == WindowType.Chat)
            {
                // Checking ContainsKey first keeps the Chats indexer from running on a missing
                // DccId; a missing chat and a disconnected chat both get the same "not active"
                // message.
                if (!Dcc.Chats.ContainsKey(formWindow.DccId) || !Dcc.Chats[formWindow.DccId].IsConnected)
                {
                    Scripting.Scripting.ClientMessage(Language.DccChatIsNotActive, formWindow.Name, false, false);
                    return;
                }
                // PreSendMsg receives the original text and writes a possibly changed version back
                // into text through the out parameter; its bool result is passed on as eatMessage
                // to control how SendMsg treats the line.
                var eatMessage = SendMessages.PreSendMsg(formWindow.Server, formWindow.WindowName, text, "/say", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out text);
                // The nick falls back to an empty string because a chat window may have no server.
                // The chat object is the last argument, which is what separates this path from the
                // server path below, where null is passed.
                SendMessages.SendMsg(text, formWindow.WindowName, formWindow.Server != null ? formWindow.Server.Nick : string.Empty, formWindow.Server, formWindow.Name, Utils.Enums.MessageType.MsgUser, false, false, true, eatMessage, Dcc.Chats[formWindow.DccId]);
                return;
            }
            // Custom and tool windows drop typed text silently, with no message to the user.
            if (formWindow.WindowType == WindowType.Custom || formWindow.WindowType == WindowType.Tool)
                return;
            // From here on a connected server is required; Status windows still pass this check,
            // so they are handled by the next one.
            if (formWindow.Server == null || !formWindow.Server.IsConnected)
            {
                Scripting.Scripting.ClientMessage(Language.NotConnectedToAServer, formWindow.Name, false, false);
                return;
            }
            // The status window has no message target, so it gets the join hint, as does any
            // window that WindowControl.IsActive does not report as active by its name.
            if (formWindow.WindowType == WindowType.Status ||
                !WindowControl.IsActive(formWindow.Name))
            {
                Scripting.Scripting.ClientMessage(Language.YouAreNotOnAChannelTryJoinChannel, formWindow.Name, false, false);
                return;
            }
            // This is the same PreSendMsg then SendMsg pair as the DCC path, but Server.Nick can
            // now be read directly because the checks above guarantee a connected server, and no
            // chat object is passed.
            var eatMessage1 = SendMessages.PreSendMsg(formWindow.Server, formWindow.WindowName, text, "/say", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out text);
            SendMessages.SendMsg(text, formWindow.WindowName, formWindow.Server.Nick, formWindow.Server, formWindow.Name, Utils.Enums.MessageType.MsgUser, false, false, true, eatMessage1, null);
        }

        /// <summary>
        /// Runs one slash command. param[0] must hold the command name with its leading slash, and
        /// the remaining elements hold its arguments. quiet, script and line are passed through so
        /// that handlers can suppress output or report errors against the calling script line. The
        /// result is empty unless the case returns its handler's value.
        /// </summary>
        internal static string ExecuteCommand(string[] param, Script script, bool quiet, string window, Server server, Channel channel, int line)
        {
            // Lowercasing here makes "/ECHO" and "/echo" reach the same case; the default branch
            // lowercases again for its own comparisons.
            switch (param[0].ToLower())
            {
                // Sreq and Creq take only the arguments, the window and the quiet flag, with no
                // server or script.
                case "/sreq":
                    Commands.Sreq(param, window, quiet);
                    return string.Empty;

                case "/creq":
                    Commands.Creq(param, window, quiet);
                    return string.Empty;

                // These names are accepted and do nothing. Listing them keeps them from reaching
                // the default branch, which would otherwise send them to the server as raw lines.
                case "/dccserver":
                case "/dqwindow":
                case "/flood":
                case "/flush":
                case "/fserve":
                case "/ghide":
                case "/gload":
                case "/gopts":
                case "/gplay":
                case "/gpoint":
                case "/gqreq":
                case "/gshow":
                case "/gsize":
                case "/gstop":
                case "/gtalk":
                case "/gunload":
                case "/ialclear":
                case "/localinfo":
                case "/pdcc":
                case "/pop":
                case "/pvoice":
                case "/qme":
                case "/qmsg":
                case "/save":
                case "/sound":
                case "/speak":
                case "/strip":
                case "/tnick":
                case "/tray":
                case "/vcadd":
                case "/vcmd":
                case "/vcrem":
                case "/winhelp":
                    //not done / supported
                    return string.Empty;

                // Only WinSearch gets the script and the line number, together with the window it
                // searches from.
                case "/winsearch":
                    Commands.WinSearch(param, window, script, line);
                    return string.Empty;

                // Prints a fixed notice instead of toggling anything; quiet is passed as the last
                // ClientMessage argument, so callers can suppress it.
                case "/ial":
                    Scripting.Scripting.ClientMessage("IAL is on (cannot be disabled)", window, false, quiet);
                    return string.Empty;

                // Ialmark and IalFill both need the server, which they get together with the
                // script context for error reporting.
                case "/ialmark":
                    Commands.Ialmark(param, server, quiet, window, script, line);
                    return string.Empty;

                case "/ialfill":
                    Commands.IalFill(param, server, quiet, window, script, line);
                    return string.Empty;

                // Calls the main form's update-check handler directly, with the form as sender and
                // empty event args, as though its event had fired.
                case "/debugupdate":
                    Options.Options.MainForm.CheckForUpdate(Options.Options.MainForm, EventArgs.Empty);
                    return string.Empty;

                // The COM commands share the ComObjects handlers; only ComList takes nothing but
                // the window, and only ComReg takes no window.
                case "/comopen":
                    ComObjects.ComOpen(param, window, quiet, script, line);
                    return string.Empty;

                case "/comclose":
                    ComObjects.ComClose(param, window, quiet, script, line);
                    return string.Empty;

                case "/comlist":
                    ComObjects.ComList(window);
                    return string.Empty;

                case "/comreg":
                    ComObjects.ComReg(param, quiet, script, line);
                    return string.Empty;

                // DLL and DDE commands go to their own classes; DdeServerCmd gets the quiet flag
                // and the window but no script.
                case "/dll":
                    Dlls.DllCmd(param, window, quiet, script, line);
                    return string.Empty;

                case "/dde":
                    Dde.DdeCmd(param, script, line);
                    return string.Empty;

                case "/ddeserver":
                    Dde.DdeServerCmd(param, quiet, window);
                    return string.Empty;

                // Font changes get the server and the window so that the handler can resolve which
                // window to change.
                case "/font":
                    Commands.Font(param, server, window, script, line);
                    return string.Empty;

                // OpenQuickConnect takes no arguments, so anything typed after /quickconnect is
                // ignored here.
                case "/quickconnect":
                    Commands.OpenQuickConnect();
                    return string.Empty;

                case "/quicksave":
                    Commands.QuickSave(param, window, quiet);
                    return string.Empty;

                // Download and ZipCmd get the script and the line number so that their errors can
                // point at the calling script line.
                case "/download":
                    Downloads.Download(param, server, window, script, line);
                    return string.Empty;

                case "/zip":
                    ZipCompression.ZipCmd(param, window, script, line);
                    return string.Empty;

                // Perform gets the server and the quiet flag but no script context.
                case "/perform":
                    Commands.Perform(param, server, window, quiet);
                    return string.Empty;

                case "/scrolltext":
                    Commands.ScrollText(param, window, server, script, line);
                    return string.Empty;

                case "/plugins":
                    Commands.Plugins(param, script, line, window, quiet);
                    return string.Empty;

                // Both names reach the same PlayCmd call, with param[0] still holding whichever
                // name was used.
                case "/playctrl":
                case "/play":
                    PlayFiles.PlayCmd(param, server, window, quiet, script, line);
                    return string.Empty;

                // Nicklist, colour and icon commands all take the server, window, quiet flag and
                // script context, in the same order.
                case "/nicklist":
                    Commands.Nicklist(param, server, window, quiet, script, line);
                    return string.Empty;

                case "/cnick":
                    NicklistColors.Cnick(param, server, window, quiet, script, line);
                    return string.Empty;

                case "/inick":
                    NicklistIcons.Inick(param, server, window, quiet, script, line);
                    return string.Empty;

                // Opens the theme manager through the main form's handler, with empty event args;
                // the arguments after /themes are not passed on.
                case "/themes":
                    Options.Options.MainForm.OpenThemeManager(Options.Options.MainForm, EventArgs.Empty);
                    return string.Empty;

                case "/scripts":
                    Commands.ScriptsCmd(param, window, quiet);
                    return string.Empty;

                // AbookCmd gets no script or line, while Uwho gets the full set, including quiet.
                case "/abook":
                    Abook.AbookCmd(param, server, window);
                    return string.Empty;

                case "/uwho":
                    Abook.Uwho(param, server, window, quiet, script, line);
                    return string.Empty;

                case "/url":
                    Commands.Url(param, window, quiet, script, line);
                    return string.Empty;

                // SetLayer and SendKeys get no window; errors can only be reported through the
                // script and the line.
                case "/setlayer":
                    Commands.SetLayer(param, server, script, line);
                    return string.Empty;

                case "/sendkeys":
                    Commands.SendKeys(param, script, line);
                    return string.Empty;

                // The /echo case rewrites the switch token when it holds both 'a' and 's', so that
                // one command can echo to two places. The param array is changed in place, so the
                // caller sees the rewritten token after return.
                case "/echo":
                    // index starts at the first argument, which may be a leading colour number
                    // rather than the switch token.
                    var index = 1;
                    if (index < param.Length)
                    {
                        var n = 0;
                        // Counts the leading digits of the first argument; the loop stops at the
                        // first non-digit character.
                        while (n < param[index].Length && char.IsDigit(param[index][n]))
                            n++;

                        // Only a token made entirely of digits is skipped: "4" moves index to 2,
                        // "4x" does not, and an empty token is also skipped because n and the
                        // length are both 0.
                        if (n >= param[index].Length)
                            index++;
                    }

                    // The 'a' and 's' tests look anywhere in the token and are case-sensitive, so
                    // "-as", "-sa" and "-bas" all match but "-AS" does not.
                    if (index < param.Length && param[index].StartsWith("-", StringComparison.Ordinal) &&
                        param[index].IndexOf('a') > -1 && param[index].IndexOf('s') > -1)
                    {
                        // Every 's' is removed, so "-as" becomes "-a" before the first echo.
                        param[index] = param[index].Replace("s", string.Empty);
                        // When server.Name matches WindowControl.SelectedWindow under
                        // Strings.Compare, one echo with the 's' removed is made and the second
                        // one is skipped.
                        if (server != null && Utils.Strings.Compare(server.Name, WindowControl.SelectedWindow, true))
                        {
                            // This is the single-echo case for the selected server window;
                            // param[index] keeps the 's'-free switch.
                            Scripting.Classes.Windows.Echo(script != null ? script.Window : window, server, param, quiet, script, line);
                        }
                        else
                        {
                            // For any other window, the first echo uses the switch with 's'
                            // removed; e.g. "/echo 4 -as hi" echoes first with "-a".
                            Scripting.Classes.Windows.Echo(script != null ? script.Window : window, server, param, quiet, script, line);
                            // Then every 'a' is turned into 's', so "-a" becomes "-s" for the
                            // second echo of the same text; a token such as "-abas" would become
                            // "-sbs".
                            param[index] = param[index].Replace("a", "s");
                            Scripting.Classes.Windows.Echo(script != null ? script.Window : window, server, param, quiet, script, line);
                        }
                    }
                    else
                    {
                        // Tokens without both letters, or commands with no switch token, are
                        // echoed once with param unchanged.
                        Scripting.Classes.Windows.Echo(script != null ? script.Window : window, server, param, quiet, script, line);
                    }
                    return string.Empty;

                // Like /echo, output targets the running script's window when there is a script,
                // otherwise the window argument.
                case "/echox":
                    Scripting.Classes.Windows.Echox(script != null ? script.Window : window, server, param, quiet, script, line);
                    return string.Empty;

                // EchoMonitor and InlineImage use the same choice of script.Window over window as
                // the echo commands.
                case "/echomonitor":
                    Custom.EchoMonitor(script != null ? script.Window : window, param, quiet, script, line);
                    return string.Empty;

                case "/inlineimage":
                    Custom.InlineImage(param, script != null ? script.Window : window, server, script, line);
                    return string.Empty;

                // Beep and Vol take only the arguments, so they produce no window-specific output.
                case "/beep":
                    Commands.Beep(param);
                    return string.Empty;

                case "/vol":
                    Sounds.Vol(param);
                    return string.Empty;

                // Background gets the window and the server so that the handler can resolve which
                // window's background to set.
                case "/background":
                    Commands.Background(param, window, server, script, line);
                    return string.Empty;

                // Titlebar gets no window; errors can only be tied to the script line.
                case "/titlebar":
                    Commands.Titlebar(param, script, line);
                    return string.Empty;

                // Flash, Fget and Fsend get no script context, so they cannot report errors
                // against a script line.
                case "/flash":
                    Commands.Flash(param, window, server);
                    return string.Empty;

                case "/fget":
                    Commands.Fget(param, window, quiet);
                    return string.Empty;

                case "/fsend":
                    Commands.Fsend(param, window, quiet);
                    return string.Empty;

                // Fullscreen takes quiet before window, unlike most handlers here.
                case "/fullscreen":
                    Commands.Fullscreen(param, quiet, window);
                    return string.Empty;

                // Queryrn gets the server, the script and the line, but no window.
                case "/queryrn":
                    Commands.Queryrn(param, server, script, line);
                    return string.Empty;

                // Each binary-variable command gets the script so it can reach that script's
                // state; Bunset is the only one without a line number.
                case "/btrunc":
                    BinaryFiles.Btrunc(param, script, line);
                    return string.Empty;

                case "/bread":
                    BinaryFiles.Bread(param, script, line);
                    return string.Empty;

                case "/breplace":
                    BinaryFiles.Breplace(param, script, line);
                    return string.Empty;

                case "/bunset":
                    BinaryFiles.Bunset(param, script);
                    return string.Empty;

                case "/bcopy":
                    BinaryFiles.Bcopy(param, script, line);
                    return string.Empty;

                case "/bset":
                    BinaryFiles.Bset(param, script, line);
                    return string.Empty;

                case "/bwrite":
                    BinaryFiles.Bwrite(param, script, line);
                    return string.Empty;

                // Alias definitions go to Remote.Alias with the full context, including quiet.
                case "/alias":
                    Remote.Alias(param, window, quiet, script, line);
                    return string.Empty;

                // Goto and Parseline get the running script, which they need to act on; Parseline
                // also gets the server and quiet.
                case "/goto":
                    Commands.Goto(param, script, line);
                    return string.Empty;

                case "/parseline":
                    Commands.Parseline(param, script, line, server, quiet);
                    return string.Empty;

                // Break and Continue receive only the script object and no arguments.
                case "/break":
                    Commands.Break(script);
                    return string.Empty;

                case "/continue":
                    Commands.Continue(script);
                    return string.Empty;

                // Topic gets the server and the window so that it can use the current channel when
                // no channel argument is given.
                case "/topic":
                    Commands.Topic(param, server, window, script, line);
                    return string.Empty;

                // Tokenize and ResetError work on the script alone; ResetIdle needs the server
                // instead.
                case "/tokenize":
                    Commands.Tokenize(param, script);
                    return string.Empty;

                case "/reseterror":
                    Commands.ResetError(script);
                    return string.Empty;

                case "/resetidle":
                    Commands.ResetIdle(param, server);
                    return string.Empty;

                // /returnex and /return, with /scid and /scon, are the only cases whose handler
                // result becomes ExecuteCommand's result; every other case returns an empty
                // string.
                case "/returnex":
                    return Commands.ReturnEx(param, script);

                case "/return":
                    return Commands.Return(param, script);

                // Halt and HaltDef take only the script object.
                case "/halt":
                    Commands.Halt(script);
                    return string.Empty;

                case "/haltdef":
                    Commands.HaltDef(script);
                    return string.Empty;

                // AjInvite takes no server, while AutoJoin and AutoConnect get the server and the
                // full script context.
                case "/ajinvite":
                    Commands.AjInvite(param, window, quiet);
                    return string.Empty;

                case "/autojoin":
                    Commands.AutoJoin(param, server, window, quiet, script, line);
                    return string.Empty;

                case "/autoconnect":
                    Commands.AutoConnect(param, server, window, quiet, script, line);
                    return string.Empty;

                // CtcpReply and LineSep get the server and the window as well as the script
                // context; LineSep takes the window before the server.
                case "/ctcpreply":
                    Commands.CtcpReply(param, server, window, quiet, script, line);
                    return string.Empty;

                case "/linesep":
                    Commands.LineSep(param, window, server, quiet, script, line);
                    return string.Empty;

                // Clipboard takes only the arguments.
                case "/clipboard":
                    Commands.Clipboard(param);
                    return string.Empty;
                    
                // ReLoad, Load, Unload and Lock share one argument list: param, window, quiet,
                // script, line.
                case "/reload":
                    Commands.ReLoad(param, window, quiet, script, line);
                    return string.Empty;

                case "/load":
                    Commands.Load(param, window, quiet, script, line);
                    return string.Empty;

                case "/unload":
                    Commands.Unload(param, window, quiet, script, line);
                    return string.Empty;

                case "/lock":
                    Commands.Lock(param, window, quiet, script, line);
                    return string.Empty;

                // Filter gets the server and the script context but no window.
                case "/filter":
                    Commands.Filter(param, server, script, line);
                    return string.Empty;

                // Describe sends through SendMessages like the other outgoing message commands,
                // with quiet placed before server.
                case "/describe":
                    SendMessages.Describe(param, window, quiet, server, script, line);
                    return string.Empty;

                // Both names call the same handler with only param, so param[0] still carries
                // whichever name was typed.
                case "/showmirc":
                case "/showadiirc":
                    Commands.ShowZensaLix(param);
                    return string.Empty;

                // Splay gets the script context for errors but no window.
                case "/splay":
                    Sounds.Splay(param, script, line);
                    return string.Empty;

                // Switchbar and Treebar take only param and quiet; Menubar and Statusbar also get
                // the script context.
                case "/switchbar":
                    Commands.Switchbar(param, quiet);
                    return string.Empty;
                    
                case "/menubar":
                    Commands.Menubar(param, quiet, script, line);
                    return string.Empty;
                    
                case "/statusbar":
                    Commands.Statusbar(param, quiet, script, line);
                    return string.Empty;
                    
                case "/treebar":
                    Commands.Treebar(param, quiet);
                    return string.Empty;

                // Invite and Identd get both the window and the server; Identd also takes quiet.
                case "/invite":
                    Commands.Invite(param, window, server, script, line);
                    return string.Empty;

                case "/identd":
                    Commands.Identd(param, window, quiet, server, script, line);
                    return string.Empty;

                // CreateDir gets only the arguments, while RemoveDir and Remove also get the
                // window and the script context.
                case "/mkdir":
                    Commands.CreateDir(param);
                    return string.Empty;

                case "/rmdir":
                    Commands.RemoveDir(param, window, script, line);
                    return string.Empty;

                case "/remove":
                    Commands.Remove(param, window, quiet, script, line);
                    return string.Empty;

                // DidTok gets no window, while Did and ShowDialog do.
                case "/didtok":
                    Dialogs.DidTok(param, script, line);
                    return string.Empty;

                case "/did":
                    Dialogs.Did(param, window, script, line);
                    return string.Empty;

                // The current channel's name is passed to ShowDialog, or an empty string when
                // channel is null, so the handler always gets a string.
                case "/dialog":
                    Dialogs.ShowDialog(param, window, script, server, channel?.Name ?? string.Empty, line);
                    return string.Empty;

                // /quote and /raw are two names for the same Raw call.
                case "/quote":
                case "/raw":
                    Commands.Raw(param, quiet, server, window, script, line);
                    return string.Empty;

                // Rawx takes the same arguments as Raw.
                case "/rawx":
                    Commands.Rawx(param, quiet, server, window, script, line);
                    return string.Empty;

                // /scid and /scon both call MultiServer.Scon and return its result; /scon passes
                // an extra true argument, which is the only difference between them.
                case "/scid":
                    return MultiServer.Scon(param, window, script, line);
                
                case "/scon":
                    return MultiServer.Scon(param, window, script, line, true);

                // The picture-window drawing commands all take param, script and line, with no
                // window or server.
                case "/drawsize":
                    PictureWindows.DrawSize(param, script, line);
                    return string.Empty;

                case "/drawrot":
                    PictureWindows.DrawRot(param, script, line);
                    return string.Empty;

                case "/drawcopy":
                    PictureWindows.DrawCopy(param, script, line);
                    return string.Empty;

                case "/drawpic":
                    PictureWindows.DrawPic(param, script, line);
                    return string.Empty;

                case "/drawreplace":
                    PictureWindows.DrawReplace(param, script, line);
                    return string.Empty;

                case "/drawsave":
                    PictureWindows.DrawSave(param, script, line);
                    return string.Empty;

                case "/drawtext":
                    PictureWindows.DrawText(param, script, line);
                    return string.Empty;

                case "/drawfill":
                    PictureWindows.DrawFill(param, script, line);
                    return string.Empty;

                case "/drawline":
                    PictureWindows.DrawLine(param, script, line);
                    return string.Empty;

                case "/drawdot":
                    PictureWindows.DrawDot(param, script, line);
                    return string.Empty;

                case "/drawscroll":
                    PictureWindows.DrawScroll(param, script, line);
                    return string.Empty;

                case "/drawrect":
                    PictureWindows.DrawRect(param, script, line);
                    return string.Empty;

                // DockPanels takes only param and quiet.
                case "/dockpanels":
                    Commands.DockPanels(param, quiet);
                    return string.Empty;

                // ToolbarCmd gets the window and the quiet flag as well as the script context.
                case "/toolbar":
                    Toolbar.ToolbarCmd(param, window, quiet, script, line);
                    return string.Empty;

                // Only param[1] is passed on, so this case needs at least one argument after the
                // command name.
                case "/runloop":
                    Sockets.RunLoop(param[1], server);
                    return string.Empty;

                // Edit takes only param; ShowMenu gets the window and the server, but no script.
                case "/edit":
                    Commands.Edit(param);
                    return string.Empty;

                case "/showmenu":
                    Commands.ShowMenu(param, window, server);
                    return string.Empty;

                // EditBox and TopicBox both receive the server and the window, though in different
                // argument orders.
                case "/editbox":
                    Other.EditBox(param, server, window, script, line);
                    return string.Empty;

                case "/topicbox":
                    Commands.TopicBox(param, server, window, quiet, script, line);
                    return string.Empty;

                // LoadBuf gets the window, while SaveBuf does not.
                case "/loadbuf":
                    FilesFolders.LoadBuf(param, server, window, script, line);
                    return string.Empty;

                case "/savebuf":
                    FilesFolders.SaveBuf(param, server, script, line);
                    return string.Empty;

                // Channels gets the server and the window together with the quiet flag.
                case "/channels":
                    Commands.Channels(param, server, window, quiet, script, line);
                    return string.Empty;
                // Write gets only the script context, so its errors are tied to the calling line.
                case "/write":
                    FilesFolders.Write(param, script, line);
                    return string.Empty;

                // /disable and /enable share EnableDisable; the bool argument is false for disable
                // and true for enable.
                case "/disable":
                    Grouping.EnableDisable(param, window, false, quiet);
                    return string.Empty;

                case "/enable":
                    Grouping.EnableDisable(param, window, true, quiet);
                    return string.Empty;

                // GroupsCmd is passed a literal true in place of the caller's quiet flag.
                case "/groups":
                    Grouping.GroupsCmd(param, window, true);
                    return string.Empty;

                // Signal and KeyboardLayout take param, window, quiet, script and line in that
                // order.
                case "/signal":
                    Commands.Signal(param, window, quiet, script, line);
                    return string.Empty;

                case "/kblayout":
                    Commands.KeyboardLayout(param, window, quiet, script, line);
                    return string.Empty;

                // The buffer line commands all call the Windows class with param, server, window,
                // script and line in that order.
                case "/aline":
                    Scripting.Classes.Windows.Aline(param, server, window, script, line);
                    return string.Empty;

                case "/iline":
                    Scripting.Classes.Windows.Iline(param, server, window, script, line);
                    return string.Empty;

                case "/sline":
                    Scripting.Classes.Windows.Sline(param, server, window, script, line);
                    return string.Empty;

                case "/rline":
                    Scripting.Classes.Windows.Rline(param, server, window, script, line);
                    return string.Empty;

                case "/dline":
                    Scripting.Classes.Windows.Dline(param, server, window, script, line);
                    return string.Empty;

                case "/cline":
                    Scripting.Classes.Windows.Cline(param, server, window, script, line);
                    return string.Empty;

                case "/oline":
                    Scripting.Classes.Windows.Oline(param, server, window, script, line);
                    return string.Empty;

                // Window gets no target window argument; RenWin gets neither a window nor a
                // server.
                case "/window":
                    Scripting.Classes.Windows.Window(param, server, script, line);
                    return string.Empty;

                case "/renwin":
                    Scripting.Classes.Windows.RenWin(param, script, line);
                    return string.Empty;

                // Close receives the caller's arguments as they stand.
                case "/close":
                    Scripting.Classes.Windows.Close(param, window, server);
                    return string.Empty;

                // Builds its own parameter array by splitting "/close -m", giving {"/close",
                // "-m"}, and ignores any arguments the caller typed.
                case "/closemsg":
                    Scripting.Classes.Windows.Close("/close -m".Split(' '), window, server);
                    return string.Empty;

                // BindIp takes only param and quiet; the socket commands below vary in whether
                // they get the server or the window.
                case "/bindip":
                    Sockets.BindIp(param, quiet);
                    return string.Empty;

                // SockUdp, SockOpen and SockListen get the server; SockWrite and SockList get the
                // window instead.
                case "/sockudp":
                    Sockets.SockUdp(param, server, script, line);
                    return string.Empty;

                case "/sockwrite":
                    Sockets.SockWrite(param, window, script, line);
                    return string.Empty;

                case "/sockopen":
                    Sockets.SockOpen(param, server, script, line);
                    return string.Empty;

                case "/sockclose":
                    Sockets.SockClose(param, script, line);
                    return string.Empty;

                case "/socklist":
                    Sockets.SockList(param, window);
                    return string.Empty;

                case "/sockpause":
                    Sockets.SockPause(param, script, line);
                    return string.Empty;

                case "/sockmark":
                    Sockets.SockMark(param, script, line);
                    return string.Empty;

                case "/sockread":
                    Sockets.SockRead(param, script, line);
                    return string.Empty;

                case "/sockrename":
                    Sockets.SockRename(param, script, line);
                    return string.Empty;

                case "/socklisten":
                    Sockets.SockListen(param, server, script, line);
                    return string.Empty;

                case "/sockaccept":
                    Sockets.SockAccept(param, script, line);
                    return string.Empty;
                
                // Highlight takes quiet before window.
                case "/highlight":
                    Commands.Highlight(param, quiet, window);
                    return string.Empty;

                // Each hash table command gets the script context for errors; only Hdel and
                // Hrename also take quiet, passed last.
                case "/hmake":
                    HashTables.Hmake(param, script, line);
                    return string.Empty;

                case "/hfree":
                    HashTables.Hfree(param, script, line);
                    return string.Empty;

                case "/hadd":
                    HashTables.Hadd(param, script, line);
                    return string.Empty;

                case "/hinc":
                    HashTables.Hinc(param, script, line);
                    return string.Empty;

                case "/hdec":
                    HashTables.Hdec(param, script, line);
                    return string.Empty;

                case "/hdel":
                    HashTables.Hdel(param, script, line, quiet);
                    return string.Empty;

                case "/hload":
                    HashTables.Hload(param, script, line);
                    return string.Empty;

                case "/hsave":
                    HashTables.Hsave(param, script, line);
                    return string.Empty;

                // Mtable goes to MultiArrays rather than HashTables, with the same argument list.
                case "/mtable":
                    MultiArrays.Mtable(param, script, line);
                    return string.Empty;

                case "/hrename":
                    HashTables.Hrename(param, script, line, quiet);
                    return string.Empty;

                // RemIni and WriteIni take only param, script and line.
                case "/remini":
                    Ini.RemIni(param, script, line);
                    return string.Empty;

                case "/writeini":
                    Ini.WriteIni(param, script, line);
                    return string.Empty;

                // UpdateNl gets only the server and the script.
                case "/updatenl":
                    Commands.UpdateNl(server, script);
                    return string.Empty;

                // /flushini is accepted and does nothing; having a case keeps it from being sent
                // to the server.
                case "/flushini":
                    return string.Empty;

                // SaveOnExit(true) runs with MonitorScripts paused, so the pause spans the whole
                // save and Resume follows it.
                case "/saveini":
                    MonitorScripts.Pause();
                    Options.Options.MainForm.SaveOnExit(true);
                    MonitorScripts.Resume();
                    return string.Empty;

                // /finger and /noop return at once, which keeps them out of the raw-send default.
                case "/finger":
                    return string.Empty;


                case "/noop":
                    return string.Empty;

                // Channel gets window before server, unlike Topic.
                case "/channel":
                    Commands.Channel(param, window, server, script, line);
                    return string.Empty;

                // Logs takes only param and the script context; Log also gets the server, the
                // window and quiet.
                case "/logs":
                    Commands.Logs(param, script, line);
                    return string.Empty;

                case "/log":
                    Commands.Log(param, server, window, quiet, script, line);
                    return string.Empty;

                // /viewlog and /logview are two names for ViewLog.
                case "/viewlog":
                case "/logview":
                    Commands.ViewLog(param, script, line);
                    return string.Empty;

                // /findtext and /search both call Search with only param.
                case "/findtext":
                case "/search":
                    Commands.Search(param);
                    return string.Empty;

                // Ebeeps takes param and quiet only.
                case "/ebeeps":
                    Commands.Ebeeps(param, quiet);
                    return string.Empty;

                // MsgBox gets the script context but no window.
                case "/msgbox":
                    Commands.MsgBox(param, script, line);
                    return string.Empty;

                // Rename, Copy, CloseFile and OpenFile take quiet and window before script and
                // line, while SeekFile and Fwrite take script and line first.
                case "/rename":
                    FileHandling.Rename(param, quiet, window, script, line);
                    return string.Empty;
                
                case "/copy":
                    FileHandling.Copy(param, quiet, window, script, line);
                    return string.Empty;

                // Flist takes only param and quiet.
                case "/flist":
                    FileHandling.Flist(param, quiet);
                    return string.Empty;

                case "/fseek":
                    FileHandling.SeekFile(param, script, line, window, quiet);
                    return string.Empty;

                case "/fclose":
                    FileHandling.CloseFile(param, quiet, window, script, line);
                    return string.Empty;

                case "/fopen":
                    FileHandling.OpenFile(param, quiet, window, script, line);
                    return string.Empty;

                case "/fwrite":
                    FileHandling.Fwrite(param, script, line, window, quiet);
                    return string.Empty;

                // FakeRaw gets the server and the script context but no window.
                case "/fakeraw":
                    Commands.FakeRaw(param, server, script, line);
                    return string.Empty;

                // Dock takes server as its first argument, before param.
                case "/dock":
                    Commands.Dock(server, param, window, quiet, script, line);
                    return string.Empty;

                // These shorthand names are rebuilt into a /dcc call: "/dccsend nick f.txt"
                // becomes "/dcc send nick f.txt" and splits into {"/dcc", "send", "nick",
                // "f.txt"}.
                case "/dccchat":
                case "/dccget":
                case "/dccreject":
                case "/dccignore":
                case "/dccnick":
                case "/dccpassive":
                case "/dccsend":
                case "/dcctrust":
                case "/dccmaxcps":
                case "/dccssend":
                case "/dccschat":
                case "/dccpacketsize":
                    // With no arguments, Join(" ", param, 1, 0) gives an empty string, so
                    // "/dccsend" alone splits into {"/dcc", "send", ""}, ending in an empty token.
                    // Arguments are also rejoined and split on single spaces.
                    Commands.Dcc(server, ("/dcc " + param[0].ToLower().Replace("/dcc", string.Empty) + " " +
                                         string.Join(" ", param, 1, param.Length - 1)).Split(' '), window, quiet, script, line);
                    return string.Empty;

                // A direct /dcc passes param unchanged to the same Dcc handler.
                case "/dcc":
                    Commands.Dcc(server, param, window, quiet, script, line);
                    return string.Empty;
                // Unotify takes no server, while NotifyCmd does.
                case "/unnotify":
                    Notify.Unotify(param, window, quiet, script, line);
                    return string.Empty;
                case "/notify":
                    Notify.NotifyCmd(param, server, window, quiet, script, line);
                    return string.Empty;


                // GcMem takes only the window and the quiet flag.
                case "/gcmem":
                    Commands.GcMem(window, quiet);
                    return string.Empty;
                // GlobalKeysCmd gets the window, quiet and the script context but no server.
                case "/globalkeys":
                    GlobalHotkeys.GlobalKeysCmd(param, window, quiet, script, line);
                    return string.Empty;
                // UnIgnore takes server before window, while Ignore takes window before server.
                case "/unignore":
                    Commands.UnIgnore(param, server, window, quiet, script, line);
                    return string.Empty;

                case "/ignore":
                    Commands.Ignore(param, window, server, quiet, script, line);
                    return string.Empty;

                // Writes the current window's scroll bar value, minimum, maximum and large change
                // to the console. It calls GetFormWindow four times and needs window to name an
                // existing form window.
                case "/scrollbar":
                    Console.WriteLine(@"value = " + WindowControl.GetFormWindow(window).TextView.ScrollBar.Value + @" - min = " + WindowControl.GetFormWindow(window).TextView.ScrollBar.Minimum + @" - max = " + WindowControl.GetFormWindow(window).TextView.ScrollBar.Maximum + @" - largechange = " + WindowControl.GetFormWindow(window).TextView.ScrollBar.LargeChange);
                    return string.Empty;

                // /setconfig and /setoption are two names for SetOption.
                case "/setconfig":
                case "/setoption":
                    Commands.SetOption(param, window, quiet, script, line);
                    return string.Empty;

                // FUpdate takes param, window and quiet only.
                case "/fupdate":
                    Commands.FUpdate(param, window, quiet);
                    return string.Empty;

                // Sums the on-disk sizes of cached image files that still exist; a missing file
                // adds nothing, but it still counts toward ImageCache.Count in the message.
                case "/imagecache":
                    var totalmem = 0L;
                    for (var i = 0; i < InlineImages.ImageCache.Count; i++)
                    {
                        var file = InlineImages.ImageCache[i].File;
                        if (System.IO.File.Exists(file))
                        {
                            totalmem += new System.IO.FileInfo(file).Length;
                        }
                    }

                    // The first figure is the cache file total. GC.GetTotalMemory(false) adds the
                    // managed heap size without waiting for a collection, e.g. "1.2 MB - 5 items,
                    // Total memory used ...".
                    Scripting.Scripting.ClientMessage(Strings.BytesToReadable(totalmem, false, true) + @" - " + InlineImages.ImageCache.Count + " items, Total memory used (including cache) " + Strings.BytesToReadable(GC.GetTotalMemory(false), false, true), window, false, false);
                    return string.Empty;

                // The whole param array, including the command name, is joined with spaces and
                // written through Tools.SDebug.
                case "/testlog":
                    Tools.SDebug(string.Join(" ", param));
                    return string.Empty;

                // Debug gets the full context, including both window and server.
                case "/debug":
                    Commands.Debug(param, window, quiet, server, script, line);
                    return string.Empty;

                // Paths takes only param and the window; Rejoin takes nothing.
                case "/paths":
                    Commands.Paths(param, window);
                    return string.Empty;

                case "/rejoin":
                    Commands.Rejoin();
                    return string.Empty;

                // /cycleall goes to Cycle with param and the server only.
                case "/cycleall":
                    Commands.Cycle(param, server);
                    return string.Empty;

                // UnSetAll takes no arguments; Set and UnSet get the window and the script
                // context.
                case "/unsetall":
                    UserVariables.UnSetAll();
                    return string.Empty;

                case "/set":
                    UserVariables.Set(param, window, script, line);
                    return string.Empty;

                // /var only prints a fixed message here, so it does nothing when run through this
                // method.
                case "/var":
                    Scripting.Scripting.ClientMessage(@"/var: cannot use here", window, false, false);
                    return string.Empty;

                case "/unset":
                    UserVariables.UnSet(param, window, script, line);
                    return string.Empty;

                // /inc and /dec share IncreaseDecrease; the bool is false for increase and true
                // for decrease.
                case "/inc":
                    UserVariables.IncreaseDecrease(param, window, false, script, line, quiet);
                    return string.Empty;

                case "/dec":
                    UserVariables.IncreaseDecrease(param, window, true, script, line, quiet);
                    return string.Empty;

                // ListVars needs only the window it prints into.
                case "/vars":
                    UserVariables.ListVars(window);
                    return string.Empty;

                // Hop, Mode and Join receive the server and the window; Join takes script before
                // window.
                case "/hop":
                    Commands.Hop(param, server, window, quiet, script, line);
                    return string.Empty;

                case "/mode":
                    Commands.Mode(param, server, window, script, line);
                    return string.Empty;

                case "/join":
                    Commands.Join(param, server, script, window, line);
                    return string.Empty;

                // Reads the horizontal DPI from a Graphics object made for the main form; the
                // using block disposes it after the message is printed.
                case "/dps":
                    using (var g = Options.Options.MainForm.CreateGraphics())
                        Scripting.Scripting.ClientMessage(@"Current DPI is " + g.DpiX, window, false, false);
                    return string.Empty;

                // /leave and /part are two names for Part.
                case "/leave":
                case "/part":
                    Commands.Part(param, server, window, script, line);
                    return string.Empty;

                // PartAll gets no script context.
                case "/partall":
                    Commands.PartAll(param, server, window);
                    return string.Empty;

                // Reconnect and Server take only param and the server.
                case "/reconnect":
                    Commands.Reconnect(param, server);
                    return string.Empty;

                case "/server":
                    Commands.Server(param, server);
                    return string.Empty;

                // Disconnect also gets the script context so that its errors can be tied to the
                // calling line.
                case "/disconnect":
                    Commands.Disconnect(param, server, script, line);
                    return string.Empty;

                case "/exit":
                    // Exit the whole application
                    Commands.Exit(param);
                    return string.Empty;

                // Aquit takes only param, while Quit gets the server, the window and the script
                // context.
                case "/aquit":
                    Commands.Aquit(param);
                    return string.Empty;

                case "/quit":
                    Commands.Quit(param, server, window, script, line);
                    return string.Empty;

                // The user access level commands differ in whether they receive the server: Guser
                // and Ruser get it, the others do not.
                case "/dlevel":
                    UserAccessLevels.Dlevel(param, window, quiet);
                    return string.Empty;

                case "/guser":
                    UserAccessLevels.Guser(param, window, quiet, server, script, line);
                    return string.Empty;

                case "/auser":
                    UserAccessLevels.Auser(param, window, quiet, script, line);
                    return string.Empty;

                case "/ruser":
                    UserAccessLevels.Ruser(param, window, quiet, server, script, line);
                    return string.Empty;

                case "/rlevel":
                    UserAccessLevels.Rlevel(param, window, quiet, script, line);
                    return string.Empty;

                case "/iuser":
                    UserAccessLevels.Iuser(param, window, quiet, script, line);
                    return string.Empty;

                // Ulist is the only one of these without the quiet flag.
                case "/ulist":
                    UserAccessLevels.Ulist(param, window, script, line);
                    return string.Empty;

                // Mdi takes only param.
                case "/mdi":
                    Commands.Mdi(param);
                    return string.Empty;

                // /action and /me both send through SendMessages.Me.
                case "/action":
                case "/me":
                    SendMessages.Me(param, server, window, quiet, script, line);
                    return string.Empty;

                // Nick gets the full context, including quiet.
                case "/nick":
                    Commands.Nick(param, server, window, quiet, script, line);
                    return string.Empty;

                // NickColumn and LineMarker take quiet last, after the script context.
                case "/nickcolumn":
                    Commands.NickColumn(param, window, server, script, line, quiet);
                    return string.Empty;

                case "/linemarker":
                    Commands.LineMarker(param, window, server, script, line, quiet);
                    return string.Empty;

                // Time gets the script context, while Timestamp does not.
                case "/time":
                    Commands.Time(param, window, server, quiet, script, line);
                    return string.Empty;

                case "/timestamp":
                    Commands.Timestamp(param, server, window, quiet);
                    return string.Empty;

                // Kick gets the window, while Kill does not.
                case "/kick":
                    Commands.Kick(param, server, window, script, line);
                    return string.Empty;

                case "/kill":
                    Commands.Kill(param, server, script, line);
                    return string.Empty;

                // Np handles the now-playing command with the full context.
                case "/np":
                    Commands.Np(param, server, window, quiet, script, line);
                    return string.Empty;

                // Calls the main form's NowPlaying object directly, with no arguments.
                case "/refreshsong":
                    Options.Options.MainForm.NowPlaying.RefreshSong();
                    return string.Empty;

                // Ctcp gets the server, while Ctcps, Events and Remote take only param, window and
                // quiet.
                case "/ctcp":
                    Commands.Ctcp(param, server, window, quiet, script, line);
                    return string.Empty;

                case "/ctcps":
                    Commands.Ctcps(param, window, quiet);
                    return string.Empty;

                case "/events":
                    Commands.Events(param, window, quiet);
                    return string.Empty;

                case "/remote":
                    Commands.Remote(param, window, quiet);
                    return string.Empty;

                // Slap sends through Commands with the full context.
                case "/slap":
                    Commands.Slap(param, server, window, quiet, script, line);
                    return string.Empty;

                // OpenServerList gets the script context, while Rawlog and OpenOptions take only
                // param.
                case "/serverlist":
                    Commands.OpenServerList(param, window, quiet, script, line);
                    return string.Empty;

                case "/rawlog":
                    Commands.Rawlog(param);
                    return string.Empty;

                // /options and /config are two names for OpenOptions.
                case "/options":
                case "/config":
                    Commands.OpenOptions(param);
                    return string.Empty;

                // /color and /colour are two names for Color.
                case "/color":
                case "/colour":
                    Commands.Color(param, script, line);
                    return string.Empty;

                // Clear gets the window, while Aclear and Amark work from param and the server
                // only.
                case "/clear":
                    Commands.Clear(param, server, window);
                    return string.Empty;

                // /clearall and /aclear are two names for Aclear.
                case "/clearall":
                case "/aclear":
                    Commands.Aclear(param, server);
                    return string.Empty;

                // /markall and /amark are two names for Amark.
                case "/markall":
                case "/amark":
                    Commands.Amark(param, server);
                    return string.Empty;

                // Ban takes server first, unlike Unban and the mode commands below, which take
                // param first.
                case "/ban":
                    Commands.Ban(server, param, window, script, line);
                    return string.Empty;

                case "/unban":
                    Commands.Unban(param, server, window, script, line);
                    return string.Empty;

                // Tab gets the server but no window.
                case "/tab":
                    Commands.Tab(param, server, script, line);
                    return string.Empty;

                // The op, halfop, sop and voice commands and their reverses share the argument
                // order param, server, window, script, line.
                case "/op":
                    Commands.Op(param, server, window, script, line);
                    return string.Empty;

                case "/deop":
                    Commands.Deop(param, server, window, script, line);
                   return string.Empty;

                case "/halfop":
                    Commands.Halfop(param, server, window, script, line);
                    return string.Empty;

                case "/dehalfop":
                    Commands.Dehalfop(param, server, window, script, line);
                    return string.Empty;

                case "/sop":
                    Commands.Sop(param, server, window, script, line);
                    return string.Empty;

                case "/desop":
                    Commands.Desop(param, server, window, script, line);
                    return string.Empty;

                case "/voice":
                    Commands.Voice(param, server, window, script, line);
                    return string.Empty;

                case "/devoice":
                    Commands.Devoice(param, server, window, script, line);
                    return string.Empty;

                // Banlist takes window before server.
                case "/banlist":
                    Commands.Banlist(param, window, server, script, line);
                    return string.Empty;

                // Mute takes quiet before window.
                case "/mute":
                    Commands.Mute(param, quiet, window);
                    return string.Empty;

                // Say, Query and Msg all go through SendMessages; Query takes quiet before window.
                case "/say":
                    SendMessages.Say(param, server, window, quiet, script, line);
                    return string.Empty;

                // /priv and /query are two names for Query.
                case "/priv":
                case "/query":
                    SendMessages.Query(param, server, quiet, window, script, line);
                    return string.Empty;

                case "/msg":
                    SendMessages.Msg(param, server, window, quiet, script, line);
                    return string.Empty;

                // Nmsg gets no server.
                case "/nmsg":
                    Commands.Nmsg(param, quiet, window, script, line);
                    return string.Empty;

                // /firewall and /proxy are two names for Proxy.
                case "/firewall":
                case "/proxy":
                    Commands.Proxy(param, quiet, server, window, script, line);
                    return string.Empty;

                // Away and Mouse get the server and the script context; Back takes no param at
                // all.
                case "/away":
                    Commands.Away(param, server, script, line);
                    return string.Empty;

                case "/mouse":
                    Commands.Mouse(param, server, script, line);
                    return string.Empty;

                case "/back":
                    Commands.Back(server, script, line);
                    return string.Empty;

                // Notice sends through SendMessages, while the op and voice variants below go
                // through Commands.
                case "/notice":
                    SendMessages.Notice(param, server, window, quiet, script, line);
                    return string.Empty;

                case "/onotice":
                    Commands.Onotice(param, server, window, quiet, script, line);
                    return string.Empty;

                case "/omsg":
                    Commands.Omsg(param, server, window, quiet, script, line);
                    return string.Empty;

                case "/vnotice":
                    Commands.Vnotice(param, server, window, quiet, script, line);
                    return string.Empty;

                case "/vmsg":
                    Commands.Vmsg(param, server, window, quiet, script, line);
                    return string.Empty;

                // Amsg and Ame get the full context.
                case "/amsg":
                    Commands.Amsg(param, server, window, quiet, script, line);
                    return string.Empty;

                case "/ame":
                    Commands.Ame(param, server, window, quiet, script, line);
                    return string.Empty;

                // AllNick takes only param and the script context.
                case "/allnick":
                    Commands.AllNick(param, script, line);
                    return string.Empty;

                // Anick, Mnick, Fullname, Usernick and Emailaddr take the same argument order,
                // with window and quiet before server.
                case "/anick":
                    Commands.Anick(param, window, quiet, server, script, line);
                    return string.Empty;

                case "/mnick":
                    Commands.Mnick(param, window, quiet, server, script, line);
                    return string.Empty;

                // /realname and /fullname are two names for Fullname.
                case "/realname":
                case "/fullname":
                    Commands.Fullname(param, window, quiet, server, script, line);
                    return string.Empty;

                case "/usernick":
                    Commands.Usernick(param, window, quiet, server, script, line);
                    return string.Empty;

                case "/emailaddr":
                    Commands.Emailaddr(param, window, quiet, server, script, line);
                    return string.Empty;
                
                // /betaup and /update share Update; true selects the beta path for /betaup.
                case "/betaup":
                    Commands.Update(true);
                    return string.Empty;

                case "/update":
                    Commands.Update(false);
                    return string.Empty;

                // These media controls call the main form's NowPlaying object with no arguments,
                // so anything typed after the command is ignored.
                case "/wnext":
                    Options.Options.MainForm.NowPlaying.Next();
                    return string.Empty;

                case "/wprev":
                    Options.Options.MainForm.NowPlaying.Prev();
                    return string.Empty;

                case "/wstop":
                    Options.Options.MainForm.NowPlaying.Stop();
                    return string.Empty;

                case "/wplay":
                    Options.Options.MainForm.NowPlaying.Play();
                    return string.Empty;

                case "/wpause":
                    Options.Options.MainForm.NowPlaying.Pause();
                    return string.Empty;

                case "/wup":
                    Options.Options.MainForm.NowPlaying.VolUp();
                    return string.Empty;

                case "/wdown":
                    Options.Options.MainForm.NowPlaying.VolDown();
                    return string.Empty;

                case "/wseekf":
                    Options.Options.MainForm.NowPlaying.Forward();
                    return string.Empty;

                case "/wseekr":
                    Options.Options.MainForm.NowPlaying.Backward();
                    return string.Empty;

                // Wsearch gets the window and quiet, while Wjump and Wselect take only the script
                // context.
                case "/wsearch":
                    Commands.Wsearch(param, window, quiet, script, line);
                    return string.Empty;

                case "/wjump":
                    Commands.Wjump(param, script, line);
                    return string.Empty;

                case "/wselect":
                    Commands.Wselect(param, script, line);
                    return string.Empty;

                // /resolve and /dns are two names for DnsUtils.Lookup.
                case "/resolve":
                case "/dns":
                    DnsUtils.Lookup(param, window, server, quiet, script, line);
                    return string.Empty;

                // Run takes only param and the script context.
                case "/run":
                    Commands.Run(param, script, line);
                    return string.Empty;

                // Lag and Advertise take no param, so their arguments are ignored.
                case "/lag":
                    Commands.Lag(server, window, quiet, script, line);
                    return string.Empty;

                case "/advertise":
                    Commands.Advertise(server, window, quiet, script, line);
                    return string.Empty;

                // Builds the array {"/exit", "-r"} so that /restart runs the same Exit path as
                // typing "/exit -r", ignoring its own arguments.
                case "/restart":
                    Commands.Exit(new[] { "/exit", "-r" });
                    return string.Empty;

                // Sleep gets the window and the script context.
                case "/sleep":
                    Commands.Sleep(param, window, script, line);
                    return string.Empty;

                // /pgoogle and /google both call Google, with param[0] holding the name used.
                case "/pgoogle":
                case "/google":
                    Commands.Google(param, window, quiet, script, line);
                    return string.Empty;

                // List gets the server and the script context but no window.
                case "/list":
                    Commands.List(param, server, script, line);
                    return string.Empty;

                // Help takes only param.
                case "/help":
                    Commands.Help(param);
                    return string.Empty;

                // Hotlink gets the server and the window.
                case "/hotlink":
                    Commands.Hotlink(param, server, window, script, line);
                    return string.Empty;

                // /charset and /encoding are two names for Encoding.
                case "/charset":
                case "/encoding":
                    Commands.Encoding(param, server, window, quiet, script, line);
                    return string.Empty;

                // Txt2Bin and Bin2Txt share the full argument list.
                case "/txt2bin":
                    Commands.Txt2Bin(param, server, window, quiet, script, line);
                    return string.Empty;

                case "/bin2txt":
                    Commands.Bin2Txt(param, server, window, quiet, script, line);
                    return string.Empty;

                // Tip takes the script context, while Tips takes quiet and window.
                case "/tip":
                    Commands.Tip(param, script, line);
                    return string.Empty;

                case "/tips":
                    Commands.Tips(param, quiet, window);
                    return string.Empty;

                // NextUnread takes only param.
                case "/nextunread":
                    Commands.NextUnread(param);
                    return string.Empty;

                // Icon gets both the server and the window.
                case "/icon":
                    Commands.Icon(param, server, window, script, line);
                    return string.Empty;

                // Everything after the command is joined with spaces and trimmed; "/passphrase"
                // alone stores an empty string, because Join over zero elements yields "".
                case "/passphrase":
                    ServerOptions.CertitifcatePassword = string.Join(" ", param, 1, param.Length - 1).Trim();
                    return string.Empty;

                // The auto-op, protect and auto-voice commands pass quiet last, after the script
                // context.
                case "/aop":
                    AutoUserControl.AopCmd(param, server, window, script, line, quiet);
                    return string.Empty;

                case "/protect":
                    AutoUserControl.ProtectCmd(param, server, window, script, line, quiet);
                    return string.Empty;

                case "/avoice":
                    AutoUserControl.AvoiceCmd(param, server, window, script, line, quiet);
                    return string.Empty;

                // Pause takes only param and the script context.
                case "/pause":
                    Commands.Pause(param, script, line);
                    return string.Empty;
                
                // Reached for any name without its own case: timers, then sysinfo triggers, then a
                // raw send to the server.
                default:
                    // Any command that begins with "/timer" goes to AddTimer with the full param,
                    // so "/timer1" and "/timerx" are both handled here; the test ignores case.
                    if (param[0].StartsWith("/timer", StringComparison.OrdinalIgnoreCase))
                    {
                        ScriptTimers.AddTimer(param, quiet, window, script, line);
                        return string.Empty;
                    }

                    // command holds the lowercased name used for the trigger comparisons below.
                    var command = param[0].ToLower();
                    var isTrigger = false;
                    // Triggers are only checked when window resolves to a form window; otherwise
                    // isTrigger stays false and the command falls through to the raw send.
                    var triggerWindow = WindowControl.GetFormWindow(window);
                    if (triggerWindow != null)
                    {
                        // The loop does not stop at a match, so every key equal to command under
                        // Strings.Compare is processed.
                        foreach (var trigger in Options.Options.SysinfoTriggers.Keys)
                        {
                            // Keys whose name differs from the typed command are skipped.
                            if (!Utils.Strings.Compare(trigger, command, true))
                            {
                                continue;
                            }

                            // The /bw trigger needs Sysinfo.NetworkAdaptor to be set to something
                            // other than an empty string or Language.Disable; otherwise a script
                            // error is shown and the command ends without sending anything.
                            if (Utils.Strings.Compare(trigger, "/bw", true) && (string.IsNullOrEmpty(Sysinfo.NetworkAdaptor) || Utils.Strings.Compare(Sysinfo.NetworkAdaptor, Language.Disable, true)))
                            {
                                Scripting.Scripting.ShowScriptError(script, @"/bw: You have not chosen a network adaptor", line);
                                return string.Empty;
                            }

                            // A matched trigger counts as handled even in a window that is not
                            // private, channel or chat; such a window gets no message and nothing
                            // is sent to the server.
                            isTrigger = true;
                            // Only conversation windows run the trigger, since the generated line
                            // sends to $target.
                            if (triggerWindow.WindowType == WindowType.Private || triggerWindow.WindowType == WindowType.Channel || triggerWindow.WindowType == WindowType.Chat)
                            {
                                // A one-off CoreScript named after the trigger is given the single
                                // line "/msg $target <text>", where each "|" becomes " $+
                                // $chr(124) $+ ". For example "CPU x | RAM y" parses as "/msg
                                // $target CPU x  $+ $chr(124) $+  RAM y", so the pipe character
                                // reaches the output through $chr rather than as a literal | in
                                // the parsed line.
                                var coreScript = new CoreScript(trigger);
                                Parser.Parse(coreScript, string.Format("/msg $target {0}", Options.Options.SysinfoTriggers[trigger].Replace("|", " $+ $chr(124) $+ ")), 0, false);
                                // OnEvent runs the new script with the current channel, server and
                                // window, passes param in several argument positions, and gives it
                                // fresh empty case-insensitive dictionaries and empty lists, so
                                // this run starts with no entries in any of them.
                                Scripting.Scripting.OnEvent(new Script(coreScript), string.Empty, 0L, string.Empty, null, channel, server, window,
                                    param, new string[0], param, new string[0], new string[0], param,
                                    new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
                                    new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                    new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                    new List<string>(), new List<Scripting.Scripting.Calias>(), new List<ModesStruct>(),
                                    null, null, false, true, string.Empty, false, string.Empty);
                            }
                        }
                    }

                    // A matched trigger ends here, so it is never also sent to the server.
                    if (isTrigger)
                        return string.Empty;

                    // All tokens are joined and the first character, the slash, is dropped:
                    // {"/whois", "nick"} gives "whois nick". This needs param[0] to be non-empty
                    // so that Substring(1) has a character to skip.
                    var sendLine = string.Join(" ", param, 0, param.Length).Substring(1).Trim();
                    // Without a connected server, the error is tied to the script line when a
                    // script is running, and is shown in the window otherwise.
                    if (server == null || !server.IsConnected)
                    {
                        if (script == null)
                            Scripting.Scripting.ShowScriptError(param[0] + @": " + Language.NotConnectedToAServer, window);
                        else
                            Scripting.Scripting.ShowScriptError(script, param[0] + @": " + Language.NotConnectedToAServer, line);
                        return string.Empty;
                    }

                    // Any unknown command with a connected server is sent as-is to the server as a
                    // raw line.
                    server.SendRaw(sendLine, true, true);
                    return string.Empty;
            }
        }
    }
}
