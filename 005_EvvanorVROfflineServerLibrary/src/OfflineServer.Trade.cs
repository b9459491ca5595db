using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Linq;
using System.ServiceModel;
using Evvanor.VR.Entities;
using Evvanor.VR.ServerServiceLibrary.Entities;
using Evvanor.VR.Shared.Utility;

namespace Evvanor.VR.OfflineServerLibrary
{
    /// <summary>
    /// What the distributor, supplier and producer panels keep on the server: the distributors and suppliers (tables
    /// Distributors and Suppliers: login, session, facility and their inventory or allowed modules), the producer
    /// (Producers), the distributors' exclusivities (Exclusivities), the orders of clients to vendors (Orders) and the
    /// patients' documents (Documents).
    /// </summary>
    public partial class OfflineServer
    {
        /// <summary>
        /// The columns of a distributor or supplier that come from its Facility, in the order of facilityValues.
        /// </summary>
        private static readonly string[] facilityColumns = { "FirstName", "LastName", "Email", "Mobile", "Phone", "Language", "Country", "Address", "City",
            "Department", "InstitutionName", "LogoPath", "PostalCode", "IsPasswordChangeReminderEnabled", "PasswordChangeReminderTimeSpanInDays" };

        #region Distributors, suppliers, producer and exclusivities

        public ObservableCollection<Distributor> GetDistributors(SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                return new ObservableCollection<Distributor>(getFacilityUsers<Distributor>("Distributors", "xInventory", (d, xInventory) => d.xInventory = xInventory));
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(GetDistributors));
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public void CreateDistributor(Distributor d, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                // A new distributor starts with an empty inventory, as DistributorEntity does.
                createFacilityUser("Distributors", d, "xInventory", "<xInventory />");
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(CreateDistributor), d.ID);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public void UpdateDistributor(Distributor d, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                // The inventory changes only by orders and returns, as DistributorEntity writes it only when created.
                updateFacilityUser("Distributors", d, null, null);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(UpdateDistributor), d.ID);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public void RemoveDistributor(Distributor d, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                removeFacilityUser("Distributors", d.ID);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(RemoveDistributor), d.ID);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public void CreateOrUpdateExclusivity(Exclusivity e, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                using (var connection = new SQLiteConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SQLiteCommand("INSERT OR REPLACE INTO Exclusivities (Country, Module, DistributorId) VALUES (@Country, @Module, @DistributorId)", connection))
                    {
                        command.Parameters.Add(new SQLiteParameter("@Country", e.Country));
                        command.Parameters.Add(new SQLiteParameter("@Module", e.Module));
                        command.Parameters.Add(new SQLiteParameter("@DistributorId", e.DistributorId));
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(CreateOrUpdateExclusivity), e.Country, e.Module, e.DistributorId);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// The exclusivities of the module in the country; an empty country or module stands for any.
        /// </summary>
        private List<Exclusivity> getExclusivities(string country, string module)
        {
            var exclusivities = new List<Exclusivity>();
            using (var connection = new SQLiteConnection(ConnectionString))
            using (var command = new SQLiteCommand("SELECT Country, Module, DistributorId FROM Exclusivities WHERE (@Country IS NULL OR Country = @Country) " +
                "AND (@Module IS NULL OR Module = @Module) ORDER BY Country, Module", connection))
            {
                connection.Open();
                command.Parameters.Add(new SQLiteParameter("@Country", string.IsNullOrEmpty(country) ? null : country));
                command.Parameters.Add(new SQLiteParameter("@Module", string.IsNullOrEmpty(module) ? null : module));
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        exclusivities.Add(new Exclusivity { Country = reader.GetString(0), Module = reader.GetString(1), DistributorId = reader.GetString(2) });
                    }
                }
            }

            return exclusivities;
        }

        /// <summary>
        /// Removes the exclusivity of the module in the country; an unknown one is refused.
        /// </summary>
        private void removeExclusivity(Exclusivity e)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            using (var command = new SQLiteCommand("DELETE FROM Exclusivities WHERE Country = @Country AND Module = @Module", connection))
            {
                connection.Open();
                command.Parameters.Add(new SQLiteParameter("@Country", e.Country));
                command.Parameters.Add(new SQLiteParameter("@Module", e.Module));
                if (command.ExecuteNonQuery() == 0)
                {
                    throw new EvvanorException(EvvanorExceptionType.EntityDoesntExist);
                }
            }
        }

        public ObservableCollection<Supplier> GetSuppliers(SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                return new ObservableCollection<Supplier>(getFacilityUsers<Supplier>("Suppliers", "xAllowedModules", (s, xAllowedModules) => s.xAllowedModules = xAllowedModules));
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(GetSuppliers));
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public void CreateSupplier(Supplier s, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                createFacilityUser("Suppliers", s, "xAllowedModules", s.xAllowedModules);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(CreateSupplier), s.ID);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public void UpdateSupplier(Supplier s, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                updateFacilityUser("Suppliers", s, "xAllowedModules", s.xAllowedModules);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(UpdateSupplier), s.ID);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public void RemoveSupplier(Supplier s, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                removeFacilityUser("Suppliers", s.ID);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(RemoveSupplier), s.ID);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// Creates or updates the one producer (its id is always "producer", as ProducerEntity's); its password changes
        /// only when one is given.
        /// </summary>
        public void CommitProducer(Producer p, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                var producer = new ProducerEntity(p);
                using (var connection = new SQLiteConnection(ConnectionString))
                {
                    connection.Open();
                    string passwordColumns = producer.PasswordHash == null ? "" : ", PasswordHash = @PasswordHash, PasswordSalt = @PasswordSalt";
                    using (var command = new SQLiteCommand("INSERT OR IGNORE INTO Producers (ID, PasswordHash, PasswordSalt) VALUES (@ID, @PasswordHash, @PasswordSalt); " +
                        $"UPDATE Producers SET FirstName = @FirstName, LastName = @LastName, Language = @Language, xSubscriptionPlansDatabase = @xSubscriptionPlansDatabase{passwordColumns} WHERE ID = @ID", connection))
                    {
                        command.Parameters.Add(new SQLiteParameter("@ID", producer.ID));
                        command.Parameters.Add(new SQLiteParameter("@PasswordHash", producer.PasswordHash));
                        command.Parameters.Add(new SQLiteParameter("@PasswordSalt", producer.PasswordSalt));
                        command.Parameters.Add(new SQLiteParameter("@FirstName", producer.FirstName));
                        command.Parameters.Add(new SQLiteParameter("@LastName", producer.LastName));
                        command.Parameters.Add(new SQLiteParameter("@Language", producer.Language));
                        command.Parameters.Add(new SQLiteParameter("@xSubscriptionPlansDatabase", producer.xSubscriptionPlansDatabase));
                        if (command.ExecuteNonQuery() == 0)
                        {
                            // No producer yet, and none can be made without a password.
                            throw new EvvanorException(EvvanorExceptionType.NonExistingUser);
                        }
                    }
                    if (p.xModulesDatabase != null)
                    {
                        // The modules database the producer keeps, which the clients and patient panels get (GetModulesDatabase).
                        using (var command = new SQLiteCommand("DELETE FROM DBValues WHERE Key = 'xModulesDatabase'; " +
                            "INSERT INTO DBValues (Value, Key, Date) VALUES (@Value, 'xModulesDatabase', @Date)", connection))
                        {
                            command.Parameters.Add(new SQLiteParameter("@Value", p.xModulesDatabase));
                            command.Parameters.Add(new SQLiteParameter("@Date", DateTime.UtcNow));
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(CommitProducer));
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// The distributors or suppliers, by id, with their XML column (inventory or allowed modules) set by setXColumn.
        /// </summary>
        private List<T> getFacilityUsers<T>(string tableName, string xColumnName, Action<T, string> setXColumn) where T : Facility, new()
        {
            var users = new List<T>();
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand($"SELECT ID, LastTimePasswordChanged, Agreements, {xColumnName}, {string.Join(", ", facilityColumns)} FROM {tableName} ORDER BY ID", connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var user = new T
                        {
                            ID = reader.GetString(0),
                            LastTimePasswordChanged = reader.IsDBNull(1) ? DateTime.MinValue : reader.GetDateTime(1),
                            Agreements = AgreementAcceptance.DatabaseHelper.ExtractAgreements(reader["Agreements"] as string),
                            FirstName = reader["FirstName"] as string,
                            LastName = reader["LastName"] as string,
                            Email = reader["Email"] as string,
                            Mobile = reader["Mobile"] as string,
                            Phone = reader["Phone"] as string,
                            Language = reader["Language"] as string,
                            Country = reader["Country"] as string,
                            Address = reader["Address"] as string,
                            City = reader["City"] as string,
                            Department = reader["Department"] as string,
                            InstitutionName = reader["InstitutionName"] as string,
                            LogoPath = reader["LogoPath"] as string,
                            PostalCode = reader["PostalCode"] as string,
                            IsPasswordChangeReminderEnabled = Convert.ToBoolean(reader["IsPasswordChangeReminderEnabled"]),
                            PasswordChangeReminderTimeSpanInDays = Convert.ToInt32(reader["PasswordChangeReminderTimeSpanInDays"]),
                        };
                        setXColumn(user, reader[xColumnName] as string);
                        users.Add(user);
                    }
                }
            }

            return users;
        }

        /// <summary>
        /// Adds a distributor or supplier with its password's hash; a login already taken is refused.
        /// </summary>
        private void createFacilityUser(string tableName, Facility user, string xColumnName, string xValue)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand($"INSERT OR IGNORE INTO {tableName} (ID, PasswordHash, PasswordSalt, LastTimePasswordChanged, {xColumnName}, {string.Join(", ", facilityColumns)}) " +
                    $"VALUES (@ID, @PasswordHash, @PasswordSalt, @LastTimePasswordChanged, @xColumn, @{string.Join(", @", facilityColumns)})", connection))
                {
                    string salt = PasswordManager.CreateSalt();
                    command.Parameters.Add(new SQLiteParameter("@PasswordHash", PasswordManager.CreateHash(user.Password, salt)));
                    command.Parameters.Add(new SQLiteParameter("@PasswordSalt", salt));
                    command.Parameters.Add(new SQLiteParameter("@LastTimePasswordChanged", DateTime.UtcNow));
                    command.Parameters.Add(new SQLiteParameter("@xColumn", xValue));
                    addFacilityParameters(command, user);
                    if (command.ExecuteNonQuery() == 0)
                    {
                        throw new EvvanorException(EvvanorExceptionType.ExistingUserLogin);
                    }
                }
            }
        }

        /// <summary>
        /// Updates a distributor's or supplier's facility, its XML column if one is named, and its password if one is given.
        /// </summary>
        private void updateFacilityUser(string tableName, Facility user, string xColumnName, string xValue)
        {
            var assignments = facilityColumns.Select(column => $"{column} = @{column}").ToList();
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand("", connection))
                {
                    if (xColumnName != null)
                    {
                        assignments.Add($"{xColumnName} = @xColumn");
                        command.Parameters.Add(new SQLiteParameter("@xColumn", xValue));
                    }
                    if (!string.IsNullOrEmpty(user.Password))
                    {
                        string salt = PasswordManager.CreateSalt();
                        assignments.Add("PasswordHash = @PasswordHash, PasswordSalt = @PasswordSalt");
                        command.Parameters.Add(new SQLiteParameter("@PasswordHash", PasswordManager.CreateHash(user.Password, salt)));
                        command.Parameters.Add(new SQLiteParameter("@PasswordSalt", salt));
                    }
                    command.CommandText = $"UPDATE {tableName} SET {string.Join(", ", assignments)} WHERE ID = @ID";
                    addFacilityParameters(command, user);
                    if (command.ExecuteNonQuery() == 0)
                    {
                        throw new EvvanorException(EvvanorExceptionType.NonExistingUser);
                    }
                }
            }
        }

        private static void addFacilityParameters(SQLiteCommand command, Facility user)
        {
            object[] facilityValues = { user.FirstName, user.LastName, user.Email, user.Mobile, user.Phone, user.Language, user.Country, user.Address, user.City,
                user.Department, user.InstitutionName, user.LogoPath, user.PostalCode, user.IsPasswordChangeReminderEnabled, user.PasswordChangeReminderTimeSpanInDays };

            command.Parameters.Add(new SQLiteParameter("@ID", user.ID));
            for (int i = 0; i < facilityColumns.Length; i++)
            {
                command.Parameters.Add(new SQLiteParameter("@" + facilityColumns[i], facilityValues[i]));
            }
        }

        /// <summary>
        /// Removes the row of a distributor or supplier; an unknown one is refused.
        /// </summary>
        private void removeFacilityUser(string tableName, string id)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand($"DELETE FROM {tableName} WHERE ID = @ID", connection))
                {
                    command.Parameters.Add(new SQLiteParameter("@ID", id));
                    if (command.ExecuteNonQuery() == 0)
                    {
                        throw new EvvanorException(EvvanorExceptionType.NonExistingUser);
                    }
                }
            }
        }

        #endregion

        #region Orders

        /// <summary>
        /// The orders of the vendor (any vendor of the type if no id is given), narrowed to the client (if an id is given),
        /// the client's type (unless UserType.User) and the status (unless OrderStatus.None), oldest first.
        /// </summary>
        public ObservableCollection<Order> GetOrders(string vendorId, UserType vendorType, SessionInfo sessionInfo, string clientId = "", UserType clientType = UserType.User, OrderStatus status = OrderStatus.None)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                return new ObservableCollection<Order>(getOrders("VendorType = @VendorType AND (@VendorId IS NULL OR VendorId = @VendorId) " +
                    "AND (@ClientId IS NULL OR ClientId = @ClientId) AND (@ClientType IS NULL OR ClientType = @ClientType) AND (@Status IS NULL OR Status = @Status)",
                    new SQLiteParameter("@VendorType", vendorType.ToString()),
                    new SQLiteParameter("@VendorId", string.IsNullOrEmpty(vendorId) ? null : vendorId),
                    new SQLiteParameter("@ClientId", string.IsNullOrEmpty(clientId) ? null : clientId),
                    new SQLiteParameter("@ClientType", clientType == UserType.User ? null : clientType.ToString()),
                    new SQLiteParameter("@Status", status == OrderStatus.None ? null : status.ToString())));
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(GetOrders), vendorId, vendorType.ToString(), clientId, clientType.ToString(), status.ToString());
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// The supplier's orders paid in the time span (the sales report shows when each was paid).
        /// </summary>
        public ObservableCollection<Order> GetOrdersForSalesReport(string supplierId, DateTime from, DateTime to, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                return new ObservableCollection<Order>(getOrders("VendorId = @VendorId AND MarkedAsPaid >= @From AND MarkedAsPaid <= @To",
                    new SQLiteParameter("@VendorId", supplierId), new SQLiteParameter("@From", from), new SQLiteParameter("@To", to)));
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(GetOrdersForSalesReport), supplierId, from.ToString(), to.ToString());
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public Order GetOrder(string clientId, UserType clientType, string vendorId, UserType vendorType, long orderdID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                Order order = getOrders("OrderId = @OrderId AND ClientId = @ClientId AND ClientType = @ClientType AND VendorId = @VendorId AND VendorType = @VendorType",
                    new SQLiteParameter("@OrderId", orderdID), new SQLiteParameter("@ClientId", clientId), new SQLiteParameter("@ClientType", clientType.ToString()),
                    new SQLiteParameter("@VendorId", vendorId), new SQLiteParameter("@VendorType", vendorType.ToString())).SingleOrDefault();
                if (order == null)
                {
                    throw new EvvanorException(EvvanorExceptionType.EntityDoesntExist);
                }

                return order;
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(GetOrder), clientId, clientType.ToString(), vendorId, vendorType.ToString(), orderdID.ToString());
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// Saves a new order, created and last changed now, and gives its id.
        /// </summary>
        private long createOrder(Order order)
        {
            order.Created = DateTime.UtcNow;
            order.LastStatusChanged = order.Created;
            var entity = new OrderEntity(order);
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand("INSERT INTO Orders (ClientId, ClientType, VendorId, VendorType, Status, Created, LastStatusChanged, MarkedAsPaid, xOrderBody, PONumber, " +
                    "InvoiceNumber, ProformaNumber, Comments) VALUES (@ClientId, @ClientType, @VendorId, @VendorType, @Status, " +
                    "@Created, @LastStatusChanged, @MarkedAsPaid, @xOrderBody, @PONumber, @InvoiceNumber, @ProformaNumber, @Comments); SELECT last_insert_rowid();", connection))
                {
                    command.Parameters.Add(new SQLiteParameter("@ClientId", entity.ClientId));
                    command.Parameters.Add(new SQLiteParameter("@ClientType", entity.ClientType));
                    command.Parameters.Add(new SQLiteParameter("@VendorId", entity.VendorId));
                    command.Parameters.Add(new SQLiteParameter("@VendorType", entity.VendorType));
                    command.Parameters.Add(new SQLiteParameter("@Status", entity.Status));
                    command.Parameters.Add(new SQLiteParameter("@Created", entity.Created));
                    command.Parameters.Add(new SQLiteParameter("@LastStatusChanged", entity.LastStatusChanged));
                    command.Parameters.Add(new SQLiteParameter("@MarkedAsPaid", entity.MarkedAsPaid));
                    command.Parameters.Add(new SQLiteParameter("@xOrderBody", entity.xOrderBody));
                    command.Parameters.Add(new SQLiteParameter("@PONumber", entity.PONumber));
                    command.Parameters.Add(new SQLiteParameter("@InvoiceNumber", entity.InvoiceNumber));
                    command.Parameters.Add(new SQLiteParameter("@ProformaNumber", entity.ProformaNumber));
                    command.Parameters.Add(new SQLiteParameter("@Comments", entity.Comments));
                    return (long)command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Marks the order as paid now, awaiting its delivery as the orders screen then shows it; an unknown order is refused.
        /// </summary>
        private void markOrderAsPaid(Order order)
        {
            changeOrder(order, "MarkedAsPaid = @Now, Status = @Status, LastStatusChanged = @Now", OrderStatus.PENDING_DELIVERY);
        }

        /// <summary>
        /// Sets the order's columns: assignments is an SQL SET list over @Now, @Status (the status given) and the order's
        /// editable columns (xOrderBody, PONumber, InvoiceNumber, ProformaNumber, Comments); an unknown order is refused.
        /// </summary>
        private void changeOrder(Order order, string assignments, OrderStatus status)
        {
            var entity = new OrderEntity(order);
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand($"UPDATE Orders SET {assignments} WHERE OrderId = @OrderId", connection))
                {
                    command.Parameters.Add(new SQLiteParameter("@Now", DateTime.UtcNow));
                    command.Parameters.Add(new SQLiteParameter("@Status", status.ToString()));
                    command.Parameters.Add(new SQLiteParameter("@xOrderBody", entity.xOrderBody));
                    command.Parameters.Add(new SQLiteParameter("@PONumber", entity.PONumber));
                    command.Parameters.Add(new SQLiteParameter("@InvoiceNumber", entity.InvoiceNumber));
                    command.Parameters.Add(new SQLiteParameter("@ProformaNumber", entity.ProformaNumber));
                    command.Parameters.Add(new SQLiteParameter("@Comments", entity.Comments));
                    command.Parameters.Add(new SQLiteParameter("@OrderId", order.OrderId));
                    if (command.ExecuteNonQuery() == 0)
                    {
                        throw new EvvanorException(EvvanorExceptionType.EntityDoesntExist);
                    }
                }
            }
        }

        /// <summary>
        /// The orders that meet the condition (an SQL WHERE clause over the Orders columns), by id.
        /// </summary>
        private List<Order> getOrders(string condition, params SQLiteParameter[] parameters)
        {
            var orders = new List<Order>();
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand("SELECT OrderId, ClientId, ClientType, VendorId, VendorType, Status, Created, LastStatusChanged, MarkedAsPaid, " +
                    $"xOrderBody, PONumber, InvoiceNumber, ProformaNumber, Comments FROM Orders WHERE {condition} ORDER BY OrderId", connection))
                {
                    command.Parameters.AddRange(parameters);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            orders.Add(new OrderEntity
                            {
                                OrderId = reader.GetInt64(0),
                                ClientId = reader.GetString(1),
                                ClientType = reader.GetString(2),
                                VendorId = reader.GetString(3),
                                VendorType = reader.GetString(4),
                                Status = reader.GetString(5),
                                Created = reader.GetDateTime(6),
                                LastStatusChanged = reader.GetDateTime(7),
                                MarkedAsPaid = reader.IsDBNull(8) ? (DateTime?)null : reader.GetDateTime(8),
                                xOrderBody = reader[9] as string,
                                PONumber = reader[10] as string,
                                InvoiceNumber = reader[11] as string,
                                ProformaNumber = reader[12] as string,
                                Comments = reader[13] as string,
                            }.ConvertToOrder());
                        }
                    }
                }
            }

            return orders;
        }

        #endregion

        #region Documents

        /// <summary>
        /// The patient's document kept under the id, or null if there is none.
        /// </summary>
        public Document GetDocument(string patientID, DocumentId documentId, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                using (var connection = new SQLiteConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SQLiteCommand("SELECT Type, Content, TimeCreated, TimeLastModified FROM Documents WHERE UserID = @UserID AND DocumentID = @DocumentID", connection))
                    {
                        command.Parameters.Add(new SQLiteParameter("@UserID", patientID));
                        command.Parameters.Add(new SQLiteParameter("@DocumentID", documentId.ToString()));
                        using (var reader = command.ExecuteReader())
                        {
                            return reader.Read()
                                ? new Document { Type = (DocumentType)reader.GetInt32(0), Content = reader[1] as string, TimeCreated = reader.GetDateTime(2), TimeLastModified = reader.GetDateTime(3) }
                                : null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(GetDocument), patientID, documentId.ToString());
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// Keeps the patient's document under the id (the row key of DocumentEntity): created now the first time, last
        /// modified now every time.
        /// </summary>
        public void SaveDocument(string patientID, Document document, DocumentId documentId, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                using (var connection = new SQLiteConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SQLiteCommand("INSERT OR IGNORE INTO Documents (UserID, DocumentID, Type, Content, TimeCreated, TimeLastModified) " +
                        "VALUES (@UserID, @DocumentID, @Type, @Content, @Now, @Now); " +
                        "UPDATE Documents SET Type = @Type, Content = @Content, TimeLastModified = @Now WHERE UserID = @UserID AND DocumentID = @DocumentID", connection))
                    {
                        command.Parameters.Add(new SQLiteParameter("@UserID", patientID));
                        command.Parameters.Add(new SQLiteParameter("@DocumentID", documentId.ToString()));
                        command.Parameters.Add(new SQLiteParameter("@Type", (int)document.Type));
                        command.Parameters.Add(new SQLiteParameter("@Content", document.Content));
                        command.Parameters.Add(new SQLiteParameter("@Now", DateTime.UtcNow));
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(SaveDocument), patientID, documentId.ToString());
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        #endregion
    }
}
