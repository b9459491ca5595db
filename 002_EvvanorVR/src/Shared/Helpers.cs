/*
 * Optionally awaits a notice dialog from the IDialogService resolved through InstanceFactory, then
 * passes the given URL to Process.Start to open it.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using Evvanor.Common;
using Evvanor.Common.Services;

namespace Evvanor.VR.Business.Shared
{
    public class Helpers
    {
        public static async Task LaunchInBrowser(string url, bool showWarning)
        {
            if (showWarning)
            {
                await InstanceFactory.GetInstance<IDialogService>()
                    .ShowMessage("browserWillBeLaunched", string.Empty, true);
            }

            Process.Start(url);
        }
    }
}
