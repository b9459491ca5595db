using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Evvanor.Common;
using Evvanor.Common.Server;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.WebServicesClient.Server;
using Xunit;
using EvvanorException = Evvanor.VR.Entities.EvvanorException;

namespace Evvanor.Tests.Business
{
    /// <summary>
    /// The sandbox: started for an admin by the server (the admin's password and subscription), then all in memory.
    /// </summary>
    public class SandboxTherapistServiceTests : TherapistSessionTestBase
    {
        private readonly SandboxTherapistService sandbox;

        public SandboxTherapistServiceTests()
        {
            sandbox = new SandboxTherapistService(InstanceFactory.GetInstance<IServer>(), Dialogs);
        }

        [Fact]
        public async Task StartsForTheAdminWhosePasswordTheServerChecks()
        {
            await Assert.ThrowsAsync<EvvanorException>(() => sandbox.CheckAdminPassword(AdminId, "WrongPass1"));
            Assert.Equal(new[] { "InvalidLoginOrPassword" }, Dialogs.Shown);
            await sandbox.CheckAdminPassword(AdminId, AdminPassword);

            await sandbox.InitializeSandbox(AdminId);

            Assert.Equal(AdminId, sandbox.LoggedInTherapist.Superior.ID);
            Assert.Equal(sandbox.LoggedInTherapist.ID, InstanceFactory.GetInstance<SessionInfo>().UserId);
            Assert.Same(sandbox.LoggedInTherapist, await sandbox.Login("any", "any"));
        }

        [Fact]
        public async Task PatientsNotesAndMessagesAreKeptInMemory()
        {
            await sandbox.InitializeSandbox(AdminId);
            await sandbox.CreatePatient(new Patient { ID = "patient1", FirstName = "Jana", LastName = "Novakova" }, ServerTypes.Local, sandbox.LoggedInTherapist.ID);
            var light = Assert.Single(await sandbox.GetPatientLights(sandbox.LoggedInTherapist.ID));
            Assert.Equal(("#patient1", "Jana"), (light.ID, (await sandbox.GetPatient(light.ID)).FirstName));

            var note = new Note { Created = new DateTime(2025, 3, 1), LastUpdate = new DateTime(2025, 3, 1), Text = "First" };
            await sandbox.CommitNote(light.ID, note);
            note.Text = "Edited";
            await sandbox.CommitNote(light.ID, note);
            Assert.Equal("Edited", Assert.Single(await sandbox.GetNotes(light.ID)).Text);

            await sandbox.SendMessage(light, "Well done");
            Assert.Equal("Well done", Assert.Single(await sandbox.GetMessages(light.ID, 10)).Text);
        }

        [Fact]
        public async Task TemplatesPlansAndResearchesAreKeptInMemory()
        {
            await sandbox.InitializeSandbox(AdminId);
            string therapistId = sandbox.LoggedInTherapist.ID;
            int templateId = await sandbox.CommitWorkoutTemplate(new WorkoutTemplate("<WorkoutTemplate Name=\"Legs\" Description=\"\" />", null), AdminId, therapistId);
            Assert.Equal("Legs", Assert.Single(await sandbox.GetWorkoutTemplates(AdminId, therapistId), t => t.Id == templateId).Name);

            var plan = new TrainingPlan(0, "<Summary />", null);
            plan.Elements.Add(new TrainingPlan.TrainingPlanElement(plan, 0, 0, new WorkoutTemplate("<WorkoutTemplate Name=\"Legs\" Description=\"\" />", null)));
            int planId = await sandbox.CommitTrainingPlan(plan, AdminId, therapistId);
            Assert.Equal("Legs", Assert.Single((await sandbox.GetTrainingPlan(planId, AdminId, therapistId)).Elements).WorkoutTemplate.Name);

            await sandbox.CreatePatient(new Patient { ID = "patient1", FirstName = "Jana", LastName = "Novakova" }, ServerTypes.Local, therapistId);
            long researchId = await sandbox.CommitResearch(new Research(0, "Balance study", "", "<WorkoutTemplate Name=\"Balance\" Description=\"\" />", "<groups><group name=\"A\" description=\"\" /></groups>", "<executions />", false));
            var light = await sandbox.GetPatientLight("#patient1");
            await sandbox.AddPatientToResearchGroup(researchId, "A", new ResearchMember { PatientId = light.ID }, light);

            Assert.Equal("Jana", Assert.Single(await sandbox.GetResearchMembersGroup(researchId, "A")).FirstName);
            Assert.Equal("Research", Assert.Single(await sandbox.GetActiveTherapistTasks(await sandbox.GetPatientLight(light.ID))).TaskType);
            await Assert.ThrowsAsync<EvvanorException>(() => sandbox.AddPatientToResearchGroup(researchId, "A", new ResearchMember { PatientId = light.ID }, light));
            Assert.Equal(new[] { "patientIsAlreadyAdded" }, Dialogs.Shown);
        }
    }
}
