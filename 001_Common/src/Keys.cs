/*
 * Enumerates log panels, offline and online servers, and a secondary key.
 */
namespace Evvanor.Common
{
    public enum Keys
    {
        LogPatientPanel,
        LogTherapistPanel,
        OfflinePatientPanelServer,
        OfflineServer,
        OnlinePatientPanelServer,
        OnlineServer,
        secondaryKey,
    }
}
