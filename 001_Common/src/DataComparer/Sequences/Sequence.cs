/*
 * Provides the shared base for typed time series that are compared against one another, holding
 * points and a parallel list of their timestamps and writing findings into a Report. IsSimilar
 * replaces the report on each call, runs the TimeComparer time checks and then the subtype's
 * AreValuesSimilar. The window report helpers let subtypes log a failed value together with the
 * nearby samples it was measured against.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.Common.DataComparer
{
    public abstract class Sequence<T> : ISequence
    {
        private Report _report;
        /// <summary>
        /// Created lazily with a default title, so helpers can log even before IsSimilar assigns a
        /// report.
        /// </summary>
        public Report Report { get => _report ?? (_report = new Report($"Base report for sequence")); set => _report = value; }
        public List<SequencePoint<T>> Points { get; protected set; }
        /// <summary>
        /// Mirrors the timestamps in Points; the constructors and UpdatePoints rebuild it.
        /// </summary>
        public List<double> Time { get; protected set; }

        public string DescriptiveHash { get; protected set; }
        protected Sequence()
        {
        }

        /// <summary>
        /// Pairs timestamps and values by index; lists of different length throw.
        /// </summary>
        protected Sequence(List<double> timeStamps, List<T> values, string descriptiveHash)
        {
            if (timeStamps.Count != values.Count)
            {
                throw new ArgumentException();
            }

            Points = timeStamps.Select((t, i) => new SequencePoint<T>(t, values[i])).ToList();
            Time = Points.Select(p => p.TimeStamp).ToList();
            DescriptiveHash = descriptiveHash;
        }
        protected Sequence(List<SequencePoint<T>> points, string descriptiveHash)
        {
            Points = points;
            Time = Points.Select(p => p.TimeStamp).ToList();
            DescriptiveHash = descriptiveHash;
        }

        /// <summary>
        /// Unlike the constructor, this does not compare counts: fewer values than timestamps throw
        /// on indexing, and extra values are ignored.
        /// </summary>
        public void UpdatePoints(List<double> timeStamps, List<T> values)
        {
            Points = timeStamps.Select((t, i) => new SequencePoint<T>(t, values[i])).ToList();
            Time = Points.Select(p=>p.TimeStamp).ToList();
        }

        public virtual bool IsSimilar(ISequence iSequence)
        {
            // A fresh report on each call, so only the latest comparison's lines remain.
            Report = new Report($"Report for {DescriptiveHash}:");
            // Runtime types must match exactly, so a derived instance never matches its base type.
            if (iSequence.GetType() != GetType())
            {
                Report.AddFailedLine($"Not equal: types, checked: {iSequence.GetType()}, this: {GetType()}");
                return false;
            }

            var sequence = (Sequence<T>) iSequence;
            // Empty sequences throw instead of being reported as a failure.
            if (Points.Count == 0 || sequence.Points.Count == 0)
            {
                throw new ArgumentException("Sequence contains no elements");
            }

            var matchingSamples = TimeComparer.AreThereMatchingSamples(this, sequence);
            Report.AddLine($"matching samples by time: {matchingSamples}", matchingSamples);

            var endingGlide = TimeComparer.IsEndingGlideTimeOk(this, sequence);
            Report.AddLine($"Is ending glide time ok: {endingGlide.Item1}", endingGlide.Item1);
            if (!endingGlide.Item1)
            {
                // The second tuple item is logged only when the glide check fails.
                Report.AddLine($"Glide time duration: {endingGlide.Item2}", ReportComponentStatus.FailedDetails);
            }

            // The non-short-circuit & still runs AreValuesSimilar after a time check has failed,
            // so its details reach the report as well.
            return matchingSamples & endingGlide.Item1 & AreValuesSimilar(sequence);
        }

        public abstract bool AreValuesSimilar(Sequence<T> sequence);

        public abstract Sequence<T> Copy();

        /// <summary>
        /// Logs a failed comparison of a reference point against a recorded point, followed by each
        /// window sample measured against the reference with similarityFunc.
        /// </summary>
        public void AddWindowReport<TT, TU>(string comparisonName, TU measurement, int index, SequencePoint<TT> current,
            SequencePoint<TT> @checked, List<SequencePoint<TT>> window, Func<SequencePoint<TT>, SequencePoint<TT>, TU> similarityFunc)
        {
            Report.AddLine($"Equal {comparisonName}: false", ReportComponentStatus.FailedDetails);
            Report.AddLine($"{comparisonName}, measurement: {measurement}, index: {index}, timeStamp: {current.TimeStamp} ref: {current.Value}, rec: {@checked.Value}",
                ReportComponentStatus.FailedDetails);
            AddWindowSamplesReport(current, window, similarityFunc);
        }

        /// <summary>
        /// Same as above, for comparisons that have no single recorded counterpart.
        /// </summary>
        public void AddWindowReport<TT, TU>(string comparisonName, TU measurement, int index, SequencePoint<TT> current,
            List<SequencePoint<TT>> window, Func<SequencePoint<TT>, SequencePoint<TT>, TU> similarityFunc)
        {
            Report.AddLine($"Equal {comparisonName}: false", ReportComponentStatus.FailedDetails);
            Report.AddLine($"{comparisonName}, measurement: {measurement}, index: {index}, timeStamp: {current.TimeStamp} ref: {current.Value}",
                ReportComponentStatus.FailedDetails);
            AddWindowSamplesReport(current, window, similarityFunc);
        }

        private void AddWindowSamplesReport<TT, TU>(SequencePoint<TT> current, List<SequencePoint<TT>> window, Func<SequencePoint<TT>, SequencePoint<TT>, TU> similarityFunc)
        {
            if (!window.Any())
            {
                Report.AddLine("There is no sample in window", ReportComponentStatus.FailedDetails);
            }
            else
            {
                // The printed indices are positions within the window, not within the sequence.
                foreach (var v in window.Select((w, i) =>
                    new {measurement = similarityFunc(current, w), value = w.Value, timeStamp = w.TimeStamp, i = i}))
                {
                    Report.AddLine(
                        $"window, measurement: {v.measurement}, index: {v.i}, timeStamp: {v.timeStamp}, window value: {v.value}",
                        ReportComponentStatus.FailedDetails);
                }
            }
        }
    }

    public class SequencePoint<T>
    {
        public SequencePoint(double timeStamp, T value)
        {
            TimeStamp = timeStamp;
            Value = value;
        }

        public double TimeStamp { get; set; }
        public T Value { get; set; }
    }
}
