/*
 * Report category genres; Manual is an alias equal to Normal (0).
 */
namespace Evvanor.VR.WebServicesClient.Server
{
    public enum ReportCategoryGenre
    {
        Normal = 0,
        Specialized = 1,
        Manual = Normal
    }
}
