using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ZensaLix.GUI;
using AdiIRCAPI;
using Thread = System.Threading.Thread;


namespace ZensaLix
{
    public class InputControl
    {
        private readonly MainForm mainForm;

        public InputControl(MainForm mainForm)
        {
            this.mainForm = mainForm;
        }

        /// <summary>
        /// Gets the clients external IP address and hostname.
        /// </summary>
        public void GetHostIp(string host, string server)
        {
            if (!mainForm.ServerControl.Servers.ContainsKey(server))
                return;

            var tserv = mainForm.ServerControl.Servers[server];

            if (tserv == null || tserv.ExipFetched)
                return;

            var realhost = string.Empty;
            var realip = string.Empty;
            var error = false;
            var ipThread = new Thread(() =>
                                          {
                                              try
                                              {
                                                  const string ipregex =
                                                      @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b";

                                                  realip = Regex.IsMatch(host, ipregex)
                                                                ? host
                                                                : Dns.GetHostEntry(host).AddressList[0].ToString();
                                                  realhost = Dns.GetHostEntry(realip).HostName;
                                              }
                                              catch (ArgumentNullException exc)
                                              {
                                                  Tools.SDebug("GetHostIP failed :" + exc.Message);
                                                  error = true;
                                              }
                                              catch (ArgumentOutOfRangeException exc)
                                              {
                                                  Tools.SDebug("GetHostIP failed :" + exc.Message);
                                                  error = true;
                                              }
                                              catch (SocketException exc)
                                              {
                                                  Tools.SDebug("GetHostIP failed :" + exc.Message);
                                                  error = true;
                                              }
                                              catch (ArgumentException exc)
                                              {
                                                  Tools.SDebug("GetHostIP failed :" + exc.Message);
                                                  error = true;
                                              }

                                              if (error)
                                                  return;

                                              tserv.ExipFetched = true;
                                              tserv.ExternalIp = realip;

                                              mainForm.Invoke(new MethodInvoker(() =>
                                                                                    {
                                                                                        mainForm.Messages.Insert(null,
                                                                                                                 string.Format(
                                                                                                                     Language.GotExternalHost01
                                                                                                                     , realip, realhost)
                                                                                                                 , server,
                                                                                                                 5, false, -1,
                                                                                                                 DateTime.Now);
                                                                                    }));
                                          })
            {
                IsBackground = true,
                Name = "GetHostIP"
            };
            ipThread.Start();
        }

        public string GetOutputWin(int tabCheck, string server)
        {
            if (Options.TabCheck.ContainsKey(tabCheck) && Options.TabCheck[tabCheck])
            {
                var ctab = mainForm.WindowControl.SelectedWindow.Split('¦');
                if (ctab.Length == 2 && string.Compare(ctab[1], server) == 0)
                    return mainForm.WindowControl.SelectedWindow;
            }
            return server;
        }

        internal void ParseInput(object sender, ReadLineEventArgs e)
        {
            var myserv = (Server) sender;
            if (myserv == null || MainForm.Isclosing || e == null ||
                string.IsNullOrEmpty(e.Line))
                return;

            mainForm.Invoke(new MethodInvoker(() =>
                                                  {
                                                      try
                                                      {
                                                          var date = DateTime.Now;
                                                          var currText = e.Line;
                                                          var currServ = myserv.Window;
                                                          var nickname = myserv.Nick;

                                                          var plugIRCdata = EatData.EatNone;
                                                          var param = string.Empty;
                                                          var command = string.Empty;
                                                          var ignore = string.Empty;
                                                          var ident = string.Empty;
                                                          var host = string.Empty;
                                                          var to = string.Empty;
                                                          var output = string.Empty;
                                                          var message = string.Empty;
                                                          User user = null;
                                                          User user2 = null;
                                                          ChannelControl targchan = null;

                                                          if (MainForm.PluginHost != null)
                                                          {
                                                              try
                                                              {
                                                                  plugIRCdata = MainForm.PluginHost.GetData(myserv,
                                                                                                            e.Line);
                                                              }
                                                              catch (Exception exc)
                                                              {
                                                                  RtlAwareMessageBox.Show(
                                                                      string.Format(Language.Plugin0CausedAnError1,
                                                                                    exc.Source,
                                                                                    exc.GetBaseException()),
                                                                      Language.Error, MessageBoxButtons.OK,
                                                                      MessageBoxIcon.Error);
                                                              }
                                                          }

                                                          if (plugIRCdata == EatData.EatAll)
                                                              return;

                                                          if (mainForm.RawLog != null)
                                                          {
                                                              mainForm.RawLog.AddLine(currServ, e.Line, false);
                                                          }

                                                          var lex = e.Line.Split(' ');
                                                          if (lex.Length > 0)
                                                          {
                                                              command = lex[0];
                                                              var nickname_regex = new Regex(@"\:(?<nick>.*)!(?<ident>.*)@(?<host>.*)");
                                                              var nickmatch = nickname_regex.Match(command);
                                                              if (nickmatch.Captures.Count > 0)
                                                              {
                                                                  ignore = nickmatch.Groups[1].Captures[0].Value;
                                                                  ident = nickmatch.Groups[2].Captures[0].Value;
                                                                  host = nickmatch.Groups[3].Captures[0].Value;
                                                              }
                                                          }
                                                          if (lex.Length > 1)
                                                          {
                                                              param = lex[1];
                                                          }

                                                          if (lex.Length > 2)
                                                          {
                                                              to = lex[2].StartsWith(":") ? lex[2].Substring(1) : lex[2];
                                                              output = to.ToLower() + '¦' + currServ;
                                                          }

                                                          #region BNC Playback

                                                          var isZncReplay = false;

                                                          if (string.Compare(ignore, "*savebuff", true) == 0 &&
                                                              lex[1] == "PRIVMSG")
                                                          {
                                                              isZncReplay = true;
                                                              var ltime = Tools.ConvertToLong(lex[3].Replace(":", string.Empty),
                                                                                              mainForm.Tools.
                                                                                                   DateToUnixTime(
                                                                                                       DateTime.Now));
                                                              date = mainForm.Tools.UnixTimeToDate(ltime);
                                                              var sNewText = new StringBuilder();
                                                              sNewText.Append(':');

                                                              for (var i = 4; i < lex.Length; i++)
                                                              {
                                                                  sNewText.Append(lex[i]);
                                                                  sNewText.Append(' ');
                                                              }
                                                              sNewText.Append(':');
                                                              sNewText.Append(lex[2]);

                                                              currText = sNewText.ToString();
                                                              lex = currText.Split(' ');
                                                          }

                                                          if (string.Compare(ignore, "***", true) == 0)
                                                          {
                                                              var findWindow = mainForm.WindowControl.GetFormWindow(output);
                                                              if (findWindow != null)
                                                              {
                                                                  findWindow.ZncPlayback = !findWindow.ZncPlayback;
                                                              }
                                                          }

                                                          #endregion

                                                          var foundmes = false;
                                                          var smessage = new StringBuilder();

                                                          for (var i = 1; i < lex.Length; i++)
                                                          {
                                                              if (!foundmes && lex[i].StartsWith(":"))
                                                              {
                                                                  foundmes = true;
                                                                  smessage.Append(lex[i].Substring(1));
                                                                  if (i < lex.Length - 1)
                                                                      smessage.Append(' ');
                                                              }
                                                              else if (foundmes)
                                                              {
                                                                  smessage.Append(lex[i]);
                                                                  if (i < lex.Length - 1)
                                                                      smessage.Append(' ');
                                                              }
                                                          }

                                                          message = smessage.ToString();

                                                          if (!command.StartsWith(":"))
                                                          {
                                                              return;
                                                          }

                                                          switch (param)
                                                          {
                                                              case "PING":
                                                                  break;

                                                              case "PONG":
                                                                  break;

                                                              case "NOTICE":
                                                                  if (MainForm.PluginHost != null)
                                                                  {
                                                                      if (Tools.IsChan(myserv.ChannelPrefix, to.ToLower()))
                                                                      {
                                                                          targchan = myserv.Channels[to.ToLower()];
                                                                          if (targchan != null)
                                                                          {
                                                                              user = targchan.Users.ContainsKey(ignore.ToLower())
                                                                                         ? targchan.Users[ignore.ToLower()]
                                                                                         : new User(ignore, targchan.Prefix,
                                                                                                    targchan);
                                                                          }
                                                                          try
                                                                          {
                                                                              plugIRCdata =
                                                                                  MainForm.PluginHost.SendChannelNotice(myserv,
                                                                                                                        targchan,
                                                                                                                        user,
                                                                                                                        message);
                                                                          }
                                                                          catch (Exception exc)
                                                                          {
                                                                              RtlAwareMessageBox.Show(
                                                                                  string.Format(
                                                                                      Language.Plugin0CausedAnError1,
                                                                                      exc.Source,
                                                                                      exc.GetBaseException()),
                                                                                  Language.Error, MessageBoxButtons.OK,
                                                                                  MessageBoxIcon.Error);
                                                                          }
                                                                      }
                                                                      else if (string.Compare(to, nickname, true) == 0)
                                                                      {
                                                                          try
                                                                          {
                                                                              plugIRCdata =
                                                                                  MainForm.PluginHost.SendUserNotice(
                                                                                      myserv,
                                                                                      myserv.FindUser(nickname),
                                                                                      message);
                                                                          }
                                                                          catch (Exception exc)
                                                                          {
                                                                              RtlAwareMessageBox.Show(
                                                                                  string.Format(
                                                                                      Language.Plugin0CausedAnError1,
                                                                                      exc.Source,
                                                                                      exc.GetBaseException()),
                                                                                  Language.Error, MessageBoxButtons.OK,
                                                                                  MessageBoxIcon.Error);
                                                                          }
                                                                      }
                                                                      else
                                                                      {
                                                                          try
                                                                          {
                                                                              plugIRCdata =
                                                                                  MainForm.PluginHost.SendServerNotice(
                                                                                      myserv, message);
                                                                          }
                                                                          catch (Exception exc)
                                                                          {
                                                                              RtlAwareMessageBox.Show(
                                                                                  string.Format(
                                                                                      Language.Plugin0CausedAnError1,
                                                                                      exc.Source,
                                                                                      exc.GetBaseException()),
                                                                                  Language.Error, MessageBoxButtons.OK,
                                                                                  MessageBoxIcon.Error);
                                                                          }
                                                                      }
                                                                  }

                                                                  if (plugIRCdata == EatData.EatAll)
                                                                      return;

                                                                  if (CheckIgnore(command))
                                                                      return;

                                                                  var ctab = false;
                                                                  var tab =
                                                                      string.Format("{0}{1}{2}{3}", '\u0002',
                                                                                    ignore.ToLower(), '¦', currServ);

                                                                  if (mainForm.WindowControl.CheckWindow(tab))
                                                                  {
                                                                      output = tab;
                                                                      ctab = true;
                                                                  }
                                                                  else
                                                                  {
                                                                      output = GetOutputWin(5, currServ);
                                                                  }

                                                                  var ctcp_regex = new Regex(string.Format("{0}(?<ctcp>.*){1}", '\u0001', '\u0001'), RegexOptions.IgnoreCase);

                                                                  var ctcp_rmatch = ctcp_regex.Match(message);

                                                                  if (string.Compare(lex[2], nickname, true) == 0 &&
                                                                      ctcp_rmatch.Success)
                                                                  {
                                                                      var ctcp = ctcp_rmatch.Groups["ctcp"].Value;

                                                                      var ctcps = ctcp.Split(' ');

                                                                      if (ctcps.Length > 1 && ctcps[0] == "PING")
                                                                      {
                                                                          var ltime = Tools.ToDouble(ctcps[1], 0);
                                                                          if (ltime > 0)
                                                                          {
                                                                              var pdt = mainForm.Tools.UnixTimeToDate(ltime);
                                                                              var ldt = (DateTime.Now - pdt);
                                                                              ctcp = string.Format("PING {0} ms", ldt.Milliseconds);
                                                                          }
                                                                      }

                                                                      if (plugIRCdata == EatData.EatText)
                                                                          return;

                                                                      mainForm.Messages.Insert(ignore,
                                                                                               string.Format(
                                                                                                   Language.CTCPReply0From1,
                                                                                                   '\u0002' + ctcp +
                                                                                                   '\u0002',
                                                                                                   '\u0002' + ignore +
                                                                                                   '\u0002'), output,
                                                                                               3, ctab,
                                                                                               -1, date);
                                                                      return;
                                                                  }
                                                                  if (plugIRCdata == EatData.EatText)
                                                                      return;

                                                                  if (ignore.Length > 0)
                                                                      mainForm.Messages.Insert(ignore, message,
                                                                                               GetOutputWin(4, currServ),
                                                                                               4, ctab, -1, date);
                                                                  else
                                                                      mainForm.Messages.Insert(ignore, message,
                                                                                               currServ, 4, false, -1,
                                                                                               date);
                                                                  break;

                                                              case "PART":
                                                                  if (myserv.Channels.ContainsKey(to.ToLower()))
                                                                  {
                                                                      targchan = myserv.Channels[to.ToLower()];
                                                                  }
                                                                  else
                                                                  {
                                                                      targchan = new ChannelControl(mainForm,
                                                                                                    to.ToLower(),
                                                                                                    myserv.Window,
                                                                                                    to,
                                                                                                    myserv.UserPrefix,
                                                                                                    string.Empty);
                                                                  }

                                                                  if (targchan != null)
                                                                  {
                                                                      if (targchan.Users.ContainsKey(ignore.ToLower()))
                                                                      {
                                                                          user = targchan.Users[ignore.ToLower()];
                                                                      }
                                                                      else
                                                                      {
                                                                          Tools.SDebug(string.Format(
                                                                              "PART - user missing {0} / {1}", to,
                                                                              ignore));
                                                                      }
                                                                  }

                                                                  message = message.Length > 0
                                                                                ? string.Format(" ({0}{1}{2})", '\u0002',
                                                                                                message, '\u0002')
                                                                                : string.Empty;

                                                                  if (string.Compare(ignore, nickname, true) == 0)
                                                                  {
                                                                      if (MainForm.PluginHost != null)
                                                                      {
                                                                          try
                                                                          {
                                                                              plugIRCdata =
                                                                                  MainForm.PluginHost.SendUserPart(myserv,
                                                                                                                   targchan,
                                                                                                                   message);
                                                                          }
                                                                          catch (Exception exc)
                                                                          {
                                                                              RtlAwareMessageBox.Show(
                                                                                  string.Format(
                                                                                      Language.Plugin0CausedAnError1,
                                                                                      exc.Source,
                                                                                      exc.GetBaseException()),
                                                                                  Language.Error, MessageBoxButtons.OK,
                                                                                  MessageBoxIcon.Error);
                                                                          }
                                                                      }
                                                                      if (plugIRCdata == EatData.EatAll && !isZncReplay)
                                                                          return;

                                                                      if (!isZncReplay && mainForm.WindowControl.CheckWindow(output) && mainForm.WindowControl.IsActive(output))
                                                                      {
                                                                          mainForm.WindowControl.ToggleActive(output);
                                                                          mainForm.WindowControl.RemoveWindow(output);
                                                                      }

                                                                      if (plugIRCdata != EatData.EatText || isZncReplay)
                                                                      {
                                                                          mainForm.Messages.Insert(null,
                                                                                                   string.Format(
                                                                                                       Language.
                                                                                                           PartedFrom01,
                                                                                                       string.Format(
                                                                                                           "{0}{1}{2}",
                                                                                                           '\u0002', to,
                                                                                                           '\u0002'),
                                                                                                       message),
                                                                                                   currServ, 0, false, -1,
                                                                                                   date);
                                                                      }
                                                                      if (myserv.Channels.ContainsKey(to.ToLower()))
                                                                      {
                                                                          if (targchan != null)
                                                                          {
                                                                              targchan.ClearUsers();
                                                                              targchan.Topic = string.Empty;
                                                                          }

                                                                          mainForm.Sidebar.ClearUsers(output);
                                                                          myserv.Channels.Remove(to.ToLower());
                                                                      }
                                                                  }
                                                                  else
                                                                  {
                                                                      if (MainForm.PluginHost != null)
                                                                      {
                                                                          try
                                                                          {
                                                                              plugIRCdata =
                                                                                  MainForm.PluginHost.SendPart(myserv,
                                                                                                               targchan, user,
                                                                                                               message);
                                                                          }
                                                                          catch (Exception exc)
                                                                          {
                                                                              RtlAwareMessageBox.Show(
                                                                                  string.Format(
                                                                                      Language.Plugin0CausedAnError1,
                                                                                      exc.Source,
                                                                                      exc.GetBaseException()),
                                                                                  Language.Error, MessageBoxButtons.OK,
                                                                                  MessageBoxIcon.Error);
                                                                          }
                                                                      }
                                                                      if (plugIRCdata == EatData.EatAll && !isZncReplay)
                                                                          return;

                                                                      if (!isZncReplay)
                                                                      {
                                                                          var chan = mainForm.GetChannel(output);
                                                                          if (chan != null)
                                                                              chan.RemoveUser(ignore);
                                                                      }

                                                                      if (plugIRCdata == EatData.EatText && !isZncReplay)
                                                                          return;

                                                                      mainForm.Messages.Insert(null,
                                                                                               string.Format(
                                                                                                   Language.Parts23,
                                                                                                   string.Format(
                                                                                                       "{0}{1}{2}",
                                                                                                       '\u0002', ignore,
                                                                                                       '\u0002'),
                                                                                                   ident + '@' + host,
                                                                                                   string.Format(
                                                                                                       "{0}{1}{2}",
                                                                                                       '\u0002', to,
                                                                                                       '\u0002'),
                                                                                                   message),
                                                                                               output,
                                                                                               0, false,
                                                                                               27, date);
                                                                  }
                                                                  break;

                                                              case "PRIVMSG":
                                                                  if (MainForm.PluginHost != null)
                                                                  {
                                                                      if (Tools.IsChan(myserv.ChannelPrefix, to))
                                                                      {
                                                                          if (myserv.Channels.ContainsKey(to.ToLower()))
                                                                          {
                                                                              targchan = myserv.Channels[to.ToLower()];
                                                                          }
                                                                          if (targchan != null)
                                                                          {
                                                                              user = targchan.Users.ContainsKey(ignore.ToLower())
                                                                                         ? targchan.Users[ignore.ToLower()]
                                                                                         : new User(ignore, targchan.Prefix,
                                                                                                    targchan);
                                                                          }
                                                                          try
                                                                          {
                                                                              plugIRCdata =
                                                                                  MainForm.PluginHost.SendMessage(myserv,
                                                                                                                  targchan,
                                                                                                                  user,
                                                                                                                  message);
                                                                          }
                                                                          catch (Exception exc)
                                                                          {
                                                                              RtlAwareMessageBox.Show(
                                                                                  string.Format(
                                                                                      Language.Plugin0CausedAnError1,
                                                                                      exc.Source,
                                                                                      exc.GetBaseException()),
                                                                                  Language.Error, MessageBoxButtons.OK,
                                                                                  MessageBoxIcon.Error);
                                                                          }
                                                                      }
                                                                      else if (string.Compare(to, myserv.Nick, true) == 0)
                                                                      {
                                                                          try
                                                                          {
                                                                              plugIRCdata =
                                                                                  MainForm.PluginHost.SendPrivMessage(
                                                                                      myserv, myserv.FindUser(ignore),
                                                                                      message);
                                                                          }
                                                                          catch (Exception exc)
                                                                          {
                                                                              RtlAwareMessageBox.Show(
                                                                                  string.Format(
                                                                                      Language.Plugin0CausedAnError1,
                                                                                      exc.Source,
                                                                                      exc.GetBaseException()),
                                                                                  Language.Error, MessageBoxButtons.OK,
                                                                                  MessageBoxIcon.Error);
                                                                          }
                                                                      }
                                                                  }

                                                                  if (plugIRCdata == EatData.EatAll)
                                                                      return;

                                                                  if (CheckIgnore(command))
                                                                      return;

                                                                  var ctcpr_regex = new Regex(string.Format("{0}(?<ctcp>.*){1}", '\u0001', '\u0001'), RegexOptions.IgnoreCase);
                                                                  var ctcpr_rmatch = ctcpr_regex.Match(message);
                                                                  if (ctcpr_rmatch.Success)
                                                                  {
                                                                      var ctcp = ctcpr_rmatch.Groups["ctcp"].Value;
                                                                      var ctcps = ctcp.Split(' ');
                                                                      if (ctcps.Length <= 0)
                                                                          return;
                                                                      switch (ctcps[0].ToLower())
                                                                      {
                                                                          case "version":
                                                                              mainForm.Messages.Insert(ignore,
                                                                                                       string.Format(
                                                                                                           Language.CTCPVERSIONFrom0,
                                                                                                           string.Format(
                                                                                                               "{0}{1}{2}",
                                                                                                               '\u0002',
                                                                                                               ignore,
                                                                                                               '\u0002')),
                                                                                                       GetOutputWin(5,
                                                                                                                    currServ),
                                                                                                       3, false, -1,
                                                                                                       date);
                                                                              if (Options.DisableCtcp)
                                                                                  return;

                                                                              mainForm.ServerControl.SendRaw(
                                                                                  string.Format(
                                                                                      "NOTICE {0} :{1}VERSION AdiIRC v{2}{3}",
                                                                                      ignore, '\u0001', "1.8.7",
                                                                                      '\u0001'), currServ);
                                                                              break;

                                                                          case "time":
                                                                              if (plugIRCdata != EatData.EatText)
                                                                                  mainForm.Messages.Insert(ignore,
                                                                                      string.Format(
                                                                                          Language.CTCPTIMEFrom0,
                                                                                          string.Format(
                                                                                              "{0}{1}{2}", '\u0002',
                                                                                              ignore, '\u0002')),
                                                                                      GetOutputWin(5, currServ),
                                                                                      3, false, -1, date);
                                                                              if (Options.DisableCtcp)
                                                                                  return;

                                                                              mainForm.ServerControl.SendRaw(
                                                                                  string.Format(
                                                                                      "NOTICE {0} :{1}TIME {2}{3}",
                                                                                      ignore, '\u0001',
                                                                                      Tools.FixTime(
                                                                                          "%ddd %mmm %dd %hh:%ii:%ss %yy",
                                                                                          DateTime.Now), '\u0001'),
                                                                                  currServ);
                                                                              break;

                                                                          case "ping":
                                                                              message = ctcps.Length > 1
                                                                                            ? string.Format(" {0}", ctcps[1])
                                                                                            : string.Empty;

                                                                              if (plugIRCdata != EatData.EatText)
                                                                                  mainForm.Messages.Insert(ignore,
                                                                                      string.Format(
                                                                                          Language.CTCPPINGFrom0,
                                                                                          string.Format(
                                                                                              "{0}{1}{2}", '\u0002',
                                                                                              ignore, '\u0002')),
                                                                                      GetOutputWin(5, currServ),
                                                                                      3, false, -1, date);
                                                                              if (Options.DisableCtcp)
                                                                                  return;

                                                                              mainForm.ServerControl.SendRaw(
                                                                                  string.Format(
                                                                                      "NOTICE {0} :{1}PING{2}{3}",
                                                                                      ignore, '\u0001',
                                                                                      message, '\u0001'), currServ);
                                                                              break;

                                                                          case "dcc":
                                                                              if (ctcps.Length < 5 ||
                                                                                  string.Compare(ctcps[1], "send", true) !=
                                                                                  0)
                                                                              {
                                                                                  Tools.SDebug(string.Format("Parse dcc: {0}", currText));
                                                                                  MessageBox.Show(string.Format("Possibly malformed DCC request, please take a screenshot and report this at http://dev.ircclient.example{0}{1}", Environment.NewLine, currText));
                                                                                  break;
                                                                              }
                                                                              var port = Tools.ToInt(ctcps[4], 0);
                                                                              long size = ctcps.Length > 5 ? Tools.ToInt(ctcps[5], 0) : 0;
                                                                              var dccFileName = GetDccFileName(ctcps[2]);

                                                                              if (plugIRCdata != EatData.EatText)
                                                                                  mainForm.Messages.Insert(null,
                                                                                      string.Format(
                                                                                          Language.DCCSENDFrom012,
                                                                                          string.Format(
                                                                                              "{0}{1}{2}", '\u0002',
                                                                                              ignore, '\u0002'),
                                                                                          ctcps[2],
                                                                                          Tools.BytesToReadable(size, false, true)),
                                                                                      GetOutputWin(5, currServ), 3, false, -1,
                                                                                      date);
                                                                              if (Options.AutoStartDcc)
                                                                              {
                                                                                  if (Options.DccHosts.Count > 0 &&
                                                                                      !CheckDcChosts(lex[0]))
                                                                                  {
                                                                                      var d =
                                                                                          new DccPopup(
                                                                                              mainForm,
                                                                                              dccFileName, size, ignore,
                                                                                              ctcps[3], port, currServ,
                                                                                              true);
                                                                                      d.ShowDialog();
                                                                                  }
                                                                                  else
                                                                                  {
                                                                                      mainForm.OpenDcc(this, EventArgs.Empty);
                                                                                      mainForm.Dcc.Recive(ignore, ctcps[3],
                                                                                                          port, size,
                                                                                                          Options.DccPath +
                                                                                                          Path.DirectorySeparatorChar + dccFileName,
                                                                                                          ctcps[2],
                                                                                                          currServ);
                                                                                  }
                                                                              }
                                                                              else
                                                                              {
                                                                                  var d = new DccPopup(mainForm,
                                                                                                       dccFileName,
                                                                                                       size,
                                                                                                       ignore,
                                                                                                       ctcps[3],
                                                                                                       port,
                                                                                                       currServ, false);
                                                                                  d.ShowDialog();
                                                                              }
                                                                              break;

                                                                          case "action":
                                                                              if (Tools.IsChan(myserv.ChannelPrefix, to))
                                                                              {
                                                                                  message =
                                                                                      Regex.Replace(
                                                                                          message,
                                                                                          '\u0001' + "ACTION ",
                                                                                          string.Empty);
                                                                                  message = Regex.Replace(message, '\u0001'.ToString(),
                                                                                                          string.Empty);
                                                                                  var finWindowC = mainForm.WindowControl.GetFormWindow(output);

                                                                                  if (finWindowC != null && finWindowC.ZncPlayback)
                                                                                  {
                                                                                      FormatZncMessage(message, date, out message, out date);
                                                                                  }

                                                                                  if (plugIRCdata == EatData.EatText)
                                                                                      return;

                                                                                  mainForm.Messages.Insert(ignore, message,
                                                                                                           output,
                                                                                                           2, false, -1,
                                                                                                           date);
                                                                              }
                                                                              else
                                                                              {
                                                                                  var fulluser = string.Format("{0}@{1}",
                                                                                                               ident,
                                                                                                               host);
                                                                                  output = '\u0002' + ignore.ToLower() + '¦' + currServ;
                                                                                  var topic =
                                                                                      Options.PrivString.Replace(
                                                                                          "$version",
                                                                                          "1.8.7");
                                                                                  topic = topic.Replace("$nick",
                                                                                                        ignore);
                                                                                  topic = topic.Replace("$ident",
                                                                                                        ident);
                                                                                  topic = topic.Replace("$host", host);
                                                                                  topic = topic.Replace("$network",
                                                                                                        myserv.
                                                                                                            Network);
                                                                                  topic = topic.Replace("$mynick",
                                                                                                        myserv.Nick);
                                                                                  topic = topic.Replace("$myident",
                                                                                                        myserv.Ident);
                                                                                  topic = topic.Replace("$myhost",
                                                                                                        myserv.
                                                                                                            HostFromServ);

                                                                                  var insertHere = false;

                                                                                  if (!mainForm.WindowControl.
                                                                                           CheckWindow(output))
                                                                                  {
                                                                                      if (Options.OpenWindowOnPriv)
                                                                                      {
                                                                                          insertHere = true;
                                                                                          if (Options.WhoisOnPrivMessage)
                                                                                          {
                                                                                              if (Options.LastWhois.
                                                                                                     ContainsKey(
                                                                                                         ignore.
                                                                                                             ToLower()))
                                                                                              {
                                                                                                  var dt =
                                                                                                      Options.LastWhois[
                                                                                                          ignore.
                                                                                                              ToLower()];
                                                                                                  if (dt.AddMinutes(10) <
                                                                                                      DateTime.Now)
                                                                                                  {
                                                                                                      mainForm.
                                                                                                          ServerControl.
                                                                                                          SendRaw(
                                                                                                              string.
                                                                                                                  Format(
                                                                                                                      "WHOIS {0}",
                                                                                                                      ignore
                                                                                                                      ),
                                                                                                              currServ);
                                                                                                  }
                                                                                              }
                                                                                              else
                                                                                              {
                                                                                                  Options.LastWhois.Add(
                                                                                                      ignore.ToLower(),
                                                                                                      date);
                                                                                                  mainForm.ServerControl.
                                                                                                           SendRaw(
                                                                                                               string.
                                                                                                                   Format(
                                                                                                                       "WHOIS {0}",
                                                                                                                       ignore
                                                                                                                       ),
                                                                                                               currServ);
                                                                                              }
                                                                                          }
                                                                                          mainForm.WindowControl.AddWindow(
                                                                                              '\u0002' + ignore, currServ,
                                                                                              false);
                                                                                          mainForm.WindowControl.
                                                                                              SetWindowText(
                                                                                                  output,
                                                                                                  topic, false);
                                                                                          if (Options.ShowTopic)
                                                                                          {
                                                                                              var tbox =
                                                                                                  mainForm.WindowControl.
                                                                                                           GetTopicTextBox
                                                                                                           (output);
                                                                                              tbox.Text = fulluser;
                                                                                          }
                                                                                      }
                                                                                  }
                                                                                  else
                                                                                  {
                                                                                      insertHere = true;
                                                                                      if (!Options.ShowTopic)
                                                                                      {
                                                                                          mainForm.WindowControl.
                                                                                              SetWindowText(output,
                                                                                                            topic,
                                                                                                            false);
                                                                                      }
                                                                                      else
                                                                                      {
                                                                                          var tbox =
                                                                                              mainForm.WindowControl.
                                                                                                       GetTopicTextBox(
                                                                                                           output);
                                                                                          if (tbox != null &&
                                                                                              (string.IsNullOrEmpty(
                                                                                                  tbox.Text) ||
                                                                                               string.Compare(tbox.Text,
                                                                                                              fulluser,
                                                                                                              true) !=
                                                                                               0))
                                                                                              tbox.Text = fulluser;
                                                                                      }
                                                                                  }

                                                                                  if (plugIRCdata != EatData.EatText)
                                                                                  {
                                                                                      message =
                                                                                          Regex.Replace(
                                                                                              message,
                                                                                              '\u0001' + "ACTION ",
                                                                                              string.Empty);
                                                                                      message = Regex.Replace(message,
                                                                                          '\u0001'.ToString(),
                                                                                          string.Empty);

                                                                                      if (insertHere)
                                                                                      {
                                                                                          mainForm.Messages.Insert(
                                                                                              ignore, message, output, 2,
                                                                                              true, -1, date);
                                                                                      }
                                                                                      else
                                                                                      {
                                                                                          mainForm.Messages.Insert(
                                                                                              ignore, message,
                                                                                              mainForm.WindowControl.
                                                                                                  SelectedWindow, 4,
                                                                                              false, -1, date);
                                                                                      }
                                                                                  }

                                                                                  if (mainForm.Away.UseAway &&
                                                                                      mainForm.Away.IsAway)
                                                                                      mainForm.Away.CheckSendMessage(
                                                                                          myserv, ignore, true);
                                                                              }
                                                                              break;

                                                                          default:
                                                                              if (plugIRCdata == EatData.EatText)
                                                                                  return;

                                                                              mainForm.Messages.Insert(ignore,
                                                                                  string.Format(
                                                                                      Language.UnknownCTCP0From1,
                                                                                      string.Format(
                                                                                          "{0}{1}{2}", '\u0002',
                                                                                          message.Replace(
                                                                                              '\u0001'.ToString(),
                                                                                              string.Empty),
                                                                                          '\u0002'),
                                                                                      string.Format(
                                                                                          "{0}{1}{2}", '\u0002',
                                                                                          ignore, '\u0002')),
                                                                                  GetOutputWin(5, currServ),
                                                                                  3, false, -1, date);
                                                                              break;
                                                                      }
                                                                  }
                                                                  else
                                                                  {
                                                                      if (plugIRCdata == EatData.EatText)
                                                                          return;

                                                                      if (Tools.IsChan(myserv.ChannelPrefix, to))
                                                                      {
                                                                          var finWindow = mainForm.WindowControl.GetFormWindow(output);

                                                                          if (finWindow != null && finWindow.ZncPlayback)
                                                                          {
                                                                              FormatZncMessage(message, date, out message, out date);
                                                                          }

                                                                          mainForm.Messages.Insert(ignore, message, output,
                                                                                                   1, false, -1, date);
                                                                      }
                                                                      else
                                                                      {
                                                                          var fulluser = string.Format("{0}@{1}", ident,
                                                                                                       host);
                                                                          output = '\u0002' + ignore.ToLower() + '¦' + currServ;
                                                                          var topic =
                                                                              Options.PrivString.Replace("$version",
                                                                                                         "1.8.7");
                                                                          topic = topic.Replace("$nick", ignore);
                                                                          topic = topic.Replace("$ident", ident);
                                                                          topic = topic.Replace("$host", host);
                                                                          topic = topic.Replace("$network",
                                                                                                myserv.Network);
                                                                          topic = topic.Replace("$mynick",
                                                                                                myserv.Nick);
                                                                          topic = topic.Replace("$myident",
                                                                                                myserv.Ident);
                                                                          topic = topic.Replace("$myhost",
                                                                                                myserv.HostFromServ);

                                                                          var insertHere = false;

                                                                          if (!mainForm.WindowControl.CheckWindow(output))
                                                                          {
                                                                              if (Options.OpenWindowOnPriv)
                                                                              {
                                                                                  insertHere = true;
                                                                                  if (Options.WhoisOnPrivMessage)
                                                                                  {
                                                                                      if (Options.LastWhois.ContainsKey(ignore.ToLower()))
                                                                                      {
                                                                                          var dt =
                                                                                              Options.LastWhois[
                                                                                                  ignore.ToLower()];
                                                                                          if (dt.AddMinutes(10) <
                                                                                              DateTime.Now)
                                                                                              mainForm.ServerControl.
                                                                                                       SendRaw(
                                                                                                           string.
                                                                                                               Format(
                                                                                                                   "WHOIS {0}",
                                                                                                                   ignore
                                                                                                                   ),
                                                                                                           currServ);
                                                                                      }
                                                                                      else
                                                                                      {
                                                                                          Options.LastWhois.Add(
                                                                                              ignore.ToLower(), date);
                                                                                          mainForm.ServerControl.
                                                                                                   SendRaw(
                                                                                                       string.Format(
                                                                                                           "WHOIS {0}",
                                                                                                           ignore),
                                                                                                       currServ);
                                                                                      }
                                                                                  }
                                                                                  mainForm.WindowControl.AddWindow(
                                                                                      '\u0002' + ignore, currServ,
                                                                                      false);
                                                                                  mainForm.WindowControl.SetWindowText(
                                                                                      output, topic, false);
                                                                                  if (Options.ShowTopic)
                                                                                  {
                                                                                      var tbox =
                                                                                          mainForm.WindowControl.
                                                                                                   GetTopicTextBox(output);
                                                                                      tbox.Text = fulluser;
                                                                                  }
                                                                              }
                                                                          }
                                                                          else
                                                                          {
                                                                              insertHere = true;
                                                                              if (!Options.ShowTopic)
                                                                              {
                                                                                  mainForm.WindowControl.SetWindowText(
                                                                                      output, topic, false);
                                                                              }
                                                                              else
                                                                              {
                                                                                  var tbox =
                                                                                      mainForm.WindowControl.GetTopicTextBox
                                                                                          (output);
                                                                                  if (tbox != null &&
                                                                                      (string.IsNullOrEmpty(tbox.Text) ||
                                                                                       string.Compare(tbox.Text, fulluser,
                                                                                                      true) != 0))
                                                                                      tbox.Text = fulluser;
                                                                              }
                                                                          }

                                                                          if (plugIRCdata != EatData.EatText)
                                                                          {
                                                                              if (insertHere)
                                                                              {
                                                                                  mainForm.Messages.Insert(ignore,
                                                                                                           message,
                                                                                                           output, 1, true,
                                                                                                           -1, date);
                                                                              }
                                                                              else
                                                                              {
                                                                                  mainForm.Messages.Insert(ignore, message,
                                                                                                           mainForm.WindowControl.
                                                                                                                    SelectedWindow,
                                                                                                           4, false, -1, date);
                                                                              }
                                                                          }

                                                                          if (mainForm.Away.UseAway && mainForm.Away.IsAway)
                                                                              mainForm.Away.CheckSendMessage(myserv, ignore,
                                                                                                             true);
                                                                      }
                                                                  }
                                                                  break;

                                                              case "MODE":
                                                                  message = GetStringFromArray(lex, 3);

                                                                  if (string.Compare(to, nickname, true) == 0)
                                                                  {
                                                                      if (MainForm.PluginHost != null)
                                                                      {
                                                                          try
                                                                          {
                                                                              plugIRCdata =
                                                                                  MainForm.PluginHost.SendUserMode(
                                                                                      myserv, message);
                                                                          }
                                                                          catch (Exception exc)
                                                                          {
                                                                              RtlAwareMessageBox.Show(
                                                                                  string.Format(
                                                                                      Language.Plugin0CausedAnError1,
                                                                                      exc.Source,
                                                                                      exc.GetBaseException()),
                                                                                  Language.Error, MessageBoxButtons.OK,
                                                                                  MessageBoxIcon.Error);
                                                                          }
                                                                      }

                                                                      message = '\u0002' + message + '\u0002';

                                                                      if (plugIRCdata != EatData.EatNone)
                                                                          return;

                                                                      mainForm.Messages.Insert(null,
                                                                                               string.Format(
                                                                                                   Language.YouGotMODE0,
                                                                                                   message.Replace(":",
                                                                                                                   string.Empty)),
                                                                                               currServ,
                                                                                               0, false, 30,
                                                                                               date);
                                                                  }
                                                                  else
                                                                  {
                                                                      if (myserv.Channels.ContainsKey(to.ToLower()))
                                                                      {
                                                                          targchan = myserv.Channels[to.ToLower()];
                                                                      }
                                                                      if (targchan != null)
                                                                      {
                                                                          if (targchan.Users.ContainsKey(ignore.ToLower()))
                                                                          {
                                                                              user2 = targchan.Users[ignore.ToLower()];
                                                                          }
                                                                          if (user2 == null)
                                                                              user2 = new User(ignore, string.Empty,
                                                                                               targchan);
                                                                      }

                                                                      if (MainForm.PluginHost != null)
                                                                      {
                                                                          try
                                                                          {
                                                                              plugIRCdata =
                                                                                  MainForm.PluginHost.SendMode(myserv,
                                                                                                               targchan,
                                                                                                               user2,
                                                                                                               message);
                                                                          }
                                                                          catch (Exception exc)
                                                                          {
                                                                              RtlAwareMessageBox.Show(
                                                                                  string.Format(
                                                                                      Language.Plugin0CausedAnError1,
                                                                                      exc.Source,
                                                                                      exc.GetBaseException()),
                                                                                  Language.Error, MessageBoxButtons.OK,
                                                                                  MessageBoxIcon.Error);
                                                                          }
                                                                      }

                                                                      if (plugIRCdata != EatData.EatAll && !isZncReplay)
                                                                      {
                                                                          var box =
                                                                              mainForm.WindowControl.GetListBox(
                                                                                  output.ToLower());
                                                                          if (targchan != null && box != null)
                                                                          {
                                                                              if (lex.Length > 4 &&
                                                                                  !string.IsNullOrEmpty(lex[4]))
                                                                              {
                                                                                  var modes = lex[3].ToCharArray();
                                                                                  var isModeOn = modes[0] == '+';
                                                                                  var i = 3;
                                                                                  for (var y = 0; y < modes.Length; y++)
                                                                                  {
                                                                                      switch (modes[y])
                                                                                      {
                                                                                          case '+':
                                                                                              isModeOn = true;
                                                                                              break;

                                                                                          case '-':
                                                                                              isModeOn = false;
                                                                                              break;

                                                                                          case 'b':
                                                                                              i++;
                                                                                              if (i >= lex.Length ||
                                                                                                  mainForm.BanList == null)
                                                                                                  break;
                                                                                              if (isModeOn)
                                                                                              {
                                                                                                  var adddate =
                                                                                                      DateTime.Now.
                                                                                                          ToShortDateString() +
                                                                                                      " " +
                                                                                                      DateTime.Now.
                                                                                                          ToShortTimeString();
                                                                                                  mainForm.BanList.
                                                                                                      AddItem(currServ,
                                                                                                              lex[2],
                                                                                                              lex[i],
                                                                                                              ignore,
                                                                                                              adddate);
                                                                                              }
                                                                                              else
                                                                                              {
                                                                                                  mainForm.BanList.
                                                                                                      RemoveItem(currServ,
                                                                                                                 lex[2],
                                                                                                                 lex[i]);
                                                                                              }
                                                                                              break;

                                                                                          case 'l':
                                                                                              if (isModeOn && ++i >= lex.Length)
                                                                                                  break;
                                                                                              targchan.ToggleFlag(
                                                                                                  modes[y].ToString(),
                                                                                                  isModeOn);
                                                                                              targchan.ChannelLimit =
                                                                                                  !isModeOn
                                                                                                      ? 0
                                                                                                      : Tools.ToInt(lex[i],
                                                                                                                    targchan
                                                                                                                        .
                                                                                                                        ChannelLimit
                                                                                                          );
                                                                                              break;

                                                                                          case 'k':
                                                                                              if (++i >= lex.Length)
                                                                                                  break;
                                                                                              targchan.ToggleFlag(
                                                                                                  modes[y].ToString(),
                                                                                                  isModeOn);
                                                                                              if (
                                                                                                  Options.ChannelPasswords.
                                                                                                      ContainsKey(
                                                                                                          myserv.Network.
                                                                                                              ToLower() +
                                                                                                          '¦' +
                                                                                                          targchan.Name.
                                                                                                              ToLower()))
                                                                                              {
                                                                                                  Options.ChannelPasswords
                                                                                                         .Remove(
                                                                                                             myserv.Network.
                                                                                                                 ToLower() +
                                                                                                             '¦' +
                                                                                                             targchan.Name.
                                                                                                                 ToLower());
                                                                                              }

                                                                                              if (isModeOn)
                                                                                              {
                                                                                                  Options.ChannelPasswords
                                                                                                      .Add(
                                                                                                          myserv.Network.
                                                                                                              ToLower() +
                                                                                                          '¦' +
                                                                                                          targchan.Name.
                                                                                                              ToLower(),
                                                                                                          lex[i]);
                                                                                                  targchan.
                                                                                                      ChannelPassword =
                                                                                                      lex[i];
                                                                                              }
                                                                                              else
                                                                                              {
                                                                                                  targchan.
                                                                                                      ChannelPassword =
                                                                                                      string.Empty;
                                                                                              }
                                                                                              break;

                                                                                          default:
                                                                                              var mode =
                                                                                                  myserv.
                                                                                                      UserPrefixChars.
                                                                                                      ToCharArray();
                                                                                              for (var z = 0;
                                                                                                   z < mode.Length;
                                                                                                   z++)
                                                                                              {
                                                                                                  if (modes[y] ==
                                                                                                      mode[z])
                                                                                                  {
                                                                                                      i++;
                                                                                                      if (i >
                                                                                                          lex.Length)
                                                                                                          break;
                                                                                                      if (
                                                                                                          targchan.Users.
                                                                                                              ContainsKey(
                                                                                                                  lex[i].
                                                                                                                      ToLower())
                                                                                                          )
                                                                                                      {
                                                                                                          user =
                                                                                                              targchan.
                                                                                                                  Users[
                                                                                                                      lex[i
                                                                                                                          ].
                                                                                                                          ToLower
                                                                                                                          ()];
                                                                                                          if (
                                                                                                              mainForm.
                                                                                                                  Sidebar !=
                                                                                                              null)
                                                                                                              mainForm.
                                                                                                                  Sidebar.
                                                                                                                  RemoveUser(
                                                                                                                      output
                                                                                                                          .
                                                                                                                          ToLower
                                                                                                                          (),
                                                                                                                      user.
                                                                                                                          ChannelNick
                                                                                                                      );
                                                                                                          if (
                                                                                                              box.Items.
                                                                                                                  Contains
                                                                                                                  (
                                                                                                                      user.
                                                                                                                          ChannelNick
                                                                                                                  ))
                                                                                                              box.Items.
                                                                                                                  Remove
                                                                                                                  (
                                                                                                                      user.
                                                                                                                          ChannelNick
                                                                                                                  );
                                                                                                          switch (z)
                                                                                                          {
                                                                                                              case 0:
                                                                                                          user.HasVoice = isModeOn;
                                                                                                          break;

                                                                                                              case 1:
                                                                                                          user.IsHalfOperator = isModeOn;
                                                                                                          break;

                                                                                                              case 2:
                                                                                                          user.IsOperator = isModeOn;
                                                                                                          break;

                                                                                                              case 3:
                                                                                                          user.IsPOperator = isModeOn;
                                                                                                          break;

                                                                                                              case 4:
                                                                                                          user.IsOwner = isModeOn;
                                                                                                          break;
                                                                                                          }
                                                                                                          if (!box.Items.
                                                                                                                   Contains
                                                                                                                   (
                                                                                                                       user
                                                                                                                           .
                                                                                                                           ChannelNick
                                                                                                                   ))
                                                                                                              targchan.
                                                                                                                  InsertUser
                                                                                                                  (box, user.
                                                                                                                            ChannelNick
                                                                                                                );
                                                                                                      }
                                                                                                  }
                                                                                              }
                                                                                              break;
                                                                                      }
                                                                                  }
                                                                                  mainForm.WindowControl.RefreshChannelMenu(
                                                                                      output, 0);
                                                                              }
                                                                              else
                                                                              {
                                                                                  // Check we actually have the modes.
                                                                                  var modesArray = lex[3].ToCharArray();
                                                                                  if (modesArray.Length > 0)
                                                                                  {
                                                                                      var isModeOn = modesArray[0] == '+';
                                                                                      for (var i = 0;
                                                                                           i < modesArray.Length;
                                                                                           i++)
                                                                                      {
                                                                                          switch (modesArray[i])
                                                                                          {
                                                                                              case '+':
                                                                                                  isModeOn = true;
                                                                                                  break;

                                                                                              case '-':
                                                                                                  isModeOn = false;
                                                                                                  break;

                                                                                              case 'm':
                                                                                                  targchan.ToggleFlag(
                                                                                                      modesArray[i].
                                                                                                          ToString(),
                                                                                                      isModeOn);
                                                                                                  targchan.IsModerated = isModeOn;
                                                                                                  break;

                                                                                              case 'i':
                                                                                                  targchan.ToggleFlag(
                                                                                                      modesArray[i].
                                                                                                          ToString(),
                                                                                                      isModeOn);
                                                                                                  targchan.IsInviteOnly = isModeOn;
                                                                                                  break;

                                                                                              case 'p':
                                                                                                  targchan.ToggleFlag(
                                                                                                      modesArray[i].
                                                                                                          ToString(),
                                                                                                      isModeOn);
                                                                                                  targchan.IsPrivate = isModeOn;
                                                                                                  break;

                                                                                              case 's':
                                                                                                  targchan.ToggleFlag(
                                                                                                      modesArray[i].
                                                                                                          ToString(),
                                                                                                      isModeOn);
                                                                                                  targchan.IsSecret = isModeOn;
                                                                                                  break;

                                                                                              case 't':
                                                                                                  targchan.ToggleFlag(
                                                                                                      modesArray[i].
                                                                                                          ToString(),
                                                                                                      isModeOn);
                                                                                                  targchan.OnlyOpsSetTopic = isModeOn;
                                                                                                  break;

                                                                                              case 'n':
                                                                                                  targchan.ToggleFlag(
                                                                                                      modesArray[i].
                                                                                                          ToString(),
                                                                                                      isModeOn);
                                                                                                  targchan.NoExternalMsgs = isModeOn;
                                                                                                  break;

                                                                                              case 'P':
                                                                                                  targchan.ToggleFlag(
                                                                                                      modesArray[i].
                                                                                                          ToString(),
                                                                                                      isModeOn);
                                                                                                  targchan.IsSecure = isModeOn;
                                                                                                  break;

                                                                                              case 'k':
                                                                                                  targchan.ToggleFlag(
                                                                                                      modesArray[i].
                                                                                                          ToString(),
                                                                                                      isModeOn);
                                                                                                  if (!isModeOn)
                                                                                                      targchan.
                                                                                                          ChannelPassword =
                                                                                                          string.Empty;
                                                                                                  break;

                                                                                              case 'l':
                                                                                                  targchan.ToggleFlag(
                                                                                                      modesArray[i].
                                                                                                          ToString(),
                                                                                                      isModeOn);
                                                                                                  if (!isModeOn)
                                                                                                      targchan.
                                                                                                          ChannelLimit =
                                                                                                          0;
                                                                                                  break;

                                                                                              default:
                                                                                                  targchan.ToggleFlag(
                                                                                                      modesArray[i].
                                                                                                          ToString(),
                                                                                                      isModeOn);
                                                                                                  break;
                                                                                          }
                                                                                      }
                                                                                      mainForm.WindowControl.
                                                                                          RefreshChannelMenu(output, 0);
                                                                                  }
                                                                                  mainForm.WindowControl.RefreshNick();
                                                                              }
                                                                              mainForm.WindowControl.UsersChanged(
                                                                                  targchan, new EventArgs());
                                                                          }
                                                                      }

                                                                      if (plugIRCdata == EatData.EatText && !isZncReplay)
                                                                          return;

                                                                      mainForm.Messages.Insert(null,
                                                                                               string.Format(
                                                                                                   Language.SetsMode1,
                                                                                                   string.Format(
                                                                                                       "{0}{1}{2}",
                                                                                                       '\u0002', ignore,
                                                                                                       '\u0002'),
                                                                                                   string.Format(
                                                                                                       "{0}{1}{2}",
                                                                                                       '\u0002', message,
                                                                                                       '\u0002')),
                                                                                               output.ToLower(),
                                                                                               0, false, 30, date);
                                                                  }
                                                                  break;

                                                              case "INVITE":
                                                                  if (CheckIgnore(command))
                                                                      return;

                                                                  var ch = lex[3].Substring(1);

                                                                  if (Options.AutoJoinInvite)
                                                                  {
                                                                      mainForm.ServerControl.SendRaw("JOIN " + ch,
                                                                                                     currServ);
                                                                      return;
                                                                  }
                                                                  mainForm.Messages.Insert(null,
                                                                                           string.Format(
                                                                                               Language.InvitesYouToJoin1,
                                                                                               string.Format(
                                                                                                   "{0}{1}{2}",
                                                                                                   '\u0002', ignore, '\u0002'),
                                                                                               string.Format(
                                                                                                   "{0}{1}{2}",
                                                                                                   '\u0002', ch, '\u0002')),
                                                                                           GetOutputWin(1, currServ),
                                                                                           0, false, -1, date);
                                                                  break;

                                                              case "JOIN":
                                                                  if (isZncReplay)
                                                                  {
                                                                      mainForm.Messages.Insert(null,
                                                                                               string.Format(
                                                                                                   Language.Joins2,
                                                                                                   string.Format(
                                                                                                       "{0}{1}{2}",
                                                                                                       '\u0002', ignore, '\u0002'),
                                                                                                   ident + '@' + host,
                                                                                                   string.Format(
                                                                                                       "{0}{1}{2}",
                                                                                                       '\u0002', to,
                                                                                                       '\u0002')), output,
                                                                                               0,
                                                                                               false, 26, date);
                                                                      return;
                                                                  }

                                                                  if (string.Compare(ignore, nickname, true) == 0)
                                                                  {
                                                                      if (myserv.Channels.ContainsKey(to.ToLower()))
                                                                      {
                                                                          targchan = myserv.Channels[to.ToLower()];
                                                                          targchan.ClearUsers();
                                                                          mainForm.Sidebar.ClearUsers(output);
                                                                          targchan.SyncChannel = true;
                                                                          targchan.Topic = string.Empty;
                                                                      }
                                                                      else
                                                                      {
                                                                          var pass = string.Empty;
                                                                          if (
                                                                              Options.ChannelPasswords.ContainsKey(
                                                                                  myserv.Network.ToLower() +
                                                                                  '¦' +
                                                                                  to.ToLower()))
                                                                          {
                                                                              pass = Options.ChannelPasswords[
                                                                                  myserv.Network.ToLower() + '¦' +
                                                                                  to.ToLower()];
                                                                          }
                                                                          targchan = new ChannelControl(mainForm,
                                                                              to.ToLower(), currServ, to,
                                                                              myserv.UserPrefix, pass);
                                                                          targchan.UsersChanged +=
                                                                              mainForm.WindowControl.UsersChanged;
                                                                          targchan.TopicChanged +=
                                                                              mainForm.WindowControl.TopicChanged;
                                                                          myserv.Channels.Add(to.ToLower(), targchan);
                                                                      }

                                                                      if (MainForm.PluginHost != null)
                                                                      {
                                                                          try
                                                                          {
                                                                              plugIRCdata =
                                                                                  MainForm.PluginHost.SendUserJoin(myserv,
                                                                                                                   targchan);
                                                                          }
                                                                          catch (Exception exc)
                                                                          {
                                                                              RtlAwareMessageBox.Show(
                                                                                  string.Format(
                                                                                      Language.Plugin0CausedAnError1,
                                                                                      exc.Source,
                                                                                      exc.GetBaseException()),
                                                                                  Language.Error, MessageBoxButtons.OK,
                                                                                  MessageBoxIcon.Error);
                                                                          }
                                                                      }
                                                                      if (plugIRCdata == EatData.EatAll)
                                                                          return;

                                                                      if (!mainForm.WindowControl.CheckWindow(output))
                                                                      {
                                                                          mainForm.WindowControl.AddWindow(to, currServ,
                                                                                                           true);
                                                                          if (plugIRCdata != EatData.EatText)
                                                                              mainForm.Messages.Insert(null,
                                                                                  string.Format(
                                                                                      Language.NowTalkingIn0,
                                                                                      string.Format(
                                                                                          "{0}{1}{2}", '\u0002', to,
                                                                                          '\u0002')), output,
                                                                                  5, false, 26,
                                                                                  date);
                                                                      }
                                                                      else
                                                                      {
                                                                          if (!mainForm.WindowControl.IsActive(output))
                                                                              mainForm.WindowControl.ToggleActive(
                                                                                  output);
                                                                          if (plugIRCdata != EatData.EatText)
                                                                              mainForm.Messages.Insert(null,
                                                                                  string.Format(
                                                                                      Language.Rejoined0,
                                                                                      string.Format(
                                                                                          "{0}{1}{2}", '\u0002', to,
                                                                                          '\u0002')), output,
                                                                                  5, false, 26, date);
                                                                      }

                                                                      mainForm.ServerControl.SendRaw("WHO " + to,
                                                                                                     currServ);
                                                                      mainForm.ServerControl.SendRaw("MODE " + to,
                                                                                                     currServ);
                                                                  }
                                                                  else
                                                                  {
                                                                      if (myserv.Channels.ContainsKey(to.ToLower()))
                                                                      {
                                                                          targchan = myserv.Channels[to.ToLower()];
                                                                          targchan.AddUser(ignore);
                                                                          if (targchan.Users.ContainsKey(ignore.ToLower()))
                                                                          {
                                                                              user = targchan.Users[ignore.ToLower()];
                                                                          }
                                                                          else
                                                                          {
                                                                              Tools.SDebug(string.Format(
                                                                                  "JOIN -> user: {0} not found", ignore));
                                                                          }
                                                                      }
                                                                      else
                                                                      {
                                                                          Tools.SDebug(string.Format(
                                                                              "JOIN -> Channel: {0} not found", ignore));
                                                                      }
                                                                      if (MainForm.PluginHost != null)
                                                                      {
                                                                          try
                                                                          {
                                                                              plugIRCdata =
                                                                                  MainForm.PluginHost.SendJoin(myserv,
                                                                                                               targchan,
                                                                                                               user);
                                                                          }
                                                                          catch (Exception exc)
                                                                          {
                                                                              RtlAwareMessageBox.Show(
                                                                                  string.Format(
                                                                                      Language.Plugin0CausedAnError1,
                                                                                      exc.Source,
                                                                                      exc.GetBaseException()),
                                                                                  Language.Error, MessageBoxButtons.OK,
                                                                                  MessageBoxIcon.Error);
                                                                          }
                                                                      }
                                                                      if (plugIRCdata == EatData.EatAll)
                                                                          return;

                                                                      if (user != null)
                                                                      {
                                                                          user.Ident = ident;
                                                                          user.Host = host;
                                                                      }

                                                                      if (plugIRCdata == EatData.EatText)
                                                                          return;

                                                                      mainForm.Messages.Insert(null,
                                                                          string.Format(
                                                                              Language.Joins2,
                                                                              string.Format(
                                                                                  "{0}{1}{2}", '\u0002', ignore, '\u0002'),
                                                                              ident + '@' + host,
                                                                              string.Format(
                                                                                  "{0}{1}{2}", '\u0002', to, '\u0002')),
                                                                          output, 0,
                                                                          false, 26,
                                                                          date);
                                                                  }
                                                                  break;

                                                              case "QUIT":
                                                                  message = lex.Length > 3
                                                                                ? GetStringFromArray(lex, 3)
                                                                                : string.Empty;
                                                                  message = string.IsNullOrEmpty(message)
                                                                                ? message
                                                                                : string.Format("({0})", message);

                                                                  if (isZncReplay)
                                                                  {
                                                                      mainForm.Messages.Insert(null,
                                                                                               string.Format(
                                                                                                   Language.HasQuitIRC2,
                                                                                                   string.Concat(
                                                                                                       '\u0002', ignore,
                                                                                                       '\u0002'),
                                                                                                   ident + '@' + host,
                                                                                                   message), lex[lex.Length - 1].
                                                                                                       Replace(":",
                                                                                                               string.Empty) + '¦' +
                                                                                                   currServ,
                                                                                               0,
                                                                                               false, 28, date);
                                                                      return;
                                                                  }

                                                                  if (string.Compare(ignore, nickname, true) != 0)
                                                                  {
                                                                      if (MainForm.PluginHost != null)
                                                                      {
                                                                          try
                                                                          {
                                                                              plugIRCdata =
                                                                                  MainForm.PluginHost.SendQuit(myserv,
                                                                                                               myserv.
                                                                                                                   FindUser
                                                                                                                   (
                                                                                                                       ignore.
                                                                                                                           ToLower
                                                                                                                           ()),
                                                                                                               message);
                                                                          }
                                                                          catch (Exception exc)
                                                                          {
                                                                              RtlAwareMessageBox.Show(
                                                                                  string.Format(
                                                                                      Language.Plugin0CausedAnError1,
                                                                                      exc.Source,
                                                                                      exc.GetBaseException()),
                                                                                  Language.Error, MessageBoxButtons.OK,
                                                                                  MessageBoxIcon.Error);
                                                                          }
                                                                      }
                                                                      if (plugIRCdata == EatData.EatAll)
                                                                          return;

                                                                      var loadedwins = new string[
                                                                          mainForm.WindowControl.Windows.Keys.Count];
                                                                      mainForm.WindowControl.Windows.Keys.CopyTo(
                                                                          loadedwins, 0);
                                                                      foreach (var lw in loadedwins)
                                                                      {
                                                                          if (Tools.IsPriv(lw) || Tools.IsChan(lw))
                                                                          {
                                                                              var split = lw.Split('¦');
                                                                              if (split.Length == 2 &&
                                                                                  string.Compare(split[1], currServ, true) ==
                                                                                  0)
                                                                              {
                                                                                  if (lw ==
                                                                                      '\u0002' + ignore.ToLower() + '¦' +
                                                                                      currServ)
                                                                                  {
                                                                                      if (plugIRCdata != EatData.EatText)
                                                                                          mainForm.Messages.Insert(null,
                                                                                              string.Format(
                                                                                                  Language.HasQuitIRC2,
                                                                                                  string.Format(
                                                                                                      "{0}{1}{2}", '\u0002',
                                                                                                      ignore, '\u0002'),
                                                                                                  ident + '@' + host,
                                                                                                  message), lw, 0,
                                                                                              false, 28, date);
                                                                                  }
                                                                                  else
                                                                                  {
                                                                                      if (!Tools.IsChan(lw))
                                                                                          continue;
                                                                                      var chan = mainForm.GetChannel(lw);
                                                                                      if (chan != null &&
                                                                                          chan.RemoveUser(ignore))
                                                                                      {
                                                                                          if (plugIRCdata !=
                                                                                              EatData.EatText)
                                                                                              mainForm.Messages.Insert(null,
                                                                                                  string.Format(
                                                                                                      Language.HasQuitIRC2,
                                                                                                      string.Format(
                                                                                                          "{0}{1}{2}",
                                                                                                          '\u0002', ignore,
                                                                                                          '\u0002'), ident + '@' + host,
                                                                                                      message), lw,
                                                                                                  0,
                                                                                                  false, 28, date);
                                                                                      }
                                                                                  }
                                                                              }
                                                                          }
                                                                      }
                                                                  }
                                                                  else
                                                                  {
                                                                      if (MainForm.PluginHost != null)
                                                                      {
                                                                          try
                                                                          {
                                                                              plugIRCdata =
                                                                                  MainForm.PluginHost.SendUserQuit(myserv,
                                                                                                                   string.
                                                                                                                       Empty);
                                                                          }
                                                                          catch (Exception exc)
                                                                          {
                                                                              RtlAwareMessageBox.Show(
                                                                                  string.Format(
                                                                                      Language.Plugin0CausedAnError1,
                                                                                      exc.Source,
                                                                                      exc.GetBaseException()),
                                                                                  Language.Error, MessageBoxButtons.OK,
                                                                                  MessageBoxIcon.Error);
                                                                          }
                                                                      }
                                                                  }
                                                                  break;

                                                              case "NICK":
                                                                  var newnick = lex[2].StartsWith(":")
                                                                                    ? lex[2].Substring(1)
                                                                                    : lex[2];
                                                                  if (isZncReplay)
                                                                  {
                                                                      mainForm.Messages.Insert(null,
                                                                                               string.Format(
                                                                                                   Language.IsNowKnownAs1,
                                                                                                   string.Format(
                                                                                                       "{0}{1}{2}",
                                                                                                       '\u0002', ignore, '\u0002'),
                                                                                                   string.Format("{0}{1}{2}",
                                                                                                                 '\u0002',
                                                                                                                 newnick,
                                                                                                                 '\u0002')),
                                                                                               lex[lex.Length - 1].Replace(
                                                                                                   ":", string.Empty).ToLower()
                                                                                                   + '¦' + currServ,
                                                                                               0, false, -1, date);
                                                                      return;
                                                                  }

                                                                  if (string.Compare(ignore, nickname, true) == 0)
                                                                  {
                                                                      if (myserv.RegainNick)
                                                                      {
                                                                          myserv.RegainNick = false;
                                                                      }
                                                                      if (MainForm.PluginHost != null)
                                                                      {
                                                                          try
                                                                          {
                                                                              plugIRCdata = MainForm.PluginHost.SendUserNick(
                                                                                  myserv, newnick);
                                                                          }
                                                                          catch (Exception exc)
                                                                          {
                                                                              RtlAwareMessageBox.Show(
                                                                                  string.Format(
                                                                                      Language.Plugin0CausedAnError1,
                                                                                      exc.Source,
                                                                                      exc.GetBaseException()),
                                                                                  Language.Error, MessageBoxButtons.OK,
                                                                                  MessageBoxIcon.Error);
                                                                          }
                                                                      }
                                                                      if (plugIRCdata != EatData.EatAll)
                                                                      {
                                                                          myserv.Nick = newnick;
                                                                          if (plugIRCdata != EatData.EatText)
                                                                              mainForm.Messages.Insert(null,
                                                                                  string.Format(
                                                                                      Language.YourNickIsNow0,
                                                                                      string.Format(
                                                                                          "{0}{1}{2}", '\u0002', newnick,
                                                                                          '\u0002')), currServ,
                                                                                  0, false, -1, date);
                                                                      }
                                                                  }
                                                                  if (MainForm.PluginHost != null)
                                                                  {
                                                                      try
                                                                      {
                                                                          plugIRCdata =
                                                                              MainForm.PluginHost.SendNick(myserv,
                                                                                                           myserv.FindUser
                                                                                                               (ignore.
                                                                                                                    ToLower
                                                                                                                    ()),
                                                                                                           newnick);
                                                                      }
                                                                      catch (Exception exc)
                                                                      {
                                                                          RtlAwareMessageBox.Show(
                                                                              string.Format(
                                                                                  Language.Plugin0CausedAnError1,
                                                                                  exc.Source, exc.GetBaseException()),
                                                                              Language.Error, MessageBoxButtons.OK,
                                                                              MessageBoxIcon.Error);
                                                                      }
                                                                  }
                                                                  if (plugIRCdata == EatData.EatAll)
                                                                      return;

                                                                  var windows = new string[
                                                                      mainForm.WindowControl.Windows.Keys.Count];
                                                                  mainForm.WindowControl.Windows.Keys.CopyTo(windows, 0);
                                                                  for (var i = 0; i < windows.Length; i++)
                                                                  {
                                                                      var split = windows[i].Split('¦');
                                                                      if (split.Length == 2 &&
                                                                          string.Compare(split[1], currServ, true) == 0)
                                                                      {
                                                                          if (string.Compare(
                                                                                  windows[i], '\u0002' + ignore + '¦' + currServ, true) == 0)
                                                                          {
                                                                              mainForm.WindowControl.RefreshChannelMenu(
                                                                                  windows[i], 0);
                                                                              mainForm.WindowControl.SetWindowText(
                                                                                  windows[i], newnick, true);
                                                                              mainForm.WindowControl.SetWindowName(
                                                                                  windows[i],
                                                                                  '\u0002' + newnick.ToLower() + '¦' +
                                                                                  currServ);
                                                                              if (mainForm.WindowControl.SelectedWindow ==
                                                                                  '\u0002' + ignore.ToLower() + '¦' + currServ)
                                                                                  mainForm.WindowControl.SelectedWindow =
                                                                                      '\u0002' + newnick.ToLower() + '¦' +
                                                                                      currServ;
                                                                              if (plugIRCdata != EatData.EatText)
                                                                                  mainForm.Messages.Insert(null,
                                                                                      string.Format(
                                                                                          Language.IsNowKnownAs1,
                                                                                          string.Format(
                                                                                              "{0}{1}{2}", '\u0002',
                                                                                              ignore, '\u0002'),
                                                                                          string.Format(
                                                                                              "{0}{1}{2}",
                                                                                              '\u0002', newnick,
                                                                                              '\u0002')),
                                                                                      newnick.ToLower() + '¦' + currServ,
                                                                                      0, false, -1,
                                                                                      date);
                                                                              continue;
                                                                          }
                                                                          if (!Tools.IsChan(windows[i]))
                                                                              continue;
                                                                          var chan = mainForm.GetChannel(windows[i]);
                                                                          if (chan != null &&
                                                                              chan.Users.ContainsKey(ignore.ToLower()))
                                                                          {
                                                                              chan.ChangeUserNick(ignore, newnick);
                                                                              if (plugIRCdata != EatData.EatText)
                                                                                  mainForm.Messages.Insert(null,
                                                                                      string.Format(
                                                                                          Language.IsNowKnownAs1,
                                                                                          string.Format(
                                                                                              "{0}{1}{2}",
                                                                                              '\u0002', ignore, '\u0002'),
                                                                                          string.Format(
                                                                                              "{0}{1}{2}",
                                                                                              '\u0002', newnick,
                                                                                              '\u0002')), windows[i],
                                                                                      0, false, -1,
                                                                                      date);
                                                                          }
                                                                      }
                                                                  }
                                                                  mainForm.WindowControl.RefreshNick();
                                                                  break;

                                                              case "TOPIC":
                                                                  if (MainForm.PluginHost != null)
                                                                  {
                                                                      try
                                                                      {
                                                                          plugIRCdata =
                                                                              MainForm.PluginHost.SendTopic(myserv,
                                                                                                            myserv.Channels
                                                                                                                  [
                                                                                                                      lex[2].
                                                                                                                          ToLower
                                                                                                                          (
                                                                                                                              )
                                                                                                                  ],
                                                                                                            myserv.FindUser(
                                                                                                                    ignore.
                                                                                                                        ToLower
                                                                                                                        ()),
                                                                                                            message);
                                                                      }
                                                                      catch (Exception exc)
                                                                      {
                                                                          RtlAwareMessageBox.Show(
                                                                              string.Format(
                                                                                  Language.Plugin0CausedAnError1,
                                                                                  exc.Source, exc.GetBaseException()),
                                                                              Language.Error, MessageBoxButtons.OK,
                                                                              MessageBoxIcon.Error);
                                                                      }
                                                                  }
                                                                  if (plugIRCdata == EatData.EatAll && !isZncReplay)
                                                                      return;
                                                                  if (!mainForm.WindowControl.CheckWindow(output))
                                                                      return;
                                                                  if (!isZncReplay)
                                                                  {
                                                                      var chan = mainForm.GetChannel(output);
                                                                      if (chan != null)
                                                                          chan.Topic = message;
                                                                  }
                                                                  if (plugIRCdata == EatData.EatText && !isZncReplay)
                                                                      return;

                                                                  mainForm.Messages.Insert(null,
                                                                                           string.Format(
                                                                                               Language.ChangesTopicTo1,
                                                                                               string.Format(
                                                                                                   "{0}{1}{2}", '\u0002',
                                                                                                   ignore, '\u0002'),
                                                                                               string.Format(
                                                                                                   "{0}{1}{2}", '\u0002',
                                                                                                   message, '\u0002')),
                                                                                           output,
                                                                                           0,
                                                                                           false, 29, date);
                                                                  break;

                                                              case "KICK":
                                                                  if (string.Compare(lex[3], nickname, true) == 0)
                                                                  {
                                                                      if (MainForm.PluginHost != null)
                                                                      {
                                                                          try
                                                                          {
                                                                              plugIRCdata =
                                                                                  MainForm.PluginHost.SendUserKick(myserv,
                                                                                                                   myserv.
                                                                                                                       Channels
                                                                                                                       [to.
                                                                                                                            ToLower
                                                                                                                            (
                                                                                                                                )
                                                                                                                       ],
                                                                                                                   myserv.
                                                                                                                       FindUser
                                                                                                                       (
                                                                                                                           ignore
                                                                                                                               .
                                                                                                                               ToLower
                                                                                                                               (
                                                                                                                                   )),
                                                                                                                   message);
                                                                          }
                                                                          catch (Exception exc)
                                                                          {
                                                                              RtlAwareMessageBox.Show(
                                                                                  string.Format(
                                                                                      Language.Plugin0CausedAnError1,
                                                                                      exc.Source,
                                                                                      exc.GetBaseException()),
                                                                                  Language.Error, MessageBoxButtons.OK,
                                                                                  MessageBoxIcon.Error);
                                                                          }
                                                                      }

                                                                      if (plugIRCdata == EatData.EatAll && !isZncReplay)
                                                                          return;

                                                                      if (!Options.KeepOpen)
                                                                      {
                                                                          if (!isZncReplay)
                                                                          {
                                                                              mainForm.WindowControl.ToggleActive(output);
                                                                              mainForm.WindowControl.RemoveWindow(output);
                                                                          }
                                                                          if (plugIRCdata != EatData.EatText ||
                                                                              isZncReplay)
                                                                          {
                                                                              mainForm.Messages.Insert(null,
                                                                                                       string.Format(
                                                                                                           Language.
                                                                                                               YouWereKickedFrom0By12
                                                                                                           , string.Format(
                                                                                                               "{0}{1}{2}",
                                                                                                               '\u0002', lex[2],
                                                                                                               '\u0002'),
                                                                                                               string.Format(
                                                                                                                   "{0}{1}{2}",
                                                                                                                  '\u0002',
                                                                                                                  ignore,
                                                                                                                  '\u0002'),
                                                                                                               message),
                                                                                                       currServ,
                                                                                                       0, false, 33,
                                                                                                       date);
                                                                          }
                                                                      }
                                                                      else
                                                                      {
                                                                          if (!isZncReplay)
                                                                          {
                                                                              var chan = mainForm.GetChannel(output);
                                                                              if (chan != null)
                                                                              {
                                                                                  chan.ClearUsers();
                                                                                  chan.Topic = string.Empty;
                                                                              }
                                                                              mainForm.Sidebar.ClearUsers(output);
                                                                              mainForm.WindowControl.ToggleActive(output);
                                                                          }

                                                                          if (plugIRCdata != EatData.EatText ||
                                                                              isZncReplay)
                                                                          {
                                                                              mainForm.Messages.Insert(null,
                                                                                                       string.Format(
                                                                                                           Language.
                                                                                                               YouWereKickedBy01
                                                                                                           , string.Format(
                                                                                                               "{0}{1}{2}",
                                                                                                               '\u0002',
                                                                                                               ignore, '\u0002'),
                                                                                                               message),
                                                                                                       output,
                                                                                                       0, false, 33,
                                                                                                       date);
                                                                          }
                                                                      }

                                                                      if (isZncReplay || !Options.RejoinKick)
                                                                          return;

                                                                      if (plugIRCdata != EatData.EatText)
                                                                          mainForm.Messages.Insert(null,
                                                                                                   string.Format(
                                                                                                       Language.Rejoining0,
                                                                                                       string.Format(
                                                                                                           "{0}{1}{2}",
                                                                                                           '\u0002', lex[2],
                                                                                                           '\u0002')),
                                                                                                   currServ,
                                                                                                   0,
                                                                                                   false, 5, date);
                                                                      mainForm.ServerControl.SendRaw("JOIN " + lex[2],
                                                                                                     currServ);
                                                                      return;
                                                                  }

                                                                      if (MainForm.PluginHost != null)
                                                                      {
                                                                          try
                                                                          {
                                                                              plugIRCdata =
                                                                                  MainForm.PluginHost.SendKick(myserv,
                                                                                                               myserv.
                                                                                                                   Channels
                                                                                                                   [lex[2].
                                                                                                                        ToLower
                                                                                                                        (
                                                                                                                        )],
                                                                                                               myserv.
                                                                                                                   FindUser
                                                                                                                   (ignore.
                                                                                                                        ToLower
                                                                                                                        (
                                                                                                                        )),
                                                                                                               myserv.
                                                                                                                   FindUser
                                                                                                                   (lex[3].
                                                                                                                        ToLower
                                                                                                                        (
                                                                                                                        )),
                                                                                                               message);
                                                                          }
                                                                          catch (Exception exc)
                                                                          {
                                                                              RtlAwareMessageBox.Show(
                                                                                  string.Format(
                                                                                      Language.Plugin0CausedAnError1,
                                                                                      exc.Source,
                                                                                      exc.GetBaseException()),
                                                                                  Language.Error, MessageBoxButtons.OK,
                                                                                  MessageBoxIcon.Error);
                                                                          }
                                                                      }

                                                                      if (plugIRCdata == EatData.EatAll && !isZncReplay)
                                                                          return;

                                                                      if (!isZncReplay)
                                                                      {
                                                                          var chan = mainForm.GetChannel(output);
                                                                          if (chan != null)
                                                                              chan.RemoveUser(lex[3]);
                                                                      }

                                                                      if (plugIRCdata == EatData.EatText && !isZncReplay)
                                                                          return;

                                                                      mainForm.Messages.Insert(null,
                                                                                               string.Format(
                                                                                                   Language.WasKickedFrom1By23
                                                                                                   , string.Format(
                                                                                                       "{0}{1}{2}",
                                                                                                       '\u0002', lex[3],
                                                                                                       '\u0002'), string.Format(
                                                                                                           "{0}{1}{2}",
                                                                                                           '\u0002', lex[2],
                                                                                                           '\u0002'),
                                                                                                   string.Format(
                                                                                                       "{0}{1}{2}",
                                                                                                       '\u0002', ignore,
                                                                                                       '\u0002'), message),
                                                                                               output,
                                                                                               0,
                                                                                               false, 33, date);
                                                                      break;

                                                              case "WALLOPS":
                                                                  mainForm.Messages.Insert(null,
                                                                                           string.Format(
                                                                                               Language.WallopsFrom01,
                                                                                               string.Format(
                                                                                                   "{0}{1}{2}",
                                                                                                   '\u0002', ignore, '\u0002'), message),
                                                                                           GetOutputWin(9, currServ),
                                                                                           0,
                                                                                           false, -1,
                                                                                           date);
                                                                  break;

                                                              case "001":
                                                                  for (var i = 0; i < myserv.AutoCommands.Count; i++)
                                                                  {
                                                                      if (myserv.AutoCommands[i] != null &&
                                                                          !string.IsNullOrEmpty(myserv.AutoCommands[i].
                                                                                                       Trim()))
                                                                      {
                                                                          var pz = myserv.AutoCommands[i];
                                                                          mainForm.OutputControl.ParseOutput(pz,
                                                                                                             currServ);
                                                                      }
                                                                  }
                                                                  try
                                                                  {
                                                                      mainForm.ServerControl.SetNetworkName(currServ,
                                                                                                            lex[6]);
                                                                      mainForm.WindowControl.SetWindowText(currServ,
                                                                                                           lex[6], true);
                                                                      myserv.Nick = lex[2].Trim();
                                                                      if (Options.AutoGetExip)
                                                                      {
                                                                          if (lex[lex.Length - 1].Contains("@"))
                                                                          {
                                                                              var nickFromHost = lex[lex.Length - 1].Split('@');
                                                                              GetHostIp(nickFromHost[1], currServ);
                                                                          }
                                                                          else
                                                                          {
                                                                              mainForm.ServerControl.SendRaw(
                                                                                  string.Format("USERHOST {0}", lex[2]),
                                                                                  currServ);
                                                                          }
                                                                      }
                                                                  }
                                                                  catch (Exception exc)
                                                                  {
                                                                      Tools.SDebug(string.Format("Parse 001: {0}",
                                                                                                 exc.Message));
                                                                  }
                                                                  if (!mainForm.WindowControl.IsActive(currServ))
                                                                      mainForm.WindowControl.ToggleActive(currServ);
                                                                  mainForm.Messages.Insert(null, message, currServ,
                                                                                           0,
                                                                                           false, -1, date);
                                                                  var now = DateTime.Now;
                                                                  myserv.HasSentPing = true;
                                                                  myserv.PingSent = now;
                                                                  myserv.PongRec = now;
                                                                  myserv.SendRaw("PING " + myserv.HostFromServ);
                                                                  if (MainForm.PluginHost != null)
                                                                  {
                                                                      try
                                                                      {
                                                                          MainForm.PluginHost.SendRegistered(myserv);
                                                                      }
                                                                      catch (Exception exc)
                                                                      {
                                                                          RtlAwareMessageBox.Show(
                                                                              string.Format(
                                                                                  Language.Plugin0CausedAnError1,
                                                                                  exc.Source, exc.GetBaseException()),
                                                                              Language.Error, MessageBoxButtons.OK,
                                                                              MessageBoxIcon.Error);
                                                                      }
                                                                  }
                                                                  break;

                                                              case "005":
                                                                  var message2 = new StringBuilder();
                                                                  for (var i = 3; i < lex.Length; i++)
                                                                  {
                                                                      if (lex[i].IndexOf("network=",
                                                                                         StringComparison.
                                                                                             CurrentCultureIgnoreCase) >
                                                                          -1)
                                                                      {
                                                                          var networkInfo = lex[i].Split('=');
                                                                          if (
                                                                              string.Compare(
                                                                                  mainForm.ServerControl.
                                                                                           GetNetworkName(currServ),
                                                                                  "Server", true) == 0)
                                                                          {
                                                                              mainForm.ServerControl.SetNetworkName(
                                                                                  currServ, networkInfo[1]);
                                                                              mainForm.WindowControl.SetWindowText(currServ,
                                                                                                                   networkInfo
                                                                                                                       [1],
                                                                                                                   true);
                                                                          }
                                                                      }
                                                                      else if (lex[i].IndexOf("prefix=",
                                                                                              StringComparison.
                                                                                                  CurrentCultureIgnoreCase) >
                                                                               -1)
                                                                      {
                                                                          var networkPrefix = lex[i].Split('=');
                                                                          var rePrefix = new Regex(@"\((?<name>.*)\)(?<value>.*)", RegexOptions.IgnoreCase);
                                                                          var prefixMatch = rePrefix.Match(networkPrefix[1]);
                                                                          if (prefixMatch.Success)
                                                                          {
                                                                              var carray = prefixMatch.Groups["value"].Value.ToCharArray();
                                                                              var len = carray.Length - 1;
                                                                              var temp = new char[carray.Length];
                                                                              for (var j = 0; j <= len; j++)
                                                                              {
                                                                                  temp[j] = carray[len - j];
                                                                              }
                                                                              myserv.UserPrefix = new string(temp);
                                                                              carray = prefixMatch.Groups["name"].Value.ToCharArray();
                                                                              len = carray.Length - 1;
                                                                              temp = new char[carray.Length];
                                                                              for (var j = 0; j <= len; j++)
                                                                              {
                                                                                  temp[j] = carray[len - j];
                                                                              }
                                                                              myserv.UserPrefixChars = new string(temp);
                                                                          }
                                                                      }
                                                                      else if (lex[i].IndexOf("chantypes=",
                                                                                              StringComparison.
                                                                                                  CurrentCultureIgnoreCase) >
                                                                               -1)
                                                                      {
                                                                          var chanPrefix = lex[i].Split('=');
                                                                          if (chanPrefix.Length == 2 &&
                                                                              !string.IsNullOrEmpty(chanPrefix[1].Trim()))
                                                                          {
                                                                              myserv.ChannelPrefix = chanPrefix[1].Trim();
                                                                          }
                                                                      }
                                                                      message2.Append(lex[i].StartsWith(":")
                                                                                          ? lex[i].Substring(1)
                                                                                          : lex[i]);
                                                                      if (i < lex.Length - 1)
                                                                          message2.Append(' ');
                                                                  }
                                                                  mainForm.Messages.Insert(null, message2.ToString(),
                                                                                           currServ, 0, false,
                                                                                           -1, date);
                                                                  break;

                                                              case "301":
                                                                  mainForm.Messages.Insert(null,
                                                                                           string.Format("[{0}] Away: {1}",
                                                                                                         lex[3],
                                                                                                         message.Replace(
                                                                                                             ":",
                                                                                                             string.Empty).Trim()),
                                                                                           GetOutputWin(2, currServ),
                                                                                           0, false,
                                                                                           32,
                                                                                           date);
                                                                  break;

                                                              case "302": // USERHOST
                                                                  var showMessage = true;
                                                                  try
                                                                  {
                                                                      if (string.Compare(lex[2], nickname, true) == 0 &&
                                                                          Options.AutoGetExip)
                                                                      {
                                                                          var host2 = lex[3].Split('@');
                                                                          if (host2.Length > 0)
                                                                          {
                                                                              GetHostIp(host2[1], currServ);
                                                                          }
                                                                      }
                                                                  }
                                                                  catch (Exception exc)
                                                                  {
                                                                      Tools.SDebug("Parse 302: " + exc.Message);
                                                                  }

                                                                  if (Options.AutoGetExip &&
                                                                      mainForm.ServerControl.Servers.ContainsKey(currServ))
                                                                  {
                                                                      var tserv = mainForm.ServerControl.Servers[currServ];
                                                                      if (Options.AutoGetExip && tserv != null &&
                                                                          !tserv.ExipFetched)
                                                                      {
                                                                          showMessage = false;
                                                                      }
                                                                  }

                                                                  if (!showMessage)
                                                                      return;

                                                                  mainForm.Messages.Insert(null, message, currServ,
                                                                                           0, false, -1, date);
                                                                  break;

                                                              case "307": // whois: is registered nick
                                                              case "308": // whois special
                                                              case "309": // whois help op
                                                              case "310": // whois: asks for Help
                                                              case "311": // whois: ID
                                                              case "312": // whois: server
                                                              case "313": // whois: op
                                                              case "314": // whois: whowas
                                                              case "316": // whois
                                                              case "317": // whois: idle time
                                                              case "318": // whois: user end
                                                              case "319": // whois: channels
                                                              case "320": // whois: asks Help
                                                              case "378": // whois: hosting from
                                                              case "379": // whois: modes
                                                              case "614":
                                                              case "615":
                                                              case "616":
                                                              case "671":
                                                              case "369":
                                                                  message = GetStringFromArray(lex, 4);

                                                                  if (message.StartsWith(":"))
                                                                  {
                                                                      message = message.Substring(1);
                                                                  }

                                                                  mainForm.Messages.Insert(null,
                                                                                           string.Format(
                                                                                               "[{0}] {1}", lex[3],
                                                                                               message.Replace(":",
                                                                                                               string.Empty).Trim()),
                                                                                           GetOutputWin(2, currServ),
                                                                                           0, false,
                                                                                           32, date);
                                                                  break;

                                                              case "315":
                                                                  targchan = mainForm.GetChannel(lex[3].ToLower() + '¦' + currServ);

                                                                  if (targchan != null && targchan.SyncChannel)
                                                                  {
                                                                      targchan.SyncChannel = false;
                                                                  }
                                                                  else
                                                                  {
                                                                      mainForm.Messages.Insert(null,
                                                                                               message,
                                                                                               GetOutputWin(10, currServ),
                                                                                               0,
                                                                                               false, 32, date);
                                                                  }
                                                                  break;

                                                              case "321":
                                                                  if (myserv.ChannelList != null)
                                                                      break;
                                                                  mainForm.Messages.Insert(null, message, currServ,
                                                                                           0, false, -1, date);
                                                                  break;

                                                              case "322":
                                                                  if (lex.Length <= 4)
                                                                      return;
                                                                  if (myserv.ChannelList != null)
                                                                  {
                                                                      message = GetStringFromArray(lex, 5);
                                                                      if (myserv.ChannelList.InvokeRequired)
                                                                      {
                                                                          myserv.ChannelList.BeginInvoke(
                                                                              new MethodInvoker(() =>
                                                                                                    {
                                                                                                        myserv.ChannelList.
                                                                                                            Add(lex[3],
                                                                                                                Tools.ToInt(
                                                                                                                    lex[4].Replace(":", string.Empty).Trim(),
                                                                                                                    0),
                                                                                                                Tools.StripMirc(
                                                                                                                    message.Substring(1),
                                                                                                                    true,
                                                                                                                    string.Empty));
                                                                                                    }));
                                                                          break;
                                                                      }
                                                                      myserv.ChannelList.Add(lex[3],
                                                                                             Tools.ToInt(
                                                                                                 lex[4].Replace(":", string.Empty).Trim(),
                                                                                                 0),
                                                                                             Tools.StripMirc(
                                                                                                 message.Substring(1),
                                                                                                 true,
                                                                                                 string.Empty));
                                                                      break;
                                                                  }
                                                                  message = GetStringFromArray(lex, 3);
                                                                  mainForm.Messages.Insert(null, message, currServ,
                                                                                           0, false, -1, date);
                                                                  break;

                                                              case "323":
                                                                  if (myserv.ChannelList != null)
                                                                      break;
                                                                  mainForm.Messages.Insert(null, message, currServ,
                                                                                           0, false, -1, date);
                                                                  break;

                                                              case "332":
                                                                  if (mainForm.WindowControl.CheckWindow(lex[3].ToLower() +
                                                                                                         '¦' + currServ))
                                                                  {
                                                                      if (mainForm.GetChannel(lex[3].ToLower() + '¦' +
                                                                                              currServ) != null)
                                                                      {
                                                                          targchan = mainForm.GetChannel(lex[3].ToLower() +
                                                                                                         '¦' + currServ);
                                                                          if (targchan != null)
                                                                              targchan.Topic = message;
                                                                      }
                                                                  }
                                                                  mainForm.Messages.Insert(null,
                                                                                           string.Format(
                                                                                               Language.TopicIs0,
                                                                                               string.Format(
                                                                                                   "{0}{1}{2}", '\u0002',
                                                                                                   message, '\u0002')), lex[3].ToLower() +
                                                                                                                        '¦' +
                                                                                                                        currServ,
                                                                                           7, false, 29,
                                                                                           date);
                                                                  break;

                                                              case "324":
                                                                  output = lex[3].ToLower() + '¦' + currServ;
                                                                  targchan = mainForm.GetChannel(output);
                                                                  if (targchan != null)
                                                                  {
                                                                      var modes = lex[4].ToCharArray();
                                                                      if (modes.Length > 0)
                                                                      {
                                                                          var isModeOn = modes[0] == '+';
                                                                          for (var i = 0; i < modes.Length; i++)
                                                                          {
                                                                              switch (modes[i])
                                                                              {
                                                                                  case '+':
                                                                                      isModeOn = true;
                                                                                      break;

                                                                                  case '-':
                                                                                      isModeOn = false;
                                                                                      break;

                                                                                  case 'm':
                                                                                      targchan.ToggleFlag(modes[i].ToString(),
                                                                                                          isModeOn);
                                                                                      targchan.IsModerated = isModeOn;
                                                                                      break;

                                                                                  case 'i':
                                                                                      targchan.ToggleFlag(modes[i].ToString(),
                                                                                                          isModeOn);
                                                                                      targchan.IsInviteOnly = isModeOn;
                                                                                      break;

                                                                                  case 'p':
                                                                                      targchan.ToggleFlag(modes[i].ToString(),
                                                                                                          isModeOn);
                                                                                      targchan.IsPrivate = isModeOn;
                                                                                      break;

                                                                                  case 's':
                                                                                      targchan.ToggleFlag(modes[i].ToString(),
                                                                                                          isModeOn);
                                                                                      targchan.IsSecret = isModeOn;
                                                                                      break;

                                                                                  case 't':
                                                                                      targchan.ToggleFlag(modes[i].ToString(),
                                                                                                          isModeOn);
                                                                                      targchan.OnlyOpsSetTopic = isModeOn;
                                                                                      break;

                                                                                  case 'n':
                                                                                      targchan.ToggleFlag(modes[i].ToString(),
                                                                                                          isModeOn);
                                                                                      targchan.NoExternalMsgs = isModeOn;
                                                                                      break;

                                                                                  default:
                                                                                      targchan.ToggleFlag(modes[i].ToString(),
                                                                                                          isModeOn);
                                                                                      break;
                                                                              }
                                                                          }
                                                                          mainForm.WindowControl.RefreshChannelMenu(output, 0);
                                                                      }
                                                                  }
                                                                  mainForm.Messages.Insert(null,
                                                                                           string.Format(
                                                                                               Language.HasModes1,
                                                                                               string.Format(
                                                                                                   "{0}{1}{2}", '\u0002', lex[3],
                                                                                                   '\u0002'),
                                                                                               string.Format(
                                                                                                   "{0}{1}{2}", '\u0002', lex[4],
                                                                                                   '\u0002')), output,
                                                                                           7, false, 30,
                                                                                           date);
                                                                  break;

                                                              case "329":
                                                                  mainForm.Messages.Insert(null,
                                                                                           string.Format(
                                                                                               Language.CreatedOn1,
                                                                                               string.Format(
                                                                                                   "{0}{1}{2}", '\u0002', lex[3],
                                                                                                   '\u0002'),
                                                                                               string.Format(
                                                                                                   "{0}{1}{2}", '\u0002',
                                                                                                   Tools.UnixTimeToDateStr(
                                                                                                       Convert.ToDouble(lex[4])),
                                                                                                   '\u0002')), lex[3].ToLower() +
                                                                                                               '¦' +
                                                                                                               currServ,
                                                                                           7, false, -1,
                                                                                           date);
                                                                  break;

                                                              case "333":
                                                                  output = lex[3].ToLower() + '¦' + currServ;
                                                                  if (mainForm.WindowControl.CheckWindow(output))
                                                                  {
                                                                      targchan = mainForm.GetChannel(output);
                                                                      if (targchan != null)
                                                                      {
                                                                          targchan.TopicSetBy = lex[4];
                                                                          targchan.TopicSetAt = Tools.UnixTimeToDateStr(Convert.ToDouble(lex[5]));
                                                                      }
                                                                  }
                                                                  mainForm.Messages.Insert(null,
                                                                                           string.Format(
                                                                                               Language.TopicSetBy0At1,
                                                                                               string.Format(
                                                                                                   "{0}{1}{2}", '\u0002', lex[4],
                                                                                                   '\u0002'),
                                                                                               string.Format(
                                                                                                   "{0}{1}{2}", '\u0002',
                                                                                                   Tools.UnixTimeToDateStr(
                                                                                                       Convert.ToDouble(lex[5])),
                                                                                                   '\u0002')), output,
                                                                                           7, false, -1,
                                                                                           date);
                                                                  break;

                                                              case "341":
                                                                  mainForm.Messages.Insert(null,
                                                                                           string.Format(
                                                                                               Language.Invited1To2,
                                                                                               string.Format(
                                                                                                   "{0}{1}{2}", '\u0002', lex[2],
                                                                                                   '\u0002'),
                                                                                               string.Format(
                                                                                                   "{0}{1}{2}", '\u0002', lex[3],
                                                                                                   '\u0002'),
                                                                                               string.Format(
                                                                                                   "{0}{1}{2}", '\u0002', lex[4],
                                                                                                   '\u0002')), lex[4].ToLower() +
                                                                                                               '¦' +
                                                                                                               currServ,
                                                                                           0, false, 30, date);
                                                                  break;

                                                              case "352":
                                                                  targchan = mainForm.GetChannel(lex[3].ToLower() + '¦' + currServ);

                                                                  if (targchan != null && targchan.SyncChannel)
                                                                  {
                                                                      if (!targchan.Users.ContainsKey(lex[7].ToLower()))
                                                                          break;

                                                                      user = targchan.Users[lex[7].ToLower()];

                                                                      user.Host = lex[5];
                                                                      user.Ident = lex[4];
                                                                      user.RealName = GetStringFromArray(lex, 9);
                                                                      if (user.RealName.StartsWith(":"))
                                                                          user.RealName = user.RealName.Substring(1);

                                                                      var prefixes = myserv.UserPrefix.ToCharArray();
                                                                      for (var j = prefixes.Length - 1; j > -1; j--)
                                                                      {
                                                                          if (lex[9].IndexOf(prefixes[j].ToString()) <= -1) 
                                                                              continue;

                                                                          switch (j)
                                                                          {
                                                                              case 0:
                                                                                  user.HasVoice = true;
                                                                                  break;

                                                                              case 1:
                                                                                  user.IsHalfOperator = true;
                                                                                  break;

                                                                              case 2:
                                                                                  user.IsOperator = true;
                                                                                  break;

                                                                              case 3:
                                                                                  user.IsPOperator = true;
                                                                                  break;

                                                                              case 4:
                                                                                  user.IsOwner = true;
                                                                                  break;
                                                                          }
                                                                      }
                                                                  }
                                                                  else
                                                                  {
                                                                      var foundNick = false;
                                                                      var isOp = myserv.UserPrefix.ToCharArray();
                                                                      var status = string.Empty;
                                                                      for (var i = 0; i < isOp.Length; i++)
                                                                      {
                                                                          if (lex[3].StartsWith(isOp[i].ToString()))
                                                                          {
                                                                              foundNick = true;
                                                                              status = string.Format("[{0}] ", lex[3]);
                                                                              break;
                                                                          }
                                                                      }

                                                                      if (!foundNick)
                                                                          status = string.Empty;
                                                                      message = string.Format("{0}{1}", status,
                                                                                              GetStringFromArray(lex, 4));
                                                                      mainForm.Messages.Insert(null,
                                                                                               message,
                                                                                               GetOutputWin(2, currServ),
                                                                                               0, false,
                                                                                               -1,
                                                                                               date);
                                                                  }
                                                                  break;

                                                              case "353":
                                                                  mainForm.Messages.Insert(null,
                                                                                           string.Format(
                                                                                               Language.UsersOn01,
                                                                                               string.Format(
                                                                                                   "{0}{1}{2}",
                                                                                                   '\u0002', lex[4],
                                                                                                   '\u0002'), message),
                                                                                           GetOutputWin(7, currServ),
                                                                                           0, false,
                                                                                           31,
                                                                                           date);
                                                                  targchan = mainForm.GetChannel(lex[4].ToLower() + '¦' +
                                                                                                 currServ);
                                                                  if (targchan == null)
                                                                      break;
                                                                  var words = message.Split(' ');
                                                                  for (var i = 0; i < words.Length; i++)
                                                                  {
                                                                      if (string.IsNullOrEmpty(words[i]))
                                                                          continue;
                                                                      targchan.AddUser(words[i]);
                                                                  }
                                                                  mainForm.WindowControl.RefreshNick();
                                                                  break;

                                                              case "366":
                                                                  mainForm.Messages.Insert(null,
                                                                                           message,
                                                                                           GetOutputWin(7, currServ),
                                                                                           0, false,
                                                                                           31,
                                                                                           date);
                                                                  break;

                                                              case "367":
                                                                  #region bah

                                                                  if (mainForm.BanList == null)
                                                                  {
                                                                      mainForm.Messages.Insert(null,
                                                                                               string.Format(
                                                                                                   Language.Ban1By2At3,
                                                                                                   string.Format(
                                                                                                       "{0}{1}{2}", '\u0002',
                                                                                                       lex[3], '\u0002'),
                                                                                                   string.Format(
                                                                                                       "{0}{1}{2}", '\u0002',
                                                                                                       lex[4], '\u0002'),
                                                                                                   string.Format(
                                                                                                       "{0}{1}{2}", '\u0002',
                                                                                                       lex[5], '\u0002'),
                                                                                                   string.Format(
                                                                                                       "{0}{1}{2}", '\u0002',
                                                                                                       Tools.UnixTimeToDateStr(
                                                                                                           Convert.ToInt32(lex[6])),
                                                                                                       '\u0002')),
                                                                                               mainForm.WindowControl.
                                                                                                   SelectedWindow,
                                                                                               0, false, -1, date);
                                                                      break;
                                                                  }
                                                                  mainForm.BanList.AddItem(currServ, lex[3], lex[4],
                                                                                           lex[5],
                                                                                           Tools.UnixTimeToDateStr(
                                                                                               Convert.ToInt32(lex[6])));

                                                                  #endregion
                                                                  break;

                                                              case "368":
                                                                  if (mainForm.BanList != null)
                                                                      break;
                                                                  mainForm.Messages.Insert(null, message,
                                                                                           mainForm.WindowControl.
                                                                                               SelectedWindow,
                                                                                           0, false, -1, date);
                                                                  break;

                                                              case "401":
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
                                                              case "416":
                                                              case "421":
                                                              case "422":
                                                              case "423":
                                                              case "431":
                                                              case "436":
                                                              case "437":
                                                              case "438":
                                                              case "439":
                                                              case "442":
                                                                  if (plugIRCdata != EatData.EatText)
                                                                      InsertUnhandledLine(lex, true, currServ, date);
                                                                  break;

                                                              case "404":
                                                                  message = GetStringFromArray(lex, 4);
                                                                  if (mainForm.WindowControl.CheckWindow(
                                                                      lex[3].ToLower() + '¦' + currServ))
                                                                  {
                                                                      mainForm.Messages.Insert(null,
                                                                                               message.Replace(":",
                                                                                                               string.Empty),
                                                                                               lex[3].ToLower() + '¦' +
                                                                                               currServ,
                                                                                               0, false, -1, date);
                                                                      break;
                                                                  }
                                                                  mainForm.Messages.Insert(null,
                                                                                           message.Replace(":",
                                                                                                           string.Empty) +
                                                                                           " (" + lex[3] + ')',
                                                                                           GetOutputWin(8, currServ),
                                                                                           0, false, -1, date);
                                                                  break;

                                                              case "432":
                                                                  if (myserv.RegainNick)
                                                                      myserv.RegainNick = false;
                                                                  mainForm.Messages.Insert(null,
                                                                                           message + " (" + lex[3] +
                                                                                           ')',
                                                                                           GetOutputWin(8, currServ),
                                                                                           0, false, -1, date);
                                                                  if (
                                                                      string.Compare(lex[3], myserv.PrefNick) == 0 &&
                                                                      string.Compare(myserv.PrefNick, myserv.PrefNick2,
                                                                                     true) != 0)
                                                                  {
                                                                      mainForm.Messages.Insert(null,
                                                                                               string.Format(
                                                                                                   Language.RetryingWith0, string.Format("{0}{1}{2}", '\u0002', myserv.PrefNick2, '\u0002'))
                                                                                               , GetOutputWin(8, currServ),
                                                                                               0, false, -1, date);
                                                                      mainForm.ServerControl.SendRaw(
                                                                          "NICK :" + myserv.PrefNick2, currServ);
                                                                      break;
                                                                  }
                                                                  if (lex[3] == myserv.PrefNick2)
                                                                  {
                                                                      mainForm.Messages.Insert(null,
                                                                                               string.Format(
                                                                                                   Language.RetryingWith0,
                                                                                                   string.Format("{0}{1}{2}", '\u0002', "MyNick1", '\u0002'))
                                                                                               , GetOutputWin(8, currServ),
                                                                                               0, false, -1, date);
                                                                      mainForm.ServerControl.SendRaw("NICK :MyNick1",
                                                                                                     currServ);
                                                                      break;
                                                                  }
                                                                  mainForm.Messages.Insert(null,
                                                                                           Language.PleaseChangeYourNickTypeNickNewnick,
                                                                                           GetOutputWin(8, currServ),
                                                                                           0, false, -1, date);
                                                                  break;

                                                              case "433":
                                                                  if (!myserv.RegainNick || string.Compare(lex[3], myserv.PrefNick, true) != 0)
                                                                  {
                                                                      mainForm.Messages.Insert(null, message, currServ,
                                                                                               0, false, -1, date);
                                                                  }
                                                                  if (myserv.IsRegistered)
                                                                      break;

                                                                  if (string.Compare(lex[3], myserv.PrefNick, true) == 0)
                                                                  {
                                                                      myserv.RegainNick = true;
                                                                  }

                                                                  if (string.Compare(lex[3], myserv.PrefNick, true) == 0 &&
                                                                      string.Compare(myserv.PrefNick, myserv.PrefNick2,
                                                                                     true) != 0)
                                                                  {
                                                                      mainForm.Messages.Insert(null,
                                                                                               string.Format(
                                                                                                   Language.RetryingWith0,
                                                                                                   string.Format("{0}{1}{2}", '\u0002', myserv.PrefNick2, '\u0002'))
                                                                                               , GetOutputWin(8, currServ),
                                                                                               0, false, -1, date);
                                                                      mainForm.ServerControl.SendRaw(
                                                                          "NICK :" + myserv.PrefNick2, currServ);
                                                                      break;
                                                                  }
                                                                  if (string.Compare(lex[3], myserv.PrefNick2, true) == 0)
                                                                  {
                                                                      mainForm.Messages.Insert(null,
                                                                                               string.Format(
                                                                                                   Language.RetryingWith0,
                                                                                                   string.Format("{0}{1}_{2}", '\u0002', myserv.PrefNick2, '\u0002'))
                                                                                               , GetOutputWin(8, currServ),
                                                                                               0, false, -1, date);
                                                                      mainForm.ServerControl.SendRaw(
                                                                          "NICK :" + myserv.PrefNick2 + "_",
                                                                          currServ);
                                                                      break;
                                                                  }
                                                                  if (
                                                                      string.Compare(lex[3], myserv.PrefNick2 + "_", true) ==
                                                                      0)
                                                                  {
                                                                      mainForm.Messages.Insert(null,
                                                                                               string.Format(
                                                                                                   Language.RetryingWith0,
                                                                                                   string.Format("{0}{1}__{2}", '\u0002', myserv.PrefNick2, '\u0002'))
                                                                                               , GetOutputWin(8, currServ),
                                                                                               0, false, -1, date);
                                                                      mainForm.ServerControl.SendRaw(
                                                                          "NICK :" + myserv.PrefNick2 + "__",
                                                                          currServ);
                                                                      break;
                                                                  }
                                                                  if (
                                                                      string.Compare(lex[3], myserv.PrefNick2 + "__", true) ==
                                                                      0)
                                                                  {
                                                                      mainForm.Messages.Insert(null,
                                                                                               string.Format(
                                                                                                   Language.RetryingWith0,
                                                                                                   string.Format("{0}{1}___{2}", '\u0002', myserv.PrefNick2, '\u0002'))
                                                                                               , GetOutputWin(8, currServ),
                                                                                               0, false, -1, date);
                                                                      mainForm.ServerControl.SendRaw(
                                                                          "NICK :" + myserv.PrefNick2 + "___",
                                                                          currServ);
                                                                      break;
                                                                  }
                                                                  mainForm.Messages.Insert(null,
                                                                                           Language.PleaseChangeYourNickTypeNickNewnick,
                                                                                           GetOutputWin(8, currServ),
                                                                                           0, false, -1, date);
                                                                  break;

                                                              case "464":
                                                                  mainForm.Messages.Insert(null, message,
                                                                                           GetOutputWin(8, currServ),
                                                                                           0, false, -1, date);
                                                                  mainForm.ServerControl.Disconnect(currServ, false,
                                                                                                    string.Empty);
                                                                  break;

                                                              default:
                                                                  if (plugIRCdata != EatData.EatText)
                                                                      InsertUnhandledLine(lex, false, currServ, date);
                                                                  break;
                                                          }
                                                      }
                                                      catch (Exception exc)
                                                      {
                                                          Tools.SDebug(string.Format("Parse: {0}", exc.Message));
                                                          var innerException = exc.InnerException;
                                                          var innerCatch = new StringBuilder();
                                                          while (innerException != null)
                                                          {
                                                              innerCatch.Append(innerException.Message);
                                                              innerException = innerException.InnerException;
                                                          }
                                                          var bug = new BugReports(exc.TargetSite.ToString(), exc.Message,
                                                                                   string.Format("{0} {1}", exc.StackTrace,
                                                                                                 e.Line), innerCatch.ToString(),
                                                                                   exc.Data.ToString());
                                                          if (bug.ShowDialog() == DialogResult.Cancel)
                                                          {
                                                              MainForm.Isclosing = true;
                                                              Application.Exit();
                                                          }
                                                      }
                                                  }));
        }

        private void InsertUnhandledLine(string[] lex, bool showOutput, string currServ, DateTime date)
        {
            var message3 = new StringBuilder();
            var foundmes2 = -1;
            for (var i = 3; i < lex.Length; i++)
            {
                if (foundmes2 == -1 && lex[i].StartsWith(":"))
                {
                    message3.Append(lex[i].Substring(1));
                    if (i < lex.Length - 1)
                        message3.Append(' ');
                    foundmes2 = i;
                }
                else if (!showOutput ||
                         !(lex.Length > i + 1 && i == 3 && lex[i + 1].StartsWith(":")))
                {
                    message3.Append(lex[i]);
                    if (i < lex.Length - 1)
                        message3.Append(' ');
                }
            }

            if (showOutput)
            {
                mainForm.Messages.Insert(null,
                                         foundmes2 == 4
                                             ? string.Format("[{0}] {1}", lex[3], message3)
                                             : message3.ToString(),
                                         GetOutputWin(8, currServ), 0, false, -1, date);
            }
            else
            {
                mainForm.Messages.Insert(null, message3.ToString(), currServ, 0, false, -1, date);
            }
        }

        private static string GetDccFileName(string fileName)
        {
            var name = fileName.Substring(fileName.LastIndexOfAny(new[] {'/', '\\'}) + 1);
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            if (name.Trim('.', ' ').Length == 0)
                name = "_";
            return name;
        }

        private static string GetStringFromArray(string[] array, int start)
        {
            var sb = new StringBuilder();
            for (var i = start; i < array.Length; i++)
            {
                sb.Append(array[i]);
                if (i < array.Length - 1)
                    sb.Append(' ');
            }
            return sb.ToString();
        }

        private static bool CheckIgnore(string mask)
        {
            for (var i = 0; i < Options.IgnoreList.Count; i++)
            {
                var pattern = Regex.Escape(Options.IgnoreList[i]).Replace("\\*", ".*");
                var match = new Regex(pattern, RegexOptions.IgnoreCase).Match(mask.Replace(":", string.Empty));
                if (match.Success)
                    return true;
            }
            return false;
        }

        private static bool CheckDcChosts(string mask)
        {
            for (var i = 0; i < Options.DccHosts.Count; i++)
            {
                var pattern = Regex.Escape(Options.DccHosts[i].ToLower()).Replace("\\*", ".*");
                var match = new Regex(pattern, RegexOptions.IgnoreCase).Match(mask.Replace(":", string.Empty));
                if (match.Success)
                    return true;
            }
            return false;
        }

        private static void FormatZncMessage(string text, DateTime date, out string message, out DateTime rdate)
        {
            var timeRegex = new Regex(@"(\s\[\d{1,2}\:\d{1,2}\:\d{1,2}\]|\[\d{1,2}\:\d{1,2}\:\d{1,2}\]\s)",
                                      RegexOptions.IgnoreCase);
            var groupNumbers = timeRegex.GetGroupNumbers();
            var timeMatch = timeRegex.Match(text);
            if (!timeMatch.Success)
            {
                message = text;
                rdate = date;
                return;
            }

            var stamp = timeMatch.Groups[groupNumbers[0]].ToString();
            if (string.IsNullOrEmpty(stamp))
            {
                message = text;
                rdate = date;
                return;
            }

            var parts = stamp.Replace("[", string.Empty).Replace("]", string.Empty).Split(':');
            if (parts.Length == 3)
            {
                var hour = Tools.ToInt(parts[0], date.Hour);
                var minute = Tools.ToInt(parts[1], date.Minute);
                var second = Tools.ToInt(parts[2], date.Second);
                rdate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour, minute, second);
            }
            else
            {
                rdate = date;
            }

            message = Regex.Replace(text, Regex.Escape(stamp), string.Empty);
        }
    }
}
