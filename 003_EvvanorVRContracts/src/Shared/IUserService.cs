using System.Collections.Generic;
using System.Threading.Tasks;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Contracts
{
    public interface IUserService
    {
        Task DeliverAgreement(User user, IEnumerable<AgreementAcceptanceInfo> agreements);
    }
}
