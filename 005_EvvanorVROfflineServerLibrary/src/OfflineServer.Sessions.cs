using System;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.Entities;
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.OfflineServerLibrary
{
    /// <summary>
    /// The handshake of the clients with the offline server (its name, the version checks), the logins of the
    /// distributor, supplier, producer and of the patient at home or by a tracker, and the server's own tooling.
    /// </summary>
    public partial class OfflineServer
    {
        /// <summary>
        /// The login of the one producer: ProducerEntity's fixed ID.
        /// </summary>
        private const string ProducerLogin = "producer";

        #region Versions and handshake

        public string GetServerName()
        {
            return Evvanor.Common.Server.ServerTypes.OfflineServer.ToString();
        }

        /// <summary>
        /// The online server keeps its data in tables whose name is set at run time; the offline server's tables are
        /// those of its own database, so there is nothing to set.
        /// </summary>
        public void OnlineSetTableName(string tableName)
        {
        }

        public bool CheckAppVersion(int appVersion, int protocolVersion)
        {
            return VersionChecker.CheckAppVersion(appVersion, protocolVersion);
        }

        public XElement CheckAppVersionEx(int appVersion, int protocolVersion, string panelType, string tag)
        {
            return checkAppVersionEx(appVersion, protocolVersion, tag);
        }

        public string GetPatientPanelServerName(int protocolVersion)
        {
            try
            {
                throwIfBadProtocolVersion(protocolVersion);
            }
            catch (EvvanorException evvanorException)
            {
                return convertEvvanorExceptionToXElementException(evvanorException).ToString();
            }

            return GetServerName();
        }

        public XElement CheckPatientPanelAppVersion(int appVersion, int protocolVersion)
        {
            return VersionChecker.CheckPatientPanelAppVersion(appVersion, protocolVersion);
        }

        public XElement CheckPatientPanelAppVersionEx(int appVersion, string tag, int protocolVersion)
        {
            return checkAppVersionEx(appVersion, protocolVersion, tag);
        }

        /// <summary>
        /// The answer of the plain check for a client of the server's protocol whose tag is not older than the
        /// encryption of the patients' data (which older clients cannot read); else the Exception element saying why.
        /// </summary>
        private XElement checkAppVersionEx(int appVersion, int protocolVersion, string tag)
        {
            try
            {
                throwIfBadProtocolVersion(protocolVersion);
                if (VersionChecker.IsClientOlderThanPatientEncryption(tag))
                {
                    throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);
                }
            }
            catch (EvvanorException evvanorException)
            {
                return convertEvvanorExceptionToXElementException(evvanorException);
            }

            return VersionChecker.CheckPatientPanelAppVersion(appVersion, protocolVersion);
        }

        #endregion

        #region Logins

        public Distributor LoginDistributor(string login, string password)
        {
            return loginUser(UserType.Distributor, login, password, "LoginDistributor") as Distributor;
        }

        public Supplier LoginSupplier(string login, string password)
        {
            return loginUser(UserType.Supplier, login, password, "LoginSupplier") as Supplier;
        }

        public Producer LoginProducer(string password)
        {
            var producer = loginUser(UserType.Producer, ProducerLogin, password, "LoginProducer") as Producer;
            producer.xModulesDatabase = getModulesDatabase();
            return producer;
        }

        /// <summary>
        /// The offline server holds one institution's patients: a patient logs in at home as in the institution.
        /// </summary>
        public XElement LoginPatientHome(string login, string password, int protocolVersion)
        {
            return LoginPatientInstitutional(login, password, getAdminStringID(), protocolVersion);
        }

        /// <summary>
        /// Logs the patient in for a tracker, which gets the patient's id (under which it commits the results), name
        /// and institution; a refusal comes as the Exception element.
        /// </summary>
        public string LoginPatientByTracker(string login, string password, int protocolVersion, out string firstName, out string lastName, out string adminId)
        {
            firstName = string.Empty;
            lastName = string.Empty;
            adminId = string.Empty;

            try
            {
                throwIfBadProtocolVersion(protocolVersion);
            }
            catch (EvvanorException evvanorException)
            {
                return convertEvvanorExceptionToXElementException(evvanorException).ToString();
            }

            try
            {
                Patient patient = loginUserByPassword(UserType.Patient, login, password) as Patient;
                PatientEncryptionUtility.SharedData sharedData;
                if (PatientEncryptionUtility.TryDecryptSharedData(patient.EncryptedSharedData, out sharedData))
                {
                    firstName = sharedData.FirstName;
                    lastName = sharedData.LastName;
                }
                adminId = getAdminStringID();
                return patient.ID;
            }
            catch (EvvanorException evvanorException) when (evvanorException.Type == EvvanorExceptionType.LoginPasswordMissmatch)
            {
                return convertEvvanorExceptionToXElementException(evvanorException).ToString();
            }
            catch (EvvanorException evvanorException)
            {
                commitErrorMessage(evvanorException, "LoginPatientByTracker", login);
                return convertEvvanorExceptionToXElementException(evvanorException).ToString();
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "LoginPatientByTracker", login);
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.UnknownError).ToString();
            }
        }

        /// <summary>
        /// Whether the login is taken by a user of this server.
        /// </summary>
        public bool CheckLoginReservation(string offlinePatientId, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                return getPatientEntity(offlinePatientId) != null || getTherapistEntity(offlinePatientId) != null || getAdminEntity(offlinePatientId) != null;
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "CheckLoginReservation", offlinePatientId);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        private User loginUser(UserType userType, string login, string password, string methodName)
        {
            try
            {
                return loginUserByPassword(userType, login, password);
            }
            catch (EvvanorException ex) when (ex.Type == EvvanorExceptionType.LoginPasswordMissmatch)
            {
                throw convertEvvanorExceptionToFaultException(ex);
            }
            catch (EvvanorException ex)
            {
                commitErrorMessage(ex, methodName, login);
                throw convertEvvanorExceptionToFaultException(ex);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, methodName, login);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// The distributor, supplier or producer entity of the login from its table (Distributors, Suppliers,
        /// Producers), whose columns are named after the entity's properties and whose ID column holds the login;
        /// null for an unknown login.
        /// </summary>
        private T getVendorEntity<T>(string tableName, string login) where T : TableEntity, new()
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand($"SELECT * FROM {tableName} WHERE ID = @ID", connection))
                {
                    command.Parameters.Add(new SQLiteParameter("@ID", login));
                    using (var reader = command.ExecuteReader())
                    {
                        if (!reader.Read())
                        {
                            return null;
                        }

                        T entity = new T();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            PropertyInfo property = typeof(T).GetProperty(reader.GetName(i));
                            if (reader.GetName(i) == "ID")
                            {
                                entity.PartitionKey = reader.GetString(i);
                            }
                            else if (!reader.IsDBNull(i) && property != null && property.CanWrite)
                            {
                                property.SetValue(entity, Convert.ChangeType(reader.GetValue(i), property.PropertyType));
                            }
                        }
                        return entity;
                    }
                }
            }
        }

        #endregion

        #region Tooling

        /// <summary>
        /// A container whose use is to carry the types of the contract to the clients' proxies; it holds no data.
        /// </summary>
        public System.Threading.Tasks.Task<HelperTypeContainer> GetAllTypes()
        {
            return System.Threading.Tasks.Task.FromResult(new HelperTypeContainer { AllTypesList = new ObservableCollection<HelperType>() });
        }

        /// <summary>
        /// Makes the database afresh from the licence data, as on the first start, for a test run; only with the
        /// database's Sentinel key present, which the new database is made from.
        /// </summary>
        public void RecreateTestDB()
        {
            if (!performSentinelSecurityCheck())
            {
                throw convertEvvanorExceptionToFaultException(new EvvanorException(EvvanorExceptionType.BadVersion));
            }

            try
            {
                SQLiteConnection.ClearAllPools();
                File.Delete(databaseManager.SettingsDbManager.DatabasePath);
                databaseManager.CreateDatabase();
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "RecreateTestDB");
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        #endregion
    }
}
