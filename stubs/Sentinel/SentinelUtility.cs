// Stands in for the Sentinel licence key (a hardware dongle holding the administrator's licence data, read through
// the vendor's library, which no package registry serves). No key can be had here, so the stand-in always reports
// that none is present: every read of the key throws, as the real wrapper does when it finds no key, and each
// caller takes that as "no key" (the database refuses to be created, the security checks fail).
using System;

namespace Evvanor.Common.Utility
{
    public static class SentinelUtility
    {
        public static long GetHardwareId()
        {
            throw new InvalidOperationException("No Sentinel key is present");
        }

        public static SentinelData Read()
        {
            throw new InvalidOperationException("No Sentinel key is present");
        }

        /// <summary>
        /// Clears the licence data from the key: false, as no key is present.
        /// </summary>
        public static bool Erase()
        {
            return false;
        }

        public static bool IsSentinelAvailable
        {
            get { return false; }
        }

        /// <summary>
        /// Uploads the admin's licence data to the key: an error, as no key is present.
        /// </summary>
        public static SentinelUploadStates Write(string xData, string adminId)
        {
            return SentinelUploadStates.Error;
        }
    }

    /// <summary>
    /// The data read from a Sentinel key.
    /// </summary>
    public class SentinelData
    {
        public string AdminId { get; }

        public bool IsEmpty { get; }

        public string RawData { get; }
    }
}
