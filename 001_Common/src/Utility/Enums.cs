namespace Evvanor.Common.Utility
{
    public enum SentinelUploadStates
    {
        /// <summary>
        /// There was an error while connecting to the server or while uploading the blob
        /// </summary>
        Error = 0,

        /// <summary>
        /// Used for connectivity verification, the blob was too large for the server to handle
        /// </summary>
        DataTooLarge = 1,

        /// <summary>
        /// The blob was successfully uploaded to the server.
        /// </summary>
        Success = 2,

        /// <summary>
        /// The data would take from the key modules it holds: they are to be migrated first.
        /// </summary>
        RequestedDeletedModules = 3,
        Completed = Success,
        comleted = Success,
        error = Error,
        needMigration = RequestedDeletedModules,
    }

    public enum TrendTimeRanges
    {
        /// <summary>
        /// Set to 0 for user-defined time ranges.
        /// </summary>
        custom = 0,

        /// <summary>
        /// One month
        /// </summary>
        Month1 = 1,

        /// <summary>
        /// Three months
        /// </summary>
        Month3 = 3,

        /// <summary>
        /// Six months
        /// </summary>
        Month6 = 6,
        Custom = custom,
        One = Month1,
        Three = Month3,
        Six = Month6,
        Last6Months = Month6,
    }

    public enum Variants
    {
        Up = 0,

        Down = 1,

        Both = 2,
        Unknown,
        Left,
        Right,
        Default,
        A,
        BalanceRange,
        CeilingMirror,
        DarkVariant,
        ENG,
        Ours,
        PhotoshopPerSite,
        Reverse,
        Straight,
        TEST,
        Therapeutic,
        v2,
    }
}
