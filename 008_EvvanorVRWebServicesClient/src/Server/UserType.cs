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
        [EnumMember]
        ADMIN,
        [EnumMember]
        AdminCentral,
        [EnumMember]
        COMPANY,
        [EnumMember]
        Client,
        [EnumMember]
        DISTRIBUTOR,
        [EnumMember]
        ExpertUser,
        [EnumMember]
        Facility,
        [EnumMember]
        Global,
        [EnumMember]
        HardwareTester,
        [EnumMember]
        Hospital,
        [EnumMember]
        Institution,
        [EnumMember]
        Institutional,
        [EnumMember]
        LocalServerManager,
        [EnumMember]
        MainSupplier,
        [EnumMember]
        Manufacturer,
        [EnumMember]
        Mine,
        [EnumMember]
        None,
        [EnumMember]
        PAYMENT_PATIENT,
        [EnumMember]
        PatientAdmin,
        [EnumMember]
        ResearchMode,
        [EnumMember]
        Sandbox,
        [EnumMember]
        THERAPIST,
        [EnumMember]
        TechnicalStaff,
        [EnumMember]
        ThisInstitution,
        [EnumMember]
        Unknown,
        [EnumMember]
        Unspecified,

        // A second spelling: the value of Patient, so it crosses the wire under that name.
        PATIENT = Patient,
    }
}
