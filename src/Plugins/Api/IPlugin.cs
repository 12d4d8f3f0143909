namespace ZensaLix.Plugins.Api
{
    /// <summary>
    /// Implemented by every plugin: the loader creates it, sets Host and Tools, then calls Initialize.
    /// </summary>
    public interface IPlugin
    {
        string Name { get; }
        string Author { get; }
        string Version { get; }
        string Description { get; }
        IPluginHost Host { get; set; }
        ITools Tools { get; set; }
        void Initialize();
        void Dispose();
    }
}
