using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Evvanor.VR.Business.Configuration
{
    /// <summary>
    /// The addresses the service works with, read from its settings file (appSettings).
    /// </summary>
    public static class OperationalConfigs
    {
        /// <summary>
        /// Host (and port, if any) on which the service opens its endpoints.
        /// </summary>
        public static string AgentIP => ConfigurationManager.AppSettings["AgentIP"];

        /// <summary>
        /// Scope under which the endpoints can be discovered.
        /// </summary>
        public static string DiscoveryIP => ConfigurationManager.AppSettings["DiscoveryIP"];

        /// <summary>
        /// Host and port of the time server.
        /// </summary>
        public static string ServerIp => ConfigurationManager.AppSettings["ServerIp"];

        /// <summary>
        /// Binding of the support service: BasicHttp or NetTcp.
        /// </summary>
        public static string TypeOfWcfBriding => ConfigurationManager.AppSettings["TypeOfWcfBriding"];

        /// <summary>
        /// Hosts of the remote support services the service reports its patients to (separated by ';'); none by default.
        /// </summary>
        public static List<string> VRToSupportUrl =>
            (ConfigurationManager.AppSettings["VRToSupportUrl"] ?? "").Split(';').Select(u => u.Trim()).Where(u => u.Length > 0).ToList();
    }
}
