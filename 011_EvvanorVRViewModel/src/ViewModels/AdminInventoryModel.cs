/*
 * Holds the order produced for an admin's inventory, the admin it belongs to and the distributor.
 * The order starts out null.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.ViewModels
{
    public class AdminInventoryModel
    {
        public Order GeneratedOrder { get; set; }
        public Admin Admin { get; set; }
        public Distributor Distributor { get; set; }

        public AdminInventoryModel(Admin admin, Distributor distributor)
        {
            GeneratedOrder = null;
            Admin = admin;
            Distributor = distributor;
        }
    }
}
