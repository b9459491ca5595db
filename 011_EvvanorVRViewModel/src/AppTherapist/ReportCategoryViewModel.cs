/*
 * Shows one report category for one patient as an OxyPlot chart in one of three modes: detailed,
 * with one line series of weekly scores per selected config; average, with one column per week
 * averaging the trends of the selected statistic types; and compare, with one column series per
 * selected statistic type. Initialize receives the ReportCategoryModel, trims configs that have
 * too few points, switches to detailed mode and builds the first plot. Every selection or mode
 * command rebuilds the whole PlotModel through ProcessPlot and then raises IsPlotVisible, whose
 * getter also rewrites MsgWhyIsChartInvisible. Clicking a line series sets SelectedConfig, which
 * bolds that series and broadcasts a message, and clicking a note icon opens the notes of that
 * week in a dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Helpers.Entities;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.ViewModel.Models.ChartModels;
using Evvanor.VR.WebServicesClient.Server;
using InstanceFactory = Evvanor.Common.InstanceFactory;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using Evvanor.VR.Shared;
using OxyPlot.Axes;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ReportCategoryViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// Fills a report category in memory with four selected configs, four selected statistic
        /// types and generated weekly reports, then draws it in detailed mode. No navigation or
        /// therapist service is set and InitializeCommands is not called, so every command property
        /// stays null on an instance built this way.
        /// </summary>
        public ReportCategoryViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>(null);

            var dummyReportCategory = new ReportCategory(StatisticCategories.TypeOfStat1, 0, null);
            dummyReportCategory.AllConfigs.Add(new Config(dummyReportCategory, "aaaaaaaa", 3, 101, 11, HardwareType.Device, "aaaaaaaa") { IsSelected = true });
            dummyReportCategory.AllConfigs.Add(new Config(dummyReportCategory, "aaaaaaaa", 4, 101, 11, HardwareType.Device, "aaaaaaaa") { IsSelected = true });

            dummyReportCategory.AllConfigs.Add(new Config(dummyReportCategory, "bbbbbbbb", 1, 117, 9, HardwareType.Device, "bbbbbbbb") { IsSelected = true, IsHighlighted = true });
            dummyReportCategory.AllConfigs.Add(new Config(dummyReportCategory, "bbbbbbbb", 2, 117, 9, HardwareType.Device, "bbbbbbbb") { IsSelected = true });

            // The fixed seed makes the random parts of the scores the same on every construction.
            var rNormalizer = new Random(1);
            
            var stat1 = new StatisticTypeResults(dummyReportCategory, 3, null) { IsSelected = true };
            dummyReportCategory.StatisticTypes.Add(stat1);
            
            var stat2 = new StatisticTypeResults(dummyReportCategory, 4, null) { IsSelected = true };
            dummyReportCategory.StatisticTypes.Add(stat2);

            var stat3 = new StatisticTypeResults(dummyReportCategory, 1, null) { IsSelected = true };
            dummyReportCategory.StatisticTypes.Add(stat3);
            var stat4 = new StatisticTypeResults(dummyReportCategory, 2, null) { IsSelected = true };
            dummyReportCategory.StatisticTypes.Add(stat4);

            // Runs for i = 3, 5, …, 13, so six weekly reports are created, with scores 25, 29, 33,
            // 37, 41 and 45.
            for (int i = 3; i < 15; i += 2)
            {
                var weekReport = new WeeklyReport(stat3, StaticHelpers.GetWeekStartDate(i));
                weekReport.ConfigResults.Add(new WeeklyConfigResult(weekReport, "bbbbbbbb", 25 + (i - 3) * 2));
                stat3.WeeklyReports.Add(weekReport);
            }

            // Runs over the same six weeks, with scores 20 + (i - 1): 22, 24, …, 32.
            for (int i = 3; i < 15; i += 2)
            {
                var weekReport = new WeeklyReport(stat4, StaticHelpers.GetWeekStartDate(i));
                weekReport.ConfigResults.Add(new WeeklyConfigResult(weekReport, "bbbbbbbb", 20 + (i - 1)));
                stat4.WeeklyReports.Add(weekReport);
            }

            // Runs for i = 1..5. Integer division makes the hour shift 10, 11, 11, 12, 12, and the
            // minute shift is 8·i. Random.Next(1, 8) adds 1 to 7, so week 1 scores between 89 and
            // 95.
            for (int i = 1; i < 6; i++)
            {
                var record = new WeeklyReport(stat1, StaticHelpers.GetWeekStartDate(i).AddHours(10 + i / 2).AddMinutes(10 * i - 2 * i));
                record.ConfigResults.Add(new WeeklyConfigResult(record, "aaaaaaaa", 80 + i * 8 + rNormalizer.Next(1, 8)));
                stat1.WeeklyReports.Add(record);
            }
            for (int i = 1; i < 6; i++)
            {
                var record = new WeeklyReport(stat2, StaticHelpers.GetWeekStartDate(i).AddHours(10 + i / 2).AddMinutes(10 * i - 2 * i));
                // Random.Next(2, 6) returns 2 to 5, so each score lies between 122 and 125.
                record.ConfigResults.Add(new WeeklyConfigResult(record, "aaaaaaaa", 120 + rNormalizer.Next(2, 6)));
                stat2.WeeklyReports.Add(record);
            }

            Model = new ReportCategoryModel(dummyReportCategory, new Patient() { ID = "johndoe" });
            // Detailed mode must be set before ProcessPlot, because CreateReportChartModel falls
            // through to the raw line chart only when neither average nor compare mode is on.
            IsDetailedModeActivated = true;
            ProcessPlot();
        }
        /// <summary>
        /// Model stays null until Initialize runs. Until then Title and SubTitle return empty
        /// strings and IsPlotVisible returns false.
        /// </summary>
        public ReportCategoryViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();

            RegisterMe(this);
        }

        #region Properties

        public string Title
        {
            get
            {
                if (Model != null)
                {
                    return Model.ReportCategory.Name;
                }
                return "";
            }
        }

        public string SubTitle
        {
            get
            {
                if (Model == null)
                {
                    return "";
                }
                return Model.Patient.DisplayedName;
            }
        }

        /// <summary>
        /// All commands are assigned only in InitializeCommands.
        /// </summary>
        public RelayCommand BackCommand { get; set; }

        public RelayCommand UpdateSelectedStatisticTypesCommand { get; set; }

        public RelayCommand ChangeToAverageModeCommand { get; set; }
        public RelayCommand ChangeToCompareModeCommand { get; set; }
        public RelayCommand ChangeToDetailedModeCommand { get; set; }

        public RelayCommand UpdateSelectedConfigsCommand { get; set; }

        public RelayCommand<Config> ShowConfigParametersCommand { get; set; }
        public RelayCommand HideConfigParametersCommand { get; set; }
        public RelayCommand<Config> MouseClickConfigCommand { get; set; }

        public RelayCommand ShowHideAnnotationsCommand { get; set; }
        public RelayCommand ResetPlotViewCommand { get; set; }
        
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public ReportCategoryModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged(nameof(Model));
            }
        }

        /// <summary>
        /// The getter creates an empty PlotModel whenever the backing field is null. A binding
        /// therefore never reads null, even in the moment between the two assignments in
        /// ProcessPlot.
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
                RaisePropertyChanged(nameof(PlotModel));
            }
        }

        /// <summary>
        /// InitializeCommands and Initialize always set the three mode flags together, so that
        /// exactly one of them is true. Their setters do not enforce this. CreateReportChartModel
        /// checks average before compare and otherwise draws the raw line chart.
        /// </summary>
        public bool IsAverageModeActivated
        {
            get { return _isAverageModeActivated; }
            set
            {
                _isAverageModeActivated = value;
                RaisePropertyChanged(nameof(IsAverageModeActivated));
            }
        }

        public bool IsCompareModeActivated
        {
            get { return _isCompareModeActivated; }
            set
            {
                _isCompareModeActivated = value;
                RaisePropertyChanged(nameof(IsCompareModeActivated));
            }
        }

        public bool IsDetailedModeActivated
        {
            get { return _isDetailedModeActivated; }
            set
            {
                _isDetailedModeActivated = value;
                RaisePropertyChanged(nameof(IsDetailedModeActivated));
            }
        }

        /// <summary>
        /// Determines if any statistic type has been selected by the user
        /// </summary>
        public bool IsAnyStatisticTypeSelected
        {
            get
            {
                if (Model == null) return false;
                return Model.ReportCategory.StatisticTypes.Any(statisticType => statisticType.IsSelected);
            }
        }

        public ObservableCollection<Note> NotesPopup
        {
            get { return _notesPopup; }
            set
            {
                _notesPopup = value;
                RaisePropertyChanged(nameof(NotesPopup));
            }
        }

        /// <summary>
        /// The getter has a side effect: each false result also writes the reason into
        /// MsgWhyIsChartInvisible. A true result leaves the last message unchanged. When
        /// dialogService is null, the raw text key is stored instead of the localized text.
        /// </summary>
        public bool IsPlotVisible
        {
            get
            {
                if (Model == null)
                {
                    MsgWhyIsChartInvisible = dialogService != null
                        ? dialogService.GetText("thereIsNotEnoughResultsToPresentThisPlotPerformSomeMoreWorkouts")
                        : "thereIsNotEnoughResultsToPresentThisPlotPerformSomeMoreWorkouts";
                    return false;
                }

                // In compare mode, one selected statistic type is not enough. For example, one of
                // four selected gives a count of 1, which is below 2, so the plot is hidden with
                // the "select at least 2" message.
                if (IsCompareModeActivated)
                {
                    if (Model.ReportCategory.StatisticTypes.Count(s => s.IsSelected) < 2)
                    {
                        MsgWhyIsChartInvisible = dialogService != null
                            ? dialogService.GetText("pleaseSelectAtLeast2Collections")
                            : "pleaseSelectAtLeast2Collections";
                        return false;
                    }
                }
                // The column modes plot Trend, but detailed mode plots Score. So a lack of trends
                // among the selected reports hides the plot only when detailed mode is off.
                if (!Model.ReportCategory.StatisticTypes.Where(statisticType => statisticType.IsSelected).SelectMany(x => x.WeeklyReports).Any(w => w.Trend != null))
                {
                    if (!IsDetailedModeActivated)
                    {
                        MsgWhyIsChartInvisible = dialogService != null
                            ? dialogService.GetText("thereIsNotEnoughResultsToPresentThisPlotPerformSomeMoreWorkouts")
                            : "thereIsNotEnoughResultsToPresentThisPlotPerformSomeMoreWorkouts";

                        return false;
                    }
                }

                return true;
            }
        }
        public bool IsLoadingPlot
        {
            get { return _isLoadingPlot; }
            set
            {
                _isLoadingPlot = value;
                RaisePropertyChanged(nameof(IsLoadingPlot));
            }
        }

        public bool IsConfigParametersGridVisible
        {
            get { return _isConfigParametersGridVisible; }
            set
            {
                _isConfigParametersGridVisible = value;
                RaisePropertyChanged(nameof(IsConfigParametersGridVisible));
            }
        }

        /// <summary>
        /// Without a dialog service this returns fixed English text. Otherwise it asks
        /// ReportCategory for the text of this category type and uses the generic localized
        /// accuracy text only when that answer is null or empty.
        /// </summary>
        public string MeasuredValueInfo
        {
            get
            {
                if (dialogService == null)
                    return "Measured value info";
                if (Model == null)
                    return "";
                string statCategoryInfo = ReportCategory.GetMeasureValueInfo(Model.ReportCategory.Type, dialogService);
                if (!string.IsNullOrEmpty(statCategoryInfo))
                    return statCategoryInfo;
                return dialogService.GetText("averageAccuracyInFollowingTasks");
            }
        }
        #endregion
        #region IViewModel
        /// <summary>
        /// param must be a non-null ReportCategoryModel. Any other type makes the cast throw, and
        /// null leaves Model null, so the loop below then throws.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            Model = (ReportCategoryModel) param;

            // A config with one or no data points is deselected only when another config of the
            // same statistic type has more than one point. For example, configs with 5, 1 and 0
            // points leave only the first selected, while configs with 1 and 1 point both keep
            // their selection.
            foreach (var statisticType in Model.ReportCategory.StatisticTypes)
            {
                var numOfDataPointsHigherThanOne = Model.ReportCategory.AllConfigs.Where(con => con.StatisticType == statisticType)
                    .Any(con => con.NumberOfDataPoints > 1);
                if (numOfDataPointsHigherThanOne)
                {
                    foreach (var con in Model.ReportCategory.AllConfigs.Where(con => con.StatisticType == statisticType && con.NumberOfDataPoints <= 1))
                    {
                        con.IsSelected = false;
                    }
                }
            }
            // Every Initialize resets the view to detailed mode, whatever mode was active before.
            IsAverageModeActivated = false;
            IsCompareModeActivated = false;
            IsDetailedModeActivated = true;
            // These getters are computed from Model, and the Model setter raises only Model, so
            // each dependent property is raised here by hand.
            RaisePropertyChanged(nameof(IsAnyStatisticTypeSelected));
            // Called without an argument, so the first plot uses ProcessPlot's default and draws
            // value labels.
            ProcessPlot();
            RaisePropertyChanged(nameof(IsPlotVisible));
            RaisePropertyChanged(nameof(MeasuredValueInfo));
        }
        #endregion

        #region private methods

        /// <summary>
        /// Each selection or mode command rebuilds the plot with the current _showPlotAnnotations
        /// value and then raises IsPlotVisible. The view reads that property again, which also
        /// refreshes MsgWhyIsChartInvisible.
        /// </summary>
        private void InitializeCommands()
        {
            // Navigates back, passing this page's Key to the navigation service.
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });

            UpdateSelectedStatisticTypesCommand = new RelayCommand(() =>
            {
                ProcessPlot(_showPlotAnnotations);
                RaisePropertyChanged(nameof(IsPlotVisible));
                // A change in statistic type selection can also change whether any type is
                // selected, so this property is raised as well.
                RaisePropertyChanged(nameof(IsAnyStatisticTypeSelected));
            });

            // All three flags are set before ProcessPlot, because CreateReportChartModel reads
            // them to choose the chart type.
            ChangeToAverageModeCommand = new RelayCommand(() =>
            {
                IsAverageModeActivated = true;
                IsCompareModeActivated = false;
                IsDetailedModeActivated = false;
                ProcessPlot(_showPlotAnnotations);
                RaisePropertyChanged(nameof(IsPlotVisible));
            });

            ChangeToCompareModeCommand = new RelayCommand(() =>
            {
                IsAverageModeActivated = false;
                IsCompareModeActivated = true;
                IsDetailedModeActivated = false;
                ProcessPlot(_showPlotAnnotations);
                RaisePropertyChanged(nameof(IsPlotVisible));
            });

            ChangeToDetailedModeCommand = new RelayCommand(() =>
            {
                IsAverageModeActivated = false;
                IsCompareModeActivated = false;
                IsDetailedModeActivated = true;
                ProcessPlot(_showPlotAnnotations);
                RaisePropertyChanged(nameof(IsPlotVisible));
            });

            UpdateSelectedConfigsCommand = new RelayCommand(() =>
            {
                ProcessPlot(_showPlotAnnotations);
                RaisePropertyChanged(nameof(IsPlotVisible));
            });

            // ProcessPlot builds a brand-new PlotModel with new axes, so any zoom or pan on the
            // old model is dropped.
            ResetPlotViewCommand = new RelayCommand(() =>
            {
                ProcessPlot(_showPlotAnnotations);
                RaisePropertyChanged(nameof(IsPlotVisible));
            });

            ShowConfigParametersCommand = new RelayCommand<Config>((Config config) =>
            {
            });

            HideConfigParametersCommand = new RelayCommand(() =>
            {
                IsConfigParametersGridVisible = false;
            });

            // Builds a ReportConfigModel for the clicked config, waits for navigation to the
            // config report view to finish, and only then broadcasts requests to bring that config
            // and its statistic type into view.
            MouseClickConfigCommand = new RelayCommand<Config>(async (Config config) =>
            {
                var reportConfigModel = new ReportConfigModel(Model.ReportCategory, Model.Patient, config);
                await navigationService.AwaitableNavigate("Views/ReportConfigView.xaml", reportConfigModel, this.Key);

                //even informing therapist list page which stat type should display
                Messenger.Default.Send(new BringConfigIntoViewRequest(config.Id, config.StatisticTypeId));
                Messenger.Default.Send(new BringStatsiticTypeIntoViewRequest(config.StatisticTypeId));
            });

            // IsPlotVisible is not raised here, because visibility does not depend on whether
            // labels are shown.
            ShowHideAnnotationsCommand = new RelayCommand(() =>
            {
                _showPlotAnnotations = !_showPlotAnnotations;
                ProcessPlot(_showPlotAnnotations);
            });
        }

        /// <summary>
        /// Series are matched by title, using the "{StatisticTypeId}/{Id}" format that
        /// CreateLineSeries gives them. The matching series is made bold and every other series
        /// regular, so passing null turns every series regular. InvalidatePlot(false) redraws the
        /// plot without updating its data.
        /// </summary>
        private void MarkCorrespondingSeriesAsBold(Config config, PlotModel plotModel)
        {
            foreach (LineSeries lSeries in plotModel.Series)
            {
                if (lSeries != null && config != null && lSeries.Title == $"{config.StatisticTypeId}/{config.Id}")
                {
                    ReportMainChartModel.MakeLineSeriesBold(lSeries);
                }
                else
                {
                    ReportMainChartModel.MakeLineSeriesRegular(lSeries);
                }

                plotModel.InvalidatePlot(false);
            }
        }

        /// <summary>
        /// The bolding is applied to the current PlotModel. A config is broadcast to other pages
        /// only when it is not null, so clearing the selection sends no message.
        /// </summary>
        public Config SelectedConfig
        {
            get { return _selectedConfig; }
            set
            {
                _selectedConfig = value;

                MarkCorrespondingSeriesAsBold(value, PlotModel);

                RaisePropertyChanged(nameof(SelectedConfig));

                if (value != null)
                {
                    Messenger.Default.Send(new BringConfigIntoViewRequest(value.Id, value.StatisticTypeId));
                }
            }
        }

        /// <summary>
        /// PlotModel is first set to null and then to the new model, so PropertyChanged fires
        /// twice. A read between the two gets an empty, lazily created model. IsLoadingPlot is
        /// raised true and then false around the build, all on the calling thread.
        /// </summary>
        private void ProcessPlot(bool showAnnotations = true)
        {
            IsLoadingPlot = true;
            PlotModel = null;
            PlotModel = CreateReportChartModel(showAnnotations);
            IsLoadingPlot = false;
        }

        private PlotModel CreateReportChartModel(bool showAnnotations = true)
        {
            var plotModel = new PlotModel();
            if (IsAverageModeActivated)
            {
                plotModel = CreateAverageModePlotModel();
            }
            else if (IsCompareModeActivated)
            {
                plotModel = CreateCompareModePlotModel();
            }
            else
            {
                plotModel = CreateRawDataPlotModel(showAnnotations);
            }

            return plotModel;
        }

        private PlotModel CreateAverageModePlotModel()
        {
            var plotModel = DrawColumnDataAverageMode();
            DrawColumnDataNoteAnnotations(plotModel);
            return plotModel;
        }

        private PlotModel CreateCompareModePlotModel()
        {
            var plotModel = DrawColumnDataCompareMode();
            DrawColumnDataNoteAnnotations(plotModel);
            return plotModel;
        }

        /// <summary>
        /// Draws one line series per selected config inside the selected statistic types. Within
        /// each week, each series is moved sideways by its own offset so that points from different
        /// configs do not overlap. For example, with 4 visible configs the step is 0.2 / 4 = 0.05
        /// days, giving offsets 0, 0.05, 0.10 and 0.15.
        /// </summary>
        private PlotModel CreateRawDataPlotModel(bool showAnnotations)
        {
            var reportChartModel = new ReportCategoryChartModel();
            int numOfVisibleConfigs = Model.ReportCategory.ConfigsInSelectedStatisticTypes.Count(c => c.IsSelected);

            // space between data points is 0.2 and should not be bigger
            double width = 0.2;
            double numberOfDaysToSpreadResultsOn = width / numOfVisibleConfigs;

            double offset = 0.0;

            // With no visible config, the date axis is given the active time frame, so the empty
            // chart still spans that period.
            if (numOfVisibleConfigs == 0)
            {
                reportChartModel.SetDateTimeAxisBounds(Model.ReportCategory.ActiveTimeFrameStart,
                    Model.ReportCategory.ActiveTimeFrameEnd);
            }

            SetPlotUnit(reportChartModel);

            foreach (var config in Model.ReportCategory.ConfigsInSelectedStatisticTypes.Where(e => e.IsSelected))
            {
                var lineSeries = CreateLineSeries(config);

                // Takes only the weekly reports of this config's own statistic type, only while
                // that type is selected, and only those reports that hold a result for this
                // config's Id.
                var foundSelectedConfigsReport =
                    Model.ReportCategory.StatisticTypes.Where(e => e.IsSelected && e.Id == config.StatisticTypeId)
                        .SelectMany(x => x.WeeklyReports).Where(e => e.ConfigResults.Any(c => c.ConfigId == config.Id));

                foreach (var foundSelectedConfigReport in foundSelectedConfigsReport)
                {
                    var selectedConfResult =
                        foundSelectedConfigReport.ConfigResults.FirstOrDefault(e => e.ConfigId == config.Id);

                    // Results without ScoreComponents are skipped, although the value plotted is
                    // Score.
                    if (selectedConfResult?.ScoreComponents != null)
                    {
                        // width (0.2) is passed as numberOfDaysToSpreadResultsOn. The point
                        // therefore lands at StartDate + (7 - 0.2) / 2 + offset, which for the
                        // four configs above is 3.40, 3.45, 3.50 and 3.55 days into the week.
                        AddDataPointToSeries(selectedConfResult, config, width,
                            offset, showAnnotations, lineSeries, reportChartModel);
                    }
                }

                // The offset advances once per config, even for a config that added no points, so
                // a config's position depends only on its order in the sequence.
                offset += numberOfDaysToSpreadResultsOn;
                reportChartModel.AddLineSeries(lineSeries);
            }
            
            var plotModel = reportChartModel.PlotModel;
            // Note icons are added after the series, and the bolding is applied again so that
            // SelectedConfig stays highlighted in every rebuilt plot.
            DrawNoteAnnotations(plotModel);
            MarkCorrespondingSeriesAsBold(SelectedConfig, plotModel);
            return plotModel;
        }
        /// <summary>
        /// The axis unit is set only when every selected config has the same statistic type unit.
        /// For example, "%" and "%" give "%", while "%" and "s" leave the unit unset, as does
        /// having no selected config at all.
        /// </summary>
        private void SetPlotUnit(ReportCategoryChartModel reportChartModel)
        {
            List<string> units =
                Model.ReportCategory.ConfigsInSelectedStatisticTypes.Where(e => e.IsSelected)
                    .Select(config => config.StatisticType.Unit).ToList();

            if (units.Count > 0 && units.All(item => item == units[0]))
            {
                reportChartModel.ReportLinearAxis.Unit = units[0];
            }
        }
        /// <summary>
        /// The title built here is the key that MarkCorrespondingSeriesAsBold matches on. The same
        /// color is passed for both color arguments. The click handler expects the series Tag to
        /// hold the Config.
        /// </summary>
        private LineSeries CreateLineSeries(Config config)
        {
            var lineSeries =
                ReportMainChartModel.CreateReportLineSeries(
                    config.StatisticTypeId + "/" + config.Id,
                    config.Color,
                    config.Color,
                    config.LineStyleOxy,
                    config);

            AddSelectionOfConfigEventToLineSeries(lineSeries);
            return lineSeries;
        }

        private void AddSelectionOfConfigEventToLineSeries(LineSeries lineSeries)
        {
            // A click selects the series' config. If Tag is not a Config, SelectedConfig becomes
            // null and all bolding is cleared.
            lineSeries.MouseDown += (s, e) =>
            {
                if (s is LineSeries lSeries)
                {
                    var config = lSeries.Tag as Config;
                    SelectedConfig = config;
                }
            };

            // Selects the tracker template registered in the view under the key "Default".
            lineSeries.TrackerKey = "Default";
        }

        private void AddDataPointToSeries(WeeklyConfigResult selectedConfResult,
            Config config, double numberOfDaysToSpreadResultsOn,
            double offset, bool showAnnotations, LineSeries lineSeries, ReportCategoryChartModel reportChartModel)
        {
            var resultValue = GetResultValue(selectedConfResult);

            var dataPoint =
                ReportMainChartModel.CreateWeeklyDataPoint(
                    selectedConfResult.Parent.StartDate.AddDays((7.0 - numberOfDaysToSpreadResultsOn) / 2 + offset),
                    resultValue);

            if (showAnnotations)
            {
                var annotationText = CreateAnnotationText(resultValue, config);
                reportChartModel.AddTextAnnotation(dataPoint, annotationText);
            }

            lineSeries.Points.Add(dataPoint);
        }

        /// <summary>
        /// Detailed mode always plots the raw Score. Trend is used only by the column modes.
        /// </summary>
        private double GetResultValue(WeeklyConfigResult selectedConfResult)
        {
            return selectedConfResult.Score;
        }

        private string CreateAnnotationText(double value, Config config)
        {
            // The text is formatted by StatisticTypeResults from the unit of the config's
            // statistic type, the category type and the statistic type id.
            return StatisticTypeResults.ConvertAndFormatValueWithUnit(value, config.StatisticType.Unit, Model.ReportCategory.Type,
                    config.StatisticTypeId);
        }

        /// <summary>
        /// Walks the active time frame in 7-day steps, from its start up to (but not including) its
        /// end. A week gets one icon when any note has an assigned day in [week start, week start +
        /// 7). The icon sits at mid-week (+3.5 days) near the bottom (0.02). The click handler
        /// casts the annotation's Tag to DateTime, so the week start passed here must end up in
        /// Tag.
        /// </summary>
        private void DrawNoteAnnotations(PlotModel plotModel)
        {
            DateTime currentWeek = Model.ReportCategory.ActiveTimeFrameStart;
            DateTime timeFrameEnd = Model.ReportCategory.ActiveTimeFrameEnd;
            while (currentWeek < timeFrameEnd)
            {
                if (Model.ReportCategory.Notes.Where(e =>
                    e.DaysAssignedTo.Any(d => d >= currentWeek && d < currentWeek.AddDays(7))).Any())
                {
                    var notesImageAnnotation = ReportMainChartModel.CreateBasicImageNotesAnnotation(currentWeek.AddDays(3.5), 0.02, currentWeek);
                    notesImageAnnotation.MouseDown += ImageAnnotationOnMouseDown;
                    plotModel.Annotations.Add(notesImageAnnotation);
                }
                currentWeek = currentWeek.AddDays(7);
            }
        }

        /// <summary>
        /// Uses the same weekly walk as DrawNoteAnnotations, but here the x position is the week
        /// index i, because the bar charts use a category axis where column i is week i.
        /// </summary>
        private void DrawColumnDataNoteAnnotations(PlotModel plotModel1)
        {
            DateTime currentWeek = Model.ReportCategory.ActiveTimeFrameStart;
            DateTime timeFrameEnd = Model.ReportCategory.ActiveTimeFrameEnd;

            var selectedStatisticTypeResults = Model.ReportCategory.StatisticTypes.Where(e => e.IsSelected);
            var i = 0;
            
            while (currentWeek < timeFrameEnd)
            {
                // Reports are matched by exact equality between their StartDate and the week
                // start.
                var weekReports =
                    selectedStatisticTypeResults.SelectMany(e => e.WeeklyReports)
                        .Where(e => e.StartDate == currentWeek);
                
                if (Model.ReportCategory.Notes.Where(e =>
                    e.DaysAssignedTo.Any(d => d >= currentWeek && d < currentWeek.AddDays(7))).Any())
                {
                    // An Average over nullable values returns null when there are no reports or no
                    // trends. The "< 0" test is then false and the icon goes above the axis. A
                    // negative average puts it 0.05 below instead.
                    var average = weekReports.Average(e => e.Trend);
                    double offsetValue = 0.05;
                    if(average < 0)
                        offsetValue = -0.05;
                    var notesImageAnnotation = ReportMainBarChartModel.CreateImageNotesAnnotation(i, offsetValue, currentWeek);
                    notesImageAnnotation.MouseDown += ImageAnnotationOnMouseDown;
                    plotModel1.Annotations.Add(notesImageAnnotation);
                }
                currentWeek = currentWeek.AddDays(7);
                i++;
            }
        }

        /// <summary>
        /// Builds one column series per selected statistic type, with exactly one item per week of
        /// the active time frame, so item index i always means week i.
        /// </summary>
        private PlotModel DrawColumnDataCompareMode()
        {
            var reportChartModel = new ReportMainBarChartModel();
            var plotModel = reportChartModel.PlotModel;
            var statisticTypes = Model.ReportCategory.StatisticTypes.Where(x => x.IsSelected).ToList();
            var currentWeek = Model.ReportCategory.ActiveTimeFrameStart;
            //iterate from start to end
            //if data, add value
            //increment with 7 days
            int activeTimeFrameWeeks = Model.ReportCategory.ActiveTimeFrameWeeks;

            double maxValue = 0;
            double minValue = 0;
            // With at least one selected type, this tracks the last week index that has data. With
            // none, the full time frame is labelled. The label loop below adds maxWeekWithData + 1
            // labels, so data in weeks 0 to 4 gives five labels.
            int maxWeekWithData = statisticTypes.Count > 0 ? 0 : activeTimeFrameWeeks;
            Dictionary<ColumnSeries,List<TextAnnotation>> textAnnotations = new Dictionary<ColumnSeries, List<TextAnnotation>>();
            foreach (var stat in statisticTypes)
            {
                var columnSeries = ReportMainBarChartModel.CreateColumnSeries(stat.Color, "CompareMode");
                var textAnnotationList = new List<TextAnnotation>();

                for (int i = 0; i < activeTimeFrameWeeks; i++)
                {
                    var weekStartDate = currentWeek.AddDays(i * 7);
                    var weeklyReport = stat.WeeklyReports.FirstOrDefault(e => e.StartDate == weekStartDate);
                    // A missing report or trend still adds a zero column, so that later columns
                    // stay aligned with their weeks.
                    if ((weeklyReport == null) || (weeklyReport.Trend == null))
                    {
                        columnSeries.Items.Add(new ColumnItem(0));
                        continue;
                    }
                    if (i > maxWeekWithData)
                        maxWeekWithData = i;
                    var value = (double) weeklyReport.Trend;
                    columnSeries.Items.Add(new ColumnItem(value));
                    maxValue = Math.Max(maxValue, value);
                    minValue = Math.Min(minValue, value);
                    // The format gives "+12.3 %" for positive values and "-4.0 %" for negative
                    // ones. Values that are zero or round to zero use the empty third section and
                    // show no text.
                    var textValue = string.Format("{0:+0.0 '%';-0.0 '%';''}", value);
                    var textAnnotation = ReportMainBarChartModel.CreateTextAnnotation(new DataPoint(i, value), textValue);
                    plotModel.Annotations.Add(textAnnotation);
                    textAnnotationList.Add(textAnnotation);
                }
                textAnnotations.Add(columnSeries, textAnnotationList);
                plotModel.Series.Add(columnSeries);
            }

            //add data labels, start from 0, populate with dates.
            for (int i = 0; i < maxWeekWithData + 1; i++)
            {
                var dataPointStart = currentWeek.AddDays(i * 7);
                var value = StaticHelpers.DateToShortDayMonthFormat(dataPointStart, dialogService);
                var value2 = StaticHelpers.DateToShortDayMonthFormat(dataPointStart.AddDays(7), dialogService);
                var entireValue = $"{value} / {value2}";
                reportChartModel.CategoryAxis.ActualLabels.Add(entireValue);
            }

            // Picks the extreme value with the larger magnitude and keeps its sign. For example, a
            // maximum of 12 and a minimum of -20 give -20, and a tie picks the minimum.
            double largestValue = Math.Abs(maxValue) > Math.Abs(minValue) ? maxValue : minValue;
            int columnSeriesCount = plotModel.Series.Count;
            double offsetCenter = (columnSeriesCount - 1) / (double)2;

            for (int i = 0; i < columnSeriesCount; i++)
            {
                if (plotModel.Series[i] is ColumnSeries columnSeries)
                {
                    // Each series' labels are moved sideways toward that series' own column. For
                    // example, 3 series give offsetCenter 1 and offsets of -w/5, 0 and +w/5, where
                    // w is ColumnWidth. Each label is also moved away from zero by 2.5% of
                    // |largestValue|: with -20 that is 0.5, so 12 moves to 12.5 and -3 to -3.5. At
                    // 0, Math.Sign is 0 and the label does not move.
                    double offset = (i - offsetCenter) * columnSeries.ColumnWidth / (columnSeriesCount + 2);
                    foreach (var textAnnotation in textAnnotations[columnSeries])
                    {
                        var textPosition = textAnnotation.TextPosition;
                        textAnnotation.TextPosition = new DataPoint(textPosition.X + offset, textPosition.Y + 0.025 * Math.Abs(largestValue) * Math.Sign(textPosition.Y));
                    }
                }
            }

            // relative value
            var annotation = ReportMainBarChartModel.CreateArrowAnnotation(largestValue, dialogService.GetText("relativeValue"));
            // Adds the arrow, sized by largestValue and carrying the localized "relative value"
            // caption. dialogService is used directly here, so this path needs it to be set.
            plotModel.Annotations.Add(annotation);
            return plotModel;
        }
        /// <summary>
        /// Builds a single column series on the "invisibleY" axis. Each week's column is the mean
        /// Trend of all selected statistic types for that week. For example, trends of 10 and -4 in
        /// one week give 3.0, labelled "+3.0 %". Weeks without any trend get a zero column.
        /// </summary>
        private PlotModel DrawColumnDataAverageMode()
        {
            var reportChartModel = new ReportMainBarChartModel();
            var plotModel = reportChartModel.PlotModel;
            var columnSeries = ReportMainBarChartModel.CreateColumnSeries(ColorProvider.GetColorString(0, 0, 255), "CompareMode");
            columnSeries.YAxisKey = "invisibleY";
            var statisticTypes = Model.ReportCategory.StatisticTypes.Where(x => x.IsSelected).ToList();

            // Only reports that have a Trend enter the groups, and they are grouped by exact
            // StartDate. So every group that is found has at least one value, and .Value below
            // always has something to return.
            var lMyWeeklyReports = statisticTypes.SelectMany(e => e.WeeklyReports).Where(w => w.Trend.HasValue).GroupBy(e => e.StartDate);
            var currentWeek = Model.ReportCategory.ActiveTimeFrameStart;
            //iterate from start to end
            //if data, add value
            //increment with 7 days
            int activeTimeFrameWeeks = Model.ReportCategory.ActiveTimeFrameWeeks;
            double maxValue = 0;
            double minValue = 0;
            int maxWeekWithData = statisticTypes.Count > 0 ? 0 : activeTimeFrameWeeks;
            for (int i = 0; i < activeTimeFrameWeeks; i++)
            {
                var weekStartDate = currentWeek.AddDays(i * 7);
                var weeklyReports = lMyWeeklyReports.FirstOrDefault(e => e.Key == weekStartDate);
                if (weeklyReports == null)
                {
                    columnSeries.Items.Add(new ColumnItem(0));
                    continue;
                }

                if (i > maxWeekWithData)
                    maxWeekWithData = i;

                double averageScore = weeklyReports.Average(e => e.Trend).Value;
                columnSeries.Items.Add(new ColumnItem(averageScore));
                maxValue = Math.Max(maxValue, averageScore);
                minValue = Math.Min(minValue, averageScore);
                var textValue = string.Format("{0:+0.0 '%';-0.0 '%';''}", averageScore);
                var textAnnotation = ReportMainBarChartModel.CreateTextAnnotation(new DataPoint(i, averageScore), textValue);
                plotModel.Annotations.Add(textAnnotation);
            }

            plotModel.Series.Add(columnSeries);

            //add data labels, start from 0, populate with dates.
            for (int i = 0; i < maxWeekWithData + 1; i++)
            {
                var dataPointStart = currentWeek.AddDays(i * 7);
                var value = StaticHelpers.DateToShortDayMonthFormat(dataPointStart, dialogService);
                var value2 = StaticHelpers.DateToShortDayMonthFormat(dataPointStart.AddDays(7), dialogService);
                var entireValue = $"{value} / {value2}";
                reportChartModel.CategoryAxis.ActualLabels.Add(entireValue);
            }

            //move annotations
            double largestValue = Math.Abs(maxValue) > Math.Abs(minValue) ? maxValue : minValue;

            // At this point the plot holds only the value labels, because the arrow is added after
            // this loop. So only the labels get the 2.5% shift away from zero.
            foreach (var annotation in plotModel.Annotations)
            {
                if (annotation is TextAnnotation textAnnotation)
                {
                    var textPosition = textAnnotation.TextPosition;
                    textAnnotation.TextPosition = new DataPoint(textPosition.X, textPosition.Y + 0.025 * Math.Abs(largestValue) * Math.Sign(textPosition.Y));
                }
            }

            //draw relative value arrow
            var relativeArrow = ReportMainBarChartModel.CreateArrowAnnotation(largestValue, dialogService.GetText("relativeValue"));
            plotModel.Annotations.Add(relativeArrow);

            return plotModel;
        }

        /// <summary>
        /// Reads the week start from the icon's Tag and collects every note with a day in that
        /// week. It joins their texts with a dashed separator line, so three notes become "A",
        /// separator, "B", separator, "C". Setting Handled stops OxyPlot from passing the same
        /// click on to other plot elements or the controller.
        /// </summary>
        private void ImageAnnotationOnMouseDown(object sender, OxyMouseDownEventArgs oxyMouseEventArgs)
        {
            var imageAnnotation = sender as ImageAnnotation;
            var forCurrentWeek = (DateTime) imageAnnotation.Tag;
            var notesToShow = Model.ReportCategory.Notes.Where(e =>
                e.DaysAssignedTo.Any(d => d >= forCurrentWeek && d < forCurrentWeek.AddDays(7))).ToList();

            string message = "";
            for (int i = 0; i < notesToShow.Count; i++)
            {
                message += notesToShow[i].Text;
                if (i != notesToShow.Count - 1)
                {
                    message += "\n" + "---------------------" + "\n";
                }
            }
            dialogService.ShowMessage(message, "notes", false);
            oxyMouseEventArgs.Handled = true;
        }



        /// <summary>
        /// The explicit interface members only forward to the base class implementations.
        /// </summary>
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
            get { return base.Key; }
        }
        #endregion

        #region private fields
        private TherapeuticTaskFactory _configParametersPresenter;
        private bool _isLoadingPlot;
        private PlotModel _plotModel;
        private readonly INavigationService navigationService;
        private readonly IDialogService dialogService;
        private readonly ITherapistService therapistService;
        private bool _isBusy;
        private ReportCategoryModel _model;
        private bool _isAverageModeActivated;
        private bool _isCompareModeActivated;
        private bool _isDetailedModeActivated;
        /// <summary>
        /// Starts as false. Each command except Initialize passes this value to ProcessPlot, and
        /// ShowHideAnnotationsCommand flips it.
        /// </summary>
        private bool _showPlotAnnotations;
        private ObservableCollection<Note> _notesPopup;
        private bool _isConfigParametersGridVisible;
        private Config _selectedConfig;
        #endregion
        /// <summary>
        /// Written only as a side effect of the IsPlotVisible getter, which the view reads after
        /// each rebuild.
        /// </summary>
        private string _msgWhyIsChartInvisible = "";

        public string MsgWhyIsChartInvisible
        {
            get { return _msgWhyIsChartInvisible; }
            set
            {
                _msgWhyIsChartInvisible = value;
                RaisePropertyChanged(nameof(MsgWhyIsChartInvisible));
            }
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
                RaisePropertyChanged(nameof(ConfigParametersPresenter));
            }
        }
    }
}
