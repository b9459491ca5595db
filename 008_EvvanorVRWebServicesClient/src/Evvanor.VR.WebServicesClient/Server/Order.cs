using System;
using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// An order of modules from a client (admin, distributor ...) to a vendor; xOrderBody holds the items as XML.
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
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public enum OrderStatus
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        InActivation,
        [EnumMember]
        AwaitsCompleting,
        [EnumMember]
        Completed,
        [EnumMember]
        Paid,
        [EnumMember]
        Accepted,
        [EnumMember]
        OrderApproved,
        [EnumMember]
        InProgress,
        [EnumMember]
        Manufacturing,
        [EnumMember]
        Delivered,
    }
}
