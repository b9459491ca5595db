using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// A user that is an institution: admin, distributor or supplier.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public abstract class Facility : User
    {
        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public string City { get; set; }

        [DataMember]
        public string Department { get; set; }

        [DataMember]
        public string InstitutionName { get; set; }

        [DataMember]
        public string LogoPath { get; set; }

        [DataMember]
        public string PostalCode { get; set; }
    }
}
