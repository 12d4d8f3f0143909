/*
 * Runs as a connection attempt begins. Both plugin hosts are told first, and only the v2 host can
 * suppress output. The handler then fetches a favicon for the server's domain and starts the
 * server window's log session. Unless suppressed, it prints the connecting message and any STS
 * port switch, and it always finishes with ConnectionChanged.
 */
namespace ZensaLix.IRC.Client.Events {
    using Options = ZensaLix.Options;
    using ZensaLix.GUI;
    using ZensaLix.IRC.Core;
    using ZensaLix.IRC.Core.IRCv3;
    using ZensaLix.Options;
    using static ZensaLix.Plugins.PluginControl;
    using ZensaLix.Utils;
    using static ZensaLix.Utils.Enums;
    using System;
    using System.Windows.Forms;

    internal static class OnConnecting {
      internal static void IRCCore_OnConnecting(object sender, EventArgs e) {

        if(Options.Options.MainForm == null || MainForm.IsClosing) { return; }

        // Unlike the sibling handlers, the cast and null check happen before the UI-thread hop, so
        // a null sender never reaches Invoke.
        var server = (Server)sender;
        if(server == null) { return; }

        // Join to main thread
        if(Options.Options.MainForm.InvokeRequired) {
          Options.Options.MainForm.Invoke((MethodInvoker)delegate {
            IRCCore_OnConnecting(sender, e);
          });
          return;
        }

        var eat = EatData.EatNone;

        // Only the v2 host can set eat; the older host is notified regardless and its result is
        // not used.
        eat = PluginHostv2.SendConnect(server.ServerWrapperv2, eat);
        PluginHost.SendConnect(server.ServerWrapper);

        if(!Icons.FavIconList.ContainsKey(server.Name) && Icons.UseFavIcon) {
          var host = server.Host;
          // Reduces the host to its last two labels: "irc.eu.example.net" has three dots, the
          // inner LastIndexOf finds the dot before "example", and "example.net" remains. Hosts
          // with at most one dot are used whole.
          if (Strings.Count(server.Host, '.') > 1) {
            host = host.Substring(host.LastIndexOf('.', host.LastIndexOf('.') - 1) + 1);
          }
          Icons.GetFavIcon(server.Name, host);
        }
        // The log session starts even when a plugin has eaten the event.
        Logging.SessionStart(WindowControl.GetFormWindow(server.Name));

        if(eat == EatData.EatNone) {
          // A null HostIp selects the message form without an address.
          if(server.HostIp == null) { Scripting.Scripting.ClientMessage(string.Format(Language.ConnectingTo0Por1, server.Host, server.PortPrefix), server.Name); }
          else { Scripting.Scripting.ClientMessage(string.Format(Language.ConnectingTo01Port2, server.Host, server.HostIp, server.PortPrefix), server.Name); }
          // When Sts.SetPort reports it applied a port, the value now held in server.Port is
          // announced as the secure port.
          if (Sts.SetPort(server, false)) {
            Messages.Insert(null, string.Empty, string.Empty, "Using STS secure port: +" + server.Port, server.Name, MessageType.MsgServer, -1, DateTime.UtcNow);
          }   
        }

        IrcClient.ConnectionChanged(server);
      }
    }
}
