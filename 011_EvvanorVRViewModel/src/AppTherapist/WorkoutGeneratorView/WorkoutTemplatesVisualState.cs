/*
 * View states for the workout generator and the workout template view, covering starting,
 * scheduling, creating, previewing, editing and saving.
 */
namespace Evvanor.VR.ViewModel.AppTherapist
{
    public enum WorkoutGeneratorVisualStates
    {
        StartWorkout,
        CreateNew,
        Schedule,
        ScheduleHistoryDisabled
    }

    /// <summary>
    /// View states of the WorkoutTemplateView
    /// </summary>
    internal enum WorkoutTemplateVisualStates { PreviewState, EditAndScheduleState, EditAndStartState, PreviewAndStartState, EditAndSaveState, PreviewAndScheduleState }
}
