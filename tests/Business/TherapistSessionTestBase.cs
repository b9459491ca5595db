using System.ServiceModel;
using Evvanor.Common;
using Evvanor.Common.Server;
using Evvanor.Common.Services;
using Evvanor.Tests.Service;
using Evvanor.VR.Business.Shared;
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient.Server;
using ClientSessionInfo = Evvanor.VR.WebServicesClient.Server.SessionInfo;
using ClientUserType = Evvanor.VR.WebServicesClient.Server.UserType;

namespace Evvanor.Tests.Business
{
    /// <summary>
    /// The offline server hosted as the service hosts it, and the client of a therapist signed in from just behind the
    /// licence check, registered as the program registers it at the login: the server proxy (which SharedService makes
    /// from the program's settings) and its type, the session, the admin and the therapist; and the dialogs.
    /// </summary>
    public abstract class TherapistSessionTestBase : HostedServerTestBase
    {
        protected readonly TestDialogService Dialogs = new TestDialogService();
        protected readonly ServerClient Proxy = new ServerClient(new NetTcpBinding(SecurityMode.None), new EndpointAddress(ServerAddress));

        protected TherapistSessionTestBase()
        {
            InstanceFactory.RegisterInstance<IDialogService>(Dialogs);
            InstanceFactory.RegisterInstance<ISharedService>(new SharedService());
            InstanceFactory.RegisterInstance(SynchronousServer.Create(Proxy));
            InstanceFactory.RegisterInstance(ServerTypes.Local);
            var session = new ClientSessionInfo(ClientUserType.Therapist, TherapistId, AdminId, Therapist.SessionToken, VRConsts.ProtocolVersion, "");
            InstanceFactory.RegisterInstance(session);
            var admin = Proxy.GetAdmin(AdminId, session);
            InstanceFactory.RegisterInstance(admin);
            var therapist = Proxy.GetTherapist(AdminId, TherapistId, session);
            therapist.Superior = admin;
            InstanceFactory.RegisterInstance(therapist);
        }

        public override void Dispose()
        {
            Proxy.Abort();
            base.Dispose();
        }
    }
}
