/*
 * Takes the printout subject and the two external ids from the patient in _patientToPrint.
 * Subclasses must set that field, because a null patient makes every getter here throw.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel
{
    public abstract class PatientPrintedForTherapistPrintOutModel : PrintForTherapistPrintOutModel
    {
        protected Patient _patientToPrint;
        public override string PrintOutSubject
        {
            get { return _patientToPrint.DisplayedName; }
        }

        public string SubjectExtId
        {
            get { return _patientToPrint.ExtId; }
        }

        public string SubjectExtId2
        {
            get { return _patientToPrint.ExtId2; }
        }
    }
}
