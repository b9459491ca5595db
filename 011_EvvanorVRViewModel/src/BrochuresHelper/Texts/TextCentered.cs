namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// A line of text centred on the page.
    /// </summary>
    public class TextCentered : IText
    {
        public TextCentered(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
