/*
 * View states of the patient calendar: scheduling or workout selection.
 */
namespace Evvanor.VR.ViewModel.AppTherapist
{
    public enum PatientCalendarViewStates { Scheduling, WorkoutSelector }
}
