using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Evvanor.Common.Services;

namespace Evvanor.VR.Business.Shared
{
    /// <summary>
    /// What the services tell the user about the faults the server answers with, as RetryHandler's handling of known
    /// faults: a fault handled here shows its message and ends the call; any other one asks the user to try again.
    /// </summary>
    internal static class ServiceFaults
    {
        /// <summary>
        /// The faults of the session and the protocol, which any call can get.
        /// </summary>
        internal static async Task<bool> HandleStandardFaults(EvvanorExceptionType type, IDialogService dialogService)
        {
            switch (type)
            {
                case EvvanorExceptionType.InvalidSession:
                    await dialogService.ShowMessage("invalidSession", "", true);
                    Shutdown();
                    return true;
                case EvvanorExceptionType.ServerProtocolVersionTooLow:
                    await dialogService.ShowMessage("serverProtocolVersionTooLow", "", true);
                    throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);
                case EvvanorExceptionType.ClientProtocolVersionTooLow:
                    await dialogService.ShowMessage("clientProtocolVersionTooLow", "", true);
                    throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);
            }
            return false;
        }

        /// <summary>
        /// Closes the WPF application. Kept apart from the callers so that they compile where WPF is not at hand (Mono
        /// compiles a method as a whole and fails on a type it cannot load).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Shutdown()
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// The standard faults and one the call expects, which shows the message and is thrown on as an EvvanorException.
        /// </summary>
        internal static Func<EvvanorExceptionType, IDialogService, Task<bool>> HandleFault(EvvanorExceptionType knownType, string messageId)
        {
            return async (type, dialogService) =>
            {
                if (type == knownType)
                {
                    await dialogService.ShowMessage(messageId, "", true);
                    throw new EvvanorException(knownType);
                }
                return await HandleStandardFaults(type, dialogService);
            };
        }
    }
}
