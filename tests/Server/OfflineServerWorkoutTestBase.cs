using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.Entities;

namespace Evvanor.Tests.Server
{
    /// <summary>
    /// A patient of the therapist and the workouts a therapist plans and a patient panel sends the results of. The
    /// workouts are saved from just behind the Sentinel check of the workout commits (storeWorkouts).
    /// </summary>
    public abstract class OfflineServerWorkoutTestBase : OfflineServerTestBase
    {
        protected const string PatientId = "patient1";

        protected OfflineServerWorkoutTestBase()
        {
            Server.CreatePatient(Serialization.SerializeToString(new Patient { ID = PatientId, Password = "PatientPass1", xSettings = "<Settings />" }),
                PatientId, AdminId, TherapistId, TherapistId, TherapistSession);
        }

        /// <summary>
        /// The results a patient panel records: one segment with one therapeutic task started at the given time.
        /// </summary>
        protected static XElement WorkoutResults(long taskStarted)
        {
            return new XElement("workout", new XElement("workoutSegment", new XElement("therapeuticTask", new XAttribute("TherapeuticTaskId", 7), new XAttribute("TimeStarted", taskStarted))));
        }

        protected long PlanWorkout(DateTime timePlanned)
        {
            var workout = new Workout(timePlanned.Ticks, "<WorkoutTemplate><therapeuticTask /></WorkoutTemplate>", Guid.NewGuid(), AdminId, TherapistId);
            Server.storeWorkouts(new List<Workout> { workout }, PatientId);
            return workout.ID;
        }

        /// <summary>
        /// What a patient panel sends to CommitWorkoutResults for one finished workout: the zipped results, a
        /// resource, the points, the summary and an analysis task for the therapist on the therapeutic task.
        /// </summary>
        protected static XElement ResultsOf(long workoutId, DateTime timeFinished, long taskStarted)
        {
            string zipped = Convert.ToBase64String(CompressionUtility.Zip(WorkoutResults(taskStarted).ToString()));
            return new XElement("Data", new XElement("patient", new XAttribute("Id", PatientId),
                new XElement("Results",
                    new XElement("Workout", new XAttribute("Id", workoutId), new XAttribute("TimeFinished", timeFinished.Ticks), new XAttribute("AvgAccuracy", 80), zipped),
                    new XElement("Resources", new XElement("Resource", new XAttribute("Id", "shot1"), Convert.ToBase64String(new byte[] { 1, 2, 3 }))),
                    new XElement("TotalPoints", "<TotalPoints />"),
                    new XElement("Summary", zipped),
                    new XElement("Tasks", new XElement("Task", new XAttribute("Type", "Analize"), new XAttribute("TherapeuticTaskTimeStarted", taskStarted))))));
        }
    }
}
