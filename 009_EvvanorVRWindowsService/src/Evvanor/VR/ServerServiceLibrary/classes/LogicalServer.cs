using System;
using System.Collections.Generic;
using System.Data.SQLite;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts.ModelContracts;

namespace Evvanor.VR.ServerServiceLibrary.classes
{
    /// <summary>
    /// The local server this service runs, as one logical server: where its database is.
    /// </summary>
    public class LogicalServer
    {
        private static readonly LogicalServer current = new LogicalServer();

        public static LogicalServer Get()
        {
            return current;
        }

        /// <summary>
        /// Reads the settings again (the database folder may have been moved) into what the server's parts share.
        /// </summary>
        public LogicalServerCommon ReloadToLogicalServerCommon()
        {
            return new LogicalServerCommon(new LocalServerDatabaseManager().GetConnectionString());
        }
    }

    public class LogicalServerCommon
    {
        public LogicalServerCommon(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; private set; }
    }

    /// <summary>
    /// Reads the state of the local server's patients for those who watch the server.
    /// </summary>
    public class ServerSurrogate
    {
        private readonly LogicalServerCommon server;

        public ServerSurrogate(LogicalServerCommon server)
        {
            this.server = server;
        }

        /// <summary>
        /// The patients kept by the local server, with their last workout and whether a session of theirs is open.
        /// </summary>
        public List<PatientConnInfo> RetriveOfflinePatients()
        {
            var patients = new List<PatientConnInfo>();
            using (var connection = new SQLiteConnection(server.ConnectionString + "FailIfMissing=True;"))
            {
                connection.Open();
                using (var command = new SQLiteCommand("SELECT PatientStringID, LastWorkoutTime, SessionValidTo FROM Patients", connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        patients.Add(new PatientConnInfo
                        {
                            PatientId = reader.GetString(0),
                            LastWorkoutTime = reader.IsDBNull(1) ? (DateTime?)null : reader.GetDateTime(1),
                            IsConnected = !reader.IsDBNull(2) && reader.GetDateTime(2) > DateTime.Now
                        });
                    }
                }
            }

            return patients;
        }
    }
}
