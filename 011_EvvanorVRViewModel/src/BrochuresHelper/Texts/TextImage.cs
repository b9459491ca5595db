namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// An image in a brochure page section: its caption and the path of the image file.
    /// </summary>
    public class TextImage : IText
    {
        public TextImage(string text, string imgPath)
        {
            Text = text;
            ImgPath = imgPath;
        }

        public string Text { get; }

        public string ImgPath { get; }
    }
}
