using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.Entities;
using Evvanor.VR.Entities.Entities.Trade;
using Evvanor.VR.ServerServiceLibrary.Entities;

namespace Evvanor.VR.OfflineServerLibrary
{
    /// <summary>
    /// The admin's licence as the distributor, producer and admin panels handle it: the Sentinel key the local server is
    /// bound to (Admins.OfflineServerHardwareId) and the licence file made for it, which only this server's key may change
    /// or hand out; the modules removed from the patient-panel instances of the subscription, which await deletion from the
    /// key and then return to their distributors' inventories, each return logged as a giveback; and the billing, of which
    /// the local server has none.
    /// </summary>
    public partial class OfflineServer
    {
        #region Offline-server activation

        /// <summary>
        /// Binds the admin's local server to the key with the hardware id: "ok", or the institution of the admin whose
        /// server the key is already bound to.
        /// </summary>
        public string ActivateOfflineServer(string adminID, long hardwareID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                if (!performSentinelSecurityCheck())
                    throw new EvvanorException(EvvanorExceptionType.NotPresent);

                Admin keyUser = getAdminThatUsesSentinel(hardwareID);
                if (keyUser != null && keyUser.ID != adminID)
                {
                    return keyUser.InstitutionName;
                }

                setOfflineServerHardwareId("AdminStringID = @Key", adminID, hardwareID);
                return "ok";
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(ActivateOfflineServer), adminID, hardwareID.ToString());
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// Unbinds the local server from the key with the hardware id.
        /// </summary>
        public void DeactivateOfflineServer(long hardwareID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                if (!performSentinelSecurityCheck())
                    throw new EvvanorException(EvvanorExceptionType.NotPresent);

                setOfflineServerHardwareId("OfflineServerHardwareId = @Key", hardwareID, 0);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(DeactivateOfflineServer), hardwareID.ToString());
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// The licence file of the admin's local server, made for its key (as LocalServerDatabaseManager keeps it).
        /// </summary>
        public string GetLocalServerDataFile(string adminID, long hId)
        {
            try
            {
                if (!performSentinelSecurityCheck())
                    throw new EvvanorException(EvvanorExceptionType.NotPresent);
                if (adminID != getAdminStringID() || hId != getDatabaseHardwareId())
                    throw new EvvanorException(EvvanorExceptionType.InvalidSentinelKey);

                return databaseManager.SettingsDbManager.Get(SettingsDbManager.HandyDataTypes.License).ToString();
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(GetLocalServerDataFile), adminID, hId.ToString());
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// The admin whose local server is bound to the key with the hardware id, or null if none is.
        /// </summary>
        public Admin GetAdminThatUsesGivenSentinel(long hardwareID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                return getAdminThatUsesSentinel(hardwareID);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(GetAdminThatUsesGivenSentinel), hardwareID.ToString());
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        private Admin getAdminThatUsesSentinel(long hardwareID)
        {
            string adminID;
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand("SELECT AdminStringID FROM Admins WHERE OfflineServerHardwareId = @OfflineServerHardwareId", connection))
                {
                    command.Parameters.Add(new SQLiteParameter("@OfflineServerHardwareId", hardwareID));
                    adminID = command.ExecuteScalar() as string;
                }
            }

            if (adminID == null)
            {
                return null;
            }

            Admin admin = getAdminEntity(adminID).ConvertToAdmin();
            admin.OfflineServerHardwareId = hardwareID;
            return admin;
        }

        /// <summary>
        /// Sets the hardware id of the key the admins that meet the condition (on @Key) are bound to.
        /// </summary>
        private void setOfflineServerHardwareId(string condition, object key, long hardwareID)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand($"UPDATE Admins SET OfflineServerHardwareId = @OfflineServerHardwareId WHERE {condition}", connection))
                {
                    command.Parameters.Add(new SQLiteParameter("@OfflineServerHardwareId", hardwareID));
                    command.Parameters.Add(new SQLiteParameter("@Key", key));
                    if (command.ExecuteNonQuery() == 0)
                    {
                        throw new EvvanorException(EvvanorExceptionType.NoAdminForGivenSentinelFoundInDatabase);
                    }
                }
            }
        }

        #endregion

        #region Modules

        /// <summary>
        /// Takes the module off the patient-panel instance of the admin's subscription. The key still holds it, so it awaits
        /// deletion (in the instance's AwaitingDeletedModules) until the key gets new licence data; with no key bound it
        /// returns to its distributor at once.
        /// </summary>
        public void RemoveModuleFromSubscription(string moduleId, bool isDemo, string globalId, string adminId, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                XElement xSubscription = XElement.Parse(getAdminEntity(adminId).xSubscription);
                XElement xInstance = xSubscription.Element("PatientPanelInstances").Elements("PatientPanelInstance").FirstOrDefault(e => (string)e.Attribute("GlobalId") == globalId);
                if (xInstance == null)
                    throw new EvvanorException(EvvanorExceptionType.InvalidRequestData);
                if (getAwaitingDeletedModules(xInstance).Any(p => (string)p.Attribute("id") == moduleId && (bool)p.Attribute("IsDemo") == isDemo))
                    throw new EvvanorException(EvvanorExceptionType.ModuleAwaitingDelete);

                XElement xModule = xInstance.Element("ModuleIds")?.Elements("int").FirstOrDefault(m => (string)m == moduleId && ((bool?)m.Attribute("IsDemo") ?? false) == isDemo);
                if (xModule == null)
                    throw new EvvanorException(EvvanorExceptionType.InvalidRequestData);

                xModule.Remove();
                if (xInstance.Element("AwaitingDeletedModules") == null)
                {
                    xInstance.Add(new XElement("AwaitingDeletedModules"));
                }
                xInstance.Element("AwaitingDeletedModules").Add(new XElement("Product", new XAttribute("id", moduleId), new XAttribute("IsDemo", isDemo),
                    xModule.Attribute("DistributorId")));

                if (getDatabaseHardwareId() == 0)
                {
                    returnModulesToDistributors(adminId, xSubscription, getAwaitingDeletedModules(xSubscription).ToList());
                }
                else
                {
                    updateAdminSubscription(adminId, xSubscription.ToString());
                }
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(RemoveModuleFromSubscription), moduleId, isDemo.ToString(), globalId, adminId);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// Returns the modules the key no longer holds (those LocalServerDatabaseManager.GetModulesToReturnFromSentinelData
        /// found in the licence data uploaded to it) to their distributors; only this server's key may tell.
        /// </summary>
        public void ReturnDeletedModulesToDistributor(string adminId, string xSubscription, long sentinelHardwareId)
        {
            try
            {
                if (!performSentinelSecurityCheck() || sentinelHardwareId != getDatabaseHardwareId())
                    throw new EvvanorException(EvvanorExceptionType.InvalidSentinelKey);

                var xModulesToReturn = XElement.Parse(xSubscription).Elements("Product").ToList();
                XElement xAdminSubscription = XElement.Parse(getAdminEntity(adminId).xSubscription);
                returnModulesToDistributors(adminId, xAdminSubscription, getAwaitingDeletedModules(xAdminSubscription)
                    .Where(p => xModulesToReturn.Any(r => XNode.DeepEquals(p, r))).ToList());
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(ReturnDeletedModulesToDistributor), adminId, xSubscription, sentinelHardwareId.ToString());
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// Returns all the modules of the admin's subscription that await deletion to their distributors (once the key is
        /// erased, nothing holds them any more).
        /// </summary>
        public void ReturnAllAwaitingDeletedModules(string adminID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                XElement xSubscription = XElement.Parse(getAdminEntity(adminID).xSubscription);
                returnModulesToDistributors(adminID, xSubscription, getAwaitingDeletedModules(xSubscription).ToList());
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(ReturnAllAwaitingDeletedModules), adminID);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// The modules returned to the distributor, as GivebackLogEntity logs them.
        /// </summary>
        public ObservableCollection<Giveback> GetReturnsOfProductsToDistributor(string distributorId, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                return new ObservableCollection<Giveback>(GetActivityLogMessagesMethod(UserType.Distributor, distributorId, DateTime.MinValue, DateTime.MaxValue, sessionInfo)
                    .Where(m => m.ActionType == ActivityLogMessageType.ReturnedDeletedModules.ToString())
                    .Select(m => new GivebackLogEntity(distributorId, "", m.ActionParameters) { Timestamp = m.Date }.ConvertToGiveback()));
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(GetReturnsOfProductsToDistributor), distributorId);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// The modules (Product elements) awaiting deletion in the instances of a subscription, or in one instance.
        /// </summary>
        private static IEnumerable<XElement> getAwaitingDeletedModules(XElement xSubscriptionOrInstance)
        {
            return xSubscriptionOrInstance.DescendantsAndSelf("AwaitingDeletedModules").Elements("Product");
        }

        /// <summary>
        /// Puts the modules awaiting deletion (elements of the admin's subscription) back in their distributors' inventories,
        /// a licence each, saves the subscription without them and logs a giveback for each distributor. A module of a
        /// distributor the server does not know cannot be returned.
        /// </summary>
        private void returnModulesToDistributors(string adminId, XElement xSubscription, List<XElement> xModules)
        {
            if (!xModules.Any())
                return;

            var givebacks = new List<ActivityLogMessage>();
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var xDistributorModules in xModules.GroupBy(p => (string)p.Attribute("DistributorId")))
                    {
                        XElement xInventory;
                        using (var command = new SQLiteCommand("SELECT xInventory FROM Distributors WHERE ID = @ID", connection))
                        {
                            command.Parameters.Add(new SQLiteParameter("@ID", xDistributorModules.Key));
                            var inventory = command.ExecuteScalar() as string;
                            if (inventory == null)
                                throw new EvvanorException(EvvanorExceptionType.ModuleReturnFailed);
                            xInventory = XElement.Parse(inventory);
                        }

                        foreach (XElement xModule in xDistributorModules)
                        {
                            XElement xProduct = xInventory.Elements("Product").FirstOrDefault(p => (string)p.Attribute("id") == (string)xModule.Attribute("id"));
                            if (xProduct == null)
                            {
                                xProduct = new XElement("Product", new XAttribute("id", (string)xModule.Attribute("id")));
                                xInventory.Add(xProduct);
                            }
                            string licenses = (bool)xModule.Attribute("IsDemo") ? "licensesDemo" : "licenses";
                            xProduct.SetAttributeValue(licenses, ((int?)xProduct.Attribute(licenses) ?? 0) + 1);
                            xModule.Remove();
                        }

                        using (var command = new SQLiteCommand("UPDATE Distributors SET xInventory = @xInventory WHERE ID = @ID", connection))
                        {
                            command.Parameters.Add(new SQLiteParameter("@xInventory", xInventory.ToString()));
                            command.Parameters.Add(new SQLiteParameter("@ID", xDistributorModules.Key));
                            command.ExecuteNonQuery();
                        }

                        var giveback = new GivebackLogEntity(xDistributorModules.Key, adminId, Guid.NewGuid().ToString(), DateTime.UtcNow,
                            new XElement("ModulesToReturn", xDistributorModules), xInventory);
                        givebacks.Add(new ActivityLogMessage(UserType.Distributor, xDistributorModules.Key, ActivityLogMessageType.ReturnedDeletedModules, giveback.Content));
                    }

                    using (var command = new SQLiteCommand("UPDATE Admins SET xSubscription = @xSubscription WHERE AdminStringID = @AdminStringID", connection))
                    {
                        command.Parameters.Add(new SQLiteParameter("@xSubscription", xSubscription.ToString()));
                        command.Parameters.Add(new SQLiteParameter("@AdminStringID", adminId));
                        command.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }
            }

            TryInsertActivityLogMessage(givebacks);
        }

        #endregion

        #region Billing

        /// <summary>
        /// The billing (Zoho) the cloud keeps is not here: the local server's answers are those of a billing where no admin
        /// has a subscription or is a customer, and nothing is paid or on offer.
        /// </summary>
        private const string noZOHOAddons = "{\"addons\":[]}";

        public string GetAdminZOHOSubscription(string adminId, SessionInfo sessionInfo)
        {
            return refuseWithoutZOHOSubscription(sessionInfo);
        }

        public string GetAvailableZOHOAddons(SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            return noZOHOAddons;
        }

        public string GetZOHOCreditCardUpdateURL(string adminId, SessionInfo sessionInfo)
        {
            return refuseWithoutZOHOSubscription(sessionInfo);
        }

        public string GetZOHOCreateSubscriptionURL(string adminId, Dictionary<string, int> products, SessionInfo sessionInfo)
        {
            return refuseWithoutZOHOSubscription(sessionInfo);
        }

        public string UpdateZOHOSubscription(string adminId, Dictionary<string, int> products, string cardId, SessionInfo sessionInfo)
        {
            return refuseWithoutZOHOSubscription(sessionInfo);
        }

        public string GetZOHOCustomer(string adminId, SessionInfo sessionInfo)
        {
            return refuseWithoutZOHOSubscription(sessionInfo);
        }

        public string DeleteZOHOCreditCard(string customerId, string cardId, SessionInfo sessionInfo)
        {
            return refuseWithoutZOHOSubscription(sessionInfo);
        }

        /// <summary>
        /// The answer for an admin without a billing subscription, which the subscription-plan service takes as not allowed.
        /// </summary>
        private string refuseWithoutZOHOSubscription(SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            throw convertEvvanorExceptionToFaultException(new EvvanorException(EvvanorExceptionType.NotAllowed));
        }

        #endregion
    }
}
