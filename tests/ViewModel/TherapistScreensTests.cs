using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Tests.Business;
using Evvanor.Common.Server;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Business.Shared;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.Shared.Agreements;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WorkoutGeneratorCode;
using Xunit;
using static Evvanor.Tests.ViewModel.ScreenTestHelpers;

namespace Evvanor.Tests.ViewModel
{
    /// <summary>
    /// The therapist's screens from just behind the licence check, over the hosted server: the services come from
    /// InstanceFactory as the login registers them, and the sub-pages the user fills in are played by the test.
    /// </summary>
    public class TherapistScreensTests : TherapistSessionTestBase
    {
        private readonly ScreenNavigationService navigation = new ScreenNavigationService();
        private readonly ITherapistService therapistService;
        private readonly string settingsFolder = Path.Combine(Path.GetTempPath(), "evvanor-screens-" + Guid.NewGuid().ToString("N"));

        public TherapistScreensTests()
        {
            // A small task, control-mode and device database, registered as the program's start registers the XML databases.
            InstanceFactory.RegisterInstance(new XDocument(new XElement("TherapeuticTasks",
                Task(10, "Game"), Task(11, "Game"))), InstanceFactoryElements.TherapeuticTasks.ToString());
            InstanceFactory.RegisterInstance(XDocument.Parse(
                "<ControlModes><ControlMode id=\"1\"><Info><Friendliness>10</Friendliness><Difficulty>1</Difficulty><CognitiveDifficulty>1</CognitiveDifficulty></Info>" +
                "<CompatibleDevices><Touch /></CompatibleDevices></ControlMode></ControlModes>"), InstanceFactoryElements.ControlMode.ToString());
            InstanceFactory.RegisterInstance(XDocument.Parse("<Devices><Device id=\"Touch\" /></Devices>"), InstanceFactoryElements.Devices.ToString());

            InstanceFactory.RegisterInstance<INavigationService>(navigation);
            InstanceFactory.RegisterType<ITherapistService, TherapistService>();
            InstanceFactory.RegisterInstance<ISettingsService>(SettingsService.GetSettingsServiceForTests(InstanceFactory.GetInstance<ISharedService>(), settingsFolder));
            InstanceFactory.RegisterType<ITradeService, TradeService>();
            InstanceFactory.RegisterInstance(UnitSystems.Metric);
            therapistService = InstanceFactory.GetInstance<ITherapistService>();
        }

        private static XElement Task(int id, string type)
        {
            return new XElement("TherapeuticTask", new XAttribute("id", id), new XAttribute("type", type), new XAttribute("playerMode", "SinglePlayer"),
                new XAttribute("cognitiveDifficulty", 1), new XAttribute("physicalDifficulty", 1), new XAttribute("friendliness", 60),
                new XElement("Categories", new XElement("Category", new XAttribute("id", 1))),
                new XElement("ControlModes", new XElement("ControlMode", new XAttribute("id", 1), new XElement("Hardware", new XElement("Touch", new XAttribute("friendliness", 50))))),
                new XElement("LevelsCollection", new XElement("Levels", new XAttribute("id", "default"), new XElement("Level", new XElement("Duration", 60)))));
        }

        /// <summary>The generator page's part: a workout of the task database's games on the touch screen.</summary>
        private static WorkoutTemplate Generate()
        {
            var device = new Device(HardwareType.Touch);
            var taskPresenters = new[] { 10, 11 }.Select(id => new TherapeuticTaskPresenter(id, device)).ToList();
            taskPresenters.ForEach(p => p.UpdateWeight(1, 1));
            var controlModePresenters = ControlModePresenter.Get(taskPresenters, new List<ControlModesFilter>(), 1, 1, device);
            return new WorkoutGenerator(controlModePresenters, taskPresenters, device, 2, 1, 5, 1, 5, 30, "Generated").Generate();
        }

        private PatientsViewModel PatientsScreen()
        {
            var screen = new PatientsViewModel(navigation, Dialogs, InstanceFactory.GetInstance<ISharedService>(), InstanceFactory.GetInstance<ISettingsService>(),
                therapistService, InstanceFactory.GetInstance<ITrainingRoomService>(), InstanceFactory.GetInstance<ITradeService>());
            screen.Initialize(null);
            WaitUntil(() => !screen.IsBusy);
            return screen;
        }

        [Fact]
        public async Task ThePatientsListAsksForThePatientLightsWhichTheLicenceCheckRefuses()
        {
            await therapistService.CreatePatient(new Patient { ID = "patient1", FirstName = "Jana", LastName = "Novakova" }, ServerTypes.Local, TherapistId);

            var screen = PatientsScreen();

            WaitUntil(() => Dialogs.Shown.Contains("operationFailedDoYouWantToTryAgain") && !screen.IsBusy);
            Assert.Empty(screen.Patients);
        }

        [Fact]
        public async Task InTheSandboxAPatientAddedThroughThePatientManagerIsListedAndGetsANote()
        {
            // The sandbox as the login starts it for the admin: all in memory, behind no licence check.
            InstanceFactory.RegisterType<ITherapistService, SandboxTherapistService>();
            var sandbox = (SandboxTherapistService)InstanceFactory.GetInstance<ITherapistService>();
            await sandbox.RegisterRealServers();
            await sandbox.InitializeSandbox(AdminId);
            InstanceFactory.RegisterInstance(new AgreementsPresenter());
            string language = null;
            navigation.SubPages["Views/PatientManagerView.xaml"] = p =>
            {
                var manager = new PatientManagerViewModel(navigation, Dialogs, sandbox, InstanceFactory.GetInstance<ITradeService>(), InstanceFactory.GetInstance<ISharedService>());
                manager.Initialize(p, "Create");
                WaitUntil(() => !manager.IsBusy);
                ((PatientManagerModel)p).PatientToManage.FirstName = "Petr";
                ((PatientManagerModel)p).PatientToManage.LastName = "Svoboda";
                ((PatientManagerModel)p).PatientToManage.Country = "CZ";
                ((PatientManagerModel)p).PatientAgreementsAcceptanceModel.AcceptanceWay = PatientAcceptanceWays.Later;
                manager.CommitPatientCommand.Execute(null);
                language = ((PatientManagerModel)p).PatientToManage.Language;
            };
            navigation.SubPages["SharedViews/AddNoteView.xaml"] = p => ((AddNoteModel)p).Note = new Note { Created = DateTime.Now, LastUpdate = DateTime.Now, Text = "Knee better" };
            var screen = new PatientsViewModel(navigation, Dialogs, InstanceFactory.GetInstance<ISharedService>(), InstanceFactory.GetInstance<ISettingsService>(),
                sandbox, InstanceFactory.GetInstance<ITrainingRoomService>(), InstanceFactory.GetInstance<ITradeService>());
            screen.Initialize(null);
            WaitUntil(() => !screen.IsBusy);

            screen.AddPatientCommand.Execute(null);
            WaitUntil(() => screen.Patients.Any() && screen.SelectedPatient != null);
            Assert.Equal(("Petr", "Svoboda", "en"), (screen.Patients.Single().FirstName, screen.SelectedPatient.LastName, language));

            screen.AddNoteCommand.Execute(null);
            WaitUntil(() => !screen.IsLoadingNotes && screen.NotesAboutSelectedPatient.Any());
            Assert.Equal("Knee better", screen.NotesAboutSelectedPatient.Single().Text);
            Assert.Empty(Dialogs.Shown);
        }

        [Fact]
        public async Task APatientOfNoTherapistIsConnectedToTheInstitutionOnce()
        {
            await therapistService.CreatePatient(new Patient { ID = "patient2", Password = "PatientPass1", FirstName = "Eva", LastName = "Mala" }, ServerTypes.Local, null);
            var model = new AddPatientConnectionModel();
            var screen = new AddPatientConnectionViewModel(navigation, Dialogs, therapistService);
            screen.Initialize(model);
            WaitUntil(() => screen.SelectedTherapist != null);
            screen.PatientLogin = "patient2";
            screen.Password = SymmetricEncryptor.Encrypt("PatientPass1");

            screen.FinishCommand.Execute(null);
            WaitUntil(() => !screen.IsBusy);
            Assert.Equal(("patient2", TherapistId), (model.PatientLightToConnect.ID, model.PatientLightToConnect.AssignedTherapistId));

            screen.FinishCommand.Execute(null);
            WaitUntil(() => !screen.IsBusy);
            Assert.Equal(new[] { "connectionExists" }, Dialogs.Shown);
        }

        [Fact]
        public void TheHomeSubscriptionScreenAsksForTheDaysTheAdminHasLeft()
        {
            var therapist = therapistService.LoggedInTherapist;
            therapist.Superior.HomeSubscriptionDaysLeft = 30;
            var screen = new TransferHomeSubscriptionViewModel(navigation, Dialogs, therapistService, InstanceFactory.GetInstance<ITradeService>(), null);
            screen.Initialize(new TransferHomeSubscriptionModel(new Patient { ID = "patient1" }, therapist));
            WaitUntil(() => therapist.Superior.HomeSubscriptionDaysLeft == 0);

            Assert.ThrowsAny<System.ServiceModel.FaultException>(() => InstanceFactory.GetInstance<IServer>().GetAdminHomeSubscriptionDaysLeft("nobody", InstanceFactory.GetInstance<SessionInfo>()));
        }

        [Fact]
        public async Task AGeneratedWorkoutIsSavedAsTheTherapistsTemplate()
        {
            navigation.SubPages["Views/TemplateNameChangeView.xaml"] = p => ((TemplateNameChangeModel)p).Name = "Balance";
            var screen = new WorkoutTemplateViewModel(navigation, Dialogs, therapistService, InstanceFactory.GetInstance<ITrainingRoomService>());
            screen.Initialize(new WorkoutTemplateModel(Generate(), PatientPanelInstance.UnspecifiedOfflineInstance, UserType.Therapist, TherapistId),
                "EditAndSaveState");

            screen.CommitAsTherapistWorkoutTemplateCommand.Execute(null);
            WaitUntil(() => Dialogs.Shown.Contains("theCopyOfThisWorkoutTemplateHasBeenSuccessfullySavedInYOURWorkou"));

            var saved = (await therapistService.GetWorkoutTemplates(AdminId, TherapistId)).Single(t => t.Name == "Balance");
            Assert.Equal(new[] { 10, 11 }, saved.Segments.Single().Tasks.Select(t => t.Id).Distinct().OrderBy(id => id));
        }

        [Fact]
        public async Task AGeneratedWorkoutIsPlannedInTheFirstWeekOfANewTrainingPlan()
        {
            navigation.SubPages["Views/WorkoutGeneratorView.xaml"] = p => ((WorkoutGeneratorViewModel.WorkoutGeneratorModel)p).GeneratedWorkoutTemplate = Generate();
            navigation.SubPages["Views/TrainingPlanRenameView.xaml"] = p => ((TrainingPlanRenameModel)p).TrainingPlanName = "Four weeks";
            var screen = new TrainingPlanViewModel(navigation, Dialogs, therapistService);
            screen.Initialize(new TrainingPlanModel(PatientPanelInstance.UnspecifiedOfflineInstance, new TrainingPlan(), UserType.Therapist), "EditAndSaveState");

            screen.TrainingPlanElements[1].IsSelected = true;
            screen.AddWorkoutTemplatesCommand.Execute(null);
            screen.CommitAsTherapistCommand.Execute(null);
            WaitUntil(() => !screen.IsBusy && navigation.Pages.Contains("Views/TrainingPlanRenameView.xaml"));

            WaitUntil(() => therapistService.GetTrainingPlans(AdminId, TherapistId).Result.Any());
            var plan = (await therapistService.GetTrainingPlans(AdminId, TherapistId)).Single();
            var element = (await therapistService.GetTrainingPlan(plan.ID, AdminId, TherapistId)).Elements.Single();
            Assert.Equal((0, 1, "Generated"), (element.WeekIndex, element.InWeekIndex, element.WorkoutTemplate.Name));
        }

        public override void Dispose()
        {
            base.Dispose();
            if (Directory.Exists(settingsFolder))
            {
                Directory.Delete(settingsFolder, true);
            }
        }
    }
}
