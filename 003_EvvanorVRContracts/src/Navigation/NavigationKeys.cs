namespace Evvanor.VR.Contracts
{
    /// <summary>
    /// Paths of the navigation: a navigation request waits until the current path is the one it names
    /// (the training room runs on the alternative path).
    /// </summary>
    public enum NavigationKeys
    {
        Default,
        AlternativePath,
        MainNavigationKey,
        Patient,
        ConsolePanel,
        EraseOldNavigationStack,
        Nothing,
        None,
    }
}
