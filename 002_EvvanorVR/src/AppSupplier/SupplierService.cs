/*
 * Wraps the remote server calls a supplier client makes (login, its own account and password,
 * distributors, their notes, and exclusivities) in one shared failure policy. Login first runs a
 * version check and announces its result through the shared service. It then signs in and
 * registers a SessionInfo, which each of the other operations fetches from InstanceFactory and
 * sends along, so Login has to succeed before they can work. Every operation runs inside a
 * do/while loop: success returns at once, listed fault types show a message and end in an
 * EvvanorException, and any other failure is logged before the user is asked whether to try again.
 * Declining ends the call with a CancelledByUser exception rather than a default result.
 */
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts.AppSupplier;
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Business.Shared;

namespace Evvanor.VR.Business.AppSupplier
{
    /// <summary>
    /// The signed-in supplier lives in this instance's own field, not in InstanceFactory, so code
    /// that needs LoggedInSupplier must reach this same instance.
    /// </summary>
    public class SupplierService : ISupplierService
    {
        /// <summary>
        /// Both dependencies are assigned only by the two-argument constructor. Every operation
        /// below dereferences them: server for the remote call and dialogService for each message
        /// and retry question.
        /// </summary>
        private IServer server;
        private IDialogService dialogService; 
        /// <summary>
        /// Assigned only when LoginSupplierAsync returns and never cleared here, so it is null
        /// before the first Login. A later failed Login leaves the earlier supplier in place. The
        /// note methods read its ID inside their try blocks, so calling them before Login throws
        /// there and lands in the same catch as a server failure.
        /// </summary>
        private Supplier _loggedInSupplier;

        /// <summary>
        /// Leaves server and dialogService null and registers nothing with InstanceFactory. Both
        /// fields must be set before any operation is called.
        /// </summary>
        public SupplierService()
        {}

        /// <summary>
        /// Chains to the parameterless constructor, then stores both dependencies and registers
        /// this instance with InstanceFactory under ISupplierService.
        /// </summary>
        public SupplierService(IServer server, IDialogService dialogService) : this()
        {
            this.server = server;
            this.dialogService = dialogService;
            // Registration comes last, after both fields are assigned, so the instance is complete
            // by the time it is handed to the factory.
            InstanceFactory.RegisterInstance<ISupplierService>(this);
        }

        /// <summary>
        /// Read-only view of the signed-in supplier; it returns null until Login has succeeded.
        /// </summary>
        public Supplier LoggedInSupplier
        {
            get { return _loggedInSupplier; }
        }

        /// <summary>
        /// Returns the supplier the server signs in and leaves a SessionInfo registered for the
        /// other operations. All three credential-related fault types end as ReferenceDoesNotExist,
        /// so a caller cannot tell a wrong password from an unknown login or a stale session.
        /// Unlike the other operations, an invalid session here does not call
        /// ServiceFaults.Shutdown.
        /// </summary>
        public async Task<Supplier> Login(string login, string password)
        {
            // The Cancel start value never decides the loop: the while condition is reached only
            // through the catch block, which assigns dr before getting there. The initial value
            // only satisfies definite assignment.
            DialogResponse dr = DialogResponse.Cancel;

            do // this loop is nessecary to retry with an already retrieved server
            {
                try
                {
                    // Resolved on every attempt, so a retry uses whichever ISharedService is
                    // registered at that moment.
                    ISharedService sharedService = InstanceFactory.GetInstance<ISharedService>();
                    // The version check runs before the credentials are sent; if it throws, the
                    // login call is skipped and the failure goes through the same catch. The same
                    // tag literal appears twice, converted by StaticHelpers.ConvertTagToVersion
                    // for the first argument and passed raw as the last, so editing one leaves the
                    // other unchanged.
                    var versionCheckResult = await server.CheckAppVersionExAsync(StaticHelpers.ConvertTagToVersion("2025.1"), VRConsts.ProtocolVersion,
                                                                       UserType.Supplier.ToString(), "2025.1");
                    // Sign-in goes ahead afterwards whatever the result contains. Only an
                    // exception from the check or from this announcement stops it.
                    await sharedService.AnnounceVersionCheckResult(versionCheckResult);

                    // The field is assigned only if the server call returns. If it returns null,
                    // the next line throws inside the try and is handled like any other failure.
                    _loggedInSupplier = await server.LoginSupplierAsync(login, password);
                    // Builds the session from the returned supplier's ID and SessionToken, the
                    // supplier user type and the protocol constant, with the two remaining string
                    // fields left empty. The other operations fetch SessionInfo on each attempt,
                    // so whatever is registered at call time is what they send.
                    InstanceFactory.RegisterInstance(new SessionInfo(UserType.Supplier, _loggedInSupplier.ID, String.Empty, _loggedInSupplier.SessionToken, VRConsts.ProtocolVersion, ""));
                    return _loggedInSupplier;
                }
                catch (Exception ex)
                {
                    // Maps the caught exception to a fault type. Any type without a case below,
                    // whatever the mapping returns, falls out of the switch to logging and the
                    // retry question.
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex, EvvanorExceptionType.EvvanorGeneralFault))
                    {
                        // These three cases share one message and one outgoing type. The message
                        // is awaited before the throw, and nothing is logged or retried for them.
                        case EvvanorExceptionType.CredentialsRejected:
                        case EvvanorExceptionType.SessionInvalid:
                        case EvvanorExceptionType.ReferenceDoesNotExist:
                            dr = await dialogService.ShowMessage("InvalidLoginOrPassword", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ReferenceDoesNotExist);

                        // Both version mismatches end the call with a new EvvanorException
                        // carrying only the same type, so the caught exception itself does not
                        // reach the caller.
                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);

                    }
                    // Only failures without a case reach this point. The log gets a short tag and
                    // the login name, never the password.
                    ExceptionHandler.Handle(ex, "L(s l, s p)", login);
                    // Only a Yes answer repeats the whole attempt, version check included. Any
                    // other answer leaves the loop.
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "Login");
                }
            } while (dr == DialogResponse.Yes);

            // Reached only after the user declines a retry. It gives the caller a type distinct
            // from the server fault types above, so cancellation can be told apart from failure.
            throw new EvvanorException(EvvanorExceptionType.CancelledByUser);
        }

        /// <summary>
        /// Sends the edited supplier with the current session and returns nothing on success. The
        /// operations from here on follow one pattern and differ only in the remote call, the
        /// logged data and the extra fault cases they list.
        /// </summary>
        public async Task UpdateSupplier(Supplier s)
        {
            DialogResponse dr = DialogResponse.Cancel;
            do // this loop is nessecary to retry with an already retrieved server
            {
                try
                {
                    // SessionInfo is fetched inside the loop, so a retry picks up whatever session
                    // is registered by then.
                    await server.UpdateSupplierAsync(s, InstanceFactory.GetInstance<SessionInfo>());
                    return;
                }
                catch (Exception dbException)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(dbException, EvvanorExceptionType.EvvanorGeneralFault))
                    {
                        // break only leaves the switch. After the message and
                        // ServiceFaults.Shutdown(), the failure is still logged and the user is
                        // still asked whether to retry, and a Yes repeats the call.
                        case EvvanorExceptionType.SessionInvalid:
                            await dialogService.ShowMessage("invalidSession", string.Empty, true);
                            ServiceFaults.Shutdown();
                            break;

                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);

                    }
                    // The whole supplier is serialized into the log entry on each failed attempt,
                    // so a long retry series logs it once per attempt.
                    ExceptionHandler.Handle(dbException, "US(S s)", Serialization.SerializeToString(s));
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "UpdateSupplier");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.CancelledByUser);
        }

        /// <summary>
        /// Changes the password of the supplier with the given ID, passing an empty string as the
        /// third argument. Two extra fault cases, a login already in use and a new password equal
        /// to the old one, end the call with exceptions of the same type instead of offering a
        /// retry.
        /// </summary>
        public async Task ChangeSupplierPassword(string iD, string password)
        {
            DialogResponse dr = DialogResponse.Cancel;
            do // this loop is nessecary to retry with an already retrieved server
            {
                try
                {
                    // The user type is fixed to Supplier, so iD is sent to the server as a
                    // supplier's ID.
                    await server.ChangeUserPasswordAsync(UserType.Supplier, iD,
                          string.Empty, password, InstanceFactory.GetInstance<SessionInfo>());
                    return;
                }
                catch (Exception dbException)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(dbException, EvvanorExceptionType.EvvanorGeneralFault))
                    {
                        case EvvanorExceptionType.SessionInvalid:
                            await dialogService.ShowMessage("invalidSession", string.Empty, true);
                            ServiceFaults.Shutdown();
                            break;

                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);
                        case EvvanorExceptionType.UserWithLoginExists:
                            await dialogService.ShowMessage("loginInUse", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.UserWithLoginExists);

                        case EvvanorExceptionType.NewPasswordMatchesOldPassword:
                            await dialogService.ShowMessage("newPasswordMatchesOldPassword", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.NewPasswordMatchesOldPassword);
                    }
                    // Only iD is logged; the new password is kept out of the log entry.
                    ExceptionHandler.Handle(dbException, "CSP(s i, s p)", iD);
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "ChangePassword");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.CancelledByUser);
        }

        /// <summary>
        /// Creates a distributor under the current session. UserWithLoginExists is an extra
        /// terminal case here, shown as "loginInUse". Other unlisted failures log the serialized
        /// distributor and offer a retry.
        /// </summary>
        public async Task CreateDistributor(Distributor d)
        {
            DialogResponse dr = DialogResponse.Cancel;

            do // this loop is nessecary to retry with an already retrieved server
            {
                try
                {
                    await server.CreateDistributorAsync(d, InstanceFactory.GetInstance<SessionInfo>());
                    return;
                }
                catch (Exception dbException)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(dbException, EvvanorExceptionType.EvvanorGeneralFault))
                    {
                        case EvvanorExceptionType.SessionInvalid:
                            await dialogService.ShowMessage("invalidSession", string.Empty, true);
                            ServiceFaults.Shutdown();
                            break;

                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);

                        case EvvanorExceptionType.UserWithLoginExists:
                            await dialogService.ShowMessage("loginInUse", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.UserWithLoginExists);

                    }
                    ExceptionHandler.Handle(dbException, "CD(D d)", Serialization.SerializeToString(d));
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "CreateDistributor");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.CancelledByUser);
        }

        /// <summary>
        /// Returns whatever the server call returns, unchanged. Country and module go to the server
        /// as given, and both are logged on failure.
        /// </summary>
        public async Task<ObservableCollection<Exclusivity>> CheckExclusivity(string country, string module)
        {
            DialogResponse dr = DialogResponse.Cancel;
            do // this loop is nessecary to retry with an already retrieved server
            {
                try
                {
                    return await server.CheckExclusivityAsync(country, module, InstanceFactory.GetInstance<SessionInfo>());
                }
                catch (Exception dbException)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(dbException, EvvanorExceptionType.EvvanorGeneralFault))
                    {
                        case EvvanorExceptionType.SessionInvalid:
                            await dialogService.ShowMessage("invalidSession", string.Empty, true);
                            ServiceFaults.Shutdown();
                            break;

                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);

                    }
                    ExceptionHandler.Handle(dbException, "CE(s c, s m)", country, module);
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "CheckExclusivity");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.CancelledByUser);
        }

        /// <summary>
        /// Unlike the distributor methods, the exclusivity is passed to the logger as the object
        /// itself, not serialized to a string first.
        /// </summary>
        public async Task CreateOrUpdateExclusivity(Exclusivity e)
        {
            DialogResponse dr = DialogResponse.Cancel;

            do // this loop is nessecary to retry with an already retrieved server
            {
                try
                {
                    await server.CreateOrUpdateExclusivityAsync(e, InstanceFactory.GetInstance<SessionInfo>());
                    return;
                }
                catch (Exception dbException)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(dbException, EvvanorExceptionType.EvvanorGeneralFault))
                    {
                        case EvvanorExceptionType.SessionInvalid:
                            await dialogService.ShowMessage("invalidSession", string.Empty, true);
                            ServiceFaults.Shutdown();
                            break;

                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);

                    }
                    ExceptionHandler.Handle(dbException, "COUE(E e)", e);
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "CreateOrUpdateExclusivity");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.CancelledByUser);
        }

        /// <summary>
        /// Sends the whole exclusivity for removal. Its fault handling and logging match
        /// CreateOrUpdateExclusivity, so only the two version cases and the invalid session are
        /// treated specially.
        /// </summary>
        public async Task RemoveExclusivity(Exclusivity e)
        {
            DialogResponse dr = DialogResponse.Cancel;
            do // this loop is nessecary to retry with an already retrieved server
            {
                try
                {
                    await server.RemoveExclusivityAsync(e, InstanceFactory.GetInstance<SessionInfo>());
                    return;
                }
                catch (Exception dbException)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(dbException, EvvanorExceptionType.EvvanorGeneralFault))
                    {
                        case EvvanorExceptionType.SessionInvalid:
                            await dialogService.ShowMessage("invalidSession", string.Empty, true);
                            ServiceFaults.Shutdown();
                            break;

                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);

                    }
                    ExceptionHandler.Handle(dbException, "RE(E e)", e);
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "RemoveExclusivity");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.CancelledByUser);
        }

        /// <summary>
        /// Sends nothing but the session, so the result depends on the session registered by Login.
        /// A failure logs only a tag, since there are no arguments.
        /// </summary>
        public async Task<ObservableCollection<Distributor>> GetDistributors()
        {
            DialogResponse dr = DialogResponse.Cancel;

            do // this loop is nessecary to retry with an already retrieved server
            {
                try
                {
                    return await server.GetDistributorsAsync(InstanceFactory.GetInstance<SessionInfo>());
                }
                catch (Exception dbException)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(dbException, EvvanorExceptionType.EvvanorGeneralFault))
                    {
                        case EvvanorExceptionType.SessionInvalid:
                            await dialogService.ShowMessage("invalidSession", string.Empty, true);
                            ServiceFaults.Shutdown();
                            break;

                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);

                    }
                    ExceptionHandler.Handle(dbException, "GD()");
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "GetDistributors");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.CancelledByUser);
        }

        /// <summary>
        /// Fetches one distributor by ID and returns the server's object as is. The same three
        /// fault cases as the other read operations apply.
        /// </summary>
        public async Task<Distributor> GetDistributor(string distributorId)
        {
            DialogResponse dr = DialogResponse.Cancel;

            do // this loop is nessecary to retry with an already retrieved server
            {
                try
                {
                    return await server.GetDistributorAsync(distributorId, InstanceFactory.GetInstance<SessionInfo>());
                }
                catch (Exception dbException)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(dbException, EvvanorExceptionType.EvvanorGeneralFault))
                    {
                        case EvvanorExceptionType.SessionInvalid:
                            await dialogService.ShowMessage("invalidSession", string.Empty, true);
                            ServiceFaults.Shutdown();
                            break;

                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);

                    }
                    ExceptionHandler.Handle(dbException, "GD(s d)");
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "GetDistributor");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.CancelledByUser);
        }

        /// <summary>
        /// Sends the edited distributor. Unlike CreateDistributor, there is no UserWithLoginExists
        /// case, so that fault, if the server raises it, is logged and offered for retry like any
        /// unlisted failure.
        /// </summary>
        public async Task UpdateDistributor(Distributor d)
        {
            DialogResponse dr = DialogResponse.Cancel;
            do // this loop is nessecary to retry with an already retrieved server
            {
                try
                {
                    await server.UpdateDistributorAsync(d, InstanceFactory.GetInstance<SessionInfo>());
                    return;
                }
                catch (Exception dbException)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(dbException, EvvanorExceptionType.EvvanorGeneralFault))
                    {
                        case EvvanorExceptionType.SessionInvalid:
                            await dialogService.ShowMessage("invalidSession", string.Empty, true);
                            ServiceFaults.Shutdown();
                            break;

                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);

                    }
                    ExceptionHandler.Handle(dbException, "CD(D d)", Serialization.SerializeToString(d));
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "UpdateDistributor");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.CancelledByUser);
        }

        /// <summary>
        /// Stores a note on the pair of signed-in supplier and distributor. The body is serialized
        /// for the Distributor user type. The Created timestamp goes separately in ticks, which is
        /// the value RemoveDistributorNote later sends to name the note. LoggedInSupplier must be
        /// set by Login first.
        /// </summary>
        public async Task CommitDistributorNote(string distributorId, Note note)
        {
            DialogResponse dr = DialogResponse.Cancel;

            do // this loop is nessecary to retry with an already retrieved server
            {
                try
                {
                    // Arguments are evaluated left to right inside the try, so a null note or a
                    // missing supplier throws here and goes through the catch below.
                    await server.CommitNoteAsync(note.GetSerializedNote(UserType.Distributor), note.Created.Ticks, LoggedInSupplier.ID,
                                                 UserType.Supplier, distributorId, UserType.Distributor, InstanceFactory.GetInstance<SessionInfo>());
                    return;
                }
                catch (Exception dbException)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(dbException, EvvanorExceptionType.EvvanorGeneralFault))
                    {
                        case EvvanorExceptionType.SessionInvalid:
                            await dialogService.ShowMessage("invalidSession", string.Empty, true);
                            ServiceFaults.Shutdown();
                            break;

                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);

                    }
                    ExceptionHandler.Handle(dbException, "CDN(s d, N n)", distributorId, Serialization.SerializeToString(note));
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "CommitNote");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.CancelledByUser);
        }

        /// <summary>
        /// Names the note to the server only by its Created ticks, plus the supplier and
        /// distributor IDs and their user types; the note's text is not sent. On failure, however,
        /// the whole serialized note is logged.
        /// </summary>
        public async Task RemoveDistributorNote(string distributorId, Note note)
        {
            DialogResponse dr = DialogResponse.Cancel;
            do // this loop is nessecary to retry with an already retrieved server
            {
                try
                {
                    // The tick value must equal the one sent by CommitDistributorNote, so the
                    // note's Created value must not change between commit and removal.
                    await server.RemoveNoteAsync(note.Created.Ticks, LoggedInSupplier.ID,
                                                 UserType.Supplier, distributorId, UserType.Distributor, InstanceFactory.GetInstance<SessionInfo>());
                    return;
                }
                catch (Exception dbException)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(dbException, EvvanorExceptionType.EvvanorGeneralFault))
                    {
                        case EvvanorExceptionType.SessionInvalid:
                            await dialogService.ShowMessage("invalidSession", string.Empty, true);
                            ServiceFaults.Shutdown();
                            break;

                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);

                    }
                    ExceptionHandler.Handle(dbException, "RDN(s d, N n)", distributorId, Serialization.SerializeToString(note));
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "RemoveNote");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.CancelledByUser);
        }

        /// <summary>
        /// Fetches the notes for the signed-in supplier and the given distributor as strings and
        /// turns each back into a Note. They are read as Distributor notes, the same user type
        /// CommitDistributorNote serializes them with.
        /// </summary>
        public async Task<ObservableCollection<Note>> GetDistributorNotes(string distributorId)
        {
            DialogResponse dr = DialogResponse.Cancel;
            do // this loop is nessecary to retry with an already retrieved server
            {
                try
                {
                    ObservableCollection<string> serializedNotes = await server.GetNotesAsync(LoggedInSupplier.ID,
                                                                                     UserType.Supplier, distributorId, UserType.Distributor, InstanceFactory.GetInstance<SessionInfo>());
                    // A new collection is filled in server order; an empty server list yields an
                    // empty collection. If any string fails to deserialize, the exception is
                    // caught below like a server fault, the partly filled result is dropped, and a
                    // retry fetches everything again.
                    ObservableCollection<Note> result = new ObservableCollection<Note>();
                    foreach (string s in serializedNotes)
                    {
                        result.Add(Note.DeserializeNote(s, UserType.Distributor));
                    }

                    return result;
                }
                catch (Exception dbException)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(dbException, EvvanorExceptionType.EvvanorGeneralFault))
                    {
                        case EvvanorExceptionType.SessionInvalid:
                            await dialogService.ShowMessage("invalidSession", string.Empty, true);
                            ServiceFaults.Shutdown();
                            break;

                        case EvvanorExceptionType.ServerProtocolVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);

                        case EvvanorExceptionType.ClientProtocolVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow", string.Empty, true);
                            throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);

                    }
                    // Only the distributor ID is logged, since the notes themselves were not
                    // obtained.
                    ExceptionHandler.Handle(dbException, "GDN(s d)", distributorId);
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "GetNotes");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.CancelledByUser);
        }

    }
}
