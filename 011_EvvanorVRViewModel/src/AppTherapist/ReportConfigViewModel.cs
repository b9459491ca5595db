/*
 * Charts one patient's results for a single selected config over time, one line per statistic
 * type, and lets the user filter statistic types and executions, open the workout behind an
 * execution, view week notes and print. Initialize copies the statistic types that have results
 * for the selected config into a fresh category, collects their distinct execution times into
 * Executions, starts loading the task parameters and draws the plot. ProcessPlot rebuilds
 * PlotModel from the current IsSelected flags whenever a filter command runs, then puts the
 * vertical marker for SelectedExecution back. Clicking a series selects the nearest execution, and
 * clicking a note image lists that week's notes in a dialog. Initialize must run before the plot
 * or the commands are used, because they read Model without null checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Models.ChartModels;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using ClosedXML.Excel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Helpers.Entities;
using Evvanor.VR.ViewModel.ViewModels;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;


namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ReportConfigViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// Local copies of the statistic types that have at least one result for the selected
        /// config, exposed as StatisticTypes; their IsSelected flags decide which series are
        /// plotted. The copies carry no weekly reports, so data is always read from the originals
        /// in Model.ReportCategory and matched by Id.
        /// </summary>
        private readonly ObservableCollection<StatisticTypeResults> listHavingRequiredConfigResults = new ObservableCollection<StatisticTypeResults>();
        /// <summary>
        /// Distinct execution times for the selected config, sorted ascending by Initialize. The
        /// first and last entries bound the printed date range, and each entry's IsSelected filters
        /// its points into the plot.
        /// </summary>
        private readonly ObservableCollection<Execution> executions = new ObservableCollection<Execution>();
        /// <summary>
        /// Marker lines added by markExecutionAsBold, kept so the next call can remove exactly
        /// those lines and no other annotation.
        /// </summary>
        private readonly List<LineAnnotation> temporaryAnnotations = new List<LineAnnotation>();
        private bool _isLoadingPlot;
        private PlotModel _plotModel;
        private Execution _selectedExecution;
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;
        private bool _isBusy;
        private ReportConfigModel _model;
        private TherapeuticTaskFactory _configParametersPresenter;
        /// <summary>
        /// Maps each series created by the last CreateReportChartModel call to its original
        /// statistic type, including series left off the chart because they had no points. It is
        /// rebuilt on every call and handed to the print-out model.
        /// </summary>
        private Dictionary<LineSeries, StatisticTypeResults> statisticTypesForSeries;
        /// <summary>
        /// Toggled by ShowHideAnnotationsCommand; decides whether value text annotations are drawn
        /// in the on-screen plot and in the printed chart.
        /// </summary>
        private bool _showPlotAnnotations;

        /// <summary>
        /// One execution time in the Executions list. New instances start selected, so every
        /// execution is plotted until the user deselects it.
        /// </summary>
        public class Execution : ObservableObject
        {
            private DateTime _dateExecuted;
            private bool _isSelected;
            private bool _isHighlighted;
            
            public Execution(DateTime date)
            {
                _dateExecuted = date;
                _isSelected = true;
            }

            public DateTime DateExecuted
            {
                get { return _dateExecuted; }
                set { _dateExecuted = value; }
            }

            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }

            public bool IsHighlighted
            {
                get { return _isHighlighted; }
                set
                {
                    _isHighlighted = value;
                    RaisePropertyChanged("IsHighlighted");
                }
            }
        }

        /// <summary>
        /// Builds fixed sample data without services: a category with two statistic types, each
        /// holding five weekly reports with one config result. Random is seeded with 1, so the
        /// values are the same on every run. Initialize is called with it, all statistic types are
        /// selected and a sample task with a 30-second duration is shown as parameters.
        /// </summary>
        public ReportConfigViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
            var cat = new ReportCategory((StatisticCategories)110, 0);
            cat.AllConfigs.Add(new Config(cat, "johndoe", 3, 101, 11, HardwareType.Sensory) {IsSelected = true});
            cat.AllConfigs.Add(new Config(cat, "johndoe", 4, 101, 11, HardwareType.Sensory) {IsSelected = true});
            var random = new Random(1);
            var stat = new StatisticTypeResults(cat, 3 ) {};
            cat.StatisticTypes.Add(stat);
            var stat2 = new StatisticTypeResults(cat, 4 );
            cat.StatisticTypes.Add(stat2);
            for (int i = 1; i < 6; i++)
            {
                // The time is the week start for i, plus 10 + i/2 hours (integer division, so 10
                // for i=1 and 11 for i=2 or 3), plus 8*i minutes; for i=3 that is 11 hours and 24
                // minutes.
                var weeklyReport = new WeeklyReport(stat, StaticHelpers.GetWeekStartDate(i).AddHours(10 + i / 2).AddMinutes(10 * i - 2 * i));
                weeklyReport.ConfigResults.Add(new WeeklyConfigResult(weeklyReport, "johndoe",
                    80 + (i * 8) + random.Next(1, 8)));
                stat.WeeklyReports.Add(weeklyReport);
            }
            for (int i = 1; i < 6; i++)
            {
                var weeklyReport = new WeeklyReport(stat2, StaticHelpers.GetWeekStartDate(i).AddHours(10 + i / 2).AddMinutes(10 * i - 2 * i));
                weeklyReport.ConfigResults.Add(new WeeklyConfigResult(weeklyReport, "johndoe",
                    120 +(random.Next(2,6))));
                stat2.WeeklyReports.Add(weeklyReport);
            }
            var model = new ReportConfigModel(cat, new Patient {ID = "johndoe"}, new Config(cat, "johndoe", 4, 101, 11, HardwareType.Sensory));
            Initialize(model);
            // Initialize selects only the selected config's statistic type, so both sample types
            // are selected here and the plot is rebuilt to show both lines.
            StatisticTypes.ForEach(e => e.IsSelected = true);
            ProcessPlot();
            ConfigParametersPresenter = new TherapeuticTaskFactory(new TherapeuticTask(new WorkoutSegment(new WorkoutTemplate(), new Device(HardwareType.Sensory),new Guid()),101), Key);
            ConfigParametersPresenter.TherapeuticTask.Parameters.Where(p => p.Type == ParamTypes.Duration).First().AssignParamValues(new ParamDuration() {DurationInSeconds = 30});
        }

        /// <summary>
        /// Constructor for runtime use: commands are created here, and Model stays null until
        /// Initialize receives a ReportConfigModel.
        /// </summary>
        public ReportConfigViewModel(INavigationService navigationService, IDialogService dialogService, 
                                     ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();

            RegisterMe(this);
        }

        public string Title
        {
            // Empty until Initialize has assigned Model.
            get { return Model != null ? Model.ReportCategory.Name : ""; }
        }

        public string SubTitle
        {
            get { return Model != null? Model.Patient.DisplayedName: ""; }
        }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand UpdateSelectedStatisticTypesCommand { get; set; }
        public RelayCommand UpdateSelectedExecutionsCommand { get; set; }
        public RelayCommand<Execution> MouseClickExecutionCommand { get; set; }
        public RelayCommand PrintReportCommand { get; set; }
        public RelayCommand ShowHideAnnotationsCommand { get; set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }

        }


        public ReportConfigModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }

        public PlotModel PlotModel
        {
            // Assigning null, as ProcessPlot does, makes the next read create a fresh empty model,
            // so a binding never gets null.
            get { return _plotModel ?? (_plotModel = new PlotModel()); }
            set
            {
                _plotModel = value;
                RaisePropertyChanged("PlotModel");
            }
        }

        public Execution SelectedExecution
        {
            get { return _selectedExecution; }
            // Moves the marker line to the new execution and asks the view, through Messenger, to
            // scroll the list to it. Null removes the marker and sends no request.
            set
            {
                _selectedExecution = value;
                markExecutionAsBold(value, PlotModel);
                RaisePropertyChanged("SelectedExecution");
                if (value != null)
                {
                    Messenger.Default.Send(new BringExecutionIntoViewRequest(value.DateExecuted));
                }
            }
        }

        public bool IsAnyStatisticTypeSelected
        {
            get { return StatisticTypes.Any(e => e.IsSelected); }
        }

        public bool IsLoadingPlot
        {
            get { return _isLoadingPlot; }
            set
            {
                _isLoadingPlot = value;
                RaisePropertyChanged("IsLoadingPlot");
            }
        }

        /// <summary>
        /// Without a dialog service it returns fixed text. Otherwise it returns the
        /// category-specific tip, or the localized generic text when the tip is empty.
        /// </summary>
        public string MeasuredValueInfo
        {
            get
            {
                if (dialogService == null)
                {
                    return "Measured value info";
                }

                if (Model == null)
                {
                    return "";
                }

                var tip = ReportCategory.GetMeasureValueInfo(Model.ReportCategory.Type, dialogService);
                return !string.IsNullOrEmpty(tip) ? tip : dialogService.GetText("representativeValueForEachExecution");
            }
        }

        /// <summary>
        /// Assigns the field directly with annotations forced on, so no PlotModel change is raised;
        /// the next read of PlotModel returns this annotated model.
        /// </summary>
        public void OnNavigatingOut()
        {
            _plotModel = CreateReportChartModel(showAnnotations: true);
        }

        /// <summary>
        /// param must be a ReportConfigModel, otherwise the cast throws. All local lists are
        /// rebuilt from it, so calling it again replaces the earlier state.
        /// </summary>
        public void Initialize (object param, string visualStateName = null)
        {
            Model = (ReportConfigModel)param;

            listHavingRequiredConfigResults.Clear();
            // The copies are parented to a new category of the same kind, which leaves the
            // original statistic types and their selection untouched.
            var newCategory = CreateNewIReportCategory();
            // This local list hides the executions field until the field is refilled below.
            var executions = new List<DateTime>();
            foreach (var st in Model.ReportCategory.StatisticTypes)
            {
                foreach (var wr in st.WeeklyReports)
                {
                    foreach (var cr in wr.ConfigResults)
                    {
                        // Only results of the selected config count. A statistic type is copied
                        // once, checked by Id, however many weeks have results for it.
                        if (cr.ConfigId == Model.SelectedConfig.Id)
                        {
                            if (!listHavingRequiredConfigResults.Any(e => e.Id == st.Id))
                            {
                                var sNew = new StatisticTypeResults(newCategory, st.Id);
                                newCategory.StatisticTypes.Add(sNew);
                                listHavingRequiredConfigResults.Add(sNew);
                                // Only the selected config's own statistic type starts selected;
                                // the others are shown only after the user ticks them.
                                if (sNew.Id == Model.SelectedConfig.StatisticType.Id)
                                {
                                    sNew.IsSelected = true;
                                }
                            }

                            foreach (var result in cr.ScoreComponents)
                            {
                                // Keeps the first occurrence of each time, so an execution that
                                // appears in two statistic types yields a single entry.
                                if (!executions.Any(e => e == result.X))
                                {
                                    executions.Add(result.X);
                                }
                            }
                        }
                    }
                }
            }

            this.executions.Clear();
            // Ascending order makes First and Last the earliest and latest executions, which
            // PrintReportCommand relies on.
            foreach (var execution in executions.OrderBy(e => e))
            {
                this.executions.Add(new Execution(execution));
            }

            // The call is not awaited, so the plot below is built while the workout request is
            // still pending; IsBusy shows the loading state meanwhile.
            loadParameters();

            RaisePropertyChanged("IsAnyStatisticTypeSelected");
            ProcessPlot();
            RaisePropertyChanged("IsLoadingPlot");
            // MeasuredValueInfo depends on Model, so the binding is refreshed here.
            RaisePropertyChanged("MeasuredValueInfo");
        }

        /// <summary>
        /// Builds an empty category of the same kind: a pseudo category keeps PseudoType and
        /// VisualState, and any other category is cast to ReportCategory and keeps Type and SubId.
        /// Model.ReportCategory must be one of these two classes.
        /// </summary>
        private IReportCategory CreateNewIReportCategory()
        {
            IReportCategory newCategory;
            if (Model.ReportCategory is TtBasedPseudoReportCategory)
            {
                var categoryCasted = Model.ReportCategory as TtBasedPseudoReportCategory;
                newCategory = new TtBasedPseudoReportCategory(categoryCasted.PseudoType, categoryCasted.VisualState);
            }
            else
            {
                var categoryCasted = Model.ReportCategory as ReportCategory;
                newCategory = new ReportCategory(categoryCasted.Type, categoryCasted.SubId);
            }
            return newCategory;
        }

        /// <summary>
        /// Finds the first result of the selected config in the first local statistic type and
        /// reads the workoutId attribute of its first score component. It loads that workout and
        /// shows the parameters of the task for this config, or else of the task that ended at that
        /// execution time. Any exception, such as an empty list, a missing attribute or a service
        /// failure, clears the presenter. When no task matches, the previous presenter stays.
        /// </summary>
        private async Task loadParameters()
        {
            IsBusy = true;
            try
            {
                // StatisticTypes.First() is the first statistic type, in report order, that has
                // results for the config; its original supplies the weekly reports.
                var first =
                    Model.ReportCategory.StatisticTypes.First(e => e.Id == StatisticTypes.First().Id).WeeklyReports.SelectMany(e => e.ConfigResults).First(e => e.ConfigId == Model.SelectedConfig.Id);
                var result = first.ScoreComponents.First();
                var workoutId = (long)(result.XAdditionalInfo.Attribute("workoutId"));
                var workout = new WorkoutReport(await therapistService.GetPatientWorkout(Model.Patient.ID, workoutId));
                var task =
                    workout.TherapeuticTasks.FirstOrDefault(
                        e => e.TherapeuticTask.Config == Model.SelectedConfig.Id) ??
                    workout.TherapeuticTasks.FirstOrDefault(e => e.TimeTo == result.X);
                if (task != null)
                {
                    ConfigParametersPresenter = new TherapeuticTaskFactory(task.TherapeuticTask, Key);
                }
                IsBusy = false;
            }
            catch
            {
                ConfigParametersPresenter = null;
                IsBusy = false;
            }
        }

        public ObservableCollection<StatisticTypeResults> StatisticTypes
        {
            get { return listHavingRequiredConfigResults; }
        }

        public ObservableCollection<Execution> Executions
        {
            get { return executions; }
        }

        public TherapeuticTaskFactory ConfigParametersPresenter
        {
            get
            {
                return _configParametersPresenter;
            }
            set
            {
                _configParametersPresenter = value;
                RaisePropertyChanged("ConfigParametersPresenter");
            }
        }

        private void InitializeCommands()
        {
            // The two filter commands rebuild the plot. IsLoadingPlot is raised again because
            // ProcessPlot has already set it back to false.
            BackCommand = new RelayCommand(async () => { await this.navigationService.GoBack(this.Key); });
            UpdateSelectedStatisticTypesCommand = new RelayCommand(() =>
            {
                ProcessPlot();
                RaisePropertyChanged("IsLoadingPlot");
                RaisePropertyChanged("IsAnyStatisticTypeSelected");
            });
            UpdateSelectedExecutionsCommand = new RelayCommand(() =>
            {
                ProcessPlot();
                RaisePropertyChanged("IsLoadingPlot");
            });
            // Looks up the workout id stored with the score component at the clicked execution
            // time and loads that workout. It navigates to its report, highlighting the task that
            // ended at that time by its start ticks. After navigation returns, it asks the list to
            // scroll back to the execution. Exceptions only clear IsBusy.
            MouseClickExecutionCommand = new RelayCommand<Execution>(async execution =>
            {
                IsBusy = true;
                try
                {
                    var category = Model.ReportCategory;
                    var listToAdd = new List<StatisticTypeResults>();
                    // Original statistic types are collected because only they hold weekly
                    // reports. The filter is by Id alone and ignores IsSelected, so deselected
                    // types are searched too.
                    foreach (var st in category.StatisticTypes)
                    {
                        if (StatisticTypes.Any(e => e.Id == st.Id))
                        {
                            listToAdd.Add(st);
                        }
                    }

                    var workoutId =
                        (long)
                        (listToAdd.SelectMany(e => e.WeeklyReports)
                             .SelectMany(e => e.ConfigResults)
                             .Where(e => e.ConfigId == Model.SelectedConfig.Id)
                             .SelectMany(e => e.ScoreComponents)
                             .Where(e => e.X == execution.DateExecuted).First().XAdditionalInfo.Attribute("workoutId"));
                    var w = new WorkoutReport(await therapistService.GetPatientWorkout(Model.Patient.ID, workoutId));
                    // Needs an exact TimeTo match; without one, nothing is navigated to.
                    var taskToHighlight = w.TherapeuticTasks.FirstOrDefault(e => e.TimeTo == execution.DateExecuted);
                    if (taskToHighlight != null)
                    {
                        var workoutReportModel = new WorkoutReportModel(Model.Patient, w,taskToHighlight.TimeStarted.Ticks);
                        await navigationService.AwaitableNavigate("Views/WorkoutReportView.xaml", workoutReportModel, WorkoutReportVisualStates.Report.ToString(), Key);
                        Messenger.Default.Send(new BringExecutionIntoViewRequest(execution.DateExecuted));
                    }
                    IsBusy = false;
                }
                catch (Exception e)
                {
                    e.ToString();
                    IsBusy = false;
                }
            });

            // Does nothing when there are no executions. The date range runs from the week start
            // of the earliest execution to that of the latest. The device name is localized
            // through a "nameDevice_" key built from the hardware id. IsBusy is cleared before
            // navigation, since the print view may stay open.
            PrintReportCommand = new RelayCommand(async () =>
            {
                if (executions.Count == 0)
                {
                    return;
                }
                IsBusy = true;
                var printOut =
                    new PrintOutModel(
                        new ConfigReportPrintOutModel(CreateReportChartModel(showAnnotations: _showPlotAnnotations),statisticTypesForSeries, ConfigParametersPresenter,
                                                      therapistService.LoggedInTherapist, Model.Patient,
                                                      StaticHelpers.GetWeekStartDate(executions.First().DateExecuted),
                                                      StaticHelpers.GetWeekStartDate(executions.Last().DateExecuted),
                                                      dialogService.GetText("nameDevice_" +
                                                                           new Device(
                                                                              Model.SelectedConfig.Device).
                                                                              DeviceHardwareID),
                                                      Model.SelectedConfig.TherapeuticTaskName));
                IsBusy = false;
                await navigationService.AwaitableNavigate("Views/PrintOutView.xaml", printOut, Key);
            });

            // Flips the setting and redraws, so the text annotations appear or disappear at once.
            ShowHideAnnotationsCommand = new RelayCommand(() =>
            {
                _showPlotAnnotations = !_showPlotAnnotations;
                ProcessPlot();
            });
        }

        /// <summary>
        /// Removes the previous marker lines, then adds one vertical line at the execution time for
        /// the first selected statistic type, in category order, that has a point there that is
        /// actually drawn. The break keeps it to at most one line. InvalidatePlot(false) redraws
        /// without recomputing the series data.
        /// </summary>
        private void markExecutionAsBold(Execution execution, PlotModel plotModel)
        {
            foreach (var annotation in temporaryAnnotations)
            {
                plotModel.Annotations.Remove(annotation);
            }
            temporaryAnnotations.Clear();
            if (execution != null)
            {
                foreach (var statisticType in Model.ReportCategory.StatisticTypes)
                {
                    if (StatisticTypes.Any(e => e.Id == statisticType.Id && e.IsSelected))
                    {
                        var dataPoint =
                            statisticType.WeeklyReports.SelectMany(e => e.ConfigResults)
                                         .Where(e => e.ConfigId == Model.SelectedConfig.Id)
                                         .SelectMany(e => e.ScoreComponents)
                                         .FirstOrDefault(e => e.X == execution.DateExecuted);
                        if (dataPoint != null)
                        {
                            var doubleTime = DateTimeAxis.ToDouble(execution.DateExecuted);
                            var doubleValue = GetResultValue(dataPoint);
                            // Skips points that are not on the chart, for example those of a
                            // deselected execution, so no marker is drawn for them.
                            if (PointIsInPlot(doubleTime, doubleValue, plotModel))
                            {
                                var line = ReportConfigChartModel.CreateLineAnnotation(doubleTime);
                                plotModel.Annotations.Add(line);
                                temporaryAnnotations.Add(line);
                                break;
                            }
                        }
                    }
                }
            }
            plotModel.InvalidatePlot(false);
        }

        /// <summary>
        /// Scans the series for a point whose X equals the given time, and casts each series to
        /// LineSeries.
        /// </summary>
        private bool PointIsInPlot(double x, double y, PlotModel plotModel)
        {
            bool found = false;
            foreach (var plotSeries in plotModel.Series)
            {
                if (((LineSeries)plotSeries).Points.Any(p => p.X == x && p.Y == p.Y))
                {
                    found = true;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// The new model has none of the old annotations, so the marker for the current selection
        /// is added again after the rebuild.
        /// </summary>
        private void ProcessPlot()
        {
            IsLoadingPlot = true;

            PlotModel = null;
            PlotModel = CreateReportChartModel(showAnnotations: _showPlotAnnotations);
            markExecutionAsBold(SelectedExecution, PlotModel);
            IsLoadingPlot = false;
        }

        /// <summary>
        /// Returns a basic empty model when there are no executions. Otherwise it bounds the time
        /// axis to the active time frame and creates one series per selected statistic type, in the
        /// original category's order. Each series receives only the points of selected executions,
        /// ordered by week start and then by time. Series left without points are not added, and
        /// week note images are drawn last.
        /// </summary>
        private PlotModel CreateReportChartModel(bool showAnnotations = true)
        {
            if (executions.Count == 0)
            {
                return ReportMainChartModel.BasicPlotModel();
            }

            var reportChartModel = CreateConfigReportChartModel();
            reportChartModel.SetDateTimeAxisBounds(Model.ReportCategory.ActiveTimeFrameStart, Model.ReportCategory.ActiveTimeFrameEnd);
            statisticTypesForSeries = new Dictionary<LineSeries, StatisticTypeResults>();

            var config = Model.SelectedConfig;
            foreach (var statisticType in Model.ReportCategory.StatisticTypes)
            {
                // Matches the local copy by Id, so its selection flag, color and unit apply to the
                // original's data.
                var st = StatisticTypes.FirstOrDefault(e => e.Id == statisticType.Id && e.IsSelected);
                if (st != null)
                {
                    var lineSeries = CreateLineSeries(config, statisticType, st, reportChartModel);
                    statisticTypesForSeries.Add(lineSeries, statisticType);

                    foreach (var weeklyReport in statisticType.WeeklyReports.OrderBy(e => e.StartDate))
                    {
                        var weeklyConfigResult = weeklyReport.ConfigResults.FirstOrDefault(e => e.ConfigId == Model.SelectedConfig.Id);
                        if (weeklyConfigResult != null)
                        {
                            foreach (var result in weeklyConfigResult.ScoreComponents.OrderBy(e => e.X))
                            {
                                if (executions.Any(e => e.IsSelected && e.DateExecuted == result.X))
                                {
                                    AddDataPointToSeries(result, statisticType, st, showAnnotations, lineSeries, reportChartModel);
                                }
                            }
                        }
                    }

                    if (lineSeries.Points.Any())
                    {
                        reportChartModel.AddLineSeries(lineSeries);
                    }
                }
            }
            var plotModel = reportChartModel.PlotModel;
            DrawNoteAnnotations(plotModel);
            return plotModel;
        }

        private ReportConfigChartModel CreateConfigReportChartModel()
        {
            var model = new ReportConfigChartModel();
            SetPlotUnit(model);
            return model;
        }

        /// <summary>
        /// Sets the axis unit only when every selected statistic type has the same unit. With none
        /// selected, or with two different units, the axis keeps its default unit.
        /// </summary>
        private void SetPlotUnit(ReportConfigChartModel reportChartModel)
        {
            var units = listHavingRequiredConfigResults
                .Where(stat => stat.IsSelected)
                .Select(statisticType => statisticType.Unit)
                .ToList();

            if(units.Count > 0 && units.All(item => item == units[0]))
                reportChartModel.ReportLinearAxis.Unit = units[0];
        }

        /// <summary>
        /// configCopy is the config with the selected config's Id under this statistic type's
        /// parent category, or null if there is none. Both colors come from the local copy.
        /// </summary>
        private LineSeries CreateLineSeries(Config config, StatisticTypeResults statisticType, StatisticTypeResults localStatisticType, ReportConfigChartModel reportChartModel)
        {
            string id = config.StatisticTypeId + "/" + config.Id;
            var configCopy = statisticType.Parent.AllConfigs.FirstOrDefault(e => e.Id == config.Id && e.StatisticTypeId == statisticType.Id);
            var lineSeries = ReportMainChartModel.CreateReportLineSeries(id, localStatisticType.Color, localStatisticType.Color, configCopy);
            AddSelectionOfExecutionEventToLineSeries(lineSeries, reportChartModel);
            return lineSeries;
        }

        /// <summary>
        /// On mouse down the click's X position is converted to a time, and the series point
        /// nearest to it by absolute tick difference is found. For points at 10:08 and 11:16, a
        /// click at 10:30 picks 10:08 (22 minutes away, against 46). The execution within 3 seconds
        /// of that point becomes SelectedExecution; if none is found, it becomes null and the
        /// marker is removed. An empty series returns early.
        /// </summary>
        private void AddSelectionOfExecutionEventToLineSeries(LineSeries lineSeries, ReportConfigChartModel reportChartModel)
        {
            lineSeries.MouseDown += (s, e) =>
                {
                    var line = s as LineSeries;
                    if (line != null)
                    {
                        if (line.Points.Count == 0)
                        {
                            return;
                        }
                        var clickedTime = DateTimeAxis.ToDateTime(reportChartModel.ReportDateTimeAxis.InverseTransform(e.Position.X));
                        var nearestPoint = DateTime.MinValue;
                        var smallestTimeDiffInTicks = long.MaxValue;
                        foreach (var dataPoint in line.Points)
                        {
                            var dateExecuted = DateTimeAxis.ToDateTime(dataPoint.X);
                            var ticksDifference = Math.Abs(dateExecuted.Subtract(clickedTime).Ticks);
                            if (ticksDifference < smallestTimeDiffInTicks)
                            {
                                smallestTimeDiffInTicks = ticksDifference;
                                nearestPoint = dateExecuted;
                            }
                        }

                        SelectedExecution = Executions.FirstOrDefault(el => Math.Abs(el.DateExecuted.Subtract(nearestPoint).TotalSeconds) < 3);
                    }
                };
            lineSeries.TrackerKey = "Default";
        }

        /// <summary>
        /// The first point of a series also anchors the series description label, which shows both
        /// codes.
        /// </summary>
        private void AddDataPointToSeries(DataPointEx result, StatisticTypeResults statisticType, StatisticTypeResults localStatisticType, bool showAnnotations, LineSeries lineSeries, ReportConfigChartModel reportChartModel)
        {
            var yValue = GetResultValue(result);
            var newDataPoint = ReportMainChartModel.CreateWeeklyDataPoint(result.X, yValue);
            if (lineSeries.Points.Count == 0)
            {
                reportChartModel.AddSeriesDescription(newDataPoint, localStatisticType.Code, statisticType.Code);
            }

            if (showAnnotations)
            {
                var annotationText = CreateAnnotationText(yValue, result, statisticType, localStatisticType);
                reportChartModel.AddTextAnnotation(newDataPoint, annotationText);
            }
            lineSeries.Points.Add(newDataPoint);
        }

        /// <summary>
        /// Plotting and the marker lookup both take their value from here, so they compare the same
        /// number; it is Y unchanged.
        /// </summary>
        private double GetResultValue(DataPointEx result)
        {
            return result.Y;
        }

        /// <summary>
        /// A second line is added only for two or more samples; for 3 samples the text reads as the
        /// formatted value, a line break, then "3 samples".
        /// </summary>
        private string CreateAnnotationText(double value, DataPointEx result,
                                            StatisticTypeResults statisticType, StatisticTypeResults localStatisticType)
        {
            var valueLine =
                StatisticTypeResults.ConvertAndFormatValueWithUnit(value, localStatisticType.Unit,
                                                                   Model.ReportCategory.Type, statisticType.Id);

            if (result.SamplesCount >= 2)
            {
                var sampleString = string.Format("{0} samples", result.SamplesCount);
                valueLine = string.Format("{0}\n{1}", valueLine, sampleString);
            }
            return valueLine;
        }

        /// <summary>
        /// Steps through the active time frame in 7-day windows that start at ActiveTimeFrameStart,
        /// not at calendar weeks. Each window with a note on any day in [start, start + 7 days)
        /// gets a clickable image 3.5 days into it. The window start is passed along so the click
        /// handler can find the notes again.
        /// </summary>
        private void DrawNoteAnnotations(PlotModel plotModel)
        {
            var currentWeek = Model.ReportCategory.ActiveTimeFrameStart;
            var end = Model.ReportCategory.ActiveTimeFrameEnd;
            while (currentWeek < end)
            {
                if (Model.ReportCategory.Notes.Where(e => e.DaysAssignedTo.Any(d => d >= currentWeek && d < currentWeek.AddDays(7))).Any())
                {
                    var image = ReportMainChartModel.CreateBasicImageNotesAnnotation(currentWeek.AddDays(3.5), 0.02, currentWeek);
                    image.MouseDown += ImageAnnotationOnMouseDown;
                    plotModel.Annotations.Add(image);
                }
                currentWeek = currentWeek.AddDays(7);
            }
        }

        /// <summary>
        /// Reads the window start from the image Tag and joins the texts of that window's notes,
        /// putting a dashed separator line between them (two notes give text, separator, text).
        /// Handled is set so OxyPlot does not pass the click on to other elements.
        /// </summary>
        private void ImageAnnotationOnMouseDown(object sender, OxyMouseDownEventArgs oxyMouseEventArgs)
        {
            var imageAnnotation = sender as ImageAnnotation;
            var currentWeek = (DateTime)imageAnnotation.Tag;
            var notesToShow =
                Model.ReportCategory.Notes.Where(
                    e => e.DaysAssignedTo.Any(d => d >= currentWeek && d < currentWeek.AddDays(7))).ToList();
            var message = "";
            for (int i = 0; i < notesToShow.Count; i++)
            {
                message += notesToShow[i].Text;
                if (i != notesToShow.Count - 1)
                {
                    message += "\n---------------------\n";
                }
            }
            dialogService.ShowMessage(message, "notes", false);
            oxyMouseEventArgs.Handled = true;
        }
    }
}
