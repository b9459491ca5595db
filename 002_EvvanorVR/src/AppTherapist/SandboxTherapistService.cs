/*
 * Serves the therapist and user service contracts from an in-memory TherapistSandbox instead of
 * from remote data calls. It still uses the real main server, and an optional companion server,
 * for app version checks and for the admin subscription. The login path runs RegisterRealServers
 * first. InitializeSandbox then fetches the subscription, builds the sandbox, copies its therapist
 * into LoggedInTherapist and registers session and admin objects with InstanceFactory. Most other
 * members dereference TherapistSandbox or LoggedInTherapist, so they need that sequence to have
 * run. Nearly every data call is wrapped in RetryHandler.Do or DoAsync with a short signature and
 * parameter strings for its fault description, and operations with no sandbox counterpart either
 * return an empty result quietly or show a notice and throw.
 */
using Evvanor.Common;
using Evvanor.Common.Server;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Business.Sandbox;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Evvanor.VR.Business.AppTherapist
{
    /// <summary>
    /// Implements both service interfaces over one sandbox. The login methods set the properties
    /// and the rest of the class reads them, with no locking. The order RegisterRealServers,
    /// InitializeSandbox, then data calls is what keeps TherapistSandbox and LoggedInTherapist
    /// non-null when other methods read them.
    /// </summary>
    public class SandboxTherapistService : ITherapistService, IUserService
    {
        /// <summary>
        /// Used for every user-facing message here, including messages shown from fault handlers.
        /// It is also passed into RetryHandler and supplies the language id the sandbox is built
        /// with.
        /// </summary>
        IDialogService dialogService;

        /// <summary>
        /// Set only in the constructor. It is the server asked for the app version check and for
        /// the admin subscription in InitializeSandbox and RefreshAdmin.
        /// </summary>
        public IServer MainServer { get; private set; }
        /// <summary>
        /// Stays null unless RegisterRealServers finds a local server, the main server type counts
        /// as online, and the local server passes the version check. The admin refresh and sandbox
        /// registration steps skip the companion while this is null.
        /// </summary>
        public IServer CompanionServer { get; private set; }
        /// <summary>
        /// Copied from TherapistSandbox after InitializeSandbox and after each RefreshAdmin. Login
        /// returns it as is, and many methods read its ID, AdminID or Superior, so it is null until
        /// initialization.
        /// </summary>
        public Therapist LoggedInTherapist { get; private set; }
        //sandbox-only parameters
        public bool IsServerOnline { get; private set; }
        /// <summary>
        /// RegisterRealServers clears both flags at the start of each attempt. After a successful
        /// pass it sets IsServerOnline true and this one false; nothing in this class sets this
        /// flag true.
        /// </summary>
        public bool IsServerOffline { get; private set; }
        /// <summary>
        /// Holds the patients, workouts, plans, notes, research and other data the methods below
        /// read and write. It is created in InitializeSandbox on a worker thread and is null before
        /// that.
        /// </summary>
        public TherapistSandbox TherapistSandbox { get; private set; }

        #region Constructor
        /// <summary>
        /// Only stores its arguments. No server contact or sandbox creation happens here, so
        /// callers must still run the login sequence before any data method.
        /// </summary>
        public SandboxTherapistService(IServer server, IDialogService dialogService)
        {
            this.dialogService = dialogService;
            MainServer = server;
        }

        /// <summary>
        /// Static so other code can show the same sandbox notice with only a dialog service. It
        /// passes the message key, the optional caption and true to ShowMessage and returns that
        /// task.
        /// </summary>
        public static Task NotAvailableInSandboxModeInfo(IDialogService dialogService, string caption = "")
        {
            return dialogService.ShowMessage("operationIsNotPossibleInSandboxMode", caption, true);
        }
        #endregion

        #region Login
        /// <summary>
        /// Checks the main server's app version, registers servers under the "WS" key in
        /// InstanceFactory and tries to adopt a local server as CompanionServer. The whole body
        /// runs inside RetryHandler.DoAsync, so any repeated attempt starts again from the flag
        /// reset.
        /// </summary>
        public async Task RegisterRealServers()
        {
            await RetryHandler.DoAsync(
                //main action
                async () =>
                {
                    //reset online/offline checks
                    IsServerOnline = false;
                    // Both flags are cleared first. While an attempt is running, or if it stops
                    // before the end, neither flag reports the server as online.
                    IsServerOffline = false;

                    // An exception here ends the attempt before any registration, so a version
                    // mismatch on the main server leaves InstanceFactory untouched.
                    // Protocol-version fault types are then turned into messages by
                    // HandleStandardServerCheckFaults.
                    await TherapistServiceHelpers.CheckAppVersion(MainServer);

                    // The server type comes from InstanceFactory, not from MainServer, so it must
                    // already be registered there when this method runs.
                    ServerTypes mainServerType = InstanceFactory.GetInstance<ServerTypes>();
                    // When the configured type is local, the main server itself is also registered
                    // under "WS". A passing companion server is registered under the same key
                    // later in this pass.
                    if (TherapistServiceHelpers.IsServerLocal(mainServerType))
                        InstanceFactory.RegisterInstance(MainServer, "WS");

                    // get local server
                    IServer localServer = await TherapistServiceHelpers.GetLocalServer(mainServerType);
                    // if local server is not null...
                    if (localServer != null)
                        if (TherapistServiceHelpers.IsServerOnline(mainServerType))
                        {
                            // check app version
                            try
                            {
                                // A companion server that fails its version check is dropped
                                // quietly. The empty catch skips both the assignment and the
                                // registration, so CompanionServer keeps its previous value and
                                // the main login continues.
                                await TherapistServiceHelpers.CheckAppVersion(localServer);

                                // localServer passed the check
                                CompanionServer = localServer;
                                // Registered under "WS" after the main server's possible
                                // registration above. When both happen in one pass, this call
                                // comes second.
                                InstanceFactory.RegisterInstance(CompanionServer, "WS");
                            }
                            catch
                            {
                            }
                        }

                    //reset online/offline checks
                    IsServerOnline = true;
                    // Reached only when every step above has completed, so IsServerOnline turns
                    // true only after a full pass without an escaping exception.
                    IsServerOffline = false;
                },
                //dialog service
                dialogService,
                //function description
                nameof(RegisterRealServers),
                //interpreter-friendly signature
                $"RRS()",
                //function params to be included in function description
                new List<string>(),
                //special fault handling
                ExtraFaultHandling: async (type, dialog) =>
                {
                    // Only the two protocol-version fault types become a message and a thrown
                    // exception here. Every other type reaches the false return and is left to
                    // RetryHandler's own handling.
                    await HandleStandardServerCheckFaults(type);
                    return false;
                });
        }

        /// <summary>
        /// Builds the sandbox for one admin. It fetches that admin's subscription XML from the main
        /// server, constructs TherapistSandbox with it and the dialog language, copies the
        /// logged-in therapist and registers session and admin objects. CompanionServer is read at
        /// the end, so whatever RegisterRealServers set by then decides whether the companion also
        /// gets the registrations.
        /// </summary>
        public async Task InitializeSandbox(string adminId)
        {
            await RetryHandler.DoAsync(
                //main action
                async () =>
                {
                    // The protocol version is sent with the request. A version fault or an
                    // unknown-user fault from this call is handled by the ExtraFaultHandling
                    // below.
                    string xSubscription = await MainServer.GetAdminSubscriptionAsync(adminId, VRConsts.ProtocolVersion);
                    // Construction is pushed to the thread pool with Task.Run and awaited, so the
                    // calling context waits for the build without running it itself. The property
                    // is assigned inside that lambda.
                    await Task.Run(() => TherapistSandbox = new TherapistSandbox(adminId, xSubscription, dialogService.LanguageId));
                    // Read only after the awaited build, so LoggedInTherapist is copied from the
                    // finished sandbox.
                    LoggedInTherapist = TherapistSandbox.LoggedInTherapist;

                    // Depends on LoggedInTherapist from the previous line, because the session
                    // info it registers is built from that therapist's ID, AdminID and
                    // SessionToken.
                    await RegisterSandboxForRealServers();
                },
                //dialog service
                dialogService,
                //function description
                nameof(InitializeSandbox),
                //interpreter-friendly signature
                $"IS(s a)",
                //function params
                new List<string>() { adminId },
                //special fault handling
                ExtraFaultHandling: async (type, dialog) =>
                {
                    // Protocol-version faults are checked first. The unknown-user check below runs
                    // only when the type is neither of those.
                    await HandleStandardServerCheckFaults(type);
                    // An unknown admin id gets the same login-or-password message as a wrong
                    // password. It then ends with a fresh exception of that type instead of a
                    // false return.
                    if (type == EvvanorExceptionType.UserDoesntExist)
                    {
                        await dialogService.ShowMessage("InvalidLoginOrPassword", "", true);
                        throw new EvvanorException(EvvanorExceptionType.UserDoesntExist);
                    }
                    return false;
                });
        }

        /// <summary>
        /// Sends the admin id and password to the main server. The call returns nothing, so a wrong
        /// password shows up only as a fault of type LoginOrPasswordIncorrect. Only adminId goes
        /// into the description list; the password is in neither that list nor the signature
        /// string.
        /// </summary>
        public async Task CheckAdminPassword(string adminId, string password)
        {
            await RetryHandler.DoAsync(
                async () =>
                {
                    await MainServer.CheckAdminPasswordAsync(adminId, password, VRConsts.ProtocolVersion);
                },
                //dialog service
                dialogService,
                //function description
                nameof(CheckAdminPassword),
                //interpreter-friendly signature
                $"CAP(s a, s p)",
                //function params
                new List<string>() { adminId },
                //special fault handling
                ExtraFaultHandling: async (type, dialog) =>
                {
                    // Uses the same protocol-version handling as the login steps above: it throws
                    // for those two types and returns for the rest.
                    await HandleStandardServerCheckFaults(type);
                    // A wrong password shows the shared login message and is rethrown as a new
                    // exception of the same type.
                    if (type == EvvanorExceptionType.LoginOrPasswordIncorrect)
                    {
                        await dialogService.ShowMessage("InvalidLoginOrPassword", "", true);
                        throw new EvvanorException(EvvanorExceptionType.LoginOrPasswordIncorrect);
                    }
                    return false;
                });
        }

        /// <summary>
        /// Re-fetches the admin's subscription from the main server, re-registers the admin with
        /// InstanceFactory, pushes it into the sandbox and re-reads LoggedInTherapist. It starts
        /// from TherapistSandbox.Admin, so InitializeSandbox must have run first.
        /// </summary>
        public async Task RefreshAdmin()
        {
            await RetryHandler.DoAsync(
                //main action
                async () =>
                {
                    Admin admin = TherapistSandbox.Admin;
                    // The fresh subscription XML is written onto the admin object before any
                    // registration, so every registration below sees the updated value.
                    admin.xSubscription = await MainServer.GetAdminSubscriptionAsync(admin.ID, VRConsts.ProtocolVersion);
                    // The admin is registered once under the default key and, when the configured
                    // server type is local, again under "WS".
                    InstanceFactory.RegisterInstance(admin);
                    if (TherapistServiceHelpers.IsServerLocal(InstanceFactory.GetInstance<ServerTypes>()))
                        InstanceFactory.RegisterInstance(admin, "WS");

                    // The sandbox is refreshed from the updated admin, and only then is
                    // LoggedInTherapist re-read. This way a change in the subscription reaches the
                    // therapist object that other methods use.
                    TherapistSandbox.RefreshAdmin(admin);
                    LoggedInTherapist = TherapistSandbox.LoggedInTherapist;

                    // try refreshing the companion server
                    if (CompanionServer != null)
                        try
                        {
                            // The companion step takes TherapistSandbox.Admin again, asks the
                            // companion server for that admin's subscription and registers it
                            // under "WS". Any failure here is swallowed, so the main refresh still
                            // completes.
                            Admin localAdmin = TherapistSandbox.Admin;
                            localAdmin.xSubscription = await CompanionServer.GetAdminSubscriptionAsync(localAdmin.ID, VRConsts.ProtocolVersion);
                            InstanceFactory.RegisterInstance(localAdmin, "WS");
                        }
                        catch
                        { }
                },
                //dialog service
                dialogService,
                //function description
                nameof(RefreshAdmin),
                //interpreter-friendly signature
                $"RA()",
                //function params to be included in function description
                new List<string>(),
                //special fault handling
                ExtraFaultHandling: async (type, dialog) =>
                {
                    // Only the two protocol-version types are escalated; every other fault type
                    // returns false.
                    await HandleStandardServerCheckFaults(type);
                    return false;
                });
        }

        /// <summary>
        /// No check happens here. The login and password arguments are not read, and the result is
        /// the therapist set by InitializeSandbox, or null if it has not run.
        /// </summary>
        public Task<Therapist> Login(string login, string password)
        {
            return Task.FromResult(LoggedInTherapist);
        }

        /// <summary>
        /// Runs the sandbox password check for the logged-in therapist through RetryHandler.Do. The
        /// description key is "EnterPassword" and the parameter list is empty, so the password is
        /// not recorded.
        /// </summary>
        public async Task<bool> CheckTherapistPassword(string password)
        {
            return await RetryHandler.Do(
                //main action
                () => TherapistSandbox.CheckTherapistPassword(LoggedInTherapist.ID, password),
                //dialog service
                dialogService,
                //function description
                "EnterPassword",
                //interpreter-friendly signature
                $"CTP(s p)",
                //function params to be included in function description
                new List<string>()
                );
        }
        #endregion

        #region Admin
        /// <summary>
        /// Activity logs have no sandbox version. The silent call shows nothing, and an empty
        /// collection is returned so callers get no rows rather than an exception.
        /// </summary>
        public async Task<ObservableCollection<ActivityLogMessage>> GetActivityLog(UserType performer, string userId, DateTime from, DateTime to)
        {
            await FunctionIsNotAvailableInSandboxMode(nameof(GetActivityLog), true);
            return new ObservableCollection<ActivityLogMessage>();
        }

        /// <summary>
        /// Gives the same silent empty result as the overload above; the date range is not used.
        /// </summary>
        public async Task<ObservableCollection<ActivityLogMessage>> GetActivityLog(DateTime from, DateTime to)
        {
            await FunctionIsNotAvailableInSandboxMode(nameof(GetActivityLog), true);
            return new ObservableCollection<ActivityLogMessage>();
        }
        #endregion

        #region Therapists and Patients
        /// <summary>
        /// The lambda is an assignment expression, and its value is the assigned int. One call
        /// therefore both stores the sandbox's day count on LoggedInTherapist.Superior and returns
        /// it.
        /// </summary>
        public async Task<int> GetAdminHomeSubscriptionDaysLeft()
        {
            return await RetryHandler.Do(
                //main action
                () => LoggedInTherapist.Superior.HomeSubscriptionDaysLeft = TherapistSandbox.GetAdminHomeSubscriptionDaysLeft(),
                //dialog service
                dialogService,
                //function description
                "GetHomeTherapyDays",
                //interpreter-friendly signature
                $"GAHSDL()"
                );
        }

        /// <summary>
        /// Writes the current LoggedInTherapist object back into the sandbox. It takes no argument,
        /// so callers change that object first and then call this.
        /// </summary>
        public async Task UpdateTherapist()
        {
            await RetryHandler.Do(
                //main action
                () => TherapistSandbox.UpdateTherapist(LoggedInTherapist),
                //dialog service
                dialogService,
                //function description
                nameof(UpdateTherapist),
                //interpreter-friendly signature
                $"UT()"
                );
        }

        /// <summary>
        /// Only TherapistID and the password reach the sandbox. adminID is used only in the fault
        /// description list, and the password is left out of that list.
        /// </summary>
        public async Task ChangeTherapistPassword(string TherapistID, string adminID, string password)
        {
            await RetryHandler.Do(
                //main action
                () => TherapistSandbox.ChangeTherapistPassword(TherapistID, password),
                //dialog service
                dialogService,
                //function description
                "ChangePassword",
                //interpreter-friendly signature
                $"CTP(s t, s a, s p)",
                //function params to be included in function description
                new List<string>() { TherapistID, adminID },
                //extra faults
                ExtraFaultHandling: async (type, dialog) =>
                {
                    // A new password equal to the old one is reported with its own message and
                    // then rethrown as a fresh exception of that type. Any other fault type is
                    // left to RetryHandler.
                    if (type == EvvanorExceptionType.NewPasswordMatchesOldPassword)
                    {
                        await dialogService.ShowMessage("newPasswordMatchesOldPassword", "", true);
                        throw new EvvanorException(EvvanorExceptionType.NewPasswordMatchesOldPassword);
                    }
                    return false;
                });
        }

        /// <summary>
        /// Wraps the sandbox list in a new ObservableCollection on each call, so every caller gets
        /// its own collection.
        /// </summary>
        public async Task<ObservableCollection<Therapist>> GetAllTherapists()
        {
            return await RetryHandler.Do(
                //main action
                () => new ObservableCollection<Therapist>(TherapistSandbox.GetAllTherapists()),
                //dialog service
                dialogService,
                //function description
                nameof(GetAllTherapists),
                //interpreter-friendly signature
                $"GAT()"
                );
        }

        /// <summary>
        /// The patient is serialized into the description list as the arguments are built.
        /// assignedTherapistID is passed to the sandbox unchanged.
        /// </summary>
        public async Task UpdatePatient(Patient patient, string assignedTherapistID)
        {
            await RetryHandler.Do(
                //main action
                () => TherapistSandbox.UpdatePatient(patient, assignedTherapistID),
                //dialog service
                dialogService,
                //function description
                nameof(UpdatePatient),
                //interpreter-friendly signature
                $"UP(P p, s a)",
                //function params to be included in function description
                new List<string> { patient.SerializeToString(), assignedTherapistID }
                );
        }

        /// <summary>
        /// serverType has no effect on the sandbox and appears only in the description list. A
        /// login already in use ends with a message and a rethrown exception.
        /// </summary>
        public async Task CreatePatient(Patient patient, ServerTypes serverType, string assignedTherapistID)
        {
            await RetryHandler.Do(
                //main action
                () => TherapistSandbox.CreatePatient(patient, assignedTherapistID),
                //dialog service
                dialogService,
                //function description
                nameof(CreatePatient),
                //interpreter-friendly signature
                $"CP(p p, s s, s a)",
                //function params to be included in function description
                new List<string> { patient.SerializeToString(), serverType.ToString(), assignedTherapistID },
                //special fault handling
                ExtraFaultHandling: async (type, dialog) =>
                {
                    if (type == EvvanorExceptionType.LoginAlreadyInUse)
                    {
                        // Uses the dialog passed to the handler rather than the field, unlike most
                        // handlers in this class.
                        await dialog.ShowMessage("loginInUse", "", true);
                        throw new EvvanorException(EvvanorExceptionType.LoginAlreadyInUse);
                    }
                    return false;
                });
        }

        /// <summary>
        /// The agreements are copied into a List with ToList before the sandbox call, so later
        /// additions or removals in the ObservableCollection do not change the list the sandbox
        /// received. The agreements are left out of the description list.
        /// </summary>
        public async Task CreatePatientWithAgreements(Patient patient, ServerTypes serverType, string assignedTherapistID, ObservableCollection<AgreementAcceptanceInfo> agreementAcceptanceInfos)
        {
            await RetryHandler.Do(
                //main action
                () => TherapistSandbox.CreatePatientWithAgreements(patient, assignedTherapistID, agreementAcceptanceInfos.ToList()),
                //dialog service
                dialogService,
                //function description
                nameof(CreatePatientWithAgreements),
                //interpreter-friendly signature
                $"CPWA(p p, s s, s a, oc<aai> aai)",
                //function params to be included in function description
                new List<string> { patient.SerializeToString(), serverType.ToString(), assignedTherapistID },
                //special fault handling
                ExtraFaultHandling: async (type, dialog) =>
                {
                    if (type == EvvanorExceptionType.LoginAlreadyInUse)
                    {
                        await dialog.ShowMessage("loginInUse", "", true);
                        throw new EvvanorException(EvvanorExceptionType.LoginAlreadyInUse);
                    }
                    return false;
                }
                );
        }

        /// <summary>
        /// Only patients are handled: their agreements are copied to a list and delivered by
        /// patient ID. For any other user type the action throws the not-available exception inside
        /// RetryHandler, without the notice the other not-available paths show.
        /// </summary>
        public async Task DeliverAgreement(User user, IEnumerable<AgreementAcceptanceInfo> agreements)
        {
            await RetryHandler.Do(
                //main action
                () =>
                {
                    if (user is Patient patient)
                    {
                        TherapistSandbox.DeliverPatientAgreements(patient.ID, agreements.ToList());
                    }
                    else // therapist
                        throw FunctionIsNotAvailableInSandboxModeException();
                },
                //dialog service
                dialogService,
                //function description
                nameof(DeliverAgreement),
                //interpreter-friendly signature
                $"DA(u u, ie<aai> a)",
                //function params to be included in function description
                new List<string> { user.SerializeToString() }
                );
        }

        /// <summary>
        /// Silent, so nothing is shown and the method completes normally without touching the
        /// sandbox. The result does not tell callers that nothing was stored.
        /// </summary>
        public async Task CommitLocalPatient(Patient patient, PatientLight patientLight)
        {
            await FunctionIsNotAvailableInSandboxMode(nameof(CommitLocalPatient), true);
        }

        /// <summary>
        /// Returns whatever the sandbox holds for the id; faults go to RetryHandler with no extra
        /// handling.
        /// </summary>
        public async Task<Patient> GetPatient(string patientID)
        {
            return await RetryHandler.Do(
                //main action
                () => TherapistSandbox.GetPatient(patientID),
                //dialog service
                dialogService,
                //function description
                nameof(GetPatient),
                //interpreter-friendly signature
                $"GP(s p)",
                //function params to be included in function description
                new List<string> { patientID }
                );
        }

        /// <summary>
        /// Follows the same pattern as GetPatient, but for the PatientLight form.
        /// </summary>
        public async Task<PatientLight> GetPatientLight(string patientID)
        {
            return await RetryHandler.Do(
                //main action
                () => TherapistSandbox.GetPatientLight(patientID),
                //dialog service
                dialogService,
                //function description
                nameof(GetPatientLight),
                //interpreter-friendly signature
                $"GPL(s p)",
                //function params to be included in function description
                new List<string> { patientID }
                );
        }

        /// <summary>
        /// The empty therapistID default and the false suspension flag go straight to the sandbox,
        /// which decides what an empty id selects. Both values appear in the description list.
        /// </summary>
        public async Task<ObservableCollection<PatientLight>> GetPatientLights(string therapistID = "", bool includeSuspendedAccounts = false)
        {
            return await RetryHandler.Do(
                //main action
                () => new ObservableCollection<PatientLight>(TherapistSandbox.GetPatientLights(therapistID, includeSuspendedAccounts)),
                //dialog service
                dialogService,
                //function description
                nameof(GetPatientLights),
                //interpreter-friendly signature
                $"GPL(s t, b i)",
                //function params to be included in function description
                new List<string> { therapistID, includeSuspendedAccounts.ToString() }
                );
        }

        /// <summary>
        /// Works as an upsert. The note is edited first and committed as new only when the sandbox
        /// throws EntityDoesntExistSandboxException; any other exception goes on to RetryHandler.
        /// </summary>
        public async Task CommitNote(string patientID, Note note)
        {
            await RetryHandler.Do(
                //main action
                () =>
                {
                    try
                    {
                        TherapistSandbox.EditNote(patientID, note);
                    }
                    catch (EntityDoesntExistSandboxException)
                    {
                        TherapistSandbox.CommitNote(patientID, note);
                    }
                },
                //dialog service
                dialogService,
                //function description
                nameof(CommitNote),
                //interpreter-friendly signature
                $"CN(s p, n n)",
                //function params to be included in function description
                new List<string> { patientID, note.SerializeToString() }
                );
        }

        /// <summary>
        /// Passes the whole note to the sandbox for removal and records it serialized in the
        /// description.
        /// </summary>
        public async Task RemoveNote(string patientID, Note note)
        {
            await RetryHandler.Do(
                //main action
                () => TherapistSandbox.RemoveNote(patientID, note),
                //dialog service
                dialogService,
                //function description
                nameof(RemoveNote),
                //interpreter-friendly signature
                $"RN(s p, n n)",
                //function params to be included in function description
                new List<string> { patientID, note.SerializeToString() }
                );
        }

        /// <summary>
        /// Sorted newest first by LastUpdate before wrapping. For notes updated at 09:00 and 11:00
        /// on the same day, the 11:00 note comes first.
        /// </summary>
        public async Task<ObservableCollection<Note>> GetNotes(string patientID)
        {
            return await RetryHandler.Do(
                //main action
                () => new ObservableCollection<Note>(TherapistSandbox.GetNotes(patientID).OrderByDescending(n => n.LastUpdate).ToList()),
                //dialog service
                dialogService,
                //function description
                nameof(GetNotes),
                //interpreter-friendly signature
                $"GN(s p)",
                //function params to be included in function description
                new List<string> { patientID }
                );
        }

        /// <summary>
        /// Only patientID and state reach the sandbox; adminID is kept for the description list.
        /// </summary>
        public async Task SetPatientSuspension(string adminID, string patientID, bool state)
        {
            await RetryHandler.Do(
                //main action
                () => TherapistSandbox.SetPatientSuspension(patientID, state),
                //dialog service
                dialogService,
                //function description
                nameof(SetPatientSuspension),
                //interpreter-friendly signature
                $"SPS(s a, s p, b s)",
                //function params to be included in function description
                new List<string> { adminID, patientID, state.ToString() }
                );
        }

        /// <summary>
        /// Shows the sandbox notice, since this call is not silent, and then throws
        /// FunctionNotAvailableInSandboxModeException from the returned task.
        /// </summary>
        public async Task AssignSmartcardToPatient(string patientID)
        {
            await FunctionIsNotAvailableInSandboxMode("assignSmartcardToPatient");
            throw FunctionIsNotAvailableInSandboxModeException();
        }

        /// <summary>
        /// Uses the same notice-then-throw pattern, so no PatientLight is returned.
        /// </summary>
        public async Task<PatientLight> CreateConnectionAdminToPatient(string patientLogin, string patientPassword, string assignedTherapistID)
        {
            await FunctionIsNotAvailableInSandboxMode(nameof(CreateConnectionAdminToPatient));
            throw FunctionIsNotAvailableInSandboxModeException();
        }

        /// <summary>
        /// The description key is "GetAssignedTherapist", not the method name.
        /// </summary>
        public async Task<string> GetPatientAssignedTherapistId(string patientId)
        {
            return await RetryHandler.Do(
                //main action
                () => TherapistSandbox.GetPatientAssignedTherapistId(patientId),
                //dialog service
                dialogService,
                //function description
                "GetAssignedTherapist",
                //interpreter-friendly signature
                $"GPAT(s p)",
                //function params to be included in function description
                new List<string> { patientId });
        }

        /// <summary>
        /// The whole patient object goes to the sandbox with the new password, and the password is
        /// not in the description list. A repeated password is shown and rethrown as in
        /// ChangeTherapistPassword.
        /// </summary>
        public async Task ChangePatientPassword(Patient patient, string newPassword)
        {
            await RetryHandler.Do(
                //main action
                () => TherapistSandbox.ChangePatientPassword(patient, newPassword),
                //dialog service
                dialogService,
                //function description
                "ChangePassword",
                //interpreter-friendly signature
                $"CPP(p p, s n)",
                //function params to be included in function description
                new List<string> { patient.SerializeToString() },
                //extra faults
                ExtraFaultHandling: async (type, dialog) =>
                {
                    if (type == EvvanorExceptionType.NewPasswordMatchesOldPassword)
                    {
                        await dialogService.ShowMessage("newPasswordMatchesOldPassword", "", true);
                        throw new EvvanorException(EvvanorExceptionType.NewPasswordMatchesOldPassword);
                    }
                    return false;
                });
        }

        /// <summary>
        /// Uses the notice-then-throw pattern; neither login is read.
        /// </summary>
        public async Task ChangePatientLogin(string offlinePatientLogin, string onlinePatientLogin)
        {
            await FunctionIsNotAvailableInSandboxMode(nameof(ChangePatientLogin));
            throw FunctionIsNotAvailableInSandboxModeException();
        }

        /// <summary>
        /// Uses the notice-then-throw pattern, so no reservation answer is returned.
        /// </summary>
        public async Task<bool> CheckPatientLoginReservation(string patientLogin)
        {
            await FunctionIsNotAvailableInSandboxMode(nameof(CheckPatientLoginReservation));
            throw FunctionIsNotAvailableInSandboxModeException();
        }
        #endregion

        #region Results, Analysis Results, Workouts
        /// <summary>
        /// Loads each statistic whose resource is still missing, one at a time. A null filter is
        /// replaced by one that accepts every statistic, and only statistics passing both that
        /// filter and NeedsLoadingResources are fetched through GetResource and applied. With three
        /// statistics, two of which need resources and one of those rejected by the filter, one
        /// fetch is made.
        /// </summary>
        public async Task UpdateMissingResourcesInTherapeuticTaskResults(TherapeuticTaskResults therapeuticTaskResults, string patientId, Func<Statistic, bool> additionalStatisticFilter = null)
        {
            if (additionalStatisticFilter == null)
                additionalStatisticFilter = stat => true;

            // Where is lazy, so the filter and NeedsLoadingResources are evaluated as the loop
            // advances, after any earlier ApplyResource call has run.
            foreach (Statistic statisticWithMissingSources in therapeuticTaskResults.Statistics.Where(additionalStatisticFilter).Where(stat => stat.NeedsLoadingResources))
            {
                // Each fetch is awaited before the next one begins, so resources load in sequence.
                // An exception that escapes stops the loop and leaves the earlier statistics
                // already updated.
                XElement xResource = await GetResource(patientId, therapeuticTaskResults.WorkoutId, statisticWithMissingSources.ResourceId);
                statisticWithMissingSources.ApplyResource(xResource);
            }
        }

        /// <summary>
        /// SingleOrDefault gives null when no statistic needs a movie and throws
        /// InvalidOperationException when more than one does. When exactly one does,
        /// GetMovieResource is called, which here shows the sandbox notice and throws, so MoviePath
        /// is not set.
        /// </summary>
        public async Task UpdateMissingMovieInTherapeuticTaskResults(TherapeuticTaskResults therapeuticTaskResults, string patientId)
        {
            Statistic statisticWithMovieSource = therapeuticTaskResults.Statistics.SingleOrDefault(stat => stat.NeedsLoadingMovie);
            if (statisticWithMovieSource != null)
                statisticWithMovieSource.MoviePath = await GetMovieResource(patientId, therapeuticTaskResults.WorkoutId, statisticWithMovieSource.ResourceId);
        }

        /// <summary>
        /// Unlike the resource path, the skeleton is read straight from the sandbox, without
        /// RetryHandler or Unzip, and handed to ParseSkeleton. The work is synchronous and a
        /// completed task is returned. The null-conditional call skips everything when no statistic
        /// needs a skeleton, and SingleOrDefault throws when more than one does.
        /// </summary>
        public Task UpdateMissingSkeletonInTherapeuticTaskResults(TherapeuticTaskResults therapeuticTaskResults, string patientId)
        {
            Statistic statisticWithSkeletonSource = therapeuticTaskResults.Statistics.SingleOrDefault(stat => stat.NeedsLoadingSkeleton);
            statisticWithSkeletonSource?.ParseSkeleton(TherapistSandbox.GetResource(patientId, therapeuticTaskResults.WorkoutId, statisticWithSkeletonSource.ResourceId));

            return Task.CompletedTask;
        }

        /// <summary>
        /// A workout without results XML is first reloaded from the sandbox. TimePlanned is the
        /// value passed as the workout id, both here and to the removal below.
        /// </summary>
        public async Task RemoveWorkout(string patientID, Workout workout)
        {
            if (string.IsNullOrEmpty(workout.xResults))
            {
                workout = await GetPatientWorkout(patientID, workout.TimePlanned);
            }

            // Research workouts are never removed here. A message is shown and the method returns
            // normally, so callers get no exception for the refusal.
            if (workout.IsResearchWorkout)
            {
                await dialogService.ShowMessage("researchWorkoutsCantBeRemoved", String.Empty, true);
                return;
            }

            // Removal is keyed by patientID and TimePlanned, and workout.ToString is what the
            // description list records.
            await RetryHandler.Do(
                //main action
                () => TherapistSandbox.RemoveWorkout(patientID, workout.TimePlanned),
                //dialog service
                dialogService,
                //function description
                nameof(RemoveWorkout),
                //interpreter-friendly signature
                $"RW(s p, l w)",
                //function params to be included in function description
                new List<string> { patientID, workout.ToString() }
                );
        }

        /// <summary>
        /// Synchronous and does not use the sandbox: the helper works from the workout and
        /// LoggedInTherapist alone.
        /// </summary>
        public PatientPanelInstance GetPatientPanelInstance(Workout workout)
        {
            return TherapistServiceHelpers.GetPatientPanelInstance(workout, LoggedInTherapist);
        }

        /// <summary>
        /// The whole list goes through the private commitWorkouts loop inside one RetryHandler
        /// call. The serialized list and patientId form the description.
        /// </summary>
        public async Task CommitWorkouts(ObservableCollection<Workout> workouts, string patientId)
        {
            await RetryHandler.Do(
                //main action
                () => commitWorkouts(workouts, patientId),
                //dialog service
                dialogService,
                //function description
                nameof(CommitWorkouts),
                //interpreter-friendly signature
                signature: $"CW(OC<W> w, s p)",
                //function params to be included in function description
                paramsForFunctionDescription: new List<string> { workouts.SerializeToString(), patientId }
                );
        }

        /// <summary>
        /// Unpacks TherapeuticTaskResults into the long overload, and argument positions matter.
        /// TaskTimeStarted.Ticks fills the taskId parameter, TimeStarted.Ticks fills
        /// therapeuticTaskStartTime and TimeTo.Ticks fills therapeuticTaskTimeFinished, so
        /// reordering these arguments changes which time is stored as which without any compile
        /// error.
        /// </summary>
        public async Task<XElement> CommitAnalysisResults(ObservableCollection<ObservableCollection<string>> results, XElement xMetadata, string patientId, TherapeuticTaskResults therapeuticTaskResults, int categoryId)
        {
            return await CommitAnalysisResults(
                results, xMetadata, patientId,
                therapeuticTaskResults.WorkoutId,
                therapeuticTaskResults.TaskTimeStarted.Ticks,
                therapeuticTaskResults.TimeStarted.Ticks,
                therapeuticTaskResults.TimeTo.Ticks,
                therapeuticTaskResults.TherapeuticTask.Config,
                therapeuticTaskResults.TherapeuticTask.Id,
                therapeuticTaskResults.TherapeuticTask.ControlModeId,
                therapeuticTaskResults.TherapeuticTask.HardwareType,
                therapeuticTaskResults.TherapeuticTask.LevelID,
                categoryId,
                therapeuticTaskResults.WorkoutReport.Workout.ResearchId,
                therapeuticTaskResults.WorkoutReport.Workout.ResearchExecutionIndex
                );
        }

        /// <summary>
        /// Converts the nested ObservableCollections to List&lt;List&lt;string&gt;&gt;, so two rows
        /// of three strings become two lists of three. It passes the hardware type as its string
        /// name and returns the sandbox's XElement. The description list carries only the first
        /// eight values and leaves out the finish time, control mode, hardware, level, category and
        /// research values.
        /// </summary>
        public async Task<XElement> CommitAnalysisResults(ObservableCollection<ObservableCollection<string>> results, XElement xMetadata, string patientId, long workoutId, long taskId, long therapeuticTaskStartTime, long therapeuticTaskTimeFinished, string configId, int therapeuticTaskId, int controlModeId, HardwareType hardwareType, string levelId, int categoryId, long researchId = 0, int researchExecutionIndex = 0)
        {
            return await RetryHandler.Do(
                //main action
                () =>
                {
                    // The query copies each inner collection with ToList, so the sandbox gets
                    // lists separate from the observable ones.
                    List<List<string>> resultsList = (from r in results select r.ToList()).ToList();
                    return TherapistSandbox.CommitAnalysisResults(
                        resultsList, xMetadata, patientId, workoutId, taskId, therapeuticTaskStartTime, therapeuticTaskTimeFinished, configId, therapeuticTaskId, controlModeId, hardwareType.ToString(), levelId, categoryId, researchId, researchExecutionIndex
                        );
                },
                //dialog service
                dialogService,
                //function description
                nameof(CommitAnalysisResults),
                //interpreter-friendly signature
                signature: $"CAR(OC r, xe xm, s p, l w, l t, l ttst, s cid, i ttid)",
                //function params to be included in function description
                paramsForFunctionDescription: new List<string> { results.SerializeToString(), xMetadata.ToString(), patientId, workoutId.ToString(), taskId.ToString(), therapeuticTaskStartTime.ToString(), configId, therapeuticTaskId.ToString() }
                );
        }

        /// <summary>
        /// Widens the start of the query range to a whole day: dtFrom is cut to midnight with Date,
        /// so 14:30 becomes 00:00 of that day, and dtTo goes through
        /// StaticHelpers.GetLastMomentOfDay. The helper that builds the workout days still receives
        /// the original dtFrom and dtTo, together with the notes.
        /// </summary>
        public async Task<ObservableCollection<WorkoutDay>> GetPatientWorkoutDays(string patientID, ObservableCollection<Note> notes, DateTime dtFrom, DateTime dtTo)
        {
            return await RetryHandler.Do(() =>
            {
                DateTime from = dtFrom.Date;
                DateTime to = StaticHelpers.GetLastMomentOfDay(dtTo);

                return TherapistServiceHelpers.CreateWorkoutDays(new ObservableCollection<Workout>(TherapistSandbox.GetWorkoutsFromTo(patientID, from, to)), dtFrom, dtTo, notes);
            },
            dialogService,
            nameof(GetPatientWorkoutDays),
            $"GPWD(s p, OC<N> n, D d, D d)",
            new List<string> { patientID, notes.SerializeToString(), dtFrom.ToString(), dtTo.ToString() }
                );
        }

        /// <summary>
        /// Unlike GetPatientWorkoutDays, this passes the bounds to the sandbox unchanged, so a
        /// dtFrom of 14:30 keeps that time of day.
        /// </summary>
        public async Task<ObservableCollection<Workout>> GetPatientWorkoutsFromTo(string patientID, DateTime dtFrom, DateTime dtTo)
        {
            return await RetryHandler.Do(
                //main action
                () => new ObservableCollection<Workout>(TherapistSandbox.GetWorkoutsFromTo(patientID, dtFrom, dtTo)),
                //dialog service
                dialogService,
                //function description
                nameof(GetPatientWorkoutsFromTo),
                //interpreter-friendly signature
                $"GPWFT(s p, D d, D d)",
                //function params to be included in function description
                new List<string> { patientID, dtFrom.ToString(), dtTo.ToString() }
                );
        }

        /// <summary>
        /// A missing workout shows the workoutDoesntExist message, and the handler then returns
        /// true instead of throwing. Other fault types return false to RetryHandler.
        /// </summary>
        public async Task<Workout> GetPatientWorkout(string patientID, long workoutID)
        {
            return await RetryHandler.Do(
                //main action
                () => TherapistSandbox.GetPatientWorkout(patientID, workoutID),
                //dialog service
                dialogService,
                //function description
                nameof(GetPatientWorkout),
                //interpreter-friendly signature
                $"GPW(s p, l w)",
                //function params to be included in function description
                new List<string> { patientID, workoutID.ToString() },
                //extra faults
                ExtraFaultHandling: async (type, dialog) =>
                {
                    if (type == EvvanorExceptionType.WorkoutDoesntExist)
                    {
                        await dialogService.ShowMessage("workoutDoesntExist", "", true);
                        return true;
                    }
                    return false;
                });
        }

        /// <summary>
        /// Workout export has no sandbox version. The call is silent, so an empty collection comes
        /// back with no notice.
        /// </summary>
        public async Task<ObservableCollection<WorkoutExportData>> GetWorkoutsCompleted(DateTime from, DateTime to)
        {
            await FunctionIsNotAvailableInSandboxMode("workoutExport", true);
            return new ObservableCollection<WorkoutExportData>();
        }
        #endregion

        #region Training Preparation
        /// <summary>
        /// Both ids go straight to the sandbox, and a new ObservableCollection wraps the result on
        /// each call.
        /// </summary>
        public async Task<ObservableCollection<WorkoutTemplate>> GetWorkoutTemplates(string adminId, string therapistId)
        {
            return await RetryHandler.Do(
                //main action
                () => new ObservableCollection<WorkoutTemplate>(TherapistSandbox.GetWorkoutTemplates(adminId, therapistId)),
                //dialog service
                dialogService,
                //function description
                nameof(GetWorkoutTemplates),
                //interpreter-friendly signature
                $"GWT(s a, s t)",
                //function params to be included in function description
                new List<string> { adminId, therapistId }
                );
        }

        /// <summary>
        /// An upsert that returns an id. An existing template is edited and its own Id returned;
        /// only EntityDoesntExistSandboxException switches to creating it, and then the id comes
        /// from the sandbox. serverType is recorded in the description only.
        /// </summary>
        public async Task<int> CommitWorkoutTemplate(WorkoutTemplate workoutTemplate, string adminId, string therapistId, ServerTypes serverType = ServerTypes.Remote)
        {
            return await RetryHandler.Do(
                //main action
                () =>
                {
                    try
                    {
                        TherapistSandbox.EditWorkoutTemplate(workoutTemplate, adminId, therapistId);
                        return workoutTemplate.Id;
                    }
                    catch (EntityDoesntExistSandboxException)
                    {
                        return TherapistSandbox.CommitWorkoutTemplate(workoutTemplate, adminId, therapistId);
                    }
                },
                //dialog service
                dialogService,
                //function description
                nameof(CommitWorkoutTemplate),
                //interpreter-friendly signature
                $"CWT(WT w, s a, s t, st st)",
                //function params to be included in function description
                new List<string> { workoutTemplate.SerializeToString(), adminId, therapistId, serverType.ToString() }
                );
        }

        /// <summary>
        /// workoutTemplateID goes through SerializeToString for the description list, while the
        /// other numeric ids in this class use ToString.
        /// </summary>
        public async Task RemoveWorkoutTemplate(long workoutTemplateID, string adminId, string therapistId)
        {
            await RetryHandler.Do(
                //main action
                () => TherapistSandbox.RemoveWorkoutTemplate(workoutTemplateID, adminId, therapistId),
                //dialog service
                dialogService,
                //function description
                nameof(RemoveWorkoutTemplate),
                //interpreter-friendly signature
                $"RWT(l w, s a, s t)",
                //function params to be included in function description
                new List<string> { workoutTemplateID.SerializeToString(), adminId, therapistId }
                );
        }

        /// <summary>
        /// The same upsert as CommitWorkoutTemplate: an edit returns trainingPlan.ID, and a missing
        /// plan is committed and the sandbox's id returned.
        /// </summary>
        public async Task<int> CommitTrainingPlan(TrainingPlan trainingPlan, string adminId, string therapistId, ServerTypes serverType = ServerTypes.Remote)
        {
            return await RetryHandler.Do(
                //main action
                () =>
                {
                    try
                    {
                        TherapistSandbox.EditTrainingPlan(trainingPlan, adminId, therapistId);
                        return trainingPlan.ID;
                    }
                    catch (EntityDoesntExistSandboxException)
                    {
                        return TherapistSandbox.CommitTrainingPlan(trainingPlan, adminId, therapistId);
                    }
                },
                //dialog service
                dialogService,
                //function description
                nameof(CommitTrainingPlan),
                //interpreter-friendly signature
                $"CTP(TP t, s a, s t, st st)",
                //function params to be included in function description
                new List<string> { trainingPlan.SerializeToString(), adminId, therapistId, serverType.ToString() }
                );
        }

        /// <summary>
        /// Builds the workouts for a plan and commits them in one RetryHandler call. The helper
        /// gets an unspecified instance id for serverToUse, the logged-in therapist's ID and
        /// AdminID, the start date and the seven weekday flags; its workouts are then upserted one
        /// by one.
        /// </summary>
        public async Task AssignTrainingPlan(TrainingPlan trainingPlan, string patientId, DateTime startDate, bool monday, bool tuesday, bool wednesday, bool thursday, bool friday, bool saturday, bool sunday, ServerTypes serverToUse)
        {
            await RetryHandler.Do(
                //main action
                () =>
                {
                    Guid instanceId = PatientPanelInstance.GetUnspecifiedInstanceId(serverToUse);
                    ObservableCollection<Workout> workouts = TherapistServiceHelpers.CreateWorkoutsForTrainingPlan(trainingPlan, instanceId, LoggedInTherapist.ID, LoggedInTherapist.AdminID, startDate, monday, tuesday, wednesday, thursday, friday, saturday, sunday);

                    // commit workouts
                    commitWorkouts(workouts, patientId);
                },
                //dialog service
                dialogService,
                //function description
                nameof(AssignTrainingPlan),
                //interpreter-friendly signature
                $"ATP(TP t, s p, G p, D s, b m, b t, b w, b t, b f, b s, b s)",
                //function params to be included in function description
                new List<string> { trainingPlan.SerializeToString(), patientId, startDate.ToString(), serverToUse.ToString() }
                );
        }

        /// <summary>
        /// The int id and both owner ids go straight to the sandbox, with no extra fault handling.
        /// </summary>
        public async Task<TrainingPlan> GetTrainingPlan(int trainingPlanID, string adminId, string therapistId)
        {
            return await RetryHandler.Do(
                //main action
                () => TherapistSandbox.GetTrainingPlan(trainingPlanID, adminId, therapistId),
                //dialog service
                dialogService,
                //function description
                nameof(GetTrainingPlan),
                //interpreter-friendly signature
                $"GTP(i t, s a, s t)",
                //function params to be included in function description
                new List<string> { trainingPlanID.ToString(), adminId, therapistId }
                );
        }

        /// <summary>
        /// Wraps the sandbox's plans for the admin and therapist in a new collection on each call.
        /// </summary>
        public async Task<ObservableCollection<TrainingPlan>> GetTrainingPlans(string adminId, string therapistId)
        {
            return await RetryHandler.Do(
                //main action
                () => new ObservableCollection<TrainingPlan>(TherapistSandbox.GetTrainingPlans(adminId, therapistId)),
                //dialog service
                dialogService,
                //function description
                nameof(GetTrainingPlans),
                //interpreter-friendly signature
                $"GTP(s a, s t)",
                //function params to be included in function description
                new List<string> { adminId, therapistId }
                );
        }

        /// <summary>
        /// Removes by int id and the two owner ids; faults go to RetryHandler unchanged.
        /// </summary>
        public async Task RemoveTrainingPlan(int trainingPlanID, string adminId, string therapistId)
        {
            await RetryHandler.Do(
                //main action
                () => TherapistSandbox.RemoveTrainingPlan(trainingPlanID, adminId, therapistId),
                //dialog service
                dialogService,
                //function description
                nameof(RemoveTrainingPlan),
                //interpreter-friendly signature
                $"RTP(i t, s a, s t)",
                //function params to be included in function description
                new List<string> { trainingPlanID.ToString(), adminId, therapistId }
                );
        }

        /// <summary>
        /// Does not touch the sandbox. The helper decides the categories, and the result maps each
        /// int key to a list of ints. The description list holds only the segment id and the device
        /// name.
        /// </summary>
        public async Task<Dictionary<int, List<int>>> GetTherapeuticTaskCategories(WorkoutSegment segment, Device device, List<Module> allowedModules, ICollection<TherapeuticTaskTypes> allowedTaskTypes)
        {
            return await RetryHandler.Do(
                //main action
                () => TherapistServiceHelpers.GetTherapeuticTaskCategories(segment, device, allowedModules, allowedTaskTypes),
                //dialog service
                dialogService,
                //function description
                "GetTaskCategories",
                //interpreter-friendly signature
                $"GTTC(ws s, D d, l<m> am, ic<ttt> att)",
                //function params to be included in function description
                new List<string> { segment.Id.ToString(), device.Name }
                );
        }
        #endregion

        #region Smart flags
        /// <summary>
        /// Passes the patient id and dismissal time to the sandbox and records both, the time as
        /// ToString, in the description list.
        /// </summary>
        public async Task DismissFlag(string patientId, DateTime timeOfDismissing)
        {
            await RetryHandler.Do(
                //main action
                () => TherapistSandbox.DismissFlag(patientId, timeOfDismissing),
                //dialog service
                dialogService,
                //function description
                nameof(DismissFlag),
                //interpreter-friendly signature
                $"DF(l p, dt tod)",
                //function params to be included in function description
                new List<string> { patientId, timeOfDismissing.ToString() }
                );
        }
        #endregion

        #region Reports
        /// <summary>
        /// Patient results come from the sandbox as byte arrays and are wrapped in an
        /// ObservableCollection for the helper, which combines them with the chosen notes.
        /// forceRefresh changes nothing here and is only recorded.
        /// </summary>
        public async Task<ObservableCollection<ReportCategory>> GetReportCategories(string patientId, ObservableCollection<Note> notesToInclude, bool forceRefresh = false)
        {
            return await RetryHandler.Do(() =>
                TherapistServiceHelpers.CreateCompleteReportCategoriesList(new ObservableCollection<byte[]>(TherapistSandbox.GetPatientResults(patientId)), notesToInclude),
                dialogService,
                nameof(GetReportCategories),
                $"GRC(s p, OC<N> n, b fr)",
                new List<string> { patientId, forceRefresh.ToString() }
                );
        }

        /// <summary>
        /// Builds a DementiaCategory straight from the sandbox's patient results. The description
        /// key is "GetDementiaReportCategory".
        /// </summary>
        public async Task<DementiaCategory> GetDementiaCategory(string patientId)
        {
            return await RetryHandler.Do(() =>
                new DementiaCategory(TherapistSandbox.GetPatientResults(patientId)),
                dialogService,
                "GetDementiaReportCategory",
                $"GDRC(s p)",
                new List<string> { patientId }
                );
        }
        #endregion

        #region Messages
        /// <summary>
        /// The whole PatientLight goes to the sandbox, but only its ID is recorded; the message
        /// text is left out of the description.
        /// </summary>
        public async Task SendMessage(PatientLight patient, string messageText)
        {
            await RetryHandler.Do(
                //main action
                () => TherapistSandbox.SendMessage(patient, messageText),
                //dialog service
                dialogService,
                //function description
                nameof(SendMessage),
                //interpreter-friendly signature
                $"SM(PL p, s m)",
                //function params to be included in function description
                new List<string> { patient.ID }
                );
        }

        /// <summary>
        /// Ordering by date and then by time of day sorts oldest first, so 10:00 on one day comes
        /// before 08:00 on the next. messagesCount goes to the sandbox before sorting, so the
        /// sandbox chooses which messages are included.
        /// </summary>
        public async Task<ObservableCollection<Message>> GetMessages(string patientID, int messagesCount)
        {
            return await RetryHandler.Do(
                //main action
                () => new ObservableCollection<Message>(TherapistSandbox.GetMessages(patientID, messagesCount).OrderBy(x => x.SendDate.Date).ThenBy(x => x.SendDate.TimeOfDay)),
                //dialog service
                dialogService,
                //function description
                nameof(GetMessages),
                //interpreter-friendly signature
                $"GM(s p, i m)",
                //function params to be included in function description
                new List<string> { patientID, messagesCount.ToString() }
                );
        }
        #endregion

        #region Resources, configs etc.
        /// <summary>
        /// Does not read the sandbox. The helper builds the results from the config and the dates,
        /// and the description uses short date strings.
        /// </summary>
        public async Task<ObservableCollection<Result>> GetResultsFromConfig(string patientID, WeeklyConfigResult config, DateTime dtFrom, DateTime dtTo)
        {
            return await RetryHandler.Do(() =>
            {
                return TherapistServiceHelpers.GetResultsFromConfig(patientID, config, dtFrom, dtTo);
            },
            dialogService,
            nameof(GetResultsFromConfig),
            $"GRFC(s p, WCR c, D d, D d)",
            new List<string> { patientID, config.SerializeToString(), dtFrom.ToShortDateString(), dtTo.ToShortDateString() }
                );
        }

        /// <summary>
        /// Reads the stored resource and unzips it into an XElement inside RetryHandler.
        /// UpdateMissingResourcesInTherapeuticTaskResults calls this once for each statistic it
        /// loads.
        /// </summary>
        public async Task<XElement> GetResource(string patientID, long workoutID, string resourceID)
        {
            return await RetryHandler.Do(
                //main action
                () => TherapistSandbox.GetResource(patientID, workoutID, resourceID).Unzip(),
                //dialog service
                dialogService,
                //function description
                nameof(GetResource),
                //interpreter-friendly signature
                $"GR(s p, l w, s r)",
                //function params to be included in function description
                new List<string> { patientID, workoutID.ToString(), resourceID }
                );
        }

        /// <summary>
        /// Shows the sandbox notice and throws. The movie update path above reaches this whenever a
        /// statistic needs a movie.
        /// </summary>
        public async Task<string> GetMovieResource(string patientID, long workoutID, string resourceID)
        {
            await FunctionIsNotAvailableInSandboxMode("GetMovieResource");
            throw FunctionIsNotAvailableInSandboxModeException();
        }

        /// <summary>
        /// Returns the sandbox's int for the new protocol. The raw protocol string and serverType
        /// go into the description list.
        /// </summary>
        public async Task<int> CreateProtocol(string xProtocol, ServerTypes serverType = ServerTypes.Remote)
        {
            return await RetryHandler.Do(
                //main action
                () => TherapistSandbox.CreateProtocol(xProtocol),
                //dialog service
                dialogService,
                //function description
                nameof(CreateProtocol),
                //interpreter-friendly signature
                $"CP(s x, st st)",
                //function params to be included in function description
                new List<string> { xProtocol, serverType.ToString() }
                );
        }

        /// <summary>
        /// Removes the protocol by id in the sandbox; no extra fault handling.
        /// </summary>
        public async Task RemoveProtocol(int protocolId)
        {
            await RetryHandler.Do(
                //main action
                () => TherapistSandbox.RemoveProtocol(protocolId),
                //dialog service
                dialogService,
                //function description
                nameof(RemoveProtocol),
                //interpreter-friendly signature
                $"RP(i p)",
                //function params to be included in function description
                new List<string> { protocolId.ToString() }
                );
        }

        /// <summary>
        /// Calls the sandbox's EditProtocol. Unlike the upserts, there is no fallback to creating
        /// the protocol when it does not exist.
        /// </summary>
        public async Task UpdateProtocol(string xProtocol, int protocolId)
        {
            await RetryHandler.Do(
                //main action
                () => TherapistSandbox.EditProtocol(xProtocol, protocolId),
                //dialog service
                dialogService,
                //function description
                nameof(UpdateProtocol),
                //interpreter-friendly signature
                $"UP(s x, i p)",
                //function params to be included in function description
                new List<string> { xProtocol, protocolId.ToString() }
                );
        }

        /// <summary>
        /// Returns the sandbox protocols as one XElement. With no parameters, the description list
        /// is left out.
        /// </summary>
        public async Task<XElement> GetProtocols()
        {
            return await RetryHandler.Do(
                //main action
                () => TherapistSandbox.GetProtocols(),
                //dialog service
                dialogService,
                //function description
                nameof(GetProtocols),
                //interpreter-friendly signature
                $"GP()"
                );
        }
        #endregion

        #region TherapistTasks
        /// <summary>
        /// Looks up only the ids listed in patientLight.ActiveTherapistTasks, copied to a list
        /// first, and orders the found tasks by ID, highest first.
        /// </summary>
        public async Task<ObservableCollection<TherapistTask>> GetActiveTherapistTasks(PatientLight patientLight)
        {
            return await RetryHandler.Do(
                //main action
                () =>
                {
                    List<long> activeTaskIDs = patientLight.ActiveTherapistTasks.ToList();
                    return new ObservableCollection<TherapistTask>(TherapistSandbox.GetTherapistTasksByIds(activeTaskIDs).OrderByDescending(t => t.ID));
                },
                //dialog service
                dialogService,
                //function description
                nameof(GetActiveTherapistTasks),
                //interpreter-friendly signature
                $"GATT(pl pl)",
                //function params to be included in function description
                new List<string> { patientLight.ID }
                );
        }

        /// <summary>
        /// Asks for unfinished tasks from 60 days before today to 365 days after today. An empty
        /// therapist id is passed when all tasks are wanted, and the logged-in therapist's ID
        /// otherwise.
        /// </summary>
        public async Task<ObservableCollection<TherapistTask>> GetTherapistTasks(bool getLoggedInTherapistTasks)
        {
            return await RetryHandler.Do(
                //main action
                () =>
                {
                    // LoggedInTherapist is dereferenced only in the true case.
                    string assignedTherapistId = getLoggedInTherapistTasks ? LoggedInTherapist.ID : "";
                    // DateTime.Today has no time part, so both bounds fall at midnight. On a day D
                    // the window runs from D minus 60 days at 00:00 to D plus 365 days at 00:00.
                    return new ObservableCollection<TherapistTask>(TherapistSandbox.GetUnfinishedTherapistsTasks(DateTime.Today.AddDays(-60), DateTime.Today.AddDays(365), assignedTherapistId));
                },
                //dialog service
                dialogService,
                //function description
                nameof(GetTherapistTasks),
                //interpreter-friendly signature
                $"GTT(b glitt)",
                //function params to be included in function description
                new List<string> { getLoggedInTherapistTasks.ToString() }
                );
        }

        /// <summary>
        /// Fetches a single task by its long id from the sandbox.
        /// </summary>
        public async Task<TherapistTask> GetTherapistTask(long taskID)
        {
            return await RetryHandler.Do(
                //main action
                () => TherapistSandbox.GetTherapistTask(taskID),
                //dialog service
                dialogService,
                //function description
                nameof(GetTherapistTask),
                //interpreter-friendly signature
                $"GTT(l t)",
                //function params to be included in function description
                new List<string> { taskID.ToString() }
                );
        }

        /// <summary>
        /// Removes a single task by its long id; faults go to RetryHandler unchanged.
        /// </summary>
        public async Task RemoveTherapistTask(long taskID)
        {
            await RetryHandler.Do(
                //main action
                () => TherapistSandbox.RemoveTherapistTask(taskID),
                //dialog service
                dialogService,
                //function description
                nameof(RemoveTherapistTask),
                //interpreter-friendly signature
                $"RTT(l t)",
                //function params to be included in function description
                new List<string> { taskID.ToString() }
                );
        }
        #endregion

        #region Research
        /// <summary>
        /// includeArchived goes to the sandbox, and the results are wrapped in a new collection.
        /// </summary>
        public async Task<ObservableCollection<Research>> GetResearch(bool includeArchived)
        {
            return await RetryHandler.Do(
                //main action
                () => new ObservableCollection<Research>(TherapistSandbox.GetResearches(includeArchived)),
                //dialog service
                dialogService,
                //function description
                nameof(GetResearch),
                //interpreter-friendly signature
                $"GR(b i)",
                //function params to be included in function description
                new List<string> { includeArchived.ToString() }
                );
        }

        /// <summary>
        /// An upsert where both branches return the sandbox's int. EditResearch is tried first, and
        /// CommitResearch is used only after EntityDoesntExistSandboxException. Only the research
        /// ID and serverType are recorded.
        /// </summary>
        public async Task<int> CommitResearch(Research research, ServerTypes serverType = ServerTypes.Remote)
        {
            return await RetryHandler.Do(
                //main action
                () =>
                {
                    try
                    {
                        return TherapistSandbox.EditResearch(research);
                    }
                    catch (EntityDoesntExistSandboxException)
                    {
                        return TherapistSandbox.CommitResearch(research);
                    }
                },
                //dialog service
                dialogService,
                //function description
                nameof(CommitResearch),
                //interpreter-friendly signature
                $"CR(R r, st st)",
                //function params to be included in function description
                new List<string> { research.ID.ToString(), serverType.ToString() }
                );
        }

        /// <summary>
        /// Archives by research id in the sandbox.
        /// </summary>
        public async Task ArchiveResearch(long researchID)
        {
            await RetryHandler.Do(
                //main action
                () => TherapistSandbox.ArchiveResearch(researchID),
                //dialog service
                dialogService,
                //function description
                nameof(ArchiveResearch),
                //interpreter-friendly signature
                $"AR(l r)",
                //function params to be included in function description
                new List<string> { researchID.ToString() }
                );
        }

        /// <summary>
        /// Calls the sandbox's RestoreResearch for the research id.
        /// </summary>
        public async Task RestoreResearch(long researchID)
        {
            await RetryHandler.Do(
                //main action
                () => TherapistSandbox.RestoreResearch(researchID),
                //dialog service
                dialogService,
                //function description
                nameof(RestoreResearch),
                //interpreter-friendly signature
                $"RR(l r)",
                //function params to be included in function description
                new List<string> { researchID.ToString() }
                );
        }

        /// <summary>
        /// The member object carries the patient, and patientLight is used only for its ID in the
        /// description. A patient already in the group shows patientIsAlreadyAdded and the handler
        /// returns true; other faults return false.
        /// </summary>
        public async Task AddPatientToResearchGroup(long researchID, string researchGroup, ResearchMember member, PatientLight patientLight)
        {
            await RetryHandler.Do(
                //main action
                () => TherapistSandbox.AddPatientToResearchGroup(researchID, researchGroup, member),
                //dialog service
                dialogService,
                //function description
                nameof(AddPatientToResearchGroup),
                //interpreter-friendly signature
                $"APTRG(l r, s r, RM m, PL p)",
                //function params to be included in function description
                new List<string> { researchID.ToString(), researchGroup, member.PatientId, patientLight.ID },
                //extra faults
                ExtraFaultHandling: async (type, dialog) =>
                {
                    if (type == EvvanorExceptionType.PatientIsAlreadyAdded)
                    {
                        await dialogService.ShowMessage("patientIsAlreadyAdded", "", true);
                        return true;
                    }
                    return false;
                });
        }

        /// <summary>
        /// Removes the patient from the research by research id and patient id.
        /// </summary>
        public async Task RemovePatientFromResearchGroup(long researchID, string patientId)
        {
            await RetryHandler.Do(
                //main action
                () => TherapistSandbox.RemovePatientFromResearchGroup(researchID, patientId),
                //dialog service
                dialogService,
                //function description
                nameof(RemovePatientFromResearchGroup),
                //interpreter-friendly signature
                $"RPFRG(l r, s p)",
                //function params to be included in function description
                new List<string> { researchID.ToString(), patientId }
                );
        }

        /// <summary>
        /// Wraps the sandbox members of one group in a new collection.
        /// </summary>
        public async Task<ObservableCollection<ResearchMember>> GetResearchMembersGroup(long researchID, string groupID)
        {
            return await RetryHandler.Do(
                //main action
                () => new ObservableCollection<ResearchMember>(TherapistSandbox.GetResearchMembersGroup(researchID, groupID)),
                //dialog service
                dialogService,
                //function description
                nameof(GetResearchMembersGroup),
                //interpreter-friendly signature
                $"GRMG(l r, s g)",
                //function params to be included in function description
                new List<string> { researchID.ToString(), groupID }
                );
        }

        /// <summary>
        /// Results come from the sandbox's GetResearchResults and are wrapped as workout summaries.
        /// </summary>
        public async Task<ObservableCollection<ResearchWorkoutSummary>> GetResearchWorkoutsSummaries(long researchId)
        {
            return await RetryHandler.Do(
                //main action
                () => new ObservableCollection<ResearchWorkoutSummary>(TherapistSandbox.GetResearchResults(researchId)),
                //dialog service
                dialogService,
                //function description
                nameof(GetResearchWorkoutsSummaries),
                //interpreter-friendly signature
                $"GRWS(l r)",
                //function params to be included in function description
                new List<string> { researchId.ToString() }
                );
        }

        /// <summary>
        /// Synchronous and does not use the sandbox: the helper turns the given summaries into
        /// report categories.
        /// </summary>
        public ObservableCollection<ResearchReportCategory> GetResearchReportCategories(ObservableCollection<ResearchWorkoutSummary> workoutSummaries)
        {
            return TherapistServiceHelpers.CreateResearchReportCategories(workoutSummaries);
        }

        /// <summary>
        /// This overload of GetResearch returns a single Research from the sandbox by id.
        /// </summary>
        public async Task<Research> GetResearch(long researchID)
        {
            return await RetryHandler.Do(
                //main action
                () => TherapistSandbox.GetResearch(researchID),
                //dialog service
                dialogService,
                //function description
                nameof(GetResearch),
                //interpreter-friendly signature
                $"GR(l r)",
                //function params to be included in function description
                new List<string> { researchID.ToString() }
                );
        }
        #endregion

        #region Instructions
        /// <summary>
        /// Instructions have no sandbox version: each of these four methods shows the notice and
        /// then throws.
        /// </summary>
        public async Task<int> CreateInstructions(string instructions, ServerTypes serverType = ServerTypes.Remote)
        {
            await FunctionIsNotAvailableInSandboxMode("createInstructions");
            throw FunctionIsNotAvailableInSandboxModeException();
        }
        public async Task RemoveInstructions(int instructionsId)
        {
            await FunctionIsNotAvailableInSandboxMode("removeInstructions");
            throw FunctionIsNotAvailableInSandboxModeException();
        }
        public async Task UpdateInstructions(string instructions, int instructionsId)
        {
            await FunctionIsNotAvailableInSandboxMode("updateInstructions");
            throw FunctionIsNotAvailableInSandboxModeException();
        }
        public async Task<XElement> GetInstructions()
        {
            await FunctionIsNotAvailableInSandboxMode("getInstructions");
            throw FunctionIsNotAvailableInSandboxModeException();
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Silent callers get no dialog and no exception from here. Otherwise the shared sandbox
        /// notice is shown, and if showing it throws, a SandboxException naming the function is
        /// passed to ExceptionHandler and the method still returns normally. Callers that must not
        /// continue throw their own exception after this.
        /// </summary>
        private async Task FunctionIsNotAvailableInSandboxMode(string functionDescription, bool silent = false)
        {
            if (!silent)
            {
                try
                {
                    await FunctionIsNotAvailableInSandboxModeInfo();
                }
                catch (Exception)
                {
                    // The second argument is the description with "()" appended, so
                    // "getInstructions" becomes "getInstructions()".
                    ExceptionHandler.Handle(new SandboxException("Function is not available in sandbox mode: " + functionDescription), functionDescription + "()");
                }
            }
        }

        /// <summary>
        /// Upserts each workout in list order: edit first, then create on
        /// EntityDoesntExistSandboxException. Any other exception ends the loop with earlier
        /// workouts already written and later ones untouched; this loop has no undo step of its
        /// own.
        /// </summary>
        private void commitWorkouts(ObservableCollection<Workout> workouts, string patientId)
        {
            foreach (Workout workout in workouts)
            {
                try
                {
                    TherapistSandbox.EditWorkout(workout, patientId);
                }
                catch (EntityDoesntExistSandboxException)
                {
                    TherapistSandbox.CommitWorkout(workout, patientId);
                }
            }
        }

        /// <summary>
        /// An instance wrapper over the static notice, using this service's dialog and an empty
        /// caption.
        /// </summary>
        private async Task FunctionIsNotAvailableInSandboxModeInfo()
        {
            await NotAvailableInSandboxModeInfo(dialogService);
        }

        /// <summary>
        /// Returns the exception rather than throwing it, so callers write throw
        /// FunctionIsNotAvailableInSandboxModeException(). The declared type is the base
        /// EvvanorException.
        /// </summary>
        private EvvanorException FunctionIsNotAvailableInSandboxModeException()
        {
            return new FunctionNotAvailableInSandboxModeException();
        }

        /// <summary>
        /// Shared by the login and refresh handlers. Each of the two protocol-version types shows
        /// its message and throws a fresh exception of the same type. Any other type falls out of
        /// the switch and returns, so the caller's own checks run next.
        /// </summary>
        private async Task HandleStandardServerCheckFaults(EvvanorExceptionType type)
        {
            switch (type)
            {
                case EvvanorExceptionType.ServerProtocolVersionTooLow:
                    await dialogService.ShowMessage("serverProtocolVersionTooLow", "", true);
                    throw new EvvanorException(EvvanorExceptionType.ServerProtocolVersionTooLow);
                case EvvanorExceptionType.ClientProtocolVersionTooLow:
                    await dialogService.ShowMessage("clientProtocolVersionTooLow", "", true);
                    throw new EvvanorException(EvvanorExceptionType.ClientProtocolVersionTooLow);
            }
        }
        #endregion
        
        #region RegisterSandboxForRealServers
        /// <summary>
        /// Registers a session built from LoggedInTherapist, and the sandbox admin, with
        /// InstanceFactory under the default key, and also under "WS" for a local server type. If a
        /// companion server exists, it fetches that server's subscription for the admin and
        /// registers session and admin under "WS" again. Companion failures are swallowed, and the
        /// earlier registrations stay in place.
        /// </summary>
        private async Task RegisterSandboxForRealServers()
        {
            Admin localAdmin = TherapistSandbox.Admin;
            // Needs LoggedInTherapist to be set, which InitializeSandbox does just before calling
            // here.
            SessionInfo sessionInfo = getCloneOfLocalSessionInfo();
            InstanceFactory.RegisterInstance(sessionInfo);
            InstanceFactory.RegisterInstance(localAdmin);
            if (TherapistServiceHelpers.IsServerLocal(InstanceFactory.GetInstance<ServerTypes>()))
            {
                InstanceFactory.RegisterInstance(sessionInfo, "WS");
                InstanceFactory.RegisterInstance(localAdmin, "WS");
            }
            // register admin and session in the local server
            if (CompanionServer != null)
            {
                try
                {
                    Admin companionAdmin = TherapistSandbox.Admin;
                    // The subscription from the companion is written onto the admin object before
                    // that object is registered under "WS".
                    companionAdmin.xSubscription = await CompanionServer.GetAdminSubscriptionAsync(companionAdmin.ID, VRConsts.ProtocolVersion);
                    InstanceFactory.RegisterInstance(sessionInfo, "WS");
                    InstanceFactory.RegisterInstance(companionAdmin, "WS");
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Builds a new SessionInfo on each call from the therapist user type, the logged-in
        /// therapist's ID, AdminID and SessionToken and the current protocol version, with an empty
        /// final argument.
        /// </summary>
        private SessionInfo getCloneOfLocalSessionInfo()
        {
            string sessionToken = LoggedInTherapist.SessionToken;
            // return the session
            return new SessionInfo(UserType.Therapist, LoggedInTherapist.ID, LoggedInTherapist.AdminID, sessionToken, VRConsts.ProtocolVersion, "");
        }
        #endregion

        /// <summary>
        /// The sandbox over the registered server and dialogs, as the login makes it (InstanceFactory.RegisterType).
        /// </summary>
        public SandboxTherapistService()
            : this(InstanceFactory.GetInstance<IServer>(), InstanceFactory.GetInstance<IDialogService>())
        {
        }
    }
}
