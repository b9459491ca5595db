namespace Evvanor.VR.Shared
{
    /// <summary>
    /// Statistic types of the ImportantValues category.
    /// </summary>
    public enum ImportantValuesTypes
    {
        AngularDeviation,
    }
}
