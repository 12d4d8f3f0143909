/*
 * Writes a notice that the local user sent a CTCP request, shown in the selected window.
 */
namespace ZensaLix.IRC.Client.Events {
    using Options = ZensaLix.Options;
    using ZensaLix.GUI;
    using ZensaLix.IRC.Core;
    using ZensaLix.IRC.Core.Channel;
    using ZensaLix.Options;
    using System;

    internal static class OnEchoMessageCtcpRequest {
      internal static void IRCCore_OnEchoMessageCtcpRequest(Server server, Channel channel, User user, string target, string command, string args, string rawMessage, string rawBytes, DateTime localTime, bool serverStamp, string messageTags) {
        // Output goes to the selected window rather than the target's window; the command is
        // upper-cased and bolded along with the target.
        Messages.Insert(server.Nick, string.Empty, string.Empty, string.Format(Language.SentCTCP0To1, Options.Options.BoldiFyText(command.ToUpperInvariant()), Options.Options.BoldiFyText(target)), WindowControl.SelectedWindow, Utils.Enums.MessageType.MsgCtcp, -1, localTime);
      }
    }
}
