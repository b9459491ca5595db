using Evvanor.Common;
using Evvanor.VR.WebServicesClient.Server;
using ClientSessionInfo = Evvanor.VR.WebServicesClient.Server.SessionInfo;
using ClientUserType = Evvanor.VR.WebServicesClient.Server.UserType;

namespace Evvanor.Tests.Business
{
    /// <summary>
    /// A therapist signed in from just behind the licence check, registered as the login registers it: the session,
    /// the admin and the therapist.
    /// </summary>
    public abstract class TherapistSessionTestBase : ClientTestBase
    {
        protected TherapistSessionTestBase()
        {
            var server = InstanceFactory.GetInstance<IServer>();
            var session = new ClientSessionInfo(ClientUserType.Therapist, TherapistId, AdminId, Therapist.SessionToken, VRConsts.ProtocolVersion, "");
            InstanceFactory.RegisterInstance(session);
            var admin = server.GetAdmin(AdminId, session);
            InstanceFactory.RegisterInstance(admin);
            var therapist = server.GetTherapist(AdminId, TherapistId, session);
            therapist.Superior = admin;
            InstanceFactory.RegisterInstance(therapist);
        }
    }
}
