using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Server;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.Tests.Business;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot.Series;
using Xunit;
using static Evvanor.Tests.ViewModel.ScreenTestHelpers;
using Entities = Evvanor.VR.Entities;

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
            pages.SubPages["Views/ResearchExecutionsSelectorView.xaml"] = parameter => pageParameter = parameter;
            pages.SubPages["Views/ResearchReportCategoriesView.xaml"] = parameter => pageParameter = parameter;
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
            Dialogs.AnsweredYes.Add("confirmCommitResearch");
            manager.FinishCommnad.Execute(null);
            WaitUntil(() => !manager.IsBusy);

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
        public void The_report_of_the_execution_a_member_did_shows_the_category_of_its_results()
        {
            var reports = ReportOfAMembersExecution("<statistic CategoryId='" + (int)StatisticCategories.CAT_BAL_COP_ML + "' Type='1' RepresentativeValue='45' ResourceId='cop1' />");

            Assert.Equal(StatisticCategories.CAT_BAL_COP_ML, Assert.Single(reports.Categories).CategoryType);
        }

        [Fact]
        public void The_raw_values_of_a_configuration_in_statistic_types_of_different_units_are_labelled_with_no_unit()
        {
            var reports = ReportOfAMembersExecution(
                "<statistic CategoryId='" + (int)StatisticCategories.GoNoGo + "' Type='" + (int)GoNoGoTestTypes.CorrectDecision + "' RepresentativeValue='80' />" +
                "<statistic CategoryId='" + (int)StatisticCategories.GoNoGo + "' Type='" + (int)GoNoGoTestTypes.SimpleReaction + "' RepresentativeValue='450' />");
            var category = Assert.Single(reports.Categories);
            var screen = new ResearchReportConfigViewModel(navigation, Dialogs, therapistService);
            screen.Initialize(new ResearchReportConfigModel(category.Clone(), reports.Model.Research, category.ComparableStatisticTypes.First().Configs.Single()));

            screen.IsRawModeSelected = true;

            Assert.Equal(new[] { "%", "ms" }, screen.StatisticTypes.Select(t => t.Unit).OrderBy(u => u));
            var labels = Assert.IsType<ColumnSeries>(Assert.Single(screen.PlotModel.Series)).LabelFormatString;
            Assert.DoesNotContain("%", labels);
            Assert.DoesNotContain("ms", labels);
        }

        /// <summary>
        /// The report categories screen of a research whose member did its execution with the statistics given, opened from the research's preview.
        /// </summary>
        private ResearchReportCategoriesViewModel ReportOfAMembersExecution(string statistics)
        {
            var research = new Research(0, "Balance study", "Sway after stroke", Template.ToString(),
                "<groups><group name=\"A\" description=\"\" /></groups>", "<executions><execution workoutTemplateName=\"Balance\" nextWorkoutDay=\"0\" /></executions>", false);
            research.ID = therapistService.CommitResearch(research).Result;
            therapistService.CreatePatient(new Patient { ID = "patient1", FirstName = "Jana", LastName = "Novakova" }, ServerTypes.Local, TherapistId).Wait();
            therapistService.AddPatientToResearchGroup(research.ID, "A", new ResearchMember { PatientId = "patient1" }, therapistService.GetPatientLight("patient1").Result).Wait();
            CommitResearchWorkout(research.ID, DateTime.Today.AddHours(-14), statistics);

            var preview = new ResearchManagerViewModel(navigation, Dialogs, therapistService);
            preview.Initialize(new ResearchManagerModel(therapistService.GetResearch(research.ID).Result), "Preview");
            preview.ViewReportsCommand.Execute(null);
            WaitUntil(() => pageParameter is ResearchExecutionsSelectorModel);
            var executions = new ResearchExecutionsSelectorViewModel(navigation, Dialogs, therapistService);
            executions.Initialize(pageParameter);
            Assert.True(Assert.Single(executions.ExecutionsPlaceHolders).IsSelected);
            executions.FinishCommand.Execute(null);
            WaitUntil(() => pageParameter is ResearchReportCategoriesModel);
            var reports = new ResearchReportCategoriesViewModel(navigation, Dialogs, therapistService);
            reports.Initialize(pageParameter);
            return reports;
        }

        /// <summary>The research's workout: one task.</summary>
        private static readonly XElement Template = XElement.Parse("<WorkoutTemplate Name='Balance' Description=''><workoutSegment Type='Main' HardwareType='KinectOne'>" +
            "<therapeuticTask TherapeuticTaskId='11' ControlModeId='2' Config='cfg1'><parameters Level='2' /></therapeuticTask></workoutSegment></WorkoutTemplate>");

        /// <summary>
        /// Plans a workout and commits what the patient panel sends for the research's first execution: one task with the statistics given.
        /// </summary>
        private void CommitResearchWorkout(long researchId, DateTime finished, string statistics)
        {
            var started = finished.AddMinutes(-5);
            var xResults = XElement.Parse(
                "<workout Id='1' TimeFinished='" + started.AddMinutes(5).Ticks + "' AvgAccuracy='80'><workoutSegment HardwareType='KinectOne'>" +
                "<therapeuticTask TherapeuticTaskId='11' TimeStarted='" + started.Ticks + "'>" +
                "<statistics Config='cfg1' ControlModeId='2' TimeFinished='" + started.AddMinutes(2).Ticks + "'><parameters Level='2' />" +
                statistics + "</statistics></therapeuticTask></workoutSegment></workout>");
            Server.storeWorkouts(new List<Entities.Workout> { new Entities.Workout(finished.Ticks, Template.ToString(), Guid.NewGuid(), AdminId, TherapistId) }, "patient1");
            var sent = WorkoutResultsGenerator.GenerateAsPatientPanel(xResults, Template, finished, 90, AdminId, TherapistId, "patient1", "Jana", "Novakova", new List<Resource>());
            sent.Descendants("Workout").Single().Add(new XAttribute("ResearchId", researchId), new XAttribute("ResearchExecutionIndex", 0));
            Assert.Equal("True", Server.CommitWorkoutResults(sent, VRConsts.ProtocolVersion).Value);
        }

        [Fact]
        public void A_research_without_a_workout_template_is_not_committed()
        {
            var manager = new ResearchManagerViewModel(navigation, Dialogs, therapistService);
            manager.Initialize(new ResearchManagerModel(new Research()));
            manager.ResearchName = "Balance study";
            manager.ResearchDescription = "Sway after stroke";
            Dialogs.AnsweredYes.Add("confirmCommitResearch");

            manager.FinishCommnad.Execute(null);
            WaitUntil(() => !manager.IsBusy);

            Assert.Equal(new[] { "noWorkoutTemplate" }, Dialogs.Shown);
            Assert.Empty(therapistService.GetResearch(false).Result);
        }
    }
}
