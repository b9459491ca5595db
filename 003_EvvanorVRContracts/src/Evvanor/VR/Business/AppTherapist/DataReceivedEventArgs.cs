/*
 * Event data pairing an IP endpoint with an XML element; neither value can be changed from outside
 * after construction.
 */
using System;
using System.Net;
using System.Xml.Linq;

namespace Evvanor.VR.Business.AppTherapist
{
    public class DataReceivedEventArgs: EventArgs
    {
        public IPEndPoint EndPoint { get; private set; }

        public XElement XData { get; private set; }

        /// <summary>
        /// Stores both arguments as given, without checking either for null.
        /// </summary>
        public DataReceivedEventArgs(IPEndPoint endPoint, XElement xData)
        {
            EndPoint = endPoint;

            XData = xData;
        }
    }
}
