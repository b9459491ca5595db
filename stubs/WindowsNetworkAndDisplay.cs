// Stand-in for the Windows-only helpers of the therapist panel that are not in the project: the network profile and
// network discovery settings (NetworkDiscovery, run through PowerShell with its log callback) and the display
// settings dialog (DisplayApi). Windows settings cannot be had here: nothing needs asking, nothing is changed,
// no dialog opens.
using System;

namespace Evvanor.Common.Utility
{
    public static class PowerShell
    {
        /// <summary>Receives what the PowerShell scripts report.</summary>
        public static Action<object> Log { get; set; }
    }

    public static class NetworkDiscovery
    {
        /// <summary>Whether the network profile is not private or network discovery is off (never here).</summary>
        public static bool ShouldIAskForEnable => false;

        /// <summary>Makes the network profile private and turns network discovery on (nothing to do here).</summary>
        public static void SetEnabled()
        {
        }
    }
}

namespace Evvanor.Common
{
    public static class DisplayApi
    {
        /// <summary>Opens the Windows display settings (there are none here).</summary>
        public static void ShowDisplaySettings()
        {
        }
    }
}
