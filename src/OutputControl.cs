/*
 * Turns each line the user types into an IRC window into outgoing protocol lines and local echoes.
 * ParseOutput first splits the window key into a target (chan) and a server key (tempWindow), then
 * runs a slash command through one large switch, or else sends the text as PRIVMSG lines to the
 * window's channel or private target. Nearly every branch ends in mainForm.ServerControl.SendRaw
 * for what goes to the server and mainForm.Messages.Insert for what the user sees. /cycle and /hop
 * share the cycleChans timer, whose tick reaches CycleTimer and then Cycle to rejoin channels
 * after a delay, while /sleep builds its own timer that feeds a command back into ParseOutput.
 * DnsLookup and GoogleSearch work on background threads and hand each result back to the UI thread
 * through mainForm.Invoke, and Dispose stops and releases the shared timer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Management;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Text;
using System.IO;
using System.Net;

namespace ZensaLix
{
    /// <summary>
    /// Holds only the MainForm it was given and the shared cycle timer; every other piece of state
    /// it reads or changes lives in MainForm, Options and the static Tools and Language members, so
    /// two instances over the same MainForm would act on the same windows, servers and settings.
    /// </summary>
    public class OutputControl : IDisposable
    {
        /// <summary>
        /// Gives access to every collaborator used below (ServerControl, WindowControl, Messages,
        /// NowPlaying, Away, Tools); it is set once in the constructor and never replaced.
        /// </summary>
        private readonly MainForm mainForm;
        /// <summary>
        /// One timer shared by /cycle and /hop. Its Tag holds the window key to rejoin and
        /// CycleTimer turns it off after its first tick, so it acts as a one-shot delay. Because
        /// there is only one, a newer /cycle or /hop replaces the Tag and interval of one still
        /// pending. Being a Windows Forms timer, it ticks on the UI thread, so Cycle runs there as
        /// well.
        /// </summary>
        private readonly System.Windows.Forms.Timer cycleChans = new System.Windows.Forms.Timer();

        public OutputControl(MainForm mainForm)
        {
            this.mainForm = mainForm;
        }

        ~OutputControl()
        {
            // Dispose(false) returns at once, so the finalizer releases nothing; the timer is only
            // stopped and disposed through the public Dispose.
            Dispose(false);
        }

        /// <summary>
        /// Handles one line of input typed in the window with the given key. Channel and private
        /// windows use keys of the form target¦serverKey, server windows a bare server key; chan,
        /// tempWindow, mainChat and priv are derived from that key before anything else runs. An
        /// empty text or an empty window key is ignored without any message.
        /// </summary>
        public void ParseOutput(string text, string window)
        {
            if (String.IsNullOrEmpty(text) || String.IsNullOrEmpty(window))
                return;

            // chan stays null in a server window, and tempWindow then keeps the full window key,
            // which in that case is the server key itself.
            string chan = null;
            string tempWindow = window;
            string curnick = null;

            // Command tokens, filled only on the slash-command path; several cases below read
            // y[1], y[2] and later items as positional arguments.
            string[] y;
            // Shared accumulator: many cases append their trailing words to it with a space after
            // each and trim the result, so it starts empty on every call.
            string partMsg = String.Empty;
            // True until the key is recognised as a channel or private window, so it marks input
            // typed in a server window; several commands return early when it is set.
            bool mainChat = true;
            bool priv = false;

            // Example: window key "#Test¦Net" gives chan "#test" and tempWindow "net". Both parts
            // are lower-cased here, so later lookups by tempWindow use the lower-case server key.
            if (Tools.IsChan(window))
            {
                string[] temp = window.Split(new char[] { '¦' });
                // A key without a separator leaves the defaults in place, so that input is handled
                // as coming from a server window.
                if (temp.Length > 1)
                {
                    chan = temp[0].ToLower();
                    tempWindow = temp[1].ToLower();
                    mainChat = false;
                }
            }

            if (Tools.IsPriv(window))
            {
                string[] temp = window.Split(new char[] { '¦' });
                chan = temp[0].ToLower().Replace('\u0002'.ToString(), String.Empty);
                tempWindow = temp[1].ToLower();
                mainChat = false;
                priv = true;
            }

            // The server is looked up by the server key and may be null; curnick then stays null,
            // and many branches below guard their use of server with a null check.
            Server server = mainForm.ServerControl.GetServer(tempWindow);
            if (server != null)
                curnick = server.Nick;

            // A line counts as a command when, after trimming, it starts with exactly one slash. A
            // leading // instead marks text to be sent as a message; the else branch at the end
            // strips one slash from it.
            if (text.Trim().StartsWith("/") && !text.Trim().StartsWith("//"))
            {
                // Splits on single spaces, so two spaces in a row produce an empty token. y[0] is
                // the command word, matched lower-cased below, so /JOIN and /join behave alike.
                y = text.Trim().Split(' ');

                switch (y[0].ToLower())
                {
                    // Creates debug.txt in the config directory only when it does not exist yet:
                    // it is written once with a timestamp line, then reopened for appending and
                    // the writer is stored in the static MainForm.DebugWriter. An existing file is
                    // only reported, and any exception is shown in the window and passed to
                    // Tools.SDebug.
                    case "/debug":
                        try
                        {
                            if (!File.Exists(MainForm.ConfDir + Path.DirectorySeparatorChar + "debug.txt"))
                            {
                                // The using block closes the first writer before File.AppendText
                                // opens the same path again; a second writer on a file still held
                                // open for writing would fail to open.
                                using (TextWriter tw = new StreamWriter(MainForm.ConfDir + Path.DirectorySeparatorChar + "debug.txt"))
                                    tw.Write(DateTime.Now + " - Hello World");

                                if (File.Exists(MainForm.ConfDir + Path.DirectorySeparatorChar + "debug.txt"))
                                {
                                    MainForm.DebugWriter = File.AppendText(MainForm.ConfDir + Path.DirectorySeparatorChar + "debug.txt");
                                    mainForm.Messages.Insert(null, "Debug.txt created", tempWindow, Messages.MessageType.Error, false, -1, DateTime.Now);
                                }
                            }
                            else
                            {
                                mainForm.Messages.Insert(null, "Debug file exists", tempWindow, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                        }
                        catch (Exception ex)
                        {
                            mainForm.Messages.Insert(null, "Could not open debug file: " + ex.Message, tempWindow, Messages.MessageType.Error, false, -1, DateTime.Now);
                            Tools.SDebug("Could not open debug file: " + ex.Message);
                        }
                        return;
                    // Prints the configuration directory together with the HazAccess flag of the
                    // main form.
                    case "/paths":
                        mainForm.Messages.Insert(null, "Config path is " + MainForm.ConfDir + ", hazAccess = " + mainForm.HazAccess, tempWindow, Messages.MessageType.Error, false, -1, DateTime.Now);
                        return;
                    // Sends JOIN for every channel window of every server, active or not, using
                    // each window's own server key (data[1]). The stored channel key is looked up
                    // with the network of the server the command was typed in, and added to the
                    // JOIN when found.
                    case "/rejoin":
                        foreach (ZensaLix.GUI.FormWindow fw in mainForm.WindowControl.Windows.Values)
                        {
                            if (Tools.IsChan(fw.Name))
                            {
                                string[] data = fw.Name.Split('¦');
                                if (server != null && Options.ChannelPasswords.ContainsKey(server.Network.ToLower() + '¦' + data[0].ToLower()))
                                    mainForm.ServerControl.SendRaw("JOIN " + data[0] + " " + Options.ChannelPasswords[server.Network.ToLower() + '¦' + data[0]], data[1]);
                                else
                                    mainForm.ServerControl.SendRaw("JOIN " + data[0], data[1]);    
                            }
                        }
                        return;
                    // "/cycle [seconds] [message]". With a number, the server's active channels
                    // are parted now and rejoined when the timer fires; without one, Cycle parts
                    // and rejoins them at once. Example: "/cycle 5 brb" gives seconds 5 and
                    // partMsg "brb"; "/cycle brb" gives seconds -1, so every word after the
                    // command forms the message.
                    case "/cycle":
                        {
                            int seconds = -1;
                            if (y.Length > 1)
                            {
                                int index = 1;
                                // Tools.ToInt is given -1 as its fallback, so a non-numeric first
                                // word leaves seconds at -1 and index at 1, which makes that word
                                // part of the message.
                                seconds = Tools.ToInt(y[1], -1);
                                if (seconds > -1)
                                    index = 2;

                                if (index == 1 || (index == 2 && y.Length > 2))
                                {
                                    for (int i = index; i < y.Length; i++)
                                        partMsg += y[i] + " ";
                                }

                                partMsg = partMsg.Trim();
                                // An argument list that is only a number, such as "/cycle 10",
                                // leaves partMsg empty and falls back to Options.DefaultPartMsg.
                                // With no arguments at all this block is skipped and partMsg stays
                                // empty.
                                if (String.IsNullOrEmpty(partMsg))
                                    partMsg = Options.DefaultPartMsg;
                            }

                            if (seconds > -1)
                            {
                                foreach (ZensaLix.GUI.FormWindow fw in mainForm.WindowControl.Windows.Values)
                                {
                                    string[] wd = fw.Name.Split('¦');
                                    // Only active channel windows whose server key equals
                                    // tempWindow (ignoring case) are parted. ToggleActive then
                                    // changes their state, so the later Cycle call sees them as
                                    // inactive and sends only JOIN for them.
                                    if (fw.IsActive && wd.Length > 1 && Tools.IsChan(wd[0]) && String.Compare(wd[1], tempWindow, true) == 0)
                                    {
                                        mainForm.ServerControl.SendRaw("PART " + wd[0] + " :" + partMsg, wd[1]);
                                        mainForm.WindowControl.ToggleActive(fw.Name);
                                    }
                                }
                                // The number typed after /cycle is in seconds, while Timer.Interval
                                // takes milliseconds and must be at least 1.
                                cycleChans.Interval = Math.Max(1, seconds * 1000);
                                // Worked value: "/cycle 5" sets Interval to 5000 ms; "/cycle 0"
                                // gives 0, raised to 1 ms by Math.Max.
                                cycleChans.Enabled = true;
                                // Removing the handler before adding it keeps exactly one
                                // CycleTimer subscription, however many times /cycle or /hop have
                                // run on this instance.
                                cycleChans.Tick -= CycleTimer;
                                cycleChans.Tick += CycleTimer;
                                // Tag is the server key here, so Cycle takes its server-wide
                                // branch and rejoins every channel window of that server when the
                                // timer fires.
                                cycleChans.Tag = tempWindow;
                                cycleChans.Start();
                            }
                            else
                            {
                                // Without a delay the part message goes straight to Cycle, which
                                // parts each active channel of this server with it and rejoins at
                                // once.
                                Cycle(tempWindow, partMsg);
                            }

                            return;
                        }
                    // Parts and rejoins only the current channel. partMsg is every word after the
                    // command, or the default part message when there are none. Unless the window
                    // is a channel window that WindowControl reports active, nothing is sent and
                    // nothing is shown.
                    case "/hop":
                        {
                            for (int i = 1; i < y.Length; i++)
                                partMsg += y[i] + " ";

                            partMsg = partMsg.Trim();
                            if (String.IsNullOrEmpty(partMsg))
                                partMsg = Options.DefaultPartMsg;

                            if (Tools.IsChan(window) && mainForm.WindowControl.IsActive(window))
                            {
                                mainForm.Messages.Insert(null, Language.Rejoining, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                mainForm.ServerControl.SendRaw("PART " + chan + " :" + partMsg, tempWindow);
                                // The window is switched to inactive right after the PART, so when
                                // Cycle runs it skips a second PART and only sends the JOIN.
                                mainForm.WindowControl.ToggleActive(window);
                                // A fixed 100 ms delay separates the PART from the JOIN sent by
                                // CycleTimer.
                                cycleChans.Interval = 100;
                                cycleChans.Enabled = true;
                                cycleChans.Tick -= CycleTimer;
                                cycleChans.Tick += CycleTimer;
                                // Tag is the full channel window key, so Cycle takes its
                                // exact-name branch, rejoins just this channel and stops.
                                cycleChans.Tag = window;
                                cycleChans.Start();
                            }
                            return;
                        }
                    // Joins one channel with an optional key, or a comma-separated list of
                    // channels. It needs at least one argument and a connected server; either
                    // failure prints a message and sends nothing.
                    case "/join":
                    case "/j":
                        {
                            if (y.Length <= 1)
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsJoinChannelSKey, tempWindow, Messages.MessageType.Error, false, -1, DateTime.Now);
                                return;
                            }

                            if (!mainForm.ServerControl.IsConnected(tempWindow))
                            {
                                mainForm.Messages.Insert(null, Language.NotConnectedToAServer, tempWindow, Messages.MessageType.Error, false, -1, DateTime.Now);
                                return;
                            }

                            // The arguments are glued back together so the comma split sees the
                            // whole tail: "/join a,b" gives two entries, while "/join test secret"
                            // gives one entry that still holds the key after a space.
                            string allJoins = String.Empty;
                            for (int i = 1; i < y.Length; i++)
                                allJoins += y[i] + " ";

                            allJoins = allJoins.Trim();
                            string[] windows = allJoins.Split(',');

                            if (windows.Length < 2)
                            {
                                // temp[0] is the channel name and temp[1], when present, its key.
                                string[] temp = windows[0].Split(' ');
                                string joinme = temp[0].Trim();
                                // A name the server does not treat as a channel gets the first
                                // character of the server's ChannelPrefix: with prefix "#", "test"
                                // becomes "#test".
                                if (server != null && !Tools.IsChan(server.ChannelPrefix, joinme))
                                    joinme = server.ChannelPrefix.Substring(0, 1) + joinme;

                                // When a window for this channel already exists and is active,
                                // nothing is sent; an existing but inactive window is rejoined.
                                if (mainForm.WindowControl.CheckWindow(joinme.ToLower() + '¦' + tempWindow))
                                {
                                    ZensaLix.GUI.FormWindow fw = mainForm.WindowControl.GetFormWindow(joinme.ToLower() + '¦' + tempWindow);
                                    if (fw == null) return;
                                    if (fw.IsActive) return;

                                    // A key typed with the join is stored in
                                    // Options.ChannelPasswords under network¦channel (both
                                    // lower-cased), where /rejoin and Cycle look it up for later
                                    // rejoins.
                                    if (temp.Length > 1 && server != null)
                                    {
                                        if (!Options.ChannelPasswords.ContainsKey(server.Network.ToLower() + '¦' + joinme.ToLower()))
                                            Options.ChannelPasswords.Add(server.Network.ToLower() + '¦' + joinme.ToLower(), temp[1]);
                                        else
                                            Options.ChannelPasswords[server.Network.ToLower() + '¦' + joinme] = temp[1];

                                        mainForm.ServerControl.SendRaw("JOIN " + joinme + " " + temp[1], tempWindow);
                                    }
                                    else
                                    {
                                        mainForm.ServerControl.SendRaw("JOIN " + joinme, tempWindow);
                                    }
                                }
                                else if (mainForm.WindowControl.CheckWindow(joinme.ToLower() + '¦' + window))
                                {
                                    // This second lookup appends the full window key instead of
                                    // the server key, and selects that window before the join is
                                    // sent.
                                    mainForm.WindowControl.SelectedWindow = joinme.ToLower() + '¦' + window;
                                    ZensaLix.GUI.FormWindow fw = mainForm.WindowControl.GetFormWindow(joinme.ToLower() + '¦' + window);
                                    if (fw == null) return;
                                    if (fw.IsActive) return;

                                    if (temp.Length > 1 && server != null)
                                    {
                                        if (!Options.ChannelPasswords.ContainsKey(server.Network.ToLower() + '¦' + joinme.ToLower()))
                                            Options.ChannelPasswords.Add(server.Network.ToLower() + '¦' + joinme.ToLower(), temp[1]);
                                        else
                                            Options.ChannelPasswords[server.Network.ToLower() + '¦' + joinme] = temp[1];
                                        mainForm.ServerControl.SendRaw("JOIN " + joinme + " " + temp[1], tempWindow);
                                    }
                                    else
                                    {
                                        mainForm.ServerControl.SendRaw("JOIN " + joinme, tempWindow);
                                    }
                                }
                                else
                                {
                                    // No matching window: the JOIN alone is sent, and a typed key
                                    // is stored in the same way as above.
                                    if (temp.Length > 1 && server != null)
                                    {
                                        if (!Options.ChannelPasswords.ContainsKey(server.Network.ToLower() + '¦' + joinme.ToLower()))
                                            Options.ChannelPasswords.Add(server.Network.ToLower() + '¦' + joinme.ToLower(), temp[1]);
                                        else
                                            Options.ChannelPasswords[server.Network.ToLower() + '¦' + joinme] = temp[1];
                                        mainForm.ServerControl.SendRaw("JOIN " + joinme + " " + temp[1], tempWindow);
                                    }
                                    else
                                        mainForm.ServerControl.SendRaw("JOIN " + joinme, tempWindow);
                                }
                            }
                            else
                            {
                                // List form: each comma-separated name is trimmed, given the
                                // prefix when needed and followed by a comma, and all go out in
                                // one JOIN; keys are not split out on this path. Example: "/join
                                // a, #b" sends "JOIN :#a,#b,".
                                string joinmes = String.Empty;

                                for (int i = 0; i < windows.Length; i++)
                                {
                                    string join = windows[i].Trim();
                                    if (server != null && !Tools.IsChan(server.ChannelPrefix, join))
                                        joinmes += server.ChannelPrefix.Substring(0, 1) + join + ",";
                                    else
                                        joinmes += join + ",";
                                }

                                mainForm.ServerControl.SendRaw("JOIN :" + joinmes.Trim(), tempWindow);
                            }

                            return;
                        }
                    // Three forms: "/part #chan [message]" parts the named channel; "/part
                    // message" parts the current channel with that message; a bare "/part" closes
                    // a private window, disconnects and closes a server window, or parts the
                    // current channel with the default message.
                    case "/p":
                    case "/close":
                    case "/part":
                        {
                            if (y.Length > 1)
                            {
                                // The default message survives only when a channel is named with
                                // nothing after it.
                                partMsg = Options.DefaultPartMsg;
                                if (server != null && Tools.IsChan(server.ChannelPrefix, y[1]))
                                {
                                    if (y.Length > 2)
                                        partMsg = String.Empty;

                                    for (int i = 2; i < y.Length; i++)
                                        partMsg += y[i] + " ";

                                    partMsg = partMsg.Trim();

                                    mainForm.ServerControl.SendRaw("PART " + y[1] + " :" + partMsg, tempWindow);
                                }
                                else
                                {
                                    // Inside this branch y.Length > 1 always holds, so the default
                                    // message is always replaced by the typed words, which begin
                                    // at y[1].
                                    if (y.Length > 1)
                                        partMsg = String.Empty;

                                    for (int i = 1; i < y.Length; i++)
                                        partMsg += y[i] + " ";

                                    partMsg = partMsg.Trim();
                                    mainForm.ServerControl.SendRaw("PART " + chan + " :" + partMsg, tempWindow);
                                }
                            }
                            else
                            {
                                // Private windows have nothing to part on the server, so the
                                // window is just removed.
                                if (priv)
                                {
                                    mainForm.WindowControl.RemoveWindow(window.ToLower());
                                }
                                else if (mainChat)
                                {
                                    // A server window is disconnected first, but only when
                                    // connected; its quit message comes from
                                    // Options.GetQuitMessage.
                                    if (mainForm.ServerControl.IsConnected(window))
                                        mainForm.ServerControl.Disconnect(window, true, Options.GetQuitMessage());

                                    // Closing the last remaining window disposes the main form
                                    // itself instead of removing the window.
                                    if (mainForm.WindowControl.GetWindowCount <= 1)
                                        mainForm.Dispose();
                                    else
                                        mainForm.WindowControl.RemoveWindow(window.ToLower());
                                }
                                else
                                {
                                    mainForm.ServerControl.SendRaw("PART " + chan + " :" + Options.DefaultPartMsg, tempWindow);
                                }
                            }
                            return;
                        }
                    // Reconnects the current server, with the typed words or
                    // Options.GetQuitMessage as the quit message.
                    case "/reconnect":
                        {
                            if (y.Length > 1)
                            {
                                for (int i = 1; i < y.Length; i++)
                                    partMsg += y[i] + " ";
                                partMsg = partMsg.Trim();
                            }
                            else
                            {
                                partMsg = Options.GetQuitMessage();
                            }

                            // Active channel windows of this server are marked inactive before the
                            // disconnect, so their state matches a session that has not joined
                            // them yet.
                            foreach (ZensaLix.GUI.FormWindow fw in mainForm.WindowControl.Windows.Values)
                            {
                                string[] temp = fw.Name.Split('¦');
                                if (temp.Length > 1 && String.Compare(temp[1], tempWindow, true) == 0 && Tools.IsChan(temp[0]) && fw.IsActive)
                                    fw.IsActive = false;
                            }

                            // The order is fixed: disconnect with the message first, then
                            // reconnect under the same server key.
                            mainForm.ServerControl.Disconnect(tempWindow, true, partMsg);
                            mainForm.ServerControl.Reconnect(tempWindow);

                            return;
                        }
                    // Parses "/server host[:port] [-ssl] [-port n] [-j chans] [-p pass] [-u user]
                    // [-n nick] [-an altnick] [-r realname] [-m|-new]" and connects through
                    // MainForm.ConnectWrap. Defaults come from Options, the port defaults to 6667,
                    // and no channels are joined unless -j lists them.
                    case "/server":
                        {
                            if (y.Length <= 1)
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsServerNewServer, tempWindow, Messages.MessageType.Error, false, -1, DateTime.Now);
                                return;
                            }

                            string host = String.Empty;
                            int port = 6667;

                            string nick = Options.UserNick, newnick = Options.Nick, newnick2 = Options.AlternateNick;
                            string realname = Options.RealName;

                            bool dontdisconnect = false;

                            string pass = String.Empty;
                            bool usessl = false;
                            Collection<string> channels = new Collection<string>();

                            // Flags are compared case-sensitively, so "-SSL" is not recognised as
                            // a flag.
                            for (int i = 1; i < y.Length; i++)
                            {
                                switch (y[i])
                                {
                                    case "-join":
                                    case "-j":
                                        // A flag that ends the line and so has no value is ignored
                                        // through continue.
                                        if (i + 1 >= y.Length) continue;
                                        string[] alljoins = y[i + 1].Split(',');
                                        for (int c = 0; c < alljoins.Length; c++)
                                        {
                                            // Each -j channel that the current server does not
                                            // treat as a channel gets its first prefix character;
                                            // without a current server names are kept as typed.
                                            if (server != null && !Tools.IsChan(server.ChannelPrefix, alljoins[c]))
                                                channels.Add(server.ChannelPrefix.Substring(0, 1) + alljoins[c]);
                                            else
                                                channels.Add(alljoins[c]);
                                        }
                                        break;
                                    case "-pass":
                                    case "-p":
                                        if (i + 1 >= y.Length) continue;
                                        pass = y[i + 1];
                                        break;
                                    case "-user":
                                    case "-u":
                                        if (i + 1 >= y.Length) continue;
                                        nick = y[i + 1];
                                        break;
                                    case "-nick":
                                    case "-n":
                                        if (i + 1 >= y.Length) continue;
                                        newnick = y[i + 1];
                                        break;
                                    case "-anick":
                                    case "-an":
                                        if (i + 1 >= y.Length) continue;
                                        newnick2 = y[i + 1];
                                        break;
                                    case "-real":
                                    case "-r":
                                        if (i + 1 >= y.Length) continue;
                                        realname = y[i + 1];
                                        break;
                                    case "-port":
                                        if (i + 1 >= y.Length) continue;
                                        // A -port value that is not a number falls back to 6667.
                                        port = Tools.ToInt(y[i + 1], 6667);
                                        break;
                                    case "-new":
                                    case "-m":
                                        // -new and -m open a further connection instead of
                                        // replacing the one tied to this window.
                                        dontdisconnect = true;
                                        break;
                                    case "-ssl":
                                        usessl = true;
                                        break;
                                    default:
                                        // Example: "/server somehost #chan" makes "somehost" the
                                        // host; "#chan" is skipped here because it is a channel
                                        // name on the current server.
                                        if (!y[i].StartsWith("-"))
                                            if (server == null || !Tools.IsChan(server.ChannelPrefix, y[i]))
                                                if (String.IsNullOrEmpty(host)) // Dont overwrite a potential new host (if the network use server hostname and chans share the same name space)
                                                    host = y[i];
                                        break;
                                }
                            }

                            // -m or -new needs at least one more argument besides the flag,
                            // otherwise only the syntax help is printed.
                            if (dontdisconnect && y.Length < 3)
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsServerNewServer, tempWindow, Messages.MessageType.Error, false, -1, DateTime.Now);
                                return;
                            }

                            // "host:port" overrides any -port value: "somehost:7000" yields host
                            // "somehost" and port 7000; a non-numeric port part falls back to
                            // 6667.
                            string[] hostt = host.Split(':');
                            if (hostt.Length > 1)
                            {
                                host = hostt[0].ToLower();
                                port = Tools.ToInt(hostt[1], 6667);
                            }

                            // An empty window key is passed when -m or -new was given, and the
                            // current window key otherwise.
                            mainForm.ConnectWrap(dontdisconnect ? String.Empty : window, host, port, newnick, newnick2, nick, realname, pass, new Collection<string>(), channels, true, Options.DefaultEncoding.CodePage, usessl, String.Empty);

                            return;
                        }
                    // Disconnects the current server with the typed words, or
                    // Options.GetQuitMessage when none were typed. When not connected, only an
                    // error line is shown.
                    case "/disconnect":
                        {
                            if (y.Length > 1)
                            {
                                for (int i = 1; i < y.Length; i++)
                                    partMsg += y[i] + " ";
                                partMsg = partMsg.Trim();
                            }

                            if (String.IsNullOrEmpty(partMsg))
                                partMsg = Options.GetQuitMessage();

                            if (mainForm.ServerControl.IsConnected(tempWindow))
                                mainForm.ServerControl.Disconnect(tempWindow, false, partMsg);
                            else
                                mainForm.Messages.Insert(null, Language.NotConnectedToAServer, tempWindow, Messages.MessageType.Error, false, -1, DateTime.Now);

                            return;
                        }
                    // Unlike /disconnect there is no connection check, and Disconnect receives
                    // true as its second argument, the same value that /reconnect and closing a
                    // server window pass.
                    case "/quit":
                        {
                            if (y.Length > 1)
                            {
                                for (int i = 1; i < y.Length; i++)
                                    partMsg += y[i] + " ";
                            }

                            partMsg = partMsg.Trim();
                            if (String.IsNullOrEmpty(partMsg))
                                partMsg = Options.GetQuitMessage();

                            mainForm.ServerControl.Disconnect(tempWindow, true, partMsg);

                            return;
                        }
                    // Disconnects every server with the configured quit message, then disposes the
                    // main form.
                    case "/exit":
                        {
                            mainForm.ServerControl.DisconnectAll(true, Options.GetQuitMessage());
                            mainForm.Dispose();

                            return;
                        }
                    case "/action":
                    case "/me":
                        {
                            if (mainChat) return;

                            if (y.Length > 1)
                            {
                                for (int i = 1; i < y.Length; i++)
                                    partMsg += y[i] + " ";

                                partMsg = partMsg.Trim();

                                mainForm.ServerControl.SendRaw("PRIVMSG " + chan + " :" + '\u0001' + "ACTION " + partMsg + " " + '\u0001', tempWindow);
                                mainForm.Messages.Insert(curnick, partMsg, window, Messages.MessageType.Action, false, -1, DateTime.Now);
                            }
                            else
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsMeMessage, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            return;
                        }
                    // Sends the first word as the new nick; any further words are ignored.
                    case "/nick":
                        {
                            if (y.Length > 1)
                                mainForm.ServerControl.SendRaw("NICK :" + y[1], tempWindow);
                            else
                                mainForm.Messages.Insert(null, Language.SyntaxIsNickNewnick, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            return;
                        }
                    // With a target, sends a CTCP VERSION request and notes it locally; without
                    // one, prints a fixed identification line. The flag at index 6 of
                    // Options.TabCheck picks whether such notes go to the selected window or to
                    // the server window.
                    case "/version":
                        {
                            if (y.Length > 1)
                            {
                                mainForm.ServerControl.SendRaw("PRIVMSG " + y[1] + " :" + '\u0001' + "VERSION" + '\u0001', tempWindow);
                                mainForm.Messages.Insert(y[1], String.Format(Language.SentCTCP0To1, "VERSION", '\u0002' + y[1] + '\u0002'), (Options.TabCheck[6]) ? mainForm.WindowControl.SelectedWindow : tempWindow, Messages.MessageType.Notice, false, -1, DateTime.Now);

                            }
                            else
                            {
                                mainForm.Messages.Insert(null, "AdiIRC v1.8.7, by Sam Example, sam@mail.example", (Options.TabCheck[6]) ? mainForm.WindowControl.SelectedWindow : tempWindow, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            return;
                        }
                    // Sends a CTCP TIME request to y[1]; the note and the syntax help both follow
                    // the TabCheck[6] choice.
                    case "/time":
                        {
                            if (y.Length > 1)
                            {
                                mainForm.ServerControl.SendRaw("PRIVMSG " + y[1] + " :" + '\u0001' + "TIME" + '\u0001', tempWindow);
                                mainForm.Messages.Insert(y[1], String.Format(Language.SentCTCP0To1, "TIME", '\u0002' + y[1] + '\u0002'), (Options.TabCheck[6]) ? mainForm.WindowControl.SelectedWindow : tempWindow, Messages.MessageType.Notice, false, -1, DateTime.Now);
                            }
                            else
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsTimeTarget, (Options.TabCheck[6]) ? mainForm.WindowControl.SelectedWindow : tempWindow, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            return;
                        }
                    // The current Unix time is the payload of the CTCP PING, taken from
                    // mainForm.Tools.DateToUnixTime at the moment of sending. The syntax help,
                    // unlike the note, always goes to the current window.
                    case "/ping":
                        {
                            if (y.Length > 1)
                            {
                                mainForm.ServerControl.SendRaw("PRIVMSG " + y[1] + " :" + '\u0001' + "PING " + mainForm.Tools.DateToUnixTime(DateTime.Now) + '\u0001', tempWindow);
                                mainForm.Messages.Insert(y[1], String.Format(Language.SentCTCP0To1, "PING", '\u0002' + y[1] + '\u0002'), (Options.TabCheck[6]) ? mainForm.WindowControl.SelectedWindow : tempWindow, Messages.MessageType.Notice, false, -1, DateTime.Now);
                            }
                            else
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsPingTarget, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            return;
                        }
                    // Queries or sets a channel topic, depending on the window type and on whether
                    // the first word is a channel name.
                    case "/topic":
                        {
                            // With no arguments in a channel window, the server is asked for the
                            // current topic.
                            if (y.Length == 1 && !mainChat && !priv)
                            {
                                mainForm.ServerControl.SendRaw("TOPIC " + chan, tempWindow);
                            }
                            else if (y.Length < 2)
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsTopicChannelNewtopic, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            else
                            {
                                // In a channel window a first word that is not a channel name
                                // starts the new topic: "/topic hello all" sets the current
                                // channel's topic to "hello all".
                                if (server != null && !Tools.IsChan(server.ChannelPrefix, y[1]) && !mainChat && !priv)
                                {
                                    for (int i = 1; i < y.Length; i++)
                                        partMsg += y[i] + " ";

                                    partMsg = partMsg.Trim();
                                    mainForm.ServerControl.SendRaw("TOPIC " + chan + " :" + partMsg, tempWindow);
                                }
                                else
                                {
                                    // Otherwise y[1] is the channel and the remaining words form
                                    // the topic; "/topic #a" alone sends an empty topic text.
                                    for (int i = 2; i < y.Length; i++)
                                        partMsg += y[i] + " ";

                                    partMsg = partMsg.Trim();
                                    mainForm.ServerControl.SendRaw("TOPIC " + y[1] + " :" + partMsg, tempWindow);
                                }
                            }
                            return;
                        }
                    // In a channel window "/kick nick [reason]" kicks from the current channel.
                    // Elsewhere, or when the first word is a channel name, "/kick #chan nick
                    // [reason]" is needed, and shorter forms only print the syntax.
                    case "/kick":
                        {
                            if (server != null && !priv && !mainChat && y.Length > 1 && !Tools.IsChan(server.ChannelPrefix, y[1]))
                            {
                                string msg = String.Empty;
                                for (int i = 2; i < y.Length; i++)
                                    msg += y[i] + " ";
                                msg = msg.Trim();

                                mainForm.ServerControl.SendRaw("KICK " + chan + " " + y[1] + " :" + msg, tempWindow);
                            }
                            else if (y.Length < 3 || (server != null && !Tools.IsChan(server.ChannelPrefix, y[1])))
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsKickChannelUserMsg, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            else
                            {
                                string msg = String.Empty;
                                for (int i = 3; i < y.Length; i++)
                                    msg += y[i] + " ";
                                msg = msg.Trim();

                                mainForm.ServerControl.SendRaw("KICK " + y[1] + " " + y[2] + " :" + msg, tempWindow);
                            }
                            return;
                        }
                    // "/kill nick [reason]"; when no reason follows the nick, the own nick is sent
                    // as the reason.
                    case "/kill":
                        {
                            if (y.Length < 2)
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsKillUserMsg, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                return;
                            }

                            string kill = String.Empty;
                            for (int i = 2; i < y.Length; i++)
                                kill += y[i] + " ";
                            kill = kill.Trim();

                            if (String.IsNullOrEmpty(kill))
                                kill = curnick;

                            mainForm.ServerControl.SendRaw("KILL " + y[1] + " :" + kill, tempWindow);
                            return;
                        }
                    // Posts the media player's current song to the channel or private window, as
                    // an action or a plain message. A MyMediaPlayer value of 0 means no player is
                    // chosen. The break statements here leave the switch, and since nothing
                    // follows it in this branch they end the method just as return does.
                    case "/np":
                        {
                            if (mainChat) return;

                            if (Options.MyMediaPlayer == 0)
                            {
                                mainForm.Messages.Insert(null, Language.YouHaveNotChosenAMediaPlayer, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                break;
                            }

                            // With an argument the WinampMessage2 template is used and each %user
                            // in the result becomes that argument, as in "/np bob"; WinampStyle2
                            // chooses between sending an action and a plain message.
                            if (y.Length > 1)
                            {
                                // GetWinampSong reports through its out flag whether the player is
                                // running; when it is not, only an error line is shown.
                                string song = mainForm.NowPlaying.GetWinampSong(Options.WinampMessage2, out bool winampRunning2, false);
                                if (!winampRunning2)
                                {
                                    mainForm.Messages.Insert(null, Language.YourMediaPlayerIsNotRunning, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                    break;
                                }

                                if (Options.WinampStyle2)
                                {
                                    mainForm.ServerControl.SendRaw("PRIVMSG " + chan + " :" + '\u0001' + "ACTION " + song.Replace("%user", y[1]) + " " + '\u0001', tempWindow);
                                    mainForm.Messages.Insert(curnick, song.Replace("%user", y[1]), window, Messages.MessageType.Action, false, -1, DateTime.Now);
                                }
                                else
                                {
                                    mainForm.ServerControl.SendRaw("PRIVMSG " + chan + " :" + song.Replace("%user", y[1]), tempWindow);
                                    mainForm.Messages.Insert(curnick, song.Replace("%user", y[1]), window, Messages.MessageType.Message, false, -1, DateTime.Now);
                                }
                            }
                            else
                            {
                                // Without an argument the template is WinampMessage1, or one
                                // random line of nowplaying.txt when UseRandomNowPlaying is set
                                // and the file exists; an empty file keeps WinampMessage1.
                                string colors = Options.WinampMessage1;
                                if (Options.UseRandomNowPlaying && File.Exists(MainForm.ConfDir + Path.DirectorySeparatorChar + "nowplaying.txt"))
                                {
                                    Collection<string> lines = new Collection<string>();
                                    using (StreamReader re = new StreamReader(MainForm.ConfDir + Path.DirectorySeparatorChar + "nowplaying.txt"))
                                    {
                                        while (re.Peek() >= 0)
                                            lines.Add(re.ReadLine());
                                    }
                                    if (lines.Count > 0)
                                    {
                                        Random rnd = new Random();
                                        // Random.Next with an upper bound of lines.Count yields 0
                                        // to Count - 1, so every line can be chosen and the index
                                        // stays in range.
                                        int random = rnd.Next(0, lines.Count);
                                        colors = lines[random];
                                    }
                                }

                                string song = mainForm.NowPlaying.GetWinampSong(colors, out bool winampRunning, false);
                                if (!winampRunning)
                                {
                                    mainForm.Messages.Insert(null, Language.YourMediaPlayerIsNotRunning, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                    break;
                                }
                                if (Options.WinampStyle1)
                                {
                                    mainForm.ServerControl.SendRaw("PRIVMSG " + chan + " :" + '\u0001' + "ACTION " + song + " " + '\u0001', tempWindow);
                                    mainForm.Messages.Insert(curnick, song, window, Messages.MessageType.Action, false, -1, DateTime.Now);
                                }
                                else
                                {
                                    mainForm.ServerControl.SendRaw("PRIVMSG " + chan + " :" + song, tempWindow);
                                    mainForm.Messages.Insert(curnick, song, window, Messages.MessageType.Message, false, -1, DateTime.Now);
                                }
                            }
                            break;
                        }
                    // Sends the rest of the line unchanged, then echoes it with the word after any
                    // "pass" token (any case) replaced by asterisks: "/raw PASS secret" is echoed
                    // as "PASS ******".
                    case "/quote":
                    case "/raw":
                        {
                            string data = String.Empty;
                            for (int i = 1; i < y.Length; i++)
                                data += y[i] + " ";
                            data = data.Trim();

                            mainForm.ServerControl.SendRaw(data, tempWindow);

                            // The masking rewrites y only after SendRaw has run, so the server
                            // receives the real text and only the local echo is masked.
                            data = String.Empty;
                            for (int i = 1; i < y.Length; i++)
                            {
                                if (String.Compare(y[i], "pass", true) == 0 && i + 1 < y.Length)
                                    y[i + 1] = "******";
                                data += y[i] + " ";
                            }
                            data = data.Trim();

                            mainForm.Messages.Insert(null, String.Format(Language.SentRaw0, data), window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            break;
                        }
                    case "/ctcp":
                        {
                            if (y.Length < 3)
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsCtcpUserCmd, (Options.TabCheck[6]) ? mainForm.WindowControl.SelectedWindow : tempWindow, Messages.MessageType.Error, false, -1, DateTime.Now);
                                return;
                            }

                            string msg = String.Empty;
                            for (int i = 2; i < y.Length; i++)
                                msg += y[i] + " ";
                            msg = msg.Trim();

                            if (String.Compare(y[2], "ping", true) == 0)
                            {
                                mainForm.ServerControl.SendRaw("PRIVMSG " + y[1] + " :" + '\u0001' + y[2] + " " + mainForm.Tools.DateToUnixTime(DateTime.Now) + '\u0001', tempWindow);
                            }
                            else
                            {
                                mainForm.ServerControl.SendRaw("PRIVMSG " + y[1] + " :" + '\u0001' + msg + '\u0001', tempWindow);
                            }
                            // The local note quotes msg, the typed words, so for a ping it does
                            // not show the timestamp that was appended to the sent request.
                            mainForm.Messages.Insert(y[1], String.Format(Language.SentCTCP0To1, msg, '\u0002' + y[1] + '\u0002'), (Options.TabCheck[6]) ? mainForm.WindowControl.SelectedWindow : tempWindow, Messages.MessageType.Notice, false, -1, DateTime.Now);

                            break;
                        }
                    // Slaps y[1] with a built-in line or a line from slaps.txt. A second number
                    // picks a 1-based line ("/slap bob 2" uses the second line, and an
                    // out-of-range number keeps the built-in text); with no number a random line
                    // is used.
                    case "/slap":
                        {
                            if (y.Length < 2)
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsSlapUserNum, mainForm.WindowControl.SelectedWindow, Messages.MessageType.Error, false, -1, DateTime.Now);
                                return;
                            }

                            int rnd = -1;
                            // A second word that is not a number leaves rnd at -1, which selects a
                            // random line just like giving no number.
                            if (y.Length > 2)
                                rnd = Tools.ToInt(y[2], -1);

                            string slap = "slaps " + '\u0002' + "$user" + '\u0002' + " with " + '\u0002' + "a broken c64 manual" + '\u0002';

                            if (File.Exists(MainForm.ConfDir + "\\slaps.txt"))
                            {
                                Collection<string> lines = new Collection<string>();
                                using (StreamReader re = new StreamReader(MainForm.ConfDir + "\\slaps.txt"))
                                {
                                    while (re.Peek() >= 0)
                                        lines.Add(re.ReadLine());
                                }

                                if (rnd > -1)
                                {
                                    if (rnd > 0 && rnd <= lines.Count)
                                        slap = lines[rnd - 1];
                                }
                                else if (lines.Count > 0)
                                {
                                    Random random = new Random();
                                    int idx = random.Next(0, lines.Count);
                                    slap = lines[idx];
                                }
                            }
                            // Both $user and $nick placeholders in the chosen line become the
                            // target nick.
                            slap = slap.Replace("$user", y[1]);
                            slap = slap.Replace("$nick", y[1]);

                            // The slap goes to chan as a CTCP ACTION and is echoed locally from
                            // the own nick.
                            mainForm.ServerControl.SendRaw("PRIVMSG " + chan + " :" + '\u0001' + "ACTION " + slap + '\u0001', tempWindow);
                            mainForm.Messages.Insert(curnick, slap, window, Messages.MessageType.Action, false, -1, DateTime.Now);

                            break;
                        }
                    case "/rawlog":
                        {
                            // Opens the raw log view; the string passed as sender only tells the
                            // handler where the call came from.
                            mainForm.OpenRawLog("OutputControl", new EventArgs());
                            break;
                        }
                    case "/config":
                        {
                            // Opens the options dialog through the same handler-style call.
                            mainForm.OpenOptions("OutputControl", new EventArgs());
                            break;
                        }
                    // Setting Rtf to null empties this window's rich text box, and ScrollBottom
                    // resets the view; a window that is unknown or has no message box is skipped.
                    case "/clear":
                        {
                            if (!mainForm.WindowControl.CheckWindow(window)) break;
                            ExRtb rt = mainForm.WindowControl.GetMessageBox(window);
                            if (rt == null) break;
                            rt.Rtf = null;
                            rt.ScrollBottom();
                            break;
                        }
                    // Empties the message box of every open window of every server in the same
                    // way.
                    case "/clearall":
                    case "/aclear":
                        {
                            foreach (ZensaLix.GUI.FormWindow fw in mainForm.WindowControl.Windows.Values)
                            {
                                fw.MessageBox.Rtf = null;
                                fw.MessageBox.ScrollBottom();
                            }
                            break;
                        }
                    // When y[1] is a nick in the current channel's user list (keyed by lower-case
                    // nick), the mask is built from the Options.DefaultBanType template:
                    // "*!*@$host" with host "a.b" gives "*!*@a.b". Otherwise y[1] is banned
                    // exactly as typed.
                    case "/ban":
                        {
                            if (y.Length > 1)
                            {
                                ChannelControl channel = mainForm.GetChannel(window);
                                if (channel != null && channel.Users.ContainsKey(y[1].ToLower()))
                                {
                                    User user = channel.Users[y[1].ToLower()];
                                    string host = Options.DefaultBanType.Replace("$nick", user.Nick).Replace("$ident", user.Ident).Replace("$host", user.Host);
                                    mainForm.ServerControl.SendRaw("MODE " + chan + " +b " + host, tempWindow);
                                }
                                else
                                {
                                    mainForm.ServerControl.SendRaw("MODE " + chan + " +b " + y[1], tempWindow);
                                }
                            }
                            else
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsBanUserHost, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            break;
                        }
                    // "/kickban nick [reason]": the ban mask is built as in /ban. The kick, sent
                    // after the ban, happens only when the nick is found in the channel; an
                    // unknown nick or a mask is only banned.
                    case "/kickban":
                        {
                            if (y.Length > 1)
                            {
                                string partmsg = String.Empty;
                                for (int i = 2; i < y.Length; i++)
                                    partmsg += y[i] + " ";
                                partmsg = partmsg.Trim();

                                ChannelControl channel = mainForm.GetChannel(window);
                                if (channel != null && channel.Users.ContainsKey(y[1].ToLower()))
                                {
                                    User user = channel.Users[y[1].ToLower()];
                                    string host = Options.DefaultBanType.Replace("$nick", user.Nick).Replace("$ident", user.Ident).Replace("$host", user.Host);
                                    mainForm.ServerControl.SendRaw("MODE " + chan + " +b " + host, tempWindow);
                                    mainForm.ServerControl.SendRaw("KICK " + chan + " " + user.Nick + " :" + partmsg, tempWindow);
                                }
                                else
                                {
                                    mainForm.ServerControl.SendRaw("MODE " + chan + " +b " + y[1], tempWindow);
                                }
                            }
                            else
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsKickbanUserMessage, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            break;
                        }
                    // Removes the ban mask y[1] from the current channel; without an argument only
                    // the syntax help is shown.
                    case "/unban":
                        {
                            if (y.Length > 1)
                            {
                                mainForm.ServerControl.SendRaw("MODE " + chan + " -b " + y[1], tempWindow);
                            }
                            else
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsUnbanHost, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            break;
                        }
                    case "/tab":
                    case "/window":
                        {
                            if (y.Length == 1)
                            {
                                mainForm.WindowControl.SelectedWindow = tempWindow;
                            }
                            else
                            {
                                int tabIndex = Tools.ToInt(y[1], -1);
                                if (tabIndex > -1)
                                {
                                    mainForm.SetSelectedWin(tabIndex);
                                }
                                else if (mainForm.WindowControl.CheckWindow(y[1].ToLower() + '¦' + tempWindow))
                                {
                                    mainForm.WindowControl.SelectedWindow = y[1].ToLower() + '¦' + tempWindow;
                                }
                                else if (mainForm.WindowControl.CheckWindow('\u0002' + y[1].ToLower() + '¦' + tempWindow))
                                {
                                    mainForm.WindowControl.SelectedWindow = '\u0002' + y[1].ToLower() + '¦' + tempWindow;
                                }
                                else
                                {
                                    mainForm.Messages.Insert(null, String.Format(Language.UnknownWindow0, y[1]), window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                }
                            }
                            break;
                        }
                    // Builds a single MODE line with one mode letter per nick: "/op a b c" sends
                    // "MODE #chan +ooo a b c". Server and private windows are ignored, and the
                    // cases down to /devoice differ only in sign and letter.
                    case "/op":
                        {
                            if (mainChat || priv) return;

                            if (y.Length > 1)
                            {
                                string users = String.Empty;
                                string modes = "+";

                                for (int i = 1; i < y.Length; i++)
                                {
                                    modes += "o";
                                    users += y[i] + " ";
                                }
                                users = users.Trim();

                                mainForm.ServerControl.SendRaw("MODE " + chan + " " + modes + " " + users, tempWindow);
                            }
                            else
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsOpUsers, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            break;
                        }
                    // Same line as /op with "-" instead of "+": "/deop a b" sends "MODE #chan -oo
                    // a b".
                    case "/dop":
                    case "/deop":
                        {
                            if (mainChat || priv) return;

                            if (y.Length > 1)
                            {
                                string users = String.Empty;
                                string modes = "-";

                                for (int i = 1; i < y.Length; i++)
                                {
                                    modes += "o";
                                    users += y[i] + " ";
                                }
                                users = users.Trim();

                                mainForm.ServerControl.SendRaw("MODE " + chan + " " + modes + " " + users, tempWindow);
                            }
                            else
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsDeopUsers, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            break;
                        }
                    // Same pattern with letter h: "/halfop a" sends "MODE #chan +h a".
                    case "/halfop":
                        {
                            if (mainChat || priv) return;

                            if (y.Length > 1)
                            {
                                string users = String.Empty;
                                string modes = "+";

                                for (int i = 1; i < y.Length; i++)
                                {
                                    modes += "h";
                                    users += y[i] + " ";
                                }
                                users = users.Trim();

                                mainForm.ServerControl.SendRaw("MODE " + chan + " " + modes + " " + users, tempWindow);
                            }
                            else
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsHalfopUser, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            break;
                        }
                    // Same pattern with "-" and letter h.
                    case "/dehalfop":
                        {
                            if (mainChat || priv) return;

                            if (y.Length > 1)
                            {
                                string users = String.Empty;
                                string modes = "-";

                                for (int i = 1; i < y.Length; i++)
                                {
                                    modes += "h";
                                    users += y[i] + " ";
                                }
                                users = users.Trim();

                                mainForm.ServerControl.SendRaw("MODE " + chan + " " + modes + " " + users, tempWindow);
                            }
                            else
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsDehalfopUser, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            break;
                        }
                    // Same pattern with letter a, one per nick.
                    case "/sop":
                        {
                            if (mainChat || priv) return;

                            if (y.Length > 1)
                            {
                                string users = String.Empty;
                                string modes = "+";

                                for (int i = 1; i < y.Length; i++)
                                {
                                    modes += "a";
                                    users += y[i] + " ";
                                }
                                users = users.Trim();

                                mainForm.ServerControl.SendRaw("MODE " + chan + " " + modes + " " + users, tempWindow);
                            }
                            else
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsHalfopUser, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            break;
                        }
                    // Same pattern with "-" and letter a.
                    case "/desop":
                        {
                            if (mainChat || priv) return;

                            if (y.Length > 1)
                            {
                                string users = String.Empty;
                                string modes = "-";

                                for (int i = 1; i < y.Length; i++)
                                {
                                    modes += "a";
                                    users += y[i] + " ";
                                }
                                users = users.Trim();

                                mainForm.ServerControl.SendRaw("MODE " + chan + " " + modes + " " + users, tempWindow);
                            }
                            else
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsDehalfopUser, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            break;
                        }
                    // Same pattern with letter v: "/voice a b" sends "MODE #chan +vv a b".
                    case "/voice":
                        {
                            if (mainChat || priv) return;

                            if (y.Length > 1)
                            {
                                string users = String.Empty;
                                string modes = "+";

                                for (int i = 1; i < y.Length; i++)
                                {
                                    modes += "v";
                                    users += y[i] + " ";
                                }
                                users = users.Trim();

                                mainForm.ServerControl.SendRaw("MODE " + chan + " " + modes + " " + users, tempWindow);
                            }
                            else
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsVoiceUser, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            break;
                        }
                    // Same pattern with "-" and letter v.
                    case "/devoice":
                        {
                            if (mainChat || priv) return;

                            if (y.Length > 1)
                            {
                                string users = String.Empty;
                                string modes = "-";

                                for (int i = 1; i < y.Length; i++)
                                {
                                    modes += "v";
                                    users += y[i] + " ";
                                }
                                users = users.Trim();

                                mainForm.ServerControl.SendRaw("MODE " + chan + " " + modes + " " + users, tempWindow);
                            }
                            else
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsDevoiceUser, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            break;
                        }
                    // A MODE +b with no mask asks the server for the ban list; a channel given as
                    // y[1] replaces the current one. Server windows are ignored.
                    case "/banlist":
                        {
                            if (mainChat) return;

                            if (y.Length > 1)
                                mainForm.ServerControl.SendRaw("MODE " + y[1] + " +b", tempWindow);
                            else
                                mainForm.ServerControl.SendRaw("MODE " + chan + " +b", tempWindow);

                            break;
                        }
                    // Where the echo goes depends on the target's private window: an existing one
                    // gets it; otherwise, with OpenWindowOnMsg, one is created first; otherwise
                    // the echo appears in the current window as a target message. The PRIVMSG is
                    // sent in all three cases.
                    case "/msg":
                        {
                            if (y.Length < 2)
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsMsgUserMessage, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            else
                            {
                                string msg = String.Empty;
                                for (int i = 2; i < y.Length; i++)
                                    msg += y[i] + " ";
                                msg = msg.Trim();

                                if (mainForm.WindowControl.CheckWindow('\u0002' + y[1].ToLower() + '¦' + tempWindow))
                                {
                                    mainForm.Messages.Insert(curnick, msg, '\u0002' + y[1].ToLower() + '¦' + tempWindow, Messages.MessageType.Message, false, -1, DateTime.Now);
                                    // SetWindowText shows the nick as typed, while the window key
                                    // uses the lower-cased nick.
                                    mainForm.WindowControl.SetWindowText('\u0002' + y[1].ToLower() + '¦' + tempWindow, y[1], false);
                                }
                                else if (Options.OpenWindowOnMsg)
                                {
                                    mainForm.WindowControl.AddWindow('\u0002' + y[1], tempWindow, true);
                                    mainForm.Messages.Insert(curnick, msg, '\u0002' + y[1].ToLower() + '¦' + tempWindow, Messages.MessageType.Message, false, -1, DateTime.Now);
                                    mainForm.WindowControl.SetWindowText('\u0002' + y[1].ToLower() + '¦' + tempWindow, y[1], false);
                                }
                                else
                                {
                                    mainForm.Messages.Insert(y[1], msg, window, Messages.MessageType.TargetMessage, false, -1, DateTime.Now);
                                }
                                mainForm.ServerControl.SendRaw("PRIVMSG " + y[1] + " :" + msg, tempWindow);
                            }

                            break;
                        }
                    // Opens or reuses the private window for y[1]. The PRIVMSG is sent only when
                    // text follows the nick, though the echo line is inserted either way.
                    case "/query":
                        {
                            if (y.Length < 2)
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsQueryUserMessage, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                return;
                            }

                            string msg = String.Empty;
                            for (int i = 2; i < y.Length; i++)
                                msg += y[i] + " ";
                            msg = msg.Trim();

                            if (mainForm.WindowControl.CheckWindow('\u0002' + y[1].ToLower() + '¦' + tempWindow))
                            {
                                mainForm.Messages.Insert(curnick, msg, '\u0002' + y[1].ToLower() + '¦' + tempWindow, Messages.MessageType.Message, false, -1, DateTime.Now);
                                mainForm.WindowControl.SetWindowText('\u0002' + y[1].ToLower() + '¦' + tempWindow, y[1], false);
                            }
                            else
                            {
                                mainForm.WindowControl.AddWindow('\u0002' + y[1], tempWindow, true);
                                mainForm.Messages.Insert(curnick, msg, '\u0002' + y[1].ToLower() + '¦' + tempWindow, Messages.MessageType.Message, false, -1, DateTime.Now);
                                mainForm.WindowControl.SetWindowText('\u0002' + y[1].ToLower() + '¦' + tempWindow, y[1], false);
                            }

                            if (y.Length > 2)
                                mainForm.ServerControl.SendRaw("PRIVMSG " + y[1] + " :" + msg, tempWindow);

                            break;
                        }
                    // Sends to y[1] and echoes only into an existing window for that target, a
                    // channel window first and a private window second; otherwise nothing is shown
                    // locally.
                    case "/say":
                        {
                            if (y.Length <= 1) break;

                            string msg = String.Empty;
                            for (int i = 2; i < y.Length; i++)
                                msg += y[i] + " ";
                            msg = msg.Trim();

                            mainForm.ServerControl.SendRaw("PRIVMSG " + y[1] + " :" + msg, tempWindow);

                            if (server != null && Tools.IsChan(server.ChannelPrefix, y[1]) && mainForm.WindowControl.CheckWindow(y[1].ToLower() + '¦' + tempWindow))
                            {
                                mainForm.Messages.Insert(curnick, msg, y[1].ToLower() + '¦' + tempWindow, Messages.MessageType.Message, false, -1, DateTime.Now);
                            }
                            else if (mainForm.WindowControl.CheckWindow('\u0002' + y[1].ToLower() + '¦' + tempWindow))
                            {
                                mainForm.Messages.Insert(curnick, msg, '\u0002' + y[1].ToLower() + '¦' + tempWindow, Messages.MessageType.Message, false, -1, DateTime.Now);
                            }

                            break;
                        }
                    // Marks the user away with the typed reason, which may be empty; when already
                    // away, only a notice is shown.
                    case "/away":
                        {
                            if (mainForm.Away.IsAway)
                            {
                                mainForm.Messages.Insert(null, Language.YouAreAlreadyMarkedAsAway, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            else
                            {
                                string msg = String.Empty;
                                if (y.Length > 1)
                                {
                                    for (int i = 1; i < y.Length; i++)
                                        msg += y[i] + " ";
                                    msg = msg.Trim();
                                }
                                mainForm.Away.ToggleAway(true, msg);
                            }
                            break;
                        }
                    // Clears the away state with an empty message, or reports that the user was
                    // not away.
                    case "/back":
                        {
                            if (!mainForm.Away.IsAway)
                            {
                                mainForm.Messages.Insert(null, Language.YouAreNotMarkedAsAway, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            else
                            {
                                mainForm.Away.ToggleAway(false, String.Empty);
                            }
                            break;
                        }
                    // Sends a NOTICE to y[1] and echoes it locally in the ">target< text" form
                    // used for messages sent to other targets.
                    case "/notice":
                        {
                            if (y.Length < 2)
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsNoticeUserChannelMessage, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            else
                            {
                                string notice = String.Empty;
                                for (int i = 2; i < y.Length; i++)
                                    notice += y[i] + " ";
                                notice = notice.Trim();

                                mainForm.ServerControl.SendRaw("NOTICE " + y[1] + " :" + notice, tempWindow);
                                mainForm.Messages.Insert(null, ">" + y[1] + "< " + notice, window, Messages.MessageType.TargetMessage, false, -1, DateTime.Now);
                            }

                            break;
                        }
                    // Sends a separate NOTICE to each operator of a channel, skipping the own
                    // nick. In a channel window "/onotice text" targets the current channel; a
                    // leading channel name, or use from a server or private window, makes y[1] the
                    // channel and the rest the text.
                    case "/onotice":
                        {
                            if (y.Length < 2)
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsOnoticeChannelMessage, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            else
                            {
                                string notice = String.Empty;
                                for (int i = 1; i < y.Length; i++)
                                    notice += y[i] + " ";
                                notice = notice.Trim();

                                string curchan = chan;

                                if (priv || mainChat || Tools.IsChan(mainForm.ServerControl.GetChanPrefix(tempWindow), y[1]))
                                {
                                    notice = String.Empty;
                                    for (int i = 2; i < y.Length; i++)
                                        notice += y[i] + " ";
                                    notice = notice.Trim();
                                    curchan = y[1].ToLower();
                                }

                                // The channel is looked up by its full window key, so a channel
                                // without a window on this server is reported as not joined.
                                ChannelControl cc = mainForm.GetChannel(curchan + '¦' + tempWindow);

                                if (cc == null)
                                {
                                    mainForm.Messages.Insert(null, String.Format(Language.YouAreNotInThisChannel0, y[1]), window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                    return;
                                }

                                int ops = 0;
                                foreach (string nick in cc.Users.Keys)
                                {
                                    User u = cc.Users[nick];
                                    // Null entries, non-operators and the own nick (compared
                                    // ignoring case) are skipped; ops counts the notices actually
                                    // sent.
                                    if (u == null || !u.IsOperator || String.Compare(u.Nick, curnick, true) == 0)
                                        continue;

                                    ops++;
                                    mainForm.ServerControl.SendRaw("NOTICE " + u.Nick + " :" + notice, tempWindow);
                                    mainForm.Messages.Insert(null, ">" + u.Nick + "< " + notice, window, Messages.MessageType.TargetMessage, false, -1, DateTime.Now);
                                }

                                if (ops == 0)
                                    mainForm.Messages.Insert(null, String.Format(Language.NoOperatorsFoundIn0, y[1]), window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }

                            break;
                        }
                    // Sends the text to every window key of this server that has the form
                    // target¦server and is not a private window. The server window's key has no
                    // separator and is dropped by the length check.
                    case "/amsg":
                        {
                            string message = String.Empty;

                            for (int i = 1; i < y.Length; i++)
                                message += y[i] + " ";
                            message = message.Trim();

                            foreach (string key in mainForm.WindowControl.Windows.Keys)
                            {
                                string[] info = key.Split('¦');
                                if (info.Length > 1 && !Tools.IsPriv(info[0]) && String.Compare(info[1], tempWindow, true) == 0)
                                {
                                    mainForm.ServerControl.SendRaw("PRIVMSG " + info[0] + " :" + message, tempWindow);
                                    mainForm.Messages.Insert(curnick, message, key, Messages.MessageType.Message, false, -1, DateTime.Now);
                                }
                            }

                            break;
                        }
                    // Same selection as /amsg, but each channel receives the text as a CTCP
                    // ACTION.
                    case "/ame":
                        {
                            string message = String.Empty;

                            for (int i = 1; i < y.Length; i++)
                                message += y[i] + " ";
                            message = message.Trim();

                            foreach (string key in mainForm.WindowControl.Windows.Keys)
                            {
                                string[] info = key.Split('¦');
                                if (info.Length > 1 && !Tools.IsPriv(info[0]) && String.Compare(info[1], tempWindow, true) == 0)
                                {
                                    mainForm.ServerControl.SendRaw("PRIVMSG " + info[0] + " :" + '\u0001' + "ACTION " + message + '\u0001', tempWindow);
                                    mainForm.Messages.Insert(curnick, message, key, Messages.MessageType.Action, false, -1, DateTime.Now);
                                }
                            }

                            break;
                        }
                    // Sends the new nick to every server in ServerControl.Servers, not just the
                    // current one.
                    case "/anick":
                        {
                            if (y.Length < 2)
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsNickNewnick, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                break;
                            }
                            foreach (string key in mainForm.ServerControl.Servers.Keys)
                                mainForm.ServerControl.SendRaw("NICK " + y[1], key);

                            break;
                        }
                    // ignore.ini holds one entry per line as flag¦time¦mask, where flag "1" marks
                    // an active entry. With no argument, active entries are listed followed by an
                    // end line. With an argument, a nick found in the current channel becomes
                    // "nick!*@*", a new active line is appended and the mask joins
                    // Options.IgnoreList.
                    case "/ignore":
                        {
                            if (y.Length == 1)
                            {
                                if (File.Exists(MainForm.ConfDir + Path.DirectorySeparatorChar + "ignore.ini"))
                                {
                                    using (StreamReader re = new StreamReader(MainForm.ConfDir + Path.DirectorySeparatorChar + "ignore.ini"))
                                    {
                                        while (re.Peek() >= 0)
                                        {
                                            string line = re.ReadLine();
                                            string[] data = line.Split('¦');
                                            if (data.Length == 3 && data[0] == "1") // Only show active ignores
                                                mainForm.Messages.Insert(null, Language.Ignore + ": " + data[1] + " - " + data[2], window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                        }
                                    }
                                }
                                mainForm.Messages.Insert(null, Language.EndOfIgnoreList, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            else
                            {
                                string usermask = y[1];
                                ChannelControl channel = mainForm.GetChannel(window);
                                if (channel != null && channel.Users.ContainsKey(usermask.ToLower()))
                                {
                                    User user = channel.Users[usermask.ToLower()];
                                    if (user != null)
                                        usermask = user.Nick + "!*@*";
                                }

                                // The file line is appended even when the same mask is already
                                // listed; only the in-memory list skips duplicates.
                                using (StreamWriter sw = File.AppendText(MainForm.ConfDir + Path.DirectorySeparatorChar + "ignore.ini"))
                                    sw.WriteLine("1{0}{1}{2}{3}", '¦', DateTime.Now, '¦', usermask);

                                if (!Options.IgnoreList.Contains(usermask))
                                    Options.IgnoreList.Add(usermask);

                                mainForm.Messages.Insert(null, String.Format(Language.AddedToIgnoreList, usermask), window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }

                            break;
                        }
                    // Rewrites ignore.ini without the active entries whose mask matches ignoring
                    // case, reporting each removal; inactive entries are kept and lines that do
                    // not split into exactly three fields are not written back. A nick in the
                    // current channel is first turned into "nick!*@*" as in /ignore. Without the
                    // file nothing happens.
                    case "/unignore":
                        {
                            if (y.Length > 1)
                            {
                                if (!File.Exists(MainForm.ConfDir + Path.DirectorySeparatorChar + "ignore.ini")) return;

                                string usermask = y[1];
                                ChannelControl channel = mainForm.GetChannel(window);
                                if (channel != null && channel.Users.ContainsKey(usermask.ToLower()))
                                {
                                    User user = channel.Users[usermask.ToLower()];
                                    if (user != null)
                                        usermask = user.Nick + "!*@*";
                                }

                                StringBuilder ignoreFile = new StringBuilder();
                                using (StreamReader re = new StreamReader(MainForm.ConfDir + Path.DirectorySeparatorChar + "ignore.ini"))
                                {
                                    while (re.Peek() >= 0)
                                    {
                                        string line = re.ReadLine();
                                        string[] temp = line.Split('¦');
                                        if (temp.Length == 3)
                                        {
                                            if (temp[0] == "1")
                                            {
                                                if (String.Compare(temp[2], usermask, true) != 0)
                                                    ignoreFile.Append(line + Environment.NewLine);
                                                else
                                                    mainForm.Messages.Insert(null, String.Format(Language.RemovedFromIgnorelist, usermask), window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                            }
                                            else
                                                ignoreFile.Append(line + Environment.NewLine);
                                        }
                                    }
                                }

                                // The new content is written only after the reader's using block
                                // has closed the file, then replaces it completely.
                                using (StreamWriter sw = new StreamWriter(MainForm.ConfDir + Path.DirectorySeparatorChar + "ignore.ini"))
                                    sw.Write(ignoreFile.ToString());

                                if (Options.IgnoreList.Contains(usermask))
                                    Options.IgnoreList.Remove(usermask);
                            }
                            else
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsUnignoreMask, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }

                            break;
                        }
                    case "/betaup":
                    case "/update":
                        {
                            // A single UpdateForm is kept on MainForm: it is created and shown the
                            // first time and only focused afterwards.
                            if (mainForm.UpdateForm == null)
                            {
                                mainForm.UpdateForm = new GUI.UpdateForm(mainForm, false, false, false, false, false, false, false, String.Empty, String.Empty, String.Empty, 0);
                                mainForm.UpdateForm.Show();
                            }
                            else
                            {
                                mainForm.UpdateForm.Focus();
                            }
                            break;
                        }
                    case "/alphaup":
                        {
                            if (mainForm.UpdateForm == null)
                            {
                                // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so
                                // bits is 32 or 64 and picks which of the two file names goes to
                                // the form.
                                int bits = IntPtr.Size * 8;
                                mainForm.UpdateForm = new GUI.UpdateForm(mainForm, false, false, false, false, false, false, true, String.Empty, String.Empty, (bits == 32 ? "AdiIRC.exe" : "AdiIRC64.exe"), 0);
                                mainForm.UpdateForm.Show();
                            }
                            else
                            {
                                mainForm.UpdateForm.Focus();
                            }
                            break;
                        }
                    // The /w commands down to /wseekr map one to one onto NowPlaying calls and
                    // ignore any arguments.
                    case "/wnext":
                        {
                            mainForm.NowPlaying.Next();
                            break;
                        }
                    case "/wprev":
                        {
                            mainForm.NowPlaying.Prev();
                            break;
                        }
                    case "/wstop":
                        {
                            mainForm.NowPlaying.Stop();
                            break;
                        }
                    case "/wplay":
                        {
                            mainForm.NowPlaying.Play();
                            break;
                        }
                    case "/wpause":
                        {
                            mainForm.NowPlaying.Pause();
                            break;
                        }
                    case "/wup":
                        {
                            mainForm.NowPlaying.VolUp();
                            break;
                        }
                    case "/wdown":
                        {
                            mainForm.NowPlaying.VolDown();
                            break;
                        }
                    case "/wseekf":
                        {
                            mainForm.NowPlaying.Forward();
                            break;
                        }
                    case "/wseekr":
                        {
                            mainForm.NowPlaying.Backward();
                            break;
                        }
                    // Lists playlist entries that contain every search word. For MyMediaPlayer 1
                    // the M3U file at Options.WinampM3U is scanned here; for 4 NowPlaying.Search
                    // does the matching; any other value shows nothing.
                    case "/wsearch":
                        {
                            string search = String.Empty;
                            for (int i = 1; i < y.Length; i++)
                                search += y[i] + " ";
                            search = search.Trim();

                            switch (Options.MyMediaPlayer)
                            {
                                case 1:
                                    {
                                        if (File.Exists(Options.WinampM3U))
                                        {
                                            int number = 0;
                                            int found = 0;
                                            bool isSong = false;
                                            using (StreamReader re = new StreamReader(Options.WinampM3U))
                                            {
                                                while (re.Peek() >= 0)
                                                {
                                                    string line = re.ReadLine();
                                                    // The #EXTM3U header line is skipped, compared
                                                    // ignoring case.
                                                    if (String.Compare(line, "#extm3u", true) != 0)
                                                    {
                                                        // Scanning stops once WinampPlaylistMax hits have
                                                        // been reported.
                                                        if (found >= Options.WinampPlaylistMax)
                                                            break;

                                                        bool extinf = false;
                                                        // Path lines are counted in number, which makes
                                                        // number the 1-based position of the latest path
                                                        // entry, and are cut to the bare file name:
                                                        // "..\dir\song.mp3" becomes "song".
                                                        if (!line.StartsWith("#"))
                                                        {
                                                            number++;
                                                            int index = line.LastIndexOf("\\"); // ex: [#2] ..\..\dir\file.mp3           - [ file ]
                                                            if (index > -1)                       //                    ^
                                                            {                                     // Remove start   ^----
                                                                index++;                          //                    ^
                                                                line = line.Substring(index, line.Length - index);
                                                                index = line.LastIndexOf(".");    // ex: [file.mp3] ex: [file.ogg]    - [ file ]
                                                                if (index > -1)                   //             ^                  ^
                                                                {                                 // remove ext  ^                  ^  
                                                                    line = line.Substring(0, index); //         ^--------------  ^
                                                                } //                                                               ^
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Lines starting with # (for example
                                                            // "#EXTINF:123,Artist - Title") keep only the text
                                                            // after the first comma and are flagged as extinf.
                                                            extinf = true;
                                                            int index = line.IndexOf(",");
                                                            if (index > -1)
                                                            {
                                                                index++;
                                                                line = line.Substring(index, line.Length - index);
                                                            }
                                                        }

                                                        // isSong is set after a hit on an #EXTINF line, so
                                                        // the path line that follows, which describes the
                                                        // same entry, is skipped once instead of being
                                                        // reported a second time.
                                                        if (!isSong)
                                                        {
                                                            int i = 0;
                                                            for (int x = 1; x < y.Length; x++)
                                                            {
                                                                if (line.IndexOf(y[x], StringComparison.CurrentCultureIgnoreCase) > -1)
                                                                {
                                                                    i++;
                                                                    line = Regex.Replace(line, Regex.Escape(y[x]), '\u0002' + "$0" + '\u0002', RegexOptions.IgnoreCase);
                                                                }
                                                            }

                                                            // A hit needs all y.Length - 1 words to be found:
                                                            // "/wsearch foo bar" needs i == 2.
                                                            if (i == y.Length - 1)
                                                            {
                                                                found++;
                                                                // An #EXTINF line comes before its path line, so its
                                                                // entry number is number + 1, while a path line has
                                                                // already been counted and uses number as is.
                                                                if (extinf)
                                                                {
                                                                    isSong = true;
                                                                    mainForm.Messages.Insert(null, Language.Found + " " + '\u0002' + "#:" + (number + 1) + '\u0002' + " : " + line, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                                                }
                                                                else
                                                                {
                                                                    mainForm.Messages.Insert(null, Language.Found + " " + '\u0002' + "#:" + number + '\u0002' + " : " + line, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            isSong = false;
                                                        }
                                                    }
                                                }
                                            }
                                            if (found == 0)
                                                mainForm.Messages.Insert(null, Language.NoMatchesFound, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                        }
                                        else
                                        {
                                            mainForm.Messages.Insert(null, Language.NoM3uPlaylistFound, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                        }
                                        break;
                                    }
                                case 4:
                                    {
                                        // The returned keys are shown as entry numbers next to
                                        // their titles; an empty result prints the no-match line.
                                        Dictionary<int, string> results = mainForm.NowPlaying.Search(search);
                                        foreach (int key in results.Keys)
                                            mainForm.Messages.Insert(null, Language.Found + " " + '\u0002' + "#:" + key + '\u0002' + ": " + results[key], window, Messages.MessageType.Error, false, -1, DateTime.Now);

                                        if (results.Keys.Count == 0)
                                            mainForm.Messages.Insert(null, Language.NoMatchesFound, window, Messages.MessageType.Error, false, -1, DateTime.Now);

                                        break;
                                    }
                            }

                            break;
                        }
                    // Only whole numbers of 0 or more reach JumpTo; anything else, text included,
                    // turns into -1 and is reported.
                    case "/wjump":
                        {
                            if (y.Length < 2)
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsWjumpPosition, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            else
                            {
                                int pos = Tools.ToInt(y[1], -1);
                                if (pos > -1)
                                {
                                    mainForm.NowPlaying.JumpTo(pos);
                                }
                                else
                                {
                                    mainForm.Messages.Insert(null, String.Format(Language.NotAValidPosition0, pos), window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                }
                            }

                            break;
                        }
                    // Plays the first playlist entry that contains every search word. Line
                    // handling follows /wsearch, except that file extensions are kept and the
                    // header line is not skipped; isSong ends the loop after the first hit.
                    case "/wselect":
                        {
                            string search = String.Empty;
                            for (int i = 1; i < y.Length; i++)
                                search += y[i] + " ";
                            search = search.Trim();

                            switch (Options.MyMediaPlayer)
                            {
                                case 1:
                                    {
                                        if (File.Exists(Options.WinampM3U))
                                        {
                                            int number = 0;
                                            int found = 0;
                                            bool isSong = false;
                                            using (StreamReader re = new StreamReader(Options.WinampM3U))
                                            {
                                                while (re.Peek() >= 0 && !isSong)
                                                {
                                                    bool extinf = false;
                                                    string line = re.ReadLine();
                                                    if (!line.StartsWith("#"))
                                                    {
                                                        number++;
                                                        int index = line.LastIndexOf("\\");
                                                        if (index > -1)
                                                        {
                                                            index++;
                                                            line = line.Substring(index, line.Length - index);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        extinf = true;
                                                        int index = line.IndexOf(",");
                                                        if (index > -1)
                                                        {
                                                            index++;
                                                            line = line.Substring(index, line.Length - index);
                                                        }
                                                    }

                                                    int i = 0;
                                                    for (int x = 1; x < y.Length; x++)
                                                    {
                                                        if (line.IndexOf(y[x], StringComparison.CurrentCultureIgnoreCase) > -1)
                                                            i++;
                                                    }

                                                    if (i == y.Length - 1)
                                                    {
                                                        found++;
                                                        isSong = true;

                                                        // The player window is found by the class name in
                                                        // Options.WinampName, then sent the entry position
                                                        // followed by a second command, using the numeric
                                                        // codes as written.
                                                        IntPtr winampHandle = NativeMethods.FindWindow(Options.WinampName, null);

                                                        // For an #EXTINF hit number counts only earlier path
                                                        // lines and so already equals the entry's 0-based
                                                        // index; a path hit has been counted itself, hence
                                                        // number - 1.
                                                        if (extinf)
                                                        {
                                                            NativeMethods.SendMessage(winampHandle, 0x0400, number, 121);
                                                        }
                                                        else
                                                        {
                                                            NativeMethods.SendMessage(winampHandle, 0x0400, number - 1, 121);
                                                        }
                                                        NativeMethods.SendMessage(winampHandle, 0x111, 40045, 00);
                                                    }
                                                }
                                            }

                                            if (found == 0)
                                                mainForm.Messages.Insert(null, Language.NoMatchesFound, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                        }
                                        else
                                        {
                                            mainForm.Messages.Insert(null, Language.NoM3uPlaylistFound, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                        }
                                        break;
                                    }
                                case 4:
                                    {
                                        // For MyMediaPlayer 4 the matching and playing are left to
                                        // PlayFirstHit, which reports whether anything matched.
                                        if (!mainForm.NowPlaying.PlayFirstHit(search))
                                            mainForm.Messages.Insert(null, Language.NoMatchesFound, window, Messages.MessageType.Error, false, -1, DateTime.Now);

                                        break;
                                    }
                            }

                            break;
                        }
                    // Lists the links collected for this window with 0-based indexes, or opens one
                    // by index. A non-numeric index falls back to 0 through Tools.ToInt, and an
                    // index out of range is ignored without a message.
                    case "/o":
                        {
                            ZensaLix.GUI.FormWindow fw = mainForm.WindowControl.Windows[window];
                            if (fw == null) return;

                            if (y.Length < 2)
                            {
                                for (int i = 0; i < fw.Urls.Count; i++)
                                    mainForm.Messages.Insert(null, Language.Link + ": #" + i + " - " + fw.Urls[i], window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            else
                            {
                                int linkIndex = Tools.ToInt(y[1], 0);
                                if (linkIndex < 0 || linkIndex >= fw.Urls.Count) return;
                                string link = fw.Urls[linkIndex];
                                Tools.OpenLink(link);
                            }
                            break;
                        }
                    // Hands the name to DnsLookup, which answers later from a background thread,
                    // so the command itself returns at once.
                    case "/resolve":
                    case "/dns":
                        {
                            if (y.Length < 2)
                                mainForm.Messages.Insert(null, Language.SyntaxIsResolveIpHost, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            else
                                DnsLookup(window, y[1]);

                            break;
                        }
                    // Passes every word after the command, joined by single spaces, to
                    // Tools.OpenLink.
                    case "/run":
                        {
                            if (y.Length < 2)
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsRunUrl, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            else
                            {
                                string url = String.Empty;
                                for (int i = 1; i < y.Length; i++)
                                    url += y[i] + " ";
                                url = url.Trim();
                                Tools.OpenLink(url);
                            }
                            break;
                        }
                    // Shows the server's measured lag in milliseconds locally and sends the same
                    // text to chan; only a connected or connecting server qualifies.
                    case "/lag":
                        {
                            if (!mainForm.ServerControl.Servers.ContainsKey(tempWindow))
                                break;

                            Server s = mainForm.ServerControl.Servers[tempWindow];
                            if (s != null && (s.IsConnected || s.IsConnecting))
                            {
                                mainForm.Messages.Insert(curnick, '\u0002' + Language.Lag + '\u0002' + " " + s.Lag.TotalMilliseconds + " ms", window, Messages.MessageType.Message, false, -1, DateTime.Now);
                                mainForm.ServerControl.SendRaw("PRIVMSG " + chan + " :" + '\u0002' + Language.Lag + '\u0002' + " " + s.Lag.TotalMilliseconds + " ms", tempWindow);
                            }
                            else
                            {
                                mainForm.Messages.Insert(null, Language.NotConnectedToAServer, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            break;
                        }
                    // Sends a fixed CTCP ACTION to chan and echoes a similar line locally.
                    case "/advertise":
                        {
                            mainForm.ServerControl.SendRaw("PRIVMSG " + chan + " :" + '\u0001' + "ACTION is using AdiIRC v1.8.7. Download it at http://www.ircclient.example" + '\u0001', tempWindow);
                            mainForm.Messages.Insert(curnick, "is using AdiIRC v1.8.7. Download latest version at http://www.ircclient.example", window, Messages.MessageType.Action, false, -1, DateTime.Now);

                            break;
                        }
                    case "/color":
                        {
                            if (mainChat) return;

                            string rText = String.Empty;
                            for (int i = 1; i < y.Length; i++)
                                rText += y[i] + " ";
                            rText = rText.Trim();

                            char[] chars = rText.ToCharArray();
                            StringBuilder finalString = new StringBuilder();
                            int colorIndex = 0;
                            for (int i = 0; i < chars.Length; i++)
                            {
                                if (chars[i] != ' ')
                                {
                                    finalString.Append("\u0003" + colorIndex + chars[i] + "\u0003");
                                }
                                else
                                {
                                    finalString.Append(chars[i].ToString());
                                }

                                if (colorIndex >= 16)
                                    colorIndex = 0;
                                else
                                    colorIndex++;
                            }
                            mainForm.ServerControl.SendRaw("PRIVMSG " + chan + " :" + finalString, tempWindow);
                            mainForm.Messages.Insert(curnick, finalString.ToString(), window, Messages.MessageType.Message, false, -1, DateTime.Now);

                            break;
                        }
                    // Same wrapping as /color, but each character gets the number returned by
                    // Tools.GetRandInt, read once per character.
                    case "/rcolor":
                        {
                            if (mainChat) return;

                            string rText = String.Empty;
                            for (int i = 1; i < y.Length; i++)
                                rText += y[i] + " ";
                            rText = rText.Trim();

                            char[] chars = rText.ToCharArray();
                            StringBuilder finalString = new StringBuilder();
                            for (int i = 0; i < chars.Length; i++)
                            {
                                if (chars[i] != ' ')
                                {
                                    finalString.Append("\u0003" + Tools.GetRandInt + chars[i] + "\u0003");
                                }
                                else
                                {
                                    finalString.Append(chars[i].ToString());
                                }
                            }
                            mainForm.ServerControl.SendRaw("PRIVMSG " + chan + " :" + finalString, tempWindow);
                            mainForm.Messages.Insert(curnick, finalString.ToString(), window, Messages.MessageType.Message, false, -1, DateTime.Now);

                            break;
                        }
                    case "/restart":
                        {
                            // Restarts the program through MainForm with an empty argument.
                            mainForm.RestartAdiIrc(String.Empty);
                            break;
                        }
                    // Runs a slash command later: "/sleep 5 /join #a" feeds "/join #a" back into
                    // ParseOutput for the same window after 5000 ms. A zero or negative delay does
                    // nothing, and a third word that does not start with a slash only prints the
                    // syntax.
                    case "/sleep":
                        {
                            if (y.Length < 3 || !mainForm.Tools.IsNumeric(y[1]) || !y[2].StartsWith("/"))
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsSleepSecondsCommand, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }
                            else
                            {
                                int seconds = Tools.ToInt(y[1], 0);
                                if (seconds > 0)
                                {
                                    string command = String.Empty;
                                    for (int i = 2; i < y.Length; i++)
                                        command += y[i] + " ";
                                    command = command.Trim();

                                    // Each call makes its own timer, which stops and disposes
                                    // itself in its first tick, so several sleeps can be pending
                                    // at the same time.
                                    System.Windows.Forms.Timer sleepCommands = new System.Windows.Forms.Timer();
                                    sleepCommands.Interval = seconds * 1000;
                                    // The handler captures command and window, so the delayed call
                                    // uses the window the /sleep was typed in even if another
                                    // window is selected by then.
                                    sleepCommands.Tick += delegate(object b, EventArgs c)
                                    {
                                        ParseOutput(command, window);
                                        sleepCommands.Stop();
                                        sleepCommands.Dispose();
                                    };
                                    sleepCommands.Start();
                                }
                            }
                            break;
                        }
                    // Both commands run a web search; only /pgoogle (any command word other than
                    // /google, ignoring case) posts results to the channel, while /google shows
                    // them locally. "-n 3" sets how many results to show, default 1, and all other
                    // words form the search term. Server windows are ignored.
                    case "/pgoogle":
                    case "/google":
                        {
                            if (mainChat) return;

                            if (y.Length > 1)
                            {
                                int results = 1;
                                for (int i = 1; i < y.Length; i++)
                                {
                                    if (y[i] == "-n")
                                    {
                                        if (y.Length > i + 1)
                                        {
                                            results = Tools.ToInt(y[i + 1], -1); // Assume the amount of results comes after -n
                                            if (results > -1)
                                                i++;
                                        }
                                    }
                                    else
                                    {
                                        partMsg += y[i] + " ";
                                    }
                                }
                                GoogleSearch(chan, window, tempWindow, curnick, partMsg.Trim(), String.Compare(y[0], "/google", true) != 0, results);
                            }
                            else
                            {
                                mainForm.Messages.Insert(null, String.Format(Language.SyntaxIs0NNumberOfResultsSearchTerm, y[0]), window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            }

                            break;
                        }
                    // When ShowChannelList is on, creates the channel list window, replaces a
                    // full-list one with a new main one, or focuses the existing one. Then the
                    // command line itself, minus its leading slash, goes out raw: "/list >10"
                    // sends "list >10".
                    case "/list":
                        {
                            if (Options.ShowChannelList && server != null)
                            {
                                if (server.ChannelList == null)
                                {
                                    server.ChannelList = new GUI.ChannelList(server, GUI.ChannelList.STYPE_MAIN);
                                }
                                else if (server.ChannelList.ChannelType == GUI.ChannelList.STYPE_FULLCHANLIST)
                                {
                                    server.ChannelList.Close();
                                    server.ChannelList = new GUI.ChannelList(server, GUI.ChannelList.STYPE_MAIN);
                                }
                                else
                                {
                                    server.ChannelList.Focus();
                                }
                            }

                            string list = String.Empty;
                            for (int i = 0; i < y.Length; i++)
                                list += y[i] + " ";
                            list = list.Substring(1).Trim();
                            mainForm.ServerControl.SendRaw(list, tempWindow);

                            break;
                        }
                    case "/help":
                        {
                            // Sends an F1 keystroke to the active window.
                            SendKeys.Send("{F1}");
                            break;
                        }
                    // Sets the server's text encoding by code page number, or to Encoding.Default
                    // for "-1", and saves the server settings when it changed. A non-numeric value
                    // falls back to the current code page, which leaves the encoding unchanged and
                    // ends with no message.
                    case "/encoding":
                        {
                            if (server == null)
                            {
                                mainForm.Messages.Insert(null, Language.NotConnectedToAServer, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                return;
                            }
                            if (y.Length < 2)
                            {
                                mainForm.Messages.Insert(null, Language.SyntaxIsEncoding + "(current encoding: " + server.Encoding.EncodingName + ")", window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                return;
                            }
                            Encoding oldEncoding = server.Encoding;
                            if (y[1] == "-1")
                            {
                                server.Encoding = Encoding.Default;
                            }
                            else
                            {
                                int encoding = Tools.ToInt(y[1], oldEncoding.CodePage);
                                // Each of the GetEncoding failures caught below only prints the
                                // unknown-encoding line and leaves the old encoding in place, so
                                // the comparison that follows ends the case.
                                try
                                {
                                    server.Encoding = Encoding.GetEncoding(encoding);
                                }
                                catch (ArgumentOutOfRangeException)
                                {
                                    mainForm.Messages.Insert(null, Language.UnknownEncoding, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                }
                                catch (ArgumentException)
                                {
                                    mainForm.Messages.Insert(null, Language.UnknownEncoding, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                }
                                catch (NotSupportedException)
                                {
                                    mainForm.Messages.Insert(null, Language.UnknownEncoding, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                                }
                            }
                            // Nothing is reported or saved unless server.Encoding now refers to a
                            // different encoding object.
                            if (oldEncoding == server.Encoding)
                                break;

                            mainForm.Messages.Insert(null, String.Format(Language.EncodingChangedFrom0To1, oldEncoding.EncodingName, server.Encoding.EncodingName), window, Messages.MessageType.Error, false, -1, DateTime.Now);
                            mainForm.SaveServer(false, true, window);
                            break;
                        }
                    // Unknown commands are first matched, ignoring case, against
                    // Options.SysinfoTriggers. A hit formats that trigger's template through
                    // ParseSysinfo (y[1] is passed only for /diskinfo) and posts it, but only
                    // outside server windows. Without a hit the line is sent raw minus its slash,
                    // so "/whois bob" sends "whois bob".
                    default:
                        {
                            bool hit = false;
                            foreach (string s in Options.SysinfoTriggers.Keys)
                            {
                                if (String.Compare(s, y[0], true) == 0)
                                {
                                    hit = true;
                                    if (!mainChat)
                                    {
                                        string info = mainForm.Tools.ParseSysinfo(Options.SysinfoTriggers[s], String.Compare(y[0], "/diskinfo", true) == 0 && y.Length > 1 ? y[1] : String.Empty);
                                        mainForm.Messages.Insert(curnick, info, window, Messages.MessageType.Message, false, -1, DateTime.Now);
                                        mainForm.ServerControl.SendRaw("PRIVMSG " + chan + " :" + info, tempWindow);
                                    }
                                }
                            }

                            if (!hit)
                            {
                                string data = String.Empty;
                                for (int i = 0; i < y.Length; i++)
                                    data += y[i] + " ";
                                data = data.Substring(1).Trim();
                                mainForm.ServerControl.SendRaw(data, tempWindow);
                            }
                            break;
                        }
                }
            }
            else
            {
                // Plain text needs a connected server and, outside server windows, an active
                // window; a server window only gets a hint to join a channel.
                if (!mainForm.ServerControl.IsConnected(tempWindow))
                {
                    mainForm.Messages.Insert(null, Language.NotConnectedToAServer, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                    return;
                }

                if (!mainChat)
                {
                    if (!mainForm.WindowControl.IsActive(window))
                    {
                        mainForm.Messages.Insert(null, Language.YouAreNotOnThisChannelTypeRejoin, window, Messages.MessageType.Error, false, -1, DateTime.Now);
                        return;
                    }

                    // A leading // escapes the slash: "//me" is sent as the text "/me".
                    if (text.StartsWith("//")) text = text.Substring(1);

                    // Splitting on each newline character separately turns a Windows "\r\n" into
                    // an extra empty entry; empty entries send nothing.
                    string[] lines = text.Split(Environment.NewLine.ToCharArray());
                    foreach (string s in lines)
                    {
                        // Each PRIVMSG carries at most 440 - chan.Length - 3 characters of text.
                        // For "#test" that is 432, so a 1000-character line goes out as pieces of
                        // 432, 432 and 136 characters.
                        int max = 440 - chan.Length - 3;
                        string newLine = s;

                        bool done = false;
                        while (!done)
                        {
                            if (max >= newLine.Length)
                            {
                                done = true;
                                if (!String.IsNullOrEmpty(newLine))
                                {
                                    mainForm.ServerControl.SendRaw("PRIVMSG " + chan + " :" + newLine, tempWindow);
                                    mainForm.Messages.Insert(curnick, newLine, window, Messages.MessageType.Message, false, -1, DateTime.Now);
                                }
                            }
                            else
                            {
                                // The first max characters are sent and the rest is kept for the
                                // next loop pass, until what remains fits.
                                string tempLine = newLine.Substring(0, max);
                                newLine = newLine.Substring(max, newLine.Length - max);

                                if (!String.IsNullOrEmpty(tempLine))
                                {
                                    mainForm.ServerControl.SendRaw("PRIVMSG " + chan + " :" + tempLine, tempWindow);
                                    mainForm.Messages.Insert(curnick, tempLine, window, Messages.MessageType.Message, false, -1, DateTime.Now);
                                }
                            }
                        }
                    }

                }
                else
                {
                    mainForm.Messages.Insert(null, Language.YouAreNotOnAChannelTryJoinChannel, tempWindow, Messages.MessageType.Error, false, -1, DateTime.Now);
                }
            }
        }

        /// <summary>
        /// Parts any still-active matching channels and rejoins them, adding a key stored in
        /// Options.ChannelPasswords. The window argument is either a full channel window key, which
        /// rejoins just that channel and stops, or a server key, which rejoins every channel window
        /// of that server: "#a¦net" rejoins #a, "net" rejoins all channels on net.
        /// </summary>
        public void Cycle(string window, string message)
        {
            if (String.IsNullOrEmpty(window)) return;
            string[] misc = window.Split(new char[] { '¦' });
            // The server key is the part after the separator, or the whole string when there is
            // none.
            string serverConnection = misc.Length > 1 ? misc[1] : misc[0];

            Server server = mainForm.ServerControl.Servers[serverConnection];
            if (server == null) return;

            foreach (ZensaLix.GUI.FormWindow fw in mainForm.WindowControl.Windows.Values)
            {
                string[] data = fw.Name.Split('¦');

                // Exact-name branch: used by /hop, whose timer Tag is the full channel window key.
                if (data.Length == 2 && window == fw.Name)
                {
                    if (fw.IsActive)
                    {
                        mainForm.ServerControl.SendRaw("PART " + data[0] + " :" + message, data[1]);
                        // The window is marked inactive right after its PART, and windows already
                        // parted by /cycle or /hop go straight to the JOIN.
                        fw.IsActive = false;
                    }

                    if (Options.ChannelPasswords.ContainsKey(server.Network.ToLower() + '¦' + data[0].ToLower()))
                        mainForm.ServerControl.SendRaw("JOIN " + data[0] + " " + Options.ChannelPasswords[server.Network.ToLower() + '¦' + data[0]], data[1]);
                    else
                        mainForm.ServerControl.SendRaw("JOIN " + data[0], data[1]);

                    break;
                }
                // Server-wide branch: every channel window whose server key equals window,
                // ignoring case, is rejoined the same way.
                if (data.Length > 1 && Tools.IsChan(server.ChannelPrefix, data[0]) && String.Compare(data[1], window, true) == 0)
                {
                    if (fw.IsActive)
                    {
                        mainForm.ServerControl.SendRaw("PART " + data[0] + " :" + message, data[1]);
                        fw.IsActive = false;
                    }

                    if (Options.ChannelPasswords.ContainsKey(server.Network.ToLower() + '¦' + data[0].ToLower()))
                        mainForm.ServerControl.SendRaw("JOIN " + data[0] + " " + Options.ChannelPasswords[server.Network.ToLower() + '¦' + data[0]], data[1]);
                    else
                        mainForm.ServerControl.SendRaw("JOIN " + data[0], data[1]);
                }
            }
        }

        /// <summary>
        /// Resolves host on a background thread, so the blocking lookup does not hold up the UI,
        /// and reports the host name and first address on mainForm's thread; a failure of any kind
        /// prints a could-not-resolve message. IsBackground lets the process exit while a lookup is
        /// still running.
        /// </summary>
        public void DnsLookup(string window, string host)
        {
            new Thread(delegate()
                           {
                               try
                               {
                                   IPHostEntry hostEntry = Dns.GetHostEntry(host);
                                   // Invoke runs the insert on the thread that owns mainForm and
                                   // waits for it to finish.
                                   mainForm.Invoke(
                                       new MethodInvoker(
                                           () => mainForm.Messages.Insert(null,
                                                                          String.Format(Language.ResolvedTo12,
                                                                                        '\u0002' + host + '\u0002',
                                                                                        '\u0002' +
                                                                                        hostEntry.HostName.Trim() +
                                                                                        '\u0002',
                                                                                        hostEntry.AddressList[0]),
                                                                          window, Messages.MessageType.Error, false,
                                                                          -1, DateTime.Now)));
                               }
                               catch
                               {
                                   mainForm.Invoke(
                                       new MethodInvoker(
                                           () => mainForm.Messages.Insert(null,
                                                                          String.Format(Language.ErrorCouldntResolve0,
                                                                                        '\u0002' + host + '\u0002'),
                                                                          window, Messages.MessageType.Error, false, -1,
                                                                          DateTime.Now)));
                               }
                           }) { IsBackground = true, Name = "Dns Resolve" }.Start();
        }

        /// <summary>
        /// Standard dispose pattern: releases the timer, then tells the runtime that the finalizer
        /// need not run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only explicit disposal releases the timer; disabling and stopping it first means no
        /// further tick reaches CycleTimer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;

            if (cycleChans != null)
            {
                cycleChans.Enabled = false;
                cycleChans.Stop();
            }

            if (cycleChans != null)
                cycleChans.Dispose();
        }

        /// <summary>
        /// Fetches a search result page on a background thread, pulls result links and titles out
        /// of the HTML with a regex and shows up to num of them, either locally or, with ispublic,
        /// as PRIVMSG lines to channel on the given server. Every UI update and send goes through
        /// mainForm.Invoke.
        /// </summary>
        private void GoogleSearch(string channel, string window, string server, string nick, string searchTerm, bool ispublic, int num)
        {
            new Thread(delegate()
                           {
                               try
                               {
                                   // Uri.EscapeDataString encodes the term for the query string,
                                   // so "a b" becomes "a%20b".
                                   HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://www.google.com/search?hl=en&q=" + Uri.EscapeDataString(searchTerm));

                                   HttpWebResponse response = (HttpWebResponse)req.GetResponse();
                                   // The body is decoded as ASCII, so any non-ASCII byte comes out
                                   // as a question mark.
                                   StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.ASCII);
                                   string content = sr.ReadToEnd();
                                   sr.Close();

                                   int maxResults = num;
                                   int results = 0;

                                   if (!String.IsNullOrEmpty(content))
                                   {
                                       // The whole downloaded page is passed to the debug log
                                       // before parsing.
                                       Tools.SDebug(content);

                                       // Group 1 captures the link target and group 4 the anchor
                                       // text; groups 2 and 3 only belong to the scheme part. The
                                       // anchor must carry class=l for a match.
                                       Regex r = new Regex("<a href\\=[\"]((www\\.|(http|https|ftp|news|file|irc|callto)+\\:\\/\\/)[_.a-zæøå0-9-]+\\.[a-zæøå0-9\\()/_:;@=.+?,##%&~-]*[^.|\\'|\\# |!|\\(|?|,| ;|\\)])[\"] class=l>(.*?)</a>", RegexOptions.IgnoreCase);
                                       // g matches links that start with a numeric IPv4 host
                                       // followed by /search?q; such links are left out together
                                       // with the service links checked below.
                                       Regex g = new Regex(@"^http\:\/\/\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\/search\?q", RegexOptions.IgnoreCase);

                                       // GetGroupNumbers returns 0 to 4 for this pattern, so
                                       // groupNumbers[1] and groupNumbers[4] are groups 1 and 4.
                                       int[] groupNumbers = r.GetGroupNumbers();
                                       for (Match match = r.Match(content); match.Success; match = match.NextMatch())
                                       {
                                           Group url = match.Groups[groupNumbers[1]];
                                           Group title = match.Groups[groupNumbers[4]];

                                           string detectedUrl = url.ToString();
                                           string startTitle = Regex.Replace(title.ToString(), "<.*>", String.Empty); // Remove tags, sometimes google adds boldtext in title.

                                           // A link counts only when it is non-empty, fewer than
                                           // num results have been shown, and it is neither one of
                                           // the listed service URLs nor a match for g.
                                           if (!String.IsNullOrEmpty(detectedUrl) && results < maxResults && !detectedUrl.StartsWith("http://images.google.com/images") && !detectedUrl.StartsWith("http://news.google.com/news") && !detectedUrl.StartsWith("http://www.google.com/products") && !detectedUrl.StartsWith("http://video.google.com/videosearch") && !detectedUrl.StartsWith("http://books.google.com/books") && !detectedUrl.StartsWith("http://translate.google.com/translate?") && !detectedUrl.StartsWith("http://www.google.com/sponsoredlinks") && !g.IsMatch(detectedUrl))
                                           {
                                               results++;

                                               // Invoke waits for the delegate to finish, so each
                                               // closure reads results before the loop can change
                                               // it, and the numbers #1, #2 and so on appear in
                                               // order.
                                               if (!ispublic)
                                                   mainForm.Invoke(new MethodInvoker(() => mainForm.Messages.Insert(null, "Google: #" + results + " - " + detectedUrl + " - " + startTitle, window, Messages.MessageType.Error, false, -1, DateTime.Now)));
                                               else
                                                   mainForm.Invoke(new MethodInvoker(delegate()
                                                                                         {
                                                                                             mainForm.ServerControl.SendRaw("PRIVMSG " + channel + " :Google: #" + results + " - " + detectedUrl + " - " + startTitle, server);
                                                                                             mainForm.Messages.Insert(nick, "Google: #" + results + " - " + detectedUrl + " - " + startTitle, window, Messages.MessageType.Message, false, -1, DateTime.Now);
                                                                                         }));
                                           }
                                       }

                                       // When no link passed the filters, a no-results line is
                                       // shown.
                                       if (results == 0)
                                           mainForm.Invoke(new MethodInvoker(() => mainForm.Messages.Insert(null, "Google: " + Language.NoResults, window, Messages.MessageType.Error, false, -1, DateTime.Now)));
                                   }
                                   else
                                   {
                                       mainForm.Invoke(new MethodInvoker(() => mainForm.Messages.Insert(null, "Google: " + Language.LookupFailed, window, Messages.MessageType.Error, false, -1, DateTime.Now)));
                                   }
                               }
                               catch (Exception exception)
                               {
                                   // Any failure, from the request through the parsing, is logged
                                   // and reported as a failed lookup.
                                   Tools.SDebug("GoogleSearch: " + exception.Message);
                                   mainForm.Invoke(new MethodInvoker(() => mainForm.Messages.Insert(null, "Google: " + Language.LookupFailed, window, Messages.MessageType.Error, false, -1, DateTime.Now)));
                               }
                           }) { IsBackground = true, Name = "Google" }.Start();
        }

        /// <summary>
        /// Fires once per /cycle or /hop: rejoins whatever window key Tag holds, with an empty part
        /// message that is only used for channels still active, then disables the timer so it does
        /// not tick again.
        /// </summary>
        private void CycleTimer(object sender, EventArgs e)
        {
            Cycle(cycleChans.Tag.ToString(), String.Empty);
            cycleChans.Enabled = false;
            cycleChans.Stop();
        }
    }
}
