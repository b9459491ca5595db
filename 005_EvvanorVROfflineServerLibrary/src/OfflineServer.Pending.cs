using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Evvanor.VR.Entities;
using Evvanor.VR.Entities.Entities.Trade;

namespace Evvanor.VR.OfflineServerLibrary
{
    /// <summary>
    /// The operations of IServer and IPatientPanelServer the offline server does not carry yet. Each group is
    /// to be replaced by its real code in a file of its own.
    /// </summary>
    public partial class OfflineServer
    {
        // Versions and handshake
        public string GetServerName()
        {
            throw new NotImplementedException("pending");
        }

        public void OnlineSetTableName(string tableName)
        {
            throw new NotImplementedException("pending");
        }

        public bool CheckAppVersion(int appVersion, int protocolVersion)
        {
            throw new NotImplementedException("pending");
        }

        public XElement CheckAppVersionEx(int appVersion, int protocolVersion, string panelType, string tag)
        {
            throw new NotImplementedException("pending");
        }

        public string GetPatientPanelServerName(int protocolVersion)
        {
            throw new NotImplementedException("pending");
        }

        public XElement CheckPatientPanelAppVersion(int appVersion, int protocolVersion)
        {
            throw new NotImplementedException("pending");
        }

        public XElement CheckPatientPanelAppVersionEx(int appVersion, string tag, int protocolVersion)
        {
            throw new NotImplementedException("pending");
        }

        // Logins of distributor, supplier, producer and patient
        public Distributor LoginDistributor(string login, string password)
        {
            throw new NotImplementedException("pending");
        }

        public Supplier LoginSupplier(string login, string password)
        {
            throw new NotImplementedException("pending");
        }

        public Producer LoginProducer(string password)
        {
            throw new NotImplementedException("pending");
        }

        public XElement LoginPatientHome(string login, string password, int protocolVersion)
        {
            throw new NotImplementedException("pending");
        }

        public string LoginPatientByTracker(string login, string password, int protocolVersion, out string firstName, out string lastName, out string adminId)
        {
            throw new NotImplementedException("pending");
        }

        public bool CheckLoginReservation(string offlinePatientId, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        // Instructions
        public int CreateInstructions(string adminID, string instructions, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public void RemoveInstructions(string adminID, string instructionsID, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public void UpdateInstructions(string adminID, string instructionsID, string instructions, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public string GetAdminInstructions(string adminID, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        // Messages
        public void CommitMessageFromTherapist(string xMessage, string patientID, string adminID, long messageID, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public List<string> GetMessagesFromTherapist(string patientID, string adminID, int messagesCount, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public XElement CommitMessageFromPatient(string xMessage, string patientID, string adminID, long messageID, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public XElement GetMessagesFromPatient(string patientID, int messagesCount, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public XElement GetMessagesInfo(string patientID, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        // Mail
        public void SendFeedbeckViaMail(SessionInfo sessionInfo, byte[] log, string errorsList, string userComment)
        {
            throw new NotImplementedException("pending");
        }

        public void SendLegalDocumentViaMail(User user, bool isGDPRIncluded, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public void SendEmail(string email, string subject, string content, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public XElement SendPatientsGDPRDocumentViaMail(string email, string language, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public XElement SendFeedBackViaMail(string log, string errorsList, string userComment, string aditionalInfo, int protocolVersion)
        {
            throw new NotImplementedException("pending");
        }

        public XElement SendFeedBackViaMailDebug(string log, string errorsList, string userComment, string mail)
        {
            throw new NotImplementedException("pending");
        }

        public XElement SendEmailFromPatientPanel(string email, string subject, string content, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        // Misc
        public XElement MarkGDPRInformationAsDeliveredFromPatientPanel(string patientId, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public void GetFullWorkoutData(string mailAddress, string adminId, SessionInfo sessionInfo)
        {
            throw new NotImplementedException("pending");
        }

        public System.Threading.Tasks.Task<HelperTypeContainer> GetAllTypes()
        {
            throw new NotImplementedException("pending");
        }

        public void RecreateTestDB()
        {
            throw new NotImplementedException("pending");
        }
    }
}
