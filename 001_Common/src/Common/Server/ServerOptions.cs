namespace Evvanor.Common.Server
{
    public enum ServerOptions
    {
        InternetServer,
        WindowsService,
        LocalhostOnlineServer,
        LocalhostOfflineServer,
    }
}
