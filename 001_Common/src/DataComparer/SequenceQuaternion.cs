/*
 * Compares quaternion time series by how closely their orientations agree. AreValuesSimilar
 * squashes both sequences and passes them, with a Lerp-based blend, to Comparer.Interpolate.
 * CompareByDot then scores each reference point against the result at the same index by absolute
 * dot product, and if that misses the threshold it tries the best match in a time window. Unlike
 * the double comparison, there is no denser retry. Decompose splits a sequence into four scalar
 * series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Evvanor.Common.DataComparer
{
    public class SequenceQuaternion : Sequence<Quaternion>
    {
        public SequenceQuaternion(List<double> timeStamps, List<Quaternion> values, string descriptiveHash) :
            base(timeStamps, values, descriptiveHash)
        {
        }

        public SequenceQuaternion(List<SequencePoint<Quaternion>> points, string descriptiveHash): base(points, descriptiveHash)
        {
            
        }

        /// <summary>
        /// Breaks up sequence into his components
        /// </summary>
        /// <returns>x,y,z,w components</returns>
        public List<List<SequencePoint<double>>> Decompose()
        {
            // The components come out in X, Y, Z, W order, each keeping its point's time stamp.
            return new List<List<SequencePoint<double>>>
            {
                Points.Select(p => new SequencePoint<double>(p.TimeStamp, p.Value.X)).ToList(),
                Points.Select(p => new SequencePoint<double>(p.TimeStamp, p.Value.Y)).ToList(),
                Points.Select(p => new SequencePoint<double>(p.TimeStamp, p.Value.Z)).ToList(),
                Points.Select(p => new SequencePoint<double>(p.TimeStamp, p.Value.W)).ToList(),
            };
        }

        /// <summary>
        /// Returns new instance of this seqence
        /// </summary>
        public override Sequence<Quaternion> Copy()
        {
            var values = Points.Select(p => new Quaternion(p.Value.X, p.Value.Y, p.Value.Z, p.Value.W)).ToList();
            var timeStamp = Points.Select(p => p.TimeStamp).ToList();
            return new SequenceQuaternion(timeStamp, values, DescriptiveHash);
        }

        /// <summary>
        /// Checks if ordered lists of samples are similar
        /// </summary>
        public override bool AreValuesSimilar(Sequence<Quaternion> sequence)
        {
            var squashedCopied = Comparer.SquashPoints(Points);
            var squashedChecked = Comparer.SquashPoints(sequence.Points);

            var copiedInterpolated = Comparer.Interpolate(squashedCopied, squashedChecked, Interpolate);
            return CompareByDot(squashedCopied, copiedInterpolated);
        }

        private bool CompareByDot(List<SequencePoint<Quaternion>> reference, List<SequencePoint<Quaternion>> @checked, double threshold = 0.99)
        {
            var result = reference.Select((current, i) =>
            {
                var currentDot = SimilarByDot(current, @checked[i]);
                if (currentDot < threshold)
                {
                    //fail on current check
                    var window = Comparer.GetWindow(@checked, @checked[i].TimeStamp);
                    // A point that misses at its own index still passes if any sample in the
                    // window around that time stamp reaches the threshold.
                    currentDot = window.Max(w => SimilarByDot(current, w));
                    if(currentDot < threshold)
                        AddWindowReport($"by dot", currentDot, i, current, @checked[i], window, SimilarByDot);
                }
                return currentDot >= threshold;
            }).All(equal => equal);
            
            Report.AddLine($"Equal by dot: {result}, threshold: {threshold}", result);
            
            return result;
        }
        
        public static Quaternion Interpolate(Quaternion quaternion1, Quaternion quaternion2, double amount)
        {
            // System.Numerics Lerp blends and normalizes the result. The amount is narrowed to
            // float.
            return Quaternion.Lerp(quaternion1, quaternion2, (float) amount);
        }

        public static double SimilarByDot(SequencePoint<Quaternion> reference, SequencePoint<Quaternion> @checked)
        {
            // The absolute value is taken because q and -q are the same rotation. For unit
            // quaternions the dot is cos(θ/2) of the angle between them, so the 0.99 threshold
            // allows about 16 degrees.
            return Math.Abs(Quaternion.Dot(reference.Value, @checked.Value));
        }
    }
}
