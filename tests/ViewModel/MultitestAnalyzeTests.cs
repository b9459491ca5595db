using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.Tests.Business;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.ViewModel.Helpers.AnalyzeHelpers;
using Evvanor.VR.WebServicesClient.Server;
using Xunit;
using EvvanorException = Evvanor.VR.Entities.EvvanorException;

namespace Evvanor.Tests.ViewModel
{
    /// <summary>
    /// A multitest (task 128) recorded by the panel, retimed and varied by the 001 WorkoutResultsGenerator, opened for
    /// analysis as the workout report opens it (BaseAnalyzeModel from the task's results) with the phase markers the
    /// therapist placed earlier (the workout's metadata), and analysed by the MultitestAnalyzePresenter of the analysis screen.
    /// </summary>
    public class MultitestAnalyzeTests
    {
        private static readonly DateTime Started = new DateTime(2024, 3, 1, 10, 0, 0);

        public MultitestAnalyzeTests()
        {
            InstanceFactory.RegisterInstance(XDocument.Parse(
                "<TherapeuticTasks><TherapeuticTask id=\"128\" type=\"Evaluation\"><Categories><Category id=\"1\" /></Categories><ControlModes /></TherapeuticTask></TherapeuticTasks>"),
                InstanceFactoryElements.TherapeuticTasks.ToString());
            InstanceFactory.RegisterInstance<IDialogService>(new TestDialogService());
        }

        // The leg loads (category 950: 14 the left leg, 15 the right one) sampled every second from second 1 to 8.
        private static XElement Recording()
        {
            Func<int, double[], XElement> loads = (type, values) => new XElement("statistic", new XAttribute("CategoryId", 950), new XAttribute("Type", type),
                values.Select((v, i) => new XElement("i", new XAttribute("t", Started.AddSeconds(i + 1).Ticks), new XAttribute("v", v))));
            return new XElement("workout", new XAttribute("Id", Started.Ticks), new XAttribute("TimePlanned", Started.Ticks), new XAttribute("TimeFinished", Started.AddSeconds(10).Ticks),
                new XElement("workoutSegment", new XAttribute("Id", Guid.NewGuid()), new XAttribute("Type", "Evaluation"), new XAttribute("HardwareType", "GammaPlatform"), new XAttribute("TimeStarted", Started.Ticks), new XAttribute("TimeFinished", Started.AddSeconds(10).Ticks),
                    new XElement("therapeuticTask", new XAttribute("TherapeuticTaskId", 128), new XAttribute("InstanceId", Guid.NewGuid()), new XAttribute("TimeStarted", Started.Ticks),
                        new XElement("statistics", new XAttribute("Config", "1"), new XAttribute("ControlModeId", 105), new XAttribute("TimeStarted", Started.Ticks), new XAttribute("TimeFinished", Started.AddSeconds(10).Ticks),
                            new XElement("parameters", new XAttribute("Level", "1"),
                                new XElement("Protocol", new XAttribute("Name", "standingUpAndSittingDown"), new XAttribute("Id", 1), new XElement("Phase", new XAttribute("Name", "standingUp")), new XElement("Phase", new XAttribute("Name", "sittingDown")))),
                            loads(14, new double[] { 40, 42, 30, 31, 41, 43, 29, 32 }),
                            loads(15, new double[] { 30, 28, 40, 39, 29, 27, 41, 38 })))));
        }

        private static AnalyzeMultitestModel OpenForAnalysis(XElement results, params double[] markerSeconds)
        {
            var taskStarted = (long)results.Descendants("therapeuticTask").Single().Attribute("TimeStarted");
            var workout = new Workout("<WorkoutTemplate Name=\"Multitest\" Description=\"\" />", (long)results.Attribute("Id"), "admin1", "therapist1", Guid.Empty, PreplayDurationPreset.None)
            {
                TimeFinished = (long)results.Attribute("TimeFinished"),
                xResults = Convert.ToBase64String(CompressionUtility.Zip(results.ToString())),
                xMetadata = new XElement("data", new XElement("therapeuticTask", new XAttribute("TimeStarted", taskStarted),
                    new XElement("markers", markerSeconds.Select(s => new XElement("m", new XAttribute("t", taskStarted + TimeSpan.FromSeconds(s).Ticks)))))).ToString(),
            };
            var task = new WorkoutReport(workout).TherapeuticTasks.Single();
            return (AnalyzeMultitestModel)BaseAnalyzeModel.CreateUsingAdapterToOldConstructor(task, new Patient { ID = "patient1", BodyWeight = 70 });
        }

        private static MultitestAnalyzePresenter Analyze(AnalyzeMultitestModel model)
        {
            var screen = new AnalyzeTestsViewModel(new StubNavigationService(), InstanceFactory.GetInstance<IDialogService>(), null);
            return new MultitestAnalyzePresenter(model, screen, "LeftLegLoad", "RightLegLoad");
        }

        [Fact]
        public void GivesTheLeftLegShareOfTheLoadInEachPhaseBetweenTheMarkers()
        {
            var results = WorkoutResultsGenerator.Generate(Recording(), Started.AddDays(2), 80);
            var model = OpenForAnalysis(results, 0.5, 2.5, 4.5, 4.6, 6.5, 8.5);

            var rows = Analyze(model).GenerateResults();

            // Two repetitions marked start, phase boundary, end: phase 1 (standing up) holds seconds 1-2 and 5-6, phase 2
            // (sitting down) seconds 3-4 and 7-8; a phase's value is the left leg's share of the legs' mean peak loads.
            Func<int, List<double>> generated = type => results.Descendants("statistic").Single(s => (int)s.Attribute("Type") == type).Elements("i").Select(i => (double)i.Attribute("v")).ToList();
            List<double> left = generated(14), right = generated(15);
            Func<List<double>, int, double> meanPeak = (loads, phase) => (loads.Skip(2 * phase).Take(2).Max() + loads.Skip(2 * phase + 4).Take(2).Max()) / 2;
            var expected = Enumerable.Range(0, 2).Select(phase => new[] { (520 + phase).ToString(),
                (100 * meanPeak(left, phase) / (meanPeak(left, phase) + meanPeak(right, phase))).ToString("0.00"), "2" });
            Assert.Equal(expected, rows.Select(r => r.ToArray()));
            Assert.Equal(6, Analyze(model).GenerateXMarkers().Elements("m").Count());
        }

        [Fact]
        public void RefusesPhasesWithoutMarkedData()
        {
            var model = OpenForAnalysis(WorkoutResultsGenerator.Generate(Recording(), Started.AddDays(2), 80), 0.5, 2.5);

            var error = Assert.Throws<EvvanorException>(() => Analyze(model).GenerateResults());
            Assert.Equal("insufficientAmountOfMarkers", error.Message);
        }
    }
}
