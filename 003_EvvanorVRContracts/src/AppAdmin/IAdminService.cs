using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Contracts.AppAdmin
{
    public interface IAdminService
    {
        Admin LoggedInAdmin { get; }

        bool IsServerOnline { get; }

        bool IsServerOffline { get; }

        Task<Admin> LoginAdmin(string login, string password);

        Task<Admin> RefreshAdmin();

        Task UpdateAdmin(Admin admin);

        Task ChangeAdminPassword(string adminID, string password);

        Task CreateTherapist(Therapist therapist);

        Task CreateLocalTherapist(Therapist therapist);

        Task UpdateTherapist(Therapist therapist);

        Task RemoveTherapist(Therapist therapist);

        Task<Therapist> GetTherapist(string therapistId);

        Task<ObservableCollection<Therapist>> GetAllTherapists();

        Task ChangeTherapistPassword(Therapist therapist);

        Task<string> GetLocalServerDataFile();

        Task ReturnDeletedModulesToDistributor(string xDataUploadedToSentinel);

        Task<ObservableCollection<WorkoutExportData>> GetWorkoutsCompleted(DateTime from, DateTime to);
    }
}
