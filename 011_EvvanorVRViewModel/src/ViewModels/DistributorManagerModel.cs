/*
 * Wraps the distributor account edited by the distributor manager screen.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.ViewModels
{
    public class DistributorManagerModel
    {
        public Distributor DistributorToManage { get; set; }
    }
}
