/*
 * Pairs a plugin instance with the path of its assembly.
 */
namespace ZensaLix.Plugins.InterfacesV2
{
    internal sealed class AvailablePlugin
    {
        internal ZensaLix.Plugins.ApiV2.Interfaces.IPlugin Instance { get; set; }

        internal string AssemblyPath
        {
            get => myAssemblyPath;
            set => myAssemblyPath = value;
        }

        /// <summary>
        /// Starts empty, so an unset path reads as an empty string, not null.
        /// </summary>
        private string myAssemblyPath = string.Empty;
    }
}
