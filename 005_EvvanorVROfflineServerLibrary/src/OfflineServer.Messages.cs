using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using Evvanor.VR.Entities;

namespace Evvanor.VR.OfflineServerLibrary
{
    /// <summary>
    /// What the offline server passes on between people: the admin's instructions and the messages between therapists
    /// and patients.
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
    }
}
