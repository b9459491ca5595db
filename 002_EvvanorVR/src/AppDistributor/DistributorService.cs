/*
 * Wraps the remote server calls a distributor client makes: logging in, refreshing and updating
 * the distributor's own record, managing administrators and their notes, activating and
 * deactivating offline servers tied to a hardware key, module returns and exclusivity checks.
 * Nearly every public method follows one pattern: call the server inside a retry loop, map any
 * failure to an EvvanorExceptionType, show a dialog, then either rethrow a typed EvvanorException
 * or log the error and ask the user whether to try again. Login must succeed first, because it
 * stores the distributor and registers the SessionInfo that later calls fetch from
 * InstanceFactory. The only other shared state is the logged-in distributor and a per-instance
 * cache of exclusivity answers used by CanModuleBeSold.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts.AppDistributor;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using System.Windows;
using Evvanor.VR.Contracts;
using Evvanor.VR.Business.Shared;

namespace Evvanor.VR.Business.AppDistributor
{
    public class DistributorService : IDistributorService
    {

        /// <summary>
        /// Remote endpoint for every server call in this class; its methods are awaited and their
        /// faults are translated in each catch block.
        /// </summary>
        readonly IServer server;
        
        /// <summary>
        /// Used on every failure path, both for plain messages and for the yes/no prompt whose
        /// answer decides whether a retry loop repeats.
        /// </summary>
        readonly IDialogService dialogService;
        
        /// <summary>
        /// Null until Login succeeds; Login and RefreshDistributor replace it. Several methods read
        /// its ID directly, so they assume a prior successful login.
        /// </summary>
        private Distributor _loggedInDistributor;
        /// <summary>
        /// Read-only to callers. Login returns this same object, so edits a caller makes to it are
        /// what UpdateDistributor later sends.
        /// </summary>
        public Distributor LoggedInDistributor
        {
            get { return _loggedInDistributor; }
        }
        /// <summary>
        /// Cache of exclusivity answers keyed by country and module id, filled only by
        /// CanModuleBeSold. Entries are added and never removed in this class, so an answer stays
        /// fixed for the life of the instance.
        /// </summary>
        List<Exclusivity> alreadyDownloadedExclusivities = new List<Exclusivity>();
        
        /// <summary>
        /// Only stores the dependencies; no server call or session setup happens until Login is
        /// called.
        /// </summary>
        public DistributorService(IServer server, IDialogService dialogService)
        {
            this.dialogService = dialogService;
            this.server = server;
        }

        #region Authentication

        /// <summary>
        /// Checks the client version, logs in, stores the distributor and registers a SessionInfo
        /// for all later calls. Credential and version faults show a message and throw at once; any
        /// other fault is logged and the user is asked to retry. Returns the stored distributor on
        /// success.
        /// </summary>
        public async Task<Distributor> Login(string login, string password)
        {
            // A do-while, so the body always runs once; it repeats only while the prompt's answer
            // equals DialogResponse.Retry.
            var dr = DialogResponse.Retry;
            do
                try
                {
                    // The shared service is fetched on every attempt, so a retry repeats the
                    // version check before credentials are sent again.
                    var sharedService = InstanceFactory.GetInstance<ISharedService>();
                    // The version check runs before the login call; whatever result it yields is
                    // handed to the shared service to announce before credentials are sent.
                    var versionCheckResult = await server.CheckAppVersionExAsync(StaticHelpers.ConvertTagToVersion("2025.1"), VRConsts.ProtocolVersion, UserType.Distributor.ToString(), "2025.1");
                    await sharedService.AnnounceVersionCheckResult(versionCheckResult);


                    // Assigning the field before registering the session is required, because the
                    // next line reads the ID and session token from LoggedInDistributor.
                    _loggedInDistributor = await server.LoginDistributorAsync(login, password);
                    // This registered SessionInfo is what every other method fetches through
                    // InstanceFactory.GetInstance<SessionInfo>(), so none of them carry a session
                    // until this line has run.
                    InstanceFactory.RegisterInstance(new SessionInfo(UserType.Distributor, LoggedInDistributor.ID, "",LoggedInDistributor.SessionToken, VRConsts.ProtocolVersion,""));
                    return LoggedInDistributor;
                }
                catch (Exception e)
                {
                    // Non-fault exceptions fall back to UnknownError, which matches no case here
                    // and goes to the generic log-and-retry path below.
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError))
                    {
                        // All three credential errors collapse into LoginPasswordUnmatched, so the
                        // caller cannot tell a wrong login from a wrong password.
                        case EvvanorExceptionType.InvalidLogin:
                        case EvvanorExceptionType.InvalidPassword:
                        case EvvanorExceptionType.LoginPasswordUnmatched:
                            // The throw right after the message leaves the loop, so bad
                            // credentials are never retried here.
                            dr = await dialogService.ShowMessage("InvalidLoginOrPassword");
                            throw new EvvanorException(EvvanorExceptionType.LoginPasswordUnmatched);

                        // Version mismatches cannot be fixed by retrying, so they are surfaced as
                        // typed exceptions instead of reaching the retry prompt.
                        case EvvanorExceptionType.ProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);
                    }
                    // Only the login is passed to the handler as context; the password is not.
                    ExceptionHandler.Handle(e, "L(s l, s p)", login);
                    // The answer is the loop condition: only DialogResponse.Retry runs another
                    // attempt, any other answer ends the loop.
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "Login");
                }
            while (dr == DialogResponse.Retry);
            // Reached only after the user declines a retry, so the caller sees OperationFailed
            // instead of the underlying error.
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }
        /// <summary>
        /// Re-reads the logged-in distributor from the server, replaces the stored one and returns
        /// it. Uses the same fault handling as the other session-based calls.
        /// </summary>
        public async Task<Distributor> RefreshDistributor()
        {
            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)

                try
                {
                    // This throw is inside the try, so it is caught by the catch below and goes
                    // through the same logging and retry prompt as a server failure.
                    if (LoggedInDistributor == null)
                    {
                        dr = await dialogService.ShowMessage("Distributor not logged in yet.");
                        throw new EvvanorException(EvvanorExceptionType.UserNotDefined);
                    }
                    // Requests the distributor by the stored ID with the session that Login
                    // registered.
                    var distributor = await server.GetDistributorAsync(LoggedInDistributor.ID, InstanceFactory.GetInstance<SessionInfo>());
                    // The assignment and return happen together, so the stored distributor and the
                    // returned one are the same object.
                    return _loggedInDistributor = distributor;

                }

                catch (Exception e)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError))
                    {
                        // After an invalid session the app shutdown is requested, but break only
                        // leaves the switch: the error is still logged and the retry prompt is
                        // still shown.
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);
                    }
                    ExceptionHandler.Handle(e, "RD()");
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "RefreshDistributor");
                }
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }

        /// <summary>
        /// Sends the current LoggedInDistributor object to the server as it stands; callers edit
        /// the object returned by Login or RefreshDistributor before calling this. Nothing is
        /// returned or re-read afterwards.
        /// </summary>
        public async Task UpdateDistributor()
        {
            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
                try
                {
                    // If no distributor is logged in, LoggedInDistributor is null here and
                    // whatever the server call does with it lands in the catch below.
                    await server.UpdateDistributorAsync(LoggedInDistributor, InstanceFactory.GetInstance<SessionInfo>());
                    return;

                }

                catch (Exception e)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError))
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolVersionTooLow);


                        case EvvanorExceptionType.ClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);
                    }
                    ExceptionHandler.Handle(e, "CD()");
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "UpdateDistributor");
                }

            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }

        /// <summary>
        /// Changes a distributor password for the id given by the caller, which need not be the
        /// logged-in distributor. Besides the usual session and version faults, a login already in
        /// use or a password equal to the old one are reported and rethrown without a retry prompt.
        /// </summary>
        public async Task ChangeDistributorPassword(string iD, string password)
        {
            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
                try
                {

                    // The user type is fixed to Distributor, so this method only ever targets
                    // distributor accounts.
                    await server.ChangeUserPasswordAsync(UserType.Distributor, iD, string.Empty, password, InstanceFactory.GetInstance<SessionInfo>());
                    return;

                }

                catch (Exception e)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError))
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);
                        // These two outcomes depend on the input, so retrying the same values
                        // would fail again; they are rethrown as typed exceptions instead.
                        case EvvanorExceptionType.LoginInUse:
                            await dialogService.ShowMessage("loginInUse");
                            throw new EvvanorException(EvvanorExceptionType.LoginInUse);
                        case EvvanorExceptionType.PasswordMatchesOldPassword:
                            await dialogService.ShowMessage("newPasswordMatchesOldPassword");
                            throw new EvvanorException(EvvanorExceptionType.PasswordMatchesOldPassword);
                    }
                    // Only the id is logged as context; the new password is not passed to the
                    // handler.
                    ExceptionHandler.Handle(e, "CDP(s i, s p)", iD);
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "ChangePassword");
                }
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }

        #endregion
        #region Administrators


        /// <summary>
        /// Asks the server which administrator is bound to the given hardware key id and returns
        /// that record. Whatever the server returns, including null, is passed straight to the
        /// caller.
        /// </summary>
        public async Task<Admin> GetAdminThatUsesGivenSentinel(long hardwareID)
        {
            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
                try
                {
                    return await server.GetAdminThatUsesGivenSentinelAsync(hardwareID, InstanceFactory.GetInstance<SessionInfo>());
                }

                catch (Exception e)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError))
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);
                    }
                    ExceptionHandler.Handle(e, "GATUGS(l h)", hardwareID);
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "GetAdmin");
                }
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }

        /// <summary>
        /// Returns the administrators the server lists for one country, as an observable collection
        /// suited to UI binding.
        /// </summary>
        public async Task<ObservableCollection<Admin>> GetAdmins(string country)
        {
            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
                try
                {
                    return await server.GetAdminsAsync(country, InstanceFactory.GetInstance<SessionInfo>());
                }

                catch (Exception e)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError))
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);
                    }
                    ExceptionHandler.Handle(e, "GA(s c)", country);
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "GetAdmins");
                }
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }

        /// <summary>
        /// Same as GetAdmins but without a country filter.
        /// </summary>
        public async Task<ObservableCollection<Admin>> GetAllAdmins()
        {
            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
                try
                {
                    return await server.GetAllAdminsAsync(InstanceFactory.GetInstance<SessionInfo>());
                }

                catch (Exception e)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError))
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);
                    }
                    ExceptionHandler.Handle(e, "GAA()");
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "GetAllAdmins");
                }
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }

        /// <summary>
        /// Fetches one administrator by id; session and version faults follow the shared pattern,
        /// everything else is logged and offered for retry.
        /// </summary>
        public async Task<Admin> GetAdmin(string adminId)
        {
            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
                try
                {
                    return await server.GetAdminAsync(adminId, InstanceFactory.GetInstance<SessionInfo>());
                }

                catch (Exception e)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError))
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);
                    }
                    ExceptionHandler.Handle(e, "GA(l a)", adminId.ToString());
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "GetAdmin");
                }
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }

        /// <summary>
        /// Creates an administrator from the given record. A login that is already taken is shown
        /// and rethrown as LoginInUse rather than offered for retry, since retrying the same record
        /// would fail the same way.
        /// </summary>
        public async Task CreateAdmin(Admin a)
        {
            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
                try
                {
                    await server.CreateAdminAsync(a, InstanceFactory.GetInstance<SessionInfo>());
                    return;
                }

                catch (Exception e)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError))
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);
                        case EvvanorExceptionType.LoginInUse:
                            await dialogService.ShowMessage("loginInUse");
                            throw new EvvanorException(EvvanorExceptionType.LoginInUse);
                    }
                    // The whole administrator record is serialized into the log context so the
                    // failing input can be seen.
                    ExceptionHandler.Handle(e, "CA(A a)", a.SerializeToString());
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "CreateAdmin");
                }
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }
        /// <summary>
        /// Like CreateAdmin, but also sends a therapist password with the new administrator, and
        /// guards the logging against a null record.
        /// </summary>
        public async Task CreateAdminWithData(Admin a, string therapistPassword)
        {
            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
                try
                {

                    await server.CreateAdminWithDataAsync(a, therapistPassword, InstanceFactory.GetInstance<SessionInfo>());
                    return;
                }

                catch (Exception e)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError))
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);
                        case EvvanorExceptionType.LoginInUse:
                            await dialogService.ShowMessage("loginInUse");
                            throw new EvvanorException(EvvanorExceptionType.LoginInUse);
                    }
                    // Null check keeps the logging step from throwing a second exception on top of
                    // the one being handled; the password is not logged.
                    ExceptionHandler.Handle(e, "CAWD(A a)", a != null ? a.SerializeToString() : "");
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "CreateAdminWithData");
                }
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }

        /// <summary>
        /// Sends the edited administrator record to the server; a login clash is rethrown as
        /// LoginInUse, as in CreateAdmin.
        /// </summary>
        public async Task UpdateAdmin(Admin a)
        {
            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
                try
                {
                    await server.UpdateAdminAsync(a, InstanceFactory.GetInstance<SessionInfo>());
                    return;
                }

                catch (Exception e)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError))
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);
                        case EvvanorExceptionType.LoginInUse:
                            await dialogService.ShowMessage("loginInUse");
                            throw new EvvanorException(EvvanorExceptionType.LoginInUse);
                    }
                    ExceptionHandler.Handle(e, "CA(A a)", a.SerializeToString());
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "UpdateAdmin");
                }
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }
        #endregion
        #region Server

        /// <summary>
        /// Reads the hardware id of the locally attached key and asks the server to activate an
        /// offline server for the administrator, returning the string the server sends back.
        /// </summary>
        public async Task<string> ActivateOfflineServer(string adminID)
        {
            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
                try
                {
                    // Reading the key inside the try means a read failure also goes through the
                    // catch below and can be retried after the user reattaches the key.
                    var hardwareId = SentinelUtility.GetHardwareId();
                    return await server.ActivateOfflineServerAsync(adminID, hardwareId, InstanceFactory.GetInstance<SessionInfo>());
                }

                catch (Exception e)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError))
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);

                        // A SentinelReadFailed fault is rethrown under a different type,
                        // SentinelDataLoadingFailed, so callers must catch the latter.
                        case EvvanorExceptionType.SentinelReadFailed:
                            await dialogService.ShowMessage("unableToReadSentinelKey");
                            throw new EvvanorException(EvvanorExceptionType.SentinelDataLoadingFailed);
                    }
                    ExceptionHandler.Handle(e, "AOS(l aid)", adminID.ToString());
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "ActivateServer");
                }
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }

        /// <summary>
        /// Asks the server to return every module that is waiting for deletion for the given
        /// administrator. A ModuleReturnFailed fault is shown and rethrown instead of being offered
        /// for retry.
        /// </summary>
        public async Task ReturnAwaitingDeletedModules(string adminID)
        {
            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
                try
                {
                    await server.ReturnAllAwaitingDeletedModulesAsync(adminID, InstanceFactory.GetInstance<SessionInfo>());
                    return;
                }

                catch (Exception e)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError))
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;

                        case EvvanorExceptionType.ProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);
                        case EvvanorExceptionType.ModuleReturnFailed:
                            await dialogService.ShowMessage("unableToReturnModules");
                            throw new EvvanorException(EvvanorExceptionType.ModuleReturnFailed);
                    }
                    ExceptionHandler.Handle(e, "AOS(l aid)", adminID.ToString());
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "ActivateServer");
                }
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }

        /// <summary>
        /// Downloads the local server data file for an administrator and hardware key and returns
        /// it as a string.
        /// </summary>
        public async Task<string> GetLocalServerDataFile(string adminID, long hardwareID)
        {
            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
                try
                {

                    // This call takes no SessionInfo, so it does not depend on Login having
                    // registered one.
                    return await server.GetLocalServerDataFileAsync(adminID, hardwareID);
                }
                catch (Exception e)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError))
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);
                    }
                    ExceptionHandler.Handle(e, "GAD()");
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "GetDataFile");
                }
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }
        #endregion
        #region Module refund

        /// <summary>
        /// Decides whether the logged-in distributor may sell a module in a country: true when
        /// nobody holds exclusivity or the holder is this distributor. Answers are cached, so only
        /// the first check per module and country reaches the server.
        /// </summary>
        public async Task<bool> CanModuleBeSold(int moduleID, string country)
        {
            // Cache lookup by country and module id as a string; a hit returns without any server
            // call or retry loop.
            var alreadyDownloaded = alreadyDownloadedExclusivities.SingleOrDefault(ex => ex.Country == country && ex.Module == moduleID.ToString());
            // Example: a cached holder of null gives true; a holder equal to
            // LoggedInDistributor.ID gives true; any other id gives false. LoggedInDistributor
            // must be set here.
            if (alreadyDownloaded != null) return new List<string> { null, LoggedInDistributor.ID }.Contains(alreadyDownloaded.DistributorId);

            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
                try
                {
                    // Only the first exclusivity the server returns is used; any further ones are
                    // ignored.
                    var exclusivity = (await server.CheckExclusivityAsync(country, moduleID.ToString(), InstanceFactory.GetInstance<SessionInfo>())).FirstOrDefault();
                    // No exclusivity on record is stored as an entry with a null holder, so later
                    // checks for the same pair hit the cache and return true.
                    if (exclusivity == null)
                    {
                        exclusivity = new Exclusivity { Module = moduleID.ToString(), Country = country, DistributorId = null };
                    }
                    // The answer is cached before it is returned, including the null-holder
                    // placeholder.
                    alreadyDownloadedExclusivities.Add(exclusivity);
                    // Same membership test as the cached path: null or the logged-in distributor's
                    // id means the module can be sold.
                    return new List<string> { null, LoggedInDistributor.ID }.Contains(exclusivity.DistributorId);

                }
                catch (Exception e)
                {
                    // No fault types are singled out here: every error, including session and
                    // version faults, is logged and offered for retry.
                    ExceptionHandler.Handle(e, "CMBS(i m, s c)", moduleID, country);
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "CanModuleBeSold");
                }
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }

        #endregion
        #region Notes

        /// <summary>
        /// Stores a note from the logged-in distributor about an administrator. The note's creation
        /// time in ticks is sent alongside its content, and RemoveAdminNote identifies a note by
        /// that same value.
        /// </summary>
        public async Task CommitAdminNote(string adminId, Note note)
        {
            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
                try
                {
                    // Sender is the logged-in distributor and receiver the administrator; the note
                    // is serialized for the Admin user type, the same type GetAdminNotes uses when
                    // reading notes back.
                    await server.CommitNoteAsync(note.GetSerializedNote(UserType.Admin), note.Created.Ticks, LoggedInDistributor.ID, UserType.Distributor,
                        adminId, UserType.Admin, InstanceFactory.GetInstance<SessionInfo>());
                    return;
                }

                catch (Exception e)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError))
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);
                    }
                    ExceptionHandler.Handle(e, "CAN(l a, N n)", adminId.ToString(), note.SerializeToString());
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "CommitNote");
                }
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }

        /// <summary>
        /// Deletes a note between the logged-in distributor and an administrator. Only the note's
        /// creation ticks identify it, so the Note passed in must carry the same Created value it
        /// was committed with.
        /// </summary>
        public async Task RemoveAdminNote(string adminId, Note note)
        {
            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
                try
                {
                    // The note's content is not sent; two notes with the same creation ticks for
                    // this pair could not be told apart by this call.
                    await server.RemoveNoteAsync(note.Created.Ticks, LoggedInDistributor.ID, UserType.Distributor,
                        adminId, UserType.Admin, InstanceFactory.GetInstance<SessionInfo>());
                    return;
                }

                catch (Exception e)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError))
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);
                    }
                    ExceptionHandler.Handle(e, "RAN(l a, N n)", adminId.ToString(), note.SerializeToString());
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "RemoveNote");
                }
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }


        #endregion
        #region ModulesSubscriptions

        /// <summary>
        /// Removes one module from an administrator's subscription. An UpdateFailed fault is shown
        /// and rethrown instead of being offered for retry.
        /// </summary>
        public async Task RemoveModuleFromSubscription(string moduleId, bool isDemo, string globalId, string adminId)
        {
            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
                try
                {
                    await server.RemoveModuleFromSubscriptionAsync(moduleId, isDemo, globalId, adminId, InstanceFactory.GetInstance<SessionInfo>());
                    return;
                }

                catch (Exception e)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError))
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);
                        case EvvanorExceptionType.UpdateFailed:
                            await dialogService.ShowMessage("queueMessageProcessingFailed");
                            throw new EvvanorException(EvvanorExceptionType.UpdateFailed);

                    }
                    ExceptionHandler.Handle(e, "RMFS(s m, s g, s a)", moduleId, globalId, adminId);
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "RemoveModule");
                }
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }
        /// <summary>
        /// Works out from uploaded key data which modules to return, then asks the server to return
        /// them to the distributor for the administrator's offline server. Only an invalid key gets
        /// its own message; every failure ends in the log and retry prompt.
        /// </summary>
        public async Task ReturnDeletedModulesToDistributor(Admin admin, string xSubscriptionUploaded)
        {
            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
                try
                {
                    // The modules are derived locally on every attempt, so a retry parses the
                    // uploaded data again before calling the server.
                    var modulesToReturn = LocalServerDatabaseManager.GetModulesToReturnFromSentinelData(xSubscriptionUploaded).ToString();
                    // No SessionInfo is passed; the administrator is identified by ID and by the
                    // offline server's hardware id stored on the record.
                    await server.ReturnDeletedModulesToDistributorAsync(admin.ID, modulesToReturn, admin.OfflineServerHardwareId);
                    return;
                }

                catch (Exception e)
                {
                    // Unlike the other methods, this one does not rethrow for any fault type:
                    // after the message it still logs and prompts for retry.
                    if (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError) == EvvanorExceptionType.InvalidSentinelKey)
                        await dialogService.ShowMessage("invalidSentinelKey");
                    ExceptionHandler.Handle(e, "RDMtD(A a)", admin.ToString());
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "ReturnDeletedModules");
                }
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }
        #endregion


        /// <summary>
        /// Lists the product returns the server records for a distributor id, which the caller
        /// supplies rather than taking it from LoggedInDistributor.
        /// </summary>
        public async Task<ObservableCollection<Giveback>> GetReturnsOfProductsToDistributor(string distributorId)
        {
            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
                try
                {

                    return await server.GetReturnsOfProductsToDistributorAsync(distributorId, InstanceFactory.GetInstance<SessionInfo>());
                }

                catch (Exception e)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError))
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);
                        case EvvanorExceptionType.UpdateFailed:
                            await dialogService.ShowMessage("queueMessageProcessingFailed");
                            throw new EvvanorException(EvvanorExceptionType.UpdateFailed);
                    }
                    ExceptionHandler.Handle(e, "GROPTD(s d", distributorId);
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "GetReturnsOfProducts");
                }
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }
        /// <summary>
        /// Fetches the notes between the logged-in distributor and an administrator and turns each
        /// raw entry into a Note object.
        /// </summary>
        public async Task<ObservableCollection<Note>> GetAdminNotes(string adminId)
        {
            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
                try
                {

                    var rawData = await server.GetNotesAsync(LoggedInDistributor.ID, UserType.Distributor,
                        adminId, UserType.Admin, InstanceFactory.GetInstance<SessionInfo>());
                    var data = new ObservableCollection<Note>();
                    // Each raw entry is deserialized for the Admin user type, matching how
                    // CommitAdminNote serialized it; an empty server result yields an empty
                    // collection.
                    foreach (var l in rawData)
                    {
                        data.Add(Note.DeserializeNote(l, UserType.Admin));
                    }
                    return data;
                }

                catch (Exception e)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError))
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);
                    }
                    ExceptionHandler.Handle(e, "GAN(l a)", adminId.ToString());
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "GetNotes");
                }
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }


        /// <summary>
        /// Unbinds the locally attached hardware key from its administrator: reads the key, looks
        /// up who uses it, asks the user to confirm, erases the key, then tells the server to
        /// deactivate the offline server and return waiting modules. Early exits return without
        /// throwing.
        /// </summary>
        public async Task DeactivateOfflineServer()
        {
            var dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
                try
                {
                    long sentinelHardwareId;
                    // A key read failure is handled here, not by the outer catch: it shows a
                    // message and returns normally, so it never reaches the retry prompt.
                    try
                    {
                        sentinelHardwareId = SentinelUtility.GetHardwareId();
                    }
                    catch
                    {
                        await dialogService.ShowMessage("unableToReadSentinelKey");
                        return;
                    }
                    // A null result means no administrator uses this key; the user is told so and
                    // the method returns normally.
                    var admin = await server.GetAdminThatUsesGivenSentinelAsync(sentinelHardwareId, InstanceFactory.GetInstance<SessionInfo>());
                    if (admin == null)
                    {
                        await dialogService.ShowMessage("notUsed");
                        return;
                    }


                        // The prompt shows the institution and login so the user can see whose
                        // data will be erased; any answer other than Yes leaves everything
                        // unchanged.
                        var userChoice = await dialogService.ShowYesNoMessage($"{admin.InstitutionName} ({admin.Login})\n{dialogService.GetText("continue")}", "inUse", false);
                        if ( userChoice  != DialogResponse.Yes)
                    {
                        return;
                    }
                    // The key is erased before the server is told, so if erasing fails the
                    // server-side records are left as they were.
                    if (!SentinelUtility.Erase())
                    {
                        await dialogService.ShowMessage("errorDuringSentinelUpload");
                        return;
                    }

                    // Deactivation comes before returning modules. If either call throws after the
                    // erase, a retry starts again by reading the key and asking for confirmation.
                    await server.DeactivateOfflineServerAsync(sentinelHardwareId, InstanceFactory.GetInstance<SessionInfo>());
                    // The administrator ID comes from the lookup above, not from a parameter.
                    await server.ReturnAllAwaitingDeletedModulesAsync(admin.ID, InstanceFactory.GetInstance<SessionInfo>());
                    await dialogService.ShowMessage("sentinelDataSuccesfullyErased");
                    return;
                }
                catch (Exception e)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(e, EvvanorExceptionType.UnknownError))
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientVersionTooLow);
                        case EvvanorExceptionType.NoAdminForGivenSentinelFoundInDatabase:
                            await dialogService.ShowMessage("notUsed");
                            throw new EvvanorException(EvvanorExceptionType.NoAdminForGivenSentinelFoundInDatabase);
                        case EvvanorExceptionType.ModuleReturnFailed:
                            await dialogService.ShowMessage("unableToReturnModules");
                            throw new EvvanorException(EvvanorExceptionType.ModuleReturnFailed);
                        case EvvanorExceptionType.UpdateFailed:
                            await dialogService.ShowMessage("queueMessageProcessingFailed");
                            throw new EvvanorException(EvvanorExceptionType.UpdateFailed);
                        // These key errors get no message of their own: break sends them to the
                        // same logging and retry prompt as unknown errors.
                        case EvvanorExceptionType.SentinelReadFailed:
                        case EvvanorExceptionType.SentinelDataCorruption:
                        case EvvanorExceptionType.SentinelEraseFailedDueToException:

                            break;
                    }
                    ExceptionHandler.Handle(e, "DOS(l h)");
                    // Declining here ends the loop and throws OperationFailed, even though the key
                    // may already have been erased on this attempt.
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "DeactivateOfflineServer");
                }
            throw new EvvanorException(EvvanorExceptionType.OperationFailed);
        }





    }
}
