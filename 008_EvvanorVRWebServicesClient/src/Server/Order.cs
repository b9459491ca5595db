using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Services;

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

        /// <summary>
        /// The order body: &lt;Order ClientName SellerName SellerId Currency&gt;&lt;Product .../&gt;...&lt;/Order&gt;, read from xOrderBody
        /// (again whenever xOrderBody is set anew); the members below write their changes back to xOrderBody.
        /// </summary>
        private XElement XOrder
        {
            get
            {
                if (_xOrder == null || _xOrderRead != xOrderBody)
                {
                    _xOrder = string.IsNullOrEmpty(xOrderBody) ? new XElement("Order") : XElement.Parse(xOrderBody);
                    _xOrderRead = xOrderBody;
                    _products = null;
                }
                return _xOrder;
            }
        }

        private void saveXOrder()
        {
            xOrderBody = _xOrderRead = XOrder.ToString();
        }

        private string getOrderAttribute(string name)
        {
            return (string)XOrder.Attribute(name);
        }

        private void setOrderAttribute(string name, string value)
        {
            XOrder.SetAttributeValue(name, value);
            saveXOrder();
        }

        public string ClientName
        {
            get { return getOrderAttribute("ClientName"); }
            set { setOrderAttribute("ClientName", value); }
        }

        public string SellerName
        {
            get { return getOrderAttribute("SellerName"); }
            set { setOrderAttribute("SellerName", value); }
        }

        public string SellerId
        {
            get { return getOrderAttribute("SellerId"); }
            set { setOrderAttribute("SellerId", value); }
        }

        public string Currency
        {
            get { return getOrderAttribute("Currency"); }
            set { setOrderAttribute("Currency", value); }
        }

        /// <summary>
        /// The client's name and id, as the order lists show it.
        /// </summary>
        public string ClientDescription
        {
            get { return string.IsNullOrEmpty(ClientName) ? ClientId : string.Format("{0} ({1})", ClientName, ClientId); }
        }

        /// <summary>
        /// The total of the products' prices, in the order's currency.
        /// </summary>
        public string OrderValue
        {
            get { return string.Format("{0} {1}", Math.Round(Products.Sum(p => p.TotalPrice), 2), Currency).Trim(); }
        }

        /// <summary>
        /// The status in the user's language.
        /// </summary>
        public string StatusName
        {
            get { return InstanceFactory.GetInstance<IDialogService>().GetText(Status.ToString()); }
        }

        /// <summary>
        /// The products ordered (the Product elements of the body); setting them replaces those of the body.
        /// </summary>
        public ObservableCollection<Product> Products
        {
            get
            {
                XElement xOrder = XOrder;
                if (_products == null)
                {
                    _products = new ObservableCollection<Product>(xOrder.Elements("Product").Select(Product.FromXml));
                    foreach (Product product in _products)
                    {
                        product.Changed = saveXOrder;
                    }
                }
                return _products;
            }
            set
            {
                XElement xOrder = XOrder;
                xOrder.Elements("Product").Remove();
                foreach (Product product in value)
                {
                    xOrder.Add(product.XProduct);
                    product.Changed = saveXOrder;
                }
                saveXOrder();
                _products = value;
            }
        }

        private XElement _xOrder;
        private string _xOrderRead;
        private ObservableCollection<Product> _products;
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

        // Any status: a filter of GetOrders.
        All = None,
        ALL = None,

        // The names the brochures' sample orders give the statuses.
        Undefined = None,
        Unknown = None,
        Sent = AwaitsCompleting,
        Processed = Completed,
        Rejected = REJECTED,
        ACCEPTED = Accepted,
        PENDING_CONFIRMATION = AwaitsCompleting,
    }
}
