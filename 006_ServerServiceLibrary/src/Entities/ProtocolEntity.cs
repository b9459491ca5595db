/*
 * Stores an admin's protocol XML under a zero-padded row key and stamps the same id onto the XML
 * root, so id 7 gives row "protocol_00000007" and a root attribute Id="7".
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;
using System.Xml.Linq;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class ProtocolEntity : TableEntity
    {
        public ProtocolEntity() : base()
        { }

        public ProtocolEntity(string adminId, int protocolId, string xProtocol) 
            : base(adminId, string.Format("protocol_{0:00000000}", protocolId))
        {
            XElement xeProtocol = XElement.Parse(xProtocol);
            xeProtocol.SetAttributeValue("Id", protocolId);
            this.xProtocol = xeProtocol.ToString();
        }

        public string xProtocol { get; set; }
    }
}
