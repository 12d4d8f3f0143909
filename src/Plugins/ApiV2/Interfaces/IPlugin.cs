namespace ZensaLix.Plugins.ApiV2.Interfaces
{
    /// <summary>
    /// Implemented by every plugin: the loader creates it and calls Initialize with the host.
    /// </summary>
    public interface IPlugin
    {
        string PluginName { get; }
        string PluginDescription { get; }
        string PluginAuthor { get; }
        string PluginVersion { get; }
        string PluginEmail { get; }
        void Initialize(IPluginHost pluginHost);
        void Dispose();
    }
}
