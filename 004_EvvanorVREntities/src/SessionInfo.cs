using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// Session of the logged-in user, sent with every call that needs one.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class SessionInfo
    {
        [DataMember]
        public UserType Type { get; set; }

        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string SessionToken { get; set; }

        [DataMember]
        public int ProtocolVer { get; set; }

        [DataMember]
        public string AdditionalSessionInfo { get; set; }
    }
}
