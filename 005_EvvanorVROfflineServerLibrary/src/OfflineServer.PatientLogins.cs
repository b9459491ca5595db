/*
 * Handles patient logins, password changes, patient panel updates and the SQLite storage of
 * patient rows for the offline server. Each public entry point first checks the protocol version,
 * and the session where one is passed, and only then calls the private database helpers. Most
 * helpers open their own SQLiteConnection from ConnectionString, while the overloads that take a
 * connection run on the caller's. Failures go to commitErrorMessage and come back as an XElement
 * error answer, except smartphone login, which throws a FaultException. Offline patient IDs are
 * mapped to online IDs through AwaitingConvertedPatients, and updatePatientID later rewrites the
 * ID across the tables in one transaction.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.Entities;
using Evvanor.VR.ServerServiceLibrary;
using Evvanor.VR.ServerServiceLibrary.Common;
using Evvanor.VR.ServerServiceLibrary.Entities;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Xml.Linq;
using System.ServiceModel;

namespace Evvanor.VR.OfflineServerLibrary
{
    public partial class OfflineServer : Server, IServer, IPatientPanelServer
    {
        #region PATIENTS METHODS

        /// <summary>
        /// Password login for the smartphone client. Errors are thrown as FaultException to the
        /// service caller instead of being returned as XElement answers.
        /// </summary>
        public Patient LoginPatientSmartphone(string login, string password, int protocolVersion)
        {
            // This check sits outside the try, so whatever it throws reaches the caller as-is and
            // misses the conversions below.
            throwIfBadProtocolVersion(protocolVersion);

            try
            {
                return loginUserByPassword(UserType.PATIENT, login, password) as Patient;
            }
            catch (EvvanorException evvanorException) when (evvanorException.Type == EvvanorExceptionType.ERR_AUTHENTICATION_FAILED)
            {
                // A failed authentication is converted but not passed to commitErrorMessage. The
                // filtered catch comes first, so this case never falls into the general
                // EvvanorException branch below.
                throw convertEvvanorExceptionToFaultException(evvanorException);
            }
            catch (EvvanorException evvanorException)
            {
                // Any other EvvanorException is reported with the login name before it is
                // converted.
                commitErrorMessage(evvanorException, "LoginPatientSmartphone(string login, string password, string token)",login);
                throw convertEvvanorExceptionToFaultException(evvanorException);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "LoginPatientSmartphone(string login, string password, string token)",login);
                // For non-Evvanor exceptions the fault has a null reason, and the exception
                // message is used as the fault code name.
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// Institutional password login. Every failure, including a bad protocol version, comes
        /// back as an XElement error answer and nothing is thrown.
        /// </summary>
        public XElement LoginPatientInstitutional(string login, string password, string adminId, int protocolVersion)
        {
            try
            {
                throwIfBadProtocolVersion(protocolVersion);
            }
            catch (EvvanorException evvanorException)
            {
                return convertEvvanorExceptionToXElementException(evvanorException);
            }
            try
            {
                // The login result is cast with as, so a result that is not a Patient reaches
                // ToXElement as null.
                return Serialization.ToXElement<Patient>(loginUserByPassword(UserType.PATIENT, login, password) as Patient);
            }
            catch (EvvanorException evvanorException) when (evvanorException.Type == EvvanorExceptionType.ERR_AUTHENTICATION_FAILED)
            {
                // An authentication failure is rebuilt from its type alone and is not reported,
                // which matches the smartphone path.
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.ERR_AUTHENTICATION_FAILED);
            }
            catch (EvvanorException evvanorException)
            {
                commitErrorMessage(evvanorException, "LoginPatientInstitutional",login);
                return convertEvvanorExceptionToXElementException(evvanorException.Type);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "LoginPatientInstitutional",login);
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.ERR_UNHANDLED_ERROR);
            }
        }

        /// <summary>
        /// Verifies the old password, stores the new one, and answers with a Data element of "true"
        /// that carries the puzzle answer attribute for the session.
        /// </summary>
        public XElement ChangePatientPassword(string oldPassword, string newPassword, SessionInfo sessionInfo)
        {
            try
            {
                // Session validity is checked before the protocol version, and both are checked
                // before any database access.
                throwIfBadUserSession(sessionInfo);
                throwIfBadProtocolVersion(sessionInfo.ProtocolVer);
            }
            catch (EvvanorException evvanorException)
            {
                return convertEvvanorExceptionToXElementException(evvanorException);
            }

            try
            {
                var patientEntity = getPatientEntity(sessionInfo.UserId);
                // A wrong old password returns ERR_WRONG_PASSWORD without changing anything and
                // without reporting an error.
                if (patientEntity.IsThisPasswordMine(oldPassword) == false)
                {
                    return convertEvvanorExceptionToXElementException(EvvanorExceptionType.ERR_WRONG_PASSWORD);
                }

                changeUserPassword(patientEntity, UserType.PATIENT, newPassword);
                XElement passedAnswer = new XElement("Data", "true");
                passedAnswer.Add(GetPuzzleAnswerAttribute(sessionInfo));
                // The activity log entry is written only after changeUserPassword returns. If the
                // change throws, no log entry is made and the caller gets ERR_UNHANDLED_ERROR.
                TryInsertActivityLogMessageModifiedUser(sessionInfo, ActivityLogMessageType.MODIFIED_PATIENT_PASSWORD, sessionInfo.UserId);
                return passedAnswer;
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "ChangePatientPassword", sessionInfo.UserId);
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.ERR_UNHANDLED_ERROR);
            }
        }

        /// <summary>
        /// Logs a patient in with a forced-login token instead of a password. On success it returns
        /// the serialized Patient produced by finalizeLoginUser.
        /// </summary>
        public XElement ForcedLogin(string patientId, string adminId, Guid forcedLoginToken, int protocolVersion)
        {
            try
            {
                throwIfBadProtocolVersion(protocolVersion);
            }
            catch (EvvanorException evvanorException)
            {
                return convertEvvanorExceptionToXElementException(evvanorException);
            }

            try
            {
                var patient = getPatientEntity(patientId);
                // An unknown patient and a token that does not match raise the same error type, so
                // the answer does not tell the two cases apart.
                if (patient == null || patient.IsThisForcedLoginTokenMine(forcedLoginToken) == false)
                {
                    throw new EvvanorException(EvvanorExceptionType.ERR_ADMIN_ID_IS_NOT_EXISTS);
                }
                // Reached only when the patient row exists and the token matches it.
                return Serialization.ToXElement<Patient>(finalizeLoginUser(patient) as Patient);
            }
            catch (EvvanorException ex)
            {
                commitErrorMessage(ex, "ForcedLogin", patientId, forcedLoginToken.ToString());
                return convertEvvanorExceptionToXElementException(ex.Type);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "ForcedLogin", patientId, forcedLoginToken.ToString());
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.ERR_UNHANDLED_ERROR);
            }
        }

        /// <summary>
        /// Writes an EndPoint attribute onto one PatientPanelInstance inside the admin's
        /// subscription XML, then saves the whole document back.
        /// </summary>
        public XElement SetInstanceTrainingRoomEndPoint(string adminId, Guid instanceId, string endPoint, int protocolVersion)
        {
            try
            {
                throwIfBadProtocolVersion(protocolVersion);
            }
            catch (EvvanorException evvanorException)
            {
                return convertEvvanorExceptionToXElementException(evvanorException);
            }

            try
            {
                XElement xAdminSubscription = XElement.Parse(getAdminEntity(adminId).xSubscription);
                // The match is an exact string comparison with Guid.ToString(), which gives
                // lowercase hyphenated text. A GlobalId stored in uppercase or in braces would not
                // match. If the PatientPanelInstances element is missing, Elements is called on
                // null, and the general catch turns that into ERR_UNHANDLED_ERROR.
                XElement patientPanelInstance = xAdminSubscription.Element("PatientPanelInstances").Elements("PatientPanelInstance")
                                                                  .FirstOrDefault(e => ((string)e.Attribute("GlobalId")) == instanceId.ToString());
                // No instance with that GlobalId gives ERR_WRONG_INSTANCE_ID, and the subscription
                // is left unchanged.
                if (patientPanelInstance == null)
                {
                    throw new EvvanorException(EvvanorExceptionType.ERR_WRONG_INSTANCE_ID);
                }
                // SetAttributeValue adds the attribute or replaces it. A null endPoint removes the
                // attribute instead.
                patientPanelInstance.SetAttributeValue("EndPoint", endPoint);
                // The whole subscription is serialized and stored again, not just the changed
                // instance.
                updateAdminSubscription(adminId, xAdminSubscription.ToString());
                return new XElement("Data", "true");
            }
            catch (EvvanorException ex)
            {
                commitErrorMessage(ex, "SetInstanceTrainingRoomEndPoint(string adminId, Guid instanceId, string endPoint, int protocolVersion)"
                                     , adminId.ToString(), instanceId.ToString(), endPoint);
                return convertEvvanorExceptionToXElementException(ex.Type);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "SetInstanceTrainingRoomEndPoint(string adminId, Guid instanceId, string endPoint, int protocolVersion)"
                                     , adminId.ToString(), instanceId.ToString(), endPoint);
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.ERR_UNHANDLED_ERROR);
            }
        }

        /// <summary>
        /// Smartcard login. It follows the same steps as ForcedLogin but checks the patient's
        /// smartcard token.
        /// </summary>
        public XElement LoginPatientBySmartcard(string patientId, string adminId, Guid smartCardToken, int protocolVersion)
        {
            try
            {
                throwIfBadProtocolVersion(protocolVersion);
            }
            catch (EvvanorException evvanorException)
            {
                return convertEvvanorExceptionToXElementException(evvanorException);
            }

            try
            {
                var patientEntity = getPatientEntity(patientId);
                // As in ForcedLogin, a missing patient and a token that does not match give the
                // same error type.
                if (patientEntity == null || patientEntity.IsThisSmartCardTokenMine(smartCardToken) == false)
                {
                    throw new EvvanorException(EvvanorExceptionType.ERR_ADMIN_ID_IS_NOT_EXISTS);
                }
                return Serialization.ToXElement<Patient>(finalizeLoginUser(patientEntity) as Patient);
            }
            catch (EvvanorException ex)
            {
                commitErrorMessage(ex, "LoginPatientBySmartcard", patientId.ToString(), smartCardToken.ToString());
                return convertEvvanorExceptionToXElementException(ex.Type);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "LoginPatientBySmartcard", patientId.ToString(), smartCardToken.ToString());
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.ERR_UNHANDLED_ERROR);
            }
        }

        #endregion

        #region SHARES METHODS

        /// <summary>
        /// Settings are kept in the xSettings column as XML text. The XElement is flattened with
        /// ToString before it is stored.
        /// </summary>
        protected override void UpdatePatientSettingsMethod(string patientId, XElement xNewSettings)
        {
            updatePatientSettings(patientId, xNewSettings.ToString());
        }
        protected override XElement GetPatientSettingsMethod(string patientId)
        {
            // The stored text must be well-formed XML. An empty or malformed value makes
            // XElement.Parse throw an XmlException.
            return XElement.Parse(getPatientSettings(patientId));
        }

        #endregion

        #region Patient Panel Methods

        /// <summary>
        /// Applies a serialized Patient sent from the patient panel after the session and protocol
        /// checks. It answers with the standard patient panel success element or with an XElement
        /// error.
        /// </summary>
        private XElement updatePatientFromPatientPanel(string serializedPatient, string adminId, SessionInfo sessionInfo)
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
                // updatePatient can fail while deserializing, while writing to the database, or
                // while logging. Each failure is reported together with the serialized payload and
                // the admin ID.
                updatePatient(serializedPatient, sessionInfo);
                return GetStandardSuccessAnswerForPatientPanel(sessionInfo);
            }
            catch (EvvanorException evvanorException)
            {
                commitErrorMessage(evvanorException, "UpdatePatientFromPatientPanel(string serializedPatient, string adminId, SessionInfo sessionInfo)", evvanorException.ToString(), serializedPatient, adminId);
                return convertEvvanorExceptionToXElementException(evvanorException);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "UpdatePatient(string serializedPatient, string adminId, SessionInfo sessionInfo)", ex.ToString(), serializedPatient, adminId);
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.ERR_UNHANDLED_ERROR);
            }
        }


        #endregion

        #region Database Methods

        #region patient

        /// <summary>
        /// Loads one PATIENTS row into a PatientEntity. It returns null when no row has the given
        /// ID. A SQLiteException is reported and rethrown as ERR_TABLE_ENTITES_MISSING.
        /// </summary>
        private PatientEntity getPatientEntity(string patientStringID)
        {
            PatientEntity patient = null;
            using (var dbConnect = new SQLiteConnection(ConnectionString))
            {
                // The entity is created before the query runs, but the HasRows check below returns
                // null, not this empty object, when nothing matches.
                patient = new PatientEntity();
                try
                {
                    dbConnect.Open();

                    using (var cmd = new SQLiteCommand(@"SELECT 
                            PatientStringID, 
                            PasswordHash, 
                            PasswordSalt, 
                            LoginToken, 
                            LastMessageRecivedTime, 
                            LastTimeMessageReadByPatient, 
                            xSettings, 
                            SmartcardToken, 
                            IsPasswordChangeReminderEnabled, 
                            PasswordChangeReminderTimeSpanInDays, 
                            LastTimePasswordChanged,
                            EncryptedPatientOnlyData,
                            EncryptedSharedData,
                            Sockinfo,
                            Agreements
                        FROM PATIENTS WHERE PatientStringID = @ID", dbConnect))
                    {
                        cmd.Parameters.Add(new SQLiteParameter("@ID", patientStringID));
                        using (var reader = cmd.ExecuteReader())
                        {
                            // Returning here still disposes the reader, the command and the
                            // connection through their using blocks.
                            if (!reader.HasRows)
                                return null;
                            // If several rows shared the ID, each read would overwrite the fields
                            // and the last row would win.
                            while (reader.Read())
                            {
                                patient.PartitionKey = reader.IsDBNull(0) ? string.Empty : reader.GetString(0);
                                patient.PasswordHash = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
                                patient.PasswordSalt = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
                                // A NULL or empty token becomes a default Guid. A non-empty value
                                // that is not a GUID string makes the Guid constructor throw
                                // FormatException, which is not a SQLiteException and so passes
                                // the catch below.
                                patient.ForcedLoginToken = !reader.IsDBNull(3) && !string.IsNullOrEmpty(reader.GetString(3)) ? new Guid(reader.GetString(3)) : new Guid();
                                patient.LastTimeMessageRecived = reader.GetDateTime(4);
                                patient.LastTimeMessageRead = reader.GetDateTime(5);
                                patient.xSettings = reader.IsDBNull(6) ? string.Empty : reader.GetString(6);
                                var tempToken = reader.IsDBNull(7) ? "" : reader.GetString(7);
                                patient.SmartCardToken = !string.IsNullOrEmpty(tempToken) ? new Guid(tempToken) : new Guid();
                                // A NULL reminder flag reads as false, and a NULL interval below
                                // reads as 0 days.
                                patient.IsPasswordChangeReminderEnabled = !reader.IsDBNull(8) && reader.GetBoolean(8);
                                patient.PasswordChangeReminderTimeSpanInDays = reader.IsDBNull(9) ? 0 : reader.GetInt32(9);
                                // A NULL last-change time becomes DateTime.MinValue.
                                patient.LastTimePasswordChanged = reader.IsDBNull(10) ? DateTime.MinValue : reader.GetDateTime(10);
                                patient.EncryptedPatientOnlyData = reader.IsDBNull(11) ? string.Empty : reader.GetString(11);
                                patient.EncryptedSharedData = reader.IsDBNull(12) ? string.Empty : reader.GetString(12);
                                patient.SockInfo = reader.IsDBNull(13) ? string.Empty : reader.GetString(13);
                                patient.Agreements = reader.IsDBNull(14) ? string.Empty : reader.GetString(14);
                            }
                        }
                    }
                }
                catch (SQLiteException ex)
                {
                    commitErrorMessage(ex, "getPatientEntity", patientStringID);
                    // The SQL error detail goes only to commitErrorMessage. The caller sees just
                    // the generic table error type.
                    throw new EvvanorException(EvvanorExceptionType.ERR_TABLE_ENTITES_MISSING);
                }
            }
            return patient;
        }

        /// <summary>
        /// Returns PatientLight rows, optionally without suspended accounts and optionally limited
        /// to one assigned therapist. Rows that fail to map are skipped.
        /// </summary>
        internal List<PatientLight> getPatientLights(bool includeSuspendedAccounts, string assignedTherapistStringId)
        {
            using (var DbConnect = new SQLiteConnection(ConnectionString))
            {
                DbConnect.Open();
                var patients = new List<PatientLight>();
                string sqlStatement = @"SELECT 
                                  " + GetPatientLightFields() + @" 
                                  FROM PATIENTS";
                // Worked example: with includeSuspendedAccounts false and therapist "T1", the SQL
                // ends in WHERE IsSuspended = @IsSuspended AND AssignedTherapistStringID =
                // @AssignedTherapistStringID. With true and an empty string, there is no WHERE
                // clause and every row is returned.
                if (includeSuspendedAccounts == false)
                {
                    sqlStatement += @" WHERE IsSuspended = @IsSuspended";
                    // Only string.Empty counts as "no therapist filter". A null ID adds the filter
                    // with a NULL parameter, and an SQL equality with NULL matches no row.
                    if (assignedTherapistStringId != string.Empty)
                    {
                        sqlStatement += @" AND AssignedTherapistStringID = @AssignedTherapistStringID";
                    }
                }
                else
                {
                    if (assignedTherapistStringId != string.Empty)
                    {
                        sqlStatement += @" WHERE AssignedTherapistStringID = @AssignedTherapistStringID";
                    }
                }
                using (var cmd = new SQLiteCommand(sqlStatement, DbConnect))
                {
                    // Both parameters are bound whatever filters the statement contains.
                    // IsSuspended is compared with the text "0".
                    cmd.Parameters.Add(new SQLiteParameter("@IsSuspended", "0"));
                    cmd.Parameters.Add(new SQLiteParameter("@AssignedTherapistStringID", assignedTherapistStringId));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var patientLight = new PatientLight();
                            // A row that throws while mapping is reported with whatever ID it
                            // already had and is left out. The loop then goes on with the next
                            // row.
                            try
                            {
                                AssignValuesToPatientLight(patientLight, reader);
                                patients.Add(patientLight);
                            }
                            catch (Exception ex)
                            {
                                commitErrorMessage(ex, "PatientLight creation execute reader", patientLight.ID);
                            }
                        }
                        return patients;
                    }
                }
            }
        }

        /// <summary>
        /// Deserializes a Patient, clears its null fields, writes it to PATIENTS, then adds a
        /// modified-patient activity log entry.
        /// </summary>
        private void updatePatient(string serializedPatient, SessionInfo sessionInfo, string assignedTherapistId = "")
        {
            var patient = Serialization.FromString<Patient>(serializedPatient);
            patient.EliminateNullFields();


            // With no therapist ID given, the patient's current therapist is looked up, so the
            // UPDATE below keeps it rather than blanking it.
            var patientAssignedTherapistStringId = string.IsNullOrEmpty(assignedTherapistId) ? getPatientAssignedTherapistID(patient.ID) : assignedTherapistId;

            performUpdatePatientDatabaseOperation(patient, patientAssignedTherapistStringId);

            // Runs only after the database write succeeds. Any exception before this point means
            // no log entry is made.
            TryInsertActivityLogMessageModifiedUser(sessionInfo, ActivityLogMessageType.MODIFIED_PATIENT, patient.ID);
        }

        /// <summary>
        /// Overwrites the panel-editable columns of one patient row. It leaves password, tokens,
        /// suspension, Sockinfo and Agreements untouched.
        /// </summary>
        private void performUpdatePatientDatabaseOperation(Patient patient, string assignedTherapistStringID)
        {
            using (var DbConnect = new SQLiteConnection(ConnectionString))
            {
                DbConnect.Open();
                using (var cmd = new SQLiteCommand(@"UPDATE PATIENTS SET 
                        AssignedTherapistStringID = @AssignedTherapistStringID, 
                        xSettings = @xSettings, 
                        IsPasswordChangeReminderEnabled = @IsPasswordChangeReminderEnabled, 
                        PasswordChangeReminderTimeSpanInDays = @PasswordChangeReminderTimeSpanInDays,
                        EncryptedPatientOnlyData = @EncryptedPatientOnlyData,
                        EncryptedInstitutionOnlyData = @EncryptedInstitutionOnlyData,
                        EncryptedSharedData = @EncryptedSharedData
                    WHERE PatientStringID = @PatientStringID", DbConnect))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@PatientStringID", patient.ID));
                    cmd.Parameters.Add(new SQLiteParameter("@AssignedTherapistStringID", assignedTherapistStringID));
                    cmd.Parameters.Add(new SQLiteParameter("@xSettings", patient.xSettings));
                    cmd.Parameters.Add(new SQLiteParameter("@IsPasswordChangeReminderEnabled", patient.IsPasswordChangeReminderEnabled));
                    cmd.Parameters.Add(new SQLiteParameter("@PasswordChangeReminderTimeSpanInDays", patient.PasswordChangeReminderTimeSpanInDays));
                    cmd.Parameters.Add(new SQLiteParameter("@EncryptedPatientOnlyData", patient.EncryptedPatientOnlyData));
                    cmd.Parameters.Add(new SQLiteParameter("@EncryptedInstitutionOnlyData", patient.EncryptedInstitutionOnlyData));
                    cmd.Parameters.Add(new SQLiteParameter("@EncryptedSharedData", patient.EncryptedSharedData));
                    // The affected-row count is not checked, so an unknown PatientStringID updates
                    // nothing and raises no error.
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Opens its own connection for callers that don't already hold one.
        /// </summary>
        private void updatePatientSettings(string patientId, string xPatientSettings)
        {
            using (var DbConnect = new SQLiteConnection(ConnectionString))
            {
                DbConnect.Open();
                updatePatientSettings(patientId, xPatientSettings, DbConnect);
            }
        }


        /// <summary>
        /// Runs on a connection the caller has already opened and still owns, so several writes can
        /// share it.
        /// </summary>
        private void updatePatientSettings(string patientId, string xPatientSettings, SQLiteConnection DbConnect)
        {
            using (var cmd = new SQLiteCommand("UPDATE PATIENTS SET xSettings = @xSettings WHERE PatientStringID = @PatientStringID", DbConnect))
            {
                cmd.Parameters.Add(new SQLiteParameter("@PatientStringID", patientId));
                cmd.Parameters.Add(new SQLiteParameter("@xSettings", xPatientSettings));
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (SQLiteException ex)
                {
                    commitErrorMessage(ex, "updatePatientSettings", patientId, xPatientSettings);
                    // SQLite failures are reported with the settings text and surface as
                    // ERR_TABLE_ENTITES_MISSING.
                    throw new EvvanorException(EvvanorExceptionType.ERR_TABLE_ENTITES_MISSING);
                }
            }
        }

        #endregion



        #region Workouts

        /// <summary>
        /// Sets LastWorkoutTime on a caller-owned, already open connection. This method neither
        /// opens nor disposes that connection.
        /// </summary>
        private void updateLastWorkoutTime(string patientStirngID, DateTime lastWorkoutTime, SQLiteConnection DbConnect)
        {
            using (var cmd = new SQLiteCommand("UPDATE PATIENTS SET LastWorkoutTime = @LastWorkoutTime WHERE PatientStringID = @PatientStringID", DbConnect))
            {
                cmd.Parameters.Add(new SQLiteParameter("@PatientStringID", patientStirngID));
                cmd.Parameters.Add(new SQLiteParameter("@LastWorkoutTime", lastWorkoutTime));
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (SQLiteException ex)
                {
                    // The time is written to the report in the "u" universal sortable format, for
                    // example 2000-01-02 03:04:05Z.
                    commitErrorMessage(ex, "updateLastWorkoutTime", patientStirngID, lastWorkoutTime.ToString("u"));
                    throw new EvvanorException(EvvanorExceptionType.ERR_TABLE_ENTITES_MISSING);
                }
            }
        }

        #endregion
        #region OfflineDatabase from Cloud
        /// <summary>
        /// Overwrites the offline PATIENTS row with cloud data, including password hash and salt,
        /// suspension state, Sockinfo and Agreements.
        /// </summary>
        private void updatePatientOfflineCopy(Patient patient, PatientLight patientLight)
        {
            using (var DbConnect = new SQLiteConnection(ConnectionString))
            {
                DbConnect.Open();
                // The patient's AdditionalInfo is turned into an XElement once and then passed to
                // the parameter-binding helper.
                XElement xUserAdditionalInfo = getUserAdditionalInfo(patient.AdditionalInfo);
                using (var cmd = new SQLiteCommand(@"UPDATE PATIENTS SET 
                        CreationTime = @CreationTime, 
                        PasswordHash = @PasswordHash, 
                        PasswordSalt = @PasswordSalt, 
                        AssignedTherapistStringID = @AssignedTherapistStringID, 
                        IsSuspended = @IsSuspended, 
                        xSettings = @xSettings, 
                        IsPasswordChangeReminderEnabled = @IsPasswordChangeReminderEnabled, 
                        PasswordChangeReminderTimeSpanInDays = @PasswordChangeReminderTimeSpanInDays, 
                        LastTimePasswordChanged = @LastTimePasswordChanged,
                        EncryptedPatientOnlyData = @EncryptedPatientOnlyData,
                        EncryptedInstitutionOnlyData = @EncryptedInstitutionOnlyData,
                        EncryptedSharedData = @EncryptedSharedData,
                        Sockinfo = @SockInfo,
                        Agreements = @Agreements
                    WHERE PatientStringID = @PatientStringID", DbConnect))
                {
                    // Binds the statement's parameters from patientLight, patient and the parsed
                    // additional info. No parameter is added here directly.
                    CopyValuesForSharedOnlineAndOfflinePatientsFields(cmd, patientLight, patient, xUserAdditionalInfo);

                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Awaiting converted patients

        /// <summary>
        /// Renames a patient from its offline ID to its online ID in every listed table and in the
        /// pending therapist tasks, then removes the pending mapping row. All of this happens in
        /// one transaction.
        /// </summary>
        private void updatePatientID(string offlinePatientId, string onlinePatientId)
        {
            using (var DbConnect = new SQLiteConnection(ConnectionString))
            {
                DbConnect.Open();
                // SQLite transactions belong to the connection, so every command and helper below
                // that uses DbConnect runs inside this one.
                using (var transaction = DbConnect.BeginTransaction())
                {
                    try
                    {
                        // One command carries several statements that run in order. The last one
                        // deletes the AwaitingConvertedPatients row, which commits or rolls back
                        // together with the renames.
                        using (var cmdUpdateIds = new SQLiteCommand(@"UPDATE Patients SET PatientStringID = @OnlinePatientStringID WHERE PatientStringID = @OfflinePatientStringID;
                                                                UPDATE Workouts SET PatientStringID = @OnlinePatientStringID WHERE PatientStringID = @OfflinePatientStringID;
                                                                UPDATE ResearchMember SET PatientID = @OnlinePatientStringID WHERE PatientID = @OfflinePatientStringID;
                                                                UPDATE ResearchWorkoutSummary SET PatientStringID = @OnlinePatientStringID WHERE PatientStringID = @OfflinePatientStringID;
                                                                UPDATE Notes SET PatientStringID = @OnlinePatientStringID WHERE PatientStringID = @OfflinePatientStringID;
                                                                UPDATE Messages SET PatientStringID = @OnlinePatientStringID WHERE PatientStringID = @OfflinePatientStringID;
                                                                DELETE FROM AwaitingConvertedPatients WHERE OfflinePatientStringID = @OfflinePatientStringID", DbConnect))
                        {
                            cmdUpdateIds.Parameters.Add(new SQLiteParameter("@OnlinePatientStringID", onlinePatientId));
                            cmdUpdateIds.Parameters.Add(new SQLiteParameter("@OfflinePatientStringID", offlinePatientId));
                            cmdUpdateIds.ExecuteNonQuery();
                        }
                        // Unfinished tasks are read on the same connection, so they are read
                        // inside the same open transaction.
                        var tasks = getUnfinishedTherapistTasks(DbConnect);
                        foreach (var t in tasks)
                        {
                            var xTask = XElement.Parse(t.xData);
                            // Only tasks whose xData has a PatientId attribute equal to the
                            // offline ID are rewritten. For example, PatientId="off-1" becomes
                            // "on-1" and the task is saved.
                            if (xTask.Attribute("PatientId") != null &&
                                xTask.Attribute("PatientId").Value == offlinePatientId)
                            {
                                xTask.Attribute("PatientId").SetValue(onlinePatientId);
                                t.xData = xTask.ToString();
                                updateTherapistTask(t, DbConnect);
                            }
                        }


                        // Commit happens only after every rename and task update has succeeded.
                        transaction.Commit();
                    }
                    catch
                    {
                        // Any failure, including malformed task XML from XElement.Parse, undoes
                        // all the renames before the exception is rethrown.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Records a pending offline-to-online ID pair. Each call inserts a new row.
        /// </summary>
        private void saveAwaitingConvertedPatient(string offlinePatientId, string onlinePatientId)
        {
            using (var DbConnect = new SQLiteConnection(ConnectionString))
            {
                DbConnect.Open();
                using (var cmd = new SQLiteCommand("INSERT INTO AwaitingConvertedPatients (OfflinePatientStringID, OnlinePatientStringID) VALUES (@OfflinePatientStringID, @OnlinePatientStringID)", DbConnect))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@OfflinePatientStringID", offlinePatientId));
                    cmd.Parameters.Add(new SQLiteParameter("@OnlinePatientStringID", onlinePatientId));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Changes the online ID recorded for an offline patient already waiting for conversion. A
        /// missing row is not an error and nothing changes.
        /// </summary>
        private void updateAwaitingConvertedPatient(string offlinePatientId, string onlinePatientId)
        {
            using (var DbConnect = new SQLiteConnection(ConnectionString))
            {
                DbConnect.Open();
                using (var cmd = new SQLiteCommand("UPDATE AwaitingConvertedPatients SET OnlinePatientStringID = @OnlinePatientStringID WHERE OfflinePatientStringID = @OfflinePatientStringID", DbConnect))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@OfflinePatientStringID", offlinePatientId));
                    cmd.Parameters.Add(new SQLiteParameter("@OnlinePatientStringID", onlinePatientId));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Looks up the offline ID waiting to become the given online ID. ExecuteScalar gives null
        /// when no row matches, so the method returns null in that case.
        /// </summary>
        private string getAwaitingConvertedPatientOfflineId(string onlinePatientId)
        {
            using (var DbConnect = new SQLiteConnection(ConnectionString))
            {
                DbConnect.Open();
                using (var cmd = new SQLiteCommand("SELECT OfflinePatientStringID FROM AwaitingConvertedPatients WHERE OnlinePatientStringID = @OnlinePatientStringID", DbConnect))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@OnlinePatientStringID", onlinePatientId));
                    return (string)cmd.ExecuteScalar();
                }
            }
        }
        #endregion
    }
        #endregion
}
