/*
 * Comparable contract reporting whether any value is set and whether it is complete.
 */
using System;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public interface ILegConfiguration : IComparable<ILegConfiguration>
    {
        bool IsAnyValueSet { get; }
        bool IsCompleted { get; }
    }
}
