/*
 * Stores admin and therapist accounts in a local SQLite database reached through ConnectionString,
 * and each database method opens its own short-lived connection. The admin methods convert between
 * Admin and AdminEntity: createAdmin and updateAdmin share addAdminParameters, and getAdmins
 * collects IDs first and then loads each full row through getAdminEntity. The therapist reads take
 * their PartitionKey from getAdminStringID, which is the first admin row SQLite returns, so the
 * Admins table needs a row first or the key comes back empty. Therapist writes come in two forms:
 * the plain ones build a TherapistEntity from a Therapist, while the OfflineCopy ones read hash
 * and salt from the XML that getUserAdditionalInfo returns. Password changes and agreement updates
 * pick their table and ID column from the UserType.
 */
using Evvanor.VR.Entities;
using Evvanor.VR.ServerServiceLibrary;
using Evvanor.VR.ServerServiceLibrary.Common;
using Evvanor.VR.ServerServiceLibrary.Entities;
using Evvanor.VR.Shared.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Text;
using System.Xml.Linq;

namespace Evvanor.VR.OfflineServerLibrary
{
    public partial class OfflineServer : Evvanor.VR.ServerServiceLibrary.Common.Server, IServer, IPatientPanelServer
    {
        /// <summary>
        /// Returns one admin by AdminStringID, with the ID placed in PartitionKey, or null when no
        /// row matches; createAdmin relies on that null as its existence check. Columns 0 to 6 are
        /// read as required strings, and only Mobile through Country fall back to an empty string
        /// when NULL.
        /// </summary>
        private AdminEntity getAdminEntity(string adminStringID)
        {
            SQLiteConnection conn = new SQLiteConnection(ConnectionString);
            AdminEntity result = new AdminEntity();

            try
            {
                conn.Open();

                SQLiteCommand command = new SQLiteCommand("SELECT AdminStringID, PasswordHash, PasswordSalt, FirstName, LastName, InstitutionName, Language, Mobile, Phone, Email, xSubscription, Country FROM ADMINS WHERE AdminStringID = @AdminStringID", conn);
                command.Parameters.Add(new SQLiteParameter("@AdminStringID", adminStringID));
                SQLiteDataReader reader = command.ExecuteReader();

                // Returning here still runs the finally block, so the connection is closed on the
                // not-found path too.
                if (!reader.HasRows) return null;

                // If more than one row matched, each pass overwrites the same object, so the last
                // row read wins.
                while (reader.Read())
                {
                    result.PartitionKey = reader.GetString(0);
                    result.PasswordHash = reader.GetString(1);
                    result.PasswordSalt = reader.GetString(2);
                    result.FirstName = reader.GetString(3);
                    result.LastName = reader.GetString(4);
                    result.InstitutionName = reader.GetString(5);
                    result.Language = reader.GetString(6);
                    result.Mobile = reader.IsDBNull(7) ? string.Empty : reader.GetString(7);
                    result.Phone = reader.IsDBNull(8) ? string.Empty : reader.GetString(8);
                    result.Email = reader.IsDBNull(9) ? string.Empty : reader.GetString(9);
                    result.xSubscription = reader.IsDBNull(10) ? string.Empty : reader.GetString(10);
                    result.Country = reader.IsDBNull(11) ? string.Empty : reader.GetString(11);
                }
            }
            catch (SQLiteException e)
            {
                // Only SQLiteException is caught: it is logged with the method name and ID, then
                // replaced by DbExecuteSQLError. Other exception types pass through unchanged.
                commitErrorMessage(e, "getAdminEntity", adminStringID);
                throw new EvvanorException(EvvanorExceptionType.DbExecuteSQLError);
            }
            finally
            {
                conn.Close();
            }

            return result;
        }

        /// <summary>
        /// Overwrites only the xSubscription column. No row count is checked, so an unknown ID
        /// changes nothing and raises nothing, and SQLite errors reach the caller without being
        /// wrapped.
        /// </summary>
        private void updateAdminSubscription(string adminStringID, string xSubscription)
        {
            SQLiteConnection conn = new SQLiteConnection(ConnectionString);
            try
            {
                SQLiteCommand command = new SQLiteCommand("UPDATE Admins SET xSubscription = @xSubscription WHERE AdminStringID = @AdminStringID", conn);
                command.Parameters.Add(new SQLiteParameter("@AdminStringID", adminStringID));
                command.Parameters.Add(new SQLiteParameter("@xSubscription", xSubscription));

                // The command was built on a still-closed connection; it only needs to be open at
                // execution time.
                conn.Open();
                command.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Adds an institution's admin with a clear subscription; a login already taken is refused. The admin's key
        /// hardware id sorts after any other, so that what the licence check reads (the first in that order) stays.
        /// </summary>
        private void createAdmin(Admin a)
        {
            // The lookup uses its own connection and finishes before the insert connection opens.
            // A database error there surfaces as DbExecuteSQLError before anything is written.
            if (getAdminEntity(a.ID) != null)
            {
                throw new EvvanorException(EvvanorExceptionType.LoginInUse);
            }

            var admin = new AdminEntity(a);
            using (var connection = new SQLiteConnection(ConnectionString))
            using (var command = new SQLiteCommand("INSERT INTO Admins (AdminStringID, PasswordHash, PasswordSalt, FirstName, LastName, InstitutionName, Language, Mobile, Phone, Email, " +
                "xSubscription, OfflineServerHardwareId, Country) VALUES (@AdminStringID, @PasswordHash, @PasswordSalt, @FirstName, @LastName, @InstitutionName, @Language, " +
                "@Mobile, @Phone, @Email, @xSubscription, @OfflineServerHardwareId, @Country)", connection))
            {
                connection.Open();
                // The shared helper binds every column except xSubscription and
                // OfflineServerHardwareId, which are added right after because updateAdmin does
                // not set them.
                addAdminParameters(command, admin);
                command.Parameters.Add(new SQLiteParameter("@xSubscription", admin.xSubscription));
                command.Parameters.Add(new SQLiteParameter("@OfflineServerHardwareId", long.MaxValue));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates the admin's institution and contacts, and its password if one is given; an unknown admin is refused.
        /// </summary>
        private void updateAdmin(Admin a)
        {
            // PasswordHash on the entity decides below whether the password columns are part of
            // the statement.
            var admin = new AdminEntity(a);
            // When PasswordHash is null, both password columns are left out of SET so the stored
            // hash and salt stay. For example, an edit of only the phone number leaves the login
            // credentials as they were. The helper still binds @PasswordHash and @PasswordSalt in
            // both cases.
            string passwordColumns = admin.PasswordHash == null ? "" : ", PasswordHash = @PasswordHash, PasswordSalt = @PasswordSalt";
            using (var connection = new SQLiteConnection(ConnectionString))
            using (var command = new SQLiteCommand("UPDATE Admins SET FirstName = @FirstName, LastName = @LastName, InstitutionName = @InstitutionName, Language = @Language, " +
                $"Mobile = @Mobile, Phone = @Phone, Email = @Email, Country = @Country{passwordColumns} WHERE AdminStringID = @AdminStringID", connection))
            {
                connection.Open();
                addAdminParameters(command, admin);
                // ExecuteNonQuery returns the number of changed rows. Zero means no row has this
                // AdminStringID, which is reported as NonExistingUser, so an update never creates
                // an admin.
                if (command.ExecuteNonQuery() == 0)
                {
                    throw new EvvanorException(EvvanorExceptionType.NonExistingUser);
                }
            }
        }

        /// <summary>
        /// Binds the eleven values shared by the admin insert and update. A null FirstName or
        /// LastName becomes an empty string; every other value is bound exactly as the entity holds
        /// it.
        /// </summary>
        private static void addAdminParameters(SQLiteCommand command, AdminEntity admin)
        {
            command.Parameters.Add(new SQLiteParameter("@AdminStringID", admin.ID));
            command.Parameters.Add(new SQLiteParameter("@PasswordHash", admin.PasswordHash));
            command.Parameters.Add(new SQLiteParameter("@PasswordSalt", admin.PasswordSalt));
            command.Parameters.Add(new SQLiteParameter("@FirstName", admin.FirstName ?? string.Empty));
            command.Parameters.Add(new SQLiteParameter("@LastName", admin.LastName ?? string.Empty));
            command.Parameters.Add(new SQLiteParameter("@InstitutionName", admin.InstitutionName));
            command.Parameters.Add(new SQLiteParameter("@Language", admin.Language));
            command.Parameters.Add(new SQLiteParameter("@Mobile", admin.Mobile));
            command.Parameters.Add(new SQLiteParameter("@Phone", admin.Phone));
            command.Parameters.Add(new SQLiteParameter("@Email", admin.Email));
            command.Parameters.Add(new SQLiteParameter("@Country", admin.Country));
        }

        /// <summary>
        /// The admins of the country (all if none is given), in the order they were added.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<Admin> getAdmins(string country)
        {
            // IDs are gathered first so that the reader and its connection are disposed before
            // getAdminEntity opens a connection for each ID.
            var adminIDs = new List<string>();
            using (var connection = new SQLiteConnection(ConnectionString))
            using (var command = new SQLiteCommand("SELECT AdminStringID FROM Admins WHERE @Country IS NULL OR Country = @Country ORDER BY AdminID", connection))
            {
                connection.Open();
                // A null @Country makes the first OR branch true, so every row matches. Empty is
                // mapped to null, so getAdmins("") and getAdmins(null) both list all admins, while
                // getAdmins("DE") lists only rows whose Country is exactly "DE".
                command.Parameters.Add(new SQLiteParameter("@Country", string.IsNullOrEmpty(country) ? null : country));
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        adminIDs.Add(reader.GetString(0));
                    }
                }
            }

            // Costs one extra query per admin, because each ID is reloaded in full through
            // getAdminEntity before conversion to Admin.
            return new System.Collections.ObjectModel.ObservableCollection<Admin>(adminIDs.ConvertAll(id => getAdminEntity(id).ConvertToAdmin()));
        }

        /// <summary>
        /// Returns the AdminStringID of a single admin row, or an empty string when the table is
        /// empty. Unlike getAdminEntity, a SQLite error is logged and swallowed, so failure also
        /// yields an empty string.
        /// </summary>
        private string getAdminStringID()
        {
            SQLiteConnection conn = new SQLiteConnection(ConnectionString);

            string result = string.Empty;

            try
            {
                conn.Open();

                // LIMIT 1 without ORDER BY takes whichever row SQLite returns first; the loop
                // below runs at most once.
                SQLiteCommand command = new SQLiteCommand("SELECT AdminStringID FROM Admins LIMIT 1", conn);
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    result = reader.GetString(0);
                }
            }
            catch (SQLiteException e)
            {
                commitErrorMessage(e, "getAdminStringID");
            }
            finally
            {
                conn.Close();
            }

            return result;
        }

        /// <summary>
        /// Returns one therapist by login, or null when no row matches. RowKey is the login and
        /// PartitionKey is the admin ID from getAdminStringID. NULL optional columns become empty
        /// strings, DateTime.MinValue, false or 0.
        /// </summary>
        private TherapistEntity getTherapistEntity(string login)
        {
            SQLiteConnection conn = new SQLiteConnection(ConnectionString);
            TherapistEntity result = new TherapistEntity();
            // Runs on its own connection before this method opens one, so a failure there leaves
            // PartitionKey empty instead of raising.
            string adminStringID = getAdminStringID();

            try
            {
                conn.Open();

                SQLiteCommand command = new SQLiteCommand("SELECT TherapistStringID, PasswordHash, PasswordSalt, FirstName, LastName, Language, Mobile, Phone, Email, SessionValidTo, SessionToken, IsPasswordChangeReminderEnabled, PasswordChangeReminderTimeSpanInDays, LastTimePasswordChanged, GDPRConfirmationTime, Agreements FROM THERAPISTS WHERE TherapistStringID = @TherapistStringID", conn);
                command.Parameters.Add(new SQLiteParameter("@TherapistStringID", login));
                SQLiteDataReader reader = command.ExecuteReader();

                // The null return still passes through finally, which closes the connection.
                if (!reader.HasRows) return null;

                while (reader.Read())
                {
                    result.PartitionKey = adminStringID;
                    result.RowKey = reader.GetString(0);
                    result.PasswordHash = reader.GetString(1);
                    result.PasswordSalt = reader.GetString(2);
                    result.FirstName = reader.GetString(3);
                    result.LastName = reader.GetString(4);
                    result.Language = reader.GetString(5);
                    result.Mobile = reader.IsDBNull(6) ? string.Empty : reader.GetString(6);
                    result.Phone = reader.IsDBNull(7) ? string.Empty : reader.GetString(7);
                    result.Email = reader.IsDBNull(8) ? string.Empty : reader.GetString(8);
                    result.SessionValidTo = reader.IsDBNull(9)? DateTime.MinValue : reader.GetDateTime(9);
                    result.SessionToken = reader.IsDBNull(10) ? string.Empty : reader.GetString(10);
                    // These index positions match the SELECT above, which includes SessionValidTo
                    // and SessionToken; getTherapistEntities omits those two columns, so its
                    // indices from IsPasswordChangeReminderEnabled onward are two lower.
                    result.IsPasswordChangeReminderEnabled = reader.IsDBNull(11) ? false : reader.GetBoolean(11);
                    result.PasswordChangeReminderTimeSpanInDays = reader.IsDBNull(12) ? 0 : reader.GetInt32(12);
                    result.LastTimePasswordChanged = reader.IsDBNull(13) ? DateTime.MinValue : reader.GetDateTime(13);
                    result.GDPRConfirmationTime = reader.IsDBNull(14) ? DateTime.MinValue : reader.GetDateTime(14);
                    result.Agreements = reader.IsDBNull(15) ? string.Empty : reader.GetString(15);
                }
            }
            catch (SQLiteException e)
            {
                commitErrorMessage(e, "getTherapistEntity", login);
                throw new EvvanorException(EvvanorExceptionType.DbExecuteSQLError);
            }
            finally
            {
                conn.Close();
            }

            return result;
        }

        /// <summary>
        /// Inserts a therapist row whose credentials come from the Hash and Salt attributes of the
        /// element returned by getUserAdditionalInfo. LastTimePasswordChanged and
        /// GDPRConfirmationTime are taken from the Therapist as given, not stamped with the current
        /// time.
        /// </summary>
        private void createTherapistOfflineCopy(Therapist te)
        {
            SQLiteConnection conn = new SQLiteConnection(ConnectionString);
            conn.Open();

            // If either attribute is missing, Attribute returns null and reading .Value throws
            // NullReferenceException before anything is inserted.
            XElement passwordData = getUserAdditionalInfo(te.AdditionalInfo);

            try
            {
                SQLiteCommand command = new SQLiteCommand("INSERT INTO Therapists " +
                    "(TherapistStringID, PasswordHash, PasswordSalt, FirstName, LastName, Language, Mobile, Phone, Email, IsPasswordChangeReminderEnabled, PasswordChangeReminderTimeSpanInDays, LastTimePasswordChanged, GDPRConfirmationTime) " +
                    "VALUES (@TherapistStringID, @PasswordHash, @PasswordSalt, @FirstName, @LastName, @Language, @Mobile, @Phone, @Email, @IsPasswordChangeReminderEnabled, @PasswordChangeReminderTimeSpanInDays, @LastTimePasswordChanged, @GDPRConfirmationTime) ", conn);

                command.Parameters.Add(new SQLiteParameter("@TherapistStringID", te.ID));
                command.Parameters.Add(new SQLiteParameter("@PasswordHash", passwordData.Attribute("Hash").Value));
                command.Parameters.Add(new SQLiteParameter("@PasswordSalt", passwordData.Attribute("Salt").Value));
                command.Parameters.Add(new SQLiteParameter("@FirstName", te.FirstName));
                command.Parameters.Add(new SQLiteParameter("@LastName", te.LastName));
                command.Parameters.Add(new SQLiteParameter("@Language", te.Language));
                command.Parameters.Add(new SQLiteParameter("@Mobile", te.Mobile));
                command.Parameters.Add(new SQLiteParameter("@Phone", te.Phone));
                command.Parameters.Add(new SQLiteParameter("@Email", te.Email));
                command.Parameters.Add(new SQLiteParameter("@IsPasswordChangeReminderEnabled", te.IsPasswordChangeReminderEnabled));
                command.Parameters.Add(new SQLiteParameter("@PasswordChangeReminderTimeSpanInDays", te.PasswordChangeReminderTimeSpanInDays));
                command.Parameters.Add(new SQLiteParameter("@LastTimePasswordChanged", te.LastTimePasswordChanged));
                command.Parameters.Add(new SQLiteParameter("@GDPRConfirmationTime", te.GDPRConfirmationTime));
                command.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Inserts a new therapist using the hash and salt that the TherapistEntity built from t
        /// carries. Both timestamps are set to the current time, and Agreements and the session
        /// columns are not set.
        /// </summary>
        private void createTherapist(Therapist t)
        {
            SQLiteConnection conn = new SQLiteConnection(ConnectionString);
            conn.Open();

            TherapistEntity te = new TherapistEntity(t);

            try
            {
                SQLiteCommand command = new SQLiteCommand("INSERT INTO Therapists " +
                    "(TherapistStringID, PasswordHash, PasswordSalt, FirstName, LastName, Language, Mobile, Phone, Email, IsPasswordChangeReminderEnabled, PasswordChangeReminderTimeSpanInDays, LastTimePasswordChanged, GDPRConfirmationTime) " +
                    "VALUES (@TherapistStringID, @PasswordHash, @PasswordSalt, @FirstName, @LastName, @Language, @Mobile, @Phone, @Email, @IsPasswordChangeReminderEnabled, @PasswordChangeReminderTimeSpanInDays, @LastTimePasswordChanged, @GDPRConfirmationTime) ", conn);

                // The key column is bound from t.ID, the login as the caller passed it.
                command.Parameters.Add(new SQLiteParameter("@TherapistStringID", t.ID));
                command.Parameters.Add(new SQLiteParameter("@PasswordHash", te.PasswordHash));
                command.Parameters.Add(new SQLiteParameter("@PasswordSalt", te.PasswordSalt));
                command.Parameters.Add(new SQLiteParameter("@FirstName", te.FirstName));
                command.Parameters.Add(new SQLiteParameter("@LastName", te.LastName));
                command.Parameters.Add(new SQLiteParameter("@Language", te.Language));
                command.Parameters.Add(new SQLiteParameter("@Mobile", te.Mobile));
                command.Parameters.Add(new SQLiteParameter("@Phone", te.Phone));
                command.Parameters.Add(new SQLiteParameter("@Email", te.Email));
                command.Parameters.Add(new SQLiteParameter("@IsPasswordChangeReminderEnabled", te.IsPasswordChangeReminderEnabled));
                command.Parameters.Add(new SQLiteParameter("@PasswordChangeReminderTimeSpanInDays", te.PasswordChangeReminderTimeSpanInDays));
                // SpecifyKind changes only the Kind label, not the ticks, so the stored value is
                // the UTC clock reading marked as Local. For example, 14:00 UTC is recorded as
                // 14:00 whatever the machine's time zone.
                command.Parameters.Add(new SQLiteParameter("@LastTimePasswordChanged", DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Local)));
                command.Parameters.Add(new SQLiteParameter("@GDPRConfirmationTime", DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Local)));
                command.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }            
        }

        /// <summary>
        /// Rewrites profile and reminder settings only. Password, salt, both timestamps, agreements
        /// and session columns are left as stored, and a login with no row matches nothing and
        /// raises nothing, unlike updateAdmin.
        /// </summary>
        private void updateTherapist(Therapist t)
        {
            SQLiteConnection conn = new SQLiteConnection(ConnectionString);
            conn.Open();
            
            TherapistEntity te = new TherapistEntity(t);

            try
            {
                SQLiteCommand command = new SQLiteCommand("UPDATE Therapists " +
                    "SET FirstName = @FirstName, " +
                    "LastName = @LastName, " +
                    "Language = @Language, " +
                    "Mobile = @Mobile, " +
                    "Phone = @Phone, " +
                    "Email = @Email, " +
                    "IsPasswordChangeReminderEnabled = @IsPasswordChangeReminderEnabled, " +
                    "PasswordChangeReminderTimeSpanInDays = @PasswordChangeReminderTimeSpanInDays " +
                    "WHERE TherapistStringID = @TherapistStringID", conn);

                command.Parameters.Add(new SQLiteParameter("@TherapistStringID", t.ID));
                command.Parameters.Add(new SQLiteParameter("@FirstName", te.FirstName));
                command.Parameters.Add(new SQLiteParameter("@LastName", te.LastName));
                command.Parameters.Add(new SQLiteParameter("@Language", te.Language));
                command.Parameters.Add(new SQLiteParameter("@Mobile", te.Mobile));
                command.Parameters.Add(new SQLiteParameter("@Phone", te.Phone));
                command.Parameters.Add(new SQLiteParameter("@Email", te.Email));
                command.Parameters.Add(new SQLiteParameter("@IsPasswordChangeReminderEnabled", te.IsPasswordChangeReminderEnabled));
                command.Parameters.Add(new SQLiteParameter("@PasswordChangeReminderTimeSpanInDays", te.PasswordChangeReminderTimeSpanInDays));
                command.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Overwrites the therapist row fully from a Therapist and its AdditionalInfo XML,
        /// including hash, salt and both timestamps taken from the input. Agreements and the
        /// session columns are not touched.
        /// </summary>
        private void updateTherapistOfflineCopy(Therapist te)
        {
            SQLiteConnection conn = new SQLiteConnection(ConnectionString);
            conn.Open();

            // A missing Hash or Salt attribute throws at .Value below, before the UPDATE runs.
            XElement passwordData = getUserAdditionalInfo(te.AdditionalInfo);

            try
            {
                SQLiteCommand command = new SQLiteCommand("UPDATE Therapists " +
                    "SET PasswordHash = @PasswordHash, " +
                    "PasswordSalt = @PasswordSalt, " +
                    "FirstName = @FirstName, " +
                    "LastName = @LastName, " +
                    "Language = @Language, " +
                    "Mobile = @Mobile, " +
                    "Phone = @Phone, " +
                    "Email = @Email, " +
                    "IsPasswordChangeReminderEnabled = @IsPasswordChangeReminderEnabled, " +
                    "PasswordChangeReminderTimeSpanInDays = @PasswordChangeReminderTimeSpanInDays, " +
                    "LastTimePasswordChanged = @LastTimePasswordChanged, " +
                    "GDPRConfirmationTime = @GDPRConfirmationTime " +
                    "WHERE TherapistStringID = @TherapistStringID", conn);
                command.Parameters.Add(new SQLiteParameter("@TherapistStringID", te.ID));
                command.Parameters.Add(new SQLiteParameter("@PasswordHash", passwordData.Attribute("Hash").Value));
                command.Parameters.Add(new SQLiteParameter("@PasswordSalt", passwordData.Attribute("Salt").Value));
                command.Parameters.Add(new SQLiteParameter("@FirstName", te.FirstName));
                command.Parameters.Add(new SQLiteParameter("@LastName", te.LastName));
                command.Parameters.Add(new SQLiteParameter("@Language", te.Language));
                command.Parameters.Add(new SQLiteParameter("@Mobile", te.Mobile));
                command.Parameters.Add(new SQLiteParameter("@Phone", te.Phone));
                command.Parameters.Add(new SQLiteParameter("@Email", te.Email));
                command.Parameters.Add(new SQLiteParameter("@IsPasswordChangeReminderEnabled", te.IsPasswordChangeReminderEnabled));
                command.Parameters.Add(new SQLiteParameter("@PasswordChangeReminderTimeSpanInDays", te.PasswordChangeReminderTimeSpanInDays));
                command.Parameters.Add(new SQLiteParameter("@LastTimePasswordChanged", te.LastTimePasswordChanged));
                command.Parameters.Add(new SQLiteParameter("@GDPRConfirmationTime", te.GDPRConfirmationTime));
                command.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Records the current time, in the same UTC-labelled-Local form used elsewhere, as the
        /// moment the therapist's GDPR notice was confirmed. An unknown login changes no row.
        /// </summary>
        private void markGDPRInformationAsDelivered(string therapistLogin)
        {
            SQLiteConnection conn = new SQLiteConnection(ConnectionString);
            conn.Open();

            try
            {
                SQLiteCommand command = new SQLiteCommand("UPDATE Therapists SET GDPRConfirmationTime = @GDPRConfirmationTime WHERE TherapistStringID = @TherapistStringID", conn);
                command.Parameters.Add(new SQLiteParameter("@TherapistStringID", therapistLogin));
                command.Parameters.Add(new SQLiteParameter("@GDPRConfirmationTime", DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Local)));
                command.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Stores agreement text for a patient or a therapist after checking the caller's session
        /// type. The table and ID column come from the local helpers below.
        /// </summary>
        private void updateAgreements(MinimalDataToIdentifyUserInDatabase userData, string agreements, SessionInfo sessionInfo)
        {
            // Table and column names come only from the fixed literals in this switch, so only
            // those names can reach the interpolated SQL; the agreement text and login stay bound
            // parameters.
            string GetSqlString(UserType userType)
            {
                string tableName = string.Empty;
                string userIdName = string.Empty;

                switch (userType)
                {
                    case UserType.Patient:
                        tableName = "Patients";
                        userIdName = "PatientStringID";
                        break;
                    case UserType.Therapist:
                        tableName = "Therapists";
                        userIdName = "TherapistStringID";
                        break;
                    default:
                        // Only reached for user types other than Patient and Therapist that pass
                        // CanUpdate, for example when target and session share such a type.
                        throw new NotSupportedException("Agreements no supported for this type of user");
                }

                return $"UPDATE {tableName} SET Agreements = @Agreements WHERE {userIdName} = @ID";
            }

            // Allowed when the target's type equals the session's, or when a therapist session
            // updates a patient. A patient session updating a therapist returns false. Only types
            // are compared; userData.Login is not matched against the session here.
            bool CanUpdate()
            {
                if(userData.UserType == sessionInfo.Type)
                    return true;

                if (userData.UserType == UserType.Patient && sessionInfo.Type == UserType.Therapist)
                    return true;

                return false;
            }

            // The permission check runs before any connection is opened, so a refused call touches
            // no database.
            if (!CanUpdate())
                throw new InvalidOperationException("User not allowed to deliver agreements");

            SQLiteConnection conn = new SQLiteConnection(ConnectionString);
            conn.Open();

            try
            {
                SQLiteCommand command = new SQLiteCommand(GetSqlString(userData.UserType), conn);
                command.Parameters.Add(new SQLiteParameter("@Agreements", agreements));
                command.Parameters.Add(new SQLiteParameter("@ID", userData.Login));
                command.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Hashes the new password with the user's existing salt and refuses it as
        /// PasswordNotChanged when the result equals the stored hash, which means the same password
        /// was given again. The salt itself is kept; only the hash and LastTimePasswordChanged
        /// change.
        /// </summary>
        private void changeUserPassword(BaseUserEntity userEntity, UserType userType, string newPassword)
        {
            string passwordHash = PasswordManager.CreateHash(newPassword, userEntity.PasswordSalt);
            
            if (userEntity.PasswordHash == passwordHash)
                throw new EvvanorException(EvvanorExceptionType.PasswordNotChanged);

            SQLiteConnection conn = new SQLiteConnection(ConnectionString);
            // The command is bound to the still-closed connection, which this method opens and
            // closes; the builder only prepares it.
            SQLiteCommand command = getLocalUserPasswordUpdateSQLiteCommand(userType, userEntity.ID, passwordHash, conn);

            try
            {
                //update password
                conn.Open();
                // An ID with no matching row updates nothing and raises nothing.
                command.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Builds, without running, an UPDATE of hash and change time for a patient or therapist,
        /// bound to the caller's connection; the caller owns opening and closing it. "PATIENTS" and
        /// "Patients" name the same table, since SQLite table names are case-insensitive.
        /// </summary>
        private SQLiteCommand getLocalUserPasswordUpdateSQLiteCommand(UserType userType, string userId, string newPasswordHash, SQLiteConnection dbConnection)
        {
            string tableName = null;
            string userIdColumnName = null;

            switch (userType)
            {
                case UserType.Patient:
                    tableName = "PATIENTS";
                    userIdColumnName = "PatientStringID";
                    break;
                case UserType.Therapist:
                    tableName = "Therapists";
                    userIdColumnName = "TherapistStringID";
                    break;
                default:
                    // Any other user type fails here with a plain Exception, before any command
                    // exists.
                    throw new Exception("Unsupported user");
            }

            SQLiteCommand command = new SQLiteCommand($"UPDATE {tableName} SET PasswordHash = @PasswordHash, LastTimePasswordChanged = @LastTimePasswordChanged WHERE {userIdColumnName} = @UserStringID", dbConnection);
            command.Parameters.Add(new SQLiteParameter("@PasswordHash", newPasswordHash));
            command.Parameters.Add(new SQLiteParameter("@UserStringID", userId));
            // The change time uses the same UTC-clock-marked-Local form as the other timestamps in
            // this class.
            command.Parameters.Add(new SQLiteParameter("@LastTimePasswordChanged", DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Local)));

            return command;
        }

        /// <summary>
        /// Loads every therapist row into a list, each with the same PartitionKey taken from
        /// getAdminStringID; an empty table gives an empty list. SQLite errors are not logged or
        /// wrapped here.
        /// </summary>
        private List<TherapistEntity> getTherapistEntities()
        {
            SQLiteConnection conn = new SQLiteConnection(ConnectionString);
            List<TherapistEntity> result = new List<TherapistEntity>();
            string adminStringID = getAdminStringID();

            try
            {
                conn.Open();

                // SessionValidTo and SessionToken are not selected, so those properties keep the
                // values a new TherapistEntity starts with.
                SQLiteCommand command = new SQLiteCommand("SELECT TherapistStringID, PasswordHash, PasswordSalt, FirstName, LastName, Language, Mobile, Phone, Email, IsPasswordChangeReminderEnabled, PasswordChangeReminderTimeSpanInDays, LastTimePasswordChanged, GDPRConfirmationTime, Agreements " +
                    "FROM Therapists;", conn);
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    TherapistEntity te = new TherapistEntity();
                    te.PartitionKey = adminStringID;
                    te.RowKey = reader.GetString(0);
                    te.PasswordHash = reader.GetString(1);
                    te.PasswordSalt = reader.GetString(2);
                    te.FirstName = reader.GetString(3);
                    te.LastName = reader.GetString(4);
                    te.Language = reader.GetString(5);
                    te.Mobile = reader.IsDBNull(6) ? string.Empty : reader.GetString(6);
                    te.Phone = reader.IsDBNull(7) ? string.Empty : reader.GetString(7);
                    te.Email = reader.IsDBNull(8) ? string.Empty : reader.GetString(8);
                    te.IsPasswordChangeReminderEnabled = reader.IsDBNull(9) ? false : reader.GetBoolean(9);
                    te.PasswordChangeReminderTimeSpanInDays = reader.IsDBNull(10) ? 0 : reader.GetInt32(10);
                    te.LastTimePasswordChanged = reader.IsDBNull(11) ? DateTime.MinValue : reader.GetDateTime(11);
                    te.GDPRConfirmationTime = reader.IsDBNull(12) ? DateTime.MinValue : reader.GetDateTime(12);
                    te.Agreements = reader.IsDBNull(13) ? string.Empty : reader.GetString(13);
                    result.Add(te);
                }
            }
            finally
            {
                conn.Close();
            }

            return result;
        }
    }
}
