namespace ZensaLix.Plugins.Api
{
    /// <summary>
    /// The editbox settings.
    /// </summary>
    public interface IEditboxOptions
    {
        string TabCompleteSuffix { get; set; }
        string TabCompleteSuffixFirstWord { get; set; }
    }
}
