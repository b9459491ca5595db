/*
 * Lists an admin's therapists with a text filter and lets the admin add, edit and remove them
 * through the admin service. Initialize clears the filter and starts an asynchronous load. The
 * full list lives in _therapists, while the Therapists property returns a freshly filtered copy on
 * each read. Commands therefore change _therapists and then raise notifications for Therapists and
 * IsAnyTherapistExist. Edit and remove are gated by IsConnectedToMatchingServer. IsBusy brackets
 * each service call.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppAdmin;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Evvanor.VR.ViewModel.AppAdmin
{
    public class TherapistsViewModel : BaseViewModel, IViewModel
    {
        #region Fields

        private Therapist _selectedTherapist;
        private string _filter;
        private INavigationService navigationService;
        private IDialogService dialogService;
        private IAdminService adminService;
        #endregion

        #region Constructors

        /// <summary>
        /// Seeds four sample therapists and selects the first. Only the dialog service is resolved
        /// here, through InstanceFactory.
        /// </summary>
        public TherapistsViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
            _therapists = new ObservableCollection<Therapist>();
            _therapists.Add(new Therapist(Admin.Fake()) { FirstName = "Joe", LastName = "Doe", ID = "JD" });
            _therapists.Add(new Therapist(Admin.Fake()) { FirstName = "Michael", LastName = "Jordan Jr", ID = "MJ" });
            _therapists.Add(new Therapist(Admin.Fake()) { FirstName = "Adam", LastName = "Novak", ID = "novak" });
            _therapists.Add(new Therapist(Admin.Fake()) { FirstName = "Tom", LastName = "Parker", ID = "tom75" });
            Filter = "";
            SelectedTherapist = Therapists.FirstOrDefault();
        }

        /// <summary>
        /// The commands read these services when they run, so all three must be set for them to
        /// work.
        /// </summary>
        public TherapistsViewModel(INavigationService navigationService, IDialogService dialogService, IAdminService adminService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.adminService = adminService;
            initializeCommands();
            RegisterMe(this);
        }

        #endregion

        #region Properties

        #region Titles
        public string Title => dialogService.GetText("patientsLis0");
        public string SubTitle => string.Empty;

        #endregion

        public RelayCommand BackCommand { get; set; }
        public RelayCommand FilterTherapistsCommand { get; set; }

        public RelayCommand AddTherapistCommand { get; set; }
        public RelayCommand EditTherapistCommand { get; set; }
        public RelayCommand RemoveTherapistCommand { get; set; }

        public RelayCommand AddSandboxTherapistCommand { get; set; }


        private bool _isBusy = false;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        private bool _isLoadingTherapist = false;
        public bool IsLoadingTherapist
        {
            get { return _isLoadingTherapist; }
            set
            {
                _isLoadingTherapist = value;
                RaisePropertyChanged(nameof(IsLoadingTherapist));
            }
        }

        private ObservableCollection<Therapist> _therapists;
        /// <summary>
        /// The getter never returns _therapists itself. Each read builds a new filtered collection,
        /// so adding to or removing from the result leaves the stored list unchanged. A null
        /// backing list is first replaced by an empty one.
        /// </summary>
        public ObservableCollection<Therapist> Therapists
        {
            get
            {
                if (_therapists == null)
                {
                    _therapists = new ObservableCollection<Therapist>();
                }

                return filterTherapists(_therapists);
            }
            // Replaces the unfiltered list and notifies Therapists and IsAnyTherapistExist, since
            // both derive from it.
            set
            {
                _therapists = value;

                RaisePropertyChanged(nameof(Therapists));
                RaisePropertyChanged(nameof(IsAnyTherapistExist));
            }
        }

        public Therapist SelectedTherapist
        {
            get
            {
                return _selectedTherapist;
            }
            // Also notifies IsAnyTherapistSelected, which is computed from this value.
            set
            {
                _selectedTherapist = value;

                RaisePropertyChanged(nameof(SelectedTherapist));
                RaisePropertyChanged(nameof(IsAnyTherapistSelected));
            }
        }

        public string Filter
        {
            // A null filter reads as empty, and an empty filter matches every therapist in
            // filterTherapists.
            get
            {
                if (_filter == null)
                {
                    _filter = string.Empty;
                }

                return _filter;
            }
            // Changing the text alone does not refilter the list. The Therapists notification
            // comes from FilterTherapistsCommand.
            set
            {
                _filter = value;

                RaisePropertyChanged(nameof(Filter));
                RaisePropertyChanged(nameof(IsAnyFilterOn));
            }
        }
        public bool IsAnyFilterOn => Filter == string.Empty;

        public bool IsAdminSubscriptionExist => adminService.LoggedInAdmin.Subscription is not null;

        /// <summary>
        /// Works on the filtered view, so a filter that matches nobody makes this false even when
        /// therapists are loaded.
        /// </summary>
        public bool IsAnyTherapistExist => Therapists is not null && Therapists.Any();

        public bool IsAnyTherapistSelected => SelectedTherapist is not null;

        /// <summary>
        /// False when nothing is selected. For a local-only therapist it follows IsServerOffline,
        /// and otherwise IsServerOnline. Edit and remove are refused whenever this is false.
        /// </summary>
        public bool IsConnectedToMatchingServer
        {
            get
            {
                if (SelectedTherapist is null)
                {
                    return false;
                }

                if (SelectedTherapist.IsLocalOnly)
                {
                    return adminService.IsServerOffline;
                }
                else
                {
                    return adminService.IsServerOnline;
                }
            }
        }

        #endregion

        #region Methods

        #region IViewModel

        /// <summary>
        /// Clearing the filter before loading makes the new list show in full. loadTherapists is
        /// async void, so this method returns before the data arrives.
        /// </summary>
        public void Initialize(object p, string visualStateName = null)
        {
            Filter = string.Empty;

            loadTherapists();
        }

        #endregion

        private void initializeCommands()
        {
            BackCommand = new RelayCommand(async () => { await navigationService.GoBack(Key); });

            // Refilters by raising a Therapists change; bound views then read the getter, which
            // applies the current Filter.
            FilterTherapistsCommand = new RelayCommand(() =>
            {
                RaisePropertyChanged(nameof(Therapists));
            });

            AddTherapistCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                // The new therapist belongs to the logged-in admin and carries that admin's ID.
                // The same model object is passed to the form again on each retry.
                TherapistManagerModel model = new TherapistManagerModel(new Therapist(adminService.LoggedInAdmin) { AdminID = adminService.LoggedInAdmin.ID });
                while (true)
                {
                    await navigationService.AwaitableNavigate("SharedViews/TherapistManagerView.xaml", model, "Create", Key);
                    // A null TherapistToManage after the form returns ends the command without
                    // creating anything.
                    if (model.TherapistToManage is null)
                        break;

                    try
                    {
                        // IsLocalOnly decides whether the local or the server creation call is
                        // made.
                        if (model.TherapistToManage.IsLocalOnly)
                        {
                            // Create local therapist
                            await adminService.CreateLocalTherapist(model.TherapistToManage);
                        }
                        else
                        {
                            // Create therapist
                            await adminService.CreateTherapist(model.TherapistToManage);
                        }

                        // The print-out is shown after creation succeeds and before the stored
                        // record is fetched, using the therapist object from the form.
                        await printTherapistDetails(model.TherapistToManage);

                        // When successfull, reload therapists
                        var therapist = await adminService.GetTherapist(model.TherapistToManage.ID);

                        // The record fetched from the service by ID, not the form object, is added
                        // to the full list and selected.
                        _therapists.Add(therapist);
                        SelectedTherapist = therapist;

                        RaisePropertyChanged(nameof(Therapists));
                        RaisePropertyChanged(nameof(IsAnyTherapistExist));
                    }
                    catch (EvvanorException e)
                    {
                        // An existing ID reopens the form with the same model so another ID can be
                        // entered. Any other EvvanorException clears IsBusy and ends the command.
                        if (e.Type == EvvanorExceptionType.IDAlreadyExist)
                        {
                            continue;
                        }
                        else
                        {
                            IsBusy = false;
                            return;
                        }
                    }
                    // Reached only after a successful creation, and it ends the retry loop.
                    break;
                }
                IsBusy = false;
            });

            EditTherapistCommand = new RelayCommand(async () =>
            {
                // Refuses to edit unless IsConnectedToMatchingServer holds, which is also false
                // when nothing is selected.
                if (!IsConnectedToMatchingServer)
                {
                    await dialogService.ShowMessage("youAreNotConnectedToInternetServer", string.Empty, true);
                    return;
                }
                IsBusy = true;
                // Editing itself is delegated to SharedMethods.EditUser along with this view's
                // navigation key.
                await Helpers.SharedMethods.EditUser(SelectedTherapist, Key);
                IsBusy = false;
            });

            RemoveTherapistCommand = new RelayCommand(async () =>
            {
                if (!IsConnectedToMatchingServer)
                {
                    await dialogService.ShowMessage("youAreNotConnectedToInternetServer", string.Empty, true);
                    return;
                }

                if (SelectedTherapist is not null)
                {
                    // The selected therapist's full name is passed into the confirmation text.
                    // Answering No leaves everything unchanged.
                    var result = await dialogService.ShowYesNoMessage(
                        "areYouSureToRemoveSelectedTherapist", 
                        string.Empty, 
                        SelectedTherapist.FullName);
                    if (result == DialogResponse.No)
                    {
                        return;
                    }

                    var index = _therapists.IndexOf(SelectedTherapist);

                    IsBusy = true;

                    try
                    {
                        // The therapist leaves the local list only after the service call
                        // succeeds. An EvvanorException leaves both the list and the selection as
                        // they were.
                        await adminService.RemoveTherapist(SelectedTherapist);
                        _therapists.Remove(SelectedTherapist);
                    }
                    catch (EvvanorException)
                    {
                        IsBusy = false;
                        return;
                    }
                    IsBusy = false;
                    // The selection moves to the first therapist that still passes the filter, or
                    // to null if none does.
                    SelectedTherapist = Therapists.FirstOrDefault();
                    
                    RaisePropertyChanged(nameof(Therapists));
                    RaisePropertyChanged(nameof(IsAnyTherapistExist));
                }
            });
        }

        /// <summary>
        /// An EvvanorException from the service clears IsBusy and keeps the current list. Any other
        /// exception is shown as text in a warning dialog.
        /// </summary>
        private async void loadTherapists()
        {
            try
            {
                IsBusy = true;
                
                try
                {
                    Therapists = await adminService.GetAllTherapists();
                }
                catch (EvvanorException)
                {
                    IsBusy = false;
                    return;
                }
                
                IsBusy = false;
            }
            catch (System.Exception e)
            {
                dialogService.ShowException(e.ToString(), DialogImage.Warning);
            }
        }

        /// <summary>
        /// Keeps a therapist when the lower-cased filter occurs in "first last", "last first" or
        /// the ID. For example, filter "doe j" matches Joe Doe through "doe joe", and "jd" matches
        /// his ID "JD". An empty filter keeps everyone, because every string contains it.
        /// </summary>
        private ObservableCollection<Therapist> filterTherapists(ObservableCollection<Therapist> therapists)
        {
            var res = new ObservableCollection<Therapist>();

            foreach (var x in therapists)
            {
                string filter = Filter.ToLower();

                var fistLast = (x.FirstName + " " + x.LastName).ToLower();
                var lastFirst = (x.LastName + " " + x.FirstName).ToLower();

                if (fistLast.Contains(filter) || lastFirst.Contains(filter) || x.ID.ToLower().Contains(filter))
                {
                    res.Add(x);
                }
            }

            return res;
        }

        /// <summary>
        /// Builds a single login-details print-out for the therapist and awaits navigation to the
        /// print-out view. It reads the institution and name from Superior, so Superior must be set
        /// on the therapist.
        /// </summary>
        private async Task printTherapistDetails(Therapist therapist)
        {
            var models = new List<BasePrintOutModel>();

            var logInDetails = new UserPasswordPrintOutModel(therapist, therapist.Superior.InstitutionName, therapist.Superior.InstitutionName, therapist.Superior.FullName);
            models.Add(logInDetails);

            var printOut = new PrintOutModel(models, ReportType.None);
            await navigationService.AwaitableNavigate("Views/PrintOutView.xaml", printOut, Key);
        }

        #region IViewModel

        /// <summary>
        /// These explicit IViewModel members forward to the BaseViewModel navigation hooks and key.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key { get { return base.Key; } }

        #endregion

        #endregion
    }
}
