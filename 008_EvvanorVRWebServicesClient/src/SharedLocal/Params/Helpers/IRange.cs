/*
 * Read-only contract exposing Min, Max, MinRange and MaxRange doubles plus a unit string.
 */
namespace Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers
{
    public interface IRange
    {
        double Min { get; }
        double Max { get; }

        double MinRange { get; }
        double MaxRange { get; }

        string Unit { get; }
    }
}
