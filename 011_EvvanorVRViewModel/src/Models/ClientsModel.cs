/*
 * Two plain models: one holds an Admin to select, the other an admin login string.
 */
namespace Evvanor.VR.ViewModel.Models
{
    using Evvanor.VR.WebServicesClient.Server;

    public class ClientsModel
    {
        public ClientsModel()
        {
        }

        public Admin AdminToSelect { get; set; }
    }

    public class ActivateSandboxModeModel
    {
        public string AdminLogin { get; set; }
    }
}
