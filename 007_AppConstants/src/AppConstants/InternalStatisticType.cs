namespace Evvanor.VR.Shared
{
    /// <summary>
    /// Statistic types of the Internal category: what the patient panel records about the run itself (its rhythm,
    /// watchdog and connections), not results of the patient.
    /// </summary>
    public enum InternalStatisticType
    {
        RequestedToFinishTaskInTime,
        ViolatedRhythm1,
        ViolatedRhythm2,
        ViolatedRhythm3,
        Watchdog,
        onConnection1,
        onConnection2,
        receiveAndSendDataOnConnection,
    }
}
