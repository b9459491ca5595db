using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Business.Shared
{
    /// <summary>
    /// Orders between the producer, suppliers, distributors and admins, on the registered server with the session of
    /// the logged-in user. An order that was cancelled meanwhile is told to the user and thrown on as OrderCancelled.
    /// </summary>
    public class TradeService : ITradeService
    {
        private readonly IDialogService dialogService = InstanceFactory.GetInstance<IDialogService>();

        private static IServer Server => InstanceFactory.GetInstance<IServer>();
        private static SessionInfo Session => InstanceFactory.GetInstance<SessionInfo>();

        public async Task CreateOrder(Order order)
        {
            await Call(() => Server.CreateOrderAsync(order, Session), nameof(CreateOrder), "CO(O o)", order);
        }

        public async Task UpdateOrder(Order order)
        {
            await Call(() => Server.UpdateOrderAsync(order, Session), nameof(UpdateOrder), "UO(O o)", order);
        }

        public async Task CancelOrder(Order order)
        {
            await Call(() => Server.CancelOrderAsync(order, Session), nameof(CancelOrder), "CO(O o)", order);
        }

        public async Task MarkOrderAsCompleted(Order order)
        {
            await Call(() => Server.OrderMarkAsCompletedAsync(order, Session), nameof(MarkOrderAsCompleted), "MOAC(O o)", order);
        }

        public async Task MarkOrderAsPaid(Order order)
        {
            await Call(() => Server.OrderMarkAsPaidAsync(order, Session), nameof(MarkOrderAsPaid), "MOAP(O o)", order);
        }

        public async Task<ObservableCollection<Order>> GetOrders(string vendorId, UserType vendorType, string clientId, UserType clientType, OrderStatus status)
        {
            return await RetryHandler.DoAsync(() => Server.GetOrdersAsync(vendorId, vendorType, Session, clientId, clientType, status), dialogService,
                nameof(GetOrders), "GO(s v, UT vt, s c, UT ct, OS s)", new List<string> { vendorId, vendorType.ToString(), clientId, clientType.ToString(), status.ToString() },
                ServiceFaults.HandleStandardFaults);
        }

        private Task Call(Func<Task> call, string description, string signature, Order order)
        {
            return RetryHandler.DoAsync(call, dialogService, description, signature, new List<string> { order.OrderId.ToString(), order.Status.ToString() },
                ServiceFaults.HandleFault(EvvanorExceptionType.OrderCancelled, "orderCancelled"));
        }
    }
}
