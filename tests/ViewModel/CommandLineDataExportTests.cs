using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Server;
using Evvanor.Common.Utility;
using Evvanor.Tests.Business;
using Evvanor.VR.Business.AppAdmin;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppAdmin;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.WebServicesClient.Server;
using Xunit;
using ServerWorkout = Evvanor.VR.Entities.Workout;

namespace Evvanor.Tests.ViewModel
{
    /// <summary>
    /// The command-line export (-action DataExport) against the hosted server: the refused login of the example
    /// program, and the export just behind it, with a therapist session and a workout saved from just behind the
    /// licence check of the workout commits.
    /// </summary>
    public class CommandLineDataExportTests : TherapistSessionTestBase
    {
        private readonly string filePath = Path.Combine(Path.GetTempPath(), "evvanor-export-" + Guid.NewGuid().ToString("N") + ".xml");

        public override void Dispose()
        {
            File.Delete(filePath);
            base.Dispose();
        }

        [Fact]
        public async Task TheWorkoutsCommittedOnTheGivenDaysAreWrittenWithTheirPatientTasksAndStatistics()
        {
            InstanceFactory.RegisterInstance(XDocument.Parse(
                "<TherapeuticTasks><TherapeuticTask id=\"10\" type=\"Game\"><Categories><Category id=\"1\" /></Categories><ControlModes /></TherapeuticTask></TherapeuticTasks>"),
                InstanceFactoryElements.TherapeuticTasks.ToString());
            InstanceFactory.RegisterInstance(XDocument.Parse(
                "<Statistics><Category id=\"1\"><Name><Tag>score</Tag></Name><Statistics><Statistic id=\"0\"><Name><Tag>points</Tag></Name></Statistic></Statistics></Category></Statistics>"),
                InstanceFactoryElements.Statistics.ToString());
            InstanceFactory.GetInstance<ISharedService>().PanelType = UserType.Therapist;
            var therapistService = new TherapistService();
            InstanceFactory.RegisterInstance<ITherapistService>(therapistService);
            await therapistService.CreatePatient(new Patient { ID = "patient1", FirstName = "Jana", LastName = "Novakova" }, ServerTypes.Local, TherapistId);
            CommitFinishedWorkout("patient1", DateTime.Now.AddHours(-1));
            long earlier = CommitFinishedWorkout("patient1", DateTime.Now.AddHours(-2));
            Scalar($"UPDATE Workouts SET TimeCommited = {DateTime.UtcNow.AddDays(-3).Ticks} WHERE TimePlanned = {earlier}");

            (await new ExportDataHelper(DateTime.Today, DateTime.Today).GetWorkoutsAsXElement()).Save(filePath);

            var workout = Assert.Single(XElement.Load(filePath).Element("OfflineServer").Elements("workout"));
            Assert.Equal(("patient1", "Jana"), ((string)workout.Attribute("patientId"), (string)workout.Attribute("firstName")));
            var task = Assert.Single(workout.Elements("task"));
            Assert.Equal("10", (string)task.Attribute("id"));
            Assert.Equal("6", Assert.Single(task.Element("statistics").Elements("statistic")).Value);

            // The admin panel's export: the same workout, without the patient's names, which only the therapist service looks up.
            var adminService = new AdminService(InstanceFactory.GetInstance<IServer>(), Dialogs);
            await adminService.LoginAdmin(AdminId, AdminPassword);
            InstanceFactory.RegisterInstance<IAdminService>(adminService);
            InstanceFactory.GetInstance<ISharedService>().PanelType = UserType.Admin;
            var adminWorkout = Assert.Single((await new ExportDataHelper(DateTime.Today, DateTime.Today).GetWorkoutsAsXElement()).Element("OfflineServer").Elements("workout"));
            Assert.Equal("patient1", (string)adminWorkout.Attribute("patientId"));
        }

        [Fact]
        public void TheExampleProgramIsRefusedTheLoginWithoutTheLicenceKeyAndWritesNoFile()
        {
            string program = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../examples/DataExport/bin/Debug/DataExport.exe"));
            var start = new ProcessStartInfo("mono", $"\"{program}\" -action DataExport -login {TherapistId} -password {TherapistPassword} -startDate {DateTime.Today:yyyy-MM-dd} -endDate {DateTime.Today:yyyy-MM-dd} -filePath \"{filePath}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Path.GetDirectoryName(program),
            };

            using (var process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();

                // The login's error as the program traces it: the server's licence check answers BadVersion.
                Assert.Contains("L(s l, s p)(therapist1", output);
                Assert.Contains("BadVersion", output);
                Assert.NotEqual(0, process.ExitCode);
            }
            Assert.False(File.Exists(filePath));
        }

        /// <summary>
        /// A workout planned for the patient, saved from just behind the licence check of the workout commits
        /// (storeWorkouts), and its results as the patient panel sends them: one task of 60 s with one statistic.
        /// </summary>
        private long CommitFinishedWorkout(string patientId, DateTime started)
        {
            var segmentId = Guid.NewGuid();
            var instanceId = Guid.NewGuid();
            var workout = new ServerWorkout(started.Ticks, "<WorkoutTemplate Name=\"W\" Description=\"\"><workoutSegment HardwareType=\"Touch\" Duration=\"1\" Id=\"" + segmentId + "\" Type=\"Normal\">" +
                "<therapeuticTask TherapeuticTaskId=\"10\" InstanceId=\"" + instanceId + "\" ControlModeId=\"1\"><parameters><Duration>60</Duration></parameters></therapeuticTask>" +
                "</workoutSegment></WorkoutTemplate>", Guid.NewGuid(), AdminId, TherapistId);
            Server.storeWorkouts(new List<ServerWorkout> { workout }, patientId);

            var results = new XElement("workoutResults",
                new XElement("workoutSegment", new XAttribute("Id", segmentId), new XAttribute("HardwareType", "Touch"), new XAttribute("Type", "Normal"), new XAttribute("TimeStarted", started.Ticks),
                    new XElement("therapeuticTask", new XAttribute("TherapeuticTaskId", 10), new XAttribute("InstanceId", instanceId), new XAttribute("TimeStarted", started.Ticks), new XAttribute("TimeFinished", started.AddSeconds(60).Ticks),
                        new XElement("statistics", new XAttribute("TimeStarted", started.Ticks), new XAttribute("ControlModeId", 1),
                            new XElement("parameters", new XElement("Duration", 60)),
                            new XElement("statistic", new XAttribute("CategoryId", 1), new XAttribute("Type", 0), new XAttribute("RepresentativeValue", 6),
                                new XElement("i", new XAttribute("t", started.AddSeconds(30).Ticks), new XAttribute("v", 6)))))));
            string zipped = Convert.ToBase64String(CompressionUtility.Zip(results.ToString()));
            var data = new XElement("Data", new XElement("patient", new XAttribute("Id", patientId),
                new XElement("Results",
                    new XElement("Workout", new XAttribute("Id", workout.ID), new XAttribute("TimeFinished", started.AddSeconds(60).Ticks), new XAttribute("AvgAccuracy", 80), zipped),
                    new XElement("Resources"), new XElement("TotalPoints", "<TotalPoints />"), new XElement("Summary", zipped))));
            Assert.Equal("True", Server.CommitWorkoutResults(data, VRConsts.ProtocolVersion).Value);
            return workout.ID;
        }
    }
}
