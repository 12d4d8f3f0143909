/*
 * Applies a user-mode string such as "+iw-o" to the server's cached state. ParseModes walks the
 * characters while tracking the current sign, records each letter into server.UserModes through
 * IrcCore.ToggleFlag, and copies 'o' and 'O' into server.IsOperator.
 */
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Plugins.InterfacesV2;
using ZensaLix.IRC.Core.Channel;

namespace ZensaLix.IRC.Core
{
    internal static class UserModeParser
    {
        internal static void ParseModes(Server server, string modes)
        {
            var modeData = modes.ToCharArray();
            // An empty string throws IndexOutOfRangeException here, and a string without a leading
            // '+' starts in removal mode.
            var plus = modeData[0] == '+';

            for (var i = 0; i < modeData.Length; i++)
            {
                switch (modeData[i])
                {
                    // Colons and signs skip the toggle, so only mode letters reach UserModes.
                    case ':':
                        continue;
                    case '+':
                        plus = true;
                        continue;
                    case '-':
                        plus = false;
                        continue;
                    case 'o':
                        server.IsOperator = plus;
                        break;
                    case 'O':
                        server.IsOperator = plus;
                        break;
                }

                server.UserModes = IrcCore.ToggleFlag(server.UserModes, modeData[i].ToString(), plus);
            }
        }
    }
}
