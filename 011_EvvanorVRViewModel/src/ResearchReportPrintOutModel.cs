/*
 * Holds the plot, statistics and identifying details of one research result for printing and Excel
 * export. The constructor copies the therapist, research name, selected config and execution
 * index, and takes the device and task name from the task factory. It then restyles the supplied
 * plot in place, so the caller's PlotModel changes too. ExportData hands the model to a nested
 * sheet provider. That provider builds a first page with task details and a results table from the
 * statistic types, filtered to the selected config. An empty mode selects a single-execution
 * table; a non-empty mode selects a table spanning every execution of that config.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.PrintOuts.Helpers;
using ClosedXML.Excel;
using OxyPlot;
using OxyPlot.Series;

namespace Evvanor.VR.ViewModel
{
    public class ResearchReportPrintOutModel : ResearchDataReportedPrintOutModel
    {
        private TherapeuticTaskFactory _therapeuticTaskFactory;
        private string _device, _therapeuticTaskName;
        private string _executionIndex, _selectedConfigId;
        private PlotModel _plotModel;
        /// <summary>
        /// Read by the exporter as a tree: each statistic has Configs, each config has Executions,
        /// each execution has Groups, and each group has Patients with a ResultValue.
        /// </summary>
        private ObservableCollection<WebServicesClient.ResearchReportStatisticType> _statisticTypes;
        /// <summary>
        /// Stays null when the seven-argument constructor is called directly, and defaults to empty
        /// through the other constructor; both count as an execution report.
        /// </summary>
        private string _mode;

        private IDialogService _dialogService;

        public TherapeuticTaskFactory TherapeuticTaskFactory
        {
            get { return _therapeuticTaskFactory; }
            set { _therapeuticTaskFactory = value; }
        }

        public string Device { get { return _device; } }

        public string TherapeuticTaskName { get { return _therapeuticTaskName; } }

        public PlotModel PlotModel { get { return _plotModel; } }

        public ObservableCollection<WebServicesClient.ResearchReportStatisticType> StatisticTypes { get { return _statisticTypes; } }

        public string ExecutionIndex { get { return _executionIndex; } }

        public string Mode { get { return _mode; } }

        public string SelectedConfigId => _selectedConfigId;

        /// <summary>
        /// Null or empty mode means the report covers the one execution in ExecutionIndex; any
        /// other text switches export to the per-config layout across all executions.
        /// </summary>
        public Boolean IsExecutionReport { get { return string.IsNullOrEmpty(_mode); } }
        public override bool IsDataExportable => true;

        /// <summary>
        /// Chains to the main constructor first, so the plot is already restyled before _mode is
        /// set.
        /// </summary>
        public ResearchReportPrintOutModel(WebServicesClient.Server.Therapist therapist, TherapeuticTaskFactory ttf, PlotModel pm, ObservableCollection<ResearchReportStatisticType> statisticTypes, string researchName, 
            string selectedConfigId, string executionIndex, string mode = "") : this(therapist, ttf, pm, statisticTypes, researchName, selectedConfigId, executionIndex)
        {
            _mode = mode;
        }

        /// <summary>
        /// ttf must have TherapeuticTask.Parent.DeviceRequired set, because the device name is read
        /// from it here.
        /// </summary>
        public ResearchReportPrintOutModel(WebServicesClient.Server.Therapist therapist, TherapeuticTaskFactory ttf, PlotModel pm, 
            ObservableCollection<WebServicesClient.ResearchReportStatisticType> statisticTypes, 
            string researchName, string selectedConfigId, string executionIndex)
        {
            _dialogService = InstanceFactory.GetInstance<ModalDialogService>();

            _therapistToPrint = therapist;
            _researchName = researchName;
            _executionIndex = executionIndex;
            _selectedConfigId = selectedConfigId;

            _therapeuticTaskFactory = ttf;
            _device = ttf.TherapeuticTask.Parent.DeviceRequired.Name;
            _therapeuticTaskName = ttf.TherapeuticTaskNameId;
            _plotModel = pm;
            _statisticTypes = statisticTypes;

            // Must come after _plotModel is assigned, because it walks that model's series.
            postprocessPlot();
        }

        /// <summary>
        /// Every series must be a ColumnSeries, since the cast result is used without a null check.
        /// Each series gets a black stroke and keeps its fill RGB with alpha lowered to 20 of 255;
        /// for example, opaque (255,0,0) becomes (20,255,0,0).
        /// </summary>
        private void postprocessPlot()
        {
            foreach (var series in _plotModel.Series)
            {
                var colSeries = series as ColumnSeries;
                colSeries.StrokeColor = OxyColors.Black;

                var c = colSeries.FillColor;
                colSeries.FillColor = OxyColor.FromArgb(20, c.R, c.G, c.B);

                // In a single-series plot, the per-column item colors are faded to alpha 20 in the
                // same way as the series fill.
                if (_plotModel.Series.Count == 1)
                {
                    foreach (var columnItem in colSeries.Items)
                    {
                        var clr = columnItem.Color;
                        columnItem.Color = OxyColor.FromArgb(20, clr.R, clr.G, clr.B);
                    }
                }
            }
        }

        /// <summary>
        /// The provider keeps a reference to this model, so the sheet reflects the model's property
        /// values when its members run.
        /// </summary>
        public override IExcelSheet ExportData()
        {
            var ds = InstanceFactory.GetInstance<ModalDialogService>();
            return new ExcelSheetProvider(this, ds);
        }

        /// <summary>
        /// FirstPage supplies a header sheet describing the research. CreateData and
        /// FormatWorksheet produce and style the results table.
        /// </summary>
        private class ExcelSheetProvider : AnyTypeExcelSheet, IExcelSheetWithFirstPage
        {
            protected IDialogService _dialogService;

            protected ResearchReportPrintOutModel Model { get; set; }

            public ExcelSheetProvider(ResearchReportPrintOutModel model, IDialogService dialogService)
            {
                _dialogService = dialogService;
                Model = model;
            }

            public IExcelSheet FirstPage
            {
                get
                {
                    // The formatting callback sets the row five below the start of the additional
                    // info to a height of 400 points.
                    return new ResearchDataReportedForTherapistExcelSheet(Model, _dialogService)
                    {
                        AdditionalInfo = CreateResearchDetails(),
                        AdditionalWorksheetFormatting = (ws, additionalInfoStartRow) =>
                        {
                            ws.Row(additionalInfoStartRow + 5).Height = 400;
                        }
                    };
                }

            }

            /// <summary>
            /// Returns two parallel rows, labels and values, each starting with a blank cell.
            /// Inserting at index 1 puts execution or mode directly after that blank. For an
            /// execution report the labels read blank, execution:, task:, device:, parameters:, and
            /// the values read blank, the index, the translated task name, the device and the
            /// factory's image.
            /// </summary>
            private List<List<Object>> CreateResearchDetails()
            {
                var researchDetails = new List<List<Object>>();

                researchDetails.Add(new List<Object>() { "", $"{_dialogService.GetText("task")}:",$"{_dialogService.GetText("device")}:",$"{_dialogService.GetText("parameters")}:"});
                researchDetails.Add(new List<Object>() { "", _dialogService.GetText(Model.TherapeuticTaskName), Model.Device, Model.TherapeuticTaskFactory.Image });
                if(Model.IsExecutionReport)
                {
                    researchDetails[0].Insert(1, $"{_dialogService.GetText("execution")}:");
                    researchDetails[1].Insert(1, Model.ExecutionIndex);
                }
                else
                {
                    researchDetails[0].Insert(1, $"{_dialogService.GetText("mode")}:");
                    researchDetails[1].Insert(1, Model.Mode);
                }

                
                
                return researchDetails;
            }

            public override string SheetName => string.Empty;

            /// <summary>
            /// The table layout follows IsExecutionReport: either one execution's results, or every
            /// execution of the selected config with an extra execution row.
            /// </summary>
            public override AnyTypeData CreateData()
            {
                AnyTypeData data = new AnyTypeData();

                if (Model.IsExecutionReport)
                {
                    data.AddDataColumns(CreateExecutionInfo());
                }
                else
                {
                    data.AddDataColumns(CreateConfigInfo());
                }

                return data;
            }

            public override void FormatWorksheet(IXLWorksheet ws)
            {
                ws.ColumnsUsed().Style.Alignment.WrapText = true;
                ws.RowsUsed().Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                ws.RowsUsed().Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                ws.ColumnsUsed().Width = 20;

                // Pictures may be null; the lifted comparison then yields false, so the header row
                // is 30 high, or 110 high when a picture exists.
                bool hasPicture = ws.Pictures?.Count > 0;

                ws.FirstRow().Height = hasPicture ? 110 : 30;
                ws.FirstRow().Style.Font.Bold = true;

                // RangeUsed() may return null; the comparison with a null count is false, so the
                // loop then runs zero times.
                for (int j = 1; j <= ws.RangeUsed()?.ColumnCount(); j++)
                    ws.FirstRow().Cell(j).Style.Border.BottomBorder = XLBorderStyleValues.Medium;

                // Puts a medium left border on every used cell, column by column, so each column
                // is visibly separated.
                for (int j = 1; j <= ws.RangeUsed()?.ColumnCount(); j++)
                    for (int i = 1; i <= ws.RangeUsed()?.RowCount(); i++)
                        ws.Column(j).Cell(i).Style.Border.LeftBorder = XLBorderStyleValues.Medium;

                ws.RangeUsed().Style.Border.OutsideBorder = XLBorderStyleValues.Medium;
            }

            /// <summary>
            /// Builds a table in which each column after the first holds one patient result. The
            /// first three rows are patient, group and execution labels, followed by one row per
            /// statistic type. Header rows are filled only while visiting the first statistic (i ==
            /// 0), so later statistics must list the same patients in the same order to stay
            /// aligned with them. For example, patients A and B in group G over two executions give
            /// the patient row patient,A,B,A,B and the execution row execution,1,1,2,2.
            /// </summary>
            private List<List<string>> CreateConfigInfo()
            {
                var info = new List<List<string>>();

                var patientRow = new List<string>(){ _dialogService.GetText("patient") };
                var groupRow = new List<string>() { _dialogService.GetText("group") };
                var executionRow = new List<string>() { _dialogService.GetText("execution") };

                for (int i = 0; i < Model.StatisticTypes.Count; i++)
                {
                    var statistic = Model.StatisticTypes[i];
                    var row = new List<string>() { GetStatisticHeader(statistic) };

                    foreach(var config in statistic.Configs.Where(x => x.ConfigId == Model.SelectedConfigId))
                    {
                        foreach (var exe in config.Executions)
                        {
                            foreach (var group in exe.Groups)
                            {
                                // Keeps only patients whose parent group id equals the group being
                                // visited.
                                foreach (var pat in group.Patients.Where(p => p.Parent.GroupId == group.GroupId))
                                {
                                    if (i == 0)
                                    {
                                        patientRow.Add(pat.PatientId);
                                        // ExecutionIndex is zero-based; adding 1 shows it
                                        // one-based, so 0 prints as "1".
                                        executionRow.Add((exe.ExecutionIndex + 1).ToString());
                                        groupRow.Add(group.GroupId);
                                    }
                                    row.Add(pat.ResultValue.ToString());
                                }

                            }
                        }
                    }
                    info.Add(row);
                }

                // Inserting each row at position 0 in reverse order leaves patient first, then
                // group, then execution.
                info.Insert(0, executionRow);
                info.Insert(0, groupRow);
                info.Insert(0, patientRow);

                return info;
            }

            /// <summary>
            /// Same layout as CreateConfigInfo but without the execution row, limited to the one
            /// execution that matches Model.ExecutionIndex.
            /// </summary>
            private List<List<string>> CreateExecutionInfo()
            {
                var info = new List<List<string>>();

                var patientRow = new List<string>() { _dialogService.GetText("patient") };
                var groupRow = new List<string>() { _dialogService.GetText("group") };

                for (int i = 0; i < Model.StatisticTypes.Count; i++)
                {
                    var statistic = Model.StatisticTypes[i];
                    var row = new List<string>() { GetStatisticHeader(statistic) };

                    foreach (var config in statistic.Configs.Where(x => x.ConfigId == Model.SelectedConfigId))
                    {
                        // The match is a text comparison with the one-based index, so "3" selects
                        // ExecutionIndex 2. A value such as "03" matches nothing, leaving every
                        // row with only its label cell.
                        foreach (var exe in config.Executions.Where(ex => (ex.ExecutionIndex + 1).ToString().Equals(Model.ExecutionIndex)))
                        {
                            foreach (var group in exe.Groups)
                            {
                                foreach (var pat in group.Patients.Where(p => p.Parent.GroupId == group.GroupId))
                                {
                                    if (i == 0)
                                    {
                                        patientRow.Add(pat.PatientId);
                                        groupRow.Add(group.GroupId);
                                    }
                                    row.Add(pat.ResultValue.ToString());
                                }

                            }
                        }
                    }

                    info.Add(row);
                }

                info.Insert(0, groupRow);
                info.Insert(0, patientRow);

                return info;

            }

            /// <summary>
            /// Falls back to LogoPath when the statistic has no name, so the header cell then shows
            /// that path as text.
            /// </summary>
            private string GetStatisticHeader(ResearchReportStatisticType statistic)
            {
                return !string.IsNullOrEmpty(statistic.Name) ? statistic.Name : statistic.LogoPath;
            }

           
        }
    }
}
