using System;
using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// A document kept for a patient.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Document
    {
        [DataMember]
        public DocumentType Type { get; set; }

        [DataMember]
        public string Content { get; set; }

        [DataMember]
        public DateTime TimeCreated { get; set; }

        [DataMember]
        public DateTime TimeLastModified { get; set; }
    }

    /// <summary>
    /// Which of a patient's documents is meant; its name is the document's row key.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public enum DocumentId
    {
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public enum DocumentType
    {
    }
}
