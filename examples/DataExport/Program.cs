using System;
using System.Runtime.CompilerServices;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.Examples.DataExport
{
    /// <summary>
    /// The WPF App's part of the command-line export: before any window, the App hands its command line to
    /// CommandLineHelper, which runs the requested action (it registers the services itself) and exits.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // Mono's WCF finds the contract of a client endpoint ("Server.IServer") by going through the types of the
            // loaded assemblies, and the view models' assembly cannot give its WPF types here: the contract is found
            // once before that assembly is loaded, and Mono keeps it.
            new ServerClient("WSHttpBinding_IServer");
            PerformActionIfRequested();
            Console.WriteLine("-action DataExport -login ? -password ? -startDate ? -endDate ? -filePath ?");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PerformActionIfRequested()
        {
            CommandLineHelper.PerformActionIfRequested();
        }
    }
}
