/*
 * Holds one Admin for an alert view, set once through the constructor and read-only afterwards.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Models
{
    public class SubscriptionExpirationAlertModel
    {
        public SubscriptionExpirationAlertModel(Admin admin)
        {
            Admin = admin;
        }

        public Admin Admin { get; }
    }
}
