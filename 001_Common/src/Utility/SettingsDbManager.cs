using System;
using System.Data.SQLite;
using System.IO;
using System.Xml.Linq;

namespace Evvanor.Common.Utility
{
    /// <summary>
    /// A small store of an application's own data (its settings, the licence data file), one XML value per kind of
    /// data and kind of client, kept in settings.db in the Data folder beside the program. That folder is also where
    /// the local server database lies until the settings name another one.
    /// </summary>
    public class SettingsDbManager
    {
        public enum ClientTypes
        {
            Server,
            VR_server = Server,
            Therapist,
        }

        public enum HandyDataTypes
        {
            Settings,
            License,
            LocalServerUrl,
            IsIpAddressAutoconfigurationEnabled,
        }

        private const string SettingsFileName = "settings.db";
        private const string DatabaseFileName = "VRDatabase.db";
        private static readonly string SettingsFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
        private readonly ClientTypes _clientType;

        /// <summary>
        /// The database folder the program's settings file names (appSettings DatabaseFolder, relative to the program), else the Data folder.
        /// </summary>
        private static string DefaultDatabaseFolder =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, System.Configuration.ConfigurationManager.AppSettings["DatabaseFolder"] ?? "Data");

        public SettingsDbManager(ClientTypes clientType)
        {
            _clientType = clientType;
        }

        /// <summary>
        /// The path of the local server database, VRDatabase.db, in the database folder the settings name.
        /// </summary>
        public string DatabasePath
        {
            get { return Path.Combine((string)Get(HandyDataTypes.Settings).Element("databaseFolder"), DatabaseFileName); }
        }

        /// <summary>
        /// Gets the data of the kind, or null if none was saved; settings never saved yet are the default ones.
        /// </summary>
        public XElement Get(HandyDataTypes dataType)
        {
            string value;
            using (var connection = OpenConnection())
            using (var command = new SQLiteCommand("SELECT Value FROM Data WHERE ClientType = @ClientType AND DataType = @DataType", connection))
            {
                command.Parameters.Add(new SQLiteParameter("@ClientType", (int)_clientType));
                command.Parameters.Add(new SQLiteParameter("@DataType", (int)dataType));
                value = command.ExecuteScalar() as string;
            }

            if (value != null)
            {
                return XElement.Parse(value);
            }

            return dataType == HandyDataTypes.Settings
                ? new XElement("Settings", new XElement("databaseFolder", DefaultDatabaseFolder), new XElement("backups"))
                : null;
        }

        public void Save(HandyDataTypes dataType, XElement value)
        {
            using (var connection = OpenConnection())
            using (var command = new SQLiteCommand("INSERT OR REPLACE INTO Data (ClientType, DataType, Value) VALUES (@ClientType, @DataType, @Value)", connection))
            {
                command.Parameters.Add(new SQLiteParameter("@ClientType", (int)_clientType));
                command.Parameters.Add(new SQLiteParameter("@DataType", (int)dataType));
                command.Parameters.Add(new SQLiteParameter("@Value", value.ToString()));
                command.ExecuteNonQuery();
            }
        }

        private static SQLiteConnection OpenConnection()
        {
            Directory.CreateDirectory(SettingsFolder);
            var connection = new SQLiteConnection($@"Data Source={Path.Combine(SettingsFolder, SettingsFileName)};Version=3;Enlist=False;");
            connection.Open();
            using (var command = new SQLiteCommand("CREATE TABLE IF NOT EXISTS Data (ClientType INTEGER NOT NULL, DataType INTEGER NOT NULL, Value TEXT NOT NULL, PRIMARY KEY (ClientType, DataType))", connection))
            {
                command.ExecuteNonQuery();
            }

            return connection;
        }

        public void Save(HandyDataTypes dataType, string value)
        {
            Save(dataType, new XElement(dataType.ToString(), value));
        }

        /// <summary>
        /// The address of the local server the therapist panel was set to connect to; empty when it looks for one itself.
        /// </summary>
        public static string GetLocalServerUrl()
        {
            return (string)new SettingsDbManager(ClientTypes.Therapist).Get(HandyDataTypes.LocalServerUrl);
        }
    }
}
