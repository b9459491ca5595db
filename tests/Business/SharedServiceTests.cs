using System.Threading.Tasks;
using Evvanor.Common;
using Evvanor.Common.Server;
using Evvanor.Tests.Service;
using Evvanor.VR.Business.Shared;
using Evvanor.VR.WebServicesClient.Server;
using Xunit;

namespace Evvanor.Tests.Business
{
    public class SharedServiceTests : HostedServerTestBase
    {
        [Fact]
        public async Task TheServerOfTheSettingsIsRegisteredAHostWithoutAServerGivesNone()
        {
            var sharedService = new SharedService();
            Assert.True(await sharedService.RegisterServerInstance(ServerOptions.InternetOnly, 10));

            Assert.Equal(ServerTypes.Online, InstanceFactory.GetInstance<ServerTypes>());
            Assert.Equal("OfflineServer", await InstanceFactory.GetInstance<IServer>().GetServerNameAsync());
            sharedService.SetHostNameForLocalServer("127.0.0.2");
            Assert.Null(await sharedService.GetWindowsServiceServer(5, false));
        }
    }
}
