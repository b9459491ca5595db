/*
 * Declares the asynchronous operations of a supplier-side client. These are login by name and
 * password, supplier updates and password changes, distributor management with notes on each
 * distributor, and exclusivity records queried by country and module.
 */
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.Shared;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Evvanor.VR.Contracts.AppSupplier
{
    public interface ISupplierService
    {
        Supplier LoggedInSupplier { get; }

        Task<Supplier> Login(string login, string password);
        Task UpdateSupplier(Supplier s);
        Task ChangeSupplierPassword(string iD, string password);
        Task CreateDistributor(Distributor d);
        /// <summary>
        /// Returns a collection rather than a single record, so the result for a country and module
        /// pair can hold zero or more exclusivities.
        /// </summary>
        Task<ObservableCollection<Exclusivity>> CheckExclusivity(string country, string module);
        Task CreateOrUpdateExclusivity(Exclusivity e);
        Task RemoveExclusivity(Exclusivity e);
        Task<ObservableCollection<Distributor>> GetDistributors();
        Task<Distributor> GetDistributor(string distributorId);
        Task UpdateDistributor(Distributor d);
        Task CommitDistributorNote(string distributorId, Note note);
        Task RemoveDistributorNote(string distributorId, Note note);
        Task<ObservableCollection<Note>> GetDistributorNotes(string distributorId);
    }
}
