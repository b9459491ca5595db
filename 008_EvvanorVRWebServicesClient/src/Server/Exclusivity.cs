using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// The right of one distributor alone to sell a module in a country.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Exclusivity
    {
        [DataMember]
        public string Country { get; set; }

        [DataMember]
        public string Module { get; set; }

        [DataMember]
        public string DistributorId { get; set; }
    }
}
