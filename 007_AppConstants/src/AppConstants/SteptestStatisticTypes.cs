namespace Evvanor.VR.Shared
{
    /// <summary>
    /// Statistic types of the step test: the two leg-load time lines it records (the task's statistics 14 and 15)
    /// and the per-leg values its analysis computes from the marked steps.
    /// </summary>
    public enum SteptestStatisticTypes
    {
        timeLineLeftLeg = 14,
        timeLineRightLeg = 15,
        maxImpactLeftLeg,
        maxImpactRightLeg,
        maxStanceTimeLeftLeg,
        maxStanceTimeRightLeg,
        maxDurationLeftLeg,
        maxDurationRightLeg,
        maxSwingTimeLeftLeg,
        maxSwingTimeRightLeg,
        cadenceLeftLeg,
        cadenceRightLeg,
    }
}
