namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// Ids of the modules (Module.Id, the id attribute of the modules database) the brochures select by name.
    /// </summary>
    public enum PanelModuleTypes
    {
        GaitModule = 1,
        WholeBodyModule = 2,
        BalanceModule = 3,
        HandsModule = 4,
    }
}
