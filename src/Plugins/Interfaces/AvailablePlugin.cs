namespace ZensaLix.Plugins.Interfaces
{
    /// <summary>
    /// A loaded legacy plugin and the file it came from.
    /// </summary>
    internal sealed class AvailablePlugin
    {
        internal ZensaLix.Plugins.Api.IPlugin Instance { get; set; }

        internal string AssemblyPath { get; set; } = string.Empty;
    }
}
