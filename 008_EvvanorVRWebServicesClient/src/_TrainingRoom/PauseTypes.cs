/*
 * Three pause kinds numbered 0 to 2, with Manual first.
 */
namespace Evvanor.VR.WebServicesClient._TrainingRoom
{
    public enum PauseTypes
    {
        Manual = 0,
        Device,
        Pause
    }
}
