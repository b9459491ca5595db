namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    /// <summary>
    /// Inherited by IParamReferenceScalingRange, so scaling ranges carry this flag too.
    /// </summary>
    public interface IParamMeasureInRuntime
    {
        // Property to determine if the param should be measured in runtime.
        bool MeasureInRuntime { get; }
    }
}
