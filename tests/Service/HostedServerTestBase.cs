using System;
using Evvanor.Tests.Server;
using Evvanor.VR.WindowsService;

namespace Evvanor.Tests.Service
{
    /// <summary>
    /// The offline server of a fresh seeded database (see OfflineServerTestBase) hosted as the service hosts it:
    /// VRMainService's OnStart opens its endpoints from the service's settings (the tests' config is the App.config
    /// of 009), and OnStop closes them when the test ends.
    /// </summary>
    public abstract class HostedServerTestBase : OfflineServerTestBase
    {
        protected const string ServerAddress = "net.tcp://127.0.0.1/TcpBroadcastService";
        protected const string PatientPanelServerAddress = "http://127.0.0.1/tcpBasedVrPatientPanelServer";
        protected const string TimeServerAddress = "http://127.0.0.1:8090/TimeServer";

        private class StartedService : VRMainService
        {
            public void Start() => OnStart(new string[0]);

            public void Finish() => OnStop();
        }

        private readonly StartedService service = new StartedService();

        protected HostedServerTestBase()
        {
            service.Start();
        }

        public override void Dispose()
        {
            service.Finish();
            base.Dispose();
        }
    }
}
