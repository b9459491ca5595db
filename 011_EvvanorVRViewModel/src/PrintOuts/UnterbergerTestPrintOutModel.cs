/*
 * Builds the printable and exportable report for an Unterberger test result. The static builder
 * picks the deviation statistics that carry resources, serializes each one to XML, and passes them
 * with the full statistic list to the constructor. The constructor reads the step count, the
 * additional-test flag and the average angular deviation from the statistics. It takes the
 * resources with Type "11" and "12" as X and Y, and builds a PlotModel from them through drawPath.
 * ExportData gives the same lists to a nested sheet provider. The provider turns each resource,
 * and each statistic not excluded by type, into a time column and a value column under a group
 * header.
 */
using ClosedXML.Excel;
using Evvanor.Common;
using Evvanor.Common.Infrastructure;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.PrintOuts.Helpers;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel
{
    public class UnterbergerTestPrintOutModel : TaskDataReportedPrintOutModel
    {

        #region Private members

        /// <summary>
        /// Plot built once in the constructor; it stays null when the constructor returns early on
        /// an empty statistic list.
        /// </summary>
        private PlotModel _deviation;
        private IDialogService _dialogService;

        /// <summary>
        /// Resources whose Type attribute is "11" (X) or "12" (Y); null when none matches, and a
        /// later duplicate replaces an earlier one.
        /// </summary>
        private XElement _devX;
        private XElement _devY;

        private int _stepsCount;
        /// <summary>
        /// Yes/no text from ConvertToYesNo; null when no matching statistic was seen.
        /// </summary>
        private string _isAdditionalTestRequired;
        private string _avgAngleDeviation;

        /// <summary>
        /// Kept unchanged so ExportData can hand the raw lists to the sheet provider.
        /// </summary>
        private List<XElement> _resources;
        private List<Statistic> _statistics;

        #endregion


        #region Properties

        public PlotModel Deviation
        {
            get
            {
                // On the patient panel the plot is rebuilt from the stored resources on every
                // read. Otherwise the cached plot is returned, which can be null.
                if (InstanceFactory.GetInstance<ISharedService>().PanelType == UserType.Patient)
                    return drawPath(_devX, _devY, 22);
                else 
                    return _deviation;
            }
        }
        public string DevUnit => "cm";
        public int StepsCount => _stepsCount;
        public string IsAdditionalTestRequired => _isAdditionalTestRequired;
        public string AvgAngleDeviation => _avgAngleDeviation;
        public override bool IsDataExportable => true;

        #endregion


        #region Constructors and builders
        /// <summary>
        /// Only Supportive statistics of type Deviation or AngularDeviation that have resources
        /// become XML resources, but every statistic is still passed on for the text fields and
        /// export.
        /// </summary>
        public static UnterbergerTestPrintOutModel CreateUsingAdapterToOldConstructor(TherapeuticTaskResults therapeuticTaskResults, Patient patient, Therapist therapist)
        {
            List<XElement> resources = new List<XElement>();
            foreach (Statistic serverStatistic in therapeuticTaskResults.Statistics.Where(x => x.HasResources && ((x.StatisticCategory == StatisticCategories.Supportive && x.StatisticType == (int)SupportiveOnlyTypes.Deviation) || (x.StatisticCategory == StatisticCategories.Supportive && x.StatisticType == (int)SupportiveOnlyTypes.AngularDeviation))))
                resources.Add(XElement.Parse(serverStatistic.Serialize()));

            return new UnterbergerTestPrintOutModel(therapist, patient, new Helpers.TherapeuticTaskFactory(therapeuticTaskResults.TherapeuticTask), resources, therapeuticTaskResults.Statistics.ToList(), new Device(therapeuticTaskResults.Device).Name, therapeuticTaskResults.TimeStarted);
        }

        public UnterbergerTestPrintOutModel(Therapist therapist, Patient patient, TherapeuticTaskFactory ttf, List<XElement> resources, List<Statistic> statistics, string device, DateTime timeStarted)
        {
            // The dialog service supplies localized texts here and is passed on to the sheet
            // provider at export time.
            _dialogService = InstanceFactory.GetInstance<ModalDialogService>();
            unitSystem = InstanceFactory.GetInstance<UnitSystems>();
            _patientToPrint = patient;
            _therapistToPrint = therapist;
            _therapeuticTaskFactory = ttf;
            _therapeuticTaskName = _dialogService.GetText(_therapeuticTaskFactory.TherapeuticTaskNameId);
            _device = device;
            _executionDate = timeStarted;
            _resources = resources;
            _statistics = statistics;

            // With no statistics the fills and the plot are skipped even if resources were given.
            // StepsCount stays 0, the text fields and _deviation stay null, but the lists are
            // already stored for export.
            if (statistics.Count == 0) return;

            fillResources(resources);
            fillStatistics(statistics);

            _deviation = drawPath(_devX, _devY, 22);
        }

        #endregion


        #region Methods

        /// <summary>
        /// Each statistic is matched by category and then by type; unmatched ones are ignored, and
        /// a later statistic of the same type overwrites an earlier one.
        /// </summary>
        protected override void fillStatistics(List<Statistic> statistics)
        {
            foreach (Statistic stat in statistics)
            {
                switch (stat.StatisticCategory)
                {
                    case StatisticCategories.Supportive:
                        switch ((SupportiveOnlyTypes)stat.StatisticType)
                        {
                            // in this task only supportive types
                            case SupportiveOnlyTypes.StepsCount:
                                _stepsCount = (int)stat.RepresentativeValue;
                                break;
                            case SupportiveOnlyTypes.IsAditionalTestRequired:
                                _isAdditionalTestRequired = StaticHelpers.ConvertToYesNo(stat.RepresentativeValue);
                                break;
                        }
                        break;
                    // Only AngularDeviation is read from this category, formatted with the current
                    // culture's default number format.
                    case StatisticCategories.ImportantValues:
                        // in this task only angular deviation
                        if ((ImportantValuesTypes)stat.StatisticType == ImportantValuesTypes.AngularDeviation)
                            _avgAngleDeviation = string.Format("{0}", stat.RepresentativeValue);
                        break;
                }
            }
        }
        /// <summary>
        /// Each resource must carry a Type attribute, since its Value is read without a null check.
        /// </summary>
        private void fillResources(List<XElement> resources)
        {
            foreach (XElement resource in resources)
            {
                switch (resource.Attribute("Type").Value)
                {
                    case ("11"):
                        _devX = resource;
                        break;
                    case ("12"):
                        _devY = resource;
                        break;
                }
            }
        }

        /// <summary>
        /// Task details come from the base-class properties set in the constructor, so export
        /// reflects the same device, date and task name as the printout.
        /// </summary>
        public override IExcelSheet ExportData()
        {
            TaskDetails taskDetails = new TaskDetails
            {
                DeviceName = Device,
                TaskDate = StaticHelpers.DateToLongFormat(ExecutionDate),
                TaskName = TherapeuticTaskName,
                TTFImage = TherapeuticTaskFactory.Image
            };

            return new ExcelSheetProvider(_statistics, _resources, _dialogService, this, taskDetails);
        }

        #endregion


        #region ExcelSheetProvider

        /// <summary>
        /// Produces the Excel export: resource columns first, then statistic columns, each as a
        /// time/value pair under a group header from the base sheet.
        /// </summary>
        class ExcelSheetProvider : TaskReportExcelSheet
        {
            List<Statistic> _statistics;
            List<XElement> _xStatistics;

            public ExcelSheetProvider(List<Statistic> statistics, List<XElement> xStatistics, IDialogService dialogService, PatientDataReportedPrintOutModel model, TaskDetails taskDetails) : base(dialogService, model, taskDetails)
            {
                // 11 and 12 are the Type values fillResources matches on, so statistics with these
                // type numbers are left out. The check is on type only, in any category.
                List<int> exceptions = new List<int> { 11, 12 };
                var processedStats = statistics.Where(x => !exceptions.Contains(x.StatisticType)).ToList();
                _statistics = processedStats;
                _xStatistics = xStatistics;
            }

            /// <summary>
            /// Resource columns are added before statistic columns, so the sheet order follows this
            /// call order.
            /// </summary>
            public override AnyTypeData CreateData()
            {
                AnyTypeData data = new AnyTypeData();
                data.AddDataColumns(CreateResourcesInfo());
                data.AddDataColumns(CreateStatisticsInfo());
                return data;
            }

            List<List<string>> CreateResourcesInfo()
            {
                List<List<string>> textData = new List<List<string>>();
                foreach (XElement xStatistic in _xStatistics)
                    textData.AddRange(CreateColumnGroup(xStatistic));
                return textData;
            }
            /// <summary>
            /// Time column first, then value column, then the header is inserted over both by the
            /// base class.
            /// </summary>
            List<List<string>> CreateColumnGroup(XElement xStatistic)
            {
                List<List<string>> columnGroup = new List<List<string>>();
                columnGroup.Add(GetTimeColumn(xStatistic));
                columnGroup.Add(GetValueColumn(xStatistic));
                InsertGroupHeader(columnGroup, GetName(xStatistic));
                return columnGroup;
            }
            /// <summary>
            /// The first cell is the localized "time" heading. Each child element's "t" attribute
            /// is read as DateTime ticks, so t="0" gives DateTime.MinValue.
            /// </summary>
            List<string> GetTimeColumn(XElement xStatistic)
            {
                List<string> textColumn = new List<string>();
                textColumn.Add(_dialogService.GetText("time"));

                foreach (XElement xDataPoint in xStatistic.Elements())
                {
                    DateTime dateTime = new DateTime(Convert.ToInt64(xDataPoint.Attribute("t").Value));
                    textColumn.Add(FormatTime(dateTime));
                }

                return textColumn;
            }
            /// <summary>
            /// The unit is fixed to "cm" for every resource. Each "v" attribute is parsed with the
            /// invariant culture, so "1.5" reads as 1.5 whatever the machine locale.
            /// </summary>
            List<string> GetValueColumn(XElement xStatistic)
            {
                List<string> textColumn = new List<string>();
                string unit = "cm";
                int categoryId = Convert.ToInt32(xStatistic.Attribute("CategoryId").Value);
                int type = Convert.ToInt32(xStatistic.Attribute("Type").Value);

                textColumn.Add(FormatValueHeader(unit));
                foreach (XElement xElement in xStatistic.Elements())
                {
                    double v = Double.Parse(xElement.Attribute("v").Value, System.Globalization.CultureInfo.InvariantCulture);
                    textColumn.Add(FormatValue(v, unit, (StatisticCategories)categoryId, type));
                }
                return textColumn;
            }
            /// <summary>
            /// The text id is built from the raw attributes; CategoryId "3" with Type "11" looks up
            /// "statType_3_11".
            /// </summary>
            string GetName(XElement xStatistic)
            {
                string categoryId = xStatistic.Attribute("CategoryId").Value;
                string type = xStatistic.Attribute("Type").Value;
                string nameId = $"statType_{categoryId}_{type}";
                return _dialogService.GetText(nameId);
            }

            List<List<string>> CreateStatisticsInfo()
            {
                List<List<string>> textData = new List<List<string>>();
                foreach (Statistic statistic in _statistics)
                    textData.AddRange(CreateColumnGroup(statistic));
                return textData;
            }
            List<List<string>> CreateColumnGroup(Statistic statistic)
            {
                List<List<string>> columnGroup = new List<List<string>>();
                columnGroup.Add(GetTimeColumn(statistic));
                columnGroup.Add(GetValueColumn(statistic));
                InsertGroupHeader(columnGroup, statistic.Name);
                return columnGroup;
            }
            /// <summary>
            /// Passes the data point X times to the base overload that formats a DateTime list.
            /// </summary>
            List<string> GetTimeColumn(Statistic statistic)
            {
                List<DateTime> dataPointValue = new List<DateTime>();
                dataPointValue = statistic.DataPoints.Select(dp => dp.X).ToList();
                return GetTimeColumn(dataPointValue);
            }
            /// <summary>
            /// The additional-test statistic gets a yes/no column; every other statistic gets
            /// numeric values.
            /// </summary>
            List<string> GetValueColumn(Statistic statistic)
            {
                // ADITIONAL
                if (statistic.StatisticCategory == StatisticCategories.Supportive && statistic.StatisticType == (int)SupportiveOnlyTypes.IsAditionalTestRequired)
                    return GetAdditionalTestColumn(statistic);

                // ELSE
                return GetStandardValueColumn(statistic);
            }
            /// <summary>
            /// Uses the statistic's own unit, category and type, unlike resources, which always use
            /// "cm".
            /// </summary>
            List<string> GetStandardValueColumn(Statistic statistic)
            {
                List<double> dataPointValue = new List<double>();
                dataPointValue = statistic.DataPoints.Select(dp => dp.Y).ToList();
                return GetValueColumn(dataPointValue, statistic.Unit, statistic.StatisticCategory, statistic.StatisticType);
            }
            /// <summary>
            /// Writes one row per data point, but every row shows the same text, taken from
            /// RepresentativeValue. It is "yes" only when that value equals 1, and the header has
            /// an empty unit.
            /// </summary>
            List<string> GetAdditionalTestColumn(Statistic statistic)
            {
                List<string> textColumn = new List<string>();
                textColumn.Add(FormatValueHeader(""));
                foreach (DataPointEx dataPoint in statistic.DataPoints)
                {
                    string yesNo = _dialogService.GetText(statistic.RepresentativeValue == 1 ? "yes" : "no");
                    textColumn.Add(yesNo);
                }
                return textColumn;
            }
        }

        #endregion

    }
}
