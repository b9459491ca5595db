using System;
using System.Collections.ObjectModel;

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
    }
}
