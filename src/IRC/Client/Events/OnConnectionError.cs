/*
 * Prints a disconnect reason in the server's window after an established connection fails,
 * choosing the text from server.Error on the UI thread.
 */
namespace ZensaLix.IRC.Client.Events {
    using ZensaLix.IRC.Core;
    using System;
    using System.Windows.Forms;

    internal static class OnConnectionError {
      internal static void IRCCore_OnConnectionError(object sender, EventArgs e) {

        // Join to main thread
        if(Options.Options.MainForm == null || Options.Options.MainForm.IsDisposed || Options.Options.MainForm.Disposing) { return; }
        // Returning above when the form is gone or disposing avoids calling Invoke on a form that
        // cannot accept it.
        if(Options.Options.MainForm.InvokeRequired) {
          Options.Options.MainForm.Invoke((MethodInvoker)delegate {
            IRCCore_OnConnectionError(sender, e);
          });
          return;
        }

        var server = (Server)sender;
        if(server == null) { return; }

        // This generic text stays for any error other than the three listed below.
        var error = Language.ConnectionErrorDisconnecting;
        switch(server.Error) {
          // The host is shown with PortPrefix, so the port appears as configured.
          case ServerError.HostNotFound: error = string.Format(Language.UnableToResolveServer0, server.Host + ":" + server.PortPrefix); break;
          case ServerError.PingTimeout: error = Language.PingTimeoutDisconnecting; break;
          case ServerError.Sasl: error = "SASL authentication failed or was removed"; break;
        }

        Scripting.Scripting.ClientMessage(error, server.Name);
      }
    }
}
