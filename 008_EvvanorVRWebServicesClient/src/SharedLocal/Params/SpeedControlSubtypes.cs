/*
 * Four speed-control subtypes with none at zero; the capitalised aliases share the lowercase
 * members' values.
 */
namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public enum SpeedControlSubtypes
    {
        none = 0,
        automatic,
        movement,
        position,

        Automatic = automatic,
        ByMovement = movement,
        ByPosition = position,
    }
}
