/*
 * Resolves built-in script identifiers such as $nick, $chan or $1- to their text values for the
 * scripting engine. Replace is the single entry point. It first looks in the running script's own
 * variable table, then hands numbered tokens to ParseNumericVariables, then maps every other
 * lowercased name through one large switch onto client, server, window, media-player and system
 * state, and reports through its out flag whether the name was known. ParseInput handles the $?
 * prompt family by evaluating its prompt text and showing an input popup, and GetButtonState
 * builds the mouse and modifier bit mask. Boolean answers come back as the script literals "$true"
 * and "$false".
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Identd;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.MediaPlayers;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Sysinfo = ZensaLix.Utils.Sysinfo;

namespace ZensaLix.IRC.Scripting {
    /// <summary>
    /// All members are static, so anything computed or cached here through shared fields is visible
    /// to every running script; LeftWindow is the only state this class keeps between calls.
    /// </summary>
    internal static class Identifiers {
        /// <summary>
        /// Window reported by $leftwin, $leftwinwid and $leftwincid. While it is null those
        /// identifiers return an empty string, and $leftwincid also needs its Server to be set.
        /// </summary>
        internal static FormWindow LeftWindow = null;

        /// <summary>
        /// Builds the $mouse.key bit mask from live key states: 1 left button, 2 Ctrl, 4 Shift, 8
        /// Alt, 16 right button, 32 middle button, 64 and 128 the two extra buttons, 256 AltGr.
        /// GetKeyState marks a key as down by setting the high bit of its result, which makes the
        /// short negative, hence each '&lt; 0' test. For example, holding the left button with
        /// Shift gives 1 | 4 = 5, returned as "5".
        /// </summary>
        internal static string GetButtonState() {
            int state = 0;

            if (NativeMethods.GetKeyState((int)Keys.LButton) < 0)
                state |= 1;
            // Left, right and generic key codes are all tested, so either physical key sets the
            // same bit.
            if (NativeMethods.GetKeyState((int)Keys.LControlKey) < 0 ||
                NativeMethods.GetKeyState((int)Keys.RControlKey) < 0 ||
                NativeMethods.GetKeyState((int)Keys.Control) < 0)
                state |= 2;
            if (NativeMethods.GetKeyState((int)Keys.LShiftKey) < 0 ||
                NativeMethods.GetKeyState((int)Keys.RShiftKey) < 0 ||
                NativeMethods.GetKeyState((int)Keys.Shift) < 0)
                state |= 4;
            // Both the Alt modifier value and the Menu key code are tested; either one being down
            // sets bit 8.
            if (NativeMethods.GetKeyState((int)Keys.Alt) < 0 ||
                NativeMethods.GetKeyState((int)Keys.Menu) < 0)
                state |= 8;

            if (NativeMethods.GetKeyState((int)Keys.RButton) < 0)
                state |= 16;
            if (NativeMethods.GetKeyState((int)Keys.MButton) < 0)
                state |= 32;

            // Extra buttons on the mouse
            if (NativeMethods.GetKeyState((int)Keys.XButton1) < 0)
                state |= 64;
            if (NativeMethods.GetKeyState((int)Keys.XButton2) < 0)
                state |= 128;

            // AltGr is read through a helper rather than GetKeyState and is ORed in independently
            // of the Ctrl and Alt bits above.
            if (Tools.IsAltGrPressed) state |= 256;

            // The mask is returned in decimal, e.g. "0" when nothing is held.
            return state.ToString();
        }


        /// <summary>
        /// Resolves one identifier name in code for script at source line line. found is false only
        /// when the default branch recognises nothing; every other path sets it to true.
        /// channelprefix makes numbered tokens and $? input get a leading '#' when they are not
        /// already channel names, and chatprefix makes $nick come back with a leading '='. The
        /// lookup order matters: script variables shadow the built-in names below, so an event that
        /// stores $nick in its variable table overrides the computed one.
        /// </summary>
        internal static string Replace(Script script, string code, int line, bool channelprefix, bool chatprefix, out bool found) {
            // An exact key match in the script's variable table wins over everything else. With
            // chatprefix set, a stored $nick value such as "bob" is returned as "=bob".
            if (script.Variables.ContainsKey(code)) {
                found = true;
                return (chatprefix && Strings.Compare(code, "$nick", true)) ? "=" + script.Variables[code] : script.Variables[code];
            }
            // A digit straight after the first character marks a numbered token such as $1, $2- or
            // $0. These are parsed from the script's message tokens rather than looked up by name.
            if (code.Length > 1 && char.IsDigit(code[1])) {
                found = true;
                return ParseNumericVariables(code, script, channelprefix);
            }

            // Set before the switch so that only the default branch has to clear it.
            found = true;

            // Matching is case-insensitive because the name is lowercased, so $ME and $me resolve
            // alike.
            switch (code.ToLower()) {
                // $mouse.lb always reports $false here.
                case "$mouse.lb":
                    return "$false";
                // The first read of $mouse.x in a script is cached into its variables, so later
                // reads within the same script return the same coordinate even if the pointer
                // moves. In a DIALOG event the dialog form is used as the reference, otherwise the
                // script's window. The value is relative to that form's client area and is empty
                // when the pointer lies outside it or no form is found.
                case "$mouse.x":
                    if (script.Variables.ContainsKey("$mouse.x")) return script.Variables["$mouse.x"];
                    Form mxForm;
                    if (Strings.Compare(script.EventCode, "DIALOG", true) &&
                        script.Variables.ContainsValue("$dname") &&
                        Classes.Dialogs.DialogForms.ContainsKey(script.Variables["$dname"])) {
                        mxForm = Classes.Dialogs.DialogForms[script.Variables["$dname"]];
                    } else {
                        mxForm = WindowControl.GetFormWindow(script.Window);
                    }
                    if (mxForm != null) {
                        var point = mxForm.PointToClient(Control.MousePosition);
                        var rectangle = mxForm.ClientRectangle;
                        // Only a point inside the client rectangle is cached; outside it nothing
                        // is stored, and the next read measures again.
                        if (rectangle.Contains(point)) {
                            script.Variables.Add("$mouse.x", point.X.ToString());
                            return point.X.ToString();
                        }
                    }
                    return string.Empty;
                // Same steps as $mouse.x, on the Y axis and with its own cache key.
                case "$mouse.y":
                    if (script.Variables.ContainsKey("$mouse.y")) return script.Variables["$mouse.y"];
                    Form myForm;
                    if (Strings.Compare(script.EventCode, "DIALOG", true) &&
                        script.Variables.ContainsValue("$dname") &&
                        Classes.Dialogs.DialogForms.ContainsKey(script.Variables["$dname"])) {
                        myForm = Classes.Dialogs.DialogForms[script.Variables["$dname"]];
                    } else {
                        myForm = WindowControl.GetFormWindow(script.Window);
                    }
                    if (myForm != null) {
                        var point = myForm.PointToClient(Control.MousePosition);
                        var rectangle = myForm.ClientRectangle;
                        if (rectangle.Contains(point)) {
                            script.Variables.Add("$mouse.y", point.Y.ToString());
                            return point.Y.ToString();
                        }
                    }
                    return string.Empty;
                // Position relative to the main form rather than the script's window, cached on
                // first read. Unlike $mouse.x it is returned even when the pointer lies outside
                // the form, so it can be negative.
                case "$mouse.mx":
                    if (!script.Variables.ContainsKey("$mouse.mx"))
                        script.Variables.Add("$mouse.mx", Options.Options.MainForm.PointToClient(new Point(Control.MousePosition.X, Control.MousePosition.Y)).X.ToString());
                    return script.Variables["$mouse.mx"];
                case "$mouse.my":
                    if (!script.Variables.ContainsKey("$mouse.my"))
                        script.Variables.Add("$mouse.my", Options.Options.MainForm.PointToClient(new Point(Control.MousePosition.X, Control.MousePosition.Y)).Y.ToString());
                    return script.Variables["$mouse.my"];
                // Desktop screen coordinates of the cursor, cached per script in the same way.
                case "$mouse.dx":
                    if (!script.Variables.ContainsKey("$mouse.dx"))
                        script.Variables.Add("$mouse.dx", Cursor.Position.X.ToString());
                    return script.Variables["$mouse.dx"];
                case "$mouse.dy":
                    if (!script.Variables.ContainsKey("$mouse.dy"))
                        script.Variables.Add("$mouse.dy", Cursor.Position.Y.ToString());
                    return script.Variables["$mouse.dy"];

                // Not cached: each read samples the live button and key state.
                case "$mouse.key":
                    return GetButtonState();

                // The status window is reported by the fixed name "Status Window" instead of its
                // window name, a rule shared by $target, $active, $lactive and $mouse.win below.
                case "$leftwin":
                    if (LeftWindow == null) return string.Empty;
                    return LeftWindow.WindowType != WindowType.Status ? LeftWindow.WindowName : "Status Window";
                case "$leftwinwid":
                    if (LeftWindow == null) return string.Empty;
                    return LeftWindow.WindowId.ToString();
                case "$leftwincid":
                    if (LeftWindow == null || LeftWindow.Server == null) return string.Empty;
                    // The server name has every character with code 1 removed before it is
                    // returned.
                    return LeftWindow.Server.Name.Replace(((char)0x1).ToString(), string.Empty);
                //
                case "$lquitmsg":
                    // Empty when the script runs without a server.
                    if (script.Server == null) return string.Empty;
                    return script.Server.LastQuitMessage;

                case "$eventparms":
                    // The token arrays are joined back with single spaces, so runs of spaces in
                    // the original text are not kept; a null array yields an empty string.
                    return (script.ParmMessagex == null) ? string.Empty : string.Join(" ", script.ParmMessagex);
                case "$msgx":
                case "$parms":
                    return (script.Messagex == null) ? string.Empty : string.Join(" ", script.Messagex);
                case "$pnick":
                    // Window of the first queued entry in this server's play-file queue, or empty
                    // when the server has no queue or the queue is empty.
                    return !PlayFiles.PlayFileServers.ContainsKey(script.Server) ||
                           PlayFiles.PlayFileServers[script.Server].PlayFilesList.Count <= 0
                        ? string.Empty
                        : PlayFiles.PlayFileServers[script.Server].PlayFilesList[0].Window;
                //
                case "$msgtags":
                    return string.Empty;
                case "$url":
                    return Urls.Url();
                //
                case "$msgstamp":
                    return "0";
                case "$filtered":
                    return "0";
                case "$inwho":
                    // Needs both a channel and its Inwho flag; without a channel the answer is
                    // $false.
                    return script.Channel != null && script.Channel.Inwho ? "$true" : "$false";
                case "$insong":
                case "$inmp3":
                    // Each player family is queried through its own named sound channel: one name
                    // serves $insong and $inmp3, a second $inmidi and a third $inwave, so the
                    // three report independently.
                    return Sounds.IsPlaying("adiircplayer") ? "$true" : "$false";
                case "$inmp3.fname":
                case "$insong.fname":
                    return Sounds.Filename("adiircplayer");
                case "$inmp3.length":
                case "$insong.length":
                    return Sounds.Length("adiircplayer");
                case "$inmp3.pos":
                case "$insong.pos":
                    return Sounds.Position("adiircplayer");
                case "$inmp3.pause":
                case "$insong.pause":
                    return Sounds.IsPaused("adiircplayer") ? "$true" : "$false";
                case "$inmidi":
                    return Sounds.IsPlaying("adiircplayer2") ? "$true" : "$false";
                case "$inmidi.fname":
                    return Sounds.Filename("adiircplayer2");
                case "$inmidi.length":
                    return Sounds.Length("adiircplayer2");
                case "$inmidi.pos":
                    return Sounds.Position("adiircplayer2");
                case "$inmidi.pause":
                    return Sounds.IsPaused("adiircplayer2") ? "$true" : "$false";
                case "$inwave":
                    return Sounds.IsPlaying("adiircplayer3") ? "$true" : "$false";
                case "$inwave.fname":
                    return Sounds.Filename("adiircplayer3");
                case "$inwave.length":
                    return Sounds.Length("adiircplayer3");
                //
                case "$inwave.pos":
                    return Sounds.Position("adiircplayer3");
                case "$inwave.pause":
                    return Sounds.IsPaused("adiircplayer3") ? "$true" : "$false";
                case "$dbuw":
                    // GetDialogBaseUnits packs the horizontal base unit in the low word and the
                    // vertical one in the high word. $dbuw takes the low word and divides by 4; a
                    // result of 0x00100008 gives 8 / 4 = 2.
                    int dbuX = NativeMethods.GetDialogBaseUnits() & 0xFFFF;
                    return (dbuX / 4).ToString();
                case "$dbuh":
                    // The high word is reached by dividing by 0x10000 and is then divided by 8;
                    // for 0x00100008 that is 16 / 8 = 2.
                    int dbuY = NativeMethods.GetDialogBaseUnits() / 0x10000 / 8;
                    return dbuY.ToString();
                case "$email":
                case "$emailaddr":
                    // Built from the ident nick and a fixed domain part, not from any configured
                    // address.
                    return Identd.Identd.IdentNick + "@users.example";
                case "$debug":
                    // A debug target starting with '@' is returned as it stands; any other name is
                    // passed through Files.FindPath to get a path. Empty without a server or debug
                    // target.
                    return (script.Server != null && script.Server.Debug != null) ? ((!script.Server.Debug.Name.StartsWith("@")) ? Files.FindPath(script.Server.Debug.Name) : script.Server.Debug.Name) : string.Empty;
                case "$exiting":
                    // Restart is checked before closing, so a restart reports "2" even if closing
                    // is also set; otherwise "1" while closing and "0" when neither holds.
                    return MainForm.IsRestarting ? "2" : MainForm.IsClosing ? "1" : "0";
                case "$inlineimage":
                    return InlineImages.UseInlineImages ? "$true" : "$false";
                case "$updating":
                    return MainForm.IsUpdating ? "$true" : "$false";
                case "$starting":
                    return "0";
                case "$ebeeps":
                    return SoundOptions.UseSounds ? "$true" : "$false";
                case "$tips":
                    return TipsOptions.UseTips ? "$true" : "$false";
                case "$cid":
                    return script.Server == null ? string.Empty : script.Server.ConnectionId;
                case "$readn":
                    return FilesFolders.Readn;
                case "$flinen":
                    return CustomWindows.Flinen;

                case "$regerrstr":
                    // Last error text kept by the regex helper, shared by all scripts.
                    return Utils.RegexExt.MetaRegexExt.LastError;

                case "$error":
                    return script.ErrorMsg;
                case "$sockerr":
                    return script.Socket == null ? string.Empty : script.Socket.SockErrMsg;
                case "$sockname":
                    return script.Socket == null ? string.Empty : script.Socket.Name;
                case "$sockbr":
                    // Byte count of the socket's last transfer, or "0" when the script has no
                    // socket.
                    return script.Socket == null ? "0" : script.Socket.LastBytes.ToString();
                //
                case "$isid":
                    return script.Isid ? "$true" : "$false";
                case "$prop":
                    return script.Prop;
                case "$show":
                    return "$true";
                //
                case "$ignore":
                    return Options.Options.UseIgnore ? "$true" : "$false";
                case "$inick":
                    return NicklistIcons.ShowNicklistIcons ? "$true" : "$false";
                case "$ddename":
                    return Dde.DdeName;
                case "$version":
                    return "4.5";
                case "$darkmode":
                    return ThemeColors.DarkModeEnabled ? "$true" : "$false";
                case "$muted":
                    return SoundOptions.MuteSound ? "$true" : "$false";

                case "$dotnet":
                    // Version string of the common language runtime the process is running on.
                    return System.Runtime.InteropServices.RuntimeEnvironment.GetSystemVersion();
                case "$serverip":
                    return (script.Server == null || script.Server.HostIp == null) ? string.Empty : script.Server.HostIp.ToString();
                case "$result":
                    // Scripting.ReturnString is shared static state, so the value is whatever was
                    // last stored there by any script.
                    return Scripting.ReturnString;
                case "$pcre":
                    // $true only when PCRE use is enabled, the required runtime is installed and
                    // the engine tested as working; any one of the three being false gives $false.
                    return Utils.RegexExt.MetaRegexExt.UsePcre && Utils.RegexExt.MetaRegexExt.VcInstalled && Utils.RegexExt.MetaRegexExt.PcreWorking ? "$true" : "$false";
                case "$prefix":
                    // Without a server, a fixed default prefix set is returned instead of the one
                    // the server advertised; $chanmodes, $chantypes and $nickmode below fall back
                    // the same way.
                    return script.Server == null ? "@%+" : script.Server.UserPrefix;
                case "$compact":
                    return "0";
                case "$comchar":
                    return "/";
                case "$modespl":
                    // Defaults to "5" without a server.
                    return script.Server == null ? "5" : script.Server.ModesLength.ToString();
                case "$inpaste":
                    return "$false";
                case "$highlight":
                    return Highlights.UseHighlight ? "$true" : "$false";
                case "$lf":
                    return "\n";
                case "$cr":
                    return "\r";
                case "$remote":
                    // Bit mask of the enabled remote sections: 1 CTCP, 2 events, 4 raw. All three
                    // enabled gives 1 + 2 + 4 = 7.
                    int remote = 0;
                    if (Scripting.Ctcp) remote += 1;
                    if (Scripting.Events) remote += 2;
                    if (Scripting.Raw) remote += 4;
                    return remote.ToString();
                case "$cmdline":
                    // GetCommandLineArgs includes the program path as its first element, so the
                    // path appears first in the joined line.
                    return string.Join(" ", Environment.GetCommandLineArgs(), 0, Environment.GetCommandLineArgs().Length);
                case "$sslready":
                    return "$true";
                case "$nickcolumn":
                    return Messages.UseNickColumn ? "$true" : "$false";
                case "$menubar":
                    return Options.Options.MainForm.Menubar.Visible ? "$true" : "$false";
                case "$toolbar":
                    return Options.Options.MainForm.Toolbar.Visible ? "$true" : "$false";
                case "$switchbar":
                    return Options.Options.MainForm.Switchbar.Visible ? "$true" : "$false";
                case "$treebar":
                    // The treebar counts as visible only when its monitor has a parent control and
                    // that parent is visible.
                    return Options.Options.MainForm.DockManager.TreebarMonitor.Parent != null && Options.Options.MainForm.DockManager.TreebarMonitor.Parent.Visible ? "$true" : "$false";
                case "$statusbar":
                    return Options.Options.MainForm.Statusbar.Visible ? "$true" : "$false";
                case "$dockpanels":
                    return Options.Options.MainForm.DockManager.IsVisible ? "$true" : "$false";
                case "$ssl":
                    // $true requires a server that uses SSL or TLS and is also connecting or
                    // connected; an idle server configured for SSL gives $false.
                    return script.Server == null || !(script.Server.IsUsingSsl || script.Server.IsUsingTls) || !(script.Server.IsConnecting || script.Server.IsConnected) ? "$false" : "$true";
                case "$sslcertvalid":
                    return script.Server == null || !script.Server.ValidRemoteCert ? "$false" : "$true";
                case "$sslcertremotesha1":
                    // SHA-1 thumbprint of the server's certificate in lowercase hex. Any failure
                    // while reading it is swallowed and yields an empty string.
                    if (script.Server != null && script.Server.SslConnected && script.Server.X509Certificate != null) {
                        try {
                            return script.Server.X509Certificate.GetCertHashString().ToLowerInvariant();
                        } catch {}
                    }
                    return string.Empty;
                case "$sslcertremotesha256":

                    if (script.Server != null && script.Server.SslConnected && script.Server.X509Certificate != null) {
                        try {
                            // The certificate is wrapped as X509Certificate2 so its raw DER bytes
                            // can be hashed with SHA-256. The hex from BitConverter has its dashes
                            // removed and is lowercased, so "AB-CD" becomes "abcd".
                            var x509 = new System.Security.Cryptography.X509Certificates.X509Certificate2(script.Server.X509Certificate);
                            using (var sha256 = new System.Security.Cryptography.SHA256Managed()) {
                                return BitConverter.ToString(sha256.ComputeHash(x509.GetRawCertData())).Replace("-", string.Empty).ToLowerInvariant();
                            }
                        } catch {}
                    }
                    return string.Empty;
                case "$sslcertsha1":
                    // Get from custom server settings if available.
                    string certSha1File = script.Server != null && script.Server.CustomCert ? script.Server.ClientCertificate : ServerOptions.Certificate;
                    // The client certificate file and its password both come from the server's own
                    // settings when it has CustomCert, otherwise from the global server options,
                    // so the two always come from the same source. A missing or unset file yields
                    // an empty string, and load failures such as a wrong password are swallowed
                    // the same way.
                    if(!string.IsNullOrEmpty(certSha1File) && System.IO.File.Exists(certSha1File)) {
                        string certSha1Password = script.Server != null && script.Server.CustomCert ? script.Server.ClientCertificatePassword : ServerOptions.CertitifcatePassword;
                        try {
                            return new System.Security.Cryptography.X509Certificates.X509Certificate2(certSha1File, certSha1Password).GetCertHashString().ToLowerInvariant();
                        } catch {}
                    }
                    
                    return string.Empty;
                case "$sslcertsha256":
                    // Get from custom server settings if available.
                    string certSha256File = script.Server != null && script.Server.CustomCert ? script.Server.ClientCertificate : ServerOptions.Certificate;
                    // Same file and password choice as $sslcertsha1, but the raw certificate bytes
                    // are hashed with SHA-256 as in $sslcertremotesha256.
                    if(!string.IsNullOrEmpty(certSha256File) && System.IO.File.Exists(certSha256File)) {
                        string certSha256Password = script.Server != null && script.Server.CustomCert ? script.Server.ClientCertificatePassword : ServerOptions.CertitifcatePassword;
                        try {
                            var x509 = new System.Security.Cryptography.X509Certificates.X509Certificate2(certSha256File, certSha256Password);
                            using (var sha256 = new System.Security.Cryptography.SHA256Managed()) {
                                return BitConverter.ToString(sha256.ComputeHash(x509.GetRawCertData())).Replace("-", string.Empty).ToLowerInvariant();
                            }
                        } catch {}
                    }
                    return string.Empty;
                case "$chanmodes":
                    return (script.Server == null ) ? "bIe,k,l" : script.Server.ChannelModes;
                case "$chantypes":
                    return (script.Server == null ) ? "#&" : script.Server.ChannelPrefix;
                case "$nickmode":
                    return (script.Server == null ) ? "ohv" : script.Server.UserPrefixChars;
                case "$snicks":
                    return NickAddress.SNicks(script);
                case "$notify":
                    return Utils.Notify.Enable ? "$true" : "$false";
                case "$cb":
                    return ClipBoard.Get(new List<string> { "-1" }, null);
                case "$awaymsg":
                    return (script.Server == null || (!script.Server.Away)) ? string.Empty : script.Server.AwayMessage;
                case "$awaytime":
                    // Whole seconds since the away time, truncated by the int cast; "0" when not
                    // away or without a server.
                    return (script.Server == null || (!script.Server.Away)) ? "0" : (((int)(DateTime.Now - script.Server.AwayTime).TotalSeconds).ToString());
                case "$away":
                    return (script.Server == null || (!script.Server.Away)) ? "$false" : "$true";
                case "$mnick":
                    return (script.Server == null ) ? string.Empty : script.Server.PrefNick;
                case "$anick":
                    return (script.Server == null ) ? string.Empty : script.Server.PrefNick2;
                case "$adiircini":
                case "$mircini":
                    // Both identifier spellings map to the same file in the configuration
                    // directory.
                    return Files.Combine(Program.ConfDir, "config.ini");
                case "$adiircexe":
                case "$mircexe":
                    // The running executable's path is preferred. If reading it fails or gives an
                    // empty value, a fixed file name inside the run directory is returned instead.
                    try {
                        string prog = System.Windows.Forms.Application.ExecutablePath;
                        if (!string.IsNullOrEmpty(prog)) return prog;
                    } catch { }
                    return Files.Combine(MainForm.RunDir, "AdiIRC.exe");
                case "$adiircdir":
                case "$mircdir":
                    // Directory identifiers end with a trailing separator so scripts can append a
                    // file name directly.
                    return Files.TrailingSlash(Program.ConfDir);
                case "$adiircpid":
                case "$mircpid":
                    return System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
                case "$logdir":
                    return Files.TrailingSlash(Logging.LogFolder);
                case "$getdir":
                    return Files.TrailingSlash(Options.Dcc.DccPath);
                case "$timezone":
                    // Reports the local offset in seconds with its sign inverted, so a zone two
                    // hours ahead of UTC gives 7200 negated, "-7200". A zero offset is returned as
                    // "0" directly.
                    return DateTimeOffset.Now.Offset.TotalSeconds.Equals(0) ? "0" : (-(DateTimeOffset.Now.Offset.TotalSeconds)).ToString();
                case "$onlinetotal":
                case "$online":
                    // Seconds since the stored OnlineTime, truncated to whole seconds.
                    return ((int)(DateTime.UtcNow - Options.Options.OnlineTime).TotalSeconds).ToString();
                case "$onlineserver":
                    // While connected this is the time since ConnectedAt. After a disconnect it
                    // stays at the length of the last session, DisconnectedAt minus ConnectedAt.
                    return script.Server != null ? ((int)(script.Server.IsConnected ? (DateTime.UtcNow - script.Server.ConnectedAt).TotalSeconds : (script.Server.DisconnectedAt - script.Server.ConnectedAt).TotalSeconds)).ToString() : "0";
                case "$ltimer":
                    return ScriptTimers.LastTimer;
                case "$logstampfmt":
                    return Logging.LogTimeFormat;
                case "$logstamp":
                    // Trailing whitespace left by the formatter is trimmed; $timestamp does the
                    // same.
                    return Date.FormatTime(true, Logging.LogTimeFormat, DateTime.Now).TrimEnd();
                case "$timestampfmt":
                    // Turns the message timestamp format into the plain form scripts expect by
                    // dropping '%' and mapping 'i' to 'n', so "[%HH:%ii]" becomes "[HH:nn]".
                    return Messages.TimeFormat.Replace("%", string.Empty).Replace('i', 'n');
                case "$timestamp":
                    return Date.FormatTime(true, Messages.TimeFormat, DateTime.Now).TrimEnd();
                case "$prefixuser":
                    return Messages.PrefixUser;
                case "$prefixemote":
                    return Messages.PrefixEmote;
                case "$prefixsys":
                    return Messages.PrefixSys;
                case "$prefixctcp":
                    return Messages.PrefixCtcp;
                case "$osidle":
                    // Idle time comes from GetLastInputInfo, whose dwTime is the tick count of the
                    // last input. cbSize must be set to the struct size before the call.
                    int idleTime = 0;
                    NativeMethods.LASTINPUTINFO lastInputInfo = new NativeMethods.LASTINPUTINFO();
                    lastInputInfo.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(lastInputInfo);
                    lastInputInfo.dwTime = 0;

                    int envTicks = Environment.TickCount;

                    if (NativeMethods.GetLastInputInfo(ref lastInputInfo)) {
                        int lastInputTick = (int)lastInputInfo.dwTime;

                        // Both values are millisecond tick counts, so the difference is the idle
                        // time; for example 500000 - 470000 = 30000 ms.
                        idleTime = envTicks - lastInputTick;
                    }

                    // Converted to whole seconds, so 30000 ms gives "30". A zero or negative
                    // difference, or a failed call, gives "0".
                    return ((idleTime > 0) ? (idleTime / 1000) : 0).ToString();
                case "$idle":
                    // Seconds since the server's IdleTime, or "0" without a server.
                    return (script.Server == null ) ? "0" : ((int)(DateTime.UtcNow - script.Server.IdleTime).TotalSeconds).ToString();
                case "$globalidle":
                    return ((int)(DateTime.UtcNow - Away.Away.GlobalIdleTime).TotalSeconds).ToString();
                case "$ticks":
                    // Milliseconds elapsed since Sysinfo.UptimeDate, cast to long so large values
                    // fit.
                    return ((long)(DateTime.Now - Sysinfo.UptimeDate).TotalMilliseconds).ToString();
                case "$ticksqpc":
                case "$hticks":
                    // Converts the high-resolution counter to milliseconds by dividing by ticks
                    // per millisecond; with a frequency of 10,000,000 the divisor is 10,000.
                    return (System.Diagnostics.Stopwatch.GetTimestamp() / (System.Diagnostics.Stopwatch.Frequency / 1000)).ToString();
                case "$matchkey":
                    return string.Empty;
                case "$maxlenm":
                    return "2048";
                case "$maxlenl":
                    return "10240";
                case "$maxlens":
                    return "512";
                case "$scriptline":
                    // Reports "0" when the innermost alias call came from the edit box and the
                    // script has no file path, since such code has no source line; otherwise the
                    // line number passed in.
                    return script.Calias != null && script.Calias.Count > 0 && script.Calias[script.Calias.Count - 1].FromEditbox && string.IsNullOrEmpty(script.FullPath) ? "0" : line.ToString();
                case "$script":
                    return script.FullPath;
                case "$scripts":
                    return Scripting.DisableScripts ? "$false" : "$true";
                case "$rawmsgx":
                    return (script.RawMessagex == null) ? string.Empty : string.Join(" ", script.RawMessagex);
                case "$rawbytes":
                    return string.Join(" ", script.RawBytes, 0, script.RawBytes.Length);
                case "$rawmsg":
                    return string.Join(" ", script.RawMessage, 0, script.RawMessage.Length);
                case "$numeric":
                    // For RAW events the second raw token is the numeric, so ":server 001 me
                    // :Welcome" yields "001". Other events, or fewer than two tokens, give an
                    // empty string.
                    return Strings.Compare(script.EventCode, "RAW", true) && script.RawMessage.Length > 1 ? script.RawMessage[1] : string.Empty;
                case "$portable":
                    // Portable mode is detected by the run directory and the configuration
                    // directory being the same path, compared case-insensitively.
                    return Strings.Compare(MainForm.RunDir, Program.ConfDir, true) ? "$true" : "$false";
                case "$fullscreen":
                    return Sysinfo.IsFullscreen() ? "1" : "0";
                case "$snotify":
                    // The notify panel's grid is read only while the panel is visible. The nick in
                    // the first cell of the first selected row is returned; otherwise the result
                    // is an empty string.
                    if (Options.Options.MainForm.DockManager.NotifyMonitor.Visible) {
                        NotifyDataGrid dg = (NotifyDataGrid)Options.Options.MainForm.DockManager.NotifyMonitor.Controls[0];
                        if (dg != null) {
                            if (dg.SelectedRows.Count > 0) {
                                return dg.SelectedRows[0].Cells[0].Text;
                            }
                        }
                    }
                    return string.Empty;
                case "$tempfn":
                    // Picks a random file name with a fixed prefix and the .tm_ extension inside
                    // the configuration directory, drawing again while a file or directory of that
                    // name already exists. Only the name is returned; nothing is created.
                    string newTmpFile = Path.Combine(Program.ConfDir, "adiirc" + TextNumbers.Randgen.Next(1, int.MaxValue).ToString() + ".tm_");
                    while (File.Exists(newTmpFile) || Directory.Exists(newTmpFile)) {
                        newTmpFile = Path.Combine(Program.ConfDir, "adiirc" + TextNumbers.Randgen.Next(1, 999999).ToString() + ".tm_");
                    }
                    return newTmpFile;
                
                case "$cd":
                case "$newnick":
                case "$v1":
                case "$v2":
                case "$ifmatch":
                case "$ifmatch2":
                case "$null":
                case "$ctimer":
                case "$menu":
                case "$menutype":
                case "$hotline":
                case "$hotlinepos":
                case "$banmask":
                case "$halted":
                case "$hnick":
                case "$vnick":
                case "$knick":
                case "$onick":
                case "$admnick":
                case "$iaddress":
                case "$naddress":
                case "$raddress":
                case "$dname":
                case "$devent":
                case "$did":
                case "$signal":
                case "$opnick":
                case "$modefirst":
                case "$modelast":
                case "$sslversion":
                case "$ssldll":
                case "$ssllibdll":
                case "$sfstate":
                case "$keyval":
                case "$keychar":
                case "$keyrpt":
                    // These names are recognised, so found stays true, but they always resolve to
                    // an empty string here.
                    return string.Empty;
                case "$auto":
                case "$aop":
                    return ZensaLix.Options.AutoUserControl.UseAutoOpUsers ? "$true" : "$false";
                case "$vop":
                    return ZensaLix.Options.AutoUserControl.UseAutoVoiceUsers ? "$true" : "$false";
                case "$protect":
                    return ZensaLix.Options.AutoUserControl.UseAutoProtectUsers ? "$true" : "$false";
                case "$menucontext":
                    return "window"; // it's either window or editbox -- this is always window by default.
                case "$ctrlenter":
                    return "$false";
                case "$stripped":
                case "$findfilen":
                case "$finddirn":
                    return "0";
                case "$cmdbox":
                    return script.CmdBox ? "$true" : "$false";
                case "$fromeditbox":
                    return script.FromEditbox ? "$true" : "$false";
                // Script literals resolve to themselves so they survive evaluation unchanged.
                case "$false":
                    return "$false";
                case "$true":
                    return "$true";
                case "$ok":
                    return "$ok";
                case "$yes":
                    return "$yes";
                case "$no":
                    return "$no";
                case "$cancel":
                    return "$cancel";
                case "$timeout":
                    return "$timeout";
                case "$locked":
                    return Options.Options.MainForm.Locked ? "$true" : "$false";
                case "$ial":
                    return "$true";
                default:
                    // Only names not listed in any case reach this branch. "$+" forms resolve to
                    // an empty string.
                    if (code.StartsWith("$+")) {
                        return string.Empty;
                    }
                    if (code.StartsWith("$?")) {
                        // $? prompts are handled by ParseInput, which may show an input dialog.
                        return ParseInput(code, script, line, channelprefix);
                    }
                    // A directory name immediately followed by more text, such as
                    // "$mircdirscripts\a.ini", has the identifier replaced by the directory with
                    // its trailing separator, giving a full path. The exact names alone were
                    // already matched above.
                    if (code.StartsWith("$mircdir", StringComparison.OrdinalIgnoreCase)) {
                        return code.Replace("$mircdir", Files.TrailingSlash(Program.ConfDir));
                    }
                    if (code.StartsWith("$adiircdir", StringComparison.OrdinalIgnoreCase)) {
                        return code.Replace("$adiircdir", Files.TrailingSlash(Program.ConfDir));
                    }
                    if (code.StartsWith("$logdir", StringComparison.OrdinalIgnoreCase)) {
                        return code.Replace("$logdir", Files.TrailingSlash(Logging.LogFolder));
                    }
                    if (code.StartsWith("$scriptdir", StringComparison.OrdinalIgnoreCase)) {
                        return code.Replace("$scriptdir", Files.TrailingSlash(Files.FindPath(script.Dir)));
                    }
                    if (code.StartsWith("$mp3dir", StringComparison.OrdinalIgnoreCase)) {
                        return code.Replace("$mp3dir", Files.TrailingSlash(SoundOptions.Folders["Mp3"]));
                    }
                    if (code.StartsWith("$mididir", StringComparison.OrdinalIgnoreCase)) {
                        return code.Replace("$mididir", Files.TrailingSlash(SoundOptions.Folders["Midi"]));
                    }
                    if (code.StartsWith("$wavedir", StringComparison.OrdinalIgnoreCase)) {
                        return code.Replace("$wavedir", Files.TrailingSlash(SoundOptions.Folders["Wave"]));
                    }
                    // Any name starting with $ferr or $feof returns the shared file-handling
                    // status.
                    if (code.StartsWith("$ferr", StringComparison.OrdinalIgnoreCase)) {
                        return FileHandling.Ferr;
                    }
                    if (code.StartsWith("$feof", StringComparison.OrdinalIgnoreCase)) {
                        return FileHandling.Feof;
                    }
                    // Nothing matched, so found is cleared and the caller can treat the name as
                    // unknown.
                    found = false;
                    return string.Empty;
                // Cases after default are still reached normally; the position of labels in a
                // switch does not affect which one matches.
                case "$calias":
                    return script.Alias;
                case "$event":
                    // The event code is returned lowercased.
                    return script.EventCode.ToLower();
                case "$eventid":
                    return script.EventId.ToString();
                                
                case "$realname":
                case "$fullname":
                    return (script.Server == null) ? string.Empty : script.Server.RealName;                
                case "$nick":
                    // In a NICK event the nick is taken from the raw source prefix rather than
                    // script.User: ":old!id@host" is cut at '!' and stripped of its leading ':' to
                    // give "old".
                    string currentNick = string.Empty;

                    if (Strings.Compare(script.EventCode, "NICK", true)) {
                        if (script.RawMessage != null && script.RawMessage.Length > 0) {
                            if (script.RawMessage[0].IndexOf('!') > -1) {
                                currentNick = script.RawMessage[0].Substring(0, script.RawMessage[0].IndexOf('!'));
                            }
                            else {
                                currentNick = script.RawMessage[0];
                            }
                            currentNick = currentNick.TrimStart(':');
                        }
                    } 
                    else {
                        currentNick = (script.User != null) ? script.User.Nick : string.Empty;
                    }

                    // With chatprefix and no nick found, the literal "=$nick" is returned so the
                    // identifier stays in the text; otherwise "=" is prepended to the nick.
                    if (chatprefix && string.IsNullOrEmpty(currentNick)) {
                        return "=" + "$nick";
                    }
                    return chatprefix ? "=" + currentNick : currentNick;

                case "$chan":
                    return (script.Channel == null) ? string.Empty : script.Channel.Name;
                case "$me":
                    return (script.Server == null) ? string.Empty : script.Server.Nick;
                case "$username":
                    return (script.Server == null) ? string.Empty : script.Server.UserNick;
                case "$network":
                    return (script.Server == null) ? string.Empty : script.Server.NetworkFromServer;
                case "$ident":
                    return (script.User == null) ? string.Empty : script.User.Ident;
                case "$wildsite":
                    // A wildcard mask of the form "*!*@host" built from the user's host.
                    return (script.User == null) ? string.Empty : "*!*@" + script.User.Host;
                case "$site":
                    return (script.User == null) ? string.Empty : script.User.Host;
                case "$ip":
                    // The per-server external IP is used only once that server has fetched it;
                    // until then the system-wide value is returned. $host follows the same rule.
                    return (script.Server == null || !script.Server.ExipFetched) ? Sysinfo.ExternalIp : script.Server.ExternalIp;
                case "$host":
                    return (script.Server == null || !script.Server.ExipFetched) ? Sysinfo.ExternalHost : script.Server.ExternalHost;

                case "$usermode":
                    // Always starts with '+', so with no server the result is just "+".
                    return "+" + ((script.Server == null) ? string.Empty : script.Server.SortedUserModes);

                case "$server":
                    // Empty when the server is neither connected nor connecting, even though a
                    // server object exists.
                    return (script.Server == null || (!script.Server.IsConnected && !script.Server.IsConnecting)) ? string.Empty : script.Server.HostFromServ;
                case "$servertarget":
                    return (script.Server == null) ? string.Empty : script.Server.HostTarget;
                case "$port":
                    // Defaults to "6667" when no server is attached.
                    return (script.Server == null) ? "6667" : script.Server.PortPrefix;
                case "$appactive":
                    return Options.Options.MainForm.AppActive ? "$true" : "$false";
                case "$rgbcolors":
                    return ColorOptions.UseRgbColors ? "$true" : "$false";
                case "$appstate":
                    // Checked in order: fullscreen, then hidden (reported as "tray" when
                    // minimise-to-tray is on, else "hidden"), then the window state name in
                    // lowercase, such as "maximized".
                    if (Options.Options.MainForm.FullScreen) return "full";
                    else if (!Options.Options.MainForm.Visible) {
                        if (TrayIconOptions.MinimizeToTray) return "tray";
                        else return "hidden";
                    } else return Options.Options.MainForm.WindowState.ToString().ToLower();

                case "$wid":
                    FormWindow fScript = WindowControl.GetFormWindow(script.Window);
                    return (fScript == null) ? string.Empty : fScript.WindowId.ToString();
                case "$activewid":
                    FormWindow fActive = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                    return (fActive == null) ? string.Empty : fActive.WindowId.ToString();
                case "$activeform":
                    // Reports only a form that is neither a chat window nor the main form, such as
                    // an open dialog; otherwise the result is empty.
                    return (Form.ActiveForm != null && !(Form.ActiveForm is FormWindow) && Form.ActiveForm != Options.Options.MainForm) ? Form.ActiveForm.Name : string.Empty;
                case "$activecid":
                    FormWindow ftmpActive = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                    // Uses the selected window's server when it has one and falls back to the
                    // script's server; character code 1 is stripped from the name in both cases.
                    return (ftmpActive != null && ftmpActive.Server != null) ? ftmpActive.Server.Name.Replace(((char)0x1).ToString(), string.Empty) : (script.Server == null) ? string.Empty : script.Server.Name.Replace(((char)0x1).ToString(), string.Empty);
                case "$address":
                    // Gives "ident@host" when both are known, just "host" when the ident is empty,
                    // and nothing when there is no user or no host.
                    return (script.User == null || string.IsNullOrEmpty(script.User.Host)) ? string.Empty : string.IsNullOrEmpty(script.User.Ident) ? script.User.Host : script.User.Ident + "@" + script.User.Host;
                case "$maddress":
                case "$fulladdress":
                    return (script.User == null) ? string.Empty : script.User.Mask;
                case "$fupdate":
                    return Messages.RefreshTime.ToString();
                case "$pi":
                    return "3.14159265358979323846";
                    
                case "$ulevel":
                    return string.Empty;
                case "$dlevel":
                    return UserAccessLevels.DefaultLevel.ToString();
                case "$clevel":
                    return string.Empty;
                case "$asctime":
                    // $asctime and $fulldate share the same format and give identical output.
                    return Date.FixTime("%ddd %mmm %dd %HH:%ii:%ss %yyyy", DateTime.Now);
                case "$date":
                    // $date is day/month/year and $adate month/day/year, both with two-digit day
                    // and month.
                    return (DateTime.Now.Day.ToString("00") + "/" + DateTime.Now.Month.ToString("00") + "/" + DateTime.Now.Year);
                case "$adate":
                    return (DateTime.Now.Month.ToString("00") + "/" + DateTime.Now.Day.ToString("00") + "/" + DateTime.Now.Year);
                case "$day":
                    return DateTime.Now.DayOfWeek.ToString();
                case "$ctime":
                    // Seconds since the Unix epoch, computed from UTC.
                    return ((long)Date.DateToUnixTime(DateTime.UtcNow)).ToString();
                case "$ctimems":
                    DateTime epoch = new DateTime(1970, 1, 1);
                    double timestampms = (DateTime.UtcNow - epoch).TotalMilliseconds;
                    // The milliseconds value is a double. Splitting on both '.' and ',' drops the
                    // fraction whichever decimal separator the current culture uses.
                    return timestampms.ToString().Split('.', ',')[0];
                case "$gmt":
                    // With an offset of one hour ahead of UTC, the result is the current Unix time
                    // minus 3600.
                    TimeZone localTimeZone = TimeZone.CurrentTimeZone;
                    // Subtract the current offset from GMT, including daylight savings.
                    return ((long)Date.DateToUnixTime(DateTime.UtcNow) - localTimeZone.GetUtcOffset(DateTime.Now).TotalSeconds).ToString();
                case "$fulldate":
                    return Date.FixTime("%ddd %mmm %dd %HH:%ii:%ss %yyyy", DateTime.Now);
                case "$daylight":
                    return TimeData.GetDayLight().ToString();
                case "$target":
                    FormWindow fTarget = WindowControl.GetFormWindow(script.Window);
                    return (fTarget == null) ? string.Empty : (fTarget.WindowType == WindowType.Status) ? "Status Window" : fTarget.WindowName;
                case "$mouse.win":
                    // Finds the control under the cursor, then its containing form. Only chat
                    // windows report a name, so the pointer over any other control or outside the
                    // application gives an empty string.
                    IntPtr handle = NativeMethods.WindowFromPoint(Cursor.Position);
                    if (handle != IntPtr.Zero) {
                        Control ctrl = Control.FromHandle(handle);
                        if (ctrl != null) {
                            FormWindow tmp = ctrl.FindForm() as FormWindow;
                            if (tmp != null) return (tmp.WindowType == WindowType.Status) ? "Status Window" : tmp.WindowName;
                        }
                    }
                    return string.Empty;
                case "$window":
                case "$active":
                    FormWindow fActiveWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                    return (fActiveWindow == null) ? string.Empty : (fActiveWindow.WindowType == WindowType.Status) ? "Status Window" : fActiveWindow.WindowName;
                case "$lactive":
                    return (Options.Options.LastFormWindow == null) ? string.Empty : (Options.Options.LastFormWindow.WindowType != WindowType.Status) ? Options.Options.LastFormWindow.WindowName : "Status Window";
                case "$lactivewid":
                    return (Options.Options.LastFormWindow == null) ? string.Empty : Options.Options.LastFormWindow.WindowId.ToString();
                case "$lactivecid":
                    return (Options.Options.LastFormWindow == null || Options.Options.LastFormWindow.Server == null) ? string.Empty : Options.Options.LastFormWindow.Server.Name.Replace(((char)0x1).ToString(), string.Empty);
                case "$!":
                    return Options.Options.MainForm.PopupString;
                case "$uptime":
                    // Rounded seconds since ConnectedAt; "0" when disconnected or without a
                    // server.
                    return (script.Server == null || !script.Server.IsConnected) ? "0" : Math.Round((DateTime.UtcNow.Subtract(script.Server.ConnectedAt).TotalSeconds)).ToString();
                case "$status":
                    // Starts at "disconnected" and is upgraded: either connecting flag gives
                    // "connecting", a connection not yet registered gives "loggingon", and a
                    // registered one gives "connected".
                    string status = "disconnected";
                    if (script.Server == null) {
                        return status;
                    }

                    if (script.Server.IsConnecting || script.Server.IsConnecting2) status = "connecting";
                    else if (script.Server.IsConnected) {
                        status = (!script.Server.IsRegistered) ? "loggingon" : "connected";
                    }
                    return status;
                case "$time":
                    return (DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00"));
                case "$crlf":
                    return Environment.NewLine;
                case "$comerr":
                    return ComObjects.ComError.ToString();
                case "$dccport" :
                    return "59";
                case "$sreq":
                    // Ignore takes priority over auto-start, and when neither is set the answer is
                    // "ask". $creq follows the same order for chat requests.
                    return Options.Dcc.IgnoreDccSend ? "ignore" : Options.Dcc.AutoStartDccAll ? "auto" : "ask";
                case "$creq" :
                    return Options.Dcc.IgnoreDccChat ? "ignore" : Options.Dcc.AutoStartDccChat ? "auto" : "ask";
                case "$passivedcc":
                    return Options.Dcc.UsePassiveDcc ? "$true" : "$false";
                case "$dccignore":
                    return Options.Dcc.EnableDccIgnore ? "$true" : "$false";
                case "$quitmessage":
                    return Options.Options.GetQuitMessage(script.Server);
                case "$titlebar":
                    return WindowOptions.TitlebarText;
                case "$randomcolors":
                    // Bit mask: 1 when random nick colours apply to messages, 2 when they apply to
                    // the nick list; 0 whenever random colours are off.
                    int val = 0;
                    if (NicklistColors.UseRandomNickColors) {
                        if ((NicklistColors.NickItemsMethod & NickItemMethod.Message) == NickItemMethod.Message) val += 1; // Channel messages
                        if ((NicklistColors.NickItemsMethod & NickItemMethod.Nicklist) == NickItemMethod.Nicklist) val += 2; // Nick list
                    }
                    return val.ToString();

                case "$fulltitle":
                    return Options.Options.MainForm.NowPlaying.FullTitle;
                case "$song":
                    return Options.Options.MainForm.NowPlaying.FullTitle;
                case "$artist":
                    return Options.Options.MainForm.NowPlaying.Artist;
                case "$title":
                    return Options.Options.MainForm.NowPlaying.Title;
                case "$album":
                    return Options.Options.MainForm.NowPlaying.Album;
                case "$year":
                    return Options.Options.MainForm.NowPlaying.Year;
                case "$comment":
                    return Options.Options.MainForm.NowPlaying.Comment;
                case "$track":
                    return Options.Options.MainForm.NowPlaying.Track.ToString();
                case "$genre":
                    return Options.Options.MainForm.NowPlaying.Genre;
                case "$duration":
                    return Options.Options.MainForm.NowPlaying.Duration.ToString();
                case "$percentp":
                    if (Options.Options.MainForm.NowPlaying.Duration <= 0 || Options.Options.MainForm.NowPlaying.Length <= 0) {
                        return "0";
                    }

                    // Reports the share remaining: with Duration 30000 and Length 120000 the
                    // played share is 25%, so "75" is returned. Either value zero or negative
                    // gives "0".
                    decimal percent = (decimal)Options.Options.MainForm.NowPlaying.Duration / Options.Options.MainForm.NowPlaying.Length;
                    percent = (percent * 100);
                    int retPercent = (100 - (int)percent);
                    return retPercent.ToString();
                case "$percentl":
                    if (Options.Options.MainForm.NowPlaying.Duration <= 0 || Options.Options.MainForm.NowPlaying.Length <= 0) {
                        return "0";
                    }

                    // Played share, truncated by the int cast: 30000 of 120000 gives "25".
                    int tmpPercent = (int)(((decimal)Options.Options.MainForm.NowPlaying.Duration / Options.Options.MainForm.NowPlaying.Length) * 100);
                    return tmpPercent.ToString();
                case "$length":
                    return string.IsNullOrEmpty(Options.Options.MainForm.NowPlaying.Time) ? "00:00" : Options.Options.MainForm.NowPlaying.Time;
                case "$progress":
                    if (Options.Options.MainForm.NowPlaying.Duration < 1 || Options.Options.MainForm.NowPlaying.Length < 1) {
                        return "-----";
                    }

                    // Five-step bar by played share: above 80% gives "*****", above 60% "****-",
                    // above 40% "***--", above 20% "**---", otherwise "*----"; 50% gives "***--".
                    // A value below 1 in either field gives "-----".
                    decimal progPercent = (decimal)Options.Options.MainForm.NowPlaying.Duration / Options.Options.MainForm.NowPlaying.Length;
                    progPercent = (progPercent * 100);

                    if (progPercent > 80) return "*****";
                    if (progPercent > 60) return "****-";
                    if (progPercent > 40) return "***--";
                    return progPercent > 20 ? "**---" : "*----";
                case "$left":
                    // Remaining time in whole seconds, shown as mm:ss. Length 200000 and Duration
                    // 65000 give 135 seconds, "02:15".
                    int totalTime = ((int)(Options.Options.MainForm.NowPlaying.Length - Options.Options.MainForm.NowPlaying.Duration)) / 1000;
                    return string.Format("{0}:{1}", (totalTime / 60).ToString("00"), (totalTime % 60).ToString("00"));
                case "$player":
                    return NowPlaying.Player;
                case "$playerhandle":
                    var retPlayerHandle = Options.Options.MainForm.NowPlaying.Gethandle();
                    // A zero handle is reported as an empty string.
                    return retPlayerHandle != IntPtr.Zero ? retPlayerHandle.ToString() : string.Empty;
                case "$bitrate":
                    return Options.Options.MainForm.NowPlaying.Bitrate.ToString();
                case "$size":
                    return Strings.BytesToReadable(Options.Options.MainForm.NowPlaying.Filesize, false, true);
                case "$songfile":
                    return Options.Options.MainForm.NowPlaying.LastSong;
                case "$mversion":
                    return Options.Options.MainForm.NowPlaying.MpegVersion;
                case "$layer":
                    return Options.Options.MainForm.NowPlaying.MpegLayer;
                case "$mode":
                    return Options.Options.MainForm.NowPlaying.Mode;
                case "$frequency":
                    return Options.Options.MainForm.NowPlaying.Frequency;
                case "$position":
                    return Options.Options.MainForm.NowPlaying.PlaylistPos.ToString();
                case "$totaltracks":
                    return Options.Options.MainForm.NowPlaying.TotalTracks.ToString();
                case "$volumeb":
                    // Volume bar with thresholds in steps of 20: 100 or more is full, then 80, 60,
                    // 40 and 20; below 20 gives "-----". A volume of 65 gives "***--".
                    if (Options.Options.MainForm.NowPlaying.Volume >= 100) return "*****";
                    if (Options.Options.MainForm.NowPlaying.Volume >= 80) return "****-";
                    if (Options.Options.MainForm.NowPlaying.Volume >= 60) return "***--";
                    if (Options.Options.MainForm.NowPlaying.Volume >= 40) return "**---";
                    return Options.Options.MainForm.NowPlaying.Volume >= 20 ? "*----" : "-----";
                case "$volumep":
                case "$volume":
                    return Options.Options.MainForm.NowPlaying.Volume.ToString();
                case "$playcount":
                    return Options.Options.MainForm.NowPlaying.PlayCount.ToString();
                case "$rating":
                    // Ratings 1 to 5 map to that many stars; anything else, including 0, gives
                    // "-----".
                    switch (Options.Options.MainForm.NowPlaying.Rating) {
                        case 5:
                            return "*****";
                        case 4:
                            return "****-";
                        case 3:
                            return "***--";
                        case 2:
                            return "**---";
                        case 1:
                            return "*----";
                        default:
                            return "-----";
                    }
                case "$osinstalldate":
                    return Sysinfo.WindowInstallDate.ToString();
                case "$os":
                    return Sysinfo.Os;
                case "$os.major":
                    return Sysinfo.OsMajorVersion;
                case "$os.minor":
                    return Sysinfo.OsMinorVersion;
                case "$os.build":
                    return Sysinfo.OsShortBuildNumber;
                case "$os.platform":
                    return Sysinfo.OsPlatForm;
                case "$os.type":
                    return Sysinfo.OsType;
                case "$os.spmajor":
                    return Sysinfo.OsServicePackMajor;
                case "$os.spminor":
                    return Sysinfo.OsServicePackMinor;
                case "$os.suite":
                    return Sysinfo.OsSuite;
                case "$osversion":
                    return Sysinfo.OsVersion;
                case "$osname":
                    return Sysinfo.OsName;
                case "$osedition":
                    return Sysinfo.OsEdition;
                case "$osmajor":
                    return Sysinfo.OsMajorVersion;
                case "$osminor":
                    return Sysinfo.OsMinorVersion;
                case "$osbuild":
                    return Sysinfo.OsBuildNumber;
                case "$osservicepack":
                    return Sysinfo.OsServicePack;
                case "$osbits":
                    // OsBit false is reported as "32", true as "64".
                    return !Sysinfo.OsBit ? "32" : "64";
                case "$beta":
                    // $beta and $builddate both derive from the same fixed Unix timestamp. $beta
                    // formats it as year, month and day digits run together; $builddate uses
                    // slashes and a " UTC" suffix.
                    DateTime initDate = Date.UnixTimeToDate(1698614330);
                    return (initDate.Year.ToString() + initDate.Month.ToString("00") + initDate.Day.ToString("00"));
                case "$lag":
                    // Lag in whole milliseconds, empty unless the server is connected.
                    return (script.Server != null && script.Server.IsConnected) ? Convert.ToInt32((script.Server.Lag).TotalMilliseconds).ToString() : string.Empty;
                case "$builddate":
                    DateTime buildDate = Date.UnixTimeToDate(1698614330);
                    return (buildDate.Year + "/" + buildDate.Month.ToString("00") + "/" + buildDate.Day.ToString("00") + " UTC");
                case "$bits":
                case "$appbits":
                    return "64";
                case "$cpucount":
                    return Sysinfo.CpuCount;
                case "$cpuload":
                    return Sysinfo.CpuLoad("_Total", false);
                case "$cpuload.cores":
                    return Sysinfo.CpuLoad("_Total", true);
                case "$cpuname":
                    return Sysinfo.CpuName;
                case "$cpuvendor":
                    return Sysinfo.CpuVendor;
                case "$cpumhz":
                    return Sysinfo.CpuMhz;
                case "$cpuident":
                    return Sysinfo.CpuIdent;
                case "$cpucache":
                    return Sysinfo.CpuCache;
                case "$memtotal":
                    return Sysinfo.Ram()[0].ToString();
                case "$memfreep":
                    return Sysinfo.Ram()[1].ToString();
                case "$memfree":
                    var ram = Sysinfo.Ram();
                    // Free memory is the total scaled by the free percentage: a total of 16000
                    // with 25 free gives (16000 / 100) * 25 = 4000.
                    return ((ram[0] / 100) * ram[1]).ToString();
                case "$disktotal":
                    DriveInfo[] drivesTotal = DriveInfo.GetDrives();
                    // When the script file is sysinfo or diskinfo and a drive letter is given as
                    // the second message token, only the drive whose name starts with that letter
                    // is measured; "c" matches "C:\". No match gives the readable form of 0.
                    if ((Strings.Compare(script.File, "sysinfo", true) || Strings.Compare(script.File, "diskinfo", true)) &&
                        script.Message.Length > 1 && script.Message[1].Length > 0) {
                        for (int i = 0; i < drivesTotal.Length; i++) {
                            DriveInfo d = drivesTotal[i];
                            if (Strings.Compare(d.Name[0].ToString(), script.Message[1][0].ToString(), true)) {
                                long total = 0;
                                try {
                                    // A drive that is not ready counts as 0, and a failing size
                                    // read is swallowed and also leaves 0.
                                    total = d.IsReady ? Math.Abs(d.TotalSize) : 0;
                                }
                                catch {
                                }
                                return Strings.BytesToReadable(total, false, true);
                            }
                        }
                        return Strings.BytesToReadable(0, false, true);
                    }

                    // Otherwise the sizes of all ready drives are summed; a drive that throws
                    // while being read is skipped.
                    long totalDiskSize = 0;
                    for (int i = 0; i < drivesTotal.Length; i++) {
                        DriveInfo d = drivesTotal[i];
                        if (d.IsReady) {
                            try {
                                totalDiskSize += d.TotalSize;
                            }
                            catch {
                            }
                        }
                    }
                    return Strings.BytesToReadable(Math.Abs(totalDiskSize), false, true);
                case "$diskfree":
                    DriveInfo[] drivesFree = DriveInfo.GetDrives();
                    // Same drive selection as $disktotal, but measuring free space.
                    if ((Strings.Compare(script.File, "sysinfo", true) || Strings.Compare(script.File, "diskinfo", true)) &&
                        script.Message.Length > 1 && script.Message[1].Length > 0) {
                        for (int i = 0; i < drivesFree.Length; i++) {
                            DriveInfo d = drivesFree[i];
                            if (Strings.Compare(d.Name[0].ToString(), script.Message[1][0].ToString(), true)) {
                                long total = 0;
                                try {
                                    total = d.IsReady ? Math.Abs(d.TotalFreeSpace) : 0;
                                }
                                catch {
                                }
                                return Strings.BytesToReadable(total, false, true);
                            }
                        }
                        return Strings.BytesToReadable(0, false, true);
                    }

                    long totalDiskFree = 0;
                    for (int i = 0; i < drivesFree.Length; i++) {
                        DriveInfo d = drivesFree[i];
                        if (d.IsReady) {
                            try {
                                totalDiskFree += d.TotalFreeSpace;
                            }
                            catch {
                            }
                        }
                    }
                    return Strings.BytesToReadable(Math.Abs(totalDiskFree), false, true);
                case "$disk":
                    // Reports the given drive token with a colon appended, so "c" becomes "c:".
                    if ((Strings.Compare(script.File, "sysinfo", true) || Strings.Compare(script.File, "diskinfo", true)) &&
                        script.Message.Length > 1) {
                        return script.Message[1] + ":";
                    }
                    return string.Empty;
                case "$gfxram":
                    // Only the first detected adapter is reported; an empty list gives "0". $gfx
                    // and $screenhz below follow the same rule.
                    return Sysinfo.GfxMem.Count <= 0 ? "0" : Sysinfo.GfxMem[0];
                case "$gfx":
                    return Sysinfo.GfxCards.Count <= 0 ? string.Empty : Sysinfo.GfxCards[0];
                case "$screenhz":
                    return Sysinfo.RefreshRate.Count <= 0 ? "0" : Sysinfo.RefreshRate[0];
                case "$screenw":
                    return Screen.PrimaryScreen.Bounds.Width.ToString();
                case "$screenh":
                    return Screen.PrimaryScreen.Bounds.Height.ToString();
                case "$screenb":
                    return Screen.PrimaryScreen.BitsPerPixel.ToString();
                case "$screen":
                    return Classes.Sysinfo.Screen(new List<string> { "1" });
                case "$updays":
                    // These are components of the uptime span, not totals: after 1 day 3 hours 20
                    // minutes, $uphours is "3" and $upmins is "20".
                    return (DateTime.Now - Sysinfo.UptimeDate).Days.ToString();
                case "$uphours":
                    return (DateTime.Now - Sysinfo.UptimeDate).Hours.ToString();
                case "$upmins":
                    return (DateTime.Now - Sysinfo.UptimeDate).Minutes.ToString();
                case "$bwdownb":
                    return Sysinfo.BandwidthDown.ToString();
                case "$bwdown":
                    // The b variants give raw byte counts, the others readable text.
                    return Strings.BytesToReadable(Sysinfo.BandwidthDown, true, true);
                case "$bwupb":
                    return Sysinfo.BandwidthUp.ToString();
                case "$bwup":
                    return Strings.BytesToReadable(Sysinfo.BandwidthUp, true, true);
                case "$bwsent":
                    return Strings.BytesToReadable(Options.Options.PrevBandwidthUp, false, true);
                case "$bwsentb":
                    return Options.Options.PrevBandwidthUp.ToString();
                case "$bwrec":
                    return Strings.BytesToReadable(Options.Options.PrevBandwidthDown, false, true);
                case "$bwrecb":
                    return Options.Options.PrevBandwidthDown.ToString();
                case "$bwname":
                    // Empty when the configured adapter equals the localized "disable" text.
                    return !Strings.Compare(Sysinfo.NetworkAdaptor, Language.Disable, true) ? Sysinfo.NetworkAdaptor : string.Empty;
                case "$bwspeed":
                    NetworkInterface[] bWIface = Sysinfo.GetNetworkInterfaces();
                    for (int i = 0; i < bWIface.Length; i++) {
                        NetworkInterface bWIfacNic = bWIface[i];
                        if (Strings.Compare(bWIfacNic.Description, Sysinfo.NetworkAdaptor, true)) {
                            // NetworkInterface.Speed is in bits per second, so dividing by one
                            // million gives Mbit/s: 1000000000 gives "1000". If no adapter matches
                            // the configured description, the result is "0".
                            return ((bWIfacNic.Speed / 1000 / 1000)).ToString();
                        }
                    }
                    return "0";
                case "$audio":
                    return Sysinfo.AudioCards.Count <= 0 ? string.Empty : Sysinfo.AudioCards[0];
                case "$motherboard":
                    return Sysinfo.MotherBoard;
                case "$battery":
                    // $true whenever the power line is not online, which includes an unknown
                    // status.
                    return SystemInformation.PowerStatus.PowerLineStatus != PowerLineStatus.Online ? "$true" : "$false";
                case "$batteryp":
                    PowerStatus powerStatus = SystemInformation.PowerStatus;
                    // BatteryLifePercent is a fraction from 0 to 1, so 0.42 becomes 42; on mains
                    // power "100" is returned.
                    return powerStatus.PowerLineStatus != PowerLineStatus.Online ? (powerStatus.BatteryLifePercent * 100).ToString() : "100";
                case "$isadmin":
                    return Tools.IsAdmin() ? "$true" : "$false";
                case "$iswine":
                    return Sysinfo.Wine ? "$true" : "$false";
                case "$boldify":
                    return Messages.BoldiFy ? "$true" : "$false";
                case "$quickconnect":
                    // $true when quick connect would show without auto-connect, or when
                    // auto-connect is blocked.
                    return (!Options.Options.AutoConnect && QuickConnect.ShowQuickConnect) || Options.Options.BlockAutoConnect ? "$true" : "$false";
                case "$kblayout":
                    return InputLanguage.CurrentInputLanguage.LayoutName;
            }
        }

        /// <summary>
        /// Resolves numbered token identifiers against script.Message: $N gives token N, $N- gives
        /// tokens N to the end, $N-M gives tokens N to M, and $0 gives the token count. One
        /// left-to-right scan records the first number (firstvar), whether a '-' was seen (found)
        /// and any number after it (drange), while beginIndex marks where trailing literal text
        /// starts. Text after the last digit is appended to a non-empty result, and with
        /// channelprefix a '#' is prepended when the result is not a channel name.
        /// </summary>
        private static string ParseNumericVariables(string text, Script script, bool channelprefix) {
            string ret = string.Empty;
            int beginIndex = -1, firstvar = -1, drange = -1;
            bool found = false;
            string[] spl = script.Message;
            for (int index = 0; index < text.Length; index++) {
                switch (text[index]) {
                    case '$':
                        // A second "$digits" after the first is cut out of text instead of being
                        // parsed, so "$1$2" resolves as "$1".
                        if (index + 1 < text.Length && char.IsDigit(text[index + 1])) {
                            index++;
                            int endIndex = index;
                            while (endIndex < text.Length && char.IsDigit(text[endIndex])) endIndex++;
                            // The first number is stored and the index jumps to its last digit; in
                            // "$12-" firstvar becomes 12 and beginIndex points at the '-'.
                            if (firstvar == -1) {
                                firstvar = Num.ToInt(text.Substring(index, (endIndex - index)));
                                index = endIndex - 1;
                                beginIndex = endIndex;
                            }
                            else {
                                //two vars side by side, un-parsable
                                text = text.Remove(index - 1, (endIndex - index + 1));
                            }
                        }
                        break;
                    case '-':
                        found = true;
                        // A number after '-' is the range end. A '-' with no digits after it only
                        // moves beginIndex past itself, so "$2-" is an open range.
                        if (firstvar > -1 && index + 1 < text.Length && char.IsDigit(text[index + 1])) {
                            index++;
                            int endIndex = index;
                            while (endIndex < text.Length && char.IsDigit(text[endIndex])) endIndex++;
                            drange = Num.ToInt(text.Substring(index, (endIndex - index)));
                            index = endIndex - 1;
                            beginIndex = endIndex;
                        }
                        else {
                            beginIndex = index + 1;
                        }
                        break;
                }
            }

            // A null message is treated as zero tokens, so $0 gives "0" and every other form is
            // empty.
            if (spl == null) spl = new string[0];
            if (firstvar == 0) // $0 is the number of tokens
                ret = spl.Length.ToString();
            else if (found) {
                // Tokens are 1-based, so firstvar is decremented into a 0-based start. With tokens
                // a b c, "$2-3" starts at 1 with range 3 - 1 = 2, giving "b c"; with only a b, the
                // range is clipped to the tokens left, giving "b".
                if (drange > 0 && drange >= firstvar) {
                    firstvar--;
                    int range = drange - firstvar;
                    if (firstvar + 1 > spl.Length) ret = string.Empty;
                    else {
                        if (range > (spl.Length - firstvar)) ret = string.Join(" ", spl, firstvar, (spl.Length - firstvar));
                        else ret = string.Join(" ", spl, firstvar, range);
                    }
                    if (!string.IsNullOrEmpty(ret)) ret = ret + GetStringFromLastNumber(text.Substring(beginIndex, (text.Length - beginIndex)));
                }
                else if (firstvar > 0) {
                    // A range end below the start, as in "$3-1", or no end at all lands here and
                    // takes every token from the start on.
                    firstvar--;
                    ret = firstvar + 1 > spl.Length ? string.Empty : string.Join(" ", spl, firstvar, (spl.Length - firstvar));
                    if (!string.IsNullOrEmpty(ret)) ret = ret + GetStringFromLastNumber(text.Substring(beginIndex, (text.Length - beginIndex)));
                }
            }
            else {
                if (firstvar > 0) {
                    firstvar--;
                    // Single token: "$2" with tokens a b c gives "b", and a position past the last
                    // token gives an empty string.
                    ret = firstvar + 1 > spl.Length ? string.Empty : spl[firstvar];
                    // Trailing literal text is kept: "$1foo" with first token "a" gives "afoo".
                    if (!string.IsNullOrEmpty(ret)) ret = ret + GetStringFromLastNumber(text.Substring(beginIndex, (text.Length - beginIndex)));
                }
            }

            // Tools.IsChan is checked against the server's channel prefixes, or "#" without a
            // server; "bob" becomes "#bob" while "#room" stays as it is.
            return
            ((channelprefix && !string.IsNullOrEmpty(ret) && !Tools.IsChan((script.Server == null ) ? "#" : script.Server.ChannelPrefix, ret)) ?  "#" : string.Empty) + ret;
        }

        /// <summary>
        /// Returns the part of text after its last digit, so "x9y" gives "y"; text with no digit at
        /// all is returned whole.
        /// </summary>
        private static string GetStringFromLastNumber(string text) {
            for (int x = text.Length - 1; x > -1; x--) {
                if (char.IsNumber(text[x])) {
                    x++;
                    text = text.Substring(x, text.Length - x);
                    break;
                }
            }
            return text;
        }

        /// <summary>
        /// Handles $? input identifiers. Flag characters after "$?" pick the mode, an optional '='
        /// comes before the prompt, and the prompt is either a quoted string or the rest of the
        /// text. The prompt is evaluated as script code before it is shown, and a digit flag can
        /// take the answer from the message tokens instead of asking.
        /// </summary>
        private static string ParseInput(string text, Script script, int line, bool channelprefix) {
            StringParser parser = new StringParser(text);
            parser.MoveAhead(2); // Remove $?

            bool ignoreAlias = false;
            bool useClipboard = false;
            string firstNumber = string.Empty;
            // Flags may come in any order and mix: '!' sets ignoreAlias, '*' sets useClipboard,
            // and digits collect into firstNumber; '?' is consumed as a flag character too.
            while ((parser.Peek(0) == '!') || (parser.Peek(0) == '*') || (parser.Peek(0) == '?') ||
                    (char.IsDigit(parser.Peek(0)))) {
                if (parser.Peek(0) == '!') {
                    ignoreAlias = true;
                }
                if (parser.Peek(0) == '*') {
                    useClipboard = true;
                }
                if (char.IsDigit(parser.Peek(0))) {
                    firstNumber += parser.Peek(0);
                }
                parser.MoveAhead(1);
            }

            if (parser.Peek(0) == '=') parser.MoveAhead(1);

            int textStart = parser.Position;

            // The scan stops at a quote or a space. At a quote the prompt is the quoted text;
            // otherwise it runs from textStart to the end of the line.
            while (!parser.EndOfText && parser.Peek(0) != '"' && parser.Peek(0) != ' ') {
                parser.MoveAhead(1);
            }

            if (parser.Peek(0) == '"') {
                parser.MoveAhead(1);
                textStart = parser.Position;
                while (!parser.EndOfText && parser.Peek(0) != '"') {
                    parser.MoveAhead(1);
                }
                // An opening quote without a closing one halts the script and yields an empty
                // string.
                if (parser.Peek(0) != '"') {
                    script.Halt = true;
                    return string.Empty;
                }
            }
            else {
                parser.MoveToEndOfLine();
            }

            string message = parser.Extract(textStart, parser.Position);

            // Identifiers inside the prompt are expanded before it is shown, so a prompt like
            // "Nick for $chan" shows the channel name. If that evaluation halts or errors, no
            // dialog is shown.
            var tokens = MetaIdentifiers.ParseIdentifiers(message, false, false, null, 1, false);
            message = MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, false);

            if (script.Halt || script.Error || script.FakeHalt) {
                return string.Empty;
            }

            Form myForm = WindowControl.GetFormWindow(script.Window);
            // The popup is owned by the script's window, unless there is none or it is an MDI
            // child, in which case the main form is used.
            if (myForm == null || myForm.IsMdiChild) myForm = Options.Options.MainForm;
            // A digit flag reads that 1-based token instead of prompting: "$?1="Nick"" with tokens
            // bob joe returns "bob". An out-of-range or unparsable number falls through to the
            // dialog.
            if (!string.IsNullOrEmpty(firstNumber)) {
                string[] spl = script.Message;
                int i = Num.ToInt(firstNumber, -1);
                i--;
                if (i > -1 && i < spl.Length && spl.Length > 0) {
                    message = spl[i];
                    return (channelprefix && !string.IsNullOrEmpty(message) &&
                        !Tools.IsChan(script.Server == null ? "#" : script.Server.ChannelPrefix, message)) ?
                        "#" + message : message;
                }
            }
            if (ignoreAlias) {
                // With '!' the dialog result is not checked: the main form's current popup string
                // is returned, and no channel prefix is applied.
                using (Popup p = new Popup(myForm, Language.InputRequest, (!string.IsNullOrEmpty(message) ? message : Language.EnterReply), string.Empty, "y", new List<string>())) {
                    MainForm.Popup = p;
                    MainForm.Popup.ShowDialog(MainForm.GetTopForm(myForm));
                    return Options.Options.MainForm.PopupString;
                }
            }
            // The mode string starts with "e" and gains "p" when '*' was given; MainForm.Popup
            // holds the dialog while it is shown.
            using (Popup p = new Popup(myForm, Language.InputRequest, (!string.IsNullOrEmpty(message) ? message : Language.EnterReply), string.Empty, "e" + (useClipboard ? "p" : string.Empty), new List<string>())) {
                MainForm.Popup = p;
                // Cancelling gives an empty string, and an accepted reply gets a '#' prefix under
                // the same channelprefix rule as numbered tokens.
                message = MainForm.Popup.ShowDialog(MainForm.GetTopForm(myForm)) == DialogResult.OK ? Options.Options.MainForm.PopupString : string.Empty;
                return (channelprefix && !string.IsNullOrEmpty(message) &&
                        !Tools.IsChan(script.Server == null ? "#" : script.Server.ChannelPrefix, message)) ?
                        "#" + message : message;
            }
        }
    }
}
