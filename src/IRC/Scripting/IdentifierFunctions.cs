/*
 * Turns one script identifier call, such as $calc or $gettok, into its string result. Parse
 * lowercases the name and property, looks the name up in one large switch, checks the argument
 * count through ValidateParams, and then passes the parameters to a handler class. If the count is
 * out of range, the caller gets an empty string. A name with no case of its own goes through a
 * chain of fallbacks: directory-prefix substitutions, a user alias run in a child Script whose
 * state is copied back to the caller, and identifiers registered by the two plugin hosts. Count
 * errors and unknown names are reported through Scripting.ShowScriptError, using the caller's
 * script and line.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using ZensaLix.Utils;
using ZensaLix.GUI;
using ZensaLix.Options;
using ZensaLix.IRC.Client;
using ZensaLix.Plugins;
using ZensaLix.IRC.Scripting.Classes;
using Sysinfo = ZensaLix.IRC.Scripting.Classes.Sysinfo;

namespace ZensaLix.IRC.Scripting
{
    /// <summary>
    /// Holds no fields and keeps no state between calls. Everything a lookup needs comes in through
    /// Parse's arguments, mostly through the Script object, which carries the server, window,
    /// variables and alias call chain of the running script.
    /// </summary>
    internal static class IdentifierFunctions
    {
        #region Function Calls
        /// <summary>
        /// The function name includes its leading '$', and property is the suffix written after the
        /// name with its dot kept, as ".size" at the $lof case shows. identifierWarning controls
        /// two things: whether user aliases may be called as identifiers and whether an unknown
        /// name is reported. channelprefix affects only the $input case.
        /// </summary>
        internal static string Parse(string function, string property, List<string> parameters, Script script, int line, bool identifierWarning, bool channelprefix)
        {
            // Shared by the two branches that need to post-process a handler result: $input, which
            // may prefix it, and the alias call, which must copy state back before returning it.
            string ret;
            // Lowercasing here makes every case label match regardless of how the script wrote the
            // name, so "$CALC" and "$Calc" both reach "$calc". Any new case label must therefore
            // be written in lowercase, or it can never match.
            function = function.ToLower();
            // Properties are also lowercased before they reach handlers, so any handler comparing
            // property text sees ".len" whether the script wrote ".LEN" or ".Len".
            property = property.ToLower();

            // Each ordinary case follows the same pattern: ValidateParams(script, min, max, count,
            // ...) guards the handler call, and a failed check yields an empty string after the
            // error is shown. A max of -1 means no upper limit, so "$inpoly" accepts 2, 20 or 200
            // parameters.
            switch (function)
            {
                //GUI
                case "$submenu":
                    // $submenu accepts one or two parameters. The script and line go with them so
                    // the handler can report its own errors against the calling line.
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Other.Submenu(parameters, script, line) : string.Empty;
                case "$adilang":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.AdiLang(parameters) : string.Empty;
                case "$pic":
                    // The lowercased property is passed on so $pic can return different facts
                    // about the same image depending on the suffix used.
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? PictureWindows.Pic(parameters, property) : string.Empty;
                case "$click":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? PictureWindows.Click(parameters, property) : string.Empty;
                case "$intersect":
                    // $intersect needs eight or nine values. A call with seven is rejected by
                    // ValidateParams with the insufficient-parameters message and never reaches
                    // PictureWindows.
                    return ValidateParams(script, 8, 9, parameters.Count, function, line) ? PictureWindows.Intersect(parameters, script, line) : string.Empty;
                case "$inpoly":
                    // Polygon tests take an open-ended list of values. $inpoly needs at least two
                    // and $onpoly at least six, with no maximum because max is -1.
                    return ValidateParams(script, 2, -1, parameters.Count, function, line) ? PictureWindows.InPoly(parameters, script, line) : string.Empty;
                case "$onpoly":
                    return ValidateParams(script, 6, -1, parameters.Count, function, line) ? PictureWindows.OnPoly(parameters, script, line) : string.Empty;
                case "$inellipse":
                    // $inellipse and $inrect both need exactly six parameters, while $inroundrect
                    // needs exactly eight. A call with too few or too many is rejected before the
                    // handler runs.
                    return ValidateParams(script, 6, 6, parameters.Count, function, line) ? PictureWindows.InEllipse(parameters) : string.Empty;
                case "$inrect":
                    return ValidateParams(script, 6, 6, parameters.Count, function, line) ? PictureWindows.Inrect(parameters) : string.Empty;
                case "$inroundrect":
                    return ValidateParams(script, 8, 8, parameters.Count, function, line) ? PictureWindows.InRoundRect(parameters) : string.Empty;
                case "$getdot":
                    return ValidateParams(script, 3, 3, parameters.Count, function, line) ? PictureWindows.GetDot(parameters) : string.Empty;
                case "$trust":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? NickAddress.Trust(parameters) : string.Empty;
                case "$vol":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Sounds.Vol(parameters, property) : string.Empty;
                // $sound and $mp3 share one case and therefore one handler and one count rule. The
                // name the script used is not passed to Sounds.Mp3, so it cannot tell the two
                // apart.
                case "$sound":
                case "$mp3":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Sounds.Mp3(parameters, property) : string.Empty;

                case "$send":
                    // $send and $get take one or two parameters and receive the calling script as
                    // well as the property.
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Classes.Windows.Send(parameters, script, property) : string.Empty;
                case "$get":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Classes.Windows.Get(parameters, script, property) : string.Empty;
                case "$msgtags":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.Msgtags(parameters, property, script) : string.Empty;
                case "$hotlink":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.Hotlink(parameters, property, script) : string.Empty;
                case "$cnick":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Other.Cnick(parameters, property, script) : string.Empty;
                case "$servervars":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.ServerVariables(parameters, property, script) : string.Empty;

                case "$inick":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Custom.Inick(parameters, property, script) : string.Empty;
                case "$emoticons":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Custom.Emoticons(parameters, property) : string.Empty;
                case "$calias":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Custom.Calias(parameters, property, script) : string.Empty;
                case "$spellcheck":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Custom.Spellcheck(parameters, script) : string.Empty;
                case "$exec":
                    return ValidateParams(script, 1, 3, parameters.Count, function, line) ? Custom.Exec(parameters, script) : string.Empty;
                case "$ircv3caps":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Custom.Ircv3Caps(parameters, script, property) : string.Empty;
                case "$plugins":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Custom.Plugins(parameters, property) : string.Empty;
                case "$unsafe":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.Unsafe(parameters, property) : string.Empty;
                case "$hotp":
                    // $hotp accepts two to five parameters and $totp one to six. Both receive the
                    // script and line so the handlers can raise their own errors.
                    return ValidateParams(script, 2, 5, parameters.Count, function, line) ? Other.Hotp(parameters, script, line) : string.Empty;
                case "$totp":
                    return ValidateParams(script, 1, 6, parameters.Count, function, line) ? Other.Totp(parameters, script, line) : string.Empty;
                case "$codepage":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.Codepage(parameters, property) : string.Empty;
                case "$input":
                    // $input is validated separately because its result is post-processed rather
                    // than returned directly. At least one parameter is required and there is no
                    // upper limit.
                    if (!ValidateParams(script, 1, -1, parameters.Count, function, line)) return string.Empty;
                    ret = Other.Input(parameters, script, line);
                    // When channelprefix is set and the result is non-empty, a '#' is prepended
                    // unless Tools.IsChan already treats the result as a channel. IsChan uses the
                    // server's ChannelPrefix, or "#" when the script has no server. For example,
                    // "help" becomes "#help", while "#help" and an empty result are returned
                    // unchanged.
                    return ((channelprefix && !string.IsNullOrEmpty(ret) && !Tools.IsChan(script.Server != null ? script.Server.ChannelPrefix : "#", ret)) ? "#" : string.Empty) + ret;
                case "$url":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.Url(parameters) : string.Empty;
                case "$menubar":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Custom.Menubar(parameters, property) : string.Empty;
                case "$statusbar":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Custom.Statusbar(parameters, property) : string.Empty;
                case "$eventtarget":
                    return ValidateParams(script, 1, 3, parameters.Count, function, line) ? Custom.EventTarget(parameters, script) : string.Empty;
                case "$dde":
                    // $dde takes two to four parameters, while $isdde below takes exactly one.
                    return ValidateParams(script, 2, 4, parameters.Count, function, line) ? Dde.DdeIdent(parameters) : string.Empty;
                case "$isdde":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Dde.IsDde(parameters) : string.Empty;
                case "$highlight":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.Highlight(parameters, script, property) : string.Empty;
                case "$sysdir":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.Sysdir(parameters) : string.Empty;
                case "$boldify":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.Boldify(parameters) : string.Empty;
                case "$tip":
                    // $tip accepts up to eight parameters, the widest fixed range in this GUI
                    // group. The handler also receives the script, line and property.
                    return ValidateParams(script, 1, 8, parameters.Count, function, line) ? Tips.Tip(parameters, script, line, property) : string.Empty;
                case "$tips":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Tips.IgnoreTips(parameters) : string.Empty;
                case "$time":
                    // $time, $date and $gmt each accept one or two parameters and go to TimeData
                    // without script context. Any error inside them therefore cannot name the
                    // calling line.
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? TimeData.Time(parameters) : string.Empty;
                case "$date":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? TimeData.DateStr(parameters) : string.Empty;
                case "$gmt":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? TimeData.Gmt(parameters) : string.Empty;
                case "$width":
                    // $width and $height take three to six parameters; $lineheight takes exactly
                    // two.
                    return ValidateParams(script, 3, 6, parameters.Count, function, line) ? PictureWindows.Width(parameters) : string.Empty;
                case "$height":
                    return ValidateParams(script, 3, 6, parameters.Count, function, line) ? PictureWindows.Height(parameters) : string.Empty;
                case "$lineheight":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? PictureWindows.LineHeight(parameters) : string.Empty;
                case "$script":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Remote.Script(parameters, property) : string.Empty;
                case "$level":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? UserAccessLevels.Level(parameters) : string.Empty;
                case "$ulist":
                    return ValidateParams(script, 1, 3, parameters.Count, function, line) ? UserAccessLevels.Ulist(parameters, property) : string.Empty;
                case "$mode":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Remote.Mode(parameters, script, property) : string.Empty;
                case "$chat":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Classes.Windows.Chat(parameters, property) : string.Empty;
                //dialogs
                case "$didtok":
                    // The dialog identifiers below pass the calling script so the handlers can
                    // look up dialogs in that script's context. $did and $dialog also receive the
                    // line number.
                    return ValidateParams(script, 2, 3, parameters.Count, function, line) ? Classes.Dialogs.DidTok(parameters, script) : string.Empty;
                case "$didwm":
                    return ValidateParams(script, 1, 4, parameters.Count, function, line) ? Classes.Dialogs.DidWm(parameters, script) : string.Empty;
                case "$didreg":
                    return ValidateParams(script, 1, 4, parameters.Count, function, line) ? Classes.Dialogs.DidReg(parameters, script) : string.Empty;
                case "$did":
                    return ValidateParams(script, 1, 3, parameters.Count, function, line) ? Classes.Dialogs.Did(parameters, script, line, property) : string.Empty;
                case "$dialog":
                    return ValidateParams(script, 1, 3, parameters.Count, function, line) ? Classes.Dialogs.Dialog(parameters, property, script, line) : string.Empty;
                case "$toolbar":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Toolbar.ToolbarIdentifier(parameters, property) : string.Empty;
                case "$utfencode":
                    // The encode, decode and compress pairs do not have matching ranges.
                    // $utfdecode and $decompress allow up to two parameters, while $compress
                    // allows three, so each side's limit must be changed on its own.
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? TextNumbers.UtfEncode(parameters) : string.Empty;
                case "$utfdecode":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? TextNumbers.UtfDecode(parameters) : string.Empty;
                case "$compress":
                    return ValidateParams(script, 1, 3, parameters.Count, function, line) ? TextNumbers.Compress(parameters, script, line) : string.Empty;
                case "$decompress":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? TextNumbers.Decompress(parameters, script, line) : string.Empty;
                case "$bfind":
                    // $bfind needs three or four parameters and $bvar one to three. Both also
                    // receive the script, because binary variables belong to it.
                    return ValidateParams(script, 3, 4, parameters.Count, function, line) ? BinaryFiles.Bfind(parameters, property, script) : string.Empty;
                case "$bvar":
                    return ValidateParams(script, 1, 3, parameters.Count, function, line) ? BinaryFiles.Bvar(parameters, property, script, line) : string.Empty;
                case "$timer":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TimeData.Timer(parameters, property) : string.Empty;
                case "$encrypt":
                    // $encrypt and $decrypt require exactly two parameters each. A one-argument
                    // call is refused with the insufficient-parameters message.
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? TextNumbers.Encrypt(parameters) : string.Empty;
                case "$decrypt":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? TextNumbers.Decrypt(parameters) : string.Empty;
                case "$wrap":
                    return ValidateParams(script, 5, 6, parameters.Count, function, line) ? TextNumbers.Wrap(parameters, property) : string.Empty;
                case "$isnumber":
                // $isnumber and $isnum are two names for the same handler and count rule.
                case "$isnum":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? TextNumbers.IsNumber(parameters) : string.Empty;
                case "$notify":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? NickAddress.Notify(parameters, property, script) : string.Empty;
                case "$uptime":
                    // $uptime receives the calling script's Server object directly as its first
                    // argument, ahead of the parameter list.
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? TimeData.Uptime(script.Server, parameters) : string.Empty;
                case "$scon":
                    // $scon and $scid take the script first and the line second, an argument order
                    // that differs from most handlers in this switch.
                    return ValidateParams(script, 1, 3, parameters.Count, function, line) ? MultiServer.Scon(script, line, parameters, property) : string.Empty;
                case "$scid":
                    return ValidateParams(script, 1, 3, parameters.Count, function, line) ? MultiServer.Scid(script, line, parameters, property) : string.Empty;
                case "$encode":
                    return ValidateParams(script, 1, 4, parameters.Count, function, line) ? TextNumbers.Encode(parameters, script, line) : string.Empty;
                case "$decode":
                    return ValidateParams(script, 1, 4, parameters.Count, function, line) ? TextNumbers.Decode(parameters, script, line) : string.Empty;
                case "$dll":
                    return ValidateParams(script, 1, 3, parameters.Count, function, line) ? Dlls.Dll(parameters, script, line) : string.Empty;
                case "$dllcall":
                    return ValidateParams(script, 1, 4, parameters.Count, function, line) ? Dlls.DllCall(parameters, script, line) : string.Empty;
                case "$editbox":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Other.Editbox(script, parameters, property) : string.Empty;
                case "$commands":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.Commands(parameters, property) : string.Empty;
                case "$topicbox":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Other.Topicbox(script, parameters, property) : string.Empty;
                case "$hash":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? Other.Hash(parameters) : string.Empty;
                case "$hmac":
                    return ValidateParams(script, 1, 4, parameters.Count, function, line) ? Other.Hmac(parameters, script, line) : string.Empty;
                case "$rgb":
                    return ValidateParams(script, 1, 3, parameters.Count, function, line) ? Other.Rgb(parameters, property) : string.Empty;
                case "$sha1":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Other.Sha1(parameters, script, line) : string.Empty;
                case "$sha2":
                    // $sha2 is the only hash case that needs exactly three parameters, and it is
                    // the only one that also receives the lowercased function name.
                    return ValidateParams(script, 3, 3, parameters.Count, function, line) ? Other.Sha2(parameters, script, line, function) : string.Empty;
                case "$sha256":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Other.Sha256(parameters, script, line) : string.Empty;
                case "$sha384":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Other.Sha384(parameters, script, line) : string.Empty;
                case "$sha512":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Other.Sha512(parameters, script, line) : string.Empty;
                case "$md5":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Other.Md5(parameters, script, line) : string.Empty;
                case "$isalias":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Other.IsAlias(parameters, property, script) : string.Empty;
                case "$ignore":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.Ignore(parameters, script, property) : string.Empty;
                case "$cb":
                    return ValidateParams(script, 1, 3, parameters.Count, function, line) ? ClipBoard.Get(parameters, script, line, property) : string.Empty;
                case "$cpuload":
                    // $cpuload calls Custom.CpuLoad with a fixed false second argument, so scripts
                    // cannot choose that value.
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Custom.CpuLoad(parameters, false) : string.Empty;
                case "$group":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Grouping.FindGroup(parameters, property) : string.Empty;
                case "$base":
                    return ValidateParams(script, 3, 5, parameters.Count, function, line) ? TextNumbers.Base(parameters) : string.Empty;
                case "$query":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Classes.Windows.Query(parameters, property, script) : string.Empty;
                case "$colour":
                case "$color":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.Color(parameters, property) : string.Empty;
                case "$ansi2mirc":
                    // $ansi2mirc hands over only the first parameter as a string rather than the
                    // whole list. Validation has already ensured that list has exactly one entry.
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.Ansi2Mirc(parameters.Count > 0 ? parameters[0] : string.Empty) : string.Empty;
                case "$hexcolor":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.HexColor(parameters, property) : string.Empty;
                case "$ocolor":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.Ocolor(parameters, property) : string.Empty;
                case "$iil":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? NickAddress.Iil(script, parameters, property) : string.Empty;
                case "$iql":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? NickAddress.Iql(script, parameters, property) : string.Empty;
                case "$iel":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? NickAddress.Iel(script, parameters, property) : string.Empty;
                case "$banlist":
                case "$ibl":
                    // $banlist and $ibl are two names for the same handler, each needing exactly
                    // two parameters.
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? NickAddress.Ibl(script, parameters, property) : string.Empty;
                case "$mask":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? NickAddress.Mask(script, parameters) : string.Empty;
                case "$address":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? NickAddress.Address(script, parameters) : string.Empty;
                case "$comchan":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? NickAddress.ComChan(script, parameters, property) : string.Empty;
                case "$msfile":
                    // From here the file and folder identifiers go to FilesFolders. Only those
                    // that search, read or compute checksums receive the script and line for error
                    // reporting.
                    return ValidateParams(script, 1, 3, parameters.Count, function, line) ? FilesFolders.MsFile(parameters, script) : string.Empty;
                case "$alias":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? FilesFolders.Alias(parameters) : string.Empty;
                case "$sfile":
                    return ValidateParams(script, 1, 3, parameters.Count, function, line) ? FilesFolders.Sfile(parameters, script, line) : string.Empty;
                case "$sdir":
                    return ValidateParams(script, 1, 3, parameters.Count, function, line) ? FilesFolders.Sdir(parameters, script, line) : string.Empty;
                case "$shortfn":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? FilesFolders.Shortfn(parameters) : string.Empty;
                case "$nopath":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? FilesFolders.NoPath(parameters) : string.Empty;
                case "$nofile":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? FilesFolders.NoFile(parameters) : string.Empty;
                case "$samepath":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? FilesFolders.SamePath(parameters) : string.Empty;
                case "$longfn":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? FilesFolders.LongFn(parameters) : string.Empty;
                case "$mklogfn":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? FilesFolders.MkLogFn(script, parameters) : string.Empty;
                case "$mknickfn":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? FilesFolders.MkNickFn(parameters) : string.Empty;
                case "$mkfn":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? FilesFolders.Mkfn(parameters) : string.Empty;
                case "$getdir":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? FilesFolders.GetDir(parameters) : string.Empty;
                case "$finddir":
                    return ValidateParams(script, 3, 5, parameters.Count, function, line) ? FilesFolders.FindDir(parameters, script, line) : string.Empty;
                case "$findfile":
                    return ValidateParams(script, 3, 5, parameters.Count, function, line) ? FilesFolders.FindFile(parameters, script, line) : string.Empty;
                case "$isdir":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? FilesFolders.IsDir(parameters) : string.Empty;
                case "$disk":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? FilesFolders.Disk(parameters, property) : string.Empty;
                case "$lines":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? FilesFolders.Lines(parameters) : string.Empty;
                case "$crc":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? FilesFolders.Crc(parameters, script, line) : string.Empty;
                case "$crc64":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? FilesFolders.Crc64(parameters, script, line) : string.Empty;
                case "$iptype":
                    // Socket and address queries follow; $urlget, with up to six parameters, is
                    // the only one given the script and line.
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Sockets.IpType(parameters, property) : string.Empty;
                case "$portfree":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Sockets.PortFree(parameters) : string.Empty;
                case "$bindip":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Sockets.BindIp(parameters, property) : string.Empty;
                case "$sock":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Sockets.Sock(parameters, property) : string.Empty;
                case "$urlget":
                    return ValidateParams(script, 1, 6, parameters.Count, function, line) ? UrlGetSocket.UrlGet(parameters, script, line, property) : string.Empty;
                case "$download":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Downloads.Download(parameters, property) : string.Empty;
                case "$zip":
                    return ValidateParams(script, 1, 4, parameters.Count, function, line) ? ZipCompression.Zip(parameters, script, line, property) : string.Empty;
                case "$hget":
                    // $hget receives the script, because hash table access goes through it.
                    return ValidateParams(script, 1, 3, parameters.Count, function, line) ? HashTables.Hget(parameters, script, property) : string.Empty;
                case "$hmatch":
                case "$hfind":
                case "$hregex":
                    // Three names share Hfind, which gets two flags showing which name was used.
                    // $hmatch gives (true, false), $hregex gives (false, true), and $hfind gives
                    // (false, false).
                    return ValidateParams(script, 2, 5, parameters.Count, function, line) ? HashTables.Hfind(parameters, script, line, property, Strings.Compare(function, "$hmatch", true), Strings.Compare(function, "$hregex", true)) : string.Empty;
                case "$mtable":
                    // $mtable is handled by MultiArrays.Mget and takes any number of parameters
                    // from one up.
                    return ValidateParams(script, 1, -1, parameters.Count, function, line) ? MultiArrays.Mget(parameters, script, property) : string.Empty;
                case "$abs":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Abs(parameters) : string.Empty;
                case "$acos":
                    // The inverse and plain trigonometric functions receive the property, but
                    // $abs, $ceil, $floor and the log family do not. A suffix on those identifiers
                    // is therefore never seen by their handlers.
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Acos(parameters, property) : string.Empty;
                case "$and":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? TextNumbers.And(parameters) : string.Empty;
                case "$atan":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.ATan(parameters, property) : string.Empty;
                case "$atan2":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? TextNumbers.Atan2(parameters, property) : string.Empty;
                case "$hypot":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? TextNumbers.Hypot(parameters, property) : string.Empty;
                case "$asc":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Asc(parameters) : string.Empty;
                case "$biton":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? TextNumbers.Biton(parameters) : string.Empty;
                case "$bitoff":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? TextNumbers.Bitoff(parameters) : string.Empty;
                case "$bytes":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? TextNumbers.Bytes(parameters, property) : string.Empty;
                case "$ceil":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Ceil(parameters) : string.Empty;
                case "$cos":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Cos(parameters, property) : string.Empty;
                case "$cosh":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Cosh(parameters, property) : string.Empty;
                case "$floor":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Floor(parameters) : string.Empty;
                case "$int":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Int(parameters) : string.Empty;
                case "$isbit":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? TextNumbers.IsBit(parameters) : string.Empty;
                case "$islower":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.IsLower(parameters) : string.Empty;
                case "$isupper":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.IsUpper(parameters) : string.Empty;
                case "$log":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Log(parameters) : string.Empty;
                case "$cbrt":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Cbrt(parameters) : string.Empty;
                case "$log2":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Log2(parameters) : string.Empty;
                case "$log10":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Log10(parameters) : string.Empty;
                case "$longip":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.LongIp(parameters) : string.Empty;
                case "$not":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Not(parameters) : string.Empty;
                case "$or":
                    // $or accepts one or two parameters, while $and requires exactly two. This
                    // mismatch is enforced by these ranges, not by TextNumbers.
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? TextNumbers.Or(parameters) : string.Empty;
                case "$ord":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Ord(parameters) : string.Empty;
                case "$qt":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Qt(parameters) : string.Empty;
                case "$noqt":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.NoQt(parameters) : string.Empty;
                case "$sin":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Sin(parameters, property) : string.Empty;
                case "$asin":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.ASin(parameters, property) : string.Empty;
                case "$sinh":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Sinh(parameters, property) : string.Empty;
                case "$sqrt":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Sqrt(parameters) : string.Empty;
                case "$tan":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Tan(parameters, property) : string.Empty;
                case "$tanh":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Tanh(parameters, property) : string.Empty;
                case "$line":
                    // $line, $sline and $fline take the script first, so lines are read from
                    // windows in the calling script's context. $fline also receives the line
                    // number.
                    return ValidateParams(script, 2, 3, parameters.Count, function, line) ? CustomWindows.Line(script, parameters, property) : string.Empty;
                case "$sline":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? CustomWindows.Sline(script, parameters, property) : string.Empty;
                case "$fline":
                    return ValidateParams(script, 2, 5, parameters.Count, function, line) ? CustomWindows.Fline(script, parameters, property, line) : string.Empty;
                case "$snick":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? NickAddress.SNick(script, parameters) : string.Empty;
                case "$window":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? CustomWindows.Window(script, parameters, property) : string.Empty;
                case "$r":
                // $r is a short name for $rand; both need exactly two parameters.
                case "$rand":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? TextNumbers.Rand(parameters) : string.Empty;
                case "$rands":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? TextNumbers.Rands(parameters) : string.Empty;
                case "$duration":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? TimeData.Duration(parameters) : string.Empty;
                case "$dccignore":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.DccIgnore(parameters) : string.Empty;
                case "$dns":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? DnsUtils.GetDns(parameters, property, script) : string.Empty;
                case "$ialchan":
                    return ValidateParams(script, 2, 3, parameters.Count, function, line) ? NickAddress.IalChan(script, parameters, property) : string.Empty;
                case "$ial":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? NickAddress.Ial(parameters, property, script) : string.Empty;
                case "$ialmark":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? NickAddress.Ialmark(parameters, property, script) : string.Empty;
                case "$initopic":
                case "$ini":
                    // $initopic and $ini both count INI entries through CountIni, which takes a
                    // string array. ToArray copies the validated parameter list into one.
                    return ValidateParams(script, 2, 3, parameters.Count, function, line) ? Classes.Ini.CountIni(parameters.ToArray()) : string.Empty;
                case "$readini":
                    // $readini needs three or four parameters and, unlike CountIni, also receives
                    // the script.
                    return ValidateParams(script, 3, 4, parameters.Count, function, line) ? Classes.Ini.ReadIni(parameters.ToArray(), script) : string.Empty;
                case "$wildtok":
                case "$wildtokcs":
                    // Each token case below that handles a case-sensitive 'cs' variant validates
                    // first and then builds typed arguments by hand, because the Tokens methods
                    // take separate strings and numbers rather than a list.
                    if (!ValidateParams(script, 4, 4, parameters.Count, function, line)) return string.Empty;
                    // The case-insensitive flag is the negation of a match against "$wildtokcs":
                    // $wildtok passes true and $wildtokcs passes false. The third parameter goes
                    // through ExtractNumber before ToInt.
                    return Tokens.WildTok(parameters[0], parameters[1], parameters[2].ExtractNumber().ToInt(0), parameters[3].ToInt(-1), !Strings.Compare(function, "$wildtokcs", true));
                case "$sorttokcs":
                case "$sorttok":
                    if (!ValidateParams(script, 2, 3, parameters.Count, function, line)) return string.Empty;
                    // The second parameter is passed twice, once converted by ToInt(-1) and once
                    // as raw text. The third parameter falls back to "G" when only two are given.
                    // The script's window is passed last.
                    return Tokens.SortTok(parameters[0], parameters[1].ToInt(-1), parameters.Count > 2 ? parameters[2] : "G", parameters[1], !Strings.Compare(function, "$sorttokcs", true), script.Window);
                case "$reptokcs":
                case "$reptok":
                    if (!ValidateParams(script, 4, 5, parameters.Count, function, line)) return string.Empty;
                    // The position arguments move depending on the count. With five parameters,
                    // parameters[3] and parameters[4] are the two numbers. With four, the first
                    // number is fixed at 1 and parameters[3] becomes the second. For example,
                    // $reptok(a.b.c,b,x,46) passes 1 and 46.
                    return Tokens.RepTok(parameters[0], parameters[1], parameters[2], parameters.Count > 4 ? parameters[3].ToInt(0) : 1, parameters.Count > 4 ? parameters[4].ToInt(-1) : parameters[3].ToInt(-1), parameters[3], !Strings.Compare(function, "$reptokcs", true));
                case "$remtokcs":
                case "$remtok":
                    if (!ValidateParams(script, 3, 4, parameters.Count, function, line)) return string.Empty;
                    // The same shifting as $reptok applies, but the default first number is 0.
                    // With three parameters, parameters[2] supplies the second number. With four,
                    // parameters[2] and parameters[3] supply both. parameters[2] is also passed as
                    // raw text in either case.
                    return Tokens.RemTok(parameters[0], parameters[1], parameters.Count > 3 ? parameters[2].ToInt(0) : 0, parameters.Count > 3 ? parameters[3].ToInt(-1) : parameters[2].ToInt(-1), parameters[2], !Strings.Compare(function, "$remtokcs", true));
                case "$puttok":
                    // $puttok has no 'cs' variant and requires exactly four parameters. Only the
                    // fourth is converted to a number.
                    return ValidateParams(script, 4, 4, parameters.Count, function, line) ? Tokens.PutTok(parameters[0], parameters[1], parameters[2], parameters[3].ToInt(-1)) : string.Empty;
                case "$numtok":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? Tokens.NuMTok(parameters[0], parameters[1].ToInt(-1)) : string.Empty;
                case "$matchtokcs":
                case "$matchtok":
                    if (!ValidateParams(script, 4, 4, parameters.Count, function, line)) return string.Empty;
                    // Both numeric arguments of $matchtok pass through ExtractNumber before ToInt,
                    // and the raw third parameter is passed as well.
                    return Tokens.MatchTok(parameters[0], parameters[1], parameters[2].ExtractNumber().ToInt(0), parameters[3].ExtractNumber().ToInt(-1), parameters[2], !Strings.Compare(function, "$matchtokcs", true));
                case "$istok":
                case "$istokcs":
                    if (!ValidateParams(script, 3, 3, parameters.Count, function, line)) return string.Empty;
                    return Tokens.IsTok(parameters[0], parameters[1], parameters[2].ToInt(-1), !Strings.Compare(function, "$istokcs", true));
                case "$instok":
                    // A fourth parameter that is empty or only spaces becomes -1 before the call.
                    // For example, "  " gives -1, while "3" goes through ToInt and gives 3.
                    return ValidateParams(script, 4, 4, parameters.Count, function, line) ? Tokens.InsTok(parameters[0], parameters[1], parameters[2], string.IsNullOrEmpty(parameters[3].Trim(' ')) ? -1 : parameters[3].ToInt(-1)) : string.Empty;
                case "$token":
                case "$gettok":
                    // $token and $gettok share GetTok, which receives the third parameter both as
                    // a number and as raw text.
                    return ValidateParams(script, 3, 3, parameters.Count, function, line) ? Tokens.GetTok(parameters[0], parameters[1], parameters[2].ToInt(-1), parameters[2]) : string.Empty;
                case "$findtokcs":
                case "$findtok":
                    if (!ValidateParams(script, 3, 4, parameters.Count, function, line)) return string.Empty;
                    // With four parameters, parameters[2] is the first number and parameters[3] is
                    // both the second number and the raw text. With three, the first number
                    // defaults to 1 and parameters[2] fills both remaining roles.
                    return Tokens.FindTok(parameters[0], parameters[1], parameters.Count > 3 ? parameters[2].ToInt(0) : 1, parameters.Count > 3 ? parameters[3].ToInt(-1) : parameters[2].ToInt(-1), parameters.Count > 3 ? parameters[3] : parameters[2], !Strings.Compare(function, "$findtokcs", true));
                case "$deltok":
                    return ValidateParams(script, 3, 3, parameters.Count, function, line) ? Tokens.DelTok(parameters[0], parameters[1], parameters[2].ToInt(-1)) : string.Empty;
                case "$addtokcs":
                case "$addtok":
                    if (!ValidateParams(script, 3, 3, parameters.Count, function, line)) return string.Empty;
                    // An empty third parameter returns an empty string before AddTok is reached.
                    // This check sits after ValidateParams, so no error is shown for it.
                    if (string.IsNullOrEmpty(parameters[2])) return string.Empty;
                    return Tokens.AddTok(parameters[0], parameters[1], parameters[2].ToInt(-1), !Strings.Compare(function, "$addtokcs", true));
                case "$min":
                case "$max":
                    // $min and $max skip ValidateParams entirely and give MinMaxTok the whole
                    // list, so any count is accepted here. The last flag is true only for $min.
                    return Tokens.MinMaxTok(parameters, script, property, Strings.Compare(function, "$min", true));
                case "$prefixuser":
                    // The prefix and editbox identifiers below go to Custom and mostly receive the
                    // script, because their results depend on the calling window.
                    return ValidateParams(script, 2, 3, parameters.Count, function, line) ? Custom.PrefixUser(parameters, script) : string.Empty;
                case "$editboxhistory":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Custom.EditboxHistory(parameters, script, property) : string.Empty;
                case "$prefixemote":
                    return ValidateParams(script, 2, 3, parameters.Count, function, line) ? Custom.PrefixEmote(parameters, script) : string.Empty;
                case "$imagechar":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Custom.ImageChar(parameters) : string.Empty;
                case "$loop":
                    return ValidateParams(script, 3, 3, parameters.Count, function, line) ? Custom.Loop(parameters, script, line) : string.Empty;
                case "$wmiquery":
                    return ValidateParams(script, 2, 4, parameters.Count, function, line) ? Custom.WmiQuery(parameters, property) : string.Empty;
                case "$screenshot":
                    // $screenshot accepts up to seven parameters and receives the script and line
                    // for error reporting.
                    return ValidateParams(script, 1, 7, parameters.Count, function, line) ? Custom.Screenshot(parameters, script, line) : string.Empty;
                case "$windowtitle":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Custom.WindowTitle(parameters) : string.Empty;
                case "$font":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Custom.Font(parameters) : string.Empty;
                case "$invitemenu":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? Custom.InviteMenu(script, parameters) : string.Empty;
                case "$style":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Custom.Style(parameters) : string.Empty;
                case "$menuicon":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Custom.MenuIcon(parameters, script, line) : string.Empty;
                case "$slapsmenu":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Custom.SlapsMenu(parameters, script) : string.Empty;
                case "$diskmenu":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Custom.DiskMenu(parameters) : string.Empty;
                case "$encodingmenu":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Custom.EcnodingMenu(script, parameters) : string.Empty;
                case "$dockpanels":
                    return ValidateParams(script, 1, 5, parameters.Count, function, line) ? Custom.DockPanels(parameters, property, script) : string.Empty;
                case "$keylocked":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Custom.KeyLocked(parameters) : string.Empty;
                case "$screen":
                    // The Sysinfo alias declared in the usings selects the Classes type for these
                    // screen and hardware queries. Each of them requires exactly one parameter.
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Sysinfo.Screen(parameters) : string.Empty;
                case "$screenw":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Sysinfo.ScreenW(parameters) : string.Empty;
                case "$screenh":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Sysinfo.ScreenH(parameters) : string.Empty;
                case "$screenb":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Sysinfo.ScreenB(parameters) : string.Empty;
                case "$screenhz":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Sysinfo.ScreenHz(parameters) : string.Empty;
                case "$audio":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Sysinfo.Audio(parameters) : string.Empty;
                case "$gfx":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Sysinfo.Gfx(parameters) : string.Empty;
                case "$gfxram":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Sysinfo.GfxRam(parameters) : string.Empty;
                case "$ctime":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TimeData.Ctime(parameters) : string.Empty;
                case "$chr":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Chr(parameters) : string.Empty;
                case "$asctime":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? TimeData.AscTime(parameters) : string.Empty;
                case "$calc":
                    // $calc and $calcint receive the script and line ahead of the parameters, so
                    // evaluation errors point at the calling line.
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Calc(script, line, parameters) : string.Empty;
                case "$calcint":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.CalcInt(script, line, parameters) : string.Empty;
                case "$round":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? TextNumbers.Round(parameters) : string.Empty;
                case "$replacecs":
                case "$replace":
                    // function is already lowercase, so the comparison matches only the 'cs' name.
                    // The case-insensitive flag is therefore true for $replace and false for
                    // $replacecs. Three or more parameters are accepted with no upper limit.
                    return ValidateParams(script, 3, -1, parameters.Count, function, line) ? TextNumbers.Replace(parameters, !Strings.Compare(function, "$replacecs", false), script, line) : string.Empty;
                case "$replacexcs":
                case "$replacex":
                    return ValidateParams(script, 3, -1, parameters.Count, function, line) ? TextNumbers.ReplaceX(parameters, !Strings.Compare(function, "$replacexcs", false), script, line) : string.Empty;
                case "$upper":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Upper(parameters) : string.Empty;
                case "$lower":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? TextNumbers.Lower(parameters) : string.Empty;
                case "$mid":
                    return ValidateParams(script, 2, 3, parameters.Count, function, line) ? TextNumbers.Mid(parameters) : string.Empty;
                case "$left":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? TextNumbers.Left(parameters) : string.Empty;
                case "$right":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? TextNumbers.Right(parameters) : string.Empty;
                case "$removecs":
                case "$remove":
                    // $remove follows the same flag rule as $replace, but needs only two
                    // parameters.
                    return ValidateParams(script, 2, -1, parameters.Count, function, line) ? TextNumbers.Remove(parameters, !Strings.Compare(function, "$removecs", false)) : string.Empty;
                case "$len":
                    // $len has no count check; TextNumbers.Len receives the list whatever its
                    // size, including an empty one.
                    return TextNumbers.Len(parameters);
                case "$powmod":
                    return ValidateParams(script, 3, 3, parameters.Count, function, line) ? TextNumbers.PowMod(parameters) : string.Empty;
                case "$modinv":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? TextNumbers.ModInv(parameters) : string.Empty;
                case "$gcd":
                    // $gcd and $lcm need at least two parameters but have no upper limit.
                    return ValidateParams(script, 2, -1, parameters.Count, function, line) ? TextNumbers.Gcd(parameters) : string.Empty;
                case "$lcm":
                    return ValidateParams(script, 2, -1, parameters.Count, function, line) ? TextNumbers.Lcm(parameters) : string.Empty;
                case "$countcs":
                case "$count":
                    // $count and $countcs use the same negated comparison as $replace to choose
                    // case sensitivity. $pos below does the same, but is limited to two or three
                    // parameters.
                    return ValidateParams(script, 2, -1, parameters.Count, function, line) ? TextNumbers.Count(parameters, !Strings.Compare(function, "$countcs", false)) : string.Empty;
                case "$poscs":
                case "$pos":
                    return ValidateParams(script, 2, 3, parameters.Count, function, line) ? TextNumbers.Pos(parameters, !Strings.Compare(function, "$poscs", false)) : string.Empty;
                case "$strip":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? TextNumbers.Strip(parameters) : string.Empty;
                case "$str":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? TextNumbers.Str(script, line, parameters) : string.Empty;
                case "$insert":
                    return ValidateParams(script, 3, 3, parameters.Count, function, line) ? Custom.Insert(parameters) : string.Empty;
                case "$xor":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? TextNumbers.Xor(parameters) : string.Empty;
                case "$exists":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? FilesFolders.Exists(parameters) : string.Empty;
                case "$isfile":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? FilesFolders.IsFile(parameters) : string.Empty;
                case "$fread":
                    return ValidateParams(script, 1, 3, parameters.Count, function, line) ? FileHandling.Fread(script, line, parameters, property) : string.Empty;
                case "$freadex":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? FileHandling.FreadEx(script, line, parameters, property) : string.Empty;
                case "$fopen":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? FileHandling.Fopen(parameters, property) : string.Empty;
                case "$fgetc":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? FileHandling.Fgetc(script, line, parameters) : string.Empty;
                case "$read":
                    return ValidateParams(script, 1, 4, parameters.Count, function, line) ? FilesFolders.Read(script, line, parameters) : string.Empty;
                case "$lof":
                    // $lof ignores the caller's property and always asks File for ".size". This
                    // also shows that properties reach handlers with their leading dot.
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? FilesFolders.File(parameters, ".size") : string.Empty;
                case "$file":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? FilesFolders.File(parameters, property) : string.Empty;
                case "$regex":
                    return ValidateParams(script, 2, 3, parameters.Count, function, line) ? RegularExp.Regex(script, parameters) : string.Empty;
                case "$regbr":
                case "$regml":
                    // $regbr and $regml share Regml, which receives the script so it can read that
                    // script's stored regex matches.
                    return ValidateParams(script, 1, 3, parameters.Count, function, line) ? RegularExp.Regml(script, parameters, property, line) : string.Empty;
                case "$regmlex":
                    return ValidateParams(script, 2, 4, parameters.Count, function, line) ? RegularExp.Regmlex(script, parameters, property, line) : string.Empty;
                case "$regsub":
                    return ValidateParams(script, 4, 5, parameters.Count, function, line) ? RegularExp.Regsub(script, line, parameters) : string.Empty;
                case "$regsubex":
                    return ValidateParams(script, 3, 5, parameters.Count, function, line) ? RegularExp.RegsubEx(script, line, parameters) : string.Empty;
                case "$+":
                    // $+ has no count check; Other.Plus receives the parameters as given together
                    // with the script and line.
                    return Other.Plus(parameters, script, line);
                case "$channel":
                case "$chan":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Classes.Windows.Chan(script, parameters, property) : string.Empty;
                case "$nick":
                    return ValidateParams(script, 2, 4, parameters.Count, function, line) ? NickAddress.Nick(script, parameters, property) : string.Empty;
                case "$vnick":
                    // The next ten cases all call EventNicks with a fixed channel mode. The plain
                    // names pass false for the final argument, and the 'n'-prefixed forms
                    // ($nvnick, $nhnick, $nopnick, $nadmnick, $nonick) pass true for the same
                    // mode.
                    return ValidateParams(script, 2, 3, parameters.Count, function, line) ? NickAddress.EventNicks(script, parameters, Utils.Enums.ChannelModes.Voice, false) : string.Empty;
                case "$hnick":
                    return ValidateParams(script, 2, 3, parameters.Count, function, line) ? NickAddress.EventNicks(script, parameters, Utils.Enums.ChannelModes.Help, false) : string.Empty;
                case "$opnick":
                    return ValidateParams(script, 2, 3, parameters.Count, function, line) ? NickAddress.EventNicks(script, parameters, Utils.Enums.ChannelModes.Op, false) : string.Empty;
                case "$admnick":
                    return ValidateParams(script, 2, 3, parameters.Count, function, line) ? NickAddress.EventNicks(script, parameters, Utils.Enums.ChannelModes.Admin, false) : string.Empty;
                case "$onick":
                    return ValidateParams(script, 2, 3, parameters.Count, function, line) ? NickAddress.EventNicks(script, parameters, Utils.Enums.ChannelModes.Owner, false) : string.Empty;
                case "$nvnick":
                    return ValidateParams(script, 2, 3, parameters.Count, function, line) ? NickAddress.EventNicks(script, parameters, Utils.Enums.ChannelModes.Voice, true) : string.Empty;
                case "$nhnick":
                    return ValidateParams(script, 2, 3, parameters.Count, function, line) ? NickAddress.EventNicks(script, parameters, Utils.Enums.ChannelModes.Help, true) : string.Empty;
                case "$nopnick":
                    return ValidateParams(script, 2, 3, parameters.Count, function, line) ? NickAddress.EventNicks(script, parameters, Utils.Enums.ChannelModes.Op, true) : string.Empty;
                case "$nadmnick":
                    return ValidateParams(script, 2, 3, parameters.Count, function, line) ? NickAddress.EventNicks(script, parameters, Utils.Enums.ChannelModes.Admin, true) : string.Empty;
                case "$nonick":
                    return ValidateParams(script, 2, 3, parameters.Count, function, line) ? NickAddress.EventNicks(script, parameters, Utils.Enums.ChannelModes.Owner, true) : string.Empty;
                case "$envvar":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.Envvar(parameters, property) : string.Empty;
                case "$server":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.Server(parameters, property) : string.Empty;
                case "$lock":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.Lock(parameters) : string.Empty;
                case "$isutf":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Other.IsUtf(parameters) : string.Empty;
                case "$sslhash":
                    return ValidateParams(script, 2, 2, parameters.Count, function, line) ? Other.SslHash(parameters, property, script, line) : string.Empty;
                case "$abook":
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? Abook.AbookIdent(parameters, property) : string.Empty;
                case "$var":
                    // $var receives the script and line so variable lookups use that script's
                    // variable set.
                    return ValidateParams(script, 1, 2, parameters.Count, function, line) ? UserVariables.Vars(parameters, property, script, line) : string.Empty;
                case "$com":
                    return ValidateParams(script, 1, -1, parameters.Count, function, line) ? ComObjects.Com(parameters, script, line, property) : string.Empty;
                case "$comcall":
                    // $comcall needs at least four parameters and passes true as ComCall's first
                    // argument.
                    return ValidateParams(script, 4, -1, parameters.Count, function, line) ? ComObjects.ComCall(true, parameters, script, line) : string.Empty;
                case "$comval":
                    return ValidateParams(script, 2, 4, parameters.Count, function, line) ? ComObjects.ComVal(parameters, script, line, property) : string.Empty;
                case "$auto":
                case "$aop":
                    // $auto and $aop are two names for AopIdent.
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Classes.AutoUserControl.AopIdent(parameters, property) : string.Empty;
                case "$avoice":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Classes.AutoUserControl.VopIdent(parameters, property) : string.Empty;
                case "$protect":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? Classes.AutoUserControl.ProtectIdent(parameters, property) : string.Empty;
                case "$play":
                    // $play has no count check and passes the list, script and property directly.
                    return PlayFiles.PlayIdent(parameters, script, property);
                case "$tempfn":
                    return ValidateParams(script, 1, 1, parameters.Count, function, line) ? FilesFolders.Tempfn(parameters, script, line) : string.Empty;
                case "$??":
                    // The $?? prompt requires two or three parameters before any window is
                    // created.
                    if (!ValidateParams(script, 2, 3, parameters.Count, function, line)) return string.Empty;
                    Form parentForm = WindowControl.GetFormWindow(script.Window);
                    // The popup is attached to the window running the script. When that window
                    // cannot be resolved to a form, or the form is an MDI child, the main form is
                    // used as the owner instead.
                    if (parentForm == null || parentForm.IsMdiChild) parentForm = Options.Options.MainForm;

                    // The static MainForm.Popup reference is set to the new dialog for as long as
                    // the using block runs. Parameter order matters here: parameters[1] is passed
                    // before parameters[0], an optional third parameter is used when present, and
                    // otherwise the slot gets an empty string.
                    using (var popup = MainForm.Popup = new Popup(
                        parentForm,
                        parameters[1],
                        parameters[0],
                        parameters.Count == 3 ? parameters[2] : string.Empty,
                        "e",
                        new List<string>())
                    )
                    {
                        // Only an OK result returns the dialog's text; any other close returns an
                        // empty string. The using statement disposes the popup after the return
                        // value has been computed.
                        return (MainForm.Popup.ShowDialog(MainForm.GetTopForm(parentForm)) != DialogResult.OK ? string.Empty : MainForm.Popup.ResultText);
                    }
                //end dialog

                // backward compatibility
                default:
                    // Names that start with a legacy directory identifier are substituted rather
                    // than looked up. Every occurrence of the prefix is replaced by the folder
                    // path with a trailing slash, and any following text is kept. Because function
                    // was lowercased, the folder is joined to the lowercased remainder.
                    if (function.StartsWith("$mircdir", StringComparison.Ordinal)) return function.Replace("$mircdir", Utils.Files.TrailingSlash(Program.ConfDir));
                    if (function.StartsWith("$adiircdir", StringComparison.Ordinal)) return function.Replace("$adiircdir", Utils.Files.TrailingSlash(Program.ConfDir));
                    if (function.StartsWith("$logdir", StringComparison.Ordinal)) return function.Replace("$logdir", Utils.Files.TrailingSlash(Utils.Logging.LogFolder));
                    if (function.StartsWith("$scriptdir", StringComparison.Ordinal))
                    {
                        // $scriptdir resolves the calling script's own Dir through FindPath before
                        // the trailing slash is added.
                        var scriptdir = Utils.Files.FindPath(script.Dir);
                        return function.Replace("$scriptdir", Utils.Files.TrailingSlash(scriptdir));
                    }
                    // The three sound folder identifiers read fixed keys from
                    // SoundOptions.Folders: "Mp3", "Midi" and "Wave".
                    if (function.StartsWith("$mp3dir", StringComparison.Ordinal)) return function.Replace("$mp3dir", Utils.Files.TrailingSlash(SoundOptions.Folders["Mp3"]));
                    if (function.StartsWith("$mididir", StringComparison.Ordinal)) return function.Replace("$mididir", Utils.Files.TrailingSlash(SoundOptions.Folders["Midi"]));
                    if (function.StartsWith("$wavedir", StringComparison.Ordinal)) return function.Replace("$wavedir", Utils.Files.TrailingSlash(SoundOptions.Folders["Wave"]));
                    // $ferr and $feof return the current FileHandling status strings and ignore
                    // both parameters and property.
                    if (function.StartsWith("$ferr", StringComparison.Ordinal)) return FileHandling.Ferr;
                    if (function.StartsWith("$feof", StringComparison.Ordinal)) return FileHandling.Feof;

                    // find alias function
                    var functionNoSlash = function.Substring(1); // remove $
                    // Slash and dot prefixes after the '$' are stripped so that "$//foo", "$/foo"
                    // and "$.foo" all reduce to "foo".
                    if (functionNoSlash.StartsWith("//", StringComparison.Ordinal)) functionNoSlash = functionNoSlash.Substring(2);
                    else if (functionNoSlash.StartsWith("/", StringComparison.Ordinal)) functionNoSlash = functionNoSlash.Substring(1);
                    else if (functionNoSlash.StartsWith("/.", StringComparison.Ordinal)) functionNoSlash = functionNoSlash.Substring(2);
                    else if (functionNoSlash.StartsWith(".", StringComparison.Ordinal)) functionNoSlash = functionNoSlash.Substring(1);
                    // The name is then normalized to "/foo". This is the form given to FindAlias
                    // and recorded in the call chain below.
                    functionNoSlash = "/" + functionNoSlash;

                    // FindAlias receives the caller's full path as well as the name.
                    var aliasToCall = Scripting.FindAlias(functionNoSlash, script.FullPath);
                    // An alias runs only if one was found, it is not the caller's own CoreScript,
                    // and identifierWarning is set. Otherwise control falls through to the plugin
                    // lookups.
                    if (aliasToCall != null && aliasToCall != script.CoreScript && identifierWarning)
                    {
                        // The parameters are copied into an array, because OnEvent takes string
                        // arrays. The same array is passed in two argument positions.
                        var pars = new string[parameters.Count];
                        for (var i = 0; i < parameters.Count; i++)
                        {
                            pars[i] = parameters[i];
                        }

                        // A new list is built from the caller's Calias chain before the entry is
                        // appended. This keeps the caller's own chain unchanged after the nested
                        // call returns.
                        var cparam = new List<Scripting.Calias>(script.Calias);
                        var calias = new Scripting.Calias();
                        calias.Alias = functionNoSlash;
                        calias.Line = line;
                        calias.Filename = script.FullPath;
                        calias.IsId = true;
                        // FromEditbox is recorded only for the first call in a chain, when the
                        // caller's Calias list is still empty. Deeper nested identifiers do not
                        // inherit it.
                        calias.FromEditbox = script.Calias.Count == 0 && script.FromEditbox;

                        // The child Script built from the alias inherits the editbox and
                        // command-box flags under the same first-level rule, and always takes the
                        // caller's DccFile.
                        var sNew = new Script(aliasToCall);
                        sNew.FromEditbox = script.Calias.Count == 0 && script.FromEditbox;
                        sNew.CmdBox = script.Calias.Count == 0 && script.CmdBox;
                        sNew.DccFile = script.DccFile;

                        cparam.Add(calias);

                        // The child runs with the caller's event, user, channel, server, window,
                        // socket and shared variable sets, but gets a fresh case-insensitive
                        // dictionary for its local variables. The property is passed without its
                        // dot, so ".foo" arrives as "foo".
                        ret = Scripting.OnEvent(sNew, script.EventCode, script.EventId, script.Alias, script.User,
                                                script.Channel, script.Server, script.Window, pars, script.RawMessage, pars, script.RawMessagex,
                                                script.RawBytes, script.ParmMessagex, script.Variables, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                                script.BinaryVariables, script.RunAfter, cparam, script.ModeStructs, script.Socket, script.Dns, script.BlockDebug, false, script.ErrorMsg, true, property.Length > 0 ? property.Substring(1) : string.Empty);

                        // After the child finishes, its global and binary variables, deferred
                        // actions, halt and error state, and label positions are copied back to
                        // the caller. A halt or error raised inside the alias therefore stops or
                        // marks the calling script as well.
                        script.Variables = sNew.Variables;
                        script.BinaryVariables = sNew.BinaryVariables;
                        script.RunAfter = sNew.RunAfter;
                        script.Halt = sNew.Halt;
                        script.FakeHalt = sNew.FakeHalt;
                        script.Error = sNew.Error;
                        script.ErrorMsg = sNew.ErrorMsg;
                        script.LastLabelIndex = sNew.LastLabelIndex;
                        script.LastLabelSubIndex = sNew.LastLabelSubIndex;
                        // Image is copied back only when the child set one, so an alias that sets
                        // no image leaves the caller's image as it was.
                        if (sNew.Image != null)
                            script.Image = sNew.Image;

                        return ret;
                    }

                    // If no alias ran, the first plugin host is asked about the name. All leading
                    // slashes are trimmed from the name before the lookup.
                    if (PluginControl.PluginHost.FindCommand(functionNoSlash.TrimStart('/')))
                    {
                        var pars = new string[parameters.Count];
                        for (var i = 0; i < parameters.Count; i++)
                        {
                            pars[i] = parameters[i];
                        }

                        var form = WindowControl.GetFormWindow(script.Window);
                        // The plugin needs the window wrapper of the calling form. If the script's
                        // window does not resolve to a form, an empty string is returned without
                        // calling the plugin.
                        return form != null ? PluginControl.PluginHost.CallIdentifier(form.WindowWrapper, functionNoSlash.TrimStart('/'), pars) : string.Empty;
                    }

                    // The second plugin host is checked only when the first does not claim the
                    // name, so the first host wins if both register the same identifier.
                    if (PluginControl.PluginHostv2.FindCommand(functionNoSlash.TrimStart('/')))
                    {
                        var pars = new string[parameters.Count];
                        for (var i = 0; i < parameters.Count; i++)
                        {
                            pars[i] = parameters[i];
                        }

                        var form = WindowControl.GetFormWindow(script.Window);
                        return form != null ? PluginControl.PluginHostv2.CallIdentifier(form.WindowWrapperv2, functionNoSlash.TrimStart('/'), pars) : string.Empty;
                    }

                    // most likely not an identifier, used for $%variables
                    if (function.Length > 1 && char.IsDigit(function[1])) return string.Empty;

                    // The unknown-identifier message appears only when both the global
                    // IdentifierWarning option and this call's identifierWarning argument are set.
                    // Otherwise the name fails silently.
                    if (Options.Options.IdentifierWarning && identifierWarning)
                        Scripting.ShowScriptError(script, "No such identifier: " + function, line);
                    // Leaving the switch here sends control to the common empty-string return
                    // below.
                    break;
            }
            // The only path that reaches this line is the default branch after all its lookups
            // have failed. Every matched case returns directly.
            return string.Empty;
        }

        /// <summary>
        /// Counts are checked against min first and then against max, and max is ignored when it is
        /// -1. For example, $left called with three parameters has min 2 and max 2, so it passes
        /// the first test and fails the second with TooManyParameters. Called with none, it fails
        /// the first test with InsufficientParameters.
        /// </summary>
        private static bool ValidateParams(Script script, int min, int max, int parameters, string function, int line)
        {
            if (parameters < min)
            {
                // The message starts with the lowercased function name and uses the localized text
                // from Language, reported against the calling script's line.
                Scripting.ShowScriptError(script, function + ": " + Language.InsufficientParameters, line);
                return false;
            }
            if (max > -1 && parameters > max)
            {
                Scripting.ShowScriptError(script, function + ": " + Language.TooManyParameters, line);
                return false;
            }
            return true;
        }
        #endregion
    }
}
