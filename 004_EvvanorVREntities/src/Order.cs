using System;
using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// An order a client places with a vendor.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Order
    {
        [DataMember]
        public long OrderId { get; set; }

        [DataMember]
        public string ClientId { get; set; }

        [DataMember]
        public UserType ClientType { get; set; }

        [DataMember]
        public string VendorId { get; set; }

        [DataMember]
        public UserType VendorType { get; set; }

        [DataMember]
        public OrderStatus Status { get; set; }

        [DataMember]
        public DateTime Created { get; set; }

        [DataMember]
        public DateTime LastStatusChanged { get; set; }

        [DataMember]
        public DateTime? MarkedAsPaid { get; set; }

        [DataMember]
        public string xOrderBody { get; set; }

        [DataMember]
        public string PONumber { get; set; }

        [DataMember]
        public string InvoiceNumber { get; set; }

        [DataMember]
        public string ProformaNumber { get; set; }

        [DataMember]
        public string Comments { get; set; }

        /// <summary>
        /// The orders of one vendor share a partition.
        /// </summary>
        public string GeneratePartitionKey()
        {
            return VendorId;
        }

        public string GenerateRowKey()
        {
            return string.Format("order_{0:00000000}", OrderId);
        }
    }
}
