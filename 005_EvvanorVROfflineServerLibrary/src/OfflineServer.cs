/*
 * Keeps users' sessions, agreements and workouts in a local SQLite database and serves them
 * through the server interfaces. Session-checked entry points validate the caller first, then
 * delegate to private helpers that open their own connection and run parameterized commands;
 * failures are logged through commitErrorMessage and come back either as a FaultException whose
 * code carries the message, or, for the XElement-returning patient panel calls, as an error
 * element. Workouts are identified by TimePlanned together with PatientStringID: incoming ones
 * pass a Sentinel check and are upserted one transaction each, while some reads replace their
 * results with a resource from resourceManager. Analytics export takes two calls:
 * GetWorkoutAnalyticsNotSent reads unsent workouts, and MarkWorkoutsAnalyticsAsSent then flags
 * them by TimePlanned.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.Entities;
using Evvanor.VR.OfflineServerLibrary.Utility;
using Evvanor.VR.ServerServiceLibrary;
using Evvanor.VR.ServerServiceLibrary.Common;
using Evvanor.VR.ServerServiceLibrary.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceModel;
using System.Xml.Linq;
using SQLite = System.Data.SQLite;
using Microsoft.WindowsAzure.Storage.Queue;
using Microsoft.WindowsAzure.Storage;
using System.Collections.ObjectModel;
using System.Data;

namespace Evvanor.VR.OfflineServerLibrary
{
    public partial class OfflineServer : Server, IServer, IPatientPanelServer
    {
        #region override

        /// <summary>
        /// Deletes the therapist rows whose TherapistStringID matches; an unknown ID deletes
        /// nothing and raises no error. The finally block closes the connection even when Open or
        /// the delete throws.
        /// </summary>
        private void removeTherapistEntity(string therapistStringID)
        {
            var dbConnection = new SQLite.SQLiteConnection(ConnectionString);
            try
            {
                dbConnection.Open();
                var command = new SQLite.SQLiteCommand("DELETE FROM THERAPISTS WHERE TherapistStringID = @TherapistStringID", dbConnection);
                command.Parameters.Add(new SQLite.SQLiteParameter("@TherapistStringID", therapistStringID));
                command.ExecuteNonQuery();
            }
            finally
            {
                dbConnection.Close();
            }
        }

        /// <summary>
        /// Merges the accepted agreement into the user's stored agreements and writes the merged
        /// set back, then logs the confirmation. A user that getUserWithAgreements cannot find is
        /// rejected before anything is written. The activity log call comes last, so it runs only
        /// after updateAgreements has returned.
        /// </summary>
        protected override void DeliverAgreementMethod(MinimalDataToIdentifyUserInDatabase userData, AgreementAcceptanceInfo agreement, SessionInfo sessionInfo)
        {
            var userWithAgreements = getUserWithAgreements(userData);
            if (userWithAgreements == null)
            {
                throw new EvvanorException(EvvanorExceptionType.WorkoutIDDoesntExist);
            }

            var agreements = userWithAgreements.Agreements;
            updateAgreements(userData, agreement.AgreementAcceptance.GetUpdatedUserAgreements(agreements), sessionInfo);

            TryInsertActivityLogMessage(sessionInfo, ActivityLogMessageType.AgreementConfirmed, agreement.GetInfo());
        }

        /// <summary>
        /// Looks up the admin by ID and returns its stored subscription string; an unknown admin
        /// raises AdminIDDoesntExist instead of returning null.
        /// </summary>
        protected override string GetAdminSubscriptionMethod(string adminID)
        {
            var adminEntity = getAdminEntity(adminID);
            if (adminEntity is null)
            {
                throw new EvvanorException(EvvanorExceptionType.AdminIDDoesntExist);
            }

            return adminEntity.xSubscription;
        }

        /// <summary>
        /// Only the check inside getUserEntityWithPasswordChecked matters here; the entity it
        /// returns is discarded, so this method returns normally unless that call throws.
        /// </summary>
        protected override void CheckAdminPasswordMethod(string adminId, string password)
        {
            getUserEntityWithPasswordChecked(UserType.Admin, adminId, password);
        }

        /// <summary>
        /// Issues a session token, stores it with its expiry, and only then copies it onto the
        /// entity. If the update throws, the entity keeps its old token and the SQLite error is
        /// logged and replaced by a DatabaseException. Because the stored token is overwritten, a
        /// new token makes checkSession reject the previous one.
        /// </summary>
        private void updateSession(IBaseUserEntity userEntity)
        {
            var userID = userEntity.ID;
            var userType = userEntity.UserType;

            var token = getSessionToken(userID, userType);
            var sqlString = getUpdateSessionSqlString(userType);

            using (var dbConnection = new SQLite.SQLiteConnection(ConnectionString))
            {
                try
                {
                    dbConnection.Open();
                    using (var command = new SQLite.SQLiteCommand(sqlString, dbConnection))
                    {
                        command.Parameters.Add(new SQLite.SQLiteParameter("@SessionToken", token));
                        // Expiry is local time plus one day; checkSession compares against
                        // DateTime.Now, so both sides use local time.
                        command.Parameters.Add(new SQLite.SQLiteParameter("@SessionValidTo", DateTime.Now.AddDays(1)));
                        command.Parameters.Add(new SQLite.SQLiteParameter("@ID", userID));

                        command.ExecuteNonQuery();
                    }
                }
                catch (SQLite.SQLiteException e)
                {
                    commitErrorMessage(e, methodName: nameof(updateSession), userType.ToString(), userID.ToString(), token);
                    throw new EvvanorException(EvvanorExceptionType.DatabaseException);
                }
            }

            userEntity.SessionToken = token;
        }

        /// <summary>
        /// Returns a new GUID string by default. A therapist whose stored token is non-empty and
        /// not yet expired keeps that token, so a session already issued to that therapist stays
        /// valid after another login; other user types get a new token each time. Example: a
        /// therapist token valid until tomorrow is returned unchanged, one that expired yesterday
        /// is replaced by a new GUID.
        /// </summary>
        private string getSessionToken(string userId, UserType userType)
        {
            string token = Guid.NewGuid().ToString();
            if (userType == UserType.Therapist)
            {
                var therapist = getTherapistEntity(userId);
                if (therapist != null &&
                    !string.IsNullOrEmpty(therapist.SessionToken) &&
                    therapist.SessionValidTo > DateTime.Now)
                {
                    token = therapist.SessionToken;
                }
            }

            return token;
        }

        /// <summary>
        /// Maps the user type to the table and ID column for the session update. Admin, Therapist
        /// and Patient use fixed names; Distributor, Supplier and Producer append "s" to the enum
        /// name and key on ID, so Distributor gives table Distributors with column ID. For a value
        /// not listed both names stay empty. Only these enum-derived names are interpolated into
        /// the SQL; token, expiry and ID travel as parameters.
        /// </summary>
        private string getUpdateSessionSqlString(UserType userType)
        {
            var tableName = string.Empty;
            var idColumnName = string.Empty;

            switch (userType)
            {
                case UserType.Admin:
                    tableName = "Admins";
                    idColumnName = "AdminStringID";
                    break;
                case UserType.Therapist:
                    tableName = "Therapists";
                    idColumnName = "TherapistStringID";
                    break;
                case UserType.Patient:
                    tableName = "Patients";
                    idColumnName = "PatientStringID";
                    break;
                case UserType.Distributor:
                case UserType.Supplier:
                case UserType.Producer:
                    tableName = userType + "s";
                    idColumnName = "ID";
                    break;
            }

            return $"UPDATE {tableName} SET SessionToken = @SessionToken, SessionValidTo = @SessionValidTo WHERE {idColumnName} = @ID";
        }

        /// <summary>
        /// Opens its own connection and reads the stored token and expiry for the caller's user ID.
        /// SQLite errors are logged with the serialized session and rethrown as DatabaseException.
        /// </summary>
        protected override bool checkSession(SessionInfo sessionInfo)
        {
            var result = true;

            var sqlString = getCheckSessionSqlString(sessionInfo);

            using (var dBConnection = new SQLite.SQLiteConnection(ConnectionString))
            {
                try
                {
                    dBConnection.Open();
                    using (var command = new SQLite.SQLiteCommand(sqlString, dBConnection))
                    {
                        command.Parameters.Add(new SQLite.SQLiteParameter("@ID", sessionInfo.UserId));
                        using (SQLite.SQLiteDataReader reader = command.ExecuteReader())
                        {
                            // The initial true is overwritten here, so an unknown user ID, which
                            // returns no row, yields false.
                            result = reader.HasRows;
                            while (reader.Read())
                            {
                                // Column 0 is the token and column 1 the expiry, in the order
                                // selected by getCheckSessionSqlString; any row with a different
                                // token or a past expiry fails the session. Example: stored token
                                // "A" expiring in an hour against caller token "A" gives true;
                                // caller token "B", or an expiry an hour ago, gives false.
                                if (reader.GetString(0) != sessionInfo.SessionToken ||
                                    reader.GetDateTime(1) < DateTime.Now)
                                {
                                    result = false;
                                }
                            }
                        }
                    }
                }
                catch (SQLite.SQLiteException e)
                {
                    commitErrorMessage(e, methodName: "checkSessionToken",
                        Serialization.SerializeToString(sessionInfo));
                    throw new EvvanorException(EvvanorExceptionType.DatabaseException);
                }
            }

            return result;
        }

        /// <summary>
        /// Same type-to-table mapping as getUpdateSessionSqlString, keyed on sessionInfo.Type; the
        /// two must stay in step, or a token written to one table would be checked in another.
        /// </summary>
        private string getCheckSessionSqlString(SessionInfo sessionInfo)
        {
            var tableName = string.Empty;
            var idColumnName = string.Empty;

            switch (sessionInfo.Type)
            {
                case UserType.Admin:
                    tableName = "Admins";
                    idColumnName = "AdminStringID";
                    break;
                case UserType.Therapist:
                    tableName = "Therapists";
                    idColumnName = "TherapistStringID";
                    break;
                case UserType.Patient:
                    tableName = "Patients";
                    idColumnName = "PatientStringID";
                    break;
                case UserType.Distributor:
                case UserType.Supplier:
                case UserType.Producer:
                    tableName = sessionInfo.Type + "s";
                    idColumnName = "ID";
                    break;
            }

            return $"SELECT SessionToken, SessionValidTo FROM {tableName} WHERE {idColumnName} = @ID";
        }

        #region emr_BurdenlessTherapy

        /// <summary>
        /// Row shape returned by GetWorkoutAnalyticsNotSent; unset values default to empty strings,
        /// TimePlanned -1 and an empty results array.
        /// </summary>
        public class WorkoutAnalyticsUncompressed
        {
            public string AdminID { get; set; } = "";

            public long TimePlanned { get; set; } = -1;
            public string xWorkoutTemplateUncompressed { get; set; } = "";
            public string xResultsSummary { get; set; } = "";
            /// <summary>
            /// Holds the raw bytes decoded from the Base64 text stored in the Workouts.xResults
            /// column.
            /// </summary>
            public byte[] xResults { get; set; } = new byte[0];
        }

        /// <summary>
        /// Gets all workouts that have not had their analytics sent
        /// The workouts will be marked as sent in MarkWorkoutsAnalyticsAsSent method
        /// </summary>
        public List<WorkoutAnalyticsUncompressed> GetWorkoutAnalyticsNotSent()
        {
            // Both local queries share this one connection, which is closed when the using block
            // ends.
            using (var dbConnection = new SQLite.SQLiteConnection(ConnectionString))
            {
                dbConnection.Open();

                // ExecuteScalar returns the first column of the first row, so with several admins
                // the ID of whichever row SQLite returns first is used, and an empty Admins table
                // gives null.
                string GetAdminID(SQLite.SQLiteConnection dbConnection)
                {
                    var query = new SQLite.SQLiteCommand($"SELECT AdminStringID FROM Admins", dbConnection);
                    return (string)query.ExecuteScalar();
                }

                // Selects workouts finished at or after MinWorkoutDateForAnalytics that are still
                // flagged AnalyticsSent = 0. NULL columns become 0 or empty strings, so the
                // mapping below never sees nulls. An empty result skips the loop and returns an
                // empty list.
                List<WorkoutDataForAnalytics> GetWorkouts(SQLite.SQLiteConnection dbConnection)
                {
                    var workouts = new List<WorkoutDataForAnalytics>();
                    using (var query = new SQLite.SQLiteCommand(
                               $"SELECT TimePlanned, xWorkoutTemplate, xResultsSummary, xResults FROM Workouts " +
                               $"WHERE TimeFinished >= @TimeFinished " +
                               $"AND AnalyticsSent = 0",
                               dbConnection))
                    {
                        query.Parameters.Add(new SQLite.SQLiteParameter("@TimeFinished", MinWorkoutDateForAnalytics));

                        using (SQLite.SQLiteDataReader reader = query.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    workouts.Add(
                                        new WorkoutDataForAnalytics
                                        {
                                            TimePlanned = reader.IsDBNull(0) ? 0 : reader.GetInt64(0),
                                            xWorkoutTemplate =
                                                reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                                            xResultsSummary = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                                            xResults = reader.IsDBNull(3) ? string.Empty : reader.GetString(3)
                                        }
                                    );
                                }
                            }

                            return workouts;
                        }
                    }
                }

                var adminID = GetAdminID(dbConnection);
                // Every workout is stamped with the same admin ID. Convert.FromBase64String turns
                // an empty xResults into an empty array and throws FormatException on text that is
                // not Base64, which aborts the whole call. TimePlanned is kept so the caller can
                // pass it back to MarkWorkoutsAnalyticsAsSent.
                return GetWorkouts(dbConnection).Select((w) => new WorkoutAnalyticsUncompressed()
                {
                    AdminID = adminID,
                    TimePlanned = w.TimePlanned,
                    xResults = Convert.FromBase64String(w.xResults),
                    xResultsSummary = w.xResultsSummary,
                    xWorkoutTemplateUncompressed = w.xWorkoutTemplate
                }).ToList();
            }
        }

        /// <summary>
        /// Marks workouts with the given IDs as analytics sent
        /// </summary>
        public void MarkWorkoutsAnalyticsAsSent(IEnumerable<long> workoutsTimePlanned)
        {
            // All updates share one connection and run without a transaction, so an exception
            // partway leaves the earlier workouts already flagged. An empty sequence opens the
            // connection and changes nothing.
            using (var dbConnection = new SQLite.SQLiteConnection(ConnectionString))
            {
                dbConnection.Open();

                foreach (var time in workoutsTimePlanned)
                {
                    MarkWorkoutAnalyticsAsSent(time, dbConnection);
                }
            }
        }

        /// <summary>
        /// Matches on TimePlanned only, not on patient, so every workout row with that TimePlanned
        /// is flagged; a value with no match updates nothing.
        /// </summary>
        private void MarkWorkoutAnalyticsAsSent(long workoutTimePlanned, SQLite.SQLiteConnection dbConnection)
        {
            using (var query = new SQLite.SQLiteCommand(
                       $"UPDATE Workouts SET AnalyticsSent = 1 " +
                       $"WHERE TimePlanned = @TimePlanned",
                       dbConnection))
            {
                query.Parameters.Add(new SQLite.SQLiteParameter("@TimePlanned", workoutTimePlanned));
                query.ExecuteNonQuery();
            }
        }

        #endregion

        #endregion

        #region IOfflineServer

        /// <summary>
        /// The session check sits outside the try, so whatever it throws reaches the caller without
        /// being logged or rewrapped here. Inside, the workout row is loaded and its xResults
        /// replaced by the resource stored for this patient and workout ID. A missing workout, like
        /// any other exception, is logged and rethrown as a FaultException whose code is the
        /// exception message.
        /// </summary>
        public Workout GetWorkoutCompleted(string patientID, long workoutID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                var workout = getWorkout(patientID, workoutID);

                if (workout is not null)
                {
                    workout.xResults = resourceManager.GetWorkoutResultsResource(patientID, workoutID);
                }
                else
                {
                    throw new EvvanorException(EvvanorExceptionType.WorkoutIDDoesntExist);
                }

                return workout;
            }
            catch (Exception e)
            {
                commitErrorMessage(e, nameof(GetWorkoutCompleted), patientID, workoutID.ToString());
                throw new FaultException((string)null, new FaultCode(e.Message));
            }
        }

        /// <summary>
        /// Patient panel variant that reports errors as elements instead of throwing: session and
        /// protocol failures return an error element without logging, an EvvanorException raised
        /// while loading is returned as its own error element, and anything else is logged and
        /// reported as UnexpectedException. A successful response wraps the serialized
        /// WorkoutEntity in a Workout element carrying the puzzle answer attribute for the session.
        /// No resourceManager lookup is made here.
        /// </summary>
        public XElement GetWorkoutFromPatientPanel(string patientID, long workoutID, SessionInfo sessionInfo)
        {
            try
            {
                throwIfBadUserSession(sessionInfo);
                throwIfBadProtocolVersion(sessionInfo.ProtocolVer);
            }
            catch (EvvanorException e)
            {
                return convertEvvanorExceptionToXElementException(e);
            }

            try
            {
                var workout = getWorkout(patientID, workoutID);

                if (workout is null)
                {
                    throw new EvvanorException(EvvanorExceptionType.WorkoutIDDoesntExist);
                }

                var element = new XElement("Workout", new WorkoutEntity(patientID, workout).Serialize());
                element.Add(GetPuzzleAnswerAttribute(sessionInfo));

                return element;
            }
            catch (EvvanorException e)
            {
                return convertEvvanorExceptionToXElementException(e);
            }
            catch (Exception e)
            {
                commitErrorMessage(e, nameof(GetWorkoutFromPatientPanel) + "(string patientID, long workoutID)", patientID.ToString(), workoutID.ToString());
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.UnexpectedException);
            }
        }

        /// <summary>
        /// Loads the admin's completed workouts in the date range, then fetches each workout's
        /// results resource in parallel. AsOrdered keeps the output in the order of the source list
        /// despite the parallel work.
        /// </summary>
        public List<WorkoutExportData> GetWorkoutsCompleted(string adminId, DateTime from, DateTime to, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                var settingsDbManager = new SettingsDbManager(SettingsDbManager.ClientTypes.VR_server);

                return GetWorkoutsCompleted(adminId, from, to)
                    .AsParallel()
                    .AsOrdered()
                    .Select(w =>
                    {
                        // A failed resource lookup is swallowed, so that workout is still returned
                        // with whatever xResults it already had; only failures outside this lambda
                        // reach the outer catch.
                        try
                        {
                            w.Workout.xResults = resourceManager.GetWorkoutResultsResource(w.PatientID, w.Workout.ID);
                        }
                        catch
                        {
                        }
                        return w;
                    }).ToList();
            }
            catch (Exception e)
            {
                commitErrorMessage(e, nameof(GetWorkoutsCompleted), adminId, from.ToString(), to.ToString());
                throw new FaultException((string)null, new FaultCode(e.Message));
            }
        }

        /// <summary>
        /// Removes the workout, then logs the removal; the activity log entry is written only after
        /// removeWorkout has returned. therapistID appears only in the error log.
        /// </summary>
        public void RemoveWorkout(string therapistID, string patientID, long workoutID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                removeWorkout(workoutID, patientID);
                TryInsertActivityLogMessage(sessionInfo, ActivityLogMessageType.RemoveWorkout, $"WorkoutID: {workoutID} PatientID: {patientID}");
            }
            catch (Exception e)
            {
                commitErrorMessage(e, nameof(RemoveWorkout), therapistID, patientID, workoutID.ToString());
                throw new FaultException((string)null, new FaultCode(e.Message));
            }
        }

        /// <summary>
        /// Stores the workouts, then writes one SendWorkout log entry per workout. If storing
        /// throws, nothing is logged as sent and the whole list is serialized into the error
        /// message.
        /// </summary>
        public void CommitWorkouts(List<Workout> workouts, string patientID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                commitWorkouts(workouts, patientID);
                logCommitWorkouts(workouts, patientID);
            }
            catch (Exception e)
            {
                commitErrorMessage(e, nameof(CommitWorkouts), Serialization.SerializeToString(workouts), patientID);
                throw new FaultException((string)null, new FaultCode(e.Message));
            }
        }

        /// <summary>
        /// The Sentinel check runs before anything is stored; a denial throws
        /// WorkoutSaveDeniedBySecurityCheck, which the catch turns into a FaultException like any
        /// other error. The activity log entry follows only a successful commit, and the element
        /// from commitAnalysisResults is returned unchanged.
        /// </summary>
        public XElement CommitAnalysisResults(List<List<string>> results, XElement xMetadata, string patientId, long workoutId, long taskId, long therapeuticTaskStartTime, long therapeuticTaskTimeFinished, string configId, int therapeuticTaskId, int controlModeId, string hardwareTypeId, string levelId, int categoryId, long researchId, int researchExecutionIndex, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                if (!performSentinelSecurityCheck())
                    throw new EvvanorException(EvvanorExceptionType.WorkoutSaveDeniedBySecurityCheck);
                var result = commitAnalysisResults(results, xMetadata, patientId, workoutId, taskId,
                    therapeuticTaskStartTime, therapeuticTaskTimeFinished, configId, therapeuticTaskId, controlModeId,
                    hardwareTypeId, levelId, categoryId, researchId, researchExecutionIndex);

                TryInsertActivityLogMessage(sessionInfo, ActivityLogMessageType.UploadWorkout, $"WorkoutID: {workoutId}");

                return result;
            }
            catch (Exception e)
            {
                // For the error log, each result row is reduced to its first three values, so a
                // row ["a","b","c","d"] contributes " a b c ".
                string resultsString = "";
                foreach (var item in results)
                {
                    resultsString += $" {item[0]} {item[1]} {item[2]} ";
                }

                commitErrorMessage(e, nameof(CommitAnalysisResults), resultsString, xMetadata.ToString(), patientId, workoutId.ToString(), therapeuticTaskStartTime.ToString(), configId, therapeuticTaskId.ToString(), controlModeId.ToString());
                throw new FaultException((string)null, new FaultCode(e.Message));
            }
        }

        /// <summary>
        /// Converts the DateTime bounds to ticks for getWorkoutsFromTo and converts each entity to
        /// a Workout, keeping the order returned. No match gives an empty collection. Errors are
        /// logged with an empty method name and rethrown as FaultException.
        /// </summary>
        public ObservableCollection<Workout> GetWorkoutsFromTo(string patientID, DateTime dtFrom, DateTime dtTo, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                var result = new ObservableCollection<Workout>();

                foreach (var workoutEntity in getWorkoutsFromTo(patientID, dtFrom.Ticks, dtTo.Ticks))
                {
                    result.Add(workoutEntity.ConvertToWorkout());
                }

                return result;
            }
            catch (Exception e)
            {
                commitErrorMessage(e, "", patientID, dtFrom.ToString(), dtTo.ToString());
                throw new FaultException((string)null, new FaultCode(e.Message));
            }
        }

        /// <summary>
        /// Creates a new workout from the template inside a received workout element. Session and
        /// protocol failures return an error element without logging. The new workout's TimePlanned
        /// is the current UTC tick count, and that value is what the WorkoutId element returns.
        /// </summary>
        public XElement CommitWorkoutClone(XElement xWorkout, string patientID, SessionInfo sessionInfo)
        {
            try
            {
                throwIfBadUserSession(sessionInfo);
                throwIfBadProtocolVersion(sessionInfo.ProtocolVer);
            }
            catch (EvvanorException e)
            {
                return convertEvvanorExceptionToXElementException(e);
            }

            try
            {
                // TherapistID, AdminID, PatientPanelInstanceId and the WorkoutTemplate child must
                // be present; a missing one throws, and the catch reports it as
                // UnexpectedException. PreplayDuration is optional and becomes null when absent.
                var therapistId = xWorkout.Attribute("TherapistID").Value;
                var adminID = xWorkout.Attribute("AdminID").Value;
                var ppInstanceId = (Guid)xWorkout.Attribute("PatientPanelInstanceId");
                var xTemplate = xWorkout.Element("WorkoutTemplate").ToString();
                var preplayDuration = xWorkout.Attribute("PreplayDuration")?.Value;
                // Because storeWorkouts keys on TimePlanned plus patient, this tick value is what
                // identifies the clone from now on.
                var timePlanned = DateTime.UtcNow.Ticks;
                var workout = new Workout(timePlanned, xTemplate, ppInstanceId, adminID, therapistId, preplayDuration);

                // Goes through commitWorkouts, so a clone is subject to the Sentinel check; a
                // denial ends as UnexpectedException here, not as its own error type.
                commitWorkouts(new List<Workout>() { workout }, patientID);
                TryInsertActivityLogMessage(sessionInfo, ActivityLogMessageType.CloneWorkout, $"WorkoutID: {workout.ID} PatientID: {patientID}");

                var element = new XElement("WorkoutId", workout.TimePlanned);
                element.Add(GetPuzzleAnswerAttribute(sessionInfo));

                return element;
            }
            catch (Exception e)
            {
                commitErrorMessage(e, nameof(CommitWorkoutClone), xWorkout.ToString(), patientID.ToString());
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.UnexpectedException);
            }
        }

        /// <summary>
        /// Same session and protocol checks as the other patient panel calls. Each workout entity
        /// is serialized into its own Item element under Workouts, and the puzzle answer attribute
        /// is added after all items. Any loading error is logged under the name getWorkoutsFromTo
        /// and returned as UnexpectedException.
        /// </summary>
        public XElement GetXWorkoutsFromTo(string patientID, DateTime dtFrom, DateTime dtTo, SessionInfo sessionInfo)
        {
            try
            {
                throwIfBadUserSession(sessionInfo);
                throwIfBadProtocolVersion(sessionInfo.ProtocolVer);
            }
            catch (EvvanorException e)
            {
                return convertEvvanorExceptionToXElementException(e);
            }

            try
            {
                var workouts = getWorkoutsFromTo(patientID, dtFrom.Ticks, dtTo.Ticks);

                var responseXml = new XElement("Workouts");
                foreach (var wo in workouts)
                {
                    responseXml.Add(new XElement("Item", wo.Serialize()));
                }
                responseXml.Add(GetPuzzleAnswerAttribute(sessionInfo));

                return responseXml;
            }
            catch (Exception e)
            {
                commitErrorMessage(e, "getWorkoutsFromTo", patientID.ToString(), dtFrom.ToString(), dtTo.ToString());
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.UnexpectedException);
            }
        }

        #endregion

        #region Receiving workouts

        /// <summary>
        /// Gate used by CommitWorkouts and CommitWorkoutClone: nothing reaches storeWorkouts unless
        /// performSentinelSecurityCheck returns true.
        /// </summary>
        private void commitWorkouts(List<Workout> workouts, string patientStringID)
        {
            if (!performSentinelSecurityCheck())
            {
                throw new EvvanorException(EvvanorExceptionType.WorkoutSaveDeniedBySecurityCheck);
            }

            storeWorkouts(workouts, patientStringID);
        }

        /// <summary>
        /// The workouts saved from just behind the Sentinel check of commitWorkouts.
        /// </summary>
        internal void storeWorkouts(List<Workout> workouts, string patientStringID)
        {
            // Upserts each workout in its own transaction on one shared connection. A failure
            // rolls back only the current workout and rethrows, so workouts earlier in the list
            // stay committed and later ones are not attempted. An empty list commits nothing.
            using (var dbConnection = new SQLite.SQLiteConnection(ConnectionString))
            {
                dbConnection.Open();

                foreach (var w in workouts)
                {
                    using (var transaction = dbConnection.BeginTransaction())
                    {
                        try
                        {
                            // Existence is decided by TimePlanned plus patient, so sending the
                            // same workout again updates its row instead of adding a second one.
                            if (checkIfWorkoutExists(w, patientStringID, dbConnection))
                            {
                                updateWorkout(w, patientStringID, dbConnection);
                            }
                            else
                            {
                                insertWorkout(w, patientStringID, dbConnection);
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
        }

        /// <summary>
        /// ExecuteScalar returns null when no row matches, so a non-null result means that
        /// TimePlanned and PatientStringID pair already exists. It runs on the caller's connection,
        /// inside the caller's open transaction.
        /// </summary>
        private bool checkIfWorkoutExists(Workout w, string patientStringId, SQLite.SQLiteConnection dbConnection)
        {
            using (var query = new SQLite.SQLiteCommand(
                $"SELECT TimePlanned FROM Workouts " +
                $"WHERE TimePlanned = @TimePlanned " +
                $"AND PatientStringID = @PatientStringID",
                dbConnection))
            {
                query.Parameters.Add(new SQLite.SQLiteParameter("@TimePlanned", w.TimePlanned));
                query.Parameters.Add(new SQLite.SQLiteParameter("@PatientStringID", patientStringId));
                var result = query.ExecuteScalar();

                return result != null;
            }
        }

        /// <summary>
        /// Overwrites the stored columns of the row matched by TimePlanned and PatientStringID;
        /// neither key changes, since PatientStringID is set to the value it is matched on. A null
        /// xMetadata is stored as an empty string, and the panel instance Guid as its string form.
        /// </summary>
        private void updateWorkout(Workout w, string patientStringId, SQLite.SQLiteConnection dbConnection)
        {
            using (SQLite.SQLiteCommand query = new SQLite.SQLiteCommand(
                $"UPDATE Workouts SET " +
                $"TherapistStringID = @TherapistStringID, " +
                $"PatientStringID = @PatientStringID, " +
                $"TimeFinished = @TimeFinished, " +
                $"PatientPanelInstanceId = @PatientPanelInstanceId, " +
                $"xWorkoutTemplate = @xWorkoutTemplate, " +
                $"xResultsSummary = @xResultsSummary, " +
                $"xResults = @xResults, " +
                $"xMetadata = @xMetadata, " +
                $"PreplayDuration = @PreplayDuration " +

                $"WHERE TimePlanned = @TimePlanned AND PatientStringID = @PatientStringID",
                dbConnection))
            {
                query.Parameters.Add(new SQLite.SQLiteParameter("@TherapistStringID", w.TherapistID));
                query.Parameters.Add(new SQLite.SQLiteParameter("@PatientStringID", patientStringId));
                query.Parameters.Add(new SQLite.SQLiteParameter("@TimePlanned", w.TimePlanned));
                query.Parameters.Add(new SQLite.SQLiteParameter("@TimeFinished", w.TimeFinished));
                query.Parameters.Add(new SQLite.SQLiteParameter("@PatientPanelInstanceId", w.PatientPanelInstanceId.ToString()));
                query.Parameters.Add(new SQLite.SQLiteParameter("@xWorkoutTemplate", w.xWorkoutTemplate));
                query.Parameters.Add(new SQLite.SQLiteParameter("@xResultsSummary", w.xResultsSummary));
                query.Parameters.Add(new SQLite.SQLiteParameter("@xResults", w.xResults));
                query.Parameters.Add(new SQLite.SQLiteParameter("@xMetadata", w.xMetadata ?? string.Empty));
                query.Parameters.Add(new SQLite.SQLiteParameter("@PreplayDuration", w.PreplayDurationString));
                query.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts a new row keyed by TimePlanned and patient; null summary, results and metadata
        /// become empty strings, and the panel instance Guid is stored as text in the same form
        /// updateWorkout uses.
        /// </summary>
        private void insertWorkout(Workout w, string patientStringId, SQLite.SQLiteConnection dbConnection)
        {
            using (SQLite.SQLiteCommand query = new SQLite.SQLiteCommand(
                $"INSERT INTO Workouts (TimePlanned, TherapistStringID, PatientStringID, TimeFinished, PatientPanelInstanceId, xWorkoutTemplate, xResultsSummary, xResults, xMetadata, PreplayDuration) " +
                $"VALUES (@TimePlanned, @TherapistStringID, @PatientStringID, @TimeFinished, @PatientPanelInstanceId, @xWorkoutTemplate, @xResultsSummary, @xResults, @xMetadata, @PreplayDuration)", dbConnection))
            {
                query.Parameters.Add(new SQLite.SQLiteParameter("@TimePlanned", w.TimePlanned));
                query.Parameters.Add(new SQLite.SQLiteParameter("@TherapistStringID", w.TherapistID));
                query.Parameters.Add(new SQLite.SQLiteParameter("@PatientStringID", patientStringId));
                query.Parameters.Add(new SQLite.SQLiteParameter("@TimeFinished", w.TimeFinished));
                query.Parameters.Add(new SQLite.SQLiteParameter("@PatientPanelInstanceId", w.PatientPanelInstanceId.ToString()));
                query.Parameters.Add(new SQLite.SQLiteParameter("@xWorkoutTemplate", w.xWorkoutTemplate));
                query.Parameters.Add(new SQLite.SQLiteParameter("@xResultsSummary", w.xResultsSummary ?? string.Empty));
                query.Parameters.Add(new SQLite.SQLiteParameter("@xResults", w.xResults ?? string.Empty));
                query.Parameters.Add(new SQLite.SQLiteParameter("@xMetadata", w.xMetadata ?? string.Empty));
                query.Parameters.Add(new SQLite.SQLiteParameter("@PreplayDuration", w.PreplayDurationString));
                query.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds one SendWorkout message per workout, attributed to that workout's therapist as a
        /// Therapist user, and hands them over in a single call; an empty list passes an empty
        /// batch.
        /// </summary>
        private void logCommitWorkouts(List<Workout> workouts, string patientID)
        {
            List<Evvanor.VR.Entities.ActivityLogMessage> messages = new List<Evvanor.VR.Entities.ActivityLogMessage>();
            for (int i = 0; i < workouts.Count; i++)
            {
                string message = $"Workout ID: {workouts[i].ID} patientID: {patientID}";
                messages.Add(new Evvanor.VR.Entities.ActivityLogMessage(UserType.Therapist, workouts[i].TherapistID, ActivityLogMessageType.SendWorkout, message));
            }
            TryInsertActivityLogMessage(messages);
        }
        #endregion

        #region Sending workouts

        /// <summary>
        /// Returns workout from database
        /// </summary>
        private Workout getWorkout(string patientStringID, long workoutID)
        {
            // Opens a short-lived connection and delegates to the overload that takes one; callers
            // in this class treat a null result as a missing workout.
            using (var dbConnection = new SQLite.SQLiteConnection(ConnectionString))
            {
                dbConnection.Open();
                return getWorkout(patientStringID, workoutID, dbConnection);
            }
        }
        #endregion
    }
}
