/*
 * Keeps a distributor's license inventory on screen and turns quantity changes chosen by the user
 * into a supplier order. Initialize or a refresh puts a DistributorInventoryModel in Model.
 * FillInventory then joins the module list from the keyed XElement with the distributor's
 * xInventory XML into InventoryProducts, giving one InventoryProduct with four SubProducts per
 * module. The quantity commands change each SubProduct's QuantityShift, OrderedProducts rebuilds
 * the order lines from every positive shift on each read, and FinishCommand sends those lines
 * through ITradeService before zeroing the shifts. Refreshes reload Model from the distributor or
 * supplier service, depending on the running panel type, and carry pending shifts over to the
 * rebuilt products.
 */
namespace Evvanor.VR.ViewModel.AppDistributor
{
    using Evvanor.Common;
    using Evvanor.Common.Services;
    using Evvanor.VR.Contracts;
    using Evvanor.VR.Contracts.AppDistributor;
    using Evvanor.VR.Contracts.AppSupplier;
    using Evvanor.VR.Shared;
    using Evvanor.VR.ViewModel.ViewModels;
    using Evvanor.VR.WebServicesClient.Server;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml.Linq;

    /// <summary>
    /// Apart from Model and InventoryProducts, everything shown is computed on each read, including
    /// OrderedProducts and the empty flags, so any change to shifts or products must be followed by
    /// the matching RaisePropertyChanged calls.
    /// </summary>
    public class DistributorInventoryViewModel : BaseViewModel, IViewModel
    {
        #region Fields
        /// <summary>
        /// The five-argument constructor sets all five services; the parameterless one sets only
        /// dialogService and leaves the others null.
        /// </summary>
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ISupplierService supplierService;
        private ITradeService tradeService;
        private IDistributorService distributorService;

        #region Backing Elements

        private bool _isBusy;
        private DistributorInventoryModel _model;
        /// <summary>
        /// Set by the view's selection; GoToProductBalanceCommand passes it on as it stands.
        /// </summary>
        private InventoryProduct _selectedProduct;
        /// <summary>
        /// Created lazily by the InventoryProducts getter, then replaced whole by FillInventory
        /// rather than edited in place.
        /// </summary>
        private ObservableCollection<InventoryProduct> _inventoryProducts;

        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// Builds a fixed sample distributor with inline inventory XML for three products, loads it
        /// through FillInventory and puts a pending local full shift of 3 on the first listed
        /// product. InitializeCommands is not called, so all command properties stay null.
        /// </summary>
        public DistributorInventoryViewModel()
        {
            // Only the dialog service is resolved here; Title and the product names both read from
            // it.
            dialogService = InstanceFactory.GetInstance<IDialogService>();

            Distributor emptyDistributor = new Distributor();
emptyDistributor.ID = "d";
// Same shape that getAllModulesFromModulesDatabase reads: a root element with one Product element
// per product carrying an id and quantity attributes.
emptyDistributor.xInventory = "<xInventory>\r\n    <Product id=\"3\" days=\"1150\" licenses=\"4\" daysDemo=\"100\" licensesDemo=\"4\"/>\r\n    <Product id=\"4\" days=\"1450\" licenses=\"7\" />\r\n    <Product id=\"5\" days=\"1450\" licenses=\"7\" />\r\n  </xInventory>";

            DistributorInventoryModel model = new DistributorInventoryModel(emptyDistributor);
            Model = model;

            FillInventory(Model);
            // Needs at least one product after filtering. With this shift OrderedProducts yields
            // one line with that product's Id, 3, LicenceType.Local and a false last argument.
            InventoryProducts[0].ProductLocalFull.QuantityShift = 3;

            // OrderedProducts is computed, so the shift above reaches bindings only through this
            // notification.
            RaisePropertyChanged(nameof(OrderedProducts));
        }

        /// <summary>
        /// Loads no inventory; Initialize must be called with a DistributorInventoryModel before
        /// any member that reads Model is used.
        /// </summary>
        public DistributorInventoryViewModel(INavigationService navigationService, IDialogService dialogService, ISupplierService supplierService
            , ITradeService tradeService, IDistributorService distributorService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.supplierService = supplierService;
            this.tradeService = tradeService;
            this.distributorService = distributorService;

            // The commands exist only after this call.
            InitializeCommands();
            RegisterMe(this);
        }

        #endregion

        #region View Bindings

        #region Properties

        public string Title
        {
            get
            {
                return dialogService.GetText("inventory");
            }
        }

        public string SubTitle
        { 
            get
            {
                // Requires Model and its Distributor to be set, which is not the case before
                // Initialize or after Initialize with a model of another type.
                return Model.Distributor.InstitutionName;
            }
        }
        #endregion

        #region Commands

        public RelayCommand BackCommand { get; set; }
        public RelayCommand FinishCommand { get; set; }
        public RelayCommand OrdersHistoryCommand { get; set; }
        public RelayCommand GoToProductBalanceCommand { get; set; }
        public RelayCommand RefreshCommand { get; set; }

        public RelayCommand<InventoryProduct.SubProduct> QuantityAddOnlineFullCommand { get; set; }
        public RelayCommand<InventoryProduct.SubProduct> QuantityAddLocalFullCommand { get; set; }
        public RelayCommand<InventoryProduct.SubProduct> QuantityAddOnlineDemoCommand { get; set; }
        public RelayCommand<InventoryProduct.SubProduct> QuantityAddLocalDemoCommand { get; set; }
        public RelayCommand<InventoryProduct.SubProduct> QuantitySubstractOnlineFullCommand { get; set; }
        public RelayCommand<InventoryProduct.SubProduct> QuantitySubstractLocalFullCommand { get; set; }
        public RelayCommand<InventoryProduct.SubProduct> QuantitySubstractOnlineDemoCommand { get; set; }
        public RelayCommand<InventoryProduct.SubProduct> QuantitySubstractLocalDemoCommand { get; set; }

        #endregion

        #region UI State

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public DistributorInventoryModel Model
        {
            get
            {
                return _model;
            }

            set
            {
                _model = value;
                // Only Model itself is notified; SubTitle and the products are not rebuilt by this
                // setter, so callers run FillInventory or RefreshInventory afterwards.
                RaisePropertyChanged(nameof(Model));
            }
        }

        public InventoryProduct SelectedProduct
        {
            get
            {
                return _selectedProduct;
            }

            set
            {
                _selectedProduct = value;
                RaisePropertyChanged(nameof(SelectedProduct));
            }
        }

        public ObservableCollection<InventoryProduct> InventoryProducts
        {
            get
            {
                // Never returns null: the first read creates an empty collection, so
                // IsInventoryEmpty and OrderedProducts work before FillInventory runs.
                return (_inventoryProducts) ?? (_inventoryProducts = new ObservableCollection<InventoryProduct>());
            }
            set
            {
                _inventoryProducts = value;
                RaisePropertyChanged(nameof(InventoryProducts));
            }
        }

        /// <summary>
        /// If the distributor doesn't have any products available in the facility cloud
        /// this is set to true, due to possible circumstances like new distributor.
        /// </summary>
        public bool IsInventoryEmpty
        {
            get
            {
                // Computed on each read; FillInventory and RefreshInventory raise its notification
                // after replacing the collection.
                return InventoryProducts.Count == 0;
            }
        }

        public bool IsSupplierPanelRunning
        {
            get
            {
                // Resolves ISharedService on each read, so the result follows the current
                // PanelType; both panel flags are false for any other user type.
                return InstanceFactory.GetInstance<ISharedService>().PanelType
                    == UserType.Supplier;
            }
        }

        public bool IsDistributorPanelRunning
        {
            get
            {
                return InstanceFactory.GetInstance<ISharedService>().PanelType
                    == UserType.Distributor;
            }
        }

        public bool IsOrderEmpty
        {
            get
            {
                // Builds a complete OrderedProducts collection just to count it; the result is
                // true when no sub-product has a positive shift.
                return OrderedProducts.Count == 0;
            }
        }

        /// <summary>
        /// Bound to order refresh button.
        /// Refresh button works only in a distributor panel mode.
        /// </summary>
        public bool EnableRefresh
        {
            get
            {
                // Also true when PanelType is neither supplier nor distributor, although
                // RefreshInventoryAndDistributor then reloads nothing.
                return !IsSupplierPanelRunning;
            }
        }
        #endregion
        #endregion
        #region Initialize

        public void Initialize(object model, string visualStateName = null)
        {
            IsBusy = true;

            // A model of another type becomes null here, and FillInventory then returns without
            // touching InventoryProducts.
            Model = model as DistributorInventoryModel;
            // Rebuilds the products from scratch, so every pending shift starts at zero.
            FillInventory(Model);

            IsBusy = false;
        }

        /// <summary>
        /// Swallows EvvanorException from the service calls, so a failed refresh leaves the current
        /// Model and products in place. Other exceptions propagate, such as the
        /// InvalidOperationException from FetchCorrectActualDistributor. The finally block clears
        /// IsBusy on every path.
        /// </summary>
        async Task TryRefreshInventory()
        {
            try
            {
                IsBusy = true;
                await RefreshInventoryAndDistributor();
            }
            catch (EvvanorException)
            {
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task RefreshInventoryAndDistributor()
        {
            // With neither a supplier nor a distributor panel running, nothing is reloaded.
            if (IsDistributorPanelRunning || IsSupplierPanelRunning)
            {
                // Must finish before RefreshInventory, because RefreshInventory reads the new
                // Model.
                await SetActualDistributor();
                RefreshInventory();
            }
        }

        async Task SetActualDistributor()
        {
            Distributor refreshedDistributor = await FetchCorrectActualDistributor();
            // A new wrapper replaces Model, so the old Distributor object is dropped rather than
            // updated.
            Model = new DistributorInventoryModel(refreshedDistributor);
        }

        /// <exception cref="EvvanorException">If something goes wrong during the API call.</exception>
        async Task<Distributor> FetchCorrectActualDistributor()
        {
            // In the distributor panel the service reloads its own logged-in distributor, and that
            // object is returned. In the supplier panel the distributor is fetched by the ID in
            // the current Model, so Model must already be set. If the running panel's service is
            // null, InvalidOperationException is thrown.
            if (IsDistributorPanelRunning && distributorService != null)
            {
                await distributorService.RefreshDistributor();
                return distributorService.LoggedInDistributor;
            }
            else if (IsSupplierPanelRunning && supplierService != null)
            {
                return await supplierService.GetDistributor(Model.Distributor.ID);
            }
            else
                throw new InvalidOperationException(); // Should not even happen.
        }
        #endregion
        #region PUBLIC

        /// <summary>
        /// Rebuilds InventoryProducts from the given model; a null model or distributor leaves the
        /// current list as it is. The new InventoryProduct objects carry zero shifts, so pending
        /// order lines are discarded; RefreshInventory copies them back where it needs them.
        /// </summary>
        void FillInventory(DistributorInventoryModel model, bool refresh = false)
        {
            if (model == null || model.Distributor == null)
                return;

            // OrderBy on a bool puts non-archived (false) before archived (true) and is stable, so
            // each group keeps its build order: modules-database order, then products 2 and 19.
            // E.g. ids [5 archived, 7, 2, 19] become [7, 2, 19, 5].
            IEnumerable<InventoryProduct> modules = getAllModulesFromModulesDatabase(model)
                .OrderBy(ip => ip.IsArchived);


            if (IsSupplierPanelRunning)
            {
                // The query is deferred, so LoggedInSupplier is read only when the
                // ObservableCollection constructor below enumerates it; in supplier mode
                // supplierService and LoggedInSupplier must both be non-null. Products 2 and 19
                // pass through this filter too and stay only if their IDs are allowed.
                modules = modules.Where(module => supplierService.LoggedInSupplier
                .AllowedModulesIDs.Contains(module.Id));
            }

            // Filter the debug only modules.
            modules = modules.Where(module => !module.IsDebugOnly);

            // Create an ObservableCollection of modules from all modules in all parameters.
            this.InventoryProducts = new ObservableCollection<InventoryProduct>(modules);


            // Fire property notifications.
            RaisePropertyChanged(nameof(IsInventoryEmpty));
            RaisePropertyChanged(nameof(OrderedProducts)); // empty now
            RaisePropertyChanged(nameof(IsOrderEmpty)); // = true, empty now
        }

        /// <summary>
        /// Reloads the products from the current Model while keeping the user's pending shifts.
        /// </summary>
        void RefreshInventory()
        {
            // Keeps the old collection because FillInventory assigns a new one, and the old
            // objects still hold the shifts.
            ObservableCollection<InventoryProduct> previousInventory = InventoryProducts;

            FillInventory(Model);
            RestoreQuantityShift();

            // A local function, so it can read previousInventory directly.
            void RestoreQuantityShift()
            {
                foreach (InventoryProduct product in previousInventory)
                {
                    // Matches on Id, Name, IsAvailableOnline and IsDebugOnly; SingleOrDefault
                    // throws InvalidOperationException if more than one new product matches. An
                    // old product with no match, e.g. one now filtered out for the supplier, loses
                    // its shifts.
                    var sameProduct = InventoryProducts.SingleOrDefault(p =>
                        p.Id == product.Id
                        && p.Name == product.Name
                        && p.IsAvailableOnline == product.IsAvailableOnline
                        && p.IsDebugOnly == product.IsDebugOnly);

                    if (sameProduct != null)
                    {
                        // Copies only the shifts; Quantity keeps the value freshly loaded from the
                        // inventory XML.
                        sameProduct.ProductOnlineFull.QuantityShift = product.ProductOnlineFull.QuantityShift;
                        sameProduct.ProductOnlineDemo.QuantityShift = product.ProductOnlineDemo.QuantityShift;
                        sameProduct.ProductLocalFull.QuantityShift = product.ProductLocalFull.QuantityShift;
                        sameProduct.ProductLocalDemo.QuantityShift = product.ProductLocalDemo.QuantityShift;
                    }
                }
            }

            // Fire property notifications.
            RaisePropertyChanged(nameof(IsInventoryEmpty));
            RaisePropertyChanged(nameof(OrderedProducts));
            RaisePropertyChanged(nameof(IsOrderEmpty));
        }

        /// <summary>
        /// Builds one InventoryProduct per Module element of the keyed modules XElement, adds
        /// products 2 and 19, then loads each product's quantities from the distributor's
        /// xInventory. xInventory must be well-formed XML, or XElement.Parse throws.
        /// </summary>
        List<InventoryProduct> getAllModulesFromModulesDatabase(DistributorInventoryModel model)
        {
            var modules = new List<InventoryProduct>();

            // Collection of all Modules from DB
            XElement allModulesDB = InstanceFactory.GetInstance<XElement>(
                InstanceFactoryElements.AllModulesFromDB.ToString());

            // Distributor's inventory from DB
            XElement xDistributorInventory = XElement.Parse(model.Distributor.xInventory);

            // Get all XElement Modules and convert it to InventoryProduct
            foreach (XElement element in allModulesDB.Elements("Module"))
            {
                // The explicit int conversion throws if a Module has no id attribute. The name
                // comes from dialog text keyed by that id, e.g. id 4 reads key product4Name.
                int productId = (int)element.Attribute("id");
                string moduleName = dialogService.GetText($"product{productId}Name");
                // A missing IsDebugOnly or Archived attribute means false; the null checks are
                // needed because the explicit bool conversion throws on a null attribute.
                bool isDebugOnly = element.Attribute("IsDebugOnly") != null ? (bool)element.Attribute("IsDebugOnly")
                    : false;
                bool isArchived = element.Attribute("Archived") != null ? (bool)element.Attribute("Archived") :
                    false;

                modules.Add(new InventoryProduct(
                    productId,
                    moduleName,
                    Module.IsModuleAvailableOnline(productId),
                    isDebugOnly,
                    isArchived
                ));
            }

            // Add also training and upgrade which aren't saved in the modules database.
            modules.Add(new InventoryProduct(2, dialogService.GetText($"product2Name"), true, false, false));
            modules.Add(new InventoryProduct(19, dialogService.GetText($"product19Name"), true, false, false));

            // Load states from the facility's cloud.
            foreach (InventoryProduct product in modules)
            {
                // Every Product element in xInventory needs an id, since the int conversion in
                // this predicate throws otherwise; with duplicate ids the first element wins.
                XElement xInventoryProduct = xDistributorInventory.Elements("Product")
                    .FirstOrDefault(e => (int)e.Attribute("id") == product.Id);

                // A product absent from the inventory gets a zero-filled state, so LoadState
                // always creates all four sub-products and later code reads them without null
                // checks.
                if (xInventoryProduct == null)
                {
                    xInventoryProduct = new XElement("Product");
                    xInventoryProduct.SetAttributeValue("id", product.Id);
                    xInventoryProduct.SetAttributeValue("licenses", 0);
                    xInventoryProduct.SetAttributeValue("days", 0);
                    xInventoryProduct.SetAttributeValue("licensesDemo", 0);
                    xInventoryProduct.SetAttributeValue("daysDemo", 0);
                }

                product.LoadState(xInventoryProduct);
            }

            return modules;
        }

        /// <summary>
        /// Rebuilt on every read, taking only positive shifts, in the order local demo, online
        /// demo, local full, online full for each product. E.g. product 5 with LocalFull shift 2
        /// and OnlineDemo shift 100 yields (5, 100, Online, true) then (5, 2, Local, false); the
        /// last argument is true for the demo sub-products.
        /// </summary>
        public ObservableCollection<Product> OrderedProducts
        {
            get
            {
                ObservableCollection<Product> products = new ObservableCollection<Product>();

                foreach (InventoryProduct p in InventoryProducts)
                {
                    if (p.ProductLocalDemo.QuantityShift > 0)
                    {
                        products.Add(new DistributorProduct(p.Id, p.ProductLocalDemo.QuantityShift, LicenceType.Local, true));
                    }

                    if (p.ProductOnlineDemo.QuantityShift > 0)
                    {
                        products.Add(new DistributorProduct(p.Id, p.ProductOnlineDemo.QuantityShift, LicenceType.Online, true));
                    }

                    if (p.ProductLocalFull.QuantityShift > 0)
                    {
                        products.Add(new DistributorProduct(p.Id, p.ProductLocalFull.QuantityShift, LicenceType.Local, false));
                    }

                    if (p.ProductOnlineFull.QuantityShift > 0)
                    {
                        products.Add(new DistributorProduct(p.Id, p.ProductOnlineFull.QuantityShift, LicenceType.Online, false));
                    }
                }

                return products;
            }
        }
        #endregion
        #region Private

        void InitializeCommands()
        {
            #region BackCommand

            // Leaving discards the order being built; nothing is sent or saved.
            this.BackCommand = new RelayCommand(async () =>
            {
                ResetInventoryShift();
                await navigationService.GoBack(this.Key);
            });

            #endregion

            #region  QuantityAdd/SubstractXYZCommand

            // Local sub-products step by 1 and online ones by 100; the command parameter must be
            // the SubProduct to change.
            QuantityAddLocalFullCommand = new RelayCommand<InventoryProduct.SubProduct>(
                p => ShiftQuantity(p, 1));

            QuantityAddLocalDemoCommand = new RelayCommand<InventoryProduct.SubProduct>(
                p => ShiftQuantity(p, 1));

            QuantityAddOnlineFullCommand = new RelayCommand<InventoryProduct.SubProduct>(
                p => ShiftQuantity(p, 100));

            QuantityAddOnlineDemoCommand = new RelayCommand<InventoryProduct.SubProduct>(
                p => ShiftQuantity(p, 100));

            QuantitySubstractLocalFullCommand = new RelayCommand<InventoryProduct.SubProduct>(
                p => ShiftQuantity(p, -1));

            QuantitySubstractLocalDemoCommand = new RelayCommand<InventoryProduct.SubProduct>(
                p => ShiftQuantity(p, -1));

            QuantitySubstractOnlineFullCommand = new RelayCommand<InventoryProduct.SubProduct>(
                p => ShiftQuantity(p, -100));

            QuantitySubstractOnlineDemoCommand = new RelayCommand<InventoryProduct.SubProduct>(
                p => ShiftQuantity(p, -100));

            #endregion

            #region FinishCommand

            // Builds an order from the current shifts, lets the user review it, sends it, then
            // shows the order history and goes back. Requires supplierService with a
            // LoggedInSupplier, which is used as the vendor.
            FinishCommand = new RelayCommand(async () =>
            {
                IsBusy = true;

                // Products takes the collection that OrderedProducts builds at this moment, so
                // later shift changes do not alter this order.
                Order order = new Order
                {
                    ClientId = Model.Distributor.ID,
                    ClientType = UserType.Distributor,
                    VendorId = supplierService.LoggedInSupplier.ID,
                    VendorType = UserType.Supplier,
                    ClientName = Model.Distributor.InstitutionName ?? string.Empty,
                    Products = OrderedProducts
                };

                OrderDetailModel odm = new OrderDetailModel(order);

                // Waits until the details view returns; the Create visual state opens it for a new
                // order.
                await navigationService.AwaitableNavigate("SharedViews/OrderDetailsView.xaml",
                    odm,
                    OrderDetailsVisualStates.Create.ToString(),
                    this.Key);

                // A cancelled review keeps the shifts so the user can go on editing.
                if (odm.CanceledEdit)
                {
                    IsBusy = false;
                    return;
                }

                try
                {
                    // On EvvanorException the shifts are kept and the screen stays open, so the
                    // same order can be sent again.
                    await tradeService.CreateOrder(order);
                }
                catch (EvvanorException)
                {
                    IsBusy = false;
                    return;
                }
                // The shifts are cleared only after CreateOrder succeeds.
                ResetInventoryShift();
                IsBusy = false;

                // Navigate to order history.
                var ordersVM = new OrdersModel(
                    clientId: Model.Distributor.ID,
                    clientType: UserType.Distributor,
                    vendorId: supplierService.LoggedInSupplier.ID,
                    vendorType: UserType.Supplier,
                    orderStatus: OrderStatus.InActivation,
                    isAllowedToConfirmOrders: true);

                // Shows orders in InActivation status for this distributor and supplier, with
                // confirming allowed, before navigating back.
                await navigationService.AwaitableNavigate("SharedViews/OrdersView.xaml", ordersVM, this.Key);

                // Navigate back to hospital list.
                await navigationService.GoBack(this.Key);
            });
            #endregion
            #region OrdersHistoryCommand

            // Opens the order history for this distributor and reloads the inventory when the
            // history view returns.
            OrdersHistoryCommand = new RelayCommand(async () =>
            {
                OrdersModel ordersVM;

                // Without a logged-in supplier, the history opens with an empty vendor id and
                // confirming disabled.
                if (supplierService.LoggedInSupplier != null)
                {
                    ordersVM = new OrdersModel(
                    clientId: Model.Distributor.ID,
                    clientType: UserType.Distributor,
                    vendorId: supplierService.LoggedInSupplier.ID,
                    vendorType: UserType.Supplier,
                    orderStatus: OrderStatus.InActivation,
                    isAllowedToConfirmOrders: true);
                }
                else
                {
                    ordersVM = new OrdersModel(
                    clientId: Model.Distributor.ID,
                    clientType: UserType.Distributor,
                    vendorId: "",
                    vendorType: UserType.Supplier,
                    orderStatus: OrderStatus.InActivation,
                    isAllowedToConfirmOrders: false);
                }

                await navigationService.AwaitableNavigate("SharedViews/OrdersView.xaml", ordersVM, this.Key);
                // The reload runs after the orders view returns; RefreshInventory keeps the
                // pending shifts.
                await TryRefreshInventory();
            });

            #endregion
            #region RefreshCommand

            // Runs the same guarded reload as after navigation, so an EvvanorException leaves the
            // screen unchanged.
            RefreshCommand = new RelayCommand(async () =>
            {
                await TryRefreshInventory();
            });
            #endregion

            #region GoToProductBalance

            GoToProductBalanceCommand = new RelayCommand(async () =>
            {
                // SelectedProduct is passed on as it stands, null included.
                ProductBalanceModel pbVM = new ProductBalanceModel(
                    SelectedProduct, Model.Distributor.ID, Model.Distributor.InstitutionName);

                await navigationService.AwaitableNavigate("SharedViews/ProductBalanceView.xaml",
                    pbVM, this.Key);

                await TryRefreshInventory();
            });

            #endregion
        }

        /// <summary>
        /// Adds the shift and clamps the result at zero: an online shift of 50 minus 100 gives 0,
        /// and 0 plus 100 gives 100. OrderedProducts and IsOrderEmpty are raised because both are
        /// computed from the shifts; the SubProduct raises its own QuantityShift change.
        /// </summary>
        void ShiftQuantity(InventoryProduct.SubProduct subProduct, int shift)
        {
            subProduct.QuantityShift = Math.Max(0, subProduct.QuantityShift + shift);

            RaisePropertyChanged(nameof(OrderedProducts));
            RaisePropertyChanged(nameof(IsOrderEmpty));

            RaisePropertyChanged(nameof(InventoryProducts));
        }

        /// <summary>
        /// Zeroes all four shifts of each product in place; each SubProduct setter raises its own
        /// change notifications.
        /// </summary>
        void ResetInventoryShift()
        {
            foreach (InventoryProduct p in InventoryProducts)
            {
                p.ProductLocalFull.QuantityShift = 0;
                p.ProductLocalDemo.QuantityShift = 0;

                p.ProductOnlineFull.QuantityShift = 0;
                p.ProductOnlineDemo.QuantityShift = 0;
            }
        }
        #endregion
        #region Presentation

        #region Implementing IViewModel Explicicly

        /// <summary>
        /// The explicit implementations forward the interface members to the class's own
        /// OnNavigatedBack, OnNavigatingOut and Key.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            this.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            this.OnNavigatingOut();
        }

        VR.Contracts.NavigationKeys VR.Contracts.IViewModel.Key
        {
            get { return this.Key; }
        }
        #endregion
        #endregion
        /// <summary>
        /// One product row: identity and flags plus four SubProducts, local and online, full and
        /// demo. The SubProducts are null until LoadState runs, and
        /// getAllModulesFromModulesDatabase runs it on every product before they are exposed.
        /// </summary>
        public class InventoryProduct : ObservableObject
        {
            InventoryProduct.SubProduct _productLocalFull;
            InventoryProduct.SubProduct _productOnlineFull;
            InventoryProduct.SubProduct _productLocalDemo;
            InventoryProduct.SubProduct _productOnlineDemo;

            public int Id { get; set; }
            public string Name { get; set; }
            public bool IsAvailableOnline { get; set; }
            public bool IsDebugOnly { get; set; }
            public bool IsArchived { get; set; }
            /// <summary>
            /// Each sub-product property notifies only when the object is replaced, as LoadState
            /// does; shift edits notify through the SubProduct itself.
            /// </summary>
            public InventoryProduct.SubProduct ProductLocalFull
            {
                get
                {
                    return _productLocalFull;
                }

                set
                {
                    _productLocalFull = value;
                    RaisePropertyChanged(nameof(ProductLocalFull));
                }
            }
            public InventoryProduct.SubProduct ProductOnlineFull
            {
                get
                {
                    return _productOnlineFull;
                }

                set
                {
                    _productOnlineFull = value;
                    RaisePropertyChanged(nameof(ProductOnlineFull));
                }
            }
            public InventoryProduct.SubProduct ProductLocalDemo
            {
                get
                {
                    return _productLocalDemo;
                }

                set
                {
                    _productLocalDemo = value;
                    RaisePropertyChanged(nameof(ProductLocalDemo));
                }
            }
            public InventoryProduct.SubProduct ProductOnlineDemo
            {
                get
                {
                    return _productOnlineDemo;
                }

                set
                {
                    _productOnlineDemo = value;
                    RaisePropertyChanged(nameof(ProductOnlineDemo));
                }
            }

            public InventoryProduct(int id, string name, bool isAvailableOnline, bool isDebugOnly = false, bool isArchived = false)
            {
                Id = id;
                Name = name;
                IsAvailableOnline = isAvailableOnline;
                IsDebugOnly = isDebugOnly;
                IsArchived = isArchived;
            }

            /// <summary>
            /// Maps attributes to sub-products: licenses to local full, days to online full,
            /// licensesDemo to local demo and daysDemo to online demo; a missing attribute gives 0.
            /// E.g. days 1150, licenses 4, daysDemo 100 and licensesDemo 4 give local full 4,
            /// online full 1150, local demo 4 and online demo 100, while a product with only days
            /// and licenses gets 0 for both demo sub-products. Each call replaces all four objects,
            /// so their shifts reset to 0.
            /// </summary>
            public void LoadState(XElement xInventoryProductState)
            {
                XAttribute licenses = xInventoryProductState.Attribute("licenses");

                if (licenses != null)
                {
                    // The explicit int conversion throws FormatException if the attribute text is
                    // not an integer.
                    ProductLocalFull = new InventoryProduct.SubProduct((int)licenses);
                }
                else
                {
                    ProductLocalFull = new InventoryProduct.SubProduct(0);
                }

                XAttribute days = xInventoryProductState.Attribute("days");

                if (days != null)
                {
                    ProductOnlineFull = new InventoryProduct.SubProduct((int)days);
                }
                else
                {
                    ProductOnlineFull = new InventoryProduct.SubProduct(0);
                }

                XAttribute licensesDemo = xInventoryProductState.Attribute("licensesDemo");

                if (licensesDemo != null)
                {
                    ProductLocalDemo = new InventoryProduct.SubProduct((int)licensesDemo);
                }
                else
                {
                    ProductLocalDemo = new InventoryProduct.SubProduct(0);
                }

                XAttribute daysDemo = xInventoryProductState.Attribute("daysDemo");

                if (daysDemo != null)
                {
                    ProductOnlineDemo = new InventoryProduct.SubProduct((int)daysDemo);
                }
                else
                {
                    ProductOnlineDemo = new InventoryProduct.SubProduct(0);
                }
            }

            /// <summary>
            /// Quantity holds the count read from the inventory; QuantityShift holds the amount the
            /// user is adding to the order and starts at 0.
            /// </summary>
            public class SubProduct : ObservableObject
            {
                int _quantityShift;

                public SubProduct(int quantity)
                {
                    Quantity = quantity;
                }

                /// <summary>
                /// Not observable; within this code it is set only by the constructor and changes
                /// only when LoadState replaces the SubProduct.
                /// </summary>
                public int Quantity { get; set; }

                public bool IsQuantityShiftPositive
                {
                    get
                    {
                        return this.QuantityShift > 0;
                    }
                }

                /// <summary>
                /// Accepts any value, negatives included; only ShiftQuantity applies the zero
                /// floor.
                /// </summary>
                public int QuantityShift
                {
                    get
                    {
                        return _quantityShift;
                    }

                    set
                    {
                        _quantityShift = value;

                        // IsQuantityShiftPositive derives from this value, so both names are
                        // raised on each set.
                        RaisePropertyChanged(nameof(QuantityShift));
                        RaisePropertyChanged(nameof(IsQuantityShiftPositive));
                    }
                }
            }
        }
    }
}
