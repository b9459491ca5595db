/*
 * Wraps a patient for editing. It keeps a copy of the patient's settings string and an
 * agreements-acceptance model built for the same patient, plus server, therapist and login
 * choices.
 */
using Evvanor.Common.Server;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Models
{
    public class PatientManagerModel
    {
        private Patient _patientToManage;
        public PatientManagerModel(Patient patientToManage)
        {
            PatientToManage = patientToManage;
            PatientAgreementsAcceptanceModel = new PatientAgreementsAcceptanceModel { User = patientToManage };
        }

        public Patient PatientToManage
        {
            get
            {
                return _patientToManage;
            }
            // Each assignment resets XSettings from the patient's xSettings, or to null for a null
            // patient, and discards any edit made to XSettings since; the constructor also goes
            // through this setter.
            set
            {
                _patientToManage = value;
                if (_patientToManage != null)
                {
                    XSettings = _patientToManage.xSettings;
                }
                else
                {
                    XSettings = null;
                }
            }
        }
        public string AssignedTherapistId { get; set; }
        public string AssignedTherapist { get; set; }
        public ServerTypes SelectedServer { get; set; }

        public string XSettings { get; set; }

        public PatientAgreementsAcceptanceModel PatientAgreementsAcceptanceModel { get; set; }

        public bool LoginPatient { get; set; }
    }
}
