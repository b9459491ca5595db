namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// A paragraph of brochure text.
    /// </summary>
    public class TextParagraph : IText
    {
        public TextParagraph(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
