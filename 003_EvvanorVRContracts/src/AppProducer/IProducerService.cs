/*
 * Declares the asynchronous operations a producer-side client uses. It covers supplier create,
 * read, update and remove, and notes on a supplier keyed by supplier id. It also covers an order
 * query over a date range for sales reports, and a parameterless call to deactivate the offline
 * server.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Contracts.AppProducer
{
    public interface IProducerService
    {
        Producer LoggedInProducer { get; }

        Task UpdateProducer(Producer p);


        /// <summary>
        /// Takes only a password and no login name, unlike the supplier and therapist login
        /// methods.
        /// </summary>
        Task<Producer> Login(string password);


        Task CreateSupplier(Supplier s);


        Task<ObservableCollection<Supplier>> GetSuppliers();


        Task UpdateSupplier(Supplier s);


        Task RemoveSupplier(Supplier s);


        Task DeactivateOfflineServer();

      
        Task<ObservableCollection<Order>> GetOrdersForSalesReport(string supplierId, DateTime from, DateTime to);

        Task CommitSupplierNote(string supplierId, Note note);

        Task RemoveSupplierNote(string supplierId, Note note);

        Task<ObservableCollection<Note>> GetSupplierNotes(string supplierId);
    }
}
