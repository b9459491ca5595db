/*
 * Workout states; capitalized names alias lowercase ones, and Ready and WaitingToStart both equal
 * planned (0).
 */
namespace Evvanor.VR.WebServicesClient.Server
{
    public enum WorkoutState
    {
        planned = 0,
        finished = 1,
        missed = 2,

        Finished = finished,
        Missed = missed,
        Ready = planned,
        WaitingToStart = planned,
    }
}
