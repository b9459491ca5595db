using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.Utility;

namespace Evvanor.VR.WebServicesClient._TrainingRoom
{
    /// <summary>
    /// A pause of a workout, in a segment or a therapeutic task, as the patient panel reports it:
    /// &lt;pause TimeStarted [TimeFinished] [Type]/&gt; (a pause not yet finished lasts until the report's time stamp).
    /// </summary>
    public class WorkoutPause
    {
        public static void CreateOrUpdatePause(TherapeuticTaskReport parent, XElement xPause, DateTime timeStamp)
        {
            CreateOrUpdatePause(parent.Pauses, xPause, timeStamp);
        }

        public static void CreateOrUpdatePause(WorkoutReportSegment parent, XElement xPause, DateTime timeStamp)
        {
            CreateOrUpdatePause(parent.Pauses, xPause, timeStamp);
        }

        private static void CreateOrUpdatePause(BlockingCollection<WorkoutPause> pauses, XElement xPause, DateTime timeStamp)
        {
            DateTime timeFrom = new DateTime((long)xPause.Attribute("TimeStarted"));
            WorkoutPause pause = pauses.SingleOrDefault(p => p.TimeFrom == timeFrom);
            if (pause == null)
            {
                pause = new WorkoutPause(timeFrom, StaticHelpers.ParseEnum((string)xPause.Attribute("Type"), PauseTypes.Manual));
                pauses.Add(pause);
            }

            pause.IsFinished = xPause.Attribute("TimeFinished") != null;
            pause.TimeTo = pause.IsFinished ? new DateTime((long)xPause.Attribute("TimeFinished")) : timeStamp;
        }

        private WorkoutPause(DateTime timeFrom, PauseTypes type)
        {
            TimeFrom = timeFrom;
            Type = type;
        }

        public DateTime TimeFrom { get; private set; }

        public DateTime TimeTo { get; private set; }

        public bool IsFinished { get; private set; }

        public PauseTypes Type { get; private set; }

        public TimeSpan Duration
        {
            get { return TimeTo - TimeFrom; }
        }

        /// <summary>
        /// Whether the pause still holds the time of the task back: it is not finished and began in the task.
        /// </summary>
        public bool GetHasTimeModifyingPauseState(TherapeuticTaskResults task)
        {
            return !IsFinished && (task == null || TimeFrom >= task.TimeStarted);
        }
    }
}
