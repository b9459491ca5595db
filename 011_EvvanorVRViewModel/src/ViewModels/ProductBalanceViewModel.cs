/*
 * Shows the balance history of one inventory product for one distributor. Initialize takes a
 * ProductBalanceModel and loads the distributor's delivered sales and delivered purchases
 * (charges) through the trade service, plus its givebacks through the distributor service. It
 * turns every product line that matches the selected product into a balance item, sorts the items
 * newest first and stores a running inventory total on each item per licence category. The full
 * set is kept in _balanceItems, and the BalanceItems getter returns a freshly filtered copy for
 * the current FilterState. Commands switch the filter and open order or giveback details for the
 * selected row.
 */
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppDistributor;
using Evvanor.VR.ViewModel.AppDistributor;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Evvanor.VR.ViewModel.ViewModels
{
    public class ProductBalanceViewModel : BaseViewModel , IViewModel
    {
        /// <summary>
        /// The services stay null when the parameterless constructor is used; in the code shown,
        /// only Fake does that.
        /// </summary>
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITradeService tradeService;
        private IDistributorService distributorService;

        public ProductBalanceViewModel() { }
        /// <summary>
        /// The commands are created here, so a view model built without services also has no
        /// commands.
        /// </summary>
        public ProductBalanceViewModel(INavigationService navigationService, IDialogService dialogService, ITradeService tradeService, IDistributorService distributorService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.tradeService = tradeService;
            this.distributorService = distributorService;

            InitializeCommands();
            RegisterMe(this);
        }

        /// <summary>
        /// Provides sample data with one fake row and no Model, services or commands.
        /// </summary>
        public static ProductBalanceViewModel Fake()
        {
            return new ProductBalanceViewModel()
            {
                BalanceItems = new ObservableCollection<BalanceItem>() { BalanceItem.FakeBalanceItem() }
            };
        }

        /// <summary>
        /// OfflineFull covers local non-demo products, OfflineDemo covers local demo products, and
        /// Online covers online products. All shows every item, or only local items when the
        /// product is not available online.
        /// </summary>
        public enum FilterStates
        {
            All,
            OfflineFull,
            OfflineDemo,
            Online,
        }

        private bool _isBusy;
        #region UI Bindings

        public RelayCommand BackCommand { get; set; }
        public RelayCommand GoToDetailsCommand { get; set; }

        public RelayCommand FilterItemsAllCommand { get; set; }
        public RelayCommand FilterItemsOfflineFullCommand { get; set; }
        public RelayCommand FilterItemsOfflineDemoCommand { get; set; }
        public RelayCommand FilterItemsOnlineCommand { get; set; }

        /// <summary>
        /// Set to true during loading and detail navigation so the view can show progress.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy; set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }


        /// <summary>
        /// When Model is null, both operands are null, and string concatenation treats them as
        /// empty, giving ": ".
        /// </summary>
        public string SubTitle => Model?.DistributorInstitutionName + ": " + Model?.SelectedInventoryProduct.Name;


        public string Title => dialogService.GetText("productBalance");
        #endregion

        #region Page Variables

        private ProductBalanceModel _model;
        public ProductBalanceModel Model
        {
            get => _model; set
            {
                _model = value;
                RaisePropertyChanged(nameof(Model));
            }
        }

        private BalanceItem _selectedItem;
        /// <summary>
        /// Also raises IsDetailsVisible, because that value is computed from the selection.
        /// </summary>
        public BalanceItem SelectedItem
        {
            get => _selectedItem; set
            {
                _selectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
                RaisePropertyChanged(nameof(IsDetailsVisible));
            }
        }
        #endregion

        #region Computed Properties

        /// <summary>
        /// Holds the complete, unfiltered, date-sorted set; every filtered view is derived from it.
        /// </summary>
        private ObservableCollection<BalanceItem> _balanceItems;
        
        /// <summary>
        /// A null collection makes the lifted comparison false, so this is false before loading.
        /// </summary>
        public bool DoesAnyBalanceItemExist => _balanceItems?.Count > 0;  //only check the total item collection and not the ones being filtered by type

        public bool IsDetailsVisible => SelectedItem != null;

        /// <summary>
        /// The totals are null before loading. Order rows sold by the distributor are negative, so
        /// each sum is a net change. Example: rows of -5 and 2 give -3.
        /// </summary>
        public int? QuantityOnline => OnlineItems?.Sum(b => b.Quantity);
        public int? QuantityOfflineDemo => OfflineDemoItems?.Sum(b => b.Quantity);
        public int? QuantityOfflineFull => OfflineFullItems?.Sum(b => b.Quantity);
        private FilterStates _filterState;
        /// <summary>
        /// Raises every flag and BalanceItems, because each of them is recomputed from the filter
        /// state when it is read.
        /// </summary>
        public FilterStates FilterState
        {
            get => _filterState; set
            {
                _filterState = value;
                RaisePropertyChanged(nameof(FilterState));
                RaisePropertyChanged(nameof(IsFilterAll));
                RaisePropertyChanged(nameof(IsFilterOfflineDemo));
                RaisePropertyChanged(nameof(IsFilterOfflineFull));
                RaisePropertyChanged(nameof(IsFilterOnline));
                RaisePropertyChanged(nameof(IsProductAvailableOnline));
                RaisePropertyChanged(nameof(BalanceItems));   //as being displayed from a getter for balance items and is being filtered
            }
        }
        public bool IsFilterAll { get => FilterState == FilterStates.All; }
        public bool IsFilterOfflineDemo { get => FilterState == FilterStates.OfflineDemo; }
        public bool IsFilterOfflineFull { get => FilterState == FilterStates.OfflineFull; }
        public bool IsFilterOnline { get => FilterState == FilterStates.Online; }
        /// <summary>
        /// Defaults to true when there is no Model, so the All filter then shows every item.
        /// </summary>
        public bool IsProductAvailableOnline {  get => Model != null ? Model.SelectedInventoryProduct.IsAvailableOnline : true; }



        /// <summary>
        /// Each read creates a new ObservableCollection from a filtered list. Editing the returned
        /// collection does not change _balanceItems, and the view only refreshes when BalanceItems
        /// is raised.
        /// </summary>
        public ObservableCollection<BalanceItem> BalanceItems
        {
            get
            {
                // Lazy creation means the filters below never see a null backing collection here.
                if (_balanceItems == null)
                    _balanceItems = new ObservableCollection<BalanceItem>();

                List<BalanceItem> filteredBalanceItems;
                switch (FilterState)
                {
                    case FilterStates.All:
                        // A product that is not available online hides its online rows even under
                        // All.
                        if (IsProductAvailableOnline)
                            filteredBalanceItems = _balanceItems.ToList();
                        else
                            filteredBalanceItems = OfflineItems;
                        break;
                    case FilterStates.OfflineFull:
                        filteredBalanceItems = OfflineFullItems;
                        break;
                    case FilterStates.OfflineDemo:
                        filteredBalanceItems = OfflineDemoItems;
                        break;
                    case FilterStates.Online:
                        filteredBalanceItems = OnlineItems;
                        break;
                    // Reached only for values outside the four named states; it falls back to
                    // showing everything.
                    default:
                        filteredBalanceItems = _balanceItems.ToList();
                        break;
                }
                return new ObservableCollection<BalanceItem>(filteredBalanceItems);
            }

            // Replaces the full set and raises the existence flag and the category totals, which
            // all depend on it.
            set
            {
                _balanceItems = value;
                RaisePropertyChanged(nameof(BalanceItems));
                RaisePropertyChanged(nameof(SelectedItem));
                RaisePropertyChanged(nameof(DoesAnyBalanceItemExist));
                RaisePropertyChanged(nameof(QuantityOfflineDemo));
                RaisePropertyChanged(nameof(QuantityOfflineFull));
                RaisePropertyChanged(nameof(QuantityOnline));
            }
        }
        /// <summary>
        /// Each helper builds a new list but keeps the same item objects, in the same order as the
        /// source. FillInventoryState therefore updates the items that the view displays.
        /// </summary>
        private List<BalanceItem> OfflineItems => _balanceItems?.Where(i => i.Product.Type == LicenceType.Local).ToList();
        private List<BalanceItem> OfflineFullItems => _balanceItems?.Where(i => !i.Product.IsDemo && i.Product.Type == LicenceType.Local).ToList();
        private List<BalanceItem> OfflineDemoItems => _balanceItems?.Where(i => i.Product.IsDemo && i.Product.Type == LicenceType.Local).ToList();
        private List<BalanceItem> OnlineItems => _balanceItems?.Where(i => i.Product.Type == LicenceType.Online).ToList();




        #endregion


        /// <summary>
        /// The order of steps matters. Model must be set first, because loading reads DistributorId
        /// and SelectedInventoryProduct from it. The filter is reset to All before loading, so the
        /// first row selected after loading comes from the unfiltered view.
        /// </summary>
        public async void Initialize(object param, string visualStateName = null)
        {
            Model = (ProductBalanceModel)param;
            FilterState = FilterStates.All;
            await LoadBalanceItems();
            if (DoesAnyBalanceItemExist)
                SelectedItem = BalanceItems.FirstOrDefault();
        }

        private void InitializeCommands()
        {
            // Uses this page's navigation key so the navigation service knows which view to leave.
            BackCommand = new RelayCommand(async () => { await navigationService.GoBack(Key); });

            // Rows that are neither order nor giveback items do nothing. The two type checks
            // cannot both match, because the classes are siblings.
            GoToDetailsCommand = new RelayCommand(async () =>
            {
                IsBusy = true;

                if (SelectedItem != null)
                {
                    if (SelectedItem is OrderBalanceItem)
                        await GoToOrderDetails();

                    if (SelectedItem is GivebackBalanceItem)
                        await GoToGivebackDetails();
                }

                IsBusy = false;

            });

            // Each filter command sets the state first, so FirstOrDefault reads the newly filtered
            // list. The selection becomes null when that list is empty.
            FilterItemsAllCommand = new RelayCommand(() => { FilterState = FilterStates.All; SelectedItem = BalanceItems.FirstOrDefault(); });
            FilterItemsOfflineFullCommand = new RelayCommand(() => { FilterState = FilterStates.OfflineFull; SelectedItem = BalanceItems.FirstOrDefault(); });
            FilterItemsOfflineDemoCommand = new RelayCommand(() => { FilterState = FilterStates.OfflineDemo; SelectedItem = BalanceItems.FirstOrDefault(); });
            FilterItemsOnlineCommand = new RelayCommand(() => { FilterState = FilterStates.Online; SelectedItem = BalanceItems.FirstOrDefault(); });
        }


        #region View GoTo details

        /// <summary>
        /// Opens the order in its Preview visual state.
        /// </summary>
        private async Task GoToOrderDetails()
        {
            var orderDetailModel = new OrderDetailModel(((OrderBalanceItem)SelectedItem).Order);
            await navigationService.AwaitableNavigate("SharedViews/OrderDetailsView.xaml", orderDetailModel, OrderDetailsVisualStates.Preview.ToString(), Key);
        }

        private async Task GoToGivebackDetails()
        {
            GivebackBalanceItem givebackBalanceItem = (GivebackBalanceItem)SelectedItem;
            // Passes the raw Giveback as the parameter, unlike orders, which are wrapped in
            // OrderDetailModel.
            await navigationService.AwaitableNavigate("SharedViews/GivebackDetailsView.xaml", givebackBalanceItem.Giveback, Key);
        }


        #endregion


        #region Load Balance Items

        /// <summary>
        /// Any failure during loading is passed to ExceptionHandler and leaves the previous items
        /// in place. IsBusy is cleared after the catch in both cases.
        /// </summary>
        private async Task LoadBalanceItems()
        {
            IsBusy = true;
            try
            {
                var allItems = await GetAllBalanceItem();
                // Sorting must happen before FillInventoryState, which accumulates from the end of
                // each list. With newest first, the end holds the oldest row.
                allItems = allItems.OrderByDescending(x => x.Created).ToList();
                BalanceItems = new ObservableCollection<BalanceItem>(allItems);
                // The totals are computed separately for each category, so every row carries the
                // balance of its own licence category, even in the All view.
                FillInventoryState(OnlineItems);
                FillInventoryState(OfflineDemoItems);
                FillInventoryState(OfflineFullItems);
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e, nameof(LoadBalanceItems));
            }

            IsBusy = false;
        }



        #region Model Retrieval

        /// <summary>
        /// Merges three sources: orders the distributor made as vendor, charges it received, and
        /// givebacks. Order in this list does not matter, because the caller sorts by Created.
        /// </summary>
        private async Task<List<BalanceItem>> GetAllBalanceItem()
        {
            // Go get distributor orders and charges
            var allOrders = await TryGetDistributorAllOrders();
            // Charges below are filtered with the same delivered-status rule.
            var deliveredOrders = SelectDeliveredOrders(allOrders);
            List<OrderBalanceItem> orderItems = CreateOrderBalanceItemsMatchingSelectedProduct(deliveredOrders);

            var allCharges = await TryGetDistributorAllCharges();
            var deliveredCharges = SelectDeliveredOrders(allCharges);
            List<OrderBalanceItem> chargesItems = CreateOrderBalanceItemsMatchingSelectedProduct(deliveredCharges);


            // Go get distributor givebacks
            var allReturns = await TryGetDistributorAllReturns();
            List<GivebackBalanceItem> givebackItems = await TryCreateGivebackBalanceItemsMatchingSelectedProduct(allReturns);


            // Collate results
            List<BalanceItem> allMatchingBalanceItems = new List<BalanceItem>(orderItems);
            allMatchingBalanceItems.AddRange(chargesItems);
            allMatchingBalanceItems.AddRange(givebackItems);


            return allMatchingBalanceItems;
        }

        private async Task<ObservableCollection<Order>> TryGetDistributorAllOrders()
        {
            ObservableCollection<Order> orders = new ObservableCollection<Order>();
            try
            {
                // Starts from an empty collection, so a failed query yields no orders instead of
                // null.
                orders = await tradeService.GetOrders(Model.DistributorId, UserType.Distributor, "", UserType.Admin, OrderStatus.All);
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e, nameof(TryGetDistributorAllOrders));
            }
            return orders;
        }
        /// <summary>
        /// Only Delivered and Completed statuses count toward the balance; orders in any other
        /// status are dropped.
        /// </summary>
        private List<Order> SelectDeliveredOrders(ObservableCollection<Order> orders)
        {
            var deliveredOrderStatuses = new List<OrderStatus> { OrderStatus.Delivered, OrderStatus.Completed };
            var deliveredOrders = orders.Where(o => deliveredOrderStatuses.Contains(o.Status)).ToList();

            return deliveredOrders;
        }
        /// <summary>
        /// Every product line with the selected id becomes its own row. Example: an order holding
        /// two lines of that product yields two rows, each with its own quantity.
        /// </summary>
        private List<OrderBalanceItem> CreateOrderBalanceItemsMatchingSelectedProduct(List<Order> orders)
        {
            DistributorInventoryViewModel.InventoryProduct product = Model.SelectedInventoryProduct;

            List<OrderBalanceItem> orderItems = new List<OrderBalanceItem>();

            for (int i = 0; i < orders.Count; i++)
            {
                List<Product> matchingProducts = orders[i].Products.Where(p => p.Id == product.Id).ToList();   // Order can contain multiple matching product versions
                foreach (Product matchingProduct in matchingProducts)
                    orderItems.Add(new OrderBalanceItem(orders[i], matchingProduct));
            }
            return orderItems;
        }

        /// <summary>
        /// Manufacturer charges and AdminCentral charges are fetched separately and appended. If
        /// the second query throws, the first result has already been assigned and is still
        /// returned.
        /// </summary>
        private async Task<ObservableCollection<Order>> TryGetDistributorAllCharges()
        {
            ObservableCollection<Order> orders = new ObservableCollection<Order>();
            try
            {
                orders = await tradeService.GetOrders("", UserType.Manufacturer, Model.DistributorId, UserType.Distributor, OrderStatus.All);
                var admincharges = await tradeService.GetOrders("", UserType.AdminCentral, Model.DistributorId, UserType.Distributor, OrderStatus.All);
                for (int i = 0; i < admincharges.Count; i++)
                {
                    orders.Add(admincharges[i]);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e, nameof(TryGetDistributorAllCharges));
            }
            return orders;
        }


        /// <summary>
        /// Returns an empty collection when the service call fails.
        /// </summary>
        private async Task<ObservableCollection<Giveback>> TryGetDistributorAllReturns()
        {
            ObservableCollection<Giveback> givebacks = new ObservableCollection<Giveback>();
            try
            {
                givebacks = await distributorService.GetReturnsOfProductsToDistributor(Model.DistributorId);
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e, nameof(TryGetDistributorAllReturns));
            }
            return givebacks;
        }

        /// <summary>
        /// The try is inside the loop, so a failure on one giveback skips only that giveback.
        /// </summary>
        private async Task<List<GivebackBalanceItem>> TryCreateGivebackBalanceItemsMatchingSelectedProduct(ObservableCollection<Giveback> givebacks)
        {
            List<GivebackBalanceItem> givebackBalanceItems = new List<GivebackBalanceItem>();

            for (int i = 0; i < givebacks.Count; i++)  // foreach giveback, 1 or more giveback items
            {
                try
                {
                    // Checks for a match first, so the admin lookup is done only for givebacks
                    // that produce rows.
                    if (GetMatchingProduct(givebacks[i]) != null)
                    {
                        // This must run before the rows are built, because GivebackBalanceItem
                        // copies AdminName when it is constructed.
                        await UpdateGivebackAdminName(givebacks[i]);
                        foreach (Product matchingProduct in givebacks[i].Products.Where(p => p.Id == Model.SelectedInventoryProduct.Id))   // Giveback can contain multiple matching product versions
                        {
                            var newBalanceItem = new GivebackBalanceItem(givebacks[i], matchingProduct);
                            givebackBalanceItems.Add(newBalanceItem);
                        }
                    }
                }
                catch (Exception e)
                {
                    ExceptionHandler.Handle(e, nameof(TryCreateGivebackBalanceItemsMatchingSelectedProduct));
                }
            }
            return givebackBalanceItems;
        }
        /// <summary>
        /// Returns the first product line with the selected product's id, or null when there is
        /// none.
        /// </summary>
        private Product GetMatchingProduct(Giveback giveback)
        {
            DistributorInventoryViewModel.InventoryProduct product = Model.SelectedInventoryProduct;
            return giveback.Products.Where(p => p.Id == product.Id).FirstOrDefault();
        }

        /// <summary>
        /// Replaces AdminName with the admin's institution name. Givebacks without an AdminId keep
        /// whatever name they already had.
        /// </summary>
        private async Task UpdateGivebackAdminName(Giveback giveback)
        {
            if (!String.IsNullOrEmpty(giveback.AdminId))
            {
                var admin = await distributorService.GetAdmin(giveback.AdminId);
                giveback.AdminName = admin.InstitutionName;
            }
        }

        #endregion


        #region Filter State and Fill State

        /// <summary>
        /// Walks from the last item, the oldest, to the first and stores the cumulative quantity on
        /// each item, so the newest row shows the current balance. Example: quantities [-2, 5, 3]
        /// in newest-first order give states [6, 8, 3]. An empty list leaves nothing to update.
        /// </summary>
        public void FillInventoryState(List<BalanceItem> balanceItems)
        {
            if (balanceItems.Count > 0)
            {
                int runningState = 0;
                for (int i = balanceItems.Count - 1; i >= 0; i--)
                {
                    runningState += balanceItems[i].Quantity;
                    balanceItems[i].InventoryState = runningState;
                }
            }
        }

        #endregion




        #endregion

        #region Implement IViewModel    
        /// <summary>
        /// The interface members forward to the base view model's implementations.
        /// </summary>
        void IViewModel.OnNavigatedBack() => base.OnNavigatedBack();
        void IViewModel.OnNavigatingOut() => base.OnNavigatingOut();
        NavigationKeys IViewModel.Key { get => base.Key; }
        #endregion
    }
}
