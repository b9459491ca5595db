namespace Evvanor.VR.OfflineServerLibrary.Utility
{
    /// <summary>
    /// The columns of a finished workout that its analytics are made from, as read from the Workouts table.
    /// </summary>
    public class WorkoutDataForAnalytics
    {
        public long TimePlanned { get; set; }
        public string xWorkoutTemplate { get; set; }
        public string xResultsSummary { get; set; }
        public string xResults { get; set; }
    }
}
