using System;
using System.Data.SQLite;
using System.IO;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.VR.Entities;
using Evvanor.VR.OfflineServerLibrary;
using Evvanor.VR.Shared.Utility;

namespace Evvanor.Tests.Server
{
    /// <summary>
    /// A real OfflineServer on a fresh local database in a temp folder, made the way the program makes it from just
    /// behind the Sentinel key check: LocalServerDatabaseManager creates and migrates the database from the licence
    /// data a key would bring (an admin, a therapist, a subscription and the key's hardware id). The therapist is
    /// logged in from just behind the key check of LoginTherapist (loginTherapist), which no call passes here.
    /// </summary>
    public abstract class OfflineServerTestBase : IDisposable
    {
        protected const string AdminId = "admin1";
        protected const string AdminPassword = "AdminPass1";
        protected const string TherapistId = "therapist1";
        protected const string TherapistPassword = "TherapistPass1";
        protected const long HardwareId = 4242L;

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "evvanor-server-" + Guid.NewGuid().ToString("N"));
        private readonly LocalServerDatabaseManager _manager = new LocalServerDatabaseManager();
        private readonly XElement _previousSettings;

        protected OfflineServerTestBase()
        {
            Directory.CreateDirectory(_folder);
            _previousSettings = _manager.SettingsDbManager.Get(SettingsDbManager.HandyDataTypes.Settings);
            _manager.SetNewDatabaseFolder(_folder);
            _manager.CreateDatabase(new XElement("LocalServerData",
                    new XElement("Admin", User("AdminStringID", AdminId, AdminPassword), new XElement("InstitutionName", "Clinic"), new XElement("Country", "CZ")),
                    new XElement("Therapists", new XElement("Therapist", User("TherapistStringID", TherapistId, TherapistPassword))),
                    ServersStaticHelpers.GetClearSubscriptionForAdmin(AdminId)),
                HardwareId);

            Server = new OfflineServer();
            Therapist = Server.loginTherapist(TherapistId, TherapistPassword);
            TherapistSession = SessionOf(Therapist);
        }

        protected OfflineServer Server { get; }

        protected Therapist Therapist { get; }

        protected SessionInfo TherapistSession { get; }

        /// <summary>
        /// The session a client sends with its calls after the user logged in.
        /// </summary>
        protected static SessionInfo SessionOf(User user)
        {
            return new SessionInfo { Type = user.UserType, UserId = user.ID, SessionToken = user.SessionToken, ProtocolVer = VRConsts.ProtocolVersion };
        }

        /// <summary>
        /// The first column of the first row the query gives on the server's database, as a string.
        /// </summary>
        protected string Scalar(string sql)
        {
            using (var connection = new SQLiteConnection(_manager.GetConnectionString()))
            using (var command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                return Convert.ToString(command.ExecuteScalar());
            }
        }

        public virtual void Dispose()
        {
            _manager.SettingsDbManager.Save(SettingsDbManager.HandyDataTypes.Settings, _previousSettings);
            SQLiteConnection.ClearAllPools();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The elements of a licence's admin or therapist, with the hash of the password as the server keeps it.
        /// </summary>
        private static XElement[] User(string idElement, string id, string password)
        {
            var salt = PasswordManager.CreateSalt();
            return new[]
            {
                new XElement(idElement, id), new XElement("PasswordHash", PasswordManager.CreateHash(password, salt)), new XElement("PasswordSalt", salt),
                new XElement("FirstName", "First " + id), new XElement("LastName", "Last " + id), new XElement("Language", "en"),
                new XElement("Mobile", ""), new XElement("Phone", ""), new XElement("Email", id + "@example.org"),
            };
        }
    }
}
