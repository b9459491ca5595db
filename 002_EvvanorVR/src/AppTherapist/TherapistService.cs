using Evvanor.Common;
using Evvanor.Common.Server;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Business.Shared;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Evvanor.VR.Business.AppTherapist
{
    /// <summary>
    /// The therapist's operations on the servers: the main server the therapist logged in to (the registered IServer,
    /// or the local server for a local-only therapist) and, while that one is online, the local server as the companion.
    /// Each call sends the session registered at the login; a failed call shows its error and offers to try again.
    /// </summary>
    public class TherapistService : ITherapistService
    {
        private readonly IDialogService dialogService;

        public TherapistService()
            : this(InstanceFactory.GetInstance<IServer>(), InstanceFactory.GetInstance<IDialogService>())
        {
        }

        public TherapistService(IServer server, IDialogService dialogService)
        {
            MainServer = server;
            this.dialogService = dialogService;
        }

        public IServer MainServer { get; private set; }
        public IServer CompanionServer { get; private set; }
        public bool IsServerOnline { get; private set; }
        public bool IsServerOffline { get; private set; }

        /// <summary>
        /// The therapist of the session (registered in InstanceFactory by the login).
        /// </summary>
        public Therapist LoggedInTherapist => InstanceFactory.GetInstance<Therapist>();

        private string AdminId => LoggedInTherapist.AdminID;
        private string TherapistId => LoggedInTherapist.ID;
        private static SessionInfo Session => InstanceFactory.GetInstance<SessionInfo>();

        #region Login and therapists
        public async Task<Therapist> Login(string login, string password)
        {
            return await Call(async () =>
            {
                bool isServerOnline, isServerOffline;
                IServer mainServer, companionServer;
                Therapist therapist;
                (mainServer, companionServer, isServerOnline, isServerOffline, therapist) = await TherapistServiceHelpers.LoginAndRegisterNecessaryServers(login, password);
                (MainServer, CompanionServer, IsServerOnline, IsServerOffline) = (mainServer, companionServer, isServerOnline, isServerOffline);
                therapist.Superior = InstanceFactory.GetInstance<Admin>();
                InstanceFactory.RegisterInstance(therapist);
                return therapist;
            }, "Login", "L(s l, s p)", ServiceFaults.HandleFault(EvvanorExceptionType.InvalidLoginOrPassword, "InvalidLoginOrPassword"), login);
        }

        public async Task RefreshAdmin()
        {
            await Call(async () =>
            {
                Admin admin = await MainServer.GetAdminAsync(AdminId, Session);
                InstanceFactory.RegisterInstance(admin);
                LoggedInTherapist.Superior = admin;
                if (CompanionServer != null)
                {
                    try
                    {
                        InstanceFactory.RegisterInstance(await CompanionServer.GetAdminAsync(AdminId, InstanceFactory.GetInstance<SessionInfo>("WS")), "WS");
                    }
                    catch
                    {
                    }
                }
                return admin;
            }, nameof(RefreshAdmin), "RA()");
        }

        public async Task<bool> CheckTherapistPassword(string password)
        {
            return await Call(() => MainServer.CheckTherapistPasswordAsync(TherapistId, password, Session), "EnterPassword", "CTP(s p)");
        }

        public async Task<ObservableCollection<ActivityLogMessage>> GetActivityLog(UserType performer, string userId, DateTime from, DateTime to)
        {
            return await Call(() => MainServer.GetActivityLogMessagesAsync(performer, userId, from, to, Session), nameof(GetActivityLog), "GAL(UT p, s u, D f, D t)", performer, userId, from, to);
        }

        public async Task<ObservableCollection<ActivityLogMessage>> GetActivityLog(DateTime from, DateTime to)
        {
            return await GetActivityLog(UserType.Therapist, TherapistId, from, to);
        }

        public async Task<int> GetAdminHomeSubscriptionDaysLeft()
        {
            return await Call(async () => LoggedInTherapist.Superior.HomeSubscriptionDaysLeft = await MainServer.GetAdminHomeSubscriptionDaysLeftAsync(AdminId, Session),
                "GetHomeTherapyDays", "GAHSDL()");
        }

        public async Task UpdateTherapist()
        {
            await Call(() => MainServer.UpdateTherapistAsync(LoggedInTherapist, Session), nameof(UpdateTherapist), "UT()");
        }

        public async Task ChangeTherapistPassword(string TherapistID, string adminID, string password)
        {
            await Call(() => MainServer.ChangeUserPasswordAsync(UserType.Therapist, TherapistID, adminID, password, Session), "ChangePassword", "CTP(s t, s a, s p)",
                ServiceFaults.HandleFault(EvvanorExceptionType.NewPasswordMatchesOldPassword, "newPasswordMatchesOldPassword"), TherapistID, adminID);
        }

        public async Task<ObservableCollection<Therapist>> GetAllTherapists()
        {
            return await Call(() => MainServer.GetTherapistsAsync(AdminId, Session), nameof(GetAllTherapists), "GAT()");
        }
        #endregion

        #region Patients
        public async Task UpdatePatient(Patient patient, string assignedTherapistID)
        {
            await Call(() => MainServer.UpdatePatientAsync(patient.SerializeToString(), TherapistId, AdminId, assignedTherapistID, Session), nameof(UpdatePatient), "UP(P p, s a)", patient.ID, assignedTherapistID);
        }

        public async Task CreatePatient(Patient patient, ServerTypes serverType, string assignedTherapistID)
        {
            (IServer server, SessionInfo session) = ServerFor(serverType);
            await Call(() => server.CreatePatientAsync(patient.SerializeToString(), patient.ID, AdminId, TherapistId, assignedTherapistID, session), nameof(CreatePatient), "CP(p p, s s, s a)",
                ServiceFaults.HandleFault(EvvanorExceptionType.LoginAlreadyInUse, "loginInUse"), patient.ID, serverType, assignedTherapistID);
        }

        public async Task CreatePatientWithAgreements(Patient patient, ServerTypes serverType, string assignedTherapistID, ObservableCollection<AgreementAcceptanceInfo> agreementAcceptanceInfos)
        {
            (IServer server, SessionInfo session) = ServerFor(serverType);
            await Call(() => server.CreatePatientWithAgreementsAsync(patient.SerializeToString(), patient.ID, AdminId, assignedTherapistID, agreementAcceptanceInfos, session), nameof(CreatePatientWithAgreements),
                "CPWA(p p, s s, s a, oc<aai> aai)", ServiceFaults.HandleFault(EvvanorExceptionType.LoginAlreadyInUse, "loginInUse"), patient.ID, serverType, assignedTherapistID);
        }

        public async Task DeliverAgreement(User user, IEnumerable<AgreementAcceptanceInfo> agreements)
        {
            await new UserService(dialogService).DeliverAgreement(user, agreements);
        }

        /// <summary>
        /// Keeps the patient on the local server too, so the patient can train when the online server cannot be reached.
        /// </summary>
        public async Task CommitLocalPatient(Patient patient, PatientLight patientLight)
        {
            if (InstanceFactory.HasRegistered<IServer>("WS"))
            {
                await Call(() => InstanceFactory.GetInstance<IServer>("WS").CreateOrUpdateLocalPatientAsync(patient, patientLight, InstanceFactory.GetInstance<SessionInfo>("WS")),
                    nameof(CommitLocalPatient), "CLP(P p, PL pl)", patient.ID);
            }
        }

        public async Task<Patient> GetPatient(string patientID)
        {
            return await Call(() => MainServer.GetPatientAsync(patientID, AdminId, Session), nameof(GetPatient), "GP(s p)", patientID);
        }

        public async Task<PatientLight> GetPatientLight(string patientID)
        {
            return await Call(() => MainServer.GetPatientLightAsync(AdminId, patientID, Session), nameof(GetPatientLight), "GPL(s p)", patientID);
        }

        public async Task<ObservableCollection<PatientLight>> GetPatientLights(string therapistID = "", bool includeSuspendedAccounts = false)
        {
            return await Call(() => MainServer.GetPatientLightsAsync(AdminId, therapistID, includeSuspendedAccounts, Session), nameof(GetPatientLights), "GPL(s t, b i)", therapistID, includeSuspendedAccounts);
        }

        public async Task CommitNote(string patientID, Note note)
        {
            await Call(() => MainServer.CommitNoteAsync(note.GetSerializedNote(UserType.Patient), note.Created.Ticks, AdminId, UserType.Admin, patientID, UserType.Patient, Session),
                nameof(CommitNote), "CN(s p, n n)", patientID, note.Created.Ticks);
        }

        public async Task RemoveNote(string patientID, Note note)
        {
            await Call(() => MainServer.RemoveNoteAsync(note.Created.Ticks, AdminId, UserType.Admin, patientID, UserType.Patient, Session), nameof(RemoveNote), "RN(s p, n n)", patientID, note.Created.Ticks);
        }

        public async Task<ObservableCollection<Note>> GetNotes(string patientID)
        {
            var xNotes = await Call(() => MainServer.GetNotesAsync(AdminId, UserType.Admin, patientID, UserType.Patient, Session), nameof(GetNotes), "GN(s p)", patientID);
            return new ObservableCollection<Note>(xNotes.Select(n => Note.DeserializeNote(n, UserType.Patient)).OrderByDescending(n => n.LastUpdate));
        }

        public async Task SetPatientSuspension(string adminID, string patientID, bool state)
        {
            await Call(() => MainServer.SetPatientSusepensionAsync(adminID, patientID, state, Session), nameof(SetPatientSuspension), "SPS(s a, s p, b s)", adminID, patientID, state);
        }

        /// <summary>
        /// Writes the patient and a new token on the smart card in the reader and gives the server the token, which then
        /// logs the patient in at the patient panel that reads the card.
        /// </summary>
        public async Task AssignSmartcardToPatient(string patientID)
        {
            var token = Guid.NewGuid();
            if (!SmartCard.Write(patientID, token))
            {
                await dialogService.ShowMessage("smartcardWriteFailed", "", true);
                throw new EvvanorException(EvvanorExceptionType.OperationFailed);
            }
            await Call(() => MainServer.AssignPatientSmartcardTokenAsync(patientID, token, Session), "assignSmartcardToPatient", "ASTP(s p)", patientID);
        }

        public async Task<PatientLight> CreateConnectionAdminToPatient(string patientLogin, string patientPassword, string assignedTherapistID)
        {
            return await Call(async () =>
            {
                await MainServer.InsertConnectionAdminToPatientEntityAsync(AdminId, patientLogin, assignedTherapistID, patientPassword, Session);
                return await MainServer.GetPatientLightAsync(AdminId, patientLogin, Session);
            }, nameof(CreateConnectionAdminToPatient), "CCATP(s l, s p, s a)", ServiceFaults.HandleFault(EvvanorExceptionType.ConnectionAlreadyExists, "connectionExists"), patientLogin, assignedTherapistID);
        }

        public async Task<string> GetPatientAssignedTherapistId(string patientId)
        {
            return await Call(() => MainServer.GetPatientAssignedTherapistIdAsync(patientId, AdminId, Session), "GetAssignedTherapist", "GPAT(s p)", patientId);
        }

        public async Task ChangePatientPassword(Patient patient, string newPassword)
        {
            await Call(() => MainServer.ChangeUserPasswordAsync(UserType.Patient, patient.ID, AdminId, newPassword, Session), "ChangePassword", "CPP(p p, s n)",
                ServiceFaults.HandleFault(EvvanorExceptionType.NewPasswordMatchesOldPassword, "newPasswordMatchesOldPassword"), patient.ID);
        }

        public async Task<bool> CheckPatientLoginReservation(string patientLogin)
        {
            return await Call(() => MainServer.CheckLoginReservationAsync(patientLogin, Session), nameof(CheckPatientLoginReservation), "CPLR(s l)", patientLogin);
        }

        public async Task ChangePatientLogin(string offlinePatientLogin, string onlinePatientLogin)
        {
            await Call(() => MainServer.UpdatePatientIDAsync(offlinePatientLogin, onlinePatientLogin, Session), nameof(ChangePatientLogin), "CPL(s o, s o)", offlinePatientLogin, onlinePatientLogin);
        }
        #endregion

        #region Workouts and results
        public async Task UpdateMissingResourcesInTherapeuticTaskResults(TherapeuticTaskResults therapeuticTaskResults, string patientId, Func<Statistic, bool> additionalStatisticFilter = null)
        {
            foreach (Statistic statistic in therapeuticTaskResults.Statistics.Where(additionalStatisticFilter ?? (stat => true)).Where(stat => stat.NeedsLoadingResources))
            {
                statistic.ApplyResource(await GetResource(patientId, therapeuticTaskResults.WorkoutId, statistic.ResourceId));
            }
        }

        public async Task UpdateMissingMovieInTherapeuticTaskResults(TherapeuticTaskResults therapeuticTaskResults, string patientId)
        {
            Statistic statistic = therapeuticTaskResults.Statistics.SingleOrDefault(stat => stat.NeedsLoadingMovie);
            if (statistic != null)
            {
                statistic.MoviePath = await GetMovieResource(patientId, therapeuticTaskResults.WorkoutId, statistic.ResourceId);
            }
        }

        public async Task UpdateMissingSkeletonInTherapeuticTaskResults(TherapeuticTaskResults therapeuticTaskResults, string patientId)
        {
            Statistic statistic = therapeuticTaskResults.Statistics.SingleOrDefault(stat => stat.NeedsLoadingSkeleton);
            if (statistic != null)
            {
                statistic.ParseSkeleton(await GetResourceData(patientId, therapeuticTaskResults.WorkoutId, statistic.ResourceId));
            }
        }

        public async Task RemoveWorkout(string patientID, Workout workout)
        {
            if (string.IsNullOrEmpty(workout.xResults))
            {
                workout = await GetPatientWorkout(patientID, workout.TimePlanned);
            }

            if (workout.IsResearchWorkout)
            {
                await dialogService.ShowMessage("researchWorkoutsCantBeRemoved", String.Empty, true);
                return;
            }

            await Call(() => MainServer.RemoveWorkoutAsync(TherapistId, patientID, workout.TimePlanned, Session), nameof(RemoveWorkout), "RW(s p, l w)", patientID, workout.TimePlanned);
        }

        public PatientPanelInstance GetPatientPanelInstance(Workout workout)
        {
            return TherapistServiceHelpers.GetPatientPanelInstance(workout, LoggedInTherapist);
        }

        public async Task CommitWorkouts(ObservableCollection<Workout> workouts, string patientId)
        {
            await Call(() => MainServer.CommitWorkoutsAsync(workouts, patientId, Session), nameof(CommitWorkouts), "CW(OC<W> w, s p)", workouts.Count, patientId);
        }

        public async Task<XElement> CommitAnalysisResults(ObservableCollection<ObservableCollection<string>> results, XElement xMetadata, string patientId, TherapeuticTaskResults therapeuticTaskResults, int categoryId)
        {
            return await CommitAnalysisResults(results, xMetadata, patientId, therapeuticTaskResults.WorkoutId, therapeuticTaskResults.TaskTimeStarted.Ticks,
                therapeuticTaskResults.TimeStarted.Ticks, therapeuticTaskResults.TimeTo.Ticks, therapeuticTaskResults.TherapeuticTask.Config, therapeuticTaskResults.TherapeuticTask.Id,
                therapeuticTaskResults.TherapeuticTask.ControlModeId, therapeuticTaskResults.TherapeuticTask.HardwareType, therapeuticTaskResults.TherapeuticTask.LevelID, categoryId,
                therapeuticTaskResults.WorkoutReport.Workout.ResearchId, therapeuticTaskResults.WorkoutReport.Workout.ResearchExecutionIndex);
        }

        public async Task<XElement> CommitAnalysisResults(ObservableCollection<ObservableCollection<string>> results, XElement xMetadata, string patientId, long workoutId, long taskId, long therapeuticTaskStartTime, long therapeuticTaskTimeFinished, string configId, int therapeuticTaskId, int controlModeId, HardwareType hardwareType, string levelId, int categoryId, long researchId = 0, int researchExecutionIndex = 0)
        {
            return await Call(() => MainServer.CommitAnalysisResultsAsync(results, xMetadata, patientId, workoutId, taskId, therapeuticTaskStartTime, therapeuticTaskTimeFinished, configId,
                therapeuticTaskId, controlModeId, hardwareType.ToString(), levelId, categoryId, researchId, researchExecutionIndex, Session),
                nameof(CommitAnalysisResults), "CAR(OC r, xe xm, s p, l w, l t, l ttst, s cid, i ttid)", patientId, workoutId, taskId, therapeuticTaskStartTime, configId, therapeuticTaskId);
        }

        public async Task<ObservableCollection<WorkoutDay>> GetPatientWorkoutDays(string patientID, ObservableCollection<Note> notes, DateTime dtFrom, DateTime dtTo)
        {
            var workouts = await GetPatientWorkoutsFromTo(patientID, dtFrom.Date, StaticHelpers.GetLastMomentOfDay(dtTo));
            return TherapistServiceHelpers.CreateWorkoutDays(workouts, dtFrom, dtTo, notes);
        }

        public async Task<ObservableCollection<Workout>> GetPatientWorkoutsFromTo(string patientID, DateTime dtFrom, DateTime dtTo)
        {
            return await Call(() => MainServer.GetWorkoutsFromToAsync(patientID, dtFrom, dtTo, Session), nameof(GetPatientWorkoutsFromTo), "GPWFT(s p, D d, D d)", patientID, dtFrom, dtTo);
        }

        public async Task<Workout> GetPatientWorkout(string patientID, long workoutID)
        {
            return await Call(() => MainServer.GetWorkoutCompletedAsync(patientID, workoutID, Session), nameof(GetPatientWorkout), "GPW(s p, l w)",
                ServiceFaults.HandleFault(EvvanorExceptionType.WorkoutDoesntExist, "workoutDoesntExist"), patientID, workoutID);
        }

        public async Task<ObservableCollection<WorkoutExportData>> GetWorkoutsCompleted(DateTime from, DateTime to)
        {
            return await Call(() => MainServer.GetWorkoutsCompletedAsync(AdminId, from, to, Session), "workoutExport", "GWC(D f, D t)", from, to);
        }
        #endregion

        #region Workout templates and training plans
        public async Task<ObservableCollection<WorkoutTemplate>> GetWorkoutTemplates(string adminId, string therapistId)
        {
            return await Call(() => MainServer.GetWorkoutTemplatesAsync(adminId, therapistId, Session), nameof(GetWorkoutTemplates), "GWT(s a, s t)", adminId, therapistId);
        }

        public async Task<int> CommitWorkoutTemplate(WorkoutTemplate workoutTemplate, string adminId, string therapistId, ServerTypes serverType = ServerTypes.Cloud)
        {
            (IServer server, SessionInfo session) = ServerFor(serverType);
            return await Call(() => server.CommitWorkoutTemplateAsync(workoutTemplate, adminId, therapistId, session), nameof(CommitWorkoutTemplate), "CWT(WT w, s a, s t, st st)",
                workoutTemplate.Id, adminId, therapistId, serverType);
        }

        public async Task RemoveWorkoutTemplate(long workoutTemplateID, string adminId, string therapistId)
        {
            await Call(() => MainServer.RemoveWorkoutTemplateAsync(workoutTemplateID, adminId, therapistId, Session), nameof(RemoveWorkoutTemplate), "RWT(l w, s a, s t)", workoutTemplateID, adminId, therapistId);
        }

        public async Task<int> CommitTrainingPlan(TrainingPlan trainingPlan, string adminId, string therapistId, ServerTypes serverType = ServerTypes.Cloud)
        {
            (IServer server, SessionInfo session) = ServerFor(serverType);
            return await Call(() => server.CommitTrainingPlanAsync(trainingPlan, adminId, therapistId, session), nameof(CommitTrainingPlan), "CTP(TP t, s a, s t, st st)",
                trainingPlan.ID, adminId, therapistId, serverType);
        }

        /// <summary>
        /// Plans the plan's workouts for the patient from the start date on the chosen days of the week.
        /// </summary>
        public async Task AssignTrainingPlan(TrainingPlan trainingPlan, string patientId, DateTime startDate, bool monday, bool tuesday, bool wednesday, bool thursday, bool friday, bool saturday, bool sunday, ServerTypes serverToUse)
        {
            (IServer server, SessionInfo session) = ServerFor(serverToUse);
            var workouts = TherapistServiceHelpers.CreateWorkoutsForTrainingPlan(trainingPlan, PatientPanelInstance.GetUnspecifiedInstanceId(serverToUse), TherapistId, AdminId,
                startDate, monday, tuesday, wednesday, thursday, friday, saturday, sunday);
            await Call(() => server.CommitWorkoutsAsync(workouts, patientId, session), nameof(AssignTrainingPlan), "ATP(TP t, s p, G p, D s, b m, b t, b w, b t, b f, b s, b s)",
                trainingPlan.ID, patientId, startDate, serverToUse);
        }

        public async Task<TrainingPlan> GetTrainingPlan(int trainingPlanID, string adminId, string therapistId)
        {
            return await Call(() => MainServer.GetTrainingPlanAsync(trainingPlanID, adminId, therapistId, Session), nameof(GetTrainingPlan), "GTP(i t, s a, s t)", trainingPlanID, adminId, therapistId);
        }

        public async Task<ObservableCollection<TrainingPlan>> GetTrainingPlans(string adminId, string therapistId)
        {
            return await Call(() => MainServer.GetTrainingPlansAsync(adminId, therapistId, Session), nameof(GetTrainingPlans), "GTP(s a, s t)", adminId, therapistId);
        }

        public async Task RemoveTrainingPlan(int trainingPlanID, string adminId, string therapistId)
        {
            await Call(() => MainServer.RemoveTrainingPlanAsync(trainingPlanID, adminId, therapistId, Session), nameof(RemoveTrainingPlan), "RTP(i t, s a, s t)", trainingPlanID, adminId, therapistId);
        }

        public async Task<Dictionary<int, List<int>>> GetTherapeuticTaskCategories(WorkoutSegment segment, Device device, List<Module> allowedModules, ICollection<TherapeuticTaskTypes> allowedTaskTypes)
        {
            return await RetryHandler.Do(() => TherapistServiceHelpers.GetTherapeuticTaskCategories(segment, device, allowedModules, allowedTaskTypes), dialogService,
                "GetTaskCategories", "GTTC(ws s, D d, l<m> am, ic<ttt> att)", new List<string> { segment.Id.ToString(), device?.Name });
        }
        #endregion

        #region Reports, messages and resources
        public async Task DismissFlag(string patientId, DateTime timeOfDismissing)
        {
            await Call(() => MainServer.DismissFlagAsync(patientId, AdminId, TherapistId, timeOfDismissing, Session), nameof(DismissFlag), "DF(l p, dt tod)", patientId, timeOfDismissing);
        }

        public async Task<ObservableCollection<ReportCategory>> GetReportCategories(string patientId, ObservableCollection<Note> notesToInclude, bool forceRefresh = false)
        {
            var results = await Call(() => MainServer.GetPatientResultsAsync(patientId, Session), nameof(GetReportCategories), "GRC(s p, OC<N> n, b fr)", patientId, forceRefresh);
            return TherapistServiceHelpers.CreateCompleteReportCategoriesList(results, notesToInclude);
        }

        public async Task<DementiaCategory> GetDementiaCategory(string patientId)
        {
            return new DementiaCategory(await Call(() => MainServer.GetPatientResultsAsync(patientId, Session), "GetDementiaReportCategory", "GDRC(s p)", patientId));
        }

        /// <summary>
        /// Sends the patient a message, kept as &lt;Message SenderType SenderName ReciverName SendDate&gt;text&lt;/Message&gt;.
        /// </summary>
        public async Task SendMessage(PatientLight patient, string messageText)
        {
            var sendDate = DateTime.UtcNow;
            var xMessage = new XElement("Message", new XAttribute("SenderType", UserType.Therapist), new XAttribute("SenderName", LoggedInTherapist.FullName),
                new XAttribute("ReciverName", patient.FirstName + " " + patient.LastName), new XAttribute("SendDate", sendDate), messageText);
            await Call(() => MainServer.CommitMessageFromTherapistAsync(xMessage.ToString(), patient.ID, AdminId, sendDate.Ticks, Session), nameof(SendMessage), "SM(PL p, s m)", patient.ID);
        }

        public async Task<ObservableCollection<Message>> GetMessages(string patientID, int messagesCount)
        {
            var xMessages = await Call(() => MainServer.GetMessagesFromTherapistAsync(patientID, AdminId, messagesCount, Session), nameof(GetMessages), "GM(s p, i m)", patientID, messagesCount);
            return new ObservableCollection<Message>(xMessages.Select(XElement.Parse)
                .Select(x => new Message(((string)x.Attribute("SenderType")).ParseEnum<UserType>(), (string)x.Attribute("SenderName"), (string)x.Attribute("ReciverName"), (DateTime)x.Attribute("SendDate"), x.Value))
                .OrderBy(m => m.SendDate));
        }

        public async Task<ObservableCollection<Result>> GetResultsFromConfig(string patientID, WeeklyConfigResult config, DateTime dtFrom, DateTime dtTo)
        {
            return await RetryHandler.Do(() => TherapistServiceHelpers.GetResultsFromConfig(patientID, config, dtFrom, dtTo), dialogService,
                nameof(GetResultsFromConfig), "GRFC(s p, WCR c, D d, D d)", new List<string> { patientID, dtFrom.ToShortDateString(), dtTo.ToShortDateString() });
        }

        public async Task<XElement> GetResource(string patientID, long workoutID, string resourceID)
        {
            return (await GetResourceData(patientID, workoutID, resourceID)).Unzip();
        }

        /// <summary>
        /// Saves the movie of the resource in the temporary folder and gives its path.
        /// </summary>
        public async Task<string> GetMovieResource(string patientID, long workoutID, string resourceID)
        {
            var path = Path.Combine(Path.GetTempPath(), "r_" + resourceID);
            File.WriteAllBytes(path, await GetResourceData(patientID, workoutID, resourceID));
            return path;
        }
        #endregion

        #region Protocols and instructions
        public async Task<int> CreateProtocol(string xProtocol, ServerTypes serverType = ServerTypes.Cloud)
        {
            (IServer server, SessionInfo session) = ServerFor(serverType);
            return await Call(() => server.CreateProtocolAsync(AdminId, xProtocol, session), nameof(CreateProtocol), "CP(s x, st st)", xProtocol, serverType);
        }

        public async Task RemoveProtocol(int protocolId)
        {
            await Call(() => MainServer.RemoveProtocolAsync(AdminId, protocolId.ToString(), Session), nameof(RemoveProtocol), "RP(i p)", protocolId);
        }

        public async Task UpdateProtocol(string xProtocol, int protocolId)
        {
            await Call(() => MainServer.UpdateProtocolAsync(AdminId, protocolId.ToString(), xProtocol, Session), nameof(UpdateProtocol), "UP(s x, i p)", xProtocol, protocolId);
        }

        public async Task<XElement> GetProtocols()
        {
            return XElement.Parse(await Call(() => MainServer.GetAdminProtocolsAsync(AdminId, Session), nameof(GetProtocols), "GP()"));
        }

        public async Task<int> CreateInstructions(string instructions, ServerTypes serverType = ServerTypes.Cloud)
        {
            (IServer server, SessionInfo session) = ServerFor(serverType);
            return await Call(() => server.CreateInstructionsAsync(AdminId, instructions, session), nameof(CreateInstructions), "CI(s i, st st)", instructions, serverType);
        }

        public async Task RemoveInstructions(int instructionsId)
        {
            await Call(() => MainServer.RemoveInstructionsAsync(AdminId, instructionsId.ToString(), Session), nameof(RemoveInstructions), "RI(i i)", instructionsId);
        }

        public async Task UpdateInstructions(string instructions, int instructionsId)
        {
            await Call(() => MainServer.UpdateInstructionsAsync(AdminId, instructionsId.ToString(), instructions, Session), nameof(UpdateInstructions), "UI(s i, i i)", instructions, instructionsId);
        }

        public async Task<XElement> GetInstructions()
        {
            return XElement.Parse(await Call(() => MainServer.GetAdminInstructionsAsync(AdminId, Session), nameof(GetInstructions), "GI()"));
        }
        #endregion

        #region Therapist tasks
        public async Task<ObservableCollection<TherapistTask>> GetActiveTherapistTasks(PatientLight patientLight)
        {
            var tasks = await Call(() => MainServer.GetTherapistTasksByIdsAsync(new ObservableCollection<long>(patientLight.ActiveTherapistTasks), AdminId, Session),
                nameof(GetActiveTherapistTasks), "GATT(pl pl)", patientLight.ID);
            return new ObservableCollection<TherapistTask>(tasks.OrderByDescending(t => t.ID));
        }

        public async Task<ObservableCollection<TherapistTask>> GetTherapistTasks(bool getLoggedInTherapistTasks)
        {
            string assignedTherapistId = getLoggedInTherapistTasks ? TherapistId : "";
            return await Call(() => MainServer.GetTherapistTasksAsync(AdminId, DateTime.Today.AddDays(-60), DateTime.Today.AddDays(365), assignedTherapistId, Session),
                nameof(GetTherapistTasks), "GTT(b glitt)", getLoggedInTherapistTasks);
        }

        public async Task<TherapistTask> GetTherapistTask(long taskID)
        {
            return await Call(() => MainServer.GetTherapistTaskAsync(AdminId, taskID, Session), nameof(GetTherapistTask), "GTT(l t)", taskID);
        }

        public async Task RemoveTherapistTask(long taskID)
        {
            await Call(() => MainServer.RemoveTherapistTaskAsync(AdminId, taskID, Session), nameof(RemoveTherapistTask), "RTT(l t)", taskID);
        }
        #endregion

        #region Researches
        public async Task<ObservableCollection<Research>> GetResearch(bool includeArchived)
        {
            return await Call(() => MainServer.GetResearchAsync(AdminId, includeArchived, Session), nameof(GetResearch), "GR(b i)", includeArchived);
        }

        public async Task<int> CommitResearch(Research research, ServerTypes serverType = ServerTypes.Cloud)
        {
            (IServer server, SessionInfo session) = ServerFor(serverType);
            return await Call(() => server.CommitResearchAsync(research, AdminId, session), nameof(CommitResearch), "CR(R r, st st)", research.ID, serverType);
        }

        public async Task ArchiveResearch(long researchID)
        {
            await Call(() => MainServer.ArchiveResearchAsync(AdminId, researchID, Session), nameof(ArchiveResearch), "AR(l r)", researchID);
        }

        public async Task RestoreResearch(long researchID)
        {
            await Call(() => MainServer.RestoreResearchAsync(AdminId, researchID, Session), nameof(RestoreResearch), "RR(l r)", researchID);
        }

        public async Task AddPatientToResearchGroup(long researchID, string researchGroup, ResearchMember member, PatientLight patientLight)
        {
            await Call(() => MainServer.ResearchAddPatientAsync(AdminId, TherapistId, researchID, researchGroup, member.PatientId, Session), nameof(AddPatientToResearchGroup),
                "APTRG(l r, s r, RM m, PL p)", ServiceFaults.HandleFault(EvvanorExceptionType.PatientAlreadyParticipatesInResearch, "patientIsAlreadyAdded"), researchID, researchGroup, member.PatientId, patientLight.ID);
        }

        public async Task RemovePatientFromResearchGroup(long researchID, string patientId)
        {
            await Call(() => MainServer.ResearchRemovePatientAsync(AdminId, researchID, patientId, Session), nameof(RemovePatientFromResearchGroup), "RPFRG(l r, s p)", researchID, patientId);
        }

        public async Task<ObservableCollection<ResearchMember>> GetResearchMembersGroup(long researchID, string groupID)
        {
            return await Call(() => MainServer.GetResearchMembersAsync(AdminId, researchID, groupID, Session), nameof(GetResearchMembersGroup), "GRMG(l r, s g)", researchID, groupID);
        }

        public async Task<ObservableCollection<ResearchWorkoutSummary>> GetResearchWorkoutsSummaries(long researchId)
        {
            return await Call(() => MainServer.GetResearchResultsAsync(AdminId, researchId, Session), nameof(GetResearchWorkoutsSummaries), "GRWS(l r)", researchId);
        }

        public ObservableCollection<ResearchReportCategory> GetResearchReportCategories(ObservableCollection<ResearchWorkoutSummary> workoutSummaries)
        {
            return TherapistServiceHelpers.CreateResearchReportCategories(workoutSummaries);
        }

        public async Task<Research> GetResearch(long researchID)
        {
            return await Call(() => MainServer.GetSingleResearchAsync(AdminId, researchID, Session), nameof(GetResearch), "GR(l r)", researchID);
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// The server that keeps what is committed for the server type: the companion (local) server for a local type
        /// while the main server is online, else the main server; with the session it takes.
        /// </summary>
        private (IServer, SessionInfo) ServerFor(ServerTypes serverType)
        {
            return TherapistServiceHelpers.IsServerLocal(serverType) && CompanionServer != null
                ? (CompanionServer, InstanceFactory.GetInstance<SessionInfo>("WS"))
                : (MainServer, Session);
        }

        private async Task<byte[]> GetResourceData(string patientID, long workoutID, string resourceID)
        {
            return await Call(() => MainServer.GetResourceAsync(patientID, workoutID, resourceID, Session), nameof(GetResource), "GR(s p, l w, s r)", patientID, workoutID, resourceID);
        }

        private Task Call(Func<Task> call, string description, string signature, params object[] parameters)
        {
            return Call(call, description, signature, ServiceFaults.HandleStandardFaults, parameters);
        }

        private Task Call(Func<Task> call, string description, string signature, Func<EvvanorExceptionType, IDialogService, Task<bool>> faultHandling, params object[] parameters)
        {
            return RetryHandler.DoAsync(call, dialogService, description, signature, parameters.Select(p => Convert.ToString(p)).ToList(), faultHandling);
        }

        private Task<T> Call<T>(Func<Task<T>> call, string description, string signature, params object[] parameters)
        {
            return Call(call, description, signature, ServiceFaults.HandleStandardFaults, parameters);
        }

        private Task<T> Call<T>(Func<Task<T>> call, string description, string signature, Func<EvvanorExceptionType, IDialogService, Task<bool>> faultHandling, params object[] parameters)
        {
            return RetryHandler.DoAsync(call, dialogService, description, signature, parameters.Select(p => Convert.ToString(p)).ToList(), faultHandling);
        }
        #endregion
    }
}
