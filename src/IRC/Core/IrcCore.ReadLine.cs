/*
 * Parses one line received from an IRC server and turns it into state changes and events. ReadLine
 * strips the IRCv3 tag block (reading its label, batch, account and time tags), lets the batch
 * queue take lines tagged with a batch, and collects the trailing text. It then dispatches on the
 * command: a few unprefixed commands are handled first, and every other line has its prefix
 * resolved to a User in the server's user table before a switch on the command word or numeric.
 * The branches update Server, Channel, ChannelUser and User state, send replies such as PONG, CAP
 * and AUTHENTICATE, and either raise handlers on the UI thread through MainForm.Invoke or pass the
 * line to InsertRaw; lines marked unhandled get a generic OnRaw. Exceptions are reported through
 * WriteLine, after which the label is released, OnReadLine is raised and the rawlog buffer is
 * updated, unless an early return skipped those last steps.
 */
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Client.Events;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Core.IRCv3;
using ZensaLix.IRC.Core.IRCv3.Sasl;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ZensaLix.IRC.Core
{
    internal sealed partial class IrcCore
    {
        //Starting Point for processing IRC events.
        internal void ReadLine(object sender, ServerEventArgs.ReadLineEventArgs e)
        {
            // Declared outside the try block because the label cleanup after the catch reads both;
            // currlabel stays empty when the line has no label tag, and currbatch stays empty when
            // it has no batch tag.
            var currlabel = string.Empty;
            var currbatch = string.Empty;
            try
            {
                // serverLine begins as the parsed line and is replaced below when a tag block is
                // removed; e.RawLine is never changed and is what the handlers, the batch queue,
                // the error report and the rawlog receive.
                var serverLine = e.Line;
                // An empty line returns from inside the try, so the label cleanup, OnReadLine and
                // the rawlog update at the end of the method do not run for it.
                if (string.IsNullOrEmpty(serverLine))
                    return;

                // The split on single spaces keeps empty items where spaces are doubled. Example:
                // ':bob!b@host PRIVMSG #c :hi there' gives ':bob!b@host', 'PRIVMSG', '#c', ':hi',
                // 'there', so param[0] is the prefix and param[1] the command whenever a prefix is
                // present.
                var param = serverLine.Split(' ');
                if (param.Length == 0)
                    return;

                // Both times start at the arrival moment in UTC. A time tag replaces serverTime,
                // and replaces localTime only when the server is set to use server time, so
                // otherwise handlers keep seeing the arrival time.
                var serverTime = DateTime.UtcNow;
                var localTime = DateTime.UtcNow;
                // Holds the tag block without its leading '@'; it stays empty for untagged lines
                // and is passed on unchanged to the handlers, InsertRaw and ChangeIal.
                var messageTags = string.Empty;
                var account = string.Empty; // data from the account message tag
                // Set as soon as a time tag is seen, even when its value fails to parse, so
                // handlers know the stamp came from the server.
                var serverStamp = false;

                // A leading '@' marks the IRCv3 tag block. Example: '@time=X;label=7 :bob!b@host
                // PRIVMSG #c :hi' leaves messageTags 'time=X;label=7' and serverLine ':bob!b@host
                // PRIVMSG #c :hi', which is split again so the prefix moves back to param[0].
                if (param[0].StartsWith("@", StringComparison.Ordinal))
                {
                    // Substring(1) drops only the '@'; the ';' separators inside the block are
                    // left for MessageTags.Split.
                    messageTags = param[0].Substring(1);
                    // Joining from index 1 removes only the tag block; a line made of nothing but
                    // tags becomes an empty string, whose split yields one empty item.
                    serverLine = string.Join(" ", param, 1, param.Length - 1);
                    param = serverLine.Split(' ');

                    // Tags are matched by key prefix ignoring case, and the text after the '=' is
                    // kept; when a key appears twice the later tag wins because each match
                    // overwrites the variable.
                    foreach (var itag in MessageTags.Split(messageTags))
                    {
                        // Substring(6) skips the six characters of 'label=', so 'label=7' gives
                        // '7'; the batch tag below uses the same length, and the account tag skips
                        // eight.
                        if (itag.StartsWith("label=", StringComparison.OrdinalIgnoreCase))
                            currlabel = itag.Substring(6);
                        // The batch value is the reference a server opened earlier with a 'BATCH
                        // +reference' line; it decides both the queueing below and whether the
                        // label is released at the end.
                        if (itag.StartsWith("batch=", StringComparison.OrdinalIgnoreCase))
                            currbatch = itag.Substring(6);
                        // The account value is applied to the sender's User once the prefix is
                        // resolved, so every tagged line from a user refreshes the stored account.
                        if (itag.StartsWith("account=", StringComparison.OrdinalIgnoreCase))
                            account = itag.Substring(8);
                        if (itag.StartsWith("time=", StringComparison.OrdinalIgnoreCase))
                        {
                            // The ISO form is loosened for DateTime.TryParse by turning the 'T'
                            // separator into a space and dropping the 'Z', so the parsed value
                            // carries no UTC kind. When parsing fails TryParse sets serverTime to
                            // DateTime.MinValue, and localTime too when server time is in use.
                            DateTime.TryParse(itag.Substring(5 /* "time=".Length */).Replace("T", " ").Replace("Z", string.Empty), out serverTime);
                            if (e.Server.UsingServerTime)
                                localTime = serverTime;
                            serverStamp = true;
                        }
                    }
                }

                if (param.Length == 0)
                    return;

                // Lines are queued only once the batch capability is acknowledged and the line
                // carries a batch tag. When Batches.Queue reports true the line is held and
                // processing stops; the return also skips the label cleanup, OnReadLine and the
                // rawlog update. The BATCH case below hands the reference to Batches.Proccess when
                // the server closes the batch.
                if (e.Server.HasBatch && !string.IsNullOrEmpty(currbatch))
                {
                    var batch = IRCv3.Batches.Queue(e.Server, currbatch, e.Line, e.RawLine);
                    if (batch)
                        return;
                }

                var message = string.Empty;
                // record turns true at the first item starting with ':' and stays true, so later
                // items that also start with ':' are copied unchanged.
                var record = false;
                var stringBuilder = new StringBuilder();
                // The loop rebuilds the trailing parameter: every item from the first one after
                // param[0] that starts with ':', joined again with single spaces and with that
                // first colon removed. Example: items ':hi', '', 'there' give 'hi  there', so
                // doubled spaces survive. Starting at index 1 keeps the prefix out, and without a
                // colon item the message stays empty.
                for (int i = 1; i < param.Length; i++)
                {
                    string item = param[i];
                    if (!record)
                    {
                        if (!string.IsNullOrEmpty(item) && item[0] == ':')
                        {
                            record = true;
                            stringBuilder.Append(item.Substring(1));
                            // A space follows every copied item except the last, so the rebuilt
                            // text never ends with an added space.
                            if (i < param.Length - 1)
                                stringBuilder.Append(' ');
                        }
                    }
                    else
                    {
                        stringBuilder.Append(item);
                        if (i < param.Length - 1)
                            stringBuilder.Append(' ');
                    }
                }
                // message is the trailing text every branch below starts from; several cases
                // rebuild or overwrite it from param for their own layout.
                message = stringBuilder.ToString();

                // ignore is handed to InsertRaw and most handlers. Branches set it when a line
                // answers something the client started itself, such as capability negotiation,
                // SASL, channel syncs or notify checks, so those lines can stay out of view.
                var ignore = false;

                //AUTHENTICATE
                //Sasl
                if (Strings.Compare(param[0], "AUTHENTICATE", true))
                {
                    // The exchange is hidden only while the client has a SASL request pending; an
                    // AUTHENTICATE arriving at any other time is shown.
                    ignore = e.Server.SaslSent;
                    // InsertRaw runs the handlers synchronously on the UI thread through
                    // MainForm.Invoke. This reader waits until they return, so events keep the
                    // order in which lines arrived. Every event below uses the same pattern.
                    InsertRaw(param, false, serverLine, e, null, ignore,
                                  localTime, serverTime, serverStamp, messageTags, string.Empty, string.Empty, 1);
                    // A reply goes out only while SaslSent is set, and its content depends on the
                    // login method; '+' is the answer whenever no better one is built.
                    if (e.Server.SaslSent)
                    {
                        string data = "+";
                        // PLAIN sends base64 of username, NUL, username, NUL, password, with the
                        // login name filling both identity fields. Example: username 'a' and
                        // password 'b' give the five bytes 'a\0a\0b', encoded as 'YQBhAGI='.
                        if (e.Server.LoginMethod == LoginMethod.Sasl)
                        {
                            // LoginInfo pairs the server entry's login name and password for the
                            // encoding below.
                            var login = new LoginInfo(e.Server.LoginUsername, e.Server.LoginPassword);
                            data = Convert.ToBase64String(Encoding.UTF8.GetBytes(login.Username + '\0' + login.Username + '\0' + login.Password));

                            // The encoded text is cut into 400-byte pieces, one AUTHENTICATE line
                            // each. Base64 is ASCII, so bytes and characters match: a
                            // 1000-character string goes out as 400, 400 and 200 characters,
                            // turned back into text with UTF-8.
                            var chunks = e.Server.Encoding.GetBytes(data).ToChunks(400);
                            for (var i = 0; i < chunks.Count; i++)
                                e.Server.SendRaw("AUTHENTICATE " + Encoding.UTF8.GetString(chunks[i].ToArray(), 0, chunks[i].Count), false, true);
                            // An empty payload yields no pieces, so a lone '+' is sent to answer
                            // the server's request.
                            if (chunks.Count == 0)
                                e.Server.SendRaw("AUTHENTICATE +", false, true);
                        }
                        else if (e.Server.LoginMethod == LoginMethod.Scram)
                        {
                            // With no mechanism object the reply stays '+'. A server argument
                            // starting with '+' asks the mechanism for its opening message through
                            // Challenge with an empty string; any other argument is passed to
                            // Challenge as the server's data.
                            if (e.Server.SaslMechanism != null)
                            {
                                if (param.Length > 1 && param[1].StartsWith("+", StringComparison.Ordinal))
                                {
                                    try
                                    {
                                        data = e.Server.SaslMechanism.Challenge(string.Empty);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failing Challenge is only passed to Tools.SDebug; data
                                        // keeps '+' and that is what the server receives.
                                        Tools.SDebug("SASL SCRAM error: " + ex.Message);
                                    }
                                }
                                else if (param.Length > 1 && e.Server.SaslMechanism != null)
                                {
                                    try
                                    {
                                        data = e.Server.SaslMechanism.Challenge(param[1]);
                                    }
                                    catch (Exception ex)
                                    {
                                        Tools.SDebug("SASL SCRAM error: " + ex.Message);
                                    }

                                    // Once the mechanism reports the exchange complete, '+' is
                                    // sent in place of whatever Challenge returned.
                                    if (e.Server.SaslMechanism.IsAuthenticated)
                                        data = "+";
                                }
                            }
                            // SCRAM replies go out as one line, without the 400-byte chunking used
                            // for PLAIN.
                            e.Server.SendRaw("AUTHENTICATE " + data, false, true);
                        }
                        else
                        {
                            // Not selected (as in none)
                            e.Server.SendRaw("AUTHENTICATE +", false, true);
                        }
                    }
                }

                //TAGMSG
                else if (Strings.Compare(param[0], "TAGMSG", true))
                {
                    // An unprefixed TAGMSG carries only tags, so it is always hidden.
                    ignore = true;
                    InsertRaw(param, false, serverLine, e, null, ignore,
                                  localTime, serverTime, serverStamp, messageTags, string.Empty, string.Empty, 1);
                }

                //ERROR
                else if (Strings.Compare(param[0], "ERROR", true))
                {
                    // OnError gets a null user because an unprefixed ERROR names no sender; the
                    // reader waits for the handler before checking the quit state.
                    Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                    {
                        OnError.IRCCore_OnError(e.Server, null, "ERROR", message, serverLine, e.RawLine, ignore,
                                                localTime, serverTime, serverStamp, messageTags);
                    }));

                    // The socket is closed here only when a quit was already under way, for
                    // example after the KILL case set IsQutting; any other ERROR is only reported.
                    if (e.Server.IsConnected && e.Server.IsQutting)
                        e.Server.Disconnect(false);
                }

                //TOPIC
                else if (Strings.Compare(param[0], "TOPIC", true))
                {
                    // An unprefixed TOPIC takes the channel from param[1] and the topic from the
                    // trailing text. Example: 'TOPIC #c :new text' stores 'new text' on #c.
                    string channelName = param.Length > 1 ? TrimColon(param[1]) : string.Empty;

                    User user2;
                    // The setter is taken to be the server itself, looked up by HostFromServ,
                    // which the 001 case fills; without a stored entry a new User is built but not
                    // added to the table.
                    if (e.Server.Users.ContainsKey(e.Server.HostFromServ))
                        user2 = e.Server.Users[e.Server.HostFromServ];
                    else
                        user2 = new User(e.Server.HostFromServ, e.Server);

                    // The stored topic changes before the Topic event, so handlers see the new
                    // topic.
                    if (!e.Server.Channels.ContainsKey(channelName))
                    {
                        // An unknown channel is only written out with WriteLine; the Topic event
                        // below still fires with the channel name, so handlers must cope with a
                        // channel that is not in the table.
                        WriteLine(e.Server, string.Format("TOPIC - channel doesn't exist {0}", channelName));
                    }
                    else
                    {
                        // The topic is stored before the handler runs, so the handler reads the
                        // new value from the Channel.
                        e.Server.Channels[channelName].Topic = message;
                    }

                    Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                    {
                        OnTopic.IRCCore_OnTopic(e.Server, channelName, user2, message, serverLine, e.RawLine,
                                                localTime, serverTime, serverStamp, messageTags);
                    }));
                }

                // PING
                else if (param.Length > 0 && Strings.Compare(param[0], "PING", true))
                {
                    // The token is echoed as received, colon included: 'PING :abc' is answered
                    // with 'PONG :abc', and a bare 'PING' with 'PONG ' and no token. The reply
                    // goes out before the OnPing handler runs.
                    e.Server.SendRaw("PONG " + (param.Length > 1 ? param[1] : string.Empty), false, true);
                    Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                    {
                        OnPing.IRCCore_OnPing(e.Server, message, serverLine, e.RawLine, localTime, serverTime,
                                                messageTags);
                    }));
                }

                // PONG
                else if (param.Length > 0 && Strings.Compare(param[0], "PONG", true))
                {
                    // Lag is measured only for a PONG answering the client's own PING; clearing
                    // HasSentPing first means a second PONG does not overwrite the value. Example:
                    // PingSent at T and this line read at T plus 180 ms give Lag 180 ms.
                    if (e.Server.HasSentPing)
                    {
                        // calculate Lag and fire OnLag event
                        e.Server.HasSentPing = false;
                        var pongrec = DateTime.UtcNow;
                        // PongRec keeps the moment the reply was read, the end point of the Lag
                        // span.
                        e.Server.PongRec = pongrec;
                        e.Server.Lag = pongrec - e.Server.PingSent;
                        // OnLag is raised on the thread running ReadLine, not through
                        // MainForm.Invoke, and only while the connection is up.
                        if (e.Server.IsConnected && OnLag != null)
                            OnLag.Invoke(e.Server, EventArgs.Empty);
                    }
                    Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                    {
                        OnPong.IRCCore_OnPong(e.Server, message, serverLine, e.RawLine, localTime, serverTime,
                                                messageTags);
                    }));
                }

                // Other
                else
                {
                    // Every line not matched above lands here, including unprefixed lines with
                    // other commands; their command word then sits in param[0] and is resolved
                    // like a nick, and the generic output at the end reads the command from
                    // param[0] for them.
                    string from;

                    // prefix is Nick!ident@hostname
                    string _from = param[0];
                    User user;

                    bool raw = false;

                    // A prefix holding both '!' and '@' is split into nick, ident and host.
                    // Example: ':bob!b@host' has '!' at index 4 and '@' at 6, giving ident 'b',
                    // host 'host' and nick ':bob', whose leading colon is removed.
                    int index1 = _from.IndexOf("!", StringComparison.Ordinal);
                    int index2 = _from.IndexOf("@", StringComparison.Ordinal);
                    if (index1 > -1 && index2 > -1)
                    {
                        var ident = _from.Substring(index1 + 1, index2 - index1 - 1);
                        var hostname = _from.Substring(index2 + 1, _from.Length - index2 - 1);
                        from = _from.Substring(0, index1);
                        from = from[0] == ':' ? from.Substring(1) : from;

                        // A nick seen for the first time gets a User carrying the prefix's ident
                        // and host and the next value of the shared NickAddress.IalId counter, so
                        // each User created here takes a new id.
                        if (!e.Server.Users.ContainsKey(from))
                        {
                            user = new User(from, e.Server);
                            user.Ident = ident;
                            user.Host = hostname;
                            user.IalId = ++NickAddress.IalId;
                            e.Server.Users.Add(from, user);
                        }
                        else
                        {
                            user = e.Server.Users[from];
                            // For a known nick, ChangeIal receives the prefix's ident and host
                            // with the User's current real name, account, away and bot state, so
                            // only the address can change.
                            ChangeIal(user, ident, hostname, user.RealName, user.AccountName,
                                        user.IsAway, user.IsBot, serverLine, e.RawLine, messageTags, serverTime,
                                        serverStamp, user.AwayMessage);
                            // ChangedNickCasing gets the nick as spelled in this prefix, so the
                            // stored User can follow a change in letter case.
                            ChangedNickCasing(user, from);
                        }
                    }

                    // prefix is only a nickname <sometimes ircd only sends the nickname without hostname info>
                    else
                    {
                        // A prefix without both '!' and '@' is a bare nick or a server name. Every
                        // colon is removed, not only the first, and the name is stored as both
                        // nick and host. Example: ':irc.host' becomes a User 'irc.host' whose Host
                        // is 'irc.host'.
                        var us = param[0].Replace(":", string.Empty);
                        if (!e.Server.Users.ContainsKey(us))
                        {
                            user = new User(us, e.Server);
                            user.Host = us;
                            user.IalId = ++NickAddress.IalId;
                            e.Server.Users.Add(us, user);
                        }
                        else
                        {
                            user = e.Server.Users[us];
                        }

                        // from is read back from the stored User, so it carries the spelling kept
                        // in the table rather than the one in this prefix.
                        from = e.Server.Users[us].Nick;
                    }

                    // The account tag updates the sender's account on any prefixed line, before
                    // the command is looked at, keeping every other field as stored.
                    if (user != null && !string.IsNullOrEmpty(account))
                        ChangeIal(user, user.Ident, user.Host, user.RealName, account,
                                user.IsAway, user.IsBot, serverLine, e.RawLine, messageTags, serverTime,
                                serverStamp, user.AwayMessage);

                    // Both stay empty for every command except CHGHOST, which fills them with the
                    // address before the change; they reach InsertRaw and OnRaw.
                    string address = string.Empty;
                    string fulladdress = string.Empty;

                    // A prefix with no command ends processing here; the return also skips the
                    // label cleanup, OnReadLine and rawlog steps after the try block.
                    if (param.Length <= 1)
                        return;

                    // Shared by the JOIN, WHO and NAMES cases, which store the ChannelUser they
                    // work on.
                    ChannelUser channelUser = null;
                    // Set by cases that want the generic formatting after the switch; the default
                    // case sets it for every command not listed.
                    var unhandled = false;

                    // Commands are compared after ToUpperInvariant, and numerics as the
                    // three-digit strings they arrive as.
                    switch (param[1].ToUpperInvariant())
                    {
                        // AUTHENTICATE
                        case "AUTHENTICATE":
                            // The prefixed AUTHENTICATE repeats the steps of the unprefixed branch
                            // at the top, reading the server's argument from param[2] instead of
                            // param[1].
                            ignore = e.Server.SaslSent;
                            {
                                InsertRaw(param, raw, serverLine, e, user, ignore,
                                              localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                                if (e.Server.SaslSent)
                                {
                                    string data = "+";
                                    if (e.Server.LoginMethod == LoginMethod.Sasl)
                                    {
                                        var login = new LoginInfo(e.Server.LoginUsername, e.Server.LoginPassword);
                                        data = Convert.ToBase64String(Encoding.UTF8.GetBytes(login.Username + '\0' + login.Username + '\0' + login.Password));

                                        // Same 400-byte chunking as the unprefixed branch: each
                                        // piece goes out as its own AUTHENTICATE line.
                                        var chunks = e.Server.Encoding.GetBytes(data).ToChunks(400);
                                        for (var i = 0; i < chunks.Count; i++)
                                            e.Server.SendRaw("AUTHENTICATE " + Encoding.UTF8.GetString(chunks[i].ToArray(), 0, chunks[i].Count), false, true);
                                        if (chunks.Count == 0)
                                            e.Server.SendRaw("AUTHENTICATE +", false, true);
                                    }
                                    else if (e.Server.LoginMethod == LoginMethod.Scram)
                                    {
                                        if (e.Server.SaslMechanism != null)
                                        {
                                            if (param.Length > 2 && param[2].StartsWith("+", StringComparison.Ordinal))
                                            {
                                                try
                                                {
                                                    data = e.Server.SaslMechanism.Challenge(string.Empty);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Tools.SDebug("SASL SCRAM error: " + ex.Message);
                                                }
                                            }
                                            else if (param.Length > 2 && e.Server.SaslMechanism != null)
                                            {
                                                try
                                                {
                                                    data = e.Server.SaslMechanism.Challenge(param[2]);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Tools.SDebug("SASL SCRAM error: " + ex.Message);
                                                }

                                                if (e.Server.SaslMechanism.IsAuthenticated)
                                                    data = "+";
                                            }
                                        }
                                        // As in the unprefixed branch, a missing mechanism or a
                                        // failed Challenge leaves '+' as the answer.
                                        e.Server.SendRaw("AUTHENTICATE " + data, false, true);
                                    }
                                    else
                                    {
                                        // Not selected (as in none)
                                        e.Server.SendRaw("AUTHENTICATE +", false, true);
                                    }
                                }
                            }
                            break;

                        // KILL
                        case "KILL":
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                // OnKill gets the prefix User, which for this command is the
                                // sender of the KILL.
                                OnKill.IRCCore_OnKill(e.Server, user, message, localTime, messageTags);
                            }));
                            // Setting IsQutting after the handler returns makes the server's
                            // following ERROR line close the connection in either ERROR branch.
                            e.Server.IsQutting = true;
                            break;

                        // NOTICE
                        case "NOTICE":
                        {
                            // The target is colon-trimmed; only a target containing '#' goes
                            // through StripPrefixfromNick, so nick targets are looked up exactly
                            // as sent.
                            var notice_target = param.Length > 2 ? TrimColon(param[2]) : string.Empty;
                            notice_target = notice_target.IndexOf("#", StringComparison.Ordinal) > -1 ? StripPrefixfromNick(notice_target, e.Server) : notice_target;

                            // labelit is true when labeled-response is off, or when this line's
                            // label is one the client stored in Labels. selfecho also needs
                            // echo-message in use and the sender to be the client's own nick,
                            // which tells an echo of the client's own notice apart from notices by
                            // others.
                            var labelit = !e.Server.HasLabel || e.Server.Labels.Contains(currlabel);
                            var selfecho = (e.Server.UsingEchoMessage
                                && user != null && Strings.Compare(user.Nick, e.Server.Nick, true)) && labelit;

                            // A CTCP reply is wrapped in \x01. Example: "\x01PING 123\x01" gives
                            // args ["PING", "123"], a CTCP reply PING with "123".
                            // Split always returns at least one item, so args[0] exists even for a
                            // lone "\x01".
                            if (message.StartsWith('\x01'.ToString(), StringComparison.Ordinal))
                            {
                                var tmpx = new
                                {
                                    args = message.Substring(1, message.Length - 1).Split(' ')
                                };
                                if (tmpx.args.Length > 0)
                                {
                                    // A trailing 0x01 is removed from the last word only when
                                    // present, so an unterminated CTCP is still accepted. Example:
                                    // '\x01VERSION' gives args ['VERSION'].
                                    if (tmpx.args[tmpx.args.Length - 1].EndsWith('\x01'.ToString(), StringComparison.Ordinal))
                                        tmpx.args[tmpx.args.Length - 1] = tmpx.args[tmpx.args.Length - 1].Substring(0,
                                                                                                                    tmpx.args[tmpx.args.Length - 1].Length - 1);
                                }
                                if (selfecho)
                                {
                                    Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                    {
                                        // The channel argument is the Channel only when the target
                                        // is a known channel, otherwise null; the CTCP command is
                                        // upper-cased and the remaining words are rejoined with
                                        // single spaces.
                                        OnEchoMessageCtcpReply.IRCCore_OnEchoMessageCtcpReply(e.Server, e.Server.Channels.ContainsKey(notice_target) ? e.Server.Channels[notice_target] : null,
                                           user, tmpx.args[0].ToUpper(), tmpx.args.Length > 1 ? string.Join(" ", tmpx.args, 1, tmpx.args.Length - 1) : string.Empty, serverLine, e.RawLine, localTime, serverTime, serverStamp, messageTags);
                                    }));
                                }
                                else
                                {
                                    Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                    {
                                        OnCtcpReply.IRCCore_OnCtcpReply(e.Server, e.Server.Channels.ContainsKey(notice_target) ? e.Server.Channels[notice_target] : null,
                                           user, tmpx.args[0].ToUpper(), tmpx.args.Length > 1 ? string.Join(" ", tmpx.args, 1, tmpx.args.Length - 1) : string.Empty, serverLine, e.RawLine, localTime, serverTime, serverStamp, messageTags);
                                    }));
                                }
                            }
                            else
                            {
                                // For an ordinary notice the branches are tried in this order: the
                                // client's own echo, a known channel, a notice from a full
                                // nick!ident@host prefix, and last a server notice.
                                if (selfecho)
                                {
                                    Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                    {
                                        // The echo handler gets the target text rather than a
                                        // Channel, so it covers echoes to channels and to nicks
                                        // alike.
                                        OnEchoMessageNotice.IRCCore_OnEchoMessageNotice(e.Server, notice_target, message, serverLine, e.RawLine,
                                           localTime, serverTime, serverStamp, messageTags);
                                    }));
                                }
                                else
                                {
                                    if (e.Server.Channels.ContainsKey(notice_target))
                                    {
                                        if (user != null)
                                        {
                                            if (e.Server.Channels.ContainsKey(notice_target))
                                            {
                                                var c = e.Server.Channels[notice_target];
                                                // Only a sender who is a member of the channel gets
                                                // IdleTime reset to the current UTC time.
                                                if (c.Users.ContainsKey(user.Nick)) c.Users[user.Nick].IdleTime = DateTime.UtcNow;
                                            }
                                        }

                                        // NOTICE on Channel
                                        Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                        {
                                            // The channel lookup cannot fail here because the
                                            // branch was entered on ContainsKey for the same
                                            // target.
                                            OnChannelNotice.IRCCore_OnChannelNotice(e.Server, e.Server.Channels[notice_target], user, message,
                                               serverLine, e.RawLine, localTime, serverTime, serverStamp, messageTags);
                                        }));
                                    }
                                    // checks for Q challenge auth
                                    else if (param[0].IndexOf("!", StringComparison.Ordinal) > -1)
                                    {
                                        // A notice to the client's own nick is checked for a
                                        // challenge from the nick Q before it is shown.
                                        if (Strings.Compare(notice_target, e.Server.Nick, true))
                                        {
                                            if (Strings.Compare(from, "Q", true))
                                            {
                                                // The text must start with the word CHALLENGE and
                                                // the line must have more than five items; param[3]
                                                // is that first word with its colon, and param[4] is
                                                // the challenge value. The reply is sent only while
                                                // ChallengeSent is set.
                                                if (e.Server.ChallengeSent && param.Length > 5 &&
                                                    Strings.Compare(TrimColon(param[3]), "CHALLENGE", true))
                                                {
                                                    // The same login name and password as SASL are used
                                                    // to compute the answer.
                                                    var loginInfo = new LoginInfo(e.Server.LoginUsername, e.Server.LoginPassword);
                                                    // param[4] is the challenge. When the text names both
                                                    // hashes, HMAC-SHA-256 wins because it is checked
                                                    // first. With neither, no answer is sent and the
                                                    // notice is only shown below.
                                                    if (message.IndexOf("HMAC-SHA-256", StringComparison.OrdinalIgnoreCase) > -1)
                                                    {
                                                        // The answer runs as a script command on the UI
                                                        // thread, carrying the login name and the value
                                                        // ChallengeAuth builds from name, password and
                                                        // challenge.
                                                        Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                                        {
                                                            Scripting.Scripting.ExecuteAlias(string.Format("/!.msg Q@CServe.quakenet.org CHALLENGEAUTH {0} {1} HMAC-SHA-256",
                                                                                loginInfo.Username,
                                                                                ChallengeAuth.CreateHmac2(loginInfo.Username, loginInfo.Password, param[4])),
                                                                                e.Server.Name, null, 0, false, false, false);
                                                        }));
                                                    }
                                                    else if (message.IndexOf("HMAC-SHA-1", StringComparison.OrdinalIgnoreCase) > -1)
                                                    {
                                                        // The second variant is used only when the text does
                                                        // not name the first, because the checks run in
                                                        // order.
                                                        Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                                        {
                                                            Scripting.Scripting.ExecuteAlias(string.Format("/!.msg Q@CServe.quakenet.org CHALLENGEAUTH {0} {1} HMAC-SHA-1",
                                                                                loginInfo.Username,
                                                                                ChallengeAuth.CreateHmac(loginInfo.Username, loginInfo.Password, param[4])),
                                                                                e.Server.Name, null, 0, false, false, false);
                                                        }));
                                                    }
                                                }
                                                // ChallengeSent is cleared after any notice from Q
                                                // to the client's nick that reaches this point,
                                                // whether or not it held a challenge, so only the
                                                // first such notice after the flag is set can be
                                                // answered.
                                                e.Server.ChallengeSent = false;
                                            }
                                            // The notice itself is still raised, challenge text
                                            // included.
                                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                            {
                                                OnNotice.IRCCore_OnNotice(e.Server, user, notice_target, message, serverLine, e.RawLine,
                                                                    localTime, serverTime, serverStamp, messageTags);
                                            }));
                                        }
                                        else
                                        {
                                            // A user notice to a target other than the client's
                                            // nick, and not a known channel, is raised the same
                                            // way.
                                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                            {
                                                OnNotice.IRCCore_OnNotice(e.Server, user, notice_target, message, serverLine, e.RawLine,
                                                                    localTime, serverTime, serverStamp, messageTags);
                                            }));
                                        }
                                    }
                                    // Server Notice
                                    else
                                    {
                                        // Reached when the target is not a known channel and the
                                        // prefix has no '!', as with server names and bare-nick
                                        // prefixes.
                                        Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                        {
                                            OnServerNotice.IRCCore_OnServerNotice(e.Server, user, message, serverLine, e.RawLine,
                                                                localTime, serverTime, serverStamp, messageTags);
                                        }));
                                    }
                                }
                            }
                            break;
                        }

                        // PART
                        case "PART":
                        {
                            // The part reason is rebuilt from param[3] on and colon-trimmed.
                            // Example: ':bob!b@host PART #c :gone for now' gives channel '#c' and
                            // reason 'gone for now'; without a reason it is empty.
                            string channelName = param.Length > 2 ? TrimColon(param[2]) : string.Empty;
                            message = TrimColon(param.Length > 3 ? string.Join(" ", param, 3, param.Length - 3) : string.Empty);

                            // isMyChan tells whether the channel is in the table. Only the
                            // client's own PART for a channel it does not hold stops processing;
                            // another user's PART for such a channel goes on with a new Channel
                            // object that is not added to the table.
                            bool isMyChan = e.Server.Channels.ContainsKey(channelName);

                            // *sometimes* we receive raw events for channels we havnt joined! avoid this!!!
                            if (!isMyChan && Strings.Compare(from, e.Server.Nick, true))
                                break;

                            Channel.Channel channel;
                            if (!isMyChan)
                            {
                                // The Channel built here is never added to e.Server.Channels, so
                                // it serves only the events below.
                                WriteLine(e.Server, string.Format("PART - channel missing {0} / {1}", channelName, from));
                                channel = new Channel.Channel(e.Server, channelName, string.Empty);
                            }
                            else
                            {
                                channel = e.Server.Channels[channelName];
                            }

                            // Missing user and membership entries are created and written out with
                            // WriteLine, so OnPart always receives a ChannelUser. The created User
                            // is added to the table and the membership to the channel object, even
                            // when that channel is not in the table.
                            if (!e.Server.Users.ContainsKey(from))
                            {
                                WriteLine(e.Server, string.Format("PART - user missing {0}", from));
                                var us = new User(from, e.Server) {IalId = ++NickAddress.IalId};
                                e.Server.Users.Add(from, us);
                            }

                            if (!channel.Users.ContainsKey(from))
                            {
                                WriteLine(e.Server, string.Format("PART - user missing {0} / {1}", channelName, from));
                                channel.AddUser(from, new ChannelUser(e.Server.Users[from], channel));
                            }

                            // u is read after the repairs above, so the lookup always finds an
                            // entry.
                            var u = channel.Users[from];

                            // Invoke waits for OnPart, so the handler still sees the user listed
                            // in the channel; removal follows.
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnPart.IRCCore_OnPart(e.Server, channel, u, user, message, serverLine, e.RawLine,
                                                               localTime, serverTime, serverStamp, messageTags);
                            }));

                            // The member is removed from the channel, then the channel from the
                            // sender's own channel list.
                            channel.RemoveUser(from, u);
                            user.Channels.Remove(channelName);

                            if (Strings.Compare(from, e.Server.Nick, true))
                            {
                                // When the client itself parted, RemoveChannel drops the whole
                                // channel.
                                RemoveChannel(e.Server, channelName);
                            }
                            else
                            {
                                // A user left in no shared channel has Mark cleared and is dropped
                                // from the table, unless a window is registered under the key
                                // built from a 0x02 character, the nick, '¦' and the server name;
                                // while such a window exists the User is kept.
                                if (user.Channels.Count == 0)
                                {
                                    user.Mark.Clear();
                                    if (WindowControl.GetFormWindow("\u0002" + user.Nick + "¦" + e.Server.Name) == null)
                                        e.Server.Users.Remove(from);
                                }
                            }

                            // Our own part is handled after all state changes are done.
                            if (Strings.Compare(from, e.Server.Nick, true))
                                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                {
                                    OnUserPart.IRCCore_OnUserPart(e.Server, channel, message);
                                }));

                            break;
                        }

                        // ACCOUNT
                        case "ACCOUNT":
                            // The new account is param[2] colon-trimmed, stored as sent with every
                            // other field kept; the line is then passed to InsertRaw.
                            if (param.Length > 2)
                            {
                                ChangeIal(user, user.Ident, user.Host, user.RealName,
                                        TrimColon(param[2]), user.IsAway, user.IsBot, serverLine, e.RawLine,
                                        messageTags, serverTime, serverStamp, user.AwayMessage);
                            }
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;

                        // AWAY
                        case "AWAY":
                            // Non-empty text means the user went away and empty text means back;
                            // the text becomes the away message. Example: ':bob!b@host AWAY
                            // :lunch' sets away with 'lunch', and ':bob!b@host AWAY' clears it.
                            ChangeIal(user, user.Ident, user.Host, user.RealName,
                                        user.AccountName, !string.IsNullOrEmpty(message), user.IsBot, serverLine, e.RawLine,
                                        messageTags, serverTime, serverStamp, message);

                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                // OnAway gets the prefix nick and the same away flag that
                                // ChangeIal stored.
                                OnAway.IRCCore_OnAway(e.Server, user, from, !string.IsNullOrEmpty(message), serverLine);
                            }));
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;

                        // BATCH
                        case "BATCH":
                            // A reference starting with '+' opens a batch and one starting with
                            // '-' closes it. Example: ':srv BATCH +r1 netjoin' records 'r1' with
                            // the current label, and ':srv BATCH -r1' hands 'r1' to
                            // Batches.Proccess. TrimStart removes every leading sign character.
                            if (e.Server.HasBatch && param.Length > 2)
                            {
                                var batchflag = param[2].TrimStart(':');
                                if (batchflag.StartsWith("+", StringComparison.Ordinal))
                                {
                                    // The current label is stored with the batch, so a labeled
                                    // reply wrapped in a batch keeps its link to the request.
                                    IRCv3.Batches.Add(e.Server, batchflag.TrimStart('+'), string.Empty, currlabel);
                                }
                                else if (batchflag.StartsWith("-", StringComparison.Ordinal))
                                {
                                    IRCv3.Batches.Proccess(e.Server, batchflag.TrimStart('-'));
                                }
                                // Do Not show to user
                                ignore = true;
                            }
                            // Without the batch capability, or with too few items, the BATCH line
                            // is passed on like an ordinary one.
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;

                        // SETNAME
                        case "SETNAME":
                            // Only a line with at least one argument updates the real name; other
                            // fields keep their stored values.
                            if (param.Length > 2)
                            {
                                // The real name comes from the trailing text; ChangeIal reports the
                                // change. The line itself is always hidden.
                                ChangeIal(user, user.Ident, user.Host, TrimColon(message), user.AccountName,
                                        user.IsAway, user.IsBot, serverLine, e.RawLine, messageTags, serverTime,
                                        serverStamp, user.AwayMessage);
                            }
                            ignore = true; // ignore this output
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;

                        // FAIL <command/target> <code> [<context>] :<description>
                        case "FAIL":
                            // FAIL lines are forced to the raw output. A NICK NICKNAME_RESERVED
                            // failure is hidden while a nick-regain request is pending. Example:
                            // ':srv FAIL NICK NICKNAME_RESERVED bob :reserved' has 'NICK' in
                            // param[2] and the code in param[3].
                            raw = true;
                            if (e.Server.RegainNickSent && (param.Length > 3 &&
                                                            Strings.Compare(param[2], "NICK", true) &&
                                                            Strings.Compare(param[3], "NICKNAME_RESERVED", true)))
                            {
                                ignore = true;
                            }
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;

                        // WARN and NOTE use same format as FAIL
                        case "WARN":
                        case "NOTE":
                            // WARN and NOTE reach InsertRaw with raw false and ignore unchanged
                            // from its default.
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;

                        // ACK
                        case "ACK":
                            // An ACK line is always hidden.
                            ignore = true;
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;

                        // CAP 
                        case "CAP":
                        {
                            // Layout is ':srv CAP <nick or *> <subcommand> [*] :<caps>', so the
                            // subcommand is param[3] and the capability words start at param[4].
                            // capFailed marks a fatal negotiation error that keeps the line from
                            // being shown.
                            var capCommand = param.Length > 3 ? param[3] : string.Empty;
                            var capFailed = false;
                            switch (capCommand.ToUpperInvariant())
                            {
                                // CAP <*|nick> NEW :sts
                                case "NEW":
                                case "LS":
                                {
                                    // NEW is handled at any time; LS only while the client's own
                                    // CAP LS is pending, which CapSent marks.
                                    var isNew = Strings.Compare(capCommand, "NEW", true);
                                    if (e.Server.CapSent || isNew)
                                    {
                                        // caps collects what this line will request. CapsRequested
                                        // holds everything requested and not yet answered by ACK
                                        // or NAK, and CapsAvailable every advertised capability
                                        // with its value, disabled until acknowledged.
                                        ignore = true;

                                        var caps = new CsList();
                                        // A '*' in param[4] is the multi-line LS marker: more
                                        // lines follow, so negotiation must not end on this one
                                        // even if nothing was requested.
                                        var alllist = param.Length > 4 && Strings.Compare("*", param[4], false);
                                        for (var i = 4; i < param.Length; i++)
                                        {
                                            // Each word is colon-trimmed and split at its first
                                            // '='. Example: 'sasl=PLAIN,SCRAM-SHA-256' gives item
                                            // 'sasl' and value 'PLAIN,SCRAM-SHA-256'; ':batch'
                                            // gives item 'batch' and an empty value.
                                            var item = TrimColon(param[i]);
                                            var value = string.Empty;
                                            var idx = item.IndexOf('=');
                                            if (idx > -1)
                                            {
                                                value = item.Substring(idx + 1, item.Length - idx - 1);
                                                item = item.Substring(0, idx);
                                            }
                                            // The first advertisement of a name is kept; a later
                                            // LS or NEW with another value does not replace the
                                            // stored IRCv3CapItem.
                                            if (!e.Server.CapsAvailable.ContainsKey(item))
                                                e.Server.CapsAvailable.Add(item, new IRCv3CapItem(item, value, false));
                                            // Each supported capability is requested at most once
                                            // while an earlier request for it is unanswered:
                                            // CapsRequested blocks a repeat, and caps.Contains
                                            // keeps a name from being listed twice in one request.
                                            if (Strings.Compare(item, "batch", true) && !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            if (Strings.Compare(item, "multi-prefix", true) && !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            if (Strings.Compare(item, "userhost-in-names", true) && !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            if (Strings.Compare(item, "standard-replies", true) && !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            if (Strings.Compare(item, "away-notify", true) && !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            if (Strings.Compare(item, "setname", true) && !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            if (Strings.Compare(item, "invite-notify", true) && !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            if (Strings.Compare(item, "extended-join", true) && !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            if (Strings.Compare(item, "account-notify", true) && !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            if (Strings.Compare(item, "account-tag", true) && !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            // The three server-time variants are requested only
                                            // when the server is set to use server time, the same
                                            // setting that lets the time tag replace localTime at
                                            // the top.
                                            if (e.Server.UsingServerTime &&
                                                Strings.Compare(item, "znc.in/server-time-iso", true) &&
                                                !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            if (e.Server.UsingServerTime &&
                                                Strings.Compare(item, "znc.in/server-time", true) &&
                                                !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            if (e.Server.UsingServerTime && Strings.Compare(item, "server-time", true) &&
                                                !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            if (Strings.Compare(item, "cap-notify", true) && !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            if (Strings.Compare(item, "message-tags", true) && !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            if (Strings.Compare(item, "draft/message-tags", true) && !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            if (Strings.Compare(item, "draft/message-tags-0.2", true) && !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            // echo-message is requested only when the server
                                            // setting asks for it; the echo handling in NOTICE and
                                            // PRIVMSG also checks UsingEchoMessage.
                                            if (e.Server.RequestEchoMessage && Strings.Compare(item, "echo-message", true) &&
                                                !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            if (Strings.Compare(item, "chghost", true) && !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            if (Strings.Compare(item, "labeled-response", true) && !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            if (Strings.Compare(item, "extended-monitor", true) && !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                            // StartsWith also matches any capability name
                                            // beginning with 'sasl'. The request is added only for
                                            // SASL, EXTERNAL and SCRAM logins, always under the
                                            // plain name 'sasl'.
                                            if (item.StartsWith("sasl", StringComparison.OrdinalIgnoreCase))
                                            {
                                                // item=sasl or sasl=item,item,item
                                                if (e.Server.LoginMethod == LoginMethod.Sasl ||
                                                    e.Server.LoginMethod == LoginMethod.External ||
                                                    e.Server.LoginMethod == LoginMethod.Scram)
                                                {
                                                    if (!e.Server.CapsRequested.Contains("sasl"))
                                                    {
                                                        e.Server.CapsRequested.Add("sasl");
                                                        if (!caps.Contains("sasl"))
                                                            caps.Add("sasl");
                                                    }

                                                    // The SCRAM mechanism is picked from the advertised
                                                    // list, SHA-256 first. Examples: 'PLAIN,SCRAM-SHA-1'
                                                    // selects SHA-1; 'SCRAM-SHA-1,SCRAM-SHA-256' selects
                                                    // SHA-256; an empty value with a SCRAM login selects
                                                    // SHA-256; a list naming neither leaves SaslScram
                                                    // and SaslMechanism as they were. These matches run
                                                    // for PLAIN and EXTERNAL logins too.
                                                    var login = new LoginInfo(e.Server.LoginUsername, e.Server.LoginPassword);
                                                    if (value.IndexOf("SCRAM-SHA-256",
                                                        StringComparison.OrdinalIgnoreCase) >
                                                        -1)
                                                    {
                                                        e.Server.SaslScram = "SCRAM-SHA-256";
                                                        e.Server.SaslMechanism =
                                                            new SaslMechanismScramSha256(new NetworkCredential(
                                                                                                  login.
                                                                                                      Username,
                                                                                                  login.
                                                                                                      Password));
                                                    }
                                                    else if (value.IndexOf("SCRAM-SHA-1",
                                                        StringComparison.OrdinalIgnoreCase) >
                                                             -1)
                                                    {
                                                        e.Server.SaslScram = "SCRAM-SHA-1";
                                                        e.Server.SaslMechanism =
                                                            new SaslMechanismScramSha1(new NetworkCredential(
                                                                                                 login.Username,
                                                                                                 login.Password));
                                                    }
                                                    else if (e.Server.LoginMethod == LoginMethod.Scram &&
                                                            string.IsNullOrEmpty(value))
                                                    {
                                                        // server did not list its mechanisms, assume SCRAM-SHA-256
                                                        e.Server.SaslScram = "SCRAM-SHA-256";
                                                        e.Server.SaslMechanism =
                                                            new SaslMechanismScramSha256(new NetworkCredential(
                                                                                                 login.Username,
                                                                                                 login.Password));
                                                    }
                                                }
                                            }
                                            // An STS policy is read from comma-separated key=value
                                            // pairs; pairs without exactly one '=' are skipped and
                                            // unparsable numbers give -1. Example: value
                                            // 'port=6697,duration=300' gives port 6697 and
                                            // duration 300.
                                            if (e.Server.UsingSts && Strings.Compare(item, "sts", true))
                                            {
                                                var port = -1;
                                                long duration = -1;
                                                var values = value.Split(',');
                                                foreach (var i2 in values)
                                                {
                                                    var args = i2.Split('=');
                                                    if (args.Length != 2) continue;
                                                    if (Strings.Compare(args[0], "duration", true))
                                                        duration = Num.ToLong(args[1], -1);
                                                    if (Strings.Compare(args[0], "port", true))
                                                        port = Num.ToInt(args[1], -1);
                                                }
                                                // On a plaintext link an STS port stores the policy,
                                                // then the client disconnects and reconnects and
                                                // this line is abandoned; the return skips InsertRaw
                                                // and the steps after the try block.
                                                if (!e.Server.SslConnected && port > -1)
                                                {
                                                    IRCv3.Sts.AddSts(e.Server.HostTarget, e.Server.HostIp?.ToString(), port, duration);
                                                    e.Server.Disconnect(); // bye
                                                    e.Server.Connect(); // reconnect
                                                    return;
                                                }
                                                // Over TLS a duration of 0 removes the policy and
                                                // any other non-negative duration refreshes it; a
                                                // missing duration (-1) changes nothing.
                                                if (e.Server.SslConnected && duration == 0)
                                                    IRCv3.Sts.RemoveSts(e.Server.HostTarget);
                                                else if (e.Server.SslConnected && duration > -1)
                                                    IRCv3.Sts.UpdateStsDuration(e.Server.HostTarget, duration);
                                            }
                                            // The tls capability is requested only when IsUsingTls
                                            // is set; its ACK sends STARTTLS.
                                            if (e.Server.IsUsingTls && Strings.Compare(item, "tls", true) &&
                                                !e.Server.CapsRequested.Contains(item))
                                            {
                                                e.Server.CapsRequested.Add(item);
                                                if (!caps.Contains(item))
                                                    caps.Add(item);
                                            }
                                        }
                                        // When anything is to be requested the list goes to
                                        // SplitCaps; a NEW line also sets CapSent so the coming
                                        // ACK or NAK is processed.
                                        if (caps.Count > 0)
                                        {
                                            if (Strings.Compare(param[3], "NEW", true))
                                                e.Server.CapSent = true;
                                            SplitCaps(e.Server, caps);
                                        }
                                        else
                                        {
                                            // With nothing to request, negotiation ends only after
                                            // a final LS line (not NEW, no '*' marker) and with no
                                            // request still pending: CAP LIST is sent, flagged by
                                            // CapListSent so its reply is recognised, followed by
                                            // CAP END.
                                            if (!Strings.Compare(param[3], "NEW", true) && !alllist &&
                                                e.Server.CapsRequested.Count == 0)
                                            {
                                                e.Server.CapSent = false;
                                                e.Server.CapListSent = true;
                                                e.Server.SendRaw("CAP LIST", false, true);
                                                e.Server.SendRaw("CAP END", false, true);
                                            }
                                        }
                                    }
                                    break;
                                }

                                // CAP * NAK :away-notify
                                case "NAK":
                                    // NAK is processed only during negotiation. Each rejected name
                                    // is split from any value and leading '-', marked disabled and
                                    // removed from CapsRequested.
                                    if (e.Server.CapSent)
                                    {
                                        ignore = true;
                                        for (var i = 4; i < param.Length; i++)
                                        {
                                            var item = TrimColon(param[i]);
                                            var values = item.Split('=');
                                            if (values.Length > 1) item = values[0];

                                            if (item.StartsWith("-", StringComparison.Ordinal))
                                                item = item.Substring(1);

                                            if (e.Server.CapsAvailable.ContainsKey(item))
                                                e.Server.CapsAvailable[item].Enabled = false;

                                            // END CAP if STARTTLS is not available
                                            if (Strings.Compare(item, "tls", true))
                                            {
                                                // A rejected tls request is fatal only when
                                                // IsUsingTls is set: Error becomes Starttls and the
                                                // break leaves the loop, so later names are not
                                                // processed and the line is not shown. Otherwise the
                                                // next name is taken.
                                                if (e.Server.CapsRequested.Contains(item))
                                                    e.Server.CapsRequested.Remove(item);
                                                if (e.Server.IsUsingTls)
                                                {
                                                    e.Server.Error = ServerError.Starttls;
                                                    capFailed = true;
                                                    break;
                                                }
                                                continue;
                                            }

                                            // Any sasl variant is removed under the plain name
                                            // 'sasl', matching how it was requested.
                                            if (item.StartsWith("sasl", StringComparison.OrdinalIgnoreCase))
                                            {
                                                if (e.Server.CapsRequested.Contains("sasl"))
                                                    e.Server.CapsRequested.Remove("sasl");
                                            }
                                            else
                                            {
                                                if (e.Server.CapsRequested.Contains(item))
                                                    e.Server.CapsRequested.Remove(item);
                                            }
                                        }
                                        // Negotiation ends once every request has an answer and
                                        // nothing failed; unlike the ACK path, CapListSent is not
                                        // set here.
                                        if (!capFailed && e.Server.CapsRequested.Count == 0)
                                        {
                                            e.Server.CapSent = false;
                                            e.Server.SendRaw("CAP LIST", false, true);
                                            e.Server.SendRaw("CAP END", false, true);
                                        }
                                    }
                                    break;

                                // CAP * ACK :away-notify
                                case "ACK":
                                    // ACK is processed only during negotiation. A leading '-'
                                    // acknowledges a disable request, so the capability is marked
                                    // off instead of on; capability-specific flags are set
                                    // afterwards.
                                    if (e.Server.CapSent)
                                    {
                                        ignore = true;
                                        for (var i = 4; i < param.Length; i++)
                                        {
                                            var item = TrimColon(param[i]);
                                            var values = item.Split('=');
                                            if (values.Length > 1) item = values[0];

                                            var disabled = false;
                                            if (item.StartsWith("-", StringComparison.Ordinal))
                                            {
                                                disabled = true;
                                                item = item.Substring(1);
                                            }

                                            if (disabled)
                                            {
                                                if (e.Server.CapsAvailable.ContainsKey(item))
                                                    e.Server.CapsAvailable[item].Enabled = false;
                                            }
                                            else
                                            {
                                                if (e.Server.CapsAvailable.ContainsKey(item))
                                                    e.Server.CapsAvailable[item].Enabled = true;
                                            }

                                            // An acknowledged sasl starts authentication at once
                                            // unless IsUsingTls is set; in that case the 670 case
                                            // starts it after the TLS upgrade.
                                            if (Strings.Compare(item, "sasl", true))
                                            {
                                                if (e.Server.CapsRequested.Contains("sasl"))
                                                    e.Server.CapsRequested.Remove("sasl");
                                                e.Server.HasSasl = true;
                                                if (!e.Server.IsUsingTls)
                                                {
                                                    // Each branch sets SaslSent before sending, so the
                                                    // server's AUTHENTICATE replies are recognised and
                                                    // hidden. A SCRAM login whose stored mechanism name
                                                    // matches neither SHA variant sends nothing and
                                                    // leaves SaslSent false.
                                                    if (e.Server.LoginMethod == LoginMethod.Sasl)
                                                    {
                                                        // do sasl login
                                                        e.Server.SaslSent = true;
                                                        e.Server.SendRaw("AUTHENTICATE PLAIN", false, true);
                                                    }
                                                    else if (e.Server.LoginMethod == LoginMethod.External)
                                                    {
                                                        // send valid client side SSL/TLS certificate
                                                        e.Server.SaslSent = true;
                                                        e.Server.SendRaw("AUTHENTICATE EXTERNAL", false, true);
                                                    }
                                                    else if (e.Server.LoginMethod == LoginMethod.Scram)
                                                    {
                                                        if (Strings.Compare(e.Server.SaslScram, "SCRAM-SHA-256", true))
                                                        {
                                                            e.Server.SaslSent = true;
                                                            e.Server.SendRaw("AUTHENTICATE SCRAM-SHA-256", false, true);
                                                        }
                                                        if (Strings.Compare(e.Server.SaslScram, "SCRAM-SHA-1", true))
                                                        {
                                                            e.Server.SaslSent = true;
                                                            e.Server.SendRaw("AUTHENTICATE SCRAM-SHA-1", false, true);
                                                        }
                                                    }
                                                }
                                            }
                                            else if (Strings.Compare(item, "away-notify", true))
                                            {
                                                // Each of these flags only records that the server
                                                // acknowledged the capability; DEL clears them
                                                // again.
                                                e.Server.HasAwayNotify = true;
                                            }
                                            else if (Strings.Compare(item, "labeled-response", true))
                                            {
                                                e.Server.HasLabel = true;
                                            }
                                            else if (Strings.Compare(item, "setname", true))
                                            {
                                                e.Server.HasSetName = true;
                                            }
                                            else if (Strings.Compare(item, "echo-message", true))
                                            {
                                                e.Server.HasEchoMessage = true;
                                            }
                                            else if (e.Server.IsUsingTls && Strings.Compare(item, "tls", true))
                                            {
                                                e.Server.HasTls = true;
                                                if (e.Server.IsUsingTls)
                                                {
                                                    e.Server.TlsSent = true;
                                                    e.Server.SendRaw("STARTTLS", false, true);
                                                }
                                            }
                                            else if (Strings.Compare(item, "batch", true))
                                            {
                                                e.Server.HasBatch = true;
                                            }

                                            // Every acknowledged name leaves CapsRequested, so the
                                            // count below reaches zero once all requests are
                                            // answered.
                                            if (e.Server.CapsRequested.Contains(item))
                                                e.Server.CapsRequested.Remove(item);
                                        }
                                        // Negotiation ends here only when no SASL exchange or
                                        // STARTTLS upgrade is pending and every request is
                                        // answered; otherwise the SASL result numerics or the 670
                                        // case end it.
                                        if (!e.Server.SaslSent && !e.Server.TlsSent && e.Server.CapsRequested.Count == 0)
                                        {
                                            e.Server.CapSent = false;
                                            e.Server.CapListSent = true;
                                            e.Server.SendRaw("CAP LIST", false, true);
                                            e.Server.SendRaw("CAP END", false, true);
                                        }
                                    }
                                    break;

                                // CAP * LIST :away-notify
                                case "LIST":
                                    // The LIST reply to the CAP LIST sent when negotiation
                                    // ended clears CapListSent, and is shown like any other.
                                    if (e.Server.CapListSent)
                                    {
                                        // The flag is cleared by the first LIST reply after
                                        // negotiation; the line still reaches InsertRaw.
                                        e.Server.CapListSent = false;
                                    }
                                    break;

                                // CAP * DEL :away-notify
                                case "DEL":
                                    // DEL can arrive at any time and is always hidden. Each
                                    // withdrawn capability clears its flag and is dropped from
                                    // CapsAvailable.
                                    ignore = true;
                                    for (var i = 4; i < param.Length; i++)
                                    {
                                        var item = TrimColon(param[i]);
                                        var values = item.Split('=');
                                        if (values.Length > 2) item = values[0];

                                        if (Strings.Compare(item, "sasl", true))
                                        {
                                            // Losing sasl clears the authenticated state; with
                                            // UsingSaslError and a SASL-type login, Error becomes
                                            // Sasl and the break leaves the loop, so the remaining
                                            // names stay untouched and the line is not shown.
                                            e.Server.HasSasl = false;
                                            e.Server.IsSaslAuthed = false;
                                            if (e.Server.UsingSaslError &&
                                                (e.Server.LoginMethod == LoginMethod.Sasl ||
                                                 e.Server.LoginMethod == LoginMethod.External ||
                                                 e.Server.LoginMethod == LoginMethod.Scram))
                                            {
                                                e.Server.Error = ServerError.Sasl;
                                                capFailed = true;
                                                break;
                                            }
                                        }
                                        else if (Strings.Compare(item, "away-notify", true))
                                        {
                                            e.Server.HasAwayNotify = false;
                                        }
                                        else if (Strings.Compare(item, "labeled-response", true))
                                        {
                                            e.Server.HasLabel = false;
                                        }
                                        else if (Strings.Compare(item, "setname", true))
                                        {
                                            e.Server.HasSetName = false;
                                        }
                                        else if (Strings.Compare(item, "echo-message", true))
                                        {
                                            e.Server.HasEchoMessage = false;
                                        }
                                        else if (Strings.Compare(item, "tls", true))
                                        {
                                            e.Server.HasTls = false;
                                        }
                                        else if (Strings.Compare(item, "batch", true))
                                        {
                                            e.Server.HasBatch = false;
                                        }

                                        // Removing the entry means a later NEW for the same name
                                        // is stored with its new value.
                                        if (e.Server.CapsAvailable.ContainsKey(item))
                                            e.Server.CapsAvailable.Remove(item);
                                    }
                                    break;
                            }

                            // A fatal capability failure keeps the CAP line from InsertRaw; the
                            // server's Error field is the only record of it.
                            if (capFailed)
                                break;

                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;
                        }

                        // CHGHOST <new ident> <new host>
                        case "CHGHOST":
                            // address and fulladdress capture the address before the change.
                            // Example: ':bob!old@h1 CHGHOST new h2' gives 'old@h1' and
                            // 'bob!old@h1', then ChangeIal stores ident 'new' and host 'h2'.
                            // Without param[3] the host is kept.
                            if (user != null)
                            {
                                address = string.Concat(user.Ident, '@', user.Host);
                                fulladdress = string.Concat(user.Nick, '!', user.Ident, '@', user.Host);
                                if (param.Length > 2)
                                {
                                    ChangeIal(user, TrimColon(param[2]),
                                            param.Length > 3 ? TrimColon(param[3]) : user.Host,
                                            user.RealName, user.AccountName, user.IsAway, user.IsBot, serverLine, e.RawLine,
                                            messageTags, serverTime, serverStamp, user.AwayMessage);
                                    ChangedNickCasing(user, user.Nick);
                                }
                            }
                            ignore = true; // ignore this output
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;

                        // WALLOPS
                        case "WALLOPS":
                            // WALLOPS goes straight to its handler, which does not receive ignore.
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnWallops.IRCCore_OnWallops(e.Server, user, message, serverLine, e.RawLine,
                                                        localTime, serverTime, serverStamp, messageTags);
                            }));
                            break;

                        // TAGMSG
                        case "TAGMSG":
                            // A prefixed TAGMSG is hidden like the unprefixed one.
                            ignore = true;
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;

                        // Raw event PRIVMSG
                        case "PRIVMSG":
                        {
                            // The text is the trailing parameter, or, when that is empty, the
                            // items from param[3] on with their colon trimmed. The target may list
                            // several names separated by commas, each handled in turn. Example:
                            // ':bob!b@host PRIVMSG #a,#b :hi' raises two channel messages.
                            var privmsg_target = param.Length > 2 ? TrimColon(param[2]) : string.Empty;
                            var text = message;
                            if (string.IsNullOrEmpty(message))
                                text = TrimColon(param.Length > 3 ? string.Join(" ", param, 3, param.Length - 3) : string.Empty);
                            var targets = privmsg_target.Split(',');

                            // iterationLabel has the same meaning as labelit in NOTICE:
                            // labeled-response is off, or this line's label is one the client
                            // stored.
                            var iterationLabel = !e.Server.HasLabel || e.Server.Labels.Contains(currlabel);

                            for (int i = 0; i < targets.Length; i++)
                            {
                                // When the target text holds a '#', each comma-separated target
                                // goes through StripPrefixfromNick; otherwise newTarget is the
                                // whole target text.
                                var newTarget = privmsg_target.IndexOf("#", StringComparison.Ordinal) > -1 ? StripPrefixfromNick(targets[i], e.Server) : privmsg_target;
                                // Channel or private is decided by the server's channel prefixes,
                                // taken from CHANTYPES in 005 or set by the IRCX reply.
                                var isChannelMsg = ZensaLix.Utils.Tools.IsChan(e.Server.ChannelPrefix, newTarget);
                                Channel.Channel c2 = null;
                                // For a known channel the sender's IdleTime is reset, and with
                                // recent-speaker tracking on for that channel the sender is added
                                // to RecentUsers when not listed yet.
                                if (e.Server.Channels.ContainsKey(newTarget))
                                {
                                    c2 = e.Server.Channels[newTarget];
                                    if (c2.Users.ContainsKey(from))
                                    {
                                        c2.Users[from].IdleTime = DateTime.UtcNow;
                                        if (Messages.UseRecentSpoke(c2.Name))
                                        {
                                            if (c2.RecentUsers.ContainsKey(from))
                                                c2.Users[from].IdleTime = DateTime.UtcNow;
                                            else c2.RecentUsers.Add(from, c2.Users[from]);
                                        }
                                    }
                                }

                                // A text starting with 0x01 is a CTCP request; its words are split
                                // and the closing 0x01 dropped as in the NOTICE case.
                                if (text.StartsWith('\x01'.ToString(), StringComparison.Ordinal))
                                {
                                    var tempx = new
                                    {
                                        args = text.Substring(1, text.Length - 1).Split(' ')
                                    };
                                    if (tempx.args.Length > 0)
                                    {
                                        if (tempx.args[tempx.args.Length - 1].EndsWith('\x01'.ToString(), StringComparison.Ordinal))
                                            tempx.args[tempx.args.Length - 1] = tempx.args[tempx.args.Length - 1].Substring(0,
                                                                                                                        tempx.args[tempx.args.Length - 1].Length - 1);
                                    }
                                    // The ACTION text is cut from message, not from the rebuilt
                                    // text: 8 characters for 0x01, 'ACTION' and the space, and 1
                                    // for the closing 0x01. Example: '\x01ACTION waves\x01' has
                                    // length 14 and gives Substring(8, 5) = 'waves'.
                                    if (Strings.Compare(tempx.args[0], "ACTION", true))
                                    {
                                        // A channel action raises an event only for a channel in
                                        // the table; one for an unknown channel is dropped.
                                        if (isChannelMsg)
                                        {
                                            // So we know it was on a channel
                                            if (c2 != null)
                                            {
                                                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                                {
                                                    OnChannelAction.IRCCore_OnChannelAction(e.Server, c2, user, message.Substring(8, message.Length - 8 - 1),
                                                        serverLine, e.RawLine, e.Fake, localTime, serverTime, serverStamp, messageTags);
                                                }));
                                            }
                                        }
                                        else if (e.Server.UsingEchoMessage && Strings.Compare(user.Nick, e.Server.Nick, true) && iterationLabel)
                                        {
                                            // For the client's own echoed private action, user is
                                            // replaced by the recipient from the table, or by a
                                            // new User not added to it, so the handler receives
                                            // the person the action went to.
                                            user = e.Server.Users.ContainsKey(privmsg_target) ? e.Server.Users[privmsg_target] : new User(privmsg_target, e.Server);
                                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                            {
                                                OnEchoMessagePrivateAction.IRCCore_OnEchoMessagePrivateAction(e.Server, user, message.Substring(8, message.Length - 8 - 1),
                                                                               serverLine, e.RawLine, e.Fake, localTime, serverTime, serverStamp, messageTags);
                                            }));
                                        }
                                        else
                                        {
                                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                            {
                                                OnPrivateAction.IRCCore_OnPrivateAction(e.Server, user, privmsg_target, message.Substring(8, message.Length - 8 - 1),
                                                                               serverLine, e.RawLine, e.Fake, localTime, serverTime, serverStamp, messageTags);
                                            }));
                                        }
                                    }
                                    else
                                    {
                                        // isEcho marks the client's own echoed CTCP; echoes go to
                                        // the echo handlers, and DCC offers are told apart because
                                        // they get their own events.
                                        bool isEcho = (e.Server.UsingEchoMessage && Strings.Compare(user.Nick, e.Server.Nick, true) && iterationLabel);
                                        bool isDCC = Strings.Compare(tempx.args[0], "DCC", true);
                                        // eatData and dccFolder are filled through ref by the CTCP
                                        // handler. Invoke is synchronous, so the values it writes
                                        // to these captured locals are visible right after the
                                        // call.
                                        var eatData = EatData.EatNone;
                                        // Set by the CTCP handler to the folder a DCC offer goes to.
                                        var dccFolder = string.Empty;
                                        // ctcpArgs is every word after the CTCP command, rejoined
                                        // with single spaces, or empty when there is none.
                                        var ctcpArgs = tempx.args.Length > 1 ? string.Join(" ", tempx.args, 1, tempx.args.Length - 1) : string.Empty;
                                        if (!isDCC && isEcho)
                                        {
                                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                            {
                                                OnEchoMessageCtcpRequest.IRCCore_OnEchoMessageCtcpRequest(e.Server, c2, user, newTarget, tempx.args[0].ToUpper(), ctcpArgs,
                                                                   serverLine, e.RawLine, localTime, serverStamp, messageTags);
                                            }));
                                        }
                                        else if (isEcho)
                                        {
                                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                            {
                                                OnEchoMessageDccRequest.IRCCore_OnEchoMessageDccRequest(e.Server, c2, user, tempx.args[0].ToUpper(), ctcpArgs,
                                                                   serverLine, serverTime, messageTags);
                                            }));
                                        }
                                        else if (isChannelMsg)
                                        {
                                            // PRIVMSG on a channel
                                            if (c2 != null)
                                            {
                                                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                                {
                                                    OnCtcpRequest.IRCCore_OnCtcpRequest(e.Server, c2, user, tempx.args[0].ToUpper(), ctcpArgs,
                                                        serverLine, e.RawLine, localTime, serverTime, serverStamp, messageTags, ignore, false, ref eatData, ref dccFolder);
                                                }));
                                            }
                                        }
                                        else
                                        {
                                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                            {
                                                OnCtcpRequest.IRCCore_OnCtcpRequest(e.Server, null, user, tempx.args[0].ToUpper(), ctcpArgs,
                                                                   serverLine, e.RawLine, localTime, serverTime, serverStamp, messageTags, ignore, false, ref eatData, ref dccFolder);
                                            }));
                                        }

                                        // A DCC offer reaches OnDccRequest only when no handler
                                        // claimed it through eatData and it is not the client's
                                        // own echo; dccFolder carries the folder the CTCP handler
                                        // chose. For a channel CTCP to an unknown channel no CTCP
                                        // event fires, yet this step still runs with c2 null.
                                        if (isDCC && eatData == EatData.EatNone)
                                        {
                                            if (!(e.Server.UsingEchoMessage && Strings.Compare(user.Nick, e.Server.Nick, true) && iterationLabel))
                                            {
                                                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                                {
                                                    OnDccRequest.IRCCore_OnDccRequest(e.Server, c2, user, tempx.args[0].ToUpper(), ctcpArgs, serverLine, localTime, messageTags, dccFolder);
                                                }));
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A plain message to a channel not in the table is dropped.
                                    if (isChannelMsg)
                                    {
                                        // PRIVMSG on a channel
                                        if (c2 != null)
                                        {
                                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                            {
                                                // The last argument tells the handler whether this
                                                // is the client's own echoed message.
                                                OnChannelMessage.IRCCore_OnChannelMessage(e.Server, c2, user, text,
                                                    serverLine, e.RawLine, e.Fake, localTime, serverTime, serverStamp, messageTags,
                                                    e.Server.UsingEchoMessage && Strings.Compare(user.Nick, e.Server.Nick, true) && iterationLabel);
                                            }));
                                        }
                                    }
                                    else
                                    {
                                        if (e.Server.UsingEchoMessage && Strings.Compare(user.Nick, e.Server.Nick, true) && iterationLabel)
                                        {
                                            // For an echoed private message the recipient is taken
                                            // from the table, or built without being added, so the
                                            // handler can show whom the message went to.
                                            var userTarget = e.Server.Users.ContainsKey(privmsg_target) ? e.Server.Users[privmsg_target] : new User(privmsg_target, e.Server);

                                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                            {
                                                OnEchoMessagePrivate.IRCCore_OnEchoMessagePrivate(e.Server, user, userTarget, text,
                                                                   serverLine, e.RawLine, e.Fake, localTime, serverTime, serverStamp, messageTags);
                                            }));
                                        }
                                        else
                                        {
                                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                            {
                                                // Every other private message passes the target text
                                                // as received.
                                                OnPrivateMessage.IRCCore_OnPrivateMessage(e.Server, user, privmsg_target, text,
                                                                   serverLine, e.RawLine, e.Fake, localTime, serverTime, serverStamp, messageTags);
                                            }));
                                        }
                                    }
                                }
                            }

                            break;
                        }

                        // MODE
                        case "MODE":
                        {
                            string target = param.Length > 2 ? TrimColon(param[2]) : string.Empty;

                            // Every item is colon-trimmed in place, so all later reads of param,
                            // including ModeParser's, see no colons; message becomes the mode
                            // string with its arguments.
                            for (int i = 0; i < param.Length; i++)
                                param[i] = TrimColon(param[i]);
                            message = param.Length > 3 ? string.Join(" ", param, 3, param.Length - 3) : string.Empty;

                            // A target equal to the client's nick, or not shaped like a channel,
                            // is treated as a user mode change. Example: ':me MODE me :+iw' parses
                            // '+iw' for the client.
                            if (Strings.Compare(target, e.Server.Nick, true) || !ZensaLix.Utils.Tools.IsChan(e.Server.ChannelPrefix, target))
                            {
                                // The modes are applied on the reader thread before the handler
                                // runs on the UI thread.
                                UserModeParser.ParseModes(e.Server, param.Length > 3 ? TrimColon(param[3]) : string.Empty);
                                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                {
                                    var mode = param.Length > 3 ? TrimColon(param[3]) : string.Empty;
                                    // The modes were already parsed above; the handler only shows
                                    // and reports them.
                                    OnUserMode.IRCCore_OnUserMode(e.Server, user, mode, serverLine, e.RawLine,
                                                            localTime, serverTime, serverStamp, messageTags);
                                }));
                            }
                            else
                            {
                                // check for #CHANNEL mode
                                Channel.Channel c2;

                                // A channel not in the table is written out with WriteLine and
                                // replaced by a new Channel that is not added to the table, so the
                                // parser still runs.
                                if (!e.Server.Channels.ContainsKey(target))
                                {
                                    WriteLine(e.Server, string.Format("MODE - channel missing {0}", target));
                                    c2 = new Channel.Channel(e.Server, target, string.Empty);
                                }
                                else
                                {
                                    c2 = e.Server.Channels[target];
                                }

                                if (!e.Server.Users.ContainsKey(from))
                                    WriteLine(e.Server, string.Format("MODE - from user missing {0}", from));

                                // The whole channel mode parse runs on the UI thread with the
                                // trimmed param array.
                                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                {
                                    ModeParser.Parse(e.Server, c2, user, from, message, serverLine, e.RawLine, param,
                                                     localTime, serverTime, serverStamp, messageTags);
                                }));
                            }
                            break;
                        }

                        // INVITE
                        case "INVITE":
                            // An invite for the client's own nick raises OnUserInvite with the
                            // channel from param[3] or the trailing text. Example: ':bob!b@host
                            // INVITE me :#c' gives '#c'.
                            if (param.Length > 2 && Strings.Compare(TrimColon(param[2]), e.Server.Nick, true))
                            {
                                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                {
                                    OnUserInvite.IRCCore_OnUserInvite(e.Server, user, param.Length > 3 ? TrimColon(param[3]) : message,
                                                         serverLine, e.RawLine, localTime, serverTime, serverStamp, messageTags);
                                }));
                            }
                            else
                            {
                                // Invites for other nicks raise OnInvite with the inviter, the
                                // invited nick and the channel.
                                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                {
                                    // param[2] is the invited nick and param[3] the channel.
                                    OnInvite.IRCCore_OnInvite(e.Server, TrimColon(param[3]), user, param[2],
                                                         serverLine, e.RawLine, localTime, serverTime, serverStamp, messageTags);
                                }));
                            }
                            break;

                        // JOIN
                        case "JOIN":
                        {
                            // The channel comes from param[2] colon-trimmed; a channel not yet
                            // known is created and stored.
                            var join_channel = param.Length > 2 ? TrimColon(param[2]) : string.Empty;

                            Channel.Channel c3;
                            if (!e.Server.Channels.ContainsKey(join_channel))
                            {
                                c3 = new Channel.Channel(e.Server, join_channel, string.Empty);
                                e.Server.Channels.Add(join_channel, c3);
                            }
                            else
                            {
                                c3 = e.Server.Channels[join_channel];
                                // When the client itself joins a channel already in the table,
                                // every user's link to that channel is dropped under the Users
                                // lock before the joining user is linked again below.
                                if (Strings.Compare(from, e.Server.Nick, true)) // in case out of sync...
                                {
                                    lock (e.Server.Users.SyncRoot)
                                    {
                                        foreach (var key in e.Server.Users.Keys)
                                        {
                                            if (e.Server.Users[key].Channels.ContainsKey(join_channel))
                                                e.Server.Users[key].Channels.Remove(join_channel);
                                        }
                                    }
                                }
                            }

                            // A duplicate link or membership is only written out with WriteLine;
                            // the existing entries are reused, so a repeated JOIN does not throw.
                            if (user.Channels.ContainsKey(join_channel))
                            {
                                WriteLine(e.Server, string.Format("JOIN - user {0} already have channel {1}", from, join_channel));
                            }
                            else
                            {
                                user.Channels.Add(join_channel, c3);
                            }

                            if (c3.Users.ContainsKey(from))
                            {
                                WriteLine(e.Server, string.Format("JOIN - channel {0} already have user {1}", join_channel, from));
                                channelUser = c3.Users[from];
                            }
                            else
                            {
                                channelUser = new ChannelUser(user, c3);
                                // A new member is added under the prefix nick and kept in
                                // channelUser for the OnJoin event.
                                c3.AddUser(from, channelUser);
                            }

                            // Without an enabled extended-join the stored account and real name
                            // are kept. Example with it enabled: ':bob!b@host JOIN #c acct :Bob
                            // Smith' gives account 'acct' and real name 'Bob Smith'.
                            var accountName = user.AccountName;
                            var realname = user.RealName;
                            // JOIN <channel> <account> :<realname> (extended-join)
                            if (param.Length > 3 && e.Server.CapsAvailable.ContainsKey("extended-join") &&
                                e.Server.CapsAvailable["extended-join"].Enabled)
                            {
                                accountName = param[3];
                            }

                            if (param.Length > 4 && e.Server.CapsAvailable.ContainsKey("extended-join") &&
                                e.Server.CapsAvailable["extended-join"].Enabled)
                            {
                                realname = TrimColon(string.Join(" ", param, 4, param.Length - 4));
                            }

                            // ChangeIal runs for every join, even when nothing changed.
                            ChangeIal(user, user.Ident, user.Host, realname,
                                      accountName, user.IsAway, user.IsBot, serverLine, e.RawLine, messageTags, serverTime,
                                      serverStamp, user.AwayMessage);

                            if (Strings.Compare(from, e.Server.Nick, true))
                            {
                                // After the client's own JOIN, the channel modes are queried; the
                                // 324 reply fills them in. OnUserJoin runs before OnJoin.
                                e.Server.SendRaw("MODE " + join_channel, false, true);
                                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                    {
                                        OnUserJoin.IRCCore_OnUserJoin(e.Server, c3);
                                    }));
                            }
                            // OnJoin fires for every join, the client's own included, after the
                            // state above is complete.
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnJoin.IRCCore_OnJoin(e.Server, c3, channelUser, user, serverLine, e.RawLine,
                                                    localTime, serverTime, serverStamp, messageTags);
                            }));

                            break;
                        }

                        // QUIT
                        case "QUIT":
                        {
                            // channelNicks maps each shared channel to the user's ChannelNick
                            // there, captured before removal so OnQuit can show the nick as it
                            // appeared in each channel.
                            var channelNicks = new SafeDictionary<string, string>();

                            lock (e.Server.Users.SyncRoot)
                            {
                                foreach (var c in user.Channels.Values)
                                {
                                    channelNicks.Add(c.Name, c.Users[from].ChannelNick);
                                }
                            }

                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnQuit.IRCCore_OnQuit(e.Server, user, message, channelNicks, serverLine, e.RawLine,
                                                    localTime, serverTime, serverStamp, messageTags);
                            }));

                            // After the handler returns the user is removed from each channel,
                            // then from the table.
                            if (e.Server.Users.ContainsKey(from))
                            {
                                lock (e.Server.Users.SyncRoot)
                                {
                                    foreach (var c in user.Channels.Values)
                                    {
                                        c.RemoveUser(from);
                                    }
                                }
                            }

                            e.Server.Users.Remove(from);
                            break;
                        }

                        // NICK
                        case "NICK":
                        {
                            // The new nick is param[2] colon-trimmed. Example: ':bob!b@host NICK
                            // :rob' renames bob to rob.
                            var newnick = param.Length > 2 ? TrimColon(param[2]) : string.Empty;
                            // Plugins can eat NICK. EatAll only skips the Nick event at the
                            // end; the nick change is still applied everywhere.
                            var eatData = (EatData) Options.Options.MainForm.Invoke(
                                new Func<EatData>(delegate
                                {
                                    // OnBeforeNick runs on the UI thread and its EatData result
                                    // comes back through Invoke's object return, hence the cast.
                                    return OnNick.IRCCore_OnBeforeNick(e.Server, user, from, newnick, serverLine, e.RawLine,
                                                                localTime, serverTime, serverStamp, messageTags);
                                }));

                            // Each channel entry is renamed in place: the ChannelUser's Nick is
                            // set, then its key moves from the old nick to the new one; the
                            // recent-speaker list follows when it holds the user.
                            lock (user.Channels.SyncRoot)
                            {
                                foreach (var item in user.Channels.Keys)
                                {
                                    var channel = e.Server.Channels[item];
                                    channel.Users[from].Nick = newnick;
                                    channel.Users.Change(from, newnick);
                                    if (Messages.UseRecentSpoke(channel.Name))
                                    {
                                        if (channel.RecentUsers.ContainsKey(from))
                                        {
                                            channel.RecentUsers[from].Nick = newnick;
                                            channel.RecentUsers.Change(from, newnick);
                                        }
                                    }
                                }
                            }

                            //Change the User Nick after the channels to preserve the current UserNick
                            user.Nick = newnick;
                            // The table key moves only after the channels, which still look the
                            // user up by the old nick; then both nick colours are recomputed on
                            // the renamed User.
                            e.Server.Users.Change(from, newnick);
                            e.Server.Users[newnick].SetNickColor();
                            e.Server.Users[newnick].SetNickColor2(true);

                            // For the client's own nick change, pending regain state is cleared
                            // when the old nick equals PrefNick and a regain is active, and the
                            // client's Nick is updated before OnUserNickChanged.
                            if (Strings.Compare(from, e.Server.Nick, true))
                            {
                                if (Strings.Compare(from, e.Server.PrefNick, false) && e.Server.RegainNick)
                                {
                                    e.Server.RegainNick = false;
                                    e.Server.RegainNickSent = false;
                                }
                                e.Server.Nick = newnick;
                                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                {
                                    OnUserNickChanged.IRCCore_OnUserNickChanged(e.Server, newnick, localTime, serverTime, messageTags);
                                }));
                            }

                            // This *has* to be done after target nick has been changed
                            var channelPrefix = new SafeDictionary<string, string>();
                            lock (e.Server.Users.SyncRoot)
                            {
                                foreach (var c in user.Channels.Values)
                                {
                                    // Each entry is read under the new key. Example: rob, formerly
                                    // bob, in #a gives one entry for '#a' holding rob's prefix
                                    // there.
                                    channelPrefix.Add(c.Name, c.Users[newnick].ChannelPrefix);
                                }
                            }

                            // EatAll only skips the Nick event; all state above is already
                            // changed.
                            if (eatData == EatData.EatAll)
                                break;

                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                // The EatData value is passed to OnNick, so values other than
                                // EatAll reach the handler.
                                OnNick.IRCCore_OnNick(e.Server, user, from, newnick, channelPrefix, serverLine, e.RawLine,
                                                    localTime, serverTime, serverStamp, messageTags, eatData);
                            }));

                            break;
                        }

                        // TOPIC HOOK
                        case "TOPIC":
                        {
                            // The prefixed TOPIC reads the text from param[3] on, colon-trimmed.
                            // Example: ':bob!b@host TOPIC #c :new text' stores 'new text'; the
                            // sender is the prefix user, unlike the unprefixed branch, which uses
                            // the server.
                            var topic_channel = param.Length > 2 ? TrimColon(param[2]) : string.Empty;
                            var topic = param.Length > 3 ? TrimColon(string.Join(" ", param, 3, param.Length - 3)) : string.Empty;

                            // The stored topic changes first, and the TOPIC event comes last.
                            if (!e.Server.Channels.ContainsKey(topic_channel))
                            {
                                WriteLine(e.Server, string.Format("TOPIC - channel doesn't exist {0}", topic_channel));
                            }
                            else
                            {
                                e.Server.Channels[topic_channel].Topic = topic;
                            }

                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnTopic.IRCCore_OnTopic(e.Server, topic_channel, user, topic, serverLine, e.RawLine,
                                                        localTime, serverTime, serverStamp, messageTags);
                            }));

                            break;
                        }

                        // KICK
                        case "KICK":
                        {
                            // Layout is ':op!o@host KICK #c bob :reason', giving channel '#c',
                            // kicked nick 'bob' and reason 'reason'; user is the kicker and kickee
                            // the target.
                            string kick_channel = param.Length > 2 ? TrimColon(param[2]) : string.Empty;
                            string kickee = param.Length > 3 ? param[3] : string.Empty;
                            message = TrimColon(param.Length > 4 ? string.Join(" ", param, 4, param.Length - 4) : string.Empty);

                            Channel.Channel c;
                            if (!e.Server.Channels.ContainsKey(kick_channel))
                            {
                                WriteLine(e.Server, string.Format("KICK - channel doesn't exist {0}", kick_channel));
                                c = new Channel.Channel(e.Server, kick_channel, string.Empty);
                            }
                            else
                            {
                                c = e.Server.Channels[kick_channel];
                            }

                            // As in PART, missing entries for the kicked user are created and
                            // written out with WriteLine, so the handlers always get a
                            // ChannelUser; a channel not in the table is a new Channel that is not
                            // stored.
                            if (!e.Server.Users.ContainsKey(kickee))
                            {
                                WriteLine(e.Server, string.Format("KICK - user {0} doesn't exist", kickee));
                                var us = new User(kickee, e.Server) {IalId = ++NickAddress.IalId};
                                e.Server.Users.Add(kickee, us);
                            }
                            
                            if (!c.Users.ContainsKey(kickee))
                            {
                                WriteLine(e.Server, string.Format("KICK - user {0} doesn't exist in channel {1}", kickee, kick_channel));
                                c.AddUser(kickee, new ChannelUser(e.Server.Users[kickee], c));
                            }

                            var u = c.Users[kickee];

                            // A kick of the client's own nick goes to OnUserKick and any other
                            // kick to OnKick. Both run before the removal.
                            if (Strings.Compare(kickee, e.Server.Nick, true))
                            {
                                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                {
                                    OnUserKick.IRCCore_OnUserKick(e.Server, c, user, message, serverLine, e.RawLine,
                                                        localTime, serverTime, serverStamp, messageTags);
                                }));
                            }
                            else
                            {
                                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                {
                                    OnKick.IRCCore_OnKick(e.Server, c, user, u, message, serverLine, e.RawLine,
                                                        localTime, serverTime, serverStamp, messageTags);
                                }));
                            }

                            // The kicked member is removed from the channel, and the channel from
                            // that user's list, after the handlers return.
                            c.RemoveUser(kickee, u);
                            e.Server.Users[kickee].Channels.Remove(kick_channel);

                            if (Strings.Compare(kickee, e.Server.Nick, true))
                            {
                                // If the client was kicked, RemoveChannel drops the channel.
                                RemoveChannel(e.Server, kick_channel);
                            }
                            else
                            {
                                if (user.Channels.Count == 0)
                                {
                                    user.Mark.Clear();
                                    if (WindowControl.GetFormWindow("\u0002" + user.Nick + "¦" + e.Server.Name) == null)
                                        e.Server.Users.Remove(from);
                                }
                            }
                            break;
                        }

                        // PING sent with a prefix
                        case "PING":
                            // With a prefix the token is param[2]: ':srv PING :abc' is answered
                            // with 'PONG :abc'.
                            e.Server.SendRaw("PONG " + (param.Length > 2 ? param[2] : string.Empty), false, true);
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnPing.IRCCore_OnPing(e.Server, message, serverLine, e.RawLine, localTime, serverTime,
                                                        messageTags);
                            }));
                            break;

                        // PONG sent with a prefix
                        case "PONG":
                            // Same lag measurement as the unprefixed PONG branch, with OnLag
                            // raised on the reader thread.
                            if (e.Server.HasSentPing)
                            {
                                // calculate Lag and fire OnLag event
                                e.Server.HasSentPing = false;
                                var pongrec = DateTime.UtcNow;
                                e.Server.PongRec = pongrec;
                                e.Server.Lag = pongrec - e.Server.PingSent;
                                if (e.Server.IsConnected && OnLag != null)
                                    OnLag.Invoke(e.Server, EventArgs.Empty);
                            }
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnPong.IRCCore_OnPong(e.Server, message, serverLine, e.RawLine, localTime, serverTime,
                                                        messageTags);
                            }));
                            break;

                        // ERROR
                        case "ERROR":
                            // Same as the unprefixed ERROR, but the prefix User is passed to
                            // OnError.
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnError.IRCCore_OnError(e.Server, user, "ERROR", message, serverLine, e.RawLine, ignore,
                                                        localTime, serverTime, serverStamp, messageTags);
                            }));

                            if (e.Server.IsConnected && e.Server.IsQutting)
                                e.Server.Disconnect(false);

                            break;

                        //Server Confirmation
                        case "001": // CONNECT
                        {
                            // stop identd incase response was not recieved from server
                            if (Identd.Identd.OnlyWhileConnecting)
                                Identd.Identd.Stop();

                            // Looking for a network name in the greeting: "Welcome to the <network> ..."
                            if (string.IsNullOrEmpty(e.Server.NetworkFromServer) &&
                                message.StartsWith("Welcome to the", StringComparison.OrdinalIgnoreCase))
                            {
                                // The network name is read only while none is known, from a
                                // greeting such as 'Welcome to the FooNet IRC Network bob', where
                                // word index 3 is 'FooNet'; a greeting of fewer than five words is
                                // ignored.
                                var welcome = message.Split(' ');
                                if (welcome.Length > 4)
                                {
                                    // The shown label comes from the server group when that option
                                    // is on and a connect string exists, using the text after the
                                    // first '=' up to the first '¦' (Example: 'x=Group¦y' gives
                                    // 'Group'); else from NetworkLabel when either label option is
                                    // on; else from the greeting word.
                                    if (ServerOptions.UseServerGroupLabels &&
                                        !string.IsNullOrEmpty(e.Server.ConnectString))
                                    {
                                        var splitter = e.Server.ConnectString.Split('=');
                                        if (splitter.Length > 1)
                                        {
                                            splitter = splitter[1].Split('¦');
                                            if (splitter.Length > 0)
                                            {
                                                SetNetworkNameText(splitter[0], e.Server);
                                            }
                                        }
                                    }
                                    else if (ServerOptions.UseServerGroupLabels || e.Server.UseNetworkLabel)
                                    {
                                        SetNetworkNameText(e.Server.NetworkLabel, e.Server);
                                    }
                                    else
                                    {
                                        SetNetworkNameText(welcome[3], e.Server);
                                    }
                                    // SetNetworkName always takes the greeting word, whatever
                                    // label was chosen above.
                                    SetNetworkName(welcome[3], e.Server);
                                }
                            }

                            // HostFromServ keeps the server's name from the prefix without its
                            // colon; the unprefixed TOPIC and the channel list replies fall back
                            // to it.
                            e.Server.HostFromServ = param[0].StartsWith(":", StringComparison.OrdinalIgnoreCase)
                                             ? param[0].Substring(1) : param[0];
                            // Once IsRegistered is set, the nick errors 432 and 433 no longer try
                            // the next nick.
                            e.Server.IsRegistered = true;

                            // The nick the server registered is param[2]; it replaces the client's
                            // nick unless empty or colon-prefixed.
                            if (param.Length > 2 && !string.IsNullOrEmpty(param[2]) && !param[2].StartsWith(":", StringComparison.Ordinal))
                                e.Server.Nick = param[2];

                            // OnRegistered is raised on the thread running ReadLine, before the
                            // welcome line reaches InsertRaw.
                            if (OnRegistered != null)
                                OnRegistered.Invoke(e.Server, EventArgs.Empty);

                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;
                        }

                        // Your host is <server>, running version <version>
                        case "002":
                        {
                            // The version text is everything after 'running version' in the whole
                            // line, stored under _ircdversion and replaced on each 002. Example:
                            // '... running version X' stores 'X'. The line then goes through the
                            // generic output.
                            var versionRegex = new Regex(@".*?running version (?<value>.*)", RegexOptions.IgnoreCase);
                            var versionMatch = versionRegex.Match(string.Join(" ", param));
                            if (versionMatch.Success)
                            {
                                if (e.Server.ServerVariables.ContainsKey("_ircdversion"))
                                {
                                    e.Server.ServerVariables["_ircdversion"] = versionMatch.Groups["value"].Value;
                                }
                                else
                                {
                                    e.Server.ServerVariables.Add("_ircdversion", versionMatch.Groups["value"].Value);
                                }
                            }
                            unhandled = true;
                            break;
                        }

                        // ServerAddress	= 004 Part2
                        case "004":
                            // The mode lists are taken only while SentCommands is false. Example:
                            // ':srv 004 me srv.name ver iow beIklmnt bklov' stores 'iow' as
                            // _USERMODES, 'beIklmnt' as _CHANNELMODES and 'bklov' as
                            // _CHANNELMODESARGS, each only when not stored yet.
                            if (!e.Server.SentCommands)
                            {
                                for (var i = 3; i < param.Length; i++)
                                {
                                    // A particular server marker in any item sets the user
                                    // prefixes to '.@+' for the mode letters 'qov'.
                                    if (param[i].IndexOf("OFFICEIRC", StringComparison.OrdinalIgnoreCase) > -1)
                                    {
                                        e.Server.UserPrefix = ".@+";
                                        e.Server.UserPrefixChars = "qov";
                                    }
                                }

                                if (param.Length > 5 && !e.Server.ServerVariables.ContainsKey("_USERMODES"))
                                    e.Server.ServerVariables.Add("_USERMODES", TrimColon(param[5]));
                                if (param.Length > 6 && !e.Server.ServerVariables.ContainsKey("_CHANNELMODES"))
                                    e.Server.ServerVariables.Add("_CHANNELMODES", TrimColon(param[6]));
                                if (param.Length > 7 && !e.Server.ServerVariables.ContainsKey("_CHANNELMODESARGS"))
                                    e.Server.ServerVariables.Add("_CHANNELMODESARGS", TrimColon(param[7]));
                            }

                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            // A version item starting with '5.' sends IRCX; the 800 reply turns
                            // IRCX support on, and a 421 for IRCX turns it off.
                            if (param.Length > 4 && param[4].StartsWith("5.", StringComparison.Ordinal))
                            {
                                // found IRCx support, send it!
                                e.Server.IRCxSent = true;
                                e.Server.SendRaw("IRCX", false, true);
                            }
                            break;

                        // ServerAddress /server Part2
                        case "005":
                        {
                            // "CHANLIMIT=#&:32 CHANNELLEN=50 KNOCK PREFIX=(qaohv)~&@%+,(ov)@+ SAFELIST"

                            var closingTextSeen = false;
                            // Each ISUPPORT token is split at its first '='; the first value seen
                            // for a key is stored and later ones are ignored. The first word
                            // starting with ':' begins the closing text, after which nothing more
                            // is stored. Example: 'CHANTYPES=#&' stores '#&', a bare 'SAFELIST'
                            // stores ''.
                            for (var i = 3; i < param.Length; i++)
                            {
                                var args = param[i].Split(new char[] { '=' }, 2);
                                if (!closingTextSeen && args.Length > 0 && !e.Server.ServerVariables.ContainsKey(args[0]) &&
                                    !string.IsNullOrEmpty(args[0].Trim()))
                                {
                                    if (args[0].StartsWith(":", StringComparison.Ordinal))
                                    {
                                        closingTextSeen = true;
                                    }
                                    else
                                    {
                                        e.Server.ServerVariables.Add(args[0], args.Length > 1 ? args[1] : string.Empty);
                                    }
                                }
                                // The per-token checks below run for every word, even after the
                                // closing text, and compare keys ignoring case.
                                if (param[i].StartsWith("network=", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (args.Length > 1 && !string.IsNullOrEmpty(args[1]))
                                    {
                                        SetNetworkNameText(args[1], e.Server);
                                        SetNetworkName(args[1], e.Server);
                                    }
                                }
                                else if (param[i].StartsWith("prefix=", StringComparison.OrdinalIgnoreCase))
                                {
                                    // PREFIX maps mode letters to symbols. Example: '(qaohv)~&@%+'
                                    // sets UserPrefixChars 'qaohv' and UserPrefix '~&@%+'.
                                    var reg = new Regex(@"\((?<name>.*)\)(?<value>.*)", RegexOptions.IgnoreCase);

                                    var val = reg.Match(args[1]);
                                    if (val.Success)
                                    {
                                        e.Server.UserPrefix = val.Groups["value"].Value;
                                        e.Server.UserPrefixChars = val.Groups["name"].Value;
                                    }
                                }
                                else if (param[i].StartsWith("chantypes=", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (args.Length == 2 && !string.IsNullOrEmpty(args[1].Trim()))
                                    {
                                        // The channel prefixes drive the channel-or-private
                                        // decision in PRIVMSG and the user-mode test in MODE.
                                        e.Server.ChannelPrefix = args[1];
                                    }
                                }
                                else if (param[i].StartsWith("chanmodes=", StringComparison.OrdinalIgnoreCase))
                                {
                                    // CHANMODES has four groups A,B,C,D. Group B letters always
                                    // take an argument and go to RealChannelModesWithRequiredArgs;
                                    // group C letters take one only when set and go to
                                    // RealChannelModesWithArgs. Example: 'beI,k,l,imnpst' gives
                                    // ['k'] and ['l']. Both lists are cleared even when the value
                                    // is empty or has another group count.
                                    e.Server.RealChannelModesWithArgs.Clear();
                                    e.Server.RealChannelModesWithRequiredArgs.Clear();
                                    if (args.Length == 2 && !string.IsNullOrEmpty(args[1].Trim()))
                                    {
                                        var modes = args[1].Split(',');
                                        if (modes.Length == 4)
                                        {
                                            for (var i2 = 0; i2 < modes[1].Length; i2++)
                                                e.Server.RealChannelModesWithRequiredArgs.Add(modes[1][i2].ToString());
                                            for (var i2 = 0; i2 < modes[2].Length; i2++)
                                                e.Server.RealChannelModesWithArgs.Add(modes[2][i2].ToString());
                                        }
                                        // The whole value is kept as ChannelModes whenever it is
                                        // not blank.
                                        e.Server.ChannelModes = args[1].Trim();
                                    }
                                }
                                else if (param[i].StartsWith("bot=", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (args.Length == 2 && !string.IsNullOrEmpty(args[1].Trim()))
                                    {
                                        // The bot mode letter is later looked for in WHO flags to
                                        // mark users as bots, and enables the 335 handling.
                                        e.Server.BotMode = args[1];
                                    }
                                }
                                else if (param[i].StartsWith("topiclen=", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (args.Length == 2 && !string.IsNullOrEmpty(args[1].Trim()))
                                    {
                                        // Convert.ToInt32 throws on a non-number, which ends this
                                        // line's processing in the catch below.
                                        e.Server.TopicLength = Convert.ToInt32(args[1]);
                                    }
                                }
                                else if (param[i].StartsWith("linelen=", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (args.Length == 2 && !string.IsNullOrEmpty(args[1].Trim()))
                                    {
                                        // A value that does not parse falls back to 512.
                                        e.Server.LineLength = Num.ToInt(args[1], 512);
                                    }
                                }
                                else if (param[i].StartsWith("maxlist=", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (args.Length == 2 && !string.IsNullOrEmpty(args[1].Trim()))
                                    {
                                        // MAXLIST pairs letters with a count of up to five digits.
                                        // Example: 'beI:100,q:50' gives ban, except and invite
                                        // lengths of 100 and a quiet length of 50; other letters
                                        // are skipped. The quiet length later decides whether 729
                                        // ends a quiet-list sync.
                                        var pattern = @"([a-zA-Z]+)\:(\d{1,5})";
                                        foreach (Match match in Regex.Matches(args[1], pattern))
                                        {
                                            for (var i2 = 0; i2 < match.Groups[1].ToString().Length; i2++)
                                            {
                                                switch (match.Groups[1].ToString()[i2])
                                                {
                                                    case 'b':
                                                        e.Server.BanLength = Convert.ToInt32(match.Groups[2].ToString());
                                                        break;
                                                    case 'e':
                                                        e.Server.ExceptLength = Convert.ToInt32(match.Groups[2].ToString());
                                                        break;
                                                    case 'I':
                                                        e.Server.InviteLength = Convert.ToInt32(match.Groups[2].ToString());
                                                        break;
                                                    case 'q':
                                                        e.Server.QuietLength = Convert.ToInt32(match.Groups[2].ToString());
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (param[i].StartsWith("ELIST=", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (args.Length > 1)
                                    {
                                        e.Server.Elist = args[1];
                                    }
                                }
                                else if (param[i].StartsWith("MAXLIST=", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (args.Length > 1)
                                    {
                                        e.Server.MaxTargets = ZensaLix.Utils.Num.ToInt(args[1], 1);
                                    }
                                }
                                else if (param[i].StartsWith("UTF8ONLY", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Any token starting with UTF8ONLY sets the flag, with or
                                    // without a value.
                                    e.Server.Utf8Only = true;
                                }

                                if (param[i].StartsWith("MODES=", StringComparison.OrdinalIgnoreCase))
                                {
                                    var count = 0;
                                    // A value that does not parse gives 0. Example: 'MODES=4' sets
                                    // ModesLength 4.
                                    int.TryParse(args[1], out count);
                                    e.Server.ModesLength = count;
                                }
                                if (param[i].StartsWith("STATUSMSG=", StringComparison.OrdinalIgnoreCase) && args.Length > 1)
                                {
                                    // STATUSMSG keeps the prefix symbols a message target may
                                    // carry before a channel name.
                                    e.Server.StatusMsg = args[1];
                                }
                                if (Strings.Compare(param[i], "WHOX", true))
                                {
                                    // WHOX must match the whole token, not only its start.
                                    e.Server.UseWhox = true;
                                }
                                // Before the startup commands, MONITOR and WATCH support is noted
                                // for the notify code, and NAMESX and UHNAMES are switched on at
                                // once with PROTOCTL.
                                if (!e.Server.SentCommands)
                                {
                                    if (param[i].StartsWith("monitor=", StringComparison.OrdinalIgnoreCase) ||
                                        Strings.Compare(param[1], "monitor", true))
                                    {
                                        e.Server.UseMonitor = true;
                                    }
                                    if (param[i].StartsWith("watch=", StringComparison.OrdinalIgnoreCase))
                                        e.Server.UseWatch = true;
                                    if (Strings.Compare(param[i], "NAMESX", true))
                                    {
                                        e.Server.SendRaw("PROTOCTL NAMESX", false, true);
                                        e.Server.UseNamesx = true;
                                    }
                                    if (Strings.Compare(param[i], "UHNAMES", true))
                                        e.Server.SendRaw("PROTOCTL UHNAMES", false, true);
                                }
                            }
                            // The label is applied again after each 005 with the same rules as in
                            // 001, minus the greeting fallback.
                            if (ServerOptions.UseServerGroupLabels &&
                                !string.IsNullOrEmpty(e.Server.ConnectString))
                            {
                                var splitter = e.Server.ConnectString.Split('=');
                                if (splitter.Length > 1)
                                {
                                    splitter = splitter[1].Split('¦');
                                    if (splitter.Length > 0)
                                    {
                                        SetNetworkNameText(splitter[0], e.Server);
                                    }
                                }
                            }
                            else if (ServerOptions.UseServerGroupLabels || e.Server.UseNetworkLabel)
                            {
                                SetNetworkNameText(e.Server.NetworkLabel, e.Server);
                            }

                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;
                        }

                        // RPL_UMODEIS (221)
                        case "221":
                            // The modes are param[3]; they are parsed before the handler runs.
                            UserModeParser.ParseModes(e.Server, param.Length > 3 ? TrimColon(param[3]) : string.Empty);
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnUserModes.IRCCore_OnUserModes(e.Server, user, param.Length > 3 ? TrimColon(param[3]) : string.Empty,
                                                        serverLine, e.RawLine, localTime, serverTime, serverStamp, messageTags);
                            }));
                            break;

                        // User USERHOST Reply
                        case "302":
                        {
                            // messages come back in form Nickname[*]=[+|-]Username@fully.qualified.domain.name
                            e.Server.UserhostSent = false;
                            var nick = string.Empty;
                            var ident = string.Empty;
                            var host = string.Empty;
                            var isAway = false;

                            // Only the text up to the first '=' and one following address is read.
                            // Example: 'bob*=-b@host' gives nick 'bob' with the '*' trimmed, ident
                            // 'b', host 'host' and away true because of the '-'; '+' means
                            // present.
                            var idx = message.IndexOf('=');
                            if (idx > -1)
                            {
                                nick = message.Substring(0, idx).Trim().TrimEnd('*');
                                var pp = message.Substring(idx + 1).Split('@');
                                if (pp.Length == 2)
                                {
                                    ident = pp[0].Trim();
                                    host = pp[1].Trim();
                                    if (ident.StartsWith("+", StringComparison.Ordinal))
                                        ident = ident.Substring(1);
                                    else if (ident.StartsWith("-", StringComparison.Ordinal))
                                    {
                                        isAway = true;
                                        ident = ident.Substring(1);
                                    }
                                }

                                // A nick not yet known gets a new User before ChangeIal stores the
                                // address and away state.
                                if (!string.IsNullOrEmpty(nick))
                                {
                                    if (!e.Server.Users.ContainsKey(nick))
                                    {
                                        var u2 = new User(nick, e.Server);
                                        u2.IalId = ++NickAddress.IalId;
                                        e.Server.Users.Add(nick, u2);
                                    }
                                    User u = e.Server.Users[nick];

                                    ChangeIal(u, ident, host, u.RealName,
                                                 u.AccountName, isAway, u.IsBot, serverLine, e.RawLine, messageTags,
                                                 serverTime, serverStamp, u.AwayMessage);

                                    // ChangedNickCasing receives the nick as spelled in the reply.
                                    ChangedNickCasing(u, nick);
                                }
                            }

                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                // OnUserHost receives the prefix User, which for this numeric is
                                // the server, with the parsed nick and host.
                                OnUserHost.IRCCore_OnUserHost(e.Server, user, nick, host, message,
                                                                   serverLine, e.RawLine, localTime, serverTime, serverStamp, messageTags);
                            }));

                            break;
                        }

                        // RPL_UNAWAY (305)
                        case "305":
                            // The handler runs first; the away state is cleared regardless.
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnUserAway.IRCCore_OnUserAway(e.Server, user, message, serverLine, e.RawLine,
                                                    localTime, serverTime, serverStamp, messageTags);
                            }));
                            // The client's away text and flag are cleared, and its own User entry
                            // is marked present.
                            e.Server.AwayMessage = string.Empty;
                            e.Server.Away = false;
                            if (e.Server.Users.ContainsKey(e.Server.Nick))
                            {
                                var ux = e.Server.Users[e.Server.Nick];
                                ChangeIal(ux, ux.Ident, ux.Host, ux.RealName, ux.AccountName, false,
                                    ux.IsBot, serverLine, e.RawLine, messageTags,
                                    serverTime, serverStamp, ux.AwayMessage);
                            }
                            break;

                        // RPL_NOWAWAY (306)
                        case "306":
                            // The client's own User entry is marked away first; AwayTime uses
                            // local time.
                            if (e.Server.Users.ContainsKey(e.Server.Nick))
                            {
                                var ux = e.Server.Users[e.Server.Nick];
                                ChangeIal(ux, ux.Ident, ux.Host, ux.RealName, ux.AccountName, true,
                                         ux.IsBot, serverLine, e.RawLine, messageTags, serverTime,
                                         serverStamp, ux.AwayMessage);
                            }
                            e.Server.Away = true;
                            e.Server.AwayTime = DateTime.Now;
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnUserAway.IRCCore_OnUserAway(e.Server, user, message, serverLine, e.RawLine,
                                                    localTime, serverTime, serverStamp, messageTags);
                            }));
                            break;

                        // RPL_ISON (303) 
                        case "303":
                            // Any 303 clears the list of pending notify commands.
                            e.Server.SentNotifyCommands.Clear();
                            // ISON replies are handled only when ISON is the notify method and a
                            // notify check was sent. Nicks are compared case-insensitive against
                            // the list that was asked for. A nick first seen offline raises
                            // nothing, while a new online nick or a changed status raises the
                            // online status event. The reply then goes on to the raw handler.
                            if (!e.Server.UseWatch && !e.Server.UseMonitor && e.Server.NotifySent)
                            {
                                ignore = true;
                                // Example: LastIsOnNicks ['bob', 'amy'] with ':srv 303 me :bob'
                                // marks bob found. On a first check bob is cached online and
                                // raises the event, while amy is cached offline without one; a
                                // later reply without bob raises bob's offline event.
                                foreach (var notifyNick in e.Server.LastIsOnNicks)
                                {
                                    var found = false;
                                    // The search starts at param[2], the client's own nick, and
                                    // compares each item colon-trimmed.
                                    for (var i = 2; i < param.Length; i++)
                                    {
                                        var otherNick = TrimColon(param[i]);
                                        if (!Strings.Compare(notifyNick, otherNick, true)) continue;
                                        found = true;
                                        break;
                                    }

                                    var exists = false;
                                    if (!e.Server.NotifyCache.ContainsKey(notifyNick))
                                    {
                                        var onlineItem = new Notify.OnlineItem
                                        {
                                            Nickname = notifyNick,
                                            Hostname = string.Empty,
                                            Server = e.Server,
                                            Online = found
                                        };
                                        e.Server.NotifyCache.Add(notifyNick, onlineItem);
                                    }
                                    else
                                    {
                                        exists = true;
                                    }
                                    // The status is compared before it is overwritten, so
                                    // statusChanged is false for a nick added to the cache just
                                    // above.
                                    var statusChanged = !(e.Server.NotifyCache[notifyNick].Online == found);
                                    e.Server.NotifyCache[notifyNick].Online = found;
                                    if ((!exists & found) || statusChanged)
                                    {
                                        Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                        {
                                            OnOnlineStatus.IRCCore_OnlineStatus(e.Server, user, notifyNick, string.Empty, found, string.Empty,
                                                                        serverLine, e.RawLine, localTime, serverTime, serverStamp, false, messageTags);
                                        }));
                                    }
                                }
                            }
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;

                        // RPL_CHANNELMODEIS (324) <nick> <channel> <modes> [args]
                        case "324":
                        {
                            // An empty mode reply ends here without raising OnModes.
                            var mode324 = (param.Length > 4 ? TrimColon(param[4]).ToCharArray() : new char[] { });
                            if (mode324.Length == 0)
                                break;

                            var channelName = param.Length > 3 ? TrimColon(param[3]) : string.Empty;
                            if (!e.Server.Channels.ContainsKey(channelName))
                            {
                                WriteLine(e.Server, string.Format("324 - channel doesn't exist {0}", channelName));
                            }
                            else
                            {
                                var c324 = e.Server.Channels[channelName];

                                // x tracks the current sign and z the index of the last argument
                                // used. Example: ':srv 324 me #c +kl key 10': 'k' is in the
                                // required-argument list, so z goes to 5 and 'key' is stored; 'l'
                                // takes an argument because x is true, so z goes to 6 and
                                // ChannelLimit becomes 10.
                                var x = mode324[0] == '+';
                                var z = 4;
                                for (var i = 0; i < mode324.Length; i++)
                                {
                                    var m = mode324[i];
                                    if (e.Server.RealChannelModesWithRequiredArgs.Contains(m.ToString()))
                                    {
                                        z++;
                                        // A letter whose argument is missing is skipped entirely,
                                        // including the property and flag updates below.
                                        if (z >= param.Length)
                                            continue;
                                        c324.ToggleFlagArgs(m.ToString(), TrimColon(param[z]), x);
                                    }
                                    if (e.Server.RealChannelModesWithArgs.Contains(m.ToString()))
                                    {
                                        if (x)
                                        {
                                            z++;
                                            if (z >= param.Length)
                                                continue;
                                            c324.ToggleFlagArgs(m.ToString(), TrimColon(param[z]), true);
                                        }
                                        else
                                        {
                                            // A group C letter being unset takes no argument, so
                                            // it is cleared without moving z.
                                            c324.ToggleFlagArgs(m.ToString(), string.Empty, false);
                                        }
                                    }

                                    // Known letters also set the matching Channel property; k and
                                    // l read the argument ChannelModeArgs holds after the toggle
                                    // above.
                                    switch (m)
                                    {
                                        case '+':
                                            x = true;
                                            break;
                                        case '-':
                                            x = false;
                                            break;
                                        case 'k':
                                            c324.ChannelPassword = c324.ChannelModeArgs["k"];
                                            break;
                                        case 'l':
                                            c324.ChannelLimit = !x ? 0 : Convert.ToInt32(c324.ChannelModeArgs["l"]);
                                            break;
                                        case 'm':
                                            c324.IsModerated = x;
                                            break;
                                        case 'i':
                                            c324.IsInviteOnly = x;
                                            break;
                                        case 'p':
                                            c324.IsPrivate = x;
                                            break;
                                        case 's':
                                            c324.IsSecret = x;
                                            break;
                                        case 't':
                                            c324.OnlyOpsSetTopic = x;
                                            break;
                                        case 'n':
                                            c324.NoExternalMsgs = x;
                                            break;
                                        case 'P':
                                            c324.IsSecure = x;
                                            break;
                                    }

                                    // Every letter except the signs is recorded as a flag with the
                                    // current sign.
                                    switch (m)
                                    {
                                        case '+':
                                        case '-':
                                            break;
                                        default:
                                            c324.ToggleFlag(m.ToString(), x);
                                            break;
                                    }
                                }
                            }
                            // OnModes fires even for a channel not in the table, with the modes
                            // and their arguments from param[4] on.
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnModes.IRCCore_OnModes(e.Server, user, channelName, TrimColon(string.Join(" ", param, 4, param.Length - 4)),
                                                        serverLine, e.RawLine, localTime, serverTime, serverStamp, messageTags);
                            }));
                            break;
                        }

                        // Channel creation time 329 <nick> <channel> <timestamp>
                        case "329":
                        {
                            // A missing or unparsable time gives 0, the start of Unix time, and
                            // the event still fires for a channel not in the table.
                            var channelNameCreation = param.Length > 3 ? TrimColon(param[3]) : string.Empty;
                            if (!e.Server.Channels.ContainsKey(channelNameCreation))
                            {
                                WriteLine(e.Server, string.Format("329 - channel doesn't exist {0}", channelNameCreation));
                            }
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                // param[4] is the creation time in Unix seconds, shown in local time.
                                OnCreatedOn.IRCCore_OnCreatedOn(e.Server, user, channelNameCreation,
                                    Date.FixTime("%ddd %mmm %dd %HH:%ii:%ss %yyyy", Date.UnixTimeToDate(Num.ToDouble(param.Length > 4 ? TrimColon(param[4]) : "0", 0)).ToLocalTime()),
                                    serverLine, e.RawLine, localTime, serverTime, serverStamp, messageTags);
                            }));
                            break;
                        }

                        // 330 <nick> <user> <account> :is using account <account>
                        case "330":
                        {
                            // Account updates need the user in the table and more than five items;
                            // the user is param[3] and the account param[4].
                            var uname = param.Length > 3 ? TrimColon(param[3]) : string.Empty;
                            if (param.Length > 5 && e.Server.Users.ContainsKey(uname))
                            {
                                var unick = e.Server.Users[uname];
                                ChangeIal(unick, unick.Ident, unick.Host, unick.RealName, TrimColon(param[4]),
                                         unick.IsAway, unick.IsBot, serverLine, e.RawLine,
                                         messageTags, serverTime, serverStamp, unick.AwayMessage);
                            }
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                           
                            break;
                        }

                        // RPL_TOPIC (332) <nick> <channel> :<topic>
                        case "332":
                        {
                            // The topic from param[4] on is stored, and OnTopics fires even when
                            // the channel is not known.
                            var channelNameRaw = param.Length > 3 ? TrimColon(param[3]) : string.Empty;
                            var topic = param.Length > 4 ? TrimColon(string.Join(" ", param, 4, param.Length - 4)) : string.Empty;

                            if (!e.Server.Channels.ContainsKey(channelNameRaw))
                            {
                                WriteLine(e.Server, string.Format("332 - channel doesn't exist {0}", channelNameRaw));
                            }
                            else
                            {
                                e.Server.Channels[channelNameRaw].Topic = topic;
                            }

                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnTopics.IRCCore_OnTopics(e.Server, user, channelNameRaw, topic, serverLine, e.RawLine,
                                                          localTime, serverTime, serverStamp, messageTags);
                            }));

                            break;
                        }

                        //RPL_TOPICINFO (333)
                        case "333":
                        {
                            const string dateformat333 = "%ddd %mmm %dd %HH:%ii:%ss %yyyy";

                            var channelNameTopic = param.Length > 3 ? TrimColon(param[3]) : string.Empty;

                            var setat = Date.FixTime(dateformat333,
                                                          (param.Length > 5
                                                               ? Date.UnixTimeToDate(Convert.ToDouble(TrimColon(param[5])))
                                                               : DateTime.UtcNow).ToLocalTime());
                            if (!e.Server.Channels.ContainsKey(channelNameTopic))
                            {
                                WriteLine(e.Server, string.Format("333 - channel doesn't exist {0}", channelNameTopic));
                            }
                            else
                            {
                                var c2 = e.Server.Channels[channelNameTopic];
                                c2.TopicSetBy = param.Length > 4 ? TrimColon(param[4]) : e.Server.HostFromServ;
                                c2.TopicSetAt = setat;
                            }
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnTopicSet.IRCCore_OnTopicSet(e.Server, user, channelNameTopic, setat,
                                                          param.Length > 4 ? TrimColon(param[4]) : e.Server.HostFromServ,
                                                          serverLine, e.RawLine, localTime, serverTime, serverStamp, messageTags);
                            }));
                            break;
                        }

                        // RPL_WHOREPLY (352)
                        // <nick> <channel> <ident> <host> <server> <nick> <H|G>[*][@|+] :<hops> <realname>
                        case "352":
                        {
                            if (param.Length > 7)
                            {
                                // Layout: ':srv 352 me #c b host srv bob H@ :0 Bob Smith' gives
                                // ident 'b', host 'host', nick 'bob' from param[7] and flags 'H@'
                                // from param[8]; a 'G' flag means away, and the bot letter from
                                // 005 marks a bot.
                                var nick = TrimColon(param[7]);

                                if (!e.Server.Users.ContainsKey(nick))
                                {
                                    var us = new User(nick, e.Server) { IalId = ++NickAddress.IalId };
                                    e.Server.Users.Add(nick, us);
                                }
                                User u = e.Server.Users[nick];

                                bool isbot = !(string.IsNullOrEmpty(e.Server.BotMode) || param[8].IndexOf(e.Server.BotMode, StringComparison.Ordinal) == -1);
                                bool isaway = (param[8].IndexOf("G", StringComparison.Ordinal) > -1);

                                // Read before ChangeIal stores the new state.
                                var awayChanged = u.IsAway != isaway;

                                // Real Name (after the hop count)
                                var words = message.Split(' ');
                                // The hop count is the first word of the trailing text, so 'Bob
                                // Smith' remains from '0 Bob Smith'.
                                var realname = string.Join(" ", words, 1, words.Length - 1);

                                ChangeIal(u, param[4], param[5], realname, u.AccountName,
                                        isaway, isbot, serverLine, e.RawLine,
                                        messageTags, serverTime, serverStamp, u.AwayMessage);

                                if (awayChanged)
                                    Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                    {
                                        // OnAway fires only when WHO reports a different away
                                        // state from the one stored.
                                        OnAway.IRCCore_OnAway(e.Server, u, u.Nick, isaway, serverLine);
                                    }));

                                Channel.Channel c = null;
                                // Inwho marks the channel as receiving a WHO list until its 315
                                // arrives.
                                if (e.Server.Channels.ContainsKey(param[3]))
                                {
                                    c = e.Server.Channels[param[3]];
                                    e.Server.Channels[param[3]].Inwho = true;
                                }

                                if (c == null || !c.Users.ContainsKey(nick))
                                {
                                    if (c != null)
                                        WriteLine(e.Server, string.Format("WHO - user {0} doesn't exist in channel {1}", nick, param[3]));
                                }
                                else
                                {
                                    channelUser = c.Users[nick];
                                    // The flags after their first character are the channel
                                    // prefixes. Example: 'H@+' gives '@+'. Only a change from the
                                    // stored prefixes updates the member; with multi-prefix the
                                    // flags are cleared first so the new set replaces the old.
                                    var prefix = param[8].Length > 0 ? param[8].Substring(1) : string.Empty;
                                    if (param[6].Length > 0 && !Strings.Compare(channelUser.ChannelPrefixAll, prefix, false))
                                    {
                                        string prevChannelNick = channelUser.ChannelNick;

                                        if ((e.Server.CapsAvailable.ContainsKey("multi-prefix") &&
                                             e.Server.CapsAvailable["multi-prefix"].Enabled))
                                        {
                                            channelUser.ClearFlags();
                                        }

                                        // NOTE: needs to go before .SetFlags!
                                        SetFlags(prefix, channelUser, true);

                                        Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                        {
                                            // OnPrefixChanged gets the nick as shown before the
                                            // update, so the handler can replace it.
                                            OnPrefixChanged.IRCCore_OnPrefixChanged(e.Server, c, channelUser, prevChannelNick);
                                        }));
                                    }
                                }

                                // The line is hidden while the channel's WHO sync is running.
                                ignore = (c != null) && c.SyncWho;

                                InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                                break;
                            }

                            // Replies with eight or fewer items are passed on unchanged.
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                      localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;
                        }

                        // RPL_ENDOFWHO (315)
                        case "315":
                        {
                            // "$channel :End of /WHO list."
                            var showEndSync = false;
                            // The channel is param[3]; its LastSync is stamped, and a running WHO
                            // sync ends here. The end line is hidden unless the sync asked for it
                            // to be shown.
                            if (param.Length > 3)
                            {
                                if (e.Server.Channels.ContainsKey(param[3]))
                                {
                                    e.Server.Channels[param[3]].LastSync = DateTime.UtcNow;
                                    if (e.Server.Channels[param[3]].SyncWho)
                                    {
                                        showEndSync = e.Server.Channels[param[3]].ShowEndSync;
                                        e.Server.Channels[param[3]].ShowEndSync = false;
                                        e.Server.Channels[param[3]].SyncWho = false;
                                        ignore = true;
                                    }
                                }
                                if (e.Server.Channels.ContainsKey(param[3]))
                                    e.Server.Channels[param[3]].Inwho = false;
                            }

                            // WhoSent is cleared for every end-of-WHO.
                            e.Server.WhoSent = false;

                            // The end of a sync is shown when the sync asked for it.
                            InsertRaw(param, raw, serverLine, e, user, ignore && !showEndSync,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);

                            break;
                        }

                        // RPL_LISTSTART (321)
                        case "321":
                            // LIST start, line and end share OnList and are told apart by
                            // ListType.
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnList.IRCCore_OnList(e.Server, user, string.Empty, 0, string.Empty, ListType.ListStart,
                                                      serverLine, e.RawLine, localTime, serverTime, serverStamp, messageTags);
                            }));
                            break;

                        // RPL_LIST (322)
                        // "<channel> <# visible> :<topic>" 
                        case "322":
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                // Example: ':srv 322 me #c 12 :topic' gives '#c', 12 users and
                                // 'topic'; an unparsable count gives 0.
                                OnList.IRCCore_OnList(e.Server, user, param.Length > 3 ? param[3] : string.Empty,
                                                      param.Length > 4 ? Num.ToInt(param[4], 0) : 0, message, ListType.ListLine,
                                                      serverLine, e.RawLine, localTime, serverTime, serverStamp, messageTags);
                            }));
                            break;

                        // RPL_LISTEND (323)
                        case "323":
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnList.IRCCore_OnList(e.Server, user, string.Empty, 0, string.Empty, ListType.ListEnd,
                                                      serverLine, e.RawLine, localTime, serverTime, serverStamp, messageTags);
                            }));
                            break;

                        // RPL_NAMREPLY (353)
                        case "353":
                        {
                            // NAMES layout: ':srv 353 me = #c :@bob +amy carl', so the channel is
                            // param[4] and names start at param[5]. Replies for channels not in
                            // the table are only passed to InsertRaw.
                            var nameschan = param.Length > 4 ? param[4] : string.Empty;
                            if (e.Server.Channels.ContainsKey(nameschan))
                            {
                                var c = e.Server.Channels[nameschan];

                                // Switch to a stringbuilder to make it less resource intensive for large lists of names
                                stringBuilder = new StringBuilder();

                                for (var i = 5; i < param.Length; i++)
                                {
                                    if (!string.IsNullOrEmpty(param[i]))
                                    {
                                        // Each name is colon-trimmed and passed to
                                        // StripPrefixfromNick; with userhost-in-names a
                                        // 'nick!ident@host' form is split, using the last '@' for
                                        // the host.
                                        var val = TrimColon(param[i]);
                                        var nick = StripPrefixfromNick(val, e.Server);
                                        var n = nick.IndexOf("!", StringComparison.Ordinal);
                                        var a = nick.LastIndexOf("@", StringComparison.Ordinal);

                                        var imident = string.Empty;
                                        var imhostname = string.Empty;

                                        if (n > -1 && a > -1)
                                        {
                                            imident = nick.Substring(n + 1, a - n - 1);
                                            imhostname = nick.Substring(a + 1, nick.Length - a - 1);
                                            nick = nick.Substring(0, n);
                                        }

                                        // A nick not yet known gets a User, and its address is
                                        // stored only when the reply carried one.
                                        if (!e.Server.Users.ContainsKey(nick))
                                        {
                                            var us = new User(nick, e.Server) {IalId = ++NickAddress.IalId};
                                            e.Server.Users.Add(nick, us);
                                        }
                                        User u = e.Server.Users[nick];

                                        if (n > -1 && a > -1)
                                            ChangeIal(u, imident, imhostname, u.RealName, u.AccountName, u.IsAway, u.IsBot,
                                                         serverLine, e.RawLine, messageTags, serverTime, serverStamp, u.AwayMessage);

                                        if (c.Users.ContainsKey(nick))
                                        {
                                            channelUser = c.Users[nick];
                                            var prevChannelNick = channelUser.ChannelNick;

                                            // With NAMESX or multi-prefix the reply lists every
                                            // prefix, so the old flags are cleared before SetFlags
                                            // applies the new set.
                                            if (e.Server.UseNamesx ||
                                                (e.Server.CapsAvailable.ContainsKey("multi-prefix") &&
                                                 e.Server.CapsAvailable["multi-prefix"].Enabled))
                                            {
                                                channelUser.ClearFlags();
                                            }

                                            // NOTE: needs to go before .SetFlags!
                                            SetFlags(val, channelUser, false);

                                            // The prefix change is raised only when the shown
                                            // nick with its prefix changed.
                                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                            {
                                                // The comparison runs on the UI thread after
                                                // SetFlags, so the event fires only when the shown
                                                // nick with its prefixes changed.
                                                if (prevChannelNick != channelUser.ChannelNick)
                                                {
                                                    OnPrefixChanged.IRCCore_OnPrefixChanged(e.Server, c, channelUser, prevChannelNick);
                                                }
                                            }));

                                            // Each member's shown nick is collected,
                                            // space-separated, for the OnNames event.
                                            stringBuilder.Append(channelUser.ChannelNick);
                                            stringBuilder.Append(' ');
                                        }
                                        else
                                        {
                                            // A name not yet in the channel becomes a member,
                                            // linked both ways between User and Channel.
                                            channelUser = new ChannelUser(u, c);

                                            u.Channels.Add(param[4], c);
                                            c.AddUser(nick, channelUser);

                                            SetFlags(val, channelUser, false);

                                            stringBuilder.Append(channelUser.ChannelNick);
                                            stringBuilder.Append(' ');
                                        }
                                    }
                                }

                                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                {
                                    // OnNames gets this reply's names with their prefixes,
                                    // trailing space removed.
                                    OnNames.IRCCore_OnNames(e.Server, user, c, stringBuilder.ToString().TrimEnd(),
                                                    serverLine, serverTime, serverStamp, messageTags);
                                }));

                                // The reply is hidden while the channel is syncing.
                                ignore = e.Server.Channels[nameschan].SyncChannel;
                            }

                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;
                        }

                        // RPL_WHOSPCRPL (354) reply to our WHOX request tagged 995
                        case "354":
                        {
                            // Only WHOX replies tagged 995 are read. The fields are read as
                            // channel param[4], ident param[5], host param[6], nick param[8],
                            // flags param[9] and account param[12]; a field starting with ':' is
                            // the trailing real name instead. An account of '0' means none.
                            if (param.Length > 8 && Strings.Compare(param[3], "995", false))
                            {
                                var nick = param[8];
                                if (!e.Server.Users.ContainsKey(nick))
                                {
                                    var us = new User(nick, e.Server) { IalId = ++NickAddress.IalId };
                                    e.Server.Users.Add(nick, us);
                                }
                                User u = e.Server.Users[nick];

                                Channel.Channel c = e.Server.Channels.ContainsKey(param[4]) ? e.Server.Channels[param[4]] : null;

                                if (c != null)
                                    e.Server.Channels[param[4]].Inwho = true;

                                bool isaway = u.IsAway;
                                var isbot = u.IsBot;

                                if (param.Length > 9 && !param[9].StartsWith(":", StringComparison.Ordinal))
                                {
                                    isbot = !(string.IsNullOrEmpty(e.Server.BotMode) || param[9].IndexOf(e.Server.BotMode, StringComparison.Ordinal) == -1);
                                    isaway = (param[9].IndexOf("G", StringComparison.Ordinal) > -1);
                                }

                                var accountname = u.AccountName;
                                if (param.Length > 12 && !param[12].StartsWith(":", StringComparison.Ordinal))
                                {
                                    accountname = (Strings.Compare(param[12], "0", false) || Strings.Compare(param[12], ":0", false) ? string.Empty : param[12]);
                                }

                                // Real Name
                                var realname = u.RealName;
                                // The real name is the trailing text when any item from the nick
                                // on starts with ':'; otherwise the stored one is kept.
                                for (var i = 8; i < param.Length; i++)
                                {
                                    if (param[i].StartsWith(":", StringComparison.Ordinal))
                                    {
                                        realname = message;
                                        break;
                                    }
                                }

                                // Read before ChangeIal stores the new state.
                                var awayChanged = u.IsAway != isaway;
                                ChangeIal(u, param[5], param[6], realname, accountname,
                                        isaway, isbot, serverLine, e.RawLine, messageTags,
                                        serverTime, serverStamp, u.AwayMessage);

                                // OnAway fires only when the reply changed the stored away state.
                                if (awayChanged)
                                    Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                    {
                                        OnAway.IRCCore_OnAway(e.Server, u, u.Nick, isaway, serverLine);
                                    }));

                                // A reply for a channel not in the table still updates the user,
                                // is written out with WriteLine and is not passed to InsertRaw.
                                if (c == null)
                                {
                                    WriteLine(e.Server, string.Format("WHO - channel doesn't exist {0}", param[4]));
                                    break;
                                }

                                if (param.Length > 9 && !param[9].StartsWith(":", StringComparison.Ordinal))
                                {
                                    channelUser = c.Users[nick];
                                    // As in 352, the flags after their first character are the
                                    // prefixes, and only a change updates the member.
                                    var prefix = param[9].Length > 0 ? param[9].Substring(1) : string.Empty;
                                    if (param[9].Length > 0 && !Strings.Compare(channelUser.ChannelPrefixAll, prefix, false))
                                    {
                                        string prevChannelNick = channelUser.ChannelNick;

                                        if ((e.Server.CapsAvailable.ContainsKey("multi-prefix") &&
                                             e.Server.CapsAvailable["multi-prefix"].Enabled))
                                        {
                                            channelUser.ClearFlags();
                                        }

                                        // NOTE: needs to go before .SetFlags!
                                        SetFlags(prefix, channelUser, true);

                                        Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                        {
                                            OnPrefixChanged.IRCCore_OnPrefixChanged(e.Server, c, channelUser, prevChannelNick);
                                        }));
                                    }
                                }

                                // Hidden while the channel's WHO sync is running.
                                ignore = c.SyncWho;

                                InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);

                                break;
                            }

                            // Replies with another tag or too few items are passed on unchanged.
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                      localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;
                        }

                        // ENDOFNAMES
                        case "366":
                        {
                            var nchan = param.Length > 3 ? param[3] : string.Empty;
                            // EndOfNames is set for the channel; a running channel sync ends here
                            // and the line is hidden. SyncChannel is also cleared by the list-end
                            // replies below, by whichever arrives while it is set.
                            var c2 = e.Server.Channels.ContainsKey(nchan) ? e.Server.Channels[nchan] : null;
                            if (c2 != null)
                            {
                                c2.EndOfNames = true;
                                if (c2.SyncChannel)
                                {
                                    c2.SyncChannel = false;
                                    ignore = true;
                                }
                            }

                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);

                            break;
                        }

                        // INVITE LIST (346) <nick> <channel> <mask> [<setby> <setat>]
                        case "346":
                        {
                            var chanIL = param.Length > 3 ? param[3] : string.Empty;
                            var inviteParam = param.Length > 4 ? param[4] : string.Empty;

                            if (e.Server.Channels.ContainsKey(chanIL))
                            {
                                // CheckChannelListMask gives the mask's index or -1. A new mask is
                                // added with setter param[5], or the server name, and Unix set
                                // time param[6], or 0; an existing entry takes only the fields
                                // present and is written back to the list. Example: ':srv 346 me
                                // #c *!*@host op 1000' stores mask '*!*@host', setter 'op', time
                                // 1000.
                                var index = CheckChannelListMask(e.Server.Channels[chanIL].InviteList, inviteParam);
                                if (index == -1)
                                {
                                    e.Server.Channels[chanIL].InviteList.Add(new ChannelMask(inviteParam, param.Length > 6 ? Num.ToLong(TrimColon(param[6]), 0) : 0,
                                        param.Length > 5 ? param[5] : e.Server.HostFromServ));
                                }
                                else
                                {
                                    var cm = e.Server.Channels[chanIL].InviteList[index];
                                    if (param.Length > 5)
                                        cm.SetBy = param[5];
                                    if (param.Length > 6)
                                        cm.SetAt = Num.ToLong(TrimColon(param[6]), 0);
                                    e.Server.Channels[chanIL].InviteList[index] = cm;
                                }
                                // Hidden while the channel is syncing.
                                ignore = e.Server.Channels[chanIL].SyncChannel;
                            }

                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;
                        }

                        // INVITE LIST END (347)
                        case "347":
                        {
                            var chan347 = param.Length > 3 ? param[3] : string.Empty;
                            if (e.Server.Channels.ContainsKey(chan347))
                            {
                                if (e.Server.Channels[chan347].SyncChannel)
                                {
                                    ignore = true;
                                    e.Server.Channels[chan347].SyncChannel = false;
                                }
                                // InviteSynced2 records that the invite list arrived in full.
                                e.Server.Channels[chan347].InviteSynced2 = true;
                            }

                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;
                        }

                        // EXCEPT LIST (348) <nick> <channel> <mask> [<setby> <setat>]
                        case "348":
                        {
                            var chan348 = param.Length > 3 ? param[3] : string.Empty;
                            var exceptMask = param.Length > 4 ? param[4] : string.Empty;
                            if (e.Server.Channels.ContainsKey(chan348))
                            {
                                // Except entries follow the same rules as the invite list, with
                                // setter and set time from param[5] and param[6].
                                var index = CheckChannelListMask(e.Server.Channels[chan348].ExceptList, exceptMask);
                                if (index == -1)
                                {
                                    e.Server.Channels[chan348].ExceptList.Add(new ChannelMask(exceptMask, param.Length > 6 ? Num.ToLong(TrimColon(param[6]), 0) : 0,
                                        param.Length > 5 ? param[5] : e.Server.HostFromServ));
                                }
                                else
                                {
                                    var cm = e.Server.Channels[chan348].ExceptList[index];
                                    if (param.Length > 5)
                                        cm.SetBy = param[5];
                                    if (param.Length > 6)
                                        cm.SetAt = Num.ToLong(TrimColon(param[6]), 0);
                                    e.Server.Channels[chan348].ExceptList[index] = cm;
                                }
                                // Hidden while the channel is syncing.
                                ignore = e.Server.Channels[chan348].SyncChannel;
                            }

                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;
                        }

                        // EXCEPT LIST END (349)
                        case "349":
                        {
                            var chan349 = param.Length > 3 ? param[3] : string.Empty;
                            if (e.Server.Channels.ContainsKey(chan349))
                            {
                                if (e.Server.Channels[chan349].SyncChannel)
                                {
                                    ignore = true;
                                    e.Server.Channels[chan349].SyncChannel = false;
                                }
                                // ExceptionSynced2 records that the except list arrived in full.
                                e.Server.Channels[chan349].ExceptionSynced2 = true;
                            }

                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;
                        }

                        // Banlist (367)
                        // "$channel $banmask :$hostname $set_time" 
                        case "367":
                        {
                            var chan367 = param.Length > 3 ? param[3] : string.Empty;
                            var mask367 = param.Length > 4 ? param[4] : string.Empty;
                            if (e.Server.Channels.ContainsKey(chan367))
                            {
                                // Ban entries follow the same rules; setter and set time come from
                                // param[5] and param[6].
                                var index = CheckChannelListMask(e.Server.Channels[chan367].BanList, mask367);
                                if (index == -1)
                                {
                                    e.Server.Channels[chan367].BanList.Add(new ChannelMask(mask367, param.Length > 6 ? Num.ToLong(TrimColon(param[6]), 0) : 0,
                                        param.Length > 5 ? param[5] : e.Server.HostFromServ));
                                }
                                else
                                {
                                    var cm = e.Server.Channels[chan367].BanList[index];
                                    if (param.Length > 5)
                                        cm.SetBy = param[5];
                                    if (param.Length > 6)
                                        cm.SetAt = Num.ToLong(TrimColon(param[6]), 0);
                                    e.Server.Channels[chan367].BanList[index] = cm;
                                }
                                // Hidden while the channel is syncing.
                                ignore = e.Server.Channels[chan367].SyncChannel;
                            }

                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;
                        }

                        // BAN LIST END (368)
                        case "368":
                        {
                            var chan368 = param.Length > 3 ? param[3] : string.Empty;
                            if (e.Server.Channels.ContainsKey(chan368))
                            {
                                if (e.Server.Channels[chan368].SyncChannel)
                                {
                                    ignore = true;
                                    e.Server.Channels[chan368].SyncChannel = false;
                                }
                                // BanSynced2 records that the ban list arrived in full.
                                e.Server.Channels[chan368].BanSynced2 = true;
                            }

                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;
                        }

                        // QUIET/SILENCE LIST (728)
                        case "728":
                        {
                            var chan728 = param.Length > 3 ? param[3] : string.Empty;
                            // Quiet replies carry an extra item before the mask, so the mask is
                            // param[5], the setter param[6] and the set time param[7].
                            var mask728 = param.Length > 5 ? param[5] : string.Empty;
                            if (e.Server.Channels.ContainsKey(chan728))
                            {
                                var index = CheckChannelListMask(e.Server.Channels[chan728].QuietList, mask728);
                                if (index == -1)
                                {
                                    e.Server.Channels[chan728].QuietList.Add(new ChannelMask(mask728, param.Length > 7 ? Num.ToLong(TrimColon(param[7]), 0) : 0,
                                        param.Length > 6 ? param[6] : e.Server.HostFromServ));
                                }
                                else
                                {
                                    var cm = e.Server.Channels[chan728].QuietList[index];
                                    if (param.Length > 6)
                                        cm.SetBy = param[6];
                                    if (param.Length > 7)
                                        cm.SetAt = Num.ToLong(TrimColon(param[7]), 0);
                                    e.Server.Channels[chan728].QuietList[index] = cm;
                                }
                                ignore = e.Server.Channels[chan728].SyncChannel;
                            }

                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;
                        }

                        // QUIET/SILENCE LIST END (729)
                        case "729":
                        {
                            var chan729 = param.Length > 3 ? param[3] : string.Empty;
                            // The end of the quiet list touches channel state only when the server
                            // announced a quiet length in MAXLIST.
                            if (e.Server.QuietLength > 0)
                            {
                                if (e.Server.Channels.ContainsKey(chan729))
                                {
                                    if (e.Server.Channels[chan729].SyncChannel)
                                    {
                                        ignore = true;
                                        e.Server.Channels[chan729].SyncChannel = false;
                                    }
                                    e.Server.Channels[chan729].QuietSynced2 = true;
                                }
                            }

                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;
                        }

                        // RPL_WHOISUSER (311) <nick> <user> <ident> <host> * :<realname>
                        case "311":
                        {
                            // Layout: ':srv 311 me bob b host * :Bob Smith'. The real name from
                            // param[7] on updates a known user, keeping ident and host; with
                            // exactly seven items it is empty.
                            var username = param.Length > 3 ? param[3] : string.Empty;
                            var ual = e.Server.Users.ContainsKey(username) ? e.Server.Users[username] : null;
                            if (ual != null && param.Length > 5 && param.Length > 6)
                            {
                                var realname = string.Join(" ", param, 7, param.Length - 7);
                                ChangeIal(ual, ual.Ident, ual.Host, TrimColon(realname), ual.AccountName, ual.IsAway,
                                         ual.IsBot, serverLine, e.RawLine, messageTags, serverTime,
                                         serverStamp, ual.AwayMessage);
                            }
                            // During a UWHO the nick, ident@host and real name go to the address
                            // book.
                            if (e.Server.UwhoSent && param.Length > 5)
                            {
                                Abook.Nick = username;
                                Abook.Address = param[4] + '@' + param[5];

                                if (param.Length > 6)
                                {
                                    var realname = string.Join(" ", param, 7, param.Length - 7);
                                    Abook.Name = realname.StartsWith(":", StringComparison.Ordinal) ? realname.Substring(1) : realname;
                                }
                            }
                            // Replies to a UWHO only fill the address book.
                            InsertRaw(param, raw, serverLine, e, user, ignore || e.Server.UwhoSent,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;
                        }

                        // RPL_WHOISSERVER (312)
                        case "312":
                            if (e.Server.UwhoSent)
                            {
                                // During a UWHO the server text from param[4] on, with every colon
                                // removed, goes to the address book.
                                Abook.Server = string.Join(" ", param, 4, param.Length - 4).Replace(":", string.Empty);
                            }
                            InsertRaw(param, raw, serverLine, e, user, ignore || e.Server.UwhoSent,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;

                        // RPL_WHOISCHANNELS (319) <nick> <user> :<channels>
                        case "319":
                            // The channel list is the text from param[4] on, colon-trimmed; unlike
                            // 311 and 312, this line is shown during a UWHO too.
                            message = param.Length > 3 ? TrimColon(string.Join(" ", param, 4, param.Length - 4)) : string.Empty;
                            if (e.Server.UwhoSent)
                            {
                                Abook.Channels = message;
                            }
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);

                            break;

                        // RPL_WHOISLCHANNELS2 (344)
                        case "344":
                        {
                            var temp = string.Empty;
                            var handled = false;
                            // When the stored server version names either of the two servers
                            // checked here, the text from param[5] on is followed by param[4] in
                            // parentheses; otherwise it is the text from param[4] on with 'on ' in
                            // front. OnRaw gets the nick followed by that text.
                            if (param.Length > 4 && e.Server.ServerVariables.ContainsKey("_ircdversion"))
                            {
                                if (e.Server.ServerVariables["_ircdversion"].Contains("InspIRCd") ||
                                    e.Server.ServerVariables["_ircdversion"].Contains("UnrealIRCd"))
                                {
                                    message = TrimColon(string.Join(" ", param, 5, param.Length - 5)) + " (" + param[4] + ")";
                                    temp = message;
                                    handled = true;
                                }
                            }
                            if (!handled)
                            {
                                message = param.Length > 3 ? TrimColon(string.Join(" ", param, 4, param.Length - 4)) : string.Empty;
                                temp = string.Format("on {0}", message);
                            }
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnRaw.IRCCore_OnRaw(e.Server, user, param[1], (param.Length > 3 ? param[3] : string.Empty) + " " + temp, serverLine, e.RawLine,
                                                        ignore, localTime, serverTime, serverStamp, messageTags, address, fulladdress);
                            }));
                            break;
                        }

                        // RPL_WHOWASUSER (314)
                        case "314":
                            // WHOWAS user lines are passed on unchanged.
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;

                        // RPL_AWAY (301)
                        case "301":
                            // The away reply reaches InsertRaw first; during a UWHO its text also
                            // goes to the address book.
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);

                            if (e.Server.UwhoSent)
                            {
                                Abook.AwayInfo = TrimColon(message);
                            }

                            break;

                        // RPL_WHOISHELPOP (310)
                        case "310":
                            // During a UWHO the text is stored as an operator status line.
                            if (e.Server.UwhoSent)
                            {
                                Abook.Status = "IRC Operator (" + TrimColon(message) + ')';
                            }

                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;

                        // Other whois replies
                        case "286":
                        case "287":
                        case "290":
                        case "291":
                        case "275":
                        case "307":
                        case "313":
                        case "316":
                        case "320":
                        // 335  <nick>  :is a bot on <channel>
                        case "335":
                        case "378":
                        case "379":
                        case "614":
                        case "615":
                        case "616":
                        case "671":
                        case "276":
                        // 369  <nick> :End of WHOWAS
                        case "369":
                            // For 335 with a bot mode known, the user named in param[2] is marked
                            // as a bot when in the table. All these replies are hidden during a
                            // UWHO.
                            if (Strings.Compare(param[1], "335", false) && !string.IsNullOrEmpty(e.Server.BotMode))
                            {
                                if (user != null)
                                {
                                    var botatnick = param.Length > 2 ? param[2] : string.Empty;
                                    var us1 = e.Server.Users.ContainsKey(botatnick)
                                                  ? e.Server.Users[botatnick]
                                                  : null;
                                    if (us1 != null)
                                        ChangeIal(us1, us1.Ident, us1.Host, us1.RealName, us1.AccountName,
                                                 us1.IsAway, true, serverLine, e.RawLine, messageTags, serverTime,
                                                 serverStamp, us1.AwayMessage);
                                }
                            }
                            InsertRaw(param, raw, serverLine, e, user, ignore || e.Server.UwhoSent,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;

                        // RPL_ENDOFWHOIS (318)
                        case "318":
                            {
                                // The end line is hidden during a UWHO, which instead opens the
                                // address book's whois page for param[3] on the UI thread; both
                                // whois flags are cleared afterwards.
                                InsertRaw(param, raw, serverLine, e, user, ignore || e.Server.UwhoSent,
                                              localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);

                                // At the end of a UWHO, the collected data is shown on the address
                                // book's whois page.
                                if (e.Server.UwhoSent)
                                {
                                    Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                    {
                                        Abook.AbookCmd(new[] { "/abook", "-w", param.Length > 3 ? param[3] : string.Empty }, e.Server, Abook.Window);
                                    }));
                                }
                                e.Server.UwhoSent = false;
                                e.Server.WhoisSent = false;
                            }
                            break;

                        // 338 WHOIS actual host/ip line
                        case "338":
                            // Two layouts are handled. With param[5] starting ':', param[4] is
                            // appended to the text: ':srv 338 me bob host :actually using host'
                            // gives 'actually using host host'. With plain param[4] and param[5],
                            // the text becomes 'is actually <param[4]> [<param[5]>]'.
                            if (param.Length > 5)
                            {
                                if (param[5].StartsWith(":",StringComparison.Ordinal))
                                {
                                    message = message + " " + param[4];
                                }
                                else if (!param[4].StartsWith(":", StringComparison.Ordinal))
                                {
                                    message = "is actually " + param[4] + " [" + param[5] + ']';
                                }
                            }
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnRaw.IRCCore_OnRaw(e.Server, user, param[1], (param.Length > 3 ? param[3] : string.Empty) + " " + message, serverLine, e.RawLine,
                                                        ignore, localTime, serverTime, serverStamp, messageTags, address, fulladdress);
                            }));
                            break;

                        // 317 WHOIS IDLE Line <nick> <user> <idle secs> <signon time> :seconds idle, signon time
                        case "317":
                            if (param.Length > 5)
                            {
                                var sTimeStamp = Date.UnixTimeToDate(Convert.ToDouble(param[5]));
                                var result = sTimeStamp.ToLocalTime();
                                var value = DateTime.Now;
                                var span = value.Subtract(result);

                                double isecss = -Convert.ToDouble(param[4]);
                                var otherresult = DateTime.Now;
                                otherresult = otherresult.AddSeconds(isecss);

                                var value2 = DateTime.Now;
                                var span2 = value2.Subtract(otherresult);
                                stringBuilder = new StringBuilder();
                                stringBuilder.Append("has been idle ");
                                var t1 = FormatDate(span2).TrimEnd();
                                stringBuilder.Append(string.IsNullOrEmpty(t1.Trim()) ? "0secs" : t1);
                                stringBuilder.Append(", signed on ");
                                var t2 = FormatDate(span).TrimEnd();
                                stringBuilder.Append(string.IsNullOrEmpty(t2.Trim()) ? "0secs" : t2);
                                stringBuilder.Append(" ago");
                                message = stringBuilder.ToString();
                                // During a UWHO the idle and sign-on texts go to the address book.
                                if (e.Server.UwhoSent)
                                {
                                    Abook.IdleTime = string.IsNullOrEmpty(t1.Trim()) ? "0secs" : t1;
                                    Abook.LoginTime = string.IsNullOrEmpty(t2.Trim()) ? "0secs" : t2;
                                }
                            }
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnRaw.IRCCore_OnRaw(e.Server, user, param[1], (param.Length > 3 ? param[3] : string.Empty) + " " + message, serverLine, e.RawLine,
                                                        ignore, localTime, serverTime, serverStamp, messageTags, address, fulladdress);
                            }));
                            break;

                        /** System Error Handling (ERRORS) */

                        // ERR_NOSUCHNICK (401)
                        case "401":
                            // During UWHO or a user CTCP, the no-such-nick reply is hidden. The
                            // CTCP case puts the reply in the address book instead.
                            if (e.Server.UwhoSent)
                                ignore = true;

                            if (e.Server.UctcpSent)
                            {
                                ignore = true;
                                // UctcpSent is cleared, so only this one error is redirected to
                                // the address book.
                                e.Server.UctcpSent = false;
                                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                {
                                    Abook.CtcpReply = TrimColon(message);
                                    if (Options.Options.MainForm.AddressBook != null) Options.Options.MainForm.AddressBook.SetCtcp();
                                }));
                            }

                            raw = true; // force output
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;

                        // RPL_TRYAGAIN (263)
                        case "263":
                            // The retry notice is forced out; when a channel list is pending it
                            // also ends it by clearing both list flags and raising ListEnd.
                            raw = true;
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            // TRYAGAIN ends a pending channel listing.
                            if (e.Server.RecieveList)
                            {
                                e.Server.RecieveList = e.Server.BlockList = false;
                                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                {
                                    OnList.IRCCore_OnList(e.Server, user, string.Empty, 0, string.Empty, ListType.ListEnd,
                                                          serverLine, e.RawLine, localTime, serverTime, serverStamp, messageTags);
                                }));
                            }
                            break;

                        case "402":
                        case "403":
                        case "405":
                        case "406":
                        case "407":
                        case "408":
                        case "409":
                        case "411":
                        case "412":
                        case "413":
                        case "414":
                        case "415":
                        case "416":
                        case "422":
                        case "423":
                        case "424":
                        case "431":
                        case "436":
                        case "437":
                        case "438":
                        case "439":
                        case "441":
                        case "442":
                        case "443":
                        case "444":
                        case "445":
                        case "446":
                        case "460":
                        case "461":
                        case "462":
                        case "463":
                        case "465":
                        case "466":
                        case "467":
                        case "471":
                        case "472":
                        case "473":
                        case "474":
                        case "475":
                        case "476":
                        case "477":
                        case "478":
                        case "481":
                        case "483":
                        case "484":
                        case "485":
                        case "486":
                        case "491":
                        case "501":
                        case "502":
                            // These errors are always forced to the raw output; ignore stays
                            // false.
                            raw = true; // force output
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;

                        // ERR_UNKNOWNCOMMAND (421)
                        case "421":
                        {
                            // param[3] names the command the server rejected. Each known command
                            // clears its feature flag, and errors for the client's own requests
                            // are hidden.
                            var command = param.Length > 3 ? param[3] : string.Empty;
                            if (e.Server.CapSent && Strings.Compare(command, "CAP", true))
                                ignore = true;
                            if (e.Server.UserhostSent && Strings.Compare(command, "USERHOST", true))
                            {
                                e.Server.UserhostSent = false;
                                ignore = true;
                            }
                            if (e.Server.WhoSent && Strings.Compare(command, "WHO", true))
                            {
                                ignore = true;
                                e.Server.WhoEnabled = false;
                                e.Server.WhoSent = false;
                            }
                            if (Strings.Compare(command, "MONITOR", true))
                                e.Server.UseMonitor = false;
                            if (Strings.Compare(command, "WATCH", true))
                                e.Server.UseWatch = false;
                            if (Strings.Compare(command, "ISON", true))
                                e.Server.UseIson = false;
                            if (Strings.Compare(command, "AWAY", true))
                            {
                                ignore = true;
                                e.Server.HasAway = false;
                            }
                            if (Strings.Compare(command, "IRCX", true))
                            {
                                ignore = true;
                                e.Server.IRCxSent = false;
                                e.Server.HasIRCx = false;
                            }
                            if (Strings.Compare(command, "ISON", true) || Strings.Compare(command, "WATCH", true) ||
                                Strings.Compare(command, "MONITOR", true))
                            {
                                // For a notify command, one pending entry is dropped; when none
                                // remain, a failed MONITOR or WATCH restarts Notify after its Use
                                // flag was cleared just above. Example: an unknown MONITOR clears
                                // UseMonitor, then Notify.Start(server, true, true) runs.
                                if (e.Server.NotifySent || e.Server.SentNotifyCommands.Count > 0)
                                {
                                    if (e.Server.SentNotifyCommands.Count > 0)
                                        e.Server.SentNotifyCommands.RemoveAt(0);
                                    ignore = true;
                                    e.Server.NotifySent = false;
                                    e.Server.NotifyHideOffline = false;
                                    if (e.Server.SentNotifyCommands.Count == 0)
                                    {
                                        // fall back to another notify method
                                        if (Strings.Compare(command, "MONITOR", true) || Strings.Compare(command, "WATCH", true))
                                            Notify.Start(e.Server, true, true);
                                    }
                                }
                            }
                            if (e.Server.UwhoSent && Strings.Compare(command, "WHOIS", true))
                            {
                                ignore = true;
                                e.Server.UwhoSent = false;
                            }
                            if (e.Server.WhoisSent && Strings.Compare(command, "WHOIS", true))
                            {
                                ignore = true;
                                e.Server.WhoisSent = false;
                            }
                            raw = true;
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;
                        }

                        // ERR_NOTREGISTERED (451)
                        case "451":
                            // While IsUsingTls and IsConnecting are both set, this error only sets
                            // Error and is not shown.
                            if (e.Server.IsUsingTls && e.Server.IsConnecting)
                            {
                                e.Server.Error = ServerError.Starttls;
                                break;
                            }
                            raw = true;
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;

                        // ERR_CANNOTSENDTOCHAN (404)
                        case "404":
                            raw = true;
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;

                        // ERR_CHANOPRIVSNEEDED (482)
                        case "482":
                        {
                            // Hidden when the channel is syncing, like the list replies of that
                            // sync.
                            var chan482 = param.Length > 3 ? param[3] : string.Empty;
                            if (e.Server.Channels.ContainsKey(chan482) && e.Server.Channels[chan482].SyncChannel)
                                ignore = true;
                            raw = true;
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;
                        }

                        // ERR_ERRONEUSNICKNAME (432)
                        case "432":
                            // A failed nick regain clears both regain flags and is hidden. The
                            // text is prefixed with the rejected nick: param[3] 'bad!nick' and
                            // text 'Erroneous nickname' give 'bad!nick Erroneous nickname'.
                            if (e.Server.RegainNickSent)
                            {
                                ignore = true;
                                e.Server.RegainNick = false;
                                e.Server.RegainNickSent = false;
                            }
                            message = string.Format("{0} {1}", param.Length > 3 ? param[3] : string.Empty, message);
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnRaw.IRCCore_OnRaw(e.Server, user, param[1], message, serverLine, e.RawLine, ignore,
                                                    localTime, serverTime, serverStamp, messageTags, address, fulladdress);
                            }));
                            // After registration, a bad nick is only reported. Before it, the next
                            // nick from NickList is tried. Example: NickList ["a", "b"] with
                            // NickIndex 0 sends "NICK :b", and a second failure asks for a nick.
                            if (e.Server.IsRegistered)
                                break;
                            if (e.Server.NickIndex < e.Server.NickList.Count - 1)
                            {
                                e.Server.NickIndex++;
                                e.Server.SendRaw(string.Format("NICK :{0}", e.Server.NickList[e.Server.NickIndex]), false, true);
                                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                {
                                    OnNickRetry.IRCCore_OnNickRetry(e.Server, param.Length > 3 ? param[3] : string.Empty, e.Server.NickList[e.Server.NickIndex], serverLine);
                                }));
                                break;
                            }
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnNickRetry.IRCCore_OnNickRetry(e.Server, param.Length > 3 ? param[3] : string.Empty, string.Empty, serverLine);
                            }));
                            break;

                        // ERR_NICKCHANGETOOFAST / ERR_BANONCHAN
                        case "447":
                        case "435":
                            // A pending regain is dropped and its error hidden.
                            if (e.Server.RegainNickSent)
                            {
                                e.Server.RegainNickSent = false;
                                e.Server.RegainNick = false;
                                ignore = true;
                            }
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;

                        // ERR_NICKNAMEINUSE (433)
                        case "433":
                            // Unlike 432, a pending regain keeps its flags and only the line is
                            // hidden; the retry steps below match those of 432.
                            if (e.Server.RegainNickSent)
                                ignore = true;
                            message = string.Format("{0} {1}", param.Length > 3 ? param[3] : string.Empty, message);
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnRaw.IRCCore_OnRaw(e.Server, user, param[1], message, serverLine, e.RawLine, ignore,
                                                    localTime, serverTime, serverStamp, messageTags, address, fulladdress);
                            }));
                            if (e.Server.IsRegistered)
                                break;
                            if (e.Server.NickIndex < e.Server.NickList.Count - 1)
                            {
                                e.Server.NickIndex++;
                                e.Server.SendRaw(string.Format("NICK :{0}", e.Server.NickList[e.Server.NickIndex]), false, true);
                                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                {
                                    OnNickRetry.IRCCore_OnNickRetry(e.Server, param.Length > 3 ? param[3] : string.Empty, e.Server.NickList[e.Server.NickIndex], serverLine);
                                }));
                                break;
                            }
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnNickRetry.IRCCore_OnNickRetry(e.Server, param.Length > 3 ? param[3] : string.Empty, string.Empty, serverLine);
                            }));
                            break;

                        // ERR_PASSWDMISMATCH (464)
                        case "464":
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                // The password error reaches OnRaw with the trailing text only.
                                OnRaw.IRCCore_OnRaw(e.Server, user, param[1], message, serverLine, e.RawLine, ignore,
                                                    localTime, serverTime, serverStamp, messageTags, address, fulladdress);
                            }));
                            break;

                        // WATCH away/offline replies
                        case "597":
                        case "598":
                        case "599":
                            {
                                // 597 and 598 mark a user in the table away and 599 marks them
                                // back; the line is hidden and goes through the generic output.
                                if (param.Length > 4 && e.Server.Users.ContainsKey(param[3]))
                                {
                                    var nu = e.Server.Users[param[3]];
                                    ChangeIal(nu, nu.Ident, nu.Host, nu.RealName, nu.AccountName,
                                        (Strings.Compare(param[1], "597", false) || Strings.Compare(param[1], "598", false)), nu.IsBot, serverLine, e.RawLine, messageTags, serverTime,
                                        serverStamp, nu.AwayMessage);
                                }
                                ignore = true;
                                unhandled = true;
                            }
                            break;

                        // WATCH online/offline replies
                        // 600/604 <nick> <user> <ident> <host> <timestamp> :<text>
                        case "600":
                        case "601":
                        case "604":
                        case "605":
                        case "609":
                            {
                                e.Server.SentNotifyCommands.Clear();
                                // 600, 604 and 609 mean online, 601 and 605 offline; 609 also
                                // marks the user away. Example: ':srv 604 me bob b host 1000 :is
                                // online' gives mask 'b@host' and text 'is online'.
                                var status = Strings.Compare(param[1], "600", false) || Strings.Compare(param[1], "604", false) || Strings.Compare(param[1], "609", false);

                                var mask = string.Format("{0}@{1}", (param.Length > 4 ? param[4] : string.Empty),
                                                       (param.Length > 5 ? param[5] : string.Empty));

                                var nick = param.Length > 3 ? param[3] : string.Empty;
                                // The text from param[7] on has every colon removed.
                                var msg = (param.Length > 7
                                                ? string.Join(" ", param, 7, param.Length - 7).Replace(":", string.Empty)
                                                : string.Empty);

                                if (e.Server.Users.ContainsKey(nick) && Strings.Compare(param[1], "609", false))
                                {
                                    User us = e.Server.Users[nick];
                                    ChangeIal(us, us.Ident, us.Host, us.RealName, us.AccountName,
                                             true, us.IsBot, serverLine, e.RawLine,
                                             messageTags, serverTime, serverStamp, us.AwayMessage);
                                }

                                // A nick missing from NotifyList is hidden and goes through the
                                // generic output.
                                if (!Notify.NotifyList.ContainsKey(nick))
                                {
                                    ignore = true;
                                    unhandled = true;
                                    break;
                                }

                                // With ShowTime, a 604 whose param[6] is a positive Unix time gets
                                // the time since then appended in parentheses, as formatted by
                                // FormatDate.
                                if (Notify.ShowTime && Strings.Compare(param[1], "604", false))
                                {
                                    if (param.Length > 6 && Num.IsLong(param[6]))
                                    {
                                        var sTimeStamp = Convert.ToDouble(param[6]);
                                        if (sTimeStamp > 0)
                                        {
                                            var result = Date.UnixTimeToDate(sTimeStamp).ToLocalTime();
                                            var value = DateTime.Now;
                                            var span = value.Subtract(result);

                                            var info = FormatDate(span).Trim();
                                            if (!string.IsNullOrEmpty(info))
                                                msg += " (" + info + ')';
                                        }
                                    }
                                }

                                // The cache receives the latest mask and status, and the event
                                // fires for every reply about a listed nick; 605 passes no text.
                                if (!e.Server.NotifyCache.ContainsKey(nick))
                                {
                                    var onlineItem = new Notify.OnlineItem
                                    {
                                        Nickname = nick,
                                        Server = e.Server
                                    };
                                    e.Server.NotifyCache.Add(nick, onlineItem);
                                }
                                e.Server.NotifyCache[nick].Hostname = mask;
                                e.Server.NotifyCache[nick].Online = status;

                                var isoffline = Strings.Compare(param[1], "605", false);

                                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                {
                                    OnOnlineStatus.IRCCore_OnlineStatus(e.Server, user, nick, mask, status,
                                                        isoffline ? string.Empty : msg,
                                                        serverLine, e.RawLine, localTime, serverTime, serverStamp, ignore, messageTags);
                                }));
                            }
                            break;

                        // RPL_STARTTLS (670)
                        case "670":
                        {
                            // The reply is shown first; then, only when STARTTLS was requested,
                            // the socket is upgraded with ConnectSsl.
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnRaw.IRCCore_OnRaw(e.Server, user, param[1], message, serverLine, e.RawLine, ignore,
                                                    localTime, serverTime, serverStamp, messageTags, address, fulladdress);
                            }));
                            if (!e.Server.TlsSent)
                                break;
                            e.Server.TlsSent = false;
                            e.Server.ConnectSsl();
                            // After a good upgrade OnConnected fires. With SASL acknowledged,
                            // authentication starts, with a new SCRAM mechanism where needed, and
                            // negotiation stays open; without it CAP LIST and CAP END are sent.
                            if (e.Server.SslConnected)
                            {
                                if (OnConnected != null)
                                    OnConnected.Invoke(e.Server, EventArgs.Empty);
                                if (e.Server.HasSasl)
                                {
                                    if (e.Server.LoginMethod == LoginMethod.Sasl)
                                    {
                                        e.Server.SaslSent = true;
                                        e.Server.SendRaw("AUTHENTICATE PLAIN", false, true);
                                    }
                                    else if (e.Server.LoginMethod == LoginMethod.External)
                                    {
                                        e.Server.SaslSent = true;
                                        e.Server.SendRaw("AUTHENTICATE EXTERNAL", false, true);
                                    }
                                    else if (e.Server.LoginMethod == LoginMethod.Scram)
                                    {
                                        var login = new LoginInfo(e.Server.LoginUsername, e.Server.LoginPassword);
                                        if (Strings.Compare(e.Server.SaslScram, "SCRAM-SHA-256", true))
                                        {
                                            e.Server.SaslMechanism = new SaslMechanismScramSha256(new NetworkCredential(login.Username, login.Password));
                                            e.Server.SaslSent = true;
                                            e.Server.SendRaw("AUTHENTICATE SCRAM-SHA-256", false, true);
                                        }
                                        if (Strings.Compare(e.Server.SaslScram, "SCRAM-SHA-1", true))
                                        {
                                            e.Server.SaslMechanism = new SaslMechanismScramSha1(new NetworkCredential(login.Username, login.Password));
                                            e.Server.SaslSent = true;
                                            e.Server.SendRaw("AUTHENTICATE SCRAM-SHA-1", false, true);
                                        }
                                    }
                                    break;
                                }
                                e.Server.CapSent = false;
                                e.Server.CapListSent = true;
                                e.Server.SendRaw("CAP LIST", false, true);
                                e.Server.SendRaw("CAP END", false, true);
                                break;
                            }
                            // A failed upgrade sets Error to Starttls unless another error was
                            // recorded first.
                            if (e.Server.Error == ServerError.None)
                                e.Server.Error = ServerError.Starttls;
                            break;
                        }

                        // ERR_STARTTLS (691)
                        case "691":
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnRaw.IRCCore_OnRaw(e.Server, user, param[1], message, serverLine, e.RawLine, ignore,
                                                    localTime, serverTime, serverStamp, messageTags, address, fulladdress);
                            }));
                            // The refusal matters only when STARTTLS was requested; then TlsSent
                            // is cleared and Error set unless already set.
                            if (!e.Server.TlsSent)
                                break;
                            e.Server.TlsSent = false;
                            if (e.Server.Error == ServerError.None)
                                e.Server.Error = ServerError.Starttls;
                            break;

                        // RPL_HELPSTART / RPL_HELPTXT / RPL_ENDOFHELP
                        case "704":
                        case "705":
                        case "706":
                            // Help text starts at param[4]; lines with four or fewer items keep
                            // the trailing text.
                            message = param.Length > 4 ? TrimColon(string.Join(" ", param, 4, param.Length - 4)) : message;
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnRaw.IRCCore_OnRaw(e.Server, user, param[1], message, serverLine, e.RawLine, ignore,
                                                    localTime, serverTime, serverStamp, messageTags, address, fulladdress);
                            }));
                            break;

                        // MONITOR online/offline replies: <nick> :nick!user@host[,nick!user@host]
                        case "730":
                        case "731":
                            {
                                e.Server.SentNotifyCommands.Clear();
                                // found is true for 730 (online) and false for 731 (offline). Each
                                // item may list several targets separated by commas, in
                                // 'nick!ident@host' form or as a bare nick.
                                var found = Strings.Compare(param[1], "730", false);
                                var ix = 0;

                                for (var i = 3; i < param.Length; i++)
                                {
                                    string[] values = TrimColon(param[i]).Split(',');
                                    for (var i2 = 0; i2 < values.Length; i2++)
                                    {
                                        var onick = new
                                        {
                                            nick = values[i2],
                                            mask = string.Empty
                                        };

                                        int n = onick.nick.IndexOf("!", StringComparison.Ordinal);
                                        int a = onick.nick.LastIndexOf("@", StringComparison.Ordinal);

                                        // Example: 'bob!b@host' gives nick 'bob' and mask
                                        // 'b@host', using the last '@'; a bare nick keeps an empty
                                        // mask.
                                        if (n > -1 && a > -1)
                                        {
                                            var oident = onick.nick.Substring(n + 1, a - n - 1);
                                            var ohostname = onick.nick.Substring(a + 1, onick.nick.Length - a - 1);
                                            onick = new { nick = onick.nick.Substring(0, n), mask = string.Format("{0}@{1}", oident, ohostname) };
                                        }

                                        // Only nicks in NotifyList count toward ix; others are
                                        // skipped.
                                        if (!Notify.NotifyList.ContainsKey(onick.nick))
                                            continue;

                                        ix++;

                                        var found2 = false;

                                        if (!e.Server.NotifyCache.ContainsKey(onick.nick))
                                        {
                                            var onlineItem = new Notify.OnlineItem
                                            {
                                                Nickname = onick.nick,
                                                Hostname = onick.mask,
                                                Server = e.Server,
                                                Online = found
                                            };
                                            e.Server.NotifyCache.Add(onick.nick, onlineItem);
                                        }
                                        else
                                        {
                                            found2 = true;
                                        }

                                        // The status is compared before it is overwritten, so a
                                        // nick just added to the cache never counts as changed.
                                        var statusChanged = !(e.Server.NotifyCache[onick.nick].Online == found);

                                        bool isofflinex = (!found2 && !found);

                                        e.Server.NotifyCache[onick.nick].Hostname = onick.mask;
                                        e.Server.NotifyCache[onick.nick].Online = found;

                                        // An event fires for a nick seen for the first time or one
                                        // whose status changed. A first-seen offline nick raises
                                        // the offline event here, unlike on the ISON path.
                                        if (!found2 | statusChanged)
                                        {
                                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                            {
                                                OnOnlineStatus.IRCCore_OnlineStatus(e.Server, user, onick.nick, onick.mask, found, string.Empty,
                                                                    serverLine, e.RawLine, localTime, serverTime, serverStamp, ignore, messageTags);
                                            }));
                                        }

                                    }
                                }
                                // When no listed nick appeared, the reply is hidden and goes
                                // through the generic output.
                                if (ix == 0)
                                {
                                    ignore = true;
                                    unhandled = true;
                                }
                            }
                            break;

                        // RPL_LOGGEDIN (900)
                        case "900":
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnRaw.IRCCore_OnRaw(e.Server, user, param[1], message, serverLine, e.RawLine, ignore,
                                                    localTime, serverTime, serverStamp, messageTags, address, fulladdress);
                            }));
                            // The login reply is always shown; during a SASL exchange it also
                            // marks the session authenticated and ends the exchange.
                            if (!e.Server.SaslSent)
                                break;
                            e.Server.IsSaslAuthed = true;
                            e.Server.SaslSent = false;
                            break;

                        // SASL results
                        case "902":
                        case "903":
                        case "904":
                        case "905":
                        case "906":
                        case "907":
                        case "908":
                            // Within a SASL exchange, 903 marks success and any of these ends the
                            // exchange. With UsingSaslError, 902, 904, 905 and 906 set Error to
                            // Sasl and stop here, so negotiation is not ended and the line is not
                            // shown.
                            if (e.Server.SaslSent)
                            {
                                if (Strings.Compare(param[1], "903", false))
                                    e.Server.IsSaslAuthed = true;
                                e.Server.SaslSent = false;
                                if (e.Server.UsingSaslError)
                                {
                                    if (Strings.Compare(param[1], "902", false) || Strings.Compare(param[1], "904", false) ||
                                        Strings.Compare(param[1], "905", false) || Strings.Compare(param[1], "906", false))
                                    {
                                        e.Server.IsSaslAuthed = false;
                                        e.Server.Error = ServerError.Sasl;
                                        break;
                                    }
                                }
                            }
                            // Otherwise a pending negotiation ends with CAP LIST and CAP END,
                            // CapListSent marking the LIST reply.
                            if (e.Server.CapSent)
                            {
                                e.Server.CapSent = false;
                                e.Server.CapListSent = true;
                                e.Server.SendRaw("CAP LIST", false, true);
                                e.Server.SendRaw("CAP END", false, true);
                            }
                            InsertRaw(param, raw, serverLine, e, user, ignore,
                                          localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                            break;

                        // ServerAddress /IRCX Part
                        case "800":
                            // The reply counts only after the client sent IRCX; it switches the
                            // channel and user prefixes, and the line then goes through the
                            // generic output.
                            if (e.Server.IRCxSent)
                            {
                                // found IRCx support, enable flag
                                e.Server.IRCxSent = false;
                                e.Server.HasIRCx = true;
                                e.Server.ChannelPrefix = "%#";
                                e.Server.UserPrefix = ".@%+";
                                e.Server.UserPrefixChars = "qohv";
                            }
                            unhandled = true;
                            break;

                        default:
                            unhandled = true;
                            break;
                    }

                    // Generic output for lines no case consumed. The command is param[1], or
                    // param[0] for a line that has no prefix.
                    if (unhandled)
                    {
                        stringBuilder = new StringBuilder();
                        var textPosition = -1;
                        var rawCommand = param.Length > 1 ? param[1] : param[0]; // RFC1459
                        if (!serverLine.StartsWith(":", StringComparison.Ordinal) && param.Length > 1)
                        {
                            rawCommand = param[0];
                        }
                        var inserted = false;
                        // For numerics with more than two items: exactly three items with a plain
                        // third item are rejoined and raised through OnRaw; three with a colon
                        // item go to InsertRaw with 2; longer lines go to InsertRaw with 3.
                        if (Num.IsIntNumeric(rawCommand) && param.Length > 2)
                        {
                            if (param.Length == 3 && !param[2].StartsWith(":", StringComparison.Ordinal))
                            {
                                stringBuilder.Append(string.Join(" ", param, 0, param.Length));
                            }
                            else if (param.Length == 3)
                            {
                                InsertRaw(param, raw, serverLine, e, user, ignore,
                                      localTime, serverTime, serverStamp, messageTags, address, fulladdress, 2);
                                inserted = true;
                            }
                            else
                            {
                                InsertRaw(param, raw, serverLine, e, user, ignore,
                                      localTime, serverTime, serverStamp, messageTags, address, fulladdress, 3);
                                inserted = true;
                            }
                        }
                        else
                        {
                            // display non-numeric responses
                            for (var i = 0; i < param.Length; i++)
                            {
                                // Other lines are rejoined whole, with the colon removed from the
                                // first later item that has one. Example: ':srv FOO a :b c'
                                // becomes ':srv FOO a b c' before TrimColon.
                                if (i > 0 && textPosition == -1 && param[i].StartsWith(":", StringComparison.Ordinal))
                                {
                                    stringBuilder.Append(param[i].Substring(1));
                                    if (i < param.Length - 1)
                                        stringBuilder.Append(' ');
                                    textPosition = i;
                                }
                                else
                                {
                                    stringBuilder.Append(param[i]);
                                    if (i < param.Length - 1)
                                        stringBuilder.Append(' ');
                                }
                            }
                        }

                        // Lines not passed to InsertRaw are raised through OnRaw with the chosen
                        // command and the rebuilt text.
                        if (!inserted)
                        {
                            message = TrimColon(stringBuilder.ToString());
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                OnRaw.IRCCore_OnRaw(e.Server, user, rawCommand, message, serverLine, e.RawLine, ignore,
                                                    localTime, serverTime, serverStamp, messageTags, address, fulladdress);
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends processing of the line; its stack trace, message and raw text
                // go to WriteLine, and the steps below still run.
                WriteLine(e.Server, ex.StackTrace);
                WriteLine(e.Server, ex.Message);
                WriteLine(e.Server, e.RawLine);
            }

            // The label is released after its line, unless the line belongs to a batch, in which
            // case it stays stored.
            if (e.Server.HasLabel && e.Server.Labels.Contains(currlabel) && string.IsNullOrEmpty(currbatch))
                e.Server.Labels.Remove(currlabel);

            // OnReadLine is raised on the thread running ReadLine with a new event args carrying
            // the same server, line, raw line and fake flag.
            if (OnReadLine != null)
                OnReadLine.Invoke(this, new ServerEventArgs.ReadLineEventArgs(e.Server, e.Line, e.RawLine, e.Fake));

            // Every line that reaches this point is added to the server's rawlog buffer, including
            // lines whose processing threw.
            UpdateRawlogBuffer(e.RawLine, false, e.Server.RawlogBuffer);
        }
    }
}
