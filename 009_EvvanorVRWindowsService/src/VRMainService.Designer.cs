using System.ServiceProcess;

namespace Evvanor.VR.WindowsService
{
    public partial class VRMainService : ServiceBase
    {
        private void InitializeComponent()
        {
            ServiceName = "EvvanorVRService";
        }
    }
}
