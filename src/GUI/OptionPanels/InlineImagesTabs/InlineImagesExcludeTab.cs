namespace ZensaLix.GUI.OptionPanels.InlineImagesTabs
{
    /// <summary>
    /// Page of the channels and users that never get inline images: the same list as the
    /// emoticons page's.
    /// </summary>
    internal class InlineImagesExcludeTab : EmoticonsTabs.EmoticonsExclude
    {
        internal InlineImagesExcludeTab()
        {
            Name = "InlineImagesExcludeTab";
        }
    }
}
