/*
 * Backs a screen for creating or editing a therapist account from the TherapistManagerModel and
 * state name that Initialize receives. Initialize must run before the commands are used, since
 * they read the model it stores. In Create state it also pre-fills a generated password, strips
 * "@" from the login, lists servers from the admin service's online and offline flags, and picks a
 * language. CommitTherapistCommand validates the therapist fields and writes password, language
 * and sometimes an "@"-prefixed ID back onto the shared therapist object.
 * ChangeTherapistPasswordCommand opens the password-change screen, sends any new password through
 * the admin or therapist service, then opens a print-out.
 */
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppAdmin;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared.Utility;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Evvanor.Common;

#pragma warning disable 1591

namespace Evvanor.VR.ViewModel.ViewModels
{
    public class TherapistManagerViewModel : BaseViewModel, IViewModel
    {

        #region Fields

        /// <summary>
        /// The state is kept as a string and compared with VisualStates.Create.ToString(), so only
        /// the exact text "Create" turns on the create branches; any other value, including null,
        /// behaves as edit.
        /// </summary>
        private enum VisualStates { Create, Edit };

        private ObservableCollection<ServerElement> _availableServers;
        private ServerElement _selectedServer;

        /// <summary>
        /// Left null by the parameterless constructor, and GetViewModelInVisualState fills in only
        /// adminService, so code that uses the navigation, therapist or shared service needs the
        /// injecting constructor.
        /// </summary>
        private INavigationService navigationService;
        private IDialogService dialogService;
        private IAdminService adminService;
        private ITherapistService therapistService;
        private ISharedService sharedService;
        private bool _isBusy;
        private string _password = null;
        /// <summary>
        /// Set by Initialize or GetViewModelInVisualState and read by IsConnectedToMatchingServer,
        /// Initialize and CommitTherapistCommand.
        /// </summary>
        private string _visualState = null;
        private string _passwordConfirmation = null;
        private TherapistManagerModel _model;
        private Language _selectedLanguage;
        private ObservableCollection<Language> _availableLanguages;

        #endregion

        #region Constructors

        // desing constructor
        public TherapistManagerViewModel()
        {
            // No commands are created on this path, so the command properties stay null on
            // instances built this way.
            dialogService = InstanceFactory.GetInstance<IDialogService>();

            AvailableServers = new ObservableCollection<ServerElement>();
            AvailableServers.Add(new ServerElement(Common.Server.ServerTypes.WebService));
            AvailableServers.Add(new ServerElement(Common.Server.ServerTypes.WindowsService));

            // LastOrDefault picks the WindowsService entry, the second one added above.
            SelectedServer = AvailableServers.LastOrDefault();
        }

        public TherapistManagerViewModel(
            INavigationService navigationService, IDialogService dialogService, 
            IAdminService adminService, ITherapistService therapistService, ISharedService sharedService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.adminService = adminService;
            this.therapistService = therapistService;
            this.sharedService = sharedService;

            InitializeCommands();
            RegisterMe(this);
        }

        /// <summary>
        /// Builds a design-constructor instance in the given state with the admin service resolved;
        /// in Create state both password fields get the same generated strong password.
        /// </summary>
        public static TherapistManagerViewModel GetViewModelInVisualState(string visualState)
        {
            var vm = new TherapistManagerViewModel();
            vm._visualState = visualState;
            vm.adminService = InstanceFactory.GetInstance<IAdminService>();
            
            if (vm._visualState == VisualStates.Create.ToString())
            {

                vm.Password = vm.PasswordConfirmation = PasswordManager.GenerateStrongPassword();
                vm.RaisePropertyChanged("Password");
                vm.RaisePropertyChanged("PasswordConfirmation");
            }

            return vm;
        }
        #endregion

        #region Properties

        public string Title
        {
            get
            {
                return dialogService.GetText(StringResourcesAccessor.Labels.manageTherapist);
            }
        }

        public string SubTitle
        {
            get
            {
                // Stays empty until both the model and its therapist are set.
                if (Model == null || Model.TherapistToManage == null)
                {
                    return string.Empty;
                }

                return Model.TherapistToManage.FullName;
            }
        }

        public RelayCommand BackCommand { get; set; }

        public RelayCommand ChangeTherapistPasswordCommand { get; set; }

        public RelayCommand CommitTherapistCommand { get; set; }

        public RelayCommand GeneratePasswordCommand { get; set; }
        #endregion

        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; RaisePropertyChanged("IsBusy"); }
        }

        public ObservableCollection<ServerElement> AvailableServers
        {
            get { return _availableServers; }
            set
            {
                _availableServers = value; RaisePropertyChanged("AvailableServers");
            }
        }

        public ServerElement SelectedServer
        {
            get { return _selectedServer; }
            set
            {
                _selectedServer = value;
                RaisePropertyChanged("SelectedServer");
                // IsWindowsServiceSelected is computed from SelectedServer, so its change is
                // announced here too.
                RaisePropertyChanged("IsWindowsServiceSelected");
            }
        }

        public bool IsServerOnline { get { return adminService != null && adminService.IsServerOnline; } }

        public bool IsAdminPanelRunning { get { return adminService != null && adminService.LoggedInAdmin != null; } }

        /// <summary>
        /// Editable only while an admin is logged in and IsConnectedToMatchingServer holds.
        /// </summary>
        public bool IsPasswordChangeReminderEditable { get { return IsAdminPanelRunning && IsConnectedToMatchingServer; } }

        /// <summary>
        /// Returns true whenever there is nothing to compare (no model, no therapist, no admin
        /// service) or in Create state. Otherwise a local-only therapist matches when either
        /// service reports the server offline, and any other therapist matches when either service
        /// reports it online.
        /// </summary>
        public bool IsConnectedToMatchingServer
        {
            get
            {
                if (Model == null)
                {
                    return true;
                }
                if (Model.TherapistToManage == null)
                {
                    return true;
                }
                if (adminService == null)
                {
                    return true;
                }

                if (_visualState == VisualStates.Create.ToString())
                {
                    return true;
                }

                if (Model.TherapistToManage.IsLocalOnly)
                {
                    return (adminService.IsServerOffline || therapistService.IsServerOffline);
                }
                else
                {
                    return (adminService.IsServerOnline || therapistService.IsServerOnline);
                }
            }
        }

        public bool IsWindowsServiceSelected
        {
            get
            {
                return (SelectedServer != null && SelectedServer.Type == Common.Server.ServerTypes.WindowsService);
            }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; RaisePropertyChanged("Password"); }
        }

        public string PasswordConfirmation
        {
            get { return _passwordConfirmation; }
            set { _passwordConfirmation = value; RaisePropertyChanged("PasswordConfirmation"); }
        }


        public TherapistManagerModel Model
        {
            get { return _model; }
            set { _model = value; RaisePropertyChanged("Model"); }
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

        public Language SelectedLanguage
        {
            get { return _selectedLanguage; }
            set
            {
                _selectedLanguage = value;
                RaisePropertyChanged("SelectedLanguage");
            }
        }

        #region Implementation

        /// <summary>
        /// The type test is exact, so a subclass of TherapistManagerModel gets the
        /// EvvanorException; a null param throws from GetType before that test.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            IsBusy = true;
            if (param.GetType() == typeof(TherapistManagerModel))
            {
                Model = param as TherapistManagerModel;
                _visualState = visualStateName;
                navigationService.RequestMenuRefresh();
            }
            else
            {
                // Clears the busy flag before throwing so the view is not left showing busy.
                IsBusy = false;
                throw new EvvanorException("Invalid arguments when initializing therapist manager view model.");
            }
            IsBusy = false;

            if (_visualState == VisualStates.Create.ToString())
            {
                
                Password = PasswordConfirmation = PasswordManager.GenerateStrongPassword();
                RaisePropertyChanged("Password");
                RaisePropertyChanged("PasswordConfirmation");
            }

            // In Create state every "@" is removed from the login, e.g. "@anna" becomes "anna";
            // Commit later adds a single leading "@" to the ID for the Windows service.
            if (_visualState == VisualStates.Create.ToString() && !string.IsNullOrEmpty(Model?.TherapistToManage?.Login))
            {
                Model.TherapistToManage.Login = Model.TherapistToManage.Login.Replace("@", string.Empty);

                RaisePropertyChanged("Model");
            }


            // Servers are listed before languages. initializeLanguages reads the therapist's
            // language, so Model must carry a TherapistToManage by now.
            setupServersList();

            initializeLanguages();

            // These flags depend on Model, _visualState and service state, none of which has a
            // setter that announces them, so they are raised explicitly here.
            RaisePropertyChanged("IsConnectedToMatchingServer");
            RaisePropertyChanged("IsPasswordChangeReminderEditable");

        }



        /// <summary>
        /// WebService is listed when the server is online and WindowsService when it is offline;
        /// the list holds both if both flags are true and nothing if neither is. The selection
        /// prefers WebService when online and otherwise takes the WindowsService entry, which is
        /// null if the list lacks it.
        /// </summary>
        private void setupServersList()
        {
            AvailableServers = new ObservableCollection<ServerElement>();

            if (adminService.IsServerOnline)
            {
                AvailableServers.Add(new ServerElement(Common.Server.ServerTypes.WebService));
            }
            if (adminService.IsServerOffline)
            {
                AvailableServers.Add(new ServerElement(Common.Server.ServerTypes.WindowsService));
            }

            // default selected server should be the server where one is connected at the moment

            if (adminService.IsServerOnline)
            {
                SelectedServer = AvailableServers.FirstOrDefault(e => e.Type == Common.Server.ServerTypes.WebService);
            }
            else
            {
                SelectedServer = AvailableServers.FirstOrDefault(e => e.Type == Common.Server.ServerTypes.WindowsService);
            }
        }

        /// <summary>
        /// Matches the therapist's language id and falls back to the logged-in admin's language
        /// when the therapist has none. The fallback needs LoggedInAdmin set, and FirstOrDefault
        /// leaves SelectedLanguage null when no id matches.
        /// </summary>
        private void initializeLanguages()
        {
            AvailableLanguages = sharedService.GetAvailableLanguages();
            

            if (_model.TherapistToManage.Language != null)
            {
                SelectedLanguage = AvailableLanguages.FirstOrDefault(l => l.Id == _model.TherapistToManage.Language);
            }
            else
            {
                SelectedLanguage = AvailableLanguages.FirstOrDefault(l => l.Id == adminService.LoggedInAdmin.Language);
            }
        }

        private void InitializeCommands()
        {
            // Clears the therapist on the same TherapistManagerModel object passed to Initialize,
            // then leaves.
            BackCommand = new RelayCommand(async () =>
            {
                Model.TherapistToManage = null;
                await navigationService.GoBack(Key);
            });

            // IsBusy stays true while the child screen is open. The child writes the new password
            // onto the same therapist object that User refers to, so the service calls below send
            // that value.
            ChangeTherapistPasswordCommand = new RelayCommand(async () =>
            {
                IsBusy = true;

                try
                {
                    var changeReminderModel = new UserPasswordChangeModel
                    {
                        User = _model.TherapistToManage
                    };

                    await navigationService.AwaitableNavigate(
                        "SharedViews/UserPasswordChangeView.xaml", changeReminderModel, Key);

                    if (changeReminderModel.PasswordChanged)
                    {
                        // The panel type comes from a freshly resolved ISharedService, not the
                        // injected one. The admin panel sends the whole therapist, and the
                        // therapist panel sends ID, AdminID and password. Any other panel type
                        // throws InvalidOperationException, which the EvvanorException handler
                        // below does not catch.
                        switch (InstanceFactory.GetInstance<ISharedService>().PanelType)
                        {
                            case UserType.Admin:
                                await adminService.ChangeTherapistPassword(Model.TherapistToManage);
                                break;

                            case UserType.Therapist:
                                await therapistService.ChangeTherapistPassword(Model.TherapistToManage.ID, Model.TherapistToManage.AdminID, Model.TherapistToManage.Password);
                                break;

                            default:
                                throw new InvalidOperationException();
                        }
                        await printTherapistDetails();
                    }
                }
                catch (EvvanorException)
                {
                    // An EvvanorException from navigation or the services ends the command here
                    // with no message, and the print-out is skipped.
                    IsBusy = false;
                }

                IsBusy = false;
            });

            // Checks run in order and stop at the first failure with a warning: ID not blank, then
            // in Create state password non-empty, matching, strong and ID free of "@", then first
            // and last names not blank.
            CommitTherapistCommand = new RelayCommand(async () =>
            {
                if (string.IsNullOrWhiteSpace(Model.TherapistToManage.ID))
                {
                    await dialogService.ShowMessage(StringResourcesAccessor.Statements.loginCannotBeEmpty, "", DialogButton.OK, DialogImage.Warning);
                    return;
                }

                if (_visualState == VisualStates.Create.ToString())
                {
                    if (Password.Length == 0)
                    {
                        await dialogService.ShowMessage(StringResourcesAccessor.Statements.passwordCannotBeEmpty, "", DialogButton.OK, DialogImage.Warning);
                        return;
                    }

                    if (Password != PasswordConfirmation)
                    {
                        await dialogService.ShowMessage(StringResourcesAccessor.Statements.passwordsDoNotMatch, "", DialogButton.OK, DialogImage.Warning);
                        return;
                    }

                    if (!PasswordManager.IsPasswordStrong(Password))
                    {
                        await dialogService.ShowMessage(StringResourcesAccessor.Statements.passwordWeak, "", useInvalidImage: true);
                        return;
                    }

                    if (Model.TherapistToManage.ID.Contains("@"))
                    {
                        await dialogService.ShowMessage(StringResourcesAccessor.Statements.loginShouldNotContainsAt, "", DialogButton.OK, DialogImage.Warning);
                        return;
                    }

                    // The password is copied only in Create state; in edit, passwords change
                    // through ChangeTherapistPasswordCommand.
                    Model.TherapistToManage.Password = Password;
                }

                if (string.IsNullOrWhiteSpace(Model.TherapistToManage.FirstName))
                {
                    await dialogService.ShowMessage(StringResourcesAccessor.Statements.firstNameCannotBeEmpty, "", DialogButton.OK, DialogImage.Warning);
                    return;
                }

                if (string.IsNullOrWhiteSpace(Model.TherapistToManage.LastName))
                {
                    await dialogService.ShowMessage(StringResourcesAccessor.Statements.lastNameCannotBeEmpty, "", DialogButton.OK, DialogImage.Warning);
                    return;
                }

                // After the names are trimmed, a Create on the Windows service rewrites the ID
                // with exactly one leading "@", e.g. "a@b" becomes "@ab".
                Model.TherapistToManage.FirstName = Model.TherapistToManage.FirstName.Trim();
                Model.TherapistToManage.LastName = Model.TherapistToManage.LastName.Trim();


                //dirty trick to save the login full: @login
                if (_visualState == VisualStates.Create.ToString() && SelectedServer.Type == Common.Server.ServerTypes.WindowsService)
                    Model.TherapistToManage.ID = "@" + Model.TherapistToManage.ID.Replace("@", "");

                // Needs a selected language; initializeLanguages may have left it null.
                Model.TherapistToManage.Language = SelectedLanguage.Id;

                // When the edited therapist is the logged-in one, the dialog language switches at
                // once and the LanguageId user setting is stored; the Initial setting is
                // overwritten only if one already exists.
                if (therapistService.LoggedInTherapist != null && therapistService.LoggedInTherapist.Login == Model.TherapistToManage.Login)
                {
                    dialogService.LanguageId = Model.TherapistToManage.Language;
                    InstanceFactory.GetInstance<ISettingsService>().SetUserSettingByName(Model.TherapistToManage.Login, "LanguageId", Model.TherapistToManage.Language);

                    if (InstanceFactory.GetInstance<ISettingsService>().GetUserSettingByName(Model.TherapistToManage.Login, "Initial", null) != null)
                        InstanceFactory.GetInstance<ISettingsService>().SetUserSettingByName(Model.TherapistToManage.Login, "Initial", Model.TherapistToManage.Initials);
                }
                // No service call saves the therapist here; the command only updates the shared
                // TherapistToManage object and navigates back.
                await navigationService.GoBack(Key);
            });

            // Gives both fields the same value, so a later Commit passes the match check.
            GeneratePasswordCommand = new RelayCommand(() =>
            {
                Password = PasswordConfirmation = PasswordManager.GenerateStrongPassword();
            });
        }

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


        /// <summary>
        /// Uses the superior's institution and name when there is a superior, otherwise the
        /// logged-in admin's. The institution name fills two constructor arguments. The
        /// single-entry list is shown with ReportType.None, and the method awaits that screen.
        /// </summary>
        private async Task printTherapistDetails()
        {
            var details = new List<BasePrintOutModel>();

            UserPasswordPrintOutModel detailsModel;
            if (Model.TherapistToManage.Superior != null)
            {
                detailsModel = new UserPasswordPrintOutModel(Model.TherapistToManage, Model.TherapistToManage.Superior.InstitutionName, Model.TherapistToManage.Superior.InstitutionName, Model.TherapistToManage.Superior.FullName);
            }
            else
            {
                detailsModel = new UserPasswordPrintOutModel(Model.TherapistToManage, adminService.LoggedInAdmin.InstitutionName, adminService.LoggedInAdmin.InstitutionName, adminService.LoggedInAdmin.FullName);
            }

            details.Add(detailsModel);

            var model = new PrintOutModel(details, ReportType.None);
            await navigationService.AwaitableNavigate(
                "Views/PrintOutView.xaml", model, Key);
        }
    }
}
