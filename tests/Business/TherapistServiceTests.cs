using System;
using System.Linq;
using System.Threading.Tasks;
using Evvanor.Common.Server;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.WebServicesClient.Server;
using Xunit;
using EvvanorException = Evvanor.VR.Entities.EvvanorException;

namespace Evvanor.Tests.Business
{
    public class TherapistServiceTests : TherapistSessionTestBase
    {
        private readonly TherapistService service;

        public TherapistServiceTests()
        {
            service = new TherapistService();
        }

        [Fact]
        public async Task SignInIsRefusedWithoutTheLicenceKeyTheSessionBehindItKnowsThePassword()
        {
            await Assert.ThrowsAsync<EvvanorException>(() => service.Login(TherapistId, TherapistPassword));
            Assert.Equal(new[] { "operationFailedDoYouWantToTryAgain" }, Dialogs.Shown);

            Assert.True(await service.CheckTherapistPassword(TherapistPassword));
            Assert.False(await service.CheckTherapistPassword("WrongPass1"));
        }

        [Fact]
        public async Task WorkoutTemplatesAreCommittedListedAndRemoved()
        {
            var template = new WorkoutTemplate("<WorkoutTemplate Name=\"Balance\" Description=\"\" />", null);
            int id = await service.CommitWorkoutTemplate(template, AdminId, TherapistId);

            Assert.Equal("Balance", (await service.GetWorkoutTemplates(AdminId, TherapistId)).Single(t => t.Id == id).Name);
            await service.RemoveWorkoutTemplate(id, AdminId, TherapistId);
            Assert.DoesNotContain(await service.GetWorkoutTemplates(AdminId, TherapistId), t => t.Id == id);
        }

        [Fact]
        public async Task TheProducersWorkoutTemplatesReachTheClient()
        {
            var templates = await service.GetWorkoutTemplates("", "");

            Assert.Equal(9, templates.Count);
            Assert.Equal(new[] { 11, 12 }, templates.Single(t => t.Name == "Global workout template 3").Segments.Single().Tasks.Select(t => t.Id));
        }

        [Fact]
        public async Task PatientsAreCreatedAndListedTheReadGuardedByTheKeyIsRefused()
        {
            await service.CreatePatient(new Patient { ID = "patient1", FirstName = "Jana", LastName = "Novakova" }, ServerTypes.Local, TherapistId);

            Assert.Equal(("Jana", TherapistId), ((await service.GetPatientLight("patient1")).FirstName, await service.GetPatientAssignedTherapistId("patient1")));
            await Assert.ThrowsAsync<EvvanorException>(() => service.GetPatient("patient1"));
            Assert.Equal(new[] { "operationFailedDoYouWantToTryAgain" }, Dialogs.Shown);
        }

        [Fact]
        public async Task TrainingPlansKeepTheirWorkoutTemplatesByWeekAndDay()
        {
            var plan = new TrainingPlan(0, "<Summary Name=\"Two weeks\" />", null);
            plan.Elements.Add(new TrainingPlan.TrainingPlanElement(plan, 1, 0, new WorkoutTemplate("<WorkoutTemplate Name=\"Legs\" Description=\"\" />", null)));
            int id = await service.CommitTrainingPlan(plan, AdminId, TherapistId);

            var element = Assert.Single((await service.GetTrainingPlan(id, AdminId, TherapistId)).Elements);
            Assert.Equal((1, 0, "Legs"), (element.WeekIndex, element.InWeekIndex, element.WorkoutTemplate.Name));
            await service.RemoveTrainingPlan(id, AdminId, TherapistId);
            Assert.DoesNotContain(await service.GetTrainingPlans(AdminId, TherapistId), p => p.ID == id);
        }

        [Fact]
        public async Task NotesOnAPatientAreCommittedReadAndRemoved()
        {
            var note = new Note { Created = new DateTime(2025, 3, 1, 9, 0, 0), LastUpdate = new DateTime(2025, 3, 1, 9, 0, 0), Text = "Knee better" };
            await service.CommitNote("patient1", note);

            Assert.Equal("Knee better", Assert.Single(await service.GetNotes("patient1")).Text);
            await service.RemoveNote("patient1", note);
            Assert.Empty(await service.GetNotes("patient1"));
        }

        [Fact]
        public async Task MessagesToAPatientAreSentAndRead()
        {
            await service.CreatePatient(new Patient { ID = "patient1", FirstName = "Jana", LastName = "Novakova" }, ServerTypes.Local, TherapistId);
            await service.SendMessage(await service.GetPatientLight("patient1"), "Well done");

            var message = Assert.Single(await service.GetMessages("patient1", 10));
            Assert.Equal(("Well done", UserType.Therapist, "Jana Novakova"), (message.Text, message.SenderType, message.ReciverName));
        }

        [Fact]
        public async Task ResearchesGetMembersAndAreArchivedAndRestored()
        {
            var research = new Research(0, "Balance study", "", "<WorkoutTemplate Name=\"Balance\" Description=\"\" />", "<groups><group name=\"A\" description=\"\" /></groups>", "<executions />", false);
            long id = await service.CommitResearch(research);

            await service.CreatePatient(new Patient { ID = "patient1", FirstName = "Jana", LastName = "Novakova" }, ServerTypes.Local, TherapistId);
            await service.AddPatientToResearchGroup(id, "A", new ResearchMember { PatientId = "patient1" }, await service.GetPatientLight("patient1"));

            var member = Assert.Single(await service.GetResearchMembersGroup(id, "A"));
            Assert.Equal(("patient1", "A"), (member.PatientId, member.GroupId));
            Assert.Equal("A", (await service.GetResearch(id)).ResearchGroups.Single().Name);
            await service.ArchiveResearch(id);
            Assert.DoesNotContain(await service.GetResearch(false), r => r.ID == id);
            await service.RestoreResearch(id);
            Assert.Contains(await service.GetResearch(false), r => r.ID == id);
        }
    }
}
