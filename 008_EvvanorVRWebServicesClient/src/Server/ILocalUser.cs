/*
 * Exposes a single read-only flag, IsLocalOnly, for implementers to report.
 */
namespace Evvanor.VR.WebServicesClient.Server
{
    public interface ILocalUser
    {
        bool IsLocalOnly { get; }
    }
}
