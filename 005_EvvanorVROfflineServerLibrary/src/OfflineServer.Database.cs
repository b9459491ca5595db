using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Security.Cryptography;
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.VR.Entities;
using Evvanor.VR.OfflineServerLibrary.Utility;

namespace Evvanor.VR.OfflineServerLibrary
{
    /// <summary>
    /// What every part of the offline server stands on: the connection to the local database (VRDatabase.db, where the
    /// settings of LocalServerDatabaseManager put it), the error log and the activity log in it, the files of the
    /// workout resources beside it, and the server's key.
    /// </summary>
    public partial class OfflineServer
    {
        /// <summary>
        /// Only finished workouts have analytics (an unfinished one has TimeFinished 0).
        /// </summary>
        private const long MinWorkoutDateForAnalytics = 1;

        private readonly LocalServerDatabaseManager databaseManager = new LocalServerDatabaseManager();
        private readonly WorkoutResourceManager resourceManager;

        public OfflineServer()
        {
            resourceManager = new WorkoutResourceManager(databaseManager.SettingsDbManager);
        }

        private string ConnectionString
        {
            get { return databaseManager.GetConnectionString(); }
        }

        private void commitErrorMessage(Exception ex, string methodName, string param1 = "", string param2 = "", string param3 = "", string param4 = "", string param5 = "", string param6 = "", string param7 = "", string param8 = "")
        {
            CommitError(ex, methodName, param1, param2, param3, param4, param5, param6, param7, param8);
        }

        /// <summary>
        /// Writes the error into the Errors table; if the database cannot take it, into the trace log.
        /// </summary>
        protected override void CommitError(Exception ex, string methodName, string param1 = "", string param2 = "", string param3 = "", string param4 = "", string param5 = "", string param6 = "", string param7 = "", string param8 = "")
        {
            try
            {
                using (var connection = new SQLiteConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SQLiteCommand("INSERT INTO Errors (DateTime, ErrorMessage, Method, Param1, Param2, Param3, Param4, Param5, Param6, Param7, Param8) " +
                                                           "VALUES (@DateTime, @ErrorMessage, @Method, @Param1, @Param2, @Param3, @Param4, @Param5, @Param6, @Param7, @Param8)", connection))
                    {
                        command.Parameters.Add(new SQLiteParameter("@DateTime", DateTime.Now));
                        command.Parameters.Add(new SQLiteParameter("@ErrorMessage", ex?.ToString()));
                        command.Parameters.Add(new SQLiteParameter("@Method", methodName));
                        command.Parameters.Add(new SQLiteParameter("@Param1", param1));
                        command.Parameters.Add(new SQLiteParameter("@Param2", param2));
                        command.Parameters.Add(new SQLiteParameter("@Param3", param3));
                        command.Parameters.Add(new SQLiteParameter("@Param4", param4));
                        command.Parameters.Add(new SQLiteParameter("@Param5", param5));
                        command.Parameters.Add(new SQLiteParameter("@Param6", param6));
                        command.Parameters.Add(new SQLiteParameter("@Param7", param7));
                        command.Parameters.Add(new SQLiteParameter("@Param8", param8));
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception logException)
            {
                ExceptionHandler.Handle(ex, methodName, param1, param2, param3, param4, param5, param6, param7, param8, logException.Message);
            }
        }

        protected override void InsertActivityLogMessageMethod(ActivityLogMessage alm)
        {
            InsertActivityLogMessageMethod(new List<ActivityLogMessage> { alm });
        }

        protected override void InsertActivityLogMessageMethod(List<ActivityLogMessage> almList)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var alm in almList)
                    {
                        using (var command = new SQLiteCommand("INSERT INTO Logs (Performer, UserID, ActionType, ActionParameters, Date) " +
                                                               "VALUES (@Performer, @UserID, @ActionType, @ActionParameters, @Date)", connection))
                        {
                            command.Parameters.Add(new SQLiteParameter("@Performer", alm.Performer.ToString()));
                            command.Parameters.Add(new SQLiteParameter("@UserID", alm.UserID));
                            command.Parameters.Add(new SQLiteParameter("@ActionType", alm.ActionType));
                            command.Parameters.Add(new SQLiteParameter("@ActionParameters", alm.ActionParameters));
                            command.Parameters.Add(new SQLiteParameter("@Date", alm.Date));
                            command.ExecuteNonQuery();
                        }
                    }

                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// The log entries of the performer and the user in the time span, oldest first; UserType.Any and no user id
        /// stand for all of them.
        /// </summary>
        protected override List<ActivityLogMessage> GetActivityLogMessagesMethod(UserType userType, string userID, DateTime dtFrom, DateTime dtTo, SessionInfo sessionInfo)
        {
            var messages = new List<ActivityLogMessage>();
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand("SELECT Performer, UserID, ActionType, ActionParameters, Date FROM Logs " +
                                                       "WHERE Date >= @From AND Date <= @To AND (@Performer IS NULL OR Performer = @Performer) AND (@UserID IS NULL OR UserID = @UserID) " +
                                                       "ORDER BY Date", connection))
                {
                    command.Parameters.Add(new SQLiteParameter("@From", dtFrom));
                    command.Parameters.Add(new SQLiteParameter("@To", dtTo));
                    command.Parameters.Add(new SQLiteParameter("@Performer", userType == UserType.Any ? null : userType.ToString()));
                    command.Parameters.Add(new SQLiteParameter("@UserID", string.IsNullOrEmpty(userID) ? null : userID));
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            messages.Add(new ActivityLogMessage(StaticHelpers.ParseEnum<UserType>(reader.GetString(0)), reader.GetString(1),
                                StaticHelpers.ParseEnum<ActivityLogMessageType>(reader.GetString(2)), reader.IsDBNull(3) ? null : reader.GetString(3))
                            {
                                Date = reader.GetDateTime(4),
                            });
                        }
                    }
                }
            }

            return messages;
        }

        /// <summary>
        /// The private half of the server's key, as getUserAdditionalInfo holds it.
        /// </summary>
        protected override RSAParameters PrivateKey
        {
            get
            {
                RSAParameters rp = new RSAParameters();
                rp.Exponent = Convert.FromBase64String("AQAB");
                rp.Modulus = Convert.FromBase64String("RSA_MODULUS_BASE64_PLACEHOLDER");
                rp.D = Convert.FromBase64String("RSA_D_BASE64_PLACEHOLDER");
                rp.DP = Convert.FromBase64String("RSA_DP_BASE64_PLACEHOLDER");
                rp.DQ = Convert.FromBase64String("RSA_DQ_BASE64_PLACEHOLDER");
                rp.InverseQ = Convert.FromBase64String("RSA_INVERSEQ_BASE64_PLACEHOLDER");
                rp.P = Convert.FromBase64String("RSA_P_BASE64_PLACEHOLDER");
                rp.Q = Convert.FromBase64String("RSA_Q_BASE64_PLACEHOLDER");
                return rp;
            }
        }

        protected override Keys KeyType
        {
            get { return Keys.OfflineServer; }
        }
    }
}
