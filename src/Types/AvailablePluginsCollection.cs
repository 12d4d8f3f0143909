/*
 * Searches the available plugins: Find walks the items in order and returns the first whose
 * instance Name or AssemblyPath equals the argument exactly, or null when none does.
 */
using System.Collections.ObjectModel;

namespace ZensaLix.Types
{
    public class AvailablePluginsCollection : Collection<AvailablePlugin>
    {
        public AvailablePlugin Find(string pluginNameOrPath)
        {
            AvailablePlugin response = null;
            foreach (var plugin in Items)
            {
                if (plugin.Instance.Name.Equals(pluginNameOrPath) || plugin.AssemblyPath.Equals(pluginNameOrPath))
                {
                    response = plugin;
                    break;
                }
            }
            return response;
        }
    }
}
