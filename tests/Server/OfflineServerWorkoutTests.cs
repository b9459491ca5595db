using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.VR.Entities;
using Xunit;

namespace Evvanor.Tests.Server
{
    public class OfflineServerWorkoutTests : OfflineServerWorkoutTestBase
    {
        [Fact]
        public void WorkoutsAreCommittedGetResultsAnalysisAndResourcesAreListedAndRemovedAnUnknownWorkoutIsRefused()
        {
            var planned = DateTime.Now.AddHours(-2);
            long workoutId = PlanWorkout(planned);
            long taskStarted = planned.AddMinutes(5).Ticks;
            Assert.Equal("True", Server.CommitWorkoutResults(ResultsOf(workoutId, planned.AddMinutes(30), taskStarted), VRConsts.ProtocolVersion).Value);

            var done = Server.GetWorkoutCompleted(PatientId, workoutId, TherapistSession);
            Assert.Single(CompressionUtility.Unzip(done.xResults).Descendants("therapeuticTask"));
            Assert.Equal(new byte[] { 1, 2, 3 }, Server.GetResource(PatientId, workoutId, "shot1", TherapistSession));
            Assert.Equal(workoutId, Server.GetWorkoutsFromTo(PatientId, planned.AddHours(-1), planned.AddHours(1), TherapistSession).Single().ID);
            Assert.Equal(PatientId, Server.GetWorkoutsCompleted(AdminId, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1), TherapistSession).Single().PatientID);
            Assert.Single(Server.getPatientResults(PatientId));

            // The analysis of the therapeutic task adds its outcome to the results and completes the therapist's analysis task.
            var results = new List<List<string>> { new List<string> { "7", "55", "0" } };
            Server.commitAnalysisResults(results, new XElement("meta"), PatientId, workoutId, taskStarted, taskStarted, taskStarted + 1, "cfg", 7, 1, "hw", "l1", 2, 0, 0);
            var analysed = CompressionUtility.Unzip(Scalar($"SELECT xResults FROM Workouts WHERE TimePlanned = {workoutId}"));
            Assert.Equal("55", (string)analysed.Element("CAT_2").Element("ST_7").Element("CFG_cfg").Element("v"));
            Assert.NotEqual(0, Server.GetTherapistTask(AdminId, taskStarted, TherapistSession).TimeFinished);

            Server.RemoveWorkout(TherapistId, PatientId, workoutId, TherapistSession);
            Assert.Empty(Server.GetWorkoutsFromTo(PatientId, planned.AddHours(-1), planned.AddHours(1), TherapistSession));
            var fault = Assert.Throws<FaultException>(() => Server.GetWorkoutCompleted(PatientId, workoutId, TherapistSession));
            Assert.Equal(EvvanorExceptionType.WorkoutIDDoesntExist, EvvanorException.GetEvvanorExceptionTypeFromFaultException(fault));
        }

        [Fact]
        public void WithoutASentinelKeyThePatientIsNotGivenAndNoWorkoutIsSaved()
        {
            var workout = new Workout(DateTime.Now.Ticks, "<WorkoutTemplate />", Guid.NewGuid(), AdminId, TherapistId);
            var refusals = new[]
            {
                Assert.Throws<FaultException>(() => Server.GetPatient(PatientId, AdminId, TherapistSession)),
                Assert.Throws<FaultException>(() => Server.CommitWorkouts(new List<Workout> { workout }, PatientId, TherapistSession)),
                Assert.Throws<FaultException>(() => Server.CommitAnalysisResults(new List<List<string>>(), new XElement("meta"), PatientId, workout.ID, 1, 1, 2, "cfg", 7, 1, "hw", "l1", 2, 0, 0, TherapistSession)),
            };

            Assert.Equal(new[] { EvvanorExceptionType.NotPresent, EvvanorExceptionType.WorkoutSaveDeniedBySecurityCheck, EvvanorExceptionType.WorkoutSaveDeniedBySecurityCheck },
                refusals.Select(f => EvvanorException.GetEvvanorExceptionTypeFromFaultException(f)).ToArray());
            Assert.Equal("0", Scalar("SELECT COUNT(*) FROM Workouts"));
        }
    }
}
