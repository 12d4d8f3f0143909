/*
 * Acts on the payload of an incoming DCC CTCP request once plugins and ignore rules allow it,
 * dispatching on the first token. RESUME and ACCEPT continue existing file transfers, CHAT and
 * SCHAT start chats, SEND and SSEND offer a download, and any other type is reported as unknown.
 * The args are split into quote-aware tokens: index 1 is the file name or chat argument, index 2
 * the peer address, and index 3 the port or resume offset. With passive DCC on, chat and send
 * first try to complete a pending entry that has no port yet. An offered file is either
 * auto-accepted, subject to the accept or ignore filter and the file-exists policy, or shown in a
 * popup; a non-empty dccFolder overrides the configured download folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.DCC;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Plugins;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Dcc = ZensaLix.IRC.DCC.Dcc;
using User = ZensaLix.IRC.Core.User;

namespace ZensaLix.IRC.Client.Events
{
    using Scripting = ZensaLix.IRC.Scripting.Scripting;

    static class OnDccRequest
    {
        internal static void IRCCore_OnDccRequest(Server server, Channel channel, User user, string command, string args,
            string rawMessage, DateTime localTime, string messageTags, string dccFolder)
        {
            //Change this to eatnone since plugins returning eatall is now bypassing scriptnotify events and on ctcp events.
            EatData eatData = EatData.EatNone;
            //explicit plugin hook
            eatData = PluginHost.GetData(server.ServerWrapper, rawMessage, eatData);

            // The DCC ignore check is matched against the command text only, not the file name.
            if (eatData == EatData.EatAll || IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Dcc, server, channel != null ? channel.Name : string.Empty, command))
            {
                return;//ignore message completly
            }
            // After this point the plugin has not eaten the request, so every branch below acts on
            // it.
            if (eatData > 0) { return; }//halt the raw message

            var mask = user.Mask;
            // The nick is bolded once here for use in every message below.
            var nick = Options.Options.BoldiFyText(user.Nick);
            long filesize;
            // Every message from this handler goes to the CTCP output window derived from the
            // server window, never to a channel.
            var currentWindow = Options.Options.GetOutputWin(EventName.Ctcp, server.Name);

            // Quotes keep a file name with spaces as one token. At least four tokens are required:
            // type, name, address and port.
            var dccContents = Strings.SplitQuotes(args, false);

            if (dccContents.Count < 4)
            {
                Tools.SDebug($"Parse dcc: {rawMessage}");
                // Malformed requests are logged and reported, with the second token when there is
                // one, and then dropped.
                Messages.Insert(null, string.Empty, string.Empty,
                    $"Malformed DCC Request from {nick}: {(dccContents.Count > 1 ? dccContents[1] : string.Empty)}", currentWindow,
                    MessageType.MsgCtcp, -1, localTime);
                return;
            }

            switch (dccContents[0].ToLowerInvariant())
            {
                case "resume":
                    {
                        if (TipsOptions.UseTips && TipsOptions.TipsList[TipsItem.OtherSend] == 1)
                        {
                            Options.Options.MainForm.ShowTip(TipsOptions.TipTimes,
                                Language.DccSend + Environment.NewLine + server.Network,
                                string.Format(Language._0WantsToDccResumeFile1, user.Nick, dccContents[1]),
                                currentWindow, TipsItem.OtherSend, user.Mask, server
                                );
                        }
                        // In RESUME, token 3 is the offset the peer wants to resume from; an
                        // unparsable value gives 0.
                        filesize = Num.ToLong(dccContents[3], 0);//sent resume size
                        // A negative offset is reported, but processing continues. It survives the
                        // clamp below, and the seek step skips it because the seek needs a
                        // positive offset.
                        if (filesize < 0 && eatData != EatData.EatText)
                        {
                            Messages.Insert(null, string.Empty, string.Empty,
                                String.Format(Language.DccResumeInvalidParameters, nick, Options.Options.BoldiFyText(dccContents[1])), currentWindow, MessageType.MsgCtcp, -1, localTime);
                        }
                        // Looks up the transfer with this nick by file name; an unknown file is
                        // reported as invalid and dropped.
                        var transf = Dcc.GetDccFile(true, user.Nick, dccContents[1]);
                        if (transf == null)
                        {
                            Messages.Insert(null, string.Empty, string.Empty,
                                "Invalid DCC " + args + " from :" + nick, currentWindow, MessageType.MsgCtcp, -1, localTime);
                            return;
                        }
                        if (eatData != EatData.EatText) Messages.Insert(null, string.Empty, string.Empty,
                            "DCC RESUME from " + nick + ": " + dccContents[1], currentWindow, MessageType.MsgCtcp, -1, localTime);
                        // The offset is clamped to the data actually available, taken from the
                        // open stream if there is one or else from the file on disk. For example,
                        // a request for 5000 bytes of a 3000-byte file resumes at 3000. If reading
                        // the length throws, the unclamped value is kept.
                        transf.ResumeBytes = filesize;
                        try
                        {
                            if (transf.FileStream != null)
                            {
                                transf.ResumeBytes = Math.Min(transf.ResumeBytes, transf.FileStream.Length);
                            }
                            else if (File.Exists(transf.FilePath))
                            {
                                var fi = new FileInfo(transf.FilePath);
                                transf.ResumeBytes = Math.Min(transf.ResumeBytes, fi.Length);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        try
                        {
                            // Moving the stream and BytesTransfered to the offset makes the send
                            // continue from that point.
                            if (transf.FileStream != null && transf.ResumeBytes > 0)
                            {
                                transf.FileStream.Seek(transf.ResumeBytes, SeekOrigin.Begin);
                                transf.BytesTransfered = transf.ResumeBytes;
                            }
                        }
                        catch
                        {
                        }
                        Options.Options.MainForm.DockManager.EnsureVisible(Options.Options.MainForm.DockManager.TransferMonitor);
                        // The ACCEPT reply echoes the quoted original file name, the transfer's
                        // port and the final offset, plus the passive id when the transfer has
                        // one.
                        var dccCommand = "DCC ACCEPT " + Dcc.Qt(transf.OrgFileName) + " " + transf.HostPort + " " +
                                         transf.ResumeBytes + (!string.IsNullOrEmpty(transf.PassiveId) ? " " + transf.PassiveId : string.Empty);
                        Scripting.ExecuteAlias("/!.ctcp " + transf.Nick + " " + dccCommand, transf.Server.Name);
                    }
                    break;
                case "accept":
                    {
                        if (TipsOptions.UseTips && TipsOptions.TipsList[TipsItem.OtherSend] == 1)
                        {
                            Options.Options.MainForm.ShowTip(TipsOptions.TipTimes,
                                Language.DccSend + Environment.NewLine + server.Network,
                                string.Format(Language._0AcceptedDccSendOfFile1, user.Nick, dccContents[1]),
                                currentWindow, TipsItem.OtherSend, user.Mask, server
                                );
                        }
                        //File accepted!
                        var transf = Dcc.GetDccFile(false, user.Nick, dccContents[1]);
                        // ACCEPT follows a RESUME sent from this side, such as the one built in
                        // the SEND branch below. The transfer is looked up with false as the first
                        // argument, and receiving starts at once.
                        if (transf == null)
                        {
                            Messages.Insert(null, string.Empty, string.Empty,
                                "Invalid DCC " + args + " from :" + nick, currentWindow, MessageType.MsgCtcp, -1, localTime);
                            return;
                        }
                        if (eatData != EatData.EatText) Messages.Insert(null, string.Empty, string.Empty,
                            "DCC ACCEPT from " + nick + ": " + dccContents[1], currentWindow, MessageType.MsgCtcp, -1, localTime);
                        Options.Options.MainForm.DockManager.EnsureVisible(Options.Options.MainForm.DockManager.TransferMonitor);
                        Dcc.Receive(transf);
                        break;
                    }
                case "schat":
                case "chat":
                    {
                        // Token 3 is the chat port; an unparsable value gives 0.
                        var port = Num.ToInt(dccContents[3], 0);
                        var transf = Dcc.GetDccChat(true, user.Nick);
                        // With passive DCC on, an existing chat for this nick that has no port yet
                        // is completed with the peer's address and port and then connected. It is
                        // not treated as a new offer.
                        if (Options.Dcc.UsePassiveDcc && transf != null && transf.HostPort == 0 && port > 0)
                        {
                            transf.HostIp = dccContents[2];
                            transf.HostPort = port;
                            Dcc.ChatSend(transf);
                        }
                        else
                        {
                            if (Options.Dcc.IgnoreDccChat)
                            {
                                Messages.Insert(null, string.Empty, string.Empty,
                                    $"Ignored DCC {dccContents[0]} request from {nick}", currentWindow, MessageType.MsgCtcp, -1, localTime);
                            }
                            else
                            {
                                Utils.Highlights.PlayEventSound(SoundEvent.DccChat, string.Empty);
                                if (TipsOptions.UseTips && TipsOptions.TipsList[TipsItem.OtherChat] == 1)
                                {
                                    Options.Options.MainForm.ShowTip(TipsOptions.TipTimes,
                                        Language.DccChat + Environment.NewLine + server.Network,
                                        string.Format(Language._0WantsToDccChatWithYou, user.Nick),
                                        currentWindow, TipsItem.OtherChat, user.Mask, server
                                        );
                                }
                                // An optional fifth token is passed on as the secure value.
                                var secure = dccContents.Count > 4 ? dccContents[4] : string.Empty;
                                if (Options.Dcc.AutoStartDccChat)
                                {
                                    // PassiveId is incremented and used as this chat's id, and
                                    // DccId on the opened user tab links that tab to the chat.
                                    var id = ++Options.Dcc.PassiveId;
                                    var window = WindowControl.OpenUserTab(server.Name, user.Nick, true);
                                    // If no tab is returned, the chat is not started.
                                    if (window != null)
                                    {
                                        window.DccId = id.ToString();
                                        Dcc.ChatRecive(Dcc.AddDccChat(id.ToString(), user.Nick, dccContents[2], port, server, false, Strings.Compare(dccContents[0], "schat"), secure));
                                        Scripting.ClientMessage(Language.AcknowledgingChatRequest, window.Name);
                                    }
                                }
                                else
                                {
                                    // Without auto-start, the user decides in a popup; the schat
                                    // type is passed as a flag.
                                    var popup = new DccChatPopup(server, user.Nick, dccContents[2], port,
                                        $"{user.Ident}@{user.Host}", secure, Strings.Compare(dccContents[0], "schat"));
                                    popup.Show(MainForm.GetTopForm(Options.Options.MainForm));
                                }
                            }
                        }
                    }
                    break;
                case "ssend":
                case "send":
                    {
                        var port = Num.ToInt(dccContents[3], 0);
                        // The size and ticket tokens are optional, and a missing size counts as 0
                        // bytes.
                        filesize = dccContents.Count > 4 ? Num.ToLong(dccContents[4], 0) : 0;
                        var ticket = dccContents.Count > 5 ? dccContents[5] : string.Empty;
                        var lengthStr = Strings.BytesToReadable(filesize);
                        var transf = Dcc.GetDccFile(true, user.Nick, dccContents[1]);

                        //PSEND
                        if (Options.Dcc.UsePassiveDcc && transf != null && transf.HostPort == 0 && port > 0)
                        {
                            transf.HostIp = dccContents[2];
                            transf.HostPort = port;
                            Dcc.PassiveSend(transf);
                            return;
                        }
                        if (Options.Dcc.IgnoreDccSend)
                        {
                            Messages.Insert(null, string.Empty, string.Empty,
                                $"Ignored DCC {dccContents[0]} request from {nick}", currentWindow, MessageType.MsgCtcp, -1, localTime);
                            return;
                        }

                        if (TipsOptions.UseTips && TipsOptions.TipsList[TipsItem.OtherGet] == 1)
                        {
                            Options.Options.MainForm.ShowTip(TipsOptions.TipTimes,
                                Language.DccGet + Environment.NewLine + server.Network,
                                string.Format(Language._0WantsToDccSendYouFile1, user.Nick, dccContents[1]),
                                currentWindow, TipsItem.OtherGet, user.Mask, server
                                );
                        }

                        Utils.Highlights.PlayEventSound(SoundEvent.DccSend, string.Empty);

                        //dcc accept filter
                        bool ok;
                        // DccIgnoreMethod 0 is an allow list: only names matching one of the
                        // comma-separated DccAccept patterns pass. For example, patterns
                        // *.txt,*.jpg reject a.exe.
                        if (Options.Dcc.EnableDccIgnore && Options.Dcc.DccIgnoreMethod == 0)
                        {
                            ok = false;
                            var patterns = Options.Dcc.DccAccept.Split(',');
                            foreach (
                                var data in
                                    patterns.Where(data => Strings.IsMatch(data, dccContents[1])))
                            {
                                ok = true;
                            }
                            if (!ok)
                            {
                                if (eatData != EatData.EatText)
                                {
                                    Messages.Insert(null, string.Empty, string.Empty,
                                        String.Format(Language.DccSendFrom0Rejected, nick, Options.Options.BoldiFyText(dccContents[1])),
                                        currentWindow, MessageType.MsgCtcp, -1, localTime);
                                }
                                return;
                            }
                        }
                        else if (Options.Dcc.EnableDccIgnore && Options.Dcc.DccIgnoreMethod == 1)
                        {
                            ok = false;
                            // Method 1 is a deny list over DccIgnore patterns, so a match rejects
                            // the file.
                            var patterns = Options.Dcc.DccIgnore.Split(',');
                            foreach (
                                var data in
                                    patterns.Where(data => Strings.IsMatch(data, dccContents[1])))
                            {
                                ok = true;
                            }
                            if (ok)
                            {
                                if (eatData != EatData.EatText)
                                {
                                    Messages.Insert(null, string.Empty, string.Empty,
                                        String.Format(Language.DccSendFrom0Rejected, nick, Options.Options.BoldiFyText(dccContents[1])),
                                        currentWindow, MessageType.MsgCtcp, -1, localTime);
                                }
                                return;
                            }
                        }

                        //Display the DCC SEND event AFTER the scripts have had a chance to halt events = 1
                        if (eatData != EatData.EatText)
                        {
                            Messages.Insert(null, string.Empty, string.Empty,
                                String.Format(Language.DCCGetFrom012, Options.Options.BoldiFyText(dccContents[1]), nick, lengthStr),
                                currentWindow, MessageType.MsgCtcp, -1, localTime);
                        }

                        var fileExists = false;
                        // A folder passed in dccFolder is resolved through FindPath; otherwise the
                        // folder is chosen from the file name and nick. The file name is cleaned
                        // before joining.
                        var directory = !string.IsNullOrEmpty(dccFolder)
                            ? Files.FindPath(dccFolder)
                            : DccFolders.GetFolder(dccContents[1], user.Nick);
                        var fullPath = Files.Combine(directory, Logging.FixLogChars(dccContents[1]));
                        // An error while checking for the file leaves fileExists false.
                        try
                        {
                            if (File.Exists(fullPath))
                            {
                                fileExists = true;
                            }
                        }
                        catch
                        {
                        }

                        // A failure to create the folder is logged and shown in a message box, but
                        // processing continues.
                        if (!Directory.Exists(directory))
                        {
                            try
                            {
                                Directory.CreateDirectory(directory);
                            }
                            catch (Exception ex)
                            {
                                Tools.SDebug($"DccPopup: {ex.Message}");
                                RtlAwareBox.Show(Options.Options.MainForm, string.Format(Language.ThereWasAErrorCreating, ex.Message),
                                    Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }

                        // Auto-accept needs AutoStartDccAll. When AutoStartDcc is also on, the
                        // sender's mask must pass CheckDcChosts for this network; otherwise
                        // control falls through to the popup.
                        if (Options.Dcc.AutoStartDccAll)
                        {
                            if (!Options.Dcc.AutoStartDcc || IrcClient.CheckDcChosts(server.Network, mask))
                            {
                                Options.Options.MainForm.DockManager.EnsureVisible(Options.Options.MainForm.DockManager.TransferMonitor);
                                if (fileExists)
                                {
                                    switch (Options.Dcc.DccFileExists)
                                    {
                                        // File-exists policy 0 leaves the choice to a popup, even
                                        // for auto-accepted offers.
                                        case 0: //Display popup on file already exists
                                            {
                                                //DisplayPopup
                                                var popup = new DccPopup(dccContents[1], filesize, user.Nick, dccContents[2],
                                                    port, ticket, server, false,
                                                    $"{user.Ident}@{user.Host}", true,
                                                    false, dccFolder);
                                                popup.Show(MainForm.GetTopForm(Options.Options.MainForm));
                                            }
                                            break;
                                        case 1: //Resume automatically on file exists
                                            {
                                                var file = new FileInfo(fullPath);
                                                // A local file larger than the offered size is
                                                // reported as an invalid offer and dropped.
                                                if (file.Length > filesize)
                                                {
                                                    if (eatData != EatData.EatText)
                                                    {
                                                        Messages.Insert(null, string.Empty, string.Empty,
                                                            String.Format(Language.DccSendInvalidParameters, nick, Options.Options.BoldiFyText(dccContents[1])),
                                                            currentWindow, MessageType.MsgCtcp, -1, localTime);
                                                    }
                                                    return;
                                                }
                                                // The entry is recorded as SGET for ssend and GET
                                                // otherwise, with the ssend flag and the ticket
                                                // passed along.
                                                var d = Dcc.AddDccFile(user.Nick, dccContents[2], port, dccContents[1],
                                                    fullPath, server, filesize, false, Strings.Compare(dccContents[0], "ssend") ? "SGET" : "GET",
                                                    Strings.Compare(dccContents[0], "ssend"), ticket);
                                                if (d != null)
                                                {
                                                    // Resume starts DccResumeBytes before the end of the
                                                    // local file and never below 0. For example, 10000
                                                    // local bytes with 1024 gives 8976. Only the RESUME
                                                    // request is sent here, and receiving starts when
                                                    // the peer's ACCEPT arrives.
                                                    d.ResumeBytes = Math.Max(0, file.Length - Options.Dcc.DccResumeBytes);
                                                    var dccCommand = "DCC RESUME " + Dcc.Qt(dccContents[1]) + " " + port +
                                                                     " " + d.ResumeBytes + (!string.IsNullOrEmpty(ticket)
                                                                         ? " " + ticket
                                                                         : string.Empty);
                                                    Scripting.ExecuteAlias("/!.ctcp " + d.Nick + " " + dccCommand, d.Server.Name);
                                                }
                                            }
                                            break;
                                        case 2: //Overwrite
                                            {
                                                //Delete any existing file
                                                try
                                                {
                                                    // If the delete fails and the file is still there,
                                                    // the request is dropped rather than received over
                                                    // it.
                                                    File.Delete(fullPath);
                                                }
                                                catch (Exception)
                                                {
                                                }
                                                if (File.Exists(fullPath))
                                                {
                                                    Tools.SDebug("DCC file already exists: " + fullPath);
                                                    return;
                                                }
                                                Dcc.Receive(Dcc.AddDccFile(user.Nick, dccContents[2], port, dccContents[1],
                                                    fullPath, server, filesize, false, Strings.Compare(dccContents[0], "ssend") ? "SGET" : "GET",
                                                    Strings.Compare(dccContents[0], "ssend"), ticket));
                                            }
                                            break;
                                    }
                                }
                                else //file not found start accepting
                                {
                                    // With no local file, receiving starts immediately.
                                    Dcc.Receive(Dcc.AddDccFile(user.Nick, dccContents[2], port, dccContents[1],
                                        fullPath, server, filesize, false, Strings.Compare(dccContents[0], "ssend") ? "SGET" : "GET",
                                        Strings.Compare(dccContents[0], "ssend"), ticket));
                                }
                                // Auto-accepted offers never reach the popup below.
                                return;
                            }
                        }
                        // The main window is restored first, so the popup appears over a visible
                        // window.
                        if (Options.Options.MainForm.WindowState == FormWindowState.Minimized || !Options.Options.MainForm.Visible)
                        {
                            Options.Options.MainForm.MainFormToggleDisplay(Options.Options.MainForm, EventArgs.Empty);
                        }
                        //DisplayPopup
                        {
                            var popup = new DccPopup(dccContents[1], filesize, user.Nick, dccContents[2], port, ticket, server, false,
                                $"{user.Ident}@{user.Host}", false,
                                Strings.Compare(dccContents[0], "ssend"), dccFolder);
                            popup.Show(MainForm.GetTopForm(Options.Options.MainForm));
                        }
                    }
                    break;
                default:
                    // Unknown DCC types are shown with the full command and args, attributed to
                    // the sender's nick.
                    var info = Options.Options.BoldiFyText(args.Length > 0
                        ? string.Format("{0} {1}", command, args)
                        : command);
                    Messages.Insert(user.Nick, string.Empty, string.Empty,
                        String.Format(Language.UnknownCTCP0From1, info, nick), currentWindow, MessageType.MsgCtcp, -1, localTime);
                    break;
            }
        }
    }
}
