/*
 * Runs administrator operations (login, admin and therapist maintenance, password changes,
 * data-file and module transfers, workout reports) against a main IServer and, when one was
 * attached at login, a second local IServer. LoginAdmin must run first: it stores the logged-in
 * Admin and registers SessionInfo objects in InstanceFactory, which later calls read back, the
 * main one without a key and the local one under "WS". Therapist methods send each request to the
 * main server, the local server or both, based on the therapist's IsLocalOnly flag and the
 * IsServerOnline and IsServerOffline properties. Every public operation wraps its work in a retry
 * loop. On failure it maps the exception to an EvvanorExceptionType, shows a dialog, and then
 * rethrows, shuts down, or asks whether to try again, throwing CommunicationError once the user
 * declines.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;

using Evvanor.Common;
using Evvanor.Common.Server;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;

using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppAdmin;

using Evvanor.VR.Shared.Utility;

using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.Business.Shared;

namespace Evvanor.VR.Business.AppAdmin
{
	/// <summary>
	/// Each public method follows one pattern. dr starts as DialogResponse.Retry so the body runs
	/// at least once, and success returns from inside the try. An exception thrown from within the
	/// catch leaves the method, because a catch does not catch its own throws. Any other failure is
	/// logged through ExceptionHandler.Handle, and the loop repeats only while the yes/no dialog's
	/// response equals Retry; after that, CommunicationError is thrown.
	/// </summary>
	public class AdminService : IAdminService
	{
		#region Private Fields
		/// <summary>
		/// Main server connection supplied by the caller; the version check at login and all
		/// non-local calls go through it.
		/// </summary>
		IServer server;
		/// <summary>
		/// Shows every message and the retry question; the loop in each method depends on the
		/// DialogResponse it returns.
		/// </summary>
		IDialogService dialogService;

		/// <summary>
		/// Null until LoginAdmin succeeds; LoginAdmin and RefreshAdmin are the only places that
		/// assign it, so methods that read its ID need a prior login.
		/// </summary>
		Admin _loggedInAdmin;
		#endregion Private Fields

		#region Constructors
		/// <summary>
		/// Stores both dependencies as given. No connection or login happens here, so LocalServer
		/// stays null and nothing is registered in InstanceFactory until LoginAdmin runs.
		/// </summary>
		public AdminService(IServer server, IDialogService dialogService)
		{
			this.server = server;
			this.dialogService = dialogService;
		}
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Read-only view of the admin stored by LoginAdmin or RefreshAdmin; null before login.
        /// </summary>
        public Admin LoggedInAdmin
        {
            get { return _loggedInAdmin; }
        }

        /// <summary>
        /// Reads the ServerTypes value registered in InstanceFactory on every access, so it
        /// reflects whatever type is registered at that moment. Only ConnectedTPS and
        /// LocalAsService count as online; TPS, Local and LocalForEditing all yield false.
        /// </summary>
        public bool IsServerOnline
        {
            get
            {
                var mainServerType = InstanceFactory.GetInstance<ServerTypes>();
                return (mainServerType == ServerTypes.ConnectedTPS || mainServerType == ServerTypes.LocalAsService);
            }
        }

        /// <summary>
        /// True whenever a local server is attached, regardless of the ServerTypes value. With
        /// ConnectedTPS and a local server, both this and IsServerOnline are true. Therapist
        /// methods use it to decide whether to repeat a change on LocalServer.
        /// </summary>
        public bool IsServerOffline
        {
            get { return LocalServer != null; }
        }

        /// <summary>
        /// LoginAdmin sets this when a local server is found and sets it back to null if attaching
        /// it fails; the public setter lets other code attach or detach one as well.
        /// </summary>
        public IServer LocalServer
        {
            get; set;
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Requires a prior login, since it passes the logged-in admin's ID and
        /// OfflineServerHardwareId; the returned string is whatever the main server sends back.
        /// </summary>
        public async Task<string> GetLocalServerDataFile()
        {
            DialogResponse dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
            {
                try
                {
                    return await server.GetLocalServerDataFileAsync(LoggedInAdmin.ID, LoggedInAdmin.OfflineServerHardwareId);
                }
                catch (Exception ex)
                {
                    // Maps the caught exception to an EvvanorExceptionType, with Unknown passed as
                    // the second argument.
                    var bEx = EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex, EvvanorExceptionType.Unknown);
                    switch (bEx)
                    {
                        case EvvanorExceptionType.InvalidSession:
                            // After Shutdown the switch breaks rather than throwing, so execution
                            // continues to the logging and retry prompt below; the same holds in
                            // every method with this case.
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            // A protocol mismatch in either direction ends the loop at once: the
                            // message is shown and a new EvvanorException of the same type leaves
                            // the method without a retry prompt.
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);
                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);
                    }
                
                    // Reached for every type not thrown above, including Unknown; the short label
                    // passed here only identifies the call in the log.
                    ExceptionHandler.Handle(ex, "GAD()");
                    // The third argument differs per method; the loop repeats only if the returned
                    // response equals Retry.
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "GetDataFile");
                }
            }


            // Reached only when the user declines a retry.
            throw new EvvanorException(EvvanorExceptionType.CommunicationError);
        }
        
        /// <summary>
        /// Computes the modules to return from the supplied data before contacting the server. The
        /// result of GetModulesToReturnFromSentinelData is turned into a string with ToString and
        /// sent along with the admin's ID and OfflineServerHardwareId.
        /// </summary>
        public async Task ReturnDeletedModulesToDistributor(string xDataUploadedToSentinel)
        {
            DialogResponse dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
            {
                try
                {
                    // The computation sits inside the try, so a failure here gets the same retry
                    // prompt as a server failure, and a retry recomputes it from the same input.
                    string modulesReturned = Common.Utility.LocalServerDatabaseManager.GetModulesToReturnFromSentinelData(xDataUploadedToSentinel).ToString();
                    await server.ReturnDeletedModulesToDistributorAsync(LoggedInAdmin.ID, modulesReturned, LoggedInAdmin.OfflineServerHardwareId);
                    return;
                }
                catch (Exception ex)
                {
                    var bEx = EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex, EvvanorExceptionType.Unknown);
                    // No exception type ends this loop early. InvalidSentinelKey only adds a
                    // message and then still falls through to logging and the retry prompt, and
                    // the session and protocol types get no message of their own.
                    if(bEx == EvvanorExceptionType.InvalidSentinelKey)
                    {
                        await dialogService.ShowMessage("invalidSentinelKey");
                    }

                    ExceptionHandler.Handle(ex, "RDMtD()");
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "ReturnDeletedModules");
                }
            }


            throw new EvvanorException(EvvanorExceptionType.CommunicationError);
        }
        
        /// <summary>
        /// Sends the changed admin with the main SessionInfo registered at login. It does not touch
        /// LoggedInAdmin, so RefreshAdmin is what brings the stored copy up to date.
        /// </summary>
        public async Task UpdateAdmin(Admin admin)
        {
			DialogResponse dr = DialogResponse.Retry;
			while(dr == DialogResponse.Retry)
			{
				try
				{
					await server.UpdateAdminAsync(admin, InstanceFactory.GetInstance<SessionInfo>());
					return;
				}
                catch (Exception ex)
                {
                    var bEx = EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex, EvvanorExceptionType.Unknown);
                    switch (bEx)
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);
                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);
                    }

                    // The admin is serialized into the log entry along with the label.
                    ExceptionHandler.Handle(ex, "CA(A a)", Serialization.SerializeToString<Admin>(admin));
					dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "UpdateAdmin");
				}
			}
				

			throw new EvvanorException(EvvanorExceptionType.CommunicationError);
		}

		/// <summary>
		/// Checks versions before logging in, then stores the admin and session state that later
		/// calls depend on, then tries to attach a local server. Only the steps up to the
		/// local-server lookup have to succeed for this method to return the admin.
		/// </summary>
		public async Task<Admin> LoginAdmin(string login, string password)
		{
            DialogResponse dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
            {
                try
                {
                    var sharedService = InstanceFactory.GetInstance<ISharedService>();
                    // The same fixed tag is passed twice: once converted by ConvertTagToVersion
                    // and once as a raw string, together with VRConsts.ProtocolVersion and the
                    // Admin user type.
                    var resp = await server.CheckAppVersionExAsync(Common.Utility.StaticHelpers.ConvertTagToVersion("2025.1"), VRConsts.ProtocolVersion, UserType.Admin.ToString(), "2025.1");
                    // The result goes to the shared service before the login call. If this throws,
                    // LoginAdminAsync is never called and the catch below handles it.
                    await sharedService.AnnounceVersionCheckResult(resp);

                    _loggedInAdmin = await server.LoginAdminAsync(login, password);
                    // Session for the main server, built from the returned admin's ID and
                    // SessionToken. Registering it without a key makes it the value
                    // GetInstance<SessionInfo>() returns in the other methods.
                    var mainSessionInfo = new SessionInfo(UserType.Admin, _loggedInAdmin.ID, "", _loggedInAdmin.SessionToken, VRConsts.ProtocolVersion, "");
                    InstanceFactory.RegisterInstance(mainSessionInfo);
                    InstanceFactory.RegisterInstance(_loggedInAdmin);
                    
                    var mainServerType = InstanceFactory.GetInstance<ServerTypes>();
                    // LocalAsService calls GetLocalhostLocalServer and every other type calls
                    // GetWindowsServiceServer, both with the argument 15. A null result leaves
                    // LocalServer unchanged and skips the block below.
                    var windowsService = (mainServerType == ServerTypes.LocalAsService) ? await sharedService.GetLocalhostLocalServer(15) : await sharedService.GetWindowsServiceServer(15);

                    if (windowsService != null)
                    {
                        try
                        {
                            // Assigned before the local login so the catch below can clear it;
                            // IsServerOffline is true from this point.
                            this.LocalServer = windowsService;
                            if (mainServerType == ServerTypes.ConnectedTPS || mainServerType == ServerTypes.LocalAsService)
                            {
                                // For ConnectedTPS and LocalAsService the local server gets its
                                // own login with the same credentials. That server and its session
                                // are registered under "WS" so local calls use them.
                                var wsAdmin = await windowsService.LoginAdminAsync(login, password);
                                InstanceFactory.RegisterInstance(windowsService, "WS");
                                InstanceFactory.RegisterInstance(new SessionInfo(UserType.Admin, wsAdmin.ID, "", wsAdmin.SessionToken, VRConsts.ProtocolVersion, ""), "WS");
                            }
                            else if (mainServerType == ServerTypes.TPS || mainServerType == ServerTypes.LocalForEditing || mainServerType == ServerTypes.Local)
                            {
                                // For TPS, LocalForEditing and Local, the "WS" key is pointed at
                                // the main server and main session, so code asking for the "WS"
                                // instances reaches the main server.
                                InstanceFactory.RegisterInstance(server, "WS");
                                InstanceFactory.RegisterInstance(mainSessionInfo, "WS");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure while attaching the local server is absorbed:
                            // LocalServer goes back to null and the login still returns the admin.
                            var noLocalWs = ex.ToString();
                            this.LocalServer = null;
                        }
                    }

                    return LoggedInAdmin;
                }
                catch (Exception ex)
                {
                    var bEx = EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex, EvvanorExceptionType.Unknown);
                    switch (bEx)
                    {
                        // The three credential-related types share one path: a message, then
                        // LoginFailed is thrown with no retry prompt.
                        case EvvanorExceptionType.AdminLoginInformationIncorrect:
                        case EvvanorExceptionType.AdminUsernameDoesNotExist:
                        case EvvanorExceptionType.LoginFailed:
                            dr = await dialogService.ShowMessage("InvalidLoginOrPassword");
                            throw new EvvanorException(EvvanorExceptionType.LoginFailed);

                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);
                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);
                    }

                    // Only the login name goes into the log entry; the password is not passed.
                    ExceptionHandler.Handle(ex, "LA(s l, s p)", login);
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "Login");
                }
            }

            throw new EvvanorException(EvvanorExceptionType.CommunicationError);
        }

		/// <summary>
		/// Fetches the current admin from the main server using the stored admin's ID and replaces
		/// the stored copy with it.
		/// </summary>
		public async Task<Admin> RefreshAdmin()
		{
			DialogResponse dr = DialogResponse.Retry;
			while(dr == DialogResponse.Retry)
			{
				try
				{
					// The throw below sits inside the try, so this loop's catch handles it like
					// any other failure.
					if(_loggedInAdmin == null)
					{
						dr = await dialogService.ShowMessage("Admin not logged in yet.");
						throw new EvvanorException(EvvanorExceptionType.AdminNotFound);
					}

					var admin = await server.GetAdminAsync(LoggedInAdmin.ID, InstanceFactory.GetInstance<SessionInfo>());

					// Assigns and returns in one step, so LoggedInAdmin and the returned value are
					// the same object.
					return _loggedInAdmin = admin;
				}
                catch (Exception ex)
                {
                    var bEx = EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex, EvvanorExceptionType.Unknown);
                    switch (bEx)
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);
                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);
                    }

                    ExceptionHandler.Handle(ex, "RA()");
					dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "Refresh");
				}
			}

			throw new EvvanorException(EvvanorExceptionType.CommunicationError);
		}
		
		/// <summary>
		/// Changes an admin password on the main server only, passing string.Empty as the third
		/// argument; adminID is taken as given and need not be the logged-in admin's.
		/// </summary>
		public async Task ChangeAdminPassword(string adminID, string password)
		{
			DialogResponse dr = DialogResponse.Retry;
			while(dr == DialogResponse.Retry)
			{
				try
				{
					await server.ChangeUserPasswordAsync(UserType.Admin, adminID, string.Empty, password, InstanceFactory.GetInstance<SessionInfo>());
					return;
				}
                catch (Exception ex)
                {
                    var bEx = EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex, EvvanorExceptionType.Unknown);
                    switch (bEx)
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);
                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);
                        // Reusing the old password gets its own message and is thrown, ending the
                        // loop without a retry prompt.
                        case EvvanorExceptionType.NewPasswordMatchesOld:
                            await dialogService.ShowMessage("newPasswordMatchesOldPassword");
                            throw new EvvanorException(EvvanorExceptionType.NewPasswordMatchesOld);
                    }

                    ExceptionHandler.Handle(ex, "CAP(s a)", adminID);
					dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "ChangePassword");
				}
			}

			throw new EvvanorException(EvvanorExceptionType.CommunicationError);
		}
		/// <summary>
		/// Creates the therapist on the main server and, when a local server is attached, again on
		/// that server with the "WS" session. A failure of either call goes to the same retry
		/// prompt, and a retry starts again with the main-server call.
		/// </summary>
		public async Task CreateTherapist(Therapist therapist)
		{
			DialogResponse dr = DialogResponse.Retry;
			while(dr == DialogResponse.Retry)
			{
				try
				{
					await server.CreateTherapistAsync(therapist, InstanceFactory.GetInstance<SessionInfo>());
                    if (IsServerOffline)
                    {
                        await LocalServer.CreateTherapistAsync(therapist, InstanceFactory.GetInstance<SessionInfo>("WS"));
                    }
					return;
				}
                catch (Exception ex)
                {
                    var bEx = EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex, EvvanorExceptionType.Unknown);
                    switch (bEx)
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);
                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);
                        // A login name already in use ends the loop with LoginInUse instead of
                        // prompting.
                        case EvvanorExceptionType.LoginInUse:
                            await dialogService.ShowMessage("loginInUse");
                            throw new EvvanorException(EvvanorExceptionType.LoginInUse);
                    }

                    ExceptionHandler.Handle(ex, "CT(T t)", Serialization.SerializeToString<Therapist>(therapist));
					dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "CreateTherapist");
				}
			}

			throw new EvvanorException(EvvanorExceptionType.CommunicationError);
		}

        /// <summary>
        /// Creates the therapist on the local server only, using the "WS" session.
        /// </summary>
        public async Task CreateLocalTherapist(Therapist therapist)
        {
            DialogResponse dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
            {
                try
                {
                    if (LocalServer != null)
                    {
                        await LocalServer.CreateTherapistAsync(therapist, InstanceFactory.GetInstance<SessionInfo>("WS"));
                        return;
                    }
                    // Without a local server this throws inside the try, so the user sees the
                    // generic retry prompt; a retry gets further only if LocalServer has been set
                    // in the meantime.
                    throw new InvalidOperationException();
                }
                catch (Exception ex)
                {
                    var bEx = EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex, EvvanorExceptionType.Unknown);
                    switch (bEx)
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);
                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);
                        case EvvanorExceptionType.LoginInUse:
                            await dialogService.ShowMessage("loginInUse");
                            throw new EvvanorException(EvvanorExceptionType.LoginInUse);
                    }

                    ExceptionHandler.Handle(ex, "CT(T t)", Serialization.SerializeToString<Therapist>(therapist));
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "CreateTherapist");
                }
            }

            throw new EvvanorException(EvvanorExceptionType.CommunicationError);
        }

        /// <summary>
        /// Routes by IsLocalOnly. Local-only therapists are updated on the local server alone.
        /// Others are updated on the main server and then, if a local server is attached, copied
        /// there with CreateOrUpdateLocalTherapistAsync.
        /// </summary>
        public async Task UpdateTherapist(Therapist therapist)
		{
			DialogResponse dr = DialogResponse.Retry;
			while(dr == DialogResponse.Retry)
			{
				try
				{
                    // Rejects requests the current connections cannot serve, for example a
                    // local-only therapist while LocalServer is null, or a shared therapist while
                    // the registered ServerTypes is TPS. The exception is caught below and leads
                    // to the retry prompt.
                    if ((therapist.IsLocalOnly && !IsServerOffline) || (!therapist.IsLocalOnly && !IsServerOnline))
                        throw new InvalidOperationException();

                    if (therapist.IsLocalOnly)
						await LocalServer.UpdateTherapistAsync(therapist, InstanceFactory.GetInstance<SessionInfo>("WS"));
					else
                    {
                        await server.UpdateTherapistAsync(therapist, InstanceFactory.GetInstance<SessionInfo>());
                        if (IsServerOffline)
                        {
                            // Instead of a session, the local call takes a hash from
                            // PasswordManager.CreateHash, with the therapist ID passed as both
                            // arguments.
                            await LocalServer.CreateOrUpdateLocalTherapistAsync(therapist, PasswordManager.CreateHash(therapist.ID, therapist.ID));
                        }
                    }
					return;
				}
                catch (Exception ex)
                {
                    var bEx = EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex, EvvanorExceptionType.Unknown);
                    switch (bEx)
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);
                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);
                        case EvvanorExceptionType.LoginInUse:
                            await dialogService.ShowMessage("loginInUse");
                            throw new EvvanorException(EvvanorExceptionType.LoginInUse);
                    }

                    ExceptionHandler.Handle(ex, "CT(T t)", Serialization.SerializeToString<Therapist>(therapist));
					dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "UpdateTherapist");
				}
			}
				

			throw new EvvanorException(EvvanorExceptionType.CommunicationError);
		}
        
        /// <summary>
        /// Returns the main server's therapists, extended with local-only therapists from the local
        /// server when IsServerOnline is true and a local server is attached. For example, 3 from
        /// the main server plus a local list of 5, of which 2 are IsLocalOnly, gives 5.
        /// </summary>
        public async Task<ObservableCollection<Therapist>> GetAllTherapists()
        {
            DialogResponse dr = DialogResponse.Retry;
            while (dr == DialogResponse.Retry)
            {
                try
                {
                    // The collection from the main server is both the return value and the list
                    // appended to, so it must be non-null.
                    var retval = await server.GetTherapistsAsync(_loggedInAdmin.ID, InstanceFactory.GetInstance<SessionInfo>());
                    if (IsServerOnline && LocalServer != null)
                    {
                        // Only IsLocalOnly entries from the local list are added; its other
                        // entries are left out.
                        foreach (var therapist in (await LocalServer.GetTherapistsAsync(_loggedInAdmin.ID, InstanceFactory.GetInstance<SessionInfo>("WS"))).Where(t => t.IsLocalOnly))
                        {
                            retval.Add(therapist);
                        }
                    }
                    return retval;
                }
                catch (Exception ex)
                {
                    var bEx = EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex, EvvanorExceptionType.Unknown);
                    switch (bEx)
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);
                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);
                    }

                    ExceptionHandler.Handle(ex, "GAT()");
					dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "GetAllTherapists");
				}
			}

			throw new EvvanorException(EvvanorExceptionType.CommunicationError);
		}
        
        /// <summary>
        /// Picks the server from the ID alone, via User.IsUserLocalOnly, since no Therapist object
        /// is available here.
        /// </summary>
        public async Task<Therapist> GetTherapist(string therapistId)
        {
			DialogResponse dr = DialogResponse.Retry;
			while(dr == DialogResponse.Retry)
			{
				try
				{
                    if (WebServicesClient.Server.User.IsUserLocalOnly(therapistId))
                    {
                        // A local-only ID with no local server attached throws inside the try and
                        // ends in the retry prompt.
                        if (IsServerOffline)
                            return await LocalServer.GetTherapistAsync(_loggedInAdmin.ID, therapistId, InstanceFactory.GetInstance<SessionInfo>("WS"));
                        else
                            throw new InvalidOperationException();
                    }
                    return await server.GetTherapistAsync(_loggedInAdmin.ID, therapistId, InstanceFactory.GetInstance<SessionInfo>());
				}
                catch (Exception ex)
                {
                    var bEx = EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex, EvvanorExceptionType.Unknown);
                    switch (bEx)
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);
                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);
                    }

                    ExceptionHandler.Handle(ex, "GT()");
					dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "GetTherapist");
				}
			}

			throw new EvvanorException(EvvanorExceptionType.CommunicationError);
		}
		
		/// <summary>
		/// Three routes. Local-only therapists change only on the local server. Others change on
		/// the main server when IsServerOnline is true, then on the local server if one is
		/// attached. Any other case throws InvalidOperationException into the retry prompt. The
		/// therapist's ID, AdminID and Password are sent as they stand.
		/// </summary>
		public async Task ChangeTherapistPassword(Therapist therapist)
		{
			DialogResponse dr = DialogResponse.Retry;
			while(dr == DialogResponse.Retry)
			{
				try
				{
                    if (therapist.IsLocalOnly)
                    {
                        if (IsServerOffline)
                            await LocalServer.ChangeUserPasswordAsync(UserType.Therapist, therapist.ID, therapist.AdminID, therapist.Password, InstanceFactory.GetInstance<SessionInfo>("WS"));
                        else
                            throw new InvalidOperationException();
                    }
                    else if (IsServerOnline)
                    {
                        await server.ChangeUserPasswordAsync(UserType.Therapist, therapist.ID, therapist.AdminID, therapist.Password, InstanceFactory.GetInstance<SessionInfo>());
                        if (IsServerOffline)
                            await LocalServer.ChangeUserPasswordAsync(UserType.Therapist, therapist.ID, therapist.AdminID, therapist.Password, InstanceFactory.GetInstance<SessionInfo>("WS"));
                    }
                    else
                        throw new InvalidOperationException();
                    return;
				}
                catch (Exception ex)
                {
                    var bEx = EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex, EvvanorExceptionType.Unknown);
                    switch (bEx)
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);
                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);
                        // NewPasswordMatchesOld ends the loop here as it does in
                        // ChangeAdminPassword.
                        case EvvanorExceptionType.NewPasswordMatchesOld:
                            await dialogService.ShowMessage("newPasswordMatchesOldPassword");
                            throw new EvvanorException(EvvanorExceptionType.NewPasswordMatchesOld);
                    }

                    ExceptionHandler.Handle(ex, "CTP(s t, s a, s p)");
					dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "ChangePassword");
				}
			}

			throw new EvvanorException(EvvanorExceptionType.CommunicationError);
		}
		
		/// <summary>
		/// Uses the same routing as ChangeTherapistPassword and removes by the logged-in admin's ID
		/// and the therapist's ID. A retry starts again with the first call of the chosen route.
		/// </summary>
		public async Task RemoveTherapist(Therapist therapist)
		{
			DialogResponse dr = DialogResponse.Retry;
			while(dr == DialogResponse.Retry)
			{
				try
				{
                    if (therapist.IsLocalOnly)
                    {
                        if (IsServerOffline)
                            await LocalServer.RemoveTherapistAsync(_loggedInAdmin.ID, therapist.ID, InstanceFactory.GetInstance<SessionInfo>("WS"));
                        else
                            throw new InvalidOperationException();
                    }
                    else if (IsServerOnline)
                    {
                        await server.RemoveTherapistAsync(_loggedInAdmin.ID, therapist.ID, InstanceFactory.GetInstance<SessionInfo>());
                        if (IsServerOffline)
                            await LocalServer.RemoveTherapistAsync(_loggedInAdmin.ID, therapist.ID, InstanceFactory.GetInstance<SessionInfo>("WS"));
                    }
                    else
                        throw new InvalidOperationException();
					return;
				}
                catch (Exception ex)
                {
                    var bEx = EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex, EvvanorExceptionType.Unknown);
                    switch (bEx)
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);
                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);
                    }

                    ExceptionHandler.Handle(ex, "RT(T t)", Serialization.SerializeToString<Therapist>(therapist));
					dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "RemoveTherapist");
				}
			}

			throw new EvvanorException(EvvanorExceptionType.CommunicationError);
		}

        #endregion Methods

        #region Workout Reporting


        /// <summary>
        /// Reads completed workouts between from and to from the local server only, with the "WS"
        /// session. It relies on LocalServer having been set, by LoginAdmin or through the setter.
        /// </summary>
        public async Task<ObservableCollection<WorkoutExportData>> GetWorkoutsCompleted(DateTime @from, DateTime to)
		{
			DialogResponse dr = DialogResponse.Retry;
			while(dr == DialogResponse.Retry)
			{
				try
				{
					return await LocalServer.GetWorkoutsCompletedAsync(LoggedInAdmin.ID, from, to, InstanceFactory.GetInstance<SessionInfo>("WS"));
				}
                catch (Exception ex)
                {
                    var bEx = EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex, EvvanorExceptionType.Unknown);
                    // Marks a failure that already got its own message, so the generic log entry
                    // and yes/no prompt are skipped.
                    bool handled = false;
                    switch (bEx)
                    {
                        case EvvanorExceptionType.InvalidSession:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.WorkoutDoesntExist:
                            // Here dr takes the plain message's response, so the loop repeats only
                            // if that response equals Retry; otherwise it falls through to
                            // CommunicationError.
                            dr = await dialogService.ShowMessage("workoutDoesntExist");
                            handled = true;
                            break;
                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);
                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);
                    }

                    if (!handled)
                    {
                        // Both dates go into the log in their default string form.
                        ExceptionHandler.Handle(ex, "GWC(d f, d t)", from.ToString(), to.ToString());
                        dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "GetWorkoutsCompleted");
                    }
                }
            }

			throw new EvvanorException(EvvanorExceptionType.CommunicationError);
		}


        #endregion Workout Reporting
        /// <summary>
        /// Holds the same session and protocol switch that each public method writes inline.
        /// InvalidSession shows a message and shuts down without throwing, and the two protocol
        /// types show a message and throw. Any other type returns without doing anything.
        /// </summary>
        private async Task HandleStandardSessionCheckFaults(EvvanorExceptionType type)
        {
            switch (type)
            {
                case EvvanorExceptionType.InvalidSession:
                    await dialogService.ShowMessage("invalidSession");
                    ServiceFaults.Shutdown();
                    break;
                case EvvanorExceptionType.ServerProtocolVersionTooLow:
                    await dialogService.ShowMessage("serverProtocolVersionTooLow");
                    throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);
                case EvvanorExceptionType.ClientProtocolVersionTooLow:
                    await dialogService.ShowMessage("clientProtocolVersionTooLow");
                    throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);
            }
        }
    }
}
