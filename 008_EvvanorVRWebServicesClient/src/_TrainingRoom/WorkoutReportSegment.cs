using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.WebServicesClient._TrainingRoom
{
    /// <summary>
    /// The results of a segment of a running or finished workout, as the patient panel reports them:
    /// &lt;workoutSegment Id HardwareType Type TimeStarted [TimeFinished]&gt;&lt;pauses&gt;&lt;pause/&gt;...&lt;/pauses&gt;&lt;therapeuticTask .../&gt;...
    /// </summary>
    public class WorkoutReportSegment
    {
        private BlockingCollection<WorkoutPause> _pauses;
        private BlockingCollection<TherapeuticTaskReport> _therapeuticTaskReports;

        /// <summary>
        /// Adds the segment to the workout's report, or brings the one it has up to date.
        /// </summary>
        public static void CreateOrUpdateSegment(WorkoutReport parent, XElement xSegment, DateTime timeStamp)
        {
            Guid id = (Guid)xSegment.Attribute("Id");
            WorkoutReportSegment segment = parent.WorkoutReportSegments.SingleOrDefault(s => s.Id == id);
            if (segment == null)
            {
                segment = new WorkoutReportSegment(parent, xSegment, id);
                parent.WorkoutReportSegments.Add(segment);
            }

            segment.Update(xSegment, timeStamp);
        }

        private WorkoutReportSegment(WorkoutReport parent, XElement xSegment, Guid id)
        {
            WorkoutReport = parent;
            Id = id;
            Device = new Device(StaticHelpers.ParseEnum((string)xSegment.Attribute("HardwareType"), HardwareType.Unknown));
            Type = StaticHelpers.ParseEnum((string)xSegment.Attribute("Type"), WorkoutSegment.SegmentTypes.Normal);
            TimeFrom = new DateTime((long)xSegment.Attribute("TimeStarted"));
        }

        public WorkoutReport WorkoutReport { get; private set; }

        public Guid Id { get; private set; }

        public Device Device { get; private set; }

        public WorkoutSegment.SegmentTypes Type { get; private set; }

        public DateTime TimeFrom { get; private set; }

        /// <summary>The end of the segment, or the time of the last report while it runs.</summary>
        public DateTime TimeTo { get; private set; }

        public bool IsFinished { get; private set; }

        /// <summary>
        /// When the segment ends: its end once finished, else its start plus the planned duration and the pauses so far.
        /// </summary>
        public DateTime PredictedTimeTo
        {
            get
            {
                if (IsFinished)
                {
                    return TimeTo;
                }

                int plannedMinutes = WorkoutReport.Workout.WorkoutTemplate?.Segments.SingleOrDefault(s => s.Id == Id)?.Duration ?? 0;
                TimeSpan pauses = new TimeSpan(Pauses.Sum(p => (p.TimeTo - p.TimeFrom).Ticks));
                return TimeFrom.AddMinutes(plannedMinutes).Add(pauses);
            }
        }

        public int Index
        {
            get { return WorkoutReport.WorkoutReportSegments.ToList().IndexOf(this); }
        }

        public BlockingCollection<WorkoutPause> Pauses
        {
            get { return _pauses ?? (_pauses = new BlockingCollection<WorkoutPause>()); }
        }

        public BlockingCollection<TherapeuticTaskReport> TherapeuticTaskReports
        {
            get { return _therapeuticTaskReports ?? (_therapeuticTaskReports = new BlockingCollection<TherapeuticTaskReport>()); }
        }

        private void Update(XElement xSegment, DateTime timeStamp)
        {
            IsFinished = xSegment.Attribute("TimeFinished") != null;
            TimeTo = IsFinished ? new DateTime((long)xSegment.Attribute("TimeFinished")) : timeStamp;

            if (xSegment.Element("pauses") != null)
            {
                foreach (XElement xPause in xSegment.Element("pauses").Elements("pause"))
                {
                    WorkoutPause.CreateOrUpdatePause(this, xPause, timeStamp);
                }
            }

            foreach (XElement xTherapeuticTask in xSegment.Elements("therapeuticTask"))
            {
                TherapeuticTaskReport.CreateOrUpdateReport(this, xTherapeuticTask, timeStamp);
            }
        }
    }
}
