using System;
using System.IO;

namespace Evvanor.Consts
{
    /// <summary>
    /// Identifiers of this machine, by which a panel of the same machine may sign in to the service.
    /// </summary>
    public static class UniqueIndentify
    {
        public static string GetCpuId()
        {
            return Environment.MachineName + "-" + Environment.ProcessorCount;
        }

        public static string GetBiosId()
        {
            const string machineIdFile = "/etc/machine-id";
            return File.Exists(machineIdFile) ? File.ReadAllText(machineIdFile).Trim() : Environment.MachineName;
        }
    }
}
