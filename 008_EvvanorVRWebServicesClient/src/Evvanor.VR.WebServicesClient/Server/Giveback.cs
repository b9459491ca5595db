using System;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// Modules an admin returned to its distributor (from the server's giveback log).
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities.Entities.Trade")]
    public class Giveback
    {
        [DataMember]
        public string DistributorId { get; set; }

        [DataMember]
        public string AdminId { get; set; }

        [DataMember]
        public DateTime CreationDate { get; set; }

        [DataMember]
        public XElement xModulesToReturn { get; set; }

        /// <summary>
        /// A giveback for the design-time view model (GivebackDetailsViewModel.Fake).
        /// </summary>
        public static Giveback FakeGiveback()
        {
            return new Giveback { DistributorId = "distributor", AdminId = "admin", CreationDate = DateTime.Now, xModulesToReturn = new XElement("ModulesToReturn") };
        }
    }
}
