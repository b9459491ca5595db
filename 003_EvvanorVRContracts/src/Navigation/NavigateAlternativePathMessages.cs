namespace Evvanor.VR.Contracts
{
    /// <summary>
    /// Messages about the navigation on the alternative path (the training room).
    /// </summary>
    public enum NavigateAlternativePathMessages
    {
        Completed,
        EscapeLivePreview,
    }
}
