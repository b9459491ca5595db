using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.DataComparer;
using Evvanor.Common.TestAutomation;
using Evvanor.Tests.Business;
using Evvanor.Tests.Common;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Business.Shared;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.ViewModel.Helpers.TestAutomation;
using Evvanor.VR.ViewModel.Models;
using Xunit;

namespace Evvanor.Tests.ViewModel
{
    /// <summary>
    /// The test player with a test run file whose test has its reference recordings and a replay: the replay is compared
    /// with its reference as the player's comparer command does, and the question's result is saved in the file.
    /// </summary>
    public class TestPlayerViewModelTests : TherapistSessionTestBase
    {
        private readonly string runPath = Path.Combine(Path.GetTempPath(), "testRun_" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly string testId = "player" + Guid.NewGuid().ToString("N");

        private string[] RunFiles()
        {
            var paths = new TestRunPathProvider(testId + "A1");
            return paths.GetAllReferenceFilesPaths().Concat(paths.GetAllReplayedFilesPaths()).Append(runPath).ToArray();
        }

        public override void Dispose()
        {
            foreach (var path in RunFiles())
            {
                File.Delete(path);
            }

            base.Dispose();
        }

        private XElement TestRun()
        {
            var workout = new XElement("workout", new XElement("WorkoutTemplate", new XAttribute("Name", "Balance"), new XAttribute("Description", ""),
                new XElement("workoutSegment", new XAttribute("HardwareType", "Touch"), new XAttribute("Duration", "10"), new XAttribute("Id", Guid.NewGuid()), new XAttribute("Type", "Normal"),
                    new XElement("therapeuticTask", new XAttribute("TherapeuticTaskId", "10"), new XAttribute("InstanceId", Guid.NewGuid()), new XAttribute("ControlModeId", "1"),
                        new XElement("parameters", new XElement("Duration", 60))))));
            var question = new XElement("Question", new XAttribute("DesignInputId", "DI-7"), new XElement("Input", "Stand still"), new XElement("ExpectedOutput", "The sway is recorded"));
            return new XElement("testRun", new XElement("Category", new XAttribute("id", "Balance"),
                new XElement("Test", new XAttribute("Id", testId), new XAttribute("purpose", TestPurposes.Statistics_DeviceIndependent),
                    new XElement("Context",
                        new XElement("Action", new XAttribute("Id", "A1"), new XAttribute("Type", "Request_Workout"), workout),
                        new XElement("Action", new XAttribute("Id", "Q1"), new XAttribute("Type", "Ask_question"), question)),
                    new XElement("Flow",
                        new XElement("Action", new XAttribute("Id", "A1"), new XAttribute("Type", "Request_Workout")),
                        new XElement("Action", new XAttribute("Id", "Q1"), new XAttribute("Type", "Ask_question"))))));
        }

        private string SavedResult() =>
            (string)XElement.Load(runPath).Descendants("Question").Single().Element("Result")?.Attribute("passed");

        [Fact]
        public async Task ReplayIsComparedWithItsReferenceAndADifferingReplayFails()
        {
            InstanceFactory.RegisterInstance(XDocument.Parse(
                "<TherapeuticTasks><TherapeuticTask id=\"10\" type=\"Game\"><Categories><Category id=\"1\" /></Categories><ControlModes /></TherapeuticTask></TherapeuticTasks>"),
                InstanceFactoryElements.TherapeuticTasks.ToString());
            var therapistService = new TherapistService();
            var trainingRoomService = new TrainingRoomService();
            InstanceFactory.RegisterInstance<ITherapistService>(therapistService);
            InstanceFactory.RegisterInstance<ITrainingRoomService>(trainingRoomService);
            var sharedService = InstanceFactory.GetInstance<ISharedService>();
            var viewModel = new TestPlayerViewModel(new StubNavigationService(), Dialogs, trainingRoomService, therapistService, sharedService,
                SettingsService.GetSettingsServiceForTests(sharedService, Path.GetTempPath()));
            var paths = new TestRunPathProvider(testId + "A1");
            Action<bool, bool> record = (isReference, reversedStatistics) =>
            {
                TestPlayerComparerTests.Frames(30, true).Save(paths.GetControllerPath(isReference));
                TestPlayerComparerTests.Frames(30, false).Save(paths.GetScenePath(isReference));
                TestPlayerComparerTests.Statistics(reversedStatistics).Save(paths.GetStatsPath(isReference));
            };
            // The test run file opened as the player opens it, its only test selected.
            Func<Test> open = () =>
            {
                TestRun().Save(runPath);
                viewModel.OpenedTestRunFilePath = runPath;
                TestPlayerViewModel.xTestRunLoaded = XElement.Load(runPath);
                viewModel.Model = new TestPlayerModel(TestPlayerViewModel.xTestRunLoaded);
                viewModel.ReloadTestCasesCommand.Execute(new CategoryPresenter(viewModel.Model.RootCategory));
                viewModel.SelectedTestCase = viewModel.LoadedTestCases.Single();
                return viewModel.SelectedTestCase;
            };

            new XElement("device").Save(paths.GetRecordingPath());
            record(true, false);
            record(false, false);
            var test = open();
            Assert.True(test.HasRecords && test.HasReplayedData);

            await test.RunVerificationAndComparer();

            Assert.True(test.Passed);
            Assert.Equal("true", SavedResult());
            Assert.Contains(test.Reports, r => r.Title.StartsWith("Necessary reference files"));

            record(false, true);
            test = open();
            await test.RunVerificationAndComparer();

            Assert.False(test.Passed);
            Assert.Equal("false", SavedResult());
        }
    }
}
