using System.Threading.Tasks;
using Evvanor.Common;
using Evvanor.Common.Server;
using Evvanor.Common.Services;
using Evvanor.Tests.Service;
using Evvanor.VR.Business.Shared;
using Evvanor.VR.Contracts;

namespace Evvanor.Tests.Business
{
    /// <summary>
    /// The offline server hosted as the service hosts it and a client program's registrations before a login: the
    /// dialogs and the shared service, which registers the local server of the client settings.
    /// </summary>
    public abstract class ClientTestBase : HostedServerTestBase
    {
        protected readonly TestDialogService Dialogs = new TestDialogService();

        protected ClientTestBase()
        {
            InstanceFactory.RegisterInstance<IDialogService>(Dialogs);
            var sharedService = new SharedService();
            InstanceFactory.RegisterInstance<ISharedService>(sharedService);
            Task.Run(() => sharedService.RegisterServerInstance(ServerOptions.LocalServer, 10)).Wait();
        }
    }
}
