/*
 * Lets the user pick one distributor from a list fetched from the supplier service and hands the
 * choice back to the calling screen through a shared DistributorSelectorModel. Initialize stores
 * the model passed in by the caller and starts loading the list in the background. The
 * Distributors getter builds a new filtered and sorted copy of the loaded list on every read,
 * using the current Filter text. Changing Filter does not refresh the list by itself;
 * FilterDistributorsCommand raises the notification that makes bindings read it again. Choose and
 * Finish write a distributor into the model before navigating back, while Back sets CanceledEdit,
 * so the caller reads the outcome from that same model instance once navigation returns.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppSupplier;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Evvanor.VR.ViewModel.AppSupplier
{
    public class DistributorSelectorViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// Unfiltered list exactly as the service returned it; the Distributors getter never hands
        /// out this instance, only new collections built from it.
        /// </summary>
        private ObservableCollection<Distributor> _distributors;
        private Distributor _selectedDistributor;
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ISupplierService supplierService;
        private ISharedService sharedService;
        private bool _isBusy;
        private DistributorSelectorModel _model;
        private string _filter;

        #region constructors
        /// <summary>
        /// Resolves only the dialog service: no commands are created and the navigation and
        /// supplier services stay null on this path.
        /// </summary>
        public DistributorSelectorViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
        }

        public DistributorSelectorViewModel(INavigationService navigationService, IDialogService dialogService,
            ISupplierService supplierService, ISharedService sharedService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.supplierService = supplierService;
            this.sharedService = sharedService;
            InitializeCommands();
            RegisterMe<DistributorSelectorViewModel>(this);
        }
        #endregion
        #region properties

        #region dialog
        public string Title => dialogService.GetText("selectDistributor");
        public string SubTitle => string.Empty;
        public bool IsAnyFilterOn => _filter == string.Empty? true : false;
        public string Filter
        {
            get
            {
                // A null filter is turned into an empty string on read, so filterDistributors can
                // call ToLower without checking; after Filter = null, reading Filter gives "".
                if (_filter == null)
                    _filter = string.Empty;
                return _filter;
            }
            set
            {
                _filter = value;
                RaisePropertyChanged(nameof(Filter));
                RaisePropertyChanged(nameof(IsAnyFilterOn));
            }
        }

        #endregion

        #region commands

        public RelayCommand BackCommand { get; set; }
        public RelayCommand FinishCommand { get; set; }
        public RelayCommand<Distributor> ChooseDistributorCommand { get; set; }
        public RelayCommand FilterDistributorsCommand { get; set; }
        #endregion

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public DistributorSelectorModel Model
        {
            get => _model;
            set
            {
                _model = value;
                RaisePropertyChanged(nameof(Model));
            }
        }

        public ObservableCollection<Distributor> Distributors
        {
            get
            {
                // Each read filters and then sorts into new collections. For example, with a
                // loaded list of "Zeta" and "Acme" and an empty filter, both pass and the result
                // is Acme, Zeta. Items added to the returned collection therefore never reach
                // _distributors.
                if (_distributors != null)
                {
                    ObservableCollection<Distributor> filteredDistributors;
                    filteredDistributors = filterDistributors(_distributors);
                    filteredDistributors = sortDistributorsByInstitutionName(filteredDistributors);
                    return filteredDistributors ?? new ObservableCollection<Distributor>();
                }
                return new ObservableCollection<Distributor>();

            }
            set
            {
                _distributors = value;
                RaisePropertyChanged(nameof(Distributors));
            }
        }
        public Distributor SelectedDistributor
        {
            get => _selectedDistributor;
            set
            {
                _selectedDistributor = value;
                RaisePropertyChanged(nameof(SelectedDistributor));
                RaisePropertyChanged(nameof(IsAnyDistributorSelected));
            }
        }

        public bool IsAnyDistributorSelected => SelectedDistributor == null? false: true;
        #endregion
        #region methods
        #region public methods
        public void Initialize(object param, string visualStateName= null)
        {
            // param must be a DistributorSelectorModel; any other type throws InvalidCastException
            // here.
            Model = (DistributorSelectorModel)param;
            // loadDistributors is async void, so Initialize returns before the list arrives; the
            // Distributors setter raises the notification once the data is in.
            loadDistributors();
        }
        #region private methods
        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                // Only the cancel flag is set; Model.Distributor keeps whatever value it had
                // before.
                Model.CanceledEdit = true;
                await navigationService.GoBack(Key);
            });
            FinishCommand = new RelayCommand(async () =>
            {
                // Copies SelectedDistributor as it is, null included, so Finish with nothing
                // selected writes null into the model.
                Model.Distributor = SelectedDistributor;
                await navigationService.GoBack(Key);
            });
            ChooseDistributorCommand = new RelayCommand<Distributor>(async (Distributor d) =>
            {
                // A null command parameter is ignored, so neither the model nor the navigation
                // changes.
                if (d == null)
                    return;

                Model.Distributor = d;
                await navigationService.GoBack(Key);
            });

            FilterDistributorsCommand = new RelayCommand(() =>
            {
                RaisePropertyChanged(nameof(Distributors));
            });
        }
        private async void loadDistributors()
        {
            // IsBusy is cleared on both paths. If an EvvanorException is caught, _distributors
            // keeps its previous value, which is null on the first load, and the getter then
            // returns an empty collection. Other exception types are not caught here.
            IsBusy = true;
            try
            {
                Distributors = await supplierService.GetDistributors();
            }
            catch (EvvanorException)
            {
                IsBusy = false;
                return;
            }
            IsBusy = false;
        }
        private ObservableCollection<Distributor> filterDistributors(ObservableCollection<Distributor> distributors)
        {
            ObservableCollection<Distributor> filteredDistributors = new ObservableCollection<Distributor>();
            // The filter is lowercased once and each InstitutionName is lowercased, so the name
            // match ignores case: filter "AC" becomes "ac" and matches "Acme". An empty filter
            // keeps every item, because Contains("") is true.
            string paramLowerCase = Filter.ToLower();
            foreach (Distributor distributor in distributors)
            {
                if (distributor.InstitutionName.ToLower().Contains(paramLowerCase) ||
                    distributor.ID.Contains(paramLowerCase))
                {
                    filteredDistributors.Add(distributor);
                }
            }
            return filteredDistributors;
        }
        private ObservableCollection<Distributor> sortDistributorsByInstitutionName(ObservableCollection<Distributor> distributors)
        {
            // OrderBy is a stable sort, so distributors with equal names keep their filtered
            // order.
            return new ObservableCollection<Distributor>(distributors.OrderBy(x => x.InstitutionName));
        }

        #region IViewModel members
        /// <summary>
        /// Explicit interface members forward to BaseViewModel without adding anything.
        /// </summary>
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

        #endregion
        #endregion
        #endregion
    }

    /// <summary>
    /// One instance is shared between the caller and the selector: the caller passes it into
    /// Initialize and reads CanceledEdit and Distributor from it after navigating back.
    /// </summary>
    public class DistributorSelectorModel
    {

        #region constructors
        public DistributorSelectorModel()
        { }
        #endregion
        #region properties
        public bool CanceledEdit { get; set; }
        public Distributor Distributor { get; set; }
        #endregion
    }
}
