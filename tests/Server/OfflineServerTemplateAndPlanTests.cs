using System;
using System.Linq;
using System.ServiceModel;
using Evvanor.Common;
using Evvanor.VR.Entities;
using Xunit;

namespace Evvanor.Tests.Server
{
    public class OfflineServerTemplateAndPlanTests : OfflineServerTestBase
    {
        [Fact]
        public void WorkoutTemplatesOfTherapistAdminAndProducerAreCommittedListedAndRemovedATooNewPatientPanelIsRefused()
        {
            int id = Server.CommitWorkoutTemplate(new WorkoutTemplate(0, "<WorkoutTemplate Name=\"legs\" />"), AdminId, TherapistId, TherapistSession);
            Assert.Equal(id, Server.CommitWorkoutTemplate(new WorkoutTemplate(id, "<WorkoutTemplate Name=\"arms\" />"), AdminId, TherapistId, TherapistSession));
            Server.CommitWorkoutTemplate(new WorkoutTemplate(0, "<WorkoutTemplate Name=\"clinic\" />"), AdminId, "", TherapistSession);

            Assert.Equal("<WorkoutTemplate Name=\"arms\" />", Server.GetWorkoutTemplate(id, AdminId, TherapistId, TherapistSession).xBody);
            Assert.Equal(new[] { id }, Server.GetWorkoutTemplates(AdminId, TherapistId, TherapistSession).Select(t => t.Id));
            Assert.Contains("clinic", Server.GetWorkoutTemplates(AdminId, "", TherapistSession).Single().xBody);
            Assert.Contains("clinic", Server.GetWorkoutTemplatesForPatientPanel(AdminId, Guid.NewGuid(), VRConsts.ProtocolVersion).Element("WT").Value);
            Assert.Equal(9, Server.GetWorkoutTemplates("", "", TherapistSession).Count);

            Server.RemoveWorkoutTemplate(id, AdminId, TherapistId, TherapistSession);
            Assert.Empty(Server.GetWorkoutTemplates(AdminId, TherapistId, TherapistSession));

            // A patient panel newer than the server is told so.
            Assert.Equal(EvvanorExceptionType.TooNewClient.ToString(), Server.GetWorkoutTemplatesForPatientPanel(AdminId, Guid.NewGuid(), VRConsts.ProtocolVersion + 1).Value);
        }

        [Fact]
        public void TrainingPlansAreCommittedUpdatedListedAndRemovedAnOldClientIsRefused()
        {
            int id = Server.CommitTrainingPlan(new TrainingPlan(0, "<Summary Weeks=\"2\" />", "<Plan />"), AdminId, TherapistId, TherapistSession);
            Assert.Equal(id, Server.CommitTrainingPlan(new TrainingPlan(id, "<Summary Weeks=\"3\" />", "<Plan />"), AdminId, TherapistId, TherapistSession));

            Assert.Equal("<Summary Weeks=\"3\" />", Server.GetTrainingPlan(id, AdminId, TherapistId, TherapistSession).xSummary);
            Assert.Equal(new[] { id }, Server.GetTrainingPlans(AdminId, TherapistId, TherapistSession).Select(p => p.ID));

            Server.RemoveTrainingPlan(id, AdminId, TherapistId, TherapistSession);
            Assert.Null(Server.GetTrainingPlan(id, AdminId, TherapistId, TherapistSession));

            var old = SessionOf(Therapist);
            old.ProtocolVer--;
            var fault = Assert.Throws<FaultException>(() => Server.GetTrainingPlans(AdminId, TherapistId, old));
            Assert.Equal(EvvanorExceptionType.TooOldClient, EvvanorException.GetEvvanorExceptionTypeFromFaultException(fault));
        }
    }
}
