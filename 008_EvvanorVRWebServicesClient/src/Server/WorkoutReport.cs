/*
 * Builds a live view of one workout from the workout record and the report segments gathered from
 * its statistics. Results arrive as XML and are applied through AddStatistics, which hands each
 * "workoutSegment" element to WorkoutReportSegment.CreateOrUpdateSegment. The state properties
 * (IsLoading, IsRunning, current task and segment) are all derived on each read from the tasks
 * nested inside those segments. Segments builds a fresh SegmentOutliner timeline on every access:
 * reported segments first, then, while the workout is unfinished, template segments not yet
 * reported. Each outline's start chains off the previous outline's end.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient._TrainingRoom;

namespace Evvanor.VR.WebServicesClient.Server
{
    public class WorkoutReport
    {
        public class SegmentOutliner
        {
            public SegmentOutliner(WorkoutReport parent)
            {
                WorkoutReport = parent;
                // Reported segments come first, in the collection's enumeration order, so their
                // real times anchor the start of the timeline.
                Segments = WorkoutReport.WorkoutReportSegments.Select(reportSegment => new SegmentOutline(this, reportSegment.Id)).
                    ToList();
                // Only an unfinished workout gets its remaining template segments appended as
                // planned entries.
                if (!WorkoutReport.Workout.IsFinished)
                    Segments.AddRange(WorkoutReport.Workout.WorkoutTemplate.Segments.Where(
                        segment => !WorkoutReport.WorkoutReportSegments.Any(s => s.Id == segment.Id)).Select(
                            segment => new SegmentOutline(this, segment.Id)));
            }

            public WorkoutReport WorkoutReport { get; private set; }

            public List<SegmentOutline> Segments { get; private set; }
        }

        public class SegmentOutline
        {
            private SegmentOutliner _parent;
            private WorkoutSegment _workoutSegment;
            private WorkoutReportSegment _workoutReportSegment;

            public SegmentOutline(SegmentOutliner parent, Guid segmentId)
            {
                _parent = parent;
                _workoutSegment =
                    _parent.WorkoutReport.Workout.WorkoutTemplate.Segments.SingleOrDefault(segment => segment.Id == segmentId);
                _workoutReportSegment =
                    _parent.WorkoutReport.WorkoutReportSegments.SingleOrDefault(segment => segment.Id == segmentId);
            }

            public DateTime Start
            {
                get
                {
                    // Index 0 asks for element -1, and ElementAtOrDefault returns null for it, so
                    // the first outline falls back to its own TimeFrom, or MinValue without a
                    // report segment.
                    var previous = _parent.Segments.ElementAtOrDefault(Index - 1);
                    return previous != null ? previous.End : _workoutReportSegment?.TimeFrom ?? DateTime.MinValue;
                }
            }

            public DateTime End
            {
                get
                {
                    // A reported segment uses its predicted end. A planned one ends Duration
                    // minutes after its start. For example, if the previous outline ends at 10:20
                    // and a 15-minute template segment follows, it runs from 10:20 to 10:35.
                    return _workoutReportSegment?.PredictedTimeTo ?? Start.AddMinutes(_workoutSegment.Duration);
                }
            }

            public int Index
            {
                get
                {
                    // Finds this outline by position in the parent's list, so Start recurses back
                    // through every earlier outline.
                    return _parent.Segments.IndexOf(this);
                }
            }

            public WorkoutSegment.SegmentTypes Type
            {
                get
                {
                    // The template type is preferred, and the reported segment's type is used when
                    // the template has no matching segment.
                    return _workoutSegment?.Type ?? _workoutReportSegment.Type;
                }
            }

        }


        private BlockingCollection<WorkoutReportSegment> _workoutSegments = new BlockingCollection<WorkoutReportSegment>();

        public WorkoutReport(Workout workout)
        {
            // The workout must be set before AddStatistics, because AddStatistics writes
            // TimeFinished onto it.
            UpdateWorkout(workout);
            if (!string.IsNullOrEmpty(workout.xResults))
            {
                // decompress xResults
                XElement xResults = CompressionUtility.Unzip(workout.xResults);
                // TimeFinished is used as tick count for the timestamp passed to every segment
                // update.
                AddStatistics(xResults, new DateTime(workout.TimeFinished));
            }
        }

        public WorkoutReport(long workoutId)
        {
            // TimePlanned doubles as the workout id, and WorkoutId reads it back.
            var workout = new Workout() { TimePlanned = workoutId };
            UpdateWorkout(workout);
        }

        public Workout Workout { get; private set; }


        public DateTime WorkoutTimeStarted
        {
            get
            {
                var firstOrDefault = TherapeuticTasks.FirstOrDefault();
                return firstOrDefault == null ? DateTime.MinValue : firstOrDefault.TimeStarted;
            }
        }

        public DateTime WorkoutTimeTo
        {
            get
            {
                // MaxValue stands for an open end when no outline exists.
                return Segments.Any() ? Segments.Last().End : DateTime.MaxValue;
            }
        }

        public bool IsRunning
        {
            get
            {
                return !Workout.IsFinished && !IsLoading;
            }
        }

        public bool IsLoading
        {
            get
            {
                // The workout counts as loading until at least one therapeutic task has been
                // reported, which also keeps IsRunning false.
                return !TherapeuticTasks.Any();
            }
        }

        public TherapeuticTaskResults CurrentlyRunningTask
        {
            get
            {
                // The most recently enumerated task is taken to be the running one.
                return !IsRunning ? null : TherapeuticTasks.Last();
            }
        }

        public WorkoutSegment CurrentlyRunningSegment
        {
            get
            {
                // With no running task the compared id is null, so no template segment matches and
                // null is returned.
                return Workout.WorkoutTemplate.Segments.SingleOrDefault(s => s.Id == CurrentlyRunningTask?.SegmentId);
            }
        }

        public List<SegmentOutline> Segments
        {
            get
            {
                // A new outliner is built per call, so separate reads return separate outline
                // objects.
                return new SegmentOutliner(this).Segments;
            }
        }

        public IEnumerable<WorkoutPause> Pauses
        {
            get
            {
                // Collects segment-level pauses together with the pauses of every task report
                // inside each segment.
                return WorkoutReportSegments.SelectMany(segment => segment.Pauses.Concat(segment.TherapeuticTaskReports.SelectMany(ttr => ttr.Pauses)));
            }
        }

        public IEnumerable<TherapeuticTaskResults> TherapeuticTasks
        {
            get
            {
                return
                    WorkoutReportSegments.SelectMany(
                        segment => segment.TherapeuticTaskReports.SelectMany(ttreport => ttreport.TherapeuticTasks));
            }
        }

        public BlockingCollection<WorkoutReportSegment> WorkoutReportSegments
        {
            get { return _workoutSegments ?? (_workoutSegments = new BlockingCollection<WorkoutReportSegment>()); }
        }

        public long WorkoutId
        {
            get { return Workout.TimePlanned; }
        }

        public void UpdateWorkout(Workout newWorkout)
        {
            if (Workout != null && Workout.IsFinished)
            {
                // A finished workout is normally not replaced silently. A template refresh keeps
                // the old finish time, and any other case reports an exception. In both cases the
                // new workout is still assigned.
                if (Workout.IsUninitializedAndNeedsUpdatingWorkoutTemplate)
                    newWorkout.TimeFinished = Workout.TimeFinished;
                else
                    ExceptionHandler.Handle(new Exception("Updating finished workout"), "uw(W n)", newWorkout.Serialize());
            }
            Workout = newWorkout;
        }

        public void AddStatistics(XElement xWorkoutResults, DateTime timeStamp)
        {
            // TimeFinished is taken from the results only when the attribute is present, so
            // partial updates leave it unchanged.
            if (xWorkoutResults.Attribute("TimeFinished") != null)
            {
                Workout.TimeFinished = (long)xWorkoutResults.Attribute("TimeFinished");
            }

            foreach (var xSegment in xWorkoutResults.Elements("workoutSegment"))
            {
                WorkoutReportSegment.CreateOrUpdateSegment(this, xSegment, timeStamp);
            }
        }
    }
}
