/*
 * Implements the offline server's user operations: admins, therapists, patient-to-institution
 * connections, exclusivities, and the licensing calls a patient panel makes. Most session-bound
 * methods run the standard session check before their try block, call a private helper, and turn
 * any failure into a FaultException after logging it through commitErrorMessage. ActivateInstance,
 * GetSubscription, GetInstanceInfo and VerifyAdmin check the protocol version first and return an
 * XML error element instead of throwing. Logins go through getUserEntityWithPasswordChecked, which
 * picks the entity lookup by user type, then through finalizeLoginUser, which updates the session
 * and writes an activity log entry. Admin subscriptions are kept as XML text on the admin row, and
 * activation rewrites that text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections.ObjectModel;
using Evvanor.VR.ServerServiceLibrary;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.Xsl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Evvanor.VR.Entities;
using Evvanor.VR.ServerServiceLibrary.Entities;
using Evvanor.VR.ServerServiceLibrary.Common;
using System.Resources;
using Microsoft.Win32;
using Evvanor.VR.Shared.Utility;
using Evvanor.Common;
using System.Data.SQLite;
using System.Data.Common;

namespace Evvanor.VR.OfflineServerLibrary
{
    public partial class OfflineServer : Server, IServer, IPatientPanelServer
    {
        #region IOfflineServer Members

        public List<Exclusivity> CheckExclusivity(string country, string module, SessionInfo sessionInfo)
        {
            // The check sits outside the try, so anything it throws reaches the caller unchanged
            // and is not logged by the catch below.
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                // The country and module go straight to the exclusivity lookup, and its list is
                // returned as is.
                return getExclusivities(country, module);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(CheckExclusivity), country, module);
                // The exception's message becomes the fault code and the reason is null, so the
                // client sees only that text and not the exception's type.
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public void RemoveExclusivity(Exclusivity e, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                // The whole Exclusivity object is handed to the helper, and only its Country,
                // Module and DistributorId are logged on failure.
                removeExclusivity(e);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(RemoveExclusivity), e.Country, e.Module, e.DistributorId);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }
        public void CreateAdmin(Admin admin, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                // EvvanorExceptions are caught first so their type can be mapped by
                // convertEvvanorExceptionToFaultException; any other exception falls to the
                // generic fault below.
                createAdmin(admin);
            }
            catch (EvvanorException ex)
            {
                commitErrorMessage(ex, nameof(CreateAdmin), admin.ID);
                throw convertEvvanorExceptionToFaultException(ex);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(CreateAdmin), admin.ID);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }
        public void CreateAdminWithData(Admin a, string therapistPassword, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                // The institution comes with its first therapist, whose login the distributor's print-out gives.
                createAdmin(a);
                // The admin is created first so the therapist's AdminID points at an existing row;
                // for admin "clinic1" the therapist login becomes "therapist@clinic1", and null
                // names are stored as empty strings. If createTherapist throws, nothing here
                // undoes the admin already created.
                createTherapist(new Therapist { AdminID = a.ID, ID = "therapist@" + a.ID, Password = therapistPassword, FirstName = a.FirstName ?? "", LastName = a.LastName ?? "", Language = a.Language });
            }
            catch (EvvanorException ex)
            {
                commitErrorMessage(ex, nameof(CreateAdminWithData), a.ID);
                throw convertEvvanorExceptionToFaultException(ex);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(CreateAdminWithData), a.ID);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public void UpdateAdmin(Admin admin, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                // UpdateAdmin has a single catch, so EvvanorExceptions are not mapped by type and
                // reach the client only through their message.
                updateAdmin(admin);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(UpdateAdmin), admin.ID);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public Admin GetAdmin(string adminID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                // The entity is fetched by the admin ID and converted to the service's Admin type
                // before it is returned.
                return getAdminEntity(adminID).ConvertToAdmin();
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "GetAdmin", adminID);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public Admin LoginAdmin(string login, string password)
        {
            try
            {
                // The "as" cast gives null rather than throwing if the converted user is not an
                // Admin.
                return loginUserByPassword(UserType.Admin, login, password) as Admin;
            }
            catch (EvvanorException ex) when (ex.Type == EvvanorExceptionType.LoginPasswordMissmatch)
            {
                // A login/password mismatch is turned into a fault without logging, so wrong
                // passwords do not add to the error log; every other EvvanorException is logged
                // first.
                throw convertEvvanorExceptionToFaultException(ex);
            }
            catch (EvvanorException ex)
            {
                commitErrorMessage(ex, "LoginAdmin(string adminLogin, string adminPassword)", login);
                throw convertEvvanorExceptionToFaultException(ex);
            }
            catch (Exception ex)
            {
                // This branch also passes ex.ToString() to the log alongside the login.
                commitErrorMessage(ex, "LoginAdmin(string adminLogin, string adminPassword)", ex.ToString(), login);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// The admins of the country: the distributor's clients screen asks with the country it shows.
        /// </summary>
        public ObservableCollection<Admin> GetAdmins(string distributorID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                // The distributor ID is passed on unchanged to getAdmins, which builds the
                // collection.
                return getAdmins(distributorID);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(GetAdmins), distributorID);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public ObservableCollection<Admin> GetAllAdmins(SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                // This reuses getAdmins with null in place of a distributor ID.
                return getAdmins(null);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(GetAllAdmins));
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// The days of home subscription the admin kept here has left; the local server sells none, so they are those
        /// an admin starts with (AdminEntity), as in the sandbox.
        /// </summary>
        public int GetAdminHomeSubscriptionDaysLeft(string adminID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                AdminEntity admin = getAdminEntity(adminID);
                // A missing admin raises NonExistingUser, which the general catch below logs and
                // returns as a fault whose code is that exception's message.
                if (admin == null) throw new EvvanorException(EvvanorExceptionType.NonExistingUser);
                return admin.HomeSubscriptionDaysLeft;
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(GetAdminHomeSubscriptionDaysLeft), adminID);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public bool CheckTherapistPassword(string login, string password, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                TherapistEntity therapist = getTherapistEntity(login);
                if (therapist == null) throw new EvvanorException(EvvanorExceptionType.NonExistingUser);
                // The entity compares the password itself, so a wrong password returns false here,
                // while an unknown login ends in a fault.
                return therapist.IsThisPasswordMine(password);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "CheckTherapistPassword", login);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public string ActivateInstance(Guid globalId, string hdata, string machineName, string adminLogin, string adminPassword, int protocolVersion)
        {
            try
            {
                // The version check has its own try so a bad version returns an error element at
                // once, without logging.
                throwIfBadProtocolVersion(protocolVersion);
            }
            catch (EvvanorException evvanorException)
            {
                return convertEvvanorExceptionToXElementException(evvanorException).ToString();
            }

            try
            {
                AdminEntity admin = getAdminEntity(adminLogin);
                // A missing admin and a wrong password return their error elements directly
                // instead of throwing, so neither passes through the catches and neither is
                // logged.
                if (admin == null) return convertEvvanorExceptionToXElementException(EvvanorExceptionType.NonExistingUser).ToString();
                // The supplied password is hashed with the stored salt and compared with the
                // stored hash.
                if (admin.PasswordHash != PasswordManager.CreateHash(adminPassword, admin.PasswordSalt))
                    return convertEvvanorExceptionToXElementException(EvvanorExceptionType.WrongPassword).ToString();

                XElement xSubscription = XElement.Parse(admin.xSubscription);
                // The GlobalId attribute is compared as a string with globalId.ToString(), which
                // is lowercase with hyphens, so an ID stored in upper case or another format does
                // not match. If the PatientPanelInstances element is missing, Element returns null
                // and the Elements call throws, which ends as DatabaseError.
                XElement xSelected = xSubscription.Element("PatientPanelInstances").Elements("PatientPanelInstance").FirstOrDefault(e => (string)e.Attribute("GlobalId") == globalId.ToString());
                if (xSelected == null) throw new EvvanorException(EvvanorExceptionType.InvalidRequestData);

                // hdata must be Base64 of ASCII text; invalid Base64 throws FormatException, which
                // ends as DatabaseError, and any byte above 127 decodes to '?'.
                string strHid = Encoding.ASCII.GetString(Convert.FromBase64String(hdata));
                xSelected.SetAttributeValue("ActiveHardwareId", strHid);
                xSelected.SetAttributeValue("MachineName", machineName);
                // Setting an attribute to null removes it, so activating on a machine drops any
                // EndPoint left from an earlier activation.
                xSelected.SetAttributeValue("EndPoint", null);
                admin.xSubscription = xSubscription.ToString();
                // The edited XML is written to the entity and saved by admin ID, so only the
                // matching instance element changes in storage.
                updateAdminSubscription(admin.ID, admin.xSubscription);

                // The decoded hardware ID is echoed back; GetInstanceInfo later matches
                // ActiveHardwareId against the hid it is given, so both calls must use this
                // decoded text.
                return new XElement("Data", strHid).ToString();
            }
            catch (EvvanorException ex)
            {
                commitErrorMessage(ex, "ActivateInstance", globalId.ToString(), hdata, machineName, adminLogin.ToString());
                return convertEvvanorExceptionToXElementException(ex.Type).ToString();
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "ActivateInstance", globalId.ToString(), hdata, machineName, adminLogin.ToString());
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.DatabaseError).ToString();
            }

        }

        public string GetSubscription(string adminLogin, string adminPassword, int protocolVersion)
        {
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
                // An unknown login and a wrong password both raise LoginPasswordMissmatch here. No
                // session is updated, unlike a login; the download is recorded in the activity log
                // instead.
                Admin admin = getUserEntityWithPasswordChecked(UserType.Admin, adminLogin, adminPassword).ConvertToUser() as Admin;
                TryInsertActivityLogMessage(UserType.Admin, admin.ID, ActivityLogMessageType.DownloadedSubscription);
                // The stored subscription XML text is returned as is, not wrapped in a Data
                // element.
                return admin.xSubscription;
            }
            catch (EvvanorException ex) when (ex.Type == EvvanorExceptionType.LoginPasswordMissmatch)
            {
                return convertEvvanorExceptionToXElementException(ex).ToString();
            }
            catch (EvvanorException ex)
            {
                commitErrorMessage(ex, "GetSubscription", adminLogin);
                return convertEvvanorExceptionToXElementException(ex).ToString();
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "GetSubscription", adminLogin);
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.DatabaseError).ToString();
            }
        }

        public XElement GetInstanceInfo(string hid, Guid globalId, string adminId, int protocolVersion)
        {
            try
            {
                // As in ActivateInstance, a bad version returns the error element without logging.
                throwIfBadProtocolVersion(protocolVersion);
            }
            catch (EvvanorException ex)
            {
                return convertEvvanorExceptionToXElementException(ex);
            }

            try
            {
                AdminEntity admin = getAdminEntity(adminId);
                // An unknown admin is reported as InvalidRequestData rather than NonExistingUser.
                if (admin == null) throw new EvvanorException(EvvanorExceptionType.InvalidRequestData);

                // The XML is parsed from the converted Admin's xSubscription rather than straight
                // from the entity.
                XElement xAdminSubscription = XElement.Parse(admin.ConvertToAdmin().xSubscription);
                // Any child of PatientPanelInstances is checked. GlobalId is cast to Guid, so its
                // text format does not matter here, unlike the string comparison in
                // ActivateInstance; a child without GlobalId makes the cast throw, which ends as
                // DatabaseError.
                XElement result = xAdminSubscription.Element("PatientPanelInstances").Elements().FirstOrDefault(e =>
                    (Guid)e.Attribute("GlobalId") == globalId &&
                    (string)e.Attribute("ActiveHardwareId") == hid
                    );
                // No instance activated with this hardware ID, for example after activation on
                // another machine, gives NotLicensed.
                if (result == null) throw new EvvanorException(EvvanorExceptionType.NotLicensed);

                // The result is part of a tree parsed just above, so adding children changes only
                // the reply and never the stored subscription.
                result.Add(new XElement("InstanceType", "OffLine"));

                // Add FraceRecognitionActiveTo time if any present in AdminSubscription
                if (xAdminSubscription.Attribute("FaceRecognitionActiveTo") != null)
                {
                    result.Add(new XElement("FaceRecognitionActiveTo", xAdminSubscription.Attribute("FaceRecognitionActiveTo").Value));
                }

                return result;
            }
            catch (EvvanorException ex)
            {
                // InvalidRequestData and NotLicensed are expected answers for unknown admins or
                // unactivated machines, so they are returned without logging.
                if (ex.Type != EvvanorExceptionType.InvalidRequestData && ex.Type != EvvanorExceptionType.NotLicensed)
                    commitErrorMessage(ex, "GetInstanceInfo", hid, globalId.ToString(), adminId.ToString());
                return convertEvvanorExceptionToXElementException(ex.Type);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "GetInstanceInfo", hid, globalId.ToString(), adminId.ToString());
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.DatabaseError);
            }
        }
        public XElement VerifyAdmin(string login, string password, int protocolVersion)
        {
            try
            {
                throwIfBadProtocolVersion(protocolVersion);
            }
            catch (EvvanorException evvanorException)
            {
                return convertEvvanorExceptionToXElementException(evvanorException);
            }

            try
            {
                AdminEntity admin = getAdminEntity(login);
                // Unlike GetSubscription, this tells a missing admin (NonExistingUser) from a
                // wrong password (WrongPassword), and returns both without logging.
                if (admin == null) return convertEvvanorExceptionToXElementException(EvvanorExceptionType.NonExistingUser);
                if (admin.PasswordHash != PasswordManager.CreateHash(password, admin.PasswordSalt))
                    return convertEvvanorExceptionToXElementException(EvvanorExceptionType.WrongPassword);

                // bool.ToString() gives "True", so success is returned as an element named Data
                // holding that text.
                return new XElement("Data", true.ToString());
            }
            catch (EvvanorException ex)
            {
                // An empty string is logged in the second slot where other calls log a second
                // value; the password itself is not passed to the log.
                commitErrorMessage(ex, "VerifyAdmin", login, "", protocolVersion.ToString());
                return convertEvvanorExceptionToXElementException(ex.Type);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "VerifyAdmin", login, "", protocolVersion.ToString());
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.DatabaseError);
            }
        }

        /// <summary>
        /// Connects the patient who gave the login and password to the institution: the local server keeps one, so the
        /// patient's row is the connection, made once a therapist is assigned to it.
        /// </summary>
        public void InsertConnectionAdminToPatientEntity(string adminID, string patientLogin, string assignedTherapistId, string patientPassword, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                // The returned entity is not used; the call only makes the method fail with
                // LoginPasswordMissmatch when the patient's login or password is wrong.
                getUserEntityWithPasswordChecked(UserType.Patient, patientLogin, patientPassword);
                // A null or empty assigned therapist counts as unconnected; any other value means
                // the patient is already connected and the update is refused.
                if (!string.IsNullOrEmpty(getPatientAssignedTherapistID(patientLogin)))
                {
                    throw new EvvanorException(EvvanorExceptionType.ConnectionAlreadyExists);
                }

                // adminID is not used in the update, only in the error log. The values are bound
                // as parameters, and a login with no matching row updates nothing, without an
                // error.
                using (var connection = new SQLiteConnection(ConnectionString))
                using (var command = new SQLiteCommand("UPDATE Patients SET AssignedTherapistStringID = @AssignedTherapistStringID WHERE PatientStringID = @PatientStringID", connection))
                {
                    connection.Open();
                    command.Parameters.Add(new SQLiteParameter("@AssignedTherapistStringID", assignedTherapistId));
                    command.Parameters.Add(new SQLiteParameter("@PatientStringID", patientLogin));
                    command.ExecuteNonQuery();
                }
            }
            catch (EvvanorException ex)
            {
                commitErrorMessage(ex, nameof(InsertConnectionAdminToPatientEntity), adminID, patientLogin, assignedTherapistId);
                throw convertEvvanorExceptionToFaultException(ex);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(InsertConnectionAdminToPatientEntity), adminID, patientLogin, assignedTherapistId);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public string GetAdminEntity(SessionInfo sessionInfo)
        {
            throw new NotImplementedException();
        }

        public string GetLocalAdminID()
        {
            try
            {
                // No session check is made here; the call returns the admin ID the server keeps,
                // the same ID the therapist methods compare against.
                return getAdminStringID();
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "GetLocalAdminID");
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public XElement GetInstitutionsNames(XElement institutions, SessionInfo sessionInfo)
        {
            try
            {
                // Unlike the other session-bound methods, the checks run inside a try, so a bad
                // session or version returns an error element instead of a fault.
                throwIfBadUserSession(sessionInfo);
                throwIfBadProtocolVersion(sessionInfo.ProtocolVer);
            }
            catch (EvvanorException ex)
            {
                return convertEvvanorExceptionToXElementException(ex);
            }

            try
            {
                // The input element is edited in place and returned. An Institution without an Id
                // attribute throws, and the whole call then returns DatabaseError; IDs with no
                // admin are left without a Name.
                foreach (XElement xInstitution in institutions.Elements("Institution"))
                {
                    AdminEntity admin = getAdminEntity(xInstitution.Attribute("Id").Value);
                    if (admin != null)
                    {
                        xInstitution.Add(new XAttribute("Name", admin.InstitutionName));
                    }
                }
                
                // The session's puzzle answer is appended to the same element before it is
                // returned.
                institutions.Add(GetPuzzleAnswerAttribute(sessionInfo));
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "GetInstitutionsNames", institutions.ToString());
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.DatabaseError);
            }

            return institutions;
        }

        public void CreateTherapist(Therapist therapist, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                // A therapist whose AdminID differs from the local admin's ID is refused with
                // NotOwningAdmin.
                if (therapist.AdminID != getAdminStringID())
                {
                    throw new EvvanorException(EvvanorExceptionType.NotOwningAdmin);
                }
                else if (getTherapistEntity(therapist.ID) == null)
                {                    
                    // Creation happens only when no therapist has this ID; otherwise
                    // ExistingUserLogin is raised. The single catch below also takes
                    // EvvanorExceptions, so their type reaches the client only through the
                    // message.
                    createTherapist(therapist);
                    // The activity entry is written only after the row exists, naming the created
                    // therapist as the modified user.
                    TryInsertActivityLogMessageModifiedUser(sessionInfo, ActivityLogMessageType.CreatedTherapist, therapist.ID);
                }
                else
                {
                    throw new EvvanorException(EvvanorExceptionType.ExistingUserLogin);
                }
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "CreateOrUpdateLocalTherapist", Common.Utility.Serialization.SerializeToString(therapist));
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }
        public void UpdateTherapist(Therapist therapist, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                // The same ownership rule as CreateTherapist applies.
                if (therapist.AdminID != getAdminStringID())
                {
                    throw new EvvanorException(EvvanorExceptionType.NotOwningAdmin);
                }
                else if (getTherapistEntity(therapist.ID) != null)
                {
                    // Only an existing therapist is updated; an unknown ID raises
                    // CommunicationFault, which reaches the client as a fault message.
                    updateTherapist(therapist);
                    TryInsertActivityLogMessageModifiedUser(sessionInfo, ActivityLogMessageType.EditedTherapist, therapist.ID);
                }
                else
                {
                    throw new EvvanorException(EvvanorExceptionType.CommunicationFault);
                }
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "UpdateTherapist", Common.Utility.Serialization.SerializeToString(therapist));
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }
        public Therapist GetTherapist(string adminID, string therapistID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                // adminID is used only in the error log; the lookup is by therapist ID alone.
                return getTherapistEntity(therapistID).ConvertToTherapist();
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "GetTherapist", adminID, therapistID);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }
        public void RemoveTherapist(string adminID, string therapistID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                // The row is removed first, and the DeletedTherapist entry is written only if that
                // succeeds.
                removeTherapistEntity(therapistID);
                TryInsertActivityLogMessageModifiedUser(sessionInfo, ActivityLogMessageType.DeletedTherapist, therapistID);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "RemoveTherapist", adminID, therapistID);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }
        public ObservableCollection<Therapist> GetTherapists(string adminID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                ObservableCollection<Therapist> result = new ObservableCollection<Therapist>();
                // adminID is not used to filter: every therapist entity is converted and returned,
                // and only the error log mentions the ID.
                foreach (var item in getTherapistEntities())
                {
                    result.Add(item.ConvertToTherapist());
                }
                return result;
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "GetTherapists", adminID);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public Therapist LoginTherapist(string login, string password)
        {
            DateTime timeNow = DateTime.Now;

            //Call security check only for every second login in average for performance
            if (timeNow.Ticks % 2 == 0 && !performSentinelSecurityCheck())
            {
                // This throw is outside any try, so the caller gets a plain EvvanorException with
                // BadVersion rather than a FaultException, and nothing is logged.
                throw new EvvanorException(EvvanorExceptionType.BadVersion);
            }

            // The login itself runs in loginTherapist, which does not repeat the Sentinel check.
            return loginTherapist(login, password);
        }

        /// <summary>
        /// The therapist's login from just behind the Sentinel check.
        /// </summary>
        internal Therapist loginTherapist(string login, string password)
        {
            try
            {
                // The "as" cast gives null rather than throwing if the converted user is not a
                // Therapist.
                return loginUserByPassword(UserType.Therapist, login, password) as Therapist;
            }
            catch (EvvanorException ex) when (ex.Type == EvvanorExceptionType.LoginPasswordMissmatch)
            {
                // Mismatches become faults without logging; other errors are logged with the login
                // first.
                throw convertEvvanorExceptionToFaultException(ex);
            }
            catch (EvvanorException ex)
            {
                commitErrorMessage(ex, "LoginTherapist", login);
                throw convertEvvanorExceptionToFaultException(ex);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "LoginTherapist", login);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public void CreateOrUpdateLocalTherapist(Therapist t, string therapistHash)
        {
            // The hash must equal PasswordManager.CreateHash with the therapist ID as both value
            // and salt; this and the ownership check below stand in for a session, and both fail
            // before the try, so neither is logged.
            if (therapistHash != PasswordManager.CreateHash(t.ID, t.ID))
            {
                throw convertEvvanorExceptionToFaultException(new EvvanorException(EvvanorExceptionType.BadModuleFile));
            }

            if (t.AdminID != getAdminStringID())
            {
                throw convertEvvanorExceptionToFaultException(new EvvanorException(EvvanorExceptionType.NotOwningAdmin));
            }

            try
            {
                // The method creates or updates: a new ID gets an offline copy, an existing one
                // has its copy updated.
                if (getTherapistEntity(t.ID) == null)
                {
                    createTherapistOfflineCopy(t);
                    // The therapist is logged as both the acting user and the modified user.
                    TryInsertActivityLogMessage(UserType.Therapist, t.ID, ActivityLogMessageType.CreatedTherapist, "ModifiedUserID: " + t.ID);
                }
                else
                {
                    updateTherapistOfflineCopy(t);
                    TryInsertActivityLogMessage(UserType.Therapist, t.ID, ActivityLogMessageType.EditedTherapist, "ModifiedUserID: " + t.ID);
                }
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "CreateOrUpdateLocalTherapist", Common.Utility.Serialization.SerializeToString(t));
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }
        public string GetPatientAssignedTherapistId(string patientId, string adminId, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                // This is the same lookup InsertConnectionAdminToPatientEntity uses to refuse a
                // second connection; adminId appears only in the error log.
                return getPatientAssignedTherapistID(patientId);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, "GetPatientAssignedTherapistId", patientId, adminId);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public string GetTherapistsEntities(string adminID, SessionInfo sessionInfo)
        {
            throw new NotImplementedException();
        }

        private User loginUserByPassword(UserType userType, string login, string password)
        {
            // The login has two steps: the password check throws on failure, and only a verified
            // entity reaches finalizeLoginUser.
            IBaseUserEntity userEntity = getUserEntityWithPasswordChecked(userType, login, password);
            return finalizeLoginUser(userEntity);
        }

        private IBaseUserEntity getUserEntityWithPasswordChecked(UserType userType, string login, string password)
        {
            // An unknown login and a wrong password both end in LoginPasswordMissmatch, so callers
            // cannot tell them apart.
            IBaseUserEntity userEntity = getUserEntity(MinimalDataToIdentifyUserInDatabase.GetMinimalUserData(userType, login));
            if (userEntity == null || userEntity.IsThisPasswordMine(password) == false)
            {
                throw new EvvanorException(EvvanorExceptionType.LoginPasswordMissmatch);
            }
            return userEntity;
        }
        private User finalizeLoginUser(IBaseUserEntity userEntity)
        {
            // The session is updated from the entity before the entity is converted to a User.
            updateSession(userEntity);

            User user = userEntity.ConvertToUser();

            // Patients also get EncryptedInstitutionOnlyData, read from the patient light entity
            // by the user's ID.
            if (user is Patient)
            {
                (user as Patient).EncryptedInstitutionOnlyData = getPatientLightEntity(user.ID).EncryptedInstitutionOnlyData;
            }

            // The LoggedIn entry is recorded under the user's own type and ID.
            TryInsertActivityLogMessage(user.UserType, user.ID, ActivityLogMessageType.LoggedIn);

            return user;
        }
        private IBaseUserEntity getUserEntity(MinimalDataToIdentifyUserInDatabase userData)
        {
            // Admins, patients and therapists have their own lookups; distributors, suppliers and
            // producers share getVendorEntity, given the table name and entity type. Any other
            // type throws a plain Exception.
            switch (userData.UserType)
            {
                case UserType.Admin:
                    return getAdminEntity(userData.Login);

                case UserType.Patient:
                    return getPatientEntity(userData.Login);

                case UserType.Therapist:
                    return getTherapistEntity(userData.Login);

                case UserType.Distributor:
                    return getVendorEntity<DistributorEntity>("Distributors", userData.Login);

                case UserType.Supplier:
                    return getVendorEntity<SupplierEntity>("Suppliers", userData.Login);

                case UserType.Producer:
                    return getVendorEntity<ProducerEntity>("Producers", userData.Login);

                default:
                    throw new Exception("User type not supported");
            }
        }
        private IUserWithAgreements getUserWithAgreements(MinimalDataToIdentifyUserInDatabase userData)
        {
            IBaseUserEntity userEntity = getUserEntity(userData);
            // A user that cannot be found is reported as NotLicensed.
            if (userEntity == null) throw new EvvanorException(EvvanorExceptionType.NotLicensed);

            // Only entity types that implement IUserWithAgreements pass; any other type throws a
            // plain Exception.
            if (userEntity is IUserWithAgreements)
            {
                return userEntity as IUserWithAgreements;
            }
            else
            {
                throw new Exception("User does not have agreements");
            }
        }

        private XElement getUserAdditionalInfo(string additionalInfo)
        {
            //Private Key
            RSAParameters rp = new RSAParameters();
            // The RSA parameters are built from Base64 constants on every call and used as the
            // private key by AsymmetricEncryptor.Decrypt below.
            rp.Exponent = Convert.FromBase64String("AQAB");
            rp.Modulus = Convert.FromBase64String("RSA_MODULUS_BASE64_PLACEHOLDER");
            rp.D = Convert.FromBase64String("RSA_D_BASE64_PLACEHOLDER");
            rp.DP = Convert.FromBase64String("RSA_DP_BASE64_PLACEHOLDER");
            rp.DQ = Convert.FromBase64String("RSA_DQ_BASE64_PLACEHOLDER");
            rp.InverseQ = Convert.FromBase64String("RSA_INVERSEQ_BASE64_PLACEHOLDER");
            rp.P = Convert.FromBase64String("RSA_P_BASE64_PLACEHOLDER");
            rp.Q = Convert.FromBase64String("RSA_Q_BASE64_PLACEHOLDER");

            // The input is XML whose Base attribute holds the RSA-encrypted symmetric key and
            // whose Data attribute holds Base64 data encrypted with that key. Missing attributes
            // throw NullReferenceException, and malformed XML throws from Parse.
            XElement xResult = XElement.Parse(additionalInfo);

            string sKey = AsymmetricEncryptor.Decrypt(xResult.Attribute("Base").Value, rp);
            byte[] da = SymmetricEncryptor.FastDecrypt(Convert.FromBase64String(xResult.Attribute("Data").Value), sKey);
            // The decrypted bytes are read as UTF-8 and parsed again, so the payload must itself
            // be one XML element.
            string sda = Encoding.UTF8.GetString(da);

            return XElement.Parse(sda);
        }

        private string getModulesDatabase()
        {
            SQLiteConnection conn = new SQLiteConnection(ConnectionString);
            string xmlDatabase = "";

            try
            {
                conn.Open();
                SQLiteCommand command = new SQLiteCommand("SELECT Value FROM DBValues WHERE Key = 'xModulesDatabase'", conn);
                SQLiteDataReader reader = command.ExecuteReader();

                // If several rows match, the last one read wins, and a DBNull value counts as
                // empty, so it also falls back to the built-in database below.
                while (reader.Read())
                {
                    xmlDatabase = reader.IsDBNull(0) ? string.Empty : reader.GetString(0);
                }
            }
            catch (SQLiteException ex)
            {
                commitErrorMessage(ex, "getModulesDatabase");
                // Only SQLiteExceptions are logged and turned into CommunicationFault; other
                // exceptions pass up unchanged after the finally block closes the connection.
                throw new EvvanorException(EvvanorExceptionType.CommunicationFault);
            }
            finally
            {
                conn.Close();
            }

            // Until the producer keeps one (CommitProducer), the producer's built-in modules database.
            return string.IsNullOrEmpty(xmlDatabase) ? Resource1.modulesDatabase : xmlDatabase;
        }
        #endregion
    }
}
