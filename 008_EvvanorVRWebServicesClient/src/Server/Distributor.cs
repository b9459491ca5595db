using System.Runtime.Serialization;
using System.Xml.Linq;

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

        /// <summary>
        /// The inventory: &lt;xInventory&gt;&lt;Product id days licenses daysDemo licensesDemo/&gt;...
        /// </summary>
        public XElement XInventory
        {
            get { return string.IsNullOrEmpty(xInventory) ? new XElement("xInventory") : XElement.Parse(xInventory); }
        }
    }
}
