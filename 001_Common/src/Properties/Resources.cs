namespace Evvanor.Common.Properties
{
    /// <summary>
    /// Ids of the texts of the common part that the screens show through the dictionary.
    /// </summary>
    public static class Resources
    {
        public const string invalidData = nameof(invalidData);
    }
}
