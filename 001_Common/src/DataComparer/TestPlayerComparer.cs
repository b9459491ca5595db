/*
 * Compares a reference test run with a checked run for the parts chosen in a TestFiles flag set.
 * It returns true only if every chosen comparison passes. Compare starts a new Report, then for
 * each flag asks the path provider for the reference path (true) and the checked path (false) and
 * calls the matching comparer. Results are joined with &=, so every chosen comparison still runs
 * after an earlier one fails. Each comparer adds sub-reports to the shared Report.
 * CompareSequences pairs sequences by DescriptiveHash and checks them in parallel, taking locker
 * around each report addition.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.Common.DataComparer
{
    public class TestPlayerComparer : ITestPlayerComparer
    {
        /// <summary>
        /// Serializes Report.Add calls made from the parallel query in CompareSequences.
        /// </summary>
        private object locker = new object();

        public Report Report
        {
            // The report is created on first read, so the Compare* methods can be called directly
            // without Compare and still have a report to add to.
            get => _report ?? (_report = new Report("Comparer report"));
            set => _report = value;
        }

        private Report _report;
        public static double MaxSampleShiftInMs = 60;
        /// <summary>
        /// Set once, when the type is initialized, from the starting value (120 ms). Later changes
        /// to MaxSampleShiftInMs do not update it.
        /// </summary>
        public static double ExtendedMaxSampleShiftInMs = MaxSampleShiftInMs * 2;
        /// <summary>
        /// TimeComparer.IsDeclaredFPSAchieved skips frames whose timestamp is at or below this
        /// offset.
        /// </summary>
        public static double InitialIgnoreOffsetInMs = 1500;

        public bool Compare(ITestPlayerComparerPathProvider pathProvider, TestFiles reportElements)
        {
            // Replaces any earlier report, so each call reports only its own comparisons.
            Report = new Report("Comparer report");
            var ret = true;

            if (reportElements.HasFlag(TestFiles.Controller))
            {
                ret &= CompareControllerSequences(pathProvider.GetControllerPath(true), pathProvider.GetControllerPath(false));
            }

            if (reportElements.HasFlag(TestFiles.Statistic))
            {
                ret &= CompareStatisticSequences(pathProvider.GetStatsPath(true), pathProvider.GetStatsPath(false));
            }

            if (reportElements.HasFlag(TestFiles.Image))
            {
                ret &= CompareImages(pathProvider.GetImagePath(true), pathProvider.GetImagePath(false), pathProvider.GetDiffImagePath());
            }

            if (reportElements.HasFlag(TestFiles.Scene))
            {
                ret &= CompareSceneSequences(pathProvider.GetScenePath(true), pathProvider.GetScenePath(false));
            }

            return ret;
        }

        public bool CompareControllerSequences(string controllerDataRefPath, string controllerDataCheckPath)
        {
            var refControllerData = ControllerData.Parse(controllerDataRefPath);
            var checkControllerData = ControllerData.Parse(controllerDataCheckPath);

            bool AreTimesSimilar()
            {
                var report = new Report("Report for time:");

                var targetFPSequals = refControllerData.TargetFPS == checkControllerData.TargetFPS;
                report.AddLine($"Target FPSs equal: {targetFPSequals}", targetFPSequals);
                var declaredFPSAchieved = TimeComparer.IsDeclaredFPSAchieved(checkControllerData);
                report.AddLine($"Declared fps achieved: {declaredFPSAchieved}", declaredFPSAchieved);
                Report.Add(report);

                return targetFPSequals && declaredFPSAchieved;
            }

            bool AreSequencesSimilar() =>
                CompareSequences(refControllerData.AsSequences.Select(s => s.Sequence).ToList(),
                    checkControllerData.AsSequences.Select(s => s.Sequence).ToList());

            // Uses the non-short-circuit &, so the sequence comparison and its reports still run
            // when the time check fails.
            return AreTimesSimilar() & AreSequencesSimilar();
        }

        public bool CompareStatisticSequences(string referenceStatisticPath, string checkedStatisticPath) =>
            CompareSequences(StatisticDataParser.Parse(referenceStatisticPath).Select(s => s.Sequence).ToList(),
                StatisticDataParser.Parse(checkedStatisticPath).Select(s => s.Sequence).ToList());

        public bool CompareSceneSequences(string referenceScenePath, string checkedScenePath)
        {
            var refData = TestRunData.Parse(referenceScenePath);
            var checkedData = TestRunData.Parse(checkedScenePath);

            Report.Add(new Report("Report for scene:"));
            return CompareSequences(refData.AsSequences.Select(s => s.Sequence).ToList(), checkedData.AsSequences.Select(s => s.Sequence).ToList());
        }

        public bool CompareSequences(IEnumerable<ISequence> referenceSequences,
            IEnumerable<ISequence> checkedSequences)
        {
            var referenceList = referenceSequences.ToList();
            var checkedList = checkedSequences.ToList();

            // A count mismatch fails at once, before any comparison. Equal counts alone do not
            // prove the hashes match; that is checked per sequence below.
            if (referenceList.Count() != checkedList.Count())
            {
                Report.AddFailedLine("Number of types in reference list doesn't match number of types in checked list");
                return false;
            }

            // Report.Add runs inside the predicate, so the order of sub-reports can differ from
            // list order. All may stop early on a false result, so some sequences may add no
            // report.
            return referenceList.AsParallel().AsOrdered().All(rs =>
            {
                var checkedSequence = checkedList.FirstOrDefault(s => s.DescriptiveHash == rs.DescriptiveHash);
                // A reference sequence with no checked sequence of the same DescriptiveHash fails.
                // If several checked sequences share a hash, only the first is used.
                var ret = checkedSequence != null && rs.IsSimilar(checkedSequence);
                lock (locker)
                {
                    Report.Add(rs.Report);
                }

                return ret;
            });
        }

        public bool CompareImages(string imgPath1, string imgPath2, string diffPath)
        {
            var similarity = ImageComparer.Compare(imgPath1, imgPath2, diffPath);
            // The comparison is strict. A similarity of 0.99995 passes, but exactly 0.9999 fails.
            var areSimilar = similarity > 0.9999;
            var report = new Report("Report for image comparer:");
            report.AddLine($"Images similarity: {similarity}");
            report.AddLine($"Images are similar: {areSimilar}", areSimilar);
            Report.Add(report);
            return areSimilar;
        }
    }
}
