using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "UserType", Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public enum UserType
    {
        [EnumMember]
        Admin = 0,
        [EnumMember]
        Distributor,
        [EnumMember]
        Patient,
        [EnumMember]
        Producer,
        [EnumMember]
        Therapist,
        [EnumMember]
        Any,
        [EnumMember]
        Supplier,
        [EnumMember]
        Web,
    }
}
