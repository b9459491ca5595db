/*
 * Kinds of server endpoint: internet, Windows service, localhost online or offline, patient
 * panels.
 */
namespace Evvanor.Common.Server
{
    public enum ServerEndpointTypes
    {
        InternetServer,
        WindowsService,
        LocalhostOnlineServer,
        LocalhostOfflineServer,
        InternetPatientPanel,
        LocalPatientPanel
    }
}
