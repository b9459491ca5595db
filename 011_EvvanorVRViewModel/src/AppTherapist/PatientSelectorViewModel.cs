/*
 * Lets a therapist pick a patient from a list that can be narrowed to their own patients, filtered
 * by text and sorted by name. The choice goes back through the shared PatientSelectorModel before
 * navigating back. Initialize must run first with that model: it resets the view to all patients
 * and loads the list. The list comes from Model.PatientsToChooseFrom when that is set, and
 * otherwise from the therapist service. The raw list is kept in _patients, and every read of
 * Patients builds a new filtered, sorted copy. The parameterless constructor instead fills the
 * model with 30 generated patients and selects the first, without creating commands or a therapist
 * service.
 */
using Evvanor.VR.Contracts;
using Evvanor.Common;
using GalaSoft.MvvmLight.Command;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.Common.Services;
using Evvanor.Common.Utility.DataGeneration;
using Evvanor.VR.ViewModel.Helpers;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class PatientSelectorViewModel : BaseViewModel, IViewModel {
        private PatientLight _selectedPatient;
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;
        private bool _isBusy;
        private PatientSelectorModel _model;
        private ObservableCollection<PatientLight> _patients;
        private bool _isShowingAllPatients;
        private bool _isShowingMyPatients;
        private bool _showSuspendedPatients;
        private string _filter;

        public PatientSelectorViewModel() {
            dialogService = InstanceFactory.GetInstance<IDialogService>(null);
            _isShowingAllPatients = true;
            _isShowingMyPatients = false;
            Model = new PatientSelectorModel();
            Model.PatientsToChooseFrom = new ObservableCollection<PatientLight>();
            DataGenerator gen = new DataGenerator();
            Random rnd = new Random();
            for(int i = 0; i < 30; i++) {
                PatientLight light = new PatientLight();
                light.FirstName = gen.GetFirstName();
                light.LastName = gen.GetLastName();
                // The ID is the lowercased first name plus a number from 1000 to 8999, because the
                // upper bound of Next is exclusive, e.g. "anna4821". Two generated patients can
                // end up with the same ID.
                light.ID = light.FirstName.ToLower() + rnd.Next(1000, 9000).ToString();
                Model.PatientsToChooseFrom.Add(light);
            }
            Patients = Model.PatientsToChooseFrom;
            SelectedPatient = Patients.FirstOrDefault();
        }

        public PatientSelectorViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService) {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            InitializeCommands();
            RegisterMe(this);

        }

        public string Title
        {
            get
            {
                return dialogService.GetText("selectPatient");
            }
        }

        public string SubTitle
        {
            get
            {
                return string.Empty;
            }
        }
        public bool IsShowingAllPatients
        {
            get { return _isShowingAllPatients; }
            // Setting either view flag sets the other to its opposite and reloads the list,
            // keeping the current suspended-patients choice. Both property names are raised
            // because both values changed.
            set
            {
                _isShowingAllPatients = value;
                _isShowingMyPatients = !value;
                loadPatients(_showSuspendedPatients);
                RaisePropertyChanged(nameof(IsShowingAllPatients));
                RaisePropertyChanged(nameof(IsShowingMyPatients));
            }
        }

        public bool IsShowingMyPatients
        {
            get { return _isShowingMyPatients; }
            set
            {
                _isShowingMyPatients = value;
                _isShowingAllPatients = !value;
                loadPatients(_showSuspendedPatients);
                RaisePropertyChanged(nameof(IsShowingMyPatients));
                RaisePropertyChanged(nameof(IsShowingAllPatients));

            }
        }

        public bool IsAnyFilterOn
        {
            get { return _filter == string.Empty; }
        }

        public string Filter
        {
            // A null filter becomes an empty string here, so filterPatients can call ToLower on it
            // without a null check.
            get { return _filter ?? (_filter = string.Empty); }
            set
            {
                // Changing the filter does not raise Patients. The visible list is refiltered only
                // when FilterPatientsCommand fires or Patients is raised some other way.
                _filter = value;
                RaisePropertyChanged(nameof(Filter));
                RaisePropertyChanged(nameof(IsAnyFilterOn));
            }
        }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand FinishedCommand { get; set; }
        public RelayCommand<PatientLight> ChoosePatientCommand { get; set; }

        public RelayCommand ShowAllPatientsCommand { get; set; }
        public RelayCommand ShowMyPatientsCommand { get; set; }

        public RelayCommand FilterPatientsCommand { get; set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }
        public PatientSelectorModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged(nameof(Model));
            }
        }

        public ObservableCollection<PatientLight> Patients
        {
            // Each read rebuilds the visible list from _patients. When showing only my patients,
            // it keeps entries whose AssignedTherapistId equals the logged-in therapist's ID, then
            // keeps those matching the filter, then sorts. A new collection comes back each time,
            // so changes made to it never reach _patients.
            get
            {
                // Before any load, an empty list is returned rather than null.
                if(_patients == null) {
                    return new ObservableCollection<PatientLight>();
                }
                ObservableCollection<PatientLight> patients = null;

                // Get Initial Patients
                patients = _isShowingAllPatients ? _patients : new ObservableCollection<PatientLight>(_patients.Where(x => x.AssignedTherapistId == therapistService.LoggedInTherapist.ID).ToList());
                // Filter patients
                patients = filterPatients(patients);
                // Sort patients
                patients = sortPatientsByLastName(patients);

                return patients ?? (patients = new ObservableCollection<PatientLight>());
            }
            set
            {
                // The unfiltered list is stored here. Raising Patients makes bindings re-read the
                // getter and receive the filtered, sorted copy.
                _patients = value;
                RaisePropertyChanged(nameof(Patients));
            }
        }

        public PatientLight SelectedPatient
        {
            get
            {
                return _selectedPatient;
            }
            set
            {
                _selectedPatient = value;
                RaisePropertyChanged(nameof(SelectedPatient));
                // IsAnyPatientSelected is computed from SelectedPatient, so its change is raised
                // here as well.
                RaisePropertyChanged(nameof(IsAnyPatientSelected));
            }
        }

        public bool IsAnyPatientSelected { get { return SelectedPatient != null; } }
        public void Initialize(object param, string visualStateName = null) {
            // The cast throws InvalidCastException if param is not a PatientSelectorModel. The
            // same model object is later written by the finish and choose commands, which is how
            // the choice reaches the caller.
            Model = (PatientSelectorModel)param;
            _showSuspendedPatients = false;
            // Setting IsShowingAllPatients already calls loadPatients, so together with the
            // explicit call below, the list is loaded twice.
            IsShowingAllPatients = true;
            loadPatients(false);
        }

        private void InitializeCommands() {
            BackCommand = new RelayCommand(async () => {
                await navigationService.GoBack(Key);
            });

            FinishedCommand = new RelayCommand(async () => {
                // The current SelectedPatient is reported even when it is null, whereas
                // ChoosePatientCommand below ignores a null argument.
                Model.Patient = SelectedPatient;
                await navigationService.GoBack(Key);
            });

            ChoosePatientCommand = new RelayCommand<PatientLight>(async (p) => {
                if (p == null) {
                    return;
                }
                Model.Patient = p;
                await navigationService.GoBack(Key);
            });

            ShowAllPatientsCommand = new RelayCommand(() => {
                this.IsShowingAllPatients = true;
                this.IsShowingMyPatients = false;
            });

            ShowMyPatientsCommand = new RelayCommand(() => {
                this.IsShowingAllPatients = false;
                this.IsShowingMyPatients = true;
            });

            FilterPatientsCommand = new RelayCommand(() => {
                // Re-raising Patients makes bindings call the getter again, which applies the
                // current Filter and sort.
                RaisePropertyChanged(nameof(Patients));
            });

        }

        /// <summary>
        /// This method is async void, so callers do not wait for it. IsBusy stays true until the
        /// load ends.
        /// </summary>
        private async void loadPatients(bool includeSuspended = false) {
            IsBusy = true;
            try {
                // A non-null Model.PatientsToChooseFrom takes precedence over the service call.
                // The service receives an empty string as its first argument, plus the suspended
                // flag.
                Patients = Model.PatientsToChooseFrom != null ? Model.PatientsToChooseFrom : await therapistService.GetPatientLights("", includeSuspended);
            } catch (EvvanorException) {
                IsBusy = false;
                return;
            }
            IsBusy = false;
        }

        private ObservableCollection<PatientLight> filterPatients(ObservableCollection<PatientLight> patients) {
            ObservableCollection<PatientLight> result = new ObservableCollection<PatientLight>();
            foreach (PatientLight p in patients) {
                // Filter is lowercased before each patient decides for itself, through
                // SearchPatient, whether it matches.
                if (p.SearchPatient(Filter.ToLower()))
                    result.Add(p);
            }
            return result;
        }
        private ObservableCollection<PatientLight> sortPatientsByLastName(ObservableCollection<PatientLight> patientLights) {
            // Orders by LastName, then by FirstName for ties, e.g. Smith Anna, Smith Ben, Taylor
            // Al. OrderBy is stable, so entries with identical names keep their filtered order.
            return new ObservableCollection<PatientLight>(patientLights.OrderBy(x => x.LastName).ThenBy(x => x.FirstName));
        }

        #region IViewModel

        /// <summary>
        /// These explicit interface members forward to the inherited OnNavigatedBack,
        /// OnNavigatingOut and Key.
        /// </summary>
        void IViewModel.OnNavigatedBack() {
            OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut() {
            OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key { get { return this.Key; } }

        #endregion IViewModel
    }
}
