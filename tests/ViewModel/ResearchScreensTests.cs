using System.Linq;
using Evvanor.Common;
using Evvanor.Common.Server;
using Evvanor.Common.Services;
using Evvanor.Tests.Business;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using Xunit;
using static Evvanor.Tests.ViewModel.ScreenTestHelpers;

namespace Evvanor.Tests.ViewModel
{
    /// <summary>
    /// The research screens over TherapistService and the hosted server, a therapist signed in from just behind the
    /// licence check. The test does the WPF host's part: a page a screen navigates to is opened after the screen's
    /// command, with the parameter the screen gave it; the patient selector answers with the patient.
    /// </summary>
    public class ResearchScreensTests : TherapistSessionTestBase
    {
        private readonly ScreenNavigationService pages = new ScreenNavigationService();
        private readonly INavigationService navigation;
        private readonly ITherapistService therapistService;
        private object pageParameter;

        public ResearchScreensTests()
        {
            navigation = pages;
            InstanceFactory.RegisterInstance<ITherapistService>(new TherapistService());
            therapistService = InstanceFactory.GetInstance<ITherapistService>();
            pages.SubPages["Views/ResearchManagerView.xaml"] = parameter => pageParameter = parameter;
            pages.SubPages["Views/ResearchGroupManagerView.xaml"] = parameter => pageParameter = parameter;
        }

        [Fact]
        public void A_research_is_created_on_the_research_screens_and_a_patient_is_added_to_its_group()
        {
            therapistService.CreatePatient(new Patient { ID = "patient1", FirstName = "Jana", LastName = "Novakova" }, ServerTypes.Local, TherapistId).Wait();
            var patient = therapistService.GetPatientLight("patient1").Result;
            pages.SubPages["Views/PatientSelectorView.xaml"] = parameter => ((PatientSelectorModel)parameter).Patient = patient;

            var researches = new ResearchViewModel(navigation, Dialogs, therapistService);
            researches.Initialize(null, "Manager");
            researches.AddResearchCommand.Execute(null);
            var manager = new ResearchManagerViewModel(navigation, Dialogs, therapistService);
            manager.Initialize(pageParameter);
            manager.ResearchName = "Balance study";
            manager.ResearchDescription = "Sway after stroke";
            manager.ResearchWormoutTemplate = new WorkoutTemplate("<WorkoutTemplate Name=\"Balance\" Description=\"\" />", null);
            manager.AddExecutionCommand.Execute(null);
            Dialogs.Answer = DialogResponse.Yes;
            manager.FinishCommnad.Execute(null);
            WaitUntil(() => !manager.IsBusy);
            Dialogs.Answer = DialogResponse.No;

            researches.Initialize(null, "Manager");
            WaitUntil(() => researches.FilteredResearches.Any());
            var research = Assert.Single(researches.FilteredResearches);
            Assert.Equal(("Balance study", "A", "Balance"), (research.Name, research.ResearchGroups.Single().Name, research.ResearchExecutions.Single().WorkoutTemplateName));

            researches.SelectResearchCommand.Execute(research);
            var preview = new ResearchManagerViewModel(navigation, Dialogs, therapistService);
            preview.Initialize(pageParameter, "Preview");
            preview.SelectedResearchGroup = preview.ResearchGroups.Single();
            preview.ManageMembersCommand.Execute(null);
            var groupManager = new ResearchGroupManagerViewModel(navigation, Dialogs, therapistService);
            groupManager.Initialize(pageParameter);
            WaitUntil(() => !groupManager.IsBusy);
            groupManager.AddPatientCommand.Execute(null);
            WaitUntil(() => groupManager.SelectedMember != null);

            var member = Assert.Single(groupManager.Members);
            Assert.Equal(("patient1", "A", true), (member.PatientId, member.GroupId, groupManager.IsSelectedMemberNewlyAdded));
            Assert.Equal("A", Assert.Single(therapistService.GetResearchMembersGroup(research.ID, "A").Result).GroupId);
        }

        [Fact]
        public void A_research_without_a_workout_template_is_not_committed()
        {
            var manager = new ResearchManagerViewModel(navigation, Dialogs, therapistService);
            manager.Initialize(new ResearchManagerModel(new Research()));
            manager.ResearchName = "Balance study";
            manager.ResearchDescription = "Sway after stroke";
            Dialogs.Answer = DialogResponse.Yes;

            manager.FinishCommnad.Execute(null);
            WaitUntil(() => !manager.IsBusy);

            Assert.Equal(new[] { "noWorkoutTemplate" }, Dialogs.Shown);
            Assert.Empty(therapistService.GetResearch(false).Result);
        }
    }
}
