/*
 * Exposes the offline server's service operations for training plans and patients, backed by a
 * local SQLite database with a new connection opened and closed on each call. Most public
 * operations follow one shape: validate the session outside the try block, call a private or
 * inherited helper, write an activity-log entry, and on any exception record the method name and
 * arguments through commitErrorMessage before rethrowing as a FaultException whose code carries
 * the exception message. The patient-panel operations instead check a protocol version and report
 * failures as XML rather than faults. Training-plan helpers derive an owner type from which of the
 * therapist and admin IDs is non-empty and use it to scope inserts and reads.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.VR.Entities;
using Evvanor.VR.Entities.Entities.Trade;
using Evvanor.VR.ServerServiceLibrary;
using Evvanor.VR.ServerServiceLibrary.Common;
using Evvanor.VR.Shared;
using Microsoft.WindowsAzure.Storage.Blob;
using SQLiteCommand = System.Data.SQLite.SQLiteCommand;
using SQLiteConnection = System.Data.SQLite.SQLiteConnection;
using SQLiteDataReader = System.Data.SQLite.SQLiteDataReader;
using SQLiteParameter = System.Data.SQLite.SQLiteParameter;
using SQLiteTransaction = System.Data.SQLite.SQLiteTransaction;

#endregion

namespace Evvanor.VR.OfflineServerLibrary
{
    public partial class OfflineServer : Server, IServer, IPatientPanelServer
    {
        #region Training Plan

        /// <summary>
        /// Saves a plan, with insert or update chosen by its ID in commitTrainingPlan, and returns
        /// its row ID. The session check sits outside the try, so a rejected session is not logged
        /// through commitErrorMessage here. The activity entry records the returned ID, so for a
        /// new plan it holds the newly assigned row ID.
        /// </summary>
        public int CommitTrainingPlan(TrainingPlan trainingPlan, string adminId, string therapistId,
            SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                int trainingId = this.commitTrainingPlan(trainingPlan, adminId, therapistId);
                this.TryInsertActivityLogMessage(sessionInfo, ActivityLogMessageType.TrainingPlanCommited,
                    "TrainingPlanTemplateID: " + trainingId.ToString());
                return trainingId;
            }
            catch(Exception exception)
            {
                // The plan body is logged when there is one; a null plan makes commitTrainingPlan
                // throw on trainingPlan.ID, and this guard logs null for it instead of throwing a
                // second time.
                this.commitErrorMessage(exception, "CommitTrainingPlan", 
                    (trainingPlan == null) ? null : trainingPlan.xBody, adminId, therapistId);
                // The exception object is not passed on: the client sees only its message, carried
                // as the fault code, with a null reason.
                throw new FaultException((string)null, new FaultCode(exception.Message));
            }
        }

        public void RemoveTrainingPlan(int trainingPlanID, string adminId, string therapistId, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                // The delete is keyed on the plan ID only; adminId and therapistId are used just
                // in the error log.
                this.removeTrainingPlan(trainingPlanID);
                this.TryInsertActivityLogMessage(sessionInfo, ActivityLogMessageType.TrainingPlanRemoved,
                    "TrainingPlanTemplateID: " + trainingPlanID.ToString());
            }
            catch (Exception exception)
            {
                this.commitErrorMessage(exception, "RemoveTrainingPlan", trainingPlanID.ToString(), adminId,
                    therapistId);
                throw new FaultException((string)null, new FaultCode(exception.Message));
            }
        }

        public TrainingPlan GetTrainingPlan(int trainingPlanID, string adminId, string therapistId, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                // Returns null, not a fault, when no plan with this ID belongs to the caller's
                // owner type (and, for a therapist, to that therapist).
                return this.getTrainingPlan(trainingPlanID, adminId, therapistId);
            }
            catch (Exception exception)
            {
                this.commitErrorMessage(exception, "GetTrainingPlan", trainingPlanID.ToString(), adminId, therapistId);
                throw new FaultException((string)null, new FaultCode(exception.Message));
            }
        }

        public ObservableCollection<TrainingPlan> GetTrainingPlans(string adminId, string therapistId, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                // Copies the list into the ObservableCollection the contract returns; an empty
                // result gives an empty collection.
                ObservableCollection<TrainingPlan> trainingPlans = new ObservableCollection<TrainingPlan>();

                foreach (TrainingPlan tp in this.getTrainingPlans(adminId, therapistId))
                {
                    trainingPlans.Add(tp);
                }

                return trainingPlans;
            }
            catch (Exception exception)
            {
                this.commitErrorMessage(exception, "GetTrainingPlans", adminId, therapistId);
                throw new FaultException((string)null, new FaultCode(exception.Message));
            }
        }

        /// <summary>
        /// Owner type precedence is therapist ID first, then admin ID, else assigned therapist.
        /// Only the empty string counts as absent, so a null ID is unequal to "" and counts as
        /// present; for example therapist "" with admin "a1" gives Admin.
        /// </summary>
        private int commitTrainingPlan(TrainingPlan trainingPlan, string adminStringId, string therapistStringId)
        {
            int userType = 0;

            if (therapistStringId != "")
            {
                userType = (int)OwnerTypeId.Therapist;
            }
            else if (adminStringId != "")
            {
                userType = (int)OwnerTypeId.Admin;
            }
            else
            {
                userType = (int)OwnerTypeId.AssignedTherapist;
            }

            // ID 0 marks an unsaved plan and takes the insert path; any other ID updates the row
            // with that ID.
            if (trainingPlan.ID == 0)
            {
                return this.commitNewTrainingPlan(trainingPlan, userType, therapistStringId);
            }
            else
            {
                return this.updateTrainingPlan(trainingPlan, userType, therapistStringId);
            }
        }

        /// <summary>
        /// Inserts the plan and selects its new row ID in one command text run on the same
        /// connection, so last_insert_rowid refers to this insert.
        /// </summary>
        private int commitNewTrainingPlan(TrainingPlan trainingPlan, int userType, string therapistStringId) 
        {
            var connection = new SQLiteConnection(this.ConnectionString);
            var cmd = new SQLiteCommand("INSERT INTO TrainingPlans (OwnerTypeID, TherapistStringID, xSummary, xBody) VALUES (@OwnerTypeID, @TherapistStringID, @xSummary, @xBody);" +
                                        "SELECT last_insert_rowid(); ",
                connection);
            cmd.Parameters.Add(new SQLiteParameter("@OwnerTypeID", userType));
            cmd.Parameters.Add(new SQLiteParameter("@TherapistStringID", therapistStringId));
            cmd.Parameters.Add(new SQLiteParameter("@xSummary", trainingPlan.xSummary));
            cmd.Parameters.Add(new SQLiteParameter("@xBody", trainingPlan.xBody));
            try
            {
                connection.Open();
                // ExecuteScalar returns the first column of the first row, here the
                // last_insert_rowid() value, which SQLite yields as a 64-bit integer; it must be
                // unboxed as long before narrowing to int. If nothing comes back, the plan keeps
                // ID 0, which is then returned.
                var id = cmd.ExecuteScalar();
                if (id != null)
                {
                    trainingPlan.ID = (int)((long)id);
                }
            }
            finally
            {
                // Closing in finally releases the connection even when Open or the insert throws;
                // the exception still propagates to the public wrapper.
                connection.Close();
            }

            return trainingPlan.ID;
        }

        /// <summary>
        /// Overwrites only the summary and body of the row with this ID; the owner type and
        /// therapist ID stored at insert time stay as they were. An ID with no row updates nothing
        /// and that ID is still returned.
        /// </summary>
        private int updateTrainingPlan(TrainingPlan trainingPlan, int userType, string therapistStringId)
        {
            var connection = new SQLiteConnection(this.ConnectionString);
            var cmd = new SQLiteCommand("UPDATE TrainingPlans SET xSummary = @xSummary, xBody = @xBody " +
                                        "WHERE TrainingPlanID = @TrainingPlanID",
                connection);
            cmd.Parameters.Add(new SQLiteParameter("@xSummary", trainingPlan.xSummary));
            cmd.Parameters.Add(new SQLiteParameter("@xBody", trainingPlan.xBody));
            cmd.Parameters.Add(new SQLiteParameter("@TrainingPlanID", trainingPlan.ID));
            try
            {
                connection.Open();
                cmd.ExecuteNonQuery();
            }
            finally
            {
                connection.Close();
            }

            return trainingPlan.ID;
        }

        /// <summary>
        /// Lists the plans visible to the caller: every plan of the derived owner type, narrowed to
        /// the given therapist ID when the owner type is Therapist.
        /// </summary>
        private List<TrainingPlan> getTrainingPlans(string adminStringId, string therapistStringId)
        {
            var connection = new SQLiteConnection(this.ConnectionString);
            List<TrainingPlan> trainingPlans = new List<TrainingPlan>();

            int userType = 0;
            string commandString = "";

            if (therapistStringId != "")
            {
                userType = (int)OwnerTypeId.Therapist;
            }
            else if (adminStringId != "")
            {
                userType = (int)OwnerTypeId.Admin;
            }
            else
            {
                userType = (int)OwnerTypeId.AssignedTherapist;
            }

            try
            {
                connection.Open();

                commandString = "SELECT TrainingPlanID, xSummary , xBody FROM TrainingPlans WHERE OwnerTypeID = @OwnerTypeID";
                // Only therapist-owned plans are filtered by therapist; for Admin and
                // AssignedTherapist every plan of that owner type is returned to any such caller.
                if (userType == (int)OwnerTypeId.Therapist)
                {
                    commandString = commandString + " AND TherapistStringID = @TherapistStringID";
                }

                var cmd = new SQLiteCommand(commandString, connection);
                cmd.Parameters.Add(new SQLiteParameter("@OwnerTypeID", userType));
                cmd.Parameters.Add(new SQLiteParameter("@TherapistStringID", therapistStringId));
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Columns are read by position in SELECT order: ID, summary, body; GetString
                    // expects text in both XML columns.
                    trainingPlans.Add(new TrainingPlan(reader.GetInt32(0), reader.GetString(1), reader.GetString(2)));
                }
            }
            finally
            {
                connection.Close();
            }

            return trainingPlans;
        }

        /// <summary>
        /// Same owner-type scoping as getTrainingPlans plus a match on the plan ID, so a plan
        /// stored under another owner type, or another therapist, comes back as null.
        /// </summary>
        private TrainingPlan getTrainingPlan(int trainingPlanID, string adminStringId, string therapistStringId)
        {
            var connection = new SQLiteConnection(this.ConnectionString);

            TrainingPlan trainingPlan = null;

            int userType = 0;
            string commandString = "";

            if (therapistStringId != "")
            {
                userType = (int)OwnerTypeId.Therapist;
            }
            else if (adminStringId != "")
            {
                userType = (int)OwnerTypeId.Admin;
            }
            else
            {
                userType = (int)OwnerTypeId.AssignedTherapist;
            }

            try
            {
                connection.Open();

                commandString = "SELECT TrainingPlanID, xSummary, xBody FROM TrainingPlans WHERE OwnerTypeID = @OwnerTypeID AND TrainingPlanID = @TrainingPlanID";


                if (userType == (int)OwnerTypeId.Therapist)
                {
                    commandString = commandString + " AND TherapistStringID = @TherapistStringID";
                }

                var cmd = new SQLiteCommand(commandString, connection);
                cmd.Parameters.Add(new SQLiteParameter("@TrainingPlanID", trainingPlanID));
                cmd.Parameters.Add(new SQLiteParameter("@OwnerTypeID", userType));
                cmd.Parameters.Add(new SQLiteParameter("@TherapistStringID", therapistStringId));
                SQLiteDataReader reader = cmd.ExecuteReader();
                // The loop keeps the last row it reads; if no row matches, trainingPlan stays null
                // and null is returned.
                while (reader.Read())
                {
                    trainingPlan = new TrainingPlan(reader.GetInt32(0), reader.GetString(1), reader.GetString(2));
                }
            }
            finally
            {
                connection.Close();
            }

            return trainingPlan;
        }

        /// <summary>
        /// Takes a long; the int from RemoveTrainingPlan widens implicitly. Deleting an ID that has
        /// no row is not an error.
        /// </summary>
        private void removeTrainingPlan(long trainingPlanID)
        {
            var connection = new SQLiteConnection(this.ConnectionString);

            try
            {
                var cmd = new SQLiteCommand("DELETE FROM TrainingPlans WHERE TrainingPlanID = @TrainingPlanID",
                    connection);
                cmd.Parameters.Add(new SQLiteParameter("@TrainingPlanID", trainingPlanID));

                connection.Open();
                cmd.ExecuteNonQuery();
            }
            finally
            {
                connection.Close();
            }
        }

        #endregion

        #region IServer

        /// <summary>
        /// Suspends (state true) or unsuspends (false) the patient and logs the matching activity
        /// type. It returns true on success; a failure becomes a fault, never false.
        /// </summary>
        public bool SetPatientSusepension(string adminID, string patientID, bool state, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                suspendPatient(patientID, state);
                TryInsertActivityLogMessageModifiedUser(sessionInfo,
                    state ? ActivityLogMessageType.PatientSuspended : ActivityLogMessageType.PatientUnsuspended,
                    patientID);
                return true;
            }
            catch (Exception exception)
            {
                commitErrorMessage(exception, "SetPatientSusepension", adminID, patientID, state.ToString());
                throw new FaultException((string)null, new FaultCode(exception.Message));
            }
        }

        /// <summary>
        /// Deserialises the patient from its string form and creates it under the assigned
        /// therapist; the ID logged is read from the patient after createPatient has run. The
        /// login, admin and therapist arguments only reach the error log.
        /// </summary>
        public void CreatePatient(string serializedPatient, string patientLoginRequested, string adminId,
            string therapistId, string assignedTherapistId, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                var patient = serializedPatient.FromString<Patient>();
                createPatient(patient, assignedTherapistId);
                TryInsertActivityLogMessageModifiedUser(sessionInfo, ActivityLogMessageType.PatientCreated, patient.ID);
            }
            catch (Exception exception)
            {
                commitErrorMessage(exception, "CreatePatient", serializedPatient, patientLoginRequested, adminId,
                    therapistId, assignedTherapistId);
                throw new FaultException((string)null, new FaultCode(exception.Message));
            }
        }

        /// <summary>
        /// The acceptances go to createPatient with the patient; one AgreementAcceptanceSaved entry
        /// per info is logged after the PatientCreated entry. A null collection throws at the
        /// Select and ends as a fault.
        /// </summary>
        public void CreatePatientWithAgreements(string serializedPatient, string patientLoginRequested,
            string adminId, string assignedTherapistId,
            IEnumerable<AgreementAcceptanceInfo> agreementAcceptanceInfos, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                var patient = serializedPatient.FromString<Patient>();
                createPatient(patient, assignedTherapistId, agreementAcceptanceInfos.Select(aai => aai.AgreementAcceptance));
                TryInsertActivityLogMessageModifiedUser(sessionInfo, ActivityLogMessageType.PatientCreated, patient.ID);
                foreach (var agreementAcceptanceInfo in agreementAcceptanceInfos)
                {
                    TryInsertActivityLogMessage(sessionInfo, ActivityLogMessageType.AgreementAcceptanceSaved,
                        agreementAcceptanceInfo.GetInfo());
                }
            }
            catch (Exception exception)
            {
                // Logged under the name CreatePatient, the same name the plain creation call uses.
                commitErrorMessage(exception, "CreatePatient", serializedPatient, patientLoginRequested, adminId,
                    assignedTherapistId);
                throw new FaultException((string)null, new FaultCode(exception.Message));
            }
        }

        #endregion

        #region IPatientPanelServer

        /// <summary>
        /// Patient-panel entry point: it runs no session check and returns failures as XML text
        /// instead of faults. A bad protocol version returns its error element at once, before
        /// anything is deserialised or written to the error log.
        /// </summary>
        public string CreatePatientFromPatientPanel(string serializedPatient,
            string patientLoginRequested, string adminId, string emailForGDPRInformation, string languageForGDPRInformation, int protocolVersion)
        {
            try
            {
                throwIfBadProtocolVersion(protocolVersion);
            }
            catch (EvvanorException exception)
            {

                return convertEvvanorExceptionToXElementException(exception).ToString();
            }

            try
            {
                var patient = serializedPatient.FromString<Patient>();
                // The owner ID is built from the admin ID, for example adminId "inst7" gives
                // "therapist@inst7"; the patient is created under it and the activity entry is
                // attributed to it as an AssignedTherapist user.
                string therapistStringId = "therapist" + "@" + adminId;
                createPatient(patient, therapistStringId);
                TryInsertActivityLogMessage(UserType.AssignedTherapist, therapistStringId,
                    ActivityLogMessageType.PatientCreated, patient.ID);
                // Success is signalled by a Data element holding true, serialised to a string.
                return new XElement("Data", true).ToString();
            }
            catch (EvvanorException exception)
            {
                // The e-mail and language arguments appear only here, in the error log; the
                // success path does not use them.
                commitErrorMessage(exception,
                    "CreatePatientFromPatientPanel(string serializedPatient, string patientLoginRequested, string adminId, bool sendGDPRInformationViaMail)",
                    serializedPatient, patientLoginRequested, adminId, emailForGDPRInformation, languageForGDPRInformation);
                // A domain exception keeps its own type in the returned error element.
                return convertEvvanorExceptionToXElementException(exception.Type).ToString();
            }
            catch (Exception exception)
            {
                commitErrorMessage(exception,
                    "CreatePatientFromPatientPanel(string serializedPatient, string patientLoginRequested, string adminId, bool sendGDPRInformationViaMail)",
                    serializedPatient, patientLoginRequested, adminId, emailForGDPRInformation, languageForGDPRInformation);
                // Any other exception is reported to the panel as InsertError, so its message is
                // not returned to the caller.
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.InsertError).ToString();
            }
        }

        /// <summary>
        /// Same flow as CreatePatientFromPatientPanel, but it returns XElement objects and also
        /// stores agreement acceptances parsed from the XML argument.
        /// </summary>
        public XElement CreatePatientWithAgreementsFromPatientPanel(string serializedPatient,
            string patientLoginRequested, string adminId,
            XElement agreementAcceptanceInfos, int protocolVersion)
        {
            try
            {
                throwIfBadProtocolVersion(protocolVersion);
            }
            catch (EvvanorException exception)
            {

                return convertEvvanorExceptionToXElementException(exception);
            }

            try
            {
                var patient = serializedPatient.FromString<Patient>();
                string therapistStringId = "therapist" + "@" + adminId;
                // Materialised into a list so the same parsed objects feed both createPatient and
                // the logging loop below.
                List<AgreementAcceptanceInfo> parsedAgreementAcceptanceInfos =
                    AgreementAcceptanceInfo.ParseCollection(agreementAcceptanceInfos).ToList();

                createPatient(patient, therapistStringId, parsedAgreementAcceptanceInfos.Select(aai => aai.AgreementAcceptance));

                // Unlike the string-returning variant, this entry uses UserType.Therapist, and
                // each agreement entry is attributed to the new patient's ID rather than to the
                // owner ID.
                TryInsertActivityLogMessage(UserType.Therapist, therapistStringId,
                    ActivityLogMessageType.PatientCreated, patient.ID);

                foreach (var agreementAcceptanceInfo in parsedAgreementAcceptanceInfos)
                {
                    TryInsertActivityLogMessage(UserType.Therapist, patient.ID,
                        ActivityLogMessageType.AgreementAcceptanceSaved, agreementAcceptanceInfo.GetInfo());
                }
                return new XElement("Data", true);
            }
            catch (EvvanorException exception)
            {
                commitErrorMessage(exception,
                    "CreatePatientFromPatientPanel(string serializedPatient, string patientLoginRequested, string adminId, string assignedTherapistId, IEnumerable<AgreementAcceptanceInfo> agreementAcceptanceInfos, int protocolVersion)",
                    serializedPatient, patientLoginRequested, adminId);
                return convertEvvanorExceptionToXElementException(exception.Type);
            }
            catch (Exception exception)
            {
                commitErrorMessage(exception,
                    "CreatePatientFromPatientPanel(string serializedPatient, string patientLoginRequested, string adminId, string assignedTherapistId, IEnumerable<AgreementAcceptanceInfo> agreementAcceptanceInfos, int protocolVersion)",
                    serializedPatient, patientLoginRequested, adminId);
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.InsertError);
            }
        }

        #endregion

        #region Patient Methods
        /// <summary>
        /// Clears the patient's flag as of the given time; no activity entry is written for it.
        /// </summary>
        public void DismissFlag(string patientId, string adminId, string therapistId, DateTime timeOfDismissing, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                dismissFlag(patientId, timeOfDismissing);
            }
            catch (Exception exception)
            {
                commitErrorMessage(exception, "DismissFlag", patientId, adminId, therapistId, timeOfDismissing.ToString());
                throw new FaultException((string)null, new FaultCode(exception.Message));
            }
        }

        public void UpdatePatient(string serializedPatient, string therapistId,
            string adminId, string assignedTherapistId, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                // The session is passed through to updatePatient; adminId and therapistId are used
                // only in the error log.
                updatePatient(serializedPatient, sessionInfo, assignedTherapistId);
            }
            catch (Exception exception)
            {
                commitErrorMessage(exception, "UpdatePatient", serializedPatient, therapistId, adminId,
                    assignedTherapistId);
                throw new FaultException((string)null, new FaultCode(exception.Message));
            }
        }

        /// <summary>
        /// A home instance has no admin, so the empty string is passed as the admin ID; this method
        /// itself runs no session check before delegating.
        /// </summary>
        public XElement UpdatePatientFromHomeInstance(string serializedPatient, SessionInfo sessionInfo)
        {
            return updatePatientFromPatientPanel(serializedPatient, string.Empty, sessionInfo);
        }

        public XElement UpdatePatientFromInstitutionalInstance(string serializedPatient, string adminId, SessionInfo sessionInfo)
        {
            return updatePatientFromPatientPanel(serializedPatient, adminId, sessionInfo);
        }

        public Patient GetPatient(string patientLogin, string adminID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                // Fails with NotPresent when the Sentinel check fails; because this is inside the
                // try, it is logged and returned as a fault like any other error.
                if (!performSentinelSecurityCheck()) throw new EvvanorException(EvvanorExceptionType.NotPresent);
                return getPatient(patientLogin);
            }
            catch (Exception exception)
            {
                commitErrorMessage(exception, "GetPatient", patientLogin, adminID);
                throw new FaultException((string)null, new FaultCode(exception.Message));
            }
        }

        /// <summary>
        /// The patient from just behind the Sentinel check of GetPatient.
        /// </summary>
        internal Patient getPatient(string patientLogin)
        {
            // Builds the patient from the full entity, then takes EncryptedInstitutionOnlyData
            // from the light entity, looked up by the ID of the patient just built.
            var patient = getPatientEntity(patientLogin).ConvertToPatient();
            patient.EncryptedInstitutionOnlyData =
                getPatientLightEntity(patient.ID).EncryptedInstitutionOnlyData;
            return patient;
        }

        public void UpdatePatientID(string offlinePatientId, string onlinePatientId, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                // Works as an upsert on the offline-to-online mapping: with no stored online ID
                // (null or empty) a new pair is saved, otherwise the existing pair is updated.
                if (String.IsNullOrEmpty(getAwaitingConvertedPatientOnlineId(offlinePatientId)))
                    saveAwaitingConvertedPatient(offlinePatientId, onlinePatientId);
                else
                    updateAwaitingConvertedPatient(offlinePatientId, onlinePatientId);
                TryInsertActivityLogMessage(sessionInfo, ActivityLogMessageType.UpdatedOfflinePatientId,
                    "OfflinePatientID: " + offlinePatientId + " OnlinePatientID: " + onlinePatientId);
            }
            catch (Exception exception)
            {
                commitErrorMessage(exception, "UpdatePatientID", offlinePatientId, onlinePatientId);
                throw new FaultException((string)null, new FaultCode(exception.Message));
            }
        }

        public PatientLight GetPatientLight(string adminID, string patientID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                // Returns the light record for the patient ID; the admin ID is used only for error
                // logging.
                return getPatientLightEntity(patientID);
            }
            catch (Exception exception)
            {
                commitErrorMessage(exception, "GetPatientLight", adminID, patientID);
                throw new FaultException((string)null, new FaultCode(exception.Message));
            }
        }

        public ObservableCollection<PatientLight> GetPatientLights(string adminID, string therapistID,
            bool includeSuspendedAccounts, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                // The Sentinel check runs only when the current tick count is even, so whether a
                // given call performs it depends on the moment it runs.
                if (DateTime.Now.Ticks % 2 == 0)
                {
                    if (!performSentinelSecurityCheck())
                        throw new EvvanorException(EvvanorExceptionType.NotPresent);
                }
                // The list from getPatientLights is copied into the ObservableCollection the
                // contract returns.
                return new ObservableCollection<PatientLight>(getPatientLights(includeSuspendedAccounts, therapistID));
            }
            catch (Exception exception)
            {
                commitErrorMessage(exception, "GetPatientLights", adminID, therapistID,
                    includeSuspendedAccounts.ToString());
                throw new FaultException((string)null, new FaultCode(exception.Message));
            }
        }

        public void AssignPatientForcedLoginToken(string patientId, Guid forcedLoginToken, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                // Stores the forced-login token; unlike the smartcard token below, no activity
                // entry is written.
                assignPatientForcedLoginToken(patientId, forcedLoginToken);
            }
            catch (Exception exception)
            {
                commitErrorMessage(exception, "AssignPatientForcedLoginToken", patientId, forcedLoginToken.ToString());
                throw new FaultException((string)null, new FaultCode(exception.Message));
            }
        }

        public void AssignPatientSmartcardToken(string patientId, Guid smartcardToken, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                assignPatientSmartcardToken(patientId, smartcardToken);
                TryInsertActivityLogMessageModifiedUser(sessionInfo, ActivityLogMessageType.AssignedPatientSmartcard, patientId);
            }
            catch (Exception exception)
            {
                commitErrorMessage(exception, "AssignPatientSmartcardToken", patientId, smartcardToken.ToString());
                throw new FaultException((string)null, new FaultCode(exception.Message));
            }
        }

        public void CreateOrUpdateLocalPatient(Patient patient, PatientLight patientLight, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                // A pending offline-to-online mapping for this online ID is applied first, so the
                // existence check below is made after any ID change it performs.
                var offlineId = this.getAwaitingConvertedPatientOfflineId(patient.ID);
                if (offlineId != null)
                    this.updatePatientID(offlineId, patient.ID);
                // No entity under this ID means a new local copy is created and logged as
                // PatientCreated; otherwise the copy is updated and logged as PatientEdited.
                if (this.getPatientEntity(patient.ID) == null)
                {
                    this.createPatientOfflineCopy(patient, patientLight);
                    this.TryInsertActivityLogMessageModifiedUser(sessionInfo,
                        ActivityLogMessageType.PatientCreated, patient.ID);
                }
                else
                {
                    this.updatePatientOfflineCopy(patient, patientLight);
                    this.TryInsertActivityLogMessageModifiedUser(sessionInfo,
                        ActivityLogMessageType.PatientEdited, patient.ID);
                }
            }
            catch (Exception exception)
            {
                // Each argument is serialised only when non-null, so a null patient or light
                // record is logged as null instead of failing inside the handler.
                commitErrorMessage(exception, "CreateOrUpdateLocalPatient",
                    patient == null ? null : patient.SerializeToString(), patientLight == null ? null : patientLight.SerializeToString());
                throw new FaultException((string)null, new FaultCode(exception.Message));
            }
        }

        public void AssignPatientSockInfo(string sockInfo, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                // The patient is taken from the session's user ID, not from an argument, so the
                // call sets sock info only on the session user's own record.
                assignPatientSockInfo(sessionInfo.UserId, sockInfo);
            }
            catch (Exception exception)
            {
                commitErrorMessage(exception, "AssignPatientSockInfo(string sockInfo, SessionInfo sessionInfo)", sockInfo);
                throw new FaultException((string)null, new FaultCode(exception.Message));
            }
        }

        public XElement GetPatientSockInfo(SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                // Reads the session user's patient record; the ip attribute is added only when
                // sock info is stored, while the puzzle-answer attribute is added on every call.
                var sockInfo = getPatientEntity(sessionInfo.UserId).SockInfo;
                var element = new XElement("SockInfo");
                if (sockInfo != null) element.Add(new XAttribute("ip", sockInfo));
                element.Add(GetPuzzleAnswerAttribute(sessionInfo));
                return element;
            }
            catch (Exception exception)
            {
                commitErrorMessage(exception, "GetPatientSockInfo(SessionInfo sessionInfo)");
                throw new FaultException((string)null, new FaultCode(exception.Message));
            }
        }

        #endregion
    }
}
