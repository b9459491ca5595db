namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// A third-level heading.
    /// </summary>
    public class TextH3 : IText
    {
        public TextH3(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
