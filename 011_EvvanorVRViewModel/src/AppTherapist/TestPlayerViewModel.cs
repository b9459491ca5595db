/*
 * Loads recorded tests from an XML test-run file, lets the user browse them by category, filter
 * and select them, and plays the chosen ones against a patient panel instance for a chosen
 * patient. LoadModelFromFile parses the file into a TestPlayerModel, UpdateModel wraps its root
 * category in one CategoryPresenter, and ReloadTestCasesCommand puts a category's tests into
 * TestCasesInCategory, which LoadedTestCases then filters. StartTestingCommand makes sure a
 * patient and instance are set, picks a subset through TryGetTestsSubset, opens a live
 * workout-report preview and hands the list to the nested TestPlayback singleton, which runs the
 * tests one after another and then forces a logout of the instance. Running tests send questions
 * and instructions through the Messenger on the "ask" and "instruction" tokens, and answers go
 * back on "respond".
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Helpers.Entities;
using Evvanor.VR.ViewModel.Helpers.TestAutomation;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using ClosedXML.Excel;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class TestPlayerViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// Static, so every instance of this view model shares the last opened path and its parsed
        /// XML, including an instance built by Fake; the property below only adds change
        /// notification.
        /// </summary>
        public static string openedTestRunFilePath;
        /// <summary>
        /// Root element of the last loaded file, set by LoadModelFromFile before the model is
        /// built; it stays set even if building the model then throws.
        /// </summary>
        public static XElement xTestRunLoaded;
        public string OpenedTestRunFilePath
        {
            get
            {
                return openedTestRunFilePath;
            }
            set
            {
                openedTestRunFilePath = value;
                // Only this instance raises the change, although the backing field is shared by
                // all instances.
                RaisePropertyChanged(nameof(OpenedTestRunFilePath));
            }
        }

        private readonly INavigationService navigationService;
        private readonly ITrainingRoomService trainingRoomService;
        private readonly ITherapistService therapistService;
        private readonly ISharedService sharedService;
        private readonly ISettingsService settingsService;
        private readonly IDialogService dialogService;

        private TestPlayerModel _model;      
        private Test _selectedTestCase;
        private Question _displayedQuestion;
        private string _instructionToBeDisplayed;
        private bool _isBusy;
        private bool _isTestingRunning;
        private string _patientId;
        private PatientPanelInstance _instanceToBeUsed;
        private ObservableCollection<CategoryPresenter> _testCategories;
        private ObservableCollection<Test> _selectedTestCases;
        private string _filter;
        private WorkoutReportViewModel _previewViewModel;
        /// <summary>
        /// With the default option, a run takes only the tests the user picked into
        /// SelectedTestCases.
        /// </summary>
        private TestRunningOptions _testRunningOption = TestRunningOptions.RunSelected;
        /// <summary>
        /// Starts empty rather than null, so LoadedTestCases is an empty list until a category is
        /// chosen.
        /// </summary>
        private ObservableCollection<Test> _testCasesInCategory = new ObservableCollection<Test>();
        /// <summary>
        /// Both counters start at 1, so a progress display reads 1 of 1 before any run;
        /// StartTestingCommand resets them and PrepareNextTest advances the index.
        /// </summary>
        private int _currentlyRunningTestIndex = 1;
        private int _totalTestsInQueue = 1;
        /// <summary>
        /// Defaults to true; only StopTestingCommand passes it on, and TestPlayback.StopTests sets
        /// it on the test that was running when stopped.
        /// </summary>
        private bool _doNotSaveReferenceRecords = true;
        private int _selectedPlotTabIndex;

        /// <summary>
        /// Leaves every service null and creates no commands; Fake uses it, so such an instance
        /// carries only a model.
        /// </summary>
        public TestPlayerViewModel() { }

        /// <summary>
        /// Commands are created before the instance-lost handler is attached, and RegisterMe
        /// receives the fully set-up instance last.
        /// </summary>
        public TestPlayerViewModel(INavigationService navigationService, IDialogService dialogService, ITrainingRoomService trainingRoomService, ITherapistService therapistService, ISharedService sharedService, ISettingsService settingsService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.trainingRoomService = trainingRoomService;
            this.therapistService = therapistService;
            this.sharedService = sharedService;
            this.settingsService = settingsService;

            InitializeCommands();
            // If the patient panel instance drops while a run is in progress, the handler below
            // stops the run.
            this.trainingRoomService.PatientPanelInstanceLost += TrainingRoomService_PatientPanelInstanceLost;

            RegisterMe<TestPlayerViewModel>(this);
        }

        /// <summary>
        /// StopTesting is called with its default argument here, so the interrupted test gets
        /// DoNotSaveReferenceRecords = false rather than the user's checkbox value.
        /// </summary>
        private async void TrainingRoomService_PatientPanelInstanceLost(object sender, EventArgs e)
        {
            if (IsTestingRunning)
            {
                await StopTesting();
            }
        }

        /// <summary>
        /// Builds a view model from TestPlayerModel.Fake with no services; its commands stay null
        /// because InitializeCommands runs only in the other constructor.
        /// </summary>
        public static TestPlayerViewModel Fake()
        {
            TestPlayerViewModel viewModel = new TestPlayerViewModel();
            viewModel.UpdateModel(TestPlayerModel.Fake());
            return viewModel;
        }

        // bindings
        public string Title => "Test Player";
        public string SubTitle => string.Empty;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }
        public bool IsTestingRunning
        {
            get => _isTestingRunning;
            set
            {
                _isTestingRunning = value;
                RaisePropertyChanged(nameof(IsTestingRunning));
            }
        }
        public ObservableCollection<CategoryPresenter> TestCategories
        {
            get => _testCategories;
            set
            {
                _testCategories = value;
                RaisePropertyChanged(nameof(TestCategories));
            }
        }
        public CategoryPresenter SelectedCategory { get; set; }
        /// <summary>
        /// LoadedTestCases and its count derive from this collection, so the setter raises change
        /// notifications for them too.
        /// </summary>
        public ObservableCollection<Test> TestCasesInCategory
        {
            get => _testCasesInCategory;
            set
            {
                _testCasesInCategory = value;
                RaisePropertyChanged(nameof(TestCasesInCategory));
                RaisePropertyChanged(nameof(LoadedTestCases));
                RaisePropertyChanged(nameof(LoadedTestCasesAmount));
            }
        }
        /// <summary>
        /// Built fresh on every read: all tests of the category, or only those whose TestDetails
        /// text contains Filter with both sides lowered. For example, the filter "Grip" keeps a
        /// test whose details read "left grip hold". Because each read returns a new collection,
        /// bindings refresh only when a change is raised for this property, as the
        /// TestCasesInCategory setter and FilterTestsCommand do.
        /// </summary>
        public ObservableCollection<Test> LoadedTestCases
        {
            get
            {
                if (TestCasesInCategory == null)
                    return new ObservableCollection<Test>();

                if (string.IsNullOrWhiteSpace(Filter))
                    return new ObservableCollection<Test>(TestCasesInCategory);

                return new ObservableCollection<Test>(TestCasesInCategory.Where(t => t.TestDetails.ToString().ToLower().Contains(Filter.ToLower())));
            }

        }
        /// <summary>
        /// Counts a newly built filtered list, so each read filters the whole category again.
        /// </summary>
        public int LoadedTestCasesAmount => LoadedTestCases?.Count ?? 0;
        public Test SelectedTestCase
        {
            get => _selectedTestCase;
            set
            {
                _selectedTestCase = value;
                RaisePropertyChanged(nameof(SelectedTestCase));
            }
        }
        public ObservableCollection<Test> SelectedTestCases
        {
            // Created empty on first read, so callers never get null.
            get => _selectedTestCases ??= new ObservableCollection<Test>();
            set
            {
                _selectedTestCases = value;
                RaisePropertyChanged(nameof(SelectedTestCases));
            }
        }
        public string Filter
        {
            get => _filter;
            // Changing Filter does not refresh LoadedTestCases by itself; the list is rebuilt only
            // when FilterTestsCommand runs.
            set
            {
                _filter = value;
                RaisePropertyChanged(nameof(Filter));
                RaisePropertyChanged(nameof(IsAnyFilterOn));
            }
        }
        /// <summary>
        /// A filter made only of spaces makes this true, while LoadedTestCases treats it as no
        /// filter and shows every test.
        /// </summary>
        public bool IsAnyFilterOn => !string.IsNullOrEmpty(Filter);
        public string PatientId
        {
            get => _patientId;
            set
            {
                _patientId = value;
                RaisePropertyChanged(nameof(PatientId));
            }
        }
        /// <summary>
        /// Fetched in RequestWorkoutReportPreview and used to build the report model; Initialize
        /// reopens the preview only when it is set.
        /// </summary>
        public PatientLight Patient { get; set; }
        public PatientPanelInstance InstanceToBeUsed
        {
            get => _instanceToBeUsed;
            set
            {
                _instanceToBeUsed = value;
                RaisePropertyChanged(nameof(InstanceToBeUsed));
                RaisePropertyChanged(nameof(InstanceName));
            }
        }
        /// <summary>
        /// Null while no instance is chosen.
        /// </summary>
        public string InstanceName => InstanceToBeUsed?.MachineName;
        public int CurrentlyRunningTestIndex
        {
            get
            {
                return _currentlyRunningTestIndex;
            }
            set
            {
                _currentlyRunningTestIndex = value;
                RaisePropertyChanged(nameof(CurrentlyRunningTestIndex));
            }
        }
        public int TotalTestsInQueue
        {
            get
            {
                return _totalTestsInQueue;
            }
            set
            {
                _totalTestsInQueue = value;
                RaisePropertyChanged(nameof(TotalTestsInQueue));
            }
        }
        public TestRunningOptions TestRunningOption
        {
            get
            {
                return _testRunningOption;
            }
            set
            {
                _testRunningOption = value;
                RaisePropertyChanged(nameof(TestRunningOption));
            }
        }
        public bool DoNotSaveReferenceRecords
        {
            get
            {
                return _doNotSaveReferenceRecords;
            }
            set
            {
                _doNotSaveReferenceRecords = value;
                RaisePropertyChanged(nameof(DoNotSaveReferenceRecords));
            }
        }
        /// <summary>
        /// The setter also raises TestCategories because views bound to it depend on the model;
        /// UpdateModel sets TestCategories itself right after.
        /// </summary>
        public TestPlayerModel Model
        {
            get => _model;
            set
            {
                _model = value;
                RaisePropertyChanged(nameof(Model));
                RaisePropertyChanged(nameof(TestCategories));
            }
        }
        /// <summary>
        /// Set from "ask" messages and cleared after an answer is sent or when testing starts or
        /// stops.
        /// </summary>
        public Question DisplayedQuestion
        {
            get => _displayedQuestion;
            set
            {
                _displayedQuestion = value;
                RaisePropertyChanged(nameof(DisplayedQuestion));
                RaisePropertyChanged(nameof(IsQuestionDisplayed));
            }
        }
        /// <summary>
        /// Set from "instruction" messages; an empty string hides the instruction panel through
        /// IsInstructionDisplayed.
        /// </summary>
        public string InstructionToBeDisplayed
        {
            get => _instructionToBeDisplayed;
            set
            {
                _instructionToBeDisplayed = value;
                RaisePropertyChanged(nameof(InstructionToBeDisplayed));
                RaisePropertyChanged(nameof(IsInstructionDisplayed));
            }
        }
        public bool IsInstructionDisplayed => !string.IsNullOrEmpty(InstructionToBeDisplayed);
        public bool IsQuestionDisplayed => DisplayedQuestion != null;
        public WorkoutReportViewModel PreviewViewModel
        {
            get => _previewViewModel;
            set
            {
                _previewViewModel = value;
                RaisePropertyChanged(nameof(PreviewViewModel));
            }
        }
        public string PreviewPageType = "Evvanor.VR.AppTherapist.Views.WorkoutReportView";
        public int SelectedPlotTabIndex
        {
            get => _selectedPlotTabIndex;
            set
            {
                _selectedPlotTabIndex = value;
                RaisePropertyChanged(nameof(SelectedPlotTabIndex));
            }
        }

        /// <summary>
        /// All commands are assigned in InitializeCommands and stay null for an instance made with
        /// the parameterless constructor.
        /// </summary>
        public RelayCommand BackCommand { get; set; }
        public RelayCommand OpenFileCommand { get; set; }
        public RelayCommand ChoosePatientAndInstanceCommand { get; set; }
        public RelayCommand FilterTestsCommand { get; set; }
        public RelayCommand StartTestingCommand { get; set; }
        public RelayCommand StopTestingCommand { get; set; }
        public RelayCommand RefreshChartsCommand { get; set; }
        public RelayCommand<Test> RemoveRecordCommand { get; set; }
        public RelayCommand RemoveAllSelectedRecordsCommand { get; set; }
        public RelayCommand RunComparerCommand { get; set; }
        public RelayCommand RunComparerForAllSelectedCommand { get; set; }
        public RelayCommand<CategoryPresenter> ReloadTestCasesCommand { get; set; }
        public RelayCommand<object> SendSelectedTestsCommand { get; set; }
        public RelayCommand QuestionPositiveAnswerCommand { get; set; }
        public RelayCommand QuestionNegativeAnswerCommand { get; set; }
        public RelayCommand<PlotModel> SelectAllPlotSeriesCommand { get; set; }
        public RelayCommand<PlotModel> UnselectAllPlotSeriesCommand { get; set; }

        // methods
        public void Initialize(object model, string visualStateName = null)
        {
            // Restores the patient and instance saved by earlier selections first, so
            // StartTestingCommand can skip the selectors when both still resolve.
            LoadSavedPatientAndInstance();

            // Looks for a default test-run file three folders above the working directory; if it
            // exists it is loaded right away, and a parse failure is only logged, leaving the
            // empty model that LoadModelFromFile set.
            string directory = CreateInitialDirectory("testRun_2023.1");

            if (System.IO.File.Exists(directory))
            {
                try
                {
                    LoadModelFromFile(directory);
                }
                catch (Exception ex)
                {
                    Common.Utility.ExceptionHandler.Handle(ex, "LMFF()");
                }
            }
            // Unregistering before registering keeps repeated navigations to this view from
            // stacking handlers for the same token.
            Messenger.Default.Unregister<Question>(this, "ask");
            Messenger.Default.Register<Question>(this, "ask", (question) =>
            {
                DisplayedQuestion = question;
            });

            Messenger.Default.Unregister<string>(this, "instruction");
            Messenger.Default.Register<string>(this, "instruction", (text) =>
            {
                InstructionToBeDisplayed = text;
            });

            // Returning to the view while a run is active rebuilds and shows the live preview
            // again.
            if (IsTestingRunning && PreviewViewModel != null && Patient != null)
            {
                DisplayWorkoutReport();
            }
        }
        public void OnNavigatingOut()
        {
            // Lets the embedded preview run its own navigation-out handling.
            PreviewViewModel?.OnNavigatingOut();
        }
        public void OnNavigatedBack()
        {
            // When a preview exists, tells the view to show it if a run is still going, otherwise
            // to close it.
            if (PreviewViewModel != null)
                Messenger.Default.Send(IsTestingRunning ? TestPlayerMessages.ShowPreview : TestPlayerMessages.ClosePreview);
        }
        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });
            // The filter shows only XML files whose names start with testRun_; when loading fails,
            // the user sees a message and the model has already been reset to empty by
            // LoadModelFromFile.
            OpenFileCommand = new RelayCommand(async () =>
            {
                string sampleFileDir = CreateInitialDirectory("testRun_2021.2");
                string testRunFileFilter = "(*.xml)|testRun_*.xml";
                OpenFileDialog openDialog = new OpenFileDialog { InitialDirectory = sampleFileDir, Filter = testRunFileFilter };

                // ShowDialog returns a nullable bool, so only an explicit true counts as a chosen
                // file.
                if (openDialog.ShowDialog() == true)
                {
                    try
                    {
                        LoadModelFromFile(openDialog.FileName);
                    }
                    catch
                    {
                        await dialogService.ShowMessage("Failed to load file", string.Empty, true);
                    }
                }
            });
            ChoosePatientAndInstanceCommand = new RelayCommand(async () =>
            {
                await SelectPatientAndInstance();
            });
            FilterTestsCommand = new RelayCommand(() =>
            {
                // The selection is kept in a local and assigned back after the list is rebuilt, so
                // filtering does not lose the selected test.
                Test currTestCase = SelectedTestCase;

                RaisePropertyChanged(nameof(LoadedTestCases));

                SelectedTestCase = currTestCase;
            });
            StartTestingCommand = new RelayCommand(async () =>
            {
                // The selectors open only if the patient or instance is missing; the check repeats
                // because the user can cancel them.
                if (string.IsNullOrEmpty(PatientId) || InstanceToBeUsed == null)
                {
                    await SelectPatientAndInstance();
                }

                if (string.IsNullOrEmpty(PatientId) || InstanceToBeUsed == null)
                {
                    return;
                }

                // Stops without a message when the instance cannot be reached for this patient.
                if (!(await trainingRoomService.IsInstanceAccessible(InstanceToBeUsed, PatientId)))
                {
                    return;
                }

                // TryGetTestsSubset has already shown a message when it returns an empty list.
                List<Test> tests = await TryGetTestsSubset();

                if (!tests.Any())
                {
                    return;
                }

                // The preview is prepared before the queue counters and the running flag are set.
                await RequestWorkoutReportPreview();

                TotalTestsInQueue = tests.Count;
                CurrentlyRunningTestIndex = 1;

                IsTestingRunning = true;

                DisplayedQuestion = null;

                // Awaits the whole queue; the flag goes back to false only when StartTests
                // returns, after all tests finish, after a caught error, or after StopTests
                // empties the queue and the current test returns.
                await TestPlayback.Instance.StartTests(tests, InstanceToBeUsed, PatientId, this);

                IsTestingRunning = false;
            });
            StopTestingCommand = new RelayCommand(async () =>
            {
                // Passes the user's choice about reference records to the test that is
                // interrupted.
                await StopTesting(DoNotSaveReferenceRecords);
            });
            RefreshChartsCommand = new RelayCommand(RefreshCharts);
            SelectAllPlotSeriesCommand = new RelayCommand<PlotModel>((plotModel) =>
            {
                // "all" makes every series visible; any other mode string hides them all.
                SelectSeries(plotModel, "all");
            });
            UnselectAllPlotSeriesCommand = new RelayCommand<PlotModel>((plotModel) =>
            {
                SelectSeries(plotModel, "none");
            });
            RemoveRecordCommand = new RelayCommand<Test>(async (test) =>
            {
                // Asks for confirmation of this one test, then removes its records and refreshes
                // its charts and images.
                DialogResponse response = await dialogService.ShowYesNoMessage($"Delete test {test.ID}?", "remove");

                if (response == DialogResponse.Yes)
                {
                    test.RemoveRecords();
                    test.RefreshCharts();
                    test.RefreshImages();
                }
            });
            RemoveAllSelectedRecordsCommand = new RelayCommand(async () =>
            {
                var selectedIDs = SelectedTestCases.Select(x => x.ID).ToList();
                // The IDs go one per line in the prompt; for tests A and B the text reads "Delete
                // tests:\n A\nB?".
                DialogResponse response = await dialogService.ShowYesNoMessage($"Delete tests:\n {string.Join("\n", selectedIDs)}?", "remove");

                if (response == DialogResponse.Yes)
                {
                    SelectedTestCases.ForEach(test =>
                    {
                        test.RemoveRecords();
                        test.RefreshCharts();
                        test.RefreshImages();
                    });
                }
            });
            RunComparerCommand = new RelayCommand(async () =>
            {
                // Does nothing when no test is selected, the test has no records, or a comparison
                // on it is already running.
                if (SelectedTestCase != null && SelectedTestCase.HasRecords && !SelectedTestCase.IsRunningComparison)
                {
                    await SelectedTestCase.RunVerificationAndComparer();
                }
            });
            RunComparerForAllSelectedCommand = new RelayCommand(async () =>
            {
                // Runs the comparisons one at a time, making each test the selected one so the
                // view shows the test being compared.
                List<Test> selectedTests = SelectedTestCases.Where(c => c.HasRecords && !c.IsRunningComparison).ToList();
                if (!selectedTests.Any())
                {
                    await dialogService.ShowMessage("No tests to run comparer", string.Empty, true);
                    return;
                }
                foreach (Test test in selectedTests)
                {
                    SelectedTestCase = test;
                    await SelectedTestCase.RunVerificationAndComparer();
                }
            });
            ReloadTestCasesCommand = new RelayCommand<CategoryPresenter>((selectedCategory) =>
            {
                // SelectedCategory is updated even to null, but a null category leaves the
                // previous test list shown.
                SelectedCategory = selectedCategory;

                if (selectedCategory != null)
                {
                    TestCasesInCategory = selectedCategory.Tests;
                }
            });
            // Receives the view's multi-selection as a plain object; a non-enumerable or empty
            // argument leaves SelectedTestCases as it was, otherwise the collection is replaced
            // with a new instance.
            SendSelectedTestsCommand = new RelayCommand<object>(selectedTests =>
            {
                var typedTests = (selectedTests as IEnumerable<object> ?? Array.Empty<object>()).ToList();

                if (!typedTests.Any()) return;

                SelectedTestCases = new ObservableCollection<Test>();

                foreach (object item in typedTests)
                {
                    Test test = item as Test;

                    // Gives each test its first plot when none is chosen yet, so the charts area
                    // has a plot to show.
                    if (test.CurrentlySelectedPlot == null)
                    {
                        test.CurrentlySelectedPlot = test.Plots.FirstOrDefault();
                    }

                    SelectedTestCases.Add(test);
                }
            });
            QuestionPositiveAnswerCommand = new RelayCommand(() =>
            {
                // Records the user's answer on the displayed question before it is sent back.
                DisplayedQuestion.Passed = true;
                SendQuestionResult();
            });
            QuestionNegativeAnswerCommand = new RelayCommand(() =>
            {
                DisplayedQuestion.Passed = false;
                SendQuestionResult();
            });
        }
        private async Task RequestWorkoutReportPreview()
        {
            // The preview view model is created once and reused on later runs; its
            // StubNavigationService points back at it through CurrentViewModel.
            if (PreviewViewModel == null)
            {

                StubNavigationService stubNavigation = new StubNavigationService();
                WorkoutReportViewModel viewModel = WorkoutReportViewModel.GetNotRegisteredViewModel(stubNavigation, dialogService, therapistService, trainingRoomService);

                stubNavigation.CurrentViewModel = viewModel;
                PreviewViewModel = viewModel;
            }

            // Fetches the patient only when the preview's model is absent or belongs to someone
            // else; with no model the ?. yields null, which never equals the non-empty PatientId
            // checked in StartTestingCommand, so the first run always fetches.
            if (PreviewViewModel.Model?.Patient.ID != PatientId)
            {
                Patient = await therapistService.GetPatientLight(PatientId);
            }

            DisplayWorkoutReport();
        }
        /// <summary>
        /// Rebuilds the report and then tells the view to show the preview.
        /// </summary>
        public void DisplayWorkoutReport()
        {
            ReloadWorkoutReport();
            Messenger.Default.Send(TestPlayerMessages.DisplayPreview);
        }
        public void ReloadWorkoutReport()
        {
            // Each call builds a new report model for Patient and opens the preview in its
            // LivePreview visual state; PreviewViewModel must already exist.
            WorkoutReportModel model = new WorkoutReportModel(Patient, null);
            PreviewViewModel.Initialize(model, nameof(WorkoutReportVisualStates.LivePreview));
        }
        private async Task StopTesting(bool doNotSaveRefRecords = false)
        {
            // The playback is stopped first, then the running flag and any open question are
            // cleared.
            await TestPlayback.Instance.StopTests(doNotSaveRefRecords);
            IsTestingRunning = false;
            DisplayedQuestion = null;
        }
        private void RefreshCharts()
        {
            // Invalidates every plot and its series of the currently selected test so the charts
            // redraw.
            foreach (Test.ActionResults plot in SelectedTestCase.Plots)
            {
                plot.InvalidatePlots();
                plot.InvalidateSeries();
            }
        }
        private void SelectSeries(PlotModel plotModel, string mode)
        {
            foreach (Series series in plotModel.Series)
            {
                series.IsVisible = mode == "all";
            }
            // Redraws the selected test's charts after visibility changes.
            RefreshCharts();
        }
        private void SendQuestionResult()
        {
            // Sent on the "respond" token before the question is cleared, because clearing first
            // would send null.
            Messenger.Default.Send(DisplayedQuestion, "respond");

            DisplayedQuestion = null;
        }
        /// <summary>
        /// The parameter is a file path. On any failure the model, categories and tests are reset
        /// to empty and the exception is rethrown so each caller decides how to report it;
        /// OpenedTestRunFilePath keeps the path that failed.
        /// </summary>
        private void LoadModelFromFile(string directory)
        {
            try
            {
                OpenedTestRunFilePath = directory;
                xTestRunLoaded = XElement.Load(OpenedTestRunFilePath);
                TestPlayerModel model = new TestPlayerModel(xTestRunLoaded);

                UpdateModel(model);
            }
            catch
            {
                Model = new TestPlayerModel();
                TestCategories = new ObservableCollection<CategoryPresenter>();
                TestCasesInCategory = new ObservableCollection<Test>();

                throw;
            }
        }
        private void UpdateModel(TestPlayerModel model)
        {
            // The tree has a single root presenter built from the model's root category.
            Model = model;
            TestCategories = new ObservableCollection<CategoryPresenter>()
            {
                new CategoryPresenter(Model.RootCategory)
            };
        }
        /// <summary>
        /// Loops until an instance is chosen: cancelling the instance selector returns to the
        /// patient selector, and cancelling the patient selector returns without changing
        /// InstanceToBeUsed. PatientId already holds each patient picked, even if the loop is later
        /// left by cancelling.
        /// </summary>
        private async Task SelectPatientAndInstance()
        {
            PatientPanelInstance instance = null;
            IPatient patient;

            do
            {
                patient = await SelectPatient();
                if (patient == null)
                    return;

                PatientId = patient.ID;

                instance = await SelectInstance(PatientId);
            }
            while (instance == null);

            InstanceToBeUsed = instance;
        }
        private void LoadSavedPatientAndInstance()
        {
            // Both settings are stored per logged-in therapist; the instance is matched by
            // comparing its GlobalId string with the saved value, and stays null when nothing
            // matches.
            PatientId = settingsService.GetUserSettingByName(therapistService.LoggedInTherapist.ID, "TestPlayerPatient");
            string ppiId = settingsService.GetUserSettingByName(therapistService.LoggedInTherapist.ID, "TestPlayerPPI");

            var instance = trainingRoomService.TrainingRoom.PatientPanelInstances.FirstOrDefault(e => e.PatientPanelInstance.GlobalId.ToString() == ppiId);

            InstanceToBeUsed = instance?.PatientPanelInstance;
        }
        private async Task<IPatient> SelectPatient()
        {
            PatientSelectorModel psm = new PatientSelectorModel();
            // The awaited navigation returns after the selector closes, and the selector fills
            // psm.Patient, which stays null if nothing was picked.
            await navigationService.AwaitableNavigate("Views/PatientSelectorView.xaml", psm, Key);

            if (psm.Patient != null)
            {
                // Only a picked patient is saved, so cancelling keeps the earlier saved value.
                settingsService.SetUserSettingByName(therapistService.LoggedInTherapist.ID, "TestPlayerPatient", psm.Patient.ID);
            }

            return psm.Patient;
        }
        private async Task<PatientPanelInstance> SelectInstance(string patientId)
        {
            PatientPanelInstance patientPanelInstanceToBeUsed = null;

            // The selector opens only when the therapist's superior has at least one instance in
            // the subscription; otherwise null is returned and SelectPatientAndInstance asks for a
            // patient again.
            if (therapistService.LoggedInTherapist.Superior.Subscription.PatientPanelInstances.Count >= 1)
            {
                PatientPanelInstanceSelectorModel ppism = new PatientPanelInstanceSelectorModel(patientId);
                await navigationService.AwaitableNavigate("Views/PatientPanelInstanceSelectorView.xaml", ppism, nameof(PatientPanelSelectorVisualStates.StartWorkout), Key);
                if (ppism.InstanceToBeUsed != null)
                {
                    patientPanelInstanceToBeUsed = ppism.InstanceToBeUsed.BaseData;
                    // Saves the chosen instance's GlobalId as a string, the form
                    // LoadSavedPatientAndInstance compares against.
                    settingsService.SetUserSettingByName(therapistService.LoggedInTherapist.ID, "TestPlayerPPI", patientPanelInstanceToBeUsed.GlobalId.ToString());
                }
            }

            return patientPanelInstanceToBeUsed;
        }
        private async Task<List<Test>> TryGetTestsSubset()
        {

            // Options that filter work on LoadedTestCases (the current category after the filter);
            // RunSelected ignores the filter and uses SelectedTestCases; RunFirstInSubcategory
            // works on SelectedCategory.
            switch (TestRunningOption)
            {
                case TestRunningOptions.RunAll:
                    return await GetFilteredTests(test => true);
                case TestRunningOptions.RunFailed:
                    // Passed is nullable, so only tests that explicitly failed are taken and tests
                    // with no result yet are left out.
                    return await GetFilteredTests(test => test.Passed != null && test.Passed == false);
                case TestRunningOptions.RunTestsWithRecordedData:
                    return await GetFilteredTests(test => test.HasRecords);
                case TestRunningOptions.RunTestsWithoutRecordedData:
                    return await GetFilteredTests(test => !test.HasRecords);
                case TestRunningOptions.RunSelected:
                    {
                        // With nothing selected the message is shown and an empty list is
                        // returned, which makes StartTestingCommand stop.
                        if (!SelectedTestCases.Any())
                        {
                            await dialogService.ShowMessage("No test selected");
                        }
                        return SelectedTestCases.ToList();
                    }
                case TestRunningOptions.RunFirstInSubcategory:
                    {
                        if (SelectedCategory == null)
                        {
                            await dialogService.ShowMessage("No category selected");
                            return new List<Test>();
                        }

                        List<Test> subset = new List<Test>();

                        // With subcategories, the first test of each direct subcategory is taken
                        // and empty ones are skipped: subcategories with 3, 0 and 2 tests give 2
                        // tests. Without subcategories, the category's own first test is used.
                        if (SelectedCategory.Subcategories.Any())
                        {
                            subset.AddRange(SelectedCategory.Subcategories.Select(c => c.Tests.FirstOrDefault()).Where(t => t != null));
                        }
                        else if (SelectedCategory.Tests.Any())
                        {
                            subset.Add(SelectedCategory.Tests.FirstOrDefault());
                        }

                        if (!subset.Any())
                        {
                            await dialogService.ShowMessage("There is no test matching the selected run criteria");
                        }

                        return subset;
                    }

                default:
                    return new List<Test>();
            }
        }

        private async Task<List<Test>> GetFilteredTests(Func<Test, bool> condition)
        {
            // An empty loaded list is reported as no category being selected, since the list comes
            // from the chosen category.
            if (!LoadedTestCases.Any())
            {
                await dialogService.ShowMessage("No category selected");
                return new List<Test>();
            }

            var subset = LoadedTestCases.Where(condition).ToList();

            if (!subset.Any())
            {
                await dialogService.ShowMessage("There is no test matching the selected run criteria");
            }

            return subset;
        }

        /// <summary>
        /// Crerating initial directory Root\DocumentationProvider\DocumentationProvider\bin
        /// </summary>
        private string CreateInitialDirectory(string testRunFileName)
        {
            // Goes three parents up from the working directory and appends the fixed subfolder
            // path and the name plus .xml; from C:\a\b\c\d it yields
            // C:\a\DocumentationProvider\DocumentationProvider\bin\<name>.xml. It returns a file
            // path and creates no folder.
            return @$"{System.IO.Directory.GetParent(System.IO.Directory.GetParent(System.IO.Directory.GetParent(Environment.CurrentDirectory).FullName).FullName).FullName}\DocumentationProvider\DocumentationProvider\bin\{testRunFileName}.xml";
        }

        // help class
        private class TestPlayback
        {
            /// <summary>
            /// Single instance shared by all view models, so StopTests can end a run that
            /// StartTests began, even when called from another handler.
            /// </summary>
            private static TestPlayback instance;

            private readonly ITrainingRoomService trainingRoomService;
            private readonly ITherapistService therapistService;

            /// <summary>
            /// Set on each StartTests call and used to move the selection and progress index as
            /// tests advance.
            /// </summary>
            private TestPlayerViewModel viewModel;
            private LinkedList<Test> tests;
            /// <summary>
            /// Cursor into the queue; when it is null the run loop ends and currentTest is null.
            /// </summary>
            private LinkedListNode<Test> currentTestNode;
            private Test currentTest => currentTestNode?.Value;

            private TestPlayback(ITrainingRoomService trainingRoomService, ITherapistService therapistService)
            {
                this.trainingRoomService = trainingRoomService;
                this.therapistService = therapistService;
            }

            /// <summary>
            /// Created on first access, with services taken from InstanceFactory rather than from
            /// the view model.
            /// </summary>
            public static TestPlayback Instance => instance ?? (instance = new TestPlayback(InstanceFactory.GetInstance<ITrainingRoomService>(), InstanceFactory.GetInstance<ITherapistService>()));

            internal async Task StartTests(List<Test> testsList, PatientPanelInstance patientPanelInstanceToBeUsed, string patientId, TestPlayerViewModel viewModel)
            {
                this.viewModel = viewModel;

                // The instance and patient are stored on static Test members, so every test in the
                // run and StopWorkout read the same values.
                Test.PatientPanelInstanceId = patientPanelInstanceToBeUsed.GlobalId;
                Test.PatientId = patientId;

                try
                {
                    PrepareTests(testsList);

                    currentTestNode = tests.First;

                    while (currentTestNode != null)
                    {
                        // Selecting each test before running it lets the view follow the test in
                        // progress.
                        this.viewModel.SelectedTestCase = currentTest;


                        await currentTest.RunTest();

                        // Moves the cursor only after the test's run completes, so tests never
                        // overlap.
                        PrepareNextTest();

                    }
                }
                catch (Exception e)
                {
                    // An exception from any test is logged and ends the rest of the queue, but the
                    // workout is still stopped below.
                    Common.Utility.ExceptionHandler.Handle(e, "StartTests");
                }

                await StopWorkout();
            }
            internal async Task StopTests(bool doNotSaveRefRecords = false)
            {
                // Marks every queued test as not running and empties the queue before the cursor
                // is touched.
                foreach (Test test in tests)
                {
                    test.IsRunning = false;
                }
                tests.Clear();

                if (currentTestNode != null)
                {

                    // The flag is set on the test that was running, which still holds a reference
                    // to it after the queue is cleared.
                    currentTestNode.Value.DoNotSaveReferenceRecords = doNotSaveRefRecords;
                }
                // A null cursor makes PrepareNextTest end StartTests' loop once the current
                // RunTest returns.
                currentTestNode = null;

                await StopWorkout();
            }

            private void PrepareTests(List<Test> testsList)
            {
                tests = new LinkedList<Test>(testsList);
            }
            private async Task StopWorkout()
            {
                // Logs the instance out only when the training room lists it as online; a failed
                // logout is ignored, so the stop still completes. For a stopped run this can
                // happen twice, once from StopTests and once when StartTests returns, with the
                // online check applied each time.
                if (trainingRoomService.TrainingRoom.PatientPanelInstances.FirstOrDefault(e => e.PatientPanelInstance.GlobalId == Test.PatientPanelInstanceId).IsOnline)
                {
                    try
                    {
                        await trainingRoomService.ForcedLogout(Test.PatientPanelInstanceId);
                    }
                    catch 
                    {
                    }
                }

            }
            private void PrepareNextTest()
            {
                // Advances to the next queued test, or to null after the last one.
                currentTestNode = currentTestNode?.Next;

                if (currentTestNode != null)
                {
                    // The index rises only when another test follows, so after the last of 3 tests
                    // it stays at 3 rather than becoming 4.
                    viewModel.CurrentlyRunningTestIndex++;
                }

            }
        }
    }
}
