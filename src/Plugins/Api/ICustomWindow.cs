namespace ZensaLix.Plugins.Api
{
    /// <summary>
    /// A custom window as a plugin sees it.
    /// </summary>
    public interface ICustomWindow
    {
        string Name { get; }
    }
}
