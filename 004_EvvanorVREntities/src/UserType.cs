using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// Kind of user. Members 0..7 and their order are those of the client proxy
    /// (008 Server/UserType.cs); the members after them are named only by the server.
    /// The second spellings (PATIENT, TopAdmin) carry the value of their first spelling
    /// and are not contract members, so the value crosses the wire under the first name.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public enum UserType
    {
        [EnumMember]
        Admin = 0,
        [EnumMember]
        Distributor = 1,
        [EnumMember]
        Patient = 2,
        [EnumMember]
        Producer = 3,
        [EnumMember]
        Therapist = 4,
        [EnumMember]
        Any = 5,
        [EnumMember]
        Supplier = 6,
        [EnumMember]
        Web = 7,
        [EnumMember]
        AssignedTherapist = 8,
        [EnumMember]
        NotSpecified = 9,
        [EnumMember]
        User = 10,

        PATIENT = Patient,
        TopAdmin = Web,
    }
}
