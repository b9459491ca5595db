/*
 * Holds the therapist record that a confirmation step manages.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Models
{
    public class TherapistConfirmationModel
    {
        public TherapistConfirmationModel(Therapist therapistToManage)
        {
            TherapistToManage = therapistToManage;
        }

        public Therapist TherapistToManage { get; set; }
    }
}
