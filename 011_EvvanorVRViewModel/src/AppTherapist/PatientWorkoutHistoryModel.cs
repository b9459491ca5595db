/*
 * Carries a patient and panel instance into the workout history screen and brings back the chosen
 * workout template and preplay duration. Canceled is true while no template has been chosen.
 */
#nullable disable
using GalaSoft.MvvmLight;

using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class PatientWorkoutHistoryModel : ObservableObject
    {
        public PatientWorkoutHistoryModel(IPatient patient, PatientPanelInstance patientPanelInstance)
        {
            this.Patient = patient;
            this.PatientPanelInstance = patientPanelInstance;
        }
        public IPatient Patient { get; private set; }
        public WorkoutTemplate ChosenWorkoutTemplate { get; set; }
        public PreplayDurationPreset PreplayDuration { get; set; }
        public PatientPanelInstance PatientPanelInstance { get; private set; }

        /// <summary>
        /// The history view model's Back command clears ChosenWorkoutTemplate, so leaving that way
        /// reads as canceled.
        /// </summary>
        public bool Canceled
        {
            get
            {
                return ChosenWorkoutTemplate == null;
            }
        }
    }
}
