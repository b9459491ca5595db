/*
 * Wraps the Distributor whose inventory the inventory view model shows and refreshes.
 */
namespace Evvanor.VR.ViewModel.AppDistributor
{
    using Evvanor.VR.WebServicesClient.Server;

    public class DistributorInventoryModel
    {
        public Distributor Distributor { get; set; }

        public DistributorInventoryModel(Distributor distributor)
        {
            this.Distributor = distributor;
        }
    }
}
