using System;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A value of a statistic at a moment, with the XML it came with (XAdditionalInfo: the &lt;v t workoutId&gt; record of a report).
    /// </summary>
    public class DataPointEx
    {
        public DataPointEx(DateTime x, double y, XElement xData = null, XElement xAdditionalInfo = null)
        {
            X = x;
            Y = y;
            XData = xData;
            XAdditionalInfo = xAdditionalInfo;
        }

        public DateTime X { get; private set; }

        public double Y { get; private set; }

        public XElement XData { get; private set; }

        public XElement XAdditionalInfo { get; private set; }

        /// <summary>
        /// A value with how long the play it scores took (seconds) and its place in its series.
        /// </summary>
        public DataPointEx(DateTime x, double y, XElement xData, XElement xAdditionalInfo, int duration, int index)
            : this(x, y, xData, xAdditionalInfo)
        {
            Duration = duration;
            Index = index;
        }

        /// <summary>How long the play the value scores took, in seconds (0 when not known).</summary>
        public int Duration { get; private set; }

        public int Index { get; private set; }

        /// <summary>
        /// How many samples the value stands for (the c attribute of a report's &lt;v&gt; record; 0 when not known).
        /// </summary>
        public int SamplesCount
        {
            get { return (int?)XAdditionalInfo?.Attribute("c") ?? 0; }
        }
    }
}
