using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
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
        [EnumMember]
        PENDING_PAYMENT,
        [EnumMember]
        AWAITING_PAYMENT,
        [EnumMember]
        PENDING_DELIVERY,
        [EnumMember]
        AWAITING_DELIVERY,
        [EnumMember]
        ORDER_CANCELLED,
        [EnumMember]
        REJECTED,
    }
}
