using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    /// <summary>
    /// To generate foolproof research IDs, so that even after crash no same ID is granted twice
    /// </summary>
    public class ResearchIDEntity : TableEntity
    {
        /// <summary>
        /// Fixed keys make this one counter row in the IDCounter partition, separate from the
        /// others.
        /// </summary>
        public ResearchIDEntity() : base("IDCounter", "researchID")
        { }

        /// <summary>
        /// ID = 0, 1, 2, etc...
        /// </summary>
        public int ID { get; set; }
    }
}
