using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Xunit;

namespace Evvanor.Tests.Common
{
    /// <summary>
    /// The local server database: created from what a Sentinel licence brings (the decrypted licence data and the
    /// key's hardware id, handed in just behind the key check, which no key passes here) and migrated to the last version.
    /// </summary>
    public class LocalDatabaseTests : IDisposable
    {
        private const string Password = "DATABASE_PASSWORD_PLACEHOLDER";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "evvanor-db-" + Guid.NewGuid().ToString("N"));
        private readonly LocalServerDatabaseManager _manager = new LocalServerDatabaseManager();
        private readonly XElement _previousSettings;

        public LocalDatabaseTests()
        {
            Directory.CreateDirectory(_folder);
            _previousSettings = _manager.SettingsDbManager.Get(SettingsDbManager.HandyDataTypes.Settings);
            Assert.True(_manager.SetNewDatabaseFolder(_folder));
        }

        public void Dispose()
        {
            _manager.SettingsDbManager.Save(SettingsDbManager.HandyDataTypes.Settings, _previousSettings);
            SQLiteConnection.ClearAllPools();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void CreatesTheDatabaseFromTheLicenceDataAndMigratesItToTheLastVersion()
        {
            var licenceData = new XElement("LocalServerData",
                new XElement("Admin", Fields("AdminStringID", "admin1", "InstitutionName", "Clinic", "Country", "CZ")),
                new XElement("Therapists", new XElement("Therapist", Fields("TherapistStringID", "therapist1"))),
                ServersStaticHelpers.GetClearSubscriptionForAdmin("admin1"));

            _manager.CreateDatabase(licenceData, 4242L);

            var path = _manager.SettingsDbManager.DatabasePath;
            Assert.Equal(Path.Combine(_folder, "VRDatabase.db"), path);
            using (var connection = new SQLiteConnection($"Data Source={path};Version=3;Password={Password};Enlist=False;"))
            {
                connection.Open();
                Assert.Equal("25", Scalar(connection, "SELECT Value FROM DBValues WHERE Key = 'DBVer'"));
                Assert.Equal(new[] { "Admins", "AwaitingConvertedPatients", "DBValues", "Distributors", "Documents", "Errors", "Exclusivities", "Instructions", "Logs",
                        "Messages", "Notes", "Orders", "Patients", "Producers", "Protocols", "Research", "ResearchMember", "ResearchWorkoutSummary",
                        "SimpleTrialWorkouts", "Suppliers", "TherapisTasks", "Therapists", "TrainingPlans", "UserType", "WorkoutTemplates", "Workouts" },
                    Column(connection, "SELECT name FROM sqlite_master WHERE type = 'table' AND name <> 'sqlite_sequence' ORDER BY name"));
                Assert.Equal(new[] { "PatientID", "PatientStringID", "CreationTime", "LoginToken", "PasswordHash", "PasswordSalt",
                        "IsFlagged", "IsSuspended", "LastWorkoutTime", "FlagDismissedTime", "AssignedTherapistStringID",
                        "LastMessageRecivedTime", "LastMessageRecivedTimeByPatient", "LastTimeMessageReadByPatient", "SessionToken",
                        "SessionValidTo", "xSettings", "SmartcardToken", "IsPasswordChangeReminderEnabled",
                        "PasswordChangeReminderTimeSpanInDays", "LastTimePasswordChanged", "PersonID", "EncryptedPatientOnlyData",
                        "EncryptedInstitutionOnlyData", "EncryptedSharedData", "Sockinfo", "Agreements", "xActiveTherapistTasks" },
                    Columns(connection, "Patients"));
                Assert.Equal(new[] { "ResearchMemberID", "ResearchID", "GroupID", "PatientID", "xTasks" },
                    Columns(connection, "ResearchMember"));
                Assert.Equal(new[] { "xMetadata", "TimeCommited", "PreplayDuration", "AnalyticsSent", "xAggregateReport" },
                    Columns(connection, "Workouts").Skip(9));
                Assert.Equal("101", Scalar(connection, "SELECT seq FROM sqlite_sequence WHERE name = 'Protocols'"));
                Assert.Equal("admin1 Clinic 4242", Scalar(connection, "SELECT AdminStringID || ' ' || InstitutionName || ' ' || OfflineServerHardwareId FROM Admins"));
                Assert.Equal("admin1", (string)XElement.Parse(Scalar(connection, "SELECT xSubscription FROM Admins")).Attribute("AdminId"));
                Assert.Equal(new[] { "therapist1" }, Column(connection, "SELECT TherapistStringID FROM Therapists"));
            }

            // The next starts find the database there and at the last version.
            _manager.CreateDatabase();
            _manager.UpdateDatabaseStructureIfNeeded();
            using (var connection = new SQLiteConnection($"Data Source={path};Version=3;Password={Password};Enlist=False;"))
            {
                connection.Open();
                Assert.Equal("25", Scalar(connection, "SELECT Value FROM DBValues WHERE Key = 'DBVer'"));
            }
        }

        [Fact]
        public void WithoutASentinelKeyTheLicenceIsKeptButNoDatabaseIsCreated()
        {
            _manager.UpdateDataFile(new XElement("LocalServerData", new XAttribute("AdminId", "admin1"), new XAttribute("l", "c2lnbg=="), "ZGF0YQ==").ToString(),
                LocalServerDatabaseManager.UpdateMode.Full);

            Assert.True(_manager.HasDataFile);
            Assert.False(_manager.CheckSecurity());
            Assert.Throws<InvalidOperationException>(() => _manager.CreateDatabase());
            Assert.False(_manager.HasDatabase);
        }

        [Fact]
        public void ADatabaseMadeWithAPasswordCannotBeOpenedWithoutIt()
        {
            var path = Path.Combine(_folder, "encrypted.db");
            using (var connection = new SQLiteConnection($"Data Source={path};Version=3;Password={Password};Enlist=False;"))
            {
                connection.Open();
                new SQLiteCommand("CREATE TABLE Secret (Value TEXT); INSERT INTO Secret VALUES ('patient data');", connection).ExecuteNonQuery();
            }

            Assert.DoesNotContain("patient data", File.ReadAllText(path));
            using (var connection = new SQLiteConnection($"Data Source={path};Version=3;Enlist=False;"))
            {
                connection.Open();
                Assert.Throws<SQLiteException>(() => Scalar(connection, "SELECT Value FROM Secret"));
            }

            using (var connection = new SQLiteConnection($"Data Source={path};Version=3;Password={Password};Enlist=False;"))
            {
                connection.Open();
                Assert.Equal("patient data", Scalar(connection, "SELECT Value FROM Secret"));
            }
        }

        /// <summary>
        /// The elements of a licence's admin or therapist: all the ones the import reads, with the given values.
        /// </summary>
        private static IEnumerable<XElement> Fields(params string[] namesAndValues)
        {
            var values = new Dictionary<string, string>();
            for (var i = 0; i < namesAndValues.Length; i += 2)
            {
                values[namesAndValues[i]] = namesAndValues[i + 1];
            }

            return new[] { "AdminStringID", "TherapistStringID", "PasswordHash", "PasswordSalt", "FirstName", "LastName", "Language",
                    "Mobile", "Phone", "Email", "InstitutionName", "Country" }
                .Where(name => values.ContainsKey(name) || (name != "AdminStringID" && name != "TherapistStringID"))
                .Select(name => new XElement(name, values.TryGetValue(name, out var value) ? value : name.ToLowerInvariant()));
        }

        private static string Scalar(SQLiteConnection connection, string sql)
        {
            using (var command = new SQLiteCommand(sql, connection))
            {
                return Convert.ToString(command.ExecuteScalar());
            }
        }

        private static List<string> Column(SQLiteConnection connection, string sql, string column = null)
        {
            var values = new List<string>();
            using (var command = new SQLiteCommand(sql, connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    values.Add(column == null ? reader.GetString(0) : (string)reader[column]);
                }
            }

            return values;
        }

        private static List<string> Columns(SQLiteConnection connection, string table)
        {
            return Column(connection, $"PRAGMA table_info({table})", "name");
        }
    }
}
