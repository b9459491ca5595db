/*
 * Pairs an admin record with a therapist login derived from the admin's ID and a settable
 * therapist password.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Models
{
    public class AdminManagerModel
    {
        #region Constructors & initialization

        public AdminManagerModel(Admin adminToManage)
        {
            AdminToManage = adminToManage;
        }

        #endregion
        public Admin AdminToManage { get; set; }

        /// <summary>
        /// Empty when there is no admin or its ID is null or whitespace; otherwise
        /// Therapist.GetDefaultTherapistId builds the login from the admin ID.
        /// </summary>
        public string TherapistLogin => string.IsNullOrWhiteSpace(AdminToManage?.ID) ? "" : Therapist.GetDefaultTherapistId(AdminToManage.ID);
        public string TherapistPassword { get; set; }
    }
}
