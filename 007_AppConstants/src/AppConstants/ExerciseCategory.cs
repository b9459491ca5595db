namespace Evvanor.VR.Shared
{
    /// <summary>
    /// Categories of exercise a therapeutic task belongs to (the Categories/Category id of a task in the
    /// therapeutic-task database, which shares its ids with StatisticCategories).
    /// The id stands in the therapeutic-task database, which the repository does not hold: check it against it.
    /// </summary>
    public enum ExerciseCategory
    {
        /// <summary>Walking tasks; the workout generator leaves them out.</summary>
        Locomotion = (int)StatisticCategories.Gait,
    }
}
