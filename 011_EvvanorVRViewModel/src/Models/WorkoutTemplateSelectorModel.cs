/*
 * Holds the inputs for picking a workout template. The patient panel instance and the optional
 * patient are fixed at construction, while the template, owner type and player count stay
 * settable. Both constructors start the player count at 1.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Models
{
    public class WorkoutTemplateSelectorModel
    {
        private PatientPanelInstance _patientPanelInstanceToBeUsed;
        /// <summary>
        /// Has no setter, so the value given to either constructor stays for the object's lifetime.
        /// </summary>
        public PatientPanelInstance PatientPanelInstanceToBeUsed
        {
            get
            {
                return _patientPanelInstanceToBeUsed;
            }
        }

        private int _numberOfPlayers;
        public int NumberOfPlayers
        {
            get
            {
                return _numberOfPlayers;
            }
            set
            {
                _numberOfPlayers = value;
            }
        }

        private IPatient _patientToSelectWorkoutTemplateFor;
        /// <summary>
        /// Read-only, and null when the single-argument constructor is used, so readers must handle
        /// a missing patient.
        /// </summary>
        public IPatient PatientToSelectWorkoutTemplateFor
        {
            get
            {
                return _patientToSelectWorkoutTemplateFor;
            }
        }

        private WorkoutTemplate _workoutTemplate;
        public WorkoutTemplate WorkoutTemplate
        {
            get
            {
                return _workoutTemplate;
            }
            set
            {
                _workoutTemplate = value;
            }
        }

        private UserType _owner;
        /// <summary>
        /// Neither constructor sets it, so it holds the UserType default until assigned.
        /// </summary>
        public UserType Owner
        {
            get
            {
                return _owner;
            }
            set
            {
                _owner = value;
            }
        }

        public WorkoutTemplateSelectorModel(PatientPanelInstance patientPanelInstanceToBeUsed)
        {
            _patientPanelInstanceToBeUsed = patientPanelInstanceToBeUsed;
            _numberOfPlayers = 1; //podrazumevamo da je 1
        }

        public WorkoutTemplateSelectorModel(PatientPanelInstance patientPanelInstanceToBeUsed, IPatient patientToSelectWorkoutTemplateFor)
        {
            _patientPanelInstanceToBeUsed = patientPanelInstanceToBeUsed;
            _patientToSelectWorkoutTemplateFor = patientToSelectWorkoutTemplateFor;
            _numberOfPlayers = 1; //podrazumevamo da je 1
        }
    }
}
