/*
 * Collects an admin login and an encrypted password, then checks them against the sandbox
 * therapist service. Initialize receives an ActivateSandboxModeModel from the caller, and Login
 * reads and writes that object's AdminLogin. Because that object is shared, the caller can read
 * the result after this view goes back. FinishCommand validates the login, verifies the
 * credentials, clears the password and goes back with the login kept. BackCommand clears both the
 * login and the password first, so the caller finds an empty AdminLogin.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;
using System.Threading.Tasks;

namespace Evvanor.VR.ViewModel.ViewModels
{
    public class ActivateSandboxModeViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;

        private bool _isBusy;
        private ActivateSandboxModeModel _model;
        private string _passwordEncrypted;

        /// <summary>
        /// A text key, not display text; Title looks it up through dialogService.GetText on every
        /// read.
        /// </summary>
        private string _title = "activateSandboxModeOnThisPC";
        private string _subtitle = "";

        public ActivateSandboxModeViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            _title = "activateSandboxModeOnThisPC";
            _subtitle = "";

            InitializeCommands();
            RegisterMe(this);
        }

        /// <summary>
        /// Used only by Fake; it creates no commands and sets no services.
        /// </summary>
        protected ActivateSandboxModeViewModel() { }

        /// <summary>
        /// Builds a design-time instance with a sample login and a dialog service from
        /// InstanceFactory. The navigation and therapist services and both commands stay null, so
        /// only the bound properties work.
        /// </summary>
        public static ActivateSandboxModeViewModel Fake()
        {
            return new ActivateSandboxModeViewModel()
            {
                Model = new ActivateSandboxModeModel() { AdminLogin = "adminlogin" },
                dialogService = InstanceFactory.GetInstance<IDialogService>()
            };
        }

        #region Properties

        /// <summary>
        /// View Main Title
        /// </summary>
        public string Title
        {
            get
            {
                // The text is looked up on every read, so a new LanguageId shows once Title is
                // read again.
                return dialogService.GetText(_title);
            }
        }

        /// <summary>
        /// View Sub Title
        /// </summary>
        public string SubTitle
        {
            get
            {
                return dialogService.GetText(_subtitle);
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; RaisePropertyChanged("IsBusy"); }
        }

        public ActivateSandboxModeModel Model
        {
            get { return _model; }
            set
            {
                _model = value;

                RaisePropertyChanged("Model");
                // Login is computed from Model, so replacing Model must also notify bindings on
                // Login.
                RaisePropertyChanged("Login");
            }
        }

        public string Login
        {
            get { return Model?.AdminLogin; }
            // When Model is null the value is discarded, but the Login change is still raised.
            set { if (Model != null) { Model.AdminLogin = value; RaisePropertyChanged("Model"); } RaisePropertyChanged("Login"); }
        }

        /// <summary>
        /// Holds ciphertext only; it is decrypted with SymmetricEncryptor.Decrypt at the moment the
        /// credentials are checked.
        /// </summary>
        public string PasswordEncrypted
        {
            get { return _passwordEncrypted; }
            set { _passwordEncrypted = value; RaisePropertyChanged("PasswordEncrypted"); }
        }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand FinishCommand { get; set; }

        #endregion

        #region Private functions

        /// <summary>
        /// The direct cast throws InvalidCastException for any other type; a null param leaves
        /// Model null.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            IsBusy = true;

            Model = (ActivateSandboxModeModel)param;

            IsBusy = false;
        }

        public void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                // Clearing Login writes an empty AdminLogin into the shared model, which is how
                // the caller sees the cancel.
                Login = "";
                PasswordEncrypted = "";

                await navigationService.GoBack(Key);
            });

            FinishCommand = new RelayCommand(async () =>
            {
                // Nothing is sent when the login is blank. On a password mismatch
                // AreCredentialsCorrect returns false and the view stays open without a message.
                // Other exceptions go to ExceptionHandler, and IsBusy ends false on every path.
                if (!AreFieldsValid()) return;

                IsBusy = true;
                try
                {
                    if (await AreCredentialsCorrect())
                    {
                        // Only the password is cleared on success; the login stays in Model for
                        // the caller to read.
                        PasswordEncrypted = "";
                        await navigationService.GoBack(Key);
                    }
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    ExceptionHandler.Handle(ex);
                }
                IsBusy = false;
            });
        }

        /// <summary>
        /// Only the login is checked, so an empty password still goes on to the server check. The
        /// message task is not awaited, so false is returned at once.
        /// </summary>
        private bool AreFieldsValid()
        {
            if (string.IsNullOrWhiteSpace(Login))
            {
                dialogService.ShowMessage("loginCannotBeEmpty");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Success means CheckAdminPassword completed without throwing. A PasswordMismatch
        /// EvvanorException becomes false. Any other EvvanorException is rethrown, and other
        /// exception types pass through untouched. A non-sandbox service throws before any call is
        /// made.
        /// </summary>
        private async Task<bool> AreCredentialsCorrect()
        {
            if (!(therapistService is SandboxTherapistService))
            {
                throw new EvvanorException("Sandbox therapist service required");
            }

            try
            {
                await (therapistService as SandboxTherapistService).CheckAdminPassword(Login, SymmetricEncryptor.Decrypt(PasswordEncrypted));

                return true;
            }
            catch (EvvanorException ex)
            {
                if (ex.Type == EvvanorExceptionType.PasswordMismatch)
                {
                    return false;
                }
                else
                {
                    throw;
                }
            }
        }

        #endregion
    }
}
