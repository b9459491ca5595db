/*
 * Single counter row for order ids at fixed keys in the shared "IDCounter" partition; ID starts at
 * 0.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class OrderIdEntity : TableEntity
    {
        public OrderIdEntity() : base("IDCounter", "orderId")
        { }

        /// <summary>
        /// ID = 0, 1, 2, etc...
        /// </summary>
        public int ID { get; set; }
    }
}
