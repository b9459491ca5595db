namespace Evvanor.VR.WebServicesClient.Server
{
    public enum ReportCategoryVisualStates
    {
        Normal = 0,
        Specialized = 1
    }
}
