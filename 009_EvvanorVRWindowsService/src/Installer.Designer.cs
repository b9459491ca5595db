using System.ServiceProcess;

namespace Evvanor.VR.WindowsService
{
    public partial class Installer
    {
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;

        private void InitializeComponent()
        {
            serviceProcessInstaller = new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem };
            serviceInstaller = new ServiceInstaller
            {
                ServiceName = "EvvanorVRService",
                DisplayName = "Evvanor VR local server",
                StartType = ServiceStartMode.Automatic
            };
            Installers.AddRange(new System.Configuration.Install.Installer[] { serviceProcessInstaller, serviceInstaller });
        }
    }
}
