/*
 * Lists the orders between one client and one vendor, each given with a user type and filtered by
 * status, and lets the user open, pay, cancel or invoice the selected one. Initialize takes an
 * OrdersModel, loads the orders through the trade service and selects the highest OrderId. The
 * commands call the trade service for SelectedOrder, set its Status locally instead of reloading,
 * and raise Orders and the button flags derived from that Status. Before an order is marked paid,
 * a distributor vendor's licenses or a company vendor's remaining home subscription days are
 * checked. Each command other than Back sets IsBusy while it runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient;
using Evvanor.Common;
using Evvanor.VR.Shared;
using Evvanor.VR.Contracts.AppDistributor;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.Common.Services;
using Evvanor.VR.WebServicesClient.Server;
using Server = Evvanor.VR.WebServicesClient.Server;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.ViewModels
{
    /// <summary>
    /// A view model which manages orders list
    /// </summary>
    public class OrdersViewModel : BaseViewModel, IViewModel
    {
        #region Private members
        /// <summary>
        /// Order currently shown in the detail pane. Null hides the details and every order action
        /// button.
        /// </summary>
        private Order _selectedOrder;
        /// <summary>
        /// Navigation service
        /// </summary>
        private INavigationService navigationService;
        /// <summary>
        /// Dialog service
        /// </summary>
        private IDialogService dialogService;
        /// <summary>
        /// Trade service
        /// </summary>
        private ITradeService tradeService;
        /// <summary>
        /// Shared service
        /// </summary>
        private ISharedService sharedService;

        /// <summary>
        /// Wether the view is busy or not
        /// </summary>
        private bool _isBusy;

        /// <summary>
        /// Valid orders for the current user
        /// </summary>
        private ObservableCollection<Order> _orders;

        /// <summary>
        /// Filter model
        /// </summary>
        private OrdersModel _model;
        #endregion

        #region Constructor
        /// <summary>
        /// Empty constructor for design purposes only
        /// </summary>
        public OrdersViewModel()
        {
        }

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="navigationService">Navigation service</param>
        /// <param name="dialogService">Dialog service</param>
        /// <param name="tradeService">Trade service</param>
        /// <param name="sharedService">Shared service</param>
        public OrdersViewModel(INavigationService navigationService, IDialogService dialogService, ITradeService tradeService, ISharedService sharedService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.tradeService = tradeService;
            this.sharedService = sharedService;
            InitializeCommands();

            RegisterMe(this);
        }

        /// <summary>
        /// Returns a fake orders view model (for test prupose only)
        /// </summary>
        /// <returns></returns>
        public static OrdersViewModel FakeOrdersViewModel()
        {
            // Design/test instance with a company-to-patient filter and two sample orders.
            return FakeOrdersViewModel(FakeOrdersModel(), fakeOrdersPatientList());
        }

        public static OrdersViewModel FakeOrdersViewModel(OrdersModel model, ObservableCollection<Order> orders)
        {
            // The parameterless constructor creates no commands and leaves the trade, navigation
            // and shared services null, so this instance only serves bindings. dialogService is
            // set so that Title can resolve texts. SelectedOrder becomes the first item of the
            // collection as passed, not of the sorted Orders copy.
            return new OrdersViewModel()
            {
                dialogService = InstanceFactory.GetInstance<IDialogService>(),
                Model = model,
                Orders = orders,
                SelectedOrder = orders.FirstOrDefault()
            };
        }
        #endregion

        #region IViewModel implementations

        /// <summary>
        /// Screen title
        /// </summary>
        public string Title
        {
            get
            {
                // Without a model only the orders text is shown. Otherwise the client and vendor
                // types are lowercased and used as text keys: PATIENT and COMPANY look up patient
                // and company, giving "orders text: patient → company" with both resolved texts
                // lowercased.
                return Model == null ? dialogService.GetText("orders") : string.Format("{0}: {1} → {2}", dialogService?.GetText("orders"), dialogService?.GetText(Model.ClientType.ToString().ToLower()).ToLower(), dialogService?.GetText(Model.VendorType.ToString().ToLower()).ToLower());
            }
        }

        /// <summary>
        /// Screen subtitle
        /// </summary>
        public string SubTitle { get { return string.Empty; } }

        /// <summary>
        /// Back relay command
        /// </summary>
        public RelayCommand BackCommand { get; set; }

        /// <summary>
        /// Order details relay command
        /// </summary>
        public RelayCommand GetOrderDetailsCommand { get; set; }
        /// <summary>
        /// Mark as paid relay command
        /// </summary>
        public RelayCommand MarkOrderAsPaidCommand { get; set; }
        /// <summary>
        /// Cancel order relay command
        /// </summary>
        public RelayCommand CancelOrderCommand { get; set; }
        /// <summary>
        /// Send invoice relay command
        /// </summary>
        public RelayCommand SendInvoiceCommand { get; set; }

        /// <summary>
        /// Refresh distributor
        /// </summary>
        public RelayCommand RefreshDistributorCommand { get; set; }

        /// <summary>
        /// Wether the view is busy or not
        /// </summary>
        public bool IsBusy { get { return _isBusy; } set { _isBusy = value; RaisePropertyChanged("IsBusy"); } }

        /// <summary>
                 /// Wether the detail view is visible or not
                 /// </summary>
        public bool IsDetailsVisible { get { return SelectedOrder != null; } }
        /// <summary>
        /// Wether the mark as paid button is enabled or not
        /// </summary>
        public bool IsMarkAsPaidVisible { get { if (Model != null && !Model.IsAllowedToConfirmOrders) { return false; } if (SelectedOrder == null) { return false; } if (SelectedOrder.Status == OrderStatus.PENDING_PAYMENT || SelectedOrder.Status == OrderStatus.AWAITING_PAYMENT) { return true; } else { return false; } } }

        /// <summary>
        /// Wether the cancel button is enabled or not
        /// </summary>
        public bool IsCancelVisible { get { if (Model != null && !Model.IsAllowedToConfirmOrders) { return false; } if (SelectedOrder == null) { return false; } var status = SelectedOrder.Status;return status == OrderStatus.PENDING_PAYMENT || status == OrderStatus.AWAITING_PAYMENT; } }
        /// <summary>
        /// Wether the mark as invoice delivered button is enabled or not
        /// </summary>
        public bool IsInvoiceDeliveredVisible { get { if (Model != null && !Model.IsAllowedToConfirmOrders) { return false; } if (SelectedOrder == null) { return false; } if (SelectedOrder.Status == OrderStatus.PENDING_DELIVERY) { return true; } else { return false; } } }

        /// <summary>
        /// Wether the refresh distributor button is visible or not
        /// </summary>
        public bool IsRefreshDistributorVisible { get { return sharedService?.PanelType == UserType.DISTRIBUTOR && Model?.VendorType == UserType.DISTRIBUTOR && Model?.ClientType == UserType.COMPANY; } }

        /// <summary>
        /// All the available orders
        /// </summary>
        public ObservableCollection<Order> Orders { get { if (_orders == null) { _orders = new ObservableCollection<Order>(); } return new ObservableCollection<Order>(_orders.OrderByDescending(x => x.LastStatusChanged)); } set { _orders = value; RaisePropertyChanged("Orders"); RaisePropertyChanged("DoesAnyOrderExist"); } }

        public Order SelectedOrder
        {
            get
            {
                return _selectedOrder;
            }

            set
            {
                // The visibility flags are computed from the selected order's Status, so they are
                // raised on every change. A Model change does not raise them, so they reflect a
                // new Model only once SelectedOrder is assigned again, as Initialize does after
                // loading.
                _selectedOrder = value;
                RaisePropertyChanged("SelectedOrder");
                RaisePropertyChanged("IsDetailsVisible");
                RaisePropertyChanged("IsMarkAsPaidVisible");
                RaisePropertyChanged("IsCancelVisible");
                RaisePropertyChanged("IsInvoiceDeliveredVisible");
            }
        }

        /// <summary>
        /// Does any order exist?
        /// </summary>
        public bool DoesAnyOrderExist { get { return Orders.Count >= 1; } }
        #endregion

        #region Member functions
        /// <summary>
        /// Initializes the view model
        /// </summary>
        /// <param name="param">Args to initialize view model</param>
        /// <param name="visualStateName">Visual state name</param>
        public async void Initialize(object param, string visualStateName = null)
        {
            // Only an OrdersModel of exactly that type is accepted; null or any other argument, a
            // subclass included, leaves the view unchanged without error. Being async void, the
            // method returns to its caller at the first await, before the orders arrive.
            if (param != null && param.GetType() == typeof(OrdersModel))
            {
                Model = param as OrdersModel;
                navigationService.RequestMenuRefresh();
                await loadData(Model);
                // Orders is a freshly sorted copy on each read, so the highest OrderId is found by
                // Max regardless of position: ids 19 and 20 select 20. An empty or failed load
                // leaves SelectedOrder as it was.
                if (Orders.Any())
                {
                    var selectId = Orders.Max(x => x.OrderId);
                    SelectedOrder = Orders.Where(x => x.OrderId == selectId).FirstOrDefault();
                }
            }
        }

        public OrdersModel Model
        {
            get
            {
                return _model;
            }

            set
            {
                _model = value;
                RaisePropertyChanged("Model");
                // IsRefreshDistributorVisible reads the model's vendor and client types, so it is
                // raised with it.
                RaisePropertyChanged("IsRefreshDistributorVisible");
            }
        }

        private async Task loadData(OrdersModel model)
        {
            IsBusy = true;
            // Clearing first means a failed request leaves an empty list, not the previous
            // filter's orders. Each assignment also raises DoesAnyOrderExist. Any exception from
            // GetOrders is swallowed.
            Orders = new ObservableCollection<Order>();
            try
            {
                Orders = await tradeService.GetOrders(model.VendorId, model.VendorType, model.ClientId, model.ClientType, model.OrderStatus);
            }
            catch (Exception)
            {
                IsBusy = false;
                return;
            }
            IsBusy = false;
        }
        
        /// <summary>
        /// Returns true when every product other than home therapy and online ones has enough
        /// licenses in the logged-in distributor's XML inventory. Otherwise it shows a report of
        /// the shortfalls and returns false.
        /// </summary>
        private async Task<bool> checkDistributorInventory(Order o)
        {
            var distService = InstanceFactory.GetInstance<IDistributorService>();

            //in case we are paying for an order, we need to check if there are available licenses
            var missingLicenses = new Dictionary<Product, int>();
            foreach (var product in o.Products)
            {
                if (product.Id != (int)StaticProduct.HomeTherapy && !product.IsOnline) //check home therapy separately, rest of the products must have the same amount of licenses
                {
                    // Finds the Product element whose id attribute equals the product id and reads
                    // licensesDemo for demo products or licenses otherwise; a missing element or
                    // attribute counts as zero. SingleOrDefault throws if two elements share the
                    // id, and the int cast throws on an element without an id attribute.
                    var distributorProduct = distService.LoggedInDistributor.XInventory.Elements("Product").SingleOrDefault(p => (int)p.Attribute("id") == product.Id)?.Attribute(product.IsDemo ? "licensesDemo" : "licenses");
                    var availableLicenses = distributorProduct == null ? 0 : (int)distributorProduct;

                    if (product.Quantity > availableLicenses)
                    {
                        // Records the shortfall: 5 ordered with 3 available adds 2. It is listed
                        // below as a tab, a bullet, "DEMO " for demo products, the name and the
                        // count.
                        missingLicenses.Add(product, product.Quantity - availableLicenses);
                    }
                }
            }
            //no licenses missing, ok
            if (missingLicenses.Count == 0)
            {
                return true;
            }
            //some are missing
            else
            {
                //generate a report of the missing products
                var missingReport = new StringBuilder();
                missingReport.AppendLine(dialogService.GetText("missingLicenses"));
                foreach (var m in missingLicenses)
                {
                    missingReport.AppendLine("\t• " + (m.Key.IsDemo ? "DEMO " : "") + m.Key.Name + " - " + m.Value);
                }
                //let the distributor know that there are products missing
                await dialogService.ShowMessage(missingReport.ToString(), "orderCannotBeProcessed", false);
                return false;
            }
        }

        /// <summary>
        /// Reads the target days of the order's first HomeTherapyProduct, and First throws if there
        /// is none. These are compared with the admin's remaining home subscription days: 30
        /// ordered with 20 left shows the warning and returns false, while equal values pass.
        /// </summary>
        private async Task<bool> checkAdminInventory(Order o)
        {
            var therService = InstanceFactory.GetInstance<ITherapistService>();
            //check if the admin has enough home subscription to give
            var orderedHomeTherapyDays = o.Products.OfType<HomeTherapyProduct>().First().TargetHomeTherapyDays;
            var availableHomeTherapyDays = await therService.GetAdminHomeSubscriptionDaysLeft();
            if(orderedHomeTherapyDays > availableHomeTherapyDays)
            {
                await dialogService.ShowMessage(string.Empty, "youCannotTransferAnyAmountOfYourHomeSubscriptionToThePatientDueT", false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Initialize relay commands
        /// </summary>
        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
                return;
            });

            // Opens the selected order's details in Edit state when the model allows confirming
            // orders, else in Preview. After the awaited navigation, the detail is saved through
            // the trade service unless the detail view set CanceledEdit. Model is read without a
            // null check, so Initialize must have set it. A failed save only clears IsBusy and
            // returns.
            GetOrderDetailsCommand = new RelayCommand(async () =>
            {
                IsBusy = true;

                if (SelectedOrder != null)
                {
                    var odm = new OrderDetailModel(SelectedOrder);
                    if (Model.IsAllowedToConfirmOrders)
                    {
                        await navigationService.AwaitableNavigate("SharedViews/OrderDetailsView.xaml", odm, OrderDetailsVisualStates.Edit.ToString(), Key);
                    }
                    else
                    {
                        await navigationService.AwaitableNavigate("SharedViews/OrderDetailsView.xaml", odm, OrderDetailsVisualStates.Preview.ToString(), Key);
                    }

                    // save order
                    if (!odm.CanceledEdit)
                    {
                        try
                        {
                            await tradeService.UpdateOrder(odm.OrderDetail);
                        }
                        catch (EvvanorException exception)
                        {
                            IsBusy = false;
                            return;
                        }
                    }
                }

                // Makes the view read Orders again, which rebuilds the collection sorted by
                // LastStatusChanged, newest first.
                RaisePropertyChanged("Orders");
                IsBusy = false;
            });

            MarkOrderAsPaidCommand = new RelayCommand(async () =>
            {
                IsBusy = true;

                var order = SelectedOrder;
                if (order != null)
                {
                    try
                    {
                        // Stock checks depend on the vendor type: licenses for a distributor and
                        // home subscription days for a company. Other vendor types go straight to
                        // payment. A failed check shows its own message and ends the command.
                        if (Model.VendorType == UserType.DISTRIBUTOR && ! await checkDistributorInventory(order))
                        {
                            IsBusy = false;
                            return;
                        }

                        if (Model.VendorType == UserType.COMPANY && !await checkAdminInventory(order))
                        {
                            IsBusy = false;
                            return;
                        }
                        //check we don't have a cancelled order in our hands
                        await tradeService.MarkOrderAsPaid(order);
                        // The status is set locally instead of reloading. PENDING_DELIVERY hides
                        // Mark as paid and Cancel and shows the invoice button once the flags
                        // below are raised.
                        order.Status = OrderStatus.PENDING_DELIVERY;
                    }
                    catch (EvvanorException exception)
                    {
                        // An OrderCancelled error from the checks or the trade service marks the
                        // order ORDER_CANCELLED, and the list and buttons are refreshed. Any other
                        // EvvanorException aborts with the status unchanged, and other exception
                        // types are not caught here.
                        if(exception.Type != EvvanorExceptionType.OrderCancelled)
                        {
                            IsBusy = false;
                            return;
                        }
                        order.Status = OrderStatus.ORDER_CANCELLED;
                    }
                    RaisePropertyChanged("Orders");
                }

                RaisePropertyChanged("IsMarkAsPaidVisible");
                RaisePropertyChanged("IsCancelVisible");
                RaisePropertyChanged("IsInvoiceDeliveredVisible");
                IsBusy = false;
            });

            CancelOrderCommand = new RelayCommand(async () =>
            {
                IsBusy = true;

                var order = SelectedOrder;
                if (order != null)
                {
                    try
                    {
                        // Cancelling sets REJECTED locally. As with payment, an OrderCancelled
                        // error marks the order ORDER_CANCELLED, and any other EvvanorException
                        // returns without changes. The invoice button flag is not raised here; it
                        // is false for both resulting statuses.
                        await tradeService.CancelOrder(order);
                        order.Status = OrderStatus.REJECTED;
                    }
                    catch (EvvanorException exception)
                    {
                        if(exception.Type != EvvanorExceptionType.OrderCancelled)
                        {
                            IsBusy = false;
                            return;
                        }
                        order.Status = OrderStatus.ORDER_CANCELLED;
                    }
                    RaisePropertyChanged("Orders");
                    RaisePropertyChanged("IsMarkAsPaidVisible");
                    RaisePropertyChanged("IsCancelVisible");
                }
                IsBusy = false;
            });

            SendInvoiceCommand = new RelayCommand(async () =>
            {
                IsBusy = true;

                var order = SelectedOrder;
                if (order != null)
                {
                    try
                    {
                        // Unlike in the pay and cancel commands, every EvvanorException here
                        // aborts, OrderCancelled included. Only success moves the order to
                        // AWAITING_DELIVERY, which hides the invoice button.
                        await tradeService.MarkOrderAsCompleted(order);

                    }
                    catch (EvvanorException exception)
                    {
                        IsBusy = false;
                        return;
                    }
                    order.Status = OrderStatus.AWAITING_DELIVERY;
                    RaisePropertyChanged("Orders");
                    RaisePropertyChanged("IsInvoiceDeliveredVisible");
                }
                IsBusy = false;
            });

            RefreshDistributorCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                // The finally block clears IsBusy on success, after a caught EvvanorException, and
                // when any other exception propagates.
                try
                {
                    await InstanceFactory.GetInstance<IDistributorService>().RefreshDistributor();
                }
                catch (EvvanorException exception)
                {
                    return;
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }
        #endregion

        #region Testing data
        private static OrdersModel FakeOrdersModel()
        {
            // Sample filter: patient client, company vendor "a", all statuses, confirming allowed.
            return new OrdersModel("", UserType.PATIENT, "a", UserType.COMPANY, OrderStatus.ALL, true);
        }

        private static ObservableCollection<Order> fakeOrdersPatientList()
        {
            // Both sample orders share one HomeTherapyProduct instance. The second leaves
            // LastStatusChanged unset, so it sorts after the first in Orders.
            var product = new HomeTherapyProduct(UserType.PATIENT, 30);
            var result = new ObservableCollection<Order>
            {
                new Order
                {
                    VendorId = "adminLogin",
                    VendorType = UserType.COMPANY,
                    ClientId = "patientLogin",
                    ClientType = UserType.PATIENT,
                    ClientName = "patientName patientSurname".ToUpper(),
                SellerName = "adminName adminSurname".ToUpper(),
                SellerId = "adminLogin",
                Products = new ObservableCollection<Product>{product},
                Created = DateTime.Now,
                LastStatusChanged = DateTime.Now,
                Status = OrderStatus.PENDING_PAYMENT,
                Comments = "sampleComment",
                    PONumber = "12344",
                InvoiceNumber = "4666246236",
                ProformaNumber = "proforma",
                OrderId = 20
                },
                new Order
                {
                VendorId = "adminLogin",
                VendorType = UserType.COMPANY,
                ClientId = "patientLogin",
                ClientType = UserType.PATIENT,
                ClientName = "patientName patientSurname".ToUpper(),
                SellerName = "adminName adminSurname".ToUpper(),
                SellerId = "adminLogin",
                Products = new ObservableCollection<Product>{product},
                Created = DateTime.Now.AddMonths(-2).AddDays(-4),
                Status = OrderStatus.AWAITING_DELIVERY,
                OrderId = 19
                }
            };

            return result;
        }
        #endregion
    }
}
