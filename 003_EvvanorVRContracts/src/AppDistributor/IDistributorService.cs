using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Contracts.AppDistributor
{
    public interface IDistributorService
    {
        Distributor LoggedInDistributor { get; }

        Task<Distributor> Login(string login, string password);

        Task<Distributor> RefreshDistributor();

        Task UpdateDistributor();

        Task ChangeDistributorPassword(string iD, string password);

        Task<ObservableCollection<Admin>> GetAdmins(string country);

        Task<ObservableCollection<Admin>> GetAllAdmins();

        Task<Admin> GetAdmin(string adminId);

        Task CreateAdminWithData(Admin a, string therapistPassword);

        Task UpdateAdmin(Admin a);

        Task<string> ActivateOfflineServer(string adminID);

        Task DeactivateOfflineServer();

        Task ReturnAwaitingDeletedModules(string adminID);

        Task<string> GetLocalServerDataFile(string adminID, long hardwareID);

        Task<bool> CanModuleBeSold(int moduleID, string country);

        Task RemoveModuleFromSubscription(string moduleId, bool isDemo, string globalId, string adminId);

        Task ReturnDeletedModulesToDistributor(Admin admin, string xSubscriptionUploaded);

        Task<ObservableCollection<Giveback>> GetReturnsOfProductsToDistributor(string distributorId);

        Task CommitAdminNote(string adminId, Note note);

        Task RemoveAdminNote(string adminId, Note note);

        Task<ObservableCollection<Note>> GetAdminNotes(string adminId);
    }
}
