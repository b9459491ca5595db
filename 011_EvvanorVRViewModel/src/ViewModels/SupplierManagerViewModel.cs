/*
 * Drives a create/edit screen for a supplier account held in SupplierManagerModel. Initialize
 * loads the model and the language list, and in the Create visual state also fills both password
 * fields with a generated strong password. The commands edit Model.SupplierToManage in place:
 * picking a country, changing and printing a password, or validating the fields and applying the
 * chosen language before navigating back. Only the password change talks to the server directly,
 * through supplierService. Every other edit is left on the shared model for whoever opened the
 * screen.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppSupplier;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.Shared.Utility;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace Evvanor.VR.ViewModel.ViewModels
{
    public class SupplierManagerViewModel : BaseViewModel, IViewModel
	{
		#region Commands
		
		public RelayCommand BackCommand { get; set; }
        public RelayCommand ChangeSupplierPasswordCommand { get; set; }
        public RelayCommand CommitSupplierCommand { get; set; }
        public RelayCommand SelectCountryCommand { get; set; }
        public RelayCommand GeneratePasswordCommand { get; set; }

		#endregion

        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITradeService tradeService;
        private ISharedService sharedService;
        private ISupplierService supplierService;
        private string _visualState;

		/// <summary>
		/// Used without services. It only seeds a two-entry language list (pl, en) and selects the
		/// first, so the commands are never created.
		/// </summary>
		public SupplierManagerViewModel()
		{
			// initialize language list
            AvailableLanguages = new ObservableCollection<Language>()
            {
                new Language("pl"),
                new Language("en")
            };

            SelectedLanguage = AvailableLanguages.FirstOrDefault();
		}

		/// <summary>
		/// The commands and Initialize depend on these services, so this is the constructor that
		/// makes the screen usable.
		/// </summary>
		public SupplierManagerViewModel(INavigationService navigationService, IDialogService dialogService, ITradeService tradeService, ISharedService sharedService, ISupplierService supplierService)
        {
            // Services
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.tradeService = tradeService;
            this.sharedService = sharedService;
            this.supplierService = supplierService;

            // Commands
            InitializeCommands();

            // Messenger subscription
            this.RegisterMe<SupplierManagerViewModel>(this);
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; RaisePropertyChanged("IsBusy"); }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set { _password = value; RaisePropertyChanged("Password"); }
        }

        private string _passwordConfirmation;
        public string PasswordConfirmation
        {
            get { return _passwordConfirmation; }
            set { _passwordConfirmation = value; RaisePropertyChanged("PasswordConfirmation"); }
        }

        public string Title
        {
            get { return dialogService.GetText("manageSupplier"); }
        }

        public string SubTitle
        {
            get { return Model == null || Model.SupplierToManage == null ? string.Empty : Model.SupplierToManage.FullName; }
        }

        /// <summary>
        /// True whenever a supplier is logged in. It is false when there is no supplier service.
        /// </summary>
        public bool IsSupplierPanelRunning => supplierService?.LoggedInSupplier != null;

        private SupplierManagerModel _model;

        public SupplierManagerModel Model
        {
            get { return _model; }
            set { _model = value; RaisePropertyChanged("Model"); }
        }

        private ObservableCollection<Language> _availableLanguages;

        public ObservableCollection<Language> AvailableLanguages
        {
            get { return _availableLanguages; }
            set { _availableLanguages = value; RaisePropertyChanged("AvailableLanguages"); }
        }

        private Language _selectedLanguage;

        public Language SelectedLanguage
        {
            get { return _selectedLanguage; }
            set { _selectedLanguage = value; RaisePropertyChanged("SelectedLanguage"); }
        }

        /// <summary>
        /// The exact-type comparison rejects subclasses of SupplierManagerModel as well as other
        /// types. The visual state is stored only on success and is compared later against the
        /// names of VisualStates.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            if (param.GetType() == typeof(SupplierManagerModel))
            {
                _visualState = visualStateName;

                Model = param as SupplierManagerModel;
                InitializeLanguages(Model);
                navigationService.RequestMenuRefresh();
            }
            else
            {
                throw new EvvanorException("Invalid arguments when initializing distributor manager view model.");
            }

            // Pre-fills matching values so a new supplier passes the password checks in
            // CommitSupplierCommand unless the user changes them.
            if (_visualState == VisualStates.Create.ToString())
            {
                Password = PasswordConfirmation = PasswordManager.GenerateStrongPassword();
                RaisePropertyChanged("Password");
                RaisePropertyChanged("PasswordConfirmation");
            }
        }

        /// <summary>
        /// Replaces the default list with the service's languages and selects the one whose Id
        /// matches the supplier's stored language. With no match SelectedLanguage becomes null, and
        /// commit is then refused until the user picks one.
        /// </summary>
        private void InitializeLanguages(SupplierManagerModel model)
        {
            // Get all languages
            AvailableLanguages = sharedService.GetAvailableLanguages();

            SelectedLanguage = AvailableLanguages.FirstOrDefault(l => l.Id == model.SupplierToManage.Language);
        }

        #region Initialization

        private void InitializeCommands()
        {
            // Navigation
            BackCommand = new RelayCommand(async () =>
            {
                // Clears the supplier on the shared model, which the opener can read as a canceled
                // edit.
                Model.SupplierToManage = null;
                await navigationService.GoBack(this.Key);
            });

            // The password-change view is expected to update the supplier's Password. Only after
            // upcm.PasswordChanged is that value sent to the server, and then printed.
            // previousPassword allows the local value to be restored if an EvvanorException occurs
            // before the server call succeeds.
            ChangeSupplierPasswordCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                string previousPassword = null;
                bool passwordStored = false;

                try
                {
                    previousPassword = this._model.SupplierToManage.Password;
                    var upcm = new UserPasswordChangeModel() { User = this._model.SupplierToManage };

                    await navigationService.AwaitableNavigate("SharedViews/UserPasswordChangeView.xaml", upcm, this.Key);

                    if (upcm.PasswordChanged)
                    {
                        // update distributor's password on the server
                        await supplierService.ChangeSupplierPassword(Model.SupplierToManage.ID, Model.SupplierToManage.Password);
                        passwordStored = true;

                        await printSupplierDetails();
                    }
                }
                catch (EvvanorException)
                {
                    // Once passwordStored is true the server already has the new password, so a
                    // failure during printing keeps it locally too.
                    if (!passwordStored && Model?.SupplierToManage != null)
                    {
                        Model.SupplierToManage.Password = previousPassword;
                    }

                    IsBusy = false;
                }

                IsBusy = false;
            });

            // Select country
            SelectCountryCommand = new RelayCommand(async () =>
            {
                // The current country is passed as a one-item preselection. The final false
                // argument is passed as-is to the selector model.
                CountriesSelectorModel csm = new CountriesSelectorModel(new System.Collections.Generic.List<string>() { Model.SupplierToManage.Country }, null, null, false);

                await navigationService.AwaitableNavigate("Views/CountriesSelectorView.xaml", csm, this.Key);

                // Only the first selected country is kept, even if the selector returns several.
                if (csm.CanceledEdit == false)
                {
                    Model.SupplierToManage.Country = csm.SelectedCountries.First();
                }
            });

            // Commit changes
            CommitSupplierCommand = new RelayCommand(async () =>
            {
                #region Validate user properties

                // Checks run in a fixed order and stop at the first failure. Only that one warning
                // is shown, and nothing on the model changes before the language is applied.
                if (string.IsNullOrEmpty(Model.SupplierToManage.ID))
                {
                    await dialogService.ShowMessage("loginCannotBeEmpty", "", DialogButton.OK, DialogImage.Warning);
                    return;
                }

                if (string.IsNullOrEmpty(Model.SupplierToManage.FirstName))
                {
                    await dialogService.ShowMessage("firstNameCannotBeEmpty", "", DialogButton.OK, DialogImage.Warning);
                    return;
                }

                if (string.IsNullOrEmpty(Model.SupplierToManage.LastName))
                {
                    await dialogService.ShowMessage("lastNameCannotBeEmpty", "", DialogButton.OK, DialogImage.Warning);
                    return;
                }

                if (string.IsNullOrEmpty(Model.SupplierToManage.InstitutionName))
                {
                    await dialogService.ShowMessage("institutionNameCannotBeEmpty", "", DialogButton.OK, DialogImage.Warning);
                    return;
                }

                if (string.IsNullOrEmpty(Model.SupplierToManage.Country))
                {
                    await dialogService.ShowMessage("countryCannotBeEmpty", "", DialogButton.OK, DialogImage.Warning);
                    return;
                }

                if (SelectedLanguage == null)
                {
                    await dialogService.ShowMessage("languageCannotBeEmpty", "", DialogButton.OK, DialogImage.Warning);
                    return;
                }

                // Copied only after every field has passed, so a rejected commit leaves the
                // supplier's language untouched.
                Model.SupplierToManage.Language = SelectedLanguage.Id;

                // Password rules apply only when creating. In Edit the password is changed solely
                // through ChangeSupplierPasswordCommand.
                if (_visualState == VisualStates.Create.ToString())
                {
                    if (Password.Length == 0)
                    {
                        await dialogService.ShowMessage("passwordCannotBeEmpty", "", DialogButton.OK, DialogImage.Warning);
                        return;
                    }

                    //Check if passwords match
                    if (Password != PasswordConfirmation)
                    {
                        await dialogService.ShowMessage("passwordsDoNotMatch", "", DialogButton.OK, DialogImage.Warning);
                        return;
                    }
                    
                    // Check if password is strong enough
                    if (!PasswordManager.IsPasswordStrong(Password))
                    {
                        await dialogService.ShowMessage("passwordWeak", "therapist", true);
                        return;
                    }

                    //Save password
                    Model.SupplierToManage.Password = Password;
                }

                // When the edited supplier is the one logged in, the dialog service switches to
                // the new language at once. The comparison is by Login.
                if(supplierService.LoggedInSupplier != null && supplierService.LoggedInSupplier.Login == Model.SupplierToManage.Login)
                {
                    dialogService.LanguageId= Model.SupplierToManage.Language;
                }

                #endregion

                // Nothing is sent to the server here. The validated changes stay on
                // Model.SupplierToManage for the opening screen to handle.
                await navigationService.GoBack(this.Key);
            });

            //GeneratePasswordCommand
            GeneratePasswordCommand = new RelayCommand(() =>
            {
                // Both fields get the same value, so the match check in commit passes.
                Password = PasswordConfirmation = PasswordManager.GenerateStrongPassword();
			});
        }

        #endregion Initialization

        #region Functionality

        /// <summary>
        /// Builds a single password print-out page for the current supplier and waits until the
        /// print view returns.
        /// </summary>
        private async Task printSupplierDetails()
        {
            var passwordPage = new UserPasswordPrintOutModel(Model.SupplierToManage, Model.SupplierToManage.InstitutionName, "Evvanor Processing", "");

            var data = new System.Collections.Generic.List<BasePrintOutModel> { passwordPage };

            var pom = new PrintOutModel(data, ReportType.None);

            await navigationService.AwaitableNavigate("Views/PrintOutView.xaml", pom, this.Key);
        }
        #endregion

        /// <summary>
        /// Compared by name with the visualStateName string given to Initialize. A value matching
        /// neither name behaves like Edit.
        /// </summary>
        private enum VisualStates
        {
            Create,
            Edit
        }

		#region IViewModel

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
		#endregion
	}

    public class SupplierManagerModel
    {
        public Supplier SupplierToManage { get; set; }
    }
}
