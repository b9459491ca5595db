using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using ClosedXML.Excel;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.Tests.Business;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot.Series;
using Xunit;

namespace Evvanor.Tests.ViewModel
{
    /// <summary>
    /// The report of a finished workout as the therapist opens it (the calendar's finished workout, a result of the
    /// report categories): the workout report screen over the therapist's services, and the print-out of its task.
    /// </summary>
    public class WorkoutReportViewModelTests : TherapistSessionTestBase
    {
        private const string SegmentId = "ee2cb951-5258-4f7c-8a64-69ca85dcf7e1";
        private const string InstanceId = "5b036502-d67c-4a3d-b3cf-d1b0d830e8d9";
        private const int BalanceType = (int)BalanceTypes.Balance;
        private static readonly DateTime Planned = new DateTime(2024, 5, 21, 10, 0, 0);
        private static readonly DateTime Finished = DateTime.Now.Date.AddHours(-14);

        private readonly XElement results = WorkoutResultsGenerator.Generate(Results(), Finished, 80);

        public WorkoutReportViewModelTests()
        {
            InstanceFactory.RegisterInstance(XDocument.Parse(
                "<TherapeuticTasks><TherapeuticTask id='10' type='Game'><Categories><Category id='1' /></Categories><ControlModes /></TherapeuticTask></TherapeuticTasks>"),
                InstanceFactoryElements.TherapeuticTasks.ToString());
            InstanceFactory.RegisterInstance(XDocument.Parse(
                "<Statistics><Category id='" + (int)StatisticCategories.Balance + "'><Name><Tag>balance</Tag></Name><Statistics>" +
                "<Statistic id='" + BalanceType + "'><Name><Tag>stability</Tag></Name></Statistic></Statistics></Category></Statistics>"),
                InstanceFactoryElements.Statistics.ToString());
            InstanceFactory.RegisterInstance(XDocument.Parse("<Devices><Device id='Touch' group='Touch screen' /></Devices>"), InstanceFactoryElements.Devices.ToString());
            InstanceFactory.RegisterInstance(UnitSystems.Metric);
            InstanceFactory.RegisterInstance<ITherapistService>(new TherapistService());
            InstanceFactory.RegisterInstance<ITrainingRoomService>(new TrainingRoomService());
            InstanceFactory.RegisterInstance<INavigationService>(new StubNavigationService());
        }

        /// <summary>
        /// What the patient panel recorded: one segment of one task whose balance was measured four times.
        /// </summary>
        private static XElement Results()
        {
            long At(int seconds) => Planned.AddSeconds(seconds).Ticks;
            return new XElement("workoutResults", new XAttribute("TimeFinished", At(120)), new XAttribute("AvgAccuracy", 90),
                new XElement("workoutSegment", new XAttribute("Id", SegmentId), new XAttribute("HardwareType", "Touch"), new XAttribute("Type", "Normal"), new XAttribute("TimeStarted", At(0)),
                    new XElement("therapeuticTask", new XAttribute("TherapeuticTaskId", 10), new XAttribute("InstanceId", InstanceId), new XAttribute("TimeStarted", At(0)),
                        new XElement("statistics", new XAttribute("TimeStarted", At(0)), new XAttribute("ControlModeId", 1),
                            new XElement("parameters", new XElement("Duration", 60)),
                            new XElement("statistic", new XAttribute("CategoryId", (int)StatisticCategories.Balance), new XAttribute("Type", BalanceType), new XAttribute("RepresentativeValue", 50),
                                new[] { 40, 55, 50, 60 }.Select((v, i) => new XElement("i", new XAttribute("t", At(10 * (i + 1))), new XAttribute("v", v))))))));
        }

        /// <summary>
        /// The finished workout as the therapist service gives it: its template and its zipped results.
        /// </summary>
        private Workout FinishedWorkout()
        {
            return new Workout("<WorkoutTemplate Name='Balance' Description=''><workoutSegment HardwareType='Touch' Duration='10' Id='" + SegmentId + "' Type='Normal'>" +
                "<therapeuticTask TherapeuticTaskId='10' InstanceId='" + InstanceId + "' ControlModeId='1'><parameters><Duration>60</Duration></parameters></therapeuticTask>" +
                "</workoutSegment></WorkoutTemplate>", Planned.Ticks, AdminId, TherapistId, Guid.Empty, PreplayDurationPreset.None)
            {
                TimeFinished = (long)results.Attribute("TimeFinished"),
                xResults = Convert.ToBase64String(CompressionUtility.Zip(results.ToString()))
            };
        }

        private List<double> RecordedValues()
        {
            return results.Descendants("i").Select(i => (double)i.Attribute("v")).ToList();
        }

        private WorkoutReportViewModel OpenedReport()
        {
            var viewModel = new WorkoutReportViewModel(InstanceFactory.GetInstance<INavigationService>(), InstanceFactory.GetInstance<IDialogService>(),
                InstanceFactory.GetInstance<ITherapistService>(), InstanceFactory.GetInstance<ITrainingRoomService>());
            var patient = new PatientLight { ID = "patient1", FirstName = "Jana", LastName = "Novakova" };
            viewModel.Initialize(new WorkoutReportModel(patient, new WorkoutReport(FinishedWorkout()), 0), "Report");
            // The small charts are drawn on a task of their own.
            for (int i = 0; i < 100 && !viewModel.SmallCharts.Any(); i++)
            {
                Thread.Sleep(50);
            }

            return viewModel;
        }

        [Fact]
        public void TheReportOfAFinishedWorkoutChartsItsTaskStatisticsWithTheirSummary()
        {
            var viewModel = OpenedReport();

            Assert.Empty(Dialogs.Shown);
            var task = Assert.Single(viewModel.Model.WorkoutReport.TherapeuticTasks);
            Assert.Same(task, viewModel.SelectedTherapeuticTask);
            var chart = Assert.Single(viewModel.SmallCharts);
            var values = RecordedValues();
            Assert.Equal(values, chart.SmallPlotModel.Series.OfType<LineSeries>().First(s => !(s is AreaSeries)).Points.Select(p => p.Y));
            Assert.Equal((4, values.Min(), values.Max()), (chart.SmallChartSummary.NOSamples, chart.SmallChartSummary.MinValue, chart.SmallChartSummary.MaxValue));
            Assert.Equal(values.Average(), chart.SmallChartSummary.Mean, 6);
        }

        [Fact]
        public void ThePrintOutOfTheTaskExportsItsValuesToExcel()
        {
            var viewModel = OpenedReport();
            var patient = new Patient { ID = "patient1", FirstName = "Jana", LastName = "Novakova" };

            var pages = BasePrintOutModel.CreateTherapeuticTaskResultsPrintOut(viewModel.SelectedTherapeuticTask, patient,
                InstanceFactory.GetInstance<ITherapistService>().LoggedInTherapist, viewModel.SmallCharts);

            Assert.IsType<WorkoutResultsPrintOutModel>(Assert.Single(pages));
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                new ExcelUtility(pages.Where(p => p.IsDataExportable).Select(p => p.ExportData()).ToList(), path).CreateWorkbook();
                using (var workbook = new XLWorkbook(path))
                {
                    var details = workbook.Worksheet("details").CellsUsed().Select(c => c.GetString()).ToList();
                    Assert.Contains("Jana Novakova", details);
                    Assert.Contains("Touch screen", details);
                    var data = workbook.Worksheets.Single(ws => ws.Name != "details");
                    Assert.Equal("stability", data.Cell(1, 1).GetString());
                    // A balance value shows with its complement: left and right.
                    Assert.Equal(RecordedValues().Select(v => StatisticHelpers.FormatBalanceValue(v, BalanceType)),
                        data.Column(2).CellsUsed().Skip(1).Select(c => c.GetString()));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
