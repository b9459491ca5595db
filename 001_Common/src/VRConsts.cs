namespace Evvanor.Common
{
    public static class VRConsts
    {
        /// <summary>
        /// Version of the protocol between the panels and the server; both sides must have the same one.
        /// </summary>
        public const int ProtocolVersion = 1;

        /// <summary>
        /// Software release printed on the brochures' title pages.
        /// </summary>
        public const string ReleaseVersion = "2024.1";

        /// <summary>
        /// The name of the computer the program runs on, shown with the version so support can tell the installations apart.
        /// </summary>
        public static string SystemIdentifier => System.Environment.MachineName;
    }
}
