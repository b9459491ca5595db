/*
 * Reads a test run recording from XML into frames of item elements whose timestamps are relative
 * to the first frame, closed by an empty frame at the finish time. AsSequences regroups the items
 * across frames by their Name attribute. It turns each group into a typed sequence chosen by the
 * first item's Type attribute, parsing vector and quaternion text on the way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Xml.Linq;
using Evvanor.VR.Entities;

namespace Evvanor.Common.DataComparer
{
    public class TestRunData
    {
        private List<TestRunSequence> asSequences;
        public IEnumerable<ITestRunFrame> Frames { get; protected set; }

        /// <summary>
        /// Built on first access and cached, so a later change to Frames is not reflected. Items
        /// named alike in frames at 0 and 0.5 become one sequence with those two stamps. An item
        /// without a Name attribute throws.
        /// </summary>
        public List<TestRunSequence> AsSequences => asSequences ?? (asSequences = Frames
            .SelectMany(frame => frame.Values.Select(value => new {value, frame.TimeStamp}))
            .GroupBy(x => x.value.Attribute("Name").Value)
            .ToDictionary(g => g.Key, g => g.ToList())
            .Select(groupedItem => new TestRunSequence(groupedItem.Key, GetSequence(
                groupedItem.Value.Select(i => i.TimeStamp).ToList(),
                groupedItem.Value.Select(i => i.value).ToList())
            )).ToList());

        public static TestRunData Parse(string path) => Parse(XElement.Parse(File.ReadAllText(path)));

        public static TestRunData Parse(XElement xContent)
        {
            var result = new TestRunData();
            var timeStarted = Convert.ToDouble(xContent.Elements("frame").First().Attribute("T").Value,
                CultureInfo.InvariantCulture);
            // Example: a first T of 3.0 and a timeFinished of 8.0 put the closing frame at 5.0.
            // First() throws if there are no frames.
            result.Frames = xContent.Elements("frame")
                .Select(xFrame => new TestRunFrame(xFrame, timeStarted))
                .Append(TestRunFrame.GetEmptyLastFrame(Convert.ToDouble(xContent.Element("timeFinished").Value, CultureInfo.InvariantCulture) - timeStarted))
                .ToList();

            return result;
        }

        private static ISequence GetSequence(List<double> time, List<XElement> values)
        {
            // Only the first item's Type picks the parser for the whole group, so a group with
            // mixed types fails when a later value cannot be converted.
            var type = values.First().Attribute("Type").Value;
            var name = values.First().Attribute("Name").Value;

            switch (type)
            {
                case "Vector3":
                    return new SequenceVector3(time, values.Select(v => ParseVector(v)).ToList(), name);
                case "Quaternion":
                    return new SequenceQuaternion(time, values.Select(v => ParseQuaternion(v)).ToList(), name);
                case "bool":
                    // The XElement bool cast reads true, false, 1 or 0, which are then stored as 1
                    // or 0.
                    return new SequenceNominal(time, values.Select(v => Convert.ToInt32((bool) v)).ToList(), name);
                case "enum":
                    // Enum values must be stored as integer text for the int cast to succeed.
                    return new SequenceNominal(time, values.Select(v => (int) v).ToList(), name);
                case "int":
                // Both int and float items become double sequences.
                case "float":
                    return new SequenceDouble(time, values.Select(v => (double) v).ToList(), name);
            }

            throw new ArgumentException("Value is not supported: " + type);
        }

        private static Vector3 ParseVector(XElement vector)
        {
            // Text such as "(1.5, 2, 3)" loses its parentheses and splits into "1.5", " 2" and "
            // 3". The invariant culture keeps the dot as the decimal separator, and fewer than
            // three parts throw.
            var values = vector.Value.Trim('(', ')').Split(',');
            return new Vector3(
                Convert.ToSingle(values[0], CultureInfo.InvariantCulture),
                Convert.ToSingle(values[1], CultureInfo.InvariantCulture),
                Convert.ToSingle(values[2], CultureInfo.InvariantCulture));
        }

        private static Quaternion ParseQuaternion(XElement quaternion)
        {
            var values = quaternion.Value.Trim('(', ')').Split(',');
            // Components are read in text order as x, y, z, w.
            return new Quaternion(
                Convert.ToSingle(values[0], CultureInfo.InvariantCulture),
                Convert.ToSingle(values[1], CultureInfo.InvariantCulture),
                Convert.ToSingle(values[2], CultureInfo.InvariantCulture),
                Convert.ToSingle(values[3], CultureInfo.InvariantCulture));
        }

        public class TestRunFrame : ITestRunFrame
        {
            public TestRunFrame(XElement xFrame, double offsetTime)
            {
                TimeStamp = Convert.ToDouble(xFrame.Attribute("T").Value, CultureInfo.InvariantCulture) -
                            offsetTime;
                Values = xFrame.Elements("item").ToList();
            }

            /// <summary>
            /// Has no items, so it contributes nothing to AsSequences.
            /// </summary>
            private TestRunFrame(double timeFinished)
            {
                TimeStamp = timeFinished;
                Values = new List<XElement>();
            }

            public static TestRunFrame GetEmptyLastFrame(double timeFinished)
            {
                return new TestRunFrame(timeFinished);
            }

            public double TimeStamp { get; private set; }
            public List<XElement> Values { get; private set; }
        }

        public interface ITestRunFrame
        {
            double TimeStamp { get; }
            List<XElement> Values { get; }
        }
    }
}
