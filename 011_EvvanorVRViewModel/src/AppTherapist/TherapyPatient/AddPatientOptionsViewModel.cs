/*
 * Asks whether to create a new patient or use an existing one, and records the answer in an
 * AddPatientOptionsModel supplied by the caller. Initialize requires that model. Each command
 * writes one flag on it and navigates back, and the caller reads IsCanceled and
 * IsCreateNewPatientSelected afterwards.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class AddPatientOptionsViewModel : BaseViewModel, IViewModel
    {
        #region Constructors

        public AddPatientOptionsViewModel() : base()
        {
        }

        /// <summary>
        /// Stores the navigation and dialog services and builds the commands; the parameterless
        /// constructor leaves all of them unset.
        /// </summary>
        public AddPatientOptionsViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;

            InitializeCommands();

            RegisterMe(this);
        }

        #endregion Constructors

        #region Commands

        public RelayCommand BackCommand { get; set; }
        public RelayCommand SelectAddNewPatientCommand { get; set; }
        public RelayCommand SelectUseExistingPatientCommand { get; set; }

        #endregion Commands

        #region Properties

        public string Title
        {
            get
            {
                return dialogService.GetText("addNewPatient");
            }
        }

        public string SubTitle
        {
            get
            {
                return string.Empty;
            }
        }

        public AddPatientOptionsModel Model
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
        /// Any argument other than an AddPatientOptionsModel, null included, throws an
        /// EvvanorException, so Model is set whenever initialization succeeds.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            if (param is AddPatientOptionsModel)
            {
                Model = (AddPatientOptionsModel)param;
                return;
            }

            throw new EvvanorException("Invalid arguments when initializing admin password checker view model.");
        }

        #endregion Properties

        #region Methods

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                // Only IsCanceled is set here, and IsCreateNewPatientSelected keeps its earlier
                // value. IsCanceled therefore has to be checked before IsCreateNewPatientSelected
                // means anything.
                Model.IsCanceled = true;
                await navigationService.GoBack(base.Key);
            });

            SelectAddNewPatientCommand = new RelayCommand(async () =>
            {
                // Neither choice command clears IsCanceled. It reads false only because the model
                // constructor starts it that way, so a model reused after a cancel keeps reporting
                // true.
                Model.IsCreateNewPatientSelected = true;
                await navigationService.GoBack(base.Key);

            }); 
            
            SelectUseExistingPatientCommand = new RelayCommand(async () =>
            {
                Model.IsCreateNewPatientSelected = false;
                await navigationService.GoBack(base.Key);

            });
        }

        #endregion Methods

        #region Private Members

        private INavigationService navigationService;
        private IDialogService dialogService;


        private AddPatientOptionsModel _model;
        private bool _isBusy;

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

    public class AddPatientOptionsModel
    {
        /// <summary>
        /// Defaults to the create-new choice and to not cancelled, so a model that no command
        /// touched reads as create-new.
        /// </summary>
        public AddPatientOptionsModel(bool isCreateNewPatientSelected = true)
        {
            _isCanceled = false;
            _isCreateNewPatientSelected = isCreateNewPatientSelected;
        }

        public bool IsCreateNewPatientSelected
        {
            get
            {
                return _isCreateNewPatientSelected;
            }
            set
            {
                _isCreateNewPatientSelected = value;
            }
        }

        public bool IsCanceled
        {
            get
            {
                return _isCanceled;
            }
            set
            {
                _isCanceled = value;
            }
        }

        private bool _isCreateNewPatientSelected;
        private bool _isCanceled;
    }
}
