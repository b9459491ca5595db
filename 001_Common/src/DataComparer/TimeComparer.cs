/*
 * Timing checks used by the comparer: whether sample times match within a window, whether a
 * controller run kept its target frame rate, and how much longer a checked sequence lasts than its
 * reference.
 */
using System.Linq;
using Evvanor.Common.Utility;

namespace Evvanor.Common.DataComparer
{
    public static class TimeComparer
    {
        public static bool AreThereMatchingSamples(ISequence reference, ISequence @checked,
            double? windowTimeMs = null)
        {
            var windowTime = windowTimeMs ?? TestPlayerComparer.MaxSampleShiftInMs;
            // Every reference time needs some checked time strictly within the window. Extra
            // checked samples are allowed, and an empty reference passes.
            return reference.Time.All(t1 => @checked.Time.Any(t2 => System.Math.Abs(t1 - t2) < windowTime));
        }

        public static bool IsDeclaredFPSAchieved(ControllerData controllerData)
        {
            // For example, a TargetFPS of 60 gives an expected frame length of about 16.67 ms.
            var expectedFrameLengthInMs = 1000d / controllerData.TargetFPS;
            var intervalsWithoutBeginning = controllerData.Frames
                .Where(f => f.TimeStamp > TestPlayerComparer.InitialIgnoreOffsetInMs)
                .Select(f => f.TimeStamp).ToList().CalculateDifferences().ToList();

            bool AreMovingAveragesWithinDeviation(int windowSize, double maxMeanDeviation) => intervalsWithoutBeginning
                .GetMovingAverages(windowSize)
                .All(ma => ma > expectedFrameLengthInMs * (1 - maxMeanDeviation) &&
                           ma < expectedFrameLengthInMs * (1 + maxMeanDeviation));

            // At 60 FPS, moving averages over 30 intervals must lie strictly between 13.33 ms and
            // 20 ms, and averages over 60 intervals between 15 ms and 18.33 ms.
            return AreMovingAveragesWithinDeviation(controllerData.TargetFPS / 2, 0.2) && AreMovingAveragesWithinDeviation(controllerData.TargetFPS, 0.1);
        }

        public static (bool, double) IsEndingGlideTimeOk(ISequence reference, ISequence @checked)
        {
            var endGdlTimeTreshold = 350;
            var refTime = reference.Time.Last() - reference.Time.First();
            // This is how much longer the checked span is than the reference span. Last and First
            // throw on an empty time list.
            var checkedTime = @checked.Time.Last() - @checked.Time.First() - refTime;

            // The check passes when the checked span is at most 350 ms longer than the reference.
            // For example, a reference of 1000 ms and a checked span of 1400 ms gives 400 ms,
            // which fails.
            var timeOk = checkedTime <= 0 || checkedTime <= endGdlTimeTreshold;
            return (timeOk, checkedTime);
        }
    }
}
