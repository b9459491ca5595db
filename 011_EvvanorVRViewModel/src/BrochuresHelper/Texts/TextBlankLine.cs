namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// An empty line between brochure texts.
    /// </summary>
    public class TextBlankLine : IText
    {
        public string Text { get; } = string.Empty;
    }
}
