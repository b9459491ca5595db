/*
 * Drives the screen that creates or edits an administrator account held in an AdminManagerModel.
 * Initialize takes that model and a visual-state name: the name "Create" generates fresh admin and
 * therapist passwords, and any other name, null included, takes the editing path. Bound properties
 * raise change notifications. Commands check the input, open the country, password-change and
 * print views through the navigation service, and leave with GoBack. Edits are written into the
 * shared AdminToManage object rather than sent to a service. The one exception is the password
 * change, which calls the admin service directly.
 */
using GalaSoft.MvvmLight.Command;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppAdmin;
using Evvanor.VR.Contracts.AppDistributor;
using Evvanor.Common.Services;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.Shared.Utility;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Evvanor.Common;
using Evvanor.VR.Shared;

namespace Evvanor.VR.ViewModel.ViewModels
{
    /// <summary>
    /// Represents a ViewModel used to mint new administrators
    /// </summary>
    public class AdminManagerViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// The state is kept as a string, and _visualState is compared with these names through
        /// ToString. For example, Create.ToString() gives "Create".
        /// </summary>
        private enum VisualStates { Create, Edit }
        /// <summary>
        /// Holds information about current visual state
        /// </summary>
        private string _visualState;

        /// <summary>
        /// Only the constructor that takes services sets all of these. The parameterless
        /// constructor sets only dialogService.
        /// </summary>
        private INavigationService navigationService;
        private IDialogService dialogService;
        private IDistributorService distributorService;
        private ITradeService tradeService;
        private ISharedService sharedService;
        private IAdminService adminService;

        /// <summary>
        /// Sets only the dialog service. No commands are created, and the other services stay null
        /// unless assigned afterwards, as GetViewModelInVisualState does for the admin service.
        /// </summary>
        public AdminManagerViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
        }

        public AdminManagerViewModel(INavigationService navigationService, IDialogService dialogService, IDistributorService distributorService, ITradeService tradeService, ISharedService sharedService, IAdminService adminService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.distributorService = distributorService;
            this.tradeService = tradeService;
            this.sharedService = sharedService;
            this.adminService = adminService;

            // Commands are created only on this path, before registration, so bindings find them
            // ready.
            InitializeCommands();
            RegisterMe<AdminManagerViewModel>(this);
        }

        /// <summary>
        /// Builds an instance from the parameterless constructor plus the admin service, without
        /// running Initialize or creating commands. For "Create" Password is pre-filled, and for
        /// any other state it stays null.
        /// </summary>
        public static AdminManagerViewModel GetViewModelInVisualState(string visualState)
        {
            var result = new AdminManagerViewModel();
            result._visualState = visualState;
            result.adminService = InstanceFactory.GetInstance<IAdminService>();

            if (result._visualState == VisualStates.Create.ToString())
            {
                result.Password = PasswordManager.GenerateStrongPassword();
                result.RaisePropertyChanged(nameof(Password));
            }
            return result;
        }

        #region UI Stuff
        public string Title
        {
            get
            {
                // The title is looked up by localization key on every read, so it follows the
                // current language.
                return dialogService.GetText("manageAdmin");
            }
        }

        public string SubTitle
        {
            get
            {
                // The subtitle is empty until a model carrying an admin is set, and again after
                // BackCommand clears AdminToManage.
                if (Model == null || Model.AdminToManage == null)
                {
                    return string.Empty;
                }
                return Model.AdminToManage.FullName;
            }
        }


        public bool IsServerOnline
        {
            get
            {
                // Both construction paths that reach this getter through the factory or the
                // service constructor assign adminService.
                return adminService.IsServerOnline;
            }
        }
        #endregion

        #region Props
        #region Commands Props
        //Commands defined for this ViewModel
        public RelayCommand BackCommand { get; set; }
        public RelayCommand ChangeAdminPasswordCommand { get; set; }
        public RelayCommand CommitAdminCommand { get; set; }
        public RelayCommand SelectCountryCommand { get; set; }
        public RelayCommand GeneratePasswordCommand { get; set; }
        public RelayCommand GenerateTherapistPasswordCommand { get; set; }
        public RelayCommand OnLoginUpdatedCommand { get; set; }
        #endregion Commands Props
        #region UI Elements Bindings Props
        /// <summary>
        /// Determines whether some busy operation is currently in progress
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Determines whether some busy operation is currently in progress
        /// </summary>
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

        private bool _isCountrySelectionEnabled;
        /// <summary>
        /// True only while the admin has no country. A Country of "PL" disables selection, and null
        /// or "" enables it. The value is set once in Initialize.
        /// </summary>
        public bool IsCountrySelectionEnabled
        {
            get
            {
                return _isCountrySelectionEnabled;
            }
            set
            {
                _isCountrySelectionEnabled = value;
                RaisePropertyChanged(nameof(IsCountrySelectionEnabled));
            }
        }

        private string _password;
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        public bool IsAdminPanelRunning
        {
            get
            {
                // The null-conditional read gives false when no admin service is set, and also
                // when no admin is logged in.
                return adminService?.LoggedInAdmin != null;
            }
        }

        private AdminManagerModel _model;
        public AdminManagerModel Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
                RaisePropertyChanged(nameof(Model));
            }
        }

        private ObservableCollection<Language> _availableLanguages;
        public ObservableCollection<Language> AvailableLanguages
        {
            get
            {
                return _availableLanguages;
            }
            set
            {
                _availableLanguages = value;
                RaisePropertyChanged(nameof(AvailableLanguages));
            }
        }

        private Language _selectedLanguage;
        public Language SelectedLanguage
        {
            get
            {
                return _selectedLanguage;
            }
            set
            {
                _selectedLanguage = value;
                RaisePropertyChanged(nameof(SelectedLanguage));
            }
        }
        #endregion UI Elements Bindings Props
        #endregion Props

        #region Methods
        #region Main methods

        /// <summary>
        /// Initializes the ViewModel with specified parameters
        /// </summary>
        /// <param name="param">Params</param>
        public void Initialize(object param, string visualStateName = null)
        {
            // The check matches the exact type, so a subclass of AdminManagerModel is rejected. A
            // null param throws NullReferenceException from GetType before the EvvanorException
            // branch is reached.
            if (param.GetType() == typeof(AdminManagerModel))
            {
                Model = param as AdminManagerModel;
                _visualState = visualStateName;
                // Model must be assigned first, and AdminToManage must be non-null, because
                // language selection reads the admin's Language.
                InitializeLanguages(Model);
                navigationService.RequestMenuRefresh();
                IsCountrySelectionEnabled = string.IsNullOrEmpty(Model?.AdminToManage?.Country);
            }
            else
                throw new EvvanorException(@"Invalid arguments when initializing admin manager view model.");

            // Example: visualStateName "Create" generates both passwords, while "Edit" or null
            // leaves the existing ones untouched.
            if (_visualState == VisualStates.Create.ToString())
            {
                Password = PasswordManager.GenerateStrongPassword();
                // The therapist password lives on Model, so raising a change for Model refreshes
                // bindings that read it.
                Model.TherapistPassword = PasswordManager.GenerateStrongPassword();
                RaisePropertyChanged(nameof(Password));
                RaisePropertyChanged(nameof(Model));
            }
        }

        /// <summary>
        /// Initializes all commands for this ViewModel
        /// </summary>
        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                // Clearing the admin makes SubTitle empty and leaves the shared model without an
                // admin once the screen is left.
                Model.AdminToManage = null;
                await navigationService.GoBack(Key);
            });

            ChangeAdminPasswordCommand = new RelayCommand(async () =>
            {
                // IsBusy is reset on normal completion and on EvvanorException. Other exception
                // types are not caught here.
                IsBusy = true;
                try
                {
                    UserPasswordChangeModel upcm = new UserPasswordChangeModel() { User = _model.AdminToManage };
                    // The call waits until the change view returns. upcm.User is the same object
                    // as AdminToManage, so the new password is read back from it below.
                    await navigationService.AwaitableNavigate(@"SharedViews/UserPasswordChangeView.xaml", upcm, Key);
                    if (upcm.PasswordChanged)
                    {
                        // The server change runs first and printing second. An EvvanorException
                        // from the service skips the printout.
                        await adminService.ChangeAdminPassword(Model.AdminToManage.ID, Model.AdminToManage.Password);
                        await printAdminDetails();
                    }
                }
                catch (EvvanorException)
                {
                    IsBusy = false;
                }
                IsBusy = false;
            });

            SelectCountryCommand = new RelayCommand(async () =>
            {
                // This guard mirrors IsCountrySelectionEnabled, so an admin who already has a
                // country cannot be changed through this command.
                if (!IsCountrySelectionEnabled)
                {
                    return;
                }

                // The current country is offered as the preselection, and only the first selected
                // country is kept when the edit is not cancelled.
                CountriesSelectorModel csm = new CountriesSelectorModel(new List<string>() { Model.AdminToManage.Country });
                await navigationService.AwaitableNavigate(@"Views/CountriesSelectorView.xaml", csm, Key);
                if (!csm.CanceledEdit)
                {
                    Model.AdminToManage.Country = csm.SelectedCountries.First();
                }
            });

            CommitAdminCommand = new RelayCommand(async () =>
            {
                // Password checks run only in Create, in this order: admin password empty,
                // therapist password empty, admin strength, therapist strength. The first failure
                // shows its message and stops.
                if (_visualState == VisualStates.Create.ToString())
                {
                    if (Password.Length == 0)
                    {
                        await dialogService.ShowMessage("passwordCannotBeEmpty", "", DialogButton.OK, DialogImage.Warning);
                        return;
                    }
                    if (string.IsNullOrEmpty(Model.TherapistPassword))
                    {
                        await dialogService.ShowMessage("therapistPasswordCannotBeEmpty", "", DialogButton.OK, DialogImage.Warning);
                        return;
                    }

                    if (!PasswordManager.IsPasswordStrong(Password))
                    {
                        await dialogService.ShowMessage("passwordWeak", "admin", true);
                        return;
                    }

                    if (!PasswordManager.IsPasswordStrong(Model.TherapistPassword))
                    {
                        await dialogService.ShowMessage("passwordWeak", "therapist", true);
                        return;
                    }

                    // The password is copied before the remaining field checks. A later failed
                    // check therefore leaves it already set on the model.
                    Model.AdminToManage.Password = Password;
                }

                // These required-field checks apply in both states, and each failure returns
                // before anything else is written.
                if (string.IsNullOrEmpty(Model.AdminToManage.ID))
                {
                    await dialogService.ShowMessage("loginCannotBeEmpty", "", DialogButton.OK, DialogImage.Warning);
                    return;
                }

                if (string.IsNullOrEmpty(Model.AdminToManage.InstitutionName))
                {
                    await dialogService.ShowMessage("institutionNameCannotBeEmpty", "", DialogButton.OK, DialogImage.Warning);
                    return;
                }

                if (string.IsNullOrEmpty(Model.AdminToManage.Country))
                {
                    await dialogService.ShowMessage("countryCannotBeEmpty", "", DialogButton.OK, DialogImage.Warning);
                    return;
                }
                if (SelectedLanguage == null)
                {
                    await dialogService.ShowMessage("languageCannotBeEmpty", "", DialogButton.OK, DialogImage.Warning);
                    return;
                }

                // The chosen language is stored as its Id on the admin.
                Model.AdminToManage.Language = SelectedLanguage.Id;

                // Accounts are matched by Login. Editing one's own account switches the UI
                // language at once.
                if (adminService.LoggedInAdmin != null && adminService.LoggedInAdmin.Login == Model.AdminToManage.Login)
                {
                    // Change the language of current admin
                    dialogService.LanguageId = Model.AdminToManage.Language;
                }

                // Nothing is saved through a service here. The caller sees the edits through the
                // shared Model instance.
                await navigationService.GoBack(Key);
            });

            GeneratePasswordCommand = new RelayCommand(() =>
            {
                // The Password setter raises its own change notification.
                Password = PasswordManager.GenerateStrongPassword();
            });

            GenerateTherapistPasswordCommand = new RelayCommand(() =>
            {
                // TherapistPassword is a member of Model, so a change is raised for the whole
                // Model to make bindings re-read it.
                Model.TherapistPassword = PasswordManager.GenerateStrongPassword();
                RaisePropertyChanged(nameof(Model));
            });

            OnLoginUpdatedCommand = new RelayCommand(() =>
            {
                // Re-raises Model so bindings under it re-read values that depend on the edited
                // login.
                RaisePropertyChanged(nameof(Model));
            });
        }

        private void InitializeLanguages(AdminManagerModel model)
        {
            AvailableLanguages = sharedService.GetAvailableLanguages();
            // The admin's own language is used when set. Otherwise the logged-in distributor's
            // language is used, which requires a distributor to be logged in. When no Id matches,
            // SelectedLanguage is null and commit is blocked.
            if (model.AdminToManage.Language != null)
            {
                SelectedLanguage = AvailableLanguages.FirstOrDefault(l => l.Id == model.AdminToManage.Language);
            }
            else
            {
                SelectedLanguage = AvailableLanguages.FirstOrDefault(l => l.Id == distributorService.LoggedInDistributor.Language);
            }

        }

        /// <summary>
        /// Prints out details about admin account to the PDF
        /// </summary>
        /// <returns></returns>
        private async Task printAdminDetails()
        {
            List<BasePrintOutModel> toPrint = new List<BasePrintOutModel>();

            // Builds a single password printout, passing the institution name for both institution
            // arguments followed by the admin's full name.
            UserPasswordPrintOutModel upom = new UserPasswordPrintOutModel(
                Model.AdminToManage,
                Model.AdminToManage.InstitutionName,
                Model.AdminToManage.InstitutionName,
                Model.AdminToManage.FullName
            );
            toPrint.Add(upom);

            // The call waits until the print view returns, so ChangeAdminPasswordCommand keeps
            // IsBusy set while printing.
            PrintOutModel pom = new PrintOutModel(toPrint);

            //Navigate to print out view
            await navigationService.AwaitableNavigate(@"Views/PrintOutView.xaml", pom, Key);
        }
        #endregion Main methods
        #region IViewModel Implementation of Back-End methods

        /// <summary>
        /// These explicit interface members forward to the BaseViewModel implementations.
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
            get
            {
                return base.Key;
            }
        }

        #endregion IViewModel Implementation of Back-End methods
        #endregion Methods
    }
}
