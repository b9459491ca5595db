/*
 * Compares Vector3 time series by splitting both into X, Y and Z double series and running the
 * SequenceDouble similarity check on each pair of axes in turn. Each axis report is appended to
 * this Report, and the first axis that does not match ends the comparison with false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Evvanor.Common.DataComparer
{
    public class SequenceVector3 : Sequence<Vector3>
    {
        public SequenceVector3(List<double> timeStamps, List<Vector3> values, string descriptiveHash) : base(timeStamps, values, descriptiveHash)
        {
        }

        /// <summary>
        /// Returns new instance of this seqence
        /// </summary>
        public override Sequence<Vector3> Copy()
        {
            // Copies each vector into new lists, so this sequence's point list is not shared.
            var values = Points.Select(p => new Vector3(p.Value.X, p.Value.Y, p.Value.Z)).ToList();
            var timeStamp = Points.Select(p => p.TimeStamp).ToList();
            return new SequenceVector3(timeStamp, values, DescriptiveHash);
        }

        /// <summary>
        /// Breaks up sequence into his components
        /// </summary>
        /// <returns>x,y,z component</returns>
        public static List<List<SequencePoint<double>>> Decompose(List<SequencePoint<Vector3>> points)
        {
            return new List<List<SequencePoint<double>>>
            {
                 points.Select(p => new SequencePoint<double>(p.TimeStamp, p.Value.X)).ToList(),
                 points.Select(p => new SequencePoint<double>(p.TimeStamp, p.Value.Y)).ToList(),
                 points.Select(p => new SequencePoint<double>(p.TimeStamp, p.Value.Z)).ToList(),
            };
        }

        
        public List<List<SequencePoint<double>>> Decompose()
        {
            return Decompose(Points);
        }

        public override bool AreValuesSimilar(Sequence<Vector3> sequence)
        {
            var components = this.Decompose();
            var externalComponents = Decompose(sequence.Points);
            for(int i=0;i<components.Count;i++)
            {
                // The label "coord i" only names the axis in the nested report.
                var mySequence = new SequenceDouble(components[i], $"coord {i}");
                var externalSequence = new SequenceDouble(externalComponents[i], $"coord {i}");
                var equal = mySequence.AreValuesSimilar(externalSequence);
                Report.AddLine($"Comparing sequence {i}:");
                // The axis report is appended before the early return, so the details of a failing
                // axis are kept.
                Report.Add(mySequence.Report);

                if (!equal)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
