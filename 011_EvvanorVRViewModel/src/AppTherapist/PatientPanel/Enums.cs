namespace Evvanor.VR.ViewModel.AppTherapist
{
    /// <summary>
    /// Public states for the patient panel; the selector states below stay internal.
    /// </summary>
    public enum PatientPanelSelectorVisualStates { StartWorkout, ScheduleWorkout, SelectInstance}

    /// <summary>
    /// The enum poiting on possible view states of the patientSelector.
    /// </summary>
    internal enum PatientSelectorVisualStates { SelectFromAll, SelectFromGivenList }
}
