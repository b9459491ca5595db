/*
 * Runs one workout step of an automated test and checks what it recorded against reference files.
 * The constructor builds a recording id and a workout from the action's XML. When the test is not
 * replaying records, PerformAction first hands the next question in the test to the messenger. It
 * then logs in and starts the workout through the training room service and saves statistics from
 * the last finished therapeutic task. VerifyReferenceRecords later runs three checks at once: a
 * file-existence poll, a reference data comparison and an image check, each adding its report to
 * the parent test.
 */
using Evvanor.Common;
using Evvanor.Common.DataComparer;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Evvanor.Common.TestAutomation;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts.AppTherapist;
using GalaSoft.MvvmLight.Messaging;

namespace Evvanor.VR.ViewModel.Helpers.TestAutomation.Actions
{
    public class ActionRequestWorkout : ActionBase, ITestAction
    {
        /// <summary>
        /// Resolved once in the constructor; supplies the logged-in therapist whose AdminID and ID
        /// ConstructWorkout stamps onto each workout.
        /// </summary>
        readonly ITherapistService therapistService;

        public DateTime WorkoutTimeStarted { get; private set; }
        public string RecordingId { get; private set; }
        public Workout Workout { get; private set; }

        public TestRunPathProvider PathProvider { get; set; }

        public ActionRequestWorkout(XElement xAction, Test parent) : base(xAction, parent)
        {
            // Must be assigned before ConstructWorkout runs below, because that method reads the
            // logged-in therapist from it.
            therapistService = InstanceFactory.GetInstance<ITherapistService>();

            // The test id followed by the action's Id attribute, e.g. "T1" and "A2" give "T1A2"; a
            // missing attribute casts to null and adds nothing. It is set before ConstructWorkout,
            // which writes it into the device data attributes, and it also keys the path provider.
            RecordingId = $"{Parent.ID}{(string)xAction.Attribute("Id")}";
            Workout = ConstructWorkout(this.xAction);

            PathProvider = new TestRunPathProvider(RecordingId);
        }

        public async Task PerformAction()
        {
            if (!Parent.HasRecords) // Question is not asked during Replay mode
            {
                // NextQuestion returns the question of the first ask-question action after this
                // one, and it is marked inactive before being sent.
                Question nq = NextQuestion();
                nq.IsActive = false;

                Messenger.Default.Send(nq, "ask");  // Invokes AskQuestion from Model
            }

            await StartWorkout();
            SaveStatisticsFromLastTT();

            await Task.Delay(2500);
        }

        public async Task<bool> VerifyReferenceRecords()
        {
            // All three tasks are started before any is awaited, so they run concurrently. WhenAll
            // waits for every one, so each adds its report even when another returns false. The
            // result is true only if all three are true. Reference data is compared for the last
            // task of the workout's last segment.
            Task<bool> allRecordsExistTask = DoAllReferenceRecordsExist(PathProvider);
            Task<bool> verifyReferenceDataTask = VerifyReferenceData(Workout.WorkoutTemplate.Segments.Last().Tasks.Last(), PathProvider);
            Task<bool> verifyImageTask = VerifyImage(PathProvider, true);
            return (await Task.WhenAll(allRecordsExistTask, verifyReferenceDataTask, verifyImageTask)).All(r => r);
        }

        Question NextQuestion()
        {
            // SkipWhile drops the actions before this one and Skip(1) drops this one, so only
            // later actions are searched; the result is null when no ask-question action follows.
            return Parent.Actions.SkipWhile(x => x != this).Skip(1).OfType<ActionAskQuestion>().FirstOrDefault()?.Question;
        }

        void SaveStatisticsFromLastTT()
        {
            var workout = GetWorkoutReport();
            if (workout == null)
                return;

            // Only finished tasks count, and the last of them in the report is taken.
            var lastTTResults = workout.TherapeuticTasks.LastOrDefault(e => e.IsFinished);

            if (lastTTResults != null)
            {
                // Statistics are saved under the path provider of the first Request action in the
                // test, which may be an earlier action rather than this one.
                var refAction = Parent.Actions.FirstOrDefault(e => e.Type == ActionTypes.Request) as ActionRequestWorkout;

                if (refAction != null)
                {
                    Parent.SaveStatistics(lastTTResults, refAction.PathProvider);
                }
            }
        }

        async Task StartWorkout()
        {
            // Rebuilt here so the workout gets a fresh Id from the current ticks each time it is
            // started.
            Workout = ConstructWorkout(xAction);
            string sPatientId = Test.PatientId;
            // Picks the live patient panel instance whose GlobalId matches the test's configured
            // instance id.
            PatientPanelInstanceLive clientLive = trainingRoomService.TrainingRoom.PatientPanelInstances.FirstOrDefault(e=> e.PatientPanelInstance.GlobalId == Test.PatientPanelInstanceId);

            int prevTimeout = trainingRoomService.TimeoutTimeInSeconds;
            // The service timeout is raised to 1000 seconds only around the login-and-start call
            // and put back afterwards. Separately, the call gets a token that cancels after 10
            // minutes.
            trainingRoomService.TimeoutTimeInSeconds = 1000;
            await trainingRoomService.LoginAndStartWorkout(
                sPatientId,
                clientLive.PatientPanelInstance.GlobalId,
                new System.Threading.CancellationTokenSource(TimeSpan.FromMinutes(10)).Token,
                Workout);
            trainingRoomService.TimeoutTimeInSeconds = prevTimeout;
            WorkoutTimeStarted = DateTime.Now;
        }

        Workout ConstructWorkout(XElement xActionDetails)
        {
            // The XElement copy constructor deep-copies the template, so the attributes set below
            // never change xAction and every call starts from the same template.
            var xWorkout = new XElement(xActionDetails.Element("workout"));

            xWorkout.SetAttributeValue("AdminID", therapistService.LoggedInTherapist.AdminID);
            xWorkout.SetAttributeValue("TherapistID", therapistService.LoggedInTherapist.ID);

            xWorkout.SetAttributeValue("Id", DateTime.Now.Ticks);

            // Device-data and report settings are written only when the parent test has an id.
            if (!string.IsNullOrEmpty(Parent.ID))
            {
                void UpdateConfigTask()
                {
                    // The config segment is the first one whose Type is "Config"; nothing is
                    // changed if there is none or it has no therapeuticTask.
                    XElement configSegment = xWorkout.Element("WorkoutTemplate").Elements("workoutSegment").FirstOrDefault(xWs => xWs.Attribute("Type").Value == "Config");
                    XElement configTask = configSegment?.Element("therapeuticTask");
                    if (configTask != null)
                    {
                        configTask.Attribute("LoadDeviceData")?.Remove();
                        configTask.Attribute("SaveDeviceData")?.Remove();

                        // Old Load/Save attributes are removed first so only one remains, set to
                        // RecordingId: LoadDeviceData when the test replays records,
                        // SaveDeviceData when it records them. If the test details have no
                        // GraphicsQuality, SetAttributeValue with null removes that attribute.
                        configTask.SetAttributeValue(Parent.HasRecords ? "LoadDeviceData" : "SaveDeviceData", RecordingId);
                        configTask.SetAttributeValue("GraphicsQuality", Parent.TestDetails.Attribute("GraphicsQuality")?.Value);
                        configTask.SetAttributeValue("ReportElements", TestPurpose.GetReportElements(Parent.Purpose));
                    }
                }

                void UpdateTask()
                {
                    // Applies the same settings to the therapeutic task of the first segment that
                    // is not a config segment.
                    XElement task = xWorkout.Element("WorkoutTemplate").Elements("workoutSegment").FirstOrDefault(xWs => xWs.Attribute("Type").Value != "Config").Element("therapeuticTask");

                    task.Attribute("LoadDeviceData")?.Remove();
                    task.Attribute("SaveDeviceData")?.Remove();

                    task.SetAttributeValue(Parent.HasRecords ? "LoadDeviceData" : "SaveDeviceData", RecordingId);
                    task.SetAttributeValue("GraphicsQuality", Parent.TestDetails.Attribute("GraphicsQuality")?.Value);
                    task.SetAttributeValue("ReportElements", TestPurpose.GetReportElements(Parent.Purpose));
                }

                UpdateConfigTask();
                UpdateTask();
            }

            return new Workout(xWorkout);
        }

        async Task<bool> DoAllReferenceRecordsExist(ITestRunPathProvider testPathProvider)
        {
            // The files needed are those the test purpose reports on, plus both kinds of device
            // data.
            TestFiles reportElements = TestPurpose.GetReportElements(Parent.Purpose) | TestFiles.VrDeviceData | TestFiles.DeviceData;

            var report = new Report("Necessary reference files report for action " + testPathProvider.Id);

            try
            {
                var paths = testPathProvider.GetPaths(reportElements, true);
                // Polls up to 30 times at 500 ms, about 15 seconds, so files that appear late
                // still count; it returns true with a passed report as soon as all of them exist.
                for (int i = 0; i < 30; i++)
                {
                    if (paths.All(File.Exists))
                    {
                        report.AddLine($"All files exist", ReportComponentStatus.Passed);
                        Parent.Reports.Add(report);
                        return true;
                    }

                    await Task.Delay(500);
                }

                // After the last poll, only the paths still missing are listed in the failed
                // report.
                var missingPaths = paths.Where(path => !File.Exists(path)).ToList();

                report.AddFailedLine($"Some files missing:\n{string.Join("\n", missingPaths)}");
                Parent.Reports.Add(report);
                return false;
            }
            catch (Exception ex)
            {
                // On an exception no report is added; the error goes to the handler with the
                // provider's id and the check returns false.
                ExceptionHandler.Handle(ex, "DARRE(itrpp tpp)", testPathProvider.Id);
                return false;
            }
        }

        Task<bool> VerifyImage(ITestRunPathProvider testPathProvider, bool isReference)
        {
            return Task.Run(() =>
            {
                // When the test purpose does not include images, the check passes without looking
                // at any file.
                if (!TestPurpose.GetReportElements(Parent.Purpose).HasFlag(TestFiles.Image))
                    return true;

                try
                {
                    var imageVerifier = new ImageVerifier();

                    // isReference selects which image path the provider returns.
                    bool r = imageVerifier.Verify(testPathProvider.GetImagePath(isReference));
                    Parent.Reports.Add(imageVerifier.Report);
                    return r;
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Handle(ex, "VI()", testPathProvider.Id);
                    return false;
                }
            });
        }

        Task<bool> VerifyReferenceData(TherapeuticTask tt, ITestRunPathProvider testPathProvider)
        {
            return Task.Run(() =>
            {
                try
                {
                    var referenceVerifier = new ReferenceDataVerifier();

                    // The verifier checks the provider's paths for the purpose's report elements
                    // against the given therapeutic task. Its report is added whether it passes or
                    // not.
                    bool r = referenceVerifier.Verify(testPathProvider, TestPurpose.GetReportElements(Parent.Purpose), tt);
                    Parent.Reports.Add(referenceVerifier.Report);
                    return r;
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Handle(ex, "VRD()", testPathProvider.Id);
                    return false;
                }
            });
        }
    }
}
