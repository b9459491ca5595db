using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.Common.DataComparer
{
    /// <summary>
    /// Helpers that align the samples of a replayed sequence with those of its reference.
    /// </summary>
    public static class Comparer
    {
        /// <summary>
        /// The checked samples that lie within the time of the reference (plus the allowed shift).
        /// </summary>
        public static List<SequencePoint<T>> CutTail<T>(List<SequencePoint<T>> reference, List<SequencePoint<T>> @checked)
        {
            var end = reference.Last().TimeStamp + TestPlayerComparer.MaxSampleShiftInMs;
            return @checked.Where(p => p.TimeStamp <= end).ToList();
        }

        /// <summary>
        /// The samples within the allowed time shift around the time stamp.
        /// </summary>
        public static List<SequencePoint<T>> GetWindow<T>(List<SequencePoint<T>> points, double timeStamp)
        {
            return points.Where(p => Math.Abs(p.TimeStamp - timeStamp) <= TestPlayerComparer.MaxSampleShiftInMs).ToList();
        }

        /// <summary>
        /// Drops the samples inside runs of equal values, keeping the first and the last of each run,
        /// so that the sequence keeps its shape with fewer samples.
        /// </summary>
        public static List<SequencePoint<T>> SquashPoints<T>(List<SequencePoint<T>> points)
        {
            var comparer = EqualityComparer<T>.Default;
            return points.Where((p, i) => i == 0 || i == points.Count - 1
                || !comparer.Equals(p.Value, points[i - 1].Value) || !comparer.Equals(p.Value, points[i + 1].Value)).ToList();
        }

        /// <summary>
        /// The values of the checked sequence at the time stamps of the reference, interpolated between
        /// the checked samples around each of them (the first or last value outside the checked time).
        /// </summary>
        public static List<SequencePoint<T>> Interpolate<T>(List<SequencePoint<T>> reference, List<SequencePoint<T>> @checked,
            Func<T, T, double, T> interpolate)
        {
            var result = new List<SequencePoint<T>>(reference.Count);
            var next = 0;
            foreach (var point in reference)
            {
                while (next < @checked.Count && @checked[next].TimeStamp < point.TimeStamp)
                {
                    next++;
                }

                T value;
                if (next == 0)
                {
                    value = @checked[0].Value;
                }
                else if (next == @checked.Count)
                {
                    value = @checked[@checked.Count - 1].Value;
                }
                else
                {
                    var before = @checked[next - 1];
                    var after = @checked[next];
                    value = interpolate(before.Value, after.Value, (point.TimeStamp - before.TimeStamp) / (after.TimeStamp - before.TimeStamp));
                }

                result.Add(new SequencePoint<T>(point.TimeStamp, value));
            }

            return result;
        }

        /// <summary>
        /// Adds interpolated samples so that each interval between samples is split into density parts.
        /// </summary>
        public static List<SequencePoint<T>> Interpolate<T>(List<SequencePoint<T>> points, Func<T, T, double, T> interpolate, int density)
        {
            var result = new List<SequencePoint<T>>();
            for (var i = 0; i < points.Count - 1; i++)
            {
                for (var part = 0; part < density; part++)
                {
                    var factor = (double)part / density;
                    result.Add(new SequencePoint<T>(points[i].TimeStamp + (points[i + 1].TimeStamp - points[i].TimeStamp) * factor,
                        interpolate(points[i].Value, points[i + 1].Value, factor)));
                }
            }

            result.AddRange(points.Skip(Math.Max(0, points.Count - 1)));
            return result;
        }
    }
}
