/*
 * Reports a failed connection attempt in the server's window and, once retries have run past the
 * automatic retry limit, hands the failure to script CONNECTFAIL events. The handler first
 * re-enters itself on the UI thread. It then picks an error text from server.Error and prints it.
 * Finally it walks the script event list and fires each matching handler, passing the error text
 * split into words as its parameters.
 */
namespace ZensaLix.IRC.Client.Events {
    using Options = ZensaLix.Options;
    using Scripting = ZensaLix.IRC.Scripting;
    using ZensaLix.IRC.Core;
    using ZensaLix.IRC.Scripting;
    using ZensaLix.IRC.Scripting.Classes;
    using ZensaLix.Options;
    using ZensaLix.Utils;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    internal static class OnConnectError {
      internal static void IRCCore_OnConnectError(object sender, EventArgs e) {

        // Join to main thread
        if(Options.Options.MainForm.InvokeRequired) {
          // The event can be raised off the UI thread; Invoke blocks until the re-entered call has
          // finished, and the return below keeps the body from running a second time on this
          // thread.
          Options.Options.MainForm.Invoke((MethodInvoker)delegate {
            IRCCore_OnConnectError(sender, e);
          });
          return;
        }

        // A direct cast, so a sender of another type throws rather than yielding null; only a null
        // sender reaches the early return.
        var server = (Server)sender;
        if(server == null) { return; }

        // This timeout text is kept for every error except the three certificate and STARTTLS
        // cases that replace it below.
        var errorType = string.Format(Language.UnableToConnectToServer0, "Connection timed out");

        switch(server.Error) {
          case ServerError.ClientCertificate: errorType = "Invalid SSL private key or wrong password"; break;
          case ServerError.ServerCertificate: errorType = "Unable to connect to server (SSL certificate verify failed)"; break;
          case ServerError.Starttls: errorType = "Unable to connect to server (STARTTLS not supported)"; break;
        }

        Scripting.Scripting.ClientMessage(errorType, server.Name);

        // Scripts see the failure only after the automatic retries are used up: with AutoRetrys 3,
        // Retrys values 0 to 3 return here and Retrys 4 goes on.
        if(server.Retrys <= IrcCore.AutoRetrys || !Scripting.Scripting.Events) { return; }

        // There is no remote user, so access levels are checked against the local nick with
        // wildcard user and host.
        var host = server.Nick + "!*@*";
        var htmpid = string.Empty;

        for(int x = 0; x < Scripting.Scripting.OnEvents.Count; x++) {
          var e1 = Scripting.Scripting.OnEvents[x];
          // ReSharper disable once InvertIf
          if(!Strings.Compare(htmpid, e1.FullPath) && e1.TriggerParams != null && (Strings.Compare(e1.TriggerParams[1], "CONNECTFAIL") && Grouping.CheckGroup(e1)) && UserAccessLevels.CheckAccessLevel(e1.TriggerParams[0], host, out var userLevel)) {
            // Remembering the path skips any event whose FullPath equals that of the most recently
            // fired one, so a run of entries from one path fires once.
            htmpid = e1.FullPath;
            // $halted is empty because no before-event stage runs here; $clevel strips a leading
            // '+' from the trigger level, so "+5" becomes "5".
            var special = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
              { "$halted", string.Empty },
              { "$ulevel", userLevel },
              { "$clevel", e1.TriggerParams[0].TrimStart('+') },
            };
            var script = new Scripting.Script(e1);
            // The counter advances until it reaches long.MaxValue - 1; from then on it stays there
            // and each later event gets id 0.
            var eventId = Scripting.Scripting.EventId != long.MaxValue - 1 ? ++Scripting.Scripting.EventId : 0;
            // The error text is given both split on spaces with empty entries removed and split on
            // single spaces with empties kept.
            Scripting.Scripting.OnEvent(script, "CONNECTFAIL", eventId, string.Empty,
              null, null, server, server.Name, errorType.Split(new [] {" "}, StringSplitOptions.RemoveEmptyEntries),
              new string[0], errorType.Split(' '),
                         new string[0], new string[0], errorType.Split(' '),
                         special, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Scripting.Calias>(), new List<ModeParser.ModesStruct>());
          }
        }
      }
    }
}
