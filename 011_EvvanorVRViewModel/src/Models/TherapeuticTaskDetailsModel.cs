/*
 * Wraps the single therapeutic task whose details are shown.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Models
{
    public class TherapeuticTaskDetailsModel
    {
        public TherapeuticTask TherapeuticTask { get; set; }
    }
}
