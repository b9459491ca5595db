/*
 * Stores and reads patient messages, notes, protocols and research records in a SQLite database
 * for the offline server. Each public operation first runs the base session check, then calls a
 * private helper. If the helper throws, the operation records the error through commitErrorMessage
 * and rethrows a FaultException whose fault code carries the exception message. Most helpers open
 * and dispose their own connection from ConnectionString, so no connection is shared between
 * calls. The note-level helpers and the static getResearch overload instead use the caller's open
 * connection, so their commands run inside whatever transaction that connection holds. New
 * protocol and research IDs are predicted from sqlite_sequence before the row is inserted.
 */
using Evvanor.Common;
using System;
using System.Collections.Generic;
using Evvanor.VR.Entities;
using System.Linq;
using Evvanor.VR.ServerServiceLibrary;
using System.Xml.Linq;
using System.ServiceModel;
using System.Data.SQLite;
using Evvanor.VR.ServerServiceLibrary.Entities;
using Evvanor.VR.ServerServiceLibrary.Common;

namespace Evvanor.VR.OfflineServerLibrary
{
    public partial class OfflineServer : Server, IServer, IPatientPanelServer
    {
        /// <summary>
        /// Reads a patient's messages and can also mark them as read by that patient. The rows come
        /// back oldest first, because the query orders by ascending MessageID and then applies
        /// LIMIT. For example, with ten stored messages and messagesCount 3, the three lowest
        /// MessageIDs are returned. In SQLite a negative LIMIT has no upper bound, so a negative
        /// messagesCount returns every message. The third MessageEntity argument is always an empty
        /// string.
        /// </summary>
        private List<MessageEntity> getMessagesEntities(string patientStringID, int messagesCount, bool readByPatient)
        {
            // A fresh connection is opened for each call. The finally block and the using
            // statement both make sure it is released when the query throws.
            using (SQLiteConnection dbConnection = new SQLiteConnection(ConnectionString))
            {
                dbConnection.Open();
                List<MessageEntity> messageEntities = new List<MessageEntity>();
                try
                {
                    // The column order in this SELECT must stay in step with the reader indexes
                    // below: 0 is xMessage, 1 is PatientStringID and 2 is MessageID.
                    SQLiteCommand selectCommand = new SQLiteCommand("SELECT xMessage, PatientStringID, MessageID FROM Messages WHERE PatientStringID = @PatientStringID ORDER BY MessageID LIMIT @MessagesCount", dbConnection);
                    selectCommand.Parameters.Add(new SQLiteParameter("@PatientStringID", patientStringID));
                    selectCommand.Parameters.Add(new SQLiteParameter("@MessagesCount", messagesCount));

                    SQLiteDataReader reader = selectCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        // MessageID is read as a 64-bit integer. GetString and GetInt64 expect
                        // those column types, so schema changes must keep text and integer columns
                        // where they are.
                        messageEntities.Add(new MessageEntity(reader.GetString(0), reader.GetString(1), string.Empty, reader.GetInt64(2)));
                    }

                    // The read timestamp is written after the rows are gathered. It is written
                    // even when zero messages matched, so reading an empty mailbox still updates
                    // LastTimeMessageReadByPatient.
                    if (readByPatient)
                    {
                        SQLiteCommand command = new SQLiteCommand("UPDATE Patients SET LastTimeMessageReadByPatient = @LastTimeMessageReadByPatient WHERE PatientStringID = @PatientStringID", dbConnection);
                        // The time is stored in UTC. getMessagesInfo later reads it back as the
                        // patient's last read time.
                        command.Parameters.Add(new SQLiteParameter("@LastTimeMessageReadByPatient", DateTime.UtcNow));
                        command.Parameters.Add(new SQLiteParameter("@PatientStringID", patientStringID));
                        command.ExecuteNonQuery();
                    }
                }
                finally
                {
                    dbConnection.Close();
                }
                // The list may be empty when the patient has no messages or the patient ID matches
                // nothing.
                return messageEntities;
            }
        }

        /// <summary>
        /// Builds a MessagesInfo element holding the patient's last-read and last-received times
        /// from the Patients table. Both values start at the current UTC time. An unknown patient,
        /// or no matching row, therefore reports "now" for both rather than failing.
        /// </summary>
        private XElement getMessagesInfo(string patientStringID)
        {
            using (SQLiteConnection dbConnection = new SQLiteConnection(ConnectionString))
            {
                DateTime lastRecieved = DateTime.UtcNow;
                DateTime lastReadByPatient = DateTime.UtcNow;

                dbConnection.Open();
                try
                {
                    SQLiteCommand command = new SQLiteCommand("SELECT LastMessageRecivedTime, LastTimeMessageReadByPatient FROM PATIENTS WHERE PatientStringID = @PatientStringID", dbConnection);
                    command.Parameters.Add(new SQLiteParameter("@PatientStringID", patientStringID));
                    SQLiteDataReader reader = command.ExecuteReader();
                    // If several Patients rows share the ID, the loop leaves the values from the
                    // last row read.
                    while (reader.Read())
                    {
                        lastRecieved = reader.GetDateTime(0);
                        lastReadByPatient = reader.GetDateTime(1);
                    }
                }
                finally
                {
                    dbConnection.Close();
                }

                // The attribute names differ from the column names. LastTimeMessageRead comes from
                // LastTimeMessageReadByPatient, and LastTimeMessageRecived comes from
                // LastMessageRecivedTime. XAttribute writes the DateTime values in XML date-time
                // form.
                return new XElement("MessagesInfo", new XAttribute("LastTimeMessageRead", lastReadByPatient), new XAttribute("LastTimeMessageRecived", lastRecieved));
            }
        }

        /// <summary>
        /// Inserts a message row and updates one of the patient's received-time columns, inside a
        /// single transaction. sendByTherapist picks the column. True sets LastMessageRecivedTime,
        /// which getMessagesInfo reports. False sets LastMessageRecivedTimeByPatient. The caller
        /// supplies messageID, and nothing here generates it.
        /// </summary>
        private void commitMessage(string xMessage, string patientStringID, long messageID, bool sendByTherapist)
        {
            using (SQLiteConnection dbConnection = new SQLiteConnection(ConnectionString))
            {
                dbConnection.Open();
                try
                {
                    // This command is built before the transaction begins. It still runs inside
                    // it, because a SQLite transaction belongs to the whole connection that both
                    // commands use.
                    SQLiteCommand commitCommand = new SQLiteCommand("INSERT INTO Messages(MessageID, xMessage, PatientStringID) VALUES (@MessageID, @xMessage, @PatientStringID)", dbConnection);
                    commitCommand.Parameters.Add(new SQLiteParameter("@MessageID", messageID));
                    commitCommand.Parameters.Add(new SQLiteParameter("@xMessage", xMessage));
                    commitCommand.Parameters.Add(new SQLiteParameter("@PatientStringID", patientStringID));

                    using (SQLiteTransaction transaction = dbConnection.BeginTransaction())
                    {
                        SQLiteCommand updateCommand;

                        if (sendByTherapist)
                        {
                            updateCommand = new SQLiteCommand("UPDATE Patients SET LastMessageRecivedTime = @Date WHERE PatientStringID= @PatientStringID", dbConnection);
                        }
                        else
                        {
                            updateCommand = new SQLiteCommand("UPDATE Patients SET LastMessageRecivedTimeByPatient = @Date WHERE PatientStringID= @PatientStringID", dbConnection);
                        }

                        updateCommand.Parameters.Add(new SQLiteParameter("@Date", DateTime.UtcNow));
                        updateCommand.Parameters.Add(new SQLiteParameter("@PatientStringID", patientStringID));
                        // The insert and the timestamp update succeed or fail together. If either
                        // throws, Rollback undoes the other and the original exception is
                        // rethrown. An UPDATE that matches no patient is not an error, so the
                        // message is still committed with no timestamp changed.
                        try
                        {
                            commitCommand.ExecuteNonQuery();
                            updateCommand.ExecuteNonQuery();
                            transaction.Commit();
                        }
                        catch
                        {
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
                finally
                {
                    dbConnection.Close();
                }
            }
        }
        /// <summary>
        /// Saves a note under subjectId as its PatientStringID. ownerId, ownerType and subjectType
        /// are used only in the error log. The session check sits outside the try block, so a
        /// failed session check is neither logged nor wrapped here.
        /// </summary>
        public void CommitNote(string xNote, long noteId, string ownerId, UserType ownerType, string subjectId, UserType subjectType, SessionInfo sessionInfo)
        {
            base.throwFaultIfStandardSessionCheckFails(sessionInfo, null);
            try
            {
                commitNote(xNote, noteId, subjectId);
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "CommitNote", xNote, noteId.ToString(), ownerId, ownerType.ToString(), subjectId, subjectType.ToString(), string.Empty, string.Empty);
                // The FaultException carries a null reason, and the fault code name is set to the
                // caught exception's message text.
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        /// <summary>
        /// Deletes a note by noteId alone. The owner and subject arguments are passed only to the
        /// error log and do not narrow the delete.
        /// </summary>
        public void RemoveNote(long noteId, string ownerId, UserType ownerType, string subjectId, UserType subjectType, SessionInfo sessionInfo)
        {
            base.throwFaultIfStandardSessionCheckFails(sessionInfo, null);
            try
            {
                deleteNote(noteId);
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "RemoveNote", noteId.ToString(), ownerType.ToString(), subjectId.ToString(), subjectType.ToString(), string.Empty, string.Empty, string.Empty, string.Empty);
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        /// <summary>
        /// Returns only the raw note text strings for subjectId. The owner arguments do not filter
        /// the query, and the order is whatever SQLite returns, since there is no ORDER BY.
        /// </summary>
        public List<string> GetNotes(string ownerId, UserType ownerType, string subjectId, UserType subjectType, SessionInfo sessionInfo)
        {
            base.throwFaultIfStandardSessionCheckFails(sessionInfo, null);
            try
            {
                return getNoteEntities(subjectId).Select(e => e.xNote).ToList();
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "GetNotes", ownerId, ownerType.ToString(), subjectId, subjectType.ToString(), string.Empty, string.Empty, string.Empty, string.Empty);
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        /// <summary>
        /// Returns list of NoteEntity by the specified patient id
        /// </summary>
        /// <returns>List of entities</returns>
        private List<NoteEntity> getNoteEntities(string patientStringId)
        {
            // NoteEntity gets the requested patientStringId directly rather than reading it from a
            // column. Its fourth argument is always an empty string.
            using (SQLiteConnection dbConnection = new SQLiteConnection(ConnectionString))
            {
                dbConnection.Open();
                using (SQLiteCommand selectCommand = new SQLiteCommand("SELECT xNote, NoteID FROM NOTES WHERE PatientStringID = @PatientStringID", dbConnection))
                {
                    selectCommand.Parameters.Add(new SQLiteParameter("@PatientStringID", patientStringId));

                    using (SQLiteDataReader dataReader = selectCommand.ExecuteReader())
                    {
                        List<NoteEntity> noteEntities = new List<NoteEntity>();
                        while (dataReader.Read())
                        {
                            noteEntities.Add(new NoteEntity(dataReader.GetString(0), dataReader.GetInt64(1), patientStringId, string.Empty));
                        }
                        return noteEntities;
                    }
                }
            }
        }

        /// <summary>
        /// noteID is an object and is bound as given, so its runtime type decides how SQLite
        /// compares it with NoteID. Deleting an ID that does not exist affects zero rows and raises
        /// no error.
        /// </summary>
        private void deleteNote(object noteID)
        {
            using (SQLiteConnection dbConnection = new SQLiteConnection(ConnectionString))
            {
                dbConnection.Open();
                using (SQLiteCommand deleteCommand = new SQLiteCommand("DELETE FROM NOTES WHERE NoteID = @ID", dbConnection))
                {
                    deleteCommand.Parameters.Add(new SQLiteParameter("@ID", noteID));
                    deleteCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Commits the Note
        /// </summary>
        /// <param name="xNote">A Note in string</param>
        /// <param name="patientStringId">The PatientStringID of the note's owner</param>
        /// <param name="noteId">A local Note id</param>
        private void commitNote(string xNote, long noteId, string patientStringId)
        {
            // Performs an upsert. The existence check and the chosen update or insert run in one
            // transaction on one connection, so a failure at any step rolls back all of it and
            // rethrows. An existing noteId is updated in place, and its stored PatientStringID is
            // kept. For example, if note 5 belongs to patient A and is committed with patient B,
            // only the text changes and the note stays with A.
            using (SQLiteConnection dbConnection = new SQLiteConnection(ConnectionString))
            {
                dbConnection.Open();
                using (SQLiteTransaction transaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        if (checkIfNoteExists(noteId, dbConnection))
                        {
                            updateNote(xNote, noteId, dbConnection);
                        }
                        else
                        {
                            insertNote(xNote, noteId, patientStringId, dbConnection);
                        }
                        transaction.Commit();
                    }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Checks if the note exist by specified noteId
        /// </summary>
        /// <returns>True - if note exist, otherwise - false</returns>
        private bool checkIfNoteExists(long noteId, SQLiteConnection dbConnection)
        {
            // This helper runs on the caller's connection, so inside commitNote it sees the
            // transaction's view of NOTES.
            using (SQLiteCommand selectCommand = new SQLiteCommand("SELECT NoteID FROM NOTES WHERE NoteID = @NoteID", dbConnection))
            {
                selectCommand.Parameters.Add(new SQLiteParameter("@NoteID", noteId));
                // ExecuteScalar returns null when no row matches, which is what turns "no such
                // note" into false.
                return selectCommand.ExecuteScalar() != null;
            }
        }

        /// <summary>
        /// Inserts new note
        /// </summary>
        private void insertNote(string xNote, long noteId, string patientStringId, SQLiteConnection dbConnection)
        {
            // The caller provides noteId, and it is stored as given. The NOTES table does not
            // generate it here.
            using (SQLiteCommand insertCommand = new SQLiteCommand("INSERT INTO NOTES (xNote, NoteID, PatientStringID) VALUES (@xNote, @NoteID, @PatientStringID)", dbConnection))
            {
                insertCommand.Parameters.Add(new SQLiteParameter("@xNote", xNote));
                insertCommand.Parameters.Add(new SQLiteParameter("@NoteID", noteId));
                insertCommand.Parameters.Add(new SQLiteParameter("@PatientStringID", patientStringId));
                insertCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates existing note
        /// </summary>
        private void updateNote(string xNote, long noteId, SQLiteConnection dbConnection)
        {
            // Only xNote changes. PatientStringID is left as it was, and a noteId that matches
            // nothing updates zero rows silently.
            using (SQLiteCommand updateCommand = new SQLiteCommand("UPDATE NOTES SET xNote = @xNote WHERE NoteID = @NoteID", dbConnection))
            {
                updateCommand.Parameters.Add(new SQLiteParameter("@xNote", xNote));
                updateCommand.Parameters.Add(new SQLiteParameter("@NoteID", noteId));
                updateCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Stores a protocol and returns the Id that createProtocol wrote into it. Failures are
        /// logged with the admin ID and the submitted XML.
        /// </summary>
        public int CreateProtocol(string adminID, string xProtocol, SessionInfo sessionInfo)
        {
            base.throwFaultIfStandardSessionCheckFails(sessionInfo, null);
            try
            {
                return createProtocol(xProtocol);
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "CreateProtocol", adminID, xProtocol, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        /// <summary>
        /// Deletes a protocol by its ID. adminID appears only in the error log.
        /// </summary>
        public void RemoveProtocol(string adminID, string protocolID, SessionInfo sessionInfo)
        {
            base.throwFaultIfStandardSessionCheckFails(sessionInfo, null);
            try
            {
                removeProtocol(protocolID);
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "RemoveProtocol", adminID, protocolID, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        /// <summary>
        /// Replaces a protocol's XML. adminID is used only in the error log.
        /// </summary>
        public void UpdateProtocol(string adminID, string protocolID, string xProtocol, SessionInfo sessionInfo)
        {
            base.throwFaultIfStandardSessionCheckFails(sessionInfo, null);
            try
            {
                updateProtocol(protocolID, xProtocol);
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "UpdateProtocol", adminID, protocolID, xProtocol, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        /// <summary>
        /// Returns every stored protocol, whatever the adminID. adminID is used only in the error
        /// log.
        /// </summary>
        public string GetAdminProtocols(string adminID, SessionInfo sessionInfo)
        {
            base.throwFaultIfStandardSessionCheckFails(sessionInfo, null);
            try
            {
                return getProtocols();
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "GetAdminProtocols", adminID, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        /// <summary>
        /// Predicts the next ProtocolID by reading the Protocols counter from sqlite_sequence and
        /// adding one. It stamps that value into the root element's Id attribute before inserting,
        /// then returns it. For example, seq 7 gives Id 8. If the table has no sequence row yet,
        /// nextID stays 0 and the first protocol gets Id 1. The read and the insert are not in one
        /// transaction.
        /// </summary>
        private int createProtocol(string xProtocol)
        {
            using (SQLiteConnection dbConnection = new SQLiteConnection(ConnectionString))
            {
                dbConnection.Open();
                int nextID = 0;
                try
                {
                    SQLiteCommand lastIDcommand = new SQLiteCommand("SELECT seq FROM sqlite_sequence WHERE name = @Table", dbConnection);
                    lastIDcommand.Parameters.Add(new SQLiteParameter("@Table", "Protocols"));
                    SQLiteDataReader reader = lastIDcommand.ExecuteReader();
                    // If sqlite_sequence holds no row for Protocols, the loop never runs and
                    // nextID keeps its starting value of 0.
                    while (reader.Read())
                    {
                        nextID = reader.GetInt32(0);
                    }

                    // Parsing happens before the insert, so malformed protocol XML throws here and
                    // nothing is written.
                    XElement xp = XElement.Parse(xProtocol);
                    // "nextID += 1" both increments the variable and passes the new value. The
                    // same number is then written into the XML and returned.
                    xp.SetAttributeValue("Id", nextID += 1);
                    SQLiteCommand addCommand = new SQLiteCommand("INSERT INTO Protocols (xProtocol) VALUES (@xProtocol)", dbConnection);
                    // The stored text is the re-serialized element with the Id attribute set, not
                    // the caller's original string.
                    addCommand.Parameters.Add(new SQLiteParameter("@xProtocol", xp.ToString()));
                    addCommand.ExecuteNonQuery();
                }
                finally
                {
                    dbConnection.Close();
                }
                return nextID;
            }
        }

        /// <summary>
        /// Removes the protocol row whose ProtocolID equals the given string. A missing ID deletes
        /// nothing and raises no error.
        /// </summary>
        private void removeProtocol(string protocolID)
        {
            using (SQLiteConnection dbConnection = new SQLiteConnection(ConnectionString))
            {
                dbConnection.Open();
                try
                {
                    SQLiteCommand removeCommand = new SQLiteCommand("DELETE FROM Protocols WHERE ProtocolID = @ProtocolID", dbConnection);
                    removeCommand.Parameters.Add(new SQLiteParameter("@ProtocolID", protocolID));
                    removeCommand.ExecuteNonQuery();
                }
                finally
                {
                    dbConnection.Close();
                }
            }
        }

        /// <summary>
        /// Stores xProtocol exactly as given. Unlike createProtocol, it neither parses the XML nor
        /// sets its Id attribute, so the embedded Id stays whatever the caller sent.
        /// </summary>
        private void updateProtocol(string protocolID, string xProtocol)
        {
            using (SQLiteConnection dbConnection = new SQLiteConnection(ConnectionString))
            {
                dbConnection.Open();
                try
                {
                    SQLiteCommand updateCommand = new SQLiteCommand("UPDATE Protocols SET xProtocol = @xProtocol WHERE ProtocolID = @ProtocolID", dbConnection);
                    // The parameters are added in a different order from the SQL text. That is
                    // harmless, because they are bound by name.
                    updateCommand.Parameters.Add(new SQLiteParameter("@ProtocolID", protocolID));
                    updateCommand.Parameters.Add(new SQLiteParameter("@xProtocol", xProtocol));
                    updateCommand.ExecuteNonQuery();
                }
                finally
                {
                    dbConnection.Close();
                }
            }
        }

        /// <summary>
        /// Wraps every stored protocol element under one Protocols root and returns it as a string.
        /// An empty table yields an empty Protocols element. If any stored row is not well-formed
        /// XML, XElement.Parse throws and the whole call fails.
        /// </summary>
        private string getProtocols()
        {
            using (SQLiteConnection dbConnection = new SQLiteConnection(ConnectionString))
            {
                dbConnection.Open();
                XElement protocols = new XElement("Protocols");
                try
                {
                    SQLiteCommand getCommand = new SQLiteCommand("SELECT xProtocol FROM Protocols", dbConnection);
                    SQLiteDataReader reader = getCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        protocols.Add(XElement.Parse(reader.GetString(0)));
                    }
                    // Returning from inside the try block still runs the finally block, so the
                    // connection is closed after the string is built.
                    return protocols.ToString();
                }
                finally
                {
                    dbConnection.Close();
                }
            }
        }

        /// <summary>
        /// Inserts a new research record or updates an existing one, and returns its ID as an int.
        /// The error log records research.ToString() together with the admin ID.
        /// </summary>
        public int CommitResearch(Research research, string adminID, SessionInfo sessionInfo)
        {
            base.throwFaultIfStandardSessionCheckFails(sessionInfo, null);
            try
            {
                return commitReseach(research);
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "CommitResearch", research.ToString(), adminID, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        /// <summary>
        /// Marks a research record as archived by setting IsArchived to 1. RestoreResearch uses the
        /// same helper with false.
        /// </summary>
        public void ArchiveResearch(string adminID, long researchID, SessionInfo sessionInfo)
        {
            base.throwFaultIfStandardSessionCheckFails(sessionInfo, null);
            try
            {
                setArchiveResearchStatus(researchID, true);
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "ArchiveResearch", adminID, researchID.ToString(), string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        /// <summary>
        /// Clears the archived flag by setting IsArchived to 0. It goes through the same path as
        /// ArchiveResearch.
        /// </summary>
        public void RestoreResearch(string adminID, long researchID, SessionInfo sessionInfo)
        {
            base.throwFaultIfStandardSessionCheckFails(sessionInfo, null);
            try
            {
                setArchiveResearchStatus(researchID, false);
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "RestoreResearch", adminID, researchID.ToString(), string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        /// <summary>
        /// Returns one research record. It yields null when no row has that ID, because the reading
        /// overload starts from null.
        /// </summary>
        public Research GetSingleResearch(string adminID, long researchID, SessionInfo sessionInfo)
        {
            base.throwFaultIfStandardSessionCheckFails(sessionInfo, null);
            try
            {
                return getResearch(researchID);
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "GetSingleResearch", adminID, researchID.ToString(), string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        /// <summary>
        /// Returns the research list, chosen by whether archived records are wanted. Errors are
        /// logged with the flag's text.
        /// </summary>
        public List<Research> GetResearch(string adminID, bool getArchived, SessionInfo sessionInfo)
        {
            base.throwFaultIfStandardSessionCheckFails(sessionInfo, null);
            try
            {
                return getResearch(getArchived);
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "GetResearch", adminID, getArchived.ToString(), string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        /// <summary>
        /// The exception filter lets an EvvanorException of type CantAddToResearch go straight to
        /// convertEvvanorExceptionToFaultException without being logged. Any other EvvanorException
        /// falls through to the general catch, which logs it and wraps it.
        /// </summary>
        public void ResearchAddPatient(string adminID, string therapistId, long researchID, string groupId, string patientId, SessionInfo sessionInfo)
        {
            base.throwFaultIfStandardSessionCheckFails(sessionInfo, null);
            try
            {
                researchAddPatient(therapistId, researchID, groupId, patientId);
            }
            catch (EvvanorException error) when (error.Type == EvvanorExceptionType.CantAddToResearch)
            {
                throw convertEvvanorExceptionToFaultException(error);
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "ResearchAddPatient", adminID, therapistId, researchID.ToString(), groupId, patientId, string.Empty, string.Empty, string.Empty);
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        /// <summary>
        /// Removes a patient from a research record. Failures are logged with the admin, research
        /// and patient IDs.
        /// </summary>
        public void ResearchRemovePatient(string adminID, long researchID, string patientId, SessionInfo sessionInfo)
        {
            base.throwFaultIfStandardSessionCheckFails(sessionInfo, null);
            try
            {
                researchRemovePatient(researchID, patientId);
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "ResearchRemovePatient", adminID, researchID.ToString(), patientId, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        /// <summary>
        /// Returns the members of a research record, possibly narrowed by groupID. Errors are
        /// logged with all three identifiers.
        /// </summary>
        public List<ResearchMember> GetResearchMembers(string adminID, long researchID, string groupID, SessionInfo sessionInfo)
        {
            base.throwFaultIfStandardSessionCheckFails(sessionInfo, null);
            try
            {
                return getResearchMembers(researchID, groupID);
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "GetResearchMembers", adminID, researchID.ToString(), groupID, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        /// <summary>
        /// Returns the workout summaries collected for a research record. Errors are logged with
        /// the research ID.
        /// </summary>
        public List<ResearchWorkoutSummary> GetResearchResults(string adminID, long researchId, SessionInfo sessionInfo)
        {
            base.throwFaultIfStandardSessionCheckFails(sessionInfo, null);
            try
            {
                return getResearchWorkoutSummaries(researchId);
            }
            catch (Exception error)
            {
                commitErrorMessage(error, "GetResearchResults", adminID, researchId.ToString(), string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                throw new FaultException((string)null, new FaultCode(error.Message));
            }
        }

        /// <summary>
        /// A nonzero research.ID means update and zero means insert. The update rewrites every
        /// field except IsArchived, which only setArchiveResearchStatus changes. An update whose ID
        /// matches no row changes nothing but still returns that ID.
        /// </summary>
        private int commitReseach(Research research)
        {
            using (SQLiteConnection dbConnection = new SQLiteConnection(ConnectionString))
            {
                dbConnection.Open();
                if (research.ID != 0)
                {
                    using (SQLiteCommand updateCommand = new SQLiteCommand("UPDATE Research SET Name = @Name, Description = @Description, xWorkoutTemplate = @xWorkoutTemplate, xGroups = @xGroups, xExecutions = @xExecutions WHERE ResearchID = @ResearchID", dbConnection))
                    {
                        updateCommand.Parameters.Add(new SQLiteParameter("@Name", research.Name));
                        updateCommand.Parameters.Add(new SQLiteParameter("@Description", research.Description));
                        updateCommand.Parameters.Add(new SQLiteParameter("@xWorkoutTemplate", research.xWorkoutTemplate));
                        updateCommand.Parameters.Add(new SQLiteParameter("@xGroups", research.xGroups));
                        updateCommand.Parameters.Add(new SQLiteParameter("@xExecutions", research.xExecutions));
                        updateCommand.Parameters.Add(new SQLiteParameter("@ResearchID", research.ID));
                        updateCommand.ExecuteNonQuery();
                    }
                    // The long ID is narrowed to int for the return value.
                    return (int)research.ID;
                }
                else
                {
                    // For an insert, the new ID is predicted from the Research counter in
                    // sqlite_sequence. For example, seq 4 returns 5. When there is no sequence row
                    // yet, ExecuteScalar returns null, Convert.ToInt32 turns that into 0, and the
                    // first record reports 1.
                    int result = 0;
                    using (SQLiteCommand lastIDcommand = new SQLiteCommand("SELECT seq FROM sqlite_sequence WHERE name = @Table", dbConnection))
                    {
                        lastIDcommand.Parameters.Add(new SQLiteParameter("@Table", "Research"));
                        result = Convert.ToInt32(lastIDcommand.ExecuteScalar());
                    }
                    using (SQLiteCommand insertCommand = new SQLiteCommand("INSERT INTO Research (Name, Description, xWorkoutTemplate, xGroups, xExecutions, IsArchived) VALUES (@Name, @Description, @xWorkoutTemplate, @xGroups, @xExecutions, @IsArchived)", dbConnection))
                    {
                        insertCommand.Parameters.Add(new SQLiteParameter("@Name", research.Name));
                        insertCommand.Parameters.Add(new SQLiteParameter("@Description", research.Description));
                        insertCommand.Parameters.Add(new SQLiteParameter("@xWorkoutTemplate", research.xWorkoutTemplate));
                        insertCommand.Parameters.Add(new SQLiteParameter("@xGroups", research.xGroups));
                        insertCommand.Parameters.Add(new SQLiteParameter("@xExecutions", research.xExecutions));
                        // Convert.ToInt32 stores the boolean as 1 for true and 0 for false.
                        // getResearch turns it back into a boolean with Convert.ToBoolean.
                        insertCommand.Parameters.Add(new SQLiteParameter("@IsArchived", Convert.ToInt32(research.IsArchived)));
                        insertCommand.ExecuteNonQuery();
                    }
                    return ++result;
                }
            }
        }

        /// <summary>
        /// Writes IsArchived as 1 or 0 for one research row. An ID that matches nothing updates
        /// zero rows without error.
        /// </summary>
        private void setArchiveResearchStatus(long researchId, bool state)
        {
            using (SQLiteConnection dbConnection = new SQLiteConnection(ConnectionString))
            {
                dbConnection.Open();
                using (SQLiteCommand updateCommand = new SQLiteCommand("UPDATE Research SET IsArchived = @IsArchived WHERE ResearchID = @ResearchID", dbConnection))
                {
                    updateCommand.Parameters.Add(new SQLiteParameter("@IsArchived", Convert.ToInt32(state)));
                    updateCommand.Parameters.Add(new SQLiteParameter("@ResearchID", researchId));
                    updateCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Opens a connection only for the duration of the lookup and delegates to the static
        /// overload, which does the reading.
        /// </summary>
        private Research getResearch(long researchId)
        {
            using (SQLiteConnection dbConnection = new SQLiteConnection(ConnectionString))
            {
                dbConnection.Open();
                return getResearch(researchId, dbConnection);
            }
        }

        /// <summary>
        /// Reads one research row on the caller's open connection. It returns null when nothing
        /// matches and the last row read when several do. The reader indexes follow the SELECT
        /// column order, and IsArchived is read as an integer and turned into a boolean.
        /// </summary>
        private static VR.Entities.Research getResearch(long researchId, SQLiteConnection DbConnection)
        {
            using (SQLiteCommand selectCommand = new SQLiteCommand("SELECT ResearchID, Name, Description, xWorkoutTemplate, xGroups, xExecutions, IsArchived FROM Research WHERE ResearchID = @ResearchID", DbConnection))
            {
                selectCommand.Parameters.Add(new SQLiteParameter("@ResearchID", researchId));
                using (SQLiteDataReader reader = selectCommand.ExecuteReader())
                {
                    Research result = null;
                    while (reader.Read())
                    {
                        result = new Research(
                            reader.GetInt64(0),
                            reader.GetString(1),
                            reader.GetString(2),
                            reader.GetString(3),
                            reader.GetString(4),
                            reader.GetString(5),
                            Convert.ToBoolean(reader.GetInt32(6)));
                    }
                    return result;
                }
            }
        }
    }
}
