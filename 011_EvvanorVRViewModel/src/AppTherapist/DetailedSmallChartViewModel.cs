/*
 * Shows one group of related statistics from a selected therapeutic task as a stack of small
 * time-axis charts, either from a finished workout report or as a live preview fed by
 * training-room events. Initialize loads the model, fetches missing resources in the background,
 * derives ECG lead series and sets the time window. loadCharts then rebuilds SmallCharts under a
 * lock that it shares with the ECG derivation. The visible window comes from MinTimeOnChart and
 * MaxTimeOnChart, which follow the newest data while live and use stored values otherwise. A pan
 * or zoom on one chart is copied to all the others. Printing builds page models from freshly built
 * charts that have no pan or zoom handlers.
 */
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Models.ChartModels;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using OxyPlot.Axes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    /// <summary>
    /// View model behind the detailed chart view; it registers itself and reacts to training-room
    /// events only while it is the navigation service's current view model.
    /// </summary>
    public class DetailedSmallChartViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;

        /// <summary>
        /// Supplies the live training room: patient lookup, login state and statistics events.
        /// </summary>
        private ITrainingRoomService trainingRoomService { get; set; }
        /// <summary>
        /// Supplies resource downloads, patient data and the logged-in therapist used for print
        /// rules.
        /// </summary>
        private ITherapistService therapistService { get; set; }

        /// <summary>
        /// Created lazily by the SmallCharts getter; OnNavigatingOut overwrites it directly without
        /// a change notification.
        /// </summary>
        private ObservableCollection<SmallChartModel> _smallCharts = null;

        private DetailedSmallChartModel _model;
        /// <summary>
        /// Set while the AxisChanged handler copies one chart's zoom to the others, so axis changes
        /// caused by that copying are ignored instead of copied again.
        /// </summary>
        private bool isInternalPlotChange = false;

        private bool _isBusy = false;
        /// <summary>
        /// Raw live-preview wish; the IsLivePreview getter also requires that live preview is
        /// available for the model.
        /// </summary>
        private bool _isLivePreview = false;
        /// <summary>
        /// ECG window length in seconds, derived from the ECG chart's width by
        /// ECGChartSizeChangedCommand.
        /// </summary>
        private double _ecgTimeSpanToShow;
        /// <summary>
        /// Stored window bounds; used only when live preview is off, or for the minimum when the
        /// statistic is not ECG.
        /// </summary>
        private DateTime _maxTimeOnChart;
        private DateTime _minTimeOnChart;
        private LivePreviewTimeSpanOptions _currentLivePreviewTimeSpanOption = LivePreviewTimeSpanOptions.all;

        private object locker = new object();

        /// <summary>
        /// Live window lengths: the last 10, 15 or 30 seconds of data, or everything since the
        /// first point.
        /// </summary>
        public enum LivePreviewTimeSpanOptions { s10, s15, s30, all };

        /// <summary>
        /// Leaves the services and commands unset; Fake uses it to build a design-time instance.
        /// </summary>
        public DetailedSmallChartViewModel()
        { }


        /// <summary>
        /// Wires the commands and subscribes to three training-room events; each handler first
        /// returns unless this instance is the current view model.
        /// </summary>
        public DetailedSmallChartViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService, ITrainingRoomService trainingRoomService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.trainingRoomService = trainingRoomService;
            this.therapistService = therapistService;
            initializeCommands();

            // Statistics arrived: for the displayed patient, pull the latest report and redraw if
            // live, or drop live mode once it is no longer available.
            trainingRoomService.PatientStatisticsReceived += (patient, e) =>
            {
                if (navigationService.CurrentViewModel != this) return;
                // The sender is cast to PatientLive; its ID is compared with the model's patient
                // ID.
                PatientLive patientLive = patient as PatientLive;

                if (patientLive.ID == Model.Patient.ID)
                {
                    if (Model.IsLivePreviewAvailable)
                    {
                        refreshModel(trainingRoomService.TrainingRoom);
                        if (IsLivePreview) loadCharts();
                    }
                    else
                    {
                        // Checks the raw field because the IsLivePreview getter already reports
                        // false once availability is gone; the setter still has to run to freeze
                        // the window and re-enable pan and zoom.
                        if (_isLivePreview) IsLivePreview = false;
                        RaisePropertyChanged("IsLivePreviewAvailable");
                    }
                }
            };

            // A panel instance going away ends live preview only if the patient is no longer
            // logged in on any panel.
            trainingRoomService.PatientPanelInstanceLost += (s, e) =>
            {
                if (navigationService.CurrentViewModel != this) return;
                if(trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID) == null)
                    SwitchOffLivePreview();
            };

            // The sender of this event is the ID of the patient who logged out.
            trainingRoomService.PatientLoggedOut += (s, e) =>
            {
                if (navigationService.CurrentViewModel != this) return;
                String id = (String)s;
                if (Model.Patient.ID == id)
                {
                    SwitchOffLivePreview();
                }
            };

            RegisterMe<DetailedSmallChartViewModel>(this);
        }

        /// <summary>
        /// Builds a sample instance: a muscle statistic from a day ago with points at 10, 25 and 60
        /// seconds, combined with the sample workout report's patient and selected task.
        /// </summary>
        public static DetailedSmallChartViewModel Fake()
        {
            DateTime time = DateTime.Now.AddDays(-1);
            Statistic statistic = Statistic.CreateFakeStatisticTemp(TherapeuticTaskResults.CreateFakeResultsTemp(time), StatisticCategories.Muscle, 4);
            statistic.AddDataPoint(time.AddSeconds(10), 50);
            statistic.AddDataPoint(time.AddSeconds(25), 70);
            statistic.AddDataPoint(time.AddSeconds(60), 60);

            WorkoutReportViewModel workoutReportVM = WorkoutReportViewModel.Fake();
            WorkoutReportModel workoutReportModel = workoutReportVM.Model;
            DetailedSmallChartModel model = new DetailedSmallChartModel(workoutReportModel.Patient, workoutReportModel.WorkoutReport, workoutReportVM.SelectedTherapeuticTask, statistic);

            DetailedSmallChartViewModel viewModel = new DetailedSmallChartViewModel() { Model = model };
            // The charts are built directly here because the instance has no services and
            // Initialize is not called.
            viewModel.SmallCharts = viewModel.getSmallCharts();
            return viewModel;
        }

        #region Commands
        public RelayCommand BackCommand { get; set; }
        public RelayCommand OnLoadCommand { get; set; }
        public RelayCommand<double> ECGChartSizeChangedCommand { get; set; }
        public RelayCommand PrintCommand { get; set; }
        #endregion

        /// <summary>
        /// Explicit interface implementation that forwards to the base class key.
        /// </summary>
        NavigationKeys IViewModel.Key
        {
            get { return base.Key; }
        }

        /// <summary>
        /// When live, returns the patient's name plus the machine name of the panel where they are
        /// logged in; a patient that cannot be found falls through to an empty string, as does a
        /// null model.
        /// </summary>
        public string Title
        {
            get
            {
                if (Model != null)
                {
                    if (Model.IsLivePreviewAvailable)
                    {
                        PatientLive patient = trainingRoomService.TrainingRoom.FindPatient(Model.Patient.ID);
                        if (patient != null)
                        {
                            // Relies on a panel being found for a patient who appears in the
                            // training room.
                            PatientPanelInstanceLive panel = trainingRoomService.TrainingRoom.WhereIsLoggedIn(patient.ID);
                            return patient.DisplayedName + " (" + panel.PatientPanelInstance.MachineName + ")";
                        }
                    }
                    else return Model.Patient.DisplayedName;
                }
                return "";
            }
        }

        /// <summary>
        /// For a finished report, shows the localized word "workout" in lower case followed by the
        /// long-format workout start date; for live preview it is empty.
        /// </summary>
        public string SubTitle
        {
            get
            {
                if (!Model.IsLivePreviewAvailable)
                    return string.Format("{0}, {1}", dialogService.GetText("workout").ToLower(), ((DateTime?)Model.WorkoutReport.WorkoutTimeStarted).DateToLongFormat());
                return "";
            }
        }

        public DetailedSmallChartModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }

        /// <summary>
        /// When live, the window ends at the newest data point. For ECG data shorter than the span,
        /// it is pushed to start plus span so the trace grows from the left edge. Example: data
        /// from 12:00:00 to 12:00:04 with a 10 s span gives 12:00:10. The setter only stores the
        /// value; while live the getter ignores it.
        /// </summary>
        public DateTime MaxTimeOnChart
        {
            get
            {
                if (IsLivePreview)
                {
                    if (this.Model.IsECG && (StatisticsTimeTo - StatisticsTimeStarted).TotalSeconds < ECGTimeSpanToShow)
                    {
                        return StatisticsTimeStarted.AddSeconds(ECGTimeSpanToShow);
                    }
                    else return StatisticsTimeTo;
                }
                else return _maxTimeOnChart;
            }
            set { _maxTimeOnChart = value; }
        }

        /// <summary>
        /// ECG always shows exactly one span ending at MaxTimeOnChart. Live non-ECG shows the last
        /// 10, 15 or 30 seconds, clamped to the first point. Example: data from 12:00:00 to
        /// 12:00:12 gives 12:00:02 for s10, but 12:00:00 for s15 because 11:59:57 lies before the
        /// start.
        /// </summary>
        public DateTime MinTimeOnChart
        {
            get
            {
                if (Model.IsECG) return MaxTimeOnChart.AddSeconds(-ECGTimeSpanToShow);
                else if (IsLivePreview)
                {
                    switch (CurrentLivePreviewTimeSpanOption)
                    {
                        case LivePreviewTimeSpanOptions.s10:
                            if (StatisticsTimeTo.AddSeconds(-10) > StatisticsTimeStarted) return StatisticsTimeTo.AddSeconds(-10);
                            else return StatisticsTimeStarted;

                        case LivePreviewTimeSpanOptions.s15:
                            if (StatisticsTimeTo.AddSeconds(-15) > StatisticsTimeStarted) return StatisticsTimeTo.AddSeconds(-15);
                            else return StatisticsTimeStarted;

                        case LivePreviewTimeSpanOptions.s30:
                            if (StatisticsTimeTo.AddSeconds(-30) > StatisticsTimeStarted) return StatisticsTimeTo.AddSeconds(-30);
                            else return StatisticsTimeStarted;

                        case LivePreviewTimeSpanOptions.all:
                        default:
                            return StatisticsTimeStarted;
                    }
                }
                else return _minTimeOnChart;
            }
            set { _minTimeOnChart = value; }
        }

        /// <summary>
        /// Each change rebuilds all charts, so the size command filters out tiny changes before
        /// setting it.
        /// </summary>
        public double ECGTimeSpanToShow
        {
            get { return _ecgTimeSpanToShow; }
            set
            {
                _ecgTimeSpanToShow = value;
                loadCharts();
            }
        }

        /// <summary>
        /// Earliest first point across all statistics in the model's group within the selected
        /// task; Single throws unless exactly one task has that start time, and Min throws when the
        /// group is empty.
        /// </summary>
        public DateTime StatisticsTimeStarted
        {
            get
            {
                return
                    Model.WorkoutReport.TherapeuticTasks.Single(task =>
                        task.TimeStarted == Model.SelectedTherapeuticTask.TimeStarted).
                        Statistics.Where(stat => stat.GroupingId == Model.Statistic.GroupingId).
                        Select(stat => SmallChartModel.FirstPointInSmallChart(stat)).Min();
            }
        }

        /// <summary>
        /// Latest last point across the same group of statistics, with the same Single and Max
        /// conditions.
        /// </summary>
        public DateTime StatisticsTimeTo
        {
            get
            {
                return
                    Model.WorkoutReport.TherapeuticTasks.Single(task =>
                        task.TimeStarted == Model.SelectedTherapeuticTask.TimeStarted).
                        Statistics.Where(stat => stat.GroupingId == Model.Statistic.GroupingId).
                        Select(stat => SmallChartModel.LastPointInSmallChart(stat)).Max();
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Changing the live window length immediately rebuilds the charts with the new
        /// MinTimeOnChart.
        /// </summary>
        public LivePreviewTimeSpanOptions CurrentLivePreviewTimeSpanOption
        {
            get { return _currentLivePreviewTimeSpanOption; }
            set { _currentLivePreviewTimeSpanOption = value;
                RaisePropertyChanged("CurrentLivePreviewTimeSpanOption");
                loadCharts();
            }
        }

        /// <summary>
        /// Hidden for ECG because its window length comes from the chart width rather than these
        /// options.
        /// </summary>
        public bool AreTimeSpanButtonsVisible
        {
            get { return IsLivePreview && !Model.IsECG; }
        }

        /// <summary>
        /// Turning live on reloads the charts. Turning it off first assigns each getter's value to
        /// its own setter while the field is still true, which freezes the current live window into
        /// the stored bounds. Pan and zoom on every chart are then enabled only outside live mode.
        /// </summary>
        public bool IsLivePreview
        {
            get { return IsLivePreviewAvailable && _isLivePreview; }
            set
            {
                if (value)
                 loadCharts();
                else
                {
                    MinTimeOnChart = MinTimeOnChart;
                    MaxTimeOnChart = MaxTimeOnChart;
                }
                _isLivePreview = value;

                foreach (var smallChart in SmallCharts)
                {
                    smallChart.DateTimeAxis.IsPanEnabled = !IsLivePreview;
                    smallChart.DateTimeAxis.IsZoomEnabled = !IsLivePreview;
                }
                RaisePropertyChanged("IsLivePreview");
                RaisePropertyChanged("AreTimeSpanButtonsVisible");
            }
        }

        public bool IsLivePreviewAvailable
        {
            get
            {
                return Model != null && Model.IsLivePreviewAvailable;
            }
        }

        /// <summary>
        /// The setter also notifies the two filtered views, because they are recomputed from this
        /// collection on every read.
        /// </summary>
        public ObservableCollection<SmallChartModel> SmallCharts
        {
            get
            {
                if (_smallCharts == null) _smallCharts = new ObservableCollection<SmallChartModel>();
                return _smallCharts;
            }

            set
            {
                _smallCharts = value;
                RaisePropertyChanged("SmallCharts");
                RaisePropertyChanged("SmallChartsShort");
                RaisePropertyChanged("SmallChartsECG");
            }
        }

        /// <summary>
        /// Returns a new collection of the non-ECG charts on each read, so adding to it does not
        /// affect SmallCharts.
        /// </summary>
        public ObservableCollection<SmallChartModel> SmallChartsShort
        {
            get
            {
                if (_smallCharts == null) return new ObservableCollection<SmallChartModel>();
                else return new ObservableCollection<SmallChartModel>(SmallCharts.Where(schm => !(schm is SmallECGChartModel)));
            }
        }

        /// <summary>
        /// Returns a new collection of only the ECG charts on each read.
        /// </summary>
        public ObservableCollection<SmallECGChartModel> SmallChartsECG
        {
            get
            {
                if (_smallCharts == null) return new ObservableCollection<SmallECGChartModel>();
                else return new ObservableCollection<SmallECGChartModel>(SmallCharts.OfType<SmallECGChartModel>());
            }
        }

        /// <summary>
        /// Expects a DetailedSmallChartModel. Live mode is requested by default, but IsLivePreview
        /// stays false unless the model allows it. The slow work runs on a background task:
        /// downloading missing resources for the group, deriving the ECG leads, setting the full
        /// time range and loading the charts.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            Model = param as DetailedSmallChartModel;
            // Set through the field so the setter's chart reload and axis toggling are skipped
            // while the model is still being prepared.
            _isLivePreview = true;
            SmallCharts.Clear();
            RaisePropertyChanged("SmallChartsECG");
            if (IsLivePreview)
            {
                refreshModel(trainingRoomService.TrainingRoom);
            }
            Task.Run(async () =>
                {
                    try
                    {
                        IsBusy = true;
                        await therapistService.UpdateMissingResourcesInTherapeuticTaskResults(Model.SelectedTherapeuticTask, Model.Patient.ID, (stat) => stat.GroupingId == Model.Statistic.GroupingId);
                        createOrUpdateMissingECGCharts();

                        // The stored window covers all the data; it is used once live preview is
                        // off.
                        MinTimeOnChart = StatisticsTimeStarted;
                        MaxTimeOnChart = StatisticsTimeTo;

                        loadCharts();
                        IsBusy = false;
                    }
                    catch (Exception)
                    {
                        // A failure for an anonymous patient is turned into a message; any other
                        // failure is rethrown inside the background task after clearing the busy
                        // flag.
                        if (Model.Patient.IsAnonymous)
                        {
                            await dialogService.ShowMessage("unavailableForAnonymousPatient", "", true);
                            IsBusy = false;
                        }
                        else
                        {
                            IsBusy = false;
                            throw;
                        }
                    }
                });
        }

        public void OnNavigatingOut()
        {
            // Save the current state of plot model because when navigating back here the x axis zoom is lost
            // Also save states of the smallchartmodels in public property so when navigating back they can be recreated
            try
            {
                // Pairs with the registration made by OnLoadCommand when the view loads.
                Messenger.Default.Unregister<string>(this, manageRequest);
                // Written to the field, so no change notification is raised while leaving the
                // view.
                _smallCharts = getSmallCharts();
            }
            catch (Exception ex)
            {
                // Logs the failure with a short tag and then rethrows it.
                Evvanor.Common.Utility.ExceptionHandler.Handle(ex, "DSCVM_OnNO()");
                throw;
            }
        }

        /// <summary>
        /// On return, re-checks the training room: live preview ends if the patient has logged out
        /// meanwhile, and otherwise the report is refreshed and the charts are redrawn.
        /// </summary>
        public void OnNavigatedBack()
        {
            if (Model.IsLivePreviewAvailable)
            {
                if (trainingRoomService.TrainingRoom.WhereIsLoggedIn(Model.Patient.ID) == null)
                    SwitchOffLivePreview();
                else
                {
                    refreshModel(trainingRoomService.TrainingRoom);
                    if (IsLivePreview) loadCharts();
                }
            }
        }
        #region Local Functions
        private void initializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });

            // Listens for window-scale messages for as long as the view is shown; OnNavigatingOut
            // unregisters the handler.
            OnLoadCommand = new RelayCommand(() =>
            {
                Messenger.Default.Register<string>(this, manageRequest);
            });

            // Converts the ECG chart width into a time span; changes of less than 0.5 s are
            // ignored to avoid rebuilds. With the current span at 10, a width giving 10.3 is
            // ignored and one giving 10.6 triggers a reload.
            ECGChartSizeChangedCommand = new RelayCommand<double>((actualWidth) =>
            {
                double timeSpan = SmallECGChartModel.GetChartTimeSpan(actualWidth);
                if (Math.Abs(timeSpan - ECGTimeSpanToShow) < 0.5) return;
                ECGTimeSpanToShow = timeSpan;
            });

            // Anonymous patients may be printed only by a sandbox therapist. A failure shows the
            // sandbox notice for sandbox therapists; for anyone else it clears the busy flag and
            // rethrows.
            PrintCommand = new RelayCommand(async () =>
            {
                if (Model.Patient.IsAnonymous && !therapistService.LoggedInTherapist.IsSandbox)
                {
                    await dialogService.ShowMessage("unavailableForAnonymousPatient", "", true);
                    return;
                }
                try
                {
                    IsBusy = true;
                    var model = await PrepareModelForPrint();
                    IsBusy = false;
                    // No pages means there is nothing to show, so the print view is not opened.
                    if (model.Pages.Count == 0) return;
                    await navigationService.AwaitableNavigate("Views/PrintOutView.xaml", model, Key);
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

        }

        /// <summary>
        /// Does nothing unless the patient is logged in and found. It replaces the model's report
        /// with the patient's last report when there is one, extends the derived ECG series, and
        /// raises change notifications for the dependent properties. Errors are logged and
        /// rethrown.
        /// </summary>
        private void refreshModel(TrainingRoom trainingRoom)
        {
            try
            {
                if (trainingRoom.WhereIsLoggedIn(Model.Patient.ID) == null)
                    return;
                PatientLive p = trainingRoom.FindPatient(Model.Patient.ID);
                if (p == null)
                    return;

                // Refresh WorkoutReport in Model
                WorkoutReport workoutReport = p.WorkoutReports.LastOrDefault();
                if (workoutReport != null)
                    Model.WorkoutReport = workoutReport;
                createOrUpdateMissingECGCharts();

                RaisePropertyChanged("Model");
                RaisePropertyChanged("IsLivePreview");
                RaisePropertyChanged("AreTimeSpanButtonsVisible");
                RaisePropertyChanged("IsLivePreviewAvailable");
            }
            catch (Exception ex)
            {
                Evvanor.Common.Utility.ExceptionHandler.Handle(ex, "rM(TR t)");
                throw;
            }
        }

        /// <summary>
        /// For ECG statistics, derives four series point by point from the two raw electrode marker
        /// series and appends only the indices not yet derived. The avR count marks progress.
        /// Example: left 120 points, right 118, avR 100 appends indices 100 to 117.
        /// </summary>
        private void createOrUpdateMissingECGCharts()
        {
            if (!Model.Statistic.IsECG) return;

            TherapeuticTaskResults tTResults = Model.WorkoutReport.TherapeuticTasks.First(tt => tt.TimeStarted == Model.SelectedTherapeuticTask.TimeStarted);

            List<DataPointEx> l =
                tTResults.Statistics.FirstOrDefault(x => x.StatisticCategory == StatisticCategories.MarkersAndMisc
                    && x.StatisticType == (Int32)MarkerTypes.EKG).DataPoints.ToList();

            List<DataPointEx> r =
                tTResults.Statistics.FirstOrDefault(x => x.StatisticCategory == StatisticCategories.MarkersAndMisc
                    && x.StatisticType == (Int32)MarkerTypes.EKGRightLeg).DataPoints.ToList();

            // CreateOrGetStatistic returns any existing derived series, so repeated calls append
            // to it instead of starting over.
            Statistic xStatistic = Statistic.CreateOrGetStatistic(tTResults, StatisticCategories.MarkersAndMisc, (Int32)MarkerTypes.EkgDifference);
            Statistic avrStatistic = Statistic.CreateOrGetStatistic(tTResults, StatisticCategories.MarkersAndMisc, (Int32)MarkerTypes.augmentedVectorRight);
            Statistic avlStatistic = Statistic.CreateOrGetStatistic(tTResults, StatisticCategories.MarkersAndMisc, (Int32)MarkerTypes.augmentedVectorLeft);
            Statistic avfStatistic = Statistic.CreateOrGetStatistic(tTResults, StatisticCategories.MarkersAndMisc, (Int32)MarkerTypes.augmentedVectorFoot);

            // Holds the same lock as loadCharts, so charts are never built from series that are
            // half appended.
            lock (locker)
            for (int i = avrStatistic.DataPoints.Count; i < Math.Min(l.Count, r.Count); i++)
            {
                // Points are paired by index and take the left series' X, so both series are
                // treated as sampled at the same moments.
                DataPointEx de10 = l.ElementAt(i);
                DataPointEx derl = r.ElementAt(i);
                // With left Y 2 and right Y 6: the difference is 4, avR is (-2-6)/2 = -4, avL is
                // (2-6)/2 = -2, and avF is (6-2)/2 = 2.
                xStatistic.AddDataPointWithoutCheckingForCopys(de10.X, derl.Y - de10.Y);
                avrStatistic.AddDataPointWithoutCheckingForCopys(de10.X, (-de10.Y - derl.Y) / 2);
                avlStatistic.AddDataPointWithoutCheckingForCopys(de10.X, (de10.Y - derl.Y) / 2);
                avfStatistic.AddDataPointWithoutCheckingForCopys(de10.X, (derl.Y - de10.Y) / 2);
            }
        }

        /// <summary>
        /// Runs in the background without being awaited by callers; the rebuild happens on a
        /// thread-pool thread under the lock, and the SmallCharts setter raises its notifications
        /// from there.
        /// </summary>
        private async void loadCharts()
        {
            await Task.Run(() =>
            {
                lock (locker)
                    SmallCharts = getSmallCharts();
            });
        }

        /// <summary>
        /// Builds charts for the group's statistics in the selected task. enableManipulation is
        /// passed through to GetSmallCharts and, when true, also adds the shared pan and zoom
        /// handling. All charts then get a common Y range and the current time window, and are
        /// ordered by OrderInChartGroupId.
        /// </summary>
        private ObservableCollection<SmallChartModel> getSmallCharts(bool enableManipulation = true)
        {
            var model = SmallChartModel.GetSmallCharts(Model.WorkoutReport.TherapeuticTasks.First(tt => tt.TimeStarted == Model.SelectedTherapeuticTask.TimeStarted).Statistics.Where(stat => stat.GroupingId == Model.Statistic.GroupingId).ToList(), enableManipulation, enableManipulation);
            foreach (SmallChartModel smallChart in model)
            {
                if (enableManipulation)
                    AddDateTimeAxisManipulations(smallChart);
                SetStandardECGMajorStep(smallChart);
            }
            SmallChartModel.AdjustYAxisInPlotGroup(model);
            SmallChartModel.AdjustDateTimeAxisInPlotGroup(model, MinTimeOnChart, MaxTimeOnChart);
            return new ObservableCollection<SmallChartModel>(model.OrderBy(p => p.OrderInChartGroupId));
        }

        /// <summary>
        /// OxyPlot date values are in days, so dividing the window width by the span in seconds
        /// gives one second per major step. Because the ECG minimum is always the maximum minus the
        /// span, the window is exactly one span wide.
        /// </summary>
        private void SetStandardECGMajorStep(SmallChartModel smallChart)
        {
            if (smallChart is SmallECGChartModel)
                smallChart.DateTimeAxis.MajorStep = (DateTimeAxis.ToDouble(MaxTimeOnChart) - DateTimeAxis.ToDouble(MinTimeOnChart)) / ECGTimeSpanToShow;
        }

        /// <summary>
        /// End-value-only charts get no time-axis handling. For the others, pan and zoom are
        /// enabled only outside live mode, and a user change on one chart stores the new window and
        /// zooms every other chart to match it.
        /// </summary>
        private void AddDateTimeAxisManipulations(SmallChartModel smallChart)
        {
            if(!(smallChart is SmallEndValueOnlyChartModel))
            {
                smallChart.DateTimeAxis.IsPanEnabled = !IsLivePreview;
                smallChart.DateTimeAxis.IsZoomEnabled = !IsLivePreview;
                smallChart.DateTimeAxis.AxisChanged += (s, e) =>
                {
                    // If the change in the axis is only internal and not from the dateTime user manipulation, do not propagate the event
                    if (isInternalPlotChange || IsLivePreview) return;
                    isInternalPlotChange = true;
                    // all other charts are only adjusted if the change is not internal caused
                    MinTimeOnChart = DateTimeAxis.ToDateTime(smallChart.DateTimeAxis.ActualMinimum);
                    MaxTimeOnChart = DateTimeAxis.ToDateTime(smallChart.DateTimeAxis.ActualMaximum);
                    foreach (var c in SmallCharts.Where(p => p != smallChart))
                    {
                        c.DateTimeAxis.Zoom(DateTimeAxis.ToDouble(MinTimeOnChart), DateTimeAxis.ToDouble(MaxTimeOnChart));
                        c.SmallPlotModel.InvalidatePlot(false);
                    }
                    isInternalPlotChange = false;
                };
            }
        }

        /// <summary>
        /// Handles messages received through the Messenger registration; only "WindowScaleChanged"
        /// has an effect.
        /// </summary>
        private void manageRequest(string request)
        {
            if (request == "WindowScaleChanged")
            {
                // after entry, change scale of smallcharts' plots according to ECG Point calculation for ECG charts (if new window scale does not equal old one)
                foreach (var smallChartECG in SmallChartsECG)
                    smallChartECG.RefreshECGPlotSize();
            }
        }

        /// <summary>
        /// Fetches the patient from the service rather than using the model's copy, then builds ECG
        /// pages or detailed chart pages depending on the statistic.
        /// </summary>
        private async Task<PrintOutModel> PrepareModelForPrint()
        {
            Patient patient = await therapistService.GetPatient(Model.Patient.ID);
            TherapeuticTaskFactory ttf = new TherapeuticTaskFactory(Model.SelectedTherapeuticTask.TherapeuticTask, Key);
            List<BasePrintOutModel> pages = new List<BasePrintOutModel>();

            if (Model.IsECG)
                pages.AddRange(CreateECGPrintOutPages(patient, ttf));
            else
                pages.AddRange(CreateDetailedChartPrintOutPages(patient, ttf));

            // The page list may be empty; PrintCommand checks for that before navigating.
            return new PrintOutModel(pages, ReportType.None);
        }

        #region ECG Printout

        /// <summary>
        /// Builds charts without pan or zoom handlers, fixes their print window, and splits them
        /// into pages of ECGPrintOutModel.ChartsPerPage charts each, each page carrying its charts'
        /// statistics.
        /// </summary>
        private List<ECGPrintOutModel> CreateECGPrintOutPages(Patient p, TherapeuticTaskFactory ttf)
        {
            ObservableCollection<SmallChartModel> smallChartsECG = getSmallCharts(false);
            adjustECGToSelectedTime(smallChartsECG.ToList());

            List<ECGPrintOutModel> pages = new List<ECGPrintOutModel>();
            foreach (var piece in smallChartsECG.ToList().CutListToPieces(ECGPrintOutModel.ChartsPerPage))
            {
                ObservableCollection<SmallChartModel> firstAndLastSmallChartCollection = new ObservableCollection<SmallChartModel>(piece);
                pages.Add(new ECGPrintOutModel(therapistService.LoggedInTherapist, p, ttf, firstAndLastSmallChartCollection, dialogService.GetText("nameDevice_" + new Device(Model.SelectedTherapeuticTask.Device).DeviceHardwareID), Model.SelectedTherapeuticTask.TimeStarted,
                    firstAndLastSmallChartCollection.Select(chart => chart.Statistic).ToList()));
            }
            return pages;
        }

        /// <summary>
        /// Centres a window of 20 cm of paper, that is 20 / CmPerSec seconds, on the middle of the
        /// current window. At 2 cm per second, t is 10 s, so the window is the middle plus or minus
        /// 5 s. Each major step is then one second.
        /// </summary>
        private void adjustECGToSelectedTime(List<SmallChartModel> smallChartsECG)
        {
            // calculate a zoom instead of actual minimum and maximum, so the time scale in ECGs is the same as in live preview
            double Centimeter = 20; // centimeters fixed in the print out
            double t = Centimeter / SmallECGChartModel.CmPerSec;
            foreach (var ecg in smallChartsECG)
            {
                // test values are in the middle between max and min, normally they shouldn't be very far apart
                TimeSpan middle = new TimeSpan((MaxTimeOnChart - MinTimeOnChart).Ticks / 2);
                DateTime middleTime = MinTimeOnChart + middle;
                DateTime min = middleTime.AddSeconds(-t/2);
                DateTime max = middleTime.AddSeconds(t/2);
                ecg.DateTimeAxis.Minimum = DateTimeAxis.ToDouble(min);
                ecg.DateTimeAxis.Maximum = DateTimeAxis.ToDouble(max);
                ecg.DateTimeAxis.MajorStep = (DateTimeAxis.ToDouble(max) - DateTimeAxis.ToDouble(min)) / (Centimeter / SmallECGChartModel.CmPerSec);
                (ecg as SmallECGChartModel).IsPrintOut = true;
                ecg.SmallPlotModel.InvalidatePlot(false);
            }
        }

        #endregion

        #region DetailedChart Printout

        /// <summary>
        /// Same paging as the ECG printout, but it keeps the current time window and removes the
        /// trackers before building the pages.
        /// </summary>
        private List<DetailedChartPrintOutModel> CreateDetailedChartPrintOutPages(Patient p, TherapeuticTaskFactory ttf)
        {
            ObservableCollection<SmallChartModel> smallChartsDetailed = getSmallCharts(false);
            RemoveOxyTrackers(smallChartsDetailed);
            List<DetailedChartPrintOutModel> pages = new List<DetailedChartPrintOutModel>();
            foreach (var piece in smallChartsDetailed.ToList().CutListToPieces(DetailedChartPrintOutModel.ChartsPerPage))
            {
                ObservableCollection<SmallChartModel> firstAndLastSmallChartCollection = new ObservableCollection<SmallChartModel>(piece);
                pages.Add(new DetailedChartPrintOutModel(therapistService.LoggedInTherapist, p, ttf, firstAndLastSmallChartCollection, dialogService.GetText("nameDevice_" + new Device(Model.SelectedTherapeuticTask.Device).DeviceHardwareID), Model.SelectedTherapeuticTask.TimeStarted,
                    firstAndLastSmallChartCollection.Select(model => model.Statistic).ToList()));
            }
            return pages;
        }

        /// <summary>
        /// Clears the tracker key on every series of every chart passed in.
        /// </summary>
        private void RemoveOxyTrackers(ObservableCollection<SmallChartModel> smallCharts)
        {
            foreach (SmallChartModel model in smallCharts)
                foreach (var series in model.SmallPlotModel.Series)
                    series.TrackerKey = null;
        }

        #endregion

        /// <summary>
        /// Ends live mode if it is on, marks the model's workout as no longer running, and notifies
        /// bindings that depend on live-preview availability.
        /// </summary>
        private void SwitchOffLivePreview()
        {
            if (IsLivePreview)
                IsLivePreview = false;
            Model.IsWorkoutRunning = false;
            RaisePropertyChanged("IsLivePreviewAvailable");
        }
        #endregion
    }
}
