/*
 * Lets the user pick one group of a research and hands the choice back through the model object
 * the caller passed in. Initialize accepts a ResearchGroupSelectorModel, copies its research's
 * groups into an observable list and preselects the first one. FinishCommand writes the current
 * selection into that same model before navigating back, while BackCommand returns without
 * touching it. The caller therefore reads SelectedGroup from its own model instance after the view
 * closes.
 */
#region

using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.WebServicesClient;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using System.Linq;

#endregion

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ResearchGroupSelectorViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;

        public ResearchGroupSelectorViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();

            RegisterMe(this);
        }

        protected ResearchGroupSelectorViewModel()
        {
        }
        /// <summary>
        /// Design-time instance built with the protected constructor, so no commands are created.
        /// It pulls the dialog service from InstanceFactory so that Title can resolve its text, and
        /// it takes its research from ResearchViewModel's sample.
        /// </summary>
        public static ResearchGroupSelectorViewModel Fake()
        {
            var viewModel = new ResearchGroupSelectorViewModel()
            {
                dialogService = InstanceFactory.GetInstance<IDialogService>()
            };
            viewModel.InitializeModel(new ResearchGroupSelectorModel()
            {
                Research = ResearchViewModel.FakeResearch()
            });
            return viewModel;
        }

        #region Public Members

        /// <summary>
        /// The title text is looked up through the dialog service by key.
        /// </summary>
        public string Title => dialogService.GetText("researchGroupSelector");
        public string SubTitle => string.Empty;

        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
        private ResearchGroupSelectorModel _model;

        public ResearchGroupSelectorModel Model
        {
            get => _model;
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }

        private ObservableCollection<ResearchGroup> _researchGroups;

        public ObservableCollection<ResearchGroup> ResearchGroups
        {
            // Lazily creates an empty list, so bindings never see null before a model arrives.
            get => _researchGroups ?? (_researchGroups = new ObservableCollection<ResearchGroup>());
            set
            {
                _researchGroups = value;
                RaisePropertyChanged("ResearchGroups");
            }
        }

        private ResearchGroup _selectedGroup;

        public ResearchGroup SelectedGroup
        {
            get => _selectedGroup;
            set
            {
                _selectedGroup = value;
                RaisePropertyChanged("SelectedGroup");
            }
        }

        public RelayCommand BackCommand { get; set; }

        public RelayCommand FinishCommand { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only a ResearchGroupSelectorModel is taken; any other param, including null, leaves the
        /// current model and groups as they were. IsBusy is set and cleared within this synchronous
        /// call.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            IsBusy = true;

            if (param is ResearchGroupSelectorModel viewModel)
            {
                InitializeModel(viewModel);
            }

            IsBusy = false;
        }

        public void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () => await navigationService.GoBack(Key));
            FinishCommand = new RelayCommand(async () =>
            {
                // Copies the selection into the caller's model object; with an empty group list
                // this stores null.
                Model.SelectedGroup = SelectedGroup;
                await navigationService.GoBack(Key);
            });
        }

        #endregion

        #region Private Members

        private void InitializeModel(ResearchGroupSelectorModel model)
        {
            Model = model;

            // Model.Research must be set. Its groups are copied into a new collection, so later
            // changes to the source list are not reflected here.
            ResearchGroups = new ObservableCollection<ResearchGroup>(Model.Research.ResearchGroups);
            // Preselects the first group, or null when the research has none.
            SelectedGroup = ResearchGroups.FirstOrDefault();
        }

        #endregion

        #region IViewModel methods

        /// <summary>
        /// The explicit interface members forward to the base class implementations.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key => Key;

        #endregion
    }
}
