/*
 * Builds a balance row from an order and one of its product lines. Identity fields are copied at
 * construction. Quantity, comments and client description are read from the order or product on
 * each access, so later changes to them show up in the row.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.ViewModels
{
    public class OrderBalanceItem : BalanceItem
    {
        public Order Order { get; set; }
    
        public OrderBalanceItem(Order order, Product product) : base()
        {
            Product = product;
            Order = order;
            ClientId = Order.ClientId;
            ClientName = Order.ClientName;                  
            VendorId = Order.VendorId;
            Created = Order.Created;
        }
        /// <summary>
        /// Only a getter is overridden, so any value assigned through the base setter is not what
        /// this returns. Example: Product.Quantity 5 and VendorType Distributor gives -5; any other
        /// vendor type gives 5.
        /// </summary>
        public override int Quantity
        {
            get
            {
                // Orders sold by the distributor decrease its stock, so their quantity is negative.
                if (VendorType == UserType.Distributor)
                    return (-1) * Product.Quantity;
                else
                    return Product.Quantity;
            }
        }

        public override string Comments => Order.Comments;

        public UserType VendorType => Order.VendorType;

        public override string ClientDescription => Order.ClientDescription;
    }
}
