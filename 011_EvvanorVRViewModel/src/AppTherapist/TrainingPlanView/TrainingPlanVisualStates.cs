/*
 * Visual states of the training plan view, from previewing to committing edits.
 */
namespace Evvanor.VR.ViewModel.AppTherapist
{
    internal enum TrainingPlanVisualStates { PreviewState, EditAndAssignState, EditAndSaveState, CreateState,
 EditState,
 EditAndCommitState,
 EditAndCommitAsTherapistState, }
}
