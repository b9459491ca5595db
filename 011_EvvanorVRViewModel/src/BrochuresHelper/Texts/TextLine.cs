namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// A single line of text, kept on its own line.
    /// </summary>
    public class TextLine : IText
    {
        public TextLine(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
