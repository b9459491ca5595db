/*
 * Three options as consecutive integers: s10 at zero, then s15, then manual.
 */
namespace Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers
{
    public enum MeasureInRuntimeOptions
    {
        s10 = 0,
        s15,
        manual
    };
}
