using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ClosedXML.Excel;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.Tests.Business;
using Evvanor.VR.Contracts;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Xunit;

namespace Evvanor.Tests.ViewModel
{
    /// <summary>
    /// The print-out of one configuration's results over a patient's workouts (what the report of a configuration
    /// prints) and its Excel export, read back with ClosedXML.
    /// </summary>
    public class ConfigReportPrintOutTests
    {
        private static readonly DateTime TwoWeeksAgo = DateTime.Today.AddDays(-14).AddHours(10);
        private static readonly DateTime OneWeekAgo = DateTime.Today.AddDays(-7).AddHours(10);

        private readonly Patient patient = new Patient { ID = "p1", FirstName = "Jan", LastName = "Kowalski", ExtId = "EXT-7" };

        public ConfigReportPrintOutTests()
        {
            InstanceFactory.RegisterInstance<IDialogService>(new TestDialogService());
            InstanceFactory.RegisterInstance(UnitSystems.Metric);
            InstanceFactory.RegisterInstance(XDocument.Parse(
                "<Statistics><Category id='" + (int)Angle + "'><Name><Tag>maximumAngle</Tag></Name><Statistics>" +
                "<Statistic id='" + HoldingDistance + "'><Name><Tag>shoulder</Tag><Tag>flexionHoldingDistance</Tag></Name></Statistic></Statistics></Category></Statistics>"),
                InstanceFactoryElements.Statistics.ToString());
            InstanceFactory.RegisterInstance(XDocument.Parse(
                "<TherapeuticTasks><TherapeuticTask id=\"11\"><ControlModes><ControlMode id=\"2\"><Levels><Level id=\"2\" /></Levels></ControlMode></ControlModes></TherapeuticTask></TherapeuticTasks>"),
                InstanceFactoryElements.TherapeuticTasks.ToString());
        }

        private const StatisticCategories Angle = StatisticCategories.MaximumAngle;
        private const int HoldingDistance = (int)RangeOfMotionTypes.MaxShoulderFlexionHoldingDistance;

        /// <summary>
        /// A workout of one task (11, configuration 1) measuring how far the patient holds the arm, and its template, as a patient panel sends them.
        /// </summary>
        private static XElement Results()
        {
            var started = new DateTime(2024, 3, 1, 10, 0, 0);
            return XElement.Parse(
                "<workout Id='" + started.Ticks + "' TimeFinished='" + started.AddMinutes(2).Ticks + "' AvgAccuracy='80'><workoutSegment HardwareType='VRUsb'>" +
                "<therapeuticTask TherapeuticTaskId='11' TimeStarted='" + started.Ticks + "'>" +
                "<statistics Config='1' ControlModeId='2' TimeFinished='" + started.AddMinutes(2).Ticks + "'><parameters Level='2' />" +
                "<statistic CategoryId='" + (int)Angle + "' Type='" + HoldingDistance + "' RepresentativeValue='35'>" +
                "<i t='" + started.AddSeconds(30).Ticks + "' v='40' /><i t='" + started.AddSeconds(90).Ticks + "' v='30' /></statistic>" +
                "</statistics></therapeuticTask></workoutSegment></workout>");
        }

        private static XElement Template()
        {
            return XElement.Parse("<WorkoutTemplate><workoutSegment Type='Main' HardwareType='VRUsb'>" +
                "<therapeuticTask TherapeuticTaskId='11' ControlModeId='2' Config='1'><parameters Level='2' /></therapeuticTask></workoutSegment></WorkoutTemplate>");
        }

        /// <summary>
        /// The results of configuration 1 in the workouts' summaries as the report of a configuration draws
        /// them: one series, a point per workout at the time its task finished.
        /// </summary>
        private static (PlotModel plot, Dictionary<LineSeries, StatisticTypeResults> series) ConfigPlot(IEnumerable<XElement> summaries)
        {
            var lineSeries = new LineSeries();
            foreach (var result in summaries.SelectMany(s => s.Descendants("v")))
            {
                lineSeries.Points.Add(new DataPoint(DateTimeAxis.ToDouble(new DateTime((long)result.Attribute("t"))), (double)result));
            }
            var plot = new PlotModel();
            plot.Series.Add(lineSeries);
            return (plot, new Dictionary<LineSeries, StatisticTypeResults> { { lineSeries, new StatisticTypeResults(new ReportCategory(Angle), HoldingDistance) } });
        }

        /// <summary>
        /// The summaries of two workouts generated for the patient a week apart, the first less accurate.
        /// </summary>
        private List<XElement> TwoWorkouts()
        {
            return new[] { (TwoWeeksAgo, 60), (OneWeekAgo, 90) }
                .Select(w => WorkoutResultsGenerator.GenerateResultsForSandbox(Results(), Template(), w.Item1, w.Item2, patient.ID).summary).ToList();
        }

        private ConfigReportPrintOutModel PrintOut(List<XElement> summaries)
        {
            var (plot, series) = ConfigPlot(summaries);
            var task = new TherapeuticTask(new WorkoutSegment(new WorkoutTemplate(), new Device(HardwareType.VRUsb), Guid.NewGuid()), 11);
            return new ConfigReportPrintOutModel(plot, series, new TherapeuticTaskFactory(task, NavigationKeys.Default), Therapist.Fake(), patient,
                TwoWeeksAgo, OneWeekAgo, "VR", "Reach task");
        }

        /// <summary>
        /// Exports the print-out as the print-out screen does and reads the workbook back.
        /// </summary>
        private static XLWorkbook Export(PatientDataReportedPrintOutModel printOut)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                new ExcelUtility(new List<IExcelSheet> { printOut.ExportData() }, path).CreateWorkbook();
                return new XLWorkbook(new MemoryStream(File.ReadAllBytes(path)));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void The_report_of_a_configuration_over_two_workouts_is_exported_to_Excel_with_their_values()
        {
            var summaries = TwoWorkouts();
            var expected = summaries.Select(s => (double)s.Descendants("v").Single()).ToList();
            Assert.NotEqual(expected[0], expected[1]);

            var printOut = PrintOut(summaries);

            Assert.Equal(StaticHelpers.DateToShortFormat(TwoWeeksAgo) + " - " + StaticHelpers.DateToShortFormat(OneWeekAgo), printOut.ExecutionDate);
            Assert.Equal("Jan Kowalski", printOut.PrintOutSubject);
            Assert.Equal("Clinic", printOut.InstitutionName);
            using (var workbook = Export(printOut))
            {
                var details = workbook.Worksheet(1);
                Assert.Equal("details", details.Name);
                Assert.Equal("patient:", details.Cell(1, 1).GetString());
                Assert.Equal("Jan Kowalski", details.Cell(1, 2).GetString());
                Assert.Equal("EXT-7", details.Cell(2, 2).GetString());
                Assert.Equal("Anna Smith", details.Cell(4, 2).GetString());
                Assert.Equal("Reach task", details.Cell(7, 2).GetString());

                var data = workbook.Worksheet(2);
                Assert.Equal("shoulder | flexionHoldingDistance", data.Cell(1, 1).GetString());
                Assert.Equal("time", data.Cell(2, 1).GetString());
                Assert.Equal("value [cm]", data.Cell(2, 2).GetString());
                for (int i = 0; i < 2; i++)
                {
                    Assert.StartsWith(StaticHelpers.DateToShortFormat(i == 0 ? TwoWeeksAgo : OneWeekAgo) + " ", data.Cell(3 + i, 1).GetString());
                    Assert.Equal(expected[i], double.Parse(data.Cell(3 + i, 2).GetString()), 6);
                }
            }
        }

        [Fact]
        public void In_the_imperial_unit_system_the_values_are_exported_in_inches()
        {
            var summaries = TwoWorkouts();
            InstanceFactory.RegisterInstance(UnitSystems.Imperial);

            using (var workbook = Export(PrintOut(summaries)))
            {
                var data = workbook.Worksheet(2);
                Assert.Equal("value [in]", data.Cell(2, 2).GetString());
                Assert.Equal((double)summaries[0].Descendants("v").Single() / 2.54, double.Parse(data.Cell(3, 2).GetString()), 6);
            }
        }

        [Fact]
        public void The_Unterberger_test_print_out_of_a_task_without_statistics_is_exported_with_its_details()
        {
            InstanceFactory.RegisterInstance(new ModalDialogService());
            var task = new TherapeuticTask(new WorkoutSegment(new WorkoutTemplate(), new Device(HardwareType.VRUsb), Guid.NewGuid()), 11);
            var printOut = new UnterbergerTestPrintOutModel(Therapist.Fake(), patient, new TherapeuticTaskFactory(task, NavigationKeys.Default),
                new List<XElement>(), new List<Statistic>(), "VR", OneWeekAgo);

            using (var workbook = Export(printOut))
            {
                Assert.Equal("Jan Kowalski", workbook.Worksheet("details").Cell(1, 2).GetString());
            }
        }
    }
}
