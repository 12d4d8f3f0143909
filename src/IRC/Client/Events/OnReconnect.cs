/*
 * Reports an automatic reconnect attempt by printing a retry message, carrying the server's retry
 * count and the shared AutoRetryTime, to that server's window.
 */
using ZensaLix.IRC.Commands;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Core.IRCv3;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;
using System;
using System.Windows.Forms;

namespace ZensaLix.IRC.Client.Events
{
  using Scripting = ZensaLix.IRC.Scripting.Scripting;

  internal static class OnReconnect
  {
    internal static void IRCCore_OnReconnect(object sender, System.EventArgs e)
    {
      // When raised off the UI thread, the handler re-invokes itself through the main form, so the
      // message is inserted on the thread that owns the controls.
      if (Options.Options.MainForm.InvokeRequired)
      {
        Options.Options.MainForm.Invoke(new MethodInvoker(() => IRCCore_OnReconnect(sender, e)));
      }
      else
      {
        var server = (Server)sender;
        if (server == null) return;
        Scripting.ClientMessage(string.Format(Language.Retry0in1Seconds, server.Retrys, IrcCore.AutoRetryTime), server.Name);
      }
    }
  }
}
