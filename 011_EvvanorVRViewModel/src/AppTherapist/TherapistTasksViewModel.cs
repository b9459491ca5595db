/*
 * Loads a therapist's tasks from a service, attaches patient display names, filters them by search
 * text, and splits the result into any-time, overdue, today and up to four later-day collections
 * for binding. The service constructor builds the commands. Initialize clears the filter and calls
 * getTherapistTasks, which stores the full list in allDownloadedTasks and then calls FilterTasks,
 * which rebuilds the collections and calls fillDailyTasks for the day columns. FilterTasks and
 * fillDailyTasks assign new collection instances to the backing fields, so each raises property
 * change notifications afterwards so that bindings pick up the new instances. The bool constructor
 * fills the same collections from generated sample tasks, without any service.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Helpers;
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
	public class TherapistTasksViewModel : BaseViewModel, IViewModel
	{
		private bool _isBusy;
		#region Properties & Fields - Non-Public
		private IDialogService _dialogService;
		private INavigationService navigationService;
		private ITherapistService therapistService;

		private ObservableCollection<TherapistTask> _anyTimeTasks = new ObservableCollection<TherapistTask>();
		private ObservableCollection<TherapistTask> _overdueTasks = new ObservableCollection<TherapistTask>();
		private ObservableCollection<PatientLight> _patientLights = new ObservableCollection<PatientLight>();
		/// <summary>
		/// Five slots: index 0 holds today's tasks and indexes 1 to 4 hold the next distinct
		/// planned dates after today. fillDailyTasks replaces the whole list.
		/// </summary>
		private List<ObservableCollection<TherapistTask>> _tasksForDays = new List<ObservableCollection<TherapistTask>>() { new ObservableCollection<TherapistTask>(), new ObservableCollection<TherapistTask>(), new ObservableCollection<TherapistTask>(), new ObservableCollection<TherapistTask>(), new ObservableCollection<TherapistTask>() };
		/// <summary>
		/// Header dates for slots 1 to 4, where entry n-1 belongs to TasksForDay n. The number of
		/// entries decides which columns are visible. The four initial MinValue entries make all
		/// four columns report visible until the first fill.
		/// </summary>
		private List<DateTime> _dates = new List<DateTime>() { DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue };
		private TherapistTask _selectedTask;
		private bool _isFilterMenuVisible;
		private string _byNameFilter;
		#endregion


		/// <summary>
		/// The last full list from the service, ordered by DatePlanned descending. FilterTasks
		/// reads it, so searching does not call the server again. It stays null until the first
		/// load, and FilterTasks returns early while it is null.
		/// </summary>
		private ObservableCollection<TherapistTask> allDownloadedTasks;


		#region Constructors
		/// <summary>
		/// Creates no services and no commands. Builds sample tasks and picks fakeTask2 or
		/// fakeTask1 as the selection depending on the flag.
		/// </summary>
		public TherapistTasksViewModel(bool selectTaskForToday = false)
		{
			_dialogService = InstanceFactory.GetInstance<IDialogService>();

			ObservableCollection<TherapistTask> allTasks = new ObservableCollection<TherapistTask>();
			var fakeResearch = ResearchViewModel.FakeResearch();

			var fakeTask1 = TherapistTask.FakeResearchTask(fakeResearch.ID, "johndoe5285", TaskTypes.TaskAnalisys);
			fakeTask1.IsAnyDateTask = true;
			allTasks.Add(fakeTask1);

			var fakeTask2 = TherapistTask.FakeResearchTask(fakeResearch.ID, "johndoe5285", TaskTypes.Research);
			fakeTask2.IsAnyDateTask = false;
			// ID doubles as a timestamp here because fillDailyTasks orders by ID and compares it
			// with DateTime.Today.Ticks.
			fakeTask2.ID = DateTime.Now.Ticks;
			allTasks.Add(fakeTask2);

			if (selectTaskForToday)
				SelectedTask = fakeTask2;
			else
				SelectedTask = fakeTask1;

			for (int i = 0; i < 15; i++)
			{
				var fakeTask = TherapistTask.Fake();
				// Integer division spreads the samples over five days: i 0–2 fall today, 3–5 fall
				// one day ahead, and 12–14 fall four days ahead. Each i divisible by 3 (0, 3, 6,
				// 9, 12) is marked any-date.
				fakeTask.ID = DateTime.Now.AddDays(i / 3).Ticks;
				if (i % 3 == 0)
					fakeTask.IsAnyDateTask = true;
				allTasks.Add(fakeTask);
			}

			for (int i = 0; i < 2; i++)
			{
				var fakeTask = TherapistTask.Fake();
				fakeTask.ID = DateTime.Now.AddDays(i).Ticks;
				fakeTask.IsAnyDateTask = true;
				fakeTask.TaskType = TaskTypes.TaskAnalisys.ToString();
				allTasks.Add(fakeTask);
			}

			for (int i = 0; i < 2; i++)
			{
				var fakeTask = TherapistTask.Fake();
				// Gives IDs from 10 and 9 days ago. fillDailyTasks drops these because their ID is
				// below today's ticks.
				fakeTask.ID = DateTime.Now.AddDays(i - 10).Ticks;
				fakeTask.TaskType = TaskTypes.Research.ToString();
				allTasks.Add(fakeTask);
			}

			fillDailyTasks(allTasks);


			allTasks.Where(x => x.IsAnyDateTask).ToList().ForEach(x=>AnyTimeTasks.Add(x));
			// A task that is both any-date and overdue lands in both lists.
			allTasks.Where(x => x.TaskState == TherapistTask.TherapistTaskState.overdue).ToList().ForEach(x => OverdueTasks.Add(x));

			RaisePropertyChanged(() => AnyTimeTasks);
			RaisePropertyChanged(() => OverdueTasks);
		}
		/// <summary>
		/// Used at runtime. Commands exist only after this constructor runs.
		/// </summary>
		public TherapistTasksViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
		{
			this.navigationService = navigationService;
			this._dialogService = dialogService;
			this.therapistService = therapistService;

			initializeCommands();


			RegisterMe(this);
		}
		#endregion
		public bool IsBusy
		{
			get
			{
				return _isBusy;
			}
			set
			{
				_isBusy = value;
				RaisePropertyChanged(() => IsBusy);
			}
		}

		public string SubTitle => string.Empty;
		/// <summary>
		/// Looks up the localized title text by key through the dialog service.
		/// </summary>
		public string Title => _dialogService.GetText("therapistsTasks");

		#region Commands
		public RelayCommand BackCommand { get; set; }
		public RelayCommand<TherapistTask> InvokeTaskCommand { get; set; }
		public RelayCommand<TherapistTask> RemoveTaskCommand { get; set; }
		public RelayCommand<TherapistTask> ChangeSelectionCommand { get; set; }
		public RelayCommand ShowFilterMenuCommand { get; set; }
		public RelayCommand CloseFilterMenuCommand { get; set; }
		public RelayCommand FilterElementsByNameCommand { get; set; }

		#endregion

		#region Properties - Public
		public ObservableCollection<TherapistTask> AnyTimeTasks
		{
			get
			{
				if (_anyTimeTasks == null)
				{
					_anyTimeTasks = new ObservableCollection<TherapistTask>();
				}

				return _anyTimeTasks;
			}
		}
		public bool AreThereAnyOverdueTasks => OverdueTasks.Count > 0;
		public bool AreThereAnyAnyTimeTasks => AnyTimeTasks.Count > 0;
		/// <summary>
		/// Future means slots 1 to 4. Today's slot 0 is reported separately below.
		/// </summary>
		public bool AreThereAnyPlannedForFutureTasks => TasksForDay1.Count > 0 || TasksForDay2.Count > 0 || TasksForDay3.Count > 0 || TasksForDay4.Count > 0;
		public bool AreThereAnyPlannedForTodayTasks => TasksForDay0.Count > 0;
		//OverdueTasks
		public ObservableCollection<TherapistTask> OverdueTasks
		{
			get
			{
				if (_overdueTasks == null)
				{
					_overdueTasks = new ObservableCollection<TherapistTask>();
				}

				return _overdueTasks;
			}
		}
		//Day 0
		public ObservableCollection<TherapistTask> TasksForDay0
		{
			get
			{
				if (_tasksForDays[0] == null)
				{
					_tasksForDays[0] = new ObservableCollection<TherapistTask>();
				}

				return _tasksForDays[0];
			}
		}
		//Day 1
		public ObservableCollection<TherapistTask> TasksForDay1
		{
			get
			{
				if (_tasksForDays[1] == null)
				{
					_tasksForDays[1] = new ObservableCollection<TherapistTask>();
				}

				return _tasksForDays[1];
			}

		}
		//Day 2
		public ObservableCollection<TherapistTask> TasksForDay2
		{
			get
			{
				if (_tasksForDays[2] == null)
				{
					_tasksForDays[2] = new ObservableCollection<TherapistTask>();
				}

				return _tasksForDays[2];
			}
		}
		//Day 3
		public ObservableCollection<TherapistTask> TasksForDay3
		{
			get
			{
				if (_tasksForDays[3] == null)
				{
					_tasksForDays[3] = new ObservableCollection<TherapistTask>();
				}

				return _tasksForDays[3];
			}

		}
		//Day 4
		public ObservableCollection<TherapistTask> TasksForDay4
		{
			get
			{
				if (_tasksForDays[4] == null)
				{
					_tasksForDays[4] = new ObservableCollection<TherapistTask>();
				}

				return _tasksForDays[4];
			}
		}
		// Dates
		public string TaskDates1
		{
			get
			{
				// Returns null when fewer dates exist than this column needs. For example, with
				// two future dates TaskDates1 and TaskDates2 return text while TaskDates3 and
				// TaskDates4 return null.
				if (_dates.Count <= 0)
					return null;
				return StaticHelpers.DateToShortDayMonthFormat(_dates[0], _dialogService).ToUpper();
			}
		}
		public string TaskDates2
		{
			get
			{
				if (_dates.Count <= 1)
					return null;
				return StaticHelpers.DateToShortDayMonthFormat(_dates[1], _dialogService).ToUpper();
			}
		}
		public string TaskDates3
		{
			get
			{
				if (_dates.Count <= 2)
					return null;
				return StaticHelpers.DateToShortDayMonthFormat(_dates[2], _dialogService).ToUpper();
			}
		}
		public string TaskDates4
		{
			get
			{
				if (_dates.Count <= 3)
					return null;
				return StaticHelpers.DateToShortDayMonthFormat(_dates[3], _dialogService).ToUpper();
			}
		}
		/// <summary>
		/// Column n is visible only when _dates has at least n entries. This matches TaskDates n
		/// returning text.
		/// </summary>
		public bool IsColumn1Visible
		{
			get
			{
				if (_dates.Count <= 0)
					return false;
				else
					return true;
			}
		}
		public bool IsColumn2Visible
		{
			get
			{
				if (_dates.Count <= 1)
					return false;
				else
					return true;
			}
		}
		public bool IsColumn3Visible
		{
			get
			{
				if (_dates.Count <= 2)
					return false;
				else
					return true;
			}
		}
		public bool IsColumn4Visible
		{
			get
			{
				if (_dates.Count <= 3)
					return false;
				else
					return true;
			}
		}
		public bool IsAnyTaskSelected => SelectedTask != null;
		/// <summary>
		/// Compares the task's Type with the enum value, not its TaskType string.
		/// </summary>
		public bool IsAnalysisTaskSelected => IsAnyTaskSelected && SelectedTask.Type == TaskTypes.TaskAnalisys;
		public bool IsFilterMenuVisible
		{
			get { return _isFilterMenuVisible; }
			set
			{
				_isFilterMenuVisible = value;
				RaisePropertyChanged(() => IsFilterMenuVisible);
			}
		}
		public string ByNameFilter
		{
			get
			{
				// Never returns null, so FilterTasks can safely lowercase the value passed from
				// this property.
				if (_byNameFilter == null)
				{
					_byNameFilter = string.Empty;
				}

				return _byNameFilter;
			}
			set
			{
				_byNameFilter = value;
				RaisePropertyChanged(() => ByNameFilter);
				RaisePropertyChanged(() => IsByNameFilterOn);
			}
		}
		/// <summary>
		/// True only while the stored text is exactly the empty string. It reads the field, so a
		/// null field reports false.
		/// </summary>
		public bool IsByNameFilterOn => _byNameFilter == string.Empty;
		public TherapistTask SelectedTask
		{
			get { return _selectedTask; }
			// Raises the two selection flags as well, because they are computed from this value.
			set
			{
				_selectedTask = value;
				RaisePropertyChanged(() => SelectedTask);
				RaisePropertyChanged(() => IsAnyTaskSelected);
				RaisePropertyChanged(() => IsAnalysisTaskSelected);
			}
		}
		#endregion

		#region Methods - Public
		/// <summary>
		/// getTherapistTasks is not awaited, so this returns before loading finishes. IsBusy
		/// reports the progress.
		/// </summary>
		public void Initialize(object parameter, string visualStateName = null)
		{
			IsFilterMenuVisible = false;
			ByNameFilter = "";

			getTherapistTasks();
		}
		#endregion

		#region Auxiliary Methods
		private void initializeCommands()
		{
			// Navigates back using this view model's Key.
			BackCommand = new RelayCommand(async () =>
			{
				await navigationService.GoBack(Key);
			});

			// Runs the task, then reloads the list so state changes show. An EvvanorException is
			// swallowed, and finally clears IsBusy on every path.
			InvokeTaskCommand = new RelayCommand<TherapistTask>(async task =>
			{
				IsBusy = true;
				try
				{
					await SharedMethods.RunTherapistTask(task, Key);
					await getTherapistTasks();
				}
				catch (EvvanorException)
				{
					return;
				}
				finally
				{
					IsBusy = false;
				}
			});

			// Removes the task by ID, then reloads. On an EvvanorException, IsBusy is cleared in
			// the catch and again after it.
			RemoveTaskCommand = new RelayCommand<TherapistTask>(async task =>
			{
				IsBusy = true;
				try
				{
					await therapistService.RemoveTherapistTask(task.ID);
					await getTherapistTasks();
				}
				catch (EvvanorException)
				{
					IsBusy = false;
				}			
				IsBusy = false;
			});

			// Ignores null. Flags IsSelected on the matching ID in all seven collections, so a
			// task listed in several collections is highlighted in each one. Raising the
			// collection properties afterwards makes bindings re-read the items.
			ChangeSelectionCommand = new RelayCommand<TherapistTask>(task =>
			{
				if (task != null)
				{
					AnyTimeTasks.ToList().ForEach(x => x.IsSelected = x.ID == task.ID);
					OverdueTasks.ToList().ForEach(x => x.IsSelected = x.ID == task.ID);
					TasksForDay0.ToList().ForEach(x => x.IsSelected = x.ID == task.ID);
					TasksForDay1.ToList().ForEach(x => x.IsSelected = x.ID == task.ID);
					TasksForDay2.ToList().ForEach(x => x.IsSelected = x.ID == task.ID);
					TasksForDay3.ToList().ForEach(x => x.IsSelected = x.ID == task.ID);
					TasksForDay4.ToList().ForEach(x => x.IsSelected = x.ID == task.ID);
					
					SelectedTask = task;

					RaisePropertyChanged(() => AnyTimeTasks);
					RaisePropertyChanged(() => OverdueTasks);
					RaisePropertyChanged(() => TasksForDay0);
					RaisePropertyChanged(() => TasksForDay1);
					RaisePropertyChanged(() => TasksForDay2);
					RaisePropertyChanged(() => TasksForDay3);
					RaisePropertyChanged(() => TasksForDay4);
				}
			});


			// Toggles the menu and clears the search either way, so both opening and closing
			// restore the unfiltered lists.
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

			// Filters with whatever ByNameFilter holds when the command runs.
			FilterElementsByNameCommand = new RelayCommand(async () => await FilterTasks(ByNameFilter));
		}

        /// <summary>
        /// Clears the text first so the command filters with an empty search.
        /// </summary>
        private void ResetFilter() { ByNameFilter = string.Empty; FilterElementsByNameCommand.Execute(null); }

        private async Task getTherapistTasks()
		{
			try
			{
				IsBusy = true;
				await Task.Delay(200);
				// Sorting by DatePlanned descending sets the order of the any-time and overdue
				// lists. fillDailyTasks reorders the day slots by ID.
				var allTasks = (await therapistService.GetTherapistTasks(false))
					.ToList()
					.OrderByDescending(t => t.DatePlanned)
					.ToList();

				allDownloadedTasks = new ObservableCollection<TherapistTask>(allTasks);

				// Rebuilds with an empty search, so all downloaded tasks show regardless of the
				// current ByNameFilter text.
				await FilterTasks("");

				IsBusy = false;
			}
			catch (EvvanorException)
			{
				IsBusy = false;
			}
		}
		private async Task FilterTasks(string search)
		{
			if (allDownloadedTasks == null)
				return;
			// search must not be null.
			search = search.ToLower();
			_anyTimeTasks = new ObservableCollection<TherapistTask>();
			_overdueTasks = new ObservableCollection<TherapistTask>();
			// Fetches patients again only when some task's PatientID is missing from the cached
			// list. For example, with 3 cached patients and a task for a fourth, the whole list is
			// re-requested. Otherwise the cache is reused.
			if (allDownloadedTasks.Any(task => _patientLights.All(pt => pt.ID != task.PatientID)))
			{
				_patientLights = await therapistService.GetPatientLights("", true);
			}
			foreach (TherapistTask task in allDownloadedTasks)
			{
				// Left null when no cached patient matches the task.
				task.PatientDisplayedName = _patientLights.FirstOrDefault(pt => pt.ID == task.PatientID)?.DisplayedName;
			}
			// Case-insensitive match on xData or the patient name. A task without a resolved name
			// can match only through xData.
			var filteredTasks = (allDownloadedTasks.Where(e => e.xData.ToLower().Contains(search) || (e.PatientDisplayedName?.ToLower().Contains(search) ?? false)));

			filteredTasks.Where(x => x.IsAnyDateTask).ToList().ForEach(x => _anyTimeTasks.Add(x));
			filteredTasks.Where(x => x.TaskState == TherapistTask.TherapistTaskState.overdue).ToList().ForEach(x => _overdueTasks.Add(x));

			fillDailyTasks(filteredTasks);

			RaisePropertyChanged(() => AnyTimeTasks);
			RaisePropertyChanged(() => OverdueTasks);
			RaisePropertyChanged(() => AreThereAnyOverdueTasks);
			RaisePropertyChanged(() => AreThereAnyAnyTimeTasks);
			RaisePropertyChanged(() => AreThereAnyPlannedForFutureTasks);
			RaisePropertyChanged(() => AreThereAnyPlannedForTodayTasks);
		}

		/// <summary>
		/// Assumes that ID holds the planned moment in ticks, and that DatePlanned has a midnight
		/// time part for same-day grouping.
		/// </summary>
		private void fillDailyTasks(IEnumerable<TherapistTask> allTasks)
		{
			_tasksForDays = new List<ObservableCollection<TherapistTask>>();
			_tasksForDays.Add(new ObservableCollection<TherapistTask>());
			_tasksForDays.Add(new ObservableCollection<TherapistTask>());
			_tasksForDays.Add(new ObservableCollection<TherapistTask>());
			_tasksForDays.Add(new ObservableCollection<TherapistTask>());
			_tasksForDays.Add(new ObservableCollection<TherapistTask>());
			_dates = new List<DateTime>();


			// Keeps only dated tasks whose ID is at or after today's midnight ticks, ordered by ID
			// ascending. Groups therefore come in order of their earliest ID.
			var visibleTasks = allTasks.OrderBy(x => x.ID).Where(x => !x.IsAnyDateTask && x.ID >= DateTime.Today.Ticks);

			// Needs DatePlanned to equal today's midnight exactly. A time-of-day part would push
			// the task into a later group.
			var allTasksForToday = visibleTasks.Where(e => e.DatePlanned == DateTime.Today);
			_tasksForDays[0] = new ObservableCollection<TherapistTask>(allTasksForToday);

			// GroupBy keeps groups in order of first appearance, so earlier IDs give earlier
			// columns.
			var daysGroups = visibleTasks
							 .Where(e => e.DatePlanned != DateTime.Today)
							 .GroupBy(e => e.DatePlanned);

			// Starts at slot 1 and stops after four groups. For example, with six future dates
			// D1–D6, dates D1–D4 fill slots 1–4 and D5 and D6 are not shown.
			var groupSelector = 1;
			foreach (var day in daysGroups)
			{
				var date = day.Key;
				// The groups already exclude today, so each group's date is added. This keeps
				// _dates entry n-1 aligned with slot n.
				if (date != DateTime.Today)
				{
					_dates.Add(date);
				}
				foreach (var task in day)
				{
					_tasksForDays[groupSelector].Add(task);
				}
				groupSelector++;
				if (groupSelector >= 5)
					break;
			}
			// Slots and dates were replaced, so every dependent property is raised for rebinding.
			RaisePropertyChanged(() => TasksForDay0);
			RaisePropertyChanged(() => TasksForDay1);
			RaisePropertyChanged(() => TasksForDay2);
			RaisePropertyChanged(() => TasksForDay3);
			RaisePropertyChanged(() => TasksForDay4);
			RaisePropertyChanged(() => TaskDates1);
			RaisePropertyChanged(() => TaskDates2);
			RaisePropertyChanged(() => TaskDates3);
			RaisePropertyChanged(() => TaskDates4);
			RaisePropertyChanged(() => IsColumn1Visible);
			RaisePropertyChanged(() => IsColumn2Visible);
			RaisePropertyChanged(() => IsColumn3Visible);
			RaisePropertyChanged(() => IsColumn4Visible);
		}
		#endregion

		#region Interface Implementation - IViewModel
		void IViewModel.OnNavigatedBack()
		{
			base.OnNavigatedBack();

		}

		void IViewModel.OnNavigatingOut()
		{
			base.OnNavigatingOut();
		}
		/// <summary>
		/// Exposes the base Key through the interface.
		/// </summary>
		NavigationKeys IViewModel.Key => Key;
		#endregion
	}
}
