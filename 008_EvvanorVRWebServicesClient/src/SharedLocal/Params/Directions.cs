/*
 * Lists direction values as consecutive integers from Abduction at zero; without an access
 * modifier, the enum is internal to its assembly.
 */
namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    enum Directions
    {
        Abduction = 0,
        Adduction,
        Flexion,
        Extension,
        OutwardRotation ,
        InwardRotation ,
        Up,
        Down,
        Pronation ,
        Supination ,
        UlnarDeviation ,
        RadialDeviation ,
    }
}
