using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Contracts
{
    /// <summary>
    /// Orders between the producer, suppliers, distributors and admins.
    /// </summary>
    public interface ITradeService
    {
        Task CreateOrder(Order order);

        Task UpdateOrder(Order order);

        Task CancelOrder(Order order);

        Task MarkOrderAsCompleted(Order order);

        Task MarkOrderAsPaid(Order order);

        Task<ObservableCollection<Order>> GetOrders(string vendorId, UserType vendorType, string clientId, UserType clientType, OrderStatus status);
    }
}
