/*
 * Declares the WCF service contracts that clients call: IServer, whose operations cover version
 * checks, mail, accounts for producer, supplier, distributor, admin, therapist and patient roles,
 * ZOHO subscription calls, patients, workouts, templates, training plans, notes, orders,
 * protocols, tasks, research, instructions and documents, and ITimeServer, which returns the
 * server time. Most operations take a SessionInfo as their last argument. Every Login operation
 * takes credentials with no SessionInfo and returns the logged-in entity. Many payloads travel as
 * XElement or serialized strings rather than typed data contracts, so both ends must agree on
 * their XML shape.
 */
namespace Evvanor.VR.ServerServiceLibrary
{
    using Evvanor.VR.Entities;
    using Evvanor.VR.Entities.Entities.Trade;
    using Evvanor.VR.ServerServiceLibrary.Entities;
    using Microsoft.WindowsAzure.Storage.Blob;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.ServiceModel;
    using System.Xml.Linq;

    /// <summary>
    /// A method is exposed only if it carries OperationContract, so a public method without the
    /// attribute stays invisible to clients. WCF also rejects two operations with the same name in
    /// one contract, so any overload added here needs a distinct Name on its attribute.
    /// </summary>
    [ServiceContract]
    public interface IServer
    {
        [OperationContract]
        string GetServerName();

        [OperationContract]
        void OnlineSetTableName(string tableName);

        /// <summary>
        /// Takes an application version and a protocol version and answers only true or false.
        /// CheckAppVersionEx takes the same two numbers plus a panel type and tag and returns an
        /// XElement, so it can carry more than a yes or no.
        /// </summary>
        [OperationContract]
        bool CheckAppVersion(int appVersion, int protocolVersion);

        [OperationContract]
        XElement CheckAppVersionEx(int appVersion, int protocolVersion, string panelType, string tag);

        /// <summary>
        /// The log travels as a raw byte array inside the message, so its size is bounded by the
        /// binding's message size quotas, not by this contract.
        /// </summary>
        [OperationContract]
        void SendFeedbeckViaMail(SessionInfo sessionInfo, byte[] log, string errorsList, string userComment);

        [OperationContract]
        void SendLegalDocumentViaMail(User user, bool isGDPRIncluded, SessionInfo sessionInfo);

        [OperationContract]
        void SendEmail(string email, string subject, string content, SessionInfo sessionInfo);

        /// <summary>
        /// The user is identified by MinimalDataToIdentifyUserInDatabase rather than a UserType and
        /// ID pair. DeliverAgreement below uses the same form and receives the agreements as a
        /// sequence of AgreementAcceptanceInfo.
        /// </summary>
        [OperationContract]
        void MarkGDPRInformationAsDelivered(MinimalDataToIdentifyUserInDatabase userData, SessionInfo sessionInfo);

        [OperationContract]
        void DeliverAgreement(MinimalDataToIdentifyUserInDatabase userData, IEnumerable<AgreementAcceptanceInfo> agreementAcceptanceInfos, SessionInfo sessionInfo);

        [OperationContract]
        List<ActivityLogMessage> GetActivityLogMessages(UserType userType, string userID, DateTime dtFrom, DateTime dtTo, SessionInfo sessionInfo);

        /// <summary>
        /// Names both the account whose password changes and a second, superior account, each as a
        /// string ID under one UserType.
        /// </summary>
        [OperationContract]
        void ChangeUserPassword(UserType userType, string userID, string superiorID, string newPassword, SessionInfo sessionInfo);

        /// <summary>
        /// The patient arrives as a serialized string, not a Patient object, so its format is fixed
        /// by the serializer both ends use. Compared with CreatePatient, this adds agreement
        /// acceptances and has no separate therapistId.
        /// </summary>
        [OperationContract]
        void CreatePatientWithAgreements(string serializedPatient, string patientLoginRequested, string adminId, string assignedTherapistId, IEnumerable<AgreementAcceptanceInfo> agreementAcceptanceInfos, SessionInfo sessionInfo);

        [OperationContract]
        void CommitProducer(Producer p, SessionInfo sessionInfo);

        [OperationContract]
        Producer LoginProducer(string password);

        [OperationContract]
        string GetModulesDatabase(int protocolVersion);

        [OperationContract]
        void DeactivateOfflineServer(long hardwareID, SessionInfo sessionInfo);

        [OperationContract]
        void ReturnAllAwaitingDeletedModules(string adminID, SessionInfo sessionInfo);

        /// <summary>
        /// Resolves an admin from a long hardware ID. ActivateOfflineServer,
        /// DeactivateOfflineServer and GetLocalServerDataFile also take a long hardware ID.
        /// </summary>
        [OperationContract]
        Admin GetAdminThatUsesGivenSentinel(long hardwareID, SessionInfo sessionInfo);

        [OperationContract]
        Supplier LoginSupplier(string login, string password);

        [OperationContract]
        ObservableCollection<Supplier> GetSuppliers(SessionInfo sessionInfo);

        [OperationContract]
        void CreateSupplier(Supplier s, SessionInfo sessionInfo);

        [OperationContract]
        void RemoveSupplier(Supplier s, SessionInfo sessionInfo);

        [OperationContract]
        void UpdateSupplier(Supplier s, SessionInfo sessionInfo);

        [OperationContract]
        Distributor GetDistributor(string distributorID, SessionInfo sessionInfo);

        [OperationContract]
        ObservableCollection<Distributor> GetDistributors(SessionInfo sessionInfo);

        [OperationContract]
        void UpdateDistributor(Distributor d, SessionInfo sessionInfo);

        [OperationContract]
        void CreateDistributor(Distributor d, SessionInfo sessionInfo);

        /// <summary>
        /// Creation and update share one operation, so the caller does not choose between them.
        /// CheckExclusivity returns a list, so a country and module pair can yield zero or several
        /// records.
        /// </summary>
        [OperationContract]
        void CreateOrUpdateExclusivity(Exclusivity e, SessionInfo sessionInfo);

        [OperationContract]
        List<Exclusivity> CheckExclusivity(string country, string module, SessionInfo sessionInfo);

        [OperationContract]
        void RemoveExclusivity(Exclusivity e, SessionInfo sessionInfo);

        [OperationContract]
        void RemoveDistributor(Distributor d, SessionInfo sessionInfo);

        [OperationContract]
        Distributor LoginDistributor(string login, string password);

        [OperationContract]
        void RemoveModuleFromSubscription(string moduleId, bool isDemo, string globalId, string adminId, SessionInfo sessionInfo);

        /// <summary>
        /// Takes no SessionInfo, unlike its neighbours. The subscription arrives as a serialized
        /// string together with a sentinel hardware ID.
        /// </summary>
        [OperationContract]
        void ReturnDeletedModulesToDistributor(string adminId, string xSubscription, long sentinelHardwareId);

        [OperationContract]
        ObservableCollection<Giveback> GetReturnsOfProductsToDistributor(string distributorId, SessionInfo sessionInfo);

        [OperationContract]
        string GetLocalServerDataFile(string adminID, long hId);

        [OperationContract]
        Admin GetAdmin(string adminID, SessionInfo sessionInfo);

        [OperationContract]
        Admin LoginAdmin(string login, string password);

        [OperationContract]
        void UpdateAdmin(Admin a, SessionInfo sessionInfo);

        [OperationContract]
        void CreateAdmin(Admin a, SessionInfo sessionInfo);

        [OperationContract]
        void CreateAdminWithData(Admin a, string therapistPassword, SessionInfo sessionInfo);

        [OperationContract]
        ObservableCollection<Admin> GetAdmins(string distributorID, SessionInfo sessionInfo);

        [OperationContract]
        ObservableCollection<Admin> GetAllAdmins(SessionInfo sessionInfo);

        /// <summary>
        /// Returns a plain count of days. GetAdminSubscription, by contrast, takes a protocol
        /// version and no SessionInfo, and returns the subscription as a string.
        /// </summary>
        [OperationContract]
        int GetAdminHomeSubscriptionDaysLeft(string adminID, SessionInfo sessionInfo);

        [OperationContract]
        string GetAdminSubscription(string adminID, int protocolVersion);

        /// <summary>
        /// With a void result, a fault is the only way this call can signal a wrong password to the
        /// caller. CheckTherapistPassword returns a bool instead.
        /// </summary>
        [OperationContract]
        void CheckAdminPassword(string adminId, string password, int protocolVersion);

        [OperationContract]
        bool CheckTherapistPassword(string login, string password, SessionInfo sessionInfo);

        [OperationContract]
        string ActivateOfflineServer(string adminID, long hardwareID, SessionInfo sessionInfo);

        [OperationContract]
        string GetAdminEntity(SessionInfo sessionInfo);

        [OperationContract]
        string GetLocalAdminID();

        /// <summary>
        /// The ZOHO operations return raw strings, so each caller parses the response itself. In
        /// the subscription calls below, products maps a string key to an int.
        /// </summary>
        [OperationContract]
        string GetAdminZOHOSubscription(string adminId, SessionInfo sessionInfo);

        [OperationContract]
        string GetAvailableZOHOAddons(SessionInfo sessionInfo);
        
        [OperationContract]
        string GetZOHOCreditCardUpdateURL(string adminId, SessionInfo sessionInfo);

        [OperationContract]
        string GetZOHOCreateSubscriptionURL(string adminId, Dictionary<string, int> products,SessionInfo sessionInfo);

        [OperationContract]
        string UpdateZOHOSubscription(string adminId, Dictionary<string, int> products, string cardId, SessionInfo sessionInfo);

        [OperationContract]
        string GetZOHOCustomer(string adminId, SessionInfo sessionInfo);

        [OperationContract]
        string DeleteZOHOCreditCard(string customerId, string cardId, SessionInfo sessionInfo);

        [OperationContract]
        void CreateTherapist(Therapist t, SessionInfo sessionInfo);

        [OperationContract]
        void UpdateTherapist(Therapist t, SessionInfo sessionInfo);

        /// <summary>
        /// Takes a therapist hash instead of a password and no SessionInfo, which sets it apart
        /// from CreateTherapist and UpdateTherapist.
        /// </summary>
        [OperationContract]
        void CreateOrUpdateLocalTherapist(Therapist t, string therapistHash);

        [OperationContract]
        Therapist GetTherapist(string adminID, string therapistID, SessionInfo sessionInfo);

        [OperationContract]
        void RemoveTherapist(string adminID, string therapistID, SessionInfo sessionInfo);

        [OperationContract]
        ObservableCollection<Therapist> GetTherapists(string adminID, SessionInfo sessionInfo);

        [OperationContract]
        string GetTherapistsEntities(string adminID, SessionInfo sessionInfo);

        [OperationContract]
        Therapist LoginTherapist(string login, string password);

        /// <summary>
        /// The target suspension state is passed explicitly, and the bool result is the only
        /// feedback. GetPatientLights can later include or leave out suspended accounts through its
        /// includeSuspendedAccounts flag.
        /// </summary>
        [OperationContract]
        bool SetPatientSusepension(string adminID, string patientID, bool state, SessionInfo sessionInfo);

        [OperationContract]
        void CreatePatient(string serializedPatient, string patientLoginRequested, string adminId, string therapistId, string assignedTherapistId, SessionInfo sessionInfo);

        [OperationContract]
        void CreateOrUpdateLocalPatient(Patient patient, PatientLight patientLight, SessionInfo sessionInfo);

        /// <summary>
        /// The dismissal time is supplied by the caller as a parameter rather than taken on the
        /// server.
        /// </summary>
        [OperationContract]
        void DismissFlag(string patientId, string adminId, string therapistId, DateTime timeOfDismissing, SessionInfo sessionInfo);

        [OperationContract]
        void UpdatePatient(string serializedPatient, string therapistId, string adminId, string assignedTherapistId, SessionInfo sessionInfo);

        [OperationContract]
        Patient GetPatient(string patientLogin, string adminID, SessionInfo sessionInfo);

        [OperationContract]
        PatientLight GetPatientLight(string adminID, string patientID, SessionInfo sessionInfo);

        [OperationContract]
        ObservableCollection<PatientLight> GetPatientLights(string adminID, string therapistID, bool includeSuspendedAccounts, SessionInfo sessionInfo);

        /// <summary>
        /// Settings are exchanged as a serialized string keyed by elementName. GetPatientSettings
        /// with the same patient and element name reads back what this writes.
        /// </summary>
        [OperationContract]
        void UpdatePatientSettings(string patientId, string xNewSettings, string elementName, SessionInfo sessionInfo);

        [OperationContract]
        string GetPatientSettings(string patientId, string elementName, SessionInfo sessionInfo);

        [OperationContract]
        void AssignPatientForcedLoginToken(string patientId, Guid forcedLoginToken, SessionInfo sessionInfo);

        [OperationContract]
        void AssignPatientSmartcardToken(string patientId, Guid smartcardToken, SessionInfo sessionInfo);

        [OperationContract]
        string GetPatientAssignedTherapistId(string patientId, string adminId, SessionInfo sessionInfo);

        /// <summary>
        /// Maps a patient ID used offline to its online ID. CheckLoginReservation takes the offline
        /// ID as well.
        /// </summary>
        [OperationContract]
        void UpdatePatientID(string offlinePatientId, string onlinePatientId, SessionInfo sessionInfo);

        [OperationContract]
        bool CheckLoginReservation(string offlinePatientId, SessionInfo sessionInfo);

        /// <summary>
        /// A completed workout is identified by the patient ID together with a long workout ID, and
        /// GetResource and RemoveWorkout use the same pair.
        /// </summary>
        [OperationContract]
        Workout GetWorkoutCompleted(string patientID, long workoutID, SessionInfo sessionInfo);

        [OperationContract]
        List<WorkoutExportData> GetWorkoutsCompleted(string adminId, DateTime from, DateTime to, SessionInfo sessionInfo);

        /// <summary>
        /// Returns nothing to the caller, and its only destination parameter is mailAddress.
        /// </summary>
        [OperationContract]
        void GetFullWorkoutData(string mailAddress, string adminId, SessionInfo sessionInfo);
        [OperationContract]
        void RemoveWorkout(string therapistID, string patientID, long workoutID, SessionInfo sessionInfo);

        /// <summary>
        /// results is a table of string rows. The task start and finish times are passed as long
        /// values rather than DateTime, in a unit this contract does not fix. The XElement result
        /// lets the server return structured data.
        /// </summary>
        [OperationContract]
        XElement CommitAnalysisResults(List<List<string>> results, XElement xMetadata, string patientId, long workoutId, long taskId, long therapeuticTaskStartTime, long therapeuticTaskTimeFinished, string configId, int therapeuticTaskId, int controlModeId, string hardwareTypeId, string levelId, int categoryId, long researchId, int researchExecutionIndex, SessionInfo sessionInfo);

        [OperationContract]
        void CommitWorkouts(List<Workout> workouts, string patientID, SessionInfo sessionInfo);

        [OperationContract]
        ObservableCollection<Workout> GetWorkoutsFromTo(string patientID, DateTime dtFrom, DateTime dtTo, SessionInfo sessionInfo);

        [OperationContract]
        byte[] GetResource(string patientID, long workoutID, string resourceID, SessionInfo sessionInfo);

        [OperationContract]
        List<byte[]> GetPatientResults(string patientID, SessionInfo sessionInfo);

        [OperationContract]
        WorkoutTemplate GetWorkoutTemplate(long workoutTemplateID, string adminId, string therapistId, SessionInfo sessionInfo);

        [OperationContract]
        ObservableCollection<WorkoutTemplate> GetWorkoutTemplates(string adminId, string therapistId, SessionInfo sessionInfo);

        [OperationContract]
        int CommitWorkoutTemplate(WorkoutTemplate workoutTemplate, string adminId, string therapistId, SessionInfo sessionInfo);

        [OperationContract]
        void RemoveWorkoutTemplate(long workoutTemplateID, string adminId, string therapistId, SessionInfo sessionInfo);

        [OperationContract]
        TrainingPlan GetTrainingPlan(int trainingPlanID, string adminId, string therapistId, SessionInfo sessionInfo);

        [OperationContract]
        ObservableCollection<TrainingPlan> GetTrainingPlans(string adminId, string therapistId, SessionInfo sessionInfo);

        [OperationContract]
        int CommitTrainingPlan(TrainingPlan trainingPlan, string adminId, string therapistId, SessionInfo sessionInfo);

        [OperationContract]
        void RemoveTrainingPlan(int trainingPlanID, string adminId, string therapistId, SessionInfo sessionInfo);

        /// <summary>
        /// A note is addressed by its owner and its subject, each an ID with its own UserType, so
        /// the same noteId can be scoped to different pairs. GetNotes returns notes as strings,
        /// matching the serialized xNote sent here.
        /// </summary>
        [OperationContract]
        void CommitNote(string xNote, long noteId, string ownerId, UserType ownerType, string subjectId, UserType subjectType, SessionInfo sessionInfo);

        [OperationContract]
        void RemoveNote(long noteId, string ownerId, UserType ownerType, string subjectId, UserType subjectType, SessionInfo sessionInfo);

        [OperationContract]
        List<string> GetNotes(string ownerId, UserType ownerType, string subjectId, UserType subjectType, SessionInfo sessionInfo);

        [OperationContract]
        long CreateOrder(Order order, SessionInfo sessionInfo);

        [OperationContract]
        void UpdateOrder(Order order, SessionInfo sessionInfo);

        [OperationContract]
        void OrderMarkAsCompleted(Order order, SessionInfo sessionInfo);

        [OperationContract]
        void OrderMarkAsPaid(Order order, SessionInfo sessionInfo);

        [OperationContract]
        void CancelOrder(Order order, SessionInfo sessionInfo);

        /// <summary>
        /// These defaults apply only to C# callers bound directly to this interface. They are not
        /// part of the WCF message, so a client generated from metadata sends every argument.
        /// </summary>
        [OperationContract]
        ObservableCollection<Order> GetOrders(string vendorId, UserType vendorType, SessionInfo sessionInfo, string clientId = "", UserType clientType = UserType.User, OrderStatus status = OrderStatus.None);

        [OperationContract]
        ObservableCollection<Order> GetOrdersForSalesReport(string supplierId, DateTime from, DateTime to, SessionInfo sessionInfo);

        /// <summary>
        /// A single order is located by both parties, each with its own type, plus the long order
        /// ID.
        /// </summary>
        [OperationContract]
        Order GetOrder(string clientId, UserType clientType, string vendorId, UserType vendorType, long orderdID, SessionInfo sessionInfo);

        [OperationContract]
        void InsertConnectionAdminToPatientEntity(string adminID, string patientLogin, string assignedTherapistId, string patientPassword, SessionInfo sessionInfo);

        [OperationContract]
        void CommitMessageFromTherapist(string xMessage, string patientID, string adminID, long messageID, SessionInfo sessionInfo);

        /// <summary>
        /// messagesCount caps how many messages the caller asks for. Each message comes back as a
        /// string, in the same serialized form as xMessage in CommitMessageFromTherapist.
        /// </summary>
        [OperationContract]
        List<string> GetMessagesFromTherapist(string patientID, string adminID, int messagesCount, SessionInfo sessionInfo);

        /// <summary>
        /// Returns an int, while RemoveProtocol and UpdateProtocol take the protocol ID as a
        /// string, so callers convert between the two. CreateInstructions and its companions follow
        /// the same pattern.
        /// </summary>
        [OperationContract]
        int CreateProtocol(string adminID, string xProtocol, SessionInfo sessionInfo);

        [OperationContract]
        void RemoveProtocol(string adminID, string protocolID, SessionInfo sessionInfo);

        [OperationContract]
        void UpdateProtocol(string adminID, string protocolID, string xProtocol, SessionInfo sessionInfo);

        [OperationContract]
        string GetAdminProtocols(string adminID, SessionInfo sessionInfo);

        /// <summary>
        /// The change time is supplied by the caller, as in DismissFlag, and the bool result
        /// reports the outcome. CompleteResearchTherapistTask adds the patient and workout to the
        /// same task completion.
        /// </summary>
        [OperationContract]
        bool CompleteAnalysisTherapistTask(string adminId, long taskId, DateTime timeOfChange, SessionInfo sessionInfo);

        [OperationContract]
        bool CompleteResearchTherapistTask(string adminId, long taskId, string patientId, long workoutId, DateTime timeOfChange, SessionInfo sessionInfo);

        /// <summary>
        /// Fetches several tasks in one call from a list of IDs. GetTherapistTasks selects tasks by
        /// date range and therapist instead.
        /// </summary>
        [OperationContract]
        List<TherapistTask> GetTherapistTasksByIds(List<long> taskIds, string adminId, SessionInfo sessionInfo);

        [OperationContract]
        List<TherapistTask> GetTherapistTasks(string adminID, DateTime dtFrom, DateTime dtTo, string therapistID, SessionInfo sessionInfo);

        [OperationContract]
        TherapistTask GetTherapistTask(string adminID, long taskID, SessionInfo sessionInfo);

        [OperationContract]
        bool RemoveTherapistTask(string adminID, long taskID, SessionInfo sessionInfo);

        [OperationContract]
        int CommitResearch(Research research, string adminID, SessionInfo sessionInfo);

        [OperationContract]
        void ArchiveResearch(string adminID, long researchID, SessionInfo sessionInfo);

        /// <summary>
        /// A patient joins a research project in a named group, and therapistId is part of the
        /// request. ResearchRemovePatient needs no group or therapist.
        /// </summary>
        [OperationContract]
        void ResearchAddPatient(string adminID, string therapistId, long researchID, string groupId, string patientId, SessionInfo sessionInfo);

        [OperationContract]
        void ResearchRemovePatient(string adminID, long researchID, string patientId, SessionInfo sessionInfo);

        [OperationContract]
        void RestoreResearch(string adminID, long researchID, SessionInfo sessionInfo);

        [OperationContract]
        List<Research> GetResearch(string adminID, bool includeArchived, SessionInfo sessionInfo);

        [OperationContract]
        Research GetSingleResearch(string adminID, long researchID, SessionInfo sessionInfo);

        [OperationContract]
        List<ResearchMember> GetResearchMembers(string adminID, long researchID, string groupID, SessionInfo sessionInfo);

        [OperationContract]
        List<ResearchWorkoutSummary> GetResearchResults(string adminID, long researchId, SessionInfo sessionInfo);

        [OperationContract]
        int CreateInstructions(string adminID, string instructions, SessionInfo sessionInfo);

        [OperationContract]
        void RemoveInstructions(string adminID, string instructionsID, SessionInfo sessionInfo);

        [OperationContract]
        void UpdateInstructions(string adminID, string instructionsID, string instructions, SessionInfo sessionInfo);

        [OperationContract]
        string GetAdminInstructions(string adminID, SessionInfo sessionInfo);

        [OperationContract]
        Document GetDocument(string patientID, DocumentId documentId, SessionInfo sessionInfo);

        [OperationContract]
        void SaveDocument(string patientID, Document document, DocumentId documentId, SessionInfo sessionInfo);

        [OperationContract]
        void SendWorkoutAnalytics(ObservableCollection<WorkoutAnalytics> analytics);

        /// <summary>
        /// Returns a Task, so the service may implement it with the task-based asynchronous
        /// pattern, while clients still see an ordinary request-reply operation.
        /// </summary>
        [OperationContract]
        System.Threading.Tasks.Task<HelperTypeContainer> GetAllTypes();

        [OperationContract]
        void RecreateTestDB();
    }

    /// <summary>
    /// A separate contract with one operation, so a host can expose time on its own endpoint apart
    /// from IServer.
    /// </summary>
    [ServiceContract]
    public interface ITimeServer
    {
        [OperationContract]
        DateTime GetTime();
    }
}
