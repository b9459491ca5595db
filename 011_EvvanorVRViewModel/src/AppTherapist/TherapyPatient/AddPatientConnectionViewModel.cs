/*
 * Collects a patient login, a password and a therapist, asks the therapist service to create a
 * connection for that patient, and hands the result back through an AddPatientConnectionModel
 * shared with the caller. Initialize stores the model, clears the login and starts loading the
 * therapist list. FinishCommand sends the request and navigates back only on success, while
 * BackCommand marks the model as cancelled. The caller reads IsCanceled and PatientLightToConnect
 * from the same model after returning.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Evvanor.Common;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class AddPatientConnectionViewModel : BaseViewModel, IViewModel
    {
        #region Constructors

        public AddPatientConnectionViewModel() : base()
        {
        }

        /// <summary>
        /// Only this constructor stores the services and builds the commands; the parameterless one
        /// leaves both unset.
        /// </summary>
        public AddPatientConnectionViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();

            RegisterMe(this);
        }

        #endregion Constructors

        #region Commands

        public RelayCommand BackCommand { get; set; }

        public RelayCommand FinishCommand { get; set; }

        #endregion Commands

        #region Properties

        public string Title
        {
            get
            {
                return dialogService.GetText("addNewPatientConnection");
            }
        }

        public string SubTitle
        {
            get
            {
                return string.Empty;
            }
        }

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

        /// <summary>
        /// A plain auto-property without change notification. Its content is passed through
        /// SymmetricEncryptor.Decrypt before it is sent.
        /// </summary>
        public string Password { get; set; }

        public string PatientLogin
        {
            get
            {
                return _patientLogin;
            }
            set
            {
                _patientLogin = value;
                RaisePropertyChanged("PatientLogin");
            }
        }

        public ObservableCollection<Therapist> AvailableTherapists
        {
            get
            {
                return _availableTherapists;
            }
            set
            {
                _availableTherapists = value;
                RaisePropertyChanged("AvailableTherapists");
            }
        }

        public Therapist SelectedTherapist
        {
            get
            {
                return _selectedTherapist;
            }
            set
            {
                _selectedTherapist = value;
                RaisePropertyChanged("SelectedTherapist");
            }
        }

        public AddPatientConnectionModel Model
        {
            get
            {
                return _model;
            }

            set
            {
                _model = value;
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// An argument that is not an AddPatientConnectionModel leaves the previous Model in place,
        /// but the login is still cleared and the therapist list reloaded on every call. loadData
        /// is started without being awaited, so Initialize returns before AvailableTherapists is
        /// filled.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            if (param is AddPatientConnectionModel)
            {
                Model = (AddPatientConnectionModel)param;
            }

            PatientLogin = string.Empty;
            loadData();
        }

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                // Cancelling only sets the flag; PatientLightToConnect keeps whatever value it
                // already had.
                Model.IsCanceled = true;
                await navigationService.GoBack(base.Key);
            });

            FinishCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                PatientLight patientToConnect;
                try
                {
                    // SelectedTherapist must be set here, since its ID is read. It stays null when
                    // the logged-in therapist is missing from the loaded list.
                    patientToConnect = await therapistService.CreateConnectionAdminToPatient(PatientLogin, SymmetricEncryptor.Decrypt(Password),
                                                                                     SelectedTherapist.ID);

                    Model.PatientLightToConnect = patientToConnect;
                    Model.IsCanceled = false;
                }
                catch
                {
                    // Any exception from the request clears the busy state and keeps the page
                    // open. The model stays unchanged, because it is only written after the call
                    // succeeds.
                    IsBusy = false;
                    return;
                }

                IsBusy = false;
                await navigationService.GoBack(base.Key);

            });
        }

        /// <summary>
        /// Fills the therapist list and the preselection. An EvvanorException leaves both as they
        /// were, while other exceptions end the returned task.
        /// </summary>
        private async Task loadData()
        {
            try
            {
                AvailableTherapists = await therapistService.GetAllTherapists();
                // Preselects the logged-in therapist by ID, or sets null when no entry matches.
                SelectedTherapist = AvailableTherapists.Where(x => x.ID == therapistService.LoggedInTherapist.ID).FirstOrDefault();
            }
            catch (EvvanorException)
            {
            }
        }

        #endregion Methods

        #region Private Members

        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;


        private AddPatientConnectionModel _model;
        private bool _isBusy;
        private ObservableCollection<Therapist> _availableTherapists;
        private Therapist _selectedTherapist;
        private string _patientLogin;

        #endregion Private Members

        #region Interface Implementation

        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        Evvanor.VR.Contracts.NavigationKeys IViewModel.Key
        {
            get
            {
                return base.Key;
            }
        }


        #endregion Interface Implementation
    }

    /// <summary>
    /// Exchange object between the caller and the connection page. IsCanceled starts false, so the
    /// caller only sees a cancel after BackCommand has run.
    /// </summary>
    public class AddPatientConnectionModel
    {
        public AddPatientConnectionModel()
        {
            IsCanceled = false;
        }

        public bool IsCanceled { get; set; }

        public PatientLight PatientLightToConnect { get; set; }
    }
}
