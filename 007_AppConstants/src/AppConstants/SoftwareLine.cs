using System;
using System.IO;

namespace Evvanor.VR.Shared
{
    /// <summary>
    /// Folders of the product line on this machine.
    /// </summary>
    public static class SoftwareLine
    {
        /// <summary>
        /// The folder of the data the panels share with every user of the machine (ProgramData\Evvanor VR on Windows).
        /// </summary>
        public static string ProgramDataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evvanor VR");
    }
}
