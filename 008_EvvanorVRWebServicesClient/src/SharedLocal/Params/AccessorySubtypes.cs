/*
 * Lists accessory subtypes as consecutive integers, with none fixed at zero.
 */
namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public enum AccessorySubtypes
    {
        none = 0,
        any,
        felt,
        tripod,
        sucker,
        MotionPlaform,
    }
}
