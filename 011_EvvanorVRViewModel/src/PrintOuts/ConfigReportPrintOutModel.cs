using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.PrintOuts.Helpers;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// The config report view model class
    /// </summary>
    public class ConfigReportPrintOutModel : PatientDataReportedPrintOutModel
    {
        #region Private Members
        private PlotModel _plotModel;
        private Dictionary<LineSeries, StatisticTypeResults> _statisticTypesForSeries;
        private TherapeuticTaskFactory _therapeuticTaskFactory;
        private string _executionDate;
        private string _device;
        private string _therapeuticTaskName;
        private List<StatisticTypeResults> _statisticTypes;
        #endregion

        #region Construcors
        /// <summary>
        /// Creates the report print out for export configurations
        /// </summary>
        /// <param name="plotModel">Includes more than one serie with the statistic value and the time</param>
        /// <param name="statisticTypesForSeries">Statistic types of each series</param>
        /// <param name="ttf">The therapeutic task factory with the common resources</param>
        /// <param name="therapist">The therapist</param>
        /// <param name="patient">The selected patient</param>
        /// <param name="dtFrom">The start date time</param>
        /// <param name="dtTo">The end date time</param>
        /// <param name="device">The device name</param>
        /// <param name="taskName">The name of the task</param>
        public ConfigReportPrintOutModel(PlotModel plotModel, Dictionary<LineSeries, StatisticTypeResults> statisticTypesForSeries, TherapeuticTaskFactory ttf, Therapist therapist, Patient patient, DateTime dtFrom, DateTime dtTo, string device, string taskName)
        {
            this._therapistToPrint = therapist;
            this._patientToPrint = patient;
            this._plotModel = plotModel;
            this._statisticTypesForSeries = statisticTypesForSeries;
            this._therapeuticTaskFactory = ttf;
            this._executionDate = string.Format("{0} - {1}", StaticHelpers.DateToShortFormat(new DateTime?(dtFrom)), StaticHelpers.DateToShortFormat(new DateTime?(dtTo)));
            this._device = device;
            this._therapeuticTaskName = taskName;
            this._statisticTypesForSeries.Values.ToList<StatisticTypeResults>().ForEach(x => x.IsSelected = false);
            this._statisticTypes = this._statisticTypesForSeries.Values.ToList<StatisticTypeResults>();
        }
        #endregion

        #region Inherited Members

        /// <summary>
        /// Gets the plot model of the configuration report
        /// </summary>
        public PlotModel PlotModel
        {
            get
            {
                return this._plotModel;
            }
        }

        /// <summary>
        /// Gets a boolean indicating if this model support an excel sheet
        /// </summary>
        public override bool IsDataExportable
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Gets the dictionary containing the mapping between chart series and the statistic types that is plotted
        /// </summary>
        public Dictionary<LineSeries, StatisticTypeResults> StatisticTypesForSeries
        {
            get
            {
                return this._statisticTypesForSeries;
            }
        }

        public List<StatisticTypeResults> StatisticTypes
        {
            get
            {
                return this._statisticTypes;
            }
        }

        /// <summary>
        /// Returns or sets the therapeutic task factory which is need to be updated
        /// after removing the array of statistic types
        /// </summary>
        public TherapeuticTaskFactory TherapeuticTaskFactory
        {
            get
            {
                return this._therapeuticTaskFactory;
            }
            set
            {
                this._therapeuticTaskFactory = value;
            }
        }
        /// <summary>
        /// Returns the execution date for the shared statistic
        /// </summary>
        public string ExecutionDate
        {
            get
            {
                return this._executionDate;
            }
        }

        /// <summary>
        /// Returns the device name
        /// </summary>
        public string Device
        {
            get
            {
                return this._device;
            }
        }

        /// <summary>
        /// Returns the name of the therapeutic task which is analysing
        /// </summary>
        public string TherapeuticTaskName
        {
            get
            {
                return this._therapeuticTaskName;
            }
        }

        public override IExcelSheet ExportData()
        {
            TaskDetails taskDetails = new TaskDetails();
            taskDetails.DeviceName = this.Device;
            taskDetails.TaskDate = this.ExecutionDate;
            taskDetails.TaskName = this.TherapeuticTaskName;
            taskDetails.TTFImage = this.TherapeuticTaskFactory.Image;
            IDialogService service = InstanceFactory.GetInstance<IDialogService>(null);
            return new ConfigReportPrintOutModel.ExcelSheetProvider(this.StatisticTypesForSeries, this.PlotModel, service, this, taskDetails);
        }

        #endregion

        #region Private Classes

        private class ExcelSheetProvider : TaskReportExcelSheet
        {
            private List<LineSeries> _series;
            private Dictionary<LineSeries, StatisticTypeResults> _statisticTypesForSeries;

            public ExcelSheetProvider(Dictionary<LineSeries, StatisticTypeResults> statisticTypesForSeries, PlotModel plotModel, IDialogService dialogService, PatientDataReportedPrintOutModel model, TaskDetails taskDetails)
              : base(dialogService, model, taskDetails)
            {
                this._series = plotModel.Series.Cast<LineSeries>().ToList<LineSeries>();
                this._statisticTypesForSeries = statisticTypesForSeries;
            }

            public override AnyTypeData CreateData()
            {
                AnyTypeData anyTypeData = new AnyTypeData();
                anyTypeData.AddDataColumns<string>(this.CreateSeriesInfo());
                anyTypeData.InsertDataByRow<string>(0, 0, this.CreateLogoHeaders());
                return anyTypeData;
            }

            private List<List<string>> CreateSeriesInfo()
            {
                List<List<string>> columnGroups = new List<List<string>>();
                foreach (LineSeries series in this._series)
                    columnGroups.AddRange(this.CreateColumnGroup(series));
                return columnGroups;
            }

            private List<List<string>> CreateColumnGroup(LineSeries series)
            {
                List<List<string>> columnGroup = new List<List<string>>();
                columnGroup.Add(this.GetTimeColumn(series));
                columnGroup.Add(this.GetValueColumn(series));
                StatisticTypeResults statisticType = this._statisticTypesForSeries[series];
                string name = StatisticHelpers.GetName(statisticType.ParentType, statisticType.Id);
                this.InsertGroupHeader(columnGroup, name);
                return columnGroup;
            }

            private List<string> GetTimeColumn(LineSeries series)
            {
                return base.GetTimeColumn(series.Points.Select<DataPoint, DateTime>(p => DateTimeAxis.ToDateTime(p.X)).ToList<DateTime>());
            }

            private List<string> GetValueColumn(LineSeries series)
            {
                StatisticTypeResults statisticType = this._statisticTypesForSeries[series];
                return this.GetValueColumn(series.Points.Select<DataPoint, double>(p => p.Y).ToList<double>(), this._statisticTypesForSeries[series].Unit, statisticType.ParentType, statisticType.Id);
            }

            private List<string> CreateLogoHeaders()
            {
                List<string> logoPaths = new List<string>();
                foreach (LineSeries series in this._series)
                {
                    StatisticTypeResults statisticTypeResults = this._statisticTypesForSeries[series];
                    logoPaths.Add(statisticTypeResults.LogoPath);
                }
                return this.FormatLogoHeaders(logoPaths, 2);
            }
        }
        #endregion
    }
}
