namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// A bullet-list item.
    /// </summary>
    public class TextLi : IText
    {
        public TextLi(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
