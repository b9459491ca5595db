using System;
using System.ServiceModel;
using Evvanor.VR.Entities;
using Xunit;
using ClientServer = Evvanor.VR.WebServicesClient.Server.IServer;
using ClientTimeServer = Evvanor.VR.WebServicesClient.TimeServer.ITimeServer;

namespace Evvanor.Tests.Service
{
    public class WindowsServiceTests : HostedServerTestBase
    {
        private static T Client<T>(System.ServiceModel.Channels.Binding binding, string address)
        {
            return new ChannelFactory<T>(binding, address).CreateChannel();
        }

        [Fact]
        public void StartedServiceAnswersOverWcf()
        {
            var time = Client<ClientTimeServer>(new BasicHttpBinding(), TimeServerAddress).GetTime();
            Assert.InRange(time, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            var server = Client<ClientServer>(new NetTcpBinding(SecurityMode.None), ServerAddress);
            var admin = server.LoginAdmin(AdminId, AdminPassword);
            Assert.Equal(AdminId, admin.ID);
            Assert.Equal(Scalar("SELECT SessionToken FROM Admins"), admin.SessionToken);

            var refused = Assert.ThrowsAny<FaultException>(() =>
                Client<ClientServer>(new NetTcpBinding(SecurityMode.None), ServerAddress).LoginAdmin(AdminId, "wrong"));
            Assert.Equal(EvvanorExceptionType.LoginPasswordMissmatch, EvvanorException.GetEvvanorExceptionTypeFromFaultException(refused));
        }
    }
}
