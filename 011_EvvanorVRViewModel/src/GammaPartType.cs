/*
 * Kinds of gamma data parts: leg loads, force, motion and power measures.
 */
namespace Evvanor.VR.ViewModel
{
    public enum GammaPartType
    {
        RightLegLoad,
        LeftLegLoad,
        Force,
        CenterOfMass,
        Velocity,
        Acceleration,
        Power,
    }
}
