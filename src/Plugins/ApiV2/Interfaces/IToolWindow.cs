namespace ZensaLix.Plugins.ApiV2.Interfaces
{
    /// <summary>
    /// A tool window.
    /// </summary>
    public interface IToolWindow : IWindow
    {
    }
}
