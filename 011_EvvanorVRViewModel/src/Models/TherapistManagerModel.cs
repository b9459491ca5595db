/*
 * Wraps the therapist being managed; it is set through the constructor and can be replaced later
 * through the public setter.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Models
{
    public class TherapistManagerModel
    {
        public TherapistManagerModel(Therapist therapistToManage)
        {
            this.TherapistToManage = therapistToManage;
        }

        public Therapist TherapistToManage { get; set; }
    }
}
