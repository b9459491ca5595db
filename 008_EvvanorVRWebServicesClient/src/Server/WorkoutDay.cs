using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A day of a patient's calendar: the workouts planned or done on it and the notes assigned to it.
    /// </summary>
    public class WorkoutDay
    {
        public DateTime Date { get; set; }

        public ObservableCollection<Note> Notes { get; set; }

        public ObservableCollection<Workout> Workouts { get; set; }

        public bool IsSelected { get; set; }

        /// <summary>The day the entry stands for (its date without the time).</summary>
        public DateTime DayInfo
        {
            get { return Date.Date; }
        }

        public bool IsAnyWorkoutScheduled
        {
            get { return Workouts != null && Workouts.Any(w => !w.IsFinished); }
        }

        public bool IsAnyWorkoutFinished
        {
            get { return Workouts != null && Workouts.Any(w => w.IsFinished); }
        }

        /// <summary>The day of the month.</summary>
        public int Day
        {
            get { return Date.Day; }
        }
    }
}
