using System;

namespace Evvanor.Common.Utility
{
    /// <summary>
    /// Colours and line styles that tell the series of a chart apart, picked in turn by the series' index.
    /// </summary>
    public static class ColorProvider
    {
        private static readonly string[] Colors = { "#1F77B4", "#FF7F0E", "#2CA02C", "#D62728", "#9467BD", "#8C564B", "#E377C2", "#7F7F7F", "#BCBD22", "#17BECF" };

        /// <summary>Names of OxyPlot's LineStyle values.</summary>
        private static readonly string[] OxyLineStyles = { "Solid", "Dash", "Dot", "DashDot" };

        /// <summary>The same styles as WPF stroke dash arrays.</summary>
        private static readonly string[] LineStyles = { "1 0", "4 2", "1 2", "4 2 1 2" };

        public static string GetColorString(int index)
        {
            return Colors[Math.Abs(index) % Colors.Length];
        }

        public static string GetOxyLineStyle(int index)
        {
            return OxyLineStyles[Math.Abs(index) % OxyLineStyles.Length];
        }

        public static string GetLineStyle(int index)
        {
            return LineStyles[Math.Abs(index) % LineStyles.Length];
        }

        /// <summary>
        /// The colour of the index in one of its shades (0 the colour itself, 1 and 2 lighter ones: the tasks of a
        /// segment, the patients of a panel) with the opacity given, as #AARRGGBB.
        /// </summary>
        public static string GetColorString(int index, int shade, byte alpha = 255)
        {
            var argb = GetArgb(index, shade, alpha);
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", argb[0], argb[1], argb[2], argb[3]);
        }

        /// <summary>
        /// The colour of GetColorString(index, shade, alpha) as a WPF colour.
        /// </summary>
        public static System.Windows.Media.Color GetColor(int index, int shade = 0, byte alpha = 255)
        {
            var argb = GetArgb(index, shade, alpha);
            return System.Windows.Media.Color.FromArgb(argb[0], argb[1], argb[2], argb[3]);
        }

        private static byte[] GetArgb(int index, int shade, byte alpha)
        {
            int rgb = Convert.ToInt32(GetColorString(index).Substring(1), 16);
            double lighten = (Math.Abs(shade) % 3) / 3.0;
            Func<int, byte> channel = shift => (byte)Math.Round(((rgb >> shift) & 0xFF) + (255 - ((rgb >> shift) & 0xFF)) * lighten);
            return new[] { alpha, channel(16), channel(8), channel(0) };
        }
    }
}
