using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Tests.Business;
using Evvanor.VR.Business.AppSupplier;
using Evvanor.VR.Business.Shared;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppSupplier;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.AppDistributor;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.VR.WebServicesClient.Server;
using Xunit;
using Entities = Evvanor.VR.Entities;

namespace Evvanor.Tests.ViewModel
{
    /// <summary>
    /// A supplier's order of licences for its distributor, made on the distributor's inventory screen, then listed,
    /// looked at and marked as paid on the orders screens, against the hosted server.
    /// </summary>
    public class OrderScreensTests : ClientTestBase
    {
        private readonly INavigationService navigation;

        public OrderScreensTests()
        {
            navigation = new StubNavigationService();
            var session = SessionOf(base.Server.LoginAdmin(AdminId, AdminPassword));
            base.Server.CreateSupplier(new Entities.Supplier { ID = "supplier1", Password = "SupplierPass1", InstitutionName = "Supplies", xAllowedModules = "<Modules><int>3</int></Modules>" }, session);
            base.Server.CreateDistributor(new Entities.Distributor { ID = "distributor1", Password = "DistributorPass1", InstitutionName = "Dist", Country = "CZ", xInventory = "<xInventory />" }, session);
            InstanceFactory.RegisterType<ITradeService, TradeService>();
        }

        private static async Task WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                await Task.Delay(50);
            }
            Assert.True(condition());
        }

        private async Task<OrdersViewModel> ListOrders()
        {
            var orders = new OrdersViewModel(navigation, Dialogs, InstanceFactory.GetInstance<ITradeService>(), InstanceFactory.GetInstance<ISharedService>());
            orders.Initialize(new OrdersModel("distributor1", UserType.Distributor, "supplier1", UserType.Supplier, OrderStatus.All, true));
            await WaitUntil(() => orders.SelectedOrder != null);
            return orders;
        }

        [Fact]
        public async Task TheSupplierOrdersLicencesForItsDistributorWhichAreListedPricedAndPaid()
        {
            var supplierService = new SupplierService(InstanceFactory.GetInstance<IServer>(), Dialogs);
            await supplierService.Login("supplier1", "SupplierPass1");
            var inventory = new DistributorInventoryViewModel(navigation, Dialogs, InstanceFactory.GetInstance<ISupplierService>(), InstanceFactory.GetInstance<ITradeService>(), null);
            inventory.Initialize(new DistributorInventoryModel(Assert.Single(await supplierService.GetDistributors())));
            var module = Assert.Single(inventory.InventoryProducts, p => p.Id == 3);
            inventory.QuantityAddLocalFullCommand.Execute(module.ProductLocalFull);
            inventory.QuantityAddLocalFullCommand.Execute(module.ProductLocalFull);
            inventory.FinishCommand.Execute(null);
            await WaitUntil(() => !inventory.IsBusy);

            var orders = await ListOrders();
            var product = Assert.IsType<DistributorProduct>(Assert.Single(orders.SelectedOrder.Products));
            Assert.Equal(new object[] { 3, 2, LicenceType.Local, false }, new object[] { product.Id, product.Quantity, product.Type, product.IsDemo });
            Assert.Equal("Dist (distributor1)", orders.SelectedOrder.ClientDescription);

            var details = new OrderDetailsViewModel(navigation, Dialogs);
            var detailModel = new OrderDetailModel(orders.SelectedOrder);
            details.Initialize(detailModel);
            details.OrderElements.Single().UnitPrice = "12.5";
            details.Currency = "EUR";
            details.FinishCommand.Execute(null);
            Assert.False(details.HasErrors);
            Assert.Equal("25 EUR", details.Value);
            Assert.Equal(12.5, Product.FromXml(XElement.Parse(detailModel.OrderDetail.xOrderBody).Element("Product")).UnitPrice);

            orders.MarkOrderAsPaidCommand.Execute(null);
            await WaitUntil(() => orders.SelectedOrder.Status == OrderStatus.PENDING_DELIVERY);
            Assert.NotNull((await ListOrders()).SelectedOrder.MarkedAsPaid);
        }

        [Fact]
        public async Task TheSupplierEditsInvoicesAndRejectsOrdersOnTheOrdersScreen()
        {
            await new SupplierService(InstanceFactory.GetInstance<IServer>(), Dialogs).Login("supplier1", "SupplierPass1");
            var tradeService = InstanceFactory.GetInstance<ITradeService>();
            foreach (int quantity in new[] { 1, 2 })
            {
                await tradeService.CreateOrder(new Order { ClientId = "distributor1", ClientType = UserType.Distributor, VendorId = "supplier1", VendorType = UserType.Supplier,
                    Status = OrderStatus.PENDING_PAYMENT, Products = new System.Collections.ObjectModel.ObservableCollection<Product> { new DistributorProduct(3, quantity, LicenceType.Local, false) } });
            }
            var pages = new ScreenNavigationService();
            pages.SubPages["SharedViews/OrderDetailsView.xaml"] = model =>
            {
                var details = new OrderDetailsViewModel(pages, Dialogs);
                details.Initialize(model);
                details.OrderElements.Single().UnitPrice = "10";
                details.PONumber = "PO-7";
                details.FinishCommand.Execute(null);
            };
            var orders = new OrdersViewModel(pages, Dialogs, tradeService, InstanceFactory.GetInstance<ISharedService>());
            orders.Initialize(new OrdersModel("distributor1", UserType.Distributor, "supplier1", UserType.Supplier, OrderStatus.All, true));
            await WaitUntil(() => orders.SelectedOrder != null);
            Order second = orders.SelectedOrder, first = orders.Orders.Single(o => o != second);

            orders.GetOrderDetailsCommand.Execute(null);
            await WaitUntil(() => !orders.IsBusy);
            orders.CancelOrderCommand.Execute(null);
            await WaitUntil(() => second.Status == OrderStatus.REJECTED && !orders.IsBusy);
            orders.SelectedOrder = first;
            orders.MarkOrderAsPaidCommand.Execute(null);
            await WaitUntil(() => first.Status == OrderStatus.PENDING_DELIVERY && !orders.IsBusy);
            orders.SendInvoiceCommand.Execute(null);
            await WaitUntil(() => first.Status == OrderStatus.AWAITING_DELIVERY && !orders.IsBusy);

            var stored = await tradeService.GetOrders("supplier1", UserType.Supplier, "distributor1", UserType.Distributor, OrderStatus.None);
            Assert.Equal(new[] { (OrderStatus.AWAITING_DELIVERY, (string)null), (OrderStatus.REJECTED, "PO-7") }, stored.Select(o => (o.Status, o.PONumber)));
            Assert.Equal(10, Product.FromXml(XElement.Parse(stored.Last().xOrderBody).Element("Product")).UnitPrice);

            // An order no longer on the server (an unknown id) is refused, and the screen keeps its status.
            orders.SelectedOrder = new Order { OrderId = 999, Status = OrderStatus.PENDING_DELIVERY };
            orders.SendInvoiceCommand.Execute(null);
            await WaitUntil(() => Dialogs.Shown.Contains("operationFailedDoYouWantToTryAgain") && !orders.IsBusy);
            Assert.Equal(OrderStatus.PENDING_DELIVERY, orders.SelectedOrder.Status);
        }

        [Fact]
        public void AnOrderWithAPriceThatIsNoNumberOrAnUnknownCurrencyHasErrors()
        {
            var order = new Order { ClientId = "distributor1", Products = new System.Collections.ObjectModel.ObservableCollection<Product> { new DistributorProduct(3, 1, LicenceType.Online, false) } };
            var details = new OrderDetailsViewModel(navigation, Dialogs);
            details.Initialize(new OrderDetailModel(order));
            details.Currency = "EUR";
            Assert.False(details.HasErrors);

            details.OrderElements.Single().UnitPrice = "twelve";
            Assert.True(details.HasErrors);
            details.OrderElements.Single().UnitPrice = "12";
            details.Currency = "XXY";
            Assert.True(details.HasErrors);
        }
    }
}
