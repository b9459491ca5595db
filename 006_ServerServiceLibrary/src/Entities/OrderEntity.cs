/*
 * Converts orders between the shared Order object and a table row. The keys come from the order's
 * own key generators and are fixed at construction. AssignProperties copies only data fields, so
 * it can refresh an existing row without moving it. The enum fields ClientType, VendorType and
 * Status are stored as their names and parsed back with StaticHelpers.ParseEnum in ConvertToOrder.
 */
using System;
using Evvanor.VR.Entities;
using Evvanor.Common.Utility;
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class OrderEntity : TableEntity
    {
        public OrderEntity() : base()
        { }

        public OrderEntity(Order order)
            : base(order.GeneratePartitionKey(), order.GenerateRowKey())
        {
            AssignProperties(order);
        }

        public long OrderId { get; set; }
        public string ClientId { get; set; }
        public string ClientType { get; set; }
        public string VendorId { get; set; }
        public string VendorType { get; set; }
        public string Status { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastStatusChanged { get; set; }
        public DateTime? MarkedAsPaid { get; set; }
        public string xOrderBody { get; set; }
        public string PONumber { get; set; }
        public string InvoiceNumber { get; set; }
        public string ProformaNumber { get; set; }
        public string Comments { get; set; }

        /// <summary>
        /// Does not touch PartitionKey or RowKey, so a caller updating a loaded entity keeps its
        /// original keys.
        /// </summary>
        public void AssignProperties(Order order)
        {
            OrderId = order.OrderId;
            ClientId = order.ClientId;
            // Stored as the enum member name, so rows already written keep the old name if a
            // member is later renamed.
            ClientType = order.ClientType.ToString();
            VendorId = order.VendorId;
            VendorType = order.VendorType.ToString();
            Status = order.Status.ToString();
            Created = order.Created;
            LastStatusChanged = order.LastStatusChanged;
            // Nullable: an order never marked as paid stays null in both directions.
            MarkedAsPaid = order.MarkedAsPaid;
            xOrderBody = order.xOrderBody;
            PONumber = order.PONumber;
            InvoiceNumber = order.InvoiceNumber;
            ProformaNumber = order.ProformaNumber;
            Comments = order.Comments;
        }

        public Order ConvertToOrder()
        {
            var order = new Order();
            order.OrderId = OrderId;
            order.ClientId = ClientId;
            order.ClientType= StaticHelpers.ParseEnum<UserType>(ClientType);
            order.VendorId = VendorId;
            order.VendorType= StaticHelpers.ParseEnum<UserType>(VendorType);
            order.Status = StaticHelpers.ParseEnum<OrderStatus>(Status);
            order.Created = Created;
            order.LastStatusChanged = LastStatusChanged;
            order.MarkedAsPaid = MarkedAsPaid;
            order.xOrderBody = xOrderBody;
            order.PONumber = PONumber;
            order.InvoiceNumber = InvoiceNumber;
            order.ProformaNumber = ProformaNumber;
            order.Comments = Comments;
            return order;
        }
    }
}
