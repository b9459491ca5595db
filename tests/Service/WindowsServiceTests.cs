using System;
using System.ServiceModel;
using Evvanor.Tests.Server;
using Evvanor.VR.Entities;
using Evvanor.VR.WindowsService;
using Xunit;
using ClientServer = Evvanor.VR.WebServicesClient.Server.IServer;
using ClientTimeServer = Evvanor.VR.WebServicesClient.TimeServer.ITimeServer;

namespace Evvanor.Tests.Service
{
    public class WindowsServiceTests : OfflineServerTestBase
    {
        private class StartedService : VRMainService
        {
            public void Start() => OnStart(new string[0]);

            public void Finish() => OnStop();
        }

        private static T Client<T>(System.ServiceModel.Channels.Binding binding, string address)
        {
            return new ChannelFactory<T>(binding, address).CreateChannel();
        }

        [Fact]
        public void StartedServiceAnswersOverWcfUntilStopped()
        {
            var service = new StartedService();
            service.Start();
            try
            {
                var time = Client<ClientTimeServer>(new BasicHttpBinding(), "http://127.0.0.1:8090/TimeServer").GetTime();
                Assert.InRange(time, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

                var server = Client<ClientServer>(new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1/TcpBroadcastService");
                var admin = server.LoginAdmin(AdminId, AdminPassword);
                Assert.Equal(AdminId, admin.ID);
                Assert.Equal(Scalar("SELECT SessionToken FROM Admins"), admin.SessionToken);

                var refused = Assert.ThrowsAny<FaultException>(() =>
                    Client<ClientServer>(new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1/TcpBroadcastService").LoginAdmin(AdminId, "wrong"));
                Assert.Equal(EvvanorExceptionType.LoginPasswordMissmatch, EvvanorException.GetEvvanorExceptionTypeFromFaultException(refused));
            }
            finally
            {
                service.Finish();
                // Mono's WCF leaves an ambient transaction on this thread; the next tests' connections would enlist in it.
                System.Transactions.Transaction.Current = null;
            }

            Assert.Throws<EndpointNotFoundException>(() => Client<ClientTimeServer>(new BasicHttpBinding(), "http://127.0.0.1:8090/TimeServer").GetTime());
        }
    }
}
