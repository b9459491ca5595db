using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// Session of the logged-in user, sent with every server call that needs one (twin of the server's SessionInfo).
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class SessionInfo
    {
        public SessionInfo()
        {
        }

        public SessionInfo(UserType type, string userId, string adminId, string sessionToken, int protocolVer, string additionalSessionInfo)
        {
            Type = type;
            UserId = userId;
            AdminId = adminId;
            SessionToken = sessionToken;
            ProtocolVer = protocolVer;
            AdditionalSessionInfo = additionalSessionInfo;
        }

        [DataMember]
        public UserType Type { get; set; }

        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string AdminId { get; set; }

        [DataMember]
        public string SessionToken { get; set; }

        [DataMember]
        public int ProtocolVer { get; set; }

        [DataMember]
        public string AdditionalSessionInfo { get; set; }
    }
}
