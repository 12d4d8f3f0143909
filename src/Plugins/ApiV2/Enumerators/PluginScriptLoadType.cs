namespace ZensaLix.Plugins.ApiV2.Enumerators
{
    /// <summary>
    /// Why a script engine is asked to load a script: first load, reload, or a new place in the
    /// load order.
    /// </summary>
    public enum PluginScriptLoadType
    {
        Loading,
        Reloading,
        ReOrder
    }
}
