/*
 * Runs one background loop per server that watches a connection. Once the server is registered,
 * the loop sends PING after a quiet period, flags a ping timeout, retries the preferred nick,
 * sends WHO for away tracking and triggers notify checks. Before registration, it only enforces a
 * 60-second connect limit. The constructor starts the thread at once. The loop ends when Stop
 * clears isRunning, when server.Error is set, or when the connection is neither open nor opening.
 * Failures are reported only by setting server.Error; nothing is thrown.
 */
using ZensaLix.Options;
using ZensaLix.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace ZensaLix.IRC.Core.Threads
{
    internal sealed class PingThread
    {
        private readonly Server server;
        private Thread thread;
        private bool isRunning;
        /// <summary>
        /// Fixed at construction, so registration must finish within 60 seconds of this thread
        /// starting, or the loop sets ConnectError.
        /// </summary>
        private readonly DateTime timeoutCheck = DateTime.UtcNow;
        private DateTime nickcheck = DateTime.UtcNow;
        /// <summary>
        /// Starts two minutes ahead, so the first away sync needs (now - awaycheck) &gt;= 60, which
        /// happens at least three minutes after start.
        /// </summary>
        private DateTime awaycheck = DateTime.UtcNow.AddMinutes(2);

        internal PingThread(Server server)
        {
            this.server = server;
            Start();
        }

        internal void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only clears the flag; the loop sees it at its next condition check, after up to one
        /// LagCheckInt sleep.
        /// </summary>
        internal void Stop()
        {
            IrcCore.WriteLine(server, "PingThread Stop() called");
            isRunning = false;
            thread = null;
        }

        private void Start()
        {
            isRunning = true;

            var now = DateTime.UtcNow;
            // Equal values make PingSent > PongRec false, so no timeout can fire until the first
            // PING goes out.
            server.PingSent = now;
            server.PongRec = now;

            thread = new Thread(RunLoop) { IsBackground = true, Name = "PingThread" };
            thread.Start();
        }

        private void RunLoop()
        {
            while (isRunning && server != null && server.Error == ServerError.None && (server.IsConnected || server.IsConnecting))
            {
                if (server.IsRegistered)
                {
                    var now = DateTime.UtcNow;
                    // Truncated to whole seconds; for example, 59.9 seconds gives 59.
                    int pingSecs = (int)(now - server.PingSent).TotalSeconds;
                    int pongSecs = (int)(now - server.PongRec).TotalSeconds;

                    // PingSent moves forward each time a PING goes out below, so this fires only
                    // when PingTime seconds pass after a PING with no reply received since.
                    if (server.PingSent > server.PongRec && pingSecs >= server.PingTime)
                    {
                        Tools.SDebug("No response from server (" + pingSecs + " - " + pongSecs + " - " + now + ")");
                        server.Error = ServerError.PingTimeout;
                        break;
                    }
                    
                    // Fires once the last PONG is older than NoPingSecs. For example, with
                    // NoPingSecs at 90, a PONG 91 seconds ago and no PING pending, a PING goes out
                    // and PingSent moves past PongRec.
                    if (pongSecs > ServerOptions.NoPingSecs && server.PingSent <= server.PongRec)
                    {
                        // No new PING goes out while one is still awaiting a reply; otherwise
                        // a PING would go out on every pass.
                        server.HasSentPing = true;
                        server.PingSent = now;
                        server.SendForcedRaw("PING :" + server.HostFromServ);
                    }

                    if ((now - nickcheck).TotalSeconds >= 10)
                    {
                        nickcheck = now;
                        // Checked every 10 seconds; the nick request repeats each time while
                        // RegainNick is on and Strings.Compare judges the current nick different
                        // from PrefNick.
                        if (server.RegainNick &&
                            !string.IsNullOrEmpty(server.PrefNick) &&
                            !Strings.Compare(server.Nick, server.PrefNick, false))
                        {
                            server.RegainNickSent = true;
                            server.SendRaw("NICK " + server.PrefNick, false, true);
                        }
                    }

                    if (server.TrackAwayStatus && (now - awaycheck).TotalSeconds >= 60 && server.WhoEnabled)
                    {
                        awaycheck = DateTime.UtcNow;
                        var sendchannels = new List<Channel.Channel>();
                        foreach (var channel in server.Channels.Values)
                        {
                            // Only channels with fewer users than TrackAwayMax, and not marked
                            // SyncChannel, are candidates.
                            if (channel.Users.Count < IrcCore.TrackAwayMax && !channel.SyncChannel)
                                sendchannels.Add(channel);
                        }

                        // Oldest LastSync first, so the same small channel is not always polled
                        // ahead of the others.
                        sendchannels.Sort((p1, p2) => p1.LastSync.CompareTo(p2.LastSync));

                        // Without away-notify, every candidate's AwaySyncing flag is cleared so it
                        // can be polled again. With away-notify, flags set earlier are left as
                        // they are, and those channels are skipped below.
                        if (!server.HasAwayNotify)
                        {
                            foreach (var channel in sendchannels)
                                channel.AwaySyncing = false;
                        }
                        // Each round sends WHO to the first eligible channel only, because of the
                        // break. Rounds stop after three, or once the polled user counts reach
                        // TrackAwayMax. For example, with TrackAwayMax at 500 and channels of 300
                        // and 250 users, round one polls the 300 one, round two polls the 250 one
                        // (550 in total), and the loop ends.
                        for (int syncs = 0, users = 0; users < IrcCore.TrackAwayMax && syncs < 3; syncs++)
                        {
                            foreach (var channel in sendchannels)
                            {
                                if (channel.Users.Count < IrcCore.TrackAwayMax && !channel.SyncWho && !channel.AwaySyncing)
                                {
                                    users += channel.Users.Count;
                                    channel.AwaySyncing = true;
                                    channel.SyncWho = true;
                                    server.WhoSent = true;
                                    if (server.UseWhox)
                                        server.SendRaw("WHO " + channel.Name + " %acdfhlnrstu,995", false, true);
                                    else
                                        server.SendRaw("WHO " + channel.Name, false, true);
                                    break;
                                }
                            }
                        }
                    }

                    if (Notify.Enable && server.SentCommands && !server.UseWatch && !server.UseMonitor
                        && server.UseIson && Notify.NotifyList.Count > 0)
                    {
                        // Invoke runs Notify.Start on the main form's UI thread and blocks this
                        // loop until it returns.
                        if ((now - server.NotifyCheck).TotalSeconds >= 60)
                            Options.Options.MainForm.Invoke(new MethodInvoker(() => Notify.Start(server, false, true)));
                    }
                }
                else if (server.IsConnecting || server.IsConnected)
                {
                    if ((DateTime.UtcNow - timeoutCheck).TotalSeconds >= 60)
                        server.Error = ServerError.ConnectError;
                }
                // The interval between passes, and so the granularity of every check above.
                Thread.Sleep(server.LagCheckInt);
            }
        }

        /// <summary>
        /// Called with false, it only logs.
        /// </summary>
        private void Dispose(bool disposing)
        {
            IrcCore.WriteLine(server, "PingThread Dispose() called");

            if (!disposing)
                return;

            Stop();
        }
    }
}
