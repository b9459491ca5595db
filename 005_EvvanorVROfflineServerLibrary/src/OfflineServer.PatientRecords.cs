/*
 * Stores and reads patient rows in a local SQLite database for the offline server, and exposes a
 * few service endpoints for password changes, GDPR delivery marks, the modules database and
 * distributor lookup. Each private helper opens its own connection from ConnectionString, runs one
 * parameterized statement and disposes the connection, so no connection or transaction is shared
 * between calls. New rows come in two ways: createPatient fills a fresh row with placeholder
 * times, while createPatientOfflineCopy takes most values from a Patient plus a PatientLight
 * through CopyValuesForSharedOnlineAndOfflinePatientsFields. The public methods check the session
 * first, then wrap their work in a try/catch that logs through commitErrorMessage and rethrows a
 * FaultException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.ServiceModel;
using System.Xml.Linq;
using Evvanor.VR.Entities;
using Evvanor.VR.ServerServiceLibrary;
using Evvanor.VR.ServerServiceLibrary.Entities;

namespace Evvanor.VR.OfflineServerLibrary
{
    public partial class OfflineServer : Evvanor.VR.ServerServiceLibrary.Common.Server, IServer, IPatientPanelServer
    {
        /// <summary>
        /// Looks up the online id that was recorded against an offline patient id in
        /// AwaitingConvertedPatients. ExecuteScalar returns null when no row matches, so the result
        /// is null for an unknown offline id. If several rows match, the value from the first row
        /// returned is used.
        /// </summary>
        private string getAwaitingConvertedPatientOnlineId(string offlinePatientId)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();

                using (var cmd = new SQLiteCommand("SELECT OnlinePatientStringID FROM AwaitingConvertedPatients WHERE OfflinePatientStringID = @OfflinePatientStringID", connection))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@OfflinePatientStringID", offlinePatientId));

                    return (string)cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Inserts a brand-new patient row. It refuses an id that getPatientEntity already
        /// resolves, throwing ServerErrorEntityAlreadyExists. The existence check and the insert
        /// each open their own connection.
        /// </summary>
        private void createPatient(Evvanor.VR.Entities.Patient patient, string assignedTherapistStringID, IEnumerable<Evvanor.VR.Entities.AgreementAcceptance> agreementAcceptances = null)
        {
            if(getPatientEntity(patient.ID) != null)
                throw new EvvanorException(EvvanorExceptionType.ServerErrorEntityAlreadyExists);

            // This call runs before PatientEntity is built, so the entity and the values read
            // directly from patient below both see the patient as it is after that call.
            patient.EliminateNullFields();

            // The entity supplies PasswordHash, PasswordSalt and xSettings. Every other patient
            // value below is read straight from patient.
            var patientEntity = new Evvanor.VR.ServerServiceLibrary.Entities.PatientEntity(patient);

            // One timestamp is captured so that CreationTime and LastTimePasswordChanged get
            // exactly the same value.
            var creationTime = DateTime.UtcNow;

            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();

                // IsSuspended is the literal 0 in the VALUES list, so every patient created here
                // starts unsuspended; the copy path binds that column from PatientLight instead.
                using (var cmd = new SQLiteCommand(
                    "INSERT INTO PATIENTS\r\n" +
                    "                    (PatientStringID, \r\n" +
                    "                        CreationTime, \r\n" +
                    "                        PasswordHash, \r\n" +
                    "                        PasswordSalt, \r\n" +
                    "                        LoginToken, \r\n" +
                    "                        IsSuspended, \r\n" +
                    "                        AssignedTherapistStringID, \r\n" +
                    "                        LastMessageRecivedTime, \r\n" +
                    "                        LastMessageRecivedTimeByPatient, \r\n" +
                    "                        LastTimeMessageReadByPatient, \r\n" +
                    "                        FlagDismissedTime, \r\n" +
                    "                        IsFlagged, \r\n" +
                    "                        xSettings, \r\n" +
                    "                        IsPasswordChangeReminderEnabled, \r\n" +
                    "                        PasswordChangeReminderTimeSpanInDays, \r\n" +
                    "                        LastTimePasswordChanged, \r\n" +
                    "                        LastWorkoutTime, \r\n" +
                    "                        EncryptedPatientOnlyData, \r\n" +
                    "                        EncryptedInstitutionOnlyData, \r\n" +
                    "                        EncryptedSharedData, \r\n" +
                    "                        SockInfo, \r\n" +
                    "                        Agreements,\r\n" +
                    "                        xActiveTherapistTasks)\r\n" +
                    "                    VALUES\r\n" +
                    "                        (@PatientStringID, \r\n" +
                    "                        @CreationTime, \r\n" +
                    "                        @PasswordHash, \r\n" +
                    "                        @PasswordSalt, \r\n" +
                    "                        @LoginToken, \r\n" +
                    "                        0, \r\n" +
                    "                        @AssignedTherapistStringID, \r\n" +
                    "                        @LastMessageRecivedTime, \r\n" +
                    "                        @LastMessageRecivedTimeByPatient, \r\n" +
                    "                        @LastTimeMessageReadByPatient, \r\n" +
                    "                        @FlagDismissedTime, \r\n" +
                    "                        @IsFlagged, \r\n" +
                    "                        @xSettings, \r\n" +
                    "                        @IsPasswordChangeReminderEnabled, \r\n" +
                    "                        @PasswordChangeReminderTimeSpanInDays, \r\n" +
                    "                        @LastTimePasswordChanged, \r\n" +
                    "                        @LastWorkoutTime, \r\n" +
                    "                        @EncryptedPatientOnlyData, \r\n" +
                    "                        @EncryptedInstitutionOnlyData, \r\n" +
                    "                        @EncryptedSharedData, \r\n" +
                    "                        @SockInfo, \r\n" +
                    "                        @Agreements,\r\n" +
                    "                        @xActiveTherapistTasks)", connection))
                {

                    cmd.Parameters.Add(new SQLiteParameter("@PatientStringID", patient.ID));
                    // SpecifyKind only relabels the DateTimeKind and does not shift the clock. The
                    // stored value is therefore the UTC wall-clock time tagged as Local; for
                    // example, 14:00 UTC is still 14:00.
                    cmd.Parameters.Add(new SQLiteParameter("@CreationTime", DateTime.SpecifyKind(creationTime, DateTimeKind.Local)));
                    // A null hash is stored as an empty string. The salt has no such fallback.
                    cmd.Parameters.Add(new SQLiteParameter("@PasswordHash", patientEntity.PasswordHash ?? ""));
                    cmd.Parameters.Add(new SQLiteParameter("@PasswordSalt", patientEntity.PasswordSalt));
                    // The login token starts empty and is only filled later by
                    // assignPatientForcedLoginToken.
                    cmd.Parameters.Add(new SQLiteParameter("@LoginToken", String.Empty));
                    // A missing therapist is stored as "" rather than NULL, which is also what
                    // getPatientAssignedTherapistID returns when no row exists.
                    cmd.Parameters.Add(new SQLiteParameter("@AssignedTherapistStringID", assignedTherapistStringID ?? ""));
                    // The message, flag and workout times get VeryOldDate instead of NULL.
                    // AssignValuesToPatientLight reads LastMessageRecivedTime without a null
                    // check, so that column must always hold a date.
                    cmd.Parameters.Add(new SQLiteParameter("@LastMessageRecivedTime", DateTime.SpecifyKind(Evvanor.Common.Utility.StaticHelpers.VeryOldDate, DateTimeKind.Local)));
                    cmd.Parameters.Add(new SQLiteParameter("@LastMessageRecivedTimeByPatient", DateTime.SpecifyKind(Evvanor.Common.Utility.StaticHelpers.VeryOldDate, DateTimeKind.Local)));
                    cmd.Parameters.Add(new SQLiteParameter("@LastTimeMessageReadByPatient", DateTime.SpecifyKind(Evvanor.Common.Utility.StaticHelpers.VeryOldDate, DateTimeKind.Local)));
                    cmd.Parameters.Add(new SQLiteParameter("@FlagDismissedTime", DateTime.SpecifyKind(Evvanor.Common.Utility.StaticHelpers.VeryOldDate, DateTimeKind.Local)));
                    cmd.Parameters.Add(new SQLiteParameter("@IsFlagged", DbType.AnsiString));
                    cmd.Parameters.Add(new SQLiteParameter("@xSettings", patientEntity.xSettings));
                    cmd.Parameters.Add(new SQLiteParameter("@IsPasswordChangeReminderEnabled", patient.IsPasswordChangeReminderEnabled));
                    cmd.Parameters.Add(new SQLiteParameter("@PasswordChangeReminderTimeSpanInDays", patient.PasswordChangeReminderTimeSpanInDays));
                    cmd.Parameters.Add(new SQLiteParameter("@LastTimePasswordChanged", DateTime.SpecifyKind(creationTime, DateTimeKind.Local)));
                    cmd.Parameters.Add(new SQLiteParameter("@LastWorkoutTime", DateTime.SpecifyKind(Evvanor.Common.Utility.StaticHelpers.VeryOldDate, DateTimeKind.Local)));
                    cmd.Parameters.Add(new SQLiteParameter("@EncryptedPatientOnlyData", patient.EncryptedPatientOnlyData));
                    cmd.Parameters.Add(new SQLiteParameter("@EncryptedInstitutionOnlyData", patient.EncryptedInstitutionOnlyData));
                    cmd.Parameters.Add(new SQLiteParameter("@EncryptedSharedData", patient.EncryptedSharedData));
                    cmd.Parameters.Add(new SQLiteParameter("@SockInfo", String.Empty));
                    // agreementAcceptances defaults to null when the caller omits it, and it is
                    // handed unchanged to GetInitialAgreements.
                    cmd.Parameters.Add(new SQLiteParameter("@Agreements", Evvanor.VR.ServerServiceLibrary.Entities.PatientEntity.GetInitialAgreements(agreementAcceptances)));
                    // Both insert paths seed this column from the same GetInitialValue helper.
                    cmd.Parameters.Add(new SQLiteParameter("@xActiveTherapistTasks", Evvanor.Common.Utility.ActiveTherapistTasks.DatabaseHelpers.GetInitialValue()));

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// PatientLight is important because the real assigned channel could be different than the one of the patient
        /// </summary>
        private void createPatientOfflineCopy(Evvanor.VR.Entities.Patient patient, PatientLight patientLight)
        {
            // Unlike createPatient, this path does not check whether the id already exists. It
            // also takes creation time, suspension, therapist and last workout time from
            // patientLight instead of generating them.
            patient.EliminateNullFields();

            // The XElement returned here supplies the Hash and Salt attributes used for the
            // password columns. If either attribute is absent, Attribute returns null and reading
            // its Value throws a NullReferenceException during parameter binding.
            var additionalInfo = getUserAdditionalInfo(patient.AdditionalInfo);

            // This placeholder date is bound as it is, without the SpecifyKind relabeling that
            // createPatient applies to the same value.
            var defaultDateTime = Evvanor.Common.Utility.StaticHelpers.VeryOldDate;

            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();

                using (var cmd = new SQLiteCommand(
                    "INSERT INTO PATIENTS \r\n" +
                    "                    (PatientStringID, \r\n" +
                    "                    CreationTime, \r\n" +
                    "                    PasswordHash, \r\n" +
                    "                    PasswordSalt, \r\n" +
                    "                    LoginToken, \r\n" +
                    "                    IsSuspended, \r\n" +
                    "                    AssignedTherapistStringID, \r\n" +
                    "                    LastMessageRecivedTime, \r\n" +
                    "                    LastMessageRecivedTimeByPatient, \r\n" +
                    "                    LastTimeMessageReadByPatient, \r\n" +
                    "                    FlagDismissedTime, \r\n" +
                    "                    xSettings, \r\n" +
                    "                    IsPasswordChangeReminderEnabled, \r\n" +
                    "                    PasswordChangeReminderTimeSpanInDays, \r\n" +
                    "                    LastTimePasswordChanged, \r\n" +
                    "                    LastWorkoutTime, \r\n" +
                    "                    EncryptedPatientOnlyData, \r\n" +
                    "                    EncryptedInstitutionOnlyData, \r\n" +
                    "                    EncryptedSharedData, \r\n" +
                    "                    SockInfo, \r\n" +
                    "                    Agreements,\r\n" +
                    "                    xActiveTherapistTasks)\r\n" +
                    "                    VALUES\r\n" +
                    "                    (@PatientStringID, \r\n" +
                    "                    @CreationTime, \r\n" +
                    "                    @PasswordHash, \r\n" +
                    "                    @PasswordSalt, \r\n" +
                    "                    @LoginToken, \r\n" +
                    "                    @IsSuspended, \r\n" +
                    "                    @AssignedTherapistStringID, \r\n" +
                    "                    @LastMessageRecivedTime, \r\n" +
                    "                    @LastMessageRecivedTimeByPatient, \r\n" +
                    "                    @LastTimeMessageReadByPatient, \r\n" +
                    "                    @FlagDismissedTime, \r\n" +
                    "                    @xSettings, \r\n" +
                    "                    @IsPasswordChangeReminderEnabled, \r\n" +
                    "                    @PasswordChangeReminderTimeSpanInDays, \r\n" +
                    "                    @LastTimePasswordChanged, \r\n" +
                    "                    @LastWorkoutTime, \r\n" +
                    "                    @EncryptedPatientOnlyData, \r\n" +
                    "                    @EncryptedInstitutionOnlyData, \r\n" +
                    "                    @EncryptedSharedData, \r\n" +
                    "                    @SockInfo, \r\n" +
                    "                    @Agreements,\r\n" +
                    "                    @xActiveTherapistTasks)", connection))
                {
                    // Only the columns that are not shared with the online copy are bound here.
                    // The other fifteen are added at the helper call below, so together they cover
                    // all 22 columns named in the INSERT.
                    cmd.Parameters.Add(new SQLiteParameter("@LoginToken", String.Empty));
                    cmd.Parameters.Add(new SQLiteParameter("@LastMessageRecivedTime", defaultDateTime));
                    cmd.Parameters.Add(new SQLiteParameter("@LastMessageRecivedTimeByPatient", defaultDateTime));
                    cmd.Parameters.Add(new SQLiteParameter("@LastTimeMessageReadByPatient", defaultDateTime));
                    cmd.Parameters.Add(new SQLiteParameter("@FlagDismissedTime", defaultDateTime));
                    // The last workout time is taken from patientLight rather than reset to
                    // VeryOldDate, so copied patients keep their workout history timestamp.
                    cmd.Parameters.Add(new SQLiteParameter("@LastWorkoutTime", DateTime.SpecifyKind(patientLight.LastWorkoutTime, DateTimeKind.Local)));
                    cmd.Parameters.Add(new SQLiteParameter("@xActiveTherapistTasks", Evvanor.Common.Utility.ActiveTherapistTasks.DatabaseHelpers.GetInitialValue()));


                    // This must run before ExecuteNonQuery, because the statement names parameters
                    // that are only added inside the helper.
                    CopyValuesForSharedOnlineAndOfflinePatientsFields(cmd, patientLight, patient, additionalInfo);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Always returns a PatientLight object, never null. With no matching row, the caller gets
        /// a default-constructed instance whose fields were never set. If several rows match, the
        /// loop overwrites the object each time, so the last row wins.
        /// </summary>
        private PatientLight getPatientLightEntity(string patientStringID)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();

                // The column list comes from GetPatientLightFields, and its order must match the
                // ordinals used by AssignValuesToPatientLight.
                using (var cmd = new SQLiteCommand("SELECT \r\n" +
                                                        GetPatientLightFields() +
                                                        " \r\n" +
                                                        "FROM PATIENTS WHERE PatientStringID = @PatientStringID", connection))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@PatientStringID", patientStringID));

                    var patientLight = new PatientLight();

                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            AssignValuesToPatientLight(patientLight, rdr);
                        }

                        return patientLight;
                    }
                }
            }
        }

        /// <summary>
        /// Writes 1 for true and 0 for false. An unknown id updates no rows, and because the
        /// affected-row count is ignored, nothing signals the miss.
        /// </summary>
        private void suspendPatient(string patientStringID, bool state)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();

                using (var cmd = new SQLiteCommand("UPDATE PATIENTS SET IsSuspended = @IsSuspended WHERE PatientStringID = @PatientStringID", connection))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@IsSuspended", (state ? 1 : 0)));
                    cmd.Parameters.Add(new SQLiteParameter("@PatientStringID", patientStringID));

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Clearing the flag and stamping the dismissal time happen in one UPDATE, so the two
        /// columns always change together.
        /// </summary>
        private void dismissFlag(string patientStringId, DateTime timeOfDismissing)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();

                using (var cmd = new SQLiteCommand("UPDATE PATIENTS SET IsFlagged = @IsFlagged, FlagDismissedTime = @FlagDismissedTime  WHERE PatientStringID = @PatientStringID", connection))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@IsFlagged", "0"));
                    cmd.Parameters.Add(new SQLiteParameter("@FlagDismissedTime", DateTime.SpecifyKind(timeOfDismissing, DateTimeKind.Local)));
                    cmd.Parameters.Add(new SQLiteParameter("@PatientStringID", patientStringId));

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Guid.ToString() uses the default hyphenated 36-character format. The value replaces the
        /// empty token that both insert paths write.
        /// </summary>
        private void assignPatientForcedLoginToken(string patientStringId, Guid forcedLoginToken)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();

                using (var cmd = new SQLiteCommand("UPDATE PATIENTS SET LoginToken = @LoginToken WHERE PatientStringID = @PatientStringID", connection))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@LoginToken", forcedLoginToken.ToString()));
                    cmd.Parameters.Add(new SQLiteParameter("@PatientStringID", patientStringId));

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Neither insert statement names SmartcardToken, so in this code the column is written
        /// only here.
        /// </summary>
        private void assignPatientSmartcardToken(string patientStringId, Guid smartcardToken)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();

                using (var cmd = new SQLiteCommand("UPDATE PATIENTS SET SmartcardToken = @SmartcardToken WHERE PatientStringID = @PatientStringID", connection))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@SmartcardToken", smartcardToken.ToString()));
                    cmd.Parameters.Add(new SQLiteParameter("@PatientStringID", patientStringId));

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Overwrites SockInfo, which createPatient initializes to an empty string and
        /// createPatientOfflineCopy copies from the patient.
        /// </summary>
        private void assignPatientSockInfo(string patientId, string sockInfo)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();

                using (var cmd = new SQLiteCommand("UPDATE PATIENTS SET SockInfo = @SockInfo WHERE PatientStringID = @PatientStringID", connection))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@SockInfo", sockInfo));
                    cmd.Parameters.Add(new SQLiteParameter("@PatientStringID", patientId));

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// There are three possible results. With no matching row it returns string.Empty. A NULL
        /// column gives null. Otherwise it returns the stored id. Because createPatient stores ""
        /// for a missing therapist, an empty result cannot tell "no patient" apart from "no
        /// therapist".
        /// </summary>
        private string getPatientAssignedTherapistID(string patientStringId)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();

                var assignedTherapistID = string.Empty;

                using (var cmd = new SQLiteCommand("SELECT AssignedTherapistStringID FROM Patients WHERE PatientStringID = @PatientStringID", connection))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@PatientStringID", patientStringId));

                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            assignedTherapistID = rdr.IsDBNull(0) ? null : rdr.GetString(0);
                        }
                        return assignedTherapistID;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the raw xSettings text for the patient, or null when no row matches because
        /// ExecuteScalar returns null.
        /// </summary>
        private string getPatientSettings(string patientId)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var cmd = new SQLiteCommand("SELECT xSettings FROM Patients WHERE PatientStringID = @PatientStringID", connection))
                {
                    cmd.Parameters.Add(new SQLiteParameter("@PatientStringID", patientId));
                    return (string)cmd.ExecuteScalar();
                } 
            }
        }

        /// <summary>
        /// The position of each name here is the contract with AssignValuesToPatientLight, which
        /// reads by ordinal 0 to 10. Reordering, adding or removing a column here without changing
        /// that method shifts every later field. The trailing space keeps the concatenation in
        /// getPatientLightEntity well-formed.
        /// </summary>
        private string GetPatientLightFields()
        {
            return @"PatientStringID,
                        CreationTime,
                        LastWorkoutTime, 
                        IsFlagged, 
                        FlagDismissedTime, 
                        IsSuspended,
                        AssignedTherapistStringID,
                        LastMessageRecivedTime,
                        EncryptedInstitutionOnlyData,
                        EncryptedSharedData,
                        xActiveTherapistTasks ";
        }

        /// <summary>
        /// Maps one reader row onto patientLight by ordinal. Columns 0, 1 and 7 are read without a
        /// DBNull check, so rows read through this method need non-null values there, and both
        /// insert paths always bind them.
        /// </summary>
        private void AssignValuesToPatientLight(PatientLight patientLight, SQLiteDataReader rdr)
        {
            patientLight.ID = rdr.GetString(0);
            patientLight.CreationTime = rdr.GetDateTime(1);
            // A NULL workout time becomes default(DateTime), which is 0001-01-01, rather than
            // VeryOldDate.
            patientLight.LastWorkoutTime = rdr.IsDBNull(2) ? new DateTime() : rdr.GetDateTime(2);
            // The flag is read as a 16-bit integer: NULL or 0 gives false, and any other number
            // gives true.
            patientLight.IsFlagged = !rdr.IsDBNull(3) && rdr.GetInt16(3) != 0;
            patientLight.FlagDismissedTime = rdr.IsDBNull(4) ? new DateTime() : rdr.GetDateTime(4);
            patientLight.IsSuspended = !rdr.IsDBNull(5) && rdr.GetInt16(5) != 0;
            patientLight.AssignedTherapistId = rdr.IsDBNull(6) ? null : rdr.GetString(6);
            patientLight.LastMessageRecivedTime = rdr.GetDateTime(7);
            // NULL encrypted blobs are turned into empty strings, so callers never see null for
            // these two fields.
            patientLight.EncryptedInstitutionOnlyData = rdr.IsDBNull(8) ? "" : rdr.GetString(8);
            patientLight.EncryptedSharedData = rdr.IsDBNull(9) ? "" : rdr.GetString(9);
            // A NULL task column is passed to ParseFromDatabase as an empty string.
            patientLight.ActiveTherapistTasks = Evvanor.Common.Utility.ActiveTherapistTasks.DatabaseHelpers.ParseFromDatabase(rdr.IsDBNull(10) ? "" : rdr.GetString(10));
        }
        /// <summary>
        /// Adds the fifteen parameters that both the online and offline patient rows take from the
        /// same sources. It is only valid on a command whose SQL names all of them and whose other
        /// parameters are bound by the caller.
        /// </summary>
        private void CopyValuesForSharedOnlineAndOfflinePatientsFields(SQLiteCommand cmd, PatientLight patientLight, Evvanor.VR.Entities.Patient patient, XElement additionalInfo)
        {
            cmd.Parameters.Add(new SQLiteParameter("@PatientStringID", patient.ID));
            cmd.Parameters.Add(new SQLiteParameter("@CreationTime", DateTime.SpecifyKind(patientLight.CreationTime, DateTimeKind.Local)));
            // The password hash and salt come from the parsed additional-info XML rather than from
            // the patient entity as in createPatient.
            cmd.Parameters.Add(new SQLiteParameter("@PasswordHash", additionalInfo.Attribute("Hash").Value));
            cmd.Parameters.Add(new SQLiteParameter("@PasswordSalt", additionalInfo.Attribute("Salt").Value));
            // The therapist id comes from patientLight, not patient. Unlike createPatient, a null
            // id is bound as it is, with no "" fallback.
            cmd.Parameters.Add(new SQLiteParameter("@AssignedTherapistStringID", patientLight.AssignedTherapistId));
            cmd.Parameters.Add(new SQLiteParameter("@IsSuspended", (patientLight.IsSuspended ? 1 : 0)));
            cmd.Parameters.Add(new SQLiteParameter("@xSettings", patient.xSettings));
            cmd.Parameters.Add(new SQLiteParameter("@IsPasswordChangeReminderEnabled", patient.IsPasswordChangeReminderEnabled));
            cmd.Parameters.Add(new SQLiteParameter("@PasswordChangeReminderTimeSpanInDays", patient.PasswordChangeReminderTimeSpanInDays));
            cmd.Parameters.Add(new SQLiteParameter("@LastTimePasswordChanged", DateTime.SpecifyKind(patient.LastTimePasswordChanged, DateTimeKind.Local)));
            cmd.Parameters.Add(new SQLiteParameter("@EncryptedPatientOnlyData", patient.EncryptedPatientOnlyData));
            cmd.Parameters.Add(new SQLiteParameter("@EncryptedInstitutionOnlyData", patient.EncryptedInstitutionOnlyData));
            cmd.Parameters.Add(new SQLiteParameter("@EncryptedSharedData", patient.EncryptedSharedData));
            cmd.Parameters.Add(new SQLiteParameter("@SockInfo", patient.SockInfo));
            // The patient's agreements go through DistinctAndSerializeAcceptances instead of
            // GetInitialAgreements, which createPatient uses.
            cmd.Parameters.Add(new SQLiteParameter("@Agreements", Evvanor.VR.Entities.AgreementAcceptance.DistinctAndSerializeAcceptances(patient.Agreements)));
        }

        #region Override

        /// <summary>
        /// The session check sits outside the try block, so a failed check is not logged by this
        /// method. Only therapist records are accepted. Any other user type throws ServerError,
        /// which the catch below logs and turns into a fault.
        /// </summary>
        public void MarkGDPRInformationAsDelivered(MinimalDataToIdentifyUserInDatabase userData, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                if (userData.UserType != UserType.Therapist)
                    throw new EvvanorException(EvvanorExceptionType.ServerError);

                markGDPRInformationAsDelivered(userData.Login);

                // The activity-log entry is written only after the GDPR mark has been stored, so a
                // failed mark leaves no log entry.
                TryInsertActivityLogMessageGDPRInformationDelivered(sessionInfo, userData);
            }
            catch (Exception e)
            {
                commitErrorMessage(e, "MarkGDPRInformationAsDelivered", userData.ToString());
                // The fault reason is null and the exception message becomes the FaultCode name,
                // so clients have to read the code to see what went wrong.
                throw new FaultException((string)null, new FaultCode(e.Message));
            }
        }
        /// <summary>
        /// Loads the patient or therapist entity by id and hands it to changeUserPassword, and only
        /// on success records a UserPasswordChange activity entry. superiorID takes part only in
        /// the error log. Any user type other than patient or therapist throws, and the exception
        /// is logged and returned as a fault like any other failure.
        /// </summary>
        public void ChangeUserPassword(UserType userType, string userID, string superiorID, string newPassword, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                BaseUserEntity user = null;

                switch (userType)
                {
                    case UserType.Patient:
                        user = getPatientEntity(userID);
                        break;
                    case UserType.Therapist:
                        user = getTherapistEntity(userID);
                        break;
                    default:
                        throw new Exception("Unsupported user type");
                }

                changeUserPassword(user, userType, newPassword);

                TryInsertActivityLogMessageModifiedUser(sessionInfo, ActivityLogMessageType.UserPasswordChange, userID);
            }
            catch (Exception e)
            {
                commitErrorMessage(e, "ChangeUserPassword", userType.ToString(), userID, superiorID);
                throw new FaultException((string)null, new FaultCode(e.Message));
            }
        }

        /// <summary>
        /// No session is required here; only the protocol version is checked. An EvvanorException
        /// from that check is turned into a fault without being logged, while errors from loading
        /// the modules database are logged first.
        /// </summary>
        public string GetModulesDatabase(int protocolVersion)
        {
            try
            {
                throwIfBadProtocolVersion(protocolVersion);
            }
            catch (EvvanorException e)
            {
                throw convertEvvanorExceptionToFaultException(e);
            }

            try
            {
                return this.getModulesDatabase();
            }
            catch (Exception e)
            {
                commitErrorMessage(e, "GetModulesDatabase", protocolVersion.ToString());
                throw new FaultException((string)null, new FaultCode(e.Message));
            }

        }

        /// <summary>
        /// Same lookup as GetModulesDatabase, but errors are returned as serialized XElement text
        /// instead of thrown as faults. Callers therefore have to tell a successful payload from an
        /// error document. Unexpected exceptions are reduced to a generic ServerError, so their
        /// message does not reach the client.
        /// </summary>
        public string GetModulesDatabaseEx(int protocolVersion)
        {
            try
            {
                throwIfBadProtocolVersion(protocolVersion);
            }
            catch (EvvanorException e)
            {
                return convertEvvanorExceptionToXElementException(e).ToString();
            }

            try
            {
                return this.getModulesDatabase();
            }
            catch (Exception e)
            {
                // The log entry reuses the name GetModulesDatabase, so log lines from this method
                // and from GetModulesDatabase cannot be told apart.
                commitErrorMessage(e, "GetModulesDatabase", protocolVersion.ToString());
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.ServerError).ToString();
            }

        }

        #endregion


        /// <summary>
        /// Reads the distributor from the Distributors table through the generic vendor lookup. A
        /// missing record throws NonExistingUser inside the try block, so it is logged and faulted
        /// in the same way as any other error. The converted user is cast to Distributor before it
        /// is returned.
        /// </summary>
        public Distributor GetDistributor(string distributorID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                var result = getVendorEntity<DistributorEntity>("Distributors", distributorID);
                if (result == null) throw new EvvanorException(EvvanorExceptionType.NonExistingUser);
                return (Distributor)result.ConvertToUser();
            }
            catch (Exception e)
            {
                commitErrorMessage(e, "GetDistributor", distributorID.ToString());
                throw new FaultException((string)null, new FaultCode(e.Message));
            }
        }
    }
}
