namespace Evvanor.VR.Shared
{
    /// <summary>
    /// Therapeutic tasks named in code, by their TherapeuticTaskId.
    /// </summary>
    public enum Tasks
    {
        FunctionalMusic = 1,
        MultiplePursuit = 2,
    }
}
