namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// A second-level heading.
    /// </summary>
    public class TextH2 : IText
    {
        public TextH2(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
