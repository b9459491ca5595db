/*
 * Drives the screen that creates or edits a distributor account held in a DistributorManagerModel.
 * Initialize takes that model and a visual-state name, and "Create" pre-generates a password.
 * Commands check the input, pick a country, change and print the password through the navigation
 * service, and write results into the shared DistributorToManage object before going back. The
 * password change is the one step sent to the distributor service. It restores the old password on
 * failure until the server has accepted the new one.
 */
using GalaSoft.MvvmLight.Command;
using Evvanor.VR.Contracts;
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

namespace Evvanor.VR.ViewModel.ViewModels
{
    /// <summary>
    /// Represents a ViewModel used to mint new distributors
    /// </summary>
    public class DistributorManagerViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITradeService tradeService;
        private ISharedService sharedService;
        private IDistributorService distributorService;

        public DistributorManagerViewModel()
        {
            // Uses a fixed two-item language list and selects its first entry. No services or
            // commands are set on this path.
            AvailableLanguages = new ObservableCollection<Language>() { new Language("pl"), new Language("en") };
            SelectedLanguage = AvailableLanguages.FirstOrDefault();
        }

        public DistributorManagerViewModel(INavigationService navigationService, IDialogService dialogService, ITradeService tradeService, ISharedService sharedService, IDistributorService distributorService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.tradeService = tradeService;
            this.sharedService = sharedService;
            this.distributorService = distributorService;
            // Commands are created only here, before registration.
            InitializeCommands();
            RegisterMe<DistributorManagerViewModel>(this);
        }

        #region UI stuff
        public string Title
        {
            get
            {
                // The title is looked up by localization key on every read.
                return dialogService.GetText("manageDistributor");
            }
        }

        public string SubTitle
        {
            get
            {
                // The subtitle is empty until a model with a distributor is set, and again after
                // BackCommand clears it.
                if (Model == null || Model.DistributorToManage == null)
                {
                    return string.Empty;
                }
                return Model.DistributorToManage.FullName;
            }
        }

        //UI stuff
        #endregion
        #region Commands
        //Commands defined for this ViewModel
        public RelayCommand BackCommand { get; set; }
        public RelayCommand ChangeDistributorPasswordCommand { get; set; }
        public RelayCommand CommitDistributorCommand { get; set; }
        public RelayCommand SelectCountryCommand { get; set; }
        public RelayCommand GeneratePasswordCommand { get; set; }
        //Commands defined for this ViewModel
        #endregion
        #region UI Elements Bindings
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
                RaisePropertyChanged("IsBusy");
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
                RaisePropertyChanged("Password");
            }
        }

        public bool IsDistributorPanelRunning
        {
            get
            {
                // Gives false when no service is set, and also when no distributor is logged in.
                return distributorService?.LoggedInDistributor != null;
            }
        }

        private DistributorManagerModel _model;
        public DistributorManagerModel Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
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
                RaisePropertyChanged("AvailableLanguages");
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
                RaisePropertyChanged("SelectedLanguage");
            }
        }
        //UI Elements Bindings
        #endregion
        #region Main Methods

        enum VisualStates { Create, Edit }
        /// <summary>
        /// Holds information about current visual state
        /// </summary>
        private string _visualState;

        /// <summary>
        /// Initializes the ViewModel with specified parameters
        /// </summary>
        /// <param name="param">Params</param>
        public void Initialize(object param, string visualStateName = null)
        {
            // The check matches the exact type, so subclasses are rejected. A null param throws
            // NullReferenceException from GetType.
            if (param.GetType() == typeof(DistributorManagerModel))
            {
                _visualState = visualStateName;
                var currentModel = param as DistributorManagerModel;
                Model = currentModel;
                InitializeLanguages(Model);
                navigationService.RequestMenuRefresh();
            }
            else
                throw new EvvanorException(@"Invalid arguments when initializing distributor manager view model.");

            // Only "Create" pre-fills Password. Any other name, null included, leaves it unset.
            if (_visualState == VisualStates.Create.ToString())
            {
                Password = PasswordManager.GenerateStrongPassword();
                RaisePropertyChanged("Password");
            }
        }

        private void InitializeLanguages(DistributorManagerModel model)
        {
            AvailableLanguages = sharedService.GetAvailableLanguages();
            // There is no fallback language. A missing or unmatched Language leaves
            // SelectedLanguage null, which blocks commit.
            SelectedLanguage = AvailableLanguages.FirstOrDefault(l => l.Id == model.DistributorToManage.Language);
        }

        /// <summary>
        /// Initializes all commands for this ViewModel
        /// </summary>
        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async() =>
            {
                // Clearing the distributor empties SubTitle and leaves the shared model without a
                // distributor.
                Model.DistributorToManage = null;
                await navigationService.GoBack(Key);
            });

            ChangeDistributorPasswordCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                // The old password is kept because the change view writes the new one into the
                // same Distributor object shared through upcm.User.
                string previousPassword = _model.DistributorToManage.Password;
                bool passwordStored = false;
                try
                {
                    UserPasswordChangeModel upcm = new UserPasswordChangeModel() { User = _model.DistributorToManage };
                    await navigationService.AwaitableNavigate(@"SharedViews/UserPasswordChangeView.xaml", upcm, Key);
                    if (upcm.PasswordChanged)
                    {
                        await distributorService.ChangeDistributorPassword(Model.DistributorToManage.ID, Model.DistributorToManage.Password);
                        // Set only after the server accepts the change. Example: if the service
                        // throws, the old password is restored, but if printing throws afterwards
                        // the new one is kept.
                        passwordStored = true;
                        await printDistributorDetails();
                    }
                }
                catch (EvvanorException)
                {
                    // Only EvvanorException is handled. Other exception types pass through without
                    // restoring the password or clearing IsBusy.
                    if (!passwordStored)
                        Model.DistributorToManage.Password = previousPassword;
                    IsBusy = false;
                }
                IsBusy = false;
            });

            SelectCountryCommand = new RelayCommand(async () =>
            {
                // There is no enable guard here, so the country can be changed in both states.
                CountriesSelectorModel csm = new CountriesSelectorModel(new List<string>() { Model.DistributorToManage.Country });
                await navigationService.AwaitableNavigate(@"Views/CountriesSelectorView.xaml", csm, Key);
                if (!csm.CanceledEdit)
                {
                    Model.DistributorToManage.Country = csm.SelectedCountries.First();
                }
            });

            CommitDistributorCommand = new RelayCommand(async () =>
            {
                // Required fields are checked in order (login, institution, country, language),
                // and the first failure shows its message and returns.
                if (string.IsNullOrEmpty(Model.DistributorToManage.ID))
                {
                    await dialogService.ShowMessage("loginCannotBeEmpty", "", DialogButton.OK, DialogImage.Warning);
                    return;
                }

                if (string.IsNullOrEmpty(Model.DistributorToManage.InstitutionName))
                {
                    await dialogService.ShowMessage("institutionNameCannotBeEmpty", "", DialogButton.OK, DialogImage.Warning);
                    return;
                }

                if (string.IsNullOrEmpty(Model.DistributorToManage.Country))
                {
                    await dialogService.ShowMessage("countryCannotBeEmpty", "", DialogButton.OK, DialogImage.Warning);
                    return;
                }
                if (SelectedLanguage == null)
                {
                    await dialogService.ShowMessage("languageCannotBeEmpty", "", DialogButton.OK, DialogImage.Warning);
                    return;
                }

                // The language is written before the password checks, so a rejected password still
                // leaves the new language on the model.
                Model.DistributorToManage.Language = SelectedLanguage.Id;

                // In Create the password must be non-empty and strong before it is copied onto the
                // distributor.
                if (_visualState == VisualStates.Create.ToString())
                {
                    if (Password.Length == 0)
                    {
                        await dialogService.ShowMessage("passwordCannotBeEmpty", "", DialogButton.OK, DialogImage.Warning);
                        return;
                    }
                    if (!PasswordManager.IsPasswordStrong(Password))
                    {
                        await dialogService.ShowMessage("passwordWeak", "", true);
                        return;
                    }
                    Model.DistributorToManage.Password = Password;
                }

                // Accounts are matched by Login. Editing one's own account switches the UI
                // language immediately.
                if (distributorService.LoggedInDistributor != null && distributorService.LoggedInDistributor.Login == Model.DistributorToManage.Login)
                {
                    // Change the language of current distributor
                    dialogService.LanguageId = Model.DistributorToManage.Language;
                }

                // No service save happens here. The caller reads the edits from the shared Model.
                await navigationService.GoBack(Key);
            });

            GeneratePasswordCommand = new RelayCommand(() =>
            {
                Password = PasswordManager.GenerateStrongPassword();
            });
        }

        /// <summary>
        /// Prints out details about distributor account to the PDF
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task printDistributorDetails()
        {
            List<BasePrintOutModel> toPrint = new List<BasePrintOutModel>();

            // Passes a fixed literal and an empty string where the admin printout passes the
            // institution and full names.
            UserPasswordPrintOutModel upom = new UserPasswordPrintOutModel(Model.DistributorToManage, Model.DistributorToManage.InstitutionName, @"Evvanor Processing", @"");
            toPrint.Add(upom);

            PrintOutModel pom = new PrintOutModel(toPrint);

            //Navigate to print out view
            await navigationService.AwaitableNavigate(@"Views/PrintOutView.xaml", pom, Key);
        }
        //Main Methods
        #endregion
        #region IViewModel Implementation of Back-End methods

        void IViewModel.OnNavigatedBack()
        {
            // These explicit interface members forward to the BaseViewModel implementations.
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
        #endregion
    }
}
