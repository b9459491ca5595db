/*
 * Exposes an order's XML body as typed values for the summary screen. The constructor parses the
 * order's xOrderBody into XOrder. Price, currency, quantity and discount are then read from
 * attributes of the Product element and its Targets/Patient child. Setting Discount writes into
 * the XML, reserializes it into Order.xOrderBody and raises notices for the discounted price, the
 * discount and XOrder. A missing element or attribute makes these getters throw
 * NullReferenceException.
 */
using System;
using Evvanor.VR.WebServicesClient.Server;
using System.Xml.Linq;
using GalaSoft.MvvmLight;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class OrderSummaryModel : ObservableObject
    {
        private Order _order;
        private XElement _xOrder;

        public OrderSummaryModel(Order orderFromPacient)
        {
            _order = orderFromPacient;
            // Order here resolves to the Order property, which returns the _order field set one
            // line above, so the passed order's body is parsed. A null or malformed body makes
            // XElement.Parse throw.
            _xOrder = XElement.Parse(Order.xOrderBody);
        }

        public XElement XOrder
        {
            get
            {
                return _xOrder;
            }

            set
            {
                _xOrder = value;
                RaisePropertyChanged("XOrder");
            }
        }
        public Order Order
        {
            get
            {
                return _order;
            }

            set
            {
                _order = value;
            }
        }
        /// <summary>
        /// Computes PriceFromAdmin minus Discount percent of it. Example: unit price 30, quantity
        /// 30 and discount 10 give 900 - 90 = 810. A discount above 100 gives a negative result.
        /// </summary>
        public double PriceAfretDiscount {
            get
            {
                return PriceFromAdmin-((PriceFromAdmin*(Discount/100)));           
            }
        }
        public double Discount
        {
            get
            {
                return Convert.ToDouble(XOrder
                        .Element("Product")
                        .Attribute("Discount").Value);
            }
            set
            {
                this.XOrder
                        .Element("Product")
                        .Attribute("Discount").Value =
                        value.ToString();
                // Keeps the Order's stored XML in step with the edited element, so the discount
                // travels with the Order object.
                Order.xOrderBody = XOrder.ToString();

                RaisePropertyChanged("PriceAfretDiscount");
                RaisePropertyChanged("Discount");
                RaisePropertyChanged("XOrder");
            }
        }
        public string BuyingCurrency
        {
            get
            {
                return XOrder
                        .Element("Product")
                        .Attribute("Currency").Value;
            }
        }
        public double UnitPriceFromAdmin
        {
            get
            {
                return Convert.ToDouble(XOrder
                        .Element("Product")
                        .Attribute("UnitPrice").Value);
            }
        }
        public double PriceFromAdmin
        {
            get
            {
                // UnitPrice multiplied by the Patient Quantity from DaysAmount. Example: 30 × 30 =
                // 900.
                return Convert.ToDouble(XOrder
                        .Element("Product")
                        .Attribute("UnitPrice").Value) * DaysAmount;
            }
        }
        public int DaysAmount
        {
            get
            {
                return Convert.ToInt32
                        (XOrder
                        .Element("Product")
                        .Element("Targets")
                        .Element("Patient")
                        .Attribute("Quantity").Value);
            }
        }
    }
}
