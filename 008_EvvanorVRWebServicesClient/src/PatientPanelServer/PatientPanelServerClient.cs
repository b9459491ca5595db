namespace Evvanor.VR.WebServicesClient.PatientPanelServer {
    using Evvanor.VR.WebServicesClient.Server;
    using System.Xml.Linq;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class PatientPanelServerClient : System.ServiceModel.ClientBase<IPatientPanelServer>, IPatientPanelServer {
        
        public PatientPanelServerClient() {
        }
        
        public PatientPanelServerClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public PatientPanelServerClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PatientPanelServerClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PatientPanelServerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string GetPatientPanelServerName(int protocolVersion) {
            return base.Channel.GetPatientPanelServerName(protocolVersion);
        }
        
        public System.Threading.Tasks.Task<string> GetPatientPanelServerNameAsync(int protocolVersion) {
            return base.Channel.GetPatientPanelServerNameAsync(protocolVersion);
        }
        
        public System.Xml.Linq.XElement CheckPatientPanelAppVersion(int appVersion, int protocolVersion) {
            return base.Channel.CheckPatientPanelAppVersion(appVersion, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> CheckPatientPanelAppVersionAsync(int appVersion, int protocolVersion) {
            return base.Channel.CheckPatientPanelAppVersionAsync(appVersion, protocolVersion);
        }
        
        public System.Xml.Linq.XElement CheckPatientPanelAppVersionEx(int appVersion, string tag, int protocolVersion) {
            return base.Channel.CheckPatientPanelAppVersionEx(appVersion, tag, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> CheckPatientPanelAppVersionExAsync(int appVersion, string tag, int protocolVersion) {
            return base.Channel.CheckPatientPanelAppVersionExAsync(appVersion, tag, protocolVersion);
        }
        
        public string GetSubscription(string adminLogin, string adminPassword, int protocolVersion) {
            return base.Channel.GetSubscription(adminLogin, adminPassword, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<string> GetSubscriptionAsync(string adminLogin, string adminPassword, int protocolVersion) {
            return base.Channel.GetSubscriptionAsync(adminLogin, adminPassword, protocolVersion);
        }
        
        public string ActivateInstance(System.Guid globalId, string hdata, string machineName, string adminLogin, string adminPassword, int protocolVersion) {
            return base.Channel.ActivateInstance(globalId, hdata, machineName, adminLogin, adminPassword, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<string> ActivateInstanceAsync(System.Guid globalId, string hdata, string machineName, string adminLogin, string adminPassword, int protocolVersion) {
            return base.Channel.ActivateInstanceAsync(globalId, hdata, machineName, adminLogin, adminPassword, protocolVersion);
        }
        
        public System.Xml.Linq.XElement LoginPatientHome(string login, string password, int protocolVersion) {
            return base.Channel.LoginPatientHome(login, password, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> LoginPatientHomeAsync(string login, string password, int protocolVersion) {
            return base.Channel.LoginPatientHomeAsync(login, password, protocolVersion);
        }
        
        public System.Xml.Linq.XElement LoginPatientInstitutional(string login, string password, string adminId, int protocolVersion) {
            return base.Channel.LoginPatientInstitutional(login, password, adminId, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> LoginPatientInstitutionalAsync(string login, string password, string adminId, int protocolVersion) {
            return base.Channel.LoginPatientInstitutionalAsync(login, password, adminId, protocolVersion);
        }
        
        public System.Xml.Linq.XElement LoginPatientBySmartcard(string patientId, string adminId, System.Guid smartCardToken, int protocolVersion) {
            return base.Channel.LoginPatientBySmartcard(patientId, adminId, smartCardToken, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> LoginPatientBySmartcardAsync(string patientId, string adminId, System.Guid smartCardToken, int protocolVersion) {
            return base.Channel.LoginPatientBySmartcardAsync(patientId, adminId, smartCardToken, protocolVersion);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        LoginPatientByTrackerResponse IPatientPanelServer.LoginPatientByTracker(LoginPatientByTrackerRequest request) {
            return base.Channel.LoginPatientByTracker(request);
        }
        
        public string LoginPatientByTracker(string login, string password, int protocolVersion, out string firstName, out string lastName, out string adminId) {
            LoginPatientByTrackerRequest inValue = new LoginPatientByTrackerRequest();
            inValue.login = login;
            inValue.password = password;
            inValue.protocolVersion = protocolVersion;
            LoginPatientByTrackerResponse retVal = ((IPatientPanelServer)(this)).LoginPatientByTracker(inValue);
            firstName = retVal.firstName;
            lastName = retVal.lastName;
            adminId = retVal.adminId;
            return retVal.LoginPatientByTrackerResult;
        }
        
        public System.Threading.Tasks.Task<LoginPatientByTrackerResponse> LoginPatientByTrackerAsync(LoginPatientByTrackerRequest request) {
            return base.Channel.LoginPatientByTrackerAsync(request);
        }
        
        public System.Xml.Linq.XElement LoginPatientByFaceRecognitionFromOnlineInstance(string image, string adminID, int protocolVersion) {
            return base.Channel.LoginPatientByFaceRecognitionFromOnlineInstance(image, adminID, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> LoginPatientByFaceRecognitionFromOnlineInstanceAsync(string image, string adminID, int protocolVersion) {
            return base.Channel.LoginPatientByFaceRecognitionFromOnlineInstanceAsync(image, adminID, protocolVersion);
        }
        
        public System.Xml.Linq.XElement LoginPatientByFaceRecognitionFromOfflineInstance(System.Guid personID, int protocolVersion) {
            return base.Channel.LoginPatientByFaceRecognitionFromOfflineInstance(personID, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> LoginPatientByFaceRecognitionFromOfflineInstanceAsync(System.Guid personID, int protocolVersion) {
            return base.Channel.LoginPatientByFaceRecognitionFromOfflineInstanceAsync(personID, protocolVersion);
        }
        
        public System.Xml.Linq.XElement IdentifyPersonByFaceRecognition(string image, string adminID, int protocolVersion) {
            return base.Channel.IdentifyPersonByFaceRecognition(image, adminID, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> IdentifyPersonByFaceRecognitionAsync(string image, string adminID, int protocolVersion) {
            return base.Channel.IdentifyPersonByFaceRecognitionAsync(image, adminID, protocolVersion);
        }
        
        public System.Xml.Linq.XElement UpdateFaceFromOnlineInstance(string image, string patientID, string adminID, SessionInfo sessionInfo) {
            return base.Channel.UpdateFaceFromOnlineInstance(image, patientID, adminID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> UpdateFaceFromOnlineInstanceAsync(string image, string patientID, string adminID, SessionInfo sessionInfo) {
            return base.Channel.UpdateFaceFromOnlineInstanceAsync(image, patientID, adminID, sessionInfo);
        }
        
        public System.Xml.Linq.XElement UpdateFaceFromOfflineInstance(string image, System.Guid personID, string adminID, int protocolVersion) {
            return base.Channel.UpdateFaceFromOfflineInstance(image, personID, adminID, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> UpdateFaceFromOfflineInstanceAsync(string image, System.Guid personID, string adminID, int protocolVersion) {
            return base.Channel.UpdateFaceFromOfflineInstanceAsync(image, personID, adminID, protocolVersion);
        }
        
        public System.Xml.Linq.XElement UpdateLocalPersonFaceRecognitionData(string patientID, string adminID, System.Guid personID, SessionInfo sessionInfo) {
            return base.Channel.UpdateLocalPersonFaceRecognitionData(patientID, adminID, personID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> UpdateLocalPersonFaceRecognitionDataAsync(string patientID, string adminID, System.Guid personID, SessionInfo sessionInfo) {
            return base.Channel.UpdateLocalPersonFaceRecognitionDataAsync(patientID, adminID, personID, sessionInfo);
        }
        
        public System.Xml.Linq.XElement CreateFaceRecognitionPersonFromOfflineInstance(string image, string patientID, string adminID, int protocolVersion) {
            return base.Channel.CreateFaceRecognitionPersonFromOfflineInstance(image, patientID, adminID, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> CreateFaceRecognitionPersonFromOfflineInstanceAsync(string image, string patientID, string adminID, int protocolVersion) {
            return base.Channel.CreateFaceRecognitionPersonFromOfflineInstanceAsync(image, patientID, adminID, protocolVersion);
        }
        
        public System.Xml.Linq.XElement GetPatientFaceRecognitionID(string patientID, string adminID, SessionInfo sessionInfo) {
            return base.Channel.GetPatientFaceRecognitionID(patientID, adminID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetPatientFaceRecognitionIDAsync(string patientID, string adminID, SessionInfo sessionInfo) {
            return base.Channel.GetPatientFaceRecognitionIDAsync(patientID, adminID, sessionInfo);
        }
        
        public System.Xml.Linq.XElement UpdatePatientSettingsFromPatientPanel(string patientId, string xNewSettings, string elementName, SessionInfo sessionInfo) {
            return base.Channel.UpdatePatientSettingsFromPatientPanel(patientId, xNewSettings, elementName, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> UpdatePatientSettingsFromPatientPanelAsync(string patientId, string xNewSettings, string elementName, SessionInfo sessionInfo) {
            return base.Channel.UpdatePatientSettingsFromPatientPanelAsync(patientId, xNewSettings, elementName, sessionInfo);
        }
        
        public System.Xml.Linq.XElement GetPatientSettingsFromPatientPanel(string patientId, string elementName, SessionInfo sessionInfo) {
            return base.Channel.GetPatientSettingsFromPatientPanel(patientId, elementName, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetPatientSettingsFromPatientPanelAsync(string patientId, string elementName, SessionInfo sessionInfo) {
            return base.Channel.GetPatientSettingsFromPatientPanelAsync(patientId, elementName, sessionInfo);
        }
        
        public string CreatePatientFromPatientPanel(string serializedPatient, string patientLoginRequested, string adminId, string emailForGDPRInformation, string languageForGDPRInformation, int protocolVersion) {
            return base.Channel.CreatePatientFromPatientPanel(serializedPatient, patientLoginRequested, adminId, emailForGDPRInformation, languageForGDPRInformation, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<string> CreatePatientFromPatientPanelAsync(string serializedPatient, string patientLoginRequested, string adminId, string emailForGDPRInformation, string languageForGDPRInformation, int protocolVersion) {
            return base.Channel.CreatePatientFromPatientPanelAsync(serializedPatient, patientLoginRequested, adminId, emailForGDPRInformation, languageForGDPRInformation, protocolVersion);
        }
        
        public System.Xml.Linq.XElement ForcedLogin(string patientId, string adminId, System.Guid forcedLoginToken, int protocolVersion) {
            return base.Channel.ForcedLogin(patientId, adminId, forcedLoginToken, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> ForcedLoginAsync(string patientId, string adminId, System.Guid forcedLoginToken, int protocolVersion) {
            return base.Channel.ForcedLoginAsync(patientId, adminId, forcedLoginToken, protocolVersion);
        }
        
        public System.Xml.Linq.XElement GetInstanceInfo(string hid, System.Guid globalId, string adminId, int protocolVersion) {
            return base.Channel.GetInstanceInfo(hid, globalId, adminId, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetInstanceInfoAsync(string hid, System.Guid globalId, string adminId, int protocolVersion) {
            return base.Channel.GetInstanceInfoAsync(hid, globalId, adminId, protocolVersion);
        }
        
        public System.Xml.Linq.XElement SetInstanceTrainingRoomEndPoint(string adminId, System.Guid instanceId, string endPoint, int protocolVersion) {
            return base.Channel.SetInstanceTrainingRoomEndPoint(adminId, instanceId, endPoint, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> SetInstanceTrainingRoomEndPointAsync(string adminId, System.Guid instanceId, string endPoint, int protocolVersion) {
            return base.Channel.SetInstanceTrainingRoomEndPointAsync(adminId, instanceId, endPoint, protocolVersion);
        }
        
        public System.Xml.Linq.XElement UpdatePatientFromHomeInstance(string serializedPatient, SessionInfo sessionInfo) {
            return base.Channel.UpdatePatientFromHomeInstance(serializedPatient, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> UpdatePatientFromHomeInstanceAsync(string serializedPatient, SessionInfo sessionInfo) {
            return base.Channel.UpdatePatientFromHomeInstanceAsync(serializedPatient, sessionInfo);
        }
        
        public System.Xml.Linq.XElement UpdatePatientFromInstitutionalInstance(string serializedPatient, string adminId, SessionInfo sessionInfo) {
            return base.Channel.UpdatePatientFromInstitutionalInstance(serializedPatient, adminId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> UpdatePatientFromInstitutionalInstanceAsync(string serializedPatient, string adminId, SessionInfo sessionInfo) {
            return base.Channel.UpdatePatientFromInstitutionalInstanceAsync(serializedPatient, adminId, sessionInfo);
        }
        
        public System.Xml.Linq.XElement SendPatientsGDPRDocumentViaMail(string email, string language, SessionInfo sessionInfo) {
            return base.Channel.SendPatientsGDPRDocumentViaMail(email, language, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> SendPatientsGDPRDocumentViaMailAsync(string email, string language, SessionInfo sessionInfo) {
            return base.Channel.SendPatientsGDPRDocumentViaMailAsync(email, language, sessionInfo);
        }
        
        public System.Xml.Linq.XElement MarkGDPRInformationAsDeliveredFromPatientPanel(string patientId, SessionInfo sessionInfo) {
            return base.Channel.MarkGDPRInformationAsDeliveredFromPatientPanel(patientId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> MarkGDPRInformationAsDeliveredFromPatientPanelAsync(string patientId, SessionInfo sessionInfo) {
            return base.Channel.MarkGDPRInformationAsDeliveredFromPatientPanelAsync(patientId, sessionInfo);
        }
        
        public System.Xml.Linq.XElement GetPatientSockInfo(SessionInfo sessionInfo) {
            return base.Channel.GetPatientSockInfo(sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetPatientSockInfoAsync(SessionInfo sessionInfo) {
            return base.Channel.GetPatientSockInfoAsync(sessionInfo);
        }
        
        public System.Xml.Linq.XElement GetPatientResultsForPatientPanel(string patientID, SessionInfo sessionInfo) {
            return base.Channel.GetPatientResultsForPatientPanel(patientID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetPatientResultsForPatientPanelAsync(string patientID, SessionInfo sessionInfo) {
            return base.Channel.GetPatientResultsForPatientPanelAsync(patientID, sessionInfo);
        }
        
        public System.Xml.Linq.XElement CommitWorkoutResults(System.Xml.Linq.XElement xResults, int protocolVersion) {
            return base.Channel.CommitWorkoutResults(xResults, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> CommitWorkoutResultsAsync(System.Xml.Linq.XElement xResults, int protocolVersion) {
            return base.Channel.CommitWorkoutResultsAsync(xResults, protocolVersion);
        }
        
        public string CommitWorkoutResultsByTracker(string patientID, string xWorkout, string xResults, int protocolVersion) {
            return base.Channel.CommitWorkoutResultsByTracker(patientID, xWorkout, xResults, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<string> CommitWorkoutResultsByTrackerAsync(string patientID, string xWorkout, string xResults, int protocolVersion) {
            return base.Channel.CommitWorkoutResultsByTrackerAsync(patientID, xWorkout, xResults, protocolVersion);
        }
        
        public System.Xml.Linq.XElement CommitWorkoutClone(System.Xml.Linq.XElement xWorkout, string patientID, SessionInfo sessionInfo) {
            return base.Channel.CommitWorkoutClone(xWorkout, patientID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> CommitWorkoutCloneAsync(System.Xml.Linq.XElement xWorkout, string patientID, SessionInfo sessionInfo) {
            return base.Channel.CommitWorkoutCloneAsync(xWorkout, patientID, sessionInfo);
        }
        
        public System.Xml.Linq.XElement GetXWorkoutsFromTo(string patientID, System.DateTime dtFrom, System.DateTime dtTo, SessionInfo sessionInfo) {
            return base.Channel.GetXWorkoutsFromTo(patientID, dtFrom, dtTo, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetXWorkoutsFromToAsync(string patientID, System.DateTime dtFrom, System.DateTime dtTo, SessionInfo sessionInfo) {
            return base.Channel.GetXWorkoutsFromToAsync(patientID, dtFrom, dtTo, sessionInfo);
        }
        
        public System.Xml.Linq.XElement GetWorkoutFromPatientPanel(string patientID, long workoutID, SessionInfo sessionInfo) {
            return base.Channel.GetWorkoutFromPatientPanel(patientID, workoutID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetWorkoutFromPatientPanelAsync(string patientID, long workoutID, SessionInfo sessionInfo) {
            return base.Channel.GetWorkoutFromPatientPanelAsync(patientID, workoutID, sessionInfo);
        }
        
        public System.Xml.Linq.XElement GetWorkoutTemplatesForPatientPanel(string adminId, System.Guid patientPanelInstanceId, int protocolVersion) {
            return base.Channel.GetWorkoutTemplatesForPatientPanel(adminId, patientPanelInstanceId, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetWorkoutTemplatesForPatientPanelAsync(string adminId, System.Guid patientPanelInstanceId, int protocolVersion) {
            return base.Channel.GetWorkoutTemplatesForPatientPanelAsync(adminId, patientPanelInstanceId, protocolVersion);
        }
        
        public System.Xml.Linq.XElement GetPatientResultsXml(string patientID, SessionInfo sessionInfo) {
            return base.Channel.GetPatientResultsXml(patientID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetPatientResultsXmlAsync(string patientID, SessionInfo sessionInfo) {
            return base.Channel.GetPatientResultsXmlAsync(patientID, sessionInfo);
        }
        
        public System.Xml.Linq.XElement GetInstitutionsNames(System.Xml.Linq.XElement institutions, SessionInfo sessionInfo) {
            return base.Channel.GetInstitutionsNames(institutions, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetInstitutionsNamesAsync(System.Xml.Linq.XElement institutions, SessionInfo sessionInfo) {
            return base.Channel.GetInstitutionsNamesAsync(institutions, sessionInfo);
        }
        
        public System.Xml.Linq.XElement CommitMessageFromPatient(string xMessage, string patientID, string adminID, long messageID, SessionInfo sessionInfo) {
            return base.Channel.CommitMessageFromPatient(xMessage, patientID, adminID, messageID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> CommitMessageFromPatientAsync(string xMessage, string patientID, string adminID, long messageID, SessionInfo sessionInfo) {
            return base.Channel.CommitMessageFromPatientAsync(xMessage, patientID, adminID, messageID, sessionInfo);
        }
        
        public System.Xml.Linq.XElement GetMessagesFromPatient(string patientID, int messagesCount, SessionInfo sessionInfo) {
            return base.Channel.GetMessagesFromPatient(patientID, messagesCount, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetMessagesFromPatientAsync(string patientID, int messagesCount, SessionInfo sessionInfo) {
            return base.Channel.GetMessagesFromPatientAsync(patientID, messagesCount, sessionInfo);
        }
        
        public System.Xml.Linq.XElement GetMessagesInfo(string patientID, SessionInfo sessionInfo) {
            return base.Channel.GetMessagesInfo(patientID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetMessagesInfoAsync(string patientID, SessionInfo sessionInfo) {
            return base.Channel.GetMessagesInfoAsync(patientID, sessionInfo);
        }
        
        public string GetModulesDatabaseEx(int protocolVersion) {
            return base.Channel.GetModulesDatabaseEx(protocolVersion);
        }
        
        public System.Threading.Tasks.Task<string> GetModulesDatabaseExAsync(int protocolVersion) {
            return base.Channel.GetModulesDatabaseExAsync(protocolVersion);
        }
        
        public System.Xml.Linq.XElement VerifyAdmin(string adminLogin, string adminPassword, int protocolVersion) {
            return base.Channel.VerifyAdmin(adminLogin, adminPassword, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> VerifyAdminAsync(string adminLogin, string adminPassword, int protocolVersion) {
            return base.Channel.VerifyAdminAsync(adminLogin, adminPassword, protocolVersion);
        }
        
        public System.Xml.Linq.XElement ChangePatientPassword(string oldPassword, string newPassword, SessionInfo sessionInfo) {
            return base.Channel.ChangePatientPassword(oldPassword, newPassword, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> ChangePatientPasswordAsync(string oldPassword, string newPassword, SessionInfo sessionInfo) {
            return base.Channel.ChangePatientPasswordAsync(oldPassword, newPassword, sessionInfo);
        }
        
        public System.Xml.Linq.XElement SendFeedBackViaMail(string log, string errorsList, string userComment, string aditionalInfo, int protocolVersion) {
            return base.Channel.SendFeedBackViaMail(log, errorsList, userComment, aditionalInfo, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> SendFeedBackViaMailAsync(string log, string errorsList, string userComment, string aditionalInfo, int protocolVersion) {
            return base.Channel.SendFeedBackViaMailAsync(log, errorsList, userComment, aditionalInfo, protocolVersion);
        }
        
        public System.Xml.Linq.XElement SendFeedBackViaMailDebug(string log, string errorsList, string userComment, string mail) {
            return base.Channel.SendFeedBackViaMailDebug(log, errorsList, userComment, mail);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> SendFeedBackViaMailDebugAsync(string log, string errorsList, string userComment, string mail) {
            return base.Channel.SendFeedBackViaMailDebugAsync(log, errorsList, userComment, mail);
        }
        
        public System.Xml.Linq.XElement SendEmailFromPatientPanel(string email, string subject, string content, SessionInfo sessionInfo) {
            return base.Channel.SendEmailFromPatientPanel(email, subject, content, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> SendEmailFromPatientPanelAsync(string email, string subject, string content, SessionInfo sessionInfo) {
            return base.Channel.SendEmailFromPatientPanelAsync(email, subject, content, sessionInfo);
        }
        
        public System.Xml.Linq.XElement DeliverAgreementFromPatientPanel(string patientId, System.Xml.Linq.XElement agreementAcceptanceInfos, SessionInfo sessionInfo) {
            return base.Channel.DeliverAgreementFromPatientPanel(patientId, agreementAcceptanceInfos, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> DeliverAgreementFromPatientPanelAsync(string patientId, System.Xml.Linq.XElement agreementAcceptanceInfos, SessionInfo sessionInfo) {
            return base.Channel.DeliverAgreementFromPatientPanelAsync(patientId, agreementAcceptanceInfos, sessionInfo);
        }
        
        public System.Xml.Linq.XElement CreatePatientWithAgreementsFromPatientPanel(string serializedPatient, string patientLoginRequested, string adminId, System.Xml.Linq.XElement agreementAcceptanceInfos, int protocolVersion) {
            return base.Channel.CreatePatientWithAgreementsFromPatientPanel(serializedPatient, patientLoginRequested, adminId, agreementAcceptanceInfos, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> CreatePatientWithAgreementsFromPatientPanelAsync(string serializedPatient, string patientLoginRequested, string adminId, System.Xml.Linq.XElement agreementAcceptanceInfos, int protocolVersion) {
            return base.Channel.CreatePatientWithAgreementsFromPatientPanelAsync(serializedPatient, patientLoginRequested, adminId, agreementAcceptanceInfos, protocolVersion);
        }
        
        public System.Xml.Linq.XElement GetPronunciationAssessment(string wavData, string referenceText, SessionInfo sessionInfo) {
            return base.Channel.GetPronunciationAssessment(wavData, referenceText, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetPronunciationAssessmentAsync(string wavData, string referenceText, SessionInfo sessionInfo) {
            return base.Channel.GetPronunciationAssessmentAsync(wavData, referenceText, sessionInfo);
        }
        
        public System.Xml.Linq.XElement GetSimpleTrialInfo(string computerHardwareId, int protocolVersion) {
            return base.Channel.GetSimpleTrialInfo(computerHardwareId, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetSimpleTrialInfoAsync(string computerHardwareId, int protocolVersion) {
            return base.Channel.GetSimpleTrialInfoAsync(computerHardwareId, protocolVersion);
        }
        
        public System.Xml.Linq.XElement CommitSimpleTrialWorkout(string computerHardwareId, string workoutTemplateName, int protocolVersion) {
            return base.Channel.CommitSimpleTrialWorkout(computerHardwareId, workoutTemplateName, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> CommitSimpleTrialWorkoutAsync(string computerHardwareId, string workoutTemplateName, int protocolVersion) {
            return base.Channel.CommitSimpleTrialWorkoutAsync(computerHardwareId, workoutTemplateName, protocolVersion);
        }
        
        public System.Xml.Linq.XElement CommitSimpleTrialWorkoutResults(string computerHardwareId, long timePlanned, int completeness, int avgAccuracy, int protocolVersion) {
            return base.Channel.CommitSimpleTrialWorkoutResults(computerHardwareId, timePlanned, completeness, avgAccuracy, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> CommitSimpleTrialWorkoutResultsAsync(string computerHardwareId, long timePlanned, int completeness, int avgAccuracy, int protocolVersion) {
            return base.Channel.CommitSimpleTrialWorkoutResultsAsync(computerHardwareId, timePlanned, completeness, avgAccuracy, protocolVersion);
        }
    }
}
