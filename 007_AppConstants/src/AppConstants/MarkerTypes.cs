namespace Evvanor.VR.Shared
{
    /// <summary>
    /// Statistic types of the markers and miscellaneous category: the two ECG leads the panel records (types 24 and
    /// 25, as in the ECG recordings of the common resources) and the leads the client derives from them.
    /// </summary>
    public enum MarkerTypes
    {
        EKG = 24,
        EKGRightLeg = 25,
        EkgDifference,
        augmentedVectorRight,
        augmentedVectorLeft,
        augmentedVectorFoot,
    }
}
