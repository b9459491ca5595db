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
        /// The colour of the series' index as "#AARRGGBB": a shade above 0 lightens it a quarter towards white per step
        /// (the tasks of one segment), in turn over four shades.
        /// </summary>
        public static string GetColorString(int index, int shade, byte alpha = 255)
        {
            int rgb = Convert.ToInt32(GetColorString(index).Substring(1), 16);
            int lighten = Math.Abs(shade) % 4;
            Func<int, int> channel = c => c + (255 - c) * lighten / 4;
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", alpha, channel((rgb >> 16) & 0xFF), channel((rgb >> 8) & 0xFF), channel(rgb & 0xFF));
        }
    }
}
