using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using Evvanor.VR.WorkoutGeneratorCode;
using Xunit;

namespace Evvanor.Tests.Client
{
    /// <summary>
    /// The generator and the converter over the modules database the program registers from the hosted server (modules 3
    /// and 4 of the producer's built-in one).
    /// </summary>
    public class WorkoutGeneratorTests : Evvanor.Tests.Business.ClientTestBase
    {
        public WorkoutGeneratorTests()
        {
            // A small task, control-mode and device database, registered as the program's start registers the XML databases.
            InstanceFactory.RegisterInstance(new XDocument(new XElement("TherapeuticTasks",
                Task(10, "Game", physicalDifficulty: 1, friendliness: 60),
                Task(11, "Game", physicalDifficulty: 1, friendliness: 40),
                Task(12, "Game", physicalDifficulty: 3, friendliness: 90),
                Task(20, "Evaluation", physicalDifficulty: 1, friendliness: 50))), InstanceFactoryElements.TherapeuticTasks.ToString());
            InstanceFactory.RegisterInstance(XDocument.Parse(
                "<ControlModes><ControlMode id=\"1\"><Info><Friendliness>10</Friendliness><Difficulty>1</Difficulty><CognitiveDifficulty>1</CognitiveDifficulty></Info>" +
                "<CompatibleDevices><Touch /><Kinect4A /><WebcamPose /></CompatibleDevices></ControlMode></ControlModes>"), InstanceFactoryElements.ControlMode.ToString());
            InstanceFactory.RegisterInstance(XDocument.Parse("<Devices><Device id=\"Touch\" /></Devices>"), InstanceFactoryElements.Devices.ToString());
        }

        [Fact]
        public void The_generator_fills_a_segment_with_the_evaluation_then_the_games_friendly_enough_within_the_target_difficulty()
        {
            var device = new Device(HardwareType.Touch);
            var taskPresenters = new[] { 10, 11, 12, 20 }.Select(id => new TherapeuticTaskPresenter(id, device)).ToList();
            taskPresenters.ForEach(p => p.UpdateWeight(1, 1));
            var controlModePresenters = ControlModePresenter.Get(taskPresenters, new List<ControlModesFilter>(), 1, 1, device);

            var template = new WorkoutGenerator(controlModePresenters, taskPresenters, device, 2, 1, 5, 1, 5, 30, "Generated").Generate();

            var segment = Assert.Single(template.Segments);
            Assert.Equal(HardwareType.Touch, segment.DeviceRequired.Id);
            Assert.Equal(2, segment.Duration);
            Assert.Equal(new[] { 20, 10 }, segment.Tasks.Select(t => t.Id));
            Assert.All(segment.Tasks.Skip(1), t => Assert.Equal(30, t.Parameters.OfType<ParamDuration>().Single().DurationInSeconds));
        }

        [Fact]
        public void A_legacy_camera_segment_moves_to_the_webcam_only_for_an_instance_licensed_to_run_its_tasks_there()
        {
            var template = new WorkoutTemplate { Name = "Camera" };
            var segment = new WorkoutSegment(template, new Device(HardwareType.Kinect4A));
            segment.Tasks.Add(new TherapeuticTask(segment, 10, 1));
            template.AddSegment(segment);
            var instances = new Subscription("<Subscription><PatientPanelInstances>" +
                Instance("00000000-0000-0000-0000-00000000000a", 4) + Instance("00000000-0000-0000-0000-00000000000b", 3) +
                "</PatientPanelInstances></Subscription>").PatientPanelInstances;

            var converted = InterdeviceWorkoutTemplateConverter.GetWorkoutTemplateConvertedToSupercamera(template, instances[0]);

            var convertedSegment = Assert.Single(converted.Segments);
            Assert.Equal(HardwareType.WebcamPose, convertedSegment.DeviceRequired.Id);
            Assert.Equal(HardwareType.WebcamPose, Assert.Single(convertedSegment.Tasks).HardwareType);
            Assert.Null(InterdeviceWorkoutTemplateConverter.GetWorkoutTemplateConvertedToSupercamera(template, instances[1]));
        }

        [Fact]
        public void A_carpi_mini_range_beyond_the_device_is_held_to_its_limits_and_marked_out_of_range()
        {
            var param = (ParamCarpiMiniRange)BaseParam.CreateParamInstance(XElement.Parse(
                "<CarpiMiniRange time=\"10\"><MinX>-80</MinX><MaxX>40</MaxX><MinY>-20</MinY><MaxY>20</MaxY></CarpiMiniRange>"), null);

            Assert.Equal(-60, param.ProtectedRangeX.Min);
            Assert.True(param.ProtectedRangeX.IsOutOfRange);
            Assert.False(param.ProtectedRangeY.IsOutOfRange);
            Assert.Equal("-60", (string)param.Serialize().Element("MinX"));
        }

        private static XElement Task(int id, string type, int physicalDifficulty, int friendliness)
        {
            return new XElement("TherapeuticTask", new XAttribute("id", id), new XAttribute("type", type), new XAttribute("playerMode", "SinglePlayer"),
                new XAttribute("cognitiveDifficulty", 1), new XAttribute("physicalDifficulty", physicalDifficulty), new XAttribute("friendliness", friendliness),
                new XElement("Categories", new XElement("Category", new XAttribute("id", 1))),
                new XElement("ControlModes", new XElement("ControlMode", new XAttribute("id", 1),
                    new XElement("Hardware", new XElement("Touch", new XAttribute("friendliness", 50)), new XElement("Kinect4A"), new XElement("WebcamPose")))),
                new XElement("LevelsCollection", new XElement("Levels", new XAttribute("id", "default"), new XElement("Level", new XElement("Duration", 60)))));
        }

        private static string Instance(string globalId, int moduleId)
        {
            return "<PatientPanelInstance GlobalId=\"" + globalId + "\" LicenceType=\"Offline\"><ModuleIds><int DistributorId=\"d\" IsDemo=\"false\">" + moduleId + "</int></ModuleIds></PatientPanelInstance>";
        }
    }
}
