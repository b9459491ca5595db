using System;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using Xunit;

namespace Evvanor.Tests.Client
{
    public class WorkoutReportTests
    {
        private const string SegmentId = "ee2cb951-5258-4f7c-8a64-69ca85dcf7e1";
        private const string InstanceId = "5b036502-d67c-4a3d-b3cf-d1b0d830e8d9";
        private static readonly DateTime Started = new DateTime(2024, 5, 21, 10, 0, 0);

        public WorkoutReportTests()
        {
            InstanceFactory.RegisterInstance(XDocument.Parse(
                "<TherapeuticTasks><TherapeuticTask id=\"10\" type=\"Game\"><Categories><Category id=\"1\" /></Categories><ControlModes /></TherapeuticTask></TherapeuticTasks>"),
                InstanceFactoryElements.TherapeuticTasks.ToString());
        }

        [Fact]
        public void The_live_results_of_a_running_workout_build_up_its_segment_task_statistics_and_pauses()
        {
            var workout = new Workout("<WorkoutTemplate Name=\"W\" Description=\"\"><workoutSegment HardwareType=\"Touch\" Duration=\"10\" Id=\"" + SegmentId + "\" Type=\"Normal\">" +
                "<therapeuticTask TherapeuticTaskId=\"10\" InstanceId=\"" + InstanceId + "\" ControlModeId=\"1\"><parameters><Duration>60</Duration></parameters></therapeuticTask>" +
                "</workoutSegment></WorkoutTemplate>", Started.Ticks, "admin", "therapist", Guid.Empty, PreplayDurationPreset.None);
            var report = new WorkoutReport(workout);

            report.AddStatistics(Results(null, 1), Started.AddSeconds(30));
            report.AddStatistics(Results(Started.AddSeconds(20), 2), Started.AddSeconds(60));

            var segment = Assert.Single(report.WorkoutReportSegments);
            Assert.Equal(HardwareType.Touch, segment.Device.Id);
            var task = Assert.Single(report.TherapeuticTasks);
            Assert.True(report.IsRunning);
            Assert.Same(task, report.CurrentlyRunningTask);
            Assert.Equal(new Guid(SegmentId), report.CurrentlyRunningSegment.Id);
            var statistic = Assert.Single(task.Statistics);
            Assert.Equal(new double[] { 4, 6 }, statistic.DataPoints.Select(p => p.Y));
            Assert.Equal(6, statistic.RepresentativeValue);
            Assert.Equal(Started.AddSeconds(20), Assert.Single(segment.Pauses).TimeTo);
            Assert.Equal(Started.AddMinutes(10).AddSeconds(10), segment.PredictedTimeTo);
        }

        /// <summary>The results the patient panel sends while the workout runs: all values so far, a pause begun at 10 s.</summary>
        private static XElement Results(DateTime? pauseFinished, int valuesCount)
        {
            return new XElement("workoutResults",
                new XElement("workoutSegment", new XAttribute("Id", SegmentId), new XAttribute("HardwareType", "Touch"), new XAttribute("Type", "Normal"), new XAttribute("TimeStarted", Started.Ticks),
                    new XElement("pauses", new XElement("pause", new XAttribute("TimeStarted", Started.AddSeconds(10).Ticks), pauseFinished == null ? null : new XAttribute("TimeFinished", pauseFinished.Value.Ticks))),
                    new XElement("therapeuticTask", new XAttribute("TherapeuticTaskId", 10), new XAttribute("InstanceId", InstanceId), new XAttribute("TimeStarted", Started.Ticks),
                        new XElement("statistics", new XAttribute("TimeStarted", Started.Ticks), new XAttribute("ControlModeId", 1),
                            new XElement("parameters", new XElement("Duration", 60)),
                            new XElement("statistic", new XAttribute("CategoryId", 1), new XAttribute("Type", 0), new XAttribute("RepresentativeValue", 2 * valuesCount + 2),
                                Enumerable.Range(1, valuesCount).Select(i => new XElement("i", new XAttribute("t", Started.AddSeconds(i).Ticks), new XAttribute("v", 2 * i + 2))))))));
        }
    }
}
