/*
 * Represents one automated test defined by an XML element: the constructor turns each Flow/Action
 * element into an action object and keeps the Questions those actions carry. RunTest performs the
 * actions in order, stops the workout, saves statistics and verifies the reference records. It
 * then decides whether to keep or delete the freshly recorded reference files and, on a replay,
 * runs the question comparers. IsRunning is shared state: RunActions checks it between actions, so
 * clearing it stops the run early. The bindable flags, plots and image paths are refreshed by
 * raising property changes once the run ends.
 */
using Evvanor.Common;
using Evvanor.Common.DataComparer;
using Evvanor.Common.TestAutomation;
using Evvanor.Common.Utility;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.ViewModel.Helpers.TestAutomation.Actions;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using GalaSoft.MvvmLight;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.Helpers.TestAutomation
{
    public class Test : ObservableObject
    {
        /// <summary>
        /// Plot data for one workout action: four OxyPlot models built by TestDataPresenter, plus a
        /// bindable wrapper for every series in each model.
        /// </summary>
        public class ActionResults : ObservableObject
        {
            public ActionResults(ActionRequestWorkout action)
            {
                Id = action.Id;

                var presenter = new TestDataPresenter();

                PlotModelController = presenter.GenerateControllerData(action);
                PlotModelScene = presenter.GenerateSceneData(action);
                PlotModelFrames = presenter.GenerateFramesData(action);
                PlotModelStatistics = presenter.GenerateStatisticsData(action);

                // Each wrapper holds the very Series instance from its model, so setting
                // IsSelected on a wrapper changes IsVisible of that series inside the plotted
                // model.
                ControllerSeries = new ObservableCollection<ObservableSeries>(PlotModelController.Series.Select(series => new ObservableSeries(series)));
                SceneSeries = new ObservableCollection<ObservableSeries>(PlotModelScene.Series.Select(series => new ObservableSeries(series)));
                StatisticsSeries = new ObservableCollection<ObservableSeries>(PlotModelStatistics.Series.Select(series => new ObservableSeries(series)));
                FramesSeries = new ObservableCollection<ObservableSeries>(PlotModelFrames.Series.Select(series => new ObservableSeries(series)));
            }

            public PlotModel PlotModelController { get; private set; }
            public PlotModel PlotModelScene { get; private set; }
            public PlotModel PlotModelStatistics { get; private set; }
            public PlotModel PlotModelFrames { get; private set; }

            public ObservableCollection<ObservableSeries> ControllerSeries { get; private set; }
            public ObservableCollection<ObservableSeries> SceneSeries { get; private set; }
            public ObservableCollection<ObservableSeries> StatisticsSeries { get; private set; }
            public ObservableCollection<ObservableSeries> FramesSeries { get; private set; }

            public string Id { get; private set; }

            /// <summary>
            /// Returns one entry per ActionRequestWorkout, in Actions order; other action types are
            /// skipped and a test without workouts yields an empty collection.
            /// </summary>
            public static ObservableCollection<ActionResults> GenerateResults(Test test)
            {
                return new ObservableCollection<ActionResults>(test.Actions.OfType<ActionRequestWorkout>().Select(action => new ActionResults(action)));
            }

            /// <summary>
            /// InvalidatePlot(true) makes OxyPlot update each model's data before redrawing, so
            /// visibility changes made through the wrappers show up.
            /// </summary>
            public void InvalidatePlots()
            {
                PlotModelController.InvalidatePlot(true);
                PlotModelStatistics.InvalidatePlot(true);
                PlotModelFrames.InvalidatePlot(true);
                PlotModelScene.InvalidatePlot(true);
            }

            /// <summary>
            /// Raises IsSelected on every wrapper so bound controls reread Series.IsVisible after
            /// it was changed elsewhere.
            /// </summary>
            public void InvalidateSeries()
            {
                InvalidateSeriesCollection(ControllerSeries);
                InvalidateSeriesCollection(SceneSeries);
                InvalidateSeriesCollection(StatisticsSeries);
                InvalidateSeriesCollection(FramesSeries);
            }

            static void InvalidateSeriesCollection(ObservableCollection<ObservableSeries> seriesCollection)
            {
                foreach (var series in seriesCollection)
                {
                    series.Invalidate();
                }
            }
        }

        public class ObservableSeries : ObservableObject
        {
            public ObservableSeries(OxyPlot.Series.Series series)
            {
                Series = series;
            }

            public OxyPlot.Series.Series Series { get; private set; }

            /// <summary>
            /// Has no backing field; both the getter and the setter go straight to the wrapped
            /// series' IsVisible.
            /// </summary>
            public bool IsSelected
            {
                get => Series.IsVisible;
                set
                {
                    Series.IsVisible = value;
                    RaisePropertyChanged(nameof(IsSelected));
                }
            }

            public void Invalidate()
            {
                RaisePropertyChanged(nameof(IsSelected));
            }
        }


        //test
        public static Test Fake1 => new Test
        {
            ID = "hababba",
            TestDetails = new XElement("hejka", new XElement("wysiwyg", "babababa")),
        };

        /// <summary>
        /// Built through the private parameterless constructor, so only ID and TestDetails are set;
        /// Actions, Questions and the training room service stay null.
        /// </summary>
        public static Test Fake2 => new Test
        {
            ID = "hababba2",
            TestDetails = new XElement("hejka", new XElement("wysiwyg", "babababa")),
        };



        /// <summary>
        /// Resolved in the XML constructor; GenerateTestStats reads the training room through it to
        /// find the finished therapeutic task.
        /// </summary>
        ITrainingRoomService trainingRoomService;

        bool _hasRecords;
        bool _hasReplayedData;
        /// <summary>
        /// null means not yet verified; VerifyReferenceRecords sets it to true or false.
        /// </summary>
        bool? _referenceDataVerified = null;
        bool _isRunning = false;
        bool _isRunningComparison = false;

        /// <summary>
        /// When set during a run, TryRemoveOrForceRefrenceRecords discards the reference files
        /// recorded by that run and then clears the flag.
        /// </summary>
        bool _doNotSaveReferenceRecords = false;
        bool _isReplay = false;

        List<Report> _reports = new List<Report>();
        ObservableCollection<ActionResults> _plots;
        ActionResults _currentlySelectedPlot;

        Test()
        {
        }

        /// <summary>
        /// Runs while the constructor is still filling Actions, so an Ask_question action receives
        /// only the latest Request_Workout listed before it, or null if none precedes it. Any other
        /// Type value leaves action null and null is returned.
        /// </summary>
        ITestAction CreateAction(XElement xAction)
        {
            ITestAction action = null;
            ActionTypes actionType = StaticHelpers.ParseEnum<ActionTypes>((string)xAction.Attribute("Type"));
            ActionRequestWorkout previousWorkoutAction = (ActionRequestWorkout)this.Actions.LastOrDefault(e => e.Type == ActionTypes.Request_Workout);
            switch (actionType)
            {
                case ActionTypes.Ask_question:
                    action = new ActionAskQuestion(xAction, this, previousWorkoutAction);
                    break;
                case ActionTypes.Request_Workout:
                    action = new ActionRequestWorkout(xAction, this);
                    break;
                case ActionTypes.WaitForTaskEnd:
                    action = new ActionWaitForTaskEnd(xAction, this);
                    break;
                default:
                    break;
            }
            return action;
        }

        /// <summary>
        /// Example element: Test Id="T1" recordable="true" purpose="..." CM="3" containing Flow
        /// with Action children. CM="3" gives ControlModeId 3, while a missing or non-numeric CM
        /// gives null.
        /// </summary>
        public Test(XElement xTest)
        {
            this.trainingRoomService = InstanceFactory.GetInstance<ITrainingRoomService>();

            this.ID = (string)xTest.Attribute("Id");
            this.TestDetails = xTest;
            // The explicit XAttribute-to-bool cast uses XML boolean rules ("true", "false", "1",
            // "0") and throws on other text; a missing attribute gives false.
            this.Recordable = xTest.Attribute("recordable") != null ? (bool)xTest.Attribute("recordable") : false;

            Actions = new ObservableCollection<ITestAction>();
            // A Flow child is required: without it Element returns null and the loop throws.
            foreach (XElement action in xTest.Element("Flow").Elements("Action"))
            {
                Actions.Add(CreateAction(action));
            }

            // Taken once at construction, in action order; later edits to Actions do not change
            // it.
            Questions = new ObservableCollection<Question>(Actions.OfType<ActionAskQuestion>().Select(a => a.Question));
            Purpose = StaticHelpers.ParseEnum((string)xTest.Attribute("purpose"), TestPurposes.ImagesAndDataWithoutDiff);

            int cmId;
            ControlModeId = int.TryParse(xTest.Attribute("CM")?.Value, out cmId) ? cmId : (int?)null;
            // If every workout action already has a recording file, the test starts out as a
            // replay of existing reference data.
            IsReplay = DoRecordsExist();

            HasRecords = DoRecordsExist();
            HasReplayedData = DoReplayedDataExist();
        }

        /// <summary>
        /// Built lazily on first read; RefreshCharts clears the cache so the next read rebuilds
        /// from current action data.
        /// </summary>
        public ObservableCollection<ActionResults> Plots => _plots ?? (_plots = ActionResults.GenerateResults(this));

        public ActionResults CurrentlySelectedPlot
        {
            get => _currentlySelectedPlot;
            set
            {
                _currentlySelectedPlot = value;
                RaisePropertyChanged(nameof(CurrentlySelectedPlot));
            }
        }
        public bool IsRunning
        {
            get => _isRunning;
            set
            {
                _isRunning = value;
                RaisePropertyChanged(nameof(IsRunning));
            }
        }

        public bool IsRunningComparison
        {
            get => _isRunningComparison;
            set
            {
                _isRunningComparison = value;
                RaisePropertyChanged(nameof(IsRunningComparison));
            }
        }

        public string ID { get; private set; }
        /// <summary>
        /// Taken from the first question; null when the test has no questions.
        /// </summary>
        public string DesignInputId => Questions.FirstOrDefault()?.DesignInputId;
        public int? ControlModeId { get; private set; }
        /// <summary>
        /// Creates a new ControlMode on every read, with fixed variant A and an empty string.
        /// </summary>
        public ControlMode CM => (ControlModeId == null) ? null : new ControlMode(ControlModeId.Value, null, Variants.A, "");

        public bool HasRecords
        {
            get => _hasRecords;
            set
            {
                _hasRecords = value;
                RaisePropertyChanged(nameof(HasRecords));
            }
        }

        public bool HasReplayedData
        {
            get => _hasReplayedData;
            set
            {
                _hasReplayedData = value;
                RaisePropertyChanged(nameof(HasReplayedData));
            }
        }

        public bool DoNotSaveReferenceRecords
        {
            get => _doNotSaveReferenceRecords;
            set
            {
                _doNotSaveReferenceRecords = value;
                RaisePropertyChanged(nameof(DoNotSaveReferenceRecords));
            }
        }

        public bool IsReplay
        {
            get => _isReplay;
            set
            {
                _isReplay = value;
                RaisePropertyChanged(nameof(IsReplay));
            }
        }

        public bool Recordable { get; private set; }

        /// <summary>
        /// Undecided wins over failed: true, false, null gives null; true, false, true gives false.
        /// With no questions Any is false and All is true, so Passed is true.
        /// </summary>
        public bool? Passed =>
            Questions.Any(e => e.Passed == null) ? (bool?)null :
            Questions.All(e => e.Passed == true);

        public bool? ReferenceDataVerified
        {
            get => _referenceDataVerified;
            set
            {
                _referenceDataVerified = value;
                RaisePropertyChanged(nameof(ReferenceDataVerified));
            }
        }

        public string ReportTitle => $"Report for {ID}:";

        public List<Report> Reports
        {
            get => _reports;
            set => _reports = value;
        }

        /// <summary>
        /// All three image paths come from the first workout action only and fall back to an empty
        /// string when there is no workout action.
        /// </summary>
        public string ReferenceImagePath => Actions.OfType<ActionRequestWorkout>().FirstOrDefault()?.PathProvider.GetImagePath(true) ?? string.Empty;

        public string CheckedImagePath => Actions.OfType<ActionRequestWorkout>().FirstOrDefault()?.PathProvider.GetImagePath(false) ?? string.Empty;

        public string DiffImagePath => Actions.OfType<ActionRequestWorkout>().FirstOrDefault()?.PathProvider.GetDiffImagePath() ?? string.Empty;

        /// <summary>
        /// Returns the first non-null component description, across all reports in order, that
        /// contains the similarity label, or null if none does.
        /// </summary>
        public string ImageSimilarity => Reports.SelectMany(r => r.Components.Select(l => l.Description)).Where(l => l != null).FirstOrDefault(l => l.Contains("Images similarity:"));

        public DateTime TestStartedTimeStamp { get; private set; }


        public XElement TestDetails { get; private set; }
        /// <summary>
        /// Static, so shared by every Test; GenerateTestStats uses both to locate the patient, so
        /// they must be set before a run.
        /// </summary>
        public static Guid PatientPanelInstanceId { get; set; }
        public static string PatientId { get; set; }



        public ObservableCollection<ITestAction> Actions { get; private set; }
        public ObservableCollection<Question> Questions { get; private set; }
        public TestPurposes Purpose { get; private set; }

        public async Task RunTest()
        {
            try
            {
                TestStartedTimeStamp = DateTime.Now;
                IsRunning = true;
                // Resets the discard request so that only a request made during this run counts.
                DoNotSaveReferenceRecords = false;
                // Decided at the start: when every workout already has a recording, this run
                // replays and keeps the references; otherwise it records new ones.
                IsReplay = DoRecordsExist();

                Reports.Clear();
                await RunActions();

                // If IsRunning was cleared while actions ran, RunActions stopped early and
                // stopping, statistics and verification are skipped.
                if (IsRunning)
                {
                    await StopWorkout();
                    GenerateTestStats();
                    await VerifyReferenceRecords();
                }

                // Runs even for a stopped run, so a partial first recording is still removed
                // because Passed is then not true.
                await TryRemoveOrForceRefrenceRecords();

                if(IsReplay)
                {
                    await RunComparer();
                }

                RefreshCharts();
                RefreshImages();
                RaisePropertyChanged(nameof(Passed));
                RaisePropertyChanged(nameof(ReportTitle));
                RaisePropertyChanged(nameof(Reports));
                RaisePropertyChanged(nameof(ImageSimilarity));
                // Recomputed from disk, because this run may have written or deleted files.
                HasRecords = DoRecordsExist();
                HasReplayedData = DoReplayedDataExist();
                
                IsRunning = false;
            }
            catch
            {
                // Any failure ends the run here without rethrowing; if StopWorkout itself throws,
                // that exception leaves RunTest.
                IsRunning = false;
                await StopWorkout();
            }
        }

        async Task RunActions()
        {
            foreach (var action in Actions)
            {
                // Checked only between actions, so a stop request lets the current action finish
                // first.
                if (!IsRunning)
                    break;
                await action.PerformAction();
            }
        }

        async Task RunComparer()
        {
            IsRunningComparison = true;
            try
            {
                // Comparers run one after another, in action order.
                foreach (var ask in Actions.OfType<ActionAskQuestion>())
                {
                    await ask.RunComparer();
                }
            }
            finally
            {
                IsRunningComparison = false;
            }
        }


        async Task VerifyReferenceRecords()
        {
            IsRunningComparison = true;
            try
            {
                // Verifications for all workout actions run concurrently; with no workout actions
                // the empty result set makes All true.
                var results = await Task.WhenAll(Actions.OfType<ActionRequestWorkout>().Select(async action => await action.VerifyReferenceRecords()));
                ReferenceDataVerified = results.All(r => r == true);
            }
            catch
            {
                // Marks the data unverified and rethrows, so RunTest's catch still sees the
                // failure.
                ReferenceDataVerified = false;
                throw;
            }
            finally
            {
                IsRunningComparison = false;
            }
        }


        public void RefreshCharts()
        {
            // Dropping the cache and raising Plots makes bindings call the getter again, which
            // rebuilds the results.
            _plots = null;
            RaisePropertyChanged(nameof(Plots));
        }

        public void RefreshImages()
        {
            RaisePropertyChanged(nameof(ReferenceImagePath));
            RaisePropertyChanged(nameof(CheckedImagePath));
            RaisePropertyChanged(nameof(DiffImagePath));
        }

        /// <summary>
        /// Re-checks existing data without performing any actions; the comparer runs only if
        /// HasReplayedData, as last computed, is true. Charts are not rebuilt here.
        /// </summary>
        public async Task RunVerificationAndComparer()
        {
            Reports.Clear();

            await VerifyReferenceRecords();
            
            if(HasReplayedData)
            {
                await RunComparer();
            }

            RaisePropertyChanged(nameof(Passed));
            RaisePropertyChanged(nameof(ReportTitle));
            RaisePropertyChanged(nameof(Reports));
            RaisePropertyChanged(nameof(ImageSimilarity));

            RefreshImages();

        }

        #region public


        #region stop workout
        public async Task StopWorkout()
        {
            // Builds a one-off Stop_Workout action that is never added to Actions.
            var stopWorkoutAction = new ActionStopWorkout(new XElement("Action", new XAttribute("Type", ActionTypes.Stop_Workout.ToString())), this);
            await stopWorkoutAction.PerformAction();
        }
        #endregion

        #region removeRecords
        public void RemoveRecords()
        {
            RemoveReferenceRecords();
            RemoveReplayedRecords();
        }

        bool DoRecordsExist()
        {
            var actions = Actions.OfType<ActionRequestWorkout>().ToList();

            // True only if there is at least one workout action and each one's recording file
            // exists; no workouts gives false.
            return actions.Any() ? actions.All(action => File.Exists(action.PathProvider.GetRecordingPath())) : false;
        }
        bool DoReplayedDataExist()
        {
            var actions = Actions.OfType<ActionRequestWorkout>().ToList();

            // True if any workout action has at least one replayed file on disk.
            return actions.Any(action => action.PathProvider.GetAllReplayedFilesPaths().Any(File.Exists));
        }
        #endregion
        #endregion

        #region test results helpers
        void RemoveReferenceRecords()
        {
            // Deletes whichever reference files exist and skips missing ones; HasRecords is
            // cleared either way.
            foreach (var path in Actions.OfType<ActionRequestWorkout>().SelectMany(arw => arw.PathProvider.GetAllReferenceFilesPaths()))
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            HasRecords = false;
        }

        void RemoveReplayedRecords()
        {
            foreach (var path in Actions.OfType<ActionRequestWorkout>().SelectMany(arw => arw.PathProvider.GetAllReplayedFilesPaths()))
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            HasReplayedData = false;
        }

        /// <summary>
        /// Writes start and finish times as ticks, the incomplete flag, the task config and one
        /// child per statistic. HasRecords is only updated at the end of RunTest, so the path flag
        /// reflects whether records existed before this run.
        /// </summary>
        public void SaveStatistics(TherapeuticTaskResults tt, ITestRunPathProvider testPathProvider)
        {
            XElement xStats = new XElement("statistics");
            xStats.SetAttributeValue("TimeStarted", tt.TimeStarted.Ticks);
            xStats.SetAttributeValue("TimeFinished", tt.TimeTo.Ticks);
            xStats.SetAttributeValue("ForcedStop", tt.IsIncomplete);
            xStats.SetAttributeValue("Config", tt.TherapeuticTask.Config);
            foreach (Statistic status in tt.Statistics)
            {
                // Each statistic is serialized to XML text and parsed back into an element; text
                // that is not well-formed XML throws.
                xStats.Add(XElement.Parse(status.Serialize()));
            }
            xStats.Save(testPathProvider.GetStatsPath(!HasRecords));
        }

        void GenerateTestStats()
        {
            // Statistics are stored under the last workout action's paths; without one nothing is
            // saved, although the task lookup below still runs first.
            var lastWorkoutAction = (ActionRequestWorkout)this.Actions.LastOrDefault(e => e.Type == ActionTypes.Request_Workout);
            // Takes the latest workout report and its last finished task; each First or Last
            // throws if nothing matches, and RunTest's catch handles that.
            var therapeuticTask = trainingRoomService.TrainingRoom
                .PatientPanelInstances.First(e => e.PatientPanelInstance.GlobalId == PatientPanelInstanceId).Patients
                .First(e => e.ID == PatientId).WorkoutReports.Last().TherapeuticTasks.Last(e => e.IsFinished);
            if (lastWorkoutAction != null)
            {
                SaveStatistics(therapeuticTask, lastWorkoutAction.PathProvider);
            }
        }

        async Task TryRemoveOrForceRefrenceRecords()
        {
            // Triggers when a discard was requested or the test did not pass, including an
            // undecided result. On a first recording with a failed question, the new references
            // are awaited and deleted; on a replay, existing references are kept and only the flag
            // is reset.
            if (DoNotSaveReferenceRecords || Passed != true)
            {
                if(!IsReplay)
                {
                    // Waits first because files still being written or locked by the workout may
                    // not be deletable yet.
                    await WaitUntilAllReferenceFilesAreSaved();
                    RemoveReferenceRecords();
                }
                DoNotSaveReferenceRecords = false;
            }
        }

        async Task WaitUntilAllReferenceFilesAreSaved()
        {
            // & binds tighter than |, so this is (report files & ~Statistics) | Recording. For
            // example, a purpose giving Images|Statistics yields Images|Recording.
            TestFiles necessaryFiles = TestPurpose.GetReportElements(Purpose) & ~TestFiles.Statistics | TestFiles.Recording;

            var allPaths = Actions.OfType<ActionRequestWorkout>()
                .SelectMany(arw => arw.PathProvider.GetPaths(necessaryFiles, true))
                .ToList();

            var files = allPaths.Select(path => new FileInfo(path)).ToList();
            // 50 tries of 200 ms make about 10 seconds; after the last try the method returns
            // quietly and the deletion goes ahead regardless.
            for (int i = 0; i < 50; i++) //wait up to 10 seconds
            {
                if (files.All(file => CheckFile(file)))
                {
                    return;
                }
                else
                {
                    await Task.Delay(200);
                }
            }
        }

        static bool CheckFile(FileInfo file)
        {
            // FileInfo caches file state, so Refresh is needed before Exists reflects the file as
            // it is now.
            file.Refresh();
            if (!file.Exists)
                return false;
            return !StaticHelpers.IsFileLocked(file);
        }
        #endregion
    }
}
