/*
 * Declares the asynchronous contract a therapist-side client uses, on top of IUserService. Members
 * are grouped by region: therapist and admin accounts, patient accounts and notes, workouts and
 * their results, templates and training plans, task categories, reports, messages, protocols,
 * therapist tasks, research and instructions. Several create and commit methods take a ServerTypes
 * argument that defaults to ServerTypes.Cloud, so callers name a server only when it is not the
 * cloud one. GetPatientPanelInstance and GetResearchReportCategories are the only synchronous
 * methods; every other method returns Task or Task<T>.
 */
using Evvanor.Common.Server;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Evvanor.VR.Contracts.AppTherapist
{
    /// <summary>
    /// Implementers must satisfy IUserService as well as every member below.
    /// </summary>
    public interface ITherapistService : IUserService
    {
        IServer CompanionServer { get; }
        Therapist LoggedInTherapist { get; }
        /// <summary>
        /// Two separate flags are declared rather than one, and the contract does not tie them
        /// together, so read the one the check actually needs.
        /// </summary>
        bool IsServerOnline { get; }
        bool IsServerOffline { get; }

        #region TherapistAccountMethods

        Task<Therapist> Login(string login, string password);

        Task RefreshAdmin();

        Task<bool> CheckTherapistPassword(string password);

        /// <summary>
        /// This overload narrows by performer type and user id as well as the date range; the
        /// overload below takes only the range.
        /// </summary>
        Task<ObservableCollection<ActivityLogMessage>> GetActivityLog(UserType performer, string userId, DateTime from, DateTime to);

        Task<ObservableCollection<ActivityLogMessage>> GetActivityLog(DateTime from, DateTime to);

        Task<int> GetAdminHomeSubscriptionDaysLeft();

        Task UpdateTherapist();

        Task ChangeTherapistPassword(string TherapistID, string adminID, string password);

        Task<ObservableCollection<Therapist>> GetAllTherapists();

        #endregion
        #region PatientAccountMethods

        Task UpdatePatient(Patient patient, string assignedTherapistID);

        Task CreatePatient(
            Patient patient, 
            ServerTypes serverType, 
            string assignedTherapistID);

        /// <summary>
        /// Same parameters as CreatePatient plus a collection of agreement acceptance records.
        /// </summary>
        Task CreatePatientWithAgreements(
            Patient patient, 
            ServerTypes serverType, 
            string assignedTherapistID, 
            ObservableCollection<AgreementAcceptanceInfo> agreementAcceptanceInfos);

        Task CommitLocalPatient(Patient patient, PatientLight patientLight);

        Task<Patient> GetPatient(string patientID);

        Task<PatientLight> GetPatientLight(string patientID);

        /// <summary>
        /// Both parameters are optional: therapistID defaults to an empty string and
        /// includeSuspendedAccounts to false.
        /// </summary>
        Task<ObservableCollection<PatientLight>> GetPatientLights(
            string therapistID = "", 
            bool includeSuspendedAccounts = false);

        Task CommitNote(string patientID, Note note);

        Task RemoveNote(string patientID, Note note);

        Task<ObservableCollection<Note>> GetNotes(string patientID);

        /// <summary>
        /// One bool state argument covers both values of the suspension instead of separate suspend
        /// and restore methods; an admin id is passed along with the patient id.
        /// </summary>
        Task SetPatientSuspension(string adminID, string patientID, bool state);

        Task AssignSmartcardToPatient(string patientID);

        Task<PatientLight> CreateConnectionAdminToPatient(string patientLogin, string patientPassword, string assignedTherapistID);

        Task<string> GetPatientAssignedTherapistId(string patientId);

        Task ChangePatientPassword(Patient patient, string newPassword);

        Task<bool> CheckPatientLoginReservation(string patientLogin);

        Task ChangePatientLogin(string offlinePatientLogin, string onlinePatientLogin);

        #endregion
        #region WorkoutsMethods

        /// <summary>
        /// additionalStatisticFilter defaults to null; when supplied it is a predicate over
        /// Statistic values.
        /// </summary>
        Task UpdateMissingResourcesInTherapeuticTaskResults(
            TherapeuticTaskResults therapeuticTaskResults, 
            string patientId,
            Func<Statistic, bool> additionalStatisticFilter = null);

        /// <summary>
        /// Same parameters as UpdateMissingResourcesInTherapeuticTaskResults but with no statistic
        /// filter; the skeleton variant below has the same shape.
        /// </summary>
        Task UpdateMissingMovieInTherapeuticTaskResults(TherapeuticTaskResults therapeuticTaskResults, string patientId);

        Task UpdateMissingSkeletonInTherapeuticTaskResults(TherapeuticTaskResults therapeuticTaskResults, string patientId);

        Task RemoveWorkout(string patientID, Workout workout);

        PatientPanelInstance GetPatientPanelInstance(Workout workout);

        Task CommitWorkouts(ObservableCollection<Workout> workouts, string patientId);

        /// <summary>
        /// This overload takes the task details as one TherapeuticTaskResults object; the next
        /// overload takes ids, times, config, control mode, hardware and level as separate
        /// arguments instead.
        /// </summary>
        Task<XElement> CommitAnalysisResults(ObservableCollection<ObservableCollection<string>> results, XElement xMetadata, string patientId, TherapeuticTaskResults therapeuticTaskResults, int categoryId);

        /// <summary>
        /// Start and finish times are passed as long values, and researchId and
        /// researchExecutionIndex both default to 0, so callers may omit them.
        /// </summary>
        Task<XElement> CommitAnalysisResults(ObservableCollection<ObservableCollection<string>> results, XElement xMetadata, string patientId, long workoutId, long taskId, long therapeuticTaskStartTime, long therapeuticTaskTimeFinished, string configId, int therapeuticTaskId, int controlModeId, HardwareType hardwareType, string levelId, int categoryId, long researchId = 0, int researchExecutionIndex = 0);

        /// <summary>
        /// The notes collection is an input argument passed with the patient id and date range.
        /// </summary>
        Task<ObservableCollection<WorkoutDay>> GetPatientWorkoutDays(string patientID, ObservableCollection<Note> notes, DateTime dtFrom, DateTime dtTo);

        Task<ObservableCollection<Workout>> GetPatientWorkoutsFromTo(string patientID, DateTime dtFrom, DateTime dtTo);

        Task<Workout> GetPatientWorkout(string patientID, long workoutID);

        /// <summary>
        /// Has no patient id parameter, unlike the other workout queries; only the date range is
        /// given.
        /// </summary>
        Task<ObservableCollection<WorkoutExportData>> GetWorkoutsCompleted(DateTime from, DateTime to);

        #endregion
        #region WorkoutTemplatesTrainingPlanMethods

        /// <summary>
        /// Template and training plan methods in this region are all keyed by both an admin id and
        /// a therapist id, except AssignTrainingPlan.
        /// </summary>
        Task<ObservableCollection<WorkoutTemplate>> GetWorkoutTemplates(string adminId, string therapistId);

        /// <summary>
        /// Returns an int from the commit, and the target server defaults to ServerTypes.Cloud.
        /// </summary>
        Task<int> CommitWorkoutTemplate(WorkoutTemplate workoutTemplate, string adminId, string therapistId, ServerTypes serverType = ServerTypes.Cloud);

        Task RemoveWorkoutTemplate(long workoutTemplateID, string adminId, string therapistId);

        Task<int> CommitTrainingPlan(TrainingPlan trainingPlan, string adminId, string therapistId, ServerTypes serverType = ServerTypes.Cloud);

        /// <summary>
        /// Takes one bool per weekday from Monday to Sunday, and serverToUse has no default here,
        /// unlike the commit methods.
        /// </summary>
        Task AssignTrainingPlan(TrainingPlan trainingPlan, string patientId, DateTime startDate, bool monday, bool tuesday, bool wednesday, bool thursday, bool friday, bool saturday, bool sunday, ServerTypes serverToUse);

        /// <summary>
        /// Training plan ids are int here, while RemoveWorkoutTemplate takes a long template id.
        /// </summary>
        Task<TrainingPlan> GetTrainingPlan(int trainingPlanID, string adminId, string therapistId);

        Task<ObservableCollection<TrainingPlan>> GetTrainingPlans(string adminId, string therapistId);
        
        Task RemoveTrainingPlan(int trainingPlanID, string adminId, string therapistId);

        #endregion
        #region TherapeuticTasksMethods

        /// <summary>
        /// Returns int keys mapped to lists of ints; allowed modules and task types are passed as
        /// collections with the segment and device.
        /// </summary>
        Task<Dictionary<int, List<int>>> GetTherapeuticTaskCategories(
            WorkoutSegment segment, 
            Device device, 
            List<Module> allowedModules, 
            ICollection<TherapeuticTaskTypes> allowedTaskTypes);

        #endregion
        #region ReportsMethods

        Task DismissFlag(string patientId, DateTime timeOfDismissing);

        /// <summary>
        /// forceRefresh defaults to false; the notes to include are passed in by the caller.
        /// </summary>
        Task<ObservableCollection<ReportCategory>> GetReportCategories(string patientId, ObservableCollection<Note> notesToInclude, bool forceRefresh = false);

        Task<DementiaCategory> GetDementiaCategory(string patientId);

        #endregion
        #region MessagesMethods
        
        Task SendMessage(PatientLight patient, string messageText);

        Task<ObservableCollection<Message>> GetMessages(string patientID, int messagesCount);

        #endregion
        #region ResultsMethods
        
        Task<ObservableCollection<Result>> GetResultsFromConfig(string patientID, WeeklyConfigResult config, DateTime dtFrom, DateTime dtTo);

        /// <summary>
        /// Returns XML as an XElement, while GetMovieResource takes the same three arguments and
        /// returns a string.
        /// </summary>
        Task<XElement> GetResource(string patientID, long workoutID, string resourceID);

        Task<string> GetMovieResource(string patientID, long workoutID, string resourceID);

        #endregion
        #region ProtocolsMethods

        /// <summary>
        /// The protocol is passed as a string, but GetProtocols returns an XElement; the int result
        /// and the Cloud default follow the other create methods.
        /// </summary>
        Task<int> CreateProtocol(string xProtocol, ServerTypes serverType = ServerTypes.Cloud);

        Task RemoveProtocol(int protocolId);

        Task UpdateProtocol(string xProtocol, int protocolId);

        Task<XElement> GetProtocols();

        #endregion
        #region TherapistTasksMethods

        /// <summary>
        /// Takes a PatientLight, while GetTherapistTasks below takes only a bool; single tasks are
        /// addressed by long ids.
        /// </summary>
        Task<ObservableCollection<TherapistTask>> GetActiveTherapistTasks(PatientLight patientLight);

        Task<ObservableCollection<TherapistTask>> GetTherapistTasks(bool getLoggedInTherapistTasks);

        Task<TherapistTask> GetTherapistTask(long taskID);

        Task RemoveTherapistTask(long taskID);

        #endregion
        #region Research

        /// <summary>
        /// GetResearch is overloaded: this form takes includeArchived and returns a collection, the
        /// last one in the region takes a research id and returns one Research.
        /// </summary>
        Task<ObservableCollection<Research>> GetResearch(bool includeArchived);

        Task<int> CommitResearch(Research research, ServerTypes serverType = ServerTypes.Cloud);

        /// <summary>
        /// ArchiveResearch and RestoreResearch form a pair keyed by the same long research id.
        /// </summary>
        Task ArchiveResearch(long researchID);

        Task RestoreResearch(long researchID);

        /// <summary>
        /// Needs a group name, a ResearchMember and the PatientLight besides the research id, while
        /// removal needs only the research id and patient id.
        /// </summary>
        Task AddPatientToResearchGroup(long researchID, string researchGroup, ResearchMember member, PatientLight patientLight);

        Task RemovePatientFromResearchGroup(long researchID, string patientId);

        Task<ObservableCollection<ResearchMember>> GetResearchMembersGroup(long researchID, string groupID);

        Task<ObservableCollection<ResearchWorkoutSummary>> GetResearchWorkoutsSummaries(long researchId);

        /// <summary>
        /// Synchronous: it takes workout summaries already in hand, such as the result of
        /// GetResearchWorkoutsSummaries, and returns categories without a Task.
        /// </summary>
        ObservableCollection<ResearchReportCategory> GetResearchReportCategories(ObservableCollection<ResearchWorkoutSummary> workoutSummaries);

        Task<Research> GetResearch(long researchID);

        #endregion
        #region Instructions
        
        /// <summary>
        /// Instructions go in as a string and come back from GetInstructions as an XElement,
        /// mirroring the protocol methods.
        /// </summary>
        Task<int> CreateInstructions(string instructions, ServerTypes serverType = ServerTypes.Cloud);

        Task RemoveInstructions(int instructionsId);

        Task UpdateInstructions(string instructions, int instructionsId);

        Task<XElement> GetInstructions();
        
        #endregion
    }
}
