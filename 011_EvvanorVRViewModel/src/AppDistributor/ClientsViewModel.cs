/*
 * Drives a distributor's client list screen. The screen lists admins per country (or across all
 * countries), lets the user filter and sort them, keeps notes for the selected admin and runs
 * admin actions: creating an admin, editing inventory and orders, and activating and filling an
 * offline server key. Setting Country starts a cancellable reload of the admin list. Selecting an
 * admin reloads its notes. Initialize must run after the service-based constructor so that Model
 * is set before SelectSentAdmin reads it. Most actions refresh the selected admin's subscription
 * from the service before they use it, so the key checks work on current data.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Business;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppDistributor;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Helpers.Utility;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.ViewModels;

namespace Evvanor.VR.ViewModel.AppDistributor
{
    /// <summary>
    /// Bindable state for the clients screen, including the filtered and sorted admin list, the
    /// selection, notes and offline server flags, plus the commands that act on the selected admin.
    /// </summary>
    public class ClientsViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// Raised after each re-sort so the view can scroll the selected admin back into sight.
        /// </summary>
        public event ListBoxScrollTo ScrollToSelectedAdminEvent;

        #region Binding properties

        /// <summary>
        /// Localized through the dialog service's text lookup, so this getter needs dialogService
        /// to be set.
        /// </summary>
        public string Title { get { return dialogService.GetText("distributorClients"); } }
        public string SubTitle { get { return string.Empty; } }

        public RelayCommand BackCommand { get; set; }

        public RelayCommand FilterAdminsCommand { get; set; }
        public RelayCommand SortAdminsByLastNameCommand { get; set; }
        public RelayCommand SortAdminsByInstitutionNameCommand { get; set; }
        public RelayCommand AddAdminCommand { get; set; }

        public RelayCommand RemoveNoteCommand { get; set; }
        public RelayCommand EditNoteCommand { get; set; }
        public RelayCommand AddNoteCommand { get; set; }
        public RelayCommand ManageAdminInventoryCommand { get; set; }
        public RelayCommand ActivateOfflineServerCommand { get; set; }
        public RelayCommand RefreshOfflineServerCommand { get; set; }
        public RelayCommand ReturnAwaitingDeletedModulesCommand { get; set; }
        public RelayCommand EditAdminCommand { get; set; }
        public RelayCommand GoToOrdersHistoryCommand { get; set; }
        public RelayCommand SelectCountryCommand { get; set; }

        /// <summary>
        /// Carries the navigation parameter. Its AdminToSelect names an admin to pick once the list
        /// holds it.
        /// </summary>
        public ClientsModel Model { get; private set; }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; RaisePropertyChanged("IsBusy"); }
        }

        private bool _isLoadingNotes;
        public bool IsLoadingNotes
        {
            get { return _isLoadingNotes; }
            set { _isLoadingNotes = value; RaisePropertyChanged("IsLoadingNotes"); }
        }

        private bool _isLoadingPatient;
        /// <summary>
        /// Backed by _isLoadingPatient. This flag is on while LoadAdminsMethod is running.
        /// </summary>
        public bool IsLoadingAdmins
        {
            get { return _isLoadingPatient; }
            set { _isLoadingPatient = value; RaisePropertyChanged("IsLoadingAdmins"); }
        }

        private ObservableCollection<Admin> _admins;
        /// <summary>
        /// The getter builds a new filtered and sorted copy of _admins on every read. Code that
        /// adds or removes admins has to change _admins and then raise "Admins"; changing the
        /// returned collection has no lasting effect.
        /// </summary>
        public ObservableCollection<Admin> Admins
        {
            get
            {
                if (_admins == null)
                    _admins = new ObservableCollection<Admin>();

                var filtered = FilterAdmins(_admins);

                var sorted = SortAdminsByChosenSorting(filtered);

                return sorted;
            }
            // Swapping the list can change every property that depends on it, so each of them is
            // re-raised here.
            set
            {
                _admins = value;
                RaisePropertyChanged("Admins");
                RaisePropertyChanged("SelectedAdmin");
                RaisePropertyChanged("AreThereAnyNotes");
                RaisePropertyChanged("IsAnyNoteSelected");
                RaisePropertyChanged("IsAnyAdminExist");
            }
        }

        /// <summary>
        /// A null value is ignored, so the view can never clear the selection. Picking a different
        /// admin clears SelectedNote and unmarks the previous admin. Every assignment, even the
        /// same admin again, starts a notes reload whose Task is not awaited.
        /// </summary>
        public Admin SelectedAdmin
        {
            get { return _selectedAdmin; }
            set
            {
                if (value == null)
                    return;

                if (value != _selectedAdmin)
                {
                    SelectedNote = null;
                    if (_selectedAdmin != null)
                        _selectedAdmin.IsSelected = false;
                }
                _selectedAdmin = value;

                RaisePropertyChanged("SelectedAdmin");
                RaisePropertyChanged("IsAnyAdminSelected");
                RaisePropertyChanged("AreThereAnyNotes");
                RaisePropertyChanged("IsOfflineServerActivated");
                RaisePropertyChanged("HasAwaitingDeletedModulesAndNoSentinel");

                RefreshSelectedClientNotes();
            }
        }

        private Admin _selectedAdmin;

        public Note SelectedNote
        {
            get { return _selectedNote; }
            set
            {
                _selectedNote = value;
                RaisePropertyChanged("SelectedNote");
                RaisePropertyChanged("IsAnyNoteSelected");
            }
        }

        private Note _selectedNote;

        /// <summary>
        /// An empty string means all countries. A null Country means none has been chosen yet,
        /// which is a different state.
        /// </summary>
        public bool IsAllCountriesOptionSelected
        {
            get { return Country == string.Empty; }
        }

        private string _country;
        /// <summary>
        /// Each real change starts LoadAdmins. Setting the same value again does not reload.
        /// </summary>
        public string Country
        {
            get { return _country; }
            set
            {
                if (_country == value) return;
                _country = value;
                LoadAdmins.RunTask();
                RaisePropertyChanged("Country");
                RaisePropertyChanged("IsAllCountriesOptionSelected");
            }
        }

        private string _filter;
        public string Filter
        {
            // Null is turned into an empty string on first read. The filter itself is applied only
            // when "Admins" is raised, for example by FilterAdminsCommand.
            get { return _filter ?? (_filter = string.Empty); }
            set
            {
                _filter = value;
                RaisePropertyChanged("Filter");
                RaisePropertyChanged("IsAnyFilterOn");
            }
        }

        public bool IsAnyAdminExist
        {
            // Tested against the filtered list, so this is false when admins exist but none of
            // them match Filter.
            get { return Admins.Any(); }
        }

        public bool IsAnyAdminSelected
        {
            get { return SelectedAdmin != null; }
        }

        public bool IsAnyFilterOn
        {
            get { return _filter == string.Empty; }
        }

        private ObservableCollection<Note> _notesAboutSelectedClient;
        public ObservableCollection<Note> NotesAboutSelectedClient
        {
            get { return _notesAboutSelectedClient ?? (_notesAboutSelectedClient = new ObservableCollection<Note>()); }
            set
            {
                _notesAboutSelectedClient = value;
                RaisePropertyChanged("NotesAboutSelectedClient");
                RaisePropertyChanged("AreThereAnyNotes");
            }
        }

        public bool AreThereAnyNotes
        {
            get { return NotesAboutSelectedClient.Any(); }
        }

        public bool IsAnyNoteSelected
        {
            // Both checks are needed because SelectedNote can outlive a cleared admin in the
            // sample constructor path.
            get { return SelectedNote != null && SelectedAdmin != null; }
        }

        /// <summary>
        /// Sorting starts by last name, ascending. The sort commands keep exactly one of the two
        /// by-flags true.
        /// </summary>
        private bool _isAdminsSortedByLastName = true;
        public bool IsAdminsSortedByLastName
        {
            get { return _isAdminsSortedByLastName; }
            set
            {
                _isAdminsSortedByLastName = value;
                RaisePropertyChanged("IsAdminsSortedByLastName");
            }
        }

        /// <summary>
        /// Direction flags have no change notification, because only the Admins getter reads them.
        /// </summary>
        private bool _isAdminsSortedByLastNameAscending = true;

        private bool _isAdminsSortedByInstitutionName;
        public bool IsAdminsSortedByInstitutionName
        {
            get { return _isAdminsSortedByInstitutionName; }
            set
            {
                _isAdminsSortedByInstitutionName = value;
                RaisePropertyChanged("IsAdminsSortedByInstitutionName");
            }
        }
        private bool _isAdminsSortedByInstitutionNameAscending;

        public bool IsOfflineServerActivated
        {
            // A nonzero OfflineServerHardwareId is what marks an admin's offline server as
            // activated.
            get { return SelectedAdmin != null && SelectedAdmin.OfflineServerHardwareId != 0; }
        }

        /// <summary>
        /// True when the selected admin has no offline server and at least one module in any
        /// patient panel instance of its Subscription is marked deleted.
        /// </summary>
        public bool HasAwaitingDeletedModulesAndNoSentinel
        {
            get
            {
                return SelectedAdmin != null
                    && !IsOfflineServerActivated
                    && SelectedAdmin.Subscription != null
                    && SelectedAdmin.Subscription.PatientPanelInstances.Any(ppi => ppi.Modules.Any(m => m.IsDeleted));
            }
        }

        #endregion Binding properties

        private SelfCancellingAsyncTaskWrapper<Task> _loadAdmins;
        /// <summary>
        /// Created lazily around LoadAdminsMethod. The wrapper passes a CancellationToken that
        /// LoadAdminsMethod checks, so a run started earlier can drop its result.
        /// </summary>
        private SelfCancellingAsyncTaskWrapper<Task> LoadAdmins
        {
            get
            {
                return _loadAdmins ?? (_loadAdmins = new SelfCancellingAsyncTaskWrapper<Task>(LoadAdminsMethod));
            }
        }

        private INavigationService navigationService;
        private IDialogService dialogService;
        private IDistributorService distributorService;
        private ITradeService tradeService;

        /// <summary>
        /// Parameterless constructor that fills in two sample admins and one sample note. It sets
        /// no services other than the dialog service and creates no commands, so the commands stay
        /// null on this path.
        /// </summary>
        public ClientsViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();

            Admins = new ObservableCollection<Admin>
            {
                new Admin {FirstName = "Bob", LastName = "Dean", InstitutionName = "New York Hospital"},
                new Admin {FirstName = "Rob", LastName = "Dean", InstitutionName = "Tokio Hospital"}
            };

            NotesAboutSelectedClient = new ObservableCollection<Note>
            {
                new Note {Created = DateTime.Now, Text = "Very important note about client", AuthorFirstName="Bob", AuthorLastName = "Doe", LastUpdate = DateTime.Now, IsSelected = true}
            };

            // Sets the backing field directly so that the SelectedAdmin setter, and the notes
            // reload it would start, do not run.
            _selectedAdmin = Admins.FirstOrDefault();
            RaisePropertyChanged("SelectedAdmin");
        }

        /// <summary>
        /// Service-based constructor. Commands are created here, but the screen state is prepared
        /// by Initialize.
        /// </summary>
        public ClientsViewModel(INavigationService navigationService, IDialogService dialogService, IDistributorService distributorService, ITradeService tradeService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.distributorService = distributorService;
            this.tradeService = tradeService;

            InitializeCommands();
            RegisterMe<ClientsViewModel>(this);
        }

        /// <summary>
        /// Resets the filter on each navigation to the screen.
        /// </summary>
        public void Initialize(object p, string visualStateName = null)
        {
            Filter = string.Empty;
            Model = p as ClientsModel ?? new ClientsModel();

            // Country is only defaulted while it is still null, so a country chosen earlier
            // survives returning to the screen. For the distributor whose ID is "txint", it stays
            // null until the user picks one.
            if (!CheckIfItIs_MIDARIOWORLD_()
                && Country == null)
            {
                Country = distributorService.LoggedInDistributor.Country;
            }

            // Runs against whatever list is loaded at this moment. LoadAdminsMethod calls it again
            // once the reload started by the Country assignment finishes.
            SelectSentAdmin();
        }

        private void InitializeCommands()
        {
            // commands
            BackCommand = new RelayCommand(async () =>
                {
                    await navigationService.GoBack(Key);
                });

            // Switching to last-name sorting resets the institution direction, so a later switch
            // back to institution starts ascending. The toggle always runs, because
            // IsAdminsSortedByLastName has just been set to true. From the initial ascending
            // state, the first click gives descending.
            SortAdminsByLastNameCommand = new RelayCommand(() =>
            {
                IsAdminsSortedByInstitutionName = false;
                _isAdminsSortedByInstitutionNameAscending = false;
                IsAdminsSortedByLastName = true;

                if (IsAdminsSortedByLastName)
                    _isAdminsSortedByLastNameAscending = !_isAdminsSortedByLastNameAscending;

                RaisePropertyChanged("Admins");
                ScrollToSelectedAdminEvent();
            });

            // Mirror of the last-name command. The first click from last-name sorting flips
            // _isAdminsSortedByInstitutionNameAscending from false to true, so it sorts ascending.
            // A second click sorts descending.
            SortAdminsByInstitutionNameCommand = new RelayCommand(() =>
            {
                IsAdminsSortedByLastName = false;
                _isAdminsSortedByLastNameAscending = false;
                IsAdminsSortedByInstitutionName = true;

                if (IsAdminsSortedByInstitutionName)
                    _isAdminsSortedByInstitutionNameAscending = !_isAdminsSortedByInstitutionNameAscending;

                RaisePropertyChanged("Admins");
                ScrollToSelectedAdminEvent();
            });

            FilterAdminsCommand = new RelayCommand(() => { RaisePropertyChanged("Admins"); });

            AddAdminCommand = new RelayCommand(async () =>
            {
                IsBusy = true;

                // An admin's country comes from the screen's country, so creating one is refused
                // while all countries are shown.
                if (IsAllCountriesOptionSelected)
                {
                    await dialogService.ShowMessage("selectOnlyOneCountryToAddAdmin");

                    IsBusy = false;
                    return;
                }

                // The same model is reused on each pass of the loop, so whatever the user entered
                // is shown again when creation is retried.
                var model = new AdminManagerModel(new Admin { Country = Country });
                // The create dialog is shown again only after a database write error. Other
                // service errors end the command. A cancelled dialog (AdminToManage null) leaves
                // the loop.
                while (true)
                {
                    await navigationService.AwaitableNavigate("SharedViews/AdminManagerView.xaml", model, "Create", Key);
                    if (model.AdminToManage != null)
                    {
                        try
                        {
                            await distributorService.CreateAdminWithData(model.AdminToManage, model.TherapistPassword);

                            // The new admin goes into the backing list, because Admins returns a
                            // fresh copy.
                            _admins.Add(model.AdminToManage);
                            RaisePropertyChanged("Admins");
                            RaisePropertyChanged("IsAnyAdminExist");
                            SelectedAdmin = model.AdminToManage;

                            // After a successful create, a printout of the new admin's details
                            // with the therapist password is shown.
                            await PrintAdminDetails(model.AdminToManage, distributorService.LoggedInDistributor, model.TherapistPassword);
                        }
                        catch (EvvanorException e)
                        {
                            if (e.Type == EvvanorExceptionType.SomethingWrongWithWritingToDatabase)
                                continue;

                            IsBusy = false;
                            return;
                        }
                    }
                    break;
                }

                IsBusy = false;
            });

            RemoveNoteCommand = new RelayCommand(async () =>
            {
                if (SelectedNote != null)
                {
                    var result = await dialogService.ShowYesNoMessage("areYouSureToRemoveSelectedNote?", string.Empty, new object[] { SelectedNote.Text });

                    if (result == DialogResponse.No)
                        return;

                    // The index is taken before removal so a neighbour can be selected afterwards.
                    var selectedNoteIndex = NotesAboutSelectedClient.IndexOf(SelectedNote);

                    IsBusy = true;

                    try
                    {
                        await distributorService.RemoveAdminNote(SelectedAdmin.ID, SelectedNote);
                        NotesAboutSelectedClient.Remove(SelectedNote);
                        RaisePropertyChanged("AreThereAnyNotes");
                    }
                    catch (EvvanorException)
                    {
                        IsBusy = false;
                        return;
                    }

                    IsBusy = false;
                    // Reselects by position. With three notes and the last one (index 2) removed,
                    // Count becomes 2, so 2 <= 2 picks index 1. Removing index 0 of three picks
                    // the note that moved into index 0.
                    if (!NotesAboutSelectedClient.Any())
                        SelectedNote = null;
                    else if (NotesAboutSelectedClient.Count() <= selectedNoteIndex)
                        SelectedNote = NotesAboutSelectedClient[selectedNoteIndex - 1];
                    else SelectedNote = NotesAboutSelectedClient[selectedNoteIndex];
                }
            });

            EditNoteCommand = new RelayCommand(async () =>
            {
                IsLoadingNotes = true;

                if (SelectedNote != null)
                {
                    // The selected note is handed to the editor. A null Note after the view closes
                    // means nothing is committed.
                    var model = new AddNoteModel { Note = SelectedNote, UserType = UserType.Admin };
                    await navigationService.AwaitableNavigate("SharedViews/AddNoteView.xaml", model, Key);

                    if (model.Note != null)
                    {
                        try
                        {
                            await distributorService.CommitAdminNote(SelectedAdmin.ID, model.Note);
                            // After commit, notes are reloaded from the service instead of
                            // patching the local list.
                            await RefreshSelectedClientNotes();
                            RaisePropertyChanged("AreThereAnyNotes");
                        }
                        catch (EvvanorException)
                        {
                            IsLoadingNotes = false;
                            return;
                        }
                    }
                }
                IsLoadingNotes = false;
            });

            AddNoteCommand = new RelayCommand(async () =>
            {
                if (SelectedAdmin != null)
                {
                    // New notes are credited to the logged-in distributor.
                    var model = new AddNoteModel
                    {
                        AuthorFirstName = distributorService.LoggedInDistributor.FirstName,
                        AuthorLastName = distributorService.LoggedInDistributor.LastName,
                        UserType = UserType.Admin
                    };
                    await navigationService.AwaitableNavigate("SharedViews/AddNoteView.xaml", model, Key);

                    if (model.Note != null)
                    {
                        try
                        {
                            await distributorService.CommitAdminNote(SelectedAdmin.ID, model.Note);
                            RaisePropertyChanged("AreThereAnyNotes");
                        }
                        catch (EvvanorException)
                        {
                            return;
                        }

                        // The reload runs only when the commit succeeded, because the catch above
                        // returns first.
                        await RefreshSelectedClientNotes();
                    }
                }
            });

            ManageAdminInventoryCommand = new RelayCommand(async () =>
            {
                Admin clonedAdmin;
                try
                {
                    // Inventory is edited on a fresh copy from the service. Its subscription is
                    // also copied into the selected admin, so the flags on this screen match.
                    clonedAdmin = await distributorService.GetAdmin(SelectedAdmin.ID);
                }
                catch (EvvanorException)
                {
                    return;
                }
                UpdateSelectedAdminSubscription(clonedAdmin);

                var model = new AdminInventoryModel(clonedAdmin, distributorService.LoggedInDistributor);
                await navigationService.AwaitableNavigate("SharedViews/AdminInventoryView.xaml", model, Key);

                // The order steps only run if the inventory view produced an order and the order
                // details view was not cancelled.
                if (model.GeneratedOrder == null)
                    return;

                var odm = new OrderDetailModel(model.GeneratedOrder);
                await navigationService.AwaitableNavigate("SharedViews/OrderDetailsView.xaml", odm, OrderDetailsVisualStates.Create.ToString(), Key);

                if (odm.CanceledEdit)
                    return;

                try
                {
                    await tradeService.CreateOrder(odm.OrderDetail);
                    // After the order is created, the orders view opens on that admin's orders
                    // that await completing. A service error anywhere in this step is swallowed.
                    var ordersModel = new OrdersModel(
                        clonedAdmin.ID,
                        UserType.Admin,
                        model.Distributor.ID,
                        UserType.Distributor,
                        OrderStatus.AwaitsCompleting,
                        isAllowedToConfirmOrders: true);
                    await navigationService.AwaitableNavigate("SharedViews/OrdersView.xaml", ordersModel, Key);
                }
                catch (EvvanorException)
                {

                }
            });

            ActivateOfflineServerCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                // The key has to be plugged in before anything else, because activation records
                // the hardware ID read from it.
                if (!SentinelUtility.IsSentinelAvailable)
                {
                    await dialogService.ShowMessage("plugSentinelToPC");
                    IsBusy = false;
                    return;
                }

                try
                {
                    // Fresh subscription data is needed because CheckIfAdminSentinelWillBeEmpty
                    // parses xSubscription.
                    UpdateSelectedAdminSubscription(await distributorService.GetAdmin(SelectedAdmin.ID));

                    if (CheckIfAdminSentinelWillBeEmpty(SelectedAdmin))
                    {
                        await dialogService.ShowMessage("adminsInventoryDoesntContainAnyValidPatientStations");
                        IsBusy = false;
                        return;
                    }

                    var result = await distributorService.ActivateOfflineServer(SelectedAdmin.ID);

                    // The service returns "ok" on success. Any other text is shown to the user,
                    // and the admin stays not activated.
                    if (result != "ok")
                    {
                        await dialogService.ShowMessage(result, "keyAlreadyInUse", false);
                    }
                    else
                    {
                        // The hardware ID of the plugged key is stored so that
                        // UploadDataToSentinel's key check passes for this admin.
                        SelectedAdmin.OfflineServerHardwareId = SentinelUtility.GetHardwareId();

                        await UploadDataToSentinel();

                        RaisePropertyChanged("IsOfflineServerActivated");
                        RaisePropertyChanged("HasAwaitingDeletedModulesAndNoSentinel");
                    }
                }
                catch (EvvanorException)
                {
                    IsBusy = false;
                    return;
                }

                IsBusy = false;
            });

            RefreshOfflineServerCommand = new RelayCommand(async () =>
            {
                IsBusy = true;

                try
                {
                    // Service errors are swallowed. IsBusy is cleared in finally whatever the
                    // outcome.
                    UpdateSelectedAdminSubscription(await distributorService.GetAdmin(SelectedAdmin.ID));
                    await UploadDataToSentinel();
                }
                catch (EvvanorException)
                {
                }
                finally
                {
                    IsBusy = false;
                }
            });

            // After modules are returned, the admin is fetched again so
            // HasAwaitingDeletedModulesAndNoSentinel reflects the new subscription. Any exception
            // ends the command quietly, and finally still clears IsBusy.
            ReturnAwaitingDeletedModulesCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                try
                {
                    await distributorService.ReturnAwaitingDeletedModules(SelectedAdmin.ID);
                    await dialogService.ShowMessage("modulesAreReturned");
                    var refreshedAdmin = await distributorService.GetAdmin(SelectedAdmin.ID);
                    UpdateSelectedAdminSubscription(refreshedAdmin);
                    RaisePropertyChanged("HasAwaitingDeletedModulesAndNoSentinel");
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

            EditAdminCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                // Editing is delegated to the shared user editor for the selected admin.
                await SharedMethods.EditUser(SelectedAdmin, Key);
                IsBusy = false;
            });

            GoToOrdersHistoryCommand = new RelayCommand(async () =>
            {
                var model = new OrdersModel(SelectedAdmin.ID, UserType.Admin, distributorService.LoggedInDistributor.ID,
                    UserType.Distributor, OrderStatus.AwaitsCompleting, isAllowedToConfirmOrders: true);
                await navigationService.AwaitableNavigate("SharedViews/OrdersView.xaml", model, Key);
            });

            SelectCountryCommand = new RelayCommand(async () =>
            {
                // Which countries the selector is built with depends on the logged-in
                // distributor's ID: "txpl", "txint" or any other.
                CountriesSelectorModel csm = CheckIfItIs_MIDARIOPL_()
                    ? new CountriesSelectorModel(null, new List<string> { "PL" })
                    : CheckIfItIs_MIDARIOWORLD_()
                        ? new CountriesSelectorModel(null, null, new List<string>() { "PL" })
                        : new CountriesSelectorModel(null, null, null, true);

                await navigationService.AwaitableNavigate("Views/CountriesSelectorView.xaml", csm, Key);

                // With the all option allowed and chosen, Country becomes the empty string (all
                // countries). Otherwise the first selected country is used. Either assignment
                // reloads the list if the value changed.
                if (!csm.CanceledEdit)
                    Country = csm.AllowSelectionOfAll && csm.AllSelected
                        ? String.Empty
                        : csm.SelectedCountries.First();
            });
        }

        /// <summary>
        /// Both the XML text and the object form are copied, because
        /// CheckIfAdminSentinelWillBeEmpty reads xSubscription while
        /// HasAwaitingDeletedModulesAndNoSentinel reads Subscription.
        /// </summary>
        private void UpdateSelectedAdminSubscription(Admin refreshedAdmin)
        {
            SelectedAdmin.xSubscription = refreshedAdmin.xSubscription;
            SelectedAdmin.Subscription = refreshedAdmin.Subscription;
        }

        /// <summary>
        /// Returns true when no PatientPanelInstance in the subscription XML qualifies. To qualify,
        /// an instance must have an ActiveTo of exactly "9999-12-31T23:59:59.9999999", no
        /// awaiting-payment Order child with an Id of "1", and at least one ModuleIds entry whose
        /// value is not listed among that Order's Ids. For example, an instance with that ActiveTo,
        /// no AwaitingPayments and two module IDs qualifies, so the result is false.
        /// </summary>
        private bool CheckIfAdminSentinelWillBeEmpty(Admin admin)
        {
            var patientPanelInstances = XElement.Parse(admin.xSubscription).Descendants("PatientPanelInstance");

            var allVrCare = patientPanelInstances.Any(ppi =>
            {
                // A plain string compare, so an instance with any other end date does not count.
                bool isStillActive = ppi.Attribute("ActiveTo").Value == "9999-12-31T23:59:59.9999999";

                bool isPaid = !(ppi.Element("AwaitingPayments")?.Element("Order")?.Elements()
                    .Any(x => x.Attribute("Id").Value == "1") ?? false);

                // Counts the modules not held back by a pending payment. With module IDs 3 and 5
                // and an awaiting Order listing Id 5, only module 3 is counted.
                var modulesCount = ppi.Descendants("ModuleIds").Elements().Count(m =>
                {
                    var awaitingPaymentsElem = ppi.Element("AwaitingPayments")?.Element("Order");

                    return awaitingPaymentsElem == null || !awaitingPaymentsElem.Elements().Any(x => x.Attribute("Id").Value == m.Value);
                });

                return isStillActive && isPaid && modulesCount > 0;
            });

            return !allVrCare;
        }

        private bool CheckIfItIs_MIDARIOPL_()
        {
            // Checks the logged-in distributor's ID against a fixed value. This changes the
            // country selector options.
            return distributorService.LoggedInDistributor.ID == "txpl";
        }

        private bool CheckIfItIs_MIDARIOWORLD_()
        {
            // The second fixed distributor ID. For this distributor, Initialize does not default
            // Country.
            return distributorService.LoggedInDistributor.ID == "txint";
        }

        /// <summary>
        /// An empty Country loads all admins. Otherwise only that country's admins are loaded.
        /// </summary>
        private async Task LoadAdminsMethod(CancellationToken cancellationToken)
        {
            IsLoadingAdmins = true;
            try
            {
                ObservableCollection<Admin> admins;
                if (IsAllCountriesOptionSelected)
                {
                    admins = await distributorService.GetAllAdmins();
                }
                else
                {
                    admins = await distributorService.GetAdmins(Country);
                }

                // A run that was cancelled while awaiting the service leaves the current list
                // unchanged. The finally block still clears the loading flag.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                Admins = admins;
                // The pending admin is selected only after the new list is in place.
                SelectSentAdmin();
            }
            finally
            {
                IsLoadingAdmins = false;
            }
        }

        /// <summary>
        /// Case-insensitive substring match on "first last institution" and on "last first
        /// institution", so "dean bob" matches Bob Dean. The ID is matched as stored against the
        /// lowercased filter. An empty filter keeps every admin.
        /// </summary>
        private ObservableCollection<Admin> FilterAdmins(ObservableCollection<Admin> admins)
        {
            var filteredAdmins = new ObservableCollection<Admin>();

            var loweredFilter = Filter.ToLower();

            foreach (var admin in admins)
            {
                var firstLastIns = (admin.FirstName + " " + admin.LastName + " " + admin.InstitutionName).ToLower();
                var lastFirstIns = (admin.LastName + " " + admin.FirstName + " " + admin.InstitutionName).ToLower();

                if (firstLastIns.Contains(loweredFilter) || lastFirstIns.Contains(loweredFilter) || admin.ID.Contains(loweredFilter))
                {
                    filteredAdmins.Add(admin);
                }
            }

            return filteredAdmins;
        }

        private ObservableCollection<Admin> SortAdminsByChosenSorting(ObservableCollection<Admin> admins)
        {
            if (IsAdminsSortedByLastName)
                return SortAdminsByLastName(admins);

            return SortAdminsByInstitutionName(admins);
        }

        /// <summary>
        /// Ascending orders by LastName, then FirstName descending. Descending orders by LastName
        /// descending, then FirstName ascending. With the two sample admins, ascending gives Rob
        /// Dean before Bob Dean.
        /// </summary>
        private ObservableCollection<Admin> SortAdminsByLastName(ObservableCollection<Admin> admins)
        {
            if (_isAdminsSortedByLastNameAscending)
            {
                return new ObservableCollection<Admin>(admins
                    .OrderBy(x => x.LastName)
                    .ThenByDescending(x => x.FirstName));
            }

            return new ObservableCollection<Admin>(admins
                .OrderByDescending(x => x.LastName)
                .ThenBy(x => x.FirstName));
        }

        private ObservableCollection<Admin> SortAdminsByInstitutionName(ObservableCollection<Admin> admins)
        {
            if (_isAdminsSortedByInstitutionNameAscending)
            {
                return new ObservableCollection<Admin>(admins.OrderBy(x => x.InstitutionName));
            }

            return new ObservableCollection<Admin>(admins.OrderByDescending(x => x.InstitutionName));
        }

        /// <summary>
        /// Builds a single printout page for the new admin, including the therapist password, and
        /// waits until the print view is closed.
        /// </summary>
        private async Task PrintAdminDetails(Admin admin, Distributor distributor, string therapistPassword)
        {
            var toPrint = new List<BasePrintOutModel>();

            var adminDetails = new NewAdminPrintOutModel(admin, admin.InstitutionName, distributor.InstitutionName,
                                                                    therapistPassword, distributor.FullName);
            toPrint.Add(adminDetails);

            var printModel = new PrintOutModel(toPrint, ReportType.None);

            await navigationService.AwaitableNavigate(@"Views/PrintOutView.xaml", printModel, Key);
        }

        /// <summary>
        /// Loads the notes of the admin that was selected when the call started. The first note is
        /// then selected.
        /// </summary>
        private async Task RefreshSelectedClientNotes()
        {
            IsLoadingNotes = true;
            try
            {
                if (SelectedAdmin != null)
                {
                    try
                    {
                        var admin = SelectedAdmin;
                        var notes = await distributorService.GetAdminNotes(admin.ID);
                        // If the selection changed while waiting, this result is stale and is
                        // dropped. The later call started by the new selection fills the notes.
                        if (admin != SelectedAdmin)
                            return;
                        NotesAboutSelectedClient = notes;
                    }
                    catch (EvvanorException)
                    {
                        IsLoadingNotes = false;
                        return;
                    }

                    SelectedNote = NotesAboutSelectedClient.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                // Any other exception is passed to the shared handler instead of escaping into the
                // un-awaited call from the SelectedAdmin setter.
                ExceptionHandler.Handle(ex, "rSCN()");
            }

            IsLoadingNotes = false;
        }

        /// <summary>
        /// Uploads only to the key registered for the selected admin. Deleted modules are returned
        /// to the distributor only after an upload that reports success.
        /// </summary>
        private async Task UploadDataToSentinel()
        {
            var admin = SelectedAdmin;

            if (!CheckIfSentinelIsCorrect(admin.OfflineServerHardwareId))
            {
                await dialogService.ShowMessage("invalidSentinelKey");
                return;
            }
            var xData = await distributorService.GetLocalServerDataFile(admin.ID, admin.OfflineServerHardwareId);

            var uploadResult = await TryToUploadDataToSentinel(xData, admin.ID);

            if (!uploadResult) return;

            await distributorService.ReturnDeletedModulesToDistributor(SelectedAdmin, xData);
        }

        /// <summary>
        /// Any failure while reading the plugged key's hardware ID counts as a mismatch.
        /// </summary>
        private bool CheckIfSentinelIsCorrect(long adminHardwareId)
        {
            long sentinelHardwareId;
            try
            {
                sentinelHardwareId = SentinelUtility.GetHardwareId();
            }
            catch
            {
                return false;
            }

            return adminHardwareId == sentinelHardwareId;
        }

        /// <summary>
        /// Maps the write result to a message. Completed and RequestedDeletedModules both return
        /// true, and the second also opens the data migration view with the same data. Error and
        /// any unlisted state show an error and return false.
        /// </summary>
        private async Task<bool> TryToUploadDataToSentinel(string xData, string adminId)
        {
            var result = SentinelUtility.Write(xData, adminId);

            switch (result)
            {
                case SentinelUploadStates.Completed:
                    await dialogService.ShowMessage("sentinelUploadCompleted");
                    return true;
                case SentinelUploadStates.RequestedDeletedModules:
                    var model = new VR.ViewModel.AppAdmin.DataMigrationModel(xData);
                    await navigationService.AwaitableNavigate("SharedViews/DataMigrationView.xaml", model, Key);
                    return true;
                case SentinelUploadStates.Error:
                default:
                    await dialogService.ShowMessage("errorDuringSentinelUpload");
                    return false;
            }
        }

        /// <summary>
        /// Finds the admin to preselect by Login in the filtered list. Once found, AdminToSelect is
        /// cleared so later reloads do not select it again. If it is not found and its country
        /// differs from the current one, Country is switched, which reloads the list and calls this
        /// method again. For example, a requested admin in country "DE" while "PL" is shown leads
        /// to a reload of "DE", and then the admin is selected.
        /// </summary>
        private void SelectSentAdmin()
        {
            if (Model.AdminToSelect == null)
                return;

            var adminToSelect = Admins.FirstOrDefault(a => a.Login == Model.AdminToSelect.Login);

            if (adminToSelect != null)
            {
                SelectedAdmin = adminToSelect;
                Model.AdminToSelect = null;
            }
            else if (Country != Model.AdminToSelect.Country)
            {
                Country = Model.AdminToSelect.Country;
            }
        }

        /// <summary>
        /// Explicit IViewModel members forward to the base view model's navigation hooks and key.
        /// </summary>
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
    }
}
