using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// An agreement acceptance together with the user who accepted it, as the clients deliver it.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class AgreementAcceptanceInfo
    {
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public AgreementAcceptance AgreementAcceptance { get; set; }

        /// <summary>
        /// Reads the acceptances the patient panel sends: the data-contract XML of a list of them.
        /// </summary>
        public static IEnumerable<AgreementAcceptanceInfo> ParseCollection(XElement agreementAcceptanceInfos)
        {
            using (XmlReader xmlReader = agreementAcceptanceInfos.CreateReader())
            {
                return EntitySerialization.Deserialize<List<AgreementAcceptanceInfo>>(xmlReader);
            }
        }

        /// <summary>
        /// The acceptance as text for the activity log.
        /// </summary>
        public string GetInfo()
        {
            return $"UserId: {UserId} Type: {AgreementAcceptance?.Type} Version: {AgreementAcceptance?.Version} Date: {AgreementAcceptance?.Date}";
        }
    }
}
