/*
 * Holds a training plan together with the patient panel instance it is used with, who owns it, and
 * whether its edit was canceled; the plan and instance are fixed at construction, while the other
 * two values can be changed later.
 */
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class TrainingPlanModel : ObservableObject
    {
        private TrainingPlan _trainingPlan;
        private PatientPanelInstance _patientPanelInstanceToBeUsed;
        private bool _canceledEdit;
        private UserType _trainingPlanOwnerType;

        public TrainingPlanModel(PatientPanelInstance ppi, TrainingPlan tp, UserType owner = UserType.Therapist)
        {
            _patientPanelInstanceToBeUsed = ppi;
            _trainingPlan = tp;
            _trainingPlanOwnerType = owner;
        }

        /// <summary>
        /// Without arguments, the model gets a new empty plan, the unspecified offline instance and
        /// Admin as owner, unlike the other constructor's Therapist default.
        /// </summary>
        public TrainingPlanModel()
        {
            _patientPanelInstanceToBeUsed = PatientPanelInstance.UnspecifiedOfflineInstance;
            _trainingPlanOwnerType = UserType.Admin;
            _trainingPlan = new TrainingPlan();
        }

        public TrainingPlan TrainingPlan
        {
            get { return _trainingPlan; }
        }

        public PatientPanelInstance PatientPanelInstanceToBeUsed
        {
            get { return _patientPanelInstanceToBeUsed; }
        }

        /// <summary>
        /// Starts false; the setters here assign fields directly, so no change notification is
        /// raised.
        /// </summary>
        public bool CanceledEdit
        {
            get { return _canceledEdit; }
            set { _canceledEdit = value; }
        }

        public UserType TrainingPlanOwnerType
        {
            get { return _trainingPlanOwnerType; }
            set { _trainingPlanOwnerType = value; }
        }
    }
}
