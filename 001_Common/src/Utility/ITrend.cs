/*
 * Describes a trend as a numeric value paired with its unit.
 */
namespace Evvanor.Common.Utility
{
    public interface ITrend
    {
        double Value { get; }
        string Unit { get; }
    }
}
