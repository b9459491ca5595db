/*
 * Decides whether two double-valued time series match. Both point lists are squashed, the squashed
 * reference and the Interpolate blend are passed to Comparer.Interpolate, and the result is
 * checked in order: a constant-signal test, Pearson correlation, the gap between means, and
 * per-point differences. The first check that fails stops the run. Each check logs to the shared
 * Report. If the first pass fails, the reference is densified with Comparer.Interpolate(..., 3)
 * and the whole check runs again; a pass on that retry cancels the failed statuses logged so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Statistics;

namespace Evvanor.Common.DataComparer
{
    public class SequenceDouble : Sequence<double>
    {
        public SequenceDouble(List<double> timeStamps, List<double> values, string descriptiveHash) : base(timeStamps, values, descriptiveHash)
        {

        }

        public SequenceDouble(List<SequencePoint<double>> points, string descriptiveHash): base(points, descriptiveHash)
        {

        }

        /// <summary>
        /// Returns new instance of this seqence
        /// </summary>
        public override Sequence<double> Copy()
        {
            // Builds new lists of values and time stamps, so the copy does not share the point
            // list with this sequence.
            var values = Points.Select(p => p.Value).ToList();
            var timeStamp = Points.Select(p => p.TimeStamp).ToList();
            return new SequenceDouble(timeStamp, values, DescriptiveHash);
        }

        /// <summary>
        /// Checks if ordered lists of samples are similar
        /// </summary>
        public override bool AreValuesSimilar(Sequence<double> sequence)
        {
            //speed up for project specification
            var squashedCopied =  Comparer.SquashPoints(Points); 
            var squashedChecked = Comparer.SquashPoints(sequence.Points);

            // The squashed reference is compared with the result of Comparer.Interpolate, which is
            // paired with it index by index in the checks below.
            var copiedInterpolated = Comparer.Interpolate(squashedCopied, squashedChecked, Interpolate);
            var equal = AreValuesSimilar(squashedCopied, copiedInterpolated);
            if (!equal)
            {
                // This fallback runs only after a failure. The reference is resampled more densely
                // and then compared again.
                Report.AddLine("First checking: false, applying dense interpolation", ReportComponentStatus.FailedDetails);
                squashedCopied = Comparer.Interpolate(squashedCopied, Interpolate, 3);
                copiedInterpolated = Comparer.Interpolate(squashedCopied, squashedChecked, Interpolate);
                equal = AreValuesSimilar(squashedCopied, copiedInterpolated);
                // The failed first pass has already logged failed statuses, so they are cancelled
                // when the retry passes.
                if(equal)
                    Report.CancelPreviousFailedStatusesInComponents();  
            }

            return equal;
        }
        
        /// <summary>
        /// Uses floating point conversion from range (startRange, endRange)
        /// for timeFactor
        /// </summary>
        /// <returns>Interpolated value between startRange and endRange </returns>
        public static double Interpolate(double startRange, double endRange, double timeFactor)
        {
            // Straight linear blend. A factor of 0 gives startRange and 1 gives endRange; for
            // start 2, end 6 and factor 0.25 the result is 4 * 0.25 + 2 = 3.
            return (endRange - startRange) * timeFactor + startRange;
        }
        
        private bool AreValuesSimilar(List<SequencePoint<double>> reference, List<SequencePoint<double>> @checked) 
        {
            var refValues = reference.Select(r => r.Value).ToList();
            
            var checkedValues = @checked.Select(r => r.Value).ToList();

            // A constant reference has zero variance, which makes Pearson correlation undefined,
            // so it gets its own tolerance test instead.
            if (IsSignalConstant(refValues))
            {
                return AreConstantSignalsEqual(refValues, checkedValues);
            }
            
            if (!AreEqualByCorrelation(refValues, checkedValues))
                return false;
            
            if (!AreEqualByMean(refValues, checkedValues))
                return false;

            if (!AreEqualByDifferences(reference, @checked, 0.15))
                return false;

            return true;
        }

        private bool IsSignalConstant(List<double> signal, double accuracy = 0.0001D)
        {
            // Every value is measured against the first with an absolute tolerance of 0.0001. An
            // empty list counts as constant because All is true for no elements.
            var result = signal.All(r => Math.Abs(r - signal.First()) < accuracy);
            Report.AddLine($"Signal is constant: {result}");
            return result;
        }
        
        private bool AreConstantSignalsEqual(List<double> reference, List<double> @checked,  double accuracy = 0.0001D)
        {
            // The checked values are measured against the reference's first value, not their own,
            // so both series must sit at the same level. With a reference of all 5.0, checked
            // 5.00005 passes and 5.001 fails.
            var result = reference.All(r => Math.Abs(r - reference.First()) < accuracy)
                         && @checked.All(r => Math.Abs(r - reference.First()) < accuracy);
            
            Report.AddLine($"Signals equal by constant: {result}, first value: {reference.First()}", result);
            return result;
        }
        
        private bool AreEqualByCorrelation(List<double> reference, List<double> @checked, double threshold = 0.95D)
        {
            double corr = Correlation.Pearson(reference, @checked);
            // NaN comes up when either series has zero variance and counts as a failure. The
            // correlation must be strictly above 0.95.
            bool areEqual = !double.IsNaN(corr) && corr > threshold;
            Report.AddLine($"Equal by correlation: {areEqual}, corr value: {corr}, threshold: {threshold}",
                areEqual);
            
            return areEqual;
        }

        private bool AreEqualByMean(List<double> reference, List<double> @checked, double threshold = 0.05D)
        {
            double refMean = reference.Mean();
            double recMean = @checked.Mean();
            double difference = Math.Abs(refMean - recMean);

            // An absolute difference below 0.0001 passes before any scaling, so tiny scales cannot
            // blow the ratio up.
            if (difference < 0.0001D)
            {
                Report.AddLine($"Equal by mean: true, difference: {difference}, less than 0.0001", ReportComponentStatus.OK);
                return true;
            }
            
            // Example: refMean 10 and recMean 10.4 give a difference of 0.4. A reference spanning
            // 2..18 gives scale max(10, 16, 0.1) = 16, so 0.4 / 16 = 0.025, which is within 0.05
            // and passes.
            var scale = GetReferenceRange(reference);
            var differenceScaled = difference / scale;
            bool areEqual = differenceScaled <= threshold;

            Report.AddLine($"Equal by mean: {areEqual}, " +
                           $"differenceScaled: {differenceScaled}, threshold: {threshold}, " +
                           $"scale: {scale}, refMean: {refMean}, recMean: {recMean}, difference: {difference}",
                areEqual);
            
            return areEqual;
        }

        private bool AreEqualByDifferences(List<SequencePoint<double>> reference, List<SequencePoint<double>> @checked, double threshold = 0.15D)
        {
            var differences = GetDifferences(reference, @checked);
            
            var valueScale = GetReferenceRange(reference.Select(r => r.Value).ToList());

            // Every point must pass: a single difference above 15% of the reference scale fails
            // the whole sequence.
            var areEqual = !differences.Any(d => d / valueScale > threshold);

            Report.AddLine($"Equal by differences: {areEqual}", areEqual);

            if (!areEqual)
            {
                // These diagnostics are built only on failure, pairing each difference with its
                // reference and checked points by index.
                var eveything = differences.Select((diff, i) => new
                {
                    value = diff / valueScale,
                    index = i,
                    reference = reference[i],
                    @checked = @checked[i],
                    difference = diff
                }).ToList();
                
                var tooBigDifferences = eveything.Where(d => d.value > threshold)
                    .ToList();

                Report.AddLine($"Number of different samples: {tooBigDifferences.Count}", ReportComponentStatus.FailedDetails);
                foreach (var tooBigDifference in tooBigDifferences)
                {
                    // The window is taken around the same checked time stamp that GetDifferences
                    // used, so the logged samples are the candidates behind the reported minimum.
                    var window = Comparer.GetWindow(@checked, @checked[tooBigDifference.index].TimeStamp);
                    Report.AddLine($"Differences, tooBig: {tooBigDifference.value}, "+
                                   $"index: {tooBigDifference.index}, " +
                                   $"timeStamp: {tooBigDifference.reference.TimeStamp} "+
                                   $"ref: {tooBigDifference.reference.Value}, " +
                                   $"rec (origin sample): {tooBigDifference.@checked.Value}, " +
                                   $"threshold: {threshold}, " +
                                   $"scale: {valueScale}, " +
                                   $"origin difference: {tooBigDifference.difference}",
                        ReportComponentStatus.FailedDetails);
                    Report.AddLine("Used window:", ReportComponentStatus.FailedDetails);
                    foreach (var w in window)
                    {
                        Report.AddLine($"timeStamp: {w.TimeStamp}, value: {w.Value}, difference: {Math.Abs(tooBigDifference.reference.Value - w.Value)}",
                            ReportComponentStatus.FailedDetails);
                    }
                }
            }

            return areEqual;
        }

        private static List<double> GetDifferences(List<SequencePoint<double>> reference, List<SequencePoint<double>> @checked)
        {
            return reference
                .Select((referencePoint,i) => Comparer.GetWindow(@checked, @checked[i].TimeStamp).Min(w => Math.Abs(referencePoint.Value-w.Value)))
                .ToList();
        }

        private static double GetReferenceRange(List<double> reference)
        {
            var mean = reference.Mean();
            var scaleByRange = Math.Abs(reference.Max() - reference.Min()); 
            
            // The scale is max(mean, range, 0.1) capped at 100. Values 0..0.05 give the floor of
            // 0.1. Values -50..-40 give the range, 10, because a negative mean never wins. Values
            // 200..1000 would give 800 but are capped to 100.
            var scale = new[] {mean, scaleByRange, 0.1D}.Max();
            scale = new[] {scale, 100D}.Min();
            return scale;
        }
    }
}
