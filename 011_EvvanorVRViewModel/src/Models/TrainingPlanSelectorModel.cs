/*
 * Pairs a training plan with the patient panel instance it is to be used on; both are plain
 * settable properties with no validation.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Models
{
    public class TrainingPlanSelectorModel
    {
        private PatientPanelInstance _patientPanelInstanceToBeUsed;
        public PatientPanelInstance PatientPanelInstanceToBeUsed
        {
            get
            {
                return _patientPanelInstanceToBeUsed;
            }
            set
            {
                _patientPanelInstanceToBeUsed = value;
            }
        }

        public TrainingPlan TrainingPlan { get; set; }
    }
}
