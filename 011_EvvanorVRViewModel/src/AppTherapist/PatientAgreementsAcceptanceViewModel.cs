/*
 * Lets a therapist record a patient's agreement acceptances. Initialize takes the patient as its
 * navigation parameter and builds a control model from it. ProceedAgreementsCommand then
 * validates, sends the acceptances through the therapist service and copies them onto the patient.
 * Title comes from the dialog service text and SubTitle from the patient login, so the Patient
 * setter also signals SubTitle. IsBusy frames both the initialization and the delivery. After
 * success or a handled EvvanorException, the command navigates back.
 */
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Evvanor.Common.Services;
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.VR.ViewModel.Models;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class PatientAgreementsAcceptanceViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;

        private bool _isBusy;
        string _title;
        private PatientAgreementsAcceptanceControlModel _controlModel;
        private Patient _patient;
		   
        public PatientAgreementsAcceptanceViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            
            // This is the key that Title passes to dialogService.GetText; the text is resolved on
            // each read.
            _title = "patientAgreementsAcceptance";
            
            InitializeCommands();
            RegisterMe<PatientAgreementsAcceptanceViewModel>(this);
        }

        protected PatientAgreementsAcceptanceViewModel()
        {
        }

		public static PatientAgreementsAcceptanceViewModel Fake()
        {
            // Uses the protected constructor, so navigationService, therapistService and both
            // commands stay null. Only the dialog service, a sample patient and a sample control
            // model are set.
            return new PatientAgreementsAcceptanceViewModel()
	        {
	            dialogService = InstanceFactory.GetInstance<IDialogService>(null),
	            Patient = Patient.Fake(),
	            ControlModel = PatientAgreementsAcceptanceControlModel.Fake(),
	        };
        }
         
	    public string Title
	    {
	        get
	        {
	            return dialogService.GetText(_title);
	        }
	    }

	    public string SubTitle
	    {
	        get
	        {
	            // Requires Patient to be set; reading this before Initialize or a setter call
	            // dereferences null.
	            return Patient.Login;
	        }
	    }
	   
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
        
        public PatientAgreementsAcceptanceControlModel ControlModel
        {
            get
            {
                return _controlModel;
            }
            set
            {
                _controlModel = value;
                RaisePropertyChanged("ControlModel");
            }
        }
	    
	    public Patient Patient
	    {
	        get
	        {
	           return _patient; 
	        }
	        set
	        {
	            _patient = value;
	            RaisePropertyChanged("Patient");
	            RaisePropertyChanged("SubTitle");
	        }
	    }
		
	    public RelayCommand BackCommand { get; set; }
	    public RelayCommand ProceedAgreementsCommand { get; set; }
	    
	    public void Initialize(object param, string visualStateName = null)
        {
            IsBusy = true;
            // The parameter must be a Patient or null; any other type makes the cast throw before
            // IsBusy is reset.
            Patient = (Patient)param;
                        
            ControlModel = new PatientAgreementsAcceptanceControlModel(Patient);

            navigationService.RequestMenuRefresh();
            
            RaisePropertyChanged("ControlModel");
            RaisePropertyChanged("Patient");
            IsBusy = false;
        }

        public void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
                {
                    await navigationService.GoBack(Key);
                });
                
            ProceedAgreementsCommand = new RelayCommand(async () =>
                {
                    // A failed validation returns before IsBusy is set, so nothing is sent and the
                    // screen stays open.
                    if (!ControlModel.ValidateAcceptance()) return;

                    IsBusy = true;
                    
                    try
                    {
                        var acceptances = ControlModel.GetAcceptances();
                        await therapistService.DeliverAgreement(Patient, acceptances);
                        
                        // This runs only after DeliverAgreement completes without throwing, so the
                        // patient's local agreements are replaced only on success. Each entry is
                        // the AgreementAcceptance of one item from GetAcceptances.
                        Patient.Agreements = new ObservableCollection<AgreementAcceptance>(acceptances.Select(a => a.AgreementAcceptance));
                    }
                    catch (EvvanorException e)
                    {
                        // An EvvanorException is shown to the user and passed to the handler with
                        // the serialized patient; other exception types are not caught here.
                        await dialogService.ShowMessage("failedToAcceptAgreements", "", true);
           
                        ExceptionHandler.Handle(e, "PAC()", Patient.SerializeToString());
                    }
                    
                    IsBusy = false;
                    
                    // Reached after success and after a handled EvvanorException alike, so the
                    // screen closes in both cases.
                    await navigationService.GoBack(Key);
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

        NavigationKeys IViewModel.Key
        {
            get { return base.Key; }
        }
    }
}
