/*
 * Builds a supplier sales report by grouping orders by product id and demo flag, then flattening
 * each group into display rows. Each display row is an OrderEx that copies the order's properties
 * and adds its quantity, product name, group total and position. Both constructors run
 * processOrders once, after Orders is set. ExportData hands the display rows to a nested sheet
 * provider. That provider writes a header row and one row per display entry. It then merges the
 * product and total cells of each group and colors the groups in alternating fills.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.ViewModel.PrintOuts.Helpers;
using ClosedXML.Excel;

namespace Evvanor.VR.ViewModel
{
    public class SuppliersSalesReportPrintOutModel : BasePrintOutModel
    {
        private List<OrdersByProduct> _ordersByProductList;
        private ObservableCollection<OrderEx> _ordersToDisplay;

        /// <summary>
        /// Fills the report with three hard-coded sample orders, using product ids 6, 7 and 8 twice
        /// each. With equal demo flags this gives three groups of two orders and six display rows.
        /// </summary>
        public SuppliersSalesReportPrintOutModel()
        {
            isPortraitOrientation = true;
            Orders = new List<Order>
            {
                new Order
                {
                    ClientId = "x",
                    ClientType = UserType.Facility,
                    VendorId = "y",
                    VendorType = UserType.Distributor,
                    ClientName = String.Empty,
                    Products = new ObservableCollection<Product>()
                    {
                        new DistributorProduct(6, 1, LicenceType.Unlimited, false),
                        new DistributorProduct(7, 2, LicenceType.Unlimited, false)
                    }
                },
                new Order
                {
                    ClientId = "x",
                    ClientType = UserType.Facility,
                    VendorId = "y",
                    VendorType = UserType.Distributor,
                    ClientName = String.Empty,
                    Products = new ObservableCollection<Product>()
                    {
                        new DistributorProduct(7, 3, LicenceType.Unlimited, false),
                        new DistributorProduct(8, 4, LicenceType.Unlimited, false)
                    },
                    Comments = "fdsfsa fdsfsdafsas fdfdsafdsafdsa fdsfadsafdsafdsa df fd fdfds fdfsa"
                    
                },
                new Order
                {
                    ClientId = "x",
                    ClientType = UserType.Facility,
                    VendorId = "y",
                    VendorType = UserType.Distributor,
                    ClientName = String.Empty,
                    Products = new ObservableCollection<Product>()
                    {
                        new DistributorProduct(6, 5, LicenceType.Unlimited, false),
                        new DistributorProduct(8, 6, LicenceType.Unlimited, false)
                    }
                }
            };
            // processOrders only appends and never clears the lists, so it must run exactly once
            // for the order set.
            processOrders();

            SupplierName = "test";
            From = StaticHelpers.DateToShortFormat(DateTime.Now);
            To = StaticHelpers.DateToShortFormat(DateTime.Now);
        }

        public SuppliersSalesReportPrintOutModel(string supplierName, DateTime from, DateTime to, IEnumerable<Order> orders)
        {
            isPortraitOrientation = true;
            SupplierName = supplierName;
            From = StaticHelpers.DateToShortFormat(from);
            To = StaticHelpers.DateToShortFormat(to);
            // ToList copies the incoming sequence, so later changes to the caller's collection do
            // not reach the report. A null sequence makes ToList throw.
            Orders = orders.ToList();
            processOrders();
        }

        public List<Order> Orders { get; set; }
        /// <summary>
        /// This list and OrdersToDisplay are created on first read, so the getters never return
        /// null, even after null is assigned.
        /// </summary>
        public List<OrdersByProduct> OrdersByProductList
        {
            get
            {
                if (_ordersByProductList == null)
                {
                    _ordersByProductList = new List<OrdersByProduct>();
                }
                return _ordersByProductList;
            }
            set { _ordersByProductList = value; }
        }
        public ObservableCollection<OrderEx> OrdersToDisplay
        {
            get
            {
                if (_ordersToDisplay == null)
                {
                    _ordersToDisplay = new ObservableCollection<OrderEx>();
                }
                return _ordersToDisplay;
            }
            set { _ordersToDisplay = value; }
        }
        public string SupplierName { get; set; }
        public string From { get; set; }
        public string To { get; set; }

        public override bool IsDataExportable
        {
            get { return true; }
        }

        public override IExcelSheet ExportData()
        {
            var service = InstanceFactory.GetInstance<ModalDialogService>();
            return new ExcelSheetProvider(OrdersToDisplay, service);
        }

        /// <summary>
        /// The first pass assigns each product line to a group keyed by id and demo flag, with
        /// groups kept in first-seen order. The second pass numbers the groups from 0 and each row
        /// inside a group from 0. With the sample orders, the product 6 group holds orders 1 and 3,
        /// so its two rows get GroupIndex 0 with InGroupIndex 0 and 1.
        /// </summary>
        private void processOrders()
        {
            foreach (Order order in Orders)
            {
                foreach (Product product in order.Products)
                {
                    OrdersByProduct ordersByProduct = OrdersByProductList.FirstOrDefault(e => e.ModuleId == product.Id && e.IsDemo == product.IsDemo);
                    if (ordersByProduct == null)
                    {
                        ordersByProduct = new OrdersByProduct(product.Id, product.IsDemo);
                        OrdersByProductList.Add(ordersByProduct);
                    }
                    // An order that has two products with the same id and demo flag is added to
                    // this group twice. OrdersAndQuantities then throws on the duplicate
                    // dictionary key.
                    ordersByProduct.Orders.Add(order);
                }
            }

            int groupIndex = 0;
            foreach (OrdersByProduct ordersByProduct in OrdersByProductList)
            {
                int ingroupIndex = 0;
                foreach (var keyValuePair in ordersByProduct.OrdersAndQuantities)
                {
                    //Create display object for selected quantity of module
                    var orderToDisplay = new OrderEx();
                    // Copies the order's own properties first, so the fields set below are not
                    // overwritten.
                    StaticHelpers.CopyProperties(keyValuePair.Key, orderToDisplay);
                    orderToDisplay.Quantity = keyValuePair.Value;
                    orderToDisplay.ProductName = ordersByProduct.ProductName;
                    // Every row in a group carries the same group total; for example, quantities 3
                    // and 5 give Total 8 on both rows.
                    orderToDisplay.Total = ordersByProduct.TotalQuantity;
                    orderToDisplay.InGroupIndex = ingroupIndex++;
                    orderToDisplay.GroupIndex = groupIndex;
                    OrdersToDisplay.Add(orderToDisplay);
                }
                groupIndex++;
            }
        }

        /// <summary>
        /// Collects the orders that contain one product id with one demo flag. It works out the
        /// product's display name, the quantity per order and the group total.
        /// </summary>
        public class OrdersByProduct
        {
            private IDialogService dialogService = InstanceFactory.GetInstance<IDialogService>();
            private List<Order> _orders;
            private int _moduleId;
            private bool _isDemo;

            public OrdersByProduct(int moduleId, bool isDemo)
            {
                _moduleId = moduleId;
                _isDemo = isDemo;
                _orders = new List<Order>();
            }

            public string ProductName
            {
                get
                {
                    // Builds the text key from the id, so module 7 looks up "product7Name". Demo
                    // groups get a "DEMO " prefix.
                    string productName = dialogService.GetText("product" + _moduleId + "Name");
                    return _isDemo ? $"DEMO {productName}" : productName;
                }
            }

            public int TotalQuantity
            {
                // Sums, over all orders in the group, the quantities of the products that match
                // this group's id and demo flag.
                get { return OrdersAndQuantities.Keys.Sum(o => o.Products.Where(p => p.Id == _moduleId && p.IsDemo == IsDemo).Sum(p => p.Quantity)); }
            }

            public bool IsDemo
            {
                get { return _isDemo; }
            }

            public int ModuleId
            {
                get { return _moduleId; }
            }

            public List<Order> Orders
            {
                get { return _orders; }
            }

            /// <summary>
            /// A new dictionary is built on each read. Single throws if an order has no matching
            /// product, or has more than one.
            /// </summary>
            public Dictionary<Order, int> OrdersAndQuantities
            {
                get
                {
                    var products = new Dictionary<Order, int>();
                    foreach (var order in _orders)
                    {
                        products.Add(order, order.Products.Single(p => p.Id == _moduleId && p.IsDemo == IsDemo).Quantity);
                    }
                    return products;
                }
            }
        }

        /// <summary>
        /// A display row: an order plus the per-product values that processOrders fills in.
        /// </summary>
        public class OrderEx : Order
        {
            public string ProductName { get; set; }
            public int Quantity { get; set; }
            public int Total { get; set; }
            public int GroupIndex { get; set; }
            public int InGroupIndex { get; set; }
            public Thickness BorderThickness { get; set; }
            public Visibility Visibility { get; set; }
            public SolidColorBrush Color { get; set; }
        }

        /// <summary>
        /// Writes the display rows as a sheet with a header row. It then styles the sheet by
        /// finding the header cells through their localized texts.
        /// </summary>
        private class ExcelSheetProvider : AnyTypeExcelSheet
        {
            IDialogService _dialogService;
            private readonly IEnumerable<OrderEx> _orders;
            public override string SheetName
            {
                get { return string.Empty; }
            }

            public ExcelSheetProvider(IEnumerable<OrderEx> orders, IDialogService dialogService)
            {
                _dialogService = dialogService;
                _orders = orders;
            }

            /// <summary>
            /// Sets the outer, side and header-row borders on the used range, then formats each
            /// product group in turn.
            /// </summary>
            public override void FormatWorksheet(IXLWorksheet ws)
            {
                ws.Columns().Width = 20;
                IXLRange xlRange = ws.RangeUsed();
                if (xlRange != null)
                {
                    xlRange.Style.Border.LeftBorder = XLBorderStyleValues.Medium;
                    xlRange.Style.Border.RightBorder = XLBorderStyleValues.Medium;

                    // make bold
                    xlRange.FirstRowUsed().Style.Border.OutsideBorder = XLBorderStyleValues.Medium;
                    xlRange.FirstRowUsed().Style.Font.Bold = true;

                    // Making table borders
                    xlRange.Style.Border.OutsideBorder = XLBorderStyleValues.Medium;
                }

                // get rows to merge for product column and color for product columns
                IXLAddress productHeader = ws.Cells(c => (string) c.Value == _dialogService.GetText("product")).First().Address;
                // Finds the product and total header cells by matching their localized texts.
                // First throws if no cell holds the text.
                IXLAddress totalHeader = ws.Cells(c => (string)c.Value == _dialogService.GetText("total")).First().Address;
                // Takes the last in-group index of each group, which is the row count minus one.
                // GroupBy keeps groups in order of first appearance, which matches the row order
                // from processOrders.
                var data = _orders.GroupBy(o => o.GroupIndex).Select(x => x.Max(y => y.InGroupIndex));
                var rowToSkip = productHeader.RowNumber + 1;
                var count = 0;
                // Works through the groups starting one row below the header. With the header in
                // row 1 and three groups of two rows, the groups cover rows 2–3, 4–5 and 6–7, and
                // their fills alternate between AliceBlue and Aquamarine.
                foreach (var increment in data)
                {
                    var lastRow = rowToSkip + increment;
                    var xlProductRange = ws.Range(rowToSkip, productHeader.ColumnNumber, lastRow, productHeader.ColumnNumber);
                    var xlTotalRange = ws.Range(rowToSkip, totalHeader.ColumnNumber, lastRow, totalHeader.ColumnNumber);
                    var xlAllRange = ws.Range(rowToSkip, productHeader.ColumnNumber, lastRow, totalHeader.ColumnNumber);
                    xlProductRange.Merge();
                    xlTotalRange.Merge();
                    xlAllRange.Style.Fill.BackgroundColor = count++ % 2 == 0 ? XLColor.AliceBlue : XLColor.Aquamarine;
                    xlAllRange.Style.Border.BottomBorder = XLBorderStyleValues.Medium;
                    xlAllRange.Style.Border.TopBorder = XLBorderStyleValues.Medium;
                    xlAllRange.Style.Border.InsideBorder = XLBorderStyleValues.Thin;
                    rowToSkip = lastRow + 1;
                }
            }

            public override AnyTypeData CreateData()
            {
                AnyTypeData anyTypeData = new AnyTypeData();
                // The data rows go in first, and the header row is then inserted at the same
                // origin 0,0. FormatWorksheet expects the data to start one row below the header.
                anyTypeData.InsertDataByRows(0, 0, CreateProductsInfo());
                anyTypeData.InsertDataByRow(0, 0, CreateHeaders());
                return anyTypeData;
            }

            private string[] CreateHeaders()
            {
                return new[]
                {
                    _dialogService.GetText("product"),
                    _dialogService.GetText("orderID"),
                    _dialogService.GetText("distributor"),
                    _dialogService.GetText("completed"),
                    _dialogService.GetText("units"),
                    _dialogService.GetText("comments"),
                    _dialogService.GetText("total")
                };
            }

            private List<List<string>> CreateProductsInfo()
            {
                var data = new List<List<string>>();
                foreach (OrderEx order in _orders)
                {
                    data.Add(PrepareProductInfo(order));
                }
                return data;
            }

            /// <summary>
            /// Values follow the header order: the distributor column shows ClientId, and the
            /// completed column shows the MarkedAsPaid date.
            /// </summary>
            private static List<string> PrepareProductInfo(OrderEx order)
            {
                return new List<string>
                {
                    order.ProductName,
                    order.OrderId.ToString(),
                    order.ClientId,
                    StaticHelpers.DateToShortFormat(order.MarkedAsPaid),
                    order.Quantity.ToString(),
                    order.Comments,
                    order.Total.ToString()
                };
            }
        }
    }
}
