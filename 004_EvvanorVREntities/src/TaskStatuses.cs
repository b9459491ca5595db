using System;
using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// Completed (3) equals New | InProgress, so HasFlag(New) or HasFlag(InProgress) is also true
    /// for Completed.
    /// </summary>
    [DataContract]
    [Flags]
    public enum TaskStatuses : int
    {
        /// <summary>
        /// Represents the task that is new
        /// </summary>
        [EnumMember]
        New = 1,
        /// <summary>
        /// Represents the task that is in progress
        /// </summary>
        [EnumMember]
        InProgress = 2,
        /// <summary>
        /// Represents the task that is completed
        /// </summary>
        [EnumMember]
        Completed = 3,
    }
}
