namespace Evvanor.VR.WebServicesClient.Server {
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ServerClient : System.ServiceModel.ClientBase<WebServicesClient.Server.IServer>, WebServicesClient.Server.IServer {
        
        public ServerClient() {
        }
        
        public ServerClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ServerClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServerClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.ResearchMember> GetResearchMembers(string adminID, long researchID, string groupID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetResearchMembers(adminID, researchID, groupID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.ResearchMember>> GetResearchMembersAsync(string adminID, long researchID, string groupID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetResearchMembersAsync(adminID, researchID, groupID, sessionInfo);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.ResearchWorkoutSummary> GetResearchResults(string adminID, long researchId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetResearchResults(adminID, researchId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.ResearchWorkoutSummary>> GetResearchResultsAsync(string adminID, long researchId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetResearchResultsAsync(adminID, researchId, sessionInfo);
        }
        
        public int CreateInstructions(string adminID, string instructions, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CreateInstructions(adminID, instructions, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<int> CreateInstructionsAsync(string adminID, string instructions, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CreateInstructionsAsync(adminID, instructions, sessionInfo);
        }
        
        public void RemoveInstructions(string adminID, string instructionsID, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.RemoveInstructions(adminID, instructionsID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task RemoveInstructionsAsync(string adminID, string instructionsID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.RemoveInstructionsAsync(adminID, instructionsID, sessionInfo);
        }
        
        public void UpdateInstructions(string adminID, string instructionsID, string instructions, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.UpdateInstructions(adminID, instructionsID, instructions, sessionInfo);
        }
        
        public System.Threading.Tasks.Task UpdateInstructionsAsync(string adminID, string instructionsID, string instructions, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.UpdateInstructionsAsync(adminID, instructionsID, instructions, sessionInfo);
        }
        
        public string GetAdminInstructions(string adminID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetAdminInstructions(adminID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<string> GetAdminInstructionsAsync(string adminID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetAdminInstructionsAsync(adminID, sessionInfo);
        }
        
        public WebServicesClient.Server.Document GetDocument(string patientID, WebServicesClient.Server.DocumentId documentId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetDocument(patientID, documentId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<WebServicesClient.Server.Document> GetDocumentAsync(string patientID, WebServicesClient.Server.DocumentId documentId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetDocumentAsync(patientID, documentId, sessionInfo);
        }
        
        public void SaveDocument(string patientID, WebServicesClient.Server.Document document, WebServicesClient.Server.DocumentId documentId, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.SaveDocument(patientID, document, documentId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task SaveDocumentAsync(string patientID, WebServicesClient.Server.Document document, WebServicesClient.Server.DocumentId documentId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.SaveDocumentAsync(patientID, document, documentId, sessionInfo);
        }
        
        public void SendWorkoutAnalytics(System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.WorkoutAnalytics> analytics) {
            base.Channel.SendWorkoutAnalytics(analytics);
        }
        
        public System.Threading.Tasks.Task SendWorkoutAnalyticsAsync(System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.WorkoutAnalytics> analytics) {
            return base.Channel.SendWorkoutAnalyticsAsync(analytics);
        }
        
        public WebServicesClient.Server.HelperTypeContainer GetAllTypes() {
            return base.Channel.GetAllTypes();
        }
        
        public System.Threading.Tasks.Task<WebServicesClient.Server.HelperTypeContainer> GetAllTypesAsync() {
            return base.Channel.GetAllTypesAsync();
        }
        
        public void RecreateTestDB() {
            base.Channel.RecreateTestDB();
        }
        
        public System.Threading.Tasks.Task RecreateTestDBAsync() {
            return base.Channel.RecreateTestDBAsync();
        }
        
        public string GetServerName() {
            return base.Channel.GetServerName();
        }
        
        public System.Threading.Tasks.Task<string> GetServerNameAsync() {
            return base.Channel.GetServerNameAsync();
        }
        
        public void OnlineSetTableName(string tableName) {
            base.Channel.OnlineSetTableName(tableName);
        }
        
        public System.Threading.Tasks.Task OnlineSetTableNameAsync(string tableName) {
            return base.Channel.OnlineSetTableNameAsync(tableName);
        }
        
        public bool CheckAppVersion(int appVersion, int protocolVersion) {
            return base.Channel.CheckAppVersion(appVersion, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<bool> CheckAppVersionAsync(int appVersion, int protocolVersion) {
            return base.Channel.CheckAppVersionAsync(appVersion, protocolVersion);
        }
        
        public System.Xml.Linq.XElement CheckAppVersionEx(int appVersion, int protocolVersion, string panelType, string tag) {
            return base.Channel.CheckAppVersionEx(appVersion, protocolVersion, panelType, tag);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> CheckAppVersionExAsync(int appVersion, int protocolVersion, string panelType, string tag) {
            return base.Channel.CheckAppVersionExAsync(appVersion, protocolVersion, panelType, tag);
        }
        
        public void SendFeedbeckViaMail(WebServicesClient.Server.SessionInfo sessionInfo, byte[] log, string errorsList, string userComment) {
            base.Channel.SendFeedbeckViaMail(sessionInfo, log, errorsList, userComment);
        }
        
        public System.Threading.Tasks.Task SendFeedbeckViaMailAsync(WebServicesClient.Server.SessionInfo sessionInfo, byte[] log, string errorsList, string userComment) {
            return base.Channel.SendFeedbeckViaMailAsync(sessionInfo, log, errorsList, userComment);
        }
        
        public void SendLegalDocumentViaMail(WebServicesClient.Server.User user, bool isGDPRIncluded, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.SendLegalDocumentViaMail(user, isGDPRIncluded, sessionInfo);
        }
        
        public System.Threading.Tasks.Task SendLegalDocumentViaMailAsync(WebServicesClient.Server.User user, bool isGDPRIncluded, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.SendLegalDocumentViaMailAsync(user, isGDPRIncluded, sessionInfo);
        }
        
        public void SendEmail(string email, string subject, string content, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.SendEmail(email, subject, content, sessionInfo);
        }
        
        public System.Threading.Tasks.Task SendEmailAsync(string email, string subject, string content, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.SendEmailAsync(email, subject, content, sessionInfo);
        }
        
        public void MarkGDPRInformationAsDelivered(WebServicesClient.Server.MinimalDataToIdentifyUserInDatabase userData, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.MarkGDPRInformationAsDelivered(userData, sessionInfo);
        }
        
        public System.Threading.Tasks.Task MarkGDPRInformationAsDeliveredAsync(WebServicesClient.Server.MinimalDataToIdentifyUserInDatabase userData, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.MarkGDPRInformationAsDeliveredAsync(userData, sessionInfo);
        }
        
        public void DeliverAgreement(
                    WebServicesClient.Server.MinimalDataToIdentifyUserInDatabase userData, 
                    System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.AgreementAcceptanceInfo> agreementAcceptanceInfos, 
                    WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.DeliverAgreement(userData, agreementAcceptanceInfos, sessionInfo);
        }
        
        public System.Threading.Tasks.Task DeliverAgreementAsync(
                    WebServicesClient.Server.MinimalDataToIdentifyUserInDatabase userData, 
                    System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.AgreementAcceptanceInfo> agreementAcceptanceInfos, 
                    WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.DeliverAgreementAsync(userData, agreementAcceptanceInfos, sessionInfo);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.ActivityLogMessage> GetActivityLogMessages(WebServicesClient.Server.UserType userType, string userID, System.DateTime dtFrom, System.DateTime dtTo, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetActivityLogMessages(userType, userID, dtFrom, dtTo, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.ActivityLogMessage>> GetActivityLogMessagesAsync(WebServicesClient.Server.UserType userType, string userID, System.DateTime dtFrom, System.DateTime dtTo, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetActivityLogMessagesAsync(userType, userID, dtFrom, dtTo, sessionInfo);
        }
        
        public void ChangeUserPassword(WebServicesClient.Server.UserType userType, string userID, string superiorID, string newPassword, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.ChangeUserPassword(userType, userID, superiorID, newPassword, sessionInfo);
        }
        
        public System.Threading.Tasks.Task ChangeUserPasswordAsync(WebServicesClient.Server.UserType userType, string userID, string superiorID, string newPassword, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.ChangeUserPasswordAsync(userType, userID, superiorID, newPassword, sessionInfo);
        }
        
        public void CreatePatientWithAgreements(
                    string serializedPatient, 
                    string patientLoginRequested, 
                    string adminId, 
                    string assignedTherapistId, 
                    System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.AgreementAcceptanceInfo> agreementAcceptanceInfos, 
                    WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.CreatePatientWithAgreements(serializedPatient, patientLoginRequested, adminId, assignedTherapistId, agreementAcceptanceInfos, sessionInfo);
        }
        
        public System.Threading.Tasks.Task CreatePatientWithAgreementsAsync(
                    string serializedPatient, 
                    string patientLoginRequested, 
                    string adminId, 
                    string assignedTherapistId, 
                    System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.AgreementAcceptanceInfo> agreementAcceptanceInfos, 
                    WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CreatePatientWithAgreementsAsync(serializedPatient, patientLoginRequested, adminId, assignedTherapistId, agreementAcceptanceInfos, sessionInfo);
        }
        
        public void CommitProducer(WebServicesClient.Server.Producer p, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.CommitProducer(p, sessionInfo);
        }
        
        public System.Threading.Tasks.Task CommitProducerAsync(WebServicesClient.Server.Producer p, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CommitProducerAsync(p, sessionInfo);
        }
        
        public WebServicesClient.Server.Producer LoginProducer(string password) {
            return base.Channel.LoginProducer(password);
        }
        
        public System.Threading.Tasks.Task<WebServicesClient.Server.Producer> LoginProducerAsync(string password) {
            return base.Channel.LoginProducerAsync(password);
        }
        
        public string GetModulesDatabase(int protocolVersion) {
            return base.Channel.GetModulesDatabase(protocolVersion);
        }
        
        public System.Threading.Tasks.Task<string> GetModulesDatabaseAsync(int protocolVersion) {
            return base.Channel.GetModulesDatabaseAsync(protocolVersion);
        }
        
        public void DeactivateOfflineServer(long hardwareID, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.DeactivateOfflineServer(hardwareID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task DeactivateOfflineServerAsync(long hardwareID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.DeactivateOfflineServerAsync(hardwareID, sessionInfo);
        }
        
        public void ReturnAllAwaitingDeletedModules(string adminID, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.ReturnAllAwaitingDeletedModules(adminID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task ReturnAllAwaitingDeletedModulesAsync(string adminID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.ReturnAllAwaitingDeletedModulesAsync(adminID, sessionInfo);
        }
        
        public WebServicesClient.Server.Admin GetAdminThatUsesGivenSentinel(long hardwareID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetAdminThatUsesGivenSentinel(hardwareID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<WebServicesClient.Server.Admin> GetAdminThatUsesGivenSentinelAsync(long hardwareID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetAdminThatUsesGivenSentinelAsync(hardwareID, sessionInfo);
        }
        
        public WebServicesClient.Server.Supplier LoginSupplier(string login, string password) {
            return base.Channel.LoginSupplier(login, password);
        }
        
        public System.Threading.Tasks.Task<WebServicesClient.Server.Supplier> LoginSupplierAsync(string login, string password) {
            return base.Channel.LoginSupplierAsync(login, password);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Supplier> GetSuppliers(WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetSuppliers(sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Supplier>> GetSuppliersAsync(WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetSuppliersAsync(sessionInfo);
        }
        
        public void CreateSupplier(WebServicesClient.Server.Supplier s, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.CreateSupplier(s, sessionInfo);
        }
        
        public System.Threading.Tasks.Task CreateSupplierAsync(WebServicesClient.Server.Supplier s, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CreateSupplierAsync(s, sessionInfo);
        }
        
        public void RemoveSupplier(WebServicesClient.Server.Supplier s, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.RemoveSupplier(s, sessionInfo);
        }
        
        public System.Threading.Tasks.Task RemoveSupplierAsync(WebServicesClient.Server.Supplier s, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.RemoveSupplierAsync(s, sessionInfo);
        }
        
        public void UpdateSupplier(WebServicesClient.Server.Supplier s, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.UpdateSupplier(s, sessionInfo);
        }
        
        public System.Threading.Tasks.Task UpdateSupplierAsync(WebServicesClient.Server.Supplier s, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.UpdateSupplierAsync(s, sessionInfo);
        }
        
        public WebServicesClient.Server.Distributor GetDistributor(string distributorID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetDistributor(distributorID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<WebServicesClient.Server.Distributor> GetDistributorAsync(string distributorID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetDistributorAsync(distributorID, sessionInfo);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Distributor> GetDistributors(WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetDistributors(sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Distributor>> GetDistributorsAsync(WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetDistributorsAsync(sessionInfo);
        }
        
        public void UpdateDistributor(WebServicesClient.Server.Distributor d, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.UpdateDistributor(d, sessionInfo);
        }
        
        public System.Threading.Tasks.Task UpdateDistributorAsync(WebServicesClient.Server.Distributor d, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.UpdateDistributorAsync(d, sessionInfo);
        }
        
        public void CreateDistributor(WebServicesClient.Server.Distributor d, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.CreateDistributor(d, sessionInfo);
        }
        
        public System.Threading.Tasks.Task CreateDistributorAsync(WebServicesClient.Server.Distributor d, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CreateDistributorAsync(d, sessionInfo);
        }
        
        public void CreateOrUpdateExclusivity(WebServicesClient.Server.Exclusivity e, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.CreateOrUpdateExclusivity(e, sessionInfo);
        }
        
        public System.Threading.Tasks.Task CreateOrUpdateExclusivityAsync(WebServicesClient.Server.Exclusivity e, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CreateOrUpdateExclusivityAsync(e, sessionInfo);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Exclusivity> CheckExclusivity(string country, string module, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CheckExclusivity(country, module, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Exclusivity>> CheckExclusivityAsync(string country, string module, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CheckExclusivityAsync(country, module, sessionInfo);
        }
        
        public void RemoveExclusivity(WebServicesClient.Server.Exclusivity e, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.RemoveExclusivity(e, sessionInfo);
        }
        
        public System.Threading.Tasks.Task RemoveExclusivityAsync(WebServicesClient.Server.Exclusivity e, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.RemoveExclusivityAsync(e, sessionInfo);
        }
        
        public void RemoveDistributor(WebServicesClient.Server.Distributor d, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.RemoveDistributor(d, sessionInfo);
        }
        
        public System.Threading.Tasks.Task RemoveDistributorAsync(WebServicesClient.Server.Distributor d, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.RemoveDistributorAsync(d, sessionInfo);
        }
        
        public WebServicesClient.Server.Distributor LoginDistributor(string login, string password) {
            return base.Channel.LoginDistributor(login, password);
        }
        
        public System.Threading.Tasks.Task<WebServicesClient.Server.Distributor> LoginDistributorAsync(string login, string password) {
            return base.Channel.LoginDistributorAsync(login, password);
        }
        
        public void RemoveModuleFromSubscription(string moduleId, bool isDemo, string globalId, string adminId, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.RemoveModuleFromSubscription(moduleId, isDemo, globalId, adminId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task RemoveModuleFromSubscriptionAsync(string moduleId, bool isDemo, string globalId, string adminId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.RemoveModuleFromSubscriptionAsync(moduleId, isDemo, globalId, adminId, sessionInfo);
        }
        
        public void ReturnDeletedModulesToDistributor(string adminId, string xSubscription, long sentinelHardwareId) {
            base.Channel.ReturnDeletedModulesToDistributor(adminId, xSubscription, sentinelHardwareId);
        }
        
        public System.Threading.Tasks.Task ReturnDeletedModulesToDistributorAsync(string adminId, string xSubscription, long sentinelHardwareId) {
            return base.Channel.ReturnDeletedModulesToDistributorAsync(adminId, xSubscription, sentinelHardwareId);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Giveback> GetReturnsOfProductsToDistributor(string distributorId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetReturnsOfProductsToDistributor(distributorId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Giveback>> GetReturnsOfProductsToDistributorAsync(string distributorId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetReturnsOfProductsToDistributorAsync(distributorId, sessionInfo);
        }
        
        public string GetLocalServerDataFile(string adminID, long hId) {
            return base.Channel.GetLocalServerDataFile(adminID, hId);
        }
        
        public System.Threading.Tasks.Task<string> GetLocalServerDataFileAsync(string adminID, long hId) {
            return base.Channel.GetLocalServerDataFileAsync(adminID, hId);
        }
        
        public WebServicesClient.Server.Admin GetAdmin(string adminID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetAdmin(adminID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<WebServicesClient.Server.Admin> GetAdminAsync(string adminID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetAdminAsync(adminID, sessionInfo);
        }
        
        public WebServicesClient.Server.Admin LoginAdmin(string login, string password) {
            return base.Channel.LoginAdmin(login, password);
        }
        
        public System.Threading.Tasks.Task<WebServicesClient.Server.Admin> LoginAdminAsync(string login, string password) {
            return base.Channel.LoginAdminAsync(login, password);
        }
        
        public void UpdateAdmin(WebServicesClient.Server.Admin a, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.UpdateAdmin(a, sessionInfo);
        }
        
        public System.Threading.Tasks.Task UpdateAdminAsync(WebServicesClient.Server.Admin a, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.UpdateAdminAsync(a, sessionInfo);
        }
        
        public void CreateAdmin(WebServicesClient.Server.Admin a, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.CreateAdmin(a, sessionInfo);
        }
        
        public System.Threading.Tasks.Task CreateAdminAsync(WebServicesClient.Server.Admin a, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CreateAdminAsync(a, sessionInfo);
        }
        
        public void CreateAdminWithData(WebServicesClient.Server.Admin a, string therapistPassword, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.CreateAdminWithData(a, therapistPassword, sessionInfo);
        }
        
        public System.Threading.Tasks.Task CreateAdminWithDataAsync(WebServicesClient.Server.Admin a, string therapistPassword, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CreateAdminWithDataAsync(a, therapistPassword, sessionInfo);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Admin> GetAdmins(string distributorID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetAdmins(distributorID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Admin>> GetAdminsAsync(string distributorID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetAdminsAsync(distributorID, sessionInfo);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Admin> GetAllAdmins(WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetAllAdmins(sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Admin>> GetAllAdminsAsync(WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetAllAdminsAsync(sessionInfo);
        }
        
        public int GetAdminHomeSubscriptionDaysLeft(string adminID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetAdminHomeSubscriptionDaysLeft(adminID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<int> GetAdminHomeSubscriptionDaysLeftAsync(string adminID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetAdminHomeSubscriptionDaysLeftAsync(adminID, sessionInfo);
        }
        
        public string GetAdminSubscription(string adminID, int protocolVersion) {
            return base.Channel.GetAdminSubscription(adminID, protocolVersion);
        }
        
        public System.Threading.Tasks.Task<string> GetAdminSubscriptionAsync(string adminID, int protocolVersion) {
            return base.Channel.GetAdminSubscriptionAsync(adminID, protocolVersion);
        }
        
        public void CheckAdminPassword(string adminId, string password, int protocolVersion) {
            base.Channel.CheckAdminPassword(adminId, password, protocolVersion);
        }
        
        public System.Threading.Tasks.Task CheckAdminPasswordAsync(string adminId, string password, int protocolVersion) {
            return base.Channel.CheckAdminPasswordAsync(adminId, password, protocolVersion);
        }
        
        public bool CheckTherapistPassword(string login, string password, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CheckTherapistPassword(login, password, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<bool> CheckTherapistPasswordAsync(string login, string password, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CheckTherapistPasswordAsync(login, password, sessionInfo);
        }
        
        public string ActivateOfflineServer(string adminID, long hardwareID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.ActivateOfflineServer(adminID, hardwareID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<string> ActivateOfflineServerAsync(string adminID, long hardwareID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.ActivateOfflineServerAsync(adminID, hardwareID, sessionInfo);
        }
        
        public string GetAdminEntity(WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetAdminEntity(sessionInfo);
        }
        
        public System.Threading.Tasks.Task<string> GetAdminEntityAsync(WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetAdminEntityAsync(sessionInfo);
        }
        
        public string GetLocalAdminID() {
            return base.Channel.GetLocalAdminID();
        }
        
        public System.Threading.Tasks.Task<string> GetLocalAdminIDAsync() {
            return base.Channel.GetLocalAdminIDAsync();
        }
        
        public string GetAdminZOHOSubscription(string adminId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetAdminZOHOSubscription(adminId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<string> GetAdminZOHOSubscriptionAsync(string adminId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetAdminZOHOSubscriptionAsync(adminId, sessionInfo);
        }
        
        public string GetAvailableZOHOAddons(WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetAvailableZOHOAddons(sessionInfo);
        }
        
        public System.Threading.Tasks.Task<string> GetAvailableZOHOAddonsAsync(WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetAvailableZOHOAddonsAsync(sessionInfo);
        }
        
        public string GetZOHOCreditCardUpdateURL(string adminId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetZOHOCreditCardUpdateURL(adminId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<string> GetZOHOCreditCardUpdateURLAsync(string adminId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetZOHOCreditCardUpdateURLAsync(adminId, sessionInfo);
        }
        
        public string GetZOHOCreateSubscriptionURL(string adminId, System.Collections.Generic.Dictionary<string, int> products, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetZOHOCreateSubscriptionURL(adminId, products, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<string> GetZOHOCreateSubscriptionURLAsync(string adminId, System.Collections.Generic.Dictionary<string, int> products, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetZOHOCreateSubscriptionURLAsync(adminId, products, sessionInfo);
        }
        
        public string UpdateZOHOSubscription(string adminId, System.Collections.Generic.Dictionary<string, int> products, string cardId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.UpdateZOHOSubscription(adminId, products, cardId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<string> UpdateZOHOSubscriptionAsync(string adminId, System.Collections.Generic.Dictionary<string, int> products, string cardId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.UpdateZOHOSubscriptionAsync(adminId, products, cardId, sessionInfo);
        }
        
        public string GetZOHOCustomer(string adminId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetZOHOCustomer(adminId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<string> GetZOHOCustomerAsync(string adminId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetZOHOCustomerAsync(adminId, sessionInfo);
        }
        
        public string DeleteZOHOCreditCard(string customerId, string cardId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.DeleteZOHOCreditCard(customerId, cardId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<string> DeleteZOHOCreditCardAsync(string customerId, string cardId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.DeleteZOHOCreditCardAsync(customerId, cardId, sessionInfo);
        }
        
        public void CreateTherapist(WebServicesClient.Server.Therapist t, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.CreateTherapist(t, sessionInfo);
        }
        
        public System.Threading.Tasks.Task CreateTherapistAsync(WebServicesClient.Server.Therapist t, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CreateTherapistAsync(t, sessionInfo);
        }
        
        public void UpdateTherapist(WebServicesClient.Server.Therapist t, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.UpdateTherapist(t, sessionInfo);
        }
        
        public System.Threading.Tasks.Task UpdateTherapistAsync(WebServicesClient.Server.Therapist t, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.UpdateTherapistAsync(t, sessionInfo);
        }
        
        public void CreateOrUpdateLocalTherapist(WebServicesClient.Server.Therapist t, string therapistHash) {
            base.Channel.CreateOrUpdateLocalTherapist(t, therapistHash);
        }
        
        public System.Threading.Tasks.Task CreateOrUpdateLocalTherapistAsync(WebServicesClient.Server.Therapist t, string therapistHash) {
            return base.Channel.CreateOrUpdateLocalTherapistAsync(t, therapistHash);
        }
        
        public WebServicesClient.Server.Therapist GetTherapist(string adminID, string therapistID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetTherapist(adminID, therapistID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<WebServicesClient.Server.Therapist> GetTherapistAsync(string adminID, string therapistID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetTherapistAsync(adminID, therapistID, sessionInfo);
        }
        
        public void RemoveTherapist(string adminID, string therapistID, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.RemoveTherapist(adminID, therapistID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task RemoveTherapistAsync(string adminID, string therapistID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.RemoveTherapistAsync(adminID, therapistID, sessionInfo);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Therapist> GetTherapists(string adminID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetTherapists(adminID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Therapist>> GetTherapistsAsync(string adminID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetTherapistsAsync(adminID, sessionInfo);
        }
        
        public string GetTherapistsEntities(string adminID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetTherapistsEntities(adminID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<string> GetTherapistsEntitiesAsync(string adminID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetTherapistsEntitiesAsync(adminID, sessionInfo);
        }
        
        public WebServicesClient.Server.Therapist LoginTherapist(string login, string password) {
            return base.Channel.LoginTherapist(login, password);
        }
        
        public System.Threading.Tasks.Task<WebServicesClient.Server.Therapist> LoginTherapistAsync(string login, string password) {
            return base.Channel.LoginTherapistAsync(login, password);
        }
        
        public bool SetPatientSusepension(string adminID, string patientID, bool state, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.SetPatientSusepension(adminID, patientID, state, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<bool> SetPatientSusepensionAsync(string adminID, string patientID, bool state, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.SetPatientSusepensionAsync(adminID, patientID, state, sessionInfo);
        }
        
        public void CreatePatient(
                    string serializedPatient, 
                    string patientLoginRequested, 
                    string adminId, 
                    string therapistId, 
                    string assignedTherapistId, 
                    WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.CreatePatient(serializedPatient, patientLoginRequested, adminId, therapistId, assignedTherapistId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task CreatePatientAsync(
                    string serializedPatient, 
                    string patientLoginRequested, 
                    string adminId, 
                    string therapistId, 
                    string assignedTherapistId, 
                    WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CreatePatientAsync(serializedPatient, patientLoginRequested, adminId, therapistId, assignedTherapistId, sessionInfo);
        }
        
        public void CreateOrUpdateLocalPatient(WebServicesClient.Server.Patient patient, WebServicesClient.Server.PatientLight patientLight, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.CreateOrUpdateLocalPatient(patient, patientLight, sessionInfo);
        }
        
        public System.Threading.Tasks.Task CreateOrUpdateLocalPatientAsync(WebServicesClient.Server.Patient patient, WebServicesClient.Server.PatientLight patientLight, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CreateOrUpdateLocalPatientAsync(patient, patientLight, sessionInfo);
        }
        
        public void DismissFlag(string patientId, string adminId, string therapistId, System.DateTime timeOfDismissing, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.DismissFlag(patientId, adminId, therapistId, timeOfDismissing, sessionInfo);
        }
        
        public System.Threading.Tasks.Task DismissFlagAsync(string patientId, string adminId, string therapistId, System.DateTime timeOfDismissing, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.DismissFlagAsync(patientId, adminId, therapistId, timeOfDismissing, sessionInfo);
        }
        
        public void UpdatePatient(string serializedPatient, string therapistId, string adminId, string assignedTherapistId, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.UpdatePatient(serializedPatient, therapistId, adminId, assignedTherapistId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task UpdatePatientAsync(string serializedPatient, string therapistId, string adminId, string assignedTherapistId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.UpdatePatientAsync(serializedPatient, therapistId, adminId, assignedTherapistId, sessionInfo);
        }
        
        public WebServicesClient.Server.Patient GetPatient(string patientLogin, string adminID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetPatient(patientLogin, adminID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<WebServicesClient.Server.Patient> GetPatientAsync(string patientLogin, string adminID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetPatientAsync(patientLogin, adminID, sessionInfo);
        }
        
        public WebServicesClient.Server.PatientLight GetPatientLight(string adminID, string patientID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetPatientLight(adminID, patientID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<WebServicesClient.Server.PatientLight> GetPatientLightAsync(string adminID, string patientID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetPatientLightAsync(adminID, patientID, sessionInfo);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.PatientLight> GetPatientLights(string adminID, string therapistID, bool includeSuspendedAccounts, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetPatientLights(adminID, therapistID, includeSuspendedAccounts, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.PatientLight>> GetPatientLightsAsync(string adminID, string therapistID, bool includeSuspendedAccounts, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetPatientLightsAsync(adminID, therapistID, includeSuspendedAccounts, sessionInfo);
        }
        
        public void UpdatePatientSettings(string patientId, string xNewSettings, string elementName, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.UpdatePatientSettings(patientId, xNewSettings, elementName, sessionInfo);
        }
        
        public System.Threading.Tasks.Task UpdatePatientSettingsAsync(string patientId, string xNewSettings, string elementName, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.UpdatePatientSettingsAsync(patientId, xNewSettings, elementName, sessionInfo);
        }
        
        public string GetPatientSettings(string patientId, string elementName, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetPatientSettings(patientId, elementName, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<string> GetPatientSettingsAsync(string patientId, string elementName, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetPatientSettingsAsync(patientId, elementName, sessionInfo);
        }
        
        public void AssignPatientForcedLoginToken(string patientId, System.Guid forcedLoginToken, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.AssignPatientForcedLoginToken(patientId, forcedLoginToken, sessionInfo);
        }
        
        public System.Threading.Tasks.Task AssignPatientForcedLoginTokenAsync(string patientId, System.Guid forcedLoginToken, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.AssignPatientForcedLoginTokenAsync(patientId, forcedLoginToken, sessionInfo);
        }
        
        public void AssignPatientSmartcardToken(string patientId, System.Guid smartcardToken, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.AssignPatientSmartcardToken(patientId, smartcardToken, sessionInfo);
        }
        
        public System.Threading.Tasks.Task AssignPatientSmartcardTokenAsync(string patientId, System.Guid smartcardToken, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.AssignPatientSmartcardTokenAsync(patientId, smartcardToken, sessionInfo);
        }
        
        public string GetPatientAssignedTherapistId(string patientId, string adminId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetPatientAssignedTherapistId(patientId, adminId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<string> GetPatientAssignedTherapistIdAsync(string patientId, string adminId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetPatientAssignedTherapistIdAsync(patientId, adminId, sessionInfo);
        }
        
        public void UpdatePatientID(string offlinePatientId, string onlinePatientId, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.UpdatePatientID(offlinePatientId, onlinePatientId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task UpdatePatientIDAsync(string offlinePatientId, string onlinePatientId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.UpdatePatientIDAsync(offlinePatientId, onlinePatientId, sessionInfo);
        }
        
        public bool CheckLoginReservation(string offlinePatientId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CheckLoginReservation(offlinePatientId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<bool> CheckLoginReservationAsync(string offlinePatientId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CheckLoginReservationAsync(offlinePatientId, sessionInfo);
        }
        
        public WebServicesClient.Server.Workout GetWorkoutCompleted(string patientID, long workoutID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetWorkoutCompleted(patientID, workoutID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<WebServicesClient.Server.Workout> GetWorkoutCompletedAsync(string patientID, long workoutID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetWorkoutCompletedAsync(patientID, workoutID, sessionInfo);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.WorkoutExportData> GetWorkoutsCompleted(string adminId, System.DateTime from, System.DateTime to, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetWorkoutsCompleted(adminId, from, to, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.WorkoutExportData>> GetWorkoutsCompletedAsync(string adminId, System.DateTime from, System.DateTime to, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetWorkoutsCompletedAsync(adminId, from, to, sessionInfo);
        }
        
        public void GetFullWorkoutData(string mailAddress, string adminId, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.GetFullWorkoutData(mailAddress, adminId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task GetFullWorkoutDataAsync(string mailAddress, string adminId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetFullWorkoutDataAsync(mailAddress, adminId, sessionInfo);
        }
        
        public void RemoveWorkout(string therapistID, string patientID, long workoutID, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.RemoveWorkout(therapistID, patientID, workoutID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task RemoveWorkoutAsync(string therapistID, string patientID, long workoutID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.RemoveWorkoutAsync(therapistID, patientID, workoutID, sessionInfo);
        }
        
        public System.Xml.Linq.XElement CommitAnalysisResults(
                    System.Collections.ObjectModel.ObservableCollection<System.Collections.ObjectModel.ObservableCollection<string>> results, 
                    System.Xml.Linq.XElement xMetadata, 
                    string patientId, 
                    long workoutId, 
                    long taskId, 
                    long therapeuticTaskStartTime, 
                    long therapeuticTaskTimeFinished, 
                    string configId, 
                    int therapeuticTaskId, 
                    int controlModeId, 
                    string hardwareTypeId, 
                    string levelId, 
                    int categoryId, 
                    long researchId, 
                    int researchExecutionIndex, 
                    WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CommitAnalysisResults(results, xMetadata, patientId, workoutId, taskId, therapeuticTaskStartTime, therapeuticTaskTimeFinished, configId, therapeuticTaskId, controlModeId, hardwareTypeId, levelId, categoryId, researchId, researchExecutionIndex, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Xml.Linq.XElement> CommitAnalysisResultsAsync(
                    System.Collections.ObjectModel.ObservableCollection<System.Collections.ObjectModel.ObservableCollection<string>> results, 
                    System.Xml.Linq.XElement xMetadata, 
                    string patientId, 
                    long workoutId, 
                    long taskId, 
                    long therapeuticTaskStartTime, 
                    long therapeuticTaskTimeFinished, 
                    string configId, 
                    int therapeuticTaskId, 
                    int controlModeId, 
                    string hardwareTypeId, 
                    string levelId, 
                    int categoryId, 
                    long researchId, 
                    int researchExecutionIndex, 
                    WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CommitAnalysisResultsAsync(results, xMetadata, patientId, workoutId, taskId, therapeuticTaskStartTime, therapeuticTaskTimeFinished, configId, therapeuticTaskId, controlModeId, hardwareTypeId, levelId, categoryId, researchId, researchExecutionIndex, sessionInfo);
        }
        
        public void CommitWorkouts(System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Workout> workouts, string patientID, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.CommitWorkouts(workouts, patientID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task CommitWorkoutsAsync(System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Workout> workouts, string patientID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CommitWorkoutsAsync(workouts, patientID, sessionInfo);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Workout> GetWorkoutsFromTo(string patientID, System.DateTime dtFrom, System.DateTime dtTo, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetWorkoutsFromTo(patientID, dtFrom, dtTo, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Workout>> GetWorkoutsFromToAsync(string patientID, System.DateTime dtFrom, System.DateTime dtTo, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetWorkoutsFromToAsync(patientID, dtFrom, dtTo, sessionInfo);
        }
        
        public byte[] GetResource(string patientID, long workoutID, string resourceID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetResource(patientID, workoutID, resourceID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<byte[]> GetResourceAsync(string patientID, long workoutID, string resourceID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetResourceAsync(patientID, workoutID, resourceID, sessionInfo);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<byte[]> GetPatientResults(string patientID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetPatientResults(patientID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<byte[]>> GetPatientResultsAsync(string patientID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetPatientResultsAsync(patientID, sessionInfo);
        }
        
        public WebServicesClient.Server.WorkoutTemplate GetWorkoutTemplate(long workoutTemplateID, string adminId, string therapistId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetWorkoutTemplate(workoutTemplateID, adminId, therapistId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<WebServicesClient.Server.WorkoutTemplate> GetWorkoutTemplateAsync(long workoutTemplateID, string adminId, string therapistId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetWorkoutTemplateAsync(workoutTemplateID, adminId, therapistId, sessionInfo);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.WorkoutTemplate> GetWorkoutTemplates(string adminId, string therapistId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetWorkoutTemplates(adminId, therapistId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.WorkoutTemplate>> GetWorkoutTemplatesAsync(string adminId, string therapistId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetWorkoutTemplatesAsync(adminId, therapistId, sessionInfo);
        }
        
        public int CommitWorkoutTemplate(WebServicesClient.Server.WorkoutTemplate workoutTemplate, string adminId, string therapistId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CommitWorkoutTemplate(workoutTemplate, adminId, therapistId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<int> CommitWorkoutTemplateAsync(WebServicesClient.Server.WorkoutTemplate workoutTemplate, string adminId, string therapistId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CommitWorkoutTemplateAsync(workoutTemplate, adminId, therapistId, sessionInfo);
        }
        
        public void RemoveWorkoutTemplate(long workoutTemplateID, string adminId, string therapistId, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.RemoveWorkoutTemplate(workoutTemplateID, adminId, therapistId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task RemoveWorkoutTemplateAsync(long workoutTemplateID, string adminId, string therapistId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.RemoveWorkoutTemplateAsync(workoutTemplateID, adminId, therapistId, sessionInfo);
        }
        
        public WebServicesClient.Server.TrainingPlan GetTrainingPlan(int trainingPlanID, string adminId, string therapistId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetTrainingPlan(trainingPlanID, adminId, therapistId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<WebServicesClient.Server.TrainingPlan> GetTrainingPlanAsync(int trainingPlanID, string adminId, string therapistId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetTrainingPlanAsync(trainingPlanID, adminId, therapistId, sessionInfo);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.TrainingPlan> GetTrainingPlans(string adminId, string therapistId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetTrainingPlans(adminId, therapistId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.TrainingPlan>> GetTrainingPlansAsync(string adminId, string therapistId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetTrainingPlansAsync(adminId, therapistId, sessionInfo);
        }
        
        public int CommitTrainingPlan(WebServicesClient.Server.TrainingPlan trainingPlan, string adminId, string therapistId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CommitTrainingPlan(trainingPlan, adminId, therapistId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<int> CommitTrainingPlanAsync(WebServicesClient.Server.TrainingPlan trainingPlan, string adminId, string therapistId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CommitTrainingPlanAsync(trainingPlan, adminId, therapistId, sessionInfo);
        }
        
        public void RemoveTrainingPlan(int trainingPlanID, string adminId, string therapistId, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.RemoveTrainingPlan(trainingPlanID, adminId, therapistId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task RemoveTrainingPlanAsync(int trainingPlanID, string adminId, string therapistId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.RemoveTrainingPlanAsync(trainingPlanID, adminId, therapistId, sessionInfo);
        }
        
        public void CommitNote(string xNote, long noteId, string ownerId, WebServicesClient.Server.UserType ownerType, string subjectId, WebServicesClient.Server.UserType subjectType, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.CommitNote(xNote, noteId, ownerId, ownerType, subjectId, subjectType, sessionInfo);
        }
        
        public System.Threading.Tasks.Task CommitNoteAsync(string xNote, long noteId, string ownerId, WebServicesClient.Server.UserType ownerType, string subjectId, WebServicesClient.Server.UserType subjectType, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CommitNoteAsync(xNote, noteId, ownerId, ownerType, subjectId, subjectType, sessionInfo);
        }
        
        public void RemoveNote(long noteId, string ownerId, WebServicesClient.Server.UserType ownerType, string subjectId, WebServicesClient.Server.UserType subjectType, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.RemoveNote(noteId, ownerId, ownerType, subjectId, subjectType, sessionInfo);
        }
        
        public System.Threading.Tasks.Task RemoveNoteAsync(long noteId, string ownerId, WebServicesClient.Server.UserType ownerType, string subjectId, WebServicesClient.Server.UserType subjectType, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.RemoveNoteAsync(noteId, ownerId, ownerType, subjectId, subjectType, sessionInfo);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<string> GetNotes(string ownerId, WebServicesClient.Server.UserType ownerType, string subjectId, WebServicesClient.Server.UserType subjectType, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetNotes(ownerId, ownerType, subjectId, subjectType, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<string>> GetNotesAsync(string ownerId, WebServicesClient.Server.UserType ownerType, string subjectId, WebServicesClient.Server.UserType subjectType, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetNotesAsync(ownerId, ownerType, subjectId, subjectType, sessionInfo);
        }
        
        public long CreateOrder(WebServicesClient.Server.Order order, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CreateOrder(order, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<long> CreateOrderAsync(WebServicesClient.Server.Order order, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CreateOrderAsync(order, sessionInfo);
        }
        
        public void UpdateOrder(WebServicesClient.Server.Order order, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.UpdateOrder(order, sessionInfo);
        }
        
        public System.Threading.Tasks.Task UpdateOrderAsync(WebServicesClient.Server.Order order, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.UpdateOrderAsync(order, sessionInfo);
        }
        
        public void OrderMarkAsCompleted(WebServicesClient.Server.Order order, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.OrderMarkAsCompleted(order, sessionInfo);
        }
        
        public System.Threading.Tasks.Task OrderMarkAsCompletedAsync(WebServicesClient.Server.Order order, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.OrderMarkAsCompletedAsync(order, sessionInfo);
        }
        
        public void OrderMarkAsPaid(WebServicesClient.Server.Order order, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.OrderMarkAsPaid(order, sessionInfo);
        }
        
        public System.Threading.Tasks.Task OrderMarkAsPaidAsync(WebServicesClient.Server.Order order, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.OrderMarkAsPaidAsync(order, sessionInfo);
        }
        
        public void CancelOrder(WebServicesClient.Server.Order order, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.CancelOrder(order, sessionInfo);
        }
        
        public System.Threading.Tasks.Task CancelOrderAsync(WebServicesClient.Server.Order order, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CancelOrderAsync(order, sessionInfo);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Order> GetOrders(string vendorId, WebServicesClient.Server.UserType vendorType, WebServicesClient.Server.SessionInfo sessionInfo, string clientId, WebServicesClient.Server.UserType clientType, WebServicesClient.Server.OrderStatus status) {
            return base.Channel.GetOrders(vendorId, vendorType, sessionInfo, clientId, clientType, status);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Order>> GetOrdersAsync(string vendorId, WebServicesClient.Server.UserType vendorType, WebServicesClient.Server.SessionInfo sessionInfo, string clientId, WebServicesClient.Server.UserType clientType, WebServicesClient.Server.OrderStatus status) {
            return base.Channel.GetOrdersAsync(vendorId, vendorType, sessionInfo, clientId, clientType, status);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Order> GetOrdersForSalesReport(string supplierId, System.DateTime from, System.DateTime to, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetOrdersForSalesReport(supplierId, from, to, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Order>> GetOrdersForSalesReportAsync(string supplierId, System.DateTime from, System.DateTime to, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetOrdersForSalesReportAsync(supplierId, from, to, sessionInfo);
        }
        
        public WebServicesClient.Server.Order GetOrder(string clientId, WebServicesClient.Server.UserType clientType, string vendorId, WebServicesClient.Server.UserType vendorType, long orderdID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetOrder(clientId, clientType, vendorId, vendorType, orderdID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<WebServicesClient.Server.Order> GetOrderAsync(string clientId, WebServicesClient.Server.UserType clientType, string vendorId, WebServicesClient.Server.UserType vendorType, long orderdID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetOrderAsync(clientId, clientType, vendorId, vendorType, orderdID, sessionInfo);
        }

        public void InsertConnectionAdminToPatientEntity(string adminID, string patientLogin, string assignedTherapistId, string patientPassword, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.InsertConnectionAdminToPatientEntity(adminID, patientLogin, assignedTherapistId, patientPassword, sessionInfo);
        }
        
        public System.Threading.Tasks.Task InsertConnectionAdminToPatientEntityAsync(string adminID, string patientLogin, string assignedTherapistId, string patientPassword, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.InsertConnectionAdminToPatientEntityAsync(adminID, patientLogin, assignedTherapistId, patientPassword, sessionInfo);
        }
        
        public void CommitMessageFromTherapist(string xMessage, string patientID, string adminID, long messageID, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.CommitMessageFromTherapist(xMessage, patientID, adminID, messageID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task CommitMessageFromTherapistAsync(string xMessage, string patientID, string adminID, long messageID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CommitMessageFromTherapistAsync(xMessage, patientID, adminID, messageID, sessionInfo);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<string> GetMessagesFromTherapist(string patientID, string adminID, int messagesCount, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetMessagesFromTherapist(patientID, adminID, messagesCount, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<string>> GetMessagesFromTherapistAsync(string patientID, string adminID, int messagesCount, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetMessagesFromTherapistAsync(patientID, adminID, messagesCount, sessionInfo);
        }
        
        public int CreateProtocol(string adminID, string xProtocol, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CreateProtocol(adminID, xProtocol, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<int> CreateProtocolAsync(string adminID, string xProtocol, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CreateProtocolAsync(adminID, xProtocol, sessionInfo);
        }
        
        public void RemoveProtocol(string adminID, string protocolID, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.RemoveProtocol(adminID, protocolID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task RemoveProtocolAsync(string adminID, string protocolID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.RemoveProtocolAsync(adminID, protocolID, sessionInfo);
        }
        
        public void UpdateProtocol(string adminID, string protocolID, string xProtocol, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.UpdateProtocol(adminID, protocolID, xProtocol, sessionInfo);
        }
        
        public System.Threading.Tasks.Task UpdateProtocolAsync(string adminID, string protocolID, string xProtocol, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.UpdateProtocolAsync(adminID, protocolID, xProtocol, sessionInfo);
        }
        
        public string GetAdminProtocols(string adminID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetAdminProtocols(adminID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<string> GetAdminProtocolsAsync(string adminID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetAdminProtocolsAsync(adminID, sessionInfo);
        }
        
        public bool CompleteAnalysisTherapistTask(string adminId, long taskId, System.DateTime timeOfChange, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CompleteAnalysisTherapistTask(adminId, taskId, timeOfChange, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<bool> CompleteAnalysisTherapistTaskAsync(string adminId, long taskId, System.DateTime timeOfChange, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CompleteAnalysisTherapistTaskAsync(adminId, taskId, timeOfChange, sessionInfo);
        }
        
        public bool CompleteResearchTherapistTask(string adminId, long taskId, string patientId, long workoutId, System.DateTime timeOfChange, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CompleteResearchTherapistTask(adminId, taskId, patientId, workoutId, timeOfChange, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<bool> CompleteResearchTherapistTaskAsync(string adminId, long taskId, string patientId, long workoutId, System.DateTime timeOfChange, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CompleteResearchTherapistTaskAsync(adminId, taskId, patientId, workoutId, timeOfChange, sessionInfo);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.TherapistTask> GetTherapistTasksByIds(System.Collections.ObjectModel.ObservableCollection<long> taskIds, string adminId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetTherapistTasksByIds(taskIds, adminId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.TherapistTask>> GetTherapistTasksByIdsAsync(System.Collections.ObjectModel.ObservableCollection<long> taskIds, string adminId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetTherapistTasksByIdsAsync(taskIds, adminId, sessionInfo);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.TherapistTask> GetTherapistTasks(string adminID, System.DateTime dtFrom, System.DateTime dtTo, string therapistID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetTherapistTasks(adminID, dtFrom, dtTo, therapistID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.TherapistTask>> GetTherapistTasksAsync(string adminID, System.DateTime dtFrom, System.DateTime dtTo, string therapistID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetTherapistTasksAsync(adminID, dtFrom, dtTo, therapistID, sessionInfo);
        }
        
        public WebServicesClient.Server.TherapistTask GetTherapistTask(string adminID, long taskID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetTherapistTask(adminID, taskID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<WebServicesClient.Server.TherapistTask> GetTherapistTaskAsync(string adminID, long taskID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetTherapistTaskAsync(adminID, taskID, sessionInfo);
        }
        
        public bool RemoveTherapistTask(string adminID, long taskID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.RemoveTherapistTask(adminID, taskID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<bool> RemoveTherapistTaskAsync(string adminID, long taskID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.RemoveTherapistTaskAsync(adminID, taskID, sessionInfo);
        }
        
        public int CommitResearch(WebServicesClient.Server.Research research, string adminID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CommitResearch(research, adminID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<int> CommitResearchAsync(WebServicesClient.Server.Research research, string adminID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.CommitResearchAsync(research, adminID, sessionInfo);
        }
        
        public void ArchiveResearch(string adminID, long researchID, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.ArchiveResearch(adminID, researchID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task ArchiveResearchAsync(string adminID, long researchID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.ArchiveResearchAsync(adminID, researchID, sessionInfo);
        }
        
        public void ResearchAddPatient(string adminID, string therapistId, long researchID, string groupId, string patientId, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.ResearchAddPatient(adminID, therapistId, researchID, groupId, patientId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task ResearchAddPatientAsync(string adminID, string therapistId, long researchID, string groupId, string patientId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.ResearchAddPatientAsync(adminID, therapistId, researchID, groupId, patientId, sessionInfo);
        }
        
        public void ResearchRemovePatient(string adminID, long researchID, string patientId, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.ResearchRemovePatient(adminID, researchID, patientId, sessionInfo);
        }
        
        public System.Threading.Tasks.Task ResearchRemovePatientAsync(string adminID, long researchID, string patientId, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.ResearchRemovePatientAsync(adminID, researchID, patientId, sessionInfo);
        }
        
        public void RestoreResearch(string adminID, long researchID, WebServicesClient.Server.SessionInfo sessionInfo) {
            base.Channel.RestoreResearch(adminID, researchID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task RestoreResearchAsync(string adminID, long researchID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.RestoreResearchAsync(adminID, researchID, sessionInfo);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Research> GetResearch(string adminID, bool includeArchived, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetResearch(adminID, includeArchived, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<WebServicesClient.Server.Research>> GetResearchAsync(string adminID, bool includeArchived, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetResearchAsync(adminID, includeArchived, sessionInfo);
        }
        
        public WebServicesClient.Server.Research GetSingleResearch(string adminID, long researchID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetSingleResearch(adminID, researchID, sessionInfo);
        }
        
        public System.Threading.Tasks.Task<WebServicesClient.Server.Research> GetSingleResearchAsync(string adminID, long researchID, WebServicesClient.Server.SessionInfo sessionInfo) {
            return base.Channel.GetSingleResearchAsync(adminID, researchID, sessionInfo);
        }
    }
}
