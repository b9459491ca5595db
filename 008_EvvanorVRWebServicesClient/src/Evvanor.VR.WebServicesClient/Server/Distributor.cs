using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A distributor that sells modules to admins; xInventory holds its modules.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Distributor : Facility
    {
        [DataMember]
        public string xInventory { get; set; }
    }
}
