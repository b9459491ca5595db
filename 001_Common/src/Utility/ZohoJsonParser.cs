/*
 * Extracts fields from subscription-billing JSON with Newtonsoft's JObject. Each method parses the
 * whole string again, walks fixed property paths and returns a tuple, list or single value. Only
 * the card lookup checks for a missing property; elsewhere an absent key ends in a null
 * dereference or a failed JToken conversion.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.Common.Utility
{
    public static class ZohoJsonParser
    {
        public static List<(string name, string addonCode, int quantity)> GetSubscriptionPPIs(string json)
        {
            var jObj = JObject.Parse(json);
            // Builds one tuple per entry of subscription.addons, in document order; an empty array
            // gives an empty list.
            return jObj["subscription"]["addons"]
                .Children()
                .Select(addon => (name: (string)addon["name"], addonCode: (string)addon["addon_code"], quantity: (int)addon["quantity"]))
                .ToList();
        }

        public static (string lastFourNumbers, DateTime expires, string cardId) GetCreditCardInfo(string json)
        {
            var jObj = JObject.Parse(json);
            var card = jObj["subscription"]["card"];
            if (card == null)
            {
                // A subscription without a card key raises KeyNotFoundException instead of a null
                // dereference, giving callers a specific type to catch.
                throw new KeyNotFoundException();
            }
            var lastFourNumbers = (string)card["last_four_digits"];
            DateTime expires = new DateTime((int)card["expiry_year"], (int)card["expiry_month"], 1);
            // Moves the expiry to the last tick of its month: month 2 becomes the first of March
            // minus one tick, and month 12 rolls into the next January before the tick is taken
            // off.
            expires = expires.AddMonths(1).AddTicks(-1);
            return (lastFourNumbers, expires, (string)card["card_id"]);
        }

        public static (DateTime renewalDate, double renewalAmount, string currency) GetSubscriptionInfo(string json)
        {
            var jObj = JObject.Parse(json);
            var subscription = jObj["subscription"];
            // next_billing_at goes through DateTime.Parse, so it follows the current culture's
            // parsing rules.
            return (DateTime.Parse((string)subscription["next_billing_at"]), (double)subscription["amount"], (string)subscription["currency_code"]);
        }

        public static List<(string name, string code, double amount)> GetAvailableAddons(string json)
        {
            var jObj = JObject.Parse(json);
            // An addon's amount is the price in its first price bracket; an addon with no brackets
            // makes First throw InvalidOperationException.
            return jObj["addons"].Children().Select(addon => (name: (string)addon["name"], code: (string)addon["addon_code"], amount: (double)addon["price_brackets"].Children().First()["price"])).ToList();
        }

        public static double GetCreditNote(string json)
        {
            var jObj = JObject.Parse(json);
            return (double)jObj["customer"]["unused_credits"];
        }

        public static string GetCustomerIdAfterCreation(string json)
        {
            var jObj = JObject.Parse(json);
            return (string)jObj["customer"]["customer_id"];
        }

        public static string GetHostedPageUrl(string json)
        {
            var jObj = JObject.Parse(json);
            return (string)jObj["hostedpage"]["url"];
        }

        public static (string accessToken, double expiresIn) GetAccessToken(string json)
        {
            var jObj = JObject.Parse(json);
            // expires_in is returned as a plain number, not converted to a time.
            return ((string)jObj["access_token"], (double)jObj["expires_in"]);
        }
    }
}
