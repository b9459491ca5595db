/*
 * Visual states; Default equals Normal (0), while Enabled is a distinct value, 2.
 */
namespace Evvanor.VR.WebServicesClient.Server
{
    public enum ReportCategoryVisualStates
    {
        Normal = 0,
        Specialized = 1,
        Default = Normal,
        Enabled = 2
    }
}
