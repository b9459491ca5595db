using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    /// <summary>
    /// To generate foolproof protocol IDs, so that even after crash no same ID is granted twice
    /// </summary>
    public class ProtocolIDEntity : TableEntity
    {
        /// <summary>
        /// Fixed keys make this one counter row in the IDCounter partition, separate from the
        /// others.
        /// </summary>
        public ProtocolIDEntity() : base("IDCounter", "protocolID")
        { }

        /// <summary>
        /// ID = 0, 1, 2, etc...
        /// </summary>
        public int ID { get; set; }
    }
}
