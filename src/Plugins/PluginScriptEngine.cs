using ZensaLix.Plugins.ApiV2.Delegates;

namespace ZensaLix.Plugins
{
    /// <summary>
    /// A script engine registered by a v2 plugin for one file extension, with the handlers that
    /// load and unload its scripts.
    /// </summary>
    internal sealed class PluginScriptEngine
    {
        internal string Name { get; set; }

        /// <summary>
        /// The file extension with its dot, e.g. ".py".
        /// </summary>
        internal string Extension { get; set; }

        /// <summary>
        /// The file of the plugin that registered the engine.
        /// </summary>
        internal string Filename { get; set; }

        internal EngineScriptLoad LoadHandler { get; set; }

        internal EngineScriptUnload UnLoadHandler { get; set; }
    }
}
