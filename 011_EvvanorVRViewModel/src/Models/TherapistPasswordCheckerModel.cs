/*
 * Carries an encrypted password string and whether the check was cancelled.
 */
namespace Evvanor.VR.ViewModel.Models
{
    public class TherapistPasswordCheckerModel
    {
        public string EncryptedPassword { get; set; }

        public bool Canceled { get; set; }
    }
}
