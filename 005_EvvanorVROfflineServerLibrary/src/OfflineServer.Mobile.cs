using System;
using System.ServiceModel;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.VR.Entities;
using Evvanor.VR.ServerServiceLibrary;

namespace Evvanor.VR.OfflineServerLibrary
{
    /// <summary>
    /// The operations of the patients' smartphone app (IMobileServer); its login and socket info stand with the
    /// other patient operations.
    /// </summary>
    public partial class OfflineServer : IMobileServer
    {
        public string GetDataForMobile(int protocolVersion)
        {
            throwIfBadProtocolVersion(protocolVersion);
            return new XElement("Data", new XAttribute("ServerName", GetServerName()), new XAttribute("ProtocolVersion", VRConsts.ProtocolVersion)).ToString();
        }

        public bool CheckSession(SessionInfo sessionInfo)
        {
            try
            {
                return checkSession(sessionInfo);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "CheckSession", sessionInfo?.UserId);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public void LogError(string title, string body)
        {
            CommitError(new Exception(body), "LogError", title);
        }
    }
}
