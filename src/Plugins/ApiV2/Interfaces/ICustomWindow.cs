namespace ZensaLix.Plugins.ApiV2.Interfaces
{
    /// <summary>
    /// A custom window.
    /// </summary>
    public interface ICustomWindow : IWindow
    {
    }
}
