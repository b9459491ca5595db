/*
 * Pairs a user with a flag telling whether its password changed.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Models
{
    public class UserPasswordChangeModel
    {
        public User User { get; set; }
        public bool PasswordChanged { get; set; }
    }
}
