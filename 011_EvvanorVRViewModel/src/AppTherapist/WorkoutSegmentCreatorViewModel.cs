/*
 * Drives the therapist screen that picks therapeutic tasks and adds them to a workout segment.
 * Initialize takes a WorkoutSegmentCreatorModel, clears the filters, works out which modules to
 * offer for the segment's device and patient panel instance, then getAvailableCategories asks the
 * therapist service for category and task ids and rebuilds Categories from them. Each Category
 * wraps the eligible tasks in WorkoutSegmentTTF factories, and the selected factory is whichever
 * one has IsSelected set. Commands move that flag, append clones of the selected task to
 * Model.Segment.Tasks and count them in _noTasksAdded, which drives the back confirmation and the
 * create button. Every filter change rebuilds the whole category list from the service.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using Evvanor.VR.Shared;
using ClosedXML.Excel;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Evvanor.Common.Utility;

namespace Evvanor.VR.ViewModel.AppTherapist
{
	public class WorkoutSegmentCreatorViewModel : BaseViewModel, IViewModel
	{
		/// <summary>
		/// One task category shown in the list, holding a factory for each of its tasks that suits
		/// the segment.
		/// </summary>
		public class Category
		{
			private int _categoryID;
			private ObservableCollection<WorkoutSegmentTTF> _therapeuticTaskFactories;

			public Category(int categoryId, List<int> therapeuticTasksIds, WorkoutSegment segment, PatientPanelInstance ppiToBeUsed, NavigationKeys key,
				List<ReportCategory> patientResults = null)
			{
				_categoryID = categoryId;
				// Which tasks get a factory: OneShot tasks never do; a special segment keeps only
				// Special tasks; an ordinary segment that already holds tasks keeps only Continual
				// ones; an empty ordinary segment keeps every type but OneShot. For example, a
				// Continual task is dropped from a special segment but kept in a non-empty
				// ordinary one.
				foreach (int therapeuticTaskId in therapeuticTasksIds)
				{
					var therapeuticTask = new TherapeuticTask(segment, therapeuticTaskId);
					if (therapeuticTask.TaskType == TherapeuticTaskTypes.OneShot)
						continue;
					if (segment.IsSpecialSegment)
					{
						if (therapeuticTask.TaskType != TherapeuticTaskTypes.Special)
							continue;
					}
					else
					{
						if ((segment.Tasks.Count > 0) && (therapeuticTask.TaskType != TherapeuticTaskTypes.Continual))
							continue;
					}
					var ttf = new WorkoutSegmentTTF(therapeuticTask, key, ppiToBeUsed: ppiToBeUsed, patientResults: patientResults);
					// Each Special task goes to index 0, so several Special tasks end up ahead of
					// the rest in the reverse of their id order.
					if (therapeuticTask.TaskType == TherapeuticTaskTypes.Special)
					{
						//Add special tasks at the begining of list...
						TherapeuticTaskFactories.Insert(0, ttf);
					}
					else
					{
						TherapeuticTaskFactories.Add(ttf);
					}
				}
			}

			public int CategoryID
			{
				get { return _categoryID; }
			}

			public string CategoryNameId
			{
				// Builds a text key from the id, e.g. category 110 gives
				// "therapeuticTaskCategory110Name".
				get { return "therapeuticTaskCategory" + CategoryID + "Name"; }
			}

			public string LogoPath
			{
				get
				{
					return PathProvider.GetCategoryLogoPath(CategoryID);
				}
			}

			public ObservableCollection<WorkoutSegmentTTF> TherapeuticTaskFactories
			{
				get
				{
					// Created on first read, so the constructor can add to it without setting it
					// up first.
					return _therapeuticTaskFactories ?? (_therapeuticTaskFactories = new ObservableCollection<WorkoutSegmentTTF>());
				}
			}
		}

		/// <summary>
		/// A task type offered in the filter menu; SelectedTaskTypes reads the IsSelected flags to
		/// build the service query.
		/// </summary>
		public class TherapeuticTaskType : GalaSoft.MvvmLight.ObservableObject
		{
			private bool _isSelected;

			public TherapeuticTaskType(TherapeuticTaskTypes type)
			{
				Type = type;
			}
			public TherapeuticTaskTypes Type
			{
				get;
				private set;
			}
			public bool IsSelected
			{
				get
				{
					return _isSelected;
				}
				set
				{
					_isSelected = value;
					RaisePropertyChanged("IsSelected");
				}
			}
		}

		private WorkoutSegmentCreatorModel _model;
		private INavigationService navigationService;
		private Evvanor.Common.Services.IDialogService dialogService;
		private ITherapistService therapistService;
		private bool _isBusy;
		private ObservableCollection<Category> _categories;
		private bool _isFilterMenuVisible;
		/// <summary>
		/// Number of tasks added since the last Initialize; it has no setter, so code that changes
		/// it raises NoTasksAdded and IsCreateButtonVisible itself.
		/// </summary>
		private int _noTasksAdded;
		private string _byTaskNameFilter;

		private List<Module> _availableModules = new List<Module>();
		private ObservableCollection<TherapeuticTaskType> _availableTaskTypes = new ObservableCollection<TherapeuticTaskType>();

		#region Constructors

		public WorkoutSegmentCreatorViewModel() : base()
		{
			//Use this constructor to generate view model from xaml for e.g. the GUI designer!

			dialogService = InstanceFactory.GetInstance<IDialogService>();
			var workoutSegment = new WorkoutSegment(null, new Device(HardwareType.Lokabrain));
			Model = new WorkoutSegmentCreatorModel(workoutSegment, PatientPanelInstance.HomeInstance, 1);

			Categories = new ObservableCollection<Category>
				{
					new Category(510, new List<int> {100}, workoutSegment, Model.InstanceToBeUsed, NavigationKeys.Nothing),
					new Category(110, new List<int> {101, 117}, workoutSegment, Model.InstanceToBeUsed, NavigationKeys.Nothing),
					new Category(160, new List<int> {102, 103, 106, 110, 112, 113, 114}, workoutSegment, Model.InstanceToBeUsed, NavigationKeys.Nothing),
				};
			IsFilterMenuVisible = false;
			AvailableModules = Module.GetAllAvailableModulesForDevice(HardwareType.Lokabrain);
			AvailableTaskTypes.Add(new TherapeuticTaskType(TherapeuticTaskTypes.Continual));
			AvailableTaskTypes.Add(new TherapeuticTaskType(TherapeuticTaskTypes.Special));
			// Only works if the first sample category keeps at least one factory after the
			// constructor's type rules.
			Categories[0].TherapeuticTaskFactories[0].IsSelected = true;
		}

		/// <summary>
		/// Model stays null here; Initialize must run before any command that reads Model.
		/// </summary>
		public WorkoutSegmentCreatorViewModel(INavigationService navigationService, Evvanor.Common.Services.IDialogService dialogService, ITherapistService therapistService)
		{
			this.navigationService = navigationService;
			this.dialogService = dialogService;
			this.therapistService = therapistService;
			InitializeCommands();
			RegisterMe(this);
		}

		#endregion

		#region Properties/Fields

		public string Title
		{
			get { return dialogService.GetText("addTasksToSegment"); }
		}

		public string SubTitle
		{
			// Device name of the segment, or empty while no model or segment is set.
			get { return Model?.Segment != null ? Model.Segment.DeviceRequired.Name :  string.Empty; }
		}

		public RelayCommand BackCommand { get; set; }

		public RelayCommand AddToWorkoutSegmentCommand { get; set; }
		public RelayCommand CreateWorkoutSegmentCommand { get; set; }

		public RelayCommand<int> UpdateSelectedFactoryCommand { get; set; }
		public RelayCommand UpdateModulesFilterCommand { get; set; }
		public RelayCommand UpdateTypesFilterCommand { get; set; }
		public RelayCommand FilterTherapeuticTasksByNameCommand { get; set; }

		public RelayCommand GetFilterMenuCommand { get; set; }
		public RelayCommand CloseFilterMenuCommand { get; set; }

		public RelayCommand SerializeTherapeuticTaskCommand { get; set; }

		public bool IsBusy
		{
			get { return _isBusy; }
			set
			{
				_isBusy = value;
				RaisePropertyChanged("IsBusy");
			}
		}

		public string ByTaskNameFilter
		{
			// Never returns null, because a null field is replaced by an empty string on read.
			get
			{
				if (_byTaskNameFilter == null)
				{
					_byTaskNameFilter = string.Empty;
				}
				return _byTaskNameFilter;
			}
			set
			{
				_byTaskNameFilter = value;
				RaisePropertyChanged("ByTaskNameFilter");
				RaisePropertyChanged("IsByTaskNameFilterOn");
			}
		}

		public bool IsByTaskNameFilterOn
		{
			get
			{
				// Reads the field directly, so it is true only once the filter holds exactly an
				// empty string, and false while the field is still null.
				return _byTaskNameFilter == string.Empty;
			}
		}

		public ObservableCollection<Category> Categories
		{
			get
			{
				return _categories ?? (_categories = new ObservableCollection<Category>());
			}
			set
			{
				_categories = value;
				RaisePropertyChanged("Categories");
			}
		}

		public WorkoutSegmentTTF SelectedTherapeuticTaskFactory
		{
			get
			{
				// SingleOrDefault throws when more than one factory is selected, which is why the
				// code clears every flag before it sets one.
				return (from category in Categories
						from factory in category.TherapeuticTaskFactories
						select new { category, factory })
						.Where(a => a.factory.IsSelected).Select(a => a.factory)
						.SingleOrDefault();
			}
		}

		public bool IsAnyTherapeuticTaskFactorySelected
		{
			get
			{
				return SelectedTherapeuticTaskFactory != null;
			}
		}

		public List<Module> AvailableModules
		{
			get { return _availableModules; }
			set
			{
				_availableModules = value;
				RaisePropertyChanged("AvailableModules");
			}
		}

		public List<Module> SelectedModules
		{
			get
			{
				// A new list on every read, filtered by each module's IsSelected flag.
				return AvailableModules == null ? new List<Module>() :
					new List<Module>(AvailableModules.Where(e => e.IsSelected));
			}
		}

		public ObservableCollection<TherapeuticTaskType> AvailableTaskTypes
		{
			get { return _availableTaskTypes; }
			set
			{
				_availableTaskTypes = value;
				RaisePropertyChanged("AvailableTaskTypes");
			}
		}

		public ObservableCollection<TherapeuticTaskTypes> SelectedTaskTypes
		{
			get
			{
				// Like SelectedModules, a fresh collection of the chosen enum values, passed on to
				// the service query.
				return AvailableTaskTypes == null ? new ObservableCollection<TherapeuticTaskTypes>() :
					new ObservableCollection<TherapeuticTaskTypes>(AvailableTaskTypes.Where(e => e.IsSelected).Select(type => type.Type));
			}
		}

		public bool IsCreateButtonVisible
		{
			get
			{
				// The create button shows only after at least one task has been added in this
				// session.
				return Model != null && NoTasksAdded != 0;
			}
		}

		public bool IsFilterMenuVisible
		{
			get { return _isFilterMenuVisible; }
			set
			{
				// Hiding the menu clears every module selection; showing it leaves the selections
				// as they are.
				if (!value)
				{
					foreach (var module in AvailableModules)
					{
						module.IsSelected = false;
					}
				}

				_isFilterMenuVisible = value;
				RaisePropertyChanged("IsFilterMenuVisible");
			}
		}

		public int NoTasksAdded
		{
			get { return _noTasksAdded; }
		}

		public WorkoutSegmentCreatorModel Model
		{
			get { return _model; }
			set { _model = value; RaisePropertyChanged("Model"); }
		}

		#endregion

		#region Methods

		private void InitializeCommands()
		{
			BackCommand = new RelayCommand(async () =>
				{
					// The prompt appears only when tasks were added; a No answer keeps the user on
					// the screen.
					if ((_noTasksAdded > 0) && (await dialogService.ShowYesNoMessage("areYouSureToGoBackChangesWillNotBeSaved") == DialogResponse.No))
					{
						return;
					}
					// Marks the edit as cancelled; the cloned tasks already appended stay in
					// Model.Segment.Tasks.
					Model.CanceledEdit = true;
					unselectAllTherapeuticTaskFactories();
					await navigationService.GoBack(Key);
				});
			AddToWorkoutSegmentCommand = new RelayCommand(() =>
				{
					// Expects a selected factory, and refuses tasks that are not available on the
					// chosen patient panel instance.
					if (!SelectedTherapeuticTaskFactory.IsAvailableOnSelectedPatientPanelInstance)
					{
						dialogService.ShowMessage("thisItemIsNotAvailableForSelectedPatientPanelInstance", "info", true);
						return;
					}
					// A clone of the factory's task, not the task itself, is appended, and the
					// counter grows by one per press.
					var clonedTask = SelectedTherapeuticTaskFactory.TherapeuticTask.Clone();
					Model.Segment.Tasks.Add(clonedTask);
					_noTasksAdded++;
					SelectedTherapeuticTaskFactory.RefreshGui();
					RaisePropertyChanged("Model");
					RaisePropertyChanged("NoTasksAdded");
					RaisePropertyChanged("IsCreateButtonVisible");
					// Raised so that bindings on the category list re-read the factories after
					// RefreshGui.
					RaisePropertyChanged("Categories");
				});
			CreateWorkoutSegmentCommand = new RelayCommand(async () =>
				{
					unselectAllTherapeuticTaskFactories();
					await navigationService.GoBack(Key);
				});

			UpdateSelectedFactoryCommand = new RelayCommand<int>(async (selectedTherapeuticTaskID) =>
				{
					// Choosing the task that is already selected does nothing.
					if (SelectedTherapeuticTaskFactory?.TherapeuticTask.Id == selectedTherapeuticTaskID)
						return; //This T.T. is already selected...

					if (SelectedTherapeuticTaskFactory != null)
					{
						// The current factory counts as already added when the last task in the
						// segment shares its Config.
						var lastTask = Model.Segment.Tasks.LastOrDefault();
						if (lastTask?.Config != SelectedTherapeuticTaskFactory.TherapeuticTask.Config)
						{
							// The user is asked only when the current factory was changed from its
							// defaults (a control mode other than the first available, or a custom
							// level) and all of its parameters are editable.
							if ((SelectedTherapeuticTaskFactory.TherapeuticTask.ControlModeId != SelectedTherapeuticTaskFactory.AvailableControlModes.First().Id) || SelectedTherapeuticTaskFactory.IsCustomLevelSet)
							{
								if (SelectedTherapeuticTaskFactory.TherapeuticTask.Parameters.All(param => param.IsEditable))
								{
									switch (await dialogService.ShowMetroDialogAsync("taskNotYetOnTheList", "info", true,
													Evvanor.Common.Services.DialogButton.YesNoCancel))
									{
										// Cancel leaves the old selection in place; Yes adds the
										// task before leaving it; No resets it.
										case Evvanor.Common.Services.DialogResponse.Cancel:
											return;
										case Evvanor.Common.Services.DialogResponse.No:
											SelectedTherapeuticTaskFactory.Reset();
											break;
										case Evvanor.Common.Services.DialogResponse.Yes:
											AddToWorkoutSegmentCommand.Execute(null);
											break;
									}
								}
							}
						}
						// Runs on every path except Cancel, so the old factory always goes back to
						// its defaults once the selection moves.
						SelectedTherapeuticTaskFactory.Reset();
					}

					// The id must exist in the current categories; with no match factory is null
					// and setting IsSelected throws.
					var factory = (from x in Categories.SelectMany(x => x.TherapeuticTaskFactories) where x.TherapeuticTask.Id == selectedTherapeuticTaskID select x).FirstOrDefault();
					foreach (var category in Categories)
					{
						foreach (var factoryInCategory in category.TherapeuticTaskFactories)
						{
							// All flags are cleared first, so SelectedTherapeuticTaskFactory finds
							// one selected factory at most.
							factoryInCategory.IsSelected = false;
						}
					}
					factory.IsSelected = true;

					RaisePropertyChanged("SelectedTherapeuticTaskFactory");
					RaisePropertyChanged("IsAnyTherapeuticTaskFactorySelected");
				});
			// The three filter commands share one path: they rebuild the categories from the
			// current modules, types and name text.
			UpdateModulesFilterCommand = new RelayCommand(async () =>
				{
					await getAvailableCategories(Model.Segment);
				});
			UpdateTypesFilterCommand = new RelayCommand(async () =>
				{
					await getAvailableCategories(Model.Segment);
				});
			FilterTherapeuticTasksByNameCommand = new RelayCommand(async () =>
				{
					await getAvailableCategories(Model.Segment);
				});
			GetFilterMenuCommand = new RelayCommand(() =>
				{
					// Opening or closing the menu also clears every filter, though the list is not
					// rebuilt until a filter command runs.
					IsFilterMenuVisible = !IsFilterMenuVisible;
					ResetFilters();
				});
			CloseFilterMenuCommand = new RelayCommand(() =>
				{
					IsFilterMenuVisible = false;
					ResetFilters();
				});

			// Has an empty body, so running it changes nothing.
			SerializeTherapeuticTaskCommand = new RelayCommand(() =>
				{
				});
		}

		//--- Methods needed only for the first initialize of modules:
		private List<Module> GetModulesAvailableForSelectedDevice()
		{
			// Gives an empty list until both a patient panel instance and a required device are
			// known.
			return (Model?.InstanceToBeUsed == null || Model?.Segment?.DeviceRequired == null) ? new List<Module>() : Module.GetModulesAvailableForSelectedInstanceAndDevice(Model.InstanceToBeUsed, Model.Segment.DeviceRequired.Id);
		}

		private void SelectModulesPresentedAtStart()
		{
			// The first module is treated as the base pack; every other module starts unselected.
			if (AtStartShowBasePackOnly)
			{
				foreach (var availableModule in AvailableModules)
				{
					availableModule.IsSelected = false;
				}
				var basePackModule = AvailableModules.FirstOrDefault();
				if (basePackModule != null)
				{
					basePackModule.IsSelected = true;
				}
			}
		}

		private bool AtStartShowBasePackOnly
		{
			get
			{
				// True only for an unspecified instance with a device and more than one module,
				// e.g. three modules gives true and a single module gives false.
				return (Model?.InstanceToBeUsed?.IsUnspecifiedInstance ?? false) &&
					(Model?.Segment?.DeviceRequired != null)
					&& (AvailableModules.Count > 1);
			}
		}
		//---

		public async void Initialize(object model, string visualStateName = null)
		{
			//--- First initialize of modules
			Model = (WorkoutSegmentCreatorModel)model;
			// Clears the filters before AvailableModules is replaced, so the flags cleared belong
			// to the previous list.
			ResetFilters();
			AvailableModules = GetModulesAvailableForSelectedDevice();
			SelectModulesPresentedAtStart();
			// New type objects are created, so no type filter carries over from an earlier visit.
			AvailableTaskTypes = new ObservableCollection<TherapeuticTaskType>(new List<TherapeuticTaskType>
			{
				new TherapeuticTaskType(TherapeuticTaskTypes.Special),
				new TherapeuticTaskType(TherapeuticTaskTypes.Continual)
			});
			// ---
			_noTasksAdded = 0;
			// With the base-pack rule on, the menu opens with that pack selected; with it off, the
			// false setter clears every module selection.
			IsFilterMenuVisible = AtStartShowBasePackOnly;
			RaisePropertyChanged("NoTasksAdded");
			RaisePropertyChanged("IsCreateButtonVisible");
			// The list is loaded only after the model, filters and counter are all set, since the
			// query and the player-mode filter read them.
			await getAvailableCategories(Model.Segment);
			navigationService.RequestMenuRefresh();
		}

		private void ResetFilters()
		{
			AvailableTaskTypes.ForEach(t => t.IsSelected = false);
			AvailableModules.ForEach(m => m.IsSelected = false);
			ByTaskNameFilter = string.Empty;
			RaisePropertyChanged("AvailableTaskTypes");
			RaisePropertyChanged("AvailableModules");
		}

		private void unselectAllTherapeuticTaskFactories()
		{
			foreach (var cat in Categories)
			{
				foreach (var ttf in cat.TherapeuticTaskFactories)
				{
					ttf.IsSelected = false;
				}
			}
		}

		/// <summary>
		/// Removes factories whose player mode is not allowed, then any category left empty; ToList
		/// takes a snapshot so the collection is not changed while it is being enumerated.
		/// </summary>
		private void filterTasksByPlayerMode(ObservableCollection<Category> tasks, List<TherapeuticTaskPlayerModes> allowedPlayerModes)
		{
			foreach (var cat in tasks)
			{
				foreach (var ttf in cat.TherapeuticTaskFactories.Where(ttf => !allowedPlayerModes.Contains(ttf.TherapeuticTask.PlayerMode)).ToList())
					cat.TherapeuticTaskFactories.Remove(ttf);
			}
			foreach (var cat in tasks.Where(cat => cat.TherapeuticTaskFactories.Count == 0).ToList())
				tasks.Remove(cat);
		}

		private void filterTasksByTaskName(ObservableCollection<Category> categories, string byTaskNameFilter)
		{
			foreach (var cat in categories)
			{
				// A task stays if its name contains the text ignoring case or its id contains it,
				// e.g. "11" keeps tasks 110 and 117; an empty filter keeps everything, but a null
				// one would throw.
				foreach (var ttf in cat.TherapeuticTaskFactories.Where(ttf => !(ttf.TherapeuticTaskName.ToLower().Contains(byTaskNameFilter.ToLower()) || ttf.TherapeuticTask.Id.ToString().Contains(byTaskNameFilter))).ToList())
					cat.TherapeuticTaskFactories.Remove(ttf);
			}
			foreach (var cat in categories.Where(cat => cat.TherapeuticTaskFactories.Count == 0).ToList())
				categories.Remove(cat);
		}

		private async Task getAvailableCategories(WorkoutSegment segment)
		{
			// The selection is kept before all flags are cleared, so it can be put back into the
			// rebuilt list.
			var originallySelectedTTF = SelectedTherapeuticTaskFactory;

			unselectAllTherapeuticTaskFactories();
			try
			{
				var tasks = new ObservableCollection<Category>();
				// Each entry pairs a category id with its task ids, which the Category constructor
				// filters further.
				var categories = await therapistService.GetTherapeuticTaskCategories(segment, segment.DeviceRequired, SelectedModules, SelectedTaskTypes);
				foreach (var cat in categories)
				{
					var category = new Category(cat.Key, cat.Value, segment, Model.InstanceToBeUsed, Key, Model.PatientResults);
					// Categories whose tasks were all filtered out are not shown.
					if (category.TherapeuticTaskFactories.Count > 0)
					{
						tasks.Add(category);
					}
				}
				var allowedPlayerModes = new List<TherapeuticTaskPlayerModes>();
				// One player allows one-player and locked tasks, two players allow two-player and
				// locked tasks; any other count leaves the list empty and removes every task.
				if (Model.NumberOfPlayers == 1)
				{
					allowedPlayerModes.Add(TherapeuticTaskPlayerModes.OnePlayer);
					allowedPlayerModes.Add(TherapeuticTaskPlayerModes.OnePlayerOrMoreEqualLocked);
				}
				else if (Model.NumberOfPlayers == 2)
				{
					allowedPlayerModes.Add(TherapeuticTaskPlayerModes.TwoPlayers);
					allowedPlayerModes.Add(TherapeuticTaskPlayerModes.OnePlayerOrMoreEqualLocked);
				}

				filterTasksByTaskName(tasks, _byTaskNameFilter);
				filterTasksByPlayerMode(tasks, allowedPlayerModes);
				Categories = tasks;
			}
			catch (EvvanorException)
			{
				return;
			}
			foreach (var cat in Categories)
			{
				foreach (var ttf in cat.TherapeuticTaskFactories)
				{
					// With no earlier selection, the first factory found is the one restored,
					// which selects the first task.
					if (originallySelectedTTF == null)
						originallySelectedTTF = ttf;
					// The restored factory must belong to a task for the same device; it then
					// takes the place of its freshly built copy at the same index, keeping its
					// settings.
					if ((originallySelectedTTF.TherapeuticTask.Parent.DeviceRequired.Id == segment.DeviceRequired.Id) && (ttf.TherapeuticTask.Id == originallySelectedTTF.TherapeuticTask.Id))

					{
						int index = cat.TherapeuticTaskFactories.IndexOf(ttf);
						cat.TherapeuticTaskFactories.RemoveAt(index);
						originallySelectedTTF.IsSelected = true;
						cat.TherapeuticTaskFactories.Insert(index, originallySelectedTTF);
						break;
					}
				}
			}
			// If nothing could be restored, the first factory of the first category is selected,
			// when one exists.
			if (SelectedTherapeuticTaskFactory == null)
			{
				var firstCat = Categories.FirstOrDefault();
				if (firstCat != null)
				{
					var firstTTF = firstCat.TherapeuticTaskFactories.FirstOrDefault();
					if (firstTTF != null)
					{
						firstTTF.IsSelected = true;
					}
				}
			}
			RaisePropertyChanged("IsAnyTherapeuticTaskFactorySelected");
			RaisePropertyChanged("SelectedTherapeuticTaskFactory");
		}

		public static WorkoutSegmentCreatorViewModel GenerateViewModelWithTasksAdded(int noTasksAdded)
		{
			// Builds the sample view model and appends the given number of clones of its selected
			// task, setting the counter to match.
			var vm = new WorkoutSegmentCreatorViewModel();
			for (var i = 0; i < noTasksAdded; i++)
			{
				var clonedTask = vm.SelectedTherapeuticTaskFactory.TherapeuticTask.Clone();
				vm.Model.Segment.Tasks.Add(clonedTask);
			}
			vm._noTasksAdded = noTasksAdded;
			vm.RaisePropertyChanged("NoTasksAdded");
			return vm;
		}
		#endregion

		#region IViewModel Members

		void IViewModel.OnNavigatedBack()
		{
			// Forwards the interface call to the base view model's handler.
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

		#endregion
	}
}
