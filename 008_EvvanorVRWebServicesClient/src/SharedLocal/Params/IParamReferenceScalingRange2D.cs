/*
 * Extends the scaling-range contract with a second IRange for Y.
 */
using Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public interface IParamReferenceScalingRange2D : IParamReferenceScalingRange
    {
        IRange RangeY { get; }
    }
}
