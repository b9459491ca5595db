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
    }
}
