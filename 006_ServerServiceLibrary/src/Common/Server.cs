/*
 * Base class for service endpoints. Each public operation follows the same pattern: validate the
 * session and protocol version, call an abstract ...Method that a subclass implements, and on
 * failure record the error through CommitError before turning the exception into a WCF fault.
 * Operations meant for the patient panel return an XElement instead of throwing: either an answer
 * carrying a restoreData attribute, or an Exception element that names the error type. The
 * activity-log helpers all go through TryInsertActivityLogMessage, which catches storage failures
 * and reports them as false. Patient settings are read and written as XML, either as the whole
 * stored root or as one named child element of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Evvanor.VR.Entities;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.VR.ServerServiceLibrary.Entities;
using System.Security.Cryptography;
using Evvanor.Common.Utility;

namespace Evvanor.VR.ServerServiceLibrary.Common
{
    /// <summary>
    /// Subclasses supply storage, session validation, error recording and key material through the
    /// abstract members. The public methods here only validate, delegate and translate errors.
    /// </summary>
    public abstract class Server
    {
        /// <summary>
        /// The session check runs outside the try block, so a session or protocol fault reaches the
        /// caller without a CommitError record.
        /// </summary>
        public List<ActivityLogMessage> GetActivityLogMessages(UserType userType, string userID, DateTime dtFrom, DateTime dtTo, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                // Equal bounds are also rejected as BadDate. For example, a range from 10:00 to
                // 10:00 fails here before the subclass is called.
                if (dtFrom >= dtTo)
                {
                    throw new EvvanorException(EvvanorExceptionType.BadDate);
                }
                return GetActivityLogMessagesMethod(userType, userID, dtFrom, dtTo, sessionInfo);
            }
            catch (EvvanorException evvanorException)
            {
                CommitError(evvanorException, "GetActivityLogMessages(UserType userType, string userID, DateTime dtFrom, DateTime dtTo, SessionInfo sessionInfo)",
                    userType.ToString(), userID, dtFrom.ToString(), dtTo.ToString());
                // For an EvvanorException, its Message becomes the fault code and its
                // AdditionalMessage becomes the reason.
                throw convertEvvanorExceptionToFaultException(evvanorException);
            }
            catch (Exception e)
            {
                CommitError(e, "GetActivityLogMessages(UserType userType, string userID, DateTime dtFrom, DateTime dtTo, SessionInfo sessionInfo)",
                    userType.ToString(), userID, dtFrom.ToString(), dtTo.ToString());
                // Any other exception becomes a fault whose code is the raw exception message and
                // whose reason text is null.
                throw new FaultException((string)null, new FaultCode(e.Message));
            }
        }

        /// <summary>
        /// Called only after the session check and the date-order check have both passed.
        /// </summary>
        protected abstract List<ActivityLogMessage> GetActivityLogMessagesMethod(UserType userType, string userID, DateTime dtFrom, DateTime dtTo, SessionInfo sessionInfo);

        /// <summary>
        /// Logged as the session's own user and type, with the target rendered through its ToString
        /// into the parameters text.
        /// </summary>
        protected bool TryInsertActivityLogMessageGDPRInformationDelivered(SessionInfo sessionInfo, MinimalDataToIdentifyUserInDatabase targetUser)
        {
            return TryInsertActivityLogMessage(sessionInfo.Type, sessionInfo.UserId, ActivityLogMessageType.GDPR_InformationDelivered, "targetUser: " + targetUser);
        }

        /// <summary>
        /// The caller chooses the message type; the modified user's id is stored only inside the
        /// parameters text.
        /// </summary>
        protected bool TryInsertActivityLogMessageModifiedUser(SessionInfo sessionInfo, ActivityLogMessageType type, string modifiedUserID)
        {
            return TryInsertActivityLogMessage(sessionInfo.Type, sessionInfo.UserId, type, "modifiedUserID: " + modifiedUserID);
        }

        /// <summary>
        /// These overloads all narrow to the ActivityLogMessage overload; parameters defaults to an
        /// empty string.
        /// </summary>
        protected bool TryInsertActivityLogMessage(SessionInfo sessionInfo, ActivityLogMessageType type, string parameters = "")
        {
            return TryInsertActivityLogMessage(sessionInfo.Type, sessionInfo.UserId, type, parameters);
        }

        protected bool TryInsertActivityLogMessage(UserType performer, string userID, ActivityLogMessageType type, string parameters = "")
        {
            return TryInsertActivityLogMessage(new ActivityLogMessage(performer, userID, type, parameters));
        }

        /// <summary>
        /// Returns false instead of throwing, so a logging failure does not abort the operation
        /// that called it. The failure is still recorded through CommitError, together with every
        /// field of the message.
        /// </summary>
        protected bool TryInsertActivityLogMessage(ActivityLogMessage alm)
        {
            try
            {
                InsertActivityLogMessageMethod(alm);
            }
            catch (Exception ex)
            {
                CommitError(ex, "TryInsertActivityLogMessage(ActivityLogMessage alm)", alm.Performer.ToString(), alm.UserID, alm.ActionType, alm.Date.ToString(), alm.ActionParameters);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The whole list is passed to a single insert call. On failure only the first message's
        /// fields are recorded, and the null-conditional accesses keep an empty list from throwing
        /// inside the handler.
        /// </summary>
        protected bool TryInsertActivityLogMessage(List<ActivityLogMessage> almList)
        {
            try
            {
                InsertActivityLogMessageMethod(almList);
            }
            catch (Exception ex)
            {
                ActivityLogMessage alm1 = almList.FirstOrDefault();
                CommitError(ex, "TryInsertActivityLogMessage(List<ActivityLogMessage> almList) : firstLogParameters: ", alm1?.Performer.ToString(), alm1?.UserID, alm1?.ActionType, alm1?.Date.ToString(), alm1?.ActionParameters);
                return false;
            }
            return true;
        }

        protected abstract void InsertActivityLogMessageMethod(ActivityLogMessage alm);
        protected abstract void InsertActivityLogMessageMethod(List<ActivityLogMessage> almList);

        /// <summary>
        /// Runs the session check first, then the protocol check; the first one that fails decides
        /// the fault. Only EvvanorException is converted into a fault, so any other exception, for
        /// example one thrown from a subclass checkSession, propagates unchanged. A null
        /// allowedUsers accepts every user type.
        /// </summary>
        protected void throwFaultIfStandardSessionCheckFails(SessionInfo sessionInfo, List<UserType> allowedUsers = null)
        {
            try
            {
                throwIfBadUserSession(sessionInfo, allowedUsers);
                throwIfBadProtocolVersion(sessionInfo.ProtocolVer);
            }
            catch (EvvanorException evvanorException)
            {
                throw convertEvvanorExceptionToFaultException(evvanorException);
            }
        }

        /// <summary>
        /// The element text is the enum value's name. This is the error reply the patient-panel
        /// operations return.
        /// </summary>
        protected XElement convertEvvanorExceptionToXElementException(EvvanorException evvanorException)
        {
            return new XElement("Exception", evvanorException.Type);
        }
        protected XElement convertEvvanorExceptionToXElementException(EvvanorExceptionType evvanorExceptionType)
        {
            return new XElement("Exception", evvanorExceptionType);
        }
        /// <summary>
        /// Uses the exception's Message as the element text rather than an error type name.
        /// </summary>
        protected XElement convertExceptionToXElementException(Exception ex)
        {
            return new XElement("Exception", ex.Message);
        }

        /// <summary>
        /// Message becomes the fault code and AdditionalMessage becomes the reason text.
        /// </summary>
        protected FaultException convertEvvanorExceptionToFaultException(EvvanorException evvanorException)
        {
            return new FaultException(evvanorException.AdditionalMessage, new FaultCode(evvanorException.Message));
        }

        /// <summary>
        /// Requires an exact match with VRConsts.ProtocolVersion. For example, if that constant
        /// were 5, a client sending 6 would get TooNewClient and one sending 4 would get
        /// TooOldClient.
        /// </summary>
        protected void throwIfBadProtocolVersion(int protocolVersion)
        {
            if (protocolVersion > VRConsts.ProtocolVersion)
            {
                throw new EvvanorException(EvvanorExceptionType.TooNewClient);
            }
            if (protocolVersion < VRConsts.ProtocolVersion)
            {
                throw new EvvanorException(EvvanorExceptionType.TooOldClient);
            }
        }

        /// <summary>
        /// Both kinds of failure map to WrongSessionInfo, so the caller cannot tell an invalid
        /// session from a disallowed user type. Because of short-circuiting, the user-type check is
        /// skipped when checkSession already fails.
        /// </summary>
        protected void throwIfBadUserSession(SessionInfo sessionInfo, List<UserType> allowedUsers = null)
        {
            if (!checkSession(sessionInfo) || !checkAllowedUsers(sessionInfo, allowedUsers))
            {
                throw new EvvanorException(EvvanorExceptionType.WrongSessionInfo);
            }
        }

        /// <summary>
        /// Builds a Data element with the restoreData attribute and the text content "true".
        /// </summary>
        protected XElement GetStandardSuccessAnswerForPatientPanel(SessionInfo sessionInfo)
        {
            return new XElement("Data", GetPuzzleAnswerAttribute(sessionInfo), "true");
        }

        /// <summary>
        /// When the session carries AdditionalSessionInfo, that text is decrypted with PrivateKey
        /// and parsed as XML into a SecurityManager. The manager's response is then encrypted with
        /// KeyType to form restoreData. Without AdditionalSessionInfo the attribute is still
        /// emitted, with an empty value. Decrypt or parse failures propagate to the calling
        /// operation's catch blocks.
        /// </summary>
        protected XAttribute GetPuzzleAnswerAttribute(SessionInfo sessionInfo)
        {
            string restoreData = string.Empty;
            if (!string.IsNullOrEmpty(sessionInfo.AdditionalSessionInfo))
            {
                RSAParameters key = this.PrivateKey;
                SecurityManager sm = new SecurityManager(XElement.Parse(AsymmetricEncryptor.Decrypt(sessionInfo.AdditionalSessionInfo, key)));
                restoreData = AsymmetricEncryptor.Encrypt(sm.GetResponse(), this.KeyType);
            }

            return new XAttribute("restoreData", restoreData);
        }

        protected abstract bool checkSession(SessionInfo sessionInfo);

        private bool checkAllowedUsers(SessionInfo sessionInfo, List<UserType> allowedUsers)
        {
            // A null list means no user-type restriction; otherwise the session's Type must appear
            // in it.
            return allowedUsers == null || allowedUsers.Contains(sessionInfo.Type);
        }

        /// <summary>
        /// Takes up to eight string parameters. Callers pass the operation's signature text
        /// followed by its stringified arguments.
        /// </summary>
        protected abstract void CommitError(Exception ex, string methodName, string param1 = "", string param2 = "", string param3 = "", string param4 = "", string param5 = "", string param6 = "", string param7 = "", string param8 = "");

        /// <summary>
        /// sessionInfo is used only for the check and is not passed to the subclass. The id list is
        /// serialized for the error record only when it is non-null.
        /// </summary>
        public List<TherapistTask> GetTherapistTasksByIds(List<long> taskIds, string adminId, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                return GetTherapistTasksByIdsMethod(taskIds, adminId);
            }

            catch (EvvanorException evvanorException)
            {
                CommitError(evvanorException, "GetTherapistTasksByIds(List<long> taskIds, string adminId, SessionInfo sessionInfo)",
                            (taskIds == null? null: Serialization.SerializeToString(taskIds)), adminId);
                throw convertEvvanorExceptionToFaultException(evvanorException);
            }
            catch (Exception e)
            {
                CommitError(e, "GetTherapistTasksByIds(List<long> taskIds, string adminId, SessionInfo sessionInfo)",
                            (taskIds == null ? null : Serialization.SerializeToString(taskIds)), adminId);
                throw new FaultException((string)null, new FaultCode(e.Message));
            }
        }

        /// <summary>
        /// Returns whatever the subclass reports, wrapped in the same check, record and fault
        /// pattern as the other operations.
        /// </summary>
        public bool CompleteAnalysisTherapistTask(string adminId, long taskId, DateTime timeOfChange, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                return CompleteAnalysisTherapistTaskMethod(adminId, taskId, timeOfChange);
            }
            catch (EvvanorException evvanorException)
            {
                CommitError(evvanorException, "CompleteAnalysisTherapistTask(string adminId, long taskId, DateTime timeOfChange, SessionInfo sessionInfo)", adminId, taskId.ToString(), timeOfChange.ToString());
                throw convertEvvanorExceptionToFaultException(evvanorException);
            }
            catch (Exception e)
            {
                CommitError(e, "CompleteAnalysisTherapistTask(string adminId, long taskId, DateTime timeOfChange, SessionInfo sessionInfo)", adminId, taskId.ToString(), timeOfChange.ToString());
                throw new FaultException((string)null, new FaultCode(e.Message));
            }
        }

        /// <summary>
        /// workoutId is passed on to the subclass, which can use UpdateCompletedResearchTask to
        /// attach it to the task.
        /// </summary>
        public bool CompleteResearchTherapistTask(string adminId, long taskId, string patientId, long workoutId, DateTime timeOfChange, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                return CompleteResearchTherapistTaskMethod(adminId, taskId, patientId, workoutId, timeOfChange);
            }
            catch (EvvanorException evvanorException)
            {
                CommitError(evvanorException, "CompleteResearchTherapistTask(string adminId, long taskId, string patientId, DateTime timeOfChange, SessionInfo sessionInfo)", adminId, taskId.ToString(), patientId, workoutId.ToString(), timeOfChange.ToString());
                throw convertEvvanorExceptionToFaultException(evvanorException);
            }
            catch (Exception e)
            {
                CommitError(e, "CompleteResearchTherapistTask(string adminId, long taskId, string patientId, DateTime timeOfChange, SessionInfo sessionInfo)", adminId, taskId.ToString(), patientId, workoutId.ToString(), timeOfChange.ToString());
                throw new FaultException((string)null, new FaultCode(e.Message));
            }
        }

        /// <summary>
        /// Writes workoutId as a WorkoutId attribute on the root of the task's xData, overwriting
        /// any earlier value, then stamps the finish time. xData must be well-formed XML, otherwise
        /// XElement.Parse throws before anything changes. Only the entity object is modified here.
        /// </summary>
        protected void UpdateCompletedResearchTask(TherapistTaskEntity task, DateTime timeOfChange, long workoutId)
        {
            XElement xData = XElement.Parse(task.xData);
            xData.SetAttributeValue("WorkoutId", workoutId);
            task.xData = xData.ToString();
            UpdateCompletedTask(task, timeOfChange);

        }
        protected void UpdateCompletedTask(TherapistTaskEntity task, DateTime timeOfChange)
        {
            // The finish time is stored as DateTime ticks, so the DateTime kind is not kept.
            task.TimeFinished = timeOfChange.Ticks;
        }

        protected abstract bool CompleteResearchTherapistTaskMethod(string adminId, long taskId, string patientId, long workoutId, DateTime timeOfChange);
        protected abstract bool CompleteAnalysisTherapistTaskMethod(string adminId, long taskId, DateTime timeOfChange);
        protected abstract List<TherapistTask> GetTherapistTasksByIdsMethod(List<long> taskIds, string adminId);

        /// <summary>
        /// Returns the first task whose xData root has ExecutionIndex and ResearchId attributes
        /// equal to the arguments, or null if none does. A task with unparsable xData, a missing
        /// attribute (the explicit cast of a null XAttribute throws) or a non-numeric value is
        /// skipped rather than ending the search.
        /// </summary>
        protected TherapistTaskEntity FindTherapistTaskMatchingExecution(List<TherapistTaskEntity> therapistTasks, long researchId, int executionIndex)
        {
            return therapistTasks.FirstOrDefault(t => {
                try
                {
                    XElement xData = XElement.Parse(t.xData);
                    return ((int)xData.Attribute("ExecutionIndex") == executionIndex) && ((long)xData.Attribute("ResearchId") == researchId);
                }
                catch
                {
                }
                return false;
            });
        }

        /// <summary>
        /// Agreements are delivered one at a time through the per-agreement abstract method. A
        /// failure partway leaves the earlier agreements delivered and skips the rest. The error
        /// record carries only userData.
        /// </summary>
        public void DeliverAgreement(MinimalDataToIdentifyUserInDatabase userData, IEnumerable<AgreementAcceptanceInfo> agreementAcceptanceInfos, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                DeliverAgreementMethod(userData, agreementAcceptanceInfos, sessionInfo);
            }
            catch (EvvanorException evvanorException)
            {
                CommitError(evvanorException,
                             "DeliverAgreement(MinimalDataToIdentifyUserInDatabase userData, AgreementAcceptanceInfo agreement, SessionInfo sessionInfo)",
                             userData.ToString());
                throw convertEvvanorExceptionToFaultException(evvanorException);
            }
            catch (Exception e)
            {
                CommitError(e,
                             "DeliverAgreement(MinimalDataToIdentifyUserInDatabase userData, AgreementAcceptanceInfo agreement, SessionInfo sessionInfo)",
                             userData.ToString());
                throw new FaultException((string)null, new FaultCode(e.Message));
            }
        }

        /// <summary>
        /// This is the patient-panel variant, which returns failures as an Exception element
        /// instead of a fault. Check failures return their type without a CommitError record, and
        /// no user-type restriction is applied. The user identity is built from patientId with
        /// UserType.Patient.
        /// </summary>
        public XElement DeliverAgreementFromPatientPanel(string patientId, XElement agreementAcceptanceInfos, SessionInfo sessionInfo)
        {
            try
            {
                throwIfBadUserSession(sessionInfo);
                throwIfBadProtocolVersion(sessionInfo.ProtocolVer);
            }
            catch (EvvanorException evvanorException)
            {
                return convertEvvanorExceptionToXElementException(evvanorException);
            }

            try
            {              
                var userData = MinimalDataToIdentifyUserInDatabase.GetMinimalUserData(UserType.Patient, patientId, null);
                // ParseCollection turns the XML element into agreements before any delivery
                // starts.
                DeliverAgreementMethod(userData, AgreementAcceptanceInfo.ParseCollection(agreementAcceptanceInfos), sessionInfo);
                return GetStandardSuccessAnswerForPatientPanel(sessionInfo);
            }
            catch (EvvanorException evvanorException)
            {
                CommitError(evvanorException, "DeliverAgreementFromPatientPanel(string patientId, AuthorizedAgreementAcceptance agreement, SessionInfo sessionInfo)", patientId);
                return convertEvvanorExceptionToXElementException(evvanorException.Type);
            }
            catch (Exception e)
            {
                CommitError(e, "DeliverAgreementFromPatientPanel(string patientId, AuthorizedAgreementAcceptance agreement, SessionInfo sessionInfo)", patientId);
                // Errors that are not EvvanorException are reported to the caller only as Unknown;
                // their message goes to CommitError alone.
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.Unknown);
            }
        }

        protected abstract void DeliverAgreementMethod(MinimalDataToIdentifyUserInDatabase userData, AgreementAcceptanceInfo agreement, SessionInfo sessionInfo);
        /// <summary>
        /// Enumerates the sequence here, so a deferred enumerable is evaluated during delivery.
        /// </summary>
        protected void DeliverAgreementMethod(MinimalDataToIdentifyUserInDatabase userData, IEnumerable<AgreementAcceptanceInfo> agreementAcceptanceInfos, SessionInfo sessionInfo)
        {
            foreach (var agreement in agreementAcceptanceInfos)
            {
                DeliverAgreementMethod(userData, agreement, sessionInfo);
            }
        }


        /// <summary>
        /// No session is involved; only the protocol version is checked. The access is logged only
        /// after the lookup succeeds, and a logging failure does not affect the returned
        /// subscription.
        /// </summary>
        public string GetAdminSubscription(string adminID, int protocolVersion)
        {
            try
            {
                throwIfBadProtocolVersion(protocolVersion);
            }
            catch (EvvanorException evvanorException)
            {
                throw convertEvvanorExceptionToFaultException(evvanorException);
            }

            try
            {
                var subscription = GetAdminSubscriptionMethod(adminID);
                TryInsertActivityLogMessage(UserType.Therapist, adminID, ActivityLogMessageType.GetSubcription);
                return subscription;
            }
            catch (EvvanorException evvanorException)
            {
                CommitError(evvanorException, "GetSubscription(string adminID, int protocolVersion)", adminID);
                throw convertEvvanorExceptionToFaultException(evvanorException);
            }
            catch (Exception e)
            {
                CommitError(e, "GetSubscription(string adminID, int protocolVersion)", adminID);
                throw new FaultException((string)null, new FaultCode(e.Message));
            }
        }

        protected abstract string GetAdminSubscriptionMethod(string adminID);


        /// <summary>
        /// Checks the protocol first, then the password; a successful check is logged as Login. The
        /// password itself is not passed to CommitError in any branch.
        /// </summary>
        public void CheckAdminPassword(string adminId, string password, int protocolVersion)
        {
            try
            {
                throwIfBadProtocolVersion(protocolVersion);
            }
            catch (EvvanorException evvanorException)
            {
                throw convertEvvanorExceptionToFaultException(evvanorException);
            }

            try
            {
                CheckAdminPasswordMethod(adminId, password);
                TryInsertActivityLogMessage(UserType.Therapist, adminId, ActivityLogMessageType.Login);
            }
            catch (EvvanorException evvanorException) when (evvanorException.Type == EvvanorExceptionType.WrongUserLoginPass)
            {
                // WrongUserLoginPass becomes a fault without a CommitError record, so a wrong
                // password is not recorded as an error.
                throw convertEvvanorExceptionToFaultException(evvanorException);
            }
            catch (EvvanorException evvanorException)
            {
                CommitError(evvanorException, "CheckAdminPassword(string adminID, string password, int protocolVersion)", adminId, protocolVersion.ToString());
                throw convertEvvanorExceptionToFaultException(evvanorException);
            }
            catch (Exception e)
            {
                CommitError(e, "CheckAdminPassword(string adminID, string password, int protocolVersion)", adminId, protocolVersion.ToString());
                throw new FaultException((string)null, new FaultCode(e.Message));
            }
        }

        protected abstract void CheckAdminPasswordMethod(string adminId, string password);


        /// <summary>
        /// Writes through UpdateSpecifiedPatientSetting, then logs ModifyPatient for the session
        /// user. The log entry is attempted only after a successful write.
        /// </summary>
        public void UpdatePatientSettings(string patientId, string xNewSettings, string elementName, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                UpdateSpecifiedPatientSetting(patientId, xNewSettings, elementName);
                TryInsertActivityLogMessageModifiedUser(sessionInfo, ActivityLogMessageType.ModifyPatient, patientId);
            }
            catch (EvvanorException evvanorException)
            {
                CommitError(evvanorException,
                    "UpdatePatientSettings(string patientId, string xNewSettings, SessionInfo sessionInfo,                string elementName",
                    patientId, elementName);
                throw convertEvvanorExceptionToFaultException(evvanorException);
            }
            catch (Exception e)
            {
                CommitError(e, "UpdatePatientSettings(string patientId, string xNewSettings, SessionInfo sessionInfo, string elementName", patientId, elementName);
                throw new FaultException((string)null, new FaultCode(e.Message));
            }
        }

        /// <summary>
        /// Receives the full settings root to store, even when only one child element was uploaded.
        /// </summary>
        protected abstract void UpdatePatientSettingsMethod(string patientId, XElement xNewSettings);

        /// <summary>
        /// Returns the XML text of the settings root or of the named child, or an empty string when
        /// that element does not exist.
        /// </summary>
        public string GetPatientSettings(string patientId, string elementName, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                var patientSettings = GetSpecifiedPatientSetting(patientId, elementName);
                return (patientSettings == null) ? "" : patientSettings.ToString();
            }
            catch (EvvanorException evvanorException)
            {
                CommitError(evvanorException,
                    "GetPatientSettings(string patientId, SessionInfo sessionInfo, string elementName",
                    patientId, elementName);
                throw convertEvvanorExceptionToFaultException(evvanorException);
            }
            catch (Exception e)
            {
                CommitError(e, "GetPatientSettings(string patientId, SessionInfo sessionInfo, string elementName", patientId, elementName);
                throw new FaultException((string)null, new FaultCode(e.Message));
            }
        }

        /// <summary>
        /// Returns the patient's whole settings root; the Specified helpers navigate its children.
        /// </summary>
        protected abstract XElement GetPatientSettingsMethod(string patientId);


        /// <summary>
        /// Same update as UpdatePatientSettings, but success is the Data element from
        /// GetStandardSuccessAnswerForPatientPanel and failures come back as an Exception element.
        /// </summary>
        public XElement UpdatePatientSettingsFromPatientPanel(string patientId, string xNewSettings, string elementName, SessionInfo sessionInfo)
        {
            try
            {
                throwIfBadUserSession(sessionInfo);
                throwIfBadProtocolVersion(sessionInfo.ProtocolVer);
            }
            catch (EvvanorException evvanorException)
            {
                return convertEvvanorExceptionToXElementException(evvanorException);
            }

            try
            {
                UpdateSpecifiedPatientSetting(patientId, xNewSettings, elementName);
                TryInsertActivityLogMessageModifiedUser(sessionInfo, ActivityLogMessageType.ModifyPatient, patientId);

                return GetStandardSuccessAnswerForPatientPanel(sessionInfo);
            }
            catch (EvvanorException evvanorException)
            {
                CommitError(evvanorException,
                    "UpdatePatientSettingsFromPatientPanel(string patientId, string xNewSettings, SessionInfo sessionInfo, string elementName)",
                    patientId, elementName);
                return convertEvvanorExceptionToXElementException(evvanorException.Type);
            }
            catch (Exception e)
            {
                CommitError(e, "UpdatePatientSettingsFromPatientPanel(string patientId, string xNewSettings, SessionInfo sessionInfo, string elementName)", patientId, elementName);
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.Unknown);
            }
        }

        /// <summary>
        /// The answer wraps the setting and adds restoreData. If the named element is missing,
        /// Add(null) adds nothing and the answer holds only the attribute.
        /// </summary>
        public XElement GetPatientSettingsFromPatientPanel(string patientId, string elementName, SessionInfo sessionInfo)
        {
            try
            {
                throwIfBadUserSession(sessionInfo);
                throwIfBadProtocolVersion(sessionInfo.ProtocolVer);
            }
            catch (EvvanorException evvanorException)
            {
                return convertEvvanorExceptionToXElementException(evvanorException);
            }

            try
            {
                var pSettings = GetSpecifiedPatientSetting(patientId, elementName);
                XElement getPatientSettingsRequestAnswer = new XElement("GetPatientSettingsRequestAnswer");
                getPatientSettingsRequestAnswer.Add(pSettings);
                getPatientSettingsRequestAnswer.Add(GetPuzzleAnswerAttribute(sessionInfo));
                return getPatientSettingsRequestAnswer;
            }
            catch (EvvanorException evvanorException)
            {
                CommitError(evvanorException,
                    "GetPatientSettingsFromPatientPanel(string patientId, SessionInfo sessionInfo, string elementName)",
                    patientId, elementName);
                return convertEvvanorExceptionToXElementException(evvanorException.Type);
            }
            catch (Exception e)
            {
                CommitError(e, "GetPatientSettingsFromPatientPanel(string patientId, SessionInfo sessionInfo, string elementName)", patientId, elementName);
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.Unknown);
            }
        }

        /// <summary>
        /// A blank elementName means the whole root, whose name is Settings. The uploaded root must
        /// carry elementName: for example, "Display" requires &lt;Display&gt;...&lt;/Display&gt;.
        /// At the root level the upload replaces the stored settings outright. For a child, the
        /// first existing child of that name is replaced, or the element is appended, and the
        /// merged root is stored.
        /// </summary>
        protected void UpdateSpecifiedPatientSetting(string patientId, string xNewSettings, string elementName)
        {
            if (String.IsNullOrWhiteSpace(elementName))
            {
                elementName = "Settings";
            }

            XElement settingsToUpload = XElement.Parse(xNewSettings);
            // The string converts implicitly to an XName, so namespaces count and a namespaced
            // root does not match a plain name.
            if (settingsToUpload.Name != elementName)
            {
                // ArgumentException is not an EvvanorException, so callers report it as a generic
                // fault or as Unknown.
                throw new ArgumentException("Wrongly defined settings object, must be " + elementName + " xElement");
            }

            if (elementName != "Settings")
            {
                var patientSettings = GetPatientSettingsMethod(patientId);
                var setting = patientSettings.Element(elementName);
                if (setting != null)
                {
                    setting.ReplaceWith(settingsToUpload);
                }
                else
                {
                    patientSettings.Add(settingsToUpload);
                }
                settingsToUpload = patientSettings;
            }

            UpdatePatientSettingsMethod(patientId, settingsToUpload);
        }

        /// <summary>
        /// A blank elementName returns the whole root; otherwise it returns the first child with
        /// that name, or null when there is none.
        /// </summary>
        protected XElement GetSpecifiedPatientSetting(string patientId, string elementName)
        {
            XElement patientSettings = GetPatientSettingsMethod(patientId);
            if (!String.IsNullOrWhiteSpace(elementName))
            {
                patientSettings = patientSettings.Element(elementName);
            }
            return patientSettings;
        }

        protected abstract RSAParameters PrivateKey { get; }
        protected abstract Keys KeyType { get; }
    }
}
