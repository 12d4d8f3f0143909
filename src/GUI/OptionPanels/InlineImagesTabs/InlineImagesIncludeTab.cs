namespace ZensaLix.GUI.OptionPanels.InlineImagesTabs
{
    /// <summary>
    /// Page of the channels and users that always get inline images: the same list as the
    /// emoticons page's.
    /// </summary>
    internal class InlineImagesIncludeTab : EmoticonsTabs.EmoticonsInclude
    {
        internal InlineImagesIncludeTab()
        {
            Name = "InlineImagesIncludeTab";
        }
    }
}
