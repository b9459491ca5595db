/*
 * Declares the WCF contract through which remote clients call the server, with each member exposed
 * as one operation. Most operations carry either an int protocolVersion or a SessionInfo object,
 * and what those values mean is left to the implementing class. SendFeedBackViaMailDebug takes
 * neither of them. Results come back mainly as XElement trees or strings, and
 * LoginPatientByTracker also returns three values through out parameters. Clients and the service
 * must share these exact signatures, so any edit here changes what goes over the wire.
 */
using System;
using System.ServiceModel;
using System.Xml.Linq;
using Evvanor.VR.Entities;

namespace Evvanor.VR.ServerServiceLibrary
{
    /// <summary>
    /// ServiceContract exposes the interface to WCF. By default each operation's action name is
    /// built from the contract name and the method name, so renaming a method or this interface
    /// breaks clients built against the old names.
    /// </summary>
    [ServiceContract]
    public interface IPatientPanelServer
    {
        /// <summary>
        /// WCF rejects a contract that has two operations with the same name unless
        /// OperationContract's Name property tells them apart. New variants therefore need distinct
        /// method names, as with the Ex suffix, rather than plain overloads.
        /// </summary>
        [OperationContract]
        string GetPatientPanelServerName(int protocolVersion);

        [OperationContract]
        XElement CheckPatientPanelAppVersion(int appVersion, int protocolVersion);

        [OperationContract]
        XElement CheckPatientPanelAppVersionEx(int appVersion, string tag, int protocolVersion);

        [OperationContract]
        string GetSubscription(string adminLogin, string adminPassword, int protocolVersion);

        [OperationContract]
        string ActivateInstance(Guid globalId, string hdata, string machineName, string adminLogin, string adminPassword, int protocolVersion);

        [OperationContract]
        XElement LoginPatientHome(string login, string password, int protocolVersion);

        [OperationContract]
        XElement LoginPatientInstitutional(string login, string password, string adminId, int protocolVersion);

        [OperationContract]
        XElement LoginPatientBySmartcard(string patientId, string adminId, Guid smartCardToken, int protocolVersion);

        /// <summary>
        /// WCF carries the out parameters back in the reply message along with the returned string,
        /// so the client gets four values from this one call.
        /// </summary>
        [OperationContract]
        string LoginPatientByTracker(string login, string password, int protocolVersion, out string firstName, out string lastName, out string adminId);

        [OperationContract]
        XElement LoginPatientByFaceRecognitionFromOnlineInstance(string image, string adminID, int protocolVersion);

        [OperationContract]
        XElement LoginPatientByFaceRecognitionFromOfflineInstance(Guid personID, int protocolVersion);

        [OperationContract]
        XElement IdentifyPersonByFaceRecognition(string image, string adminID, int protocolVersion);

        /// <summary>
        /// This is the first operation here that takes a SessionInfo instead of protocolVersion.
        /// SessionInfo comes from Evvanor.VR.Entities and must be serializable by WCF's serializer,
        /// or every operation that uses it fails.
        /// </summary>
        [OperationContract]
        XElement UpdateFaceFromOnlineInstance(String image, String patientID, String adminID, SessionInfo sessionInfo);

        [OperationContract]
        XElement UpdateFaceFromOfflineInstance(string image, Guid personID, string adminID, int protocolVersion);

        [OperationContract]
        XElement UpdateLocalPersonFaceRecognitionData(string patientID, string adminID, Guid personID, SessionInfo sessionInfo);

        [OperationContract]
        XElement CreateFaceRecognitionPersonFromOfflineInstance(String image, String patientID, String adminID, int protocolVersion);

        [OperationContract]
        XElement GetPatientFaceRecognitionID(string patientID, string adminID, SessionInfo sessionInfo);

        [OperationContract]
        XElement UpdatePatientSettingsFromPatientPanel(string patientId, string xNewSettings, string elementName, SessionInfo sessionInfo);

        [OperationContract]
        XElement GetPatientSettingsFromPatientPanel(string patientId, string elementName, SessionInfo sessionInfo);

        [OperationContract]
        string CreatePatientFromPatientPanel(string serializedPatient, string patientLoginRequested, string adminId, string emailForGDPRInformation, string languageForGDPRInformation, int protocolVersion);

        [OperationContract]
        XElement ForcedLogin(string patientId, string adminId, Guid forcedLoginToken, int protocolVersion);

        [OperationContract]
        XElement GetInstanceInfo(string hid, Guid globalId, string adminId, int protocolVersion);

        [OperationContract]
        XElement SetInstanceTrainingRoomEndPoint(string adminId, Guid instanceId, string endPoint, int protocolVersion);

        [OperationContract]
        XElement UpdatePatientFromHomeInstance(string serializedPatient, SessionInfo sessionInfo);

        [OperationContract]
        XElement UpdatePatientFromInstitutionalInstance(string serializedPatient, string adminId, SessionInfo sessionInfo);

        [OperationContract]
        XElement SendPatientsGDPRDocumentViaMail(string email, string language, SessionInfo sessionInfo);

        [OperationContract]
        XElement MarkGDPRInformationAsDeliveredFromPatientPanel(string patientId, SessionInfo sessionInfo);

        [OperationContract]
        XElement GetPatientSockInfo(SessionInfo sessionInfo);
        
        [OperationContract]
        XElement GetPatientResultsForPatientPanel(string patientID, SessionInfo sessionInfo);

        /// <summary>
        /// XElement parameters and return values are written into the message as raw XML. The
        /// contract does not check their structure, so both sides must agree on element names
        /// themselves.
        /// </summary>
        [OperationContract]
        XElement CommitWorkoutResults(XElement xResults, int protocolVersion);

        /// <summary>
        /// The workout and result payloads arrive as plain strings rather than XElement. Whatever
        /// format they hold is parsed by the implementation, not by WCF.
        /// </summary>
        [OperationContract]
        string CommitWorkoutResultsByTracker(string patientID, string xWorkout, string xResults, int protocolVersion);

        [OperationContract]
        XElement CommitWorkoutClone(XElement xWorkout, string patientID, SessionInfo sessionInfo);

        /// <summary>
        /// The contract does not require dtFrom to come before dtTo, so a reversed range reaches
        /// the implementation unchecked.
        /// </summary>
        [OperationContract]
        XElement GetXWorkoutsFromTo(string patientID, DateTime dtFrom, DateTime dtTo, SessionInfo sessionInfo);

        [OperationContract]
        XElement GetWorkoutFromPatientPanel(string patientID, long workoutID, SessionInfo sessionInfo);

        [OperationContract]
        XElement GetWorkoutTemplatesForPatientPanel(string adminId, Guid patientPanelInstanceId, int protocolVersion);

        [OperationContract]
        XElement GetPatientResultsXml(string patientID, SessionInfo sessionInfo);

        [OperationContract]
        XElement GetInstitutionsNames(XElement institutions, SessionInfo sessionInfo);

        [OperationContract]
        XElement CommitMessageFromPatient(string xMessage, string patientID, string adminID, long messageID, SessionInfo sessionInfo);

        /// <summary>
        /// Int32 is the same type as int. No range is placed on messagesCount, so zero or negative
        /// counts reach the implementation as sent.
        /// </summary>
        [OperationContract]
        XElement GetMessagesFromPatient(string patientID, Int32 messagesCount, SessionInfo sessionInfo);

        [OperationContract]
        XElement GetMessagesInfo(string patientID, SessionInfo sessionInfo);

        [OperationContract]
        string GetModulesDatabaseEx(int protocolVersion);

        [OperationContract]
        XElement VerifyAdmin(string adminLogin, string adminPassword, int protocolVersion);

        [OperationContract]
        XElement ChangePatientPassword(string oldPassword, string newPassword, SessionInfo sessionInfo);

        [OperationContract]
        XElement SendFeedBackViaMail(string log, string errorsList, string userComment, string aditionalInfo, int protocolVersion);

        [OperationContract]
        XElement SendFeedBackViaMailDebug(string log, string errorsList, string userComment, string mail);

        [OperationContract]
        XElement SendEmailFromPatientPanel(string email, string subject, string content, SessionInfo sessionInfo);

        [OperationContract]
        XElement DeliverAgreementFromPatientPanel(string patientId, XElement agreementAcceptanceInfos, SessionInfo sessionInfo);

        [OperationContract]
        XElement CreatePatientWithAgreementsFromPatientPanel(string serializedPatient, string patientLoginRequested, string adminId, XElement agreementAcceptanceInfos, int protocolVersion);

        [OperationContract]
        XElement GetPronunciationAssessment(string wavData, string referenceText, SessionInfo sessionInfo);

        [OperationContract]
        XElement GetSimpleTrialInfo(string computerHardwareId, int protocolVersion);

        [OperationContract]
        XElement CommitSimpleTrialWorkout(string computerHardwareId, string workoutTemplateName, int protocolVersion);

        /// <summary>
        /// timePlanned is a long, while completeness and avgAccuracy are ints. The contract imposes
        /// no bounds on any of them, so range checks belong to the implementation.
        /// </summary>
        [OperationContract]
        XElement CommitSimpleTrialWorkoutResults(string computerHardwareId, long timePlanned, int completeness, int avgAccuracy, int protocolVersion);
    }
}
