using System;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Evvanor.VR.Entities.Entities.Trade
{
    /// <summary>
    /// Modules an admin returned to the distributor.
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
    }
}
