using System;
using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A user's acceptance of one version of a legal agreement.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class AgreementAcceptance
    {
        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// An agreement acceptance together with the id of the user who accepted it.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class AgreementAcceptanceInfo
    {
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public AgreementAcceptance AgreementAcceptance { get; set; }
    }
}
