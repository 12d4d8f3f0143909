/*
 * Pairs a loaded plugin instance with the path of the assembly it was loaded from.
 */
using AdiIRCAPI;

namespace ZensaLix.Types {
    public class AvailablePlugin
    {
        public IPlugin Instance { get; set; }
        public string AssemblyPath
        {
            get { return myAssemblyPath; }
            set { myAssemblyPath = value; }
        }
        /// <summary>
        /// Starts as an empty string rather than null, until a path is assigned.
        /// </summary>
        private string myAssemblyPath = string.Empty;
    }
}
