/*
 * Lists the therapist's researches, filters them by name and archives or restores them through the
 * therapist service. The same list either opens a research in the manager view or, in selector
 * mode, returns the picked research to the caller. Initialize must run first: it sets the visual
 * state, which decides what picking a research does, and the shared selector model, which receives
 * the selection. Every change, whether archive, restore, add or showing archived items, ends by
 * reloading the whole list from the service and raising FilteredResearches so the view rebinds.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ResearchViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// Null when the design-time constructor is used, so the commands, which need these
        /// services, are created only by the injected constructor.
        /// </summary>
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;

        private bool _isBusy;
        /// <summary>
        /// Replaced as a whole by each GetResearches call, not changed item by item, so views must
        /// rebind through FilteredResearches.
        /// </summary>
        private ObservableCollection<Research> _researches = new ObservableCollection<Research>();
        private Research _selectedResearch;
        private string _byNameFilter;
        private bool _isFilterMenuVisible = false;
        /// <summary>
        /// Parsed from the visual state name in Initialize; Selector makes a picked research go
        /// back to the caller instead of opening it.
        /// </summary>
        private ResearchesVisualStates _actualVisualState;
        /// <summary>
        /// Shared with the caller, which reads SelectedResearch from it after this view navigates
        /// back.
        /// </summary>
        private ResearchSelectorModel _model;

        /// <summary>
        /// Builds one sample research with localized name and description, the base workout
        /// template as text, groups A and B and two executions. The dialog service is cast to
        /// ILanguageService, so whatever the factory returns must implement both.
        /// </summary>
        public static Research FakeResearch()
        {
            var dialogService = InstanceFactory.GetInstance<IDialogService>();
            var name = ((ILanguageService)dialogService).GetText(nameof(LanguageTag.sampleResearch), dialogService.LanguageId);
            var description = ((ILanguageService)dialogService).GetText(nameof(LanguageTag.sampleResearchDescription), dialogService.LanguageId);
            var workoutTemplate = WorkoutResultsGenerator.GetBaseWorkoutTemplateForResearch().ToString();

            var researchFake = new Research()
            {
                Name = name,
                Description = description,
                xWorkoutTemplate = workoutTemplate,
                ID = 10100
            };

            var groups = new List<ResearchGroup>()
            {
                new ResearchGroup("A", dialogService.GetText(nameof(LanguageTag.withoutMedications))),
                new ResearchGroup("B", dialogService.GetText(nameof(LanguageTag.groupWithDrug)))
            };

            researchFake.ResearchGroups = new ObservableCollection<ResearchGroup>(groups);

            var executions = new List<ResearchExecution>()
            {
                new ResearchExecution(researchFake.WorkoutTemplateName, 10),
                new ResearchExecution(researchFake.WorkoutTemplateName, 0)
            };

            researchFake.ResearchExecutions = new ObservableCollection<ResearchExecution>(executions);

            return researchFake;
        }

        /// <summary>
        /// Fills five sample researches with IDs 10000 to 10004: the first is selected and named
        /// from sampleResearch, the others from the tags research2 to research5, and the fifth is
        /// archived. No commands are created and the view model is not registered.
        /// </summary>
        public ResearchViewModel() // Only for Design purposes.
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();


            var list = new ObservableCollection<Research>();
            for (int i = 0; i < 5; i++)
            {
                var research = FakeResearch();

                if (i == 0)
                {
                    research.Name = ((ILanguageService)dialogService).GetText(nameof(LanguageTag.sampleResearch), dialogService.LanguageId);
                    research.IsSelected = true;
                }
                else
                    research.Name = ((ILanguageService)dialogService).GetText(nameof(LanguageTag.research) + (i + 1), dialogService.LanguageId);

                research.ID = 10000 + i;

                list.Add(research);
            }

            list[4].IsArchived = true;

            _researches = list;
        }

        public ResearchViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();
            base.RegisterMe(this);
        }

        #region Generic composite elements

        public string Title
        {
            get
            {
                return dialogService.GetText(LanguageTag.research);
            }
        }

        public string SubTitle
        {
            get
            {
                return string.Empty;
            }
        }
        #endregion

        #region Bindeable Properties
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                base.RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// A null backing value is turned into an empty string on read, so the ToLower call in
        /// FilteredResearches never gets null.
        /// </summary>
        public string ByNameFilter
        {
            get
            {
                if (_byNameFilter == null)
                    _byNameFilter = string.Empty;

                return _byNameFilter;
            }
            set
            {
                _byNameFilter = value;
                base.RaisePropertyChanged("ByNameFilter");
                // Raised together because IsByNameFilterOn is computed from the same field.
                base.RaisePropertyChanged("IsByNameFilterOn");
            }
        }

        public bool IsByNameFilterOn
        {
            get
            {
                return _byNameFilter == string.Empty;
            }
        }

        public bool IsFilterMenuVisible
        {
            get
            {
                return _isFilterMenuVisible;
            }
            set
            {
                _isFilterMenuVisible = value;
                base.RaisePropertyChanged("IsFilterMenuVisible");
            }
        }


        /// <summary>
        /// Both flags are false with no selection; they follow SelectedResearch, whose setter
        /// raises them.
        /// </summary>
        public bool IsResearchToArchive => SelectedResearch != null && !SelectedResearch.IsArchived;

        public bool IsResearchToRestore => SelectedResearch != null && SelectedResearch.IsArchived;

        /// <summary>
        /// Uses each item's IsSelected flag, not the SelectedResearch property.
        /// </summary>
        public bool IsAnyResearchSelected => FilteredResearches.Any(x => x.IsSelected);

        public Research SelectedResearch
        {
            get => _selectedResearch;

            set
            {
                _selectedResearch = value;
                base.RaisePropertyChanged("SelectedResearch");
                base.RaisePropertyChanged("IsAnyResearchSelected");
                base.RaisePropertyChanged("IsResearchToArchive");
                base.RaisePropertyChanged("IsResearchToRestore");
            }
        }

        /// <summary>
        /// Filters only while the filter menu is visible; otherwise the loaded list itself is
        /// returned. The match is case-insensitive: the filter "res" keeps "Research 2" because
        /// "research 2" contains "res", and an empty filter keeps every item. A new collection is
        /// built on each read while filtering.
        /// </summary>
        public ObservableCollection<Research> FilteredResearches
        {
            get
            {
                if (IsFilterMenuVisible)
                {
                    var filteredList = new ObservableCollection<Research>(
                        _researches.Where(e => e.Name.ToLower().Contains(ByNameFilter.ToLower())));

                    return filteredList;
                }
                else
                {
                    return _researches;
                }
            }
        }
        #endregion

        #region Initialization
       
        /// <summary>
        /// The model is cast without a type check; null gets a new empty selector model. The filter
        /// menu is closed before the list loads, and the load is started without being awaited.
        /// </summary>
        public void Initialize(object model, string visualStateName = null)
        {
            _actualVisualState = (ResearchesVisualStates) Enum.Parse(typeof(ResearchesVisualStates), visualStateName);
            _model = model == null ? new ResearchSelectorModel() : (ResearchSelectorModel)model;
            
            IsFilterMenuVisible = false;
            GetResearches();
        }

        #endregion

        #region Commands
        public RelayCommand BackCommand
        {
            get; set;
        }

        public RelayCommand<Research> SelectResearchCommand
        {
            get; set;
        }

        public RelayCommand AddResearchCommand
        {
            get; set;
        }

        public RelayCommand ShowArchivedResearchCommand
        {
            get; set;
        }

        public RelayCommand RestoreResearchCommand
        {
            get; set;
        }

        public RelayCommand ArchiveResearchCommand
        {
            get; set;
        }

        public RelayCommand ShowFilterMenuCommand
        {
            get; set;
        }

        public RelayCommand FilterElementsCommand
        {
            get; set;
        }

        public RelayCommand CloseFilterMenuCommand
        {
            get; set;
        }

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () => await navigationService.GoBack(base.Key));

            // In selector mode the command argument is ignored and the current SelectedResearch is
            // returned to the caller.
            SelectResearchCommand = new RelayCommand<Research>(async research =>
            {
                if (_actualVisualState == ResearchesVisualStates.Selector)
                    await SelectResearch();
                else
                    await GoToResearch(research);
            });

            // Reloads without archived items, so after a restore from the archived list only
            // active researches remain shown.
            RestoreResearchCommand = new RelayCommand(async () =>
            {
                await therapistService.RestoreResearch(SelectedResearch.ID);
                await GetResearches();
            });

            ArchiveResearchCommand = new RelayCommand(async () =>
            {
                await therapistService.ArchiveResearch(SelectedResearch.ID);
                await GetResearches();
            });

            // Each toggle, opening or closing, clears the name filter.
            ShowFilterMenuCommand = new RelayCommand(() =>
            {
                IsFilterMenuVisible = !IsFilterMenuVisible;
                ResetFilter();
            });

            CloseFilterMenuCommand = new RelayCommand(() =>
            {
                IsFilterMenuVisible = false;
                ResetFilter();
            });

            // Raising the notification is enough, because the getter applies ByNameFilter on every
            // read.
            FilterElementsCommand = new RelayCommand(() => base.RaisePropertyChanged("FilteredResearches"));

            // Opens the manager on a new empty research and waits until that view returns before
            // reloading, so a saved research appears in the list.
            AddResearchCommand = new RelayCommand(async () =>
            {
                var model = new ResearchManagerModel(new Research());
                await navigationService.AwaitableNavigate("Views/ResearchManagerView.xaml", model, base.Key);
                await GetResearches();
            });

            // Closes the filter menu first so the archived list is shown unfiltered.
            ShowArchivedResearchCommand = new RelayCommand(async () =>
            {
                IsFilterMenuVisible = false;
                await GetResearches(true);
            });

        }

        #endregion

        #region Logic

        private void ResetFilter()
        {
            ByNameFilter = string.Empty;
        }

        /// <summary>
        /// On an EvvanorException the busy flag is cleared and the previously loaded list stays in
        /// place; any other exception escapes and leaves IsBusy set.
        /// </summary>
        private async Task GetResearches(bool includeArchived = false)
        {
            try
            {
                IsBusy = true;
                _researches = await therapistService.GetResearch(includeArchived);
                base.RaisePropertyChanged("FilteredResearches");
                IsBusy = false;
            }
            catch (EvvanorException)
            {
                IsBusy = false;
            }
        }

        private async Task GoToResearch(Research research)
        {
            // Falls back to the current selection when the command passes no research.
            research = research ?? SelectedResearch;
            var model = new ResearchManagerModel(research);
            await navigationService.AwaitableNavigate("Views/ResearchManagerView.xaml", model, "Preview", base.Key);
        }

        /// <summary>
        /// The selection has to be written into the shared model before going back, since the
        /// caller reads it once this view closes.
        /// </summary>
        private async Task SelectResearch()
        {
            _model.SelectedResearch = SelectedResearch;
            await navigationService.GoBack(base.Key);
        }
        #endregion


        #region IViewModel interface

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
}
