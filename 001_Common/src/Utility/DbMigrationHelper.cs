/*
 * Brings a SQLite database up to the newest schema by running numbered migration steps one after
 * another. UpdateDB reads the current number from the DBValues row whose Key is 'DBVer'. It then
 * asks getUpdateAction for the step that moves version N to N+1 and hands it to
 * performUpdateFromCurrentVersionToNext, which runs the step and the version bump in one
 * transaction. The run stops at the first version that has no step. Steps range from adding single
 * columns to rebuilding the Patients and ResearchMember tables through temporary copies, and to
 * moving plaintext patient fields into three encrypted columns. Failures are reported to
 * ExceptionHandler.Handle with a tag and rethrown as a system-error exception.
 */
using Evvanor.VR.Entities;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Windows;

namespace Evvanor.Common.Utility
{
    /// <summary>
    /// Holds no state and every member is static. One connection, which must already be open for
    /// the transaction and commands to run, is passed through every helper and step.
    /// </summary>
    public class DbMigrationHelper
    {
        /// <summary>
        /// Updates database to the newest version
        /// </summary>
        public static void UpdateDB(SQLiteConnection dbConnection)
        {
            // Any exception from reading the version or from a step is caught here. That includes
            // the system-error exceptions the helpers below have already thrown after reporting.
            // Each is reported again under the tag 'updateDBUnhandledException' and replaced by a
            // new system-error exception, so callers see one exception type whatever failed.
            try
            {
                // The version is read from the database only once. After that it is tracked in
                // this local counter, which stays in step with the stored row because each
                // committed step writes exactly the next number.
                int currentDbVersion = getDbVersion(dbConnection);
                bool isDbUpdatedToLatestVersion = false;

                // Example: a database at 22 runs steps 22, 23 and 24, reaching 25. On the next
                // pass version 25 has no step, true comes back and the loop ends. Each step
                // commits on its own, so if step 24 fails, the database stays at 24 and the next
                // call resumes from there.
                while (!isDbUpdatedToLatestVersion)
                {
                    // Returns true only when no step exists for the current number. A step that
                    // runs successfully returns false, so the loop goes on to the next version.
                    isDbUpdatedToLatestVersion = performUpdateFromCurrentVersionToNext(currentDbVersion, dbConnection);
                    // On the final pass the counter is still increased, but the value is not read
                    // after the loop.
                    currentDbVersion++;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex, "updateDBUnhandledException");
                throw new EvvanorException(EvvanorExceptionType.SystemError);
            }
        }

        /// <summary>
        /// Returns the stored schema number. Only SQLite errors are turned into a system-error
        /// exception here, tagged 'getDbVersion'.
        /// </summary>
        private static int getDbVersion(SQLiteConnection dbConnection)
        {
            try
            {
                // Versions are written back as text, so Convert.ToInt32 parses a stored "17" into
                // 17. If no 'DBVer' row exists, ExecuteScalar yields null and Convert.ToInt32
                // turns it into 0, which has no step, so UpdateDB then changes nothing.
                // Non-numeric text raises FormatException, which is not caught here and reaches
                // UpdateDB's catch.
                return Convert.ToInt32(new SQLiteCommand("SELECT Value FROM DBValues WHERE Key = 'DBVer'", dbConnection).ExecuteScalar());
            }
            catch (SQLiteException ex)
            {
                ExceptionHandler.Handle(ex, "getDbVersion");
                throw new EvvanorException(EvvanorExceptionType.SystemError);
            }
        }

        /// <summary>
        /// Performs database update from selected version.
        /// </summary>
        /// <returns>True if is final update, false otherwise</returns>
        private static bool performUpdateFromCurrentVersionToNext(int currentDbVersion, SQLiteConnection dbConnection)
        {
            // The step is looked up before any transaction is opened, so the final pass, which
            // finds nothing to do, touches the database no further.
            var updateAction = getUpdateAction(currentDbVersion, dbConnection);
           
            // A null step marks the current number as the latest, so the caller's loop stops and
            // no version row is written.
            if (updateAction == null)
            {
                return true;
            }

            try
            {
                // SQLite transactions belong to the connection, so the step's commands, built
                // without an explicit Transaction, still run inside this one. SQLite also rolls
                // back CREATE, ALTER and DROP, so a failed step leaves tables, columns and the
                // version number as they were.
                using (SQLiteTransaction dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        // The step runs first and the version row is written only after the step
                        // returns. An exception here skips the version update and goes straight to
                        // the rollback.
                        updateAction.Invoke(dbConnection);

                        // The version number is written in the same transaction as the schema
                        // change so that both commit together. If they could separate, a rerun
                        // would repeat steps such as ALTER TABLE ADD COLUMN, and SQLite rejects a
                        // duplicate column name.
                        SQLiteCommand updateVersionCommand = new SQLiteCommand("UPDATE DBValues SET Value = @Version,Date = @Date WHERE Key = 'DBVer'", dbConnection);
                        // Stored as text: migrating from 16 writes "17", which getDbVersion parses
                        // back on the next run.
                        updateVersionCommand.Parameters.Add(new SQLiteParameter("Version", (currentDbVersion + 1).ToString()));
                        // ToShortDateString formats with the current culture, so the text stored
                        // in Date depends on the machine's regional settings.
                        updateVersionCommand.Parameters.Add(new SQLiteParameter("Date", DateTime.Now.ToShortDateString()));
                        updateVersionCommand.ExecuteNonQuery();
                        // Commit happens only after both the step and the version update
                        // succeeded. Up to this point nothing of the step is visible in the
                        // database file.
                        dbTransaction.Commit();
                    }
                    catch
                    {
                        // Any exception type rolls the step back, not only SQLite errors. The bare
                        // throw then passes the same exception on with its stack trace intact.
                        dbTransaction.Rollback();
                        throw;
                    }
                }
            }
            catch (SQLiteException ex)
            {
                // The tag names the failed transition; a failure while migrating 16 to 17 is
                // reported as "from16to17". Only SQLite errors are converted here. Others, for
                // example from the encryption helper in step 17, reach UpdateDB unchanged.
                ExceptionHandler.Handle(ex, "from" + currentDbVersion.ToString() + "to" + (currentDbVersion + 1).ToString());
                throw new EvvanorException(EvvanorExceptionType.SystemError);
            }

            // Returning false tells UpdateDB that a step was applied and another version may
            // follow.
            return false;
        }

        /// <summary>
        /// Gets database update action to perform
        /// </summary>
        private static Action<SQLiteConnection> getUpdateAction(int currentDbVersion, SQLiteConnection dbConnection)
        {
            // Case N returns the step that turns a version-N database into version N+1, so cases 1
            // to 24 bring the schema to 25. The SQL commands are built inside the lambdas and run
            // only when the action is invoked. The lambda parameter and the captured connection
            // are the same object here, because performUpdateFromCurrentVersionToNext passes one
            // connection to both this method and Invoke.
            switch (currentDbVersion)
            {
                // Version 1 to 2: adds the Protocols table, sets its starting id, adds patient
                // settings and creates the therapist task table.
                case 1:
                    return (dbconnection) =>
                    {
                        SQLiteCommand createProtocolsTable = new SQLiteCommand("CREATE TABLE `Protocols`" +
                                                                                                   "(" +
                                                                                                   "`ProtocolID` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE," +
                                                                                                   "`xProtocol` TEXT NOT NULL" +
                                                                                                   ")", dbConnection);

                        // SQLite's AUTOINCREMENT takes one more than the larger of the stored
                        // sequence value and the largest existing id, so the first Protocols row
                        // gets ProtocolID 102. The table name is bound as a parameter because it
                        // is compared as a value in the sqlite_sequence row, not used as an
                        // identifier.
                        SQLiteCommand setProtocolsAutoIncrement = new SQLiteCommand("INSERT INTO `sqlite_sequence` VALUES(@Table, 101) ", dbConnection);
                        setProtocolsAutoIncrement.Parameters.Add(new SQLiteParameter("@Table", "Protocols"));

                        // Existing patients get NULL in xSettings, because ADD COLUMN without a
                        // DEFAULT fills old rows with NULL.
                        SQLiteCommand addPatientsSettingsColumn = new SQLiteCommand("ALTER TABLE Patients ADD COLUMN xSettings TEXT;", dbConnection);

                        // TherapistTaskID is an INTEGER PRIMARY KEY without AUTOINCREMENT, so
                        // SQLite assigns the largest existing id plus one and may hand out an id
                        // again after the highest row is deleted.
                        SQLiteCommand createTherapistTasksTable = new SQLiteCommand("CREATE TABLE `TherapisTasks`" +
                                                                                    "(" +
                                                                                        "`TherapistTaskID` INTEGER NOT NULL PRIMARY KEY," +
                                                                                        "`TherapistStringID` TEXT NOT NULL," +
                                                                                        "`TaskType` TEXT NOT NULL," +
                                                                                        "`IsAnyDateTask` INTEGER NOT NULL," +
                                                                                        "`TimeFinished` INTEGER NOT NULL," +
                                                                                        "`xData` TEXT NOT NULL" +
                                                                                   ")", dbConnection);

                        // Protocols must be created before the sqlite_sequence insert, because
                        // SQLite creates sqlite_sequence only once some AUTOINCREMENT table
                        // exists. On a database without one, the insert would otherwise fail and
                        // roll back the step.
                        createProtocolsTable.ExecuteNonQuery();
                        setProtocolsAutoIncrement.ExecuteNonQuery();
                        addPatientsSettingsColumn.ExecuteNonQuery();
                        createTherapistTasksTable.ExecuteNonQuery();
                    };
                // Version 2 to 3. Weight is added here as INTEGER; step 16 rebuilds Patients to
                // make it REAL.
                case 2:
                    return (dbconnection) =>
                    {
                        SQLiteCommand addWorkoutsMetadataColumn = new SQLiteCommand("ALTER TABLE Workouts ADD COLUMN xMetadata TEXT;", dbConnection);
                        SQLiteCommand addPatientsWeightColumn = new SQLiteCommand("ALTER TABLE Patients ADD COLUMN Weight INTEGER;", dbConnection);

                        addWorkoutsMetadataColumn.ExecuteNonQuery();
                        addPatientsWeightColumn.ExecuteNonQuery();
                    };
                // Version 3 to 4: creates the research tables. The ResearchID columns of
                // ResearchMember and ResearchWorkoutSummary hold Research ids, but no foreign key
                // constraint is declared, so SQLite does not check them.
                case 3:
                    return (dbconnection) =>
                    {
                        SQLiteCommand createResearchTable = new SQLiteCommand("CREATE TABLE `Research`" +
                                                                                                     "(" +
                                                                                                            "`ResearchID` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE," +
                                                                                                            "`Name` TEXT NOT NULL," +
                                                                                                            "`Description` TEXT NOT NULL," +
                                                                                                            "`xWorkoutTemplate` TEXT NOT NULL," +
                                                                                                            "`xGroups` TEXT NOT NULL," +
                                                                                                            "`xExecutions` TEXT NOT NULL," +
                                                                                                            "`IsArchived` INTEGER NOT NULL" +
                                                                                                     ")", dbConnection);

                        // Created here with six columns. Step 4 appends xTasks, and step 17
                        // rebuilds the table without FirstName and LastName. The rebuild's
                        // temporary table copies with SELECT *, so it lists these six columns and
                        // then xTasks in exactly this order.
                        SQLiteCommand createResearchMemberTable = new SQLiteCommand("CREATE TABLE `ResearchMember`" +
                                                                                                  "(" +
                                                                                                          "`ResearchMemberID` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE," +
                                                                                                          "`ResearchID` INTEGER NOT NULL," +
                                                                                                          "`GroupID` TEXT NOT NULL," +
                                                                                                          "`PatientID` TEXT NOT NULL," +
                                                                                                          "`FirstName` TEXT NOT NULL," +
                                                                                                          "`LastName` TEXT NOT NULL" +
                                                                                                  ")", dbConnection);

                        SQLiteCommand createResearchWorkoutSummaryTable = new SQLiteCommand("CREATE TABLE `ResearchWorkoutSummary`" +
                                                                                                     "(" +
                                                                                                             "`ResearchWorkoutSummaryID` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE," +
                                                                                                             "`ResearchID` INTEGER NOT NULL," +
                                                                                                             "`DeviationFromPlan` INTEGER NOT NULL," +
                                                                                                             "`ExecutionIndex` INTEGER NOT NULL," +
                                                                                                             "`GroupID` TEXT NOT NULL," +
                                                                                                             "`PatientStringID` TEXT NOT NULL," +
                                                                                                             "`xResults` TEXT NOT NULL" +
                                                                                                     ")", dbConnection);

                        createResearchTable.ExecuteNonQuery();
                        createResearchMemberTable.ExecuteNonQuery();
                        createResearchWorkoutSummaryTable.ExecuteNonQuery();
                    };
                // Version 4 to 5: appends xTasks as the seventh ResearchMember column, NULL for
                // existing members.
                case 4:
                    return (dbconnection) =>
                    {
                        SQLiteCommand addResearchMemberTasksColumn = new SQLiteCommand("ALTER TABLE ResearchMember ADD COLUMN xTasks TEXT;", dbConnection);

                        addResearchMemberTasksColumn.ExecuteNonQuery();
                    };
                // Version 5 to 6 changes no schema. The step exists so the version row still moves
                // from 5 to 6 and the run continues to case 6.
                case 5:
                    return (dbconnection) =>
                    {
                        // Do nothing special here
                    };
                // Version 6 to 7: adds the Instructions table.
                case 6:
                    return (dbconnection) =>
                    {
                        SQLiteCommand createInstructionsTable = new SQLiteCommand("CREATE TABLE `Instructions`" +
                                                                                         "(" +
                                                                                                "`InstructionsID` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE," +
                                                                                                "`InstructionsValue` TEXT NOT NULL" +
                                                                                         ")", dbConnection);

                        createInstructionsTable.ExecuteNonQuery();
                    };
                // Version 7 to 8: appends SmartcardToken to Patients, which the later Patients
                // rebuilds keep.
                case 7:
                    return (dbconnection) =>
                    {
                        SQLiteCommand addSmartcardTokenColumn = new SQLiteCommand("ALTER TABLE Patients ADD COLUMN SmartcardToken TEXT;", dbConnection);
                        addSmartcardTokenColumn.ExecuteNonQuery();
                    };
                // Version 8 to 9: adds ExtId to Patients and a commit time to Workouts that is
                // filled from the finish time.
                case 8:
                    return (dbconnection) =>
                    {
                        SQLiteCommand addExtIdColumn = new SQLiteCommand("ALTER TABLE Patients ADD COLUMN ExtId TEXT;", dbConnection);
                        // SQLite accepts ADD COLUMN with NOT NULL only when a non-null DEFAULT is
                        // given, so every existing workout gets 0 here.
                        SQLiteCommand addCommitedTimeColumn = new SQLiteCommand("ALTER TABLE Workouts ADD COLUMN TimeCommited INTEGER DEFAULT 0 NOT NULL;", dbConnection);
                        // Runs after the column exists and fills only rows still at 0. Example: a
                        // workout with TimeFinished 1500 gets TimeCommited 1500.
                        SQLiteCommand copyFinishedTime = new SQLiteCommand("UPDATE Workouts SET TimeCommited = TimeFinished WHERE TimeCommited = 0", dbConnection);

                        addExtIdColumn.ExecuteNonQuery();
                        addCommitedTimeColumn.ExecuteNonQuery();
                        copyFinishedTime.ExecuteNonQuery();
                    };
                // Version 9 to 10: appends PreplayDuration to Workouts as TEXT, NULL for existing
                // workouts.
                case 9:
                    return (dbconnection) =>
                    {
                        SQLiteCommand addPreplayDurationColumn = new SQLiteCommand("ALTER TABLE Workouts ADD COLUMN PreplayDuration TEXT;", dbConnection);
                        addPreplayDurationColumn.ExecuteNonQuery();
                    };
                // Version 10 to 11: appends ExtId2 to Patients. Step 17 later moves both ExtId
                // values into the encrypted institution-only data.
                case 10:
                    return (dbconnection) =>
                    {
                        SQLiteCommand addExtId2Column = new SQLiteCommand("ALTER TABLE Patients ADD COLUMN ExtId2 TEXT;", dbConnection);
                        addExtId2Column.ExecuteNonQuery();
                    };
                // Version 11 to 12: adds the Logs table. Apart from the id, ActionParameters is
                // the only column that accepts NULL.
                case 11:
                    return (dbconnection) =>
                    {
                        SQLiteCommand createLogTable = new SQLiteCommand("CREATE TABLE `Logs`" +
                                                                                 "(" +
                                                                                        "`LogID` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE," +
                                                                                        "`Performer` TEXT NOT NULL," +
                                                                                        "`UserID` TEXT NOT NULL," +
                                                                                        "`ActionType` TEXT NOT NULL," +
                                                                                        "`ActionParameters` TEXT," +
                                                                                        "`Date` DateTime NOT NULL" +
                                                                                 ")", dbConnection);
                        createLogTable.ExecuteNonQuery();
                    };
                // Version 12 to 13: adds the same three password-reminder columns to Patients and
                // to Therapists, all NULL for existing rows. The Patients columns are appended in
                // this order, which the step 16 rebuild copies by position.
                case 12:
                    return (dbconnection) =>
                    {
                        SQLiteCommand addPasswordChangeReminderEnabled = new SQLiteCommand("ALTER TABLE Patients ADD COLUMN IsPasswordChangeReminderEnabled BIT", dbConnection);
                        SQLiteCommand addPasswordChangeReminderInterval = new SQLiteCommand("ALTER TABLE Patients ADD COLUMN PasswordChangeReminderTimeSpanInDays INTEGER", dbConnection);
                        SQLiteCommand addLastTimeChanged = new SQLiteCommand("ALTER TABLE Patients ADD COLUMN LastTimePasswordChanged DateTime", dbConnection);

                        SQLiteCommand addPasswordChangeReminderEnabledToTherapist = new SQLiteCommand("ALTER TABLE Therapists ADD COLUMN IsPasswordChangeReminderEnabled BIT", dbConnection);
                        SQLiteCommand addPasswordChangeReminderIntervalToTherapist = new SQLiteCommand("ALTER TABLE Therapists ADD COLUMN PasswordChangeReminderTimeSpanInDays INTEGER", dbConnection);
                        SQLiteCommand addLastTimeChangedToTherapist = new SQLiteCommand("ALTER TABLE Therapists ADD COLUMN LastTimePasswordChanged DateTime", dbConnection);

                        addPasswordChangeReminderEnabled.ExecuteNonQuery();
                        addPasswordChangeReminderInterval.ExecuteNonQuery();
                        addLastTimeChanged.ExecuteNonQuery();

                        addPasswordChangeReminderEnabledToTherapist.ExecuteNonQuery();
                        addPasswordChangeReminderIntervalToTherapist.ExecuteNonQuery();
                        addLastTimeChangedToTherapist.ExecuteNonQuery();
                    };
                // Version 13 to 14: adds GDPRConfirmationTime to Therapists, NULL until set.
                case 13:
                    return (dbconnection) =>
                    {
                        SQLiteCommand addGDPRNotificationTime = new SQLiteCommand("ALTER TABLE Therapists ADD COLUMN GDPRConfirmationTime DateTime", dbConnection);

                        addGDPRNotificationTime.ExecuteNonQuery();
                    };
                // Version 14 to 15: adds FaceRecognitionActiveTo to Admins and PersonID to
                // Patients. PersonID is the last Patients column before step 16, and it ends the
                // column lists of that rebuild.
                case 14:
                    return (dbconnection) =>
                    {
                        SQLiteCommand addFaseIdFieldToResearcher = new SQLiteCommand("ALTER TABLE Admins ADD COLUMN FaceRecognitionActiveTo DateTime;", dbConnection);
                        SQLiteCommand addFaseIdFieldToPatient = new SQLiteCommand("ALTER TABLE Patients ADD COLUMN PersonID TEXT;", dbConnection);

                        addFaseIdFieldToResearcher.ExecuteNonQuery();
                        addFaseIdFieldToPatient.ExecuteNonQuery();
                    };
                // Version 15 to 16: both columns are UNIQUE, so each offline id appears in at most
                // one row and each online id does too, giving a one-to-one pairing.
                case 15:
                    return (dbconnection) =>
                    {
                        SQLiteCommand createConvertedPatientsTable = new SQLiteCommand("CREATE TABLE `AwaitingConvertedPatients`" +
                                                                                         "(" +
                                                                                                "`OfflinePatientStringID` TEXT NOT NULL UNIQUE," +
                                                                                                "`OnlinePatientStringID` TEXT NOT NULL UNIQUE" +
                                                                                         ")", dbConnection);

                        createConvertedPatientsTable.ExecuteNonQuery();
                    };
                // Version 16 to 17: turns Patients.Weight from INTEGER into REAL by rebuilding the
                // table.
                case 16:
                    return (dbconnection) =>
                    {
                        changePatientWeightToDouble(dbconnection);
                    };
                // Version 17 to 18: the encryption reads Weight as a double, which matches the
                // REAL column made in step 16. Both calls share this step's transaction, so a
                // failure in either rolls back the whole step.
                case 17:
                    return (dbconnection) =>
                    {
                        encryptPatient(dbconnection);
                        transformResearchMember(dbconnection);
                    };
                // Version 18 to 19: Sockinfo is appended after the step 17 rebuild, so it follows
                // EncryptedSharedData in the Patients column order.
                case 18:
                    return (dbconnection) =>
                    {
                        SQLiteCommand addSockInfoColumm = new SQLiteCommand("ALTER TABLE Patients ADD COLUMN Sockinfo TEXT;", dbConnection);
                        addSockInfoColumm.ExecuteNonQuery();
                    };
                // Version 19 to 20: adds an Agreements column to both Patients and Therapists.
                case 19:
                    return (dbconnection) =>
                    {
                        SQLiteCommand addAgreementInfoPatient = new SQLiteCommand("ALTER TABLE Patients ADD COLUMN Agreements TEXT;", dbConnection);
                        SQLiteCommand addAgreementInfoTherapist = new SQLiteCommand("ALTER TABLE Therapists ADD COLUMN Agreements TEXT;", dbConnection);

                        addAgreementInfoPatient.ExecuteNonQuery();
                        addAgreementInfoTherapist.ExecuteNonQuery();
                    };
                // Version 20 to 21: appends xActiveTherapistTasks to Patients, NULL for existing
                // patients.
                case 20:
                    return (dbconnection) =>
                    {
                        SQLiteCommand addActiveTherapistTask = new SQLiteCommand("ALTER TABLE Patients ADD COLUMN xActiveTherapistTasks TEXT;", dbConnection);
                        addActiveTherapistTask.ExecuteNonQuery();
                    };
                // Version 21 to 22: NOT NULL with DEFAULT 0 gives every existing workout an
                // AnalyticsSent value of 0.
                case 21:
                    return (dbconnection) =>
                    {
                        SQLiteCommand addAnalyticsOptimizationToWorkout = new SQLiteCommand("ALTER TABLE Workouts ADD COLUMN AnalyticsSent BIT NOT NULL DEFAULT 0;", dbConnection);
                        addAnalyticsOptimizationToWorkout.ExecuteNonQuery();
                    };
                // Version 22 to 23: appends xAggregateReport to Workouts as TEXT.
                case 22:
                    return (dbconnection) =>
                    {
                        SQLiteCommand addAnalyticsMetadataOptimizationToWorkout = new SQLiteCommand("ALTER TABLE Workouts ADD COLUMN xAggregateReport TEXT;", dbConnection);
                        addAnalyticsMetadataOptimizationToWorkout.ExecuteNonQuery();
                    };
                // Version 23 to 24: creates the Distributors, Suppliers, Producers, Exclusivities
                // and Orders tables.
                case 23:
                    return (dbconnection) =>
                    {
                        SQLiteCommand createProducersTable = new SQLiteCommand("CREATE TABLE `Producers`" +
                                                                                 "(" +
                                                                                        "`ID` TEXT NOT NULL PRIMARY KEY," +
                                                                                        "`PasswordHash` TEXT NOT NULL," +
                                                                                        "`PasswordSalt` TEXT NOT NULL," +
                                                                                        "`SessionToken` TEXT," +
                                                                                        "`SessionValidTo` DateTime," +
                                                                                        "`FirstName` TEXT," +
                                                                                        "`LastName` TEXT," +
                                                                                        "`Language` TEXT," +
                                                                                        "`xSubscriptionPlansDatabase` TEXT" +
                                                                                 ")", dbConnection);

                        // The composite primary key allows at most one row, and so one
                        // DistributorId, for each Country and Module pair.
                        SQLiteCommand createExclusivitiesTable = new SQLiteCommand("CREATE TABLE `Exclusivities`" +
                                                                                 "(" +
                                                                                        "`Country` TEXT NOT NULL," +
                                                                                        "`Module` TEXT NOT NULL," +
                                                                                        "`DistributorId` TEXT NOT NULL," +
                                                                                        "PRIMARY KEY (`Country`, `Module`)" +
                                                                                 ")", dbConnection);

                        // OrderId uses AUTOINCREMENT, so ids of deleted orders are not handed out
                        // again. Client and vendor are each stored as an id plus a type text.
                        SQLiteCommand createOrdersTable = new SQLiteCommand("CREATE TABLE `Orders`" +
                                                                                 "(" +
                                                                                        "`OrderId` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE," +
                                                                                        "`ClientId` TEXT NOT NULL," +
                                                                                        "`ClientType` TEXT NOT NULL," +
                                                                                        "`VendorId` TEXT NOT NULL," +
                                                                                        "`VendorType` TEXT NOT NULL," +
                                                                                        "`Status` TEXT NOT NULL," +
                                                                                        "`Created` DateTime NOT NULL," +
                                                                                        "`LastStatusChanged` DateTime NOT NULL," +
                                                                                        "`MarkedAsPaid` DateTime," +
                                                                                        "`xOrderBody` TEXT," +
                                                                                        "`PONumber` TEXT," +
                                                                                        "`InvoiceNumber` TEXT," +
                                                                                        "`ProformaNumber` TEXT," +
                                                                                        "`Comments` TEXT" +
                                                                                 ")", dbConnection);

                        // Distributors and Suppliers share one column layout and differ only in
                        // their last column. All five tables are created in this step's
                        // transaction, so a failure leaves none of them.
                        createFacilityUsersTable("Distributors", "xInventory", dbconnection);
                        createFacilityUsersTable("Suppliers", "xAllowedModules", dbconnection);
                        createProducersTable.ExecuteNonQuery();
                        createExclusivitiesTable.ExecuteNonQuery();
                        createOrdersTable.ExecuteNonQuery();
                    };
                // Version 24 to 25: adds the Documents and SimpleTrialWorkouts tables.
                case 24:
                    return (dbconnection) =>
                    {
                        // The composite key lets each user hold many documents but only one per
                        // DocumentID.
                        SQLiteCommand createDocumentsTable = new SQLiteCommand("CREATE TABLE `Documents`" +
                                                                                 "(" +
                                                                                        "`UserID` TEXT NOT NULL," +
                                                                                        "`DocumentID` TEXT NOT NULL," +
                                                                                        "`Type` INTEGER NOT NULL," +
                                                                                        "`Content` TEXT," +
                                                                                        "`TimeCreated` DateTime NOT NULL," +
                                                                                        "`TimeLastModified` DateTime NOT NULL," +
                                                                                        "PRIMARY KEY (`UserID`, `DocumentID`)" +
                                                                                 ")", dbConnection);

                        // One row per computer and time stamp; a second workout with the same pair
                        // is rejected by the primary key.
                        SQLiteCommand createSimpleTrialWorkoutsTable = new SQLiteCommand("CREATE TABLE `SimpleTrialWorkouts`" +
                                                                                 "(" +
                                                                                        "`ComputerHardwareId` TEXT NOT NULL," +
                                                                                        "`TimeStamp` INTEGER NOT NULL," +
                                                                                        "`WorkoutTemplateName` TEXT," +
                                                                                        "`Completeness` INTEGER NOT NULL," +
                                                                                        "`AvgAccuracy` INTEGER NOT NULL," +
                                                                                        "PRIMARY KEY (`ComputerHardwareId`, `TimeStamp`)" +
                                                                                 ")", dbConnection);

                        createDocumentsTable.ExecuteNonQuery();
                        createSimpleTrialWorkoutsTable.ExecuteNonQuery();
                    };
                // Every number without a case returns null, including 0 (no version row),
                // negatives and 25 or above. A gap in the numbering would therefore end the run at
                // the gap.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates the table of users that are institutions (distributors, suppliers): their login, session and facility
        /// columns and one XML column of their own.
        /// </summary>
        private static void createFacilityUsersTable(string tableName, string xColumnName, SQLiteConnection dbConnection)
        {
            // Identifiers cannot be bound as SQL parameters, so the table and column names are
            // interpolated into the statement text. The two calls in step 23 pass fixed literals.
            // The result is 22 shared columns plus the one named by xColumnName.
            SQLiteCommand createTable = new SQLiteCommand($"CREATE TABLE `{tableName}`" +
                                                                     "(" +
                                                                            "`ID` TEXT NOT NULL PRIMARY KEY," +
                                                                            "`PasswordHash` TEXT NOT NULL," +
                                                                            "`PasswordSalt` TEXT NOT NULL," +
                                                                            "`SessionToken` TEXT," +
                                                                            "`SessionValidTo` DateTime," +
                                                                            "`LastTimePasswordChanged` DateTime," +
                                                                            "`FirstName` TEXT," +
                                                                            "`LastName` TEXT," +
                                                                            "`Email` TEXT," +
                                                                            "`Mobile` TEXT," +
                                                                            "`Phone` TEXT," +
                                                                            "`Language` TEXT," +
                                                                            "`Country` TEXT," +
                                                                            "`Address` TEXT," +
                                                                            "`City` TEXT," +
                                                                            "`Department` TEXT," +
                                                                            "`InstitutionName` TEXT," +
                                                                            "`LogoPath` TEXT," +
                                                                            "`PostalCode` TEXT," +
                                                                            "`IsPasswordChangeReminderEnabled` BIT," +
                                                                            "`PasswordChangeReminderTimeSpanInDays` INTEGER," +
                                                                            "`Agreements` TEXT," +
                                                                            $"`{xColumnName}` TEXT" +
                                                                     ")", dbConnection);
            // Called from inside step 23, so the table creation is part of that step's
            // transaction.
            createTable.ExecuteNonQuery();
        }

        /// <summary>
        /// Uses patient table copy twice to change column type
        /// </summary>
        private static void changePatientWeightToDouble(SQLiteConnection dbConnection)
        {
            // SQLite's ALTER TABLE cannot change a column type, so the table is copied out,
            // dropped and recreated. This temporary table repeats the current Patients layout
            // column for column, because the copy uses SELECT * and matches by position. From
            // xSettings on, the order follows the columns appended by steps 1, 2, 7, 8, 10, 12 and
            // 14.
            SQLiteCommand createTempPatientTable = new SQLiteCommand("CREATE TABLE `PatientsTemp`" +
                                                                                $@"(
											    `PatientID`	INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,
                                                `PatientStringID` TEXT NOT NULL UNIQUE,
                                                `CreationTime` DateTime NOT NULL,
											    `LoginToken`	TEXT,
											    `PasswordHash`	TEXT NOT NULL,
											    `PasswordSalt`	TEXT NOT NULL,
											    `FirstName`	TEXT NOT NULL,
											    `LastName`	TEXT NOT NULL,
											    `Language`	TEXT NOT NULL,
											    `Sex`	TEXT NOT NULL,
											    `BirthDate`	DateTime NOT NULL,
											    `BodyHeight`	INTEGER NOT NULL,
											    `Mobile`	TEXT,
											    `Phone`	TEXT,
											    `Email`	TEXT,
											    `IsFlagged`	INTEGER,
											    `IsSuspended`	INTEGER,
											    `LastWorkoutTime`	DateTime,
											    `FlagDismissedTime`	DateTime,
											    `AssignedTherapistStringID`	TEXT,
											    `LastMessageRecivedTime`	DateTime,
											    `LastMessageRecivedTimeByPatient` DateTime,
											    `LastTimeMessageReadByPatient` DateTime,
                                                `SessionToken`  TEXT,
                                                `SessionValidTo`    DateTime,
                                                `xSettings` TEXT,
                                                `Weight` INTEGER,
                                                `SmartcardToken` TEXT,
                                                `ExtId` TEXT,
                                                `ExtId2` TEXT,
                                                `IsPasswordChangeReminderEnabled` BIT,
                                                `PasswordChangeReminderTimeSpanInDays` INTEGER,
                                                `LastTimePasswordChanged` DateTime,
                                                `PersonID` TEXT
											    );" , dbConnection);

            // Copies every row by column position into the temporary table, so a count or order
            // mismatch would fail or shift values.
            SQLiteCommand copyPatientTable = new SQLiteCommand("INSERT INTO PatientsTemp SELECT * FROM Patients", dbConnection);
            SQLiteCommand dropNormalPatientTable = new SQLiteCommand("DROP TABLE Patients", dbConnection);

            // Identical to the temporary layout except that Weight is REAL. With REAL affinity
            // SQLite stores copied integers as floating point, so a weight of 72 becomes 72.0.
            SQLiteCommand createNewPatientTable = new SQLiteCommand($@"CREATE TABLE `Patients`
                                            ( 
											    `PatientID`	INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,
                                                `PatientStringID` TEXT NOT NULL UNIQUE,
                                                `CreationTime` DateTime NOT NULL,
											    `LoginToken`	TEXT,
											    `PasswordHash`	TEXT NOT NULL,
											    `PasswordSalt`	TEXT NOT NULL,
											    `FirstName`	TEXT NOT NULL,
											    `LastName`	TEXT NOT NULL,
											    `Language`	TEXT NOT NULL,
											    `Sex`	TEXT NOT NULL,
											    `BirthDate`	DateTime NOT NULL,
											    `BodyHeight`	INTEGER NOT NULL,
											    `Mobile`	TEXT,
											    `Phone`	TEXT,
											    `Email`	TEXT,
											    `IsFlagged`	INTEGER,
											    `IsSuspended`	INTEGER,
											    `LastWorkoutTime`	DateTime,
											    `FlagDismissedTime`	DateTime,
											    `AssignedTherapistStringID`	TEXT,
											    `LastMessageRecivedTime`	DateTime,
											    `LastMessageRecivedTimeByPatient` DateTime,
											    `LastTimeMessageReadByPatient` DateTime,
                                                `SessionToken`  TEXT,
                                                `SessionValidTo`    DateTime,
                                                `xSettings` TEXT,
                                                `Weight` REAL,
                                                `SmartcardToken` TEXT,
                                                `ExtId` TEXT,
                                                `ExtId2` TEXT,
                                                `IsPasswordChangeReminderEnabled` BIT,
                                                `PasswordChangeReminderTimeSpanInDays` INTEGER,
                                                `LastTimePasswordChanged` DateTime,
                                                `PersonID` TEXT
											    );", dbConnection);

            // PatientID values are copied explicitly, so every patient keeps its existing id.
            SQLiteCommand copyfromTempTableToNewTable = new SQLiteCommand("INSERT INTO Patients SELECT * FROM PatientsTemp", dbConnection);
            SQLiteCommand dropTempPatientTable = new SQLiteCommand("DROP TABLE PatientsTemp", dbConnection);

            // Patients is dropped only after its rows are in PatientsTemp, and PatientsTemp only
            // after they are copied back. All six statements belong to step 16's transaction.
            createTempPatientTable.ExecuteNonQuery();
            copyPatientTable.ExecuteNonQuery();
            dropNormalPatientTable.ExecuteNonQuery();

            createNewPatientTable.ExecuteNonQuery();
            copyfromTempTableToNewTable.ExecuteNonQuery();
            dropTempPatientTable.ExecuteNonQuery();
        }

        /// <summary>
        /// Changes patient's columns to encrypted forms 
        /// </summary>
        private static void encryptPatient(SQLiteConnection dbConnection)
        {
            // The order matters: the encrypted columns must exist before they are filled, and the
            // plaintext columns may be dropped only after their values were read and encrypted.
            addNewColumns(dbConnection);
            insertEncryptedData(dbConnection);
            removeUnusedColumns(dbConnection);
        }
        /// <summary>
        /// Appends the three columns in this order at the end of Patients. removeUnusedColumns then
        /// copies with SELECT * and expects them in exactly this position.
        /// </summary>
        private static void addNewColumns(SQLiteConnection dbConnection)
        {
            SQLiteCommand addEncryptedPatientOnlyData = new SQLiteCommand("ALTER TABLE Patients ADD COLUMN EncryptedPatientOnlyData TEXT", dbConnection);
            SQLiteCommand addEncryptedPatientInstitutionData = new SQLiteCommand("ALTER TABLE Patients ADD COLUMN EncryptedInstitutionOnlyData TEXT", dbConnection);
            SQLiteCommand addEncryptedPatientSharedData = new SQLiteCommand("ALTER TABLE Patients ADD COLUMN EncryptedSharedData TEXT", dbConnection);
        
            addEncryptedPatientOnlyData.ExecuteNonQuery();
            addEncryptedPatientInstitutionData.ExecuteNonQuery();
            addEncryptedPatientSharedData.ExecuteNonQuery();
        }
        private static void insertEncryptedData(SQLiteConnection dbConnection)
        {
            // The result columns are read by index: 0 is FirstName through 11 for ExtId2, with
            // PatientID last at 12.
            SQLiteCommand getDecryptedPatientData = new SQLiteCommand("SELECT FirstName, LastName, Language, Sex, BirthDate, BodyHeight, Mobile, Phone, Email, Weight, ExtId, ExtId2, PatientID FROM Patients", dbConnection);
            SQLiteDataReader decryptedPatientsDataReader = getDecryptedPatientData.ExecuteReader();
            
            // Tuple layout: Item1 is PatientID, Item2 the patient-only data, Item3 the
            // institution-only data and Item4 the shared data.
            List<Tuple<int, PatientEncryptionUtility.PatientOnlyData, PatientEncryptionUtility.InstitutionOnlyData, PatientEncryptionUtility.SharedData>> encryptedPatientData = new List<Tuple<int, PatientEncryptionUtility.PatientOnlyData, PatientEncryptionUtility.InstitutionOnlyData, PatientEncryptionUtility.SharedData>>();

            // All rows are read into the list before any UPDATE runs, so no update is issued while
            // this reader is still stepping through Patients.
            while (decryptedPatientsDataReader.Read())
            {
                PatientEncryptionUtility.PatientOnlyData patientOnlyData = new PatientEncryptionUtility.PatientOnlyData();
                PatientEncryptionUtility.InstitutionOnlyData institutionOnlyData = new PatientEncryptionUtility.InstitutionOnlyData();
                PatientEncryptionUtility.SharedData sharedData = new PatientEncryptionUtility.SharedData();
                
                // Names go to the shared data. Language, sex, birth date, height, phone numbers,
                // email and weight go to the patient-only data, and both external ids go to the
                // institution-only data.
                int patientId = decryptedPatientsDataReader.GetInt32(12);
                // Nullable text columns become empty strings when NULL, so the encrypted data gets
                // no null strings.
                sharedData.FirstName = decryptedPatientsDataReader.IsDBNull(0) ? String.Empty : decryptedPatientsDataReader.GetString(0);
                sharedData.LastName = decryptedPatientsDataReader.IsDBNull(1) ? String.Empty : decryptedPatientsDataReader.GetString(1);
                patientOnlyData.Language = decryptedPatientsDataReader.IsDBNull(2) ? String.Empty : decryptedPatientsDataReader.GetString(2);
                patientOnlyData.Sex = decryptedPatientsDataReader.IsDBNull(3) ? String.Empty : decryptedPatientsDataReader.GetString(3);
                // BirthDate and BodyHeight are read without a NULL check. Both are declared NOT
                // NULL in the Patients layout of step 16.
                patientOnlyData.BirthDate = decryptedPatientsDataReader.GetDateTime(4);
                patientOnlyData.BodyHeight = decryptedPatientsDataReader.GetInt32(5);
                patientOnlyData.Mobile = decryptedPatientsDataReader.IsDBNull(6) ? String.Empty : decryptedPatientsDataReader.GetString(6);
                patientOnlyData.Phone = decryptedPatientsDataReader.IsDBNull(7) ? String.Empty : decryptedPatientsDataReader.GetString(7);
                patientOnlyData.Email = decryptedPatientsDataReader.IsDBNull(8) ? String.Empty : decryptedPatientsDataReader.GetString(8);
                // A NULL weight becomes 0. GetDouble matches the REAL column created in step 16.
                patientOnlyData.BodyWeight = decryptedPatientsDataReader.IsDBNull(9) ? 0 : decryptedPatientsDataReader.GetDouble(9);
                institutionOnlyData.ExtId = decryptedPatientsDataReader.IsDBNull(10) ? String.Empty : decryptedPatientsDataReader.GetString(10);
                institutionOnlyData.ExtId2 = decryptedPatientsDataReader.IsDBNull(11) ? String.Empty : decryptedPatientsDataReader.GetString(11);

                encryptedPatientData.Add(new Tuple<int, PatientEncryptionUtility.PatientOnlyData, PatientEncryptionUtility.InstitutionOnlyData, PatientEncryptionUtility.SharedData>(patientId, patientOnlyData, institutionOnlyData, sharedData));
            }

            // One parameterized UPDATE per patient, matched by PatientID. The plaintext columns
            // stay in place until removeUnusedColumns drops them.
            foreach (var tuple in encryptedPatientData)
            {
                SQLiteCommand updateEncryptedTables = new SQLiteCommand("UPDATE Patients SET EncryptedPatientOnlyData = @EncryptedPatientOnlyData, EncryptedInstitutionOnlyData = @EncryptedInstitutionOnlyData, EncryptedSharedData = @EncryptedSharedData WHERE PatientID = @PatientID", dbConnection);
                // Each group is passed to its own PatientEncryptionUtility method, and the
                // returned values are stored as parameters in the matching column.
                updateEncryptedTables.Parameters.Add(new SQLiteParameter("@EncryptedPatientOnlyData", PatientEncryptionUtility.EncryptPatientOnlyData(tuple.Item2)));
                updateEncryptedTables.Parameters.Add(new SQLiteParameter("@EncryptedInstitutionOnlyData", PatientEncryptionUtility.EncryptInstitutionOnlyData(tuple.Item3)));
                updateEncryptedTables.Parameters.Add(new SQLiteParameter("@EncryptedSharedData", PatientEncryptionUtility.EncryptSharedData(tuple.Item4)));
                updateEncryptedTables.Parameters.Add(new SQLiteParameter("@PatientID", tuple.Item1));
                updateEncryptedTables.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Rebuilds Patients without the twelve plaintext columns whose values insertEncryptedData
        /// moved into the encrypted columns.
        /// </summary>
        private static void removeUnusedColumns(SQLiteConnection dbConnection)
        {
            // Step 16's layout plus the three encrypted columns, in the order addNewColumns
            // appended them. SELECT * copies by position, so this must match Patients exactly.
            SQLiteCommand createTempPatientTable = new SQLiteCommand("CREATE TABLE `PatientsTemp`" +
                                                                                $@"(
											    `PatientID`	INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,
                                                `PatientStringID` TEXT NOT NULL UNIQUE,
                                                `CreationTime` DateTime NOT NULL,
											    `LoginToken`	TEXT,
											    `PasswordHash`	TEXT NOT NULL,
											    `PasswordSalt`	TEXT NOT NULL,
											    `FirstName`	TEXT NOT NULL,
											    `LastName`	TEXT NOT NULL,
											    `Language`	TEXT NOT NULL,
											    `Sex`	TEXT NOT NULL,
											    `BirthDate`	DateTime NOT NULL,
											    `BodyHeight`	INTEGER NOT NULL,
											    `Mobile`	TEXT,
											    `Phone`	TEXT,
											    `Email`	TEXT,
											    `IsFlagged`	INTEGER,
											    `IsSuspended`	INTEGER,
											    `LastWorkoutTime`	DateTime,
											    `FlagDismissedTime`	DateTime,
											    `AssignedTherapistStringID`	TEXT,
											    `LastMessageRecivedTime`	DateTime,
											    `LastMessageRecivedTimeByPatient` DateTime,
											    `LastTimeMessageReadByPatient` DateTime,
                                                `SessionToken`  TEXT,
                                                `SessionValidTo`    DateTime,
                                                `xSettings` TEXT,
                                                `Weight` REAL,
                                                `SmartcardToken` TEXT,
                                                `ExtId` TEXT,
                                                `ExtId2` TEXT,
                                                `IsPasswordChangeReminderEnabled` BIT,
                                                `PasswordChangeReminderTimeSpanInDays` INTEGER,
                                                `LastTimePasswordChanged` DateTime,
                                                `PersonID` TEXT,
                                                `EncryptedPatientOnlyData` TEXT,
                                                `EncryptedInstitutionOnlyData` TEXT,
                                                `EncryptedSharedData` TEXT
											    );" , dbConnection);

            // Copies all current rows, plaintext and encrypted columns together, into the
            // temporary table.
            SQLiteCommand copyPatientTable = new SQLiteCommand("INSERT INTO PatientsTemp SELECT * FROM Patients", dbConnection);
            SQLiteCommand dropNormalPatientTable = new SQLiteCommand("DROP TABLE Patients", dbConnection);

            // Leaves out FirstName, LastName, Language, Sex, BirthDate, BodyHeight, Mobile, Phone,
            // Email, Weight, ExtId and ExtId2; their values survive only inside the encrypted
            // columns.
            SQLiteCommand createNewPatientTable = new SQLiteCommand($@"CREATE TABLE `Patients`
                                            ( 
											    `PatientID`	INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,
                                                `PatientStringID` TEXT NOT NULL UNIQUE,
                                                `CreationTime` DateTime NOT NULL,
											    `LoginToken`	TEXT,
											    `PasswordHash`	TEXT NOT NULL,
											    `PasswordSalt`	TEXT NOT NULL,
											    `IsFlagged`	INTEGER,
											    `IsSuspended`	INTEGER,
											    `LastWorkoutTime`	DateTime,
											    `FlagDismissedTime`	DateTime,
											    `AssignedTherapistStringID`	TEXT,
											    `LastMessageRecivedTime`	DateTime,
											    `LastMessageRecivedTimeByPatient` DateTime,
											    `LastTimeMessageReadByPatient` DateTime,
                                                `SessionToken`  TEXT,
                                                `SessionValidTo`    DateTime,
                                                `xSettings` TEXT,
                                                `SmartcardToken` TEXT,
                                                `IsPasswordChangeReminderEnabled` BIT,
                                                `PasswordChangeReminderTimeSpanInDays` INTEGER,
                                                `LastTimePasswordChanged` DateTime,
                                                `PersonID` TEXT,
                                                `EncryptedPatientOnlyData` TEXT,
                                                `EncryptedInstitutionOnlyData` TEXT,
                                                `EncryptedSharedData` TEXT
                                            );", dbConnection);

            // The layouts differ, so columns are named explicitly. The select list follows the new
            // table's column order, since INSERT without a column list fills by position.
            SQLiteCommand copyfromTempTableToNewTable = new SQLiteCommand($@"INSERT INTO Patients 
                                                SELECT 
                                                    PatientID,
                                                    PatientStringID,
                                                    CreationTime,
											        LoginToken,
											        PasswordHash,
											        PasswordSalt,
											        IsFlagged,
											        IsSuspended,
											        LastWorkoutTime,
											        FlagDismissedTime,
											        AssignedTherapistStringID,
											        LastMessageRecivedTime,
											        LastMessageRecivedTimeByPatient,
											        LastTimeMessageReadByPatient,
                                                    SessionToken,
                                                    SessionValidTo,
                                                    xSettings,
                                                    SmartcardToken,
                                                    IsPasswordChangeReminderEnabled,
                                                    PasswordChangeReminderTimeSpanInDays,
                                                    LastTimePasswordChanged,
                                                    PersonID,
                                                    EncryptedPatientOnlyData,
                                                    EncryptedInstitutionOnlyData,
                                                    EncryptedSharedData
                                                FROM PatientsTemp", dbConnection);


            SQLiteCommand dropTempPatientTable = new SQLiteCommand("DROP TABLE PatientsTemp", dbConnection);

            // Drop and recreate run only after the copy into PatientsTemp. Any failure rolls back
            // the whole of step 17, including the added columns.
            createTempPatientTable.ExecuteNonQuery();
            copyPatientTable.ExecuteNonQuery();
            dropNormalPatientTable.ExecuteNonQuery();

            createNewPatientTable.ExecuteNonQuery();
            copyfromTempTableToNewTable.ExecuteNonQuery();
            dropTempPatientTable.ExecuteNonQuery();
        }

        /// <summary>
        /// Creates table with merged columns.
        /// </summary>
        private static void transformResearchMember(SQLiteConnection dbConnection)
        {
            // Repeats the ResearchMember layout from step 3 plus xTasks from step 4, in that
            // order, for the positional SELECT * copy.
            SQLiteCommand createTempResearchMemberTable = new SQLiteCommand("CREATE TABLE `ResearchMemberTemp`" +
                                                                                    "(" +
                                                                                            "`ResearchMemberID` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE," +
                                                                                            "`ResearchID` INTEGER NOT NULL," +
                                                                                            "`GroupID` TEXT NOT NULL," +
                                                                                            "`PatientID` TEXT NOT NULL," +
                                                                                            "`FirstName` TEXT NOT NULL," +
                                                                                            "`LastName` TEXT NOT NULL," +
                                                                                            "`xTasks` TEXT" +
                                                                                    ")", dbConnection);

            // Copies every member row, names included, into the temporary table.
            SQLiteCommand copyResearchMemberTable = new SQLiteCommand("INSERT INTO ResearchMemberTemp SELECT * FROM ResearchMember", dbConnection);
            SQLiteCommand dropNormalResearchMemberTable = new SQLiteCommand("DROP TABLE ResearchMember", dbConnection);

            // The rebuilt table keeps the ids, research, group, patient and task data but no
            // longer has FirstName and LastName columns.
            SQLiteCommand createNewResearchMemberTable = new SQLiteCommand("CREATE TABLE `ResearchMember`" +
                                                                                    "(" +
                                                                                            "`ResearchMemberID` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE," +
                                                                                            "`ResearchID` INTEGER NOT NULL," +
                                                                                            "`GroupID` TEXT NOT NULL," +
                                                                                            "`PatientID` TEXT NOT NULL," +
                                                                                            "`xTasks` TEXT" +
                                                                                    ")", dbConnection);

            // Names the five kept columns so the dropped name columns are skipped. Their order
            // matches the new table's columns.
            SQLiteCommand copyfromTempTableToNewTable = new SQLiteCommand($@"INSERT INTO ResearchMember 
                                                SELECT 
                                                    ResearchMemberID,
                                                    ResearchID,
                                                    GroupID,
                                                    PatientID,
                                                    xTasks
                                                FROM ResearchMemberTemp", dbConnection);

            SQLiteCommand dropTempResearchMemberTable = new SQLiteCommand("DROP TABLE ResearchMemberTemp", dbConnection);

            // The same copy, drop, recreate, copy back and drop sequence as the Patients rebuilds,
            // inside step 17's transaction.
            createTempResearchMemberTable.ExecuteNonQuery();
            copyResearchMemberTable.ExecuteNonQuery();
            dropNormalResearchMemberTable.ExecuteNonQuery();

            createNewResearchMemberTable.ExecuteNonQuery();
            copyfromTempTableToNewTable.ExecuteNonQuery();
            dropTempResearchMemberTable.ExecuteNonQuery();
        }
    }
}
