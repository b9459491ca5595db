/*
 * Holds the data for a detailed chart report of one therapeutic task: the therapist, patient, task
 * factory, device, start time, its small charts and its statistics. Reports print five charts per
 * page. ExportData packs the task details and the chart summaries into the nested
 * ExcelSheetProvider. ExcelSheetProvider extends the standard task sheet with a block of
 * per-statistic summary columns, and then draws a medium bottom border under that block. Fake
 * builds an instance from sample chart and workout data.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Business;
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Models.ChartModels;
using Evvanor.VR.ViewModel.PrintOuts.Helpers;
using Evvanor.VR.WebServicesClient.Server;
using ClosedXML.Excel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Serialization;
using Evvanor.Common.Utility;
using PdfSharp.Pdf;
using Evvanor.VR.Shared;
using Evvanor.Common;

namespace Evvanor.VR.ViewModel
{
    public class DetailedChartPrintOutModel : TaskDataReportedPrintOutModel
    {
        private IDialogService _dialogService;

        private ObservableCollection<SmallChartModel> _smallCharts;
        private List<Statistic> _statistics;

        public static int ChartsPerPage => 5;

        public ObservableCollection<SmallChartModel> SmallCharts
        {
            get
            {
                try 
                {
                    return _smallCharts;
                }
                catch { return _smallCharts; }
            }
        }

        public override bool IsDataExportable => true;

        public DetailedChartPrintOutModel(Therapist therapist,
                                          Patient patient,
                                          TherapeuticTaskFactory ttf,
                                          ObservableCollection<SmallChartModel> smallCharts,
                                          string device,
                                          DateTime timeStarted,
                                          List<Statistic> statistics)
        {
            // The dialog service is resolved here rather than injected. It is used both for the
            // task name below and for the labels in the exported sheet.
            _dialogService = InstanceFactory.GetInstance<ModalDialogService>();
            _therapistToPrint = therapist;
            _patientToPrint = patient;
            _therapeuticTaskFactory = ttf;
            _statistics = statistics;
            _smallCharts = smallCharts;
            // This lookup must follow the assignment of _therapeuticTaskFactory, because it reads
            // that field's TherapeuticTaskNameId.
            _therapeuticTaskName = _dialogService.GetText(_therapeuticTaskFactory.TherapeuticTaskNameId);
            _device = device;
            _executionDate = timeStarted;
        }

        public static DetailedChartPrintOutModel Fake()
        {
            var viewModel = DetailedSmallChartViewModel.Fake();
            // The sample report must contain at least one task. If it had none, LastOrDefault
            // would return null and the next line would throw.
            var taskResults = viewModel.Model.WorkoutReport.TherapeuticTasks.LastOrDefault();

            var statistics = taskResults.Statistics.ToList();

            var model = new DetailedChartPrintOutModel(Therapist.Fake(),
                                                       Patient.Fake(),
                                                       new TherapeuticTaskFactory(taskResults.TherapeuticTask, NavigationKeys.ConsolePanel, null),
                                                       viewModel.SmallCharts,
                                                       "Kinect",
                                                       DateTime.Today.AddDays(-5),
                                                       statistics);

            model.PrintOutDescription = "Sample report description. VAST.Rehab is a fully-featured virtual reality rehabilitation system with the flexibility to work for everyone from small physiotherapy practices to the largest hospitals in the world.";
            model.PrintOutDescription += " VAST.Rehab is easy to learn and use, making it perfect for therapists looking for convenient way to make their patients more motivated to participate in their rehabilitation process.";

            return model;
        }

        public override IExcelSheet ExportData()
        {
            TaskDetails taskDetails = new TaskDetails()
            {
                DeviceName = Device,
                TaskDate = StaticHelpers.DateToLongFormat(ExecutionDate),
                TaskName = TherapeuticTaskName,
                TTFImage = TherapeuticTaskFactory.Image,
            };
            // Each small chart contributes its SmallChartSummary. The statistics list is copied,
            // so the sheet keeps its own list.
            return new ExcelSheetProvider(SmallCharts.Select(m => m.SmallChartSummary).ToList(), _statistics.ToList(), _dialogService, this, taskDetails);
        }

        private class ExcelSheetProvider : StandardTaskReportExcelSheet
        {
            /// <summary>
            /// _summariesInfoRows is only set when CreateData builds the summary block, so
            /// FormatWorksheet relies on CreateData having run first.
            /// </summary>
            List<SmallChartSummary> _summaries;
            int _summariesInfoRows;

            public ExcelSheetProvider(List<SmallChartSummary> summaries, 
                                      List<Statistic> statistics,
                                      IDialogService dialogService,
                                      PatientDataReportedPrintOutModel model,
                                      TaskDetails taskDetails) : base(statistics, dialogService, model, taskDetails)
            {
                _statistics = statistics;
                _summaries = summaries;
            }

            public override AnyTypeData CreateData()
            {
                var data = new AnyTypeData();

                // The summary info columns are added first and the statistic summaries are
                // inserted at position 1, 0. The logo headers are inserted last, at 0, 0, once the
                // other content is in place.
                data.AddDataColumns(CreateSummaryInfo());
                data.InsertDataByCols(1, 0, CreateStatisticSummaries());

                data.InsertDataByRow(0, 0, CreateLogoHeaders());

                return data;
            }

            public override void FormatWorksheet(IXLWorksheet ws)
            {
                base.FormatWorksheet(ws);
                if (_summariesInfoRows > 0)
                {
                    // The block's last row is counted from 2, or from 3 when the sheet holds a
                    // picture. For example, with a logo and 5 summary rows the border goes under
                    // row 3 + 5 - 1 = 7.
                    int headerEndingColumn = ws.Pictures?.Count > 0 ? 3 : 2; // logo column
                    int statsEndColumn = headerEndingColumn + _summariesInfoRows - 1;
                    // If the sheet has no used range, the comparison against a null column count
                    // is false and no border is drawn.
                    for (int i = 1; i <= ws.RangeUsed()?.ColumnCount(); i++)
                    {
                        ws.Row(statsEndColumn).Cell(i).Style.Border.BottomBorder = XLBorderStyleValues.Medium;
                    }
                }

            }

            private List<List<string>> CreateStatisticSummaries()
            {
                List<List<string>> columns = new List<List<string>>();
                foreach (var s in _statistics)
                {
                    // Each statistic appends exactly two columns, a label column followed by a
                    // value column, so the columns stay paired by position.
                    columns.AddRange(CreateStatisticSummary(s));
                }
                EqualizeColumnsToRectangle(columns);
                _summariesInfoRows = GetBlockRowsNumber(columns);
                return columns;
            }

            private List<List<string>> CreateStatisticSummary(Statistic statistic)
            {
                var summary = GetCorrespondingSummary(statistic);
                if (summary == null || !summary.ShowSummary)
                {
                    // A statistic with no matching summary, or whose summary is hidden, still
                    // takes up two empty columns so that later statistics keep their slots.
                    return new List<List<string>>() { new List<string>(), new List<string>() };
                }
                // Samples, max and min are always listed. Sum and avg are added only when the
                // summary's flags allow them, so a column holds 3, 4 or 5 rows. For example,
                // ShowSum true and ShowMean false gives 4 rows.
                List<string> description = new List<string>() { _dialogService.GetText("samples") + ":", _dialogService.GetText("max") + ":", _dialogService.GetText("min") + ":" };
                if (summary.ShowSum)
                {
                    description.Add(_dialogService.GetText("sum") + ":");
                }
                if (summary.ShowMean)
                {
                    description.Add(_dialogService.GetText("avg") + ":");
                }

                // The value list follows the same flag checks in the same order as the labels, so
                // each value sits beside its label.
                List<string> values = new List<string>() { summary.NOSamples.ToString(), FormatSummaryValue(summary.MaxValue, summary.Unit), FormatSummaryValue(summary.MinValue, summary.Unit) };
                if (summary.ShowSum)
                {
                    values.Add(FormatSummaryValue(summary.Sum, summary.Unit));
                }
                if (summary.ShowMean)
                {
                    values.Add(FormatSummaryValue(summary.Mean, summary.Unit));
                }
                return new List<List<string>>() { description, values };
            }

            private SmallChartSummary GetCorrespondingSummary(Statistic statistic)
            {
                // Matches on both category and type and returns the first match, or null if there
                // is none.
                return _summaries.FirstOrDefault(s => (s.StatisticCategory == statistic.StatisticCategory && s.StatisticType == statistic.StatisticType));
            }

            private string FormatSummaryValue(double value, string metricalUnit)
            {
                // The summary holds a metric value and unit; both are converted to the unit system
                // currently registered in InstanceFactory before formatting.
                UnitSystems unitSystem = InstanceFactory.GetInstance<UnitSystems>();

                double convertedValue = StaticHelpers.ConvertValue(value, metricalUnit, unitSystem);
                string convertedUnit = StaticHelpers.ConvertUnit(metricalUnit, unitSystem);
                string formattedValue = StaticHelpers.FormatValueWithUnit(convertedValue, convertedUnit);

                return formattedValue;
            }

            private void EqualizeColumnsToRectangle(List<List<string>> columns)
            {
                // Every column is padded with empty strings up to the longest column's length. For
                // example, columns of 3, 5 and 0 items all end with 5. An empty list stays empty.
                int maxRow = GetBlockRowsNumber(columns);
                foreach (var c in columns)
                {
                    int emptyValues = maxRow - c.Count;
                    for (int i = 0; i < emptyValues; i++)
                    {
                        c.Add(string.Empty);
                    }
                }
            }

            private int GetBlockRowsNumber<T>(List<List<T>> block)
            {
                // An empty block counts as 0 rows; otherwise the count is the length of its
                // longest inner list.
                if (block.Count == 0)
                    return 0;
                return block.Max(b => b.Count);
            }
        }
    }
}
