using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.Entities;

namespace Evvanor.VR.OfflineServerLibrary
{
    /// <summary>
    /// What the offline server passes on between people: the admin's instructions, the messages between therapists
    /// and patients, and mails (feedback, legal documents, workout data) through the SMTP host of the service's settings.
    /// </summary>
    public partial class OfflineServer
    {
        #region Instructions

        public int CreateInstructions(string adminID, string instructions, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                using (SQLiteConnection dbConnection = new SQLiteConnection(ConnectionString))
                {
                    dbConnection.Open();
                    using (SQLiteCommand insertCommand = new SQLiteCommand("INSERT INTO Instructions (InstructionsValue) VALUES (@InstructionsValue)", dbConnection))
                    {
                        insertCommand.Parameters.Add(new SQLiteParameter("@InstructionsValue", instructions));
                        insertCommand.ExecuteNonQuery();
                    }
                    return (int)dbConnection.LastInsertRowId;
                }
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "CreateInstructions", adminID, instructions);
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        public void RemoveInstructions(string adminID, string instructionsID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                executeInstructionsCommand("DELETE FROM Instructions WHERE InstructionsID = @InstructionsID", instructionsID, null);
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "RemoveInstructions", adminID, instructionsID);
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        public void UpdateInstructions(string adminID, string instructionsID, string instructions, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                executeInstructionsCommand("UPDATE Instructions SET InstructionsValue = @InstructionsValue WHERE InstructionsID = @InstructionsID", instructionsID, instructions);
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "UpdateInstructions", adminID, instructionsID, instructions);
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        /// <summary>
        /// The instructions as the parameter of instructions reads them: an Instructions element with the Value and
        /// Id of each.
        /// </summary>
        public string GetAdminInstructions(string adminID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                using (SQLiteConnection dbConnection = new SQLiteConnection(ConnectionString))
                {
                    dbConnection.Open();
                    XElement result = new XElement("AdminInstructions");
                    using (SQLiteCommand selectCommand = new SQLiteCommand("SELECT InstructionsID, InstructionsValue FROM Instructions ORDER BY InstructionsID", dbConnection))
                    using (SQLiteDataReader reader = selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(new XElement("Instructions", new XAttribute("Value", reader.GetString(1)), new XAttribute("Id", reader.GetInt64(0))));
                        }
                    }
                    return result.ToString();
                }
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "GetAdminInstructions", adminID);
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        private void executeInstructionsCommand(string sql, string instructionsID, string instructions)
        {
            using (SQLiteConnection dbConnection = new SQLiteConnection(ConnectionString))
            {
                dbConnection.Open();
                using (SQLiteCommand command = new SQLiteCommand(sql, dbConnection))
                {
                    command.Parameters.Add(new SQLiteParameter("@InstructionsID", instructionsID));
                    command.Parameters.Add(new SQLiteParameter("@InstructionsValue", instructions));
                    command.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region Messages

        public void CommitMessageFromTherapist(string xMessage, string patientID, string adminID, long messageID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                commitMessage(xMessage, patientID, messageID, true);
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "CommitMessageFromTherapist", xMessage, patientID, adminID, messageID.ToString());
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        public List<string> GetMessagesFromTherapist(string patientID, string adminID, int messagesCount, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                return getMessagesEntities(patientID, messagesCount, false).Select(m => m.xMessage).ToList();
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "GetMessagesFromTherapist", patientID, adminID, messagesCount.ToString());
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        public XElement CommitMessageFromPatient(string xMessage, string patientID, string adminID, long messageID, SessionInfo sessionInfo)
        {
            try
            {
                throwIfBadUserSession(sessionInfo);
                throwIfBadProtocolVersion(sessionInfo.ProtocolVer);
            }
            catch (EvvanorException evvanorException)
            {
                return convertEvvanorExceptionToXElementException(evvanorException);
            }

            try
            {
                commitMessage(xMessage, patientID, messageID, false);
                return GetStandardSuccessAnswerForPatientPanel(sessionInfo);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "CommitMessageFromPatient", xMessage, patientID, adminID, messageID.ToString());
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.UnknownError);
            }
        }

        /// <summary>
        /// The patient's messages, each as the text of an Item, read by the patient from now on.
        /// </summary>
        public XElement GetMessagesFromPatient(string patientID, int messagesCount, SessionInfo sessionInfo)
        {
            try
            {
                throwIfBadUserSession(sessionInfo);
                throwIfBadProtocolVersion(sessionInfo.ProtocolVer);
            }
            catch (EvvanorException evvanorException)
            {
                return convertEvvanorExceptionToXElementException(evvanorException);
            }

            try
            {
                XElement messages = new XElement("Messages", getMessagesEntities(patientID, messagesCount, true).Select(m => new XElement("Item", m.xMessage)));
                messages.Add(GetPuzzleAnswerAttribute(sessionInfo));
                return messages;
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "GetMessagesFromPatient", patientID, messagesCount.ToString());
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.UnknownError);
            }
        }

        public XElement GetMessagesInfo(string patientID, SessionInfo sessionInfo)
        {
            try
            {
                throwIfBadUserSession(sessionInfo);
                throwIfBadProtocolVersion(sessionInfo.ProtocolVer);
            }
            catch (EvvanorException evvanorException)
            {
                return convertEvvanorExceptionToXElementException(evvanorException);
            }

            try
            {
                XElement messagesInfo = getMessagesInfo(patientID);
                messagesInfo.Add(GetPuzzleAnswerAttribute(sessionInfo));
                return messagesInfo;
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "GetMessagesInfo", patientID);
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.UnknownError);
            }
        }

        #endregion

        #region GDPR

        /// <summary>
        /// The offline database keeps no time of the patient's GDPR confirmation: the activity log records that the
        /// information was delivered.
        /// </summary>
        public XElement MarkGDPRInformationAsDeliveredFromPatientPanel(string patientId, SessionInfo sessionInfo)
        {
            try
            {
                throwIfBadUserSession(sessionInfo);
                throwIfBadProtocolVersion(sessionInfo.ProtocolVer);
            }
            catch (EvvanorException evvanorException)
            {
                return convertEvvanorExceptionToXElementException(evvanorException);
            }

            try
            {
                TryInsertActivityLogMessageGDPRInformationDelivered(sessionInfo, MinimalDataToIdentifyUserInDatabase.GetMinimalUserData(UserType.Patient, patientId));
                return GetStandardSuccessAnswerForPatientPanel(sessionInfo);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "MarkGDPRInformationAsDeliveredFromPatientPanel", patientId);
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.UnknownError);
            }
        }

        #endregion

        #region Mail

        public void SendFeedbeckViaMail(SessionInfo sessionInfo, byte[] log, string errorsList, string userComment)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                // The log comes gzipped, as CompressionUtility.Zip gives it.
                sendMail(ConfigurationManager.AppSettings["Mail.FeedbackTo"], "Feedback from " + sessionInfo.Type + " " + sessionInfo.UserId,
                    userComment + Environment.NewLine + Environment.NewLine + errorsList, false, new Attachment(new MemoryStream(log), "log.gz"));
            }
            catch (EvvanorException ex)
            {
                commitErrorMessage(ex, "SendFeedbeckViaMail", sessionInfo.UserId, errorsList, userComment);
                throw convertEvvanorExceptionToFaultException(ex);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "SendFeedbeckViaMail", sessionInfo.UserId, errorsList, userComment);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// Mails the user the intended use and the disclaimers, and the GDPR information if asked, in the user's language.
        /// </summary>
        public void SendLegalDocumentViaMail(User user, bool isGDPRIncluded, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                sendMail(user.Email, LanguageUtility.GetText("legalDocuments", user.Language),
                    FormalTextsUtility.GetGDPRIntendedUseDisclaimersWebPageString(isGDPRIncluded, true, true, user.Language, null), true);
            }
            catch (EvvanorException ex)
            {
                commitErrorMessage(ex, "SendLegalDocumentViaMail", user.ID, user.Email, isGDPRIncluded.ToString());
                throw convertEvvanorExceptionToFaultException(ex);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "SendLegalDocumentViaMail", user.ID, user.Email, isGDPRIncluded.ToString());
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public void SendEmail(string email, string subject, string content, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                sendMail(email, subject, content, false);
            }
            catch (EvvanorException ex)
            {
                commitErrorMessage(ex, "SendEmail", email, subject);
                throw convertEvvanorExceptionToFaultException(ex);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "SendEmail", email, subject);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public XElement SendPatientsGDPRDocumentViaMail(string email, string language, SessionInfo sessionInfo)
        {
            try
            {
                throwIfBadUserSession(sessionInfo);
                throwIfBadProtocolVersion(sessionInfo.ProtocolVer);
            }
            catch (EvvanorException evvanorException)
            {
                return convertEvvanorExceptionToXElementException(evvanorException);
            }

            return sendMailFromPatientPanel(sessionInfo, "SendPatientsGDPRDocumentViaMail", email, LanguageUtility.GetText("GDPRInformation_Header", language),
                FormalTextsUtility.GetGDPRIntendedUseDisclaimersWebPageString(true, false, false, language, null), true);
        }

        public XElement SendFeedBackViaMail(string log, string errorsList, string userComment, string aditionalInfo, int protocolVersion)
        {
            try
            {
                throwIfBadProtocolVersion(protocolVersion);
            }
            catch (EvvanorException evvanorException)
            {
                return convertEvvanorExceptionToXElementException(evvanorException);
            }

            return sendFeedBack(ConfigurationManager.AppSettings["Mail.FeedbackTo"], log, errorsList, userComment, aditionalInfo);
        }

        public XElement SendFeedBackViaMailDebug(string log, string errorsList, string userComment, string mail)
        {
            return sendFeedBack(ConfigurationManager.AppSettings["Mail.FeedbackTo"], log, errorsList, userComment, mail);
        }

        public XElement SendEmailFromPatientPanel(string email, string subject, string content, SessionInfo sessionInfo)
        {
            try
            {
                throwIfBadUserSession(sessionInfo);
                throwIfBadProtocolVersion(sessionInfo.ProtocolVer);
            }
            catch (EvvanorException evvanorException)
            {
                return convertEvvanorExceptionToXElementException(evvanorException);
            }

            return sendMailFromPatientPanel(sessionInfo, "SendEmailFromPatientPanel", email, subject, content, false);
        }

        /// <summary>
        /// Mails the address all workouts completed at this server, with their results, as the XML of the
        /// WorkoutExportData list GetWorkoutsCompleted answers.
        /// </summary>
        public void GetFullWorkoutData(string mailAddress, string adminId, SessionInfo sessionInfo)
        {
            List<WorkoutExportData> workouts = GetWorkoutsCompleted(adminId, DateTime.MinValue, DateTime.MaxValue, sessionInfo);
            try
            {
                MemoryStream data = new MemoryStream();
                new DataContractSerializer(typeof(List<WorkoutExportData>)).WriteObject(data, workouts);
                data.Position = 0;
                sendMail(mailAddress, "Workout data", string.Empty, false, new Attachment(data, "FullWorkoutData.xml"));
            }
            catch (EvvanorException ex)
            {
                commitErrorMessage(ex, "GetFullWorkoutData", mailAddress, adminId);
                throw convertEvvanorExceptionToFaultException(ex);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "GetFullWorkoutData", mailAddress, adminId);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        private XElement sendFeedBack(string to, string log, string errorsList, string userComment, string aditionalInfo)
        {
            try
            {
                sendMail(to, "Patient panel feedback", userComment + Environment.NewLine + Environment.NewLine + errorsList + Environment.NewLine + Environment.NewLine + aditionalInfo,
                    false, new Attachment(new MemoryStream(Encoding.UTF8.GetBytes(log ?? string.Empty)), "log.txt"));
                return new XElement("Data", "true");
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "SendFeedBackViaMail", to, errorsList, userComment, aditionalInfo);
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.EmailNotSent);
            }
        }

        private XElement sendMailFromPatientPanel(SessionInfo sessionInfo, string methodName, string to, string subject, string body, bool isBodyHtml)
        {
            try
            {
                sendMail(to, subject, body, isBodyHtml);
                return GetStandardSuccessAnswerForPatientPanel(sessionInfo);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, methodName, to, subject);
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.EmailNotSent);
            }
        }

        /// <summary>
        /// Sends the mail through the SMTP host of the service's settings (appSettings Mail.*); with no host or sender
        /// set no mail can go, which is EmailNotSent.
        /// </summary>
        private static void sendMail(string to, string subject, string body, bool isBodyHtml, params Attachment[] attachments)
        {
            string host = ConfigurationManager.AppSettings["Mail.SmtpHost"];
            string from = ConfigurationManager.AppSettings["Mail.From"];
            if (string.IsNullOrEmpty(host) || string.IsNullOrEmpty(from))
            {
                throw new EvvanorException(EvvanorExceptionType.EmailNotSent);
            }

            using (MailMessage message = new MailMessage(from, to, subject, body))
            using (SmtpClient client = new SmtpClient(host))
            {
                message.IsBodyHtml = isBodyHtml;
                foreach (Attachment attachment in attachments)
                {
                    message.Attachments.Add(attachment);
                }

                int port;
                if (int.TryParse(ConfigurationManager.AppSettings["Mail.SmtpPort"], out port))
                {
                    client.Port = port;
                }
                client.EnableSsl = ConfigurationManager.AppSettings["Mail.EnableSsl"] == "true";
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["Mail.UserName"]))
                {
                    client.Credentials = new NetworkCredential(ConfigurationManager.AppSettings["Mail.UserName"], ConfigurationManager.AppSettings["Mail.Password"]);
                }
                client.Send(message);
            }
        }

        #endregion
    }
}
