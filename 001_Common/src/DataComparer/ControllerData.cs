/*
 * Reads a controller recording from XML into timed frames, each holding its item elements and an
 * availability flag, and reads the target frame rate from the root. Timestamps are shifted so the
 * first frame sits at zero, and a frame with no values at the finish time closes the list.
 * Grouping the frames into sequences is inherited from TestRunData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.Common.DataComparer
{
    public class ControllerData : TestRunData
    {
        public int TargetFPS { get; private set; }

        public static ControllerData Parse(string path) => Parse(XElement.Parse(File.ReadAllText(path)));

        /// <summary>
        /// Hides the base Parse so that the result also carries TargetFPS. First() throws when
        /// there is no frame element. Example: a first T of 12.5, a frame at 13.0 and a
        /// timeFinished of 20 give stamps 0, 0.5 and 7.5.
        /// </summary>
        public static new ControllerData Parse(XElement xContent)
        {
            var result = new ControllerData
            {
                TargetFPS = Convert.ToInt32(xContent.Attribute("targetFPS").Value, CultureInfo.InvariantCulture)
            };
            var timeStarted = Convert.ToDouble(xContent.Elements("frame").First().Attribute("T").Value,
                CultureInfo.InvariantCulture);
            result.Frames = xContent.Elements("frame")
                .Select(xFrame => new ControllerFrame(xFrame, timeStarted))
                .Append(ControllerFrame.GetEmptyLastFrame(Convert.ToDouble(xContent.Element("timeFinished").Value, CultureInfo.InvariantCulture) - timeStarted))
                .ToList();

            return result;
        }

        public class ControllerFrame : ITestRunFrame
        {
            public ControllerFrame(XElement xFrame, double offsetTime)
            {
                TimeStamp = Convert.ToDouble(xFrame.Attribute("T").Value, CultureInfo.InvariantCulture) - offsetTime;
                Values = xFrame.Elements("item").ToList();
                // Convert.ToBoolean accepts true or false text in any case and throws
                // FormatException on anything else.
                IsAvailable = Convert.ToBoolean(xFrame.Attribute("Available").Value);
            }

            /// <summary>
            /// The closing frame has no items, so it adds nothing to the grouped sequences, and it
            /// is marked unavailable.
            /// </summary>
            private ControllerFrame(double timeFinished)
            {
                TimeStamp = timeFinished;
                Values = new List<XElement>();
                IsAvailable = false;
            }

            public static ControllerFrame GetEmptyLastFrame(double timeFinished)
            {
                return new ControllerFrame(timeFinished);
            }

            public double TimeStamp { get; private set; }
            public List<XElement> Values { get; private set; }
            public bool IsAvailable { get; }
        }
    }
}
