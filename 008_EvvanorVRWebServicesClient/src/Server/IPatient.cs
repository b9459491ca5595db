/*
 * Read-only patient identity: first and last names, a display name, an ID string, and local-only
 * and anonymous flags.
 */
namespace Evvanor.VR.WebServicesClient.Server
{
    public interface IPatient
    {
        string FirstName { get; }
        string LastName { get; }
        string DisplayedName { get; }
        string ID { get; }
        bool IsLocalOnly { get; }
        bool IsAnonymous { get; }
    }
}
