using System.IO;

namespace Evvanor.VR.Shared
{
    /// <summary>
    /// Where the panels keep what a feedback mail sends.
    /// </summary>
    public static class Feedback
    {
        /// <summary>
        /// The log file of the desktop panels (therapist and the others), Panel\VRlog.bplog in the shared data folder.
        /// </summary>
        public static string OtherPanelLogFilePath => Path.Combine(SoftwareLine.ProgramDataFolder, "Panel", "VRlog.bplog");
    }
}
