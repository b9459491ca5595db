namespace Evvanor.Common.Server
{
    public enum ServerTypes
    {
        Unknown = 0,
        Azure = 1,
        WindowsService = 2,
        Both = Azure | WindowsService,
        LocalAzure = 4,
        LocalDatabase = 5
    };
}
