using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using Xunit;

namespace Evvanor.Tests.Common
{
    public class WorkoutResultsGeneratorTests
    {
        private static readonly DateTime Started = new DateTime(2024, 3, 1, 10, 0, 0);
        private static readonly DateTime NewFinished = Started.AddDays(3).AddHours(2);
        private static readonly long Shift = NewFinished.Ticks - At(300);

        private const StatisticCategories Balance = StatisticCategories.Balance;          // lower is better, average
        private const StatisticCategories Angle = StatisticCategories.MaximumAngle;       // higher is better, maximum
        private const StatisticCategories Supportive = StatisticCategories.Supportive;    // with SyncStatus: nominal
        private const int HoldingDistance = (int)RangeOfMotionTypes.MaxShoulderFlexionHoldingDistance;
        private const int SyncStatus = (int)SupportiveOnlyTypes.SyncStatus;

        private static long At(int seconds)
        {
            return Started.AddSeconds(seconds).Ticks;
        }

        private static string Statistic(StatisticCategories category, int type, string attributes, params (int t, double v)[] points)
        {
            return "<statistic CategoryId='" + (int)category + "' Type='" + type + "' " + attributes + ">" +
                string.Concat(points.Select(p => "<i t='" + At(p.t) + "' v='" + p.v + "' />")) + "</statistic>";
        }

        // A workout of two tasks: balance values and a nominal status recorded inline, then a multiple pursuit
        // task whose angle values were sent as a resource.
        private static XElement Results()
        {
            return XElement.Parse(
                "<workout Id='1' TimeFinished='" + At(300) + "' AvgAccuracy='80'><workoutSegment HardwareType='VRUsb'>" +
                "<therapeuticTask TherapeuticTaskId='11' TimeStarted='" + At(0) + "'>" +
                "<statistics Config='1' ControlModeId='2' TimeFinished='" + At(120) + "'><parameters Level='2' />" +
                Statistic(Balance, (int)BalanceTypes.Balance, "RepresentativeValue='45'", (30, 40), (60, 50)) +
                Statistic(Supportive, SyncStatus, "RepresentativeValue='3'", (90, 3)) +
                "</statistics></therapeuticTask>" +
                "<therapeuticTask TherapeuticTaskId='" + (int)Tasks.MultiplePursuit + "' TimeStarted='" + At(180) + "'>" +
                "<statistics Config='2' ControlModeId='3' TimeFinished='" + At(300) + "'><parameters Level='1' />" +
                Statistic(Angle, HoldingDistance, "RepresentativeValue='60' ResourceId='res-1'") +
                "</statistics></therapeuticTask></workoutSegment></workout>");
        }

        private static XElement Template()
        {
            return XElement.Parse(
                "<WorkoutTemplate><workoutSegment Type='Main' HardwareType='VRUsb'>" +
                "<therapeuticTask TherapeuticTaskId='11' ControlModeId='2' Config='1'><parameters Level='2' /></therapeuticTask>" +
                "<therapeuticTask TherapeuticTaskId='" + (int)Tasks.MultiplePursuit + "' ControlModeId='3' Config='2'><parameters Level='1' /></therapeuticTask>" +
                "</workoutSegment></WorkoutTemplate>");
        }

        private static List<Resource> Resources()
        {
            return new List<Resource>
            {
                new Resource { Category = Angle, StatisticType = HoldingDistance, ResourceId = "res-1", Content = Statistic(Angle, HoldingDistance, "", (200, 50), (260, 60)) }
            };
        }

        private static List<double> Values(XElement statistics, StatisticCategories category)
        {
            return statistics.Descendants("statistic").Single(s => (int)s.Attribute("CategoryId") == (int)category)
                .Elements("i").Select(i => (double)i.Attribute("v")).ToList();
        }

        [Fact]
        public void GeneratesRetimedPerturbedAndZippedResultsForSandboxPatientPanelAndResearch()
        {
            var (results, summary) = WorkoutResultsGenerator.GenerateResultsForSandbox(Results(), Template(), NewFinished, 100, "p1", Resources());

            var xWorkout = results.Element("Workout");
            Assert.Equal(NewFinished.Ticks, (long)xWorkout.Attribute("Id"));
            Assert.Equal(NewFinished.Ticks, (long)xWorkout.Attribute("TimeFinished"));
            Assert.Equal(80, (int)xWorkout.Attribute("AvgAccuracy"));
            Assert.True(XNode.DeepEquals(Template(), results.Element("WorkoutTemplate")));

            // the workout, zipped: moved to the new finish time, left unfinished, values perturbed
            var workout = CompressionUtility.Unzip(xWorkout.Value);
            Assert.Null(workout.Attribute("TimeFinished"));
            var tasks = workout.Descendants("therapeuticTask").ToList();
            Assert.Equal(At(0) + Shift, (long)tasks[0].Attribute("TimeStarted"));
            Assert.Equal(At(120) + Shift, (long)tasks[0].Element("statistics").Attribute("TimeFinished"));
            Assert.Equal(new[] { At(30) + Shift, At(60) + Shift, At(90) + Shift }, tasks[0].Descendants("i").Select(i => (long)i.Attribute("t")));
            var balance = Values(workout, Balance);
            Assert.InRange(balance[0], 0.7 * 40 - 1, 40);
            Assert.InRange(balance[1], 0.7 * 50 - 1, 50);

            // the resource, zipped: moved and perturbed; its statistic's representative value recomputed from it
            var resource = Assert.Single(results.Element("Resources").Elements("Resource"));
            Assert.Equal("res-1", (string)resource.Attribute("Id"));
            var points = CompressionUtility.Unzip(resource.Value).Elements("i").ToList();
            Assert.Equal(new[] { At(200) + Shift, At(260) + Shift }, points.Select(i => (long)i.Attribute("t")));
            var angle = points.Select(i => (double)i.Attribute("v")).ToList();
            Assert.InRange(angle[0], 0.7 * 50 - 1, 50);
            Assert.InRange(angle[1], 0.7 * 60 - 1, 60);
            Assert.Equal(angle.Max(), (double)workout.Descendants("statistic").Single(s => s.Attribute("ResourceId") != null).Attribute("RepresentativeValue"));

            // the summary: one representative value per category, type and configuration, at the task's finish time
            Assert.True(XNode.DeepEquals(summary, CompressionUtility.Unzip(results.Element("Summary").Value)));
            Assert.Equal("p1", (string)summary.Attribute("patientId"));
            var xBalance = summary.Element("CAT_" + (int)Balance).Element("ST_0").Element("CFG_1");
            Assert.Equal(new[] { "11", "2", "VRUsb", "2" }, new[] { "ttId", "cmId", "htId", "lId" }.Select(a => (string)xBalance.Attribute(a)));
            var balanceValue = xBalance.Element("v");
            Assert.Equal(balance.Average(), (double)balanceValue, 6);
            Assert.Equal(2, (int)balanceValue.Attribute("c"));
            Assert.Equal(At(120) + Shift, (long)balanceValue.Attribute("t"));
            Assert.Equal(3, (double)summary.Element("CAT_" + (int)Supportive).Element("ST_" + SyncStatus).Element("CFG_1").Element("v"));
            Assert.Equal(angle.Max(), (double)summary.Element("CAT_" + (int)Angle).Element("ST_" + HoldingDistance).Element("CFG_2").Element("v"));
            Assert.Empty(CompressionUtility.Unzip(results.Element("TotalPoints").Value).Elements());

            // the multiple pursuit task waits for the therapist's analysis
            var analysis = Assert.Single(results.Element("Tasks").Elements("Task"));
            Assert.Equal("Analize", (string)analysis.Attribute("Type"));
            Assert.Equal(At(180) + Shift, (long)analysis.Attribute("TherapeuticTaskTimeStarted"));

            var panel = WorkoutResultsGenerator.GenerateAsPatientPanel(Results(), Template(), NewFinished, 100, "a1", "t1", "p1", "Jan", "Nowak", Resources());
            Assert.Equal(new[] { "statistics", "a1", "t1", NewFinished.Ticks.ToString() }, new[] { "Type", "AdminId", "TherapistId", "TimeStamp" }.Select(a => (string)panel.Attribute(a)));
            var patient = panel.Element("patient");
            Assert.Equal(new[] { "p1", "Jan", "Nowak" }, new[] { "Id", "FirstName", "LastName" }.Select(a => (string)patient.Attribute(a)));
            Assert.Equal(NewFinished.Ticks, (long)patient.Element("Results").Element("Workout").Attribute("Id"));

            var research = WorkoutResultsGenerator.GenerateResearchResults("r7", "2", Results(), Template(), NewFinished, 100, "p1", Resources());
            Assert.Equal("r7", (string)research.Element("Workout").Attribute("ResearchId"));
            Assert.Equal("2", (string)research.Element("Workout").Attribute("ResearchExecutionIndex"));
        }

        [Fact]
        public void LowAccuracyWorsensTheValuesWhileNominalStatisticsStayAsRecorded()
        {
            var good = WorkoutResultsGenerator.Generate(Results(), NewFinished, 100);
            var poor = WorkoutResultsGenerator.Generate(Results(), NewFinished, 20);

            // lower is better: at 20% the values grow by (1 + 0.8) times the noise of 70..99%
            Assert.All(Values(good, Balance).Zip(new[] { 40, 50 }, (g, v) => (g, v)), p => Assert.InRange(p.g, 0.7 * p.v - 1, p.v));
            Assert.All(Values(poor, Balance).Zip(new[] { 40, 50 }, (g, v) => (g, v)), p => Assert.InRange(p.g, 1.8 * 0.7 * p.v - 1, 1.8 * p.v));

            // higher is better: at 20% the values shrink to 20% times the noise
            var angle = good.Descendants("statistic").Single(s => s.Attribute("ResourceId") != null);
            Assert.InRange((double)angle.Attribute("RepresentativeValue"), 0.7 * 60 - 1, 60);
            angle = poor.Descendants("statistic").Single(s => s.Attribute("ResourceId") != null);
            Assert.InRange((double)angle.Attribute("RepresentativeValue"), 0.2 * 0.7 * 60 - 1, 0.2 * 60);

            Assert.Equal(new[] { 3.0 }, Values(good, Supportive));
            Assert.Equal(new[] { 3.0 }, Values(poor, Supportive));
            Assert.Equal(16, (int)poor.Attribute("AvgAccuracy"));
        }

        [Fact]
        public void EmbeddedSampleWorkoutsGenerateAsPatientPanelAndResearch()
        {
            for (var index = 0; index <= 4; index++)
            {
                var results = WorkoutResultsGenerator.GenerateAsPatientPanel(index, NewFinished, 90, "a1", "t1", "p1", "Jan", "Nowak").Element("patient").Element("Results");
                Assert.Equal(2, CompressionUtility.Unzip(results.Element("Workout").Value).Descendants("therapeuticTask").Count());
                Assert.Equal(2, results.Element("WorkoutTemplate").Descendants("therapeuticTask").Count());
                Assert.NotEmpty(CompressionUtility.Unzip(results.Element("Summary").Value).Elements());
            }

            var research = WorkoutResultsGenerator.GenerateResearchResults("r1", "0", WorkoutResultsGenerator.GetBaseWorkoutResultsForResearch(),
                WorkoutResultsGenerator.GetBaseWorkoutTemplateForResearch(), NewFinished, 90, "p1");
            Assert.Single(CompressionUtility.Unzip(research.Element("Workout").Value).Descendants("therapeuticTask"));
            Assert.All(WorkoutResultsGenerator.GetCommonTestResources(), r => Assert.NotEmpty(XElement.Parse(r.Content).Elements("i")));
        }
    }
}
