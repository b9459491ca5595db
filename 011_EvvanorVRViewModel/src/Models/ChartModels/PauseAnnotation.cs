/*
 * Turns a workout's recorded pauses into gray rectangle annotations for charts. They can be built
 * from a whole workout report, one segment, a speed-task report or a single task result.
 * Overlapping raw pauses are merged first. For task reports the merged pauses are then cut at each
 * task's start time, so no rectangle spans two tasks, and pieces of 50 ms or less are dropped.
 * Every overload returns an empty sequence when it would yield more than 50 rectangles. TimeFrom
 * and TimeTo set the X extent, while callers set the Y extent afterwards through SetYAxisRange.
 */
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public class PauseAnnotation : RectangleAnnotationWithTextCollapsing, IAdjustableRectangleAnnotation, ICloneable
    {
        #region factory methods
        const int MaxNumberOfPauses = 50;   // arbitrary limitation to avoid too many annotations.

        /// <summary>
        /// Collects the annotations of every segment; the limit is checked again on the total, so
        /// many segments that are each under 50 can still yield nothing.
        /// </summary>
        public static IEnumerable<PauseAnnotation> GetPauseAnnotations(WorkoutReport workoutReport)
        {
            var pauses = workoutReport.WorkoutReportSegments.SelectMany(segment => GetPauseAnnotations(segment));
            if (pauses.Count() > MaxNumberOfPauses)     // don't show pauses if there are too many!
            {
                var reducedPauses = new List<PauseAnnotation>();
                return reducedPauses;
            }
            return pauses;
        }

        /// <summary>
        /// Segment-level pauses are only merged, not split, while each task report adds its own
        /// split pauses. The query is lazy, so Count() and each later enumeration rebuild the
        /// task-report annotations.
        /// </summary>
        public static IEnumerable<PauseAnnotation> GetPauseAnnotations(WorkoutReportSegment workoutReportSegment)
        {
            var pauses = mergePauses(workoutReportSegment.Pauses, false)
                                    .Concat(workoutReportSegment.TherapeuticTaskReports
                                         .SelectMany(ttReport => GetPauseAnnotations(ttReport, false)));
            if (pauses.Count() > MaxNumberOfPauses)     // don't show pauses if there are too many!
            {
                var reducedPauses = new List<PauseAnnotation>();
                return reducedPauses;
            }
            return pauses;
        }
        
        /// <summary>
        /// Any task type other than Speed yields an empty list before any merging takes place.
        /// </summary>
        public static IEnumerable<PauseAnnotation> GetPauseAnnotations(TherapeuticTaskReport therapeuticTaskReport, bool setSemiTransparent = false)
        {
            if (therapeuticTaskReport.TaskType != Evvanor.VR.Shared.TherapeuticTaskTypes.Speed)
            { return new List<PauseAnnotation>(); }    // only supported for speed tasks
            var pausesPreviousOrNext = dividePausesIntoTherapeuticTaskResults(
                                                    mergePauses(therapeuticTaskReport.Pauses, setSemiTransparent),
                                                    therapeuticTaskReport);
            // Splitting can leave pieces only a few milliseconds long, for example when a task
            // starts just after a pause ends; pieces of 50 ms or less are dropped here.
            var pauses = pausesPreviousOrNext.Where(p => p.Duration.TotalMilliseconds > 50);
            if (pauses.Count() > MaxNumberOfPauses)     // don't show pauses if there are too many!
            {
                var reducedPauses = new List<PauseAnnotation>();
                return reducedPauses;
            }
            return pauses;
        }

        /// <summary>
        /// Keeps the report's pauses that touch the result's interval, bounds inclusive. A pause
        /// ending exactly at TimeStarted is kept, as is one starting exactly at TimeTo.
        /// </summary>
        public static IEnumerable<PauseAnnotation> GetPauseAnnotations(TherapeuticTaskResults therapeuticTaskResults,
                                                                       bool setSemiTransparent = false)
        {
            var pauses = GetPauseAnnotations(therapeuticTaskResults.TherapeuticTaskReport, setSemiTransparent)
                                                                   .Where(pause => pause.TimeTo >= therapeuticTaskResults.TimeStarted
                                                                                && pause.TimeFrom <= therapeuticTaskResults.TimeTo);
            if (pauses.Count() > MaxNumberOfPauses)     // don't show pauses if there are too many!
            {
                var reducedPauses = new List<PauseAnnotation>();
                return reducedPauses;
            }
            return pauses;
        }

        /// <summary>
        /// Merges pauses in the order given. A pause whose start lies before the end of the latest
        /// merged pause that ends after it widens that pause instead of adding a new one. For
        /// example, 10:00–10:05 followed by 10:03–10:08 gives a single 10:00–10:08 annotation. A
        /// pause starting exactly at 10:05 stays separate, because the test is strict.
        /// </summary>
        static List<PauseAnnotation> mergePauses(IEnumerable<Evvanor.VR.WebServicesClient._TrainingRoom.WorkoutPause> pauses,
                                                 bool setSemiTransparent)
        {
            DateTime GetMax(DateTime dt1, DateTime dt2) // helper function.
            {
                return dt1 > dt2 ? dt1 : dt2;
            }
            var mergedPauses = new List<PauseAnnotation>();
            foreach (var pause in pauses)
            {
                var pauseOverlappingInTime = mergedPauses.LastOrDefault(e => e.TimeTo > pause.TimeFrom);
                if (pauseOverlappingInTime != null)
                {
                    // GetMax keeps a pause that lies wholly inside an earlier one from shortening
                    // it.
                    pauseOverlappingInTime.TimeTo = GetMax(pauseOverlappingInTime.TimeTo, pause.TimeTo);
                }
                else 
                {
                    mergedPauses.Add(new PauseAnnotation(pause, setSemiTransparent));
                }   
            }
            return mergedPauses;
        }

        /// <summary>
        /// Each merged pause is cut at every task start time that falls strictly inside it; pauses
        /// that contain no start time pass through unchanged.
        /// </summary>
        static List<PauseAnnotation> dividePausesIntoTherapeuticTaskResults(IEnumerable<PauseAnnotation> mergedPauses,
                                                                            TherapeuticTaskReport therapeuticTaskReport)
        {
            var pausesOverlappingWithTasks = new List<PauseAnnotation>();
            var timeStampsAtTasks = therapeuticTaskReport.TherapeuticTasks.Select(task => task.TimeStarted);
            foreach (var p in mergedPauses)
            {
                pausesOverlappingWithTasks.AddRange(p.Split(timeStampsAtTasks));
            }
            return pausesOverlappingWithTasks;
        }
        #endregion

        #region constructor & constructor-like methods
        PauseAnnotation(WorkoutPause workoutPause, bool setSemiTransparent = false):
            this(workoutPause.TimeFrom, workoutPause.TimeTo, setSemiTransparent)
        { }

        PauseAnnotation(DateTime timeFrom, DateTime timeTo, bool setSemiTransparent = false) :
            this(setSemiTransparent)
        {
            TimeFrom = timeFrom;
            TimeTo = timeTo;
        }

        /// <summary>
        /// Holds the shared styling; the semi-transparent fill uses alpha 0x64 so underlying series
        /// stay visible.
        /// </summary>
        PauseAnnotation(bool setSemiTransparent)
        {
            _isSemiTransparent = setSemiTransparent;
            Text = "▐▐";  // This seems to be ok even for small charts.
            Fill = _isSemiTransparent ? OxyColor.FromArgb(0x64, 80, 80, 80) : OxyColors.Gray;
            TextColor = OxyColors.White;
            Font = "Arial";
            FontSize = 4d;
            TextPadding = 1;
        }

        /// <summary>
        /// Copies only the times, TextPadding and transparency; styling is reapplied by the private
        /// constructor.
        /// </summary>
        public object Clone()
        {
            return new PauseAnnotation(_isSemiTransparent)
            {
                TimeFrom     = this.TimeFrom,
                TimeTo       = this.TimeTo,
                TextPadding  = this.TextPadding
            };
        }
        #endregion

        #region public methods and properties
        public DateTime TimeFrom
        {
            get { return _timeFrom; }
            set 
            {
                _timeFrom = value;
                // Converts to the DateTimeAxis double scale, so the rectangle lines up with charts
                // that use a DateTimeAxis.
                MinimumX = DateTimeAxis.ToDouble(value);
            }
        }
        DateTime _timeFrom;

        public DateTime TimeTo
        {
            get { return _timeTo; }
            set
            {
                _timeTo = value;
                MaximumX = DateTimeAxis.ToDouble(value);
            }
        }
        DateTime _timeTo;

        public TimeSpan Duration => TimeTo - TimeFrom;

        public void SetYAxisRange(double minY, double maxY)
        {
            MinimumY = minY;
            MaximumY = maxY;
        }
        #endregion

        #region private fields & splitting
        bool _isSemiTransparent;

        /// <summary>
        /// Only the last piece is split at each step, so timestamps must come in ascending order.
        /// For example, 10:00–10:10 split at 10:02 and 10:06 gives 10:00–10:02, 10:02–10:06 and
        /// 10:06–10:10. An earlier timestamp that lies inside an earlier piece leaves that piece
        /// whole.
        /// </summary>
        public IEnumerable<PauseAnnotation> Split(IEnumerable<DateTime> timeStamps)
        {
            var split = new List<PauseAnnotation>() { this };
            foreach (DateTime ts in timeStamps)
            {
                var pauseToSplit = split.Last();
                var splitPause = pauseToSplit.Split(ts);
                split.Remove(pauseToSplit);
                split.AddRange(splitPause);
            }
            return split;
        }

        public List<PauseAnnotation> Split(DateTime timeStamp)
        {
            var splitPause = new List<PauseAnnotation>();
            // The strict comparisons mean a timestamp on or outside either boundary returns this
            // same instance, not a clone.
            if (TimeFrom < timeStamp && TimeTo > timeStamp)
            { 
                var p1 = (PauseAnnotation)Clone();
                var p2 = (PauseAnnotation)Clone();
                p1.TimeTo   = timeStamp;
                p2.TimeFrom = timeStamp;
                splitPause.Add(p1);
                splitPause.Add(p2);
            } 
            else
            {
                splitPause.Add(this);
            }
            return splitPause;
        }
        #endregion
    }
}
