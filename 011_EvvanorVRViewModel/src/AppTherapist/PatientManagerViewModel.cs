/*
 * A view model for the therapist's create, edit, convert and preview patient screen: it edits a
 * shared PatientManagerModel in place and hands control back through navigation. Initialize must
 * run first, because it stores the visual state, attaches the model, builds the server list and
 * starts loadData in the background, which fills therapists and languages and picks defaults. The
 * metric and imperial properties all read and write the same height and weight on the patient. The
 * two commit commands run PrepareToCommit, which validates, rewrites the patient fields, maps the
 * server type and checks connectivity. They then navigate back with LoginPatient set to say
 * whether the patient should also be logged in.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Server;
using Evvanor.Common.Utility;
using Evvanor.VR.Business.Sandbox;
using Evvanor.VR.Contracts;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.Contracts.AppTherapist;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class PatientManagerViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// Set in Initialize from the injected unit system. Views can use it to choose between the
        /// metric and the feet, inches and pounds properties.
        /// </summary>
        private bool _isUsingImperialMeasurements;
        /// <summary>
        /// Becomes true once the login is typed through PatientLoginPresenter, and false again
        /// whenever a random login is generated. While it is true, UpdateLoginOnUserCreationCommand
        /// stops replacing the login.
        /// </summary>
        private bool _loginAssignedByTherapist = false;

        private ObservableCollection<Language> _availableLanguages;
        private ObservableCollection<Therapist> _availableTherapists;
        private Language _selectedLanguage;
        private Therapist _selectedTherapist;
        private PatientAgreementsAcceptanceControlModel _patientAgreementsAcceptanceControlModel;
        private readonly INavigationService navigationService;
        private IDialogService dialogService;
        private readonly ITherapistService therapistService;
        private readonly ITradeService tradeService;
        private readonly ISharedService sharedService;
        private ObservableCollection<ServerElement> _availableServers;
        private ServerElement _selectedServer;
        private bool _isBusy;
        private PatientManagerModel _model;
        /// <summary>
        /// Holds the name of a VisualStates member, such as "Create", or null. Every state check
        /// compares it with the enum's ToString(), so a null or unknown name matches no state.
        /// </summary>
        private String _visualState = null;
        private String _password;

        /// <summary>
        /// The screen modes. Create and Convert require the agreements to be accepted and forbid
        /// '@' in online IDs. Convert also forces the online server and needs both servers to be
        /// reachable. Preview only changes how the heart rate zones view opens.
        /// </summary>
        private enum VisualStates
        {
            Create,
            Edit,
            Convert,
            Preview
        }

        /// <summary>
        /// Seeds the list with an online and an offline element and selects the last one, which is
        /// Offline. It does not set the services or build the commands, so it gives no working
        /// command set.
        /// </summary>
        public PatientManagerViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
            AvailableServers = new ObservableCollection<ServerElement>();
            AvailableServers.Add(new ServerElement(ServerTypes.Online));
            AvailableServers.Add(new ServerElement(ServerTypes.Offline));
            SelectedServer = AvailableServers.LastOrDefault();
        }

        /// <summary>
        /// The working constructor: it stores the services, builds every RelayCommand and registers
        /// the instance through RegisterMe.
        /// </summary>
        public PatientManagerViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService, ITradeService tradeService, ISharedService sharedService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            this.tradeService = tradeService;
            this.sharedService = sharedService;

            InitializeCommands();
            RegisterMe(this);
        }

        public string Title
        {
            get { return dialogService.GetText("managePatient"); }
        }

        public string SubTitle
        {
            get
            {
                // Empty rather than null, so the bound text never sees a null while no patient is
                // attached.
                if (Model?.PatientToManage == null) return string.Empty;

                return Model.PatientToManage.DisplayedName;
            }
        }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand ChangePatientPasswordCommand { get; set; }
        public RelayCommand AssignPatientPasswordCommand { get; set; }
        public RelayCommand CommitPatientCommand { get; set; }
        public RelayCommand CommitAndLoginPatientCommand { get; set; }
        public RelayCommand SelectCountryCommand { get; set; }
        public RelayCommand HRZonesCommand { get; set; }
        public RelayCommand UpdateLoginOnUserCreationCommand { get; set; }
        public RelayCommand OnAcceptanceChangedCommand { get; set; }
        public RelayCommand OnAgreementsLanguageChangedCommand { get; set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        public bool IsUsingImperialMeasurements
        {
            get => _isUsingImperialMeasurements;
            set
            {
                _isUsingImperialMeasurements = value;
                RaisePropertyChanged("IsUsingImperialMeasurements");
            }
        }

        public String Password
        {
            get => _password;
            set
            {
                _password = value;
                RaisePropertyChanged("Password");
            }
        }

        public PatientManagerModel Model
        {
            get => _model;
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
                // PatientLoginPresenter reads through Model, so replacing the model must also
                // refresh it.
                RaisePropertyChanged("PatientLoginPresenter");
            }
        }

        /// <summary>
        /// A proxy for PatientToManage.Login. Writing it counts as a manual choice, which stops
        /// automatic login generation during creation. With no patient attached the write is
        /// dropped, but change notification still fires.
        /// </summary>
        public string PatientLoginPresenter
        {
            get => Model?.PatientToManage?.Login;
            set
            {
                if (Model?.PatientToManage != null)
                {
                    _loginAssignedByTherapist = true;
                    Model.PatientToManage.Login = value;
                    RaisePropertyChanged("Model");
                }
                RaisePropertyChanged("PatientLoginPresenter");
            }
        }

        /// <summary>
        /// Height in whole centimetres on the patient, or 170 with no patient. The setter notifies
        /// every imperial view of height, because all of them derive from this value.
        /// </summary>
        public int PatientBodyHeight
        {
            get
            {
                if (Model != null && Model.PatientToManage != null)
                {
                    return Model.PatientToManage.BodyHeight;
                }

                // A fallback used only while no patient is attached; it is never written back.
                return 170;
            }
            set
            {
                if (Model != null && Model.PatientToManage != null)
                {
                    Model.PatientToManage.BodyHeight = value;
                }

                RaisePropertyChanged("PatientBodyHeight");
                RaisePropertyChanged("PatientBodyHeightTotalInch");
                RaisePropertyChanged("PatientBodyHeightInch");
                RaisePropertyChanged("PatientBodyHeightFeet");
            }
        }

        /// <summary>
        /// With no patient this reports true. Otherwise either a password or AdditionalInfo counts
        /// as assigned. loadData raises its notification after loading succeeds.
        /// </summary>
        public bool HasPatientPasswordAssigned
        {
            get
            {
                if (Model == null || Model.PatientToManage == null)
                {
                    return true;
                }

                return !String.IsNullOrEmpty(Model.PatientToManage.Password)
                       || !String.IsNullOrEmpty(Model.PatientToManage.AdditionalInfo);
            }
        }

        /// <summary>
        /// Rounds the converted centimetres to whole inches, and rounds back on write. The feet and
        /// inch properties split and rebuild this total.
        /// </summary>
        public int PatientBodyHeightTotalInch
        {
            get
            {
                return (int) Math.Round(StaticHelpers.ConvertValue(PatientBodyHeight, "cm", "in"));
            }
            set
            {
                // Setting PatientBodyHeight already raises these two notifications; they are
                // raised again here after the write.
                PatientBodyHeight = (int) Math.Round(StaticHelpers.ConvertValue(value, "in", "cm"));
                RaisePropertyChanged("PatientBodyHeightInch");
                RaisePropertyChanged("PatientBodyHeightFeet");
            }
        }
    
        /// <summary>
        /// Integer division gives the feet. For example, a total of 67 inches gives 5 feet, and
        /// setting feet to 6 keeps the 7 left-over inches, giving 6*12+7 = 79.
        /// </summary>
        public int PatientBodyHeightFeet
        {
            get { return PatientBodyHeightTotalInch / 12; }
            set { PatientBodyHeightTotalInch = 12 * value + PatientBodyHeightInch; }
        }
    
        /// <summary>
        /// The inches left over after whole feet: 67 - 5*12 = 7. Setting 9 while the feet are 5
        /// gives a total of 69.
        /// </summary>
        public int PatientBodyHeightInch
        {
            get { return PatientBodyHeightTotalInch - PatientBodyHeightFeet * 12; }
            set { PatientBodyHeightTotalInch = PatientBodyHeightFeet * 12 + value; }
        }
    
        /// <summary>
        /// The stored weight rounded to whole units. Writing an int stores it unchanged as a
        /// double.
        /// </summary>
        public int PatientBodyWeight
        {
            get
            {
                return (int)Math.Round(PatientBodyWeightDatabase);
            }
            set
            {
                PatientBodyWeightDatabase = value;
            }
        }
    
        /// <summary>
        /// A pounds view of the same stored weight. Writes are converted back and stored as a
        /// double, and reads are rounded.
        /// </summary>
        public int PatientBodyWeightPounds
        {
            get { return (int)Math.Round(StaticHelpers.ConvertValue(PatientBodyWeightDatabase, "kg", "lb")); }
            set { PatientBodyWeightDatabase = StaticHelpers.ConvertValue(value, "lb", "kg"); }
        }
        
        /// <summary>
        /// The one source for both weight properties. It reads 70 with no patient, and writes are
        /// dropped in that case, though both dependent properties are still notified.
        /// </summary>
        public double PatientBodyWeightDatabase
        {
            get { return Model?.PatientToManage?.BodyWeight ?? 70; }
            set
            {
                if (Model?.PatientToManage != null)
                {
                    Model.PatientToManage.BodyWeight = value;
                }
                RaisePropertyChanged("PatientBodyWeight");
                RaisePropertyChanged("PatientBodyWeightPounds");
            }
        }

        public ObservableCollection<Language> AvailableLanguages
        {
            get { return _availableLanguages; }
            set
            {
                _availableLanguages = value;
                RaisePropertyChanged("AvailableLanguages");
            }
        }

        public ObservableCollection<Therapist> AvailableTherapists
        {
            get { return _availableTherapists; }
            set
            {
                _availableTherapists = value;
                RaisePropertyChanged("AvailableTherapists");
            }
        }

        /// <summary>
        /// Keeps the agreements control's AcceptanceLanguage on the entry with the same Id, or null
        /// if there is none. OnAgreementsLanguageChangedCommand syncs the other way. This setter
        /// does not invoke that command, so the two do not loop.
        /// </summary>
        public Language SelectedLanguage
        {
            get { return _selectedLanguage; }
            set
            {
                _selectedLanguage = value;

                if (PatientAgreementsAcceptanceControlModel?.SupportedLanguages != null)
                {
                    PatientAgreementsAcceptanceControlModel.AcceptanceLanguage =
                        PatientAgreementsAcceptanceControlModel.SupportedLanguages.FirstOrDefault(l => l.Id.Equals(value?.Id));
                    RaisePropertyChanged("PatientAgreementsAcceptanceControlModel");
                }

                RaisePropertyChanged("SelectedLanguage");
            }
        }

        public Therapist SelectedTherapist
        {
            get { return _selectedTherapist; }
            set
            {
                _selectedTherapist = value;
                RaisePropertyChanged("SelectedTherapist");
            }
        }

        public ObservableCollection<ServerElement> AvailableServers
        {
            get { return _availableServers; }
            set
            {
                _availableServers = value;
                RaisePropertyChanged("AvailableServers");
            }
        }

        /// <summary>
        /// True only for the Offline server. This decides whether an ID may contain '@' during
        /// create or convert validation.
        /// </summary>
        public bool IsWindowsServiceSelected
        {
            get
            {
                if (SelectedServer != null && SelectedServer.Type == ServerTypes.Offline)
                {
                    return true;
                }

                return false;
            }
        }

        public ServerElement SelectedServer
        {
            get { return _selectedServer; }
            set
            {
                _selectedServer = value;
                RaisePropertyChanged("SelectedServer");
                RaisePropertyChanged("IsWindowsServiceSelected");
            }
        }

        public PatientAgreementsAcceptanceControlModel PatientAgreementsAcceptanceControlModel
        {
            get => _patientAgreementsAcceptanceControlModel;
            set
            {
                _patientAgreementsAcceptanceControlModel = value;
                RaisePropertyChanged("PatientAgreementsAcceptanceControlModel");
                // Acceptance is read from this control model, so swapping it must refresh
                // AreAgreementsAccepted.
                RaisePropertyChanged("AreAgreementsAccepted");
            }
        }

        /// <summary>
        /// Edit, Preview and a null state are always treated as accepted. Only Create and Convert
        /// defer to the control model, which must then be set.
        /// </summary>
        public bool AreAgreementsAccepted
        {
            get
            {
                if (_visualState != VisualStates.Create.ToString() && _visualState != VisualStates.Convert.ToString())
                {
                    return true;
                }
                
                return PatientAgreementsAcceptanceControlModel.IsCorrectlyAccepted;
            }
        }
    
        /// <summary>
        /// Order matters here: the model must be attached before setupServersList, which reads
        /// PatientToManage.IsLocalOnly. loadData runs without being awaited and leaves IsBusy true
        /// until it finishes or fails.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            _visualState = visualStateName;
            IsBusy = true;
            Model = param as PatientManagerModel;
            if (Model != null)
            {
                // The control model is built from the patient, and its Model is shared back onto
                // the manager model so the caller can read the acceptance results.
                PatientAgreementsAcceptanceControlModel = new PatientAgreementsAcceptanceControlModel(Model.PatientToManage);
                Model.PatientAgreementsAcceptanceModel = PatientAgreementsAcceptanceControlModel.Model;

            }

            navigationService.RequestMenuRefresh();
            setupServersList();
            IsUsingImperialMeasurements = InstanceFactory.GetInstance<UnitSystems>() == UnitSystems.Imperial;
            StaticHelpers.FireAndForget(loadData());
        }

        /// <summary>
        /// Lists only the servers the service reports as reachable, and selects the patient's
        /// preferred one, which is Offline for local-only patients. For example, a local-only
        /// patient with only the online server up gets Online through the First fallback. First
        /// needs at least one entry in the list.
        /// </summary>
        private void setupServersList()
        {
            AvailableServers = new ObservableCollection<ServerElement>();
            if (therapistService.IsServerOnline)
            {
                AvailableServers.Add(new ServerElement(ServerTypes.Online));
            }
            if (therapistService.IsServerOffline)
            {
                AvailableServers.Add(new ServerElement(ServerTypes.Offline));
            }

            var serverTypePreferredByPatient = Model.PatientToManage.IsLocalOnly ? ServerTypes.Offline : ServerTypes.Online;
            SelectedServer = AvailableServers.FirstOrDefault(s => s.Type == serverTypePreferredByPatient) ?? AvailableServers.First();
            // Convert always selects a new Online element, even when it is not in
            // AvailableServers.
            if (_visualState == VisualStates.Convert.ToString())
            {
                SelectedServer = new ServerElement(ServerTypes.Online);
            }
        }

        private void InitializeCommands()
        {
            // When the heart rate zone settings on the model differ from the patient's by the !=
            // operator, the user must confirm before leaving. Back then clears PatientToManage,
            // while the commit commands keep it and set LoginPatient.
            BackCommand = new RelayCommand(async () =>
            {
                if (Model != null)
                {
                    if (Model.XSettings != null && Model.XSettings != Model.PatientToManage.xSettings)
                    {
                        if (await dialogService.ShowYesNoMessage("areYouSureToGoBackChangesWillNotBeSaved",
                                "heartRateZonesAreModified") != DialogResponse.YES)
                        {
                            return;
                        }
                    }
                    Model.PatientToManage = null;
                }

                await navigationService.GoBack(Key);
            });

            // Opens the shared password view for the patient and only refreshes Model afterwards.
            // No service call is made here. An EvvanorException ends the busy state and is not
            // shown.
            AssignPatientPasswordCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                try
                {
                    UserPasswordChangeModel upcm = new UserPasswordChangeModel()
                    {
                        User = _model.PatientToManage
                    };

                    await navigationService.AwaitableNavigate("SharedViews/UserPasswordChangeView.xaml", upcm, Key);
                    RaisePropertyChanged("Model");
                }
                catch (EvvanorException e)
                {
                    IsBusy = false;
                }

                IsBusy = false;
            });

            // Unlike the assign command, a confirmed change is sent to the service at once, and a
            // printout is opened with the selected therapist's name. SelectedTherapist must
            // therefore be set.
            ChangePatientPasswordCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                try
                {
                    UserPasswordChangeModel upcm = new UserPasswordChangeModel()
                    {
                        User = _model.PatientToManage
                    };

                    await navigationService.AwaitableNavigate("SharedViews/UserPasswordChangeView.xaml", upcm, Key);
                    if (upcm.PasswordChanged)
                    {
                        await therapistService.ChangePatientPassword(Model.PatientToManage, Model.PatientToManage.Password);
                        await PrintPatientDetails(Model.PatientToManage, SelectedTherapist.FullName);
                    }

                    RaisePropertyChanged("Model");
                }
                catch (EvvanorException e)
                {
                    IsBusy = false;
                }

                IsBusy = false;
            });

            SelectCountryCommand = new RelayCommand(async () =>
            {
                // Opens the selector with the current country as the only preselected entry. A
                // cancelled edit leaves the country untouched; otherwise the first selected
                // country is kept.
                CountriesSelectorModel csm = new CountriesSelectorModel(new List<string>() { Model.PatientToManage.Country }, null, null, false);
                await navigationService.AwaitableNavigate("Views/CountriesSelectorView.xaml", csm, Key);
                if (!csm.CanceledEdit)
                {
                    Model.PatientToManage.Country = csm.SelectedCountries.First();
                }
            });

            HRZonesCommand = new RelayCommand(async () =>
            {
                HRZonesModel model = new HRZonesModel(Model.PatientToManage);
                // Preview passes the extra "Preview" argument so the zones view opens in that
                // mode. All other states open it normally.
                if (_visualState == VisualStates.Preview.ToString())
                {
                    await navigationService.AwaitableNavigate("Views/HRZonesView.xaml", model, "Preview", Key);
                }
                else
                {
                    await navigationService.AwaitableNavigate("Views/HRZonesView.xaml", model, Key);
                }
            });

            // Regenerates the login from the names only while creating and until the therapist has
            // typed a login.
            UpdateLoginOnUserCreationCommand = new RelayCommand(() =>
            {
                if (_visualState == VisualStates.Create.ToString() && !_loginAssignedByTherapist)
                {
                    SetRandomPatientLogin();
                }
            });

            // Validation, model update, server mapping and the connection check all run inside
            // PrepareToCommit. A failure shows its own message and keeps the user on the page.
            CommitPatientCommand = new RelayCommand(async () =>
            {
                if (!PrepareToCommit())
                {
                    return;
                }
                Model.LoginPatient = false;
                await navigationService.GoBack(Key);
            });

            CommitAndLoginPatientCommand = new RelayCommand(async () =>
            {
                if (!PrepareToCommit())
                {
                    return;
                }

                Model.LoginPatient = true;
                await navigationService.GoBack(Key);
            });

            OnAcceptanceChangedCommand = new RelayCommand(() =>
            {
                RaisePropertyChanged("AreAgreementsAccepted");
            });

            OnAgreementsLanguageChangedCommand = new RelayCommand(() =>
            {
               SelectedLanguage = AvailableLanguages.FirstOrDefault(l => l.Id.Equals(PatientAgreementsAcceptanceControlModel?.AcceptanceLanguage?.Id));
               RaisePropertyChanged("SelectedLanguage"); 
            });
        }

        /// <summary>
        /// Shows the same connection message as the offline check. It returns false so the caller
        /// stops before navigating.
        /// </summary>
        private bool CheckOnlineConnection()
        {
            if (!therapistService.IsServerOnline)
            {
                dialogService.ShowMessage("couldNotConnectToTheInternet.PleaseCheckYourInternetConnection", "info",
                    true);
                return false;
            }

            return true;
        }

        private bool CheckOfflineConnection()
        {
            if (!therapistService.IsServerOffline)
            {
                dialogService.ShowMessage("couldNotConnectToTheInternet.PleaseCheckYourInternetConnection", "info",
                    true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The first failing rule shows its message and stops the check. A valid height runs from
        /// 91 to 229, the weight must be at least 10, and the birth date must fall between
        /// 1900-01-01 and now. The country may be empty only for local-only patients.
        /// </summary>
        private bool ArePatientFieldsValid()
        {
            // Although the message speaks of the login, the check is on ID. In Create and Convert
            // the '@' rule below then applies to the same field.
            if (String.IsNullOrEmpty(Model.PatientToManage.ID))
            {
                dialogService.ShowMessage("loginCannotBeEmpty", "");
                return false;
            }

            if (Model.PatientToManage.BirthDate < new DateTime(1900, 1, 1))
            {
                dialogService.ShowMessage("providedBirthDateIsTooLow", "");
                return false;
            }

            if (Model.PatientToManage.BirthDate > DateTime.Now)
            {
                dialogService.ShowMessage("providedBirthDateIsTooHigh", "");
                return false;
            }

            if (Model.PatientToManage.BodyHeight <= 90)
            {
                dialogService.ShowMessage("providedPatientHeightIsTooLow", "");
                return false;
            }

            if (Model.PatientToManage.BodyHeight >= 230)
            {
                dialogService.ShowMessage("providedPatientHeightIsTooHigh", "");
                return false;
            }

            if (Model.PatientToManage.BodyWeight < 10)
            {
                dialogService.ShowMessage("weight", "valueTooLow");
                return false;
            }

            if (String.IsNullOrEmpty(Model.PatientToManage.Country) && !Model.PatientToManage.IsLocalOnly)
            {
                dialogService.ShowMessage("countryCannotBeEmpty", "");
                return false;
            }

            if (_visualState == VisualStates.Create.ToString() || _visualState == VisualStates.Convert.ToString())
            {
                // Only online IDs must not contain '@'. EnsureValidID later adds the '@' prefix
                // itself for offline IDs.
                if (!IsWindowsServiceSelected && Model.PatientToManage.ID.Contains("@"))
                {
                    dialogService.ShowMessage("loginShouldNotContainsAt", "");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Catches a null therapist, which loadData can leave behind when no listed therapist
        /// matches the wanted ID.
        /// </summary>
        private bool AreTherapistFieldsValid()
        {
            if (SelectedTherapist == null || String.IsNullOrEmpty(SelectedTherapist.ID))
            {
                dialogService.ShowMessage("assignedTherapistCannotBeEmpty", "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Mirrors AreAgreementsAccepted, but asks the control model to validate, not just read a
        /// flag.
        /// </summary>
        private bool ValidateAgreementsAcceptance()
        {
            if (_visualState != VisualStates.Create.ToString() && _visualState != VisualStates.Convert.ToString())
            {
                return true;
            }
            return PatientAgreementsAcceptanceControlModel.ValidateAcceptance();
        }

        private void EnsureValidID()
        {
            if (therapistService.LoggedInTherapist.IsSandbox)
            {
                Model.PatientToManage.ID = SandboxPatient.CreateSandboxId(Model.PatientToManage.ID);
            }

            if (SelectedServer.Type == ServerTypes.Offline)
            {
                Model.PatientToManage.ID = $"@{Model.PatientToManage.ID.Replace("@", "")}";
            }
        }

        /// <summary>
        /// The steps run in order because the language and therapist choices search the lists
        /// loaded first. A patient with an ID, outside Create, gets its assigned therapist from the
        /// service. All others get the logged-in therapist. On an EvvanorException the busy state
        /// clears and the remaining steps are skipped.
        /// </summary>
        private async Task loadData()
        {
            IsBusy = true;
            try
            {
                AvailableTherapists = await therapistService.GetAllTherapists();
                AvailableLanguages = sharedService.GetAvailableLanguages();
                SetSelectedLanguage();
                SetPatientCountry();
                SetPatientWeight();
                SetPatientHeight();

                if (!String.IsNullOrEmpty(Model.PatientToManage.ID) && _visualState != VisualStates.Create.ToString())
                {
                    SelectedTherapist = await GetPatientTherapist();
                }
                else
                {
                    SelectedTherapist = SelectDefaultTherapist();
                }

                if (_visualState == VisualStates.Convert.ToString())
                {
                    await SetPatientLoginConvertState();
                }

                if (_visualState == VisualStates.Create.ToString())
                {
                    SetPatientLoginCreateState();
                }
            }
            catch (EvvanorException e)
            {
                IsBusy = false;
                return;
            }

            RaisePropertyChanged("HasPatientPasswordAssigned");
            IsBusy = false;
        }

        /// <summary>
        /// A language already stored on the patient wins over the therapist's language. Either
        /// match can be null if the Id is not among the available languages.
        /// </summary>
        private void SetSelectedLanguage()
        {
            if (Model.PatientToManage.Language != null)
            {
                SelectedLanguage = SelectPatientLanguage();
            }
            else
            {
                SelectedLanguage = SelectDefaultLanguage();
            }
        }

        private Language SelectPatientLanguage()
        {
            return AvailableLanguages.FirstOrDefault(l => l.Id == Model.PatientToManage.Language);
        }

        private Language SelectDefaultLanguage()
        {
            return AvailableLanguages.FirstOrDefault(l => l.Id == therapistService.LoggedInTherapist.Language);
        }

        private async Task<Therapist> GetPatientTherapist()
        {
            var patientAssignedTherapist = await therapistService.GetPatientAssignedTherapistId(Model.PatientToManage.ID);
            return AvailableTherapists.FirstOrDefault(x => x.ID == patientAssignedTherapist);
        }

        private Therapist SelectDefaultTherapist()
        {
            return AvailableTherapists.FirstOrDefault(x => x.ID == therapistService.LoggedInTherapist.ID);
        }

        /// <summary>
        /// Fills an empty country from the country of the logged-in therapist's superior, so new
        /// patients start with a value that passes validation.
        /// </summary>
        private void SetPatientCountry()
        {
            if (string.IsNullOrEmpty(Model.PatientToManage.Country))
            {
                Model.PatientToManage.Country = therapistService.LoggedInTherapist.Superior.Country;
                RaisePropertyChanged("Model");
            }
        }

        /// <summary>
        /// An existing login keeps its text with every '@' removed. A missing login is generated
        /// from the names and left open to further automatic updates.
        /// </summary>
        private void SetPatientLoginCreateState()
        {
            if (!String.IsNullOrEmpty(Model?.PatientToManage?.Login))
            {
                Model.PatientToManage.Login = Model.PatientToManage.Login.Replace("@", "");
                RaisePropertyChanged("Model");
                RaisePropertyChanged("PatientLoginPresenter");
            }
            else
            {
                SetRandomPatientLogin();
            }
        }
    
        /// <summary>
        /// Strips '@' from the login and asks the service about the reservation. A false answer
        /// shows a message and replaces the login with a generated one. The login must not be null
        /// here.
        /// </summary>
        private async Task SetPatientLoginConvertState()
        {
            Model.PatientToManage.Login = Model.PatientToManage.Login.Replace("@", "");
            RaisePropertyChanged("Model");
            RaisePropertyChanged("PatientLoginPresenter");
            if(!await therapistService.CheckPatientLoginReservation(Model.PatientToManage.Login))
            {
                await dialogService.ShowMessage("onlineLoginInUse", "", true);
                SetRandomPatientLogin();
            }
        }

        private void SetRandomPatientLogin()
        {
            Model.PatientToManage.Login = GenerateUserLogin();
            _loginAssignedByTherapist = false;
            RaisePropertyChanged("Model");
            RaisePropertyChanged("PatientLoginPresenter");
        }

        /// <summary>
        /// Writing the same height back through the property raises its imperial notifications. It
        /// does this only for patients that already have an ID.
        /// </summary>
        private void SetPatientHeight()
        {
            if (!String.IsNullOrEmpty(Model?.PatientToManage?.ID))
            {
                PatientBodyHeight = Model.PatientToManage.BodyHeight;
            }
        }

        /// <summary>
        /// As with height, this re-assigns the stored weight so both weight views refresh, again
        /// only for patients with an ID.
        /// </summary>
        private void SetPatientWeight()
        {
            if (!String.IsNullOrEmpty(Model?.PatientToManage?.ID))
            {
                PatientBodyWeightDatabase = Model.PatientToManage.BodyWeight;
            }
        }

        private string GenerateUserLogin()
        {
            // Missing names become empty strings before they are passed to the shared generator.
            var firstName = Model.PatientToManage.FirstName ?? "";
            var lastName = Model.PatientToManage.LastName ?? "";

            return StaticHelpers.GenerateUserLogin(firstName, lastName);
        }

        /// <summary>
        /// Wraps a single password printout for this patient in a PrintOutModel with
        /// ReportType.None and waits on the print view.
        /// </summary>
        private async Task PrintPatientDetails(Patient patient, string assignedTherapist)
        {
            var printOutModels = new List<BasePrintOutModel>();

            var printModel = new PatientPasswordPrintOutModel(therapistService.LoggedInTherapist, patient, assignedTherapist);
            printOutModels.Add(printModel);

            var printOutModel = new PrintOutModel(printOutModels, ReportType.None);
            await navigationService.AwaitableNavigate("Views/PrintOutView.xaml", printOutModel, Key);
        }

        /// <summary>
        /// UpdateModel rewrites the patient, including the ID, before the connection check. A
        /// connection failure therefore returns with those changes already applied, and a later
        /// retry runs the rewrite again.
        /// </summary>
        private bool PrepareToCommit()
        {
            if(!AreFieldsValuesValid())
            {
                return false;
            }

            UpdateModel();
            EnsureProperServer();

            if (!IsServerConnected())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Agreements are checked first, then patient fields, then the therapist, so at most one
        /// message is shown per attempt.
        /// </summary>
        private bool AreFieldsValuesValid()
        {
            if (!ValidateAgreementsAcceptance())
            {
                return false;
            }

            if (!ArePatientFieldsValid())
            {
                return false;
            }
        
            if(!AreTherapistFieldsValid())
            {
                return false;
            } 
            
            return true;
        }

        private void UpdateModel()
        {
            EnsureValidID();
            // A null password is stored as empty, and names are trimmed, with null becoming empty.
            // The language, therapist and server copied here must not be null, which the earlier
            // validation ensures only for the therapist.
            Model.PatientToManage.Password = Model.PatientToManage.Password ?? string.Empty;
            Model.PatientToManage.FirstName = Model.PatientToManage.FirstName != null ? Model.PatientToManage.FirstName.Trim() : string.Empty;
            Model.PatientToManage.LastName = Model.PatientToManage.LastName != null ? Model.PatientToManage.LastName.Trim() : string.Empty;
            Model.PatientToManage.Language = SelectedLanguage.Id;
            Model.AssignedTherapistId = SelectedTherapist.ID;
            Model.AssignedTherapist = SelectedTherapist.FullName;
            Model.SelectedServer = SelectedServer.Type;
        }

        /// <summary>
        /// In Create an Online choice is sent as Dynamic, and Convert always sends Online. Only
        /// Model.SelectedServer changes; SelectedServer keeps the user's choice.
        /// </summary>
        private void EnsureProperServer()
        {
            if (_visualState == VisualStates.Create.ToString())
            {
                if (Model.SelectedServer == ServerTypes.Online)
                {
                    Model.SelectedServer = ServerTypes.Dynamic;
                }
            }

            if (_visualState == VisualStates.Convert.ToString())
            {
                Model.SelectedServer = ServerTypes.Online;
            }
        }

        /// <summary>
        /// Convert needs both servers to be reachable. Otherwise only the server selected on the
        /// page is checked. Any other server type passes without a check.
        /// </summary>
        private bool IsServerConnected()
        {
            if (_visualState == VisualStates.Convert.ToString())
            {
                return CheckOnlineConnection() && CheckOfflineConnection();
            }

            if (SelectedServer.Type== ServerTypes.Online)
            {
                return CheckOnlineConnection();
            }

            if (SelectedServer.Type == ServerTypes.Offline)
            {
                return CheckOfflineConnection();
            }

            return true;
        }
    }
}
