/*
 * Builds an OxyPlot column chart that compares research groups across the executions of one
 * selected config, for each statistic type that has results for that config. Initialize fills the
 * statistic-type and execution lists from a ResearchReportConfigModel, loads the task parameters
 * and draws the first plot. After that, the selection and mode commands rebuild the chart from
 * scratch through processPlot, which reads the shared lists, the presentation mode and Model. The
 * commands also open a per-execution detail view, and a print view that gets its own freshly
 * generated plot.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.ViewModels;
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
    public class ResearchReportConfigViewModel : BaseViewModel, IViewModel
    {
        #region Enum
        /// <summary>
        /// Raw plots group averages as measured. Relative plots them against the first selected
        /// execution, and that baseline execution gets no column.
        /// </summary>
        enum PresentationModes
        {
            Raw,
            Relative
        }
        #endregion

        #region Class Execution
        /// <summary>
        /// One selectable entry per execution index of the selected config. A new entry starts
        /// selected, so every execution is plotted until the view deselects it.
        /// </summary>
        public class Execution : GalaSoft.MvvmLight.ObservableObject
        {
            #region (const / dest)
            public Execution(int executionIndex)
            {
                _executionIndex = executionIndex;
                _isSelected = true;
            }
            #endregion

            #region Properties
            int _executionIndex = 0;
            public int ExecutionIndex
            {
                get { return _executionIndex; }
                set { _executionIndex = value; }
            }
            public string ExecutionName
            {
                // Shows the zero-based index as a one-based number, e.g. index 2 gives "3".
                get { return (ExecutionIndex + 1).ToString(); }
            }

            bool _isHighlighted = false;
            public bool IsHighlighted
            {
                get { return _isHighlighted; }
                set
                {
                    _isHighlighted = value;
                    RaisePropertyChanged("IsHighlighted");
                }
            }
            bool _isSelected = true;
            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
            #endregion
        }
        #endregion

        #region (Fields)
        INavigationService navigationService;
        IDialogService dialogService;
        ITherapistService therapistService;
        bool _isBusy;
        bool _isLoadingPlot;
        ResearchReportConfigModel _model;
        /// <summary>
        /// Backs StatisticTypes and is refilled by Initialize. It holds the category's comparable
        /// statistic types that have results for the selected config, each StatisticTypeId at most
        /// once.
        /// </summary>
        ObservableCollection<WebServicesClient.ResearchReportStatisticType> listHavingRequiredConfigResults = new ObservableCollection<WebServicesClient.ResearchReportStatisticType>();
        ObservableCollection<Execution> executions = new ObservableCollection<Execution>();
        /// <summary>
        /// Starts as Relative to match the initial flag values below.
        /// </summary>
        PresentationModes presentationMode = PresentationModes.Relative;
        PlotModel _plotModel; 
        TherapeuticTaskFactory _configParametersPresenter;
        /// <summary>
        /// These two flags act like a radio pair. Each setter only changes the mode when set to
        /// true and leaves the other flag for the view to clear.
        /// </summary>
        bool _isRawModeSelected = false;
        bool _isRelativeModeSelected = true;
        /// <summary>
        /// MouseLeaveExecutionCommand takes every entry here off PlotModel and then empties the
        /// list.
        /// </summary>
        List<PointAnnotation> temporaryAnnotations = new List<PointAnnotation>();
        #endregion

        #region (const / dest)
        /// <summary>
        /// Design-time constructor that loads fake research data. It creates no commands and sets
        /// no navigation or therapist service. It selects only the first statistic type before
        /// drawing, so the fake category must yield at least one matching type or the index throws.
        /// </summary>
        public ResearchReportConfigViewModel()
        {
            dialogService = Common.InstanceFactory.GetInstance<IDialogService>();

            //FOR RESEARCH.DESIGNER
            var fakeResearch = ResearchViewModel.FakeResearch();

            var fakeResearchReportCategory = ResearchReportCategoryViewModel.FakeResearchReportCategory();

            var fakeResearchReportConfigModel = new ResearchReportConfigModel(fakeResearchReportCategory, fakeResearch, fakeResearchReportCategory.ConfigsInSelectedStatisticTypes.FirstOrDefault());
            Model = fakeResearchReportConfigModel;
            Initialize(fakeResearchReportConfigModel);

            foreach (var e in StatisticTypes)
            {
                e.IsSelected = false;
            }
            StatisticTypes[0].IsSelected = true;
            processPlot();
        }
        
        /// <summary>
        /// Runtime constructor; the commands exist only on this path. Model stays null until
        /// Initialize runs, and Title, SubTitle and MeasuredValueInfo return "" until then.
        /// </summary>
        public ResearchReportConfigViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();
            RegisterMe(this);
        }
        #endregion

        #region Properties
        public string Title
        {
            get
            {
                if (Model != null)
                    return Model.ReportCategory.Name;
                else
                    return "";
            }
        }
        public string SubTitle
        {
            get
            {
                if (Model != null)
                    return Model.Research.Name;
                else
                    return "";
            }
        }
        #endregion

        #region Commands
        public GalaSoft.MvvmLight.Command.RelayCommand BackCommand { get; set; }
        public GalaSoft.MvvmLight.Command.RelayCommand UpdateSelectedStatisticTypesCommand { get; set; }
        public GalaSoft.MvvmLight.Command.RelayCommand UpdateSelectedExecutionsCommand { get; set; }
        public GalaSoft.MvvmLight.Command.RelayCommand<Execution> MouseEnterExecutionCommand { get; set; }
        public GalaSoft.MvvmLight.Command.RelayCommand<Execution> MouseLeaveExecutionCommand { get; set; }
        public GalaSoft.MvvmLight.Command.RelayCommand<Execution> MouseClickExecutionCommand { get; set; }
        public GalaSoft.MvvmLight.Command.RelayCommand PrintReportCommand { get; set; }
        public GalaSoft.MvvmLight.Command.RelayCommand ExportDataToXLSCommand { get; set; }
        #endregion

        #region Binding Properties
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
        public ResearchReportConfigModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }
        /// <summary>
        /// The getter lazily creates an empty model without raising a change notification, so a
        /// binding that reads the property while processPlot has it set to null still gets a
        /// non-null plot.
        /// </summary>
        public PlotModel PlotModel
        {
            get
            {
                if (_plotModel == null)
                    _plotModel = new PlotModel();
                return _plotModel;
            }
            set
            {
                _plotModel = value;
                RaisePropertyChanged("PlotModel");
            }
        }
        /// <summary>
        /// This is computed, so it raises no notification itself. Initialize and
        /// UpdateSelectedStatisticTypesCommand raise "IsAnyStatisticTypeSelected" after the
        /// selections change.
        /// </summary>
        public bool IsAnyStatisticTypeSelected
        {
            get
            {
                return StatisticTypes.Any(e => e.IsSelected);
            }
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
        public string MeasuredValueInfo
        {
            get
            {
                if (Model == null)
                    return "";
                // Returns just the report category name.
                return string.Format($"{Model.ReportCategory.Name}");
            }
        }
        #endregion

        #region (Methods)
        /// <summary>
        /// Assigns the backing field directly, so no PlotModel change reaches the view.
        /// </summary>
        public void OnNavigatingOut()
        {
            _plotModel = generateNewPlotModel();
        }

        /// <summary>
        /// param must be a ResearchReportConfigModel, or the cast throws; visualStateName is not
        /// used. The lists are rebuilt before loadParameters and processPlot because plotting reads
        /// them.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            PlotModel = new PlotModel();

            Model = (ResearchReportConfigModel)param;
            listHavingRequiredConfigResults.Clear();
            foreach (WebServicesClient.ResearchReportStatisticType statisticType in Model.ReportCategory.ComparableStatisticTypes)
            {
                // Keeps a type only if one of its Configs has the selected ConfigId and no type
                // with the same StatisticTypeId was kept earlier. Of two entries sharing an id,
                // the first wins.
                if (statisticType.Configs.Any(e => e.ConfigId == Model.SelectedConfig.ConfigId))
                    if (!listHavingRequiredConfigResults.Any(e => e.StatisticTypeId == statisticType.StatisticTypeId))
                        listHavingRequiredConfigResults.Add(statisticType);
            }
            executions.Clear();
            // Walks every index below ExecutionsCount but adds only those the selected config has
            // results for. E.g. count 3 with results for indices 0 and 2 gives entries "1" and
            // "3".
            for (int i = 0; i < Model.Research.ExecutionsCount; i++)
            {
                var exec = Model.SelectedConfig.Executions.FirstOrDefault(e => e.ExecutionIndex == i);
                if (exec != null)
                    executions.Add(new Execution(exec.ExecutionIndex));
            }

            loadParameters();

            // These are computed properties, so their notifications are raised by hand once the
            // lists are filled.
            RaisePropertyChanged("IsRelativeModeAvailable");
            RaisePropertyChanged("IsAnyStatisticTypeSelected");
            processPlot();
            RaisePropertyChanged("IsLoadingPlot");
            RaisePropertyChanged("MeasuredValueInfo");
        }
        /// <summary>
        /// Parses the research's workout template and picks the first task, across all segments,
        /// whose ConfigWithoutPersonalSettings equals the selected ConfigId. That task can be null
        /// when none matches. Any exception is swallowed and only clears IsBusy, so
        /// ConfigParametersPresenter keeps its previous value.
        /// </summary>
        private void loadParameters()
        {
            IsBusy = true;
            try
            {
                var wTemplate = new WebServicesClient.Server.WorkoutTemplate(Model.Research.xWorkoutTemplate);
                var task = wTemplate.Segments.SelectMany(e => e.Tasks).FirstOrDefault(e => e.ConfigWithoutPersonalSettings == Model.SelectedConfig.ConfigId);
                ConfigParametersPresenter = new Helpers.TherapeuticTaskFactory(task, Key);
                IsBusy = false;
            }
            catch
            {
                IsBusy = false;
            }
        }
        public ObservableCollection<WebServicesClient.ResearchReportStatisticType> StatisticTypes
        {
            get { return listHavingRequiredConfigResults; }
        }
        public ObservableCollection<ResearchReportConfigViewModel.Execution> Executions
        {
            get { return executions; }
        }
        public TherapeuticTaskFactory ConfigParametersPresenter
        {
            get { return _configParametersPresenter; }
            set
            {
                _configParametersPresenter = value;
                RaisePropertyChanged("ConfigParametersPresenter");
            }
        }
        /// <summary>
        /// Repeating the same value does nothing. Only true switches the mode and redraws; false is
        /// just stored.
        /// </summary>
        public bool IsRawModeSelected
        {
            get { return _isRawModeSelected; }
            set
            {
                if (value != _isRawModeSelected)
                {
                    _isRawModeSelected = value;
                    if (value == true)
                    {
                        presentationMode = PresentationModes.Raw;
                        processPlot();
                        RaisePropertyChanged("IsLoadingPlot");
                    }
                    RaisePropertyChanged("IsRawModeSelected");
                }
            }
        }
        public bool IsRelativeModeSelected
        {
            get { return _isRelativeModeSelected; }
            set
            {
                if (value != _isRelativeModeSelected)
                {
                    _isRelativeModeSelected = value;
                    if (value == true)
                    {
                        presentationMode = PresentationModes.Relative;
                        processPlot();
                        RaisePropertyChanged("IsLoadingPlot");
                    }
                    RaisePropertyChanged("IsRelativeModeSelected");
                }
            }
        }
        /// <summary>
        /// Relative mode measures against the first selected execution and drops it from the chart,
        /// so it needs at least two selected executions to leave something to draw.
        /// </summary>
        public bool IsRelativeModeAvailable
        {
            get
            {
                return Executions.Where(e => e.IsSelected == true).Count() > 1;
            }
        }
        public byte[] TherapeuticTaskFactory { get; set; }
        #endregion

        #region (Helper Methods)
        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });
            UpdateSelectedStatisticTypesCommand = new RelayCommand(() =>
            {
                processPlot();
                RaisePropertyChanged("IsLoadingPlot");
                RaisePropertyChanged("IsAnyStatisticTypeSelected");
            });
            // When fewer than two executions stay selected, raw mode is forced first, so the
            // redraw below uses raw values. That setter already redraws once when the mode
            // actually changes.
            UpdateSelectedExecutionsCommand = new RelayCommand(() =>
            {
                if (IsRelativeModeAvailable == false)
                    IsRawModeSelected = true;
                processPlot();
                RaisePropertyChanged("IsLoadingPlot");
                RaisePropertyChanged("IsRelativeModeAvailable");
            });
            MouseEnterExecutionCommand = new RelayCommand<Execution>((execution) =>
            {
            });
            MouseLeaveExecutionCommand = new RelayCommand<Execution>((execution) =>
            {
                foreach (var item in temporaryAnnotations)
                {
                    PlotModel.Annotations.Remove(item);
                }
                temporaryAnnotations.Clear();
                PlotModel.InvalidatePlot(false);
            });
            // Ignores clicks on deselected executions. It finds the clicked execution's results in
            // the selected config and stops if there are none. The detail model gets a clone of
            // the category and the index of the first selected execution as the baseline. Any
            // exception only clears IsBusy.
            MouseClickExecutionCommand = new RelayCommand<Execution>(async (execution) =>
            {
                if (execution.IsSelected == false) //probably got deselected previously
                    return;
                IsBusy = true; 
                try
                {
                    var researchConfig = Model.SelectedConfig.Executions.FirstOrDefault(e => e.ExecutionIndex == execution.ExecutionIndex);
                    if (researchConfig == null)
                    {
                        IsBusy = false;
                        return;
                    }
                    var vmodel = new ResearchReportExecutionModel(Model.ReportCategory.Clone(), Model.Research, researchConfig, Executions.FirstOrDefault(e => e.IsSelected == true).ExecutionIndex);
                    await navigationService.AwaitableNavigate("Views/ResearchReportExecutionView.xaml", vmodel, this.Key);
                    IsBusy = false;
                }
                catch
                {
                    IsBusy = false;
                }
            });
            // Printing builds a separate plot through generateNewPlotModel instead of passing the
            // displayed PlotModel. The mode label comes from the dialog service text for the
            // current presentation mode.
            PrintReportCommand = new RelayCommand(async () =>
                {
                    var vmodel = new PrintOutModel(new ResearchReportPrintOutModel(therapistService.LoggedInTherapist, ConfigParametersPresenter, generateNewPlotModel(), StatisticTypes, Model.Research.Name, Model.SelectedConfig.ConfigId, "0", presentationMode == PresentationModes.Raw ? dialogService.GetText("rawMode") : dialogService.GetText("relativeMode")), ReportType.None);
                    await navigationService.AwaitableNavigate("Views/PrintOutView.xaml", vmodel, this.Key);
                });
        }
        /// <summary>
        /// Runs synchronously, so IsLoadingPlot is true only while the new model is generated.
        /// Setting PlotModel to null first makes the view receive two changes: null, then the new
        /// model.
        /// </summary>
        void processPlot()
        {
            IsLoadingPlot = true;
            PlotModel = null;
            PlotModel = generateNewPlotModel();

            IsLoadingPlot = false;
        }
        /// <summary>
        /// Builds a new chart from the current selections and mode, reading but not changing view
        /// model state. With no execution selected it returns the styled empty model.
        /// </summary>
        private PlotModel generateNewPlotModel()
        {
            var plotModel = new PlotModel
            {
                PlotAreaBorderThickness = new OxyThickness(0),
                PlotAreaBorderColor = OxyColors.LightGray,
                LegendBackground = OxyColor.FromArgb(0, 255, 255, 255),
                LegendPlacement = OxyPlot.LegendPlacement.Inside,
                LegendBorder = OxyColors.Transparent,
                IsLegendVisible = true
            };

            if (Executions.Where(e => e.IsSelected == true).Count() == 0)
                return plotModel;

            // Draws the zero line on the value axis keyed "b", which every series and annotation
            // here uses.
            var lineAnnotation = new LineAnnotation
            {
                Layer = OxyPlot.Annotations.AnnotationLayer.AboveSeries,
                Y = 0,
                StrokeThickness = 1,
                LineStyle = LineStyle.Solid,
                Color = OxyColor.FromRgb(180, 180, 180),
                YAxisKey = "b",
            };
            plotModel.Annotations.Add(lineAnnotation);

            // Category axis with one label per selected execution, added in list order, with the
            // labels rotated vertically.
            var columnAxis = new CategoryAxis();
            columnAxis.LabelField = "Key";
            columnAxis.TextColor = OxyColors.Gray;
            columnAxis.FontSize = 10;
            columnAxis.Angle = -90;
            columnAxis.MinorStep = 1;
            columnAxis.TickStyle = OxyPlot.Axes.TickStyle.None;
            columnAxis.Key = "columnAxis";
            plotModel.Axes.Add(columnAxis);

            var rowAxis = new LinearAxis
            {
                Key = "b",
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
                MinorGridlineColor = OxyColor.FromRgb(233, 233, 233),
            };
            plotModel.Axes.Add(rowAxis);

            // Both bounds start at 0, so the computed range always includes zero.
            double axisMax = 0;
            double axisMin = 0;


            foreach (var execution in Executions.Where(e => e.IsSelected == true))
            {
                string execIndex = "";
                execIndex = $"{dialogService.GetText("execution")} {execution.ExecutionIndex + 1}";
                
                columnAxis.ActualLabels.Add(execIndex);                
            }

            // one label format for a series: a unit only when the selected statistic types share it
            var selectedUnits = StatisticTypes.Where(e => e.IsSelected).Select(e => e.Unit).Distinct().ToList();
            // E.g. two selected types both in "s" give "s", while "s" and "m" give "" and labels
            // carry no unit.
            var sharedUnit = selectedUnits.Count == 1 ? selectedUnits[0] : "";

            // Creates one series per distinct group index found in any execution of the selected
            // config, in ascending order. Index + 65 yields the letter title, so 0 is "A" and 1 is
            // "B".
            foreach (var researchGroupIndex in Model.SelectedConfig.Executions.SelectMany(e => e.Groups).Select(e => e.GroupIndex).Distinct().OrderBy(e => e))
            {
                var series1 = new ColumnSeries
                {
                    StrokeThickness = 1,
                    Title = $"{((char)(researchGroupIndex + 65)).ToString().ToUpper()}",                    
                    StrokeColor = OxyColors.White,
                    LabelPlacement = LabelPlacement.Outside,
                    TextColor = OxyColor.FromRgb(50, 50, 50),
                    FontSize = 8,
                    FillColor = OxyColor.Parse(Common.Utility.ColorProvider.GetColorString(researchGroupIndex, 0, 255)),
                    YAxisKey = "b"                    
                    
                };                
                
                // First cannot throw here because the early return above guarantees a selected
                // execution.
                var firstSelectedExecution = Executions.First(e => e.IsSelected == true);

                // Loops over every execution and statistic type, including unselected ones. Only
                // selected pairs become columns, but every average, selected or not, widens
                // axisMax and axisMin.
                foreach (var execution in Executions)
                {
                    foreach (var statisticType in StatisticTypes)
                    {
                        // Stays 0 when the type has no results for the config or execution, or no
                        // matching group.
                        double average = 0;

                        var config = statisticType.Configs.FirstOrDefault(e => e.ConfigId == Model.SelectedConfig.ConfigId);
                        if (config != null)
                        {
                            var sr = config.Executions.FirstOrDefault(e => e.ExecutionIndex == execution.ExecutionIndex);
                            if (sr != null)
                            {
                                var group = sr.Groups.Where(e => e.GroupIndex == researchGroupIndex);
                                switch (presentationMode)
                                {
                                    case PresentationModes.Raw:
                                        // Three-section format for positive, negative and zero
                                        // values; a zero value gets an empty label.
                                        series1.LabelFormatString = $"{{0:0.00 '{sharedUnit}';0.00 '{sharedUnit}';''}}";
                                        var results = group.Select(e => e.AvgResultInGroup);
                                        if (results.Count() > 0)
                                            average = results.Average();
                                        break;
                                    case PresentationModes.Relative:
                                        // E.g. 12.3 shows "+12.30 %", -5 shows "-5.00 %" and 0
                                        // shows "0 %".
                                        series1.LabelFormatString = "{0:+0.00 '%';-0.00 '%';'0 %'}";
                                        // Each group value is taken relative to the first selected
                                        // execution and then averaged.
                                        var relative = group.Select(e => e.AvgResultInGroupRelativelyTo(firstSelectedExecution.ExecutionIndex));
                                        if (relative.Count() > 0)
                                            average = relative.Average();
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }

                        // In relative mode the column's category is its position among the
                        // selected executions. E.g. with 0, 2 and 3 selected, 0 is the skipped
                        // baseline, 2 goes to category 1 and 3 to category 2. In raw mode, -1 lets
                        // the series place the item by its position in Items.
                        if (execution.IsSelected == true && statisticType.IsSelected == true)
                        {
                            if (presentationMode == PresentationModes.Relative)
                            {
                                if (execution.ExecutionIndex != firstSelectedExecution.ExecutionIndex)
                                    series1.Items.Add(new ColumnItem(average, Executions.Where(e => e.IsSelected == true).ToList().IndexOf(execution)));
                            }
                            else
                                series1.Items.Add(new ColumnItem(average, -1));
                        }
                        axisMax = Math.Max(axisMax, average);
                        axisMin = Math.Min(axisMin, average);
                    }
                }

                plotModel.Series.Add(series1);
            }

            

            // The margin is 20% of the total spread. E.g. max 8 and min -2 give margin 2 and a
            // ratio of 4, so the axis is fixed to -4..10. When either bound is 0, or the ratio
            // reaches 10 (e.g. 50 and -2), the axis scales itself with its 15% padding.
            var margin = (Math.Abs(axisMax) + Math.Abs(axisMin)) * 0.2;
            var maxAbs = Math.Max(Math.Abs(axisMax), Math.Abs(axisMin));
            var minAbs = Math.Min(Math.Abs(axisMax), Math.Abs(axisMin));
                        
            if (axisMin != axisMax && maxAbs != 0 && minAbs != 0 && maxAbs / minAbs < 10)
            {
                rowAxis.Maximum = axisMax + margin;
                rowAxis.Minimum = axisMin - margin;
            }

            // In relative mode a label is anchored at (0, 0) and rotated -90 when the positive
            // side is larger, +90 otherwise. The text is the same in both cases.
            if (presentationMode == PresentationModes.Relative)
            {
                OxyPlot.Annotations.TextAnnotation textAnnotation;
                if (Math.Abs(axisMax) > Math.Abs(axisMin))
                {
                    textAnnotation = new OxyPlot.Annotations.TextAnnotation { Text = $" ← {dialogService.GetText("relativeValue").ToLower()}", YAxisKey = rowAxis.Key, TextPosition = new DataPoint(0, 0), TextVerticalAlignment = OxyPlot.VerticalAlignment.Middle, TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left, StrokeThickness = 0, FontSize = 10, TextColor = OxyColors.Gray, TextRotation = -90 };
                }
                else
                {
                    textAnnotation = new OxyPlot.Annotations.TextAnnotation { Text = $" ← {dialogService.GetText("relativeValue").ToLower()}", YAxisKey = rowAxis.Key, TextPosition = new DataPoint(0, 0), TextVerticalAlignment = OxyPlot.VerticalAlignment.Middle, TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left, StrokeThickness = 0, FontSize = 10, TextColor = OxyColors.Gray, TextRotation = 90 };
                }

                plotModel.Annotations.Add(textAnnotation);
            }

            return plotModel;
        }
        #endregion
    }
}
