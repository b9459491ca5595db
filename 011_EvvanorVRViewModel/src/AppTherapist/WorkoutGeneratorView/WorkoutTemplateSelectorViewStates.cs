/*
 * Workout template selector modes: listing, or selecting a template for various uses.
 */
namespace Evvanor.VR.ViewModel.AppTherapist
{
    public enum WorkoutTemplateSelectorViewStates { Lister, SelectorToStart, SelectorToSchedule,
 SelectWorkoutTemplateForPlanner,
 SelectWorkoutForAdHocWorkout, }
}
