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

    /// <summary>
    /// An acceptance given for the patient by someone authorized to (the therapist or a legal guardian).
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class AgreementAcceptanceAuthorized : AgreementAcceptanceInfo
    {
        [DataMember]
        public PatientAuthorization Authorization { get; set; }
    }

    /// <summary>
    /// Who accepted for the patient: the patient (UserType, UserId) and the person who authorized the acceptance.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public abstract class PatientAuthorization
    {
        [DataMember]
        public string UserType { get; set; }

        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string Authorizer { get; set; }
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class PatientAuthorizationByTherapist : PatientAuthorization
    {
    }

    /// <summary>
    /// The legal guardian (Authorizer) accepted, with the approval of the therapist.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class PatientAuthorizationByLegalGuardian : PatientAuthorization
    {
        [DataMember]
        public string ApprovingTherapistId { get; set; }
    }
}
