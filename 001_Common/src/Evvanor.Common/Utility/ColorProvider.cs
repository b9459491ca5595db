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
    }
}
