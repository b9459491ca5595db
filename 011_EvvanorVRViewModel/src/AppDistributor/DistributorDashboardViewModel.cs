/*
 * Backs a distributor dashboard: its commands open order, inventory, client, profile and feedback
 * views through the navigation service, passing models built from the distributor service's
 * logged-in distributor, and set IsBusy around slower steps. The Sentinel commands read a hardware
 * key through SentinelUtility, fetch the admin whose ID it stores, and show a dialog titled by
 * whether the key's subscription matches that admin's offline patient panel instances; confirming
 * it opens the client list with that admin selected. The matching compares GlobalIds and module
 * IDs and reads purchase state from the admin's subscription XML.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppDistributor;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.AppDistributor
{
    public class DistributorDashboardViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private IDistributorService distributorService;

        /// <summary>
        /// Only the dialog service is set here, which is enough for Title; commands are created
        /// only by the three-service constructor.
        /// </summary>
        public DistributorDashboardViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
        }

        public DistributorDashboardViewModel(INavigationService navigationService, IDialogService dialogService, IDistributorService distributorService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.distributorService = distributorService;

            // Commands are built before RegisterMe so they exist once the instance is registered.
            InitializeCommands();

            RegisterMe(this);
        }

        public string Title => dialogService.GetText("patientsOrders");
        public string SubTitle => string.Empty;
        public RelayCommand BackCommand { get; set; }
        public RelayCommand ManageOrdersToSupplierCommand { get; set; }
        public RelayCommand ManageOrdersFromAdminsCommand { get; set; }
        public RelayCommand ManageInventoryCommand { get; set; }
        public RelayCommand ManageClientsCommand { get; set; }
        public RelayCommand EditInstitutionInfoCommand { get; set; }
        public RelayCommand ReadSentinelInfoCommand { get; set; }
        public RelayCommand ClearSentinelDataCommand { get; set; }
        public RelayCommand SendFeedBackCommand { get; set; }

        private bool _isBusy;
        /// <summary>
        /// The change notification is raised on every set, even when the value is unchanged.
        /// </summary>
        public bool IsBusy { get => _isBusy; set { _isBusy = value; RaisePropertyChanged("IsBusy"); } }

        public void Initialize(object param, string visualStateName = null)
        {
        }

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });

            ManageOrdersToSupplierCommand = new RelayCommand(async () =>
            {
                // The logged-in distributor's ID goes in the first ID position with Distributor as
                // its type, and MainSupplier is the type in the second position; the admin-orders
                // command below swaps these roles and passes true as the last flag.
                OrdersModel model = new OrdersModel
                    (
                    distributorService.LoggedInDistributor.ID,
                    UserType.Distributor,
                    "",
                    UserType.MainSupplier,
                    OrderStatus.None,
                    false
                    );

                await navigationService.AwaitableNavigate("SharedViews/OrdersView.xaml", model, Key);
            });

            ManageOrdersFromAdminsCommand = new RelayCommand(async () =>
            {
                OrdersModel model = new OrdersModel
                    (
                    "",
                    UserType.Admin,
                    distributorService.LoggedInDistributor.ID,
                    UserType.Distributor,
                     OrderStatus.None,
                     true
                    );

                await navigationService.AwaitableNavigate("SharedViews/OrdersView.xaml", model, Key);
            });

            ManageInventoryCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                try
                {
                    // The distributor is refreshed first so the inventory model below is built
                    // from current data; only EvvanorException is handled, so other failures leave
                    // this lambda.
                    await distributorService.RefreshDistributor();
                }
                catch (EvvanorException)
                {
                    IsBusy = false;
                    return;
                }
                DistributorInventoryModel model = new DistributorInventoryModel(distributorService.LoggedInDistributor);
                await navigationService.Navigate("DistributorViews/DistributorInventoryView.xaml", Key, model);
                IsBusy = false;
            });

            ManageClientsCommand = new RelayCommand(async () =>
            {
                await navigationService.Navigate("DistributorViews/ClientsView.xaml", Key, null);
            });

            EditInstitutionInfoCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                await SharedMethods.EditUser(distributorService.LoggedInDistributor, Key);
                IsBusy = false;
            });

            ReadSentinelInfoCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                SentinelData sentinelData;
                try
                {
                    // Any failure to read the key shows a message and ends the command with IsBusy
                    // cleared.
                    sentinelData = SentinelUtility.Read();
                }
                catch
                {
                    await dialogService.ShowMessage("unableToReadSentinelKey", "", true);
                    IsBusy = false;
                    return;
                }

                if (sentinelData.IsEmpty)
                {
                    // The hardware ID is shown with the "notUsed" title, and the command then goes
                    // on to look up the admin.
                    await dialogService.ShowMessage(SentinelUtility.GetHardwareId().ToString(), "notUsed", false);
                }
                
                Admin admin;
                try
                {
                    // A failed lookup ends the command quietly; a null admin also skips the popup.
                    admin = await distributorService.GetAdmin(sentinelData.AdminId);
                }
                catch 
                {
                    IsBusy = false;
                    return;
                }
                

                if (admin != null)
                {
                    await ShowSentinelInfoPopup(admin, sentinelData);
                }

                IsBusy = false;
            });

            ClearSentinelDataCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                try
                {
                    // The finally block clears IsBusy whether deactivation succeeds or its
                    // exception is swallowed by the catch.
                    await distributorService.DeactivateOfflineServer();
                }
                catch
                {
                    return;
                }
                finally
                {
                    IsBusy = false;
                }
            });

            SendFeedBackCommand = new RelayCommand(async () =>
            {
                await navigationService.AwaitableNavigate("Views/ErrorsListView.xaml", null, Key);
            });
        }

        private async Task ShowSentinelInfoPopup(Admin admin, SentinelData sentinelData) 
        {
            // The sentinel's raw data is turned into a Subscription so it can be compared with the
            // admin's Subscription object.
            Subscription sentinelSubscription = new Subscription(LocalServerDatabaseManager.GetSentinelSubscription(sentinelData.RawData).ToString());

            DialogResponse result = await dialogService.ShowMetroDialogAsync(
                GetPopupMessage(admin, sentinelSubscription),
                IsSentinelSubscriptionUpToDateWithAdmin(admin, sentinelSubscription) ? "inUse" : "outdated",
                false, 
                DialogButton.Cancel | DialogButton.Ok);

            // Any response other than Ok, such as Cancel, leaves the user on the dashboard.
            if (result == DialogResponse.Ok) // go to client page
            {
                await GoToClientPage(admin);
            }
        }

        /// <summary>
        /// Builds the dialog text: a line with the hardware ID, a line with institution name and
        /// login, a blank line, then one line per patient panel instance; a PPI with modules A and
        /// B gives "PPI: (A, B)".
        /// </summary>
        private string GetPopupMessage(Admin admin, Subscription sentinelSubscription) 
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"Sentinel {SentinelUtility.GetHardwareId()}");
            sb.AppendLine($"{admin.InstitutionName} ({admin.Login})");
            sb.AppendLine(string.Empty);
            foreach (var ppi in sentinelSubscription.PatientPanelInstances)
            {
                sb.AppendLine($"PPI: ({string.Join(", ", ppi.Modules.Select(m => m.Name))})");
            }

            return sb.ToString();
        }

        /// <summary>
        /// All three checks must hold for the popup to say "inUse". With an admin that has one
        /// purchased offline PPI G1 with modules 1 and 2, a sentinel holding G1 with module 1
        /// passes all three; a sentinel holding G1 with module 3 fails the third and gives
        /// "outdated".
        /// </summary>
        private bool IsSentinelSubscriptionUpToDateWithAdmin(Admin admin, Subscription sentinelSubscription) 
        {
            // Parses the admin's XML on each call and picks the single PatientPanelInstance whose
            // GlobalId attribute matches; Single throws when none or more than one match. Because
            // of the && below, it runs only for offline-licensed PPIs.
            bool IsPurchased(PatientPanelInstance ppi)
            {
                return IsPPIModuleInPurchasedState(XElement.Parse(admin.xSubscription)
                                                           .Descendants("PatientPanelInstance")
                                                           .Single(p => p.Attribute("GlobalId").Value == ppi.GlobalId.ToString()));
            }

            // Every admin PPI that is offline and purchased must also be on the sentinel, matched
            // by GlobalId.
            bool adminAndSentinelHaveSamePPIOffline = admin.Subscription.PatientPanelInstances
                                          .Where(ppi => ppi.IsOfflineLicense && IsPurchased(ppi))
                                          .All(ppia => sentinelSubscription.PatientPanelInstances
                                                             .Any((ppis => ppia.GlobalId == ppis.GlobalId)));
            // Every sentinel PPI must match an offline-licensed admin PPI by GlobalId; an empty
            // sentinel list makes this and the next check true.
            bool refreshAvailable = sentinelSubscription.PatientPanelInstances
                                                        .All(ppis => admin.Subscription.PatientPanelInstances.Where(ppia => ppia.IsOfflineLicense)
                                                                                                             .Any(ppia => ppia.GlobalId == ppis.GlobalId));
            // Every module on each sentinel PPI must exist, by Id, in the admin PPI with the same
            // GlobalId; when no such admin PPI exists the ?. gives null and the == true comparison
            // fails.
            bool offlineSubscriptionRefreshNeeded = sentinelSubscription.PatientPanelInstances
                                                                        .All(ppis => ppis.Modules
                                                                                         .All(ms => admin.Subscription.PatientPanelInstances.FirstOrDefault(ppi => ppi.GlobalId == ppis.GlobalId)?.Modules.Any(ma => ma.Id == ms.Id) == true));

            return adminAndSentinelHaveSamePPIOffline && refreshAvailable && offlineSubscriptionRefreshNeeded;
        }

        private async Task GoToClientPage(Admin admin)
        {
            // Passing the admin through ClientsModel.AdminToSelect lets the clients view preselect
            // it.
            await navigationService.Navigate("DistributorViews/ClientsView.xaml", Key, new ClientsModel { AdminToSelect = admin });
        }

        void IViewModel.OnNavigatedBack()
        {
            // The explicit interface members forward to this class's own OnNavigatedBack,
            // OnNavigatingOut and Key.
            OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key => Key;

        /// <summary>
        /// True when at least one module ID under ModuleIds is not listed, by Id attribute, among
        /// the children of the first Order inside AwaitingPayments. For module IDs 5 and 7 with an
        /// order containing Id 5, module 7 makes it true; with no ModuleIds entries it is false.
        /// </summary>
        internal static bool IsPPIModuleInPurchasedState(XElement ppi)
        {
            return ppi.Descendants("ModuleIds").Elements().Any(m =>
            {
                // With no AwaitingPayments or Order element, every listed module counts as
                // purchased.
                var awaitingPayment = ppi.Element("AwaitingPayments")?.Element("Order");
                return awaitingPayment == null || !awaitingPayment.Elements().Any(x => x.Attribute("Id").Value == m.Value);
            });
        }
    }
}
