namespace ZensaLix.Plugins.ApiV2.Interfaces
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
