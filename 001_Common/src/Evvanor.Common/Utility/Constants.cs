namespace Evvanor.Common.Utility
{
    public static class Constants
    {
        /// <summary>
        /// Separates the task ids in a list of active therapist tasks kept as one string.
        /// </summary>
        public const string XActiveTherapistTasksStringSeparator = ";";
    }
}
