/*
 * Wraps the single Admin instance being edited in a settable property.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Models
{
    public class AdminEditModel
    {
        public Admin AdminToEdit { get; set; }
    }
}
