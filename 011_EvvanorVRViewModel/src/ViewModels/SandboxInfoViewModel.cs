/*
 * Shown before sandbox mode starts: the user picks a UI language, accepts the terms and supplies
 * an admin login. Initialize takes the caller's SandboxInfoModel and selects a language. Selecting
 * a language sets the dialog service's global LanguageId and asks navigation to refresh the page
 * and the menu. ProceedCommand requires the agreement. If no admin login is set, it opens
 * ActivateSandboxModeView with a fresh model and copies back a non-blank login. It leaves only
 * when a login is present, and the login is written into the caller's model in place.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Evvanor.VR.ViewModel.ViewModels
{
    public class SandboxInfoViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ISharedService sharedService;
        private ITherapistService therapistService;

        private bool _isBusy;
        private Language _selectedLanguage;
        private ObservableCollection<Language> _availableLanguages;
        private bool _isAgreementChecked;
        private SandboxInfoModel _model;

        /// <summary>
        /// Design-time constructor: it sets only dialogService and a single English language, and
        /// creates no commands.
        /// </summary>
        public SandboxInfoViewModel()
        {
            dialogService = Common.InstanceFactory.GetInstance<IDialogService>();

            _availableLanguages = new ObservableCollection<Language> { new Language("en") };
            // Writing the field directly skips the SelectedLanguage setter, which would call
            // navigationService; that service is null here.
            _selectedLanguage = _availableLanguages.First();
        }

        public SandboxInfoViewModel(INavigationService navigationService,
            IDialogService dialogService, ISharedService sharedService,
            ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.sharedService = sharedService;
            this.therapistService = therapistService;

            InitializeCommands();

            RegisterMe(this);
        }

        #region Properties

        /// <summary>
        /// View Main Title
        /// </summary>
        public string Title
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// View Sub Title
        /// </summary>
        public string SubTitle
        {
            get
            {
                return string.Empty;
            }
        }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand ChangeLoginCommand { get; set; }
        public RelayCommand ProceedCommand { get; set; }

        public SandboxInfoModel Model
        {
            get
            {
                return _model;
            }

            set
            {
                _model = value;
                OnModelUpdate();
            }
        }

        /// <summary>
        /// False when Model is null. A whitespace-only login counts as specified here, although
        /// ChangeAdminLogin accepts only non-blank logins.
        /// </summary>
        public bool IsAdminLoginSpecified { get { return !string.IsNullOrEmpty(Model?.AdminLogin); } }
        public string AdminLogin { get { return Model?.AdminLogin; } }
        public bool IsBusy { get { return _isBusy; } set { _isBusy = value; RaisePropertyChanged("IsBusy"); } }

        public ObservableCollection<Language> AvailableLanguages { get { return _availableLanguages; } set { _availableLanguages = value; RaisePropertyChanged("AvailableLanguages"); } }
        /// <summary>
        /// A null value is stored and notified without changing LanguageId or requesting refreshes.
        /// </summary>
        public Language SelectedLanguage { get { return _selectedLanguage; } set { _selectedLanguage = value; if (value != null) { dialogService.LanguageId = value.Id; navigationService.RequestPageRefresh(); navigationService.RequestMenuRefresh(); } RaisePropertyChanged("SelectedLanguage"); } }

        public bool IsAgreementChecked { get { return _isAgreementChecked; } set { _isAgreementChecked = value; RaisePropertyChanged("IsAgreementChecked"); } }

        #endregion

        #region Private functions

        /// <summary>
        /// Uses `as`, so a param of another type gives a null Model instead of an exception.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            Model = param as SandboxInfoModel;

            InitializeLanguages();
        }

        /// <summary>
        /// Picks the dialog service's current language if it is available, otherwise "en",
        /// otherwise null. For example, with LanguageId "de" and only "en" and "fr" available, "en"
        /// is selected.
        /// </summary>
        private void InitializeLanguages()
        {
            AvailableLanguages = sharedService.GetAvailableLanguages();

            var defaultLanguage = AvailableLanguages.FirstOrDefault(l => l.Id == dialogService.LanguageId);
            if (defaultLanguage == null)
            {
                defaultLanguage = AvailableLanguages.FirstOrDefault(l => l.Id == "en");
            }
            SelectedLanguage = defaultLanguage;
        }

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });

            ChangeLoginCommand = new RelayCommand(async () =>
            {
                await ChangeAdminLogin();
            });

            ProceedCommand = new RelayCommand(async () =>
            {
                if (!IsAgreementChecked)
                {
                    await dialogService.ShowMessage("TOUandPPMustBeAccepted");
                    return;
                }

                // The check is repeated after the login screen returns because the user may have
                // backed out. In that case the view stays open.
                if (!IsAdminLoginSpecified)
                {
                    await ChangeAdminLogin();
                }

                if (IsAdminLoginSpecified)
                {
                    await navigationService.GoBack(Key);
                }
            });
        }

        /// <summary>
        /// A fresh model goes to the login screen, and its AdminLogin is read after the awaited
        /// navigation returns. That screen clears the login on Back and keeps it on a successful
        /// Finish. A blank result leaves the existing login untouched.
        /// </summary>
        private async Task ChangeAdminLogin()
        {
                var model = new ActivateSandboxModeModel();

                await navigationService.AwaitableNavigate("SharedViews/ActivateSandboxModeView.xaml", model, Key);

                if (!string.IsNullOrWhiteSpace(model.AdminLogin))
                {
                    Model.AdminLogin = model.AdminLogin;
                    // AdminLogin is changed inside the existing Model without using its setter, so
                    // the dependent notifications are raised here.
                    OnModelUpdate();
                }
        }

        /// <summary>
        /// Raises change notifications for every property derived from Model.
        /// </summary>
        private void OnModelUpdate()
        {
            RaisePropertyChanged("Model");
            RaisePropertyChanged("IsAdminLoginSpecified");
            RaisePropertyChanged("AdminLogin");
        }

        #endregion
    }
}
