/*
 * Filter and permission data for OrdersViewModel. The ids, user types and status go to the trade
 * service's GetOrders and into the title, and IsAllowedToConfirmOrders, false by default, gates
 * the action buttons and opens details in Edit instead of Preview.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.ViewModels
{
    public class OrdersModel
    {
        public OrdersModel(string clientId, UserType clientType, string vendorId, UserType vendorType, OrderStatus orderStatus, bool isAllowedToConfirmOrders = false)
        {
            this.ClientId = clientId;
            this.ClientType = clientType;
            this.VendorId = vendorId;
            this.VendorType = vendorType;
            this.OrderStatus = orderStatus;
            this.IsAllowedToConfirmOrders = isAllowedToConfirmOrders;
        }

        public string ClientId { get; set; }
        public UserType ClientType { get; set; }
        public string VendorId { get; set; }
        public UserType VendorType { get; set; }
        public OrderStatus OrderStatus { get; set; }
        public bool IsAllowedToConfirmOrders { get; set; }
    }
}
