namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// A first-level heading.
    /// </summary>
    public class TextH1 : IText
    {
        public TextH1(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
