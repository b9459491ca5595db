/*
 * Backs the administrator dashboard, where each command either opens another view with a model
 * built from the admin logged in through adminService or runs a longer operation behind IsBusy.
 * Only the constructor that takes services creates the commands and registers the instance.
 * Initialize reads the admin's offline server hardware id to set HasLocalServer. Downloading the
 * subscription runs three steps in order: it checks the attached sentinel's hardware id against
 * the admin's, writes the local server data file to the sentinel, and then returns deleted modules
 * to the distributor.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppAdmin;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Evvanor.VR.ViewModel.AppAdmin
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// <para>
    /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class AdminDashboardViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private IAdminService adminService;
        private ITradeService tradeService;

        /// <summary>
        /// Used by GetViewModelForBrochure: it resolves only dialogService and neither creates
        /// commands nor registers the instance, so every command property stays null and
        /// navigationService stays unset.
        /// </summary>
        public AdminDashboardViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
        }

        public AdminDashboardViewModel(INavigationService navigationService, IDialogService dialogService, IAdminService adminService, ITradeService tradeService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.adminService = adminService;
            this.tradeService = tradeService;

            InitializeCommands();
            RegisterMe(this);
        }

        #region Static methods
        /// <summary>
        /// Builds an instance that serves only data-bound properties: Title reads dialogService,
        /// and IsServerOnline and IsSubscriptionPlanClient read the adminService set here, with no
        /// navigation or commands available.
        /// </summary>
        public static AdminDashboardViewModel GetViewModelForBrochure()
        {
            return new AdminDashboardViewModel()
            { adminService = InstanceFactory.GetInstance<IAdminService>()};
        }
        #endregion

        #region Properties

        public string Title
        {
            get { return dialogService.GetText("patientsOrders"); }
        }

        public string SubTitle
        {
            get { return string.Empty; }
        }

        public bool IsServerOnline
        {
            get { return adminService.IsServerOnline; }
        }

        private bool _hasLocalServer;
        public bool HasLocalServer
        {
            get { return _hasLocalServer; }
            set { _hasLocalServer = value; RaisePropertyChanged("HasLocalServer"); }
        }

        /// <summary>
        /// Falls back to false when no admin is logged in, instead of throwing.
        /// </summary>
        public bool IsSubscriptionPlanClient
        {
            get { return adminService.LoggedInAdmin?.IsSubscriptionPlanClient ?? false; }
        }

        public RelayCommand BackCommand { get; set; }

        public RelayCommand ManageOrdersToDistributorCommand { get; set; }

        public RelayCommand ManageOrdersFromPatientsCommand { get; set; }

        public RelayCommand ManageInventoryCommand { get; set; }

        public RelayCommand ManageSubscriptionCommand { get; set; }

        public RelayCommand ManageTherapistsCommand { get; set; }

        public RelayCommand EditAccountDataCommand { get; set; }

        public RelayCommand EditInstitutionInfoCommand { get; set; }

        public RelayCommand DownloadSubscriptionCommand { get; set; }

        public RelayCommand SendFeedBackCommand { get; set; }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; RaisePropertyChanged("IsBusy"); }
        }

        /// <summary>
        /// HasLocalServer is only ever raised to true here; a zero OfflineServerHardwareId leaves
        /// it at its current value, which is false for a new instance.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            if (adminService.LoggedInAdmin.OfflineServerHardwareId != 0)
            {
                HasLocalServer = true;
            }
        }
        #endregion

        #region Methods

        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key
        {
            get { return base.Key; }
        }

        #endregion

        #region Command methods

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });

            // Both order commands open the same OrdersView for OrderApproved orders and differ in
            // where the admin's ID goes: here it is the first argument, paired with
            // UserType.Admin, and the other side is Distributor with an empty ID.
            ManageOrdersToDistributorCommand = new RelayCommand(async () =>
            {
                OrdersModel om = new OrdersModel(adminService.LoggedInAdmin.ID, UserType.Admin, "", UserType.Distributor, OrderStatus.OrderApproved, false);
                await navigationService.AwaitableNavigate("SharedViews/OrdersView.xaml", om, Key);
            });

            // Mirrors the previous command: the empty ID with UserType.Therapist comes first, and
            // the admin's ID with UserType.Admin comes third.
            ManageOrdersFromPatientsCommand = new RelayCommand(async () =>
            {
                OrdersModel om = new OrdersModel("", UserType.Therapist, adminService.LoggedInAdmin.ID, UserType.Admin, OrderStatus.OrderApproved, false);
                await navigationService.AwaitableNavigate("SharedViews/OrdersView.xaml", om, Key);
            });

            // Fetches a fresh admin from the service rather than using the cached LoggedInAdmin,
            // so the inventory view gets current data; if the refresh raises EvvanorException, the
            // command ends without navigating.
            ManageInventoryCommand = new RelayCommand(async () =>
            {
                Admin ad;
                try
                {
                    ad = await adminService.RefreshAdmin();
                }
                catch (EvvanorException)
                {
                    return;
                }

                AdminInventoryModel owm = new AdminInventoryModel(ad, null);
                await navigationService.AwaitableNavigate("SharedViews/AdminInventoryView.xaml", owm, Key);
            });

            ManageSubscriptionCommand = new RelayCommand(async () =>
            {
                await navigationService.AwaitableNavigate("SharedViews/SubscriptionView.xaml", null, Key);
            });

            ManageTherapistsCommand = new RelayCommand(async () =>
            {
                // Unlike AwaitableNavigate, Navigate takes the key before the parameter, and no
                // model is passed.
                await navigationService.Navigate("AdminViews/TherapistsView.xaml", Key, null);
            });

            EditInstitutionInfoCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                await SharedMethods.EditUser(adminService.LoggedInAdmin, Key);

                IsBusy = false;
            });

            // Order matters: the sentinel is checked before the data file is fetched, and modules
            // go back to the distributor only after the upload reports success, so a failed write
            // leaves the server side untouched.
            DownloadSubscriptionCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                // A missing sentinel and a sentinel with a different hardware id both come back
                // false and get the same invalidSentinelKey message.
                if (!checkIfSentinelIsCorrect())// sentinel not present
                {
                    await dialogService.ShowMessage("invalidSentinelKey", "", true);
                    IsBusy = false;
                    return;
                }

                string xData = await adminService.GetLocalServerDataFile();

                // True both for a completed write and after the data migration view closes; only
                // the error path stops here.
                bool uploadColpleted = await tryToUploadDataToSentinel(xData);
                if (!uploadColpleted)
                {
                    IsBusy = false;
                    return;
                }

                try
                {
                    // Receives the same xData that was written to the sentinel; an
                    // EvvanorException here is ignored, and IsBusy is still cleared.
                    await adminService.ReturnDeletedModulesToDistributor(xData);
                }
                catch (EvvanorException)
                { }
                IsBusy = false;
            });

            SendFeedBackCommand = new RelayCommand(async () =>
            {
                await navigationService.AwaitableNavigate("Views/ErrorsListView.xaml", null, Key);
            });
        }

        #endregion

        #region methods
        /// <summary>
        /// Compares the hardware id stored on the logged-in admin with the one read from the
        /// attached sentinel; any exception while reading is treated as no sentinel and gives
        /// false.
        /// </summary>
        private bool checkIfSentinelIsCorrect()
        {
            long currentHardwareId = adminService.LoggedInAdmin.OfflineServerHardwareId;

            long presentHardwareKey;
            try
            {
                presentHardwareKey = SentinelUtility.GetHardwareId();
            }
            catch
            {
                return false;
            }

            return (currentHardwareId == presentHardwareKey);
        }

        /// <summary>
        /// Writes xData to the sentinel under the admin's ID and maps the outcome to whether the
        /// caller may go on.
        /// </summary>
        private async Task<bool> tryToUploadDataToSentinel(string xData)
        {
            SentinelUploadStates outcome = SentinelUtility.Write(xData, adminService.LoggedInAdmin.ID);
            switch (outcome)
            {
                case SentinelUploadStates.comleted:
                    await dialogService.ShowMessage("sentinelUploadCompleted", "", true);
                    return true;

                // The sentinel's data needs migrating first: DataMigrationView gets the same
                // xData, and once it closes, the upload counts as done.
                case SentinelUploadStates.needMigration:
                    DataMigrationModel dmm = new DataMigrationModel(xData);
                    await navigationService.AwaitableNavigate("SharedViews/DataMigrationView.xaml", dmm, Key);
                    return true;

                // error and any other state show one message and return false, so the caller stops
                // before returning modules.
                case SentinelUploadStates.error:
                default:
                    await dialogService.ShowMessage("errorDuringSentinelUpload", "", true);
                    return false;
            }
        }
        #endregion
    }
}
