/*
 * Server selection choices: four concrete endpoint names plus discovery, internet-only,
 * local-server and export modes.
 */
namespace Evvanor.Common.Server
{
    public enum ServerOptions
    {
        InternetServer,
        WindowsService,
        LocalhostOnlineServer,
        LocalhostOfflineServer,
        DiscoverOnly,
        DiscoverOrInternet,
        InternetOnly,
        LocalServer,
        OnExport,
    }
}
