/*
 * Client-side service for a producer user that forwards login, supplier management, sales-report
 * queries, supplier notes and offline-server deactivation to a remote server. Login has to succeed
 * first: it stores the producer and registers a SessionInfo in InstanceFactory, and the other
 * server calls fetch that SessionInfo and pass it along, while the note methods also read the
 * logged-in producer's ID. Every method except UpdateProducer wraps its server call in the same
 * loop. On failure it maps the exception to an EvvanorExceptionType and, for some types, shows a
 * message and rethrows. Otherwise it logs the error and asks the user whether to retry, throwing
 * RequestAborted if they decline.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts.AppProducer;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.Business.Shared;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;

namespace Evvanor.VR.Business.AppProducer
{
    /// <summary>
    /// Implements IProducerService. The only state it holds is the logged-in producer. The session
    /// itself lives in InstanceFactory, so it is shared with any other code that reads SessionInfo
    /// from there.
    /// </summary>
    public class ProducerService : IProducerService
    {
        private IServer server;
        private IDialogService dialogService;

        /// <summary>
        /// Set by Login only after the server accepts the password, and null before then; a failed
        /// later login leaves the earlier value in place.
        /// </summary>
        private Producer _loggedInProducer;

        public ProducerService(IServer server, IDialogService dialogService)
        {
            this.server = server;
            this.dialogService = dialogService;
            // Registering in the constructor makes this instance available through InstanceFactory
            // as IProducerService as soon as it is built.
            InstanceFactory.RegisterInstance<IProducerService>(this);
        }

        public Producer LoggedInProducer
        {
            get
            {
                return _loggedInProducer;
            }
        }

        /// <summary>
        /// Unlike the other methods there is no retry loop or dialog here, so any exception from
        /// CommitProducerAsync reaches the caller unchanged.
        /// </summary>
        public async Task UpdateProducer(Producer p)
        {
            await server.CommitProducerAsync(p, InstanceFactory.GetInstance<SessionInfo>());
        }

        public async Task<Producer> Login(string password)
        {
            // The initial value only satisfies definite assignment; the catch block either throws
            // or sets dr before the loop condition is checked.
            DialogResponse dr = DialogResponse.No;
            do
            {
                try
                {
                    // If this call throws, nothing below runs, so no SessionInfo is registered and
                    // _loggedInProducer is not updated.
                    _loggedInProducer = await server.LoginProducerAsync(password);
                    // The session is built from the returned producer's ID and SessionToken plus
                    // the client's protocol version; later calls depend on this registration.
                    InstanceFactory.RegisterInstance<SessionInfo>(
                               new SessionInfo( UserType.Producer, _loggedInProducer.ID, "",
                                   _loggedInProducer.SessionToken, VRConsts.ProtocolVersion, "" ));
                    return _loggedInProducer;
                }
                catch (Exception ex)
                {
                    // Credential failures, bad protocol versions and everything else are told
                    // apart here; only the last group reaches the retry prompt.
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex))
                    {
                        // All three credential errors collapse into a single PasswordNotMatched
                        // exception after the message, and the user is not offered a retry.
                        case EvvanorExceptionType.LoginNotFound:
                        case EvvanorExceptionType.PasswordNotMatched:
                        case EvvanorExceptionType.PasswordNotMatchedWithAlternateLogin:
                            dr = await dialogService.ShowMessage("InvalidLoginOrPassword");
                            throw new EvvanorException(EvvanorExceptionType.PasswordNotMatched);
                        case EvvanorExceptionType.ProtocolServerVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolServerVersionTooLow);
                        case EvvanorExceptionType.ProtocolClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolClientVersionTooLow);
                        // Unrecognised failures, such as network errors, fall through to logging
                        // and the retry question.
                        default:
                            break;
                    }

                    ExceptionHandler.Handle(ex, "L(s p)");
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "Login");
                }
            } while (dr == DialogResponse.Yes);

            // Reached only when the user answers anything other than Yes to the retry question.
            throw new EvvanorException(EvvanorExceptionType.RequestAborted);
        }

        public async Task DeactivateOfflineServer()
        {
            DialogResponse dr = DialogResponse.No;
            do
            {
                try
                {
                    // A failure to read the hardware ID shows a message and returns normally
                    // without throwing, so the caller cannot tell it apart from success.
                    long sentinelHardwareId;
                    try
                    {
                        sentinelHardwareId = SentinelUtility.GetHardwareId();
                    }
                    catch
                    {
                        await dialogService.ShowMessage("unableToReadSentinelKey");
                        return;
                    }

                    // The server is asked which admin account is bound to this key; a null result
                    // means none is, and the method returns after a message.
                    Admin admin = await server.GetAdminThatUsesGivenSentinelAsync(sentinelHardwareId, InstanceFactory.GetInstance<SessionInfo>());

                    if (admin == null)
                    {
                        await dialogService.ShowMessage("notUsed");
                        return;
                    }

                    // The confirmation text shows the admin's institution and login followed by
                    // the localised "continue" text. Answering No returns without changing
                    // anything.
                    if (await dialogService.ShowYesNoMessage(admin.InstitutionName + " (" + admin.Login + ")\n" + dialogService.GetText("continue"), "inUse", false) == DialogResponse.No)
                        return;

                    // The local key is erased before the server is told. If erasing fails, the
                    // server-side deactivation and module return are never attempted.
                    if (!SentinelUtility.Erase())
                    {
                        await dialogService.ShowMessage("errorDuringSentinelUpload");
                        return;
                    }

                    // Deactivation and returning the admin's pending modules run in this order. A
                    // failure in either lands in the catch below, and a retry repeats every step
                    // from reading the hardware ID, including the confirmation and the erase.
                    await server.DeactivateOfflineServerAsync(sentinelHardwareId, InstanceFactory.GetInstance<SessionInfo>());
                    await server.ReturnAllAwaitingDeletedModulesAsync(admin.ID, InstanceFactory.GetInstance<SessionInfo>());

                    await dialogService.ShowMessage("sentinelDataSuccesfullyErased");

                    return;
                }
                catch (Exception ex)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex))
                    {
                        // After the message and Shutdown, the break leads on to logging and the
                        // retry question rather than leaving the method.
                        case EvvanorExceptionType.NotAuthorisedException:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolServerVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolServerVersionTooLow);
                        case EvvanorExceptionType.ProtocolClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolClientVersionTooLow);
                        // These types each show their own message and rethrow the same type, so no
                        // retry is offered for them.
                        case EvvanorExceptionType.NotUsedBySentinel:
                            await dialogService.ShowMessage("notUsed");
                            throw new EvvanorException(EvvanorExceptionType.NotUsedBySentinel);
                        case EvvanorExceptionType.ErrorReturningSyncModule:
                            await dialogService.ShowMessage("unableToReturnModules");
                            throw new EvvanorException(EvvanorExceptionType.ErrorReturningSyncModule);
                        case EvvanorExceptionType.QueueReturningSyncProcessingFailed:
                            await dialogService.ShowMessage("queueMessageProcessingFailed");
                            throw new EvvanorException(EvvanorExceptionType.QueueReturningSyncProcessingFailed);
                        // These three types take the same path as default: logged, then the user
                        // is asked to retry.
                        case EvvanorExceptionType.PublishTableStructure:
                        case EvvanorExceptionType.PreprocessUpload:
                        case EvvanorExceptionType.PerformHotfixes:
                            break;
                        default:
                            break;
                    }

                    ExceptionHandler.Handle(ex, "DOS(l h)");
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "DeactivateOfflineServer");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.RequestAborted);

        }

        /// <summary>
        /// No exception types are singled out here, so even session or protocol errors lead to the
        /// generic retry question.
        /// </summary>
        public async Task<ObservableCollection<Supplier>> GetSuppliers()
        {
            DialogResponse dr = DialogResponse.No;
            do
            {
                try
                {
                    // The server's collection is returned as is; a successful call leaves the loop
                    // at once.
                    return await server.GetSuppliersAsync(InstanceFactory.GetInstance<SessionInfo>());
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Handle(ex, "GD()");
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "GetSuppliers");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.RequestAborted);
        }

        public async Task CreateSupplier(Supplier s)
        {
            DialogResponse dr = DialogResponse.No;
            
            do
            {
                try
                {
                    await server.CreateSupplierAsync(s, InstanceFactory.GetInstance<SessionInfo>());
                    return;
                }
                catch (Exception ex)
                {
                    // Same mapping as the other write calls, plus LoginInUse, which shows its own
                    // message and throws without a retry.
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex))
                    {
                        case EvvanorExceptionType.NotAuthorisedException:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolServerVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolServerVersionTooLow);
                        case EvvanorExceptionType.ProtocolClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolClientVersionTooLow);
                        case EvvanorExceptionType.LoginInUse:
                            await dialogService.ShowMessage("loginInUse");
                            throw new EvvanorException(EvvanorExceptionType.LoginInUse);
                        default:
                            break;
                    }

                    // The supplier is serialized into the log entry so the failing request can be
                    // inspected.
                    ExceptionHandler.Handle(ex, "CD(D d)", Serialization.SerializeToString<Supplier>(s));
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "CreateSupplier");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.RequestAborted);
        }

        /// <summary>
        /// No exception types are mapped here, so every failure is logged with the serialized
        /// supplier and offered for retry.
        /// </summary>
        public async Task UpdateSupplier(Supplier s)
        {
            DialogResponse dr = DialogResponse.No;

            do
            {
                try
                {
                    await server.UpdateSupplierAsync(s, InstanceFactory.GetInstance<SessionInfo>());
                    return;
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Handle(ex, "US(S s)", Serialization.SerializeToString<Supplier>(s));
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "UpdateSupplier");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.RequestAborted);
        }

        /// <summary>
        /// Mirrors UpdateSupplier, with the same generic retry on any failure.
        /// </summary>
        public async Task RemoveSupplier(Supplier s)
        {
            DialogResponse dr = DialogResponse.No;

            do
            {
                try
                {
                    await server.RemoveSupplierAsync(s, InstanceFactory.GetInstance<SessionInfo>());
                    return;
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Handle(ex, "RS(S s)", Serialization.SerializeToString<Supplier>(s));
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "RemoveSupplier");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.RequestAborted);
        }

        /// <summary>
        /// The date range and supplier ID are passed unchanged to the server; any filtering by them
        /// happens on the server side.
        /// </summary>
        public async Task<ObservableCollection<Order>> GetOrdersForSalesReport(string supplierId, DateTime from, DateTime to)
        {
            DialogResponse dr = DialogResponse.No;
            do
            {
                try
                {
                    return await server.GetOrdersForSalesReportAsync(supplierId, from, to, InstanceFactory.GetInstance<SessionInfo>());
                }
                catch (Exception ex)
                {
                    // The dates are logged in short-date form, so the logged text follows the
                    // current culture's date format.
                    ExceptionHandler.Handle(ex, "GOFSR(s s, d f, d t)", supplierId, from.ToShortDateString(), to.ToShortDateString());
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "GetOrdersForSalesReport");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.RequestAborted);
        }

        #region  Notes

        /// <summary>
        /// The producer is sent as the author and the supplier as the other party. The note's
        /// Created ticks go separately from the serialized body, and RemoveSupplierNote later uses
        /// those same ticks to address the note.
        /// </summary>
        public async Task CommitSupplierNote(string supplierId, Note note)
        {
            DialogResponse dr = DialogResponse.No;
            do
            {
                try
                {

                    // LoggedInProducer must be set by a prior Login. The note is serialized for
                    // UserType.Supplier, matching the deserialization in GetSupplierNotes.
                    await server.CommitNoteAsync(note.GetSerializedNote(UserType.Supplier), note.Created.Ticks, LoggedInProducer.ID, UserType.Producer,
                        supplierId, UserType.Supplier, InstanceFactory.GetInstance<SessionInfo>());

                    return;
                }
                catch (Exception ex)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex))
                    {
                        case EvvanorExceptionType.NotAuthorisedException:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolServerVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolServerVersionTooLow);
                        case EvvanorExceptionType.ProtocolClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolClientVersionTooLow);
                        default:
                            break;
                    }


                    // The supplier ID and the serialized note are added to the log entry.
                    ExceptionHandler.Handle(ex, "CSN(s s, N n)", supplierId.ToString(), Serialization.SerializeToString<Note>(note));
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "CommitNote");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.RequestAborted);
        }

        /// <summary>
        /// The server returns notes as serialized strings for the producer/supplier pair. They are
        /// turned back into Note objects here, and an empty server list gives an empty collection.
        /// </summary>
        public async Task<ObservableCollection<Note>> GetSupplierNotes(string supplierId)
        {
            DialogResponse dr = DialogResponse.No;

            do
            {
                try
                {
                    ObservableCollection<string> serNotes = await server.GetNotesAsync(LoggedInProducer.ID, UserType.Producer, supplierId, 
                        UserType.Supplier, InstanceFactory.GetInstance<SessionInfo>());
                    ObservableCollection<Note> notes = new ObservableCollection<Note>();
                    // Each string is deserialized for UserType.Supplier. If any one fails, the
                    // exception is caught below and a retry fetches the whole list again from the
                    // server.
                    foreach (string serNote in serNotes)
                        notes.Add(Note.DeserializeNote(serNote, UserType.Supplier));

                    return notes;
                }
                catch (Exception ex)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex))
                    {
                        case EvvanorExceptionType.NotAuthorisedException:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolServerVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolServerVersionTooLow);
                        case EvvanorExceptionType.ProtocolClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolClientVersionTooLow);
                        default:
                            break;
                    }

                    ExceptionHandler.Handle(ex, "GSN(s s)", supplierId.ToString());
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "GetNotes");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.RequestAborted);
        }

        /// <summary>
        /// The note is identified only by its Created ticks together with the producer and supplier
        /// IDs. Its content is not sent, so two notes for the same pair with equal ticks cannot be
        /// told apart by this call.
        /// </summary>
        public async Task RemoveSupplierNote(string supplierId, Note note)
        {
            DialogResponse dr = DialogResponse.No;
            do
            {
                try
                {
                    await server.RemoveNoteAsync(note.Created.Ticks, LoggedInProducer.ID, UserType.Producer, supplierId, UserType.Supplier, InstanceFactory.GetInstance<SessionInfo>());

                    return;
                }
                catch (Exception ex)
                {
                    switch (EvvanorException.GetEvvanorExceptionTypeFromFaultException(ex))
                    {
                        case EvvanorExceptionType.NotAuthorisedException:
                            await dialogService.ShowMessage("invalidSession");
                            ServiceFaults.Shutdown();
                            break;
                        case EvvanorExceptionType.ProtocolServerVersionTooLow:
                            await dialogService.ShowMessage("serverProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolServerVersionTooLow);
                        case EvvanorExceptionType.ProtocolClientVersionTooLow:
                            await dialogService.ShowMessage("clientProtocolVersionTooLow");
                            throw new EvvanorException(EvvanorExceptionType.ProtocolClientVersionTooLow);
                        default:
                            break;
                    }

                    // The full note is serialized into the log even though only its ticks were
                    // sent to the server.
                    ExceptionHandler.Handle(ex, "RSN(s s, N n)", supplierId.ToString(), Serialization.SerializeToString<Note>(note));
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty, "RemoveNote");
                }
            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.RequestAborted);
        }
        #endregion

    }
}
