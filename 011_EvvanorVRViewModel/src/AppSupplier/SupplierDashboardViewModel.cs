/*
 * The supplier's dashboard, which turns each button into a command that either opens another view
 * or starts editing the logged-in supplier's profile. Every navigation call passes this view
 * model's Key along with the target view path. Initialize does nothing, so no data is loaded when
 * the dashboard is shown. Commands read supplierService.LoggedInSupplier only when they run, so
 * they always act on whoever is logged in at that moment.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppSupplier;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;

namespace Evvanor.VR.ViewModel.AppSupplier
{
    public class SupplierDashboardViewModel : BaseViewModel, IViewModel
    {
        private bool _isBusy;
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ISupplierService supplierService;

        #region constructor
        public SupplierDashboardViewModel()
        { }

        public SupplierDashboardViewModel(IDialogService dialogService, INavigationService navigationService, ISupplierService supplierService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.supplierService = supplierService;
            // Commands are created only by this constructor; an instance made with the
            // parameterless one has every command null and no services.
            InitializeCommands();
            RegisterMe<SupplierDashboardViewModel>(this);
        }
        #endregion
        #region properties
        #region commands
        public RelayCommand BackCommand { get; set; }
        public RelayCommand EditSupplierCommand { get; set; }
        public RelayCommand SendFeedbackCommand { get; set; }
        public RelayCommand ManageExclusivitiesCommand { get; set; }
        public RelayCommand ManageDistributorsCommand { get; set; }
        public RelayCommand ManageOrdersFromDistributorsCommand { get; set; }
        #endregion
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }
        public string Title => dialogService.GetText("dashboard");
        public string SubTitle => string.Empty;
        #endregion

        #region methods
        public void Initialize(object parameter, string visualStateName = null)
        {
           
        }
        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });
            EditSupplierCommand = new RelayCommand(async ()=>
            {
                // IsBusy brackets the profile edit so the view can show progress while
                // SharedMethods.EditUser is awaited.
                IsBusy = true;
                await SharedMethods.EditUser(supplierService.LoggedInSupplier, Key);
                IsBusy = false;
            });
            SendFeedbackCommand = new RelayCommand(async () =>
            {
                await navigationService.AwaitableNavigate("Views/ErrorsListView.xaml", null, Key);
            });
            ManageExclusivitiesCommand = new RelayCommand(async () =>
            {
                await navigationService.AwaitableNavigate("SupplierViews/ExclusivitiesView.xaml", null, Key);
            });
            ManageDistributorsCommand = new RelayCommand(async () =>
            {
                // Unlike the other navigation calls, this one uses Navigate, with its arguments in
                // the order path, key, parameter.
                await navigationService.Navigate("SupplierViews/DistributorsView.xaml", Key, null);
            });
            ManageOrdersFromDistributorsCommand = new RelayCommand(async () =>
            {
                // Built anew on each run from the current supplier's ID. It passes the supplier
                // user type and ID, the distributor user type, the Manufacturing status and true
                // on to the orders view.
                OrdersModel ordersModel = new OrdersModel(string.Empty, UserType.Supplier, supplierService.LoggedInSupplier.ID, UserType.Distributor, OrderStatus.Manufacturing, true);
                await navigationService.AwaitableNavigate("SharedViews/OrdersView.xaml", ordersModel, Key);
            });
        }
        #region IViewModel members
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }
        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }
        NavigationKeys IViewModel.Key => base.Key;
        #endregion
        #endregion
    }
}
