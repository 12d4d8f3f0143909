/*
 * Plugin handle for a tool window; every member comes from the WindowWrapper base.
 */
namespace ZensaLix.Plugins.InterfacesV2
{
    public class ToolWindowWrapper : WindowWrapper, ZensaLix.Plugins.ApiV2.Interfaces.IToolWindow
    {
        public ToolWindowWrapper(string serverName, string windowName, string fullName) : base(serverName, windowName, fullName)
        {
        }
    }
}
