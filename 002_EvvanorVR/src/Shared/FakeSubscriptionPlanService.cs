using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Business.Shared
{
    public class FakeSubscriptionPlanService : ISubscriptionPlanService
    {
        /// <summary>
        /// Calls Admin.Fake() on every access rather than caching the result.
        /// </summary>
        public Admin Admin => Admin.Fake();
        public Task<List<(string Name, string ProdID, double Price)>> GetAvailableSubscriptionPPIs()
        {
            // The product ids here line up with those returned by GetSubscriptionPPIs, so callers
            // can match each count to a name and price.
            return Task.FromResult(new List<(string Name, string ProdID, double Price)>()
            {
                ("Basic Station", "station-1", 85d),
                ("Silver Station", "station-2", 149.90d),
                ("Gold Station", "station-3", 219.90d),
                ("VR Station", "station-4", 79.00d),
            });
        }

        public Task<(DateTime NextPayment, double TotalPrice, string Currency)> GetSubscriptionInfo()
        {
            return Task.FromResult((new DateTime(2022, 7, 10), 389.90d, "USD"));
        }

        public Task<(string CardLastFourDigits, DateTime Expiration, string CardId)> GetCreditCardInfo()
        {
            var lastDigits = "1111";
            var expiration = new DateTime(2023,6,1);
            // Moving to the first of the following month and then back one tick puts the
            // expiration at the last instant of the expiry month.
            expiration = expiration.AddMonths(1);
            var end = expiration.AddTicks(-1);
            return Task.FromResult((lastDigits, end, "3105223000000146112"));
        }

        public Task<List<(string prodId, int count)>> GetSubscriptionPPIs()
        {
            return Task.FromResult(new List<(string prodId, int count)>() {("station-1", 2), ("station-3", 1)});
        }

        public Task UpdateSubscription(Dictionary<string, int> products, string cardId)
        {
            return Task.CompletedTask;
        }

        public Task<double> GetCreditNote()
        {
            return Task.FromResult(266.09);
        }

        public Task DeleteCreditCard(string cardId)
        {
            return Task.CompletedTask;
        }

        public Task LaunchCreditCardUpdateURL()
        {
            return Helpers.LaunchInBrowser("https:\\shop.example", true);
        }

        public Task LaunchSubscriptionCreateURL(Dictionary<string, int> products)
        {
            return Helpers.LaunchInBrowser("https:\\shop.example", true);
        }

        public (double amountToCharge, double newTotalPrice, double newCreditNote) CalculateSubscriptionCharges(double currentTotalPrice,
            double modifiedTotalPrice, DateTime date, DateTime nextPayment, double currentCreditNote)
        {
            // Ignores all inputs; the real proration is in
            // SubscriptionPlanService.CalculateSubscriptionCharges.
            return (100d, 200d, 150d);
        }
    }
}
