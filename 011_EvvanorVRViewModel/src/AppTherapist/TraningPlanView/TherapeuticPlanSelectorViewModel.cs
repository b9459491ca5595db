/*
 * Training plan selector modes: selecting a plan to schedule, or listing plans.
 */
namespace Evvanor.VR.ViewModel.AppTherapist
{
    public enum TrainingPlanSelectorViewStates { SelectorToSchedule, Lister }
}
