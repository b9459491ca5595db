/*
 * Holds the patient whose message thread is being viewed; MessagesViewModel.Initialize accepts an
 * instance of it as its navigation parameter and reads MessagedPatient for loading and sending.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class MessagesModel
    {
        private PatientLight _messagedPatient;

        public MessagesModel(PatientLight messagedPatient)
        {
            MessagedPatient = messagedPatient;
        }

        public PatientLight MessagedPatient
        {
            get { 
                return _messagedPatient; 
            }
            set { 
                _messagedPatient = value; 
            }
        }
    }
}
