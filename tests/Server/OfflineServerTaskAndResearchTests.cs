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
    public class OfflineServerTaskAndResearchTests : OfflineServerWorkoutTestBase
    {
        [Fact]
        public void TheAnalysisTaskOfAFinishedWorkoutIsListedGotAndRemovedAnUnknownTaskIsNotRemoved()
        {
            var planned = DateTime.Now.AddHours(-2);
            long workoutId = PlanWorkout(planned);
            long taskId = planned.AddMinutes(5).Ticks;
            Server.CommitWorkoutResults(ResultsOf(workoutId, planned.AddMinutes(30), taskId), VRConsts.ProtocolVersion);

            var task = Server.GetTherapistTasks(AdminId, planned, DateTime.Now, TherapistId, TherapistSession).Single();
            Assert.Equal(taskId, task.ID);
            Assert.Equal(workoutId, (long)XElement.Parse(task.xData).Attribute("WorkoutId"));
            Assert.Equal(task.xData, Server.GetTherapistTask(AdminId, taskId, TherapistSession).xData);
            Assert.Equal(taskId, Server.GetTherapistTasksByIds(new List<long> { taskId }, AdminId, TherapistSession).Single().ID);
            Assert.Equal(new[] { taskId }, Server.GetPatientLight(AdminId, PatientId, TherapistSession).ActiveTherapistTasks);

            Assert.True(Server.RemoveTherapistTask(AdminId, taskId, TherapistSession));
            Assert.Null(Server.GetTherapistTask(AdminId, taskId, TherapistSession));
            Assert.False(Server.RemoveTherapistTask(AdminId, taskId, TherapistSession));
        }

        [Fact]
        public void AResearchKeepsItsGroupsMembersExecutionsSummariesAndResultsAPatientIsNotAddedTwice()
        {
            var research = new Research(0, "Balance", "Two executions", "<WorkoutTemplate><therapeuticTask /></WorkoutTemplate>",
                "<groups><group id=\"G1\" /></groups>", "<executions><execution nextWorkoutDay=\"7\" /></executions>", false);
            research.ID = Server.CommitResearch(research, AdminId, TherapistSession);
            research.Name = "Balance 2";
            Server.CommitResearch(research, AdminId, TherapistSession);
            Server.ArchiveResearch(AdminId, research.ID, TherapistSession);
            Assert.Empty(Server.GetResearch(AdminId, false, TherapistSession));
            Server.RestoreResearch(AdminId, research.ID, TherapistSession);
            Assert.Equal("Balance 2", Server.GetResearch(AdminId, false, TherapistSession).Single().Name);
            Assert.Equal(research.xGroups, Server.GetSingleResearch(AdminId, research.ID, TherapistSession).xGroups);

            // The patient joins group G1 and does the first execution: its summary is kept and the second execution is planned.
            Server.ResearchAddPatient(AdminId, TherapistId, research.ID, "G1", PatientId, TherapistSession);
            var planned = DateTime.Now.AddHours(-2);
            long workoutId = PlanWorkout(planned);
            long taskStarted = planned.AddMinutes(5).Ticks;
            var results = ResultsOf(workoutId, planned.AddMinutes(30), taskStarted);
            results.Descendants("Workout").Single().Add(new XAttribute("ResearchId", research.ID), new XAttribute("ResearchExecutionIndex", 0));
            Server.CommitWorkoutResults(results, VRConsts.ProtocolVersion);
            Assert.Equal("G1", Server.GetResearchResults(AdminId, research.ID, TherapistSession).Single().GroupId);
            var tasks = ServersStaticHelpers.GetAllTaskIdsForResearchMember(Server.GetResearchMembers(AdminId, research.ID, "G1", TherapistSession).Single().xTasks);
            Assert.Equal(2, tasks.Count);

            // The therapist completes the second execution by another workout.
            long secondWorkoutId = PlanWorkout(planned.AddMinutes(40));
            Server.CommitWorkoutResults(ResultsOf(secondWorkoutId, planned.AddMinutes(60), planned.AddMinutes(45).Ticks), VRConsts.ProtocolVersion);
            Assert.True(Server.CompleteResearchTherapistTask(AdminId, tasks[1], PatientId, secondWorkoutId, DateTime.UtcNow, TherapistSession));
            Assert.Equal(new[] { 0, 1 }, Server.GetResearchResults(AdminId, research.ID, TherapistSession).Select(s => s.ExecutionIndex).OrderBy(i => i));

            // The analysis of the first execution's therapeutic task reaches its research results.
            var outcome = new List<List<string>> { new List<string> { "7", "55", "0" } };
            Server.commitAnalysisResults(outcome, new XElement("meta"), PatientId, workoutId, taskStarted, taskStarted, taskStarted + 1, "cfg", 7, 1, "hw", "l1", 2, research.ID, 0);
            var first = Server.GetResearchResults(AdminId, research.ID, TherapistSession).Single(s => s.ExecutionIndex == 0);
            Assert.NotNull(CompressionUtility.Unzip(first.xResultsSummary).Element("CAT_2"));

            var fault = Assert.Throws<FaultException>(() => Server.ResearchAddPatient(AdminId, TherapistId, research.ID, "G1", PatientId, TherapistSession));
            Assert.Equal(EvvanorExceptionType.PatientAlreadyParticipatesInResearch, EvvanorException.GetEvvanorExceptionTypeFromFaultException(fault));

            Server.ResearchRemovePatient(AdminId, research.ID, PatientId, TherapistSession);
            Assert.Empty(Server.GetResearchMembers(AdminId, research.ID, "G1", TherapistSession));
            Assert.Empty(Server.GetResearchResults(AdminId, research.ID, TherapistSession));
        }
    }
}
