/*
 * Client-side front for subscription and billing calls on IServer. It checks the server type,
 * sends the current Admin's id with the SessionInfo resolved from InstanceFactory, and turns JSON
 * replies into tuples through ZohoJsonParser. Most public methods share one retry loop: a failure
 * is mapped to an EvvanorExceptionType, and session and protocol faults go to
 * HandleStandardSessionCheckFaults. A few types are rethrown at once; the rest are logged and the
 * user is asked whether to try again, and declining ends with NoServiceAvailable.
 * CalculateSubscriptionCharges stands apart as a pure proration of a price change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using Evvanor.Common;
using Evvanor.Common.Server;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Business.Shared
{
    public class SubscriptionPlanService : ISubscriptionPlanService
    {
        private readonly IServer server;
        private readonly IDialogService dialogService;
        /// <summary>
        /// Resolved lazily from InstanceFactory by Admin and replaced with a fresh copy by
        /// GetSubscriptionPPIs.
        /// </summary>
        private Admin _admin;

        /// <summary>
        /// Leaves server and dialogService unset; only Admin and CalculateSubscriptionCharges use
        /// neither.
        /// </summary>
        public SubscriptionPlanService() { }

        public SubscriptionPlanService(IServer server, IDialogService dialogService )
        {
            this.server = server;
            this.dialogService = dialogService;
        }

        public Admin Admin => _admin ?? (_admin = InstanceFactory.GetInstance<Admin>());

        /// <summary>
        /// True only for the Student and Admin server types, read from InstanceFactory on every
        /// check.
        /// </summary>
        private bool IsServerOnline
        {
            get
            {
                var serverType = InstanceFactory.GetInstance<ServerTypes>();
                if (serverType == ServerTypes.Student || serverType == ServerTypes.Admin)
                {
                    return true;
                }

                return false;
            }
        }

        public async Task<List<(string prodId, int count)>> GetSubscriptionPPIs()
        {
            // Starting from Ok lets the loop body run once; it repeats only when the user answers
            // Yes to the retry prompt.
            var dr = DialogResponse.Ok;
            do
            {
                try
                {
                    // Thrown inside the try, so a wrong server type takes the same logging and
                    // retry-prompt path as a failed call.
                    ThrowIfWrongServer();

                    // Admin.ID is read from the cached admin before the refreshed one replaces it;
                    // registering the new instance lets later InstanceFactory lookups get this
                    // same object.
                    _admin = await server.GetAdminAsync(Admin.ID, InstanceFactory.GetInstance<SessionInfo>());
                    InstanceFactory.RegisterInstance(_admin);

                    // Stations without a plan are dropped and the rest counted per
                    // SubscriptionPlanId, e.g. plan ids 1, 1 and 3 give ("station-1", 2) and
                    // ("station-3", 1).
                    return Admin.Subscription.PatientPanelInstances
                        .Where(ppi => ppi.HasSubscriptionPlan)
                        .GroupBy(ppi => ppi.SubscriptionPlanId)
                        .Select(group =>
                            (string.Format("station-{0}", group.First().SubscriptionPlanId), group.Count()))
                        .ToList();
                }
                catch (Exception e)
                {
                    var excType = EvvanorException.GetEvvanorExceptionTypeFromFaultException(e);
                    // May throw for protocol mismatches, and such an exception escapes the loop
                    // from inside this catch block.
                    await HandleStandardSessionCheckFaults(excType);
                    if (excType == EvvanorExceptionType.NotAllowed)
                    {
                        // NotAllowed skips logging and the retry prompt.
                        throw new EvvanorException(EvvanorExceptionType.NotAllowed);
                    }

                    ExceptionHandler.Handle(e, "GSP()");
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty,
                        nameof(GetSubscriptionPPIs));
                }

            } while (dr == DialogResponse.Yes);

            // Reached only after the user declines to retry.
            throw new EvvanorException(EvvanorExceptionType.NoServiceAvailable);
        }

        public async Task<(DateTime NextPayment, double TotalPrice, string Currency)> GetSubscriptionInfo()
        {
            var dr = DialogResponse.Ok;
            do
            {
                try
                {
                    ThrowIfWrongServer();
                    var jsonResponse =
                        await server.GetAdminZOHOSubscriptionAsync(Admin.ID, InstanceFactory.GetInstance<SessionInfo>());
                    // Parsing runs inside the try, so a malformed reply also leads to the retry
                    // prompt.
                    return ZohoJsonParser.GetSubscriptionInfo(jsonResponse);
                }
                catch (Exception e)
                {
                    var excType = EvvanorException.GetEvvanorExceptionTypeFromFaultException(e);
                    await HandleStandardSessionCheckFaults(excType);
                    if (excType == EvvanorExceptionType.NotAllowed)
                    {
                        throw new EvvanorException(EvvanorExceptionType.NotAllowed);
                    }

                    ExceptionHandler.Handle(e, "GSI()");
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty,
                        nameof(GetSubscriptionInfo));
                }

            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.NoServiceAvailable);
        }

        public async Task<(string CardLastFourDigits, DateTime Expiration, string CardId)> GetCreditCardInfo()
        {
            var dr = DialogResponse.Ok;
            do
            {
                try
                {
                    ThrowIfWrongServer();
                    var jsonResponse =
                        await server.GetAdminZOHOSubscriptionAsync(Admin.ID, InstanceFactory.GetInstance<SessionInfo>());
                    return ZohoJsonParser.GetCreditCardInfo(jsonResponse);
                }
                catch (KeyNotFoundException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    var excType = EvvanorException.GetEvvanorExceptionTypeFromFaultException(e);
                    await HandleStandardSessionCheckFaults(excType);
                    if (excType == EvvanorExceptionType.NotAllowed)
                    {
                        throw new EvvanorException(EvvanorExceptionType.NotAllowed);
                    }

                    ExceptionHandler.Handle(e, "GCCI()");
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty,
                        nameof(GetCreditCardInfo));
                }

            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.NoServiceAvailable);
        }

        public async Task<List<(string Name, string ProdID, double Price)>> GetAvailableSubscriptionPPIs()
        {
            var dr = DialogResponse.Ok;
            do
            {
                try
                {
                    ThrowIfWrongServer();
                    // This request needs no admin id, and NotAllowed is not special-cased here, so
                    // it ends in the retry prompt like other failures.
                    var jsonResponse = await server.GetAvailableZOHOAddonsAsync(InstanceFactory.GetInstance<SessionInfo>());
                    return ZohoJsonParser.GetAvailableAddons(jsonResponse);
                }
                catch (Exception e)
                {
                    var excType = EvvanorException.GetEvvanorExceptionTypeFromFaultException(e);
                    await HandleStandardSessionCheckFaults(excType);

                    ExceptionHandler.Handle(e, "GASP()");
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty,
                        nameof(GetAvailableSubscriptionPPIs));
                }

            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.NoServiceAvailable);
        }
        public async Task UpdateSubscription(Dictionary<string,int> products, string cardId)
        {
            var dr = DialogResponse.Ok;
            do
            {
                try
                {
                    ThrowIfWrongServer();

                    await server.UpdateZOHOSubscriptionAsync(Admin.ID, products, cardId, InstanceFactory.GetInstance<SessionInfo>());
                    return;
                }
                catch (Exception e)
                {
                    var excType = EvvanorException.GetEvvanorExceptionTypeFromFaultException(e);
                    await HandleStandardSessionCheckFaults(excType);
                    // A rejected update is rethrown at once instead of being offered for retry.
                    if (excType == EvvanorExceptionType.SubscriptionNotUpdated)
                    {
                        throw new EvvanorException(EvvanorExceptionType.SubscriptionNotUpdated);
                    }
                    if (excType == EvvanorExceptionType.NotAllowed)
                    {
                        throw new EvvanorException(EvvanorExceptionType.NotAllowed);
                    }

                    ExceptionHandler.Handle(e, "US(dsi p, s c)");
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty,
                        nameof(UpdateSubscription));
                }

            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.NoServiceAvailable);
        }

        public async Task<double> GetCreditNote()
        {
            var dr = DialogResponse.Ok;
            do
            {
                try
                {
                    ThrowIfWrongServer();
                    // The credit note is read from the customer record, not from the subscription
                    // reply used by the other getters.
                    var customerInfo = await server.GetZOHOCustomerAsync(Admin.ID, InstanceFactory.GetInstance<SessionInfo>());
                    return ZohoJsonParser.GetCreditNote(customerInfo);
                }
                catch (Exception e)
                {
                    var excType = EvvanorException.GetEvvanorExceptionTypeFromFaultException(e);
                    await HandleStandardSessionCheckFaults(excType);
                    if (excType == EvvanorExceptionType.NotAllowed)
                    {
                        throw new EvvanorException(EvvanorExceptionType.NotAllowed);
                    }

                    ExceptionHandler.Handle(e, "GCN()");
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty,
                        nameof(GetCreditNote));
                }

            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.NoServiceAvailable);
        }

        public async Task LaunchCreditCardUpdateURL()
        {
            var dr = DialogResponse.Ok;
            do
            {
                try
                {
                    ThrowIfWrongServer();
                    var jsonResponse =
                        await server.GetZOHOCreditCardUpdateURLAsync(Admin.ID, InstanceFactory.GetInstance<SessionInfo>());

                    // Opening the browser sits inside the try, so a failure there also prompts for
                    // retry, and a retry requests a fresh URL.
                    await Helpers.LaunchInBrowser(ZohoJsonParser.GetHostedPageUrl(jsonResponse), true);                    
                    return;
                }
                catch (Exception e)
                {
                    var excType = EvvanorException.GetEvvanorExceptionTypeFromFaultException(e);
                    await HandleStandardSessionCheckFaults(excType);
                    if (excType == EvvanorExceptionType.NotAllowed)
                    {
                        throw new EvvanorException(EvvanorExceptionType.NotAllowed);
                    }

                    ExceptionHandler.Handle(e, "LCCUU()");
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty,
                        "CreditCardUpdate");
                }

            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.NoServiceAvailable);
        }

        public async Task LaunchSubscriptionCreateURL(Dictionary<string, int> products)
        {
            var dr = DialogResponse.Ok;
            do
            {
                try
                {
                    ThrowIfWrongServer();

                    // An invalid admin e-mail stops here with a message and a normal return: no
                    // URL is requested and no exception is thrown.
                    if (!StaticHelpers.IsEmailAddressValid(Admin.Email))
                    {
                        await dialogService.ShowMessage("adminEmailAddressHasToProvided", string.Empty, true);
                        return;
                    }
                    var jsonResponse =
                        await server.GetZOHOCreateSubscriptionURLAsync(Admin.ID, products, InstanceFactory.GetInstance<SessionInfo>());
                    await Helpers.LaunchInBrowser(ZohoJsonParser.GetHostedPageUrl(jsonResponse), true);
                    return;
                }
                catch (Exception e)
                {
                    var excType = EvvanorException.GetEvvanorExceptionTypeFromFaultException(e);
                    await HandleStandardSessionCheckFaults(excType);

                    ExceptionHandler.Handle(e, "LSCOUU(D p)");
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty,
                        nameof(UpdateSubscription));
                }

            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.NoServiceAvailable);
        }

        public async Task DeleteCreditCard(string cardId)
        {
            var dr = DialogResponse.Ok;
            do
            {
                try
                {
                    ThrowIfWrongServer();
                    // Unlike the other calls, this one identifies the admin by CustomerId.
                    await server.DeleteZOHOCreditCardAsync(Admin.CustomerId, cardId, InstanceFactory.GetInstance<SessionInfo>());
                    return;
                }
                catch (Exception e)
                {
                    var excType = EvvanorException.GetEvvanorExceptionTypeFromFaultException(e);
                    await HandleStandardSessionCheckFaults(excType);

                    ExceptionHandler.Handle(e, "DCC(s c, s c)");
                    dr = await dialogService.ShowYesNoMessage("operationFailedDoYouWantToTryAgain", string.Empty,
                            nameof(DeleteCreditCard));
                }

            } while (dr == DialogResponse.Yes);

            throw new EvvanorException(EvvanorExceptionType.NoServiceAvailable);
        }

        /// <summary>
        /// Prorates the price change over the days left until nextPayment and offsets it against
        /// the existing credit note. Example: 15 days left in a 30-day period give a factor of 0.5,
        /// and raising 100 to 160 gives a difference of 30. With a credit note of 10, the charge is
        /// 20 and the new credit note 0. Lowering to 40 instead gives -30, so nothing is charged
        /// and the credit note grows to 40. newTotalPrice is always modifiedTotalPrice.
        /// </summary>
        public (double amountToCharge, double newTotalPrice, double newCreditNote) CalculateSubscriptionCharges(double currentTotalPrice,
            double modifiedTotalPrice, DateTime date, DateTime nextPayment, double currentCreditNote)
        {
            double GetRemainingDaysFactor()
            {
                // Counts whole days only; a date on or after nextPayment gives 0, so nothing is
                // prorated.
                var daysUntilNextPayment = Math.Floor(Math.Max((nextPayment - date).TotalDays, 0));
                // The period is the month-long span ending at nextPayment, 28 to 31 days depending
                // on AddMonths, so the divisor is never zero.
                var daysInCurrentPeriod = Math.Floor((nextPayment - nextPayment.AddMonths(-1)).TotalDays);
                return daysUntilNextPayment / daysInCurrentPeriod;
            }

            var priceDifference = GetRemainingDaysFactor() * (modifiedTotalPrice - currentTotalPrice);

            // At most one of the two amounts is positive: the charge is what the difference leaves
            // after using up the credit note, and the new credit note is what remains of it, each
            // rounded to two decimals and floored at 0.
            return (
                Math.Max(Math.Round(priceDifference - currentCreditNote, 2), 0),
                modifiedTotalPrice,
                Math.Max(Math.Round(currentCreditNote - priceDifference, 2), 0)
            );
        }

        /// <summary>
        /// InvalidSession shows a message and calls ServiceFaults.Shutdown, then returns so the
        /// caller still logs and prompts. The two protocol mismatches show a message and throw. Any
        /// other type is ignored.
        /// </summary>
        private async Task HandleStandardSessionCheckFaults(EvvanorExceptionType type)
        {
            switch (type)
            {
                case EvvanorExceptionType.InvalidSession:
                    await dialogService.ShowMessage("invalidSession", "", true);
                    ServiceFaults.Shutdown();
                    break;
                case EvvanorExceptionType.ServerProtocolOutOfDate:
                    await dialogService.ShowMessage("serverProtocolVersionTooLow", "", true);
                    throw new EvvanorException(EvvanorExceptionType.ServerProtocolOutOfDate);
                case EvvanorExceptionType.ClientProtocolOutOfDate:
                    await dialogService.ShowMessage("clientProtocolVersionTooLow", "", true);
                    throw new EvvanorException(EvvanorExceptionType.ClientProtocolOutOfDate);
            }
        }

        /// <summary>
        /// The InvalidOperationException carries no message; callers route it through their catch
        /// like any other failure.
        /// </summary>
        private void ThrowIfWrongServer()
        {
            if (!IsServerOnline)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
