namespace ZensaLix.GUI.Controls
{
    /// <summary>
    /// The formatting control codes in message text, as the characters Constants defines for
    /// them. RgbColour and RgbBackColour are both followed by six hex digits.
    /// </summary>
    internal enum IrcFormat
    {
        Bold = Constants.BoldChar,
        Color = Constants.ColorChar,
        RgbColour = Constants.ColorChar3,
        RgbBackColour = Constants.ColorChar2,
        NormalColor = Constants.StopTags,
        ReverseColor = Constants.ReverseChar,
        Italic = Constants.ItalicChar,
        Strikethrough = Constants.StrikeChar,
        Underline = Constants.UnderLineChar
    }
}
