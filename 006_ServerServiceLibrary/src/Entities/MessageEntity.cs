/*
 * Stores one XML message in the patient's partition under row key "message_" plus the unpadded id,
 * with the admin id alongside; id 15 gives "message_15".
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class MessageEntity : TableEntity
    {
        public MessageEntity() : base()
        { }

        public MessageEntity(string xMessage, string patientID, string adminID, long messageID) 
            : base(patientID, string.Format("message_{0}", messageID))
        {
            this.xMessage = xMessage;
            AdminId = adminID;
        }

        public string xMessage { get; set; }  
        public string AdminId { get; set; }
    }
}
