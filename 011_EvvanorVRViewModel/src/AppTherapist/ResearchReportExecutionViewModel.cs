/*
 * Charts one research execution as a column chart, with one column per selected patient and
 * selected statistic type. Initialize takes a ResearchReportExecutionModel and builds the patient
 * list from the selected execution's groups. It then loads the task parameters, picks raw or
 * relative presentation, keeps the statistic types that have results for the execution's config,
 * and draws the plot. The mode and selection commands repeat the filter and plot steps, and each
 * redraw builds a fresh OxyPlot PlotModel from the current selections. The presentationMode field
 * is shared by MeasuredValueInfo, the statistic-type filter and the plot builder, so it must be
 * set before they run.
 */
using Evvanor.Common;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    /// <summary>
    /// View model behind the execution report screen; it also serves as IViewModel, so navigation
    /// passes the model in through Initialize.
    /// </summary>
    public class ResearchReportExecutionViewModel : BaseViewModel, IViewModel
    {
        #region Constructor

        /// <summary>
        /// Builds a self-contained instance from ResearchViewModel.FakeResearch and
        /// ResearchReportCategoryViewModel.FakeResearchReportCategory, using the last execution of
        /// the first config and relative index 0. No navigation or therapist service is set here.
        /// </summary>
        public ResearchReportExecutionViewModel()
        {
            dialogService = InstanceFactory.GetInstance<Common.Services.IDialogService>();

            WebServicesClient.Server.Research research = ResearchViewModel.FakeResearch();

            ResearchReportCategory reportCategory = ResearchReportCategoryViewModel.FakeResearchReportCategory();

            ResearchReportExecutionModel model = new ResearchReportExecutionModel(reportCategory, research,
                reportCategory.ConfigsInSelectedStatisticTypes.FirstOrDefault().Executions.Last(), 0);

            Model = model;

            Initialize(model);

            // Selection lives on the shared statistic type objects, so every type is cleared first
            // and only the first is selected before the plot is drawn.
            foreach (var g in this.StatisticTypes)
            {
                g.IsSelected = false;
            }

            StatisticTypes[0].IsSelected = true;

            processPlot();

            InitializeCommands();
        }

        /// <summary>
        /// Stores the services that the commands use later. Nothing is plotted until Initialize
        /// receives a model.
        /// </summary>
        public ResearchReportExecutionViewModel(INavigationService navigationService, Common.Services.IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();
            RegisterMe(this);
        }

        #endregion

        #region Properties

        private PlotModel _plotModel;

        /// <summary>
        /// The two mode flags below are only stored and raised for binding; plotting reads
        /// presentationMode, not these fields.
        /// </summary>
        private bool _isRelativeModeSelected = true;

        private bool _isRawModeSelected;

        /// <summary>
        /// Raised by hand after processPlot, because processPlot sets and clears the flag
        /// synchronously.
        /// </summary>
        private bool _isLoadingPlot;

        private INavigationService navigationService;
        private Common.Services.IDialogService dialogService;
        private ITherapistService therapistService;

        /// <summary>
        /// Filled by updateAvailableStatisticTypes and exposed as StatisticTypes. It holds the same
        /// objects as the report category lists, so IsSelected survives a mode switch for types
        /// found in both lists.
        /// </summary>
        private ObservableCollection<ResearchReportStatisticType> listHavingRequiredConfigResults = new ObservableCollection<ResearchReportStatisticType>();
        /// <summary>
        /// One entry per patient of the selected execution, in group order; the plot reads
        /// IsSelected from these entries.
        /// </summary>
        private ObservableCollection<Patient> patients = new ObservableCollection<Patient>();

        private enum PresentationModes
        {
            Raw,
            Relative
        }

        /// <summary>
        /// Drives the statistic-type list, the label format, the value read per patient and the
        /// text of MeasuredValueInfo.
        /// </summary>
        private PresentationModes presentationMode = PresentationModes.Relative;

        private List<PointAnnotation> temporaryAnnotations = new List<PointAnnotation>();

        /// <summary>
        /// ExecutionIndex is zero-based and is shown one-based, so index 0 is displayed as
        /// execution 1.
        /// </summary>
        public string Title
        {
            get
            {
                if (Model != null)
                {
                    return string.Format("{0} {1}", dialogService.GetText("execution"), Model.SelectedExecution.ExecutionIndex + 1);
                }
                else
                {
                    return "";
                }
            }
        }

        public string SubTitle
        {
            get
            {
                if (Model != null)
                {
                    return Model.Research.Name;
                }
                else
                {
                    return "";
                }
            }
        }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand UpdateSelectedStatisticTypesCommand { get; set; }
        public RelayCommand UpdateSelectedExecutionsCommand { get; set; }

        public RelayCommand SetRawModeCommand { get; set; }
        public RelayCommand SetRelativeModeCommand { get; set; }

        public RelayCommand<Patient> MouseEnterPatientCommand { get; set; }
        public RelayCommand<Patient> MouseLeavePatientCommand { get; set; }
        public RelayCommand<Patient> MouseClickPatientCommand { get; set; }

        public RelayCommand PrintReportCommand { get; set; }

        private bool _isBusy;
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        private ResearchReportExecutionModel _model;

        public ResearchReportExecutionModel Model
        {
            get { return _model; }
            set { _model = value; RaisePropertyChanged("Model"); }
        }

        /// <summary>
        /// The getter creates an empty model on demand, so a binding that reads after processPlot
        /// has set the property to null still gets a PlotModel instead of null.
        /// </summary>
        public PlotModel PlotModel
        {
            get
            {
                if (_plotModel == null)
                {
                    _plotModel = new PlotModel();
                }

                return _plotModel;
            }
            set
            {
                _plotModel = value;
                RaisePropertyChanged("PlotModel");
            }
        }

        /// <summary>
        /// Backs the empty-chart hint; it is raised after selection changes because it cannot
        /// notify on its own.
        /// </summary>
        public bool IsAnyStatisticTypeSelected
        {
            get
            {
                return StatisticTypes.Any((e) => { return e.IsSelected; });
            }
        }

        /// <summary>
        /// Relative mode needs a reference execution earlier than the selected one. With
        /// IndexOfRelativeExecution 0, an ExecutionIndex of 2 gives true and an ExecutionIndex of 0
        /// gives false.
        /// </summary>
        public bool AreModesAvailable
        {
            get
            {
                if (_model == null)
                {
                    return false;
                }

                return Model.SelectedExecution.ExecutionIndex > Model.IndexOfRelativeExecution;
            }
        }

        public bool IsLoadingPlot
        {
            get
            {
                return _isLoadingPlot;
            }
            set
            {
                _isLoadingPlot = value;
                RaisePropertyChanged("IsLoadingPlot");
            }
        }

        /// <summary>
        /// Both setters return early on an unchanged value, so PropertyChanged is raised only on
        /// real changes.
        /// </summary>
        public bool IsRelativeModeSelected
        {
            get
            {
                return _isRelativeModeSelected;
            }
            set
            {
                if (value == _isRelativeModeSelected)
                {
                    return;
                }

                _isRelativeModeSelected = value;
                RaisePropertyChanged("IsRelativeModeSelected");
            }
        }

        public bool IsRawModeSelected
        {
            get
            {
                return _isRawModeSelected;
            }
            set
            {
                if (value == _isRawModeSelected)
                {
                    return;
                }

                _isRawModeSelected = value;
                RaisePropertyChanged("IsRawModeSelected");
            }
        }

        /// <summary>
        /// Composes the chart caption from localized words. With ExecutionIndex 2 and
        /// IndexOfRelativeExecution 0 in relative mode, it shows execution 3 followed by a
        /// bracketed reference to execution 1.
        /// </summary>
        public string MeasuredValueInfo
        {
            get
            {
                if (Model == null)
                {
                    return "";
                }

                string info = string.Format("{0} {1} {2} {3}", Model.ReportCategory.Name, dialogService.GetText("in").ToLower(), dialogService.GetText("execution").ToLower(), Model.SelectedExecution.ExecutionIndex + 1);

                if (presentationMode == PresentationModes.Relative)
                {
                    info = string.Format("{0} ({1} {2} {3})", info, dialogService.GetText("relativelyTo").ToLower(), dialogService.GetText("execution").ToLower(), Model.IndexOfRelativeExecution + 1);
                }

                return info;
            }
        }

        #endregion

        #region Interface Implementation
        /// <summary>
        /// Swaps the backing field without raising PropertyChanged, so a bound view keeps its model
        /// until the next notification.
        /// </summary>
        public void OnNavigatingOut()
        {
            this._plotModel = generateNewPlotModel();
        }

        /// <summary>
        /// Order matters here. The mode must be chosen before the statistic types are filtered, and
        /// the filtered list must exist before processPlot reads it. A param that is not a
        /// ResearchReportExecutionModel makes the cast throw.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            PlotModel = new PlotModel();

            this.Model = (ResearchReportExecutionModel)param;

            // Patients keep their selection flags only until the next Initialize, because the list
            // is rebuilt here and each new entry starts selected.
            patients.Clear();
            foreach (ResearchReportGroup group in this.Model.SelectedExecution.Groups.OrderBy(e => e.GroupId))
            {
                foreach (ResearchReportPatient patient in group.Patients)
                {
                    patients.Add(new Patient(patient.PatientId, group.GroupId));
                }
            }

            loadParameters();

            // Falls back to Raw when no earlier reference execution exists, since relative results
            // would have nothing to compare against.
            if (!AreModesAvailable)
            {
                presentationMode = PresentationModes.Raw;
            }
            else
            {
                presentationMode = PresentationModes.Relative;
            }

            this.updateAvailableStatisticTypes();

            RaisePropertyChanged("MeasuredValueInfo");

            RaisePropertyChanged("AreModesAvailable");

            RaisePropertyChanged("IsAnyStatisticTypeSelected");

            processPlot();

            RaisePropertyChanged("IsLoadingPlot");

            RaisePropertyChanged("MeasuredValueInfo");
        }

        /// <summary>
        /// Finds the workout template task whose ConfigWithoutPersonalSettings matches the
        /// execution's config and wraps it for parameter display. Any exception only clears IsBusy,
        /// so ConfigParametersPresenter keeps its previous value.
        /// </summary>
        private void loadParameters()
        {
            IsBusy = true;

            try
            {
                WorkoutTemplate workoutTemplate = new WorkoutTemplate(this.Model.Research.xWorkoutTemplate);

                // Searches every segment's tasks in order and takes the first match; if none
                // matches, null is passed on to TherapeuticTaskFactory.
                TherapeuticTask researchTask = workoutTemplate.Segments
                    .SelectMany(e => { return e.Tasks; })
                    .FirstOrDefault(e => e.ConfigWithoutPersonalSettings == this.Model.SelectedExecution.Parent.ConfigId);

                ConfigParametersPresenter = new TherapeuticTaskFactory(researchTask, this.Key);

                IsBusy = false;
            }
            catch (Exception)
            {
                IsBusy = false;
            }
        }

        public ObservableCollection<ResearchReportStatisticType> StatisticTypes
        {
            get
            {
                return listHavingRequiredConfigResults;
            }
        }

        public ObservableCollection<Patient> Patients
        {
            get { return patients; }
        }

        private TherapeuticTaskFactory _configParametersPresenter;
        public TherapeuticTaskFactory ConfigParametersPresenter
        {
            get { return _configParametersPresenter; }
            set { _configParametersPresenter = value; RaisePropertyChanged("ConfigParametersPresenter"); }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Rebuilds the shared list in place, so bindings to StatisticTypes see Clear and Add
        /// rather than a new collection.
        /// </summary>
        private void updateAvailableStatisticTypes()
        {
            this.listHavingRequiredConfigResults.Clear();

            List<ResearchReportStatisticType> statisticTypes = null;

            // Raw uses every statistic type of the category, while Relative uses only
            // ComparableStatisticTypes.
            switch (presentationMode)
            {
                case PresentationModes.Raw:
                    {
                        statisticTypes = this.Model.ReportCategory.StatisticTypes;
                        break;
                    }
                case PresentationModes.Relative:
                    {
                        statisticTypes = this.Model.ReportCategory.ComparableStatisticTypes;
                        break;
                    }
                default:
                    {
                        return;
                    }
            }

            // Keeps a type only if it has a config matching the selected execution's parent
            // config. Duplicates by StatisticTypeId keep the first occurrence.
            foreach (ResearchReportStatisticType statisticType in statisticTypes)
            {
                if (statisticType.Configs.Any(e => { return e.ConfigId == this.Model.SelectedExecution.Parent.ConfigId; }))
                {
                    if (!this.listHavingRequiredConfigResults.Any((e) => { return e.StatisticTypeId == statisticType.StatisticTypeId; }))
                    {
                        this.listHavingRequiredConfigResults.Add(statisticType);
                    }
                }
            }

            RaisePropertyChanged("StatisticTypes");
        }

        /// <summary>
        /// All commands capture this instance. The navigation and therapist services they call are
        /// set only by the service constructor.
        /// </summary>
        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await this.navigationService.GoBack(this.Key);
            });

            // Selection toggles are presumably already applied to the bound objects, so this only
            // redraws and raises the dependent flags.
            UpdateSelectedStatisticTypesCommand = new RelayCommand(() =>
            {
                processPlot();
                RaisePropertyChanged("IsLoadingPlot");
                RaisePropertyChanged("IsAnyStatisticTypeSelected");
            });

            UpdateSelectedExecutionsCommand = new RelayCommand(() =>
            {
                processPlot();
                RaisePropertyChanged("IsLoadingPlot");
            });

            // Both mode commands follow the same order: set the mode, re-filter the types, redraw,
            // then refresh the caption.
            SetRawModeCommand = new RelayCommand(() =>
            {
                presentationMode = PresentationModes.Raw;
                updateAvailableStatisticTypes();
                processPlot();
                RaisePropertyChanged("MeasuredValueInfo");
                RaisePropertyChanged("IsLoadingPlot");
            });

            SetRelativeModeCommand = new RelayCommand(() =>
            {
                presentationMode = PresentationModes.Relative;
                updateAvailableStatisticTypes();
                processPlot();
                RaisePropertyChanged("MeasuredValueInfo");
                RaisePropertyChanged("IsLoadingPlot");
            });

            MouseEnterPatientCommand = new RelayCommand<Patient>((patient) =>
            {
            });

            MouseLeavePatientCommand = new RelayCommand<Patient>((patient) =>
            {
            });

            // Opens the workout report behind one plotted patient. IsBusy is cleared after the
            // navigation completes or after any exception, including a missing group, patient or
            // task.
            MouseClickPatientCommand = new RelayCommand<Patient>(async (patient) =>
            {
                IsBusy = true;

                try
                {
                    // The group is found by GroupId, then the patient is found by PatientId inside
                    // that group.
                    ResearchReportPatient patientInModel = this.Model.SelectedExecution.Groups
                        .Where(e => { return (e.GroupId == patient.GroupId); })
                        .FirstOrDefault()
                        .Patients
                        .FirstOrDefault(e => { return e.PatientId == patient.PatientId; });

                    var patientLight = await this.therapistService.GetPatientLight(patient.PatientId);

                    var workout = new WorkoutReport(await this.therapistService.GetPatientWorkout(patient.PatientId, patientInModel.WorkoutId));

                    // Picks the workout task whose TimeTo ticks equal the stored
                    // TherapeuticTaskTimeStarted, then passes that task's TimeStarted ticks to the
                    // report model.
                    var therapeuticTask = workout.TherapeuticTasks.FirstOrDefault(e => { return e.TimeTo.Ticks == patientInModel.TherapeuticTaskTimeStarted; });

                    var reportModel = new WorkoutReportModel(patientLight, workout, therapeuticTask.TimeStarted.Ticks);

                    await this.navigationService.AwaitableNavigate("Views/WorkoutReportView.xaml", reportModel, WorkoutReportVisualStates.Report.ToString(), this.Key);

                    IsBusy = false;
                }
                catch (Exception)
                {
                    IsBusy = false;
                }
            });

            // Hands the printout a newly generated plot model rather than the displayed one, so
            // the printout gets its own instance.
            PrintReportCommand = new RelayCommand(async () =>
            {
                ResearchReportPrintOutModel pom = new ResearchReportPrintOutModel
                    (
                     this.therapistService.LoggedInTherapist,
                     this.ConfigParametersPresenter,
                     generateNewPlotModel(),
                     this.StatisticTypes,
                     this.Model.Research.Name,
                     this.Model.SelectedExecution.Parent.ConfigId,
                     (Model.SelectedExecution.ExecutionIndex + 1).ToString()
                    );

                ViewModels.PrintOutModel pom2 = new ViewModels.PrintOutModel(pom, ViewModels.ReportType.None);

                await this.navigationService.AwaitableNavigate("Views/PrintOutView.xaml", pom2, this.Key);
            });
        }

        /// <summary>
        /// Sets the property to null before assigning the new model, so bound views are notified
        /// twice and first let go of the old model.
        /// </summary>
        private void processPlot()
        {
            IsLoadingPlot = true;
            PlotModel = null;
            PlotModel = generateNewPlotModel();
            IsLoadingPlot = false;
        }

        /// <summary>
        /// Builds the chart from scratch. Its inputs are the current presentationMode, the selected
        /// statistic types and the selected patients; no state of the previous chart is reused.
        /// </summary>
        private PlotModel generateNewPlotModel()
        {
            PlotModel result = new PlotModel
            {
                LegendBorderThickness = 0,
                PlotAreaBorderThickness = new OxyThickness(0),
                IsLegendVisible = false,
                PlotAreaBorderColor = OxyColors.LightGray
            };

            // With no patient selected, an empty styled model is returned and no axes are added.
            if (Patients.Where(e => e.IsSelected).Count() == 0)
            {
                return result;
            }

            var linearAxis1 = new LinearAxis()
            {
                Key = "invisibleY",
                IsAxisVisible = false,
                MinimumPadding = 0.1,
                MaximumPadding = 0.1
            };

            result.Axes.Add(linearAxis1);

            // Draws a grey baseline at zero on axis2. Since min and max start at 0, the axis range
            // always includes it.
            LineAnnotation a1 = new LineAnnotation()
            {
                Layer = AnnotationLayer.AboveSeries,
                Y = 0,
                StrokeThickness = 1,
                LineStyle = LineStyle.Solid,
                Color = OxyColor.FromRgb(180, 180, 180),
                YAxisKey = "axis2"
            };

            result.Annotations.Add(a1);

            CategoryAxis columnAxis = new CategoryAxis()
            {
                LabelField = "Key",
                TextColor = OxyColors.Gray,
                FontSize = 10,
                Angle = -90,
                MinorStep = 1,
                TickStyle = TickStyle.None,
                Key = "columnAxis"
            };

            result.Axes.Add(columnAxis);

            // Carries the column values; the series and the zero line both refer to it by the key
            // axis2.
            var linearAxis2 = new LinearAxis()
            {
                Key = "axis2",
                Position = AxisPosition.Right,
                MaximumPadding = 0.15,
                MinimumPadding = 0.15,
                MinorTickSize = 0,
                MajorTickSize = 3,
                IsZoomEnabled = false,
                IsPanEnabled = false,

                FontSize = 9,
                TitleFont = "Segoe UI Light",
                TitleColor = OxyColors.Gray,
                TextColor = OxyColors.Gray,
                TicklineColor = OxyColors.LightGray,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(233, 233, 233),
                MinorGridlineColor = OxyColor.FromRgb(233, 233, 233)
            };

            result.Axes.Add(linearAxis2);

            // Starting both bounds at 0 keeps zero inside the range. Values 5, 12 and -3 give max
            // 12 and min -3.
            double max = 0;
            double min = 0;

            var serie = new ColumnSeries()
            {
                StrokeThickness = 1,
                StrokeColor = OxyColors.White,
                LabelPlacement = LabelPlacement.Outside,
                TextColor = OxyColor.FromRgb(50, 50, 50),
                FontSize = 8,
                YAxisKey = "axis2"
            };

            // one label format for the series: a unit only when the selected statistic types share it
            var selectedUnits = StatisticTypes.Where(e => e.IsSelected).Select(e => e.Unit).Distinct().ToList();
            // For example, two selected types with units s and s give s, while s and m give an
            // empty unit.
            var sharedUnit = selectedUnits.Count == 1 ? selectedUnits[0] : "";

            // Loops over all listed types, not only the selected ones, so min and max also cover
            // unselected types and patients; the axis range stays steady while selections change.
            foreach (ResearchReportStatisticType statisticType in this.StatisticTypes)
            {
                double value = 0;

                ResearchReportConfig config = statisticType.Configs.FirstOrDefault(e => { return e.ConfigId == this.Model.SelectedExecution.Parent.ConfigId; });

                if (config == null)
                {
                    continue;
                }

                ResearchReportExecution execution = config.Executions.FirstOrDefault(e => { return e.ExecutionIndex == this.Model.SelectedExecution.ExecutionIndex; });

                if (execution == null)
                {
                    continue;
                }

                // A patient appears once per selected statistic type, grouped by GroupId within
                // each type.
                foreach (ResearchReportGroup group in execution.Groups.OrderBy(e => { return e.GroupId; }))
                {
                    foreach (ResearchReportPatient patientInModel in group.Patients)
                    {
                        // Matched by PatientId alone, so if an ID occurs twice the first entry
                        // supplies the selection flag and group label.
                        Patient patient = Patients.FirstOrDefault(e => { return e.PatientId == patientInModel.PatientId; });

                        switch (presentationMode)
                        {
                            case PresentationModes.Raw:
                                {
                                    // The doubled braces survive string.Format, so with unit s the
                                    // result is {0:0.0 's';0.0 's';''}, which leaves an empty
                                    // label on zero.
                                    serie.LabelFormatString = string.Format("{{0:0.0 '{0}';0.0 '{0}';''}}", sharedUnit);
                                    value = patientInModel.ResultValue;
                                    break;
                                }
                            case PresentationModes.Relative:
                                {
                                    // The explicit signs show gains and losses, as in +12.5 % or
                                    // -3.0 %, while zero is shown as 0 %.
                                    serie.LabelFormatString = "{0:+0.0 '%';-0.0 '%';'0 %'}";
                                    value = patientInModel.GetRelativeResult(Model.IndexOfRelativeExecution);
                                    break;
                                }
                        }

                        // A value equal to int.MinValue is skipped both here and in the range
                        // below.
                        if (patient.IsSelected == true && statisticType.IsSelected == true && value != int.MinValue)
                        {
                            string key = "";

                            key = string.Format("{0} ({1})", patient.PatientId, patient.GroupId);

                            columnAxis.ActualLabels.Add(key);

                            // Category index -1 places the column by its position in Items, which
                            // matches the label just added. The colour comes from the group's
                            // GroupIndex.
                            serie.Items.Add(new ColumnItem(value, -1) { Color = OxyColor.Parse(Common.Utility.ColorProvider.GetColorString(group.GroupIndex)) });
                        }

                        if (value != int.MinValue)
                        {
                            max = Math.Max(max, value);
                            min = Math.Min(min, value);
                        }
                    }
                }
            }

            result.Series.Add(serie);

            // correct min & max when they are equal
            if (min == max)
            {
                // With all values at 0, the range becomes 0 to 100 before the border is added.
                max = min + 100;
            }

            // Pads by a fifth of the total span. For max 12 and min -3 the border is 3, so the
            // axis runs from -6 to 15; for the 0 to 100 case it runs from -20 to 120.
            var border = (Math.Abs(max) + Math.Abs(min)) * 0.2;

            linearAxis2.Maximum = max + border;
            linearAxis2.Minimum = min - border;

            var maxAbs = Math.Abs(max);
            var minAbs = Math.Abs(min);

            return result;
        }

        #endregion
        /// <summary>
        /// Explicit implementations forward to the base class, so callers holding an IViewModel
        /// reach the same behaviour.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        NavigationKeys IViewModel.Key
        {
            get
            {
                return base.Key;
            }
        }
        #region Nested Classes

        /// <summary>
        /// Selectable patient row shown next to the chart. It raises change notifications only for
        /// IsSelected and IsHighlighted.
        /// </summary>
        public class Patient : ObservableObject
        {
            /// <summary>
            /// Every new patient starts selected, so all patients are plotted after Initialize.
            /// </summary>
            public Patient(string patientId, string groupId)
            {
                _patientId = patientId;
                _groupId = groupId;
                _isSelected = true;
            }

            private string _patientId;

            public string PatientId
            {
                get { return _patientId; }
                set { _patientId = value; }
            }

            /// <summary>
            /// Uses the same ID (group) pattern as the plot column labels.
            /// </summary>
            public string DisplayName
            {
                get
                {
                    return string.Format("{0} ({1})", PatientId, GroupId);
                }
            }

            private bool _isSelected = true;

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

            private bool _isHighlighted;

            public bool IsHighlighted
            {
                get
                {
                    return _isHighlighted;
                }
                set
                {
                    _isHighlighted = value;
                    RaisePropertyChanged("IsHighlighted");
                }
            }

            private string _groupId;

            public string GroupId
            {
                get { return _groupId; }
            }

            /// <summary>
            /// Maps the first character of GroupId to a zero-based index: A gives 0 and C gives 2.
            /// It needs a non-empty GroupId.
            /// </summary>
            public int GroupIndex
            {
                get
                {
                    return ((int)GroupId[0]) - 65;
                }
            }
        }

        #endregion
    }
}
