/*
 * Asks the server for a channel's ban list by sending MODE with +b and no mask, from a connected
 * channel window.
 */
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.IRC.Commands {
	internal static partial class Commands {
        /// <summary>
        /// Commands the server to list the channel's bans
        /// </summary>
        internal static void Banlist(string[] param, string window, Server server, Script script, int line) {
            if (server == null || !server.IsConnected) {
                Scripting.Scripting.ShowScriptError(script, "/banlist: "+Language.NotConnectedToAServer, line);
                return;
            }
			FormWindow fw = WindowControl.GetFormWindow(window);

			if (fw == null) return;
			// A non-channel window ends the command silently, even when a channel name was given
			// as an argument.
			if (fw.WindowType != WindowType.Channel) return;

            // An explicit argument overrides the window's channel, e.g. "/banlist #x" sends "MODE
            // #x +b".
            server.SendRaw("MODE " + (param.Length > 1 ? param[1] : fw.WindowName) + " +b", false, true);
		}
	}
}
