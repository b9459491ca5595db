/*
 * Adds an image path and one IRange to the runtime-measurement flag it inherits.
 */
using System;
using Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public interface IParamReferenceScalingRange : IParamMeasureInRuntime
    {
        String ImgPath { get; }
        IRange Range { get; }
    }
}
