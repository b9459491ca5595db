namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// A numbered arrow drawn on a brochure screenshot: where it points (in screenshot pixels),
    /// its rotation in degrees, its number and the description printed beside the screenshot.
    /// </summary>
    public class ScreenshotAnnotation
    {
        public ScreenshotAnnotation(int x, int y, int rotation, string number, string description)
        {
            RealX = x;
            RealY = y;
            Rotation = rotation;
            Number = number;
            Description = description;
        }

        public int RealX { get; }

        public int RealY { get; }

        public int Rotation { get; }

        public string Number { get; }

        public string Description { get; }
    }
}
