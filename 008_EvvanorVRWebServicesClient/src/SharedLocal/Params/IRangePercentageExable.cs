/*
 * Read-only contract: start and end, minimal and maximal values, a runtime-measurement flag and a
 * unit.
 */
namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public interface IRangePercentageExable
    {
        double Start { get;}
        double End { get; }
        double MinimalValue { get; }
        double MaximalValue { get; }
        bool MeasureInRuntime { get; }
        string Unit { get; }
    }
}
