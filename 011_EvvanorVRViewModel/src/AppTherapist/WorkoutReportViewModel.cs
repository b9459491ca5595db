/*
 * Drives one screen that shows a patient's workout either as a live preview, updated from
 * training-room events, or as a stored report, chosen by the visual-state name passed to
 * Initialize. Model holds the WorkoutReport, and SelectedTherapeuticTask is the hub: setting it
 * rebuilds the editable task factory, moves the main-chart selection and rebuilds the small
 * charts. Live events and most commands run refreshModel and then loadCharts, while the
 * IsWaitingFor... flags are raised around each awaited training-room request so incoming updates
 * do not overwrite the view mid-request. The nested JumpSelectorController mirrors the tasks of
 * the currently running segment and sends jump requests for them. Commands and listeners exist
 * only after the four-argument constructor or GetNotRegisteredViewModel has run.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using OxyPlot;
using OxyPlot.Axes;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using Evvanor.Common;
using Evvanor.Common.Server;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Helpers.AnalyzeHelpers;
using Evvanor.VR.ViewModel.Helpers.Utility;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.ViewModel.Models.ChartModels;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;


namespace Evvanor.VR.ViewModel.AppTherapist
{
	/// <summary>
	/// ViewModel ekranu z analizą sesji treningowej.
	/// </summary>
	public class WorkoutReportViewModel : BaseViewModel, IViewModel
	{
		/// <summary>
		/// Panel instance the patient was logged into when Initialize ran in live preview; used for
		/// the title fallback and passed to each new task factory.
		/// </summary>
		PatientPanelInstanceLive _currentPatientPanelInstance;
		INavigationService navigationService;
		IDialogService dialogService;
		ITherapistService therapistService;
		ITrainingRoomService trainingRoomService;

		/// <summary>
		/// Created lazily by the JumpSelector property, first during InitializeCommands, and kept
		/// for the life of this view model.
		/// </summary>
		JumpSelectorController _jumpSelectorController;
		MainChartForWorkoutReportModel _mainChart;
		ObservableCollection<SmallChartModel> _smallCharts;
		WorkoutReportModel _model;
		TherapeuticTaskResults _selectedTherapeuticTask;
		TherapeuticTaskFactory _therapeuticTaskFactory;
		/// <summary>
		/// Busy flag for long operations (printing, analysis, navigation to detail views), bound to
		/// the UI through IsBusy.
		/// </summary>
		bool _isBusy;
		/// <summary>
		/// While true, loadCharts returns without redrawing, so charts are not rebuilt halfway
		/// through a request sent to the patient panel.
		/// </summary>
		bool _isWaitingForActionResult;
		bool _isWaitingForPause;
		bool _isWaitingForTask;
		/// <summary>
		/// While true, refreshModel ignores training-room updates, so a report arriving during a
		/// workout start or replace cannot replace Model.WorkoutReport early.
		/// </summary>
		bool _isWaitingForWorkout;
		bool _isWaitingForStop;
		bool _isWaitingForPreplaySkip;
		/// <summary>
		/// Set only by Initialize; decides the title and subtitle, and whether live events, escapes
		/// and database refreshes apply at all.
		/// </summary>
		WorkoutReportVisualStates actualVisualState;
		/// <summary>
		/// Created by the repeat-research command for LoginAndStartWorkout and cancelled by
		/// BackCommand, so leaving the screen can abort that login.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource;
		/// <summary>
		/// Statistic pairs excluded from the small charts; a statistic is dropped only when both
		/// its category and its numeric type match one entry.
		/// </summary>
		static private List<Tuple<StatisticCategories, int>> listOfStatisticsThatDontDisplaySmallCharts = new List<Tuple<StatisticCategories, int>>()
		{
			new Tuple<StatisticCategories,int>(StatisticCategories.Internal, (int)InternalStatisticType.RequestedToFinishTaskInTime),
			new Tuple<StatisticCategories,int>(StatisticCategories.Internal, (int)InternalStatisticType.ViolatedRhythm1),
			new Tuple<StatisticCategories,int>(StatisticCategories.Internal, (int)InternalStatisticType.ViolatedRhythm2),
			new Tuple<StatisticCategories,int>(StatisticCategories.Internal, (int)InternalStatisticType.ViolatedRhythm3),
			new Tuple<StatisticCategories,int>(StatisticCategories.Internal, (int)InternalStatisticType.Watchdog),
			new Tuple<StatisticCategories,int>(StatisticCategories.Internal, (int)InternalStatisticType.onConnection1),
			new Tuple<StatisticCategories,int>(StatisticCategories.Internal, (int)InternalStatisticType.onConnection2),
			new Tuple<StatisticCategories,int>(StatisticCategories.Internal, (int)InternalStatisticType.receiveAndSendDataOnConnection)
		};

		/// <summary>
		/// Set when a task parameter change is reported, and consumed and cleared by
		/// CheckIfParametersCouldBeUnified on the next task selection.
		/// </summary>
		private bool _checkIfCanUnifyParameterFlag;
		/// <summary>
		/// Created on first use through ParameterUnificationActionModel; holds the pending
		/// parameter-unification state between a parameter change and the unify command.
		/// </summary>
		private TherapeuticTaskParameterUnificationActionModel _parameterUnificationActionModel;

		/// <summary>
		/// Lista dostępnych czasów trwania preplay'a
		/// </summary>
		public LinkedList<PreplayDurationPreset> PreplayDurationOptions = new LinkedList<PreplayDurationPreset>(
			Enum.GetValues(typeof(PreplayDurationPreset)).Cast<PreplayDurationPreset>().ToList());

		/// <summary>
		/// Fallback returned by ActionButtonTexts and counted by IsActionButtonsActive when there
		/// is no model, no training-room service or no logged-in panel.
		/// </summary>
		private List<string> _actionButtonTexts = new List<string>();
		/// <summary>
		/// Serializes the background small-chart rebuilds in drawDataToSmallCharts when several
		/// selections happen close together.
		/// </summary>
		private object locker = new object();

		/// <summary>
		/// Konstruktor
		/// </summary>
		public WorkoutReportViewModel()
		{
			// Only the dialog service is resolved here; no commands, listeners or messenger
			// registrations are set up, so the static factories below get a display-only instance.
			dialogService = InstanceFactory.GetInstance<IDialogService>(null);
		}

		/// <summary>
		/// Konstruktor
		/// </summary>
		public WorkoutReportViewModel(
			INavigationService navigationService,
			IDialogService dialogService,
			ITherapistService therapistService,
			ITrainingRoomService trainingRoomService)
		{
			this.navigationService = navigationService;
			this.dialogService = dialogService;
			this.therapistService = therapistService;
			this.trainingRoomService = trainingRoomService;
			// Commands are created first, and creating them builds JumpSelector, whose
			// RefreshModel works with a null Model because it only filters an empty collection.
			InitializeCommands();
			AddTrainingRoomListeners();
			RegisterMessengers();

			// Registering the instance is the only step GetNotRegisteredViewModel leaves out.
			RegisterMe(this);
		}

		/// <summary>
		/// Builds the same fully wired view model as the four-argument constructor, but without
		/// RegisterMe, through the parameterless constructor plus object initializer.
		/// </summary>
		public static WorkoutReportViewModel GetNotRegisteredViewModel(
			INavigationService navigationService,
			IDialogService dialogService,
			ITherapistService therapistService,
			ITrainingRoomService trainingRoomService)
		{
			WorkoutReportViewModel viewModel = new WorkoutReportViewModel()
			{
				navigationService = navigationService,
				dialogService = dialogService,
				therapistService = therapistService,
				trainingRoomService = trainingRoomService
			};

			viewModel.InitializeCommands();
			viewModel.AddTrainingRoomListeners();
			viewModel.RegisterMessengers();

			return viewModel;
		}

		/// <summary>
		/// Builds a display-only view model for a given report with the last task result
		/// preselected; the selection is set before Model, so the setter runs with no running
		/// workout to check.
		/// </summary>
		public static WorkoutReportViewModel GetViewModelWithData(IPatient patient, WorkoutReport wr)
		{
			var viewModel = new WorkoutReportViewModel();
			var twr = new WorkoutReportModel(patient, wr);
			var selectedTask = wr.TherapeuticTasks.LastOrDefault();

			viewModel.SelectedTherapeuticTask = selectedTask;
			viewModel.Model = twr;
			// loadCharts draws nothing if the report has no start time (WorkoutTimeStarted equal
			// to DateTime.MinValue).
			viewModel.loadCharts();

			return viewModel;
		}

		/// <summary>
		/// Builds a view model filled with generated statistics for a sample patient and a sample
		/// template, selecting the first task result rather than the last.
		/// </summary>
		public static WorkoutReportViewModel Fake()
		{
			var vm = new WorkoutReportViewModel();

			var patient = new PatientLight
			{
				ID = "1",
				FirstName = "John",
				LastName = "Doe"
			};

			WorkoutReport wr;
			WorkoutReportModel twr;
			TherapeuticTaskResults selectedTask;

			wr = new WorkoutReport(DateTime.Now.AddDays(-1).Ticks);
			wr.AddStatistics(WorkoutResultsGenerator.Generate(3, DateTime.Now.AddMinutes(4), 80, true), DateTime.Now);
			wr.Workout.ChangeXWorkoutTemplate(CommonResources.sampleWorkoutTemplate3);

			twr = new WorkoutReportModel(patient, wr);
			selectedTask = wr.TherapeuticTasks.FirstOrDefault();

			vm.SelectedTherapeuticTask = selectedTask;
			vm.Model = twr;
			vm.loadCharts();

			return vm;
		}

		/// <see cref="IViewModel.Key"/>
		NavigationKeys IViewModel.Key { get { return Key; } }

		/// <summary>
		/// Tytuł ekranu
		/// </summary>
		public string Title
		{
			get
			{
				// In live preview the title is the patient's displayed name plus the machine name
				// of the panel they are logged into. The report states show the localized "report"
				// text in upper case.
				switch (actualVisualState)
				{
					case WorkoutReportVisualStates.LivePreview:
						if (Model == null)
							return "";

						// With a training-room service the patient and panel are looked up fresh;
						// without one, the panel stored by Initialize is used.
						if (trainingRoomService != null)
						{
							var patient = trainingRoomService.TrainingRoom.FindPatient(Model.Patient.ID);
							if (patient == null)
								return "";

							var ppi = trainingRoomService.TrainingRoom.WhereIsLoggedIn(patient.ID);
							return patient.DisplayedName + " (" + ppi.PatientPanelInstance.MachineName + ")";
						}

						return Model.Patient.DisplayedName + " (" + CurrentPatientPanelInstance.PatientPanelInstance.MachineName + ")";
					case WorkoutReportVisualStates.Report:
					case WorkoutReportVisualStates.ReportPreview:
					case WorkoutReportVisualStates.ResearchReportPreview:
						return dialogService.GetText("report").ToUpper();
					default:
						return "Unknown";
				}
			}
		}

		/// <summary>
		/// Podtytuł ekranu
		/// </summary>
		public string SubTitle
		{
			get
			{
				// In the report states the subtitle joins the template name and the long-format
				// start date, for example "Template, <date>"; an empty template name still leaves
				// the comma.
				switch (actualVisualState)
				{
					case WorkoutReportVisualStates.LivePreview:
						return dialogService.GetText("livePreview").ToLower();
					case WorkoutReportVisualStates.Report:
					case WorkoutReportVisualStates.ReportPreview:
					case WorkoutReportVisualStates.ResearchReportPreview:
						if (Model?.WorkoutReport == null)
							return "";

						return Model.WorkoutReport?.Workout?.WorkoutTemplate?.Name + ", "
							+ StaticHelpers.DateToLongFormat(Model.WorkoutReport.WorkoutTimeStarted);
					default:
						return "Unknown";
				}
			}
		}

		#region Commands

		/// <summary>
		/// Polecenie służące do wrócenia do poprzedniego ekranu
		/// </summary>
		public RelayCommand BackCommand { get; set; }

		/// <summary>
		/// Polecenie wykonujące akcje po załadowaniu ekranu
		/// </summary>
		public RelayCommand OnLoadCommand { get; set; }

		/// <summary>
		/// Polecenie otwierające okno edycji zadania
		/// </summary>
		public RelayCommand ModifyWorkoutCommand { get; set; }

		/// <summary>
		/// Polecenie wysyłające rozkaz wystartowania sesji
		/// </summary>
		public RelayCommand StartWorkoutCommand { get; set; }

		/// <summary>
		/// Polecenie wysyłające rozkaz zatrzymania sesji
		/// </summary>
		public RelayCommand StopWorkoutCommand { get; set; }

		/// <summary>
		/// Komenda zamjaująca aktualny workout innym.
		/// </summary>
		public RelayCommand ReplaceWorkoutCommand { get; set; }

		/// <summary>
		/// Polecenie służące do wybrania nastepnych wyników zadania terapeutycznego
		/// </summary>
		public RelayCommand SelectNextTTResultsCommand { get; set; }

		/// <summary>
		/// Polecenie służące do wybrania poprzednich wyników zadania terapeutycznego
		/// </summary>
		public RelayCommand SelectPreviousTTResultsCommand { get; set; }

		/// <summary>
		/// Polecenie wysyłające rozkaz pauzowania/odpauzowania sesji
		/// </summary>
		public RelayCommand<string> PauseWorkoutCommand { get; set; }

		/// <summary>
		/// Polecenie przechodzące do następnego zadania terapeutycznego
		/// </summary>
		public RelayCommand JumpToNextTherapeuticTaskCommand { get; set; }

		/// <summary>
		/// Polecenie przechodzące do poprzedniego zadania terapeutycznego
		/// </summary>
		public RelayCommand JumpToPrevTherapeuticTaskCommand { get; set; }

		/// <summary>
		/// Polecenie przechodzące do wybranego zadania terapeutycznego
		/// </summary>
		public RelayCommand<Guid> JumpToSelectedTTCommand { get; set; }

		/// <summary>
		/// Polecenie otwierające okno z możliwościami do wyboru zadań do przeskoczenia
		/// </summary>
		public RelayCommand OpenJumpSelectorCommand { get; set; }

		/// <summary>
		/// Polecenie zmniejszające wartość czasu preplay'a
		/// </summary>
		public RelayCommand PreviousPreplayOptionCommand { get; set; }

		/// <summary>
		/// Polecenie zwiększające wartość czasu preplay'a
		/// </summary>
		public RelayCommand NextPreplayOptionCommand { get; set; }

		/// <summary>
		/// Polecenie do przerwania preplay'a
		/// </summary>
		public RelayCommand SkipPreplayCommand { get; set; }

		/// <summary>
		/// Polecenie otwierające okno szczegółowe dla wybranego wykresu
		/// </summary>
		public RelayCommand<Statistic> GoToDetailedSmallChart { get; set; }

		/// <summary>
		/// Komenda zapisująca aktualnie wykonywany workout jako template.
		/// </summary>
		public RelayCommand SaveAsWorkoutTemplateCommand { get; set; }

		/// <summary>
		/// Komenda powtarzająca workout badawczy dla aktualnie wybranego zadania
		/// </summary>
		public RelayCommand RepeatResearchWorkoutForTherapistTaskCommand { get; set; }

		/// <summary>
		/// Polecenie uruchamiajace video stream
		/// </summary>
		public RelayCommand StartVideoStreamCommand { get; set; }

		/// <summary>
		/// Polecenie zatrzymujące video stream
		/// </summary>
		public RelayCommand StopVideoStreamCommand { get; set; }

		/// <summary>
		/// Command to toggle fullscreen mode
		/// </summary>
		public RelayCommand ToggleFullscreenCommand { get; set; }

		/// <summary>
		/// Command to reset the device
		/// </summary>
		public RelayCommand ResetDeviceCommand { get; set; }

		/// <summary>
		/// Komenda usuwająca aktualnie prezentowany workout
		/// </summary>
		public RelayCommand RemoveWorkoutCommand { get; set; }

		/// <summary>
		/// Command to print all therapeutic tasks summary
		/// </summary>
		public RelayCommand PrintFullSessionReportCommand { get; set; }

		/// <summary>
		/// Polecenie drukujące raport z zadania terapeutycznego
		/// </summary>
		public RelayCommand PrintReportCommand { get; set; }

		/// <summary>
		/// Polecenie odpowiadające za decyzję o możliwości analizy pomiaru
		/// </summary>
		public RelayCommand AnalyzeCommand { get; set; }

		/// <summary>
		/// Polecenie otwierające okno wyniku wideo
		/// </summary>
		public RelayCommand GoToVideoReportCommand { get; set; }

		/// <summary>
		/// Polecenie otwierające przejście do widoku wizualizacji szkieltu
		/// </summary>
		public RelayCommand GoToSkeletonVisualisationCommand { get; set; }

		/// <summary>
		/// Polecenie kopiujące informacje o zadaniu na schowek
		/// </summary>
		public RelayCommand CopyTaskInfoToClipboardCommand { get; set; }

		/// <summary>
		/// Polecenie wywoływane każdorazowo przed i po zmianie rozmiaru wykresu ECG.
		/// Określa nowy właściwy timespan do wyświetlenia
		/// </summary>
		public RelayCommand<double> ECGChartSizeChangedCommand { get; set; }

		/// <summary>
		/// Polecenie wywołujące popup informujący o zadaniu ttf nie pozwalający na edycję parametrów
		/// </summary>
		public RelayCommand ShowNonEditableTaskInfoCommand { get; set; }

		/// <summary>
		/// Polecenie wywołujące popup informujący o workout'cie badawczym nie pozwalający na edycję parametrów
		/// </summary>
		public RelayCommand ShowNonEditableInfoCommand { get; set; }

		/// <summary>
		/// Polecenie serializuje aktualne zadanie terapeutyczne (parametry itp.)
		/// </summary>
		public RelayCommand SerializeTherapeuticTaskCommand { get; set; }

		/// <summary>
		/// Polecenie wysyłające zlecenie na wysłanie rezultatów działania przycisków aplikacji PP.
		/// </summary>
		public RelayCommand<string> SendActionResultRequestCommand { get; set; }

		/// <summary>
		/// Asks whether the last changed parameter should be copied to the matching tasks of the
		/// running segment and, if so, sends the updated template.
		/// </summary>
		public RelayCommand UnifyTasksParameterCommand { get; set; }

		#endregion

		#region Properties

		/// <summary>
		/// Model widoku patnetów
		/// </summary>
		public WorkoutReportModel Model
		{
			get { return _model; }
			set
			{
				// AreReportsDisabled depends on Model.Patient, so it is re-announced with every
				// model change.
				_model = value;
				RaisePropertyChanged("Model");
				RaisePropertyChanged("AreReportsDisabled");
			}
		}

		/// <summary>
		/// Określa wygląd przycisku Therapeutic Task Factory.
		/// </summary>
		public string TTFVisualState
		{
			get
			{
				// "Default" is returned only when a workout is running, the selected result is the
				// last one, and the factory still holds that task with the same instance id and
				// Config. Any edit that changed the config, or a selection of an older result,
				// gives "Blocked", and BlockTTF forces "Blocked" first.
				if (Model != null && Model.BlockTTF)
					return "Blocked";

				var therapeuticTaskFactory = SelectedTherapeuticTaskFactory;

				if (Model != null && Model.IsAnyWorkoutRunning
					&& therapeuticTaskFactory != null
					&& SelectedTherapeuticTask != null)
				{
					var lastTT = Model.WorkoutReport.TherapeuticTasks.LastOrDefault();
					if (SelectedTherapeuticTask == Model.WorkoutReport.TherapeuticTasks.Last()
						&& therapeuticTaskFactory.TherapeuticTask.InstanceId == lastTT.TherapeuticTask.InstanceId
						&& therapeuticTaskFactory.TherapeuticTask.Config == lastTT.TherapeuticTask.Config)
						return "Default";
				}

				return "Blocked";
			}
		}

		/// <summary>
		/// Określa czy aplikacja jest w trybie zajętym
		/// </summary>
		public bool IsBusy
		{
			get => _isBusy;
			set
			{
				_isBusy = value;
				RaisePropertyChanged(nameof(IsBusy));
			}
		}

		/// <summary>
		/// Określa czy aplikacja oczekuje na wynik zastosowania działania przyciskami PP.
		/// </summary>
		public bool IsWaitingForActionResult
		{
			get { return _isWaitingForActionResult; }
			set
			{
				_isWaitingForActionResult = value;
				RaisePropertyChanged("IsWaitingForActionResult");
			}
		}

		/// <summary>
		/// Określa czy warto skanowac ppi pod kątem dostępnych aktualnie przycisków
		/// </summary>
		public bool IsActionButtonsActive
		{
			get
			{
				// Without a model or service the answer falls back to whether the cached text list
				// is non-empty. Otherwise buttons count only while a workout runs and the
				// patient's panel has reported button data.
				if (Model == null || trainingRoomService == null)
					return _actionButtonTexts.Count > 0;

				if (!Model.IsAnyWorkoutRunning)
					return false;

				var foundPatientLiveInAssignedPPI = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);

				return foundPatientLiveInAssignedPPI?.ButtonsData != null;

			}
		}

		/// <summary>
		/// Teksty przycisków akcji dostępnych w PPI
		/// </summary>
		public List<string> ActionButtonTexts
		{
			get
			{
				// The panel's button data wins over the cached list; a logged-in panel without
				// button data yields a new empty list.
				if (Model?.Patient == null || trainingRoomService == null)
					return _actionButtonTexts;

				var patientPanelInstance = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);

				if (patientPanelInstance == null)
					return _actionButtonTexts;

				return patientPanelInstance.ButtonsData ?? new List<string>();
			}
		}

		/// <summary>
		/// Określa czy istnieje możliwość wykonania operacji
		/// resetowania urządzenia
		/// </summary>
		public bool IsDeviceResetAvailable
		{
			get
			{
				// Looks at the device of the last task result, not the selected one, so the answer
				// follows the task that is actually running.
				var result = Model?.WorkoutReport?.TherapeuticTasks.LastOrDefault();

				if (result == null)
					return false;

				return (result.Device).IsResetAvailable();
			}
		}

		/// <summary>
		/// Określa aktualnie wybrany wynik zadania terapeutycznego na liście
		/// </summary>
		public TherapeuticTaskResults SelectedTherapeuticTask
		{
			get { return _selectedTherapeuticTask; }
			set
			{
				// Any visible unify button is hidden before the selection changes, because its
				// parameter belonged to the previous task.
				TherapeuticTaskParameterUnificationActionModel.CallForHidingUnifyButton();

				_selectedTherapeuticTask = value;
				RaisePropertyChanged("SelectedTherapeuticTask");
				RaisePropertyChanged("IsAnyTherapeuticTaskSelected");
				RaisePropertyChanged("CanChangeTask");
				RaisePropertyChanged("IsSelectedTTGoodToPrint");
				RaisePropertyChanged("IsPreplayHeaderVisible");
				RaisePropertyChanged(nameof(IsSelectedTaskToAnalizys));
				RaisePropertyChanged(nameof(HasSelectedTaskVideoReport));
				RaisePropertyChanged(nameof(HasSelectedTaskSkeletonData));

				// Clearing the selection also drops the pending unification, and no factory, chart
				// or busy state is touched.
				if (value == null)
				{
					ParameterUnificationActionModel.ClearUnificationAction();
					return;
				}

				IsBusy = true;

				try
				{
					var task = _selectedTherapeuticTask.TherapeuticTask;

					// During a running workout the task is rebuilt from its serialized form under
					// the segment of the live template that holds the same instance id. The
					// factory then edits a new object tied to that segment rather than the
					// result's own task.
					if (Model?.WorkoutReport?.Workout != null && Model.IsAnyWorkoutRunning)
					{
						var workoutTemplate = Model.WorkoutReport.Workout.WorkoutTemplate;

						if (workoutTemplate != null)
						{
							foreach (var segment in workoutTemplate.Segments)
							{
								if (segment.Tasks.Any(e => e.InstanceId == task.InstanceId))
								{
									task = new TherapeuticTask(
										segment,
										task.Serialize()
									);
									break;
								}
							}
						}
					}

					// Replacing the factory moves the Changed and parameter listeners from the old
					// factory to the new one through the SelectedTherapeuticTaskFactory setter.
					SelectedTherapeuticTaskFactory = new TherapeuticTaskFactory(task, Key, CurrentPatientPanelInstance?.PatientPanelInstance)
					{
						CanChangeTaskByClickingOnTTLogo = true
					};

					MainChart?.SelectTask(_selectedTherapeuticTask);
					// Starts a background rebuild that is not awaited, so the small charts may
					// still be building when this setter returns.
					drawDataToSmallCharts();
					RefreshTTFLook();

					// Only does work if a parameter change set the flag since the last check; the
					// check then runs against the running segment.
					CheckIfParametersCouldBeUnified();
				}
				catch (Exception ex)
				{
					// Failures are logged and swallowed; the unification state is cleared and
					// IsBusy is still reset below.
					ExceptionHandler.Handle(ex, "WRVM.STT");
					ParameterUnificationActionModel.ClearUnificationAction();
				}
				IsBusy = false;
			}
		}

		/// <summary>
		/// Czy wybrane zadanie nadaje się do wydruku raportu
		/// </summary>
		public bool IsSelectedTTGoodToPrint => IsAnyTherapeuticTaskSelected
			&& (SelectedTherapeuticTask.TherapeuticTask.TaskType != TherapeuticTaskTypes.Evaluation
				|| !SelectedTherapeuticTask.IsIncomplete);

		/// <summary>
		/// Zwraca wartość true jeżeli wybrano jakiekolwiek zadanie
		/// </summary>
		public bool IsAnyTherapeuticTaskSelected => SelectedTherapeuticTask != null;

		/// <summary>
		/// Czy wybrane zadanie można analizować
		/// </summary>
		public bool IsSelectedTaskToAnalizys => SelectedTherapeuticTask?.CanBeAnalyzed ?? false;
		/// <summary>
		/// Both flags read false when nothing is selected.
		/// </summary>
		public bool HasSelectedTaskVideoReport => SelectedTherapeuticTask?.IsForVideoReport ?? false;
		public bool HasSelectedTaskSkeletonData => SelectedTherapeuticTask?.HasSkeletonData ?? false;

		/// <summary>
		/// Zwraca wartość mogąca określić czy istnieje możliwość zmiany parametrów aktualnego zadania
		/// </summary>
		public bool CanChangeTask
		{
			get
			{
				// Any selected task other than a VirtualTest can be changed; IsWaitingForTask
				// re-announces this property but does not enter the result.
				if (IsAnyTherapeuticTaskSelected && SelectedTherapeuticTask.TherapeuticTask.TaskType != TherapeuticTaskTypes.VirtualTest)
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Czy pauza jest aktywna lub dezaktywowana
		/// </summary>
		public bool IsPauseActive => Model?.WorkoutReport?.Pauses.LastOrDefault(e => e.Type == PauseTypes.Pause)
			?.GetHasTimeModifyingPauseState(Model.WorkoutReport.TherapeuticTasks.LastOrDefault()) ?? false;

		/// <summary>
		/// Czy oczekiwanie na zmianę stanu pauzy jest aktywne
		/// </summary>
		public bool IsWaitingForPause
		{
			get { return _isWaitingForPause; }
			set
			{
				_isWaitingForPause = value;
				RaisePropertyChanged("IsWaitingForPause");
			}
		}

		/// <summary>
		/// Czy oczekiwanie na wykonanie zadania jest aktywne
		/// </summary>
		public bool IsWaitingForTask
		{
			// Set while a task change or jump request is in flight; JumpSelectorController sets it
			// too, so the task controls can be disabled during the request.
			get { return _isWaitingForTask; }
			set
			{
				_isWaitingForTask = value;
				RaisePropertyChanged("IsWaitingForTask");
				RaisePropertyChanged("CanChangeTask");
			}
		}

		/// <summary>
		/// Czy oczekiwanie na przerwanie preplay'a jest aktywne
		/// </summary>
		public bool IsWaitingForPreplaySkip
		{
			get { return _isWaitingForPreplaySkip; }
			set
			{
				_isWaitingForPreplaySkip = value;
				RaisePropertyChanged("IsWaitingForPreplaySkip");
			}
		}

		/// <summary>
		/// Czy oczekiwanie na start workout'a jest aktywne
		/// </summary>
		public bool IsWaitingForWorkout
		{
			get { return _isWaitingForWorkout; }
			set
			{
				_isWaitingForWorkout = value;
				RaisePropertyChanged("IsWaitingForWorkout");
			}
		}

		/// <summary>
		/// Czy oczekiwanie na zatrzymanie workout'u jest wlaczone
		/// </summary>
		public bool IsWaitingForStop
		{
			get { return _isWaitingForStop; }
			set
			{
				_isWaitingForStop = value;
				RaisePropertyChanged("IsWaitingForStop");
			}
		}

		/// <summary>
		/// Czy można edytować preplays dla aktualnego workout'u
		/// </summary>
		public bool IsPreplayEditable => !IsResearchWorkout && !IsDementiaWorkout;

		/// <summary>
		/// Czy można przerwać preplay na aktualnym workout'cie
		/// </summary>
		public bool IsPreplaySkipable => !IsResearchWorkout;

		/// <summary>
		/// Czy można modyfikować parametry zadań terapeutycznych
		/// </summary>
		public bool IsEditingParamsBlocked => IsResearchWorkout || IsDementiaWorkout;

		/// <summary>
		/// Czy można przeskakiwać pomiędzy zadaniami terapeutycznymi
		/// </summary>
		public bool IsWorkoutJumpable => !IsResearchWorkout && !IsDementiaWorkout;

		/// <summary>
		/// Czy aktualny workout jest workout'em badawczym
		///</summary>
		public bool IsResearchWorkout => Model?.WorkoutReport?.Workout.IsResearchWorkout ?? false;
		/// <summary>
		/// Read from the workout template; false when there is no report.
		/// </summary>
		public bool IsDementiaWorkout => Model?.WorkoutReport?.Workout.WorkoutTemplate.IsDementiaTemplate ?? false;
		public bool IsReplacingWorkoutPossible
		{
			get
			{
				// Research and dementia workouts can never be replaced; otherwise replacing needs
				// a model with a workout running.
				if (IsResearchWorkout)
					return false;

				if (IsDementiaWorkout)
					return false;

				if (Model == null)
					return false;

				return Model.IsAnyWorkoutRunning;
			}
		}

		/// <summary>
		/// Czy można użyć opcji preplay'a
		/// </summary>
		public bool IsPreplayAvailable
		{
			get
			{
				// Preplay is offered only if at least one segment contains a task of type Main.
				if (Model?.WorkoutReport == null)
					return false;

				return Model.WorkoutReport.Workout
					.WorkoutTemplate.Segments.Any(s => s.Tasks.Any(t => t.TaskType == TherapeuticTaskTypes.Main));
			}
		}

		/// <summary>
		/// Czas trwania preplay'a na workout'cie
		/// </summary>
		public PreplayDurationPreset PreplayDuration => Model?.WorkoutReport?.Workout.PreplayDuration ?? 0;

		/// <summary>
		/// Czy aplikacja działa w trybie Preplay
		/// </summary>
		public bool IsDuringPreplay => Model?.WorkoutReport?.TherapeuticTasks.LastOrDefault()?.IsDuringPreplay ?? false;

		/// <summary>
		/// Czy nagłówek preplay'a jest widoczny
		/// </summary>
		public bool IsPreplayHeaderVisible => IsDuringPreplay 
			&& SelectedTherapeuticTask == Model?.WorkoutReport?.CurrentlyRunningTask;

		/// <summary>
		/// Wybrane zadanie terapeutyczne w stanie do modyfikacji
		/// </summary>
		public TherapeuticTaskFactory SelectedTherapeuticTaskFactory
		{
			get { return _therapeuticTaskFactory; }
			set
			{
				// The pattern match also skips a null previous factory; unsubscribing first keeps
				// old factories from calling back into this view model after they are replaced.
				if (_therapeuticTaskFactory is TherapeuticTaskFactory factory)
				{
					factory.Changed -= _therapeuticTaskFactory_Changed;
					RemoveListenersForParameterChange(factory);
				}

				// Assigns the field and keeps a local copy for the subscription below; null leaves
				// nothing subscribed.
				var task = _therapeuticTaskFactory = value;
				base.RaisePropertyChanged("SelectedTherapeuticTaskFactory");

				if (task != null)
				{
					task.Changed += _therapeuticTaskFactory_Changed;
					AddListenersForParameterChange(task);
				}
			}
		}

		/// <summary>
		/// Wykres główny i informacje dla wybranego zadania terapeutycznego
		/// </summary>
		public MainChartForWorkoutReportModel MainChart
		{
			get { return _mainChart; }
			set
			{
				_mainChart = value;
				base.RaisePropertyChanged("MainChart");
			}
		}

		/// <summary>
		/// Kolekcja wykresów pomniejszych
		/// </summary>
		public ObservableCollection<SmallChartModel> SmallCharts
		{
			get
			{
				// Created on first read so callers can always Clear it, as Initialize does.
				if (_smallCharts == null)
				{
					_smallCharts = new ObservableCollection<SmallChartModel>();
				}

				return _smallCharts;
			}
			set
			{
				// The setter announces only the two derived views. Code that replaces the
				// collection raises SmallCharts itself, as drawDataToSmallCharts does.
				this._smallCharts = value;

				base.RaisePropertyChanged("SmallChartsShort");
				base.RaisePropertyChanged("SmallChartsECG");
			}
		}

		/// <summary>
		/// Kolekcja wykresów pomniejszych bez wykresów EKG
		/// </summary>
		public ObservableCollection<SmallChartModel> SmallChartsShort
		{
			get
			{
				// Each read builds a new filtered collection, so item changes reach the view only
				// when this property is announced again.
				if (_smallCharts == null) return new ObservableCollection<SmallChartModel>();

				return new ObservableCollection<SmallChartModel>(_smallCharts.Where(schm => !(schm is SmallECGChartModel)));
			}
		}

		/// <summary>
		/// Kolekcja pomniejszych wykresów EKG
		/// </summary>
		public ObservableCollection<SmallECGChartModel> SmallChartsECG
		{
			get
			{
				// Keeps only the ECG chart models, which adjustECGTimeSpan and the window-scale
				// handler work on.
				if (_smallCharts == null) return new ObservableCollection<SmallECGChartModel>();

				return new ObservableCollection<SmallECGChartModel>(_smallCharts.OfType<SmallECGChartModel>());
			}
		}

		/// <summary>
		/// Kontroler listy pokazującej zadania do których można się przemieścić
		/// </summary>
		public JumpSelectorController JumpSelector
		{
			get
			{
				// Lazy creation passes this view model as parent, and the controller reads Model
				// and the training-room service through it.
				if (_jumpSelectorController == null)
				{
					_jumpSelectorController = new JumpSelectorController(this);
				}

				return _jumpSelectorController;
			}
		}

		/// <summary>
		/// Odpowiada za informacje czy można otworzyc raporty.
		/// </summary>
		public bool AreReportsDisabled
		{
			get
			{
				// Without a therapist service reports are always allowed. Otherwise a missing
				// patient or therapist disables them, and an anonymous patient disables them
				// unless the therapist is a sandbox user: anonymous with sandbox gives false,
				// anonymous without sandbox gives true.
				if (IsCheckedByBrochureGenerator())
				{
					return false;
				}

				if (Model?.Patient == null || therapistService?.LoggedInTherapist == null)
				{
					return true;
				}

				return Model.Patient.IsAnonymous && !therapistService.LoggedInTherapist.IsSandbox;
			}
		}

		/// <summary>
		/// We want to disable AreReport property when BrochureGenerator is checking ViewModel
		/// </summary>
		private bool IsCheckedByBrochureGenerator() => therapistService == null;

		/// <summary>
		/// Przedział czasu (w sekundach) wyświetlany na wykresach EKG
		/// </summary>
		public double ECGTimeSpanToShow { get; set; }

		/// <summary>
		/// Instancja panelu pacjenta, w której zalogowany jest pacjent
		/// </summary>
		public PatientPanelInstanceLive CurrentPatientPanelInstance
		{
			// Set by Initialize in live preview; it is not updated when the patient moves to
			// another panel.
			get { return _currentPatientPanelInstance; }
			set
			{
				_currentPatientPanelInstance = value;
				RaisePropertyChanged("CurrentPatientPanelInstance");
			}
		}

		/// <summary>
		/// Model akcji ujednolicania parametrów zadań w segmencie
		/// </summary>
		public TherapeuticTaskParameterUnificationActionModel ParameterUnificationActionModel
			=> _parameterUnificationActionModel ?? (_parameterUnificationActionModel = new TherapeuticTaskParameterUnificationActionModel());

		#endregion

		#region Methods

		public void Initialize(object param, string visualStateName = null)
		{
			// The name must match a WorkoutReportVisualStates member; Enum.Parse throws on null or
			// unknown text.
			actualVisualState = (WorkoutReportVisualStates)Enum.Parse(typeof(WorkoutReportVisualStates), visualStateName);
			Model = param as WorkoutReportModel;
			// Chart and selection are reset before loading, so loadCharts below falls back to the
			// last task result of the new report.
			MainChart = null;
			SelectedTherapeuticTask = null;
			SmallCharts.Clear();

			switch (actualVisualState)
			{
				case WorkoutReportVisualStates.LivePreview:
					// Live preview needs a non-null Model with a patient and a training-room
					// service; the latest report is pulled from the training room before the
					// charts are drawn.
					CurrentPatientPanelInstance = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);
					refreshModel(trainingRoomService.TrainingRoom);
					loadCharts();
					break;
				case WorkoutReportVisualStates.Report:
				case WorkoutReportVisualStates.ReportPreview:
				case WorkoutReportVisualStates.ResearchReportPreview:
					loadCharts();
					RaisePropertyChanged("Model");
					break;
			}

			// These derived properties depend on Model and the visual state, which were both
			// replaced above without their own notifications.
			RaisePropertyChanged("IsAnyTherapeuticTaskSelected");
			RaisePropertyChanged("IsSelectedTaskToAnalizys");
			RaisePropertyChanged("CanChangeTask");
			RaisePropertyChanged("IsActionButtonsActive");
			RaisePropertyChanged(nameof(ActionButtonTexts));
			RaisePropertyChanged("IsResearchWorkout");
			RaisePropertyChanged("IsDementiaWorkout");
			RaisePropertyChanged("IsReplacingWorkoutPossible");
			RaisePropertyChanged("IsPreplayAvailable");
			RaisePropertyChanged("IsPreplayEditable");
			RaisePropertyChanged("IsPreplaySkipable");
			RaisePropertyChanged("IsEditingParamsBlocked");
			RaisePropertyChanged("IsWorkoutJumpable");
		}

		public void OnNavigatingOut()
		{
			try
			{
				// Undoes the registration made by OnLoadCommand so window-scale messages stop
				// reaching a screen that is not shown.
				Messenger.Default.Unregister<string>(this, manageRequest);

				// Rebuilds the main and small charts into the backing fields without change
				// notifications, so returning to the screen finds fresh chart objects for the
				// current selection.
				_mainChart = generateNewMainPlotModel();

				if (Model != null && Model.WorkoutReport != null && SelectedTherapeuticTask != null)
					_smallCharts = getSmallCharts(SelectedTherapeuticTask);
				else
					_smallCharts = new ObservableCollection<SmallChartModel>();
			}
			catch (Exception ex)
			{
				// Failures are logged and rethrown to the navigation caller.
				ExceptionHandler.Handle(ex, "WRVM_OnNO()");
				throw;
			}
		}

		public void OnNavigatedBack()
		{
			// Another screen may have changed the shared TTF button look, so it is requested again
			// for this screen's state.
			RefreshTTFLook();
		}

		/// <summary>
		/// Metoda poleca ttf wygląd przycisku na podstawie swojego visual state i therapeutic task który aktualnie jest podlądany.
		/// </summary>
		private void RefreshTTFLook()
		{
			// Publishes TTFVisualState as a string under the token "TTFVisualStateRequest"; the
			// receiver is elsewhere.
			Messenger.Default.Send(TTFVisualState, "TTFVisualStateRequest");
		}

		void AddTrainingRoomListeners()
		{
			// Each handler first checks that this view model is the current screen, because the
			// subscriptions stay in place while other screens are shown.
			trainingRoomService.WorkoutReceived += (patient, e) =>
			{
				if (navigationService.CurrentViewModel != this)
					return;

				// Reports and statistics for other patients, or any event outside live preview,
				// are ignored.
				if (!isEventAddressedHere(patient as PatientLive))
					return;

				refreshModel(trainingRoomService.TrainingRoom);
				loadCharts();
			};

			trainingRoomService.PatientStatisticsReceived += (patient, e) =>
			{
				if (navigationService.CurrentViewModel != this)
					return;

				if (!isEventAddressedHere(patient as PatientLive))
					return;

				refreshModel(trainingRoomService.TrainingRoom);
				loadCharts();
			};

			// When a panel disconnects, the view is left only if this patient is no longer logged
			// in anywhere.
			trainingRoomService.PatientPanelInstanceLost += async (s, e) =>
			{
				if (navigationService.CurrentViewModel != this)
					return;

				if (actualVisualState != WorkoutReportVisualStates.LivePreview)
					return;

				var patientPanelInstance = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);

				if (patientPanelInstance == null)
					await EscapeFromView();
			};

			trainingRoomService.PatientLoggedIn += async (s, e) =>
			{
				if (navigationService.CurrentViewModel != this)
					return;

				if (actualVisualState != WorkoutReportVisualStates.LivePreview)
					return;

				// The sender is a PatientLive; if its parent's patient list contains this view's
				// patient, the preview goes back without showing a message.
				var patientLive = (PatientLive)s;
				if (patientLive.Parent.Patients.Any(p => p.ID == Model.Patient.ID))
				{
					await navigationService.GoBack(Key);
				}
			};

			trainingRoomService.PatientLoggedOut += async (s, e) =>
			{
				if (navigationService.CurrentViewModel != this)
					return;

				if (actualVisualState != WorkoutReportVisualStates.LivePreview)
					return;

				// The sender here is the logged-out patient's id as a string; leaving is triggered
				// when it was any of the patients present when the model was created.
				string idPatient = (string)s;

				if (Model.PatientListAtInit.Any(patient => patient.ID == idPatient))
				{
					await EscapeFromView();
				}
			};

			trainingRoomService.PatientPanelButtonsRecived += (s, e) =>
			{
				if (navigationService.CurrentViewModel != this)
					return;

				if (actualVisualState != WorkoutReportVisualStates.LivePreview)
					return;

				// New button data only changes the action-button bindings, so the charts are not
				// reloaded.
				RaisePropertyChanged("IsActionButtonsActive");
				RaisePropertyChanged("ActionButtonTexts");
			};
		}

		private void RegisterMessengers()
		{
			// Only the EscapeLivePreview message is handled, and only while this view model is
			// current.
			Messenger.Default.Register<NavigateAlternativePathMessages>(this, async request =>
			{
				if (request != NavigateAlternativePathMessages.EscapeLivePreview)
					return;

				if (navigationService.CurrentViewModel != this)
					return;

				await EscapeIfLivePreviewIsLost();
			});
		}

		/// <summary>
		/// Eventhandler służący do obsługi zdarzenia zakończonej zmiany parametrów lub konfiguracji
		/// dla wybranego zadania terapeutycznego, w trakcie wykoniwania workout'u
		/// </summary>
		async void _therapeuticTaskFactory_Changed(object sender, EventArgs<(string, TherapeuticTaskFactory.ChangeSources)> e)
		{
			// Handles a finished edit in the selected task's factory during a workout.
			// e.Value.Item1 is the edited task's instance id as a string; the matching task in a
			// clone of the template gets the factory's task id, control mode and parameters. Only
			// if that changes the task's Config is the cloned template stored and sent to the
			// patient panel.
			TherapeuticTaskFactory therapeuticTaskFactory;

			try
			{
				therapeuticTaskFactory = sender as TherapeuticTaskFactory;
				if (therapeuticTaskFactory == null) return;

				var workoutToBeModified = Model.WorkoutReport.Workout;
				var ppiC = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);

				if (ppiC != null)
				{
					// IsWaitingForActionResult makes loadCharts skip while the update is applied;
					// refreshModel still runs, which the wait loop below relies on.
					IsWaitingForTask = IsWaitingForActionResult = true;

					if (workoutToBeModified != null)
					{
						// Working on a clone means the workout is only changed when
						// ChangeXWorkoutTemplate runs with the new serialized template.
						var workoutTemplate = workoutToBeModified.WorkoutTemplate.Clone();

						foreach (var seg in workoutTemplate.Segments)
						{
							var task = seg.Tasks.FirstOrDefault(t => t.InstanceId.ToString() == e.Value.Item1);

							if (task != null)
							{
								var oldConfig = task.Config;

								// If the factory switched to a different task id, the template
								// entry is converted first so the copied parameters fit the new
								// task.
								if (task.Id != therapeuticTaskFactory.TherapeuticTask.Id)
									task.ReplaceTask(therapeuticTaskFactory.TherapeuticTask.Id);

								var parameters = therapeuticTaskFactory.TherapeuticTask.Serialize().Element("parameters");
								task.ControlModeId = therapeuticTaskFactory.TherapeuticTask.ControlModeId;
								task.LoadParameters(parameters);

								if (task.Config != oldConfig)
								{
									workoutToBeModified.ChangeXWorkoutTemplate(workoutTemplate.Serialize());

									try
									{
										await trainingRoomService.SendWorkoutRequestToTrainingRoom(
											workoutToBeModified,
											ppiC.PatientPanelInstance.GlobalId,
											Model.PatientListAtInit.Select(p => p.ID));

										var startedWaiting = DateTime.Now;

										// Polls every 100 ms until the last task result reports
										// the new Config, because Model.WorkoutReport is replaced
										// by refreshModel as panel updates arrive. The wait ends
										// after about 10 s (about 100 rounds) even without
										// confirmation.
										while (Model.WorkoutReport.TherapeuticTasks.LastOrDefault().TherapeuticTask.Config != task.Config)
										{
											await Task.Delay(100);

											if (DateTime.Now.Subtract(startedWaiting).TotalSeconds > 10)
												break;
										}
									}
									catch (EvvanorException)
									{
										// A failed send clears both flags and stops; the stored
										// template has already been changed.
										IsWaitingForTask = IsWaitingForActionResult = false;
										return;
									}
								}
							}
						}
					}

					IsWaitingForTask = IsWaitingForActionResult = false;
				}
			}
			catch (Exception ex)
			{
				// Other failures are logged, the flags cleared and the exception rethrown; from an
				// async void handler it surfaces on the synchronization context, not to the
				// factory raising the event.
				ExceptionHandler.Handle(ex, "_ttg_Cnd(o s, EA e)");
				IsWaitingForTask = IsWaitingForActionResult = false;
				throw;
			}
		}

		private void AddListenersForParameterChange(TherapeuticTaskFactory task)
		{
			if (task == null)
				return;

			// Parameter changes are only recorded here; the unification check itself waits for the
			// next task selection.
			task.ParameterHasChanged += CallForDelayedParameterUnificationAction; 
			task.Changed += ParameterUnificationActionModel.ClearUnificationActionOnNotSupportedChange;
		}

		private void RemoveListenersForParameterChange(TherapeuticTaskFactory task)
		{
			if (task == null)
				return;

			// Must mirror the subscriptions above exactly, or a replaced factory would keep
			// feeding unification updates.
			task.ParameterHasChanged -= CallForDelayedParameterUnificationAction; 
			task.Changed -= ParameterUnificationActionModel.ClearUnificationActionOnNotSupportedChange;
		}

		private void CallForDelayedParameterUnificationAction(object sender, TherapeuticTaskParameterHasChangedEventArgs e)
		{
			// Events from anything other than a task factory are ignored.
			if (!(sender is TherapeuticTaskFactory))
				return;

			ParameterUnificationActionModel.Update(e);
			_checkIfCanUnifyParameterFlag = true;
		}

		/// <summary>
		/// Sprawdza, czy zmieniony parametr można ujednolicić w zadaniach bieżącego segmentu.
		/// </summary>
		private void CheckIfParametersCouldBeUnified()
		{
			try
			{
				// The flag limits the check to selections that follow a recorded parameter change.
				if (_checkIfCanUnifyParameterFlag)
				{
					ParameterUnificationActionModel.UpdateUnificationAction(GetTasksInCurrentSegment());
				}
			}
			catch (Exception ex)
			{
				// The parameter id is only extra logging context, so a failure while reading it is
				// swallowed.
				string paramId = "";
				try
				{
					paramId = ParameterUnificationActionModel.GetCurrentParameterNameId();
				}
				catch
				{

				}
				ExceptionHandler.Handle(ex, "CIPCBU()", paramId);
			}
			finally
			{
				// Cleared in every case, so one parameter change leads to at most one check.
				_checkIfCanUnifyParameterFlag = false;
			}
		}

		/// <summary>
		/// Zwraca listę zadań z segmentu, w którym znajdowało się zadanie,
		/// dla którego użyto opcji służącej do unifikacji parametrów zadań.
		/// </summary>
		private List<TherapeuticTask> GetTasksInCurrentSegment()
		{
			// Uses the segment currently running in the workout, not the segment of the selected
			// result; any missing link gives an empty list.
			return Model?.WorkoutReport?.CurrentlyRunningSegment?.Tasks ?? new List<TherapeuticTask>();
		}

		async Task EscapeIfLivePreviewIsLost()
		{
			// Only live preview can become stale through logins and logouts, so report screens
			// never leave here.
			if (actualVisualState == WorkoutReportVisualStates.LivePreview
				&& IsPatientNoLongerLoggedIn())
			{
				await EscapeFromView();
			}
		}

		/// <summary>
		/// Asynchronicznie powraca do poprzedniego widoku. Stosowane np w momencie zalogowania
		/// pacjenta do innego PPi lub gdy PPI nie istnieje.
		/// </summary>
		async Task EscapeFromView()
		{
			// Both guards repeat the callers' checks because this is reached from several event
			// handlers and commands.
			if (navigationService.CurrentViewModel != this)
				return;

			if (actualVisualState != WorkoutReportVisualStates.LivePreview)
				return;

			// Navigation happens first and the explanation dialog is shown afterwards.
			await navigationService.GoBack(Key);
			await dialogService.ShowMessage("thereIsNoPatientPanelInstanceDetectedWherePatientIsLoggedIn", "youHaveExitedThePatientsLivePreview", true);
		}

		bool IsPatientNoLongerLoggedIn()
		{
			// The preview is stale when the patient has no panel or the panel's patients differ
			// from PatientListAtInit in either direction. For example, with A and B at init and
			// only A logged in now, the second clause is true; with A, B and C now, the third is
			// true.
			var ppi = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);
			return ppi == null
				|| Model.PatientListAtInit.Any(patient => ppi.Patients.All(p => p.ID != patient.ID))
				|| ppi.Patients.Any(patient => Model.PatientListAtInit.All(p => p.ID != patient.ID));
		}

		/// <summary>
		/// Metoda rysuje jeden duży pomniejszy wykres oraz małe pomniejsze wykresy z danymi użytymi do analizy
		/// </summary>
		void loadCharts()
		{
			try
			{
				// Nothing is drawn for a missing report, a report that has not started (start time
				// equal to DateTime.MinValue) or while an action result is awaited.
				if (Model?.WorkoutReport == null
					|| Model.WorkoutReport.WorkoutTimeStarted == DateTime.MinValue
					|| IsWaitingForActionResult) return;

				// A new main chart is built each time; its selection events feed back into
				// SelectedTherapeuticTask.
				MainChart = generateNewMainPlotModel();
				if (SelectedTherapeuticTask == null)
					SelectedTherapeuticTask = Model.WorkoutReport.TherapeuticTasks.LastOrDefault();

				// ForceSelection is a start time in ticks. Setting the selection already draws the
				// small charts, so they are drawn explicitly only on the other branch; if no task
				// has that start time the selection becomes null.
				if (Model.ForceSelection != 0)
				{
					SelectedTherapeuticTask = Model.WorkoutReport.TherapeuticTasks
						.FirstOrDefault(t => t.TimeStarted.Ticks == Model.ForceSelection);
				}
				else
					drawDataToSmallCharts();
			}
			catch (Exception ex)
			{
				// Any chart failure is shown to the user with the full exception text instead of
				// being propagated.
				dialogService.ShowException(ex.ToString());
			}
		}

		private MainChartForWorkoutReportModel generateNewMainPlotModel()
		{
			var result = new MainChartForWorkoutReportModel(Model?.WorkoutReport);
			// The new chart starts on the current selection, and picking a task on the chart sets
			// the view model's selection through the handler below.
			result.SelectTask(SelectedTherapeuticTask);
			result.SelectedTaskChanged += (sender, e) =>
			{
				SelectedTherapeuticTask = sender as TherapeuticTaskResults;
			};

			return result;
		}

		private void InitializeCommands()
		{
			// Device commands act only on a connected panel where the patient is logged in; a
			// training-room EvvanorException is swallowed with no message.
			ToggleFullscreenCommand = new RelayCommand(async () =>
			{
				try
				{
					var ppiLive = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);

					if (ppiLive != null && ppiLive.IsConnected)
					{
						await trainingRoomService.SendToggleFullscreenRequestToTrainingRoom(ppiLive.PatientPanelInstance.GlobalId);
					}
				}
				catch (EvvanorException)
				{
				}
			});

			ResetDeviceCommand = new RelayCommand(async () =>
			{
				try
				{
					var ppiLive = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);

					if (ppiLive != null && ppiLive.IsConnected)
					{
						await trainingRoomService.SendResetDeviceRequestToTrainingRoom(ppiLive.PatientPanelInstance.GlobalId);
					}
				}
				catch (EvvanorException)
				{
				}
			});

			// These delegates bind to the controller created on first access to JumpSelector.
			JumpToNextTherapeuticTaskCommand = new RelayCommand(JumpSelector.JumpToNextTherapeuticTask);
			JumpToPrevTherapeuticTaskCommand = new RelayCommand(JumpSelector.JumpToPreviousTherapeuticTask);
			JumpToSelectedTTCommand = new RelayCommand<Guid>(JumpSelector.JumpToSelectedTT);
			OpenJumpSelectorCommand = new RelayCommand(() =>
			{
				JumpSelector.IsJumpSelectorVisible = !JumpSelector.IsJumpSelectorVisible;
			});
			PreviousPreplayOptionCommand = new RelayCommand(async () =>
			{
				// Finds the current preset in PreplayDurationOptions and takes the neighbour
				// returned by PreviousCircular, which is then requested from the panel.
				var newVal = PreplayDurationOptions.Find(PreplayDuration).
					PreviousCircular().Value;

				await ChangePreplayDuration(newVal);
			});

			NextPreplayOptionCommand = new RelayCommand(async () =>
			{
				var newVal = PreplayDurationOptions.Find(PreplayDuration).
					NextCircular().Value;

				await ChangePreplayDuration(newVal);
			});

			SkipPreplayCommand = new RelayCommand(async () =>
			{
				// Preplay can be skipped only on a connected panel; the waiting flag covers the
				// send, and success re-announces the preplay bindings.
				var ppiLive = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);

				if (ppiLive != null && ppiLive.IsConnected)
				{
					try
					{
						IsWaitingForPreplaySkip = true;
						await trainingRoomService.SendStopPreplayToTrainingRoom(ppiLive.PatientPanelInstance.GlobalId, Model.Patient.ID);
					}
					catch (EvvanorException)
					{
						IsWaitingForPreplaySkip = false;
						return;
					}
					IsWaitingForPreplaySkip = false;

					RaisePropertyChanged("Model");
					RaisePropertyChanged("IsDuringPreplay");
					RaisePropertyChanged("IsPreplayHeaderVisible");
				}
			});

			GoToDetailedSmallChart = new RelayCommand<Statistic>(async statistic =>
			{
				var selectedChart = SmallCharts.FirstOrDefault(sch => sch.Statistic == statistic);

				// Charts without a time axis, or of the Value type, have no detail view.
				if (selectedChart?.DateTimeAxis == null
					|| selectedChart.Type == SmallChartModel.SmallChartTypes.Value)
					return;

				IsBusy = true;

				var ovm = new DetailedSmallChartModel(Model.Patient, Model.WorkoutReport, SelectedTherapeuticTask, statistic);
				await navigationService.AwaitableNavigate("Views/DetailedSmallChartView.xaml", ovm, Key);
				// After the awaited detail screen closes the small charts are rebuilt, and the
				// preview is checked because the patient may have logged out meanwhile.
				drawDataToSmallCharts();

				IsBusy = false;

				await EscapeIfLivePreviewIsLost();
			});

			SendActionResultRequestCommand = new RelayCommand<string>(async buttonName =>
			{
				// Both waiting flags are set before the panel lookup, so they are also raised
				// briefly when no connected panel is found.
				IsWaitingForTask = IsWaitingForActionResult = true;

				try
				{
					var ppiLive = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);

					if (ppiLive != null && ppiLive.IsConnected)
						await trainingRoomService.SendActionButtonRequestToTrainingRoom(ppiLive.PatientPanelInstance.GlobalId, buttonName);
				}
				catch (EvvanorException)
				{
					IsWaitingForTask = IsWaitingForActionResult = false;
					return;
				}

				IsWaitingForTask = IsWaitingForActionResult = false;
			});

			BackCommand = new RelayCommand(async () =>
			{
				// Stops a pending login-and-start from the repeat-research command before leaving.
				_cancellationTokenSource?.Cancel();
				await navigationService.GoBack(Key);
			});

			OnLoadCommand = new RelayCommand(() =>
			{
				// Paired with the unregistration in OnNavigatingOut. An ECGTimeSpanToShow of 0
				// means no chart width has been measured yet, so the ECG axes are left alone.
				Messenger.Default.Register<string>(this, manageRequest);
				JumpSelector.IsJumpSelectorVisible = false;

				if (ECGTimeSpanToShow != 0)
					adjustECGTimeSpan();
			});

			StartWorkoutCommand = new RelayCommand(async () =>
			{
				// Starts a new workout from the live preview: generator screen, then template
				// editor, then commit and send.
				var ppiLive = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);

				if (ppiLive == null)
				{
					await EscapeFromView();
					return;
				}

				var navModel = new WorkoutGeneratorViewModel.WorkoutGeneratorModel(ppiLive.PatientPanelInstance, Model.Patient);

				WorkoutTemplateModel wbm;
				// Opening the editor again after a cancel sends the user back to the generator;
				// closing the generator without a template ends the command.
				do
				{
					// The number of players follows PatientListAtInit, the patients present at
					// init, not the current panel.
					navModel.NumberOfPlayers = Model.PatientListAtInit.Count();

					await navigationService.AwaitableNavigate("Views/WorkoutGeneratorView.xaml", navModel, WorkoutGeneratorVisualStates.Schedule.ToString(), Key);
					if (navModel.GeneratedWorkoutTemplate == null)
					{
						await EscapeIfLivePreviewIsLost();
						return;
					}

					wbm = new WorkoutTemplateModel(navModel.GeneratedWorkoutTemplate.Clone(), ppiLive.PatientPanelInstance, UserType.Therapist, Model.Patient.ID, PreplayDurationPreset.DisabledByTherapist);
					wbm.NumberOfPlayers = Model.PatientListAtInit.Count();

					await navigationService.AwaitableNavigate("Views/WorkoutTemplateView.xaml", wbm, WorkoutTemplateVisualStates.EditAndStartState.ToString(), Key);

				} while (wbm.CanceledEdit);

				Workout newWorkout;
				// A template that has a parent keeps the parent's planned time as the workout
				// timestamp; otherwise the current time is used.
				if (wbm.WorkoutTemplate.Parent == null)
					newWorkout = new Workout(wbm.WorkoutTemplate.Serialize(), DateTime.Now.Ticks, therapistService.LoggedInTherapist.AdminID, therapistService.LoggedInTherapist.ID, ppiLive.PatientPanelInstance.GlobalId, wbm.PreplayDuration);
				else
					newWorkout = new Workout(wbm.WorkoutTemplate.Serialize(), wbm.WorkoutTemplate.Parent.TimePlanned, therapistService.LoggedInTherapist.AdminID, therapistService.LoggedInTherapist.ID, ppiLive.PatientPanelInstance.GlobalId, wbm.PreplayDuration);

				// The panel is looked up again because the patient may have moved or logged out
				// while the dialogs were open.
				ppiLive = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);
				if (ppiLive == null)
				{
					await EscapeFromView();
					return;
				}

				ClearViewBeforeNewWorkout();

				// The workout was built with the first panel's id, so it is repointed to the panel
				// found just now.
				newWorkout.PatientPanelInstanceId = ppiLive.PatientPanelInstance.GlobalId;
				// With IsWaitingForWorkout set, refreshModel ignores reports until the commit and
				// send finish; the view is refreshed explicitly afterwards.
				IsWaitingForWorkout = IsWaitingForActionResult = true;

				try
				{
					await therapistService.CommitWorkouts(
						new ObservableCollection<Workout> { newWorkout },
						Model.Patient.ID);
					await trainingRoomService.SendWorkoutRequestToTrainingRoom(
						newWorkout,
						ppiLive.PatientPanelInstance.GlobalId,
						Model.PatientListAtInit.Select(p => p.ID));
				}
				catch (EvvanorException)
				{
					IsWaitingForWorkout = IsWaitingForActionResult = false;
					return;
				}

				IsWaitingForWorkout = IsWaitingForActionResult = false;
				refreshModel(trainingRoomService.TrainingRoom);
				loadCharts();
			});

			// Same dialog flow as starting a workout, but the timestamp is always the current time
			// and the running workout is stopped before the new one is sent.
			ReplaceWorkoutCommand = new RelayCommand(async () =>
			{
				var ppiLive = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);

				if (ppiLive == null)
				{
					await EscapeFromView();
					return;
				}

				var navModel = new WorkoutGeneratorViewModel.WorkoutGeneratorModel(ppiLive.PatientPanelInstance, Model.Patient);

				WorkoutTemplateModel wbm;
				do
				{
					navModel.NumberOfPlayers = Model.PatientListAtInit.Count();

					await navigationService.AwaitableNavigate("Views/WorkoutGeneratorView.xaml", navModel, WorkoutGeneratorVisualStates.Schedule.ToString(), Key);
					if (navModel.GeneratedWorkoutTemplate == null)
					{
						await EscapeIfLivePreviewIsLost();
						return;
					}

					wbm = new WorkoutTemplateModel(navModel.GeneratedWorkoutTemplate.Clone(), ppiLive.PatientPanelInstance, UserType.Therapist, Model.Patient.ID, PreplayDurationPreset.DisabledByTherapist);
					wbm.NumberOfPlayers = Model.PatientListAtInit.Count();

					await navigationService.AwaitableNavigate("Views/WorkoutTemplateView.xaml", wbm, WorkoutTemplateVisualStates.EditAndStartState.ToString(), Key);

				} while (wbm.CanceledEdit);

				var newWorkout = new Workout(wbm.WorkoutTemplate.Serialize(), DateTime.Now.Ticks, therapistService.LoggedInTherapist.AdminID, therapistService.LoggedInTherapist.ID, ppiLive.PatientPanelInstance.GlobalId, wbm.PreplayDuration);

				ppiLive = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);
				if (ppiLive == null)
				{
					await EscapeFromView();
					return;
				}

				ClearViewBeforeNewWorkout();

				newWorkout.PatientPanelInstanceId = ppiLive.PatientPanelInstance.GlobalId;
				IsWaitingForWorkout = IsWaitingForActionResult = true;

				try
				{
					await therapistService.CommitWorkouts(
						new ObservableCollection<Workout> { newWorkout },
						Model.Patient.ID);
					// The stop is sent for the workout id of the current report, after the commit
					// and before the new workout request.
					await trainingRoomService.SendStopWorkoutToTrainingRoom(
						Model.WorkoutReport.WorkoutId,
						ppiLive.PatientPanelInstance.GlobalId);
					await trainingRoomService.SendWorkoutRequestToTrainingRoom(
						newWorkout,
						ppiLive.PatientPanelInstance.GlobalId,
						Model.PatientListAtInit.Select(p => p.ID));
				}
				catch (EvvanorException)
				{
					IsWaitingForWorkout = IsWaitingForActionResult = false;
					return;
				}

				IsWaitingForWorkout = IsWaitingForActionResult = false;
			});

			StopWorkoutCommand = new RelayCommand(async () =>
			{
				// When a workout is both research and dementia, the dementia text wins because it
				// is assigned last.
				var message = "areYouSureToStopCurrentWorkout";
				if (IsResearchWorkout)
					message = "areYouSureToStopCurrentWorkoutForResearch";
				if (IsDementiaWorkout)
					message = "areYouSureToStopCurrentWorkoutForDementia";
				var messageResult = dialogService.ShowYesNoMessage(message, "", (string)null);
				// Only an explicit No cancels; any other dialog response goes on to stop the
				// workout.
				if (await messageResult == DialogResponse.No)
				{
					return;
				}
				IsWaitingForStop = IsWaitingForActionResult = true;

				try
				{
					var foundInTR = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);
					if (foundInTR != null)
					{
						await trainingRoomService.SendStopWorkoutToTrainingRoom(
							Model.WorkoutReport.WorkoutId,
							foundInTR.PatientPanelInstance.GlobalId);

						refreshModel(trainingRoomService.TrainingRoom);
						loadCharts();
					}
				}
				catch (EvvanorException)
				{
					IsWaitingForStop = IsWaitingForActionResult = false;
					return;
				}
				IsWaitingForStop = IsWaitingForActionResult = false;
			});

			PauseWorkoutCommand = new RelayCommand<string>(async (requestedPauseState) =>
										{
											// The parameter is text from the view: exactly "True"
											// requests a pause, and any other value requests
											// resuming.
											IsWaitingForPause = IsWaitingForActionResult = true;

											try
											{
												var foundInTR = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);
												if (foundInTR != null)
												{
													await trainingRoomService.SendPauseWorkoutRequestToTrainingRoom(
																			foundInTR.PatientPanelInstance.GlobalId,
																			Model.WorkoutReport.WorkoutId,
																			requestedPauseState == "True");
												}
											}
											catch (EvvanorException)
											{
												IsWaitingForPause = IsWaitingForActionResult = false;
												return;
											}

											IsWaitingForPause = IsWaitingForActionResult = false;
										});

			PrintFullSessionReportCommand = new RelayCommand(async () =>
			{
				try
				{
					// Anonymous patients get an explanation instead of a report, as in the other
					// report commands.
					if (AreReportsDisabled)
					{
						await ShowReportNotAvailableForAnonymousInfo();
						return;
					}

					IsBusy = true;
					// In live preview the report is first reloaded from the database; this throws
					// unless the workout is finished.
					await RefreshWorkoutReportIfNeeded();

					var reportModel = await TryCreateFullSessionReportModel();

					// Tasks still needing analysis only produce a warning; the report is still
					// printed when something else can be summarized.
					if (reportModel.WorkoutContainedTasksThatNeedAnalysis)
					{
						await dialogService.ShowMessage("workoutContainsTasksThatNeedAnalysis", "");
					}

					if (reportModel.IsEmpty)
					{
						await dialogService.ShowMessage("workoutDoesNotContainAnySummarizableTask", "reportCantBeGenerated");
						return;
					}

					var printOut = PrepareFullSessionReportToPrint(reportModel);
					IsBusy = false;
					await navigationService.AwaitableNavigate("Views/PrintOutView.xaml", printOut, Key);
				}
				catch
				{
					if (therapistService.LoggedInTherapist.IsSandbox)
					{
						await SandboxTherapistService.NotAvailableInSandboxModeInfo(dialogService);
					}
					else
					{
						await dialogService.ShowMessage("reportIsNotAvailableForThisWorkout", "reportCantBeGenerated");
					}
				}
				finally
				{
					IsBusy = false;
				}
			});

			PrintReportCommand = new RelayCommand(async () =>
			{
				if (AreReportsDisabled)
				{
					await ShowReportNotAvailableForAnonymousInfo();
					return;
				}

				// An evaluation task that is incomplete cannot be printed; any other type can.
				if (!IsSelectedTTGoodToPrint)
				{
					await dialogService.ShowMessage("evaluationTaskIsNotMarkedAsFinished", "reportCantBeGenerated");
				}
				else
				{
					try
					{
						IsBusy = true;
						await RefreshWorkoutReportIfNeeded();

						// A task marked for analysis must have been analysed before its report can
						// be built.
						if (SelectedTherapeuticTask.IsForAnalysis && !SelectedTherapeuticTask.HasBeenAnalyzed)
						{
							await dialogService.ShowMessage("dataAnalizeNeeded", "");
							IsBusy = false;
							return;
						}

						var printOut = await prepareModelForPrint();
						IsBusy = false;
						await navigationService.AwaitableNavigate("Views/PrintOutView.xaml", printOut, Key);
					}
					catch (EvvanorException e) when (e.Type == EvvanorExceptionType.PrintingReport_ReportCannotBeGenerated)
					{
						await dialogService.ShowMessage("reportIsNotAvailableForThisWorkout", "reportCantBeGenerated");
						return;
					}
					catch (Exception)
					{
						// For non-sandbox therapists other failures show a message and are
						// rethrown after the finally block clears IsBusy.
						if (therapistService.LoggedInTherapist.IsSandbox)
						{
							await SandboxTherapistService.NotAvailableInSandboxModeInfo(dialogService);
							return;
						}
						await dialogService.ShowMessage("reportIsNotAvailableForThisWorkout", "reportCantBeGenerated");
						throw;
					}
					finally
					{
						IsBusy = false;
					}
				}
			});

			AnalyzeCommand = new RelayCommand(async () =>
			{
				// Analysis uses the same guard, refresh and error pattern as printing:
				// training-room errors end quietly, and other errors are rethrown except in
				// sandbox mode.
				if (AreReportsDisabled)
				{
					await ShowReportNotAvailableForAnonymousInfo();
					return;
				}

				IsBusy = true;
				try
				{
					await RefreshWorkoutReportIfNeeded();
					await analyzeData();
					IsBusy = false;
				}
				catch (EvvanorException)
				{
					IsBusy = false;
				}
				catch (Exception)
				{
					if (therapistService.LoggedInTherapist.IsSandbox)
					{
						await SandboxTherapistService.NotAvailableInSandboxModeInfo(dialogService);
						IsBusy = false;
					}
					else
					{
						IsBusy = false;
						throw;
					}
				}
			});

			GoToVideoReportCommand = new RelayCommand(async () =>
			{
				// The video report uses the same guard and error handling as the analysis command.
				if (AreReportsDisabled)
				{
					await ShowReportNotAvailableForAnonymousInfo();
					return;
				}

				IsBusy = true;
				try
				{
					await RefreshWorkoutReportIfNeeded();
					await goToVideoReport();
					IsBusy = false;
				}
				catch (EvvanorException)
				{
					IsBusy = false;
				}
				catch (Exception)
				{
					if (therapistService.LoggedInTherapist.IsSandbox)
					{
						await SandboxTherapistService.NotAvailableInSandboxModeInfo(dialogService);
						IsBusy = false;
					}
					else
					{
						IsBusy = false;
						throw;
					}
				}
			});

			GoToSkeletonVisualisationCommand = new RelayCommand(async () =>
			{
				if (AreReportsDisabled)
				{
					await ShowReportNotAvailableForAnonymousInfo();
					return;
				}

				IsBusy = true;
				try
				{
					await RefreshWorkoutReportIfNeeded();
					// Skeleton data is downloaded when missing before the visualisation is built.
					await therapistService.UpdateMissingSkeletonInTherapeuticTaskResults(
						SelectedTherapeuticTask, Model.Patient.ID);

					var skeletonVisualisationModel = new SkeletonVisualisationModel(
						SelectedTherapeuticTask.Statistics.Single(s => s.IsSkeleton).Skeleton,
						Model.Patient);
					await navigationService.AwaitableNavigate("Views/SkeletonVisualisationView.xaml", skeletonVisualisationModel, Key);

					IsBusy = false;
				}
				catch (EvvanorException)
				{
					IsBusy = false;
				}
				catch (Exception)
				{
					if (therapistService.LoggedInTherapist.IsSandbox)
					{
						await SandboxTherapistService.NotAvailableInSandboxModeInfo(dialogService);
						IsBusy = false;
					}
					else
					{
						IsBusy = false;
						throw;
					}
				}
			});

			SelectNextTTResultsCommand = new RelayCommand(SelectNextTTResults);
			SelectPreviousTTResultsCommand = new RelayCommand(SelectPreviousTTResults);

			ShowNonEditableTaskInfoCommand = new RelayCommand(async () =>
			{
				// The message depends on whether the task has finished. The buttons offered depend
				// on whether a workout is running and whether it is research or dementia;
				// otherwise Modify is also offered.
				string message = SelectedTherapeuticTask.IsFinished ?
					"thisTaskIsAlreadyFinishedYouCantEditIt" : "taskCannotBeEdited";
				string title = "info";
				DialogButton buttons = DialogButton.Ok;

				if (Model.IsAnyWorkoutRunning)
				{
					if (IsResearchWorkout)
					{
						buttons = SelectedTherapeuticTask.IsFinished ? DialogButton.OkReturn : DialogButton.Ok;
						title = "researchWorkoutsCantBeModified";
					}
					else if (IsDementiaWorkout)
					{
						buttons = SelectedTherapeuticTask.IsFinished ? DialogButton.OkReturn : DialogButton.Ok;
						title = "dementiaWorkoutCantBeModified";
					}
					else
						buttons = DialogButton.OkReturnModify;
				}

				DialogResponse result = await dialogService.ShowMetroDialogAsync(message, title, true, buttons);

				switch (result)
				{
					// Yes closes the dialog with no action, No selects the latest task result, and
					// Modify runs ModifyWorkoutCommand.
					case DialogResponse.Yes:
						return;
					case DialogResponse.No:
						var currentTT = Model?.WorkoutReport?.TherapeuticTasks?.LastOrDefault();
						SelectedTherapeuticTask = currentTT;
						break;
					case DialogResponse.Modify:
						ModifyWorkoutCommand.Execute(null);
						break;
				}
			});

			ShowNonEditableInfoCommand = new RelayCommand(async () =>
			{
				// Shows nothing for ordinary workouts.
				if (IsResearchWorkout)
				{
					await dialogService.ShowMessage(
						"researchWorkoutsCantBeModified",
						"info");
				}
				else if (IsDementiaWorkout)
				{
					await dialogService.ShowMessage(
						"dementiaWorkoutCantBeModified",
						"info");
				}
			});
			#region virtual stream

			// Video streaming, like the device commands, acts only on a connected panel and
			// swallows training-room errors.
			StartVideoStreamCommand = new RelayCommand(async () =>
			{
				try
				{
					var ppiLive = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);
					if (ppiLive != null && ppiLive.IsConnected)
					{
						await trainingRoomService.SendVideoStreamRequestToTrainingRoom(ppiLive.PatientPanelInstance.GlobalId);
					}
				}
				catch (EvvanorException)
				{
				}
			});

			StopVideoStreamCommand = new RelayCommand(async () =>
			{
				try
				{
					var ppiLive = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);
					if (ppiLive != null && ppiLive.IsConnected)
					{
						await trainingRoomService.SendStopVideoStreamRequestToTrainingRoom(ppiLive.PatientPanelInstance.GlobalId);
					}
				}
				catch (EvvanorException)
				{
				}
			});

			#endregion

			RepeatResearchWorkoutForTherapistTaskCommand = new RelayCommand(async () =>
			{
				// Repeats, for the same patient, the therapist task of the research this workout
				// belongs to, then switches this screen to a live preview of the new workout.
				long? researchId = Model?.WorkoutReport?.Workout?.ResearchId;
				if (!researchId.HasValue)
				{
					await dialogService.ShowMessage("noTherapistTaskForThisWorkoutCheckNextExecution", "");
					return;
				}

				var patientId = Model.Patient.ID;
				Research research = await therapistService.GetResearch(researchId.Value);
				TherapistTask therapistTask = await ResearchesHelpers.FindTherapistTaskMatchingPatientWorkoutInResearch(research, patientId, Model.WorkoutReport.WorkoutId, therapistService);

				// The research is loaded once and reused for the template and preplay duration
				// below.
				if (therapistTask == null)
				{
					await dialogService.ShowMessage("noTherapistTaskForThisWorkoutCheckNextExecution", "");
					return;
				}

				PatientPanelInstance patientPanelInstanceToBeUsed;
				WorkoutTemplate workoutTemplate;
				WorkoutTemplateModel wbm;

				do
				{
					// Closing the panel chooser ends the command; cancelling the preview opens the
					// chooser again.
					patientPanelInstanceToBeUsed = await SharedMethods.ChoosePPI(
						Model.Patient,
						Key, 
						null, 
						PatientPanelSelectorVisualStates.StartWorkout);

					if (patientPanelInstanceToBeUsed == null)
						return;

					// The template is rebuilt from the research on every pass, so nothing from a
					// cancelled pass carries over.
					workoutTemplate = new WorkoutTemplate(research.xWorkoutTemplate);

					wbm = new WorkoutTemplateModel(workoutTemplate, patientPanelInstanceToBeUsed, UserType.Therapist, patientId, research.PreplayDuration);

					await navigationService.AwaitableNavigate("Views/WorkoutTemplateView.xaml", wbm, WorkoutTemplateVisualStates.PreviewAndStartState.ToString(), Key);
				} while (wbm.CanceledEdit);

				IsWaitingForWorkout = IsWaitingForActionResult = true;

				try
				{
					Workout workoutToSend = new Workout(
						workoutTemplate.Serialize(),
						DateTime.Now.Ticks,
						therapistService.LoggedInTherapist.AdminID,
						therapistService.LoggedInTherapist.ID,
						patientPanelInstanceToBeUsed.GlobalId,
						wbm.PreplayDuration);

					await therapistService.CommitWorkouts(new ObservableCollection<Workout> { workoutToSend }, patientId);
					// A new token per attempt; BackCommand cancels it.
					_cancellationTokenSource = new CancellationTokenSource();

					// A false result from LoginAndStartWorkout ends the command, and the finally
					// block still clears the waiting flags.
					if (! await trainingRoomService.LoginAndStartWorkout(patientId, patientPanelInstanceToBeUsed.GlobalId, _cancellationTokenSource.Token, workoutToSend, researchId, therapistTask.ExecutionIndex))
						return;

					// The screen is re-initialized as a live preview of the new workout with an
					// empty report built from it; the visual state change is then pushed to the
					// navigation service.
					var model = new WorkoutReportModel(Model.Patient, new WorkoutReport(workoutToSend));
					ClearViewBeforeNewWorkout();
					Initialize(model, WorkoutReportVisualStates.LivePreview.ToString());
					navigationService.ChangeVisualState(WorkoutReportVisualStates.LivePreview.ToString());
				}
				catch (EvvanorException)
				{
					return;
				}
				finally
				{
					IsWaitingForWorkout = IsWaitingForActionResult = false;
				}
			});

			SaveAsWorkoutTemplateCommand = new RelayCommand(async () =>
			{
				try
				{
					// Saves a copy of the running workout's template as a new template, using the
					// home instance and sandbox user type for the editor.
					var wt = new WorkoutTemplate(Model.WorkoutReport.Workout.xWorkoutTemplate);

					var wbm = new WorkoutTemplateModel(wt, PatientPanelInstance.HomeInstance, UserType.Sandbox, "", PreplayDurationPreset.DisabledByTherapist);
					wbm.NumberOfPlayers = Model.PatientListAtInit.Count();


					while (true)
					{
						await navigationService.AwaitableNavigate("Views/WorkoutTemplateView.xaml", wbm, WorkoutTemplateVisualStates.EditAndSaveState.ToString(), Key);

						// Cancelling the editor leaves the loop at once and nothing is saved.
						if (!wbm.CanceledEdit)
						{
							var wrm = new WorkoutRenameModel { WorkoutName = wbm.WorkoutTemplate.Name, WorkoutDescription = wbm.WorkoutTemplate.Description };
							var serverType = ServerTypes.Main;
							bool isRenameCanceled = false;

							while (true)
							{
								await navigationService.AwaitableNavigate("Views/WorkoutRenameView.xaml", wrm, Key);

								// An empty name means the rename dialog was cancelled, which
								// reopens the template editor.
								if (string.IsNullOrEmpty(wrm.WorkoutName))
								{
									isRenameCanceled = true;
									break;
								}
								wbm.WorkoutTemplate.Name = wrm.WorkoutName;
								wbm.WorkoutTemplate.Description = wrm.WorkoutDescription;

								serverType = ServerTypes.Main;

								// Without a companion server the main server is used; cancelling
								// the server selector reopens the rename dialog.
								if (therapistService.CompanionServer == null)
									break;

								var serverSelectorModel = new ServerSelectorModel();
								await navigationService.AwaitableNavigate("Views/ServerSelectorView.xaml", serverSelectorModel, Key);
								if (!serverSelectorModel.IsCanceled)
								{
									serverType = serverSelectorModel.ServerType;
									break;
								}
							}

							if (isRenameCanceled)
								continue;

							await therapistService.CommitWorkoutTemplate(wbm.WorkoutTemplate, therapistService.LoggedInTherapist.AdminID, therapistService.LoggedInTherapist.ID, serverType);
							await dialogService.ShowMessage("theCopyOfThisWorkoutTemplateHasBeenSuccessfullySavedInYOURWorkou", string.Empty);
						}
						break;
					}

					RefreshTTFLook();
				}
				catch (EvvanorException)
				{
					// Only training-room and service errors are caught; IsBusy is reset although
					// this command never sets it.
					IsBusy = false;
				}
			});

			ModifyWorkoutCommand = new RelayCommand(async () =>
			{
				// Research and dementia workouts are refused with a message, and nothing happens
				// if the patient has no panel.
				if (Model.WorkoutReport.Workout == null)
					return;

				if (IsResearchWorkout)
				{
					await dialogService.ShowMessage(
						"researchWorkoutsCantBeModified",
						"info");
					return;
				}
				if (IsDementiaWorkout)
				{
					await dialogService.ShowMessage(
						"dementiaWorkoutCantBeModified",
						"info");
					return;
				}

				var ppi = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);
				if (ppi == null)
					return;

				// The editor gets a template bound to the running workout, so saved edits replace
				// that workout's template.
				var wbm = new WorkoutTemplateModel(
						new WorkoutTemplate(Model.WorkoutReport.Workout.xWorkoutTemplate, Model.WorkoutReport.Workout),
						ppi.PatientPanelInstance,
						UserType.Therapist, Model.Patient.ID,
						Model.WorkoutReport.Workout.PreplayDuration)
				{
					NumberOfPlayers = Model.PatientListAtInit.Count()
				};

				TherapeuticTaskResults currentTT = SelectedTherapeuticTask;

				if (currentTT != null)
				{
					// The editor opens on the selected result's segment and task; Single throws
					// unless exactly one segment has that id.
					wbm.SegmentIndexToBeSelected = Model.WorkoutReport.Workout.WorkoutTemplate.Segments.Single(
						segment => segment.Id == currentTT.SegmentId).Index;
					wbm.TaskIdToBeSelected = currentTT.TherapeuticTask.InstanceId;
				}

				await navigationService.AwaitableNavigate("Views/WorkoutTemplateView.xaml", wbm, WorkoutTemplateVisualStates.EditAndSaveState.ToString(), Key);
				// On cancel the view is refreshed from the training room and the preview is
				// checked, because the patient may have left while the editor was open.
				if (wbm.CanceledEdit)
				{
					refreshModel(trainingRoomService.TrainingRoom);
					await EscapeIfLivePreviewIsLost();
					return;
				}

				await ReplaceWorkoutTemplateOfCurrentlyRunningWorkout(wbm.WorkoutTemplate.Serialize(), wbm.PreplayDuration);
			});



			RemoveWorkoutCommand = new RelayCommand(async () =>
			{
				// Research workouts are never removable; any other workout needs confirmation, and
				// only an explicit No cancels.
				if (IsResearchWorkout)
				{
					await dialogService.ShowMessage(
						"researchWorkoutsCantBeRemoved",
						string.Empty);
					return;
				}
				var messageResult = dialogService.ShowYesNoMessage(
					"areYouSureToRemoveSelectedWorkout?",
					string.Empty);
				if (await messageResult == DialogResponse.No)
				{
					return;
				}
				
				IsBusy = true;

				try
				{
					await therapistService.RemoveWorkout(
						Model.Patient.ID, Model.WorkoutReport.Workout);
				}
				catch (EvvanorException)
				{
					IsBusy = false;
					return;
				}

				IsBusy = false;

				// From the patient screen it goes back; from any other screen the history is
				// cleared and the patient list opened.
				if (Key == NavigationKeys.Patient)
				{
					await navigationService.GoBack(Key);
				}
				else
				{
					navigationService.ClearBackStack();
					await navigationService.Navigate("Views/PatientsView.xaml", Key);
				}
			});


			ECGChartSizeChangedCommand = new RelayCommand<double>((actualWidth) =>
			{
				// The ECG span is derived from the chart width, and changes under half a second
				// are ignored. For example, with 10 s shown a new 10.3 s is skipped but 10.6 s
				// re-scales every ECG chart.
				var timeSpan = SmallECGChartModel.GetChartTimeSpan(actualWidth);

				if (Math.Abs(timeSpan - ECGTimeSpanToShow) < 0.5)
					return;

				ECGTimeSpanToShow = timeSpan;

				adjustECGTimeSpan();
			});

			CopyTaskInfoToClipboardCommand = new RelayCommand(() => { });

			SerializeTherapeuticTaskCommand = new RelayCommand(() => { });

			UnifyTasksParameterCommand = new RelayCommand(async () =>
			{
				try
				{
					// Only tasks of the running segment that the unification model reports as
					// suitable are offered; with none, the command ends silently.
					List<TherapeuticTaskParameterUnificationActionModel.TherapeuticTaskShortInfo> tasksToUnifyShortInfo
						= ParameterUnificationActionModel.CheckWhichTasksInSegmentCouldBeUnified(GetTasksInCurrentSegment());

					if (!tasksToUnifyShortInfo.Any())
						return;

					var question = ParameterUnificationActionModel.GetQuestionForUser(dialogService, tasksToUnifyShortInfo.Count);

					if ((await dialogService.ShowYesNoMessage(question, "", false)) != DialogResponse.Yes)
						return;

					// The workout may have stopped while the question was open, so it is checked
					// again after the answer.
					if (Model?.WorkoutReport?.IsRunning != true)
					{
						await dialogService.ShowMessage("cantChangeParametersForStoppedWorkout", "");
						return;
					}

					// A null result means the running segment or the matching tasks were not found
					// in the rebuilt template.
					var clonedWorkoutTemplateWithTasksInSegment
						= GetClonedCurrentWorkoutTemplateWithUnifiedParameterInTasks(tasksToUnifyShortInfo);

					if (clonedWorkoutTemplateWithTasksInSegment == null)
					{
						await dialogService.ShowMessage("FailedToUnifyParameters", "");
						return;
					}

					if (Model?.WorkoutReport?.IsRunning == true)
					{
						await ReplaceWorkoutTemplateOfCurrentlyRunningWorkout(
						clonedWorkoutTemplateWithTasksInSegment.Serialize(),
						Model.WorkoutReport.Workout.PreplayDuration);
					}
				}
				catch (Exception ex)
				{
					await dialogService.ShowMessage("FailedToUnifyParameters", "");
					ExceptionHandler.Handle(ex, "UTPC()");
				}
				finally
				{
					// Whatever happened, the pending unification is cleared so the unify button
					// does not stay active.
					ParameterUnificationActionModel.ClearUnificationAction();
				}
			});
		}

		private WorkoutTemplate GetClonedCurrentWorkoutTemplateWithUnifiedParameterInTasks(List < TherapeuticTaskParameterUnificationActionModel.TherapeuticTaskShortInfo > tasksToUnifyShortInfo)
		{
			// Builds a template from the workout's stored XML and, in its running segment,
			// overwrites the current parameter in each matching task. Returns null when that
			// segment or any matching task is missing, and the live template is not touched.
			Guid? currentSegmentId = Model?.WorkoutReport?.CurrentlyRunningSegment?.Id;

			WorkoutTemplate result = new WorkoutTemplate(Model?.WorkoutReport?.Workout?.xWorkoutTemplate, Model?.WorkoutReport?.Workout);
			WorkoutSegment currentSegment = result.Segments?.FirstOrDefault(segment => segment.Id == currentSegmentId);

			if (currentSegment == null)
				return null;

			List<TherapeuticTask> tasksToChange = currentSegment.Tasks.Where(task => 
				tasksToUnifyShortInfo.Any(taskInfo => taskInfo.Match(task))).ToList();

			if (!tasksToChange.Any())
				return null;

			IParam newParamPreset = ParameterUnificationActionModel.GetCurrentParameter();
			tasksToChange.ForEach(task =>
			{
				// The parameter is matched by Id inside each task and takes the values of the
				// unification model's current parameter.
				task.Parameters.FirstOrDefault(x => x.Id == newParamPreset.Id).AssignParamValues(newParamPreset);
			});
			return result;
		}

		private async Task ReplaceWorkoutTemplateOfCurrentlyRunningWorkout(string serializedNewWorkoutTemplate, PreplayDurationPreset preplayDuration)
		{
			// The local workout gets the new template and preplay setting before sending, so the
			// view shows them even if the patient has no panel.
			Model.WorkoutReport.Workout.ChangeXWorkoutTemplate(serializedNewWorkoutTemplate);
			Model.WorkoutReport.Workout.PreplayDurationString = Workout.GetPreplayDurationString(preplayDuration);
			var ppi = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);
			if (ppi != null)
			{
				IsWaitingForWorkout = IsWaitingForActionResult = true;
				try
				{
					await trainingRoomService.SendWorkoutRequestToTrainingRoom(
						Model.WorkoutReport.Workout,
						ppi.PatientPanelInstance.GlobalId,
						Model.PatientListAtInit.Select(p => p.ID));
				}
				catch (EvvanorException)
				{
					// On a failed send the finally block clears the flags and the return skips the
					// jump selector refresh.
					return;
				}
				finally
				{
					IsWaitingForWorkout = IsWaitingForActionResult = false;
				}
			}

			// The new template may change the running segment's task list, so the selector
			// re-checks its items.
			JumpSelector.RefreshModel();
		}

		private async Task<TherapistTask> FindTherapistTaskMatchingWorkoutInResearch(
			long researchId, string patientId, long workout)
		{
			// Finds the research member for the patient, then that member's first therapist task
			// whose XData WorkoutId attribute equals the current report's workout id; a missing
			// attribute casts to null and never matches.
			Research research = await therapistService.GetResearch(researchId);
			var member = (await ResearchesHelpers.GetAllResearchMembers(research, therapistService))
					.FirstOrDefault(m => m.PatientId == patientId);
			if (member == null)
				return null;
			var list = await ResearchesHelpers.GetAllTherapistTasksForMember(member, therapistService);
			return list.FirstOrDefault(t => (long?)t.XData.Attribute("WorkoutId") ==
				Model.WorkoutReport.WorkoutId);
		}

		private async Task ChangePreplayDuration(PreplayDurationPreset preset)
		{
			// Preset changes are sent only to a connected panel; without one nothing happens.
			var ppi = trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID);
			if (ppi != null && ppi.IsConnected)
			{
				IsWaitingForWorkout = IsWaitingForActionResult = true;

				try
				{
					await trainingRoomService.SendPreplayDurationChangeRequestToTrainingRoom(
						Model.WorkoutReport.Workout,
						ppi.PatientPanelInstance.GlobalId,
						Model.PatientListAtInit.Select(p => p.ID),
						preset);

					var startedWaiting = DateTime.Now;

					// Waits in 100 ms steps until the workout reports the requested preset, or
					// about 10 s pass, and then re-announces the preplay bindings either way.
					while (Model.WorkoutReport.Workout.PreplayDuration != preset)
					{
						await Task.Delay(100);

						if (DateTime.Now.Subtract(startedWaiting).TotalSeconds > 10)
							break;
					}
				}
				catch (EvvanorException)
				{
					IsWaitingForWorkout = IsWaitingForActionResult = false;
					return;
				}

				RaisePropertyChanged("Model");
				RaisePropertyChanged("PreplayDuration");

				IsWaitingForWorkout = IsWaitingForActionResult = false;
			}
		}

		private async Task<FullSessionWorkoutSummaryModel> TryCreateFullSessionReportModel()
		{

			// Patient and report categories are fetched before the report model is built; failures
			// there are not converted below.
			var patient = await therapistService.GetPatient(Model.Patient.ID);
			var reportCategories = await therapistService.GetReportCategories(Model.Patient.ID, new ObservableCollection<Note>());
			var report = Model.WorkoutReport;
			try
			{
				return new FullSessionWorkoutSummaryModel(report, reportCategories, patient);
			}
			catch (DataException ex)
			{
				// Data errors are logged only for non-sandbox therapists, while any other error is
				// always logged; both leave as the same EvvanorException.
				if (!therapistService.LoggedInTherapist.IsSandbox)
				{
					ExceptionHandler.Handle(ex, "TryCreateFullSessionReportModel(l wid, p i)",
						report.WorkoutId, patient.ID);
				}
				throw new EvvanorException("reportIsNotAvailableForThisWorkout");
			}
			catch (Exception ex)
			{
				ExceptionHandler.Handle(ex, "TryCreateFullSessionReportModel(l wid, p i)",
						report.WorkoutId, patient.ID);
				throw new EvvanorException("reportIsNotAvailableForThisWorkout");
			}
		}

		private PrintOutModel PrepareFullSessionReportToPrint(FullSessionWorkoutSummaryModel model)
		{
			// The session report is split into pages and printed with report type None.
			var printModel = new FullSessionReportPrintOutModel(model, therapistService.LoggedInTherapist);
			return new PrintOutModel(printModel.SplitReport(), ReportType.None);
		}

		/// <summary>
		/// Dopasowuje zakres osi czasu wykresów EKG do wartości ECGTimeSpanToShow
		/// </summary>
		void adjustECGTimeSpan()
		{
			// Each ECG chart shows exactly ECGTimeSpanToShow seconds. Longer data shows its last
			// span, for example data 0–25 s with a 10 s span gives 15–25 s; shorter data starts at
			// its first point and is padded, so 0–4 s gives 0–10 s.
			foreach (var item in SmallChartsECG)
			{
				var dtStart = SmallChartModel.FirstPointInSmallChart(item.Statistic);
				var dtEnd = SmallChartModel.LastPointInSmallChart(item.Statistic);

				if (Math.Abs((dtEnd - dtStart).TotalSeconds) > ECGTimeSpanToShow)
				{
					dtStart = dtEnd.AddSeconds(-ECGTimeSpanToShow);
				}
				else
				{
					dtEnd = dtStart.AddSeconds(ECGTimeSpanToShow);
				}

				item.DateTimeAxis.Minimum = DateTimeAxis.ToDouble(dtStart);
				item.DateTimeAxis.Maximum = DateTimeAxis.ToDouble(dtEnd);
				item.DateTimeAxis.MajorStep = (DateTimeAxis.ToDouble(dtEnd) - DateTimeAxis.ToDouble(dtStart)) / ECGTimeSpanToShow;

				// Redraws the chart without re-reading its data.
				item.SmallPlotModel.InvalidatePlot(false);
			}
		}

		private async Task goToVideoReport()
		{
			var task = SelectedTherapeuticTask;

			// Missing movie and resource files are fetched before the video report model is built.
			await therapistService.UpdateMissingMovieInTherapeuticTaskResults(
				task, Model.Patient.ID);
			await therapistService.UpdateMissingResourcesInTherapeuticTaskResults(
				task, Model.Patient.ID);

			var model = VideoReportModel.CreateUsingAdapterToOldConstructor(task, Model.Patient.ID);
			await navigationService.AwaitableNavigate("Views/AnalyzeTestsView.xaml", model, AnalyzeTestsVisualStates.VideoReport.ToString(), Key);
		}

		private async Task RefreshWorkoutReportIfNeeded()
		{
			// Sandbox reports are never reloaded, and report screens already hold stored data;
			// only live preview reloads.
			if (therapistService.LoggedInTherapist.IsSandbox)
			{
				return; //There is no refreshing in sandbox
			}

			if (actualVisualState == WorkoutReportVisualStates.LivePreview)
			{
				await replaceLiveWorkoutReportWithDataFromDatabase();
			}
		}

		private async Task replaceLiveWorkoutReportWithDataFromDatabase()
		{
			var workout = await therapistService.GetPatientWorkout(
				Model.Patient.ID, Model.WorkoutReport.WorkoutId);

			// Reports from a live preview exist only for finished workouts; an unfinished or
			// missing workout throws the type caught by PrintReportCommand.
			if (workout == null || !workout.IsFinished)
				throw new EvvanorException(EvvanorExceptionType.PrintingReport_ReportCannotBeGenerated);
				
			var wr = new WorkoutReport(workout);
			var selectedTaskTimeStarted = DateTime.MinValue;
			if (SelectedTherapeuticTask != null)
			{
				selectedTaskTimeStarted = SelectedTherapeuticTask.TimeStarted;
			}
			// The task with the same start time is selected again in the reloaded report; if none
			// matches, the selection becomes null.
			Model.WorkoutReport = wr;
			SelectedTherapeuticTask = wr.TherapeuticTasks.FirstOrDefault(e => e.TimeStarted == selectedTaskTimeStarted);
		}

		async Task analyzeData()
		{
			// The current selection is captured once, so the analysis works on the task selected
			// when the command started.
			var task = SelectedTherapeuticTask;

			var selectedPatient = await therapistService.GetPatient(Model.Patient.ID);

			await therapistService.UpdateMissingMovieInTherapeuticTaskResults(task, selectedPatient.ID);
			await therapistService.UpdateMissingResourcesInTherapeuticTaskResults(task, selectedPatient.ID);

			var model = BaseAnalyzeModel.CreateUsingAdapterToOldConstructor(task, selectedPatient);

			await navigationService.AwaitableNavigate(
				"Views/AnalyzeTestsView.xaml",
				model,
				AnalyzeTestsVisualStates.NoJumpToReport.ToString(),
				Key);

			// Only a completed analysis writes its metadata back to the workout.
			if (!model.CanceledEdit)
				Model.WorkoutReport.Workout.xMetadata = model.XMetaData.ToString();
		}

		bool isEventAddressedHere(PatientLive patient)
		{
			// True only in live preview, with a model, for the patient this screen shows.
			if (actualVisualState == WorkoutReportVisualStates.LivePreview
				&& Model != null && patient != null
				&& patient.ID == Model.Patient.ID)
				return true;
			else return false;
		}

		void refreshModel(TrainingRoom trainingRoom)
		{
			try
			{
				// Skipped while a workout is being sent, and when the patient has no panel or
				// cannot be found in the training room.
				if (IsWaitingForWorkout)
					return;

				if (trainingRoom.WhereIsLoggedIn(Model.Patient.ID) == null)
					return;

				var patient = trainingRoom.FindPatient(Model.Patient.ID);

				if (patient == null)
					return;

				var wt = Model.WorkoutReport?.Workout.WorkoutTemplate;
				// Takes the patient's latest report from the training room; it replaces the model
				// only while it runs or when no report exists yet.
				var wr = patient.WorkoutReports.LastOrDefault();

				// Called only after the null check in the condition below short-circuits, so the
				// selected task is never null inside it.
				bool IsNoTaskMatchCurrentlySelectedTask()
				{
					return wr.TherapeuticTasks.All(tt => tt.TimeStarted != SelectedTherapeuticTask.TimeStarted);
				}

				if (wr != null)
				{
					if (wr.IsRunning || Model.WorkoutReport == null)
					{
						Model.WorkoutReport = wr;
						int numberOfTasks = wr.TherapeuticTasks.Count();

						bool IsOneBeforeLastTaskIsSelected()
						{
							return wr.TherapeuticTasks.ElementAt(numberOfTasks - 2).TimeStarted == SelectedTherapeuticTask.TimeStarted;
						}

						// With several tasks the newest is selected automatically only while the
						// workout is unfinished and one of these holds: nothing is selected, the
						// selected task has no match in the report, or the second-to-last is
						// selected while the last has run under 5 s. For example, with T1, T2, T3
						// and T3 started 3 s ago, a view on T2 follows to T3 and a view on T1
						// stays.
						if (numberOfTasks > 1)
						{
							var lastTT = wr.TherapeuticTasks.Last();

							bool IsLastTaskActiveForLessThan5Second()
							{
								return (lastTT.TimeTo - lastTT.TimeStarted).TotalSeconds < 5;
							}

							if (!wr.Workout.IsFinished && (SelectedTherapeuticTask == null
								|| (IsOneBeforeLastTaskIsSelected()
									&& IsLastTaskActiveForLessThan5Second()) || IsNoTaskMatchCurrentlySelectedTask()))
								SelectedTherapeuticTask = wr.TherapeuticTasks.Last();
						}
						else if (numberOfTasks == 1)
						{
							// A single task is always selected, but only reassigned when it
							// differs, since each assignment rebuilds factory and charts.
							var selectedTT = wr.TherapeuticTasks.Last();

							if (SelectedTherapeuticTask != selectedTT)
								SelectedTherapeuticTask = selectedTT;
						}
					}
				}

				// The selector follows the running segment on every refresh and hides once no
				// workout runs.
				JumpSelector.RefreshModel();

				if (!Model.IsAnyWorkoutRunning)
					JumpSelector.IsJumpSelectorVisible = false;

				// These derived properties may all change with a new report, so each is announced
				// again.
				RaisePropertyChanged("Model");
				RaisePropertyChanged("PreplayDuration");
				RaisePropertyChanged("IsPreplayHeaderVisible");
				RaisePropertyChanged("IsDuringPreplay");
				RaisePropertyChanged("IsPauseActive");
				RaisePropertyChanged("IsDeviceResetAvailable");
				RaisePropertyChanged("IsActionButtonsActive");
				RaisePropertyChanged(nameof(ActionButtonTexts));
				RaisePropertyChanged("IsResearchWorkout");
				RaisePropertyChanged("IsDementiaWorkout");
				RaisePropertyChanged("IsReplacingWorkoutPossible");
				RaisePropertyChanged("IsPreplayAvailable");
				RaisePropertyChanged("IsPreplayEditable");
				RaisePropertyChanged("IsPreplaySkipable");
				RaisePropertyChanged("IsEditingParamsBlocked");
				RaisePropertyChanged("IsWorkoutJumpable");
				RaisePropertyChanged(nameof(IsSelectedTaskToAnalizys));
				RaisePropertyChanged(nameof(HasSelectedTaskVideoReport));
				RaisePropertyChanged(nameof(HasSelectedTaskSkeletonData));

				RaisePropertyChanged("AreReportsDisabled");
				RefreshTTFLook();
			}
			catch (Exception ex)
			{
				ExceptionHandler.Handle(ex, "rM(TR t)");
				// Logged, then rethrown to the event handler or command that asked for the
				// refresh.
				throw;
			}
		}

		async Task<PrintOutModel> prepareModelForPrint()
		{
			// Prints the selected result with its small charts rebuilt from scratch.
			var selectedTTR = SelectedTherapeuticTask;

			var selectedPatient = await therapistService.GetPatient(Model.Patient.ID);
			var loggedInTherapist = therapistService.LoggedInTherapist;

			await therapistService.UpdateMissingResourcesInTherapeuticTaskResults(
				selectedTTR, selectedPatient.ID);

			ReportType reportType;
			// Task id 128 uses the CustomToneEvaluation report type; every other task uses None.
			if (selectedTTR.TherapeuticTask.Id == 128)
			{
				reportType = ReportType.CustomToneEvaluation;
			}
			else
			{
				reportType = ReportType.None;
			}
			return new PrintOutModel(BasePrintOutModel.CreateTherapeuticTaskResultsPrintOut(selectedTTR,
				selectedPatient, loggedInTherapist, getSmallCharts(selectedTTR)), reportType);
		}

		private async void drawDataToSmallCharts()
		{
			// Returns at once with no selection or model. Callers do not await this async void
			// method, so they continue before the charts exist.
			if (SelectedTherapeuticTask == null || Model == null) return;

			await Task.Run(() =>
			{
				// The lock makes overlapping rebuilds run one after another, and the last one to
				// finish sets the collection.
				lock (locker)
				{
					SmallCharts = getSmallCharts(SelectedTherapeuticTask);
					adjustECGTimeSpan();

					RaisePropertyChanged("SmallCharts");
				}
			});
		}

		private void manageRequest(string request)
		{
			// Only "WindowScaleChanged" is handled, by resizing the ECG plots.
			if (request == "WindowScaleChanged")
			{
				foreach (var schm in SmallChartsECG)
				{
					schm.RefreshECGPlotSize();
				}
			}
		}

		/// <summary>
		/// Metoda służąca do pobrania wykresów pomniejszych
		/// </summary>
		/// <returns>Lista pomniejszych wykresów</returns>
		private ObservableCollection<SmallChartModel> getSmallCharts(TherapeuticTaskResults therapeuticTaskResults)
		{
			// Charts are created from the shown statistics, grouped with shared Y axes, then
			// ordered by group.
			var charts = CreateCharts(therapeuticTaskResults);
			var plotModelsGrouped = SplitChartsToGroups(charts);

			return ComposeChartsByGroups(plotModelsGrouped);
		}

		private ObservableCollection<SmallChartModel> CreateCharts(TherapeuticTaskResults therapeuticTaskResults)
		{
			return new ObservableCollection<SmallChartModel>(
				SmallChartModel.GetSmallCharts(GetStatisticsToShowInWorkoutReport(therapeuticTaskResults)));
		}

		private List<Statistic> GetStatisticsToShowInWorkoutReport(
			TherapeuticTaskResults therapeuticTaskResults)
		{
			// Drops every statistic whose category and type pair is in the excluded list.
			return therapeuticTaskResults.Statistics
				.Where(s => !listOfStatisticsThatDontDisplaySmallCharts.Any(stat => stat.Item1 == s.StatisticCategory
					&& stat.Item2 == s.StatisticType)).ToList();
		}

		private IEnumerable<IGrouping<int, SmallChartModel>> SplitChartsToGroups(ObservableCollection<SmallChartModel> charts)
		{
			// GroupBy is lazy, so ComposeChartsByGroups groups the same chart objects again; the
			// axis changes made here stay on those objects.
			var plotModelsGrouped = charts.GroupBy(p => p.GroupingId);

			foreach (var group in plotModelsGrouped)
			{
				SmallChartModel.AdjustYAxisInPlotGroup(group.ToList());
			}

			return plotModelsGrouped;
		}

		private ObservableCollection<SmallChartModel> ComposeChartsByGroups(
			IEnumerable<IGrouping<int, SmallChartModel>> plotModelGroups)
		{
			var resultPlots = new List<SmallChartModel>();
			// Larger groups come first, charts inside a group follow OrderInChartGroupId,
			// even-sized groups go to the front and odd-sized ones to the end. For groups A(4),
			// B(3), C(2) the result is C1 C2 A1–A4 B1–B3; equal sizes keep their first-seen order.
			foreach (var pmGroup in plotModelGroups.OrderByDescending(g => g.Count()))
			{
				var groupElems = pmGroup.OrderBy(s => s.OrderInChartGroupId);

				if (groupElems.Count() % 2 == 0)
				{
					resultPlots.InsertRange(0, groupElems);
				}
				else
				{
					resultPlots.AddRange(groupElems);
				}
			}

			return new ObservableCollection<SmallChartModel>(resultPlots);
		}

		private async Task ShowReportNotAvailableForAnonymousInfo()
		{
			// One message is shared by every report command when AreReportsDisabled is true.
			await dialogService.ShowMessage("unavailableForAnonymousPatient", "");
		}

		private void ClearViewBeforeNewWorkout()
		{
			// Clearing the selection also clears the pending unification, and clearing the factory
			// unsubscribes its handlers, so nothing from the old workout reacts to events.
			MainChart = null;
			SmallCharts.Clear();
			SelectedTherapeuticTask = null;
			SelectedTherapeuticTaskFactory = null;
		}

		/// <summary>
		/// Selects therapeutic task that started after currently selected therapeutic task.
		/// If no later task exists, does nothing.
		/// </summary>
		private void SelectNextTTResults()
		{
			try
			{
				var currentTT = SelectedTherapeuticTask;
				// With nothing selected, the lifted comparison with null is false for every task,
				// so the selection stays null; otherwise the first task in list order that started
				// later is chosen.
				TherapeuticTaskResults nextTT = Model?.WorkoutReport?.TherapeuticTasks?.FirstOrDefault(tt => tt.TimeStarted > currentTT?.TimeStarted);

				if (nextTT != null)
					SelectedTherapeuticTask = nextTT;
			}
			catch (EvvanorException)
			{
				return;
			}
		}
		/// <summary>
		/// Selects therapeutic task that started before currently selected therapeutic task.
		/// If no earlier task exists, does nothing.
		/// </summary>
		private void SelectPreviousTTResults()
		{
			try
			{
				var currentTT = SelectedTherapeuticTask;
				// Picks the last task in list order that started before the selected one; nothing
				// changes when there is none or nothing is selected.
				TherapeuticTaskResults previousTT = Model?.WorkoutReport?.TherapeuticTasks?.LastOrDefault(tt => tt.TimeStarted < currentTT?.TimeStarted);

				if (previousTT != null)
					SelectedTherapeuticTask = previousTT;
			}
			catch (EvvanorException)
			{
				return;
			}
		}

		#endregion

		/// <summary>
		/// Keeps selectable items for the tasks of the running segment, with at most one marked
		/// IsSelected. It sends next, previous and direct jump requests to the patient's panel,
		/// moving the selection optimistically and reverting it to the running task if the request
		/// fails.
		/// </summary>
		public class JumpSelectorController : ObservableObject
		{
			private WorkoutReportViewModel _parent;

			private ObservableCollection<TherapeuticTaskInJumpSelector> _allTTsInSegment;

			/// <summary>
			/// Built from the same items as AllTTsInSegment and rebuilt whenever they are, so Find
			/// returns nodes for the current items.
			/// </summary>
			private LinkedList<TherapeuticTaskInJumpSelector> _tasksLinkedList;
			/// <summary>
			/// Set while a jump request is awaited; extra jump requests are ignored and refreshes
			/// keep the optimistic selection.
			/// </summary>
			private bool _isWaitingForTaskJump;

			private bool _isJumpSelectorVisible;
			private int _numberOfNecessaryJumpListBoxRows;
			/// <summary>
			/// Snapshot of the segment the items were built from; its TaskCountAndOrderHash decides
			/// whether the items must be rebuilt.
			/// </summary>
			private WorkoutSegment _workoutSegmentUsedToEvaluateTTs;

			public JumpSelectorController(WorkoutReportViewModel parent)
			{
				_parent = parent;
				// Works with a null model, because every lookup here filters a still empty
				// collection.
				RefreshModel();
			}

			public int NumberOfNecessaryJumpListBoxRows
			{
				get { return _numberOfNecessaryJumpListBoxRows; }
				set { _numberOfNecessaryJumpListBoxRows = value; RaisePropertyChanged("NumberOfNecessaryJumpListBoxRows"); }
			}

			public ObservableCollection<TherapeuticTaskInJumpSelector> AllTTsInSegment
			{
				get
				{
					if (_allTTsInSegment == null)
					{
						_allTTsInSegment = new ObservableCollection<TherapeuticTaskInJumpSelector>();
					}

					return _allTTsInSegment;
				}
			}

			public bool IsJumpSelectorVisible
			{
				get { return _isJumpSelectorVisible; }
				set { _isJumpSelectorVisible = value; RaisePropertyChanged("IsJumpSelectorVisible"); }
			}

			/// <summary>
			/// The item whose task instance id equals the running task's; SingleOrDefault throws if
			/// two items share that id.
			/// </summary>
			TherapeuticTaskInJumpSelector CurrentlyRunningTask => AllTTsInSegment
				.SingleOrDefault(tt => tt.TherapeuticTask.InstanceId ==
					_parent.Model.WorkoutReport?.CurrentlyRunningTask?.TherapeuticTask.InstanceId);

			TherapeuticTaskInJumpSelector SelectedTaskInJumpSelector
			{
				// At most one item is selected at a time because the setter clears every flag
				// first.
				get => AllTTsInSegment.SingleOrDefault(tt => tt.IsSelected);

				set
				{
					foreach (var item in _allTTsInSegment)
					{
						item.IsSelected = false;
					}

					// Matches by instance id, so an item from an older list still maps to its
					// current item; null or no match falls back to the running task.
					TherapeuticTaskInJumpSelector therapeuticTaskToBeSelect = AllTTsInSegment.SingleOrDefault(tt =>
						tt.TherapeuticTask.InstanceId == value?.TherapeuticTask.InstanceId) ?? CurrentlyRunningTask;

					if (therapeuticTaskToBeSelect != null)
						therapeuticTaskToBeSelect.IsSelected = true;
				}
			}

			public void RefreshModel()
			{
				// The selection is read before any rebuild so it can be restored below.
				var previoslySelectedTask = SelectedTaskInJumpSelector;

				var workoutSegment = _parent.Model?.WorkoutReport?.CurrentlyRunningSegment;
				// Items are rebuilt only when the running segment's count-and-order hash changes,
				// which keeps the existing item objects across ordinary refreshes.
				if (_workoutSegmentUsedToEvaluateTTs?.TaskCountAndOrderHash != workoutSegment?.TaskCountAndOrderHash)
				{
					evaluateNewAllTTsInSegment(workoutSegment);

					setupLinkedList();
				}

				// While a jump is pending the previous choice is kept; otherwise the selection
				// follows the running task.
				selectCurrentTaskOrPreviousIfWaiting(previoslySelectedTask);
			}

			public async void JumpToNextTherapeuticTask()
			{
				if (_isWaitingForTaskJump == true)
					return;

				// Dementia workouts never jump forward from here.
				if (IsDementiaWorkout)
					return;

				var selectedTTInSelector = SelectedTaskInJumpSelector;

				// The selection advances unless it is on the last task of an evaluation segment or
				// of a research workout. In that case only the request is sent and the selection
				// waits for the panel's next update.
				if (!IsCurrentTaskLastInSegment || (!IsEvaluationSegment && !IsResearchWorkout))
				{
					var newVal = _tasksLinkedList.Find(SelectedTaskInJumpSelector).
						NextCircular().Value;
					SelectedTaskInJumpSelector = newVal;
				}

				// Both flags are set so the parent's task controls and this controller's refresh
				// logic see the jump as pending.
				_isWaitingForTaskJump = _parent.IsWaitingForTask = true;

				try
				{
					var ppiLive = _parent.trainingRoomService.TrainingRoom.WhereIsLoggedIn(_parent.Model.Patient.ID);

					if (ppiLive != null && ppiLive.IsConnected)
					{
						await _parent.trainingRoomService.SendJumpToNextTherapeuticTaskToTrainingRoom(
							ppiLive.PatientPanelInstance.GlobalId, _parent.Model.Patient.ID);
					}
				}
				catch (EvvanorException)
				{
					// A failed request moves the selection back to the task that is actually
					// running.
					SelectedTaskInJumpSelector = CurrentlyRunningTask;
					_isWaitingForTaskJump = _parent.IsWaitingForTask = false;
					return;
				}

				_isWaitingForTaskJump = _parent.IsWaitingForTask = false;
				IsJumpSelectorVisible = false;
			}

			public async void JumpToPreviousTherapeuticTask()
			{
				if (_isWaitingForTaskJump == true)
					return;

				// Backward jumps are refused for research and dementia workouts, and from the
				// first task of an evaluation segment.
				if ((IsCurrentTaskFirstInSegment && IsEvaluationSegment) || IsResearchWorkout || IsDementiaWorkout)
					return;

				var newVal = _tasksLinkedList.Find(SelectedTaskInJumpSelector).
					PreviousCircular().Value;
				SelectedTaskInJumpSelector = newVal;

				_isWaitingForTaskJump = _parent.IsWaitingForTask = true;

				try
				{
					var ppiLive = _parent.trainingRoomService.TrainingRoom.WhereIsLoggedIn(_parent.Model.Patient.ID);

					if (ppiLive != null && ppiLive.IsConnected)
					{
						await _parent.trainingRoomService.SendJumpToPrevTherapeuticTaskToTrainingRoom(
							ppiLive.PatientPanelInstance.GlobalId, _parent.Model.Patient.ID);
					}
				}
				catch (EvvanorException)
				{
					SelectedTaskInJumpSelector = CurrentlyRunningTask;
					_isWaitingForTaskJump = _parent.IsWaitingForTask = false;
					return;
				}
				_isWaitingForTaskJump = _parent.IsWaitingForTask = false;
				IsJumpSelectorVisible = false;
			}

			public async void JumpToSelectedTT(Guid guid)
			{
				if (_isWaitingForTaskJump == true)
					return;

				if (IsResearchWorkout || IsDementiaWorkout)
					return;

				// Jumping to the task that already runs does nothing.
				if (_parent.Model.WorkoutReport.CurrentlyRunningTask.TherapeuticTask.InstanceId == guid)
					return;

				// Single throws if the id is not among the running segment's items.
				SelectedTaskInJumpSelector = _allTTsInSegment.Single(tt => tt.TherapeuticTask.InstanceId == guid);

				_isWaitingForTaskJump = _parent.IsWaitingForTask = true;

				try
				{
					var ppiLive = _parent.trainingRoomService.TrainingRoom.WhereIsLoggedIn(_parent.Model.Patient.ID);

					if (ppiLive != null && ppiLive.IsConnected)
					{
						await _parent.trainingRoomService.SendJumpToTherapeuticTaskToTrainingRoom(
							ppiLive.PatientPanelInstance.GlobalId, _parent.Model.Patient.ID, guid);
					}
				}
				catch (EvvanorException)
				{
					SelectedTaskInJumpSelector = CurrentlyRunningTask;
					_isWaitingForTaskJump = _parent.IsWaitingForTask = false;
					return;
				}
				_isWaitingForTaskJump = _parent.IsWaitingForTask = false;
				IsJumpSelectorVisible = false;
			}

			/// <summary>
			/// First and Last require at least one item; both read the IsSelected flag, not the
			/// running task.
			/// </summary>
			bool IsCurrentTaskFirstInSegment => AllTTsInSegment.First().IsSelected;

			bool IsCurrentTaskLastInSegment => AllTTsInSegment.Last().IsSelected;

			/// <summary>
			/// A segment counts as evaluation when its running task has the Evaluation type.
			/// </summary>
			bool IsEvaluationSegment => _parent.Model.WorkoutReport.CurrentlyRunningTask.TherapeuticTask.TaskType == TherapeuticTaskTypes.Evaluation;

			bool IsResearchWorkout => _parent.Model.WorkoutReport.Workout.IsResearchWorkout;

			bool IsDementiaWorkout => _parent.Model.WorkoutReport.Workout.WorkoutTemplate.IsDementiaTemplate;

			void evaluateNewAllTTsInSegment(WorkoutSegment workoutSegment)
			{
				// Fresh wrappers replace the old ones, so earlier selection flags are lost;
				// SelectedTaskInJumpSelector restores the selection by instance id.
				AllTTsInSegment.Clear();

				if (workoutSegment != null)
				{
					foreach (var tt in workoutSegment.Tasks)
					{
						AllTTsInSegment.Add(new TherapeuticTaskInJumpSelector(tt));
					}
				}

				// Stored even when null, so a segment appearing later has a different hash and
				// triggers a rebuild.
				_workoutSegmentUsedToEvaluateTTs = workoutSegment;
			}

			void setupLinkedList()
			{
				_tasksLinkedList = new LinkedList<TherapeuticTaskInJumpSelector>(_allTTsInSegment);
			}

			void selectCurrentTaskOrPreviousIfWaiting(TherapeuticTaskInJumpSelector previoslySelectedTask)
			{
				// A pending jump keeps the previously selected task; otherwise the running task is
				// selected.
				if (_isWaitingForTaskJump == true)
				{
					SelectedTaskInJumpSelector = previoslySelectedTask;
					return;
				}

				SelectedTaskInJumpSelector = CurrentlyRunningTask;
			}

			/// <summary>
			/// Selection wrapper for one task in the jump list; IsSelected raises change
			/// notifications so the list highlight follows the controller.
			/// </summary>
			public class TherapeuticTaskInJumpSelector : ObservableObject
			{
				TherapeuticTask _therapeuticTask;
				bool _isSelected;

				public TherapeuticTaskInJumpSelector(TherapeuticTask therapeuticTask)
				{
					_therapeuticTask = therapeuticTask;
				}

				public bool IsSelected
				{
					get { return _isSelected; }
					set { _isSelected = value; RaisePropertyChanged("IsSelected"); }
				}

				/// <summary>
				/// The logo path is looked up from the task id each time it is read.
				/// </summary>
				public string LogoPath => PathProvider.GetTherapeuticTaskLogoPath(TherapeuticTask.Id);

				public TherapeuticTask TherapeuticTask => _therapeuticTask;
			}
		}
	}
}
