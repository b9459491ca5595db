using System.Configuration;

namespace Evvanor.VR.Business.Configuration
{
    public static class AppSettingManager
    {
        public static string GetSetting(string name)
        {
            return ConfigurationManager.AppSettings[name];
        }
    }

    /// <summary>
    /// How this program shares the machine with other servers of the system.
    /// </summary>
    public class SharedWcfClientFactory
    {
        public static SharedWcfClientFactory Current { get; } = new SharedWcfClientFactory();

        /// <summary>
        /// True when this program has the right to run the VR server on this machine, and so must be its only instance.
        /// </summary>
        public bool RunVrServerObtained => AppSettingManager.GetSetting("RunVrServerObtained") == "true";
    }
}
