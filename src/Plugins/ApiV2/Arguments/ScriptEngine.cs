/*
 * Holds the arguments for script load and unload events. Loading adds a PluginScriptLoadType
 * beside the filename, while unloading carries the filename alone. Neither has EatData or a
 * setter, so handlers cannot change either object.
 */
using ZensaLix.Plugins.ApiV2.Enumerators;

namespace ZensaLix.Plugins.ApiV2.Arguments.ScriptEngine
{
    /// <summary>
    /// Arguments of the EngineScriptLoad event.
    /// </summary>
    public class EngineScriptLoadArgs
    {
        public EngineScriptLoadArgs(string filename, PluginScriptLoadType loadType)
        {
            this.Filename = filename;
            this.LoadType = loadType;
        }

        public string Filename { get; }

        public PluginScriptLoadType LoadType { get; }
    }

    /// <summary>
    /// Arguments of the EngineScriptUnload event.
    /// </summary>
    public class EngineScriptUnloadArgs
    {
        public EngineScriptUnloadArgs(string filename)
        {
            this.Filename = filename;
        }

        public string Filename { get; }
    }
}
