/*
 * Preplay duration options; the trailing named members are aliases of existing values.
 */
namespace Evvanor.VR.WebServicesClient.Server
{
    public enum PreplayDurationPreset
    {
        None = 0,
        s20 = 1,
        s30 = 2,
        Manual = 3,
        /// <summary>
        /// Implicitly 4, following Manual = 3; AtLeast1Minute then becomes 5.
        /// </summary>
        Part1Minute30,
        AtLeast1Minute,

        NoPreplay = None,
        Off = None,
        TurnedOff = None,
        DisabledByTherapist = None,
        TwentySeconds = s20,
        ThirtySeconds = s30,
    }
}
