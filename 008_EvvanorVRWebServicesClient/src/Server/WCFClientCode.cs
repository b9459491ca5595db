namespace Evvanor.VR.WebServicesClient.Server
{
	using System.Runtime.Serialization;
	using System;
	
	
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Evvanor.VR.WebServices.HelperClasses")]
	[System.SerializableAttribute()]
	public partial class HelperTypeContainer : object, System.Runtime.Serialization.IExtensibleDataObject {
		
		[System.NonSerializedAttribute()]
		private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.Collections.ObjectModel.ObservableCollection<HelperType> AllTypesListField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string CanAdminCreateMoreField;
		
		[global::System.ComponentModel.BrowsableAttribute(false)]
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
			get {
				return this.extensionDataField;
			}
			set {
				this.extensionDataField = value;
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public System.Collections.ObjectModel.ObservableCollection<HelperType> AllTypesList {
			get {
				return this.AllTypesListField;
			}
			set {
				this.AllTypesListField = value;
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string CanAdminCreateMore {
			get {
				return this.CanAdminCreateMoreField;
			}
			set {
				this.CanAdminCreateMoreField = value;
			}
		}
	}
	
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Evvanor.VR.WebServices.HelperClasses")]
	[System.SerializableAttribute()]
	public partial class ResearchMember {
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string GroupIDField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string GroupNameField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private uint MemberLastResearchExecutionIndexField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private System.DateTime MemberLastWorkoutFinishedDateField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private uint MemberNoOfCompletedResearchExecutionsField;
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string GroupID {
			get {
				return this.GroupIDField;
			}
			set {
				this.GroupIDField = value;
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string GroupName {
			get {
				return this.GroupNameField;
			}
			set {
				this.GroupNameField = value;
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public uint MemberLastResearchExecutionIndex {
			get {
				return this.MemberLastResearchExecutionIndexField;
			}
			set {
				this.MemberLastResearchExecutionIndexField = value;
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public System.DateTime MemberLastWorkoutFinishedDate {
			get {
				return this.MemberLastWorkoutFinishedDateField;
			}
			set {
				this.MemberLastWorkoutFinishedDateField = value;
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public uint MemberNoOfCompletedResearchExecutions {
			get {
				return this.MemberNoOfCompletedResearchExecutionsField;
			}
			set {
				this.MemberNoOfCompletedResearchExecutionsField = value;
			}
		}
	}
	
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Evvanor.VR.WebServices.HelperClasses")]
	[System.SerializableAttribute()]
	public partial class ResearchUser : object, System.Runtime.Serialization.IExtensibleDataObject {
		
		[System.NonSerializedAttribute()]
		private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string FirstNameField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string SurnameField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string UserIDField;
		
		[global::System.ComponentModel.BrowsableAttribute(false)]
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
			get {
				return this.extensionDataField;
			}
			set {
				this.extensionDataField = value;
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string FirstName {
			get {
				return this.FirstNameField;
			}
			set {
				this.FirstNameField = value;
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string Surname {
			get {
				return this.SurnameField;
			}
			set {
				this.SurnameField = value;
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string UserID {
			get {
				return this.UserIDField;
			}
			set {
				this.UserIDField = value;
			}
		}
	}
}


namespace Evvanor.VR.WebServicesClient.Server {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Server.IServer")]
    public interface IServer {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetResearchMembers", ReplyAction="http://tempuri.org/IServer/GetResearchMembersResponse")]
        System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.ResearchMember> GetResearchMembers(string adminID, long researchID, string groupID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetResearchMembers", ReplyAction="http://tempuri.org/IServer/GetResearchMembersResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.ResearchMember>> GetResearchMembersAsync(string adminID, long researchID, string groupID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetResearchResults", ReplyAction="http://tempuri.org/IServer/GetResearchResultsResponse")]
        System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.ResearchWorkoutSummary> GetResearchResults(string adminID, long researchId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetResearchResults", ReplyAction="http://tempuri.org/IServer/GetResearchResultsResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.ResearchWorkoutSummary>> GetResearchResultsAsync(string adminID, long researchId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateInstructions", ReplyAction="http://tempuri.org/IServer/CreateInstructionsResponse")]
        int CreateInstructions(string adminID, string instructions, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateInstructions", ReplyAction="http://tempuri.org/IServer/CreateInstructionsResponse")]
        System.Threading.Tasks.Task<int> CreateInstructionsAsync(string adminID, string instructions, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveInstructions", ReplyAction="http://tempuri.org/IServer/RemoveInstructionsResponse")]
        void RemoveInstructions(string adminID, string instructionsID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveInstructions", ReplyAction="http://tempuri.org/IServer/RemoveInstructionsResponse")]
        System.Threading.Tasks.Task RemoveInstructionsAsync(string adminID, string instructionsID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdateInstructions", ReplyAction="http://tempuri.org/IServer/UpdateInstructionsResponse")]
        void UpdateInstructions(string adminID, string instructionsID, string instructions, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdateInstructions", ReplyAction="http://tempuri.org/IServer/UpdateInstructionsResponse")]
        System.Threading.Tasks.Task UpdateInstructionsAsync(string adminID, string instructionsID, string instructions, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAdminInstructions", ReplyAction="http://tempuri.org/IServer/GetAdminInstructionsResponse")]
        string GetAdminInstructions(string adminID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAdminInstructions", ReplyAction="http://tempuri.org/IServer/GetAdminInstructionsResponse")]
        System.Threading.Tasks.Task<string> GetAdminInstructionsAsync(string adminID,  Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);


        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetDocument", ReplyAction="http://tempuri.org/IServer/GetDocumentResponse")]
        Evvanor.VR.WebServicesClient.Server.Document GetDocument(string patientID, Evvanor.VR.WebServicesClient.Server.DocumentId documentId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetDocument", ReplyAction="http://tempuri.org/IServer/GetDocumentResponse")]
        System.Threading.Tasks.Task<Evvanor.VR.WebServicesClient.Server.Document> GetDocumentAsync(string patientID, Evvanor.VR.WebServicesClient.Server.DocumentId documentId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/SaveDocument", ReplyAction="http://tempuri.org/IServer/SaveDocumentResponse")]
		void SaveDocument(string patientID, Evvanor.VR.WebServicesClient.Server.Document document, Evvanor.VR.WebServicesClient.Server.DocumentId documentId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/SaveDocument", ReplyAction="http://tempuri.org/IServer/SaveDocumentResponse")]
		System.Threading.Tasks.Task SaveDocumentAsync(string patientID, Evvanor.VR.WebServicesClient.Server.Document document, Evvanor.VR.WebServicesClient.Server.DocumentId documentId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
		
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/SendWorkoutAnalytics", ReplyAction="http://tempuri.org/IServer/SendWorkoutAnalyticsResponse")]
        void SendWorkoutAnalytics(System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.WorkoutAnalytics> analytics);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/SendWorkoutAnalytics", ReplyAction="http://tempuri.org/IServer/SendWorkoutAnalyticsResponse")]
        System.Threading.Tasks.Task SendWorkoutAnalyticsAsync(System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.WorkoutAnalytics> analytics);
		
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAllTypes", ReplyAction="http://tempuri.org/IServer/GetAllTypesResponse")]
        Evvanor.VR.WebServicesClient.Server.HelperTypeContainer GetAllTypes();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAllTypes", ReplyAction="http://tempuri.org/IServer/GetAllTypesResponse")]
        System.Threading.Tasks.Task<Evvanor.VR.WebServicesClient.Server.HelperTypeContainer> GetAllTypesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RecreateTestDB", ReplyAction="http://tempuri.org/IServer/RecreateTestDBResponse")]
        void RecreateTestDB();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RecreateTestDB", ReplyAction="http://tempuri.org/IServer/RecreateTestDBResponse")]
        System.Threading.Tasks.Task RecreateTestDBAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetServerName", ReplyAction="http://tempuri.org/IServer/GetServerNameResponse")]
        string GetServerName();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetServerName", ReplyAction="http://tempuri.org/IServer/GetServerNameResponse")]
        System.Threading.Tasks.Task<string> GetServerNameAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/OnlineSetTableName", ReplyAction="http://tempuri.org/IServer/OnlineSetTableNameResponse")]
        void OnlineSetTableName(string tableName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/OnlineSetTableName", ReplyAction="http://tempuri.org/IServer/OnlineSetTableNameResponse")]
        System.Threading.Tasks.Task OnlineSetTableNameAsync(string tableName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CheckAppVersion", ReplyAction="http://tempuri.org/IServer/CheckAppVersionResponse")]
        bool CheckAppVersion(int appVersion, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CheckAppVersion", ReplyAction="http://tempuri.org/IServer/CheckAppVersionResponse")]
        System.Threading.Tasks.Task<bool> CheckAppVersionAsync(int appVersion, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CheckAppVersionEx", ReplyAction="http://tempuri.org/IServer/CheckAppVersionExResponse")]
        System.Xml.Linq.XElement CheckAppVersionEx(int appVersion, int protocolVersion, string panelType, string tag);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CheckAppVersionEx", ReplyAction="http://tempuri.org/IServer/CheckAppVersionExResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> CheckAppVersionExAsync(int appVersion, int protocolVersion, string panelType, string tag);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/SendFeedbeckViaMail", ReplyAction="http://tempuri.org/IServer/SendFeedbeckViaMailResponse")]
        void SendFeedbeckViaMail(Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo, byte[] log, string errorsList, string userComment);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/SendFeedbeckViaMail", ReplyAction="http://tempuri.org/IServer/SendFeedbeckViaMailResponse")]
        System.Threading.Tasks.Task SendFeedbeckViaMailAsync(Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo, byte[] log, string errorsList, string userComment);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/SendLegalDocumentViaMail", ReplyAction="http://tempuri.org/IServer/SendLegalDocumentViaMailResponse")]
        void SendLegalDocumentViaMail(Evvanor.VR.WebServicesClient.Server.User user, bool isGDPRIncluded, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/SendLegalDocumentViaMail", ReplyAction="http://tempuri.org/IServer/SendLegalDocumentViaMailResponse")]
        System.Threading.Tasks.Task SendLegalDocumentViaMailAsync(Evvanor.VR.WebServicesClient.Server.User user, bool isGDPRIncluded,  Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/SendEmail", ReplyAction="http://tempuri.org/IServer/SendEmailResponse")]
        void SendEmail(string email, string subject, string content, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/SendEmail", ReplyAction="http://tempuri.org/IServer/SendEmailResponse")]
        System.Threading.Tasks.Task SendEmailAsync(string email, string subject, string content,  Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/MarkGDPRInformationAsDelivered", ReplyAction="http://tempuri.org/IServer/MarkGDPRInformationAsDeliveredResponse")]
        void MarkGDPRInformationAsDelivered(Evvanor.VR.WebServicesClient.Server.MinimalDataToIdentifyUserInDatabase userData, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/MarkGDPRInformationAsDelivered", ReplyAction="http://tempuri.org/IServer/MarkGDPRInformationAsDeliveredResponse")]
        System.Threading.Tasks.Task MarkGDPRInformationAsDeliveredAsync(Evvanor.VR.WebServicesClient.Server.MinimalDataToIdentifyUserInDatabase userData, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);


        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/DeliverAgreement", ReplyAction="http://tempuri.org/IServer/DeliverAgreementResponse")]
        void DeliverAgreement(Evvanor.VR.WebServicesClient.Server.MinimalDataToIdentifyUserInDatabase userData, System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.AgreementAcceptanceInfo> agreementAcceptanceInfos, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/DeliverAgreement", ReplyAction="http://tempuri.org/IServer/DeliverAgreementResponse")]
        System.Threading.Tasks.Task DeliverAgreementAsync(Evvanor.VR.WebServicesClient.Server.MinimalDataToIdentifyUserInDatabase userData, System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.AgreementAcceptanceInfo> agreementAcceptanceInfos, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
		
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetActivityLogMessages", ReplyAction="http://tempuri.org/IServer/GetActivityLogMessagesResponse")]
        System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.ActivityLogMessage> GetActivityLogMessages(Evvanor.VR.WebServicesClient.Server.UserType userType, string userID, System.DateTime dtFrom, System.DateTime dtTo, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetActivityLogMessages", ReplyAction="http://tempuri.org/IServer/GetActivityLogMessagesResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.ActivityLogMessage>> GetActivityLogMessagesAsync(Evvanor.VR.WebServicesClient.Server.UserType userType, string userID, System.DateTime dtFrom, System.DateTime dtTo, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/ChangeUserPassword", ReplyAction="http://tempuri.org/IServer/ChangeUserPasswordResponse")]
        void ChangeUserPassword(Evvanor.VR.WebServicesClient.Server.UserType userType, string userID, string superiorID, string newPassword, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/ChangeUserPassword", ReplyAction="http://tempuri.org/IServer/ChangeUserPasswordResponse")]
        System.Threading.Tasks.Task ChangeUserPasswordAsync(Evvanor.VR.WebServicesClient.Server.UserType userType, string userID, string superiorID, string newPassword, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
		
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreatePatientWithAgreements", ReplyAction="http://tempuri.org/IServer/CreatePatientWithAgreementsResponse")]
        void CreatePatientWithAgreements(string serializedPatient, string patientLoginRequested, string adminId, string assignedTherapistId, System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.AgreementAcceptanceInfo> agreementAcceptanceInfos, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreatePatientWithAgreements", ReplyAction="http://tempuri.org/IServer/CreatePatientWithAgreementsResponse")]
        System.Threading.Tasks.Task CreatePatientWithAgreementsAsync(string serializedPatient, string patientLoginRequested, string adminId, string assignedTherapistId, System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.AgreementAcceptanceInfo> agreementAcceptanceInfos, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
		
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CommitProducer", ReplyAction="http://tempuri.org/IServer/CommitProducerResponse")]
        void CommitProducer(Evvanor.VR.WebServicesClient.Server.Producer p, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CommitProducer", ReplyAction="http://tempuri.org/IServer/CommitProducerResponse")]
        System.Threading.Tasks.Task CommitProducerAsync(Evvanor.VR.WebServicesClient.Server.Producer p, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/LoginProducer", ReplyAction="http://tempuri.org/IServer/LoginProducerResponse")]
        Evvanor.VR.WebServicesClient.Server.Producer LoginProducer(string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/LoginProducer", ReplyAction="http://tempuri.org/IServer/LoginProducerResponse")]
        System.Threading.Tasks.Task<Evvanor.VR.WebServicesClient.Server.Producer> LoginProducerAsync(string password);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetModulesDatabase", ReplyAction="http://tempuri.org/IServer/GetModulesDatabaseResponse")]
        string GetModulesDatabase(int protocolVersion);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetModulesDatabase", ReplyAction="http://tempuri.org/IServer/GetModulesDatabaseResponse")]
        System.Threading.Tasks.Task<string> GetModulesDatabaseAsync(int protocolVersion);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/DeactivateOfflineServer", ReplyAction="http://tempuri.org/IServer/DeactivateOfflineServerResponse")]
        void DeactivateOfflineServer(long hardwareID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/DeactivateOfflineServer", ReplyAction="http://tempuri.org/IServer/DeactivateOfflineServerResponse")]
        System.Threading.Tasks.Task DeactivateOfflineServerAsync(long hardwareID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/ReturnAllAwaitingDeletedModules", ReplyAction="http://tempuri.org/IServer/ReturnAllAwaitingDeletedModulesResponse")]
        void ReturnAllAwaitingDeletedModules(string adminID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/ReturnAllAwaitingDeletedModules", ReplyAction="http://tempuri.org/IServer/ReturnAllAwaitingDeletedModulesResponse")]
        System.Threading.Tasks.Task ReturnAllAwaitingDeletedModulesAsync(string adminID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAdminThatUsesGivenSentinel", ReplyAction="http://tempuri.org/IServer/GetAdminThatUsesGivenSentinelResponse")]
        Evvanor.VR.WebServicesClient.Server.Admin GetAdminThatUsesGivenSentinel(long hardwareID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAdminThatUsesGivenSentinel", ReplyAction="http://tempuri.org/IServer/GetAdminThatUsesGivenSentinelResponse")]
        System.Threading.Tasks.Task<Evvanor.VR.WebServicesClient.Server.Admin> GetAdminThatUsesGivenSentinelAsync(long hardwareID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
		
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/LoginSupplier", ReplyAction="http://tempuri.org/IServer/LoginSupplierResponse")]
        Evvanor.VR.WebServicesClient.Server.Supplier LoginSupplier(string login, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/LoginSupplier", ReplyAction="http://tempuri.org/IServer/LoginSupplierResponse")]
        System.Threading.Tasks.Task<Evvanor.VR.WebServicesClient.Server.Supplier> LoginSupplierAsync(string login, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetSuppliers", ReplyAction="http://tempuri.org/IServer/GetSuppliersResponse")]
        System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Supplier> GetSuppliers(Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetSuppliers", ReplyAction="http://tempuri.org/IServer/GetSuppliersResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Supplier>> GetSuppliersAsync(Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateSupplier", ReplyAction="http://tempuri.org/IServer/CreateSupplierResponse")]
        void CreateSupplier(Evvanor.VR.WebServicesClient.Server.Supplier s, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateSupplier", ReplyAction="http://tempuri.org/IServer/CreateSupplierResponse")]
        System.Threading.Tasks.Task CreateSupplierAsync(Evvanor.VR.WebServicesClient.Server.Supplier s, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveSupplier", ReplyAction="http://tempuri.org/IServer/RemoveSupplierResponse")]
        void RemoveSupplier(Evvanor.VR.WebServicesClient.Server.Supplier s, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveSupplier", ReplyAction="http://tempuri.org/IServer/RemoveSupplierResponse")]
        System.Threading.Tasks.Task RemoveSupplierAsync(Evvanor.VR.WebServicesClient.Server.Supplier s, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdateSupplier", ReplyAction="http://tempuri.org/IServer/UpdateSupplierResponse")]
        void UpdateSupplier(Evvanor.VR.WebServicesClient.Server.Supplier s, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdateSupplier", ReplyAction="http://tempuri.org/IServer/UpdateSupplierResponse")]
        System.Threading.Tasks.Task UpdateSupplierAsync(Evvanor.VR.WebServicesClient.Server.Supplier s, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
		
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetDistributor", ReplyAction="http://tempuri.org/IServer/GetDistributorResponse")]
        Evvanor.VR.WebServicesClient.Server.Distributor GetDistributor(string distributorID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetDistributor", ReplyAction="http://tempuri.org/IServer/GetDistributorResponse")]
        System.Threading.Tasks.Task<Evvanor.VR.WebServicesClient.Server.Distributor> GetDistributorAsync(string distributorID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetDistributors", ReplyAction="http://tempuri.org/IServer/GetDistributorsResponse")]
        System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Distributor> GetDistributors(Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetDistributors", ReplyAction="http://tempuri.org/IServer/GetDistributorsResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Distributor>> GetDistributorsAsync(Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdateDistributor", ReplyAction="http://tempuri.org/IServer/UpdateDistributorResponse")]
        void UpdateDistributor(Evvanor.VR.WebServicesClient.Server.Distributor d, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdateDistributor", ReplyAction="http://tempuri.org/IServer/UpdateDistributorResponse")]
        System.Threading.Tasks.Task UpdateDistributorAsync(Evvanor.VR.WebServicesClient.Server.Distributor d, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateDistributor", ReplyAction="http://tempuri.org/IServer/CreateDistributorResponse")]
        void CreateDistributor(Evvanor.VR.WebServicesClient.Server.Distributor d, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateDistributor", ReplyAction="http://tempuri.org/IServer/CreateDistributorResponse")]
        System.Threading.Tasks.Task CreateDistributorAsync(Evvanor.VR.WebServicesClient.Server.Distributor d, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateOrUpdateExclusivity", ReplyAction="http://tempuri.org/IServer/CreateOrUpdateExclusivityResponse")]
        void CreateOrUpdateExclusivity(Evvanor.VR.WebServicesClient.Server.Exclusivity e, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateOrUpdateExclusivity", ReplyAction="http://tempuri.org/IServer/CreateOrUpdateExclusivityResponse")]
        System.Threading.Tasks.Task CreateOrUpdateExclusivityAsync(Evvanor.VR.WebServicesClient.Server.Exclusivity e, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CheckExclusivity", ReplyAction="http://tempuri.org/IServer/CheckExclusivityResponse")]
        System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Exclusivity> CheckExclusivity(string country, string module, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CheckExclusivity", ReplyAction="http://tempuri.org/IServer/CheckExclusivityResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Exclusivity>> CheckExclusivityAsync(string country, string module, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveExclusivity", ReplyAction="http://tempuri.org/IServer/RemoveExclusivityResponse")]
        void RemoveExclusivity(Evvanor.VR.WebServicesClient.Server.Exclusivity e, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveExclusivity", ReplyAction="http://tempuri.org/IServer/RemoveExclusivityResponse")]
        System.Threading.Tasks.Task RemoveExclusivityAsync(Evvanor.VR.WebServicesClient.Server.Exclusivity e, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveDistributor", ReplyAction="http://tempuri.org/IServer/RemoveDistributorResponse")]
        void RemoveDistributor(Evvanor.VR.WebServicesClient.Server.Distributor d, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveDistributor", ReplyAction="http://tempuri.org/IServer/RemoveDistributorResponse")]
        System.Threading.Tasks.Task RemoveDistributorAsync(Evvanor.VR.WebServicesClient.Server.Distributor d, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/LoginDistributor", ReplyAction="http://tempuri.org/IServer/LoginDistributorResponse")]
        Evvanor.VR.WebServicesClient.Server.Distributor LoginDistributor(string login, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/LoginDistributor", ReplyAction="http://tempuri.org/IServer/LoginDistributorResponse")]
        System.Threading.Tasks.Task<Evvanor.VR.WebServicesClient.Server.Distributor> LoginDistributorAsync(string login, string password);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveModuleFromSubscription", ReplyAction="http://tempuri.org/IServer/RemoveModuleFromSubscriptionResponse")]
        void RemoveModuleFromSubscription(string moduleId, bool isDemo, string globalId, string adminId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveModuleFromSubscription", ReplyAction="http://tempuri.org/IServer/RemoveModuleFromSubscriptionResponse")]
        System.Threading.Tasks.Task RemoveModuleFromSubscriptionAsync(string moduleId, bool isDemo, string globalId, string adminId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/ReturnDeletedModulesToDistributor", ReplyAction="http://tempuri.org/IServer/ReturnDeletedModulesToDistributorResponse")]
        void ReturnDeletedModulesToDistributor(string adminId, string xSubscription, long sentinelHardwareId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/ReturnDeletedModulesToDistributor", ReplyAction="http://tempuri.org/IServer/ReturnDeletedModulesToDistributorResponse")]
        System.Threading.Tasks.Task ReturnDeletedModulesToDistributorAsync(string adminId, string xSubscription, long sentinelHardwareId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetReturnsOfProductsToDistributor", ReplyAction="http://tempuri.org/IServer/GetReturnsOfProductsToDistributorResponse")]
        System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Giveback> GetReturnsOfProductsToDistributor(string distributorId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetReturnsOfProductsToDistributor", ReplyAction="http://tempuri.org/IServer/GetReturnsOfProductsToDistributorResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Giveback>> GetReturnsOfProductsToDistributorAsync(string distributorId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetLocalServerDataFile", ReplyAction="http://tempuri.org/IServer/GetLocalServerDataFileResponse")]
        string GetLocalServerDataFile(string adminID, long hId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetLocalServerDataFile", ReplyAction="http://tempuri.org/IServer/GetLocalServerDataFileResponse")]
        System.Threading.Tasks.Task<string> GetLocalServerDataFileAsync(string adminID, long hId);
		
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAdmin", ReplyAction="http://tempuri.org/IServer/GetAdminResponse")]
        Evvanor.VR.WebServicesClient.Server.Admin GetAdmin(string adminID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAdmin", ReplyAction="http://tempuri.org/IServer/GetAdminResponse")]
        System.Threading.Tasks.Task<Evvanor.VR.WebServicesClient.Server.Admin> GetAdminAsync(string adminID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/LoginAdmin", ReplyAction="http://tempuri.org/IServer/LoginAdminResponse")]
        Evvanor.VR.WebServicesClient.Server.Admin LoginAdmin(string login, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/LoginAdmin", ReplyAction="http://tempuri.org/IServer/LoginAdminResponse")]
        System.Threading.Tasks.Task<Evvanor.VR.WebServicesClient.Server.Admin> LoginAdminAsync(string login, string password);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdateAdmin", ReplyAction="http://tempuri.org/IServer/UpdateAdminResponse")]
        void UpdateAdmin(Evvanor.VR.WebServicesClient.Server.Admin a, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdateAdmin", ReplyAction="http://tempuri.org/IServer/UpdateAdminResponse")]
        System.Threading.Tasks.Task UpdateAdminAsync(Evvanor.VR.WebServicesClient.Server.Admin a, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateAdmin", ReplyAction="http://tempuri.org/IServer/CreateAdminResponse")]
        void CreateAdmin(Evvanor.VR.WebServicesClient.Server.Admin a, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateAdmin", ReplyAction="http://tempuri.org/IServer/CreateAdminResponse")]
        System.Threading.Tasks.Task CreateAdminAsync(Evvanor.VR.WebServicesClient.Server.Admin a, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateAdminWithData", ReplyAction="http://tempuri.org/IServer/CreateAdminWithDataResponse")]
        void CreateAdminWithData(Evvanor.VR.WebServicesClient.Server.Admin a, string therapistPassword, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateAdminWithData", ReplyAction="http://tempuri.org/IServer/CreateAdminWithDataResponse")]
        System.Threading.Tasks.Task CreateAdminWithDataAsync(Evvanor.VR.WebServicesClient.Server.Admin a, string therapistPassword, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAdmins", ReplyAction="http://tempuri.org/IServer/GetAdminsResponse")]
        System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Admin> GetAdmins(string distributorID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAdmins", ReplyAction="http://tempuri.org/IServer/GetAdminsResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Admin>> GetAdminsAsync(string distributorID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAllAdmins", ReplyAction="http://tempuri.org/IServer/GetAllAdminsResponse")]
        System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Admin> GetAllAdmins(Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAllAdmins", ReplyAction="http://tempuri.org/IServer/GetAllAdminsResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Admin>> GetAllAdminsAsync(Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAdminHomeSubscriptionDaysLeft", ReplyAction="http://tempuri.org/IServer/GetAdminHomeSubscriptionDaysLeftResponse")]
        int GetAdminHomeSubscriptionDaysLeft(string adminID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAdminHomeSubscriptionDaysLeft", ReplyAction="http://tempuri.org/IServer/GetAdminHomeSubscriptionDaysLeftResponse")]
        System.Threading.Tasks.Task<int> GetAdminHomeSubscriptionDaysLeftAsync(string adminID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAdminSubscription", ReplyAction="http://tempuri.org/IServer/GetAdminSubscriptionResponse")]
        string GetAdminSubscription(string adminID, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAdminSubscription", ReplyAction="http://tempuri.org/IServer/GetAdminSubscriptionResponse")]
        System.Threading.Tasks.Task<string> GetAdminSubscriptionAsync(string adminID, int protocolVersion);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CheckAdminPassword", ReplyAction="http://tempuri.org/IServer/CheckAdminPasswordResponse")]
        void CheckAdminPassword(string adminId, string password, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CheckAdminPassword", ReplyAction="http://tempuri.org/IServer/CheckAdminPasswordResponse")]
        System.Threading.Tasks.Task CheckAdminPasswordAsync(string adminId, string password, int protocolVersion);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CheckTherapistPassword", ReplyAction="http://tempuri.org/IServer/CheckTherapistPasswordResponse")]
        bool CheckTherapistPassword(string login, string password, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CheckTherapistPassword", ReplyAction="http://tempuri.org/IServer/CheckTherapistPasswordResponse")]
        System.Threading.Tasks.Task<bool> CheckTherapistPasswordAsync(string login, string password, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/ActivateOfflineServer", ReplyAction="http://tempuri.org/IServer/ActivateOfflineServerResponse")]
        string ActivateOfflineServer(string adminID, long hardwareID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/ActivateOfflineServer", ReplyAction="http://tempuri.org/IServer/ActivateOfflineServerResponse")]
        System.Threading.Tasks.Task<string> ActivateOfflineServerAsync(string adminID, long hardwareID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAdminEntity", ReplyAction="http://tempuri.org/IServer/GetAdminEntityResponse")]
        string GetAdminEntity(Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAdminEntity", ReplyAction="http://tempuri.org/IServer/GetAdminEntityResponse")]
        System.Threading.Tasks.Task<string> GetAdminEntityAsync(Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetLocalAdminID", ReplyAction="http://tempuri.org/IServer/GetLocalAdminIDResponse")]
        string GetLocalAdminID();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetLocalAdminID", ReplyAction="http://tempuri.org/IServer/GetLocalAdminIDResponse")]
        System.Threading.Tasks.Task<string> GetLocalAdminIDAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAdminZOHOSubscription", ReplyAction="http://tempuri.org/IServer/GetAdminZOHOSubscriptionResponse")]
        string GetAdminZOHOSubscription(string adminId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAdminZOHOSubscription", ReplyAction="http://tempuri.org/IServer/GetAdminZOHOSubscriptionResponse")]
        System.Threading.Tasks.Task<string> GetAdminZOHOSubscriptionAsync(string adminId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAvailableZOHOAddons", ReplyAction="http://tempuri.org/IServer/GetAvailableZOHOAddonsResponse")]
        string GetAvailableZOHOAddons(Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAvailableZOHOAddons", ReplyAction="http://tempuri.org/IServer/GetAvailableZOHOAddonsResponse")]
        System.Threading.Tasks.Task<string> GetAvailableZOHOAddonsAsync(Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetZOHOCreditCardUpdateURL", ReplyAction="http://tempuri.org/IServer/GetZOHOCreditCardUpdateURLResponse")]
        string GetZOHOCreditCardUpdateURL(string adminId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetZOHOCreditCardUpdateURL", ReplyAction="http://tempuri.org/IServer/GetZOHOCreditCardUpdateURLResponse")]
        System.Threading.Tasks.Task<string> GetZOHOCreditCardUpdateURLAsync(string adminId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetZOHOCreateSubscriptionURL", ReplyAction="http://tempuri.org/IServer/GetZOHOCreateSubscriptionURLResponse")]
        string GetZOHOCreateSubscriptionURL(string adminId, System.Collections.Generic.Dictionary<string, int> products, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetZOHOCreateSubscriptionURL", ReplyAction="http://tempuri.org/IServer/GetZOHOCreateSubscriptionURLResponse")]
        System.Threading.Tasks.Task<string> GetZOHOCreateSubscriptionURLAsync(string adminId, System.Collections.Generic.Dictionary<string, int> products, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdateZOHOSubscription", ReplyAction="http://tempuri.org/IServer/UpdateZOHOSubscriptionResponse")]
        string UpdateZOHOSubscription(string adminId, System.Collections.Generic.Dictionary<string, int> products, string cardId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdateZOHOSubscription", ReplyAction="http://tempuri.org/IServer/UpdateZOHOSubscriptionResponse")]
        System.Threading.Tasks.Task<string> UpdateZOHOSubscriptionAsync(string adminId, System.Collections.Generic.Dictionary<string, int> products, string cardId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetZOHOCustomer", ReplyAction="http://tempuri.org/IServer/GetZOHOCustomerResponse")]
        string GetZOHOCustomer(string adminId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetZOHOCustomer", ReplyAction="http://tempuri.org/IServer/GetZOHOCustomerResponse")]
        System.Threading.Tasks.Task<string> GetZOHOCustomerAsync(string adminId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/DeleteZOHOCreditCard", ReplyAction="http://tempuri.org/IServer/DeleteZOHOCreditCardResponse")]
        string DeleteZOHOCreditCard(string customerId, string cardId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/DeleteZOHOCreditCard", ReplyAction="http://tempuri.org/IServer/DeleteZOHOCreditCardResponse")]
        System.Threading.Tasks.Task<string> DeleteZOHOCreditCardAsync(string customerId, string cardId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateTherapist", ReplyAction="http://tempuri.org/IServer/CreateTherapistResponse")]
        void CreateTherapist(Evvanor.VR.WebServicesClient.Server.Therapist t, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateTherapist", ReplyAction="http://tempuri.org/IServer/CreateTherapistResponse")]
        System.Threading.Tasks.Task CreateTherapistAsync(Evvanor.VR.WebServicesClient.Server.Therapist t, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdateTherapist", ReplyAction="http://tempuri.org/IServer/UpdateTherapistResponse")]
        void UpdateTherapist(Evvanor.VR.WebServicesClient.Server.Therapist t, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdateTherapist", ReplyAction="http://tempuri.org/IServer/UpdateTherapistResponse")]
        System.Threading.Tasks.Task UpdateTherapistAsync(Evvanor.VR.WebServicesClient.Server.Therapist t, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateOrUpdateLocalTherapist", ReplyAction="http://tempuri.org/IServer/CreateOrUpdateLocalTherapistResponse")]
        void CreateOrUpdateLocalTherapist(Evvanor.VR.WebServicesClient.Server.Therapist t, string therapistHash);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateOrUpdateLocalTherapist", ReplyAction="http://tempuri.org/IServer/CreateOrUpdateLocalTherapistResponse")]
        System.Threading.Tasks.Task CreateOrUpdateLocalTherapistAsync(Evvanor.VR.WebServicesClient.Server.Therapist t, string therapistHash);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetTherapist", ReplyAction="http://tempuri.org/IServer/GetTherapistResponse")]
        Evvanor.VR.WebServicesClient.Server.Therapist GetTherapist(string adminID, string therapistID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetTherapist", ReplyAction="http://tempuri.org/IServer/GetTherapistResponse")]
        System.Threading.Tasks.Task<Evvanor.VR.WebServicesClient.Server.Therapist> GetTherapistAsync(string adminID, string therapistID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveTherapist", ReplyAction="http://tempuri.org/IServer/RemoveTherapistResponse")]
        void RemoveTherapist(string adminID, string therapistID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveTherapist", ReplyAction="http://tempuri.org/IServer/RemoveTherapistResponse")]
        System.Threading.Tasks.Task RemoveTherapistAsync(string adminID, string therapistID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetTherapists", ReplyAction="http://tempuri.org/IServer/GetTherapistsResponse")]
        System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Therapist> GetTherapists(string adminID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetTherapists", ReplyAction="http://tempuri.org/IServer/GetTherapistsResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Therapist>> GetTherapistsAsync(string adminID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetTherapistsEntities", ReplyAction="http://tempuri.org/IServer/GetTherapistsEntitiesResponse")]
        string GetTherapistsEntities(string adminID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetTherapistsEntities", ReplyAction="http://tempuri.org/IServer/GetTherapistsEntitiesResponse")]
        System.Threading.Tasks.Task<string> GetTherapistsEntitiesAsync(string adminID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/LoginTherapist", ReplyAction="http://tempuri.org/IServer/LoginTherapistResponse")]
        Evvanor.VR.WebServicesClient.Server.Therapist LoginTherapist(string login, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/LoginTherapist", ReplyAction="http://tempuri.org/IServer/LoginTherapistResponse")]
        System.Threading.Tasks.Task<Evvanor.VR.WebServicesClient.Server.Therapist> LoginTherapistAsync(string login, string password);
		
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/SetPatientSusepension", ReplyAction="http://tempuri.org/IServer/SetPatientSusepensionResponse")]
        bool SetPatientSusepension(string adminID, string patientID, bool state, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/SetPatientSusepension", ReplyAction="http://tempuri.org/IServer/SetPatientSusepensionResponse")]
        System.Threading.Tasks.Task<bool> SetPatientSusepensionAsync(string adminID, string patientID, bool state, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreatePatient", ReplyAction="http://tempuri.org/IServer/CreatePatientResponse")]
        void CreatePatient(string serializedPatient, string patientLoginRequested, string adminId, string therapistId, string assignedTherapistId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreatePatient", ReplyAction="http://tempuri.org/IServer/CreatePatientResponse")]
        System.Threading.Tasks.Task CreatePatientAsync(string serializedPatient, string patientLoginRequested, string adminId, string therapistId, string assignedTherapistId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateOrUpdateLocalPatient", ReplyAction="http://tempuri.org/IServer/CreateOrUpdateLocalPatientResponse")]
        void CreateOrUpdateLocalPatient(Evvanor.VR.WebServicesClient.Server.Patient patient, Evvanor.VR.WebServicesClient.Server.PatientLight patientLight, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateOrUpdateLocalPatient", ReplyAction="http://tempuri.org/IServer/CreateOrUpdateLocalPatientResponse")]
        System.Threading.Tasks.Task CreateOrUpdateLocalPatientAsync(Evvanor.VR.WebServicesClient.Server.Patient patient, Evvanor.VR.WebServicesClient.Server.PatientLight patientLight, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/DismissFlag", ReplyAction="http://tempuri.org/IServer/DismissFlagResponse")]
        void DismissFlag(string patientId, string adminId, string therapistId, System.DateTime timeOfDismissing, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/DismissFlag", ReplyAction="http://tempuri.org/IServer/DismissFlagResponse")]
        System.Threading.Tasks.Task DismissFlagAsync(string patientId, string adminId, string therapistId, System.DateTime timeOfDismissing, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdatePatient", ReplyAction="http://tempuri.org/IServer/UpdatePatientResponse")]
        void UpdatePatient(string serializedPatient, string therapistId, string adminId, string assignedTherapistId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdatePatient", ReplyAction="http://tempuri.org/IServer/UpdatePatientResponse")]
        System.Threading.Tasks.Task UpdatePatientAsync(string serializedPatient, string therapistId, string adminId, string assignedTherapistId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetPatient", ReplyAction="http://tempuri.org/IServer/GetPatientResponse")]
        Evvanor.VR.WebServicesClient.Server.Patient GetPatient(string patientLogin, string adminID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetPatient", ReplyAction="http://tempuri.org/IServer/GetPatientResponse")]
        System.Threading.Tasks.Task<Evvanor.VR.WebServicesClient.Server.Patient> GetPatientAsync(string patientLogin, string adminID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
		
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetPatientLight", ReplyAction="http://tempuri.org/IServer/GetPatientLightResponse")]
        Evvanor.VR.WebServicesClient.Server.PatientLight GetPatientLight(string adminID, string patientID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetPatientLight", ReplyAction="http://tempuri.org/IServer/GetPatientLightResponse")]
        System.Threading.Tasks.Task<Evvanor.VR.WebServicesClient.Server.PatientLight> GetPatientLightAsync(string adminID, string patientID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetPatientLights", ReplyAction="http://tempuri.org/IServer/GetPatientLightsResponse")]
        System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.PatientLight> GetPatientLights(string adminID, string therapistID, bool includeSuspendedAccounts, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetPatientLights", ReplyAction="http://tempuri.org/IServer/GetPatientLightsResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.PatientLight>> GetPatientLightsAsync(string adminID, string therapistID, bool includeSuspendedAccounts, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdatePatientSettings", ReplyAction="http://tempuri.org/IServer/UpdatePatientSettingsResponse")]
        void UpdatePatientSettings(string patientId, string xNewSettings, string elementName, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdatePatientSettings", ReplyAction="http://tempuri.org/IServer/UpdatePatientSettingsResponse")]
        System.Threading.Tasks.Task UpdatePatientSettingsAsync(string patientId, string xNewSettings, string elementName, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetPatientSettings", ReplyAction="http://tempuri.org/IServer/GetPatientSettingsResponse")]
        string GetPatientSettings(string patientId, string elementName, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetPatientSettings", ReplyAction="http://tempuri.org/IServer/GetPatientSettingsResponse")]
        System.Threading.Tasks.Task<string> GetPatientSettingsAsync(string patientId, string elementName, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/AssignPatientForcedLoginToken", ReplyAction="http://tempuri.org/IServer/AssignPatientForcedLoginTokenResponse")]
        void AssignPatientForcedLoginToken(string patientId, System.Guid forcedLoginToken, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/AssignPatientForcedLoginToken", ReplyAction="http://tempuri.org/IServer/AssignPatientForcedLoginTokenResponse")]
        System.Threading.Tasks.Task AssignPatientForcedLoginTokenAsync(string patientId, System.Guid forcedLoginToken, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/AssignPatientSmartcardToken", ReplyAction="http://tempuri.org/IServer/AssignPatientSmartcardTokenResponse")]
        void AssignPatientSmartcardToken(string patientId, System.Guid smartcardToken, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/AssignPatientSmartcardToken", ReplyAction="http://tempuri.org/IServer/AssignPatientSmartcardTokenResponse")]
        System.Threading.Tasks.Task AssignPatientSmartcardTokenAsync(string patientId, System.Guid smartcardToken, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetPatientAssignedTherapistId", ReplyAction="http://tempuri.org/IServer/GetPatientAssignedTherapistIdResponse")]
        string GetPatientAssignedTherapistId(string patientId, string adminId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetPatientAssignedTherapistId", ReplyAction="http://tempuri.org/IServer/GetPatientAssignedTherapistIdResponse")]
        System.Threading.Tasks.Task<string> GetPatientAssignedTherapistIdAsync(string patientId, string adminId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdatePatientID", ReplyAction="http://tempuri.org/IServer/UpdatePatientIDResponse")]
        void UpdatePatientID(string offlinePatientId, string onlinePatientId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdatePatientID", ReplyAction="http://tempuri.org/IServer/UpdatePatientIDResponse")]
        System.Threading.Tasks.Task UpdatePatientIDAsync(string offlinePatientId, string onlinePatientId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CheckLoginReservation", ReplyAction="http://tempuri.org/IServer/CheckLoginReservationResponse")]
        bool CheckLoginReservation(string offlinePatientId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CheckLoginReservation", ReplyAction="http://tempuri.org/IServer/CheckLoginReservationResponse")]
        System.Threading.Tasks.Task<bool> CheckLoginReservationAsync(string offlinePatientId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetWorkoutCompleted", ReplyAction="http://tempuri.org/IServer/GetWorkoutCompletedResponse")]
        Evvanor.VR.WebServicesClient.Server.Workout GetWorkoutCompleted(string patientID, long workoutID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetWorkoutCompleted", ReplyAction="http://tempuri.org/IServer/GetWorkoutCompletedResponse")]
        System.Threading.Tasks.Task<Evvanor.VR.WebServicesClient.Server.Workout> GetWorkoutCompletedAsync(string patientID, long workoutID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetWorkoutsCompleted", ReplyAction="http://tempuri.org/IServer/GetWorkoutsCompletedResponse")]
        System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.WorkoutExportData> GetWorkoutsCompleted(string adminId, System.DateTime from, System.DateTime to, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetWorkoutsCompleted", ReplyAction="http://tempuri.org/IServer/GetWorkoutsCompletedResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.WorkoutExportData>> GetWorkoutsCompletedAsync(string adminId, System.DateTime from, System.DateTime to, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetFullWorkoutData", ReplyAction="http://tempuri.org/IServer/GetFullWorkoutDataResponse")]
        void GetFullWorkoutData(string mailAddress, string adminId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetFullWorkoutData", ReplyAction="http://tempuri.org/IServer/GetFullWorkoutDataResponse")]
        System.Threading.Tasks.Task GetFullWorkoutDataAsync(string mailAddress, string adminId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveWorkout", ReplyAction="http://tempuri.org/IServer/RemoveWorkoutResponse")]
        void RemoveWorkout(string therapistID, string patientID, long workoutID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveWorkout", ReplyAction="http://tempuri.org/IServer/RemoveWorkoutResponse")]
        System.Threading.Tasks.Task RemoveWorkoutAsync(string therapistID, string patientID, long workoutID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CommitAnalysisResults", ReplyAction="http://tempuri.org/IServer/CommitAnalysisResultsResponse")]
        System.Xml.Linq.XElement CommitAnalysisResults(System.Collections.ObjectModel.ObservableCollection<System.Collections.ObjectModel.ObservableCollection<string>> results, System.Xml.Linq.XElement xMetadata, string patientId, long workoutId, long taskId, long therapeuticTaskStartTime, long therapeuticTaskTimeFinished, string configId, int therapeuticTaskId, int controlModeId, string hardwareTypeId, string levelId, int categoryId, long researchId, int researchExecutionIndex, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CommitAnalysisResults", ReplyAction="http://tempuri.org/IServer/CommitAnalysisResultsResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> CommitAnalysisResultsAsync(System.Collections.ObjectModel.ObservableCollection<System.Collections.ObjectModel.ObservableCollection<string>> results, System.Xml.Linq.XElement xMetadata, string patientId, long workoutId, long taskId, long therapeuticTaskStartTime, long therapeuticTaskTimeFinished, string configId, int therapeuticTaskId, int controlModeId, string hardwareTypeId, string levelId, int categoryId, long researchId, int researchExecutionIndex, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CommitWorkouts", ReplyAction="http://tempuri.org/IServer/CommitWorkoutsResponse")]
        void CommitWorkouts(System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Workout> workouts, string patientID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CommitWorkouts", ReplyAction="http://tempuri.org/IServer/CommitWorkoutsResponse")]
        System.Threading.Tasks.Task CommitWorkoutsAsync(System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Workout> workouts, string patientID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetWorkoutsFromTo", ReplyAction="http://tempuri.org/IServer/GetWorkoutsFromToResponse")]
        System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Workout> GetWorkoutsFromTo(string patientID, System.DateTime dtFrom, System.DateTime dtTo, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetWorkoutsFromTo", ReplyAction="http://tempuri.org/IServer/GetWorkoutsFromToResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Workout>> GetWorkoutsFromToAsync(string patientID, System.DateTime dtFrom, System.DateTime dtTo, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetResource", ReplyAction="http://tempuri.org/IServer/GetResourceResponse")]
        byte[] GetResource(string patientID, long workoutID, string resourceID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetResource", ReplyAction="http://tempuri.org/IServer/GetResourceResponse")]
        System.Threading.Tasks.Task<byte[]> GetResourceAsync(string patientID, long workoutID, string resourceID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetPatientResults", ReplyAction="http://tempuri.org/IServer/GetPatientResultsResponse")]
        System.Collections.ObjectModel.ObservableCollection<byte[]> GetPatientResults(string patientID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetPatientResults", ReplyAction="http://tempuri.org/IServer/GetPatientResultsResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<byte[]>> GetPatientResultsAsync(string patientID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetWorkoutTemplate", ReplyAction="http://tempuri.org/IServer/GetWorkoutTemplateResponse")]
        Evvanor.VR.WebServicesClient.Server.WorkoutTemplate GetWorkoutTemplate(long workoutTemplateID, string adminId, string therapistId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetWorkoutTemplate", ReplyAction="http://tempuri.org/IServer/GetWorkoutTemplateResponse")]
        System.Threading.Tasks.Task<Evvanor.VR.WebServicesClient.Server.WorkoutTemplate> GetWorkoutTemplateAsync(long workoutTemplateID, string adminId, string therapistId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetWorkoutTemplates", ReplyAction="http://tempuri.org/IServer/GetWorkoutTemplatesResponse")]
        System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.WorkoutTemplate> GetWorkoutTemplates(string adminId, string therapistId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetWorkoutTemplates", ReplyAction="http://tempuri.org/IServer/GetWorkoutTemplatesResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.WorkoutTemplate>> GetWorkoutTemplatesAsync(string adminId, string therapistId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CommitWorkoutTemplate", ReplyAction="http://tempuri.org/IServer/CommitWorkoutTemplateResponse")]
        int CommitWorkoutTemplate(Evvanor.VR.WebServicesClient.Server.WorkoutTemplate workoutTemplate, string adminId, string therapistId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CommitWorkoutTemplate", ReplyAction="http://tempuri.org/IServer/CommitWorkoutTemplateResponse")]
        System.Threading.Tasks.Task<int> CommitWorkoutTemplateAsync(Evvanor.VR.WebServicesClient.Server.WorkoutTemplate workoutTemplate, string adminId, string therapistId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveWorkoutTemplate", ReplyAction="http://tempuri.org/IServer/RemoveWorkoutTemplateResponse")]
        void RemoveWorkoutTemplate(long workoutTemplateID, string adminId, string therapistId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveWorkoutTemplate", ReplyAction="http://tempuri.org/IServer/RemoveWorkoutTemplateResponse")]
        System.Threading.Tasks.Task RemoveWorkoutTemplateAsync(long workoutTemplateID, string adminId, string therapistId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
		
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetTrainingPlan", ReplyAction="http://tempuri.org/IServer/GetTrainingPlanResponse")]
        Evvanor.VR.WebServicesClient.Server.TrainingPlan GetTrainingPlan(int trainingPlanID, string adminId, string therapistId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetTrainingPlan", ReplyAction="http://tempuri.org/IServer/GetTrainingPlanResponse")]
        System.Threading.Tasks.Task<Evvanor.VR.WebServicesClient.Server.TrainingPlan> GetTrainingPlanAsync(int trainingPlanID, string adminId, string therapistId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetTrainingPlans", ReplyAction="http://tempuri.org/IServer/GetTrainingPlansResponse")]
        System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.TrainingPlan> GetTrainingPlans(string adminId, string therapistId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetTrainingPlans", ReplyAction="http://tempuri.org/IServer/GetTrainingPlansResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.TrainingPlan>> GetTrainingPlansAsync(string adminId, string therapistId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CommitTrainingPlan", ReplyAction="http://tempuri.org/IServer/CommitTrainingPlanResponse")]
        int CommitTrainingPlan(Evvanor.VR.WebServicesClient.Server.TrainingPlan trainingPlan, string adminId, string therapistId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CommitTrainingPlan", ReplyAction="http://tempuri.org/IServer/CommitTrainingPlanResponse")]
        System.Threading.Tasks.Task<int> CommitTrainingPlanAsync(Evvanor.VR.WebServicesClient.Server.TrainingPlan trainingPlan, string adminId, string therapistId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveTrainingPlan", ReplyAction="http://tempuri.org/IServer/RemoveTrainingPlanResponse")]
        void RemoveTrainingPlan(int trainingPlanID, string adminId, string therapistId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveTrainingPlan", ReplyAction="http://tempuri.org/IServer/RemoveTrainingPlanResponse")]
        System.Threading.Tasks.Task RemoveTrainingPlanAsync(int trainingPlanID, string adminId, string therapistId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CommitNote", ReplyAction="http://tempuri.org/IServer/CommitNoteResponse")]
        void CommitNote(string xNote, long noteId, string ownerId, Evvanor.VR.WebServicesClient.Server.UserType ownerType, string subjectId, Evvanor.VR.WebServicesClient.Server.UserType subjectType, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CommitNote", ReplyAction="http://tempuri.org/IServer/CommitNoteResponse")]
        System.Threading.Tasks.Task CommitNoteAsync(string xNote, long noteId, string ownerId, Evvanor.VR.WebServicesClient.Server.UserType ownerType, string subjectId, Evvanor.VR.WebServicesClient.Server.UserType subjectType, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveNote", ReplyAction="http://tempuri.org/IServer/RemoveNoteResponse")]
        void RemoveNote(long noteId, string ownerId, Evvanor.VR.WebServicesClient.Server.UserType ownerType, string subjectId, Evvanor.VR.WebServicesClient.Server.UserType subjectType, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveNote", ReplyAction="http://tempuri.org/IServer/RemoveNoteResponse")]
        System.Threading.Tasks.Task RemoveNoteAsync(long noteId, string ownerId, Evvanor.VR.WebServicesClient.Server.UserType ownerType, string subjectId, Evvanor.VR.WebServicesClient.Server.UserType subjectType, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetNotes", ReplyAction="http://tempuri.org/IServer/GetNotesResponse")]
        System.Collections.ObjectModel.ObservableCollection<string> GetNotes(string ownerId, Evvanor.VR.WebServicesClient.Server.UserType ownerType, string subjectId, Evvanor.VR.WebServicesClient.Server.UserType subjectType, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetNotes", ReplyAction="http://tempuri.org/IServer/GetNotesResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<string>> GetNotesAsync(string ownerId, Evvanor.VR.WebServicesClient.Server.UserType ownerType, string subjectId, Evvanor.VR.WebServicesClient.Server.UserType subjectType, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateOrder", ReplyAction="http://tempuri.org/IServer/CreateOrderResponse")]
        long CreateOrder(Evvanor.VR.WebServicesClient.Server.Order order, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateOrder", ReplyAction="http://tempuri.org/IServer/CreateOrderResponse")]
		System.Threading.Tasks.Task<long> CreateOrderAsync(Evvanor.VR.WebServicesClient.Server.Order order, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdateOrder", ReplyAction="http://tempuri.org/IServer/UpdateOrderResponse")]
        void UpdateOrder(Evvanor.VR.WebServicesClient.Server.Order order, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdateOrder", ReplyAction="http://tempuri.org/IServer/UpdateOrderResponse")]
		System.Threading.Tasks.Task UpdateOrderAsync(Evvanor.VR.WebServicesClient.Server.Order order, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IServer/OrderMarkAsCompleted", ReplyAction = "http://tempuri.org/IServer/OrderMarkAsCompletedResponse")]
        void OrderMarkAsCompleted(Evvanor.VR.WebServicesClient.Server.Order order, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IServer/OrderMarkAsCompleted", ReplyAction = "http://tempuri.org/IServer/OrderMarkAsCompletedResponse")]
        System.Threading.Tasks.Task OrderMarkAsCompletedAsync(Evvanor.VR.WebServicesClient.Server.Order order, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IServer/OrderMarkAsPaid", ReplyAction = "http://tempuri.org/IServer/OrderMarkAsPaidResponse")]
        void OrderMarkAsPaid(Evvanor.VR.WebServicesClient.Server.Order order, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IServer/OrderMarkAsPaid", ReplyAction = "http://tempuri.org/IServer/OrderMarkAsPaidResponse")]
        System.Threading.Tasks.Task OrderMarkAsPaidAsync(Evvanor.VR.WebServicesClient.Server.Order order, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CancelOrder", ReplyAction="http://tempuri.org/IServer/CancelOrderResponse")]
        void CancelOrder(Evvanor.VR.WebServicesClient.Server.Order order, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CancelOrder", ReplyAction="http://tempuri.org/IServer/CancelOrderResponse")]
		System.Threading.Tasks.Task CancelOrderAsync(Evvanor.VR.WebServicesClient.Server.Order order, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetOrders", ReplyAction="http://tempuri.org/IServer/GetOrdersResponse")]
        System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Order> GetOrders(string vendorId, Evvanor.VR.WebServicesClient.Server.UserType vendorType, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo, string clientId, Evvanor.VR.WebServicesClient.Server.UserType clientType, Evvanor.VR.WebServicesClient.Server.OrderStatus status);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetOrders", ReplyAction="http://tempuri.org/IServer/GetOrdersResponse")]
		System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Order>> GetOrdersAsync(string vendorId, Evvanor.VR.WebServicesClient.Server.UserType vendorType, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo, string clientId, Evvanor.VR.WebServicesClient.Server.UserType clientType, Evvanor.VR.WebServicesClient.Server.OrderStatus status);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IServer/GetOrdersForSalesReport", ReplyAction = "http://tempuri.org/IServer/GetOrdersForSalesReportResponse")]
        System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Order> GetOrdersForSalesReport(string supplierId, System.DateTime from, System.DateTime to, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IServer/GetOrdersForSalesReport", ReplyAction = "http://tempuri.org/IServer/GetOrdersForSalesReportResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Order>> GetOrdersForSalesReportAsync(string supplierId, System.DateTime from, System.DateTime to, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetOrder", ReplyAction="http://tempuri.org/IServer/GetOrderResponse")]
        Evvanor.VR.WebServicesClient.Server.Order GetOrder(string clientId, Evvanor.VR.WebServicesClient.Server.UserType clientType, string vendorId, Evvanor.VR.WebServicesClient.Server.UserType vendorType, long orderdID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetOrder", ReplyAction="http://tempuri.org/IServer/GetOrderResponse")]
		System.Threading.Tasks.Task<Evvanor.VR.WebServicesClient.Server.Order> GetOrderAsync(string clientId, Evvanor.VR.WebServicesClient.Server.UserType clientType, string vendorId, Evvanor.VR.WebServicesClient.Server.UserType vendorType, long orderdID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/InsertConnectionAdminToPatientEntity", ReplyAction="http://tempuri.org/IServer/InsertConnectionAdminToPatientEntityResponse")]
        void InsertConnectionAdminToPatientEntity(string adminID, string patientLogin, string assignedTherapistId, string patientPassword, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/InsertConnectionAdminToPatientEntity", ReplyAction="http://tempuri.org/IServer/InsertConnectionAdminToPatientEntityResponse")]
        System.Threading.Tasks.Task InsertConnectionAdminToPatientEntityAsync(string adminID, string patientLogin, string assignedTherapistId, string patientPassword, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
		
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CommitMessageFromTherapist", ReplyAction="http://tempuri.org/IServer/CommitMessageFromTherapistResponse")]
        void CommitMessageFromTherapist(string xMessage, string patientID, string adminID, long messageID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CommitMessageFromTherapist", ReplyAction="http://tempuri.org/IServer/CommitMessageFromTherapistResponse")]
        System.Threading.Tasks.Task CommitMessageFromTherapistAsync(string xMessage, string patientID, string adminID, long messageID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetMessagesFromTherapist", ReplyAction="http://tempuri.org/IServer/GetMessagesFromTherapistResponse")]
        System.Collections.ObjectModel.ObservableCollection<string> GetMessagesFromTherapist(string patientID, string adminID, int messagesCount, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetMessagesFromTherapist", ReplyAction="http://tempuri.org/IServer/GetMessagesFromTherapistResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<string>> GetMessagesFromTherapistAsync(string patientID, string adminID, int messagesCount, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateProtocol", ReplyAction="http://tempuri.org/IServer/CreateProtocolResponse")]
        int CreateProtocol(string adminID, string xProtocol, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CreateProtocol", ReplyAction="http://tempuri.org/IServer/CreateProtocolResponse")]
        System.Threading.Tasks.Task<int> CreateProtocolAsync(string adminID, string xProtocol, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveProtocol", ReplyAction="http://tempuri.org/IServer/RemoveProtocolResponse")]
        void RemoveProtocol(string adminID, string protocolID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveProtocol", ReplyAction="http://tempuri.org/IServer/RemoveProtocolResponse")]
        System.Threading.Tasks.Task RemoveProtocolAsync(string adminID, string protocolID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdateProtocol", ReplyAction="http://tempuri.org/IServer/UpdateProtocolResponse")]
        void UpdateProtocol(string adminID, string protocolID, string xProtocol, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/UpdateProtocol", ReplyAction="http://tempuri.org/IServer/UpdateProtocolResponse")]
        System.Threading.Tasks.Task UpdateProtocolAsync(string adminID, string protocolID, string xProtocol, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAdminProtocols", ReplyAction="http://tempuri.org/IServer/GetAdminProtocolsResponse")]
        string GetAdminProtocols(string adminID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetAdminProtocols", ReplyAction="http://tempuri.org/IServer/GetAdminProtocolsResponse")]
        System.Threading.Tasks.Task<string> GetAdminProtocolsAsync(string adminID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CompleteAnalysisTherapistTask", ReplyAction="http://tempuri.org/IServer/CompleteAnalysisTherapistTaskResponse")]
        bool CompleteAnalysisTherapistTask(string adminId, long taskId, System.DateTime timeOfChange, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CompleteAnalysisTherapistTask", ReplyAction="http://tempuri.org/IServer/CompleteAnalysisTherapistTaskResponse")]
        System.Threading.Tasks.Task<bool> CompleteAnalysisTherapistTaskAsync(string adminId, long taskId, System.DateTime timeOfChange, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CompleteResearchTherapistTask", ReplyAction="http://tempuri.org/IServer/CompleteResearchTherapistTaskResponse")]
        bool CompleteResearchTherapistTask(string adminId, long taskId, string patientId, long workoutId, System.DateTime timeOfChange, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CompleteResearchTherapistTask", ReplyAction="http://tempuri.org/IServer/CompleteResearchTherapistTaskResponse")]
        System.Threading.Tasks.Task<bool> CompleteResearchTherapistTaskAsync(string adminId, long taskId, string patientId, long workoutId, System.DateTime timeOfChange, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetTherapistTasksByIds", ReplyAction="http://tempuri.org/IServer/GetTherapistTasksByIdsResponse")]
        System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.TherapistTask> GetTherapistTasksByIds(System.Collections.ObjectModel.ObservableCollection<long> taskIds, string adminId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetTherapistTasksByIds", ReplyAction="http://tempuri.org/IServer/GetTherapistTasksByIdsResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.TherapistTask>> GetTherapistTasksByIdsAsync(System.Collections.ObjectModel.ObservableCollection<long> taskIds, string adminId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetTherapistTasks", ReplyAction="http://tempuri.org/IServer/GetTherapistTasksResponse")]
        System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.TherapistTask> GetTherapistTasks(string adminID, System.DateTime dtFrom, System.DateTime dtTo, string therapistID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetTherapistTasks", ReplyAction="http://tempuri.org/IServer/GetTherapistTasksResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.TherapistTask>> GetTherapistTasksAsync(string adminID, System.DateTime dtFrom, System.DateTime dtTo, string therapistID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetTherapistTask", ReplyAction="http://tempuri.org/IServer/GetTherapistTaskResponse")]
        Evvanor.VR.WebServicesClient.Server.TherapistTask GetTherapistTask(string adminID, long taskID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetTherapistTask", ReplyAction="http://tempuri.org/IServer/GetTherapistTaskResponse")]
        System.Threading.Tasks.Task<Evvanor.VR.WebServicesClient.Server.TherapistTask> GetTherapistTaskAsync(string adminID, long taskID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveTherapistTask", ReplyAction="http://tempuri.org/IServer/RemoveTherapistTaskResponse")]
        bool RemoveTherapistTask(string adminID, long taskID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RemoveTherapistTask", ReplyAction="http://tempuri.org/IServer/RemoveTherapistTaskResponse")]
        System.Threading.Tasks.Task<bool> RemoveTherapistTaskAsync(string adminID, long taskID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CommitResearch", ReplyAction="http://tempuri.org/IServer/CommitResearchResponse")]
        int CommitResearch(Evvanor.VR.WebServicesClient.Server.Research research, string adminID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/CommitResearch", ReplyAction="http://tempuri.org/IServer/CommitResearchResponse")]
        System.Threading.Tasks.Task<int> CommitResearchAsync(Evvanor.VR.WebServicesClient.Server.Research research, string adminID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/ArchiveResearch", ReplyAction="http://tempuri.org/IServer/ArchiveResearchResponse")]
        void ArchiveResearch(string adminID, long researchID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/ArchiveResearch", ReplyAction="http://tempuri.org/IServer/ArchiveResearchResponse")]
        System.Threading.Tasks.Task ArchiveResearchAsync(string adminID, long researchID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/ResearchAddPatient", ReplyAction="http://tempuri.org/IServer/ResearchAddPatientResponse")]
        void ResearchAddPatient(string adminID, string therapistId, long researchID, string groupId, string patientId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/ResearchAddPatient", ReplyAction="http://tempuri.org/IServer/ResearchAddPatientResponse")]
        System.Threading.Tasks.Task ResearchAddPatientAsync(string adminID, string therapistId, long researchID, string groupId, string patientId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/ResearchRemovePatient", ReplyAction="http://tempuri.org/IServer/ResearchRemovePatientResponse")]
        void ResearchRemovePatient(string adminID, long researchID, string patientId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/ResearchRemovePatient", ReplyAction="http://tempuri.org/IServer/ResearchRemovePatientResponse")]
        System.Threading.Tasks.Task ResearchRemovePatientAsync(string adminID, long researchID, string patientId, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RestoreResearch", ReplyAction="http://tempuri.org/IServer/RestoreResearchResponse")]
        void RestoreResearch(string adminID, long researchID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/RestoreResearch", ReplyAction="http://tempuri.org/IServer/RestoreResearchResponse")]
        System.Threading.Tasks.Task RestoreResearchAsync(string adminID, long researchID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetResearch", ReplyAction="http://tempuri.org/IServer/GetResearchResponse")]
        System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Research> GetResearch(string adminID, bool includeArchived, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetResearch", ReplyAction="http://tempuri.org/IServer/GetResearchResponse")]
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<Evvanor.VR.WebServicesClient.Server.Research>> GetResearchAsync(string adminID, bool includeArchived,  Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetSingleResearch", ReplyAction="http://tempuri.org/IServer/GetSingleResearchResponse")]
        Evvanor.VR.WebServicesClient.Server.Research GetSingleResearch(string adminID, long researchID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServer/GetSingleResearch", ReplyAction="http://tempuri.org/IServer/GetSingleResearchResponse")]
        System.Threading.Tasks.Task<Evvanor.VR.WebServicesClient.Server.Research> GetSingleResearchAsync(string adminID, long researchID, Evvanor.VR.WebServicesClient.Server.SessionInfo sessionInfo);
    }
}
