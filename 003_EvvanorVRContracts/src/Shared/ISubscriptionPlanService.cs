using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Contracts
{
    /// <summary>
    /// The logged-in admin's subscription: its products, next payment, credit card and credit note.
    /// </summary>
    public interface ISubscriptionPlanService
    {
        Admin Admin { get; }

        Task<List<(string prodId, int count)>> GetSubscriptionPPIs();

        Task<(DateTime NextPayment, double TotalPrice, string Currency)> GetSubscriptionInfo();

        Task<(string CardLastFourDigits, DateTime Expiration, string CardId)> GetCreditCardInfo();

        Task<List<(string Name, string ProdID, double Price)>> GetAvailableSubscriptionPPIs();

        Task UpdateSubscription(Dictionary<string, int> products, string cardId);

        Task<double> GetCreditNote();

        Task LaunchCreditCardUpdateURL();

        Task LaunchSubscriptionCreateURL(Dictionary<string, int> products);

        Task DeleteCreditCard(string cardId);

        (double amountToCharge, double newTotalPrice, double newCreditNote) CalculateSubscriptionCharges(double currentTotalPrice,
            double modifiedTotalPrice, DateTime date, DateTime nextPayment, double currentCreditNote);
    }
}
