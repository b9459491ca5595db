/*
 * Declares the client-side WCF contract for calling a remote patient panel service. Every
 * operation is a request-reply call, and its Action and ReplyAction strings must match what the
 * server exposes, or the server rejects the message. Each operation is declared twice, as a
 * blocking method and as a Task-returning method with the same Action, and WCF treats the pair as
 * one operation, so either form sends the same message. A proxy or channel built on this interface
 * makes the calls, and nothing here holds state. The operations cover version checks, activation,
 * several patient login routes, face data, patient records and settings, workouts, messages,
 * agreements, mail and trial use.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.WebServicesClient.PatientPanelServer
{
    /// <summary>
    /// Client endpoint configuration must name this contract by the ConfigurationName set here, not
    /// by the interface's namespace-qualified name. No Namespace is set on the contract, so WCF's
    /// default namespace is used, and it is the prefix of every Action below. Each operation takes
    /// either an int protocolVersion or a SessionInfo as its last parameter, never both. The two
    /// exceptions are SendFeedBackViaMailDebug, which takes neither, and LoginPatientByTracker,
    /// which takes a single request object. Parameter names become element names in the request
    /// body, so renaming a parameter changes the message the server receives even though callers
    /// still compile.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="PatientPanelServer.IPatientPanelServer")]
    public interface IPatientPanelServer
    {
        
        /// <summary>
        /// This operation needs only a protocolVersion and no credentials or SessionInfo, so a
        /// client can call it before any login. The server name comes back as a plain string, not
        /// XML.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetPatientPanelServerName", ReplyAction="http://tempuri.org/IPatientPanelServer/GetPatientPanelServerNameResponse")]
        string GetPatientPanelServerName(int protocolVersion);
        
        /// <summary>
        /// WCF pairs a method named X with one named XAsync and expects both to carry the same
        /// Action and ReplyAction. When editing either attribute, change both together so they stay
        /// one operation. The Task variants take no CancellationToken, so a pending call ends only
        /// on completion, on a channel timeout, or when the channel is aborted.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetPatientPanelServerName", ReplyAction="http://tempuri.org/IPatientPanelServer/GetPatientPanelServerNameResponse")]
        System.Threading.Tasks.Task<string> GetPatientPanelServerNameAsync(int protocolVersion);
        
        /// <summary>
        /// appVersion and protocolVersion are both plain ints. Swapping them at a call site still
        /// compiles but sends each value under the other's element name. The reply is an XElement
        /// that the caller has to read.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CheckPatientPanelAppVersion", ReplyAction="http://tempuri.org/IPatientPanelServer/CheckPatientPanelAppVersionResponse")]
        System.Xml.Linq.XElement CheckPatientPanelAppVersion(int appVersion, int protocolVersion);
        
        /// <summary>
        /// This is the Task form of CheckPatientPanelAppVersion. It shares the same Action, so
        /// awaiting it sends the same two ints as the blocking call.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CheckPatientPanelAppVersion", ReplyAction="http://tempuri.org/IPatientPanelServer/CheckPatientPanelAppVersionResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> CheckPatientPanelAppVersionAsync(int appVersion, int protocolVersion);
        
        /// <summary>
        /// This operation has its own Action, separate from CheckPatientPanelAppVersion, so the
        /// server treats it as a different operation. It adds a string tag between the two ints,
        /// and because parameters are sent by name, that position only matters to C# callers.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CheckPatientPanelAppVersionEx", ReplyAction="http://tempuri.org/IPatientPanelServer/CheckPatientPanelAppVersionExResponse")]
        System.Xml.Linq.XElement CheckPatientPanelAppVersionEx(int appVersion, string tag, int protocolVersion);
        
        /// <summary>
        /// The Task form of CheckPatientPanelAppVersionEx. Its Action and ReplyAction strings match
        /// the blocking method exactly.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CheckPatientPanelAppVersionEx", ReplyAction="http://tempuri.org/IPatientPanelServer/CheckPatientPanelAppVersionExResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> CheckPatientPanelAppVersionExAsync(int appVersion, string tag, int protocolVersion);
        
        /// <summary>
        /// The admin login and password travel as ordinary string parameters in the message body.
        /// Any protection in transit comes from the binding's security settings, not from this
        /// contract. The result is a plain string, not XML.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetSubscription", ReplyAction="http://tempuri.org/IPatientPanelServer/GetSubscriptionResponse")]
        string GetSubscription(string adminLogin, string adminPassword, int protocolVersion);
        
        /// <summary>
        /// The Task form of GetSubscription, with the same three parameters in the same order.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetSubscription", ReplyAction="http://tempuri.org/IPatientPanelServer/GetSubscriptionResponse")]
        System.Threading.Tasks.Task<string> GetSubscriptionAsync(string adminLogin, string adminPassword, int protocolVersion);
        
        /// <summary>
        /// This operation takes six parameters. globalId is a Guid, a value type, so it cannot be
        /// left out or sent as null; some value is always serialized. The string parameters hdata
        /// and machineName can be null. The result comes back as a string rather than an XElement.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/ActivateInstance", ReplyAction="http://tempuri.org/IPatientPanelServer/ActivateInstanceResponse")]
        string ActivateInstance(System.Guid globalId, string hdata, string machineName, string adminLogin, string adminPassword, int protocolVersion);
        
        /// <summary>
        /// The Task form of ActivateInstance. Its parameter names must match the blocking method's,
        /// because WCF builds one message description for the pair.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/ActivateInstance", ReplyAction="http://tempuri.org/IPatientPanelServer/ActivateInstanceResponse")]
        System.Threading.Tasks.Task<string> ActivateInstanceAsync(System.Guid globalId, string hdata, string machineName, string adminLogin, string adminPassword, int protocolVersion);
        
        /// <summary>
        /// This login route sends only a login, a password and protocolVersion. By contrast,
        /// LoginPatientInstitutional adds an adminId and LoginPatientBySmartcard replaces the
        /// password with a Guid token.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/LoginPatientHome", ReplyAction="http://tempuri.org/IPatientPanelServer/LoginPatientHomeResponse")]
        System.Xml.Linq.XElement LoginPatientHome(string login, string password, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/LoginPatientHome", ReplyAction="http://tempuri.org/IPatientPanelServer/LoginPatientHomeResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> LoginPatientHomeAsync(string login, string password, int protocolVersion);
        
        /// <summary>
        /// This route is the home login with an extra adminId string placed before protocolVersion.
        /// The two logins have distinct Actions, so the server handles them as separate operations.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/LoginPatientInstitutional", ReplyAction="http://tempuri.org/IPatientPanelServer/LoginPatientInstitutionalResponse")]
        System.Xml.Linq.XElement LoginPatientInstitutional(string login, string password, string adminId, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/LoginPatientInstitutional", ReplyAction="http://tempuri.org/IPatientPanelServer/LoginPatientInstitutionalResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> LoginPatientInstitutionalAsync(string login, string password, string adminId, int protocolVersion);
        
        /// <summary>
        /// This login uses a Guid smartCardToken in place of a password. Its parameter list has the
        /// same types and order as ForcedLogin, so calling the wrong one compiles cleanly but
        /// reaches a different server operation.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/LoginPatientBySmartcard", ReplyAction="http://tempuri.org/IPatientPanelServer/LoginPatientBySmartcardResponse")]
        System.Xml.Linq.XElement LoginPatientBySmartcard(string patientId, string adminId, System.Guid smartCardToken, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/LoginPatientBySmartcard", ReplyAction="http://tempuri.org/IPatientPanelServer/LoginPatientBySmartcardResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> LoginPatientBySmartcardAsync(string patientId, string adminId, System.Guid smartCardToken, int protocolVersion);
        
        /// <summary>
        /// This is the only operation here that takes one request object and returns one response
        /// object rather than separate parameters. Its message shape is therefore defined by those
        /// two types, and changing what it sends means changing them, not this signature.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/LoginPatientByTracker", ReplyAction="http://tempuri.org/IPatientPanelServer/LoginPatientByTrackerResponse")]
        LoginPatientByTrackerResponse LoginPatientByTracker(LoginPatientByTrackerRequest request);
        
        /// <summary>
        /// The Task form of LoginPatientByTracker. It uses the same request and response types as
        /// the blocking method.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/LoginPatientByTracker", ReplyAction="http://tempuri.org/IPatientPanelServer/LoginPatientByTrackerResponse")]
        System.Threading.Tasks.Task<LoginPatientByTrackerResponse> LoginPatientByTrackerAsync(LoginPatientByTrackerRequest request);
        
        /// <summary>
        /// The Action and ReplyAction literals are split across lines and joined with +. C# folds
        /// the pieces into one constant, so the value on the wire is a single unbroken string. When
        /// editing, keep the pieces in order and the characters together, or the joined value no
        /// longer matches the server's.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/LoginPatientByFaceRecognitionFromOnlineInstanc" +
            "e", ReplyAction="http://tempuri.org/IPatientPanelServer/LoginPatientByFaceRecognitionFromOnlineInstanc" +
            "eResponse")]
        System.Xml.Linq.XElement LoginPatientByFaceRecognitionFromOnlineInstance(string image, string adminID, int protocolVersion);
        
        /// <summary>
        /// The split literals here must join to exactly the same strings as on the blocking method
        /// above; a difference in either piece would break the pairing.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/LoginPatientByFaceRecognitionFromOnlineInstanc" +
            "e", ReplyAction="http://tempuri.org/IPatientPanelServer/LoginPatientByFaceRecognitionFromOnlineInstanc" +
            "eResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> LoginPatientByFaceRecognitionFromOnlineInstanceAsync(string image, string adminID, int protocolVersion);
        
        /// <summary>
        /// The offline face login sends only a Guid personID and protocolVersion, with no image or
        /// admin id. The online variant instead sends an image string and an adminID. As above, the
        /// Action literals are split, and their joined value must stay exact.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/LoginPatientByFaceRecognitionFromOfflineInsta" +
            "nce", ReplyAction="http://tempuri.org/IPatientPanelServer/LoginPatientByFaceRecognitionFromOfflineInsta" +
            "nceResponse")]
        System.Xml.Linq.XElement LoginPatientByFaceRecognitionFromOfflineInstance(System.Guid personID, int protocolVersion);
        
        /// <summary>
        /// The Task form of the offline face login. Its split Action pieces must match those on the
        /// blocking method.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/LoginPatientByFaceRecognitionFromOfflineInsta" +
            "nce", ReplyAction="http://tempuri.org/IPatientPanelServer/LoginPatientByFaceRecognitionFromOfflineInsta" +
            "nceResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> LoginPatientByFaceRecognitionFromOfflineInstanceAsync(System.Guid personID, int protocolVersion);
        
        /// <summary>
        /// This operation has the same three parameters as
        /// LoginPatientByFaceRecognitionFromOnlineInstance but its own Action, so an identical
        /// payload reaches a different server operation.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/IdentifyPersonByFaceRecognition", ReplyAction="http://tempuri.org/IPatientPanelServer/IdentifyPersonByFaceRecognitionResponse")]
        System.Xml.Linq.XElement IdentifyPersonByFaceRecognition(string image, string adminID, int protocolVersion);
        
        /// <summary>
        /// The Task form of IdentifyPersonByFaceRecognition. The image string rides in the message
        /// body, so its length counts toward whatever message size limits the binding sets.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/IdentifyPersonByFaceRecognition", ReplyAction="http://tempuri.org/IPatientPanelServer/IdentifyPersonByFaceRecognitionResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> IdentifyPersonByFaceRecognitionAsync(string image, string adminID, int protocolVersion);
        
        /// <summary>
        /// The online face update takes a SessionInfo instead of a protocolVersion, and it
        /// identifies the patient by a string patientID. The offline update below instead takes a
        /// Guid personID and protocolVersion.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/UpdateFaceFromOnlineInstance", ReplyAction="http://tempuri.org/IPatientPanelServer/UpdateFaceFromOnlineInstanceResponse")]
        System.Xml.Linq.XElement UpdateFaceFromOnlineInstance(string image, string patientID, string adminID, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/UpdateFaceFromOnlineInstance", ReplyAction="http://tempuri.org/IPatientPanelServer/UpdateFaceFromOnlineInstanceResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> UpdateFaceFromOnlineInstanceAsync(string image, string patientID, string adminID, SessionInfo sessionInfo);
        
        /// <summary>
        /// This operation sends the image with a Guid personID and an adminID, and it carries
        /// protocolVersion rather than a SessionInfo, so it can be called without one.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/UpdateFaceFromOfflineInstance", ReplyAction="http://tempuri.org/IPatientPanelServer/UpdateFaceFromOfflineInstanceResponse")]
        System.Xml.Linq.XElement UpdateFaceFromOfflineInstance(string image, System.Guid personID, string adminID, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/UpdateFaceFromOfflineInstance", ReplyAction="http://tempuri.org/IPatientPanelServer/UpdateFaceFromOfflineInstanceResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> UpdateFaceFromOfflineInstanceAsync(string image, System.Guid personID, string adminID, int protocolVersion);
        
        /// <summary>
        /// No image is sent here. The call links the string patientID and adminID with a Guid
        /// personID under a SessionInfo.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/UpdateLocalPersonFaceRecognitionData", ReplyAction="http://tempuri.org/IPatientPanelServer/UpdateLocalPersonFaceRecognitionDataResponse")]
        System.Xml.Linq.XElement UpdateLocalPersonFaceRecognitionData(string patientID, string adminID, System.Guid personID, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/UpdateLocalPersonFaceRecognitionData", ReplyAction="http://tempuri.org/IPatientPanelServer/UpdateLocalPersonFaceRecognitionDataResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> UpdateLocalPersonFaceRecognitionDataAsync(string patientID, string adminID, System.Guid personID, SessionInfo sessionInfo);
        
        /// <summary>
        /// This operation sends an image together with the patient and admin ids and
        /// protocolVersion. The reply is an XElement; nothing in the signature returns the new
        /// person's id directly.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CreateFaceRecognitionPersonFromOfflineInstance", ReplyAction="http://tempuri.org/IPatientPanelServer/CreateFaceRecognitionPersonFromOfflineInstanceResponse")]
        System.Xml.Linq.XElement CreateFaceRecognitionPersonFromOfflineInstance(string image, string patientID, string adminID, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CreateFaceRecognitionPersonFromOfflineInstance", ReplyAction="http://tempuri.org/IPatientPanelServer/CreateFaceRecognitionPersonFromOfflineInstanceResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> CreateFaceRecognitionPersonFromOfflineInstanceAsync(string image, string patientID, string adminID, int protocolVersion);
        
        /// <summary>
        /// This lookup takes the patient and admin ids plus a SessionInfo, and the id comes back
        /// inside an XElement rather than as a Guid.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetPatientFaceRecognitionID", ReplyAction="http://tempuri.org/IPatientPanelServer/GetPatientFaceRecognitionIDResponse")]
        System.Xml.Linq.XElement GetPatientFaceRecognitionID(string patientID, string adminID, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetPatientFaceRecognitionID", ReplyAction="http://tempuri.org/IPatientPanelServer/GetPatientFaceRecognitionIDResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetPatientFaceRecognitionIDAsync(string patientID, string adminID, SessionInfo sessionInfo);
        
        /// <summary>
        /// xNewSettings is a string, not an XElement, so any XML it holds is sent as escaped text
        /// and the server has to parse it. elementName here and in
        /// GetPatientSettingsFromPatientPanel should name the same part of the settings for a write
        /// and a later read to meet.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/UpdatePatientSettingsFromPatientPanel", ReplyAction="http://tempuri.org/IPatientPanelServer/UpdatePatientSettingsFromPatientPanelResponse")]
        System.Xml.Linq.XElement UpdatePatientSettingsFromPatientPanel(string patientId, string xNewSettings, string elementName, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/UpdatePatientSettingsFromPatientPanel", ReplyAction="http://tempuri.org/IPatientPanelServer/UpdatePatientSettingsFromPatientPanelResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> UpdatePatientSettingsFromPatientPanelAsync(string patientId, string xNewSettings, string elementName, SessionInfo sessionInfo);
        
        /// <summary>
        /// This read is the counterpart of UpdatePatientSettingsFromPatientPanel. It takes the same
        /// patientId and elementName but no new settings, and it returns the settings inside an
        /// XElement.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetPatientSettingsFromPatientPanel", ReplyAction="http://tempuri.org/IPatientPanelServer/GetPatientSettingsFromPatientPanelResponse")]
        System.Xml.Linq.XElement GetPatientSettingsFromPatientPanel(string patientId, string elementName, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetPatientSettingsFromPatientPanel", ReplyAction="http://tempuri.org/IPatientPanelServer/GetPatientSettingsFromPatientPanelResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetPatientSettingsFromPatientPanelAsync(string patientId, string elementName, SessionInfo sessionInfo);
        
        /// <summary>
        /// This creation route takes a serialized patient string, a requested login, an adminId, an
        /// email and a language, and it returns a plain string.
        /// CreatePatientWithAgreementsFromPatientPanel instead sends agreement data as an XElement
        /// and returns an XElement.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CreatePatientFromPatientPanel", ReplyAction="http://tempuri.org/IPatientPanelServer/CreatePatientFromPatientPanelResponse")]
        string CreatePatientFromPatientPanel(string serializedPatient, string patientLoginRequested, string adminId, string emailForGDPRInformation, string languageForGDPRInformation, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CreatePatientFromPatientPanel", ReplyAction="http://tempuri.org/IPatientPanelServer/CreatePatientFromPatientPanelResponse")]
        System.Threading.Tasks.Task<string> CreatePatientFromPatientPanelAsync(string serializedPatient, string patientLoginRequested, string adminId, string emailForGDPRInformation, string languageForGDPRInformation, int protocolVersion);
        
        /// <summary>
        /// ForcedLogin has the same parameter types and order as LoginPatientBySmartcard (two
        /// strings, a Guid and an int), so the compiler cannot catch a call made to the wrong one.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/ForcedLogin", ReplyAction="http://tempuri.org/IPatientPanelServer/ForcedLoginResponse")]
        System.Xml.Linq.XElement ForcedLogin(string patientId, string adminId, System.Guid forcedLoginToken, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/ForcedLogin", ReplyAction="http://tempuri.org/IPatientPanelServer/ForcedLoginResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> ForcedLoginAsync(string patientId, string adminId, System.Guid forcedLoginToken, int protocolVersion);
        
        /// <summary>
        /// Here hid and globalId together with adminId select the instance. Note that adminId comes
        /// third in this call, while in SetInstanceTrainingRoomEndPoint it comes first.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetInstanceInfo", ReplyAction="http://tempuri.org/IPatientPanelServer/GetInstanceInfoResponse")]
        System.Xml.Linq.XElement GetInstanceInfo(string hid, System.Guid globalId, string adminId, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetInstanceInfo", ReplyAction="http://tempuri.org/IPatientPanelServer/GetInstanceInfoResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetInstanceInfoAsync(string hid, System.Guid globalId, string adminId, int protocolVersion);
        
        /// <summary>
        /// adminId leads this parameter list, followed by the Guid instanceId and the endPoint
        /// string. Since parameters are matched by name on the wire, this order matters only to C#
        /// callers passing arguments by position.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/SetInstanceTrainingRoomEndPoint", ReplyAction="http://tempuri.org/IPatientPanelServer/SetInstanceTrainingRoomEndPointResponse")]
        System.Xml.Linq.XElement SetInstanceTrainingRoomEndPoint(string adminId, System.Guid instanceId, string endPoint, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/SetInstanceTrainingRoomEndPoint", ReplyAction="http://tempuri.org/IPatientPanelServer/SetInstanceTrainingRoomEndPointResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> SetInstanceTrainingRoomEndPointAsync(string adminId, System.Guid instanceId, string endPoint, int protocolVersion);
        
        /// <summary>
        /// The home-instance update sends a serialized patient string and a SessionInfo, with no
        /// adminId. The institutional variant below adds an adminId between the two.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/UpdatePatientFromHomeInstance", ReplyAction="http://tempuri.org/IPatientPanelServer/UpdatePatientFromHomeInstanceResponse")]
        System.Xml.Linq.XElement UpdatePatientFromHomeInstance(string serializedPatient, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/UpdatePatientFromHomeInstance", ReplyAction="http://tempuri.org/IPatientPanelServer/UpdatePatientFromHomeInstanceResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> UpdatePatientFromHomeInstanceAsync(string serializedPatient, SessionInfo sessionInfo);
        
        /// <summary>
        /// This is the institutional counterpart of UpdatePatientFromHomeInstance. It has its own
        /// Action, so the server handles it separately even for the same serialized patient.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/UpdatePatientFromInstitutionalInstance", ReplyAction="http://tempuri.org/IPatientPanelServer/UpdatePatientFromInstitutionalInstanceResponse")]
        System.Xml.Linq.XElement UpdatePatientFromInstitutionalInstance(string serializedPatient, string adminId, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/UpdatePatientFromInstitutionalInstance", ReplyAction="http://tempuri.org/IPatientPanelServer/UpdatePatientFromInstitutionalInstanceResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> UpdatePatientFromInstitutionalInstanceAsync(string serializedPatient, string adminId, SessionInfo sessionInfo);
        
        /// <summary>
        /// The email and language are passed as plain strings alongside a SessionInfo. The outcome
        /// comes back as an XElement, not as an exception.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/SendPatientsGDPRDocumentViaMail", ReplyAction="http://tempuri.org/IPatientPanelServer/SendPatientsGDPRDocumentViaMailResponse")]
        System.Xml.Linq.XElement SendPatientsGDPRDocumentViaMail(string email, string language, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/SendPatientsGDPRDocumentViaMail", ReplyAction="http://tempuri.org/IPatientPanelServer/SendPatientsGDPRDocumentViaMailResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> SendPatientsGDPRDocumentViaMailAsync(string email, string language, SessionInfo sessionInfo);
        
        /// <summary>
        /// This takes only a patientId and a SessionInfo, with no document content. It pairs with
        /// SendPatientsGDPRDocumentViaMail, which sends the document.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/MarkGDPRInformationAsDeliveredFromPatientPanel", ReplyAction="http://tempuri.org/IPatientPanelServer/MarkGDPRInformationAsDeliveredFromPatientPanelResponse")]
        System.Xml.Linq.XElement MarkGDPRInformationAsDeliveredFromPatientPanel(string patientId, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/MarkGDPRInformationAsDeliveredFromPatientPanel", ReplyAction="http://tempuri.org/IPatientPanelServer/MarkGDPRInformationAsDeliveredFromPatientPanelResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> MarkGDPRInformationAsDeliveredFromPatientPanelAsync(string patientId, SessionInfo sessionInfo);
        
        /// <summary>
        /// This operation takes nothing but a SessionInfo, so the data it returns is chosen from
        /// the session alone, with no id in the parameters.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetPatientSockInfo", ReplyAction="http://tempuri.org/IPatientPanelServer/GetPatientSockInfoResponse")]
        System.Xml.Linq.XElement GetPatientSockInfo(SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetPatientSockInfo", ReplyAction="http://tempuri.org/IPatientPanelServer/GetPatientSockInfoResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetPatientSockInfoAsync(SessionInfo sessionInfo);
        
        /// <summary>
        /// This operation has the same parameter list as GetPatientResultsXml but a different
        /// Action. Swapping one for the other compiles cleanly and reaches a different server
        /// operation.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetPatientResultsForPatientPanel", ReplyAction="http://tempuri.org/IPatientPanelServer/GetPatientResultsForPatientPanelResponse")]
        System.Xml.Linq.XElement GetPatientResultsForPatientPanel(string patientID, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetPatientResultsForPatientPanel", ReplyAction="http://tempuri.org/IPatientPanelServer/GetPatientResultsForPatientPanelResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetPatientResultsForPatientPanelAsync(string patientID, SessionInfo sessionInfo);
        
        /// <summary>
        /// xResults is passed as an XElement, so it is embedded in the body as XML rather than as
        /// escaped text. The tracker variant below instead passes its workout and results as
        /// strings and returns a string.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CommitWorkoutResults", ReplyAction="http://tempuri.org/IPatientPanelServer/CommitWorkoutResultsResponse")]
        System.Xml.Linq.XElement CommitWorkoutResults(System.Xml.Linq.XElement xResults, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CommitWorkoutResults", ReplyAction="http://tempuri.org/IPatientPanelServer/CommitWorkoutResultsResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> CommitWorkoutResultsAsync(System.Xml.Linq.XElement xResults, int protocolVersion);
        
        /// <summary>
        /// Both xWorkout and xResults are plain strings here, and the reply is a string too, unlike
        /// CommitWorkoutResults, which sends and returns XElement values.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CommitWorkoutResultsByTracker", ReplyAction="http://tempuri.org/IPatientPanelServer/CommitWorkoutResultsByTrackerResponse")]
        string CommitWorkoutResultsByTracker(string patientID, string xWorkout, string xResults, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CommitWorkoutResultsByTracker", ReplyAction="http://tempuri.org/IPatientPanelServer/CommitWorkoutResultsByTrackerResponse")]
        System.Threading.Tasks.Task<string> CommitWorkoutResultsByTrackerAsync(string patientID, string xWorkout, string xResults, int protocolVersion);
        
        /// <summary>
        /// The workout goes as an XElement together with a patientID and a SessionInfo. The reply
        /// is an XElement that the caller reads for the outcome.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CommitWorkoutClone", ReplyAction="http://tempuri.org/IPatientPanelServer/CommitWorkoutCloneResponse")]
        System.Xml.Linq.XElement CommitWorkoutClone(System.Xml.Linq.XElement xWorkout, string patientID, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CommitWorkoutClone", ReplyAction="http://tempuri.org/IPatientPanelServer/CommitWorkoutCloneResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> CommitWorkoutCloneAsync(System.Xml.Linq.XElement xWorkout, string patientID, SessionInfo sessionInfo);
        
        /// <summary>
        /// dtFrom and dtTo are serialized as XML date-times, and each value's DateTimeKind decides
        /// whether a UTC marker, a local offset or no zone is written. Mixing kinds between the two
        /// bounds can therefore shift the range the server sees.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetXWorkoutsFromTo", ReplyAction="http://tempuri.org/IPatientPanelServer/GetXWorkoutsFromToResponse")]
        System.Xml.Linq.XElement GetXWorkoutsFromTo(string patientID, System.DateTime dtFrom, System.DateTime dtTo, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetXWorkoutsFromTo", ReplyAction="http://tempuri.org/IPatientPanelServer/GetXWorkoutsFromToResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetXWorkoutsFromToAsync(string patientID, System.DateTime dtFrom, System.DateTime dtTo, SessionInfo sessionInfo);
        
        /// <summary>
        /// workoutID is a long, not an int, so ids above the int range are sent whole. Narrowing it
        /// at a call site would truncate them.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetWorkoutFromPatientPanel", ReplyAction="http://tempuri.org/IPatientPanelServer/GetWorkoutFromPatientPanelResponse")]
        System.Xml.Linq.XElement GetWorkoutFromPatientPanel(string patientID, long workoutID, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetWorkoutFromPatientPanel", ReplyAction="http://tempuri.org/IPatientPanelServer/GetWorkoutFromPatientPanelResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetWorkoutFromPatientPanelAsync(string patientID, long workoutID, SessionInfo sessionInfo);
        
        /// <summary>
        /// Templates are requested by adminId and a Guid patientPanelInstanceId with
        /// protocolVersion, not under a SessionInfo, so this call does not depend on a patient
        /// session.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetWorkoutTemplatesForPatientPanel", ReplyAction="http://tempuri.org/IPatientPanelServer/GetWorkoutTemplatesForPatientPanelResponse")]
        System.Xml.Linq.XElement GetWorkoutTemplatesForPatientPanel(string adminId, System.Guid patientPanelInstanceId, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetWorkoutTemplatesForPatientPanel", ReplyAction="http://tempuri.org/IPatientPanelServer/GetWorkoutTemplatesForPatientPanelResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetWorkoutTemplatesForPatientPanelAsync(string adminId, System.Guid patientPanelInstanceId, int protocolVersion);
        
        /// <summary>
        /// Same parameters as GetPatientResultsForPatientPanel, but under its own Action, so the
        /// server can answer in a different shape.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetPatientResultsXml", ReplyAction="http://tempuri.org/IPatientPanelServer/GetPatientResultsXmlResponse")]
        System.Xml.Linq.XElement GetPatientResultsXml(string patientID, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetPatientResultsXml", ReplyAction="http://tempuri.org/IPatientPanelServer/GetPatientResultsXmlResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetPatientResultsXmlAsync(string patientID, SessionInfo sessionInfo);
        
        /// <summary>
        /// The institutions are sent as an XElement, and the names come back as an XElement, under
        /// a SessionInfo.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetInstitutionsNames", ReplyAction="http://tempuri.org/IPatientPanelServer/GetInstitutionsNamesResponse")]
        System.Xml.Linq.XElement GetInstitutionsNames(System.Xml.Linq.XElement institutions, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetInstitutionsNames", ReplyAction="http://tempuri.org/IPatientPanelServer/GetInstitutionsNamesResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetInstitutionsNamesAsync(System.Xml.Linq.XElement institutions, SessionInfo sessionInfo);
        
        /// <summary>
        /// xMessage is a string of XML text, not an XElement, so it is sent escaped. messageID is a
        /// long, sent alongside the patient and admin ids.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CommitMessageFromPatient", ReplyAction="http://tempuri.org/IPatientPanelServer/CommitMessageFromPatientResponse")]
        System.Xml.Linq.XElement CommitMessageFromPatient(string xMessage, string patientID, string adminID, long messageID, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CommitMessageFromPatient", ReplyAction="http://tempuri.org/IPatientPanelServer/CommitMessageFromPatientResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> CommitMessageFromPatientAsync(string xMessage, string patientID, string adminID, long messageID, SessionInfo sessionInfo);
        
        /// <summary>
        /// messagesCount is an int sent as is; this contract applies no range check, so any value
        /// the caller passes reaches the server.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetMessagesFromPatient", ReplyAction="http://tempuri.org/IPatientPanelServer/GetMessagesFromPatientResponse")]
        System.Xml.Linq.XElement GetMessagesFromPatient(string patientID, int messagesCount, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetMessagesFromPatient", ReplyAction="http://tempuri.org/IPatientPanelServer/GetMessagesFromPatientResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetMessagesFromPatientAsync(string patientID, int messagesCount, SessionInfo sessionInfo);
        
        /// <summary>
        /// This summary call needs only a patientID and a SessionInfo, unlike
        /// GetMessagesFromPatient, which also takes a count.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetMessagesInfo", ReplyAction="http://tempuri.org/IPatientPanelServer/GetMessagesInfoResponse")]
        System.Xml.Linq.XElement GetMessagesInfo(string patientID, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetMessagesInfo", ReplyAction="http://tempuri.org/IPatientPanelServer/GetMessagesInfoResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetMessagesInfoAsync(string patientID, SessionInfo sessionInfo);
        
        /// <summary>
        /// This operation needs only protocolVersion, with no credentials or session, and it
        /// returns a string rather than an XElement.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetModulesDatabaseEx", ReplyAction="http://tempuri.org/IPatientPanelServer/GetModulesDatabaseExResponse")]
        string GetModulesDatabaseEx(int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetModulesDatabaseEx", ReplyAction="http://tempuri.org/IPatientPanelServer/GetModulesDatabaseExResponse")]
        System.Threading.Tasks.Task<string> GetModulesDatabaseExAsync(int protocolVersion);
        
        /// <summary>
        /// VerifyAdmin takes the same three parameters as GetSubscription but returns an XElement
        /// instead of a string. The two have distinct Actions.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/VerifyAdmin", ReplyAction="http://tempuri.org/IPatientPanelServer/VerifyAdminResponse")]
        System.Xml.Linq.XElement VerifyAdmin(string adminLogin, string adminPassword, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/VerifyAdmin", ReplyAction="http://tempuri.org/IPatientPanelServer/VerifyAdminResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> VerifyAdminAsync(string adminLogin, string adminPassword, int protocolVersion);
        
        /// <summary>
        /// No patient id is passed. Only the old and new passwords travel, together with a
        /// SessionInfo, and the outcome comes back as an XElement.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/ChangePatientPassword", ReplyAction="http://tempuri.org/IPatientPanelServer/ChangePatientPasswordResponse")]
        System.Xml.Linq.XElement ChangePatientPassword(string oldPassword, string newPassword, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/ChangePatientPassword", ReplyAction="http://tempuri.org/IPatientPanelServer/ChangePatientPasswordResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> ChangePatientPasswordAsync(string oldPassword, string newPassword, SessionInfo sessionInfo);
        
        /// <summary>
        /// The parameter name aditionalInfo is spelled as shown. That name is also the element name
        /// in the request body, so changing its spelling would alter the message the server
        /// expects.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/SendFeedBackViaMail", ReplyAction="http://tempuri.org/IPatientPanelServer/SendFeedBackViaMailResponse")]
        System.Xml.Linq.XElement SendFeedBackViaMail(string log, string errorsList, string userComment, string aditionalInfo, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/SendFeedBackViaMail", ReplyAction="http://tempuri.org/IPatientPanelServer/SendFeedBackViaMailResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> SendFeedBackViaMailAsync(string log, string errorsList, string userComment, string aditionalInfo, int protocolVersion);
        
        /// <summary>
        /// This is the one operation that takes neither protocolVersion nor SessionInfo. Its fourth
        /// parameter is a mail string where SendFeedBackViaMail has aditionalInfo followed by
        /// protocolVersion.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/SendFeedBackViaMailDebug", ReplyAction="http://tempuri.org/IPatientPanelServer/SendFeedBackViaMailDebugResponse")]
        System.Xml.Linq.XElement SendFeedBackViaMailDebug(string log, string errorsList, string userComment, string mail);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/SendFeedBackViaMailDebug", ReplyAction="http://tempuri.org/IPatientPanelServer/SendFeedBackViaMailDebugResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> SendFeedBackViaMailDebugAsync(string log, string errorsList, string userComment, string mail);
        
        /// <summary>
        /// The address, subject and content are all plain strings sent under a SessionInfo, and the
        /// reply is an XElement.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/SendEmailFromPatientPanel", ReplyAction="http://tempuri.org/IPatientPanelServer/SendEmailFromPatientPanelResponse")]
        System.Xml.Linq.XElement SendEmailFromPatientPanel(string email, string subject, string content, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/SendEmailFromPatientPanel", ReplyAction="http://tempuri.org/IPatientPanelServer/SendEmailFromPatientPanelResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> SendEmailFromPatientPanelAsync(string email, string subject, string content, SessionInfo sessionInfo);
        
        /// <summary>
        /// The agreement data goes as an XElement for the given patientId under a SessionInfo.
        /// CreatePatientWithAgreementsFromPatientPanel sends the same kind of element while
        /// creating the patient.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/DeliverAgreementFromPatientPanel", ReplyAction="http://tempuri.org/IPatientPanelServer/DeliverAgreementFromPatientPanelResponse")]
        System.Xml.Linq.XElement DeliverAgreementFromPatientPanel(string patientId, System.Xml.Linq.XElement agreementAcceptanceInfos, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/DeliverAgreementFromPatientPanel", ReplyAction="http://tempuri.org/IPatientPanelServer/DeliverAgreementFromPatientPanelResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> DeliverAgreementFromPatientPanelAsync(string patientId, System.Xml.Linq.XElement agreementAcceptanceInfos, SessionInfo sessionInfo);
        
        /// <summary>
        /// This creation route sends agreement data as an XElement and returns an XElement.
        /// CreatePatientFromPatientPanel instead takes an email and a language and returns a
        /// string. It uses protocolVersion rather than a SessionInfo.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CreatePatientWithAgreementsFromPatientPanel", ReplyAction="http://tempuri.org/IPatientPanelServer/CreatePatientWithAgreementsFromPatientPanelResponse")]
        System.Xml.Linq.XElement CreatePatientWithAgreementsFromPatientPanel(string serializedPatient, string patientLoginRequested, string adminId, System.Xml.Linq.XElement agreementAcceptanceInfos, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CreatePatientWithAgreementsFromPatientPanel", ReplyAction="http://tempuri.org/IPatientPanelServer/CreatePatientWithAgreementsFromPatientPanelResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> CreatePatientWithAgreementsFromPatientPanelAsync(string serializedPatient, string patientLoginRequested, string adminId, System.Xml.Linq.XElement agreementAcceptanceInfos, int protocolVersion);
        
        /// <summary>
        /// wavData is a string, so any audio has to be encoded as text before the call, and its
        /// length counts toward the binding's message size limits. referenceText goes alongside it.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetPronunciationAssessment", ReplyAction="http://tempuri.org/IPatientPanelServer/GetPronunciationAssessmentResponse")]
        System.Xml.Linq.XElement GetPronunciationAssessment(string wavData, string referenceText, SessionInfo sessionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetPronunciationAssessment", ReplyAction="http://tempuri.org/IPatientPanelServer/GetPronunciationAssessmentResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetPronunciationAssessmentAsync(string wavData, string referenceText, SessionInfo sessionInfo);
        
        /// <summary>
        /// The trial operations are keyed by a computerHardwareId string and carry protocolVersion,
        /// not a SessionInfo, so they need no login.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetSimpleTrialInfo", ReplyAction="http://tempuri.org/IPatientPanelServer/GetSimpleTrialInfoResponse")]
        System.Xml.Linq.XElement GetSimpleTrialInfo(string computerHardwareId, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/GetSimpleTrialInfo", ReplyAction="http://tempuri.org/IPatientPanelServer/GetSimpleTrialInfoResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> GetSimpleTrialInfoAsync(string computerHardwareId, int protocolVersion);
        
        /// <summary>
        /// This uses the same computerHardwareId as GetSimpleTrialInfo, plus the name of a workout
        /// template.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CommitSimpleTrialWorkout", ReplyAction="http://tempuri.org/IPatientPanelServer/CommitSimpleTrialWorkoutResponse")]
        System.Xml.Linq.XElement CommitSimpleTrialWorkout(string computerHardwareId, string workoutTemplateName, int protocolVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CommitSimpleTrialWorkout", ReplyAction="http://tempuri.org/IPatientPanelServer/CommitSimpleTrialWorkoutResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> CommitSimpleTrialWorkoutAsync(string computerHardwareId, string workoutTemplateName, int protocolVersion);
        
        /// <summary>
        /// timePlanned is a long, while completeness and avgAccuracy are ints. This contract states
        /// no units or ranges for them, so callers must send the values the server expects.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CommitSimpleTrialWorkoutResults", ReplyAction="http://tempuri.org/IPatientPanelServer/CommitSimpleTrialWorkoutResultsResponse")]
        System.Xml.Linq.XElement CommitSimpleTrialWorkoutResults(string computerHardwareId, long timePlanned, int completeness, int avgAccuracy, int protocolVersion);
        
        /// <summary>
        /// The Task form of CommitSimpleTrialWorkoutResults. Its five parameters and both Action
        /// strings match the blocking method.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPatientPanelServer/CommitSimpleTrialWorkoutResults", ReplyAction="http://tempuri.org/IPatientPanelServer/CommitSimpleTrialWorkoutResultsResponse")]
        System.Threading.Tasks.Task<System.Xml.Linq.XElement> CommitSimpleTrialWorkoutResultsAsync(string computerHardwareId, long timePlanned, int completeness, int avgAccuracy, int protocolVersion);
    }
}
