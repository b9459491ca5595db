using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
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

        /// <summary>
        /// Whether the facility is ticked in a list of the screens.
        /// </summary>
        [XmlIgnore]
        public bool IsSelected { get; set; }
    }
}
