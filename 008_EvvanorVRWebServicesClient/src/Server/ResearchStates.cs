/*
 * Two research states; active, being zero, is the enum's default value.
 */
namespace Evvanor.VR.WebServicesClient.Server
{
    public enum ResearchStates
    {
        active = 0,
        archived = 1
    }
}
